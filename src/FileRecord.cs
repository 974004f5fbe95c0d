/*
 * Holds an optional lon/lat extent read from a RadarDataManager and tests grid cells against it.
 * Cells pass when no extent is set.
 */
using System;
using TatukGIS.NDK;

internal class FileRecord
{
	private bool extentSet;

	private TGIS_Extent extent;

	public bool IsExtentSet()
	{
		return extentSet;
	}

	public TGIS_Extent GetExtent()
	{
		return extent;
	}

	public FileRecord()
	{
		extentSet = false;
		extent = default(TGIS_Extent);
	}

	public void LoadExtent(RadarDataManager manager)
	{
		// The flag stays false unless both bounds pass. A parse failure or an inverted range
		// leaves it false, even if some coordinates were already written.
		extentSet = false;
		try
		{
			if (!(manager.InputFolder == "NONE"))
			{
				extent.XMin = Convert.ToDouble(manager.MinLongitude);
				double bound = Convert.ToDouble(manager.LayerName);
				// The pair is rejected when max ≤ min. For example, XMin 10 and XMax 10 leaves the
				// extent unset.
				if (!(bound <= extent.XMin))
				{
					extent.XMax = bound;
					extent.YMin = Convert.ToDouble(manager.InputFolder);
					bound = Convert.ToDouble(manager.MaxLatitude);
					if (!(bound <= extent.YMin))
					{
						extent.YMax = bound;
						extentSet = true;
					}
				}
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.ToString());
		}
	}

	private bool IsInsideExtent(GridCell cell)
	{
		// A cell passes if any one of its corners lies inside the extent. A failed test also
		// counts as inside.
		try
		{
			if (extentSet)
			{
				for (int i = 0; i < cell.Points.Count; i++)
				{
					if (TGIS_Utils.GisIsPointInsideExtent(cell.Points[i], extent))
					{
						return true;
					}
				}
				return false;
			}
		}
		catch
		{
			return true;
		}
		return true;
	}

	public bool Accepts(GridCell cell)
	{
		return IsInsideExtent(cell);
	}
}
