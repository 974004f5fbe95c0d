/*
 * Drives 2D mesh generation from a script. The settable layer names feed a shared layer-settings
 * object. ValidateInputs resolves and activates the cell, bounding, node, DEM and reference
 * layers, and ExecuteCore hands this object and the chosen bounding polygons to the mesh builder.
 * The builder calls back into the internal members to add or delete cells and junctions, collect
 * conduit links, look up surrounding and directional cells, and keep running counts for the log
 * methods. InitBoundingPolygon must run after validation, because it reads the bounding, node and
 * cell layers. Finish clears the per-run collections and layer references.
 */
using PCSWMM.LyrProp;
using System;
using System.Collections.Generic;
using System.Text;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
    public class Py2DCreateMesh : PyBaseTool
    {
        #region Properties

        /// <summary>
        /// Each layer-name setter ignores null or empty values, so an empty script argument keeps
        /// the previous py2D value instead of clearing it.
        /// </summary>
        public string BoundingLayer { get { return py2D.BoundingLayer; } set { if (!string.IsNullOrEmpty(value)) { py2D.BoundingLayer = value; } } }

        public string ObstructionLayer { get { return py2D.ObstructionLayer; } set { if (!string.IsNullOrEmpty(value)) { py2D.ObstructionLayer = value; } } }

        public string TwoDNodesLayer { get { return py2D.TwoDNodesLayer; } set { if (!string.IsNullOrEmpty(value)) { py2D.TwoDNodesLayer = value; } } }

        public string EdgeLayer { get { return py2D.EdgeLayer; } set { if (!string.IsNullOrEmpty(value)) { py2D.EdgeLayer = value; } } }

        /// <summary>
        /// Besides being non-empty, the value must differ from TwoDNodesLayer as read at assignment
        /// time. If this is set before TwoDNodesLayer, the comparison uses the old node layer name.
        /// </summary>
        public string ElevationLayer { get { return py2D.ElevationLayer; } set { if (!string.IsNullOrEmpty(value) && value != TwoDNodesLayer) { py2D.ElevationLayer = value; } } }

        public string BreaklineLayer { get { return py2D.BreaklineLayer; } set { if (!string.IsNullOrEmpty(value)) { py2D.BreaklineLayer = value; } } }

        public string DEMLayer { get { return py2D.DEMLayer; } set { if (!string.IsNullOrEmpty(value)) { py2D.DEMLayer = value; } } }

        /// <summary>
        /// When true, ValidateInputs requires DEMLayer to resolve, and addReferLayers also
        /// activates BreaklineLayer.
        /// </summary>
        public bool UseBreaklines { get; set; }

        /// <summary>
        /// When true, ValidateInputs requires DEMLayer to resolve to a grid layer.
        /// </summary>
        public bool UseDEMElevation { get; set; }

        /// <summary>
        /// Reads and writes go straight through to the base class's EntitiesFromScript list.
        /// </summary>
        public List<PyEntity> BoundingPolygons { get { return EntitiesFromScript; } set { EntitiesFromScript = value; } }

        /// <summary>
        /// Backing store for all seven layer-name properties above.
        /// </summary>
        private Py2DLayerSettings py2D = new Py2DLayerSettings();

        #endregion Properties

        #region Fields

        /// <summary>
        /// Used as a set of cell uids filled by AddCellAtObstruction. IsAtObstruction looks only at
        /// the keys.
        /// </summary>
        private Dictionary<long, int> cellsByObstruction = new Dictionary<long, int>();

        /// <summary>
        /// Filled by ValidateInputs with every 2D node shape id and trimmed by RemoveOneNode.
        /// Round2Dcells later replaces it with all cell ids, so TwoDNodes returns cell ids after
        /// that call.
        /// </summary>
        private List<long> uids;

        /// <summary>
        /// Copied from EntitiesFromGUI once SetEntities has succeeded during validation.
        /// </summary>
        internal List<long> SelectedBoundingPolygons;

        /// <summary>
        /// Recreated with a case-insensitive comparer on each ExecuteCore and cleared in Finish.
        /// </summary>
        internal Dictionary<string, int> Links1D;

        /// <summary>
        /// Stays null unless UseDEMElevation or UseBreaklines is on and DEMLayer names a grid
        /// layer.
        /// </summary>
        internal TGIS_LayerPixel lyrDEM;

        internal TGIS_LayerVector lyrBounding;

        internal TGIS_LayerVector lyr2DNodes;

        internal TGIS_LayerVector lyr2D;

        /// <summary>
        /// Looked up by object type name in addReferLayers. DeleteJunction removes shapes from it.
        /// </summary>
        internal TGIS_LayerVector lyrJunction;

        internal TGIS_LayerVector lyrConduit;

        /// <summary>
        /// Digit count used when rounding cell coordinates: 8 for a geographic coordinate system, 5
        /// otherwise.
        /// </summary>
        private int decimalNumber;

        /// <summary>
        /// Highest cell uid present at validation. Any cell with a uid at or below it existed
        /// before this run (see IsOldCell).
        /// </summary>
        private long last2DCellUid;

        /// <summary>
        /// Smallest positive "Resolution" found by getMixResolution. It keeps its current value
        /// when no positive resolution exists.
        /// </summary>
        private double minResolution = 0.1;

        /// <summary>
        /// Maps a directional bounding polygon uid to half the average area of the cells added for
        /// it.
        /// </summary>
        private Dictionary<long, double> areaThreshold = new Dictionary<long, double>();

        #endregion Fields

        #region Constructor

        /// <summary>
        /// The mesh builder is taken from the main form here and used for every layer lookup and
        /// for the mesh run itself.
        /// </summary>
        internal Py2DCreateMesh()
        {
            Title = Localizer2.GetLocalizedString("1709");

            Tool2D = mainForm.GetMeshBuilder();
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Zeroes the four counters that the Log methods and DirectionMeshReport print. Those
        /// methods therefore report totals since the last reset.
        /// </summary>
        internal void ResetCounts()
        {
            cellAdded =
            nodeAdded =
            cellDeleted =
            nodeDeleted = 0;
        }

        /// <summary>
        /// The count is raised before the delete call and is later printed by the log and report
        /// methods.
        /// </summary>
        internal void DeleteJunction(long Uid)
        {
            nodeDeleted++;
            lyrJunction.Delete(Uid);
        }

        internal void DeleteCell(long Uid)
        {
            cellDeleted++;
            lyr2D.Delete(Uid);
        }

        /// <summary>
        /// Lets the caller record junctions it created elsewhere. times defaults to 1.
        /// </summary>
        internal void AddNodeAdded(int times = 1)
        {
            nodeAdded += times;
        }

        /// <summary>
        /// Counts the cell before AddShape's result is checked, then adds the shape to lyr2D. In
        /// directional mode with a polygon uid above zero, it maps the new cell to that polygon and
        /// adds the cell's area and count for CalcCellAreaSum.
        /// </summary>
        internal TGIS_Shape AddCell(TGIS_Shape shape)
        {
            cellAdded++;
            TGIS_Shape addedShape = lyr2D.AddShape(shape, false);
            if (IsDirectionalMesh && addedShape != null && DirectionalBoundingPolygonUid > 0)
            {
                DirectionalCells[addedShape.Uid] = new MeshBuilder.IdPair(addedShape.Uid, DirectionalBoundingPolygonUid);
                cellAreaSum += addedShape.Area();
                cellCount++;
            }
            return addedShape;
        }

        /// <summary>
        /// Starts a directional pass by zeroing the area sum and count and turning directional
        /// recording on in AddCell. The caller supplies DirectionalBoundingPolygonUid.
        /// </summary>
        internal void ResetCellAreaSum()
        {
            cellAreaSum = 0;
            cellCount = 0;
            IsDirectionalMesh = true;
        }

        /// <summary>
        /// Stores half the average cell area under the current polygon uid. Example: 4 cells
        /// totalling 200 give an average of 50 and a threshold of 25. With no cells nothing is
        /// stored, so the threshold lookups return 0.
        /// </summary>
        internal void CalcCellAreaSum()
        {
            if (cellCount > 0)
            {
                double halfAverage = cellAreaSum / cellCount / 2;
                areaThreshold[DirectionalBoundingPolygonUid] = halfAverage;
            }
        }

        /// <summary>
        /// Returns the threshold for the current directional polygon, or 0 when the uid is not
        /// above zero or no threshold was stored.
        /// </summary>
        internal double GetCellAreaThareshold()
        {
            double areaLimit;
            if (DirectionalBoundingPolygonUid > 0 && areaThreshold.TryGetValue(DirectionalBoundingPolygonUid, out areaLimit))
            {
                return areaLimit;
            }

            return 0;
        }

        /// <summary>
        /// Resolves the polygon through DirectionalCells. A cell that was not recorded gets -1 and
        /// therefore a threshold of 0.
        /// </summary>
        internal double GetCellAreaThareshold(long cellUid)
        {
            long polygonUid = GetDirectionalBoundingPolygonUid(cellUid);
            double areaLimit;
            if (polygonUid > 0 && areaThreshold.TryGetValue(polygonUid, out areaLimit))
            {
                return areaLimit;
            }

            return 0;
        }

        /// <summary>
        /// True only for cells that AddCell recorded while directional mode was on.
        /// </summary>
        internal bool IsDirectionalMeshCell(long cellUid)
        {
            return DirectionalCells.ContainsKey(cellUid);
        }

        /// <summary>
        /// The pair's second value is the bounding polygon uid. -1 marks an unrecorded cell.
        /// </summary>
        internal long GetDirectionalBoundingPolygonUid(long cellUid)
        {
            MeshBuilder.IdPair cell;
            if (DirectionalCells.TryGetValue(cellUid, out cell))
            {
                return cell.GetSecond();
            }

            return -1;
        }

        /// <summary>
        /// Creates an empty polygon in lyr2D for the caller to fill. If the first attempt yields
        /// null, it retries with the layer's default dimension. Only a successful creation is
        /// counted, and the cell is not entered in DirectionalCells.
        /// </summary>
        internal TGIS_Shape AddCell()
        {
            TGIS_Shape shape = lyr2D.CreateShape(TGIS_ShapeType.Polygon);

            if (shape == null)
            {
                shape = lyr2D.CreateShape(TGIS_ShapeType.Polygon, lyr2D.DefaultDimension);
            }

            if (shape != null)
            {
                cellAdded++;
            }
            return shape;
        }

        /// <summary>
        /// Writes to logBuilder rather than through Log, and only when cells were deleted. A
        /// deleted-junction line is added only if junctions were deleted as well.
        /// </summary>
        internal void LogAfterCreatePartialMesh()
        {
            if (cellDeleted > 0)
            {
                string format = Localizer2.GetLocalizedString("1888");
                if (nodeDeleted > 0)
                {
                    logBuilder.AppendLine(string.Format(format, nodeDeleted, AppConstants.ToolbarLabels()[1]));
                }
                logBuilder.AppendLine(string.Format(format, cellDeleted, Localizer2.GetLocalizedString("790")));
            }
        }

        /// <summary>
        /// Prints the net junction count. Example: 120 added and 20 deleted log 100.
        /// </summary>
        internal void LogAfterCreateJunctions()
        {
            Log(string.Format(Localizer2.GetLocalizedString("1893"), nodeAdded - nodeDeleted, AppConstants.ToolbarLabels()[1]));
        }

        /// <summary>
        /// Logs cells added and deleted only when either count is nonzero.
        /// </summary>
        internal void LogAfterCheckingEdge()
        {
            if (cellDeleted > 0 || cellAdded > 0)
            {
                Log(string.Format(Localizer2.GetLocalizedString("1890"), cellAdded, cellDeleted));
            }
        }

        /// <summary>
        /// Logs only when cells were deleted. Added cells alone produce no line.
        /// </summary>
        internal void LogAfterCuttingObstruction()
        {
            if (cellDeleted > 0)
            {
                Log(string.Format(Localizer2.GetLocalizedString("10960"), cellAdded, cellDeleted));
            }
        }

        /// <summary>
        /// Logs cells added and deleted only when either count is nonzero.
        /// </summary>
        internal void LogAfterCheckingMultiparts()
        {
            if (cellDeleted > 0 || cellAdded > 0)
            {
                Log(string.Format(Localizer2.GetLocalizedString("10961"), cellAdded, cellDeleted));
            }
        }

        /// <summary>
        /// Returns null when no junctions were added or deleted, even if cell counts changed.
        /// Otherwise it builds a heading, then deleted lines, then added lines, each only for a
        /// nonzero count.
        /// </summary>
        internal string DirectionMeshReport()
        {
            if (nodeAdded <= 0 && nodeDeleted <= 0)
            {
                return null;
            }
            StringBuilder report = new StringBuilder();

            string format = Localizer2.GetLocalizedString("1888");
            report.AppendLine(Localizer2.GetLocalizedString("1937"));
            if (nodeDeleted > 0)
            {
                report.AppendLine(string.Format(format, nodeDeleted, AppConstants.ToolbarLabels()[1]));
            }
            if (cellDeleted > 0)
            {
                report.AppendLine(string.Format(format, cellDeleted, Localizer2.GetLocalizedString("790")));
            }
            if (nodeAdded > 0)
            {
                report.AppendLine(string.Format(Localizer2.GetLocalizedString("1893"), nodeAdded, AppConstants.ToolbarLabels()[1]));
            }
            if (cellAdded > 0)
            {
                report.AppendLine(string.Format(Localizer2.GetLocalizedString("1893"), cellAdded, Localizer2.GetLocalizedString("790")));
            }

            return report.ToString();
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure returns false. The order is: 2D
        /// enabled, cell layer, bounding layer, optional DEM, node layer, a non-empty node list,
        /// then activation of every collected layer. Only after all of these pass are the
        /// coordinate and selection state captured.
        /// </summary>
        protected override bool ValidateInputs()
        {
            List<TGIS_Layer> list = new List<TGIS_Layer>();

            if (!Tool2D.IsEnabled)
            {
                HandleError("2D modeling is not enabled.");
                return false;
            }

            if (!Tool2D.TryGetCellLayer(out lyr2D))
            {
                return false;
            }
            if (!Tool2D.TryGetBoundingLayer(out lyrBounding))
            {
                return false;
            }
            list.Add(lyrBounding);

            // Reset so a DEM from an earlier run is not kept when neither option asks for one.
            lyrDEM = null;
            if (UseDEMElevation || UseBreaklines)
            {
                if (!mainForm.GetTransectManager().TryGetGridLayer(DEMLayer, out lyrDEM))
                {
                    string text = "\r\n" + Localizer2.GetLocalizedString("10853");
                    HandleError(string.Format(TransectManager2.GetErrorPrefix() + text, DEMLayer));
                    return false;
                }
                list.Add(lyrDEM);
            }

            if (!Tool2D.TryGetPointsLayer(out lyr2DNodes))
            {
                return false;
            }
            list.Add(lyr2DNodes);

            // Snapshot of node ids. An empty node layer stops validation with a message naming
            // TwoDNodesLayer.
            uids = AppHelpers.GetAllShapeIds(lyr2DNodes);
            if (uids == null || uids.Count == 0)
            {
                HandleError(string.Format(Localizer2.GetLocalizedString("1883"), TwoDNodesLayer));
                return false;
            }

            // Adds the junction, conduit and optional obstruction, breakline, edge and elevation
            // layers so they are activated together.
            addReferLayers(list);

            if (!monitor.ActivateLayerList(lyr2DNodes, list))
            {
                return false;
            }

            // Captured before any mesh change, so last2DCellUid separates pre-existing cells from
            // new ones.
            setDecimalNumber(lyr2D.CS);
            last2DCellUid = lyr2D.GetLastUid();

            if (!SetEntities(lyrBounding))
            {
                return false;
            }
            SelectedBoundingPolygons = EntitiesFromGUI;

            coordinateSystem = lyr2D.CS;

            // isDegree selects the geographic branches in the surrounding-cell search and in
            // polygon buffering.
            isDegree = lyr2D.CS is TGIS_CSGeographicCoordinateSystem;
            return true;
        }

        /// <summary>
        /// Removes the first matching id from the current uids list.
        /// </summary>
        internal void RemoveOneNode(long id)
        {
            uids.Remove(id);
        }

        /// <summary>
        /// Each layer is fetched by name and cast explicitly, so a non-vector layer under one of
        /// these names throws. The obstruction name comes from the mesh builder rather than from
        /// the ObstructionLayer property.
        /// </summary>
        private void addReferLayers(List<TGIS_Layer> lstLyrs)
        {
            lyrJunction = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
            lstLyrs.Add(lyrJunction);

            lyrConduit = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
            lstLyrs.Add(lyrConduit);

            TGIS_LayerVector l;
            if (!string.IsNullOrEmpty(mainForm.GetMeshBuilder().GetObstructionLayerName()))
            {
                l = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(mainForm.GetMeshBuilder().GetObstructionLayerName());
                lstLyrs.Add(l);
            }
            if (UseBreaklines && !string.IsNullOrEmpty(BreaklineLayer))
            {
                l = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(BreaklineLayer);
                lstLyrs.Add(l);
            }
            if (!string.IsNullOrEmpty(EdgeLayer))
            {
                l = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(EdgeLayer);
                lstLyrs.Add(l);
            }
            if (!string.IsNullOrEmpty(ElevationLayer))
            {
                l = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(ElevationLayer);
                lstLyrs.Add(l);
            }
        }

        /// <summary>
        /// Fresh link collections are created before each run because Finish clears them. The
        /// builder's result is kept in done for Finish.
        /// </summary>
        protected override void ExecuteCore()
        {
            Links1D = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            lstConduits = new List<MeshBuilder.ConduitLink>();
            done = Tool2D.GenerateMesh(this, EntitiesFromGUI);
        }

        /// <summary>
        /// Clears per-run collections and layer references before the base finish. Command states
        /// are refreshed only after a successful run and only when already on the form's thread.
        /// </summary>
        protected override void Finish()
        {
            lstConduits?.Clear();
            Links1D?.Clear();
            cellsByObstruction?.Clear();

            lyr2D = null;
            lyrBounding = null;
            lyr2DNodes = null;
            lyrJunction = null;
            lyrConduit = null;
            lyrDEM = null;

            base.Finish();

            if (done && !mainForm.InvokeRequired)
            {
                mainForm.MapPanel.RefreshCommandStatesFromForm();
            }
        }

        /// <summary>
        /// For each collected link, creates a conduit, registers it under its ID in the project
        /// list for its object type, copies the default conduit properties, and then overwrites
        /// selected Data slots. Numbers are written with ToString, which follows the current
        /// culture.
        /// </summary>
        internal void AddConduitsToProject()
        {
            int i = 0;
            for (; i < lstConduits.Count; i++)
            {
                TLink newLink = new TLink(8 /*CONDUIT*/);
                newLink.ID = lstConduits[i].ConduitId; //<ID >
                mainForm.imethod_0().Lists[newLink.ObjType].Add(newLink.ID, newLink);//<Link sheet>
                AppHelpers.CopyStringArray(mainForm.imethod_0().DefProp[newLink.ObjType].Data, newLink.Data);// <Default properties for conduits>
                newLink.Node1 = lstConduits[i].StartNode;
                newLink.Node2 = lstConduits[i].EndNode;
                newLink.Data[5] = lstConduits[i].Depth.ToString();
                newLink.Data[17] = lstConduits[i].Roughness.ToString();
                newLink.Data[18] = lstConduits[i].Span.ToString();
                newLink.Data[16] = "RECT_OPEN";//XSection.Shape
                newLink.Data[6] = lstConduits[i].MaxValue.ToString();
                newLink.Data[14] = lstConduits[i].Flow.ToString();
                newLink.Data[4] = "2D";
                newLink.Data[19] = "2";
            }
        }

        /// <summary>
        /// Geographic coordinates get more digits than projected ones because a degree covers a
        /// much larger ground distance than a projected unit.
        /// </summary>
        internal void setDecimalNumber(TGIS_CSCoordinateSystem csm)
        {
            if (csm is TGIS_CSGeographicCoordinateSystem)
            {
                decimalNumber = 8;
            }
            else
            {
                decimalNumber = 5;
            }
        }

        /// <summary>
        /// Fails only above 1,500,000 links. Exactly 1,500,000 passes.
        /// </summary>
        internal bool CheckMaxLinks()
        {
            if (lstConduits.Count > 1500000)
            {
                HandleError(string.Format(Localizer2.GetLocalizedString("1896"), lstConduits.Count));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies only to a full mesh. Example: minEl 10 and maxEl 30 give MinVal 20, MinValEx 10,
        /// MaxVal 30 and MaxValEx 20.0001.
        /// </summary>
        internal void SetRender(double minEl, double maxEl)
        {
            if (!SelectedOnly)
            {
                double num = (minEl + maxEl) / 2.0;
                lyr2D.Params.Render.MinVal = num;
                lyr2D.Params.Render.MinValEx = minEl;
                lyr2D.Params.Render.MaxVal = maxEl;
                lyr2D.Params.Render.MaxValEx = num + 0.0001;
            }
        }

        /// <summary>
        /// For each outlet point, finds its shape by id and the cell covering its location. It then
        /// writes that cell's JunName into the shape's "Outlet" attribute. Missing shapes and
        /// points outside every cell are skipped. A null or empty list returns before any layer is
        /// touched.
        /// </summary>
        internal void ReconnectSubOutlet(List<NodePoint> subOutlet)
        {
            if (subOutlet == null || subOutlet.Count == 0)
            {
                return;
            }
            TGIS_LayerVector outletLayer = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
            ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("7022"), subOutlet.Count, false);
            List<TField> fields = LayerFieldConfig.GetFieldsByAttribute(outletLayer, "Outlet");
            for (int i = 0; i < subOutlet.Count; i++)
            {
                progress.Increment(0);
                TGIS_Shape outletShape = outletLayer.GetShape(subOutlet[i].Id);
                if (outletShape == null)
                {
                    continue;
                }
                outletShape = outletShape.MakeEditable();
                TGIS_Shape rtNode = AppHelpers.FindShapeAtPoint(lyr2D, subOutlet[i].Location);
                if (rtNode == null)
                {
                    continue;
                }
                rtNode = rtNode.MakeEditable();
                string rtLink = AppHelpers.GetShapeFieldString(rtNode, "JunName");
                mainForm.SetShapeAttribute(outletShape, "Outlet", rtLink, true, fields, false);
            }
            progress.Finish();
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries not yet visited. A link is dropped
        /// when both end cells are known and complex and its Slope is below the smaller reference
        /// length. Example: lengths 4 and 6 with Slope 3 remove it. The link is also taken out of
        /// both cells' lists.
        /// </summary>
        internal void RemoveNarrowConduits(Dictionary<string, MeshBuilder.CellShape> cells)
        {
            double dblMinArea;
            MeshBuilder.ConduitLink conduit;
            MeshBuilder.CellShape cell1;
            MeshBuilder.CellShape cell2;
            int removed = 0;
            for (int i = lstConduits.Count - 1; i >= 0; i--)
            {
                conduit = lstConduits[i];
                cells.TryGetValue(conduit.StartNode, out cell1);
                cells.TryGetValue(conduit.EndNode, out cell2);
                if (cell1 != null && cell2 != null)
                {
                    dblMinArea = Math.Min(cell1.GetReferenceLength(), cell2.GetReferenceLength());
                    if (conduit.Slope < dblMinArea && cell1.IsComplex() && cell2.IsComplex())
                    {
                        removed++;
                        lstConduits.RemoveAt(i);
                        cell1.GetConduits().Remove(conduit);
                        cell2.GetConduits().Remove(conduit);
                    }
                }
            }
        }

        /// <summary>
        /// Rounds every cell on a full mesh. In selected-only mode it rounds new cells and
        /// surrounding cells only, which needs surroundingCells from InitBoundingPolygon. This call
        /// replaces uids with cell ids.
        /// </summary>
        internal void Round2Dcells()
        {
            uids = AppHelpers.GetAllShapeIds(lyr2D);
            for (int i = 0; i < uids.Count; i++)
            {
                if (!SelectedOnly || !IsOldCell(uids[i]) || surroundingCells.ContainsKey(uids[i]))
                {
                    ShapeExtensions.RoundCoordinates(lyr2D.GetShape(uids[i]).MakeEditable(), decimalNumber, false);
                }
            }
        }

        internal bool IsSurroundingCell(long uid)
        {
            return surroundingCells.ContainsKey(uid);
        }

        internal void RoundShape(TGIS_Shape shape)
        {
            ShapeExtensions.RoundCoordinates(shape, decimalNumber, false);
        }

        internal bool IsAtObstruction(long uid)
        {
            return cellsByObstruction.ContainsKey(uid);
        }

        internal void AddCellAtObstruction(long uid)
        {
            cellsByObstruction[uid] = 8;
        }

        internal void AddConduit(MeshBuilder.ConduitLink link)
        {
            lstConduits.Add(link);
        }

        /// <summary>
        /// Adds each collected conduit id not already present. The dictionary's own comparer
        /// decides what counts as a duplicate.
        /// </summary>
        internal void AddConduitsToList(Dictionary<string, int> names)
        {
            foreach (var condit in lstConduits)
            {
                if (!names.ContainsKey(condit.ConduitId))
                {
                    names.Add(condit.ConduitId, 8);
                }
            }
        }

        /// <summary>
        /// Relies on uids growing, so any id at or below the validation-time last uid is
        /// pre-existing.
        /// </summary>
        internal bool IsOldCell(long id)
        {
            return id <= last2DCellUid;
        }

        /// <summary>
        /// Merges the chosen polygons into selectedBoundingPolygon. In selected-only mode it also
        /// merges all bounding shapes as the full extent, falling back to the selection if that
        /// merge fails. Resolution must exist, and the small-cell area must be set before
        /// getBoundingPolygon because the obstruction buffer reads it.
        /// </summary>
        internal bool InitBoundingPolygon(List<long> boundingPolygons)
        {
            if (!Tool2D.CombineShapes(lyrBounding, boundingPolygons, out selectedBoundingPolygon))
            {
                return false;
            }
            TGIS_Shape fullBoundingPolygon = selectedBoundingPolygon;

            if (SelectedOnly)
            {
                List<long> all = AppHelpers.GetAllShapeIds(lyrBounding);
                if (Tool2D.CombineShapes(lyrBounding, all, out TGIS_Shape combinedShape))
                {
                    fullBoundingPolygon = combinedShape;
                }
            }

            if (!getMixResolution())
            {
                return false;
            }

            calculateSmall2DCellArea(fullBoundingPolygon, lyr2DNodes);

            Bounding = getBoundingPolygon(fullBoundingPolygon);

            // Directional state is reset for the new run. AddCell records nothing until
            // ResetCellAreaSum is called.
            DirectionalBoundingPolygonUid = -1;
            IsDirectionalMesh = false;
            DirectionalCells.Clear();
            areaThreshold.Clear();

            // Exposed as JunctionNameRoot: the next junction id with its final character removed.
            root = mainForm.imethod_0().IDPrefix[4] /*Junction*/.GetNextId(1);
            root = root.Substring(0, root.Length - 1);

            return true;
        }

        /// <summary>
        /// Scans "Resolution" on every bounding shape. The minimum is taken over positive values
        /// only and the maximum over all values. Example: 0, 5 and 2 give min 2 and max 5. With no
        /// positive value it returns false and mesh setup stops, though maxResolution is still
        /// updated.
        /// </summary>
        private bool getMixResolution()
        {
            double res, min = double.MaxValue, max = 0;
            bool hasRes = false;
            List<long> ids;
            ids = AppHelpers.GetAllShapeIds(lyrBounding);
            for (int i = 0; i < ids.Count; i++)
            {
                res = AppHelpers.GetShapeFieldDouble(lyrBounding.GetShape(ids[i]).MakeEditable(), "Resolution"/*Resolution*/);
                if (res > 0 && res < min)
                {
                    hasRes = true;
                    min = res;
                }
                if (res > max)
                {
                    max = res;
                }
            }
            if (hasRes)
            {
                minResolution = min;
            }
            maxResolution = max;

            return hasRes;
        }

        /// <summary>
        /// In selected-only mode the grown selection is kept as ClipPolygon. Its extent rectangle
        /// is then buffered, by 2×maxResolution when known or else a tenth of the extent width, and
        /// intersected with the full polygon. Example: width 500 and no resolution give a buffer of
        /// 50. If the intersection is smaller than ClipPolygon, the buffered rectangle is used
        /// instead.
        /// </summary>
        private TGIS_ShapePolygon getBoundingPolygon(TGIS_Shape polygon)
        {
            TGIS_ShapePolygon bounding;
            if (SelectedOnly)
            {
                bounding = getSelectedBoundingPolygon();
                ClipPolygon = new TGIS_ShapePolygon();
                ClipPolygon.CopyGeometry(bounding);
                var extentPolygon = ExtentExtensions.ToPolygon(bounding.Extent);
                double buffer = (bounding.Extent.XMax - bounding.Extent.XMin) / 10;

                if(maxResolution > 0)
                {
                    buffer = maxResolution * 2;
                }
                var bufferedBounding = AppHelpers.SharedTopology().MakeBuffer(extentPolygon, buffer) as TGIS_ShapePolygon;

                if (bufferedBounding != null)
                {
                    bounding = (TGIS_ShapePolygon)ShapeExtensions.Intersect(AppHelpers.SharedTopology(), bufferedBounding, polygon, true);

                    if (ClipPolygon.Area() > bounding.Area())
                        bounding = bufferedBounding;
                }
            }
            else
            {
                // A full mesh uses the merged selection directly, and no clip polygon applies.
                bounding = (TGIS_ShapePolygon)selectedBoundingPolygon;
                ClipPolygon = null;
            }

            return bounding;
        }

        /// <summary>
        /// Works on a copy so selectedBoundingPolygon itself is not enlarged by the surrounding
        /// cells.
        /// </summary>
        private TGIS_ShapePolygon getSelectedBoundingPolygon()
        {
            TGIS_ShapePolygon bounding = new TGIS_ShapePolygon();
            bounding.CopyGeometry(selectedBoundingPolygon);

            addSurroundingCells(bounding);
            ShapeExtensions.RemoveSmallRings(bounding, 0.01, AppHelpers.SharedTopology().Tolerance);

            return bounding;
        }

        /// <summary>
        /// Rebuilds the three surrounding-cell dictionaries on every call. Candidate cells come
        /// either from a buffered search, or, for projected coordinates, from a search around the
        /// bounding extended with nearby obstructions and buffered by minResolution. The candidates
        /// are unioned into bounding, and a second search around the enlarged shape yields the
        /// surrounding cells.
        /// </summary>
        private void addSurroundingCells(TGIS_ShapePolygon bounding)
        {
            lstSurroundingCells = new Dictionary<string, MeshBuilder.CellShape>(StringComparer.InvariantCultureIgnoreCase);
            surroundingCells = new Dictionary<long, MeshBuilder.CellShape>();
            OuterCellJuntionLocations = new Dictionary<string, TGIS_Point>();
            using (var quadTree = new ShapeQuadTree(lyr2D, 0d))
            {
                List<long> cells;
                if (isDegree)
                {
                    cells= GetSurroundingCells(quadTree, bounding);
                }
                else
                {
                    var obstructionIncludedBounding = new TGIS_ShapePolygon();
                    obstructionIncludedBounding.CopyGeometry(bounding);
                    addSurroundingObstructions(obstructionIncludedBounding, isDegree);
                    var bufferedBounding = AppHelpers.SharedTopology().MakeBuffer(obstructionIncludedBounding, minResolution) as TGIS_ShapePolygon;
                    if (bufferedBounding != null)
                    {
                        cells = GetCellsInsidePolygon(quadTree, bufferedBounding);
                    }
                    else 
                    {
                        cells = GetSurroundingCells(quadTree, bounding);
                    }
                }
                
               

                // With no candidates, bounding stays unchanged and the dictionaries stay empty.
                if (cells.Count > 0)
                {
                    string cellName;
                    TGIS_Shape cellShape;
                    TGIS_ShapePolygon cellPolygon;
                    TGIS_Shape juncShape;
                    TGIS_Shape combinedSurronding = new TGIS_ShapePolygon();
                    combinedSurronding.CopyGeometry(bounding);
                    for (int i = 0; i < cells.Count; i++)
                    {
                        cellShape = lyr2D.GetShape(cells[i]);
                        cellShape = cellShape.MakeEditable();
                        if ((cellPolygon = (cellShape as TGIS_ShapePolygon)) != null)
                        {
                            cellName = AppHelpers.GetShapeFieldString(cellShape, "JunName"/*JunName*/);
                            // A junction location is remembered only when it lies inside its own
                            // cell. Add throws if two candidate cells share a JunName.
                            juncShape = mainForm.gclass27_0.method_61(cellName);
                            if (juncShape != null)
                            {
                                var juncLoc = juncShape.GetPoint(0, 0);
                                if (TGIS_Utils.GisIsPointInsidePolygon(juncLoc, cellPolygon))
                                {
                                    OuterCellJuntionLocations.Add(cellName, juncLoc);
                                }
                            }
                        }
                        combinedSurronding = ShapeExtensions.Union(combinedSurronding, cellShape, null);
                    }
                    bounding.CopyGeometry(combinedSurronding);
                    // The second search also picks up the ring of cells touching the merged
                    // candidates.
                    cells = GetSurroundingCells(quadTree, bounding);
                    if (cells.Count > 0)
                    {
                        for (int i = 0; i < cells.Count; i++)
                        {
                            cellShape = lyr2D.GetShape(cells[i]);
                            cellShape = cellShape.MakeEditable();
                            MeshBuilder.CellShape cell = new MeshBuilder.CellShape(cellShape, mainForm.imethod_0().UnitSystem);
                            // Add throws on a duplicate JunName, compared case-insensitively.
                            lstSurroundingCells.Add(cell.JunName, cell);
                            surroundingCells[cellShape.Uid] = cell;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deleted junctions are dropped so that RestoreJunctionLocationForOuterCells no longer
        /// moves a node to their saved points.
        /// </summary>
        internal void RemoveJunctionLocationForOuterCells(Dictionary<string, int> junctionsDeleted)
        {
            foreach (var junction in junctionsDeleted.Keys)
            {
                if (OuterCellJuntionLocations.ContainsKey(junction))
                {
                    OuterCellJuntionLocations.Remove(junction);
                }
            }
        }

        /// <summary>
        /// For each saved point, finds the cell now covering it and moves the junction named by
        /// that cell's JunName back to the point. Points outside every cell are skipped, and a null
        /// dictionary means no surrounding cells were collected.
        /// </summary>
        internal void RestoreJunctionLocationForOuterCells()
        {
            if (OuterCellJuntionLocations == null)
            {
                return;
            }
            TNode node;
            TGIS_Shape cellShape;
            TGIS_Point location;
            using (var quadTree = new ShapeQuadTree(lyr2D, 0d))
            {
                foreach (var junctionPair in OuterCellJuntionLocations)
                {
                    location = junctionPair.Value;
                    cellShape = quadTree.GetShapeAtPoint(location);
                    if (cellShape != null)
                    {
                        node = mainForm.imethod_0().GetNodeInList(4 /*JUNCTIONS*/, AppHelpers.GetShapeFieldString(cellShape, "JunName"/*JunName*/));
                        if (node != null)
                        {
                            node.X = location.X;
                            node.Y = location.Y;
                            node.SaveShape();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the intersecting ids first, then appends contained ids not already seen.
        /// dicCells serves only as a seen-set.
        /// </summary>
        internal List<long> GetCellsInsidePolygon(ShapeQuadTree quadTree, TGIS_ShapePolygon bounding)
        {
            List<long> cells, cells2;
            var dicCells = new Dictionary<long, int>();

            cells = quadTree.FindIntersectingIds(bounding, false, null);
            if (cells.Count > 0)
            {
                for (int j = 0; j < cells.Count; j++)
                {
                    if (!dicCells.ContainsKey(cells[j]))
                    {
                        dicCells[cells[j]] =8;
                    }
                }
            }
            cells2 = quadTree.FindContainedIds(bounding, null);
            if (cells2.Count > 0)
            {
                for (int j = 0; j < cells2.Count; j++)
                {
                    if (!dicCells.ContainsKey(cells2[j]))
                    {
                        cells.Add(cells2[j]);
                        dicCells[cells2[j]] = 8;
                    }
                }
            }
            return cells;
        }

        /// <summary>
        /// Buffers the polygon, using the geographic rule when isDegree is set, then returns the
        /// intersecting cell ids.
        /// </summary>
        internal List<long> GetSurroundingCells(ShapeQuadTree quadTree, TGIS_ShapePolygon bounding)
        {
            var bounding2 = MeshBuilder.BufferPolygon(bounding, isDegree);
            return quadTree.FindIntersectingIds(bounding2, false, null);
        }

        /// <summary>
        /// Without an obstruction layer the bounding is left unchanged. Obstructions near the
        /// buffered bounding are unioned in list order whenever they intersect the shape merged so
        /// far. The result is then cut back to a buffer of the original bounding, so only the
        /// nearby parts of the obstructions remain.
        /// </summary>
        private void addSurroundingObstructions(TGIS_ShapePolygon bounding, bool isDegree)
        {
            if (!Tool2D.TryGetObstructionLayer(out TGIS_LayerVector obstruction))
                return;

            var bounding2 = MeshBuilder.BufferPolygon(bounding, isDegree);

            using (var quadTree = new ShapeQuadTree(obstruction, 0d))
            {
                var cells = GetCellsInsidePolygon(quadTree, bounding2);
                if (cells.Count > 0)
                {
                    bool combined = false;
                    TGIS_Shape combinedObstruction = new TGIS_ShapePolygon();
                    combinedObstruction.CopyGeometry(bounding);
                    for (int i = 0; i < cells.Count; i++)
                    {
                        TGIS_Shape cell = obstruction.GetShape(cells[i]);
                        cell = cell.MakeEditable();
                        if (AppHelpers.SharedTopology().Combine(combinedObstruction, cell, TGIS_TopologyCombineType.Intersection) != null)
                        {
                            combinedObstruction = ShapeExtensions.Union(combinedObstruction, cell, null);
                            combined = true;
                        }
                    }
                    if (combined)
                    {
                        double buffer;
                        // Example: a small-cell area of 50 gives a buffer of √100 = 10.
                        if (smallCellArea > 0)
                        {
                            buffer = Math.Sqrt(smallCellArea * 2);
                        }
                        else
                        {
                            buffer = isDegree ? 0.0001 : 5;
                        }

                        TGIS_Shape bufferShape = AppHelpers.SharedTopology().MakeBuffer(bounding, buffer);
                        if (bufferShape != null)
                        {
                            bufferShape = combinedObstruction.Intersection(bufferShape, true);
                            if (bufferShape != null)
                            {
                                combinedObstruction = bufferShape;
                            }
                        }
                        bounding.CopyGeometry(combinedObstruction);
                    }
                }
            }

        }

        /// <summary>
        /// Returns the selected polygon's uid only in selected-only mode when the builder classes
        /// it as directional. Otherwise the list is empty.
        /// </summary>
        internal List<long> GetDirectionalMesh()
        {
            var selected = new List<long>();
            if (SelectedOnly && mainForm.GetMeshBuilder().IsDirectionalBoundary(selectedBoundingPolygon))
            {
                selected.Add(selectedBoundingPolygon.Uid);
            }
            return selected;
        }

        /// <summary>
        /// Divides the polygon area by the number of nodes whose ids fall in its extent rectangle,
        /// then halves the result. Example: area 10,000 with 50 nodes gives 200 per node and 100. A
        /// non-polygon or a node-free extent leaves 0.
        /// </summary>
        private void calculateSmall2DCellArea(TGIS_Shape fullBoundingPolygon, TGIS_LayerVector lyrPoints)
        {
            smallCellArea = 0;
            if (fullBoundingPolygon is TGIS_ShapePolygon bounding)
            {
                var widith = fullBoundingPolygon.Area();
                int nodeCount = 0;
                nodeCount = VectorLayerExtensions.GetShapeIdsInExtent(lyrPoints, bounding.Extent).Count;
                if (nodeCount > 0)
                {
                    var nodeArea = widith / nodeCount;
                    smallCellArea = nodeArea / 2;
                }
            }
        }

        /// <summary>
        /// Example: the default minResolution of 0.1 gives 0.05.
        /// </summary>
        internal double GetSmallCellAreaThreshold()
        {
            return minResolution  / 2;
        }

        /// <summary>
        /// Returns the line's intersection with Bounding, or the line unchanged when no bounding
        /// has been set.
        /// </summary>
        internal TGIS_Shape ClipEdgeLine(TGIS_Shape shpEdgeLine)
        {
            if (Bounding != null)
            {
                shpEdgeLine = AppHelpers.SharedTopology().Combine(shpEdgeLine, Bounding, TGIS_TopologyCombineType.Intersection);
            }
            return shpEdgeLine;
        }

        internal void AddSpecialCell(long uid)
        {
            specialCells[uid] = 8;
        }

        internal bool IsSpecialCell(long uid)
        {
            return specialCells.ContainsKey(uid);
        }

        /// <summary>
        /// Returns false and logs nothing when no cells or junctions were deleted. Otherwise it
        /// logs a blank line, a heading and a line for each nonzero count.
        /// </summary>
        internal bool LogAfterCheckingOrphanCells()
        {
            if (cellDeleted == 0 && nodeDeleted == 0)
            {
                return false;
            }
            Log("");
            Log(Localizer2.GetLocalizedString("10962"));
            string format = Localizer2.GetLocalizedString("1888");
            if (nodeDeleted > 0)
            {
                Log(string.Format(format, nodeDeleted, AppConstants.ToolbarLabels()[1]));
            }

            if (cellDeleted > 0)
            {
                Log(string.Format(format, cellDeleted, Localizer2.GetLocalizedString("790")));
            }

            return true;
        }

        #endregion Methods

        #region field
        /// <summary>
        /// Set once in the constructor and used for layer lookups, shape merging and the mesh run.
        /// </summary>
        private MeshBuilder Tool2D;
        /// <summary>
        /// Result of GenerateMesh. It gates the command-state refresh in Finish.
        /// </summary>
        private bool done;
        private int nodeDeleted;
        private int cellDeleted;
        private int nodeAdded;
        private int cellAdded;
        /// <summary>
        /// Set by calculateSmall2DCellArea. 0 means it could not be derived.
        /// </summary>
        private double smallCellArea;
        /// <summary>
        /// Merged selection produced by CombineShapes in InitBoundingPolygon.
        /// </summary>
        private TGIS_Shape selectedBoundingPolygon;
        private string root;
        private bool isDegree;
        private TGIS_CSCoordinateSystem coordinateSystem;
        /// <summary>
        /// Set to -1 at init. AddCell links cells to it only while it is above zero.
        /// </summary>
        internal long DirectionalBoundingPolygonUid;
        /// <summary>
        /// Switched on by ResetCellAreaSum and off in InitBoundingPolygon.
        /// </summary>
        internal bool IsDirectionalMesh;
        private double cellAreaSum;
        private int cellCount;
        /// <summary>
        /// Largest "Resolution" value. When above zero it sets the selected-only extent buffer.
        /// </summary>
        private double maxResolution;
        #endregion field

        #region property
        internal bool IsGeographicCS
        {
            get
            {
                return isDegree;
            }
        }
        /// <summary>
        /// Maps a cell uid to a pair holding that uid and its directional bounding polygon uid.
        /// Cleared in InitBoundingPolygon.
        /// </summary>
        private Dictionary<long, MeshBuilder.IdPair> DirectionalCells = new Dictionary<long, MeshBuilder.IdPair>();
        /// <summary>
        /// Exposes the live list, so callers' changes affect AddConduitsToProject and
        /// CheckMaxLinks.
        /// </summary>
        internal List<MeshBuilder.ConduitLink> Conduits => lstConduits; 
        internal int NumConduits => lstConduits.Count;
        /// <summary>
        /// Holds node ids after validation but cell ids once Round2Dcells has run.
        /// </summary>
        internal List<long> TwoDNodes => uids;
        internal double SmallCellArea => smallCellArea;
        internal TGIS_ShapePolygon Bounding { get; private set; }
        /// <summary>
        /// Null on a full mesh. In selected-only mode it holds the grown selection before the
        /// extent buffering.
        /// </summary>
        internal TGIS_ShapePolygon ClipPolygon { get; private set; }
        internal string JunctionNameRoot => root;
        internal TGIS_CSCoordinateSystem CS => coordinateSystem;
        internal Dictionary<string, MeshBuilder.CellShape> SurroundingCells => lstSurroundingCells;
        /// <summary>
        /// Null until ExecuteCore, so the conduit members cannot be used before the run starts.
        /// </summary>
        private List<MeshBuilder.ConduitLink> lstConduits;
        private Dictionary<string, MeshBuilder.CellShape> lstSurroundingCells;
        /// <summary>
        /// Holds the same cells as lstSurroundingCells, keyed by uid for Round2Dcells and
        /// IsSurroundingCell.
        /// </summary>
        private Dictionary<long, MeshBuilder.CellShape> surroundingCells;
        /// <summary>
        /// Junction points saved from candidate cells, used to move junctions back after meshing.
        /// </summary>
        private Dictionary<string, TGIS_Point> OuterCellJuntionLocations;
        #endregion property

        /// <summary>
        /// Used as a set of uids: AddSpecialCell fills it and IsSpecialCell checks only the keys.
        /// </summary>
        private Dictionary<long, int> specialCells = new Dictionary<long, int>();
    }
}
