/*
 * Keeps the transect state for flood analysis. It loads and saves layer names and numeric
 * settings, checks that the transect and FVA layers carry the expected fields, and links drawn
 * transect lines to the conduits they cross by writing Conduit and Distance attributes. RefreshAll
 * rebuilds three things in order: the downstream chains of irregular conduits with their sorted
 * sections, the per-conduit index of FVA sample points, and the flood-layer shapes and FVA depth
 * values drawn from both. Per-layer TransectManager objects, cached by layer path, hold the named
 * sections, and invalid transects are collected by shape uid so they can be reported or deleted.
 * The nested TransectNode type and the SpaceTransectNodes family rework a run of transect lines
 * along one conduit so the lines stop crossing and spread out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using PCSWMM;
using PCSWMM.LyrProp;
using PCSWMM.Utility;

public partial class TransectManager2
{
    /// <summary>
    /// Two-point working copy of one transect shape, keyed by its layer uid, used while spacing
    /// transects along a conduit. Changes to the geometry stay in the node until ApplyToLayer
    /// writes them back to the layer shape.
    /// </summary>
    public class TransectNode
    {
        /// <summary>
        /// Shared by every node. When it is set, CanExtendTo rejects any node with either endpoint
        /// inside this polygon. Because it is static, the last value assigned applies to all nodes.
        /// </summary>
        internal static TGIS_ShapePolygon ExclusionPolygon;
        internal long ShapeUid;
        /// <summary>
        /// StartPoint can be assigned directly, but SegmentLength is only recomputed in
        /// SetEndPoint. For that reason, code elsewhere sets StartPoint first and then calls
        /// SetEndPoint, which keeps the cached length current.
        /// </summary>
        internal TGIS_Point StartPoint;
        private TGIS_Point endPoint;
        /// <summary>
        /// Reference point on or near the conduit. GetDistanceAlongShape overwrites it with the
        /// crossing it picks, so callers restore it from allNodes after measuring when they still
        /// need the old value.
        /// </summary>
        internal TGIS_Point MidPoint;
        internal double SegmentLength;
        internal TGIS_Point GetEndPoint()
        {
            return endPoint;
        }
        /// <summary>
        /// Setting the end point is the only place SegmentLength is refreshed, as the straight
        /// distance from StartPoint. For example, start (0,0) and end (3,4) give 5.
        /// </summary>
        internal void SetEndPoint(TGIS_Point point)
        {
            endPoint = point;
            SegmentLength = TGIS_Utils.GisPoint2Point(StartPoint, endPoint);
        }
        public TransectNode(long shapeUid)
        {
            ShapeUid = shapeUid;
        }
        /// <summary>
        /// Copies every field, including the private end point and the cached length, so the clone
        /// can be edited without touching the original node.
        /// </summary>
        public TransectNode Clone()
        {
            return new TransectNode(ShapeUid)
            {
                StartPoint = StartPoint,
                endPoint = endPoint,
                MidPoint = MidPoint,
                SegmentLength = SegmentLength
            };
        }
        /// <summary>
        /// Midpoint of the segment. For example, start (0,0) and end (4,2) give (2,1).
        /// </summary>
        internal void SetMidPointToCenter()
        {
            double x = (StartPoint.X + this.GetEndPoint().X) / 2.0;
            double y = (StartPoint.Y + this.GetEndPoint().Y) / 2.0;
            MidPoint = new TGIS_Point(x, y);
        }
        /// <summary>
        /// Reflects the end point through MidPoint and goes twice as far. With MidPoint (0,0) and
        /// end (1,0), dx is -1 and the result is (-2,0), twice the end-to-mid distance on the far
        /// side of MidPoint.
        /// </summary>
        internal TGIS_Point GetMirroredEndPoint()
        {
            double dx = MidPoint.X - this.GetEndPoint().X;
            double dy = MidPoint.Y - this.GetEndPoint().Y;
            return new TGIS_Point(MidPoint.X + dx * 2.0, MidPoint.Y + dy * 2.0);
        }
        /// <summary>
        /// Same construction from the start point. Start (0,0) and MidPoint (1,0) give (3,0), twice
        /// the start-to-mid distance past MidPoint. SpaceTransectNodes uses it after placing a new
        /// centre as the start.
        /// </summary>
        internal TGIS_Point GetExtendedPoint()
        {
            double dx = MidPoint.X - StartPoint.X;
            double dy = MidPoint.Y - StartPoint.Y;
            return new TGIS_Point(MidPoint.X + dx * 2.0, MidPoint.Y + dy * 2.0);
        }
        /// <summary>
        /// True only when the segment meets the shape at exactly one point. Zero or several
        /// crossings count as false, and so does any exception from the crossing test.
        /// </summary>
        internal bool CrossesShape(TGIS_Shape shape)
        {
            try
            {
                TGIS_PointList crossings = this.ToArc().GetCrossings(shape);
                if (crossings != null && crossings.Count == 1)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Same one-crossing test against another node's segment. It is used to tell whether two
        /// transects cut across each other.
        /// </summary>
        internal bool ConnectsTo(TransectNode other)
        {
            try
            {
                TGIS_ShapeArc arc = this.ToArc();
                TGIS_ShapeArc otherArc = other.ToArc();
                TGIS_PointList crossings = arc.GetCrossings(otherArc);
                if (crossings != null && crossings.Count == 1)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// A node may join the run only if three checks pass, in this order: its segment crosses
        /// the shape exactly once, it does not cross the previous node when one is given, and
        /// neither endpoint is inside ExclusionPolygon. The checks stop at the first failure.
        /// </summary>
        internal bool CanExtendTo(TGIS_Shape shape, TransectNode previous)
        {
            if (!this.CrossesShape(shape))
            {
                return false;
            }
            if (previous != null && this.ConnectsTo(previous))
            {
                return false;
            }
            if (TransectManager2.TransectNode.ExclusionPolygon != null)
            {
                if (TGIS_Utils.GisIsPointInsidePolygon(this.StartPoint, TransectManager2.TransectNode.ExclusionPolygon))
                {
                    return false;
                }
                if (TGIS_Utils.GisIsPointInsidePolygon(this.GetEndPoint(), TransectManager2.TransectNode.ExclusionPolygon))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Builds a throwaway arc from the node's two points; nothing is added to any layer.
        /// </summary>
        private TGIS_ShapeArc ToArc()
        {
            TGIS_ShapeArc arc = new TGIS_ShapeArc();
            AppHelpers.SetShapeLine(arc, this.StartPoint, this.GetEndPoint());
            return arc;
        }
        /// <summary>
        /// Writes the node's current start and end into the layer shape with the same uid, so the
        /// in-memory edit becomes visible on the map.
        /// </summary>
        internal void ApplyToLayer(TGIS_LayerVector layer)
        {
            AppHelpers.SetShapeLine(layer.GetShape(ShapeUid), this.StartPoint, this.GetEndPoint());
        }
        /// <summary>
        /// Distance along the shape to where this node crosses it; the shape is cast to an arc, so
        /// it must be one. Among several crossings the one nearest MidPoint is chosen, and MidPoint
        /// is then overwritten with it, so each call moves the node's reference point.
        /// GetDistanceOnLine receives part index 2, point index 0 and SegmentLength by reference.
        /// No crossing returns 0.
        /// </summary>
        internal double GetDistanceAlongShape(TGIS_Shape shape)
        {
            TGIS_ShapeArc othergeometry = (TGIS_ShapeArc)shape;
            TGIS_PointList crossings = ((TGIS_Shape)this.ToArc()).GetCrossings(shape);
            if (crossings != null && crossings.Count > 0)
            {
                TGIS_Point closest = crossings.get_Items(0);
                double nearest = TGIS_Utils.GisPoint2Point(closest, MidPoint);
                int i = 1;
                while (i < crossings.Count)
                {
                    double candidate = TGIS_Utils.GisPoint2Point(crossings.get_Items(i), MidPoint);
                    if (candidate < nearest)
                    {
                        nearest = candidate;
                        closest = crossings.get_Items(i);
                    }
                    i++;
                }
                MidPoint = closest;
                int partIndex = 2;
                int pointIndex = 0;
                nearest = SegmentLength;
                return othergeometry.GetDistanceOnLine(MidPoint, ref partIndex, ref pointIndex, ref nearest);
            }
            return 0.0;
        }
        /// <summary>
        /// Builds an extent from two opposite corners given in any order, so (5,1) and (2,4) give X
        /// 2..5 and Y 1..4. It then tests whether this node's MidPoint lies inside that extent; the
        /// corners themselves are not tested.
        /// </summary>
        internal bool ContainsPointInBox(TGIS_Point corner1, TGIS_Point corner2)
        {
            TGIS_Extent exTmp = default(TGIS_Extent);
            if (corner1.X > corner2.X)
            {
                exTmp.XMax = corner1.X;
                exTmp.XMin = corner2.X;
            }
            else
            {
                exTmp.XMax = corner2.X;
                exTmp.XMin = corner1.X;
            }
            if (corner1.Y > corner2.Y)
            {
                exTmp.YMax = corner1.Y;
                exTmp.YMin = corner2.Y;
            }
            else
            {
                exTmp.YMax = corner2.Y;
                exTmp.YMin = corner1.Y;
            }
            return TGIS_Utils.GisIsPointInsideExtent(this.MidPoint, exTmp);
        }
    }
    /// <summary>
    /// One FVA point tied to a conduit. Uid is the FVA shape, Offset holds the point's Elevation
    /// field value, Distance3 is the distance from the conduit's first vertex, and Location is
    /// filled by ProjectCoordinates.
    /// </summary>
    public class TransectSample
    {
        internal long Uid;
        internal double Offset;
        internal double Distance3;
        internal TGIS_Point Location;
        public TransectSample(long uid)
        {
            Uid = uid;
            Offset = 0.0;
            Distance3 = 0.0;
        }
    }
    /// <summary>
    /// Lazily built field tables. ResetCache sets them back to null, and the next accessor call
    /// rebuilds them from Localizer2.
    /// </summary>
    private static FieldCatalog.FieldDefinition[] transectFields;
    internal const int InletSideFlag = 1;
    internal const int OutletSideFlag = 4;
    private static FieldCatalog.FieldDefinition[] demFields;
    /// <summary>
    /// EnsureLayerParams checks this same count, 3, written as a literal.
    /// </summary>
    private const int LegendSectionCount = 3;
    public const int ElevationFieldIndex = 4;
    public const int MaxTimeIndex = 5;
    public const string TimeMaxFieldName = "TimeMax";
    internal const int DefaultFilterCount = 3;
    internal const string ConduitFieldName = "Conduit";
    internal const string DistanceFieldName = "Distance";
    internal const string FloodAnalysisLayerName = "Flood Analysis";
    /// <summary>
    /// LoadSettings and SaveSettings use these same strings as literals. Renaming a key in one
    /// place only would stop the stored value from round-tripping.
    /// </summary>
    private const string TransectLayerKey = "Transect Layer";
    private const string SwmmTransectLayerKey = "SWMM Transect Layer";
    private const string DemLayerKey = "DEM Layer";
    private const string FvaLayerKey = "FVA Layer";
    private const string FloodLayerKey = "Flood Layer";
    private const string CenterLineLayerKey = "CenterLine Layer";
    private const string IntervalKey = "interval";
    private const string LengthKey = "Length";
    private const string MinLengthKey = "MinLength";
    private const string SpacingKey = "Spacing";
    private const string UseCrossPtKey = "Use CrossPt";
    private const string MinimumLengthKey = "Minimum Length";
    private const string OverrideFvaKey = "Override FVA";
    private const string GridLayerKey = "Grid Layer";
    private const string FixedDepthKey = "Fixed Depth";
    private const string UseFilterKey = "Use Filter";
    /// <summary>
    /// Localized message texts. Each Get accessor below fetches its text once and keeps it until
    /// ResetCache.
    /// </summary>
    private static string errorPrefix;
    private static string transectLayerMessage;
    private static string layerMessage;
    private static string fvaLayerMessage;
    private static string layerHint;
    private static string layerNote;
    private FormMain formMain;
    /// <summary>
    /// Downstream chains of irregular conduits. BuildConduitChains rebuilds them; BuildPointChains,
    /// ApplyTransectResults and FindTransectByName read them.
    /// </summary>
    internal List<HydraulicProfile> conduitChains;
    /// <summary>
    /// Maps a conduit name, ignoring case, to its Transect reach. It is rebuilt with the chains.
    /// ReplaceSection, InsertSection, RemoveSection, ReloadTransectShapes and GetTransectForShape
    /// use it to reach a conduit's sorted section list.
    /// </summary>
    private Dictionary<string, Transect> transectsByConduit;
    /// <summary>
    /// Node name to head value, ignoring case. UpdateFvaDepths reads it for result-based depths,
    /// and a missing name reads as 0.
    /// </summary>
    internal Dictionary<string, double> elevationByName;
    public bool Enabled;
    internal string TransectLayerName;
    internal string SwmmTransectLayerName;
    internal string FloodLayerName;
    internal string DemLayerName;
    internal string FvaLayerName;
    internal string CenterLineLayerName;
    internal double IntervalValue;
    internal double LengthValue;
    internal double MinLengthValue;
    internal double SpacingValue;
    internal double MinimumLength;
    internal bool OverrideFva;
    internal int ArcDirection;
    internal string GridLayerName;
    /// <summary>
    /// Line-tool options, loaded and saved together with the other settings.
    /// </summary>
    internal LineToolOptions parameterSet;
    internal bool ApplyToSelection;
    internal double FixedDepth;
    /// <summary>
    /// Shape uid to the first reason recorded for it; MarkInvalidTransect never replaces an
    /// existing entry.
    /// </summary>
    private Dictionary<long, KindAmount> invalidTransects;
    internal int FilterCount;
    /// <summary>
    /// Conduits that have FVA samples. IndexConduitSamples fills it; ProjectCoordinates and
    /// UpdateFvaDepths read it.
    /// </summary>
    internal Dictionary<string, Transect> conduitsWithSamples;
    internal bool UseCrossPt;
    /// <summary>
    /// Per-layer transect managers, found by layer path in FindTransectManager.
    /// </summary>
    private List<TransectManager> transectManagers;
    internal ConduitProfile layerSettings;
    /// <summary>
    /// Starts with empty caches, so the first accessor call builds each localized table.
    /// </summary>
    static TransectManager2()
    {
        TransectManager2.ResetCache();
    }
    /// <summary>
    /// Clears every cached localized string and field table at once; each accessor rebuilds its
    /// value on demand.
    /// </summary>
    public static void ResetCache()
    {
        TransectManager2.errorPrefix = null;
        TransectManager2.transectLayerMessage = null;
        TransectManager2.layerMessage = null;
        TransectManager2.fvaLayerMessage = null;
        TransectManager2.layerHint = null;
        TransectManager2.layerNote = null;
        TransectManager2.transectFields = null;
        TransectManager2.demFields = null;
    }
    /// <summary>
    /// Order matters. The entry built with "Use" is index 1, which EnsureTransectFields,
    /// CreateLayerParams and the property builders read. Distance is index 3, and MaxHead is index
    /// 4, which ApplyTransectResults writes. Reordering the array changes what each of those
    /// callers reads.
    /// </summary>
    public static FieldCatalog.FieldDefinition[] TransectFields()
    {
        if (TransectManager2.transectFields == null)
        {
            TransectManager2.transectFields = new FieldCatalog.FieldDefinition[]
            {
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("119"), "Name", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("1978")),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1040"), "Use", FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("10017")),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1975"), "Conduit", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("1979")),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1976"), "Distance").WithDescriptionText(Localizer2.GetLocalizedString("1980")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1977"), "MaxHead").WithDescriptionText(Localizer2.GetLocalizedString("1981")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption)
            };
        }
        return TransectManager2.transectFields;
    }
    /// <summary>
    /// Index 3 is the Elevation entry, read as a sample's Offset. Index 4 (TSDepth) and index 5
    /// (MaxDepth) are the depth targets in UpdateFvaDepths, for results and for computed heads
    /// respectively, and index 6 is TimeMax. EnsureDemFields adds whichever of the seven the layer
    /// lacks.
    /// </summary>
    public static FieldCatalog.FieldDefinition[] DemFields()
    {
        if (TransectManager2.demFields == null)
        {
            TransectManager2.demFields = new FieldCatalog.FieldDefinition[]
            {
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("119"), "Name", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("1985")),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1811"), "Descript", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("2921") + AppConstants.SentenceEnd()),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1982"), "Conduit", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("1987")),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1983"), "Elevation", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("1988")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("458"), "TSDepth").WithDescriptionText(Localizer2.GetLocalizedString("1989")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1788"), "MaxDepth").WithDescriptionText(Localizer2.GetLocalizedString("1990")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1984"), "TimeMax", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.String, 20).WithDescriptionText(Localizer2.GetLocalizedString("1991"))
            };
        }
        return TransectManager2.demFields;
    }
    /// <summary>
    /// Each message getter loads its localized text on first use and keeps it until ResetCache.
    /// </summary>
    internal static string GetErrorPrefix()
    {
        if (TransectManager2.errorPrefix == null)
        {
            TransectManager2.errorPrefix = Localizer2.GetLocalizedString("1992");
        }
        return TransectManager2.errorPrefix;
    }
    internal static string GetTransectLayerMessage()
    {
        if (TransectManager2.transectLayerMessage == null)
        {
            TransectManager2.transectLayerMessage = Localizer2.GetLocalizedString("1993");
        }
        return TransectManager2.transectLayerMessage;
    }
    internal static string GetLayerMessage()
    {
        if (TransectManager2.layerMessage == null)
        {
            TransectManager2.layerMessage = Localizer2.GetLocalizedString("1994");
        }
        return TransectManager2.layerMessage;
    }
    internal static string GetFvaLayerMessage()
    {
        if (TransectManager2.fvaLayerMessage == null)
        {
            TransectManager2.fvaLayerMessage = Localizer2.GetLocalizedString("1995");
        }
        return TransectManager2.fvaLayerMessage;
    }
    internal static string GetLayerHint()
    {
        if (TransectManager2.layerHint == null)
        {
            TransectManager2.layerHint = Localizer2.GetLocalizedString("1996");
        }
        return TransectManager2.layerHint;
    }
    internal static string GetLayerNote()
    {
        if (TransectManager2.layerNote == null)
        {
            TransectManager2.layerNote = Localizer2.GetLocalizedName("1997");
        }
        return TransectManager2.layerNote;
    }
    /// <summary>
    /// Every name-keyed map ignores case with the invariant culture, so "C1" and "c1" are the same
    /// conduit. InitializeDefaults runs last because it creates parameterSet and layerSettings, and
    /// layerSettings is given this instance.
    /// </summary>
    public TransectManager2(FormMain formMain)
    {
        this.formMain = formMain;
        this.elevationByName = new Dictionary<string, double>(StringComparer.InvariantCultureIgnoreCase);
        this.conduitChains = new List<HydraulicProfile>();
        this.transectsByConduit = new Dictionary<string, Transect>(StringComparer.InvariantCultureIgnoreCase);
        this.conduitsWithSamples = new Dictionary<string, Transect>(StringComparer.InvariantCultureIgnoreCase);
        this.transectManagers = new List<TransectManager>();
        this.invalidTransects = new Dictionary<long, KindAmount>();
        this.InitializeDefaults();
    }
    /// <summary>
    /// Each layer-name setter requests a view refresh only when the name actually changes;
    /// assigning the same value does nothing. The comparison is ordinal and case-sensitive, so a
    /// change of case alone still counts as a change.
    /// </summary>
    internal void SetDemLayerName(string layerName)
    {
        if (this.DemLayerName != layerName)
        {
            this.DemLayerName = layerName;
            this.formMain.gclass1_0.RequestRefresh();
        }
    }
    internal void SetGridLayerName(string layerName)
    {
        if (this.GridLayerName != layerName)
        {
            this.GridLayerName = layerName;
            this.formMain.gclass1_0.RequestRefresh();
        }
    }
    internal void SetTransectLayerName(string layerName)
    {
        if (this.TransectLayerName != layerName)
        {
            this.TransectLayerName = layerName;
            this.formMain.gclass1_0.RequestRefresh();
        }
    }
    internal void SetFloodLayerName(string layerName)
    {
        if (this.FloodLayerName != layerName)
        {
            this.FloodLayerName = layerName;
            this.formMain.gclass1_0.RequestRefresh();
        }
    }
    internal void SetFvaLayerName(string layerName)
    {
        if (this.FvaLayerName != layerName)
        {
            this.FvaLayerName = layerName;
            this.formMain.gclass1_0.RequestRefresh();
        }
    }
    /// <summary>
    /// Restyles the layer from DifferenceStyle only while OverrideFva is on; otherwise the layer
    /// keeps its own styling.
    /// </summary>
    internal void ApplyLayerParams(TGIS_LayerVector layer)
    {
        if (this.OverrideFva)
        {
            this.ApplyStyle(layer, this.formMain.ModelBridge.DifferenceStyle);
        }
    }
    /// <summary>
    /// Turning the flag on restyles the FVA layer at once, if that layer exists. Turning it off
    /// leaves the current styling in place and only requests a refresh.
    /// </summary>
    internal void SetOverrideFva(bool value)
    {
        if (this.OverrideFva != value)
        {
            this.OverrideFva = value;
            if (value)
            {
                TGIS_LayerVector fvaLayer = VectorLayerExtensions.FindLayerByName(this.formMain.tgis_ViewerWnd_0, this.FvaLayerName) as TGIS_LayerVector;
                if (fvaLayer != null)
                {
                    this.ApplyLayerParams(fvaLayer);
                }
            }
            this.formMain.gclass1_0.RequestRefresh();
        }
    }
    internal void SetUseCrossPt(bool value)
    {
        if (this.UseCrossPt != value)
        {
            this.UseCrossPt = value;
            this.formMain.gclass1_0.RequestRefresh();
        }
    }
    /// <summary>
    /// Tags each FVA shape with the name of the conduit that Locate finds within the tolerance of
    /// the shape's centroid. Shapes with no conduit in range keep their old Conduit value. A
    /// missing FVA layer throws with the localized message, while a missing conduit layer or
    /// declined field setup returns quietly.
    /// </summary>
    internal void SnapPointsToLayer(double tolerance)
    {
        bool changed = false;
        // Conduits are taken from the layer registered under AppConstants.ObjectTypeNames[5], the
        // same lookup used wherever this class searches for conduits.
        TGIS_LayerVector conduitLayer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
        if (conduitLayer == null)
        {
            return;
        }
        TGIS_LayerVector fvaLayer;
        if (!this.formMain.GetTransectManager().TryGetVectorLayer(this.FvaLayerName, out fvaLayer))
        {
            throw new Exception(string.Format(TransectManager2.GetFvaLayerMessage(), this.FvaLayerName));
        }
        // Interactive field check: if the user declines adding the DEM fields, nothing is written.
        if (!this.formMain.GetTransectManager().EnsureDemFields(this.FvaLayerName, true))
        {
            return;
        }
        // The field configuration for Conduit is fetched once and reused for every shape written
        // in the loop.
        var fields = LayerFieldConfig.GetFieldsByAttribute(fvaLayer, "Conduit");
        List<long> ids = AppHelpers.GetAllShapeIds(fvaLayer);
        for (int i = 0; i < ids.Count; i++)
        {
            TGIS_Shape shape = fvaLayer.GetShape(ids[i]);
            shape = shape.MakeEditable();
            TGIS_Shape conduit = conduitLayer.Locate(shape.Centroid(), tolerance, false);
            if (conduit != null)
            {
                conduit = conduit.MakeEditable();
                var conduitName = ShapeExtensions.GetName(conduit);
                this.formMain.SetShapeAttribute(shape, "Conduit", conduitName, false, fields, false);
                changed = true;
            }
        }
        // Views are refreshed only when at least one shape was retagged. The final RefreshAll
        // regroups the samples under their new conduits.
        if (changed)
        {
            this.formMain.RefreshStatusSafe(false);
            this.formMain.RefreshStableView();
            this.formMain.RefreshAttributesAsync();
            this.formMain.GetTransectManager().RefreshAll();
        }
    }
    /// <summary>
    /// Numeric defaults match the fallback texts in LoadSettings, except MinimumLength, which only
    /// LoadSettings sets. Each call also replaces parameterSet and layerSettings with new objects.
    /// </summary>
    private void InitializeDefaults()
    {
        this.IntervalValue = 100.0;
        this.LengthValue = 200.0;
        this.MinLengthValue = 200.0;
        this.SpacingValue = 1.0;
        this.OverrideFva = true;
        this.FixedDepth = 10.0;
        this.FilterCount = 3;
        this.Enabled = false;
        this.parameterSet = new LineToolOptions();
        this.layerSettings = new ConduitProfile(this);
    }
    /// <summary>
    /// Empties every cache and chain, forgets the listed layer names and applies the defaults
    /// again. The next RefreshAll or LoadAndRefresh rebuilds from scratch.
    /// </summary>
    public void ResetAll()
    {
        this.elevationByName.Clear();
        this.conduitChains.Clear();
        this.transectsByConduit.Clear();
        this.conduitsWithSamples.Clear();
        this.DemLayerName = null;
        this.TransectLayerName = null;
        this.FvaLayerName = null;
        this.CenterLineLayerName = null;
        this.FloodLayerName = null;
        this.transectManagers.Clear();
        this.InitializeDefaults();
    }
    /// <summary>
    /// Fills each FVA sample's Location from the centroid of its shape, converting to geographic
    /// coordinates when the viewer uses a projected system. It runs only while DifferenceStyle is
    /// enabled. It returns false only when the FVA layer cannot be found, after telling the user.
    /// </summary>
    public bool ProjectCoordinates()
    {
        TGIS_Point point;
        TGIS_CSProjectedCoordinateSystem projectedCS = null;
        bool isProjected = this.TryGetProjectedCS(out projectedCS);
        if (this.formMain.ModelBridge.DifferenceStyle.IsEnabled)
        {
            TGIS_LayerVector fvaLayer;
            if (!this.TryGetVectorLayer(this.FvaLayerName, out fvaLayer))
            {
                FormMessage.ShowTextWithIcon(string.Format(TransectManager2.GetFvaLayerMessage(), this.FvaLayerName), MessageBoxIcon.Hand);
                return false;
            }
            foreach (Transect transect in this.conduitsWithSamples.Values)
            {
                if (transect.sections != null && transect.sections.Count != 0)
                {
                    for (int i = 0; i < transect.sections.Count; i++)
                    {
                        point = fvaLayer.GetShape(transect.sections[i].Uid).MakeEditable().Centroid();
                        if (isProjected)
                        {
                            point = projectedCS.ToGeocs(point);
                        }
                        transect.sections[i].Location = point;
                    }
                }
            }
        }
        return true;
    }
    /// <summary>
    /// True only when the viewer's coordinate system is projected. projectedCS is null otherwise,
    /// so callers test the result before converting.
    /// </summary>
    private bool TryGetProjectedCS(out TGIS_CSProjectedCoordinateSystem projectedCS)
    {
        bool result = false;
        projectedCS = null;
        if (this.formMain.tgis_ViewerWnd_0.CS != null && this.formMain.tgis_ViewerWnd_0.CS is TGIS_CSProjectedCoordinateSystem)
        {
            result = true;
            projectedCS = (TGIS_CSProjectedCoordinateSystem)this.formMain.tgis_ViewerWnd_0.CS;
        }
        return result;
    }
    /// <summary>
    /// Re-imports the transects of the current transect layer's manager. GetCurrentTransectState
    /// creates and caches that manager first if needed.
    /// </summary>
    internal void ShowSelectedTransect()
    {
        TransectManager manager = this.GetCurrentTransectState();
        if (manager != null)
        {
            manager.ImportTransects();
        }
    }
    internal TransectManager GetCurrentTransectState()
    {
        return this.GetTransectStateForLayer(this.TransectLayerName);
    }
    /// <summary>
    /// Creates and caches a manager when the layer has none (create is true), so asking for state
    /// can import that layer's transects as a side effect. Returns null when the layer is not
    /// present.
    /// </summary>
    internal TransectManager GetTransectStateForLayer(string layerName)
    {
        TGIS_LayerVector layer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(layerName);
        if (layer != null)
        {
            return this.FindTransectManager(layer.Path, layer.Name, true);
        }
        return null;
    }
    /// <summary>
    /// A layer counts as the transect layer only while analysis is enabled and its name matches
    /// TransectLayerName, ignoring case and surrounding spaces.
    /// </summary>
    internal bool IsTransectLayer(TGIS_LayerVector layer)
    {
        return layer != null && (this.Enabled && AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, this.TransectLayerName));
    }
    /// <summary>
    /// Unlike IsTransectLayer, this match does not depend on Enabled.
    /// </summary>
    internal bool IsSwmmTransectLayer(TGIS_LayerVector layer)
    {
        return layer != null && AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, this.SwmmTransectLayerName);
    }
    /// <summary>
    /// Managers are matched by layer path, not by name, so two layers with the same source path
    /// share one manager. With create set, a new manager imports its transects before it is cached.
    /// </summary>
    private TransectManager FindTransectManager(string path, string name, bool create)
    {
        TransectManager manager = null;
        int i = 0;
        while (i < this.transectManagers.Count)
        {
            if (this.transectManagers[i].SourcePath == path)
            {
                manager = this.transectManagers[i];
                break;
            }
            i++;
        }
        if (manager == null & create)
        {
            manager = new TransectManager(path, name);
            manager.ImportTransects();
            this.transectManagers.Add(manager);
        }
        return manager;
    }
    /// <summary>
    /// An empty name returns true, since there is nothing to check. Whether the Use field existed
    /// is recorded before missing fields are added; if the field was just created, every shape is
    /// set to YES so existing transects stay in use. Errors are shown to the user and give false.
    /// </summary>
    public bool EnsureTransectFields(string layerName)
    {
        try
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return true;
            }
            TGIS_LayerVector layer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(layerName);
            if (layer == null)
            {
                FormMessage.ShowTextWithIcon(string.Format(TransectManager2.GetTransectLayerMessage(), layerName), MessageBoxIcon.Hand);
                return false;
            }
            new LayerFieldConfig(layer);
            bool hadUseField = layer.FindFieldInternal(TransectManager2.TransectFields()[1].GetLayerFieldName()) >= 0;
            bool fieldsReady = VectorLayerExtensions.AddMissingFieldsWithPrompt(layer, TransectManager2.TransectFields());
            if (fieldsReady && !hadUseField)
            {
                this.MarkAllTransectsUsed(layer);
            }
            return fieldsReady;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    /// <summary>
    /// Writes YES to the Use field of every shape in the layer through
    /// ConduitProfile.SetFieldOnLayer.
    /// </summary>
    private void MarkAllTransectsUsed(TGIS_LayerVector layer)
    {
        List<long> ids = AppHelpers.GetAllShapeIds(layer);
        ConduitProfile.SetFieldOnLayer(layer, ids, "YES");
    }
    /// <summary>
    /// Makes sure the FVA layer carries every DemFields entry. The description field is renamed
    /// first, so the index map built next sees its new name. The first loop only detects whether a
    /// field is missing. If one is, an interactive call asks the user and returns false on No; then
    /// each missing field is added, and non-interactive calls save the layer straight away. An
    /// empty name returns true. A missing layer or an exception returns false, with messages only
    /// when interactive.
    /// </summary>
    public bool EnsureDemFields(string layerName, bool interactive)
    {
        try
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return true;
            }
            TGIS_LayerVector layer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(layerName);
            if (layer == null)
            {
                if (interactive)
                {
                    FormMessage.ShowTextWithIcon(string.Format(TransectManager2.GetFvaLayerMessage(), layerName), MessageBoxIcon.Hand);
                }
                return false;
            }
            LayerFieldMigrator migrator = new LayerFieldMigrator();
            migrator.RenameDescriptionField(layer);
            Dictionary<string, int> fieldIndex = LayerUtils.GetFieldIndexMap(layer);
            int i;
            for (i = 0; i < TransectManager2.DemFields().Length; i++)
            {
                if (!fieldIndex.ContainsKey(TransectManager2.DemFields()[i].ShortName))
                {
                    break;
                }
            }
            if (i < TransectManager2.DemFields().Length)
            {
                if (interactive && FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("2000"), layerName), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
                {
                    return false;
                }
                for (i = 0; i < TransectManager2.DemFields().Length; i++)
                {
                    if (!fieldIndex.ContainsKey(TransectManager2.DemFields()[i].ShortName))
                    {
                        layer.AddField(TransectManager2.DemFields()[i].ShortName, TransectManager2.DemFields()[i].LayerFieldType, TransectManager2.DemFields()[i].FieldWidth, TransectManager2.DemFields()[i].FieldDecimals);
                    }
                }
                if (!interactive)
                {
                    ProjectFile.SaveLayerSafely(layer);
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            if (interactive)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
        return false;
    }
    /// <summary>
    /// Reads each setting through getValue(key, fallback), using the same keys SaveSettings writes.
    /// parameterSet must already exist, which the constructor guarantees.
    /// </summary>
    public void LoadSettings(Func<string, string, string> getValue)
    {
        this.Enabled = AppHelpers.ToBoolOrFalse(getValue(MapControl.FloodingAnalysisSection, "false"));
        this.TransectLayerName = getValue("Transect Layer", "");
        this.SwmmTransectLayerName = getValue("SWMM Transect Layer", "");
        this.FvaLayerName = getValue("FVA Layer", "");
        this.DemLayerName = getValue("DEM Layer", "");
        this.GridLayerName = getValue("Grid Layer", string.Empty);
        this.FloodLayerName = getValue("Flood Layer", "");
        this.CenterLineLayerName = getValue("CenterLine Layer", "");
        this.IntervalValue = AppHelpers.ParseDoubleOrZero(getValue("interval", "100"));
        this.LengthValue = AppHelpers.ParseDoubleOrZero(getValue("Length", "200"));
        this.MinLengthValue = AppHelpers.ParseDoubleOrZero(getValue("MinLength", "200"));
        this.SpacingValue = AppHelpers.ParseDoubleOrZero(getValue("Spacing", "1"));
        this.UseCrossPt = AppHelpers.ToBoolOrFalse(getValue("Use CrossPt", "false"));
        this.MinimumLength = AppHelpers.ParseDoubleOrZero(getValue("Minimum Length", "150"));
        this.OverrideFva = AppHelpers.ToBoolOrFalse(getValue("Override FVA", "true"));
        this.FixedDepth = AppHelpers.ParseDoubleOrZero(getValue("Fixed Depth", "10"));
        this.FilterCount = AppHelpers.ToIntOrZero(getValue("Use Filter", "3"));
        this.parameterSet.Load(getValue);
    }
    /// <summary>
    /// The SWMM transect layer is set up even when analysis is disabled; everything after that
    /// needs Enabled on the manager returned by formMain. The manager cache is cleared before
    /// GetCurrentTransectState, so the transect layer is imported fresh, and RefreshAll then
    /// rebuilds chains and samples. Exceptions are only written to the console.
    /// </summary>
    public void LoadAndRefresh()
    {
        try
        {
            this.AttachSwmmTransectLayer(this.SwmmTransectLayerName);
            if (!this.formMain.GetTransectManager().Enabled)
            {
                return;
            }
            this.EnsureDemFields(this.FvaLayerName, false);
            this.EnsureTransectFields(this.TransectLayerName);
            LayerFieldConfig.AttachToLayer(this.TransectLayerName);
            LayerFieldConfig.AttachToLayer(this.FvaLayerName);
            this.formMain.RefreshAllLayerStates();
            this.transectManagers.Clear();
            this.GetCurrentTransectState();
            this.RefreshAll();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }
    /// <summary>
    /// Builds the field configuration for the SWMM transect layer when that layer exists; errors
    /// are ignored.
    /// </summary>
    private void AttachSwmmTransectLayer(string layerName)
    {
        try
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return;
            }
            TGIS_LayerVector layer = this.formMain.tgis_ViewerWnd_0.Get(layerName) as TGIS_LayerVector;
            if (layer != null)
            {
                new LayerFieldConfig(layer);
            }
        }
        catch
        {
        }
    }
    /// <summary>
    /// Layer names are written only when set, so an empty name has no record and LoadSettings falls
    /// back to its default. Numbers and flags are written with ToString in the current culture.
    /// After the settings, each dirty transect manager saves its transects. Exceptions go to the
    /// console.
    /// </summary>
    public void SaveSettings(ProjectFile project, int section)
    {
        try
        {
            if (!string.IsNullOrEmpty(this.TransectLayerName))
            {
                project.AddRecord(section, "Transect Layer", this.TransectLayerName);
            }
            if (!string.IsNullOrEmpty(this.SwmmTransectLayerName))
            {
                project.AddRecord(section, "SWMM Transect Layer", this.SwmmTransectLayerName);
            }
            if (!string.IsNullOrEmpty(this.FvaLayerName))
            {
                project.AddRecord(section, "FVA Layer", this.FvaLayerName);
            }
            project.AddRecord(section, "Override FVA", this.OverrideFva.ToString());
            project.AddRecord(section, MapControl.FloodingAnalysisSection, this.Enabled.ToString());
            if (!string.IsNullOrEmpty(this.DemLayerName))
            {
                project.AddRecord(section, "DEM Layer", this.DemLayerName);
            }
            if (!string.IsNullOrEmpty(this.GridLayerName))
            {
                project.AddRecord(section, "Grid Layer", this.GridLayerName);
            }
            if (!string.IsNullOrEmpty(this.FloodLayerName))
            {
                project.AddRecord(section, "Flood Layer", this.FloodLayerName);
            }
            if (!string.IsNullOrEmpty(this.CenterLineLayerName))
            {
                project.AddRecord(section, "CenterLine Layer", this.CenterLineLayerName);
            }
            project.AddRecord(section, "Length", this.LengthValue.ToString());
            project.AddRecord(section, "MinLength", this.MinLengthValue.ToString());
            project.AddRecord(section, "interval", this.IntervalValue.ToString());
            project.AddRecord(section, "Spacing", this.SpacingValue.ToString());
            project.AddRecord(section, "Use CrossPt", this.UseCrossPt.ToString());
            project.AddRecord(section, "Minimum Length", this.MinimumLength.ToString());
            project.AddRecord(section, "Fixed Depth", this.FixedDepth.ToString());
            project.AddRecord(section, "Use Filter", this.FilterCount.ToString());
            this.parameterSet.Save(project, section);
            for (int i = 0; i < this.transectManagers.Count; i++)
            {
                var manager = this.transectManagers[i];
                if (manager.IsDirty)
                {
                    manager.SaveTransects();
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }
    /// <summary>
    /// Adds every transect field to the layer, moves it in the layer order relative to the flood
    /// layer, rebuilds its three legend sections when needed and clears UserObject.
    /// </summary>
    internal void ResetTransectLayer(TGIS_LayerVector layer)
    {
        if (layer == null)
        {
            return;
        }
        for (int i = 0; i < TransectManager2.TransectFields().Length; i++)
        {
            VectorLayerExtensions.AddDefinedField(layer, TransectManager2.TransectFields()[i]);
        }
        this.formMain.GetTransectManager().MoveLayerBeforeFva(layer.Name);
        this.EnsureLayerParams(layer);
        layer.UserObject = null;
    }
    /// <summary>
    /// Rebuilds the styling unless exactly three sections are present. Any other count is cleared
    /// and created again.
    /// </summary>
    internal void EnsureLayerParams(TGIS_LayerVector layer)
    {
        if (layer.ParamsList.Count != 3)
        {
            layer.ParamsList.Clear();
            this.CreateLayerParams(layer);
        }
    }
    /// <summary>
    /// Adds two sections and then styles items 0 to 2: item 0 is the black Other class, item 1
    /// matches Use = NO as Ignore, and item 2 matches Use = YES as Use. Exceptions are swallowed,
    /// so a failure leaves the sections as far as they got.
    /// </summary>
    private void CreateLayerParams(TGIS_LayerVector layer)
    {
        try
        {
            layer.ParamsList.Add();
            layer.ParamsList.Add();
            TGIS_ParamsSectionVector otherSection = (TGIS_ParamsSectionVector)layer.ParamsList.get_Items(0);
            if (otherSection != null)
            {
                otherSection.Line.Color = TGIS_Color.Black;
                otherSection.Line.Width = 10;
                otherSection.Line.SmartSize = 16;
                otherSection.Line.OutlineWidth = 0;
                otherSection.Legend = "Other";
            }
            string useField = TransectManager2.TransectFields()[1].ShortName;
            TGIS_ParamsSectionVector ignoreSection = VectorLayerExtensions.ApplyColorAndQuery(layer.ParamsList.get_Items(1), ConduitProfile.DefaultColor, useField, "NO");
            ignoreSection.Line.Width = 40;
            ignoreSection.Line.OutlineWidth = 2;
            ignoreSection.Line.SmartSize = 15;
            ignoreSection.Legend = "Ignore";
            TGIS_ParamsSectionVector useSection = VectorLayerExtensions.ApplyColorAndQuery(layer.ParamsList.get_Items(2), ConduitProfile.AccentColor, useField, "YES");
            useSection.Line.Width = 40;
            useSection.Line.SmartSize = -1;
            useSection.Line.OutlineWidth = 2;
            useSection.Line.OutlineColor = TGIS_Color.FromRGB(65793U);
            useSection.Legend = "Use";
        }
        catch
        {
        }
    }
    /// <summary>
    /// Saves a dirty manager for the layer without creating a manager for a layer never loaded.
    /// </summary>
    internal void RefreshLayerState(TGIS_Layer layer)
    {
        TransectManager manager = this.FindTransectManager(layer.Path, layer.Name, false);
        if (manager != null && manager.IsDirty)
        {
            manager.SaveTransects();
        }
    }
    /// <summary>
    /// Offers to compute transects that are not yet valid. Nothing happens unless some are
    /// incomplete and the user answers Yes.
    /// </summary>
    internal void ExportTransects()
    {
        TransectManager manager = this.GetCurrentTransectState();
        if (manager == null)
        {
            return;
        }
        if (manager.HasIncompleteTransects() && FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("2006"), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
        {
            this.ComputeMissingTransects(manager);
        }
    }
    /// <summary>
    /// Recomputes each invalid section of the manager. Each needs at least two points, a crossing
    /// conduit and a distance; failures are logged and skipped. On success, stations, elevations
    /// and minimum elevation are copied into the existing section object, which is then moved in
    /// its conduit's sorted list. The log, including any exception, is written once at the end.
    /// </summary>
    private void ComputeMissingTransects(TransectManager manager)
    {
        StringBuilder log = new StringBuilder();
        string message;
        try
        {
            TGIS_LayerPixel demLayer;
            if (!this.TryGetGridLayer(this.DemLayerName, out demLayer))
            {
                FormMessage.ShowTextWithIcon(string.Format(TransectManager2.GetErrorPrefix(), this.DemLayerName), MessageBoxIcon.Hand);
                return;
            }
            TGIS_LayerVector transectLayer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(this.TransectLayerName);
            if (transectLayer == null)
            {
                FormMessage.ShowTextWithIcon(string.Format(TransectManager2.GetTransectLayerMessage(), this.TransectLayerName), MessageBoxIcon.Hand);
                return;
            }
            if (manager == null)
            {
                return;
            }
            ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("2007"), manager.Count, false);
            bool created = false;
            int count = 0;
            foreach (KeyValuePair<string, ChannelSection> entry in manager.Transects)
            {
                ChannelSection section = entry.Value;
                if (!section.IsValid)
                {
                    TGIS_Shape shape = transectLayer.GetShape(section.Uid);
                    if (shape != null)
                    {
                        TGIS_ShapeArc arc = (TGIS_ShapeArc)shape.MakeEditable();
                        if (arc.GetNumPoints() < 2)
                        {
                            message = arc.Uid + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("2008");
                            log.AppendLine(message);
                            continue;
                        }
                        // The old Distance and Conduit are read before TryComputeTransect rewrites
                        // them, because they locate the section's current slot in
                        // transectsByConduit.
                        double oldDistance = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(arc, "Distance"));
                        var oldConduit = AppHelpers.GetShapeFieldString(arc, "Conduit");
                        double distance;
                        string conduitName;
                        string error;
                        if (!this.TryComputeTransect(arc, out distance, out conduitName, out error))
                        {
                            message = Localizer2.GetLocalizedString("2009") + string.Format(Localizer2.GetLocalizedString("2010"), AppHelpers.GetShapeFieldString(arc, "Name"), oldConduit);
                            if (error != null)
                            {
                                message = message + "\r\n\t" + error;
                            }
                            log.AppendLine(message);
                            continue;
                        }
                        this.formMain.SetShapeAttribute(arc, "Distance", distance, false, LayerFieldConfig.GetFieldsByAttribute(transectLayer, "Distance"), false);
                        ChannelSection computed;
                        // assignName is false, so the existing section keeps its name. The
                        // computed section only supplies samples and is not added to the manager.
                        if (this.CreateTransect(conduitName, distance, arc, demLayer, out computed, false, manager) && computed.IsValid)
                        {
                            created = true;
                            if (section.Stations.Count > 0)
                            {
                                section.Stations.Clear();
                                section.Elevations.Clear();
                            }
                            section.Stations.AddRange(computed.Stations);
                            section.Elevations.AddRange(computed.Elevations);
                            section.MinElevation = computed.MinElevation;
                            section.IsValid = true;
                            // Same conduit: ReplaceSection finds the old slot by uid or by old
                            // distance. Different conduit: the entry at the old conduit's old
                            // distance is dropped, then the section is inserted under the new
                            // conduit.
                            if (AppHelpers.EqualsIgnoreCaseTrimmed(oldConduit, conduitName))
                            {
                                this.ReplaceSection(section, conduitName, oldDistance);
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(oldConduit))
                                {
                                    this.RemoveSection(oldConduit, oldDistance);
                                }
                                this.InsertSection(section, conduitName);
                            }
                            count++;
                        }
                    }
                }
                progress.Increment(0);
            }
            progress.Finish();
            if (created)
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2011"), count), MessageBoxIcon.Asterisk);
                manager.MarkDirty();
                this.formMain.RefreshStatusSafe(false);
                this.RefreshTransectLayers(false);
            }
        }
        catch (Exception ex)
        {
            log.AppendLine(AppHelpers.GetExceptionDetails(ex));
        }
        message = log.ToString();
        if (!string.IsNullOrEmpty(message))
        {
            this.formMain.WriteLogMessage(message, AppConstants.ApplicationTitle);
        }
    }
    /// <summary>
    /// The layers refreshed last draw on both the chains and the sample index, so those two are
    /// rebuilt first.
    /// </summary>
    public void RefreshAll()
    {
        this.BuildConduitChains();
        this.IndexConduitSamples();
        this.RefreshTransectLayers(false);
    }
    /// <summary>
    /// Groups FVA points by the conduit named in their Conduit field, keeping only conduits with a
    /// custom section. Each point becomes a TransectSample holding its elevation and its distance
    /// along the conduit. Each conduit's Transect records the conduit length and its inlet and
    /// outlet node names. The index is cleared only after the layer is found to hold shapes, so a
    /// missing or empty layer leaves the previous index unchanged.
    /// </summary>
    public void IndexConduitSamples()
    {
        try
        {
            TGIS_LayerVector fvaLayer;
            if (!this.TryGetVectorLayer(this.FvaLayerName, out fvaLayer))
            {
                return;
            }
            var shapeFirst = fvaLayer.FindFirst(TGIS_Utils.GisWholeWorld());
            if (shapeFirst == null)
            {
                return;
            }
            List<long> ids = new List<long>();
            while (shapeFirst != null)
            {
                ids.Add(shapeFirst.Uid);
                shapeFirst = fvaLayer.FindNext();
            }
            this.conduitsWithSamples.Clear();
            var count = ids.Count;
            this.formMain.SetProgressBar(Localizer2.GetLocalizedString("2012"), count);
            // The progress step is count/100, truncated. For example, 250 shapes give a step of 2,
            // so the bar moves after every third matched sample; with fewer than 100 shapes the
            // step is 0 and the bar moves on each one.
            var step = (int)(count / 100.0);
            int sinceUpdate = 0;
            for (int i = 0; i < ids.Count; i++)
            {
                var shape = fvaLayer.GetShape(ids[i]);
                shape = shape.MakeEditable();
                string conduitName = AppHelpers.GetShapeFieldString(shape, "Conduit");
                if (!string.IsNullOrEmpty(conduitName))
                {
                    // The conduit is looked up by name through gclass27_0.method_64; a null result
                    // skips the point.
                    TGIS_Shape conduit = this.formMain.gclass27_0.method_64(conduitName);
                    if (conduit != null && ShapeExtensions.HasCustomSection(conduit))
                    {
                        var sample = new TransectManager2.TransectSample(shape.Uid)
                        {
                            Offset = Convert.ToDouble(shape.GetField(DemFields()[3].ShortName)),
                            Distance3 = this.GetDistanceAlongConduit(shape.Centroid(), conduit)
                        };
                        if (this.conduitsWithSamples.ContainsKey(conduitName))
                        {
                            this.conduitsWithSamples.TryGetValue(conduitName, out Transect existing);
                            existing.sections.Add(sample);
                        }
                        else
                        {
                            Transect transect = new Transect
                            {
                                name = conduitName,
                                offset = conduit.Length(),
                                upstreamShapeName = AppHelpers.GetShapeFieldString(conduit, "InletNode"),
                                downstreamShapeName = AppHelpers.GetShapeFieldString(conduit, "OutletNode")
                            };
                            transect.sections.Add(sample);
                            this.conduitsWithSamples.Add(conduitName, transect);
                        }

                        sinceUpdate++;
                        if (sinceUpdate > step)
                        {
                            sinceUpdate = 0;
                            this.formMain.Step(i + 1);
                        }

                    }
                }
            }
            this.formMain.CloseBar();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Needs analysis enabled and both the transect layer and the flood layer present as vector
    /// layers.
    /// </summary>
    public bool HasValidLayers()
    {
        return this.Enabled && this.TryGetVectorLayer(this.TransectLayerName, out _) && this.TryGetVectorLayer(this.FloodLayerName, out _);
    }
    /// <summary>
    /// Checks the FVA layer, not the transect layer, together with Enabled.
    /// </summary>
    public bool HasActiveTransectLayer()
    {
        TGIS_LayerVector fvaLayer;
        return this.Enabled && this.TryGetVectorLayer(this.FvaLayerName, out fvaLayer);
    }
    /// <summary>
    /// Distance along part 0 from the conduit's first vertex to the projection of the point. For
    /// two-point conduits the point is projected onto the single segment. Otherwise the nearest
    /// vertex is found; the segment before it is tried, then the segment after it. Example:
    /// vertices (0,0), (10,0), (10,10) and point (11,3). Vertex 1 is nearest; the first segment
    /// does not give less than 10, so the second gives 10 + 3 = 13.
    /// </summary>
    private double GetDistanceAlongConduit(TGIS_Point point, TGIS_Shape conduit)
    {
        int numPoints = conduit.GetNumPoints();
        TGIS_Point firstPoint = conduit.GetPoint(0, 0);
        double result;
        if (numPoints == 2)
        {
            TGIS_Point secondPoint = conduit.GetPoint(0, 1);
            TGIS_Point projected = TGIS_Utils.GisPointOnLine(firstPoint, secondPoint, point);
            result = TGIS_Utils.GisPoint2Point(firstPoint, projected);
            return result;
        }
        int nearest = 0;
        double nearestDistance;
        result = (nearestDistance = TGIS_Utils.GisPoint2Point(point, firstPoint));
        TGIS_Point[] vertices = new TGIS_Point[numPoints];
        double[] cumulative = new double[numPoints];
        vertices[0] = firstPoint;
        cumulative[0] = 0.0;
        for (int i = 1; i < numPoints; i++)
        {
            TGIS_Point vertex = conduit.GetPoint(0, i);
            vertices[i] = vertex;
            cumulative[i] = cumulative[i - 1] + TGIS_Utils.GisPoint2Point(vertices[i], vertices[i - 1]);
            double distance = TGIS_Utils.GisPoint2Point(point, vertices[i]);
            if (distance < nearestDistance)
            {
                nearest = i;
                nearestDistance = distance;
            }
        }
        // The nearest vertex is the first one: project onto the first segment, with no length
        // added.
        if (nearest == 0)
        {
            TGIS_Point projected = TGIS_Utils.GisPointOnLine(vertices[0], vertices[1], point);
            result = TGIS_Utils.GisPoint2Point(vertices[0], projected);
            return result;
        }
        // The nearest vertex is the last one: project onto the final segment and add the length up
        // to its start.
        if (nearest == numPoints - 1)
        {
            int previous = nearest - 1;
            TGIS_Point projected = TGIS_Utils.GisPointOnLine(vertices[previous], vertices[nearest], point);
            result = TGIS_Utils.GisPoint2Point(vertices[previous], projected);
            result += cumulative[previous];
            return result;
        }
        int start = nearest - 1;
        TGIS_Point onSegment = TGIS_Utils.GisPointOnLine(vertices[start], vertices[nearest], point);
        result = TGIS_Utils.GisPoint2Point(vertices[start], onSegment);
        if (result > 0.0)
        {
            result += cumulative[start];
            if (result < cumulative[nearest])
            {
                return result;
            }
        }
        start = nearest;
        nearest++;
        onSegment = TGIS_Utils.GisPointOnLine(vertices[start], vertices[nearest], point);
        result = TGIS_Utils.GisPoint2Point(vertices[start], onSegment);
        if (result > 0.0)
        {
            result += cumulative[start];
            if (result < cumulative[nearest])
            {
                return result;
            }
        }
        // Neither neighbouring segment accepted the point, so the nearest vertex's own distance is
        // returned; start now holds the old nearest index.
        return cumulative[start];
    }
    /// <summary>
    /// For each given conduit id, re-tags and re-measures the transects that FindShapesWithProgress
    /// returns for that conduit. A single RefreshAll runs afterwards if any conduit had such
    /// transects. Nothing happens unless analysis is enabled and both layers exist.
    /// </summary>
    internal void UpdateSelectedTransects(List<long> conduitIds)
    {
        bool changed = false;
        TGIS_LayerVector transectLayer;
        TGIS_LayerVector conduitLayer = this.GetConduitLayer(out transectLayer);
        if (conduitLayer == null)
        {
            return;
        }
        TransectManager manager = this.FindTransectManager(transectLayer.Path, transectLayer.Name, false);
        for (int i = 0; i < conduitIds.Count; i++)
        {
            TGIS_Shape conduit = conduitLayer.GetShape(conduitIds[i]);
            conduit = conduit?.MakeEditable();
            if (this.UpdateTransectsOnConduit(conduit, transectLayer, manager))
            {
                changed = true;
            }
        }
        if (changed)
        {
            this.RefreshAll();
        }
    }
    /// <summary>
    /// Writes the conduit name directly onto each found transect, then the distance from
    /// TryComputeTransectLength. When the manager holds a section with the shape's name, its Slope
    /// is updated as well; this class uses Slope as a section's distance along its conduit. Returns
    /// true whenever transects were found, even if some distances failed.
    /// </summary>
    private bool UpdateTransectsOnConduit(TGIS_Shape conduit, TGIS_LayerVector transectLayer, TransectManager manager)
    {
        if (conduit == null)
        {
            return false;
        }
        string conduitName = ShapeExtensions.GetName(conduit);
        var fields = LayerFieldConfig.GetFieldsByAttribute(conduit.Layer, "Distance");
        string transectName = null;
        List<long> ids = VectorLayerExtensions.FindShapesWithProgress(transectLayer, conduit, null);
        for (int i = 0; i < ids.Count; i++)
        {
            var shape = transectLayer.GetShape(ids[i]);
            shape = shape.MakeEditable();
            shape.SetField("Conduit", conduitName);
            double distance;
            if (this.TryComputeTransectLength(shape.AsArc(), conduit, out distance))
            {
                this.formMain.SetShapeAttribute(shape, "Distance", distance, false, fields, false);
                if (manager != null)
                {
                    transectName = ShapeExtensions.GetName(shape);
                    if (manager.Transects.ContainsKey(transectName))
                    {
                        manager.Transects.TryGetValue(transectName, out ChannelSection section);
                        section.Slope = distance;
                    }
                }
            }
        }
        return ids.Count > 0;
    }
    /// <summary>
    /// Returns the conduit layer and passes the transect layer back through the out parameter. Both
    /// stay null unless analysis is enabled and the transect layer exists.
    /// </summary>
    private TGIS_LayerVector GetConduitLayer(out TGIS_LayerVector transectLayer)
    {
        TGIS_LayerVector result = null;
        transectLayer = null;
        if (this.Enabled && !string.IsNullOrEmpty(this.TransectLayerName))
        {
            transectLayer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(this.TransectLayerName);
            if (transectLayer != null)
            {
                result = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
            }
        }
        return result;
    }
    /// <summary>
    /// Rebuilds conduitChains and transectsByConduit from the network. Start links come from
    /// TryGetStartLinks. Each dequeued link is followed downstream to its first street or irregular
    /// link, and BuildProfile gathers the run of such links into a chain. queuedLinks and
    /// visitedLinks keep a link from being queued or walked twice. Chains are then merged end to
    /// start until a pass no longer shrinks the list. Log lines and any exception are written once
    /// at the end.
    /// </summary>
    public void BuildConduitChains()
    {
        StringBuilder log = new StringBuilder();
        try
        {
            if (string.IsNullOrEmpty(this.TransectLayerName))
            {
                return;
            }
            if (!this.TryGetVectorLayer(this.TransectLayerName, out TGIS_LayerVector transectLayer))
            {
                return;
            }
            // Creates and imports the manager on first use of the layer, so sections can be looked
            // up by name.
            TransectManager manager = this.FindTransectManager(transectLayer.Path, transectLayer.Name, true);
            Dictionary<string, List<long>> shapesByConduit = this.GroupShapesByConduit(transectLayer);
            if (!this.TryGetStartLinks(out Queue<PCSWMM.TLink> queue))
            {
                return;
            }
            // Cleared only after the start queue was built, so a failed network scan leaves the
            // previous chains in place.
            this.conduitChains.Clear();
            this.transectsByConduit.Clear();
            int position = 1;
            this.formMain.SetProgressBar(Localizer2.GetLocalizedString("2013"), queue.Count);
            var step = (int)(queue.Count / 100.0);
            var sinceUpdate = 0;
            // Both maps ignore case. Only their keys are read; the stored values are not.
            Dictionary<string, int> queuedLinks = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            Dictionary<string, int> visitedLinks = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            while (queue.Count > 0)
            {
                PCSWMM.TLink link = queue.Dequeue();
                // A null result means the dequeued link leads to no unvisited street or irregular
                // link; only the progress counter moves.
                PCSWMM.TLink startLink = this.FindNextIrregularLink(link, queue, queuedLinks, visitedLinks);
                if (startLink == null)
                {
                    if (sinceUpdate > step)
                    {
                        sinceUpdate = 0;
                        this.formMain.SetRange(position, 1);
                    }
                    position++;
                    sinceUpdate++;
                }
                else
                {
                    HydraulicProfile profile = new HydraulicProfile();
                    profile.Link = startLink;
                    this.BuildProfile(transectLayer, profile, queue, queuedLinks, visitedLinks, log, shapesByConduit, manager);
                    if (sinceUpdate > step)
                    {
                        sinceUpdate = 0;
                        this.formMain.SetRange(position, 1);
                    }
                    position++;
                    sinceUpdate++;
                }
            }
            // MergeProfiles can join chains that became adjacent in an earlier pass, so it runs
            // again. A pass that leaves the count unchanged ends the loop.
            while (true)
            {
                var previousCount = conduitChains.Count;
                MergeProfiles();
                if (previousCount <= conduitChains.Count)
                {
                    break;
                }
            }
            this.formMain.CloseBar();
        }
        catch (Exception ex)
        {
            log.AppendLine(AppHelpers.GetExceptionDetails(ex));
        }
        string logText = log.ToString();
        if (!string.IsNullOrEmpty(logText))
        {
            this.formMain.WriteLogMessage(logText, AppConstants.ApplicationTitle);
        }
    }
    /// <summary>
    /// Drops chains without reaches and merges the rest into a new list that replaces
    /// conduitChains. With fewer than two chains nothing changes at all.
    /// </summary>
    private void MergeProfiles()
    {
        if (this.conduitChains.Count < 2)
        {
            return;
        }
        List<HydraulicProfile> merged = new List<HydraulicProfile>();
        foreach (HydraulicProfile profile in this.conduitChains)
        {
            if (profile.Reaches.Count != 0)
            {
                this.MergeProfile(merged, profile);
            }
        }
        this.conduitChains = merged;
    }
    /// <summary>
    /// Joins profile to the first stored chain it touches. If the stored chain ends at the node
    /// where profile's first link starts, profile's reaches are appended and the end node is taken
    /// from profile. If profile ends where the stored chain starts, the stored reaches are appended
    /// to profile, which takes the chain's slot. Example: chain A ends at N5 and B's first link
    /// leaves N5, so A becomes A+B. Otherwise profile is added as a new chain.
    /// </summary>
    private void MergeProfile(List<HydraulicProfile> merged, HydraulicProfile profile)
    {
        for (int i = 0; i < merged.Count; i++)
        {
            HydraulicProfile existing = merged[i];
            if (existing.Reaches.Count != 0)
            {
                if (existing.Node.ID == profile.Link.Node1)
                {
                    existing.Reaches.AddRange(profile.Reaches);
                    existing.Node = profile.Node;
                    return;
                }
                if (existing.Link.Node1 == profile.Node.ID)
                {
                    profile.Reaches.AddRange(existing.Reaches);
                    profile.Node = existing.Node;
                    merged[i] = profile;
                    return;
                }
            }
        }
        merged.Add(profile);
    }
    /// <summary>
    /// Maps each Conduit field value, ignoring case, to the uids of the shapes that carry it.
    /// Shapes with an empty value are left out.
    /// </summary>
    private Dictionary<string, List<long>> GroupShapesByConduit(TGIS_LayerVector layer)
    {
        Dictionary<string, List<long>> shapesByConduit = new Dictionary<string, List<long>>(StringComparer.InvariantCultureIgnoreCase);
        List<long> uids;
        List<long> ids = AppHelpers.GetAllShapeIds(layer);
        for (int i = 0; i < ids.Count; i++)
        {
            var shape = layer.GetShape(ids[i]);
            shape = shape.MakeEditable();
            var conduitName = AppHelpers.GetShapeFieldString(shape, "Conduit");
            if (!string.IsNullOrEmpty(conduitName))
            {
                if (shapesByConduit.ContainsKey(conduitName))
                {
                    shapesByConduit.TryGetValue(conduitName, out uids);
                }
                else
                {
                    uids = new List<long>();
                    shapesByConduit.Add(conduitName, uids);
                }
                uids.Add(shape.Uid);
            }
        }
        return shapesByConduit;
    }
    /// <summary>
    /// Walks downstream from profile.Link, adding one Transect per street or irregular link and
    /// recording each conduit's first Transect in transectsByConduit. Each walked link is marked
    /// visited on entry. The walk stops at a link that is not street or irregular (that link is
    /// queued again and its downstream node ends the chain), at a node with no chosen downstream
    /// link, or at an already visited link. A missing downstream node is logged and the method
    /// returns. A chain is stored only if it gained reaches.
    /// </summary>
    private void BuildProfile(TGIS_LayerVector layer, HydraulicProfile profile, Queue<PCSWMM.TLink> queue, Dictionary<string, int> queuedLinks, Dictionary<string, int> visitedLinks, StringBuilder log, Dictionary<string, List<long>> shapesByConduit, TransectManager manager)
    {
        if (profile == null || profile.Link == null)
        {
            return;
        }
        PCSWMM.TLink link = profile.Link;
        if (visitedLinks.ContainsKey(link.ID))
        {
            return;
        }
        while (true)
        {
            PCSWMM.TNode downstreamNode = this.formMain.GetProject().GetNodeById(link.Node2);
            visitedLinks.Add(link.ID, link.ObjType);
            if (downstreamNode == null)
            {
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("1998"), link.Node2));
                return;
            }
            if (!link.IsStreetOrIrregular())
            {
                profile.Node = downstreamNode;
                queue.Enqueue(link);
                break;
            }
            // A null Transect, caused by a missing shape, a missing manager or an error, is
            // skipped, but the walk continues downstream.
            Transect transect = this.BuildTransect(layer, link, log, shapesByConduit, manager);
            if (transect != null)
            {
                profile.Reaches.Add(transect);
                if (!this.transectsByConduit.ContainsKey(transect.name))
                {
                    this.transectsByConduit.Add(transect.name, transect);
                }
            }
            link = this.GetDownstreamLink(downstreamNode, queue, queuedLinks, visitedLinks);
            if (link == null)
            {
                profile.Node = downstreamNode;
                break;
            }
            // Reaching a visited link ends the chain at that link's upstream node.
            if (visitedLinks.ContainsKey(link.ID))
            {
                profile.Node = this.formMain.GetProject().GetNodeById(link.Node1);
                break;
            }
        }
        if (profile.Reaches.Count > 0)
        {
            this.conduitChains.Add(profile);
            return;
        }
        log.AppendLine(string.Format(Localizer2.GetLocalizedString("2014"), profile.Link.ID));
    }
    /// <summary>
    /// Returns false for an empty name, a missing layer, a layer that is not a vector layer, or a
    /// lookup that throws.
    /// </summary>
    internal bool TryGetVectorLayer(string layerName, out TGIS_LayerVector layer)
    {
        layer = null;
        if (!string.IsNullOrEmpty(layerName))
        {
            try
            {
                layer = this.formMain.tgis_ViewerWnd_0.Get(layerName) as TGIS_LayerVector;
            }
            catch
            {
            }
        }
        return layer != null;
    }
    /// <summary>
    /// True only for a pixel layer flagged as a grid image. The out value can still hold a non-grid
    /// pixel layer when the result is false, so callers go by the result.
    /// </summary>
    internal bool TryGetGridLayer(string layerName, out TGIS_LayerPixel layer)
    {
        layer = null;
        try
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return false;
            }
            layer = this.formMain.tgis_ViewerWnd_0.Get(layerName) as TGIS_LayerPixel;
            if (layer == null)
            {
                return false;
            }
            if (layer.IsGridImage)
            {
                return true;
            }
        }
        catch
        {
        }
        return false;
    }
    internal static bool IsGridLayer(TGIS_Layer layer)
    {
        TGIS_LayerPixel pixelLayer = layer as TGIS_LayerPixel;
        return pixelLayer != null && pixelLayer.IsGridImage;
    }
    /// <summary>
    /// Builds the Transect for one conduit link: its name and length, its inlet and outlet node
    /// names, the centroids of those nodes, and the link's sections in ascending Distance order.
    /// When transect shapes share a Distance value, only the first is kept and the others are
    /// logged. Shapes whose name has no section in the manager are logged by name, or by UID= when
    /// unnamed. Returns null when the link shape or manager is missing, or on any exception.
    /// </summary>
    private Transect BuildTransect(TGIS_LayerVector layer, PCSWMM.TLink link, StringBuilder log, Dictionary<string, List<long>> shapesByConduit, TransectManager manager)
    {
        Transect transect = new Transect();
        try
        {
            TGIS_Shape shape;
            if (link != null)
            {
                shape = link.GetLinkShape();
            }
            else
            {
                shape = null;
            }
            if (shape == null)
            {
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("2861"), link.ID));
                return null;
            }
            if (manager == null)
            {
                return null;
            }
            transect.name = link.ID;
            transect.offset = shape.Length();
            shape = shape.MakeEditable();
            transect.upstreamShapeName = AppHelpers.GetShapeFieldString(shape, "InletNode");
            transect.downstreamShapeName = AppHelpers.GetShapeFieldString(shape, "OutletNode");
            // Node shapes come from gclass27_0.method_61 and are locked with TGIS_Lock.Internal
            // only while the centroid is read.
            var nodeShape = this.formMain.gclass27_0.method_61(transect.upstreamShapeName);
            if (nodeShape != null)
            {
                nodeShape.Lock(TGIS_Lock.Internal);
                transect.startPoint = nodeShape.Centroid();
                nodeShape.Unlock();
            }
            nodeShape = this.formMain.gclass27_0.method_61(transect.downstreamShapeName);
            if (nodeShape != null)
            {
                nodeShape.Lock(TGIS_Lock.Internal);
                transect.endPoint = nodeShape.Centroid();
                nodeShape.Unlock();
            }
            // The SortedList keyed by Distance gives ascending order along the conduit. SortedList
            // throws on a duplicate key, hence the ContainsKey check below.
            SortedList<double, long> sortedList = new SortedList<double, long>();
            if (shapesByConduit.ContainsKey(link.ID))
            {
                shapesByConduit.TryGetValue(link.ID, out List<long> uids);
                for (int i = 0; i < uids.Count; i++)
                {
                    shape = layer.GetShape(uids[i]);
                    shape = shape.MakeEditable();
                    double distance = Convert.ToDouble(shape.GetField("Distance"));
                    if (!sortedList.ContainsKey(distance))
                    {
                        sortedList.Add(distance, shape.Uid);
                    }
                    else
                    {
                        log.AppendLine(string.Format(Localizer2.GetLocalizedString("2016"), shape.Uid, link.ID, distance));
                    }
                }
                foreach (long uid in sortedList.Values)
                {
                    int shapeUid = (int)uid;
                    shape = layer.GetShape(shapeUid);
                    shape = shape.MakeEditable();
                    string key = ShapeExtensions.GetName(shape);
                    if (manager.TryGetTransect(key, out ChannelSection section))
                    {
                        transect.profiles.Add(section);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(key))
                        {
                            key = "UID=" + shape.Uid.ToString();
                        }
                        log.AppendLine(string.Format(Localizer2.GetLocalizedString("2017"), key));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            log.AppendLine(AppHelpers.GetExceptionDetails(ex));
            return null;
        }
        return transect;
    }
    /// <summary>
    /// Follows a chain of ObjType 8 links downstream and returns the first one that is street or
    /// irregular. Returns null for an already visited start, a link of another type, a missing node
    /// or a dead end. Each GetDownstreamLink call on the way may queue side branches.
    /// </summary>
    private PCSWMM.TLink FindNextIrregularLink(PCSWMM.TLink startLink, Queue<PCSWMM.TLink> queue, Dictionary<string, int> queuedLinks, Dictionary<string, int> visitedLinks)
    {
        PCSWMM.TLink link = startLink;
        if (link == null)
        {
            return null;
        }
        if (visitedLinks.ContainsKey(link.ID))
        {
            return null;
        }
        while (link.ObjType == 8)
        {
            if (link.IsStreetOrIrregular())
            {
                return link;
            }
            PCSWMM.TNode downstreamNode = this.formMain.GetProject().GetNodeById(link.Node2);
            if (downstreamNode == null)
            {
                return null;
            }
            link = this.GetDownstreamLink(downstreamNode, queue, queuedLinks, visitedLinks);
            if (link == null)
            {
                return null;
            }
        }
        return null;
    }
    /// <summary>
    /// Chooses the link to follow from a node and queues the others. Outgoing links are the ObjType
    /// 8 links that start at this node. When several leave, the kept link is the single irregular
    /// one if there is exactly one, else the first. Others ending at the kept link's end node count
    /// as parallel; they are marked visited and dropped. Example: A (irregular, N→M), B (N→M) and C
    /// (N→P): A is returned, B is marked visited, C is queued.
    /// </summary>
    private PCSWMM.TLink GetDownstreamLink(PCSWMM.TNode node, Queue<PCSWMM.TLink> queue, Dictionary<string, int> queuedLinks, Dictionary<string, int> visitedLinks)
    {
        PCSWMM.TLink result;
        if (node == null || node.Links.Count == 0)
        {
            result = null;
        }
        else
        {
            List<PCSWMM.TLink> outgoing = new List<PCSWMM.TLink>();
            List<PCSWMM.TLink> irregular = new List<PCSWMM.TLink>();
            for (int i = 0; i < node.Links.Count; i++)
            {
                PCSWMM.TLink link = node.Links[i];
                // Node1 is compared here trimmed and ignoring case, while TryGetStartLinks
                // compares node ids exactly.
                if (link.ObjType == 8 && AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, node.ID))
                {
                    outgoing.Add(link);
                    if (link.IsStreetOrIrregular())
                    {
                        irregular.Add(link);
                    }
                }
            }
            if (outgoing.Count > 1)
            {
                int keepIndex = 0;
                string targetNode;
                if (irregular.Count == 1)
                {
                    PCSWMM.TLink irregularLink = irregular[0];
                    targetNode = irregularLink.Node2;
                    for (int j = 0; j < outgoing.Count; j++)
                    {
                        if (irregularLink.ID == outgoing[j].ID)
                        {
                            keepIndex = j;
                            break;
                        }
                    }
                }
                else
                {
                    targetNode = outgoing[0].Node2;
                }
                for (int k = outgoing.Count - 1; k >= 0; k--)
                {
                    if (k != keepIndex)
                    {
                        PCSWMM.TLink parallel = outgoing[k];
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(parallel.Node2, targetNode))
                        {
                            if (!visitedLinks.ContainsKey(parallel.ID))
                            {
                                visitedLinks.Add(parallel.ID, k);
                            }
                            outgoing.RemoveAt(k);
                        }
                    }
                }
            }
            PCSWMM.TLink next;
            // With zero or several irregular outgoing links, no link is followed and every
            // remaining link is queued.
            if (irregular.Count == 1)
            {
                PCSWMM.TLink irregularLink = irregular[0];
                for (int index = 0; index < outgoing.Count; index++)
                {
                    PCSWMM.TLink candidate = outgoing[index];
                    if (candidate.ID == irregularLink.ID)
                    {
                        outgoing.RemoveAt(index);
                        break;
                    }
                }
                next = irregularLink;
            }
            else
            {
                next = null;
            }
            for (int l = 0; l < outgoing.Count; l++)
            {
                PCSWMM.TLink other = outgoing[l];
                if (!visitedLinks.ContainsKey(other.ID) && !queuedLinks.ContainsKey(other.ID))
                {
                    queue.Enqueue(other);
                    queuedLinks.Add(other.ID, l);
                }
            }
            result = next;
        }
        return result;
    }
    /// <summary>
    /// Removes the manager's section for the changed shape. On the active transect layer with
    /// updateProfiles set, the section is also taken out of its conduit's list using the Conduit
    /// and Distance values the shape holds at call time. This call must therefore run while those
    /// values still describe the old position.
    /// </summary>
    public void OnTransectShapeChanged(TGIS_Shape shape, bool updateProfiles)
    {
        TGIS_LayerVector layer = shape.Layer;
        TransectManager manager = this.FindTransectManager(layer?.Path, layer?.Name, false);
        if (manager == null)
        {
            return;
        }
        string name = ShapeExtensions.GetName(shape);
        manager.RemoveTransect(name);
        if (updateProfiles && this.IsTransectLayer(layer))
        {
            name = AppHelpers.GetShapeFieldString(shape, "Conduit");
            double distance = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Distance"));
            this.RemoveSection(name, distance);
            this.RefreshTransectLayers(false);
        }
    }
    /// <summary>
    /// Removes each shape from its manager and deletes it from the layer. With fewer than 10
    /// shapes, each is also taken out of its conduit list and only the transect layers are redrawn.
    /// With 10 or more, a single RefreshAll after the loop rebuilds the lists. Example: 9 ids take
    /// the per-shape path; 10 take RefreshAll.
    /// </summary>
    public void DeleteTransects(TGIS_LayerVector layer, List<long> ids)
    {
        TransectManager manager = this.FindTransectManager(layer?.Path, layer?.Name, false);
        bool fewShapes = ids.Count < 10;
        bool isTransectLayer = this.IsTransectLayer(layer);
        ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("679"), layer.Name), ids.Count, false);
        for (int i = 0; i < ids.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(ids[i]);
            if (shape != null)
            {
                string key = ShapeExtensions.GetName(shape);
                manager?.RemoveTransect(key);
                if (fewShapes & isTransectLayer)
                {
                    key = AppHelpers.GetShapeFieldString(shape, "Conduit");
                    double distance = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Distance"));
                    this.RemoveSection(key, distance);
                }
            }
            layer.Delete(ids[i]);
            progress.Increment(0);
        }
        progress.Finish();
        if (isTransectLayer)
        {
            if (!fewShapes)
            {
                this.RefreshAll();
                return;
            }
            this.RefreshTransectLayers(false);
        }
    }
    /// <summary>
    /// Adds a drawn arc as a named transect. It needs two or more points, a matching coordinate
    /// system, a manager for its layer, a crossing conduit and a distance. Without a grid DEM, the
    /// active pixel layer is used and its name is stored directly in DemLayerName, without the
    /// refresh SetDemLayerName would request. On success on the active transect layer, message is
    /// empty; failures get a reason text; the other paths may leave it null.
    /// </summary>
    internal bool TryAddTransect(TGIS_ShapeArc arc, out string message)
    {
        if (arc != null && arc.GetNumPoints() >= 2)
        {
            message = this.CheckLayerCoordinateSystem(arc.Layer);
            if (message != null)
            {
                return false;
            }
            TransectManager manager = this.GetTransectStateForLayer(arc.Layer.Name);
            if (manager == null)
            {
                return false;
            }
            // Works on an editable copy. The old Conduit and Distance are read before
            // TryComputeTransect overwrites them.
            arc = (TGIS_ShapeArc)((TGIS_Shape)arc).MakeEditable();
            double oldDistance = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(arc, "Distance"));
            var oldConduit = AppHelpers.GetShapeFieldString(arc, "Conduit");
            double distance;
            string conduitName;
            string error;
            if (!this.TryComputeTransect(arc, out distance, out conduitName, out error))
            {
                message = Localizer2.GetLocalizedString("2009");
                if (error != null)
                {
                    message = message + "\r\n" + error;
                }
                return false;
            }
            var fields = LayerFieldConfig.GetFieldsByAttribute(arc.Layer, "Distance");
            this.formMain.SetShapeAttribute(arc, "Distance", distance, false, fields, false);
            TGIS_LayerPixel demLayer;
            if (!this.TryGetGridLayer(this.DemLayerName, out demLayer))
            {
                demLayer = this.formMain.GetActivePixelLayer();
                if (demLayer == null)
                {
                    message = string.Format(TransectManager2.GetErrorPrefix(), this.DemLayerName);
                    return false;
                }
                this.DemLayerName = demLayer.Name;
            }
            bool created = this.CreateTransect(conduitName, distance, arc, demLayer, out ChannelSection section, true, manager);
            // Sections on layers other than the active transect layer are kept only in the
            // manager; the conduit lists are not touched.
            if (!this.IsTransectLayer(arc.Layer))
            {
                return created;
            }
            if (created)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(oldConduit, conduitName))
                {
                    this.ReplaceSection(section, conduitName, oldDistance);
                }
                else
                {
                    if (!string.IsNullOrEmpty(oldConduit))
                    {
                        this.RemoveSection(oldConduit, oldDistance);
                    }
                    this.InsertSection(section, conduitName);
                }
                this.RefreshTransectLayers(false);
                message = string.Empty;
            }
            else
            {
                message = Localizer2.GetLocalizedString("2018");
            }
            return created;
        }
        message = Localizer2.GetLocalizedString("2008");
        return false;
    }
    /// <summary>
    /// Returns null when the layer's coordinate system matches the project's common one and the
    /// helper reports no mismatch; otherwise returns a message to show. TryAddTransect treats any
    /// non-null value as failure.
    /// </summary>
    internal string CheckLayerCoordinateSystem(TGIS_LayerVector layer)
    {
        bool mixed;
        if (!AppHelpers.SameCoordinateSystem(this.formMain.GetCommonCoordinateSystem(out mixed), layer.CS))
        {
            return Localizer2.GetLocalizedString("9045");
        }
        return CoordinateHelper.GetCoordinateSystemMismatchMessage(layer);
    }
    /// <summary>
    /// Finds the conduit the shape crosses and writes its name to Conduit, then writes the distance
    /// to Distance. Failures are recorded in invalidTransects: Value1 when no conduit is found and
    /// Value2 when no distance can be computed. Conduit is written before the distance is tried, so
    /// a distance failure still leaves the new conduit name on the shape.
    /// </summary>
    internal bool TryComputeTransect(TGIS_Shape shape, out double distance, out string conduitName, out string error)
    {
        distance = 0.0;
        conduitName = null;
        TGIS_LayerVector conduitLayer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
        if (conduitLayer == null)
        {
            error = string.Format(Localizer2.GetLocalizedString("6089"), AppConstants.ObjectTypeNames[5]);
            return false;
        }
        var conduit = this.FindCrossingConduit(shape, out error, conduitLayer);
        if (conduit == null)
        {
            this.MarkInvalidTransect(shape.Uid, TextAlign.Value1);
            return false;
        }
        conduitName = ShapeExtensions.GetName(conduit);
        shape = shape.MakeEditable();
        this.formMain.SetShapeAttribute(shape, "Conduit", conduitName, false, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Conduit"), false);
        if (!this.TryComputeTransectLength(shape, conduit, out distance))
        {
            this.MarkInvalidTransect(shape.Uid, TextAlign.Value2);
            return false;
        }
        this.formMain.SetShapeAttribute(shape, "Distance", distance, false, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Distance"), false);
        return true;
    }
    /// <summary>
    /// Prefers the conduit already named on the shape when TryGetAssignedConduit accepts it.
    /// Otherwise a single eligible crossing conduit is returned directly, and several are resolved
    /// by FindClosestCrossingConduit. error distinguishes crossings that were all filtered out from
    /// no crossing at all.
    /// </summary>
    internal TGIS_Shape FindCrossingConduit(TGIS_Shape shape, out string error, TGIS_LayerVector conduitLayer = null)
    {
        error = null;
        if (this.TryGetAssignedConduit(shape, out TGIS_Shape assigned))
        {
            return assigned;
        }
        if (conduitLayer == null)
        {
            conduitLayer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
        }
        int crossingCount;
        List<long> ids = this.GetCrossingConduitIds(conduitLayer, shape, out crossingCount);
        if (ids.Count == 1)
        {
            return conduitLayer.GetShape(ids[0]);
        }
        TGIS_Shape result;
        if (ids.Count > 0)
        {
            result = this.FindClosestCrossingConduit(conduitLayer, shape, ids);
        }
        else if (crossingCount > 0)
        {
            error = "Irregular conduit not found.";
            result = null;
        }
        else
        {
            error = "Crossing conduit not found.";
            result = null;
        }
        return result;
    }
    /// <summary>
    /// Picks the conduit whose crossing lies closest to the middle of the shape, measured as
    /// straight-line distance from the first vertex. Example: a transect 100 long crossing conduit
    /// A at 30 and B at 55 gives offsets 20 and 5, so B is chosen. To count at all, an offset must
    /// be smaller than the shape's length.
    /// </summary>
    private TGIS_Shape FindClosestCrossingConduit(TGIS_LayerVector conduitLayer, TGIS_Shape shape, List<long> ids)
    {
        TGIS_Point startPoint = shape.GetPoint(0, 0);
        double best = shape.Length();
        double half = best / 2.0;
        TGIS_Shape result = null;
        for (int i = 0; i < ids.Count; i++)
        {
            TGIS_Shape conduit = conduitLayer.GetShape(ids[i]);
            if (conduit != null)
            {
                conduit = conduit.MakeEditable();
                TGIS_PointList crossings = conduit.GetCrossings(shape);
                if (crossings != null)
                {
                    int j = 0;
                    while (j < crossings.Count)
                    {
                        double offset = TGIS_Utils.GisPoint2Point(startPoint, crossings.get_Items(j));
                        offset = Math.Abs(offset - half);
                        if (offset < best)
                        {
                            result = conduit;
                            best = offset;
                        }
                        j++;
                    }
                }
            }
        }
        return result;
    }
    /// <summary>
    /// crossingCount counts every conduit found. On the active transect layer with analysis
    /// enabled, the returned list keeps only conduits with a custom section. The layer-name test
    /// here is an exact string comparison, unlike IsTransectLayer.
    /// </summary>
    private List<long> GetCrossingConduitIds(TGIS_LayerVector conduitLayer, TGIS_Shape shape, out int crossingCount)
    {
        List<long> result = new List<long>();
        List<long> crossingIds = VectorLayerExtensions.FindShapesWithProgress(conduitLayer, shape, null);
        string layerName = shape?.Layer?.Name;
        crossingCount = crossingIds.Count;
        for (int i = 0; i < crossingIds.Count; i++)
        {
            TGIS_Shape conduit = conduitLayer.GetShape(crossingIds[i]);
            conduit = conduit.MakeEditable();
            if (this.Enabled && layerName == this.TransectLayerName)
            {
                if (ShapeExtensions.HasCustomSection(conduit))
                {
                    result.Add(conduit.Uid);
                }
            }
            else
            {
                result.Add(conduit.Uid);
            }
        }
        return result;
    }
    /// <summary>
    /// Resolves the conduit named in the shape's Conduit field; a null shape or an empty field
    /// gives null.
    /// </summary>
    internal TGIS_Shape FindConduitForShape(TGIS_Shape shape)
    {
        if (shape == null)
        {
            return null;
        }
        string conduitName = AppHelpers.GetShapeFieldString(shape, "Conduit");
        if (string.IsNullOrEmpty(conduitName))
        {
            return null;
        }
        return this.formMain.gclass27_0.method_64(conduitName);
    }
    /// <summary>
    /// Outside the active transect layer, the named conduit is accepted as it is. On that layer it
    /// must also have a custom section and actually cross the shape; otherwise conduit is reset to
    /// null and the caller falls back to geometry.
    /// </summary>
    private bool TryGetAssignedConduit(TGIS_Shape shape, out TGIS_Shape conduit)
    {
        conduit = this.FindConduitForShape(shape);
        if (conduit == null)
        {
            return false;
        }
        if (!this.IsTransectLayer(shape.Layer))
        {
            return true;
        }
        if (ShapeExtensions.HasCustomSection(conduit))
        {
            TGIS_PointList crossings = shape.GetCrossings(conduit);
            if (crossings != null && crossings.Count > 0)
            {
                return true;
            }
        }
        conduit = null;
        return false;
    }
    /// <summary>
    /// Splits the conduit by the transect arc and takes the piece starting within 1e-07 of the
    /// conduit's first vertex, i.e. the upstream part. That piece's length, rounded to three
    /// decimals, is the distance; for example, a crossing 87.12345 along gives 87.123. A non-arc
    /// transect, no split, no upstream piece or a zero length returns false.
    /// </summary>
    public bool TryComputeTransectLength(TGIS_Shape transect, TGIS_Shape conduit, out double distance)
    {
        distance = 0.0;
        if (transect != null && conduit != null)
        {
            TGIS_Point conduitStart = conduit.GetPoint(0, 0);
            ArrayList pieces;
            TGIS_ShapeArc arc = transect as TGIS_ShapeArc;
            if (arc != null)
            {
                pieces = (ArrayList)AppHelpers.SharedTopology().SplitByArc(conduit, arc, true);
            }
            else
            {
                pieces = null;
            }
            if (pieces == null)
            {
                return false;
            }
            TGIS_Shape upstreamPiece = null;
            for (int i = 0; i < pieces.Count; i++)
            {
                TGIS_Shape piece = (TGIS_Shape)pieces[i];
                if (TGIS_Utils.GisPoint2Point(piece.GetPoint(0, 0), conduitStart) < 1e-07)
                {
                    upstreamPiece = piece;
                    break;
                }
            }
            pieces.Clear();
            if (upstreamPiece == null)
            {
                return false;
            }
            distance = Math.Round(upstreamPiece.Length(), 3);
            return distance > 0.0;
        }
        return false;
    }
    /// <summary>
    /// Shows the DEM value under the point, rounded to three decimals. It is silent when there is
    /// no grid DEM or no value at the point.
    /// </summary>
    public void ShowElevationAtPoint(TGIS_Point point)
    {
        TGIS_LayerPixel demLayer;
        if (!this.TryGetGridLayer(this.DemLayerName, out demLayer))
        {
            return;
        }
        double elevation;
        if (VectorLayerExtensions.TryGetPixelValue(demLayer, point, out elevation))
        {
            FormMessage.ShowText("Elevation = " + Math.Round(elevation, 3).ToString());
        }
    }
    /// <summary>
    /// Samples the shape against the DEM into a new section, whose Slope is set to the conduit
    /// distance. If UpdateTransectGeometry does not mark it submerged, the section is recorded
    /// invalid (Value3 with no stations, Value1 otherwise) and false is returned. With assignName,
    /// the section takes the manager's next free name, writes it to Name and is added to the
    /// manager. section is never null on return, even on failure.
    /// </summary>
    internal bool CreateTransect(string conduitName, double distance, TGIS_Shape shape, TGIS_LayerPixel demLayer, out ChannelSection section, bool assignName, TransectManager manager)
    {
        section = new ChannelSection(shape);
        try
        {
            if (shape.GetNumPoints() < 2)
            {
                this.MarkInvalidTransect(shape.Uid, TextAlign.Value1);
                return false;
            }
            section.ConduitName = conduitName;
            section.Slope = distance;
            section.Attach(shape, demLayer);
            this.UpdateTransectGeometry(section, shape, conduitName);
            if (!section.IsSubmerged)
            {
                if (section.Stations.Count == 0)
                {
                    this.MarkInvalidTransect(shape.Uid, TextAlign.Value3);
                }
                else
                {
                    this.MarkInvalidTransect(shape.Uid, TextAlign.Value1);
                }
                return false;
            }
            if (assignName)
            {
                section.SectionId = manager.NextAvailableName();
                shape = shape.MakeEditable();
                this.formMain.SetShapeAttribute(shape, "Name", section.SectionId, false, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Name"), false);
                manager.AddTransect(section);
            }
            return true;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
    /// <summary>
    /// Renames the first reach in conduitChains whose name equals name exactly; an unknown name is
    /// ignored.
    /// </summary>
    internal void SetConduitName(string name, string newName)
    {
        this.FindTransectByName(name)?.SetName(newName);
    }
    private Transect FindTransectByName(string name)
    {
        if (this.conduitChains != null)
        {
            for (int i = 0; i < this.conduitChains.Count; i++)
            {
                if (this.conduitChains[i].Reaches != null)
                {
                    for (int j = 0; j < this.conduitChains[i].Reaches.Count; j++)
                    {
                        Transect transect = this.conduitChains[i].Reaches[j];
                        if (transect.name == name)
                        {
                            return transect;
                        }
                    }
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Fills the start queue from project lists 4, 6 and 7. A node with no ObjType 8 link ending at
    /// it has all its links queued, whatever their type. PrepareProject is called on gclass34_0
    /// before the scan. Returns false when the project or gclass34_0 is missing, or after an
    /// exception is shown.
    /// </summary>
    private bool TryGetStartLinks(out Queue<PCSWMM.TLink> queue)
    {
        queue = new Queue<PCSWMM.TLink>();
        bool result;
        try
        {
            if (this.formMain.GetProject() != null && this.formMain.gclass34_0 != null)
            {
                this.formMain.gclass34_0.PrepareProject();
                for (int i = 4; i <= 7; i++)
                {
                    if (i != 5)
                    {
                        foreach (PCSWMM.TNode node in this.formMain.GetProject().Lists[i].Values)
                        {
                            bool hasInflow = false;
                            for (int j = 0; j < node.Links.Count; j++)
                            {
                                if (node.Links[j].ObjType == 8 && node.ID == node.Links[j].Node2)
                                {
                                    hasInflow = true;
                                    break;
                                }
                            }
                            if (!hasInflow)
                            {
                                for (int j = 0; j < node.Links.Count; j++)
                                {
                                    queue.Enqueue(node.Links[j]);
                                }
                            }
                        }
                    }
                }
                result = true;
            }
            else
            {
                result = false;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            result = false;
        }
        return result;
    }
    /// <summary>
    /// Redraws the outputs. The point chains and flood layer are rebuilt unless this is called from
    /// results while ModelBridge.bool_2 is off, and FloodLevelCalculator runs only when not called
    /// from results. FVA depths are updated unless this is called from results while
    /// DifferenceStyle is disabled. The view snapshot is restored in finally even when an update
    /// throws, and other errors are swallowed. The viewer repaints unless the form is busy.
    /// </summary>
    public void RefreshTransectLayers(bool fromResults)
    {
        if (!this.Enabled)
        {
            return;
        }
        // This reduces to: not called from results, or bool_2 is set.
        bool updateFlood = !fromResults || (fromResults && this.formMain.ModelBridge.bool_2);
        ViewStateSnapshot snapshot = new ViewStateSnapshot();
        try
        {
            snapshot.ActivateLayers(this.TransectLayerName, new string[]
            {
                AppConstants.ObjectTypeNames[1]
            });
            if (updateFlood)
            {
                List<PointChain> chains = this.BuildPointChains(fromResults);
                this.UpdateFloodLayer(chains);
                if (!fromResults)
                {
                    FloodLevelCalculator calculator = new FloodLevelCalculator(this);
                    calculator.Generate(chains);
                }
            }
            bool updateFva = !fromResults || (fromResults && this.formMain.ModelBridge.DifferenceStyle.IsEnabled);
            if (updateFva)
            {
                this.UpdateFvaDepths(fromResults);
            }
        }
        catch
        {
        }
        finally
        {
            snapshot.RestoreView();
        }
        if (!this.formMain.IsBusy)
        {
            this.formMain.RefreshViewer();
        }
    }
    /// <summary>
    /// When the flood layer already has one shape per chain, each shape's geometry is rewritten in
    /// place, pairing shapes and chains by position. Any other count deletes every shape and
    /// creates one per chain.
    /// </summary>
    private void UpdateFloodLayer(List<PointChain> chains)
    {
        try
        {
            TGIS_LayerVector floodLayer;
            if (!this.TryGetVectorLayer(this.FloodLayerName, out floodLayer))
            {
                return;
            }
            List<long> ids = AppHelpers.GetAllShapeIds(floodLayer);
            if (ids.Count == chains.Count)
            {
                for (int i = 0; i < ids.Count; i++)
                {
                    var shape = floodLayer.GetShape(ids[i]);
                    shape = shape.MakeEditable();
                    chains[i].WritePointsTo(shape);
                }
            }
            else
            {
                this.DeleteAllShapes(floodLayer);
                foreach (PointChain chain in chains)
                {
                    chain.CreateShape(floodLayer);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    private List<PointChain> BuildPointChains(bool fromResults)
    {
        List<PointChain> chains = new List<PointChain>();
        for (int i = 0; i < this.conduitChains.Count; i++)
        {
            var chain = this.conduitChains[i].BuildHglProfile(fromResults);
            if (chain != null)
            {
                chains.Add(chain);
            }
        }
        return chains;
    }
    private void DeleteAllShapes(TGIS_LayerVector layer)
    {
        foreach (long uid in AppHelpers.GetAllShapeIds(layer))
        {
            layer.Delete(uid);
        }
    }
    /// <summary>
    /// Writes a depth at each FVA sample: the head is interpolated linearly between the conduit's
    /// upstream and downstream values, and the sample's elevation is subtracted. Results use node
    /// heads from elevationByName and the TSDepth entry. Otherwise TryGetMaxHgl supplies the heads,
    /// the MaxDepth entry is used, and conduits without heads are skipped. Finally DifferenceStyle
    /// is pointed at the field just written and the layer is restyled.
    /// </summary>
    private void UpdateFvaDepths(bool fromResults)
    {
        int index;
        string timeField = HydraulicFields.GetDefinitions()[3].ShortName;
        try
        {
            if (!this.Enabled)
            {
                return;
            }
            TGIS_LayerVector fvaLayer;
            if (!this.TryGetVectorLayer(this.FvaLayerName, out fvaLayer))
            {
                return;
            }
            if (fromResults)
            {
                index = 4;
            }
            else
            {
                index = 5;
            }
            string depthField = TransectManager2.DemFields()[index].ShortName;
            var fields = LayerFieldConfig.GetFieldsByNames(fvaLayer, new[] { depthField, "TimeMax" });
            foreach (Transect transect in this.conduitsWithSamples.Values)
            {
                if (transect.sections.Count != 0)
                {
                    double upstreamHead;
                    double downstreamHead;
                    if (fromResults)
                    {
                        // A missing node name leaves its head at 0.
                        this.elevationByName.TryGetValue(transect.upstreamShapeName, out upstreamHead);
                        this.elevationByName.TryGetValue(transect.downstreamShapeName, out downstreamHead);
                    }
                    else if (!transect.TryGetMaxHgl(out upstreamHead, out downstreamHead))
                    {
                        continue;
                    }
                    for (int i = 0; i < transect.sections.Count; i++)
                    {
                        var shape = fvaLayer.GetShape(transect.sections[i].Uid);
                        if (shape != null)
                        {
                            shape = shape.MakeEditable();
                            // Example: heads 10 and 8, a sample 25 along a conduit 100 long,
                            // elevation 7, gives 10 − 2·25/100 − 7 = 2.5.
                            double depth = upstreamHead - downstreamHead;
                            depth = Math.Round(upstreamHead - depth * transect.sections[i].Distance3 / transect.offset - transect.sections[i].Offset, 3);
                            this.formMain.SetShapeAttribute(shape, depthField, depth, false, null, false);
                            if (!fromResults)
                            {
                                string timeValue;
                                // Samples before the conduit's midpoint take TimeMax from the
                                // upstream node; the rest take it from the downstream node.
                                if (transect.sections[i].Distance3 / transect.offset < 0.5)
                                {
                                    timeValue = AppHelpers.GetShapeFieldString(this.formMain.gclass27_0.method_61(transect.upstreamShapeName), timeField);
                                }
                                else
                                {
                                    timeValue = AppHelpers.GetShapeFieldString(this.formMain.gclass27_0.method_61(transect.downstreamShapeName), timeField);
                                }
                                this.formMain.SetShapeAttribute(shape, "TimeMax", timeValue, false, null, false);
                            }
                            ShapeExtensions.ApplyExpressionFields(shape, fields);
                        }
                    }
                }
            }
            if (fromResults)
            {
                index = 4;
            }
            else
            {
                index = 5;
            }
            // The index is chosen as above, so the style expression and label follow the field
            // just written.
            this.formMain.ModelBridge.DifferenceStyle.Expression = TransectManager2.DemFields()[index].ShortName;
            this.formMain.ModelBridge.DifferenceStyle.LowLabel = TransectManager2.DemFields()[index].ShortName;
            this.ApplyLayerParams(fvaLayer);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Replaces the layer's styling with three classes: below Note, from Note to Threshold
    /// inclusive, and above Threshold. With Expression D, Note 0 and Threshold 1, the queries read
    /// D &lt; 0, D &gt;= 0 AND D &lt;= 1, and D &gt; 1. Colors are set only for polygon and point
    /// layers.
    /// </summary>
    private void ApplyStyle(TGIS_LayerVector layer, LayerStyle style)
    {
        layer.ParamsList.Clear();
        layer.Params.Query = "";
        layer.Params.Legend = "";
        layer.ParamsList.Add();
        layer.ParamsList.Add();
        TGIS_ParamsSectionVector section = (TGIS_ParamsSectionVector)layer.ParamsList.get_Items(0);
        section.Legend = string.Format("{0} < {1}", style.LowLabel, style.Note);
        section.Query = string.Format("{0} < {1}", style.Expression, style.Note);
        if (layer.DefaultShapeType == TGIS_ShapeType.Polygon)
        {
            section.Area.Color = ConversionExtensions.ToTatukColor(style.StartColor);
            section.Area.ShowLegend = true;
        }
        else if (layer.DefaultShapeType == TGIS_ShapeType.Point)
        {
            section.Marker.Color = ConversionExtensions.ToTatukColor(style.StartColor);
            section.Marker.ShowLegend = true;
        }
        section = (TGIS_ParamsSectionVector)layer.ParamsList.get_Items(1);
        section.Legend = string.Format("{0} >= {2} AND {0} <= {1}", style.LowLabel, style.Threshold, style.Note);
        section.Query = string.Format("{0} >= {2} AND {0} <= {1}", style.Expression, style.Threshold, style.Note);
        if (layer.DefaultShapeType == TGIS_ShapeType.Polygon)
        {
            section.Area.Color = ConversionExtensions.ToTatukColor(style.MidColor);
            section.Area.ShowLegend = true;
        }
        else if (layer.DefaultShapeType == TGIS_ShapeType.Point)
        {
            section.Marker.Color = ConversionExtensions.ToTatukColor(style.MidColor);
            section.Marker.ShowLegend = true;
        }
        section = (TGIS_ParamsSectionVector)layer.ParamsList.get_Items(2);
        section.Legend = string.Format("{0} > {1}", style.LowLabel, style.Threshold);
        section.Query = string.Format("{0} > {1}", style.Expression, style.Threshold);
        if (layer.DefaultShapeType == TGIS_ShapeType.Polygon)
        {
            section.Area.Color = ConversionExtensions.ToTatukColor(style.EndColor);
            section.Area.ShowLegend = true;
            return;
        }
        if (layer.DefaultShapeType == TGIS_ShapeType.Point)
        {
            section.Marker.Color = ConversionExtensions.ToTatukColor(style.EndColor);
            section.Marker.ShowLegend = true;
        }
    }
    /// <summary>
    /// Deletes each shape in the layer whose interior meets the given shape's interior (DE-9IM
    /// pattern T********), and removes each one from the manager by name. Matches are collected
    /// first and deleted after the search, so the FindFirst/FindNext walk is not changed while it
    /// runs. Errors go to the console.
    /// </summary>
    internal void RemoveOverlappingTransects(TGIS_Shape shape, TGIS_LayerVector layer, TransectManager manager)
    {
        var overlapping = new Dictionary<long, string>();
        try
        {
            if (shape != null && layer != null)
            {
                for (var found = layer.FindFirst(shape.Extent, "", shape, "T********", true); found != null; found = layer.FindNext())
                {
                    if (!overlapping.ContainsKey(found.Uid))
                    {
                        found = found.MakeEditable();
                        string value = ShapeExtensions.GetName(found);
                        overlapping.Add(found.Uid, value);
                    }
                }
                foreach (KeyValuePair<long, string> entry in overlapping)
                {
                    manager.RemoveTransect(entry.Value);
                    layer.Delete(entry.Key);
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }
    /// <summary>
    /// Creates a two-point arc around center from two method_232 calls that differ only in their
    /// fourth argument. uid stays -1 unless the shape is created.
    /// </summary>
    internal bool CreateTransectAtPoint(TGIS_Point center, double angle, TGIS_LayerVector layer, StringBuilder log, double length, out long uid)
    {
        uid = -1L;
        try
        {
            TGIS_Point startPoint = formMain.MapPanel.method_232(center, angle, length, true, true);
            TGIS_Point endPoint = formMain.MapPanel.method_232(center, angle, length, false, true);
            TGIS_Shape shape = layer.CreateShape(TGIS_ShapeType.Arc);
            shape.Reset();
            shape.Lock(TGIS_Lock.Projection);
            shape.AddPart();
            shape.AddPoint(startPoint);
            shape.AddPoint(endPoint);
            shape.Unlock();
            uid = shape.Uid;
            return true;
        }
        catch (Exception ex)
        {
            log.AppendLine(AppHelpers.GetExceptionDetails(ex));
        }
        return false;
    }
    /// <summary>
    /// Keeps a conduit's profile list sorted ascending by Slope, the distance along the conduit. A
    /// profile with the same uid is simply replaced. Otherwise the entry at oldDistance is replaced
    /// if the distance is unchanged; if it changed, that entry is removed and the section is
    /// inserted in order. Example: 10, 40, 70 with a section moved from 40 to 55 becomes 10, 70 and
    /// then 10, 55, 70.
    /// </summary>
    private void ReplaceSection(ChannelSection section, string conduitName, double oldDistance)
    {
        Transect transect;
        this.transectsByConduit.TryGetValue(conduitName, out transect);
        if (transect == null)
        {
            return;
        }
        double upstreamHead;
        double downstreamHead;
        // The section's depth is written before it is placed, using the reach's max head values
        // when they are available.
        if (transect.TryGetMaxHgl(out upstreamHead, out downstreamHead))
        {
            section.WriteDepthField(transect, upstreamHead, downstreamHead, null, null, null);
        }
        int i = 0;
        while (i < transect.profiles.Count)
        {
            if (transect.profiles[i].Uid == section.Uid)
            {
                transect.profiles[i] = section;
                return;
            }
            i++;
        }
        i = 0;
        while (i < transect.profiles.Count)
        {
            if (transect.profiles[i].Slope == oldDistance)
            {
                if (oldDistance == section.Slope)
                {
                    transect.profiles[i] = section;
                    return;
                }
                transect.profiles.RemoveAt(i);
                break;
            }
            i++;
        }
        if (transect.profiles.Count == 0)
        {
            transect.profiles.Add(section);
            return;
        }
        if (section.Slope <= transect.profiles[0].Slope)
        {
            transect.profiles.Insert(0, section);
            return;
        }
        if (section.Slope >= transect.profiles[transect.profiles.Count - 1].Slope)
        {
            transect.profiles.Add(section);
            return;
        }
        i = 1;
        while (i < transect.profiles.Count)
        {
            if (transect.profiles[i - 1].Slope < section.Slope && section.Slope <= transect.profiles[i].Slope)
            {
                transect.profiles.Insert(i, section);
                return;
            }
            i++;
        }
    }
    /// <summary>
    /// The same ordered insert without removing anything. A distance equal to an existing one goes
    /// before it, and a distance equal to the first puts the section at the front.
    /// </summary>
    private void InsertSection(ChannelSection section, string conduitName)
    {
        Transect transect;
        this.transectsByConduit.TryGetValue(conduitName, out transect);
        if (transect == null)
        {
            return;
        }
        double upstreamHead;
        double downstreamHead;
        if (transect.TryGetMaxHgl(out upstreamHead, out downstreamHead))
        {
            section.WriteDepthField(transect, upstreamHead, downstreamHead, null, null, null);
        }
        if (transect.profiles.Count == 0)
        {
            transect.profiles.Add(section);
            return;
        }
        if (section.Slope <= transect.profiles[0].Slope)
        {
            transect.profiles.Insert(0, section);
            return;
        }
        if (section.Slope >= transect.profiles[transect.profiles.Count - 1].Slope)
        {
            transect.profiles.Add(section);
            return;
        }
        for (int i = 1; i < transect.profiles.Count; i++)
        {
            if (transect.profiles[i - 1].Slope < section.Slope && section.Slope <= transect.profiles[i].Slope)
            {
                transect.profiles.Insert(i, section);
                return;
            }
        }
    }
    /// <summary>
    /// Removes only the first profile whose distance equals the value exactly. Nothing happens for
    /// an unknown conduit or distance.
    /// </summary>
    private void RemoveSection(string conduitName, double distance)
    {
        Transect transect;
        this.transectsByConduit.TryGetValue(conduitName, out transect);
        if (transect == null)
        {
            return;
        }
        int i = 0;
        while (i < transect.profiles.Count)
        {
            if (transect.profiles[i].Slope == distance)
            {
                transect.profiles.RemoveAt(i);
                break;
            }
            i++;
        }
    }
    /// <summary>
    /// Reloads section geometry from the transect layer, then rebuilds the FVA sample index.
    /// </summary>
    internal void RefreshTransectSpans()
    {
        this.ReloadTransectShapes();
        this.IndexConduitSamples();
    }
    /// <summary>
    /// Matches each transect shape to its profile by Conduit and exact Distance, and reloads that
    /// profile's arc from the shape. Unmatched shapes are ignored.
    /// </summary>
    private void ReloadTransectShapes()
    {
        try
        {
            TGIS_LayerVector transectLayer;
            if (!this.TryGetVectorLayer(this.TransectLayerName, out transectLayer))
            {
                return;
            }
            for (var shape = transectLayer.FindFirst(TGIS_Utils.GisWholeWorld()); shape != null; shape = transectLayer.FindNext())
            {
                shape = shape.MakeEditable();
                string conduitName = AppHelpers.GetShapeFieldString(shape, "Conduit");
                double distance = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Distance"));
                this.transectsByConduit.TryGetValue(conduitName, out Transect transect);
                if (transect != null)
                {
                    int i = 0;
                    while (i < transect.profiles.Count)
                    {
                        if (transect.profiles[i].Slope == distance)
                        {
                            transect.profiles[i].LoadArc(shape);
                            break;
                        }
                        i++;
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
    /// Registers each field in the config with its caption, its description plus the unit suffix
    /// for the project's unit system, and its group. Read-only styles are flagged as results. For
    /// transect fields, the combo at index 1 gets FieldCatalog.PollutantUnitValues as choices,
    /// entry type 1 and default YES.
    /// </summary>
    internal void DefineTransectFields(LayerFieldConfig config, bool forDem)
    {
        TField property;
        string units;
        int i;
        string group = AppConstants.DeepIndentText;
        FieldCatalog.FieldDefinition[] definitions;
        if (forDem)
        {
            definitions = TransectManager2.DemFields();
        }
        else
        {
            definitions = TransectManager2.TransectFields();
        }
        int unitSystem = (int)this.formMain.GetProject().UnitSystem;
        for (i = 0; i < definitions.Length; i++)
        {
            var definition = definitions[i];
            units = definition.GetUnitSuffixAt(unitSystem);
            property = config.AddOrUpdateField(definition.ShortName, definition.CaptionText, definition.DescriptionText + units, units, group);
            if (definition.IsReadOnlyStyle())
            {
                property.IsResults = true;
            }
            if (definition.Style == FieldCatalog.TEditStyle.esComboEdit || definition.Style == FieldCatalog.TEditStyle.esComboList)
            {
                if (!forDem)
                {
                    if (i == 1)
                    {
                        property.Lookups.AddRange(FieldCatalog.PollutantUnitValues);
                        property.DataEntryType = 1;
                        property.Default = "YES";
                    }
                }
            }
        }
    }
    /// <summary>
    /// Builds property-grid rows for the shape from the same definitions. For transect fields, row
    /// 1 becomes a combo editor over the same choice list.
    /// </summary>
    internal void DefineShapeProperties(TGIS_Shape shape, CustomProperty properties, bool forDem)
    {
        string group = AppConstants.DeepIndentText;
        FieldCatalog.FieldDefinition[] definitions;
        if (forDem)
        {
            definitions = TransectManager2.DemFields();
        }
        else
        {
            definitions = TransectManager2.TransectFields();
        }
        ShapeExtensions.BuildCustomProperties(shape, properties, definitions, group, true);
        if (!forDem)
        {
            foreach (CustomPropertyItem item in properties.Properties)
            {
                if (item.GetRowIndex() == 1)
                {
                    item.choiceList = FieldCatalog.PollutantUnitValues;
                    item.propertyType = typeof(ComboEditEditor);
                }
            }
        }
    }
    /// <summary>
    /// Acts only when the named layer is last in Items. It is then placed right after the transect
    /// layer, else after the flood layer, else after the layer named ObjectTypeNames[0], with the
    /// layers in between shifted up one. Example: A, T, B, C, X with target T becomes A, T, X, B,
    /// C. If the target is already just below it, nothing moves. The gallery and viewer refresh
    /// either way.
    /// </summary>
    public void MoveLayerBeforeTarget(string layerName)
    {
        try
        {
            if (this.formMain.tgis_ViewerWnd_0.Items.Count < 2)
            {
                return;
            }
            TGIS_Layer topLayer = (TGIS_Layer)this.formMain.tgis_ViewerWnd_0.Items.get_Items(this.formMain.tgis_ViewerWnd_0.Items.Count - 1);
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(topLayer.Name, layerName))
            {
                return;
            }
            string targetName;
            if (this.formMain.tgis_ViewerWnd_0.Get(this.TransectLayerName) != null)
            {
                targetName = this.TransectLayerName;
            }
            else if (this.formMain.tgis_ViewerWnd_0.Get(this.FloodLayerName) != null)
            {
                targetName = this.FloodLayerName;
            }
            else
            {
                targetName = AppConstants.ObjectTypeNames[0];
            }
            int insertIndex = -1;
            for (int i = 0; i < this.formMain.tgis_ViewerWnd_0.Items.Count; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(((TGIS_Layer)this.formMain.tgis_ViewerWnd_0.Items.get_Items(i)).Name, targetName))
                {
                    insertIndex = i + 1;
                    break;
                }
            }
            // Items are shifted one place up, from the second-last slot down to insertIndex,
            // overwriting the last slot; the moved layer is then written at insertIndex.
            int lastIndex = this.formMain.tgis_ViewerWnd_0.Items.Count - 2;
            if (lastIndex > insertIndex)
            {
                for (int i = lastIndex; i >= insertIndex; i--)
                {
                    this.formMain.tgis_ViewerWnd_0.Items.set_Items(i + 1, this.formMain.tgis_ViewerWnd_0.Items.get_Items(i));
                }
                this.formMain.tgis_ViewerWnd_0.Items.set_Items(insertIndex, topLayer);
            }
            this.formMain.layerCtrl.gclass283_0.RefreshGallery();
            this.formMain.RefreshViewer();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// The same move, with the flood layer or the layer named ObjectTypeNames[0] as the target.
    /// </summary>
    public void MoveLayerBeforeFva(string layerName)
    {
        try
        {
            if (this.formMain.tgis_ViewerWnd_0.Items.Count < 2)
            {
                return;
            }
            TGIS_Layer topLayer = (TGIS_Layer)this.formMain.tgis_ViewerWnd_0.Items.get_Items(this.formMain.tgis_ViewerWnd_0.Items.Count - 1);
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(topLayer.Name, layerName))
            {
                return;
            }
            string targetName;
            if (this.formMain.tgis_ViewerWnd_0.Get(this.FloodLayerName) != null)
            {
                targetName = this.FloodLayerName;
            }
            else
            {
                targetName = AppConstants.ObjectTypeNames[0];
            }
            int insertIndex = -1;
            for (int i = 0; i < this.formMain.tgis_ViewerWnd_0.Items.Count; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(((TGIS_Layer)this.formMain.tgis_ViewerWnd_0.Items.get_Items(i)).Name, targetName))
                {
                    insertIndex = i + 1;
                    break;
                }
            }
            int lastIndex = this.formMain.tgis_ViewerWnd_0.Items.Count - 2;
            if (lastIndex > insertIndex)
            {
                for (int i = lastIndex; i >= insertIndex; i--)
                {
                    this.formMain.tgis_ViewerWnd_0.Items.set_Items(i + 1, this.formMain.tgis_ViewerWnd_0.Items.get_Items(i));
                }
                this.formMain.tgis_ViewerWnd_0.Items.set_Items(insertIndex, topLayer);
            }
            this.formMain.layerCtrl.gclass283_0.RefreshGallery();
            this.formMain.RefreshViewer();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Plain area style: RGB (0,128,255) fill with no outline.
    /// </summary>
    internal void SetDefaultAreaStyle(TGIS_LayerVector layer)
    {
        layer.Params.Area.Color = TGIS_Color.FromRGB(0, 128, 255);
        layer.Params.Area.OutlineWidth = 0;
    }
    /// <summary>
    /// The same move, always placing the layer right after the one named ObjectTypeNames[0].
    /// </summary>
    public void MoveLayerToTop(string layerName)
    {
        try
        {
            if (this.formMain.tgis_ViewerWnd_0.Items.Count < 2)
            {
                return;
            }
            TGIS_Layer topLayer = (TGIS_Layer)this.formMain.tgis_ViewerWnd_0.Items.get_Items(this.formMain.tgis_ViewerWnd_0.Items.Count - 1);
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(topLayer.Name, layerName))
            {
                return;
            }
            string targetName = AppConstants.ObjectTypeNames[0];
            int insertIndex = -1;
            for (int i = 0; i < this.formMain.tgis_ViewerWnd_0.Items.Count; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(((TGIS_Layer)this.formMain.tgis_ViewerWnd_0.Items.get_Items(i)).Name, targetName))
                {
                    insertIndex = i + 1;
                    break;
                }
            }
            int lastIndex = this.formMain.tgis_ViewerWnd_0.Items.Count - 2;
            if (lastIndex > insertIndex)
            {
                for (int i = lastIndex; i >= insertIndex; i--)
                {
                    this.formMain.tgis_ViewerWnd_0.Items.set_Items(i + 1, this.formMain.tgis_ViewerWnd_0.Items.get_Items(i));
                }
                this.formMain.tgis_ViewerWnd_0.Items.set_Items(insertIndex, topLayer);
            }
            this.formMain.layerCtrl.gclass283_0.RefreshGallery();
            this.formMain.RefreshViewer();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// On the active transect layer, the section is first looked up in its conduit's list by
    /// Conduit and exact Distance. Any other layer, or no match, goes through FindOrCreateSection.
    /// </summary>
    internal ChannelSection GetTransectForShape(TGIS_Shape shape)
    {
        if (shape == null)
        {
            return null;
        }
        if (this.IsTransectLayer(shape.Layer))
        {
            string conduitName = AppHelpers.GetShapeFieldString(shape, "Conduit");
            double distance = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Distance"));
            this.transectsByConduit.TryGetValue(conduitName, out Transect transect);
            if (transect != null)
            {
                int i = 0;
                while (i < transect.profiles.Count)
                {
                    if (transect.profiles[i].Slope == distance)
                    {
                        return transect.profiles[i];
                    }
                    i++;
                }
            }
        }
        return this.FindOrCreateSection(shape);
    }
    /// <summary>
    /// Looks up the section by shape name in the manager for the shape's layer, creating the
    /// manager and, for a named shape, the section. A section without stations is sampled from the
    /// active pixel layer when there is one. Errors go to the console, and whatever was found so
    /// far is returned.
    /// </summary>
    private ChannelSection FindOrCreateSection(TGIS_Shape shape)
    {
        ChannelSection result = null;
        try
        {
            TransectManager manager = this.FindTransectManager(shape.Layer.Path, shape.Layer.Name, true);
            if (manager != null)
            {
                string name = shape != null ? ShapeExtensions.GetName(shape) : null;
                manager.TryGetTransect(name, out result);
                if (result == null && !string.IsNullOrEmpty(name))
                {
                    result = manager.CreateTransect(shape);
                }
                if (result != null && result.Stations.Count == 0)
                {
                    TGIS_LayerPixel demLayer = this.formMain.GetActivePixelLayer();
                    if (demLayer != null)
                    {
                        result.UpdateLayer(demLayer);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        return result;
    }
    /// <summary>
    /// Wraps the found or created section in a TTransect; returns null when there is none.
    /// </summary>
    internal TTransect CreateTransectObject(TGIS_Shape shape)
    {
        TTransect transect = null;
        ChannelSection section = this.FindOrCreateSection(shape);
        if (section != null)
        {
            transect = new TTransect(section);
        }
        return transect;
    }
    /// <summary>
    /// Swaps the first two vertices of the shape, keeping only those two, and reverses the
    /// section's samples so stations still start at 0. Example: stations 0, 3, 10 become 0, 7, 10,
    /// with elevations in reverse order. It needs a current manager and a named shape that has a
    /// section. Geometry is recomputed at the end.
    /// </summary>
    public void ReverseTransectShape(TGIS_Shape shape)
    {
        TransectManager manager = this.GetCurrentTransectState();
        if (manager == null)
        {
            return;
        }
        if (shape == null)
        {
            return;
        }
        string name = ShapeExtensions.GetName(shape);
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        manager.TryGetTransect(name, out ChannelSection section);
        if (section == null)
        {
            return;
        }
        TGIS_Point firstPoint = shape.GetPoint(0, 0);
        TGIS_Point secondPoint = shape.GetPoint(0, 1);
        shape.Reset();
        shape.Lock(TGIS_Lock.Projection);
        shape.AddPart();
        shape.AddPoint(secondPoint);
        shape.AddPoint(firstPoint);
        shape.Unlock();
        // Stations are rebuilt only when there are at least two samples.
        if (section.Stations.Count > 1)
        {
            double previous = -1.0;
            double station = 0.0;
            List<double> stations = new List<double>();
            List<double> elevations = new List<double>();
            for (int i = section.Stations.Count - 1; i >= 0; i--)
            {
                // Walking backwards, each new station adds the gap between the previously visited
                // original station and the current one.
                if (previous < 0.0)
                {
                    station = 0.0;
                }
                else
                {
                    station = station + previous - section.Stations[i];
                }
                stations.Add(station);
                previous = section.Stations[i];
                elevations.Add(section.Elevations[i]);
            }
            section.Stations.Clear();
            section.Stations = stations;
            section.Elevations.Clear();
            section.Elevations = elevations;
        }
        name = AppHelpers.GetShapeFieldString(shape, "Conduit");
        this.UpdateTransectGeometry(section, shape, name);
    }
    /// <summary>
    /// Reloads bounds from the shape, finds the lowest sample, and locates the conduit crossing.
    /// IsSubmerged is true only when the lowest point was found and the crossing's station could be
    /// located; a missing conduit makes it false.
    /// </summary>
    internal void UpdateTransectGeometry(ChannelSection section, TGIS_Shape shape, string conduitName)
    {
        if (section != null && shape != null)
        {
            bool located = false;
            shape = shape.MakeEditable();
            section.LoadShapeBounds(shape);
            bool foundLowest = section.FindLowestPoint();
            var conduit = this.formMain.gclass27_0.method_64(conduitName);
            if (conduit != null)
            {
                conduit = conduit.MakeEditable();
            }
            TGIS_Point crossing;
            if (TryGetMidpointCrossing(shape, conduit, out crossing))
            {
                section.crossingPoint = crossing;
                if (section.TryLocateStation(section.GetDistanceToPoint(shape.AsArc())))
                {
                    located = true;
                }
            }
            section.IsSubmerged = (foundLowest & located);
            return;
        }
    }
    /// <summary>
    /// A single crossing is returned directly. With several, the loop keeps a best candidate.
    /// crossing stays (0,0) when false is returned.
    /// </summary>
    internal static bool TryGetMidpointCrossing(TGIS_Shape shape, TGIS_Shape other, out TGIS_Point crossing)
    {
        crossing = new TGIS_Point(0.0, 0.0);
        if (shape != null && other != null)
        {
            TGIS_PointList crossings = shape.GetCrossings(other);
            if (crossings != null && crossings.Count > 0)
            {
                if (crossings.Count == 1)
                {
                    crossing = crossings.get_Items(0);
                    return true;
                }
                TGIS_Point best = new TGIS_Point(0.0, 0.0);
                TGIS_Point startPoint = shape.GetPoint(0, 0);
                double length = shape.Length();
                for (int i = 0; i < crossings.Count; i++)
                {
                    double offset = TGIS_Utils.GisPoint2Point(startPoint, crossings.get_Items(i));
                    offset = Math.Abs(offset - length / 2.0);
                    if (offset < length)
                    {
                        best = crossings.get_Items(i);
                        length = offset;
                    }
                }
                crossing = best;
                return true;
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Reworks a run of transect shapes along one conduit so they stop crossing and spread out.
    /// first and last are the run's lowest and highest uids, or the transects just outside the run
    /// when distances holds both neighbours. If the two do not form a consistent pair (EndsCross),
    /// the method tries, in turn, reshaping last, joining both at their shared crossing, and
    /// spreading the run between them. Otherwise the run is laid out again by interpolating between
    /// neighbours, or evenly around the conduit.
    /// </summary>
    internal void SpaceTransectNodes(TGIS_LayerVector layer, Dictionary<long, TransectManager2.TransectNode> nodes, bool reversed, Dictionary<long, double> distances, double width, TGIS_Shape conduit, double spacing, TGIS_ShapePolygon buffer, Dictionary<long, TransectManager2.TransectNode> allNodes, bool ignoreBuffer)
    {
        double halfWidth = width / 2.0;
        SortedList<long, TransectManager2.TransectNode> sorted = new SortedList<long, TransectManager2.TransectNode>();
        TransectManager2.TransectNode node;
        TGIS_Shape shape;
        long key;
        double px;
        double py;
        foreach (KeyValuePair<long, TransectManager2.TransectNode> entry in nodes)
        {
            try
            {
                sorted.Add(entry.Key, entry.Value);
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
        }
        // The caller's nodes dictionary is emptied here; the method works from sorted from now on.
        nodes.Clear();
        bool originalReversed = reversed;
        if (sorted != null && sorted.Count >= 1)
        {
            // Each node takes the MidPoint stored for its uid in allNodes.
            if (allNodes != null)
            {
                foreach (TransectManager2.TransectNode current in sorted.Values)
                {
                    if (allNodes.ContainsKey(current.ShapeUid))
                    {
                        allNodes.TryGetValue(current.ShapeUid, out node);
                        current.MidPoint = node.MidPoint;
                    }
                }
            }
            TransectManager2.TransectNode last = null;
            TransectManager2.TransectNode first = null;
            // first and last become the nodes with the smallest and largest uid, the two ends of
            // the run.
            foreach (TransectManager2.TransectNode current in sorted.Values)
            {
                if (first == null)
                {
                    first = (last = current);
                }
                else
                {
                    if (current.ShapeUid < first.ShapeUid)
                    {
                        first = current;
                    }
                    if (current.ShapeUid > last.ShapeUid)
                    {
                        last = current;
                    }
                }
            }
            // When both uid neighbours, first − 1 and last + 1, have distances, the run is bounded
            // by those outside transects instead. Any failure while building them leaves
            // hasNeighbours false.
            bool hasNeighbours = false;
            key = first.ShapeUid - 1L;
            if (distances.ContainsKey(key))
            {
                key = last.ShapeUid + 1L;
                if (distances.ContainsKey(key))
                {
                    try
                    {
                        // Neighbours come from allNodes when present, so they share geometry with
                        // other runs; otherwise new nodes are built from the layer shapes.
                        if (allNodes.ContainsKey(first.ShapeUid - 1L))
                        {
                            allNodes.TryGetValue(first.ShapeUid - 1L, out first);
                        }
                        else
                        {
                            shape = layer.GetShape(first.ShapeUid - 1L);
                            first = new TransectManager2.TransectNode(shape.Uid);
                            first.StartPoint = shape.GetPoint(0, 0);
                            first.SetEndPoint(shape.GetPoint(0, 1));
                        }
                        if (allNodes.ContainsKey(key))
                        {
                            allNodes.TryGetValue(key, out last);
                        }
                        else
                        {
                            shape = layer.GetShape(key);
                            last = new TransectManager2.TransectNode(shape.Uid);
                            last.StartPoint = shape.GetPoint(0, 0);
                            last.SetEndPoint(shape.GetPoint(0, 1));
                        }
                        hasNeighbours = true;
                    }
                    catch
                    {
                    }
                }
            }
            // With more than eight nodes, first may move forward past nodes that cross the longest
            // transect.
            this.SkipLeadingNodes(sorted, ref first, 8, conduit, allNodes);
            // first and last are reloaded from the layer, so their points reflect the current
            // shapes.
            var firstShape = layer.GetShape(first.ShapeUid);
            first.StartPoint = firstShape.GetPoint(0, 0);
            first.SetEndPoint(firstShape.GetPoint(0, 1));
            var lastShape = layer.GetShape(last.ShapeUid);
            last.StartPoint = lastShape.GetPoint(0, 0);
            last.SetEndPoint(lastShape.GetPoint(0, 1));
            TGIS_PointList crossings = lastShape.GetCrossings(firstShape);
            // Tried when first and last cross, or when their ends are not in a consistent order.
            // The loop walks down from last toward first until a node can no longer extend; the
            // first node that pairs consistently with first becomes the candidate for a trial
            // line.
            if ((crossings != null && crossings.Count > 0) || !this.EndsCross(first, last))
            {
                TransectManager2.TransectNode candidate = null;
                key = last.ShapeUid - 1L;
                while (key > first.ShapeUid)
                {
                    if (allNodes.ContainsKey(key))
                    {
                        allNodes.TryGetValue(key, out node);
                        if (!node.CanExtendTo(conduit, first))
                        {
                            break;
                        }
                        if (this.EndsCross(first, node))
                        {
                            candidate = node;
                            break;
                        }
                    }
                    key -= 1L;
                }
                if (candidate != null)
                {
                    // The first trial keeps last's start and borrows the candidate's end. The
                    // second, tried only when the first does not qualify, borrows the candidate's
                    // start and keeps last's end.
                    TransectManager2.TransectNode trial = new TransectManager2.TransectNode(last.ShapeUid);
                    trial.StartPoint = last.StartPoint;
                    trial.SetEndPoint(candidate.GetEndPoint());
                    if (this.EndsCross(first, trial) && trial.CrossesShape(conduit))
                    {
                        double firstAlong = first.GetDistanceAlongShape(conduit);
                        double lastAlong = last.GetDistanceAlongShape(conduit);
                        double trialAlong = trial.GetDistanceAlongShape(conduit);
                        // firstAlong becomes the halfway distance along the conduit between first
                        // and last; for example, first at 20 and last at 80 give 50. The trial
                        // replaces last only when it lands past that point.
                        firstAlong += (lastAlong - firstAlong) / 2.0;
                        if (trialAlong > firstAlong)
                        {
                            last.StartPoint = trial.StartPoint;
                            last.SetEndPoint(trial.GetEndPoint());
                            last.ApplyToLayer(layer);
                        }
                    }
                    else
                    {
                        trial.StartPoint = candidate.StartPoint;
                        trial.SetEndPoint(last.GetEndPoint());
                        if (this.EndsCross(first, trial) && trial.CrossesShape(conduit))
                        {
                            double firstAlong = first.GetDistanceAlongShape(conduit);
                            double lastAlong = last.GetDistanceAlongShape(conduit);
                            double trialAlong = trial.GetDistanceAlongShape(conduit);
                            firstAlong += (lastAlong - firstAlong) / 2.0;
                            if (trialAlong > firstAlong)
                            {
                                last.StartPoint = trial.StartPoint;
                                last.SetEndPoint(trial.GetEndPoint());
                                last.ApplyToLayer(layer);
                            }
                        }
                    }
                }
            }
            // If first and last still pair inconsistently, the method looks for a single crossing
            // where both lines can end, or both can start. Each line's MidPoint must lie between
            // the crossing and that line's own start or end.
            if (!this.EndsCross(first, last))
            {
                bool spread = true;
                if (crossings != null && crossings.Count == 1)
                {
                    TGIS_Point crossing = crossings.get_Items(0);
                    // A crossing inside the buffer is rejected unless ignoreBuffer is set.
                    if (ignoreBuffer || !TGIS_Utils.GisIsPointInsidePolygon(crossing, buffer))
                    {
                        if (first.ContainsPointInBox(first.StartPoint, crossing))
                        {
                            if (last.ContainsPointInBox(last.StartPoint, crossing))
                            {
                                last.SetEndPoint(crossing);
                                last.ApplyToLayer(layer);
                                first.SetEndPoint(crossing);
                                first.ApplyToLayer(layer);
                                reversed = false;
                                spread = false;
                            }
                        }
                        else if (first.ContainsPointInBox(crossing, first.GetEndPoint()) && last.ContainsPointInBox(crossing, last.GetEndPoint()))
                        {
                            last.StartPoint = crossing;
                            last.ApplyToLayer(layer);
                            first.StartPoint = crossing;
                            first.ApplyToLayer(layer);
                            reversed = true;
                            spread = false;
                        }
                    }
                }
                // Compares two copies of last, one taking first's start and one taking first's
                // end, and keeps whichever lands past the halfway distance; if both do, the one
                // farther along wins. If neither does, nodes closer than first's distance plus
                // half the spacing are deleted and the run is spread instead.
                if (spread)
                {
                    // Both candidates are clones, so last itself stays unchanged until one of them
                    // is chosen.
                    TransectManager2.TransectNode fromStart = last.Clone();
                    fromStart.StartPoint = first.StartPoint;
                    TransectManager2.TransectNode toEnd = last.Clone();
                    toEnd.SetEndPoint(first.GetEndPoint());
                    double middle = first.GetDistanceAlongShape(conduit);
                    double other = last.GetDistanceAlongShape(conduit);
                    middle += (other - middle) / 2.0;
                    other = fromStart.GetDistanceAlongShape(conduit);
                    double toEndAlong = toEnd.GetDistanceAlongShape(conduit);
                    if (toEndAlong > middle && other > middle)
                    {
                        if (toEndAlong < other)
                        {
                            toEnd = fromStart;
                        }
                    }
                    else if (other > middle)
                    {
                        toEnd = fromStart;
                    }
                    else if (!(toEndAlong > middle))
                    {
                        toEnd = null;
                        middle = first.GetDistanceAlongShape(conduit) + spacing / 2.0;
                        key = last.ShapeUid;
                        while (key > first.ShapeUid)
                        {
                            allNodes.TryGetValue(key, out node);
                            if (node == null)
                            {
                                break;
                            }
                            other = node.GetDistanceAlongShape(conduit);
                            if (other < middle)
                            {
                                layer.Delete(key);
                                sorted.Remove(key);
                            }
                            key -= 1L;
                        }
                        // Every node was deleted, so nothing is left to space.
                        if (sorted.Count == 0)
                        {
                            return;
                        }
                    }
                    if (toEnd != null)
                    {
                        last.StartPoint = toEnd.StartPoint;
                        last.SetEndPoint(toEnd.GetEndPoint());
                        last.MidPoint = toEnd.MidPoint;
                        last.ApplyToLayer(layer);
                    }
                    else
                    {
                        // first and last are taken out of sorted, and their MidPoint values are
                        // restored from allNodes, since GetDistanceAlongShape replaced them with
                        // conduit crossings above.
                        if (sorted.ContainsKey(first.ShapeUid))
                        {
                            sorted.Remove(first.ShapeUid);
                        }
                        if (sorted.ContainsKey(last.ShapeUid))
                        {
                            sorted.Remove(last.ShapeUid);
                        }
                        if (allNodes.ContainsKey(first.ShapeUid))
                        {
                            allNodes.TryGetValue(first.ShapeUid, out node);
                            first.MidPoint = node.MidPoint;
                        }
                        if (allNodes.ContainsKey(last.ShapeUid))
                        {
                            allNodes.TryGetValue(last.ShapeUid, out node);
                            last.MidPoint = node.MidPoint;
                        }
                        this.SpreadNodes(layer, sorted, first, last, originalReversed, buffer, conduit);
                        // If the spread leaves a transect that does not cross the conduit once, or
                        // crosses it far from its MidPoint, AdjustNodeSequence reworks the lines.
                        // A buffer of half LengthValue around the conduit is made first if none
                        // was given. Near duplicates are then removed, with a third of the spacing
                        // as the tolerance.
                        if (!this.AllNearCenter(layer, sorted, conduit, spacing))
                        {
                            if (buffer == null)
                            {
                                // This buffer exists only inside this call; assigning the
                                // parameter does not change the caller's value.
                                buffer = (TGIS_ShapePolygon)new TGIS_Topology().MakeBuffer(conduit, this.LengthValue / 2.0);
                            }
                            if (!sorted.ContainsKey(last.ShapeUid))
                            {
                                sorted.Add(last.ShapeUid, last);
                            }
                            this.AdjustNodeSequence(layer, sorted, first, last.ShapeUid, allNodes, conduit, buffer);
                        }
                        this.RemoveCloseNodes(layer, first.ShapeUid, last.ShapeUid, spacing / 3.0);
                        return;
                    }
                }
            }
            // Neighbour case: start points are placed at even steps on the line joining first's
            // and last's starts, and end points on the line joining their ends, each line divided
            // into sorted.Count + 1 steps. The lines through first and last meet at apex. On the
            // side with the larger step, each point is pushed out to reach, the larger distance
            // from apex to first's or last's far end.
            if (hasNeighbours)
            {
                TransectManager2.TransectNode startLine = new TransectManager2.TransectNode(0L);
                startLine.StartPoint = first.StartPoint;
                startLine.SetEndPoint(last.StartPoint);
                TransectManager2.TransectNode endLine = new TransectManager2.TransectNode(0L);
                endLine.StartPoint = first.GetEndPoint();
                endLine.SetEndPoint(last.GetEndPoint());
                double startLength = TGIS_Utils.GisPoint2Point(startLine.StartPoint, startLine.GetEndPoint());
                double endLength = TGIS_Utils.GisPoint2Point(endLine.StartPoint, endLine.GetEndPoint());
                double startStep = startLength / (sorted.Count + 1);
                double endStep = endLength / (sorted.Count + 1);
                double x1, y1, x2, y2, x3, y3, x4, y4;
                // reversed is reset from the step sizes here and decides which side is pushed out
                // below.
                if (startStep < endStep)
                {
                    reversed = true;
                    x1 = first.StartPoint.X;
                    y1 = first.StartPoint.Y;
                    x2 = first.GetEndPoint().X;
                    y2 = first.GetEndPoint().Y;
                    x3 = last.StartPoint.X;
                    y3 = last.StartPoint.Y;
                    x4 = last.GetEndPoint().X;
                    y4 = last.GetEndPoint().Y;
                }
                else
                {
                    reversed = false;
                    x1 = first.GetEndPoint().X;
                    y1 = first.GetEndPoint().Y;
                    x2 = first.StartPoint.X;
                    y2 = first.StartPoint.Y;
                    x3 = last.GetEndPoint().X;
                    y3 = last.GetEndPoint().Y;
                    x4 = last.StartPoint.X;
                    y4 = last.StartPoint.Y;
                }
                // Slopes become infinite or NaN for vertical lines; the branches below handle
                // vertical lines by their x value and parallel lines by the middle of first's x
                // range.
                double slope1 = (y2 - y1) / (x2 - x1);
                double slope2 = (y4 - y3) / (x4 - x3);
                // A vertical first line sets px to its x. If both lines are vertical, py is the
                // middle of first's y values.
                if (x1 == x2)
                {
                    px = x1;
                    if (x3 == x4)
                    {
                        py = (y1 + y2) / 2.0;
                    }
                    else
                    {
                        py = y3 + slope2 * (px - x3);
                    }
                }
                else if (x3 == x4)
                {
                    px = x3;
                    py = y1 + slope1 * (px - x1);
                }
                else
                {
                    if (slope1 == slope2)
                    {
                        px = (x1 + x2) / 2.0;
                    }
                    else
                    {
                        // Intersection of y = y1 + m1(x − x1) and y = y3 + m2(x − x3) is x = (y3 −
                        // m2·x3 − y1 + m1·x1)/(m1 − m2). Example: y = x through (0,0) and y = −x +
                        // 4 through (4,0) meet at x = 2.
                        px = (y3 - slope2 * x3 - y1 + slope1 * x1) / (slope1 - slope2);
                    }
                    py = y1 + slope1 * (px - x1);
                }
                TGIS_Point apex = new TGIS_Point(px, py);
                // slope1 and slope2 are reused here as the distances from apex to the two far
                // ends; reach is the larger of the two.
                slope1 = TGIS_Utils.GisPoint2Point(apex, new TGIS_Point(x2, y2));
                slope2 = TGIS_Utils.GisPoint2Point(apex, new TGIS_Point(x4, y4));
                double reach;
                if (slope1 > slope2)
                {
                    reach = slope1;
                }
                else
                {
                    reach = slope2;
                }
                long index = 0L;
                foreach (KeyValuePair<long, TransectManager2.TransectNode> entry in sorted)
                {
                    index++;
                    double along = index * startStep;
                    TGIS_Point startPoint;
                    if (startLength == 0.0)
                    {
                        startPoint = startLine.StartPoint;
                    }
                    else
                    {
                        px = startLine.StartPoint.X + (startLine.GetEndPoint().X - startLine.StartPoint.X) * along / startLength;
                        py = startLine.StartPoint.Y + (startLine.GetEndPoint().Y - startLine.StartPoint.Y) * along / startLength;
                        startPoint = new TGIS_Point(px, py);
                    }
                    along = index * endStep;
                    TGIS_Point endPoint;
                    if (endLength == 0.0)
                    {
                        endPoint = endLine.StartPoint;
                    }
                    else
                    {
                        px = endLine.StartPoint.X + (endLine.GetEndPoint().X - endLine.StartPoint.X) * along / endLength;
                        py = endLine.StartPoint.Y + (endLine.GetEndPoint().Y - endLine.StartPoint.Y) * along / endLength;
                        endPoint = new TGIS_Point(px, py);
                    }
                    // On the wide side, the point moves along the ray from apex out to the
                    // distance reach.
                    if (reversed)
                    {
                        along = TGIS_Utils.GisPoint2Point(apex, endPoint);
                        px = apex.X + (endPoint.X - apex.X) * reach / along;
                        py = apex.Y + (endPoint.Y - apex.Y) * reach / along;
                        endPoint = new TGIS_Point(px, py);
                    }
                    else
                    {
                        along = TGIS_Utils.GisPoint2Point(apex, startPoint);
                        px = apex.X + (startPoint.X - apex.X) * reach / along;
                        py = apex.Y + (startPoint.Y - apex.Y) * reach / along;
                        startPoint = new TGIS_Point(px, py);
                    }
                    shape = layer.GetShape(entry.Key);
                    shape = shape.MakeEditable();
                    shape.Reset();
                    shape.Lock(TGIS_Lock.Projection);
                    shape.AddPart();
                    shape.AddPoint(startPoint);
                    shape.AddPoint(endPoint);
                    shape.Unlock();
                    // allNodes is updated with the new points, so later passes see the same
                    // geometry as the layer.
                    if (allNodes.ContainsKey(shape.Uid))
                    {
                        allNodes.TryGetValue(shape.Uid, out node);
                        node.StartPoint = startPoint;
                        node.SetEndPoint(endPoint);
                    }
                }
            }
            else
            {
                // No neighbours: the nodes are laid on a line between first's and last's MidPoint.
                // ratio is the conduit distance over the straight gap, and the centred part used
                // is 0.8·gap/ratio long. Example: gap 100 and span 125 give ratio 1.25, segment 64
                // and offset 18, so the line runs from 18 to 82. A uid missing from distances
                // reads as 0.
                double firstDistance;
                double span;
                distances.TryGetValue(first.ShapeUid, out firstDistance);
                distances.TryGetValue(last.ShapeUid, out span);
                span -= firstDistance;
                double gap = TGIS_Utils.GisPoint2Point(first.MidPoint, last.MidPoint);
                if (gap > 0.0)
                {
                    double ratio = span / gap;
                    double segment = gap * 0.8 / ratio;
                    double offset = (gap - segment) / 2.0;
                    px = first.MidPoint.X + (last.MidPoint.X - first.MidPoint.X) * offset / gap;
                    py = first.MidPoint.Y + (last.MidPoint.Y - first.MidPoint.Y) * offset / gap;
                    TGIS_Point lineStart = new TGIS_Point(px, py);
                    offset += segment;
                    px = first.MidPoint.X + (last.MidPoint.X - first.MidPoint.X) * offset / gap;
                    py = first.MidPoint.Y + (last.MidPoint.Y - first.MidPoint.Y) * offset / gap;
                    TGIS_Point lineEnd = new TGIS_Point(px, py);
                    // The angle of that line, from method_231, is passed to method_232 with an
                    // offset of 0.8·halfWidth/ratio. reversed chooses method_232's fourth
                    // argument.
                    double angle = this.formMain.MapPanel.method_231(lineStart, lineEnd);
                    offset = halfWidth * 0.8 / ratio;
                    if (reversed)
                    {
                        lineStart = this.formMain.MapPanel.method_232(lineStart, angle, offset, true, true);
                        lineEnd = this.formMain.MapPanel.method_232(lineEnd, angle, offset, true, true);
                    }
                    else
                    {
                        lineStart = this.formMain.MapPanel.method_232(lineStart, angle, offset, false, true);
                        lineEnd = this.formMain.MapPanel.method_232(lineEnd, angle, offset, false, true);
                    }
                    segment = TGIS_Utils.GisPoint2Point(lineStart, lineEnd);
                    // Nodes are placed at equal steps from lineStart to lineEnd, both ends
                    // included, with index 0 at lineStart; the step is segment/(count − 1).
                    offset = segment / (sorted.Count - 1);
                    long index = 0L;
                    foreach (KeyValuePair<long, TransectManager2.TransectNode> entry in sorted)
                    {
                        double along = index * offset;
                        index++;
                        px = lineStart.X + (lineEnd.X - lineStart.X) * along / segment;
                        py = lineStart.Y + (lineEnd.Y - lineStart.Y) * along / segment;
                        TGIS_Point center = new TGIS_Point(px, py);
                        shape = layer.GetShape(entry.Key);
                        shape = shape.MakeEditable();
                        shape.Reset();
                        shape.Lock(TGIS_Lock.Projection);
                        shape.AddPart();
                        // When reversed, the new centre becomes the start and GetExtendedPoint
                        // gives the far end. Otherwise the centre becomes the end and
                        // GetMirroredEndPoint gives the far end. Both use the node's existing
                        // MidPoint.
                        if (reversed)
                        {
                            entry.Value.StartPoint = center;
                            TGIS_Point far = entry.Value.GetExtendedPoint();
                            shape.AddPoint(center);
                            shape.AddPoint(far);
                        }
                        else
                        {
                            entry.Value.SetEndPoint(center);
                            TGIS_Point far = entry.Value.GetMirroredEndPoint();
                            shape.AddPoint(far);
                            shape.AddPoint(center);
                        }
                        shape.Unlock();
                        if (allNodes.ContainsKey(shape.Uid))
                        {
                            allNodes.TryGetValue(shape.Uid, out node);
                            node.StartPoint = shape.GetPoint(0, 0);
                            node.SetEndPoint(shape.GetPoint(0, 1));
                        }
                    }
                }
            }
            sorted.Clear();
            return;
        }
    }
    /// <summary>
    /// Applies only to runs longer than minimumCount. If at least minimumCount other nodes cross
    /// the longest node, first advances over consecutive uids below the longest. It stops at the
    /// first uid missing from allNodes or unable to CanExtendTo the current first. Each node passed
    /// over leaves sorted, and first is passed by reference so the caller sees the new start.
    /// </summary>
    private void SkipLeadingNodes(SortedList<long, TransectManager2.TransectNode> sorted, ref TransectManager2.TransectNode first, int minimumCount, TGIS_Shape conduit, Dictionary<long, TransectManager2.TransectNode> allNodes)
    {
        TransectManager2.TransectNode longest = first;
        if (sorted.Count <= minimumCount)
        {
            return;
        }
        foreach (TransectManager2.TransectNode node in sorted.Values)
        {
            if (node.SegmentLength > longest.SegmentLength)
            {
                longest = node;
            }
        }
        long count = 0L;
        foreach (TransectManager2.TransectNode node in sorted.Values)
        {
            if (node != longest && node.ConnectsTo(longest))
            {
                count += 1L;
            }
        }
        if (count < minimumCount)
        {
            return;
        }
        // Scanning starts at the uid after first and needs consecutive uids; a gap in allNodes
        // ends it.
        long uid = first.ShapeUid + 1L;
        List<long> skipped = new List<long>();
        while (uid < longest.ShapeUid)
        {
            if (!allNodes.ContainsKey(uid))
            {
                break;
            }
            TransectManager2.TransectNode node;
            allNodes.TryGetValue(uid, out node);
            if (!node.CanExtendTo(conduit, first))
            {
                break;
            }
            skipped.Add(uid);
            first = node;
            uid += 1L;
        }
        if (skipped.Count > 0)
        {
            for (int i = 0; i < skipped.Count; i++)
            {
                sorted.Remove(skipped[i]);
            }
            skipped.Clear();
        }
    }
    /// <summary>
    /// True when the line from first's start to second's end and the line from second's start to
    /// first's end cross exactly once, i.e. both lines run the same way side by side. Example:
    /// (0,0)→(0,10) and (5,0)→(5,10) give diagonals crossing at (2.5,5). Reversing the second line
    /// makes the two test lines parallel, so the result is false.
    /// </summary>
    private bool EndsCross(TransectManager2.TransectNode first, TransectManager2.TransectNode second)
    {
        TGIS_ShapeArc firstArc = new TGIS_ShapeArc();
        AppHelpers.SetShapeLine(firstArc, first.StartPoint, second.GetEndPoint());
        TGIS_Shape secondArc = new TGIS_ShapeArc();
        AppHelpers.SetShapeLine(secondArc, second.StartPoint, first.GetEndPoint());
        TGIS_PointList crossings = secondArc.GetCrossings(firstArc);
        if (crossings != null && crossings.Count == 1)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Walks the uids after firstUid up to lastUid and deletes each shape whose start and end both
    /// lie within tolerance of the last kept shape. The comparison shape moves on only when a shape
    /// is kept, so a chain of near duplicates is measured against one line.
    /// </summary>
    private void RemoveCloseNodes(TGIS_LayerVector layer, long firstUid, long lastUid, double tolerance)
    {
        TGIS_Shape shape = layer.GetShape(firstUid);
        TGIS_Shape previous = shape;
        TGIS_Point nearest = new TGIS_Point(0.0, 0.0);
        for (long uid = firstUid + 1L; uid <= lastUid; uid += 1L)
        {
            shape = layer.GetShape(uid);
            TGIS_Point point = shape.GetPoint(0, 0);
            // Distance2Part measures from the point to part 0 of the previous arc; both ends must
            // be close for a deletion.
            double distance = ((TGIS_ShapeArc)previous).Distance2Part(point, 0.0, 0, ref nearest);
            bool keep = true;
            if (distance < tolerance)
            {
                TGIS_Point endPoint = shape.GetPoint(0, 1);
                if (((TGIS_ShapeArc)previous).Distance2Part(endPoint, 0.0, 0, ref nearest) < tolerance)
                {
                    layer.Delete(uid);
                    keep = false;
                }
            }
            if (keep)
            {
                previous = shape;
            }
        }
    }
    /// <summary>
    /// Walks the run after current and reworks each node that crosses its predecessor, misses the
    /// conduit, or reaches into the buffer. First the node's own line is extended and trimmed to
    /// the buffer. If it is still invalid, two rebuilt lines are tried: one anchored near current's
    /// start, one near current's end. Each anchor is nudged a fifth of the way toward the node if
    /// that keeps it outside the buffer. Errors go to the console.
    /// </summary>
    private void AdjustNodeSequence(TGIS_LayerVector layer, SortedList<long, TransectManager2.TransectNode> sorted, TransectManager2.TransectNode current, long lastUid, Dictionary<long, TransectManager2.TransectNode> allNodes, TGIS_Shape conduit, TGIS_ShapePolygon buffer)
    {
        try
        {
            TGIS_Shape previous = layer.GetShape(current.ShapeUid);
            for (long uid = current.ShapeUid + 1L; uid <= lastUid; uid += 1L)
            {
                if (sorted.ContainsKey(uid) && allNodes.ContainsKey(uid))
                {
                    TransectManager2.TransectNode node;
                    allNodes.TryGetValue(uid, out node);
                    TGIS_Shape shape = layer.GetShape(uid);
                    if (this.IsValidPlacement(shape, previous, conduit, buffer))
                    {
                        previous = shape;
                        current = node;
                        current.StartPoint = shape.GetPoint(0, 0);
                        current.SetEndPoint(shape.GetPoint(0, 1));
                        continue;
                    }
                    // First attempt: extend the node's own line with factor 1.0 and trim it to the
                    // buffer, keeping its direction.
                    MeshBuilder.ExtendLineShape(shape, node.StartPoint, node.GetEndPoint(), 1.0);
                    long trimUid = node.ShapeUid;
                    MeshBuilder.TrimShapeToPolygon(shape, buffer, node, conduit, ref trimUid);
                    if (this.IsValidPlacement(shape, previous, conduit, buffer))
                    {
                        previous = shape;
                        current = node;
                        current.StartPoint = shape.GetPoint(0, 0);
                        current.SetEndPoint(shape.GetPoint(0, 1));
                        continue;
                    }
                    // Rebuilt lines take the predecessor's length, so neighbouring transects stay
                    // similar in size.
                    double length = previous.Length();
                    TGIS_Point start = current.StartPoint;
                    TGIS_Point shifted = this.OffsetPoint(start, current.MidPoint, node.MidPoint);
                    if (!TGIS_Utils.GisIsPointInsidePolygon(shifted, buffer))
                    {
                        start = shifted;
                    }
                    TGIS_Point end = node.MidPoint;
                    end = this.PointAtDistance(start, end, length);
                    MeshBuilder.ExtendLineShape(shape, start, end, 1.0);
                    trimUid = node.ShapeUid;
                    MeshBuilder.TrimShapeToPolygon(shape, buffer, node, conduit, ref trimUid);
                    shifted = shape.GetPoint(0, 0);
                    if (TGIS_Utils.GisIsPointInsidePolygon(shifted, buffer))
                    {
                        AppHelpers.SetShapeLine(shape, start, shape.GetPoint(0, 1));
                    }
                    // Forward cost is the new line's length plus the gap from its end to current's
                    // end; the backward cost measures the same way from the start side.
                    double forwardLength = shape.Length() + TGIS_Utils.GisPoint2Point(end, current.GetEndPoint());
                    TGIS_Shape alternative = new TGIS_ShapeArc();
                    start = node.MidPoint;
                    end = current.GetEndPoint();
                    shifted = this.OffsetPoint(end, current.MidPoint, node.MidPoint);
                    if (!TGIS_Utils.GisIsPointInsidePolygon(shifted, buffer))
                    {
                        end = shifted;
                    }
                    start = this.PointAtDistance(end, start, length);
                    MeshBuilder.ExtendLineShape(alternative, start, end, 1.0);
                    MeshBuilder.TrimShapeToPolygon(alternative, buffer, node, conduit, ref trimUid);
                    shifted = alternative.GetPoint(0, 1);
                    if (TGIS_Utils.GisIsPointInsidePolygon(shifted, buffer))
                    {
                        AppHelpers.SetShapeLine(alternative, alternative.GetPoint(0, 0), end);
                    }
                    double backwardLength = alternative.Length() + TGIS_Utils.GisPoint2Point(start, current.StartPoint);
                    bool forwardValid = this.IsValidPlacement(shape, previous, conduit, buffer);
                    bool backwardValid = this.IsValidPlacement(alternative, previous, conduit, buffer);
                    // If both are valid, the shorter total wins. If only the backward line is
                    // valid, it is used. Otherwise the forward line stays, valid or not.
                    if (forwardValid & backwardValid)
                    {
                        if (backwardLength < forwardLength)
                        {
                            shape.CopyGeometry(alternative);
                        }
                    }
                    else if (backwardValid)
                    {
                        shape.CopyGeometry(alternative);
                    }
                    previous = shape;
                    current = node;
                    current.StartPoint = shape.GetPoint(0, 0);
                    current.SetEndPoint(shape.GetPoint(0, 1));
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }
    /// <summary>
    /// Valid only when GetCrossings with the previous line returns null, the shape crosses the
    /// conduit exactly once, and, when a buffer is given, neither endpoint lies inside it.
    /// </summary>
    private bool IsValidPlacement(TGIS_Shape shape, TGIS_Shape previous, TGIS_Shape conduit, TGIS_ShapePolygon buffer)
    {
        TGIS_PointList crossings = shape.GetCrossings(previous);
        if (crossings == null)
        {
            crossings = shape.GetCrossings(conduit);
            if (crossings != null && crossings.Count == 1)
            {
                if (buffer != null)
                {
                    if (TGIS_Utils.GisIsPointInsidePolygon(shape.GetPoint(0, 0), buffer))
                    {
                        return false;
                    }
                    if (TGIS_Utils.GisIsPointInsidePolygon(shape.GetPoint(0, 1), buffer))
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Moves point by a fifth of the vector from from to to. Example: point (0,0), from (0,0), to
    /// (10,5) gives (2,1).
    /// </summary>
    private TGIS_Point OffsetPoint(TGIS_Point point, TGIS_Point from, TGIS_Point to)
    {
        double factor = 0.2;
        double dx = (to.X - from.X) * factor;
        double dy = (to.Y - from.Y) * factor;
        return new TGIS_Point(point.X + dx, point.Y + dy);
    }
    /// <summary>
    /// Point at the given distance from from, heading toward toward, and beyond it if the distance
    /// is longer. Example: from (0,0), toward (3,4), distance 10 gives (6,8).
    /// </summary>
    private TGIS_Point PointAtDistance(TGIS_Point from, TGIS_Point toward, double distance)
    {
        double total = TGIS_Utils.GisPoint2Point(from, toward);
        double x = from.X + (toward.X - from.X) * distance / total;
        double y = from.Y + (toward.Y - from.Y) * distance / total;
        return new TGIS_Point(x, y);
    }
    /// <summary>
    /// Every transect must cross the conduit exactly once, within three spacings of its MidPoint;
    /// spacing 5 allows 15. Any failure or exception gives false.
    /// </summary>
    private bool AllNearCenter(TGIS_LayerVector layer, SortedList<long, TransectManager2.TransectNode> sorted, TGIS_Shape conduit, double spacing)
    {
        try
        {
            spacing *= 3.0;
            using (IEnumerator<KeyValuePair<long, TransectManager2.TransectNode>> enumerator = sorted.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<long, TransectManager2.TransectNode> entry = enumerator.Current;
                    var shape = layer.GetShape(entry.Key);
                    TGIS_PointList crossings = conduit.GetCrossings(shape);
                    if (crossings == null || crossings.Count != 1)
                    {
                        return false;
                    }
                    if (TGIS_Utils.GisPoint2Point(crossings.get_Items(0), entry.Value.MidPoint) > spacing)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// Re-aims each node in sorted through its MidPoint from an anchor point. Anchors lie on the
    /// start side of first and last when fromStart is set, else on their end side. If first and
    /// last still cross after stretching last, every anchor is the same point, and last joins
    /// sorted. Otherwise ComputeSpreadPoints supplies one anchor per node, and the method stops if
    /// it cannot.
    /// </summary>
    private void SpreadNodes(TGIS_LayerVector layer, SortedList<long, TransectManager2.TransectNode> sorted, TransectManager2.TransectNode first, TransectManager2.TransectNode last, bool fromStart, TGIS_Shape buffer, TGIS_Shape conduit)
    {
        List<TGIS_Point> anchors = new List<TGIS_Point>();
        try
        {
            TGIS_Point start;
            TGIS_Point end;
            if (fromStart)
            {
                start = first.StartPoint;
                end = last.StartPoint;
            }
            else
            {
                start = first.GetEndPoint();
                end = last.GetEndPoint();
            }
            TGIS_Shape firstShape = layer.GetShape(first.ShapeUid);
            TGIS_Shape lastShape = layer.GetShape(last.ShapeUid);
            TGIS_PointList crossings = firstShape.GetCrossings(lastShape);
            // Only with a buffer: last is stretched from its nearest point on the buffer outline
            // through its MidPoint with factor 10, trimmed, and the crossing test is repeated.
            if (crossings != null && crossings.Count > 0 && buffer != null)
            {
                int partIndex = 2;
                int pointIndex = 0;
                TGIS_ShapeArc bufferArc = buffer.AsArc();
                double distance = bufferArc.Distance(last.MidPoint, 0.0);
                double position = bufferArc.GetDistanceOnLine(last.MidPoint, ref partIndex, ref pointIndex, ref distance);
                TGIS_Point pointOnLine = bufferArc.GetPointOnLine(position, 0.0);
                MeshBuilder.ExtendLineShape(lastShape, pointOnLine, last.MidPoint, 10.0);
                long trimUid = last.ShapeUid;
                MeshBuilder.TrimShapeToPolygon(lastShape, buffer, last, conduit, ref trimUid);
                crossings = firstShape.GetCrossings(lastShape);
            }
            if (crossings != null && crossings.Count > 0)
            {
                // Still crossing: every anchor is first's start or end, one per node in sorted,
                // last included.
                if (fromStart)
                {
                    start = (end = first.StartPoint);
                }
                else
                {
                    start = (end = first.GetEndPoint());
                }
                if (!sorted.ContainsKey(last.ShapeUid))
                {
                    sorted.Add(last.ShapeUid, last);
                }
                int i = 0;
                while (i < sorted.Count)
                {
                    anchors.Add(start);
                    i++;
                }
            }
            else if (!this.ComputeSpreadPoints(anchors, sorted, start, end, firstShape, lastShape, buffer))
            {
                return;
            }
            int index = 0;
            foreach (KeyValuePair<long, TransectManager2.TransectNode> entry in sorted)
            {
                TransectManager2.TransectNode node = entry.Value;
                TGIS_Point anchor = anchors[index];
                index++;
                double dx;
                double dy;
                // The line runs from the anchor through MidPoint to the same distance beyond it,
                // so MidPoint sits at its centre.
                if (fromStart)
                {
                    start = anchor;
                    end = node.MidPoint;
                    dx = end.X - start.X;
                    dy = end.Y - start.Y;
                    end = new TGIS_Point(end.X + dx, end.Y + dy);
                }
                else
                {
                    start = node.MidPoint;
                    end = anchor;
                    dx = start.X - end.X;
                    dy = start.Y - end.Y;
                    start = new TGIS_Point(start.X + dx, start.Y + dy);
                }
                // Without a buffer, the factor aims at LengthValue: length 80 with LengthValue 200
                // gives (200 − 80)/2/80 = 0.75, and 0 once the line is long enough. With a buffer,
                // the factor is ten times the node's length over the anchor-to-MidPoint distance,
                // and the line is trimmed to the buffer afterwards.
                double factor;
                if (buffer == null)
                {
                    double length = TGIS_Utils.GisPoint2Point(start, end);
                    if (length >= this.LengthValue)
                    {
                        factor = 0.0;
                    }
                    else
                    {
                        factor = (this.LengthValue - length) / 2.0 / length;
                    }
                }
                else
                {
                    factor = TGIS_Utils.GisPoint2Point(node.StartPoint, node.GetEndPoint()) * 10.0 / TGIS_Utils.GisPoint2Point(anchor, node.MidPoint);
                }
                TGIS_Shape shape = layer.GetShape(node.ShapeUid);
                MeshBuilder.ExtendLineShape(shape, start, end, factor);
                if (buffer != null)
                {
                    long trimUid = node.ShapeUid;
                    MeshBuilder.TrimShapeToPolygon(shape, buffer, node, conduit, ref trimUid);
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }
    /// <summary>
    /// Fills points with one anchor per node. When first's line, extended from start to end, meets
    /// the buffer, anchors are spaced along the buffer outline between first's and last's lines, on
    /// the side holding the first node's MidPoint. Otherwise they are spaced on the straight line
    /// from start to end. Either way, n nodes get positions total·k/(n+1); a length of 90 and two
    /// nodes give 30 and 60. Returns true only when every node has a point.
    /// </summary>
    private bool ComputeSpreadPoints(List<TGIS_Point> points, SortedList<long, TransectManager2.TransectNode> sorted, TGIS_Point start, TGIS_Point end, TGIS_Shape firstShape, TGIS_Shape lastShape, TGIS_Shape buffer)
    {
        TGIS_Shape extended = new TGIS_ShapeArc();
        extended.CopyGeometry(firstShape);
        MeshBuilder.ExtendLineShape(extended, start, end, 1.0);
        // Whether the extended line meets the buffer decides between the outline route and the
        // straight route.
        if (extended.Intersect(buffer))
        {
            TGIS_Point reference = start;
            foreach (TransectManager2.TransectNode node in sorted.Values)
            {
                reference = node.MidPoint;
                break;
            }
            TGIS_ShapeArc firstArc = firstShape.AsArc();
            TGIS_Topology topology = new TGIS_Topology();
            // The buffer is split by first's line and then by last's line; each time, the piece
            // holding the reference MidPoint is kept. Fewer than two pieces, or none holding the
            // reference, returns false.
            ArrayList parts = (ArrayList)topology.SplitByArc(buffer, firstArc);
            if (parts == null || parts.Count < 2)
            {
                return false;
            }
            TGIS_ShapePolygon region = null;
            int i;
            for (i = 0; i < parts.Count; i++)
            {
                region = (TGIS_ShapePolygon)parts[i];
                if (TGIS_Utils.GisIsPointInsidePolygon(reference, region))
                {
                    break;
                }
            }
            if (i >= parts.Count)
            {
                return false;
            }
            TGIS_ShapeArc lastArc = lastShape.AsArc();
            parts = (ArrayList)topology.SplitByArc(region, lastArc);
            if (parts == null || parts.Count < 2)
            {
                return false;
            }
            for (i = 0; i < parts.Count; i++)
            {
                region = (TGIS_ShapePolygon)parts[i];
                if (TGIS_Utils.GisIsPointInsidePolygon(reference, region))
                {
                    break;
                }
            }
            if (i >= parts.Count)
            {
                return false;
            }
            // Removing both lines from the piece's outline must leave at least two parts. Part 0
            // is used.
            TGIS_ShapeArc outline = region.AsArc();
            extended = topology.Difference(outline, firstArc, true);
            if (extended == null)
            {
                return false;
            }
            outline = extended.AsArc();
            extended = topology.Difference(outline, lastArc, true);
            if (extended == null)
            {
                return false;
            }
            outline = extended.AsArc();
            int numParts = outline.GetNumParts();
            if (numParts < 2)
            {
                return false;
            }
            List<TGIS_Point> vertices = new List<TGIS_Point>();
            int partSize = outline.GetPartSize(0);
            for (int j = 0; j < partSize; j++)
            {
                vertices.Add(outline.GetPoint(0, j));
            }
            // The vertex order is reversed when the last vertex is closer to start, so the spacing
            // runs from start's side.
            double distance = TGIS_Utils.GisPoint2Point(start, vertices[0]);
            if (TGIS_Utils.GisPoint2Point(start, vertices[vertices.Count - 1]) < distance)
            {
                vertices.Reverse();
            }
            double[] cumulative = new double[vertices.Count];
            double total = 0.0;
            TGIS_Point previous = vertices[0];
            cumulative[0] = 0.0;
            for (int j = 1; j < vertices.Count; j++)
            {
                TGIS_Point current = vertices[j];
                total += TGIS_Utils.GisPoint2Point(previous, current);
                cumulative[j] = total;
                previous = current;
            }
            int count = sorted.Count;
            double position = 0.0;
            double step = total / (count + 1);
            for (int k = 0; k < count; k++)
            {
                position += step;
                // Each position is matched to the segment containing it and interpolated linearly;
                // a position exactly on a vertex uses that vertex.
                for (int l = 1; l < cumulative.Length; l++)
                {
                    if (cumulative[l] == position)
                    {
                        points.Add(vertices[l]);
                        break;
                    }
                    if (cumulative[l - 1] < position && position < cumulative[l])
                    {
                        TGIS_Point segmentStart = vertices[l - 1];
                        TGIS_Point segmentEnd = vertices[l];
                        double x = segmentStart.X + (segmentEnd.X - segmentStart.X) * (position - cumulative[l - 1]) / (cumulative[l] - cumulative[l - 1]);
                        double y = segmentStart.Y + (segmentEnd.Y - segmentStart.Y) * (position - cumulative[l - 1]) / (cumulative[l] - cumulative[l - 1]);
                        points.Add(new TGIS_Point(x, y));
                    }
                }
            }
            if (points.Count != sorted.Count)
            {
                return false;
            }
        }
        else
        {
            double length = TGIS_Utils.GisPoint2Point(start, end);
            double step = length / (sorted.Count + 1);
            double position = 0.0;
            foreach (KeyValuePair<long, TransectManager2.TransectNode> entry in sorted)
            {
                position += step;
                TGIS_Point point;
                if (length == 0.0)
                {
                    point = start;
                }
                else
                {
                    double x = start.X + (end.X - start.X) * position / length;
                    double y = start.Y + (end.Y - start.Y) * position / length;
                    point = new TGIS_Point(x, y);
                }
                points.Add(point);
            }
        }
        return points.Count == sorted.Count;
    }
    /// <summary>
    /// Adds to collected the shapes in shape's layer whose interiors meet shape and that are in
    /// candidates, above minimumUid and not yet collected. A node's MidPoint is its single conduit
    /// crossing; otherwise it is the segment's centre.
    /// </summary>
    internal void CollectNodesAfter(Dictionary<long, int> candidates, Dictionary<long, TransectManager2.TransectNode> collected, TGIS_Shape shape, long minimumUid, TGIS_Shape conduit)
    {
        if (shape == null)
        {
            return;
        }
        TGIS_LayerVector layer = shape.Layer;
        for (var found = layer.FindFirst(shape.Extent, "", shape, "T********", true); found != null; found = layer.FindNext())
        {
            if (candidates.ContainsKey(found.Uid) && !collected.ContainsKey(found.Uid) && found.Uid > minimumUid)
            {
                TransectManager2.TransectNode node = new TransectManager2.TransectNode(found.Uid);
                node.StartPoint = found.GetPoint(0, 0);
                node.SetEndPoint(found.GetPoint(0, 1));
                TGIS_PointList crossings = found.GetCrossings(conduit);
                // The crossing is used only when it lies within 1 unit of its projection onto the
                // node's line; otherwise the centre is used.
                if (crossings != null && crossings.Count == 1)
                {
                    TGIS_Point crossing = crossings.get_Items(0);
                    TGIS_Point projected;
                    projected = TGIS_Utils.GisPointOnLine(node.StartPoint, node.GetEndPoint(), crossing);
                    if (TGIS_Utils.GisPoint2Point(crossing, projected) < 1.0)
                    {
                        node.MidPoint = crossing;
                    }
                    else
                    {
                        node.SetMidPointToCenter();
                    }
                }
                else
                {
                    node.SetMidPointToCenter();
                }
                collected.Add(found.Uid, node);
            }
        }
    }
    /// <summary>
    /// For each reach with sections and max head values, every section writes its depth to the
    /// transect layer field at TransectFields()[4], using the configured expression fields. The
    /// wait cursor is reset in finally.
    /// </summary>
    internal void ApplyTransectResults()
    {
        TGIS_LayerVector transectLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(formMain.GetTransectManager().TransectLayerName);
        if (transectLayer == null)
        {
            return;
        }
        try
        {
            AppHelpers.ShowWaitCursor();
            double upstreamHead = 0.0;
            double downstreamHead = 0.0;
            string fieldName = TransectManager2.TransectFields()[4].ShortName;
            var fields = LayerFieldConfig.GetFieldsByAttribute(transectLayer, fieldName);
            for (int i = 0; i < conduitChains.Count; i++)
            {
                HydraulicProfile profile = conduitChains[i];
                for (int j = 0; j < profile.Reaches.Count; j++)
                {
                    if (profile.Reaches[j].profiles.Count != 0)
                    {
                        if (profile.Reaches[j].TryGetMaxHgl(out upstreamHead, out downstreamHead))
                        {
                            for (int k = 0; k < profile.Reaches[j].profiles.Count; k++)
                            {
                                profile.Reaches[j].profiles[k].WriteDepthField(profile.Reaches[j], upstreamHead, downstreamHead, transectLayer, fieldName, fields);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }
    /// <summary>
    /// Empties the invalid list, creating it if it is null.
    /// </summary>
    internal void ClearInvalidTransects()
    {
        if (this.invalidTransects == null)
        {
            this.invalidTransects = new Dictionary<long, KindAmount>();
            return;
        }
        this.invalidTransects.Clear();
    }
    /// <summary>
    /// The first reason recorded for a uid is kept; later marks for the same uid are ignored.
    /// </summary>
    internal void MarkInvalidTransect(long uid, TextAlign reason)
    {
        if (this.invalidTransects != null && !this.invalidTransects.ContainsKey(uid))
        {
            KindAmount value = new KindAmount(reason, uid);
            this.invalidTransects.Add(uid, value);
            return;
        }
    }
    internal bool IsInvalidTransect(long uid)
    {
        return this.invalidTransects != null && this.invalidTransects.ContainsKey(uid);
    }
    /// <summary>
    /// With ApplyToSelection, the invalid shapes are selected and a report is written; otherwise
    /// they are deleted. The viewer lock is released in finally. The invalid list itself is not
    /// cleared here.
    /// </summary>
    internal void DeleteInvalidTransects(TGIS_LayerVector layer)
    {
        if (this.invalidTransects == null || this.invalidTransects.Count == 0)
        {
            return;
        }
        ViewerLock viewerLock = new ViewerLock(this.formMain.tgis_ViewerWnd_0);
        try
        {
            layer.DeselectAll();
            List<long> ids = new List<long>();
            foreach (long key in this.invalidTransects.Keys)
            {
                int uid = (int)key;
                if (this.ApplyToSelection)
                {
                    ids.Add((long)uid);
                }
                else
                {
                    layer.Delete((long)uid);
                }
            }
            if (this.ApplyToSelection)
            {
                VectorLayerExtensions.SetShapesSelected(layer, ids, true);
            }
            this.formMain.RefreshViewer();
            if (this.ApplyToSelection)
            {
                this.ReportInvalidTransects();
            }
        }
        finally
        {
            viewerLock.ReleaseLock();
        }
    }
    /// <summary>
    /// The report gives the total, then one line for each reason that has shapes: Value1 no
    /// conduit, Value2 no distance, Value3 no data, Value5 crosses another transect, Value6 the
    /// depth requirement, Value4 one side only.
    /// </summary>
    private void ReportInvalidTransects()
    {
        StringBuilder report = new StringBuilder();
        report.AppendLine(string.Format("{0} transects were identified as invalid.", this.invalidTransects.Count));
        report.AppendLine("Please check selection in the map for invalid transects.");
        report.AppendLine();
        int count = this.CountInvalid(TextAlign.Value1);
        if (count > 0)
        {
            report.AppendLine("\tDoes not intersect a conduit: " + count.ToString());
        }
        count = this.CountInvalid(TextAlign.Value2);
        if (count > 0)
        {
            report.AppendLine("\tCan not calculate distance: " + count.ToString());
        }
        count = this.CountInvalid(TextAlign.Value3);
        if (count > 0)
        {
            report.AppendLine("\tContains no data (could be outside of DEM): " + count.ToString());
        }
        count = this.CountInvalid(TextAlign.Value5);
        if (count > 0)
        {
            report.AppendLine("\tCrosses another transect: " + count.ToString());
        }
        count = this.CountInvalid(TextAlign.Value6);
        if (count > 0)
        {
            report.AppendLine("\tDoes not meet the requirement for fixed depth: " + count.ToString());
        }
        count = this.CountInvalid(TextAlign.Value4);
        if (count > 0)
        {
            report.AppendLine("\tOnly extends to one side of the conduit: " + count.ToString());
        }
        this.formMain.WriteLogMessage(report.ToString(), AppConstants.ApplicationTitle);
    }
    private int CountInvalid(TextAlign reason)
    {
        List<long> ids = this.GetInvalidIds(reason);
        return ids.Count;
    }
    private List<long> GetInvalidIds(TextAlign reason)
    {
        List<long> ids = new List<long>();
        foreach (KeyValuePair<long, KindAmount> entry in this.invalidTransects)
        {
            if (entry.Value.GetKind() == reason)
            {
                ids.Add(entry.Key);
            }
        }
        return ids;
    }
    /// <summary>
    /// Finds the section for each shape, reloading its arc when the section belongs to a different
    /// uid. Shapes without a section are skipped.
    /// </summary>
    internal List<ChannelSection> GetTransectsForShapes(TGIS_LayerVector layer, List<long> ids)
    {
        List<ChannelSection> sections = new List<ChannelSection>();
        for (int i = 0; i < ids.Count; i++)
        {
            var shape = layer.GetShape(ids[i]);
            shape = shape.MakeEditable();
            ChannelSection section = this.GetTransectForShape(shape);
            if (section != null)
            {
                if (section.Uid != ids[i])
                {
                    section.LoadArc(shape);
                }
                sections.Add(section);
            }
        }
        return sections;
    }
    /// <summary>
    /// Uids of SWMM transect shapes whose interiors meet any selected centre-line shape, each
    /// listed once. The result is empty when either layer is missing.
    /// </summary>
    internal List<long> GetCrossingTransectIds()
    {
        List<long> result = new List<long>();
        TGIS_LayerVector transectLayer;
        TGIS_LayerVector centerLineLayer;
        if (this.TryGetVectorLayer(this.SwmmTransectLayerName, out transectLayer) && this.TryGetVectorLayer(this.CenterLineLayerName, out centerLineLayer))
        {
            Dictionary<long, long> found = new Dictionary<long, long>();
            List<long> selected = AppHelpers.GetSelectedShapeIds(centerLineLayer);
            for (int i = 0; i < selected.Count; i++)
            {
                var centerLine = centerLineLayer.GetShape(selected[i]);
                centerLine = centerLine.MakeEditable();
                for (var transect = transectLayer.FindFirst(centerLine.Extent, "", centerLine, "T********", true); transect != null; transect = transectLayer.FindNext())
                {
                    if (!found.ContainsKey(transect.Uid))
                    {
                        found.Add(transect.Uid, (long)i);
                    }
                }
            }
            foreach (long key in found.Keys)
            {
                int uid = (int)key;
                result.Add((long)uid);
            }
        }
        return result;
    }
}
