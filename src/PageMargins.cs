/*
 * Holds four page margins as floats in inches or millimetres, depending on which constructor or
 * conversion produced them, and converts them to and from printing Margins and a comma-separated
 * text form. The All property reads as one shared value only while the four sides agree, and
 * writes all four sides at once. ConvertUnits rescales the stored numbers in place without
 * recording which unit they are in, so a caller must track the current unit and call it once per
 * switch.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Drawing.Printing;

[TypeConverter(typeof(MarginsConverter))]
public class PageMargins
{
    private float top;
    private float left;
    private float right;
    private float bottom;
    private PrintPage page;
    /// <summary>
    /// Reads -1 whenever any side differs: left 1, top 1 and right 0.5 gives -1. Only four equal
    /// sides return their common value.
    /// </summary>
    [PrintPropertyDescription(EditorType.FloatingPointSlider, 0), Browsable(false), RefreshProperties(RefreshProperties.All), PropertyFilter(true), PrintDisplayName(EditorType.FloatingPointSlider, 0)]
    public float All
    {
        get
        {
            float all = this.left;
            if (all != this.top)
            {
                return -1f;
            }
            if (all != this.right)
            {
                return -1f;
            }
            if (all != this.bottom)
            {
                return -1f;
            }
            return this.left;
        }
        set
        {
            this.left = this.top = this.right = this.bottom = value;
        }
    }
    [PrintPropertyDescription(EditorType.FloatingPointSlider, 1), RefreshProperties(RefreshProperties.All), Browsable(false), PropertyFilter(true), PrintDisplayName(EditorType.FloatingPointSlider, 1)]
    public float Left
    {
        get
        {
            return this.left;
        }
        set
        {
            this.left = value;
        }
    }
    [RefreshProperties(RefreshProperties.All), PrintPropertyDescription(EditorType.FloatingPointSlider, 2), Browsable(false), PropertyFilter(true), PrintDisplayName(EditorType.FloatingPointSlider, 2)]
    public float Top
    {
        get
        {
            return this.top;
        }
        set
        {
            this.top = value;
        }
    }
    [PrintPropertyDescription(EditorType.FloatingPointSlider, 3), PropertyFilter(true), PrintDisplayName(EditorType.FloatingPointSlider, 3), Browsable(false), RefreshProperties(RefreshProperties.All)]
    public float Right
    {
        get
        {
            return this.right;
        }
        set
        {
            this.right = value;
        }
    }
    [RefreshProperties(RefreshProperties.All), PrintPropertyDescription(EditorType.FloatingPointSlider, 4), Browsable(false), PrintDisplayName(EditorType.FloatingPointSlider, 4), PropertyFilter(true)]
    public float Bottom
    {
        get
        {
            return this.bottom;
        }
        set
        {
            this.bottom = value;
        }
    }
    /// <summary>
    /// Returning false from these ShouldSerialize methods keeps designer serialization from writing
    /// the properties, and a property grid shows them as unmodified.
    /// </summary>
    public bool ShouldSerializeAll()
    {
        return false;
    }
    public bool ShouldSerializeLeft()
    {
        return false;
    }
    public bool ShouldSerializeTop()
    {
        return false;
    }
    public bool ShouldSerializeRight()
    {
        return false;
    }
    public bool ShouldSerializeBottom()
    {
        return false;
    }
    public PageMargins(float all)
    {
        this.top = this.left = this.right = this.bottom = all;
    }
    public PageMargins(float left, float top, float right, float bottom)
    {
        this.Left = left;
        this.Top = top;
        this.Right = right;
        this.Bottom = bottom;
    }
    /// <summary>
    /// Printing Margins are in hundredths of an inch, so 100 becomes 1 inch, or 25.4 mm when the
    /// page uses SI units. A null page takes the inch path.
    /// </summary>
    public PageMargins(Margins margins, PrintPage page)
    {
        this.page = page;
        if (((page != null) && (page.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)))
        {
            this.Top = (margins.Top * 25.4f) / 100f;
            this.Left = (margins.Left * 25.4f) / 100f;
            this.Right = (margins.Right * 25.4f) / 100f;
            this.Bottom = (margins.Bottom * 25.4f) / 100f;
        }
        else
        {
            this.Top = ((float)margins.Top) / 100f;
            this.Left = ((float)margins.Left) / 100f;
            this.Right = ((float)margins.Right) / 100f;
            this.Bottom = ((float)margins.Bottom) / 100f;
        }
    }
    /// <summary>
    /// Expects left, top, right and bottom in invariant-culture form, as ToString writes them. With
    /// other than four parts the margins stay zero. Null text or a bad number is swallowed, and any
    /// sides already parsed stay set: "1,2,x,4" keeps left 1 and top 2.
    /// </summary>
    public PageMargins(string text)
    {
        char[] separator = new char[] { ',' };
        try
        {
            string[] strArray = text.Split(separator);
            if (strArray.Length == 4)
            {
                this.Left = Convert.ToSingle(strArray[0], CultureInfo.InvariantCulture);
                this.Top = Convert.ToSingle(strArray[1], CultureInfo.InvariantCulture);
                this.Right = Convert.ToSingle(strArray[2], CultureInfo.InvariantCulture);
                this.Bottom = Convert.ToSingle(strArray[3], CultureInfo.InvariantCulture);
            }
        }
        catch
        {
        }
    }
    /// <summary>
    /// Any unit other than SI is treated as inches. SI multiplies by 25.4 (1 inch becomes 25.4 mm),
    /// and anything else divides by it. Calling twice with the same unit applies the factor twice.
    /// </summary>
    public void ConvertUnits(FieldCatalog.TUnitSystem unitSystem)
    {
        if (unitSystem == FieldCatalog.TUnitSystem.SI)
        {
            this.top *= 25.4f;
            this.left *= 25.4f;
            this.right *= 25.4f;
            this.bottom *= 25.4f;
        }
        else
        {
            this.top /= 25.4f;
            this.left /= 25.4f;
            this.right /= 25.4f;
            this.bottom /= 25.4f;
        }
    }
    public override string ToString()
    {
        return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", new object[] { this.Left, this.Top, this.Right, this.Bottom });
    }
}
