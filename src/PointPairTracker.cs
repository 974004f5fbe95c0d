/*
 * Keeps an indexed pair of points, measures distance to the second one, and reprojects both points
 * together.
 */
using System;
using TatukGIS.NDK;

internal class PointPairTracker
{
	internal int Index;

	internal TGIS_Point FirstPoint;

	internal TGIS_Point SecondPoint;

	internal double DistanceTo(TGIS_Point point)
	{
		// Plain Euclidean distance in map units; FirstPoint plays no part.
		double dx = point.X - SecondPoint.X;
		double dy = point.Y - SecondPoint.Y;
		return Math.Sqrt(dx * dx + dy * dy);
	}

	internal void Reproject(TGIS_CSCoordinateSystem sourceCS, TGIS_CSCoordinateSystem targetCS)
	{
		FirstPoint = targetCS.ToCS(sourceCS, FirstPoint);
		SecondPoint = targetCS.ToCS(sourceCS, SecondPoint);
	}
}
