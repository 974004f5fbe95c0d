/*
 * Merges entries that share a first name part into one node. Each node keeps the layer info it was
 * created with and two case-insensitive sets of text entries. It also remembers the first entry
 * accepted by AddLayerName, shows these details in a rich text box, and sorts against other nodes
 * by name.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;
using Nevron.UI.WinForm.Controls;

[System.Diagnostics.DebuggerDisplay("Name = {Name}")]
internal class TileSetNode : INamed, IComparable
{
    public string Name => name;
    private readonly string name;
    private Dictionary<string, int> formatSupport;
    private Dictionary<string, int> matrixSetSupport;
    private TGIS_LayerInfo layerInfo;
    private string defaultStyle;

    public TileSetNode(string name, TGIS_LayerInfo layerInfo)
    {
        this.name = name;
        this.layerInfo = layerInfo;
        // Both dictionaries ignore case, so "PNG" after "png" counts as a duplicate and the add
        // method returns false.
        this.formatSupport = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        this.matrixSetSupport = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    }

    internal bool AddFormat(string match)
    {
        if (!String.IsNullOrEmpty(match) && !matrixSetSupport.ContainsKey(match))
        {
            matrixSetSupport.Add(match, 8);
            return true;
        }
        return false;
    }

    internal bool AddLayerName(string match)
    {
        if (!String.IsNullOrEmpty(match) && !formatSupport.ContainsKey(match))
        {
            formatSupport.Add(match, 8);
            // Only the first accepted entry becomes defaultStyle and later ones never replace it;
            // it stays null until one is added.
            if (defaultStyle == null) { defaultStyle = match; }
            return true;
        }
        return false;
    }

    internal void ShowDetails(Nevron.UI.WinForm.Controls.NRichTextBox richTextBox)
    {
        richTextBox.Text =
                $"{Localizer2.GetLocalizedString("22")}{layerInfo.Caption}\r\n" +
                $"{String.Format(Localizer2.GetLocalizedString("6444"), layerInfo.LayerType)}\r\n" +
                $"{Localizer2.GetLocalizedString("1066")}{AppConstants.ColonSeparator()}{defaultStyle}";

    }
    public int CompareTo(object target)
    {
        // Returns -1 for anything that is not a TileSetNode, so this node sorts before such an
        // object.
        if (target is TileSetNode layer) { return String.Compare(Name, layer.Name); }
        return -1;
    }
}
