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
	/// Returns false when either node has no cell. minElevation is the lower of the two ground
	/// elevations.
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
			TGIS_Shape tgis_Shape = layer.GetShape(firstCell.Id);
			tgis_Shape = tgis_Shape.MakeEditable();
			bool flag = !cells.ContainsKey(link.Node2);
			if (flag)
			{
				result = false;
			}
			else
			{
				CellShape secondCell;
				cells.TryGetValue(link.Node2, out secondCell);
				TGIS_Shape tgis_Shape2 = layer.GetShape(secondCell.Id);
				tgis_Shape2 = tgis_Shape2.MakeEditable();
				minElevation = Math.Min(firstCell.GetGroundElevation(), secondCell.GetGroundElevation());
				TGIS_Shape tgis_Shape3;
				result = ShapeExtensions.TryMergeShapes(tgis_Shape, tgis_Shape2, out tgis_Shape3, out sharedLength, false);
			}
		}
		return result;
	}

	/// <summary>
	/// Removes the link from both end nodes, then from the link list and the map layer.
	/// </summary>
	private void DetachLink(TNode node, int linkIndex, TLink link)
	{
		node.Links.RemoveAt(linkIndex);
		TNode tnode;
		bool flag = node.ID == link.Node2;
		if (flag)
		{
			tnode = mainForm.GetProject().GetNodeInList(4, link.Node1);
		}
		else
		{
			tnode = mainForm.GetProject().GetNodeInList(4, link.Node2);
		}
		bool flag2 = tnode != null;
		if (flag2)
		{
			for (int i = 0; i < tnode.Links.Count; i++)
			{
				bool flag3 = tnode.Links[i].ID == link.ID;
				if (flag3)
				{
					tnode.Links.RemoveAt(i);
					break;
				}
			}
		}
		mainForm.GetProject().Lists[8].Remove(link.ID);
		mainForm.struct37_0[5].method_10(link.ID);
	}

	/// <summary>
	/// nodeIndex.Add throws if two related shapes carry the same name.
	/// </summary>
	private List<TNode> CollectPolygonNodes(TGIS_ShapePolygon polygon, Dictionary<string, int> nodeIndex, ProgressCounter progress)
	{
		List<TNode> list = new List<TNode>();
		TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
		bool flag = tgis_LayerVector != null;
		if (flag)
		{
			List<long> list2 = VectorLayerExtensions.FindRelatedShapes(tgis_LayerVector, polygon, SearchScope.Value1, new Action(progress.Step));
			for (int i = 0; i < list2.Count; i++)
			{
				string text = ShapeExtensions.GetName(tgis_LayerVector.GetShape(list2[i]).MakeEditable());
				TNode tnode = mainForm.GetProject().GetNodeInList(4, text);
				bool flag2 = tnode != null;
				if (flag2)
				{
					list.Add(tnode);
					nodeIndex.Add(text, i);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Maps every ID in lists 8 to 12 to its list number, ignoring case. On a duplicate the first
	/// list wins, because Add throws and the error is swallowed.
	/// </summary>
	private Dictionary<string, int> BuildNodeIndex()
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		for (int i = 8; i <= 12; i++)
		{
			foreach (string text in mainForm.GetProject().Lists[i].Keys)
			{
				try
				{
					dictionary.Add(text, i);
				}
				catch
				{
				}
			}
		}
		return dictionary;
	}

	internal void CheckTwoShapesOverlap()
	{
		bool flag = this.TryGetCellLayer(out TGIS_LayerVector layerVector);
		if (!flag)
		{
			TGIS_LayerVector tgis_LayerVector = AppContext.MainForm.GetCurrentLayer() as TGIS_LayerVector;
			bool flag2 = tgis_LayerVector == null;
			if (flag2)
			{
				return;
			}
			layerVector = tgis_LayerVector;
		}
		List<long> list = AppHelpers.GetSelectedShapeIds(layerVector);
		bool flag3 = list.Count == 2;
		if (flag3)
		{
			TGIS_Shape tgis_Shape = layerVector.GetShape(list[0]).MakeEditable();
			TGIS_Shape tgis_Shape2 = layerVector.GetShape(list[1]);
			tgis_Shape2 = tgis_Shape2.MakeEditable();
			TGIS_Shape tgis_Shape3;
			double num;
			ShapeExtensions.TryMergeShapes(tgis_Shape, tgis_Shape2, out tgis_Shape3, out num, false);
		}
	}

	internal void BuildMeshFromLayer()
	{
		TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(this.LayerName);
		List<long> list = AppHelpers.GetSelectedShapeIds(tgis_LayerVector);
		Dictionary<long, int> dictionary = new Dictionary<long, int>();
		Dictionary<string, long> junctionUids = new Dictionary<string, long>();
		Dictionary<string, int> dictionary2 = new Dictionary<string, int>();
		string prefix = string.Empty;
		NextEdgeNumber = 1;
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape shape = tgis_LayerVector.GetShape(list[i]);
			shape = shape.MakeEditable();
			this.ProcessPolygonMesh(dictionary, junctionUids, (TGIS_ShapePolygon)shape, prefix, dictionary2, null);
		}
	}

	private void AddConduitsFromCells(Dictionary<string, CellShape> cells, Dictionary<string, long> junctionUids, Dictionary<string, int> objectIds)
	{
		bool flag = this.py2DCreateMesh_0.SurroundingCells.Count == 0;
		if (!flag)
		{
			this.py2DCreateMesh_0.AddConduitsToList(objectIds);
			double num = this.GetSnapTolerance(this.py2DCreateMesh_0.lyr2D.CS);
			Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			int num2 = 1;
			// The last character of the generated ID is dropped, leaving only the prefix for
			// MakeUniqueName.
			string text = this.mainForm.GetProject().IDPrefix[8].GetNextId(1);
			text = text.Substring(0, text.Length - 1);
			TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
			foreach (CellShape cellShape in this.py2DCreateMesh_0.SurroundingCells.Values)
			{
				this.RefreshCellName(cellShape, tgis_LayerVector, junctionUids);
				foreach (CellShape cellShape2 in cells.Values)
				{
					bool flag2 = cellShape.JunName == cellShape2.JunName;
					if (!flag2)
					{
						double lineLengthInGround;
						bool flag3 = cellShape.TryGetOverlap(cellShape2, num, out lineLengthInGround);
						if (flag3)
						{
							this.AddConduit(tgis_LayerVector, cellShape, cellShape2, dictionary, objectIds, text, lineLengthInGround, ref num2);
						}
					}
				}
			}
		}
	}

	private void RefreshCellName(CellShape cell, TGIS_LayerVector junctionLayer, Dictionary<string, long> junctionUids)
	{
		cell.LoadFromLayer(junctionLayer, junctionUids);
		bool flag = cell.GetIsResolved();
		if (!flag)
		{
			bool flag2 = string.IsNullOrEmpty(cell.JunName);
			if (!flag2)
			{
				double elevation = AppHelpers.GetShapeFieldDouble(cell.tgis_Shape_0, "Elevation");
				cell.JunName = this.AddJunctionNode(cell.JunName, junctionUids, cell.tgis_Shape_0.Centroid(), ref elevation);
				cell.LoadFromLayer(junctionLayer, junctionUids);
			}
		}
	}

	/// <summary>
	/// Geographic layers use degrees, so the snap distance is 1e-6. Projected layers use 0.01 map
	/// units.
	/// </summary>
	private double GetSnapTolerance(TGIS_CSCoordinateSystem coordinateSystem)
	{
		return (coordinateSystem is TGIS_CSGeographicCoordinateSystem) ? 0.000001 : 0.01;
	}

	private void SetTopologyTolerance(TGIS_Topology topology, TGIS_CSCoordinateSystem coordinateSystem)
	{
		double num = this.GetSnapTolerance(coordinateSystem);
		// Topology runs at one hundredth of the snap tolerance, for example 0.0001 for a projected
		// layer.
		topology.Tolerance = num / 100.0;
	}

	/// <summary>
	/// Links each new cell with each neighbour that shares an edge. Zero-area cells, and cells
	/// whose JunName has no junction, are skipped. Cells whose outflow is at an obstruction are
	/// flagged.
	/// </summary>
	private Dictionary<string, int> CreateMeshCells(Dictionary<string, CellShape> cells, Dictionary<string, long> junctionUids, double roughness)
	{
		TGIS_LayerVector lyr2D = this.py2DCreateMesh_0.lyr2D;
		double num = this.GetSnapTolerance(lyr2D.CS);
		this.SetTopologyTolerance(AppHelpers.SharedTopology(), lyr2D.CS);
		Dictionary<string, int> dictionary = this.BuildNodeIndex();
		int num2 = 1;
		string text = this.mainForm.GetProject().IDPrefix[8].GetNextId(1);
		text = text.Substring(0, text.Length - 1);
		TGIS_LayerVector lyrJunction = this.py2DCreateMesh_0.lyrJunction;
		List<long> list = AppHelpers.GetAllShapeIds(lyr2D);
		ProgressCounter progressCounter = new ProgressCounter(Localizer2.GetLocalizedString("1892"), list.Count, false);
		Dictionary<string, int> dictionary2 = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		int num3 = 0;
		using (ShapeQuadTree shapeQuadTree = new ShapeQuadTree(lyr2D, 0.0))
		{
			for (int i = 0; i < list.Count; i++)
			{
				progressCounter.Increment(1);
				bool flag = !this.py2DCreateMesh_0.IsOldCell(list[i]);
				if (flag)
				{
					TGIS_Shape tgis_Shape = lyr2D.GetShape(list[i]);
					tgis_Shape = tgis_Shape.MakeEditable();
					bool flag2;
					double num4 = AppHelpers.GetShapeArea(tgis_Shape, out flag2);
					bool flag3 = num4 == 0.0;
					if (!flag3)
					{
						string text2 = AppHelpers.GetShapeFieldString(tgis_Shape, "JunName");
						CellShape cellShape;
						if (cells.ContainsKey(text2))
						{
							cells.TryGetValue(text2, out cellShape);
						}
						else
						{
							bool flag4 = !junctionUids.ContainsKey(text2);
							if (flag4)
							{
								continue;
							}
							cellShape = new CellShape(tgis_Shape, this.mainForm.GetProject().UnitSystem);
							this.RefreshCellName(cellShape, lyrJunction, junctionUids);
							cells.Add(cellShape.JunName, cellShape);
							bool flag5 = this.py2DCreateMesh_0.IsAtObstruction(tgis_Shape.Uid);
							if (flag5)
							{
								cellShape.SetHasOutflow(true);
							}
						}
						List<long> surroundingCells = this.py2DCreateMesh_0.GetSurroundingCells(shapeQuadTree, (TGIS_ShapePolygon)tgis_Shape);
						for (int j = 0; j < surroundingCells.Count; j++)
						{
							// A cell never links to itself or to an old cell.
							bool flag6 = surroundingCells[j] == tgis_Shape.Uid || this.py2DCreateMesh_0.IsOldCell(surroundingCells[j]);
							if (!flag6)
							{
								TGIS_Shape tgis_Shape2 = lyr2D.GetShape(surroundingCells[j]);
								tgis_Shape2 = tgis_Shape2.MakeEditable();
								bool flag7 = this.SameCellOwner(tgis_Shape2.Uid, tgis_Shape.Uid);
								TGIS_Shape tgis_Shape3;
								double num6;
								bool flag8 = ShapeExtensions.TryMergeShapes(tgis_Shape2, tgis_Shape, out tgis_Shape3, out num6, flag7) && num6 != 0.0;
								if (flag8)
								{
									// When only the selection is meshed, a contact shorter than
									// the tolerance between cells of different owners is measured
									// again with the merge flag set.
									bool flag9 = num6 < num && !flag7 && this.py2DCreateMesh_0.SelectedOnly;
									if (flag9)
									{
										ShapeExtensions.TryMergeShapes(tgis_Shape2, tgis_Shape, out tgis_Shape3, out num6, true);
									}
									// Contacts still shorter than the tolerance are only counted,
									// so corner touches make no conduit.
									bool flag10 = num6 < num;
									if (flag10)
									{
										num3++;
									}
									else
									{
										string text3 = AppHelpers.GetShapeFieldString(tgis_Shape2, "JunName");
										bool flag11 = junctionUids.ContainsKey(text3);
										if (flag11)
										{
											CellShape cellShape2;
											if (cells.ContainsKey(text3))
											{
												cells.TryGetValue(text3, out cellShape2);
											}
											else
											{
												cellShape2 = new CellShape(tgis_Shape2, this.mainForm.GetProject().UnitSystem);
												this.RefreshCellName(cellShape2, lyrJunction, junctionUids);
												cells.Add(cellShape2.JunName, cellShape2);
												bool flag12 = this.py2DCreateMesh_0.IsAtObstruction(tgis_Shape2.Uid);
												if (flag12)
												{
													cellShape2.SetHasOutflow(true);
												}
											}
											this.AddConduit(lyrJunction, cellShape, cellShape2, dictionary2, dictionary, text, num6, ref num2);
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
		return dictionary;
	}

	/// <summary>
	/// True only when both uids have an owner and the owners match.
	/// </summary>
	private bool SameCellOwner(long firstUid, long secondUid)
	{
		long num;
		long num2;
		return this.CellOwnerByUid.TryGetValue(firstUid, out num) && this.CellOwnerByUid.TryGetValue(secondUid, out num2) && num == num2;
	}

	/// <summary>
	/// Each cell touching a chosen bounding shape is given that shape's uid. A cell touching
	/// several keeps the last one in layer order.
	/// </summary>
	private void MapBoundingCellOwners(List<long> boundingUids)
	{
		TGIS_LayerVector lyrBounding = this.py2DCreateMesh_0.lyrBounding;
		ShapeQuadTree shapeQuadTree = new ShapeQuadTree(this.py2DCreateMesh_0.lyr2D, 0.0);
		List<long> list = AppHelpers.GetAllShapeIds(lyrBounding);
		string fieldName = SampleFields()[8].ShortName;
		this.CellOwnerByUid.Clear();
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape tgis_Shape = lyrBounding.GetShape(list[i]);
			tgis_Shape = tgis_Shape.MakeEditable();
			bool flag = boundingUids.IndexOf(tgis_Shape.Uid) >= 0 || AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(tgis_Shape, fieldName), "Yes");
			if (flag)
			{
				List<long> list2 = shapeQuadTree.FindIntersectingIds(tgis_Shape.AsArc(), true, null);
				for (int j = 0; j < list2.Count; j++)
				{
					long key = list2[j];
					this.CellOwnerByUid[key] = tgis_Shape.Uid;
				}
			}
		}
	}

	/// <summary>
	/// Creates at most one conduit per unordered cell pair. The pair key is checked in both orders.
	/// Add throws if the same order is already present, and the catch returns quietly.
	/// </summary>
	private void AddConduit(TGIS_LayerVector layer, CellShape fromCell, CellShape toCell, Dictionary<string, int> linkedPairs, Dictionary<string, int> objectIds, string prefix, double width, ref int counter)
	{
		string text = toCell.JunName + ",";
		text += fromCell.JunName;
		bool flag = linkedPairs.ContainsKey(text);
		if (!flag)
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
			// The counter advances past the chosen name, so the next conduit starts searching from
			// a fresh number.
			text = this.MakeUniqueName(objectIds, prefix, ref counter);
			counter++;
			double num = TGIS_Utils.GisPoint2Point(fromCell.GetCentroid(), toCell.GetCentroid());
			// In a geographic CS the centroid distance is in degrees, so it is scaled by XperDeg.
			// A zero distance falls back to 5.0 so no conduit gets zero length.
			bool flag2 = layer.CS is TGIS_CSGeographicCoordinateSystem;
			if (flag2)
			{
				num *= this.mainForm.GetProject().MapDimension.XperDeg;
			}
			bool flag3 = num == 0.0;
			if (flag3)
			{
				num = 5.0;
			}
			// The pair is recorded even when a cell is unresolved, so that pair is not retried
			// later in the same run.
			bool flag4 = fromCell.GetIsResolved() && toCell.GetIsResolved();
			if (flag4)
			{
				ConduitLink conduit = new ConduitLink();
				conduit.ConduitId = text;
				// The cell with the higher invert becomes the start node. Offset and MinimumLength
				// carry the start and end inverts, and Slope carries the shared edge width.
				bool flag5 = fromCell.GetInvertElevation() < toCell.GetInvertElevation();
				if (flag5)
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
				conduit.Length = num;
				conduit.Slope = width;
				this.py2DCreateMesh_0.AddConduit(conduit);
				fromCell.GetConduits().Add(conduit);
				toCell.GetConduits().Add(conduit);
			}
		}
	}

	/// <summary>
	/// Moves every vertex of other shapes that lies on oldPoint to newPoint. Candidates are found
	/// with the full tolerance box, but a vertex only matches within tolerance/100.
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
		List<long> list = new List<long>();
		TGIS_Shape tgis_Shape = shape.Layer.FindFirst(extent);
		while (tgis_Shape != null)
		{
			bool flag = tgis_Shape.Uid != shape.Uid;
			if (flag)
			{
				list.Add(tgis_Shape.Uid);
			}
			tgis_Shape = shape.Layer.FindNext();
		}
		tolerance /= 100.0;
		for (int i = 0; i < list.Count; i++)
		{
			tgis_Shape = shape.Layer.GetShape(list[i]);
			tgis_Shape = tgis_Shape.MakeEditable();
			List<TGIS_Point> list2 = this.GetShapePoints(tgis_Shape);
			bool flag2 = false;
			for (int j = 0; j < list2.Count; j++)
			{
				bool flag3 = TGIS_Utils.GisPoint2Point(list2[j], oldPoint) < tolerance;
				if (flag3)
				{
					list2[j] = newPoint;
					flag2 = true;
				}
			}
			bool flag4 = flag2;
			if (flag4)
			{
				this.SetShapePoints(tgis_Shape, list2);
			}
		}
	}

	/// <summary>
	/// Reads only part 0. SetShapePoints rebuilds the shape as a single part from this list.
	/// </summary>
	private List<TGIS_Point> GetShapePoints(TGIS_Shape shape)
	{
		int numPoints = shape.GetNumPoints();
		List<TGIS_Point> list = new List<TGIS_Point>();
		for (int i = 0; i < numPoints; i++)
		{
			TGIS_Point point = shape.GetPoint(0, i);
			list.Add(point);
		}
		return list;
	}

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

	private double SampleRasterOrDefault(TGIS_LayerPixel raster, TGIS_Point point, double defaultValue)
	{
		double num = defaultValue;
		double value = 0.0;
		bool flag = raster != null && VectorLayerExtensions.TryGetPixelValue(raster, point, out value);
		if (flag)
		{
			// Raster samples are rounded to 3 decimals. A null raster or a failed sample returns
			// the default.
			num = Math.Round(value, 3);
		}
		return num;
	}

	/// <summary>
	/// Increments counter until prefix+counter is not in objectIds. Example: with "C1" and "C2"
	/// taken and counter 1, the result is "C3".
	/// </summary>
	private string MakeUniqueName(Dictionary<string, int> objectIds, string prefix, ref int counter)
	{
		string text;
		for (text = prefix + counter.ToString(); objectIds.ContainsKey(text); text = prefix + counter.ToString())
		{
			counter++;
		}
		return text;
	}

	/// <summary>
	/// Any existing object with the same name is removed first, so the new node replaces it rather
	/// than adding a duplicate key.
	/// </summary>
	private TGIS_Shape CreateNodeShape(TGIS_LayerVector layer, TGIS_Point point, string name, int objectType, FieldCatalog.FieldDefinition[] fields)
	{
		bool flag = mainForm.GetProject().Lists[objectType].ContainsKey(name);
		if (flag)
		{
			mainForm.GetProject().Lists[objectType].Remove(name);
		}
		TGIS_Shape tgis_Shape = AppHelpers.CreatePointShape(layer, point);
		TNode node = new TNode(objectType);
		node.ID = name;
		mainForm.GetProject().Lists[objectType].Add(node.ID, node);
		AppHelpers.CopyStringArray(mainForm.GetProject().DefProp[objectType].Data, node.Data);
		// The layer slot is the object type minus 3.
		int num = objectType - 3;
		mainForm.struct37_0[num].method_7(tgis_Shape, name);
		node.SyncPositionFromShape(tgis_Shape);
		tgis_Shape = tgis_Shape.MakeEditable();
		tgis_Shape.SetField("Name", node.ID);
		// Fields before index 3 are not copied from the defaults. Empty field names are skipped.
		for (int i = 3; i < fields.Length; i++)
		{
			string fieldName = fields[i].ShortName;
			bool flag2 = fieldName != "";
			if (flag2)
			{
				tgis_Shape.SetField(fieldName, node.Data[i]);
			}
		}
		string fieldName2 = FieldCatalog.GetNodeInflowFields()[3].ShortName;
		tgis_Shape.SetField(fieldName2, "1.0");
		return tgis_Shape;
	}

	private TGIS_Shape CreateLinkShape(TGIS_LayerVector layer, TGIS_Point startPoint, TGIS_Point endPoint, string name)
	{
		FieldCatalog.FieldDefinition[] array = FieldCatalog.ConduitFields();
		string[] data = mainForm.GetProject().DefProp[8].Data;
		TGIS_Shape tgis_Shape = layer.CreateShape((TGIS_ShapeType)ShapeTypeCode);
		bool flag = tgis_Shape == null;
		if (flag)
		{
			// If creating the shape without a dimension returns null, it is retried with the
			// layer's default dimension.
			tgis_Shape = layer.CreateShape((TGIS_ShapeType)ShapeTypeCode, layer.DefaultDimension);
		}
		tgis_Shape = tgis_Shape.MakeEditable();
		tgis_Shape.Lock(TGIS_Lock.Projection);
		tgis_Shape.Reset();
		tgis_Shape.AddPart();
		tgis_Shape.AddPoint(startPoint);
		tgis_Shape.AddPoint(endPoint);
		tgis_Shape.Unlock();
		tgis_Shape = tgis_Shape.MakeEditable();
		tgis_Shape.SetField("Name", name);
		try
		{
			for (int i = 3; i < array.Length; i++)
			{
				int num = i;
				switch (num)
				{
				// Fields 23 and 28 are never written. Fields 7 and 8 are skipped when their
				// default is "*".
				case 23:
				case 28:
					continue;
				}
				bool flag2 = (num != 7 && num != 8) || !(data[i] == "*");
				if (flag2)
				{
					string text = array[i].ShortName;
					bool flag3 = !string.IsNullOrEmpty(text);
					if (flag3)
					{
						tgis_Shape.SetField(text, data[i]);
					}
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		return tgis_Shape;
	}

	/// <summary>
	/// Keeps ArrowScale within 1..50 pixels per unit of magnitude.
	/// </summary>
	internal void ClampArrowScale()
	{
		bool flag = this.ArrowScale < 1;
		if (flag)
		{
			this.ArrowScale = 1;
		}
		bool flag2 = this.ArrowScale > 50;
		if (flag2)
		{
			this.ArrowScale = 50;
		}
	}

	/// <summary>
	/// Picks the arrow colour for a magnitude. The first mode is a two-colour threshold at
	/// double_0. The second runs low→mid→high, and the third runs low→high. Values at or beyond
	/// MinLevel or MaxLevel take the end colours, which keeps the divisions below off a zero-width
	/// range.
	/// </summary>
	private void ApplyArrowColor(Pen pen, double value)
	{
		bool flag = mainForm.ModelBridge.gclass313_5 == null;
		if (!flag)
		{
			bool bool_ = mainForm.ModelBridge.gclass313_5.bool_3;
			if (bool_)
			{
				bool flag2 = value < mainForm.ModelBridge.gclass313_5.double_0;
				if (flag2)
				{
					pen.Color = mainForm.ModelBridge.gclass313_5.color_0;
				}
				else
				{
					pen.Color = mainForm.ModelBridge.gclass313_5.color_1;
				}
			}
			else
			{
				bool bool_2 = this.mainForm.ModelBridge.gclass313_5.bool_2;
				if (bool_2)
				{
					bool flag3 = value <= this.MinLevel;
					if (flag3)
					{
						pen.Color = mainForm.ModelBridge.gclass313_5.color_0;
					}
					else
					{
						bool flag4 = value >= this.MaxLevel;
						if (flag4)
						{
							pen.Color = mainForm.ModelBridge.gclass313_5.color_1;
						}
						else
						{
							bool flag5 = value == this.MidLevel;
							if (flag5)
							{
								pen.Color = mainForm.ModelBridge.gclass313_5.color_3;
							}
							else
							{
								bool flag6 = value < this.MidLevel;
								if (flag6)
								{
									// Linear blend within the lower half. Example: Min 0, Mid 5,
									// value 2.5 gives t = 0.5, halfway between color_0 and
									// color_3.
									double num = (value - this.MinLevel) / (this.MidLevel - this.MinLevel);
									Color lowColor = mainForm.ModelBridge.gclass313_5.color_0;
									Color midColor = mainForm.ModelBridge.gclass313_5.color_3;
									double num2 = (double)lowColor.R + (double)(midColor.R - lowColor.R) * num;
									double num3 = (double)lowColor.G + (double)(midColor.G - lowColor.G) * num;
									double num4 = (double)lowColor.B + (double)(midColor.B - lowColor.B) * num;
									// Each channel is clamped to 0..255 before Color.FromArgb,
									// which throws outside that range.
									bool flag7 = num2 < 0.0;
									if (flag7)
									{
										num2 = 0.0;
									}
									bool flag8 = num2 > 255.0;
									if (flag8)
									{
										num2 = 255.0;
									}
									bool flag9 = num3 < 0.0;
									if (flag9)
									{
										num3 = 0.0;
									}
									bool flag10 = num3 > 255.0;
									if (flag10)
									{
										num3 = 255.0;
									}
									bool flag11 = num4 < 0.0;
									if (flag11)
									{
										num4 = 0.0;
									}
									bool flag12 = num4 > 255.0;
									if (flag12)
									{
										num4 = 255.0;
									}
									pen.Color = Color.FromArgb((int)num2, (int)num3, (int)num4);
								}
								else
								{
									double num5 = (value - this.MidLevel) / (this.MaxLevel - this.MidLevel);
									Color midColor2 = mainForm.ModelBridge.gclass313_5.color_3;
									Color highColor = mainForm.ModelBridge.gclass313_5.color_1;
									double num6 = (double)midColor2.R + (double)(highColor.R - midColor2.R) * num5;
									double num7 = (double)midColor2.G + (double)(highColor.G - midColor2.G) * num5;
									double num8 = (double)midColor2.B + (double)(highColor.B - midColor2.B) * num5;
									bool flag13 = num6 < 0.0;
									if (flag13)
									{
										num6 = 0.0;
									}
									bool flag14 = num6 > 255.0;
									if (flag14)
									{
										num6 = 255.0;
									}
									bool flag15 = num7 < 0.0;
									if (flag15)
									{
										num7 = 0.0;
									}
									bool flag16 = num7 > 255.0;
									if (flag16)
									{
										num7 = 255.0;
									}
									bool flag17 = num8 < 0.0;
									if (flag17)
									{
										num8 = 0.0;
									}
									bool flag18 = num8 > 255.0;
									if (flag18)
									{
										num8 = 255.0;
									}
									pen.Color = Color.FromArgb((int)num6, (int)num7, (int)num8);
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
						pen.Color = mainForm.ModelBridge.gclass313_5.color_0;
					}
					else
					{
						bool flag20 = value >= this.MaxLevel;
						if (flag20)
						{
							pen.Color = mainForm.ModelBridge.gclass313_5.color_1;
						}
						else
						{
							// Example: Min 0, Max 10, value 2 gives t = 0.2, so each channel moves
							// 20% from color_0 toward color_1.
							double num9 = (value - this.MinLevel) / (this.MaxLevel - this.MinLevel);
							Color lowColor = mainForm.ModelBridge.gclass313_5.color_0;
							Color highColor = mainForm.ModelBridge.gclass313_5.color_1;
							double num2 = (double)lowColor.R + (double)(highColor.R - lowColor.R) * num9;
							double num3 = (double)lowColor.G + (double)(highColor.G - lowColor.G) * num9;
							double num4 = (double)lowColor.B + (double)(highColor.B - lowColor.B) * num9;
							bool flag21 = num2 < 0.0;
							if (flag21)
							{
								num2 = 0.0;
							}
							bool flag22 = num2 > 255.0;
							if (flag22)
							{
								num2 = 255.0;
							}
							bool flag23 = num3 < 0.0;
							if (flag23)
							{
								num3 = 0.0;
							}
							bool flag24 = num3 > 255.0;
							if (flag24)
							{
								num3 = 255.0;
							}
							bool flag25 = num4 < 0.0;
							if (flag25)
							{
								num4 = 0.0;
							}
							bool flag26 = num4 > 255.0;
							if (flag26)
							{
								num4 = 255.0;
							}
							pen.Color = Color.FromArgb((int)num2, (int)num3, (int)num4);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Draws one arrow per cell for the given time step. Nothing is drawn when there are no cells,
	/// the index is negative or no Graphics is given. Any exception is written to the console, so a
	/// failed arrow never breaks the map repaint.
	/// </summary>
	internal void DrawArrows(int timeIndex, Graphics graphics, bool useScreenPoints)
	{
		bool flag = this.Cells == null || this.Cells.Count == 0;
		if (!flag)
		{
			bool flag2 = timeIndex < 0;
			if (!flag2)
			{
				bool flag3 = graphics == null;
				if (!flag3)
				{
					try
					{
						this.ClampArrowScale();
						TGIS_Extent visibleExtent = mainForm.tgis_ViewerWnd_0.VisibleExtent;
						System.Drawing.PointF[] array = new System.Drawing.PointF[3];
						PointF pointF = PointF.Empty;
						Pen pen = new Pen(Color.Red);
						graphics.SmoothingMode = SmoothingMode.AntiAlias;
						for (int i = 0; i < this.Cells.Count; i++)
						{
							bool flag4 = this.Cells[i] != null;
							if (flag4)
							{
								// In screen-point mode, cells whose IsClosed is false are skipped.
								// Otherwise cells outside the visible extent are skipped.
								bool flag5 = useScreenPoints;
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
									bool flag7 = !TGIS_Utils.GisIsPointInsideExtent(this.Cells[i].Location, visibleExtent);
									if (flag7)
									{
										continue;
									}
									pointF = (PointF)mainForm.tgis_ViewerWnd_0.MapToScreen(this.Cells[i].Location);
								}
								float[] magnitudes = this.Cells[i].XCoordinates;
								float[] angles = this.Cells[i].YCoordinates;
								// Cells with no series, or a series shorter than the time index,
								// are skipped rather than indexed out of range.
								bool flag9 = magnitudes == null || timeIndex >= magnitudes.Length;
								if (!flag9)
								{
									// Zero or negative magnitudes draw nothing, and so never reach
									// the colour ramp.
									bool flag10 = magnitudes[timeIndex] <= 0f;
									if (!flag10)
									{
										double num = (double)magnitudes[timeIndex] * (double)this.ArrowScale;
										this.ApplyArrowColor(pen, (double)magnitudes[timeIndex]);
										double num2 = (double)pointF.X + num * Math.Cos((double)angles[timeIndex]);
										// Y is subtracted because screen Y grows downward while
										// the angle is measured counter-clockwise in radians.
										double num3 = (double)pointF.Y - num * Math.Sin((double)angles[timeIndex]);
										PointF pointF2 = new PointF((float)num2, (float)num3);
										graphics.DrawLine(pen, pointF, pointF2);
										array[0] = pointF2;
										Vector3 vector = new Vector3(pointF2.X - pointF.X, pointF2.Y - pointF.Y);
										Vector3 vector2 = new Vector3(-vector.GetComponent(1), vector.GetComponent(0));
										float num4 = vector.Length();
										// The head is 8 px long, but never longer than the shaft
										// itself and never shorter than 1 px, so short arrows
										// still get a visible head.
										float num5 = 8f;
										bool flag11 = vector.Length() < num5;
										if (flag11)
										{
											num5 = vector.Length();
											bool flag12 = num5 < 1f;
											if (flag12)
											{
												num5 = 1f;
											}
										}
										float num6 = num5 / (2f * num4);
										// 0.5235987755982988 is 30 degrees in radians, so the head
										// is a 60 degree wedge. The vectors are not unit length,
										// so both factors divide by the shaft length. Example:
										// with a 40 px shaft and an 8 px head, the head base sits
										// about 6.93 px back from the tip and each barb reaches 4
										// px to the side.
										float num7 = num5 / (2f * (float)Math.Tan(0.5235987755982988) * num4);
										PointF pointF3 = new PointF((float)((double)array[0].X + (double)(-(double)num7) * vector.GetComponent(0)), (float)((double)array[0].Y + (double)(-(double)num7) * vector.GetComponent(1)));
										array[1] = new PointF((float)((double)pointF3.X + (double)num6 * vector2.GetComponent(0)), (float)((double)pointF3.Y + (double)num6 * vector2.GetComponent(1)));
										array[2] = new PointF((float)((double)pointF3.X + (double)(-(double)num6) * vector2.GetComponent(0)), (float)((double)pointF3.Y + (double)(-(double)num6) * vector2.GetComponent(1)));
										graphics.DrawLine(pen, array[0], array[1]);
										graphics.DrawLine(pen, array[0], array[2]);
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
