/*
 * Builds, tests and reads small native records through raw byte offsets. Every aa value keeps a
 * 32-bit type tag at offset 0 and its payload from offset 8; the Initialize helpers write them and
 * the Is and Get helpers read them back. Native memory comes from AllocateMemory and returns
 * through FreeMemory, as Clone and Release show. The Is tests return 1 or 0, not bool.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;


internal partial class Module1
{
	/// <summary>
	/// Returns a native block of size bytes; Clone treats a null return as a failed allocation.
	/// </summary>
	[DllImport("msvcrt", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* AllocateMemory(uint size);

	[DllImport("msvcrt", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void FreeMemory(void* memory);

	/// <summary>
	/// Writes only the tag 13, which none of the Is tests below match; the payload slot keeps
	/// whatever it held.
	/// </summary>
	internal unsafe static DocumentTextInternal.aa* InitializeNone(DocumentTextInternal.aa* instance)
	{
		*(int*)instance = 13;
		return instance;
	}

	internal unsafe static DocumentTextInternal.aa* InitializeNull(DocumentTextInternal.aa* instance)
	{
		*(int*)instance = 5;
		return instance;
	}

	/// <summary>
	/// Module1.b always runs on the instance, but the block is freed only when bit 0 of flags is
	/// set; the same pointer is returned either way, so it must not be used after a free.
	/// </summary>
	internal unsafe static void* Release(DocumentTextInternal.ao* instance, uint flags)
	{
		Module1.b(instance);
		if ((flags & 1U) != 0U)
		{
			Module1.FreeMemory(instance);
		}
		return instance;
	}

	internal unsafe static int GetLength(DocumentTextInternal.ab* instance)
	{
		return *(int*)instance;
	}

	internal unsafe static sbyte* GetCharacters(DocumentTextInternal.ab* instance)
	{
		// A string record is two words: the length at offset 0 and a 32-bit pointer to the
		// characters at offset 4, returned without copying.
		return (sbyte*)*(int*)((long)instance + 4L);
	}

	internal unsafe static int IsString(DocumentTextInternal.aa* instance)
	{
		return (*(int*)instance != 3) ? 0 : 1;
	}

	internal unsafe static int IsDictionary(DocumentTextInternal.aa* instance)
	{
		return (*(int*)instance != 7) ? 0 : 1;
	}

	internal unsafe static DocumentTextInternal.ab* GetString(DocumentTextInternal.aa* instance)
	{
		// The tag is not checked here, so call IsString first; the pointer is read as a 32-bit
		// word from the offset 8 slot.
		return (DocumentTextInternal.ab*)*(int*)((long)instance + 8L);
	}

	internal unsafe static DocumentTextInternal.ac* GetCollection(DocumentTextInternal.aa* instance)
	{
		// Reads the same slot as GetString, so the two differ only in the pointer type they
		// return; check IsDictionary first.
		return (DocumentTextInternal.ac*)*(int*)((long)instance + 8L);
	}

	internal unsafe static DocumentTextInternal.aa* Fetch(DocumentTextInternal.ao* instance, DocumentTextInternal.aa* result)
	{
		// Hands the 32-bit word at offset 24 and the caller's result buffer to Module1.a and
		// returns what it returns.
		return Module1.a(*(int*)((long)instance + 24L), result);
	}

	/// <summary>
	/// Zeroes all eight 32-bit words, 32 bytes, and returns the same pointer so calls can chain.
	/// </summary>
	internal unsafe static DocumentTextInternal.cr* Clear(DocumentTextInternal.cr* instance)
	{
		*(int*)instance = 0;
		*(int*)((long)instance + 4L) = 0;
		*(int*)((long)instance + 8L) = 0;
		*(int*)((long)instance + 12L) = 0;
		*(int*)((long)instance + 16L) = 0;
		*(int*)((long)instance + 20L) = 0;
		*(int*)((long)instance + 24L) = 0;
		*(int*)((long)instance + 28L) = 0;
		return instance;
	}

	/// <summary>
	/// Sets the words at offsets 4 and 20 to 1 and the others to 0, with offset 0 written last.
	/// </summary>
	internal unsafe static DocumentTextInternal.cs* Initialize(DocumentTextInternal.cs* instance)
	{
		*(int*)((long)instance + 4L) = 1;
		*(int*)((long)instance + 8L) = 0;
		*(int*)((long)instance + 12L) = 0;
		*(int*)((long)instance + 16L) = 0;
		*(int*)((long)instance + 20L) = 1;
		*(int*)instance = 0;
		return instance;
	}

	internal unsafe static DocumentTextInternal.cu* SetPointer(DocumentTextInternal.cu* instance, sbyte* value)
	{
		*(int*)instance = (int)value;
		return instance;
	}

	internal unsafe static sbyte* GetPointer(DocumentTextInternal.cu* instance)
	{
		return (sbyte*)*(int*)instance;
	}

	/// <summary>
	/// Zeroes the data pointer at 0, the word at 4, which no helper here reads, and the length at
	/// 8.
	/// </summary>
	internal unsafe static DocumentTextInternal.ax* Clear(DocumentTextInternal.ax* instance)
	{
		*(int*)instance = 0;
		*(int*)((long)instance + 4L) = 0;
		*(int*)((long)instance + 8L) = 0;
		return instance;
	}

	internal unsafe static byte* GetData(DocumentTextInternal.ax* instance)
	{
		return (byte*)*(int*)instance;
	}

	internal unsafe static int GetLength(DocumentTextInternal.ax* instance)
	{
		return *(int*)((long)instance + 8L);
	}

	internal unsafe static int GetCount(DocumentTextInternal.dr* instance)
	{
		return *(int*)((long)instance + 8L);
	}

	internal unsafe static DocumentTextInternal.ab* Clone(DocumentTextInternal.ab* instance)
	{
		// Eight bytes hold the two words of a string record: the length and the character pointer.
		DocumentTextInternal.ab* copy = (DocumentTextInternal.ab*)Module1.AllocateMemory(8U);
		bool completed = false;
		DocumentTextInternal.ab* result;
		try
		{
		    if (copy != null)
			{
				result = Module1.c(copy, instance);
				completed = true;
			}
			else
			{
				result = null;
				completed = true;
			}
		}
		finally
		{
			// completed is still false only when Module1.c throws, so the new block is freed
			// before the exception leaves.
			if (!completed)
			{
				Module1.FreeMemory(copy);
			}
		}
		return result;
	}

	internal unsafe static DocumentTextInternal.aa* InitializeInteger(DocumentTextInternal.aa* instance, int value)
	{
		*(int*)instance = 1;
		*(int*)((long)instance + 8L) = value;
		return instance;
	}

	internal unsafe static DocumentTextInternal.aa* InitializeReal(DocumentTextInternal.aa* instance, double value)
	{
		*(int*)instance = 2;
		*(double*)((long)instance + 8L) = value;
		return instance;
	}

	internal unsafe static DocumentTextInternal.aa* InitializeName(DocumentTextInternal.aa* instance, sbyte* value)
	{
		*(int*)instance = 4;
		*(int*)((long)instance + 8L) = (int)Module1.a(value);
		return instance;
	}

	internal unsafe static int IsInteger(DocumentTextInternal.aa* instance)
	{
		return (*(int*)instance != 1) ? 0 : 1;
	}

	internal unsafe static int IsNumber(DocumentTextInternal.aa* instance)
	{
		// Integers (tag 1) and reals (tag 2) both count, so IsInteger is needed to tell them
		// apart.
		if (*(int*)instance != 1)
		{
			if (*(int*)instance != 2)
			{
				return 0;
			}
		}
		return 1;
	}

	internal unsafe static int IsName(DocumentTextInternal.aa* instance)
	{
		return (*(int*)instance != 4) ? 0 : 1;
	}

	internal unsafe static int IsNull(DocumentTextInternal.aa* instance)
	{
		return (*(int*)instance != 5) ? 0 : 1;
	}

	internal unsafe static int IsArray(DocumentTextInternal.aa* instance)
	{
		return (*(int*)instance != 6) ? 0 : 1;
	}

	/// <summary>
	/// Tag 9 marks a reference; no test here matches tag 8.
	/// </summary>
	internal unsafe static int IsReference(DocumentTextInternal.aa* instance)
	{
		return (*(int*)instance != 9) ? 0 : 1;
	}
}
