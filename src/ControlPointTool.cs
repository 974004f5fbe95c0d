using System.Collections.Generic;
using TatukGIS.NDK;

/// <summary>
/// The control point tool of the main window: while it is active, a point moved on its source or
/// target layer has its new position recorded here, by shape id.
/// </summary>
internal class ControlPointTool
{
	internal bool IsActive;

	internal string SourceLayerName;

	private string targetLayerName;

	internal readonly Dictionary<long, TGIS_Point> SourcePoints = new Dictionary<long, TGIS_Point>();

	internal readonly Dictionary<long, TGIS_Point> TargetPoints = new Dictionary<long, TGIS_Point>();

	internal string GetTargetLayerName()
	{
		return targetLayerName;
	}

	internal void UpdateSourcePoint(TGIS_Shape shape)
	{
		SourcePoints[shape.Uid] = shape.Centroid();
	}

	internal void UpdateTargetPoint(TGIS_Shape shape)
	{
		TargetPoints[shape.Uid] = shape.Centroid();
	}
}
