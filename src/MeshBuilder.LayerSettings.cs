/*
 * Keeps track of the named layers that a 2D mesh setup depends on. Its methods look those layers
 * up in the GIS viewer and make sure each one has the fields it needs, asking the user before
 * adding any, and they write the layer names to project records. It can also remove the "2D cells"
 * layer together with its file and tables. For point layers it fills blank fields from nearby
 * polygons and shapes, it thins elevation points with a bucket grid, and it unions a list of
 * shapes into one. All the TryGet methods return false while IsEnabled is false, so the enabled
 * flag and the layer-name properties are the shared state that everything else reads. Callers that
 * process a layer first obtain it through the matching TryGet method, which also adds any missing
 * fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;
using PCSWMM.LyrProp;
using PCSWMM.Properties;
using PCSWMM.Utility;

internal partial class MeshBuilder
{
    /// <summary>
    /// Shows a task dialog with two command links, ids 0 and 1, and takes a result of 2 as cancel.
    /// On cancel it returns false and no layer is touched. Otherwise it passes the chosen id to
    /// ProcessCellLayer as the mode and collects that call's log lines. It returns true whenever a
    /// link was chosen, even if ProcessCellLayer found no cell layer and did nothing.
    /// </summary>
    internal bool ShowRunChoiceDialog(string title, Form owner)
    {
        LogWriter logWriter = new LogWriter();
        TaskDialog dialog = new TaskDialog(owner);
        dialog.AddCommandLink(0, Resources.CancelOpen, Localizer2.GetLocalizedString("1771"), Localizer2.GetLocalizedString("1772"));
        dialog.AddCommandLink(1, Resources.greenCheckMark48, Localizer2.GetLocalizedString("1773"), Localizer2.GetLocalizedString("1774"));
        dialog.Configure(title, Localizer2.GetLocalizedString("1775"), string.Empty, (TaskDialogButtons)2, 0);
        int choice = dialog.Run();
        if (choice == 2)
        {
            return false;
        }
        // The builder must be set before the WriteLine delegate is used, because every log line
        // ProcessCellLayer writes is appended to it.
        logWriter.Builder = new StringBuilder();
        Action<string> writeLog = new Action<string>(logWriter.WriteLine);
        ProcessCellLayer(choice, writeLog);
        string logText = logWriter.Builder.ToString();
        // The main log gets an entry only when at least one line was written, so a run that
        // changes nothing leaves no blank entry.
        if (!string.IsNullOrEmpty(logText))
        {
            mainForm.WriteLogMessage(logText, title);
        }
        return true;
    }
    /// <summary>
    /// Returns at once when TryGetCellLayer fails, which happens when the builder is disabled, "2D
    /// cells" is missing, or that layer is not a polygon layer. Mode 0 and mode 1 call
    /// ClearMeshLayers with different arguments. Any other mode skips the clearing, but the cells
    /// layer, its file and its tables are still removed.
    /// </summary>
    internal void ProcessCellLayer(int mode, Action<string> log)
    {
        TatukGIS.NDK.TGIS_LayerVector cellLayer;
        if (!mainForm.GetMeshBuilder().TryGetCellLayer(out cellLayer))
        {
            return;
        }
        // Keys compare case-insensitively, so two layer names that differ only in case map to the
        // same entry.
        Dictionary<string, int> links = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        if (mode == 0)
        {
            mainForm.GetMeshBuilder().ClearMeshLayers(cellLayer, log, false, links, true);
        }
        else if (mode == 1)
        {
            mainForm.GetMeshBuilder().ClearMeshLayers(cellLayer, log, true, null, false);
        }
        // The layer is removed from the viewer and the gallery and view are refreshed before the
        // file is deleted.
        mainForm.GisViewer.Delete("2D cells");
        mainForm.layerCtrl.LayerList.RefreshGallery();
        mainForm.RefreshViewer();
        // The enabled flag is saved here so the finally block can restore it even if removing or
        // deleting the file throws.
        bool wasEnabled = mainForm.ModelBridge.MeshBuilder.IsEnabled;
        // Any exception from looking up, detaching or deleting the file is swallowed. The table
        // drop after this block runs in every case.
        try
        {
            mainForm.ModelBridge.MeshBuilder.IsEnabled = false;
            PCSWMM.FileType fileType = mainForm.FindFileTypeByLayer(cellLayer);
            if (fileType != null)
            {
                fileType.MapLayer = null;
                mainForm.Graph.RemoveFile(fileType);
                File.Delete(fileType.FilePath);
            }
        }
        catch
        {
        }
        finally
        {
            mainForm.ModelBridge.MeshBuilder.IsEnabled = wasEnabled;
        }
        mainForm.Project.DropLayerTables("2D cells");
    }
    /// <summary>
    /// Does three things in order. It backfills one field on the bounding layer, makes sure the
    /// cells layer exists, and brings the node layer's fields up to date. A name that is empty, or
    /// that finds no layer in the viewer, skips its own step only.
    /// </summary>
    private void ApplyLayerSettings()
    {
        if (!string.IsNullOrEmpty(this.LayerName))
        {
            TGIS_LayerVector boundingLayer = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.LayerName);
            if (boundingLayer != null && this.mainForm.LayerSynchronizer != null)
            {
                // Only the entry at index 3 of SampleFields is checked and added here, and the
                // other entries are left as they are. A newly added numeric field (width 8, no
                // decimals) is set to "3" on every existing shape.
                string fieldName = MeshBuilder.SampleFields()[3].Name;
                if (!this.mainForm.LayerSynchronizer.HasField(boundingLayer, fieldName))
                {
                    boundingLayer.AddField(fieldName, TGIS_FieldType.Number, 8, 0);
                    List<long> shapeIds = AppHelpers.GetAllShapeIds(boundingLayer);
                    for (int i = 0; i < shapeIds.Count; i++)
                    {
                        boundingLayer.GetShape(shapeIds[i]).MakeEditable().SetField(fieldName, "3");
                    }
                    // The layer is saved only when at least one shape was written. A layer with no
                    // shapes keeps the new field in memory only.
                    if (shapeIds.Count > 0)
                    {
                        ProjectFile.SaveLayerSafely(boundingLayer);
                    }
                }
            }
        }
        this.EnsureCellLayer();
        if (!string.IsNullOrEmpty(this.NodeLayerName))
        {
            TGIS_LayerVector nodeLayer = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.NodeLayerName);
            if (nodeLayer != null)
            {
                // Old field names are migrated first, so the AddMissingFields calls that follow do
                // not add a second field next to one that was only renamed.
                LayerFieldMigrator migrator = new LayerFieldMigrator();
                migrator.ProcessLayer(nodeLayer);
                MeshBuilder.AddMissingFields(nodeLayer, TGIS_ShapeType.Point, MeshBuilder.HeadFields());
                MeshBuilder.AddMissingFields(nodeLayer, TGIS_ShapeType.Point, this.ExtraWseFields);
                // The attribute table is reloaded so it shows the fields that were just added.
                this.mainForm.GIStable.ReloadLayer(((TGIS_Layer)nodeLayer).Name);
            }
        }
    }
    /// <summary>
    /// Clears every layer name, including the two that are set through setter methods, and disables
    /// the builder. The tracker releases its snapshot before the reference to it is dropped.
    /// </summary>
    public void ResetState()
    {
        this.IsEnabled = false;
        this.LayerName = null;
        this.SetObstructionLayerName(null);
        this.PointsLayerName = null;
        this.EdgeLayerName = null;
        this.OutLayerName = null;
        this.CenterLineLayerName = null;
        this.DemLayerName = null;
        this.CustomLayerName = null;
        this.ConduitLayerName = null;
        this.BreaklineLayerName = null;
        this.NodeLayerName = null;
        this.InflowLayerName = null;
        this.SetDownspoutsLayerName(null);
        this.ProfileLayerName = null;
        this.NeedsRefresh = false;
        this.Cells.Clear();
        if (this.ProgressTracker != null)
        {
            this.ProgressTracker.ReleaseSnapshot();
        }
        this.ProgressTracker = null;
    }
    /// <summary>
    /// Does nothing while the builder is disabled. If "2D cells" already exists as a
    /// PcswmmVectorLayer, only its fields are prepared. A layer with that name of any other type is
    /// deleted and then created again by ShowGridCells. If no such layer exists, it is created the
    /// same way, and ReorderCellLayer runs after either creation.
    /// </summary>
    internal void EnsureCellLayer()
    {
        if (!this.IsEnabled)
        {
            return;
        }
        TGIS_Layer existingLayer = VectorLayerExtensions.FindLayerByName(this.mainForm.GisViewer, "2D cells");
        PcswmmVectorLayer cellLayer = existingLayer as PcswmmVectorLayer;
        if (cellLayer != null)
        {
            this.PrepareLayerFields(cellLayer);
            return;
        }
        if (existingLayer != null)
        {
            this.mainForm.DeleteLayerByName("2D cells");
        }
        ProjectFile.ShowGridCells();
        this.ReorderCellLayer();
    }
    /// <summary>
    /// Writes one record per configured layer under the given category. "2DModeling" is always
    /// written as the bool's text ("True" or "False"). Every other key is written only when its
    /// name is non-empty, so a missing record means the layer was never set. Several keys do not
    /// match their property names, for example "Hydrograph layer" holds ConduitLayerName, "WSE
    /// layer" holds NodeLayerName and "Elevations" holds CustomLayerName, so code that reads these
    /// records must use the same keys. An exception is written to the console, and any records
    /// added before it stay in the project.
    /// </summary>
    public void SaveSettings(ProjectFile project, int category)
    {
        try
        {
            if (project == null)
            {
                return;
            }
            project.AddRecord(category, "2DModeling", this.IsEnabled.ToString());
            if (!string.IsNullOrEmpty(this.LayerName))
            {
                project.AddRecord(category, "Bounding", this.LayerName);
            }
            if (!string.IsNullOrEmpty(this.GetObstructionLayerName()))
            {
                project.AddRecord(category, "Obstruction", this.GetObstructionLayerName());
            }
            if (!string.IsNullOrEmpty(this.PointsLayerName))
            {
                project.AddRecord(category, "Points", this.PointsLayerName);
            }
            if (!string.IsNullOrEmpty(this.EdgeLayerName))
            {
                project.AddRecord(category, "Edge layer", this.EdgeLayerName);
            }
            if (!string.IsNullOrEmpty(this.OutLayerName))
            {
                project.AddRecord(category, "Out layer", this.OutLayerName);
            }
            if (!string.IsNullOrEmpty(this.CenterLineLayerName))
            {
                project.AddRecord(category, "CenterLine", this.CenterLineLayerName);
            }
            if (!string.IsNullOrEmpty(this.DemLayerName))
            {
                project.AddRecord(category, "DEM layer", this.DemLayerName);
            }
            if (!string.IsNullOrEmpty(this.CustomLayerName))
            {
                project.AddRecord(category, "Elevations", this.CustomLayerName);
            }
            if (!string.IsNullOrEmpty(this.ConduitLayerName))
            {
                project.AddRecord(category, "Hydrograph layer", this.ConduitLayerName);
            }
            if (!string.IsNullOrEmpty(this.BreaklineLayerName))
            {
                project.AddRecord(category, "Breakline layer", this.BreaklineLayerName);
            }
            if (!string.IsNullOrEmpty(this.NodeLayerName))
            {
                project.AddRecord(category, "WSE layer", this.NodeLayerName);
            }
            if (!string.IsNullOrEmpty(this.InflowLayerName))
            {
                project.AddRecord(category, "Inflow layer", this.InflowLayerName);
            }
            if (!string.IsNullOrEmpty(this.GetDownspoutsLayerName()))
            {
                project.AddRecord(category, "Downspouts layer", this.GetDownspoutsLayerName());
            }
            if (!string.IsNullOrEmpty(this.ProfileLayerName))
            {
                project.AddRecord(category, "Profile layer", this.ProfileLayerName);
            }
        }
        catch(Exception valueError)
        {
            Console.Write(valueError.ToString());
        }
    }
    /// <summary>
    /// Returns false for a null layer or a layer that is not a point layer. The first loop stops at
    /// the first ReadOnlyFields entry the layer lacks. If the loop runs to the end, every field is
    /// present and the method returns true without asking. Otherwise the user is asked once. "No"
    /// returns false with nothing added, and "Yes" adds only the missing fields while leaving
    /// existing ones as they are. Exceptions are shown in an error dialog and give false.
    /// </summary>
    internal static bool EnsurePointFields(TGIS_LayerVector layer)
    {
        try
        {
            if (layer != null && layer.DefaultShapeType == TGIS_ShapeType.Point)
            {
                int fieldIndex = 0;
                while (fieldIndex < MeshBuilder.ReadOnlyFields().Length)
                {
                    string stringTo = MeshBuilder.ReadOnlyFields()[fieldIndex].Name;
                    if (layer.FindFieldInternal(stringTo) < 0)
                    {
                        break;
                    }
                    fieldIndex++;
                }
                if (fieldIndex < MeshBuilder.ReadOnlyFields().Length)
                {
                    if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("1879") + Localizer2.GetLocalizedString("540"), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
                    {
                        return false;
                    }
                    fieldIndex = 0;
                    while (fieldIndex < MeshBuilder.ReadOnlyFields().Length)
                    {
                        FieldCatalog.FieldDefinition field = MeshBuilder.ReadOnlyFields()[fieldIndex];
                        string stringTo = field.Name;
                        if (layer.FindFieldInternal(stringTo) < 0)
                        {
                            layer.AddField(stringTo, field.FieldType, field.Width, field.Decimals);
                        }
                        fieldIndex++;
                    }
                }
                return true;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    /// <summary>
    /// Works the same way as EnsurePointFields, but for polygon layers, with SampleFields as the
    /// field list and a different prompt text.
    /// </summary>
    internal static bool EnsureBoundingFields(TGIS_LayerVector layer)
    {
        try
        {
            if (layer != null && layer.DefaultShapeType == TGIS_ShapeType.Polygon)
            {
                int fieldIndex = 0;
                while (fieldIndex < MeshBuilder.SampleFields().Length)
                {
                    string stringTo = MeshBuilder.SampleFields()[fieldIndex].Name;
                    if (layer.FindFieldInternal(stringTo) < 0)
                    {
                        break;
                    }
                    fieldIndex++;
                }
                if (fieldIndex < MeshBuilder.SampleFields().Length)
                {
                    if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("1880") + Localizer2.GetLocalizedString("540"), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
                    {
                        return false;
                    }
                    fieldIndex = 0;
                    while (fieldIndex < MeshBuilder.SampleFields().Length)
                    {
                        FieldCatalog.FieldDefinition field = MeshBuilder.SampleFields()[fieldIndex];
                        string stringTo = field.Name;
                        if (layer.FindFieldInternal(stringTo) < 0)
                        {
                            layer.AddField(stringTo, field.FieldType, field.Width, field.Decimals);
                        }
                        fieldIndex++;
                    }
                }
                return true;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    /// <summary>
    /// Returns true only when the builder is enabled, the layer named PointsLayerName exists and is
    /// a point layer, and its read-only fields are present or the user agreed to add them. A
    /// missing layer reaches EnsurePointFields as null and gives false. A layer that is not a
    /// vector layer throws at the cast, and the exception is reported through the error dialog.
    /// </summary>
    internal bool TryGetPointsLayer(out TGIS_LayerVector layer)
    {
        layer = null;
        if (!this.IsEnabled)
        {
            return false;
        }
        try
        {
            TGIS_LayerVector candidate = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.PointsLayerName);
            if (!MeshBuilder.EnsurePointFields(candidate))
            {
                return false;
            }
            layer = candidate;
            return layer != null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    /// <summary>
    /// Follows the same pattern as TryGetPointsLayer, using LayerName, a polygon shape type and the
    /// SampleFields list.
    /// </summary>
    internal bool TryGetBoundingLayer(out TGIS_LayerVector layer)
    {
        layer = null;
        if (!this.IsEnabled)
        {
            return false;
        }
        try
        {
            TGIS_LayerVector candidate = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.LayerName);
            if (!MeshBuilder.EnsureBoundingFields(candidate))
            {
                return false;
            }
            layer = candidate;
            return layer != null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    internal bool TryGetObstructionLayer(out TGIS_LayerVector layer)
    {
        layer = null;
        if (!this.IsEnabled)
        {
            return false;
        }
        try
        {
            TGIS_LayerVector candidate;
            // An empty obstruction name returns false before the viewer is queried. The layer must
            // be a polygon layer carrying OutletFields, and missing fields are added only with the
            // user's consent.
            if (string.IsNullOrEmpty(this.GetObstructionLayerName()))
            {
                return false;
            }
            candidate = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.GetObstructionLayerName());
            if (!MeshBuilder.EnsureLayerFields(candidate, TGIS_ShapeType.Polygon, MeshBuilder.OutletFields(), Localizer2.GetLocalizedString("1702")))
            {
                return false;
            }
            layer = candidate;
            return layer != null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    internal bool TryGetInflowLayer(out TGIS_LayerVector layer)
    {
        layer = null;
        if (!this.IsEnabled)
        {
            return false;
        }
        try
        {
            // The layer's shape type must equal the value given by ShapeTypeCode, and it must
            // carry FlowSeriesFields.
            TGIS_LayerVector candidate = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.InflowLayerName);
            if (!MeshBuilder.EnsureLayerFields(candidate, (TGIS_ShapeType)ShapeTypeCode, MeshBuilder.FlowSeriesFields(), Localizer2.GetLocalizedString("10854")))
            {
                return false;
            }
            layer = candidate;
            return layer != null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    internal bool TryGetProfileLayer(out TGIS_LayerVector layer)
    {
        layer = null;
        if (!this.IsEnabled)
        {
            return false;
        }
        try
        {
            // Same check as the inflow layer, with NameFields as the field list and a different
            // prompt.
            TGIS_LayerVector candidate = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.ProfileLayerName);
            if (!MeshBuilder.EnsureLayerFields(candidate, (TGIS_ShapeType)ShapeTypeCode, MeshBuilder.NameFields(), Localizer2.GetLocalizedString("10856")))
            {
                return false;
            }
            layer = candidate;
            return layer != null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    internal bool TryGetDownspoutsLayer(out TGIS_LayerVector layer)
    {
        layer = null;
        if (!this.IsEnabled)
        {
            return false;
        }
        try
        {
            TGIS_LayerVector candidate;
            // An empty downspouts name returns false before the viewer is queried. The layer must
            // be a point layer carrying BuildingFields.
            if (string.IsNullOrEmpty(this.GetDownspoutsLayerName()))
            {
                return false;
            }
            candidate = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.GetDownspoutsLayerName());
            if (!MeshBuilder.EnsureLayerFields(candidate, TGIS_ShapeType.Point, MeshBuilder.BuildingFields(), Localizer2.GetLocalizedString("10855")))
            {
                return false;
            }
            layer = candidate;
            return layer != null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    /// <summary>
    /// Does nothing unless the downspouts layer is available. The building field is filled first
    /// and then the elevation field. Each step only writes points whose target field is blank, so
    /// values set by hand are never overwritten.
    /// </summary>
    internal void UpdateDerivedValues()
    {
        TGIS_LayerVector downspoutLayer;
        if (!this.TryGetDownspoutsLayer(out downspoutLayer))
        {
            return;
        }
        this.AssignObstructionValues(downspoutLayer);
        this.AssignDownspoutElevations(downspoutLayer);
    }
    /// <summary>
    /// Deletes nothing. When the name index built from the layer has fewer entries than the layer
    /// has shapes, the layer's shapes are renamed with the prefix "Obstruction". This keeps the
    /// names that AssignPointElevation copies into point fields distinct.
    /// </summary>
    private void RemoveExtraObstructions(TGIS_LayerVector layer)
    {
        List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
        if (VectorLayerExtensions.BuildShapeNameIndex(layer).Count < shapeIds.Count)
        {
            VectorLayerExtensions.NameShapesWithPrefix(layer, "Obstruction");
        }
    }
    /// <summary>
    /// Ends quietly if the obstruction layer cannot be obtained, and that may prompt the user to
    /// add fields. The tolerance and the matching field list are worked out once here and reused
    /// for every point instead of once per point.
    /// </summary>
    private void AssignObstructionValues(TGIS_LayerVector layer)
    {
        TGIS_LayerVector obstructionLayer;
        if (!this.TryGetObstructionLayer(out obstructionLayer))
        {
            return;
        }
        this.RemoveExtraObstructions(obstructionLayer);
        List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
        if (shapeIds.Count == 0)
        {
            return;
        }
        double tolerance = VectorLayerExtensions.GetAverageCellSize(obstructionLayer);
        string stringTo = MeshBuilder.BuildingFieldName;
        List<TField> fields = VectorLayerExtensions.GetMatchingTFields(layer, stringTo);
        for (int i = 0; i < shapeIds.Count; i++)
        {
            TGIS_Shape point = layer.GetShape(shapeIds[i]);
            point = point.MakeEditable();
            // Only points whose building field is empty are looked up.
            if (string.IsNullOrEmpty(AppHelpers.GetShapeFieldString(point, stringTo)))
            {
                this.AssignPointElevation(point, obstructionLayer, tolerance, fields);
            }
        }
    }
    /// <summary>
    /// Copies the name of the obstruction polygon found at the shape's first vertex into the
    /// shape's building field. The optional parameters let a caller pass just a shape. In that case
    /// the obstruction layer, tolerance and field list are looked up here, and a missing
    /// obstruction layer ends the call with nothing written.
    /// </summary>
    private void AssignPointElevation(TGIS_Shape shape, TGIS_LayerVector obstructionLayer = null, double tolerance = 0.0, List<TField> fields = null)
    {
        string stringTo = MeshBuilder.BuildingFieldName;
        if (obstructionLayer == null)
        {
            if (!this.TryGetObstructionLayer(out obstructionLayer))
            {
                return;
            }
            tolerance = VectorLayerExtensions.GetAverageCellSize(obstructionLayer);
            fields = VectorLayerExtensions.GetMatchingTFields(shape.Layer, stringTo);
        }
        TGIS_Point location = shape.GetPoint(0, 0);
        TGIS_Shape obstruction = VectorLayerExtensions.LocateShapeAtPoint(obstructionLayer, location, tolerance);
        if (obstruction != null)
        {
            string oldValue = AppHelpers.GetShapeFieldString(shape, stringTo);
            obstruction = obstruction.MakeEditable();
            string obstructionName = ShapeExtensions.GetName(obstruction);
            // The field is written only when the name changes, so repeated runs cause no edits,
            // tracker updates or redraws. The tracker receives the obstruction's uid together with
            // the value the shape held before.
            if (oldValue != obstructionName)
            {
                ShapeExtensions.SetFieldValue(shape, stringTo, obstructionName, fields, false);
                if (this.ProgressTracker != null)
                {
                    this.ProgressTracker.UpdateCacheKey(obstruction.Uid, oldValue);
                    this.mainForm.RefreshViewer();
                }
            }
        }
    }
    /// <summary>
    /// Finds the closest shape within tolerance across the layers at ObjectTypeNames indices 1 to 4
    /// and writes its name into the shape's elevation field. When tolerance comes in as 0, it is
    /// taken from the average cell size of the index 1 layer and then kept for indices 2 to 4,
    /// because it is no longer 0.
    /// </summary>
    private void AssignNearestElevation(TGIS_Shape shape, double tolerance = 0.0, List<TField> fields = null)
    {
        string stringTo = MeshBuilder.ElevationFieldName;
        if (fields == null)
        {
            fields = VectorLayerExtensions.GetMatchingTFields(shape.Layer, stringTo);
        }
        TGIS_Shape nearest = null;
        MeshBuilder.NearestCandidate candidate;
        candidate.Location = shape.GetPoint(0, 0);
        double nearestDistance = double.MaxValue;
        for (int i = 1; i <= 4; i++)
        {
            TGIS_LayerVector layer = (TGIS_LayerVector)this.mainForm.GisViewer.Get(AppConstants.ObjectTypeNames[i]);
            if (tolerance == 0.0)
            {
                tolerance = VectorLayerExtensions.GetAverageCellSize(layer);
            }
            double distance;
            // Only the index 1 layer is searched with the boolean flag set, and candidate is
            // passed by reference so FindSnapTarget can update it. Because the comparison is
            // strictly less than, a tie goes to the layer with the lower index.
            TGIS_Shape target = MeshBuilder.FindSnapTarget(layer, candidate.Location, tolerance, i == 1, out distance, ref candidate);
            if (target != null && distance < nearestDistance)
            {
                nearest = target;
                nearestDistance = distance;
            }
        }
        if (nearest != null)
        {
            nearest = nearest.MakeEditable();
            string nearestName = ShapeExtensions.GetName(nearest);
            // As with the building field, the field is written only when the name changes. In that
            // case the tracker drops its stale entries and the view is redrawn.
            if (AppHelpers.GetShapeFieldString(shape, stringTo) != nearestName)
            {
                ShapeExtensions.SetFieldValue(shape, stringTo, nearestName, fields, false);
                if (this.ProgressTracker != null)
                {
                    this.ProgressTracker.RemoveStaleEntries();
                    this.mainForm.RefreshViewer();
                }
            }
        }
    }
    /// <summary>
    /// Does nothing for an empty layer. The tolerance is the average cell size of the
    /// ObjectTypeNames[1] layer and is used for all four layers searched. If that size is 0,
    /// AssignNearestElevation works it out again for each point.
    /// </summary>
    private void AssignDownspoutElevations(TGIS_LayerVector layer)
    {
        List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
        if (shapeIds.Count == 0)
        {
            return;
        }
        double tolerance = VectorLayerExtensions.GetAverageCellSize((TGIS_LayerVector)this.mainForm.GisViewer.Get(AppConstants.ObjectTypeNames[1]));
        string stringTo = MeshBuilder.ElevationFieldName;
        List<TField> fields = VectorLayerExtensions.GetMatchingTFields(layer, stringTo);
        for (int i = 0; i < shapeIds.Count; i++)
        {
            TGIS_Shape point = layer.GetShape(shapeIds[i]);
            point = point.MakeEditable();
            if (string.IsNullOrEmpty(AppHelpers.GetShapeFieldString(point, stringTo)))
            {
                this.AssignNearestElevation(point, tolerance, fields);
            }
        }
    }
    /// <summary>
    /// Accepts only polygon layers and returns false for anything else, including null. Velocity
    /// fields are renamed before missing fields are added, so a renamed field is not added a second
    /// time. Missing NodeFields are added first, then any missing ExtraCellFields, and fields
    /// already present are left unchanged. Every call also clears the layer's UserObject.
    /// </summary>
    private bool PrepareLayerFields(TGIS_LayerVector layer)
    {
        if (layer != null && layer.DefaultShapeType == TGIS_ShapeType.Polygon)
        {
            LayerFieldMigrator migrator = new LayerFieldMigrator();
            migrator.RenameVelocityFields(layer);
            for (int i = 0; i < MeshBuilder.NodeFields().Length; i++)
            {
                string stringTo = MeshBuilder.NodeFields()[i].Name;
                if (layer.FindFieldInternal(stringTo) < 0)
                {
                    layer.AddField(stringTo, MeshBuilder.NodeFields()[i].FieldType, MeshBuilder.NodeFields()[i].Width, MeshBuilder.NodeFields()[i].Decimals);
                }
            }
            if (this.ExtraCellFields != null)
            {
                for (int j = 0; j < this.ExtraCellFields.Length; j++)
                {
                    string stringTo = this.ExtraCellFields[j].Name;
                    if (layer.FindFieldInternal(stringTo) < 0)
                    {
                        layer.AddField(stringTo, this.ExtraCellFields[j].FieldType, this.ExtraCellFields[j].Width, this.ExtraCellFields[j].Decimals);
                    }
                }
            }
            ((TGIS_Layer)layer).UserObject = null;
            return true;
        }
        return false;
    }
    /// <summary>
    /// True only when the cells layer can be obtained and its settings path matches after trimming
    /// and a case-insensitive comparison. For example, a layer at "cells.shp" matches "cells.tsb".
    /// </summary>
    internal bool IsSettingsFileMatch(string filePath)
    {
        TGIS_LayerVector cellLayer;
        return this.TryGetCellLayer(out cellLayer) && AppHelpers.EqualsIgnoreCaseTrimmed(this.GetSettingsFilePath(cellLayer), filePath);
    }
    private string GetSettingsFilePath(TGIS_LayerVector layer)
    {
        return Path.ChangeExtension(((TGIS_Layer)layer).Path, ".tsb");
    }
    /// <summary>
    /// Looks up the fixed name "2D cells". Each successful call goes through PrepareLayerFields, so
    /// it can add fields and it clears the layer's UserObject.
    /// </summary>
    internal bool TryGetCellLayer(out TGIS_LayerVector layer)
    {
        layer = null;
        if (!this.IsEnabled)
        {
            return false;
        }
        try
        {
            TGIS_LayerVector candidate = null;
            candidate = (TGIS_LayerVector)this.mainForm.GisViewer.Get("2D cells");
            if (!this.PrepareLayerFields(candidate))
            {
                return false;
            }
            layer = candidate;
            return layer != null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    /// <summary>
    /// Unlike the other lookups, this one does not check or add fields and never asks the user. It
    /// only requires a non-empty name, an existing layer and a shape type equal to ShapeTypeCode.
    /// </summary>
    private bool TryGetBreaklineLayer(out TGIS_LayerVector layer)
    {
        layer = null;
        if (!this.IsEnabled)
        {
            return false;
        }
        try
        {
            TGIS_LayerVector candidate = null;
            if (string.IsNullOrEmpty(this.BreaklineLayerName))
            {
                return false;
            }
            candidate = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.BreaklineLayerName);
            if (candidate == null || candidate.DefaultShapeType != (TGIS_ShapeType)ShapeTypeCode)
            {
                return false;
            }
            layer = candidate;
            return layer != null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    /// <summary>
    /// Moves randomly chosen ids into a new list until two remain, then appends those two in their
    /// current order. The generator is seeded with the list's count, so two lists of the same
    /// length are always reordered the same way. The list passed in is changed as well and keeps at
    /// most those last two ids.
    /// </summary>
    private List<long> ShuffleIds(List<long> ids)
    {
        List<long> shuffled = new List<long>();
        Random random = new Random(ids.Count);
        while (ids.Count > 2)
        {
            int pick = random.Next(ids.Count);
            if (pick < 0)
            {
                pick = 0;
            }
            if (pick >= ids.Count)
            {
                pick = ids.Count - 1;
            }
            shuffled.Add(ids[pick]);
            ids.RemoveAt(pick);
        }
        shuffled.AddRange(ids);
        return shuffled;
    }
    /// <summary>
    /// Thins elevation points in one pass: a point is deleted when it has at least one other
    /// surviving point closer than distance and every such neighbour's elevation differs from its
    /// own by at most elevationTolerance. A point with no neighbour within range is always kept.
    /// </summary>
    private void RemoveDuplicatePoints(TGIS_LayerVector layer, double distance, double elevationTolerance, ShapeRing ring, List<long> ids, StringBuilder log)
    {
        try
        {
            if (ids == null || ids.Count == 0)
            {
                return;
            }
            // The lookup arrays are indexed directly by shape id, so their length is the largest
            // id plus one. For example, ids 3, 7 and 12 give arrays of length 13. Every id must be
            // non-negative and fit in an int.
            int num = 0;
            for (int i = 0; i < ids.Count; i++)
            {
                if (ids[i] > (long)num)
                {
                    num = (int)ids[i];
                }
            }
            num++;
            double[] elevations = new double[num];
            TGIS_Point[] locations = new TGIS_Point[num];
            for (int j = 0; j < ids.Count; j++)
            {
                TGIS_Shape shape = layer.GetShape(ids[j]);
                shape = shape.MakeEditable();
                // An Elevation value that cannot be read as a number counts as 0.
                elevations[(int)ids[j]] = AppHelpers.ToDoubleOrZero(shape.GetField("Elevation"));
                TGIS_Point location = shape.GetPoint(0, 0);
                locations[(int)ids[j]] = location;
            }
            TGIS_Extent extent = ring.Extent();

            // Bucket grid sized so each bucket is distance wide. Example: an extent 95 units tall
            // with distance = 10 gives (int)(9.5 + 1) = 10 rows, indices 0 to 9.
            int row = (int)((extent.YMax - extent.YMin) / distance + 1.0);
            int column = (int)((extent.XMax - extent.XMin) / distance + 1.0);
            // A non-positive distance or an empty extent gives no usable grid, and nothing is
            // removed.
            if (row <= 0 || column <= 0)
            {
                return;
            }
            List<int>[,] buckets = new List<int>[row, column];
            // Each point goes into the bucket given by its offset from the extent's minimum
            // corner. A point far enough outside the ring's extent gets an index outside the grid.
            // The exception that follows is caught below, and its details go to the log.
            for (int k = 0; k < ids.Count; k++)
            {
                TGIS_Point bucketPoint = locations[(int)ids[k]];
                row = this.GetRowIndex(extent.YMin, bucketPoint.Y, distance);
                column = this.GetColumnIndex(extent.XMin, bucketPoint.X, distance);
                if (buckets[row, column] == null)
                {
                    buckets[row, column] = new List<int>();
                }
                buckets[row, column].Add((int)ids[k]);
            }
            // Points are visited in shuffled order, and a removal takes effect at once, both in
            // its bucket and in the layer. A removed point therefore no longer counts as a
            // neighbour of later points, and the visit order decides which of two close points
            // survives. After this line the caller's original list holds at most two ids.
            ids = this.ShuffleIds(ids);
            int deletedCount = 0;
            List<int> neighbours = new List<int>();
            // The bar is set to the total count, and the step is one hundredth of that count,
            // capped at 100. With 5000 points the step is 50, and the bar moves on every 51st
            // point visited. With 20000 points the step is capped at 100.
            int progressStep = ids.Count;
            mainForm.SetProgressBar(Localizer2.GetLocalizedString("1884"), progressStep);
            progressStep /= 100;
            if (progressStep > 100)
            {
                progressStep = 100;
            }
            num = 0;
            for (int j = 0; j < ids.Count; j++)
            {
                if (ids[j] >= 0L)
                {
                    TGIS_Point point = locations[(int)ids[j]];
                    neighbours.Clear();
                    row = this.GetRowIndex(extent.YMin, point.Y, distance);
                    column = this.GetColumnIndex(extent.XMin, point.X, distance);
                    // Only the 3 by 3 block of buckets around the point is searched. That is
                    // enough because each bucket is distance wide and only points closer than
                    // distance count.
                    List<int> candidates = this.GetNeighbourCells(buckets, row, column);
                    for (int i = 0; i < candidates.Count; i++)
                    {
                        if (candidates[i] != (int)ids[j])
                        {
                            TGIS_Point other = locations[(int)candidates[i]];
                            // Cheap per-axis rejection before the square root. Only a true
                            // Euclidean distance strictly below distance marks a neighbour.
                            double dx = other.X - point.X;
                            if (dx < 0.0)
                            {
                                dx = -dx;
                            }
                            if (dx <= distance)
                            {
                                double dy = other.Y - point.Y;
                                if (dy < 0.0)
                                {
                                    dy = -dy;
                                }
                                if (dy <= distance)
                                {
                                    double pointDistance = Math.Sqrt(dx * dx + dy * dy);
                                    if (pointDistance < distance)
                                    {
                                        neighbours.Add(candidates[i]);
                                    }
                                }
                            }
                        }
                    }
                    // A point needs at least one neighbour, and every neighbour must lie within
                    // elevationTolerance. For example, an elevation of 10.0 with neighbours at
                    // 10.2 and 10.4 and a tolerance of 0.3 is kept, because 10.4 differs by 0.4.
                    // The negated comparison also keeps a point when a difference is NaN.
                    bool removable = neighbours.Count > 0;
                    double f = elevations[(int)ids[j]];
                    for (int i = 0; i < neighbours.Count; i++)
                    {
                        double elevationDiff = elevations[neighbours[i]];
                        elevationDiff = Math.Abs(f - elevationDiff);
                        if (!(elevationDiff <= elevationTolerance))
                        {
                            removable = false;
                            break;
                        }
                    }
                    if (removable)
                    {
                        // The row and column worked out above for this point are used to remove it
                        // from its own bucket. Its slot in ids is set to -1.
                        buckets[row, column].Remove((int)ids[j]);
                        layer.Delete(ids[j]);
                        ids[j] = -1L;
                        deletedCount++;
                    }
                    num++;
                    if (num > progressStep)
                    {
                        num = 0;
                        this.mainForm.SetRange(j, 1);
                    }
                }
            }
            this.mainForm.CloseBar();
            // Every ring logs its owner's uid, followed by either the number of points deleted or
            // a line giving the distance used when nothing was removed.
            log.Append(string.Format(Localizer2.GetLocalizedString("1926") + " ", ring.Owner.Uid));
            if (deletedCount > 0)
            {
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("1885"), deletedCount));
                this.mainForm.RefreshStatusSafe(false);
                this.mainForm.RefreshViewer();
                return;
            }
            log.AppendLine(string.Format(Localizer2.GetLocalizedString("1886"), distance));
        }
        catch (Exception ex)
        {
            log.AppendLine(AppHelpers.GetExceptionDetails(ex));
        }
    }
    /// <summary>
    /// Joins the ids of the 3 by 3 block of buckets centred on the given cell, clamped at the grid
    /// edges. For example, row 0 in a 10-row grid scans rows 0 and 1 only. The result includes the
    /// point's own id, and the caller skips it.
    /// </summary>
    private List<int> GetNeighbourCells(List<int>[,] grid, int row, int column)
    {
        List<int> ids = new List<int>();
        int firstRow = row;
        int lastRow = row;
        int firstColumn = column;
        int lastColumn = column;
        if (row > 0)
        {
            firstRow--;
        }
        int length = grid.GetLength(0);
        if (row < length - 1)
        {
            lastRow++;
        }
        if (column > 0)
        {
            firstColumn--;
        }
        length = grid.GetLength(1);
        if (column < length - 1)
        {
            lastColumn++;
        }
        for (int i = firstRow; i <= lastRow; i++)
        {
            for (int j = firstColumn; j <= lastColumn; j++)
            {
                if (grid[i, j] != null && grid[i, j].Count != 0)
                {
                    ids.AddRange(grid[i, j]);
                }
            }
        }
        return ids;
    }
    /// <summary>
    /// Truncates toward zero. With the grid sizing above, a coordinate exactly at the extent's
    /// maximum still fits: a width of 100 with a cell size of 10 gives 11 columns, and XMax maps to
    /// index 10.
    /// </summary>
    private int GetColumnIndex(double origin, double coordinate, double cellSize)
    {
        return (int)((coordinate - origin) / cellSize);
    }
    private int GetRowIndex(double origin, double coordinate, double cellSize)
    {
        return (int)((coordinate - origin) / cellSize);
    }
    /// <summary>
    /// Unions the listed shapes into one, starting from the first id. A null layer returns false
    /// with no message. A null or empty list shows a message naming the bounding layer and returns
    /// false.
    /// </summary>
    internal bool CombineShapes(TGIS_LayerVector layer, List<long> ids, out TGIS_Shape combined)
    {
        combined = null;
        try
        {
            if (layer == null)
            {
                return false;
            }
            TGIS_Topology topology = new TGIS_Topology();
            // The combine tolerance is fixed at 1E-05 in layer units for both the main pass and
            // the fallback pass.
            topology.Tolerance = 1E-05;
            if (ids != null && ids.Count != 0)
            {
                ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("3358"), ((TGIS_Layer)layer).Name), ids.Count, true);
                try
                {
                    combined = layer.GetShape(ids[0]);
                    combined = combined.MakeEditable();
                    for (int i = 1; i < ids.Count; i++)
                    {
                        TGIS_Shape next = layer.GetShape(ids[i]);
                        next = next.MakeEditable();
                        // Each step unions the next shape into the running result, so the number
                        // of combine calls is the number of ids minus one.
                        combined = topology.Combine(next, combined, TGIS_TopologyCombineType.Union);
                        progress.Increment(i);
                    }
                }
                catch
                {
                    // If any step of the first pass throws, the whole union starts again from the
                    // first shape, using UnionWithTopology. The progress counter is reset to 1 for
                    // that second pass.
                    progress.SetCurrent(1);
                    combined = layer.GetShape(ids[0]);
                    combined = combined.MakeEditable();
                    for (int i = 1; i < ids.Count; i++)
                    {
                        TGIS_Shape nextShape = layer.GetShape(ids[i]);
                        nextShape = nextShape.MakeEditable();
                        combined = ShapeExtensions.UnionWithTopology(topology, nextShape, combined, true);
                        progress.Increment(i);
                    }
                }
                progress.Finish();
                // The combined result is passed to CleanPolygonParts before returning. The result
                // is true only when a combined shape remains.
                this.CleanPolygonParts(combined);
                return combined != null;
            }
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1883"), this.mainForm.GetMeshBuilder().LayerName), MessageBoxIcon.Hand);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }

}
