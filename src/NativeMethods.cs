using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Nevron.Interop.Win32;

/// <summary>
/// The Windows calls of the program. On Windows each method calls the system function through its
/// DllImport. Elsewhere (Mono) the user32, gdi32, kernel32, shell32, uxtheme, comctl32, wininet
/// and avifil32 functions do not exist, so each method does what its callers need without them, or
/// reports failure the way the system function would. The GDI+ calls go to gdiplus.dll, which Mono
/// maps to libgdiplus, so they are called on every platform.
/// </summary>
internal static class NativeMethods
{
	private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

	/// <summary>E_FAIL, returned by the AVI calls where there is no Video for Windows.</summary>
	private const int Failed = unchecked((int)0x80004005);

	private const int EmSetMargins = 0xD3;

	private const int LeftAndRightMargins = 3;

	/// <summary>Bitmaps selected into the stand-in device contexts made off Windows.</summary>
	private static readonly Dictionary<IntPtr, IntPtr> selectedBitmaps = new Dictionary<IntPtr, IntPtr>();

	private static int nextDeviceContext = 0x1000;

	/// <summary>The share types of NetShareEnum (STYPE_*).</summary>
	[Flags]
	internal enum ShareFlags : uint
	{
		Disk = 0,
		Printer = 1,
		Device = 2,
		Ipc = 3,
		Special = 0x80000000
	}

	/// <summary>A structure whose first field is its own size, followed by two flag fields.</summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct SizedNativeStruct
	{
		public uint cbSize;

		public uint dwMask;

		public uint dwEffects;
	}

	/// <summary>BLENDFUNCTION: operation, flags, constant alpha, alpha format.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct BlendFunction
	{
		public byte BlendOp;

		public byte BlendFlags;

		public byte SourceConstantAlpha;

		public byte AlphaFormat;
	}

	/// <summary>ICONINFO: icon (true) or cursor (false), the hotspot, and the mask and colour bitmaps.</summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct IconInfoData
	{
		public bool fIcon;

		public int xHotspot;

		public int yHotspot;

		public IntPtr hbmMask;

		public IntPtr hbmColor;
	}

	/// <summary>SHFILEINFO.</summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct ShellFileInfo
	{
		public IntPtr hIcon;

		public int iIcon;

		public uint dwAttributes;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		public string szDisplayName;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
		public string szTypeName;
	}

	/// <summary>
	/// Copies the points into unmanaged memory as pairs of ints, for the GDI+ polygon calls. The
	/// caller frees the block with Marshal.FreeHGlobal.
	/// </summary>
	internal static IntPtr AllocPointArray(Point[] points)
	{
		IntPtr block = Marshal.AllocHGlobal(points.Length * 8);
		for (int i = 0; i < points.Length; i++)
		{
			Marshal.WriteInt32(block, i * 8, points[i].X);
			Marshal.WriteInt32(block, i * 8 + 4, points[i].Y);
		}
		return block;
	}

	/// <summary>Sets the left and right margins of an edit control (EM_SETMARGINS).</summary>
	internal static void SetEditMargins(int left, int right, IntPtr handle)
	{
		SendMessage(handle, EmSetMargins, new IntPtr(LeftAndRightMargins), new IntPtr((right << 16) | (left & 0xFFFF)));
	}

	// GDI+ (libgdiplus under Mono)

	[DllImport("gdiplus.dll", ExactSpelling = true)]
	internal static extern int GdipFillPolygonI(HandleRef graphics, HandleRef brush, IntPtr points, int count, int fillMode);

	[DllImport("gdiplus.dll", ExactSpelling = true)]
	internal static extern int GdipFillRectangleI(HandleRef graphics, HandleRef brush, int x, int y, int width, int height);

	// wininet

