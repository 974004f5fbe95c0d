/*
 * COM import of an IUnknown-based interface identified by a fixed GUID; vtable slots follow
 * declaration order, so members must keep their order.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("0000010B-0000-0000-C000-000000000046")]
public interface IFileBinding
{
	void GetCurrentFile(out Guid classId);

	/// <summary>
	/// PreserveSig returns the raw int result instead of turning failure codes into exceptions.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig)]
	int GetMode();

	/// <summary>
	/// fileName marshals as a null-terminated UTF-16 string.
	/// </summary>
	void Load([MarshalAs(UnmanagedType.LPWStr)] string fileName, int mode);

	void Save([MarshalAs(UnmanagedType.LPWStr)] string fileName, [MarshalAs(UnmanagedType.Bool)] bool remember);

	void SaveAs([MarshalAs(UnmanagedType.LPWStr)] string fileName);

	void GetHandle(out IntPtr handle);
}
