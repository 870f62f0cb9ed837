namespace InterSystems.Globals {
using System;

/// <summary>
/// <code>UndefinedException</code> is thrown when a Cache class or interface attempts to dereference
/// an undefined node.  This can occur if the node has no child nodes and no value data.
/// </summary>
/// <remarks>
/// If the node does have some value, that value is in the Message of this exception,
/// otherwise the Message will have the value "&lt;UNDEFINED&gt;"
/// </remarks>
[Serializable]
public class UndefinedException:GlobalsException {

	/// <summary>
	/// Default constructor creates  a message indicating the node was undefined.
	/// </summary>
	public UndefinedException():base("<UNDEFINED>") {
	}

	/// <summary>
	/// Constructs a new exception with a detail message.
	/// </summary>
	/// <param name="message">
	/// the detail message.
	/// </param>
	public UndefinedException(string message):base(message) {
	}

}
}
