using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

/// <summary>
/// Compares a project's input text with a scenario's, section by section: splits the lines into
/// ComparisonGroup sections, pairs the sections by key, lets the groups mark their lines, and
/// writes both texts as coloured RTF. Also updates the section gallery with the statuses.
/// </summary>
internal class ItemFactory
{
	private static ItemFactory instance;

	private static ComparisonGroup[] swmmSections;

	private static ComparisonGroup[] epanetSections;

	/// <summary>Input file of the project being shown.</summary>
	internal string projectInputFile;

	/// <summary>Scenario index the running comparison was started for.</summary>
	internal int scenarioIndex;

	/// <summary>Caret position to restore after a scan.</summary>
	internal int caretPosition;

	private string fontName = "Courier New";

	private float fontSize = 9f;

	// Raised by CancelScans, so results of a scan started earlier are dropped.
	private int generation;

	internal static void ClearSectionLists()
	{
		swmmSections = null;
		epanetSections = null;
	}

	/// <summary>SWMM sections, position for position with AppConstants.SectionHeaders.</summary>
	internal static ComparisonGroup[] GetSwmmSections()
	{
		if (swmmSections == null)
		{
			ComparisonGroup[] sections = new ComparisonGroup[AppConstants.SectionHeaders.Length];
			for (int i = 0; i < sections.Length; i++)
			{
				string header = AppConstants.SectionHeaders[i];
				sections[i] = new ComparisonGroup(header, header.TrimStart('['), 0, i);
				sections[i].CompareType = IsKeyedSwmmSection(i) ? PCSWMM.Enums.CompareSectionType.OneKey : PCSWMM.Enums.CompareSectionType.NoKey;
			}
			swmmSections = sections;
		}
		return swmmSections;
	}

	/// <summary>EPANET sections, position for position with ModelConstants.SectionHeaders.</summary>
	internal static ComparisonGroup[] GetEpanetSections()
	{
		if (epanetSections == null)
		{
			string[] names = ModelConstants.SectionHeaderList();
			ComparisonGroup[] sections = new ComparisonGroup[ModelConstants.SectionHeaders.Length];
			for (int i = 0; i < sections.Length; i++)
			{
				sections[i] = new ComparisonGroup(ModelConstants.SectionHeaders[i], names[i], 0, i);
				sections[i].CompareType = (i >= 1 && i <= 6) ? PCSWMM.Enums.CompareSectionType.OneKey : PCSWMM.Enums.CompareSectionType.NoKey;
			}
			epanetSections = sections;
		}
		return epanetSections;
	}

	/// <summary>
	/// Sections whose lines each start with a unique name: options, gages, subcatchments and their
	/// sub-areas and infiltration, nodes, links, cross sections and coordinates.
	/// </summary>
	private static bool IsKeyedSwmmSection(int index)
	{
		return index == 1 || index == 2 || (index >= 5 && index <= 7) || (index >= 10 && index <= 19) || index == 38;
	}

	internal static ItemFactory GetInstance()
	{
		if (instance == null)
		{
			instance = new ItemFactory();
		}
		return instance;
	}

	/// <summary>
	/// Splits input lines into sections. Each "[...]" header opens a group copied from the engine's
	/// section list (unknown headers get type 99); its data lines become entries in the given
	/// state, with offsets as a RichTextBox counts them (one character per line break). Comment and
	/// blank lines are not compared.
	/// </summary>
	internal static void SplitSections(List<ComparisonGroup> groups, List<string> lines, DragState state, List<int> tags)
	{
		groups.Clear();
		if (lines == null)
		{
			return;
		}
		bool epanet = AppContext.MainForm.IsEpanetEngine();
		ComparisonGroup[] templates = epanet ? GetEpanetSections() : GetSwmmSections();
		ComparisonGroup current = null;
		int offset = 0;
		for (int i = 0; i < lines.Count; i++)
		{
			string line = lines[i] ?? string.Empty;
			string trimmed = line.Trim();
			if (trimmed.StartsWith("["))
			{
				if (current != null)
				{
					current.upperBound = i - 1;
					current.RangeEnd = offset - 1;
				}
				ComparisonGroup template = FindTemplate(templates, trimmed);
				string key = (template != null) ? template.Key : trimmed.Trim('[', ']');
				current = new ComparisonGroup(trimmed, key, offset, (template != null) ? template.TypeCode : 99);
				if (template != null)
				{
					current.CopyFrom(template);
				}
				current.lowerBound = i;
				groups.Add(current);
			}
			else if (current != null && trimmed.Length > 0 && !trimmed.StartsWith(";"))
			{
				current.AddEntry(new InputLine(line, offset, i, state));
			}
			offset += line.Length + 1;
		}
		if (current != null)
		{
			current.upperBound = lines.Count - 1;
			current.RangeEnd = offset - 1;
		}
	}

