/*
 * Holds the border style, width and color of a print object as one expandable property group. Each
 * setter stores its value and then repaints the owner's page through the owner's canvas. When the
 * owner is a SequenceMarker, the page is resized to the paper before it is repainted. The text
 * constructor and ToPlainString share a comma-separated "style,width,argb" form.
 */
using PCSWMM.Enums;
using PCSWMM.Print;
using System;
using System.ComponentModel;
using System.Drawing;

[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
public class BorderSettings
{
    /// <summary>
    /// Every setter reads owner.Canvas directly, so a BorderSettings whose properties are set needs
    /// a non-null owner.
    /// </summary>
    private TPrintObject owner;
    private TBorderStyle style;
    private int width;
    private Color color;

    [PropertyFilter(true)]
    [PrintPropertyDescription(22, 0)]
    [PrintDisplayName(22, 0)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Browsable(false)]
    public virtual TBorderStyle Style
    {
        get
        {
            return this.style;
        }
        set
        {
            this.style = value;
            // With no canvas there is nothing to repaint, so only the field changes.
            if (this.owner.Canvas == null)
                return;
            if (this.owner is SequenceMarker)
            {
                SequenceMarker marker = this.owner as SequenceMarker;
                // Taking the border off a sequence marker also makes its description transparent.
                if (value == TBorderStyle.None)
                    marker.DescStyle = TDescStyle.Transparent;
                if (marker.Canvas == null)
                    return;
                // Resizing to the paper comes before invalidation so that the rebuilt page image
                // uses the new layout.
                marker.Canvas.ResizeToPaper();
                marker.Canvas.InvalidatePageImage();
            }
            else
            {
                // Icon items follow the same rule as sequence markers: no border means a
                // transparent description.
                if (value == TBorderStyle.None && this.owner is IconItem)
                    ((IconItem) this.owner).DescStyle = TDescStyle.Transparent;
                this.owner.Canvas.InvalidatePageImage();
            }
        }
    }

    [PrintDisplayName(22, 1)]
    [Browsable(false)]
    [PrintPropertyDescription(22, 1)]
    [PropertyFilter(true)]
    public virtual int Width
    {
        get
        {
            return this.width;
        }
        set
        {
            this.width = value;
            // Bounds are recomputed before the canvas check, so a width change updates the owner's
            // extent even when nothing is drawn.
            this.owner.UpdateBounds();
            if (this.owner.Canvas == null)
                return;
            if (this.owner is SequenceMarker)
            {
                SequenceMarker marker = this.owner as SequenceMarker;
                if (marker.Canvas == null)
                    return;
                marker.Canvas.ResizeToPaper();
                marker.Canvas.InvalidatePageImage();
            }
            else
                this.owner.Canvas.InvalidatePageImage();
        }
    }

    [PrintPropertyDescription(22, 2)]
    [PrintDisplayName(22, 2)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [PropertyFilter(true)]
    [Browsable(false)]
    public virtual Color Color
    {
        get
        {
            return this.color;
        }
        set
        {
            this.color = value;
            if (this.owner.Canvas == null)
                return;
            if (this.owner is SequenceMarker)
            {
                SequenceMarker marker = this.owner as SequenceMarker;
                if (marker.Canvas == null)
                    return;
                marker.Canvas.ResizeToPaper();
                marker.Canvas.InvalidatePageImage();
            }
            else
                this.owner.Canvas.InvalidatePageImage();
        }
    }

    /// <summary>
    /// All three ShouldSerialize methods return false, so the component model treats these values
    /// as never needing to be serialized; ToPlainString carries them instead.
    /// </summary>
    public bool ShouldSerializeStyle()
    {
        return false;
    }

    public bool ShouldSerializeWidth()
    {
        return false;
    }

    public bool ShouldSerializeColor()
    {
        return false;
    }

    public BorderSettings(TPrintObject owner)
    {
        this.owner = owner;
        this.style = TBorderStyle.None;
        // The defaults are no border, width 10 and black, and the text constructor keeps them when
        // its parse fails.
        this.width = 10;
        this.color = Color.Black;
    }

    public BorderSettings(string text, TPrintObject owner)
    {
        this.owner = owner;
        this.style = TBorderStyle.None;
        this.width = 10;
        this.color = Color.Black;
        try
        {
            // For example, "None,10,-16777216" gives style None, width 10 and opaque black. Any
            // part count other than three keeps every default. A part that fails to parse stops
            // the parse: fields already read keep their parsed values and later ones stay at their
            // defaults.
            char[] chArray = new char[1]{ ',' };
            string[] strArray = text.Split(chArray);
            if (strArray.Length != 3)
                return;
            this.style = (TBorderStyle)Enum.Parse(typeof(TBorderStyle), strArray[0]);
            this.width = Convert.ToInt32(strArray[1]);
            this.color = Color.FromArgb(Convert.ToInt32(strArray[2]));
        }
        catch
        {
        }
    }

    /// <summary>
    /// A null source leaves this object unchanged. The fields are copied directly, so no setter
    /// logic runs and nothing is repainted.
    /// </summary>
    public void CopyFrom(BorderSettings source)
    {
        if (source == null)
            return;
        this.color = source.color;
        this.style = source.style;
        this.width = source.width;
    }

    public override string ToString()
    {
        // Display text is just the style name when there is no border, otherwise "style, width";
        // the color is not shown.
        return this.Style == TBorderStyle.None ? this.Style.ToString() : this.Style.ToString() + ", " + this.Width.ToString();
    }

    public string ToPlainString()
    {
        // Writes the three-part form that the text constructor reads back, with the color as its
        // signed ARGB integer.
        return this.Style.ToString() + "," + this.Width.ToString() + "," + this.Color.ToArgb().ToString();
    }
}
