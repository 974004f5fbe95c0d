/*
 * Holds an editable snapshot of one map layer's settings and writes it back to the layer. The
 * constructor reads the common state (name, visibility, transparency, coordinate system, caption)
 * from a TatukGIS layer. It then reads either the vector state (section styles, display colour,
 * size, chart colours) or the pixel parameters, and ApplyToLayer assigns them back in the same
 * split. Clone gives an independent copy for editing, and any assignment of true to NeedsRefresh
 * calls EnableApply on the owning LayerProperties. The chart field methods read one shapefile per
 * scenario, match shapes by name and write each scenario's value into a field of the live layer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

#pragma warning disable 1591

public partial class LayerSettings
{
	/// <summary>
	/// Null for clones made without an owner; NeedsRefresh then only stores the flag.
	/// </summary>
	private LayerProperties owner;

	/// <summary>
	/// One entry per params section of a vector layer; ApplySectionStyles writes entry i back to
	/// params entry i.
	/// </summary>
	public List<StyleSection> SectionStyles;

	/// <summary>
	/// The section whose params are the layer's active Params; ReadChartColors, CopyStyleToParams
	/// and CopyParamsToStyle dereference it.
	/// </summary>
	public StyleSection CurrentSection;

	public Color DisplayColor;

	public int Size;

	public bool IsActive;

	public int Transparency;

	public string LayerName;

	public string Caption;

	public string FileDescription;

	public bool IsVector;

	public bool IsInView;

	public TGIS_ShapeType ShapeType;

	public TGIS_ShapeType SupportedShapes;

	public LayerStyle Style;

	/// <summary>
	/// Set from the main form's name lookup; it selects the scenario field definitions and the
	/// ObjectTypeNames entry used for scenario shapefile paths.
	/// </summary>
	public int LayerIndex;

	private bool needsRefresh;

	public bool IsFrozen;

	public TGIS_CSCoordinateSystem CoordinateSystem;

	/// <summary>
	/// Filled only for layers that TransectManager2.IsGridLayer accepts; other pixel layers use
	/// PixelParams instead.
	/// </summary>
	public TGIS_ParamsSectionPixel GridParams;

	public bool IsPixelLayer;

	public double MaxHeight;

	public double MinHeight;

	private bool isChecked;

	public List<ProjectScenario> ChartFields;

	private string chartField;

	public List<Color> ChartColors;

	public TGIS_ParamsSectionPixel PixelParams;

	public bool NeedsRefresh
	{
		get
		{
			return needsRefresh;
		}
		set
		{
			needsRefresh = value;
			// Every assignment of true calls EnableApply again, even when the flag was already
			// set; assigning false stays silent.
			if (needsRefresh && owner != null)
			{
				owner.EnableApply();
			}
		}
	}

	public bool IsChecked
	{
		get
		{
			return isChecked;
		}
		set
		{
			isChecked = value;
		}
	}

	public string ChartField
	{
		get
		{
			return chartField;
		}
		set
		{
			chartField = value;
		}
	}

	public LayerSettings(TGIS_Layer layer, LayerProperties layerProperties)
	{
		owner = layerProperties;
		needsRefresh = false;
		IsFrozen = false;
		SectionStyles = new List<StyleSection>();
		DisplayColor = Color.White;
		IsVector = false;
		// Defaults are set before Initialize so that a null layer, as Clone passes, leaves a blank
		// object with an empty section list and a white colour.
		Initialize(layer);
	}

	internal void MarkForRefresh()
	{
		NeedsRefresh = true;
	}

	private void Initialize(TGIS_Layer layer)
	{
		if (layer == null)
		{
			return;
		}
		// ReadLayerState must run first because it sets IsVector, which chooses the branch below.
		ReadLayerState(layer);
		if (IsVector)
		{
			TGIS_LayerVector thisLayer = (TGIS_LayerVector)layer;
			ReadVectorState(thisLayer);
		}
		else if (layer.Params is TGIS_ParamsSectionPixel)
		{
			ReadPixelState(layer);
		}
	}

	internal void ReadLayerState(TGIS_Layer layer)
	{
		LayerName = layer.Name;
		LayerIndex = AppContext.MainForm.GetLayerNameIndex(LayerName);
		IsActive = layer.Active;
		Transparency = layer.Transparency;
		Caption = layer.Caption;
		FileDescription = layer.FileInfo ?? string.Empty;
		IsVector = layer is TGIS_LayerVector;
		CoordinateSystem = layer.CS;
		IsInView = AppContext.MainForm.IsKnownLayerName(layer.Name);
		if (layer is TGIS_LayerVector vectorLayer)
		{
			ShapeType = vectorLayer.DefaultShapeType;
			SupportedShapes = vectorLayer.SupportedShapes;
			// Appends the default shape type, so a file info of "roads.shp" on an arc layer
			// becomes "roads.shp - Arc".
			FileDescription = FileDescription + " - " + ShapeType;
		}
	}

	public bool SupportsShapeType(TGIS_ShapeType shapeType)
	{
		try
		{
			if (IsVector)
			{
				// True only when every bit of shapeType is present; asking for Point|Arc on a
				// layer that supports only Point gives false. Non-vector settings, and any
				// exception, give false.
				return (SupportedShapes & shapeType) == shapeType;
			}
		}
		catch
		{
		}
		return false;
	}

	private void ReadPixelState(TGIS_Layer layer)
	{
		IsPixelLayer = TransectManager2.IsGridLayer(layer);
		if (IsPixelLayer)
		{
			GridParams = (TGIS_ParamsSectionPixel)layer.Params;
			TGIS_LayerPixel pixelLayer = (TGIS_LayerPixel)layer;
			// A maximum below the minimum is treated as an uncomputed range, so Recalculate runs
			// before the bounds are copied.
			if (pixelLayer.MaxHeight < pixelLayer.MinHeight)
			{
				pixelLayer.Recalculate();
			}
			MaxHeight = pixelLayer.MaxHeight;
			MinHeight = pixelLayer.MinHeight;
		}
		else if (!IsVector && layer.Params is TGIS_ParamsSectionPixel pixelParams)
		{
			PixelParams = pixelParams;
		}
	}

	private void ReadVectorState(TGIS_LayerVector layer)
	{
		ShapeType = layer.DefaultShapeType;
		SupportedShapes = layer.SupportedShapes;
		// LoadSectionStyles must come before ReadChartColors, which reads CurrentSection's chart.
		LoadSectionStyles(layer);
		ReadDisplayColor(layer);
		Style = AppContext.MainForm.MapPanel.method_189(layer, ShapeType);
		ReadChartColors();
	}

	private void ReadChartColors()
	{
		ChartColors = new List<Color>();
		// Colours are kept in index order so ApplyChartColors can write them back by position.
		for (int i = 0; i < CurrentSection.Chart.ColorsInternal.Length; i++)
		{
			ChartColors.Add(ConversionExtensions.ToDrawingColor(CurrentSection.Chart.ColorsInternal[i]));
		}
	}

	private void ReadDisplayColor(TGIS_LayerVector layer)
	{
		// The first matching branch wins: arc, then point or multipoint, then polygon.
		if (VectorLayerExtensions.HasShapeTypeFlags(ShapeType, TGIS_ShapeType.Arc))
		{
			// A colour equal to the map background colour leaves DisplayColor at its default.
			if (!ConversionExtensions.IsMapBackgroundColor(layer.Params.Line.Color))
			{
				DisplayColor = ConversionExtensions.ToDrawingColor(layer.Params.Line.Color);
			}
			// A width equal to GIS_RENDER_SIZE() falls back to 40; a marker size equal to it falls
			// back to 140 below.
			if (layer.Params.Line.Width != TGIS_Utils.GIS_RENDER_SIZE())
			{
				Size = layer.Params.Line.Width;
			}
			else
			{
				Size = 40;
			}
		}
		else if (VectorLayerExtensions.HasShapeTypeFlags(ShapeType, TGIS_ShapeType.MultiPoint) || VectorLayerExtensions.HasShapeTypeFlags(ShapeType, TGIS_ShapeType.Point))
		{
			if (!ConversionExtensions.IsMapBackgroundColor(layer.Params.Marker.Color))
			{
				DisplayColor = ConversionExtensions.ToDrawingColor(layer.Params.Marker.Color);
			}
			if (layer.Params.Marker.Size != TGIS_Utils.GIS_RENDER_SIZE())
			{
				Size = layer.Params.Marker.Size;
			}
			else
			{
				Size = 140;
			}
		}
		else if (VectorLayerExtensions.HasShapeTypeFlags(ShapeType, TGIS_ShapeType.Polygon) && !ConversionExtensions.IsMapBackgroundColor(layer.Params.Area.Color))
		{
			DisplayColor = ConversionExtensions.ToDrawingColor(layer.Params.Area.Color);
		}
	}

	public LayerSettings Clone()
	{
		// A null layer skips every read, so all state is copied by hand below; ChartFields,
		// ChartField, IsChecked and the refresh flag are not copied.
		LayerSettings clone = new LayerSettings(null, owner);
		clone.DisplayColor = DisplayColor;
		if (CurrentSection != null)
		{
			// A separate copy, so the clone's CurrentSection is not one of the entries in its
			// SectionStyles.
			clone.CurrentSection = CurrentSection.CopyStyle();
		}
		clone.Size = Size;
		clone.IsActive = IsActive;
		clone.Transparency = Transparency;
		clone.Caption = Caption;
		clone.FileDescription = FileDescription;
		clone.IsVector = IsVector;
		clone.IsInView = IsInView;
		clone.CoordinateSystem = CoordinateSystem;
		clone.LayerName = LayerName;
		clone.LayerIndex = LayerIndex;
		clone.IsFrozen = IsFrozen;
		clone.ShapeType = ShapeType;
		clone.SupportedShapes = SupportedShapes;
		clone.Style = new LayerStyle(string.Empty);
		clone.Style.CopyFrom(Style, true);
		for (int i = 0; i < SectionStyles.Count; i++)
		{
			clone.SectionStyles.Add(SectionStyles[i].CopyStyle());
		}
		clone.IsPixelLayer = IsPixelLayer;
		clone.MaxHeight = MaxHeight;
		clone.MinHeight = MinHeight;
		// CreateCopy keeps edits on the clone from reaching the params of the original.
		clone.GridParams = ((GridParams != null) ? ((TGIS_ParamsSectionPixel)GridParams.CreateCopy()) : null);
		clone.ChartColors = new List<Color>();
		if (ChartColors != null && ChartColors.Count > 0)
		{
			clone.ChartColors.AddRange(ChartColors);
		}
		clone.PixelParams = ((PixelParams != null) ? ((TGIS_ParamsSectionPixel)PixelParams.CreateCopy()) : null);
		return clone;
	}

	public override string ToString()
	{
		return LayerName;
	}

	private void LoadSectionStyles(TGIS_LayerVector layer)
	{
		CurrentSection = null;
		SectionStyles.Clear();
		// Sections are matched to the active Params by reference; if none matches, the first
		// section becomes current.
		if (layer.ParamsList.Count > 1)
		{
			for (int i = 0; i < layer.ParamsList.Count; i++)
			{
				StyleSection section = new StyleSection((TGIS_ParamsSectionVector)layer.ParamsList[i], ShapeType);
				SectionStyles.Add(section);
				if (layer.ParamsList[i] == layer.Params)
				{
					CurrentSection = section;
				}
			}
			if (CurrentSection == null)
			{
				CurrentSection = SectionStyles[0];
			}
		}
		else
		{
			// A single section wraps layer.Params directly.
			StyleSection section = new StyleSection(layer.Params, ShapeType);
			SectionStyles.Add(section);
			CurrentSection = SectionStyles[0];
		}
	}

	public void ApplyToLayer(TGIS_Layer layer)
	{
		try
		{
			if (layer == null)
			{
				return;
			}
			bool csChanged = false;
			// Compared before the CS assignment, after which the two would match; a layer with a
			// null CS never counts as changed.
			if (layer.CS != null && !layer.CS.IsSame(CoordinateSystem))
			{
				csChanged = true;
			}
			layer.Active = IsActive;
			layer.Transparency = Transparency;
			layer.CS = CoordinateSystem;
			layer.Caption = Caption;
			if (csChanged)
			{
				LayerUtils.DisposeLayer(layer);
			}
			if (IsVector)
			{
				ApplySectionStyles(layer);
				// Statistics are recalculated only when the layer reports that it needs them.
				if (layer.MustCalculateStatistics())
				{
					layer.Statistics.Calculate();
				}
			}
			else if (IsPixelLayer)
			{
				// Extra sections are dropped so that only the main Params carries the grid
				// settings.
				if (layer.ParamsList.Count > 0)
				{
					layer.ParamsList.Clear();
				}
				layer.Params.Assign(GridParams);
			}
			else if (PixelParams != null)
			{
				layer.Params.Assign(PixelParams);
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
			// Shows the error, then has the layer reread its configuration after a partial write.
			layer.RereadConfig();
		}
	}

	private void ApplySectionStyles(TGIS_Layer layer)
	{
		if (SectionStyles.Count > 1)
		{
			// Params list is resized to the section count, so section i maps to params entry i.
			VectorLayerExtensions.ResizeParamsList(layer, SectionStyles.Count);
			for (int i = 0; i < layer.ParamsList.Count; i++)
			{
				layer.ParamsList[i].Assign(SectionStyles[i]);
			}
		}
		else if (SectionStyles.Count == 1)
		{
			// With one section, extra params entries are cleared first; with none, nothing is
			// assigned, but the chart colours are still written.
			if (layer.ParamsList.Count > 1)
			{
				layer.ParamsList.Clear();
			}
			layer.Params.Assign(SectionStyles[0]);
		}
		ApplyChartColors(layer.Params);
	}

	private void ApplyChartColors(object layerParams)
	{
		if (ChartColors == null || !(layerParams is TGIS_ParamsSectionVector vectorParams))
		{
			return;
		}
		// Only the overlapping prefix is written: with 6 slots and 4 colours, slots 0 to 3 are
		// replaced and 4 and 5 keep their values.
		int count = Math.Min(vectorParams.Chart.ColorsInternal.Length, ChartColors.Count);
		for (int i = 0; i < count; i++)
		{
			vectorParams.Chart.ColorsInternal[i] = ConversionExtensions.ToTatukColor(ChartColors[i]);
		}
	}

	internal void CopyStyleToParams(TGIS_ParamsSectionVector target)
	{
		if (target == null)
		{
			return;
		}
		// Copies only outline, size and style fields, never fill colours; several flags can apply,
		// and only Point, not MultiPoint, is tested here.
		if (VectorLayerExtensions.HasShapeTypeFlags(ShapeType, TGIS_ShapeType.Polygon))
		{
			target.Area.OutlineColor = CurrentSection.Area.OutlineColor;
			target.Area.OutlineWidth = CurrentSection.Area.OutlineWidth;
		}
		if (VectorLayerExtensions.HasShapeTypeFlags(ShapeType, TGIS_ShapeType.Point))
		{
			target.Marker.Size = CurrentSection.Marker.Size;
			target.Marker.Style = CurrentSection.Marker.Style;
			target.Marker.OutlineWidth = CurrentSection.Marker.OutlineWidth;
		}
		if (VectorLayerExtensions.HasShapeTypeFlags(ShapeType, TGIS_ShapeType.Arc))
		{
			target.Line.Width = CurrentSection.Line.Width;
			target.Line.Style = CurrentSection.Line.Style;
			target.Line.OutlineWidth = CurrentSection.Line.OutlineWidth;
		}
	}

	internal void CopyParamsToStyle(TGIS_LayerVector layer)
	{
		if (layer == null)
		{
			return;
		}
		TGIS_ParamsSectionVector @params = layer.Params;
		// Tests the layer's DefaultShapeType rather than the stored ShapeType.
		if (VectorLayerExtensions.HasShapeTypeFlags(layer.DefaultShapeType, TGIS_ShapeType.Polygon))
		{
			CurrentSection.Area.OutlineColor = @params.Area.OutlineColor;
			CurrentSection.Area.OutlineWidth = @params.Area.OutlineWidth;
		}
		if (VectorLayerExtensions.HasShapeTypeFlags(layer.DefaultShapeType, TGIS_ShapeType.Point))
		{
			// Marker and line settings go to CurrentSection and to every entry of SectionStyles,
			// while the area outline goes only to CurrentSection.
			CopyMarkerStyle(@params, CurrentSection);
			for (int i = 0; i < SectionStyles.Count; i++)
			{
				CopyMarkerStyle(@params, SectionStyles[i]);
			}
		}
		if (VectorLayerExtensions.HasShapeTypeFlags(layer.DefaultShapeType, TGIS_ShapeType.Arc))
		{
			CopyLineStyle(@params, CurrentSection);
			for (int j = 0; j < SectionStyles.Count; j++)
			{
				CopyLineStyle(@params, SectionStyles[j]);
			}
		}
	}

	private void CopyLineStyle(TGIS_ParamsSectionVector source, StyleSection target)
	{
		target.Line.Width = source.Line.Width;
		target.Line.Style = source.Line.Style;
		target.Line.OutlineWidth = source.Line.OutlineWidth;
	}

	private void CopyMarkerStyle(TGIS_ParamsSectionVector source, StyleSection target)
	{
		target.Marker.Size = source.Marker.Size;
		target.Marker.Style = source.Marker.Style;
		target.Marker.OutlineWidth = source.Marker.OutlineWidth;
	}

	internal void UpdateChartFieldValues()
	{
		if (!IsVector)
		{
			return;
		}
		TGIS_LayerVector layer = null;
		FieldCatalog.FieldDefinition[] fields = GetChartFieldInfos();
		layer = (TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(LayerName);
		// Needs a checked state, a chosen field, scenarios, a layer found by LayerName in the
		// viewer, and field definitions.
		if (IsChecked && !string.IsNullOrEmpty(ChartField) && ChartFields != null && layer != null && fields != null)
		{
			AssignChartFieldCaptions(fields);
			Dictionary<string, int> fieldIndexes = LayerUtils.GetFieldIndexMap(layer);
			// Missing fields are added before any values are written.
			ChartFieldWriter.AddLackingFields(layer, fieldIndexes, fields);
			// Scenario i is paired with field definition i and the loop stops at the shorter list;
			// with 3 definitions and 2 scenarios, only two fields are written.
			for (int i = 0; i < fields.Length && i < ChartFields.Count; i++)
			{
				WriteScenarioValues(layer, ChartFields[i], fields[i].ShortName);
			}
		}
	}

	private void AssignChartFieldCaptions(FieldCatalog.FieldDefinition[] fields)
	{
		for (int i = 0; i < fields.Length; i++)
		{
			// Definitions beyond the scenario count get a null caption and description.
			if (i >= ChartFields.Count)
			{
				fields[i].CaptionText = null;
				fields[i].DescriptionText = null;
			}
			else
			{
				fields[i].CaptionText = ChartFields[i].DisplayName;
				fields[i].DescriptionText = GetChartFieldCaption(ChartFields[i]);
			}
		}
	}

	private string GetChartFieldCaption(ProjectScenario scenario)
	{
		// Formats a localized resource string with ChartField and the scenario's display name.
		return string.Format(Localizer2.GetLocalizedString("9507"), ChartField, scenario.DisplayName);
	}

	private void WriteScenarioValues(TGIS_LayerVector layer, ProjectScenario scenario, string fieldName)
	{
		Dictionary<string, double> values = ReadScenarioValues(scenario, ChartField);
		List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(shapeIds[i]).MakeEditable();
			string key = (shape != null) ? ShapeExtensions.GetName(shape) : null;
			// Shapes whose name is absent from the scenario file get 0.
			if (!values.TryGetValue(key, out var value))
			{
				value = 0.0;
			}
			shape.SetField(fieldName, value);
		}
	}

	private Dictionary<string, double> ReadScenarioValues(ProjectScenario scenario, string fieldName)
	{
		// Keys ignore case, so "Reach A" and "reach a" are the same shape.
		Dictionary<string, double> values = new Dictionary<string, double>(StringComparer.InvariantCultureIgnoreCase);
		string path = GetScenarioLayerPath(scenario);
		if (File.Exists(path))
		{
			// An off-screen bitmap viewer hosts the scenario layer only while its values are read;
			// Close in finally releases it even on failure.
			TGIS_ViewerBmp viewerBmp = new TGIS_ViewerBmp();
			viewerBmp.SetSize(888, 888);
			try
			{
				TGIS_Layer layer = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(path), path);
				viewerBmp.Add(layer);
				viewerBmp.InvalidateWholeMap();
				TGIS_LayerVector vectorLayer = (TGIS_LayerVector)viewerBmp.Get(layer.Name);
				List<long> shapeIds = AppHelpers.GetAllShapeIds(vectorLayer);
				for (int i = 0; i < shapeIds.Count; i++)
				{
					TGIS_Shape shape = vectorLayer.GetShape(shapeIds[i]).MakeEditable();
					string key = (shape != null) ? ShapeExtensions.GetName(shape) : null;
					double value = AppHelpers.ToDoubleOrZero(shape.GetField(fieldName));
					// With duplicate names, the first value read is kept.
					if (!values.ContainsKey(key))
					{
						values.Add(key, value);
					}
				}
			}
			catch
			{
			}
			finally
			{
				viewerBmp.Close();
			}
		}
		return values;
	}

	private string GetScenarioLayerPath(ProjectScenario scenario)
	{
		string layerDirectory = scenario?.gclass1_0?.string_105;
		// Ensures a trailing backslash, so a directory "scen" and type name "T" give "scen\T.shp".
		if (!layerDirectory.EndsWith("\\"))
		{
			layerDirectory += "\\";
		}
		return layerDirectory + AppConstants.ObjectTypeNames[LayerIndex] + ".shp";
	}

	internal FieldCatalog.FieldDefinition[] GetChartFieldInfos()
	{
		return BaseLayerProperties.GetScenarioFields(LayerIndex);
	}
}
