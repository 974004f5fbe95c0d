/*
 * Checks a shape after it is drawn or edited on the map and asks the user how to roll back when a
 * check fails. ValidateShape chooses the check from the shape's layer: boundary and subcatchment
 * polygons need three distinct vertices, and link lines need two distinct ends that snap to two
 * different nodes. SWMM node polygons and generic polygons need more than three points. Failures
 * go through AskRollback, which shows a dialog and applies the answer. The MapPanel.ncommand_17
 * check state chooses between shape-editing and drawing wording and handling. CommitShape must run
 * before an edit so RevertShape has vertices to restore.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using TatukGIS.NDK;
using System.Drawing.Imaging;
using Utility = PCSWMM.Utility;

partial class ShapeEditHelper
{
    private FormMain formMain;
    /// <summary>
    /// Snapshot of the vertices of each part, taken by CommitShape and written back by
    /// RestorePoints.
    /// </summary>
    private List<TGIS_Point>[] originalParts;

    #region edit Shapes - local functions

    internal ShapeEditHelper(FormMain mainForm)
    {
        this.formMain = mainForm;
    }
    /// <summary>
    /// A null shape is ignored. The snapshot is taken before the shape goes to the editor, so a
    /// later "No" in the draw dialog restores the pre-edit vertices.
    /// </summary>
    internal void CommitShape(TGIS_Shape shape)
    {
        if (shape == null)
        {
            return;
        }

        this.StoreOriginalPoints(shape);

        this.formMain.MapPanel.EditExistingShape(shape, 0);
        this.formMain.ResetPartIndex();
        this.formMain.MapPanel.UpdateCommandStates2();
    }
    private void StoreOriginalPoints(TGIS_Shape shape)
    {
        originalParts = AppHelpers.GetShapeParts(shape);
    }
    /// <summary>
    /// Writes back whatever the most recent CommitShape stored, whichever shape it came from.
    /// </summary>
    internal void RestorePoints(TGIS_Shape shape)
    {
        AppHelpers.SetShapeParts(shape, originalParts);
    }
    /// <summary>
    /// The first matching branch wins, so a layer that is both a link layer and a known layer takes
    /// the link path. The result is false when a check fails and the rollback answer keeps editing.
    /// It is true when all checks pass or the answer ends or reverts the edit.
    /// </summary>
    internal bool ValidateShape(TGIS_Shape shape)
    {
        //the calling function must check for null shape
        if (!formMain.IsKindZeroLayer(shape.Layer.Name) && !formMain.GetRunoffSettings().IsSubcatchmentLayer(shape.Layer))
        {
            if (formMain.GetActiveProject() != null && formMain.GetActiveProject().IsLinkLayerName(shape.Layer.Name))
            {
                if (!this.ValidateCatchmentLink(shape))
                {
                    return false;
                }
            }
            else if (formMain.IsKnownLayerName(shape.Layer.Name))
            {
                string message;

                // The node polygon check runs only for the SWMM engine and standard type index 4.
                // Other known layers go straight to FinalizeShape.
                if (formMain.IsSwmmEngine() && FormMain.GetStandardTypeIndex(shape.Layer.Name)== 4 && !ValidateNodePolygon(shape, out message))
                {
                    return this.AskRollback(message,shape);
                }

                if (!FinalizeShape(shape))
                {
                    return false;
                }
            }
            else if (formMain.GetTransectManager().bool_0 && formMain.GetTransectManager().method_16(shape.Layer))
            {
                if (!this.ValidateMainline(shape))
                {
                    return false;
                }
            }
            else if (formMain.GetTransectManager().method_17(shape.Layer))
            {
                if (!this.ValidateMainline(shape))
                {
                    return false;
                }
            }
            else
            {
                if (!this.ValidateGenericShape(shape))
                {
                    return false;
                }


                // Only generic shapes that passed reach the mesh builder, because a failed
                // rollback returns first.
                formMain.GetMeshBuilder().OnShapeAdded(shape);
            }


        }
        else
        {
            // Kind-zero and subcatchment layers are checked as boundaries.
            if (!this.ValidateBoundary(shape))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Null and non-polygon shapes pass with a null message. Callers rely on the layer already
    /// being a node layer.
    /// </summary>
    private bool ValidateNodePolygon(TGIS_Shape shape, out string message)
    {
        //the calling function must ensure that the shape belongs to a node layer
        message = null;
        if (shape != null && shape.ShapeType == TGIS_ShapeType.Polygon)
        {
            // A ring repeats its first vertex, so a triangle has four points. Three or fewer
            // points means at most two distinct corners.
            if (shape.GetNumPoints() <= 3)
            {
                
                message = Localizer2.GetLocalizedString("10638") + "\r\n\r\n";

                if (formMain.MapPanel.ncommand_17.Checked) //shape editing
                {
                    message = message + Localizer2.GetLocalizedString("10639");
                }
                else
                {
                    message = message + FormatDrawRollbackText(shape);
                }
                return false;
            }
            
            // Only an InfiltrationLayer gets the passing polygon saved to its node.
            InfiltrationLayer infiltrationLayer = shape.Layer as InfiltrationLayer;
            if (infiltrationLayer != null)
            {
              infiltrationLayer.SaveShapeToNode(shape);

            }
        }
        
        return true;
    }
    /// <summary>
    /// Rejects a boundary with fewer than three distinct vertices through the rollback dialog.
    /// Otherwise subcatchment shapes are committed as LID shapes and other shapes are finalized.
    /// </summary>
    private bool ValidateBoundary(TGIS_Shape shape)
    {
        string message;
        if (!CheckBoundarySize(shape, out message))
        {
            return AskRollback(message,shape);
        }

        if (formMain.GetRunoffSettings().IsSubcatchmentLayer(shape.Layer))
        {
            return this.CommitLidShape(shape);
        }
        else
        {
            return this.FinalizeShape(shape);
        }
        
    }
    /// <summary>
    /// Always returns true. In edit mode it gives the shape a generated Name, registers and selects
    /// it, then assigns an outlet and a default record. Otherwise the area is refreshed according
    /// to the settings flag.
    /// </summary>
    private bool CommitLidShape(TGIS_Shape shape)
    {
        bool layerUpdated;
        formMain.ConfirmLayerUpdate(shape.Layer, true, out layerUpdated);


        if (formMain.MapPanel.ncommand_17.Checked)
        {
            string name;
            name = formMain.GetRunoffSettings().GenerateId();
            shape.SetField("Name", name);
            formMain.GetRunoffSettings().AddShape(shape, true, null);
            ShapeExtensions.Select(shape);
            if (formMain.MapPanel.ncommand_17.Checked)
            {
                formMain.AssignOutlet(shape, null);
                formMain.AssignDefaultRecord(shape);
            }
        }
        else if (formMain.GetSettingsFlag())
        {
            ShapeMeasures.UpdateShapeArea(shape, null);
        }

        // Each path refreshes the area at most once. Example: edit mode with the flag on skips
        // both updates, while non-edit mode with the flag off updates only if the project is saved
        // or the layer update was confirmed.
        if (!formMain.GetSettingsFlag() && (formMain.IsProjectSaved || layerUpdated))
        {
            ShapeMeasures.UpdateShapeArea(shape, null);
        }
        return true;

    }
    /// <summary>
    /// Always returns true. Grid-link shapes get their length refreshed and LID-control shapes get
    /// their area refreshed. Example: a grid-link arc in non-edit mode with the settings flag on
    /// runs UpdateShapeLength once.
    /// </summary>
    private bool FinalizeShape(TGIS_Shape shape)
    {
        bool isGridLink = formMain.IsKindFiveName(shape.Layer.Name);
        bool isLidControl = formMain.IsKindZeroLayer(shape.Layer.Name) || formMain.GetRunoffSettings().IsSubcatchmentLayer(shape.Layer);
        bool layerUpdated = false;
        // The layer update is confirmed only for these two kinds. Other layers leave layerUpdated
        // false and skip every measure update below.
        if (isGridLink || isLidControl)
        {
            formMain.ConfirmLayerUpdate(shape.Layer, true, out layerUpdated);
        }

        if (formMain.MapPanel.ncommand_17.Checked)
        {
            // In edit mode the shape is passed to gclass27_0.method_13 and selected. Only
            // LID-control shapes also get an outlet and a default record.
            formMain.gclass27_0.method_13(shape, true, null, null);
            ShapeExtensions.Select(shape);
            if (formMain.MapPanel.ncommand_17.Checked && isLidControl)
            {
                formMain.AssignOutlet(shape, null);
                formMain.AssignDefaultRecord(shape);
            }
        }
        else if(formMain.GetSettingsFlag())
        {
            if (isGridLink)
            {
                ShapeMeasures.UpdateShapeLength(shape, null);
            }
            else if(isLidControl)
            {
                ShapeMeasures.UpdateShapeArea(shape, null);
            }
            
        }

        if (!formMain.GetSettingsFlag() && (formMain.IsProjectSaved || layerUpdated))
        {
            if (isGridLink)
            {
                ShapeMeasures.UpdateShapeLength(shape, null);
            }
            else if(isLidControl)
            {
                ShapeMeasures.UpdateShapeArea(shape, null);
            }
        }

        return true;
    }
    private bool ValidateGenericShape(TGIS_Shape shape)
    {
        string message;
        
        // Chooses the check by the layer's default shape type. Layers of other shape types pass
        // without any check.
        if (shape.Layer.DefaultShapeType == TGIS_ShapeType.Arc)
        {
            if (!IsValidLine(shape))
            {
                message = BuildTooShortMessage(shape, "585");
                return AskRollback(message,shape);
            }
            else
            {
                // The name is refreshed only when gclass1_0.string_131 names this layer, compared
                // trimmed and case-insensitively, and the engine is SWMM.
                if (formMain.gclass1_0 != null && !string.IsNullOrEmpty(formMain.gclass1_0.string_131) &&
                    AppHelpers.EqualsIgnoreCaseTrimmed(shape.Layer.Name, formMain.gclass1_0.string_131) &&
                    formMain.IsSwmmEngine())
                {
                    formMain.MapPanel.UpdateShapeName(shape);
                }
            }


        }
        else if (shape.Layer.DefaultShapeType == TGIS_ShapeType.Polygon && shape.GetNumPoints() <= 3) //must have more than 3 points as its default ie final pointis the same as the first
        {
            message = BuildTooShortMessage(shape, "586");
            return AskRollback(message,shape);
        }
        
        return true;
    }
    /// <summary>
    /// Requires a valid line and then the transect manager's method_52 check. Either failure goes
    /// to the rollback dialog.
    /// </summary>
    private bool ValidateMainline(TGIS_Shape shape)
    {
        string message;
        if (!IsValidLine(shape))
        {
            message = BuildTooShortMessage(shape, "584");
            return AskRollback(message,shape);
        }
        // The mode ArcDirection == 1 needs a context value, so it falls back to 0 when method_1 returns
        // null.
        if (formMain.GetTransectManager().ArcDirection == 1 && formMain.GetContext().GetSelectedFile() == null)
        {
            formMain.GetTransectManager().ArcDirection = 0;
        }
        TGIS_ShapeArc currentArc = (TGIS_ShapeArc)formMain.tgis_ViewerWnd_0.Editor.CurrentShape;
        if (!formMain.GetTransectManager().method_52(currentArc, out message))
        {
            // Falls back to a generic message when method_52 fails without supplying one.
            if (message == null)
            {
                message = Localizer2.GetLocalizedString("10264");
            }
            return AskRollback(message,shape);
        }
        return true;
    }
    /// <summary>
    /// Geometry is checked before node snapping because AssignEndNodes reads and rewrites the first
    /// and last vertices.
    /// </summary>
    private bool ValidateCatchmentLink(TGIS_Shape shape)
    {
        string message;
        if (!IsValidLine(shape))
        {
            message = BuildTooShortMessage(shape, "564");
            return AskRollback(message,shape);
        }
        if (!AssignEndNodes(shape, out message))
        {
            return AskRollback(message,shape);
        }

        return FinalizeShape(shape);
    }
    /// <summary>
    /// A null shape returns false without a dialog. Any exception is shown to the user and also
    /// returns false.
    /// </summary>
    private bool AskRollback(string message, TGIS_Shape shape)
    {
        try
        {
            
            if (shape == null)
            {
                return false;
            }

            Utility.DlgResult result = ShowRollbackDialog(message, shape);

            if (formMain.MapPanel.ncommand_17.Checked)
            {
                return this.HandleShapeEditResult(result,shape);
            }
            return this.HandleDrawResult(result, shape);
        }
        catch (Exception eX)
        {
            AppHelpers.ShowErrorDialog(eX, null);
        }
        return false;

    }
    /// <summary>
    /// Cancel deletes the shape, ends the edit, resets the edit layer and returns true. Any other
    /// answer keeps the shape selected and returns false.
    /// </summary>
    private bool HandleShapeEditResult(Utility.DlgResult result, TGIS_Shape shape)
    {
        if (result == Utility.DlgResult.Cancel)
        {
            formMain.tgis_ViewerWnd_0.Editor.DeleteShape();
            formMain.tgis_ViewerWnd_0.Editor.EndEdit();
            ResetEditLayer();
            return true;
        }

        ShapeExtensions.Select(shape);
        // Moves the editor onto the last vertex. Example: PointCount 5 gives 4, and PointCount 0
        // is clamped by Max to 0 rather than -1.
        int lastPointIndex = Math.Max(0, formMain.tgis_ViewerWnd_0.Editor.PointCount - 1);
        if (lastPointIndex != formMain.tgis_ViewerWnd_0.Editor.PointPos)
        {
            formMain.tgis_ViewerWnd_0.Editor.PointPos = lastPointIndex;
        }

        return false;

    }
    /// <summary>
    /// Vertices are restored before EndEdit so the editor closes on the original geometry.
    /// </summary>
    private void RevertShape(TGIS_Shape shape)
    {
        this.RestorePoints(shape);
        formMain.tgis_ViewerWnd_0.Editor.EndEdit();
        formMain.MarkDirty();
        ShapeExtensions.Select(shape);
    }
    /// <summary>
    /// Clears the edit layer first. In edit mode it then re-attaches the current layer if that
    /// layer is a vector layer, and marks the form dirty.
    /// </summary>
    private void ResetEditLayer()
    {
        formMain.SetEditLayer(null);
        formMain.RefreshAttributesAsync();
       

        if (formMain.MapPanel.ncommand_17.Checked)
        {
            TGIS_LayerVector layer = formMain.GetCurrentLayer() as TGIS_LayerVector;
            if (layer != null)
            {
                formMain.SetEditLayer(layer);
            }
        }
        
        if (formMain.MapPanel.ncommand_17.Checked)
        {
            formMain.MarkDirty();
        }
    }

    //Return true to store the edit and continue editing
    //Return false to cancel editing
    private bool HandleDrawResult(Utility.DlgResult result, TGIS_Shape shape)
    {
        // Recalculating the extent keeps the layer bounds from including the deleted shape. The
        // result of EndShapeEdit becomes the return value.
        if (result == Utility.DlgResult.Cancel)
        {
            formMain.gclass27_0.DeleteShape(shape);
            formMain.RefreshStatusSafe(formMain.IsKnownLayerName(shape.Layer.Name));

            ((TGIS_Layer) shape.Layer)?.RecalcExtent();
            formMain.layerCtrl.gclass283_0.RefreshGallery();

            return formMain.EndShapeEdit();
        }
        else if (result == Utility.DlgResult.No)
        {
            RevertShape(shape);
            ResetEditLayer();
            return true;
        }

        //Continue editing the current shape
        ShapeExtensions.Select(shape);
        return false;

    }

    /// <summary>
    /// Shape editing gets an OK/Cancel dialog and drawing gets a Yes/No/Cancel dialog.
    /// </summary>
    private Utility.DlgResult ShowRollbackDialog(string message, TGIS_Shape shape)
    {

        
        if (formMain.MapPanel.ncommand_17.Checked)
        {
            return this.ShowShapeEditDialog(message, shape); //shape editing
        }

        return this.ShowDrawDialog(message, shape);

    }
    private Utility.DlgResult ShowShapeEditDialog(string message, TGIS_Shape shape)
    {
        string shapeName = (shape != null) ? ShapeExtensions.GetName(shape) : null;
        
        string caption;

        string layerName = formMain.GetLayerDisplayName(shape?.Layer);

        caption = Localizer2.GetLocalizedString("598") + " " + layerName;
        if (!string.IsNullOrEmpty(shapeName))
        {
            caption = caption + ": " + shapeName;
        }

        layerName = layerName?.ToLower();
        // string.Format throws for a message that is not a valid format string. That exception is
        // swallowed, so such a message is shown as it was passed in.
        try
        {
            message = string.Format(message, layerName);
        }
        catch
        {
        }

        FormMessage formMessage = new FormMessage(message, caption, MessageButtons.MBOKCancelButtons, MessageBoxIcon.Hand);
        formMessage.SetYesText(Localizer2.GetLocalizedString("600"));
        formMessage.SetCancelText(Localizer2.GetLocalizedString("35"), true);
        formMessage.ShowDialog();
        // The answer is read from the static FormMessage.LastResult after ShowDialog returns and
        // before the form is disposed.
        Utility.DlgResult result = FormMessage.LastResult;
        formMessage.Dispose();
        return result;
    }
    private Utility.DlgResult ShowDrawDialog(string message, TGIS_Shape shape)
    {


        string caption = GetDrawCaption(shape);

        if (message != null)
        {
            // Formatting happens only when a {0} placeholder is present, so messages without one
            // are left untouched.
            if (message.IndexOf("{0}") >= 0)
            {
                string layerName = formMain.GetLayerDisplayName(shape?.Layer);
                layerName = layerName?.ToLower();
                message = string.Format(message, layerName);
            }
        }

        FormMessage formMessage = new FormMessage(message, caption, MessageButtons.MBYesNoCancelButtons, MessageBoxIcon.Hand);
        formMessage.SetYesText(Localizer2.GetLocalizedString("600"));
        formMessage.SetNoText(Localizer2.GetLocalizedString("593"));
        formMessage.SetCancelText(Localizer2.GetLocalizedString("35"), true);
        formMessage.ShowDialog();
        Utility.DlgResult result = FormMessage.LastResult;
        formMessage.Dispose();
        return result;
    }
    /// <summary>
    /// Known layers get a caption built from the layer display name and, if present, the shape
    /// name. Any other layer gets one generic caption.
    /// </summary>
    private string GetDrawCaption(TGIS_Shape shape)
    {
        string layerName = (shape.Layer)?.Name;
        string caption;
        if (formMain.IsKnownLayerName(layerName))
        {
            string shapeName = ShapeExtensions.GetName(shape);
            string displayName = formMain.GetLayerDisplayName(shape.Layer);
            
            caption = Localizer2.GetLocalizedString("599") + " " + displayName;
            
            if (!string.IsNullOrEmpty(shapeName))
            {
                caption = caption + ": " + shapeName;
            }

        }
        else
        {
            caption = Localizer2.GetLocalizedString("656");
        }
        return caption;
    }
    /// <summary>
    /// Example: points (1,1),(1,1) fail as a zero-length line, while (1,1),(2,1) pass. One point or
    /// none always fails.
    /// </summary>
    private bool IsValidLine(TGIS_Shape shape)
    {
        int numPoints = shape.GetNumPoints();
        if (numPoints < 2)
        {
            return false;
        }
        if (numPoints == 2)
        {
            TGIS_Point firstPoint = shape.GetPoint(0, 0);
            TGIS_Point lastPoint = shape.GetPoint(0, shape.GetNumPoints() - 1);
            if (firstPoint.X == lastPoint.X && firstPoint.Y == lastPoint.Y)
            {
                return false;
            }
        }
        // With more than three points the shape may be changed here, so this check is not free of
        // side effects.
        if (numPoints > 3)
        {
            ShapeExtensions.ReverseRingIfCrossing(shape);
        }
        return true;
    }
    /// <summary>
    /// The localized text for textKey, then a blank line, then the shape-editing or drawing
    /// rollback hint.
    /// </summary>
    private string BuildTooShortMessage(TGIS_Shape shape, string textKey)
    {
        string result = Localizer2.GetLocalizedString(textKey) + "\r\n\r\n";
        if (formMain.MapPanel.ncommand_17.Checked) //Shape editing
        {
            result += this.FormatEditRollbackText(shape);
        }
        else
        {
            result += this.FormatDrawRollbackText(shape);
        }

        return result;
    }
    private string FormatEditRollbackText(TGIS_Shape shape)
    {
        string kindName = this.GetShapeKindName(shape);
        return string.Format(Localizer2.GetLocalizedString("565"), kindName);
    }
    private string FormatDrawRollbackText(TGIS_Shape shape)
    {
        string kindName = this.GetShapeKindName(shape);
        return string.Format(Localizer2.GetLocalizedString("569"), kindName);
    }
    /// <summary>
    /// Starts from the layer name. A valid layer type index swaps in the engine's label, and a
    /// layer of another type uses a lowercased generic arc or polygon word. If neither engine is
    /// active, a valid index keeps the layer name.
    /// </summary>
    private string GetShapeKindName(TGIS_Shape shape)
    {
        string name = shape.Layer?.Name;
        int layerTypeIndex = formMain.GetLayerTypeIndex(shape.Layer); 
        if (formMain.IsValidLayerType(layerTypeIndex))
        {
            if (formMain.IsSwmmEngine())
            {
                name = AppConstants.DisplayLabels()[layerTypeIndex];
            }
            else if (formMain.IsEpanetEngine())
            {
                name = ModelConstants.InletLabelList()[layerTypeIndex];
            }
        }
        else if (shape.Layer != null)
        {
            if (shape.Layer.DefaultShapeType == TGIS_ShapeType.Arc)
            {
                name = Localizer2.GetLocalizedString("868").ToLower();
            }
            else if (shape.Layer.DefaultShapeType == TGIS_ShapeType.Polygon)
            {
                name = Localizer2.GetLocalizedString("867").ToLower();
            }
        }
        return name;
    }
    /// <summary>
    /// Example: a square ring A,B,C,D,A has four distinct vertices and passes, while A,B,A has two
    /// and fails.
    /// </summary>
    private bool CheckBoundarySize(TGIS_Shape shape, out string message)
    {
        message = null;
        // Fewer than three distinct vertices, whether or not the ring repeats its first point.
        if (AppHelpers.GetShapeParts(shape).SelectMany(part => part).Distinct().Count() < 3)
        {
            message = Localizer2.GetLocalizedString("567") + "\r\n\r\n";

            if (formMain.MapPanel.ncommand_17.Checked) //Shape editing
            {
                message = message + Localizer2.GetLocalizedString("568");
            }
            else
            {
                message = message + this.FormatDrawRollbackText(shape);
            }

            return false;
        }
        return true;
    }
    /// <summary>
    /// Snaps the start and then the end of the line to nodes, and writes InletNode and OutletNode.
    /// A matching project link is also moved. It fails with a mode-specific message when an end
    /// finds no node or when both ends find the same node.
    /// </summary>
    private bool AssignEndNodes(TGIS_Shape shape, out string message)
    {
        message = null;
        // The link is looked up by the shape's name before snapping. When no link exists, only the
        // shape attributes are updated.
        PCSWMM.TLink link = formMain.GetActiveProject().FindLinkInAnyList(shape != null ? ShapeExtensions.GetName(shape) : null);
        string upstreamNode = this.SnapEndToNode(shape, 0);
        if (upstreamNode == "")
        {
            if (formMain.MapPanel.ncommand_17.Checked)
            {
                message = Localizer2.GetLocalizedString("570") + "\r\n\r\n" + Localizer2.GetLocalizedString("571");
            }
            else
            {
                message = Localizer2.GetLocalizedString("572") + "\r\n\r\n" + this.FormatDrawRollbackText(shape);
            }
            return false;
        }
        string downstreamNode = this.SnapEndToNode(shape, 1);
        if (downstreamNode == "")
        {
            if (formMain.MapPanel.ncommand_17.Checked)
            {
                message = Localizer2.GetLocalizedString("574") + "\r\n\r\n" + Localizer2.GetLocalizedString("575");
            }
            else
            {
                message = Localizer2.GetLocalizedString("576") + "\r\n\r\n" + this.FormatDrawRollbackText(shape);
            }
            return false;
        }
        // A link whose ends land on one node is rejected, and the message names that node.
        if (upstreamNode == downstreamNode)
        {
            message = Localizer2.GetLocalizedString("6565") + AppConstants.ColonSeparator() + upstreamNode;
            return false;
        }
        formMain.SetShapeAttribute(shape, "InletNode", upstreamNode, false, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "InletNode"), false);
        if (link != null)
        {
            // MoveLinkEnd receives the old Node1 before Node1 is overwritten, so this order
            // matters. Node2 follows the same pattern.
            formMain.GetActiveProject().MoveLinkEnd(link, link.Node1, upstreamNode);
            link.Node1 = upstreamNode;
        }
        formMain.SetShapeAttribute(shape, "OutletNode", downstreamNode, false, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "OutletNode"), false);
        if (link != null)
        {
            formMain.GetActiveProject().MoveLinkEnd(link, link.Node2, downstreamNode);
            link.Node2 = downstreamNode;
        }
        return true;
    }
    /// <summary>
    /// Moves the first (endIndex 0) or last vertex onto the reference point of the node whose
    /// centroid is nearest. It returns that node's name, or an empty string when no node is found.
    /// </summary>
    private string SnapEndToNode(TGIS_Shape shape, int endIndex)
    {
        TGIS_Point endPoint;
        if (endIndex == 0)
        {
            endPoint = shape.GetPoint(0, 0);
        }
        else
        {
            endPoint = shape.GetPoint(0, shape.GetNumPoints() - 1);
        }
        TGIS_Shape nodeShape;
        ShapeFinder finder = new ShapeFinder(null);
        if (finder.FindNearestCentroid(endPoint, out nodeShape))
        {
            // Copies every vertex of part 0, replaces the chosen end, then resets the shape and
            // re-adds all the vertices as a single part while the ViewerLock is held.
            shape = shape.MakeEditable();
            TGIS_Point[] points = new TGIS_Point[shape.GetNumPoints()];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = shape.GetPoint(0, i);
            }
            if (endIndex == 0)
            {
                points[0] = ShapeExtensions.GetReferencePoint(nodeShape, false);
            }
            else
            {
                points[points.Length - 1] = ShapeExtensions.GetReferencePoint(nodeShape, false);
            }
            ViewerLock viewerLock = new ViewerLock(formMain.tgis_ViewerWnd_0);
            shape.Reset();
            shape.Lock(TGIS_Lock.Projection);
            shape.AddPart();
            for (int j = 0; j < points.Length; j++)
            {
                shape.AddPoint(points[j]);
            }
            shape.Unlock();
            viewerLock.ReleaseLock();
            if (nodeShape == null)
            {
                return null;
            }
            return ShapeExtensions.GetName(nodeShape);
        }
        // An empty string means no node was found, and AssignEndNodes treats that as failure.
        return "";
    }
    #endregion

}
