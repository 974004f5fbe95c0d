/*
 * A mutable float width/height pair that the property grid edits through FloatSizeConverter. The
 * text constructor and ToPlainString share a "width,height" form in the invariant culture. Parsing
 * falls back to a 1 by 1 size rather than zero.
 */
using System.ComponentModel;
using System;
using System.Globalization;

[TypeConverter(typeof (FloatSizeConverter))]
public struct FloatSize
{
    private float width;
    private float height;

    public FloatSize(float width, float height)
    {
        this.width = width;
        this.height = height;
    }

    public FloatSize(string text)
    {
        char[] chArray = new char[1]{ ',' };
        // The defaults are 1 by 1, kept on a wrong part count. A bad height keeps a width that
        // already parsed; for example "3,abc" gives 3 by 1.
        this.width = 1f;
        this.height = 1f;
        try
        {
            string[] strArray = text.Split(chArray);
            // Both parts are read in the invariant culture that ToPlainString writes.
            if (strArray.Length != 2)
                return;
            this.width = Convert.ToSingle(strArray[0], CultureInfo.InvariantCulture);
            this.height = Convert.ToSingle(strArray[1], CultureInfo.InvariantCulture);
        }
        catch
        {
        }
    }

    public override string ToString()
    {
        // This display form uses the current culture and labelled values, so ToPlainString is the
        // one to store.
        return $"Width = {this.width}, Height = {this.height}";
    }

    public string ToPlainString()
    {
        // For example, a 2.5 by 4 size is written as "2.5,4", which the text constructor parses
        // back.
        return string.Format(CultureInfo.InvariantCulture, "{0},{1}", this.width, this.height);
    }

    [PropertyFilter(true)]
    [Browsable(false)]
    [PrintPropertyDescription(23, 5)]
    [RefreshProperties(RefreshProperties.All)]
    [PrintDisplayName(23, 5)]
    public float Width
    {
        get
        {
            return this.width;
        }
        set
        {
            this.width = value;
        }
    }

    [RefreshProperties(RefreshProperties.All)]
    [PrintDisplayName(23, 6)]
    [Browsable(false)]
    [PrintPropertyDescription(23, 6)]
    [PropertyFilter(true)]
    public float Height
    {
        get
        {
            return this.height;
        }
        set
        {
            this.height = value;
        }
    }
}
