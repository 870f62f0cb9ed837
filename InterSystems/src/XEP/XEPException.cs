/*
 * Serializable error type for XEP, created only inside this assembly, optionally wrapping another
 * exception.
 */
using System;

namespace InterSystems.XEP
{
	[Serializable]
	public class XEPException : System.SystemException
	{
        /// <summary>
        /// Reuses the wrapped exception's message; a null x throws NullReferenceException.
        /// </summary>
        internal XEPException(Exception x) : base(x.Message, x) { }
        internal XEPException(Exception x, string message) : base(message, x) { }
        internal XEPException(string message) : base(message) { }
	}
}
