/*
 * Builds the ordered column lists that the attribute grid shows for a vector layer, and handles
 * the grid's menu toggles, cell colouring and clipboard paste. The three column builders start
 * from a map of the layer's fields keyed by name. Each AppendColumns call turns the fields that
 * one definition set names into captioned columns and removes those fields from the map, so the
 * order of the calls decides both the column order and which set claims a field that two sets
 * share. The fields still in the map then either become plain columns through AddUnmatchedFields
 * or are dropped by RemoveExcludedFields, and whatever remains is passed to AppendFieldLabels.
 * PasteFromClipboard checks the selection and the clipboard text, splits the text into one value
 * per selected cell, and hands the values to PasteSingleValue, WriteGridValues or
 * WriteShapeValues; each of these walks the grid rows from top to bottom and uses a value at every
 * selected cell.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

public partial class GISTable : UserControl, ITabHost, IListHost, IFavoriteStore
{
    /// <summary>
    /// Builds the columns for a layer that is identified by its name rather than by a layer type,
    /// using fixed definition sources. columns is passed by ref so that a null list can be replaced
    /// with a new one that the caller sees. When GetProject() returns null, a null list is still
    /// replaced but no columns are added.
    /// </summary>
    private void BuildColumnList(TGIS_LayerVector layer, ref List<ColumnInfo2> columns, bool applyLayerFields, bool excludeMapFields)
    {
        if (layer == null)
        {
            return;
        }
        if (columns == null)
        {
            columns = new List<ColumnInfo2>();
        }
        // Removing a key from this map is how every later step knows that a field has been placed,
        // so a field gets at most one column from the definition sets.
        Dictionary<string, ColumnInfo2> fields = GISTable.GetLayerFieldMap(layer);
        if (mainForm.GetProject() != null)
        {
            if (applyLayerFields)
            {
                // Captions are set on the map entries before any definition set uses the map,
                // using the layer index found from the layer's name.
                FieldCatalog.SetColumnCaptions(mainForm.GetLayerNameIndex(layer.Name), fields);
            }
            // Hidden names are removed before any AppendColumns call, so those fields get no
            // column here and are also left out of the unmatched-field and label steps at the end.
            string[] hiddenNames = GetHiddenFieldNames();
            if (hiddenNames != null)
            {
                for (int i = 0; i < hiddenNames.Length; i++)
                {
                    string key = hiddenNames[i];
                    if (fields.ContainsKey(key))
                    {
                        fields.Remove(key);
                    }
                }
            }
            // The enum value of the unit system is used as a column index into each definition's
            // Suffixes and into the unit label tables passed to AppendColumns.
            int unitSystem = (int)mainForm.GetProject().UnitSystem;
            // This set runs first, so it claims any field it shares with the sets after it, and
            // the position-based inserts for gclass38_0 inside AppendColumns apply to it.
            AppendColumns(mainForm.gclass27_0.gclass38_0, unitSystem, fields, columns, null, false);
            // The optional sets below run only when their source reports that it is loaded or
            // enabled; a skipped set leaves its fields in the map for the final steps.
            if (ErosionLabels.loaded)
            {
                AppendColumns(mainForm.GetErosionLabels().GetFields().ToArray(), unitSystem, fields, columns, null, false);
            }
            if (SeasonalPatterns.Ready)
            {
                AppendColumns(SeasonalPatterns.Patterns(), unitSystem, fields, columns, null, false);
            }
            if (mainForm.ModelBridge.ExportOptions.UpdateColumns(null, AppConstants.OpenMenuLabel))
            {
                AppendColumns(EventAnalysis2.GetColumnDefinitions(), unitSystem, fields, columns, null, false);
            }
            // From here on required is true, which marks every column these sets produce. Each
            // unit for this set is read from the supplied label table at [position, unitSystem]
            // rather than from the definition's suffixes.
            AppendColumns(RunoffReportFormat.GetFieldDefinitions(), unitSystem, fields, columns, RunoffReportFormat.GetUnitLabels(), true);
            AppendColumns(GroundwaterFields.GetDefinitions(), unitSystem, fields, columns, null, true);
            // The pollutant set is appended only when the project's list at position 26 has
            // entries; it takes its units from PollutantLoadUnits.
            if (mainForm.GetProject().Lists[26].Count > 0)
            {
                AppendColumns(mainForm.gclass27_0.gclass38_1, unitSystem, fields, columns, mainForm.gclass27_0.PollutantLoadUnits, true);
            }
            // excludeMapFields chooses between dropping the fields that MapPanel.method_210 lists
            // and adding them as numeric columns. In both cases they leave the map before
            // AppendFieldLabels runs.
            if (excludeMapFields)
            {
                RemoveExcludedFields(fields, layer);
            }
            else
            {
                AddUnmatchedFields(layer, fields, columns);
            }
            VectorLayerExtensions.AppendFieldLabels(layer, columns, fields);
        }
    }

    /// <summary>
    /// Returns the layer field names of subcatchment definitions to hide for the current
    /// infiltration model index, or null when nothing is hidden. Null is returned when
    /// SwmmVersions.GetNumber gives more than 51014.0, or when the index is outside 0 to 4. Indexes
    /// 0 and 3 use the same position list, as do 1 and 4. For index 2, position 31 is included only
    /// when the version number is 50014.0 or higher.
    /// </summary>
    private string[] GetHiddenFieldNames()
    {
        if (SwmmVersions.GetNumber(mainForm.gclass1_0.tswmm_0) > 51014.0)
        {
            return null;
        }
        int option = mainForm.GetProject().Options.GetInfiltrationModelIndex();
        int[] indexes = null;
        switch (option)
        {
            case 0:
                indexes = new int[]
                {
                    30,
                    31,
                    32,
                    33
                };
                break;
            case 1:
                indexes = new int[]
                {
                    25,
                    26,
                    27,
                    28,
                    29,
                    33
                };
                break;
            case 2:
                if (SwmmVersions.GetNumber(mainForm.gclass1_0.tswmm_0) < 50014.0)
                {
                    indexes = new int[]
                    {
                        25,
                        26,
                        27,
                        29,
                        30,
                        32
                    };
                }
                else
                {
                    indexes = new int[]
                    {
                        25,
                        26,
                        27,
                        29,
                        30,
                        31,
                        32
                    };
                }
                break;
            case 3:
                indexes = new int[]
                {
                    30,
                    31,
                    32,
                    33
                };
                break;
            case 4:
                indexes = new int[]
                {
                    25,
                    26,
                    27,
                    28,
                    29,
                    33
                };
                break;
        }
        if (indexes == null)
        {
            return null;
        }
        // Each position selects a definition in GetSubcatchmentFields, and the result holds that
        // definition's layer field name, which is the key used by the map in BuildColumnList.
        // Example: model index 0 yields the names of definitions 30, 31, 32 and 33.
        string[] names = new string[indexes.Length];
        for (int i = 0; i < indexes.Length; i++)
        {
            names[i] = FieldCatalog.GetSubcatchmentFields()[indexes[i]].GetLayerFieldName();
        }
        return names;
    }

    /// <summary>
    /// For each definition whose layer field name is still in remainingFields, removes that field
    /// and, unless the definition is skipped, builds a column whose caption is the definition
    /// caption plus a unit. The column is then appended to columns or inserted at a fixed place.
    /// Definition sets are recognised by reference equality with the arrays their getters return,
    /// so the special cases fire only when a getter returns the same array instance that is being
    /// compared. Any exception is written to the console and ends the call, and the columns added
    /// before it stay in the list.
    /// </summary>
    private void AppendColumns(FieldCatalog.FieldDefinition[] definitions, int unitSystem, Dictionary<string, ColumnInfo2> remainingFields, List<ColumnInfo2> columns, string[,] unitLabels = null, bool required = false)
    {
        // These flags and the version number are worked out before the null check. Both
        // comparisons are array reference comparisons.
        bool isPumpColumns = definitions == SwmmReportImporter.GetPumpColumns();
        bool isHydraulicColumns = definitions == HydraulicFields.GetDefinitions();
        double version = SwmmVersions.GetNumber(mainForm.gclass1_0.tswmm_0);
        try
        {
            if (definitions == null)
            {
                return;
            }
            if (definitions.Length == 0)
            {
                return;
            }
            // The node inflow and conduit sets take the unit system name from the project, which
            // is null when there is no project. Every other set takes HydraulicPanel.method_138().
            // Only the fixed positions listed below use this value.
            string projectUnit;
            if (definitions == FieldCatalog.GetNodeInflowFields() || definitions == FieldCatalog.ConduitFields())
            {
                projectUnit = ((mainForm.GetProject() != null) ? mainForm.GetProject().GetUnitSystemName() : null);
            }
            else
            {
                projectUnit = mainForm.HydraulicPanel.method_138();
            }
            for (int i = 0; i < definitions.Length; i++)
            {
                FieldCatalog.FieldDefinition definition = definitions[i];
                string fieldName = definition.GetLayerFieldName();
                // The field is removed from the map as soon as it matches, before any skip check,
                // so a skipped definition still keeps its field out of the unmatched-field and
                // label steps.
                if (remainingFields.ContainsKey(fieldName))
                {
                    remainingFields.Remove(fieldName);
                    string caption = definition.CaptionText;
                    // A definition is skipped only when IsEpanetEngine() is true, the set is
                    // ScenarioChart.ScenarioFields, and its caption is null or empty.
                    if (!mainForm.IsEpanetEngine() || definitions != ScenarioChart.ScenarioFields || !string.IsNullOrEmpty(caption))
                    {
                        string unit;
                        // Unit choice comes first: position 4 of the runoff totals takes the
                        // project unit. Otherwise a supplied label table is read at [position,
                        // unitSystem], or else the definition's own suffix for that unit system.
                        // The checks that follow can override the result at fixed positions.
                        if (definitions == RunoffOptions.TotalDefinitions() && i == 4)
                        {
                            unit = projectUnit;
                        }
                        else if (unitLabels != null)
                        {
                            unit = unitLabels[i, unitSystem];
                        }
                        else
                        {
                            unit = definition.Suffixes[unitSystem];
                        }
                        // Positions 0 and 4 of the node inflow set, 9 and 10 of the conduit set,
                        // and 4 of the inlet properties take the project unit instead of a fixed
                        // suffix.
                        if (definitions == FieldCatalog.GetNodeInflowFields())
                        {
                            if (i == 4 || i == 0)
                            {
                                unit = projectUnit;
                            }
                        }
                        else if (definitions == FieldCatalog.ConduitFields())
                        {
                            if (i == 9 || i == 10)
                            {
                                unit = projectUnit;
                            }
                        }
                        else if (definitions == FormInletUsage.GetInletProperties() && i == 4)
                        {
                            unit = projectUnit;
                        }
                        // For pump columns, a version number of 50022.0 or higher skips only
                        // position 8; a lower version skips positions 1, 2, 6 and 7. Their fields
                        // were already removed from the map above.
                        if (isPumpColumns)
                        {
                            if (version >= 50022.0)
                            {
                                if (i == 8)
                                {
                                    continue;
                                }
                            }
                            else if (i == 6 || i == 7 || i == 1 || i == 2)
                            {
                                continue;
                            }
                        }
                        else if (isHydraulicColumns && i == 16 && version > 50018.0)
                        {
                            // For hydraulic position 16 with a version number above 50018.0: when
                            // routing option Data[2] matches RoutingModelKeywords[2]
                            // (case-insensitive, trimmed), both the caption and the unit are
                            // replaced. Otherwise only the unit is replaced, and the choice of
                            // unit depends on whether the project uses SI.
                            if (AppHelpers.EqualsIgnoreCaseTrimmed(mainForm.GetProject().Options.Data[2], FieldCatalog.RoutingModelKeywords[2]))
                            {
                                caption = Localizer2.GetLocalizedString("2676");
                                if (mainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
                                {
                                    unit = AppConstants.ApplyLabel;
                                }
                                else
                                {
                                    unit = AppConstants.CancelLabel;
                                }
                            }
                            else if (mainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
                            {
                                unit = Localizer2.GetLocalizedString("2677");
                            }
                            else
                            {
                                unit = Localizer2.GetLocalizedString("2678");
                            }
                        }
                        // rawUnit keeps the unit before it is wrapped in parentheses, and it is
                        // stored on the column through SetRawFormat.
                        string rawUnit = unit;
                        // A unit without '(' is wrapped with a leading space, so caption "Depth"
                        // with unit "m" gives "Depth (m)". A unit that already contains '(' is
                        // joined as it is, so "(m)" gives "Depth(m)". A null or empty unit leaves
                        // the caption unchanged.
                        if (!string.IsNullOrEmpty(unit) && unit.IndexOf('(') < 0)
                        {
                            unit = " (" + unit + ")";
                        }
                        string fullCaption = caption + unit;
                        ColumnInfo2 info = new ColumnInfo2(fieldName, fullCaption, definition.LayerFieldType, 3);
                        info.isRequired = required;
                        info.SetRawFormat(rawUnit);
                        ColumnInfo2 column = info;
                        // A definition with a read-only style is marked required even when its set
                        // was passed with required false.
                        if (definition.IsReadOnlyStyle())
                        {
                            column.isRequired = true;
                        }
                        // Position 21 of the conduit set is turned into an integer column.
                        if (definitions == FieldCatalog.ConduitFields() && i == 21)
                        {
                            column.SetIntegerType();
                        }
                        // Placement: position 51 of gclass38_0 goes to index 9, position 18 of the
                        // runoff field set goes to index 5 (only when the list already holds more
                        // than five columns), position 19 of the tank list goes to index 12, and
                        // all other columns are appended. List.Insert requires the index to be no
                        // larger than Count; otherwise it throws, and the catch below ends this
                        // set.
                        if (definitions == mainForm.gclass27_0.gclass38_0 && i == 51)
                        {
                            columns.Insert(9, column);
                        }
                        else if (definitions == RunoffOptions.FieldDefinitions() && i == 18 && columns.Count > 5)
                        {
                            columns.Insert(5, column);
                        }
                        else if (definitions == mainForm.gclass27_0.gclass38_0 && i == 50)
                        {
                            // Position 50 of gclass38_0 is placed just before the first column
                            // whose name matches the short name of subcatchment field 35
                            // (case-insensitive, trimmed). When no column matches, it goes to the
                            // end.
                            string targetName = FieldCatalog.GetSubcatchmentFields()[35].ShortName;
                            int j;
                            for (j = 0; j < columns.Count; j++)
                            {
                                if (AppHelpers.EqualsIgnoreCaseTrimmed(columns[j].name, targetName))
                                {
                                    break;
                                }
                            }
                            if (j < columns.Count)
                            {
                                columns.Insert(j, column);
                            }
                            else
                            {
                                columns.Add(column);
                            }
                        }
                        else if (definitions == ModelConstants.TankColumnList() && i == 19)
                        {
                            columns.Insert(12, column);
                        }
                        else
                        {
                            columns.Add(column);
                        }
                        // Right after position 24 of gclass38_0, the infiltration model field is
                        // added as its own column, if the layer still has that field. Its caption
                        // has no unit, it uses the type of definition 24, and it is not marked
                        // required.
                        if (definitions == mainForm.gclass27_0.gclass38_0 && i == 24 && remainingFields.ContainsKey(FieldCatalog.InfiltrationModelField.ShortName))
                        {
                            remainingFields.Remove(FieldCatalog.InfiltrationModelField.ShortName);
                            column = new ColumnInfo2(FieldCatalog.InfiltrationModelField.ShortName, FieldCatalog.InfiltrationModelField.CaptionText, definition.LayerFieldType, 3);
                            columns.Add(column);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The exception is only written to the console; the caller receives whatever columns
            // were added before it.
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Builds columns for a layer of a given layer type. When IsEpanetEngine() is true, it uses
    /// that engine's project unit system, ignores applyLayerFields and returns at the end of its
    /// own branch. Otherwise it needs GetProject() to be non-null. The type's own definition set is
    /// appended first and then the shared sets. When the type has no definition set, only the
    /// unmatched-field and label steps run.
    /// </summary>
    private void LoadColumns(TGIS_LayerVector layer, int layerType, ref List<ColumnInfo2> columns, bool applyLayerFields, bool excludeMapFields)
    {
        if (layer == null)
        {
            return;
        }
        if (columns == null)
        {
            columns = new List<ColumnInfo2>();
        }
        Dictionary<string, ColumnInfo2> fields = GISTable.GetLayerFieldMap(layer);
        if (mainForm.IsEpanetEngine())
        {
            // The unit system here comes from GetEpanetProject() rather than GetProject().
            int unitSystem = (int)mainForm.GetEpanetProject().UnitSystem;
            FieldCatalog.FieldDefinition[] definitions = ProjectLayerSync.GetFieldDefinitions(layerType);
            if (definitions != null)
            {
                AppendColumns(definitions, unitSystem, fields, columns, null, false);
            }
            // Scenario fields are appended for every layer type in this branch; AppendColumns
            // skips any scenario definition whose caption is empty.
            AppendColumns(ScenarioChart.ScenarioFields, unitSystem, fields, columns, null, true);
            AppendColumns(PcswmmResultUpdater.GetNodeColumns(), unitSystem, fields, columns, null, true);
            if (excludeMapFields)
            {
                RemoveExcludedFields(fields, layer);
            }
            else
            {
                AddUnmatchedFields(layer, fields, columns);
            }
            VectorLayerExtensions.AppendFieldLabels(layer, columns, fields);
            return;
        }
        if (mainForm.GetProject() != null)
        {
            if (applyLayerFields)
            {
                FieldCatalog.SetColumnCaptions(layerType, fields);
            }
            int unitSystem = (int)mainForm.GetProject().UnitSystem;
            FieldCatalog.FieldDefinition[] definitions = ProjectLayerSync.GetFieldDefinitions(layerType);
            if (definitions != null)
            {
                AppendColumns(definitions, unitSystem, fields, columns, null, false);
                AppendColumns(FieldCatalog.GetNodeInflowFields(), unitSystem, fields, columns, null, false);
                AppendColumns(mainForm.gclass27_0.gclass38_2, unitSystem, fields, columns, null, false);
                // Seepage loss columns are added only when the type's set is the same array that
                // GetStorageUnitFields returns.
                if (definitions == FieldCatalog.GetStorageUnitFields())
                {
                    AppendColumns(FieldCatalog.GetSeepageLossFields(), unitSystem, fields, columns, null, false);
                }
                if (mainForm.ModelBridge.ExportOptions.UpdateColumns(null, AppConstants.SaveMenuLabel))
                {
                    AppendColumns(EventAnalysis2.GetColumnDefinitions(), unitSystem, fields, columns, null, false);
                }
                // Hydraulic fields are marked required; AppendColumns gives position 16 its own
                // caption and unit handling.
                AppendColumns(HydraulicFields.GetDefinitions(), unitSystem, fields, columns, null, true);
                // Some sets depend on the layer's name, compared case-insensitively after trimming
                // against entries of AppConstants.ObjectTypeNames.
                if (AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, AppConstants.ObjectTypeNames[4]))
                {
                    AppendColumns(StorageReportFormat.GetFieldDefinitions(), unitSystem, fields, columns, StorageReportFormat.GetUnitLabels(), true);
                }
                if (AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, AppConstants.ObjectTypeNames[2]))
                {
                    AppendColumns(SwmmReportImporter.GetRunoffColumns(), unitSystem, fields, columns, SwmmReportImporter.GetRunoffUnits(), true);
                    if (mainForm.GetProject().Lists[26].Count > 0)
                    {
                        AppendColumns(mainForm.gclass27_0.gclass38_1, unitSystem, fields, columns, mainForm.gclass27_0.PollutantLoadUnits, true);
                    }
                }
                // The area fields for the layer type come last among the definition sets, so any
                // field already claimed by an earlier set gets no second column.
                AppendColumns(LayerAreaCalculator.GetFieldDefinitions(layerType), unitSystem, fields, columns, null, true);
            }
            if (excludeMapFields)
            {
                RemoveExcludedFields(fields, layer);
            }
            else
            {
                AddUnmatchedFields(layer, fields, columns);
            }
            VectorLayerExtensions.AppendFieldLabels(layer, columns, fields);
        }
    }

    /// <summary>
    /// Turns each pair from MapPanel.method_210 whose key is still in the map into a required Float
    /// column, with the pair's value as its caption, in the order the pairs are enumerated, and
    /// removes that key from the map. Pairs whose key was already removed are ignored.
    /// </summary>
    private void AddUnmatchedFields(TGIS_LayerVector layer, Dictionary<string, ColumnInfo2> remainingFields, List<ColumnInfo2> columns)
    {
        foreach (KeyValuePair<string, string> keyValuePair in mainForm.MapPanel.method_210(layer))
        {
            if (remainingFields.ContainsKey(keyValuePair.Key))
            {
                remainingFields.Remove(keyValuePair.Key);
                ColumnInfo2 column = new ColumnInfo2(keyValuePair.Key, keyValuePair.Value, TGIS_FieldType.Float, 3);
                column.isRequired = true;
                columns.Add(column);
            }
        }
    }

    /// <summary>
    /// Removes the keys that method_210 lists from the map without creating any columns, so neither
    /// columns nor labels are produced for them.
    /// </summary>
    private void RemoveExcludedFields(Dictionary<string, ColumnInfo2> remainingFields, TGIS_LayerVector layer)
    {
        foreach (string key in mainForm.MapPanel.method_210(layer).Keys)
        {
            if (remainingFields.ContainsKey(key))
            {
                remainingFields.Remove(key);
            }
        }
    }

    /// <summary>
    /// Follows the same pattern as LoadColumns with a different choice of sets. When
    /// IsEpanetEngine() is true, it adds CoordinateWriter attribute definitions for layer type 3
    /// and the link result columns for the type. Otherwise it adds report columns chosen by layer
    /// type, inlet, flow and spread sets for the layer named ObjectTypeNames[5], and pump columns
    /// for ObjectTypeNames[6]. It also adds the pollutant set without the list-count check that
    /// BuildColumnList applies.
    /// </summary>
    private void LoadColumnsForType(TGIS_LayerVector layer, int layerType, ref List<ColumnInfo2> columns, bool applyLayerFields, bool excludeMapFields)
    {
        if (layer == null)
        {
            return;
        }
        if (columns == null)
        {
            columns = new List<ColumnInfo2>();
        }
        Dictionary<string, ColumnInfo2> fields = GISTable.GetLayerFieldMap(layer);
        if (mainForm.IsEpanetEngine())
        {
            int unitSystem = (int)mainForm.GetEpanetProject().UnitSystem;
            FieldCatalog.FieldDefinition[] definitions = ProjectLayerSync.GetFieldDefinitions(layerType);
            if (definitions != null)
            {
                AppendColumns(definitions, unitSystem, fields, columns, null, false);
            }
            AppendColumns(ScenarioChart.ScenarioFields, unitSystem, fields, columns, null, true);
            if (layerType == 3)
            {
                AppendColumns(CoordinateWriter.GetAttributeDefinitions(), unitSystem, fields, columns, null, true);
            }
            AppendColumns(PcswmmResultUpdater.UpdateLinkResults(layerType), unitSystem, fields, columns, null, true);
            if (excludeMapFields)
            {
                RemoveExcludedFields(fields, layer);
            }
            else
            {
                AddUnmatchedFields(layer, fields, columns);
            }
            VectorLayerExtensions.AppendFieldLabels(layer, columns, fields);
            return;
        }
        if (mainForm.GetProject() != null)
        {
            if (applyLayerFields)
            {
                FieldCatalog.SetColumnCaptions(layerType, fields);
            }
            int unitSystem = (int)mainForm.GetProject().UnitSystem;
            FieldCatalog.FieldDefinition[] definitions = ProjectLayerSync.GetFieldDefinitions(layerType);
            if (definitions != null)
            {
                AppendColumns(definitions, unitSystem, fields, columns, null, false);
                if (mainForm.ModelBridge.ExportOptions.UpdateColumns(null, AppConstants.PrintMenuTitle))
                {
                    AppendColumns(EventAnalysis2.GetColumnDefinitions(), unitSystem, fields, columns, null, false);
                }
                AppendColumns(SwmmReportImporter.GetColumnsForSection(layerType), unitSystem, fields, columns, SwmmReportImporter.GetUnitsForSection(layerType), true);
                if (AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, AppConstants.ObjectTypeNames[5]))
                {
                    AppendColumns(FormInletUsage.GetInletProperties(), unitSystem, fields, columns, null, false);
                    AppendColumns(SwmmReportImporter.GetLinkFlowColumns(), unitSystem, fields, columns, SwmmReportImporter.SurchargeUnits, true);
                    // The values from GetDefaultValues are used here as the unit label table, read
                    // at [position, unitSystem].
                    AppendColumns(FlowRegimeFields.GetDefinitions(), unitSystem, fields, columns, FlowRegimeFields.GetDefaultValues(), true);
                    AppendColumns(SpreadFields.GetDefinitions(), unitSystem, fields, columns, null, true);
                }
                if (AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, AppConstants.ObjectTypeNames[6]))
                {
                    AppendColumns(SwmmReportImporter.GetPumpColumns(), unitSystem, fields, columns, SwmmReportImporter.GetPumpUnits(), true);
                }
                AppendColumns(mainForm.gclass27_0.gclass38_1, unitSystem, fields, columns, mainForm.gclass27_0.PollutantLoadUnits, true);
                AppendColumns(LayerAreaCalculator.GetFieldDefinitions(layerType), unitSystem, fields, columns, null, true);
            }
            if (excludeMapFields)
            {
                RemoveExcludedFields(fields, layer);
            }
            else
            {
                AddUnmatchedFields(layer, fields, columns);
            }
            VectorLayerExtensions.AppendFieldLabels(layer, columns, fields);
        }
    }

    /// <summary>
    /// Toggles the selected-only view. Turning it on clears the profile-only view, so at most one
    /// of the two header filters is active. The current layer is then reloaded.
    /// </summary>
    private void commandPanelRight_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        this.commandPanelRight.Checked = !this.commandPanelRight.Checked;
        this.pnlMain.GetHeader().ShowSelectedOnly = this.commandPanelRight.Checked;
        if (this.commandPanelRight.Checked)
        {
            this.commandPanelDouble.Checked = false;
            this.pnlMain.GetHeader().ShowProfileOnly = false;
        }
        RefreshLayerAsync(this.mainForm.GetCurrentLayer());
    }

    /// <summary>
    /// Works like commandPanelRight_Click but for the profile-only view. Turning it off also clears
    /// the saved sort text through ClearPendingValue before the reload.
    /// </summary>
    private void commandPanelDouble_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        this.commandPanelDouble.Checked = !this.commandPanelDouble.Checked;
        this.pnlMain.GetHeader().ShowProfileOnly = this.commandPanelDouble.Checked;
        if (this.commandPanelDouble.Checked)
        {
            this.commandPanelRight.Checked = false;
            this.pnlMain.GetHeader().ShowSelectedOnly = false;
        }
        else
        {
            ClearPendingValue();
        }
        RefreshLayerAsync(this.mainForm.GetCurrentLayer());
    }

    private void ClearPendingValue()
    {
        // A null view state is skipped; otherwise its sort text becomes empty.
        FavoriteTable viewState = GetOrCreateViewState();
        if (viewState != null)
        {
            viewState.SortText = string.Empty;
        }
    }

    private void centerSelectionCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        // The new checked state is written to the registry under "General" with the
        // CenterSelectionLabel name.
        this.centerSelectionCommand.Checked = !this.centerSelectionCommand.Checked;
        AppHelpers.WriteRegistryObject(null, "General", CenterSelectionLabel, this.centerSelectionCommand.Checked);
    }

    private void menuCommand_Popup(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        // These commands are re-enabled each time the menu opens. Adding a record needs
        // TryGetSingleRow to succeed and no layer to be bound; export needs at least one grid row.
        bool hasLayer = this.tgis_Layer_0 != null;
        this.commandPanelRight.Enabled = hasLayer;
        this.commandPanelDouble.Enabled = hasLayer;
        int row;
        this.addRecordCommand.Enabled = (this.TryGetSingleRow(out row) && this.tgis_Layer_0 == null);
        this.commandExport.Enabled = (this.grid.Rows.Count > 0);
    }

    /// <summary>
    /// Assigns a saved column layout to the current layer's page, then rebuilds the table. Layers
    /// whose names the main form does not know are ignored. When the layout passed in is the
    /// current view model, null is passed to AssignPage instead.
    /// </summary>
    internal void StoreColumnLayout(FavoritePage layout)
    {
        if (this.tgis_Layer_0 != null)
        {
            if (!this.mainForm.IsKnownLayerName(this.tgis_Layer_0.Name))
            {
                return;
            }
            if (layout == this.GetViewModel())
            {
                layout = null;
            }
            int layerIndex = this.mainForm.GetLayerNameIndex(this.tgis_Layer_0.Name);
            this.mainForm.ModelBridge.AssignPage(layerIndex, this.grid, layout);
            this.RefreshLayerTable();
            this.mainForm.gclass1_0.method_115();
        }
    }

    /// <summary>
    /// Colours the selected cells with a palette index and records the levels through class344_0.
    /// Layer tables record by layer index. Other project tables record by table id: table 27 is
    /// keyed by the selected tab's text (null for the tab tagged 0), and the LID and extra tabs map
    /// to tables 34 and 37. A map-layer category with no layer bound returns without colouring.
    /// </summary>
    private void ApplyCellColor(object sender, CellColorEventArgs e)
    {
        try
        {
            if (!this.IsSingleMode())
            {
                return;
            }
            if (!this.TryCommitGridEdit())
            {
                return;
            }
            List<int> rows = this.GetSelectedRowIndexes();
            List<int> columns = this.GetSelectedColumnIndexes();
            if (columns.Count > 0 && rows.Count > 0)
            {
                this.mainForm.class344_0.BeforeColoring();
                int colorIndex = e.ColorIndex;
                bool isLayer = false;
                if (this.tgis_Layer_0 != null)
                {
                    if (!this.mainForm.IsKnownLayerName(this.tgis_Layer_0.Name))
                    {
                        return;
                    }
                    int layerIndex = this.mainForm.GetLayerNameIndex(this.tgis_Layer_0.Name);
                    this.mainForm.class344_0.SetLayerLevels(layerIndex, this.grid, rows, columns, colorIndex);
                    isLayer = true;
                }
                else if (this.mainForm.GetProject() != null && !this.mainForm.GetProject().IsMapLayerCategory(this.currentTableId))
                {
                    if (this.currentTableId == 27)
                    {
                        if ((int)this.control4_0.SelectedTab.Tag == 0)
                        {
                            this.mainForm.class344_0.SetLandUseLevels(this.grid, rows, columns, null, colorIndex);
                        }
                        else
                        {
                            this.mainForm.class344_0.SetLandUseLevels(this.grid, rows, columns, this.control4_0.SelectedTab.Text, colorIndex);
                        }
                    }
                    else if (this.IsLidTabSelected())
                    {
                        this.mainForm.class344_0.SetTableLevels(34, this.grid, rows, columns, colorIndex);
                    }
                    else if (this.IsExtraTabSelected())
                    {
                        this.mainForm.class344_0.SetTableLevels(37, this.grid, rows, columns, colorIndex);
                    }
                    else
                    {
                        this.mainForm.class344_0.SetTableLevels(this.currentTableId, this.grid, rows, columns, colorIndex);
                    }
                }
                else
                {
                    return;
                }
                // One cloned style is shared by every coloured cell. Its Tag keeps the palette
                // index, and layer tables are also right-aligned.
                DataGridViewCellStyle cellStyle = this.grid.DefaultCellStyle.Clone();
                cellStyle.BackColor = this.cellColorPalette.GetValueColor(colorIndex);
                cellStyle.Tag = colorIndex;
                if (isLayer)
                {
                    cellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                }
                for (int j = 0; j < columns.Count; j++)
                {
                    for (int k = 0; k < rows.Count; k++)
                    {
                        // Rows and columns are collected separately, so only cells in their cross
                        // product that are actually selected are styled, and a non-rectangular
                        // selection leaves the other cells alone. Index 0 sets Style to null,
                        // which returns the cell to the grid's default style.
                        if (this.grid.Rows[rows[k]].Cells[columns[j]].Selected)
                        {
                            if (colorIndex == 0)
                            {
                                this.grid.Rows[rows[k]].Cells[columns[j]].Style = null;
                            }
                            else
                            {
                                this.grid.Rows[rows[k]].Cells[columns[j]].Style = cellStyle;
                            }
                        }
                    }
                }
                this.mainForm.class344_0.AfterColoring(this.grid);
                this.mainForm.gclass1_0.method_115();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Pastes clipboard text into the single selected column. The checks run in order, and each
    /// failure shows a message and returns. The wait cursor set below is reset in the finally block
    /// on every path, including these early returns.
    /// </summary>
    public void PasteFromClipboard()
    {
        try
        {
            // When either method_0 or method_1 of the run manager reports true, pasting is blocked
            // and its help is shown instead.
            if (this.mainForm.GetRealtimeRunManager().method_0() || this.mainForm.GetRealtimeRunManager().method_1())
            {
                this.mainForm.GetRealtimeRunManager().ShowHelp();
                return;
            }
            AppHelpers.ShowWaitCursor();
            string message;
            DataGridViewSelectedCellCollection selectedCells = this.grid.SelectedCells;
            if (selectedCells.Count == 0)
            {
                message = Localizer2.GetLocalizedString("3987");
                FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                return;
            }
            // Only one column may be selected. Values are matched to the selected cells in that
            // column by row order, from top to bottom.
            List<int> selectedColumns = this.GetSelectedColumnIndexes();
            if (selectedColumns.Count != 1)
            {
                message = Localizer2.GetLocalizedString("7916");
                FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                return;
            }
            if (!AppHelpers.ClipboardHasText())
            {
                message = Localizer2.GetLocalizedString("3799");
                FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                return;
            }
            string clipboardText = Clipboard.GetText();
            // The text is trimmed first, so leading and trailing tabs or line breaks are not
            // treated as separators.
            clipboardText = clipboardText?.Trim();
            if (clipboardText == null || clipboardText.Length == 0)
            {
                message = Localizer2.GetLocalizedString("3799");
                FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                return;
            }
            int column = selectedColumns[0];
            if (this.grid.Columns[column].ReadOnly)
            {
                message = string.Format(Localizer2.GetLocalizedString("7917"), this.grid.Columns[column].HeaderText);
                FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                return;
            }
            // For a table with no layer, the button column headed GetDefaultName() cannot receive
            // pasted values.
            if (this.tgis_Layer_0 == null && this.grid.Columns[column] is DataGridViewButtonColumn && this.grid.Columns[column].HeaderText == GetDefaultName())
            {
                message = Localizer2.GetLocalizedString("7918");
                FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                return;
            }
            if (this.grid.Columns[column].HeaderText == GetTableName() && selectedCells.Count > 1)
            {
                if (this.mainForm.IsSwmmEngine() || this.mainForm.IsEpanetEngine())
                {
                    message = Localizer2.GetLocalizedString("7919");
                    FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                    return;
                }
            }
            // With more than one cell selected, for a layer that IsLayerTypeExtended reports, the
            // two columns headed with the captions of conduit fields 1 and 2 are refused. The
            // columns are matched by header text.
            if (selectedCells.Count > 1 && this.tgis_Layer_0 != null && (this.mainForm.IsSwmmEngine() || this.mainForm.IsEpanetEngine()))
            {
                int layerIndex = this.mainForm.GetLayerNameIndex(this.tgis_Layer_0.Name);
                if (this.mainForm.IsLayerTypeExtended(layerIndex))
                {
                    string caption = FieldCatalog.ConduitFields()[1].CaptionText;
                    if (this.grid.Columns[column].HeaderText == caption)
                    {
                        message = Localizer2.GetLocalizedString("7920");
                        FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                        return;
                    }
                    caption = FieldCatalog.ConduitFields()[2].CaptionText;
                    if (this.grid.Columns[column].HeaderText == caption)
                    {
                        message = Localizer2.GetLocalizedString("7921");
                        FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                        return;
                    }
                }
            }
            // With no line break and no tab, the value is applied to every selected cell. Lines end
            // in "\r\n" or, as the table's copy gives them under Mono, in "\n".
            int lineBreak = clipboardText.IndexOf('\n');
            int tab = clipboardText.IndexOf('\t');
            if (lineBreak < 0 && tab < 0)
            {
                this.PasteSingleValue(clipboardText, column);
                return;
            }
            string[] separator = new string[]
            {
                "\r\n",
                "\n"
            };
            string[] values = null;
            // A tab means the text has either a header in front of the values or several columns.
            // When the text before the first tab equals a grid column header, the header is
            // dropped: "Depth\t1.2\r\n3.4" becomes "\t1.2\r\n3.4", which splits into "\t1.2" and
            // "3.4", and trimming gives 1.2 and 3.4. tab is then set to 0 so that the multi-column
            // check below passes.
            if (tab > 0)
            {
                string header = clipboardText.Substring(0, tab);
                header = header.Trim();
                int i;
                for (i = 0; i < this.grid.Columns.Count; i++)
                {
                    if (this.grid.Columns[i].HeaderText == header)
                    {
                        break;
                    }
                }
                if (i < this.grid.Columns.Count)
                {
                    clipboardText = clipboardText.Substring(tab);
                    values = clipboardText.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                    for (int j = 0; j < values.Length; j++)
                    {
                        values[j] = values[j].Trim();
                    }
                    tab = 0;
                }
            }
            // A tab whose leading text matched no header is treated as multi-column data and
            // refused.
            if (tab > 0)
            {
                message = Localizer2.GetLocalizedString("7923");
                FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                return;
            }
            if (values == null)
            {
                // RemoveEmptyEntries drops blank lines, so they are not counted as values.
                values = clipboardText.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            }
            // With commandRefresh checked, one extra line is treated as a header and dropped:
            // three selected cells with lines Depth, 1, 2, 3 leave 1, 2, 3. After that, the line
            // count must equal the selected cell count exactly.
            int count = selectedCells.Count;
            if (values.Length == count + 1 && this.commandRefresh.Checked)
            {
                string[] withoutHeader = new string[count];
                Array.Copy(values, 1, withoutHeader, 0, count);
                values = withoutHeader;
            }
            if (values.Length != count)
            {
                message = Localizer2.GetLocalizedString("7924") + "\r\n\r\n" + string.Format(Localizer2.GetLocalizedString("7925"), count, values.Length);
                FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                return;
            }
            // Model tables without a layer (the rain gages among them, as in ApplyCellEdit) write
            // through the grid; everything else writes to the shapes.
            if ((this.mainForm.IsEpanetEngine() && this.tgis_Layer_0 == null) || (this.mainForm.GetProject() != null && (this.currentTableId == 2 || !this.mainForm.GetProject().IsMapLayerCategory(this.currentTableId)) && this.tgis_Layer_0 == null))
            {
                this.WriteGridValues(values, column);
            }
            else
            {
                this.WriteShapeValues(values, column);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// Writes the values to the shapes behind the selected cells of columnIndex, walking rows from
    /// top to bottom and taking the next value at each selected cell. The viewer is locked and the
    /// column's field is cached during the loop. Both are released in finally, together with the
    /// message flush. An error is appended to the buffered messages instead of being thrown.
    /// </summary>
    private void WriteShapeValues(string[] values, int columnIndex)
    {
        TGIS_LayerVector layer = this.tgis_Layer_0 as TGIS_LayerVector;
        if (layer != null)
        {
            ViewerLock viewerLock = new ViewerLock(this.mainForm.tgis_ViewerWnd_0);
            try
            {
                FormMain.ResetMessageBuffer();
                string name = this.grid.Columns[columnIndex].Name;
                LayerFieldCache.CacheFields(layer, name);
                this.columnSelectionActive = true;
                ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("7922"), this.grid.Rows.Count, false);
                int valueIndex = 0;
                for (int i = 0; i < this.grid.Rows.Count; i++)
                {
                    progress.Increment(0);
                    DataGridViewCell cell = this.grid.Rows[i].Cells[columnIndex];
                    if (cell.Selected)
                    {
                        string text = values[valueIndex++];
                        // A row whose GIS_UID is not a long still uses up its value, so the later
                        // rows stay paired with the right pasted lines.
                        object uidValue = this.grid.Rows[i].Cells["GIS_UID"].Value;
                        if (uidValue is long)
                        {
                            long uid = (long)uidValue;
                            TGIS_Shape shape = layer.GetShape(uid);
                            // text is passed by ref, so the cell receives whatever text holds
                            // after UpdateShapeField returns.
                            if (this.mainForm.UpdateShapeField(shape, name, ref text, true, false, false))
                            {
                                object previousValue = cell.Value;
                                // hasCellError is cleared before the assignment and read right
                                // after it, so only an error raised during this assignment puts
                                // the old value back and buffers the cell's error text.
                                this.hasCellError = false;
                                cell.Value = text;
                                if (this.hasCellError)
                                {
                                    FormMain.AppendMessage(cell.ErrorText);
                                    cell.Value = previousValue;
                                }
                                cell.ErrorText = null;
                            }
                        }
                    }
                }
                progress.Finish();
                this.mainForm.RefreshAttributesAsync();
                this.mainForm.RefreshStatusSafe(this.isEditing);
            }
            catch (Exception ex)
            {
                FormMain.AppendMessage(ex.ToString());
            }
            finally
            {
                LayerFieldCache.ClearCache();
                viewerLock.ReleaseLock();
                this.columnSelectionActive = false;
                FormMain.FlushMessages("");
            }
        }
    }

    /// <summary>
    /// Writes pasted values through the grid and the table's own checks. When no layer is bound and
    /// a column headed GetTableName() exists, each row's object is made active by its name before
    /// its cell changes. Errors from validation, from the cell's own check and from any exception
    /// are collected and written to the log once, in finally.
    /// </summary>
    private void WriteGridValues(string[] values, int columnIndex)
    {
        bool resolveObject = this.tgis_Layer_0 == null && this.grid.Columns[GetTableName()] != null;
        StringBuilder errors = new StringBuilder();
        try
        {
            this.columnSelectionActive = true;
            ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("7922"), this.grid.Rows.Count, false);
            int valueIndex = 0;
            for (int i = 0; i < this.grid.Rows.Count; i++)
            {
                progress.Increment(0);
                if (this.grid.Rows[i].Cells[columnIndex].Selected)
                {
                    object previousValue = this.grid.Rows[i].Cells[columnIndex].Value;
                    // The value is used up before validation, so a refused value does not shift
                    // later values onto the wrong rows.
                    string text = values[valueIndex];
                    valueIndex++;
                    string objectName = resolveObject ? this.grid.Rows[i].Cells[GetTableName()].Value.ToString() : null;
                    // A value the table's check refuses is listed with the other errors.
                    if (!this.ValidateCellValue(objectName, columnIndex, ref text, false, errors))
                    {
                        continue;
                    }
                    if (resolveObject)
                    {
                        this.ResolveActiveObject(objectName);
                    }
                    this.hasCellError = false;
                    this.grid.Rows[i].Cells[columnIndex].Value = text;
                    // A cell error puts the old value back and keeps its message, and
                    // ApplyCellEdit is not called for that row.
                    if (this.hasCellError)
                    {
                        errors.AppendLine(this.grid.Rows[i].Cells[columnIndex].ErrorText);
                        this.grid.Rows[i].Cells[columnIndex].Value = previousValue;
                        this.grid.Rows[i].Cells[columnIndex].ErrorText = null;
                    }
                    else if (this.ApplyCellEdit(i, columnIndex, ref text, false))
                    {
                        this.grid.Rows[i].Cells[columnIndex].ErrorText = null;
                    }
                }
            }
            progress.Finish();
            if (this.tgis_Layer_0 != null)
            {
                this.mainForm.RefreshAttributesAsync();
            }
            // true is passed when objects were resolved by name or when an edit is in progress.
            this.mainForm.RefreshStatusSafe(resolveObject || this.isEditing);
        }
        catch (Exception ex)
        {
            errors.AppendLine(ex.ToString());
        }
        finally
        {
            this.columnSelectionActive = false;
            if (errors.Length > 0)
            {
                this.mainForm.WriteLogMessage(errors.ToString(), AppConstants.ApplicationTitle);
                errors.Length = 0;
            }
        }
    }

    /// <summary>
    /// Applies one value to all selected cells. The first validation error restores that cell and
    /// stops the loop early; the progress finish and the refresh still run.
    /// </summary>
    private void PasteSingleValue(string value, int columnIndex)
    {
        // resolveObject follows the same rule as in WriteGridValues; there, the object name is
        // read only for selected rows.
        bool resolveObject = this.tgis_Layer_0 == null && this.grid.Columns[GetTableName()] != null;
        ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("7922"), this.grid.Rows.Count, false);
        for (int i = 0; i < this.grid.Rows.Count; i++)
        {
            progress.Increment(0);
            if (this.grid.Rows[i].Cells[columnIndex].Selected)
            {
                if (resolveObject)
                {
                    string objectName = this.grid.Rows[i].Cells[GetTableName()].Value.ToString();
                    this.ResolveActiveObject(objectName);
                }
                this.hasCellError = false;
                object previousValue = this.grid.Rows[i].Cells[columnIndex].Value;
                this.grid.Rows[i].Cells[columnIndex].Value = value;
                if (!this.hasCellError)
                {
                    // value is passed by ref, so any change ApplyCellEdit makes to it is what the
                    // following rows receive. A false result puts this cell's old value back and
                    // moves on to the next row.
                    if (!this.ApplyCellEdit(i, columnIndex, ref value, false))
                    {
                        this.grid.Rows[i].Cells[columnIndex].Value = previousValue;
                        continue;
                    }
                    this.grid.Rows[i].Cells[columnIndex].ErrorText = null;
                    continue;
                }
                this.grid.Rows[i].Cells[columnIndex].Value = previousValue;
                this.grid.Rows[i].Cells[columnIndex].ErrorText = null;
                break;
            }
        }
        progress.Finish();
        if (this.tgis_Layer_0 != null)
        {
            this.mainForm.RefreshAttributesAsync();
        }
        this.mainForm.RefreshStatusSafe(resolveObject || this.isEditing);
    }

    /// <summary>
    /// Programmatic mode stops header clicks from sorting a column; the row order changes only when
    /// code calls the grid's sort.
    /// </summary>
    private void DisableColumnSorting()
    {
        for (int i = 0; i < this.grid.Columns.Count; i++)
        {
            this.grid.Columns[i].SortMode = DataGridViewColumnSortMode.Programmatic;
        }
    }
}
