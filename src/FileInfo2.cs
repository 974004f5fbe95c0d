/*
 * Mutable struct bundling a name, a 64-bit size, a path and integer flags.
 */
using System;

public struct FileInfo2
{
	public string Name;

	public long Size;

	public string Path;

	public int Flags;
}
