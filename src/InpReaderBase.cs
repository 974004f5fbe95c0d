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
	internal TBaseProject inputProject;

	/// <summary>The section headers of the format, each starting with '['.</summary>
	internal string[] sectionHeaders;

	/// <summary>The index of the current section in sectionHeaders; 0 is the title.</summary>
	internal int currentSection;

	/// <summary>The number of fields of the current line, in lineFields.</summary>
	internal int lineFieldCount;

	/// <summary>The fields of the current line.</summary>
	internal List<string> lineFields;

	/// <summary>The list index of the curve named in lastCurveId.</summary>
	internal int curveIndex;

	/// <summary>The ID of the last curve read, whose continuation lines repeat it.</summary>
	internal string lastCurveId;

	/// <summary>The current line, trimmed.</summary>
	internal string currentLine;

	/// <summary>The comment of the current line (after ';').</summary>
	internal string lineComment;

	/// <summary>The file being read.</summary>
	internal string inputFilePath;

	/// <summary>The number of lines read.</summary>
	internal long lineCount;

	/// <summary>The number of lines with errors.</summary>
	internal long errorLineCount;

	/// <summary>The error messages.</summary>
	internal List<string> errorMessages;

	/// <summary>The nodes read, by ID.</summary>
	internal Dictionary<string, TBaseNode> nodesById;

	/// <summary>The links read, by ID.</summary>
	internal Dictionary<string, TLink> linksById;

	/// <summary>The culture of the numbers and dates of input files.</summary>
	internal CultureInfo numberCulture = CultureInfo.InvariantCulture;

	private string folder = string.Empty;

	public InpReaderBase(FormMain mainForm)
	{
		formMain = mainForm;
		sectionHeaders = new string[0];
		errorMessages = new List<string>();
		lineFields = new List<string>();
		currentLine = string.Empty;
		lineComment = string.Empty;
		lastCurveId = string.Empty;
		ResetCollections();
	}

	#region Reader state

	/// <summary>Forgets the folder of the last file read.</summary>
	internal static void ForgetLastFolder()
	{
		lastFolder = null;
	}

	/// <summary>The end of the summary line of the errors beyond those listed.</summary>
	internal static string GetMoreErrorsSuffix()
	{
		return " more errors not listed.";
	}

	/// <summary>The folder that relative file names are resolved against.</summary>
	internal string GetFolder()
	{
		return string.IsNullOrEmpty(folder) ? (lastFolder ?? string.Empty) : folder;
	}

	/// <summary>Sets the folder that relative file names are resolved against.</summary>
	internal void SetFolder(string path)
	{
		folder = path ?? string.Empty;
		lastFolder = folder;
	}

	/// <summary>Clears the reading state before a file is read.</summary>
	internal virtual void ResetState()
	{
		if (Overrides(nameof(ClearState))) ClearState();
		else ResetCollections();
	}

	/// <summary>Clears the reading state before a file is read.</summary>
	internal virtual void ClearState()
	{
		if (Overrides(nameof(ResetState))) ResetState();
		else ResetCollections();
	}

	private void ResetCollections()
	{
		errorMessages = new List<string>();
		nodesById = new Dictionary<string, TBaseNode>(StringComparer.OrdinalIgnoreCase);
		linksById = new Dictionary<string, TLink>(StringComparer.OrdinalIgnoreCase);
		curveIndex = 0;
		lastCurveId = string.Empty;
	}

	/// <summary>
	/// Records an error of the current line and returns its code. Codes: 1 too few fields,
	/// 2 unknown keyword, 3 undefined object, 4 invalid number, 13 duplicate ID.
	/// </summary>
	internal int AddError(int code, string text)
	{
		if (errorLineCount < MaxListedErrors)
		{
			string section = (currentSection >= 0 && currentSection < sectionHeaders.Length) ? sectionHeaders[currentSection] + "]" : string.Empty;
			errorMessages.Add(string.Format(CultureInfo.InvariantCulture, "Error {0} at line {1} {2}: {3}\r\n  {4}", code, lineCount, section, text, currentLine));
		}
		return code;
	}

	/// <summary>Shows the error messages.</summary>
	internal void ShowErrors()
	{
		if (errorMessages.Count == 0) return;
		FormMessage.ShowTextWithIcon(string.Join("\r\n", errorMessages), MessageBoxIcon.Exclamation);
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

	/// <summary>Splits a line into its data and its comment, which goes to lineComment.</summary>
	internal virtual void SplitComment(string line, out string data)
	{
		if (Overrides(nameof(SplitLineComment), typeof(string), typeof(string).MakeByRefType())) SplitLineComment(line, out data);
		else SplitAtSemicolon(line, out data);
	}

	/// <summary>Splits a line into its data and its comment, which goes to lineComment.</summary>
	internal virtual void SplitLineComment(string line, out string data)
	{
		if (Overrides(nameof(SplitComment), typeof(string), typeof(string).MakeByRefType())) SplitComment(line, out data);
		else SplitAtSemicolon(line, out data);
	}

	/// <summary>
	/// Everything after the first ';' outside quotes is the comment. A comment-only line is the
	/// description of the object below it, added to lineComment on a line of its own; a line with no ';'
	/// (or a ";;" header) keeps lineComment.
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
				if (!line.StartsWith(";;", StringComparison.Ordinal)) lineComment = data.Length == 0 && lineComment.Length > 0 ? lineComment + "\r\n" + comment : comment;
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
		if (Overrides(nameof(ReadSectionHeader), typeof(string))) return ReadSectionHeader(line);
		return FindSection(line);
	}

	/// <summary>Makes the section of a header line current (see ParseSectionHeader).</summary>
	protected virtual int ReadSectionHeader(string line)
	{
		if (Overrides(nameof(ParseSectionHeader), typeof(string))) return ParseSectionHeader(line);
		return FindSection(line);
	}

	private int FindSection(string line)
	{
		string header = line.ToUpperInvariant().Trim();
		for (int i = 0; i < sectionHeaders.Length; i++)
		{
			if (header.StartsWith(sectionHeaders[i], StringComparison.Ordinal))
			{
				currentSection = i;
				return 0;
			}
		}
		currentSection = -1;
		return AddError(2, header);
	}

	/// <summary>Reads a line of the title section into the title of the model.</summary>
	protected virtual int SkipTitleNote(string line)
	{
		if (Overrides(nameof(ReadTitleLine), typeof(string))) return ReadTitleLine(line);
		return AddTitleLine(line);
	}

	/// <summary>Reads a line of the title section (see SkipTitleNote).</summary>
	protected virtual int ReadTitleLine(string line)
	{
		if (Overrides(nameof(SkipTitleNote), typeof(string))) return SkipTitleNote(line);
		return AddTitleLine(line);
	}

	private int AddTitleLine(string line)
	{
		TBaseProject project = inputProject;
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

	/// <summary>True in the section of control rules, whose lines are kept as they are (AddControlRuleLine).</summary>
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
	internal int AddControlRuleLine(string line)
	{
		inputProject.ControlRules.Add(line);
		return 0;
	}

	/// <summary>
	/// Sets the ID and end nodes of a new link from the first three fields and adds it to its list;
	/// returns an error code or 0.
	/// </summary>
	internal int AddLink(int listIndex, TLink link)
	{
		string id = lineFields[0];
		AppHelpers.CopyStringArray(inputProject.DefProp[listIndex].Data, link.Data);
		link.ID = id;
		link.ObjType = listIndex;
		link.Node1 = lineFields[1];
		link.Node2 = lineFields[2];
		if (linksById.ContainsKey(id) || inputProject.Lists[listIndex].ContainsKey(id)) return AddError(13, id);
		if (!nodesById.ContainsKey(link.Node1) && inputProject.FindNode(link.Node1) == null) return AddError(3, link.Node1);
		if (!nodesById.ContainsKey(link.Node2) && inputProject.FindNode(link.Node2) == null) return AddError(3, link.Node2);
		inputProject.Lists[listIndex].Add(id, link);
		linksById.Add(id, link);
		link.AddToNodes(inputProject);
		return 0;
	}

	/// <summary>[COORDINATES]: node x y.</summary>
	internal int ReadCoordinates()
	{
		if (lineFieldCount < 3) return AddError(1, string.Empty);
		TBaseNode node = FindNode(lineFields[0]);
		if (node == null) return AddError(3, lineFields[0]);
		if (!TryParse(lineFields[1], out double x) || !TryParse(lineFields[2], out double y)) return AddError(4, currentLine);
		node.X = x;
		node.Y = y;
		return 0;
	}

	/// <summary>[VERTICES]: link x y, one vertex a line, in order.</summary>
	internal int ReadVertices()
	{
		if (lineFieldCount < 3) return AddError(1, string.Empty);
		TLink link = FindLink(lineFields[0]);
		if (link == null) return AddError(3, lineFields[0]);
		if (!TryParse(lineFields[1], out double x) || !TryParse(lineFields[2], out double y)) return AddError(4, currentLine);
		link.AddVertex(x, y);
		return 0;
	}

	/// <summary>[LABELS]: x y "text" [anchor node [font [size [bold [italic]]]]].</summary>
	internal int ReadLabel()
	{
		if (lineFieldCount < 3) return AddError(1, string.Empty);
		if (!TryParse(lineFields[0], out double x) || !TryParse(lineFields[1], out double y)) return AddError(4, currentLine);
		TMapLabel label = new TMapLabel { X = x, Y = y, Text = lineFields[2] };
		if (lineFieldCount > 3 && !string.IsNullOrEmpty(lineFields[3])) label.AnchorNode = lineFields[3];
		if (lineFieldCount > 4 && !string.IsNullOrEmpty(lineFields[4])) label.FontName = lineFields[4];
		if (lineFieldCount > 5 && int.TryParse(lineFields[5], NumberStyles.Integer, CultureInfo.InvariantCulture, out int size)) label.FontSize = size;
		if (lineFieldCount > 6) label.FontBold = IsYes(lineFields[6]);
		if (lineFieldCount > 7) label.FontItalic = IsYes(lineFields[7]);
		inputProject.AddLabel(label);
		return 0;
	}

	/// <summary>[BACKDROP]: FILE "name", DIMENSIONS x1 y1 x2 y2, or OFFSET dx dy.</summary>
	internal int ReadBackdrop()
	{
		if (lineFieldCount < 2) return AddError(1, string.Empty);
		TMapBackDrop backdrop = inputProject.Backdrop;
		string keyword = lineFields[0].ToUpperInvariant();
		if (keyword.StartsWith("FILE", StringComparison.Ordinal))
		{
			backdrop.Filename = lineFields[1];
			return 0;
		}
		if (keyword.StartsWith("DIME", StringComparison.Ordinal))
		{
			if (lineFieldCount < 5) return AddError(1, string.Empty);
			if (!TryParse(lineFields[1], out double x1) || !TryParse(lineFields[2], out double y1) || !TryParse(lineFields[3], out double x2) || !TryParse(lineFields[4], out double y2)) return AddError(4, currentLine);
			backdrop.LowerLeft = new Vertex(x1, y1);
			backdrop.UpperRight = new Vertex(x2, y2);
			return 0;
		}
		if (keyword.StartsWith("OFFS", StringComparison.Ordinal))
		{
			if (lineFieldCount < 3) return AddError(1, string.Empty);
			if (!TryParse(lineFields[1], out double dx) || !TryParse(lineFields[2], out double dy)) return AddError(4, currentLine);
			backdrop.LowerLeft = new Vertex(backdrop.LowerLeft.X + dx, backdrop.LowerLeft.Y + dy);
			backdrop.UpperRight = new Vertex(backdrop.UpperRight.X + dx, backdrop.UpperRight.Y + dy);
			return 0;
		}
		return 0;
	}

	private TBaseNode FindNode(string id)
	{
		if (nodesById.TryGetValue(id, out TBaseNode node)) return node;
		return inputProject.FindNode(id);
	}

	private TLink FindLink(string id)
	{
		if (linksById.TryGetValue(id, out TLink link)) return link;
		return inputProject.FindAnyLink(id);
	}

	private bool TryParse(string text, out double value)
	{
		return double.TryParse(text, NumberStyles.Float, numberCulture, out value);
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
