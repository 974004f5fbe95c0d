/*
 * Builds and caches nine spread field definitions. CopySpreadParameters copies chosen columns of a
 * parsed row into a conduit record's SurchargeValues, taking only the columns the row is long
 * enough to hold. ApplyValues writes those slots onto a shape, pairing slot i with definition i.
 * ApplyZeroValues writes "0" to every field instead. Reset clears the cache so the next
 * GetDefinitions call rebuilds it.
 */
using PCSWMM;
using System;
using TatukGIS.NDK;

#nullable disable

internal class SpreadFields
{
  private static FieldCatalog.FieldDefinition[] definitions;
  /// <summary>
  /// These are positions in the nine-entry array. In the current order, PeakIndex 4 is "SCapAvg",
  /// AverageIndex 7 is "SPCIFlow" and BypassIndex 8 is "SPBFlow".
  /// </summary>
  internal const int FirstIndex = 0;
  internal const int PeakIndex = 4;
  internal const int AverageIndex = 7;
  internal const int BypassIndex = 8;

  /// <summary>
  /// The static constructor only calls Reset, so the array is built on first use.
  /// </summary>
  static SpreadFields() => SpreadFields.Reset();

  public static void Reset() => SpreadFields.definitions = null;

  internal static FieldCatalog.FieldDefinition[] GetDefinitions()
  {
    if (SpreadFields.definitions == null)
      SpreadFields.BuildDefinitions();
    return SpreadFields.definitions;
  }

  private static void BuildDefinitions()
  {
    // One "%" unit is shared by SCapPeak, SCapAvg, SBypass and SBackFlow.
    string str = "%";
    SpreadFields.definitions = new FieldCatalog.FieldDefinition[9]
    {
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10773"), "SMaxSpread").WithDescription(Localizer2.GetLocalizedString("10774")).WithUnits(AppConstants.CancelLabel, AppConstants.ApplyLabel),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10775"), "SMaxDepth").WithDescription(Localizer2.GetLocalizedString("10776")).WithUnits(AppConstants.CancelLabel, AppConstants.ApplyLabel),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10777"), "SInletLoc", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.String, 10).WithDescription(Localizer2.GetLocalizedString("10778")),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10779"), "SCapPeak").WithDescription(Localizer2.GetLocalizedString("10780")).WithUnit(str),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10781"), "SCapAvg").WithDescription(Localizer2.GetLocalizedString("10782")).WithUnit(str),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10783"), "SBypass").WithDescription(Localizer2.GetLocalizedString("10784")).WithUnit(str),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10785"), "SBackFlow").WithDescription(Localizer2.GetLocalizedString("10786")).WithUnit(str),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10787"), "SPCIFlow").WithDescription(Localizer2.GetLocalizedString("10788")),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10789"), "SPBFlow").WithDescription(Localizer2.GetLocalizedString("10790"))
    };
  }

  /// <summary>
  /// Rows with more than six entries fill slots 0 to 2 from columns 2, 3 and 5, skipping columns 4
  /// and 6. Each further length step adds one slot, copying columns 7 through 12 into slots 3
  /// through 8. For example, a nine-entry row fills slots 0 to 4, while slots 5 to 8 keep whatever
  /// they held before. Rows of six or fewer entries copy nothing.
  /// </summary>
  internal static void CopySpreadParameters(SwmmReportImporter.ConduitRecord record, string[] values)
  {
    if (values.Length > 6)
    {
      record.SurchargeValues[0] = values[2];
      record.SurchargeValues[1] = values[3];
      record.SurchargeValues[2] = values[5];
    }
    if (values.Length > 7)
      record.SurchargeValues[3] = values[7];
    if (values.Length > 8)
      record.SurchargeValues[4] = values[8];
    if (values.Length > 9)
      record.SurchargeValues[5] = values[9];
    if (values.Length > 10)
      record.SurchargeValues[6] = values[10];
    if (values.Length > 11)
      record.SurchargeValues[7] = values[11];
    // The early return acts as the guard for the last copy, column 12 into slot 8.
    if (values.Length <= 12)
      return;
    record.SurchargeValues[8] = values[12];
  }

  internal static void ApplyZeroValues(TGIS_Shape shape, FormMain formMain)
  {
    for (int index = 0; index < SpreadFields.GetDefinitions().Length; ++index)
    {
      string caption = SpreadFields.GetDefinitions()[index].FieldName;
      formMain.SetShapeAttribute(shape, caption, "0", false, null, false);
    }
  }

  internal static void ApplyValues(SwmmReportImporter.ConduitRecord record, TGIS_Shape shape, FormMain formMain)
  {
    for (int index = 0; index < SpreadFields.GetDefinitions().Length; ++index)
    {
      string caption = SpreadFields.GetDefinitions()[index].FieldName;
      // SurchargeValues needs nine slots. Slots that CopySpreadParameters did not fill are passed
      // on with their earlier content.
      formMain.SetShapeAttribute(shape, caption, record.SurchargeValues[index], false, null, false);
    }
  }
}
