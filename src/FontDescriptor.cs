/*
 * Holds a label font's name, colour, style, angle and size, and builds a System.Drawing.Font from
 * them only when needed. Size is stored as a negative pixel height at the current dpi, and
 * PointSize converts to and from points. Every setter goes through a Change method, which raises
 * the dirty flag only on a real change. GetFont rebuilds the cached font only when that flag is
 * set and the fields differ from the snapshot taken at the last rebuild. RebuildFont looks for the
 * family in the shared font collection first, then in the system, and lowers the style if the
 * family lacks it.
 */
using System;
using System.Drawing;
using TatukGIS.NDK;
using TatukGIS.RTL;

internal class FontDescriptor
{
    /// <summary>
    /// Multiplier on the point size when the font is built; each GetFont call overwrites it.
    /// </summary>
    public float Scale;
    /// <summary>
    /// Cached font owned by this descriptor and disposed when it is replaced.
    /// </summary>
    private Font font;
    private string name;
    private TGIS_Color color;
    private int size;
    private int angle;
    private TGIS_FontStyle style;
    private int dpi;
    /// <summary>
    /// Dirty flag raised by the Change methods and cleared by GetFont and ResetToDefaults.
    /// </summary>
    private bool changed;
    /// <summary>
    /// Snapshot of the values used by the last build, compared by HasChanged. Colour is not in it,
    /// because a Font carries no colour.
    /// </summary>
    protected string AppliedName;
    protected TGIS_FontStyle AppliedStyle;
    protected int AppliedSize;
    protected int AppliedAngle;
    protected int AppliedDpi;

    internal void ApplyFont(TGIS_Font gisFont)
    {
        Name = gisFont.Name;
        PointSize = gisFont.Size;
        Style = gisFont.Style;
        Color = gisFont.Color;
        // Stores the size as the negative pixel height, the same value PointSize just converted
        // from the GIS font.
        size = -__Global.MulDiv(gisFont.Size, dpi, 72);
    }

    public string Name
    {
        get { return name; }
        set { ChangeName(value); }
    }

    public TGIS_Color Color
    {
        get { return color; }
        set { ChangeColor(value); }
    }

    public int Size
    {
        get { return size; }
    }

    public TGIS_FontStyle Style
    {
        get { return style; }
        set { ChangeStyle(value); }
    }

    public int PointSize
    {
        get { return ComputePointSize(); }
        set { ChangeSize(value); }
    }

    protected internal void SaveSnapshot()
    {
        AppliedName = name;
        AppliedStyle = style;
        AppliedSize = size;
        AppliedAngle = angle;
        AppliedDpi = dpi;
    }

    /// <summary>
    /// A colour change or a Scale change alone returns false here, so neither causes a rebuild.
    /// </summary>
    protected internal bool HasChanged()
    {
        if (AppliedName == name && AppliedStyle == style && AppliedSize == size &&
            AppliedAngle == angle && AppliedDpi == dpi)
            return false;
        return true;
    }

    internal void ResetToDefaults(int newDpi)
    {
        name = "MS Sans Serif";
        color = TGIS_Color.Black;
        dpi = newDpi;
        // 8 pt at 96 dpi is 8 * 96 / 72 ≈ 10.7 pixels, stored negated.
        size = -__Global.MulDiv(8, dpi, 72);
        angle = 0;
        style = default(TGIS_FontStyle);
        changed = false;
        // Snapshots and clears the flag, so after a reset GetFont rebuilds only if no font was
        // built yet.
        SaveSnapshot();
    }

    protected internal void ChangeName(string newName)
    {
        // Null or empty names are ignored, so the previous name is kept.
        if (!__Global.IsStringEmpty(newName) && name != newName)
        {
            name = newName;
            changed = true;
        }
    }

    protected internal void ChangeColor(TGIS_Color newColor)
    {
        if (color.ARGB != newColor.ARGB)
        {
            color = newColor;
            changed = true;
        }
    }

    protected internal void ChangeAngle(int newAngle)
    {
        if (angle != newAngle)
        {
            angle = newAngle;
            changed = true;
        }
    }

    protected internal void ChangeStyle(TGIS_FontStyle newStyle)
    {
        if (style != newStyle)
        {
            style = newStyle;
            changed = true;
        }
    }

    protected internal int ComputePointSize()
    {
        // The negation undoes the stored negative height, and MulDiv yields a whole number. A size
        // of -11 at 96 dpi gives 11 * 72 / 96 = 8.25, so the result is about 8 and the round trip
        // need not return the original point value.
        return -__Global.MulDiv(size, 72, dpi);
    }

