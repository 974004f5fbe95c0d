/*
 * Packed sequential struct of uint fields and two private IntPtr members, so its size differs
 * between 32-bit and 64-bit processes.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct HandleInfo
{
	public uint Flags0;

	public uint Flags1;

	public uint Flags2;

	public uint Flags3;

	public uint Flags4;

	public uint Flags5;

	private IntPtr handle0;

	public uint Flags6;

	private IntPtr handle1;

	public uint Flags7;

	public uint Flags8;
}
