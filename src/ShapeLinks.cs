/// <summary>
/// Builds and draws connector lines from one map shape to a set of target points found through the
/// rain grid builder. Construction runs in this order: record the shape's id and name, pick an
/// anchor point inside the shape, then let the nested link context fill the target list. All points
/// are stored in the cache's coordinate system. When there are fewer than ten targets, every line
/// starts at the anchor. Otherwise each target is paired with its closest point on the shape's
/// outline. Drawing reprojects the points into the viewer's coordinate system. When a clip polygon
/// is given, each line is clipped to it and drawn as a marker.
/// </summary>
internal class ShapeLinks
{
    internal ShapeLinks(TatukGIS.NDK.TGIS_Shape shape, SelectionRenderCache cache)
    {
        // The context holds both the cache and a back-reference to this instance, so
        // ResolveTargets can write the targets, sources and partCount fields directly.
        LinkContext linkContext = new LinkContext();
        linkContext.Context = cache;
        linkContext.Owner = this;
        SetUid(shape.Uid);
        SetShapeKey(ShapeExtensions.GetName(shape));
        this.context = linkContext.Context;
        // The extent lock is released in the finally block, so the shape is unlocked even if
        // centroid or target resolution throws.
        try
        {
            shape.Lock(TatukGIS.NDK.TGIS_Lock.Extent);
            SetAnchor(shape.Centroid());
            // A concave or ring-shaped polygon can have its centroid outside itself; in that case
            // the anchor falls back to a point guaranteed to lie on the shape.
            if (shape is TatukGIS.NDK.TGIS_ShapePolygon polygon && !TatukGIS.NDK.TGIS_Utils.GisIsPointInsidePolygon(GetAnchor(), polygon))
            {
                SetAnchor(shape.PointOnShape());
            }
            linkContext.ResolveTargets(shape);
        }
        finally
        {
            shape.Unlock();
        }
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal long GetUid() => this.uid;

    [System.Runtime.CompilerServices.SpecialName]
    private void SetUid(long value)
    {
        this.uid = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal string GetShapeKey() => this.shapeKey;

    [System.Runtime.CompilerServices.SpecialName]
    private void SetShapeKey(string value)
    {
        this.shapeKey = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int GetPartCount() => this.partCount;

    [System.Runtime.CompilerServices.SpecialName]
    internal TatukGIS.NDK.TGIS_Point GetAnchor() => this.anchor;

    [System.Runtime.CompilerServices.SpecialName]
    private void SetAnchor(TatukGIS.NDK.TGIS_Point value)
    {
        this.anchor = value;
    }

    /// <summary>
    /// A null list compares as false here, so a shape without targets takes the paired-source
    /// branch in DrawLinks and draws nothing. An empty list returns true and draws nothing. Three
    /// targets give true; twelve give false.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    private bool UsesAnchorOnly() => this.targets?.Count < 10;

    private System.Drawing.Point ToScreen(TatukGIS.NDK.WinForms.TGIS_ViewerWnd viewer, TatukGIS.NDK.TGIS_Point point)
    {
        return viewer.MapToScreen(this.ToViewerCS(viewer, point));
    }

    /// <summary>
    /// Points are stored in the cache's coordinate system and are only transformed when it differs
    /// from the viewer's.
    /// </summary>
    private TatukGIS.NDK.TGIS_Point ToViewerCS(TatukGIS.NDK.WinForms.TGIS_ViewerWnd viewer, TatukGIS.NDK.TGIS_Point point)
    {
        if (!this.context.GetCoordinateSystem().Equals(viewer.CS))
        {
            return this.context.GetCoordinateSystem().ToCS(viewer.CS, point);
        }

        return point;
    }

    internal void DrawLinks(TatukGIS.NDK.TGIS_RendererAbstract renderer, TatukGIS.NDK.WinForms.TGIS_ViewerWnd viewer, TatukGIS.NDK.TGIS_ShapePolygon clipPolygon = null, int style = 0)
    {
        if (this.UsesAnchorOnly())
        {
            System.Drawing.Point point = this.ToScreen(viewer, this.GetAnchor());
            for (int i = 0; i < this.targets.Count; i++)
            {
                if (clipPolygon != null)
                {
                    this.DrawClippedLink(this.GetAnchor(), this.targets[i], viewer, clipPolygon, renderer, style);
                    continue;
                }

                System.Drawing.Point point2 = this.ToScreen(viewer, this.targets[i]);
                renderer.CanvasDrawLine(point.X, point.Y, point2.X, point2.Y);
            }
        }
        else if (this.sources != null && this.sources.Count == this.targets.Count)
        {
            for (int j = 0; j < this.sources.Count; j++)
            {
                if (clipPolygon != null)
                {
                    this.DrawClippedLink(this.sources[j], this.targets[j], viewer, clipPolygon, renderer, style);
                    continue;
                }

                System.Drawing.Point point3 = this.ToScreen(viewer, this.sources[j]);
                System.Drawing.Point point4 = this.ToScreen(viewer, this.targets[j]);
                renderer.CanvasDrawLine(point3.X, point3.Y, point4.X, point4.Y);
            }
        }
    }

    private void DrawClippedLink(TatukGIS.NDK.TGIS_Point from, TatukGIS.NDK.TGIS_Point to, TatukGIS.NDK.WinForms.TGIS_ViewerWnd viewer, TatukGIS.NDK.TGIS_ShapePolygon clipPolygon, TatukGIS.NDK.TGIS_RendererAbstract renderer, int style)
    {
        // Both ends are moved into viewer coordinates before clipping, so the clip test works in
        // the same system that MapToScreen expects.
        TatukGIS.NDK.TGIS_Point start = this.ToViewerCS(viewer, from);
        TatukGIS.NDK.TGIS_Point end = this.ToViewerCS(viewer, to);
        // The call narrows start and end in place; when it returns false the segment lies wholly
        // outside the polygon and nothing is drawn.
        if (AppHelpers.ClipSegmentToPolygon(ref start, ref end, clipPolygon))
        {
            System.Drawing.Point point = viewer.MapToScreen(start);
            System.Drawing.Point point2 = viewer.MapToScreen(end);
            ShapeArrowRenderer.DrawPointMarker(renderer, point, point2, style);
        }
    }

    private sealed class LinkContext
    {
        public SelectionRenderCache Context;
        public ShapeLinks Owner;

        /// <summary>
        /// Passed as a callback to GetDownspoutPoints. Non-polygon shapes yield an empty id list.
        /// Polygons are buffered, moved into the snapshot layer's coordinate system if it differs,
        /// then queried for intersecting ids.
        /// </summary>
        internal System.Collections.Generic.List<long> QueryIntersectingIds(TatukGIS.NDK.TGIS_Shape shape)
        {
            if (shape is TatukGIS.NDK.TGIS_ShapePolygon polygon)
            {
                shape = MeshBuilder.BufferPolygon(polygon, this.Context.IsGeographicLayer());
                if (!this.Context.GetCoordinateSystem().Equals(this.Context.GetLayerSnapshot().Layer.CS))
                {
                    ShapeExtensions.Reproject(shape, this.Context.GetCoordinateSystem(), this.Context.GetLayerSnapshot().Layer.CS);
                }

                return this.Context.GetLayerSnapshot().FindIntersectingIds(shape, false, null);
            }

            return new System.Collections.Generic.List<long>();
        }

        internal void ResolveTargets(TatukGIS.NDK.TGIS_Shape shape)
        {
            RainGridBuilder builder = RainGridBuilder.GetInstance();
            this.Owner.partCount = builder.GetDownspoutType(shape);
            // Targets arrive in the target layer's coordinate system; a null or empty result
            // leaves sources unset.
            this.Owner.targets = builder.GetDownspoutPoints(shape, this.Context.GetLayerSnapshot(), QueryIntersectingIds);
            if (this.Owner.targets == null || this.Owner.targets.Count == 0)
            {
                return;
            }

            // Targets are converted into the cache's coordinate system so they match the anchor
            // and the outline points that DrawLinks later reprojects.
            if (shape.Layer?.Viewer?.Ref?.Get(AppConstants.ObjectTypeNames[1]) is TatukGIS.NDK.TGIS_LayerVector targetLayer && !targetLayer.CS.Equals(this.Context.GetCoordinateSystem()))
            {
                for (int i = 0; i < this.Owner.targets.Count; i++)
                {
                    this.Owner.targets[i] = this.Context.GetCoordinateSystem().FromCS(targetLayer.CS, this.Owner.targets[i]);
                }
            }

            // Anchor-only mode needs no per-target source points, so building the outline is
            // skipped.
            if (this.Owner.UsesAnchorOnly())
            {
                return;
            }

            this.Owner.sources = new System.Collections.Generic.List<TatukGIS.NDK.TGIS_Point>();
            shape.Lock(TatukGIS.NDK.TGIS_Lock.Extent);
            // The shape's outline is taken as an arc under an extent lock; each target is then
            // paired with its nearest point on that outline, at the same index.
            TatukGIS.NDK.TGIS_ShapeArc arc = shape.AsArc();
            shape.Unlock();
            for (int j = 0; j < this.Owner.targets.Count; j++)
            {
                TatukGIS.NDK.TGIS_Point closest = ShapeExtensions.GetClosestPointOnArc(arc, this.Owner.targets[j]);
                this.Owner.sources.Add(closest);
            }
        }
    }

    // Fields
    private long uid;
    private string shapeKey;
    private int partCount;
    private TatukGIS.NDK.TGIS_Point anchor;
    private System.Collections.Generic.List<TatukGIS.NDK.TGIS_Point> targets;
    private System.Collections.Generic.List<TatukGIS.NDK.TGIS_Point> sources;
    private SelectionRenderCache context;
}
