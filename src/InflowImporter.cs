/*
 * Copies inflow values from line shapes onto the junctions of the mesh cells those lines cross.
 * For each junction it keeps an "_inflow" node tied to the junction by a dummy conduit.
 * ImportInflows resets the run state, checks the layers and activates them through a snapshot. It
 * then calls PrepareForRun and passes each chosen shape to ProcessShape with a quadtree of cells.
 * ProcessShape splits the values across the cells and hands each cell to CreateOrUpdateInflowNode,
 * or to CollectUnusedNode when there is nothing to write. Errors and counters accumulate in
 * fields. After the view is restored, the finally block calls WriteReport.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class InflowImporter
{
    /// <summary>
    /// One shared instance, so the counters and lists outlive a run and are reset when
    /// ImportInflows starts.
    /// </summary>
    private static InflowImporter instance;
    private StringBuilder errors;
    private FormMain formMain;
    private int errorCount;
    private int nodesCreated;
    private int nodesUpdated;
    private int linksCreated;
    private string timeSeriesFieldName;
    private PCSWMM.LyrProp.TField inflowFactorField;
    private PCSWMM.LyrProp.TField baseFlowField;
    private List<PCSWMM.LyrProp.TField> fieldList;
    /// <summary>
    /// Uids of inflow nodes that get no flow in this run; they are removed only after the loop.
    /// </summary>
    private List<long> nodesToDelete = new List<long>();
    private HashSet<long> usedNodeUids = new HashSet<long>();

    public static InflowImporter GetInstance()
    {
        if (instance == null)
        {
            instance = new InflowImporter();
        }
        return instance;
    }

    private InflowImporter()
    {
    }

    internal void ImportInflows(bool selectedOnly)
    {
        linksCreated = 0;
        nodesCreated = 0;
        nodesUpdated = 0;
        errorCount = 0;
        nodesToDelete.Clear();
        usedNodeUids.Clear();
        formMain = AppContext.MainForm;
        // Returning before the try means no view restore and no report.
        if (!formMain.GetMeshBuilder().IsEnabled)
        {
            return;
        }
        ViewStateSnapshot snapshot = new ViewStateSnapshot();
        try
        {
            errors = new StringBuilder();
            TGIS_LayerVector inflowLayer;
            if (!formMain.GetMeshBuilder().TryGetInflowLayer(out inflowLayer))
            {
                // Only an unset layer name shows the message and opens the 2D setup. A named but
                // missing layer returns silently, though the finally block still restores the view
                // and writes the report.
                if (string.IsNullOrEmpty(formMain.GetMeshBuilder().InflowLayerName))
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1719"), Localizer2.GetLocalizedString("10854").ToLower()), MessageBoxIcon.Hand);
                    formMain.Show2DSetupDialog();
                }
                return;
            }
            TGIS_LayerVector cellLayer;
            if (!formMain.GetMeshBuilder().TryGetCellLayer(out cellLayer))
            {
                return;
            }
            List<long> shapeIds;
            if (selectedOnly)
            {
                shapeIds = AppHelpers.GetSelectedShapeIds(inflowLayer);
            }
            else
            {
                shapeIds = AppHelpers.GetAllShapeIds(inflowLayer);
            }
            // An empty selection still reaches the finally block, which writes the "nothing done"
            // report.
            if (shapeIds.Count == 0)
            {
                return;
            }
            TGIS_LayerVector nodeLayer = GetInflowNodeLayer();
            if (!snapshot.ActivateLayers(inflowLayer, new string[]
            {
                cellLayer.Name,
                nodeLayer.Name
            }))
            {
                return;
            }
            // Called once, before any shape is processed and before the helpers read node Links.
            formMain.GetProject().PrepareForRun();
            // The quadtree is disposed as soon as every shape has been processed.
            using (ShapeQuadTree cellTree = new ShapeQuadTree(cellLayer, 0.0))
            {
                foreach (long uid in shapeIds)
                {
                    TGIS_Shape inflowShape = inflowLayer.GetShape(uid);
                    if (inflowShape != null)
                    {
                        // Each shape is made editable before ProcessShape reads its fields.
                        inflowShape = inflowShape.MakeEditable();
                        ProcessShape(inflowShape, cellTree);
                    }
                }
            }
            // Deletion is deferred until every shape is processed, so lookups in ProcessShape
            // still find these nodes while the loop runs. Nodes that another line filled are kept.
            nodesToDelete.RemoveAll(id => usedNodeUids.Contains(id));
            if (nodesToDelete.Count > 0)
            {
                formMain.DeleteShapesSafe(nodeLayer, nodesToDelete);
            }
            formMain.GetMeshBuilder().StyleInflowNodesLayer(nodeLayer);
            formMain.GetMeshBuilder().StyleInflowLinksLayer((TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]));
            formMain.RefreshStatusSafe(true);
            formMain.RefreshAttributesAsync();
            formMain.RefreshViewer();
        }
        catch (Exception ex)
        {
            // Any exception ends the run, skips the remaining shapes, and counts the message as
            // one error.
            AddError(ex.Message);
        }
        finally
        {
            snapshot.RestoreView();
            WriteReport();
        }
    }

    private void WriteReport()
    {
        string text;
        StringBuilder report = new StringBuilder();
        // The same count is printed under two labels, one for nodes and one for links.
        // CollectUnusedNode marks only nodes with exactly one dummy conduit.
        if (nodesToDelete.Count > 0)
        {
            text = Localizer2.GetLocalizedString("1888");
            report.AppendLine(Localizer2.GetLocalizedString("10881") + AppConstants.ColonSeparator());
            report.AppendLine(string.Format(text, nodesToDelete.Count, AppConstants.ToolbarLabels()[1]));
            report.AppendLine(string.Format(text, nodesToDelete.Count, AppConstants.ToolbarLabels()[5]));
            report.AppendLine();
        }
        if (nodesCreated > 0 || nodesUpdated > 0)
        {
            report.AppendLine(AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("10875")) + AppConstants.ColonSeparator());
            report.Append("\t" + string.Format(Localizer2.GetLocalizedString("423"), nodesCreated, nodesUpdated));
        }
        if (linksCreated > 0)
        {
            report.AppendLine(string.Format(Localizer2.GetLocalizedString("1893"), linksCreated, AppConstants.ToolbarLabels()[5].ToLower()));
        }
        if (errors.Length > 0)
        {
            report.AppendLine();
            report.Append(string.Format(Localizer2.GetLocalizedString("6415"), errorCount));
            report.AppendLine(errors.ToString());
            // Cleared after reporting so the next run starts with no messages.
            errors.Clear();
        }
        // Used when no section above wrote anything.
        if (report.Length == 0)
        {
            report.AppendLine(Localizer2.GetLocalizedString("10882"));
        }
        string title = Localizer2.GetLocalizedString("10883");
        text = AppHelpers.BuildCopyrightLine(title, formMain.gclass1_0.string_124);
        formMain.WriteLogMessage(text + "\r\n" + report.ToString(), title);
        report.Clear();
    }

    private TGIS_LayerVector GetInflowNodeLayer()
    {
        TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
        // Indices 2, 0 and 3 of GetNodeInflowFields select the time-series, base-flow and factor
        // fields on the node layer; fieldList holds those three for SetFieldValue.
        timeSeriesFieldName = FieldCatalog.GetNodeInflowFields()[2].ShortName;
        baseFlowField = PCSWMM.LyrProp.TField.FindField(layer, FieldCatalog.GetNodeInflowFields()[0].ShortName);
        inflowFactorField = PCSWMM.LyrProp.TField.FindField(layer, FieldCatalog.GetNodeInflowFields()[3].ShortName);
        fieldList = LayerFieldConfig.GetFieldsByNames(layer, new string[]
        {
            timeSeriesFieldName,
            baseFlowField.Name,
            inflowFactorField.Name
        });
        // At least six decimals keep split factors precise, so 1/3 is stored as 0.333333.
        if (inflowFactorField != null && inflowFactorField.FracDigits < 6)
        {
            inflowFactorField.FracDigits = 6;
        }
        return layer;
    }

    private void ProcessShape(TGIS_Shape inflowShape, ShapeQuadTree cellTree)
    {
        string timeSeries = AppHelpers.GetShapeFieldString(inflowShape, MeshBuilder.TimeSeriesFieldName);
        bool hasTimeSeries = !string.IsNullOrEmpty(timeSeries);
        double baseFlow = AppHelpers.GetShapeFieldDouble(inflowShape, MeshBuilder.BaseFlowFieldName);
        // If the line meets no cell, the cell nearest its first vertex is used instead.
        List<long> cellIds = cellTree.FindIntersectingIds(inflowShape, true, null);
        if (cellIds.Count == 0)
        {
            TGIS_Point startPoint = inflowShape.GetPoint(0, 0);
            TGIS_Shape nearestCell = VectorLayerExtensions.LocateShapeNearPoint(cellTree.Layer, startPoint, 0, false);
            if (nearestCell != null)
            {
                cellIds.Add(nearestCell.Uid);
            }
        }
        if (cellIds.Count > 0)
        {
            double value;
            if (hasTimeSeries)
            {
                // The factor is split evenly only when a time series is given. For a line over 4
                // cells it becomes 0.25 per node; with no time series it stays 1.0.
                value = (double)inflowFactorField.FormatNumericValue(1.0 / cellIds.Count);
            }
            else
            {
                value = 1.0;
            }
            // Base flow is also split evenly: 10 over 4 cells gives 2.5 per node.
            baseFlow = (double)baseFlowField.FormatNumericValue(baseFlow / cellIds.Count);
            foreach (long cellId in cellIds)
            {
                TGIS_Shape cell = cellTree.Layer.GetShape(cellId);
                if (cell != null)
                {
                    cell = cell.MakeEditable();
                    // The cell's JunName field names its junction. If no junction has that name,
                    // an error is recorded and the cell is skipped.
                    string junctionName = AppHelpers.GetShapeFieldString(cell, "JunName");
                    TGIS_Shape junction = formMain.gclass27_0.method_60(1, junctionName);
                    if (junction == null)
                    {
                        AddError(ShapeExtensions.GetName(inflowShape) + AppConstants.ColonSeparator() + string.Format(Localizer2.GetLocalizedString("1914"), junctionName));
                    }
                    else
                    {
                        string nodeName = junctionName + "_inflow";
                        // With neither a time series nor base flow, the node is only considered
                        // for deletion.
                        if (!hasTimeSeries && baseFlow == 0.0)
                        {
                            CollectUnusedNode(nodeName);
                        }
                        else
                        {
                            TGIS_Point junctionPoint = junction.GetPoint(0, 0);
                            // The node is placed at the point on the inflow line closest to the
                            // junction.
                            TGIS_Point nodePoint = ShapeExtensions.GetClosestPointOnArc(inflowShape as TGIS_ShapeArc, junctionPoint);
                            TGIS_Shape nodeShape = CreateOrUpdateInflowNode(nodeName, nodePoint, junction);
                            if (nodeShape != null)
                            {
                                // Recorded so the deletion pass keeps this node even if another
                                // line marked it unused.
                                usedNodeUids.Add(nodeShape.Uid);
                                nodeShape.SetField(timeSeriesFieldName, timeSeries);
                                nodeShape.SetField(inflowFactorField.Name, value);
                                ShapeExtensions.SetFieldValue(nodeShape, baseFlowField.Name, baseFlow, fieldList, false);
                            }
                        }
                    }
                }
            }
            return;
        }
        AddError(Localizer2.GetLocalizedString("10884") + ShapeExtensions.GetName(inflowShape));
    }

    private void CollectUnusedNode(string nodeName)
    {
        PCSWMM.TNode tnode = formMain.GetProject().FindNodeInList(4, nodeName);
        if (tnode == null)
        {
            return;
        }
        if (tnode.Links.Count == 1)
        {
            PCSWMM.TLink link = tnode.Links[0];
            // Deletion needs exactly one link. It must be a conduit (type 8) starting at this
            // node, tagged "2D_In", with shape "dummy" in any case. Nodes failing any check are
            // left alone.
            if (link.ObjType == 8 && link.Node1 == nodeName && link.Data[4] == "2D_In" && link.Data[16].ToLower() == "dummy")
            {
                TGIS_Shape nodeShape = tnode.GetShape();
                if (nodeShape != null)
                {
                    nodesToDelete.Add(nodeShape.Uid);
                    return;
                }
            }
        }
    }

    private TGIS_Shape CreateOrUpdateInflowNode(string nodeName, TGIS_Point location, TGIS_Shape junction)
    {
        PCSWMM.TNode tnode = formMain.GetProject().FindNodeInList(4, nodeName);
        if (tnode != null)
        {
            // A node with several links is rejected before nodesUpdated is incremented.
            if (tnode.Links.Count > 1)
            {
                AddError("Inflow node " + nodeName + " has more than one conduit connected to it.");
                return null;
            }
            // Counted as updated even if a later link check below returns null.
            nodesUpdated++;
        }
        else
        {
            // A new node starts at the given location, with tag "2D_In" and the invert elevation
            // taken from the junction's InvertElev field. Its shape is added to the node layer.
            tnode = formMain.GetProject().AddNewObject<PCSWMM.TNode>(4, AppConstants.DisplayLabels()[1], nodeName);
            tnode.SetObjType(4);
            formMain.GetProject().ApplyNodeDefaults(tnode);
            tnode.X = location.X;
            tnode.Y = location.Y;
            tnode.Data[4] = "2D_In";
            tnode.Data[7] = AppHelpers.GetShapeFieldString(junction, "InvertElev");
            TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
            formMain.LayerSynchronizer.AddObjectShape(layer, 4, tnode, null);
            nodesCreated++;
        }
        TGIS_Shape nodeShape = tnode.GetShape();
        PCSWMM.TLink tlink;
        // An existing single link must be a conduit starting at this node, tagged "2D_In" and with
        // shape "dummy". Anything else records an error and returns null, so no values are
        // written.
        if (tnode.Links.Count == 1)
        {
            tlink = tnode.Links[0];
            if (tlink.ObjType != 8)
            {
                AddError("Inflow node " + nodeName + " has a non-conduit connected to it.");
                return null;
            }
            if (tlink.Node1 == nodeName && tlink.Data[4] == "2D_In")
            {
                if (tlink.Data[16].ToLower() != "dummy")
                {
                    AddError("Inflow node " + nodeName + " has a conduit connected to it with shape other than 'Dummy'.");
                    return null;
                }
                nodeShape = tnode.GetShape();
                double dx = Math.Abs(tnode.X - location.X);
                double dy = Math.Abs(tnode.Y - location.Y);
                // The node moves only when it is more than 0.01 off in X or Y; the conduit is then
                // realigned. A 0.005 shift is ignored.
                if (dx > 0.01 || dy > 0.01)
                {
                    tnode.X = location.X;
                    tnode.Y = location.Y;
                    tnode.WriteToShape(nodeShape);
                    tlink.AlignToNodes();
                }
            }
            else
            {
                AddError("Inflow node " + nodeName + " has a conduit connected to it with invalid tag.");
                return null;
            }
        }
        else
        {
            // With no links, a new conduit named like the node runs from the node to the junction.
            tlink = formMain.GetProject().AddNewObject<PCSWMM.TLink>(8, AppConstants.DisplayLabels()[5], nodeName);
            tlink.SetObjType(8);
            formMain.GetProject().AddObject(tlink);
            // Links is filled only by PrepareForRun, so a second line over this cell finds the conduit.
            tnode.Links.Add(tlink);
            tlink.Node1 = nodeName;
            tlink.Node2 = ShapeExtensions.GetName(junction);
            tlink.Data[4] = "2D_In";
            // Stored in upper case; the checks lower-case it before comparing with "dummy".
            tlink.Data[16] = "DUMMY";
            TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
            formMain.LayerSynchronizer.AddObjectShape(layer, 8, tlink, null);
            linksCreated++;
        }
        return nodeShape;
    }

    private void AddError(string message)
    {
        // errorCount counts the messages added, and the report shows it.
        errorCount++;
        errors.AppendLine(message);
    }
}
