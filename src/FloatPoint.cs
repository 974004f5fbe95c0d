/*
 * A mutable float x/y pair that the property grid edits through FloatPointConverter. The text
 * constructor and ToPlainString share an "x,y" form in the invariant culture, so a saved point
 * reads back the same under any locale. ToString gives the labelled display form.
 */
using System.Drawing;
using System.ComponentModel;
using System;
using System.Globalization;

[TypeConverter(typeof (FloatPointConverter))]
public struct FloatPoint
{
    private float x;
    private float y;

    public FloatPoint(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public FloatPoint(System.Drawing.Point point)
    {
        this.x = (float) point.X;
        this.y = (float) point.Y;
    }

    /// <summary>
    /// This changes the struct in place, so calling it on a copy, such as a value returned by a
    /// property getter, leaves the original untouched.
    /// </summary>
    public void Offset(float dx, float dy)
    {
        this.x += dx;
        this.y += dy;
    }

    public PointF ToPointF()
    {
        return new PointF(this.x, this.y);
    }

    public FloatPoint(string text)
    {
        char[] chArray = new char[1]{ ',' };
        // A wrong part count keeps (0,0). If y fails to parse, x keeps its parsed value; for
        // example "1.5,abc" gives (1.5,0).
        this.x = 0.0f;
        this.y = 0.0f;
        try
        {
            string[] strArray = text.Split(chArray);
            // Both parts are read in the invariant culture that ToPlainString writes.
            if (strArray.Length != 2)
                return;
            this.x = Convert.ToSingle(strArray[0], CultureInfo.InvariantCulture);
            this.y = Convert.ToSingle(strArray[1], CultureInfo.InvariantCulture);
        }
        catch
        {
        }
    }

    public override string ToString()
    {
        // Formatted in the current culture for display only; the text constructor does not read
        // this form.
        return $"X = {this.x}, Y = {this.y}";
    }

    public string ToPlainString()
    {
        return string.Format(CultureInfo.InvariantCulture, "{0},{1}", this.x, this.y);
    }

    [NotifyParentProperty(true)]
    [PropertyFilter(true)]
    [RefreshProperties(RefreshProperties.All)]
    [Browsable(false)]
    public float X
    {
        get
        {
            return this.x;
        }
        set
        {
            this.x = value;
        }
    }

    [Browsable(false)]
    [PropertyFilter(true)]
    [RefreshProperties(RefreshProperties.All)]
    [NotifyParentProperty(true)]
    public float Y
    {
        get
        {
            return this.y;
        }
        set
        {
            this.y = value;
        }
    }
}
