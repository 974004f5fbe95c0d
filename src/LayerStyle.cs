/*
 * Turns a colour-ramp description into TatukGIS vector-layer render parameters and draws a
 * matching legend bitmap. The description holds colours, a value range, an expression and size
 * options. ApplyToLayer and CreateLegendBitmap choose the same kind of style, in the same order:
 * saved layer settings, a two-range threshold, a zoned ramp (two ramps joined at a midpoint),
 * classified colour pairs (one query section each), or a single ramp. SetRange should run before
 * any range-based apply, because those paths read the stored bounds. BuildParams builds a detached
 * section that GetColor then evaluates without any layer. layerSettings, read from or written to
 * an ".Animate.ini" file beside the layer's data, holds per-section style that the apply methods
 * copy back after colouring.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

public partial class LayerStyle
{
    /// <summary>
    /// Marker and line sizes share the render size units of the params sections; the small and
    /// large pairs are the two ends of a size-scaled ramp.
    /// </summary>
    public const int MarkerSize = 140;

    public const int MarkerSizeLarge = 400;

    public const int LineWidth = 40;

    public const int LineWidthLarge = 120;

    public string LayerName;

    public string LowLabel;

    public string Expression;

    public bool IsEnabled;

    public string Title;

    public Color StartColor;

    public Color EndColor;

    public bool UseSizeScaling;

    public Color DefaultColor = Color.Red;

    public Color MidColor;

    public bool IsZoned;

    public bool IsTwoRange;

    public string Threshold;

    public double Scale;

    public bool IsClassified;

    public List<ColorPair> ColorClasses;

    public string Note;

    public double Offset;

    /// <summary>
    /// Set only through SetRange, from its second (minValue) argument.
    /// </summary>
    private double minimum;

    /// <summary>
    /// Set only through SetRange, from its first (maxValue) argument.
    /// </summary>
    private double maximum;

    public PCSWMM.FunctionType SelectedFunction;

    public bool IsDirty;

    public bool IsLocked;

    internal LayerSettings layerSettings;

    internal bool UseLayerSettings;

    /// <summary>
    /// Detached section filled by BuildParams and read by GetColor; it is not attached to any
    /// layer.
    /// </summary>
    private TGIS_ParamsSectionVector renderParams;

    /// <summary>
    /// Mode passed unchanged to RangeColorResolver when resolving a colour.
    /// </summary>
    private int colorMode;

    /// <summary>
    /// Returns the stored minimum, the second argument of SetRange. Range code treats this value as
    /// the low bound.
    /// </summary>
    public double GetMaxValue()
    {
        return minimum;
    }

    /// <summary>
    /// Returns the stored maximum, the first argument of SetRange. Range code treats this value as
    /// the high bound.
    /// </summary>
    public double GetMinValue()
    {
        return maximum;
    }

    /// <summary>
    /// True only after the most recent BuildParams produced usable render parameters.
    /// </summary>
    internal bool GetRendering()
    {
        return rendering;
    }

    private void SetRendering(bool value)
    {
        rendering = value;
    }

    private bool rendering;

    /// <summary>
    /// When set, GetRenderRange runs from zero to the largest absolute bound instead of using the
    /// stored bounds.
    /// </summary>
    public bool UseAbsoluteRange;

    /// <summary>
    /// Leaves ColorClasses null. The classified paths check for null before dividing by the class
    /// count.
    /// </summary>
    public LayerStyle()
    {
    }

    public LayerStyle(string layerName)
    {
        LayerName = layerName;
        // Classified style starting with an empty class list. ApplyClassRanges does nothing until
        // classes are added and the range has positive span.
        ColorClasses = new List<ColorPair>();
        IsClassified = true;
        UseLayerSettings = false;
    }

    public LayerStyle(string layerName, Color startColor, Color endColor)
    {
        LayerName = layerName;
        StartColor = startColor;
        EndColor = endColor;
        IsZoned = false;
        IsTwoRange = false;
        IsClassified = false;
    }

    public LayerStyle(string layerName, Color startColor, Color midColor, Color endColor)
    {
        LayerName = layerName;
        StartColor = startColor;
        EndColor = endColor;
        MidColor = midColor;
        IsZoned = true;
        IsTwoRange = false;
        IsClassified = false;
    }

    public LayerStyle(string layerName, Color startColor, Color endColor, bool isTwoRange)
    {
        LayerName = layerName;
        StartColor = startColor;
        EndColor = endColor;
        IsZoned = false;
        IsTwoRange = isTwoRange;
        IsClassified = false;
    }

    /// <summary>
    /// Zoned sections keep the lower ramp's start in StartColorEx and the midpoint colour in
    /// StartColor. This matches how SetZonedParams writes them.
    /// </summary>
    public LayerStyle(StyleSection section)
    {
        IsTwoRange = false;
        IsClassified = false;
        IsZoned = section.HasZones;
        if (IsZoned)
        {
            StartColor = ConversionExtensions.ToDrawingColor(section.Render.StartColorEx);
            EndColor = ConversionExtensions.ToDrawingColor(section.Render.EndColor);
            MidColor = ConversionExtensions.ToDrawingColor(section.Render.StartColor);
            return;
        }
        StartColor = ConversionExtensions.ToDrawingColor(section.Render.StartColor);
        EndColor = ConversionExtensions.ToDrawingColor(section.Render.EndColor);
    }

    /// <summary>
    /// Parameter order is (max, min). For example, SetRange(10, 2) makes the render range run from
    /// 2 to 10.
    /// </summary>
    public void SetRange(double maxValue, double minValue)
    {
        maximum = maxValue;
        minimum = minValue;
    }

    /// <summary>
    /// Copies by reference: ColorClasses is shared with the source. layerSettings is cloned so
    /// later edits to the settings do not affect the source.
    /// </summary>
    public void CopyFrom(LayerStyle source, bool copyExpression)
    {
        if (source == null)
        {
            return;
        }
        if (source == this)
        {
            return;
        }
        LayerName = source.LayerName;
        if (copyExpression)
        {
            Expression = source.Expression;
        }
        LowLabel = source.LowLabel;
        UseSizeScaling = source.UseSizeScaling;
        ColorClasses = source.ColorClasses;
        DefaultColor = source.DefaultColor;
        EndColor = source.EndColor;
        IsEnabled = source.IsEnabled;
        IsClassified = source.IsClassified;
        IsTwoRange = source.IsTwoRange;
        IsZoned = source.IsZoned;
        MidColor = source.MidColor;
        StartColor = source.StartColor;
        Threshold = source.Threshold;
        UseLayerSettings = source.UseLayerSettings;
        layerSettings = source.layerSettings?.Clone();
        // Getters return the opposite field from their names. Passing them in this order to
        // SetRange(max, min) leaves maximum and minimum exactly equal to the source's values.
        SetRange(source.GetMinValue(), source.GetMaxValue());
    }

    /// <summary>
    /// Only single-range and zoned styles with an expression qualify. Two-range and classified
    /// styles are rendered only through layer sections.
    /// </summary>
    public bool IsUsable()
    {
        if (string.IsNullOrEmpty(Expression))
        {
            return false;
        }
        if (!IsTwoRange && !IsClassified)
        {
            return true;
        }
        return false;
    }

    internal void BuildParams(int mode, bool is2DCells)
    {
        // Cleared first so a failed or unusable build leaves GetRendering false rather than
        // reporting the previous build.
        SetRendering(false);
        colorMode = mode;
        if (IsUsable())
        {
            renderParams = new TGIS_ParamsSectionVector();
            if (IsZoned)
            {
                // A null layer means the flood-depth branch cannot add its hidden "<= 0" section,
                // so only the main section is filled.
                SetZonedParams(renderParams, null, is2DCells);
            }
            else
            {
                SetRangeParams(renderParams);
            }
            SetRendering(true);
        }
    }

    /// <summary>
    /// Relies on renderParams and colorMode from BuildParams; check GetRendering before calling.
    /// </summary>
    internal Color GetColor(double value)
    {
        return RangeColorResolver.ComputeRangeColor(renderParams, value, colorMode);
    }

    /// <summary>
    /// Reverses SetRangeParams and SetZonedParams. A section is zoned when ZonesEx is above zero.
    /// In that case the low bound comes from MinValEx and the midpoint colour from StartColor.
    /// </summary>
    internal void LoadFrom(TGIS_ParamsSectionVector section)
    {
        IsZoned = section.Render.ZonesEx > 0;
        Expression = section.Render.Expression;
        if (IsZoned)
        {
            StartColor = ConversionExtensions.ToDrawingColor(section.Render.StartColorEx);
            MidColor = ConversionExtensions.ToDrawingColor(section.Render.StartColor);
            EndColor = ConversionExtensions.ToDrawingColor(section.Render.EndColor);
            SetRange(section.Render.MaxVal, section.Render.MinValEx);
            return;
        }
        StartColor = ConversionExtensions.ToDrawingColor(section.Render.StartColor);
        EndColor = ConversionExtensions.ToDrawingColor(section.Render.EndColor);
        SetRange(section.Render.MaxVal, section.Render.MinVal);
    }

    /// <summary>
    /// Takes the first function whose category and type match and whose DataUnits has no "/" after
    /// the first character. IndexOf returns -1 when "/" is absent and 0 when it leads, and both
    /// pass. It then loads every unloaded location of that function. With no match,
    /// SelectedFunction keeps its old value.
    /// </summary>
    internal void SelectFunction(PCSWMM.FileType fileType, string category, string type)
    {
        for (int i = 0; i < fileType.Fns.Count; i++)
        {
            PCSWMM.FunctionType function = fileType.Fns[i];
            if (function.CategoryIs(category) && function.TypeIs(type) && function.DataUnits.IndexOf("/") <= 0)
            {
                SelectedFunction = function;
                for (int j = 0; j < function.Locations.Count; j++)
                {
                    if (!function.Locations[j].IsLoaded)
                    {
                        function.Locations[j].EnsureLoaded();
                    }
                }
                return;
            }
        }
    }

    /// <summary>
    /// Stops at the first category and type match. If that function needs loading and Load(i)
    /// returns nonzero, the method returns false without trying later functions and leaves
    /// SelectedFunction unchanged.
    /// </summary>
    internal bool TrySelectFunction(PCSWMM.FileType fileType, string category, string type)
    {
        for (int i = 0; i < fileType.Fns.Count; i++)
        {
            PCSWMM.FunctionType function = fileType.Fns[i];
            if (function.CategoryIs(category) && function.TypeIs(type))
            {
                if (!function.Loaded && function.Load(i) != 0)
                {
                    return false;
                }
                SelectedFunction = function;
                return true;
            }
        }
        return false;
    }

    internal void AddLayer()
    {
        string configPath;
        // Requires layerSettings to be set. The config path is null when the named layer is
        // missing or its data file does not exist.
        TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(AppContext.MainForm.tgis_ViewerWnd_0, layerSettings.LayerName);
        configPath = GetAnimationConfigPath(layer);
        TGIS_LayerVector vectorLayer = new TGIS_LayerVector();
        layerSettings.ApplyToLayer(vectorLayer);
        vectorLayer.CS = layerSettings.tgis_CSCoordinateSystem_0;
        vectorLayer.Name = vectorLayer.Caption = layerSettings.LayerName;
        ProjectFile.WriteLayerPropertiesFile(vectorLayer, configPath);
    }

    internal void AttachLayer(TGIS_Layer layer)
    {
        string configPath = GetAnimationConfigPath(layer);
        // File.Exists returns false for a null path, so a layer without a data file falls through
        // and builds settings from the live layer.
        if (File.Exists(configPath))
        {
            LoadAnimationConfig(configPath);
            // Reads the live layer's state into settings just loaded from the config file, after
            // the file has been read.
            layerSettings.ReadLayerState(layer);
            return;
        }
        layerSettings = new LayerSettings(layer, null);
    }

    private void LoadAnimationConfig(string configPath)
    {
        TGIS_LayerVector layer = new TGIS_LayerVector();
        // Removes the four-character ".ini" suffix that GetAnimationConfigPath appended, because
        // ConfigName is set without that extension.
        layer.ConfigName = configPath.Substring(0, configPath.Length - 4);
        layer.ReadConfig();
        layerSettings = new LayerSettings(layer, null);
    }

    private string GetAnimationConfigPath(TGIS_Layer layer)
    {
        string configPath = null;
        if (layer != null && !string.IsNullOrEmpty(layer.Path) && File.Exists(layer.Path))
        {
            configPath = layer.Path + ".Animate.ini";
        }
        return configPath;
    }

    internal void ApplyToLayerNamed(string layerName)
    {
        TGIS_LayerVector layer = (TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(layerName);
        ApplyToLayer(layer);
    }

    /// <summary>
    /// Order matters. The layer's current params are first saved into layerSettings, then the
    /// layer's sections, query and legend are cleared, then the chosen style is rebuilt. The saved
    /// style is reapplied later with CopyStyleToParams. Without the copy first, clearing would lose
    /// the user's symbology.
    /// </summary>
    internal void ApplyToLayer(TGIS_LayerVector layer)
    {
        if (layer == null)
        {
            return;
        }
        if (layerSettings == null)
        {
            layerSettings = new LayerSettings(layer, null);
        }
        layerSettings.tgis_ShapeType_0 = layer.DefaultShapeType;
        layerSettings.CopyParamsToStyle(layer);
        layer.ParamsList.Clear();
        layer.Params.Query = "";
        layer.Params.Legend = "";
        // Branch order sets precedence when several flags are true. For example, a style that is
        // both zoned and two-range renders as two-range.
        if (layerSettings != null && UseLayerSettings)
        {
            layerSettings.ApplyToLayer(layer);
            return;
        }
        if (IsTwoRange)
        {
            ApplyTwoRange(layer);
            return;
        }
        if (IsZoned)
        {
            ApplyZonedRange(layer);
            return;
        }
        if (IsClassified)
        {
            ApplyClassRanges(layer);
            return;
        }
        ApplySingleRange(layer);
    }

    private void ApplySingleRange(TGIS_LayerVector layer)
    {
        FormMain mainForm = AppContext.MainForm;
        TGIS_ShapeType shapeType = layer.DefaultShapeType;
        // Colours and range are written first. CopyStyleToParams then restores the saved
        // symbology, and the colour and size fields are forced afterwards so the ramp still drives
        // them.
        SetRangeParams(layer.Params);
        layerSettings.CopyStyleToParams(layer.Params);
        if (mainForm.IsSwmmEngine() && VectorLayerExtensions.Is2DCellsLayer(layer))
        {
            // Depth results on 2D cell layers are drawn without polygon outlines, and only when
            // the SWMM engine is active.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(Expression, "MaxDepth") || AppHelpers.EqualsIgnoreCaseTrimmed(Expression, "Depth")) {
                layer.Params.Area.OutlineWidth = 0;
            }
        }
        // Flags are tested separately, so a layer whose shape type combines several kinds gets
        // area, marker and line settings together.
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Polygon))
        {
            layer.Params.Area.ShowLegend = true;
            layer.Params.Area.Color = TGIS_Color.RenderColor;
        }
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Point))
        {
            layer.Params.Marker.ShowLegend = true;
            layer.Params.Marker.Color = TGIS_Color.RenderColor;
        }
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Arc))
        {
            layer.Params.Line.ShowLegend = true;
            layer.Params.Line.Color = TGIS_Color.RenderColor;
        }
        ApplySizes(layer.Params, layer.DefaultShapeType);
    }

    /// <summary>
    /// Example: after SetRange(5, -8), the normal range is -8 to 5 and the absolute range is 0 to
    /// 8.
    /// </summary>
    private void GetRenderRange(out double low, out double high)
    {
        if (UseAbsoluteRange)
        {
            low = 0.0;
            high = Math.Max(Math.Abs(GetMaxValue()), Math.Abs(GetMinValue()));
        }
        else
        {
            low = GetMaxValue();
            high = GetMinValue();
        }
    }

    private void SetRangeParams(TGIS_ParamsSectionVector section)
    {
        GetRenderRange(out double begin, out double end);
        section.Render.Expression = Expression;
        section.Render.MinVal = begin;
        section.Render.MaxVal = end;
        section.Render.StartColor = ConversionExtensions.ToTatukColor(StartColor);
        section.Render.EndColor = ConversionExtensions.ToTatukColor(EndColor);
        section.Render.ColorDefault = ConversionExtensions.ToTatukColor(DefaultColor);
        // ZonesEx of zero marks the section as unzoned, which LoadFrom uses to tell the two kinds
        // apart.
        section.Render.ZonesEx = 0;
        // Keeps any existing zone count and only supplies 10 when none is set.
        if (section.Render.Zones == 0)
        {
            section.Render.Zones = 10;
        }
    }

    private void ApplySizes(TGIS_ParamsSectionVector section, TGIS_ShapeType shapeType)
    {
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Point))
        {
            if (IsZoned)
            {
                ApplyZonedMarkerSizes(section);
            }
            else
            {
                ApplyMarkerSizes(section);
            }
        }
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Arc))
        {
            if (IsZoned)
            {
                ApplyZonedLineSizes(section);
                return;
            }
            ApplyLineSizes(section);
        }
    }

    /// <summary>
    /// With scaling on, the width follows the render size. The lower zone runs from 40 to 80 and
    /// the upper zone from 80 to 120, so widths meet at 80 at the midpoint and grow steadily across
    /// both zones.
    /// </summary>
    private void ApplyZonedLineSizes(TGIS_ParamsSectionVector section)
    {
        if (UseSizeScaling)
        {
            section.Line.Width = TGIS_Utils.GIS_RENDER_SIZE();
            section.Render.StartSize = 80;
            section.Render.EndSize = LineWidthLarge;
            section.Render.StartSizeEx = LineWidth;
            section.Render.EndSizeEx = 80;
            return;
        }
        section.Line.Width = LineWidth;
    }

    private void ApplyLineSizes(TGIS_ParamsSectionVector section)
    {
        if (UseSizeScaling)
        {
            section.Line.Width = TGIS_Utils.GIS_RENDER_SIZE();
            section.Render.StartSize = LineWidth;
            section.Render.EndSize = LineWidthLarge;
            return;
        }
        // Without scaling, a width the user chose is kept. Only a width still bound to the render
        // size is reset to the fixed LineWidth.
        if (section.Line.Width == TGIS_Utils.GIS_RENDER_SIZE())
        {
            section.Line.Width = LineWidth;
        }
    }

    /// <summary>
    /// Same scheme as zoned lines: the lower zone grows from 140 to 270 and the upper zone from 270
    /// to 400.
    /// </summary>
    private void ApplyZonedMarkerSizes(TGIS_ParamsSectionVector section)
    {
        if (UseSizeScaling)
        {
            section.Marker.Size = TGIS_Utils.GIS_RENDER_SIZE();
            section.Render.StartSize = 270;
            section.Render.EndSize = MarkerSizeLarge;
            section.Render.StartSizeEx = MarkerSize;
            section.Render.EndSizeEx = 270;
            return;
        }
        section.Marker.Size = MarkerSize;
    }

    private void ApplyMarkerSizes(TGIS_ParamsSectionVector section)
    {
        if (UseSizeScaling)
        {
            section.Marker.Size = TGIS_Utils.GIS_RENDER_SIZE();
            section.Render.StartSize = MarkerSize;
            section.Render.EndSize = MarkerSizeLarge;
            return;
        }
        // Resets only a marker size still bound to the render size, keeping any explicit size.
        if (section.Marker.Size == TGIS_Utils.GIS_RENDER_SIZE())
        {
            section.Marker.Size = MarkerSize;
        }
    }

    private void ApplyZonedRange(TGIS_LayerVector layer)
    {
        TGIS_ShapeType shapeType = layer.DefaultShapeType;
        bool flag = VectorLayerExtensions.Is2DCellsLayer(layer);
        SetZonedParams(layer.Params, layer, flag);
        layerSettings.CopyStyleToParams(layer.Params);
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Polygon))
        {
            layer.Params.Area.ShowLegend = true;
            layer.Params.Area.Color = TGIS_Color.RenderColor;
        }
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Point))
        {
            layer.Params.Marker.ShowLegend = true;
            layer.Params.Marker.Color = TGIS_Color.RenderColor;
        }
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Arc))
        {
            layer.Params.Line.ShowLegend = true;
            layer.Params.Line.Color = TGIS_Color.RenderColor;
        }
        ApplySizes(layer.Params, layer.DefaultShapeType);
    }

    /// <summary>
    /// The upper zone (Render.MinVal to MaxVal) ramps from MidColor to EndColor. The lower zone
    /// (the Ex fields) ramps from StartColor to MidColor. Example: range 0 to 10 gives a middle of
    /// 5, a lower zone of 0 to 5.0001 and an upper zone of 5 to 10. The 0.0001 makes the zones
    /// overlap at the midpoint.
    /// </summary>
    private void SetZonedParams(TGIS_ParamsSectionVector section, TGIS_LayerVector layer, bool is2DCells)
    {
        if (is2DCells)
        {
            // Depth expressions on 2D cell layers switch to the flood-depth layout, whatever
            // UseAbsoluteRange says.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(Expression, "MaxDepth") || AppHelpers.EqualsIgnoreCaseTrimmed(Expression, "Depth"))
            {
                SetFloodDepthParams(section, layer);
                return;
            }
        }
        GetRenderRange(out double low, out double high);
        double middle = (low + high) / 2.0;
        section.Render.Expression = Expression;
        if (section.Render.Zones == 0)
        {
            section.Render.Zones = 10;
        }
        if (section.Render.ZonesEx == 0)
        {
            section.Render.ZonesEx = 10;
        }
        section.Render.MinVal = middle;
        section.Render.MinValEx = low;
        section.Render.MaxVal = high;
        section.Render.MaxValEx = middle + 0.0001;
        section.Render.StartColor = ConversionExtensions.ToTatukColor(MidColor);
        section.Render.StartColorEx = ConversionExtensions.ToTatukColor(StartColor);
        section.Render.EndColor = ConversionExtensions.ToTatukColor(EndColor);
        section.Render.EndColorEx = ConversionExtensions.ToTatukColor(MidColor);
        section.Render.ColorDefault = ConversionExtensions.ToTatukColor(DefaultColor);
    }

    private void SetFloodDepthParams(TGIS_ParamsSectionVector section, TGIS_LayerVector layer)
    {
        FormMain mainForm = AppContext.MainForm;
        // The midpoint is capped at 1.0 for SI projects and at 3.0 otherwise when the upper bound
        // exceeds that cap. Example: SetRange(4, 0) in SI gives 1.0 instead of 2. The lower ramp
        // then runs from 0 to 1.0001 and the upper ramp from 1 to 4.
        double middle = (GetMinValue() + GetMaxValue()) / 2.0;
        if (mainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
        {
            if (GetMinValue() > 1.0)
            {
                middle = 1.0;
            }
        }
        else if (GetMinValue() > 3.0)
        {
            middle = 3.0;
        }
        double threshold = 0.0;
        // Only cells with depth above zero are drawn by the main section.
        section.Query = $"{Expression} > {threshold}";
        section.Visible = true;
        section.Legend = Localizer2.GetLocalizedString("7979");
        section.Render.Expression = Expression;
        if (section.Render.Zones == 0)
        {
            section.Render.Zones = 10;
        }
        if (section.Render.ZonesEx == 0)
        {
            section.Render.ZonesEx = 10;
        }
        section.Render.MinVal = middle;
        section.Render.MinValEx = GetMaxValue();
        section.Render.MaxVal = GetMinValue();
        section.Render.MaxValEx = middle + 0.0001;
        section.Render.StartColor = ConversionExtensions.ToTatukColor(MidColor);
        section.Render.StartColorEx = ConversionExtensions.ToTatukColor(StartColor);
        section.Render.EndColor = ConversionExtensions.ToTatukColor(EndColor);
        section.Render.EndColorEx = ConversionExtensions.ToTatukColor(MidColor);
        section.Render.ColorDefault = ConversionExtensions.ToTatukColor(DefaultColor);
        section.Area.ShowLegend = true;
        section.Area.Color = TGIS_Color.RenderColor;
        section.Area.OutlineWidth = 0;
        if (layer != null)
        {
            // A second section catches depths at or below zero. It is hidden and left out of the
            // legend, so those cells do not render.
            TGIS_ParamsSectionVector paramsSection = VectorLayerExtensions.GetOrCreateParamsSection(layer, $"{Expression} <= {threshold}");
            paramsSection.Legend = "Invisible";
            paramsSection.Visible = false;
            paramsSection.Area.ShowLegend = false;
            paramsSection.Area.Color = TGIS_Color.Red;
            layerSettings?.CopyStyleToParams(paramsSection);
        }
    }

    private void ApplyClassRanges(TGIS_LayerVector layer)
    {
        TGIS_ParamsSectionVector paramsSection;
        // Span is the upper bound minus the lower one. Non-positive spans, or no classes, leave
        // the layer with only its cleared default section.
        double span = GetMinValue() - GetMaxValue();
        if (span > 0.0 && ColorClasses != null && ColorClasses.Count > 0)
        {
            int index;
            double step = Math.Round(span / ColorClasses.Count, 3);
            index = 0;
            // Adds one fewer section than there are classes. The code relies on ParamsList still
            // holding one section after Clear, which is used as index 0.
            for (; index < ColorClasses.Count - 1; index++)
            {
                layer.ParamsList.Add();
            }
            index = 0;
            // Example: range 0 to 10 with 3 classes gives a step of 3.333. Class 0 queries "<
            // 3.333", class 1 queries ">= 3.333 AND < 6.666", and class 2 queries ">= 6.666". The
            // first and last classes are open-ended, so values outside the range still match.
            for (; index < ColorClasses.Count; index++)
            {
                paramsSection = (TGIS_ParamsSectionVector)layer.ParamsList[index];
                double lower;
                double upper;
                if (index == 0)
                {
                    lower = GetMaxValue();
                    upper = Math.Round(GetMaxValue() + step, 3);
                    paramsSection.Query = $"{Expression} < {upper}";
                }
                else if (index == ColorClasses.Count - 1)
                {
                    lower = Math.Round(GetMaxValue() + step * (double)index, 3);
                    upper = GetMinValue();
                    paramsSection.Query = $"{Expression} >= {lower}";
                }
                else
                {
                    lower = Math.Round(GetMaxValue() + step * (double)index, 3);
                    upper = Math.Round(GetMaxValue() + step * (double)(index + 1), 3);
                    paramsSection.Query = $"{Expression} >= {lower} AND {Expression} < {upper}";
                }
                // The query text is reused as both the render expression and the legend caption.
                paramsSection.Render.Expression = paramsSection.Query;
                paramsSection.Legend = paramsSection.Query;
                if (paramsSection.Render.Zones == 0)
                {
                    paramsSection.Render.Zones = 10;
                }
                paramsSection.Render.MinVal = lower;
                paramsSection.Render.MaxVal = upper;
                paramsSection.Render.StartColor = ConversionExtensions.ToTatukColor(ColorClasses[index].FirstColor);
                paramsSection.Render.EndColor = ConversionExtensions.ToTatukColor(ColorClasses[index].SecondColor);
                paramsSection.Render.ColorDefault = ConversionExtensions.ToTatukColor(DefaultColor);
            }
        }
    }

    /// <summary>
    /// Builds a suffix such as " - Flow (cfs)", using the long name when present and the short name
    /// otherwise. Any failure in lookup yields an empty string.
    /// </summary>
    internal string GetFieldTitle(string layerName)
    {
        try
        {
            if (!string.IsNullOrEmpty(Expression))
            {
                TGIS_LayerVector layer = AppContext.MainForm.tgis_ViewerWnd_0.Get(layerName) as TGIS_LayerVector;
                if (layer != null)
                {
                    PCSWMM.LyrProp.TField field = PCSWMM.LyrProp.TField.FindField(layer, Expression);
                    if (field != null)
                    {
                        string result = " - " + (string.IsNullOrEmpty(field.LongName) ? field.Name : field.LongName);
                        if (!string.IsNullOrEmpty(field.Units))
                        {
                            result += string.Format(" ({0})", field.Units);
                        }
                        return result;
                    }
                }
            }
        }
        catch
        {
        }
        return string.Empty;
    }

    private void ApplyTwoRange(TGIS_LayerVector layer)
    {
        TGIS_ParamsSectionVector paramsSection;
        TGIS_ShapeType shapeType = layer.DefaultShapeType;
        // Adds one section to the one remaining after Clear. Index 0 then takes values below the
        // threshold and index 1 values at or above it.
        layer.ParamsList.Add();
        paramsSection = (TGIS_ParamsSectionVector)layer.ParamsList[0];
        if (string.IsNullOrEmpty(Threshold))
        {
            // An empty threshold is stored back as "0", so the style keeps that value afterwards.
            Threshold = "0";
        }
        paramsSection.Legend = $"{LowLabel} < {Threshold}";
        paramsSection.Query = $"{Expression} < {Threshold}";
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Polygon))
        {
            paramsSection.Area.Color = ConversionExtensions.ToTatukColor(StartColor);
            paramsSection.Area.ShowLegend = true;
        }
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Point))
        {
            paramsSection.Marker.Color = ConversionExtensions.ToTatukColor(StartColor);
            paramsSection.Marker.ShowLegend = true;
        }
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Arc))
        {
            paramsSection.Line.Color = ConversionExtensions.ToTatukColor(StartColor);
            paramsSection.Line.ShowLegend = true;
        }
        layerSettings?.CopyStyleToParams(paramsSection);
        // Sizes are forced after CopyStyleToParams, so scaling wins over the saved style. Values
        // below the threshold get the small size and values above it the large size.
        if (UseSizeScaling)
        {
            if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Point))
            {
                paramsSection.Marker.Size = MarkerSize;
            }
            if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Arc))
            {
                paramsSection.Line.Width = LineWidth;
            }
        }
        paramsSection = (TGIS_ParamsSectionVector)layer.ParamsList[1];
        paramsSection.Legend = $"{LowLabel} >= {Threshold}";
        paramsSection.Query = $"{Expression} >= {Threshold}";
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Polygon))
        {
            paramsSection.Area.Color = ConversionExtensions.ToTatukColor(EndColor);
            paramsSection.Area.ShowLegend = true;
        }
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Point))
        {
            paramsSection.Marker.Color = ConversionExtensions.ToTatukColor(EndColor);
            paramsSection.Marker.ShowLegend = true;
        }
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Arc))
        {
            paramsSection.Line.Color = ConversionExtensions.ToTatukColor(EndColor);
            paramsSection.Line.ShowLegend = true;
        }
        layerSettings?.CopyStyleToParams(paramsSection);
        if (UseSizeScaling)
        {
            if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Point))
            {
                paramsSection.Marker.Size = MarkerSizeLarge;
            }
            if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Arc))
            {
                paramsSection.Line.Width = LineWidthLarge;
            }
        }
    }

    /// <summary>
    /// The bitmap is two pixels larger than the drawn area so the border rectangle, which covers
    /// width + 1 by height + 1 pixels, fits. Kinds are checked in the same order as ApplyToLayer.
    /// </summary>
    internal Bitmap CreateLegendBitmap()
    {
        Pen borderPen = new Pen(NUIManager.Palette.ControlBorder);
        int width = AppHelpers.ScaleHorizontal(140); // width -> x-value
        int height = AppHelpers.ScaleVertical(16); // height -> y-value
        Bitmap bitmap = new Bitmap(width + 2, height + 2);
        Graphics searchPaneCanvas = Graphics.FromImage(bitmap);
        searchPaneCanvas.SmoothingMode = SmoothingMode.AntiAlias;
        searchPaneCanvas.PixelOffsetMode = PixelOffsetMode.HighQuality;
        if (layerSettings != null && UseLayerSettings)
        {
            DrawLayerSwatches(searchPaneCanvas, width, height);
        }
        else if (IsTwoRange)
        {
            DrawTwoColors(searchPaneCanvas, width, height);
        }
        else if (IsZoned)
        {
            DrawZonedGradient(searchPaneCanvas, width, height);
        }
        else if (IsClassified)
        {
            DrawClassGradients(searchPaneCanvas, width, height);
        }
        else
        {
            DrawGradient(searchPaneCanvas, width, height);
        }
        Rectangle rect = new Rectangle(0, 0, width, height);
        searchPaneCanvas.DrawRectangle(borderPen, rect);
        borderPen.Dispose();
        return bitmap;
    }

    /// <summary>
    /// Swatches are squares of height - 6 pixels placed 3 pixels apart. Example: 140 by 16 gives
    /// 10-pixel swatches and a capacity of 137 / 13 = 10. Twelve colours then draw the first nine,
    /// plus the last colour pinned at x = 127 on the right edge.
    /// </summary>
    private void DrawLayerSwatches(Graphics graphics, int width, int height)
    {
        int gap = 3;
        SolidBrush solidBrush = new SolidBrush(StartColor);
        Rectangle rectangle = new Rectangle(5, 3, height - 6, height - 6);
        List<Color> list = GetLayerColors();
        int capacity = (width - gap) / (height - 6 + gap);
        int count;
        if (list.Count > capacity)
        {
            count = capacity - 1;
        }
        else
        {
            count = list.Count;
        }
        for (int i = 0; i < count; i++)
        {
            solidBrush.Color = list[i];
            graphics.FillRectangle(solidBrush, rectangle);
            rectangle.X += gap + rectangle.Width;
        }
        if (list.Count > capacity)
        {
            solidBrush.Color = list[list.Count - 1];
            rectangle.X = width - gap - rectangle.Width;
            graphics.FillRectangle(solidBrush, rectangle);
            rectangle.X += gap + rectangle.Width;
        }
        solidBrush.Dispose();
        // The label starts just after the last swatch. After the pinned overflow swatch that
        // position equals the width, so the label falls back to x = 6.
        DrawAnimationLabel(graphics, width, height, rectangle.X);
    }

    private void DrawAnimationLabel(Graphics graphics, int width, int height, int left)
    {
        string @string = Localizer2.GetLocalizedString("9053");
        Font font;
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            font = Localizer2.GetUiFont();
        }
        else
        {
            font = Localizer2.GetDefaultFont();
        }
        int textWidth = AppHelpers.MeasureTextWidth(@string, font);
        int x;
        // Text that does not fit to the right of the swatches is drawn from x = 6 over them.
        if (width - left > textWidth)
        {
            x = left;
        }
        else
        {
            x = 6;
        }
        int y = (height - font.Height) / 2;
        Rectangle rectangle = new Rectangle(x, y, width - x, height);
        // Antialiasing and pixel offset set for the shapes are turned off here so text renders
        // with TextRenderer's own hinting.
        graphics.PixelOffsetMode = PixelOffsetMode.Default;
        graphics.SmoothingMode = SmoothingMode.None;
        graphics.TextContrast = 10;
        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
        System.Windows.Forms.TextRenderer.DrawText(graphics, @string, font, rectangle, Color.Black, TextFormatFlags.VerticalCenter);
    }

    private List<Color> GetLayerColors()
    {
        List<Color> list = new List<Color>();
        for (int i = 0; i < layerSettings.SectionStyles.Count; i++)
        {
            // Shape types are compared for equality, so any type other than exactly Polygon or Arc
            // takes the marker colour.
            if (layerSettings.tgis_ShapeType_0 == TGIS_ShapeType.Polygon)
            {
                list.Add(ConversionExtensions.ToDrawingColor(layerSettings.SectionStyles[i].Area.Color));
            }
            else if (layerSettings.tgis_ShapeType_0 == TGIS_ShapeType.Arc)
            {
                list.Add(ConversionExtensions.ToDrawingColor(layerSettings.SectionStyles[i].Line.Color));
            }
            else
            {
                list.Add(ConversionExtensions.ToDrawingColor(layerSettings.SectionStyles[i].Marker.Color));
            }
        }
        return list;
    }

    private void DrawClassGradients(Graphics graphics, int width, int height)
    {
        int classWidth;
        if (ColorClasses != null && ColorClasses.Count > 0)
        {
            // Integer division leaves a remainder, which the last class absorbs. Example: 140
            // pixels and 3 classes give 46, 46 and 48.
            classWidth = width / ColorClasses.Count;
        }
        else
        {
            classWidth = width;
        }
        LinearGradientBrush linearGradientBrush;
        Rectangle rect;
        int left = 0;
        for (int i = 0; i < ColorClasses.Count; i++)
        {
            if (i == ColorClasses.Count - 1)
            {
                classWidth = width - (ColorClasses.Count - 1) * classWidth;
            }
            rect = new Rectangle(left, 0, classWidth, height);
            linearGradientBrush = new LinearGradientBrush(rect, ColorClasses[i].FirstColor, ColorClasses[i].SecondColor, LinearGradientMode.Horizontal);
            graphics.FillRectangle(linearGradientBrush, rect);
            left += classWidth;
            linearGradientBrush.Dispose();
        }
    }

    private void DrawGradient(Graphics graphics, int width, int height)
    {
        Rectangle rect = new Rectangle(0, 0, width, height);
        LinearGradientBrush linearGradientBrush = new LinearGradientBrush(rect, StartColor, EndColor, LinearGradientMode.Horizontal);
        graphics.FillRectangle(linearGradientBrush, rect);
        linearGradientBrush.Dispose();
    }

    private void DrawZonedGradient(Graphics graphics, int width, int height)
    {
        int half = width / 2;
        // The left half is one pixel wider so it overlaps the right half, and the two gradients
        // join at MidColor without a gap.
        Rectangle rect = new Rectangle(0, 0, half + 1, height);
        LinearGradientBrush linearGradientBrush = new LinearGradientBrush(rect, StartColor, MidColor, LinearGradientMode.Horizontal);
        graphics.FillRectangle(linearGradientBrush, rect);
        rect = new Rectangle(half, 0, half, height);
        linearGradientBrush = new LinearGradientBrush(rect, MidColor, EndColor, LinearGradientMode.Horizontal);
        graphics.FillRectangle(linearGradientBrush, rect);
        linearGradientBrush.Dispose();
    }

    /// <summary>
    /// Solid halves: StartColor for below the threshold and EndColor for at or above it, matching
    /// ApplyTwoRange.
    /// </summary>
    private void DrawTwoColors(Graphics graphics, int width, int height)
    {
        int half = width / 2;
        SolidBrush solidBrush = new SolidBrush(StartColor);
        Rectangle rect = new Rectangle(0, 0, half, height);
        graphics.FillRectangle(solidBrush, rect);
        solidBrush = new SolidBrush(EndColor);
        rect = new Rectangle(half, 0, half, height);
        graphics.FillRectangle(solidBrush, rect);
        solidBrush.Dispose();
    }
}
