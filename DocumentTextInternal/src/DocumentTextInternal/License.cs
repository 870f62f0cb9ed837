/*
 * Holds one license record and converts it to and from a single key string: '!' followed by a kind
 * digit, owner, product, serial and expiry date, separated by spaces. ToString writes that string
 * and the static Parse reads it back. Parse rebuilds the kind from the digit and derives the term
 * from the date, because the term itself is never written. A new License is a permanent Demo
 * license that expires at DateTime.MaxValue.
 */
using System;
using System.Text;

namespace DocumentTextInternal {
	/// <summary>
	/// Enthält Informationen über einen Benutzer.
	/// </summary>
	[Serializable()]
	internal class License {
		public License() {
			kind = LicenseKind.Demo;

			term = LicenseTerm.Permanent;

			product = null;
			owner = null;
			company = null;
			serial = null;

			// MaxValue means no expiry; Parse reads a key carrying this date back as Permanent.
			expires = System.DateTime.MaxValue;
		}

		private LicenseKind kind;
		private LicenseTerm term;

		private string product;
		private string owner;
		private string company;
		private string serial;
		private System.DateTime expires;

		
		public LicenseKind Kind {
			get { return kind; }
			set { kind = value; }
		}
		
		
		public LicenseTerm Term {
			get { return term; }
			set { term = value; }
		}
		

		public string Owner {
			get { return owner; }
			set { owner = value; }
		}
		

		public System.DateTime Expires {
			get { return expires; }
			set { expires = value; }
		}


		public override string ToString() {
			System.Text.StringBuilder builder = new System.Text.StringBuilder("!");

			// Demo maps to 0, Customer to 1 and every other kind to 2, which Parse reads back as
			// Internal.
			builder.Append(kind == LicenseKind.Demo ? "0" :
						kind == LicenseKind.Customer ? "1" : "2");
						builder.Append(" ");

			// Values must not contain spaces, because Parse splits on single spaces and reads each
			// field by its position.
			builder.Append(owner);
			builder.Append(" ");
			builder.Append(product);
			builder.Append(" ");
			builder.Append(serial);
			builder.Append(" ");
			// The key keeps only the date, not the time, so DateTime.MaxValue is written as
			// 31.12.9999.
			builder.Append(this.expires.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture));
			
			
			return builder.ToString();
		}

		public static License Parse(string key) {
			if (!key.StartsWith("!")) throw new LicenseException("Invalid license key format");

			key = key.Substring(1);
			License license = new License();
			string[] p = key.Split(' ');

			// Any digit other than 0 or 1 becomes Internal, and a key with fewer than five fields
			// throws IndexOutOfRangeException.
			license.kind = (p[0] == "0" ? LicenseKind.Demo : p[0] == "1" ? LicenseKind.Customer : LicenseKind.Internal);
			license.owner = p[1];
			license.product = p[2];
			license.serial = p[3];
			license.expires = DateTime.ParseExact(p[4], "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);

			// Only year, month and day are compared, since the key stores no time; 31.12.9999
			// gives Permanent and any other date gives Limited.
			license.term = license.expires.Year == DateTime.MaxValue.Year && license.expires.Month == DateTime.MaxValue.Month && license.expires.Day == DateTime.MaxValue.Day ? LicenseTerm.Permanent : LicenseTerm.Limited;

			return license;
		}
	}
}
