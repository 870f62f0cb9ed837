/*
 * Pairs an RSA key, stored as the XML that RSACryptoServiceProvider.ToXmlString produces, with a
 * KeyType that marks it public or private.
 */
using System.Security.Cryptography;
using System;

namespace DocumentTextInternal {
	internal class KeyBlob {
		private KeyType type;
		public KeyType Type {
			get { return type; }
			set { type = value; }
		}
		private
		string keyXml;
		public string KeyXml {
			get { return keyXml; }
			set { keyXml = value; }
		}

		public KeyBlob() { }


	}
}
