/*
 * Builds the catalogs of result fields that map layers can show, and sets layer styles up to show
 * a chosen field with a value range. RebuildParameterLists fills SubcatchmentItems, NodeItems,
 * LinkItems and CellItems for SWMM, and RebuildFallbackLists fills the node and link catalogs for
 * EPANET. ApplyLayerChanges takes each style's LowLabel and matches it against a catalog by
 * display name. It then makes sure the GIS layers carry a matching float column and loads the
 * series from the output file to set the style's range. ShowAnimatePopup is the entry from the
 * animate command and calls ApplyLayerChanges when the user applies. EnsureCellField writes the
 * shared field functionCount and ResolveSeriesName reads it, so the cell field must be assigned
 * before the cell range is loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.LyrProp;
using TatukGIS.NDK;

public partial class MapControl : UserControl, ITabHost, IListHost, IFavoriteStore, IMessageFilter, IGraphicsPainter, INamedLayer
{
    /// <summary>
    /// Sizes and fills the four catalogs for SWMM projects. With P pollutants, subcatchments get
    /// the version-dependent base set, plus P entries, plus one custom slot. Nodes and links get
    /// their base set plus P plus one, and one more when the output file has water age. Cells get
    /// three base fields, then P concentration entries and P mass entries. Example: 2 pollutants
    /// give 7 cell entries, laid out as base 0–2, concentration 3–4 and mass 5–6.
    /// </summary>
    internal void RebuildParameterLists()
    {
        int rank3modProps = 0;

        // EPANET projects get no subcatchment or cell catalog; their node and link lists come from
        // fixed model constants instead.
        if (mainForm.IsEpanetEngine())
        {
            RebuildFallbackLists();

            return;
        }

        FieldCatalog.FieldDefinition[] array;

        double num;

        // Without a project file, the version test below is made as for SWMM 5.2.4.
        if (mainForm.CurrentProjectFile != null)
        {
            num = SwmmVersions.GetVersionNumber(mainForm.CurrentProjectFile.swmmVersion);
        }
        else
        {
            num = SwmmVersions.GetVersionNumber(SwmmVersions.SwmmVersion.SWMM5_2_4);
        }

        // The same version test picks both the subcatchment base set here and the meaning of link
        // entry 3 further down, so the two stay in step.
        if (num >= 51006.0)
        {
            array = EvapSeriesDefs();
        }
        else
        {
            array = GroundwaterSeriesDefs();
        }

        bool flag = HasWaterAgeData();

        if (mainForm.GetProject() != null)
        {
            // Pollutant count P; it stays 0 when no project is loaded, which leaves only the base
            // fields and the custom slots.
            rank3modProps = mainForm.GetProject().Lists[26].Count;
        }

        int rank0mod = array.Length + rank3modProps + 1;

        SubcatchmentItems = new FieldCatalog.FieldDefinition[rank0mod];

        rank0mod = DepthSeriesDefs().Length + rank3modProps + 1;

        if (flag)
        {
            rank0mod++;
        }

        NodeItems = new FieldCatalog.FieldDefinition[rank0mod];

        rank0mod = VelocitySeriesDefs().Length + rank3modProps + 1;

        if (flag)
        {
            rank0mod++;
        }

        LinkItems = new FieldCatalog.FieldDefinition[rank0mod];

        // Cells get no custom slot and no water age item; each pollutant takes two cell entries,
        // one for concentration and one for mass.
        rank0mod = 3 + rank3modProps * 2;

        CellItems = new FieldCatalog.FieldDefinition[rank0mod];

        // The three cell base fields come from the mesh node field set; EnsureCellField and
        // ResolveSeriesName treat indices 0–2 as these base fields.
        CellItems[0] = MeshBuilder.NodeFields()[6];

        CellItems[1] = MeshBuilder.NodeFields()[7];

        CellItems[2] = MeshBuilder.NodeFields()[8];

        for (int i = 0; i < array.Length; i++)
        {
            SubcatchmentItems[i] = array[i];
        }

        for (int j = 0; j < DepthSeriesDefs().Length; j++)
        {
            NodeItems[j] = DepthSeriesDefs()[j];
        }

        for (int k = 0; k < VelocitySeriesDefs().Length; k++)
        {
            LinkItems[k] = VelocitySeriesDefs()[k];
        }

        // Link entry 3 is rewritten after copying: a volume field for versions past the threshold,
        // a Froude number field otherwise. LoadFunctionItems also writes this entry's units and
        // display name.
        if (num >= 51006.0)
        {
            LinkItems[3].DisplayName = Localizer2.GetLocalizedName("1828");

            LinkItems[3].FieldName = "TSVolume";

            LinkItems[3].SetUnitOptions(Localizer2.GetLocalizedString("1847"), Localizer2.GetLocalizedString("1848"))
                .SetDescription(Localizer2.GetLocalizedString("4850"));
        }
        else
        {
            LinkItems[3].DisplayName = Localizer2.GetLocalizedName("1452");

            LinkItems[3].FieldName = "TSFroudeNo";

            LinkItems[3].SetUnitsText(string.Empty).SetDescription(Localizer2.GetLocalizedString("1452"));
        }

        if (mainForm.GetProject() != null && mainForm.GetProject().Lists[26].Count > 0)
        {
            // Every pollutant keeps its own entry, even when two short keys coincide, so the entry
            // count always equals the pollutant count used to size the arrays.
            List<KeyValuePair<string, TPollutant>> dictionary = new List<KeyValuePair<string, TPollutant>>();

            foreach (KeyValuePair<string, TObject> item in mainForm.GetProject().Lists[26])
            {
                TPollutant tPollutant = (TPollutant)(object)item.Value;

                // Each pollutant key becomes a short field key under TimeSeriesPrefix, and that
                // key is the FieldName of every catalog entry for the pollutant.
                string key = ProjectLayerSync.BuildShortFieldKey(TimeSeriesPrefix, item.Key);

                dictionary.Add(new KeyValuePair<string, TPollutant>(key, tPollutant));
            }

            // The count is reused as a running pollutant index, so each pass fills the first free
            // slot after the base set of every catalog.
            rank3modProps = 0;

            string format = " ({0})";

            foreach (KeyValuePair<string, TPollutant> item2 in dictionary)
            {
                TPollutant value = item2.Value;

                // Units become text of the form " (units)" with a leading space, used as the
                // entry's units text.
                string text = value.GetDisplayUnits();

                text = string.Format(format, text);

                int num2 = array.Length + rank3modProps;

                SubcatchmentItems[num2] = new FieldCatalog.FieldDefinition(value.ID, item2.Key).SetDescription(string.Format(DepthUnitsLabel(), value.ID))
                    .SetUnitsText(text);

                // Only subcatchment entries get DefaultDirectoryLabel appended to the display
                // name, so a saved subcatchment label must carry that suffix to match in
                // FindMatchingItemName.
                SubcatchmentItems[num2].DisplayName += AppConstants.DefaultDirectoryLabel;

                num2 = DepthSeriesDefs().Length + rank3modProps;

                NodeItems[num2] = new FieldCatalog.FieldDefinition(value.ID, item2.Key).SetDescription(string.Format(HeadLabel(), value.ID))
                    .SetUnitsText(text);

                num2 = VelocitySeriesDefs().Length + rank3modProps;

                LinkItems[num2] = new FieldCatalog.FieldDefinition(value.ID, item2.Key).SetDescription(string.Format(CapacityLabel(), value.ID))
                    .SetUnitsText(text);

                num2 = 3 + rank3modProps;

                CellItems[num2] = new FieldCatalog.FieldDefinition(value.ID, item2.Key).SetDescription(string.Format(HeadLabel(), value.ID))
                    .SetUnitsText(text);

                rank3modProps++;
            }

            // Mass entries follow all concentration entries, starting at 3 + P. They reuse the
            // pollutant's key, so a pollutant's concentration and mass cell entries share a
            // FieldName and differ only in display name and units.
            int rank2mod = 3 + rank3modProps;

            foreach (KeyValuePair<string, TPollutant> item3 in dictionary)
            {
                TPollutant value2 = item3.Value;

                string text2 = value2.GetUnitBase();

                text2 = string.Format(format, text2);

                CellItems[rank2mod++] = new FieldCatalog.FieldDefinition(MassPrefix + value2.ID, item3.Key)
                    .SetDescription(string.Format(VolumeLabel(), value2.ID))
                    .SetUnitsText(text2);
            }
        }

        if (flag)
        {
            // Slot Length - 2 is free only because the sizes above were raised by one when flag is
            // set; the custom items then take the last slot.
            NodeItems[NodeItems.Length - 2] = CreateWaterAgeItem(true);

            LinkItems[LinkItems.Length - 2] = CreateWaterAgeItem(false);
        }

        // Custom items always take the last slot of the node, link and subcatchment catalogs.
        NodeItems[NodeItems.Length - 1] = customNodeItem;

        LinkItems[LinkItems.Length - 1] = customLinkItem;

        SubcatchmentItems[SubcatchmentItems.Length - 1] = customSubcatchmentItem;
    }

    /// <summary>
    /// Returns false when there is no context or no output file, so catalogs built before results
    /// exist have no water age entry.
    /// </summary>
    private bool HasWaterAgeData()
    {
        FileType fileType = mainForm.GetContext()?.GetOutputFile();

        if (fileType != null)
        {
            return fileType.HasWaterAge;
        }

        return false;
    }

    /// <summary>
    /// Node and link water age items share the field name TSWaterAge and the units text; only the
    /// description differs.
    /// </summary>
    private FieldCatalog.FieldDefinition CreateWaterAgeItem(bool forNodes)
    {
        FieldCatalog.FieldDefinition item = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9289"), "TSWaterAge");

        item.SetUnitsText(AppConstants.WordSpacing() + "(" + Localizer2.GetLocalizedString("8008")?.Trim() + ")");

        if (forNodes)
        {
            item.SetDescription(Localizer2.GetLocalizedString("9521"));
        }
        else
        {
            item.SetDescription(Localizer2.GetLocalizedString("9522"));
        }

        return item;
    }

    /// <summary>
    /// The node and link arrays are reused when their length already fits, and are reallocated
    /// otherwise. Clearing the subcatchment catalog makes TryAssignField reject any subcatchment
    /// choice under EPANET.
    /// </summary>
    private void RebuildFallbackLists()
    {
        SubcatchmentItems = null;

        int num = ModelConstants.TimeSeriesDemandList().Length + 1;

        if (NodeItems == null || NodeItems.Length != num)
        {
            NodeItems = new FieldCatalog.FieldDefinition[num];
        }

        num = ModelConstants.TimeSeriesColumnList().Length + 1;

        if (LinkItems == null || LinkItems.Length != num)
        {
            LinkItems = new FieldCatalog.FieldDefinition[num];
        }

        AppendItemToArray(NodeItems, ModelConstants.TimeSeriesDemandList(), customNodeItem);

        AppendItemToArray(LinkItems, ModelConstants.TimeSeriesColumnList(), customLinkItem);
    }

    /// <summary>
    /// Copies source to the front of target and puts lastItem at index source.Length, so target
    /// needs room for source.Length + 1 entries.
    /// </summary>
    private void AppendItemToArray(FieldCatalog.FieldDefinition[] target, FieldCatalog.FieldDefinition[] source, FieldCatalog.FieldDefinition lastItem)
    {
        int i;

        for (i = 0; i < source.Length; i++)
        {
            target[i] = source[i];
        }

        target[i] = lastItem;
    }

    /// <summary>
    /// Picks the alternate or the default label. items is compared by reference with the catalog
    /// fields, so a copied array never gets the alternate. Extended layer types use the alternate
    /// only for link kinds 2 and 5. Enabled layer types use it for node kinds 1, 3 and 4. Other
    /// layer types use it only for subcatchment kinds 1 and 3. EPANET always gets the default.
    /// </summary>
    public string GetLabelForItem(string defaultName, string alternateName, int kind, int layerType, FieldCatalog.FieldDefinition[] items)
    {
        if (mainForm.IsEpanetEngine())
        {
            return defaultName;
        }

        if (mainForm.IsLayerTypeExtended(layerType))
        {
            if (items != LinkItems || (kind != 2 && kind != 5))
            {
                return defaultName;
            }

            return alternateName;
        }

        if (mainForm.IsLayerTypeEnabled(layerType))
        {
            switch (kind)
            {
                case 1:
                case 3:
                case 4:
                    if (items == NodeItems)
                    {
                        return alternateName;
                    }

                    break;
            }
        }
        else if (items == SubcatchmentItems && (kind == 1 || kind == 3))
        {
            return alternateName;
        }

        return defaultName;
    }

    /// <summary>
    /// Re-applies all layer styles from their saved labels. Every style is disabled and its
    /// Expression and LowLabel cleared. A style comes back only when TryAssignField finds its field
    /// again and LoadTimeSeriesRange enables it. Failures gather in log and are written once in the
    /// finally block, also after an early return or an exception.
    /// </summary>
    public void ApplyLayerChanges()
    {
        bool hasSubcatchmentField = false;

        bool hasNodeField = false;

        bool needsRange = false;

        bool hasLinkField = false;

        bool hasCellField = false;

        bool showDirection = false;

        int objectCount = 0;

        StringBuilder log = new StringBuilder();

        TBaseProject tBaseProject = mainForm.GetActiveProject();

        try
        {
            if (mainForm.CurrentProjectFile == null || mainForm.ModelBridge.NodeStyle == null || tBaseProject == null)
            {
                return;
            }

            LayerStyle linkStyle = mainForm.ModelBridge.LinkStyle;

            LayerStyle nodeStyle = mainForm.ModelBridge.NodeStyle;

            LayerStyle subcatchmentStyle = mainForm.ModelBridge.SubcatchmentStyle;

            LayerStyle cellStyle = mainForm.ModelBridge.CellStyle;

            LayerStyle directionStyle = mainForm.ModelBridge.FloodStructureStyle;

            // The labels must be read before the reset below clears them; they are the display
            // names matched against the catalogs.
            string subcatchmentName = subcatchmentStyle.LowLabel;

            string nodeName = nodeStyle.LowLabel;

            string linkName = linkStyle.LowLabel;

            string cellName = cellStyle.LowLabel;

            linkStyle.IsEnabled = (nodeStyle.IsEnabled = (subcatchmentStyle.IsEnabled = (cellStyle.IsEnabled = false)));

            linkStyle.Expression = (nodeStyle.Expression = (subcatchmentStyle.Expression = (cellStyle.Expression = null)));

            linkStyle.LowLabel = (nodeStyle.LowLabel = (subcatchmentStyle.LowLabel = (cellStyle.LowLabel = null)));

            // Custom items take their names from locked functions before matching, so a saved
            // label equal to a locked function's type finds the custom slot at the end of the
            // catalog.
            UpdateFunctionItems(nodeStyle);

            UpdateFunctionItems(linkStyle);

            UpdateFunctionItems(subcatchmentStyle);

            if (!string.IsNullOrEmpty(subcatchmentName) || AppHelpers.EqualsIgnoreCaseTrimmed(subcatchmentName, Localizer2.GetLocalizedName("202")))
            {
                if (TryAssignField(subcatchmentName, SubcatchmentItems, subcatchmentStyle))
                {
                    hasSubcatchmentField = true;

                    objectCount += tBaseProject.Lists[3].Count;

                    needsRange = true;
                }
            }

            if (!string.IsNullOrEmpty(nodeName) || AppHelpers.EqualsIgnoreCaseTrimmed(nodeName, Localizer2.GetLocalizedName("202")))
            {
                if (TryAssignField(nodeName, NodeItems, nodeStyle))
                {
                    hasNodeField = true;

                    objectCount += tBaseProject.GetNodeCount();

                    needsRange = true;
                }
            }

            if (!string.IsNullOrEmpty(linkName) || AppHelpers.EqualsIgnoreCaseTrimmed(linkName, Localizer2.GetLocalizedName("202")))
            {
                if (TryAssignField(linkName, LinkItems, linkStyle))
                {
                    hasLinkField = true;

                    objectCount += tBaseProject.GetLinkCount();

                    needsRange = true;
                }
            }

            if (mainForm.IsSwmmEngine())
            {
                // Flood and FVA animation are switched off, with a message, when the transect
                // layers they draw on are missing.
                if (mainForm.ModelBridge.AnimateFlooding && !mainForm.GetTransectManager().HasValidLayers())
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2122"), MessageBoxIcon.Hand);

                    mainForm.ModelBridge.AnimateFlooding = false;
                }

                if (directionStyle.IsEnabled && !mainForm.GetTransectManager().HasActiveTransectLayer())
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2125"), MessageBoxIcon.Hand);

                    directionStyle.IsEnabled = false;
                }

                // Flood animation and the direction layer need a series range of their own, which
                // is loaded further down through a temporary style.
                if (mainForm.ModelBridge.AnimateFlooding || directionStyle.IsEnabled)
                {
                    needsRange = true;

                    showDirection = true;
                }

                // Cell fields exist only under SWMM. EnsureCellField, reached through
                // TryAssignField, also sets functionCount, which ResolveSeriesName reads when the
                // cell range loads below.
                if (!string.IsNullOrEmpty(cellName) || AppHelpers.EqualsIgnoreCaseTrimmed(cellName, Localizer2.GetLocalizedName("202")))
                {
                    if (TryAssignField(cellName, CellItems, cellStyle))
                    {
                        hasCellField = true;

                        needsRange = true;

                        objectCount += mainForm.GetProject().GetNodeCount();
                    }
                }

                if (mainForm.ModelBridge.SurfaceStyle.IsEnabled)
                {
                    needsRange = true;
                }
            }

            if (mainForm.IsEpanetEngine() && mainForm.ModelBridge.EpanetStyle.IsEnabled)
            {
                needsRange = true;
            }

            // Ranges are loaded only after all fields are in place. Node and link decimals come
            // from the first layer of the index range that GetLayerNames or GetChemicalLayerNames
            // uses for the engine.
            if (needsRange)
            {
                if (hasSubcatchmentField)
                {
                    int subcatchmentDigits = GetFieldDecimalDigits(AppConstants.ObjectTypeNames[0], subcatchmentStyle.Expression);

                    LoadTimeSeriesRange(AppConstants.OpenMenuLabel, subcatchmentStyle, subcatchmentDigits, log);
                }

                if (hasNodeField)
                {
                    int nodeDigits = ((!mainForm.IsEpanetEngine()) ? GetFieldDecimalDigits(AppConstants.ObjectTypeNames[1], nodeStyle.Expression) : GetFieldDecimalDigits(ModelConstants.ObjectGroupNames[0], nodeStyle.Expression));

                    LoadTimeSeriesRange(AppConstants.SaveMenuLabel, nodeStyle, nodeDigits, log);
                }

                if (hasLinkField)
                {
                    int linkDigits = ((!mainForm.IsEpanetEngine()) ? GetFieldDecimalDigits(AppConstants.ObjectTypeNames[5], linkStyle.Expression) : GetFieldDecimalDigits(ModelConstants.ObjectGroupNames[3], linkStyle.Expression));

                    LoadTimeSeriesRange(AppConstants.PrintMenuTitle, linkStyle, linkDigits, log);
                }

                // Direction and cell series have no layer column to read decimals from, so they
                // round to 5 places.
                int rangeDecimals = 5;

                if (showDirection)
                {
                    // A throwaway style that carries only a label loads the MessageTitleText
                    // series; the style itself is dropped after the call.
                    LayerStyle messageStyle = new LayerStyle(string.Empty);

                    messageStyle.LowLabel = AppConstants.MessageTitleText;

                    LoadTimeSeriesRange(AppConstants.SaveMenuLabel, messageStyle, rangeDecimals, log);
                }

                if (mainForm.ModelBridge.SurfaceStyle.IsEnabled || hasCellField)
                {
                    // Cells are rebuilt before the cell range is read, since LoadTimeSeriesRange
                    // looks up the cell layer to narrow that range.
                    mainForm.GetMeshBuilder().RebuildCells(false);
                }

                if (hasCellField)
                {
                    // After the cell field itself, the MessageTitleText and ConnectionLabel series
                    // are also loaded through a throwaway style.
                    LoadTimeSeriesRange(AppConstants.SaveMenuLabel, cellStyle, rangeDecimals, log);

                    LayerStyle extraStyle = new LayerStyle(string.Empty);

                    extraStyle.LowLabel = AppConstants.MessageTitleText;

                    LoadTimeSeriesRange(AppConstants.SaveMenuLabel, extraStyle, rangeDecimals, log);

                    extraStyle.LowLabel = AppConstants.ConnectionLabel;

                    LoadTimeSeriesRange(AppConstants.SaveMenuLabel, extraStyle, rangeDecimals, log);
                }

                ValidateAndStart(log);
            }
        }
        catch (Exception exception)
        {
            // Exceptions are not rethrown; their details go into the log written below.
            log.AppendLine(AppHelpers.GetExceptionDetails(exception));
        }
        finally
        {
            if (log.Length > 0)
            {
                mainForm.WriteLogMessage(log.ToString(), AppConstants.ApplicationTitle);

                log.Length = 0;
            }
        }
    }

    /// <summary>
    /// Only a locked style with a selected function renames its custom item. The cell style has no
    /// custom item and is not passed here.
    /// </summary>
    private void UpdateFunctionItems(LayerStyle style)
    {
        if (!style.IsLocked || style.SelectedFunction == null)
        {
            return;
        }

        if (style == mainForm.ModelBridge.NodeStyle)
        {
            customNodeItem.DisplayName = style.SelectedFunction.Type;

            customNodeItem.ModelObjectName = style.SelectedFunction.Name;
        }
        else if (style == mainForm.ModelBridge.LinkStyle)
        {
            customLinkItem.DisplayName = style.SelectedFunction.Type;

            customLinkItem.ModelObjectName = style.SelectedFunction.Name;
        }
        else if (style == mainForm.ModelBridge.SubcatchmentStyle)
        {
            customSubcatchmentItem.DisplayName = style.SelectedFunction.Type;

            customSubcatchmentItem.ModelObjectName = style.SelectedFunction.Name;
        }
    }

    /// <summary>
    /// Returns the fraction digits of a Number or Float field on the named layer. It falls back to
    /// 5 when the layer or field is missing, the type differs or the lookup throws.
    /// </summary>
    private int GetFieldDecimalDigits(string layerName, string fieldName)
    {
        int result = 5;

        try
        {
            TField tField = TField.FindField((TGIS_LayerVector)GisViewer.Get(layerName), fieldName);

            if (tField != null && (tField.FieldType == TGIS_FieldType.Number || tField.FieldType == TGIS_FieldType.Float))
            {
                result = tField.FracDigits;
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }

        return result;
    }

    /// <summary>
    /// Picks the output series for a style, sets its rounded min/max range and enables the style on
    /// success. A locked style keeps its function and only gets a fresh range. Otherwise the
    /// function is looked up by category and the style's label. For the cell style,
    /// ResolveSeriesName may change both and set IsDirty. IsDirty then means the series comes from
    /// the mesh builder's file and cells are matched on Name instead of JunName.
    /// </summary>
    private void LoadTimeSeriesRange(string category, LayerStyle style, int decimals, StringBuilder messages)
    {
        string text = style.LowLabel;

        if (style.IsLocked)
        {
            ComputeFunctionRange(style);
        }
        else
        {
            // The style starts disabled and without a function, so every early return below leaves
            // it off.
            style.IsEnabled = false;

            style.SelectedFunction = null;

            style.IsDirty = false;

            FileType fileType = mainForm.GetContext().GetOutputFile();

            // A missing output file or function list returns without a log message.
            if (fileType == null || fileType.Fns == null)
            {
                return;
            }

            if (style == mainForm.ModelBridge.CellStyle)
            {
                // May rewrite category and text and set IsDirty, which decides the branch below.
                ResolveSeriesName(messages, ref category, ref text);
            }

            if (style.IsDirty)
            {
                // Mass series are looked up in the mesh builder's file; whether SelectFunction
                // found one is checked only through SelectedFunction further down.
                fileType = mainForm.GetMeshBuilder().GetSelectedFileType();

                style.SelectFunction(fileType, category, text);
            }
            else if (!style.TrySelectFunction(fileType, category, text))
            {
                // A subcatchment series that fails to load is still accepted, enabled and with no
                // range, in one case. The project must have no subcatchments, the secondary layers
                // must be enabled with a layer found, and the file at ArmFilePath must be present.
                if (style == mainForm.ModelBridge.SubcatchmentStyle &&
                    mainForm.GetProject() != null &&
                    mainForm.GetProject().Lists[3].Count == 0 &&
                    mainForm.GetSecondaryLayers().IsEnabled() &&
                    mainForm.GetContext().FindFile(mainForm.CurrentProjectFile.ArmFilePath) != null &&
                    mainForm.GetSecondaryLayers().TryGetLayer(out TGIS_LayerVector _))
                {
                    style.IsEnabled = true;

                    return;
                }

                messages.AppendLine(string.Format("Failed loading {0} time series.", text));

                return;
            }
        }

        // Also reached by a locked style whose function ComputeFunctionRange dropped for having no
        // locations.
        if (style.SelectedFunction == null)
        {
            messages.AppendLine(string.Format(Localizer2.GetLocalizedString("2129"), text));

            return;
        }

        FunctionType functionType = style.SelectedFunction;

        double max = functionType.Max;

        double min = functionType.Min;

        // Narrows the cell range to locations that appear in the cell layer. cellMin starts at the
        // global max and cellMax at the global min, so only matched locations move them. Example:
        // a global range of 0–10 with matched locations spanning 2–6 gives 2–6. With no match,
        // cellMax stays 0 and cellMin 10, the test fails and 0–10 is kept.
        if (style == mainForm.ModelBridge.CellStyle && mainForm.GetMeshBuilder().TryGetCellLayer(out TGIS_LayerVector cellLayer))
        {
            // The dictionary is used only as a set of the column's values.
            Dictionary<string, int> dictionary = VectorLayerExtensions.BuildValueCounts(cellLayer, style.IsDirty ? "Name" : "JunName");

            double cellMin = max;

            double cellMax = min;

            for (int i = 0; i < functionType.Locations.Count; i++)
            {
                TimeSeriesType timeSeriesType = functionType.Locations[i];

                if (!dictionary.ContainsKey(timeSeriesType.ID))
                {
                    continue;
                }

                // Min and max are computed only for locations not yet measured.
                if (!timeSeriesType.MaxMinSet)
                {
                    timeSeriesType.UpdateMinMax();
                }

                if (timeSeriesType.MinValue < cellMin)
                {
                    cellMin = timeSeriesType.MinValue;
                }

                if (timeSeriesType.MaxValue > cellMax)
                {
                    cellMax = timeSeriesType.MaxValue;
                }
            }

            if (cellMax > cellMin)
            {
                min = cellMin;

                max = cellMax;
            }
        }

        // The upper bound is rounded up and the lower bound down to the given decimals. With 2
        // decimals, max 3.14159 rounds to 3.14, then becomes 3.15, and min 0.126 rounds to 0.13,
        // then becomes 0.12. Math.Round uses banker's rounding, so the comparisons decide the
        // direction. scale is an int, so this holds for decimals up to 9.
        if (max >= min)
        {
            int scale = 1;

            for (int j = 0; j < decimals; j++)
            {
                scale *= 10;
            }

            double step = 1.0 / (double)scale;

            double rounded = Math.Round(max, decimals);

            if (rounded < max)
            {
                rounded += step;
            }

            if (rounded >= max)
            {
                max = rounded;
            }

            rounded = Math.Round(min, decimals);

            if (rounded > min)
            {
                rounded -= step;
            }

            if (rounded <= min)
            {
                min = rounded;
            }

            style.SetRange(max, min);
        }

        // The style is enabled even when max < min leaves the range unset.
        style.IsEnabled = true;
    }

    /// <summary>
    /// Maps a cell choice to the series to load. functionCount, set by EnsureCellField, selects
    /// base fields by index: 1 loads the MessageTitleText series, 2 the ConnectionLabel series, and
    /// 0 keeps the label. A label starting with MassPrefix switches to category General, strips the
    /// prefix and marks the cell style IsDirty. The mass check reads the label because a mass entry
    /// shares its FieldName with the concentration entry.
    /// </summary>
    private void ResolveSeriesName(StringBuilder messages, ref string category, ref string seriesName)
    {
        if (mainForm.IsEpanetEngine())
        {
            return;
        }

        if (functionCount == 1)
        {
            seriesName = AppConstants.MessageTitleText;
        }
        else if (functionCount == 2)
        {
            seriesName = AppConstants.ConnectionLabel;
        }
        else if (seriesName.StartsWith(MassPrefix))
        {
            FileType fileType = mainForm.GetMeshBuilder().GetSelectedFileType();

            if (fileType != null && fileType.Fns != null)
            {
                category = "General";

                seriesName = seriesName.Substring(MassPrefix.Length);

                mainForm.ModelBridge.CellStyle.IsDirty = true;

                return;
            }

            // Without a mesh file the label keeps its prefix and the lookup that follows uses it
            // unchanged.
            messages.AppendLine(string.Format(Localizer2.GetLocalizedString("2129"), "2D"));
        }
    }

    /// <summary>
    /// Loads every location, then sets the function's Max and Min to the extremes over all of them.
    /// A function with no locations is dropped from the style, and LoadTimeSeriesRange then logs it
    /// as not found.
    /// </summary>
    private void ComputeFunctionRange(LayerStyle style)
    {
        FunctionType functionType = style.SelectedFunction;

        if (functionType.Locations.Count == 0)
        {
            style.SelectedFunction = null;

            return;
        }

        for (int i = 0; i < functionType.Locations.Count; i++)
        {
            if (!functionType.Locations[i].IsLoaded)
            {
                functionType.Locations[i].EnsureLoaded();
            }
        }

        // The first location seeds min and max, kept as floats here before they are stored as the
        // function's Max and Min.
        functionType.Locations[0].UpdateMinMax();

        float num = functionType.Locations[0].MinValue;

        float num2 = functionType.Locations[0].MaxValue;

        for (int j = 1; j < functionType.Locations.Count; j++)
        {
            functionType.Locations[j].UpdateMinMax();

            if (functionType.Locations[j].MinValue < num)
            {
                num = functionType.Locations[j].MinValue;
            }

            if (functionType.Locations[j].MaxValue > num2)
            {
                num2 = functionType.Locations[j].MaxValue;
            }
        }

        functionType.Max = num2;

        functionType.Min = num;
    }

    /// <summary>
    /// Resolves a display name to a field and makes sure the layers of that catalog's object type
    /// carry it. It then stores the field as the style's Expression and the name as its LowLabel.
    /// It returns false for a null catalog, an unknown name, an array that is none of the four
    /// catalogs, or a failed layer step. In those cases the cleared Expression and LowLabel stay
    /// empty.
    /// </summary>
    private bool TryAssignField(string itemName, FieldCatalog.FieldDefinition[] items, LayerStyle style)
    {
        if (items == null)
        {
            return false;
        }

        string text = FindMatchingItemName(itemName, items);

        // With UseAbsoluteRange set, the display names of VelocitySeriesDefs entries 2 and 4 are
        // redirected to the field names of entries 5 and 6. This runs whichever catalog is passed,
        // and lets these names resolve even when the catalog lacks them.
        if (style.UseAbsoluteRange)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(itemName, VelocitySeriesDefs()[2].DisplayName))
            {
                text = VelocitySeriesDefs()[5].FieldName;
            }
            else if (AppHelpers.EqualsIgnoreCaseTrimmed(itemName, VelocitySeriesDefs()[4].DisplayName))
            {
                text = VelocitySeriesDefs()[6].FieldName;
            }
        }

        if (text == null)
        {
            return false;
        }

        bool num;

        // The catalog is identified by reference, so only the arrays held in the four catalog
        // fields dispatch.
        if (items == SubcatchmentItems)
        {
            num = ApplyFlowField(text);
        }
        else if (items == NodeItems)
        {
            num = ApplyQualityFields(text);
        }
        else if (items == LinkItems)
        {
            num = ApplyWaterFields(text);
        }
        else if (items == CellItems)
        {
            num = EnsureCellField(text);
        }
        else
        {
            return false;
        }

        if (!num)
        {
            return false;
        }

        style.Expression = text;

        style.LowLabel = itemName;

        return true;
    }

    /// <summary>
    /// Case-insensitive, trimmed match on display name; the first match wins and null means no
    /// match.
    /// </summary>
    internal static string FindMatchingItemName(string itemName, FieldCatalog.FieldDefinition[] items)
    {
        string result = null;

        for (int num = 0; num < items.Length; num++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(items[num].DisplayName, itemName))
            {
                result = items[num].FieldName;

                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Prepares the 2D cells layer for a cell field and sets functionCount to the chosen CellItems
    /// index, or leaves it at -1. Choosing base field 0–2 drops the first pollutant column found on
    /// the layer. Otherwise an existing pollutant column is reused: it sets functionCount if it
    /// already has the wanted name, or is renamed to it and leaves -1. With no pollutant column, a
    /// float column is added, or false returns when the name isn't in CellItems.
    /// </summary>
    private bool EnsureCellField(string fieldName)
    {
        if (mainForm.IsEpanetEngine())
        {
            return false;
        }

        functionCount = -1;

        TGIS_LayerVector cellLayer = (TGIS_LayerVector)GisViewer.Get("2D cells");

        if (cellLayer != null)
        {
            Dictionary<string, int> dictionary = LayerUtils.GetFieldIndexMap(cellLayer);

            int num;

            for (num = 0; num <= 2; num++)
            {
                string baseField = CellItems[num].FieldName;

                if (AppHelpers.EqualsIgnoreCaseTrimmed(baseField, fieldName))
                {
                    functionCount = num;

                    for (num = 3; num < CellItems.Length; num++)
                    {
                        string oldField = CellItems[num].FieldName;

                        if (dictionary.ContainsKey(oldField))
                        {
                            cellLayer.DeleteField(oldField);

                            break;
                        }
                    }

                    return true;
                }
            }

            for (num = 3; num < CellItems.Length; num++)
            {
                string existingField = CellItems[num].FieldName;

                if (!dictionary.ContainsKey(existingField))
                {
                    continue;
                }

                if (AppHelpers.EqualsIgnoreCaseTrimmed(existingField, fieldName))
                {
                    functionCount = num;

                    return true;
                }

                cellLayer.RenameField(existingField, fieldName, 32, 5);

                break;
            }

            // num reaches the end only when the layer had no pollutant column; a rename above
            // breaks out early and skips adding.
            if (num >= CellItems.Length)
            {
                for (num = 3; num < CellItems.Length; num++)
                {
                    string candidateField = CellItems[num].FieldName;

                    // Mass and concentration entries share field names, so the first entry found
                    // is a concentration index.
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(candidateField, fieldName))
                    {
                        functionCount = num;

                        break;
                    }
                }

                if (num >= CellItems.Length)
                {
                    return false;
                }

                cellLayer.AddField(fieldName, TGIS_FieldType.Float, 32, 5);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Applies the field to the subcatchment layer. When the secondary layers are enabled and one
    /// is found, the out argument replaces layer with it and the field is applied there too.
    /// </summary>
    private bool ApplyFlowField(string fieldName)
    {
        if (mainForm.IsEpanetEngine())
        {
            return false;
        }

        TGIS_LayerVector layer = (TGIS_LayerVector)GisViewer.Get(AppConstants.ObjectTypeNames[0]);

        if (layer == null)
        {
            return false;
        }

        RenameOrAddField(layer, fieldName, SubcatchmentItems);

        if (mainForm.GetSecondaryLayers().IsEnabled() && mainForm.GetSecondaryLayers().TryGetLayer(out layer))
        {
            RenameOrAddField(layer, fieldName, SubcatchmentItems);
        }

        return true;
    }

    /// <summary>
    /// Keeps one catalog column on the layer under the wanted name. The first catalog column found
    /// decides. If it already is the wanted one, or the wanted one exists, nothing changes and
    /// properties aren't saved. Under SWMM that column is renamed to the wanted name; with none
    /// found, a float column is added. SWMM then deletes the other catalog columns, ignoring
    /// failures. Other engines rename and delete nothing, so the wanted column is added beside the
    /// old ones.
    /// </summary>
    private void RenameOrAddField(TGIS_LayerVector layer, string fieldName, FieldCatalog.FieldDefinition[] items)
    {
        Dictionary<string, int> dictionary = LayerUtils.GetFieldIndexMap(layer);

        int num;

        for (num = 0; num < items.Length; num++)
        {
            string existingField = items[num].FieldName;

            if (!dictionary.ContainsKey(existingField))
            {
                continue;
            }

            if (AppHelpers.EqualsIgnoreCaseTrimmed(existingField, fieldName))
            {
                return;
            }

            if (dictionary.ContainsKey(fieldName))
            {
                return;
            }

            if (!mainForm.IsSwmmEngine())
            {
                continue;
            }

            layer.RenameField(existingField, fieldName, 32, 5);

            // The renamed column leaves the map so the cleanup loop below doesn't delete it.
            dictionary.Remove(existingField);

            int num2 = layer.FindFieldInternal(fieldName);

            if (num2 >= 0)
            {
                TGIS_FieldInfo tGIS_FieldInfo = layer.FieldInfo(num2);

                tGIS_FieldInfo.Name = tGIS_FieldInfo.NewName;
            }

            break;
        }

        if (num >= items.Length)
        {
            layer.AddField(fieldName, TGIS_FieldType.Float, 32, 5);
        }

        if (!mainForm.IsSwmmEngine())
        {
            ProjectFile.SaveLayerProperties(layer, true);

            return;
        }

        for (num = 0; num < items.Length; num++)
        {
            string oldField = items[num].FieldName;

            if (dictionary.ContainsKey(oldField) && !AppHelpers.EqualsIgnoreCaseTrimmed(oldField, fieldName))
            {
                try
                {
                    layer.DeleteField(oldField);
                }
                catch (Exception)
                {
                }
            }
        }

        ProjectFile.SaveLayerProperties(layer,
            true);
    }

    /// <summary>
    /// Applies the node field to each node layer from GetLayerNames. A missing layer returns false
    /// after the earlier layers in the list have already been changed.
    /// </summary>
    private bool ApplyQualityFields(string fieldName)
    {
        foreach (string item in GetLayerNames())
        {
            TGIS_LayerVector layer = (TGIS_LayerVector)GisViewer.Get(item);

            if (layer == null)
            {
                return false;
            }

            RenameOrAddField(layer, fieldName, NodeItems);
        }

        return true;
    }

    /// <summary>
    /// Node layer names: ObjectGroupNames 0–2 under EPANET, otherwise ObjectTypeNames 1–4.
    /// </summary>
    internal List<string> GetLayerNames()
    {
        List<string> list = new List<string>();

        int num;

        if (mainForm.IsEpanetEngine())
        {
            for (num = 0; num <= 2; num++)
            {
                list.Add(ModelConstants.ObjectGroupNames[num]);
            }
        }
        else
        {
            for (num = 1; num <= 4; num++)
            {
                list.Add(AppConstants.ObjectTypeNames[num]);
            }
        }

        return list;
    }

    /// <summary>
    /// Index counterpart of GetLayerNames, with the same range per engine.
    /// </summary>
    internal List<int> GetLayerIndices()
    {
        List<int> list = new List<int>();

        int num;

        if (mainForm.IsEpanetEngine())
        {
            for (num = 0; num <= 2; num++)
            {
                list.Add(num);
            }
        }
        else
        {
            for (num = 1; num <= 4; num++)
            {
                list.Add(num);
            }
        }

        return list;
    }

    /// <summary>
    /// Same EPANET range as GetLayerIndices, but 4–7 otherwise, which shares index 4 with the node
    /// range.
    /// </summary>
    internal List<int> GetSecondaryLayerIndices()
    {
        List<int> list = new List<int>();

        int num;

        if (mainForm.IsEpanetEngine())
        {
            for (num = 0; num <= 2; num++)
            {
                list.Add(num);
            }
        }
        else
        {
            for (num = 4; num <= 7; num++)
            {
                list.Add(num);
            }
        }

        return list;
    }

    /// <summary>
    /// Link layer names for ApplyWaterFields: ObjectGroupNames 3–5 under EPANET, otherwise
    /// ObjectTypeNames 5–9.
    /// </summary>
    internal List<string> GetChemicalLayerNames()
    {
        List<string> list = new List<string>();

        int num;

        if (mainForm.IsEpanetEngine())
        {
            for (num = 3; num <= 5; num++)
            {
                list.Add(ModelConstants.ObjectGroupNames[num]);
            }
        }
        else
        {
            for (num = 5; num <= 9; num++)
            {
                list.Add(AppConstants.ObjectTypeNames[num]);
            }
        }

        return list;
    }

    /// <summary>
    /// Index counterpart of GetChemicalLayerNames, with the same range per engine.
    /// </summary>
    internal List<int> GetChemicalLayerIndices()
    {
        List<int> list = new List<int>();

        int num;

        if (mainForm.IsEpanetEngine())
        {
            for (num = 3; num <= 5; num++)
            {
                list.Add(num);
            }
        }
        else
        {
            for (num = 5; num <= 9; num++)
            {
                list.Add(num);
            }
        }

        return list;
    }

    /// <summary>
    /// Same EPANET range as GetChemicalLayerIndices, but 8–12 otherwise.
    /// </summary>
    internal List<int> GetCellLayerIndices()
    {
        List<int> list = new List<int>();

        int num;

        if (mainForm.IsEpanetEngine())
        {
            for (num = 3; num <= 5; num++)
            {
                list.Add(num);
            }
        }
        else
        {
            for (num = 8; num <= 12; num++)
            {
                list.Add(num);
            }
        }

        return list;
    }

    /// <summary>
    /// Link counterpart of ApplyQualityFields, using LinkItems; it stops at the first missing layer
    /// in the same way.
    /// </summary>
    private bool ApplyWaterFields(string fieldName)
    {
        foreach (string item in GetChemicalLayerNames())
        {
            TGIS_LayerVector layer = (TGIS_LayerVector)GisViewer.Get(item);

            if (layer == null)
            {
                return false;
            }

            RenameOrAddField(layer, fieldName, LinkItems);
        }

        return true;
    }

    /// <summary>
    /// Toggles animation first when editing is allowed, then opens the properties popup for
    /// animateCommand.
    /// </summary>
    private void OnPopupRequested()
    {
        if (AllowEdit)
        {
            ToggleAnimation();
        }

        ShowAnimatePopup(this, animateCommand);
    }

    /// <summary>
    /// Opens the animation properties popup at the command and acts on the result. It shows nothing
    /// if pending GIS table edits aren't confirmed or the popup can't activate. With no output file
    /// it shows a message instead. EPANET catalogs first get their units from the output file.
    /// After Display, Apply or accept-all turns measure mode on, and layer changes are re-applied
    /// only when the command is unchecked.
    /// </summary>
    internal static void ShowAnimatePopup(Control owner, Nevron.UI.WinForm.Controls.NCommand command)
    {
        FormMain formMain = AppContext.MainForm;

        if (!formMain.GIStable.ConfirmPendingEdits())
        {
            return;
        }

        if (!MyPopup.CanActivate())
        {
            return;
        }

        FileType fileType = formMain.GetContext().GetOutputFile();

        if (fileType == null)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2316"), MessageBoxIcon.Hand);

            return;
        }

        if (formMain.IsEpanetEngine())
        {
            formMain.MapPanel.LoadFunctionItems(fileType);
        }

        Nevron.UI.WinForm.Controls.NPopup nPopup = formMain.CreatePopup(owner);

        FormAnimateProperties formAnimateProperties = new FormAnimateProperties(formMain, nPopup);

        int x = command.VisualState.Bounds.X;

        nPopup.PlacementTarget = (Control)command.Parent;

        nPopup.PlacementInfo.Offset = new Nevron.GraphicsCore.NPoint(x, -2);

        nPopup.HostedControl = formAnimateProperties;

        nPopup.Size = new Nevron.GraphicsCore.NSize(formAnimateProperties.Size.Width, formAnimateProperties.Size.Height);

        nPopup.Owner = formMain;

        nPopup.Display();

        MyPopup.lastClickTime = DateTime.Now;

        if (formAnimateProperties.applyPressed || formAnimateProperties.acceptedAll)
        {
            if (formAnimateProperties.acceptedAll)
            {
                formMain.ToggleMeasureMode(true);
            }

            if (!command.Checked)
            {
                formMain.MapPanel.ApplyLayerChanges();

                formMain.ToggleMeasureMode(true);
            }
            else
            {
                formMain.ToggleMeasureMode(true);
            }
        }

        // The hosted form and the popup are disposed on every path that showed them.
        formAnimateProperties.Dispose();

        nPopup.Dispose();
    }

    /// <summary>
    /// Copies unit text, and for entry 3 the display name, from the output file's functions into
    /// NodeItems and LinkItems. It acts only on the file at the project's OutputFilePath. It relies
    /// on a fixed function order: LegacyProjectKey() feeds node entry 0, two places later entry 2,
    /// and the next entry 3. The AddLabel function feeds link entries 0 and 8, and three places
    /// later entry 3, which ends the scan.
    /// </summary>
    internal void LoadFunctionItems(FileType fileType)
    {
        if (fileType == null || fileType.Fns == null || mainForm.CurrentProjectFile == null || !(fileType.FilePath == mainForm.CurrentProjectFile.OutputFilePath))
        {
            return;
        }

        // Catalogs are built first when none exist yet, so the indices below have entries to
        // write.
        if (NodeItems == null)
        {
            RebuildFallbackLists();
        }

        for (int i = 0; i < fileType.Fns.Count; i++)
        {
            FunctionType functionType = fileType.Fns[i];

            if (functionType.CategoryIs(AppConstants.SaveMenuLabel))
            {
                if (!functionType.TypeIs(ModelConstants.LegacyProjectKey()))
                {
                    continue;
                }

                SetDataUnitsText(NodeItems[0], functionType);

                // The loop keeps scanning after this block; only the link block returns.
                i += 2;

                functionType = fileType.Fns[i];

                SetDataUnitsText(NodeItems[2], functionType);

                i++;

                functionType = fileType.Fns[i];

                SetDataUnitsText(NodeItems[3], functionType);

                NodeItems[3].DisplayName = functionType.Type;
            }
            else if (functionType.CategoryIs(AppConstants.PrintMenuTitle) && functionType.TypeIs(AppConstants.AddLabel))
            {
                SetDataUnitsText(LinkItems[0], functionType);

                SetDataUnitsText(LinkItems[8], functionType);

                i += 3;

                functionType = fileType.Fns[i];

                SetDataUnitsText(LinkItems[3], functionType);

                LinkItems[3].DisplayName = functionType.Type;

                return;
            }
        }
    }

    /// <summary>
    /// Ignores a null item or function; units are written as " (units)" with a leading space, the
    /// same form the pollutant entries use.
    /// </summary>
    private void SetDataUnitsText(FieldCatalog.FieldDefinition item, FunctionType function)
    {
        if (item != null && function != null)
        {
            item.SetUnitsText(string.Format(" ({0})", function.DataUnits));
        }
    }
}
