// Stand-in for the Nevron UI library: Nevron.Interop.Win32, the Win32 declarations the program
// calls through the library (user32 and gdi32 imports, structures, hook delegates).
// Only what the program calls.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Nevron.Interop.Win32
{
	using Graphics = global::System.Drawing.Graphics;

	public delegate int WindowProcDelegate(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

	public delegate int KeyboardHookProc(int code, IntPtr wParam, IntPtr lParam);

	public delegate int ShellHookProc(int code, IntPtr wParam, IntPtr lParam);

	public delegate int MessageFilterHookProc(int code, IntPtr wParam, IntPtr lParam);

	public delegate int GetMessageHookProc(int code, IntPtr wParam, ref Message message);

	public delegate int MouseHookProc(int code, IntPtr wParam, ref NWin32.MOUSEHOOKSTRUCT hookStruct);

	public delegate int MouseLowLevelHookProc(int code, IntPtr wParam, ref NWin32.MSLLHOOKSTRUCT hookStruct);

	public delegate int CallWndHookProc(int code, IntPtr wParam, ref NWin32.CWPSTRUCT cwpStruct);

	public static class NWin32
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct POINT
		{
			public int x;
			public int y;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SIZE
		{
			public int cx;
			public int cy;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct MOUSEHOOKSTRUCT
		{
			public POINT pt;
			public IntPtr hwnd;
			public uint wHitTestCode;
			public IntPtr dwExtraInfo;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct MSLLHOOKSTRUCT
		{
			public POINT pt;
			public uint mouseData;
			public uint flags;
			public uint time;
			public IntPtr dwExtraInfo;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct CWPSTRUCT
		{
			public IntPtr lParam;
			public IntPtr wParam;
			public int message;
			public IntPtr hwnd;
		}
	}

	public static class NUser32
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct MSG
		{
			public IntPtr hwnd;
			public int msg;
			public IntPtr wParam;
			public IntPtr lParam;
			public int time;
			public NWin32.POINT pt;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct PAINTSTRUCT
		{
			public IntPtr hdc;
			public bool fErase;
			public NWin32.RECT rcPaint;
			public bool fRestore;
			public bool fIncUpdate;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public byte[] rgbReserved;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct BLENDFUNCTION
		{
			public byte BlendOp;
			public byte BlendFlags;
			public byte SourceConstantAlpha;
			public byte AlphaFormat;
		}

		[DllImport("user32.dll")]
		public static extern int GetMessage(ref MSG msg, IntPtr hWnd, int wMsgFilterMin, int wMsgFilterMax);

		[DllImport("user32.dll")]
		public static extern bool TranslateMessage(ref MSG msg);

		[DllImport("user32.dll")]
		public static extern IntPtr DispatchMessage(ref MSG msg);

		[DllImport("user32.dll")]
		public static extern void PostQuitMessage(int exitCode);

		[DllImport("user32.dll")]
		public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

		public static void SendNCCalcSize(IntPtr hWnd, bool resizeRedraw)
		{
			// SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_NOACTIVATE | SWP_FRAMECHANGED, plus SWP_NOREDRAW unless asked to redraw.
			int flags = 0x0001 | 0x0002 | 0x0004 | 0x0010 | 0x0020 | (resizeRedraw ? 0 : 0x0008);
			SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0, flags);
		}

		[DllImport("user32.dll")]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int flags);

		[DllImport("user32.dll")]
		public static extern IntPtr SetActiveWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern IntPtr GetActiveWindow();

		[DllImport("user32.dll")]
		public static extern IntPtr GetCapture();

		[DllImport("user32.dll")]
		public static extern bool ShowWindow(IntPtr hWnd, int cmdShow);

		[DllImport("user32.dll")]
		public static extern bool DestroyWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("user32.dll", EntryPoint = "BeginPaint")]
		private static extern IntPtr BeginPaintWin32(IntPtr hWnd, ref PAINTSTRUCT paintStruct);

		[DllImport("user32.dll", EntryPoint = "EndPaint")]
		private static extern bool EndPaintWin32(IntPtr hWnd, ref PAINTSTRUCT paintStruct);

		private static readonly global::System.Collections.Generic.Dictionary<IntPtr, Graphics> painting = new global::System.Collections.Generic.Dictionary<IntPtr, Graphics>();

		/// <summary>user32 on Windows; elsewhere (Mono has no user32) a device context over the window's graphics, so Graphics.FromHdc paints the window.</summary>
		public static IntPtr BeginPaint(IntPtr hWnd, ref PAINTSTRUCT paintStruct)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				return BeginPaintWin32(hWnd, ref paintStruct);
			Graphics graphics = Graphics.FromHwnd(hWnd);
			paintStruct.hdc = graphics.GetHdc();
			painting[paintStruct.hdc] = graphics;
			return paintStruct.hdc;
		}

		public static bool EndPaint(IntPtr hWnd, ref PAINTSTRUCT paintStruct)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				return EndPaintWin32(hWnd, ref paintStruct);
			if (painting.TryGetValue(paintStruct.hdc, out Graphics graphics))
			{
				painting.Remove(paintStruct.hdc);
				graphics.ReleaseHdc(paintStruct.hdc);
				graphics.Dispose();
			}
			return true;
		}

		[DllImport("user32.dll")]
		public static extern bool UpdateLayeredWindow(IntPtr hWnd, IntPtr hdcDst, ref NWin32.POINT pptDst, ref NWin32.SIZE psize, IntPtr hdcSrc, ref NWin32.POINT pptSrc, int crKey, ref BLENDFUNCTION pblend, int dwFlags);

		[DllImport("user32.dll")]
		public static extern int CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
		public static extern IntPtr SetWindowLong(IntPtr hWnd, int index, IntPtr newLong);

		[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
		public static extern IntPtr SetWindowLong(IntPtr hWnd, int index, WindowProcDelegate newLong);

		[DllImport("user32.dll")]
		public static extern IntPtr SetWindowsHookEx(int idHook, KeyboardHookProc proc, IntPtr hMod, int threadId);

		[DllImport("user32.dll")]
		public static extern IntPtr SetWindowsHookEx(int idHook, ShellHookProc proc, IntPtr hMod, int threadId);

		[DllImport("user32.dll")]
		public static extern IntPtr SetWindowsHookEx(int idHook, MessageFilterHookProc proc, IntPtr hMod, int threadId);

		[DllImport("user32.dll")]
		public static extern IntPtr SetWindowsHookEx(int idHook, GetMessageHookProc proc, IntPtr hMod, int threadId);

		[DllImport("user32.dll")]
		public static extern IntPtr SetWindowsHookEx(int idHook, MouseHookProc proc, IntPtr hMod, int threadId);

		[DllImport("user32.dll")]
		public static extern IntPtr SetWindowsHookEx(int idHook, MouseLowLevelHookProc proc, IntPtr hMod, int threadId);

		[DllImport("user32.dll")]
		public static extern IntPtr SetWindowsHookEx(int idHook, CallWndHookProc proc, IntPtr hMod, int threadId);

		[DllImport("user32.dll")]
		public static extern bool UnhookWindowsHookEx(IntPtr hook);

		[DllImport("user32.dll")]
		public static extern int CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern int CallNextHookEx(IntPtr hook, int code, IntPtr wParam, ref Message message);

		[DllImport("user32.dll")]
		public static extern int CallNextHookEx(IntPtr hook, int code, IntPtr wParam, ref NWin32.MOUSEHOOKSTRUCT hookStruct);

		[DllImport("user32.dll")]
		public static extern int CallNextHookEx(IntPtr hook, int code, IntPtr wParam, ref NWin32.MSLLHOOKSTRUCT hookStruct);

		[DllImport("user32.dll")]
		public static extern int CallNextHookEx(IntPtr hook, int code, IntPtr wParam, ref NWin32.CWPSTRUCT cwpStruct);
	}

	public static class NGdi32
	{
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr obj);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr obj);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteDC(IntPtr hdc);
	}

	/// <summary>Gives a device context for a Graphics and releases it on Dispose.</summary>
	public class NHdcWrapper : IDisposable
	{
		private readonly Graphics graphics;
		private IntPtr hdc;

		public NHdcWrapper(Graphics graphics, bool keepClip) { this.graphics = graphics; }

		public IntPtr GetHdc()
		{
			if (hdc == IntPtr.Zero)
				hdc = graphics.GetHdc();
			return hdc;
		}

		public void Dispose()
		{
			if (hdc != IntPtr.Zero)
				graphics.ReleaseHdc(hdc);
			hdc = IntPtr.Zero;
		}
	}
}
