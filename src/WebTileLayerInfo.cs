using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;

/// <summary>
/// Holds one web tile layer definition. Text lines are fed to ParseLine, or BuildSource produces a
/// template. IsComplete gates use, and CreateLayer turns the accumulated Source into a layer.
/// </summary>
internal class WebTileLayerInfo
{
    private const string DescriptionPrefix = "Description=";
    private const string CopyrightPrefix = "Copyright=";
    private const string OpacityPrefix = "Opacity=";

    internal string LayerName;
    internal string Caption;
    internal string Source;
    internal bool UseCustomDescription;
    internal int Opacity;
    internal string Copyright;
    private string customDescription;
    private string description;

    internal string DisplayDescription
    {
        get
        {
            if (UseCustomDescription)
                return customDescription;
            string s = description;
            if (!string.IsNullOrEmpty(Copyright))
            {
                if (string.IsNullOrEmpty(s))
                {
                    s = Copyright;
                }
                else
                {
                    s += "<br/><br/>" + Copyright;
                }
            }
            s = string.Format("<b>{0}</b><br/><br/>", Caption) + s;
            return s;
        }
    }

    internal string CustomDescription
    {
        set
        {
            customDescription = value;
        }
    }

    internal string Description
    {
        get
        {
            return description;
        }
        set
        {
            description = value;
        }
    }

    /// <summary>
    /// Begins with CRLF so it can be appended straight after Source text. An empty description adds
    /// nothing.
    /// </summary>
    internal string ToDescriptionLine()
    {
        if (string.IsNullOrEmpty(description))
            return string.Empty;
        return "\r\nDescription=" + description;
    }

    /// <summary>
    /// Clamps Opacity into 1..100 and stores it back, so calling this changes the field. For
    /// example, 0 becomes 1 and 250 becomes 100.
    /// </summary>
    internal string ToOpacityLine()
    {
        if (Opacity < 1)
            Opacity = 1;
        if (Opacity > 100)
            Opacity = 100;
        if (Opacity > 0 && Opacity <= 100)
            return "\r\nOpacity=" + Opacity.ToString();
        return string.Empty;
    }

    internal WebTileLayerInfo()
    {
        UseCustomDescription = false;
        Opacity = 100;
    }

    /// <summary>
    /// A Source whose storage key names WMTS gets the WMTS layer subclass; any other Source gets
    /// the plain web tiles layer.
    /// </summary>
    internal TGIS_LayerWebTiles CreateLayer()
    {

        TGIS_LayerWebTiles layerWebTiles;

        if (IsWmtsSource())
        {
            layerWebTiles = new TGIS_LayerWMTS();
        }
        else
        {
            layerWebTiles = new TGIS_LayerWebTiles();
        }
        layerWebTiles.Path = Source;
        layerWebTiles.Name = LayerName;
        // Transparency is set only for opacities strictly between 0 and 100, so the default of 100
        // leaves the layer's own setting untouched.
        if (Opacity > 0 && Opacity < 100)
            layerWebTiles.Transparency = Opacity;
        return layerWebTiles;
    }

    /// <summary>
    /// Finds "storage=" case-insensitively and skips its 8 characters. TrimStart with an empty
    /// array removes leading whitespace. The "WMTS" check itself is case-sensitive, so "Storage=
    /// WMTS" matches but "storage=wmts" does not. A null Source throws inside the try and yields
    /// false.
    /// </summary>
    private bool IsWmtsSource()
    {
        try
        {
            int idx = Source.IndexOf("storage=", StringComparison.OrdinalIgnoreCase);
            if (idx >= 0)
            {
                if (Source.Substring(idx + 8).TrimStart(new char[] { }).StartsWith("WMTS"))
                    return true;
            }
        }
        catch
        {
        }
        return false;
    }

    internal void ParseLine(string line)
    {
        if (string.IsNullOrEmpty(line))
            return;
        if (line.StartsWith("Description=", StringComparison.InvariantCultureIgnoreCase))
        {
            // 12 is the length of "Description=". The value is kept untrimmed.
            description = line.Substring(12);
            return;
        }
        if (line.StartsWith("Opacity=", StringComparison.InvariantCultureIgnoreCase))
        {
            // The parsed value is clamped to 1..100, so "Opacity=0" is stored as 1.
            int i = AppHelpers.ToIntOrZero(line.Substring(8));
            if (i < 1)
                i = 1;
            if (i > 100)
                i = 100;
            Opacity = i;
            return;
        }
        if (Source == null)
            Source = line;
        else
            Source = Source + "\r\n" + line;
        if (line.StartsWith("Name=", StringComparison.InvariantCultureIgnoreCase))
        {
            LayerName = line.Substring(5).Trim();
            return;
        }
        if (line.StartsWith("Caption=", StringComparison.InvariantCultureIgnoreCase))
        {
            Caption = line.Substring(8).Trim();
            return;
        }
        if (line.StartsWith("Copyright=", StringComparison.InvariantCultureIgnoreCase))
            Copyright = line.Substring("Copyright=".Length);
    }

    /// <summary>
    /// Source, LayerName and Caption must all be non-empty. Caption is only filled in automatically
    /// by BuildSource.
    /// </summary>
    internal bool IsComplete()
    {
        if (string.IsNullOrEmpty(Source))
            return false;
        if (string.IsNullOrEmpty(LayerName))
            return false;
        if (string.IsNullOrEmpty(Caption))
            return false;
        return true;
    }

