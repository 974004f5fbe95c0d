/*
 * Samples an elevation profile along an arc shape through ProfileLine and exposes its distances
 * and elevations as the transect's X and Y data. PlotTransect draws that data on a chart, and
 * CreateSeriesShell wraps the same profile for a chart series. The constructor also records
 * whether the coordinates are geographic, using the map layers and the main form's transect
 * interval.
 */
using System;
using PCSWMM;
using TatukGIS.NDK;
using Gigasoft.ProEssentials;

internal class ArcTransect : TTransect
{
	// Fields
	private ProfileLine profile;
	private bool isGeographic;

	// Methods
	internal ArcTransect(TGIS_Shape arcShape)
	{
		this.ID = Localizer2.GetLocalizedString("7723");
		FormMain formMain = AppContext.MainForm;
        double num = formMain.GetTransectManager().IntervalValue;
        TGIS_LayerPixel pixelLayer = formMain.GetActivePixelLayer();
		bool flag = false;
		// The arc's own layer is consulted only when no project is open, and the active pixel
		// layer is checked whenever that first test fails.
		if (formMain.GetProject() == null && arcShape.Layer != null && ((TGIS_Layer)arcShape.Layer).CS is TGIS_CSGeographicCoordinateSystem)
		{
			flag = true;
		}
		else if (pixelLayer != null && ((TGIS_Layer)pixelLayer).CS is TGIS_CSGeographicCoordinateSystem)
		{
			flag = true;
		}
		// With geographic coordinates, a configured interval above 0.0005 is replaced by a
		// thousandth of the arc length, floored at 0.0005. For example, length 2 gives 0.002, and
		// length 0.1 gives 0.0001, which becomes 0.0005.
		if (flag && num > 0.0005)
		{
			double num2 = arcShape.Length();
			num2 /= 1000d;
			if (num2 < 0.0005)
			{
				num = 0.0005;
			}
			else
			{
				num = num2;
			}
		}
		this.SetIsGeographic(flag);
		profile = new ProfileLine(arcShape.AsArc(), num, pixelLayer, true);
		Xdata = profile.distances;
		Ydata = profile.elevations;
	}

	internal bool PlotTransect(Pesgo chart)
	{
		string text = profile.GetCoordinateSystemName();
		AttributesControl.PlotTransectChart(chart, this, text, 0d, false);
		// The returned flag comes from the profile, not from the chart call, and tells whether any
		// elevation data was found.
		return profile.HasElevationData();
	}

	internal override TransectGeometry CreateSeriesShell()
	{
		return new TransectChartAdapter(this.ID, profile);
	}

	internal bool GetIsGeographic()
	{
		return this.isGeographic;
	}

	private void SetIsGeographic(bool value)
	{
		this.isGeographic = value;
	}
}
