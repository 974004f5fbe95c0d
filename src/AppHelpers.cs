/*
 * Collects the static helpers the rest of the program calls directly. They cover DPI scaling of
 * sizes and controls, key-press filters for numeric text boxes, and lenient parsing and formatting
 * of numbers, dates and clock times. They also cover registry-backed settings, unit conversion
 * factors, colour palettes, image cropping, process launching, and building, reading and smoothing
 * shapes on GIS layers. The shared state is static: SetScaleFactors turns scaling on and sets
 * scaleX, scaleY and checkBoxSize, which the Scale* helpers and the control-sizing helpers read;
 * until it runs, they return their inputs unchanged. The static Viewer must be assigned before the
 * cursor helpers or CreateSurroundingPolygon use it. Many helpers swallow exceptions and return a
 * neutral value such as 0, null, false or -1, so callers must test those results instead of
 * expecting exceptions.
 */
using Microsoft.Win32;
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using PCSWMM.Scripts;
using PCSWMM.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using Path = System.IO.Path;
using PCSWMM;

public class AppHelpers
{
	public const int SpacingUnit = 12;

	public const int SmallSpacing = 7;

	public static readonly string[] SwmmKeywords = new string[]
	{
		"Name", "Raingage", "Outlet", "Snowpack", "Aquifier", "ToNode", "CurveName", "SeriesName", "Link", "DivertedLink",
		"TimeSeries", "Pattern1", "Pattern2", "Pattern3", "Pattern4", "Hydrograph", "InletNode", "OutletNode", "Transect", "ShapeCurve",
		"PumpCurve", "Series Name", "Aquifer Name", "Co-Pollutant", "Land Use Name"
	};

	/// <summary>
	/// Map viewer used by ShowWaitCursor, ResetCursor and CreateSurroundingPolygon; it stays null
	/// until someone assigns it, and CreateSurroundingPolygon dereferences it without a check.
	/// </summary>
	public static TGIS_ViewerWnd Viewer;

	/// <summary>
	/// Built on the first call to SplitQuotedFields; only its keys are consulted, as a set of
	/// space, tab, newline and carriage return.
	/// </summary>
	private static Dictionary<char, int> whitespaceChars;

	/// <summary>
	/// Cached by DateTimePattern on first use, so a later language change is not reflected until
	/// the process restarts; datePattern below behaves the same way.
	/// </summary>
	private static string dateTimePattern;

	private static string datePattern;

	public const int MinimumColumnWidth = 23;

	/// <summary>
	/// Both palettes are created lazily by DefaultColors and AltColors and then reused for the life
	/// of the process.
	/// </summary>
	private static Color[] defaultColors;

	private static Color[] altColors;

	public static ColorScheme colorScheme;

	/// <summary>
	/// Lazily created drawing surface returned by SharedGraphics; it is never disposed here.
	/// </summary>
	private static Graphics sharedGraphics;

	private static TGIS_Topology sharedTopology;

	/// <summary>
	/// Every Scale* method checks this flag first, so all scaling is a no-op until SetScaleFactors
	/// has run.
	/// </summary>
	public static bool ScalingEnabled = false;

	public static float baseScale = 1f;

	public static float scaleX = 1f;

	public static float scaleY = 1f;

	/// <summary>
	/// Position of the next colour handed out by NextAltColor; it lives only in memory and starts
	/// at 0 on each run.
	/// </summary>
	private static int altColorIndex = 0;

	public const int MinimumRowHeight = 20;

	/// <summary>
	/// Square check-box image size in pixels, 18 until SetScaleFactors recomputes it;
	/// ResizeCheckAndRadioButtons and ResizeCheckBoxToText read it.
	/// </summary>
	public static int checkBoxSize = 18;

	/// <summary>
	/// Enables scaling and derives the check-box sizes from the horizontal factor; it must run
	/// before any Scale* call for that call to have an effect.
	/// </summary>
	internal static void SetScaleFactors(float xFactor, float yFactor)
	{
		AppHelpers.ScalingEnabled = true;
		AppHelpers.scaleX = xFactor;
		AppHelpers.scaleY = yFactor;
		// Base glyph size of 13 pixels, scaled and reduced by 10%, truncated: at scaleX 1.5 this
		// gives (int)17.55 = 17, at 1.0 it gives 11.
		int w = (int)(13f * AppHelpers.scaleX * 0.9);
		NSize value = new NSize(w, w);
		NCheckBox nCheckBox = new NCheckBox();
		// Writes the size by reflection into the named non-public field of a temporary check box's
		// button properties; SetPrivateFieldValue silently does nothing if the field is absent.
		AppHelpers.SetPrivateFieldValue(nCheckBox.ButtonProperties, "l1I1Il1l1", nCheckBox.ButtonProperties.GetType(), value);
		nCheckBox.Dispose();
		// checkBoxSize is the larger of 16 × scaleX, 17, and the glyph size plus 2: at scale 1.5
		// that is max(24, 17, 19) = 24, at 1.0 it is 17.
		int num = (int)(16f * AppHelpers.scaleX);
		if (num < 17)
		{
			num = 17;
		}
		if (num < w + 2)
		{
			num = w + 2;
		}
		AppHelpers.checkBoxSize = num;
	}

	/// <summary>
	/// Multiplies each dimension by its own axis factor and truncates toward zero, e.g. 25 × 1.25 =
	/// 31.25 becomes 31.
	/// </summary>
	public static Size ScaleDimensions(int width, int height)
	{
		if (AppHelpers.ScalingEnabled)
		{
			width = (int)(width * AppHelpers.scaleX);
			height = (int)(height * AppHelpers.scaleY);
		}
		return new Size(width, height);
	}

	public static Size ScaleSize(Size size)
	{
		if (AppHelpers.ScalingEnabled)
		{
			int width = (int)(size.Width * AppHelpers.scaleX);
			int height = (int)(size.Height * AppHelpers.scaleY);
			size = new Size(width, height);
		}
		return size;
	}

	public static Point ScalePoint(int x, int y)
	{
		if (AppHelpers.ScalingEnabled)
		{
			x = (int)(x * AppHelpers.scaleX);
			y = (int)(y * AppHelpers.scaleY);
		}
		return new Point(x, y);
	}

	/// <summary>
	/// Scales the tree view's current item height, so each call multiplies it again.
	/// </summary>
	public static void ScaleTreeViewItemHeight(NTreeView treeView)
	{
		if (AppHelpers.ScalingEnabled && treeView != null)
		{
			treeView.ItemHeight = AppHelpers.ScaleVertical(treeView.ItemHeight);
		}
	}

	/// <summary>
	/// The header height is computed from the argument, but the minimum item height is scaled from
	/// its current value, so repeated calls keep growing the item height.
	/// </summary>
	public static void ScaleTreeListHeaders(NTreeList treeList, int headerHeight)
	{
		if (AppHelpers.ScalingEnabled && treeList != null)
		{
			treeList.ColumnHeaderHeight = AppHelpers.ScaleVertical(headerHeight);
			((NItemsControl)treeList).MinimumItemSize = new NSize(((NItemsControl)treeList).MinimumItemSize.Width, AppHelpers.ScaleVertical(((NItemsControl)treeList).MinimumItemSize.Height));
		}
	}

	/// <summary>
	/// Truncating cast: 10 at scaleX 1.75 gives 17, not 18.
	/// </summary>
	public static int ScaleHorizontal(int value)
	{
		if (AppHelpers.ScalingEnabled)
		{
			value = (int)((float)value * AppHelpers.scaleX);
		}
		return value;
	}

	public static int ScaleVertical(int value)
	{
		if (AppHelpers.ScalingEnabled)
		{
			value = (int)((float)value * AppHelpers.scaleY);
		}
		return value;
	}

	/// <summary>
	/// KeyPress handler that swaps the typed character for the filtered one; a filtered result of 0
	/// replaces the key with '\0'.
	/// </summary>
	public static void HandleIntegerKeyPress(object sender, KeyPressEventArgs e)
	{
		e.KeyChar = (char)AppHelpers.FilterIntegerKey((int)e.KeyChar);
	}

	/// <summary>
	/// Keeps backspace (8) and any key while only Control is held, so clipboard shortcuts still
	/// reach the box; every other key outside '0'–'9' (48–57) becomes 0.
	/// </summary>
	private static int FilterIntegerKey(int keyChar)
	{
		if (keyChar == 8 || Control.ModifierKeys == Keys.Control)
		{
			return keyChar;
		}
		if (keyChar < 48 || keyChar > 57)
		{
			return 0;
		}
		return keyChar;
	}

	/// <summary>
	/// Ignores events from anything that is not an NTextBox, leaving the key untouched.
	/// </summary>
	public static void HandleSignedIntegerKeyPress(object sender, KeyPressEventArgs e)
	{
		if (sender is NTextBox tBox)
		{
			e.KeyChar = (char)AppHelpers.FilterSignedIntegerKey(tBox, (int)e.KeyChar);
		}
	}

	/// <summary>
	/// Allows one leading minus sign: '-' is accepted only with the caret at index 0, and digits
	/// may not be typed in front of an existing '-'.
	/// </summary>
	private static int FilterSignedIntegerKey(NTextBox textBox, int keyChar)
	{
		int num = ((TextBoxBase)textBox).SelectionStart;
		string text = ((Control)textBox).Text;
		if (keyChar == 8 || Control.ModifierKeys == Keys.Control)
		{
			return keyChar;
		}
		// With the caret at 0 and nothing selected, a '-' already in the text rejects the new one;
		// if a selection starts at 0, the minus is accepted because it replaces the selected
		// characters.
		if (keyChar == 45)
		{
			if (num == 0 && text != null)
			{
				if (((TextBoxBase)textBox).SelectionLength == 0)
				{
					char[] array = text.ToCharArray();
					foreach (char c in array)
					{
						if (c == '-')
						{
							return 0;
						}
					}
				}
				return keyChar;
			}
			return 0;
		}
		// A digit typed at index 0 of "-5" would give "5-5", so it is rejected when the first
		// character is '-'.
		if (keyChar >= 48 && keyChar <= 57)
		{
			if (num == 0 && text != null && ((TextBoxBase)textBox).SelectionLength == 0)
			{
				char[] array2 = text.ToCharArray();
				if (array2.Length > 0 && array2[num] == '-')
				{
					return 0;
				}
			}
		}
		else
		{
			keyChar = 0;
		}
		return keyChar;
	}

	/// <summary>
	/// Enumerable.Repeat yields the same reference each time, so for a reference type every element
	/// is the same object.
	/// </summary>
	internal static T[] RepeatToArray<T>(T value, int count)
	{
		return Enumerable.ToArray(Enumerable.Repeat(value, count));
	}

	public static void HandleDecimalKeyPress(object sender, KeyPressEventArgs e)
	{
		if (sender is NTextBox tBox)
		{
			e.KeyChar = (char)AppHelpers.FilterDecimalKey(tBox, (int)e.KeyChar);
		}
	}

	/// <summary>
	/// Accepts digits, backspace and one '.', with no minus sign; unlike the integer filter,
	/// Control-key combinations are not exempt here.
	/// </summary>
	private static int FilterDecimalKey(NTextBox textBox, int keyChar)
	{
		string text = ((Control)textBox).Text;
		if (keyChar != 8 && keyChar != 46)
		{
			if (keyChar < 48 || keyChar > 57)
			{
				keyChar = 0;
			}
			return keyChar;
		}
		// A '.' is rejected if another '.' lies outside the current selection. For text "1.5" with
		// the '.' selected (start 1, length 1), num is 2 and index 1 is inside the selection, so
		// typing '.' is allowed because it replaces the old one.
		if (keyChar == 46 && text != null)
		{
			int selectionStart = ((TextBoxBase)textBox).SelectionStart;
			int num = selectionStart + ((TextBoxBase)textBox).SelectionLength;
			char[] array = text.ToCharArray();
			for (int i = 0; i < array.Length; i++)
			{
				// num <= selectionStart is true when nothing is selected, so then any existing '.'
				// rejects the key.
				if (array[i] == '.' && (num <= selectionStart || i < selectionStart || i >= num))
				{
					return 0;
				}
			}
		}
		return keyChar;
	}

	/// <summary>
	/// Casts the sender directly, so unlike the other handlers this one throws if it is attached to
	/// something other than an NTextBox.
	/// </summary>
	public static void HandleNumericKeyPress(object sender, KeyPressEventArgs e)
	{
		NTextBox textBox = (NTextBox)sender;
		e.KeyChar = (char)AppHelpers.FilterNumericKey(textBox, (int)e.KeyChar);
	}

	/// <summary>
	/// Combines the decimal and signed-integer rules: one '.', checked against the selection as in
	/// FilterDecimalKey, and one leading '-', as in FilterSignedIntegerKey; Control-key
	/// combinations are not exempt.
	/// </summary>
	private static int FilterNumericKey(NTextBox textBox, int keyChar)
	{
		int num = ((TextBoxBase)textBox).SelectionStart;
		string text = ((Control)textBox).Text;
		if (keyChar == 8)
		{
			return keyChar;
		}
		if (keyChar == 46 || keyChar == 45)
		{
			if (keyChar == 46)
			{
				if (text != null)
				{
					int selectionStart = ((TextBoxBase)textBox).SelectionStart;
					int num2 = selectionStart + ((TextBoxBase)textBox).SelectionLength;
					char[] array = text.ToCharArray();
					for (int i = 0; i < array.Length; i++)
					{
						if (array[i] == '.' && (num2 <= selectionStart || i < selectionStart || i >= num2))
						{
							return 0;
						}
					}
				}
				return keyChar;
			}
			if (num == 0 && text != null)
			{
				if (((TextBoxBase)textBox).SelectionLength == 0)
				{
					char[] array2 = text.ToCharArray();
					foreach (char c in array2)
					{
						if (c == '-')
						{
							return 0;
						}
					}
				}
				return keyChar;
			}
			return 0;
		}
		if (keyChar >= 48 && keyChar <= 57)
		{
			if (num == 0 && text != null && ((TextBoxBase)textBox).SelectionLength == 0)
			{
				char[] array3 = text.ToCharArray();
				if (array3.Length > 0 && array3[num] == '-')
				{
					return 0;
				}
			}
		}
		else
		{
			keyChar = 0;
		}
		return keyChar;
	}

	/// <summary>
	/// Turns a space (32) into 0 and passes every other code through.
	/// </summary>
	public static int MapSpaceKey(int keyChar)
	{
		if (keyChar == 32)
		{
			keyChar = 0;
		}
		return keyChar;
	}

	/// <summary>
	/// After trimming, every character other than a space, '.', a digit, ':' or '/' becomes '/'.
	/// For example "12-3-4" becomes "12/3/4", and "1a2" becomes "1/2".
	/// </summary>
	public static string NormalizeDateSeparators(string value)
	{
		string text = "";
		value = value.Trim();
		for (int i = 0; i < value.Length; i++)
		{
			if (value[i] != ' ' && value[i] != '.' && value[i] != '0' && value[i] != '1' && value[i] != '2' && value[i] != '3' && value[i] != '4' && value[i] != '5' && value[i] != '6' && value[i] != '7' && value[i] != '8' && value[i] != '9' && value[i] != ':' && value[i] != '/')
			{
				text += "/";
			}
			else
			{
				text += value[i];
			}
		}
		return text;
	}

	/// <summary>
	/// Parses "d", "d:m" or "d:m:s" into decimal degrees, returning -1 on failure; this is also
	/// what a genuine input of -1 yields.
	/// </summary>
	public static float ParseDegreesMinutesSeconds(string value)
	{
		int num = 0;
		int num3 = 0;
		int num4 = 0;
		int num5;
		try
		{
			value = value.Trim();
			// The sign is taken from the text rather than from the parsed degrees, so "-0:30"
			// still becomes -0.5 even though the degree part parses as 0.
			bool negative = value.StartsWith("-");
			num5 = value.IndexOf(':');
			// With no colon the whole text is parsed as a float, so "12.75" returns 12.75.
			if (num5 < 0)
			{
				if (!AppHelpers.TryParseFloat(value, out var result))
				{
					return -1f;
				}
				return result;
			}
			// An empty degree part such as ":30" leaves degrees at 0.
			if (num5 > 0)
			{
				num = Convert.ToInt32(value.Substring(0, num5));
			}
			value = value.Substring(num5 + 1);
			num5 = value.IndexOf(':');
			if (num5 < 0)
			{
				num3 = Convert.ToInt32(value);
			}
			else
			{
				if (num5 > 0)
				{
					num3 = Convert.ToInt32(value.Substring(0, num5));
				}
				value = value.Substring(num5 + 1);
				if (value.Length > 0)
				{
					num4 = Convert.ToInt32(value);
				}
			}
			// Worked example for "-45:30:36": |−45| + 30/60 + 36/3600 = 45.51, then negated to
			// −45.51.
			float num6 = (float)Math.Abs(num) + (float)num3 / 60f + (float)num4 / 3600f;
			return negative ? -num6 : num6;
		}
		catch
		{
			return -1f;
		}
	}

	/// <summary>
	/// Converts "h", "h:m" or "h:m:s" into a fraction of a day; -1 signals failure.
	/// </summary>
	public static double ParseDayFraction(string value)
	{
		double num = 0.0;
		double num2 = 0.0;
		try
		{
			string text = ":";
			int num3 = value.IndexOf(text);
			if (num3 < 0)
			{
				if (!AppHelpers.TryParseDouble(value, out var hours))
				{
					return -1.0;
				}
				// A bare number is taken as hours, so "12" returns 0.5.
				return hours / 24.0;
			}
			num2 = 0.0;
			if (!AppHelpers.TryParseDouble(value.Substring(0, num3), out var hours2))
			{
				return -1.0;
			}
			value = value.Substring(num3 + 1);
			num3 = value.IndexOf(text);
			if (num3 < 0)
			{
				if (!AppHelpers.TryParseDouble(value, out num))
				{
					return -1.0;
				}
			}
			else
			{
				if (!AppHelpers.TryParseDouble(value.Substring(0, num3), out num))
				{
					return -1.0;
				}
				value = value.Substring(num3 + 1);
				if (!AppHelpers.TryParseDouble(value, out num2))
				{
					return -1.0;
				}
			}
			// Worked example for "6:30": 6 + 30/60 = 6.5 hours, and 6.5 / 24 ≈ 0.2708.
			hours2 = hours2 + num / 60.0 + num2 / 3600.0;
			return hours2 / 24.0;
		}
		catch
		{
			return -1.0;
		}
	}

	/// <summary>
	/// Copies only as many elements as the shorter array holds; extra target slots keep their
	/// values, and a null argument makes the call do nothing.
	/// </summary>
	public static void CopyStringArray(string[] source, string[] target)
	{
		if (target != null && source != null)
		{
			int num = source.Length;
			if (target.Length < num)
			{
				num = target.Length;
			}
			for (int i = 0; i < num; i++)
			{
				target[i] = source[i];
			}
		}
	}

	/// <summary>
	/// Clears the target first; an empty or one-element source leaves the target empty because the
	/// loop bound Count − 1 is ≤ 0.
	/// </summary>
	public static void CopyListExceptLast(List<string> source, List<string> target)
	{
		target.Clear();
		for (int i = 0; i < source.Count - 1; i++)
		{
			target.Add(source[i]);
		}
	}

