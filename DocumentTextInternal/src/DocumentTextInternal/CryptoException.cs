/*
 * Exception that carries only a message and no inner exception.
 */
using System;

namespace DocumentTextInternal {
	internal class CryptoException : Exception {
		public CryptoException(string message) : base(message) { }
	}
}
