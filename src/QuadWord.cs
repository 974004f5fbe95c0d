/*
 * Four packed uints totalling 16 bytes, laid out in declaration order for interop.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct QuadWord
{
	public uint Part0;

	public uint Part1;

	public uint Part2;

	public uint Part3;
}
