/*
 * COM import of an IUnknown-based interface identified by a fixed GUID, whose members except
 * Attach take a native window handle as the first argument. Vtable slots follow declaration order,
 * so members must keep their order. Each member uses PreserveSig with a void return, so failure
 * codes never become managed exceptions.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("c43dc798-95d1-4bea-9030-bb99e2983a1a")]
internal interface IWindowHandler
{
	[MethodImpl(MethodImplOptions.PreserveSig)]
	void Attach();

	[MethodImpl(MethodImplOptions.PreserveSig)]
	void Detach(IntPtr hwnd);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	void Show(IntPtr hwnd);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	void Hide(IntPtr hwnd);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	void Activate(IntPtr hwnd);

	/// <summary>
	/// enabled marshals as a 4-byte Win32 BOOL.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig)]
	void Enable(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] bool enabled);

	/// <summary>
	/// completed and total are unsigned 64-bit values passed through unchanged.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig)]
	void SetRange(IntPtr hwnd, ulong completed, ulong total);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	void SendAction(IntPtr hwnd, PermissionFlags flags);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	void SetOwner(IntPtr hwnd, IntPtr owner);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	void Destroy(IntPtr hwnd);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	void SetParent(IntPtr hwnd, IntPtr parent);

	/// <summary>
	/// after is a raw handle and flags a raw uint, both passed unchanged.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig)]
	void SetPosition(IntPtr hwnd, IntPtr after, uint flags);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	void Move(IntPtr hwnd, IntPtr target);

	/// <summary>
	/// icon is a raw handle; title marshals as a null-terminated UTF-16 string.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig)]
	void SetTitle(IntPtr hwnd, IntPtr icon, [MarshalAs(UnmanagedType.LPWStr)] string title);

	/// <summary>
	/// text marshals as a null-terminated UTF-16 string.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig)]
	void SetText(IntPtr hwnd, [MarshalAs(UnmanagedType.LPWStr)] string text);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	void SetStyle(IntPtr hwnd, IntPtr style);
}
