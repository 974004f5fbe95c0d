/*
 * Reads and writes a report item's time-series export settings through caller-supplied accessors,
 * and exports each named series in the chosen format. The format code lives in
 * reportItem.PendingCount, from 0 to 5 matching the Format constants, and the series names live in
 * PendingNames. ExportAll loads each series into the main form's graph and builds its data. It
 * then saves the data to a file named by GetFileName, or hands it to the script link for format 5,
 * and collects any problems as text.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Timeseries;

internal class TsExportOptions
{
	private const string FormatKey = "TS Format";

	private const string LocationKey = "TS location";

	private const string PathKey = "TS Path";

	private const string ExportOptionKey = "Export TS Option";

	private const int FormatTsb = 0;

	private const int FormatTsf = 1;

	private const int FormatMdb = 2;

	private const int FormatXls = 3;

	private const int FormatXml = 4;

	internal const int FormatLink = 5;

	private ReportItem reportItem;

	/// <summary>
	/// One-based positions into GigaChart.SourceNames(); GetExportColumnNames subtracts one before
	/// indexing.
	/// </summary>
	private static readonly int[] SourceIndexes = new int[5] { 1, 2, 4, 9, 11 };

	internal static string[] GetExportColumnNames()
	{
		int num = SourceIndexes.Length;
		// One extra slot holds a trailing localized column, so five indexes give six names:
		// names[0] is SourceNames()[0], names[4] is SourceNames()[10] and names[5] is the
		// localized text.
		string[] names = new string[num + 1];
		num = 0;
		while (num < SourceIndexes.Length)
		{
			names[num] = GigaChart.SourceNames()[SourceIndexes[num] - 1];
			num++;
		}
		names[num] = Localizer2.GetLocalizedString("6091");
		return names;
	}

	internal TsExportOptions(ReportItem item)
	{
		reportItem = item;
	}

	internal void LoadSettings(Func<string, string, string, string> readValue, string section)
	{
		// A missing or non-numeric format value yields 0.
		reportItem.PendingCount = AppHelpers.ToIntOrZero(readValue(section, "TS Format", "0"));
		string path = readValue(section, "TS Path", string.Empty);
		if (!string.IsNullOrEmpty(path) && path.EndsWith(".tsl"))
		{
			reportItem.ScriptLink.LoadFromFile(path);
		}
		path = readValue(section, "TS location", "");
		ParseNames(path);
		path = ExportOption.Replace.ToString();
		path = readValue(section, "Export TS Option", path);
		// An unknown stored option falls back to Replace instead of throwing.
		try
		{
			reportItem.ExportMode = (ExportOption)Enum.Parse(typeof(ExportOption), path);
		}
		catch
		{
			reportItem.ExportMode = ExportOption.Replace;
		}
	}

	private void ParseNames(string names)
	{
		char[] separator = new char[1] { ',' };
		reportItem.PendingNames.Clear();
		if (names == null || names.Length <= 0)
		{
			return;
		}
		// Empty pieces are dropped and each kept piece is trimmed, so "a, b,,c" becomes a, b and
		// c; a null or empty string leaves the list cleared.
		string[] array = names.Split(separator, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < array.Length; i++)
		{
			reportItem.PendingNames.Add(array[i].Trim());
		}
	}

	internal void SaveSettings(Action<string, string, string> writeValue, string section)
	{
		writeValue(section, "TS Format", reportItem.PendingCount.ToString());
		// The script path is written only for format 5, so for other formats any path stored
		// earlier stays as it was.
		if (reportItem.PendingCount == 5)
		{
			writeValue(section, "TS Path", reportItem.ScriptLink.FilePath);
		}
		writeValue(section, "TS location", reportItem.JoinNames(reportItem.PendingNames));
		writeValue(section, "Export TS Option", reportItem.ExportMode.ToString());
	}

	internal void ExportAll(ReportItem item, string folder, StringBuilder errors, bool showMessages, IExporter exporter)
	{
		StringBuilder stringBuilder = new StringBuilder();
		FormMain formMain = AppContext.MainForm;
		try
		{
			// Returning here, or at the Stage check below, skips the final step that copies
			// collected messages into errors.
			if (item.PendingNames.Count == 0)
			{
				return;
			}
			formMain.Graph.SelectObjectiveTabIfScatter();
			for (int i = 0; i < item.PendingNames.Count; i++)
			{
				string fileName = GetFileName(item.PendingNames[i]);
				try
				{
					// A series that cannot be loaded is skipped, but a null snapshot or one with a
					// nonzero Stage ends the whole export.
					if (!formMain.Graph.TryLoadFunctionSnapshot(item.PendingNames[i], stringBuilder, out var favorite))
					{
						continue;
					}
					if (favorite == null || favorite.Stage != 0)
					{
						return;
					}
					FileType fileType = formMain.Graph.BuildFileType(useSubset: false);
					if (fileType == null || fileType.IsEmpty())
					{
						continue;
					}
					if (exporter != null)
					{
						exporter.ExportAs(fileType, item.PendingNames[i]);
					}
					// The format comes from this object's reportItem, while the script link comes
					// from the item argument.
					if (reportItem.PendingCount == 5)
					{
						if (item.ScriptLink == null)
						{
							continue;
						}
						item.ScriptLink.ErrorMsg = null;
						item.ScriptLink.ShowMsg = showMessages;
						item.ScriptLink.ExportAll(item, fileType);
						if (string.IsNullOrEmpty(item.ScriptLink.ErrorMsg))
						{
							continue;
						}
						// Script link errors go to errors when it is supplied, and otherwise to a
						// message box only when showMessages is set.
						if (errors != null)
						{
							errors.AppendLine(item.ScriptLink.ErrorMsg);
						}
						else if (showMessages)
						{
							FormMessage.ShowTextWithIcon(item.ScriptLink.ErrorMsg, MessageBoxIcon.Hand);
						}
						continue;
					}
					// folder is concatenated as it is, so it must already end with a path
					// separator.
					string filePath = folder + fileName;
					if (reportItem.PendingCount == 1)
					{
						formMain.Graph.SaveFileByFormat(fileType, filePath, 2);
						continue;
					}
					if (reportItem.PendingCount == 0)
					{
						formMain.Graph.SaveFileByFormat(fileType, filePath, 1);
						continue;
					}
					if (reportItem.PendingCount == 2)
					{
						formMain.Graph.SaveFileByFormat(fileType, filePath, 4);
						continue;
					}
					if (reportItem.PendingCount == 4)
					{
						string templateName = ReadingsXmlFile.BuildIniTemplate(formMain.Graph.functionTypes);
						if (!string.IsNullOrEmpty(templateName))
						{
							filePath = folder + templateName + ".xml";
						}
						formMain.Graph.SaveFileByFormat(fileType, filePath, 11);
						continue;
					}
					if (reportItem.PendingCount == 3)
					{
						// When the workbook export fails, a second note is added if no file was
						// left at the path.
						if (AccessDatabase.ExportSeriesToWorkbook(fileType, filePath))
						{
							continue;
						}
						stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("5213"), filePath));
						if (File.Exists(filePath))
						{
							continue;
						}
						stringBuilder.AppendLine(Localizer2.GetLocalizedString("4775"));
					}
					else
					{
						// Format codes outside 0 to 5 reach this branch and are reported together
						// with the intended path.
						stringBuilder.AppendLine(Localizer2.GetLocalizedString("5301") + "\r\n" + filePath);
					}
				}
				catch (Exception ex2)
				{
					// A failure on one series is recorded with its file name, and the loop moves
					// on to the next series.
					stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("5213"), fileName) + ex2.Message);
				}
			}
		}
		catch (Exception ex)
		{
			stringBuilder.AppendLine(ex.Message);
			stringBuilder.AppendLine(ex.StackTrace);
		}
		string messages = stringBuilder.ToString();
		// When errors is null, the collected messages are not reported.
		if (!string.IsNullOrEmpty(messages) && errors != null)
		{
			errors.AppendLine(Localizer2.GetLocalizedString("5302"));
			errors.AppendLine();
			errors.AppendLine(messages);
		}
	}

	/// <summary>
	/// For example, "Inflow" with format 1 gives "Inflow.tsf"; format 5 or any unknown code returns
	/// the name unchanged.
	/// </summary>
	private string GetFileName(string name)
	{
		string fileName = name;
		if (reportItem.PendingCount == 1)
		{
			fileName += ".tsf";
		}
		else if (reportItem.PendingCount == 0)
		{
			fileName += ".tsb";
		}
		else if (reportItem.PendingCount == 2)
		{
			fileName += ".mdb";
		}
		else if (reportItem.PendingCount == 4)
		{
			fileName += ".xml";
		}
		else if (reportItem.PendingCount == 3)
		{
			fileName += ".xls";
		}
		return fileName;
	}
}
