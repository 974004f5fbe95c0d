/*
 * COM import of a hidden IDispatch interface; its one call goes through DispId 271, and cancel is
 * passed by reference so the handler can change it.
 */
using System;
using System.Runtime.InteropServices;

[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D")]
[TypeLibType(TypeLibTypeFlags.FHidden)]
public interface IScriptDispatch
{
	[DispId(271)]
	void Dispatch([In][MarshalAs(UnmanagedType.IDispatch)] object browser, [In] ref object url, [In] ref object frame, [In] ref object statusCode, [In][Out] ref bool cancel);
}
