/*
 * Exception type that carries an integer error code next to its message. The one-argument
 * constructor sets the code to UNDEFINED, the two-argument constructor stores whatever code it is
 * given, and ErrorCode reads the code back.
 */
namespace InterSystems.Globals {
using System;

/// <summary>
/// <code>GlobalsException</code> is the base class for all exceptions thrown
/// by Cache' classes and interfaces. It may simply be thrown by Cache',
/// or it may be constructed to wrap another exception, such as <code>SQLException</code>.
/// </summary>
[Serializable]
public class GlobalsException:Exception {

    /// <summary>
    /// Value for errorCode
    /// </summary>
	public const int UNDEFINED = 0;

    /// <summary>
    /// Value for errorCode
    /// </summary>
    public const int NOT_CONNECTED = 401;

    /// <summary>
    /// Value for errorCode
    /// </summary>
	public const int METHOD_CALLED_AFTER_CLOSE = 402;

    /// <summary>
    /// Value for errorCode
    /// </summary>
	public const int REQUIRED_PARAMETER_NULL = 403;

    /// <summary>
    /// Value for errorCode
    /// </summary>
	public const int PARAMETER_OUT_OF_RANGE = 404;

	/// <summary>
	/// Set only by the constructors and never changed afterwards, since it is private.
	/// </summary>
	private int _errorCode;

	/// <summary>
	/// Internal use only.  Used to construct a new exception with a detail message.
	/// </summary>
	/// <param name="String message">
	/// the detail message.
	/// </param>
	public GlobalsException(string message):base(message) {
	    _errorCode = UNDEFINED;
	}

	/// <summary>
	/// Internal use only.  Used to construct a new exception with a detail message and error code.
	/// </summary>
	/// <param name="String message">
	/// the detail message.
	/// </param>
	/// <param name="int errorCode">
	/// the error code.
	/// </param>
	public GlobalsException(string message, int errorCode):base(message) {
	    // The code is stored without being checked against the constants above, so any integer is
	    // accepted.
	    _errorCode = errorCode;
	}

	/// <summary>
	/// Returns the error code associated with this exception.
	/// </summary>
	/// <returns>
	/// the error code of this exception.
	/// </returns>
	public virtual int ErrorCode { get {
	    // Virtual, so a subclass can report a code other than the stored one.
	    return _errorCode;
	} }

}
}
