/*
 * Converts an imported parcel into a TSubcatch carrying its ID, key and area, and writes the same
 * data onto a GIS shape. The outline comes from Vertices, or, when that list is empty, from the
 * endpoints of segments added through AddSegment.
 */
using PCSWMM;
using System.Collections.Generic;
using TatukGIS.NDK;

internal class ParcelItem : ImportItem
{
	internal string Area;

	internal List<Vertex> Vertices;

	internal List<SegmentPair> Segments;

	internal ParcelItem()
	{
		Vertices = new List<Vertex>();
		Segments = new List<SegmentPair>();
	}

	public override TObject FindObject(TProject project)
	{
		TSubcatch tSubcatch = new TSubcatch(null);
		project?.ApplyDefaultsToSubcatch(tSubcatch);
		tSubcatch.ID = GetSafeId();
		tSubcatch.Data[3] = GetKey();
		tSubcatch.Data[7] = Area;
		FillVerticesFromSegments();
		tSubcatch.SetVertexList(Vertices);
		return tSubcatch;
	}

	private void FillVerticesFromSegments()
	{
		// Runs only while Vertices is empty, so repeated calls add nothing. Segments A-B and B-C
		// yield A, B, B, C, with shared endpoints repeated.
		if (Vertices.Count == 0 && Segments.Count > 0)
		{
			for (int i = 0; i < Segments.Count; i++)
			{
				Vertices.Add(Segments[i].StartVertex);
				Vertices.Add(Segments[i].EndVertex);
			}
		}
	}

	internal void AddSegment(Vertex start, Vertex end)
	{
		SegmentPair item = new SegmentPair(start, end);
		Segments.Add(item);
	}

	public override void ApplyShape(TGIS_Shape shape)
	{
		if (shape != null)
		{
			shape.SetField("Area", Area);
			shape.SetField("Descript", GetKey());
			if (GetName() != null)
			{
				shape.SetField("TAG", GetName());
			}
			if (FindObject(null) is TSubcatch tSubcatch)
			{
				tSubcatch.WriteGeometry(shape);
			}
			TGIS_Point tGIS_Point = shape.Centroid();
			shape.SetField("X", tGIS_Point.X);
			shape.SetField("Y", tGIS_Point.Y);
		}
	}
}