	[DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
	private static extern bool InternetGetConnectedStateNative(out int flags, int reserved);

	internal static bool InternetGetConnectedState(out int flags, int reserved)
	{
		if (IsWindows)
		{
			return InternetGetConnectedStateNative(out flags, reserved);
		}
		flags = 0;
		return NetworkInterface.GetIsNetworkAvailable();
	}

	// user32: windows and messages

	[DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
	private static extern bool SetForegroundWindowNative(IntPtr hWnd);

	/// <summary>Off Windows only a window of this process can be brought forward.</summary>
	internal static bool SetForegroundWindow(IntPtr hWnd)
	{
		if (IsWindows)
		{
			return SetForegroundWindowNative(hWnd);
		}
		Form form = Control.FromHandle(hWnd) as Form;
		if (form == null)
		{
			return false;
		}
		form.Activate();
		return true;
	}

	[DllImport("user32.dll", EntryPoint = "SendMessage")]
	private static extern IntPtr SendMessageNative(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

	/// <summary>Off Windows there is no window procedure to send to; the message is not handled.</summary>
	internal static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
	{
		if (IsWindows)
		{
			return SendMessageNative(hWnd, msg, wParam, lParam);
		}
		return IntPtr.Zero;
	}

	[DllImport("user32.dll", EntryPoint = "LockWindowUpdate")]
	private static extern bool LockWindowUpdateNative(IntPtr hWndLock);

	/// <summary>Off Windows redrawing is not held back; the result is the same once unlocked.</summary>
	internal static bool LockWindowUpdate(IntPtr hWndLock)
	{
		if (IsWindows)
		{
			return LockWindowUpdateNative(hWndLock);
		}
		return true;
	}

	[DllImport("user32.dll", EntryPoint = "WindowFromPoint")]
	private static extern IntPtr WindowFromPointNative(Point point);

	/// <summary>Off Windows the deepest visible control of this process's forms under the screen point.</summary>
	internal static IntPtr WindowFromPoint(Point point)
	{
		if (IsWindows)
		{
			return WindowFromPointNative(point);
		}
		for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
		{
			Form form = Application.OpenForms[i];
			if (!form.Visible || !form.Bounds.Contains(point))
			{
				continue;
			}
			Control control = form;
			Control child = control.GetChildAtPoint(control.PointToClient(point), GetChildAtPointSkip.Invisible);
			while (child != null)
			{
				control = child;
				child = control.GetChildAtPoint(control.PointToClient(point), GetChildAtPointSkip.Invisible);
			}
			return control.Handle;
		}
		return IntPtr.Zero;
	}

	[DllImport("user32.dll", EntryPoint = "mouse_event")]
	private static extern void MouseEventNative(uint flags, uint dx, uint dy, uint data, IntPtr extraInfo);

	/// <summary>Off Windows no input can be synthesised; callers set the focus themselves afterwards.</summary>
	internal static void mouse_event(uint flags, uint dx, uint dy, uint data, IntPtr extraInfo)
	{
		if (IsWindows)
		{
			MouseEventNative(flags, dx, dy, data, extraInfo);
		}
	}

	[DllImport("user32.dll", EntryPoint = "UpdateLayeredWindow")]
	private static extern bool UpdateLayeredWindowNative(IntPtr hwnd, IntPtr hdcDst, ref Point pptDst, ref Size psize, IntPtr hdcSrc, ref Point pptSrc, int crKey, ref BlendFunction pblend, int dwFlags);

	/// <summary>
	/// Off Windows the form shows the bitmap selected into the source context as its background,
	/// at the given position and size, without per-pixel transparency.
	/// </summary>
	internal static bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref Point pptDst, ref Size psize, IntPtr hdcSrc, ref Point pptSrc, int crKey, ref BlendFunction pblend, int dwFlags)
	{
		if (IsWindows)
		{
			return UpdateLayeredWindowNative(hwnd, hdcDst, ref pptDst, ref psize, hdcSrc, ref pptSrc, crKey, ref pblend, dwFlags);
		}
		Form form = Control.FromHandle(hwnd) as Form;
		if (form == null || !selectedBitmaps.TryGetValue(hdcSrc, out IntPtr hBitmap) || hBitmap == IntPtr.Zero)
		{
			return false;
		}
		form.BackgroundImage = new Bitmap(Image.FromHbitmap(hBitmap));
		form.Bounds = new Rectangle(pptDst, psize);
		return true;
	}

	// user32 and gdi32: device contexts

	[DllImport("user32.dll", EntryPoint = "GetDC")]
	private static extern IntPtr GetDCNative(IntPtr hWnd);

	internal static IntPtr GetDC(IntPtr hWnd)
	{
		if (IsWindows)
		{
			return GetDCNative(hWnd);
		}
		return NewDeviceContext();
	}

	[DllImport("user32.dll", EntryPoint = "ReleaseDC")]
	private static extern int ReleaseDCNative(IntPtr hWnd, IntPtr hDC);

	internal static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
	{
		if (IsWindows)
		{
			return ReleaseDCNative(hWnd, hDC);
		}
		selectedBitmaps.Remove(hDC);
		return 1;
	}

	[DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")]
	private static extern IntPtr CreateCompatibleDCNative(IntPtr hDC);

	internal static IntPtr CreateCompatibleDC(IntPtr hDC)
	{
		if (IsWindows)
		{
			return CreateCompatibleDCNative(hDC);
		}
		return NewDeviceContext();
	}

	[DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
	private static extern bool DeleteDCNative(IntPtr hdc);

	internal static bool DeleteDC(IntPtr hdc)
	{
		if (IsWindows)
		{
			return DeleteDCNative(hdc);
		}
		selectedBitmaps.Remove(hdc);
		return true;
	}

	[DllImport("gdi32.dll", EntryPoint = "SelectObject")]
	private static extern IntPtr SelectObjectNative(IntPtr hDC, IntPtr hObject);

	/// <summary>Off Windows the stand-in context remembers the bitmap for UpdateLayeredWindow.</summary>
	internal static IntPtr SelectObject(IntPtr hDC, IntPtr hObject)
	{
		if (IsWindows)
		{
			return SelectObjectNative(hDC, hObject);
		}
		selectedBitmaps.TryGetValue(hDC, out IntPtr previous);
		selectedBitmaps[hDC] = hObject;
		return previous;
	}

	[DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
	private static extern bool DeleteObjectNative(IntPtr hObject);

	internal static bool DeleteObject(IntPtr hObject)
	{
		if (IsWindows)
		{
			return DeleteObjectNative(hObject);
		}
		return true;
	}

	[DllImport("gdi32.dll", EntryPoint = "BitBlt")]
	private static extern bool BitBltNative(IntPtr hdcDest, int xDest, int yDest, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, int rop);

	/// <summary>
	/// Off Windows the screen pixels behind a device context cannot be read, so nothing is copied
	/// and false is returned, as BitBlt does when it fails.
	/// </summary>
	internal static bool BitBlt(IntPtr hdcDest, int xDest, int yDest, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, int rop)
	{
		if (IsWindows)
		{
			return BitBltNative(hdcDest, xDest, yDest, width, height, hdcSrc, xSrc, ySrc, rop);
		}
		return false;
	}

	private static IntPtr NewDeviceContext()
	{
		IntPtr hdc = new IntPtr(nextDeviceContext++);
		selectedBitmaps[hdc] = IntPtr.Zero;
		return hdc;
	}

	// user32: icons

	[DllImport("user32.dll", EntryPoint = "GetIconInfo")]
	private static extern bool GetIconInfoNative(IntPtr hIcon, ref IconInfoData piconinfo);

	/// <summary>Off Windows the icon handle itself is kept in the colour bitmap field.</summary>
	internal static bool GetIconInfo(IntPtr hIcon, ref IconInfoData piconinfo)
	{
		if (IsWindows)
		{
			return GetIconInfoNative(hIcon, ref piconinfo);
		}
		piconinfo.fIcon = true;
		piconinfo.hbmMask = IntPtr.Zero;
		piconinfo.hbmColor = hIcon;
		return true;
	}

	[DllImport("user32.dll", EntryPoint = "CreateIconIndirect")]
	private static extern IntPtr CreateIconIndirectNative(ref IconInfoData icon);

	/// <summary>Off Windows the icon kept by GetIconInfo is returned; the hotspot is not applied.</summary>
	internal static IntPtr CreateIconIndirect(ref IconInfoData icon)
	{
		if (IsWindows)
		{
			return CreateIconIndirectNative(ref icon);
		}
		return icon.hbmColor;
	}

	// user32: clipboard

	[DllImport("user32.dll", EntryPoint = "OpenClipboard")]
	private static extern bool OpenClipboardNative(IntPtr hWndNewOwner);

	internal static bool OpenClipboard(IntPtr hWndNewOwner)
	{
		if (IsWindows)
		{
			return OpenClipboardNative(hWndNewOwner);
		}
		return true;
	}

	[DllImport("user32.dll", EntryPoint = "EmptyClipboard")]
	private static extern bool EmptyClipboardNative();

	internal static bool EmptyClipboard()
	{
		if (IsWindows)
		{
			return EmptyClipboardNative();
		}
		Clipboard.Clear();
		return true;
	}

	[DllImport("user32.dll", EntryPoint = "SetClipboardData")]
	private static extern IntPtr SetClipboardDataNative(uint uFormat, IntPtr hMem);

	/// <summary>
	/// Off Windows only CF_DIB (8) is taken: the device-independent bitmap in the block is read
	/// back into an image and put on the clipboard with Clipboard.SetImage.
	/// </summary>
	internal static IntPtr SetClipboardData(uint uFormat, IntPtr hMem)
	{
		if (IsWindows)
		{
			return SetClipboardDataNative(uFormat, hMem);
		}
		if (uFormat != 8u || hMem == IntPtr.Zero)
		{
			return IntPtr.Zero;
		}
		int headerSize = Marshal.ReadInt32(hMem, 0);
		int width = Marshal.ReadInt32(hMem, 4);
		int height = Math.Abs(Marshal.ReadInt32(hMem, 8));
		int bitCount = Marshal.ReadInt16(hMem, 14);
		int compression = Marshal.ReadInt32(hMem, 16);
		int imageSize = Marshal.ReadInt32(hMem, 20);
		int colorsUsed = Marshal.ReadInt32(hMem, 32);
		if (colorsUsed == 0 && bitCount <= 8)
		{
			colorsUsed = 1 << bitCount;
		}
		int tableSize = colorsUsed * 4 + (compression == 3 && headerSize == 40 ? 12 : 0);
		if (imageSize == 0)
		{
			imageSize = ((width * bitCount + 31) / 32) * 4 * height;
		}
		int dibSize = headerSize + tableSize + imageSize;
		byte[] file = new byte[14 + dibSize];
		file[0] = 66;
		file[1] = 77;
		Array.Copy(BitConverter.GetBytes(file.Length), 0, file, 2, 4);
		Array.Copy(BitConverter.GetBytes(14 + headerSize + tableSize), 0, file, 10, 4);
		Marshal.Copy(hMem, file, 14, dibSize);
		// As on Windows, the clipboard owns the block once it is set, so it is freed here.
		Marshal.FreeHGlobal(hMem);
		using (MemoryStream stream = new MemoryStream(file))
		using (Image image = Image.FromStream(stream))
		{
			Clipboard.SetImage(new Bitmap(image));
		}
		return hMem;
	}

	[DllImport("user32.dll", EntryPoint = "CloseClipboard")]
	private static extern bool CloseClipboardNative();

	internal static bool CloseClipboard()
	{
		if (IsWindows)
		{
			return CloseClipboardNative();
		}
		return true;
	}

	// uxtheme

	[DllImport("uxtheme.dll", EntryPoint = "OpenThemeData", CharSet = CharSet.Unicode)]
	private static extern IntPtr OpenThemeDataNative(IntPtr hwnd, string classList);

	/// <summary>Off Windows there are no visual styles: no theme, so callers draw without one.</summary>
	internal static IntPtr OpenThemeData(IntPtr hwnd, string classList)
	{
		if (IsWindows)
		{
			return OpenThemeDataNative(hwnd, classList);
		}
		return IntPtr.Zero;
	}

	[DllImport("uxtheme.dll", EntryPoint = "DrawThemeBackground")]
	private static extern int DrawThemeBackgroundNative(IntPtr hTheme, IntPtr hdc, int partId, int stateId, ref NWin32.RECT rect, IntPtr clipRect);

	internal static int DrawThemeBackground(IntPtr hTheme, IntPtr hdc, int partId, int stateId, ref NWin32.RECT rect, IntPtr clipRect)
	{
		if (IsWindows)
		{
			return DrawThemeBackgroundNative(hTheme, hdc, partId, stateId, ref rect, clipRect);
		}
		return Failed;
	}

	// comctl32: drag images

	[DllImport("comctl32.dll", EntryPoint = "ImageList_BeginDrag")]
	private static extern bool ImageListBeginDragNative(IntPtr himlTrack, int iTrack, int dxHotspot, int dyHotspot);

	/// <summary>Off Windows there is no drag image; false makes callers drag without it.</summary>
	internal static bool ImageList_BeginDrag(IntPtr himlTrack, int iTrack, int dxHotspot, int dyHotspot)
	{
		if (IsWindows)
		{
			return ImageListBeginDragNative(himlTrack, iTrack, dxHotspot, dyHotspot);
		}
		return false;
	}

	[DllImport("comctl32.dll", EntryPoint = "ImageList_EndDrag")]
	private static extern void ImageListEndDragNative();

	internal static void ImageList_EndDrag()
	{
		if (IsWindows)
		{
			ImageListEndDragNative();
		}
	}

	[DllImport("comctl32.dll", EntryPoint = "ImageList_DragEnter")]
	private static extern bool ImageListDragEnterNative(IntPtr hwndLock, int x, int y);

	internal static bool ImageList_DragEnter(IntPtr hwndLock, int x, int y)
	{
		if (IsWindows)
		{
			return ImageListDragEnterNative(hwndLock, x, y);
		}
		return false;
	}

	[DllImport("comctl32.dll", EntryPoint = "ImageList_DragLeave")]
	private static extern bool ImageListDragLeaveNative(IntPtr hwndLock);

	internal static bool ImageList_DragLeave(IntPtr hwndLock)
	{
		if (IsWindows)
		{
			return ImageListDragLeaveNative(hwndLock);
		}
		return false;
	}

	[DllImport("comctl32.dll", EntryPoint = "ImageList_DragMove")]
	private static extern bool ImageListDragMoveNative(int x, int y);

	internal static bool ImageList_DragMove(int x, int y)
	{
		if (IsWindows)
		{
			return ImageListDragMoveNative(x, y);
		}
		return false;
	}

	[DllImport("comctl32.dll", EntryPoint = "ImageList_DragShowNolock")]
	private static extern bool ImageListDragShowNolockNative(bool fShow);

	internal static bool ImageList_DragShowNolock(bool fShow)
	{
		if (IsWindows)
		{
			return ImageListDragShowNolockNative(fShow);
		}
		return false;
	}

	// shell32

	[DllImport("shell32.dll", EntryPoint = "SHGetFileInfo", CharSet = CharSet.Auto)]
	private static extern IntPtr SHGetFileInfoNative(string pszPath, uint dwFileAttributes, ref ShellFileInfo psfi, uint cbFileInfo, uint uFlags);

	/// <summary>Off Windows the icon is the one the framework associates with the file.</summary>
	internal static IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref ShellFileInfo psfi, uint cbFileInfo, uint uFlags)
	{
		if (IsWindows)
		{
			return SHGetFileInfoNative(pszPath, dwFileAttributes, ref psfi, cbFileInfo, uFlags);
		}
		Icon icon = File.Exists(pszPath) ? Icon.ExtractAssociatedIcon(pszPath) : SystemIcons.WinLogo;
		psfi.hIcon = icon.Handle;
		return new IntPtr(1);
	}

	// kernel32

	[DllImport("kernel32.dll", EntryPoint = "AttachConsole")]
	private static extern bool AttachConsoleNative(IntPtr processId);

	/// <summary>Off Windows the standard streams already belong to the launching terminal.</summary>
	internal static bool AttachConsole(IntPtr processId)
	{
		if (IsWindows)
		{
			return AttachConsoleNative(processId);
		}
		return true;
	}

	[DllImport("kernel32.dll", EntryPoint = "FreeConsole")]
	private static extern bool FreeConsoleNative();

	internal static bool FreeConsole()
	{
		if (IsWindows)
		{
			return FreeConsoleNative();
		}
		return true;
	}

	[DllImport("kernel32.dll", EntryPoint = "GetBinaryTypeW", CharSet = CharSet.Unicode)]
	private static extern bool GetBinaryTypeNative(string applicationName, ref uint binaryType);

	/// <summary>
	/// Off Windows the PE header of the executable is read: 0 (SCS_32BIT_BINARY) for an x86 image,
	/// 6 (SCS_64BIT_BINARY) for an x64 or ARM64 one; otherwise the value is left as it was.
	/// </summary>
	internal static bool GetBinaryTypeW(string applicationName, ref uint binaryType)
	{
		if (IsWindows)
		{
			return GetBinaryTypeNative(applicationName, ref binaryType);
		}
		try
		{
			using (BinaryReader reader = new BinaryReader(File.OpenRead(applicationName)))
			{
				if (reader.ReadUInt16() != 0x5A4D)
				{
					return false;
				}
				reader.BaseStream.Position = 0x3C;
				reader.BaseStream.Position = reader.ReadInt32();
				if (reader.ReadUInt32() != 0x4550)
				{
					return false;
				}
				ushort machine = reader.ReadUInt16();
				if (machine == 0x14C)
				{
					binaryType = 0u;
					return true;
				}
				if (machine == 0x8664 || machine == 0xAA64)
				{
					binaryType = 6u;
					return true;
				}
			}
		}
		catch (IOException)
		{
		}
		catch (UnauthorizedAccessException)
		{
		}
		return false;
	}

	// winmm

	[DllImport("winmm.dll", EntryPoint = "mmioStringToFOURCCA", CharSet = CharSet.Ansi)]
	private static extern int MmioStringToFourCCNative(string sz, int uFlags);

	/// <summary>The four characters packed into an int, first character in the low byte.</summary>
	internal static int mmioStringToFOURCCA(string sz, int uFlags)
	{
		if (IsWindows)
		{
			return MmioStringToFourCCNative(sz, uFlags);
		}
		int code = 0;
		for (int i = 0; i < 4; i++)
		{
			char c = i < sz.Length ? sz[i] : ' ';
			code |= (byte)c << (i * 8);
		}
		return code;
	}

	// avifil32: off Windows there is no Video for Windows, so every call fails with E_FAIL.

	[DllImport("avifil32.dll", EntryPoint = "AVIFileInit")]
	private static extern void AVIFileInitNative();

	internal static void AVIFileInit()
	{
		if (IsWindows)
		{
			AVIFileInitNative();
		}
	}

	[DllImport("avifil32.dll", EntryPoint = "AVIFileExit")]
	private static extern void AVIFileExitNative();

	internal static void AVIFileExit()
	{
		if (IsWindows)
		{
			AVIFileExitNative();
		}
	}

	[DllImport("avifil32.dll", EntryPoint = "AVIFileOpen", CharSet = CharSet.Ansi)]
	private static extern int AVIFileOpenNative(ref int ppfile, string szFile, int uMode, int pclsidHandler);

	internal static int AVIFileOpen(ref int ppfile, string szFile, int uMode, int pclsidHandler)
	{
		if (IsWindows)
		{
			return AVIFileOpenNative(ref ppfile, szFile, uMode, pclsidHandler);
		}
		return Failed;
	}

	[DllImport("avifil32.dll", EntryPoint = "AVIFileOpen", CharSet = CharSet.Ansi)]
	private static extern int AVIFileOpenNative(ref long ppfile, string szFile, int uMode, int pclsidHandler);

	/// <summary>The 64-bit form: the file handle is pointer-sized.</summary>
	internal static int AVIFileOpen(ref long ppfile, string szFile, int uMode, int pclsidHandler)
	{
		if (IsWindows)
		{
			return AVIFileOpenNative(ref ppfile, szFile, uMode, pclsidHandler);
		}
		return Failed;
	}

	[DllImport("avifil32.dll", EntryPoint = "AVIFileCreateStream")]
	private static extern int AVIFileCreateStreamNative(IntPtr pfile, out IntPtr ppavi, ref DeviceInfo psi);

	internal static int AVIFileCreateStream(IntPtr pfile, out IntPtr ppavi, ref DeviceInfo psi)
	{
		if (IsWindows)
		{
			return AVIFileCreateStreamNative(pfile, out ppavi, ref psi);
		}
		ppavi = IntPtr.Zero;
		return Failed;
	}

	[DllImport("avifil32.dll", EntryPoint = "AVIMakeCompressedStream")]
	private static extern int AVIMakeCompressedStreamNative(out IntPtr ppsCompressed, IntPtr psSource, ref HandleInfo lpOptions, int pclsidHandler);

	internal static int AVIMakeCompressedStream(out IntPtr ppsCompressed, IntPtr psSource, ref HandleInfo lpOptions, int pclsidHandler)
	{
		if (IsWindows)
		{
			return AVIMakeCompressedStreamNative(out ppsCompressed, psSource, ref lpOptions, pclsidHandler);
		}
		ppsCompressed = IntPtr.Zero;
		return Failed;
	}

	[DllImport("avifil32.dll", EntryPoint = "AVIStreamSetFormat")]
	private static extern int AVIStreamSetFormatNative(IntPtr pavi, int lPos, ref BitmapInfoHeader lpFormat, int cbFormat);

	internal static int AVIStreamSetFormat(IntPtr pavi, int lPos, ref BitmapInfoHeader lpFormat, int cbFormat)
	{
		if (IsWindows)
		{
			return AVIStreamSetFormatNative(pavi, lPos, ref lpFormat, cbFormat);
		}
		return Failed;
	}

	[DllImport("avifil32.dll", EntryPoint = "AVIStreamWrite")]
	private static extern int AVIStreamWriteNative(IntPtr pavi, int lStart, int lSamples, IntPtr lpBuffer, int cbBuffer, int dwFlags, int plSampWritten, int plBytesWritten);

	internal static int AVIStreamWrite(IntPtr pavi, int lStart, int lSamples, IntPtr lpBuffer, int cbBuffer, int dwFlags, int plSampWritten, int plBytesWritten)
	{
		if (IsWindows)
		{
			return AVIStreamWriteNative(pavi, lStart, lSamples, lpBuffer, cbBuffer, dwFlags, plSampWritten, plBytesWritten);
		}
		return Failed;
	}

	[DllImport("avifil32.dll", EntryPoint = "AVIStreamRelease")]
	private static extern int AVIStreamReleaseNative(IntPtr pavi);

	internal static int AVIStreamRelease(IntPtr pavi)
	{
		if (IsWindows)
		{
			return AVIStreamReleaseNative(pavi);
		}
		return 0;
	}
}
