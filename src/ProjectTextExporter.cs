/*
 * Builds the text of a project input file as an in-memory list of lines, then writes that list out
 * or turns it into key/value entries. Each Write*Section method appends one bracketed section. It
 * records the caller's section index in sectionIndexes, but only when the section was written.
 * SaveToFile overwrites a file and AppendToFile extends an existing one, and both clear the buffer
 * once written. ExportProfiles and AddProfilesHeader instead turn the buffered lines into numbered
 * key/value text. Virtual hooks let subclasses add header text, label columns, extra lines or line
 * filtering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PCSWMM;
using PCSWMM.EPANET;
using TatukGIS.NDK;

public class ProjectTextExporter
{
	protected FormMain mainForm;

	private TBaseProject project;

	internal List<string> lines;

	/// <summary>
	/// This is filled only by AddLineWithTag, so it can hold fewer entries than lines. It stays
	/// null until ResetBuffers or AddLineWithTag creates it.
	/// </summary>
	internal List<int> lineTags;

	internal List<int> sectionIndexes;

	private char separator;

	internal char ColumnSeparator()
	{
		return this.separator;
	}

	internal int LineCount()
	{
		// Returns 0 instead of throwing when the buffer is null.
		bool hasLines = this.lines != null;
		int count;
		if (hasLines)
		{
			count = this.lines.Count;
		}
		else
		{
			count = 0;
		}
		return count;
	}

	internal string title = string.Empty;

	public ProjectTextExporter(TBaseProject baseProject)
	{
		this.project = baseProject;
		this.lines = new List<string>();
		this.mainForm = AppContext.MainForm;
		// Every column gap written by this exporter uses this separator: a tab when the flag is
		// set, otherwise one space.
		bool useTabs = this.mainForm.bool_18;
		if (useTabs)
		{
			this.separator = '\t';
		}
		else
		{
			this.separator = ' ';
		}
		this.sectionIndexes = new List<int>();
	}

	internal void SyncMapExtent()
	{
		try
		{
			bool noProject = this.project == null;
			if (!noProject)
			{
				// The map extent is only refreshed for the project shown in the main form. Any
				// exception is swallowed, so the export goes on with the stored MapDimension.
				bool isActiveProject = this.project == this.mainForm.GetActiveProject();
				if (isActiveProject)
				{
					TGIS_Extent extent;
					bool hasExtent = this.mainForm.TryGetLayersExtent(out extent, true, false);
					if (hasExtent)
					{
						this.project.MapDimension.UpperRight.X = extent.XMax;
						this.project.MapDimension.UpperRight.Y = extent.YMax;
						this.project.MapDimension.LowerLeft.X = extent.XMin;
						this.project.MapDimension.LowerLeft.Y = extent.YMin;
					}
				}
			}
		}
		catch
		{
		}
	}

	public virtual List<string> CreateExtraLines(bool option)
	{
		return null;
	}

	public virtual bool ShouldSkipLine(string line)
	{
		return false;
	}

	internal static bool IsNonZeroValue(string value)
	{
		// Only the exact string "0" counts as zero, so "0.0" or " 0" are treated as non-zero.
		return !string.IsNullOrEmpty(value) && value != "0";
	}

	protected void WriteTitleSection(int sectionIndex)
	{
		string item = "[TITLE]";
		this.AddLine(item);
		this.WriteHeaderExtras();
		// The section index is recorded even when there are no notes, so the [TITLE] header is
		// always counted.
		bool hasNotes = this.project.NotesObj.Lines != null && this.project.NotesObj.Lines.Count > 0;
		if (hasNotes)
		{
			for (int i = 0; i < this.project.NotesObj.Lines.Count; i++)
			{
				this.AddLine(this.project.NotesObj.Lines[i]);
			}
		}
		this.sectionIndexes.Add(sectionIndex);
	}

	internal virtual void WriteHeaderExtras()
	{
	}

	protected void WriteBackdropSection(int sectionIndex)
	{
		// The whole section, including its blank separator lines and index entry, is skipped when
		// no backdrop file is set.
		bool hasBackdrop = !string.IsNullOrEmpty(this.project.Backdrop.Filename);
		if (hasBackdrop)
		{
			int decPlaces = this.project.GetCoordinateDigits();
			this.AddLine("");
			string item = "[BACKDROP]";
			this.AddLine(item);
			this.AddLine(string.Format("FILE            \t\"{0}\"", this.project.Backdrop.Filename));
			string dimensionsLine = "DIMENSIONS      ";
			// Coordinates are rounded to the project's coordinate digits and formatted with the
			// invariant culture, so the decimal mark is always '.'. Each one is padded to a
			// 16-wide field.
			dimensionsLine += this.ColumnSeparator() + SwmmInputWriter.PadField(16, Math.Round(this.project.Backdrop.LowerLeft.X, decPlaces).ToString(System.Globalization.CultureInfo.InvariantCulture), 0, 0);
			dimensionsLine += this.ColumnSeparator() + SwmmInputWriter.PadField(16, Math.Round(this.project.Backdrop.LowerLeft.Y, decPlaces).ToString(System.Globalization.CultureInfo.InvariantCulture), 0, 0);
			dimensionsLine += this.ColumnSeparator() + SwmmInputWriter.PadField(16, Math.Round(this.project.Backdrop.UpperRight.X, decPlaces).ToString(System.Globalization.CultureInfo.InvariantCulture), 0, 0);
			dimensionsLine += this.ColumnSeparator() + SwmmInputWriter.PadField(16, Math.Round(this.project.Backdrop.UpperRight.Y, decPlaces).ToString(System.Globalization.CultureInfo.InvariantCulture), 0, 0);
			this.AddLine(dimensionsLine);
			this.AddLine(string.Empty);
			this.sectionIndexes.Add(sectionIndex);
		}
	}

	protected void WriteLabelsSection(int sectionIndex)
	{
		int count = this.project.Labels.Count;
		bool hasLabels = count > 0;
		if (hasLabels)
		{
			int decPlaces = this.project.GetCoordinateDigits();
			this.AddLine("");
			string item = "[LABELS]";
			this.AddLine(item);
			// TProject2 gets a fixed column header. Other projects use a localized format string,
			// with the separator as argument {0}.
			string line = (this.project is TProject2) ? (";X-Coord        " + this.ColumnSeparator().ToString() + "Y-Coord         " + this.ColumnSeparator().ToString() + "Label & Anchor Node") : string.Format(Localizer2.GetLocalizedString("8724"), this.ColumnSeparator());
			this.AddLine(line);
			for (int i = 0; i < count; i++)
			{
				TMapLabel label = this.project.GetLabelAt(i);
				// Each row holds X, Y, the label text in double quotes, the anchor node (empty
				// when null) and then the subclass extra text, which is appended with no separator
				// in between.
				line = SwmmInputWriter.PadField(16, Math.Round(label.X, decPlaces).ToString(System.Globalization.CultureInfo.InvariantCulture), 0, 0) + this.ColumnSeparator().ToString() + SwmmInputWriter.PadField(16, Math.Round(label.Y, decPlaces).ToString(System.Globalization.CultureInfo.InvariantCulture), 0, 0) + this.ColumnSeparator().ToString() + "\"" + label.Text + "\"" + this.ColumnSeparator().ToString() + this.GetAnchorNode(label) + this.GetLabelExtra(label);
				this.AddLine(line);
			}
			this.AddLine(string.Empty);
			this.sectionIndexes.Add(sectionIndex);
		}
	}

	private string GetAnchorNode(TMapLabel label)
	{
		return (label.AnchorNode != null) ? label.AnchorNode : string.Empty;
	}

	protected virtual string GetLabelExtra(TMapLabel label)
	{
		return string.Empty;
	}

	internal void ResetBuffers()
	{
		// All three buffers end up non-null and empty, whatever state they were in before.
		bool noLines = this.lines == null;
		if (noLines)
		{
			this.lines = new List<string>();
		}
		else
		{
			this.lines.Clear();
		}
		bool noSectionIndexes = this.sectionIndexes == null;
		if (noSectionIndexes)
		{
			this.sectionIndexes = new List<int>();
		}
		else
		{
			this.sectionIndexes.Clear();
		}
		bool noLineTags = this.lineTags == null;
		if (noLineTags)
		{
			this.lineTags = new List<int>();
		}
		else
		{
			this.lineTags.Clear();
		}
	}

	internal void AddLine(string line)
	{
		this.lines.Add(line);
	}

	internal void AddLineWithTag(string line, int tag)
	{
		// Tags stay aligned with lines by position only if every line since the last reset went
		// through this method.
		this.lines.Add(line);
		bool noLineTags = this.lineTags == null;
		if (noLineTags)
		{
			this.lineTags = new List<int>();
		}
		this.lineTags.Add(tag);
	}

	internal static string JoinLines(List<string> source, out int commentCount)
	{
		commentCount = 0;
		bool noSource = source == null;
		string result;
		if (noSource)
		{
			result = null;
		}
		else
		{
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < source.Count; i++)
			{
				// A null entry adds just a line break. It is not counted, because only lines
				// starting with ';' count as comments.
				stringBuilder.AppendLine(source[i]);
				bool isComment = source[i] != null && source[i].Length > 0 && source[i][0] == ';';
				if (isComment)
				{
					commentCount++;
				}
			}
			result = stringBuilder.ToString();
		}
		return result;
	}

	protected void SaveToFile(string path, bool showProgress = true, bool clearAfter = true)
	{
		string directoryName = Path.GetDirectoryName(path);
		bool missingFolder = !Directory.Exists(directoryName);
		if (missingFolder)
		{
			Directory.CreateDirectory(directoryName);
		}
		// The read-only flag is cleared first because FileMode.Create overwrites the file in
		// place.
		AppHelpers.ClearReadOnly(path);
		bool flag2 = showProgress;
		if (flag2)
		{
			this.mainForm.SetProgressBar(Localizer2.GetLocalizedString("2705"), this.lines.Count);
		}
		using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
		{
			using (StreamWriter streamWriter = AppHelpers.CreateStreamWriter(fileStream))
			{
				// A progress step fires when the counter passes Count/100. For 1000 lines that is
				// every 11 lines, and under 100 lines it is every line.
				int progressStep = this.lines.Count / 100;
				int sinceStep = 0;
				for (int i = 0; i < this.lines.Count; i++)
				{
					streamWriter.WriteLine(this.lines[i]);
					sinceStep++;
					bool stepNow = showProgress && sinceStep > progressStep;
					if (stepNow)
					{
						sinceStep = 0;
						this.mainForm.Step(i);
					}
				}
				bool flag4 = showProgress;
				if (flag4)
				{
					this.mainForm.CloseBar();
				}
				streamWriter.Close();
				fileStream.Close();
			}
		}
		bool flag5 = clearAfter;
		if (flag5)
		{
			// Only the lines are cleared; sectionIndexes and lineTags keep their contents.
			this.lines.Clear();
		}
	}

	protected void AppendToFile(string path)
	{
		// When the path is empty or the file does not exist, nothing is written and the buffer is
		// left as it was.
		bool fileExists = !string.IsNullOrEmpty(path) && File.Exists(path);
		if (fileExists)
		{
			using (FileStream fileStream = new FileStream(path, FileMode.Append, FileAccess.Write))
			{
				using (StreamWriter streamWriter = AppHelpers.CreateStreamWriter(fileStream))
				{
					for (int i = 0; i < this.lines.Count; i++)
					{
						streamWriter.WriteLine(this.lines[i]);
					}
				}
			}
			this.lines.Clear();
		}
	}

	internal void ExportProfiles(Action<string, string> setValue)
	{
		bool noSetter = setValue == null;
		if (!noSetter)
		{
			string keyPrefix = "EPANETProfile";
			for (int i = 0; i < this.lines.Count; i++)
			{
				// Keys run EPANETProfile0, EPANETProfile1 and so on, in buffer order, with each
				// line as the value.
				setValue.Invoke(keyPrefix + i.ToString(), this.lines[i]);
			}
		}
	}

	internal void AddProfilesHeader()
	{
		string keyPrefix = "Location";
		string item = "[PROFILES]";
		for (int i = 0; i < this.lines.Count; i++)
		{
			// A line "abc" at index 0 becomes "Location0=abc". The header is inserted only after
			// numbering, so the numbers start at 0 and the header carries no key.
			this.lines[i] = keyPrefix + i.ToString() + "=" + this.lines[i];
		}
		this.lines.Insert(0, item);
	}
}
