/*
 * Holds the list of ReportItem objects and moves it between settings files, project files and the
 * running program. Reports are stored as an index list (Report0, Report1 and so on under
 * "Reports") plus one "Report-<Name>" section per item, which the item reads and writes itself.
 * Loading first tries a single report held in the "Reporting" section and uses the indexed layout
 * only when that is absent. WriteAllLogs runs the auto-report items and sends their combined logs
 * either to a message or to the realtime run log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PCSWMM.Scripts;

public partial class ReportManager
{
    internal const string SettingsSection = "Reporting";
    private const string sectionKeyReports = "Reports";
    private const string sectionKeyReportName = "Report-";
    private const string sectionKeyReport = "Report";

    private List<ReportItem> reportItems;
    internal DateTime modifiedTime;
    internal DateTime savedTime;

    public ReportManager()
    {
        reportItems = new List<ReportItem>();
    }

    public void WriteAllLogs(bool stopAndMessage)
    {
        // Null items and items with AutoReport off are skipped.
        var enabledItems = reportItems.Where(item => item != null && item.AutoReport).ToList();
        WriteReportLogs(enabledItems, stopAndMessage);
    }

    internal void WriteReportLogs(List<ReportItem> items, bool stopAndMessage)
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        foreach (ReportItem item in items)
        {
            if (item == null)
                continue;

            // Items run in list order, and only an item that leaves a non-empty Log adds a block,
            // headed by the item name and the colon separator.
            item.Run();
            string log = item.Log;
            if (!string.IsNullOrEmpty(log))
            {
                stringBuilder.AppendLine("\r\n\r\n" + item.Name + AppConstants.ColonSeparator() + "\r\n\r\n");
                stringBuilder.AppendLine(log);
            }
        }

        if (stringBuilder.Length > 0)
        {
            FormMain form = AppContext.MainForm;
            // With stopAndMessage the text is shown through WriteLogMessage. Otherwise it goes to
            // the realtime run manager's log only when that manager exists and its bool_0 is true,
            // and in any other case it is written nowhere.
            if (stopAndMessage)
            {
                form.WriteLogMessage(stringBuilder.ToString(), AppConstants.ApplicationTitle);
            }
            else if (form.GetRealtimeRunManager() != null && form.GetRealtimeRunManager().bool_0)
            {
                form.GetRealtimeRunManager().WriteLog("\r\n" + Localizer2.GetLocalizedString("6207") + "\r\n" + stringBuilder.ToString());
            }
        }
    }

    public void Load(string filename)
    {
        modifiedTime = default;
        if (System.IO.File.Exists(filename))
        {
            // A file with a non-empty "Report Folder" in the "Reporting" section is read as one
            // report, and the indexed layout is then not read.
            if (ReadSectionInf(filename))
                return;

            LoadReports(new IniFile(filename));
        }
    }

    private void LoadReports(IniFile ini)
    {
        int i = 0;
        reportItems.Clear();
        string item;
        // Reads Report0, Report1 and so on until the first missing or empty name, so a gap in the
        // numbering ends the list.
        while (!string.IsNullOrEmpty(item = ini.ReadSetting(sectionKeyReports, sectionKeyReport + i + "", string.Empty))) {
            reportItems.Add(new ReportItem(item));
            i++;
        }

        i = 0;
        for (; i < reportItems.Count; i++) {
            // Settings load only after all names are read; a report named Daily reads the section
            // "Report-Daily".
            reportItems[i].LoadSettings(ini.ReadSetting, sectionKeyReportName + reportItems[i].Name);
        }
    }

    internal void ImportReports(ProjectFile project)
    {
        reportItems.Clear();
        foreach (string item in project.GetStoredReportNames())
        {
            // The first empty name ends the import, so any names after it are not added.
            if (string.IsNullOrEmpty(item))
                break;
            reportItems.Add(new ReportItem(item));
        }

        for (int i = 0; i < reportItems.Count; i++)
        {
            reportItems[i].LoadSettings(project.ReadReportValue, sectionKeyReportName + reportItems[i].Name);
        }
    }

    private bool ReadSectionInf(string filename)
    {
        IniFile readIniClass = new IniFile(filename);
        if (!string.IsNullOrEmpty(readIniClass.ReadSetting(SettingsSection, "Report Folder", "")))
        {
            // The single item is named "Report" and reads its settings straight from the
            // "Reporting" section.
            ReportItem item = new ReportItem(sectionKeyReport);
            item.LoadSettings(readIniClass.ReadSetting, SettingsSection);
            readOptionsByAlphabet(readIniClass, item);
            reportItems.Clear();
            reportItems.Add(item);
            return true;
        }

        return false;
    }

    private void readOptionsByAlphabet(IniFile readIniClass, ReportItem reportItem)
    {
        string sectionKeyOption = "FTS Location";
        reportItem.SensorIndex.Clear();
        int optionIndex = 0;
        string alphabetOption;
        // Reads keys "0", "1" and so on under "FTS Location" until one is missing or empty,
        // mapping each value to its key index. A repeated value keeps its first index: 0=A, 1=B,
        // 2=A gives A at 0 and B at 1.
        while (!string.IsNullOrEmpty(alphabetOption = readIniClass.ReadSetting(sectionKeyOption, "" + optionIndex, string.Empty))) {
            if (!reportItem.SensorIndex.ContainsKey(alphabetOption))
                reportItem.SensorIndex.Add(alphabetOption, optionIndex);
            optionIndex++;
        }
    }

    public void SaveReportsTo(ProjectFile project, int sectionKey)
    {
        for (int i = 0; i < reportItems.Count; i++) {
            // A null item stores a null name under its index, and its settings step below is
            // skipped.
            project.AddRecord(sectionKey, sectionKeyReport + i, reportItems[i]?.Name);
        }

        // write the 'Report-'Variable' settings
        for (int i = 0; i < reportItems.Count; i++) {
            reportItems[i]?.SaveSettings(project.AddTypedRecord, sectionKeyReportName + reportItems[i].Name);
        }
    }

    public void Save(string filename)
    {
        // Nothing is written unless the file already exists.
        if (System.IO.File.Exists(filename))
        {
            IniFile ini = new IniFile(filename);
            // write the variables in the Report Items
            for (int i = 0; i < reportItems.Count; i++) {
                ini.WriteSetting(sectionKeyReports, sectionKeyReport + i + "", reportItems[i]?.Name);
            }

            // write the 'Report-'Variable' settings
            for (int i = 0; i < reportItems.Count; i++) {
                reportItems[i]?.SaveSettings(ini.WriteSetting, sectionKeyReportName + reportItems[i].Name);
            }
        }
    }

    public void ClearReports()
    {
        if (reportItems != null && reportItems.Count > 0)
            reportItems.Clear();
    }

    internal List<IFileItem> GetFileItems()
    {
        // Each ReportItem is handed out as an IFileItem, in list order.
        return reportItems?.Select(item => (IFileItem)item).ToList();
    }

    internal void SetFileItems(List<IFileItem> items)
    {
        reportItems.Clear();
        for (int i = 0; i < items.Count; i++)
        {
            // Entries that are not ReportItem instances, nulls included, are dropped.
            ReportItem item = items[i] as ReportItem;
            if (item != null)
                reportItems.Add(item);
        }
    }

    internal ReportItem FindReport(string reportName)
    {
        // Names are compared ignoring case and surrounding whitespace; the first match is
        // returned, or null when none matches.
        return reportItems?.FirstOrDefault(item => AppHelpers.EqualsIgnoreCaseTrimmed(item.Name, reportName));
    }
}
