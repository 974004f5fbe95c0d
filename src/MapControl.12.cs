using Microsoft.WindowsAPICodePack.Dialogs;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using System.Linq;

public partial class MapControl : UserControl, ITabHost, IListHost, IFavoriteStore, IMessageFilter, IGraphicsPainter, INamedLayer
{
    #region Methods
    /// <summary>
    /// Collects the selected links into one chain and builds a drag handle for every node on it, in
    /// order from the upstream end. It returns false when nothing is selected, when the selection
    /// branches, forms a loop or splits into pieces, when a link points against the chain, or when
    /// a node has no shape.
    /// </summary>
    private bool TryFindEditPath(out TGIS_LayerVector tgis_LayerVector_1)
    {
        tgis_LayerVector_1 = null;
        editState.TargetUid = -1L;
        editState.Points = null;
        editState.Offsets = null;
        dragHandles.Clear();
        editState.LinkMap.Clear();
        try
        {
            List<TLink> list = new List<TLink>();
            TBaseProject project = mainForm.GetActiveProject();
            string[] layers = mainForm.GetLayerNames();
            for (int i = 0; i < layers.Length; ++i)
            {
                if (mainForm.IsLayerTypeExtended(i))
                {
                    var layerGroup = mainForm.IsEpanetEngine() ? i : i + 3;
                    TGIS_LayerVector layer = (TGIS_LayerVector)GisViewer.Get(layers[i]);
                    if (layer != null)
                    {
                        List<long> selectedUids = AppHelpers.GetSelectedShapeIds(layer);
                        for (int j = 0; j < selectedUids.Count; ++j)
                        {
                            TGIS_Shape shape = layer.GetShape(selectedUids[j]).MakeEditable();
                            string id = ShapeExtensions.GetName(shape);
                            TLink baseObject2 = project.vmethod_13(layerGroup, id);
                            if (baseObject2 != null)
                            {
                                list.Add(baseObject2);
                                if (tgis_LayerVector_1 == null)
                                {
                                    tgis_LayerVector_1 = layer;
                                }
                            }
                        }
                    }
                }
            }

            if (list.Count == 0)
            {
                return false;
            }
            Dictionary<string, int> nodeIdOccCnt = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            for (int i = 0; i < list.Count; ++i)
            {
                TLink link = list[i];
                if (nodeIdOccCnt.ContainsKey(link.Node1))
                {
                    int value;
                    nodeIdOccCnt.TryGetValue(link.Node1, out value);
                    ++value;
                    // A node used by more than two selected links is a branch, so the selection
                    // cannot be one chain.
                    if (value > 2)
                    {
                        return false;
                    }

                    nodeIdOccCnt[link.Node1] = value;
                }
                else
                {
                    nodeIdOccCnt.Add(link.Node1, 1);
                }

                if (nodeIdOccCnt.ContainsKey(link.Node2))
                {
                    int value;
                    nodeIdOccCnt.TryGetValue(link.Node2, out value);
                    ++value;
                    if (value > 2)
                    {
                        return false;
                    }

                    nodeIdOccCnt[link.Node2] = value;
                }
                else
                {
                    nodeIdOccCnt.Add(link.Node2, 1);
                }
            }
            List<string> list2 = new List<string>();
            foreach (KeyValuePair<string, int> keyValuePair in nodeIdOccCnt)
            {
                if (keyValuePair.Value == 1)
                {
                    list2.Add(keyValuePair.Key);
                }
            }

            // A simple chain has exactly two nodes that are used once, its two ends. A closed loop
            // has none and disjoint pieces have more than two, so both are rejected.
            if (list2.Count != 2)
            {
                return false;
            }
            string item = list2[0];
            int k;
            // Starts the walk from the end that is Node1 of some link. If the first end is never a
            // Node1, the other end is used.
            for (k = 0; k < list.Count; ++k)
            {
                TLink link2 = list[k];
                if (link2.Node1 == item)
                {
                    break;
                }
            }
            if (k >= list.Count)
            {
                item = list2[1];
            }
            nodeIdOccCnt.Clear();
            for (k = 0; k < list.Count; ++k)
            {
                TLink link3 = list[k];
                // A link ID that appears twice in the selection makes Add throw, and the catch
                // below turns that into an error dialog.
                nodeIdOccCnt.Add(link3.ID, k);
            }
            TBaseNode object1 = project.vmethod_10(item);
            double num = 0.0;
            for (k = 0; k < list.Count; ++k)
            {
                TGIS_Shape shape2 = (object1 != null) ? object1.GetShape() : null;
                if (shape2 == null)
                {
                    return false;
                }
                TLink link4 = null;
                int i;
                // Follows only a selected link that leaves this node as its Node1. The chain must
                // therefore run Node1 to Node2 the whole way, or the walk stops and returns false.
                for (i = 0; i < object1.Links.Count; ++i)
                {
                    link4 = object1.Links[i];
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(link4.Node1, object1.ID) && nodeIdOccCnt.ContainsKey(link4.ID))
                    {
                        break;
                    }
                }
                if (link4 == null || i >= object1.Links.Count)
                {
                    return false;
                }
                // Removing the visited link stops the walk from taking the same link twice.
                nodeIdOccCnt.Remove(link4.ID);
                MapControl.EditTarget @class = new MapControl.EditTarget(object1.ID);
                shape2.Lock(TGIS_Lock.Extent);
                @class.StartPoint = shape2.GetPoint(0, 0);
                shape2.Unlock();
                shape2 = link4.GetLinkShape();
                @class.Description = link4.ID;
                // A missing or unparsable Length field counts as 0. That shortens the chain total
                // and moves the Relocate spacing.
                @class.Distance = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape2, "Length"));
                this.dragHandles.Add(@class);
                object1 = project.vmethod_10(link4.Node2);
                num += @class.Distance;
            }
            // Total length of the chain's links. SelectEditShape divides it by the reference line
            // length to space the handles.
            editState.Scale = num;
            if (object1 == null)
            {
                return false;
            }
            TGIS_Shape tgis_Shape = mainForm.gclass27_0.method_61(object1.ID);
            if (tgis_Shape == null)
            {
                return false;
            }
            tgis_Shape.Lock(TGIS_Lock.Extent);
            this.editState.SecondPoint = tgis_Shape.GetPoint(0, 0);
            tgis_Shape.Unlock();
            // The last handle belongs to the downstream end node. It has no outgoing link, so its
            // Description and Distance are never set.
            MapControl.EditTarget class2 = new MapControl.EditTarget(object1.ID);
            class2.StartPoint = this.editState.SecondPoint;
            dragHandles.Add(class2);
            this.editState.FirstPoint = dragHandles[0].StartPoint;
            int selectedIndex = cmbSnapLayers.SelectedIndex;
            cmbSnapLayers.Items.Clear();
            for (int i = 0; i < this.GisViewer.Items.Count; ++i)
            {
                TGIS_LayerVector tgis_LayerVector2 = this.GisViewer.Items[i] as TGIS_LayerVector;
                if (tgis_LayerVector2 != null && tgis_LayerVector2.DefaultShapeType == TGIS_ShapeType.Arc && !mainForm.IsKnownLayerName(((TGIS_Layer)tgis_LayerVector2).Name))
                {
                    cmbSnapLayers.Items.Add(((TGIS_Layer)tgis_LayerVector2).Name);
                }
            }
            // Restores the earlier snap layer choice when it is still in range, or else falls back
            // to the last entry. When the list is empty this gives -1, which clears the selection.
            if (selectedIndex >= ((ListBox.ObjectCollection)this.cmbSnapLayers.Items).Count || selectedIndex < 0)
            {
                selectedIndex = ((ListBox.ObjectCollection)cmbSnapLayers.Items).Count - 1;
            }
            this.cmbSnapLayers.SelectedIndex = selectedIndex;
            this.lblLayer.Text = Localizer2.GetLocalizedString("2366");
            return true;
        }
        catch (Exception exception_)
        {
            AppHelpers.ShowErrorDialog(exception_, null);
        }
        return false;
    }

    internal TGIS_Shape LocateShapeAt(TGIS_Point tgis_Point_3)
    {
        TGIS_LayerVector gis_LayerVector = this.GetEditLayer();
        if (gis_LayerVector == null)
        {
            return null;
        }
        // The search tolerance is five screen pixels turned into map units by the current zoom.
        return gis_LayerVector.Locate(tgis_Point_3, 5.0 / this.GisViewer.Zoom, true);
    }

    /// <summary>
    /// Snaps the handles to the given reference shape and commits only if every handle snapped.
    /// Otherwise nothing is changed, and a message is shown in Snap and Insert modes.
    /// </summary>
    internal bool TryCommitEdit(TGIS_Shape tgis_Shape_1)
    {
        if (tgis_Shape_1 == null)
        {
            return false;
        }
        tgis_Shape_1 = tgis_Shape_1.MakeEditable();
        this.SelectEditShape(tgis_Shape_1);
        bool allSnapped = true;
        for (int i = 0; i < this.dragHandles.Count; i++)
        {
            if (!this.dragHandles[i].IsSnapped)
            {
                allSnapped = false;
                break;
            }
        }
        if (allSnapped)
        {
            bool result = this.CommitPath();
            mainForm.RefreshStatusSafe(true);
            return result;
        }
        if (FormMain.IsNetworkLoaded && (this.editMode == EditModes.Snap || this.editMode == EditModes.Insert))
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2367"), MessageBoxIcon.Hand);
        }
        return false;
    }

    /// <summary>
    /// Moves each chain node to its snapped point, gives each chain link the new vertices, and
    /// updates the other links attached to the moved nodes. Entry 0 of tlink_0 and list_3 is
    /// unused, because link i joins node i-1 to node i.
    /// </summary>
    private void ApplyEditedNodes(TBaseNode[] tbaseNode_0, TLink[] tlink_0, List<TGIS_Point>[] list_3)
    {
        Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        Dictionary<string, TLink> dictionary2 = new Dictionary<string, TLink>(StringComparer.InvariantCultureIgnoreCase);
        // Starts at 1 to match the layout of the link array. Any link in this map counts as part
        // of the chain and is skipped by UpdateConnectedLinks.
        for (int i = 1; i < tlink_0.Length; i++)
        {
            dictionary.Add(tlink_0[i].ID, i);
        }
        ChartFieldWriter @class = new ChartFieldWriter(mainForm);
        for (int i = 0; i < tbaseNode_0.Length; i++)
        {
            MapControl.EditTarget class2 = dragHandles[i];
            TBaseNode tbaseNode = tbaseNode_0[i];
            TGIS_Shape tgis_Shape = tbaseNode.GetShape();
            TGIS_Point tgis_Point = class2.EndPoint;
            // Handle points are in the viewer's coordinate system. They are converted to the node
            // layer's system only when the two differ and the shape is locked below Extent level.
            if (!((TGIS_Layer)tgis_Shape.Layer).CS.Equals(this.GisViewer.CS) && tgis_Shape.LockLevel < TGIS_Lock.Extent)
            {
                tgis_Point = ((TGIS_Layer)tgis_Shape.Layer).CS.FromCS(this.GisViewer.CS, tgis_Point);
            }
            // A polygon node is shifted as a whole by the node's move before its X and Y are set,
            // so its outline follows it.
            if (tgis_Shape is TGIS_ShapePolygon)
            {
                tbaseNode.Offset(tgis_Point.X - tbaseNode.X, tgis_Point.Y - tbaseNode.Y);
            }
            tbaseNode.X = tgis_Point.X;
            tbaseNode.Y = tgis_Point.Y;
            tbaseNode.WriteToShape(tgis_Shape);
        }
        // Node 0 has no upstream handle, so no elbow or translation applies to it. Its other links
        // are only gathered for the write below.
        this.UpdateConnectedLinks(tbaseNode_0[0], null, dictionary, dictionary2);
        for (var i = 1; i < tlink_0.Length; ++i)
        {
            var link = tlink_0[i];
            link.ClearVertices();
            link.SetPoints(list_3[i]);
            var shape = link.GetLinkShape();
            @class.method_26(shape, link);
            var node = tbaseNode_0[i];
            // Handle i-1 is the upstream end of link i. UpdateConnectedLinks uses it to find other
            // links that join the same two nodes.
            var classMVar = this.dragHandles[i - 1];
            this.UpdateConnectedLinks(node, classMVar, dictionary, dictionary2);
        }
        // Links outside the chain are written once each, after all nodes have moved. That way a
        // link touching two moved nodes is saved with both ends updated.
        foreach (var item in dictionary2.Values)
        {
            var baseObject = item;
            TGIS_Shape shape = baseObject?.GetLinkShape();
            @class.method_26(shape, baseObject);
        }
        if (@class.bool_0)
        {
            @class.method_4();
        }
        // The committed positions become the new base, so a later move or reset starts from them.
        for (int i = 0; i < tbaseNode_0.Length; i++)
        {
            MapControl.EditTarget class6 = dragHandles[i];
            class6.StartPoint = class6.EndPoint;
        }
        mainForm.RefreshViewer();
    }

    /// <summary>
    /// Handles links at the node that are not in the chain. A link running from the previous
    /// handle's node to this node is bent into an elbow when LinkInfo is found for it, or else its
    /// vertices are shifted by the previous handle's move. Every such link is queued in
    /// dictionary_7 to be written.
    /// </summary>
    private void UpdateConnectedLinks(TBaseNode tbaseNode_0, MapControl.EditTarget class1049_0, Dictionary<string, int> dictionary_6, Dictionary<string, TLink> dictionary_7)
    {
        for (int i = 0; i < tbaseNode_0.Links.Count; ++i)
        {
            TLink link = tbaseNode_0.Links[i];
            if (!dictionary_6.ContainsKey(link.ID))
            {
                if (class1049_0 != null && AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, class1049_0.Name) && AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, tbaseNode_0.ID))
                {
                    bool flag;
                    MapControl.LinkInfo class2;
                    if (editState.LinkMap.ContainsKey(link.ID))
                    {
                        flag = true;
                        editState.LinkMap.TryGetValue(link.ID, out class2);
                    }
                    else
                    {
                        flag = this.method_275(link, out class2);
                    }
                    if (flag)
                    {
                        TGIS_Point p_ = class1049_0.EndPoint;
                        MapControl.EditTarget class3 = null;
                        int j = 0;
                        while (j < this.dragHandles.Count)
                        {
                            if (this.dragHandles[j].Name == tbaseNode_0.ID)
                            {
                                class3 = this.dragHandles[j];
                                break;
                            }
                            else
                            {
                                j++;
                            }
                        }
                        if (class3 != null)
                        {
                            TGIS_Point tgis_Point = class3.EndPoint;
                            this.BuildElbowLink(p_, tgis_Point, link, class2);
                        }
                    }
                    else
                    {
                        link.TranslateVertices(class1049_0.EndPoint.X - class1049_0.StartPoint.X, class1049_0.EndPoint.Y - class1049_0.StartPoint.Y);
                    }
                }
                if (!dictionary_7.ContainsKey(link.ID))
                {
                    dictionary_7.Add(link.ID, link);
                }
            }
        }
    }

    /// <summary>
    /// Replaces the link's vertices with two points offset by class1050_0.Length at right angles to
    /// the segment from tgis_Point_3 to tgis_Point_4. This keeps a parallel link visibly apart from
    /// the chain link.
    /// </summary>
    private void BuildElbowLink(TGIS_Point tgis_Point_3, TGIS_Point tgis_Point_4, TLink tlink_0, MapControl.LinkInfo class1050_0)
    {
        tlink_0.ClearVertices();
        
        TGIS_Layer tgis_Layer = VectorLayerExtensions.FindLayerByName(this.GisViewer, AppConstants.ObjectTypeNames[5]);
        if (!((TGIS_Layer)tgis_Layer).CS.Equals(this.GisViewer.CS))
        {
            tgis_Point_3 = ((TGIS_Layer)tgis_Layer).CS.FromCS(this.GisViewer.CS, tgis_Point_3);
            tgis_Point_4 = ((TGIS_Layer)tgis_Layer).CS.FromCS(this.GisViewer.CS, tgis_Point_4);
        }
        
        var num5 = TGIS_Utils.GisPoint2Point(tgis_Point_3, tgis_Point_4);

        double d = Math.Abs(tgis_Point_4.X - tgis_Point_3.X);
        // The x offset is |dy|·L/dist and the y offset is |dx|·L/dist, so the offset always has
        // length L. For example, (0,0) to (10,0) with L = 2 gives offsets 0 and 2.
        double num3 = Math.Abs(tgis_Point_4.Y - tgis_Point_3.Y) * class1050_0.Length / num5;
        double num6 = d * class1050_0.Length / num5;
        double d2;
        double num4;
        // Selected links go to the right of the travel direction and the rest to the left. The
        // example above gives (0,-2),(10,-2) when selected and (0,2),(10,2) otherwise.
        if (class1050_0.IsSelected)
        {
            if (tgis_Point_4.Y > tgis_Point_3.Y)
            {
                d2 = tgis_Point_3.X + num3;
            }
            else
            {
                d2 = tgis_Point_3.X - num3;
            }
            if (tgis_Point_4.X > tgis_Point_3.X)
            {
                num4 = tgis_Point_3.Y - num6;
            }
            else
            {
                num4 = tgis_Point_3.Y + num6;
            }
            tlink_0.AddVertex(d2, num4);
            if (tgis_Point_4.Y > tgis_Point_3.Y)
            {
                d2 = tgis_Point_4.X + num3;
            }
            else
            {
                d2 = tgis_Point_4.X - num3;
            }
            if (tgis_Point_4.X > tgis_Point_3.X)
            {
                num4 = tgis_Point_4.Y - num6;
            }
            else
            {
                num4 = tgis_Point_4.Y + num6;
            }
            tlink_0.AddVertex(d2, num4);
            return;
        }
        if (tgis_Point_4.Y > tgis_Point_3.Y)
        {
            d2 = tgis_Point_3.X - num3;
        }
        else
        {
            d2 = tgis_Point_3.X + num3;
        }
        if (tgis_Point_4.X > tgis_Point_3.X)
        {
            num4 = tgis_Point_3.Y + num6;
        }
        else
        {
            num4 = tgis_Point_3.Y - num6;
        }
        tlink_0.AddVertex(d2, num4);
        if (tgis_Point_4.Y > tgis_Point_3.Y)
        {
            d2 = tgis_Point_4.X - num3;
        }
        else
        {
            d2 = tgis_Point_4.X + num3;
        }
        if (tgis_Point_4.X > tgis_Point_3.X)
        {
            num4 = tgis_Point_4.Y + num6;
        }
        else
        {
            num4 = tgis_Point_4.Y - num6;
        }
        tlink_0.AddVertex(d2, num4);
    }

    /// <summary>
    /// Looks up the nodes and links named by the handles, cuts the reference line's vertices
    /// between each pair of handles into new link vertices, then applies them. In Insert mode it
    /// also splits the reference line.
    /// </summary>
    private bool CommitPath()
    {
        bool result = false;
        TBaseNode[] objs = new TBaseNode[dragHandles.Count];
        TLink[] link = new TLink[dragHandles.Count];
        List<TGIS_Point>[] objList = new List<TGIS_Point>[dragHandles.Count];
        TBaseProject project = mainForm.GetActiveProject();
        try
        {
            if (dragHandles == null || dragHandles.Count == 0)
            {
                return false;
            }
            if (project == null)
            {
                return false;
            }
            MapControl.EditTarget class2 = this.dragHandles[0];
            TBaseNode item = project.vmethod_10(class2.Name);
            if (item == null)
            {
                FormMessage.ShowTextWithIcon(ChartFieldWriter.smethod_1(8, class2.Name, string.Empty), MessageBoxIcon.Hand);
                return false;
            }
            objs[0] = item;
            for (int i = 1; i < dragHandles.Count; i++)
            {
                MapControl.EditTarget class3 = this.dragHandles[i];
                item = project.vmethod_10(class3.Name);
                objs[i] = item;
                if (item == null)
                {
                    FormMessage.ShowTextWithIcon(ChartFieldWriter.smethod_1(8, class3.Name, string.Empty), MessageBoxIcon.Hand);
                    return false;
                }
                var link1 = project.vmethod_12(class2.Description);
                var obj3 = link1?.GetLinkShape();
                if (link1 == null || obj3 == null)
                {
                    FormMessage.ShowTextWithIcon(ChartFieldWriter.smethod_1(9, class2.Description, string.Empty), MessageBoxIcon.Hand);
                    return false;
                }
                link[i] = link1;
                objList[i] = new List<TGIS_Point>();
                // When the handle order runs against the vertex order, the vertices are taken
                // backwards so the link still runs from handle i-1 to handle i.
                if (class3.EndIndex + 1 <= class2.StartIndex)
                {
                    for (int j = class2.StartIndex - 1; j >= class3.EndIndex; j--)
                    {
                        TGIS_Point p_ = editState.Points[j];
                        if (!((TGIS_Layer)obj3.Layer).CS.Equals(GisViewer.CS) && obj3.LockLevel < TGIS_Lock.Extent)
                        {
                            p_ = ((TGIS_Layer)obj3.Layer).CS.FromCS(GisViewer.CS, p_);
                        }
                        objList[i].Add(p_);
                    }
                }
                else
                {
                    for (int j = class2.StartIndex; j < class3.EndIndex; j++)
                    {
                        TGIS_Point p_ = editState.Points[j];
                        if (!((TGIS_Layer)obj3.Layer).CS.Equals(GisViewer.CS) && obj3.LockLevel < TGIS_Lock.Extent)
                        {
                            p_ = ((TGIS_Layer)obj3.Layer).CS.FromCS(GisViewer.CS, p_);
                        }
                        objList[i].Add(p_);
                    }
                }
                class2 = class3;
            }
            ApplyEditedNodes(objs, link, objList);
            if (editMode == EditModes.Insert)
            {
                CreateSplitLinks();
            }
            return true;
        }
        catch (Exception exception_)
        {
            AppHelpers.ShowErrorDialog(exception_, null);
        }
        // After an exception the method returns false, because result is never set to true.
        return result;
    }

    /// <summary>
    /// Insert mode: makes two new arcs from the reference line. One runs from its start to the
    /// first handle, ending at the first node. The other runs from the last handle to the end of
    /// the line, starting at the last node. Both copy the reference shape's attributes and get
    /// unique names.
    /// </summary>
    private void CreateSplitLinks()
    {
        bool hasConduits = mainForm.HasValidConduits();
        TBaseProject project = mainForm.GetActiveProject();
        int num;
        if (mainForm.IsEpanetEngine())
        {
            num = 3;
        }
        else
        {
            num = 8;
        }
        TGIS_LayerVector gis_LayerVector = this.GetEditLayer();
        TGIS_Shape shape = gis_LayerVector.GetShape(editState.TargetUid);
        TGIS_Shape shape2 = shape.MakeEditable();
        string text = ShapeExtensions.GetName(shape2);
        double num2 = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape2, "Length"));
        mainForm.gclass27_0.method_53(shape2);
        MapControl.EditTarget class2 = dragHandles[0];

        TGIS_Shape tgis_Shape = gis_LayerVector.CreateShape(TGIS_ShapeType.Arc, gis_LayerVector.DefaultDimension);
        tgis_Shape.Reset();
        tgis_Shape.Lock(TGIS_Lock.Internal);
        tgis_Shape.AddPart();
        // tgis_Point_2 is set from the first reference vertex, so a zero distance means the start
        // point is skipped rather than added twice.
        double gisPoint2Point = TGIS_Utils.GisPoint2Point(editState.ThirdPoint, editState.Points[0]);
        if (gisPoint2Point > 0.0)
        {
            tgis_Shape.AddPoint(editState.ThirdPoint);
        }
        for (int object2 = 0; object2 < class2.EndIndex; object2++)
        {
            tgis_Shape.AddPoint(editState.Points[object2]);
        }
        tgis_Shape.AddPoint(class2.EndPoint);
        tgis_Shape.Unlock();
        VectorLayerExtensions.CopyShapeAttributes(gis_LayerVector, shape2, tgis_Shape);
        tgis_Shape.SetField("OutletNode", class2.Name);
        string text2 = ArcSplitTask.GetUniqueName(project, text, num);
        tgis_Shape.SetField("Name", text2);
        if (mainForm.GetSettingsFlag())
        {
            ShapeMeasures.UpdateShapeLength(tgis_Shape, null);
        }
        else
        {
            // The length is the original Length field scaled by the ratio of the piece's geometry
            // to the whole. For example, a field of 120 on a 100-unit line gives 48.000 for a
            // 40-unit piece.
            gisPoint2Point = Math.Round(num2 * tgis_Shape.Length() / shape2.Length(), 3);
            tgis_Shape.SetField("Length", gisPoint2Point);
        }
        if (mainForm.IsSwmmEngine())
        {
            // With valid conduits the offset is 0. Otherwise it is copied from the node's
            // InvertElev field as text.
            if (hasConduits)
            {
                tgis_Shape.SetField("OutOffset", 0);
            }
            else
            {
                TGIS_Shape tgis_Shape2 = mainForm.gclass27_0.method_61(class2.Name);
                tgis_Shape.SetField("OutOffset", AppHelpers.GetShapeFieldString(tgis_Shape2, "InvertElev"));
            }
        }
        mainForm.gclass27_0.method_13(tgis_Shape, false, null, null);
        class2 = dragHandles[dragHandles.Count - 1];

        TGIS_Shape tgis_Shape3 = gis_LayerVector.CreateShape(TGIS_ShapeType.Arc, gis_LayerVector.DefaultDimension);
        tgis_Shape3.Reset();
        tgis_Shape3.Lock(TGIS_Lock.Internal);
        tgis_Shape3.AddPart();
        // The first vertex is skipped when the last handle sits exactly on the vertex where the
        // copy starts.
        gisPoint2Point = TGIS_Utils.GisPoint2Point(class2.EndPoint, editState.Points[class2.StartIndex]);
        if (gisPoint2Point > 0.0)
        {
            tgis_Shape3.AddPoint(class2.EndPoint);
        }
        for (int object2 = class2.StartIndex; object2 < editState.Points.Length; ++object2)
        {
            tgis_Shape3.AddPoint(editState.Points[object2]);
        }
        tgis_Shape3.Unlock();
        VectorLayerExtensions.CopyShapeAttributes(gis_LayerVector, shape2, tgis_Shape3);
        text2 = ArcSplitTask.GetUniqueName(project, text, num);
        tgis_Shape3.SetField("Name", text2);
        tgis_Shape3.SetField("InletNode", class2.Name);
        if (mainForm.GetSettingsFlag())
        {
            ShapeMeasures.UpdateShapeLength(tgis_Shape3, null);
        }
        else
        {
            gisPoint2Point = Math.Round(num2 * tgis_Shape3.Length() / shape2.Length(), 3);
            tgis_Shape3.SetField("Length", gisPoint2Point);
        }
        if (mainForm.IsSwmmEngine())
        {
            if (hasConduits)
            {
                tgis_Shape3.SetField("InOffset", 0);
            }
            else
            {
                TGIS_Shape tgis_Shape2 = mainForm.gclass27_0.method_61(class2.Name);
                tgis_Shape3.SetField("InOffset", AppHelpers.GetShapeFieldString(tgis_Shape2, "InvertElev"));
            }
        }
        mainForm.gclass27_0.method_13(tgis_Shape3, false, null, null);
    }

    /// <summary>
    /// Insert mode edits the active vector layer, and the other modes use the layer chosen in the
    /// snap combo box.
    /// </summary>
    private TGIS_LayerVector GetEditLayer()
    {
        TGIS_LayerVector result;
        if (this.editMode == EditModes.Insert)
        {
            result = mainForm.GetActiveVectorLayer();
        }
        else
        {
            result = (TGIS_LayerVector)this.GisViewer.Get(this.cmbSnapLayers.Text);
        }
        return result;
    }

    /// <summary>
    /// Moves of two screen pixels or less are ignored so the view is not redrawn on every tiny
    /// move.
    /// </summary>
    internal void OnMouseMoveMap(TGIS_Point tgis_Point_3)
    {
        Point point = this.GisViewer.MapToScreen(tgis_Point_3);
        if (AppHelpers.GetPointDistance(point, this.lastScreenPoint) > 2.0)
        {
            this.lastScreenPoint = point;
            if (this.IsSlideModeActive())
            {
                this.method_278(tgis_Point_3);
            }
            else if (this.IsSnapModeActive())
            {
                TGIS_LayerVector gis_LayerVector = this.GetEditLayer();
                if (gis_LayerVector == null)
                {
                    return;
                }
                TGIS_Shape shape = gis_LayerVector.Locate(tgis_Point_3, 5.0 / this.GisViewer.Zoom, true);
                if (shape == null)
                {
                    this.SelectEditShape(shape);
                }
                else if (this.editState.TargetUid != shape.Uid)
                {
                    this.SelectEditShape(shape);
                }
            }
            else
            {
                return;
            }
            // The tag is cleared again at the end of DrawOverlay, so it lasts for one paint.
            ViewerExtensions.SetViewerTag(this.GisViewer, this);
            this.GisViewer.Refresh();
        }
    }

    /// <summary>
    /// Draws the start and end labels of the chain (light blue) and, when there is a reference
    /// shape and not in slide mode, labels at its ends (white), followed by the handle markers.
    /// </summary>
    public void DrawOverlay(Graphics graphics_0)
    {
        SolidBrush solidBrush = new SolidBrush(Color.White);
        Pen pen = new Pen(Color.Black, 1f);
        string string_ = Localizer2.GetLocalizedString("2368");
        Color color_ = Color.LightBlue;
        SizeF sizeF_ = graphics_0.MeasureString(string_, this.GisViewer.Font);
        List<RectangleF> list_ = new List<RectangleF>();
        this.DrawLabel(graphics_0, string_, sizeF_, this.editState.FirstPoint, color_, list_);
        // TargetUid is -1 when there is no reference shape, so > 0 stands for "a shape is picked".
        if (this.editState.TargetUid > 0L && !this.IsSlideModeActive())
        {
            this.DrawLabel(graphics_0, string_, sizeF_, this.editState.ThirdPoint, Color.White, list_);
        }
        string_ = Localizer2.GetLocalizedString("2369");
        sizeF_ = graphics_0.MeasureString(string_, this.GisViewer.Font);
        this.DrawLabel(graphics_0, string_, sizeF_, this.editState.SecondPoint, color_, list_);
        if (this.editState.TargetUid > 0L && !this.IsSlideModeActive())
        {
            this.DrawLabel(graphics_0, string_, sizeF_, this.editState.FourthPoint, Color.White, list_);
        }
        for (int i = 0; i < this.dragHandles.Count; i++)
        {
            Point point = this.GisViewer.MapToScreen(this.dragHandles[i].EndPoint);
            Rectangle rectangle = new Rectangle(point.X - 4, point.Y - 4, 8, 8);
            // Marker colour: blue means dirty, white means snapped and red means not snapped.
            if (this.dragHandles[i].IsDirty)
            {
                graphics_0.FillEllipse(Brushes.Blue, rectangle);
            }
            else if (this.dragHandles[i].IsSnapped)
            {
                graphics_0.FillEllipse(solidBrush, rectangle);
            }
            else
            {
                graphics_0.FillEllipse(Brushes.Red, rectangle);
            }
            graphics_0.DrawEllipse(pen, rectangle);
        }
        if (this.editState.TargetUid > 0L)
        {
            Point point = this.GisViewer.MapToScreen(this.editState.ThirdPoint);
            Rectangle rectangle = new Rectangle(point.X - 4, point.Y - 4, 8, 8);
            graphics_0.FillEllipse(Brushes.Blue, rectangle);
            point = this.GisViewer.MapToScreen(this.editState.FourthPoint);
            rectangle = new Rectangle(point.X - 4, point.Y - 4, 8, 8);
            graphics_0.FillEllipse(Brushes.Blue, rectangle);
        }
        solidBrush.Dispose();
        pen.Dispose();
        ViewerExtensions.ClearViewerTag(this.GisViewer);
    }

    /// <summary>
    /// The label box sits six pixels below and to the right of the point with eight pixels of
    /// padding. It is drawn at alpha 196 so the map shows through.
    /// </summary>
    private void DrawLabel(Graphics graphics_0, string string_52, SizeF sizeF_0, TGIS_Point tgis_Point_3, Color color_0, List<RectangleF> list_3)
    {
        SolidBrush solidBrush = new SolidBrush(Color.FromArgb(196, (int)color_0.R, (int)color_0.G, (int)color_0.B));
        StringFormat stringFormat = new StringFormat();
        Pen pen = new Pen(Color.Black, 1f);
        stringFormat.Alignment = StringAlignment.Center;
        stringFormat.LineAlignment = StringAlignment.Center;
        Point point = this.GisViewer.MapToScreen(tgis_Point_3);
        RectangleF rectangleF = new RectangleF((float)(point.X + 6), (float)(point.Y + 6), sizeF_0.Width + 8f, sizeF_0.Height + 8f);
        // Each box already drawn that overlaps pushes this one down by its height plus three
        // pixels. The box is then recorded so later labels avoid it.
        for (int i = 0; i < list_3.Count; i++)
        {
            if (list_3[i].IntersectsWith(rectangleF))
            {
                rectangleF.Offset(0f, rectangleF.Height + 3f);
            }
        }
        list_3.Add(rectangleF);
        graphics_0.FillRectangle(solidBrush, rectangleF);
        graphics_0.DrawRectangle(pen, rectangleF.X, rectangleF.Y, rectangleF.Width, rectangleF.Height);
        graphics_0.DrawString(string_52, this.GisViewer.Font, Brushes.Black, rectangleF, stringFormat);
        solidBrush.Dispose();
        pen.Dispose();
    }

    /// <summary>
    /// Caches the shape's vertices and the running distance along it. In Relocate mode with Reverse
    /// checked the vertex order is flipped, so the line's start becomes its last vertex.
    /// </summary>
    private void LoadPointsFromShape(TGIS_Shape tgis_Shape_1)
    {
        int numPoints = tgis_Shape_1.GetNumPoints();
        editState.Points = null;
        editState.Offsets = null;
        editState.Points = new TGIS_Point[numPoints];
        editState.Offsets = new double[numPoints];
        if (IsSnapModeActive() && editMode == EditModes.Relocate && chkReverse.Checked)
        {
            for (int i = 0; i < numPoints; i++)
            {
                editState.Points[i] = tgis_Shape_1.GetPoint(0, numPoints - 1 - i);
            }
        }
        else
        {
            for (int i = 0; i < numPoints; i++)
            {
                editState.Points[i] = tgis_Shape_1.GetPoint(0, i);
            }
        }
        editState.ThirdPoint = editState.Points[0];
        editState.FourthPoint = editState.Points[numPoints - 1];
        editState.TargetUid = tgis_Shape_1.Uid;
        double double_ = 0.0;
        TGIS_Point tgis_Point_3 = editState.ThirdPoint;
        editState.Offsets[0] = 0.0;
        // The offsets are running distances. For example, (0,0),(3,4),(3,10) gives 0, 5 and 11,
        // and Tolerance becomes the full length of 11.
        for (int i = 1; i < numPoints; i++)
        {
            TGIS_Point tgis_Point = editState.Points[i];
            double_ += TGIS_Utils.GisPoint2Point(tgis_Point_3, tgis_Point);
            editState.Offsets[i] = double_;
            tgis_Point_3 = tgis_Point;
        }
        editState.Tolerance = double_;
    }

    private void SelectEditShape(TGIS_Shape tgis_Shape_1)
    {
        if (tgis_Shape_1 == null)
        {
            // A null shape clears the target and puts every handle back at its base point as not
            // snapped.
            editState.TargetUid = -1L;
            for (int i = 0; i < dragHandles.Count; i++)
            {
                MapControl.EditTarget class1049 = dragHandles[i];
                class1049.EndPoint = class1049.StartPoint;
                class1049.IsSnapped = false;
            }
            return;
        }
        tgis_Shape_1 = tgis_Shape_1.MakeEditable();
        LoadPointsFromShape(tgis_Shape_1);
        if (FormMain.IsNetworkLoaded)
        {
            if (editMode == EditModes.Relocate)
            {
                // Ratio of chain length to reference length. With links of 30, 50 and 20 (total
                // 100) on a 200-unit line the ratio is 0.5, so the inner handles get 60 and 160.
                double num = editState.Scale / editState.Tolerance;
                int num2 = dragHandles.Count - 1;
                // The end handles are pinned to the two ends of the reference line and always
                // count as snapped.
                dragHandles[0].EndPoint = editState.ThirdPoint;
                dragHandles[0].IsSnapped = true;
                dragHandles[0].StartIndex = 1;
                dragHandles[num2].EndPoint = editState.FourthPoint;
                dragHandles[num2].IsSnapped = true;
                double num3 = dragHandles[0].Distance;
                for (int i = 1; i < num2; i++)
                {
                    MapControl.EditTarget class1049 = this.dragHandles[i];
                    double position = num3 / num;
                    this.method_279(class1049, position);
                    num3 += class1049.Distance;
                }
                MapControl.EditTarget class2 = dragHandles[num2];
                int num4 = editState.Points.Length - 1;
                class2.EndIndex = num4;
                class2.StartIndex = num4;
            }
            else if (editMode == EditModes.Snap || editMode == EditModes.Insert)
            {
                // An empty or unparsable snap distance reads as 0, and then no handle counts as
                // snapped, because the distance must be strictly less.
                double num5 = AppHelpers.ParseDoubleOrZero(txtSnapDist.Text);
                for (int i = 0; i < dragHandles.Count; i++)
                {
                    MapControl.EditTarget class3 = dragHandles[i];
                    int num4;
                    int num6;
                    double num7;
                    int num8;
                    class3.EndPoint = method_271(editState.Points, class3.StartPoint, out num4, out num6, out num7, out num8);
                    class3.StartIndex = num4;
                    class3.EndIndex = num6;
                    class3.IsSnapped = (num7 < num5);
                }
            }
        }
    }
    #endregion
}
