/*
 * Splits comma-separated text into tokens and turns each token into a colour. The constructor runs
 * the tokenizer once. If the last token is RGB or BGR (compared with CompareText), it sets the
 * channel order and is left out of ComponentCount. GetColor then parses one token. Depending on
 * the token's form and that order, it may swap the red and blue bytes with PackArgb.
 */
using RemObjects.Elements.System;
using System.Runtime.CompilerServices;
using TatukGIS.NDK;

internal class ColorListParser : TGIS_Object
{
	private int count;

	private bool isRgb;

	private TGIS_Tokenizer tokenizer;

	[SpecialName]
	public int ComponentCount()
	{
		return count;
	}

	public ColorListParser(string text)
	{
		isRgb = true;
		tokenizer = new TGIS_Tokenizer();
		tokenizer.ExecuteEx(text, ',');
		// Counts every token, including a trailing RGB or BGR marker. A valid marker is then
		// subtracted, so "1,2,BGR" gives 2.
		count = tokenizer.Result.Count;
		if (count > 0)
		{
			// With no marker the order stays RGB, which the constructor sets first.
			if (TatukGIS.RTL.__Global.CompareText(tokenizer.Result[count - 1], "RGB") == 0)
			{
				isRgb = true;
				count--;
			}
			else if (TatukGIS.RTL.__Global.CompareText(tokenizer.Result[count - 1], "BGR") == 0)
			{
				isRgb = false;
				count--;
			}
		}
	}

	public TGIS_Color GetColor(int index)
	{
		ColorBox box = new ColorBox
		{
			Value = TGIS_Color.FromARGB(0u)
		};
		// Reads the tokenizer's results directly, so index must be below the tokenizer's own
		// result count.
		string text = tokenizer.Result[index];
		// An empty token returns the zero ARGB value set above.
		if (!TatukGIS.RTL.__Global.IsStringEmpty(text))
		{
			// Parses the token, with Black as the fallback; the checks below decide whether red
			// and blue are then swapped.
			box.Value = TatukGIS.NDK.__Global.ParamColor(text, TGIS_Color.Black);
			// A colon after the first character swaps only in BGR order. A first character in the
			// set below swaps only in RGB order. Any other token is always swapped.
			if (TatukGIS.RTL.__Global.Pos(":", text) > 1)
			{
				if (!isRgb)
				{
					PackArgb(ref box);
				}
			}
			else if (TatukGIS.RTL.__Global.CharInSet(text[0], new Set<char>(new byte[8] { 0, 0, 0, 0, 16, 0, byte.MaxValue, 3 })))
			{
				if (isRgb)
				{
					PackArgb(ref box);
				}
			}
			else
			{
				PackArgb(ref box);
			}
		}
		return box.Value;
	}

	/// <summary>
	/// Rebuilds the packed value with the red and blue components swapped, alpha in the top byte.
	/// </summary>
	internal static void PackArgb(ref ColorBox colorBox)
	{
		colorBox.Value.ARGB = (uint)((colorBox.Value.A << 24) | (colorBox.Value.B << 16) | (colorBox.Value.G << 8) | colorBox.Value.R);
	}

	internal struct ColorBox
	{
		public TGIS_Color Value;
	}
}
