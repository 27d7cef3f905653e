/*
 * Declares an opaque value type fixed at 33 bytes whose only declared field is a long.
 */
namespace ManagedVariant
{
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using Microsoft.VisualC;
	[StructLayout(LayoutKind.Sequential, Size=33)]
	[MiscellaneousBits(65)]
	[NativeCppClass]
	[UnsafeValueType]
	[DebugInfoInPDB]
	internal struct NativeBuffer
	{
		private long data;
	}
}
