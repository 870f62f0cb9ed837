/*
 * Exception for license errors; License.Parse throws it when a key lacks its leading '!'.
 */
using System;

namespace DocumentTextInternal {
	internal class LicenseException : Exception {

	public LicenseException(string message, Exception innerException) : base(message, innerException) { }

	public LicenseException(string message) : base(message, null) { }
	}
}
