using System.Runtime.InteropServices;

/// <summary>
/// BITMAPINFOHEADER, as VideoEncoder passes it to AVIStreamSetFormat: size of the structure,
/// width, height, planes, bits per pixel, compression, image size, horizontal and vertical
/// resolution, colours used and colours important.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct BitmapInfoHeader
{
	public int int_0;

	public int int_1;

	public int int_2;

	public short short_0;

	public short short_1;

	public int int_3;

	public int int_4;

	public int int_5;

	public int int_6;

	public int int_7;

	public int int_8;
}
