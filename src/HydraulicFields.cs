/*
 * Builds and caches seventeen hydraulic result field definitions with localized captions,
 * descriptions and units. Reset clears the cache so the next GetDefinitions call rebuilds it. The
 * integer constants name each position in the array, so callers can fetch a definition by index
 * without searching by field name. MaxHglField repeats the name of the entry at MaxHglIndex.
 */
using PCSWMM;
using System;
using TatukGIS.NDK;

#nullable disable

internal class HydraulicFields
{
  private static FieldCatalog.FieldDefinition[] definitions;
  /// <summary>
  /// These indexes must match the order of the array built in BuildDefinitions. For example,
  /// MaxHglIndex 2 is the third entry, "MaxHGL", and TotInflowIndex 8 is "TotInflow". Inserting or
  /// reordering an entry shifts every later position, and these constants must then change with it.
  /// </summary>
  internal const int AvgDepthIndex = 0;
  internal const int MaxDepthIndex = 1;
  internal const int MaxHglIndex = 2;
  internal const int TimeMaxHglIndex = 3;
  internal const int ReMaxDepthIndex = 4;
  internal const int MaxLatFlowIndex = 5;
  internal const int MaxTotFlowIndex = 6;
  internal const int TotLatFlowIndex = 7;
  internal const int TotInflowIndex = 8;
  internal const int FlowErrorIndex = 9;
  internal const int HrsSurcharIndex = 10;
  internal const int MaxSurcharIndex = 11;
  internal const int MinDepthBrIndex = 12;
  internal const int HoursFloodIndex = 13;
  internal const int MaxFloodRIndex = 14;
  internal const int TotFldVolIndex = 15;
  internal const int MaxPondedIndex = 16;
  /// <summary>
  /// Must stay equal to the field name given at position MaxHglIndex in BuildDefinitions.
  /// </summary>
  internal const string MaxHglField = "MaxHGL";

  /// <summary>
  /// The static constructor only calls Reset, so the array is built lazily on the first
  /// GetDefinitions call.
  /// </summary>
  static HydraulicFields() => HydraulicFields.Reset();

  public static void Reset() => HydraulicFields.definitions = null;

  public static FieldCatalog.FieldDefinition[] GetDefinitions()
  {
    // A null cache, from first use or after Reset, triggers a full rebuild.
    if (HydraulicFields.definitions == null)
      HydraulicFields.BuildDefinitions();
    return HydraulicFields.definitions;
  }

  private static void BuildDefinitions()
  {
    // Most entries use the two-argument constructor. TimeMaxHGL is read-only, typed String with
    // length 28. TotInflow, HrsSurchar, MaxFloodR and TotFldVol pass an extra name string, such as
    // "TotalInFlow", and are read-only Float. Entries with WithUnit take one unit, which may be
    // empty, while WithUnits takes a pair. HrsSurchar and HoursFlood repeat the same localized
    // string in both slots, and FlowError uses a literal "%".
    HydraulicFields.definitions = new FieldCatalog.FieldDefinition[17]
    {
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3453"), "AvgDepth").WithDescription(Localizer2.GetLocalizedString("3466")).WithUnits(AppConstants.CancelLabel, AppConstants.ApplyLabel),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1788"), "MaxDepth").WithDescription(Localizer2.GetLocalizedString("3467")).WithUnits(AppConstants.CancelLabel, AppConstants.ApplyLabel),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3454"), "MaxHGL").WithDescription(Localizer2.GetLocalizedString("3468")).WithUnits(AppConstants.CancelLabel, AppConstants.ApplyLabel),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3455"), "TimeMaxHGL", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.String, 28).WithDescription(Localizer2.GetLocalizedString("3469")).WithUnit(""),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9001"), "ReMaxDepth").WithDescription(Localizer2.GetLocalizedString("9002")).WithUnits(AppConstants.CancelLabel, AppConstants.ApplyLabel),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3456"), "MaxLatFlow").WithDescription(Localizer2.GetLocalizedString("3470")).WithUnit(string.Empty),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3457"), "MaxTotFlow").WithDescription(Localizer2.GetLocalizedString("3471")).WithUnit(string.Empty),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3458"), "TotLatFlow").WithDescription(Localizer2.GetLocalizedString("3472")).WithUnits(Localizer2.GetLocalizedString("1614"), Localizer2.GetLocalizedString("1615")),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("2194"), "TotInflow", "TotalInFlow", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.Float).WithDescription(Localizer2.GetLocalizedString("3473")).WithUnits(Localizer2.GetLocalizedString("1614"), Localizer2.GetLocalizedString("1615")),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("5538"), "FlowError").WithDescription(Localizer2.GetLocalizedString("5045")).WithUnit("%"),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3459"), "HrsSurchar", "HoursSurcharged", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.Float).WithDescription(Localizer2.GetLocalizedString("3474")).WithUnits(Localizer2.GetLocalizedString("3481"), Localizer2.GetLocalizedString("3481")),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3460"), "MaxSurchar").WithDescription(Localizer2.GetLocalizedString("3475")).WithUnits(AppConstants.CancelLabel, AppConstants.ApplyLabel),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3461"), "MinDepthBR").WithDescription(Localizer2.GetLocalizedString("3476")).WithUnits(AppConstants.CancelLabel, AppConstants.ApplyLabel),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3462"), "HoursFlood").WithDescription(Localizer2.GetLocalizedString("3477")).WithUnits(Localizer2.GetLocalizedString("3481"), Localizer2.GetLocalizedString("3481")),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3463"), "MaxFloodR", "MaxFloodRate", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.Float).WithDescription(Localizer2.GetLocalizedString("3478")).WithUnit(string.Empty),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3464"), "TotFldVol", "TotFloodVol", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.Float).WithDescription(Localizer2.GetLocalizedString("3479")).WithUnits(Localizer2.GetLocalizedString("1614"), Localizer2.GetLocalizedString("1615")),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3465"), "MaxPonded").WithDescription(Localizer2.GetLocalizedString("3480")).WithUnits(Localizer2.GetLocalizedString("3482"), Localizer2.GetLocalizedString("3483"))
    };
  }
}
