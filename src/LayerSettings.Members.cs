/*
 * Lets callers reach a layer's saved settings under further property names; each only forwards, so
 * a write through gclass260_0 shows in DefaultSection, and one through tgis_ShapeType_0 shows in
 * ShapeType.
 */
using System.Collections.Generic;
using System.Drawing;
using TatukGIS.NDK;

/// <summary>
/// Other names under which callers reach a layer's saved settings.
/// </summary>
public partial class LayerSettings
{
	public StyleSection gclass260_0
	{
		get { return CurrentSection; }
		set { CurrentSection = value; }
	}

	public StyleSection DefaultSection
	{
		get { return CurrentSection; }
		set { CurrentSection = value; }
	}

	public TGIS_ShapeType tgis_ShapeType_0
	{
		get { return ShapeType; }
		set { ShapeType = value; }
	}

	/// <summary>
	/// Getter only, so SupportedShapes cannot be changed through this name.
	/// </summary>
	public TGIS_ShapeType tgis_ShapeType_1 => SupportedShapes;

	public TGIS_ParamsSectionPixel tgis_ParamsSectionPixel_0 => GridParams;

	public TGIS_ParamsSectionPixel tgis_ParamsSectionPixel_1 => PixelParams;

	public TGIS_ParamsSectionPixel PixelSection => PixelParams;

	public TGIS_CSCoordinateSystem tgis_CSCoordinateSystem_0 => CoordinateSystem;
}
