/*
 * Builds small tiled ARGB bitmaps for hatched brush styles and keeps one per style slot, so
 * repeated calls with the same style and color return the same Bitmap object. GetBrushBitmap maps
 * the brush style to one of six cache slots. On an empty slot or a color change it runs the
 * matching Fill method on a fresh PatternState, which sizes the pixel buffer and writes every
 * pixel as either the color or transparent zero. The finished bytes are then copied into a new
 * 32bpp bitmap through LockBits. When the color changes, the slot gets a new Bitmap instead of
 * having the old one edited.
 */
using System;

internal class BrushBitmapFactory
{
	/// <summary>
	/// Scratch state passed by ref to a Fill method: size is the tile edge in pixels, pixels holds
	/// size*size*4 bytes in row-major B, G, R, A order, row and column are the loop cursors, and
	/// color is the hatch color.
	/// </summary>
	internal struct PatternState
	{
		public int size;

		public byte[] pixels;

		public int row;

		public int column;

		public TatukGIS.NDK.TGIS_Color color;
	}

	/// <summary>
	/// One slot per hatch pattern, indexed 0 to 5 as chosen in GetBrushBitmap; each slot keeps the
	/// last bitmap built and the color it was built with.
	/// </summary>
	private ImageColor[] cache;

	public BrushBitmapFactory()
	{
		// Resizing the null array allocates six entries, one per pattern index.
		Array.Resize(ref cache, 6);
	}