	/// <summary>
	/// Returns the index of the first prefix that the upper-cased value starts with, after cutting
	/// each prefix to maxLength. For example, "junctions" against "JUNCTION" with maxLength 4
	/// compares "JUNC" and matches.
	/// </summary>
	public static int FindPrefixIndex(string value, string[] prefixes, int maxLength)
	{
		try
		{
			if (value == null)
			{
				return -1;
			}
			string text = value.ToUpper();
			for (int i = 0; i < prefixes.Length; i++)
			{
				string text2 = prefixes[i];
				int num = text2.Length;
				if (num > maxLength)
				{
					num = maxLength;
				}
				text2 = text2.Substring(0, num).ToUpper();
				// Empty prefixes are skipped, because an empty string would match at index 0 of
				// every value.
				if (text.IndexOf(text2) == 0 && text2 != "")
				{
					return i;
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
		return -1;
	}

	/// <summary>
	/// Comparison goes through EqualsIgnoreCaseTrimmed, so " name " matches "NAME", and null
	/// matches an empty string.
	/// </summary>
	public static int IndexOfTrimmedMatch(string value, string[] items)
	{
		if (items == null)
		{
			return -1;
		}
		for (int i = 0; i < items.Length; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(value, items[i]))
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Ordinal, case-sensitive comparison; unlike IndexOfTrimmedMatch this one does not guard
	/// against a null array.
	/// </summary>
	public static int IndexOfExactMatch(string value, string[] items)
	{
		for (int i = 0; i < items.Length; i++)
		{
			if (value == items[i])
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Each value is narrowed to float, so precision beyond about seven significant digits is lost.
	/// </summary>
	public static float[] ToFloatArray(List<double> values)
	{
		float[] array = new float[values.Count];
		for (int i = 0; i < values.Count; i++)
		{
			array[i] = (float)values[i];
		}
		return array;
	}

	/// <summary>
	/// Splits one line into tokens on whitespace, keeping double-quoted runs as single fields and
	/// stopping at ';'. For example, abc "d e" f ;x yields abc, d e, f with count 3. The list is
	/// cleared first, and count always equals the number added.
	/// </summary>
	public static void SplitQuotedFields(string line, ref List<string> fields, ref int count)
	{
		if (whitespaceChars == null)
		{
			whitespaceChars = new Dictionary<char, int>
			{
				{ ' ', 0 },
				{ '\t', 1 },
				{ '\n', 2 },
				{ '\r', 3 }
			};
		}
		fields.Clear();
		count = 0;
		bool flag = false;
		// flag marks being inside quotes and flag2 being inside an unquoted token; num is the
		// token start and num2 its length so far.
		bool flag2 = false;
		int num = 0;
		int num2 = 0;
		int num3 = 0;
		while (num3 < line.Length)
		{
			char c = line[num3];
			// A semicolon ends the line even inside quotes, so everything after it is dropped.
			if (c == ';')
			{
				break;
			}
			// The Unicode replacement character is treated as a space.
			if (c == '\ufffd')
			{
				c = ' ';
			}
			// Whitespace inside quotes is not a separator, so it falls to the last branch and
			// extends the quoted field.
			if (whitespaceChars.ContainsKey(c) && !flag)
			{
				if (flag2)
				{
					fields.Add(line.Substring(num, num2));
					flag2 = false;
					count++;
				}
			}
			else if (c == '"')
			{
				// A quote right after an unquoted token ends that token first, so abc"def" yields
				// abc and then def.
				if (flag2)
				{
					fields.Add(line.Substring(num, num2));
					flag2 = false;
					count++;
				}
				if (flag)
				{
					// A closing quote adds the quoted text without its quotes; "" therefore adds
					// an empty field.
					fields.Add(line.Substring(num, num2));
					flag = false;
					count++;
				}
				else
				{
					flag = true;
					num = num3 + 1;
					num2 = 0;
				}
			}
			else if (!flag2 && !flag)
			{
				flag2 = true;
				num = num3;
				num2 = 1;
			}
			else
			{
				num2++;
			}
			num3++;
		}
		// A trailing token, or an unterminated quoted run, is added as is.
		if (flag2 || flag)
		{
			fields.Add(line.Substring(num, num2));
			count++;
		}
	}

	/// <summary>
	/// The separator set is space, tab, comma, newline, carriage return, '.', '-' and '_'.
	/// </summary>
	public static bool IsSeparatorChar(char value)
	{
		char[] array = new char[8] { ' ', '\t', ',', '\n', '\r', '.', '-', '_' };
		for (int i = 0; i < array.Length; i++)
		{
			if (value == array[i])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Splits trimmed text at separator characters, but every word after the first keeps the
	/// separator that precedes it. Tracing "ab cd": "ab" is added at the space, num2 moves to the
	/// space, and the final word is Substring(2, 3) = " cd".
	/// </summary>
	public static void SplitWords(string text, ref List<string> words, ref int count)
	{
		words.Clear();
		count = 0;
		bool flag = false;
		int num = 0;
		int num2 = 0;
		text = text.Trim();
		for (int i = 0; i < text.Length; i++)
		{
			if (AppHelpers.IsSeparatorChar(text[i]))
			{
				// Two separators in a row add a one-character word made of the first separator,
				// because num is reset to 1 rather than 0.
				if (num > 0)
				{
					words.Add(text.Substring(num2, num));
					count++;
					num2 = i;
					num = 1;
				}
			}
			else
			{
				num++;
				flag = true;
			}
		}
		if (flag)
		{
			words.Add(text.Substring(num2, num));
			count++;
		}
	}

	/// <summary>
	/// Compares the first character of the literal "0" with '0', which matches, so the method
	/// returns 0.
	/// </summary>
	public static int DetectFormatVariant()
	{
		if ("0"[0] == '0')
		{
			return 0;
		}
		return 1;
	}

	/// <summary>
	/// Splits a second count into hours, minutes and seconds: 3725 gives 1, 2 and 5, formatted
	/// "01:02:05". Hours of 100 or more keep all their digits.
	/// </summary>
	public static string FormatSecondsAsClock(int seconds)
	{
		int num = seconds / 3600;
		int num2 = (seconds - 3600 * num) / 60;
		int num3 = seconds - 3600 * num - 60 * num2;
		return AppHelpers.FormatTwoDigits(num) + ":" + AppHelpers.FormatTwoDigits(num2) + ":" + AppHelpers.FormatTwoDigits(num3);
	}

	/// <summary>
	/// Omits the seconds when they are zero: 3600 gives "01:00", and 3725 gives "01:02:05".
	/// </summary>
	public static string FormatSecondsAsShortClock(int seconds)
	{
		int num = seconds / 3600;
		int num2 = (seconds -= 3600 * num) / 60;
		int num3 = (seconds -= 60 * num2);
		string result = AppHelpers.FormatTwoDigits(num) + ":" + AppHelpers.FormatTwoDigits(num2);
		if (seconds > 0)
		{
			result = result + ":" + AppHelpers.FormatTwoDigits(num3);
		}
		return result;
	}

	/// <summary>
	/// Decodes the file, then copies it into a new Bitmap and disposes the decoded image, so the
	/// returned image does not depend on the stream closed by the using block. Returns null when
	/// the file cannot be opened or decoded.
	/// </summary>
	public static Image LoadImageFromFile(string path)
	{
		Image image = null;
		try
		{
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				image = Image.FromStream(stream);
				Bitmap result = new Bitmap(image);
				image.Dispose();
				return result;
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
			return image;
		}
	}

	/// <summary>
	/// Uses the invariant culture, so the format string alone decides the layout; on failure the
	/// date argument keeps its previous value.
	/// </summary>
	public static bool TryParseExactDate(string value, string format, ref DateTime date)
	{
		try
		{
			date = DateTime.ParseExact(value, format, CultureInfo.InvariantCulture);
			return true;
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
		return false;
	}

	/// <summary>
	/// Returns null if the localized format is invalid for ToString.
	/// </summary>
	public static string FormatDateTime(DateTime date)
	{
		string result = null;
		try
		{
			result = date.ToString(Localizer2.GetDateTimeFormat());
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
		return result;
	}

	/// <summary>
	/// Builds a year, month and day pattern joined by three localized strings, followed by a
	/// 12-hour time with an AM/PM designator (hh and tt); the result is cached on first call.
	/// </summary>
	public static string DateTimePattern()
	{
		if (AppHelpers.dateTimePattern == null)
		{
			AppHelpers.dateTimePattern = "yyyy" + Localizer2.GetLocalizedString("911") + "M" + Localizer2.GetLocalizedString("912") + "d" + Localizer2.GetLocalizedString("7834") + "hh:mm:sstt";
		}
		return AppHelpers.dateTimePattern;
	}

	public static string DatePattern()
	{
		if (AppHelpers.datePattern == null)
		{
			AppHelpers.datePattern = "yyyy" + Localizer2.GetLocalizedString("911") + "M" + Localizer2.GetLocalizedString("912") + "d" + Localizer2.GetLocalizedString("7834");
		}
		return AppHelpers.datePattern;
	}

	/// <summary>
	/// Null or empty text returns false without touching the date.
	/// </summary>
	public static bool TryParseDateTimeWithFormat(string value, DateTimeFormatInfo formatInfo, ref DateTime date)
	{
		try
		{
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}
			date = DateTime.Parse(value, formatInfo);
			// Years before 1753 are moved forward to 1753 with AddYears, which keeps month, day
			// and time; for example year 1 March 5 becomes 1753 March 5.
			if (date.Year < 1753)
			{
				date = date.AddYears(1753 - date.Year);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Builds a new en-US culture on each call, honouring user overrides, and replaces its
	/// short-date ('d') patterns with AppConstants.DateFormats so DateTime.Parse tries those
	/// layouts.
	/// </summary>
	public static DateTimeFormatInfo CreateUsDateFormat()
	{
		CultureInfo cultureInfo = new CultureInfo("en-US", useUserOverride: true);
		cultureInfo.DateTimeFormat.SetAllDateTimePatterns(AppConstants.DateFormats, 'd');
		return cultureInfo.DateTimeFormat;
	}

	/// <summary>
	/// Same 1753 floor as TryParseDateTimeWithFormat; on failure the ref date is left unchanged.
	/// </summary>
	public static bool TryParseUsDate(string value, ref DateTime date)
	{
		try
		{
			date = DateTime.Parse(value, AppHelpers.CreateUsDateFormat());
			if (date.Year < 1753)
			{
				date = date.AddYears(1753 - date.Year);
			}
		}
		catch
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Unlike TryParseUsDate, a failed parse sets date to the current time, not to a default value.
	/// </summary>
	public static bool TryParseUsDateOut(string value, out DateTime date)
	{
		try
		{
			DateTimeFormatInfo formatProvider = AppHelpers.CreateUsDateFormat();
			date = DateTime.Parse(value, formatProvider);
			if (date.Year < 1753)
			{
				date = date.AddYears(1753 - date.Year);
			}
		}
		catch
		{
			date = DateTime.Now;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Treats Right and Bottom as inside, so a point on the far edge of the rectangle counts as
	/// contained.
	/// </summary>
	public static bool IsPointInRectangle(int x, int y, Rectangle rectangle)
	{
		if (x >= rectangle.Left && x <= rectangle.Right && y >= rectangle.Top && y <= rectangle.Bottom)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Hit test for a point near a segment using integer cross products. The segment's longer axis
	/// decides the branch; the point must project onto the segment along that axis, and the cross
	/// product must be within tolerance times that axis length. Example: segment (0,0)–(10,2),
	/// point (5,2), tolerance 3: 10 × 5 ≥ 0, |5| ≤ 10, and |2 × 5 − 10 × 2| = 10 ≤ 30, so it hits.
	/// </summary>
	public static bool IsPointNearSegment(Point start, Point end, Point point, int tolerance)
	{
		bool result = false;
		int num = end.X - start.X;
		int num2 = end.Y - start.Y;
		int num3 = point.X - start.X;
		int num4 = point.Y - start.Y;
		// Mostly horizontal segments are tested here. Dividing the cross product by |dx| gives the
		// vertical gap between the point and the line, 1 pixel in the example.
		if (Math.Abs(num) > 0 && Math.Abs(num2) < Math.Abs(num))
		{
			if (num * num3 >= 0 && Math.Abs(num3) <= Math.Abs(num) && Math.Abs(num2 * num3 - num * num4) <= Math.Abs(num * tolerance))
			{
				result = true;
			}
		}
		else if (Math.Abs(num2) > 0 && num2 * num4 >= 0 && Math.Abs(num4) <= Math.Abs(num2) && Math.Abs(num * num4 - num2 * num3) <= Math.Abs(num2 * tolerance))
		{
			result = true;
		}
		return result;
	}

	public static void SwapValues<T>(ref T first, ref T second)
	{
		T val = first;
		first = second;
		second = val;
	}

	/// <summary>
	/// Copies the current palette into the grid's background, headers and grid lines; any exception
	/// is swallowed, which leaves the remaining properties unset.
	/// </summary>
	public static void ApplyPaletteToGrid(DataGridView grid)
	{
		try
		{
			grid.BackgroundColor = NUIManager.Palette.Control;
			grid.ColumnHeadersDefaultCellStyle.BackColor = NUIManager.Palette.Control;
			grid.ColumnHeadersDefaultCellStyle.ForeColor = NUIManager.Palette.ControlText;
			grid.ColumnHeadersDefaultCellStyle.SelectionBackColor = NUIManager.Palette.Control;
			grid.ColumnHeadersDefaultCellStyle.SelectionForeColor = NUIManager.Palette.ControlText;
			grid.ForeColor = NUIManager.Palette.WindowText;
			grid.GridColor = NUIManager.Palette.ControlBorder;
			grid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
			grid.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
			// If the palette's window-text colour is pure white, the cell text is switched to
			// blue.
			if (grid.ForeColor == Color.White)
			{
				grid.ForeColor = Color.Blue;
			}
			// Turning off visual styles is what lets the header colours set above take effect.
			grid.EnableHeadersVisualStyles = false;
			grid.RowHeadersDefaultCellStyle.BackColor = NUIManager.Palette.Control;
			grid.RowHeadersDefaultCellStyle.ForeColor = NUIManager.Palette.ControlText;
			grid.RowHeadersDefaultCellStyle.SelectionBackColor = NUIManager.Palette.Control;
			grid.RowHeadersDefaultCellStyle.SelectionForeColor = NUIManager.Palette.ControlText;
		}
		catch
		{
		}
	}

	/// <summary>
	/// Applies the palette, then details view with alternating rows, full-row selection and grid
	/// lines, and a 32-pixel header that is scaled vertically. Layout is suspended while the
	/// properties change.
	/// </summary>
	public static void StyleListView(NListView listView)
	{
		try
		{
			NUIManager.ApplyPalette(listView);
			((Control)listView).SuspendLayout();
			listView.AlternateRows = true;
			listView.AlternateRowColorBackColor = NUIManager.Palette.Control;
			listView.ItemCustomDraw = true;
			listView.HideSelection = true;
			listView.FullRowSelect = true;
			listView.GridLines = true;
			listView.View = View.Details;
			listView.HeaderHeight = AppHelpers.ScaleVertical(32);
			listView.SortedColumnShading = false;
			AppHelpers.ResizeListColumns(listView);
			((Control)listView).ResumeLayout();
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
	}

	/// <summary>
	/// Gives column 0 a scaled 100 pixels and splits the rest of the width evenly, less 18 pixels,
	/// with at least 60 each. For a 500-pixel list with 4 columns at scale 1: (500 − 18 − 100) / 3
	/// = 127.
	/// </summary>
	public static void ResizeListColumns(NListView listView)
	{
		int num = AppHelpers.ScaleHorizontal(100);
		// A list with one column divides by zero here; the exception propagates to the caller, and
		// StyleListView catches it.
		int num2 = (((Control)listView).Width - AppHelpers.ScaleVertical(18) - num) / (listView.Columns.Count - 1);
		if (num2 < 60)
		{
			num2 = 60;
		}
		listView.Columns[0].Width = num;
		for (int i = 1; i < listView.Columns.Count; i++)
		{
			listView.Columns[i].Width = num2;
		}
	}

	/// <summary>
	/// Makes the grid read-only before anything can fail, then splits width − 18 evenly across the
	/// columns; with no columns the division throws and the empty catch skips the remaining
	/// styling.
	/// </summary>
	public static void StyleGrid(DataGridView grid)
	{
		grid.ReadOnly = true;
		try
		{
			AppHelpers.ApplyPaletteToGrid(grid);
			grid.ScrollBars = ScrollBars.Vertical;
			grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			grid.BorderStyle = BorderStyle.None;
			grid.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			grid.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			grid.ColumnHeadersHeight = 39;
			int num = ((Control)grid).Width - 18;
			int num2 = num / grid.Columns.Count;
			for (int i = 0; i < grid.Columns.Count; i++)
			{
				grid.Columns[i].Width = num2;
			}
			// The alternating-row style copies the default cell style and changes only its back
			// colour.
			DataGridViewCellStyle dataGridViewCellStyle = new DataGridViewCellStyle(grid.DefaultCellStyle);
			dataGridViewCellStyle.BackColor = NUIManager.Palette.Control;
			grid.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle;
		}
		catch
		{
		}
	}

	/// <summary>
	/// Non-sortable columns and no scroll bars, with the given unscaled header height.
	/// </summary>
	public static void StyleGridWithHeader(DataGridView grid, int headerHeight)
	{
		AppHelpers.ApplyGridStyle(grid, false, headerHeight, false);
	}

	/// <summary>
	/// Header height is scaled before the palette is applied; sorting is disabled per column when
	/// sortable is false. Rows are raised to LayoutHelpers.ButtonHeight only while scaling is on.
	/// </summary>
	public static void ApplyGridStyle(DataGridView grid, bool sortable, int headerHeight, bool showScrollBars)
	{
		try
		{
			grid.ColumnHeadersHeight = AppHelpers.ScaleVertical(headerHeight);
			AppHelpers.ApplyPaletteToGrid(grid);
			if (showScrollBars)
			{
				grid.ScrollBars = ScrollBars.Both;
			}
			else
			{
				grid.ScrollBars = ScrollBars.None;
			}
			grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			grid.BorderStyle = BorderStyle.None;
			grid.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			grid.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			if (!sortable)
			{
				for (int i = 0; i < grid.Columns.Count; i++)
				{
					grid.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
				}
			}
			if (AppHelpers.ScalingEnabled && grid.RowTemplate.Height < LayoutHelpers.ButtonHeight)
			{
				grid.RowTemplate.Height = LayoutHelpers.ButtonHeight;
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Reads from the current-user hive; ReadRegistryStringIn can read the local-machine hive
	/// instead.
	/// </summary>
	public static string ReadRegistryString(string parentKey, string keyName, string valueName, string defaultValue)
	{
		return AppHelpers.ReadRegistryStringIn(parentKey, keyName, valueName, defaultValue, false);
	}

	/// <summary>
	/// Looks up Software\&lt;application key&gt;\[parentKey\]keyName, read-only, and returns
	/// defaultValue when the hive, key or value is missing, or when the value is not a string and
	/// the cast throws.
	/// </summary>
	public static string ReadRegistryStringIn(string parentKey, string keyName, string valueName, string defaultValue, bool localMachine)
	{
		string result = defaultValue;
		RegistryKey registryKey = Registry.CurrentUser;
		try
		{
			if (localMachine)
			{
				registryKey = Registry.LocalMachine;
			}
			if (registryKey == null)
			{
				return defaultValue;
			}
			// A null or empty parentKey drops that level from the path.
			registryKey = ((parentKey != null && !(parentKey == "")) ? registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + parentKey + "\\" + keyName, writable: false) : registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + keyName, writable: false));
			if (registryKey == null)
			{
				return defaultValue;
			}
			object value = registryKey.GetValue(valueName);
			result = ((value == null) ? defaultValue : ((string)value));
		}
		catch (Exception ex)
		{
			result = defaultValue;
			Console.Write(ex.Message);
		}
		registryKey.Close();
		return result;
	}

	/// <summary>
	/// Looks up the default browser registered under the local-machine StartMenuInternet key, reads
	/// its shell\open\command string and starts it with the given arguments; it returns false when
	/// any lookup is missing or the start fails.
	/// </summary>
	public static bool OpenDefaultBrowser(string arguments)
	{
		RegistryKey registryKey = Registry.LocalMachine;
		registryKey = registryKey.OpenSubKey("Software\\Clients\\StartMenuInternet");
		if (registryKey != null)
		{
			object value = registryKey.GetValue("");
			if (value != null)
			{
				registryKey = registryKey.OpenSubKey(value.ToString() + "\\shell\\open\\command");
				if (registryKey != null)
				{
					value = registryKey.GetValue("");
					if (value != null)
					{
						string fileName = value.ToString();
						try
						{
							Process.Start(fileName, arguments);
							return true;
						}
						catch
						{
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// The key is opened writable even though it is only read. A value that Convert.ToBoolean
	/// cannot handle, such as the string "1", throws and leaves the default in place; integer
	/// values convert with non-zero meaning true.
	/// </summary>
	public static bool ReadRegistryBool(string parentKey, string keyName, string valueName, bool defaultValue)
	{
		RegistryKey registryKey = Registry.CurrentUser;
		try
		{
			if (registryKey == null)
			{
				return defaultValue;
			}
			registryKey = ((!string.IsNullOrEmpty(parentKey)) ? registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + parentKey + "\\" + keyName, writable: true) : registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + keyName, writable: true));
			if (registryKey == null)
			{
				return defaultValue;
			}
			object value = registryKey.GetValue(valueName);
			defaultValue = ((value == null) ? defaultValue : Convert.ToBoolean(value));
			registryKey.Close();
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
		return defaultValue;
	}

	/// <summary>
	/// Returns the raw registry object with no conversion, or defaultValue when the key or value is
	/// missing.
	/// </summary>
	public static object ReadRegistryObject(string parentKey, string keyName, string valueName, object defaultValue)
	{
		RegistryKey registryKey = Registry.CurrentUser;
		object value;
		try
		{
			if (registryKey == null)
			{
				return defaultValue;
			}
			registryKey = ((parentKey != null && !(parentKey == "")) ? registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + parentKey + "\\" + keyName, writable: true) : registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + keyName, writable: true));
			if (registryKey == null)
			{
				return defaultValue;
			}
			value = registryKey.GetValue(valueName);
			if (value == null)
			{
				value = defaultValue;
			}
			registryKey.Close();
		}
		catch (Exception ex)
		{
			value = defaultValue;
			Console.Write(ex.Message);
		}
		return value;
	}

	/// <summary>
	/// Convert.ToInt32 accepts a stored DWORD or numeric text; anything else falls back to
	/// defaultValue.
	/// </summary>
	public static int ReadRegistryInt(string parentKey, string keyName, string valueName, int defaultValue)
	{
		RegistryKey registryKey = Registry.CurrentUser;
		int result;
		try
		{
			if (registryKey == null)
			{
				return defaultValue;
			}
			registryKey = ((parentKey != null && !(parentKey == "")) ? registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + parentKey + "\\" + keyName, writable: true) : registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + keyName, writable: true));
			if (registryKey == null)
			{
				return defaultValue;
			}
			object value = registryKey.GetValue(valueName);
			result = ((value == null) ? defaultValue : Convert.ToInt32(value));
			registryKey.Close();
		}
		catch (Exception ex)
		{
			result = defaultValue;
			Console.Write(ex.Message);
		}
		return result;
	}

	public static double ReadRegistryDouble(string parentKey, string keyName, string valueName, double defaultValue)
	{
		RegistryKey registryKey = Registry.CurrentUser;
		double result;
		try
		{
			if (registryKey == null)
			{
				return defaultValue;
			}
			registryKey = ((parentKey != null && !(parentKey == "")) ? registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + parentKey + "\\" + keyName, writable: true) : registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + keyName, writable: true));
			if (registryKey == null)
			{
				return defaultValue;
			}
			object value = registryKey.GetValue(valueName);
			result = ((value == null) ? defaultValue : Convert.ToDouble(value));
			registryKey.Close();
		}
		catch (Exception ex)
		{
			result = defaultValue;
			Console.Write(ex.Message);
		}
		return result;
	}

	/// <summary>
	/// Same pattern as ReadRegistryDouble, converting with Convert.ToSingle.
	/// </summary>
	public static float ReadRegistryFloat(string parentKey, string keyName, string valueName, float defaultValue)
	{
		RegistryKey registryKey = Registry.CurrentUser;
		float result;
		try
		{
			if (registryKey == null)
			{
				return defaultValue;
			}
			registryKey = ((parentKey != null && !(parentKey == "")) ? registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + parentKey + "\\" + keyName, writable: true) : registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + keyName, writable: true));
			if (registryKey == null)
			{
				return defaultValue;
			}
			object value = registryKey.GetValue(valueName);
			result = ((value == null) ? defaultValue : Convert.ToSingle(value));
			registryKey.Close();
		}
		catch (Exception ex)
		{
			result = defaultValue;
			Console.Write(ex.Message);
		}
		return result;
	}

	/// <summary>
	/// Returns null when the key is missing or an error occurs, not an empty array.
	/// </summary>
	public static string[] ListRegistryValueNames(string parentKey, string keyName)
	{
		string[] valueNames = null;
		try
		{
			RegistryKey registryKey = Registry.CurrentUser;
			registryKey = ((parentKey != null && !(parentKey == "")) ? registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + parentKey + "\\" + keyName, writable: true) : registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + keyName, writable: true));
			if (registryKey == null)
			{
				return null;
			}
			valueNames = registryKey.GetValueNames();
			registryKey.Close();
		}
		catch
		{
		}
		return valueNames;
	}

	/// <summary>
	/// Always inserts parentKey into the path; unlike the other helpers, an empty parentKey is not
	/// dropped.
	/// </summary>
	public static string[] ListRegistrySubKeys(string parentKey, string keyName)
	{
		string[] subKeyNames = null;
		try
		{
			RegistryKey registryKey = Registry.CurrentUser;
			registryKey = registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + parentKey + "\\" + keyName, writable: true);
			if (registryKey == null)
			{
				return null;
			}
			subKeyNames = registryKey.GetSubKeyNames();
			registryKey.Close();
		}
		catch
		{
		}
		return subKeyNames;
	}

	/// <summary>
	/// DeleteSubKeyTree removes keyName together with every subkey and value beneath it; failures
	/// are ignored.
	/// </summary>
	public static void DeleteRegistryKey(string parentKey, string keyName)
	{
		RegistryKey registryKey = Registry.CurrentUser;
		try
		{
			registryKey = ((parentKey != null && !(parentKey == "")) ? registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + parentKey, writable: true) : registryKey.OpenSubKey("Software\\PCSWMM.NET\\", writable: true));
			registryKey?.DeleteSubKeyTree(keyName);
			registryKey.Close();
		}
		catch
		{
		}
	}

	/// <summary>
	/// Removes one value from Software\&lt;application key&gt;\[parentKey\]keyName; a missing key
	/// is skipped, and a missing value throws inside DeleteValue and is ignored.
	/// </summary>
	public static void DeleteRegistryValue(string parentKey, string keyName, string valueName)
	{
		RegistryKey registryKey = Registry.CurrentUser;
		try
		{
			registryKey = ((parentKey != null && !(parentKey == "")) ? registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + parentKey, writable: true) : registryKey.OpenSubKey("Software\\PCSWMM.NET\\", writable: true));
			if (registryKey != null)
			{
				RegistryKey registryKey2 = registryKey.OpenSubKey(keyName, writable: true);
				if (registryKey2 != null)
				{
					registryKey2.DeleteValue(valueName);
					registryKey2.Close();
				}
				registryKey.Close();
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// A null value is skipped. If the key is missing, CreateSubKey builds every missing level of
	/// the path before the value is written.
	/// </summary>
	public static void WriteRegistryString(string parentKey, string keyName, string valueName, string value)
	{
		if (value == null)
		{
			return;
		}
		try
		{
			RegistryKey registryKey = Registry.CurrentUser;
			registryKey = ((!string.IsNullOrEmpty(parentKey)) ? registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + parentKey + "\\" + keyName, writable: true) : registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + keyName, writable: true));
			if (registryKey == null)
			{
				registryKey = Registry.CurrentUser;
				registryKey = ((!string.IsNullOrEmpty(parentKey)) ? registryKey.CreateSubKey("Software\\PCSWMM.NET\\" + parentKey + "\\" + keyName) : registryKey.CreateSubKey("Software\\PCSWMM.NET\\" + keyName));
			}
			registryKey.SetValue(valueName, value);
			registryKey.Close();
		}
		catch
		{
		}
	}

	/// <summary>
	/// The registry infers the value kind from the object's runtime type.
	/// </summary>
	public static void WriteRegistryObject(string parentKey, string keyName, string valueName, object value)
	{
		if (value == null)
		{
			return;
		}
		try
		{
			RegistryKey registryKey = Registry.CurrentUser;
			registryKey = ((parentKey != null && !(parentKey == "")) ? registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + parentKey + "\\" + keyName, writable: true) : registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + keyName, writable: true));
			if (registryKey == null)
			{
				registryKey = Registry.CurrentUser;
				registryKey = ((parentKey != null && !(parentKey == "")) ? registryKey.CreateSubKey("Software\\PCSWMM.NET\\" + parentKey + "\\" + keyName) : registryKey.CreateSubKey("Software\\PCSWMM.NET\\" + keyName));
			}
			registryKey.SetValue(valueName, value);
			registryKey.Close();
		}
		catch
		{
		}
	}

	/// <summary>
	/// Stored through SetValue with an int, which the registry records as a DWORD.
	/// </summary>
	public static void WriteRegistryInt(string parentKey, string keyName, string valueName, int value)
	{
		RegistryKey registryKey = Registry.CurrentUser;
		try
		{
			registryKey = ((parentKey != null && !(parentKey == "")) ? registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + parentKey + "\\" + keyName, writable: true) : registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + keyName, writable: true));
			if (registryKey == null)
			{
				registryKey = Registry.CurrentUser;
				registryKey = ((parentKey != null && !(parentKey == "")) ? registryKey.CreateSubKey("Software\\PCSWMM.NET\\" + parentKey + "\\" + keyName) : registryKey.CreateSubKey("Software\\PCSWMM.NET\\" + keyName));
			}
			registryKey.SetValue(valueName, value);
			registryKey.Close();
		}
		catch
		{
		}
	}

	/// <summary>
	/// SetValue with a double stores the value as its string form, which ReadRegistryDouble parses
	/// back.
	/// </summary>
	public static void WriteRegistryDouble(string parentKey, string keyName, string valueName, double value)
	{
		RegistryKey registryKey = Registry.CurrentUser;
		try
		{
			registryKey = ((parentKey != null && !(parentKey == "")) ? registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + parentKey + "\\" + keyName, writable: true) : registryKey.OpenSubKey("Software\\PCSWMM.NET\\" + keyName, writable: true));
			if (registryKey == null)
			{
				registryKey = Registry.CurrentUser;
				registryKey = ((parentKey != null && !(parentKey == "")) ? registryKey.CreateSubKey("Software\\PCSWMM.NET\\" + parentKey + "\\" + keyName) : registryKey.CreateSubKey("Software\\PCSWMM.NET\\" + keyName));
			}
			registryKey.SetValue(valueName, value);
			registryKey.Close();
		}
		catch
		{
		}
	}

	/// <summary>
	/// Returns an empty string for a null shape, an empty field name, a null field or a failed
	/// lookup, so callers cannot tell a missing field from an empty one.
	/// </summary>
	public static string GetShapeFieldString(TGIS_Shape shape, string fieldName)
	{
		string text = string.Empty;
		if (shape != null && !string.IsNullOrEmpty(fieldName))
		{
			try
			{
				object field = shape.GetField(fieldName);
				if (field != null)
				{
					text = field.ToString();
				}
			}
			catch
			{
				text = string.Empty;
			}
			return text;
		}
		return string.Empty;
	}

	/// <summary>
	/// Missing, null or non-numeric fields all give 0.
	/// </summary>
	public static double GetShapeFieldDouble(TGIS_Shape shape, string fieldName)
	{
		double result = 0.0;
		if (shape == null)
		{
			return 0.0;
		}
		try
		{
			object field = shape.GetField(fieldName);
			if (field != null)
			{
				result = Convert.ToDouble(field);
			}
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// True unless DeleteField throws.
	/// </summary>
	public static bool DeleteLayerField(TGIS_LayerVector layer, string fieldName)
	{
		bool result = true;
		try
		{
			layer.DeleteField(fieldName);
		}
		catch
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Breaks into an attached debugger on a failed conversion before returning 0.
	/// </summary>
	public static double ToDoubleOrZero(object value)
	{
		try
		{
			if (value == null)
			{
				return 0.0;
			}
			return Convert.ToDouble(value);
		}
		catch
		{
			if (Debugger.IsAttached)
			{
				Debugger.Break();
			}
			return 0.0;
		}
	}

	/// <summary>
	/// Trimmed blanks and the placeholders "*" and "N/A" count as 0, as does unparsable text;
	/// parsing follows the current culture.
	/// </summary>
	public static double ParseDoubleOrZero(string value)
	{
		try
		{
			value = value?.Trim();
			if (string.IsNullOrEmpty(value))
			{
				return 0.0;
			}
			if (value == "*" || value == "N/A")
			{
				return 0.0;
			}
			return Convert.ToDouble(value);
		}
		catch
		{
			return 0.0;
		}
	}

	/// <summary>
	/// A number when the text parses as one, else the text itself (blank, "*", a curve or series name).
	/// </summary>
	public static object ToNumberObject(string value)
	{
		if (TryParseDouble(value, out var result))
		{
			return result;
		}
		return value;
	}

	public static bool TryToDouble(object value, out double result)
	{
		try
		{
			result = Convert.ToDouble(value);
			return true;
		}
		catch
		{
			result = 0.0;
		}
		return false;
	}

	/// <summary>
	/// Unlike TryToDouble, empty or null text reports failure; parsing uses the current culture.
	/// </summary>
	public static bool TryParseDouble(string value, out double result)
	{
		result = 0.0;
		try
		{
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}
			result = Convert.ToDouble(value);
			return true;
		}
		catch
		{
			result = 0.0;
		}
		return false;
	}

	/// <summary>
	/// Null and failed conversions both give 0.
	/// </summary>
	public static float ToFloatOrZero(object value)
	{
		try
		{
			if (value == null)
			{
				return 0f;
			}
			return Convert.ToSingle(value);
		}
		catch
		{
			return 0f;
		}
	}

	public static float ParseFloatOrZero(string value)
	{
		try
		{
			if (string.IsNullOrEmpty(value))
			{
				return 0f;
			}
			return Convert.ToSingle(value);
		}
		catch
		{
			return 0f;
		}
	}

	/// <summary>
	/// Unlike TryToDouble, null is reported as a failure.
	/// </summary>
	public static bool TryToFloat(object value, out float result)
	{
		result = 0f;
		try
		{
			if (value == null)
			{
				return false;
			}
			result = Convert.ToSingle(value);
			return true;
		}
		catch
		{
			result = 0f;
		}
		return false;
	}

	public static bool TryParseFloat(string value, out float result)
	{
		result = 0f;
		try
		{
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}
			result = Convert.ToSingle(value);
			return true;
		}
		catch
		{
			result = 0f;
		}
		return false;
	}

	/// <summary>
	/// Convert.ToBoolean(null) is false, and text other than "True" or "False" in any case throws
	/// and also gives false.
	/// </summary>
	public static bool ToBoolOrFalse(object value)
	{
		try
		{
			return Convert.ToBoolean(value);
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Convert.ToInt32 rounds a fractional double to the nearest even value, so 2.5 gives 2 and 3.5
	/// gives 4.
	/// </summary>
	public static int ToIntOrZero(object value)
	{
		try
		{
			return Convert.ToInt32(value);
		}
		catch
		{
			return 0;
		}
	}

	/// <summary>
	/// Intersects two segments through slope and intercept; parallel lines with equal slopes, and a
	/// pair of vertical segments, return false even when they overlap. Example: (0,0)–(4,4) with
	/// (0,4)–(4,0) gives slopes 1 and −1, x = (4 − 0) / (1 + 1) = 2, y = 2.
	/// </summary>
	public static bool IntersectSegments(PointF start1, PointF end1, PointF start2, PointF end2, out PointF intersection)
	{
		double x = start1.X;
		double y = start1.Y;
		double x2 = end1.X;
		double y2 = end1.Y;
		double x3 = start2.X;
		double y3 = start2.Y;
		double x4 = end2.X;
		double y4 = end2.Y;
		intersection = new PointF(0f, 0f);
		double num;
		double num2;
		double num3;
		double num4;
		double num5;
		double num6;
		// First segment is vertical, so its X is used directly and the hit Y is found on the
		// second segment's line. The range check covers the first segment's Y span and the
		// second segment's X span.
		if (x2 == x)
		{
			if (x4 == x3)
			{
				return false;
			}
			num2 = (y4 - y3) * 1.0 / (x4 - x3);
			num3 = y3 - num2 * x3;
			num5 = x;
			num4 = num2 * num5 + num3;
			if (num4 > Math.Max(y, y2) || num4 < Math.Min(y, y2) || num5 > Math.Max(x3, x4) || num5 < Math.Min(x3, x4))
			{
				return false;
			}
		}
		else if (x4 == x3)
		{
			num = (y2 - y) * 1.0 / (x2 - x);
			num6 = y - num * x;
			num5 = x3;
			num4 = num * num5 + num6;
			if (num4 > Math.Max(y3, y4) || num4 < Math.Min(y3, y4) || num5 > Math.Max(x, x2) || num5 < Math.Min(x, x2))
			{
				return false;
			}
		}
		else
		{
			num = (y2 - y) * 1.0 / (x2 - x);
			num6 = y - num * x;
			num2 = (y4 - y3) * 1.0 / (x4 - x3);
			num3 = y3 - num2 * x3;
			// Equal slopes are rejected before the division, which would otherwise be by zero.
			if (num == num2)
			{
				return false;
			}
			num5 = (num3 - num6) / (num - num2);
			num4 = num * num5 + num6;
			// In the general case only the X ranges of both segments are checked; a point on both
			// lines with X inside both spans is on both segments.
			if (num5 > Math.Max(x, x2) || num5 < Math.Min(x, x2) || num5 > Math.Max(x3, x4) || !(num5 >= Math.Min(x3, x4)))
			{
				return false;
			}
		}
		intersection = new PointF((float)num5, (float)num4);
		return true;
	}

	/// <summary>
	/// Rounds by truncating and adding one when the remainder is at least 0.5. Because the cast
	/// truncates toward zero, 2.5 gives 3 but −2.5 and −2.7 both give −2.
	/// </summary>
	internal static int RoundHalfUp(double value)
	{
		int num = (int)value;
		value -= (double)num;
		if (value >= 0.5)
		{
			num++;
		}
		return num;
	}

	/// <summary>
	/// Same conversion as ToIntOrZero, reporting success; a null input converts to 0 and succeeds.
	/// </summary>
	public static bool TryToInt(object value, out int result)
	{
		try
		{
			result = Convert.ToInt32(value);
			return true;
		}
		catch
		{
			result = 0;
		}
		return false;
	}

	/// <summary>
	/// Returns null both when no layer has that name and when the named layer is not a vector
	/// layer.
	/// </summary>
	public static TGIS_LayerVector FindVectorLayer(TGIS_ViewerWnd viewer, string layerName)
	{
		if (viewer.Get(layerName) is TGIS_LayerVector result)
		{
			return result;
		}
		return null;
	}

	/// <summary>
	/// Two unknown systems count as equal, then matching EPSG codes, then the library's IsSame. Two
	/// nulls are equal, and exactly one null is not.
	/// </summary>
	public static bool SameCoordinateSystem(TGIS_CSCoordinateSystem first, TGIS_CSCoordinateSystem second)
	{
		if (first != null && second != null)
		{
			if (first is TGIS_CSUnknownCoordinateSystem && second is TGIS_CSUnknownCoordinateSystem)
			{
				return true;
			}
			if (first.EPSG == second.EPSG)
			{
				return true;
			}
			return first.IsSame(second);
		}
		if (first == null && second == null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Null and empty strings are treated as equal to each other; otherwise both are trimmed and
	/// lower-cased, so " Abc " equals "abc", while null does not equal "  ".
	/// </summary>
	public static bool EqualsIgnoreCaseTrimmed(string first, string second)
	{
		if (string.IsNullOrEmpty(first) && string.IsNullOrEmpty(second))
		{
			return true;
		}
		if (first != null && second != null)
		{
			first = first.Trim().ToLower();
			second = second.Trim().ToLower();
			return first == second;
		}
		return false;
	}

	/// <summary>
	/// Compares channel by channel, so colours that differ only by name or known-colour status
	/// still match.
	/// </summary>
	public static bool SameArgbColor(Color first, Color second)
	{
		if (first.A == second.A && first.R == second.R && first.G == second.G && first.B == second.B)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Ignores alpha, so a transparent and an opaque red compare equal.
	/// </summary>
	public static bool SameRgbColor(Color first, Color second)
	{
		if (first.R == second.R && first.G == second.G && first.B == second.B)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Each edge may differ by less than 1e-6 map units.
	/// </summary>
	public static bool SameExtent(TGIS_Extent first, TGIS_Extent second)
	{
		double num = 1E-06;
		if (Math.Abs(first.XMax - second.XMax) < num && Math.Abs(first.XMin - second.XMin) < num && Math.Abs(first.YMax - second.YMax) < num && Math.Abs(first.YMin - second.YMin) < num)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Maps a label to the section header at the same index in AppConstants.FieldNames(); the two
	/// arrays must stay parallel. Returns "" when nothing matches.
	/// </summary>
	public static string ResolveUnitName(string value)
	{
		string result = "";
		// Any value containing localized string 291 is replaced by that string in full before the
		// search.
		if (value.Contains(Localizer2.GetLocalizedString("291")))
		{
			value = Localizer2.GetLocalizedString("291");
		}
		int i;
		for (i = 0; i < AppConstants.FieldNames().Length && !AppHelpers.EqualsIgnoreCaseTrimmed(value, AppConstants.FieldNames()[i]); i++)
		{
		}
		if (i < AppConstants.FieldNames().Length)
		{
			result = AppConstants.SectionHeaders[i];
		}
		return result;
	}

	/// <summary>
	/// Pixel layers and null are never excluded; a vector layer is excluded when its name equals
	/// one of AppConstants.ObjectTypeNames, ignoring case and surrounding spaces.
	/// </summary>
	public static bool IsExcludedLayer(TGIS_Layer layer)
	{
		bool result = false;
		if (layer != null && !(layer is TGIS_LayerPixel))
		{
			string tgis_LayerName = layer.Name;
			for (int i = 0; i < AppConstants.ObjectTypeNames.Length; i++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(tgis_LayerName, AppConstants.ObjectTypeNames[i]))
				{
					result = true;
					break;
				}
			}
			return result;
		}
		return false;
	}

	/// <summary>
	/// Recognises lower-cased unit text. Dimensionless and concentration units such as "%", "mg/l"
	/// or "fraction" answer true here and in IsMetricUnit alike.
	/// </summary>
	public static bool IsImperialUnit(string unit)
	{
		if (string.IsNullOrEmpty(unit))
		{
			return false;
		}
		unit = unit.ToLower();
		if (unit == Resources.strFt2 || unit == Resources.strFt3 || unit == Resources.strFt2 + "/s" || unit == Resources.strFt3 + "/s" || unit == Resources.strDeg + "f" || unit == Resources.strDeg2 + "f")
		{
			return true;
		}
		switch (unit)
		{
		case "%":
		case "ph":
		case "mg":
		case "#/l":
		case "mpn":
		case "jtu":
		case "hrs":
		case "mg/l":
		case "ug/l":
		case "mpn/l":
		case "fraction":
		case "counts/l":
			return true;
		case "ft":
		case "ac":
		case "in":
		case "ft3":
		case "ft2":
		case "in.":
		case "gpm":
		case "mgd":
		case "cfs":
		case "ft^3":
		case "ft^2":
		case "feet":
		case "foot":
		case "ft/s":
		case "ft/ft":
		case "in/hr":
		case "ft2/s":
		case "ft3/s":
		case "inches":
		case "deg. f":
		case "in./hr":
		case "ft^2/s":
		case "ft^3/s":
		case "inches/hr":
		case "degrees f":
		case "degrees farenheit":
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Mirror of IsImperialUnit for metric units, with the same shared set of dimensionless and
	/// concentration units.
	/// </summary>
	public static bool IsMetricUnit(string unit)
	{
		if (string.IsNullOrEmpty(unit))
		{
			return false;
		}
		unit = unit.ToLower();
		if (unit == Resources.strM2 || unit == Resources.strM3 || unit == Resources.strM2 + "/s" || unit == Resources.strM3 + "/s" || unit == Resources.strDeg + "c" || unit == Resources.strDeg2 + "c")
		{
			return true;
		}
		switch (unit)
		{
		case "%":
		case "mg":
		case "ph":
		case "#/l":
		case "mpn":
		case "jtu":
		case "hrs":
		case "mg/l":
		case "ug/l":
		case "mpn/l":
		case "fraction":
		case "counts/l":
			return true;
		case "m":
		case "ha":
		case "mm":
		case "m/m":
		case "mld":
		case "cms":
		case "l/s":
		case "lps":
		case "m/s":
		case "m3/s":
		case "m2/s":
		case "ml/d":
		case "mm/hr":
		case "m^2/s":
		case "m^3/s":
		case "deg. c":
		case "degrees c":
		case "degrees celcius":
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Gives the opposite-system unit and the multiplier that converts a value into it; unknown
	/// units come back lower-cased with factor 1. For example "ft" gives "m" and 0.3049, so 10 ft
	/// becomes 3.049 m, while "cms" gives "cfs" and 35.4. The caller receives only a multiplying
	/// factor.
	/// </summary>
	public static void ConvertUnit(string unit, ref string targetUnit, ref float factor)
	{
		// Lower-cases the input before every comparison, so the Resources strings checked below
		// match only in their lower-case form.
		unit = unit.ToLower();
		if (unit == Resources.strFt2)
		{
			targetUnit = Resources.strM2;
			factor = 0.0929f;
			return;
		}
		if (unit == Resources.strFt3)
		{
			targetUnit = Resources.strM3;
			factor = 0.02825f;
			return;
		}
		if (unit == Resources.strFt2 + "/s")
		{
			targetUnit = Resources.strM2 + "/s";
			factor = 0.0929f;
			return;
		}
		if (unit == Resources.strFt3 + "/s")
		{
			targetUnit = Resources.strM3 + "/s";
			factor = 0.02825f;
			return;
		}
		if (unit == Resources.strDeg + "f" || unit == Resources.strDeg2 + "f")
		{
			targetUnit = Resources.strDeg + "C";
			factor = 0.5556f;
			return;
		}
		if (unit == Resources.strM2)
		{
			targetUnit = Resources.strFt2;
			factor = 10.76f;
			return;
		}
		if (unit == Resources.strM3)
		{
			targetUnit = Resources.strFt3;
			factor = 35.4f;
			return;
		}
		if (unit == Resources.strM2 + "/s")
		{
			targetUnit = Resources.strFt2 + "/s";
			factor = 10.76f;
			return;
		}
		if (unit == Resources.strM3 + "/s")
		{
			targetUnit = "cfs";
			factor = 35.4f;
			return;
		}
		if (unit == Resources.strDeg + "c" || unit == Resources.strDeg2 + "c")
		{
			targetUnit = Resources.strDeg + "F";
			factor = 1.8f;
			return;
		}
		switch (unit)
		{
		case "m":
			targetUnit = "ft";
			factor = 3.28f;
			return;
		case "ac":
			targetUnit = "ha";
			factor = 0.40468565f;
			return;
		case "ha":
			targetUnit = "ac";
			factor = 2.4710538f;
			return;
		case "mm":
			targetUnit = "in";
			factor = 0.0394f;
			return;
		case "ft":
			targetUnit = "m";
			factor = 0.3049f;
			return;
		case "in":
		case "in.":
		case "inches":
			targetUnit = "mm";
			factor = 25.4f;
			return;
		case "cfs":
		case "ft3/s":
		case "ft^3/s":
			targetUnit = Resources.strM3 + "/s";
			factor = 0.02825f;
			return;
		case "mgd":
			targetUnit = Resources.strM3 + "/s";
			factor = 0.04375f;
			return;
		case "mld":
		case "ml/d":
			targetUnit = "cfs";
			factor = 0.409f;
			return;
		case "cms":
		case "m3/s":
		case "m^3/s":
			targetUnit = "cfs";
			factor = 35.4f;
			return;
		case "lps":
		case "l/s":
			targetUnit = "cfs";
			factor = 0.0354f;
			return;
		case "gpm":
			targetUnit = Resources.strM3 + "/s";
			factor = 6.3E-05f;
			return;
		case "m/s":
			targetUnit = "ft/s";
			factor = 3.28f;
			return;
		case "ft2":
		case "ft^2":
			targetUnit = Resources.strM2;
			factor = 0.0929f;
			return;
		case "ft3":
		case "ft^3":
			targetUnit = Resources.strM3;
			factor = 0.02825f;
			return;
		case "ft/s":
			targetUnit = "m/s";
			factor = 0.3049f;
			return;
		case "m2/s":
		case "m^2/s":
			targetUnit = Resources.strFt2 + "/s";
			factor = 10.76f;
			return;
		case "ft2/s":
		case "ft^2/s":
			targetUnit = Resources.strM2 + "/s";
			factor = 0.0929f;
			return;
		case "mm/hr":
			targetUnit = "in/hr";
			factor = 0.0394f;
			return;
		case "in/hr":
		case "in./hr":
		case "inches/hr":
			targetUnit = "mm/hr";
			factor = 25.4f;
			return;
		case "deg. f":
		case "degrees f":
		case "degrees farenheit":
			targetUnit = Resources.strDeg + "C";
			factor = 0.5556f;
			return;
		case "deg. c":
		case "degrees c":
		case "degrees celcius":
			targetUnit = Resources.strDeg + "F";
			factor = 1.8f;
			return;
		default:
			targetUnit = unit;
			factor = 1f;
			return;
		}
	}

	/// <summary>
	/// Matches the extension, dot included, against AppConstants.WebExtensions; null or empty paths
	/// are false.
	/// </summary>
	public static bool IsImageFile(string path)
	{
		if (path != null && !(path == ""))
		{
			string extension = Path.GetExtension(path);
			extension = extension.ToLower();
			int i;
			for (i = 0; i < AppConstants.WebExtensions.Length && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, AppConstants.WebExtensions[i]); i++)
			{
			}
			if (i >= AppConstants.WebExtensions.Length)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Strips the leading dot before matching AppConstants.DocumentExtensions, so those entries
	/// carry no dot; a path with no extension, or just ".", is false.
	/// </summary>
	public static bool IsDataFile(string path)
	{
		if (path != null && !(path == ""))
		{
			string extension = Path.GetExtension(path);
			extension = extension.ToLower();
			if (extension.Length <= 1)
			{
				return false;
			}
			extension = extension.Substring(1);
			int i;
			for (i = 0; i < AppConstants.DocumentExtensions.Length && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, AppConstants.DocumentExtensions[i]); i++)
			{
			}
			if (i >= AppConstants.DocumentExtensions.Length)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Matches the dotted extension against AppConstants.ImageExtensions.
	/// </summary>
	public static bool IsProjectFile(string path)
	{
		if (path != null && !(path == ""))
		{
			string extension = Path.GetExtension(path);
			extension = extension.ToLower();
			int i;
			for (i = 0; i < AppConstants.ImageExtensions.Length && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, AppConstants.ImageExtensions[i]); i++)
			{
			}
			if (i >= AppConstants.ImageExtensions.Length)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Matches the dotted extension against AppConstants.VideoExtensions.
	/// </summary>
	public static bool IsMapFile(string path)
	{
		if (path != null && !(path == ""))
		{
			string extension = Path.GetExtension(path);
			extension = extension.ToLower();
			int i;
			for (i = 0; i < AppConstants.VideoExtensions.Length && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, AppConstants.VideoExtensions[i]); i++)
			{
			}
			if (i >= AppConstants.VideoExtensions.Length)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Matches the dotted extension against AppConstants.AudioExtensions.
	/// </summary>
	public static bool IsScriptFile(string path)
	{
		if (path != null && !(path == ""))
		{
			string extension = Path.GetExtension(path);
			extension = extension.ToLower();
			int i;
			for (i = 0; i < AppConstants.AudioExtensions.Length && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, AppConstants.AudioExtensions[i]); i++)
			{
			}
			if (i >= AppConstants.AudioExtensions.Length)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// True for null, or when the text holds a space, ';', carriage return, newline or tab.
	/// </summary>
	public static bool ContainsSeparatorChars(string value)
	{
		if (value == null)
		{
			return true;
		}
		if (value.IndexOf(" ") >= 0)
		{
			return true;
		}
		if (value.IndexOf(';') >= 0)
		{
			return true;
		}
		if (value.IndexOf('\r') >= 0)
		{
			return true;
		}
		if (value.IndexOf('\n') >= 0)
		{
			return true;
		}
		if (value.IndexOf('\t') >= 0)
		{
			return true;
		}
		if (value.IndexOf("\r\n") >= 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// An empty or null name counts as invalid; otherwise any character from
	/// Path.GetInvalidFileNameChars makes it invalid.
	/// </summary>
	public static bool HasInvalidFileNameChars(string fileName)
	{
		char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
		if (string.IsNullOrEmpty(fileName))
		{
			return true;
		}
		for (int i = 0; i < invalidFileNameChars.Length; i++)
		{
			if (fileName.IndexOf(invalidFileNameChars[i]) >= 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Any '&lt;' counts as markup, even in plain text such as "a &lt; b".
	/// </summary>
	public static bool ContainsHtmlTag(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return false;
		}
		if (value.IndexOf('<') >= 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Looks for an opening anchor tag, ignoring case.
	/// </summary>
	public static bool ContainsAnchorTag(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return false;
		}
		if (value.IndexOf("<a ", StringComparison.OrdinalIgnoreCase) >= 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Trims, then turns semicolons, spaces and line breaks into '_'. The ';' and ' ' replacements
	/// run only when the first occurrence is past index 0, so ";a;b" keeps all its semicolons.
	/// </summary>
	public static string ReplaceSeparatorsWithUnderscore(string value)
	{
		if (value == null)
		{
			return value;
		}
		value = value.Trim();
		if (value.IndexOf(';') > 0)
		{
			value = value.Replace(';', '_');
		}
		if (value.IndexOf(' ') > 0)
		{
			value = value.Replace(' ', '_');
		}
		if (value.IndexOf('\r') >= 0)
		{
			value = value.Replace('\r', '_');
		}
		if (value.IndexOf('\n') >= 0)
		{
			value = value.Replace('\n', '_');
		}
		if (value.IndexOf('\t') >= 0)
		{
			value = value.Replace('\t', '_');
		}
		if (value.IndexOf("\r\n") >= 0)
		{
			value = value.Replace("\r\n", "_");
		}
		return value;
	}

	public static void ShowFailureMessage()
	{
		FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8355"), MessageBoxIcon.Hand);
	}

	/// <summary>
	/// Lower-cases the label and drops its last character, turning "Width:" into "width", then
	/// shows it in localized message 4970. The control is focused, and an NTextBox gets all its
	/// text selected.
	/// </summary>
	public static void ShowInvalidInputMessage(string fieldLabel, Control control)
	{
		if (fieldLabel != null)
		{
			fieldLabel = fieldLabel.Trim().ToLower();
			fieldLabel = fieldLabel.Substring(0, fieldLabel.Length - 1);
		}
		FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4970"), fieldLabel), MessageBoxIcon.Hand);
		if (control != null)
		{
			control.Focus();
			if (control is NTextBox nTextBox)
			{
				((TextBoxBase)nTextBox).SelectAll();
			}
		}
	}

	/// <summary>
	/// Negative values clamp to "00"; 7 becomes "07" and 123 stays "123".
	/// </summary>
	public static string FormatTwoDigits(int value)
	{
		if (value < 0)
		{
			value = 0;
		}
		string result;
		if (value < 10)
		{
			result = "0" + value;
		}
		else
		{
			result = value.ToString();
		}
		return result;
	}

	/// <summary>
	/// Only for English: the whole string is lower-cased and then its first letter is upper-cased,
	/// so "hELLO World" becomes "Hello world". Other languages are returned unchanged.
	/// </summary>
	public static string CapitalizeFirstLetter(string value)
	{
		if (Localizer2.GetLanguage() == Localizer2.Languages.English)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}
			value = value.ToLower();
			char[] array = value.ToCharArray();
			array[0] = char.ToUpper(array[0]);
			return new string(array);
		}
		return value;
	}

	/// <summary>
	/// Upper-cases the first character and every lower-case letter that follows a space, leaving
	/// the rest as is: "flow rate" becomes "Flow Rate". CJK languages are returned unchanged.
	/// </summary>
	public static string TitleCaseWords(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return value;
		}
		if (!Localizer2.IsCjkLanguage())
		{
			char[] array = value.ToCharArray();
			if (array.Length >= 1 && char.IsLower(array[0]))
			{
				array[0] = char.ToUpper(array[0]);
			}
			for (int i = 1; i < array.Length; i++)
			{
				if (array[i - 1] == ' ' && char.IsLower(array[i]))
				{
					array[i] = char.ToUpper(array[i]);
				}
			}
			return new string(array);
		}
		return value;
	}

	/// <summary>
	/// Python version and access-denied errors get a short message; every other exception gets its
	/// message followed by its stack trace.
	/// </summary>
	public static string GetExceptionDetails(Exception exception)
	{
		if (exception is PythonVersionException)
		{
			return exception.Message;
		}
		if (exception is UnauthorizedAccessException)
		{
			return exception.Message + "\r\n\r\nYou'll need to run PCSWMM as an administrator ";
		}
		return exception.Message + "\r\n\r\n" + exception.StackTrace;
	}

	/// <summary>
	/// First asks the external runner to create the database and waits for it to exit; if the file
	/// still does not exist, copies Index.dbt from the executable's folder, and shows localized
	/// message 3418 with that folder when the template is missing too.
	/// </summary>
	public static void EnsureDatabaseFile(string path)
	{
		try
		{
			AppHelpers.CreateDatabase(path);
		}
		catch
		{
		}
		if (File.Exists(path))
		{
			return;
		}
		string text = "Index.dbt";
		string text2 = Path.GetDirectoryName(Application.ExecutablePath);
		string text3 = text2 + "\\" + text;
		if (!File.Exists(text3))
		{
			string text4 = string.Format(Localizer2.GetLocalizedString("3418"), text2);
			if (!string.IsNullOrEmpty(text4))
			{
				FormMessage.ShowTextWithIcon(text4, MessageBoxIcon.Hand);
			}
			return;
		}
		try
		{
			File.Copy(text3, path);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex);
		}
	}

	/// <summary>
	/// Blocks until the runner process exits.
	/// </summary>
	private static void CreateDatabase(string path)
	{
		FormRunSWMM5.StartRunner(string.Format(" -createMDB  \"{0}\"", path), null).WaitForExit();
	}

	/// <summary>
	/// In-place Hoare-style quicksort over the inclusive range [left, right], with the middle
	/// element as pivot; callers pass 0 and Length − 1.
	/// </summary>
	public static void QuickSortItems(IComparable[] items, int left, int right)
	{
		int num = left;
		int num2 = right;
		IComparable comparable = items[(left + right) / 2];
		while (num <= num2)
		{
			while (items[num].CompareTo(comparable) < 0)
			{
				num++;
			}
			while (items[num2].CompareTo(comparable) > 0)
			{
				num2--;
			}
			// Swapping when the two indices meet still advances both, so each recursive range
			// shrinks and the recursion ends.
			if (num <= num2)
			{
				IComparable comparable2 = items[num];
				items[num] = items[num2];
				items[num2] = comparable2;
				num++;
				num2--;
			}
		}
		if (left < num2)
		{
			AppHelpers.QuickSortItems(items, left, num2);
		}
		if (num < right)
		{
			AppHelpers.QuickSortItems(items, num, right);
		}
	}

	/// <summary>
	/// Case-insensitive Enum.Parse; null, unknown names and other parse errors return defaultValue.
	/// </summary>
	public static T ParseEnumOrDefault<T>(string value, T defaultValue)
	{
		try
		{
			return (T)Enum.Parse(typeof(T), value, ignoreCase: true);
		}
		catch
		{
			return defaultValue;
		}
	}

	/// <summary>
	/// Same behaviour as RepeatToArray: reference types repeat one instance.
	/// </summary>
	public static T[] RepeatArray<T>(T value, int count)
	{
		return Enumerable.ToArray(Enumerable.Repeat(value, count));
	}

	/// <summary>
	/// Pauses an attached debugger, then writes the message to the console.
	/// </summary>
	public static void LogException(Exception exception)
	{
		if (Debugger.IsAttached)
		{
			Debugger.Break();
		}
		Console.Write(exception.Message);
	}

	/// <summary>
	/// True when the file does not exist or the user answers Yes to localized prompt 1302; any
	/// other answer returns false.
	/// </summary>
	public static bool ConfirmFileOverwrite(string path)
	{
		if (File.Exists(path) && FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("1302"), Path.GetFileName(path)), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Fire-and-forget: the async void method returns at the first await, and the collection plus
	/// finalizer wait run on a thread-pool thread.
	/// </summary>
	public static async void CollectGarbageAsync()
	{
		await Task.Run(delegate
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
		});
	}

	/// <summary>
	/// Builds the error text from the message argument, the exception details and the calling
	/// method's type, name and line number taken from stack frame 1, and shows it in a message box.
	/// </summary>
	public static void ShowErrorDialog(Exception exception, string message = null)
	{
		string text = null;
		if (Debugger.IsAttached)
		{
			Debugger.Break();
		}
		try
		{
			StackFrame frame = new StackTrace().GetFrame(1);
			MethodBase method = frame.GetMethod();
			text = method.DeclaringType.Name + "." + method.Name + "(" + frame.GetFileLineNumber() + ")";
		}
		catch
		{
		}
		// For an OutOfMemoryException, the text in KeyStore.SecondKey is shown instead of the
		// exception details.
		string text2 = ((!(exception is OutOfMemoryException)) ? AppHelpers.GetExceptionDetails(exception) : KeyStore.SecondKey);
		if (message != null)
		{
			text2 = message + "\r\n\r\n" + text2;
		}
		if (!string.IsNullOrEmpty(text))
		{
			text2 = "Error occurred at " + text + "\r\n\r\n" + text2;
		}
		FormMessage.ShowTextWithIcon(text2, MessageBoxIcon.Hand);
	}

	public static string GetTempDirectory()
	{
		return Path.GetTempPath();
	}

	/// <summary>
	/// Creates an application subfolder under the roaming application data folder and returns it
	/// with a trailing separator; the current directory is used if that folder path is null.
	/// </summary>
	public static string GetAppDataDirectory()
	{
		string text = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
		if (text != null)
		{
			text = Path.Combine(text, "PCSWMM") + Path.DirectorySeparatorChar;
			if (!Directory.Exists(text))
			{
				Directory.CreateDirectory(text);
			}
		}
		else
		{
			text = Environment.CurrentDirectory;
		}
		return text;
	}

	/// <summary>
	/// Appends a fixed subfolder name to the roaming application data folder; unlike
	/// GetAppDataDirectory, it does not create the folder.
	/// </summary>
	public static string GetEpanetDirectory()
	{
		string text = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
		if (!text.EndsWith("\\"))
		{
			text += "\\";
		}
		return text + "EPANET\\";
	}

	/// <summary>
	/// Right-pads with spaces up to length and never truncates; null is treated as "".
	/// </summary>
	public static string PadWithSpaces(int length, string value)
	{
		if (value == null)
		{
			value = "";
		}
		while (value.Length < length)
		{
			value += " ";
		}
		return value;
	}

	/// <summary>
	/// Thirty colours, built once and returned as the same array each time, so a caller that edits
	/// an element changes it for everyone.
	/// </summary>
	public static Color[] DefaultColors()
	{
		if (AppHelpers.defaultColors == null)
		{
			AppHelpers.defaultColors = new Color[]
			{
				Color.FromArgb(51, 102, 204),
				Color.FromArgb(153, 204, 255),
				Color.FromArgb(153, 153, 51),
				Color.FromArgb(102, 102, 153),
				Color.FromArgb(204, 153, 51),
				Color.FromArgb(0, 102, 102),
				Color.FromArgb(51, 153, 255),
				Color.FromArgb(153, 51, 0),
				Color.FromArgb(204, 204, 153),
				Color.FromArgb(102, 102, 102),
				Color.FromArgb(255, 204, 102),
				Color.FromArgb(102, 153, 204),
				Color.FromArgb(102, 51, 102),
				Color.FromArgb(153, 153, 204),
				Color.FromArgb(204, 204, 204),
				Color.FromArgb(102, 153, 153),
				Color.FromArgb(204, 204, 102),
				Color.FromArgb(204, 102, 0),
				Color.FromArgb(153, 153, 255),
				Color.FromArgb(0, 102, 204),
				Color.FromArgb(153, 204, 204),
				Color.FromArgb(153, 153, 153),
				Color.FromArgb(255, 204, 0),
				Color.FromArgb(0, 153, 153),
				Color.FromArgb(153, 204, 51),
				Color.FromArgb(255, 153, 0),
				Color.FromArgb(153, 153, 102),
				Color.FromArgb(102, 204, 204),
				Color.FromArgb(51, 153, 102),
				Color.FromArgb(204, 204, 51)
			};
		}
		return AppHelpers.defaultColors;
	}

	/// <summary>
	/// Cycles through the thirty default colours and keeps the next index in the registry under
	/// General\Next Color, so the sequence continues across runs. An out-of-range stored index
	/// restarts at 0, and any failure yields blue.
	/// </summary>
	public static Color NextPaletteColor()
	{
		Color result = Color.Blue;
		try
		{
			string key = "Next Color";
			int num = AppHelpers.ReadRegistryInt(null, "General", key, 0);
			if (num < 0 || num >= AppHelpers.DefaultColors().Length)
			{
				num = 0;
			}
			result = AppHelpers.DefaultColors()[num];
			num++;
			AppHelpers.WriteRegistryInt(null, "General", key, num);
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// Seventeen colours, each also present in DefaultColors and in the same relative order.
	/// </summary>
	public static Color[] AltColors()
	{
		if (AppHelpers.altColors == null)
		{
			AppHelpers.altColors = new Color[]
			{
				Color.FromArgb(51, 102, 204),
				Color.FromArgb(153, 153, 51),
				Color.FromArgb(102, 102, 153),
				Color.FromArgb(204, 153, 51),
				Color.FromArgb(0, 102, 102),
				Color.FromArgb(51, 153, 255),
				Color.FromArgb(153, 51, 0),
				Color.FromArgb(102, 102, 102),
				Color.FromArgb(102, 153, 204),
				Color.FromArgb(102, 51, 102),
				Color.FromArgb(153, 153, 204),
				Color.FromArgb(102, 153, 153),
				Color.FromArgb(204, 102, 0),
				Color.FromArgb(153, 153, 153),
				Color.FromArgb(0, 153, 153),
				Color.FromArgb(153, 153, 102),
				Color.FromArgb(51, 153, 102)
			};
		}
		return AppHelpers.altColors;
	}

	/// <summary>
	/// Round-robin over AltColors, with the index held in memory; after the seventeenth colour it
	/// wraps to 0.
	/// </summary>
	public static Color NextAltColor()
	{
		Color result = Color.Blue;
		try
		{
			if (AppHelpers.altColorIndex < 0 || AppHelpers.altColorIndex >= AppHelpers.AltColors().Length)
			{
				AppHelpers.altColorIndex = 0;
			}
			result = AppHelpers.AltColors()[AppHelpers.altColorIndex];
			AppHelpers.altColorIndex++;
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// The tick count of today's midnight is cast to int, keeping only its low 32 bits; the value
	/// changes from day to day but says nothing about the date's size.
	/// </summary>
	public static int GetTodayTicks()
	{
		return (int)new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day).Ticks;
	}

	/// <summary>
	/// A fixed seed gives the same colour each time; Next(255) yields 0–254 for each channel.
	/// </summary>
	public static Color RandomColorFromSeed(int seed)
	{
		Color result = Color.Blue;
		try
		{
			Random random = new Random(seed);
			int red = random.Next(255);
			int green = random.Next(255);
			int blue = random.Next(255);
			result = Color.FromArgb(red, green, blue);
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// Caps the channels at red below 200, green below 179 and blue below 169, so the colours avoid
	/// the brightest values.
	/// </summary>
	public static Color RandomDarkColorFromSeed(int seed)
	{
		Color result = Color.Black;
		try
		{
			Random random = new Random(seed);
			int red = random.Next(200);
			int green = random.Next(179);
			int blue = random.Next(169);
			result = Color.FromArgb(red, green, blue);
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// Two uppercase hex digits per channel, with no alpha: (10, 200, 255) becomes "#0AC8FF".
	/// </summary>
	public static string ColorToHex(Color color)
	{
		return "#" + AppHelpers.PadHexDigit(color.R.ToString("X")) + AppHelpers.PadHexDigit(color.G.ToString("X")) + AppHelpers.PadHexDigit(color.B.ToString("X"));
	}

	/// <summary>
	/// Prepends a zero to one-digit hex strings, so "A" becomes "0A".
	/// </summary>
	private static string PadHexDigit(string hex)
	{
		string result = hex;
		if (hex != null && hex.Length == 1)
		{
			result = "0" + hex;
		}
		return result;
	}

	/// <summary>
	/// Crops marginPercent off every side at the original size. For a 200×100 image at 10%, it
	/// makes a 160×80 bitmap of the source pixels starting at (20, 10). The caller owns the
	/// returned bitmap; the input is not disposed.
	/// </summary>
	public static Image ScaleImageToFit(Image image, int marginPercent)
	{
		int width = image.Width;
		int height = image.Height;
		int x = 0;
		int y = 0;
		int num = width * (100 - 2 * marginPercent) / 100;
		int num2 = height * (100 - 2 * marginPercent) / 100;
		float num3 = (float)num / (float)width;
		float num4 = (float)num2 / (float)height;
		// Both ratios equal 1 − 2 × margin / 100 apart from integer rounding, so the destination
		// rectangle is about the same size as the cropped region and no resizing is noticeable.
		float num5 = ((num4 < num3) ? num3 : num4);
		int width2 = (int)((float)width * num5);
		int height2 = (int)((float)height * num5);
		int num6 = marginPercent * height / 100;
		int x3 = marginPercent * width / 100;
		Bitmap bitmap = new Bitmap(num, num2, PixelFormat.Format24bppRgb);
		bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
		Graphics graphics = Graphics.FromImage(bitmap);
		graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
		graphics.DrawImage(image, new Rectangle(x, y, width2, height2), new Rectangle(x3, num6, num, num2), GraphicsUnit.Pixel);
		graphics.Dispose();
		return bitmap;
	}

	/// <summary>
	/// Centre-crops the image to the target's aspect ratio without resizing. A 400×300 image with a
	/// 100×100 target keeps the middle 300×300 (X offset 50). If the ratios are already equal, the
	/// same instance is returned rather than a copy.
	/// </summary>
	public static Image CropImageToAspect(Image image, Size targetSize)
	{
		int width = image.Width;
		int height = image.Height;
		double num = (double)width * 1.0 / (double)height;
		double num2 = (double)targetSize.Width * 1.0 / (double)targetSize.Height;
		if (num == num2)
		{
			return image;
		}
		Rectangle sourceRect = new Rectangle(0, 0, width, height);
		if (num < num2)
		{
			int num3 = sourceRect.Width * targetSize.Height / targetSize.Width;
			sourceRect.Y = (sourceRect.Height - num3) / 2;
			sourceRect.Height = num3;
		}
		else
		{
			int num4 = sourceRect.Height * targetSize.Width / targetSize.Height;
			sourceRect.X = (sourceRect.Width - num4) / 2;
			sourceRect.Width = num4;
		}
		Bitmap bitmap = new Bitmap(sourceRect.Width, sourceRect.Height, PixelFormat.Format24bppRgb);
		bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
		Graphics graphics = Graphics.FromImage(bitmap);
		graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
		graphics.DrawImage(image, new Rectangle(0, 0, sourceRect.Width, sourceRect.Height), sourceRect, GraphicsUnit.Pixel);
		graphics.Dispose();
		return bitmap;
	}

	/// <summary>
	/// Counts the zeros between the decimal point and the first significant digit of |value| below
	/// 1: 0.005 gives 2, 0.2 gives 0, and values of 1 or more give 0. Zero, NaN and infinity return
	/// 0; 0.1 returns 1 because the test uses ≤ 1.
	/// </summary>
	public static int GetOrderOfMagnitude(double value)
	{
		int num = 0;
		if (double.IsNaN(value) || double.IsInfinity(value))
		{
			return num;
		}
		value = Math.Abs(value);
		if (value == 0.0)
		{
			return num;
		}
		value *= 10.0;
		while (value <= 1.0)
		{
			num++;
			value *= 10.0;
		}
		return num;
	}

	public static void ShowWaitCursor()
	{
		AppHelpers.ShowWaitCursorOn(AppHelpers.Viewer);
	}

	/// <summary>
	/// Cursor.Current is always set; the viewer's own cursor is changed only from its UI thread.
	/// </summary>
	public static void ShowWaitCursorOn(TGIS_ViewerWnd viewer)
	{
		Cursor.Current = Cursors.WaitCursor;
		if (viewer != null && !((Control)viewer).InvokeRequired)
		{
			((Control)viewer).Cursor = Cursors.WaitCursor;
		}
	}

	public static void ResetCursor()
	{
		AppHelpers.ResetCursorOn(AppHelpers.Viewer);
	}

	/// <summary>
	/// Restores the cursor that matches the viewer's current mode, with select as the fallback; off
	/// the UI thread only Cursor.Current is reset.
	/// </summary>
	public static void ResetCursorOn(TGIS_ViewerWnd viewer)
	{
		Cursor.Current = Cursors.Default;
		if (viewer == null || ((Control)viewer).InvokeRequired)
		{
			return;
		}
		switch (viewer.Mode)
		{
		default:
			((Control)viewer).Cursor = viewer.CursorForSelect;
			break;
		case TGIS_ViewerMode.Zoom:
			((Control)viewer).Cursor = viewer.CursorForZoom;
			break;
		case TGIS_ViewerMode.Edit:
			((Control)viewer).Cursor = viewer.CursorForEdit;
			break;
		case TGIS_ViewerMode.ZoomEx:
			((Control)viewer).Cursor = viewer.CursorForZoomEx;
			break;
		case TGIS_ViewerMode.UserDefined:
			((Control)viewer).Cursor = viewer.CursorForUserDefined;
			break;
		}
	}

	/// <summary>
	/// Splits "d:m:s", "d:m" or a decimal degree value into whole parts. "12.5" gives 12°, 30' and
	/// 0"; "45:30:15" gives 45, 30 and 15. Colon-separated parts parse as Int16, so a part outside
	/// ±32767 fails.
	/// </summary>
	public static bool TryParseDms(string value, out int degrees, out int minutes, out int seconds)
	{
		seconds = 0;
		minutes = 0;
		degrees = 0;
		if (string.IsNullOrEmpty(value))
		{
			return false;
		}
		try
		{
			int num = value.IndexOf(":");
			if (num < 0)
			{
				float num2 = Convert.ToSingle(value);
				degrees = (int)num2;
				num2 -= (float)degrees;
				minutes = (int)(num2 * 60f);
				seconds = (int)(num2 * 60f * 60f - (float)(minutes * 60));
				return true;
			}
			degrees = Convert.ToInt16(value.Substring(0, num));
			value = value.Substring(num + 1);
			num = value.IndexOf(":");
			if (num < 0)
			{
				minutes = Convert.ToInt16(value);
				seconds = 0;
			}
			else
			{
				minutes = Convert.ToInt16(value.Substring(0, num));
				value = value.Substring(num + 1);
				seconds = Convert.ToInt16(value);
			}
			return true;
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// At most three decimals, trailing zeros dropped, with the current culture: 3.14159 gives
	/// "3.142" and 2.0 gives "2".
	/// </summary>
	public static string FormatRounded(double value)
	{
		return string.Format("{0:0.###}", value);
	}

	public static double RoundToDefaultPrecision(double value)
	{
		return AppHelpers.RoundToSignificantDigits(value, 3);
	}

	/// <summary>
	/// Rounds to a number of significant digits by scaling |value| into about [0.1, 1], rounding
	/// there, and scaling back. Example 1234.5 with 3 digits: four divisions give 0.12345 and a
	/// factor of 10000, rounding gives 0.123, and the result is 1230. 0 and 1 are returned
	/// unchanged.
	/// </summary>
	public static double RoundToSignificantDigits(double value, int digits)
	{
		double num = 1.0;
		if (value == 0.0)
		{
			return value;
		}
		if (value == 1.0)
		{
			return value;
		}
		// The sign as +1 or −1, reapplied after rounding.
		double num2 = Math.Abs(value) / value;
		int num3 = digits;
		// Caps either scaling loop at 50 steps for extreme magnitudes.
		int num5 = 50;
		double num6 = Math.Abs(value);
		int num7 = 0;
		if (num6 > 1.0)
		{
			while (num6 > 1.0)
			{
				num6 /= 10.0;
				num *= 10.0;
				num7++;
				if (num7 > num5)
				{
					break;
				}
			}
		}
		else if (num6 < 1.0)
		{
			// Values below 1 are scaled up past 1, then stepped back once. For 0.004567 this gives
			// 0.4567 with a factor of 0.01; num3 grows to 6, and the final rounding to 6 decimals
			// trims the noise from 0.457 × 0.01, giving 0.00457.
			while (num6 < 1.0)
			{
				num6 *= 10.0;
				num *= 0.1;
				num3++;
				num7++;
				if (num7 > num5)
				{
					break;
				}
			}
			num6 /= 10.0;
			num *= 10.0;
		}
		num6 = Math.Round(num6, digits);
		num6 = num6 * num * num2;
		// Math.Round accepts at most 15 decimals, so the final clean-up is skipped beyond that.
		if (num3 <= 15)
		{
			num6 = Math.Round(num6, num3);
		}
		return num6;
	}

	/// <summary>
	/// Fills localized template 8356 with the title, the project name, and a product string with
	/// the file version and today's date as MM/dd/yyyy; the project name comes from the open
	/// project when none is passed.
	/// </summary>
	public static string BuildCopyrightLine(string title, string projectName = null)
	{
		if (projectName == null && AppContext.MainForm?.Project != null)
		{
			projectName = AppContext.MainForm.Project.ProjectName;
		}
		return string.Format(Localizer2.GetLocalizedString("8356"), title, projectName, "PCSWMM 2024 Professional 2D" + AppConstants.WordSpacing() + FormWelcome.GetFileVersion() + AppConstants.WordSpacing() + DateTime.Now.ToString("MM/dd/yyyy"));
	}

	public static double DegreesToRadians(double degrees)
	{
		return degrees * (Math.PI / 180.0);
	}

	/// <summary>
	/// Only disposes menus that hold at least one command; empty menus are left alone.
	/// </summary>
	public static void DisposeContextMenu(NContextMenu contextMenu)
	{
		try
		{
			if (contextMenu != null && ((CollectionBase)contextMenu.Commands).Count > 0)
			{
				contextMenu.Dispose();
			}
		}
		catch (Exception value)
		{
			Console.Write(value);
		}
	}

	/// <summary>
	/// Chooses a zero-padded format wide enough for the count, with strict thresholds: 250 gives
	/// "{0:000}", while exactly 100 gives "{0:00}".
	/// </summary>
	public static string FormatZeroPadding(int count)
	{
		string result;
		if (count > 10000)
		{
			result = "{0:00000}";
		}
		else if (count > 1000)
		{
			result = "{0:0000}";
		}
		else if (count > 100)
		{
			result = "{0:000}";
		}
		else if (count > 10)
		{
			result = "{0:00}";
		}
		else
		{
			result = "{0}";
		}
		return result;
	}

	/// <summary>
	/// Reads a public, non-public, instance or static field declared on the given type; fields
	/// declared on a base type need that base type passed. A missing field returns null.
	/// </summary>
	public static object GetPrivateFieldValue(object target, string fieldName, Type type)
	{
		object result = null;
		try
		{
			FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if (field == (FieldInfo)null)
			{
				return null;
			}
			result = field.GetValue(target);
		}
		catch (Exception value)
		{
			Console.Write(value);
		}
		return result;
	}

	/// <summary>
	/// A missing field is silently ignored; errors are written to the console.
	/// </summary>
	public static void SetPrivateFieldValue(object target, string fieldName, Type type, object value)
	{
		try
		{
			FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if (field != (FieldInfo)null)
			{
				field.SetValue(target, value);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex);
		}
	}

	/// <summary>
	/// A null target returns null before any lookup, even for static properties.
	/// </summary>
	public static object GetPrivatePropertyValue(object target, string propertyName, Type type)
	{
		object result = null;
		if (target == null)
		{
			return null;
		}
		try
		{
			PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if (property != (PropertyInfo)null)
			{
				result = property.GetValue(target, null);
			}
		}
		catch (Exception value)
		{
			Console.Write(value);
		}
		return result;
	}

	public static void SetPrivatePropertyValue(object target, string propertyName, Type type, object value)
	{
		if (target == null)
		{
			return;
		}
		try
		{
			PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if (property != (PropertyInfo)null)
			{
				property.SetValue(target, value);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex);
		}
	}

	/// <summary>
	/// Finds the property grid's child control whose type is named DocComment, marks it as
	/// user-sized through its base type's userSized field, and sets its Lines property; only the
	/// first match is changed.
	/// </summary>
	public static void SetDocCommentLines(PropertyGrid propertyGrid, int lines)
	{
		try
		{
			foreach (Control item in (Control.ControlCollection)propertyGrid.GetType().GetProperty("Controls").GetValue(propertyGrid, null))
			{
				Type type = item.GetType();
				if (type.Name == "DocComment")
				{
					FieldInfo field = type.BaseType.GetField("userSized", BindingFlags.Instance | BindingFlags.NonPublic);
					field.SetValue(item, true);
					PropertyInfo property = type.GetProperty("Lines");
					property.SetValue(item, lines, null);
					break;
				}
			}
		}
		catch (Exception value)
		{
			Console.Write(value);
		}
	}

	/// <summary>
	/// Calls MoveSplitterTo on the grid's third child control by reflection; if that control lacks
	/// the method, nothing happens.
	/// </summary>
	public static void MovePropertyGridSplitter(PropertyGrid propertyGrid, int position)
	{
		try
		{
			Control control = propertyGrid.Controls[2];
			MethodInfo method = control.GetType().GetMethod("MoveSplitterTo", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (!(method == (MethodInfo)null))
			{
				method.Invoke(control, new object[1] { position });
			}
		}
		catch (Exception value)
		{
			Console.Write(value);
		}
	}

	/// <summary>
	/// Returns 0 when the third child control has no GetLabelWidth method or the call fails.
	/// </summary>
	public static int GetPropertyGridLabelWidth(PropertyGrid propertyGrid)
	{
		int result = 0;
		try
		{
			Control control = propertyGrid.Controls[2];
			MethodInfo method = control.GetType().GetMethod("GetLabelWidth", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (!(method == (MethodInfo)null))
			{
				result = Convert.ToInt32(method.Invoke(control, new object[0]));
			}
		}
		catch (Exception value)
		{
			Console.Write(value);
		}
		return result;
	}

	/// <summary>
	/// Moves the real mouse pointer to 8 pixels inside the command's bounds, then calls the
	/// toolbar's non-public OnMouseDown with a left-button event at that point.
	/// </summary>
	internal static void ClickToolbarCommand(NCommand command)
	{
		if (command?.TopLevelParent is NToolbar nToolbar)
		{
			Point point = new Point(command.VisualState.Bounds.Left + 8, command.VisualState.Bounds.Top + 8);
			Cursor.Position = ((Control)nToolbar).PointToScreen(point);
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 2, point.X, point.Y, 2);
			AppHelpers.InvokeNonPublicMethod(typeof(NToolbar), nToolbar, "OnMouseDown", new object[1] { e });
		}
	}

	/// <summary>
	/// Adds an '&amp;' access-key prefix to each child command whose first character has not been
	/// used yet. For "Open", "Options" and "Save", the result is "&amp;Open", "Options" and
	/// "&amp;Save".
	/// </summary>
	internal static void AddMnemonicUnderlines(NCommand command)
	{
		if (Localizer2.IsCjkLanguage())
		{
			return;
		}
		char c = '\0';
		Dictionary<char, int> dictionary = new Dictionary<char, int>();
		try
		{
			foreach (object item in command.Commands)
			{
				if (!(item is NCommand nCommand))
				{
					continue;
				}
				// An empty command text throws here, and the catch stops processing of the
				// remaining commands.
				c = nCommand.Properties.Text[0];
				if (!dictionary.ContainsKey(c))
				{
					dictionary[c] = 8;
					nCommand.Properties.Text = "&" + nCommand.Properties.Text;
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Resolves a method by name and, when arguments are given, by the runtime types of those
	/// arguments, then invokes it. Returns null when the method is not found or the call throws,
	/// after logging the type and method name.
	/// </summary>
	public static object InvokeNonPublicMethod(Type type, object target, string methodName, object[] arguments, bool includeStatic = false, Type[] argumentTypes = null)
	{
		object result = null;
		try
		{
			BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			if (includeStatic)
			{
				bindingFlags |= BindingFlags.Static;
			}
			MethodInfo method;
			if (arguments != null && arguments.Length != 0)
			{
				if (argumentTypes == null)
				{
					argumentTypes = new Type[arguments.Length];
					for (int i = 0; i < arguments.Length; i++)
					{
						if (arguments[i] == null)
						{
							// A null argument contributes typeof(Nullable) to the signature, which
							// matches no real parameter, so callers passing null should supply
							// argumentTypes.
							argumentTypes[i] = typeof(System.Nullable);
						}
						else
						{
							argumentTypes[i] = arguments[i].GetType();
						}
					}
				}
				method = type.GetMethod(methodName, bindingFlags, null, argumentTypes, null);
			}
			else
			{
				method = type.GetMethod(methodName, bindingFlags);
			}
			if (method != (MethodInfo)null)
			{
				result = method.Invoke(target, arguments);
			}
		}
		catch (Exception value)
		{
			Console.WriteLine();
			Console.WriteLine(type.Name + " " + methodName);
			Console.WriteLine(value);
		}
		return result;
	}

	/// <summary>
	/// Deletes the top-level files only; subfolders remain, and each file that cannot be deleted is
	/// logged and skipped.
	/// </summary>
	public static void ClearDirectory(string directory)
	{
		if (!Directory.Exists(directory))
		{
			return;
		}
		string[] files = Directory.GetFiles(directory, "*.*");
		for (int i = 0; i < files.Length; i++)
		{
			try
			{
				File.Delete(files[i]);
			}
			catch (Exception ex)
			{
				Console.Write(ex.Message);
			}
		}
	}

	/// <summary>
	/// Starts the path through the shell and waits up to 10 seconds for its input idle; the wait
	/// cursor is restored in finally on every path.
	/// </summary>
	public static bool OpenPath(string path)
	{
		try
		{
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}
			AppHelpers.ShowWaitCursor();
			Process process = Process.Start(path);
			if (process != null)
			{
				process.WaitForInputIdle(10000);
				process.Close();
			}
			return true;
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
			return false;
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	/// <summary>
	/// Starts the path on a new thread so the caller does not wait; failures are written to the
	/// console.
	/// </summary>
	public static void OpenFileInBackground(string path)
	{
		try
		{
			Thread thread = new Thread(AppHelpers.StartProcess);
			thread.Start(path);
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
	}

	private static void StartProcess(object path)
	{
		try
		{
			if (path != null)
			{
				string text = path.ToString();
				if (!string.IsNullOrEmpty(text))
				{
					Process.Start(text);
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
	}

	/// <summary>
	/// Runs a program with redirected output. Standard output lines are returned and also passed to
	/// lineAction; standard error lines are joined into errorText, which is passed to lineAction
	/// once at the end. The name "cmd" skips the file-existence check, and a missing file sets
	/// errorText and returns null.
	/// </summary>
	public static List<string> RunCommandCapture(string fileName, string arguments, out string errorText, Action<string> lineAction = null, bool waitForExit = true, Dictionary<string, string> environment = null)
	{
		errorText = null;
		if (string.IsNullOrEmpty(fileName))
		{
			return null;
		}
		if (fileName != "cmd" && !File.Exists(fileName))
		{
			errorText = Localizer2.GetLocalizedString("4775") + "\r\n\r\n" + fileName;
			return null;
		}
		List<string> list = new List<string>();
		List<string> list2 = new List<string>();
		Process process = AppHelpers.CreateCommandProcess(fileName, arguments, list, list2, lineAction, environment);
		process.Start();
		process.BeginErrorReadLine();
		process.BeginOutputReadLine();
		if (waitForExit)
		{
			// The parameterless WaitForExit also waits for the redirected streams to finish, so
			// both lists are complete afterwards; without it, the lists fill while the caller uses
			// them.
			process.WaitForExit();
		}
		if (list.Count > 0)
		{
			errorText = string.Join("\r\n", list);
			if (lineAction != null)
			{
				lineAction(errorText);
			}
		}
		return list2;
	}

	/// <summary>
	/// Starts the process and returns at once; output and error lines both go to lineAction, and
	/// exitAction runs from the Exited event, off the caller's thread.
	/// </summary>
	public static void RunCommandAsync(string fileName, string arguments, Action exitAction, out string errorText, Action<string> lineAction = null, Dictionary<string, string> environment = null)
	{
		errorText = null;
		if (string.IsNullOrEmpty(fileName))
		{
			return;
		}
		if (fileName != "cmd" && !File.Exists(fileName))
		{
			errorText = Localizer2.GetLocalizedString("4775") + "\r\n\r\n" + fileName;
			return;
		}
		Process process = AppHelpers.CreateCommandProcess(fileName, arguments, null, null, lineAction, environment);
		process.EnableRaisingEvents = true;
		process.Exited += delegate
		{
			exitAction?.Invoke();
		};
		process.Start();
		process.BeginErrorReadLine();
		process.BeginOutputReadLine();
	}

	/// <summary>
	/// Builds a hidden process with both streams redirected and the extra environment variables
	/// merged in. Empty lines are dropped; error lines go to errorLines when it is given, otherwise
	/// to lineAction.
	/// </summary>
	internal static Process CreateCommandProcess(string fileName, string arguments, List<string> errorLines, List<string> outputLines, Action<string> lineAction = null, Dictionary<string, string> environment = null)
	{
		ProcessStartInfo processStartInfo = new ProcessStartInfo
		{
			FileName = fileName,
			Arguments = arguments,
			UseShellExecute = false,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			CreateNoWindow = true
		};
		if (environment != null)
		{
			foreach (KeyValuePair<string, string> item in environment)
			{
				processStartInfo.EnvironmentVariables[item.Key] = item.Value;
			}
		}
		Process process = new Process
		{
			StartInfo = processStartInfo
		};
		process.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Data))
			{
				if (errorLines != null)
				{
					errorLines.Add(e.Data);
				}
				else
				{
					lineAction?.Invoke(e.Data);
				}
			}
		};
		process.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Data))
			{
				outputLines?.Add(e.Data);
				lineAction?.Invoke(e.Data);
			}
		};
		return process;
	}

	/// <summary>
	/// Like OpenPath, but passes arguments when they are non-empty.
	/// </summary>
	public static bool OpenPathWithArguments(string path, string arguments)
	{
		try
		{
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}
			AppHelpers.ShowWaitCursor();
			Process process = ((!string.IsNullOrEmpty(arguments)) ? Process.Start(path, arguments) : Process.Start(path));
			if (process != null)
			{
				process.WaitForInputIdle(10000);
				process.Close();
			}
			return true;
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
			return false;
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	/// <summary>
	/// Orders the corners so the rectangle has a non-negative width and height, whichever corner
	/// comes first.
	/// </summary>
	public static Rectangle RectangleFromCorners(Point first, Point second)
	{
		int x = first.X;
		int y = first.Y;
		int x2 = second.X;
		int y2 = second.Y;
		if (x > x2)
		{
			AppHelpers.SwapValues(ref x, ref x2);
		}
		if (y > y2)
		{
			AppHelpers.SwapValues(ref y, ref y2);
		}
		return new Rectangle(x, y, x2 - x, y2 - y);
	}

	/// <summary>
	/// Collects the id of every shape in the layer's whole extent. If that loop throws, the
	/// fallback walks Items, skipping deleted shapes, and appends to whatever the loop had already
	/// added.
	/// </summary>
	public static List<long> GetAllShapeIds(TGIS_LayerVector layer)
	{
		List<long> list = new List<long>();
		try
		{
			if (layer != null)
			{
				foreach (TGIS_Shape item in layer.Loop(TGIS_Utils.GisWholeWorld()))
				{
					if (item != null)
					{
						list.Add(item.Uid);
					}
				}
			}
		}
		catch (Exception ex)
		{
			try
			{
				TGIS_ShapeList items = layer?.Items;
				if (items != null)
				{
					for (int i = 0; i < items.Count; i++)
					{
						if (items[i] != null && !items[i].IsDeleted)
						{
							list.Add(items[i].Uid);
						}
					}
				}
			}
			catch
			{
			}
			Console.Write(ex.Message);
		}
		return list;
	}

	/// <summary>
	/// Maps each shape matched by the query of a hidden params section to that section's index. A
	/// shape matched by two hidden sections makes Add throw, and the catch returns the entries
	/// gathered so far.
	/// </summary>
	public static Dictionary<long, int> GetHiddenShapeLayerMap(TGIS_LayerVector layer)
	{
		Dictionary<long, int> dictionary = new Dictionary<long, int>();
		try
		{
			if (layer != null)
			{
				for (int i = 0; i < ((TGIS_Layer)layer).ParamsList.Count; i++)
				{
					if (!((TGIS_Layer)layer).ParamsList[i].Visible)
					{
						string query = ((TGIS_ParamsSectionVector)(object)((TGIS_Layer)layer).ParamsList[i]).Query;
						if (!string.IsNullOrEmpty(query))
						{
							foreach (TGIS_Shape item in layer.Loop(TGIS_Utils.GisWholeWorld(), query))
							{
								if (item != null)
								{
									dictionary.Add(item.Uid, i);
								}
							}
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
		return dictionary;
	}

	public static int CountSelectedShapes(TGIS_LayerVector layer)
	{
		try
		{
			TGIS_SelectedShapeList selectedList = layer?.SelectedList;
			if (selectedList != null)
			{
				return selectedList.Count;
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
		return 0;
	}

	/// <summary>
	/// Copies the selected ids in selection order; a null layer or an empty selection gives an
	/// empty list.
	/// </summary>
	public static List<long> GetSelectedShapeIds(TGIS_LayerVector layer)
	{
		List<long> list = new List<long>();
		try
		{
			TGIS_SelectedShapeList selectedList = layer?.SelectedList;
			if (selectedList != null && selectedList.Count > 0)
			{
				for (int i = 0; i < selectedList.Count; i++)
				{
					list.Add(selectedList[i]);
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
		return list;
	}

	public static bool HasSingleSelectedShape(TGIS_LayerVector layer)
	{
		TGIS_Shape shp;
		return AppHelpers.TryGetSingleSelectedShape(layer, out shp);
	}

	public static bool TryGetSelectedShapeFromLayer(TGIS_Layer layer, out TGIS_Shape shape)
	{
		shape = null;
		if (layer != null && layer is TGIS_LayerVector lyr)
		{
			return AppHelpers.TryGetSingleSelectedShape(lyr, out shape);
		}
		return false;
	}

	/// <summary>
	/// Succeeds only when exactly one shape is selected, and returns the editable version of that
	/// shape.
	/// </summary>
	public static bool TryGetSingleSelectedShape(TGIS_LayerVector layer, out TGIS_Shape shape)
	{
		shape = null;
		try
		{
			TGIS_SelectedShapeList selectedList = layer?.SelectedList;
			if (selectedList != null && selectedList.Count == 1)
			{
				shape = layer.GetShape(selectedList[0]);
				shape = shape?.MakeEditable();
				return shape != null;
			}
		}
		catch
		{
		}
		return false;
	}

	public static bool HasMultipleSelectedShapes(TGIS_LayerVector layer)
	{
		try
		{
			TGIS_SelectedShapeList selectedList = layer?.SelectedList;
			if (selectedList != null)
			{
				return selectedList.Count > 1;
			}
		}
		catch
		{
		}
		return false;
	}

	public static bool HasSelectedShapes(TGIS_LayerVector layer)
	{
		try
		{
			TGIS_SelectedShapeList selectedList = layer?.SelectedList;
			if (selectedList != null)
			{
				return selectedList.Count > 0;
			}
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// Returns the selected item's text only when exactly one item is selected; otherwise null.
	/// </summary>
	public static string GetSelectedItemText(NListBox listBox)
	{
		string result = null;
		if (((ListBox)listBox).SelectedItems.Count == 1)
		{
			result = listBox.Items[((ListControl)listBox).SelectedIndex].Text;
		}
		return result;
	}

	/// <summary>
	/// Selects the first item whose text matches exactly; otherwise selects fallbackIndex, clamped
	/// to the last item, which on an empty list becomes −1 and clears the selection.
	/// </summary>
	public static void SelectListBoxItem(NListBox listBox, string text, int fallbackIndex)
	{
		((ListBox)listBox).ClearSelected();
		for (int i = 0; i < listBox.Items.Count; i++)
		{
			if (text == listBox.Items[i].Text)
			{
				((ListControl)listBox).SelectedIndex = i;
				return;
			}
		}
		if (fallbackIndex >= listBox.Items.Count)
		{
			fallbackIndex = listBox.Items.Count - 1;
		}
		((ListControl)listBox).SelectedIndex = fallbackIndex;
	}

	/// <summary>
	/// Creates a command with the text doubling as its tooltip and registers it with the manager; a
	/// null shortcut leaves the default shortcut in place.
	/// </summary>
	public static NCommandContext CreateCommandContext(string text, int id, Image image, int rangeId, NShortcut shortcut, bool beginGroup, NCommandBarsManager manager)
	{
		NCommandContext nCommandContext = new NCommandContext
		{
			RangeID = rangeId
		};
		nCommandContext.Properties.ID = id;
		nCommandContext.Properties.ImageInfo.Image = image;
		nCommandContext.Properties.BeginGroup = beginGroup;
		nCommandContext.Properties.Text = text;
		nCommandContext.Properties.TooltipText = nCommandContext.Properties.Text;
		if (shortcut != null)
		{
			nCommandContext.Properties.Shortcut = shortcut;
		}
		manager.Contexts.Add(nCommandContext);
		return nCommandContext;
	}

	/// <summary>
	/// Stops every toolbar from floating, hiding, renaming, deleting and accepting drops, and
	/// removes their grippers and pendant commands.
	/// </summary>
	public static void LockToolbars(NCommandBarsManager manager)
	{
		if (manager != null)
		{
			for (int i = 0; i < manager.Toolbars.Count; i++)
			{
				manager.Toolbars[i].CanFloat = false;
				manager.Toolbars[i].HasPendantCommand = false;
				((NToolbar)manager.Toolbars[i]).HasGripper = false;
				manager.Toolbars[i].AllowHide = false;
				manager.Toolbars[i].AllowRename = false;
				manager.Toolbars[i].AllowDelete = false;
				((Control)manager.Toolbars[i]).AllowDrop = false;
			}
		}
	}

	public static bool IsDefaultColorScheme()
	{
		return AppHelpers.colorScheme == ColorScheme.Blue;
	}

	/// <summary>
	/// Only direct children are resized, not controls nested in panels. Each check or radio button
	/// becomes its text width plus max(20, checkBoxSize + 2) pixels wide.
	/// </summary>
	public static void ResizeCheckAndRadioButtons(Control parent)
	{
		int cy = Math.Max(AppHelpers.MinimumRowHeight, AppHelpers.checkBoxSize + 2);
		try
		{
			if (parent == null)
			{
				return;
			}
			for (int i = 0; i < parent.Controls.Count; i++)
			{
				if (parent.Controls[i] is NCheckBox bnd)
				{
					AppHelpers.ResizeCheckBoxToText(bnd);
					continue;
				}
				if (!(parent.Controls[i] is NRadioButton nRadioButton))
				{
					continue;
				}
				int num = TextRenderer.MeasureText(((Control)nRadioButton).Text, ((Control)nRadioButton).Font).Width + cy;
				((Control)nRadioButton).Width = num;
				nRadioButton.ButtonProperties.ImageSize = new Size(AppHelpers.checkBoxSize, AppHelpers.checkBoxSize);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
	}

	/// <summary>
	/// Width = measured text width + max(20, checkBoxSize + 2); at the default size 18 that adds 20
	/// pixels.
	/// </summary>
	public static void ResizeCheckBoxToText(NCheckBox checkBox)
	{
		int val = Math.Max(AppHelpers.MinimumRowHeight, AppHelpers.checkBoxSize + 2);
		int num = TextRenderer.MeasureText(((Control)checkBox).Text, ((Control)checkBox).Font).Width + val;
		((Control)checkBox).Width = num;
		checkBox.ButtonProperties.ImageSize = new Size(AppHelpers.checkBoxSize, AppHelpers.checkBoxSize);
	}

	/// <summary>
	/// Builds a case-insensitive map from local path to share name for the Win32_Share instances
	/// whose Type equals 0; the first share for a path wins.
	/// </summary>
	public static Dictionary<string, string> GetNetworkShareMap()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		int num = 0;
		try
		{
			using (ManagementClass managementClass = new ManagementClass("Win32_Share"))
			{
				ManagementObjectCollection instances = managementClass.GetInstances();
				foreach (ManagementObject item in instances)
				{
					if (Convert.ToInt64(item["Type"]) == (long)num)
					{
						string text = item["Path"].ToString();
						string text2 = item["Name"].ToString();
						if (!dictionary.ContainsKey(text))
						{
							dictionary.Add(text, text2);
						}
					}
				}
			}
			bool flag = false;
			OperatingSystem oSVersion = Environment.OSVersion;
			// For Windows major version 6, the share whose path is the system drive's Users folder
			// is removed, e.g. C:\Users when the system directory is on C:.
			if (oSVersion.Platform == PlatformID.Win32NT && oSVersion.Version.Major == 6 && oSVersion.Version.Minor >= 0)
			{
				flag = true;
			}
			if (flag)
			{
				string systemDirectory = Environment.SystemDirectory;
				systemDirectory = systemDirectory.Substring(0, 2) + "\\Users";
				if (dictionary.ContainsKey(systemDirectory))
				{
					dictionary.Remove(systemDirectory);
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
		return dictionary;
	}

	/// <summary>
	/// Maps a device id such as a drive letter to its provider name for the logical disks whose
	/// DriveType equals 4.
	/// </summary>
	public static Dictionary<string, string> GetNetworkDriveMap()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		int num = 4;
		try
		{
			using (ManagementClass managementClass = new ManagementClass("Win32_LogicalDisk"))
			{
				ManagementObjectCollection instances = managementClass.GetInstances();
				foreach (ManagementObject item in instances)
				{
					if (Convert.ToInt32(item["DriveType"]) == num)
					{
						string text = item["DeviceID"].ToString();
						string text2 = item["ProviderName"].ToString();
						if (!dictionary.ContainsKey(text))
						{
							dictionary.Add(text, text2);
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
		return dictionary;
	}

	/// <summary>
	/// Adds each fixed drive twice, without its trailing backslash, as "C:" and "c:", so the
	/// case-sensitive StartsWith in IsOnFixedDrive matches either case.
	/// </summary>
	public static List<string> GetFixedDrives()
	{
		List<string> list = new List<string>();
		try
		{
			DriveInfo[] drives = DriveInfo.GetDrives();
			foreach (DriveInfo driveInfo in drives)
			{
				if (driveInfo.DriveType == DriveType.Fixed)
				{
					string text = driveInfo.Name.Replace("\\", "");
					list.Add(text.ToUpper());
					list.Add(text.ToLower());
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
		return list;
	}

	public static bool IsOnFixedDrive(string path)
	{
		try
		{
			if (path != null)
			{
				List<string> list = AppHelpers.GetFixedDrives();
				for (int i = 0; i < list.Count; i++)
				{
					if (path.StartsWith(list[i]))
					{
						return true;
					}
				}
			}
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// A folder qualifies when it has no subfolders and both &lt;folder&gt;.inp and
	/// &lt;folder&gt;.chi exist beside it. A trailing " - SA" is removed first, so "D:\Models\Run1
	/// - SA" checks Run1.inp and Run1.chi.
	/// </summary>
	public static bool IsLeafProjectFolder(DirectoryInfo directory)
	{
		try
		{
			if (directory.GetDirectories().Length != 0)
			{
				return false;
			}
			string text = directory.FullName;
			if (text.EndsWith("\\"))
			{
				text = text.Substring(0, text.Length - 1);
			}
			if (text.EndsWith(" - SA"))
			{
				text = text.Substring(0, text.Length - 5);
			}
			string path = text + ".inp";
			string path2 = text + ".chi";
			if (File.Exists(path) && File.Exists(path2))
			{
				return true;
			}
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// Searches a box of ±0.01 map units around the point and returns the editable version of the
	/// first shape whose polygon form contains it. Non-polygon shapes are tested through AsPolygon.
	/// </summary>
	public static TGIS_Shape FindShapeAtPoint(TGIS_LayerVector layer, TGIS_Point point)
	{
		TGIS_Extent extent = new TGIS_Extent(point.X - 0.01, point.Y - 0.01, point.X + 0.01, point.Y + 0.01);
		try
		{
			for (TGIS_Shape tGIS_Shape = layer.FindFirst(extent); tGIS_Shape != null; tGIS_Shape = layer.FindNext())
			{
				tGIS_Shape = tGIS_Shape.MakeEditable();
				if (!(tGIS_Shape is TGIS_ShapePolygon polygon))
				{
					polygon = tGIS_Shape.AsPolygon();
				}
				if (TGIS_Utils.GisIsPointInsidePolygon(point, polygon))
				{
					return tGIS_Shape;
				}
			}
		}
		catch
		{
		}
		return null;
	}

	/// <summary>
	/// If the selected item's text differs from the typed text, selects the item whose text
	/// matches, or leaves things as they are when none does. With no valid selection, the text is
	/// cleared.
	/// </summary>
	public static void SyncComboBoxSelection(NComboBox comboBox)
	{
		if (comboBox == null)
		{
			return;
		}
		int selectedIndex = comboBox.SelectedIndex;
		if (selectedIndex >= 0 && selectedIndex < comboBox.Items.Count)
		{
			if (comboBox.Items[selectedIndex].Text == ((Control)comboBox).Text)
			{
				return;
			}
			for (selectedIndex = 0; selectedIndex < comboBox.Items.Count && !(comboBox.Items[selectedIndex].Text == ((Control)comboBox).Text); selectedIndex++)
			{
			}
			if (selectedIndex < comboBox.Items.Count)
			{
				comboBox.SelectedIndex = selectedIndex;
			}
			return;
		}
		((Control)comboBox).Text = null;
		if (!string.IsNullOrEmpty(((Control)comboBox).Text))
		{
			comboBox.SelectedItem = null;
		}
	}

	/// <summary>
	/// Grows the text one character at a time until its width plus the width of "..." would exceed
	/// maxWidth, then appends "...". Text narrower than maxWidth is returned unchanged.
	/// </summary>
	public static string TruncateWithEllipsis(string text, int maxWidth, System.Drawing.Font font)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		if (AppHelpers.MeasureTextWidth(text, font) < maxWidth)
		{
			return text;
		}
		char[] array = text.ToCharArray();
		string text2 = array[0].ToString();
		int num = AppHelpers.MeasureTextWidth("...", font);
		for (int i = 1; i < array.Length; i++)
		{
			string text3 = text2 + array[i];
			if (AppHelpers.MeasureTextWidth(text3, font) + num > maxWidth)
			{
				text2 += "...";
				break;
			}
			text2 = text3;
		}
		return text2;
	}

	/// <summary>
	/// Adds a trailing period when missing and shows the tooltip after 100 milliseconds.
	/// </summary>
	public static void SetButtonTooltip(NButton button, string tooltip)
	{
		if (button != null)
		{
			if (!tooltip.EndsWith("."))
			{
				tooltip += ".";
			}
			button.ButtonProperties.TooltipInfo.InitialDelay = 100;
			button.ButtonProperties.TooltipInfo.ContentText = tooltip;
		}
	}

	/// <summary>
	/// Strips any chain of " - Copy" or " - Copy (n)" endings from the file name, then returns
	/// "name - Copy.ext", or the first free "name - Copy (2).ext", "(3)" and so on. For example,
	/// "report - Copy (2).txt" leads to "report - Copy.txt" when that name is free.
	/// </summary>
	internal static string GetUniqueCopyPath(string path)
	{
		try
		{
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
			string directoryName = Path.GetDirectoryName(path);
			string text = Path.GetFileNameWithoutExtension(path);
			string extension = Path.GetExtension(path);
			string text2 = " - Copy";
			int num = text.LastIndexOf(text2);
			// num > 0 leaves a name that starts with " - Copy" alone.
			while (num > 0)
			{
				if (!AppHelpers.IsCopySuffix(text.Substring(num + text2.Length)))
				{
					break;
				}
				text = text.Substring(0, num).Trim();
				num = text.LastIndexOf(text2);
			}
			string text3 = Path.Combine(directoryName, text + text2 + extension);
			if (!File.Exists(text3))
			{
				return text3;
			}
			num = 1;
			while (File.Exists(text3))
			{
				num++;
				text3 = Path.Combine(directoryName, text + string.Format(" - Copy ({0})", num) + extension);
			}
			return text3;
		}
		catch
		{
			return path;
		}
	}

	/// <summary>
	/// True for an empty suffix or one made only of spaces and "(digits)" groups, e.g. " (12)"; any
	/// other character returns false.
	/// </summary>
	internal static bool IsCopySuffix(string suffix)
	{
		if (!string.IsNullOrEmpty(suffix))
		{
			for (int i = 0; i < suffix.Length; i++)
			{
				if (suffix[i] == ' ')
				{
					continue;
				}
				if (suffix[i] != '(')
				{
					return false;
				}
				i++;
				if (!char.IsDigit(suffix[i]))
				{
					return false;
				}
				while (true)
				{
					i++;
					if (!char.IsDigit(suffix[i]))
					{
						break;
					}
				}
				if (suffix[i] != ')')
				{
					return false;
				}
			}
		}
		return true;
	}

	public static Encoding DefaultEncoding()
	{
		return Encoding.Default;
	}

	/// <summary>
	/// Returns null without a message when the file is missing; read errors show the error dialog
	/// and also return null.
	/// </summary>
	public static string ReadTextFile(string path)
	{
		string result = null;
		try
		{
			if (File.Exists(path))
			{
				result = File.ReadAllText(path, Encoding.Default);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex);
		}
		return result;
	}

	public static string[] ReadTextLines(string path)
	{
		string[] result = null;
		try
		{
			if (File.Exists(path))
			{
				result = File.ReadAllLines(path, Encoding.Default);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex);
		}
		return result;
	}

	public static StreamWriter CreateStreamWriter(FileStream stream)
	{
		return new StreamWriter(stream, Encoding.Default);
	}

	public static StreamReader CreateStreamReader(Stream stream)
	{
		return new StreamReader(stream, Encoding.Default);
	}

	/// <summary>
	/// Reads the grid's CanUndo property by reflection; false when it cannot be read.
	/// </summary>
	public static bool CanUndoPropertyGrid(PropertyGrid propertyGrid)
	{
		try
		{
			PropertyInfo property = typeof(PropertyGrid).GetProperty("CanUndo", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (property != (PropertyInfo)null)
			{
				return (bool)property.GetValue(propertyGrid, null);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
		return false;
	}

	/// <summary>
	/// Euclidean distance between integer points: (0,0) to (3,4) is 5.
	/// </summary>
	public static double GetPointDistance(Point first, Point second)
	{
		int num = first.X - second.X;
		int num2 = first.Y - second.Y;
		return Math.Sqrt(num * num + num2 * num2);
	}

	public static float GetPointFDistance(PointF first, PointF second)
	{
		float num = first.X - second.X;
		float num2 = first.Y - second.Y;
		return (float)Math.Sqrt(num * num + num2 * num2);
	}

	/// <summary>
	/// Turns the form into a fixed, centred dialog with no icon, taskbar entry or minimize/maximize
	/// boxes, then lets the callback adjust it further.
	/// </summary>
	public static void ConfigureDialog(Form form, NButton acceptButton, NButton cancelButton, Action<Form> configure)
	{
		if (form != null)
		{
			form.AcceptButton = acceptButton;
			form.CancelButton = cancelButton;
			form.MaximizeBox = false;
			form.MinimizeBox = false;
			form.ShowIcon = false;
			form.Icon = null;
			form.ShowInTaskbar = false;
			form.StartPosition = FormStartPosition.CenterScreen;
			form.FormBorderStyle = FormBorderStyle.Fixed3D;
			configure?.Invoke(form);
		}
	}

	/// <summary>
	/// Prefers a field named "Name" and falls back to "ID"; false when the layer has neither.
	/// </summary>
	public static bool TryGetNameField(TGIS_LayerVector layer, out string fieldName)
	{
		string text = "ID";
		fieldName = null;
		if (layer != null)
		{
			if (layer.FindFieldInternal("Name") >= 0)
			{
				fieldName = "Name";
				return true;
			}
			if (layer.FindFieldInternal(text) >= 0)
			{
				fieldName = text;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Uses the shape's uid as text when no field name is given, otherwise that field's text.
	/// </summary>
	public static string GetShapeLabel(TGIS_Shape shape, string fieldName)
	{
		string result = null;
		if (shape != null)
		{
			result = (string.IsNullOrEmpty(fieldName) ? shape.Uid.ToString() : AppHelpers.GetShapeFieldString(shape, fieldName));
		}
		return result;
	}

	/// <summary>
	/// Uses the coordinate-system area first; a result of 0 or less falls back to the planar area
	/// and sets projected to false. Points and multipoints give 0 with projected left true.
	/// </summary>
	public static double GetShapeArea(TGIS_Shape shape, out bool projected)
	{
		projected = true;
		if (shape != null && shape.ShapeType != TGIS_ShapeType.Point && shape.ShapeType != TGIS_ShapeType.MultiPoint)
		{
			double num = shape.AreaCS();
			if (num <= 0.0)
			{
				projected = false;
				num = shape.Area();
			}
			return num;
		}
		return 0.0;
	}

	/// <summary>
	/// Same fallback as GetShapeArea with lengths; only multipoints give 0.
	/// </summary>
	public static double GetShapeLength(TGIS_Shape shape, out bool projected)
	{
		projected = true;
		if (shape != null && shape.ShapeType != TGIS_ShapeType.MultiPoint)
		{
			double num = shape.LengthCS();
			if (num <= 0.0)
			{
				projected = false;
				num = shape.Length();
			}
			return num;
		}
		return 0.0;
	}

	/// <summary>
	/// Converts a pixel margin, plus 3 extra pixels, into map units by moving the extent's centre
	/// on screen through the static Viewer, then grows the extent by that amount on each side.
	/// Returns the grown extent as a closed five-point ring, with the larger of the two margins in
	/// the out parameter.
	/// </summary>
	public static TGIS_ShapePolygon CreateSurroundingPolygon(TGIS_Extent extent, int pixelMargin, out double margin)
	{
		TGIS_Point tGIS_Point = TGIS_Utils.GisCenterPoint(extent);
		System.Drawing.Point point = AppHelpers.Viewer.MapToScreen(tGIS_Point);
		point.X += pixelMargin + 3;
		TGIS_Point tGIS_Point2 = AppHelpers.Viewer.ScreenToMap(point);
		double num = tGIS_Point2.X - tGIS_Point.X;
		point.Y -= pixelMargin + 3;
		tGIS_Point = AppHelpers.Viewer.ScreenToMap(point);
		double num2 = tGIS_Point.Y - tGIS_Point2.Y;
		extent.XMax += num;
		extent.XMin -= num;
		extent.YMin -= num2;
		extent.YMax += num2;
		TGIS_ShapePolygon tGIS_ShapePolygon = new TGIS_ShapePolygon();
		tGIS_ShapePolygon.AddPart();
		TGIS_Point tGIS_Point3 = new TGIS_Point(extent.XMin, extent.YMin);
		tGIS_ShapePolygon.AddPoint(tGIS_Point3);
		tGIS_ShapePolygon.AddPoint(new TGIS_Point(extent.XMin, extent.YMax));
		tGIS_ShapePolygon.AddPoint(new TGIS_Point(extent.XMax, extent.YMax));
		tGIS_ShapePolygon.AddPoint(new TGIS_Point(extent.XMax, extent.YMin));
		tGIS_ShapePolygon.AddPoint(tGIS_Point3);
		if (num2 > num)
		{
			margin = num2;
			return tGIS_ShapePolygon;
		}
		margin = num;
		return tGIS_ShapePolygon;
	}

	/// <summary>
	/// Intersects the two-point line with the polygon; only a result of exactly two points replaces
	/// start and end. A segment outside the polygon, or one cut into several pieces, leaves both
	/// unchanged and returns false.
	/// </summary>
	public static bool ClipSegmentToPolygon(ref TGIS_Point start, ref TGIS_Point end, TGIS_ShapePolygon polygon)
	{
		TGIS_Shape tGIS_Shape = new TGIS_ShapeArc();
		tGIS_Shape.AddPart();
		tGIS_Shape.AddPoint(start);
		tGIS_Shape.AddPoint(end);
		TGIS_Shape tGIS_Shape2 = tGIS_Shape.Intersection(polygon, true);
		if (tGIS_Shape2 != null && tGIS_Shape2.GetNumPoints() == 2)
		{
			start = tGIS_Shape2.GetPoint(0, 0);
			end = tGIS_Shape2.GetPoint(0, 1);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Creates a multipoint shape on the layer with a single point added under a Projection lock.
	/// </summary>
	public static TGIS_Shape CreatePointShape(TGIS_LayerVector layer, TGIS_Point point)
	{
		TGIS_Shape tGIS_Shape = layer.CreateShape(TGIS_ShapeType.MultiPoint, layer.SupportedDimensions);
		tGIS_Shape.Lock(TGIS_Lock.Projection);
		tGIS_Shape.AddPart();
		tGIS_Shape.AddPoint(point);
		tGIS_Shape.Unlock();
		return tGIS_Shape;
	}

	/// <summary>
	/// Tries CreateShape with the default type, then retries with the default dimension if that
	/// returns null; the editable shape is reset before the two points are added.
	/// </summary>
	public static TGIS_Shape CreateLineShape(TGIS_LayerVector layer, TGIS_Point start, TGIS_Point end)
	{
		TGIS_Shape tGIS_Shape = layer.CreateShape(layer.DefaultShapeType);
		if (tGIS_Shape == null)
		{
			tGIS_Shape = layer.CreateShape(layer.DefaultShapeType, layer.DefaultDimension);
		}
		tGIS_Shape = tGIS_Shape.MakeEditable();
		tGIS_Shape.Reset();
		tGIS_Shape.Lock(TGIS_Lock.Projection);
		tGIS_Shape.AddPart();
		tGIS_Shape.AddPoint(start);
		tGIS_Shape.AddPoint(end);
		tGIS_Shape.Unlock();
		return tGIS_Shape;
	}

	/// <summary>
	/// Same creation fallback as CreateLineShape, with the whole list added as one part.
	/// </summary>
	public static TGIS_Shape CreateShapeFromList(TGIS_LayerVector layer, List<TGIS_Point> points)
	{
		TGIS_Shape tGIS_Shape = layer.CreateShape(layer.DefaultShapeType);
		if (tGIS_Shape == null)
		{
			tGIS_Shape = layer.CreateShape(layer.DefaultShapeType, layer.DefaultDimension);
		}
		tGIS_Shape = tGIS_Shape.MakeEditable();
		tGIS_Shape.Reset();
		AppHelpers.AddPointsToShape(tGIS_Shape, points);
		return tGIS_Shape;
	}

	public static TGIS_Shape CreateShapeFromArray(TGIS_LayerVector layer, TGIS_Point[] points)
	{
		TGIS_Shape tGIS_Shape = layer.CreateShape(layer.DefaultShapeType);
		if (tGIS_Shape == null)
		{
			tGIS_Shape = layer.CreateShape(layer.DefaultShapeType, layer.DefaultDimension);
		}
		tGIS_Shape = tGIS_Shape.MakeEditable();
		tGIS_Shape.Reset();
		AppHelpers.AddPointsToShape(tGIS_Shape, points);
		return tGIS_Shape;
	}

	/// <summary>
	/// Replaces the shape's geometry with the given parts; a null shape is ignored.
	/// </summary>
	public static void SetShapeParts(TGIS_Shape shape, List<TGIS_Point>[] parts)
	{
		if (shape != null)
		{
			shape.Reset();
			ShapeExtensions.SetParts(shape, parts);
		}
	}

	/// <summary>
	/// A null array leaves the shape untouched rather than clearing it.
	/// </summary>
	public static void SetShapePoints(TGIS_Shape shape, TGIS_Point[] points)
	{
		if (points != null)
		{
			shape.Reset();
			AppHelpers.AddPointsToShape(shape, points);
		}
	}

	/// <summary>
	/// Appends the points as one new part under a Projection lock; it does not reset the shape
	/// first.
	/// </summary>
	public static void AddPointsToShape(TGIS_Shape shape, IList<TGIS_Point> points)
	{
		shape.Lock(TGIS_Lock.Projection);
		shape.AddPart();
		for (int i = 0; i < points.Count; i++)
		{
			shape.AddPoint(points[i]);
		}
		shape.Unlock();
	}

	public static void SetShapePoints3D(TGIS_Shape shape, TGIS_Point3D[] points)
	{
		if (points != null)
		{
			shape.Reset();
			AppHelpers.AddPoints3D(shape, points);
		}
	}

	public static void SetShapePoints3DList(TGIS_Shape shape, List<TGIS_Point3D> points)
	{
		if (points != null)
		{
			shape.Reset();
			AppHelpers.AddPoints3D(shape, points);
		}
	}

	public static void AddPoints3D(TGIS_Shape shape, IList<TGIS_Point3D> points)
	{
		shape.Lock(TGIS_Lock.Projection);
		shape.AddPart();
		for (int i = 0; i < points.Count; i++)
		{
			shape.AddPoint3D(points[i]);
		}
		shape.Unlock();
	}

	public static void SetShapeLine(TGIS_Shape shape, TGIS_Point start, TGIS_Point end)
	{
		shape.Reset();
		shape.Lock(TGIS_Lock.Projection);
		shape.AddPart();
		shape.AddPoint(start);
		shape.AddPoint(end);
		shape.Unlock();
	}

	public static void SetShapePoint(TGIS_Shape shape, TGIS_Point point)
	{
		shape.Reset();
		shape.Lock(TGIS_Lock.Projection);
		shape.AddPart();
		shape.AddPoint(point);
		shape.Unlock();
	}

	/// <summary>
	/// Reads GetNumPoints points from part 0 only, after making the shape editable.
	/// </summary>
	public static List<TGIS_Point> GetShapePoints(TGIS_Shape shape)
	{
		int numPoints = shape.GetNumPoints();
		List<TGIS_Point> list = new List<TGIS_Point>();
		shape.Lock(TGIS_Lock.Projection);
		shape = shape.MakeEditable();
		for (int i = 0; i < numPoints; i++)
		{
			list.Add(shape.GetPoint(0, i));
		}
		shape.Unlock();
		return list;
	}

	/// <summary>
	/// Like GetShapePoints, but uses an Extent lock and reads the shape directly without making it
	/// editable.
	/// </summary>
	public static List<TGIS_Point> GetShapePointList(TGIS_Shape shape)
	{
		int numPoints = shape.GetNumPoints();
		List<TGIS_Point> list = new List<TGIS_Point>();
		shape.Lock(TGIS_Lock.Extent);
		for (int i = 0; i < numPoints; i++)
		{
			list.Add(shape.GetPoint(0, i));
		}
		shape.Unlock();
		return list;
	}

	/// <summary>
	/// Rebuilds the shape as a single part under an Extent lock.
	/// </summary>
	public static void SetShapePointList(TGIS_Shape shape, List<TGIS_Point> points)
	{
		shape.Reset();
		shape.Lock(TGIS_Lock.Extent);
		shape.AddPart();
		for (int i = 0; i < points.Count; i++)
		{
			shape.AddPoint(points[i]);
		}
		shape.Unlock();
	}

	/// <summary>
	/// Returns one point list per part, in part order, read from the editable shape.
	/// </summary>
	public static List<TGIS_Point>[] GetShapeParts(TGIS_Shape shape)
	{
		int numParts = shape.GetNumParts();
		List<TGIS_Point>[] array = new List<TGIS_Point>[numParts];
		shape.Lock(TGIS_Lock.Projection);
		shape = shape.MakeEditable();
		for (int i = 0; i < numParts; i++)
		{
			int partSize = shape.GetPartSize(i);
			array[i] = new List<TGIS_Point>();
			for (int j = 0; j < partSize; j++)
			{
				array[i].Add(shape.GetPoint(i, j));
			}
		}
		shape.Unlock();
		return array;
	}

	/// <summary>
	/// Each pass replaces every interior point with the average of the midpoints of its two
	/// neighbouring segments, i.e. ¼ previous + ½ current + ¼ next; endpoints stay fixed. Points
	/// (0,0), (2,2), (4,0) give a new middle point (2,1). The result is always a new arc,
	/// simplified with tolerance.
	/// </summary>
	public static TGIS_Shape SmoothShape(TGIS_Shape shape, int iterations, double tolerance)
	{
		if (shape == null)
		{
			return shape;
		}
		List<TGIS_Point>[] array = AppHelpers.GetShapeParts(shape);
		for (int i = 0; i < iterations; i++)
		{
			for (int j = 0; j < array.Length; j++)
			{
				List<TGIS_Point> list = array[j];
				// Each pass reads from a snapshot, so updated points do not feed into their
				// neighbours within the same pass.
				TGIS_Point[] array2 = list.ToArray();
				for (int k = 2; k < list.Count; k++)
				{
					TGIS_Point tGIS_Point = array2[k - 2];
					TGIS_Point tGIS_Point2 = array2[k - 1];
					TGIS_Point tGIS_Point3 = new TGIS_Point((tGIS_Point.X + tGIS_Point2.X) / 2.0, (tGIS_Point.Y + tGIS_Point2.Y) / 2.0);
					tGIS_Point = array2[k - 1];
					tGIS_Point2 = array2[k];
					TGIS_Point tGIS_Point4 = new TGIS_Point((tGIS_Point.X + tGIS_Point2.X) / 2.0, (tGIS_Point.Y + tGIS_Point2.Y) / 2.0);
					list[k - 1] = new TGIS_Point((tGIS_Point3.X + tGIS_Point4.X) / 2.0, (tGIS_Point3.Y + tGIS_Point4.Y) / 2.0);
				}
			}
		}
		TGIS_Shape tGIS_Shape = new TGIS_ShapeArc();
		AppHelpers.SetShapeParts(tGIS_Shape, array);
		return tGIS_Shape.Simplify(tolerance);
	}

	/// <summary>
	/// Returns null for shapes with fewer than 3 points in total. Otherwise it simplifies,
	/// densifies every part at three times the simplify tolerance, smooths 5 times with the
	/// library's Smooth, and simplifies again with finalTolerance.
	/// </summary>
	public static TGIS_Shape SimplifyAndSmooth(TGIS_Shape shape, double simplifyTolerance, double finalTolerance)
	{
		int numParts = shape.GetNumParts();
		int num = 0;
		for (int i = 0; i < numParts; i++)
		{
			num += shape.GetPartSize(i);
		}
		if (num < 3)
		{
			return null;
		}
		TGIS_Shape tGIS_Shape = shape.Simplify(simplifyTolerance, true);
		List<TGIS_Point>[] array = AppHelpers.GetShapeParts(tGIS_Shape);
		numParts = 0;
		while (numParts < array.Length)
		{
			AppHelpers.DensifyPoints(array[numParts], simplifyTolerance * 3.0);
			numParts++;
		}
		AppHelpers.SetShapeParts(tGIS_Shape, array);
		tGIS_Shape = tGIS_Shape.Smooth(5, true);
		tGIS_Shape = tGIS_Shape.Simplify(finalTolerance, true);
		return tGIS_Shape;
	}

	/// <summary>
	/// Inserts points on segments longer than 1.5 × spacing. Segments shorter than 2.5 × spacing
	/// get one midpoint. Longer ones get half of the whole steps from the start, then the leftover
	/// gap, then whole steps to within half a step of the end. Example: length 11, spacing 2 puts
	/// points at 2, 4, 5, 7 and 9.
	/// </summary>
	private static void DensifyPoints(List<TGIS_Point> points, double spacing)
	{
		if (points == null || points.Count < 2)
		{
			return;
		}
		List<TGIS_Point> list = new List<TGIS_Point> { points[0] };
		for (int i = 1; i < points.Count; i++)
		{
			double num = TGIS_Utils.GisPoint2Point(points[i - 1], points[i]);
			if (num - spacing / 2.0 > spacing)
			{
				TGIS_Point tGIS_Point = points[i - 1];
				TGIS_Point tGIS_Point2 = points[i];
				double x;
				double num2;
				if (num < spacing * 2.5)
				{
					x = (tGIS_Point.X + tGIS_Point2.X) / 2.0;
					num2 = (tGIS_Point.Y + tGIS_Point2.Y) / 2.0;
					TGIS_Point item = new TGIS_Point(x, num2);
					list.Add(item);
				}
				else
				{
					int num3 = (int)(num / spacing);
					int num4 = num3 / 2;
					double num5 = 0.0;
					for (int j = 0; j < num4; j++)
					{
						num5 += spacing;
						x = tGIS_Point.X + (tGIS_Point2.X - tGIS_Point.X) * num5 / num;
						num2 = tGIS_Point.Y + (tGIS_Point2.Y - tGIS_Point.Y) * num5 / num;
						TGIS_Point item = new TGIS_Point(x, num2);
						list.Add(item);
					}
					double num6 = num - (double)num3 * spacing;
					// A leftover below half a step is widened by one step; with length 10 and
					// spacing 2 the leftover 0 becomes 2, giving points at 2, 4, 6 and 8.
					if (num6 < spacing / 2.0)
					{
						num6 += spacing;
					}
					num5 += num6;
					while (num - num5 > spacing / 2.0)
					{
						x = tGIS_Point.X + (tGIS_Point2.X - tGIS_Point.X) * num5 / num;
						num2 = tGIS_Point.Y + (tGIS_Point2.Y - tGIS_Point.Y) * num5 / num;
						TGIS_Point item = new TGIS_Point(x, num2);
						list.Add(item);
						num5 += spacing;
					}
				}
			}
			list.Add(points[i]);
		}
		// The caller's list is replaced only when something was inserted.
		if (list.Count > points.Count)
		{
			points.Clear();
			points.AddRange(list);
		}
	}

	/// <summary>
	/// Sets min and max on each axis from the two points, whatever their order.
	/// </summary>
	public static TGIS_Extent ExtentFromPoints(TGIS_Point first, TGIS_Point second)
	{
		TGIS_Extent result = default(TGIS_Extent);
		result.XMax = (result.XMin = first.X);
		result.YMax = (result.YMin = first.Y);
		if (second.X > first.X)
		{
			result.XMax = second.X;
		}
		else
		{
			result.XMin = second.X;
		}
		if (second.Y > first.Y)
		{
			result.YMax = second.Y;
		}
		else
		{
			result.YMin = second.Y;
		}
		return result;
	}

	public static string GetApplicationTitle()
	{
		return Localizer2.GetLocalizedString("8357") + Localizer2.GetLocalizedString("613");
	}

	/// <summary>
	/// Returns the largest right edge plus a 6-pixel gap; 0 for no controls.
	/// </summary>
	public static int GetMaxRightEdge(params Control[] controls)
	{
		int num = 0;
		for (int i = 0; i < controls.Length; i++)
		{
			if (controls[i].Bounds.Right + 6 > num)
			{
				num = controls[i].Bounds.Right + 6;
			}
		}
		return num;
	}

	/// <summary>
	/// Moves the control only when it would sit closer than 6 pixels to the anchor's right edge;
	/// the optional next control is then placed 6 pixels after it.
	/// </summary>
	public static void PlaceControlAfter(Control anchor, Control control, Control nextControl = null)
	{
		int num = anchor.Bounds.Right + 6;
		if (num > control.Location.X)
		{
			control.Location = new Point(num, control.Location.Y);
			if (nextControl != null)
			{
				num = num + control.Width + 6;
				nextControl.Location = new Point(num, nextControl.Location.Y);
			}
		}
	}

	/// <summary>
	/// With keepRightEdge, the width is adjusted so the right edge stays put: Right 200 moved to
	/// left 50 gives width 150.
	/// </summary>
	public static void AlignControlsLeft(Control[] controls, int left, bool keepRightEdge)
	{
		for (int i = 0; i < controls.Length; i++)
		{
			if (keepRightEdge)
			{
				controls[i].Width = controls[i].Bounds.Right - left;
			}
			controls[i].Location = new Point(left, controls[i].Location.Y);
		}
	}

	public static void AlignControlsRight(Control[] controls, int right)
	{
		for (int i = 0; i < controls.Length; i++)
		{
			controls[i].Location = new Point(right - controls[i].Width, controls[i].Location.Y);
		}
	}

	/// <summary>
	/// Widens the button to the text width plus 22 pixels, growing it leftward so its right edge
	/// does not move; it never shrinks.
	/// </summary>
	internal static void ExpandButtonWidth(NButton button)
	{
		int num = AppHelpers.MeasureTextWidth(((Control)button).Text, ((Control)button).Font) + 22;
		if (num > ((Control)button).Width)
		{
			((Control)button).Location = new Point(((Control)button).Bounds.Right - num, ((Control)button).Location.Y);
			((Control)button).Width = num;
		}
	}

	public static int GetControlTextWidth(Control control)
	{
		return AppHelpers.MeasureTextWidth(control.Text, control.Font) + LayoutHelpers.FormMargin + LayoutHelpers.ControlGap;
	}

	/// <summary>
	/// Empty text measures as 2 pixels instead of calling the renderer.
	/// </summary>
	public static int MeasureTextWidth(string text, System.Drawing.Font font)
	{
		if (string.IsNullOrEmpty(text))
		{
			return 2;
		}
		return TextRenderer.MeasureText(text, font).Width;
	}

	public static Graphics SharedGraphics()
	{
		if (AppHelpers.sharedGraphics == null)
		{
			AppHelpers.sharedGraphics = Graphics.FromImage(new Bitmap(8, 8));
		}
		return AppHelpers.sharedGraphics;
	}

	/// <summary>
	/// Created once with a tolerance of 1e-5 and shared by all callers.
	/// </summary>
	public static TGIS_Topology SharedTopology()
	{
		if (AppHelpers.sharedTopology == null)
		{
			AppHelpers.sharedTopology = new TGIS_Topology();
			AppHelpers.sharedTopology.Tolerance = 1E-05;
		}
		return AppHelpers.sharedTopology;
	}

	/// <summary>
	/// Weighted luminance 0.3 R + 0.59 G + 0.11 B, truncated, with alpha reset to opaque: (100,
	/// 200, 50) gives 153.
	/// </summary>
	public static Color ToGrayscaleColor(Color color)
	{
		int num = (int)((double)(int)color.R * 0.3 + (double)(int)color.G * 0.59 + (double)(int)color.B * 0.11);
		color = Color.FromArgb(num, num, num);
		return color;
	}

	/// <summary>
	/// Writes "$" followed by alpha, blue, green and red as two hex digits each.
	/// </summary>
	public static string ColorToAbgrString(Color color)
	{
		return $"${color.A:X2}{color.B:X2}{color.G:X2}{color.R:X2}";
	}

	/// <summary>
	/// Color.FromArgb takes alpha first, so the first pair of a nine-character "#AARRGGBB" string
	/// goes to alpha. A seven-character "#RRGGBB" keeps alpha at 255, and the five- and
	/// four-character forms double each digit, so "F" gives 255.
	/// </summary>
	public static Color ParseHexColor(string hex)
	{
		int red = 255;
		int green;
		int blue;
		int alpha;
		if (hex.Length > 7)
		{
			red = AppHelpers.HexDigitValue(hex[1]) * 16 + AppHelpers.HexDigitValue(hex[2]);
			green = AppHelpers.HexDigitValue(hex[3]) * 16 + AppHelpers.HexDigitValue(hex[4]);
			blue = AppHelpers.HexDigitValue(hex[5]) * 16 + AppHelpers.HexDigitValue(hex[6]);
			alpha = AppHelpers.HexDigitValue(hex[7]) * 16 + AppHelpers.HexDigitValue(hex[8]);
		}
		else if (hex.Length > 5)
		{
			green = AppHelpers.HexDigitValue(hex[1]) * 16 + AppHelpers.HexDigitValue(hex[2]);
			blue = AppHelpers.HexDigitValue(hex[3]) * 16 + AppHelpers.HexDigitValue(hex[4]);
			alpha = AppHelpers.HexDigitValue(hex[5]) * 16 + AppHelpers.HexDigitValue(hex[6]);
		}
		else if (hex.Length > 4)
		{
			red = AppHelpers.HexDigitValue(hex[1]);
			red += red * 16;
			green = AppHelpers.HexDigitValue(hex[2]);
			green += green * 16;
			blue = AppHelpers.HexDigitValue(hex[3]);
			blue += blue * 16;
			alpha = AppHelpers.HexDigitValue(hex[4]);
			alpha += alpha * 16;
		}
		else
		{
			green = AppHelpers.HexDigitValue(hex[1]);
			green += green * 16;
			blue = AppHelpers.HexDigitValue(hex[2]);
			blue += blue * 16;
			alpha = AppHelpers.HexDigitValue(hex[3]);
			alpha += alpha * 16;
		}
		return Color.FromArgb(red, green, blue, alpha);
	}

	/// <summary>
	/// Converts one hex digit in either case, throwing FormatException for anything else.
	/// </summary>
	private static int HexDigitValue(char digit)
	{
		if (digit >= '0' && digit <= '9')
		{
			return digit - 48;
		}
		if (digit >= 'a' && digit <= 'f')
		{
			return digit - 97 + 10;
		}
		if (digit >= 'A' && digit <= 'F')
		{
			return digit - 65 + 10;
		}
		throw new FormatException("Invalid hex char: " + digit);
	}

	/// <summary>
	/// The input must be a Bitmap, since it is cast directly. Each pixel gets the same luminance
	/// weights as ToGrayscaleColor with its alpha kept, except that visible pixels of luminance 0
	/// become gray.
	/// </summary>
	public static System.Drawing.Image ToGrayscaleBitmap(System.Drawing.Image image)
	{
		if (image == null)
		{
			return null;
		}
		Bitmap bitmap = (Bitmap)image;
		Bitmap bitmap2 = new Bitmap(bitmap.Width, bitmap.Height);
		for (int i = 0; i < bitmap.Width; i++)
		{
			for (int j = 0; j < bitmap.Height; j++)
			{
				Color pixel = bitmap.GetPixel(i, j);
				int num = (int)((double)(int)pixel.R * 0.3 + (double)(int)pixel.G * 0.59 + (double)(int)pixel.B * 0.11);
				Color color2;
				if (pixel.A > 0 && num == 0)
				{
					color2 = Color.Gray;
				}
				else
				{
					int alpha = pixel.A;
					color2 = Color.FromArgb(alpha, num, num, num);
				}
				bitmap2.SetPixel(i, j, color2);
			}
		}
		return bitmap2;
	}

	/// <summary>
	/// Only while scaling is on: a control taller than (int)(20 × scaleY + 1.5), which is 31 at
	/// scale 1.5, is shrunk to that height and moved down by half the difference to stay centred.
	/// Multiline text boxes keep their height, and combo list items are raised to at least that
	/// height.
	/// </summary>
	public static void ApplyScaledItemHeight(Control control)
	{
		try
		{
			if (AppHelpers.ScalingEnabled)
			{
				int num = (int)(20f * AppHelpers.scaleY + 1.5);
				if (control.Height > num)
				{
					bool flag = true;
					if (control is System.Windows.Forms.TextBox textBox && textBox.Multiline)
					{
						flag = false;
					}
					if (flag)
					{
						int num2 = (control.Height - num) / 2;
						control.Location = new Point(control.Location.X, control.Location.Y + num2);
						control.Height = num;
					}
				}
				NComboBox nComboBox = control as NComboBox;
				if (nComboBox != null && nComboBox.ListProperties != null && nComboBox.ListProperties.ItemHeight < num)
				{
					nComboBox.ListProperties.ItemHeight = num;
				}
			}
		}
		catch
		{
		}
	}

	public static void ShowErrorWithPrefix(string message)
	{
		FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4775") + "\r\n\r\n" + message, MessageBoxIcon.Hand);
	}

	/// <summary>
	/// Strips a trailing colon, lower-cases the label except for CJK languages, and inserts it into
	/// localized template 1719.
	/// </summary>
	public static string FormatTitle(string label)
	{
		string text = Localizer2.GetLocalizedString("1719");
		if (label != null)
		{
			label = AppHelpers.StripUnitSuffix(label);
			if (!Localizer2.IsCjkLanguage())
			{
				label = label.ToLower();
			}
		}
		return string.Format(text, label);
	}

	/// <summary>
	/// Same as FormatTitle, using localized template 4970.
	/// </summary>
	public static string FormatCaption(string label)
	{
		string text = Localizer2.GetLocalizedString("4970");
		if (label != null)
		{
			label = AppHelpers.StripUnitSuffix(label);
			if (!Localizer2.IsCjkLanguage())
			{
				label = label.ToLower();
			}
		}
		return string.Format(text, label);
	}

	/// <summary>
	/// Removes one trailing colon separator, checking the localized AppConstants.ColonSeparator
	/// before a plain ':'.
	/// </summary>
	public static string StripUnitSuffix(string label)
	{
		if (label != null)
		{
			if (label.EndsWith(AppConstants.ColonSeparator()))
			{
				label = label.Substring(0, label.Length - AppConstants.ColonSeparator().Length);
			}
			else if (label.EndsWith(":"))
			{
				label = label.Substring(0, label.Length - 1);
			}
		}
		return label;
	}

	/// <summary>
	/// Trims, then removes one leading and one trailing straight, curly or single quote
	/// independently, so mismatched pairs are stripped too.
	/// </summary>
	public static string StripQuotes(string value)
	{
		if (value != null)
		{
			value = value.Trim();
			if (value.StartsWith("\"") || value.StartsWith("“") || value.StartsWith("'"))
			{
				value = value.Substring(1);
			}
			if (value.EndsWith("\"") || value.EndsWith("”") || value.EndsWith("'"))
			{
				value = value.Substring(0, value.Length - 1);
			}
		}
		return value;
	}

	/// <summary>
	/// True only for multipoint XYZ or LAS layers.
	/// </summary>
	public static bool IsPointCloudLayer(TGIS_LayerVector layer)
	{
		if (layer != null && layer.DefaultShapeType == TGIS_ShapeType.MultiPoint && (layer is TGIS_LayerXYZ || layer is TGIS_LayerLAS))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sign of the 2D cross product: (0,0), (1,0), (0,1) gives 1, so true; collinear points give
	/// false.
	/// </summary>
	public static bool IsCounterClockwise(TGIS_Point first, TGIS_Point second, TGIS_Point third)
	{
		return (second.X - first.X) * (third.Y - first.Y) - (second.Y - first.Y) * (third.X - first.X) > 0.0;
	}

	/// <summary>
	/// Clipboard access errors are reported as no text.
	/// </summary>
	internal static bool ClipboardHasText()
	{
		try
		{
			return Clipboard.ContainsText();
		}
		catch
		{
			return false;
		}
	}

	public static void ClearReadOnly(string path)
	{
		try
		{
			if (File.Exists(path))
			{
				FileInfo fileInfo = new FileInfo(path);
				if (fileInfo.IsReadOnly)
				{
					fileInfo.IsReadOnly = false;
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Lists the readable or writable vector formats and renames the shapefile entry's description.
	/// </summary>
	public static string GetShapefileFilter(bool readOnly)
	{
		string text = TGIS_Utils.GisSupportedFiles(TGIS_FileType.Vector, readOnly);
		if (text.Contains("ArcView Shape Files"))
		{
			text = text.Replace("ArcView Shape Files", "Shapefiles");
		}
		return text;
	}

	/// <summary>
	/// Lists the formats of the LayerProject file type.
	/// </summary>
	public static string GetRasterFilter()
	{
		return TGIS_Utils.GisSupportedFiles(TGIS_FileType.LayerProject, false);
	}

	public static string GetVectorFilter()
	{
		return TGIS_Utils.GisSupportedFiles(TGIS_FileType.Writable, false);
	}

	/// <summary>
	/// Removes the catch-all "*.*" entry that appears before the layer and project extensions, and
	/// renames the shapefile description.
	/// </summary>
	public static string GetLayerFilter()
	{
		string text = TGIS_Utils.GisSupportedFiles(TGIS_FileType.Any, false);
		if (text.Contains(";*.*;*.ttkls"))
		{
			text = text.Replace(";*.*;*.ttkls", ";*.ttkls");
		}
		if (text.Contains(";*.*;*.ttkps"))
		{
			text = text.Replace(";*.*;*.ttkps", ";*.ttkps");
		}
		if (text.Contains("ArcView Shape Files"))
		{
			text = text.Replace("ArcView Shape Files", "Shapefiles");
		}
		return text;
	}

	/// <summary>
	/// Defaults to the green check image and wraps the heading and message in simple line-break
	/// markup before showing the popup.
	/// </summary>
	internal static void ShowSuccessDialog(string title, string heading, string message, System.Drawing.Image image = null)
	{
		if (image == null)
		{
			image = Resources.greenCheckMark48;
		}
		message = string.Format("<br>{0}</br><br/><br>{1}</br>", heading, message);
		NotifyPopup popup = new NotifyPopup();
		popup.ShowNotification(title, message, AppContext.MainForm.Font, image);
		popup.Show();
	}

	/// <summary>
	/// The /select switch opens Explorer with the given file highlighted.
	/// </summary>
	internal static void OpenInExplorer(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			return;
		}
		try
		{
			string arguments = "/e, /select, \"" + path + "\"";
			AppHelpers.OpenPathWithArguments("Explorer", arguments);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex);
		}
	}

	/// <summary>
	/// Disables cross-thread checks only for the duration of the call and restores the previous
	/// setting in finally; a minimized form is restored first.
	/// </summary>
	internal static void BringFormToFront(Form form)
	{
		bool checkForIllegalCrossThreadCalls = Control.CheckForIllegalCrossThreadCalls;
		try
		{
			Control.CheckForIllegalCrossThreadCalls = false;
			if (form.WindowState == FormWindowState.Minimized)
			{
				form.WindowState = FormWindowState.Normal;
			}
			NativeMethods.SetForegroundWindow(form.Handle);
		}
		catch
		{
		}
		finally
		{
			Control.CheckForIllegalCrossThreadCalls = checkForIllegalCrossThreadCalls;
		}
	}

	/// <summary>
	/// Angle counter-clockwise from the +X axis in [0, 360): (0,1) gives 90, (−1,−1) gives 225, and
	/// identical points give 0.
	/// </summary>
	internal static double GetBearingDegrees(TGIS_Point from, TGIS_Point to)
	{
		double num = to.X - from.X;
		double num2 = to.Y - from.Y;
		if (num == 0.0)
		{
			if (num2 > 0.0)
			{
				return 90.0;
			}
			if (num2 < 0.0)
			{
				return 270.0;
			}
			return 0.0;
		}
		if (num2 == 0.0)
		{
			if (num > 0.0)
			{
				return 0.0;
			}
			return 180.0;
		}
		double num3 = Math.Atan2(to.Y - from.Y, to.X - from.X) * 180.0 / Math.PI;
		if (num3 < 0.0)
		{
			num3 += 360.0;
		}
		return num3;
	}
}
