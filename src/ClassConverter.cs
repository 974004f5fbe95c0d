/*
 * Upgrade steps that check and adjust project data and map shape fields when the model engine
 * version changes, driven by SwmmVersionSwitcher.ChangeVersion. That method stores the source
 * version number in TopMargin, the target number in LeftMargin and the target name in Title on
 * itself. It then runs each step in a fixed order, passing itself as the shared builder that steps
 * reach through Project(). Each step compares those numbers against its own thresholds and, when
 * it applies, writes report lines or tables and registers itself with AddItem. Undo methods apply
 * the matching change to the project data.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;

/// <summary>
/// Reports subcatchment seasonal pattern lines built for the target project; Undo removes those
/// patterns.
/// </summary>
internal class SubcatchmentValidation : UpgradeStep
{
    internal SubcatchmentValidation(SwmmVersionSwitcher switcher) : base(switcher)
    {
    }

    internal override void Execute()
    {
        // Lines are built with a tab separator against the fixed number 51011; null or an empty
        // list means nothing is reported or registered.
        List<string> patternLines = SeasonalPatterns.BuildPatternLines(this.Project().Project(), '\t', 51011d);
        if ((patternLines != null) && (patternLines.Count > 0))
        {
            this.Project().AddItem(this);
            // The localized message takes the target version title and the number of pattern lines
            // found.
            string str = string.Format(Localizer2.GetLocalizedString("90"), this.Project().Title(), patternLines.Count);
            this.Project().WriteLine(str);
        }
    }

    internal override void Undo()
    {
        // Values in the collection at index 3 are enumerated as subcatchments; only those
        // reporting season patterns are cleared.
        foreach (PCSWMM.TSubcatch subcatchment in this.Project().Project().Lists[3].Values)
        {
            if (subcatchment.HasSeasonPatterns())
            {
                subcatchment.ClearSeasonPatterns();
            }
        }
    }
}

/// <summary>
/// Resets storage-unit fields on shape layer 4 depending on the target (LeftMargin) and source
/// (TopMargin) version numbers.
/// </summary>
internal class LegacyUpgradeRule : ShapeLayerOperation
{
    internal LegacyUpgradeRule(ReportBuilder builder) : base(builder)
    {
    }

    internal override void Execute()
    {
        if (this.Project().LeftMargin() < 51013d)
        {
            this.ResetField(10);
        }

        // Runs only when the target number is below 52002 and the source number is at least 52002.
        if (this.Project().LeftMargin() < 52002d && this.Project().TopMargin() >= 52002d)
        { this.ApplyTokenField(); }
    }

    /// <summary>
    /// Builds a separate operation object for one storage-unit field, with label and a zero
    /// default, and lets it select the shapes.
    /// </summary>
    private void ResetField(int position)
    {
        LegacyUpgradeRule rule;
        FieldCatalog.FieldDefinition field;

        rule = new LegacyUpgradeRule(this.Project());
        field = FieldCatalog.GetStorageUnitFields()[position];
        rule.label = field.CaptionText;
        rule.defaultValue = 0;
        rule.SelectShapes(4, field.GetLayerFieldName(), KindOfItem.Option1, null);
    }


    /// <summary>
    /// Configures this object itself, not a new one, for storage field 14 and offers every
    /// StorageShapeValues entry except the first two as tokens.
    /// </summary>
    private void ApplyTokenField()
    {
        FieldCatalog.FieldDefinition field;
        int num;
        field = FieldCatalog.GetStorageUnitFields()[14];
        this.label = field.CaptionText;
        // Example: if StorageShapeValues holds 5 entries, tokens gets 3 of them (indices 2, 3, 4),
        // while the default below is entry 0.
        this.tokens = new string[FieldCatalog.StorageShapeValues.Length - 2];
        for (num = 0; num < this.tokens.Length; num++)
        {
            this.tokens[num] = FieldCatalog.StorageShapeValues[num + 2];
        }
        this.defaultValue = FieldCatalog.StorageShapeValues[0];
        this.SelectShapes(4, field.GetLayerFieldName(), KindOfItem.Option5, null);
    }
}

/// <summary>
/// Selects seepage-loss fields on layer 4 with a zero default; Undo can copy the values back into a
/// storage-unit field.
/// </summary>
internal class FieldDefaultsUpdate : ShapeLayerOperation
{
    internal FieldDefaultsUpdate(ReportBuilder builder) : base(builder)
    {
        this.defaultValue = 0;
    }

    internal override void Execute()
    {
        // Applies when the target number is below 50015 or equals exactly 51006.
        if (this.Project().LeftMargin() < 50015d || this.Project().LeftMargin() == 51006d)
        {
            FieldCatalog.FieldDefinition field;
            FieldCatalog.FieldDefinition[] fields = FieldCatalog.GetSeepageLossFields();
            for (int index = 0; index < fields.Length; index++)
            {
                field = fields[index];
                // One operation object per seepage field, so each keeps its own label and
                // selection.
                FieldDefaultsUpdate update = new FieldDefaultsUpdate(this.Project());
                update.label = field.CaptionText;
                update.SelectShapes(4, field.GetLayerFieldName(), KindOfItem.Option1, null);
            }
        }
    }

    internal override void Undo()
    {
        // The copy is made only when this operation's field matches seepage field 1 by a trimmed,
        // case-insensitive name comparison.
        string str = FieldCatalog.GetSeepageLossFields()[1].ShortName;
        if (AppHelpers.EqualsIgnoreCaseTrimmed(str, this.fieldName))
        {
            str = FieldCatalog.GetStorageUnitFields()[13].ShortName;
            object value;
            for (int i = 0; i < this.items.Count; i++)
            {
                // Values go from this operation's field into storage field 13 on every selected
                // shape, before base.Undo runs.
                TGIS_Shape shape = this.layer.GetShape(this.items[i].index).MakeEditable();
                value = shape.GetField(this.fieldName);
                shape.SetField(str, value);
            }
        }
        base.Undo();
    }
     
}

/// <summary>
/// Selects storage field 13 when moving away from source number 51006 to any other target; Undo
/// copies its values into seepage field 1.
/// </summary>
internal class ShapeFieldCopy : ShapeLayerOperation
{
    internal ShapeFieldCopy(SwmmVersionSwitcher switcher) : base(switcher)
    {
        this.defaultValue = 0;
    }

    internal override void Execute()
    {
        // Requires the source (TopMargin) to equal 51006 and the target (LeftMargin) to differ
        // from it.
        if ((this.Project().LeftMargin() != 51006d) && (this.Project().TopMargin() == 51006d))
        {
            FieldCatalog.FieldDefinition field = FieldCatalog.GetStorageUnitFields()[13];
            this.label = field.CaptionText;
            this.SelectShapes(4, field.GetLayerFieldName(), KindOfItem.Option1, null);
        }
    }

    internal override void Undo()
    {
        object value;
        string str;
        str = FieldCatalog.GetSeepageLossFields()[1].ShortName;
        // Each selected shape is made editable first, then the value is copied from this
        // operation's field into seepage field 1, before base.Undo runs.
        for (int i = 0; i < this.items.Count; i++)
        {
            TGIS_Shape shape = this.layer.GetShape(this.items[i].index).MakeEditable();
            value = shape.GetField(this.fieldName);
            shape.SetField(str, value);
        }
        base.Undo();
    }
}

/// <summary>
/// Clears three subcatchment fields on layer 0 to empty strings when the target number is below
/// 51013.
/// </summary>
internal class ObsoleteOptionCleanup : ShapeLayerOperation
{
    internal ObsoleteOptionCleanup(ReportBuilder builder) : base(builder)
    {
    }

    internal override void Execute()
    {
        if (this.Project().LeftMargin() < 51013d)
        {
            // Clears positions 19, 20 and 21 in turn, each through its own operation object.
            this.ClearField(0x13);
            this.ClearField(20);
            this.ClearField(0x15);
        }
    }

    private void ClearField(int position)
    {
        ObsoleteOptionCleanup cleanup;
        FieldCatalog.FieldDefinition field;
        cleanup = new ObsoleteOptionCleanup(this.Project());
        field = FieldCatalog.GetSubcatchmentFields()[position];
        cleanup.label = field.CaptionText;
        cleanup.defaultValue = string.Empty;
        cleanup.SelectShapes(0, field.GetLayerFieldName(), KindOfItem.Option0, null);
    }


    /// <summary>
    /// The report text is produced by AppendReport.
    /// </summary>
    internal override void WriteReport()
    {
        this.AppendReport();
    }
}

/// <summary>
/// Clears subcatchment field 49 to an empty string when the target number is 51006 and the source
/// number is higher.
/// </summary>
internal class PostVersionOptionReset : ShapeLayerOperation
{
    internal PostVersionOptionReset(SwmmVersionSwitcher switcher) : base(switcher)
    {
    }

    internal override void Execute()
    {
        if ((this.Project().LeftMargin() == 51006d) && (this.Project().TopMargin() > 51006d))
        {
            FieldCatalog.FieldDefinition field = FieldCatalog.GetSubcatchmentFields()[0x31];
            this.label = field.CaptionText;
            this.defaultValue = string.Empty;
            this.SelectShapes(0, field.GetLayerFieldName(), KindOfItem.Option0, null);
        }
    }

    internal override void WriteReport()
    {
        this.AppendReport();
    }
}

/// <summary>
/// For target numbers below 51006 and sources at or above it, selects subcatchment fields 45
/// through 49 on layer 0.
/// </summary>
internal class OptionDefaultsRange : ShapeLayerOperation
{
    internal OptionDefaultsRange(ReportBuilder builder) : base(builder)
    {
    }

    internal override void Execute()
    {
        if (this.Project().LeftMargin() < 51006d && this.Project().TopMargin() >= 51006d)
        {
            FieldCatalog.FieldDefinition field;
            int position;
            for (position = 0x2d; position <= 0x31; position++)
            {
                OptionDefaultsRange range;
                field = FieldCatalog.GetSubcatchmentFields()[position];
                range = new OptionDefaultsRange(this.Project());
                range.label = field.CaptionText;
                // Positions 48 and 49 use Option0; positions 45 to 47 use Option2.
                if (position >= 0x30)
                {
                    range.SelectShapes(0, field.GetLayerFieldName(), KindOfItem.Option0, null);
                }
                else
                {
                    range.SelectShapes(0, field.GetLayerFieldName(), KindOfItem.Option2, null);
                }
                // SelectShapes fills items, so a default is set only when at least one shape was
                // selected: empty string for 48 and 49, -99 for 45 to 47.
                if (range.items.Count > 0)
                {
                    if (position >= 0x30)
                    {
                        range.defaultValue = string.Empty;
                    }
                    else
                    {
                        range.defaultValue = -99;
                    }
                }
            }
        }
    }

    internal override void WriteReport()
    {
        this.AppendReport();
    }
}

/// <summary>
/// Lists transects whose flag value in Data[7] is nonzero when the target number is below 50015;
/// Undo sets that flag to "0" on all transects.
/// </summary>
internal class TransectZeroFlagCheck : UpgradeStep
{
    internal TransectZeroFlagCheck(SwmmVersionSwitcher switcher) : base(switcher)
    {
    }

    internal override void Execute()
    {
        List<ObjectReference> references = new List<ObjectReference>();
        if (this.Project().LeftMargin() < 50015d)
        {
            //TTransect
            foreach (PCSWMM.TTransect transect in this.Project().Project().Lists[24].Values)
            {
                if (Convert.ToDouble(transect.Data[7]) != 0.0)
                {
                    references.Add(new ObjectReference(transect.ID));
                }
            }
            if (references.Count > 0)
            {
                this.Project().AddItem(this);
                // The first format argument is an empty string and the second is the target title.
                string str = string.Format(Localizer2.GetLocalizedString("3616"), "", this.Project().Title());
                this.Project().WriteTable(str, references);
            }
        }
    }

    internal override void Undo()
    {
        //TTransect
        foreach (PCSWMM.TTransect transect in this.Project().Project().Lists[24].Values)
        {
            transect.Data[7] = "0";
        }
    }
}

/// <summary>
/// Reports each timeseries that names an external file when the target number is below 50014; Undo
/// blanks the file name on every timeseries.
/// </summary>
internal class TimeseriesFileCheck : UpgradeStep
{
    internal TimeseriesFileCheck(SwmmVersionSwitcher switcher) : base(switcher)
    {
    }

    internal override void Execute()
    {
        if (this.Project().LeftMargin() < 50014d)
        {
            //TTimeseries
            var flag = false;
            foreach (PCSWMM.TTimeseries timeseries in this.Project().Project().Lists[22].Values)
            {
                if (!string.IsNullOrEmpty(timeseries.Filename))
                {
                    // One line per timeseries with a file name, while flag makes AddItem run only
                    // once however many are found.
                    this.Project().WriteLine(string.Format(Localizer2.GetLocalizedString("3618"), timeseries.ID, this.Project().Title()));
                    flag = true;
                }
            }
            if (flag)
            {
                this.Project().AddItem(this);
            }
        }
    }

    internal override void Undo()
    {
        //TTimeseries
        foreach (PCSWMM.TTimeseries timeseries in this.Project().Project().Lists[22].Values)
        {
            timeseries.Filename = "";
        }
    }
}

/// <summary>
/// Adjusts weir fields on layer 8: for targets below 51010 it selects field 5 with a keyword
/// filter, and for targets below 51013 it clears field 15.
/// </summary>
internal class LegacyOptionDefaults : ShapeLayerOperation
{
    internal LegacyOptionDefaults(ReportBuilder builder) : base(builder)
    {
    }

    internal override void Execute()
    {
        FieldCatalog.FieldDefinition field;
        if (this.Project().LeftMargin() < 51010d)
        {
            field = FieldCatalog.WeirFields()[5];
            // Label example: keyword 4, the word spacing, then the field caption.
            this.label = FieldCatalog.WeirTypeKeywords[4] + AppConstants.WordSpacing() + field.CaptionText;
            this.SelectShapes(8, field.GetLayerFieldName(), KindOfItem.Option4, FieldCatalog.WeirTypeKeywords[4]);
            // Unlike ClearField, the default is assigned after SelectShapes has run.
            this.defaultValue = FieldCatalog.WeirTypeKeywords[0];
        }
        if (this.Project().LeftMargin() < 51013d)
        {
            this.ClearField(15);
        }
    }

    private void ClearField(int position)
    {
        LegacyOptionDefaults defaults;
        FieldCatalog.FieldDefinition field;
        defaults = new LegacyOptionDefaults(this.Project());
        field = FieldCatalog.WeirFields()[position];
        defaults.label = field.CaptionText;
        defaults.defaultValue = string.Empty;
        defaults.SelectShapes(8, field.GetLayerFieldName(), KindOfItem.Option0, null);
    }

    internal override void WriteReport()
    {
        this.AppendReport();
    }
}

/// <summary>
/// Flags the report option at Options.Data[43] when leaving a custom build; ChangeVersion calls
/// CheckReportOption, not Execute.
/// </summary>
internal class ReportOptionCheck : UpgradeStep
{
    public ReportOptionCheck(SwmmVersionSwitcher switcher) : base(switcher)
    {
    }

    internal void CheckReportOption(SwmmVersions.SwmmVersion fromVersion, SwmmVersions.SwmmVersion toVersion)
    {
        // Triggers only when the source is a custom build, the target is not, and the option reads
        // YES after trimming and ignoring case.
        if ((SwmmVersions.IsCustomBuild(fromVersion) && !SwmmVersions.IsCustomBuild(toVersion)) && AppHelpers.EqualsIgnoreCaseTrimmed(this.Project().Project().Options.Data[43], "YES"))
        {
            this.Project().AddItem(this);
            // Header() serves as the format string, filled with the map label and target title.
            string message = string.Format(this.Project().Header(), AppConstants.MapLabel, this.Project().Title());
            this.Project().WriteLine(message);
        }
    }

    internal override void Execute()
    {
    }

    internal override void Undo()
    {
        // Undo sets the option to NO.
        this.Project().Project().Options.Data[43] = "NO";
    }
}

/// <summary>
/// Lists the keys of the collection at index 21 when the target number is below 51013; Undo empties
/// that collection.
/// </summary>
internal class ListClearCheck : UpgradeStep
{
    internal ListClearCheck(SwmmVersionSwitcher switcher) : base(switcher)
    {
    }

    internal override void Execute()
    {
        if (this.Project().LeftMargin() < 51013d && this.Project().Project().Lists[21].Count > 0)
        {
            string str = string.Format(this.Project().Header(), Localizer2.GetLocalizedString("9865"), this.Project().Title());
            this.Project().WriteTable(str, this.GetReferences());
            this.Project().AddItem(this);
        }
    }

    private List<ObjectReference> GetReferences()
    {
        List<ObjectReference> references = new List<ObjectReference>();
        foreach (string item in this.Project().Project().Lists[21].Keys)
        {
            references.Add(new ObjectReference(item));
        }
        return references;
    }

    internal override void Undo()
    {
        this.Project().Project().Lists[21].Clear();
    }
}

/// <summary>
/// Drives a version change: records source and target numbers on itself, runs every upgrade step in
/// order, then asks the user to confirm and save.
/// </summary>
internal class SwmmVersionSwitcher : ReportBuilder
{
    /// <summary>
    /// Returns true when the link layer has no shapes, or when any shape whose upper-cased XSection
    /// value equals the first cross-section shape code has a Geom3 value above 0; otherwise false.
    /// </summary>
    internal static bool IsXSectionGeometryValid()
    {
        int index;
        TGIS_Shape shape;
        string str;
        
        string firstShapeCode = FormXsect.GetShapes()[0].values[0];
        FormMain mainWindow = (FormMain)AppContext.MainForm;
        // The layer is looked up in the main window viewer by the object type name at index 5.
        TGIS_LayerVector layer = (TGIS_LayerVector)mainWindow.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
        List<long> linkIds = AppHelpers.GetAllShapeIds(layer);
        if (linkIds.Count == 0)
        {
            return true;
        }
        for (index = 0; index < linkIds.Count; index++)
        {
            shape = layer.GetShape(linkIds[index]);
            // Each shape is made editable before its fields are read.
            shape = shape.MakeEditable();
            str = AppHelpers.GetShapeFieldString(shape, "XSection");
            if ((str != null) && (str.ToUpper() == firstShapeCode))
            {
                str = AppHelpers.GetShapeFieldString(shape, "Geom3");
                if (AppHelpers.ParseDoubleOrZero(str) > 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    internal SwmmVersionSwitcher()
    {
    }

    /// <summary>
    /// Returns true when the target equals the current version; otherwise returns ConfirmAndSave's
    /// result, or false after showing any exception.
    /// </summary>
    public bool ChangeVersion(SwmmVersions.SwmmVersion targetVersion)
    {
        
        FormMain FM = AppContext.MainForm;

        try
        {
            SwmmVersions.SwmmVersion version;
            // Without a main form or loaded project, the current version falls back to a fixed
            // default version.
            if ((FM != null) && (FM.gclass1_0 != null))
            {
                version = FM.gclass1_0.tswmm_0;
            }
            else
            {
                version = SwmmVersions.SwmmVersion.SWMM5_2_4;
            }
            if (version == targetVersion)
            {
                return true;
            }
            // These three values must be set before any step runs, since the steps read them
            // through Project().
            TopMargin(SwmmVersions.GetNumber(version));
            this.Title(SwmmVersions.GetName(targetVersion));
            LeftMargin(SwmmVersions.GetNumber(targetVersion));
            new RoutingModelCheck(this).Execute();
            new ReportOptionsCheck(this).Execute();
            new EvaporationCheck(this).Execute();
            new HydrographParamCheck(this).Execute();
            new FieldDefaultsUpdate(this).Execute();
            new LegacyEntryCheck(this).Execute();
            new TransectZeroFlagCheck(this).Execute();
            new BasePatternUpgradeStep(this).Execute();
            new TimeseriesFileCheck(this).Execute();
            new RatingCurveCheck(this).Execute();
            new PollutantInitialCheck(this).Execute();
            new LidControlCheck(this).Execute();
            new NonpointSourceCheck(this).Execute();

            // Subcatchment pattern validation runs only when IsVersion52 is false for the target.
            if (SwmmVersions.IsVersion52(targetVersion) == false)
            {
                new SubcatchmentValidation(this).Execute();
            }

            new ShapeFieldCopy(this).Execute();
            new CrossSectionSourceCheck(this).Execute();
            new OptionDefaultsRange(this).Execute();
            new CrossSectionGeometryCheck(this).Execute();
            new PollutantDecayCheck(this).Execute();
            new AquiferUpgradeStep(this).Execute();
            new ClimateAdjustmentCheck(this).Execute();
            // This pair runs in a fixed order: the engine version change handling first, then the
            // conditional adjustments check.
            new EngineVersionChangeCheck(this).OnEngineVersionChanged(targetVersion);
            new ClimateAdjustmentCheck(this).CheckCondAdjustments();
            new LegacyOptionDefaults(this).Execute();
            new EventsCheck(this).Execute();
            new ResidenceTimeCheck(this).CheckResidenceTimeReset(version, targetVersion);
            new ReportOptionCheck(this).CheckReportOption(version, targetVersion);
            new FileReferenceCheck(this).Execute();

            new TempUnitsUpgrade(this).Execute();
            new CurveTypeUpgrade(this).Execute();
            new StreetTransectImport(this).Execute();
            new LinkInletReset(this).Execute();
            new ObsoleteResultsCleanup(this).Execute();
            new PolygonNodeConversion(this).Execute();
            // The final checks run after all other steps and before the save prompt.
            RunFinalChecks();
            return this.ConfirmAndSave();
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        return false;
    }

    private void RunFinalChecks()
    {
        new LidDataCheck(this).Execute();
        new ObsoleteOptionCleanup(this).Execute();
        new LegacyUpgradeRule(this).Execute();
        new ListClearCheck(this).Execute();
    }
}

/// <summary>
/// Identifies a project object by its ID for report tables; index and tag stay at their defaults
/// unless the two-argument constructor is used.
/// </summary>
internal class ObjectReference
{
    private string id;
    internal long index;
    internal object tag;

    internal string Id()
    {
        return this.id;
    }

    private void SetId(string value) 
    {
        this.id = value;
    }

    internal ObjectReference(string value)
    {
        this.SetId(value);
    }

    internal ObjectReference(string value, long position)
    {
        this.SetId(value);
        this.index = position;
        this.tag = null;
    }

    /// <summary>
    /// Returns the ID, so a table of references shows object IDs.
    /// </summary>
    public override string ToString()
    {
        return this.Id();
    }
}
