/*
 * Holds zonal statistics for one polygon. The constructor copies a source polygon's uid and
 * geometry. ZoneStatistics then fills CellCount, Min, Max and Mean, and ToString emits them
 * tab-separated. NoDataMarker gives a localized string only when no cell was counted.
 */
using TatukGIS.NDK;

using static Localizer2;

internal class CellSummary
{
	private TGIS_ShapePolygon polygon;

	private long uid;

	internal int CellCount;

	internal double Max;

	internal double Min;

	internal double Mean;

	internal TGIS_ShapePolygon Polygon
	{
		get
		{
			return this.polygon;
		}
	}

	internal long Uid
	{
		get
		{
			return this.uid;
		}
	}

	internal CellSummary(TGIS_ShapePolygon source)
	{
		this.uid = source.Uid;
		this.polygon = new TGIS_ShapePolygon();
		this.polygon.CopyGeometry(source);
		this.CellCount = 0;
	}

	public override string ToString()
	{
		return this.CellCount.ToString() + "\t" + this.Min.ToString() + "\t" + this.Max.ToString() + "\t" + this.Mean.ToString();
	}

	internal string NoDataMarker
	{
		get
		{
			string result;
			// CellCount stays 0 when ZoneStatistics found neither a data cell inside the polygon
			// nor one under its centroid.
			if (this.CellCount == 0)
			{
				result = GetLocalizedString("9204");
			}
			else
			{
				result = string.Empty;
			}
			return result;
		}
	}
}
