/*
 * Reads IDF tables from a file the user picks into the inherited curve rows. NoaaIdfReader parses
 * comma-separated NOAA files, and CanadaIdfReader reuses its helpers to parse space-separated
 * Environment Canada text files. Both readers follow the same path: ParseSeriesHeaders turns a
 * header line into one series per integer column, and ParseValueRow adds one duration and one
 * value per series for each data row. Descriptive lines gathered along the way become Notes when
 * CommitText runs. The subclass changes only the kind, default units, file filter, column
 * splitting, reading loop and the header line written by WriteExtraHeader.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PCSWMM.Enums;

class CanadaIdfReader : NoaaIdfReader
{
    private const string cPath = "Environment Canada IDF Path=";
    private const string cBreak = "================================================================================";
    /// <summary>
    /// The base constructor runs first and creates the text buffer, setting NOAA and inches; this
    /// constructor replaces both, and ParseUnits can still replace the units from the file.
    /// </summary>
    internal CanadaIdfReader()
    {
        this.Kind = IDFType.Canada;
        this.IntensityUnits = "mm";
    }

    protected override void WriteExtraHeader(StreamWriter pStream)
    {
        pStream.WriteLine(cPath + filePath);
    }

    protected override string FileFilter()
    {
        return Localizer2.GetLocalizedString("9677") + " (*.txt)|*.txt";
    }

    /// <summary>
    /// Splits on spaces and drops empty fields, so a run of spaces between columns yields no extra
    /// fields. ReadData first joins each duration to its unit so the two stay in one field.
    /// </summary>
    protected override string[] SplitLine(string pString)
    {
        char[] chars = { ' ' };
        return pString.Split(chars, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Walks the file with flag as state: -1 while searching, 1 after the "Table 2a :" title, and 2
    /// after the following star line. The next "Duration/Dur" line seen in state 2 is the header.
    /// Lines are trimmed, and metadata blocks between break lines are taken wherever they appear.
    /// Reading stops after the first table, so later text is never read. Returns true only if at
    /// least one series was built; a cancelled dialog or a thrown error gives false.
    /// </summary>
    internal override bool ReadFile()
    {
        int flag = -1;
        string str;
        try
        {
            filePath = PickInputFile();
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                // Durations must exceed peakValue, so resetting it to 0 lets each read start
                // fresh.
                peakValue = 0;
                FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                try
                {
                    StreamReader reader = new StreamReader(stream, AppHelpers.DefaultEncoding());
                    try
                    {
                        while (!reader.EndOfStream)
                        {
                            //Get label
                            str = reader.ReadLine()?.Trim();
                            if (!string.IsNullOrEmpty(str))
                            {
                                if (str.StartsWith(cBreak))
                                {
                                    ReadMetaData(reader);
                                }
                                else if (str.StartsWith("Table 2a :"))
                                {
                                    //Start of table
                                    flag = 1;
                                    ParseUnits(str);
                                }
                                else if (str.StartsWith("*************************") && flag == 1)
                                {
                                    flag = 2;
                                }
                                //Time line
                                else if (str.StartsWith("Duration/Dur") && flag == 2)
                                {
                                    ParseSeriesHeaders(str);
                                    // The line right after the header is read and discarded;
                                    // ReadData starts on the line after it.
                                    str = reader.ReadLine();
                                    ReadData(reader);
                                    //Done reading
                                    flag = -1;
                                    break;
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (reader != null) ((IDisposable)reader).Dispose();
                    }
                }
                finally
                {
                    if (stream != null) ((IDisposable)stream).Dispose();
                }
                // Notes are set from the collected text even when no series were found.
                CommitText();
                return this.Rows.Count > 0;
            }
            else
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return false;
        }
    }

    /// <summary>
    /// Consumes lines up to the closing break line or the end of the file, adding each non-empty
    /// line to the notes; the first such line also supplies the name.
    /// </summary>
    private void ReadMetaData(StreamReader reader)
    {
        string str;
        bool first = true;
        while (!reader.EndOfStream)
        {
            //Get label
            str = reader.ReadLine()?.Trim();
            if (!string.IsNullOrEmpty(str))
            {
                if (str.StartsWith(cBreak))
                {
                    break;
                }
                else
                {
                    if (first)
                    {
                        first = false;
                        GetName(str);
                    }
                    AppendText(str);
                }
            }
        }
    }
    /// <summary>
    /// Takes the text before the first run of three spaces as the name; with no such run, the name
    /// stays unchanged.
    /// </summary>
    private void GetName(string str)
    {
        int i = str.IndexOf("   ");
        if (i > 0)
        {
            str = str.Substring(0, i);
            this.Name = str?.Trim();
        }
    }

    /// <summary>
    /// Reads rows until a blank line, a line starting with *** or the end of the file.
    /// </summary>
    private void ReadData(StreamReader reader)
    {
        while (!reader.EndOfStream)
        {
            var line = reader.ReadLine()?.Trim();
            if (string.IsNullOrEmpty(line) || line.StartsWith("***"))
            {
                break;
            }
            else
            {
                // Joins a duration to its unit so the space split keeps them together: "5 min 10.2
                // 12.1" becomes "5_min 10.2 12.1". Replace changes every match in the line, and "
                // h" is tried only when " min" is absent.
                if (line.IndexOf(" min") > 0) line = line.Replace(" min", "_min");
                else if (line.IndexOf(" h") > 0) line = line.Replace(" h", "_h");
                ParseValueRow(line);
            }
        }
    }
}
/// <summary>
/// Reader for NOAA precipitation frequency estimate files
/// </summary>
class NoaaIdfReader : IdfCurve
{
    private const string cPath = "NOAA Path=";
    protected string filePath;
    /// <summary>
    /// Largest duration accepted so far in the current read.
    /// </summary>
    protected double peakValue;
    /// <summary>
    /// Text gathered for Notes; CommitText copies it out.
    /// </summary>
    private StringBuilder mStringBuilder;
    internal NoaaIdfReader()
    {
        this.Kind = IDFType.NOAA;
        this.IntensityUnits = "in";
        mStringBuilder = new StringBuilder();
    }

    protected override void WriteExtraHeader(StreamWriter pStream)
    {
        pStream.WriteLine(cPath + filePath);
    }

    /// <summary>
    /// A blank line sets flag to -1, and the "PRECIPITATION FREQUENCY ESTIMATES" line sets it to 0.
    /// The next line not matched by an earlier test becomes the header and sets flag to 1, and
    /// later lines parse as data until a blank line. Because the label tests come before the flag
    /// tests, those labels are never read as data. Other lines go to the notes only while no series
    /// exist.
    /// </summary>
    internal virtual bool ReadFile()
    {
        int flag = -1;
        string str;
        try
        {
            filePath = PickInputFile();
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                peakValue = 0;
                FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                try
                {
                    StreamReader reader = new StreamReader(stream, AppHelpers.DefaultEncoding());
                    try
                    {
                        while (!reader.EndOfStream)
                        {
                            //Get label
                            str = reader.ReadLine();
                            if (string.IsNullOrEmpty(str)) flag = -1;
                            //Get frequencies
                            //Ex. PRECIPITATION FREQUENCY ESTIMATES
                            else if (str.StartsWith("PRECIPITATION FREQUENCY ESTIMATES")) flag = 0;
                            //Get title and unit
                            //Ex. Point precipitation frequency estimates (inches)
                            else if (str.StartsWith("Point precipitation frequency estimates"))
                            {
                                ParseUnits(str);
                                mStringBuilder.AppendLine(str);
                            }
                            //Name next line
                            //Ex. Location name: 39.28, -76.59
                            else if (str.StartsWith("Location name"))
                            {
                                GetName(str);
                                mStringBuilder.AppendLine(str);
                            }
                            //Process next
                            //Ex. Date/time (GMT): Mon May 7 17:15:25 2018
                            else if (str.StartsWith("Date/time (GMT):"))
                            {
                                mStringBuilder.AppendLine(str);
                            }
                            //Get time labels
                            //Ex. by duration in hh:mm:ss format
                            //Ex. for ARI (years):,by duration in hh:mm:ss format
                            else if (flag == 0)
                            {
                                ParseSeriesHeaders(str);
                                flag = 1;
                            }
                            //Get rainfall volumes
                            //Ex. 1,0:05:00,16.7,22.4,27.5,33.2,38.5,44.7,49.8,54.9,60.2,65.4,72.3,81.3,88.1,95.0,101
                            else if (flag == 1)
                            {
                                ParseValueRow(str);
                            }
                            // Collect everything else while there are no series
                            else if (this.Rows.Count == 0)
                            {
                                mStringBuilder.AppendLine(str);
                            }
                        }
                    }
                    finally
                    {
                        if (reader != null) ((IDisposable)reader).Dispose();
                    }
                }
                finally
                {
                    if (stream != null) ((IDisposable)stream).Dispose();
                }
                CommitText();
                return this.Rows.Count > 0;
            }
            else
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return false;
        }
    }
    
    protected void AppendText(string str)
    {
        mStringBuilder.AppendLine(str);
    }

    protected void CommitText()
    {
        //Apply data
        Notes = mStringBuilder.ToString();
    }

    /// <summary>
    /// Takes the text in the first parentheses and maps four spelled-out unit names to short forms,
    /// keeping any other text as is; "(inches)" gives "in". Nothing changes when "(" is missing or
    /// is the first character, or when the parentheses are empty or unclosed.
    /// </summary>
    protected void ParseUnits(string str)
    {
        //Ex. Point precipitation frequency estimates (inches)
        //Look for the first ()
        int i = str.IndexOf('(');
        if (i <= 0) return;
        //Check for unit inside of ()
        string unit = str.Substring(i + 1);
        i = unit.IndexOf(')');
        if (i <= 0) return;
        unit = unit.Substring(0, i).Trim();
        if (unit == "inches") unit = "in";
        else if (unit == "inches/hour") unit = "in/hr";
        else if (unit == "millimeters") unit = "mm";
        else if (unit == "millimeters/hour") unit = "mm/hr";
        this.IntensityUnits = unit;
    }
    /// <summary>
    /// From "Location name: 39.28, -76.59" this keeps the text between the colon and the first
    /// comma, drops a trailing " of" and trims, giving "39.28". With no comma, the whole remainder
    /// after the colon is used; with no colon, the name is unchanged.
    /// </summary>
    private void GetName(string str)
    {
        //Ex. Location name: 39.28, -76.59
        //Parse Name
        var i = str.IndexOf(':');
        if (i > 0)
        {
            str = str.Substring(i + 1);
            //Remove coordinate part
            i = str.IndexOf(',');
            if (i > 0)
            {
                str = str.Substring(0, i);
                //Remove trailing " of"
                if (str.EndsWith(" of")) str = str.Substring(0, str.Length - 3);
            }
            this.Name = str?.Trim();
        }
    }
    /// <summary>
    /// Clears earlier series and adds one for each field after the first that parses as an integer.
    /// That integer becomes the Year, and the series gets a default color by position:
    /// "Duration,2,5,10" gives three series, for 2, 5 and 10.
    /// </summary>
    protected void ParseSeriesHeaders(string line)
    {
        var split = SplitLine(line);

        //Skip first, as it is a duration
        int value;
        CurveSeries timeseries;
        Rows.Clear();

        //Prepare series
        for (int i = 1; i < split.Length; i++)
        {
            if (AppHelpers.TryToInt(split[i], out value))
            {
                timeseries = new CurveSeries(this);
                timeseries.Curve.Year = value;
                timeseries.Curve.Color = GetDefaultColor(Rows.Count);
                Rows.Add(timeseries);
            }
        }
    }
    /// <summary>
    /// Empty fields are kept, so field positions match column positions.
    /// </summary>
    protected virtual string[] SplitLine(string line)
    {
        char[] chars = { ',' };
        return line.Split(chars);
    }
    /// <summary>
    /// A row needs one field for the duration and one for each series, or it is skipped; with three
    /// series, a three-field row is dropped. Field i + 1 goes to series i through ParseDoubleOrZero
    /// and is rounded to six decimals. Extra fields are ignored.
    /// </summary>
    protected void ParseValueRow(string line)
    {
        double t;
        var split = SplitLine(line);
        if (split.Length < Rows.Count + 1) return;
        //Durations are reported from smallest to largest
        //Omit duplicates
        var duration = IdfCurve.ParseDurationMinutes(split[0]);
        // Drops any row whose duration does not exceed the last accepted one. This removes repeats
        // and, since peakValue starts at 0, durations of 0 or below.
        if (duration <= peakValue) return;

        //XAxis
        peakValue = duration;
        Durations.Add(duration);

        //Insert value
        for (int i = 0; i < Rows.Count; i++)
        {
            t = AppHelpers.ParseDoubleOrZero(split[i + 1]);
            Rows[i].Values.Add(Math.Round(t, 6));
        }
    }

    /// <summary>
    /// Returns the chosen file name, or null when the dialog is not confirmed; the dialog is
    /// disposed either way.
    /// </summary>
    protected string PickInputFile()
    {
        string str = null;
        OpenFileDialog fileDialog = new OpenFileDialog();
        try
        {
            fileDialog.Filter = FileFilter();
            fileDialog.CheckFileExists = true;
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                str = fileDialog.FileName;
            }
        }
        finally
        {
            fileDialog.Dispose();
            fileDialog = null;
        }
        return str;
    }

    protected virtual string FileFilter()
    {
        return Localizer2.GetLocalizedString("9679") + " (*.csv)|*.csv";
    }

    /// <summary>
    /// Colors the series in order, up to the shorter of the two counts; a null array changes
    /// nothing.
    /// </summary>
    internal void ApplyColors(Color[] colors)
    {
        if (colors == null) return;
        int n = Math.Min(colors.Length, Rows.Count);
        for (int i = 0; i < n; i++)
        {
            Rows[i].Curve.Color = colors[i];
        }
    }
}
