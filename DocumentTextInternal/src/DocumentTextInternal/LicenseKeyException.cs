/*
 * Exception for license key errors, optionally wrapping an inner exception; the one-argument form
 * passes null.
 */
using System;

namespace DocumentTextInternal {
	internal class LicenseKeyException : Exception {

		public LicenseKeyException(string message, Exception exception) : base(message, exception) { }

		public LicenseKeyException(string message) : base(message, null) { }
	}
}
