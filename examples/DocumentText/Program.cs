/*
 * Example for 003: runs each internal job once and prints what comes back. The shutdown
 * handlers it registers print their lines when the process exits.
 */
using System;
using DocumentTextInternal;

internal static class Program
{
	private static unsafe void Main()
	{
		License license = License.Parse(new License { Owner = "example" }.ToString());
		Console.WriteLine("license: " + license + " kind=" + license.Kind + " term=" + license.Term);

		KeyBlob publicKey = null, privateKey = null;
		new RsaKeyFactory().ExportKeys(ref publicKey, ref privateKey);
		RsaCipher cipher = new RsaCipher();
		byte[] secret = cipher.EncryptUnicode(publicKey, "Grüße, document text");
		Console.WriteLine("rsa: " + secret.Length + " bytes -> " + cipher.DecryptUnicode(privateKey, secret));
		cipher.ReleaseProvider();

		aa* value = (aa*)Module1.AllocateMemory(16U);
		Module1.InitializeReal(value, 2.5);
		Console.WriteLine("value: number=" + Module1.IsNumber(value) + " integer=" + Module1.IsInteger(value) + " real=" + *(double*)((byte*)value + 8));
		Module1.FreeMemory(value);

		for (int i = 1; i <= 3; i++)
		{
			int n = i;
			ShutdownHandlerStack.Instance.Register((sender, e) => Console.WriteLine("shutdown handler " + n));
		}
		Console.WriteLine("exiting");
	}
}
