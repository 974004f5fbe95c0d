using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using PCSWMM.Enums;
using System;

public struct GraphPropertiesState
{
    public string PrimaryTitle;

    public string SecondaryTitle;

    public string FooterText;

    public string HeaderText;

    public string XAxisTitle;

    public string YAxisTitle;

    public string ZAxisTitle;

    public string Footnote;

    public FontSize FontSize;

    public GridLineControl GridLines;

    public FormGraphProperties.OnOffType ShowTitle;

    public FormGraphProperties.HideShowType LegendVisibility;

    public FormGraphProperties.OnOffType ShowBorder;

    public FormGraphProperties.HideShowType ToolbarVisibility;

    public FormGraphProperties.OnOffType ShowMarkers;

    public FormGraphProperties.OnOffType ShowValues;

    public FormGraphProperties.ZoomStyleType ZoomStyle;

    public FormGraphProperties.OnOffType ShowCrosshair;

    public FormGraphProperties.OnOffType ShowTooltips;

    public FormGraphProperties.TLegendStyle LegendStyle;

    public string BaseLabel;

    public string UnitSuffix;

    public string ItemNoun;

    public string Suffix;

    public FormGraphProperties.OnOffType ShowAverage;

    public FormGraphProperties.PointFill PointFill;

    public FormGraphProperties.HideShowType AxisVisibility;

    public FormGraphProperties.GridStyle GridStyle;

    public FormGraphProperties.OnOffType ShowLegendBox;

    internal void ApplyFontSize(Pesgo pesgo)
    {
        pesgo.PeFont.FontSize = FontSize;
    }

    internal string GetDisplayName()
    {
        string text = BaseLabel;
        if (!string.IsNullOrEmpty(UnitSuffix))
        {
            text += $" ({UnitSuffix})";
        }
        return text;
    }

    /// <summary>
    /// In English only (language 0), a single trailing lowercase 's' is removed first. For example,
    /// "Nodes" with Suffix "x" gives "node" + spacing + "x".
    /// </summary>
    internal string GetPluralLabel()
    {
        string text = ItemNoun;
        if (Localizer2.GetLanguage() == 0 && text.Length > 0 && text[text.Length - 1] == 's')
        {
            text = text.Substring(0, text.Length - 1);
        }
        return text.ToLower() + AppConstants.WordSpacing() + Suffix;
    }
}
