/*
 * Declares the eight seasonal-variation pattern fields for subcatchments and moves each
 * subcatchment's pattern names between GIS shape attributes, the project model, the input reader
 * and the [SEASONAL_VARIATIONS] output section. TSubcatch.SeasonPatts is indexed in the same order
 * as Patterns(), which the Season* constants name. The definitions and headers are localized,
 * built on first use and cached until Reset clears them. SubcatchSummary and ResultField carry
 * subcatchment properties and values read from "ER_"-prefixed shape fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PCSWMM;

[DebuggerDisplay("Name = {Name}")]
class SubcatchSummary
{
    internal string Name;
    internal string Label;
    internal double AreaHa;
    internal double Width;
    internal double Slope;
    internal double PctImperv;
    internal double NImperv;
    internal double NPerv;
    internal double DStoreImperv;
    internal double DStorePerv;
    internal TimeSeriesType SeriesKind;
    internal long ShapeId;
    internal TimeSeriesType OutflowSeriesKind;
    internal float[] Values;
    private readonly FieldCatalog.TUnitSystem unitSystem;
    /// <summary>
    /// Returns the stored value in SI projects and scales it by 0.404686 otherwise, so 10 becomes
    /// 4.04686.
    /// </summary>
    internal double Area()
    {
        if (this.UnitSystem() == FieldCatalog.TUnitSystem.SI)
        {
            return this.AreaHa;
        }
        return this.AreaHa * 0.404686;
    }
    internal FieldCatalog.TUnitSystem UnitSystem() { return this.unitSystem; }
    /// <summary>
    /// Every numeric property starts at zero; without labels the unit system keeps its default
    /// value.
    /// </summary>
    internal SubcatchSummary(ErosionLabels labels)
    {
        this.AreaHa = 0.0;
        this.Width = 0.0;
        this.Slope = 0.0;
        this.PctImperv = 0.0;
        this.NImperv = 0.0;
        this.NPerv = 0.0;
        this.DStoreImperv = 0.0;
        this.DStorePerv = 0.0;
        this.SeriesKind = null;
        this.ShapeId = 0L;
        if (labels != null)
        {
            this.unitSystem = labels.GetUnitSystem();
        }
    }
    /// <summary>
    /// Fills one value per field, in field order. Every value is zero when there is no first layer
    /// or no shape with ShapeId; otherwise each field is read through its Key() and text that does
    /// not parse becomes 0.
    /// </summary>
    internal void LoadValues(List<ResultField> fields)
    {
        int index;
        TatukGIS.NDK.TGIS_Shape shape = null;
        TatukGIS.NDK.TGIS_LayerVector layer = AppContext.MainForm.GetFirstLayer();
        this.Values = new float[fields.Count];
        if(layer != null)
        {
            shape = layer.GetShape(this.ShapeId);
        }
        if(null == shape)
        {
            for(index = 0; index < fields.Count; index++)
            {
                this.Values[index] = 0f;
            }
            return;
        }
        shape = shape.MakeEditable();
        for(index = 0; index < fields.Count; index++)
        {
            this.Values[index] = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, fields[index].Key()));
        }
    }
}
class ResultField
{
    private string name;
    private string key;
    internal string Name() { return this.name; }
    /// <summary>
    /// Setting the name always rebuilds the key with the "ER_" prefix, so Key() matches the current
    /// name.
    /// </summary>
    internal void Name(string value)
    {
        this.name = value;
        this.key = ProjectLayerSync.BuildShortFieldKey("ER_", this.name);
    }
    internal string Key() { return this.key; }
    internal ResultField(string name) { this.Name(name); }
    public override string ToString() { return this.Name(); }
}

class SeasonalPatterns 
{
    internal static bool Ready;
    private static string sectionTitle;
    private static string indentedTitle;
    /// <summary>
    /// Cached definitions; their order fixes the SeasonPatts index of each pattern.
    /// </summary>
    private static FieldCatalog.FieldDefinition[] patterns;
    /// <summary>
    /// These indexes must match the order of the Patterns() table.
    /// </summary>
    internal const int SeasonNPerv = 0;
    internal const int SeasonDSPerv = 1;
    internal const int SeasonSuctHead = 2;
    internal const int SeasonConduct = 3;
    internal const int SeasonIDeficit = 4;
    internal const int SeasonMaxInfr = 5;
    internal const int SeasonMinInfr = 6;
    internal const int SeasonDecay = 7;
    private const string LegacySuctionHeadKey = "SHeadP";
    /// <summary>
    /// Marks the class ready and starts with empty caches.
    /// </summary>
    static SeasonalPatterns()
    {
        SeasonalPatterns.Ready = true;
        Reset();
    }
    /// <summary>
    /// Clears the cached titles and definitions so the next call rebuilds them, with current
    /// localized text.
    /// </summary>
    public static void Reset()
    {
        sectionTitle = null;
        indentedTitle = null;
        patterns = null;
    }
    internal static string SectionHeader()
    {
        if(null == sectionTitle)
        {
            sectionTitle = Localizer2.GetLocalizedString("6563");
        }
        return sectionTitle;
    }
    internal static string IndentedHeader()
    {
        if(null == indentedTitle)
        {
            // Three tabs before the localized title; RegisterPatterns trims them off again.
            indentedTitle = "\t\t\t" + SectionHeader();
        }
        return indentedTitle;
    }
    public static FieldCatalog.FieldDefinition[] Patterns() {
        if(null == SeasonalPatterns.patterns)
        {
            SeasonalPatterns.patterns=new FieldCatalog.FieldDefinition[]
             {
               new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("5046"), "NPervP", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("8053")),
               new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("249"), "DSPervP", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("5512")),
               new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1891"), "SuctHeadP", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("1196")),
               new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("5218"), "ConductP", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("153")),
               new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("809"), "IDeficitP", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("7074")),
               new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9112"), "MaxInfrP", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9113")),
               new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9114"), "MinInfrP", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9115")),
               new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9116"), "DecayP", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9117")),
             };
             
             // Numbers the definitions once, when the table is first built.
             FieldCatalog.NumberFields(SeasonalPatterns.patterns);
        }
      return SeasonalPatterns.patterns;
   }
    /// <summary>
    /// Matches the field name to each ShortName, ignoring case and surrounding blanks, and returns
    /// the first match; index stays -1 on a miss. The legacy suction-head key is not recognised
    /// here.
    /// </summary>
    internal static bool TryFindPattern(string fieldName, out int index)
    {
        index = -1;
        for(int num = 0; num < SeasonalPatterns.Patterns().Length; num++)
        {
            if(AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, SeasonalPatterns.Patterns()[num].ShortName))
            {
                index = num;
                return true;
            }
        }
        return false;
    }
    /// <summary>Copies the pattern values of <paramref name="shape"/> to <paramref name="subcatch"/>; empty values become null.</summary>
    public static void ReadFromShape(TatukGIS.NDK.TGIS_Shape shape, PCSWMM.TSubcatch subcatch)
    {
        // Does nothing when either argument is null, and allocates SeasonPatts on first use.
        if(null != shape && null != subcatch)
        {
            if(null == subcatch.SeasonPatts)
            {
                subcatch.SeasonPatts = new string[SeasonalPatterns.Patterns().Length];
            }
            int patternIndex;
            string fieldName;
            string value;
            for(patternIndex = 0; patternIndex < SeasonalPatterns.Patterns().Length; patternIndex++)
            {
                fieldName = SeasonalPatterns.Patterns()[patternIndex].ShortName;
                value = AppHelpers.GetShapeFieldString(shape, fieldName);
                if(string.IsNullOrEmpty(value))
                {
                    subcatch.SeasonPatts[patternIndex] = null;
                }
                else
                {
                    subcatch.SeasonPatts[patternIndex] = value;
                }
            }
            return;
        }
    }
    /// <summary>
    /// Writes every slot to its shape attribute, empty ones included, so cleared patterns are
    /// written as null.
    /// </summary>
    internal static void WriteFields(TatukGIS.NDK.TGIS_Shape shape, PCSWMM.TSubcatch subcatch, List<PCSWMM.LyrProp.TField> fields)
    {
        FormMain mainForm = AppContext.MainForm;
        if(null != shape && null != subcatch)
        {
            if(null == subcatch.SeasonPatts)
            {
                subcatch.SeasonPatts = new string[SeasonalPatterns.Patterns().Length];
            }
            for(int patternIndex = 0; patternIndex < SeasonalPatterns.Patterns().Length; patternIndex++)
            {
                string fieldName = SeasonalPatterns.Patterns()[patternIndex].ShortName;
                mainForm.SetShapeAttribute(shape, fieldName, subcatch.SeasonPatts[patternIndex], false, fields, false);
            }
            return;
        }
    }
    /// <summary>
    /// Finds the subcatchment by name, trims the value and turns an empty value into null, then
    /// writes the model first and the shape attribute second. A missing subcatchment, an index
    /// outside 0 to 7, or any exception returns false; a bad index leaves both untouched.
    /// </summary>
    internal static bool SetPatternValue(TatukGIS.NDK.TGIS_Shape shape, string subcatchName, string fieldName, int index, string value, List<PCSWMM.LyrProp.TField> fields)
    {
        FormMain mainForm = AppContext.MainForm;
        PCSWMM.TSubcatch tsubcatch;
        bool result = true;
        try
        {
            tsubcatch = mainForm.GetProject().FindSubcatch(subcatchName);
            if(null == tsubcatch)
            {
                return false;
            }
            if(!string.IsNullOrEmpty(value))
            {
                value = value.Trim();
            }
            else
            {
                value = null;
            }
            if(index >= 0 && index < SeasonalPatterns.Patterns().Length) 
            {
                tsubcatch.SeasonPatts[index] = value;
            }
            else
            {
                result = false;
            }
            if (result)
            {
                mainForm.SetShapeAttribute(shape, fieldName, value, false, fields, false);
            }
        }
        catch
        {
            result = false;
        }
        return result;
    }
    /// <summary>
    /// True only for infiltration model indexes 1 and 4; if the project lookup throws, the error is
    /// written to the console and false is returned.
    /// </summary>
    internal static bool IsPreviewMode() {
        try
        {
            switch(AppContext.MainForm.GetProject().Options.GetInfiltrationModelIndex()) {
                case 1:
                case 4:
                    return true;
            }
        }
        catch(Exception ex)
        {
            Console.Write(ex.ToString());
        }
        return false;
    }
    /// <summary>
    /// True only for infiltration model indexes 0 and 3, with the same fallback to false on errors.
    /// </summary>
    internal static bool IsBatchMode() {
        try
        {
            switch(AppContext.MainForm.GetProject().Options.GetInfiltrationModelIndex())
            {
                case 0:
                case 3:
                    return true;
            }
        }
        catch(Exception ex)
        {
            Console.Write(ex.ToString());
        }
        return false;
    }
    internal static void RegisterPatterns(LayerFieldConfig config)
    {
        // Registers each pattern field under the localized section title, without the leading
        // tabs.
        string category = SeasonalPatterns.IndentedHeader().Trim();
        for(int i = 0; i < SeasonalPatterns.Patterns().Length; i++)
        {
            FieldCatalog.FieldDefinition definition = SeasonalPatterns.Patterns()[i];
            config.AddOrUpdateField(definition.ShortName, definition.CaptionText, definition.DescriptionText, null, category);
        }
    }
    /// <summary>
    /// Reads one input line: token 0 is the subcatchment ID, token 1 the pattern key and token 2
    /// the pattern name. It returns 0 on success, or the AddError result for too few tokens (1), an
    /// unknown subcatchment (3), or an empty value or unknown key (2).
    /// </summary>
    public static int ApplyImportedValue(List<string> tokens, int tokenCount, ProjectInputReader reader)
    {
        int result = 0;
        if(tokenCount < 3)
        {
            result = reader.AddError(1, string.Empty);
        }
        else
        {
            if(!reader.Project().Lists[3].ContainsKey(tokens[0]))
            {
                result = reader.AddError(3, tokens[0]);
            }
            else { 
                PCSWMM.TObject item;
                reader.Project().Lists[3].TryGetValue(tokens[0], out item);
                PCSWMM.TSubcatch tsubcatch;
                int idx;
                tsubcatch = (PCSWMM.TSubcatch)item;
                // The legacy key needs an exact, case-sensitive match and maps to the suction-head
                // slot: ["S1", "SHeadP", "PAT1"] stores "PAT1" in SeasonPatts[2].
                if(tokens[1] == SeasonalPatterns.LegacySuctionHeadKey)
                {
                    idx = 2;
                }
                else
                {
                    idx = -1;
                    for(int i = 0; i < SeasonalPatterns.Patterns().Length; i++)
                    {
                        if(AppHelpers.EqualsIgnoreCaseTrimmed(tokens[1], SeasonalPatterns.Patterns()[i].ShortName))
                        {
                            idx = i;
                            break;
                        }
                    }
                }
                if(string.IsNullOrEmpty(tokens[2]))
                {
                    result = reader.AddError(2, tokens[2]);
                }
                else
                {
                    tokens[2] = tokens[2].Trim();
                    if(idx >= 0 && idx < SeasonalPatterns.Patterns().Length)
                    {
                        tsubcatch.SeasonPatts[idx] = tokens[2];
                    }
                    else
                    {
                        result = reader.AddError(2, tokens[1]);
                    }
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Writes one line per non-empty slot: the ID padded to 16, the separator, the key padded to
    /// 10, the separator, then the pattern name. Subcatchments whose SeasonPatts is null are
    /// skipped.
    /// </summary>
    public static List<string> BuildPatternLines(TProject project, char separator, double swmmVersion)
    {
        List<string> lines = new List<string>();

        foreach(TSubcatch subcatch in project.Lists[3].Values)
        {
            if(subcatch.SeasonPatts != null)
            {
                for(int index = 0; index < SeasonalPatterns.Patterns().Length; ++index)
                {
                    if(!string.IsNullOrEmpty(subcatch.SeasonPatts[index]))
                    {
                        string key;
                        // Versions below 51011 get the legacy suction-head key, so
                        // ApplyImportedValue's legacy branch can read those files back.
                        if(index == 2 && swmmVersion < 51011.0)
                            key = SeasonalPatterns.LegacySuctionHeadKey;
                        else
                            key = SeasonalPatterns.Patterns()[index].ShortName;
                        string stringref = SwmmInputWriter.PadField(16, subcatch.ID, 0, 0) + separator.ToString() + SwmmInputWriter.PadField(10, key, 0, 0) + separator.ToString() + subcatch.SeasonPatts[index];
                        lines.Add(stringref);
                    }
                }
            }
        }
        return lines;
    }
    /// <summary>
    /// Writes nothing, not even the header, when there are no subcatchments or no filled slots.
    /// Otherwise it writes a blank line, the header, the section index, a localized column caption,
    /// a dashed rule and the data lines, in that order.
    /// </summary>
    public static void WriteSection(SwmmInputWriter writer) {
        string line;
        string header = "[SEASONAL_VARIATIONS]";
        if(writer.project.Lists[3].Count == 0)
        {
            return;
        }
        List<string> lines = SeasonalPatterns.BuildPatternLines(writer.project, writer.ColumnSeparator(), writer.swmmVersionNumber);
        if(lines.Count == 0)
        {
            return;
        }
        writer.AddLine("");
        writer.AddLine(header);
        writer.sectionIndexes.Add(58);
        line = string.Format(Localizer2.GetLocalizedString("767"), writer.ColumnSeparator());
        writer.AddLine(line);
        line = string.Format(";;--------------{0}----------{0}----------", writer.ColumnSeparator());
        writer.AddLine(line);
        foreach(string value in lines)
        {
            writer.AddLine(value);
        }
    }
}
