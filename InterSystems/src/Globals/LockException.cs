/*
 * Exception thrown when a lock cannot be acquired (Connection.DispatchExceptions, for the engine's lock
 * errors such as a timeout).
 */
namespace InterSystems.Globals {
using System;

[Serializable]
public class LockException:GlobalsException {

	public LockException(string message):base(message) {
	}

}
}
