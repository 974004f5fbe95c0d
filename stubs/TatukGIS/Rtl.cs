// Stand-in for the TatukGIS engine's runtime library (TatukGIS.RTL, TatukGIS.RTL.XML and the
// RemObjects.Elements.System set type it ships with) and the other TatukGIS namespaces the
// program names: lists, string lists, XML nodes and the global helper functions. Only what the
// program calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace TatukGIS.RTL
{
	public class TList<T> : List<T>
	{
		public TList()
		{
		}

		/// <summary>
		/// ownsObjects is ignored in this stub, so the list never disposes the items it holds when
		/// they are removed or the list is cleared, unlike an owning list of the runtime library.
		/// </summary>
		public TList(bool ownsObjects)
		{
		}

		public T get_Items(int index)
		{
			return this[index];
		}

		public void set_Items(int index, T value)
		{
			this[index] = value;
		}

		public void Delete(int index)
		{
			RemoveAt(index);
		}
	}

	public class TObjectList<T> : TList<T>
	{
		public TObjectList()
		{
		}

		public TObjectList(bool ownsObjects) : base(ownsObjects)
		{
		}
	}

	/// <summary>A list of strings; "name=value" lines can be read and written by name.</summary>
	public class TStrings : List<string>
	{
		public string get_Strings(int index)
		{
			return this[index];
		}

		public void Delete(int index)
		{
			RemoveAt(index);
		}

		public string Text
		{
			get
			{
				StringBuilder text = new StringBuilder();
				foreach (string line in this)
				{
					text.Append(line).Append("\r\n");
				}
				return text.ToString();
			}
			set
			{
				Clear();
				if (!string.IsNullOrEmpty(value))
				{
					AddRange(value.Replace("\r\n", "\n").TrimEnd('\n').Split('\n'));
				}
			}
		}

		private int IndexOfName(string name)
		{
			for (int i = 0; i < Count; i++)
			{
				int eq = this[i].IndexOf('=');
				if (eq >= 0 && string.Equals(this[i].Substring(0, eq), name, StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}
			}
			return -1;
		}

		public string get_Values(string name)
		{
			int index = IndexOfName(name);
			return index < 0 ? string.Empty : this[index].Substring(this[index].IndexOf('=') + 1);
		}

		public void set_Values(string name, string value)
		{
			int index = IndexOfName(name);
			if (string.IsNullOrEmpty(value))
			{
				if (index >= 0)
				{
					RemoveAt(index);
				}
			}
			else if (index >= 0)
			{
				this[index] = name + "=" + value;
			}
			else
			{
				Add(name + "=" + value);
			}
		}

		public void SaveToFile(string path)
		{
			File.WriteAllText(path, Text);
		}

		public void SaveToFile(string path, Encoding encoding)
		{
			File.WriteAllText(path, Text, encoding);
		}

		public void LoadFromFile(string path)
		{
			Text = File.ReadAllText(path);
		}
	}

	public class TStringList : TStrings
	{
	}

	/// <summary>Functions of the runtime library outside its classes.</summary>
	public static class __Global
	{
		private static readonly System.Drawing.Text.PrivateFontCollection fonts = new System.Drawing.Text.PrivateFontCollection();

		public static System.Drawing.Text.FontCollection FontCollection => fonts;

		public static bool CharInSet(char c, RemObjects.Elements.System.Set<char> set)
		{
			return set.Contains(c);
		}

		public static int CompareText(string a, string b)
		{
			return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Part of a string from a 1-based position.</summary>
		public static string Copy(string text, int index, int count)
		{
			if (text == null)
			{
				return string.Empty;
			}
			int start = Math.Max(index - 1, 0);
			if (start >= text.Length || count <= 0)
			{
				return string.Empty;
			}
			return text.Substring(start, Math.Min(count, text.Length - start));
		}

		public static string DotFloatToStr(double value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		public static double DotStrToFloat(string text)
		{
			return double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		public static string FloatToStr(double value)
		{
			return value.ToString(CultureInfo.CurrentCulture);
		}

		/// <summary>Formats with %s, %d, %f (and %.Nf) markers.</summary>
		public static string Format(string format, object[] args)
		{
			StringBuilder text = new StringBuilder();
			int next = 0;
			for (int i = 0; i < (format ?? string.Empty).Length; i++)
			{
				char c = format[i];
				if (c != '%' || i + 1 >= format.Length)
				{
					text.Append(c);
					continue;
				}
				if (format[i + 1] == '%')
				{
					text.Append('%');
					i++;
					continue;
				}
				int j = i + 1;
				// Width and alignment digits are skipped rather than applied, so %5d gives no
				// padding here, unlike the runtime library's Format; an argument that runs out
				// prints as empty text instead of raising an error.
				while (j < format.Length && (char.IsDigit(format[j]) || format[j] == '.' || format[j] == '-'))
				{
					j++;
				}
				if (j >= format.Length)
				{
					text.Append(format.Substring(i));
					break;
				}
				string spec = format.Substring(i + 1, j - i - 1);
				object arg = args != null && next < args.Length ? args[next++] : null;
				switch (char.ToLowerInvariant(format[j]))
				{
					case 'f':
						int dot = spec.IndexOf('.');
						int decimals = dot >= 0 && int.TryParse(spec.Substring(dot + 1), out decimals) ? decimals : 2;
						text.Append(Convert.ToDouble(arg, CultureInfo.InvariantCulture).ToString("F" + decimals, CultureInfo.InvariantCulture));
						break;
					default:
						text.Append(Convert.ToString(arg, CultureInfo.InvariantCulture));
						break;
				}
				i = j;
			}
			return text.ToString();
		}

		public static string Format(string format, string a, string b, string c, string d)
		{
			return Format(format, new object[] { a, b, c, d });
		}

		public static void FreeObjectNotNil(object value)
		{
			(value as IDisposable)?.Dispose();
		}

		public static bool IsStringEmpty(string text)
		{
			return string.IsNullOrEmpty(text);
		}

		public static double Log10(double value)
		{
			return Math.Log10(value);
		}

		public static char LowCase(char c)
		{
			return char.ToLowerInvariant(c);
		}

		public static char UpCase(char c)
		{
			return char.ToUpperInvariant(c);
		}

		public static string UpperCase(string text)
		{
			return text?.ToUpperInvariant();
		}

		public static int Max(int a, int b)
		{
			return Math.Max(a, b);
		}

		public static long Max(long a, long b)
		{
			return Math.Max(a, b);
		}

		public static double Max(double a, double b)
		{
			return Math.Max(a, b);
		}

		public static int MulDiv(int number, int numerator, int denominator)
		{
			return denominator == 0 ? -1 : (int)Math.Round((long)number * numerator / (double)denominator);
		}

		public static System.Drawing.Point Point(int x, int y)
		{
			return new System.Drawing.Point(x, y);
		}

		/// <summary>1-based position of a substring, 0 when absent.</summary>
		public static int Pos(string sub, string text)
		{
			return (text ?? string.Empty).IndexOf(sub ?? string.Empty, StringComparison.Ordinal) + 1;
		}

		/// <summary>A rectangle from its left, top, right and bottom.</summary>
		public static System.Drawing.Rectangle Rect(int left, int top, int right, int bottom)
		{
			return System.Drawing.Rectangle.FromLTRB(left, top, right, bottom);
		}

		public static System.Drawing.RectangleF RectF(float left, float top, float right, float bottom)
		{
			return System.Drawing.RectangleF.FromLTRB(left, top, right, bottom);
		}

		public static long RoundS(double value)
		{
			return (long)Math.Round(value, MidpointRounding.AwayFromZero);
		}

		public static long TruncS(double value)
		{
			return (long)Math.Truncate(value);
		}

		public static bool SameValue(double a, double b, double epsilon)
		{
			return Math.Abs(a - b) <= epsilon;
		}

		public static void SetLengthStr(ref string text, int length)
		{
			text = text ?? string.Empty;
			text = length <= text.Length ? text.Substring(0, Math.Max(length, 0)) : text.PadRight(length, '\0');
		}

		public static int StrToInt(string text)
		{
			string t = (text ?? string.Empty).Trim();
			if (t.StartsWith("$", StringComparison.Ordinal))
			{
				return int.Parse(t.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			}
			if (t.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
			{
				return int.Parse(t.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			}
			return int.Parse(t, NumberStyles.Integer, CultureInfo.InvariantCulture);
		}

		public static string Trim(string text)
		{
			return text?.Trim();
		}

		public static object Unassigned()
		{
			return null;
		}

		public static bool VarIsEmpty(object value)
		{
			return value == null;
		}

		public static bool VarIsNull(object value)
		{
			return value == null || value is DBNull;
		}

		public static string VarToString(object value)
		{
			return value == null || value is DBNull ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public static System.Drawing.Color WinFormsColor(TatukGIS.NDK.TGIS_Color color)
		{
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
		}
	}
}

namespace TatukGIS.RTL.XML
{
	public interface IXMLNode
	{
		string NodeName { get; }
		string Text { get; }
		bool IsTextElement { get; }
		System.Xml.XmlNodeType NodeType { get; }
		IXMLNodeList ChildNodes { get; }
		IXMLNodeList AttributeNodes { get; }
	}

	public interface IXMLNodeList
	{
		int Count { get; }
		IXMLNode get_Nodes(int index);
		IXMLNode get_Nodes(string name);
		IXMLNode FindNode(string name);
	}

	public interface IXMLDocument
	{
		IXMLNode DocumentElement { get; }
		int ParseOptions { get; set; }
		void LoadFromStream(Stream stream, int encoding);
	}

	/// <summary>An XML node over the framework's XML document.</summary>
	public class TXMLNode : IXMLNode
	{
		private readonly System.Xml.XmlNode node;

		public TXMLNode(System.Xml.XmlNode node)
		{
			this.node = node;
		}

		public string NodeName => node.Name;
		public string Text => node.InnerText;
		public bool IsTextElement => node.ChildNodes.Count == 1 && node.FirstChild is System.Xml.XmlText;
		public System.Xml.XmlNodeType NodeType => node.NodeType;
		public IXMLNodeList ChildNodes => new TXMLNodeList(node.ChildNodes);
		public IXMLNodeList AttributeNodes => new TXMLNodeList(node.Attributes);
	}

	public class TXMLNodeList : IXMLNodeList
	{
		private readonly List<System.Xml.XmlNode> nodes = new List<System.Xml.XmlNode>();

		public TXMLNodeList(System.Collections.IEnumerable nodes)
		{
			if (nodes != null)
			{
				foreach (System.Xml.XmlNode node in nodes)
				{
					this.nodes.Add(node);
				}
			}
		}

		public int Count => nodes.Count;

		public IXMLNode get_Nodes(int index)
		{
			return new TXMLNode(nodes[index]);
		}

		public IXMLNode get_Nodes(string name)
		{
			return FindNode(name);
		}

		public IXMLNode FindNode(string name)
		{
			System.Xml.XmlNode found = nodes.Find(n => n.Name == name || n.LocalName == name);
			return found == null ? null : new TXMLNode(found);
		}
	}
}

namespace RemObjects.Elements.System
{
	/// <summary>A set of small ordinal values, given as a bit mask of bytes.</summary>
	public class Set<T> where T : struct, IConvertible
	{
		private readonly byte[] bits;

		public Set(byte[] bits)
		{
			this.bits = bits ?? new byte[0];
		}

		public bool Contains(T value)
		{
			int ordinal = value.ToInt32(CultureInfo.InvariantCulture);
			int index = ordinal >> 3;
			return index >= 0 && index < bits.Length && (bits[index] & (1 << (ordinal & 7))) != 0;
		}
	}
}

namespace TatukGIS.Formats
{
	internal class Placeholder
	{
	}
}

namespace TatukGIS.Libraries
{
	internal class Placeholder
	{
	}
}

namespace TatukGIS.Runtime
{
	internal class Placeholder
	{
	}
}

namespace TatukGIS.VIEWER
{
	internal class Placeholder
	{
	}
}

namespace TatukGIS.Viewer.Forms
{
	internal class Placeholder
	{
	}
}

namespace TatukGIS.Viewer.GUI
{
	internal class Placeholder
	{
	}
}
