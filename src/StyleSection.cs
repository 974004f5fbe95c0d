/*
 * Makes an editable copy of one vector params section. The constructor copies render, marker,
 * area, line, label and chart settings, plus query, legend, scale range and visibility, from a
 * source section. It then flags the section as rendered when the colour of its shape type's main
 * element equals the map background colour. ApplyColorRamp rewrites the render ranges and colours
 * from a LayerStyle, and the chart helpers clear or test the chart expression.
 */
using System.Drawing;
using TatukGIS.NDK;

#pragma warning disable 1591

public class StyleSection : TGIS_ParamsSectionVector
{
	internal bool IsRendered;

	internal bool HasZones;

	private readonly TGIS_ShapeType shapeType;

	internal TGIS_ShapeType ShapeType
	{
		get
		{
			return shapeType;
		}
	}

	public StyleSection(TGIS_ParamsSectionVector source, TGIS_ShapeType shapeType)
	{
		if (source != null)
		{
			base.Render.Assign(source.Render);
			base.Marker.Assign(source.Marker);
			base.Area.Assign(source.Area);
			base.Line.Assign(source.Line);
			base.Labels.Assign(source.Labels);
			base.Chart.Assign(source.Chart);
			base.Query = source.Query;
			base.Legend = source.Legend;
			base.MinScale = source.MinScale;
			base.MaxScale = source.MaxScale;
			base.Visible = source.Visible;
		}
		this.shapeType = shapeType;
		// Only exactly Polygon or Arc picks the area or line colour; any other value, including
		// combined flags, uses the marker colour.
		TGIS_Color color = shapeType switch
		{
			TGIS_ShapeType.Polygon => base.Area.Color, 
			TGIS_ShapeType.Arc => base.Line.Color, 
			_ => base.Marker.Color, 
		};
		if (ConversionExtensions.IsMapBackgroundColor(color))
		{
			IsRendered = true;
			// Zones count as present only when ZonesEx is above zero.
			HasZones = base.Render.ZonesEx > 0;
		}
		else
		{
			IsRendered = false;
			HasZones = false;
		}
	}

	public StyleSection CopyStyle()
	{
		// The constructor recomputes both flags from colours, so the initializer sets them back to
		// this section's values, keeping changes made by ApplyColorRamp.
		return new StyleSection(this, ShapeType)
		{
			IsRendered = IsRendered,
			HasZones = HasZones
		};
	}

	internal void ApplyColorRamp(LayerStyle style, TGIS_ShapeType targetShapeType)
	{
		if (style == null)
		{
			return;
		}
		double maxValue;
		double minValue;
		// When zoned, the lower bound comes from MinValEx, where the zoned branch below stores the
		// overall minimum.
		if (HasZones)
		{
			maxValue = base.Render.MaxVal;
			minValue = base.Render.MinValEx;
		}
		else
		{
			maxValue = base.Render.MaxVal;
			minValue = base.Render.MinVal;
		}
		IsRendered = true;
		HasZones = style.IsZoned;
		base.Render.Expression = style.Expression;
		if (style.IsZoned)
		{
			// The range is split at its midpoint: with min 0 and max 100, the ex range 0 to
			// 50.0001 runs StartColor to MidColor and the main range 50 to 100 runs MidColor to
			// EndColor.
			double midValue = (maxValue + minValue) / 2.0;
			if (base.Render.Zones == 0)
			{
				// Zone counts of zero fall back to 10.
				base.Render.Zones = 10;
			}
			if (base.Render.ZonesEx == 0)
			{
				base.Render.ZonesEx = 10;
			}
			base.Render.MinVal = midValue;
			base.Render.MinValEx = minValue;
			base.Render.MaxVal = maxValue;
			base.Render.MaxValEx = midValue + 0.0001;
			base.Render.StartColor = ConversionExtensions.ToTatukColor(style.MidColor);
			base.Render.StartColorEx = ConversionExtensions.ToTatukColor(style.StartColor);
			base.Render.EndColor = ConversionExtensions.ToTatukColor(style.EndColor);
			base.Render.EndColorEx = ConversionExtensions.ToTatukColor(style.MidColor);
			base.Render.ColorDefault = ConversionExtensions.ToTatukColor(style.DefaultColor);
		}
		else
		{
			base.Render.MinVal = minValue;
			base.Render.MaxVal = maxValue;
			base.Render.StartColor = ConversionExtensions.ToTatukColor(style.StartColor);
			base.Render.EndColor = ConversionExtensions.ToTatukColor(style.EndColor);
			base.Render.ColorDefault = ConversionExtensions.ToTatukColor(style.DefaultColor);
			// A non-zoned ramp turns off the extended range.
			base.Render.ZonesEx = 0;
			if (base.Render.Zones == 0)
			{
				base.Render.Zones = 10;
			}
		}
		// Each flag present switches that element to RenderColor; several may apply.
		if (VectorLayerExtensions.HasShapeTypeFlags(targetShapeType, TGIS_ShapeType.Arc))
		{
			base.Line.Color = TGIS_Color.RenderColor;
		}
		if (VectorLayerExtensions.HasShapeTypeFlags(targetShapeType, TGIS_ShapeType.MultiPoint) || VectorLayerExtensions.HasShapeTypeFlags(targetShapeType, TGIS_ShapeType.Point))
		{
			base.Marker.Color = TGIS_Color.RenderColor;
		}
		if (VectorLayerExtensions.HasShapeTypeFlags(targetShapeType, TGIS_ShapeType.Polygon))
		{
			base.Area.Color = TGIS_Color.RenderColor;
		}
	}

	internal void ClearChart()
	{
		base.Render.Chart = string.Empty;
		base.Chart.Values = string.Empty;
		base.Chart.Legend = null;
	}

	internal bool IsChartEmpty()
	{
		if (string.IsNullOrEmpty(base.Render.Chart))
		{
			return true;
		}
		// Also empty when the chart expression equals exactly this literal.
		return base.Render.Chart == "::::::::::";
	}
}
