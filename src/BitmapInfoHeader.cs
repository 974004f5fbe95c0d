using System.Runtime.InteropServices;

/// <summary>
/// BITMAPINFOHEADER, as VideoEncoder passes it to AVIStreamSetFormat: size of the structure,
/// width, height, planes, bits per pixel, compression, image size, horizontal and vertical
/// resolution, colours used and colours important.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct BitmapInfoHeader
{
	public int Size;

	public int Width;

	public int Height;

	public short Planes;

	public short BitCount;

	public int Compression;

	public int SizeImage;

	public int XPelsPerMeter;

	public int YPelsPerMeter;

	public int ColorsUsed;

	public int ColorsImportant;
}
