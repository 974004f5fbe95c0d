/*
 * Gives a layer style's settings further property names; every one reads and writes its target
 * member directly, with no checks or conversion, so any name sees what another wrote.
 */
using System.Drawing;
using TatukGIS.NDK;

/// <summary>
/// Other names under which callers reach a layer style's settings.
/// </summary>
public partial class LayerStyle
{
    /// <summary>
    /// Both names read the same layerSettings field, but only gclass259_0 can replace it.
    /// </summary>
    internal LayerSettings gclass259_0
    {
        get { return layerSettings; }
        set { layerSettings = value; }
    }

    internal LayerSettings LayerSettings => layerSettings;

    public bool bool_0
    {
        get { return IsEnabled; }
        set { IsEnabled = value; }
    }

    public bool bool_2
    {
        get { return IsZoned; }
        set { IsZoned = value; }
    }

    public bool bool_3
    {
        get { return IsTwoRange; }
        set { IsTwoRange = value; }
    }

    public string string_1
    {
        get { return LowLabel; }
        set { LowLabel = value; }
    }

    public string string_2
    {
        get { return Expression; }
        set { Expression = value; }
    }

    /// <summary>
    /// color_0, color_3 and color_1 forward to the start, middle and end colours.
    /// </summary>
    public Color color_0
    {
        get { return StartColor; }
        set { StartColor = value; }
    }

    public Color color_1
    {
        get { return EndColor; }
        set { EndColor = value; }
    }

    public Color color_3
    {
        get { return MidColor; }
        set { MidColor = value; }
    }

    public double double_0
    {
        get { return Scale; }
        set { Scale = value; }
    }
}
