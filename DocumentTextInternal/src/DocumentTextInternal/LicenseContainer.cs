/*
 * Serializable record that bundles a license kind and term, a TextFields object, a key string and
 * an arbitrary tag, each stored in a plain field behind a get/set property.
 */
using System;

namespace DocumentTextInternal {
	[Serializable()]
	internal class LicenseContainer{

		public LicenseContainer() { }

		private LicenseKind kind;
		private LicenseTerm term;
		private TextFields fields;

		private string key;
		private string comment;
		private string description;
		private object tag;

		public LicenseKind Kind {
			get { return kind; }
			set { kind = value; }
		}

		public LicenseTerm Term {
			get { return term; }
			set { term = value; }
		}

		/// <summary>
		/// The constructor leaves this null, so callers must assign a TextFields before reading
		/// through it.
		/// </summary>
		public TextFields Fields {
			get { return fields; }
			set { fields = value; }
		}

		public string Key {
			get { return key; }
			set { key = value; }
		}

		public object Tag {
			get { return tag; }
			set { tag = value; }
		}


	}
}
