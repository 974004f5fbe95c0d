/*
 * Builds an elevation profile along an arc. The constructor picks a pixel layer, samples its
 * elevations at a fixed spacing, records each sample's distance from the start, and interpolates
 * elevations at the arc's interior vertices. While it samples, the viewer is locked and switched
 * to the layer's coordinate system, and a finally block restores it. Refresh recomputes distances
 * without resampling, and AnnotateGraph marks each vertex on a ProEssentials graph.
 */
using System.Collections.Generic;
using System.Drawing;
using Gigasoft.ProEssentials;
using TatukGIS.NDK;

#nullable disable

internal class ProfileLine : ArcPointSnapper
{
	/// <summary>
	/// Distance of each sample from the start, parallel to elevations.
	/// </summary>
	internal List<double> distances;

	internal List<double> elevations;

	/// <summary>
	/// One entry per vertex: the first sample, the interpolated interior values, then the last
	/// sample.
	/// </summary>
	internal List<double> interpolatedElevations;

	private double sampleSpacing;

	/// <summary>
	/// True only while SampleElevations has switched the viewer to the layer's coordinate system.
	/// </summary>
	private bool isReprojected;

	private bool interpolate;

	protected TGIS_LayerPixel demLayer;

	private FormMain formMain;

	private TGIS_CSCoordinateSystem viewerCs;

	internal bool GetInterpolate()
	{
		return interpolate;
	}

	private void SetInterpolate(bool value)
	{
		interpolate = value;
	}

	internal ProfileLine(TGIS_ShapeArc arc, double spacing, TGIS_LayerPixel layer = null, bool interpolate = true)
		: base(arc)
	{
		formMain = AppContext.MainForm;
		isReprojected = false;
		sampleSpacing = spacing;
		SetInterpolate(interpolate);
		if (layer == null)
		{
			LoadDefaultLayer();
		}
		else
		{
			demLayer = layer;
		}
		distances = new List<double>();
		elevations = new List<double>();
		SampleElevations();
	}

	internal bool HasElevationData()
	{
		if (demLayer != null && distances != null)
		{
			return distances.Count > 0;
		}
		return false;
	}

	internal override TGIS_Point GetPoint(int pointIndex)
	{
		TGIS_Point result = base.GetPoint(pointIndex);
		// Only while sampling is each point passed through the layer system's FromCS, together
		// with the saved viewer system.
		if (isReprojected)
		{
			result = demLayer.CS.FromCS(viewerCs, result);
		}
		return result;
	}

	private void ReprojectViewer()
	{
		viewerCs = formMain.tgis_ViewerWnd_0.CS;
		if (!demLayer.CS.IsSame(viewerCs))
		{
			formMain.tgis_ViewerWnd_0.Lock();
			formMain.tgis_ViewerWnd_0.CS = demLayer.CS;
			isReprojected = true;
			SetArc(GetArc());
		}
	}

	private void SampleElevations()
	{
		// Captured before the coordinate system switch, so the finally block can restore the same
		// view.
		TGIS_Extent visibleExtent = formMain.tgis_ViewerWnd_0.VisibleExtent;
		if (demLayer == null)
		{
			return;
		}
		try
		{
			ReprojectViewer();
			List<TGIS_Point> points = CollectSpacedPoints(sampleSpacing, false);
			elevations = new List<double>();
			ElevationSampler sampler = new ElevationSampler(demLayer);
			sampler.GetElevations(points, elevations, GetInterpolate());
			// Distances are built from the same point list, and they must exist before vertex
			// interpolation reads them.
			ComputeDistances(sampleSpacing, points);
			InterpolateVertexElevations();
		}
		finally
		{
			if (isReprojected)
			{
				formMain.tgis_ViewerWnd_0.CS = viewerCs;
				formMain.tgis_ViewerWnd_0.VisibleExtent = visibleExtent;
				formMain.tgis_ViewerWnd_0.Unlock();
				isReprojected = false;
			}
		}
	}

	internal void Refresh()
	{
		// Recomputes distances from the current arc; elevations keep their earlier samples.
		List<TGIS_Point> points = CollectSpacedPoints(sampleSpacing, false);
		ComputeDistances(sampleSpacing, points);
	}

