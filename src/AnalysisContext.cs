using PCSWMM;
using System.Collections.Generic;
using TatukGIS.NDK;

/// <summary>
/// Layers of one flood-transect analysis run: the DEM the profiles are sampled from, the
/// overbank (channel) polygons that give the bank stations, and the roughness polygons.
/// </summary>
internal class AnalysisContext
{
	private TGIS_LayerPixel demLayer;

	private TGIS_LayerVector overbankLayer;

	private TGIS_LayerVector roughnessLayer;

	private string roughnessField;

	private TGIS_LayerVector transectLayer;

	internal AnalysisContext(TGIS_LayerPixel demLayer, TGIS_LayerVector overbankLayer, TGIS_LayerVector roughnessLayer, string roughnessField)
	{
		this.demLayer = demLayer;
		this.overbankLayer = overbankLayer;
		this.roughnessLayer = roughnessLayer;
		this.roughnessField = roughnessField;
	}

	internal void SetTransectLayer(TGIS_LayerVector transectLines)
	{
		transectLayer = transectLines;
	}

	/// <summary>Samples the transect profile of the line from the DEM.</summary>
	internal TTransect SampleTransect(TGIS_Shape shape)
	{
		TTransect transect = new TTransect();
		transect.LoadFromShape(shape, demLayer);
		return transect;
	}

	/// <summary>
	/// Sets the bank stations (LeftRoughness and RightRoughness hold them): the first and last
	/// profile stations that lie inside an overbank polygon. Without overbank polygons, or when no
	/// station lies inside one, both stay 0 ("no banks").
	/// </summary>
	internal void SetBankStations(ChannelSection section, TGIS_Shape shape)
	{
		section.LeftRoughness = 0.0;
		section.RightRoughness = 0.0;
		TGIS_ShapeArc arc = shape as TGIS_ShapeArc;
		if (overbankLayer == null || arc == null || section.Stations == null)
		{
			return;
		}
		List<double> inside = new List<double>();
		foreach (double station in section.Stations)
		{
			TGIS_Point point = arc.GetPointOnLine(station, 0.0);
			if (AppHelpers.FindShapeAtPoint(overbankLayer, point) != null)
			{
				inside.Add(station);
			}
		}
		if (inside.Count >= 2)
		{
			section.LeftRoughness = inside[0];
			section.RightRoughness = inside[inside.Count - 1];
		}
	}

	/// <summary>Releases the layers of the run.</summary>
	internal void ReleaseLayers()
	{
		demLayer = null;
		overbankLayer = null;
		roughnessLayer = null;
		transectLayer = null;
	}
}
