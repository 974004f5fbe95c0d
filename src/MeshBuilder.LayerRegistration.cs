/*
 * Keeps a two-dimensional mesh of cell polygons and the conduit, node and auxiliary layers around
 * it in step with the host project. Most entry points first check IsEnabled and the layer-name
 * fields, then act through mainForm, its viewer and the project object lists. Conduit records are
 * rebuilt by indexing cell shapes by junction name and attaching every link tagged Tag2D or
 * TwoDOutTag, and ConnectNetwork is always called before the link list is read. Edit hooks fill
 * names and default fields on inflow, downspout, profile and obstruction layers, and static
 * helpers snap points, clip imported cells and add time series.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PCSWMM;
using PCSWMM.LyrProp;
using TatukGIS.NDK;
using PCSWMM.Scripts;

internal partial class MeshBuilder {
    [DebuggerDisplay("Name: {Name}")]
    internal class JunctionRecord {
        internal string Name;
        internal TGIS_Point Location;
        internal double Width;
        internal double Depth;
        internal int Index;
        internal List<TField> Fields;
        internal TGIS_Point LinkedPoint;
        internal string Label;

        internal JunctionRecord(string name, TGIS_Point location)
        {
            Name = name;
            Location = location;
        }
    }

    /// <summary>
    /// Holds two ids that can be read from outside but set only through the constructor, because
    /// both setters are private.
    /// </summary>
    internal class IdPair {
        private long first;
        private long second;

        internal long GetFirst()
        {
            return first;
        }
        private void SetFirst(long value)
        {
            first = value;
        }
        internal long GetSecond()
        {
            return second;
        }
        private void SetSecond(long value)
        {
            second = value;
        }
        internal IdPair(long firstId, long secondId)
        {
            SetFirst(firstId);
            SetSecond(secondId);
        }
    }

    [DebuggerDisplay("Junction = {JunName}, {AvgWidth}")]
    internal partial class CellShape {
        /// <summary>
        /// Conduits that touch this cell, filled by BuildJunctionIndex through GetConduits for each
        /// end of a Tag2D link whose node name matches JunName.
        /// </summary>
        private List<ConduitLink> Conduits;

        internal long Id;

        /// <summary>
        /// Key used by BuildJunctionIndex to index cells; when two cells share a name, only the
        /// first one is indexed and gets conduits.
        /// </summary>
        internal string JunName;

        /// <summary>
        /// Filled by ComputeAverageWidth, which BuildJunctionIndex runs only after every conduit
        /// has been attached and AssignNodePoints has run.
        /// </summary>
        internal double AvgWidth;

        private string Caption;

        internal TGIS_Shape Shape;

        internal TGIS_ShapeArc Outline;

        internal TGIS_Extent Extent;

        private double Area2;

        private double ReferenceLength;

        private TGIS_Point Centroid;

        private double InvertElevation;

        private bool HasOutflow;

        private bool IsResolved;

        private double GroundElevation;
    }

    #region OPEN

    /// <summary>
    /// Renames the result fields whose short keys are built from a label, first on the cell layer
    /// (four keys) and then on the layer from method_242 (two keys). Old and new keys are paired by
    /// list position. Only keys that really change are renamed or added, at width 32 and precision
    /// 5. After that the layer properties are saved and the table view state is dropped so the grid
    /// shows the new columns. Nothing happens unless results exist and the builder is enabled.
    /// </summary>
    internal void ApplyLabelSettings(string oldLabel, string newLabel)
    {
        if (FormMain.HasResults && IsEnabled)
        {
            List<string> oldKeys = new List<string>();
            List<string> newKeys = new List<string>();
            if (TryGetCellLayer(out TGIS_LayerVector cellLayer))
            {
                oldKeys.Add(ProjectLayerSync.BuildShortFieldKey(MaxLabel, oldLabel));
                oldKeys.Add(ProjectLayerSync.BuildShortFieldKey(AvgLabel, oldLabel));
                oldKeys.Add(ProjectLayerSync.BuildShortFieldKey(MaxMmPrefix, oldLabel));
                oldKeys.Add(ProjectLayerSync.BuildShortFieldKey(AmPrefix, oldLabel));
                newKeys.Add(ProjectLayerSync.BuildShortFieldKey(MaxLabel, newLabel));
                newKeys.Add(ProjectLayerSync.BuildShortFieldKey(AvgLabel, newLabel));
                newKeys.Add(ProjectLayerSync.BuildShortFieldKey(MaxMmPrefix, newLabel));
                newKeys.Add(ProjectLayerSync.BuildShortFieldKey(AmPrefix, newLabel));
                for (int i = 0; i < oldKeys.Count; i++)
                {
                    // An empty new key ends the whole method, so later keys, the save and the
                    // second layer are all skipped.
                    if (string.IsNullOrEmpty(newKeys[i]))
                    {
                        return;
                    }
                    // Skips a key that matches its old form and goes on with the later keys.
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(newKeys[i], oldKeys[i]))
                    {
                        continue;
                    }
                    ProjectLayerSync.RenameOrAddField(cellLayer, oldKeys[i], newKeys[i], 32, 5);
                }
                ProjectFile.SaveLayerProperties(cellLayer, true);
                mainForm.GIStable.RemoveViewState(cellLayer.Name);
            }
            // The key lists are cleared and reused here, so this layer gets only the max and
            // average keys.
            if (method_242(out TGIS_LayerVector resultLayer, out string _))
            {
                oldKeys.Clear();
                oldKeys.Add(ProjectLayerSync.BuildShortFieldKey(MaxLabel, oldLabel));
                oldKeys.Add(ProjectLayerSync.BuildShortFieldKey(AvgLabel, oldLabel));
                newKeys.Clear();
                newKeys.Add(ProjectLayerSync.BuildShortFieldKey(MaxLabel, newLabel));
                newKeys.Add(ProjectLayerSync.BuildShortFieldKey(AvgLabel, newLabel));
                for (int i = 0; i < oldKeys.Count; i++)
                {
                    if (string.IsNullOrEmpty(newKeys[i]))
                    {
                        return;
                    }
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(newKeys[i], oldKeys[i]))
                    {
                        continue;
                    }
                    ProjectLayerSync.RenameOrAddField(resultLayer, oldKeys[i], newKeys[i], 32, 5);
                }
                ProjectFile.SaveLayerProperties(resultLayer, true);
                mainForm.GIStable.RemoveViewState(resultLayer.Name);
            }
        }
    }

    /// <summary>
    /// Runs the checks in a fixed order and stops at the first failure, so later checks never run
    /// (and show nothing) once an earlier one returns false.
    /// </summary>
    internal bool ValidateAll()
    {
        if (!ConfirmDataRange())
        {
            return false;
        }
        if (!ConfirmTimeStep())
        {
            return false;
        }
        if (!ConfirmFullOutput())
        {
            return false;
        }
        if (!ConfirmNoOutput())
        {
            return false;
        }
        if (!ConfirmOptionalStep())
        {
            return false;
        }
        if (!ConfirmReportLinksNodes())
        {
            return false;
        }
        return true;
    }

    #endregion OPEN

    #region DATA TABLE

    /// <summary>
    /// Writes the computed length and geometry fields back to the conduit shapes. A null entities
    /// list updates every conduit. An empty list returns after the index and cell areas are built
    /// but before any shape is written. Otherwise only conduits whose ids appear among the entity
    /// names are updated. ToDictionary throws if two entities share a name.
    /// </summary>
    internal void RefreshLinkRecords(List<PyEntity> entities)
    {
        Dictionary<string, CellShape> cellsByJunction = BuildJunctionIndex(out List<ConduitLink> conduits);
        if (cellsByJunction == null)
        {
            return;
        }
        TryGetCellLayer(out TGIS_LayerVector lyr);
        // Cell areas are applied before any conduit is written.
        ApplyCellAreas(cellsByJunction, lyr);
        Dictionary<string, int> selectedNames;
        if (entities == null)
            selectedNames = null;
        else
        {
            if (entities.Count == 0)
            {
                return;
            }
            selectedNames = entities.ToDictionary(DelegateCache.Instance.SelectName, DelegateCache.Instance.SelectTypeCode);
        }
        // Field lookup runs on the layer registered under AppConstants.ObjectTypeNames[5], limited
        // to the Length and Geom2 columns.
        List<TField> fields = LayerFieldConfig.GetFieldsByNames((TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]), new string[]
        {
                "Length",
                "Geom2"
        });
        foreach (ConduitLink conduit in conduits)
        {
            if (selectedNames == null || selectedNames.ContainsKey(conduit.ConduitId))
            {
                conduit.WriteToShape(fields);
            }
        }
        // The list is reused: the 2D conduits are dropped, and the outlet links collected next go
        // through the same name filter and field write.
        conduits.Clear();
        CollectOutletLinks(conduits);
        foreach (ConduitLink outletConduit in conduits)
        {
            if (selectedNames == null || selectedNames.ContainsKey(outletConduit.ConduitId))
            {
                outletConduit.WriteToShape(fields);
            }
        }
        mainForm.RefreshStatusSafe(true);
    }

    /// <summary>
    /// Builds a dictionary from junction name to cell and returns it, or null when disabled or when
    /// no cell layer exists. The out list is always a new, non-null list, even on those null
    /// returns. Each Tag2D link becomes one ConduitLink that is added to the cells at both of its
    /// ends when those names are found. Node points, average widths and conduit parameters are then
    /// derived in that order, because each step reads what the step before it filled.
    /// </summary>
    private Dictionary<string, CellShape> BuildJunctionIndex(out List<ConduitLink> conduits)
    {
        conduits = new List<ConduitLink>();
        if (!IsEnabled)
        {
            return null;
        }
        if (!TryGetCellLayer(out TGIS_LayerVector cellLayer))
        {
            return null;
        }
        // The network must be connected first so that link Node1 and Node2 names match the current
        // nodes.
        mainForm.GetProject().ConnectNetwork();
        List<CellShape> cells = BuildCellShapes(cellLayer);
        Dictionary<string, CellShape> cellsByJunction = new Dictionary<string, CellShape>();
        foreach (CellShape cell in cells)
        {
            // The first cell seen for a junction name wins; later duplicates are ignored.
            if (!cellsByJunction.ContainsKey(cell.JunName))
            {
                cellsByJunction.Add(cell.JunName, cell);
            }
        }
        foreach (TLink link in mainForm.GetProject().Lists[8].Values.OfType<TLink>())
        {
            if (link.Data[4] == Tag2D)
            {
                ConduitLink conduit = new ConduitLink(link);
                conduits.Add(conduit);
                if (cellsByJunction.TryGetValue(link.Node1, out CellShape startCell))
                {
                    startCell.GetConduits().Add(conduit);
                }
                if (cellsByJunction.TryGetValue(link.Node2, out CellShape endCell))
                {
                    endCell.GetConduits().Add(conduit);
                }
            }
        }
        AssignNodePoints(conduits);
        for (int i = 0; i < cells.Count; i++)
        {
            cells[i].ComputeAverageWidth();
        }
        ComputeConduitParameters(cellsByJunction, conduits);
        return cellsByJunction;
    }

    /// <summary>
    /// Appends a ConduitLink for each TwoDOutTag link whose Node2 is in project list 5 and whose
    /// Node1 is a TNode in list 4. Links are added only when TryComputeNodeAverages succeeds for
    /// that node. The averaged length becomes Depth and the averaged width becomes Span.
    /// </summary>
    private void CollectOutletLinks(List<ConduitLink> conduits)
    {
        mainForm.GetProject().ConnectNetwork();
        foreach (TLink link in mainForm.GetProject().Lists[8].Values.OfType<TLink>())
        {
            if (link.Data[4] == TwoDOutTag && mainForm.GetProject().Lists[5].ContainsKey(link.Node2) && mainForm.GetProject().Lists[4].TryGetValue(link.Node1, out TObject nodeObject))
            {
                TNode tnode = (nodeObject as TNode);
                if (tnode != null && TryComputeNodeAverages(tnode, out double averageLength, out double averageWidth))
                {
                    ConduitLink conduit = new ConduitLink(link);
                    conduits.Add(conduit);
                    conduit.Depth = averageLength;
                    conduit.Span = averageWidth;
                }
            }
        }
    }

    #endregion DATA TABLE

    #region Layer Methods

    /// <summary>
    /// Returns the scenario path that GetScenarioTsbPath maps from the named vector layer's file
    /// path, or null when disabled, when the name is empty, or when no vector layer has that name.
    /// </summary>
    internal string GetLayerFilePath(string layerName)
    {
        if (!IsEnabled)
        {
            return null;
        }
        if (string.IsNullOrEmpty(layerName))
        {
            return null;
        }
        if (mainForm.tgis_ViewerWnd_0.Get(layerName) is TGIS_LayerVector layer)
        {
            string path = layer.Path;
            return mainForm.gclass1_0.GetScenarioTsbPath(path);
        }
        return null;
    }

    /// <summary>
    /// Opens the matching layer files of the other scenarios for the cell, node and conduit layers,
    /// in that order.
    /// </summary>
    internal void RegisterLayerFiles()
    {
        if (!IsEnabled)
        {
            return;
        }
        RegisterLayerFile(CellLayerName);
        RegisterLayerFile(NodeLayerName);
        RegisterLayerFile(ConduitLayerName);
    }

    /// <summary>
    /// For each scenario whose input path differs from the current one (ignoring case and
    /// surrounding spaces), the layer path is mapped into that scenario. The mapped file is opened
    /// through method_12 only if it exists and is not already in the path index. Adding the path to
    /// the index afterwards stops a second scenario that maps to the same file from opening it
    /// again.
    /// </summary>
    private void RegisterLayerFile(string layerName)
    {
        if (string.IsNullOrEmpty(layerName))
        {
            return;
        }
        if (mainForm.tgis_ViewerWnd_0.Get(layerName) is TGIS_LayerVector layer)
        {
            Dictionary<string, int> loadedFiles = mainForm.GetContext().BuildPathIndex();
            string path = layer.Path;
            for (int i = 0; i < mainForm.gclass1_0.Scenarios.Count; i++)
            {
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(mainForm.gclass1_0.Scenarios[i].InputPath, mainForm.gclass1_0.InputFilePath))
                {
                    string tsbPath = mainForm.gclass1_0.Scenarios[i].gclass1_0.GetScenarioTsbPath(path);
                    if (File.Exists(tsbPath) && !loadedFiles.ContainsKey(tsbPath))
                    {
                        PCSWMM.FileType loadedFile;
                        mainForm.GetContext().method_12(tsbPath, false, true, out loadedFile);
                        loadedFiles.Add(tsbPath, i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True only when enabled and the file's vector layer name matches the conduit, node or cell
    /// layer name. The conduit and node names must also be non-empty to count, while the cell name
    /// is compared as it is.
    /// </summary>
    internal bool IsManagedLayer(FileType fileType)
    {
        if (IsEnabled && fileType != null)
        {
            if (fileType.tgis_LayerVector_0 == null)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(ConduitLayerName) && ConduitLayerName == fileType.tgis_LayerVector_0.Name)
            {
                return true;
            }
            if (!string.IsNullOrEmpty(NodeLayerName) && NodeLayerName == fileType.tgis_LayerVector_0.Name)
            {
                return true;
            }
            if (fileType.tgis_LayerVector_0.Name == CellLayerName)
            {
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Each style helper does nothing when the layer or its Params is null. Otherwise it sets a
    /// solid line with no outline in a fixed color; this one and the orange one use width 40, the
    /// green one 60 and the dark red one 30.
    /// </summary>
    internal static void ApplyBlueLineStyle(TGIS_LayerVector layer)
    {
        if (layer?.Params == null)
        {
            return;
        }
        layer.Params.Line.Color = TGIS_Color.FromRGB(51, 102, 255);
        layer.Params.Line.Width = 40;
        layer.Params.Line.OutlineWidth = 0;
        layer.Params.Line.Style = TGIS_PenStyle.Solid;
    }

    internal static void ApplyOrangeLineStyle(TGIS_LayerVector layer)
    {
        if (layer?.Params == null)
        {
            return;
        }
        layer.Params.Line.Color = TGIS_Color.FromRGB(204, 102, 0);
        layer.Params.Line.Width = 40;
        layer.Params.Line.OutlineWidth = 0;
        layer.Params.Line.Style = TGIS_PenStyle.Solid;
    }

    internal static void ApplyGreenLineStyle(TGIS_LayerVector layer)
    {
        if (layer?.Params == null)
        {
            return;
        }
        layer.Params.Line.Color = TGIS_Color.FromRGB(0, 255, 0);
        layer.Params.Line.Width = 60;
        layer.Params.Line.OutlineWidth = 0;
        layer.Params.Line.Style = TGIS_PenStyle.Solid;
    }

    internal static void ApplyDarkRedLineStyle(TGIS_LayerVector layer)
    {
        if (layer?.Params == null)
        {
            return;
        }
        layer.Params.Line.Color = TGIS_Color.FromRGB(128, 0, 0);
        layer.Params.Line.Width = 30;
        layer.Params.Line.OutlineWidth = 0;
        layer.Params.Line.Style = TGIS_PenStyle.Solid;
    }

    #endregion
    #region Rainfall

    /// <summary>
    /// The builder's flag is cleared before the dialog opens, so the grid is built only if the
    /// dialog sets the flag again during this display.
    /// </summary>
    internal void OpenRainOnGridDialog()
    {
        if (!IsEnabled)
        {
            return;
        }
        RainGridBuilder.GetInstance().IsEnabled = false;
        FormRainOnGrid formRainOnGrid = new FormRainOnGrid();
        formRainOnGrid.ShowDialog();
        if (RainGridBuilder.GetInstance().IsEnabled)
        {
            RainGridBuilder.GetInstance().BuildRainGrid();
        }
    }

    #endregion

    #region Apply Inflow
    /// <summary>
    /// Inflows are imported only when the dialog reports that it was applied, and the dialog's
    /// selected-only choice is passed along.
    /// </summary>
    internal void OpenInflowDialog()
    {
        if (!IsEnabled)
        {
            return;
        }
        FormApplyInflow formApplyInflow = new FormApplyInflow();
        formApplyInflow.ShowDialog();
        if (formApplyInflow.IsApplied())
        {
            InflowImporter.GetInstance().ImportInflows(formApplyInflow.IsSelectedOnly());
        }
    }
    #endregion

    #region Layer_Edition

    /// <summary>
    /// True for the inflow, downspouts and profile layer names when enabled; a null name or a
    /// disabled builder gives false.
    /// </summary>
    internal bool IsManagedLayerName(string layerName)
    {
        if (layerName != null && IsEnabled)
        {
            if (!(layerName == InflowLayerName) && !(layerName == GetDownspoutsLayerName()))
            {
                return layerName == ProfileLayerName;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Prepares a layer that has just become editable. Inflow and profile layers get their field
    /// sets from smethod_31 and their shapes named with a prefix. On the downspouts layer, each
    /// shape only gets its missing elevation and building fields filled. Other layers are left
    /// unchanged.
    /// </summary>
    internal void InitializeLayer(TGIS_LayerVector layer)
    {
        if (layer.Name == InflowLayerName)
        {
            smethod_31(layer, (TGIS_ShapeType)ShapeTypeCode, FlowSeriesFields());
            VectorLayerExtensions.NameShapesWithPrefix(layer, "Inflow");
        }
        else if (layer.Name == GetDownspoutsLayerName())
        {
            TGIS_Shape shape;
            foreach (long uid in AppHelpers.GetAllShapeIds(layer))
            {
                shape = layer.GetShape(uid);
                shape = shape.MakeEditable();
                EnsureShapeDefaults(shape);
            }
        }
        else if (layer.Name == ProfileLayerName)
        {
            smethod_31(layer, (TGIS_ShapeType)ShapeTypeCode, NameFields());
            VectorLayerExtensions.NameShapesWithPrefix(layer, "Profile");
        }
    }

    /// <summary>
    /// Unlike EnsureShapeDefaults, both values are assigned even when the fields already hold data.
    /// </summary>
    internal void ResetShapeFields(TGIS_Shape shape)
    {
        AssignPointElevation(shape, null, 0, null);
        AssignNearestElevation(shape, 0, null);
    }

    /// <summary>
    /// Reacts to an edited field. An Outlet change on the obstruction layer only redraws the
    /// viewer. An elevation or building change on the downspouts layer first drops stale tracker
    /// entries and then redraws, and only when a tracker exists.
    /// </summary>
    internal void OnLayerFieldChanged(TGIS_LayerVector layer, string fieldName)
    {
        if (layer != null && IsEnabled)
        {
            if (layer.Name == GetObstructionLayerName())
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Outlet"))
                {
                    mainForm.RefreshViewer();
                }
            }
            else if (layer.Name == GetDownspoutsLayerName() && ProgressTracker != null)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, ElevationFieldName) ||
                    AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, BuildingFieldName))
                {
                    ProgressTracker.RemoveStaleEntries();
                    mainForm.RefreshViewer();
                }
            }
        }
    }

    /// <summary>
    /// A new shape on the inflow, profile or obstruction layer is named only while its name is
    /// empty, and the naming call works on the whole layer rather than on that shape alone.
    /// Downspout shapes get their default fields filled. The obstruction layer uses shape type 32
    /// and the outlet field set instead of ShapeTypeCode.
    /// </summary>
    internal void OnShapeAdded(TGIS_Shape shape)
    {
        if (shape != null && shape.Layer != null && IsEnabled)
        {
            if (shape.Layer.Name == InflowLayerName)
            {
                if (string.IsNullOrEmpty(ShapeExtensions.GetName(shape)))
                {
                    smethod_31(shape.Layer, (TGIS_ShapeType)ShapeTypeCode, FlowSeriesFields());
                    VectorLayerExtensions.NameShapesWithPrefix(shape.Layer, "Inflow");
                }
            }
            else if (shape.Layer.Name == GetDownspoutsLayerName())
            {
                EnsureShapeDefaults(shape);
            }
            else if (shape.Layer.Name == ProfileLayerName)
            {
                if (string.IsNullOrEmpty(ShapeExtensions.GetName(shape)))
                {
                    smethod_31(shape.Layer, (TGIS_ShapeType)ShapeTypeCode, NameFields());
                    VectorLayerExtensions.NameShapesWithPrefix(shape.Layer, "Profile");
                }
            }
            else if (shape.Layer.Name == GetObstructionLayerName() && string.IsNullOrEmpty(ShapeExtensions.GetName(shape)))
            {
                smethod_31(shape.Layer, (TGIS_ShapeType)32, OutletFields());
                VectorLayerExtensions.NameShapesWithPrefix(shape.Layer, ObstructionKey);
            }
        }
    }

    internal void OnLayerOpened(TGIS_LayerVector layer)
    {
        if (layer != null && IsEnabled)
        {
            // Any exception from the tracker cleanup is swallowed, so opening the layer goes on.
            try
            {
                if (layer.Name == GetDownspoutsLayerName() && ProgressTracker != null)
                {
                    ProgressTracker.RemoveStaleEntries();
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Fills only the fields that are empty; values already present are kept.
    /// </summary>
    private void EnsureShapeDefaults(TGIS_Shape shape)
    {
        if (string.IsNullOrEmpty(AppHelpers.GetShapeFieldString(shape, ElevationFieldName)))
        {
            AssignNearestElevation(shape, 0, null);
        }
        if (string.IsNullOrEmpty(AppHelpers.GetShapeFieldString(shape, BuildingFieldName)))
        {
            AssignPointElevation(shape, null, 0, null);
        }
    }

    /// <summary>
    /// Returns the smallest cell size among the cells that meet the shape, or 10 when there is none
    /// or when anything throws. A cell's size is its resolution field, or the square root of its
    /// area when that field is zero or less. For example, one cell with area 25 and no resolution
    /// gives 5, and a second cell with resolution 3 lowers the result to 3.
    /// </summary>
    internal double GetMinCellSize(TGIS_Shape shape)
    {
        double smallestSize = 10;
        try
        {
            if (IsEnabled && TryGetCellLayer(out TGIS_LayerVector cellLayer))
            {
                using (ShapeQuadTree quadTree = new ShapeQuadTree(cellLayer, 0))
                {
                    double minSize = double.MaxValue;
                    List<long> ids = quadTree.FindIntersectingIds(shape, false, null);
                    for (int i = 0; i < ids.Count; i++)
                    {
                        TGIS_Shape cell = cellLayer.GetShape(ids[i]);
                        cell = cell.MakeEditable();
                        double size = AppHelpers.GetShapeFieldDouble(cell, ResolutionField);
                        if (size <= 0.0)
                        {
                            size = Math.Sqrt(cell.Area());
                        }
                        if (size > 0.0 && size < minSize)
                        {
                            minSize = size;
                        }
                    }
                    if (minSize < double.MaxValue)
                    {
                        smallestSize = minSize;
                    }
                }
            }
        }
        catch
        {
        }
        return smallestSize;
    }

    /// <summary>
    /// Looks for a shape within the tolerance and, if none is found, retries within ten times the
    /// tolerance, so 0.5 widens to 5. When skipping is requested, a found shape tagged TwoDInTag is
    /// swapped for the closest untagged shape. The distance is measured from the target's first
    /// vertex, and it stays -1 when nothing is found.
    /// </summary>
    private static TGIS_Shape FindSnapTarget(TGIS_LayerVector layer, TGIS_Point point, double tolerance, bool skipInflowShapes, out double distance, ref NearestCandidate candidate)
    {
        distance = -1;
        TGIS_Shape target = VectorLayerExtensions.LocateShapeAtPoint(layer, point, tolerance);
        if (skipInflowShapes && target != null)
        {
            target = FindClosestShape(layer, target, point, tolerance, ref candidate);
        }
        if (target == null)
        {
            target = VectorLayerExtensions.LocateShapeAtPoint(layer, point, tolerance * 10.0);
            if (skipInflowShapes && target != null)
            {
                target = FindClosestShape(layer, target, point, tolerance * 10.0, ref candidate);
            }
        }
        if (target != null)
        {
            distance = TGIS_Utils.GisPoint2Point(target.GetPoint(0, 0), point);
        }
        return target;
    }

    /// <summary>
    /// Returns the given shape as it is unless its TAG equals TwoDInTag. Otherwise it scans the
    /// square of half-side tolerance around the point, skips other TwoDInTag shapes, and keeps the
    /// one whose first vertex is nearest to candidate.Location. It returns null when every shape in
    /// range is tagged.
    /// </summary>
    private static TGIS_Shape FindClosestShape(TGIS_LayerVector layer, TGIS_Shape shape, TGIS_Point point, double tolerance, ref NearestCandidate candidate)
    {
        if (shape == null)
        {
            return null;
        }
        if (AppHelpers.GetShapeFieldString(shape, "TAG") != TwoDInTag)
        {
            return shape;
        }
        TGIS_Shape closest = null;
        double closestDistance = double.MaxValue;
        TGIS_Extent extent = TatukGIS.NDK.__Global.GisExtent(point.X - tolerance, point.Y - tolerance, point.X + tolerance, point.Y + tolerance);
        for (TGIS_Shape candidateShape = layer.FindFirst(extent); candidateShape != null; candidateShape = layer.FindNext())
        {
            candidateShape = candidateShape.MakeEditable();
            if (AppHelpers.GetShapeFieldString(candidateShape, "TAG") == TwoDInTag)
            {
                continue;
            }
            double distance = TGIS_Utils.GisPoint2Point(candidateShape.GetPoint(0, 0), candidate.Location);
            if (distance < closestDistance)
            {
                closest = candidateShape;
                closestDistance = distance;
            }
        }
        return closest;
    }

    /// <summary>
    /// Replaces each point with any group vertex closer than indexed.Value. When several vertices
    /// are in range, the last one checked wins, not the nearest. After any change, the shape is
    /// rebuilt and unioned with the polygon. The polygon takes that geometry and true is returned
    /// only when the union has exactly one part; context.Shape keeps the union result even when
    /// false is returned.
    /// </summary>
    private static bool SnapPointsToVertices(List<TGIS_Point> points, ref IndexedValue indexed, ref PolygonMergeContext context)
    {
        bool result = false;
        for (int i = 0; i < points.Count; i++)
        {
            for (int j = 0; j < context.PointGroups[indexed.Index].Count; j++)
            {
                if (TGIS_Utils.GisPoint2Point(points[i], context.PointGroups[indexed.Index][j]) < indexed.Value)
                {
                    points[i] = context.PointGroups[indexed.Index][j];
                    result = true;
                }
            }
        }
        if (result)
        {
            AppHelpers.SetShapePoints(context.Shape, points.ToArray());
            context.Shape = ShapeExtensions.Union(context.Polygon, context.Shape, null);
            if (context.Shape != null && context.Shape.GetNumParts() == 1)
            {
                context.Polygon.CopyGeometry(context.Shape);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds one source shape as a mesh cell and then deletes the source by the uid read at the
    /// start, since the shape variable is later replaced. A shape fully inside the polygon is added
    /// whole. Otherwise it is clipped, and when the clip is empty the count goes up and the source
    /// is kept.
    /// </summary>
    private void ImportShapeAsCell(TGIS_Shape shape, ref CellBuildState2 state)
    {
        long uid = shape.Uid;
        state.Key = AppHelpers.GetShapeFieldString(shape, StyleField);
        state.Tag = shape.GetField(ResolutionField);
        state.IsEnabled = ShapeExtensions.ContainsShape(state.Polygon, shape);
        state.Prefix = AppHelpers.GetShapeFieldString(shape, "InvertElev");

        double elev = AppHelpers.ParseDoubleOrZero(state.Prefix);

        if (state.IsEnabled)
        {
            state.Suffix = ShapeExtensions.GetName(shape);
            shape = py2DCreateMesh_0.AddCell(shape);
            state.IsClosed = false;
        }
        else
        {
            state.Tolerance = shape.Area();
            state.Shape = state.Polygon.Intersection(shape, true);
            if (state.Shape == null)
            {
                state.Count++;
                return;
            }
            state.Distance2 = state.Shape.Area();
            state.Suffix = ShapeExtensions.GetName(shape);
            // Area comparison decides whether to keep the clipped piece: a source of area 100
            // whose part inside is 60 adds the 60 piece and marks it closed, while equal areas add
            // the source unchanged.
            if (Math.Abs(state.Tolerance - state.Distance2) > 1E-10)
            {
                shape = py2DCreateMesh_0.AddCell(state.Shape);
                state.IsClosed = true;
            }
            else
            {
                shape = py2DCreateMesh_0.AddCell(shape);
                state.IsClosed = false;
            }
        }
        if (shape == null)
        {
            state.Count++;
            return;
        }
        shape = shape.MakeEditable();
        state.Shape = state.Topology.FixShape(shape, true);
        state.Limit = state.Shape.GetNumPoints();
        // The topology-fixed geometry replaces the cell only when it still has more than two
        // points and has fewer points than before.
        if (state.Limit > 2 && state.Limit < shape.GetNumPoints())
        {
            shape.CopyGeometry(state.Shape);
        }
        if (state.IsForced)
        {
            state.Limit = shape.GetNumParts();
            if (state.Limit > 1)
            {
                MergeOverlappingParts(shape);
            }
        }
        // A cell named "*" is renamed by NameFunc, using the parsed invert elevation, only when
        // mesh building is limited to the selection and the cell meets the clip polygon.
        if (state.Suffix == "*" && py2DCreateMesh_0.SelectedOnly && state.NameFunc != null)
        {
            state.Shape = ShapeExtensions.Intersect(AppHelpers.SharedTopology(), py2DCreateMesh_0.ClipPolygon, shape, false);
            if (state.Shape != null && !IsEmptyShape(state.Shape))
            {
                state.Suffix = state.NameFunc(shape, elev);
            }
        }
        // The display name gets an S prefix, so suffix 12 becomes S12, while the junction field
        // keeps the bare suffix.
        shape.SetField("Name", "S" + state.Suffix);
        shape.SetField(JunctionNameField, state.Suffix);
        shape.SetField(ElevationField, state.Prefix);
        shape.SetField(StyleField, state.Key);
        shape.SetField(ResolutionField, state.Tag);
        // Only clipped cells are recorded with their position in UidIndex.
        if (state.IsClosed)
        {
            state.UidIndex.Add(shape.Uid, state.Position);
        }
        state.Layer.Delete(uid);
    }

    /// <summary>
    /// Checks every vertex of every part, not just the ends. A vertex moves onto the arc only when
    /// its distance is above zero and below state.Length, so vertices already on the arc stay put.
    /// The parts are written back only if at least one vertex moved.
    /// </summary>
    private static void SnapArcEndpoints(TGIS_Shape shape, ref ArcSnapState state)
    {
        List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
        bool changed = false;
        for (int i = 0; i < parts.Length; i++)
        {
            for (int j = 0; j < parts[i].Count; j++)
            {
                TGIS_Point value = parts[i][j];
                double distance = state.Arc.Distance(value, 0);
                if (distance < state.Length && distance > 0.0)
                {
                    value = ShapeExtensions.FindSnapPoint(state.Arc, parts[i][j], state.Length, out bool snapped, out double _);
                    if (snapped)
                    {
                        parts[i][j] = value;
                        changed = true;
                    }
                }
            }
        }
        if (changed)
        {
            AppHelpers.SetShapeParts(shape, parts);
        }
    }

    /// <summary>
    /// Adds a loaded series for the cell at options.Mode to FunctionKind, with the cell's X
    /// coordinates as values against the shared time array.
    /// </summary>
    private void AddFirstSeries(ref ImportOptions options)
    {
        TimeSeriesType timeSeriesType = new TimeSeriesType();
        timeSeriesType.ID = Cells[options.Mode].Name;
        timeSeriesType.Fn = options.FunctionKind;
        options.FunctionKind.Locations.Add(timeSeriesType);
        timeSeriesType.Time = options.Format.TimeArray;
        timeSeriesType.Value = Cells[options.Mode].XCoordinates;
        timeSeriesType.IsLoaded = true;
    }

    /// <summary>
    /// Adds the same cell's Y coordinates as a series under FallbackFunction, using the same time
    /// array as AddFirstSeries.
    /// </summary>
    private void AddSecondSeries(ref ImportOptions options)
    {
        TimeSeriesType timeSeriesType = new TimeSeriesType();
        timeSeriesType.ID = Cells[options.Mode].Name;
        timeSeriesType.Fn = options.FallbackFunction;
        options.FallbackFunction.Locations.Add(timeSeriesType);
        timeSeriesType.Time = options.Format.TimeArray;
        timeSeriesType.Value = Cells[options.Mode].YCoordinates;
        timeSeriesType.IsLoaded = true;
    }
    #endregion
}
