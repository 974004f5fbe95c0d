using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PCSWMM;

/// <summary>
/// Base of the readers of model input files (ProjectInputReader for SWMM, InpFileLoader for
/// EPANET). The subclass reads the file line by line; this class keeps the reading state (the
/// current section, line, fields and comment, the line and error counts, the error messages) and
/// reads what both formats share: section headers, the title, control lines, link ends, and the
/// map sections (coordinates, vertices, labels, backdrop).
///
/// The two subclasses override the same virtual members under different names; each pair is
/// declared here under both names, and each name reaches whichever one the reader's class
/// overrides.
/// </summary>
public class InpReaderBase
{
	// Only this many errors get a message of their own; the rest are counted in one summary line.
	private const int MaxListedErrors = 200;

	// The folder that relative file names of the last file read are resolved against.
	private static string lastFolder;

	/// <summary>The main form, for progress; null when reading without a user interface.</summary>
	internal FormMain formMain;

	/// <summary>The model being read into.</summary>
	internal TBaseProject tbaseProject_0;

	/// <summary>The section headers of the format, each starting with '['.</summary>
	internal string[] string_11;

	/// <summary>The index of the current section in string_11; 0 is the title.</summary>
	internal int int_26;

	/// <summary>The number of fields of the current line, in list_1.</summary>
	internal int int_25;

	/// <summary>The fields of the current line.</summary>
	internal List<string> list_1;

	/// <summary>The list index of the curve named in string_7.</summary>
	internal int int_27;

	/// <summary>The ID of the last curve read, whose continuation lines repeat it.</summary>
	internal string string_7;

	/// <summary>The current line, trimmed.</summary>
	internal string string_5;

	/// <summary>The comment of the current line (after ';').</summary>
	internal string string_6;

	/// <summary>The file being read.</summary>
	internal string string_8;

	/// <summary>The number of lines read.</summary>
	internal long long_0;

	/// <summary>The number of lines with errors.</summary>
	internal long long_1;

	/// <summary>The error messages.</summary>
	internal List<string> list_0;

	/// <summary>The nodes read, by ID.</summary>
	internal Dictionary<string, TBaseNode> dictionary_0;

	/// <summary>The links read, by ID.</summary>
	internal Dictionary<string, TLink> dictionary_1;

	/// <summary>The culture of the numbers and dates of input files.</summary>
	internal CultureInfo cultureInfo_0 = CultureInfo.InvariantCulture;

	private string folder = string.Empty;

	public InpReaderBase(FormMain mainForm)
	{
		formMain = mainForm;
		string_11 = new string[0];
		list_0 = new List<string>();
		list_1 = new List<string>();
		string_5 = string.Empty;
		string_6 = string.Empty;
		string_7 = string.Empty;
		ResetCollections();
	}

	#region Reader state

	/// <summary>Forgets the folder of the last file read.</summary>
	internal static void smethod_0()
	{
		lastFolder = null;
	}

	/// <summary>The end of the summary line of the errors beyond those listed.</summary>
	internal static string smethod_4()
	{
		return " more errors not listed.";
	}

	/// <summary>The folder that relative file names are resolved against.</summary>
	internal string method_0()
	{
		return string.IsNullOrEmpty(folder) ? (lastFolder ?? string.Empty) : folder;
	}

	/// <summary>Sets the folder that relative file names are resolved against.</summary>
	internal void method_1(string path)
	{
		folder = path ?? string.Empty;
		lastFolder = folder;
	}

	/// <summary>Clears the reading state before a file is read.</summary>
	internal virtual void ResetState()
	{
		if (Overrides(nameof(vmethod_1))) vmethod_1();
		else ResetCollections();
	}

	/// <summary>Clears the reading state before a file is read.</summary>
	internal virtual void vmethod_1()
	{
		if (Overrides(nameof(ResetState))) ResetState();
		else ResetCollections();
	}

	private void ResetCollections()
	{
		list_0 = new List<string>();
		dictionary_0 = new Dictionary<string, TBaseNode>(StringComparer.OrdinalIgnoreCase);
		dictionary_1 = new Dictionary<string, TLink>(StringComparer.OrdinalIgnoreCase);
		int_27 = 0;
		string_7 = string.Empty;
	}