	private static ComparisonGroup FindTemplate(ComparisonGroup[] templates, string header)
	{
		for (int i = 0; i < templates.Length; i++)
		{
			string name = templates[i].SectionName;
			if (!name.EndsWith("]") ? header.StartsWith(name, StringComparison.OrdinalIgnoreCase) : string.Equals(header, name, StringComparison.OrdinalIgnoreCase))
			{
				return templates[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Pairs sections by key and compares them. Lines only in the project, or only in the scenario,
	/// end as Value3; changed lines as Value1; each group's status follows its lines.
	/// </summary>
	private static void Compare(List<ComparisonGroup> baseGroups, List<ComparisonGroup> groups)
	{
		Dictionary<string, ComparisonGroup> byKey = new Dictionary<string, ComparisonGroup>(StringComparer.OrdinalIgnoreCase);
		foreach (ComparisonGroup group in groups)
		{
			group.SetAllStatus(DragState.Value3);
			group.Status = DragState.Value0;
			if (!byKey.ContainsKey(group.Key))
			{
				byKey.Add(group.Key, group);
			}
		}
		HashSet<ComparisonGroup> paired = new HashSet<ComparisonGroup>();
		foreach (ComparisonGroup group in baseGroups)
		{
			group.SetAllStatus(DragState.Value0);
			ComparisonGroup other;
			if (byKey.TryGetValue(group.Key, out other) && paired.Add(other))
			{
				group.CompareWith(other);
				UpdateStatusFromEntries(group);
				UpdateStatusFromEntries(other);
			}
			else
			{
				group.MarkAllEntries();
				if (group.entries.Count > 0)
				{
					group.Status = DragState.Value3;
				}
			}
		}
		foreach (ComparisonGroup group in groups)
		{
			if (!paired.Contains(group))
			{
				group.MarkAllEntries();
				if (group.entries.Count > 0)
				{
					group.Status = DragState.Value3;
				}
			}
		}
	}

	private static void UpdateStatusFromEntries(ComparisonGroup group)
	{
		foreach (InputLine line in group.entries)
		{
			DragState state = line.GetState();
			if (state == DragState.Value3 || state == DragState.Value1)
			{
				group.UpdateStatus(state);
			}
		}
	}

	/// <summary>Compares the two texts and writes each as RTF with the differences shaded.</summary>
	internal void CompareToRtf(Color backColor, List<InputLine> links, List<string> baseLines, List<ComparisonGroup> baseGroups, List<string> lines, List<ComparisonGroup> groups, out MemoryStream baseStream, out MemoryStream scenarioStream)
	{
		Compare(baseGroups, groups);
		foreach (ComparisonGroup group in baseGroups)
		{
			group.CollectVisibleEntries(links);
		}
		baseStream = BuildRtf(backColor, baseLines, baseGroups);
		scenarioStream = BuildRtf(backColor, lines, groups);
	}

	/// <summary>Writes the project text alone as RTF, with lines flagged by an earlier scan shaded.</summary>
	internal void WriteProjectRtf(Color backColor, List<string> lines, List<InputLine> links, List<ComparisonGroup> sections, out MemoryStream stream)
	{
		foreach (ComparisonGroup group in sections)
		{
			group.CollectVisibleEntries(links);
		}
		stream = BuildRtf(backColor, lines, sections);
	}

	private MemoryStream BuildRtf(Color backColor, List<string> lines, List<ComparisonGroup> groups)
	{
		if (lines == null)
		{
			return null;
		}
		Dictionary<int, InputLine> byLine = new Dictionary<int, InputLine>();
		if (groups != null)
		{
			foreach (ComparisonGroup group in groups)
			{
				foreach (InputLine entry in group.entries)
				{
					byLine[entry.GetLineNumber()] = entry;
				}
			}
		}
		// Colour table: 1 back colour, 2 removed, 3 changed, 4 changed span, 5 match, 6 comment, 7 text.
		Color[] colors = new Color[] { backColor, InputLine.RemovedColor, InputLine.ChangedColor, InputLine.ChangedSpanColor, InputLine.MatchColor, Color.Green, Color.Black };
		StringBuilder rtf = new StringBuilder(lines.Count * 40 + 256);
		rtf.Append("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fmodern ").Append(fontName).Append(";}}{\\colortbl ;");
		foreach (Color color in colors)
		{
			rtf.AppendFormat("\\red{0}\\green{1}\\blue{2};", color.R, color.G, color.B);
		}
		rtf.Append("}\\f0\\fs").Append((int)Math.Round(fontSize * 2f)).Append("\\cf7\\highlight1 ");
		for (int i = 0; i < lines.Count; i++)
		{
			string line = lines[i] ?? string.Empty;
			string trimmed = line.TrimStart();
			InputLine entry;
			if (trimmed.StartsWith("["))
			{
				rtf.Append("\\b ");
				AppendText(rtf, line);
				rtf.Append("\\b0 ");
			}
			else if (trimmed.StartsWith(";"))
			{
				rtf.Append("\\cf6 ");
				AppendText(rtf, line);
				rtf.Append("\\cf7 ");
			}
			else if (byLine.TryGetValue(i, out entry))
			{
				AppendEntry(rtf, entry);
			}
			else
			{
				AppendText(rtf, line);
			}
			if (i < lines.Count - 1)
			{
				rtf.Append("\\par\n");
			}
		}
		rtf.Append("}");
		MemoryStream stream = new MemoryStream();
		byte[] bytes = Encoding.ASCII.GetBytes(rtf.ToString());
		stream.Write(bytes, 0, bytes.Length);
		return stream;
	}

	private static void AppendEntry(StringBuilder rtf, InputLine entry)
	{
		string text = entry.GetText();
		DragState state = entry.GetState();
		if (state == DragState.Value3)
		{
			rtf.Append("\\highlight2 ");
			AppendText(rtf, text);
			rtf.Append("\\highlight1 ");
			return;
		}
		if ((state != DragState.Value1 && state != DragState.Value4) || entry.Spans == null)
		{
			if (state == DragState.Value1)
			{
				rtf.Append("\\highlight3 ");
				AppendText(rtf, text);
				rtf.Append("\\highlight1 ");
			}
			else
			{
				AppendText(rtf, text);
			}
			return;
		}
		string lineColor = (state == DragState.Value1) ? "\\highlight3 " : "\\highlight1 ";
		string spanColor = (state == DragState.Value1) ? "\\highlight4 " : "\\highlight5 ";
		List<LineSpan> spans = new List<LineSpan>(entry.Spans);
		spans.Sort((a, b) => a.GetOffset().CompareTo(b.GetOffset()));
		int position = 0;
		rtf.Append(lineColor);
		foreach (LineSpan span in spans)
		{
			int start = Math.Max(position, Math.Min(text.Length, span.GetOffset() - entry.GetStartOffset()));
			int end = Math.Max(start, Math.Min(text.Length, start + span.GetLength()));
			AppendText(rtf, text.Substring(position, start - position));
			rtf.Append(spanColor);
			AppendText(rtf, text.Substring(start, end - start));
			rtf.Append(lineColor);
			position = end;
		}
		AppendText(rtf, text.Substring(position));
		rtf.Append("\\highlight1 ");
	}

	private static void AppendText(StringBuilder rtf, string text)
	{
		foreach (char c in text)
		{
			if (c == '\\' || c == '{' || c == '}')
			{
				rtf.Append('\\').Append(c);
			}
			else if (c == '\t')
			{
				rtf.Append("\\tab ");
			}
			else if (c > 127)
			{
				rtf.Append("\\u").Append((int)(short)c).Append('?');
			}
			else
			{
				rtf.Append(c);
			}
		}
	}

	/// <summary>Single-report view: marks the sections' lines that equal the defaults, in the background.</summary>
	internal async void MarkDefaultLinesAsync(RichTextBox textBox, NGalleryPanel gallery, List<InputLine> links, List<ComparisonGroup> sections, Action<bool> setEnabled)
	{
		int started = generation;
		try
		{
			await Task.Run(() =>
			{
				foreach (ComparisonGroup group in sections)
				{
					group.ApplyValues();
					group.CollectVisibleEntries(links);
				}
			});
			if (started == generation && !textBox.IsDisposed)
			{
				foreach (ComparisonGroup group in sections)
				{
					group.HighlightChangedEntries(textBox);
				}
				textBox.SelectionLength = 0;
				textBox.SelectionStart = Math.Min(caretPosition, textBox.TextLength);
				ShowSectionStatuses(gallery, sections);
			}
		}
		catch
		{
		}
		finally
		{
			setEnabled(true);
		}
	}

	/// <summary>
	/// Compares the loaded texts in the background and shades both boxes, unless another scenario
	/// was chosen meanwhile.
	/// </summary>
	internal async void CompareAsync(RichTextBox projectBox, RichTextBox scenarioBox, List<InputLine> links, List<ComparisonGroup> projectSections, List<ComparisonGroup> scenarioSections, NGalleryPanel gallery, Func<int, bool> isSelected, Action<bool> setEnabled)
	{
		int started = generation;
		int scenario = scenarioIndex;
		try
		{
			setEnabled(false);
			await Task.Run(() =>
			{
				Compare(projectSections, scenarioSections);
				foreach (ComparisonGroup group in projectSections)
				{
					group.CollectVisibleEntries(links);
				}
			});
			if (started == generation && isSelected(scenario) && !projectBox.IsDisposed && !scenarioBox.IsDisposed)
			{
				foreach (ComparisonGroup group in projectSections)
				{
					group.HighlightChangedEntries(projectBox);
				}
				foreach (ComparisonGroup group in scenarioSections)
				{
					group.HighlightChangedEntries(scenarioBox);
				}
				projectBox.SelectionLength = 0;
				scenarioBox.SelectionLength = 0;
				ShowCompareStatuses(gallery, projectSections, scenarioSections);
			}
		}
		catch
		{
		}
		finally
		{
			setEnabled(true);
		}
	}

	/// <summary>Shows each section's status on its gallery item (the item's label tag is the section name).</summary>
	internal void ShowCompareStatuses(NGalleryPanel gallery, List<ComparisonGroup> projectSections, List<ComparisonGroup> scenarioSections)
	{
		Dictionary<string, DragState> states = new Dictionary<string, DragState>(StringComparer.OrdinalIgnoreCase);
		AddStates(states, projectSections);
		AddStates(states, scenarioSections);
		ApplyStates(gallery, states);
	}

	internal void ShowSectionStatuses(NGalleryPanel gallery, List<ComparisonGroup> sections)
	{
		Dictionary<string, DragState> states = new Dictionary<string, DragState>(StringComparer.OrdinalIgnoreCase);
		foreach (ComparisonGroup group in sections)
		{
			DragState state = group.Status;
			foreach (InputLine line in group.entries)
			{
				if (line.GetState() == DragState.Value4)
				{
					state = DragState.Value4;
					break;
				}
			}
			states[group.SectionName] = state;
		}
		ApplyStates(gallery, states);
	}

	private static void AddStates(Dictionary<string, DragState> states, List<ComparisonGroup> sections)
	{
		if (sections == null)
		{
			return;
		}
		foreach (ComparisonGroup group in sections)
		{
			DragState state;
			if (!states.TryGetValue(group.SectionName, out state) || state == DragState.Value0 || state == DragState.Value2)
			{
				states[group.SectionName] = group.Status;
			}
		}
	}

	private static void ApplyStates(NGalleryPanel gallery, Dictionary<string, DragState> states)
	{
		if (gallery == null)
		{
			return;
		}
		foreach (NGalleryItem item in gallery.Items)
		{
			StatusDetail.SectionGalleryItem sectionItem = item as StatusDetail.SectionGalleryItem;
			string name = item.Label.Tag as string;
			DragState state;
			if (sectionItem != null && name != null && states.TryGetValue(name, out state))
			{
				sectionItem.UpdateStatus(state);
			}
		}
		gallery.Invalidate();
	}

	/// <summary>Drops the results of any scan still running.</summary>
	internal void CancelScans(RichTextBox textBox)
	{
		Interlocked.Increment(ref generation);
		if (textBox != null)
		{
			caretPosition = textBox.SelectionStart;
		}
	}

	/// <summary>Sets the box to the fixed-width font the RTF is written in.</summary>
	internal void ApplyFont(RichTextBox textBox, out Font font)
	{
		font = new Font(fontName, fontSize);
		textBox.Font = font;
	}

	/// <summary>
	/// Shades the lines already marked in the sections. Returns true only when it formatted the
	/// whole text itself, which it does not: headers and comments are left to the caller.
	/// </summary>
	internal bool ShadeMarkedLines(RichTextBox textBox, List<ComparisonGroup> sections)
	{
		if (sections == null)
		{
			return false;
		}
		foreach (ComparisonGroup group in sections)
		{
			group.HighlightChangedEntries(textBox);
		}
		textBox.SelectionLength = 0;
		return false;
	}
}