	public System.Drawing.Bitmap GetBrushBitmap(TatukGIS.NDK.TGIS_Color color, TatukGIS.NDK.TGIS_BrushStyle brushStyle)
	{
		var pattern = new PatternState { };
		int index = 0;
		// Styles not listed here, such as Solid, leave index at 0 and so share the BDiagonal slot
		// and its pattern.
		switch (brushStyle)
		{
			case TatukGIS.NDK.TGIS_BrushStyle.Horizontal:
				index = 4;
				break;
			case TatukGIS.NDK.TGIS_BrushStyle.Vertical:
				index = 5;
				break;
			case TatukGIS.NDK.TGIS_BrushStyle.FDiagonal:
				index = 3;
				break;
			case TatukGIS.NDK.TGIS_BrushStyle.BDiagonal:
				index = 0;
				break;
			case TatukGIS.NDK.TGIS_BrushStyle.Cross:
				index = 1;
				break;
			case TatukGIS.NDK.TGIS_BrushStyle.DiagCross:
				index = 2;
				break;
		}
		pattern.color = color;
		// Rebuilds only when the slot is empty or the requested ARGB differs; for example a red
		// then a blue request for Cross rebuilds twice, and a second blue request returns the
		// cached bitmap.
		if (cache[index].Image == null || pattern.color.ARGB != cache[index].Color.ARGB)
		{
			cache[index].Color = pattern.color;
			// Each index runs its own Fill method, which sets pattern.size (8 for indexes 0, 2 and
			// 3; 6 for indexes 1, 4 and 5) before the bitmap below is allocated with that size.
			switch (index)
			{
				case 0:
					FillAntiDiagonal(ref pattern);
					break;
				case 1:
					FillCrossSixPattern(ref pattern);
					break;
				case 2:
					FillDiagonalCross(ref pattern);
					break;
				case 3:
					FillMainDiagonal(ref pattern);
					break;
				case 4:
					FillVerticalLine(ref pattern);
					break;
				case 5:
					FillHorizontalLine(ref pattern);
					break;
			}
			// Format32bppArgb stores each pixel as B, G, R, A in memory, and its stride equals
			// width * 4, so the packed buffer can be copied in one block.
			cache[index].Image = new System.Drawing.Bitmap(pattern.size, pattern.size, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			System.Drawing.Imaging.BitmapData bitmapData = cache[index].Image.LockBits(new System.Drawing.Rectangle(0, 0, pattern.size, pattern.size), System.Drawing.Imaging.ImageLockMode.ReadWrite, cache[index].Image.PixelFormat);
			try
			{
				// Copies size*size*4 bytes, e.g. 8*8*4 = 256 for an 8-pixel tile or 6*6*4 = 144
				// for a 6-pixel tile.
				System.Runtime.InteropServices.Marshal.Copy(pattern.pixels, 0, bitmapData.Scan0, (pattern.size * pattern.size) * 4);
				// The finally block still unlocks the bits before the returned bitmap reaches the
				// caller.
				return cache[index].Image;
			}
			finally { cache[index].Image.UnlockBits(bitmapData); }
		}
		// Cache hit: the same Bitmap instance handed out earlier is returned.
		return cache[index].Image;
	}

	/// <summary>
	/// Paints the pixels where row + column == size - 1, i.e. (0,7), (1,6) ... (7,0), a line from
	/// top right to bottom left across an 8x8 tile; every other pixel becomes transparent zero.
	/// </summary>
	internal static void FillAntiDiagonal(ref PatternState state)
	{
		state.size = 8;
		int limit = state.size * state.size * 4;
		// Array.Resize allocates when pixels is null; the loops below then write every byte, so no
		// stale values remain.
		Array.Resize(ref state.pixels, limit);
		limit = state.size - 1;
		state.row = 0;
		// This test passes for any positive size; limit then becomes size, so the do-while visits
		// rows 0 to size - 1.
		if (state.row <= limit)
		{
			limit++;
			do
			{
				int columnLimit = state.size - 1;
				state.column = 0;
				// Columns run from 0 to size - 1; the loop breaks once column reaches size.
				if (state.column <= columnLimit)
				{
					columnLimit++;
					while (true)
					{
						if (state.row + state.column == state.size - 1)
						{
							// Byte offset is 4 * (row * size + column), e.g. row 2, column 5 gives
							// 4 * (16 + 5) = 84; B, G, R, A follow in memory order.
							state.pixels[4 * (state.row * state.size + state.column)] = state.color.B;
							state.pixels[4 * (state.row * state.size + state.column) + 1] = state.color.G;
							state.pixels[4 * (state.row * state.size + state.column) + 2] = state.color.R;
							state.pixels[4 * (state.row * state.size + state.column) + 3] = state.color.A;
						}
						else
						{
							state.pixels[4 * (state.row * state.size + state.column)] = 0;
							state.pixels[4 * (state.row * state.size + state.column) + 1] = 0;
							state.pixels[4 * (state.row * state.size + state.column) + 2] = 0;
							state.pixels[4 * (state.row * state.size + state.column) + 3] = 0;
						}
						state.column++;
						if (state.column == columnLimit)
						{
							break;
						}
						continue;
					}
				}
				state.row++;
			}
			while (state.row != limit);
		}
	}

	/// <summary>
	/// Paints all of row 3 and all of column 3 of a 6x6 tile, a plus shape of 11 colored pixels (6
	/// + 6, less the shared (3,3)); the rest is transparent.
	/// </summary>
	internal static void FillCrossSixPattern(ref PatternState state)
	{
		state.size = 6;
		int limit = state.size * state.size * 4;
		Array.Resize(ref state.pixels, limit);
		limit = state.size - 1;
		state.row = 0;
		if (state.row <= limit)
		{
			limit++;
			do
			{
				int columnLimit = state.size - 1;
				state.column = 0;
				if (state.column <= columnLimit)
				{
					columnLimit++;
					while (true)
					{
						if (state.column != 3 && state.row != 3)
						{
							state.pixels[4 * (state.row * state.size + state.column)] = 0;
							state.pixels[4 * (state.row * state.size + state.column) + 1] = 0;
							state.pixels[4 * (state.row * state.size + state.column) + 2] = 0;
							state.pixels[4 * (state.row * state.size + state.column) + 3] = 0;
						}
						else
						{
							state.pixels[4 * (state.row * state.size + state.column)] = state.color.B;
							state.pixels[4 * (state.row * state.size + state.column) + 1] = state.color.G;
							state.pixels[4 * (state.row * state.size + state.column) + 2] = state.color.R;
							state.pixels[4 * (state.row * state.size + state.column) + 3] = state.color.A;
						}
						state.column++;
						if (state.column == columnLimit)
						{
							break;
						}
						continue;
					}
				}
				state.row++;
			}
			while (state.row != limit);
		}
	}

	/// <summary>
	/// Paints the main diagonal row == column and the line row + column == size, i.e. (1,7) ...
	/// (7,1). The two lines meet at (4,4), giving 14 colored pixels. Because the second test uses
	/// size rather than size - 1, the tiled line continues through (0,0) of the next tile.
	/// </summary>
	internal static void FillDiagonalCross(ref PatternState state)
	{
		state.size = 8;
		int limit = state.size * state.size * 4;
		Array.Resize(ref state.pixels, limit);
		limit = state.size - 1;
		state.row = 0;
		if (state.row <= limit)
		{
			limit++;
			do
			{
				int columnLimit = state.size - 1;
				state.column = 0;
				if (state.column <= columnLimit)
				{
					columnLimit++;
					while (true)
					{
						if (state.row == state.column || state.row + state.column == state.size)
						{
							state.pixels[4 * (state.row * state.size + state.column)] = state.color.B;
							state.pixels[4 * (state.row * state.size + state.column) + 1] = state.color.G;
							state.pixels[4 * (state.row * state.size + state.column) + 2] = state.color.R;
							state.pixels[4 * (state.row * state.size + state.column) + 3] = state.color.A;
						}
						else
						{
							state.pixels[4 * (state.row * state.size + state.column)] = 0;
							state.pixels[4 * (state.row * state.size + state.column) + 1] = 0;
							state.pixels[4 * (state.row * state.size + state.column) + 2] = 0;
							state.pixels[4 * (state.row * state.size + state.column) + 3] = 0;
						}
						state.column++;
						if (state.column == columnLimit)
						{
							break;
						}
						continue;
					}
				}
				state.row++;
			}
			while (state.row != limit);
		}
	}

	/// <summary>
	/// Paints only row == column, from (0,0) to (7,7) of an 8x8 tile, so tiling gives an unbroken
	/// line from top left to bottom right.
	/// </summary>
	internal static void FillMainDiagonal(ref PatternState state)
	{
		state.size = 8;
		int limit = state.size * state.size * 4;
		Array.Resize(ref state.pixels, limit);
		limit = state.size - 1;
		state.row = 0;
		if (state.row <= limit)
		{
			limit++;
			do
			{
				int columnLimit = state.size - 1;
				state.column = 0;
				if (state.column <= columnLimit)
				{
					columnLimit++;
					while (true)
					{
						if (state.row != state.column)
						{
							state.pixels[4 * (state.row * state.size + state.column)] = 0;
							state.pixels[4 * (state.row * state.size + state.column) + 1] = 0;
							state.pixels[4 * (state.row * state.size + state.column) + 2] = 0;
							state.pixels[4 * (state.row * state.size + state.column) + 3] = 0;
						}
						else
						{
							state.pixels[4 * (state.row * state.size + state.column)] = state.color.B;
							state.pixels[4 * (state.row * state.size + state.column) + 1] = state.color.G;
							state.pixels[4 * (state.row * state.size + state.column) + 2] = state.color.R;
							state.pixels[4 * (state.row * state.size + state.column) + 3] = state.color.A;
						}
						state.column++;
						if (state.column == columnLimit)
						{
							break;
						}
						continue;
					}
				}
				state.row++;
			}
			while (state.row != limit);
		}
	}

	/// <summary>
	/// Paints every column of row 3 in a 6x6 tile, so tiling yields horizontal stripes 6 pixels
	/// apart.
	/// </summary>
	internal static void FillVerticalLine(ref PatternState state)
	{
		state.size = 6;
		int limit = state.size * state.size * 4;
		Array.Resize(ref state.pixels, limit);
		limit = state.size - 1;
		state.row = 0;
		if (state.row <= limit)
		{
			limit++;
			do
			{
				int columnLimit = state.size - 1;
				state.column = 0;
				if (state.column <= columnLimit)
				{
					columnLimit++;
					while (true)
					{
						if (state.row != 3)
						{
							state.pixels[4 * (state.row * state.size + state.column)] = 0;
							state.pixels[4 * (state.row * state.size + state.column) + 1] = 0;
							state.pixels[4 * (state.row * state.size + state.column) + 2] = 0;
							state.pixels[4 * (state.row * state.size + state.column) + 3] = 0;
						}
						else
						{
							state.pixels[4 * (state.row * state.size + state.column)] = state.color.B;
							state.pixels[4 * (state.row * state.size + state.column) + 1] = state.color.G;
							state.pixels[4 * (state.row * state.size + state.column) + 2] = state.color.R;
							state.pixels[4 * (state.row * state.size + state.column) + 3] = state.color.A;
						}
						state.column++;
						if (state.column == columnLimit)
						{
							break;
						}
						continue;
					}
				}
				state.row++;
			}
			while (state.row != limit);
		}
	}

	/// <summary>
	/// Paints every row of column 3 in a 6x6 tile, so tiling yields vertical stripes 6 pixels
	/// apart.
	/// </summary>
	internal static void FillHorizontalLine(ref PatternState state)
	{
		state.size = 6;
		int limit = state.size * state.size * 4;
		Array.Resize(ref state.pixels, limit);
		limit = state.size - 1;
		state.row = 0;
		if (state.row <= limit)
		{
			limit++;
			do
			{
				int columnLimit = state.size - 1;
				state.column = 0;
				if (state.column <= columnLimit)
				{
					columnLimit++;
					while (true)
					{
						if (state.column != 3)
						{
							state.pixels[4 * (state.row * state.size + state.column)] = 0;
							state.pixels[4 * (state.row * state.size + state.column) + 1] = 0;
							state.pixels[4 * (state.row * state.size + state.column) + 2] = 0;
							state.pixels[4 * (state.row * state.size + state.column) + 3] = 0;
						}
						else
						{
							state.pixels[4 * (state.row * state.size + state.column)] = state.color.B;
							state.pixels[4 * (state.row * state.size + state.column) + 1] = state.color.G;
							state.pixels[4 * (state.row * state.size + state.column) + 2] = state.color.R;
							state.pixels[4 * (state.row * state.size + state.column) + 3] = state.color.A;
						}
						state.column++;
						if (state.column == columnLimit)
						{
							break;
						}
						continue;
					}
				}
				state.row++;
			}
			while (state.row != limit);
		}
	}
}
