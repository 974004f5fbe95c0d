/*
 * Generates mesh points inside the rings of selected boundary shapes and then resolves conflicts
 * among them. RunPointGeneration gets rings from BuildPointItems and, for each ring, builds a
 * staggered or square cell grid or places samples along the longest overlapping center line,
 * depending on the ring owner's index. Rings with invalid settings are reported and skipped.
 * CollectPointsAlongLine, TrimShapeToPolygon and AdjustPointsOnArc drop transects at fixed
 * stations along a center line, clip them to the boundary and center them on it; runs of transects
 * that cross each other are handed to TransectManager2 for respacing. For 2D nodes,
 * ResolveNodeConflicts then pushes points out of buffered obstructions with TryPlaceNodeOffset,
 * deletes points that cannot move, and merges moved points with close points of the same ring,
 * using uid ranges stored on each ring during generation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PCSWMM.Scripts;
using TatukGIS.NDK;
using TatukGIS.RTL;

internal partial class MeshBuilder
{
	/// <summary>
	/// Places a transect at every spacing distance along linePoints, clips each to boundary, and
	/// gathers runs of mutually crossing transects in pendingNodes so they can be respaced when the
	/// run ends. It returns without work for fewer than two points or when spacing exceeds the line
	/// length. Each created uid goes into createdTransects through Dictionary.Add, so a repeated
	/// uid would throw.
	/// </summary>
	private void CollectPointsAlongLine(TGIS_ShapePolygon boundary, TGIS_LayerVector transectLayer, List<TGIS_Point> linePoints, TGIS_Shape centerLine, double spacing, double transectLength, Dictionary<long, int> createdTransects, StringBuilder log)
	{
		TGIS_Point segmentStart;
		TGIS_Point segmentEnd;
		TGIS_Point stationPoint;
		TGIS_Shape transect;
		TGIS_Shape previousTransect = null;
		bool isStartSide = false;
		// Holds the transects of the current crossing run; they are flushed through
		// SpaceTransectNodes when the crossing side changes, when a transect breaks the run, or
		// after the last station.
		Dictionary<long, TransectManager2.TransectNode> pendingNodes = new Dictionary<long, TransectManager2.TransectNode>();
		if (linePoints.Count < 2)
		{
			return;
		}
		// distances[i] is the cumulative length from linePoints[0] to linePoints[i]; points (0,0),
		// (10,0), (10,10) give 0, 10, 20.
		double[] distances = new double[linePoints.Count];
		double totalLength = 0.0;
		stationPoint = (segmentStart = linePoints[0]);
		distances[0] = 0.0;
		for (int i = 1; i < linePoints.Count; i++)
		{
			segmentEnd = linePoints[i];
			totalLength += TGIS_Utils.GisPoint2Point(segmentStart, segmentEnd);
			distances[i] = totalLength;
			segmentStart = segmentEnd;
		}
		if (spacing > totalLength)
		{
			return;
		}
		// This is a static property, so every TransectNode shares it and it stays set to this
		// boundary after the method returns.
		TransectManager2.TransectNode.ExclusionPolygon = boundary;
		// The count is truncated and the first station lies at spacing, not at 0. With a total of
		// 20 and spacing 4 the stations are 4, 8, 12, 16, 20; with spacing 6 they are 6, 12, 18,
		// and the last 2 units get no transect.
		int stationCount = (int)(totalLength / spacing);
		double station = 0.0;
		// Stations only increase, so each segment search resumes at the segment used for the
		// previous station.
		int startIndex = 1;
		long firstUid = -1L;
		double halfLength = transectLength;
		Dictionary<long, double> stations = new Dictionary<long, double>();
		Dictionary<long, TransectManager2.TransectNode> createdNodes = new Dictionary<long, TransectManager2.TransectNode>();
		mainForm.ShowRadarProgress(Localizer2.GetLocalizedString("8400"), stationCount);
		for (int n = 0; n < stationCount; n++)
		{
			station += spacing;
			long uid = -1L;
			TransectManager2.TransectNode node = null;
			// Finds where the station lies: first as an exact vertex distance, otherwise inside
			// the open interval of one segment.
			for (int index = startIndex; index < distances.Length; index++)
			{
				// A station on a vertex gets its transect at that vertex, oriented by the segment
				// ending there, without the boundary test used for interpolated stations.
				if (distances[index] == station)
				{
					segmentStart = linePoints[index - 1];
					segmentEnd = linePoints[index];
					double angle = mainForm.MapPanel.GetSegmentAngle(segmentStart, segmentEnd);
					// Node keeps the untrimmed transect ends and the station as MidPoint;
					// TrimShapeToPolygon later uses MidPoint to choose which clipped part to keep.
					if (mainForm.GetTransectManager().CreateTransectAtPoint(segmentEnd, angle, transectLayer, log, transectLength, out uid))
					{
						createdTransects.Add(uid, 8);
						stations.Add(uid, station);
						node = new TransectManager2.TransectNode(uid);
						transect = transectLayer.GetShape(uid);
						node.StartPoint = transect.GetPoint(0, 0);
						node.SetEndPoint(transect.GetPoint(0, 1));
						node.MidPoint = segmentEnd;
						createdNodes.Add(uid, node);
					}
					startIndex = index;
					stationPoint = segmentEnd;
					break;
				}
				// Same as distances[index-1] < station < distances[index]. Station 12 on the
				// segment (10,0)-(10,10) spanning 10 to 20 gives fraction 0.2 and the point
				// (10,2).
				if (distances[index - 1] < station && !(station >= distances[index]))
				{
					segmentStart = linePoints[index - 1];
					segmentEnd = linePoints[index];
					double x = segmentStart.X + (segmentEnd.X - segmentStart.X) * (station - distances[index - 1]) / (distances[index] - distances[index - 1]);
					double y = segmentStart.Y + (segmentEnd.Y - segmentStart.Y) * (station - distances[index - 1]) / (distances[index] - distances[index - 1]);
					stationPoint = new TGIS_Point(x, y);
					if (TGIS_Utils.GisIsPointInsidePolygon(stationPoint, boundary))
					{
						double angle = mainForm.MapPanel.GetSegmentAngle(segmentStart, segmentEnd);
						if (mainForm.GetTransectManager().CreateTransectAtPoint(stationPoint, angle, transectLayer, log, transectLength, out uid))
						{
							createdTransects.Add(uid, 8);
							stations.Add(uid, station);
							node = new TransectManager2.TransectNode(uid);
							transect = transectLayer.GetShape(uid);
							node.StartPoint = transect.GetPoint(0, 0);
							node.SetEndPoint(transect.GetPoint(0, 1));
							node.MidPoint = stationPoint;
							createdNodes.Add(uid, node);
						}
					}
					else
					{
						// Stations outside the boundary get no transect; uid -1 skips all later
						// steps, and previousTransect stays on the last transect that survived.
						uid = -1L;
					}
					startIndex = index;
					break;
				}
			}
			halfLength = transectLength / 2.0;
			// TrimShapeToPolygon may delete the transect and set uid to -1, which the next check
			// sees.
			if (uid > 0)
			{
				transect = transectLayer.GetShape(uid);
				if (transect != null)
				{
					transect = transect.MakeEditable();
					transect.SetField(JunctionNameField, centerLine.Uid);
					TrimShapeToPolygon(transect, boundary, node, centerLine, ref uid);
				}
			}
			if (uid > 0)
			{
				// firstUid is the first surviving transect and is passed to CollectNodesAfter.
				if (firstUid < 0)
				{
					firstUid = uid;
				}
				transect = transectLayer.GetShape(uid);
				if (transect != null)
				{
					transect = transect.MakeEditable();
					// Trimming changed the geometry, so the node's ends are read again from the
					// trimmed shape.
					if (node != null)
					{
						node.StartPoint = transect.GetPoint(0, 0);
						node.SetEndPoint(transect.GetPoint(0, 1));
					}
					if (previousTransect != null)
					{
						// A single crossing with the previous transect decides the side: which
						// half of this transect it falls in. If the side differs from the run's
						// current side, the pending run is spaced with its old side before
						// isStartSide flips; otherwise CollectNodesAfter extends the run.
						TGIS_PointList crossings = previousTransect.GetCrossings(transect);
						if (crossings != null && crossings.Count == 1)
						{
							segmentStart = transect.GetPoint(0, 0);
							double crossingDistance = TGIS_Utils.GisPoint2Point(segmentStart, crossings.get_Items(0));
							bool spaced = false;
							// For a transect of length 40, a crossing 12 from its start lies on
							// the start side.
							if (crossingDistance < transect.Length() / 2.0)
							{
								if (!isStartSide && pendingNodes.Count > 0)
								{
									spaced = true;
									mainForm.GetTransectManager().SpaceTransectNodes(transectLayer, pendingNodes, isStartSide, stations, halfLength, centerLine, spacing, boundary, createdNodes, false);
								}
								isStartSide = true;
							}
							else
							{
								if (isStartSide && pendingNodes.Count > 0)
								{
									spaced = true;
									mainForm.GetTransectManager().SpaceTransectNodes(transectLayer, pendingNodes, isStartSide, stations, halfLength, centerLine, spacing, boundary, createdNodes, false);
								}
								isStartSide = false;
							}
							if (!spaced)
							{
								mainForm.GetTransectManager().CollectNodesAfter(createdTransects, pendingNodes, transect, firstUid, centerLine);
							}
						}
						else if (pendingNodes.Count > 0)
						{
							// With no single crossing, the run ends and is spaced if this node can
							// extend to the center line or crosses no pending transect; if it
							// crosses one, it joins the run instead.
							if (node != null && node.CanExtendTo(centerLine, null))
							{
								mainForm.GetTransectManager().SpaceTransectNodes(transectLayer, pendingNodes, isStartSide, stations, halfLength, centerLine, spacing, boundary, createdNodes, false);
							}
							else
							{
								bool crossesPending = false;
								foreach (long key in pendingNodes.Keys)
								{
									int pendingUid = (int)key;
									if (transectLayer.GetShape(pendingUid).Cross(transect))
									{
										crossesPending = true;
										break;
									}
								}
								if (crossesPending)
								{
									node = new TransectManager2.TransectNode(transect.Uid);
									node.StartPoint = transect.GetPoint(0, 0);
									node.SetEndPoint(transect.GetPoint(0, 1));
									// GisPointOnLine projects the station onto the transect; if
									// the station is within 1.0 of that point it stays the
									// midpoint, otherwise the transect's center is used.
									TGIS_Point seedPoint = TGIS_Utils.GisPointOnLine(node.StartPoint, node.GetEndPoint(), stationPoint);
									if (TGIS_Utils.GisPoint2Point(stationPoint, seedPoint) < 1.0)
									{
										node.MidPoint = stationPoint;
									}
									else
									{
										node.SetMidPointToCenter();
									}
									pendingNodes.Add(transect.Uid, node);
								}
								else
								{
									mainForm.GetTransectManager().SpaceTransectNodes(transectLayer, pendingNodes, isStartSide, stations, halfLength, centerLine, spacing, boundary, createdNodes, false);
								}
							}
						}
					}
					// Only transects that survive trimming become the comparison target for the
					// next station.
					previousTransect = transect;
				}
			}
			mainForm.SetRadarProgressValue(n);
		}
		// Flushes a run still pending after the last station.
		if (pendingNodes.Count > 0)
		{
			mainForm.GetTransectManager().SpaceTransectNodes(transectLayer, pendingNodes, isStartSide, stations, halfLength, centerLine, spacing, boundary, createdNodes, false);
		}
	}

	/// <summary>
	/// Clips transect to boundary; a null boundary or node leaves it unchanged. If no part lies
	/// inside, the shape is deleted and uid becomes -1. A single clipped part passes its ends to
	/// ExtendLineShape. With several parts, the part whose end-point extent holds node.MidPoint is
	/// centered on the center line and used; if none holds it, the shape is deleted as well.
	/// </summary>
	internal static void TrimShapeToPolygon(TGIS_Shape transect, TGIS_Shape boundary, TransectManager2.TransectNode node, TGIS_Shape centerLine, ref long uid)
	{
		TGIS_LayerVector layer = transect.Layer;
		double tolerance = 0.1;
		if (boundary == null || node == null)
		{
			return;
		}
		TGIS_Shape clipped = transect.Intersection(boundary, true);
		if (clipped == null)
		{
			if (layer != null)
			{
				layer.Delete(uid);
			}
			uid = -1L;
			return;
		}
		int numParts = clipped.GetNumParts();
		if (numParts == 1)
		{
			int numPoints = clipped.GetNumPoints();
			TGIS_Point firstPoint = clipped.GetPoint(0, 0);
			TGIS_Point lastPoint = clipped.GetPoint(0, numPoints - 1);
			ExtendLineShape(transect, firstPoint, lastPoint, tolerance);
			return;
		}
		int i;
		for (i = 0; i < numParts; i++)
		{
			int partSize = clipped.GetPartSize(i);
			TGIS_Point partStart = clipped.GetPoint(i, 0);
			TGIS_Point partEnd = clipped.GetPoint(i, partSize - 1);
			// The extent is built from the part's two end points only, not from its inner
			// vertices.
			TGIS_Extent partExtent = AppHelpers.ExtentFromPoints(partStart, partEnd);
			if (TGIS_Utils.GisIsPointInsideExtent(node.MidPoint, partExtent))
			{
				AdjustPointsOnArc(centerLine, node.MidPoint, ref partStart, ref partEnd);
				ExtendLineShape(transect, partStart, partEnd, tolerance);
				break;
			}
		}
		// i reaches numParts only when the loop found no part and never broke.
		if (i >= numParts)
		{
			if (layer != null)
			{
				layer.Delete(uid);
			}
			uid = -1L;
		}
	}

	/// <summary>
	/// When the segment from startPoint to endPoint crosses centerLine at least twice and one
	/// crossing lies within 1e-5 of anchor, the longer side is shortened so that crossing becomes
	/// the midpoint. With fewer crossings, or none at anchor, both points are left as they are.
	/// </summary>
	private static void AdjustPointsOnArc(TGIS_Shape centerLine, TGIS_Point anchor, ref TGIS_Point startPoint, ref TGIS_Point endPoint)
	{
		TGIS_ShapeArc arc = new TGIS_ShapeArc();
		AppHelpers.SetShapeLine(arc, startPoint, endPoint);
		TGIS_PointList crossings = arc.GetCrossings(centerLine);
		if (crossings == null || crossings.Count <= 1)
		{
			return;
		}
		for (int i = 0; i < crossings.Count; i++)
		{
			TGIS_Point crossing = crossings.get_Items(i);
			if (!(TGIS_Utils.GisPoint2Point(crossing, anchor) >= 1E-05))
			{
				double toStart = TGIS_Utils.GisPoint2Point(crossing, startPoint);
				double toEnd = TGIS_Utils.GisPoint2Point(crossing, endPoint);
				double x;
				double y;
				// Start 0, crossing 3, end 10 on a line give toStart 3 and toEnd 7; end moves to 3
				// + 7·3/7 = 6, so the segment 0..6 is centred on 3.
				if (toStart < toEnd)
				{
					x = crossing.X + (endPoint.X - crossing.X) * toStart / toEnd;
					y = crossing.Y + (endPoint.Y - crossing.Y) * toStart / toEnd;
					endPoint = new TGIS_Point(x, y);
					return;
				}
				// Otherwise start moves toward the crossing by the difference: start 0, crossing
				// 7, end 10 gives difference 4, new start 4, segment 4..10 centred on 7. Equal
				// distances give difference 0 and no change.
				toEnd = toStart - toEnd;
				x = startPoint.X + (crossing.X - startPoint.X) * toEnd / toStart;
				y = startPoint.Y + (crossing.Y - startPoint.Y) * toEnd / toStart;
				startPoint = new TGIS_Point(x, y);
				return;
			}
		}
	}

	/// <summary>
	/// Builds points ring by ring and collects problems in errors and warnings. Exceptions are
	/// caught and logged rather than thrown, and the finally block always restores status mode and
	/// cursor.
	/// </summary>
	internal void RunPointGeneration(Py2DGeneratePoints tool, List<long> boundaryUids)
	{
		TGIS_LayerVector pointsLayer = null;
		TGIS_LayerVector centerLineLayer = null;
		TGIS_LayerVector obstructionLayer = null;
		List<long> centerLineUids = new List<long>();
		string message = "";
		StringBuilder errors = new StringBuilder();
		StringBuilder warnings = new StringBuilder();
		try
		{
			AppHelpers.ShowWaitCursor();
			TGIS_LayerVector boundingLayer = tool.lyrBounding;
			pointsLayer = tool.lyrPoints;
			centerLineLayer = tool.lyrCenterLine;
			obstructionLayer = tool.lyrObstruction;
			List<ShapeRing> rings = BuildPointItems(boundingLayer, boundaryUids, pointsLayer);
			// The success flag is ignored; demLayer is passed on as TryGetGridLayer returns it.
			mainForm.GetTransectManager().TryGetGridLayer(tool.DEMLayer, out var demLayer);
			ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("8400"), rings.Count, true);
			for (int index = 0; index < rings.Count; index++)
			{
				ShapeRing ring = rings[index];
				progress.Increment(0);
				DeleteShapesOutside(pointsLayer, ring);
				// When the next ring starts, the previous ring's points are all written, so its
				// RingId becomes one past the last uid. Together with PartUid, set before a grid
				// is built, this gives the half-open uid range [PartUid, RingId) that
				// ResolveNodeConflicts uses to find same-ring neighbours.
				if (index > 0)
				{
					rings[index - 1].RingId = pointsLayer.GetLastUid() + 1;
				}
				int meshType = ring.Owner.Index();
				string label = ring.Owner.Label;
				string ringSuffix = $" ({label} {boundingLayer.Caption} Uid={ring.Owner.Uid})";
				int divisions;
				// divisions refines spacing only for sampling that is not 2D nodes: the owner's
				// Kind clamped to 1..FieldCode10, so Kind 0 becomes 1.
				if (tool.Is2Dnodes)
				{
					divisions = 1;
				}
				else if (tool.IsSampling)
				{
					divisions = ring.Owner.Kind;
					if (divisions < 1)
					{
						divisions = 1;
					}
					if (divisions > FieldCode10)
					{
						divisions = FieldCode10;
					}
				}
				else
				{
					divisions = 1;
				}
				// Owner.Index() picks the layout; values other than 0 to 3 create no points. A
				// continue inside the switch moves to the next ring and also skips the type-3
				// duplicate removal below.
				switch (meshType)
				{
				case 0:
				case 3:
				{
					double elevation = ring.Owner.InvertElevation;
					double cellSize = ring.Owner.RimElevation;
					if (cellSize <= 0.0)
					{
						errors.AppendLine(string.Format(Localizer2.GetLocalizedString("1921"), cellSize) + ringSuffix);
						continue;
					}
					// 0.866 approximates √3/2, the height of an equilateral triangle of side
					// cellSize; with rows offset by half a cell this gives a staggered triangular
					// layout. For cellSize 10, rows are 8.66 apart with offset 5; sampling with
					// divisions 2 gives 4.33, 5 and 2.5.
					double rowSpacing = 0.866 * cellSize;
					double rowOffset = cellSize / 2.0;
					if (tool.IsSampling)
					{
						BuildCellGrid(tool.lyrPoints, ring, elevation, rowSpacing / (double)divisions, cellSize / (double)divisions, rowOffset / (double)divisions, demLayer, label, false);
					}
					else
					{
						// BufferSize of a tenth of a cell is the default obstruction buffer, and
						// PartUid marks where this ring's points start. The sampling branch sets
						// neither.
						double factor = cellSize / 10.0;
						ring.PartUid = pointsLayer.GetLastUid() + 1;
						ring.BufferSize = factor;
						BuildCellGrid(pointsLayer, ring, elevation, rowSpacing, cellSize, rowOffset, demLayer, label, true);
					}
					break;
				}
				case 1:
				{
					double elevation = ring.Owner.InvertElevation;
					double cellSize = ring.Owner.RimElevation;
					if (cellSize <= 0.0)
					{
						errors.AppendLine(string.Format(Localizer2.GetLocalizedString("1922"), cellSize) + ringSuffix);
						continue;
					}
					double rowSpacing = cellSize;
					if (rowSpacing <= 0.0)
					{
						errors.AppendLine(string.Format(Localizer2.GetLocalizedString("1923"), rowSpacing) + ringSuffix);
						continue;
					}
					// Square layout: rows as far apart as cells, with no offset.
					double rowOffset = 0.0;
					if (tool.IsSampling)
					{
						BuildCellGrid(tool.lyrPoints, ring, elevation, rowSpacing / (double)divisions, cellSize / (double)divisions, rowOffset / (double)divisions, demLayer, label, false);
					}
					else
					{
						double factor = cellSize / 10.0;
						ring.PartUid = pointsLayer.GetLastUid() + 1;
						ring.BufferSize = factor;
						BuildCellGrid(pointsLayer, ring, elevation, rowSpacing, cellSize, rowOffset, demLayer, label, true);
					}
					break;
				}
				case 2:
				{
					if (centerLineLayer == null)
					{
						if (string.IsNullOrEmpty(CenterLineLayerName))
						{
							errors.AppendLine(Localizer2.GetLocalizedString("1726") + ringSuffix);
						}
						else
						{
							errors.AppendLine(string.Format(Localizer2.GetLocalizedString("1924"), CenterLineLayerName) + ringSuffix);
						}
						continue;
					}
					double cellSize = ring.Owner.RimElevation;
					if (cellSize <= 0.0)
					{
						errors.AppendLine(string.Format(Localizer2.GetLocalizedString("1922"), cellSize) + ringSuffix);
						continue;
					}
					double rowSpacing = cellSize;
					if (rowSpacing <= 0.0)
					{
						errors.AppendLine(string.Format(Localizer2.GetLocalizedString("1923"), rowSpacing) + ringSuffix);
						continue;
					}
					// Among center-line shapes returned for the ring extent, only the one with the
					// greatest length inside the ring polygon is kept; shapes with no overlap
					// count as 0 and ties keep the earliest.
					centerLineUids.Clear();
					List<long> candidates = VectorLayerExtensions.GetShapeIdsInExtent(centerLineLayer, ring.Extent());
					List<double> overlapLengths = new List<double>();
					for (int i = 0; i < candidates.Count; i++)
					{
						TGIS_Shape shape = centerLineLayer.GetShape(candidates[i]);
						centerLineUids.Add(shape.Uid);
						shape = shape.MakeEditable();
						TGIS_Shape overlap = shape.Intersection(ring.Polygon(), true);
						if (overlap == null)
						{
							overlapLengths.Add(0.0);
						}
						else
						{
							overlapLengths.Add(overlap.Length());
						}
					}
					if (centerLineUids.Count == 0)
					{
						errors.AppendLine(Localizer2.GetLocalizedString("1925") + ringSuffix);
						continue;
					}
					if (centerLineUids.Count > 1)
					{
						int longest = 0;
						for (int j = 1; j < overlapLengths.Count; j++)
						{
							if (overlapLengths[j] > overlapLengths[longest])
							{
								longest = j;
							}
						}
						long longestUid = centerLineUids[longest];
						centerLineUids.Clear();
						centerLineUids.Add(longestUid);
					}
					if (tool.IsSampling)
					{
						TGIS_ShapePolygon ringPolygon = ring.Polygon();
						PlaceSamplePoints(tool.lyrPoints, centerLineLayer, centerLineUids, ringPolygon, rowSpacing / (double)divisions, cellSize / (double)divisions, demLayer, label);
					}
					else
					{
						TGIS_ShapePolygon ringPolygon = ring.Polygon();
						PlaceSamplePoints(pointsLayer, centerLineLayer, centerLineUids, ringPolygon, rowSpacing, cellSize, demLayer, label);
					}
					break;
				}
				}
				// Type-3 grids get RemoveDuplicatePoints over the points related to the ring
				// polygon, using the owner's MaxDepth and SurfaceArea; its findings go to
				// warnings.
				if (meshType == 3 && !tool.IsSampling)
				{
					double maxDepth = ring.Owner.MaxDepth;
					double surfaceArea = ring.Owner.SurfaceArea;
					List<long> related = VectorLayerExtensions.FindRelatedShapes(pointsLayer, ring.Polygon(), SearchScope.Value2, null);
					RemoveDuplicatePoints(pointsLayer, maxDepth, surfaceArea, ring, related, warnings);
				}
			}
			progress.Finish();
			pointsLayer.RecalcExtent();
			if (rings.Count > 0)
			{
				// Closes the last ring's uid range, which the loop above never reaches.
				ShapeRing lastRing = rings[rings.Count - 1];
				lastRing.RingId = pointsLayer.GetLastUid() + 1;
			}
			if (tool.Is2Dnodes)
			{
				// Needs PartUid and RingId of every ring, which are set above.
				ResolveNodeConflicts(obstructionLayer, pointsLayer, demLayer, rings, tool.lyrBounding);
			}
			for (int index = 0; index < rings.Count; index++)
			{
				// Rings are reset only after the conflict pass, which reads their state.
				rings[index].Reset();
			}
			mainForm.RefreshViewer();
			mainForm.RefreshStatusSafe(false);
			mainForm.layerCtrl.LayerTree.RefreshGallery();
		}
		catch (Exception ex)
		{
			errors.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			mainForm.ApplyCurrentStatusMode();
			AppHelpers.ResetCursor();
			// Errors are logged followed by warnings in one call; warnings alone are logged when
			// there are no errors.
			if (errors.Length > 0)
			{
				message = errors.ToString();
				if (warnings.Length > 0)
				{
					message = message + "\r\n" + warnings.ToString();
				}
				if (!string.IsNullOrEmpty(message))
				{
					tool.Log(message);
				}
			}
			else if (warnings.Length > 0)
			{
				tool.Log(warnings.ToString());
			}
		}
	}

	/// <summary>
	/// Turns each boundary shape into rings. The mesh type comes from the first sample field
	/// through ClassifyName; an out-of-range type gets default field values written and becomes
	/// type 0. Rings keep the order of boundaryUids, with one shape's rings together.
	/// </summary>
	private List<ShapeRing> BuildPointItems(TGIS_LayerVector boundingLayer, List<long> boundaryUids, TGIS_LayerVector pointsLayer)
	{
		int index = 0;
		string units = mainForm.GetUnitsForCs(boundingLayer.CS);
		List<ShapeRing> rings = new List<ShapeRing>();
		for (index = 0; index < boundaryUids.Count; index++)
		{
			TGIS_Shape shape = boundingLayer.GetShape(boundaryUids[index]);
			shape = shape.MakeEditable();
			string value = AppHelpers.GetShapeFieldString(shape, SampleFields()[0].FieldName);
			int meshType = ClassifyName(value);
			if (meshType >= MeshTypes().Length)
			{
				SetDefaultFieldValues(shape, units);
				meshType = 0;
			}
			MultiRingShape boundary = new MultiRingShape(shape, meshType);
			rings.AddRange(boundary.Rings);
		}
		return rings;
	}

	/// <summary>
	/// Returns with no change when either layer is missing, there are no rings, no obstructions or
	/// no points.
	/// </summary>
	private void ResolveNodeConflicts(TGIS_LayerVector obstructionLayer, TGIS_LayerVector pointsLayer, TGIS_LayerPixel demLayer, List<ShapeRing> rings, TGIS_LayerVector boundingLayer)
	{
		if (obstructionLayer == null || pointsLayer == null)
		{
			return;
		}
		if (rings != null && rings.Count != 0)
		{
			int index = 0;
			double bufferSize = 0.0;
			// The largest ring BufferSize is the starting buffer; rings that never set one add
			// nothing.
			for (index = 0; index < rings.Count; index++)
			{
				if (rings[index].BufferSize > bufferSize)
				{
					bufferSize = rings[index].BufferSize;
				}
			}
			SpatialItem item;
			double halfSize = 0.0;
			List<long> obstructionIds = AppHelpers.GetAllShapeIds(obstructionLayer);
			if (obstructionIds.Count == 0)
			{
				return;
			}
			List<SpatialItem> items = SpatialIndex.BuildItems(pointsLayer);
			if (items.Count == 0)
			{
				return;
			}
			TGIS_Extent extent = ExpandExtent(obstructionLayer.Extent, pointsLayer.Extent);
			SpatialIndex spatialIndex = SpatialIndex.FromItems(items, extent);
			Dictionary<long, int> rejected = new Dictionary<long, int>();
			TGIS_Topology topology = new TGIS_Topology();
			List<SpatialItem> placed = new List<SpatialItem>();
			int count = obstructionIds.Count;
			mainForm.SetProgressBar(Localizer2.GetLocalizedString("8401"), count);
			// Dividing by 100 steps the bar about every 1%: with 250 obstructions count is 2 and
			// Step runs on every third; below 100 it runs each time.
			count /= 100;
			int stepCounter = 0;
			TGIS_Point[] newPoints = new TGIS_Point[1];
			for (index = 0; index < obstructionIds.Count; index++)
			{
				TGIS_Shape obstruction = obstructionLayer.GetShape(obstructionIds[index]);
				obstruction = obstruction.MakeEditable();
				// A computed resolution replaces bufferSize and is not reset, so later
				// obstructions without one reuse the last value.
				if (TryComputeAverageResolution(obstruction, boundingLayer, out var resolution))
				{
					bufferSize = resolution;
				}
				TGIS_ShapePolygon area;
				if (bufferSize > 0.0)
				{
					area = (TGIS_ShapePolygon)topology.MakeBuffer(obstruction, bufferSize);
				}
				else
				{
					// With no buffer the obstruction itself is used as the search polygon.
					area = obstruction.AsPolygon();
				}
				List<SpatialItem> candidates = spatialIndex.QueryPolygon(area);
				if (candidates.Count > 0)
				{
					for (int i = 0; i < candidates.Count; i++)
					{
						item = candidates[i];
						// A point that failed to move once is skipped for all later obstructions.
						if (rejected.ContainsKey(item.ShapeUid))
						{
							continue;
						}
						if (TryPlaceNodeOffset(demLayer, obstructionLayer, pointsLayer, area, candidates[i], rings))
						{
							placed.Add(candidates[i]);
						}
						else
						{
							// The key is what matters here; the stored value is the obstruction's
							// index.
							rejected.Add(item.ShapeUid, index);
						}
					}
				}
				stepCounter++;
				if (stepCounter > count)
				{
					mainForm.Step(index + 1);
					stepCounter = 0;
				}
			}
			// Points that could not leave an obstruction are deleted.
			if (rejected.Count > 0)
			{
				foreach (long key in rejected.Keys)
				{
					int deletedUid = (int)key;
					pointsLayer.Delete(deletedUid);
				}
			}
			count = placed.Count;
			mainForm.SetProgressBar(Localizer2.GetLocalizedString("8401"), count);
			count /= 100;
			stepCounter = 0;
			for (index = 0; index < placed.Count; index++)
			{
				stepCounter++;
				if (stepCounter > count)
				{
					mainForm.Step(index + 1);
					stepCounter = 0;
				}
				item = placed[index];
				TGIS_Shape shape = pointsLayer.GetShape(placed[index].ShapeUid);
				if (shape.IsDeleted)
				{
					continue;
				}
				// Merge pass: a square of side RimElevation centred on each moved point is
				// searched, and the first same-ring neighbour closer than half that side is
				// merged. With RimElevation 10, a moved point (0,0) and a neighbour (3,0) at
				// distance 3 < 5, the point moves to (1.5,0) and the neighbour is deleted.
				halfSize = item.Attributes.Owner.RimElevation / 2.0;
				extent.XMax = item.Location.X + halfSize;
				extent.XMin = item.Location.X - halfSize;
				extent.YMax = item.Location.Y + halfSize;
				extent.YMin = item.Location.Y - halfSize;
				// obstructionIds is reused here to hold the uids of points inside the square.
				obstructionIds = FindNodesInExtent(items, extent);
				if (obstructionIds.Count >= 2)
				{
					for (int j = 0; j < obstructionIds.Count; j++)
					{
						if (obstructionIds[j] == item.ShapeUid)
						{
							continue;
						}
						// Only neighbours whose uid lies in this ring's range [PartUid, RingId)
						// are merged.
						if (item.Attributes.PartUid <= obstructionIds[j] && obstructionIds[j] < item.Attributes.RingId)
						{
							TGIS_Shape neighbour = pointsLayer.GetShape(obstructionIds[j]);
							if (neighbour.IsDeleted)
							{
								continue;
							}
							TGIS_Point neighbourPoint = neighbour.GetPoint(0, 0);
							if (TGIS_Utils.GisPoint2Point(neighbourPoint, item.Location) >= halfSize)
							{
								continue;
							}
							newPoints[0] = new TGIS_Point((item.Location.X + neighbourPoint.X) / 2.0, (item.Location.Y + neighbourPoint.Y) / 2.0);
							AppHelpers.SetShapePoints(shape, newPoints);
							AddElevationOffset(shape, demLayer, newPoints[0]);
							pointsLayer.Delete(neighbour.Uid);
							break;
						}
					}
				}
			}
			mainForm.CloseBar();
		}
	}

	/// <summary>
	/// Averages ResolutionField over the bounding shapes found for the obstruction and divides by
	/// 10: values 4 and 6 give 0.5. A zero total, including no shapes found, or any exception gives
	/// false and 0.
	/// </summary>
	private bool TryComputeAverageResolution(TGIS_Shape obstruction, TGIS_LayerVector boundingLayer, out double resolution)
	{
		try
		{
			List<long> boundingIds = VectorLayerExtensions.FindShapesWithProgress(boundingLayer, obstruction, delegate
			{
			});
			double total = 0.0;
			for (int i = 0; i < boundingIds.Count; i++)
			{
				TGIS_Shape shape = boundingLayer.GetShape(boundingIds[i]);
				shape = shape.MakeEditable();
				total += AppHelpers.GetShapeFieldDouble(shape, ResolutionField);
			}
			if (total > 0.0)
			{
				resolution = total / (double)boundingIds.Count / 10.0;
				return true;
			}
		}
		catch
		{
		}
		resolution = 0.0;
		return false;
	}

	/// <summary>
	/// Linear scan over all items, with bounds counted as inside.
	/// </summary>
	private List<long> FindNodesInExtent(List<SpatialItem> items, TGIS_Extent extent)
	{
		List<long> nodeIds = new List<long>();
		for (int i = 0; i < items.Count; i++)
		{
			TGIS_Point location = items[i].Location;
			if (extent.XMin <= location.X && location.X <= extent.XMax && extent.YMin <= location.Y && location.Y <= extent.YMax)
			{
				nodeIds.Add(items[i].ShapeUid);
			}
		}
		return nodeIds;
	}

	/// <summary>
	/// Looks for a new spot for a point inside an obstruction buffer by stepping along its ring's
	/// cell steps. It tries up to 5 positions backward, then up to 4 forward. A position is
	/// accepted only if it lies outside area, touches no obstruction shape and is inside the ring.
	/// A point in no ring fails at once.
	/// </summary>
	private bool TryPlaceNodeOffset(TGIS_LayerPixel demLayer, TGIS_LayerVector obstructionLayer, TGIS_LayerVector pointsLayer, TGIS_ShapePolygon area, SpatialItem item, List<ShapeRing> rings)
	{
		ShapeRing ring = FindSegmentAt(item, rings);
		if (ring == null)
		{
			return false;
		}
		item.Attributes = ring;
		double originX = item.Location.X;
		double originY = item.Location.Y;
		TGIS_Point point = item.Location;
		double x;
		double y;
		bool found = false;
		// For origin (100,100) and steps (2,1), clockwise tries (98,99) to (90,95), then (102,101)
		// to (108,104); counter-clockwise mirrors the Y step.
		if (ring.IsClockwise)
		{
			x = originX - ring.CellStepX;
			y = originY - ring.CellStepY;
		}
		else
		{
			x = originX - ring.CellStepX;
			y = originY + ring.CellStepY;
		}
		for (int i = 0; i < 5; i++)
		{
			point = new TGIS_Point(x, y);
			if (!TGIS_Utils.GisIsPointInsidePolygon(point, area) && obstructionLayer.Locate(point, 0.0) == null && ring.IsPointInside(point))
			{
				found = true;
				break;
			}
			if (ring.IsClockwise)
			{
				x -= ring.CellStepX;
				y -= ring.CellStepY;
			}
			else
			{
				x -= ring.CellStepX;
				y += ring.CellStepY;
			}
		}
		if (!found)
		{
			if (ring.IsClockwise)
			{
				x = originX + ring.CellStepX;
				y = originY + ring.CellStepY;
			}
			else
			{
				x = originX + ring.CellStepX;
				y = originY - ring.CellStepY;
			}
			for (int j = 0; j < 4; j++)
			{
				point = new TGIS_Point(x, y);
				if (!TGIS_Utils.GisIsPointInsidePolygon(point, area) && obstructionLayer.Locate(point, 0.0) == null && ring.IsPointInside(point))
				{
					found = true;
					break;
				}
				if (ring.IsClockwise)
				{
					x += ring.CellStepX;
					y += ring.CellStepY;
				}
				else
				{
					x += ring.CellStepX;
					y -= ring.CellStepY;
				}
			}
		}
		if (found)
		{
			// A spot that lies inside any ring whose owner has a higher Uid is rejected as well.
			for (int k = 0; k < rings.Count; k++)
			{
				if (rings[k].Owner.Uid > ring.Owner.Uid && rings[k].IsPointInside(point))
				{
					found = false;
					break;
				}
			}
		}
		if (found)
		{
			// On success the shape, the item's stored location and the elevation offset are all
			// updated to the new point.
			TGIS_Shape shape = pointsLayer.GetShape(item.ShapeUid);
			AppHelpers.SetShapePoints(shape, new TGIS_Point[] { point });
			item.Location = point;
			AddElevationOffset(shape, demLayer, point);
			return true;
		}
		return false;
	}
}
