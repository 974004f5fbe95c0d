/*
 * Builds and caches three parallel lookups for six flow regime fields: field definitions, display
 * labels and a six-by-two table of default values, all taken from localized strings. Reset clears
 * all three caches, and the next getter rebuilds them. CopyRegimes picks six columns of a parsed
 * row into a conduit record's ClassValues. ApplyValues then writes those values onto a shape,
 * pairing each one with the definition at the same index, while ApplyZeroValues writes "0" to
 * every field instead.
 */
using PCSWMM;
using TatukGIS.NDK;

#nullable disable

internal class FlowRegimeFields
{
  /// <summary>
  /// The three caches are filled together by BuildDefinitions; null means not built yet.
  /// </summary>
  private static FieldCatalog.FieldDefinition[] definitions;
  private static string[] labels;
  private static string[,] defaultValues;

  /// <summary>
  /// The static constructor only calls Reset, so every cache starts null and is built on first use.
  /// </summary>
  static FlowRegimeFields() => FlowRegimeFields.Reset();

  /// <summary>
  /// After a reset, the next getter call builds fresh arrays from Localizer2.
  /// </summary>
  public static void Reset()
  {
    FlowRegimeFields.definitions = null;
    FlowRegimeFields.labels = null;
    FlowRegimeFields.defaultValues = null;
  }

  internal static FieldCatalog.FieldDefinition[] GetDefinitions()
  {
    // Each getter tests only its own array, but BuildDefinitions replaces all three, so one
    // missing array rebuilds the other two as well.
    if (FlowRegimeFields.definitions == null)
      FlowRegimeFields.BuildDefinitions();
    return FlowRegimeFields.definitions;
  }

  internal static string[] GetLabels()
  {
    if (FlowRegimeFields.labels == null)
      FlowRegimeFields.BuildDefinitions();
    return FlowRegimeFields.labels;
  }

  internal static string[,] GetDefaultValues()
  {
    if (FlowRegimeFields.defaultValues == null)
      FlowRegimeFields.BuildDefinitions();
    return FlowRegimeFields.defaultValues;
  }

  private static void BuildDefinitions()
  {
    // The order here defines the index pairing used by CopyRegimes and ApplyValues: definition i
    // receives ClassValues[i].
    FlowRegimeFields.definitions = new FieldCatalog.FieldDefinition[6]
    {
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("8768"), "LengthFact"),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("8769"), "Dry"),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("8770"), "Subcrit"),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("8771"), "Supercrit"),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("8772"), "NormalLtd"),
      new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("8773"), "InletCntrl")
    };
    FlowRegimeFields.labels = new string[6]
    {
      Localizer2.GetLocalizedString("8774"),
      Localizer2.GetLocalizedString("8775"),
      Localizer2.GetLocalizedString("8776"),
      Localizer2.GetLocalizedString("8777"),
      Localizer2.GetLocalizedString("8778"),
      Localizer2.GetLocalizedString("8779")
    };
    // One localized string is fetched once and placed in all twelve cells.
    string str = Localizer2.GetLocalizedString("6330");
    FlowRegimeFields.defaultValues = new string[6, 2]
    {
      {
        str,
        str
      },
      {
        str,
        str
      },
      {
        str,
        str
      },
      {
        str,
        str
      },
      {
        str,
        str
      },
      {
        str,
        str
      }
    };
  }

  /// <summary>
  /// Takes row columns 1, 2, 5, 6, 9 and 10 into ClassValues slots 0 to 5, skipping columns 3, 4, 7
  /// and 8. For example, values[5] lands in slot 2, the "Subcrit" field. The row needs at least
  /// eleven entries and ClassValues at least six slots.
  /// </summary>
  internal static void CopyRegimes(SwmmReportImporter.ConduitRecord record, string[] values)
  {
    record.ClassValues[0] = values[1];
    record.ClassValues[1] = values[2];
    record.ClassValues[2] = values[5];
    record.ClassValues[3] = values[6];
    record.ClassValues[4] = values[9];
    record.ClassValues[5] = values[10];
  }

  internal static void ApplyZeroValues(TGIS_Shape shape, FormMain formMain)
  {
    // GetDefinitions is called on every pass, but after the first build it returns the cached
    // array.
    for (int index = 0; index < FlowRegimeFields.GetDefinitions().Length; ++index)
    {
      string caption = FlowRegimeFields.GetDefinitions()[index].FieldName;
      formMain.SetShapeAttribute(shape, caption, "0", false, null, false);
    }
  }

  internal static void ApplyValues(SwmmReportImporter.ConduitRecord record, TGIS_Shape shape, FormMain formMain)
  {
    for (int index = 0; index < FlowRegimeFields.GetDefinitions().Length; ++index)
    {
      string caption = FlowRegimeFields.GetDefinitions()[index].FieldName;
      // ClassValues[index] must line up with definitions[index], so ClassValues needs one entry
      // per definition.
      formMain.SetShapeAttribute(shape, caption, record.ClassValues[index], false, null, false);
    }
  }
}