    internal void BuildSource()
    {
        if (string.IsNullOrEmpty(Caption))
        {
            Caption = LayerName;
        }
        StringBuilder builder = new StringBuilder();
        builder.AppendLine("Storage=WEBTILES");
        builder.AppendLine("TilesOrder=DOWNRIGHT");
        builder.AppendLine("Name=" + LayerName);
        builder.AppendLine("Caption=" + Caption);
        builder.AppendLine("Url1=");
        builder.AppendLine("Url2=");
        builder.AppendLine("Url3=");
        builder.AppendLine("Url4=");
        builder.AppendLine("Format=");
        builder.AppendLine("EndLevel=");
        builder.Append("Copyright=");
        Source = builder.ToString();
        builder.Length = 0;
    }
}

/// <summary>
/// Drop-down whose popup hosts a gallery panel listing the control's items as labels. A click on a
/// label sets SelectedIndex.
/// </summary>
public class LayerGalleryPanel2 : PopupListControl
{
    private int selectedItemIndex;

    private SeparatedGalleryPanel pnlExample;

    public int SelectedItemIndex
    {
        get
        {
            return selectedItemIndex;
        }
        // Also mirrored into the panel's SeparatorIndex. The constructor sets it to -1 after
        // creating the panel.
        set
        {
            selectedItemIndex = value;
            if (pnlExample != null)
                pnlExample.SeparatorIndex = selectedItemIndex;
        }
    }

    public LayerGalleryPanel2()
    {
        pnlExample = new SeparatedGalleryPanel
        {
            Location = new Point(6, 25),
            ShadowInfo = { Draw = false },
            SelectionMode = Nevron.UI.WinForm.Controls.GalleryPanelSelectionMode.SingleSelect,
            Visible = false,
            ShowFocusRect = false
        };
        pnlExample.ItemClick += new Nevron.UI.WinForm.Controls.NGalleryItemEventHandler(pnlExample_ItemClick);
        pnlExample.ItemLayout = Nevron.UI.WinForm.Controls.GalleryPanelLayout.GridLayout;
        pnlExample.StrokeInfo.Draw = false;
        pnlExample.FillInfo.Draw = false;
        // White is the fallback background when no main form exists.
        if (AppContext.MainForm == null)
        {
            pnlExample.BackColor = Color.White;
        }
        else
        {
            pnlExample.BackColor = AppContext.MainForm.color_3;
        }
        SelectedItemIndex = -1;

        HostedControl(pnlExample);
    }

    internal override void OnPopupOpening()
    {
        // Popup height is the smaller of all items plus 6 pixels and three quarters of the space
        // below the control. For example, 10 items of 24 pixels give 246. With 400 pixels free the
        // limit is 300, so 246 is used.
        int itmHeight = (pnlExample.Font.Height + AppHelpers.ScaleVertical(8));
        Point p = new Point(0, Height);
        p = PointToScreen(p);
        var rect = Screen.GetWorkingArea(this);
        int nMaxOut = rect.Bottom - p.Y;
        nMaxOut = (nMaxOut * 3) / 4;
        int nH = (itmHeight * items.method_2()) + 6;
        if (nH < nMaxOut)
            nMaxOut = nH;
        // An unset popup width falls back to the control's own width.
        if (PopupWidth() <= 0)
            PopupWidth(Width);

        pnlExample.Size = new Size(PopupWidth(), nMaxOut);
        pnlExample.ItemSize = new Nevron.GraphicsCore.NSize(pnlExample.Width - 27, itmHeight);
        // Items are rebuilt on every opening. Each label's Tag holds the item's position, which
        // the click handler reads back.
        pnlExample.Items.Clear();
        for (int i = 0; i < items.method_2(); i++)
        {
            Nevron.UI.WinForm.Controls.NGalleryItem itm = new Nevron.UI.WinForm.Controls.NGalleryItem();
            itm.Label.Tag = (object)(i);

            string sName = items.method_10(i).GetText();
            sName = AppHelpers.TruncateWithEllipsis(sName, pnlExample.ItemSize.Width, pnlExample.Font);
            itm.Label.Text = sName;
            pnlExample.Items.Add(itm);
        }
        // Restores the highlight by matching Tag to SelectedIndex(), leaving only that item
        // selected.
        if (SelectedIndex() >= 0 && SelectedIndex() < pnlExample.Items.Count)
        {
            for (int i = 0; i < pnlExample.Items.Count; i++)
            {
                int idx = (int)(pnlExample.Items[i].Label.Tag);
                if (idx == SelectedIndex())
                {
                    Nevron.UI.WinForm.Controls.NGalleryItem itm = pnlExample.Items[i];
                    pnlExample.DeselectAllButOne(itm);
                    itm.Selected = true;
                    return;
                }
            }
        }        
    }

    private void pnlExample_ItemClick(object sender, Nevron.UI.WinForm.Controls.NGalleryItemEventArgs e)
    {
        // Negative tags are ignored. Otherwise the popup is closed and focus returned before the
        // selection changes.
        int idx = ((int)(e.Item.Label.Tag));
        if (idx < 0)
            return;
        CloseHostedPopup(true);
        Focus();
        SelectedIndex(idx);
    }
}