	/// <summary>
	/// Records an error of the current line and returns its code. Codes: 1 too few fields,
	/// 2 unknown keyword, 3 undefined object, 4 invalid number, 13 duplicate ID.
	/// </summary>
	internal int method_4(int code, string text)
	{
		if (long_1 < MaxListedErrors)
		{
			string section = (int_26 >= 0 && int_26 < string_11.Length) ? string_11[int_26] + "]" : string.Empty;
			list_0.Add(string.Format(CultureInfo.InvariantCulture, "Error {0} at line {1} {2}: {3}\r\n  {4}", code, long_0, section, text, string_5));
		}
		return code;
	}

	/// <summary>Shows the error messages.</summary>
	internal void method_3()
	{
		if (list_0.Count == 0) return;
		FormMessage.ShowTextWithIcon(string.Join("\r\n", list_0), MessageBoxIcon.Exclamation);
	}

	#endregion

	#region Reading a file

	/// <summary>Reads a model input file; false when it could not be read.</summary>
	public virtual bool Load(string fileName, StringBuilder errors)
	{
		if (Overrides(nameof(LoadFile), typeof(string), typeof(StringBuilder))) return LoadFile(fileName, errors);
		return false;
	}

	/// <summary>Reads a model input file; false when it could not be read.</summary>
	public virtual bool LoadFile(string fileName, StringBuilder errors)
	{
		if (Overrides(nameof(Load), typeof(string), typeof(StringBuilder))) return Load(fileName, errors);
		return false;
	}

	/// <summary>Splits a line into its data and its comment, which goes to string_6.</summary>
	internal virtual void SplitComment(string line, out string data)
	{
		if (Overrides(nameof(vmethod_2), typeof(string), typeof(string).MakeByRefType())) vmethod_2(line, out data);
		else SplitAtSemicolon(line, out data);
	}

	/// <summary>Splits a line into its data and its comment, which goes to string_6.</summary>
	internal virtual void vmethod_2(string line, out string data)
	{
		if (Overrides(nameof(SplitComment), typeof(string), typeof(string).MakeByRefType())) SplitComment(line, out data);
		else SplitAtSemicolon(line, out data);
	}

	/// <summary>
	/// Everything after the first ';' outside quotes is the comment. A comment-only line is the
	/// description of the object below it, added to string_6 on a line of its own; a line with no ';'
	/// (or a ";;" header) keeps string_6.
	/// </summary>
	private void SplitAtSemicolon(string line, out string data)
	{
		data = line;
		bool quoted = false;
		for (int i = 0; i < line.Length; i++)
		{
			if (line[i] == '"') quoted = !quoted;
			else if (line[i] == ';' && !quoted)
			{
				data = line.Substring(0, i).Trim();
				string comment = line.Substring(i + 1).Trim();
				if (!line.StartsWith(";;", StringComparison.Ordinal)) string_6 = data.Length == 0 && string_6.Length > 0 ? string_6 + "\r\n" + comment : comment;
				return;
			}
		}
	}

	/// <summary>
	/// Makes the section of a header line current; returns 0 for a known section. An unknown
	/// header makes the lines up to the next header be skipped.
	/// </summary>
	protected virtual int ParseSectionHeader(string line)
	{
		if (Overrides(nameof(vmethod_3), typeof(string))) return vmethod_3(line);
		return FindSection(line);
	}

	/// <summary>Makes the section of a header line current (see ParseSectionHeader).</summary>
	protected virtual int vmethod_3(string line)
	{
		if (Overrides(nameof(ParseSectionHeader), typeof(string))) return ParseSectionHeader(line);
		return FindSection(line);
	}

	private int FindSection(string line)
	{
		string header = line.ToUpperInvariant().Trim();
		for (int i = 0; i < string_11.Length; i++)
		{
			if (header.StartsWith(string_11[i], StringComparison.Ordinal))
			{
				int_26 = i;
				return 0;
			}
		}
		int_26 = -1;
		return method_4(2, header);
	}

