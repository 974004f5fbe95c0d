/*
 * Imports coordinates from a text file into in-memory nodes, links and subcatchments, then writes
 * them onto the map's vector layers. ImportFile reads the whole file and cuts it into CRLF lines,
 * then strips ";" comments from each. A line starting with "[" switches the current section; any
 * other line is split into fields and passed to ParseDataLine, which routes it by sectionIndex to
 * the node, link-vertex or subcatchment-vertex parser. Those parsers fill the three name-keyed
 * dictionaries, and UpdateMap then finds or creates one shape per entry. Errors are gathered in
 * reportLines by ReportError and shown in a text dialog after a successful read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PCSWMM;

public class InpFileReader
{
	private const int ErrorInvalidNumber = 3;

	private const int ErrorTooFewItems = 1;

	private const int ErrorUnknownSection = 2;

	/// <summary>
	/// Order matters: ParseDataLine maps indexes 0–2 to node coordinates, 3–5 to link vertices and
	/// 6 to subcatchment vertices. An index equal to the array length marks an unknown section, and
	/// its lines are ignored.
	/// </summary>
	private static readonly string[] SectionNames = new string[] { "[COORDINATES", "[POINTS", "[NODES", "[VERTICES", "[LINES", "[LINKS", "[POLYGONS" };

	/// <summary>
	/// Each error adds up to four entries: the message with its line number, the section header
	/// when sectionIndex is in range, the raw line, and a blank separator.
	/// </summary>
	private List<string> reportLines;

	/// <summary>
	/// The three dictionaries compare keys without regard to case, so "J1" and "j1" name the same
	/// object.
	/// </summary>
	internal Dictionary<string, TBaseNode> NodesByName;

	internal Dictionary<string, TSubcatch> SubcatchmentsByName;

	internal Dictionary<string, TLink> LinksByName;

	private List<string> fields;

	private int fieldCount;

	private int sectionIndex;

	private long lineNumber;

	/// <summary>
	/// Incremented once for each line whose parse returned an error code above zero.
	/// </summary>
	internal int RecordCount;

	private string currentLine;

	/// <summary>
	/// Holds the text after ";" gathered by StripComment; it is cleared at each section header and
	/// after each data line.
	/// </summary>
	private string comment;

	private FormMain formMain;

	public InpFileReader(FormMain formMain)
	{
		this.formMain = formMain;
		this.reportLines = new List<string>();
		this.SubcatchmentsByName = new Dictionary<string, TSubcatch>(StringComparer.InvariantCultureIgnoreCase);
		this.NodesByName = new Dictionary<string, TBaseNode>(StringComparer.InvariantCultureIgnoreCase);
		this.LinksByName = new Dictionary<string, TLink>(StringComparer.InvariantCultureIgnoreCase);
		this.fields = new List<string>();
		this.fieldCount = 0;
		this.sectionIndex = 0;
		this.lineNumber = 0L;
		this.RecordCount = 0;
		this.currentLine = "";
		this.comment = "";
	}

	/// <summary>
	/// Builds the localized message for the code, adds the line number, and returns the code
	/// unchanged so callers can return it directly. For an unknown header this runs before
	/// ParseSectionHeader moves sectionIndex, so the header echoed is that of the previous section.
	/// </summary>
	private int ReportError(int errorCode, string value)
	{
		string item;
		switch (errorCode)
		{
		default:
			item = Localizer2.GetLocalizedString("712");
			break;
		case ErrorInvalidNumber:
			item = string.Format(Localizer2.GetLocalizedString("2762"), value);
			break;
		case ErrorTooFewItems:
			item = Localizer2.GetLocalizedString("2755");
			break;
		case ErrorUnknownSection:
			item = string.Format(Localizer2.GetLocalizedString("2756"), value);
			break;
		}
		item += string.Format(Localizer2.GetLocalizedString("2769"), lineNumber);
		reportLines.Add(item);
		if (sectionIndex >= 0 && sectionIndex < SectionNames.Length)
		{
			reportLines.Add(AppConstants.SectionHeaders[sectionIndex] + "]");
		}
		reportLines.Add(currentLine);
		reportLines.Add("");
		return errorCode;
	}

	/// <summary>
	/// Expects an ID, then X, then Y; when both numbers are bad only the first is reported. A
	/// repeated ID overwrites the earlier coordinates, so the last line for a node wins.
	/// </summary>
	private int ParseNodeCoordinates()
	{
		int result = 0;
		double x;
		double y = 0.0;
		if (fieldCount < 3)
		{
			return ReportError(ErrorTooFewItems, "");
		}
		if (!AppHelpers.TryParseDouble(fields[1], out x))
		{
			result = ReportError(ErrorInvalidNumber, fields[1]);
		}
		else if (!AppHelpers.TryParseDouble(fields[2], out y))
		{
			result = ReportError(ErrorInvalidNumber, fields[2]);
		}
		if (result != 0)
		{
			return result;
		}
		NodesByName.TryGetValue(fields[0], out var node);
		if (node != null)
		{
			node.X = x;
			node.Y = y;
		}
		else
		{
			node = new TNode(0)
			{
				ID = fields[0],
				X = x,
				Y = y
			};
			NodesByName.Add(node.ID, node);
		}
		return result;
	}

	/// <summary>
	/// Each valid line appends one vertex to the named link in file order; the first line seen for
	/// an ID creates the link.
	/// </summary>
	private int ParseLinkVertex()
	{
		int result = 0;
		double x;
		double y = 0.0;
		if (fieldCount < 3)
		{
			result = ReportError(ErrorTooFewItems, "");
		}
		else
		{
			if (!AppHelpers.TryParseDouble(fields[1], out x))
			{
				result = ReportError(ErrorInvalidNumber, fields[1]);
			}
			else if (!AppHelpers.TryParseDouble(fields[2], out y))
			{
				result = ReportError(ErrorInvalidNumber, fields[2]);
			}
			if (result != 0)
			{
				return result;
			}
			LinksByName.TryGetValue(fields[0], out var link);
			if (link == null)
			{
				link = new TLink(8)
				{
					ID = fields[0]
				};
				LinksByName.Add(link.ID, link);
			}
			link.AddVertex(x, y);
		}
		return result;
	}

	/// <summary>
	/// Works like ParseLinkVertex but builds subcatchment outlines; a new subcatchment is bound to
	/// the current project when one exists.
	/// </summary>
	private int ParseSubcatchmentVertex()
	{
		int result = 0;
		double x;
		double y = 0.0;
		if (fieldCount < 3)
		{
			result = ReportError(ErrorTooFewItems, "");
		}
		else
		{
			if (!AppHelpers.TryParseDouble(fields[1], out x))
			{
				result = ReportError(ErrorInvalidNumber, fields[1]);
			}
			else if (!AppHelpers.TryParseDouble(fields[2], out y))
			{
				result = ReportError(ErrorInvalidNumber, fields[2]);
			}
			if (result != 0)
			{
				return result;
			}
			SubcatchmentsByName.TryGetValue(fields[0], out var subcatch);
			if (subcatch == null)
			{
				subcatch = ((formMain != null && formMain.GetProject() != null) ? new TSubcatch(formMain.GetProject()) : new TSubcatch((TProject)null));
				subcatch.ID = fields[0];
				SubcatchmentsByName.Add(subcatch.ID, subcatch);
			}
			subcatch.AddVertex(x, y);
		}
		return result;
	}

	private int ParseDataLine()
	{
		int result;
		switch (sectionIndex)
		{
		default:
			result = 0;
			break;
		case 0:
		case 1:
		case 2:
			result = ParseNodeCoordinates();
			break;
		case 3:
		case 4:
		case 5:
			result = ParseLinkVertex();
			break;
		case 6:
			result = ParseSubcatchmentVertex();
			break;
		}
		return result;
	}

	/// <summary>
	/// Only the first ";" counts. Text after it is added to comment on its own line unless that
	/// text is empty or starts with a second ";", so ";;" lines add nothing. data keeps only the
	/// part before the ";", which is empty for a whole-line comment.
	/// </summary>
	internal void StripComment(string line, ref string data)
	{
		data = line.Trim();
		int commentIndex = data.IndexOf(";");
		if (commentIndex >= 0)
		{
			string text = data.Substring(commentIndex + 1);
			if (text.Length >= 1 && text[0] != ';')
			{
				if (comment.Length > 0)
				{
					comment += "\r\n";
				}
				comment += text;
			}
			data = data.Substring(0, commentIndex);
		}
	}

	/// <summary>
	/// Matches by prefix against SectionNames, so "[COORDINATES]" selects index 0. An unknown
	/// header moves sectionIndex past the array, so data lines that follow fall into
	/// ParseDataLine's default and are skipped.
	/// </summary>
	private int ParseSectionHeader(string header)
	{
		int result;
		int matchIndex = AppHelpers.FindPrefixIndex(header, SectionNames, 5);
		if (matchIndex >= 0)
		{
			sectionIndex = matchIndex;
			result = 0;
		}
		else
		{
			result = ReportError(ErrorUnknownSection, header);
			sectionIndex = SectionNames.Length;
		}
		comment = "";
		return result;
	}

	internal void ShowReport()
	{
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < reportLines.Count; i++)
		{
			stringBuilder.AppendLine(reportLines[i]);
		}
		string text = stringBuilder.ToString();
		FormTextEditor formTextEditor = new FormTextEditor(formMain, true, AppConstants.ApplicationTitle);
		formTextEditor.SetEditorText(text);
		formTextEditor.ShowDialog();
	}

	/// <summary>
	/// Nodes are written first, then links, then subcatchments; text gathered from the shape
	/// handler is logged only when there is some.
	/// </summary>
	private void UpdateMap()
	{
		StringBuilder stringBuilder = new StringBuilder();
		UpdateNodeShapes(stringBuilder);
		UpdateLinkShapes(stringBuilder);
		UpdateSubcatchmentShapes(stringBuilder);
		if (stringBuilder.Length > 0)
		{
			formMain.WriteLogMessage(stringBuilder.ToString(), AppConstants.ApplicationTitle);
		}
	}

	/// <summary>
	/// Does nothing under the EPANET engine. Each subcatchment is looked up by Name over the whole
	/// world extent. A missing shape is created as a polygon and passed to method_13; an existing
	/// one is added to shapeNameIndexes[0] only if that index does not already hold it.
	/// </summary>
	private void UpdateSubcatchmentShapes(StringBuilder log)
	{
		if (formMain.IsEpanetEngine())
		{
			return;
		}
		TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
		if (layer == null)
		{
			return;
		}
		foreach (KeyValuePair<string, TSubcatch> item in SubcatchmentsByName)
		{
			string id = item.Value.ID;
			// Single quotes are doubled for the filter, so O'Hara becomes 'O''Hara'.
			TatukGIS.NDK.TGIS_Shape shape = layer.FindFirst(TatukGIS.NDK.TGIS_Utils.GisWholeWorld(), "Name = '" + id.Replace("'", "''") + "'");
			bool isNew = false;
			if (shape == null)
			{
				shape = layer.CreateShape(TatukGIS.NDK.TGIS_ShapeType.Polygon);
				isNew = true;
			}
			item.Value.WriteGeometry(shape);
			shape.SetField("Name", id);
			if (isNew)
			{
				formMain.gclass27_0.method_13(shape, true, log, null);
			}
			else if (!formMain.shapeNameIndexes[0].Contains(id))
			{
				formMain.shapeNameIndexes[0].Register(shape, id);
			}
		}
	}

	private void UpdateLinkShapes(StringBuilder log)
	{
		// The fallback layer depends on the engine; FindLinkLayer swaps it for the layer of
		// whichever project list already holds the ID.
		TatukGIS.NDK.TGIS_LayerVector defaultLayer = (formMain.IsEpanetEngine() ? ((TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[3])) : ((TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5])));
		if (defaultLayer == null)
		{
			return;
		}
		foreach (KeyValuePair<string, TLink> item in LinksByName)
		{
			string id = item.Value.ID;
			if (FindLinkLayer(id, defaultLayer) is TatukGIS.NDK.TGIS_LayerVector layer)
			{
				TatukGIS.NDK.TGIS_Shape shape = layer.FindFirst(TatukGIS.NDK.TGIS_Utils.GisWholeWorld(), "Name = '" + id.Replace("'", "''") + "'");
				bool isNew = false;
				if (shape == null)
				{
					shape = layer.CreateShape(TatukGIS.NDK.TGIS_ShapeType.Arc);
					isNew = true;
				}
				AppHelpers.SetShapePoints(shape, item.Value?.GetPoints()?.ToArray());
				shape.SetField("Name", id);
				if (isNew)
				{
					formMain.gclass27_0.method_13(shape, true, log, null);
				}
				else
				{
					// Existing shapes are indexed in their own layer's slot, not in a fixed one.
					int layerIndex = formMain.GetLayerNameIndex(layer.Name);
					if (!formMain.shapeNameIndexes[layerIndex].Contains(id))
					{
						formMain.shapeNameIndexes[layerIndex].Register(shape, id);
					}
				}
			}
		}
	}

	/// <summary>
	/// Under EPANET, lists 3–5 map to group names with the same index. Otherwise lists 8–12 map to
	/// ObjectTypeNames 5–9, so list 9 gives ObjectTypeNames[6]. An ID found in no list uses
	/// defaultLayer.
	/// </summary>
	private TatukGIS.NDK.TGIS_LayerVector FindLinkLayer(string id, TatukGIS.NDK.TGIS_LayerVector defaultLayer)
	{
		if (formMain.IsEpanetEngine())
		{
			for (int num = 3; num <= 5; num++)
			{
				if (formMain.GetEpanetProject().Lists[num].ContainsKey(id))
				{
					return (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[num]);
				}
			}
			return defaultLayer;
		}
		for (int num2 = 8; num2 <= 12; num2++)
		{
			if (formMain.GetProject().Lists[num2].ContainsKey(id))
			{
				return (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[num2 - 3]);
			}
		}
		return defaultLayer;
	}

	/// <summary>
	/// Follows the same scheme as FindLinkLayer: EPANET lists 0–2 map to the same indexes,
	/// otherwise lists 4–7 map to ObjectTypeNames 1–4.
	/// </summary>
	private TatukGIS.NDK.TGIS_LayerVector FindNodeLayer(string id, TatukGIS.NDK.TGIS_LayerVector defaultLayer)
	{
		if (formMain.IsEpanetEngine())
		{
			for (int num = 0; num <= 2; num++)
			{
				if (formMain.GetEpanetProject().Lists[num].ContainsKey(id))
				{
					return (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[num]);
				}
			}
			return defaultLayer;
		}
		for (int num2 = 4; num2 <= 7; num2++)
		{
			if (formMain.GetProject().Lists[num2].ContainsKey(id))
			{
				return (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[num2 - 3]);
			}
		}
		return defaultLayer;
	}

	private void UpdateNodeShapes(StringBuilder log)
	{
		TatukGIS.NDK.TGIS_LayerVector defaultLayer = (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
		if (defaultLayer == null)
		{
			return;
		}
		foreach (KeyValuePair<string, TBaseNode> item in NodesByName)
		{
			string id = item.Value.ID;
			// A null layer from either lookup fails the pattern, so that node is skipped.
			if (FindNodeLayer(id, defaultLayer) is TatukGIS.NDK.TGIS_LayerVector layer)
			{
				TatukGIS.NDK.TGIS_Shape shape = layer.FindFirst(TatukGIS.NDK.TGIS_Utils.GisWholeWorld(), "Name = '" + id.Replace("'", "''") + "'");
				bool isNew = false;
				if (shape == null)
				{
					shape = layer.CreateShape(TatukGIS.NDK.TGIS_ShapeType.Point);
					isNew = true;
				}
				AppHelpers.SetShapePoint(shape, new TatukGIS.NDK.TGIS_Point(item.Value.X, item.Value.Y));
				shape.SetField("Name", id);
				if (isNew)
				{
					formMain.gclass27_0.method_13(shape, true, log, null);
				}
				else
				{
					int layerIndex = formMain.GetLayerNameIndex(layer.Name);
					if (!formMain.shapeNameIndexes[layerIndex].Contains(id))
					{
						formMain.shapeNameIndexes[layerIndex].Register(shape, id);
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns true once the file has been read and parsed; errors written to reportLines do not
	/// make it false.
	/// </summary>
	public bool ImportFile(string fileName)
	{
		bool result = false;
		string data = "";
		FileStream stream = null;
		StreamReader streamReader = null;
		// The current layer's shape type picks the starting section, so a file with no header is
		// read as points, arcs or polygons to match that layer.
		sectionIndex = 0;
		if (formMain.GetCurrentLayer() is TatukGIS.NDK.TGIS_LayerVector currentLayer)
		{
			if (currentLayer.DefaultShapeType == TatukGIS.NDK.TGIS_ShapeType.Arc)
			{
				sectionIndex = 3;
			}
			else if (currentLayer.DefaultShapeType == TatukGIS.NDK.TGIS_ShapeType.Point)
			{
				sectionIndex = 0;
			}
			else if (currentLayer.DefaultShapeType == TatukGIS.NDK.TGIS_ShapeType.Polygon)
			{
				sectionIndex = 6;
			}
		}
		try
		{
			stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			streamReader = AppHelpers.CreateStreamReader(stream);
			string text = streamReader.ReadToEnd();
			streamReader.Close();
			// Nulling both references after closing keeps the finally block from closing them
			// again; they remain set only if reading throws.
			streamReader = null;
			stream = null;
			result = true;
			RecordCount = 0;
			lineNumber = 0L;
			comment = "";
			formMain.SetProgressBar(Localizer2.GetLocalizedString("2776"), text.Length + 1);
			// Progress advances about once per percent. For 5000 characters stepSize is 50, and
			// Step fires each time position passes the next multiple of 50.
			int stepSize = text.Length / 100;
			if (stepSize <= 0)
			{
				stepSize = 1;
			}
			int position = 0;
			int steps = 0;
			text = text.Trim();
			int lineEnd = text.IndexOf("\r\n");
			bool done = false;
			bool lastLine;
			int lineStart;
			// With no CRLF, a lineStart of -2 makes the first Substring(lineStart + 2) return the
			// whole text as the only line.
			if (lineEnd > 0)
			{
				lastLine = false;
				lineStart = 0;
			}
			else
			{
				lastLine = true;
				lineStart = -2;
			}
			while (!done)
			{
				int error = 0;
				if (lastLine)
				{
					currentLine = text.Substring(lineStart + 2);
					done = true;
				}
				else if (lineEnd > lineStart)
				{
					// After the first line, lineStart points at the previous CR, so the slice
					// begins with CRLF and the Trim below removes it. Tracing "A\r\nB": the first
					// line is "A", the search from index 3 finds no CRLF, lastLine is set, and
					// Substring(3) yields "B".
					currentLine = text.Substring(lineStart, lineEnd - lineStart);
				}
				else
				{
					currentLine = text;
				}
				lineStart = lineEnd;
				lineEnd = done ? -1 : text.IndexOf("\r\n", lineStart + 2);
				if (lineEnd < 0)
				{
					lastLine = true;
				}
				position += currentLine.Length;
				if (position > stepSize * steps)
				{
					steps++;
					formMain.Step(position);
				}
				lineNumber++;
				currentLine = currentLine.Trim();
				if (!(currentLine == ""))
				{
					StripComment(currentLine, ref data);
					if (data.IndexOf("[") == 0)
					{
						error = ParseSectionHeader(data);
					}
					else
					{
						AppHelpers.SplitQuotedFields(data, ref fields, ref fieldCount);
						if (fieldCount > 0 && sectionIndex >= 0)
						{
							error = ParseDataLine();
							comment = "";
						}
						else if (fieldCount > 0)
						{
							result = false;
							return false;
						}
					}
					// Only lines whose parse failed are counted here; blank lines and comments add
					// nothing.
					if (error > 0)
					{
						RecordCount++;
					}
				}
			}
			UpdateMap();
			ViewerExtensions.InvalidateMapSafe(formMain.tgis_ViewerWnd_0);
			formMain.RefreshStableView();
		}
		finally
		{
			// Runs on success and on exceptions; the error report is shown only after a successful
			// read that logged errors.
			System.Windows.Forms.Cursor.Current = Cursors.Default;
			if (result && reportLines.Count > 0)
			{
				ShowReport();
			}
			if (streamReader != null)
			{
				streamReader.Close();
			}
			else if (stream != null)
			{
				stream.Close();
			}
		}
		formMain.CloseBar();
		return result;
	}
}
