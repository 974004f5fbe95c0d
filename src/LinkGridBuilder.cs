/*
 * Builds, for one named layer, a grid of proposed inlet and outlet node names for each link shape,
 * shown in an NListView. The constructor creates the list view. SetColumns adds the headers, and
 * SetOptions sets the elevation flags. BuildLinks snaps each link's first and last vertex to nodes
 * in a SpatialIndex, can create missing nodes, can swap direction by elevation, and fills rows.
 * RefreshItems then copies those rows into the list view. The caller owns nodeLocations, and
 * AddNewNode adds entries to it and to the index, so nodes created for one link can be snapped to
 * by later links.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

internal class LinkGridBuilder
{
    private string layerName;

    private int layerIndex;

    internal NListView shapeListView;

    protected FormMain mainForm;

    private bool hasChanges;

    private bool hasValidConduits;

    private bool compareElevations;

    private bool includeOffsets;

    /// <summary>
    /// Results of the last BuildLinks call, with one entry per link given an assignment.
    /// RefreshItems reads it.
    /// </summary>
    private List<RowData> rows = new List<RowData>();

    /// <summary>
    /// Node name to location, shared with the caller. AddNewNode adds to it, and GetNextNodeId
    /// checks it so that new names do not collide.
    /// </summary>
    private Dictionary<string, object> nodeLocations;

    [SpecialName]
    internal string GetLayerName()
    {
        return layerName;
    }

    [SpecialName]
    private void SetLayerName(string name)
    {
        layerName = name;
    }

    [SpecialName]
    internal int GetLayerIndex()
    {
        return layerIndex;
    }

    [SpecialName]
    private void SetLayerIndex(int index)
    {
        layerIndex = index;
    }

    [SpecialName]
    internal int GetItemCount()
    {
        return ((ListView)shapeListView).Items.Count;
    }

    [SpecialName]
    internal bool GetHasChanges()
    {
        return hasChanges;
    }

    [SpecialName]
    private void SetHasChanges(bool value)
    {
        hasChanges = value;
    }

    public LinkGridBuilder(string name, Dictionary<string, object> nodes)
    {
        nodeLocations = nodes;
        mainForm = AppContext.MainForm;
        SetLayerName(name);
        SetLayerIndex(mainForm.GetLayerNameIndex(name));
        CreateListView();
    }

    /// <summary>
    /// The subcatchment layer resolves items through the runoff settings. Every other layer looks
    /// the shape up by the text in the item's first column.
    /// </summary>
    internal TGIS_Shape GetShapeFromItem(ListViewItem item)
    {
        if (GetLayerName() == "ARM Subcatchments")
        {
            return mainForm.GetRunoffSettings().GetShape(item);
        }
        return mainForm.FindShape(GetLayerIndex(), item.SubItems[0].Text);
    }

    private void CreateListView()
    {
        shapeListView = new NListView
        {
            AlternateRowColorBackColor = Color.Empty,
            AlternateRows = true,
            FullRowSelect = true,
            GridLines = true,
            HeaderHeight = 32,
            UseCompatibleStateImageBehavior = false,
            View = View.Details,
            TabStop = false
        };
    }

    /// <summary>
    /// Each header gets an extended column with centered alignment and a sort mode. Styling is
    /// applied once, after all columns exist. BuildLinks sizes each row by the column count and
    /// writes indexes 0 to 5, so at least six headers are expected before it runs.
    /// </summary>
    internal void SetColumns(string[] headers)
    {
        for (int i = 0; i < headers.Length; i++)
        {
            ((ListView)shapeListView).Columns.Add("col" + i.ToString(), headers[i]);
            shapeListView.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(((ListView)shapeListView).Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, (ImageTextRelation)2, null, new NPadding(4, 2, 2, 4), true, (SortMode)1, false));
        }
        AppHelpers.StyleListView(shapeListView);
    }

    /// <summary>
    /// Falls back to the raw layer name when the layer index is not a valid layer type.
    /// </summary>
    internal string GetDisplayName()
    {
        if (!mainForm.IsValidLayerType(GetLayerIndex()))
        {
            return GetLayerName();
        }
        return mainForm.GetLongNameAt(GetLayerIndex());
    }

    /// <summary>
    /// Both flags are read only by GetInletElevation and GetOutletElevation.
    /// </summary>
    internal void SetOptions(bool compare, bool offsets)
    {
        includeOffsets = offsets;
        compareElevations = compare;
    }

    /// <summary>
    /// Shapes whose current inlet and outlet are both in knownNodes are skipped unless reassignAll
    /// is set, and they produce no row. A link that ends up with neither end found adds a message
    /// and produces no row. searchRadius caps the snapping distance.
    /// </summary>
    internal void BuildLinks(bool selectedOnly, bool reassignAll, bool createNodes, double searchRadius, SpatialIndex nodeIndex, StringBuilder messages, Dictionary<string, int> knownNodes)
    {
        // When this is true, the elevation-based swap further down never happens.
        bool isKindSix = mainForm.IsKindSixIndex(GetLayerIndex());
        hasValidConduits = mainForm.HasValidConduits();
        rows.Clear();
        string normalStatus = Localizer2.GetLocalizedString("6532");
        string reversedStatus = Localizer2.GetLocalizedString("6533");
        string reversedWarning = Localizer2.GetLocalizedString("6534");
        SetHasChanges(false);
        TGIS_LayerVector layer = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(GetLayerName());
        // A missing layer is reported through messages. Rows have already been cleared, so the
        // grid then shows nothing.
        if (layer == null)
        {
            messages.AppendLine(string.Format(Localizer2.GetLocalizedString("2628"), GetLayerName()));
            return;
        }
        List<long> uids = ((!selectedOnly) ? AppHelpers.GetAllShapeIds(layer) : AppHelpers.GetSelectedShapeIds(layer));
        if (uids.Count == 0)
        {
            return;
        }
        ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("6564"), GetLayerName()), uids.Count, false);
        for (int i = 0; i < uids.Count; i++)
        {
            string inletNode = "";
            string outletNode = "";
            bool outletFound = false;
            bool inletFound = false;
            progress.Increment(0);
            TGIS_Shape shape = layer.GetShape(uids[i]);
            if (shape == null)
            {
                continue;
            }
            // Both endpoints are read from part 0 below, after the shape has been made editable
            // and its parts joined.
            shape = shape.MakeEditable();
            string name = ShapeExtensions.GetName(shape);
            ShapeExtensions.JoinParts(shape);
            string oldInlet = AppHelpers.GetShapeFieldString(shape, "InletNode");
            string oldOutlet = AppHelpers.GetShapeFieldString(shape, "OutletNode");
            if (reassignAll || !(IsKnownNode(oldInlet, knownNodes) && IsKnownNode(oldOutlet, knownNodes)))
            {
                double inletElevation = 0.0;
                double outletElevation = 0.0;
                // Without reassignAll, existing names that still resolve to a shape are kept, and
                // their InvertElev field becomes the elevation. Empty and "*" names are not looked
                // up.
                if (!reassignAll)
                {
                    if (oldInlet != "" && oldInlet != "*")
                    {
                        TGIS_Shape inletShape = mainForm.gclass27_0.method_61(oldInlet);
                        if (inletShape != null)
                        {
                            inletNode = oldInlet;
                            inletFound = true;
                            inletElevation = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(inletShape, "InvertElev"));
                        }
                    }
                    if (oldOutlet != "" && oldOutlet != "*")
                    {
                        TGIS_Shape outletShape = mainForm.gclass27_0.method_61(oldOutlet);
                        if (outletShape != null)
                        {
                            outletNode = oldOutlet;
                            outletFound = true;
                            outletElevation = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(outletShape, "InvertElev"));
                        }
                    }
                }
                // The snap distance is half the link length, capped at searchRadius. For example,
                // with a radius of 30, a 40-long link snaps within 20, and a 100-long link snaps
                // within 30. A zero-length link uses the radius.
                double tolerance = shape.Length() / 2.0;
                if (tolerance == 0.0 || tolerance > searchRadius)
                {
                    tolerance = searchRadius;
                }
                // Only the first vertex is searched, and only when no inlet was kept and the old
                // inlet is not a known node.
                if (inletNode == "" && (reassignAll || !IsKnownNode(oldInlet, knownNodes)))
                {
                    TGIS_Point startPoint = shape.GetPoint(0, 0);
                    SpatialItem nearest = nodeIndex.FindNearest(startPoint, tolerance);
                    if (nearest != null)
                    {
                        inletNode = nearest.Label;
                        inletFound = true;
                        inletElevation = GetInletElevation(nearest, shape);
                    }
                }
                // The outlet is also searched again when it matches the inlet after trimming and
                // ignoring case, so a link is not left with both ends on one node without a second
                // try at the last vertex.
                if ((outletNode == "" || AppHelpers.EqualsIgnoreCaseTrimmed(inletNode, outletNode)) && (reassignAll || !IsKnownNode(oldOutlet, knownNodes)))
                {
                    int numPoints = shape.GetNumPoints();
                    TGIS_Point endPoint = shape.GetPoint(0, numPoints - 1);
                    SpatialItem nearest = nodeIndex.FindNearest(endPoint, tolerance);
                    if (nearest != null)
                    {
                        outletNode = nearest.Label;
                        outletFound = true;
                        outletElevation = GetOutletElevation(nearest, shape);
                    }
                }
                // Any end still unmatched gets a new node at its vertex. The shape's current field
                // value is offered as the name, and AddNewNode replaces it if it is unusable or
                // already taken.
                if (createNodes)
                {
                    if (!inletFound)
                    {
                        TGIS_Point firstPoint = shape.GetPoint(0, 0);
                        inletNode = AppHelpers.GetShapeFieldString(shape, "InletNode");
                        AddNewNode(firstPoint, nodeIndex, ref inletNode);
                        inletFound = inletNode != null;
                    }
                    if (!outletFound)
                    {
                        int pointCount = shape.GetNumPoints();
                        TGIS_Point lastPoint = shape.GetPoint(0, pointCount - 1);
                        outletNode = AppHelpers.GetShapeFieldString(shape, "OutletNode");
                        AddNewNode(lastPoint, nodeIndex, ref outletNode);
                        outletFound = outletNode != null;
                    }
                }
                if (!inletFound && !outletFound)
                {
                    messages.AppendLine(Localizer2.GetLocalizedString("6566") + name);
                    continue;
                }
                string status = normalStatus;
                // The direction follows elevation: with inlet 10 and outlet 12, the ends are
                // swapped. Elevations stay 0 unless they came from InvertElev or from comparing
                // elevations, and equal elevations never swap. Under the SWMM engine without valid
                // conduits, and on a layer index other than 5, the ends are kept and a warning
                // status is used.
                if (outletFound && inletFound && inletElevation < outletElevation && !isKindSix)
                {
                    bool swap = true;
                    if (mainForm.IsSwmmEngine() && !hasValidConduits && GetLayerIndex() != 5)
                    {
                        swap = false;
                        status = reversedWarning;
                    }
                    if (swap)
                    {
                        string temp = inletNode;
                        inletNode = outletNode;
                        outletNode = temp;
                        status = reversedStatus;
                    }
                }
                // A link whose two ends are the same node gets its own status, which replaces any
                // swap status.
                if (inletNode == outletNode)
                {
                    status = Localizer2.GetLocalizedString("6565");
                }
                RowData row = new RowData(((ListView)shapeListView).Columns.Count);
                row[0] = name;
                row[1] = oldInlet;
                row[2] = inletNode;
                row[3] = oldOutlet;
                row[4] = outletNode;
                row[5] = status;
                // A row is marked changed when either end differs from its old name after trimming
                // and ignoring case. RefreshItems(true) shows only these rows.
                row.isDirty = !AppHelpers.EqualsIgnoreCaseTrimmed(oldInlet, inletNode) || !AppHelpers.EqualsIgnoreCaseTrimmed(oldOutlet, outletNode);
                rows.Add(row);
            }
        }
        progress.Finish();
    }

    /// <summary>
    /// Rebuilds the whole list from rows in a single AddRange, optionally keeping only changed
    /// rows.
    /// </summary>
    internal void RefreshItems(bool changedOnly)
    {
        ((ListView)shapeListView).Items.Clear();
        List<ListViewItem> items = new List<ListViewItem>();
        for (int i = 0; i < rows.Count; i++)
        {
            if (!changedOnly || rows[i].isDirty)
            {
                items.Add(rows[i].ToListViewItem());
            }
        }
        ((ListView)shapeListView).Items.AddRange(items.ToArray());
    }

    /// <summary>
    /// The elevation is 0 unless compareElevations is set. It starts from the node's Radius. For
    /// example, with Radius 100 and OutOffset 2.5 on layer index 5, valid conduits with offsets
    /// give 102.5, and no valid conduits gives 2.5 alone. Under EPANET, the Radius is returned as
    /// it is.
    /// </summary>
    private double GetOutletElevation(SpatialItem node, TGIS_Shape shape)
    {
        double elevation = 0.0;
        if (compareElevations)
        {
            if (mainForm.IsEpanetEngine())
            {
                return node.Radius;
            }
            elevation = node.Radius;
            if (hasValidConduits && includeOffsets && GetLayerIndex() == 5)
            {
                elevation += AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "OutOffset"));
            }
            else if (!hasValidConduits && GetLayerIndex() == 5)
            {
                elevation = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "OutOffset"));
            }
        }
        return elevation;
    }

    /// <summary>
    /// The elevation is 0 unless compareElevations is set. Under EPANET, it is the node's Radius.
    /// With valid conduits, it is Radius plus InOffset when offsets are on, except on layer index
    /// 6. Without valid conduits, it is InOffset alone on any layer.
    /// </summary>
    private double GetInletElevation(SpatialItem node, TGIS_Shape shape)
    {
        double elevation = 0.0;
        if (compareElevations)
        {
            if (mainForm.IsEpanetEngine())
            {
                return node.Radius;
            }
            if (hasValidConduits)
            {
                elevation = node.Radius;
                if (includeOffsets && GetLayerIndex() != 6)
                {
                    elevation += AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "InOffset"));
                }
            }
            else
            {
                elevation = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "InOffset"));
            }
        }
        return elevation;
    }

    /// <summary>
    /// The given name is reused only if it is non-empty, not "*", and not already in nodeLocations.
    /// This also keeps the Dictionary.Add below from seeing a duplicate key. The new item goes into
    /// nodeIndex so that later links in the same BuildLinks call can snap to it.
    /// </summary>
    private void AddNewNode(TGIS_Point location, SpatialIndex nodeIndex, ref string nodeName)
    {
        if (string.IsNullOrEmpty(nodeName) || nodeName == "*" || nodeLocations.ContainsKey(nodeName))
        {
            nodeName = GetNextNodeId();
        }
        SpatialItem item = new SpatialItem(nodeName, location, 0.0);
        nodeLocations.Add(nodeName, location);
        nodeIndex.Insert(item);
    }

    /// <summary>
    /// Keeps drawing IDs with the project's increment until one is not in nodeLocations. EPANET
    /// projects use prefix slot 0, and other projects use slot 4.
    /// </summary>
    private string GetNextNodeId()
    {
        string text;
        if (mainForm.IsEpanetEngine())
        {
            text = mainForm.GetEpanetProject().IDPrefix[0].GetNextId(mainForm.GetEpanetProject().IDincrement);
            while (nodeLocations.ContainsKey(text))
            {
                text = mainForm.GetEpanetProject().IDPrefix[0].GetNextId(mainForm.GetEpanetProject().IDincrement);
            }
        }
        else
        {
            text = mainForm.GetProject().IDPrefix[4].GetNextId(mainForm.GetProject().IDincrement);
            while (nodeLocations.ContainsKey(text))
            {
                text = mainForm.GetProject().IDPrefix[4].GetNextId(mainForm.GetProject().IDincrement);
            }
        }
        return text;
    }

    /// <summary>
    /// Null, empty and "*" never count as known, even if knownNodes holds such a key.
    /// </summary>
    private static bool IsKnownNode(string nodeName, Dictionary<string, int> knownNodes)
    {
        if (!string.IsNullOrEmpty(nodeName) && !(nodeName == "*"))
        {
            return knownNodes.ContainsKey(nodeName);
        }
        return false;
    }
}