	/// <summary>Reads a line of the title section into the title of the model.</summary>
	protected virtual int SkipTitleNote(string line)
	{
		if (Overrides(nameof(vmethod_4), typeof(string))) return vmethod_4(line);
		return AddTitleLine(line);
	}

	/// <summary>Reads a line of the title section (see SkipTitleNote).</summary>
	protected virtual int vmethod_4(string line)
	{
		if (Overrides(nameof(SkipTitleNote), typeof(string))) return SkipTitleNote(line);
		return AddTitleLine(line);
	}

	private int AddTitleLine(string line)
	{
		TBaseProject project = tbaseProject_0;
		if (string.IsNullOrEmpty(project.Title)) project.Title = line;
		else project.Title = project.Title + "\r\n" + line;
		project.NotesObj.Lines.Add(line);
		return 0;
	}

	/// <summary>Reads a data line of the current section; returns an error code or 0.</summary>
	protected virtual int ParseSection(string line)
	{
		if (Overrides(nameof(DispatchSection), typeof(string))) return DispatchSection(line);
		return 0;
	}

	/// <summary>Reads a data line of the current section (see ParseSection).</summary>
	protected virtual int DispatchSection(string line)
	{
		if (Overrides(nameof(ParseSection), typeof(string))) return ParseSection(line);
		return 0;
	}

	/// <summary>True in the section of control rules, whose lines are kept as they are (method_6).</summary>
	protected virtual bool IsVerticesSection()
	{
		if (Overrides(nameof(IsInGwfSection))) return IsInGwfSection();
		return false;
	}

	/// <summary>True in the section of control rules (see IsVerticesSection).</summary>
	protected virtual bool IsInGwfSection()
	{
		if (Overrides(nameof(IsVerticesSection))) return IsVerticesSection();
		return false;
	}

	/// <summary>True for the index of the option whose errors the subclass treats apart.</summary>
	protected virtual bool IsRelativeErrorIndex(int index)
	{
		if (Overrides(nameof(IsSectionOne), typeof(int))) return IsSectionOne(index);
		return false;
	}

	/// <summary>True for the index of the option whose errors the subclass treats apart.</summary>
	protected virtual bool IsSectionOne(int index)
	{
		if (Overrides(nameof(IsRelativeErrorIndex), typeof(int))) return IsRelativeErrorIndex(index);
		return false;
	}

	/// <summary>Applies what a comment line announced before the next data line.</summary>
	protected virtual void ApplyPendingPart()
	{
	}

	#endregion

	#region Shared sections

	/// <summary>Keeps a line of the control rules section.</summary>
	internal int method_6(string line)
	{
		tbaseProject_0.ControlRules.Add(line);
		return 0;
	}

	/// <summary>
	/// Sets the ID and end nodes of a new link from the first three fields and adds it to its list;
	/// returns an error code or 0.
	/// </summary>
	internal int method_2(int listIndex, TLink link)
	{
		string id = list_1[0];
		AppHelpers.CopyStringArray(tbaseProject_0.DefProp[listIndex].Data, link.Data);
		link.ID = id;
		link.ObjType = listIndex;
		link.Node1 = list_1[1];
		link.Node2 = list_1[2];
		if (dictionary_1.ContainsKey(id) || tbaseProject_0.Lists[listIndex].ContainsKey(id)) return method_4(13, id);
		if (!dictionary_0.ContainsKey(link.Node1) && tbaseProject_0.FindNode(link.Node1) == null) return method_4(3, link.Node1);
		if (!dictionary_0.ContainsKey(link.Node2) && tbaseProject_0.FindNode(link.Node2) == null) return method_4(3, link.Node2);
		tbaseProject_0.Lists[listIndex].Add(id, link);
		dictionary_1.Add(id, link);
		link.AddToNodes(tbaseProject_0);
		return 0;
	}

	/// <summary>[COORDINATES]: node x y.</summary>
	internal int method_7()
	{
		if (int_25 < 3) return method_4(1, string.Empty);
		TBaseNode node = FindNode(list_1[0]);
		if (node == null) return method_4(3, list_1[0]);
		if (!TryParse(list_1[1], out double x) || !TryParse(list_1[2], out double y)) return method_4(4, string_5);
		node.X = x;
		node.Y = y;
		return 0;
	}

