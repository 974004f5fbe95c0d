/*
 * Builds the links of a two-dimensional cell mesh and draws velocity-style arrows over the map.
 * CreateMeshCells walks every new cell polygon in the mesh layer, finds touching neighbours
 * through a quadtree, and turns each pair that shares an edge at least the snap tolerance long
 * into a conduit through AddConduit. AddConduitsFromCells links the mesh's surrounding cells to
 * those same cells by overlap. The CellShape dictionary keyed by junction name, the junction-uid
 * map and the linked-pair set are shared across these calls, so a cell is built once and each
 * unordered pair is linked at most once per pass. DrawArrows and its helpers then render per-cell
 * magnitude and angle samples for one time step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;

using PCSWMM;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

internal partial class MeshBuilder
{
	/// <summary>
	/// Measures the edge shared by the two cells a link joins. Returns false with both outputs at
	/// zero when either endpoint has no entry in cells. When both exist, minElevation is set to the
	/// lower ground elevation even if the merge fails. sharedLength comes from TryMergeShapes.
	/// </summary>
	private bool TryMeasureLink(TLink link, TGIS_LayerVector layer, Dictionary<string, CellShape> cells, out double sharedLength, out double minElevation)
	{
		sharedLength = 0.0;
		minElevation = 0.0;
		bool result;
		if (!cells.ContainsKey(link.Node1))
		{
			result = false;
		}
		else
		{
			CellShape firstCell;
			cells.TryGetValue(link.Node1, out firstCell);
			TGIS_Shape firstShape = layer.GetShape(firstCell.Id);
			firstShape = firstShape.MakeEditable();
			bool missingSecond = !cells.ContainsKey(link.Node2);
			if (missingSecond)
			{
				result = false;
			}
			else
			{
				CellShape secondCell;
				cells.TryGetValue(link.Node2, out secondCell);
				TGIS_Shape secondShape = layer.GetShape(secondCell.Id);
				secondShape = secondShape.MakeEditable();
				minElevation = Math.Min(firstCell.GetGroundElevation(), secondCell.GetGroundElevation());
				TGIS_Shape merged;
				result = ShapeExtensions.TryMergeShapes(firstShape, secondShape, out merged, out sharedLength, false);
			}
		}
		return result;
	}

	/// <summary>
	/// Removes a link from both of its end nodes and from the project's link records. linkIndex
	/// must be the link's position in node.Links, because that entry is removed by index. On the
	/// other end node, the first entry with the same ID is removed.
	/// </summary>
	private void DetachLink(TNode node, int linkIndex, TLink link)
	{
		node.Links.RemoveAt(linkIndex);
		TNode tnode;
		// The far end is whichever endpoint this node is not: Node1 when this node is Node2,
		// otherwise Node2.
		bool isNode2 = node.ID == link.Node2;
		if (isNode2)
		{
			tnode = mainForm.GetProject().GetNodeInList(4, link.Node1);
		}
		else
		{
			tnode = mainForm.GetProject().GetNodeInList(4, link.Node2);
		}
		bool hasOtherNode = tnode != null;
		if (hasOtherNode)
		{
			for (int i = 0; i < tnode.Links.Count; i++)
			{
				bool isSameLink = tnode.Links[i].ID == link.ID;
				if (isSameLink)
				{
					tnode.Links.RemoveAt(i);
					break;
				}
			}
		}
		mainForm.GetProject().Lists[8].Remove(link.ID);
		mainForm.shapeNameIndexes[5].DeleteByName(link.ID);
	}

	/// <summary>
	/// Returns the project nodes whose junction shapes the search relates to the polygon. The
	/// polygon's name for each such node is recorded in nodeIndex.
	/// </summary>
	private List<TNode> CollectPolygonNodes(TGIS_ShapePolygon polygon, Dictionary<string, int> nodeIndex, ProgressCounter progress)
	{
		List<TNode> nodes = new List<TNode>();
		TGIS_LayerVector junctionLayer = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
		bool hasLayer = junctionLayer != null;
		if (hasLayer)
		{
			List<long> shapeIds = VectorLayerExtensions.FindRelatedShapes(junctionLayer, polygon, SearchScope.Value1, new Action(progress.Step));
			for (int i = 0; i < shapeIds.Count; i++)
			{
				string name = ShapeExtensions.GetName(junctionLayer.GetShape(shapeIds[i]).MakeEditable());
				TNode tnode = mainForm.GetProject().GetNodeInList(4, name);
				bool found = tnode != null;
				if (found)
				{
					nodes.Add(tnode);
					// The value stored is the position in shapeIds, not in the returned list, so
					// shapes without a matching node leave gaps. Dictionary.Add throws if the same
					// name is already in nodeIndex.
					nodeIndex.Add(name, i);
				}
			}
		}
		return nodes;
	}

	/// <summary>
	/// Maps every ID in project lists 8 through 12 to the number of the list that holds it,
	/// ignoring case.
	/// </summary>
	private Dictionary<string, int> BuildNodeIndex()
	{
		Dictionary<string, int> listById = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		for (int i = 8; i <= 12; i++)
		{
			foreach (string id in mainForm.GetProject().Lists[i].Keys)
			{
				try
				{
					// A duplicate ID makes Add throw, and the empty catch swallows it, so the
					// lowest-numbered list wins. For example, "J1" in list 9 and "j1" in list 11
					// map to 9.
					listById.Add(id, i);
				}
				catch
				{
				}
			}
		}
		return listById;
	}

	/// <summary>
	/// Uses the mesh cell layer, or the current vector layer when there is no cell layer. Does
	/// nothing unless exactly two shapes are selected, and then runs the merge measurement on that
	/// pair.
	/// </summary>
	internal void CheckTwoShapesOverlap()
	{
		bool hasCellLayer = this.TryGetCellLayer(out TGIS_LayerVector layerVector);
		if (!hasCellLayer)
		{
			TGIS_LayerVector currentLayer = AppContext.MainForm.GetCurrentLayer() as TGIS_LayerVector;
			bool noLayer = currentLayer == null;
			if (noLayer)
			{
				return;
			}
			layerVector = currentLayer;
		}
		List<long> selectedIds = AppHelpers.GetSelectedShapeIds(layerVector);
		bool isPair = selectedIds.Count == 2;
		if (isPair)
		{
			TGIS_Shape firstShape = layerVector.GetShape(selectedIds[0]).MakeEditable();
			TGIS_Shape secondShape = layerVector.GetShape(selectedIds[1]);
			secondShape = secondShape.MakeEditable();
			TGIS_Shape merged;
			double sharedLength;
			ShapeExtensions.TryMergeShapes(firstShape, secondShape, out merged, out sharedLength, false);
		}
	}

	/// <summary>
	/// Runs ProcessPolygonMesh on each selected shape of the layer named LayerName. The three
	/// dictionaries are created once and shared across all selections, and edge numbering restarts
	/// at 1. Each selected shape must be a polygon, because the cast throws otherwise.
	/// </summary>
	internal void BuildMeshFromLayer()
	{
		TGIS_LayerVector layer = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(this.LayerName);
		List<long> selectedIds = AppHelpers.GetSelectedShapeIds(layer);
		Dictionary<long, int> cellIndexes = new Dictionary<long, int>();
		Dictionary<string, long> junctionUids = new Dictionary<string, long>();
		Dictionary<string, int> existingNames = new Dictionary<string, int>();
		string prefix = string.Empty;
		NextEdgeNumber = 1;
		for (int i = 0; i < selectedIds.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(selectedIds[i]);
			shape = shape.MakeEditable();
			this.ProcessPolygonMesh(cellIndexes, junctionUids, (TGIS_ShapePolygon)shape, prefix, existingNames, null);
		}
	}

	/// <summary>
	/// Links each surrounding cell of the mesh to every cell in cells that overlaps it within the
	/// snap tolerance. Pairs with the same junction name are skipped. Nothing happens when there
	/// are no surrounding cells.
	/// </summary>
	private void AddConduitsFromCells(Dictionary<string, CellShape> cells, Dictionary<string, long> junctionUids, Dictionary<string, int> objectIds)
	{
		bool noSurroundingCells = this.py2DCreateMesh_0.SurroundingCells.Count == 0;
		if (!noSurroundingCells)
		{
			this.py2DCreateMesh_0.AddConduitsToList(objectIds);
			double tolerance = this.GetSnapTolerance(this.py2DCreateMesh_0.lyr2D.CS);
			// This pair set is new for this call, so duplicates are suppressed only among the
			// links added here, not against those from CreateMeshCells.
			Dictionary<string, int> linkedPairs = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			int counter = 1;
			string prefix = this.mainForm.GetProject().IDPrefix[8].GetNextId(1);
			// Drops the last character of the next conduit ID and keeps the rest as the prefix.
			// MakeUniqueName then appends its own counter.
			prefix = prefix.Substring(0, prefix.Length - 1);
			TGIS_LayerVector junctionLayer = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
			foreach (CellShape cellShape in this.py2DCreateMesh_0.SurroundingCells.Values)
			{
				this.RefreshCellName(cellShape, junctionLayer, junctionUids);
				foreach (CellShape cellShape2 in cells.Values)
				{
					bool sameJunction = cellShape.JunName == cellShape2.JunName;
					if (!sameJunction)
					{
						double lineLengthInGround;
						bool overlaps = cellShape.TryGetOverlap(cellShape2, tolerance, out lineLengthInGround);
						if (overlaps)
						{
							this.AddConduit(junctionLayer, cellShape, cellShape2, linkedPairs, objectIds, prefix, lineLengthInGround, ref counter);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Reloads the cell from the junction layer. If the cell is still unresolved but has a name, a
	/// junction node is added at the cell centroid, using the cell's "Elevation" field value. The
	/// cell takes the name returned by that call and is loaded again.
	/// </summary>
	private void RefreshCellName(CellShape cell, TGIS_LayerVector junctionLayer, Dictionary<string, long> junctionUids)
	{
		cell.LoadFromLayer(junctionLayer, junctionUids);
		bool isResolved = cell.GetIsResolved();
		if (!isResolved)
		{
			bool noName = string.IsNullOrEmpty(cell.JunName);
			if (!noName)
			{
				double elevation = AppHelpers.GetShapeFieldDouble(cell.tgis_Shape_0, "Elevation");
				cell.JunName = this.AddJunctionNode(cell.JunName, junctionUids, cell.tgis_Shape_0.Centroid(), ref elevation);
				cell.LoadFromLayer(junctionLayer, junctionUids);
			}
		}
	}

	/// <summary>
	/// Returns 0.000001 for geographic coordinate systems and 0.01 for any other system, in the
	/// layer's own units.
	/// </summary>
	private double GetSnapTolerance(TGIS_CSCoordinateSystem coordinateSystem)
	{
		return (coordinateSystem is TGIS_CSGeographicCoordinateSystem) ? 0.000001 : 0.01;
	}

	private void SetTopologyTolerance(TGIS_Topology topology, TGIS_CSCoordinateSystem coordinateSystem)
	{
		double tolerance = this.GetSnapTolerance(coordinateSystem);
		// The topology works at one hundredth of the snap tolerance. For example, 0.01 becomes
		// 0.0001.
		topology.Tolerance = tolerance / 100.0;
	}

	/// <summary>
	/// Builds conduits between touching new cells. Returns the ID index from BuildNodeIndex, which
	/// AddConduit and MakeUniqueName use to avoid taken names.
	/// </summary>
	private Dictionary<string, int> CreateMeshCells(Dictionary<string, CellShape> cells, Dictionary<string, long> junctionUids, double roughness)
	{
		TGIS_LayerVector lyr2D = this.py2DCreateMesh_0.lyr2D;
		double tolerance = this.GetSnapTolerance(lyr2D.CS);
		this.SetTopologyTolerance(AppHelpers.SharedTopology(), lyr2D.CS);
		Dictionary<string, int> objectIds = this.BuildNodeIndex();
		int counter = 1;
		string prefix = this.mainForm.GetProject().IDPrefix[8].GetNextId(1);
		prefix = prefix.Substring(0, prefix.Length - 1);
		TGIS_LayerVector lyrJunction = this.py2DCreateMesh_0.lyrJunction;
		List<long> cellIds = AppHelpers.GetAllShapeIds(lyr2D);
		ProgressCounter progressCounter = new ProgressCounter(Localizer2.GetLocalizedString("1892"), cellIds.Count, false);
		Dictionary<string, int> linkedPairs = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		int shortContacts = 0;
		// The quadtree over the mesh layer is disposed by the using block once every cell has been
		// visited.
		using (ShapeQuadTree shapeQuadTree = new ShapeQuadTree(lyr2D, 0.0))
		{
			for (int i = 0; i < cellIds.Count; i++)
			{
				progressCounter.Increment(1);
				// Old cells and zero-area cells are skipped, both as the current cell and as
				// neighbours.
				bool isNewCell = !this.py2DCreateMesh_0.IsOldCell(cellIds[i]);
				if (isNewCell)
				{
					TGIS_Shape cell = lyr2D.GetShape(cellIds[i]);
					cell = cell.MakeEditable();
					bool flag2;
					double area = AppHelpers.GetShapeArea(cell, out flag2);
					bool zeroArea = area == 0.0;
					if (!zeroArea)
					{
						string junName = AppHelpers.GetShapeFieldString(cell, "JunName");
						CellShape cellShape;
						if (cells.ContainsKey(junName))
						{
							cells.TryGetValue(junName, out cellShape);
						}
						else
						{
							// A cell whose junction name is neither cached nor a known junction is
							// skipped entirely, so none of its neighbours are examined.
							bool noJunction = !junctionUids.ContainsKey(junName);
							if (noJunction)
							{
								continue;
							}
							cellShape = new CellShape(cell, this.mainForm.GetProject().UnitSystem);
							this.RefreshCellName(cellShape, lyrJunction, junctionUids);
							// The key is the name after RefreshCellName, which may replace the
							// field value with a newly added junction's name.
							cells.Add(cellShape.JunName, cellShape);
							bool atObstruction = this.py2DCreateMesh_0.IsAtObstruction(cell.Uid);
							if (atObstruction)
							{
								cellShape.SetHasOutflow(true);
							}
						}
						List<long> surroundingCells = this.py2DCreateMesh_0.GetSurroundingCells(shapeQuadTree, (TGIS_ShapePolygon)cell);
						for (int j = 0; j < surroundingCells.Count; j++)
						{
							// The quadtree result includes the cell itself, which must not be
							// linked to itself.
							bool skipNeighbour = surroundingCells[j] == cell.Uid || this.py2DCreateMesh_0.IsOldCell(surroundingCells[j]);
							if (!skipNeighbour)
							{
								TGIS_Shape neighbour = lyr2D.GetShape(surroundingCells[j]);
								neighbour = neighbour.MakeEditable();
								bool sameOwner = this.SameCellOwner(neighbour.Uid, cell.Uid);
								TGIS_Shape merged;
								double contactLength;
								// A neighbour counts as touching only when the merge succeeds with
								// a non-zero shared length. The sameOwner flag is passed through
								// to the merge.
								bool touches = ShapeExtensions.TryMergeShapes(neighbour, cell, out merged, out contactLength, sameOwner) && contactLength != 0.0;
								if (touches)
								{
									// In selected-only runs, a short contact between cells of
									// different owners is measured again with the flag set to true
									// before it is judged.
									bool remeasure = contactLength < tolerance && !sameOwner && this.py2DCreateMesh_0.SelectedOnly;
									if (remeasure)
									{
										ShapeExtensions.TryMergeShapes(neighbour, cell, out merged, out contactLength, true);
									}
									// Contacts still shorter than the snap tolerance are counted
									// and produce no conduit.
									bool tooShort = contactLength < tolerance;
									if (tooShort)
									{
										shortContacts++;
									}
									else
									{
										string neighbourJunName = AppHelpers.GetShapeFieldString(neighbour, "JunName");
										bool hasJunction = junctionUids.ContainsKey(neighbourJunName);
										if (hasJunction)
										{
											CellShape cellShape2;
											if (cells.ContainsKey(neighbourJunName))
											{
												cells.TryGetValue(neighbourJunName, out cellShape2);
											}
											else
											{
												cellShape2 = new CellShape(neighbour, this.mainForm.GetProject().UnitSystem);
												this.RefreshCellName(cellShape2, lyrJunction, junctionUids);
												cells.Add(cellShape2.JunName, cellShape2);
												bool neighbourAtObstruction = this.py2DCreateMesh_0.IsAtObstruction(neighbour.Uid);
												if (neighbourAtObstruction)
												{
													cellShape2.SetHasOutflow(true);
												}
											}
											this.AddConduit(lyrJunction, cellShape, cellShape2, linkedPairs, objectIds, prefix, contactLength, ref counter);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		progressCounter.Finish();
		return objectIds;
	}

	/// <summary>
	/// Returns true only when both UIDs have an owner in CellOwnerByUid and the owners are equal.
	/// An unmapped cell never matches.
	/// </summary>
	private bool SameCellOwner(long firstUid, long secondUid)
	{
		long firstOwner;
		long secondOwner;
		return this.CellOwnerByUid.TryGetValue(firstUid, out firstOwner) && this.CellOwnerByUid.TryGetValue(secondUid, out secondOwner) && firstOwner == secondOwner;
	}

	/// <summary>
	/// Rebuilds CellOwnerByUid from scratch. A bounding shape is chosen when its UID is in
	/// boundingUids or its sample field reads "Yes", with case ignored and whitespace trimmed.
	/// </summary>
	private void MapBoundingCellOwners(List<long> boundingUids)
	{
		TGIS_LayerVector lyrBounding = this.py2DCreateMesh_0.lyrBounding;
		ShapeQuadTree shapeQuadTree = new ShapeQuadTree(this.py2DCreateMesh_0.lyr2D, 0.0);
		List<long> boundingIds = AppHelpers.GetAllShapeIds(lyrBounding);
		string fieldName = SampleFields()[8].ShortName;
		this.CellOwnerByUid.Clear();
		for (int i = 0; i < boundingIds.Count; i++)
		{
			TGIS_Shape boundingShape = lyrBounding.GetShape(boundingIds[i]);
			boundingShape = boundingShape.MakeEditable();
			bool isChosen = boundingUids.IndexOf(boundingShape.Uid) >= 0 || AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(boundingShape, fieldName), "Yes");
			if (isChosen)
			{
				// Cells are found by intersection with the bounding shape's outline. A cell hit by
				// several chosen bounding shapes keeps the last one processed.
				List<long> cellIds = shapeQuadTree.FindIntersectingIds(boundingShape.AsArc(), true, null);
				for (int j = 0; j < cellIds.Count; j++)
				{
					long key = cellIds[j];
					this.CellOwnerByUid[key] = boundingShape.Uid;
				}
			}
		}
	}

	/// <summary>
	/// Adds at most one conduit per unordered cell pair. The counter advances even when no conduit
	/// is created because a cell is unresolved.
	/// </summary>
	private void AddConduit(TGIS_LayerVector layer, CellShape fromCell, CellShape toCell, Dictionary<string, int> linkedPairs, Dictionary<string, int> objectIds, string prefix, double width, ref int counter)
	{
		string text = toCell.JunName + ",";
		text += fromCell.JunName;
		// The reverse key "to,from" is checked first, and then "from,to" is stored, so A–B and B–A
		// are treated as the same pair.
		bool alreadyLinked = linkedPairs.ContainsKey(text);
		if (!alreadyLinked)
		{
			text = fromCell.JunName + ",";
			text += toCell.JunName;
			try
			{
				linkedPairs.Add(text, 8);
			}
			catch
			{
				return;
			}
			text = this.MakeUniqueName(objectIds, prefix, ref counter);
			counter++;
			// Length is the centroid-to-centroid distance, scaled by the project's XperDeg on
			// geographic layers. A zero distance is replaced by 5.0.
			double length = TGIS_Utils.GisPoint2Point(fromCell.GetCentroid(), toCell.GetCentroid());
			bool isGeographic = layer.CS is TGIS_CSGeographicCoordinateSystem;
			if (isGeographic)
			{
				length *= this.mainForm.GetProject().MapDimension.XperDeg;
			}
			bool zeroLength = length == 0.0;
			if (zeroLength)
			{
				length = 5.0;
			}
			bool bothResolved = fromCell.GetIsResolved() && toCell.GetIsResolved();
			if (bothResolved)
			{
				ConduitLink conduit = new ConduitLink();
				conduit.ConduitId = text;
				// The start node is the cell whose invert is not lower. For example, from-invert
				// 10 and to-invert 12 give start = to cell and end = from cell. The start cell's
				// invert is stored in Offset and the end cell's in MinimumLength.
				bool fromIsLower = fromCell.GetInvertElevation() < toCell.GetInvertElevation();
				if (fromIsLower)
				{
					conduit.StartNode = toCell.JunName;
					conduit.EndNode = fromCell.JunName;
					conduit.StartPoint = toCell.GetCentroid();
					conduit.EndPoint = fromCell.GetCentroid();
					conduit.Offset = toCell.GetInvertElevation();
					conduit.MinimumLength = fromCell.GetInvertElevation();
				}
				else
				{
					conduit.StartNode = fromCell.JunName;
					conduit.EndNode = toCell.JunName;
					conduit.StartPoint = fromCell.GetCentroid();
					conduit.EndPoint = toCell.GetCentroid();
					conduit.Offset = fromCell.GetInvertElevation();
					conduit.MinimumLength = toCell.GetInvertElevation();
				}
				conduit.Length = length;
				// The shared contact length passed in as width is stored in Slope.
				conduit.Slope = width;
				this.py2DCreateMesh_0.AddConduit(conduit);
				// The conduit is also recorded on both cells so each knows its connections.
				fromCell.GetConduits().Add(conduit);
				toCell.GetConduits().Add(conduit);
			}
		}
	}

	/// <summary>
	/// Moves every vertex of other shapes that sits on oldPoint to newPoint.
	/// </summary>
	private void SnapNearbyVertices(TGIS_Shape shape, TGIS_Point oldPoint, TGIS_Point newPoint, double tolerance)
	{
		TGIS_Extent extent = new TGIS_Extent
		{
			XMax = oldPoint.X + tolerance,
			XMin = oldPoint.X - tolerance,
			YMax = oldPoint.Y + tolerance,
			YMin = oldPoint.Y - tolerance
		};
		// Candidate UIDs are gathered first so the FindFirst/FindNext search finishes before any
		// shape is edited.
		List<long> otherIds = new List<long>();
		TGIS_Shape candidate = shape.Layer.FindFirst(extent);
		while (candidate != null)
		{
			bool isOther = candidate.Uid != shape.Uid;
			if (isOther)
			{
				otherIds.Add(candidate.Uid);
			}
			candidate = shape.Layer.FindNext();
		}
		// The search box spans ±tolerance, but a vertex must be within one hundredth of it to
		// move. For example, 0.01 gives a box of ±0.01 and a match distance of 0.0001.
		tolerance /= 100.0;
		for (int i = 0; i < otherIds.Count; i++)
		{
			candidate = shape.Layer.GetShape(otherIds[i]);
			candidate = candidate.MakeEditable();
			List<TGIS_Point> points = this.GetShapePoints(candidate);
			bool moved = false;
			for (int j = 0; j < points.Count; j++)
			{
				bool isOnOldPoint = TGIS_Utils.GisPoint2Point(points[j], oldPoint) < tolerance;
				if (isOnOldPoint)
				{
					points[j] = newPoint;
					moved = true;
				}
			}
			bool anyMoved = moved;
			// Only shapes with at least one moved vertex are rewritten.
			if (anyMoved)
			{
				this.SetShapePoints(candidate, points);
			}
		}
	}

	/// <summary>
	/// Reads only part 0 of the shape.
	/// </summary>
	private List<TGIS_Point> GetShapePoints(TGIS_Shape shape)
	{
		int numPoints = shape.GetNumPoints();
		List<TGIS_Point> points = new List<TGIS_Point>();
		for (int i = 0; i < numPoints; i++)
		{
			TGIS_Point point = shape.GetPoint(0, i);
			points.Add(point);
		}
		return points;
	}

	/// <summary>
	/// Replaces all geometry with a single part. Together with GetShapePoints, only the first part
	/// is carried across a round trip.
	/// </summary>
	private void SetShapePoints(TGIS_Shape shape, List<TGIS_Point> points)
	{
		shape.Reset();
		shape.Lock(TGIS_Lock.Extent);
		shape.AddPart();
		for (int i = 0; i < points.Count; i++)
		{
			shape.AddPoint(points[i]);
		}
		shape.Unlock();
	}

	/// <summary>
	/// Returns the raster value at the point rounded to three decimals, for example 12.34567
	/// becomes 12.346. The default is returned when the raster is null or sampling fails.
	/// </summary>
	private double SampleRasterOrDefault(TGIS_LayerPixel raster, TGIS_Point point, double defaultValue)
	{
		double result = defaultValue;
		double value = 0.0;
		bool sampled = raster != null && VectorLayerExtensions.TryGetPixelValue(raster, point, out value);
		if (sampled)
		{
			result = Math.Round(value, 3);
		}
		return result;
	}

	/// <summary>
	/// Advances counter until prefix + counter is not a key in objectIds. For example, with "C1"
	/// and "C2" taken and counter 1, it returns "C3" and leaves counter at 3. The name is not added
	/// to objectIds here.
	/// </summary>
	private string MakeUniqueName(Dictionary<string, int> objectIds, string prefix, ref int counter)
	{
		string name;
		for (name = prefix + counter.ToString(); objectIds.ContainsKey(name); name = prefix + counter.ToString())
		{
			counter++;
		}
		return name;
	}

	/// <summary>
	/// Creates a point shape and a new node of objectType under the given name, replacing any
	/// existing list entry with that name. The node starts from the project's default properties
	/// for that type.
	/// </summary>
	private TGIS_Shape CreateNodeShape(TGIS_LayerVector layer, TGIS_Point point, string name, int objectType, FieldCatalog.FieldDefinition[] fields)
	{
		bool exists = mainForm.GetProject().Lists[objectType].ContainsKey(name);
		if (exists)
		{
			mainForm.GetProject().Lists[objectType].Remove(name);
		}
		TGIS_Shape shape = AppHelpers.CreatePointShape(layer, point);
		TNode node = new TNode(objectType);
		node.ID = name;
		mainForm.GetProject().Lists[objectType].Add(node.ID, node);
		AppHelpers.CopyStringArray(mainForm.GetProject().DefProp[objectType].Data, node.Data);
		// Name indexes are offset by three from the object type. For example, type 4 uses slot 1.
		int layerSlot = objectType - 3;
		mainForm.shapeNameIndexes[layerSlot].Register(shape, name);
		node.SyncPositionFromShape(shape);
		shape = shape.MakeEditable();
		shape.SetField("Name", node.ID);
		// Fields from index 3 onward are written from node.Data, and fields with an empty short
		// name are skipped.
		for (int i = 3; i < fields.Length; i++)
		{
			string fieldName = fields[i].ShortName;
			bool hasFieldName = fieldName != "";
			if (hasFieldName)
			{
				shape.SetField(fieldName, node.Data[i]);
			}
		}
		string fieldName2 = FieldCatalog.GetNodeInflowFields()[3].ShortName;
		shape.SetField(fieldName2, "1.0");
		return shape;
	}

	private TGIS_Shape CreateLinkShape(TGIS_LayerVector layer, TGIS_Point startPoint, TGIS_Point endPoint, string name)
	{
		FieldCatalog.FieldDefinition[] fields = FieldCatalog.ConduitFields();
		string[] data = mainForm.GetProject().DefProp[8].Data;
		// If creating a shape of ShapeTypeCode returns null, a second attempt passes the layer's
		// default dimension.
		TGIS_Shape shape = layer.CreateShape((TGIS_ShapeType)ShapeTypeCode);
		bool notCreated = shape == null;
		if (notCreated)
		{
			shape = layer.CreateShape((TGIS_ShapeType)ShapeTypeCode, layer.DefaultDimension);
		}
		shape = shape.MakeEditable();
		shape.Lock(TGIS_Lock.Projection);
		shape.Reset();
		shape.AddPart();
		shape.AddPoint(startPoint);
		shape.AddPoint(endPoint);
		shape.Unlock();
		shape = shape.MakeEditable();
		shape.SetField("Name", name);
		try
		{
			// Copies default conduit values into fields from index 3 onward. Indexes 23 and 28 are
			// always skipped. Indexes 7 and 8 are skipped when their default is "*".
			for (int i = 3; i < fields.Length; i++)
			{
				int fieldIndex = i;
				switch (fieldIndex)
				{
				case 23:
				case 28:
					continue;
				}
				bool writeField = (fieldIndex != 7 && fieldIndex != 8) || !(data[i] == "*");
				if (writeField)
				{
					string fieldName = fields[i].ShortName;
					bool hasFieldName = !string.IsNullOrEmpty(fieldName);
					if (hasFieldName)
					{
						shape.SetField(fieldName, data[i]);
					}
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		return shape;
	}

	/// <summary>
	/// Keeps ArrowScale within 1 to 50.
	/// </summary>
	internal void ClampArrowScale()
	{
		bool tooSmall = this.ArrowScale < 1;
		if (tooSmall)
		{
			this.ArrowScale = 1;
		}
		bool tooLarge = this.ArrowScale > 50;
		if (tooLarge)
		{
			this.ArrowScale = 50;
		}
	}

	/// <summary>
	/// Sets the pen colour from the value. If SixthStyle is null, the pen keeps its current colour.
	/// </summary>
	private void ApplyArrowColor(Pen pen, double value)
	{
		bool noColorSettings = mainForm.ModelBridge.SixthStyle == null;
		if (!noColorSettings)
		{
			bool useThreshold = mainForm.ModelBridge.SixthStyle.bool_3;
			// Threshold mode uses just two colours: color_0 below double_0, and color_1 at or
			// above it.
			if (useThreshold)
			{
				bool belowThreshold = value < mainForm.ModelBridge.SixthStyle.double_0;
				if (belowThreshold)
				{
					pen.Color = mainForm.ModelBridge.SixthStyle.color_0;
				}
				else
				{
					pen.Color = mainForm.ModelBridge.SixthStyle.color_1;
				}
			}
			else
			{
				// With a middle colour, values at or below MinLevel or at or above MaxLevel use
				// the end colours. Values in between blend toward color_3 at MidLevel.
				bool useMidColor = this.mainForm.ModelBridge.SixthStyle.bool_2;
				if (useMidColor)
				{
					bool flag3 = value <= this.MinLevel;
					if (flag3)
					{
						pen.Color = mainForm.ModelBridge.SixthStyle.color_0;
					}
					else
					{
						bool flag4 = value >= this.MaxLevel;
						if (flag4)
						{
							pen.Color = mainForm.ModelBridge.SixthStyle.color_1;
						}
						else
						{
							bool flag5 = value == this.MidLevel;
							if (flag5)
							{
								pen.Color = mainForm.ModelBridge.SixthStyle.color_3;
							}
							else
							{
								bool flag6 = value < this.MidLevel;
								if (flag6)
								{
									double fraction = (value - this.MinLevel) / (this.MidLevel - this.MinLevel);
									Color lowColor = mainForm.ModelBridge.SixthStyle.color_0;
									Color midColor = mainForm.ModelBridge.SixthStyle.color_3;
									double lowMidRed = (double)lowColor.R + (double)(midColor.R - lowColor.R) * fraction;
									double lowMidGreen = (double)lowColor.G + (double)(midColor.G - lowColor.G) * fraction;
									double lowMidBlue = (double)lowColor.B + (double)(midColor.B - lowColor.B) * fraction;
									// Each channel is clamped to 0–255 because Color.FromArgb
									// throws outside that range.
									bool flag7 = lowMidRed < 0.0;
									if (flag7)
									{
										lowMidRed = 0.0;
									}
									bool flag8 = lowMidRed > 255.0;
									if (flag8)
									{
										lowMidRed = 255.0;
									}
									bool flag9 = lowMidGreen < 0.0;
									if (flag9)
									{
										lowMidGreen = 0.0;
									}
									bool flag10 = lowMidGreen > 255.0;
									if (flag10)
									{
										lowMidGreen = 255.0;
									}
									bool flag11 = lowMidBlue < 0.0;
									if (flag11)
									{
										lowMidBlue = 0.0;
									}
									bool flag12 = lowMidBlue > 255.0;
									if (flag12)
									{
										lowMidBlue = 255.0;
									}
									pen.Color = Color.FromArgb((int)lowMidRed, (int)lowMidGreen, (int)lowMidBlue);
								}
								else
								{
									// Above MidLevel the blend runs from color_3 toward color_1,
									// for example halfway between MidLevel and MaxLevel gives the
									// average of the two colours.
									double upperFraction = (value - this.MidLevel) / (this.MaxLevel - this.MidLevel);
									Color midColor2 = mainForm.ModelBridge.SixthStyle.color_3;
									Color highColor = mainForm.ModelBridge.SixthStyle.color_1;
									double midHighRed = (double)midColor2.R + (double)(highColor.R - midColor2.R) * upperFraction;
									double midHighGreen = (double)midColor2.G + (double)(highColor.G - midColor2.G) * upperFraction;
									double midHighBlue = (double)midColor2.B + (double)(highColor.B - midColor2.B) * upperFraction;
									bool flag13 = midHighRed < 0.0;
									if (flag13)
									{
										midHighRed = 0.0;
									}
									bool flag14 = midHighRed > 255.0;
									if (flag14)
									{
										midHighRed = 255.0;
									}
									bool flag15 = midHighGreen < 0.0;
									if (flag15)
									{
										midHighGreen = 0.0;
									}
									bool flag16 = midHighGreen > 255.0;
									if (flag16)
									{
										midHighGreen = 255.0;
									}
									bool flag17 = midHighBlue < 0.0;
									if (flag17)
									{
										midHighBlue = 0.0;
									}
									bool flag18 = midHighBlue > 255.0;
									if (flag18)
									{
										midHighBlue = 255.0;
									}
									pen.Color = Color.FromArgb((int)midHighRed, (int)midHighGreen, (int)midHighBlue);
								}
							}
						}
					}
				}
				else
				{
					bool flag19 = value <= this.MinLevel;
					if (flag19)
					{
						pen.Color = mainForm.ModelBridge.SixthStyle.color_0;
					}
					else
					{
						bool flag20 = value >= this.MaxLevel;
						if (flag20)
						{
							pen.Color = mainForm.ModelBridge.SixthStyle.color_1;
						}
						else
						{
							// Plain linear blend between the end colours. For example, Min 0, Max
							// 10, value 2.5, low red 0 and high red 200 give fraction 0.25 and red
							// 50.
							double rangeFraction = (value - this.MinLevel) / (this.MaxLevel - this.MinLevel);
							Color lowColor = mainForm.ModelBridge.SixthStyle.color_0;
							Color highColor = mainForm.ModelBridge.SixthStyle.color_1;
							double red = (double)lowColor.R + (double)(highColor.R - lowColor.R) * rangeFraction;
							double green = (double)lowColor.G + (double)(highColor.G - lowColor.G) * rangeFraction;
							double blue = (double)lowColor.B + (double)(highColor.B - lowColor.B) * rangeFraction;
							bool flag21 = red < 0.0;
							if (flag21)
							{
								red = 0.0;
							}
							bool flag22 = red > 255.0;
							if (flag22)
							{
								red = 255.0;
							}
							bool flag23 = green < 0.0;
							if (flag23)
							{
								green = 0.0;
							}
							bool flag24 = green > 255.0;
							if (flag24)
							{
								green = 255.0;
							}
							bool flag25 = blue < 0.0;
							if (flag25)
							{
								blue = 0.0;
							}
							bool flag26 = blue > 255.0;
							if (flag26)
							{
								blue = 255.0;
							}
							pen.Color = Color.FromArgb((int)red, (int)green, (int)blue);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Draws one arrow per cell for the sample at timeIndex. Nothing is drawn without cells, for a
	/// negative index, or with no graphics. Any exception during drawing is printed to the console.
	/// </summary>
	internal void DrawArrows(int timeIndex, Graphics graphics, bool useScreenPoints)
	{
		bool noCells = this.Cells == null || this.Cells.Count == 0;
		if (!noCells)
		{
			bool badIndex = timeIndex < 0;
			if (!badIndex)
			{
				bool noGraphics = graphics == null;
				if (!noGraphics)
				{
					try
					{
						this.ClampArrowScale();
						TGIS_Extent visibleExtent = mainForm.tgis_ViewerWnd_0.VisibleExtent;
						System.Drawing.PointF[] head = new System.Drawing.PointF[3];
						PointF pointF = PointF.Empty;
						Pen pen = new Pen(Color.Red);
						graphics.SmoothingMode = SmoothingMode.AntiAlias;
						for (int i = 0; i < this.Cells.Count; i++)
						{
							bool hasCell = this.Cells[i] != null;
							if (hasCell)
							{
								bool flag5 = useScreenPoints;
								// In screen-point mode, only closed cells are drawn, at their
								// stored ScreenPoint. Otherwise, cells outside the visible extent
								// are skipped and the rest are converted from map coordinates.
								if (flag5)
								{
									bool isClosed = this.Cells[i].IsClosed;
									if (!isClosed)
									{
										continue;
									}
									pointF = this.Cells[i].ScreenPoint;
								}
								else
								{
									bool outsideView = !TGIS_Utils.GisIsPointInsideExtent(this.Cells[i].Location, visibleExtent);
									if (outsideView)
									{
										continue;
									}
									pointF = (PointF)mainForm.tgis_ViewerWnd_0.MapToScreen(this.Cells[i].Location);
								}
								float[] magnitudes = this.Cells[i].XCoordinates;
								float[] angles = this.Cells[i].YCoordinates;
								// Cells with no samples, an index beyond them, or a magnitude of
								// zero or less get no arrow.
								bool noSample = magnitudes == null || timeIndex >= magnitudes.Length;
								if (!noSample)
								{
									bool notPositive = magnitudes[timeIndex] <= 0f;
									if (!notPositive)
									{
										// Shaft length is magnitude times ArrowScale in pixels.
										// The angle is in radians, and Y is subtracted because
										// screen Y grows downward.
										double shaftLength = (double)magnitudes[timeIndex] * (double)this.ArrowScale;
										this.ApplyArrowColor(pen, (double)magnitudes[timeIndex]);
										double tipX = (double)pointF.X + shaftLength * Math.Cos((double)angles[timeIndex]);
										double tipY = (double)pointF.Y - shaftLength * Math.Sin((double)angles[timeIndex]);
										PointF pointF2 = new PointF((float)tipX, (float)tipY);
										graphics.DrawLine(pen, pointF, pointF2);
										head[0] = pointF2;
										Vector3 vector = new Vector3(pointF2.X - pointF.X, pointF2.Y - pointF.Y);
										// vector2 is the shaft vector turned a quarter turn, used
										// to offset the two barbs sideways.
										Vector3 vector2 = new Vector3(-vector.GetComponent(1), vector.GetComponent(0));
										float shaftPixels = vector.Length();
										float headLength = 8f;
										// The head is 8 pixels long but never longer than the
										// shaft, with a floor of 1 pixel.
										bool shortShaft = vector.Length() < headLength;
										if (shortShaft)
										{
											headLength = vector.Length();
											bool tooShort = headLength < 1f;
											if (tooShort)
											{
												headLength = 1f;
											}
										}
										float barbFactor = headLength / (2f * shaftPixels);
										// Both factors scale the shaft vector, so dividing by its
										// pixel length turns head lengths into fractions. For a
										// 40-pixel shaft, barbFactor is 0.1 (4 px sideways) and
										// backFactor is about 0.173 (6.93 px back), so each barb
										// is 8 px long.
										float backFactor = headLength / (2f * (float)Math.Tan(0.5235987755982988) * shaftPixels);
										PointF pointF3 = new PointF((float)((double)head[0].X + (double)(-(double)backFactor) * vector.GetComponent(0)), (float)((double)head[0].Y + (double)(-(double)backFactor) * vector.GetComponent(1)));
										head[1] = new PointF((float)((double)pointF3.X + (double)barbFactor * vector2.GetComponent(0)), (float)((double)pointF3.Y + (double)barbFactor * vector2.GetComponent(1)));
										head[2] = new PointF((float)((double)pointF3.X + (double)(-(double)barbFactor) * vector2.GetComponent(0)), (float)((double)pointF3.Y + (double)(-(double)barbFactor) * vector2.GetComponent(1)));
										graphics.DrawLine(pen, head[0], head[1]);
										graphics.DrawLine(pen, head[0], head[2]);
									}
								}
							}
						}
					}
					catch (Exception ex)
					{
						Console.Write(ex.ToString());
					}
				}
			}
		}
	}
}