    protected internal void ChangeSize(int pointSize)
    {
        // The comparison is in pixels, so two point sizes that map to the same pixel height do not
        // raise the flag.
        int newSize = -__Global.MulDiv(pointSize, dpi, 72);
        if (size != newSize)
        {
            size = newSize;
            changed = true;
        }
    }

    public FontDescriptor(int dpi)
    {
        ResetToDefaults(dpi);
        font = null;
    }

    public FontDescriptor()
    {
        name = "MS Sans Serif";
        color = TGIS_Color.Black;
        angle = 0;
        style = default(TGIS_FontStyle);
        changed = true;
        // ResetToDefaults overwrites the assignments above, leaving a 96 dpi descriptor with the
        // flag cleared.
        ResetToDefaults(96);
    }

    public Font GetFont(float scale)
    {
        Scale = scale;
        Font oldFont = null;

        if (font == null)
        {
            RebuildFont();
        }
        else if (changed && HasChanged())
        {
            // The old font is disposed only after its replacement is built, so a Font returned by
            // an earlier call must not be kept across calls.
            oldFont = font;
            RebuildFont();
        }

        if (oldFont != null)
            oldFont.Dispose();

        Font result = font;
        changed = false;
        return result;
    }

    /// <summary>
    /// Only the four flags tested below are carried over; any other bits give Regular.
    /// </summary>
    internal static FontStyle ToFontStyle(TGIS_FontStyle gisStyle)
    {
        FontStyle result = FontStyle.Regular;
        if ((gisStyle & TGIS_FontStyle.Bold) != 0)
            result |= FontStyle.Bold;
        if ((gisStyle & TGIS_FontStyle.Italic) != 0)
            result |= FontStyle.Italic;
        if ((gisStyle & TGIS_FontStyle.Underline) != 0)
            result |= FontStyle.Underline;
        if ((gisStyle & TGIS_FontStyle.StrikeOut) != 0)
            result |= FontStyle.Strikeout;
        return result;
    }

    internal void RebuildFont()
    {
        // The snapshot is taken before building, so HasChanged compares against the values this
        // build uses.
        SaveSnapshot();
        FontStyle fontStyle = ToFontStyle(Style);
        float pointSize;

        try
        {
            bool found = false;

            if (__Global.FontCollection != null)
            {
                int count = __Global.FontCollection.Families.Length;
                for (int i = 0; i < count; i++)
                {
                    // The first family with an exactly equal name is used.
                    if (__Global.FontCollection.Families[i].Name == Name)
                    {
                        // The point value is whole before Scale applies. For example, -11 at 96
                        // dpi gives 8, and with Scale 1.5 that is 12 pt.
                        pointSize = -__Global.MulDiv(size, 72, dpi) * Scale;
                        font = new Font(__Global.FontCollection.Families[i], pointSize, fontStyle, GraphicsUnit.Point);
                        found = true;
                        break;
                    }
                }
            }

            if (!found)
            {
                pointSize = -__Global.MulDiv(size, 72, dpi) * Scale;
                font = CreateFont(Name, pointSize, fontStyle);
            }
        }
        catch (Exception)
        {
            FontFamily family = new FontFamily(Name);
            if (!family.IsStyleAvailable(fontStyle))
            {
                if (family.IsStyleAvailable(FontStyle.Regular))
                {
                    fontStyle = FontStyle.Regular;
                    Style = default(TGIS_FontStyle);
                }
                else if (family.IsStyleAvailable(FontStyle.Bold))
                {
                    fontStyle = FontStyle.Bold;
                    Style = TGIS_FontStyle.Bold;
                }
                else if (family.IsStyleAvailable(FontStyle.Italic))
                {
                    fontStyle = FontStyle.Italic;
                    Style = TGIS_FontStyle.Italic;
                }
                else if (family.IsStyleAvailable(FontStyle.Bold | FontStyle.Italic))
                {
                    fontStyle = FontStyle.Bold | FontStyle.Italic;
                    Style = TGIS_FontStyle.Bold | TGIS_FontStyle.Italic;
                }
            }
            else
            {
                throw;
            }

            pointSize = -__Global.MulDiv(size, 72, dpi) * Scale;
            font = new Font(Name, pointSize, fontStyle, GraphicsUnit.Point);
        }
    }

    private static Font CreateFont(string familyName, float pointSize, FontStyle fontStyle)
    {
        return new Font(familyName, pointSize, fontStyle, GraphicsUnit.Point);
    }
}