	/// <summary>[VERTICES]: link x y, one vertex a line, in order.</summary>
	internal int method_8()
	{
		if (int_25 < 3) return method_4(1, string.Empty);
		TLink link = FindLink(list_1[0]);
		if (link == null) return method_4(3, list_1[0]);
		if (!TryParse(list_1[1], out double x) || !TryParse(list_1[2], out double y)) return method_4(4, string_5);
		link.AddVertex(x, y);
		return 0;
	}

	/// <summary>[LABELS]: x y "text" [anchor node [font [size [bold [italic]]]]].</summary>
	internal int method_9()
	{
		if (int_25 < 3) return method_4(1, string.Empty);
		if (!TryParse(list_1[0], out double x) || !TryParse(list_1[1], out double y)) return method_4(4, string_5);
		TMapLabel label = new TMapLabel { X = x, Y = y, Text = list_1[2] };
		if (int_25 > 3 && !string.IsNullOrEmpty(list_1[3])) label.AnchorNode = list_1[3];
		if (int_25 > 4 && !string.IsNullOrEmpty(list_1[4])) label.FontName = list_1[4];
		if (int_25 > 5 && int.TryParse(list_1[5], NumberStyles.Integer, CultureInfo.InvariantCulture, out int size)) label.FontSize = size;
		if (int_25 > 6) label.FontBold = IsYes(list_1[6]);
		if (int_25 > 7) label.FontItalic = IsYes(list_1[7]);
		tbaseProject_0.AddLabel(label);
		return 0;
	}

	/// <summary>[BACKDROP]: FILE "name", DIMENSIONS x1 y1 x2 y2, or OFFSET dx dy.</summary>
	internal int method_10()
	{
		if (int_25 < 2) return method_4(1, string.Empty);
		TMapBackDrop backdrop = tbaseProject_0.Backdrop;
		string keyword = list_1[0].ToUpperInvariant();
		if (keyword.StartsWith("FILE", StringComparison.Ordinal))
		{
			backdrop.Filename = list_1[1];
			return 0;
		}
		if (keyword.StartsWith("DIME", StringComparison.Ordinal))
		{
			if (int_25 < 5) return method_4(1, string.Empty);
			if (!TryParse(list_1[1], out double x1) || !TryParse(list_1[2], out double y1) || !TryParse(list_1[3], out double x2) || !TryParse(list_1[4], out double y2)) return method_4(4, string_5);
			backdrop.LowerLeft = new Vertex(x1, y1);
			backdrop.UpperRight = new Vertex(x2, y2);
			return 0;
		}
		if (keyword.StartsWith("OFFS", StringComparison.Ordinal))
		{
			if (int_25 < 3) return method_4(1, string.Empty);
			if (!TryParse(list_1[1], out double dx) || !TryParse(list_1[2], out double dy)) return method_4(4, string_5);
			backdrop.LowerLeft = new Vertex(backdrop.LowerLeft.X + dx, backdrop.LowerLeft.Y + dy);
			backdrop.UpperRight = new Vertex(backdrop.UpperRight.X + dx, backdrop.UpperRight.Y + dy);
			return 0;
		}
		return 0;
	}

	private TBaseNode FindNode(string id)
	{
		if (dictionary_0.TryGetValue(id, out TBaseNode node)) return node;
		return tbaseProject_0.FindNode(id);
	}

	private TLink FindLink(string id)
	{
		if (dictionary_1.TryGetValue(id, out TLink link)) return link;
		return tbaseProject_0.FindAnyLink(id);
	}

	private bool TryParse(string text, out double value)
	{
		return double.TryParse(text, NumberStyles.Float, cultureInfo_0, out value);
	}

	private static bool IsYes(string text)
	{
		return string.Equals(text, "YES", StringComparison.OrdinalIgnoreCase);
	}

	#endregion

	#region Overrides under two names

	private bool Overrides(string methodName, params Type[] parameterTypes)
	{
		Type type = GetType();
		if (type == typeof(InpReaderBase)) return false;
		System.Reflection.MethodInfo method = type.GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, parameterTypes, null);
		return method != null && method.DeclaringType != typeof(InpReaderBase);
	}

	#endregion
}
