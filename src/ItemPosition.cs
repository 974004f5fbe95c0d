/*
 * Holds an item's number and its horizontal and vertical alignment as an expandable property
 * group. Each setter stores its value and repaints the owner's page when the owner has a canvas.
 * The text constructor reads the same "number,horizontal,vertical" form that ToPlainString writes.
 * ShouldSerialize methods returning false keep these values out of component-model serialization.
 */
using PCSWMM.Enums;
using PCSWMM.Print;
using System;
using System.ComponentModel;
using System.Windows.Forms;

[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
public class ItemPosition
{
    /// <summary>
    /// Each setter reads owner.Canvas without checking owner, so a position whose properties are
    /// set needs an owner.
    /// </summary>
    private TPrintObject owner;
    private int number;
    private HorizontalAlignment horizontalPos;
    private VAlign verticalPos;

    /// <summary>
    /// The number is edited in the grid through NumberConverter rather than the default integer
    /// converter.
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [TypeConverter(typeof(NumberConverter))]
    [PropertyFilter(true)]
    [PrintPropertyDescription(24, 0)]
    [PrintDisplayName(24, 0)]
    public int Number
    {
        get
        {
            return this.number;
        }
        set
        {
            this.number = value;
            if (this.owner.Canvas == null)
                return;
            this.owner.Canvas.InvalidatePageImage();
        }
    }

    [PropertyFilter(true)]
    [Browsable(false)]
    [PrintPropertyDescription(24, 1)]
    [PrintDisplayName(24, 1)]
    public virtual HorizontalAlignment HorizontalPos
    {
        get
        {
            return this.horizontalPos;
        }
        set
        {
            this.horizontalPos = value;
            if (this.owner.Canvas == null)
                return;
            this.owner.Canvas.InvalidatePageImage();
        }
    }

    [PrintPropertyDescription(24, 2)]
    [PrintDisplayName(24, 2)]
    [Browsable(false)]
    [PropertyFilter(true)]
    public virtual VAlign VerticalPos
    {
        get
        {
            return this.verticalPos;
        }
        set
        {
            this.verticalPos = value;
            if (this.owner.Canvas == null)
                return;
            this.owner.Canvas.InvalidatePageImage();
        }
    }

    public bool ShouldSerializeNumber()
    {
        return false;
    }

    public bool ShouldSerializeHorizontalPos()
    {
        return false;
    }

    public bool ShouldSerializeVerticalPos()
    {
        return false;
    }

    /// <summary>
    /// The defaults are number 0, left and top, and the text constructor keeps them when its parse
    /// fails.
    /// </summary>
    public ItemPosition(TPrintObject owner)
    {
        this.owner = owner;
        this.number = 0;
        this.horizontalPos = HorizontalAlignment.Left;
        this.verticalPos = VAlign.Top;
    }

    public ItemPosition(string text, TPrintObject owner)
    {
        this.owner = owner;
        this.number = 0;
        this.horizontalPos = HorizontalAlignment.Left;
        this.verticalPos = VAlign.Top;
        try
        {
            // For example, "2,Center,Top" gives number 2, centered and top. Enum.Parse is
            // case-sensitive here, so "center" throws. In that case the parsed number stays and
            // both alignments keep their defaults. A count other than three parts keeps every
            // default.
            char[] chArray = new char[1]{ ',' };
            string[] strArray = text.Split(chArray);
            if (strArray.Length != 3)
                return;
            this.number = Convert.ToInt32(strArray[0]);
            this.horizontalPos = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), strArray[1]);
            this.verticalPos = (VAlign)Enum.Parse(typeof(VAlign), strArray[2]);
        }
        catch
        {
        }
    }

    /// <summary>
    /// The collapsed grid row shows only the number; the alignments appear when the group is
    /// expanded.
    /// </summary>
    public override string ToString()
    {
        return this.number.ToString();
    }

    public string ToPlainString()
    {
        return this.Number.ToString() + "," + this.HorizontalPos.ToString() + "," + this.VerticalPos.ToString();
    }
}
