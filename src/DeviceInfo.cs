/*
 * Byte-packed, sequential struct for exchanging a fixed-layout record with native code; Pack = 1
 * removes all padding, so each field sits right after the previous one.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct DeviceInfo
{
	public int Left;

	public int Top;

	public int Right;

	public int Bottom;

	public short Horizontal;

	public short Vertical;

	public int Width;

	public int Height;

	public int Depth;

	public int Planes;

	public int Bits;

	public int Compression;

	public int ImageSize;

	public int Resolution;

	public QuadWord Extra;

	public int ColorsUsed;

	public int ColorsImportant;

	/// <summary>
	/// Marshaled inline as 64 ushort values, 128 bytes, rather than as a pointer.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
	public ushort[] Palette;
}
