/*
 * Stand-in for the native document engine's functions that Module1 calls. There is no document
 * behind it: it does only what the callers rely on, in the same 32-bit word layout.
 */
internal partial class Module1
{
	/// <summary>
	/// Makes a name value: a copy of the zero-terminated name in a block from AllocateMemory.
	/// </summary>
	internal unsafe static sbyte* a(sbyte* name)
	{
		uint length = 0U;
		while (name[length] != 0)
		{
			length++;
		}
		sbyte* copy = (sbyte*)Module1.AllocateMemory(length + 1U);
		for (uint i = 0U; i <= length; i++)
		{
			copy[i] = name[i];
		}
		return copy;
	}

	/// <summary>
	/// Fills the caller's result buffer with the value of object number; with no document loaded
	/// no object exists, and a missing object reads as the null value.
	/// </summary>
	internal unsafe static DocumentTextInternal.aa* a(int number, DocumentTextInternal.aa* result)
	{
		return Module1.InitializeNull(result);
	}

	/// <summary>
	/// Destructor of an object record; the stand-in's records own nothing to release.
	/// </summary>
	internal unsafe static void b(DocumentTextInternal.ao* instance)
	{
	}

	/// <summary>
	/// Copies the two words of a string record (length and character pointer) into copy.
	/// </summary>
	internal unsafe static DocumentTextInternal.ab* c(DocumentTextInternal.ab* copy, DocumentTextInternal.ab* source)
	{
		*(int*)copy = *(int*)source;
		*(int*)((long)copy + 4L) = *(int*)((long)source + 4L);
		return copy;
	}
}
