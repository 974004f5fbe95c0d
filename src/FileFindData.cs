/*
 * Struct shaped for a native find-file record, with COM FILETIME timestamps and fixed-size inline
 * strings; without a StructLayout attribute it uses the struct default of sequential layout.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

public struct FileFindData
{
	public int Attributes;

	public System.Runtime.InteropServices.ComTypes.FILETIME Created;

	public System.Runtime.InteropServices.ComTypes.FILETIME Accessed;

	public System.Runtime.InteropServices.ComTypes.FILETIME Written;

	public int SizeHigh;

	public int SizeLow;

	public int Reserved0;

	public int Reserved1;

	/// <summary>
	/// Marshaled inline as a 260-character buffer, the same size as MaxPath.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
	public string FileName;

	/// <summary>
	/// Marshaled inline as a 14-character buffer.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
	public string AlternateName;

	private const int MaxPath = 260;
}
