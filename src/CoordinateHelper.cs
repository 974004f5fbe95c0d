/*
 * Extension helpers for TatukGIS coordinate systems and extents, a builder for a warning when a
 * vector layer's coordinate system differs from the main viewer's, and a CSV export of every
 * projected coordinate system in the TatukGIS list.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.IO;
using TatukGIS.NDK;

public static class CoordinateHelper
{
	/// <summary>
	/// True for projected or geographic systems. Any other subtype gives false, and so does null,
	/// because both `is` tests fail.
	/// </summary>
	public static bool IsProjectedOrGeographic(this TGIS_CSCoordinateSystem coordinateSystem)
	{
		if (coordinateSystem is TGIS_CSProjectedCoordinateSystem)
		{
			return true;
		}
		if (coordinateSystem is TGIS_CSGeographicCoordinateSystem)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns null when the layer's coordinate system matches the viewer's, so callers can test
	/// for null before warning. Otherwise it returns a localized message that names the layer.
	/// </summary>
	internal static string GetCoordinateSystemMismatchMessage(this TGIS_LayerVector layer)
	{
		FormMain formMain = AppContext.MainForm;
		if (!AppHelpers.SameCoordinateSystem(layer.CS, formMain.GisViewer.CS))
		{
			string text = Localizer2.GetLocalizedString("10027") + AppConstants.ColonSeparator() + "\r\n\r\n" + string.Format(Localizer2.GetLocalizedString("9046"), layer.Name);
			// The extra paragraph is added only when the layer control holds a web tiles layer.
			if (formMain.layerCtrl.FindWebTilesLayer() != null)
			{
				text = text + "\r\n\r\n" + Localizer2.GetLocalizedString("10028");
			}
			return text;
		}
		return null;
	}

	/// <summary>
	/// An extent is empty when either axis spans zero or less. For example, XMin=5 and XMax=5
	/// returns true without looking at Y, and X 0..10 with YMin=3, YMax=1 returns true through the
	/// Y test.
	/// </summary>
	internal static bool IsEmptyExtent(this TGIS_Extent extent)
	{
		if (!(extent.XMax <= extent.XMin))
		{
			return extent.YMax <= extent.YMin;
		}
		return true;
	}

	/// <summary>
	/// The file name is relative, so the CSV is written to the process's current directory and
	/// replaces any earlier export.
	/// </summary>
	internal static void ExportProjectedSystemsCsv()
	{
		TGIS_CSProjectedCoordinateSystemList systemList = new TGIS_CSProjectedCoordinateSystemList();
		int count = systemList.Count();
		List<TGIS_CSProjectedCoordinateSystem> projectedSystems = new List<TGIS_CSProjectedCoordinateSystem>();
		for (int i = 0; i < count; i++)
		{
			if (systemList.get_WKTObject(i) is TGIS_CSProjectedCoordinateSystem projectedSystem)
			{
				projectedSystems.Add(projectedSystem);
			}
		}
		using (StreamWriter streamWriter = new StreamWriter("PCSWMM projected CS.csv"))
		{
			streamWriter.WriteLine("Name, EPSG, Projected Bounds (XMin, YMin, XMax, YMax), WGS84 Bounds (XMin, YMin, XMax, YMax)");
			for (int j = 0; j < projectedSystems.Count; j++)
			{
				string value = projectedSystems[j] + "," + projectedSystems[j].EPSG + "," + FormatExtent(projectedSystems[j].ValidityExtent) + "," + FormatExtent(projectedSystems[j].ValidityExtentWGS);
				streamWriter.WriteLine(value);
			}
		}
	}

	/// <summary>
	/// Values appear in the same order as the header: XMin, YMin, XMax, YMax.
	/// </summary>
	private static string FormatExtent(TGIS_Extent extent)
	{
		return extent.XMin + "," + extent.YMin + "," + extent.XMax + "," + extent.YMax;
	}
}
