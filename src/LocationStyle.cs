/*
 * Line color, line type and point type for one location. SaveStyle writes them under the style's
 * Key as comma-joined text that GraphStyleSet parses back.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using System.Drawing;

public class LocationStyle
{
    public string Key;

    public Color Color;

    public LineType LineType;

    public PointType PointType;

    public bool IsDirty;

    public LocationStyle()
    {
        Color = Color.Blue;
        LineType = LineType.ThinSolid;
        PointType = PointType.Dot;
    }

    internal virtual void SaveStyle()
    {
        // A style without a key is never written.
        if (string.IsNullOrEmpty(Key))
        {
            return;
        }
        string entry = Color.ToArgb().ToString() + "," + LineType.ToString() + "," + PointType.ToString();
        AppHelpers.WriteRegistryString("Graph", "Locations", Key, entry);
    }
}
