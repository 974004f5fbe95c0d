/*
 * Holds 42 folder paths, one per numbered slot, loaded from and saved to an INI file's Locations
 * section or a project's records. LoadPaths and ApplyOverrides fill every slot, falling back to a
 * base directory. GetPath returns a slot only while its folder exists on disk. SetPath normalizes
 * the trailing backslash and, on a real change, stores the path and triggers a save through the
 * main form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

public partial class LocationPaths
{
    /// <summary>
    /// Indexed by the LocationSlot constants; its length of 42 bounds every loop and range check
    /// below.
    /// </summary>
    private string[] paths;

    private const string SectionName = "Locations";

    private const int SlotCount = 42;

    /// <summary>
    /// Named indices into paths, 0 through 41, one per slot counted by SlotCount.
    /// </summary>
    internal const int LocationSlot0 = 0;

    internal const int LocationSlot1 = 1;

    internal const int LocationSlot2 = 2;

    internal const int LocationSlot3 = 3;

    internal const int LocationSlot4 = 4;

    internal const int LocationSlot5 = 5;

    internal const int LocationSlot6 = 6;

    internal const int LocationSlot7 = 7;

    internal const int LocationSlot8 = 8;

    internal const int LocationSlot9 = 9;

    internal const int LocationSlot10 = 10;

    internal const int LocationSlot11 = 11;

    internal const int LocationSlot12 = 12;

    internal const int LocationSlot13 = 13;

    internal const int LocationSlot14 = 14;

    internal const int LocationSlot15 = 15;

    internal const int LocationSlot16 = 16;

    internal const int LocationSlot17 = 17;

    internal const int LocationSlot18 = 18;

    internal const int LocationSlot19 = 19;

    internal const int LocationSlot20 = 20;

    internal const int LocationSlot21 = 21;

    internal const int LocationSlot22 = 22;

    internal const int LocationSlot23 = 23;

    internal const int LocationSlot24 = 24;

    internal const int LocationSlot25 = 25;

    internal const int LocationSlot26 = 26;

    internal const int LocationSlot27 = 27;

    internal const int LocationSlot28 = 28;

    internal const int LocationSlot29 = 29;

    internal const int LocationSlot30 = 30;

    internal const int LocationSlot31 = 31;

    internal const int LocationSlot32 = 32;

    internal const int LocationSlot33 = 33;

    internal const int LocationSlot34 = 34;

    internal const int LocationSlot35 = 35;

    internal const int LocationSlot36 = 36;

    internal const int LocationSlot37 = 37;

    internal const int LocationSlot38 = 38;

    internal const int LocationSlot39 = 39;

    internal const int LocationSlot40 = 40;

    internal const int LocationSlot41 = 41;

    public LocationPaths()
    {
        paths = new string[42];
    }

    public void ResetPaths()
    {
        // Replacing the array clears every slot to null.
        paths = new string[42];
    }

    public void LoadPaths(ProjectFile project = null)
    {
        FormMain mainForm = AppContext.MainForm;
        string text;
        string pathToSettings;
        // The project's INI file is used when it exists on disk; otherwise the radar data output
        // file is used. Without a shape file the method returns and leaves every slot untouched.
        if (project != null && System.IO.File.Exists(project.IniFilePath))
        {
            text = project.IniFilePath;
            pathToSettings = project.BaseDirectory;
        }
        else
        {
            if (!mainForm.radarDataManager.HasShapeFile())
            {
                return;
            }
            text = mainForm.radarDataManager.OutputPath;
            pathToSettings = System.IO.Path.GetDirectoryName(mainForm.radarDataManager.OutputPath);
        }
        IniFile iniFile = new IniFile(text);
        for (int i = 0; i < paths.Length; i++)
        {
            // Keys are the slot numbers "0" to "41". A missing or empty value falls back to the
            // settings file's directory.
            text = iniFile.ReadSetting("Locations", i.ToString() ?? "", "");
            if (string.IsNullOrEmpty(text))
            {
                text = pathToSettings;
            }
            paths[i] = text;
        }
    }

    internal void ApplyOverrides(ProjectFile project, Dictionary<string, string> overrides)
    {
        int num = 0;
        while (num < paths.Length)
        {
            // Every slot is first reset to the project base directory, so slots not named in
            // overrides end up there.
            paths[num] = project.BaseDirectory;
            num++;
        }
        foreach (KeyValuePair<string, string> item in overrides)
        {
            num = AppHelpers.ToIntOrZero(item.Key);
            // Keys outside 0 to 41 are ignored.
            if (num >= 0 && num < paths.Length)
            {
                paths[num] = item.Value;
            }
        }
    }

    public void SaveToProject(ProjectFile project, int section)
    {
        for (int i = 0; i < paths.Length; i++)
        {
            // Each slot is stored as a record in the caller's section, keyed by its slot number.
            project.AddRecord(section, i.ToString() ?? "", paths[i]);
        }
    }

    public void SaveToFile(string fileName)
    {
        IniFile iniFile = new IniFile(fileName);
        for (int i = 0; i < paths.Length; i++)
        {
            iniFile.WriteSetting("Locations", i.ToString() ?? "", paths[i]);
        }
    }

    public string GetPath(int index)
    {
        string result = string.Empty;
        try
        {
            // An out-of-range index, an empty slot, a folder that does not exist, or any exception
            // all give the empty string.
            if (paths != null && index >= 0 && index < paths.Length)
            {
                string path = paths[index];
                if (string.IsNullOrEmpty(path))
                {
                    return result;
                }
                if (System.IO.Directory.Exists(path))
                {
                    return path;
                }
            }
        }
        catch
        {
        }
        return result;
    }

    public void SetPath(int index, string path)
    {
        try
        {
            if (index >= 0 && index < paths.Length)
            {
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
                // A trailing backslash is added only to paths longer than three characters, so
                // "C:\" stays as is and "D:\Data" becomes "D:\Data\".
                if (path.Length > 3 && !path.EndsWith("\\"))
                {
                    path += "\\";
                }
                // The slot is updated and the main form's SaveAll runs only when
                // AppHelpers.EqualsIgnoreCaseTrimmed reports a difference. Any exception is
                // swallowed.
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(paths[index], path))
                {
                    paths[index] = path;
                    AppContext.MainForm.SaveAll();
                }
            }
        }
        catch
        {
        }
    }
}
