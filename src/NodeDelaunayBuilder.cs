/*
 * Interpolates values at named point nodes from a polygon mesh. The centroid of each mesh cell
 * becomes a point in a temporary layer, and those points are triangulated into a temporary
 * Delaunay layer. Each node is then matched to the triangle that contains it or, failing that, to
 * the mesh cell it lies in. BuildNodes drives this setup; Interpolate then fills a time series for
 * each matched node that has series data and stores summary values in its sampler's buffers;
 * WriteResults copies those buffers into fields of the node shapes. Messages gather in one log
 * builder that FlushLog shows in the main form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PCSWMM;
using TatukGIS.NDK;



/// <summary>
/// MatchNodes must run before Interpolate or WriteResults, because both walk the sampler list that
/// MatchNodes creates and the buffers it allocates.
/// </summary>
class NodeDelaunayBuilder
{


    /// <summary>
    /// Set only by BuildNodes; WriteResults looks up shapes in it by each sampler's ShapeUid to
    /// write results back.
    /// </summary>
    private TGIS_LayerVector nodeLayer;
    /// <summary>
    /// Mesh polygons used as the fallback when a node lies in no triangle, and the layer whose
    /// field definitions WriteResults looks up.
    /// </summary>
    private TGIS_LayerVector cellLayer;
    private FormMain formMain;
    /// <summary>
    /// LoadNodes and BuildNodes both append, so calling either twice accumulates nodes.
    /// </summary>
    private List<NodeSite> nodes;
    /// <summary>
    /// One entry per node that matched a triangle or a cell; null until MatchNodes runs.
    /// </summary>
    private List<TriangleSampler> samplers;
    /// <summary>
    /// Fixed names of the temporary layers; CreateCenterLayer removes any layer already using the
    /// center name before recreating it.
    /// </summary>
    private string centerLayerName = "_Tmp_2D_center";
    private string delaunayLayerName = "_Tmp_Delaunay";
    /// <summary>
    /// When set, TryGetNodeValue turns on cubic weighting for the samplers it creates.
    /// </summary>
    internal bool UseSourceIds;
    private StringBuilder logBuilder = new StringBuilder();
    internal StringBuilder Log
    {
        get { return this.logBuilder; }
    }

    /// <summary>
    /// When set, CreateCenterLayer takes the cells contained in or intersecting this polygon; when
    /// null, it takes the cells within the padded node extent.
    /// </summary>
    internal TGIS_ShapePolygon BoundaryPolygon;


    internal NodeDelaunayBuilder()
    {
        formMain = AppContext.MainForm;
        nodes = new List<NodeSite>();
    }
    internal void AppendLog(string message)
    {
        this.logBuilder.AppendLine(message);
    }
    /// <summary>
    /// An empty log writes nothing; the builder is not cleared, so a second call shows the same
    /// messages again.
    /// </summary>
    internal void FlushLog()
    {
        if (this.logBuilder.Length <= 0)
            return;
        this.formMain.WriteLogMessage(this.logBuilder.ToString(), AppConstants.ApplicationTitle);
    }
    /// <summary>
    /// Set by CopyFrom so that ResetLayers leaves the borrowed layers in place.
    /// </summary>
    private bool isShared;
    /// <summary>
    /// Spatial index over the Delaunay layer, built on the first TryGetNodeValue call and disposed
    /// in ResetLayers.
    /// </summary>
    private ShapeQuadTree delaunayTree;
    /// <summary>
    /// The index is disposed even for a shared builder, since each builder creates its own; each
    /// layer is removed by its own name if it exists, otherwise by the default name.
    /// </summary>
    internal void ResetLayers()
    {
        if (delaunayTree != null)
        {
            delaunayTree.Dispose();
            delaunayTree = null;
        }

        if (isShared)
            return;
        if (centerLayer != null)
            formMain.RemoveLayerIfPresent(centerLayer.Name);
        else
            formMain.RemoveLayerIfPresent(this.centerLayerName);
        if (delaunayLayer != null)
            formMain.RemoveLayerIfPresent(delaunayLayer.Name);
        else
            formMain.RemoveLayerIfPresent(this.delaunayLayerName);
        this.centerLayer = (TGIS_LayerVector)null;
        this.delaunayLayer = (TGIS_LayerDelaunay)null;
    }
    /// <summary>
    /// Nodes from plain points get uid -1 and names numbered from one, e.g. three points become
    /// node1, node2 and node3.
    /// </summary>
    internal void LoadNodes(List<TGIS_Point> points)
    {
        string str = "node";
        for (int index = 0; index < points.Count; ++index)
            this.nodes.Add(new NodeSite(points[index], -1L, str + (index + 1).ToString()));
    }
    /// <summary>
    /// Returns false when the source layer has no shapes, when no shape yields a usable node, or
    /// when no node matched a triangle or cell.
    /// </summary>
    internal bool BuildNodes(TGIS_LayerVector sourceLayer, TGIS_LayerVector meshLayer)
    {
        string missingNameFormat = null;
        string duplicateNameFormat = null;
        TGIS_Shape shape;
        List<long> uids = AppHelpers.GetAllShapeIds(sourceLayer);
        if (uids.Count == 0)
        {
            this.logBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("1883"), (object)sourceLayer.Name));
            return false;
        }
        this.nodeLayer = sourceLayer;
        this.cellLayer = meshLayer;
        // The comparison ignores case, so "J1" and "j1" count as duplicates and only the first
        // shape keeps the name.
        Dictionary<string, int> names = new Dictionary<string, int>((IEqualityComparer<string>)StringComparer.InvariantCultureIgnoreCase);
        for (int index = 0; index < uids.Count; ++index)
        {
            shape = sourceLayer.GetShape(uids[index]);
            shape = shape.MakeEditable();
            string name = ShapeExtensions.GetName(shape);
            // Shapes without a name are logged and skipped.
            if (string.IsNullOrEmpty(name))
            {
                // The localized format is fetched once, on first use, and indented by four spaces.
                if (missingNameFormat == null)
                    missingNameFormat = "    " + Localizer2.GetLocalizedString("1952");
                this.logBuilder.AppendLine(string.Format(missingNameFormat, (object)shape.Uid));
            }
            else if (names.ContainsKey(name))
            {
                if (duplicateNameFormat == null)
                    duplicateNameFormat = "    " + Localizer2.GetLocalizedString("1953");
                this.logBuilder.AppendLine(string.Format(duplicateNameFormat, (object)name, (object)shape.Uid));
            }
            else
            {
                names.Add(name, index);
                // The node sits at the first point of the shape's first part.
                TGIS_Point point = shape.GetPoint(0, 0);
                this.nodes.Add(new NodeSite(point, uids[index], name));
            }
        }
        if (this.nodes.Count == 0)
            return false;

        // Passing no boundary means ClipTriangles protects no triangles from deletion.
        this.CreateDelaunay(meshLayer, (TGIS_Shape)null);
        this.MatchNodes();
        return this.samplers.Count > 0;
    }
    /// <summary>
    /// Finds the triangle containing the point and reads its three source ids from the GIS_SRCID
    /// fields, then asks a sampler to load those center points and report an elevation. Returns
    /// false with value 0 when no triangle contains the point or the load fails; the Delaunay and
    /// center layers must already exist.
    /// </summary>
    internal bool TryGetNodeValue(TGIS_Point point, out double value)
    {
        if (this.delaunayTree == null)
            this.delaunayTree = new ShapeQuadTree((TGIS_LayerVector)this.delaunayLayer, 0.0);
        TGIS_Shape triangle = this.delaunayTree.GetShapeAtPoint(point);

        if (triangle != null)
        {
            TriangleSampler sampler = new TriangleSampler();
            if (UseSourceIds)
                sampler.UseCubicWeighting = true;
            int srcidA = AppHelpers.ToIntOrZero(triangle.GetField("GIS_SRCID_A"));
            int srcidB = AppHelpers.ToIntOrZero(triangle.GetField("GIS_SRCID_B"));
            int srcidC = AppHelpers.ToIntOrZero(triangle.GetField("GIS_SRCID_C"));
            if (sampler.TryLoadTriangle(point, this.centerLayer, srcidA, srcidB, srcidC, this.logBuilder))
            {
                value = sampler.GetElevation();
                return true;
            }
        }
        value = 0.0;
        return false;
    }

    private TGIS_LayerVector centerLayer;
    private TGIS_LayerDelaunay delaunayLayer;

    /// <summary>
    /// Builds the center-point layer from the cells of the layer, triangulates it and clips the
    /// triangles; returns false only when triangulation yields no layer.
    /// </summary>
    internal bool CreateDelaunay(TGIS_LayerVector layer, TGIS_Shape boundary)
    {

        // Replaces cellLayer so that the cell fallback in MatchNodes uses the same layer that was
        // triangulated.
        this.cellLayer = layer;
        this.centerLayer = CreateCenterLayer(layer, this.centerLayerName);

        delaunayLayer = MeshBuilder.CreateDelaunayLayer(this.centerLayer, this.delaunayLayerName);

        if (delaunayLayer == null)
            return false;
        this.ClipTriangles(delaunayLayer, boundary);
        return true;
    }
    /// <summary>
    /// Shares the other builder's layer objects; this builder still builds its own spatial index on
    /// first use.
    /// </summary>
    internal void CopyFrom(NodeDelaunayBuilder other)
    {
        this.centerLayer = other.centerLayer;
        this.delaunayLayer = other.delaunayLayer;
        this.isShared = true;
    }
    /// <summary>
    /// For each node, first tries the Delaunay triangle that contains it and loads the triangle's
    /// corners from the center layer. If no triangle contains the node, it falls back to the mesh
    /// cell that contains it, taking series names from the cell's name and JunName field with
    /// HasWeights off. Nodes in neither are logged with uid and name.
    /// </summary>
    internal void MatchNodes()
    {
        string missingFormat = null;
        this.samplers = new List<TriangleSampler>();
        int index1 = 0;
        while (index1 < this.nodes.Count)
        {
            TGIS_Point point = this.nodes[index1].Location;
            TGIS_Shape shape = AppHelpers.FindShapeAtPoint(this.delaunayLayer, point);
            if (shape != null)
            {
                TriangleSampler sampler1 = new TriangleSampler(this.nodes[index1]);
                int srcidA = AppHelpers.ToIntOrZero(shape.GetField("GIS_SRCID_A"));
                int srcidB = AppHelpers.ToIntOrZero(shape.GetField("GIS_SRCID_B"));
                int srcidC = AppHelpers.ToIntOrZero(shape.GetField("GIS_SRCID_C"));
                // A node whose triangle cannot be loaded gets no sampler.
                if (sampler1.TryLoadTriangle(point, this.centerLayer, srcidA, srcidB, srcidC, this.logBuilder))
                    this.samplers.Add(sampler1);
            }
            else
            {
                shape = AppHelpers.FindShapeAtPoint(this.cellLayer, point);
                if (shape != null)
                {
                    shape = shape.MakeEditable();
                    TriangleSampler sampler2 = new TriangleSampler(this.nodes[index1]);
                    sampler2.SeriesName = ShapeExtensions.GetName(shape);
                    sampler2.AltSeriesName = AppHelpers.GetShapeFieldString(shape, "JunName");
                    sampler2.HasWeights = false;
                    this.samplers.Add(sampler2);
                }
                else
                {
                    if (missingFormat == null)
                        missingFormat = "    " + Localizer2.GetLocalizedString("813");
                    this.logBuilder.AppendLine(missingFormat + string.Format("  UID={0}, {1}={2}", (object)this.nodes[index1].ShapeUid, (object)"Name", (object)this.nodes[index1].Name));
                }
            }
            ++index1;
        }

        // Each sampler gets four slots for each of the two statistic sets Interpolate fills, and
        // one ValueBuffer entry per gclass38_10 field that WriteResults writes.
        for (int index2 = 0; index2 < this.samplers.Count; ++index2)
        {
            this.samplers[index2].ValueCache = new object[4];
            this.samplers[index2].ObjectBuffer = new object[4];
            this.samplers[index2].ValueBuffer = new double[formMain.GetMeshBuilder().gclass38_10.Length];
        }
    }
    /// <summary>
    /// Selects cell ids, then writes one point per cell at the cell centroid into a new layer,
    /// copying Name, JunName and Elevation. Returns null when no cell is selected, before any layer
    /// is created.
    /// </summary>
    private TGIS_LayerVector CreateCenterLayer(TGIS_LayerVector sourceLayer, string layerName)
    {
        List<long> list;
        if ((TGIS_Shape)this.BoundaryPolygon != null)
        {
            Dictionary<long, int> dictionary1 = new Dictionary<long, int>();
            using (ShapeQuadTree tree = new ShapeQuadTree(sourceLayer, 0.0))
            {
                // Progress is sized by the layer's last uid.
                ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("1328"), (object)sourceLayer.Name), (int)sourceLayer.GetLastUid(), false);
                list = tree.FindContainedIds((TGIS_Shape)this.BoundaryPolygon, progress);
                // Dictionary keys merge the two queries, so a cell that is both contained and
                // intersecting appears once.
                Dictionary<long, int> dictionary2 = list.ToDictionary<long, long, int>((Func<long, long>)(id => id), (Func<long, int>)(id => 0));
                foreach (long index in tree.FindIntersectingIds((TGIS_Shape)this.BoundaryPolygon, false, progress))
                    dictionary2[index] = 0;
                list = ((IEnumerable<long>)dictionary2.Keys).ToList<long>();
                progress.Finish();
            }
        }
        else
        {
            TGIS_Extent extent = GetNodeExtent();
            using (ShapeQuadTree tree = new ShapeQuadTree(sourceLayer, 0.0))
                list = tree.QueryIds(extent);
        }
        if (list.Count == 0)
            return (TGIS_LayerVector)null;
        TGIS_LayerVector newLayer = new TGIS_LayerVector();
        // Removing any layer with the same name first lets a rerun replace the earlier temporary
        // layer.
        formMain.RemoveLayerIfPresent(layerName);
        ((TGIS_Layer)newLayer).Name = layerName;
        ((TGIS_Layer)newLayer).TagInternal = 1;
        ((TGIS_Layer)newLayer).CS = ((TGIS_Layer)sourceLayer).CS;
        formMain.AddLayerWithRefresh((TGIS_Layer)newLayer, false);
        // Fields are added to the instance fetched back from the viewer after it was added.
        TGIS_LayerVector centers = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerName);
        centers.AddField("Name", TGIS_FieldType.String, (int)byte.MaxValue, 0);
        centers.AddField("JunName", TGIS_FieldType.String, (int)byte.MaxValue, 0);
        centers.DefaultShapeType = TGIS_ShapeType.Polygon;


        centers.AddField("Elevation", TGIS_FieldType.Float, 20, 6);
        for (int index = 0; index < list.Count; ++index)
        {
            TGIS_Shape sourceShape = sourceLayer.GetShape(list[index]);
            TGIS_Shape editableShape = sourceShape.MakeEditable();
            TGIS_Point centroid = editableShape.Centroid();
            TGIS_Shape centerShape = AppHelpers.CreatePointShape(centers, centroid);
            centerShape.SetField("Name", editableShape.GetField("Name"));
            centerShape.SetField("JunName", editableShape.GetField("JunName"));
            centerShape.SetField("Elevation", editableShape.GetField("Elevation"));
        }
        return centers;
    }
    /// <summary>
    /// Bounding box of the nodes, padded on every side by the larger of its width and height, at
    /// least 10. For nodes (0,0) and (100,40) the margin is 100, giving (-100,-100) to (200,140); a
    /// single node gives a 10-unit margin; no nodes give (-10,-10) to (10,10).
    /// </summary>
    private TGIS_Extent GetNodeExtent()
    {
        double minX = 0.0;
        double minY = 0.0f;
        double maxX = 0.0f;
        double maxY = 0.0f;
        for (int index = 0; index < this.nodes.Count; ++index)
        {
            TGIS_Point point = this.nodes[index].Location;
            if (index == 0)
            {
                minX = maxX = point.X;
                minY = maxY = point.Y;
            }
            else
            {
                if (point.X < minX)
                    minX = point.X;
                else if (point.X > maxX)
                    maxX = point.X;
                if (point.Y < minY)
                    minY = point.Y;
                else if (point.Y > maxY)
                    maxY = point.Y;
            }
        }
        double width = (maxX - minX) / 1.0;
        double height = (maxY - minY) / 1.0;
        double margin = Math.Max(width, height);
        margin = Math.Max(margin, 10.0);
        return new TGIS_Extent(minX - margin, minY - margin, maxX + margin, maxY + margin);
    }
    /// <summary>
    /// Creates the result function, standalone when file is null or fetched from the file
    /// otherwise, and takes the time axis from the source's series file or its first location. For
    /// each sampler with series data, it adds a location named by ShapeName and fills it from
    /// GetValue at every time step. It then stores results according to scope: Option2 uses
    /// ObjFunction values, the default scope fills ValueCache, and Option1 fills ObjectBuffer.
    /// </summary>
    internal FunctionType Interpolate(FileType file, FunctionType source, ScopeKind scope, int valueIndex)
    {
        FunctionType result;
        if (file == null)
        {
            result = new FunctionType();
            result.Type = source.Type;
            result.DataUnits = source.DataUnits;
        }
        else
            result = file.GetOrAddFunction(string.Empty, source.Type, source.DataUnits);
        TimeSeriesType firstSeries;
        DateTime[] dateTimeArray;
        if (source.TSFile != null && source.TSFile.TimeArray != null)
        {
            dateTimeArray = source.TSFile.TimeArray;
        }
        else
        {
            // Without a file time array, the source must have at least one location; it is loaded
            // on demand.
            firstSeries = source.Locations[0];
            if (!firstSeries.IsLoaded)
                firstSeries.EnsureLoaded();
            dateTimeArray = firstSeries.Time;
        }
        ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("1948"), (object)source.Name), this.samplers.Count, true);
        FunctionDisplayInfo displayInfo = new FunctionDisplayInfo();
        FunctionType graphFunction = new FunctionType();
        // A single-slot function is reused for each sampler, with slot 0 replaced each time.
        graphFunction.Locations.Add((TimeSeriesType)null);
        if (scope == ScopeKind.Option2)
        {
            graphFunction.Type = source.Type;
            graphFunction.Category = source.Category;
            graphFunction.DataUnits = source.DataUnits;
        }
        for (int index1 = 0; index1 < this.samplers.Count; ++index1)
        {
            progress.Increment(1);
            TriangleSampler sampler = this.samplers[index1];
            // Option2 and the default scope check series data with true, Option1 checks with
            // false, and every other scope skips each sampler.
            if (scope != ScopeKind.Option2 && scope != default(ScopeKind))
            {
                if (scope != ScopeKind.Option1 || !this.samplers[index1].HasSeriesData(source, false, this.logBuilder))
                    continue;
            }
            else if (!this.samplers[index1].HasSeriesData(source, true, this.logBuilder))
                continue;
            TimeSeriesType series = result.GetOrAddLocation(this.samplers[index1].ShapeName);
            series.ResizeData(dateTimeArray.Length);
            series.IsLoaded = true;
            Array.Copy((Array)dateTimeArray, (Array)series.Time, dateTimeArray.Length);
            for (int index2 = 0; index2 < dateTimeArray.Length; ++index2)
                series.Value[index2] = sampler.GetValue(index2);
            if (scope == ScopeKind.Option2)
            {
                graphFunction.Locations[0] = series;
                if (ObjFunction.ComputeSeries(displayInfo, graphFunction, true))
                {
                    // ValueBuffer must have room at valueIndex + 1. The values come from rows 0
                    // and 2 of the first column, and they are written only when ComputeSeries
                    // returns true.
                    sampler.ValueBuffer[valueIndex] = displayInfo.values[0,0];
                    sampler.ValueBuffer[valueIndex + 1] = displayInfo.values[2,0];
                }
            }
            else
            {
                // The strict comparison keeps the first time stamp that reaches the maximum, e.g.
                // values 3, 5, 5 give the second time stamp.
                string peakTime = series.Time[0].ToString();
                float maxValue = series.Value[0];
                float minValue = maxValue;
                // The sum is kept as a float, and the mean is sum divided by step count, rounded
                // to six places: values 2, 4 and 9 give max 9, min 2 and mean 5.
                float total = series.Value[0];
                for (int index2 = 1; index2 < dateTimeArray.Length; ++index2)
                {
                    total += series.Value[index2];
                    if ((double)series.Value[index2] > (double)maxValue)
                    {
                        maxValue = series.Value[index2];
                        peakTime = series.Time[index2].ToString();
                    }
                    if ((double)series.Value[index2] < (double)minValue)
                        minValue = series.Value[index2];
                }
                if (scope == default(ScopeKind))
                {
                    sampler.ValueCache[0] = (object)Math.Round((double)maxValue, 6);
                    sampler.ValueCache[1] = (object)Math.Round((double)minValue, 6);
                    sampler.ValueCache[2] = (object)Math.Round((double)(total / dateTimeArray.Length), 6);
                    sampler.ValueCache[3] = (object)peakTime;
                }
                else if (scope == ScopeKind.Option1)
                {
                    sampler.ObjectBuffer[0] = (object)Math.Round((double)maxValue, 6);
                    sampler.ObjectBuffer[1] = (object)Math.Round((double)minValue, 6);
                    sampler.ObjectBuffer[2] = (object)Math.Round((double)(total / dateTimeArray.Length), 6);
                    sampler.ObjectBuffer[3] = (object)peakTime;
                }
            }
        }
        progress.Finish();
        return result;
    }

    /// <summary>
    /// Runs two passes. First, when an obstruction layer is named and present, it deletes triangles
    /// that intersect any obstruction shape, unless they intersect the boundary. Second, with the
    /// obstruction name cleared, it deletes triangles not fully inside the combined bounding
    /// shapes, again sparing boundary triangles. The finally block restores the obstruction name
    /// even if a step throws.
    /// </summary>
    private void ClipTriangles(TGIS_LayerDelaunay triangles, TGIS_Shape boundary)
    {
        Dictionary<long, int> keptIds = (Dictionary<long, int>)null;
        List<long> hits = (List<long>)null;
        int hitIndex = 0;
        if (!string.IsNullOrEmpty(this.formMain.GetMeshBuilder().GetObstructionLayerName()))
        {
            TGIS_LayerVector obstructionLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(this.formMain.GetMeshBuilder().GetObstructionLayerName());
            if (obstructionLayer != null)
            {
                List<long> listIds = AppHelpers.GetAllShapeIds(obstructionLayer);

                formMain.SetProgressBar(Localizer2.GetLocalizedString("8401"), listIds.Count);
                using (ShapeQuadTree tree = new ShapeQuadTree((TGIS_LayerVector)triangles, 0.0))
                {
                    // Filled before any deletion so that triangles touching the boundary survive;
                    // the set is empty when boundary is null.
                    CollectShapeIds(tree, ref keptIds, boundary, ref hits, ref hitIndex);
                    for (int index2 = 0; index2 < listIds.Count; ++index2)
                    {
                        TGIS_Shape shape = obstructionLayer.GetShape(listIds[index2]);
                        shape = shape.MakeEditable();
                        hits = tree.FindIntersectingIds(shape, false, (ProgressCounter)null);
                        hitIndex = 0;
                        while (hitIndex < hits.Count)
                        {
                            if (!keptIds.ContainsKey(hits[hitIndex]))
                                ((TGIS_LayerVector)triangles).Delete(hits[hitIndex]);
                            ++hitIndex;
                        }

                        formMain.Step(index2 + 1);
                    }
                }

                formMain.CloseBar();
            }
        }
        string obstructionName = this.formMain.GetMeshBuilder().GetObstructionLayerName();

        try
        {
            // The name was captured just above so the finally block can put it back.
            this.formMain.GetMeshBuilder().SetObstructionLayer((string)null);
            TGIS_LayerVector boundingLayer;
            if (this.formMain.GetMeshBuilder().TryGetBoundingLayer(out boundingLayer))
            {
                List<long> listIds = AppHelpers.GetAllShapeIds(boundingLayer);
                TGIS_Shape combined;
                if (this.formMain.GetMeshBuilder().CombineShapes(boundingLayer, listIds, out combined))
                {
                    using (ShapeQuadTree tree = new ShapeQuadTree((TGIS_LayerVector)triangles, 0.0))
                    {
                        // Collected here only when the obstruction pass did not already collect
                        // it.
                        if (keptIds == null && boundary != null)
                            CollectShapeIds(tree, ref keptIds, boundary, ref hits, ref hitIndex);

                        hits = tree.FindContainedIds(combined, (ProgressCounter)null);
                    }

                    Dictionary<long, int> insideIds = new Dictionary<long, int>();
                    for (int index2 = 0; index2 < hits.Count; ++index2)
                        insideIds.Add(hits[index2], index2);
                    List<long> triangleIds = AppHelpers.GetAllShapeIds(triangles);
                    for (int index2 = 0; index2 < triangleIds.Count; ++index2)
                    {
                        // Triangles fully inside the combined shape are kept; others are deleted
                        // unless protected by the boundary set.
                        if (insideIds.ContainsKey(triangleIds[index2]))
                        {
                            insideIds.Remove(triangleIds[index2]);
                        }
                        else if (keptIds == null || !keptIds.ContainsKey(triangleIds[index2]))
                        {
                            ((TGIS_LayerVector)triangles).Delete(triangleIds[index2]);
                        }
                    }
                }
            }
        }
        finally
        {
            this.formMain.GetMeshBuilder().SetObstructionLayer(obstructionName);
        }

    }
    /// <summary>
    /// Field names are the gclass38_10 short names followed by head fields 1 to 8, which is why the
    /// array has eight extra slots. For each sampler, the node shape takes ValueBuffer in the first
    /// group, then ValueCache 0-3 and ObjectBuffer 0-2 in the next seven fields. ObjectBuffer 3
    /// goes in the last field, through SetShapeAttribute when definitions were found, otherwise
    /// directly.
    /// </summary>
    internal void WriteResults()
    {
        string[] fieldNames = new string[8 + formMain.GetMeshBuilder().gclass38_10.Length];
        int index = 0;
        for (; index < formMain.GetMeshBuilder().gclass38_10.Length; ++index)
            fieldNames[index] = formMain.GetMeshBuilder().gclass38_10[index].ShortName;

        fieldNames[index++] = MeshBuilder.HeadFields()[1].ShortName;
        fieldNames[index++] = MeshBuilder.HeadFields()[2].ShortName;
        fieldNames[index++] = MeshBuilder.HeadFields()[3].ShortName;
        fieldNames[index++] = MeshBuilder.HeadFields()[4].ShortName;
        fieldNames[index++] = MeshBuilder.HeadFields()[5].ShortName;
        fieldNames[index++] = MeshBuilder.HeadFields()[6].ShortName;
        fieldNames[index++] = MeshBuilder.HeadFields()[7].ShortName;
        fieldNames[index++] = MeshBuilder.HeadFields()[8].ShortName;

        // Field definitions are looked up on cellLayer, while the values are written to nodeLayer
        // shapes.
        List<PCSWMM.LyrProp.TField> fieldsList = LayerFieldConfig.GetFieldsByNames(cellLayer, fieldNames);
        int index9 = 0;
        while (index9 < this.samplers.Count)
        {
            TGIS_Shape shape = this.nodeLayer.GetShape(this.samplers[index9].ShapeUid);
            shape = shape.MakeEditable();
            int field = 0;
            for (; field < formMain.GetMeshBuilder().gclass38_10.Length; ++field)
                shape.SetField(formMain.GetMeshBuilder().gclass38_10[field].ShortName, (object)this.samplers[index9].ValueBuffer[field]);

            shape.SetField(fieldNames[field++], this.samplers[index9].ValueCache[0]);
            shape.SetField(fieldNames[field++], this.samplers[index9].ValueCache[1]);
            shape.SetField(fieldNames[field++], this.samplers[index9].ValueCache[2]);
            shape.SetField(fieldNames[field++], this.samplers[index9].ValueCache[3]);
            shape.SetField(fieldNames[field++], this.samplers[index9].ObjectBuffer[0]);
            shape.SetField(fieldNames[field++], this.samplers[index9].ObjectBuffer[1]);
            shape.SetField(fieldNames[field++], this.samplers[index9].ObjectBuffer[2]);

            if (fieldsList.Count > 0)
                formMain.SetShapeAttribute(shape, fieldNames[field], this.samplers[index9].ObjectBuffer[3], false, fieldsList, false);
            else
                shape.SetField(fieldNames[field], this.samplers[index9].ObjectBuffer[3]);
            ++index9;
        }
    }

    /// <summary>
    /// Always replaces keptIds with a new dictionary, left empty when boundary is null; otherwise
    /// it holds the ids of triangles intersecting the boundary. The caller's hits and hitIndex are
    /// overwritten as well.
    /// </summary>
    private static void CollectShapeIds(ShapeQuadTree tree, ref Dictionary<long, int> keptIds, TGIS_Shape boundary, ref List<long> hits, ref int hitIndex)
    {
        keptIds = new Dictionary<long, int>();

        if (boundary == null)
            return;

        hits = tree.FindIntersectingIds(boundary, true, (ProgressCounter)null);

        hitIndex = 0;
        while (hitIndex < hits.Count)
        {
            keptIds.Add(hits[hitIndex], 0);
            ++hitIndex;
        }
    }
}
