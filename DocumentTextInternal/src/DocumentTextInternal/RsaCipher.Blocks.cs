/*
 * The byte work of RsaCipher: the KeyBlob's XML is loaded into the provider and the data goes
 * through the block helpers in pieces, since PKCS#1 v1.5 takes at most the key length minus 11
 * bytes per block and gives back one key-length block for each.
 */
using System;
using System.IO;

namespace DocumentTextInternal {
	internal partial class RsaCipher {
		public byte[] Encrypt(KeyBlob key, byte[] data) {
			provider.FromXmlString(key.KeyXml);
			return Transform(data, GetKeyByteLength() - 11, EncryptBlock);
		}

		public byte[] Decrypt(KeyBlob key, byte[] data) {
			provider.FromXmlString(key.KeyXml);
			return Transform(data, GetKeyByteLength(), DecryptBlock);
		}

		private static byte[] Transform(byte[] data, int blockLength, Func<byte[], byte[]> block) {
			MemoryStream output = new MemoryStream();
			for (int offset = 0; offset < data.Length; offset += blockLength) {
				byte[] part = new byte[Math.Min(blockLength, data.Length - offset)];
				Array.Copy(data, offset, part, 0, part.Length);
				byte[] done = block(part);
				output.Write(done, 0, done.Length);
			}
			return output.ToArray();
		}
	}
}
