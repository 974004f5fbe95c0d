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
    /// Asks the user which of two cell-layer actions to run. Returns false only when the dialog
    /// returns 2, which is treated as cancelling.
    /// </summary>
    internal bool ShowRunChoiceDialog(string string_68, Form form_0)
    {
        LogWriter @class = new LogWriter();
        TaskDialog gClass = new TaskDialog(form_0);
        gClass.AddCommandLink(0, Resources.CancelOpen, Localizer2.GetLocalizedString("1771"), Localizer2.GetLocalizedString("1772"));
        gClass.AddCommandLink(1, Resources.greenCheckMark48, Localizer2.GetLocalizedString("1773"), Localizer2.GetLocalizedString("1774"));
        gClass.Configure(string_68, Localizer2.GetLocalizedString("1775"), string.Empty, (TaskDialogButtons)2, 0);
        // Result 0 or 1 is the chosen command link and is passed through to ProcessCellLayer.
        int num = gClass.Run();
        if (num == 2)
        {
            return false;
        }
        // The log writer's buffer must exist before ProcessCellLayer writes to it through the
        // delegate.
        @class.Builder = new StringBuilder();
        Action<string> action_ = new Action<string>(@class.WriteLine);
        ProcessCellLayer(num, action_);
        string text = @class.Builder.ToString();
        if (!string.IsNullOrEmpty(text))
        {
            mainForm.WriteLogMessage(text, string_68);
        }
        return true;
    }
    /// <summary>
    /// Clears the mesh layers using mode 0 or mode 1, then removes the generated cell layer from
    /// the view, the project graph, the disk and the project tables. It returns early when there is
    /// no usable cell layer.
    /// </summary>
    internal void ProcessCellLayer(int int_54, Action<string> action_0)
    {
        TatukGIS.NDK.TGIS_LayerVector tGIS_LayerVector;
        if (!mainForm.GetMeshBuilder().TryGetCellLayer(out tGIS_LayerVector))
        {
            return;
        }
        Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        if (int_54 == 0)
        {
            mainForm.GetMeshBuilder().ClearMeshLayers(tGIS_LayerVector, action_0, false, dictionary, true);
        }
        else if (int_54 == 1)
        {
            mainForm.GetMeshBuilder().ClearMeshLayers(tGIS_LayerVector, action_0, true, null, false);
        }
        mainForm.GisViewer.Delete("2D cells");
        mainForm.layerCtrl.LayerList.RefreshGallery();
        mainForm.RefreshViewer();
        // The builder is switched off while the file is removed so its handlers do not react to
        // the layer disappearing. The saved state is restored in finally.
        bool bool_ = mainForm.ModelBridge.MeshBuilder.IsEnabled;
        try
        {
            mainForm.ModelBridge.MeshBuilder.IsEnabled = false;
            PCSWMM.FileType fileType = mainForm.FindFileTypeByLayer(tGIS_LayerVector);
            if (fileType != null)
            {
                fileType.MapLayer = null;
                mainForm.Graph.RemoveFile(fileType);
                // Any failure while removing or deleting the file is silently ignored, so cleanup
                // always continues to dropping the tables.
                File.Delete(fileType.FilePath);
            }
        }
        catch
        {
        }
        finally
        {
            mainForm.ModelBridge.MeshBuilder.IsEnabled = bool_;
        }
        mainForm.Project.DropLayerTables("2D cells");
    }
    private void ApplyLayerSettings()
    {
        if (!string.IsNullOrEmpty(this.LayerName))
        {
            TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.LayerName);
            if (tGIS_LayerVector != null && this.mainForm.LayerSynchronizer != null)
            {
                // Index 3 of SampleFields is the field that is back-filled with "3" on every
                // existing bounding shape when it is missing.
                string text = MeshBuilder.SampleFields()[3].Name;
                if (!this.mainForm.LayerSynchronizer.HasField(tGIS_LayerVector, text))
                {
                    tGIS_LayerVector.AddField(text, TGIS_FieldType.Number, 8, 0);
                    List<long> list = AppHelpers.GetAllShapeIds(tGIS_LayerVector);
                    for (int i = 0; i < list.Count; i++)
                    {
                        tGIS_LayerVector.GetShape(list[i]).MakeEditable().SetField(text, "3");
                    }
                    if (list.Count > 0)
                    {
                        // The layer is saved only if some shape was actually edited.
                        ProjectFile.SaveLayerSafely(tGIS_LayerVector);
                    }
                }
            }
        }
        // The cell layer is ensured before the node layer fields are migrated and extended.
        this.EnsureCellLayer();
        if (!string.IsNullOrEmpty(this.NodeLayerName))
        {
            TGIS_LayerVector tGIS_LayerVector2 = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.NodeLayerName);
            if (tGIS_LayerVector2 != null)
            {
                LayerFieldMigrator @class = new LayerFieldMigrator();
                @class.ProcessLayer(tGIS_LayerVector2);
                MeshBuilder.AddMissingFields(tGIS_LayerVector2, TGIS_ShapeType.Point, MeshBuilder.HeadFields());
                MeshBuilder.AddMissingFields(tGIS_LayerVector2, TGIS_ShapeType.Point, this.ExtraWseFields);
                this.mainForm.GIStable.ReloadLayer(((TGIS_Layer)tGIS_LayerVector2).Name);
            }
        }
    }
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
    /// Makes sure a usable cell layer is shown when the builder is enabled. A same-named layer of
    /// another type is deleted and regenerated, then repositioned.
    /// </summary>
    internal void EnsureCellLayer()
    {
        if (!this.IsEnabled)
        {
            return;
        }
        TGIS_Layer tGIS_Layer = VectorLayerExtensions.FindLayerByName(this.mainForm.GisViewer, "2D cells");
        PcswmmVectorLayer @class = tGIS_Layer as PcswmmVectorLayer;
        if (@class != null)
        {
            this.PrepareLayerFields(@class);
            return;
        }
        if (tGIS_Layer != null)
        {
            this.mainForm.DeleteLayerByName("2D cells");
        }
        ProjectFile.ShowGridCells();
        this.ReorderCellLayer();
    }
    /// <summary>
    /// Writes each layer role under a fixed key. Empty names are skipped, so loading has to treat
    /// absent keys as unset. Errors are written to the console only, and the file may then be left
    /// partly written.
    /// </summary>
    public void SaveSettings(ProjectFile gclass1_0, int int_54)
    {
        try
        {
            if (gclass1_0 == null)
            {
                return;
            }
            gclass1_0.AddRecord(int_54, "2DModeling", this.IsEnabled.ToString());
            if (!string.IsNullOrEmpty(this.LayerName))
            {
                gclass1_0.AddRecord(int_54, "Bounding", this.LayerName);
            }
            if (!string.IsNullOrEmpty(this.GetObstructionLayerName()))
            {
                gclass1_0.AddRecord(int_54, "Obstruction", this.GetObstructionLayerName());
            }
            if (!string.IsNullOrEmpty(this.PointsLayerName))
            {
                gclass1_0.AddRecord(int_54, "Points", this.PointsLayerName);
            }
            if (!string.IsNullOrEmpty(this.EdgeLayerName))
            {
                gclass1_0.AddRecord(int_54, "Edge layer", this.EdgeLayerName);
            }
            if (!string.IsNullOrEmpty(this.OutLayerName))
            {
                gclass1_0.AddRecord(int_54, "Out layer", this.OutLayerName);
            }
            if (!string.IsNullOrEmpty(this.CenterLineLayerName))
            {
                gclass1_0.AddRecord(int_54, "CenterLine", this.CenterLineLayerName);
            }
            if (!string.IsNullOrEmpty(this.DemLayerName))
            {
                gclass1_0.AddRecord(int_54, "DEM layer", this.DemLayerName);
            }
            if (!string.IsNullOrEmpty(this.CustomLayerName))
            {
                gclass1_0.AddRecord(int_54, "Elevations", this.CustomLayerName);
            }
            if (!string.IsNullOrEmpty(this.ConduitLayerName))
            {
                gclass1_0.AddRecord(int_54, "Hydrograph layer", this.ConduitLayerName);
            }
            if (!string.IsNullOrEmpty(this.BreaklineLayerName))
            {
                gclass1_0.AddRecord(int_54, "Breakline layer", this.BreaklineLayerName);
            }
            if (!string.IsNullOrEmpty(this.NodeLayerName))
            {
                gclass1_0.AddRecord(int_54, "WSE layer", this.NodeLayerName);
            }
            if (!string.IsNullOrEmpty(this.InflowLayerName))
            {
                gclass1_0.AddRecord(int_54, "Inflow layer", this.InflowLayerName);
            }
            if (!string.IsNullOrEmpty(this.GetDownspoutsLayerName()))
            {
                gclass1_0.AddRecord(int_54, "Downspouts layer", this.GetDownspoutsLayerName());
            }
            if (!string.IsNullOrEmpty(this.ProfileLayerName))
            {
                gclass1_0.AddRecord(int_54, "Profile layer", this.ProfileLayerName);
            }
        }
        catch(Exception valueError)
        {
            Console.Write(valueError.ToString());
        }
    }
    /// <summary>
    /// Returns true when the point layer already has every read-only field, or when the user agrees
    /// and the missing ones are added. Returns false on refusal, on null, on a non-point layer, or
    /// on error.
    /// </summary>
    internal static bool EnsurePointFields(TGIS_LayerVector tgis_LayerVector_0)
    {
        try
        {
            if (tgis_LayerVector_0 != null && tgis_LayerVector_0.DefaultShapeType == TGIS_ShapeType.Point)
            {
                int num = 0;
                // Stops at the first missing field. Reaching the array length means nothing is
                // missing and no prompt is shown.
                while (num < MeshBuilder.ReadOnlyFields().Length)
                {
                    string stringTo = MeshBuilder.ReadOnlyFields()[num].Name;
                    if (tgis_LayerVector_0.FindFieldInternal(stringTo) < 0)
                    {
                        break;
                    }
                    num++;
                }
                if (num < MeshBuilder.ReadOnlyFields().Length)
                {
                    if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("1879") + Localizer2.GetLocalizedString("540"), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
                    {
                        return false;
                    }
                    num = 0;
                    while (num < MeshBuilder.ReadOnlyFields().Length)
                    {
                        FieldCatalog.FieldDefinition gClass = MeshBuilder.ReadOnlyFields()[num];
                        string stringTo = gClass.Name;
                        if (tgis_LayerVector_0.FindFieldInternal(stringTo) < 0)
                        {
                            tgis_LayerVector_0.AddField(stringTo, gClass.FieldType, gClass.Width, gClass.Decimals);
                        }
                        num++;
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
    /// The same contract as EnsurePointFields, for polygon bounding layers and the sample fields.
    /// </summary>
    internal static bool EnsureBoundingFields(TGIS_LayerVector tgis_LayerVector_0)
    {
        try
        {
            if (tgis_LayerVector_0 != null && tgis_LayerVector_0.DefaultShapeType == TGIS_ShapeType.Polygon)
            {
                int num = 0;
                while (num < MeshBuilder.SampleFields().Length)
                {
                    string stringTo = MeshBuilder.SampleFields()[num].Name;
                    if (tgis_LayerVector_0.FindFieldInternal(stringTo) < 0)
                    {
                        break;
                    }
                    num++;
                }
                if (num < MeshBuilder.SampleFields().Length)
                {
                    if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("1880") + Localizer2.GetLocalizedString("540"), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
                    {
                        return false;
                    }
                    num = 0;
                    while (num < MeshBuilder.SampleFields().Length)
                    {
                        FieldCatalog.FieldDefinition gClass = MeshBuilder.SampleFields()[num];
                        string stringTo = gClass.Name;
                        if (tgis_LayerVector_0.FindFieldInternal(stringTo) < 0)
                        {
                            tgis_LayerVector_0.AddField(stringTo, gClass.FieldType, gClass.Width, gClass.Decimals);
                        }
                        num++;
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
    /// Each TryGet method returns false while the builder is disabled. It also returns false when
    /// the layer lacks the required shape type or fields, or when the user declines to add them.
    /// </summary>
    internal bool TryGetPointsLayer(out TGIS_LayerVector tgis_LayerVector_0)
    {
        tgis_LayerVector_0 = null;
        if (!this.IsEnabled)
        {
            return false;
        }
        try
        {
            TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.PointsLayerName);
            if (!MeshBuilder.EnsurePointFields(tGIS_LayerVector))
            {
                return false;
            }
            tgis_LayerVector_0 = tGIS_LayerVector;
            return tgis_LayerVector_0 != null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    internal bool TryGetBoundingLayer(out TGIS_LayerVector tgis_LayerVector_0)
    {
        tgis_LayerVector_0 = null;
        if (!this.IsEnabled)
        {
            return false;
        }
        try
        {
            TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.LayerName);
            if (!MeshBuilder.EnsureBoundingFields(tGIS_LayerVector))
            {
                return false;
            }
            tgis_LayerVector_0 = tGIS_LayerVector;
            return tgis_LayerVector_0 != null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    internal bool TryGetObstructionLayer(out TGIS_LayerVector tgis_LayerVector_0)
    {
        tgis_LayerVector_0 = null;
        if (!this.IsEnabled)
        {
            return false;
        }
        try
        {
            TGIS_LayerVector tGIS_LayerVector;
            if (string.IsNullOrEmpty(this.GetObstructionLayerName()))
            {
                return false;
            }
            tGIS_LayerVector = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.GetObstructionLayerName());
            if (!MeshBuilder.EnsureLayerFields(tGIS_LayerVector, TGIS_ShapeType.Polygon, MeshBuilder.OutletFields(), Localizer2.GetLocalizedString("1702")))
            {
                return false;
            }
            tgis_LayerVector_0 = tGIS_LayerVector;
            return tgis_LayerVector_0 != null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    internal bool TryGetInflowLayer(out TGIS_LayerVector tgis_LayerVector_0)
    {
        tgis_LayerVector_0 = null;
        if (!this.IsEnabled)
        {
            return false;
        }
        try
        {
            TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.InflowLayerName);
            if (!MeshBuilder.EnsureLayerFields(tGIS_LayerVector, (TGIS_ShapeType)ShapeTypeCode, MeshBuilder.FlowSeriesFields(), Localizer2.GetLocalizedString("10854")))
            {
                return false;
            }
            tgis_LayerVector_0 = tGIS_LayerVector;
            return tgis_LayerVector_0 != null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    internal bool TryGetProfileLayer(out TGIS_LayerVector tgis_LayerVector_0)
    {
        tgis_LayerVector_0 = null;
        if (!this.IsEnabled)
        {
            return false;
        }
        try
        {
            TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.ProfileLayerName);
            if (!MeshBuilder.EnsureLayerFields(tGIS_LayerVector, (TGIS_ShapeType)ShapeTypeCode, MeshBuilder.NameFields(), Localizer2.GetLocalizedString("10856")))
            {
                return false;
            }
            tgis_LayerVector_0 = tGIS_LayerVector;
            return tgis_LayerVector_0 != null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    internal bool TryGetDownspoutsLayer(out TGIS_LayerVector tgis_LayerVector_0)
    {
        tgis_LayerVector_0 = null;
        if (!this.IsEnabled)
        {
            return false;
        }
        try
        {
            TGIS_LayerVector tGIS_LayerVector;
            if (string.IsNullOrEmpty(this.GetDownspoutsLayerName()))
            {
                return false;
            }
            tGIS_LayerVector = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.GetDownspoutsLayerName());
            if (!MeshBuilder.EnsureLayerFields(tGIS_LayerVector, TGIS_ShapeType.Point, MeshBuilder.BuildingFields(), Localizer2.GetLocalizedString("10855")))
            {
                return false;
            }
            tgis_LayerVector_0 = tGIS_LayerVector;
            return tgis_LayerVector_0 != null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    internal void UpdateDerivedValues()
    {
        TGIS_LayerVector tGIS_LayerVector;
        if (!this.TryGetDownspoutsLayer(out tGIS_LayerVector))
        {
            return;
        }
        this.AssignObstructionValues(tGIS_LayerVector);
        this.AssignDownspoutElevations(tGIS_LayerVector);
    }
    /// <summary>
    /// Gives every shape a generated "Obstruction" name when there are fewer distinct names than
    /// shapes, meaning some names are missing or duplicated.
    /// </summary>
    private void RemoveExtraObstructions(TGIS_LayerVector tgis_LayerVector_0)
    {
        List<long> list = AppHelpers.GetAllShapeIds(tgis_LayerVector_0);
        if (VectorLayerExtensions.BuildShapeNameIndex(tgis_LayerVector_0).Count < list.Count)
        {
            VectorLayerExtensions.NameShapesWithPrefix(tgis_LayerVector_0, "Obstruction");
        }
    }
    /// <summary>
    /// Fills the building field only on downspout points where it is empty, using the obstruction
    /// polygon found at each point. Values that are already set are never overwritten.
    /// </summary>
    private void AssignObstructionValues(TGIS_LayerVector tgis_LayerVector_0)
    {
        TGIS_LayerVector tGIS_LayerVector;
        if (!this.TryGetObstructionLayer(out tGIS_LayerVector))
        {
            return;
        }
        this.RemoveExtraObstructions(tGIS_LayerVector);
        List<long> list = AppHelpers.GetAllShapeIds(tgis_LayerVector_0);
        if (list.Count == 0)
        {
            return;
        }
        // The search tolerance comes from the obstruction layer's average cell size and is reused
        // for every point.
        double num = VectorLayerExtensions.GetAverageCellSize(tGIS_LayerVector);
        string stringTo = MeshBuilder.BuildingFieldName;
        List<TField> list2 = VectorLayerExtensions.GetMatchingTFields(tgis_LayerVector_0, stringTo);
        for (int i = 0; i < list.Count; i++)
        {
            TGIS_Shape tGIS_Shape = tgis_LayerVector_0.GetShape(list[i]);
            tGIS_Shape = tGIS_Shape.MakeEditable();
            if (string.IsNullOrEmpty(AppHelpers.GetShapeFieldString(tGIS_Shape, stringTo)))
            {
                this.AssignPointElevation(tGIS_Shape, tGIS_LayerVector, num, list2);
            }
        }
    }
    /// <summary>
    /// When called without a layer, it looks up the obstruction layer, tolerance and fields itself.
    /// Callers that pass a layer must pass all three together.
    /// </summary>
    private void AssignPointElevation(TGIS_Shape tgis_Shape_0, TGIS_LayerVector tgis_LayerVector_0 = null, double double_6 = 0.0, List<TField> list_2 = null)
    {
        string stringTo = MeshBuilder.BuildingFieldName;
        if (tgis_LayerVector_0 == null)
        {
            if (!this.TryGetObstructionLayer(out tgis_LayerVector_0))
            {
                return;
            }
            double_6 = VectorLayerExtensions.GetAverageCellSize(tgis_LayerVector_0);
            list_2 = VectorLayerExtensions.GetMatchingTFields(tgis_Shape_0.Layer, stringTo);
        }
        TGIS_Point tGIS_Point = tgis_Shape_0.GetPoint(0, 0);
        TGIS_Shape tGIS_Shape = VectorLayerExtensions.LocateShapeAtPoint(tgis_LayerVector_0, tGIS_Point, double_6);
        if (tGIS_Shape != null)
        {
            string text = AppHelpers.GetShapeFieldString(tgis_Shape_0, stringTo);
            tGIS_Shape = tGIS_Shape.MakeEditable();
            string text2 = ShapeExtensions.GetName(tGIS_Shape);
            // The field is written only when the value changes, which avoids needless edits.
            if (text != text2)
            {
                ShapeExtensions.SetFieldValue(tgis_Shape_0, stringTo, text2, list_2, false);
                if (this.ProgressTracker != null)
                {
                    this.ProgressTracker.UpdateCacheKey(tGIS_Shape.Uid, text);
                    this.mainForm.RefreshViewer();
                }
            }
        }
    }
    /// <summary>
    /// Picks the closest snap target across object types 1 to 4. The tolerance is taken from the
    /// first layer only if none is given, and is then kept for all later layers.
    /// </summary>
    private void AssignNearestElevation(TGIS_Shape tgis_Shape_0, double double_6 = 0.0, List<TField> list_2 = null)
    {
        string stringTo = MeshBuilder.ElevationFieldName;
        if (list_2 == null)
        {
            list_2 = VectorLayerExtensions.GetMatchingTFields(tgis_Shape_0.Layer, stringTo);
        }
        TGIS_Shape tGIS_Shape = null;
        MeshBuilder.NearestCandidate @struct;
        @struct.Location = tgis_Shape_0.GetPoint(0, 0);
        // Starts at MaxValue so the first candidate found always wins. Ties keep the earlier
        // object type.
        double num = double.MaxValue;
        for (int i = 1; i <= 4; i++)
        {
            TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)this.mainForm.GisViewer.Get(AppConstants.ObjectTypeNames[i]);
            if (double_6 == 0.0)
            {
                double_6 = VectorLayerExtensions.GetAverageCellSize(tGIS_LayerVector);
            }
            double num2;
            TGIS_Shape tGIS_Shape2 = MeshBuilder.FindSnapTarget(tGIS_LayerVector, @struct.Location, double_6, i == 1, out num2, ref @struct);
            if (tGIS_Shape2 != null && num2 < num)
            {
                tGIS_Shape = tGIS_Shape2;
                num = num2;
            }
        }
        if (tGIS_Shape != null)
        {
            tGIS_Shape = tGIS_Shape.MakeEditable();
            string text = ShapeExtensions.GetName(tGIS_Shape);
            if (AppHelpers.GetShapeFieldString(tgis_Shape_0, stringTo) != text)
            {
                ShapeExtensions.SetFieldValue(tgis_Shape_0, stringTo, text, list_2, false);
                if (this.ProgressTracker != null)
                {
                    this.ProgressTracker.RemoveStaleEntries();
                    this.mainForm.RefreshViewer();
                }
            }
        }
    }
    private void AssignDownspoutElevations(TGIS_LayerVector tgis_LayerVector_0)
    {
        List<long> list = AppHelpers.GetAllShapeIds(tgis_LayerVector_0);
        if (list.Count == 0)
        {
            return;
        }
        double num = VectorLayerExtensions.GetAverageCellSize((TGIS_LayerVector)this.mainForm.GisViewer.Get(AppConstants.ObjectTypeNames[1]));
        string stringTo = MeshBuilder.ElevationFieldName;
        List<TField> list2 = VectorLayerExtensions.GetMatchingTFields(tgis_LayerVector_0, stringTo);
        for (int i = 0; i < list.Count; i++)
        {
            TGIS_Shape tGIS_Shape = tgis_LayerVector_0.GetShape(list[i]);
            tGIS_Shape = tGIS_Shape.MakeEditable();
            if (string.IsNullOrEmpty(AppHelpers.GetShapeFieldString(tGIS_Shape, stringTo)))
            {
                this.AssignNearestElevation(tGIS_Shape, num, list2);
            }
        }
    }
    /// <summary>
    /// Works only on polygon layers. It renames the velocity fields, then adds any missing node
    /// fields and extra cell fields. Existing fields are left untouched.
    /// </summary>
    private bool PrepareLayerFields(TGIS_LayerVector tgis_LayerVector_0)
    {
        if (tgis_LayerVector_0 != null && tgis_LayerVector_0.DefaultShapeType == TGIS_ShapeType.Polygon)
        {
            LayerFieldMigrator @class = new LayerFieldMigrator();
            @class.RenameVelocityFields(tgis_LayerVector_0);
            for (int i = 0; i < MeshBuilder.NodeFields().Length; i++)
            {
                string stringTo = MeshBuilder.NodeFields()[i].Name;
                if (tgis_LayerVector_0.FindFieldInternal(stringTo) < 0)
                {
                    tgis_LayerVector_0.AddField(stringTo, MeshBuilder.NodeFields()[i].FieldType, MeshBuilder.NodeFields()[i].Width, MeshBuilder.NodeFields()[i].Decimals);
                }
            }
            if (this.ExtraCellFields != null)
            {
                for (int j = 0; j < this.ExtraCellFields.Length; j++)
                {
                    string stringTo = this.ExtraCellFields[j].Name;
                    if (tgis_LayerVector_0.FindFieldInternal(stringTo) < 0)
                    {
                        tgis_LayerVector_0.AddField(stringTo, this.ExtraCellFields[j].FieldType, this.ExtraCellFields[j].Width, this.ExtraCellFields[j].Decimals);
                    }
                }
            }
            ((TGIS_Layer)tgis_LayerVector_0).UserObject = null;
            return true;
        }
        return false;
    }
    internal bool IsSettingsFileMatch(string string_68)
    {
        TGIS_LayerVector tgis_LayerVector;
        return this.TryGetCellLayer(out tgis_LayerVector) && AppHelpers.EqualsIgnoreCaseTrimmed(this.GetSettingsFilePath(tgis_LayerVector), string_68);
    }
    private string GetSettingsFilePath(TGIS_LayerVector tgis_LayerVector_0)
    {
        return Path.ChangeExtension(((TGIS_Layer)tgis_LayerVector_0).Path, ".tsb");
    }
    internal bool TryGetCellLayer(out TGIS_LayerVector tgis_LayerVector_0)
    {
        tgis_LayerVector_0 = null;
        if (!this.IsEnabled)
        {
            return false;
        }
        try
        {
            TGIS_LayerVector tGIS_LayerVector = null;
            tGIS_LayerVector = (TGIS_LayerVector)this.mainForm.GisViewer.Get("2D cells");
            if (!this.PrepareLayerFields(tGIS_LayerVector))
            {
                return false;
            }
            tgis_LayerVector_0 = tGIS_LayerVector;
            return tgis_LayerVector_0 != null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    private bool TryGetBreaklineLayer(out TGIS_LayerVector tgis_LayerVector_0)
    {
        tgis_LayerVector_0 = null;
        if (!this.IsEnabled)
        {
            return false;
        }
        try
        {
            TGIS_LayerVector tGIS_LayerVector = null;
            if (string.IsNullOrEmpty(this.BreaklineLayerName))
            {
                return false;
            }
            tGIS_LayerVector = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.BreaklineLayerName);
            if (tGIS_LayerVector == null || tGIS_LayerVector.DefaultShapeType != (TGIS_ShapeType)ShapeTypeCode)
            {
                return false;
            }
            tgis_LayerVector_0 = tGIS_LayerVector;
            return tgis_LayerVector_0 != null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    /// <summary>
    /// Returns a new list in pseudo-random order. The argument list is emptied as a side effect, so
    /// callers must use the returned list.
    /// </summary>
    private List<long> ShuffleIds(List<long> list_2)
    {
        List<long> list = new List<long>();
        Random random = new Random(list_2.Count);
        // When three or more items remain, one is picked at random. The last two are appended in
        // their existing order.
        while (list_2.Count > 2)
        {
            int num = random.Next(list_2.Count);
            if (num < 0)
            {
                num = 0;
            }
            if (num >= list_2.Count)
            {
                num = list_2.Count - 1;
            }
            list.Add(list_2[num]);
            list_2.RemoveAt(num);
        }
        list.AddRange(list_2);
        return list;
    }
    /// <summary>
    /// Thins elevation points in one pass: a point is deleted when it has at least one other
    /// surviving point closer than double_6 and every such neighbour's elevation differs from its
    /// own by at most double_7. A point with no neighbour within range is always kept.
    /// </summary>
    private void RemoveDuplicatePoints(TGIS_LayerVector tgis_LayerVector_0, double double_6, double double_7, ShapeRing class1099_0, List<long> list_2, StringBuilder stringBuilder_0)
    {
        try
        {
            if (list_2 == null || list_2.Count == 0)
            {
                return;
            }
            int num = 0;
            for (int i = 0; i < list_2.Count; i++)
            {
                if (list_2[i] > (long)num)
                {
                    num = (int)list_2[i];
                }
            }
            num++;
            // The elevation and location arrays are indexed directly by shape id, so their length
            // is the largest id plus one. Sparse or very large ids make them large, and ids above
            // int.MaxValue do not fit the int casts.
            double[] array = new double[num];
            TGIS_Point[] array2 = new TGIS_Point[num];
            for (int j = 0; j < list_2.Count; j++)
            {
                TGIS_Shape tGIS_Shape = tgis_LayerVector_0.GetShape(list_2[j]);
                tGIS_Shape = tGIS_Shape.MakeEditable();
                array[(int)list_2[j]] = AppHelpers.ToDoubleOrZero(tGIS_Shape.GetField("Elevation"));
                TGIS_Point tGIS_Point = tGIS_Shape.GetPoint(0, 0);
                array2[(int)list_2[j]] = tGIS_Point;
            }
            TGIS_Extent tGIS_Extent = class1099_0.Extent();

            // Bucket grid sized so each bucket is double_6 wide. Example: an extent 95 units tall
            // with double_6 = 10 gives (int)(9.5 + 1) = 10 rows, indices 0 to 9.
            int num2 = (int)((tGIS_Extent.YMax - tGIS_Extent.YMin) / double_6 + 1.0);
            int num3 = (int)((tGIS_Extent.XMax - tGIS_Extent.XMin) / double_6 + 1.0);
            // A non-positive double_6 or an empty extent gives no usable grid, and nothing is
            // removed.
            if (num2 <= 0 || num3 <= 0)
            {
                return;
            }
            List<int>[,] array3 = new List<int>[num2, num3];
            for (int k = 0; k < list_2.Count; k++)
            {
                TGIS_Point tGIS_Point2 = array2[(int)list_2[k]];
                // A point outside the ring's extent gives an out-of-range row or column here, and
                // the exception lands in the catch below, which only logs it.
                num2 = this.GetRowIndex(tGIS_Extent.YMin, tGIS_Point2.Y, double_6);
                num3 = this.GetColumnIndex(tGIS_Extent.XMin, tGIS_Point2.X, double_6);
                if (array3[num2, num3] == null)
                {
                    array3[num2, num3] = new List<int>();
                }
                array3[num2, num3].Add((int)list_2[k]);
            }
            // Points are visited in a pseudo-random order so deletions do not sweep across the
            // area in id order. The list is seeded with its own count, so the same input always
            // gives the same order.
            list_2 = this.ShuffleIds(list_2);
            int num4 = 0;
            List<int> list = new List<int>();
            int num5 = list_2.Count;
            mainForm.SetProgressBar(Localizer2.GetLocalizedString("1884"), num5);
            // The progress bar is updated roughly every hundredth point, but never with a gap of
            // more than 100 points.
            num5 /= 100;
            if (num5 > 100)
            {
                num5 = 100;
            }
            num = 0;
            for (int j = 0; j < list_2.Count; j++)
            {
                if (list_2[j] >= 0L)
                {
                    TGIS_Point tGIS_Point2 = array2[(int)list_2[j]];
                    list.Clear();
                    num2 = this.GetRowIndex(tGIS_Extent.YMin, tGIS_Point2.Y, double_6);
                    num3 = this.GetColumnIndex(tGIS_Extent.XMin, tGIS_Point2.X, double_6);
                    // Only the 3 by 3 block of buckets around the point is searched. That is
                    // enough because each bucket is double_6 wide and only points closer than
                    // double_6 count.
                    List<int> list2 = this.GetNeighbourCells(array3, num2, num3);
                    for (int i = 0; i < list2.Count; i++)
                    {
                        if (list2[i] != (int)list_2[j])
                        {
                            TGIS_Point tGIS_Point3 = array2[(int)list2[i]];
                            // Cheap per-axis rejection before the square root. Only a true
                            // Euclidean distance strictly below double_6 marks a neighbour.
                            double num6 = tGIS_Point3.X - tGIS_Point2.X;
                            if (num6 < 0.0)
                            {
                                num6 = -num6;
                            }
                            if (num6 <= double_6)
                            {
                                double num7 = tGIS_Point3.Y - tGIS_Point2.Y;
                                if (num7 < 0.0)
                                {
                                    num7 = -num7;
                                }
                                if (num7 <= double_6)
                                {
                                    double num8 = Math.Sqrt(num6 * num6 + num7 * num7);
                                    if (num8 < double_6)
                                    {
                                        list.Add(list2[i]);
                                    }
                                }
                            }
                        }
                    }
                    // No neighbours means the point stays. One neighbour outside the elevation
                    // tolerance is enough to keep it.
                    bool flag = list.Count > 0;
                    double f = array[(int)list_2[j]];
                    for (int i = 0; i < list.Count; i++)
                    {
                        double num7 = array[list[i]];
                        num7 = Math.Abs(f - num7);
                        if (!(num7 <= double_7))
                        {
                            flag = false;
                            break;
                        }
                    }
                    if (flag)
                    {
                        // The point is taken out of its bucket and marked -1 in the list, so later
                        // points no longer see it as a neighbour and the loop skips it. This stops
                        // both points of a close pair from being deleted.
                        array3[num2, num3].Remove((int)list_2[j]);
                        tgis_LayerVector_0.Delete(list_2[j]);
                        list_2[j] = -1L;
                        num4++;
                    }
                    num++;
                    if (num > num5)
                    {
                        num = 0;
                        this.mainForm.SetRange(j, 1);
                    }
                }
            }
            this.mainForm.CloseBar();
            stringBuilder_0.Append(string.Format(Localizer2.GetLocalizedString("1926") + " ", class1099_0.Owner.Uid));
            if (num4 > 0)
            {
                stringBuilder_0.AppendLine(string.Format(Localizer2.GetLocalizedString("1885"), num4));
                this.mainForm.RefreshStatusSafe(false);
                this.mainForm.RefreshViewer();
                return;
            }
            stringBuilder_0.AppendLine(string.Format(Localizer2.GetLocalizedString("1886"), double_6));
        }
        catch (Exception ex)
        {
            stringBuilder_0.AppendLine(AppHelpers.GetExceptionDetails(ex));
        }
    }
    /// <summary>
    /// Collects the point ids from the given bucket and its up to eight neighbours, clamped at the
    /// grid edges. Empty and unallocated buckets are skipped.
    /// </summary>
    private List<int> GetNeighbourCells(List<int>[,] list_2, int int_54, int int_55)
    {
        List<int> list = new List<int>();
        int num = int_54;
        int num2 = int_54;
        int num3 = int_55;
        int num4 = int_55;
        if (int_54 > 0)
        {
            num--;
        }
        int length = list_2.GetLength(0);
        if (int_54 < length - 1)
        {
            num2++;
        }
        if (int_55 > 0)
        {
            num3--;
        }
        length = list_2.GetLength(1);
        if (int_55 < length - 1)
        {
            num4++;
        }
        for (int i = num; i <= num2; i++)
        {
            for (int j = num3; j <= num4; j++)
            {
                if (list_2[i, j] != null && list_2[i, j].Count != 0)
                {
                    list.AddRange(list_2[i, j]);
                }
            }
        }
        return list;
    }
    /// <summary>
    /// Truncating toward zero places a coordinate below the origin in bucket 0 as well as in the
    /// first true bucket.
    /// </summary>
    private int GetColumnIndex(double double_6, double double_7, double double_8)
    {
        return (int)((double_7 - double_6) / double_8);
    }
    private int GetRowIndex(double double_6, double double_7, double double_8)
    {
        return (int)((double_7 - double_6) / double_8);
    }
    /// <summary>
    /// Unions the listed shapes into one shape, starting from the first id. Returns false for a
    /// null layer. An empty or null list also returns false, after a message naming the bounding
    /// layer.
    /// </summary>
    internal bool CombineShapes(TGIS_LayerVector tgis_LayerVector_0, List<long> list_2, out TGIS_Shape tgis_Shape_0)
    {
        tgis_Shape_0 = null;
        try
        {
            if (tgis_LayerVector_0 == null)
            {
                return false;
            }
            TGIS_Topology tGIS_Topology = new TGIS_Topology();
            tGIS_Topology.Tolerance = 1E-05;
            if (list_2 != null && list_2.Count != 0)
            {
                ProgressCounter @class = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("3358"), ((TGIS_Layer)tgis_LayerVector_0).Name), list_2.Count, true);
                try
                {
                    tgis_Shape_0 = tgis_LayerVector_0.GetShape(list_2[0]);
                    tgis_Shape_0 = tgis_Shape_0.MakeEditable();
                    for (int i = 1; i < list_2.Count; i++)
                    {
                        TGIS_Shape tGIS_Shape = tgis_LayerVector_0.GetShape(list_2[i]);
                        tGIS_Shape = tGIS_Shape.MakeEditable();
                        // The accumulated shape is the second argument, so each new shape is
                        // merged into the running result.
                        tgis_Shape_0 = tGIS_Topology.Combine(tGIS_Shape, tgis_Shape_0, TGIS_TopologyCombineType.Union);
                        @class.Increment(i);
                    }
                }
                catch
                {
                    @class.SetCurrent(1);
                    tgis_Shape_0 = tgis_LayerVector_0.GetShape(list_2[0]);
                    tgis_Shape_0 = tgis_Shape_0.MakeEditable();
                    for (int i = 1; i < list_2.Count; i++)
                    {
                        TGIS_Shape tGIS_Shape = tgis_LayerVector_0.GetShape(list_2[i]);
                        tGIS_Shape = tGIS_Shape.MakeEditable();
                        tgis_Shape_0 = ShapeExtensions.UnionWithTopology(tGIS_Topology, tGIS_Shape, tgis_Shape_0, true);
                        @class.Increment(i);
                    }
                }
                @class.Finish();
                // The merged shape's parts are post-processed before success is reported.
                this.CleanPolygonParts(tgis_Shape_0);
                return tgis_Shape_0 != null;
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
