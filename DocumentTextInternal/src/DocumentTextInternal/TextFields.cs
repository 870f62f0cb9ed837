/*
 * Serializable holder for five text fields that all start as empty strings rather than null; only
 * Text has a public property.
 */
using System;

namespace DocumentTextInternal {
	[Serializable()]
	internal class TextFields {

		public TextFields() {

			text = string.Empty;
			caption = string.Empty;
			description = string.Empty;
			notes = string.Empty;
			comment = string.Empty;

		}

		private string text;
		private string caption;
		private string description;
		private string notes;
		private string comment;

		public string Text {
			get { return text; }
			set { text = value; }
		}
	}
}
