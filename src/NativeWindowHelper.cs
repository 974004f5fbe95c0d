/*
 * Fills a SizedNativeStruct with its own size and with InfoFlags as both mask and effects. It
 * copies the struct into CoTaskMem memory and sends its pointer with InfoMessage and wParam 1 to
 * the given window handle.
 */
using System;
using System.Runtime.InteropServices;

internal class NativeWindowHelper
{
    private const uint InfoFlags = 0x20;
    private const int One = 1;
    private const int WmUser = 0x400;
    private const int InfoMessage = 0x444;

    internal static void SendComboBoxInfo(IntPtr handle)
    {
        NativeMethods.SizedNativeStruct info;
        info = new NativeMethods.SizedNativeStruct();
        info.cbSize = (uint)Marshal.SizeOf<NativeMethods.SizedNativeStruct>(info);
        info.dwMask = InfoFlags;
        info.dwEffects = InfoFlags;
        IntPtr wParam = new IntPtr(1);
        IntPtr ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf<NativeMethods.SizedNativeStruct>(info));
        Marshal.StructureToPtr<NativeMethods.SizedNativeStruct>(info, ptr, false);
        NativeMethods.SendMessage(handle, InfoMessage, wParam, ptr);
        // SendMessage returns only after the window has handled the message, so the buffer can be
        // freed straight after the call.
        Marshal.FreeCoTaskMem(ptr);
    }
}
