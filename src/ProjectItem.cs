/*
 * Represents a file item whose Kind and BaseName are recomputed from the file extension and name
 * each time FilePath is set. BaseName serves as the default display name, the ToString text, and
 * the registry key under which the tab colour is persisted. The constructor picks a fixed tab
 * colour for two kinds and a default colour for every other kind.
 */
using PCSWMM;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public partial class ProjectItem {
    private string baseName;
    private string filePath;
    private ReportSection kind;
    private string displayName;
    private Color tabColor;

    internal string BaseName 
    {
        get 
        {
            return baseName;
        }
    }

    public string FilePath 
    {
        get 
        {
            return filePath;
        }
        set 
        {
            // Setting the path always reruns DetectKind. SetFilePathOnly is the way to change the
            // path while keeping Kind and BaseName.
            filePath = value;
            DetectKind();
        }
    }

    public ReportSection Kind 
    {
        get 
        {
            return kind;
        }
    }

    internal string DisplayName 
    {
        get 
        {
            // Falls back to BaseName on the first read and caches it, so a later FilePath change
            // does not change the display name.
            if (displayName == null) 
            {
                displayName = BaseName;
            }
            return displayName;
        }
        set 
        {
            // Null or empty values are ignored, so the display name keeps its current text.
            if (string.IsNullOrEmpty(value)) 
            {
                return;
            }
            displayName = value;
        }
    }

    public Color TabColor 
    {
        get 
        {
            return tabColor;
        }
        protected set 
        {
            tabColor = value;
        }
    }

    internal ProjectItem(string path) 
    {
        FilePath = path;
        if (Kind == ReportSection.Value2) 
        {
            TabColor = Color.FromArgb(183, 71, 42);
            return;
        }
        if (Kind == ReportSection.Value3) 
        {
            TabColor = Color.FromArgb(33, 115, 70);
            return;
        }
        TabColor = AppHelpers.DefaultColors()[0];
    }

    /// <summary>
    /// Kind and BaseName stay as derived from the earlier path.
    /// </summary>
    internal void SetFilePathOnly(string path) 
    {
        filePath = path;
    }

    private void DetectKind() 
    {
        try 
        {
            // With an empty path, baseName keeps any earlier value and the kind becomes Value5.
            if (string.IsNullOrEmpty(FilePath)) 
            {
                kind = ReportSection.Value5;
                return;
            }
            baseName = Path.GetFileNameWithoutExtension(FilePath);
            // The extension is lower-cased, so "C:\m\Model.INP" gives baseName "Model" and kind
            // Value0.
            string extension = Path.GetExtension(FilePath).ToLower();
            if (extension == ".inp") 
            {
                kind = ReportSection.Value0;
            }
            else if (extension == ".tsp") 
            {
                kind = ReportSection.Value3;
            }
            else if (extension == ".rap") 
            {
                kind = ReportSection.Value2;
            }
            else if (extension == ".pcz") 
            {
                kind = ReportSection.Value4;
            }
            else 
            {
                kind = ReportSection.Value5;
            }
        }
        catch 
        {
            // An exception from the Path calls, such as one caused by invalid characters, also
            // gives Value5.
            kind = ReportSection.Value5;
        }
    }

    public override string ToString() 
    {
        return BaseName;
    }

    /// <summary>
    /// The colour is stored as a decimal ARGB integer under Profile/Scenario, keyed by BaseName.
    /// When BaseName is empty, the colour applies only to this instance.
    /// </summary>
    internal void ChangeTabColor(Color color) 
    {
        TabColor = color;
        if (!string.IsNullOrEmpty(BaseName)) 
        {
            string value = TabColor.ToArgb().ToString();
            AppHelpers.WriteRegistryString("Profile", "Scenario", BaseName, value);
        }
    }
}
