/*
 * Builds geometry along a chain of reaches between two end nodes: a bank polygon, a closed outline
 * of the water surface, and a flat list of profile vertices. Node shapes are found by name in any
 * layer. Node water levels come either from the transect manager's computed elevations or from
 * each node's MaxHGL field. At a section the level is interpolated linearly between the reach's
 * upstream and downstream levels, using the section's Slope divided by the reach's offset as the
 * fraction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TatukGIS.NDK;
using PCSWMM;


public class HydraulicProfile
{
	internal PCSWMM.TLink Link = null;
	internal PCSWMM.TNode Node = null;

	internal List<Transect> Reaches = new List<Transect>();
    public HydraulicProfile()
    {
	}

	// Builds a polygon from the bank points of the sections between the end nodes
	internal TGIS_ShapePolygon BuildPolygon()
	{
		TGIS_Shape shape;

		List<TGIS_Point> allPoints = new List<TGIS_Point>();
		List<TGIS_Point> blankPoints = new List<TGIS_Point>();
		TGIS_ShapePolygon polygon = new TGIS_ShapePolygon();
		ProjectLayerSync layerSync = AppContext.MainForm.LayerSync;

		for (int i = 0; i < this.Reaches.Count; i++)
		{
			for (int j = 0; j < this.Reaches[i].profiles.Count; j++)
			{
				ChannelSection polygonKeyPoint = this.Reaches[i].profiles[j];

				if (polygonKeyPoint.Slope < 0.0) continue;

				// The upstream node's point opens the ring once, before the first kept section, so
				// a chain with no kept sections gets no upstream point.
				if (allPoints.Count == 0)
				{
					shape = layerSync.FindShapeInAnyLayer(this.Reaches[i].upstreamShapeName);
					if (shape != null)
						allPoints.Add(this.GetFirstPoint(shape));
				}

				allPoints.Add(polygonKeyPoint.startPoint);
				// End points go to the front so they come back reversed, letting the ring run down
				// one bank and back up the other after the downstream point.
				blankPoints.Insert(0, polygonKeyPoint.endPoint);
			}

			if (i == this.Reaches.Count - 1)
			{
				shape = layerSync.FindShapeInAnyLayer(this.Reaches[i].downstreamShapeName);
				if (shape != null)
					allPoints.Add(this.GetFirstPoint(shape));
			}
		}

		if (blankPoints.Count > 0)
			allPoints.AddRange(blankPoints);

		AppHelpers.SetShapePoints(polygon, allPoints.ToArray());

		return polygon;
	}

	private TGIS_Point GetFirstPoint(TGIS_Shape shape)
	{
		// Reads the first vertex of the first part while the shape is locked at projection level,
		// and unlocks before returning.
		shape = shape.MakeEditable();
		shape.Lock(TGIS_Lock.Projection);
		TGIS_Point result = shape.GetPoint(0, 0);
		shape.Unlock();
		return result;
	}


	internal PointChain BuildHglProfile(bool useComputedHgl)
	{

		TGIS_Shape shapeOne, shapeTwo;
		List<GridVertex> trianglePoints = new List<GridVertex>();
		List<GridVertex> reversedPoints = new List<GridVertex>();
		FormMain formMain = AppContext.MainForm;
		shapeOne = formMain.LayerSync.FindShapeInAnyLayer(this.Link.Node1);
		// Null is returned when the start node shape is missing, when there are no reaches, or
		// when no section gave a return-side vertex.
		if (shapeOne == null)
		{
			return null;
		}
		shapeOne.Lock(TGIS_Lock.Projection);
		TGIS_Point point = shapeOne.Centroid();
		shapeOne.Unlock();

		if (this.Reaches.Count == 0)
		{
			return null;
		}

		shapeTwo = null;

		for (int i = 0; i < this.Reaches.Count; i++)
		{

			if (this.Reaches[i].profiles.Count == 0) continue;

			double upstreamHgl;
			double downstreamHgl;
			if (useComputedHgl)
			{
				formMain.GetTransectManager().elevationByName.TryGetValue(Reaches[i].upstreamShapeName, out upstreamHgl);
				formMain.GetTransectManager().elevationByName.TryGetValue(Reaches[i].downstreamShapeName, out downstreamHgl);
			}
			else
			{
				shapeOne = formMain.LayerSync.FindShapeInAnyLayer(this.Reaches[i].upstreamShapeName);
				shapeTwo = formMain.LayerSync.FindShapeInAnyLayer(this.Reaches[i].downstreamShapeName);

				// A reach is skipped for a missing node shape only in MaxHGL mode; in computed
				// mode shapeTwo is looked up only for the last reach.
				if (shapeOne == null || shapeTwo == null)
					continue;

				upstreamHgl = Convert.ToDouble(shapeOne.GetField("MaxHGL"));
				downstreamHgl = Convert.ToDouble(shapeTwo.GetField("MaxHGL"));
			}

			// The first reach that gets this far adds the start node vertex, even when that reach
			// had no usable sections.
			if (trianglePoints.Count == 0)
			{
				GridVertex vertex = new GridVertex(point, (float)upstreamHgl);
				trianglePoints.Add(vertex);
			}

			for (int j = 0; j < this.Reaches[i].profiles.Count; j++)
			{
				ChannelSection section = this.Reaches[i].profiles[j];

				if (section.Elevations == null || section.Elevations.Count == 0 || (section.Slope < 0))
					continue;

				// With upstream 10, downstream 8, Slope 25 and offset 100, result1 is 0.5 and the
				// level num3 is 9.5; result1 is then reused as the depth above the section's
				// lowest elevation.
				double result1 = (upstreamHgl - downstreamHgl) * section.Slope / this.Reaches[i].offset;
				double num3 = upstreamHgl - result1;
				result1 = num3 - section.MinElevation;
				// A level at or below the section bottom adds one shared vertex at the active
				// point to both lists, so the outline narrows to a point there; otherwise left
				// banks go on the outgoing side and right banks on the return side.
				if (result1 <= 0.0)
				{
					GridVertex vertex;
					vertex = new GridVertex(section.GetActivePoint(), (float)section.MinElevation);
					trianglePoints.Add(vertex);
					reversedPoints.Insert(0, vertex);
				}
				else
				{
					GridVertex vertex;
					vertex = new GridVertex(section.GetLeftBankPoint(num3), (float)num3);
					trianglePoints.Add(vertex);


					vertex = new GridVertex(section.GetRightBankPoint(num3), (float)num3);
					reversedPoints.Insert(0, vertex);
				}
			}


			if (i == this.Reaches.Count - 1)
			{
				if (useComputedHgl)
					shapeTwo = formMain.LayerSync.FindShapeInAnyLayer(this.Reaches[i].downstreamShapeName);

				if (shapeTwo != null)
				{
					shapeTwo.Lock(TGIS_Lock.Projection);
					GridVertex endVertex = new GridVertex(shapeTwo.Centroid(), (float)downstreamHgl);
					shapeTwo.Unlock();
					trianglePoints.Add(endVertex);
				}
			}
		}


		// Outgoing then return points form the outline: start node, left banks downstream, end
		// node, then right banks back upstream.
		if (reversedPoints.Count > 0 && trianglePoints.Count > 0)
		{
			PointChain result = new PointChain(this);
			result.AddPoints(trianglePoints);
			result.AddPoints(reversedPoints);
			return result;
		}
		return null;
	}

	/// <summary>
	/// Each reach with sections and both node shapes adds its two node centroids at their levels.
	/// Then each section with positive Slope adds its own points at the interpolated level. The
	/// list is returned even when empty.
	/// </summary>
	internal List<GridVertex> GetProfilePoints(bool useComputedHgl)
	{
		TGIS_Shape shapeOne, shapeTwo;
		List<GridVertex> list = new List<GridVertex>();
		double max, downstream;

		FormMain formMain = AppContext.MainForm;

		for (int i = 0; i < this.Reaches.Count; i++)
		{
			if (this.Reaches[i].profiles.Count == 0)
				continue;

			shapeOne = formMain.LayerSync.FindShapeInAnyLayer(this.Reaches[i].upstreamShapeName);
			shapeTwo = formMain.LayerSync.FindShapeInAnyLayer(this.Reaches[i].downstreamShapeName);

			if (shapeOne == null || shapeTwo == null)
				continue;

			if (useComputedHgl)
			{
				formMain.GetTransectManager().elevationByName.TryGetValue(Reaches[i].upstreamShapeName, out max);
				formMain.GetTransectManager().elevationByName.TryGetValue(Reaches[i].downstreamShapeName, out downstream);
			}
			else
			{
				max = Convert.ToDouble(shapeOne.GetField("MaxHGL"));
				downstream = Convert.ToDouble(shapeTwo.GetField("MaxHGL"));
			}

			shapeOne.Lock(TGIS_Lock.Projection);
			GridVertex vertex = new GridVertex(shapeOne.Centroid(), (float)max);
			shapeOne.Unlock();
			list.Add(vertex);
			shapeTwo.Lock(TGIS_Lock.Projection);
			vertex = new GridVertex(shapeTwo.Centroid(), (float)downstream);
			shapeTwo.Unlock();
			list.Add(vertex);

			for (int j = 0; j < this.Reaches[i].profiles.Count; j++)
			{
				ChannelSection section = this.Reaches[i].profiles[j];
				if (section.Slope <= 0.0)
					continue;

				double level = max - (max - downstream) * section.Slope / this.Reaches[i].offset;
				section.AddPointsTo(list, (float)level);
			}
		}

		return list;
	}
}
