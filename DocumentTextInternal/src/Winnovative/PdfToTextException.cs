using System;

namespace Winnovative
{
	/// <summary>
	/// Exception that is thrown when a PdfToText conversion causes an error.
	/// </summary>
	public class PdfToTextException : Exception
	{
		/// <summary>
		/// Creates a new PdfToTextException without message. If a handler catches this exception, it
		/// should provide its own error message.
		/// </summary>
		public PdfToTextException() : base() {}

		/// <summary>
		/// Creates a new PdfToTextException and sets his message to a specified value.
		/// </summary>
		/// <param name="message">The message that describes the exception</param>
		public PdfToTextException(string message) : base(message) {}
	}
}
