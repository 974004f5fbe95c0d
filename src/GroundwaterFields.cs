/*
 * Builds and caches eight groundwater field definitions, each with a localized caption and
 * description. Some definitions also carry a pair of unit strings. Reset drops the cache, and the
 * next GetDefinitions call rebuilds the array from Localizer2.
 */
using PCSWMM;

#nullable disable

internal class GroundwaterFields
{
  private static FieldCatalog.FieldDefinition[] definitions;
  public const int FieldCount = 3;

  /// <summary>
  /// The static constructor only calls Reset, so the array is built lazily on the first
  /// GetDefinitions call.
  /// </summary>
  static GroundwaterFields() => GroundwaterFields.Reset();

  public static void Reset() => GroundwaterFields.definitions = null;

  public static FieldCatalog.FieldDefinition[] GetDefinitions()
  {
    if (GroundwaterFields.definitions == null)
      GroundwaterFields.BuildDefinitions();
    return GroundwaterFields.definitions;
  }

  private static void BuildDefinitions()
  {
    // Five entries get a unit pair. The three flow entries share one localized pair, and the two
    // table entries share the AppConstants pair. GWMaxFlow, GWAvgMoist and GWEndMoist have no
    // units set.
    GroundwaterFields.definitions = new FieldCatalog.FieldDefinition[8]
    {
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("8948"), "GWEvap").WithDescription(Localizer2.GetLocalizedString("8949")).WithUnits(Localizer2.GetLocalizedString("1605"), Localizer2.GetLocalizedString("1602")),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("8950"), "GWSeep").WithDescription(Localizer2.GetLocalizedString("8951")).WithUnits(Localizer2.GetLocalizedString("1605"), Localizer2.GetLocalizedString("1602")),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("8952"), "GWFlow").WithDescription(Localizer2.GetLocalizedString("8953")).WithUnits(Localizer2.GetLocalizedString("1605"), Localizer2.GetLocalizedString("1602")),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("8954"), "GWMaxFlow").WithDescription(Localizer2.GetLocalizedString("8955")),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("8956"), "GWAvgMoist").WithDescription(Localizer2.GetLocalizedString("8957")),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("8958"), "GWAvgTable").WithDescription(Localizer2.GetLocalizedString("8959")).WithUnits(AppConstants.CancelLabel, AppConstants.ApplyLabel),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("8960"), "GWEndMoist").WithDescription(Localizer2.GetLocalizedString("8961")),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("8962"), "GWEndTable").WithDescription(Localizer2.GetLocalizedString("8963")).WithUnits(AppConstants.CancelLabel, AppConstants.ApplyLabel)
    };
  }
}
