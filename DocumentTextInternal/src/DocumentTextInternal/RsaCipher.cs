/*
 * Wraps one RSACryptoServiceProvider, created by RsaKeyFactory when the object is constructed, and
 * encrypts or decrypts strings. Text is first turned into UTF-16 or ASCII bytes, and the byte work
 * goes to the Encrypt and Decrypt overloads that take a KeyBlob. The block helpers call the
 * provider with PKCS#1 v1.5 padding.
 */
using System.Text;
using System.Security.Cryptography;

namespace DocumentTextInternal {
	internal partial class RsaCipher {
		private RSACryptoServiceProvider provider;
		private RsaKeyFactory keyFactory;



		public RsaCipher() {
			keyFactory = new RsaKeyFactory();
			provider = keyFactory.CreateProvider();
		}

		/// <summary>
		/// Clear frees the provider's resources but does not set the field to null.
		/// </summary>
		public void ReleaseProvider() {
			if (provider != null) {
				provider.Clear();
			}
		}

		public byte[] EncryptUnicode(KeyBlob key, string text) {
			byte[] data = new UnicodeEncoding().GetBytes(text);
			return this.Encrypt(key, data);
		}

		public byte[] EncryptAscii(KeyBlob key, string text) {
			// ASCIIEncoding replaces characters above 127 with '?', so non-ASCII text does not
			// come back unchanged.
			byte[] data = new ASCIIEncoding().GetBytes(text);
			return this.Encrypt(key, data);
		}

		public string DecryptUnicode(KeyBlob key, byte[] data) {
			byte[] plain = this.Decrypt(key, data);
			return new UnicodeEncoding().GetString(plain);
		}

		public string DecryptAscii(KeyBlob key, byte[] data) {
			byte[] plain = this.Decrypt(key, data);
			return new ASCIIEncoding().GetString(plain);
		}


		/// <summary>
		/// KeySize is given in bits; for example, a 1024-bit key gives 128 bytes.
		/// </summary>
		private int GetKeyByteLength() {
			return provider.KeySize / 8;
		}

		private byte[] EncryptBlock(byte[] data) {
			// Passing false selects PKCS#1 v1.5 padding, which limits the input to the key length
			// in bytes minus 11.
			return provider.Encrypt(data, false);
		}

		private byte[] DecryptBlock(byte[] data) {
			return provider.Decrypt(data, false);
		}



		private byte[] ToUnicodeBytes(string text) {
			return new UnicodeEncoding().GetBytes(text);
		}

		private string FromUnicodeBytes(byte[] data) {
			return new UnicodeEncoding().GetString(data);
		}

		private byte[] ToAsciiBytes(string text) {
			return new ASCIIEncoding().GetBytes(text);
		}

		private string FromAsciiBytes(byte[] data) {
			return new ASCIIEncoding().GetString(data);
		}

	}
}
