/*
 * Turns a rain timeseries into per-cell inflows on a 2D mesh: each cell gets its area times a rain
 * rate factor, and rain falling on obstruction polygons is moved to the cells or nodes that their
 * Outlet setting names. BuildRainGrid drives the run in a fixed order: load cells, confirm that
 * existing assignments may be replaced, prepare the timeseries whose ID becomes
 * activeTimeseriesId, cache field definitions, distribute obstruction rain, then write the cell
 * fields. Instance fields such as cellInflows, downspoutOutlets, externalInflows and the two field
 * names are state shared across these steps, so the private helpers only make sense inside that
 * sequence. Errors and messages collect in two buffers and are written as one log entry at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TatukGIS.NDK;

internal class RainGridBuilder
{
    private static RainGridBuilder instance;

    private string rainTimeseriesId;

    /// <summary>
    /// 0 uses the series values as they are, 1 converts volumes to rates, and 2 converts cumulative
    /// values to increments and then to rates; see PrepareRainTimeseries.
    /// </summary>
    private int conversionMode;

    private bool isEnabled;

    /// <summary>
    /// ID written to every updated node's timeseries field. Each path through PrepareRainTimeseries
    /// either sets it, to RainTimeseriesId or to a converted series' ID, or throws.
    /// </summary>
    private string activeTimeseriesId;

    private StringBuilder errors;

    private StringBuilder messages;

    private FormMain formMain;

    /// <summary>
    /// Cells keyed by name with the default case-sensitive comparer, each holding the inflow that
    /// obstruction rain is added onto before ApplyCellInflows writes it.
    /// </summary>
    private Dictionary<string, Downspout> cellInflows;

    /// <summary>
    /// Maps an obstruction shape Uid to the outlet names of its downspouts; TakeDownspoutOutlets
    /// removes entries as it hands them out.
    /// </summary>
    private Dictionary<long, List<string>> downspoutOutlets;

    private Dictionary<string, long> obstructionIds;

    private string timeseriesFieldName;

    private string inflowFieldName;

    /// <summary>
    /// Field definitions per object-type layer index, filled for indexes 1 to 4 by
    /// PrepareLayerFields; index 0 stays null.
    /// </summary>
    private List<PCSWMM.LyrProp.TField>[] fieldLists;

    /// <summary>
    /// Unit system of the source rain series, compared with the project's unitMode (0 or 1) to
    /// decide whether the values are scaled.
    /// </summary>
    private int unitSystem = 1;

    private int errorCount;

    /// <summary>
    /// Inflow totals for outlet names that are not mesh cells. Keys compare case-insensitively, so
    /// 'N1' and 'n1' accumulate into one entry.
    /// </summary>
    private Dictionary<string, double> externalInflows = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Creates the instance on the first call and returns that same one afterwards; the private
    /// constructor prevents other instances.
    /// </summary>
    public static RainGridBuilder GetInstance()
    {
        if (instance == null)
        {
            instance = new RainGridBuilder();
        }
        return instance;
    }

    internal string RainTimeseriesId
    {
        get
        {
            return rainTimeseriesId;
        }
        set
        {
            rainTimeseriesId = value;
        }
    }

    internal int ConversionMode
    {
        get
        {
            return conversionMode;
        }
        set
        {
            conversionMode = value;
        }
    }

    internal int UnitSystem
    {
        get
        {
            return unitSystem;
        }
        set
        {
            unitSystem = value;
        }
    }

    internal bool IsEnabled
    {
        get
        {
            return isEnabled;
        }
        set
        {
            isEnabled = value;
        }
    }

    private RainGridBuilder()
    {
    }

    /// <summary>
    /// Runs one rain-on-grid pass. It returns without logging when the mesh builder or this builder
    /// is disabled. Otherwise the finally block flushes the log, even when the user cancels or no
    /// cell layer exists.
    /// </summary>
    internal void BuildRainGrid()
    {
        formMain = AppContext.MainForm;
        if (!formMain.GetMeshBuilder().IsEnabled || !IsEnabled)
        {
            return;
        }
        try
        {
            // Per-run buffers and indexes are reset here; activeTimeseriesId and cellInflows are
            // replaced later in the run rather than cleared.
            errorCount = 0;
            errors = new StringBuilder();
            messages = new StringBuilder();
            downspoutOutlets = null;
            obstructionIds = null;
            if (formMain.GetMeshBuilder().TryGetCellLayer(out var cellLayer))
            {
                cellInflows = LoadCells(cellLayer);
                // Must be set before ConfirmRainAssignment, which reads each cell's current value
                // of this field.
                timeseriesFieldName = FieldCatalog.GetNodeInflowFields()[2].ShortName;
                if (ConfirmRainAssignment())
                {
                    PrepareRainTimeseries();
                    fieldLists = new List<PCSWMM.LyrProp.TField>[AppConstants.ObjectTypeNames.Length];
                    // The inflow field name must be known before PrepareLayerFields, which looks
                    // it up on each layer together with the timeseries field.
                    inflowFieldName = FieldCatalog.GetNodeInflowFields()[3].ShortName;
                    // Layer indexes 1 to 4 are the same ones ApplyExternalInflows scans later, so
                    // their fieldLists entries are filled before use.
                    for (int i = 1; i <= 4; i++)
                    {
                        PrepareLayerFields(i);
                    }
                    // Obstruction rain is added onto cellInflows first, so that ApplyCellInflows
                    // writes the combined totals.
                    AssignObstructionInflows();
                    ApplyCellInflows();
                    formMain.RefreshStatusSafe(true);
                    formMain.RefreshAttributesAsync();
                }
            }
        }
        catch (Exception ex)
        {
            // Appended directly rather than through AddError, so the errorCount shown in the log
            // header does not include this failure. An ID clash thrown by CreateStepTimeseries
            // ends up here.
            errors.AppendLine("Error in creating rain on grid.");
            errors.AppendLine(ex.Message);
        }
        finally
        {
            FlushLog();
        }
    }

    /// <summary>
    /// Counts the distinct non-empty timeseries names already on the cells. No names means there is
    /// nothing to overwrite, and it returns true. Several names always warn. A single name warns
    /// only when it resolves to a timeseries whose built series is not pulse-only. On a warning,
    /// the dialog's button 1 continues and any other result returns false.
    /// </summary>
    private bool ConfirmRainAssignment()
    {
        Dictionary<string, int> seriesCounts = new Dictionary<string, int>();
        foreach (Downspout cell in cellInflows.Values)
        {
            TGIS_Shape shape = formMain.gclass27_0.method_60(1, cell.Name);
            if (shape != null)
            {
                string seriesName = AppHelpers.GetShapeFieldString(shape, timeseriesFieldName);
                if (!string.IsNullOrEmpty(seriesName))
                {
                    if (seriesCounts.TryGetValue(seriesName, out var count))
                    {
                        seriesCounts[seriesName] = count + 1;
                    }
                    else
                    {
                        seriesCounts[seriesName] = 1;
                    }
                }
            }
        }
        if (seriesCounts.Count == 0)
        {
            return true;
        }
        string warning = null;
        if (seriesCounts.Count > 1)
        {
            warning = Localizer2.GetLocalizedString("10885");
        }
        else if (seriesCounts.Count == 1)
        {
            foreach (string key in seriesCounts.Keys)
            {
                // A single name that is not found in Lists[22] produces no warning.
                if (!formMain.GetProject().Lists[22].TryGetValue(key, out var item))
                {
                    continue;
                }
                if (item is PCSWMM.TTimeseries timeseries)
                {
                    PCSWMM.TimeSeriesType timeSeriesType = timeseries?.BuildSeries(formMain.GetProject().GetSimulationStart());
                    if (timeSeriesType != null && !timeSeriesType.HasPulseChangesOnly())
                    {
                        warning = Localizer2.GetLocalizedString("10886") + AppConstants.ColonSeparator() + key;
                    }
                }
            }
        }
        if (warning != null)
        {
            TaskDialog dialog = new TaskDialog(formMain);
            string title = Localizer2.GetLocalizedString("8484");
            string description = Localizer2.GetLocalizedString("10887");
            dialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources.greenCheckMark48, title, description);
            title = Localizer2.GetLocalizedString("32");
            description = Localizer2.GetLocalizedString("10888");
            dialog.AddButtonWithDetail(2, PCSWMM.Properties.Resources.cancel48, title, description);
            title = Localizer2.GetLocalizedString("10889");
            description = Localizer2.GetLocalizedString("10890");
            dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("10879"), title, warning + "<br/>" + description, Nevron.UI.WinForm.Controls.TaskDialogButtons.None, 2);
            if (dialog.ShowDialog() != 1)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Caches the definitions of the timeseries and inflow fields for the layer at this index. It
    /// also raises the inflow field to at least 6 fractional digits, so a small rate such as
    /// 0.000278 keeps its digits when stored.
    /// </summary>
    private void PrepareLayerFields(int layerIndex)
    {
        TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[layerIndex]);
        fieldLists[layerIndex] = LayerFieldConfig.GetFieldsByNames(layer, new string[2] { timeseriesFieldName, inflowFieldName });
        PCSWMM.LyrProp.TField tField = PCSWMM.LyrProp.TField.FindField(layer, inflowFieldName);
        if (tField != null && tField.FracDigits < 6)
        {
            tField.FracDigits = 6;
        }
    }

    /// <summary>
    /// Writes the errors, under a localized header with errorCount, after the messages as one log
    /// entry, then empties both buffers; nothing is written when both are empty.
    /// </summary>
    private void FlushLog()
    {
        if (errors.Length > 0)
        {
            messages.AppendLine();
            messages.Append(string.Format(Localizer2.GetLocalizedString("6415"), errorCount));
            messages.AppendLine(errors.ToString());
            errors.Clear();
        }
        if (messages.Length > 0)
        {
            string caption = Localizer2.GetLocalizedString("10879");
            string header = AppHelpers.BuildCopyrightLine(caption, formMain.gclass1_0.string_124);
            formMain.WriteLogMessage(header + "\r\n" + messages.ToString(), caption);
            messages.Clear();
        }
    }

    /// <summary>
    /// Counts the error even when errors is still null, which lets IndexDownspouts be called before
    /// a BuildRainGrid run has created the buffers.
    /// </summary>
    private void AddError(string message)
    {
        errorCount++;
        errors?.AppendLine(message);
    }

    private void AddMessage(string message)
    {
        messages.AppendLine(message);
    }

    /// <summary>
    /// Resolves the source series by RainTimeseriesId, builds it from the start date in
    /// Options.Data[3], and sets activeTimeseriesId. unitMode follows the project: 0 for US, with
    /// factor 0.03937008 (millimetres to inches), and 1 otherwise, with 25.4 (inches to
    /// millimetres). The factor is applied only when UnitSystem differs from unitMode.
    /// </summary>
    private void PrepareRainTimeseries()
    {
        ConversionContext context = default(ConversionContext);
        context.owner = this;
        if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.US)
        {
            context.unitMode = 0;
            context.unitFactor = 0.03937008f;
        }
        else
        {
            context.unitMode = 1;
            context.unitFactor = 25.4f;
        }
        context.sourceSeries = formMain.GetProject().FindTimeseries(RainTimeseriesId);
        AppHelpers.TryParseUsDateOut(formMain.GetProject().Options.Data[3], out DateTime startDate);
        context.seriesType = context.sourceSeries.BuildSeries(startDate);
        // In mode 0 with matching units, a pulse-only series keeps the source ID and any other
        // series is replaced by a step copy. With differing units it goes through ConvertUnits,
        // like modes 1 and 2.
        if (ConversionMode == 0)
        {
            if (UnitSystem == context.unitMode)
            {
                activeTimeseriesId = RainTimeseriesId;
                if (!context.seriesType.HasPulseChangesOnly())
                {
                    context.comment = "Step rainfall (" + FieldCatalog.RainUnitKeywords[context.unitMode].ToLower() + "/hr), Converted from " + context.sourceSeries.ID;
                    context.convertedSeries = CreateStepTimeseries(context.seriesType, context.comment);
                }
            }
            else
            {
                ConvertUnits(ref context);
            }
        }
        else
        {
            // Mode 2 must convert to increments before VolumeToRate. Any mode other than 0, 1 and
            // 2 skips both steps and only converts units.
            if (ConversionMode == 2)
            {
                context.seriesType.ConvertCumulativeToIncremental();
                context.seriesType.VolumeToRate();
            }
            else if (ConversionMode == 1)
            {
                context.seriesType.VolumeToRate();
            }
            ConvertUnits(ref context);
        }
    }

    /// <summary>
    /// Splits step changes and stores the series in Lists[22] under its ID plus '_Step', so 'R1'
    /// becomes 'R1_Step'. When that ID already exists with the same comment, the stored series is
    /// reused and the new one discarded. With any other comment it throws instead of overwriting.
    /// </summary>
    private PCSWMM.TTimeseries CreateStepTimeseries(PCSWMM.TimeSeriesType seriesType, string comment)
    {
        seriesType.SplitStepChanges();
        string id = seriesType.ID + "_Step";
        PCSWMM.TTimeseries timeseries = seriesType.ToTTimeseries(true);
        timeseries.ID = id;
        if (formMain.GetProject().Lists[22].ContainsKey(id))
        {
            PCSWMM.TTimeseries existing = formMain.GetProject().Lists[22][id] as PCSWMM.TTimeseries;
            if (existing != null && existing.Comment == comment)
            {
                activeTimeseriesId = id;
                return existing;
            }
            throw new Exception(string.Format("Time series with name {0} already exists.", id));
        }
        formMain.GetProject().Lists[22].Add(id, timeseries);
        activeTimeseriesId = id;
        timeseries.Comment = comment;
        return timeseries;
    }

    /// <summary>
    /// Does nothing without an obstruction layer name or a cell layer. Each obstruction's inflow is
    /// its area times the same rate factor used for cells. DistributeInflow routes that inflow to
    /// cells, found through a quad tree of the cell layer, or to named nodes, and
    /// ApplyExternalInflows then writes the node totals.
    /// </summary>
    private void AssignObstructionInflows()
    {
        if (string.IsNullOrEmpty(formMain.GetMeshBuilder().GetObstructionLayerName()))
        {
            return;
        }
        if (!formMain.GetMeshBuilder().TryGetCellLayer(out var cellLayer))
        {
            return;
        }
        InflowSelector selector = new InflowSelector();
        // The quad tree over the cell layer answers the intersection queries and is disposed in
        // finally when it implements IDisposable.
        selector.ShapeQuery = new ShapeQuadTree(cellLayer, 0d);
        try
        {
            if (formMain.tgis_ViewerWnd_0.Get(formMain.GetMeshBuilder().GetObstructionLayerName()) is TGIS_LayerVector obstructionLayer)
            {
                selector.IsGeographic = obstructionLayer.CS is TGIS_CSGeographicCoordinateSystem;
                List<long> ids = AppHelpers.GetAllShapeIds(obstructionLayer);
                double rateFactor = GetRainRateFactor();
                formMain.GetMeshBuilder().UpdateDerivedValues();
                // Must run before the loop, because DistributeInflow takes downspout outlet lists
                // from the index built here.
                IndexDownspouts(formMain.GetMeshBuilder(), obstructionLayer);
                // Cleared so that totals from an earlier run do not carry into this one.
                externalInflows.Clear();
                foreach (long item in ids)
                {
                    TGIS_Shape shape = obstructionLayer.GetShape(item);
                    shape = shape.MakeEditable();
                    double area = GetArea(shape);
                    double inflow = rateFactor * area;
                    DistributeInflow(shape, selector.ShapeQuery, inflow, (TGIS_Shape candidate) => selector.SelectConnectedShapes(candidate));
                }
                ApplyExternalInflows();
            }
        }
        finally
        {
            (selector.ShapeQuery as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Builds downspoutOutlets from the downspouts layer. Each downspout's BuildingFieldName value
    /// names its obstruction, which is resolved to a Uid through a name index of the obstruction
    /// layer, and its ElevationFieldName value is read as the outlet name. Downspouts with a
    /// missing or unknown obstruction are reported and skipped; without a downspouts layer or
    /// shapes the map stays empty.
    /// </summary>
    internal void IndexDownspouts(MeshBuilder meshBuilder, TGIS_LayerVector obstructionLayer)
    {
        string outletField = MeshBuilder.ElevationFieldName;
        string obstructionField = MeshBuilder.BuildingFieldName;
        downspoutOutlets = new Dictionary<long, List<string>>();
        // Set here as well, so this method also works when called outside BuildRainGrid.
        formMain = AppContext.MainForm;
        if (!meshBuilder.TryGetDownspoutsLayer(out var downspoutsLayer))
        {
            return;
        }
        List<long> ids = AppHelpers.GetAllShapeIds(downspoutsLayer);
        if (ids.Count == 0)
        {
            return;
        }
        obstructionIds = VectorLayerExtensions.BuildShapeNameIndex(obstructionLayer);
        for (int i = 0; i < ids.Count; i++)
        {
            TGIS_Shape shape = downspoutsLayer.GetShape(ids[i]);
            shape = shape.MakeEditable();
            string name = AppHelpers.GetShapeFieldString(shape, obstructionField);
            if (string.IsNullOrEmpty(name))
            {
                AddError(string.Format("Obstruction name not defined for downspout (Uid={0}).", shape.Uid));
                continue;
            }
            if (!obstructionIds.TryGetValue(name, out var obstructionId))
            {
                AddError(string.Format(Localizer2.GetLocalizedString("10891"), name, shape.Uid));
                continue;
            }
            // The obstruction's list is created before the outlet name is checked. An obstruction
            // whose downspouts all lack outlet names therefore gets an empty list, which
            // DistributeToOutlets reports as an error.
            List<string> outlets;
            if (downspoutOutlets.TryGetValue(obstructionId, out var existing))
            {
                outlets = existing;
            }
            else
            {
                outlets = new List<string>();
                downspoutOutlets[obstructionId] = outlets;
            }
            name = AppHelpers.GetShapeFieldString(shape, outletField);
            if (string.IsNullOrEmpty(name))
            {
                AddError(string.Format("Outlet name not defined for downspout (Uid={0}).", shape.Uid));
            }
            else
            {
                outlets.Add(name);
            }
        }
    }

    /// <summary>
    /// Returns the position of the shape's Outlet value among MeshBuilder.OptionNames(). The
    /// callers treat -1 as the Outlet value naming a node directly.
    /// </summary>
    internal int GetDownspoutType(TGIS_Shape shape)
    {
        return AppHelpers.IndexOfTrimmedMatch(AppHelpers.GetShapeFieldString(shape, "Outlet"), MeshBuilder.OptionNames());
    }

    /// <summary>
    /// Collects the points an obstruction's rain goes to, following the same type branches as
    /// DistributeInflow. Type 2 uses its downspout outlets, 0 the lowest intersecting cell, 1 every
    /// intersecting cell, and any other type the node named by Outlet. Type 2 consumes the
    /// obstruction's downspout entry, so a later call for the same shape finds no outlets. Types
    /// other than 2 return nothing when no cell intersects.
    /// </summary>
    internal List<TGIS_Point> GetDownspoutPoints(TGIS_Shape shape, ShapeQuadTree shapeQuery, Func<TGIS_Shape, List<long>> selectShapes)
    {
        PointCollector collector = default(PointCollector);
        collector.owner = this;
        collector.points = new List<TGIS_Point>();
        string name;
        int type = GetDownspoutType(shape);
        List<long> ids;
        if (type == 2)
        {
            foreach (string item in TakeDownspoutOutlets(shape))
            {
                AddNodePoint(item, ref collector);
            }
            return collector.points;
        }
        ids = selectShapes(shape);
        if (ids.Count == 0)
        {
            return collector.points;
        }
        if (type == 0)
        {
            name = FindLowestJunction(ids, shapeQuery.Layer);
            AddJunctionPoint(name, ref collector);
        }
        else if (type == 1)
        {
            foreach (long item in ids)
            {
                collector.shape = shapeQuery.Layer.GetShape(item);
                collector.shape = collector.shape.MakeEditable();
                name = AppHelpers.GetShapeFieldString(collector.shape, "JunName");
                AddJunctionPoint(name, ref collector);
            }
        }
        else
        {
            name = AppHelpers.GetShapeFieldString(shape, "Outlet");
            AddNodePoint(name, ref collector);
        }
        return collector.points;
    }

    /// <summary>
    /// Routes one obstruction's inflow by its Outlet type. Types -1 and 2 hand a list of names to
    /// DistributeToOutlets. Types 0 and 1 need at least one intersecting cell and add only to
    /// cellInflows, reporting names that are not found as cells through AddError.
    /// </summary>
    private void DistributeInflow(TGIS_Shape shape, ShapeQuadTree shapeQuery, double inflow, Func<TGIS_Shape, List<long>> selectShapes)
    {
        InflowContext context;
        context.owner = this;
        context.inflow = inflow;
        string notFoundFormat = Localizer2.GetLocalizedString("1881");
        string outlet = AppHelpers.GetShapeFieldString(shape, "Outlet");
        int type = AppHelpers.IndexOfTrimmedMatch(outlet, MeshBuilder.OptionNames());
        context.name = shape.GetField("Name")?.ToString();
        // An Outlet value that matches no option is taken as the name of a single cell or node,
        // which then receives the whole inflow.
        if (type == -1)
        {
            if (string.IsNullOrEmpty(outlet))
            {
                AddError(string.Format(Localizer2.GetLocalizedString("10892"), context.name, shape.Uid));
                return;
            }
            List<string> outletList = new List<string>();
            outletList.Add(outlet);
            DistributeToOutlets(outletList, ref context);
            return;
        }
        if (type == 2)
        {
            List<string> outlets = TakeDownspoutOutlets(shape);
            DistributeToOutlets(outlets, ref context);
            return;
        }
        List<long> ids = selectShapes(shape);
        if (ids.Count == 0)
        {
            return;
        }
        // All of the inflow goes to the lowest-elevation intersecting cell.
        if (type == 0)
        {
            outlet = FindLowestJunction(ids, shapeQuery.Layer);
            if (cellInflows.TryGetValue(outlet, out var cell))
            {
                cell.Inflow = cell.Inflow + context.inflow;
                AddMessage(string.Format(Localizer2.GetLocalizedString("10894"), context.name, outlet));
            }
            else
            {
                AddError(string.Format(notFoundFormat, outlet));
            }
            return;
        }
        if (type == 1)
        {
            int count = 0;
            StringBuilder stringBuilder = new StringBuilder();
            if (ids.Count > 1)
            {
                stringBuilder.AppendLine();
                stringBuilder.Append("\t");
            }
            bool needsSeparator = false;
            // Equal split: an inflow of 0.6 over 3 intersecting cells adds 0.2 to each. A share
            // whose cell name is missing is reported and not added to any cell.
            context.inflow /= ids.Count;
            foreach (long item in ids)
            {
                outlet = AppHelpers.GetShapeFieldString(shapeQuery.Layer.GetShape(item).MakeEditable(), "JunName");
                if (cellInflows.TryGetValue(outlet, out var cell))
                {
                    cell.Inflow = cell.Inflow + context.inflow;
                }
                else
                {
                    AddError(string.Format(notFoundFormat, outlet));
                }
                count++;
                if (needsSeparator)
                {
                    stringBuilder.Append(", ");
                }
                stringBuilder.Append(outlet);
                needsSeparator = true;
                // After every tenth name a new tab-indented line starts, so the logged list wraps
                // at ten names per line.
                if (count % 10 == 0)
                {
                    stringBuilder.AppendLine();
                    stringBuilder.Append("\t");
                    needsSeparator = false;
                }
            }
            AddMessage(string.Format(Localizer2.GetLocalizedString("10895"), ids.Count, context.name, stringBuilder.ToString()));
            stringBuilder.Clear();
        }
    }

    /// <summary>
    /// Writes each external total and activeTimeseriesId onto the node found by name. It then
    /// clears the timeseries field and zeroes the inflow on nodes in layers 1 to 4 that still carry
    /// activeTimeseriesId but received nothing this run. Shapes tagged 2D, 2D_In or 2D_OUT are left
    /// alone.
    /// </summary>
    private void ApplyExternalInflows()
    {
        string notFoundFormat = Localizer2.GetLocalizedString("1881");
        string key;
        TGIS_Shape shape;
        foreach (KeyValuePair<string, double> entry in externalInflows)
        {
            key = entry.Key;
            double value = entry.Value;
            shape = formMain.gclass27_0.method_61(key);
            if (shape != null)
            {
                shape.SetField(timeseriesFieldName, activeTimeseriesId);
                int layerIndex = formMain.GetLayerTypeIndex(shape.Layer);
                // fieldLists is indexed by the shape's own layer type, matching the cache that
                // PrepareLayerFields built for that layer.
                ShapeExtensions.SetFieldValue(shape, inflowFieldName, value, fieldLists[layerIndex], false);
            }
            else
            {
                AddError(string.Format(notFoundFormat, key));
            }
        }
        for (int j = 1; j <= 4; j++)
        {
            if (!(VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, AppConstants.ObjectTypeNames[j]) is TGIS_LayerVector layer))
            {
                continue;
            }
            List<long> nodeIds = VectorLayerExtensions.GetShapeIdsByExpression(layer, "Tag <> '2D' And Tag <> '2D_In' And Tag <> '2D_OUT'");
            for (int k = 0; k < nodeIds.Count; k++)
            {
                shape = layer.GetShape(nodeIds[k]);
                shape = shape.MakeEditable();
                key = ShapeExtensions.GetName(shape);
                if (!externalInflows.ContainsKey(key) && AppHelpers.GetShapeFieldString(shape, timeseriesFieldName) == activeTimeseriesId)
                {
                    shape.SetField(timeseriesFieldName, string.Empty);
                    ShapeExtensions.SetFieldValue(shape, inflowFieldName, 0, fieldLists[j], false);
                }
            }
        }
    }

    /// <summary>
    /// Returns the obstruction's outlet list and removes it from downspoutOutlets, so each list is
    /// handed out at most once; an unknown Uid yields a new empty list.
    /// </summary>
    private List<string> TakeDownspoutOutlets(TGIS_Shape shape)
    {
        List<string> taken = new List<string>();
        if (downspoutOutlets.TryGetValue(shape.Uid, out var outlets))
        {
            taken = outlets;
            downspoutOutlets.Remove(shape.Uid);
        }
        return taken;
    }

    /// <summary>
    /// Returns the area in project units. A metric area is multiplied by 10.76391 square feet per
    /// square metre when the project is US, so 100 becomes 1076.391.
    /// </summary>
    private double GetArea(TGIS_Shape shape)
    {
        double result = AppHelpers.GetShapeArea(shape, out var isMetric);
        if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.US && isMetric)
        {
            result *= 10.76391;
        }
        return result;
    }

    /// <summary>
    /// Starts at double.MaxValue and keeps the first shape with a strictly lower Elevation, so ties
    /// go to the earlier id. If no elevation is lower, the empty string is returned, and callers
    /// then fail to find it as a cell.
    /// </summary>
    private string FindLowestJunction(List<long> ids, TGIS_LayerVector layer)
    {
        double lowest = 1.7976931348623157E+308;
        string result = string.Empty;
        foreach (long item in ids)
        {
            TGIS_Shape shape = layer.GetShape(item);
            shape = shape.MakeEditable();
            double elevation = AppHelpers.GetShapeFieldDouble(shape, "Elevation");
            if (elevation < lowest)
            {
                lowest = elevation;
                result = AppHelpers.GetShapeFieldString(shape, "JunName");
            }
        }
        return result;
    }

    /// <summary>
    /// Overwrites each cell's timeseries and inflow fields with its total from cellInflows; cells
    /// whose shape is not found are skipped without an error.
    /// </summary>
    private void ApplyCellInflows()
    {
        foreach (Downspout cell in cellInflows.Values)
        {
            TGIS_Shape shape = formMain.gclass27_0.method_60(1, cell.Name);
            if (shape != null)
            {
                shape.SetField(timeseriesFieldName, activeTimeseriesId);
                ShapeExtensions.SetFieldValue(shape, inflowFieldName, cell.Inflow, fieldLists[1], false);
            }
        }
    }

    /// <summary>
    /// Creates one entry per cell shape, with its base inflow; a repeated name replaces the earlier
    /// entry.
    /// </summary>
    private Dictionary<string, Downspout> LoadCells(TGIS_LayerVector layer)
    {
        double rateFactor = GetRainRateFactor();
        List<long> ids = AppHelpers.GetAllShapeIds(layer);
        Dictionary<string, Downspout> downspoutsByName = new Dictionary<string, Downspout>();
        foreach (long item in ids)
        {
            Downspout cell = new Downspout(layer.GetShape(item).MakeEditable(), rateFactor);
            downspoutsByName[cell.Name] = cell;
        }
        return downspoutsByName;
    }

    /// <summary>
    /// Returns a rain rate factor multiplied by the project's flow factor; inflow is area times
    /// this. With a flow factor of 1, an SI area of 3600 gives 0.001 and a non-SI area of 43200
    /// gives 1.0.
    /// </summary>
    private double GetRainRateFactor()
    {
        double factor;
        if (formMain.GetProject() != null && formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
        {
            factor = 2.7777777777777776E-07;
        }
        else
        {
            factor = 2.3148148148148147E-05;
        }
        return factor * formMain.GetProject().GetFlowFactor();
    }

    /// <summary>
    /// Scales the series when UnitSystem differs from the project's unitMode, then names it after
    /// the source plus an underscore, the lowercased rain unit keyword and '_hr'. A pulse-only
    /// series is stored under that ID directly, replacing any entry with the same ID. Any other
    /// series goes through CreateStepTimeseries, which appends '_Step' and refuses to replace an
    /// entry that has a different comment.
    /// </summary>
    private void ConvertUnits(ref ConversionContext context)
    {
        if (UnitSystem != context.unitMode)
        {
            context.seriesType.ScaleValues(context.unitFactor);
        }
        if (context.seriesType.HasPulseChangesOnly())
        {
            context.convertedSeries = context.seriesType.ToTTimeseries(true);
            context.convertedSeries.ID = context.sourceSeries.ID + "_" + FieldCatalog.RainUnitKeywords[context.unitMode].ToLower() + "_hr";
            context.convertedSeries.Comment = "Step rainfall (" + FieldCatalog.RainUnitKeywords[context.unitMode].ToLower() + "/hr), Converted from " + context.sourceSeries.ID;
            activeTimeseriesId = context.convertedSeries.ID;
            formMain.GetProject().Lists[22][context.convertedSeries.ID] = context.convertedSeries;
        }
        else
        {
            context.seriesType.ID = context.sourceSeries.ID + "_" + FieldCatalog.RainUnitKeywords[context.unitMode].ToLower() + "_hr";
            context.comment = "Step rainfall (" + FieldCatalog.RainUnitKeywords[context.unitMode].ToLower() + "/hr), Converted from " + context.sourceSeries.ID;
            context.convertedSeries = CreateStepTimeseries(context.seriesType, context.comment);
        }
    }

    /// <summary>
    /// Adds the first vertex of the named cell shape, read while the shape is locked with
    /// TGIS_Lock.Projection; an unknown name adds nothing.
    /// </summary>
    private void AddJunctionPoint(string name, ref PointCollector collector)
    {
        collector.shape = formMain.gclass27_0.method_60(1, name);
        if (collector.shape != null)
        {
            collector.shape.Lock(TGIS_Lock.Projection);
            collector.points.Add(collector.shape.GetPoint(0, 0));
            collector.shape.Unlock();
        }
    }

    /// <summary>
    /// Works like AddJunctionPoint, but looks the shape up with method_61, which is also used to
    /// find outlet and node names elsewhere in this class.
    /// </summary>
    private void AddNodePoint(string name, ref PointCollector collector)
    {
        collector.shape = formMain.gclass27_0.method_61(name);
        if (collector.shape != null)
        {
            collector.shape.Lock(TGIS_Lock.Projection);
            collector.points.Add(collector.shape.GetPoint(0, 0));
            collector.shape.Unlock();
        }
    }

    /// <summary>
    /// Splits the inflow equally across the listed names. A share is added to cellInflows when the
    /// name is a cell and accumulates in externalInflows otherwise. A name listed twice gets two
    /// shares, so 0.9 over outlets A, A and B gives A 0.6 and B 0.3. An empty list is reported as
    /// an error and adds nothing.
    /// </summary>
    private void DistributeToOutlets(List<string> outlets, ref InflowContext context)
    {
        if (outlets.Count == 0)
        {
            AddError(string.Format(Localizer2.GetLocalizedString("10896"), context.name));
            return;
        }
        int count = 0;
        StringBuilder stringBuilder = new StringBuilder();
        if (outlets.Count > 1)
        {
            stringBuilder.AppendLine();
            stringBuilder.Append("\t");
        }
        bool needsSeparator = false;
        context.inflow /= outlets.Count;
        foreach (string item in outlets)
        {
            if (cellInflows.TryGetValue(item, out var cell))
            {
                cell.Inflow = cell.Inflow + context.inflow;
            }
            else if (externalInflows.TryGetValue(item, out var existing))
            {
                externalInflows[item] = existing + context.inflow;
            }
            else
            {
                externalInflows[item] = context.inflow;
            }
            count++;
            if (needsSeparator)
            {
                stringBuilder.Append(", ");
            }
            stringBuilder.Append(item);
            needsSeparator = true;
            if (count % 10 == 0)
            {
                stringBuilder.AppendLine();
                stringBuilder.Append("\t");
                needsSeparator = false;
            }
        }
        AddMessage(string.Format(Localizer2.GetLocalizedString("10897"), count, context.name, stringBuilder.ToString()));
        stringBuilder.Clear();
    }

    private sealed class InflowSelector
    {
        public ShapeQuadTree ShapeQuery;

        /// <summary>
        /// Set from the obstruction layer's coordinate system and passed to BufferPolygon.
        /// </summary>
        public bool IsGeographic;

        public InflowSelector()
        {
        }

        /// <summary>
        /// A polygon is buffered with MeshBuilder.BufferPolygon, and the quad tree returns the ids
        /// of cell shapes that intersect it; any other shape type selects nothing.
        /// </summary>
        internal List<long> SelectConnectedShapes(TGIS_Shape shape)
        {
            if (shape is TGIS_ShapePolygon polygon)
            {
                shape = MeshBuilder.BufferPolygon(polygon, IsGeographic);
                return ShapeQuery.FindIntersectingIds(shape, false, null);
            }
            return new List<long>();
        }
    }

    /// <summary>
    /// Carries the unit mode, factor and series objects between PrepareRainTimeseries and
    /// ConvertUnits; it is passed by ref, so the changes ConvertUnits makes reach the caller.
    /// </summary>
    private struct ConversionContext
    {
        public RainGridBuilder owner;

        public int unitMode;

        public PCSWMM.TimeSeriesType seriesType;

        public float unitFactor;

        public PCSWMM.TTimeseries convertedSeries;

        public PCSWMM.TTimeseries sourceSeries;

        public string comment;
    }

    /// <summary>
    /// Working state for GetDownspoutPoints: shape is overwritten by each lookup, and points
    /// accumulates the results.
    /// </summary>
    private struct PointCollector
    {
        public TGIS_Shape shape;

        public RainGridBuilder owner;

        public List<TGIS_Point> points;
    }

    /// <summary>
    /// Holds one obstruction's name and inflow; the callees divide inflow in place when they split
    /// it.
    /// </summary>
    private struct InflowContext
    {
        public RainGridBuilder owner;

        public string name;

        public double inflow;
    }
}
