/*
 * Tests the license text format, RSA encryption with exported key blobs, the exit order of
 * shutdown handlers in a child program, and value records kept in native memory blocks. The RSA
 * test and the child-process test run inside RemovingNewKeyFiles. It snapshots the key-pair folder
 * before the action and afterwards deletes only the files that appeared since, even when an
 * assertion fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DocumentTextInternal;
using Xunit;

public class DocumentTextTests
{
	// Mono (as root) keeps machine-store key pairs here; each test removes only the files it added.
	private const string KeyPairs = "/etc/mono/certstore/keypairs";

	private static void RemovingNewKeyFiles(Action action)
	{
		// A missing folder counts as empty, so any file found there afterwards is treated as new
		// and deleted.
		string[] before = Directory.Exists(KeyPairs) ? Directory.GetFiles(KeyPairs) : new string[0];
		try { action(); }
		finally
		{
			if (Directory.Exists(KeyPairs))
				foreach (string file in Directory.GetFiles(KeyPairs).Except(before)) File.Delete(file);
		}
	}

	[Fact]
	public void LicenseTextRoundTrip()
	{
		License license = License.Parse(new License { Owner = "Tester" }.ToString());
		Assert.Equal(LicenseKind.Demo, license.Kind);
		Assert.Equal(LicenseTerm.Permanent, license.Term);
		Assert.Equal("Tester", license.Owner);
		Assert.Equal(DateTime.MaxValue.Date, license.Expires);
		// This text lacks the leading '!' of the text parsed in the next test, and it must be
		// refused with LicenseException rather than parsed.
		Assert.Throws<LicenseException>(() => License.Parse("0 Tester x y 31.12.9999"));
	}

	[Fact]
	public void LicenseParseTermAndShortKey()
	{
		License limited = License.Parse("!0 Tester x y 01.02.2030");
		Assert.Equal(LicenseTerm.Limited, limited.Term);
		Assert.Equal(new DateTime(2030, 2, 1), limited.Expires);
		// With only two fields the test expects a bare IndexOutOfRangeException, not
		// LicenseException, so wrapping short keys in another exception would break this assert.
		Assert.Throws<IndexOutOfRangeException>(() => License.Parse("!0 Tester"));
	}

	[Fact]
	public void RsaRoundTripWithKeyBlobs()
	{
		RemovingNewKeyFiles(() =>
		{
			KeyBlob publicKey = null, privateKey = null;
			new RsaKeyFactory().ExportKeys(ref publicKey, ref privateKey);
			Assert.Equal(KeyType.Public, publicKey.Type);
			Assert.Equal(KeyType.Private, privateKey.Type);
			RsaCipher cipher = new RsaCipher();
			// Longer than one PKCS#1 block, so the data is split and joined again.
			string text = string.Concat(Enumerable.Repeat("Dokumenttext äöü € ", 20));
			Assert.Equal(text, cipher.DecryptUnicode(privateKey, cipher.EncryptUnicode(publicKey, text)));
			string ascii = text.Replace('ä', 'a').Replace('ö', 'o').Replace('ü', 'u').Replace('€', 'E');
			byte[] secret = cipher.EncryptAscii(publicKey, ascii);
			// RSA output is a whole number of modulus-sized blocks, 128 bytes for a 1024-bit key.
			// More than one block shows that the 380-character text was split.
			Assert.Equal(0, secret.Length % 128);
			Assert.True(secret.Length > 128);
			Assert.Equal(ascii, cipher.DecryptAscii(privateKey, secret));
			// The public key blob must not decrypt, and the test requires a CryptographicException
			// rather than wrong text.
			Assert.ThrowsAny<CryptographicException>(() => cipher.DecryptAscii(publicKey, secret));
		});
	}

	[Fact]
	public void ShutdownHandlersRunLastInFirstOutAtExit()
	{
		string output = null;
		RemovingNewKeyFiles(() =>
		{
			// The program is started under mono from the test output folder, and its path is
			// quoted so spaces in it survive.
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DocumentText.exe") + "\"")
			{ UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
			using (Process child = Process.Start(start))
			{
				output = child.StandardOutput.ReadToEnd();
				child.WaitForExit();
				Assert.Equal(0, child.ExitCode);
			}
		});
		// Splitting on both line-end characters and dropping empty entries makes LF and CRLF
		// output give the same lines. Only the last four are compared, so earlier output is free.
		string[] lines = output.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
		Assert.Equal(new[] { "exiting", "shutdown handler 3", "shutdown handler 2", "shutdown handler 1" }, lines.Skip(lines.Length - 4));
	}

	[Fact]
	public unsafe void ValueRecordsOnNativeBlocks()
	{
		// The value record keeps its number at byte offset 8, as the reads below assume.
		aa* value = (aa*)Module1.AllocateMemory(16U);
		cr* record = (cr*)Module1.AllocateMemory(32U);
		cs* state = (cs*)Module1.AllocateMemory(24U);
		Assert.True(value != null && record != null && state != null);
		try
		{
			Module1.InitializeInteger(value, 42);
			Assert.Equal(new[] { 1, 1, 0, 0 }, new[] { Module1.IsInteger(value), Module1.IsNumber(value), Module1.IsString(value), Module1.IsNull(value) });
			Assert.Equal(42, *(int*)((byte*)value + 8));
			Module1.InitializeReal(value, 2.5);
			Assert.Equal(new[] { 0, 1 }, new[] { Module1.IsInteger(value), Module1.IsNumber(value) });
			Assert.Equal(2.5, *(double*)((byte*)value + 8));
			Module1.InitializeNull(value);
			Assert.Equal(new[] { 1, 0 }, new[] { Module1.IsNull(value), Module1.IsNumber(value) });
			Module1.InitializeNone(value);
			Assert.Equal(0, Module1.IsInteger(value) + Module1.IsNumber(value) + Module1.IsString(value) + Module1.IsName(value)
				+ Module1.IsNull(value) + Module1.IsArray(value) + Module1.IsDictionary(value) + Module1.IsReference(value));

			// Filling with -1 first makes the check show that Clear zeroes all eight ints and
			// returns the pointer it was given.
			for (int i = 0; i < 8; i++) ((int*)record)[i] = -1;
			Assert.True(Module1.Clear(record) == record);
			for (int i = 0; i < 8; i++) Assert.Equal(0, ((int*)record)[i]);

			// Initialize must overwrite the -1 fill, setting ints 1 and 5 to 1 and the other four
			// to 0.
			for (int i = 0; i < 6; i++) ((int*)state)[i] = -1;
			Module1.Initialize(state);
			Assert.Equal(new[] { 0, 1, 0, 0, 0, 1 }, Enumerable.Range(0, 6).Select(i => ((int*)state)[i]));
		}
		finally
		{
			// Freed in finally so that a failed assert does not leak the three blocks.
			Module1.FreeMemory(value);
			Module1.FreeMemory(record);
			Module1.FreeMemory(state);
		}
	}
}
