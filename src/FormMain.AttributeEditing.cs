/*
 * Holds the main form's handling of drawn shapes and the attribute panel. It keeps a static
 * feedback buffer that is filled, flushed to the log and cleared. It builds a link arc between two
 * picked nodes and creates measure shapes: arc, polygon, rectangle or circle. It keeps the
 * attribute and notes panels in step with the current selection. It reverses links by swapping
 * their end nodes and point order, and lets the user clear expression fields. BeginEdit stores the
 * target layer in tgis_LayerVector_0, and FinishDrawing uses that layer to start the editor shape
 * and then sets it back to null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.LyrProp;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public partial class FormMain
    : System.Windows.Forms.Form, IProjectProvider, IPanelHost, IProgressBar
{
    /// <summary>
    /// Clears the feedback messages.
    /// </summary>
    internal static void ResetMessageBuffer()
    {
        // Setting Length to 0 empties the existing builder and keeps it for reuse, instead of
        // allocating a new one on every reset.
        if (messageBuffer == null)
            messageBuffer = new StringBuilder();
        else
            messageBuffer.Length = 0;
    }

    /// <summary>
    /// Any feedback messages
    /// </summary>
    internal static bool HasPendingMessages()
    {
        // A buffer that was never created counts the same as an empty one.
        return messageBuffer != null && messageBuffer.Length > 0;
    }

    /// <summary>
    /// Returns null when no message was ever appended or reset, but an empty string after a reset,
    /// so callers may need to check for both.
    /// </summary>
    internal static string GetPendingMessages()
    {
        if (messageBuffer == null)
            return null;
        return messageBuffer.ToString();
    }

    /// <summary>
    /// Writes the buffered text to the main form's log under the application title and then empties
    /// the buffer. When nothing is buffered, no log entry is made and preMessage alone is never
    /// written.
    /// </summary>
    internal static void FlushMessages(string preMessage = "")
    {
        if (messageBuffer == null)
            return;
        if (messageBuffer.Length == 0)
            return;
        // preMessage is joined with no separator, and the buffered text already ends with a line
        // break from AppendLine.
        AppContext.MainForm.WriteLogMessage(preMessage + messageBuffer.ToString(), AppConstants.ApplicationTitle);
        messageBuffer.Length = 0;
    }

    /// <summary>
    /// Creates the buffer on first use, so this can be called before ResetMessageBuffer. Each
    /// message lands on its own line.
    /// </summary>
    internal static void AppendMessage(string message)
    {
        //Just put at the end of the buffer.
        if (messageBuffer == null)
            messageBuffer = new StringBuilder();
        messageBuffer.AppendLine(message);
    }

    /// <summary>
    /// Builds a link arc from the shape named by PendingSelectionKey (inlet) to the clicked shape
    /// (outlet), using the first point of each. Nothing happens unless LastFileName equals
    /// SaveMenuLabel, a shape was clicked, and a modifier key is held.
    /// </summary>
    private void CreateLinkFromShape(TGIS_Shape pShape)
    {
        if (LastFileName != AppConstants.SaveMenuLabel || pShape == null)
            return;
        TGIS_LayerVector arrowLayer;
        int iType;
        String arrowDescriptor;
        // The engine decides which arrow layer name and which shapeNameIndexes slot are used:
        // index 3 of the model group names for EPANET, index 5 of the object type names otherwise.
        if (IsEpanetEngine())
        {
            iType = 3;
            arrowDescriptor = ModelConstants.ObjectGroupNames[3];
        }
        else
        {
            iType = 5;
            arrowDescriptor = AppConstants.ObjectTypeNames[5];
        }
        // The equality test matches only Shift alone or Control alone. Holding both keys together
        // does not start a link.
        if (Control.ModifierKeys == Keys.Shift || Control.ModifierKeys == Keys.Control)
        {
            arrowLayer = (TGIS_LayerVector)tgis_ViewerWnd_0.Get(arrowDescriptor);
            if (arrowLayer == null)
                return;
            List<TGIS_Point> tlPoint = new List<TGIS_Point>();
            TGIS_Shape drawnLineShape = gclass27_0.FindShapeInAnyLayer(PendingSelectionKey);
            if (drawnLineShape == null)
                return;
            // The inlet's own layer index is kept so that TryBuildLinkId can strip that layer's ID
            // prefix from the inlet name.
            int layerCtrlIndex = AdjustTypeIndex(GetLayerNameIndex(drawnLineShape.Layer.Name));
            // Each point is read between Lock and Unlock with TGIS_Lock.Projection, and the lock
            // is released right after the read.
            drawnLineShape.Lock(TGIS_Lock.Projection);
            tlPoint.Add(drawnLineShape.GetPoint(0, 0));
            drawnLineShape.Unlock();
            // MakeEditable may return a different instance, so the result replaces pShape before
            // the name and point are read.
            pShape = pShape.MakeEditable();
            String newName = pShape != null ? ShapeExtensions.GetName(pShape) : null;
            pShape.Lock(TGIS_Lock.Projection);
            tlPoint.Add(pShape.GetPoint(0, 0));
            pShape.Unlock();
            // Refuses a link from a node to itself, comparing names without case and surrounding
            // blanks. The check comes after both points are read, so no arc has been created yet.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(newName, PendingSelectionKey))
                return;
            TGIS_Shape drawnArrowShape = AppHelpers.CreateShapeFromList(arrowLayer, tlPoint);
            // The field values are written onto the new arc, so the arc's first point (inlet)
            // matches InletNode and its second point matches OutletNode.
            drawnArrowShape.SetField("InletNode", PendingSelectionKey); // Add InletNode Field value
            drawnArrowShape.SetField("OutletNode", newName);
            // newName is reused as the out argument only after OutletNode has been written. If no
            // free ID can be built, the arc keeps whatever Name its layer gives it.
            if (TryBuildLinkId(PendingSelectionKey, layerCtrlIndex, out newName))
                drawnArrowShape.SetField("Name", newName);
            gclass27_0.ProcessNewShape(drawnArrowShape, true, null, null);

            bool addAutoID;
            // Shape length is recalculated when the settings flag is on, the project is saved, or
            // ConfirmLayerUpdate reports addAutoID.
            ConfirmLayerUpdate(drawnArrowShape.Layer, true, out addAutoID);
            if ((GetSettingsFlag() || IsProjectSaved) | addAutoID)
                ShapeMeasures.UpdateShapeLength(drawnArrowShape, null);
            // The gallery is refreshed only when that object type's name index holds exactly one
            // entry.
            if (shapeNameIndexes[iType].Count() == 1)
                layerCtrl.gclass283_0.RefreshGallery();

            RefreshViewer();
        }
    }

    /// <summary>
    /// Builds a link ID from the inlet node's ID by stripping the node prefix and applying the link
    /// prefix. It returns true only when vmethod_17 reports false for that ID. Any exception, or no
    /// active project, yields false with linkId left null or partly built.
    /// </summary>
    private bool TryBuildLinkId(string nodeId, int nodeTypeIndex, out string linkId)
    {
        TBaseProject pBaseProject = GetActiveProject();
        linkId = null;
        try
        {
            if (pBaseProject != null)
            {
                // Example: a node prefix "J" without format turns "J12" into "12". A link prefix
                // "C" without format then gives "C12".
                nodeId = StripIdPrefix(nodeId, nodeTypeIndex);
                TIDPrefix tIDPrefix;
                // The link prefix comes from IDPrefix slot 3 under EPANET and slot 8 otherwise.
                if (IsEpanetEngine())
                    tIDPrefix = pBaseProject.IDPrefix[3];
                else
                    tIDPrefix = pBaseProject.IDPrefix[8];
                // With a format, the placeholder FormatStr inside Prefix is replaced by the bare
                // ID. For example, Prefix "L-#" with FormatStr "#" and ID "12" gives "L-12".
                if (tIDPrefix.HasFormat)
                    linkId = tIDPrefix.Prefix.Replace(tIDPrefix.FormatStr, nodeId);
                else
                    linkId = (tIDPrefix.Prefix + nodeId);
                // linkId is assigned even when the ID is already taken, so callers must rely on
                // the return value and not on linkId being null.
                return !pBaseProject.IsIdTaken(linkId);
            }
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Cuts a type's ID prefix, and any text after the placeholder, from an ID by position. It does
    /// not check that the ID really starts with that prefix. It runs inside TryBuildLinkId's try
    /// block, after that method has found an active project.
    /// </summary>
    private string StripIdPrefix(string id, int typeIndex)
    {
        int num;
        TIDPrefix tIDPrefix = GetActiveProject().IDPrefix[typeIndex];
        // num is where the ID body starts: the placeholder's position in Prefix when a format is
        // set, otherwise the whole prefix length. When no prefix exists, num is -1.
        if (tIDPrefix.HasFormat)
            num = tIDPrefix.Prefix.IndexOf(tIDPrefix.FormatStr);
        else if (tIDPrefix.Prefix != null)
            num = tIDPrefix.Prefix.Length;
        else
            num = -1;
        // An empty prefix, or a placeholder at position 0, leaves the ID unchanged. num <
        // id.Length ensures at least one character remains after the cut.
        if (num > 0 && num < id.Length)
        {
            id = id.Substring(num);
            if (tIDPrefix.HasFormat && tIDPrefix.FormatStr != null)
            {
                // Example: Prefix "N#_A" with FormatStr "#" gives num 1, so "N12_A" becomes
                // "12_A". The suffix is "_A", found at index 2, which leaves "12".
                string anyOtherSuffix = tIDPrefix.Prefix.Substring(num + tIDPrefix.FormatStr.Length);
                num = id.IndexOf(anyOtherSuffix);
                // An empty suffix (placeholder at the end of Prefix) makes IndexOf return 0, so
                // nothing is trimmed. A suffix at the very start of the body is also left in
                // place.
                if (num > 0)
                {
                    id = id.Substring(0, num);
                }
            }
        }
        return id;
    }

    /// <summary>
    /// Completes a drag from tgis_Point_0 to p2. The draw mode is read by comparing ncommand_21's
    /// image with the images of ncommand_22 to 25: arc, polygon, rectangle or circle. Any other
    /// image resets it to the arc image. Rectangles and circles are built directly in the measure
    /// layer. Arcs and polygons are started through the viewer's editor on tgis_LayerVector_0.
    /// </summary>
    private void FinishDrawing(ref TGIS_Point p2)
    {
        TGIS_Shape tgis_Shape;
        TGIS_ShapeType type;
        var arrowLayer = GetOrCreateMeasureLayer(true);
        PolygonVolumeTool volumeTool;
        if (MapPanel.ncommand_21.Properties.ImageInfo.Image == MapPanel.ncommand_22.Properties.ImageInfo.Image)
        {
            type = TGIS_ShapeType.Arc;
        }
        else if (MapPanel.ncommand_21.Properties.ImageInfo.Image == MapPanel.ncommand_23.Properties.ImageInfo.Image)
        {
            type = TGIS_ShapeType.Polygon;
        }
        else if (MapPanel.ncommand_21.Properties.ImageInfo.Image == MapPanel.ncommand_24.Properties.ImageInfo.Image)
        {
            DeleteSelectedShapes(false);
            type = TGIS_ShapeType.Polygon;
            // Corners go start, same-row end, end, then end-row start. For example, start (0,10)
            // and p2 (4,2) give (0,10), (4,10), (4,2), (0,2). The ring is not closed by repeating
            // the first point.
            TGIS_Point tLeft = new TGIS_Point(tgis_Point_0.X, tgis_Point_0.Y);
            TGIS_Point tRight = new TGIS_Point(p2.X, tgis_Point_0.Y);
            TGIS_Point tBottomRight = new TGIS_Point(p2.X, p2.Y);
            TGIS_Point tBottomLeft = new TGIS_Point(tgis_Point_0.X, p2.Y);
            TGIS_Shape tgis_ShapeRect = arrowLayer.CreateShape(TGIS_ShapeType.Polygon);
            // Reset clears the new shape's geometry, and the Extent lock spans all point additions
            // until Unlock.
            tgis_ShapeRect.Reset();
            tgis_ShapeRect.Lock(TGIS_Lock.Extent);
            tgis_ShapeRect.AddPart();
            tgis_ShapeRect.AddPoint(tLeft);
            tgis_ShapeRect.AddPoint(tRight);
            tgis_ShapeRect.AddPoint(tBottomRight);
            tgis_ShapeRect.AddPoint(tBottomLeft);
            tgis_ShapeRect.Unlock();
        }
        else if (MapPanel.ncommand_21.Properties.ImageInfo.Image == MapPanel.ncommand_25.Properties.ImageInfo.Image)
        {
            DeleteSelectedShapes(false);
            arrowLayer.CS = tgis_ViewerWnd_0.CS;
            type = TGIS_ShapeType.Polygon;
            TGIS_Topology topo = new TGIS_Topology();
            TGIS_Shape point = arrowLayer.CreateShape(TGIS_ShapeType.Point);
            // The centre point is a temporary helper with a zero-size marker. It is deleted again
            // once the buffer polygon exists.
            point.Params.Marker.Size = 0;
            point.Lock(TGIS_Lock.Extent);
            point.AddPart();

            // Without Shift, the circle is centred on the drag's midpoint with half the diagonal
            // as radius. With Shift, the start point is the centre and the full diagonal is the
            // radius. For example, a drag from (0,0) to (6,8) has diagonal 10: centre (3,4) with
            // radius 5, or centre (0,0) with radius 10.
            bool isShiftDown = Control.ModifierKeys == Keys.Shift;
            if (isShiftDown == false)
            {
                double xAvg = tgis_Point_0.X + ((p2.X - tgis_Point_0.X) / 2);
                double yAvg = tgis_Point_0.Y + ((p2.Y - tgis_Point_0.Y) / 2);
                point.AddPoint(new TGIS_Point(xAvg, yAvg));
            }
            else
            {
                point.AddPoint(tgis_Point_0);
            }
            point.Unlock();

            double squareWidth = p2.X - tgis_Point_0.X;
            double squareHeight = p2.Y - tgis_Point_0.Y;
            double hypotenuse = Math.Sqrt(Math.Pow(squareWidth, 2)
                                         + Math.Pow(squareHeight, 2));
            if (isShiftDown == false)
                hypotenuse = hypotenuse / 2.0;  //since draw circle from middle

            tgis_Shape = topo.MakeBuffer(point, hypotenuse, 36, true);
            // When MakeBuffer returns null, no circle is added, but the helper point is still
            // removed.
            if (tgis_Shape != null)
                arrowLayer.AddShape(tgis_Shape, false);
            arrowLayer.Delete(point.Uid);

        }
        else
        {
            MapPanel.ncommand_21.Properties.ImageInfo.Image = MapPanel.ncommand_22.Properties.ImageInfo.Image;
            type = TGIS_ShapeType.Arc;
        }
        // The panel update runs for every draw mode, before the fill styling and the editor step
        // below.
        UpdateAttributePanel();
        // Only the first shape found anywhere in the measure layer gets the blue fill and
        // transparent outline.
        if (MapPanel.ncommand_21.Properties.ImageInfo.Image == MapPanel.ncommand_24.Properties.ImageInfo.Image || MapPanel.ncommand_21.Properties.ImageInfo.Image == MapPanel.ncommand_25.Properties.ImageInfo.Image)
        {
            tgis_Shape = arrowLayer.FindFirst(TGIS_Utils.GisWholeWorld());
            if (tgis_Shape != null)
            {
                ((TGIS_ParamsFeature)tgis_Shape.Params.Area).Color = TGIS_Color.Blue;
                ((TGIS_ParamsFeature)tgis_Shape.Params.Area).OutlineColor = ConversionExtensions.ToTatukColor(Color.Transparent);
            }
        }
        // A PolygonVolumeTool stored in the viewer's Tag, if present, is asked to pick the
        // polygon. Without one, this step is skipped.
        volumeTool = ((Control)tgis_ViewerWnd_0).Tag as PolygonVolumeTool;
        volumeTool?.TryPickPolygon();
        // Without a layer set by BeginEdit, the method ends here. Rectangle and circle shapes are
        // already complete at this point, but arcs and polygons get no editor shape.
        if (tgis_LayerVector_0 == null)
        {
            return;
        }
        if (MapPanel.ncommand_21.Properties.ImageInfo.Image == MapPanel.ncommand_22.Properties.ImageInfo.Image || MapPanel.ncommand_21.Properties.ImageInfo.Image == MapPanel.ncommand_23.Properties.ImageInfo.Image)
        {
            // While a part is being created, a new editor shape starts only when the editor has
            // none, and the flag is then cleared. Otherwise a new shape always starts at p2.
            if (IsCreatingPart)
            {
                if (tgis_ViewerWnd_0.Editor.CurrentShape == null)
                {
                    tgis_ViewerWnd_0.Editor.CreateShape(tgis_LayerVector_0, p2, type);
                }
                IsCreatingPart = false;
            }
            else
            {
                tgis_ViewerWnd_0.Editor.CreateShape(tgis_LayerVector_0, p2, type);
            }
            ((TGIS_ParamsFeature)((TGIS_Shape)tgis_ViewerWnd_0.Editor.CurrentShape).Params.Area).Color = TGIS_Color.Blue;
        }
        // Cleared so that a later call without a fresh BeginEdit does not start another editor
        // shape.
        tgis_LayerVector_0 = null;
    }

    /// <summary>
    /// Selects the measure layer's first shape and checks whether a second one exists. The loop
    /// breaks as soon as FindNext returns a shape, so with two or more shapes only the first is
    /// selected here. One shape shows its own fields; several shapes switch to the multi-selection
    /// view. An empty layer calls ShowShapeFields with null.
    /// </summary>
    private void UpdateAttributePanel()
    {
        bool hadSelection = false;
        TGIS_LayerVector drawingLayer = GetOrCreateMeasureLayer(true);
        TGIS_Shape shape = drawingLayer.FindFirst(TGIS_Utils.GisWholeWorld());
        TGIS_Shape firstshp = shape;
        while (shape != null)
        {
            if (!shape.IsSelected)
                ShapeExtensions.Select(shape);
            shape = drawingLayer.FindNext();
            if (shape != null)
            {
                hadSelection = true;
                break;
            }
        }
        if (hadSelection)
            attrCtrl.ShowSelectedShapes(drawingLayer, true);
        else
            attrCtrl.ShowShapeFields(firstshp);
    }

    internal void ReloadLayerState()
    {
        try
        {
            bool isLayerEditing;
            bool isShapeEditable;

            // While an area is being drawn, only the attribute panel is refreshed and the layer
            // state is left alone.
            if (IsDrawingArea)
            {
                RefreshAttributes(out isLayerEditing, out isShapeEditable);
                return;
            }
            if (GetCurrentLayer() != null)
            {
                // If the pending shape edit cannot be ended, the method stops before any state is
                // marked dirty or refreshed.
                if (!EndShapeEdit())
                    return;
                IsDirty = true;
                CleanupMeasureLayer();
                isLayerEditing = false;
                if (GetCurrentLayer() is TGIS_LayerVector tGIS_LayerVector)
                    isLayerEditing = AppHelpers.HasSelectedShapes(tGIS_LayerVector);
                // Other vector layers are deselected only when the current layer has no selected
                // shapes.
                if (!isLayerEditing)
                    ViewerExtensions.DeselectOtherVectorLayers(tgis_ViewerWnd_0, GetCurrentLayer());
            }
            RefreshMapState();
            // With command 17 on in GIStable, a current layer that resolves to a vector layer gets
            // ApplyStableState. Any other layer is reloaded asynchronously.
            if (GIStable.IsCommand17On())
            {
                TGIS_LayerVector theLayerOnlyIfEquals;
                if (TryGetVectorLayer(out theLayerOnlyIfEquals))
                    ApplyStableState();
                else
                    GIStable.RefreshLayerAsync(GetCurrentLayer());
            }
            // The editing flags returned here are not used further. The call is made for its
            // effect on the attribute and notes panels.
            RefreshAttributes(out isLayerEditing, out isShapeEditable);
            LayerOps.RegisterIfMissing(GetCurrentLayer());
            if (!IsBusy)
                RefreshCurrentView();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Reports the current vector layer's selection. isLayerEditing means at least one shape is
    /// selected, and isShapeEditable means exactly one is. oShape is set only in the single case,
    /// as an editable instance. Exceptions are swallowed, so values already set stay as they are,
    /// for example isLayerEditing true with oShape still null.
    /// </summary>
    internal void GetSelectedShapeState(out bool isLayerEditing, out bool isShapeEditable, out TGIS_Shape oShape)
    {
        oShape = null;
        isLayerEditing = false;
        isShapeEditable = false;
        try
        {
            TGIS_LayerVector v;
            TryGetVectorLayer(out v);
            TGIS_SelectedShapeList selectedList = v?.SelectedList;
            if (selectedList == null)
                return;
            isLayerEditing = selectedList.Count > 0;
            isShapeEditable = selectedList.Count == 1;
            if (isShapeEditable)
            {
                oShape = v.GetShape(selectedList[0]);
                oShape = oShape.MakeEditable();
            }
        }
        catch
        {

        }
    }

    /// <summary>
    /// A plain vector layer is returned as is. A compound vector layer yields its active sub-layer
    /// when FindActiveSubLayer finds one. Any other case returns false with a null layer.
    /// </summary>
    internal bool TryGetVectorLayer(out TGIS_LayerVector oLayer)
    {
        TGIS_LayerVector v;
        if (GetCurrentLayer() != null)
        {
            v = GetCurrentLayer() as TGIS_LayerVector;
            if (v != null)
            {
                oLayer = v;
                return true;
            }
        }
        TGIS_LayerCompoundVector lv = GetCurrentLayer() as TGIS_LayerCompoundVector;
        if (lv != null && VectorLayerExtensions.FindActiveSubLayer(lv, out TGIS_LayerVector oOnlyLayerOrNull))
        {
            {
                oLayer = oOnlyLayerOrNull;
                return true;
            }
        }
        oLayer = null;
        return false;
    }

    /// <summary>
    /// Looks the layer up by name in the viewer, then applies the same plain-or-compound resolution
    /// as TryConvertToVectorLayer.
    /// </summary>
    internal bool TryGetVectorLayerByName(string layerControlFullName, out TGIS_LayerVector vLayer)
    {
        object oLayer = tgis_ViewerWnd_0.Get(layerControlFullName);
        return TryConvertToVectorLayer(oLayer, out vLayer);
    }

    internal bool TryConvertToVectorLayer(object oLayer, out TGIS_LayerVector vLayer)
    {
        TGIS_LayerVector v = oLayer as TGIS_LayerVector;
        if (v != null)
        {
            vLayer = v;
            return true;
        }
        TGIS_LayerCompoundVector lv = oLayer as TGIS_LayerCompoundVector;
        if (lv != null && VectorLayerExtensions.FindActiveSubLayer(lv, out TGIS_LayerVector oOnlyLayerOrNull))
        {
            {
                vLayer = oOnlyLayerOrNull;
                return true;
            }
        }
        vLayer = null;

        return false;
    }

    /// <summary>
    /// Here "editable" means the current vector layer has at least one selected shape.
    /// </summary>
    internal bool IsLayerEditable()
    {
        TGIS_LayerVector gisLayer = GetCurrentVectorLayer();
        if (gisLayer == null) return false;
        return AppHelpers.HasSelectedShapes(gisLayer);
    }

    /// <summary>
    /// Only plain vector layers are checked in this scan; compound layers return null from the cast
    /// and are skipped.
    /// </summary>
    internal bool AnyLayerEditable()
    {
        foreach (string item in GetLayerNames())
        {
            TGIS_LayerVector layerVector = tgis_ViewerWnd_0.Get(item) as TGIS_LayerVector;
            if (layerVector == null)
            {
                continue;
            }
            if (AppHelpers.HasSelectedShapes(layerVector))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Appends the selection to a form's caption. A single selected shape adds the separator and
    /// its name. A multiple selection adds LogFolder() followed by the lower-cased layer name. Only
    /// a plain vector current layer counts; otherwise the helpers receive null.
    /// </summary>
    public void AppendStateToTitle(Form form)
    {
        TGIS_LayerVector tGIS_LayerVector = null;
        TGIS_LayerVector layerVector = GetCurrentLayer() as TGIS_LayerVector;
        if (layerVector != null)
        {
            tGIS_LayerVector = layerVector;
        }

        TGIS_Shape osingleTLine;
        if (AppHelpers.TryGetSingleSelectedShape(tGIS_LayerVector, out osingleTLine) && osingleTLine != null)
        {
            form.Text = (form.Text + AppConstants.ColonSeparator() + ShapeExtensions.GetName(osingleTLine));
        }
        else if (AppHelpers.HasMultipleSelectedShapes(tGIS_LayerVector))
        {
            form.Text = (form.Text + AppConstants.LogFolder() + GetLayerTypeSuffix());
        }
    }

    private string GetLayerTypeSuffix()
    {
        // A missing or pixel current layer yields an empty suffix.
        if (GetCurrentLayer() != null && !(GetCurrentLayer() is TGIS_LayerPixel))
        {
            return GetLayerDisplayName(GetCurrentLayer()).ToLower();
        }
        return "";
    }

    internal void RefreshAttributesAsync()
    {
        // Off the UI thread, the refresh is queued with BeginInvoke and the caller does not wait
        // for it. On the UI thread, it runs at once.
        if (InvokeRequired)
        {
            BeginInvoke((Action)RefreshAttributesNow);
        }
        else
            RefreshAttributesNow();
    }

    private void RefreshAttributesNow()
    {
        RefreshAttributes(out bool isLayerEditing, out bool isShapeEditable);
    }

    /// <summary>
    /// Manages the setting the attributes in the attribute window
    /// </summary>
    internal void RefreshAttributes(out bool isLayerEditing, out bool isShapeEditable)
    {
        TGIS_LayerVector tGIS_LayerVector = null;
        TGIS_Shape singleLink = null;
        isLayerEditing = false;
        isShapeEditable = false;
        try
        {
            // With ncommand_21 checked, the measure layer drives the panel, and both out flags
            // stay false.
            if (MapPanel.ncommand_21.Checked)
            {
                UpdateAttributePanel();
            }
            else if (GetCurrentLayer() != null && !(GetCurrentLayer() is TGIS_LayerPixel))
            {
                if (TryGetVectorLayer(out tGIS_LayerVector))
                {
                    GetSelectedShapeState(out isLayerEditing, out isShapeEditable, out singleLink);
                }
                // With no selection, the panel is emptied and the project notes are shown. One
                // shape shows its fields, and several shapes use the multi-selection view. Notes
                // for shapes are loaded only for known layer names.
                if (!isLayerEditing)
                {
                    attrCtrl.ShowShapeFields(null);
                    NotesPanel.LoadProjectNotes();
                }
                else if (isShapeEditable)
                {
                    attrCtrl.ShowShapeFields(singleLink);
                    if (IsKnownLayerName(tGIS_LayerVector.Name))
                        NotesPanel.LoadShapeNotes(singleLink);
                }
                else
                {
                    attrCtrl.ShowSelectedShapes(tGIS_LayerVector, false);
                    if (IsKnownLayerName(tGIS_LayerVector.Name))
                        NotesPanel.LoadSelectedShapeNotes(tGIS_LayerVector, new List<long>(tGIS_LayerVector.SelectedList));
                }
                attrCtrl.propGrid.Refresh();

            }
            else
            {
                attrCtrl.ShowShapeFields(null);
            }
        }
        catch (Exception e)
        {
            // Errors are written to the console and leave the attribute panel empty rather than
            // reaching the caller.
            Console.Write(e.ToString());
            attrCtrl.ShowShapeFields(null);
        }
    }

    internal void CancelEditing()
    {
        // The editor edit ends first, then DeleteSelectedShapes(true) runs, the panel is cleared,
        // and editing restarts through StartEditing.
        tgis_ViewerWnd_0.Editor.EndEdit();
        DeleteSelectedShapes(true);
        attrCtrl.ShowShapeFields(null);
        StartEditing();
    }

    internal void BeginEdit()
    {
        // Returns at once when MapPanel.method_63 reports true.
        if (MapPanel.method_63())
        {
            return;
        }
        // The editing path runs only when neither method_0 nor method_1 of GetRealtimeRunManager holds;
        // otherwise method_40 handles the request.
        if (!GetRealtimeRunManager().method_0() && !GetRealtimeRunManager().method_1())
        {
            TGIS_LayerVector theLayer = GetCurrentVectorLayer();
            if (theLayer == null)
                return;
            // A pending shape edit must end successfully before a new edit session starts.
            if (!EndShapeEdit())
                return;
            if (IsAwaitingSecondClick)
            {
                IsAwaitingSecondClick = false;
                ((Control)tgis_ViewerWnd_0).Refresh();
            }
            ShowLayerPanel();
            attrCtrl.ShowShapeFields(null);
            CleanupMeasureLayer();
            if (MapPanel.ncommand_37.Checked)
            {
                ToggleMeasureMode(false);
            }
            MapPanel.CheckDrawTool();
            ResetViewer();
            IsDirty = true;
            // The viewer is switched to Edit mode only if it is not already in it.
            if (tgis_ViewerWnd_0.Mode != TGIS_ViewerMode.Edit)
            {
                tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Edit;
            }
            // The layer stored here is what FinishDrawing later uses to start the editor shape.
            tgis_LayerVector_0 = theLayer;
            MapPanel.method_104();
            return;
        }
        GetRealtimeRunManager().ShowHelp();
    }

    internal void MarkDirty()
    {
        IsDirty = true;
    }

    /// <summary>
    /// Sends the chosen shape to the hydraulic panel. With the navigator on and ncommand_22
    /// checked, this is the first measure-layer shape, and the layer is not created if missing.
    /// Otherwise it is the single selected shape of the current non-pixel layer. Node layers look
    /// up a node, link layers look up a link, and plain arcs build a conduit profile under SWMM
    /// when GetMeshBuilder's bool_4 is set.
    /// </summary>
    internal void SyncShapeToProject()
    {
        TGIS_LayerVector layer = null;
        TGIS_Shape shape = null;
        TBaseProject project = GetActiveProject();
        try
        {
            if (project == null)
            {
                return;
            }
            if (IsNavigatorChecked())
            {
                if (MapPanel.ncommand_22.Checked)
                {
                    layer = GetOrCreateMeasureLayer(false);
                    shape = layer != null ? layer.FindFirst(TGIS_Utils.GisWholeWorld()) : null;
                }
            }
            else
            {
                if (GetCurrentLayer() == null || GetCurrentLayer() is TGIS_LayerPixel)
                {
                    return;
                }
                layer = (TGIS_LayerVector)GetCurrentLayer();
                AppHelpers.TryGetSingleSelectedShape(layer, out shape);
            }
            if (shape != null)
            {
                shape = shape.MakeEditable();
                int typeIndex = GetLayerNameIndex(layer.Name);
                bool isNode = IsLayerTypeEnabled(typeIndex);
                bool isLink = IsLayerTypeExtended(typeIndex);
                if (!isNode && !isLink)
                {
                    if (IsSwmmEngine() && GetMeshBuilder().bool_4 && shape.ShapeType == TGIS_ShapeType.Arc)
                    {
                        ConduitProfileBuilder.GetInstance().BuildProfile(shape, null);
                    }
                }
                else
                {
                    string name = ShapeExtensions.GetName(shape);
                    // The layer index is passed through AdjustTypeIndex before it is used for
                    // project lookups.
                    typeIndex = AdjustTypeIndex(typeIndex);
                    // isNode is tested first, so a type that reports both node and link is handled
                    // as a node.
                    if (isNode)
                    {
                        TBaseNode node = project.LookupNode(typeIndex, name);
                        HydraulicPanel.ShowProfileForNode(node);
                    }
                    else if (isLink)
                    {
                        TLink link = project.FindLinkInList(typeIndex, name);
                        HydraulicPanel.ShowProfileForLink(link);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Reverses a link's direction. It swaps InletNode and OutletNode on the shape, swaps Node1 and
    /// Node2 on the link, and reverses the point order. With a null messages builder, each problem
    /// is shown in a dialog. Otherwise problems are appended, so batch callers can collect them. It
    /// returns true only when the reversal is done.
    /// </summary>
    internal bool TryCommitLink(string linkName, StringBuilder messages)
    {
        string message;
        TBaseProject project = GetActiveProject();
        if (!GetRealtimeRunManager().method_0() && !GetRealtimeRunManager().method_1())
        {
            TLink link = project != null ? project.FindLinkInAnyList(linkName) : null;
            TGIS_Shape shape = link != null ? link.GetLinkShape() : null;
            if (link != null && shape != null)
            {
                shape = shape.MakeEditable();
                string inletNode = AppHelpers.GetShapeFieldString(shape, "InletNode");
                string outletNode = AppHelpers.GetShapeFieldString(shape, "OutletNode");
                // The old outlet becomes the new inlet, so it must exist as a node in the project.
                TBaseNode node = project.FindNodeInAnyList(outletNode);
                if (node == null)
                {
                    message = string.Format(Localizer2.GetLocalizedString("660"), outletNode);
                    if (messages == null)
                        FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                    else
                        messages.AppendLine(message);
                    return false;
                }
                // Under SWMM, the reversal is refused when the old outlet node has ObjType 5.
                if (IsSwmmEngine() && node.ObjType == 5)
                {
                    message = string.Format(Localizer2.GetLocalizedString("661"), linkName, outletNode);
                    if (messages == null)
                        FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                    else
                        messages.AppendLine(message);
                    return false;
                }
                List<TField> fields = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "InletNode");
                // Both fields are written through SetShapeAttribute with the layer's field
                // definitions, crossed over so each takes the other's old value.
                SetShapeAttribute(shape, "InletNode", outletNode, false, fields, false);
                fields = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "OutletNode");
                SetShapeAttribute(shape, "OutletNode", inletNode, false, fields, false);
                link.Node1 = outletNode;
                link.Node2 = inletNode;
                HydraulicPanel.RefreshLinkShape(shape);
                // SWMM links with ObjType 8 also get their slope recalculated.
                if (IsSwmmEngine() && link.ObjType == 8)
                    AppendShapeSlope(shape, null);
                // Reversing the points last keeps the geometry direction consistent with the
                // swapped InletNode and OutletNode values.
                gclass27_0.ReverseShapePoints(shape);
                return true;
            }
            message = string.Format(Localizer2.GetLocalizedString("2861"), linkName);
            if (messages == null)
                FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
            else
                messages.AppendLine(message);
            return false;
        }
        GetRealtimeRunManager().ShowHelp();
        return false;
    }

    /// <summary>
    /// The true or false result of the check is dropped.
    /// </summary>
    internal void AddFieldExpression(TGIS_LayerVector layer, string fieldName)
    {
        List<string> names = new List<string>() { fieldName };
        TryAddExpressionFields(layer, names);
    }

    /// <summary>
    /// Checks whether any vector params section uses the given field names, in its query or in its
    /// label text, and refreshes the viewer when one does. The names of fields returned by
    /// GetFieldsByNames are appended to the caller's list, so that list grows. Each ParamsList
    /// entry is cast to TGIS_ParamsSectionVector.
    /// </summary>
    internal bool TryAddExpressionFields(TGIS_LayerVector layer, List<string> names)
    {
        if (layer == null)
            return false;
        bool found = false;
        List<TField> fields = LayerFieldConfig.GetFieldsByNames(layer, names.ToArray());
        for (int i = 0; i < fields.Count; i++)
            names.Add(fields[i].Name);
        for (int i = 0; i < layer.ParamsList.Count; i++)
        {
            TGIS_ParamsSectionVector section = (TGIS_ParamsSectionVector)layer.ParamsList[i];
            for (int j = 0; j < names.Count; j++)
            {
                if (section.Query != null && section.Query.IndexOf(names[j]) >= 0)
                {
                    found = true;
                    break;
                }
                if (section.Labels.Value != null && section.Labels.Value.IndexOf(names[j]) > 0)
                {
                    found = true;
                    break;
                }
            }
            if (found)
                break;
        }
        if (found)
            RefreshViewer();
        return found;
    }

    /// <summary>
    /// Offers to turn the named expression fields into plain fields. Returns true when expression
    /// fields exist and the user picks anything but button 0. Returns false when there are none, or
    /// after they have been cleared.
    /// </summary>
    internal bool PromptExpressionFields(string title, TGIS_LayerVector layer, string[] fieldNames, Form owner)
    {
        StringBuilder fieldList = new StringBuilder();
        List<TField> expressionFields = new List<TField>();
        LayerFieldConfig config = VectorLayerExtensions.GetOrCreateLayerWrapper(layer);
        for (int i = 0; i < fieldNames.Length; i++)
        {
            TField field = config.GetFieldFromDictionary(fieldNames[i]);
            if (field != null && field.IsExpression)
            {
                expressionFields.Add(field);
                // The detail text joins field long names with "<br/>", which the task dialog shows
                // as line breaks.
                if (fieldList.Length == 0)
                    fieldList.Append(field.LongName);
                else
                    fieldList.Append("<br/>" + field.LongName);
            }
        }
        if (expressionFields.Count > 0)
        {
            TaskDialog dialog = new TaskDialog(owner);
            string mainText;
            string text = Localizer2.GetLocalizedString("8748");
            dialog.AddButtonWithDetail(0, PCSWMM.Properties.Resources.greenCheckMark48, Localizer2.GetLocalizedString("604"), string.Format(text, title));
            text = Localizer2.GetLocalizedString("8749");
            dialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("32"), string.Format(text, title));
            // One field is named directly in the main text with no detail text. Several fields
            // show their count in the main text and the list as detail text.
            if (expressionFields.Count == 1)
            {
                mainText = string.Format(Localizer2.GetLocalizedString("8750"), expressionFields[0].LongName, layer.Caption);
                text = string.Empty;
            }
            else
            {
                mainText = string.Format(Localizer2.GetLocalizedString("8751"), expressionFields.Count, layer.Caption);
                text = fieldList.ToString();
            }
            dialog.ConfigureDialogWithDetails(title, mainText, text, Nevron.UI.WinForm.Controls.TaskDialogButtons.None, 0);
            int result = dialog.ShowDialog();
            if (result == 0)
            {
                for (int i = 0; i < expressionFields.Count; i++)
                {
                    TField field = expressionFields[i];
                    // Clearing class261_0 and Expression and setting DataEntryType to 0 removes
                    // the expression from each field. Both the attribute and table views are then
                    // refreshed.
                    field.class261_0 = null;
                    field.Expression = null;
                    field.DataEntryType = 0;
                }
                RefreshAttributesAsync();
                RefreshStableView();
            }
            else
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Delegates to ShapeExtensions.SetFieldValue and returns its string result.
    /// </summary>
    internal string SetShapeAttribute(TGIS_Shape shape, string fieldName, object value, bool flag, List<TField> fields, bool notify = false)
    {
        return ShapeExtensions.SetFieldValue(shape, fieldName, value, fields, notify);
    }

    private void ReversePartsForLayer(TGIS_LayerVector layer)
    {
        // Only arc layers are handled; any other layer is left unchanged.
        if (layer == null || layer.DefaultShapeType != TGIS_ShapeType.Arc)
            return;
        try
        {
            AppHelpers.ShowWaitCursor();
            List<long> ids = AppHelpers.GetSelectedShapeIds(layer);
            for (int i = 0; i < ids.Count; i++)
            {
                TGIS_Shape shape = layer.GetShape(ids[i]);
                shape = shape.MakeEditable();
                ReversePartOrder(shape);
            }
            RefreshStatusSafe(false);
        }
        finally
        {
            // The wait cursor is reset in finally, so it is restored even if a shape fails
            // partway.
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// Reverses the point order inside each part and keeps the parts in their original order. For
    /// example, a part A,B,C becomes C,B,A. A shape with no parts is left untouched.
    /// </summary>
    internal void ReversePartOrder(TGIS_Shape shape)
    {
        if (shape == null)
            return;
        int partCount = shape.GetNumParts();
        if (partCount > 0)
        {
            List<TGIS_Point>[] parts = new List<TGIS_Point>[partCount];
            for (int part = 0; part < partCount; part++)
            {
                parts[part] = new List<TGIS_Point>();
                int size = shape.GetPartSize(part);
                for (int i = 0; i < size; i++)
                    parts[part].Insert(0, shape.GetPoint(part, i));
            }
            // The geometry is cleared and rebuilt from the saved lists under one Extent lock.
            shape.Reset();
            shape.Lock(TGIS_Lock.Extent);
            for (int part = 0; part < partCount; part++)
            {
                shape.AddPart();
                for (int i = 0; i < parts[part].Count; i++)
                    shape.AddPoint(parts[part][i]);
            }
            shape.Unlock();
        }
    }

    internal void CommitSelectedLinks()
    {
        TGIS_LayerVector layer;
        TGIS_Shape shape;
        int index;
        string text;
        bool anyCommitted = false;
        List<long> ids;
        StringBuilder messages = new StringBuilder();
        if (!GetRealtimeRunManager().method_0() && !GetRealtimeRunManager().method_1())
        {
            layer = GetCurrentVectorLayer();
            if (layer == null)
                return;
            // Only arc layers are handled.
            if (layer.DefaultShapeType != TGIS_ShapeType.Arc)
                return;
            index = GetLayerNameIndex(layer.Name);
            // Arcs that are not link types are reversed geometrically only, after method_88 runs
            // on each of them when GetTransectManager allows it.
            if (!IsLayerTypeExtended(index))
            {
                if (GetTransectManager().bool_0 && GetTransectManager().method_16(layer))
                {
                    ids = AppHelpers.GetSelectedShapeIds(layer);
                    for (index = 0; index < ids.Count; index++)
                    {
                        shape = layer.GetShape(ids[index]);
                        if (shape != null)
                        {
                            shape = shape.MakeEditable();
                            GetTransectManager().ReverseTransectShape(shape);
                        }
                    }
                    RefreshStatusSafe(false);
                    RefreshAttributesAsync();
                }
                // The part reversal runs whether or not the transect branch ran.
                ReversePartsForLayer(layer);
                return;
            }
            ids = AppHelpers.GetSelectedShapeIds(layer);
            // Reversing more than one link first asks for confirmation, and anything but OK
            // cancels the whole batch.
            if (ids.Count > 1)
            {
                text = string.Format(Localizer2.GetLocalizedString("662"), ids.Count);
                if (FormMessage.ShowTextWithKindAndIcon(text, MessageButtons.const_1, MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.OK)
                    return;
            }
            for (index = 0; index < ids.Count; index++)
            {
                shape = layer.GetShape(ids[index]);
                if (shape != null)
                {
                    shape = shape.MakeEditable();
                    string name = ShapeExtensions.GetName(shape);
                    // A shared messages builder collects every failure, so they are logged once
                    // under a single title instead of one dialog each.
                    if (TryCommitLink(name, messages))
                        anyCommitted = true;
                }
            }
            text = messages.ToString();
            if (!string.IsNullOrEmpty(text))
                WriteLogMessage(text, Localizer2.GetLocalizedString("663"));
            // Refreshes run only when at least one link was reversed. The viewer is also redrawn
            // when the HeadStyle of MapPanel.method_12 is non-zero.
            if (anyCommitted)
            {
                RefreshStatusSafe(true);
                RefreshAttributesAsync();
                if (MapPanel.method_12().HeadStyle != 0)
                    RefreshViewer();
            }
            return;
        }
        GetRealtimeRunManager().ShowHelp();
    }

    /// <summary>
    /// Runs only in Edit mode while IsDirty is false. BeginEdit sets IsDirty to true, so a freshly
    /// started edit is not ended here until something clears that flag.
    /// </summary>
    internal void OnMapIdle()
    {
        if (tgis_ViewerWnd_0.Mode == TGIS_ViewerMode.Edit && !IsDirty)
        {
            EndShapeEdit();
            if (GetCurrentLayer() != null)
                RefreshStatusSafe(IsKnownLayerName(GetCurrentLayer().Name));
        }
    }
}
