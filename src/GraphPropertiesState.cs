/*
 * Value-type snapshot of graph property choices: titles for several chart kinds, font size, grid,
 * axis, legend, zoom and point options. It also carries the series type, units, category and
 * location used to build labels. GetDisplayName gives "TypeName (Units)", or TypeName alone when
 * units are empty. GetPluralLabel lowercases the category and appends the location. ApplyFontSize
 * copies the stored font size onto a Pesgo chart.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using PCSWMM.Enums;
using System;

public struct GraphPropertiesState
{
    public string MainTitle;

    public string SubTitle;

    public string ScatterMainTitle;

    public string ScatterSubTitle;

    public string MainTitle2;

    public string SubTitle2;

    public string MainTitle3;

    public string SubTitle3;

    public FontSize FontSize;

    public GridLineControl GridLines;

    public FormGraphProperties.OnOffType SeparateYAxis;

    public FormGraphProperties.HideShowType DataPoints;

    public FormGraphProperties.OnOffType InvertRainfall;

    public FormGraphProperties.HideShowType Playback;

    public FormGraphProperties.OnOffType AntiAlias;

    public FormGraphProperties.OnOffType HighSpeedRendering;

    public FormGraphProperties.ZoomStyleType ZoomStyle;

    public FormGraphProperties.OnOffType ZoomWindow;

    public FormGraphProperties.OnOffType LockYAxis;

    public FormGraphProperties.TLegendStyle LegendStyle;

    public string TypeName;

    public string Units;

    public string Category;

    public string Location;

    public FormGraphProperties.OnOffType PointOutline;

    public FormGraphProperties.PointFill PointFill;

    public FormGraphProperties.HideShowType MinorTicks;

    public FormGraphProperties.GridStyle GridStyle;

    public FormGraphProperties.OnOffType GridBands;

    internal void ApplyFontSize(Pesgo pesgo)
    {
        pesgo.PeFont.FontSize = FontSize;
    }

    internal string GetDisplayName()
    {
        string text = TypeName;
        if (!string.IsNullOrEmpty(Units))
        {
            text += $" ({Units})";
        }
        return text;
    }

    /// <summary>
    /// In English only (language 0), a single trailing lowercase 's' is removed first. For example,
    /// "Nodes" with Location "x" gives "node" + spacing + "x".
    /// </summary>
    internal string GetPluralLabel()
    {
        string text = Category;
        // The length test keeps an empty category from being indexed; in other languages the
        // category is only lowercased.
        if (Localizer2.GetLanguage() == 0 && text.Length > 0 && text[text.Length - 1] == 's')
        {
            text = text.Substring(0, text.Length - 1);
        }
        return text.ToLower() + AppConstants.WordSpacing() + Location;
    }
}