	/// <summary>
	/// Interior samples are counted as exactly one spacing apart. The last sample gets the arc's
	/// final vertex distance, or, when there are no vertex distances, the real gap to the previous
	/// point. Example: spacing 10, four points and a final vertex distance of 27 give 0, 10, 20,
	/// 27.
	/// </summary>
	private void ComputeDistances(double spacing, List<TGIS_Point> points)
	{
		int last = points.Count - 1;
		distances = new List<double> { 0.0 };
		double distance = 0.0;
		for (int i = 1; i < last; i++)
		{
			distance += spacing;
			distances.Add(distance);
		}
		int previous = last - 1;
		// With fewer than two points, only the starting 0 is recorded.
		if (previous < 0)
		{
			return;
		}
		if (vertexDistances != null && vertexDistances.Length != 0)
		{
			last = vertexDistances.Length - 1;
			distance = vertexDistances[last];
		}
		else
		{
			spacing = TGIS_Utils.GisPoint2Point(points[previous], points[last]);
			distance += spacing;
		}
		distances.Add(distance);
	}

	private void InterpolateVertexElevations()
	{
		interpolatedElevations = new List<double>();
		if (elevations == null || elevations.Count == 0)
		{
			return;
		}
		interpolatedElevations.Add(elevations[0]);
		for (int i = 1; i < vertices.Count - 1; i++)
		{
			for (int j = 1; j < distances.Count; j++)
			{
				// Each interior vertex is interpolated linearly between the samples around its
				// distance; a vertex at 15, between samples at 10 (elevation 100) and 20
				// (elevation 110), gets 105.
				if (distances[j - 1] <= vertexDistances[i] && vertexDistances[i] <= distances[j])
				{
					double item = elevations[j - 1] + (elevations[j] - elevations[j - 1]) * (vertexDistances[i] - distances[j - 1]) / (distances[j] - distances[j - 1]);
					interpolatedElevations.Add(item);
				}
			}
		}
		interpolatedElevations.Add(elevations[elevations.Count - 1]);
	}

	protected virtual void LoadDefaultLayer()
	{
		demLayer = formMain.GetActivePixelLayer();
	}

	/// <summary>
	/// annotationIndex is moved past the entries added here, so the caller can keep appending.
	/// </summary>
	internal void AnnotateGraph(Pesgo graph, ref int annotationIndex)
	{
		int selectedIndex = GetEditedPointIndex();
		// Annotations are added only when there is exactly one interpolated elevation for each
		// vertex distance.
		if (vertexDistances == null || interpolatedElevations == null || vertexDistances.Length != interpolatedElevations.Count)
		{
			return;
		}
		for (int i = 0; i < vertexDistances.Length; i++)
		{
			graph.PeAnnotation.Graph.Axis[annotationIndex] = 0;
			graph.PeAnnotation.Graph.X[annotationIndex] = vertexDistances[i];
			graph.PeAnnotation.Graph.Y[annotationIndex] = interpolatedElevations[i];
			graph.PeAnnotation.Graph.Type[annotationIndex] = 6;
			if (i == selectedIndex)
			{
				graph.PeAnnotation.Graph.Color[annotationIndex] = Color.Red;
			}
			else
			{
				graph.PeAnnotation.Graph.Color[annotationIndex] = Color.Green;
			}
			graph.PeAnnotation.Graph.Text[annotationIndex] = "";
			annotationIndex++;
		}
	}

	/// <summary>
	/// Returns the editor's point position while the editor holds a shape, and -1 otherwise; any
	/// exception from the editor also gives -1, so no vertex is highlighted.
	/// </summary>
	private int GetEditedPointIndex()
	{
		int result = -1;
		try
		{
			if (formMain.tgis_ViewerWnd_0.Editor.CurrentShape != null)
			{
				return formMain.tgis_ViewerWnd_0.Editor.PointPos;
			}
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// Returns the units text for the layer's coordinate system, or the application's units when
	/// there is no layer.
	/// </summary>
	internal string GetCoordinateSystemName()
	{
		if (demLayer != null)
		{
			return formMain.GetUnitsForCs(demLayer.CS);
		}
		return formMain.GetUnitsText();
	}
}
