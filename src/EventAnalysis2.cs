/*
 * Lets shapes on the GIS layers carry an event-analysis function and threshold, then runs that
 * function over each shape's results series inside every storm event read from an event file, and
 * writes the outcome back to the shapes through ShapeEvent.Apply. Each event gets a return period,
 * taken either from an IDF curve file (ComputeIdfReturnPeriods with ExceedanceCalculator) or from
 * a frequency analysis of the series located by Prepare (IdfCurveBuilder). The periods are cached
 * in a second instance and reused while the inputs and file timestamps are unchanged. Run collects
 * the shapes that have a function and hands them to Calculate, which calls Prepare, computes
 * per-event statistics and applies the results. Execute does the same with isReporting set, then
 * writes four tab-separated sheets and shows them in a dialog. The static column definitions and
 * default name lists are built lazily, shared by every instance, and dropped by ResetCache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.LyrProp;
using PCSWMM.Properties;
using TatukGIS.NDK;

internal partial class EventAnalysis2
{
    /// <summary>
    /// Clears the lazily built static arrays so the next GetColumnDefinitions or GetDefault*Names
    /// call rebuilds them, fetching their localized text again.
    /// </summary>
    public static void ResetCache()
    {
        EventAnalysis2.columnDefinitions = null;
        EventAnalysis2.defaultSubcatchNames = null;
        EventAnalysis2.defaultNodeNames = null;
        EventAnalysis2.defaultLinkNames = null;
        // The group name has to be refreshed before the definitions are rebuilt, because
        // CreateColumnDefinitions copies it into each of the four definitions.
        EventAnalysis2.SetGroupName(Localizer2.GetLocalizedString("10473"));
    }

    internal static string GetGroupName()
    {
        return EventAnalysis2.groupName;
    }

    private static void SetGroupName(string value)
    {
        EventAnalysis2.groupName = value;
    }

    /// <summary>
    /// Built on first use and cached for all instances. The first entry is FormMain.InfoCaption(),
    /// which IsFunctionSelected and UpdateColumns treat as "no function chosen".
    /// RefreshFunctionNames falls back to this list when no results file is available.
    /// </summary>
    private static string[] GetDefaultSubcatchNames()
    {
        if (EventAnalysis2.defaultSubcatchNames == null)
        {
            List<string> names = FileType.GetSubcatchVariables(51000.0);
            names.Insert(0, FormMain.InfoCaption());
            EventAnalysis2.defaultSubcatchNames = names.ToArray();
        }
        return EventAnalysis2.defaultSubcatchNames;
    }

    /// <summary>
    /// Same lazy pattern as the subcatchment list: a placeholder first, then the node variables,
    /// cached until ResetCache.
    /// </summary>
    private static string[] GetDefaultNodeNames()
    {
        if (EventAnalysis2.defaultNodeNames == null)
        {
            List<string> names = FileType.GetNodeVariables();
            names.Insert(0, FormMain.InfoCaption());
            EventAnalysis2.defaultNodeNames = names.ToArray();
        }
        return EventAnalysis2.defaultNodeNames;
    }

    /// <summary>
    /// Same lazy pattern for links: a placeholder entry first, then the link variables, cached
    /// until ResetCache.
    /// </summary>
    private static string[] GetDefaultLinkNames()
    {
        if (EventAnalysis2.defaultLinkNames == null)
        {
            List<string> names = FileType.GetLinkVariables(51000.0);
            names.Insert(0, FormMain.InfoCaption());
            EventAnalysis2.defaultLinkNames = names.ToArray();
        }
        return EventAnalysis2.defaultLinkNames;
    }

    /// <summary>
    /// Returns the shared array, building it on first call. The order is fixed: function (0),
    /// threshold (1), exceed (2), return (3). UpdateColumns indexes into it by position and changes
    /// its captions and list items in place, so every caller sees the captions of the last shape
    /// shown.
    /// </summary>
    internal static FieldCatalog.FieldDefinition[] GetColumnDefinitions()
    {
        if (EventAnalysis2.columnDefinitions == null)
        {
            EventAnalysis2.CreateColumnDefinitions();
        }
        return EventAnalysis2.columnDefinitions;
    }

    /// <summary>
    /// The instance reads the main form from AppContext when it is constructed. CacheSettings also
    /// uses this constructor for the cache record, so that record gets its own grid and duration
    /// list too.
    /// </summary>
    internal EventAnalysis2()
    {
        this.mainForm = AppContext.MainForm;
        this.errors = new StringBuilder();
        // The grid is never shown by this code. ComputeIdfReturnPeriods uses it only as a scratch
        // table between IdfCurve.RefreshGrid and FillSeriesData.
        this.idfGrid = new ScrollableDataGridView();
        this.idfGrid.AllowUserToAddRows = false;
        this.idfGrid.AllowUserToDeleteRows = false;
        this.DurationsText = EventAnalysis2.DefaultDurations;
        this.IntervalsText = EventAnalysis2.DefaultIntervals;
        this.durations = new List<Interval>();
    }

    /// <summary>
    /// Messages are gathered across one whole run. Calculate's return value depends on whether any
    /// were logged.
    /// </summary>
    private void LogError(string message)
    {
        this.errors.AppendLine(message);
    }

    /// <summary>
    /// Pushes the gathered messages to the main form's log only when there is at least one.
    /// Calculate and ExportInputFile call it from their finally blocks, so messages are flushed
    /// even after an exception.
    /// </summary>
    private void FlushErrors()
    {
        if (this.errors.Length > 0)
        {
            this.mainForm.FlushLogBuffer(this.errors);
        }
    }

    /// <summary>
    /// Returns the arrays last set by RefreshFunctionNames. They are null before the first refresh,
    /// and null is also returned for any layer that is not a subcatchment, node or link layer.
    /// </summary>
    internal string[] GetFunctionNames(PcswmmVectorLayer layer)
    {
        if (layer is SubcatchLayer)
        {
            return this.subcatchFunctions;
        }
        if (layer is NodeLayer)
        {
            return this.nodeFunctions;
        }
        if (layer is LinkLayer2)
        {
            return this.linkFunctions;
        }
        return null;
    }

    /// <summary>
    /// Prepares the shared column definitions for displaying one shape. It writes the function name
    /// into the captions, picks the combo list for the category and sets the threshold units.
    /// Returns false and changes nothing when the analysis is disabled. The three category
    /// constants are the same keys RefreshFunctionNames pairs with the subcatchment, node and link
    /// lists.
    /// </summary>
    internal bool UpdateColumns(TGIS_Shape shape, string category)
    {
        if (!this.IsEnabled)
        {
            return false;
        }
        string functionName = AppHelpers.GetShapeFieldString(shape, EventAnalysis2.FunctionFieldName);
        // The placeholder counts as no function, so the caption formats get an empty argument.
        // Trim then removes the space left behind when a format puts {0} at one end.
        if (functionName == FormMain.InfoCaption())
        {
            functionName = string.Empty;
        }
        EventAnalysis2.GetColumnDefinitions()[1].Caption = string.Format(EventAnalysis2.GetColumnOneFormat(), functionName).Trim();
        EventAnalysis2.GetColumnDefinitions()[2].Caption = string.Format(EventAnalysis2.GetColumnTwoFormat(), functionName);
        EventAnalysis2.GetColumnDefinitions()[3].Caption = string.Format(EventAnalysis2.GetColumnThreeFormat(), functionName).Trim();
        // Any other category clears the combo list, so the function cell offers no choices.
        if (category == AppConstants.OpenMenuLabel)
        {
            EventAnalysis2.GetColumnDefinitions()[0].ListItems = this.subcatchFunctions;
        }
        else if (category == AppConstants.SaveMenuLabel)
        {
            EventAnalysis2.GetColumnDefinitions()[0].ListItems = this.nodeFunctions;
        }
        else if (category == AppConstants.PrintMenuTitle)
        {
            EventAnalysis2.GetColumnDefinitions()[0].ListItems = this.linkFunctions;
        }
        else
        {
            EventAnalysis2.GetColumnDefinitions()[0].ListItems = null;
        }
        // Units stay empty unless a function is chosen, a results file is loaded and that function
        // exists under this category. In every other case the threshold column shows no units.
        string units = string.Empty;
        if (!string.IsNullOrEmpty(functionName))
        {
            FileType fileType = this.mainForm.GetContext().GetResultsFile();
            FunctionType functionType;
            if (fileType != null && fileType.TryFindFunction(category, functionName, out functionType))
            {
                units = functionType.DataUnits;
            }
        }
        EventAnalysis2.GetColumnDefinitions()[1].SetUnits(units, units);
        return true;
    }

    /// <summary>
    /// Holds null until CreateColumnDefinitions has run. Callers should reach it through
    /// GetColumnDefinitions first, as UpdateColumns does when it evaluates the indexer before the
    /// format.
    /// </summary>
    internal static string GetColumnOneFormat()
    {
        return EventAnalysis2.columnOneFormat;
    }

    private static void SetColumnOneFormat(string value)
    {
        EventAnalysis2.columnOneFormat = value;
    }

    internal static string GetColumnTwoFormat()
    {
        return EventAnalysis2.columnTwoFormat;
    }

    private static void SetColumnTwoFormat(string value)
    {
        EventAnalysis2.columnTwoFormat = value;
    }

    internal static string GetColumnThreeFormat()
    {
        return EventAnalysis2.columnThreeFormat;
    }

    private static void SetColumnThreeFormat(string value)
    {
        EventAnalysis2.columnThreeFormat = value;
    }

    /// <summary>
    /// Loads the three caption formats, then builds the four definitions with the raw formats as
    /// captions. UpdateColumns formats those captions per shape later. The threshold is the only
    /// user-edited numeric column, while exceed and return use the esEAResult style. Every
    /// definition has a default: the placeholder for the function and "0" for the other three, and
    /// InitializeShape writes these into newly added fields.
    /// </summary>
    private static void CreateColumnDefinitions()
    {
        string defaultValue = "0";
        EventAnalysis2.SetColumnOneFormat(Localizer2.GetLocalizedString("10488"));
        EventAnalysis2.SetColumnTwoFormat(Localizer2.GetLocalizedString("10489"));
        EventAnalysis2.SetColumnThreeFormat(Localizer2.GetLocalizedString("10490"));
        EventAnalysis2.columnDefinitions = new FieldCatalog.FieldDefinition[]
        {
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("4043") + AppConstants.WordSpacing(), EventAnalysis2.FunctionFieldName, FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String).WithDescription(Localizer2.GetLocalizedString("10491")).WithGroup(EventAnalysis2.GetGroupName()).WithDefault(FormMain.InfoCaption()),
            new FieldCatalog.FieldDefinition(EventAnalysis2.GetColumnOneFormat(), EventAnalysis2.ThresholdFieldName, FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithDescription(Localizer2.GetLocalizedString("10492")).WithGroup(EventAnalysis2.GetGroupName()).WithDefault(defaultValue),
            new FieldCatalog.FieldDefinition(EventAnalysis2.GetColumnTwoFormat(), EventAnalysis2.ExceedFieldName, FieldCatalog.TEditStyle.esEAResult, TGIS_FieldType.Number).WithDescription(Localizer2.GetLocalizedString("10493")).WithGroup(EventAnalysis2.GetGroupName()).WithDefault(defaultValue),
            new FieldCatalog.FieldDefinition(EventAnalysis2.GetColumnThreeFormat(), EventAnalysis2.ReturnFieldName, FieldCatalog.TEditStyle.esEAResult, TGIS_FieldType.Float).WithDescription(Localizer2.GetLocalizedString("4881")).WithHint(Localizer2.GetLocalizedString("10494")).WithGroup(EventAnalysis2.GetGroupName()).WithDefault(defaultValue)
        };
    }

    /// <summary>
    /// Writes nothing when disabled. LoadSettings then reads its "EventsAnalysis" default of
    /// "false" and stops, so a disabled analysis round-trips without other records. The keys here
    /// match the key constants at the end of the class. Any exception is written to the console
    /// only and is not rethrown.
    /// </summary>
    internal void SaveSettings(ProjectFile project, int section)
    {
        try
        {
            if (!this.IsEnabled)
            {
                return;
            }
            project.AddRecord(section, "EventsAnalysis", this.IsEnabled.ToString());
            project.AddRecord(section, "EventFile", this.EventFilePath);
            project.AddRecord(section, "UseIDF", this.UseIdf.ToString());
            project.AddRecord(section, "IDFFile", this.IdfFilePath);
            project.AddRecord(section, "PPosition", this.PlottingPosition.ToString());
            project.AddRecord(section, "Intervals", this.IntervalsText);
            project.AddRecord(section, "PreviousDays", this.LookbackDays.ToString());
            project.AddRecord(section, "EntityInRow", this.EntityInRow.ToString());
            project.AddRecord(section, "PerYear", this.PerYear.ToString());
            project.AddRecord(section, "Durations", this.DurationsText);
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// readValue takes a key and a default. When the enabled flag reads false the method returns at
    /// once, and the other fields keep whatever values they already had. Intervals and durations
    /// fall back to the current text, which is the constructor default on a fresh instance. The
    /// plotting position defaults to Gringorten, the look-back to "7" and PerYear to "true".
    /// </summary>
    internal void LoadSettings(Func<string, string, string> readValue)
    {
        this.IsEnabled = AppHelpers.ToBoolOrFalse(readValue("EventsAnalysis", "false"));
        if (!this.IsEnabled)
        {
            return;
        }
        this.EventFilePath = readValue("EventFile", string.Empty);
        this.UseIdf = AppHelpers.ToBoolOrFalse(readValue("UseIDF", "false"));
        this.IdfFilePath = readValue("IDFFile", string.Empty);
        string type = readValue("PPosition", FormIDFOptions.TPlottingPositions.Gringorten.ToString());
        this.PlottingPosition = this.mainForm.ModelBridge.ParsePlottingPosition(type);
        this.IntervalsText = readValue("Intervals", this.IntervalsText);
        this.LookbackDays = AppHelpers.ParseDoubleOrZero(readValue("PreviousDays", "7"));
        this.EntityInRow = AppHelpers.ToBoolOrFalse(readValue("EntityInRow", "false"));
        this.PerYear = AppHelpers.ToBoolOrFalse(readValue("PerYear", "true"));
        this.DurationsText = readValue("Durations", this.DurationsText);
    }

    /// <summary>
    /// Fills the three per-category function lists used by combo boxes and GetFunctionNames. With
    /// the analysis disabled or no results file loaded, it uses the static defaults. Otherwise each
    /// list is the placeholder followed by the function types of that category in the results file.
    /// </summary>
    internal void RefreshFunctionNames()
    {
        // The buffer is a struct holding one list allocated here. It is passed by ref and cleared
        // by each GetFunctionTypes call, and each call returns its own array copy.
        EventAnalysis2.FunctionNameBuffer buffer;
        buffer.Names = new List<string>();
        FileType fileType = null;
        if (this.IsEnabled)
        {
            fileType = this.mainForm.GetContext().GetResultsFile();
        }
        if (fileType == null)
        {
            this.subcatchFunctions = EventAnalysis2.GetDefaultSubcatchNames();
            this.nodeFunctions = EventAnalysis2.GetDefaultNodeNames();
            this.linkFunctions = EventAnalysis2.GetDefaultLinkNames();
            return;
        }
        this.subcatchFunctions = EventAnalysis2.GetFunctionTypes(fileType, AppConstants.OpenMenuLabel, ref buffer);
        this.nodeFunctions = EventAnalysis2.GetFunctionTypes(fileType, AppConstants.SaveMenuLabel, ref buffer);
        this.linkFunctions = EventAnalysis2.GetFunctionTypes(fileType, AppConstants.PrintMenuTitle, ref buffer);
    }

    /// <summary>
    /// Disabling removes the four fields from every object layer. Enabling first refreshes the
    /// function lists, then adds any of the four fields a layer lacks.
    /// </summary>
    internal void AddColumnsToLayers()
    {
        if (!this.IsEnabled)
        {
            this.RemoveColumnsFromLayers();
            return;
        }
        this.RefreshFunctionNames();
        string[] layerNames = AppConstants.ObjectTypeNames;
        for (int i = 0; i < layerNames.Length; i++)
        {
            this.AddColumns(layerNames[i], EventAnalysis2.GetColumnDefinitions());
        }
    }

    /// <summary>
    /// Goes over every name in ObjectTypeNames. RemoveColumns skips names with no layer in the
    /// viewer.
    /// </summary>
    private void RemoveColumnsFromLayers()
    {
        string[] layerNames = AppConstants.ObjectTypeNames;
        for (int i = 0; i < layerNames.Length; i++)
        {
            this.RemoveColumns(layerNames[i], EventAnalysis2.GetColumnDefinitions());
        }
    }

    /// <summary>
    /// Does nothing for a null layer or null definitions. Otherwise it gives every shape in the
    /// layer the defaults of the given definitions.
    /// </summary>
    private void InitializeColumns(TGIS_LayerVector layer, FieldCatalog.FieldDefinition[] definitions)
    {
        if (layer == null || definitions == null)
        {
            return;
        }
        List<long> uids = AppHelpers.GetAllShapeIds(layer);
        this.InitializeShapes(layer, definitions, uids);
    }

    /// <summary>
    /// The expression fields for the layer are looked up once and passed to each shape, so
    /// InitializeShape does not look them up per shape. MakeEditable returns the shape that must
    /// receive the writes, so later calls use its result rather than the original.
    /// </summary>
    private void InitializeShapes(TGIS_LayerVector layer, FieldCatalog.FieldDefinition[] definitions, List<long> uids)
    {
        List<TField> oldFields = LayerFieldConfig.GetFieldsByGroups(layer, definitions);
        ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("3556"), layer.Name), uids.Count, false);
        for (int i = 0; i < uids.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(uids[i]);
            shape = shape.MakeEditable();
            this.InitializeShape(shape, definitions, oldFields);
            progress.Increment(0);
        }
        progress.Finish();
    }

    /// <summary>
    /// Writes the default of each definition that has one, then re-evaluates the layer's expression
    /// fields, which may depend on the values just written. A null field list is looked up from the
    /// shape's layer.
    /// </summary>
    private void InitializeShape(TGIS_Shape shape, FieldCatalog.FieldDefinition[] definitions, List<TField> fields)
    {
        if (fields == null)
        {
            fields = LayerFieldConfig.GetFieldsByGroups(shape.Layer, definitions);
        }
        for (int i = 0; i < definitions.Length; i++)
        {
            if (definitions[i].DefaultValue != null)
            {
                shape.SetField(definitions[i].FieldName, definitions[i].DefaultValue);
            }
        }
        ShapeExtensions.ApplyExpressionFields(shape, fields);
    }

    /// <summary>
    /// The order matters: function lists first, then the three shape lists from the layers, then
    /// Calculate, which needs those lists. Returns false when disabled without touching any shape.
    /// </summary>
    internal bool Run()
    {
        if (!this.IsEnabled)
        {
            return false;
        }
        this.RefreshFunctionNames();
        this.CollectEvents();
        return this.Calculate();
    }

    /// <summary>
    /// Parses a comma-separated list of durations into sorted minutes. A trailing h or H multiplies
    /// by 60, and a bare number is taken as minutes. For example, the default text gives 5, 10, 15,
    /// 30, 60, 120, 180, 360, 720, 1440. Empty items such as in "5,,10" are skipped. On any failure
    /// it returns null and error is non-null. The caller (Prepare) tests error rather than the
    /// array.
    /// </summary>
    internal static int[] ParseIntervals(string text, out string error)
    {
        error = null;
        List<int> intervals = new List<int>();
        int[] result;
        try
        {
            // Keyed by the converted minutes, so "60, 1h" counts as a duplicate even though the
            // texts differ.
            Dictionary<int, int> seen = new Dictionary<int, int>();
            string[] parts = text.Split(new char[]
            {
                ','
            });
            for (int i = 0; i < parts.Length; i++)
            {
                string item = parts[i].Trim();
                if (!string.IsNullOrEmpty(item))
                {
                    int factor = 1;
                    // Only the last character is checked for a unit. Any other letter, for example
                    // "2d", throws with the item text as the message.
                    char suffix = item[item.Length - 1];
                    if (!char.IsDigit(suffix))
                    {
                        if (suffix != 'h' && suffix != 'H')
                        {
                            throw new Exception(item);
                        }
                        factor = 60;
                        item = item.Substring(0, item.Length - 1);
                    }
                    int minutes;
                    if (!AppHelpers.TryToInt(item, out minutes))
                    {
                        throw new Exception(item);
                    }
                    minutes *= factor;
                    if (seen.ContainsKey(minutes))
                    {
                        // The duplicate message quotes the item as the user typed it (parts[i]),
                        // not the converted minute value.
                        throw new Exception(string.Format(Localizer2.GetLocalizedString("4876"), parts[i]));
                    }
                    seen.Add(minutes, i);
                    intervals.Add(minutes);
                }
            }
            // A text with no usable items fails with an empty message. Prepare then logs only its
            // own prefix and the raw text.
            if (intervals.Count == 0)
            {
                throw new Exception(string.Empty);
            }
            // Sorted ascending after validation, so the order typed by the user does not matter to
            // PeriodAnalysis or to the sheet columns.
            intervals.Sort();
            result = intervals.ToArray();
        }
        catch (Exception ex)
        {
            error = ex.Message;
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Parses DurationsText into return-period intervals measured in years. A trailing W or w
    /// divides by 52, M or m divides by 12, and Y, y or no suffix leaves the number as years. For
    /// example, "6m" becomes 0.5 years with text "6" plus the localized months word. The list is
    /// cleared first, so after a failure it holds only the items parsed before the bad one. Errors
    /// reach the user only when showErrors is set. The list keeps the typed order until
    /// SortDurations runs.
    /// </summary>
    internal bool ParseDurations(bool showErrors)
    {
        this.durations.Clear();
        bool result;
        try
        {
            Dictionary<double, int> seen = new Dictionary<double, int>();
            string[] parts = this.DurationsText.Split(new char[]
            {
                ','
            });
            // The default unit label is the localized years word, lower-cased, used for items with
            // no suffix or a Y suffix.
            string yearsText = Localizer2.GetLocalizedString("911").ToLower();
            for (int i = 0; i < parts.Length; i++)
            {
                string item = parts[i].Trim();
                if (!string.IsNullOrEmpty(item))
                {
                    double factor = 1.0;
                    string unit = yearsText;
                    char suffix = item[item.Length - 1];
                    if (!char.IsDigit(suffix))
                    {
                        switch (suffix)
                        {
                            case 'W':
                            case 'w':
                                factor = 0.019230769230769232;
                                unit = Localizer2.GetLocalizedString("10495");
                                break;
                            case 'M':
                            case 'm':
                                factor = 0.08333333333333333;
                                unit = Localizer2.GetLocalizedString("912").ToLower();
                                break;
                            case 'Y':
                            case 'y':
                                break;
                            default:
                                throw new Exception(item);
                        }
                        item = item.Substring(0, item.Length - 1);
                    }
                    double value;
                    if (!AppHelpers.TryParseDouble(item, out value))
                    {
                        throw new Exception(item);
                    }
                    // Duplicates are judged on the converted value in years, so "2" and "2y" clash
                    // while their texts differ.
                    value *= factor;
                    if (seen.ContainsKey(value))
                    {
                        throw new Exception(string.Format(Localizer2.GetLocalizedString("4876"), parts[i]));
                    }
                    seen.Add(value, i);
                    // The label uses the number as typed without its suffix, a word space, and the
                    // unit word, for example "2" plus the months word.
                    Interval interval = new Interval(value, string.Concat(new string[]
                    {
                        item,
                        AppConstants.WordSpacing(),
                        unit
                    }));
                    this.durations.Add(interval);
                }
            }
            if (this.durations.Count == 0)
            {
                throw new Exception(string.Empty);
            }
            result = true;
        }
        catch (Exception ex)
        {
            // The message joins a localized prefix with the exception text and the whole
            // DurationsText in parentheses. When the exception text is empty, only the raw text
            // follows the prefix.
            if (showErrors)
            {
                string message = string.Format(Localizer2.GetLocalizedString("9608"), Localizer2.GetLocalizedString("4879")) + AppConstants.ColonSeparator();
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    message = message + ex.Message + " (" + this.DurationsText + ")";
                }
                else
                {
                    message += this.DurationsText;
                }
                FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
            }
            result = false;
        }
        return result;
    }

    /// <summary>
    /// An in-place exchange sort ascending by RoundedValue. GetDurationsInRange depends on this
    /// order to stop at the first value beyond the largest return period.
    /// </summary>
    private void SortDurations()
    {
        for (int i = 0; i < this.durations.Count - 1; i++)
        {
            for (int j = i + 1; j < this.durations.Count; j++)
            {
                if (this.durations[i].RoundedValue > this.durations[j].RoundedValue)
                {
                    Interval value = this.durations[i];
                    this.durations[i] = this.durations[j];
                    this.durations[j] = value;
                }
            }
        }
    }

    /// <summary>
    /// Sorts the durations, then matches each one to the pair of curve points whose positions
    /// bracket it, after sorting a copy of the points by position. maxValue is the largest
    /// position. The loop stops at the first duration above it, so higher durations are left out of
    /// the result. A duration at or below the smallest position is interpolated with no lower
    /// point. For example, with positions 0.5, 2 and 8 and durations 1, 2, 5, 10: 1 falls in (0.5,
    /// 2], 2 also falls in (0.5, 2], 5 falls in (2, 8], and 10 stops the loop. At least one curve
    /// point is needed, which holds in a report run because Prepare rejects an empty event list.
    /// </summary>
    private List<Interval> GetDurationsInRange(out double maxValue)
    {
        this.SortDurations();
        List<CurvePoint> points = this.GetSortedCurvePoints();
        maxValue = points[points.Count - 1].position;
        List<Interval> result = new List<Interval>();
        for (int i = 0; i < this.durations.Count; i++)
        {
            if (this.durations[i].RoundedValue > maxValue)
            {
                break;
            }
            if (this.durations[i].RoundedValue <= points[0].position)
            {
                this.durations[i].Interpolate(null, points[0]);
                result.Add(this.durations[i]);
            }
            else
            {
                for (int j = 1; j < points.Count; j++)
                {
                    // The bracket is open below and closed above, so a duration equal to a point's
                    // position pairs with that point as its upper end.
                    if (points[j - 1].position < this.durations[i].RoundedValue && this.durations[i].RoundedValue <= points[j].position)
                    {
                        this.durations[i].Interpolate(points[j - 1], points[j]);
                        result.Add(this.durations[i]);
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Builds and shows the full report. isReporting makes Prepare create curve points, enforce the
    /// 250-column limits, recompute return periods instead of using the cache, and fill event
    /// totals. The localized captions are loaded before Run because every sheet writer reads them.
    /// The finally block resets isReporting even when a step throws, so later plain runs use the
    /// cached path again.
    /// </summary>
    internal void Execute()
    {
        try
        {
            this.isReporting = true;
            this.nameText = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("1371"));
            this.eventText = Localizer2.GetLocalizedString("4724");
            this.unitText = Localizer2.GetLocalizedString("109");
            this.peakText = Localizer2.GetLocalizedString("5305");
            this.secondText = Localizer2.GetLocalizedString("10924");
            this.returnPeriodText = Localizer2.GetLocalizedString("4742");
            this.unitsFormat = AppConstants.WordSpacing() + "({0})";
            if (this.Run())
            {
                this.CreateSheets();
                this.WriteEventHeader();
                // One event-sheet row per curve point. curvePoints is in event order, so rows
                // follow the event file.
                for (int i = 0; i < this.curvePoints.Count; i++)
                {
                    this.WriteEventRow(this.curvePoints[i]);
                }
                // The sheets are written in this order because WriteDurationSheet sorts and then
                // replaces the duration list, which nothing after it reads.
                this.WriteResultSheet();
                this.WriteDurationSheet();
                this.WritePeriodSheet();
                this.ShowReport();
            }
        }
        finally
        {
            this.isReporting = false;
            this.eventSheet = null;
        }
    }

    /// <summary>
    /// Writes the two header rows for one function group of the period sheet. The first ShapeEvent
    /// supplies the unit suffix, the unit of the optional total column, and whether that column
    /// exists. hasTotal is passed out so WritePeriodRows adds the matching last cell in each row.
    /// </summary>
    private void WritePeriodHeader(ShapeEvent shapeEvent, string category, string functionName, out bool hasTotal)
    {
        string units;
        string totalUnits;
        shapeEvent.GetFirstRecordLabels(out units, out totalUnits, out hasTotal);
        string str = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("4337"));
        List<string> headerRow = new List<string>
        {
            "",
            category,
            functionName,
            Localizer2.GetLocalizedString("5811"),
            this.peakText,
            str,
            this.peakText,
            str
        };
        List<string> unitRow = new List<string>
        {
            this.PerYear ? Localizer2.GetLocalizedString("911") : Localizer2.GetLocalizedString("912"),
            Localizer2.GetLocalizedString("119"),
            Localizer2.GetLocalizedString("2115") + units,
            Localizer2.GetLocalizedString("5126"),
            functionName + units,
            functionName + units,
            this.returnPeriodText,
            this.returnPeriodText
        };
        // In the Chinese layout the fourth column keeps its data, but its header text moves from
        // the first row to the unit row.
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            headerRow[3] = string.Empty;
            unitRow[3] = Localizer2.GetLocalizedString("5354");
        }
        if (hasTotal)
        {
            headerRow.Add(Localizer2.GetLocalizedString("4735") + AppConstants.WordSpacing() + functionName);
            unitRow.Add(totalUnits);
        }
        this.periodSheet.AppendLine(string.Join("\t", headerRow));
        this.periodSheet.AppendLine(string.Join("\t", unitRow));
    }

    /// <summary>
    /// Builds the periods covering the rainfall series, assigns every event index to a period, and
    /// writes rows for the three categories in turn. The context struct is passed by ref so all
    /// three calls share the same groups and progress counter.
    /// </summary>
    private void WritePeriodSheet()
    {
        EventAnalysis2.ReportContext context = default(EventAnalysis2.ReportContext);
        context.Owner = this;
        context.Periods = this.CreatePeriods();
        context.IntervalGroups = this.GroupEventsByPeriod(ref context);
        context.Progress = new ProgressCounter(Localizer2.GetLocalizedString("4744"), this.subcatchEvents.Count + this.nodeEvents.Count + this.linkEvents.Count, true);
        this.WritePeriodRows(this.subcatchEvents, AppConstants.DisplayLabels()[0], ref context);
        this.WritePeriodRows(this.nodeEvents, Localizer2.GetLocalizedString("5942"), ref context);
        this.WritePeriodRows(this.linkEvents, Localizer2.GetLocalizedString("5944"), ref context);
        context.Progress.Finish();
    }

    /// <summary>
    /// Periods start at the first day of the year or month of the first rainfall sample and run to
    /// the last sample. For a first sample in mid-March, monthly periods start on 1 March and
    /// yearly ones on 1 January of that year, so the first period also covers time before the data.
    /// Needs at least one sample in the series.
    /// </summary>
    private List<DisaggregationEngine.StormEvent> CreatePeriods()
    {
        List<DisaggregationEngine.StormEvent> stormEvents = new List<DisaggregationEngine.StormEvent>();
        DateTime t = this.rainfallSeries.Time[0];
        DateTime lastTime = this.rainfallSeries.Time[this.rainfallSeries.Time.Length - 1];
        if (this.PerYear)
        {
            t = new DateTime(t.Year, 1, 1);
            FormSelectEvents.CreatePeriodEvents(t, lastTime, EventType.Yearly, stormEvents);
        }
        else
        {
            t = new DateTime(t.Year, t.Month, 1);
            FormSelectEvents.CreatePeriodEvents(t, lastTime, EventType.Monthly, stormEvents);
        }
        return stormEvents;
    }

    /// <summary>
    /// The summary has to be written before the duration list is narrowed. It shows every parsed
    /// duration in sorted order, with those beyond the largest return period shown as missing.
    /// After that the field keeps only the in-range subset, which the header and row writers read.
    /// It keeps that subset until ParseDurations refills it.
    /// </summary>
    private void WriteDurationSheet()
    {
        EventAnalysis2.ExtremesContext context;
        context.Owner = this;
        List<Interval> inRange = this.GetDurationsInRange(out context.MaxValue);
        this.WriteDurationSummary(ref context);
        this.durations = inRange;
        this.WriteDurationRows(this.subcatchEvents, AppConstants.DisplayLabels()[0], ref context);
        this.WriteDurationRows(this.nodeEvents, Localizer2.GetLocalizedString("5942"), ref context);
        this.WriteDurationRows(this.linkEvents, Localizer2.GetLocalizedString("5944"), ref context);
    }

    /// <summary>
    /// Writes the two header rows of a function group in the duration sheet: the fixed columns, the
    /// optional total, then one column per in-range duration. Each duration header is a localized
    /// format filled with the function name and the interval text. Returns whether the total column
    /// exists, so each row can include it.
    /// </summary>
    private bool WriteDurationHeader(ShapeEvent shapeEvent, string category, string functionName)
    {
        string units;
        string totalUnits;
        bool hasTotal;
        shapeEvent.GetFirstRecordLabels(out units, out totalUnits, out hasTotal);
        List<string> headerRow = new List<string>
        {
            category,
            functionName,
            Localizer2.GetLocalizedString("5811"),
            "",
            this.peakText
        };
        List<string> unitRow = new List<string>
        {
            Localizer2.GetLocalizedString("119"),
            Localizer2.GetLocalizedString("2115") + units,
            Localizer2.GetLocalizedString("5126"),
            this.returnPeriodText,
            functionName + units
        };
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            headerRow[2] = string.Empty;
            unitRow[2] = Localizer2.GetLocalizedString("5354");
        }
        if (hasTotal)
        {
            headerRow.Add(this.peakText);
            unitRow.Add(Localizer2.GetLocalizedString("4735") + AppConstants.WordSpacing() + functionName + totalUnits);
        }
        string value = Localizer2.GetLocalizedString("10501");
        for (int i = 0; i < this.durations.Count; i++)
        {
            headerRow.Add(string.Format(value, functionName, this.durations[i].Text));
            unitRow.Add(units);
        }
        this.durationSheet.AppendLine(string.Join("\t", headerRow));
        this.durationSheet.AppendLine(string.Join("\t", unitRow));
        return hasTotal;
    }

    /// <summary>
    /// Groups shapes by the type name of their results function, ignoring case, so shapes using the
    /// same function share one header block. It reads seriesType, which ComputeStatistics sets only
    /// for shapes whose function and location were found.
    /// </summary>
    private Dictionary<string, List<ShapeEvent>> GroupByFunction(List<ShapeEvent> shapeEvents)
    {
        Dictionary<string, List<ShapeEvent>> groups = new Dictionary<string, List<ShapeEvent>>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < shapeEvents.Count; i++)
        {
            string type = shapeEvents[i].seriesType.Fn.Type;
            List<ShapeEvent> group;
            if (groups.ContainsKey(type))
            {
                groups.TryGetValue(type, out group);
            }
            else
            {
                group = new List<ShapeEvent>();
                groups.Add(type, group);
            }
            group.Add(shapeEvents[i]);
        }
        return groups;
    }

    /// <summary>
    /// Writes the results sheet in one of two layouts. With EntityInRow, each shape writes its own
    /// row and each event becomes a column headed "event n", which is why Prepare caps events at
    /// 250 for that layout. Otherwise each event is a row, and each shape contributes a value
    /// column and a time column.
    /// </summary>
    private void WriteResultSheet()
    {
        this.resultSheet.AppendLine(Localizer2.GetLocalizedString("10502"));
        if (this.EntityInRow)
        {
            List<string> headerRow = new List<string>
            {
                this.nameText,
                this.nameText,
                ""
            };
            List<string> unitRow = new List<string>
            {
                Localizer2.GetLocalizedString("119"),
                Localizer2.GetLocalizedString("1158"),
                Localizer2.GetLocalizedString("299")
            };
            for (int i = 0; i < this.events.Count; i++)
            {
                headerRow.Add(this.eventText + AppConstants.WordSpacing() + (i + 1).ToString());
                unitRow.Add(this.peakText + AppConstants.WordSpacing() + this.unitText);
            }
            this.resultSheet.AppendLine(string.Join("\t", headerRow));
            this.resultSheet.AppendLine(string.Join("\t", unitRow));
            this.ExportRows(this.subcatchEvents);
            this.ExportRows(this.nodeEvents);
            this.ExportRows(this.linkEvents);
            return;
        }
        // BuildSeriesTable lays out the header columns in the order subcatchments, nodes, links.
        // The AppendStatistics calls below must keep that order so values land under the right
        // shape.
        this.resultSheet.BuildSeriesTable(this.subcatchEvents, this.nodeEvents, this.linkEvents, this.GetLeadingHeaders(), this.GetLeadingUnits(), this.peakText, this.secondText);
        List<string> row = new List<string>();
        // curvePoints and events have the same length, because CreateCurvePoints makes one point
        // per event, so j indexes both.
        for (int j = 0; j < this.curvePoints.Count; j++)
        {
            row.Clear();
            this.AddEventCells(row, this.events[j]);
            EventAnalysis2.AppendStatistics(row, this.subcatchEvents, j);
            EventAnalysis2.AppendStatistics(row, this.nodeEvents, j);
            EventAnalysis2.AppendStatistics(row, this.linkEvents, j);
            this.resultSheet.AddRow(row);
        }
    }

    /// <summary>
    /// The numbers passed are the sheet positions 0 to 3, matching ResultSheetIndex,
    /// DurationSheetIndex and PeriodSheetIndex.
    /// </summary>
    private void CreateSheets()
    {
        this.eventSheet = new ResultSheet(0, Localizer2.GetLocalizedString("10511"));
        this.resultSheet = new ResultSheet(1, Localizer2.GetLocalizedString("10502"));
        this.durationSheet = new ResultSheet(2, Localizer2.GetLocalizedString("10524"));
        this.periodSheet = new ResultSheet(3, Localizer2.GetLocalizedString("10519"));
    }

    /// <summary>
    /// Shows the four sheets in a modal dialog owned by the main form. The year filter spans the
    /// first and last rainfall samples. The form is disposed once the dialog closes.
    /// </summary>
    private void ShowReport()
    {
        FormEAShowReport formEAShowReport = new FormEAShowReport(new ResultSheet[]
        {
            this.eventSheet,
            this.resultSheet,
            this.durationSheet,
            this.periodSheet
        });
        formEAShowReport.FilterFirstYear = this.rainfallSeries.Time[0].Year;
        formEAShowReport.FilterLastYear = this.rainfallSeries.Time[this.rainfallSeries.Time.Length - 1].Year;
        formEAShowReport.Owner = this.mainForm;
        formEAShowReport.ShowDialog();
        formEAShowReport.Dispose();
    }

    /// <summary>
    /// Returns true only when the whole run logs no message, including per-shape lookup failures
    /// inside ComputeStatistics. With no shape selected in any category it logs an error and stops
    /// before loading events. The static ShapeEvent.computeReturn delegate is pointed at this
    /// instance before ApplyResults, so ShapeEvent calls back into SelectCriticalEvent with this
    /// run's events and return periods.
    /// </summary>
    private bool Calculate()
    {
        bool result;
        try
        {
            if (this.subcatchEvents.Count == 0 && this.nodeEvents.Count == 0 && this.linkEvents.Count == 0)
            {
                this.LogError(Localizer2.GetLocalizedString("10503"));
                result = false;
            }
            else if (!this.Prepare())
            {
                result = false;
            }
            else
            {
                this.ComputeStatistics(this.subcatchEvents, AppConstants.OpenMenuLabel);
                this.ComputeStatistics(this.nodeEvents, AppConstants.SaveMenuLabel);
                this.ComputeStatistics(this.linkEvents, AppConstants.PrintMenuTitle);
                ShapeEvent.computeReturn = new Func<ShapeEvent, List<FunctionDisplayInfo>, int, double>(this.SelectCriticalEvent);
                this.ApplyResults();
                result = (this.errors.Length == 0);
            }
        }
        catch (Exception ex)
        {
            this.LogError(AppHelpers.GetExceptionDetails(ex));
            result = false;
        }
        finally
        {
            this.FlushErrors();
        }
        return result;
    }

    /// <summary>
    /// For each shape, finds the results function named by its label under this category, then the
    /// series for the shape's name, loads it, and computes the function over each event window. The
    /// shape's threshold becomes the lower limit. Each record is added in event order and carries
    /// its event index in lastIndex. A shape whose function or series is missing gets an error
    /// logged and is skipped, so it has no seriesType and no records.
    /// </summary>
    private void ComputeStatistics(List<ShapeEvent> shapeEvents, string category)
    {
        if (shapeEvents == null || shapeEvents.Count == 0)
        {
            return;
        }
        string format = Localizer2.GetLocalizedString("10504");
        ProgressCounter progress = new ProgressCounter(string.Format(format, category.ToLower()), shapeEvents.Count, shapeEvents.Count > 1);
        foreach (ShapeEvent shapeEvent in shapeEvents)
        {
            FunctionType functionType;
            if (!this.resultsFile.TryFindFunction(category, shapeEvent.Label, out functionType))
            {
                this.LogError(string.Format(Localizer2.GetLocalizedString("6209"), category + AppConstants.WordSpacing() + shapeEvent.Label));
            }
            else
            {
                // The header copy has one location slot. It is refilled for every event, so
                // ComputeSeries sees only that event's slice and never the whole series.
                FunctionType windowFunction = EventAnalysis2.CloneFunctionHeader(functionType);
                TimeSeriesType timeSeriesType;
                if (!functionType.TryGetLocation(shapeEvent.Name, out timeSeriesType))
                {
                    this.LogError(string.Format(Localizer2.GetLocalizedString("6072"), shapeEvent.Name));
                }
                else
                {
                    if (!timeSeriesType.IsLoaded)
                    {
                        timeSeriesType.EnsureLoaded();
                    }
                    shapeEvent.seriesType = timeSeriesType;
                    // Passed by ref through ExtractPeriod and on to ComputeSeries, and carried
                    // from one event to the next within this shape.
                    bool startsAtBeginning = true;
                    // With a single shape, progress is reported per event and labelled with the
                    // series ID, rather than once per shape.
                    if (shapeEvents.Count == 1)
                    {
                        progress = new ProgressCounter(string.Format(format, timeSeriesType.ID), this.events.Count, true);
                    }
                    for (int i = 0; i < this.events.Count; i++)
                    {
                        windowFunction.Locations[0] = timeSeriesType.ExtractPeriod(null, this.events[i].StartTime, this.events[i].EndTime, true, ref startsAtBeginning);
                        FunctionDisplayInfo info = this.CreateDisplayInfo(shapeEvent, i);
                        ObjFunction.ComputeSeries(info, windowFunction, startsAtBeginning);
                        shapeEvent.AddRecord(info);
                        progress.Increment(1);
                    }
                    progress.Increment(1);
                }
            }
        }
        progress.Finish();
    }

    /// <summary>
    /// Loads and checks everything Calculate, ExportInputFile and the report need, stopping at the
    /// first failure with a logged message. The order is: events, parsed intervals, results file,
    /// and the series for category ErrorMessageHeader and type DefaultFileLabel. In report mode it
    /// then builds curve points and checks the column limits. Finally it gets return periods from
    /// the cache or computes them.
    /// </summary>
    private bool Prepare()
    {
        this.events = this.LoadEvents();
        if (this.events == null || this.events.Count == 0)
        {
            this.LogError(Localizer2.GetLocalizedString("4580"));
            return false;
        }
        string error;
        // Intervals are parsed again on every call, so edits to IntervalsText take effect. The IDF
        // path below replaces them with the curve's own durations.
        this.intervals = EventAnalysis2.ParseIntervals(this.IntervalsText, out error);
        if (error != null)
        {
            this.LogError(string.Format(Localizer2.GetLocalizedString("9608"), Localizer2.GetLocalizedString("1339")) + AppConstants.ColonSeparator() + this.IntervalsText + "\r\n" + error);
            return false;
        }
        this.resultsFile = this.mainForm.GetContext().GetResultsFile();
        if (this.resultsFile == null)
        {
            this.LogError(Localizer2.GetLocalizedString("711"));
            return false;
        }
        FunctionType functionType;
        if (!this.resultsFile.TryFindFunction(AppConstants.ErrorMessageHeader, GigaChart.DefaultFileLabel(), out functionType))
        {
            this.LogError(string.Format(Localizer2.GetLocalizedString("6209"), AppConstants.ErrorMessageHeader + AppConstants.WordSpacing() + GigaChart.DefaultFileLabel()));
            return false;
        }
        // Only the first location of that function is used as the series for event windows and
        // return periods.
        TimeSeriesType timeSeriesType = functionType.Locations[0];
        if (!timeSeriesType.IsLoaded)
        {
            timeSeriesType.EnsureLoaded();
        }
        this.rainfallSeries = timeSeriesType;
        if (this.isReporting)
        {
            this.curvePoints = this.CreateCurvePoints();
            // The column-per-event layout gets one result-sheet column per event. The other layout
            // gets two per shape. Each is capped at 250 events or shapes.
            if (this.EntityInRow)
            {
                if (this.events.Count > 250)
                {
                    this.LogError(string.Concat(new string[]
                    {
                        Localizer2.GetLocalizedString("10505"),
                        AppConstants.WordSpacing(),
                        "(",
                        string.Format(Localizer2.GetLocalizedString("10506"), this.events.Count),
                        ")",
                        AppConstants.SentenceEnd()
                    }));
                    return false;
                }
            }
            else
            {
                int shapeCount = this.subcatchEvents.Count + this.nodeEvents.Count + this.linkEvents.Count;
                if (shapeCount > 250)
                {
                    this.LogError(string.Concat(new string[]
                    {
                        Localizer2.GetLocalizedString("10507"),
                        AppConstants.WordSpacing(),
                        "(",
                        string.Format(Localizer2.GetLocalizedString("10508"), shapeCount),
                        ")",
                        AppConstants.SentenceEnd()
                    }));
                    return false;
                }
            }
        }
        // A report always recomputes. A plain run reuses the cached return periods when
        // IsCacheValid passes, and that call has already copied them into returnPeriods.
        if (this.isReporting || !this.IsCacheValid())
        {
            if (this.UseIdf)
            {
                if (!this.ComputeIdfReturnPeriods(timeSeriesType))
                {
                    return false;
                }
            }
            else
            {
                PeriodAnalysis analysis = new PeriodAnalysis();
                analysis.SetDurations(this.intervals);
                analysis.plottingPosition = this.PlottingPosition;
                IdfCurveBuilder builder = new IdfCurveBuilder();
                builder.SetSource(timeSeriesType, analysis);
                // The non-IDF path needs curvePoints. In a plain run these are whatever a previous
                // report left, or null.
                if (!builder.ComputeReturnValues(this.events, this.curvePoints, out this.returnPeriods))
                {
                    return false;
                }
            }
            // Recorded only after a successful computation, so a failed run never leaves a cache
            // that matches.
            this.CacheSettings();
        }
        // Event totals are only for the event sheet, so plain recalculations skip the extra passes
        // over the series.
        if (this.isReporting)
        {
            this.ComputeEventTotals();
        }
        return true;
    }

    /// <summary>
    /// The cache is a second EventAnalysis2 that only stores the inputs of the last computation and
    /// its return periods. It holds the same array, not a copy. Its timestamps are read now, after
    /// the computation. Only the fields compared by IsCacheValid are set.
    /// </summary>
    private void CacheSettings()
    {
        if (this.cachedRun == null)
        {
            this.cachedRun = new EventAnalysis2();
        }
        this.cachedRun.EventFilePath = this.EventFilePath;
        this.cachedRun.UseIdf = this.UseIdf;
        this.cachedRun.IdfFilePath = this.IdfFilePath;
        this.cachedRun.PlottingPosition = this.PlottingPosition;
        this.cachedRun.IntervalsText = this.IntervalsText;
        this.cachedRun.eventFileTime = this.GetFileTime(this.EventFilePath);
        this.cachedRun.outputFileTime = this.GetFileTime(this.mainForm.CurrentProject.OutputFilePath);
        this.cachedRun.returnPeriods = this.returnPeriods;
    }

    /// <summary>
    /// When FileInfo throws, for example on a null or empty path, the current time is used instead.
    /// A later check then reads a newer current time, so the cache counts as stale.
    /// </summary>
    private DateTime GetFileTime(string path)
    {
        DateTime result;
        try
        {
            result = new FileInfo(path).LastWriteTime;
        }
        catch
        {
            result = DateTime.Now;
        }
        return result;
    }

    /// <summary>
    /// The cache is valid only when every stored setting equals the current one and neither the
    /// event file nor the output file has a newer write time than the one stored. LookbackDays,
    /// durations, PerYear and EntityInRow are not checked. On success the cached return periods are
    /// copied into this instance.
    /// </summary>
    private bool IsCacheValid()
    {
        if (this.cachedRun == null)
        {
            return false;
        }
        if (this.cachedRun.EventFilePath != this.EventFilePath)
        {
            return false;
        }
        if (this.cachedRun.UseIdf != this.UseIdf)
        {
            return false;
        }
        if (this.cachedRun.IdfFilePath != this.IdfFilePath)
        {
            return false;
        }
        if (this.cachedRun.PlottingPosition != this.PlottingPosition)
        {
            return false;
        }
        if (this.cachedRun.IntervalsText != this.IntervalsText)
        {
            return false;
        }
        if (this.cachedRun.eventFileTime < this.GetFileTime(this.EventFilePath))
        {
            return false;
        }
        if (this.cachedRun.outputFileTime < this.GetFileTime(this.mainForm.CurrentProject.OutputFilePath))
        {
            return false;
        }
        this.returnPeriods = this.cachedRun.returnPeriods;
        return true;
    }

    /// <summary>
    /// Writes the title, header row and unit row of the event sheet, and creates a live table with
    /// one column per header cell. The columns are the four leading event cells; peak, second,
    /// total and look-back; a value and a return period per interval; and two final cells. With the
    /// default ten intervals that is 4 + 4 + 20 + 2 = 30 columns. The order must match
    /// WriteEventRow cell for cell.
    /// </summary>
    private void WriteEventHeader()
    {
        List<string> row = this.GetLeadingHeaders();
        row.Add(this.peakText);
        row.Add(this.secondText);
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            row.Add(Resources.totalCN);
        }
        else
        {
            row.Add(Localizer2.GetLocalizedString("4735"));
        }
        row.Add(string.Format(Localizer2.GetLocalizedString("10509"), this.LookbackDays));
        // With no rainfall series, the ?. operator passes null as the data units.
        ConfigEntry entry = ObjFunction.GetUnitDefinition(this.rainfallSeries?.Fn.DataUnits);
        string arg = Localizer2.GetLocalizedString("2179") + string.Format(this.unitsFormat, entry.Value);
        string arg2 = Localizer2.GetLocalizedString("4268") + string.Format(this.unitsFormat, this.rainfallSeries?.Fn.DataUnits);
        // Used here only to get a label for each current interval. Two header cells per interval
        // repeat the same label above the value and return-period units.
        PeriodAnalysis analysis = new PeriodAnalysis();
        analysis.SetDurations(this.intervals);
        for (int i = 0; i < this.intervals.Length; i++)
        {
            row.Add(analysis.durationLabels[i]);
            row.Add(analysis.durationLabels[i]);
        }
        row.Add(Localizer2.GetLocalizedString("4724"));
        row.Add(Localizer2.GetLocalizedString("10510"));
        this.eventSheet.AppendLine(Localizer2.GetLocalizedString("10511"));
        this.eventSheet.AppendLine(string.Join("\t", row));
        string[] headers = row.ToArray();
        row = this.GetLeadingUnits();
        row.Add(arg2);
        row.Add(GigaChart.DefaultFileLabel());
        row.Add(arg);
        row.Add(arg);
        for (int j = 0; j < this.intervals.Length; j++)
        {
            row.Add(arg2);
            row.Add(this.returnPeriodText);
        }
        row.Add(this.returnPeriodText);
        row.Add(string.Format(this.unitsFormat, Localizer2.GetLocalizedString("4300")));
        this.eventSheet.AppendLine(string.Join("\t", row));
        string[] units = row.ToArray();
        // Columns are named Column1, Column2 and so on, and the caption carries the visible header
        // and units. Indexes 1, 2 and 5 are DateTime because WriteEventRow puts the event start,
        // the event end and the peak timestamp there. All other columns are double.
        DataTable table = this.eventSheet.StartLiveTable(this.eventSheet.Name);
        Type doubleType = typeof(double);
        Type dateType = typeof(DateTime);
        for (int k = 0; k < units.Length; k++)
        {
            string name = string.Format("Column{0}", k + 1);
            DataColumn dataColumn;
            if (k == 1 || k == 2 || k == 5)
            {
                dataColumn = table.Columns.Add(name, dateType);
            }
            else
            {
                dataColumn = table.Columns.Add(name, doubleType);
            }
            this.eventSheet.SetColumnCaption(dataColumn, headers[k], units[k]);
        }
    }

    /// <summary>
    /// Header row for the four leading event columns shared by the event sheet and the series
    /// table. Only the duration column has header text.
    /// </summary>
    private List<string> GetLeadingHeaders()
    {
        return new List<string>
        {
            "",
            "",
            "",
            Localizer2.GetLocalizedString("4301")
        };
    }

    /// <summary>
    /// Unit row for the same four columns: event number, start, end and duration units.
    /// AddEventCells fills them in that order.
    /// </summary>
    private List<string> GetLeadingUnits()
    {
        return new List<string>
        {
            this.eventText + AppConstants.WordSpacing() + "#",
            Localizer2.GetLocalizedString("4316"),
            AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("9272")),
            string.Format(this.unitsFormat, Localizer2.GetLocalizedString("8008").Trim())
        };
    }

    /// <summary>
    /// Loads the IDF curve named by IdfFilePath and copies it, through the scratch grid, into a
    /// table keyed by duration. Each key holds pairs that ExceedanceCalculator.Interpolate reads as
    /// (return period, depth). The intervals become the table keys in dictionary order, so index i
    /// of intervals is the duration CalculateReturns looks up for depth i. The evaluator then calls
    /// CalculateReturns once per event and collects the results into returnPeriods. A curve that
    /// fails to load is logged and returns false.
    /// </summary>
    private bool ComputeIdfReturnPeriods(TimeSeriesType series)
    {
        EventAnalysis2.ExceedanceCalculator calculator = new EventAnalysis2.ExceedanceCalculator();
        calculator.owner = this;
        IdfCurve curve = IdfCurve.LoadByName(this.IdfFilePath);
        if (curve == null)
        {
            this.LogError(string.Format(Localizer2.GetLocalizedString("10512"), this.IdfFilePath));
            return false;
        }
        curve.RefreshGrid(this.idfGrid);
        calculator.thresholdTable = new Dictionary<int, List<Tuple<double, double>>>();
        curve.FillSeriesData(calculator.thresholdTable, this.idfGrid);
        List<int> intervalKeys = new List<int>();
        foreach (int item in calculator.thresholdTable.Keys)
        {
            intervalKeys.Add(item);
        }
        this.intervals = intervalKeys.ToArray();
        ExceedanceEvaluator evaluator = new ExceedanceEvaluator(curve, series);
        this.returnPeriods = evaluator.ComputeReturnPeriods(this.events, new Func<int, float[], double>(calculator.CalculateReturns));
        return true;
    }

    /// <summary>
    /// Adds the four leading cells: label, start, end, and duration in hours rounded to two
    /// decimals. For example, a 95-minute event gives 1.58.
    /// </summary>
    private void AddEventCells(List<string> cells, DisaggregationEngine.StormEvent stormEvent)
    {
        cells.Add(stormEvent.Label);
        cells.Add(stormEvent.StartTime.ToString());
        cells.Add(stormEvent.EndTime.ToString());
        cells.Add(Math.Round(stormEvent.Duration.TotalHours, 2).ToString());
    }

    /// <summary>
    /// Builds one event-sheet row from a curve point, in the column order of WriteEventHeader. Then
    /// come the value and return-period pairs per interval. The last two cells are the point's
    /// return period and the interval at recordIndex. For example, with the default intervals,
    /// recordIndex 4 prints 60.
    /// </summary>
    private void WriteEventRow(CurvePoint point)
    {
        EventAnalysis2.ResultRowContext context;
        context.Result = point;
        // The not-available text fills both cells of an interval that has no depth.
        context.NotAvailable = FormMain.localizedLabel6;
        context.Cells = new List<string>();
        this.AddEventCells(context.Cells, context.Result.Series);
        context.Cells.Add(context.Result.rawValue.ToString());
        context.Cells.Add(context.Result.timestamp.ToString());
        context.Cells.Add(context.Result.minimum.ToString());
        context.Cells.Add(context.Result.maximum.ToString());
        for (int i = 0; i < this.intervals.Length; i++)
        {
            EventAnalysis2.AddIntervalCells(i, ref context);
        }
        context.Cells.Add(context.Result.position.ToString());
        context.Cells.Add(this.intervals[context.Result.recordIndex].ToString());
        this.eventSheet.AddRow(context.Cells);
    }

    /// <summary>
    /// Registered as ShapeEvent.computeReturn. Picks the record with the lowest value in row
    /// statisticIndex, column 0. A tie keeps the earlier record. Its lastIndex maps back to the
    /// event, which is stored as the shape's parent series, and that event's return period is
    /// returned. For example, values 3, 1, 1 for events 0, 1, 2 pick event 1. With no records it
    /// returns 0 and leaves ParentSeries unchanged.
    /// </summary>
    private double SelectCriticalEvent(ShapeEvent shapeEvent, List<FunctionDisplayInfo> records, int statisticIndex)
    {
        if (records == null || records.Count == 0)
        {
            return 0.0;
        }
        double lowestValue = records[0].values[statisticIndex, 0];
        int lowestEvent = records[0].lastIndex;
        for (int i = 1; i < records.Count; i++)
        {
            if (records[i].values[statisticIndex, 0] < lowestValue)
            {
                lowestValue = records[i].values[statisticIndex, 0];
                lowestEvent = records[i].lastIndex;
            }
        }
        shapeEvent.ParentSeries = this.events[lowestEvent];
        return this.returnPeriods[lowestEvent];
    }

    /// <summary>
    /// Carries the shape's threshold into the computation and the event index out of it, so later
    /// code can map the record back to events and returnPeriods.
    /// </summary>
    private FunctionDisplayInfo CreateDisplayInfo(ShapeEvent shapeEvent, int eventIndex)
    {
        return new FunctionDisplayInfo
        {
            lowerLimit = shapeEvent.EaThreshold,
            lastIndex = eventIndex
        };
    }

    /// <summary>
    /// Copies only the identifying header fields. Locations is filled through a collection
    /// initializer, which calls Add on the list the new FunctionType already holds, leaving a
    /// single null slot for callers to fill.
    /// </summary>
    private static FunctionType CloneFunctionHeader(FunctionType source)
    {
        return new FunctionType
        {
            Category = source.Category,
            Type = source.Type,
            DataUnits = source.DataUnits,
            Locations = 
            {
                null
            }
        };
    }

    /// <summary>
    /// Fills the event-sheet columns of each curve point in two passes over the rainfall series
    /// with a zero lower limit. The first pass covers the event window itself and stores values[0,
    /// 0], the start date and values[9, 0] as rawValue, timestamp and minimum. The second pass
    /// covers the LookbackDays before the event start and stores its values[9, 0] as maximum. With
    /// LookbackDays 7, an event starting at noon is paired with the window from noon seven days
    /// earlier up to that start. The progress total is twice the event count, one tick per event
    /// per pass.
    /// </summary>
    private void ComputeEventTotals()
    {
        FunctionType functionType = EventAnalysis2.CloneFunctionHeader(this.rainfallSeries.Fn);
        FunctionDisplayInfo info = new FunctionDisplayInfo
        {
            lowerLimit = 0f
        };
        bool startsAtBeginning = true;
        ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("4744"), this.events.Count * 2, true);
        for (int i = 0; i < this.events.Count; i++)
        {
            functionType.Locations[0] = this.rainfallSeries.ExtractPeriod(null, this.events[i].StartTime, this.events[i].EndTime, true, ref startsAtBeginning);
            ObjFunction.ComputeSeries(info, functionType, startsAtBeginning);
            this.curvePoints[i].rawValue = info.values[0, 0];
            this.curvePoints[i].timestamp = info.startDate;
            this.curvePoints[i].minimum = info.values[9, 0];
            progress.Increment(0);
        }
        for (int j = 0; j < this.events.Count; j++)
        {
            functionType.Locations[0] = this.rainfallSeries.ExtractPeriod(null, this.events[j].StartTime.AddDays(-this.LookbackDays), this.events[j].StartTime, true, ref startsAtBeginning);
            ObjFunction.ComputeSeries(info, functionType, startsAtBeginning);
            this.curvePoints[j].maximum = info.values[9, 0];
            progress.Increment(0);
        }
        progress.Finish();
    }

    /// <summary>
    /// Each ShapeEvent writes its results to its own shape. The attribute view is refreshed once at
    /// the end rather than per shape.
    /// </summary>
    private void ApplyResults()
    {
        this.ApplyEvents(this.subcatchEvents);
        this.ApplyEvents(this.nodeEvents);
        this.ApplyEvents(this.linkEvents);
        this.mainForm.RefreshAttributesAsync();
    }

    private void ApplyEvents(List<ShapeEvent> shapeEvents)
    {
        if (shapeEvents.Count == 0)
        {
            return;
        }
        for (int i = 0; i < shapeEvents.Count; i++)
        {
            shapeEvents[i].Apply();
        }
    }

    /// <summary>
    /// Rebuilds all three lists from the layers on each call. Index 0 of ObjectTypeNames feeds the
    /// subcatchment list, indexes 1 to 4 the node list, and indexes 5 onward the link list. A name
    /// with no vector layer in the viewer adds nothing.
    /// </summary>
    private void CollectEvents()
    {
        this.subcatchEvents = new List<ShapeEvent>();
        this.CollectLayerEvents(this.subcatchEvents, 0);
        this.nodeEvents = new List<ShapeEvent>();
        for (int i = 1; i <= 4; i++)
        {
            this.CollectLayerEvents(this.nodeEvents, i);
        }
        this.linkEvents = new List<ShapeEvent>();
        for (int j = 5; j < AppConstants.ObjectTypeNames.Length; j++)
        {
            this.CollectLayerEvents(this.linkEvents, j);
        }
    }

    /// <summary>
    /// A missing file logs the message with the path and returns null. Prepare treats null and an
    /// empty list the same way.
    /// </summary>
    private List<DisaggregationEngine.StormEvent> LoadEvents()
    {
        if (!File.Exists(this.EventFilePath))
        {
            this.LogError(Localizer2.GetLocalizedString("4775") + "\r\n\r\n" + this.EventFilePath);
            return null;
        }
        return EventsFile.Load(this.EventFilePath, null);
    }

    /// <summary>
    /// One point per event, carrying the event's index. This index is how GetDurationsInRange
    /// results and the duration summary refer back to events and returnPeriods.
    /// </summary>
    private List<CurvePoint> CreateCurvePoints()
    {
        List<CurvePoint> list = new List<CurvePoint>();
        for (int i = 0; i < this.events.Count; i++)
        {
            list.Add(new CurvePoint(this.events[i], i));
        }
        return list;
    }

    /// <summary>
    /// Sorts a copy so curvePoints keeps event order. ExceedanceCalculator and WriteEventRow index
    /// it by event. The copy is sorted ascending by position with an exchange sort.
    /// </summary>
    private List<CurvePoint> GetSortedCurvePoints()
    {
        List<CurvePoint> list = new List<CurvePoint>();
        for (int i = 0; i < this.curvePoints.Count; i++)
        {
            list.Add(this.curvePoints[i]);
        }
        for (int j = 0; j < list.Count - 1; j++)
        {
            for (int k = j + 1; k < list.Count; k++)
            {
                if (list[j].position > list[k].position)
                {
                    CurvePoint value = list[j];
                    list[j] = list[k];
                    list[k] = value;
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Looks the layer up by its object type name. A missing or non-vector layer adds no shapes.
    /// </summary>
    private void CollectLayerEvents(List<ShapeEvent> shapeEvents, int typeIndex)
    {
        TGIS_LayerVector layer = VectorLayerExtensions.FindLayerByName(this.mainForm.GisViewer, AppConstants.ObjectTypeNames[typeIndex]) as TGIS_LayerVector;
        if (layer != null)
        {
            List<long> uids = AppHelpers.GetAllShapeIds(layer);
            this.CollectShapeEvents(shapeEvents, layer, uids);
        }
    }

    /// <summary>
    /// Makes a ShapeEvent for each shape whose "EA_Func" field holds a real function. The literal
    /// matches FunctionFieldName.
    /// </summary>
    private void CollectShapeEvents(List<ShapeEvent> shapeEvents, TGIS_LayerVector layer, List<long> uids)
    {
        for (int i = 0; i < uids.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(uids[i]);
            shape = shape.MakeEditable();
            string functionName = AppHelpers.GetShapeFieldString(shape, "EA_Func");
            if (this.IsFunctionSelected(functionName))
            {
                ShapeEvent item = new ShapeEvent(shape, functionName);
                shapeEvents.Add(item);
            }
        }
    }

    /// <summary>
    /// Empty text and the placeholder caption, compared with trimming and ignoring case, both mean
    /// the shape is left out of the analysis.
    /// </summary>
    private bool IsFunctionSelected(string functionName)
    {
        return !string.IsNullOrEmpty(functionName) && !AppHelpers.EqualsIgnoreCaseTrimmed(functionName, FormMain.InfoCaption());
    }

    /// <summary>
    /// True only when the analysis is enabled, the SWMM engine check passes, the layer index is
    /// valid, and the name matches one of the four field names, trimmed and ignoring case.
    /// </summary>
    internal bool IsColumnName(int layerIndex, string fieldName)
    {
        if (this.IsEnabled && this.mainForm.IsSwmmEngine() && this.mainForm.IsValidLayerType(layerIndex))
        {
            for (int i = 0; i < EventAnalysis2.GetColumnDefinitions().Length; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, EventAnalysis2.GetColumnDefinitions()[i].FieldName))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Recalculates just this one shape after it changes. A null shape is ignored.
    /// </summary>
    internal void OnShapeChanged(TGIS_Shape shape)
    {
        if (shape != null)
        {
            List<long> uids = new List<long>();
            uids.Add(shape.Uid);
            this.RecalculateLayer(shape.Layer, uids);
        }
    }

    internal void RecalculateLayer(TGIS_LayerVector layer, List<long> uids)
    {
        // CollectEventsForLayer replaces all three event lists, so Calculate then covers only this
        // layer's shapes. It returns null for a layer outside the three kinds, and such a layer is
        // skipped.
        List<ShapeEvent> collected = this.CollectEventsForLayer(layer, uids);
        if (collected == null)
        {
            return;
        }
        // No given shape has a function chosen. Their result fields are zeroed directly instead of
        // calling Calculate, which would log an error for an empty selection.
        if (collected.Count == 0)
        {
            this.ClearResults(layer, uids);
            return;
        }
        this.Calculate();
    }

    /// <summary>
    /// Sets exceed and return to 0 on each given shape, then re-evaluates the expression fields
    /// that read those two fields. The expression fields are looked up once for the layer.
    /// </summary>
    private void ClearResults(TGIS_LayerVector layer, List<long> uids)
    {
        List<TField> fields = LayerFieldConfig.GetFieldsByNames(layer, new string[]
        {
            "EA_Exceed",
            "EA_Return"
        });
        for (int i = 0; i < uids.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(uids[i]);
            shape.SetField("EA_Exceed", 0);
            shape.SetField("EA_Return", 0);
            ShapeExtensions.ApplyExpressionFields(shape, fields);
        }
    }

    /// <summary>
    /// Zeroes the result fields of every shape on every object layer that exists and has shapes.
    /// Function and threshold fields are left as they are.
    /// </summary>
    internal void ClearAllLayers()
    {
        string[] layerNames = AppConstants.ObjectTypeNames;
        for (int i = 0; i < layerNames.Length; i++)
        {
            TGIS_LayerVector layer = this.mainForm.GisViewer.Get(layerNames[i]) as TGIS_LayerVector;
            if (layer != null)
            {
                List<long> ids = AppHelpers.GetAllShapeIds(layer);
                if (ids.Count > 0)
                {
                    this.ClearResults(layer, ids);
                }
            }
        }
    }

    /// <summary>
    /// Resets all three lists, then fills only the one matching the layer's index, as judged by the
    /// main form's IsKindZeroIndex, IsLayerTypeEnabled and IsLayerTypeExtended checks in that
    /// order. Only the given shape ids are read. A layer index that passes none of the checks
    /// returns null, and the lists are left empty.
    /// </summary>
    private List<ShapeEvent> CollectEventsForLayer(TGIS_LayerVector layer, List<long> uids)
    {
        int layerIndex = this.mainForm.GetLayerNameIndex(layer.Name);
        this.subcatchEvents = new List<ShapeEvent>();
        this.nodeEvents = new List<ShapeEvent>();
        this.linkEvents = new List<ShapeEvent>();
        List<ShapeEvent> result;
        if (this.mainForm.IsKindZeroIndex(layerIndex))
        {
            result = this.subcatchEvents;
        }
        else if (this.mainForm.IsLayerTypeEnabled(layerIndex))
        {
            result = this.nodeEvents;
        }
        else if (this.mainForm.IsLayerTypeExtended(layerIndex))
        {
            result = this.linkEvents;
        }
        else
        {
            return null;
        }
        this.CollectShapeEvents(result, layer, uids);
        return result;
    }

    /// <summary>
    /// Regenerates the model input file at the project's temporary path with its simulation dates
    /// set to the first event. It then applies results through SelectCriticalEvent. Prepare runs in
    /// non-report mode here, so cached return periods are used when valid. Any failure, including
    /// missing date lines, ends without writing the file, and errors are flushed at the end.
    /// </summary>
    internal void ExportInputFile()
    {
        if (!this.IsEnabled)
        {
            return;
        }
        try
        {
            if (!this.Prepare())
            {
                return;
            }
            SwmmInputWriter writer = new SwmmInputWriter(this.mainForm.GetProject(), this.mainForm.CurrentProject.swmmVersion);
            writer.WriteAllSectionsWithProgress(false);
            List<string> lines = writer.lines;
            int[] dateLines;
            int optionLine;
            if (!this.FindDateLines(lines, out dateLines, out optionLine))
            {
                return;
            }
            // FindDateLines reports -1 when the option keyword is absent. In that case the line is
            // left as written.
            if (optionLine > 0)
            {
                lines[optionLine] = FieldCatalog.OptionKeywords[40] + "     1";
            }
            // Only the first event's start and end are written. The six date lines are replaced
            // while the output is written, not in the list.
            this.WriteInputFile(this.mainForm.CurrentProject.GetTempInpPath(), lines, this.GetDateLines(this.events[0], dateLines));
            ShapeEvent.computeReturn = new Func<ShapeEvent, List<FunctionDisplayInfo>, int, double>(this.SelectCriticalEvent);
            this.ApplyResults();
        }
        catch (Exception ex)
        {
            this.LogError(AppHelpers.GetExceptionDetails(ex));
        }
        finally
        {
            this.FlushErrors();
        }
    }

    /// <summary>
    /// Writes each line, using the replacement text where the index has one. FileMode.Create
    /// overwrites any existing file. The writer is closed before the stream.
    /// </summary>
    private void WriteInputFile(string path, List<string> lines, Dictionary<int, string> replacements)
    {
        FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
        StreamWriter writer = AppHelpers.CreateStreamWriter(fileStream);
        for (int i = 0; i < lines.Count; i++)
        {
            if (replacements.ContainsKey(i))
            {
                string value;
                replacements.TryGetValue(i, out value);
                writer.WriteLine(value);
            }
            else
            {
                writer.WriteLine(lines[i]);
            }
        }
        writer.Close();
        fileStream.Close();
    }

    private Dictionary<int, string> GetDateLines(DisaggregationEngine.StormEvent stormEvent, int[] lineIndexes)
    {
        // The date is written as MM/dd/yyyy and the time as HH:mm:ss, so an event starting at
        // 14:30 on 3 July 2015 gives "07/03/2015" and "14:30:00". These use the invariant
        // culture's separators.
        string dateFormat = "MM/dd/yyyy";
        string timeFormat = "HH:mm:ss";
        Dictionary<int, string> replacements = new Dictionary<int, string>();
        string startDate = stormEvent.StartTime.ToString(dateFormat, CultureInfo.InvariantCulture);
        string startTime = stormEvent.StartTime.ToString(timeFormat, CultureInfo.InvariantCulture);
        replacements.Add(lineIndexes[0], FieldCatalog.OptionKeywords[3] + "     " + startDate);
        replacements.Add(lineIndexes[1], FieldCatalog.OptionKeywords[4] + "     " + startTime);
        replacements.Add(lineIndexes[2], FieldCatalog.OptionKeywords[5] + "     " + startDate);
        replacements.Add(lineIndexes[3], FieldCatalog.OptionKeywords[6] + "     " + startTime);
        startDate = stormEvent.EndTime.ToString(dateFormat, CultureInfo.InvariantCulture);
        startTime = stormEvent.EndTime.ToString(timeFormat, CultureInfo.InvariantCulture);
        replacements.Add(lineIndexes[4], FieldCatalog.OptionKeywords[7] + "     " + startDate);
        replacements.Add(lineIndexes[5], FieldCatalog.OptionKeywords[8] + "     " + startTime);
        return replacements;
    }

    /// <summary>
    /// Finds the [OPTIONS] section and scans it up to the next line starting with '['. The first
    /// line starting with keyword 3 and the five lines after it are taken as the six date and time
    /// lines. They must be consecutive and in the order GetDateLines expects, keywords 3 to 8. An
    /// index still at 0 means that line was not found, because the header itself sits at index 0 or
    /// later. Any such index returns false.
    /// </summary>
    private bool FindDateLines(List<string> lines, out int[] lineIndexes, out int optionLine)
    {
        string a = "[OPTIONS]";
        lineIndexes = new int[6];
        optionLine = -1;
        int i;
        for (i = 0; i < lines.Count; i++)
        {
            if (lines[i] == a)
            {
                break;
            }
        }
        for (i++; i < lines.Count; i++)
        {
            if (string.IsNullOrEmpty(lines[i]))
            {
                continue;
            }
            if (lines[i][0] == '[')
            {
                break;
            }
            // The inner loop moves i past all six lines, so the check below looks at the line
            // after them.
            if (lines[i].StartsWith(FieldCatalog.OptionKeywords[3]))
            {
                for (int j = 0; j < lineIndexes.Length; j++)
                {
                    lineIndexes[j] = i;
                    i++;
                }
            }
            if (lines[i].StartsWith(FieldCatalog.OptionKeywords[40]))
            {
                optionLine = i;
            }
        }
        for (int k = 0; k < lineIndexes.Length; k++)
        {
            if (lineIndexes[k] <= 0)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The placeholder first, then the type of every function whose Category equals the given
    /// category. The comparison is exact and case-sensitive, and duplicates are kept. The buffer is
    /// cleared first, so earlier calls leave nothing behind.
    /// </summary>
    private static string[] GetFunctionTypes(FileType fileType, string category, ref EventAnalysis2.FunctionNameBuffer buffer)
    {
        buffer.Names.Clear();
        buffer.Names.Add(FormMain.InfoCaption());
        foreach (FunctionType functionType in fileType.Fns)
        {
            if (functionType.Category == category)
            {
                buffer.Names.Add(functionType.Type);
            }
        }
        return buffer.Names.ToArray();
    }

    /// <summary>
    /// Adds only the definitions the layer lacks, so existing field values survive. It then gives
    /// every shape the defaults of just those new fields. The layer field configuration is rebuilt
    /// whether or not anything was added.
    /// </summary>
    private void AddColumns(string layerName, FieldCatalog.FieldDefinition[] definitions)
    {
        TGIS_LayerVector layer = VectorLayerExtensions.FindLayerByName(this.mainForm.GisViewer, layerName) as TGIS_LayerVector;
        if (layer != null)
        {
            List<FieldCatalog.FieldDefinition> missing = VectorLayerExtensions.GetMissingFieldDefinitions(layer, definitions);
            if (missing.Count > 0)
            {
                FieldCatalog.FieldDefinition[] missingDefinitions = missing.ToArray();
                this.mainForm.LayerSynchronizer.AddFields(layer, missingDefinitions);
                this.InitializeColumns(layer, missingDefinitions);
            }
            new LayerFieldConfig(layer);
        }
    }

    /// <summary>
    /// Deletes every definition's field that exists in the layer's field index map. The field
    /// configuration is rebuilt only when at least one field was deleted.
    /// </summary>
    private void RemoveColumns(string layerName, FieldCatalog.FieldDefinition[] definitions)
    {
        bool removedAny = false;
        TGIS_LayerVector layer = VectorLayerExtensions.FindLayerByName(this.mainForm.GisViewer, layerName) as TGIS_LayerVector;
        if (layer != null)
        {
            Dictionary<string, int> fieldIndexes = VectorLayerExtensions.GetFieldIndexMap(layer);
            for (int i = 0; i < definitions.Length; i++)
            {
                string fieldName = definitions[i].GetFieldName();
                if (!string.IsNullOrEmpty(fieldName) && fieldIndexes.ContainsKey(fieldName))
                {
                    layer.DeleteField(fieldName);
                    removedAny = true;
                }
            }
            if (removedAny)
            {
                new LayerFieldConfig(layer);
            }
        }
    }

    /// <summary>
    /// For each function group, writes a title line, the two header rows, then one row per shape
    /// per period. Each row has the period label, the shape name and the threshold. It then has the
    /// number of the period's events whose record has values[5, 0] above zero, then peak and
    /// return-period ranges over those events. For no events the count is "0" and the rest are
    /// missing. For one event its value and return period appear twice. For several events, say
    /// indexes 3 and 7, the row shows the maximum and minimum of values[0, 0] and of returnPeriods
    /// over those two.
    /// </summary>
    private void WritePeriodRows(List<ShapeEvent> shapeEvents, string category, ref EventAnalysis2.ReportContext context)
    {
        if (shapeEvents == null || shapeEvents.Count == 0)
        {
            return;
        }
        Dictionary<string, List<ShapeEvent>> groups = this.GroupByFunction(shapeEvents);
        List<string> row = new List<string>();
        foreach (KeyValuePair<string, List<ShapeEvent>> group in groups)
        {
            shapeEvents = group.Value;
            if (shapeEvents != null && shapeEvents.Count != 0)
            {
                this.periodSheet.AppendLine(category + AppConstants.WordSpacing() + group.Key);
                bool hasTotal;
                this.WritePeriodHeader(shapeEvents[0], category, group.Key, out hasTotal);
                for (int i = 0; i < shapeEvents.Count; i++)
                {
                    for (int j = 0; j < context.Periods.Count; j++)
                    {
                        this.StartPeriodRow(row, context.Periods[j].StartTime, shapeEvents[i], ref context);
                        List<int> eventIndexes = EventAnalysis2.FilterPositive(shapeEvents[i], context.IntervalGroups[j]);
                        if (eventIndexes.Count == 0)
                        {
                            row.Add("0");
                            row.Add(FormMain.MissingValueText);
                            row.Add(FormMain.MissingValueText);
                            row.Add(FormMain.MissingValueText);
                            row.Add(FormMain.MissingValueText);
                            if (hasTotal)
                            {
                                row.Add(FormMain.MissingValueText);
                            }
                        }
                        else if (eventIndexes.Count == 1)
                        {
                            row.Add("1");
                            FunctionDisplayInfo info = shapeEvents[i].records[eventIndexes[0]];
                            row.Add(info.values[0, 0].ToString());
                            row.Add(info.values[0, 0].ToString());
                            row.Add(this.returnPeriods[eventIndexes[0]].ToString());
                            row.Add(this.returnPeriods[eventIndexes[0]].ToString());
                            if (hasTotal)
                            {
                                row.Add(info.values[9, 0].ToString());
                            }
                        }
                        else
                        {
                            row.Add(eventIndexes.Count.ToString());
                            double maximum;
                            double minimum;
                            EventAnalysis2.GetRange(shapeEvents[i], eventIndexes, 0, out maximum, out minimum);
                            row.Add(maximum.ToString());
                            row.Add(minimum.ToString());
                            this.GetReturnRange(eventIndexes, out maximum, out minimum, ref context);
                            row.Add(maximum.ToString());
                            row.Add(minimum.ToString());
                            if (hasTotal)
                            {
                                row.Add(EventAnalysis2.FormatTotalDuration(shapeEvents[i], eventIndexes));
                            }
                        }
                        this.periodSheet.AppendLine(string.Join("\t", row));
                    }
                    // Progress moves once per shape, after all its period rows.
                    context.Progress.Increment(8);
                }
                // A null line separates one function group from the next.
                this.periodSheet.AppendLine(null);
            }
        }
    }

    /// <summary>
    /// Clears the reused row and writes the period label, shape name and threshold. In the custom
    /// "MM/yyyy" format, '/' stands for the current culture's date separator, so the monthly label
    /// follows the user's culture rather than a fixed slash.
    /// </summary>
    private void StartPeriodRow(List<string> cells, DateTime periodStart, ShapeEvent shapeEvent, ref EventAnalysis2.ReportContext context)
    {
        cells.Clear();
        if (this.PerYear)
        {
            cells.Add(periodStart.ToString("yyyy"));
        }
        else
        {
            cells.Add(periodStart.ToString("MM/yyyy"));
        }
        cells.Add(shapeEvent.Name);
        cells.Add(shapeEvent.EaThreshold.ToString());
    }

    /// <summary>
    /// Maximum and minimum of one statistic row over the given records. indexes must not be empty.
    /// WritePeriodRows calls it only with two or more.
    /// </summary>
    internal static void GetRange(ShapeEvent shapeEvent, List<int> indexes, int statisticIndex, out double maximum, out double minimum)
    {
        maximum = shapeEvent.records[indexes[0]].values[statisticIndex, 0];
        minimum = shapeEvent.records[indexes[0]].values[statisticIndex, 0];
        for (int i = 1; i < indexes.Count; i++)
        {
            if (shapeEvent.records[indexes[i]].values[statisticIndex, 0] > maximum)
            {
                maximum = shapeEvent.records[indexes[i]].values[statisticIndex, 0];
            }
            if (shapeEvent.records[indexes[i]].values[statisticIndex, 0] < minimum)
            {
                minimum = shapeEvent.records[indexes[i]].values[statisticIndex, 0];
            }
        }
    }

    /// <summary>
    /// Maximum and minimum of the return periods for the given event indexes. Like GetRange, it
    /// needs at least one index.
    /// </summary>
    private void GetReturnRange(List<int> indexes, out double maximum, out double minimum, ref EventAnalysis2.ReportContext context)
    {
        maximum = this.returnPeriods[indexes[0]];
        minimum = this.returnPeriods[indexes[0]];
        for (int i = 1; i < indexes.Count; i++)
        {
            if (this.returnPeriods[indexes[i]] > maximum)
            {
                maximum = this.returnPeriods[indexes[i]];
            }
            if (this.returnPeriods[indexes[i]] < minimum)
            {
                minimum = this.returnPeriods[indexes[i]];
            }
        }
    }

    /// <summary>
    /// Sums values[9, 0] over the given records and formats the total with
    /// AppHelpers.FormatRounded.
    /// </summary>
    internal static string FormatTotalDuration(ShapeEvent shapeEvent, List<int> indexes)
    {
        double total = 0.0;
        for (int i = 0; i < indexes.Count; i++)
        {
            total += shapeEvent.records[indexes[i]].values[9, 0];
        }
        return AppHelpers.FormatRounded(total);
    }

    /// <summary>
    /// GroupEventsByPeriod leaves a null slot for a period with no events, and that yields an empty
    /// list here. Otherwise it keeps the event indexes whose record has values[5, 0] above zero, in
    /// their original order.
    /// </summary>
    internal static List<int> FilterPositive(ShapeEvent shapeEvent, List<int> indexes)
    {
        List<int> list = new List<int>();
        if (indexes == null)
        {
            return list;
        }
        for (int i = 0; i < indexes.Count; i++)
        {
            if (shapeEvent.records[indexes[i]].values[5, 0] > 0.0)
            {
                list.Add(indexes[i]);
            }
        }
        return list;
    }

    /// <summary>
    /// Each event goes to the first period in list order that contains or overlaps it, so an event
    /// crossing a boundary is counted in one period only. A period with no events keeps a null
    /// slot, which FilterPositive accepts.
    /// </summary>
    private List<int>[] GroupEventsByPeriod(ref EventAnalysis2.ReportContext context)
    {
        List<int>[] groups = new List<int>[context.Periods.Count];
        for (int i = 0; i < this.events.Count; i++)
        {
            for (int j = 0; j < context.Periods.Count; j++)
            {
                if (context.Periods[j].Contains(this.events[i]) || context.Periods[j].Overlaps(this.events[i]))
                {
                    if (groups[j] == null)
                    {
                        groups[j] = new List<int>();
                    }
                    groups[j].Add(i);
                    break;
                }
            }
        }
        return groups;
    }

    /// <summary>
    /// Writes the duration-summary block: a title, the largest return period, a header row, then
    /// one row per parsed duration in sorted order. An interpolated duration lists its lower and
    /// upper bracketing events by index and time span, with their return periods. With no lower
    /// point, those cells show missing text and "0". A duration beyond the largest return period
    /// was never interpolated, so all four bracket cells show missing text.
    /// </summary>
    private void WriteDurationSummary(ref EventAnalysis2.ExtremesContext context)
    {
        this.durationSheet.AppendLine(Localizer2.GetLocalizedString("10496"));
        this.durationSheet.AppendLine(this.peakText + AppConstants.WordSpacing() + this.returnPeriodText + AppConstants.ColonSeparator() + "\t" + context.MaxValue.ToString());
        List<string> list = new List<string>
        {
            Localizer2.GetLocalizedString("4881"),
            this.returnPeriodText,
            Localizer2.GetLocalizedString("10497"),
            Localizer2.GetLocalizedString("10498") + AppConstants.WordSpacing() + this.returnPeriodText,
            Localizer2.GetLocalizedString("10499"),
            Localizer2.GetLocalizedString("10500") + AppConstants.WordSpacing() + this.returnPeriodText
        };
        this.durationSheet.AppendLine(string.Join("\t", list));
        for (int i = 0; i < this.durations.Count; i++)
        {
            Interval interval = this.durations[i];
            list.Clear();
            list.Add(interval.Text);
            list.Add(interval.RoundedValue.ToString());
            if (interval.IsInterpolated)
            {
                if (interval.Lower == null)
                {
                    list.Add(FormMain.MissingValueText);
                    list.Add("0");
                }
                else
                {
                    DisaggregationEngine.StormEvent lowerEvent = this.events[interval.Lower.Index];
                    list.Add(string.Format("{0} ({1} - {2})", interval.Lower.Index, lowerEvent.StartTime, lowerEvent.EndTime));
                    list.Add(this.returnPeriods[interval.Lower.Index].ToString());
                }
                DisaggregationEngine.StormEvent upperEvent = this.events[interval.Upper.Index];
                list.Add(string.Format("{0} ({1} - {2})", interval.Upper.Index, upperEvent.StartTime, upperEvent.EndTime));
                list.Add(this.returnPeriods[interval.Upper.Index].ToString());
            }
            else
            {
                list.Add(FormMain.MissingValueText);
                list.Add(FormMain.MissingValueText);
                list.Add(FormMain.MissingValueText);
                list.Add(FormMain.MissingValueText);
            }
            this.durationSheet.AppendLine(string.Join("\t", list));
        }
        this.durationSheet.AppendLine(null);
    }

    /// <summary>
    /// Each shape fills its row from its own records for the in-range durations, including the
    /// total cell when the header has one. Groups are separated by a null line.
    /// </summary>
    private void WriteDurationRows(List<ShapeEvent> shapeEvents, string category, ref EventAnalysis2.ExtremesContext context)
    {
        if (shapeEvents == null || shapeEvents.Count == 0)
        {
            return;
        }
        Dictionary<string, List<ShapeEvent>> groups = this.GroupByFunction(shapeEvents);
        List<string> row = new List<string>();
        foreach (KeyValuePair<string, List<ShapeEvent>> group in groups)
        {
            List<ShapeEvent> groupEvents = group.Value;
            if (groupEvents != null && groupEvents.Count != 0)
            {
                this.durationSheet.AppendLine(category + AppConstants.WordSpacing() + group.Key);
                bool hasTotal = this.WriteDurationHeader(groupEvents[0], category, group.Key);
                for (int i = 0; i < groupEvents.Count; i++)
                {
                    groupEvents[i].ComputeInterpolatedRow(row, this.durations, hasTotal);
                    this.durationSheet.AppendLine(string.Join("\t", row));
                }
                this.durationSheet.AppendLine(null);
            }
        }
    }

    /// <summary>
    /// Appends a value cell and a time cell for each shape at this event index. These are the pairs
    /// BuildSeriesTable heads with peakText and secondText.
    /// </summary>
    internal static void AppendStatistics(List<string> cells, List<ShapeEvent> shapeEvents, int eventIndex)
    {
        if (shapeEvents == null || shapeEvents.Count == 0)
        {
            return;
        }
        for (int i = 0; i < shapeEvents.Count; i++)
        {
            DateTime t;
            cells.Add(shapeEvents[i].GetValueAt(eventIndex, out t).ToString());
            cells.Add(t.ToString());
        }
    }

    /// <summary>
    /// In the column-per-event layout each shape writes its own complete row to the result sheet.
    /// </summary>
    private void ExportRows(List<ShapeEvent> shapeEvents)
    {
        if (shapeEvents == null || shapeEvents.Count == 0)
        {
            return;
        }
        foreach (ShapeEvent shapeEvent in shapeEvents)
        {
            shapeEvent.ExportRow(this.resultSheet);
        }
    }

    /// <summary>
    /// A negative depth means no value for that interval, and CalculateReturns gives it a return
    /// period of 0. The two cells then show the not-available text. Otherwise the depth and its
    /// return period are printed rounded.
    /// </summary>
    private static void AddIntervalCells(int intervalIndex, ref EventAnalysis2.ResultRowContext context)
    {
        if (context.Result.sampleValues != null && context.Result.sampleValues[intervalIndex] >= 0.0)
        {
            context.Cells.Add(AppHelpers.FormatRounded(context.Result.sampleValues[intervalIndex]));
            context.Cells.Add(AppHelpers.FormatRounded(context.Result.sampleWeights[intervalIndex]));
            return;
        }
        context.Cells.Add(context.NotAvailable);
        context.Cells.Add(context.NotAvailable);
    }

    /// <summary>
    /// Parsed by ParseIntervals: bare numbers are minutes and an h suffix means hours.
    /// </summary>
    internal const string DefaultIntervals = "5, 10, 15, 30, 1h, 2h, 3h, 6h, 12h, 24h";

    /// <summary>
    /// Parsed by ParseDurations: bare numbers are return periods in years.
    /// </summary>
    internal const string DefaultDurations = "1, 2, 5, 10, 25, 50, 100";

    private const float Tolerance = 1E-06f;

    /// <summary>
    /// Set once when the class is loaded, and set again by ResetCache before the column definitions
    /// are rebuilt.
    /// </summary>
    private static string groupName = Localizer2.GetLocalizedString("10473");

    /// <summary>
    /// Gates most entry points. UpdateColumns, Run, ExportInputFile and SaveSettings do nothing
    /// when it is false, and AddColumnsToLayers removes the fields instead.
    /// </summary>
    internal bool IsEnabled;

    internal string EventFilePath;

    internal bool UseIdf;

    internal string IdfFilePath;

    internal FormIDFOptions.TPlottingPositions PlottingPosition;

    /// <summary>
    /// Created lazily by CacheSettings and read only by IsCacheValid.
    /// </summary>
    private EventAnalysis2 cachedRun;

    /// <summary>
    /// Set only on the cache instance: the event file's write time when the return periods were
    /// computed.
    /// </summary>
    private DateTime eventFileTime;

    /// <summary>
    /// Set only on the cache instance: the output file's write time when the return periods were
    /// computed.
    /// </summary>
    private DateTime outputFileTime;

    internal string IntervalsText;

    /// <summary>
    /// Sorted minutes from IntervalsText, or the IDF table keys after ComputeIdfReturnPeriods.
    /// Depth index i in ExceedanceCalculator and the interval column pairs in the event sheet both
    /// follow this array.
    /// </summary>
    private int[] intervals;

    private FormMain mainForm;

    private StringBuilder errors;

    private List<ShapeEvent> subcatchEvents;

    private List<ShapeEvent> nodeEvents;

    private List<ShapeEvent> linkEvents;

    private string[] subcatchFunctions;

    private string[] nodeFunctions;

    private string[] linkFunctions;

    /// <summary>
    /// Event order is the shared index for curvePoints, returnPeriods and the lastIndex of every
    /// record.
    /// </summary>
    private List<DisaggregationEngine.StormEvent> events;

    private FileType resultsFile;

    private ScrollableDataGridView idfGrid;

    /// <summary>
    /// Chooses the result-sheet layout: true puts each shape in a row, false puts each event in a
    /// row.
    /// </summary>
    internal bool EntityInRow;

    /// <summary>
    /// Chooses yearly (true) or monthly (false) periods for the period sheet and its row labels.
    /// </summary>
    internal bool PerYear;

    internal string DurationsText;

    /// <summary>
    /// True only inside Execute. It switches Prepare and ExceedanceCalculator into report mode.
    /// </summary>
    private bool isReporting;

    /// <summary>
    /// One point per event, in event order. It is rebuilt only in report mode.
    /// </summary>
    private List<CurvePoint> curvePoints;

    /// <summary>
    /// Parsed return-period durations. WriteDurationSheet replaces them with the in-range subset.
    /// </summary>
    private List<Interval> durations;

    private string nameText;

    private string eventText;

    private string unitText;

    private string peakText;

    private string secondText;

    private string returnPeriodText;

    private string unitsFormat;

    private ResultSheet eventSheet;

    private ResultSheet resultSheet;

    private ResultSheet durationSheet;

    private ResultSheet periodSheet;

    private TimeSeriesType rainfallSeries;

    /// <summary>
    /// One return period per event, computed or taken from the cache.
    /// </summary>
    private double[] returnPeriods;

    /// <summary>
    /// Length in days of the window before each event that ComputeEventTotals reads for the event
    /// sheet.
    /// </summary>
    internal double LookbackDays = 7.0;

    internal static int[] DefaultReturnPeriods = new int[]
    {
        1,
        2,
        5,
        10,
        25,
        50,
        100
    };

    /// <summary>
    /// The four field names share the "EA_" prefix. CollectShapeEvents and ClearResults use the
    /// same text as literals.
    /// </summary>
    internal const string FunctionFieldName = "EA_Func";

    internal const string ThresholdFieldName = "EA_Thresh";

    internal const string ExceedFieldName = "EA_Exceed";

    internal const string ReturnFieldName = "EA_Return";

    private static string[] defaultSubcatchNames;

    private static string[] defaultNodeNames;

    private static string[] defaultLinkNames;

    private static FieldCatalog.FieldDefinition[] columnDefinitions;

    private const string FieldPrefix = "EA_";

    private static string columnOneFormat;

    private static string columnTwoFormat;

    private static string columnThreeFormat;

    /// <summary>
    /// Key constants matching the literals used by SaveSettings and LoadSettings.
    /// </summary>
    private const string EnabledKey = "EventsAnalysis";

    private const string EventFileKey = "EventFile";

    private const string UseIdfKey = "UseIDF";

    private const string IdfFileKey = "IDFFile";

    private const string PlottingPositionKey = "PPosition";

    private const string IntervalsKey = "Intervals";

    private const string PreviousDaysKey = "PreviousDays";

    private const string EntityInRowKey = "EntityInRow";

    private const string PerYearKey = "PerYear";

    private const string DurationsKey = "Durations";

    internal const int DefaultIndex = 0;

    /// <summary>
    /// Sheet positions matching the numbers passed in CreateSheets.
    /// </summary>
    private const int ResultSheetIndex = 1;

    private const int DurationSheetIndex = 2;

    private const int PeriodSheetIndex = 3;

    /// <summary>
    /// Adapts the IDF table to the delegate ExceedanceEvaluator calls per event. owner gives it the
    /// intervals and, during reports, the curve points to fill.
    /// </summary>
    private sealed class ExceedanceCalculator
    {
        public ExceedanceCalculator()
        {
        }

        /// <summary>
        /// Turns one event's depths, one per interval, into return periods and returns the largest.
        /// A negative depth gives 0, and any other depth is interpolated from the IDF table for
        /// that interval. The first largest value wins a tie. For example, periods 0.8, 2.5, 2.5,
        /// 1.1 give index 1 and 2.5. The depths array must not be longer than owner.intervals.
        /// </summary>
        internal double CalculateReturns(int eventIndex, float[] depths)
        {
            double[] periods = new double[depths.Length];
            for (int i = 0; i < depths.Length; i++)
            {
                if (depths[i] < 0f)
                {
                    periods[i] = 0.0;
                }
                else
                {
                    periods[i] = this.Interpolate(this.owner.intervals[i], (double)depths[i]);
                }
            }
            double maxPeriod = periods[0];
            double[] depthValues = new double[periods.Length];
            depthValues[0] = (double)depths[0];
            int maxIndex = 0;
            for (int j = 1; j < periods.Length; j++)
            {
                depthValues[j] = (double)depths[j];
                if (periods[j] > maxPeriod)
                {
                    maxPeriod = periods[j];
                    maxIndex = j;
                }
            }
            // The per-duration detail is kept only during a report run.
            // Plain recalculations just use the returned value.
            if (this.owner.isReporting)
            {
                this.owner.curvePoints[eventIndex].recordIndex = maxIndex;
                this.owner.curvePoints[eventIndex].position = maxPeriod;
                this.owner.curvePoints[eventIndex].sampleValues = depthValues;
                this.owner.curvePoints[eventIndex].sampleWeights = periods;
            }
            return maxPeriod;
        }

        /// <summary>
        /// Looks up the return period for a depth in the rows for one duration. Item1 is the
        /// period, Item2 the depth, and the rows are expected in ascending depth. Below the first
        /// depth it scales linearly from zero. Above the last it returns the last period. An exact
        /// depth match returns that row's period, and between rows it interpolates linearly,
        /// rounding to three decimals. With rows (2, 20) and (5, 30): depth 10 gives 1.0, 25 gives
        /// 2 + 5 × 3 / 10 = 3.5, and 40 gives 5. A duration missing from the table gives 0.
        /// </summary>
        internal double Interpolate(int duration, double depth)
        {
            if (this.thresholdTable.ContainsKey(duration))
            {
                List<Tuple<double, double>> rows;
                this.thresholdTable.TryGetValue(duration, out rows);
                int count = rows.Count;
                if (depth < rows[0].Item2)
                {
                    return Math.Round(depth * rows[0].Item1 / rows[0].Item2, 3);
                }
                if (depth > rows[count - 1].Item2)
                {
                    return rows[count - 1].Item1;
                }
                int i = 0;
                while (i < rows.Count)
                {
                    if (rows[i].Item2 == depth)
                    {
                        return rows[i].Item1;
                    }
                    if (i > 0 && rows[i - 1].Item2 < depth && depth < rows[i].Item2)
                    {
                        double lowerDepth = rows[i - 1].Item2;
                        double upperDepth = rows[i].Item2;
                        double lowerPeriod = rows[i - 1].Item1;
                        double upperPeriod = rows[i].Item1;
                        return Math.Round(lowerPeriod + (depth - lowerDepth) * (upperPeriod - lowerPeriod) / (upperDepth - lowerDepth), 3);
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            return 0.0;
        }

        /// <summary>
        /// Set right after construction in ComputeIdfReturnPeriods. CalculateReturns reads it.
        /// </summary>
        public EventAnalysis2 owner;

        /// <summary>
        /// Filled by IdfCurve.FillSeriesData. Its keys also become the owner's intervals.
        /// </summary>
        public Dictionary<int, List<Tuple<double, double>>> thresholdTable;
    }

    /// <summary>
    /// Holds the one name list that GetFunctionTypes clears and refills for each category.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct FunctionNameBuffer
    {
        public List<string> Names;
    }

    /// <summary>
    /// State shared by the period-sheet writers: periods in time order, the event indexes per
    /// period (null where empty) and one progress counter.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct ReportContext
    {
        public EventAnalysis2 Owner;

        public List<DisaggregationEngine.StormEvent> Periods;

        public List<int>[] IntervalGroups;

        public ProgressCounter Progress;
    }

    /// <summary>
    /// MaxValue is the largest curve-point position. It comes out of GetDurationsInRange and is
    /// printed in the duration summary.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct ExtremesContext
    {
        public EventAnalysis2 Owner;

        public double MaxValue;
    }

    /// <summary>
    /// The curve point being written, the row cells built so far and the text for missing interval
    /// values.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct ResultRowContext
    {
        public CurvePoint Result;

        public List<string> Cells;

        public string NotAvailable;
    }
}
