/*
 * Assembles a 2D mesh of cells, junctions and conduits inside the selected bounding polygons.
 * BuildMesh runs every stage in a fixed order: it checks for overlapping nodes, creates junctions
 * and Voronoi cells, clears or inherits cell styles, cuts obstructions, merges small cells, builds
 * the conduits and then sets elevations and conduit sizes. In partial mode (SelectedOnly) extra
 * steps clip new cells to the clip polygon and stitch them to the existing "old" cells that
 * surround it. Every helper reads and writes the shared py2DCreateMesh_0 layers and counters, and
 * most of them skip cells for which IsOldCell is true.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TatukGIS.NDK;
using PCSWMM;
using Nevron.UI.WinForm.Controls;
using PCSWMM.LyrProp;


internal partial class MeshBuilder
{
    /// <summary>
    /// Returns true only when every stage finishes. A failed check or a declined overwrite returns
    /// false, and any exception is logged and also returns false. The finally block restores the
    /// cursor on every path.
    /// </summary>
    private bool BuildMesh(List<long> boundingUids)
	{
		if (!mainForm.HasValidConduits())
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1895"), MessageBoxIcon.Hand);
			return false;
		}
		// The context carries the junction name and uid maps from stage to stage, so each stage
		// sees the junctions that earlier stages added or removed.
		BuildContext context = new BuildContext();
		context.Owner = this;
		MinElevation = 0.0;
		processedCount = 0;
		try
		{
			AppHelpers.ShowWaitCursor();
			// Must run before the junctions are created. If the user declines to delete the
			// overlapping nodes, they stay selected and nothing is built.
			if (!ConfirmOverwriteNodes())
			{
				return false;
			}
			// Junction names are matched without regard to case, so "J1" and "j1" count as the
			// same junction.
			context.JunctionUids = new Dictionary<string, long>((IEqualityComparer<string>)StringComparer.InvariantCultureIgnoreCase);
			if (!py2DCreateMesh_0.InitBoundingPolygon(boundingUids))
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1883"), (object)LayerName), MessageBoxIcon.Hand);
				return false;
			}
			// Outlet cells are captured before any layer is cleared so they can be reconnected at
			// the very end.
			List<NodePoint> outletNodes = GetOutletCells();
			// Partial mode replaces only the nodes inside the clip polygon, while a full build
			// clears the mesh layers entirely.
			if (py2DCreateMesh_0.SelectedOnly)
			{
				ReplaceNodesInPolygon(py2DCreateMesh_0.ClipPolygon, py2DCreateMesh_0.IsGeographicCS);
			}
			else
			{
				ClearMeshLayers(py2DCreateMesh_0.lyr2D, py2DCreateMesh_0.Log, false, py2DCreateMesh_0.Links1D, false);
			}
			context.JunctionIds = CollectExistingNames();
			// Edge numbering and the ID counter at index 4 restart at 1 for every build.
			NextEdgeNumber = 1;
			mainForm.GetProject().IDPrefix[4].NextID = 1;
			TatukGIS.NDK.TGIS_LayerVector nodeLayer = CreateTempLayer(py2DCreateMesh_0.lyr2DNodes);
			List<long> lineTable = CollectFlaggedBoundaryUids();
			py2DCreateMesh_0.Log("");
			py2DCreateMesh_0.Log(Localizer2.GetLocalizedString("1709") + ":");
			// These are sentinel starting values. CreateJunctionShapes narrows them to the real
			// range, and that range later drives SetRender.
			double maxElevation = -100000.0;
			double minElevation = 100000.0;
			CreateJunctionShapes(py2DCreateMesh_0.Bounding, py2DCreateMesh_0.ClipPolygon, py2DCreateMesh_0.TwoDNodes, py2DCreateMesh_0.lyr2DNodes, nodeLayer, context.JunctionIds, context.JunctionUids, py2DCreateMesh_0.JunctionNameRoot, ref maxElevation, ref minElevation);
			if (nodeLayer == null)
			{
				return false;
			}
			Dictionary<long, int> changedCells = new Dictionary<long, int>();
			int obstructionCount = GenerateVoronoiCells(py2DCreateMesh_0.Bounding, nodeLayer, changedCells, false, context.NameCell);
			ClearSurroundingStyles();
			// When the count returned by GenerateVoronoiCells is below the number of junctions,
			// some junctions no longer have a cell, so they are pruned.
			if (obstructionCount < context.JunctionUids.Count)
			{
				RemoveStaleJunctions(context.JunctionUids);
			}
			py2DCreateMesh_0.LogAfterCreateJunctions();
			if (obstructionCount > 0)
			{
				py2DCreateMesh_0.Log(string.Format(Localizer2.GetLocalizedString("1893"), (object)obstructionCount, (object)Localizer2.GetLocalizedString("790")));
			}
			py2DCreateMesh_0.Round2Dcells();
			py2DCreateMesh_0.ResetCounts();
			CreateCellsFromShapes(changedCells, context.JunctionUids, context.JunctionIds, py2DCreateMesh_0.JunctionNameRoot, true, null);
			ProcessLayers(context.JunctionUids);
			py2DCreateMesh_0.LogAfterCheckingEdge();
			py2DCreateMesh_0.ResetCounts();
			BuildDirectionalMesh(lineTable, changedCells, context.JunctionUids, context.NameCell);
			string directionReport = py2DCreateMesh_0.DirectionMeshReport();
			py2DCreateMesh_0.IsDirectionalMesh = false;
			InheritBoundingAttributes();
			CutObstructions(changedCells, context.JunctionUids);
			py2DCreateMesh_0.ResetCounts();
			// The names are collected again because stale-junction pruning and obstruction cutting
			// may have deleted junctions since the first collection.
			context.JunctionIds = CollectExistingNames();
			CreateCellsFromShapes(changedCells, context.JunctionUids, context.JunctionIds, py2DCreateMesh_0.JunctionNameRoot, true, null);
			double cellAreaThreshold = py2DCreateMesh_0.GetSmallCellAreaThreshold();
			List<CellInfo> smallCells = CollectSmallCells(cellAreaThreshold, py2DCreateMesh_0.lyr2D);
			FinalizeCells(smallCells, cellAreaThreshold, context.JunctionIds, context.JunctionUids, lineTable, py2DCreateMesh_0.JunctionNameRoot, true, false);
			py2DCreateMesh_0.LogAfterCheckingMultiparts();
			if (py2DCreateMesh_0.SelectedOnly)
			{
				DeleteCellsOutsideClip();
				Dictionary<string, int> existingNames = CollectExistingNames();
				ProcessPolygon(py2DCreateMesh_0.ClipPolygon, context.JunctionUids, existingNames, null);
			}
			if (py2DCreateMesh_0.SelectedOnly)
			{
				py2DCreateMesh_0.RestoreJunctionLocationForOuterCells();
			}
			MapBoundingCellOwners(lineTable);
			py2DCreateMesh_0.Round2Dcells();
			if (py2DCreateMesh_0.SelectedOnly)
			{
				ProcessOuterCells();
			}
			// Keys are junction names compared without case, which matches the junction maps
			// above.
			Dictionary<string, CellShape> cells = new Dictionary<string, CellShape>((IEqualityComparer<string>)StringComparer.InvariantCultureIgnoreCase);
			Dictionary<string, int> cellIndex = CreateMeshCells(cells, context.JunctionUids, py2DCreateMesh_0.Bounding.Area());
			if (py2DCreateMesh_0.SelectedOnly)
			{
				// Partial mode rebuilds the old cells outside the clip area and links them to the
				// conduits that already exist. Surrounding cells are then added only where a new
				// cell has not already claimed the name.
				Dictionary<string, CellShape> boundaryNodeList = CollectOldCells(context.JunctionUids);
				LinkSurroundingConduits(boundaryNodeList, py2DCreateMesh_0.SurroundingCells);
				FinalizeCells(boundaryNodeList);
				AddConduitsFromCells(cells, context.JunctionUids, cellIndex);
				foreach (KeyValuePair<string, CellShape> surroundingCell in py2DCreateMesh_0.SurroundingCells)
				{
					if (!cells.ContainsKey(surroundingCell.Key))
					{
						cells.Add(surroundingCell.Key, surroundingCell.Value);
					}
				}
			}
			py2DCreateMesh_0.RemoveNarrowConduits(cells);
			// A failed link-count check aborts the build after the cells have already been
			// written.
			if (!py2DCreateMesh_0.CheckMaxLinks())
			{
				return false;
			}
			SpatialIndex elevationIndex = BuildElevationInterpolator();
			if (elevationIndex != null)
			{
				AssignAverageElevations(elevationIndex);
			}
			if (py2DCreateMesh_0.UseBreaklines)
			{
				ApplyBreakLineElevations();
			}
			// FinalizeCells computes each cell's average width. This has to happen before
			// ComputeConduitParameters, because conduit capacity is averaged from those widths.
			FinalizeCells(cells);
			ComputeConduitParameters(cells, py2DCreateMesh_0.Conduits);
			py2DCreateMesh_0.Log(string.Format(Localizer2.GetLocalizedString("1893"), (object)py2DCreateMesh_0.NumConduits, (object)AppConstants.ToolbarLabels()[5]));
			if (directionReport != null)
			{
				py2DCreateMesh_0.Log(directionReport);
			}
			py2DCreateMesh_0.Log(string.Format(Localizer2.GetLocalizedString("1898"), (object)py2DCreateMesh_0.NumConduits));
			py2DCreateMesh_0.Log(string.Format(Localizer2.GetLocalizedString("1899"), (object)cells.Count));
			py2DCreateMesh_0.Log(string.Empty);
			// The elevation rendering is reset only for a full build. A partial build keeps the
			// existing rendering.
			if (py2DCreateMesh_0.ClipPolygon == null)
			{
				py2DCreateMesh_0.SetRender(minElevation, maxElevation);
			}
			py2DCreateMesh_0.ReconnectSubOutlet(outletNodes);
			cells.Clear();
			mainForm.CloseBar();
			mainForm.RefreshStatusSafe(true);
			return true;
		}
		catch (Exception ex)
		{
			py2DCreateMesh_0.Log(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
		return false;
	}

	/// <summary>
	/// Snaps new cells near the clip polygon's edge. The tolerance is the snap tolerance divided by
	/// 10, so a snap tolerance of 0.5 gives 0.05. The clip polygon is buffered inward by that
	/// length, and every new cell that touches the buffer has its arc endpoints passed, together
	/// with the clip outline held in state, to SnapArcEndpoints.
	/// </summary>
	private void ProcessOuterCells()
	{
		try
		{
			ArcSnapState state = default(ArcSnapState);
			state.Length = GetSnapTolerance(py2DCreateMesh_0.lyr2D.CS) / 10.0;
			// The negative distance shrinks the clip polygon, so the search picks up only cells
			// that reach the inside of the clip area.
			TGIS_Shape shape = AppHelpers.SharedTopology().MakeBuffer(py2DCreateMesh_0.ClipPolygon, 0.0 - state.Length);
			state.Arc = py2DCreateMesh_0.ClipPolygon.AsArc();
			using (ShapeQuadTree quadTree = new ShapeQuadTree(py2DCreateMesh_0.lyr2D, 0.0))
			{
				List<long> uids = quadTree.FindIntersectingIds(shape, false, null);
				for (int i = 0; i < uids.Count; i++)
				{
					if (!py2DCreateMesh_0.IsOldCell(uids[i]))
					{
						shape = py2DCreateMesh_0.lyr2D.GetShape(uids[i]);
						shape = shape.MakeEditable();
						SnapArcEndpoints(shape, ref state);
					}
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Partial mode only: deletes each new cell that has no intersection with the clip polygon,
	/// together with its junction. Old cells are never touched.
	/// </summary>
	private void DeleteCellsOutsideClip()
	{
		List<long> uids = AppHelpers.GetAllShapeIds(py2DCreateMesh_0.lyr2D);
		py2DCreateMesh_0.ResetCounts();
		for (int i = 0; i < uids.Count; i++)
		{
			if (py2DCreateMesh_0.IsOldCell(uids[i]))
			{
				continue;
			}
			TGIS_Shape cell = py2DCreateMesh_0.lyr2D.GetShape(uids[i]);
			cell = cell.MakeEditable();
			if (py2DCreateMesh_0.ClipPolygon.Intersection(cell, true) == null)
			{
				DeleteCellWithJunction(cell);
			}
		}
		py2DCreateMesh_0.LogAfterCreatePartialMesh();
	}

	/// <summary>
	/// The cell is always deleted. The junction is removed only when a junction node with that name
	/// exists and has a map shape, and its node entry is cleared before the shape is deleted.
	/// </summary>
	private void DeleteCellWithJunction(TGIS_Shape cell)
	{
		py2DCreateMesh_0.DeleteCell(cell.Uid);
		string junctionName = AppHelpers.GetShapeFieldString(cell, "JunName");
		TNode tNode = mainForm.GetProject().FindNodeOfType(FormMain.ObjectType.Junction, junctionName);
		if (tNode == null)
		{
			return;
		}
		TGIS_Shape junctionShape = tNode.GetShape();
		if (junctionShape != null)
		{
			RemoveNodeEntry(junctionName);
			py2DCreateMesh_0.DeleteJunction(junctionShape.Uid);
		}
	}

	/// <summary>
	/// Clears the style of each new cell whose Style value is a key of BuildNameIndexMap. Both
	/// Style and Resolution are reset, so InheritBoundingAttributes can refill them later from the
	/// bounding polygon.
	/// </summary>
	private void ClearSurroundingStyles()
	{
		List<long> uids = AppHelpers.GetAllShapeIds(py2DCreateMesh_0.lyr2D);
		Dictionary<string, int> knownNames = BuildNameIndexMap();
		for (int i = 0; i < uids.Count; i++)
		{
			if (!py2DCreateMesh_0.IsOldCell(uids[i]))
			{
				TGIS_Shape cell = py2DCreateMesh_0.lyr2D.GetShape(uids[i]);
				cell = cell.MakeEditable();
				string style = AppHelpers.GetShapeFieldString(cell, "Style");
				if (knownNames.ContainsKey(style))
				{
					cell.SetField("Style", string.Empty);
					cell.SetField("Resolution", 0);
				}
			}
		}
	}

	/// <summary>
	/// Gives each new cell with an empty Style the Style and Resolution of the bounding polygon
	/// found at the cell's interior point. Cells with no interior point, or with no styled bounding
	/// polygon at that point, keep their empty style.
	/// </summary>
	private void InheritBoundingAttributes()
	{
		List<long> uids = AppHelpers.GetAllShapeIds(py2DCreateMesh_0.lyr2D);
		TGIS_LayerVector boundingLayer = py2DCreateMesh_0.lyrBounding;
		for (int i = 0; i < uids.Count; i++)
		{
			if (py2DCreateMesh_0.IsOldCell(uids[i]))
			{
				continue;
			}
			TGIS_Shape cell = py2DCreateMesh_0.lyr2D.GetShape(uids[i]);
			cell = cell.MakeEditable();
			string style = AppHelpers.GetShapeFieldString(cell, "Style");
			if (!string.IsNullOrEmpty(style) || !TryGetInteriorPoint(cell, out var interiorPoint))
			{
				continue;
			}
			TGIS_Shape bounding = boundingLayer.Locate(interiorPoint, 0.0);
			if (bounding != null)
			{
				style = AppHelpers.GetShapeFieldString(bounding, "Style");
				if (!string.IsNullOrEmpty(style))
				{
					cell.SetField("Style", style);
					cell.SetField("Resolution", AppHelpers.GetShapeFieldString(bounding, "Resolution"));
				}
			}
		}
	}

	/// <summary>
	/// Works on a copy of the junction map, so entries can be removed from junctionUids while the
	/// copy is enumerated. Each name still used as JunName by a new cell is dropped from the copy,
	/// and every junction left over is deleted from the layer, the node list and the map.
	/// </summary>
	private void RemoveStaleJunctions(Dictionary<string, long> junctionUids)
	{
		Dictionary<string, long> staleJunctions = new Dictionary<string, long>((IEqualityComparer<string>)StringComparer.InvariantCultureIgnoreCase);
		foreach (KeyValuePair<string, long> item in junctionUids)
		{
			staleJunctions.Add(item.Key, item.Value);
		}
		List<long> cellIds = AppHelpers.GetAllShapeIds(py2DCreateMesh_0.lyr2D);
		for (int i = 0; i < cellIds.Count; i++)
		{
			if (!py2DCreateMesh_0.IsOldCell(cellIds[i]))
			{
				string key = AppHelpers.GetShapeFieldString(py2DCreateMesh_0.lyr2D.GetShape(cellIds[i]).MakeEditable(), "JunName");
				if (staleJunctions.ContainsKey(key))
				{
					staleJunctions.Remove(key);
				}
			}
		}
		foreach (KeyValuePair<string, long> stale in staleJunctions)
		{
			py2DCreateMesh_0.DeleteJunction(stale.Value);
			RemoveNodeEntry(stale.Key);
			junctionUids.Remove(stale.Key);
		}
	}

	/// <summary>
	/// Returns the new cells whose area is below the threshold. A directional-mesh cell with its
	/// own positive threshold is exempt when its area is above that value. For example, with a
	/// threshold of 10 and a cell threshold of 4, an area of 6 is skipped while an area of 3 is
	/// collected.
	/// </summary>
	private List<CellInfo> CollectSmallCells(double areaThreshold, TGIS_LayerVector cellLayer)
	{
		List<CellInfo> smallCells = new List<CellInfo>();
		List<long> uids = AppHelpers.GetAllShapeIds(cellLayer);
		for (int i = 0; i < uids.Count; i++)
		{
			if (py2DCreateMesh_0.IsOldCell(uids[i]))
			{
				continue;
			}
			TGIS_Shape cell = cellLayer.GetShape(uids[i]);
			cell = cell.MakeEditable();
			double area = cell.Area();
			if (area < areaThreshold)
			{
				if (py2DCreateMesh_0.IsDirectionalMeshCell(cell.Uid))
				{
					double cellAreaThareshold = py2DCreateMesh_0.GetCellAreaThareshold(cell.Uid);
					if (cellAreaThareshold > 0.0 && area > cellAreaThareshold)
					{
						continue;
					}
				}
				smallCells.Add(new CellInfo(cell, area));
			}
		}
		return smallCells;
	}

	/// <summary>
	/// Handles new cells whose Area field reads as zero. In partial mode a cell named "*" is simply
	/// deleted. A cell whose junction still has links is kept. Otherwise the junction is removed
	/// and the cell is either deleted, when it has no neighbours, or merged into an adjacent cell.
	/// The return value comes from the orphan-cell log.
	/// </summary>
	private bool RemoveOrphanCells()
	{
		TGIS_LayerVector cellLayer = py2DCreateMesh_0.lyr2D;
		List<long> uids = AppHelpers.GetAllShapeIds(cellLayer);
		mainForm.Session.Reset();
		py2DCreateMesh_0.ResetCounts();
		for (int i = 0; i < uids.Count; i++)
		{
			if (py2DCreateMesh_0.IsOldCell(uids[i]))
			{
				continue;
			}
			TGIS_Shape cell = cellLayer.GetShape(uids[i]);
			cell = cell.MakeEditable();
			if (AppHelpers.ToDoubleOrZero(cell.GetField("Area")) != 0.0)
			{
				continue;
			}
			string tName = AppHelpers.GetShapeFieldString(cell, "JunName");
			if (py2DCreateMesh_0.SelectedOnly && tName == "*")
			{
				py2DCreateMesh_0.lyr2D.Delete(uids[i]);
				continue;
			}
			TNode tNode = mainForm.GetProject().FindNodeOfType(FormMain.ObjectType.Junction, tName);
			if (tNode != null)
			{
				if (tNode.Links.Count > 0)
				{
					continue;
				}
				TGIS_Shape junctionShape = tNode.GetShape();
				if (junctionShape != null)
				{
					RemoveNodeEntry(tName);
					py2DCreateMesh_0.DeleteJunction(junctionShape.Uid);
				}
			}
			List<long> adjacent = FindAdjacentCells(cellLayer, cell, null);
			if (adjacent.Count == 0)
			{
				py2DCreateMesh_0.DeleteCell(cell.Uid);
			}
			else
			{
				TryMergeCell(null, cell, adjacent, null);
			}
		}
		return py2DCreateMesh_0.LogAfterCheckingOrphanCells();
	}

	/// <summary>
	/// Surrounding cells overwrite entries with the same name. Each conduit whose two end nodes are
	/// both present gets one shared ConduitLink added to both end cells, so a change seen from one
	/// end shows at the other.
	/// </summary>
	private void LinkSurroundingConduits(Dictionary<string, CellShape> cells, Dictionary<string, CellShape> surroundingCells)
	{
		foreach (KeyValuePair<string, CellShape> surrounding in surroundingCells)
		{
			cells[surrounding.Key] = surrounding.Value;
		}
		foreach (PCSWMM.TObject item in mainForm.GetProject().Lists[(int)FormMain.ObjectType.Conduit].Values)
		{
			PCSWMM.TLink tLink = item as PCSWMM.TLink;
			if (tLink == null)
			{
				continue;
			}
			if (cells.ContainsKey(tLink.Node1) && cells.ContainsKey(tLink.Node2))
			{
				ConduitLink conduit = new ConduitLink(tLink);
				cells.TryGetValue(tLink.Node1, out var startCell);
				startCell.GetConduits().Add(conduit);
				cells.TryGetValue(tLink.Node2, out var endCell);
				endCell.GetConduits().Add(conduit);
			}
		}
	}

	/// <summary>
	/// Only old cells are collected, keyed by junction name. A cell with an empty name, or with a
	/// name that is already taken, is selected on the map instead of being added, so the first cell
	/// with a given name wins.
	/// </summary>
	private Dictionary<string, CellShape> CollectOldCells(Dictionary<string, long> junctionUids)
	{
		TGIS_LayerVector cellLayer = py2DCreateMesh_0.lyr2D;
		Dictionary<string, CellShape> oldCells = new Dictionary<string, CellShape>((IEqualityComparer<string>)StringComparer.InvariantCultureIgnoreCase);
		List<long> uids = AppHelpers.GetAllShapeIds(cellLayer);
		TGIS_LayerVector junctionLayer = py2DCreateMesh_0.lyrJunction;
		for (int i = 0; i < uids.Count; i++)
		{
			TGIS_Shape cell = cellLayer.GetShape(uids[i]);
			cell = cell.MakeEditable();
			if (py2DCreateMesh_0.IsOldCell(cell.Uid))
			{
				CellShape item = new CellShape(cell, mainForm.GetProject().UnitSystem);
				RefreshCellName(item, junctionLayer, junctionUids);
				if (!string.IsNullOrEmpty(item.JunName) && !oldCells.ContainsKey(item.JunName))
				{
					oldCells.Add(item.JunName, item);
				}
				else
				{
					cell.IsSelected = true;
				}
			}
		}
		return oldCells;
	}

	/// <summary>
	/// Removes every 2D node that lies inside each bounding shape. Each bounding shape is cast to a
	/// polygon, so the uids passed in must refer to polygon shapes.
	/// </summary>
	private void RemoveNodesInBounding(List<long> boundingUids)
	{
		for (int i = 0; i < boundingUids.Count; i++)
		{
			TGIS_Shape bounding = py2DCreateMesh_0.lyrBounding.GetShape(boundingUids[i]);
			bounding = bounding.MakeEditable();
			List<long> nodeIds = FindShapesInPolygon((TGIS_ShapePolygon)bounding, py2DCreateMesh_0.lyr2DNodes, null);
			for (int j = 0; j < nodeIds.Count; j++)
			{
				py2DCreateMesh_0.RemoveOneNode(nodeIds[j]);
			}
		}
	}

	/// <summary>
	/// Recomputes each conduit's length from the positions of its junctions. In a geographic
	/// coordinate system the factor becomes the project's XperDeg, so lengths given in degrees can
	/// be scaled. Junction names must be unique, because Dictionary.Add throws on a repeated key.
	/// </summary>
	private void AssignNodePoints(List<ConduitLink> conduits)
	{
		Dictionary<string, TGIS_Point> junctionPoints = new Dictionary<string, TGIS_Point>((IEqualityComparer<string>)StringComparer.InvariantCultureIgnoreCase);
		TGIS_LayerVector junctionLayer = (TGIS_LayerVector)mainForm.MapViewer.Get(AppConstants.ObjectTypeNames[1]);
		double factor = 1.0;
		if (junctionLayer.CS is TGIS_CSGeographicCoordinateSystem)
		{
			factor = mainForm.GetProject().MapDimension.XperDeg;
		}
		List<long> uids = AppHelpers.GetAllShapeIds(junctionLayer);
		for (int i = 0; i < uids.Count; i++)
		{
			TGIS_Shape junction = junctionLayer.GetShape(uids[i]);
			junction = junction.MakeEditable();
			junctionPoints.Add(ShapeExtensions.GetName(junction), junction.GetPoint(0, 0));
		}
		for (int j = 0; j < conduits.Count; j++)
		{
			conduits[j].UpdateLength(junctionPoints, factor);
		}
	}

	/// <summary>
	/// Starts from SmallCellArea and uses half the square of the cell's Resolution when that value
	/// is positive and smaller. For example, a resolution of 4 gives 4*4/2 = 8, which replaces a
	/// default of 10. A missing or non-double Resolution keeps the default.
	/// </summary>
	private double GetCellAreaLimit(TGIS_Shape cell)
	{
		double limit = py2DCreateMesh_0.SmallCellArea;
		if (cell != null && cell.Layer != null)
		{
			try
			{
				object field = cell.GetField("Resolution");
				if (field is double)
				{
					double resolutionLimit = (double)field;
					resolutionLimit = resolutionLimit * resolutionLimit / 2.0;
					if (resolutionLimit < limit && resolutionLimit > 0.0)
					{
						limit = resolutionLimit;
					}
				}
			}
			catch
			{
			}
		}
		return limit;
	}

	/// <summary>
	/// Returns true when no nodes overlap or when the user picks button 1, in which case the
	/// overlapping nodes are deleted. Any other choice selects those nodes on the map and returns
	/// false.
	/// </summary>
	private bool ConfirmOverwriteNodes()
	{
		TGIS_LayerVector lyr2DNodes = py2DCreateMesh_0.lyr2DNodes;
		List<long> overlapping = FindOverlappingCells(lyr2DNodes, py2DCreateMesh_0.lyrBounding);
		if (overlapping.Count > 0)
		{
            TaskDialog dialog = new TaskDialog(mainForm);
            string msg = Localizer2.GetLocalizedString("10114");
            dialog.AddCommandButton(1, null, Localizer2.GetLocalizedString("604"), msg);
            msg = Localizer2.GetLocalizedString("10115");
            dialog.AddCommandButton(0, null, Localizer2.GetLocalizedString("32"), msg);
            msg = Localizer2.GetLocalizedString("10116");
            dialog.Run(string.Empty, msg, null, (TaskDialogButtons)2, 0);
            if (dialog.GetSelectedButton() == 1)
			{
				for (int i = 0; i < overlapping.Count; i++)
				{
					lyr2DNodes.Delete(overlapping[i]);
				}
				return true;
			}
			VectorLayerExtensions.SetShapesSelected(lyr2DNodes, overlapping, true);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Groups nodes that lie within a 0.1-unit square box of each other. The node visited first
	/// stays, and its neighbours are recorded as overlapping and are not visited in turn. For
	/// example, with A and B 0.05 apart, A is kept and only B is returned.
	/// </summary>
	private List<long> FindOverlappingCells(TGIS_LayerVector nodeLayer, TGIS_LayerVector boundingLayer)
	{
		double searchRadius = 0.1;
		bool missingResolution = false;
		List<long> overlapping = new List<long>();
		Dictionary<long, int> overlapIndex = new Dictionary<long, int>();
		List<long> uids = AppHelpers.GetAllShapeIds(nodeLayer);
		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("6788"), uids.Count, false);
		ShapeQuadTree quadTree = new ShapeQuadTree(nodeLayer, 0.0);
		try
		{
			for (int i = 0; i < uids.Count; i++)
			{
				if (overlapIndex.ContainsKey(uids[i]))
				{
					continue;
				}
				TGIS_Shape node = nodeLayer.GetShape(uids[i]);
				TGIS_Point point = node.GetPoint(0, 0);
				TGIS_Extent extent = new TGIS_Extent(point.X - searchRadius, point.Y - searchRadius, point.X + searchRadius, point.Y + searchRadius);
				List<long> nearby = quadTree.QueryIds(extent);
				for (int j = 0; j < nearby.Count; j++)
				{
					if (nearby[j] != uids[i] && !overlapIndex.ContainsKey(nearby[j]))
					{
						overlapIndex.Add(nearby[j], i);
					}
				}
				progress.Increment(0);
				// The Resolution check stops at the first node without a positive double value.
				// One such node is enough to trigger the bounding-polygon fill below.
				if (!missingResolution)
				{
					object field = node.GetField("Resolution");
					if (!(field is double) || !((double)field > 0.0))
					{
						missingResolution = true;
					}
				}
				progress.Increment(0);
			}
			foreach (long item in overlapIndex.Keys)
			{
				overlapping.Add(item);
			}
		}
		finally
		{
			if (quadTree != null)
			{
				((IDisposable)quadTree).Dispose();
			}
		}
		// Every node inside a bounding polygon with a positive resolution takes that resolution,
		// including nodes that already had their own value. Where polygons overlap, the polygon
		// processed last wins.
		if (missingResolution)
		{
			Dictionary<long, double> resolutions = new Dictionary<long, double>();
			uids = AppHelpers.GetAllShapeIds(boundingLayer);
			for (int k = 0; k < uids.Count; k++)
			{
				TGIS_Shape bounding = boundingLayer.GetShape(uids[k]);
				bounding = bounding.MakeEditable();
				object field2 = bounding.GetField("Resolution");
				if (!(field2 is double))
				{
					continue;
				}
				double boundingResolution = (double)field2;
				if (boundingResolution > 0.0 && bounding is TGIS_ShapePolygon)
				{
					foreach (long uid in VectorLayerExtensions.FindContainingShapes(nodeLayer, bounding))
					{
						resolutions[uid] = boundingResolution;
					}
				}
			}
			foreach (KeyValuePair<long, double> resolution in resolutions)
			{
				TGIS_Shape node = nodeLayer.GetShape(resolution.Key);
				node = node.MakeEditable();
				node.SetField("Resolution", resolution.Value);
			}
		}
		progress.Finish();
		return overlapping;
	}

	private void FinalizeCells(Dictionary<string, CellShape> cells)
	{
		foreach (CellShape value in cells.Values)
		{
			value.ComputeAverageWidth();
		}
	}

	/// <summary>
	/// Writes each cell's ComputeVolume result into its Area field. Fields matched on Area then
	/// have their expressions applied again, so they reflect the new value.
	/// </summary>
	private void ApplyCellAreas(Dictionary<string, CellShape> cells, TGIS_LayerVector cellLayer)
	{
		List<TField> areaFields = VectorLayerExtensions.GetMatchingTFields(cellLayer, "Area");
		foreach (CellShape value in cells.Values)
		{
			TGIS_Shape cell = cellLayer.GetShape(value.Id);
			if (cell != null)
			{
				cell = cell.MakeEditable();
				cell.SetField("Area", value.ComputeVolume());
				if (areaFields.Count > 0)
				{
					ShapeExtensions.ApplyExpressionFields(cell, areaFields);
				}
			}
		}
	}

	/// <summary>
	/// Capacity is first averaged from the two end cells. The span is then
	/// sqrt(Length*Capacity/divisor), where the divisor is 0.1 times the total number of conduits
	/// at both ends, and the depth is Length*Capacity/span. For example, with L=10, C=4 and 3+5
	/// conduits, the divisor is 0.8, the span is sqrt(50), about 7.071, and the depth is about
	/// 5.657. A zero span leaves both values unchanged.
	/// </summary>
	private void ComputeConduitParameters(Dictionary<string, CellShape> cells, List<ConduitLink> conduits)
	{
		AverageConduitDiameters(cells, conduits);
		for (int i = 0; i < conduits.Count; i++)
		{
			ConduitLink conduit = conduits[i];
			if (!cells.ContainsKey(conduit.StartNode) || !cells.ContainsKey(conduit.EndNode))
			{
				continue;
			}
			cells.TryGetValue(conduit.StartNode, out var value);
			cells.TryGetValue(conduit.EndNode, out var value2);
			double divisor = (value.GetConduits().Count + value2.GetConduits().Count) * 0.1;
			double span = Math.Sqrt(conduit.Length * conduit.Capacity / divisor);
			if (span != 0.0)
			{
				double depth = conduit.Length * conduit.Capacity / span;
				conduit.Depth = Math.Round(depth, 3);
				conduit.Span = Math.Round(span, 3);
			}
		}
	}

	/// <summary>
	/// Capacity is the mean of the two end cells' AvgWidth, so widths of 6 and 10 give 8. Conduits
	/// whose ends are not both in cells are skipped.
	/// </summary>
	private void AverageConduitDiameters(Dictionary<string, CellShape> cells, List<ConduitLink> conduits)
	{
		for (int i = 0; i < conduits.Count; i++)
		{
			ConduitLink conduit = conduits[i];
			if (cells.ContainsKey(conduit.StartNode) && cells.ContainsKey(conduit.EndNode))
			{
				cells.TryGetValue(conduit.StartNode, out var value);
				cells.TryGetValue(conduit.EndNode, out var value2);
				conduit.Capacity = (value.AvgWidth + value2.AvgWidth) / 2.0;
			}
		}
	}

	/// <summary>
	/// Does nothing without a named, loaded obstruction layer, and in partial mode considers only
	/// the obstructions inside the bounding extent. Each new cell that meets an obstruction is
	/// reduced to the difference. A null difference or an empty remainder removes the cell's
	/// junction. Otherwise the cell is recorded as changed and its junction is moved inside it.
	/// </summary>
	private void CutObstructions(Dictionary<long, int> changedCells, Dictionary<string, long> junctionUids)
	{
		if (string.IsNullOrEmpty(mainForm.GetMeshSettings().GetObstructionLayerName()))
		{
			return;
		}
		TGIS_LayerVector obstructionLayer = (TGIS_LayerVector)mainForm.MapViewer.Get(mainForm.GetMeshSettings().GetObstructionLayerName());
		if (obstructionLayer == null)
		{
			return;
		}
		List<long> obstructionIds;
		if (py2DCreateMesh_0.SelectedOnly)
		{
			obstructionIds = VectorLayerExtensions.GetShapeIdsInExtent(obstructionLayer, py2DCreateMesh_0.Bounding.Extent);
		}
		else
		{
			obstructionIds = AppHelpers.GetAllShapeIds(obstructionLayer);
		}
		if (obstructionIds.Count == 0)
		{
			return;
		}
		py2DCreateMesh_0.ResetCounts();
		TGIS_LayerVector cellLayer = py2DCreateMesh_0.lyr2D;
		TGIS_Topology topology = new TGIS_Topology();
		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("8401"), obstructionIds.Count, true);
		for (int i = 0; i < obstructionIds.Count; i++)
		{
			TGIS_Shape obstruction = obstructionLayer.GetShape(obstructionIds[i]);
			obstruction = obstruction.MakeEditable();
			List<long> cellIds = VectorLayerExtensions.FindShapesWithProgress(cellLayer, obstruction, progress.Step);
			for (int j = 0; j < cellIds.Count; j++)
			{
				if (py2DCreateMesh_0.IsOldCell(cellIds[j]))
				{
					continue;
				}
				TGIS_Shape cell = cellLayer.GetShape(cellIds[j]);
				cell = cell.MakeEditable();
				if (!cell.Intersect(obstruction))
				{
					continue;
				}
				TGIS_Shape remainder = cell.Difference(obstruction);
				if (remainder != null)
				{
					// The difference is repaired by the topology helper before its geometry is
					// copied into the cell.
					remainder = topology.FixShape(remainder, true);
					cell.CopyGeometry(remainder);
					if (IsEmptyShape(cell))
					{
						RemoveShapeJunction(cell, junctionUids);
						continue;
					}
					if (!changedCells.ContainsKey(cellIds[j]))
					{
						changedCells.Add(cellIds[j], j);
					}
					PlaceJunctionAtCell(cell, junctionUids);
					py2DCreateMesh_0.AddCellAtObstruction(cell.Uid);
				}
				else
				{
					RemoveShapeJunction(cell, junctionUids);
				}
			}
			progress.Increment(0);
		}
		progress.Finish();
		py2DCreateMesh_0.LogAfterCuttingObstruction();
	}

	/// <summary>
	/// Moves a single-part cell's known junction to an interior point of the cell and syncs the
	/// node's position. With DEM elevations enabled, the invert is sampled at that point, the depth
	/// is fixed at 30 and the rim is set to invert+30 rounded to 3 decimals, so an invert of
	/// 102.4567 gives a rim of 132.457. The cell's Elevation takes the invert.
	/// </summary>
	private void PlaceJunctionAtCell(TGIS_Shape cell, Dictionary<string, long> junctionUids)
	{
		if (cell.GetNumParts() != 1)
		{
			return;
		}
		string junName = AppHelpers.GetShapeFieldString(cell, "JunName");
		if (!junctionUids.ContainsKey(junName))
		{
			return;
		}
		junctionUids.TryGetValue(junName, out var value);
		TGIS_Shape junction = py2DCreateMesh_0.lyrJunction.GetShape(value);
		if (junction == null)
		{
			return;
		}
		TGIS_Point[] points = new TGIS_Point[1];
		if (!TryGetInteriorPoint(cell, out var interiorPoint))
		{
			return;
		}
		points[0] = interiorPoint;
		AppHelpers.SetShapePoints(junction, points);
		TNode tNode = mainForm.GetProject().FindNodeOfType(FormMain.ObjectType.Junction, junName);
		if (tNode != null)
		{
			tNode.SyncPositionFromShape(junction);
		}
		if (!py2DCreateMesh_0.UseDEMElevation || py2DCreateMesh_0.lyrDEM == null)
		{
			return;
		}
		double invert = AppHelpers.ToDoubleOrZero(junction.GetField("InvertElev"));
		invert = SampleRasterOrDefault(py2DCreateMesh_0.lyrDEM, points[0], invert);
		junction.SetField("InvertElev", invert);
		junction.SetField("Depth", 30.0);
		double rimElevation = Math.Round(invert + 30.0, 3);
		junction.SetField("RimElev", rimElevation);
		cell.SetField("Elevation", invert);
	}
}
