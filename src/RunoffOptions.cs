/*
 * Holds the fixed option lists and field definitions for a vector layer of runoff parameters, and
 * turns them into layer fields and a green polygon style. The static constructor fills the option
 * arrays and clears both definition caches. FieldDefinitions and TotalDefinitions build their
 * arrays from localized strings on first call, and ResetCache forces a rebuild on the next call.
 * CreateLayerFields reads the project unit system, adds a chosen set of catalog fields, then adds
 * every local field definition. The integer constants are positions in these arrays, so reordering
 * an array changes what each constant pointing into it selects.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class RunoffOptions
{
    /// <summary>
    /// Position in YearVersions: 1 selects "2017", which is also entry 20 of
    /// DefaultParameterValues.
    /// </summary>
    internal const int DefaultYearIndex = 1;

    internal static readonly string[] YearVersions;

    internal static readonly string[] SoilGroupCodes;

    /// <summary>
    /// StationCodes and WatershedNames each hold 31 entries listed in the same order, so index 0
    /// pairs "ALP1" with "Arroyo Las Posas"; edit both arrays together to keep them in step.
    /// </summary>
    internal static readonly string[] StationCodes;

    internal static readonly string[] WatershedNames;

    internal static readonly string[] ReturnPeriods;

    /// <summary>
    /// Seven keys per scheme, with the zone number as the leading digit; the same index in both
    /// arrays names the same zone, e.g. index 2 is "3_Legacy" and "3Rev_2017".
    /// </summary>
    internal static readonly string[] LegacyZoneKeys;

    internal static readonly string[] RevisedZoneKeys;

    /// <summary>
    /// Positions in SoilGroupCodes: 0 is "J", 1 is "J'", 2 is "K" and 3 is "L".
    /// </summary>
    internal const int SoilGroupJIndex = 0;

    internal const int SoilGroupJPrimeIndex = 1;

    internal const int SoilGroupKIndex = 2;

    internal const int SoilGroupLIndex = 3;

    internal const int CatalogIndex4 = 4;

    internal const int CatalogIndex5 = 5;

    internal const int CatalogIndex6 = 6;

    /// <summary>
    /// Index 0 is "No", and the two constants below select the other two entries; entry 23 of
    /// DefaultParameterValues is RunoffModes[0].
    /// </summary>
    internal static readonly string[] RunoffModes;

    internal const int RunoffDepthModeIndex = 1;

    internal const int CurveNumberModeIndex = 2;

    /// <summary>
    /// Positions 0 to 27 match the 28 entries of fieldDefinitions and of DefaultParameterValues. Of
    /// the named ones, NReservoirFieldIndex (12) gets zero decimals and PeakRainFieldIndex (17) is
    /// flagged as a results field, while StoreCoeffFieldIndex and others also serve as catalog
    /// positions in GetSelectedFieldIndexes.
    /// </summary>
    public const int ParameterSlot10 = 0;

    public const int ParameterSlot11 = 1;

    public const int ParameterSlot12 = 2;

    public const int ParameterSlot13 = 3;

    public const int ParameterSlot14 = 4;

    public const int ParameterSlot15 = 5;

    public const int ParameterSlot16 = 6;

    public const int ParameterSlot17 = 7;

    public const int ParameterSlot18 = 8;

    public const int ParameterSlot19 = 9;

    public const int LagTimeFieldIndex = 10;

    public const int ParameterSlot21 = 11;

    public const int NReservoirFieldIndex = 12;

    public const int StoreCoeffFieldIndex = 13;

    public const int IdfCurveFieldIndex = 14;

    public const int ParameterSlot25 = 15;

    public const int ParameterSlot26 = 16;

    public const int PeakRainFieldIndex = 17;

    public const int ParameterSlot28 = 18;

    public const int ParameterSlot29 = 19;

    public const int ParameterSlot30 = 20;

    public const int ParameterSlot31 = 21;

    public const int ParameterSlot32 = 22;

    public const int ParameterSlot33 = 23;

    public const int ParameterSlot34 = 24;

    public const int TotalRainFieldIndex = 25;

    public const int FireFactorFieldIndex = 26;

    public const int UserPrfFieldIndex = 27;

    /// <summary>
    /// One default text for each definition position: entry 10, "30", sits at LagTimeFieldIndex,
    /// entry 18 is the second UnitHydrographMethods name, and entry 20 equals
    /// YearVersions[DefaultYearIndex].
    /// </summary>
    public static readonly string[] DefaultParameterValues;

    /// <summary>
    /// Lazy cache for FieldDefinitions(); null means it has not been built yet or was cleared by
    /// ResetCache.
    /// </summary>
    private static FieldCatalog.FieldDefinition[] fieldDefinitions;

    /// <summary>
    /// The three label strings are tab-prefixed localized texts that are assigned only inside
    /// BuildFieldDefinitions, so they hold those texts only after FieldDefinitions() has run. The
    /// deep label uses three tabs and the other two use two.
    /// </summary>
    public static string labelIndentDeep;

    public static string labelIndent;

    public static string labelIndentAlt;

    /// <summary>
    /// Lazy cache for TotalDefinitions(); ResetCache clears it along with fieldDefinitions.
    /// </summary>
    private static FieldCatalog.FieldDefinition[] totalDefinitions;

    /// <summary>
    /// Positions 0 to 5 in the six-entry totalDefinitions array.
    /// </summary>
    internal const int TotalSlot0 = 0;

    internal const int TotalSlot1 = 1;

    internal const int TotalSlot2 = 2;

    internal const int TotalSlot3 = 3;

    internal const int TotalSlot4 = 4;

    internal const int TotalSlot5 = 5;

    /// <summary>
    /// Ten method names, matched one for one by ModeSlot0 through ModeSlot9.
    /// </summary>
    public static readonly string[] UnitHydrographMethods;

    public const int ModeSlot0 = 0;

    public const int ModeSlot1 = 1;

    public const int ModeSlot2 = 2;

    public const int ModeSlot3 = 3;

    public const int ModeSlot4 = 4;

    public const int ModeSlot5 = 5;

    public const int ModeSlot6 = 6;

    public const int ModeSlot7 = 7;

    public const int ModeSlot8 = 8;

    public const int ModeSlot9 = 9;

    public const int MissingValue = -999;

    /// <summary>
    /// Runs once before the class is first used. It only fills arrays and clears the caches, so no
    /// localized text is read until a definitions method is called.
    /// </summary>
    static RunoffOptions()
    {
        YearVersions = new string[2] { "2010", "2017"};
        SoilGroupCodes = new string[4] { "J", "J'", "K", "L"};
        StationCodes = new string[31]
        {
            "ALP1", "CARP1", "CON1", "CON2", "CON3", "CUY1", "HARM1", "HOP1", "MLB1", "PIR1",
            "PRIN1", "REV1", "REV2", "REV3", "SCR1", "SCR2", "SCR3", "SES1", "SES2", "SES3",
            "SES4", "SIM1", "SIM2", "STP1", "TOD1", "VTA1", "VTA2", "VTA3", "VTA4", "VTA5",
            "VTA6"
        };
        WatershedNames = new string[31]
        {

            "Arroyo Las Posas", "Carpenteria Coastal",
            "Arroyo Conejo", "NF/SB Arroyo Conejo - ASR", "Conejo Creek", "Cuyama River",
            "Upper Harmon Barranca", "Hopper Creek", "Malibu Coastal",
            "Upper Piru Creek", "Prince - Arundell", "South Mountain to Moorpark", "Oxnard Plain - Nyeland Drain",
            "Revolon Slough - Calleguas Creek", "Lower Piru Creek - Santa Clara River",
            "Santa Clara River above Freeman Diversion", "Santa Clara River to Ocean",
            "Sespe Creek above Wheeler Springs",
            "Sespe Creek above Bear",
            "Sespe Creek above Grand",
            "Lower Sespe Creek - Pole Creek",
            "Upper Arroyo Simi",
            "Simi Valley",
            "Upper Santa Paula Creek",
            "Todd Barranca - Timber Canyon",
            "Upper Matilija",
            "North Fork Matilija",
            "Ojai",
            "Lake Casitas",
            "San Antonio - Canada Larga",
            "Lower Ventura River"
        };
        ReturnPeriods = new string[4] { "10", "25", "50", "100"};
        LegacyZoneKeys = new string[7] {
                "1_Legacy",
                "2_Legacy",
                "3_Legacy",
                "4_Legacy",
                "5_Legacy",
                "6_Legacy",
                "7_Legacy"
        };
        RevisedZoneKeys = new string[7] {
                "1Rev_2017",
                "2Rev_2017",
                "3Rev_2017",
                "4Rev_2017",
                "5Rev_2017",
                "6Rev_2017",
                "7Rev_2017"
        };
        RunoffModes = new string[3] { "No", "Runoff Depth", "CN/Rainfall"};
        DefaultParameterValues = new string[28]
        {
            "SCS", "0", "SCS CN", "0.2 S", "0", "80", "Standard (483.4)", "0", "0", "0.6",
            "30", "0.6", "3", "0.4", "", "5", "60", "0", "SCS Dimensionless UH", "0.1",
            "2017", "", "", "No", "0", "0", "0", "0"
        };
        UnitHydrographMethods = new string[10] { "SCS Triangular UH", "SCS Dimensionless UH", "Delmarva UH", "Snyder UH", "Nash IUH", "Clark UH", "Modified Rational", "Ventura County Rational", "LA County Rational", "Time-Area" };
        ResetCache();
    }

    /// <summary>
    /// Dropping both arrays makes the next FieldDefinitions or TotalDefinitions call rebuild them.
    /// The rebuild reads the localized strings again, reassigns the three label fields and
    /// registers the new field array with FieldCatalog.
    /// </summary>
    internal static void ResetCache()
    {
        fieldDefinitions = null;
        totalDefinitions = null;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static FieldCatalog.FieldDefinition[] FieldDefinitions()
    {
        // The array is built only on the first call. Later calls return the same array instance,
        // so a change to one of its entries is seen by every caller.
        if (fieldDefinitions == null)
        {
            BuildFieldDefinitions();
        }
        return fieldDefinitions;
    }

    private static void BuildFieldDefinitions()
    {
        // The labels are set before the array because several entries below use them as captions
        // or categories.
        labelIndentDeep = "\t\t\t" + Localizer2.GetLocalizedString("2910");
        labelIndent = "\t\t" + Localizer2.GetLocalizedString("9778");
        labelIndentAlt = "\t\t" + Localizer2.GetLocalizedString("9779");
        // The order of these entries must match the index constants, since later code finds entry
        // 12 (NReservoir) and entry 17 (PeakRain) by position. Entries 1 and 18 use the label
        // texts as captions, with Trim removing the leading tabs, while their categories keep the
        // tabs.
        fieldDefinitions = new FieldCatalog.FieldDefinition[28]
        {
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9780"), "TCMethod", FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String)
                .WithDescription(Localizer2.GetLocalizedString("9781"))
                .WithCategory(labelIndent),
            new FieldCatalog.FieldDefinition(labelIndent.Trim(),"TimeOfConc", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float)
                .WithDescription(Localizer2.GetLocalizedString("9782"))
                .WithSuffix(string.Format(" ({0})", (object)Localizer2.GetLocalizedString("4337")))
                .WithCategory(labelIndent),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9783"), "LossMethod", FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String)
                .WithDescription(Localizer2.GetLocalizedString("9784"))
                .WithCategory(labelIndentAlt),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9785"), "IAMethod", FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String)
                .WithDescription(Localizer2.GetLocalizedString("9786"))
                .WithCategory(labelIndent),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9787"), "IAValue", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float)
                .WithDescription(Localizer2.GetLocalizedString("9788"))
                .WithCategory(labelIndent)
                .WithUnits(Localizer2.GetLocalizedString("2187"), Localizer2.GetLocalizedString("2188")),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9789"), "SCSCN", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float)
                .WithDescription(Localizer2.GetLocalizedString("9790"))
                .WithCategory(labelIndentDeep),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9791"), "PeakRate", FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String)
                .WithDescription(Localizer2.GetLocalizedString("9792"))
                .WithCategory(labelIndentDeep),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9793"), "InitLoss", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float)
                .WithDescription(Localizer2.GetLocalizedString("9794"))
                .WithUnits(Localizer2.GetLocalizedString("2187"), Localizer2.GetLocalizedString("2188"))
                .WithCategory(labelIndentAlt),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9795"), "ConstRate", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float)
                .WithDescription(Localizer2.GetLocalizedString("9796"))
                .WithUnits(Localizer2.GetLocalizedString("2185"), Localizer2.GetLocalizedString("2186"))
                .WithCategory(labelIndentAlt),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9797"), "RationalC", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float)
                .WithDescription(Localizer2.GetLocalizedString("9798"))
                .WithCategory(labelIndentDeep),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9799"), "LagTime", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float)
                .WithDescription(Localizer2.GetLocalizedString("9800"))
                .WithSuffix(string.Format(" ({0})", (object)Localizer2.GetLocalizedString("4337")))
                .WithCategory(labelIndentDeep),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9801"), "PeakCoef", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float)
                .WithDescription(Localizer2.GetLocalizedString("9802"))
                .WithCategory(labelIndentDeep),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9803"), "NReservoir", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Number)
                .WithDescription(Localizer2.GetLocalizedString("9804"))
                .WithCategory(labelIndentDeep),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9805"), "StoreCoeff", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float)
                .WithDescription(Localizer2.GetLocalizedString("9806"))
                .WithCategory(labelIndentDeep)
                .WithSuffix(" (" + Localizer2.GetLocalizedString("3481") + ")"),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9807"), "IDFCurve", FieldCatalog.TEditStyle.esButton, TGIS_FieldType.String)
                .WithDescription(Localizer2.GetLocalizedString("9808"))
                .WithCategory(labelIndentDeep),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("4742"), "RetPeriod", FieldCatalog.TEditStyle.esComboEdit, TGIS_FieldType.Float)
                .WithDescription(Localizer2.GetLocalizedString("9809"))
                .WithCategory(labelIndentDeep),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9810"), "SteadyDur", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float)
                .WithDescription(Localizer2.GetLocalizedString("9811"))
                .WithSuffix(" (" + Localizer2.GetLocalizedString("4300") + ")")
                .WithCategory(labelIndentDeep),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9812"), "PeakRain")
                .WithDescription(Localizer2.GetLocalizedString("9813"))
                .WithUnits(Localizer2.GetLocalizedString("2185"), Localizer2.GetLocalizedString("2186"))
                .WithCategory(AppConstants.ItemIndentText),
            new FieldCatalog.FieldDefinition(labelIndentDeep.Trim(), "RunoffType", FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String)
                .WithDescription(Localizer2.GetLocalizedString("2960"))
                .WithCategory(labelIndentDeep),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1856"), "Roughness", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float)
                .WithDescription(Localizer2.GetLocalizedString("9814"))
                .WithCategory(labelIndent),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1693"), "Version", FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String)
                .WithDescription(Localizer2.GetLocalizedString("9951"))
                .WithCategory(labelIndentDeep),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9952"), "RainZone", FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String)
                .WithDescription(Localizer2.GetLocalizedString("9953"))
                .WithCategory(labelIndentDeep),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9954"), "SoilType", FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String)
                .WithDescription(Localizer2.GetLocalizedString("9955"))
                .WithCategory(labelIndentDeep),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9956"), "Fattening", FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String)
                .WithDescription(Localizer2.GetLocalizedString("9957"))
                .WithCategory(labelIndentDeep),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3441"), "RunoffD", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float)
                .WithDescription(Localizer2.GetLocalizedString("9958"))
                .WithSuffix(string.Format(" ({0})", (object)AppConstants.RefreshLabel))
                .WithCategory(labelIndentDeep),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("4295"), "TotalRain", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float)
                .WithSuffix(string.Format(" ({0})", (object)AppConstants.RefreshLabel))
                .WithCategory(labelIndentDeep),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9959"), "FireFactor", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float)
                .WithDescription(Localizer2.GetLocalizedString("9960"))
                .WithCategory(labelIndentDeep),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9961"), "UserPRF", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float)
                .WithDescription(Localizer2.GetLocalizedString("9962"))
                .WithCategory(labelIndentDeep)
        };
        // NReservoir is the only entry typed TGIS_FieldType.Number, and it is set to zero decimals
        // here.
        fieldDefinitions[NReservoirFieldIndex].Decimals = 0;
        // Registration runs on every build, including each rebuild after ResetCache.
        FieldCatalog.Register(fieldDefinitions);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static FieldCatalog.FieldDefinition[] TotalDefinitions()
    {
        if (totalDefinitions == null)
        {
            BuildTotalDefinitions();
        }
        return totalDefinitions;
    }

    private static void BuildTotalDefinitions()
    {
        // The first three totals share this unit-label pair, the volume total has its own pair,
        // and the last two have no units. Unlike BuildFieldDefinitions, this method does not pass
        // its array to FieldCatalog.Register.
        string text = Localizer2.GetLocalizedString("1605");
        string text2 = Localizer2.GetLocalizedString("1602");
        totalDefinitions = new FieldCatalog.FieldDefinition[6]
        {
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3438"), "TotPrecip")
                .WithDescription(Localizer2.GetLocalizedString("3445"))
                .WithUnits(text, text2),
            new FieldCatalog.FieldDefinition(AppConstants.ViewLabel, "TotalInfil")
                .WithDescription(Localizer2.GetLocalizedString("3448"))
                .WithUnits(text, text2),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3441"), "TotRunoffD")
                .WithDescription(Localizer2.GetLocalizedString("3449"))
                .WithUnits(text, text2),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3442"), "TotRunoffV")
                .WithDescription(Localizer2.GetLocalizedString("3450"))
                .WithUnits(Localizer2.GetLocalizedString("1614"), Localizer2.GetLocalizedString("1615")),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3443"), "PeakRunoff")
                .WithDescription(Localizer2.GetLocalizedString("3451")),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3444"), "RunoffCoef")
                .WithDescription(Localizer2.GetLocalizedString("3452"))
        };
    }

    /// <summary>
    /// Looks up each index from GetSelectedFieldIndexes at that position in
    /// FieldCatalog.AllFields(), and the returned list keeps the order of the indexes.
    /// </summary>
    internal static List<FieldCatalog.FieldDefinition> GetSelectedFields()
    {
        List<FieldCatalog.FieldDefinition> list = new List<FieldCatalog.FieldDefinition>();
        List<int> list2 = GetSelectedFieldIndexes();
        for (int i = 0; i < list2.Count; i++)
        {
            list.Add(FieldCatalog.AllFields()[list2[i]]);
        }
        return list;
    }

    private static List<int> GetSelectedFieldIndexes()
    {
        List<int> list = new List<int>();
        // These are positions in FieldCatalog.AllFields(), not in fieldDefinitions: values such as
        // 51 and 28 to 32 lie outside the 28 local definitions. The order matters, because
        // CreateLayerFields changes category when it reaches the field whose Index is
        // StoreCoeffFieldIndex.
        list.AddRange(new int[21] { 0, 1, 2, 3, 4, 5, 6, 7, 51, 9, LagTimeFieldIndex, StoreCoeffFieldIndex, IdfCurveFieldIndex, TotalRainFieldIndex, FireFactorFieldIndex, UserPrfFieldIndex, 28, 29, 30, 31, 32 } );
        return list;
    }

    internal static void CreateLayerFields(LayerFieldConfig fieldConfig)
    {
        // AddField uses this integer form of the project unit system as the index into each
        // definition's Formats.
        int value = (int)AppContext.MainForm.GetProjectOptions().UnitSystem;
        string text = AppConstants.DeepIndentText;
        List<FieldCatalog.FieldDefinition> list = GetSelectedFields();
        for (int i = 0; i < list.Count; i++)
        {
            // The category change is permanent for the rest of the loop. Fields before the one
            // whose Index equals 13 go under AppConstants.DeepIndentText, and that field and all
            // later ones go under labelIndentAlt.
            if (list[i].Index == StoreCoeffFieldIndex)
            {
                text = labelIndentAlt;
            }
            AddField(fieldConfig, list[i], text, value);
        }
        // The second pass adds every local definition under its own Category. FieldDefinitions()
        // is called in each expression, but after the first build it returns the cached array.
        for (int j = 0; j < FieldDefinitions().Length; j++)
        {
            PCSWMM.LyrProp.TField tField = AddField(fieldConfig, FieldDefinitions()[j], FieldDefinitions()[j].Category, value);
            // Only the PeakRain entry, position 17, is marked as both a results field and a system
            // field.
            if (j == PeakRainFieldIndex)
            {
                tField.IsResults = true;
                tField.IsSystem = true;
            }
        }
    }

    private static PCSWMM.LyrProp.TField AddField(LayerFieldConfig fieldConfig, FieldCatalog.FieldDefinition definition, string category, int unitSystem)
    {
        // When Formats is null, a null format is passed on; otherwise the entry for the current
        // unit system is used.
        string format = definition.Formats?[unitSystem];
        return fieldConfig.AddOrUpdateField(definition.Name, definition.Caption, definition.TypeName, format, category);
    }

    internal static void ApplyLayerStyle(TGIS_LayerVector layer)
    {
        // A null layer is ignored.
        if (layer != null)
        {
            ApplyParamsStyle(layer.Params);
            // Transparency is set on the layer itself, after the area colors have been applied to
            // its Params.
            layer.Transparency = 60;
        }
    }

    internal static void ApplyParamsStyle(TGIS_ParamsSectionVector parameters)
    {
        // Null is ignored. Only the fill and outline colors change, each converted from a
        // System.Drawing color to the TatukGIS color type.
        if (parameters != null)
        {
            parameters.Area.Color = ConversionExtensions.ToTatukColor(System.Drawing.Color.LightGreen);
            parameters.Area.OutlineColor = ConversionExtensions.ToTatukColor(System.Drawing.Color.DarkGreen);
        }
    }
}
