/*
 * Creates RSA providers whose key containers live in the machine key store rather than the user
 * profile. It also generates a new key pair and exports it as two KeyBlobs: a public-only XML
 * string and a full one that includes the private parameters.
 */
using System;
using System.Security.Cryptography;

namespace DocumentTextInternal {
	internal class RsaKeyFactory {

		
		public RSACryptoServiceProvider CreateProvider() {
			CspParameters parameters = new CspParameters();
			parameters.Flags = CspProviderFlags.UseMachineKeyStore;
			return new RSACryptoServiceProvider(parameters);
		}


		public void ExportKeys(ref KeyBlob publicKey, ref KeyBlob privateKey) {
			CspParameters parameters = new CspParameters();
			parameters.Flags = CspProviderFlags.UseMachineKeyStore;
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(parameters);

			publicKey = new KeyBlob
			{
				Type = KeyType.Public,
				KeyXml = rsa.ToXmlString(false)
			};

			privateKey = new KeyBlob
			{
				Type = KeyType.Private,
				KeyXml = rsa.ToXmlString(true)
			};

			// Clear frees the provider; the exported XML strings stay usable afterwards.
			rsa.Clear();
		}
	}
}
