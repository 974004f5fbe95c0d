/*
 * Runs a nested Win32 message loop that swallows most messages while it is active. Around that
 * loop it manages a set of Windows hooks, an optional subclass of the active window and an
 * Application message filter. RunMessageLoop may subclass the active window, then pumps GetMessage
 * and hands each message to PreFilterMessage. Unfiltered messages are dispatched, or reposted once
 * AbortMessageLoop has set PassThroughMessages. Each Install method sets a bit in hookFlags that
 * its Uninstall method or UninstallAllHooks clears. Dispose, or the finalizer, unregisters the
 * filter, removes hooks and subclass and drops the delegates.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Nevron.Interop.Win32;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// Implements IMessageFilter, so the same PreFilterMessage decides for the private loop and, after
/// RegisterMessageFilter, for the application's own loop.
/// </summary>
public class MessageHookManager : IMessageFilter, IDisposable
{
    /// <summary>
    /// Window handles, stored boxed as nint, that IsExcludedWindow compares against a message's
    /// HWnd.
    /// </summary>
    [NonSerialized]
    internal ArrayList ExcludedHandles;
    /// <summary>
    /// NMenuWindow instances added by RegisterMenuWindow without duplicates; AbortMessageLoop
    /// clears the whole list when the loop ends.
    /// </summary>
    [NonSerialized]
    internal ArrayList MenuWindows;
    /// <summary>
    /// The window subclassed by SubclassActiveWindow; RestoreWindowProc reinstalls its original
    /// procedure and sets this back to null.
    /// </summary>
    internal Control HostControl;
    /// <summary>
    /// One bit per installed hook: Option1 get-message, Option2 call-window-procedure, Option4
    /// mouse, Option8 low-level mouse, Option16 shell, Option32 keyboard, Option64 message filter;
    /// Option0 is the value with none of them set.
    /// </summary>
    [NonSerialized]
    internal EdgeFlags hookFlags;
    /// <summary>
    /// Hook handles returned by SetWindowsHookEx and reset to zero on uninstall; most callbacks
    /// test their handle for zero before forwarding.
    /// </summary>
    [NonSerialized]
    internal nint getMessageHook;
    [NonSerialized]
    internal nint messageFilterHook;
    [NonSerialized]
    internal nint mouseLowLevelHook;
    [NonSerialized]
    internal nint shellHook;
    [NonSerialized]
    internal nint keyboardHook;
    [NonSerialized]
    internal nint callWndHook;
    [NonSerialized]
    internal nint mouseHook;
    /// <summary>
    /// Set by AbortMessageLoop; makes RunMessageLoop repost its current message and exit, and makes
    /// HandleWindowProc stop altering messages.
    /// </summary>
    [NonSerialized]
    internal bool PassThroughMessages;
    [NonSerialized]
    internal bool IsFilterRegistered;
    /// <summary>
    /// Reported by IsPumping; true from the start of RunMessageLoop until AbortMessageLoop runs.
    /// </summary>
    [NonSerialized]
    internal bool pumpActive;
    /// <summary>
    /// Each callback is held in a field so the delegate handed to native code stays reachable for
    /// as long as the hook or subclass can call it.
    /// </summary>
    [NonSerialized]
    internal Nevron.Interop.Win32.WindowProcDelegate windowProcDelegate;
    [NonSerialized]
    internal Nevron.Interop.Win32.KeyboardHookProc keyboardHookProc;
    [NonSerialized]
    internal Nevron.Interop.Win32.MouseLowLevelHookProc mouseLowLevelHookProc;
    [NonSerialized]
    internal Nevron.Interop.Win32.GetMessageHookProc getMessageHookProc;
    [NonSerialized]
    internal Nevron.Interop.Win32.MessageFilterHookProc messageFilterHookProc;
    [NonSerialized]
    internal Nevron.Interop.Win32.MouseHookProc mouseHookProc;
    [NonSerialized]
    internal Nevron.Interop.Win32.ShellHookProc shellHookProc;
    [NonSerialized]
    internal Nevron.Interop.Win32.CallWndHookProc callWndHookProc;
    internal bool IsSubclassed;
    internal bool isDisposed;
    /// <summary>
    /// Procedure returned by SetWindowLong when subclassing; HandleWindowProc forwards to it and
    /// RestoreWindowProc puts it back.
    /// </summary>
    internal nint originalWindowProc;
    /// <summary>
    /// Static, so shared by every instance: raised by each RunMessageLoop and lowered only by
    /// AbortMessageLoop, giving the nesting depth of loops.
    /// </summary>
    private static int pumpDepth;

    public static int PumpDepth()
    {
        return pumpDepth;
    }

    public bool IsPumping()
    {
        return pumpActive;
    }

    /// <summary>
    /// Binds every callback to its delegate field up front, so the Install methods and the
    /// subclassing only pass these fields to native code.
    /// </summary>
    public MessageHookManager()
    {
        getMessageHookProc = GetMessageHookCallback;
        mouseHookProc = MouseHookCallback;
        mouseLowLevelHookProc = MouseLowLevelHookCallback;
        callWndHookProc = CallWndHookCallback;
        shellHookProc = ShellHookCallback;
        keyboardHookProc = KeyboardHookCallback;
        windowProcDelegate = HandleWindowProc;
        messageFilterHookProc = MessageFilterHookCallback;
        hookFlags = EdgeFlags.Option0;
        ExcludedHandles = new ArrayList();
        MenuWindows = new ArrayList();
    }

    public void RegisterMessageFilter()
    {
        // A repeat call is a no-op while the flag is set; the flag is set before AddMessageFilter,
        // and an exception from it is ignored.
        if (!IsFilterRegistered)
        {
            try
            {
                IsFilterRegistered = true;
                Application.AddMessageFilter(this);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Blocks the caller until the loop ends: on WM_QUIT or a GetMessage error, after
    /// PassThroughMessages is set, or when an exception aborts it.
    /// </summary>
    public virtual void RunMessageLoop(bool subclassWindow)
    {
        if (subclassWindow)
        {
            SubclassActiveWindow();
        }

        // Set before DoEvents, so handlers run from it already see IsPumping true and the raised
        // depth.
        pumpActive = true;
        PassThroughMessages = false;
        pumpDepth += 1;

        NUser32.MSG msg = default(NUser32.MSG);
        Application.DoEvents();
        try
        {
            while (true)
            {
                // GetMessage returns 0 for WM_QUIT and -1 on error; either way hooks and subclass
                // are removed and WM_QUIT is posted again with the same exit code, so the
                // enclosing loop also ends.
                if (NUser32.GetMessage(ref msg, IntPtr.Zero, 0, 0) <= 0)
                {
                    UninstallAllHooks();
                    RestoreWindowProc();
                    NUser32.PostQuitMessage((int)msg.wParam);
                    break;
                }

                Message message = Message.Create(msg.hwnd, msg.msg, msg.wParam, msg.lParam);
                // True from PreFilterMessage means the message is swallowed; otherwise it is
                // dispatched, or, once PassThroughMessages is set, posted back so the loop that
                // resumes after this one receives it.
                if (!PreFilterMessage(ref message))
                {
                    if (!PassThroughMessages)
                    {
                        NUser32.TranslateMessage(ref msg);
                        NUser32.DispatchMessage(ref msg);
                    }
                    else
                    {
                        NUser32.PostMessage(msg.hwnd, msg.msg, msg.wParam, msg.lParam);
                    }
                }

                // Checked after every message, swallowed ones included, so an AbortMessageLoop
                // call made while handling a message ends the loop right after it.
                if (PassThroughMessages)
                {
                    break;
                }
            }
        }
        catch (Exception)
        {
            // Any exception ends the loop the same way AbortMessageLoop does and is not rethrown.
            AbortMessageLoop();
        }
    }

    internal bool ContainsMenuWindow(Control control)
    {
        return MenuWindows.Contains(control);
    }

    public void Dispose()
    {
        // The isDisposed flag makes repeated calls, the finalizer's included, release resources
        // only once.
        if (!isDisposed)
        {
            isDisposed = true;
            ReleaseResources();
        }

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Update paints the host's pending invalid area while its subclass is still in place; then
    /// hooks and subclass are removed and the shared depth drops by one.
    /// </summary>
    public void AbortMessageLoop()
    {
        Control control = HostControl;
        if (control != null)
        {
            control.Update();
        }

        // RunMessageLoop only sees this after it returns from handling its current message.
        PassThroughMessages = true;
        UninstallAllHooks();
        RestoreWindowProc();
        MenuWindows.Clear();
        pumpActive = false;
        pumpDepth -= 1;
    }

    protected virtual bool PreFilterNativeMessage(ref NUser32.MSG msg)
    {
        Message message = Message.Create(msg.hwnd, msg.msg, msg.wParam, msg.lParam);
        return PreFilterMessage(ref message);
    }

    ~MessageHookManager()
    {
        Dispose();
    }

    /// <summary>
    /// While the loop runs, WM_NCACTIVATE (134) is forwarded with wParam forced to 1 so the frame
    /// is drawn as active. WM_DESTROY (2) is answered with 0 and never reaches the original
    /// procedure. Every other message, and all messages once PassThroughMessages is set, reach
    /// originalWindowProc unchanged.
    /// </summary>
    protected virtual int HandleWindowProc(nint hWnd, int msg, nint wParam, nint lParam)
    {
        if (!PassThroughMessages)
        {
            if (msg != 134)
            {
                if (msg == 2)
                {
                    return 0;
                }
            }
            else
            {
                wParam = 1;
            }
        }

        return NUser32.CallWindowProc(originalWindowProc, hWnd, msg, wParam, lParam);
    }

    /// <summary>
    /// Linear scan returning true on the first handle equal to the message's HWnd; an empty list
    /// returns false at once.
    /// </summary>
    protected internal virtual bool IsExcludedWindow(Message message)
    {
        if (ExcludedHandles.Count > 0)
        {
            IEnumerator enumerator = ExcludedHandles.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    nint handle = (nint)enumerator.Current;
                    if (message.HWnd == handle)
                    {
                        return true;
                    }
                }
            }
            finally
            {
                if (enumerator is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }

        return false;
    }

    /// <summary>
    /// WH_KEYBOARD (2) hook limited to NUIManager.ThreadID with no module handle; the Option32 bit
    /// makes a second call a no-op.
    /// </summary>
    public void InstallKeyboardHook()
    {
        if ((hookFlags & EdgeFlags.Option32) == EdgeFlags.Option0)
        {
            keyboardHook = NUser32.SetWindowsHookEx(2, keyboardHookProc, IntPtr.Zero,
                Nevron.UI.WinForm.Controls.NUIManager.ThreadID);
            hookFlags |= EdgeFlags.Option32;
        }
    }

    /// <summary>
    /// Forwards to the next hook only while the handle is non-zero; otherwise, or if the call
    /// throws, returns 0.
    /// </summary>
    protected virtual int KeyboardHookCallback(int code, nint wParam, nint lParam)
    {
        if (!(keyboardHook == IntPtr.Zero))
        {
            try
            {
                return NUser32.CallNextHookEx(keyboardHook, code, wParam, lParam);
            }
            catch
            {
                return 0;
            }
        }

        return 0;
    }

    public void UninstallKeyboardHook()
    {
        // Only acts when the bit is set, so calling it with no hook installed does nothing.
        if ((hookFlags & EdgeFlags.Option32) != EdgeFlags.Option0)
        {
            NUser32.UnhookWindowsHookEx(keyboardHook);
            keyboardHook = IntPtr.Zero;
            hookFlags &= ~EdgeFlags.Option32;
        }
    }

    internal void RegisterMenuWindow(NMenuWindow menuWindow)
    {
        if (!MenuWindows.Contains(menuWindow))
        {
            MenuWindows.Add(menuWindow);
        }
    }

    internal void UnregisterMenuWindow(NMenuWindow menuWindow)
    {
        if (MenuWindows.Contains(menuWindow))
        {
            MenuWindows.Remove(menuWindow);
        }
    }

    /// <summary>
    /// Writes originalWindowProc back through GWL_WNDPROC (-4) and detaches HostControl; runs only
    /// while a subclass is recorded, and if a step throws the remaining steps are skipped.
    /// </summary>
    internal void RestoreWindowProc()
    {
        if (IsSubclassed && HostControl != null)
        {
            try
            {
                NUser32.SetWindowLong(HostControl.Handle, -4, originalWindowProc);
                HostControl.Update();
                HostControl = null;
                IsSubclassed = false;
            }
            catch
            {
            }
        }
    }

    private void SubclassActiveWindow()
    {
        if (!IsSubclassed)
        {
            // Prefers the active WinForms form and falls back to the control owning the native
            // active window; if neither exists nothing is subclassed.
            Form form = Form.ActiveForm;
            Control control;
            if (form != null)
            {
                control = form;
            }
            else
            {
                control = Control.FromHandle(NUser32.GetActiveWindow());
            }

            if (control != null)
            {
                try
                {
                    HostControl = control;
                    // HostControl is assigned before the swap, so if SetWindowLong throws it stays
                    // set while IsSubclassed stays false and RestoreWindowProc ignores it.
                    originalWindowProc = NUser32.SetWindowLong(control.Handle, -4, windowProcDelegate);
                    IsSubclassed = true;
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// WH_MOUSE_LL (14) with thread 0 is system-wide, so it gets the module handle of the module
    /// defining this object's type rather than a thread id.
    /// </summary>
    public void InstallMouseLowLevelHook()
    {
        if ((hookFlags & EdgeFlags.Option8) == EdgeFlags.Option0)
        {
            nint module = Marshal.GetHINSTANCE(GetType().Module);
            mouseLowLevelHook = NUser32.SetWindowsHookEx(14, mouseLowLevelHookProc, module, 0);
            hookFlags |= EdgeFlags.Option8;
        }
    }

    public void UninstallMouseLowLevelHook()
    {
        if ((hookFlags & EdgeFlags.Option8) != EdgeFlags.Option0)
        {
            NUser32.UnhookWindowsHookEx(mouseLowLevelHook);
            mouseLowLevelHook = IntPtr.Zero;
            hookFlags &= ~EdgeFlags.Option8;
        }
    }

    /// <summary>
    /// WH_MOUSE (7) hook for NUIManager.ThreadID only.
    /// </summary>
    public void InstallMouseHook()
    {
        if ((hookFlags & EdgeFlags.Option4) == EdgeFlags.Option0)
        {
            mouseHook = NUser32.SetWindowsHookEx(7, mouseHookProc, IntPtr.Zero,
                Nevron.UI.WinForm.Controls.NUIManager.ThreadID);
            hookFlags |= EdgeFlags.Option4;
        }
    }

    public void UninstallMouseHook()
    {
        if ((hookFlags & EdgeFlags.Option4) != EdgeFlags.Option0)
        {
            NUser32.UnhookWindowsHookEx(mouseHook);
            mouseHook = IntPtr.Zero;
            hookFlags &= ~EdgeFlags.Option4;
        }
    }

    /// <summary>
    /// WH_MSGFILTER (-1) hook for NUIManager.ThreadID only.
    /// </summary>
    public void InstallMessageFilterHook()
    {
        if ((hookFlags & EdgeFlags.Option64) == EdgeFlags.Option0)
        {
            messageFilterHook = NUser32.SetWindowsHookEx(-1, messageFilterHookProc, IntPtr.Zero,
                Nevron.UI.WinForm.Controls.NUIManager.ThreadID);
            hookFlags |= EdgeFlags.Option64;
        }
    }

    protected virtual int MessageFilterHookCallback(int code, nint wParam, nint lParam)
    {
        // Unlike the other callbacks, forwards without testing the handle for zero.
        return NUser32.CallNextHookEx(messageFilterHook, code, wParam, lParam);
    }

    public void UninstallMessageFilterHook()
    {
        if ((hookFlags & EdgeFlags.Option64) != EdgeFlags.Option0)
        {
            NUser32.UnhookWindowsHookEx(messageFilterHook);
            messageFilterHook = IntPtr.Zero;
            hookFlags &= ~EdgeFlags.Option64;
        }
    }

    /// <summary>
    /// Hooks and subclass are removed while handles and delegates are still set, and only then are
    /// the fields cleared. ExcludedHandles becomes null, so IsExcludedWindow must not run after
    /// this.
    /// </summary>
    protected virtual void ReleaseResources()
    {
        UnregisterMessageFilter();
        UninstallAllHooks();
        RestoreWindowProc();
        HostControl = null;
        mouseHook = IntPtr.Zero;
        mouseLowLevelHook = IntPtr.Zero;
        getMessageHook = IntPtr.Zero;
        callWndHook = IntPtr.Zero;
        shellHook = IntPtr.Zero;
        keyboardHook = IntPtr.Zero;
        originalWindowProc = IntPtr.Zero;
        getMessageHookProc = null;
        mouseHookProc = null;
        mouseLowLevelHookProc = null;
        callWndHookProc = null;
        shellHookProc = null;
        keyboardHookProc = null;
        windowProcDelegate = null;
        hookFlags = EdgeFlags.Option0;
        ExcludedHandles.Clear();
        ExcludedHandles = null;
    }

    /// <summary>
    /// Returns false, letting the message through, only for WM_SETFOCUS and WM_KILLFOCUS (7, 8),
    /// WM_PAINT (15), WM_NCHITTEST (132), WM_TIMER (275) and the hover and leave messages 672 to
    /// 675. Any other message returns true and is swallowed.
    /// </summary>
    public virtual bool PreFilterMessage(ref Message message)
    {
        int msg = message.Msg;
        if (msg <= 15)
        {
            // The unsigned cast makes values below 7 wrap to large numbers, so the test holds only
            // for 7 and 8; for example msg 5 gives 0xFFFFFFFE.
            if ((uint)(msg - 7) <= 1u || msg == 15)
            {
                return false;
            }
        }
        else
        {
            // Same unsigned range test, true only for 672 through 675.
            if (msg == 132 || msg == 275 || (uint)(msg - 672) <= 3u)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Forwards the low-level mouse data to the next hook while the handle is non-zero; returns 0
    /// otherwise or if the call throws.
    /// </summary>
    protected virtual int MouseLowLevelHookCallback(int code, nint wParam, ref NWin32.MSLLHOOKSTRUCT hookStruct)
    {
        if (!(mouseLowLevelHook == IntPtr.Zero))
        {
            try
            {
                return NUser32.CallNextHookEx(mouseLowLevelHook, code, wParam, ref hookStruct);
            }
            catch
            {
                return 0;
            }
        }

        return 0;
    }

    /// <summary>
    /// Forwards to the next get-message hook while the handle is non-zero; returns 0 otherwise or
    /// on exception.
    /// </summary>
    protected virtual int GetMessageHookCallback(int code, nint wParam, ref Message message)
    {
        if (!(getMessageHook == IntPtr.Zero))
        {
            try
            {
                return NUser32.CallNextHookEx(getMessageHook, code, wParam, ref message);
            }
            catch
            {
                return 0;
            }
        }

        return 0;
    }

    /// <summary>
    /// WH_GETMESSAGE (3) hook for NUIManager.ThreadID only.
    /// </summary>
    public void InstallGetMessageHook()
    {
        if ((hookFlags & EdgeFlags.Option1) == EdgeFlags.Option0)
        {
            getMessageHook = NUser32.SetWindowsHookEx(3, getMessageHookProc, IntPtr.Zero,
                Nevron.UI.WinForm.Controls.NUIManager.ThreadID);
            hookFlags |= EdgeFlags.Option1;
        }
    }

    public void UninstallGetMessageHook()
    {
        if ((hookFlags & EdgeFlags.Option1) != EdgeFlags.Option0)
        {
            NUser32.UnhookWindowsHookEx(getMessageHook);
            getMessageHook = IntPtr.Zero;
            hookFlags &= ~EdgeFlags.Option1;
        }
    }

    /// <summary>
    /// Forwards to the next mouse hook while the handle is non-zero; if the call throws, the mouse
    /// hook removes itself and 0 is returned.
    /// </summary>
    protected virtual int MouseHookCallback(int code, nint wParam, ref NWin32.MOUSEHOOKSTRUCT hookStruct)
    {
        if (!(mouseHook == IntPtr.Zero))
        {
            try
            {
                return NUser32.CallNextHookEx(mouseHook, code, wParam, ref hookStruct);
            }
            catch
            {
                UninstallMouseHook();
                return 0;
            }
        }

        return 0;
    }

    public void UnregisterMessageFilter()
    {
        // A repeat call is a no-op; the flag is cleared first and an exception from
        // RemoveMessageFilter is ignored.
        if (IsFilterRegistered)
        {
            try
            {
                IsFilterRegistered = false;
                Application.RemoveMessageFilter(this);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// WH_SHELL (10) hook for NUIManager.ThreadID only.
    /// </summary>
    public void InstallShellHook()
    {
        if ((hookFlags & EdgeFlags.Option16) == EdgeFlags.Option0)
        {
            shellHook = NUser32.SetWindowsHookEx(10, shellHookProc, IntPtr.Zero,
                Nevron.UI.WinForm.Controls.NUIManager.ThreadID);
            hookFlags |= EdgeFlags.Option16;
        }
    }

    protected virtual int ShellHookCallback(int code, nint wParam, nint lParam)
    {
        if (!(shellHook == IntPtr.Zero))
        {
            try
            {
                return NUser32.CallNextHookEx(shellHook, code, wParam, lParam);
            }
            catch
            {
                return 0;
            }
        }

        return 0;
    }

    public void UninstallShellHook()
    {
        if ((hookFlags & EdgeFlags.Option16) != EdgeFlags.Option0)
        {
            NUser32.UnhookWindowsHookEx(shellHook);
            shellHook = IntPtr.Zero;
            hookFlags &= ~EdgeFlags.Option16;
        }
    }

    /// <summary>
    /// Removes each hook whose bit is set, then sets hookFlags to Option0.
    /// </summary>
    public void UninstallAllHooks()
    {
        if ((hookFlags & EdgeFlags.Option1) != EdgeFlags.Option0)
        {
            UninstallGetMessageHook();
        }

        if ((hookFlags & EdgeFlags.Option4) != EdgeFlags.Option0)
        {
            UninstallMouseHook();
        }

        if ((hookFlags & EdgeFlags.Option2) != EdgeFlags.Option0)
        {
            UninstallCallWndHook();
        }

        if ((hookFlags & EdgeFlags.Option1) != EdgeFlags.Option0)
        {
            UninstallGetMessageHook();
        }

        if ((hookFlags & EdgeFlags.Option8) != EdgeFlags.Option0)
        {
            UninstallMouseLowLevelHook();
        }

        if ((hookFlags & EdgeFlags.Option16) != EdgeFlags.Option0)
        {
            UninstallShellHook();
        }

        if ((hookFlags & EdgeFlags.Option32) != EdgeFlags.Option0)
        {
            UninstallKeyboardHook();
        }

        if ((hookFlags & EdgeFlags.Option64) != EdgeFlags.Option0)
        {
            UninstallMessageFilterHook();
        }

        hookFlags = EdgeFlags.Option0;
    }

    /// <summary>
    /// WH_CALLWNDPROC (4) hook for NUIManager.ThreadID only.
    /// </summary>
    public void InstallCallWndHook()
    {
        if ((hookFlags & EdgeFlags.Option2) == EdgeFlags.Option0)
        {
            callWndHook = NUser32.SetWindowsHookEx(4, callWndHookProc, IntPtr.Zero,
                Nevron.UI.WinForm.Controls.NUIManager.ThreadID);
            hookFlags |= EdgeFlags.Option2;
        }
    }

    /// <summary>
    /// Forwards the CWPSTRUCT to the next hook while the handle is non-zero; returns 0 otherwise or
    /// on exception.
    /// </summary>
    protected virtual int CallWndHookCallback(int code, nint wParam, ref NWin32.CWPSTRUCT cwpStruct)
    {
        if (!(callWndHook == IntPtr.Zero))
        {
            try
            {
                return NUser32.CallNextHookEx(callWndHook, code, wParam, ref cwpStruct);
            }
            catch
            {
                return 0;
            }
        }

        return 0;
    }

    public void UninstallCallWndHook()
    {
        if ((hookFlags & EdgeFlags.Option2) != EdgeFlags.Option0)
        {
            NUser32.UnhookWindowsHookEx(callWndHook);
            callWndHook = IntPtr.Zero;
            hookFlags &= ~EdgeFlags.Option2;
        }
    }
}
