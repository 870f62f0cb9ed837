/*
 * Stand-in for the native document engine's record types that Module1 points at. The code reads
 * them only through raw offsets, so each is an opaque block of the size its 32-bit layout shows.
 */
using System.Runtime.InteropServices;

namespace DocumentTextInternal {
	/// <summary>Value: type tag at 0, payload (up to a double) from 8.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct aa { }

	/// <summary>String record: length at 0, character pointer at 4.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct ab { }

	/// <summary>Collection (dictionary); only pointed at.</summary>
	internal struct ac { }

	/// <summary>Object: object number at 24.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 28)]
	internal struct ao { }

	/// <summary>Byte buffer: data pointer at 0, a word at 4, length at 8.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 12)]
	internal struct ax { }

	/// <summary>Eight words.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	internal struct cr { }

	/// <summary>Six words.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct cs { }

	/// <summary>One pointer word.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct cu { }

	/// <summary>List: count at 8.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 12)]
	internal struct dr { }
}
