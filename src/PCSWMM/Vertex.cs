/*
 * A serializable x/y coordinate pair that converts to and from TatukGIS TGIS_Point values.
 */
using System;
using TatukGIS.NDK;

namespace PCSWMM
{
	[Serializable]
	public struct Vertex
	{
		public Vertex(double x, double y)
		{
			this.X = x;
			this.Y = y;
		}

		public Vertex(TGIS_Point point)
		{
			this.X = point.X;
			this.Y = point.Y;
		}

		internal TGIS_Point ToPoint()
		{
			return new TGIS_Point(this.X, this.Y);
		}

		public double X;

		public double Y;
	}
}
