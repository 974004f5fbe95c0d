/*
 * Holds one layer's saved state (name, file path, draw order, transparency, visibility and
 * parameter text) and moves it between a live layer and persisted text. A snapshot is either
 * captured from a layer, which copies its settings and serializes its parameters, or built from a
 * name alone and filled in later through its fields and SetEncodedParams. ApplyTo writes the state
 * back onto a layer. Both directions try the parameter list's string methods first and fall back
 * to an INI-style config round trip when those throw.
 */
using System;
using TatukGIS.NDK;
using TatukGIS.RTL;

internal class LayerSnapshot
{
    internal string LayerName;

    internal string LayerPath;

    internal TStrings ParamsText;

    internal int DrawOrder;

    internal TGIS_Layer Layer;

    internal int Transparency = 255;

    internal bool Visible = true;

    internal LayerSnapshot(string layerName)
    {
        this.LayerName = layerName;
        // -1 marks a snapshot with no known order; MapFavorite's sorting places such entries ahead
        // of any ordered ones.
        this.DrawOrder = -1;
    }

    internal LayerSnapshot(TGIS_Layer layer, int drawOrder)
    {
        this.LayerName = layer.Name;
        this.DrawOrder = drawOrder;
        this.LayerPath = layer.Path;
        this.Transparency = layer.Transparency;
        this.Visible = layer.Active;
        this.ParamsText = new TStrings();
        LayerSnapshot.SaveParams(layer.ParamsList, this.ParamsText);
    }

    /// <summary>
    /// Fills target with the parameter list's text. Any exception from SaveToStrings switches to
    /// the config route, which swallows its own errors and may leave target empty.
    /// </summary>
    internal static void SaveParams(TGIS_ParamsList paramsList, TStrings target)
    {
        try
        {
            paramsList.SaveToStrings(target);
        }
        catch
        {
            LayerSnapshot.SaveParamsViaConfig(paramsList, target);
        }
    }

    /// <summary>
    /// Null or empty parameter text encodes as an empty string. Otherwise the text is encrypted
    /// with the same passphrase that SetEncodedParams uses to decrypt it.
    /// </summary>
    internal string GetEncodedParams()
    {
        if (this.ParamsText == null)
        {
            return string.Empty;
        }
        string text = this.ParamsText.Text;
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }
        return StringEncryptor.EncryptString(text, Localizer2.GetPassphrase());
    }

    internal void SetEncodedParams(string encoded)
    {
        char[] separator = new char[]
        {
            '\r'
        };
        this.ParamsText = new TStrings();
        string text = StringEncryptor.DecryptString(encoded, Localizer2.GetPassphrase());
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        // Splitting on carriage returns and trimming each piece strips the following line feed, so
        // "A=1\r\nB=2" becomes the two lines A=1 and B=2.
        string[] lines = text.Split(separator);
        for (int i = 0; i < lines.Length; i++)
        {
            this.ParamsText.Add(lines[i].Trim());
        }
    }

    public override string ToString()
    {
        return this.LayerName;
    }

    internal void ApplyTo(TGIS_Layer layer)
    {
        // Resetting to defaults first means a parameter absent from ParamsText ends at its default
        // instead of keeping the layer's previous value.
        layer.ParamsList.ClearAndSetDefaults();
        layer.Active = this.Visible;
        layer.Transparency = this.Transparency;
        try
        {
            InfiltrationLayer infiltrationLayer = layer as InfiltrationLayer;
            if (infiltrationLayer != null)
            {
                // The style is set before LoadFromStrings so that values stored in the snapshot
                // take precedence over it.
                FormMain.ApplyGreenMarkerAreaStyle(infiltrationLayer.Params);
            }
            layer.ParamsList.LoadFromStrings(this.ParamsText);
        }
        catch
        {
            this.LoadParamsFromConfig(layer);
        }
    }

    private void LoadParamsFromConfig(TGIS_Layer layer)
    {
        TGIS_ConfigIni config;
        try
        {
            config = new TGIS_ConfigIni(null, string.Empty);
            string sectionHeader = __Global.Format("[%s]", new object[]
            {
                "TatukGIS Layer"
            });
            bool hasHeader = false;
            for (int i = 0; i <= this.ParamsText.Count - 1; i++)
            {
                if (__Global.CompareText(__Global.Trim(this.ParamsText[i]), sectionHeader) == 0)
                {
                    hasHeader = true;
                }
            }
            if (!hasHeader)
            {
                // The config reads the lines under a section header, matched here trimmed and
                // case-insensitively; when no such line is present, one is put first.
                this.ParamsText.Insert(0, sectionHeader);
            }
            ((TGIS_Config)config).SetStrings(this.ParamsText);
            // Drops the first line once the config holds the strings; when the header was inserted
            // above, this returns ParamsText to its prior content.
            this.ParamsText.Delete(0);
            ((TGIS_Config)config).SetLayer(null);
            layer.ParamsList.LoadFromConfig(config);
            ((TGIS_BaseObjectDisposable)config).Dispose();
        }
        catch
        {
        }
    }

    private static void SaveParamsViaConfig(TGIS_ParamsList paramsList, TStrings target)
    {
        try
        {
            TGIS_ConfigIni config = new TGIS_ConfigIni(null, string.Empty);
            paramsList.SaveToConfig(config);
            ((TGIS_Config)config).GetStrings(target);
            ((TGIS_BaseObjectDisposable)config).Dispose();
        }
        catch
        {
        }
    }
}
