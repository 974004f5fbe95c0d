// Stand-in for the ScintillaNET styles, margins, markers and indicators: each keeps what is set
// (the text box draws the text in one font and colour). Only what the program calls.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace ScintillaNET
{
	public class Style
	{
		public const int Default = 32;
		public const int LineNumber = 33;
		public const int BraceLight = 34;
		public const int BraceBad = 35;
		public const int CallTip = 38;

		public static class Python
		{
			public const int Default = 0;
			public const int CommentLine = 1;
			public const int Number = 2;
			public const int String = 3;
			public const int Character = 4;
			public const int Word = 5;
			public const int Triple = 6;
			public const int TripleDouble = 7;
			public const int ClassName = 8;
			public const int DefName = 9;
			public const int Operator = 10;
			public const int Identifier = 11;
			public const int CommentBlock = 12;
			public const int StringEol = 13;
			public const int Word2 = 14;
			public const int Decorator = 15;
		}

		internal Style(int index)
		{
			Index = index;
			Reset();
		}

		private string font;
		private int size;

		public int Index { get; }

		public string Font
		{
			get { return font; }
			set
			{
				font = value;
				FontChanged?.Invoke();
			}
		}

		public int Size
		{
			get { return size; }
			set
			{
				size = value;
				FontChanged?.Invoke();
			}
		}

		/// <summary>Lets the editor show its text in the font of style 0, which unstyled text has.</summary>
		internal System.Action FontChanged;

		public Color ForeColor { get; set; }

		public Color BackColor { get; set; }

		public bool Bold { get; set; }

		public bool Italic { get; set; }

		public bool Underline { get; set; }

		public bool FillLine { get; set; }

		public StyleCase Case { get; set; }

		/// <summary>Scintilla's defaults.</summary>
		internal void Reset()
		{
			Font = "Verdana";
			Size = 8;
			ForeColor = Color.Black;
			BackColor = Color.White;
			Bold = false;
			Italic = false;
			Underline = false;
			FillLine = false;
			Case = StyleCase.Mixed;
		}

		internal void CopyFrom(Style other)
		{
			Font = other.Font;
			Size = other.Size;
			ForeColor = other.ForeColor;
			BackColor = other.BackColor;
			Bold = other.Bold;
			Italic = other.Italic;
			Underline = other.Underline;
			FillLine = other.FillLine;
			Case = other.Case;
		}
	}

	public class StyleCollection
	{
		private readonly Style[] styles = new Style[256];

		internal StyleCollection()
		{
			for (int i = 0; i < styles.Length; i++)
			{
				styles[i] = new Style(i);
			}
		}

		public int Count => styles.Length;

		/// <summary>
		/// An index outside 0 to 255 throws IndexOutOfRangeException here, unlike ScintillaNET,
		/// which clamps the index into range.
		/// </summary>
		public Style this[int index] => styles[index];
	}

	public class Margin
	{
		internal Margin(int index)
		{
			Index = index;
		}

		public int Index { get; }

		public MarginType Type { get; set; }

		public int Width { get; set; }

		public uint Mask { get; set; }

		public bool Sensitive { get; set; }

		public Color BackColor { get; set; } = Color.Black;
	}

	public class MarginCollection : IEnumerable<Margin>
	{
		private readonly Margin[] margins = new Margin[5];

		internal MarginCollection()
		{
			for (int i = 0; i < margins.Length; i++)
			{
				margins[i] = new Margin(i);
			}
			// Scintilla's defaults: line numbers in margin 0 (hidden), symbols in margin 1.
			margins[0].Type = MarginType.Number;
			margins[1].Width = 16;
			margins[1].Mask = ~Marker.MaskFolders;
		}

		public int Count => margins.Length;

		/// <summary>
		/// An index outside 0 to 4 throws here, unlike ScintillaNET, which clamps it into range.
		/// </summary>
		public Margin this[int index] => margins[index];

		public IEnumerator<Margin> GetEnumerator()
		{
			return ((IEnumerable<Margin>)margins).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class Marker
	{
		public const int FolderEnd = 25;
		public const int FolderOpenMid = 26;
		public const int FolderMidTail = 27;
		public const int FolderTail = 28;
		public const int FolderSub = 29;
		public const int Folder = 30;
		public const int FolderOpen = 31;
		public const uint MaskFolders = 0xFE000000;

		internal Marker(int index)
		{
			Index = index;
		}

		public int Index { get; }

		public MarkerSymbol Symbol { get; set; }

		internal Color ForeColor { get; private set; } = Color.Black;

		internal Color BackColor { get; private set; } = Color.White;

		internal Bitmap Image { get; private set; }

		public void SetForeColor(Color color)
		{
			ForeColor = color;
		}

		public void SetBackColor(Color color)
		{
			BackColor = color;
		}

		public void DefineRgbaImage(Bitmap image)
		{
			Image = image;
			Symbol = MarkerSymbol.RgbaImage;
		}
	}

	public class MarkerCollection
	{
		private readonly Marker[] markers = new Marker[32];

		internal MarkerCollection()
		{
			for (int i = 0; i < markers.Length; i++)
			{
				markers[i] = new Marker(i);
			}
		}

		public int Count => markers.Length;

		/// <summary>
		/// An index outside 0 to 31 throws here, unlike ScintillaNET, which clamps it into range.
		/// </summary>
		public Marker this[int index] => markers[index];
	}

	public class Indicator
	{
		internal Indicator(int index)
		{
			Index = index;
		}

		public int Index { get; }

		public IndicatorStyle Style { get; set; }

		public bool Under { get; set; }

		public Color ForeColor { get; set; } = Color.Green;

		public int Alpha { get; set; } = 30;

		public int OutlineAlpha { get; set; } = 50;
	}

	public class IndicatorCollection
	{
		private readonly Indicator[] indicators = new Indicator[32];

		internal IndicatorCollection()
		{
			for (int i = 0; i < indicators.Length; i++)
			{
				indicators[i] = new Indicator(i);
			}
		}

		public int Count => indicators.Length;

		/// <summary>
		/// An index outside 0 to 31 throws here, unlike ScintillaNET, which clamps it into range.
		/// </summary>
		public Indicator this[int index] => indicators[index];
	}
}
