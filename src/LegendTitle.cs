/*
 * Holds a legend's title text, font, color and alignment. Each setter asks the owning legend to
 * refresh and repaints its page when there is a canvas; the text setter also refreshes the
 * template form's property grid. WriteXml writes a Title element with Font, Text, Color and Align
 * children, and ReadXml reads that element back. Missing children leave their current values in
 * place.
 */
using PCSWMM.Enums;
using PCSWMM.Print;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;

[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
public class LegendTitle
{
    /// <summary>
    /// This is public so that callers can recognize a Title element before handing the reader to
    /// ReadXml.
    /// </summary>
    public const string TitleElementName = "Title";
    private const string TextElementName = "Text";
    private const string ColorElementName = "Color";
    private const string AlignElementName = "Align";
    private BaseLegend legend;
    private string text;
    private Font font;
    private Color color;
    private HorizontalAlignment align;

    [PrintPropertyDescription(25, 0)]
    [PropertyFilter(true)]
    [PrintDisplayName(25, 0)]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public string Text
    {
        get
        {
            return this.text;
        }
        set
        {
            this.text = value;
            // Text is stored trimmed, and null stays null.
            if (this.text != null)
                this.text = this.text.Trim();
            if (this.legend == null)
                return;
            this.legend.RequestRefresh();
            if (this.legend.Canvas != null)
                this.legend.Canvas.InvalidatePageImage();
            if (this.legend.ParentForm == null)
                return;
            // The grid is refreshed because ToString returns the text, which is what the collapsed
            // Title row displays.
            if (this.legend.ParentForm is FormTemplate)
            {
                ((FormTemplate) this.legend.ParentForm).propGrid.Refresh();
            }
        }
    }

    [PrintDisplayName(25, 1)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [PropertyFilter(true)]
    [PrintPropertyDescription(25, 1)]
    [Browsable(false)]
    public System.Drawing.Font Font
    {
        get
        {
            return this.font;
        }
        set
        {
            this.font = value;
            if (this.legend == null)
                return;
            this.legend.RequestRefresh();
            if (this.legend.Canvas == null)
                return;
            this.legend.Canvas.InvalidatePageImage();
        }
    }

    [PrintDisplayName(25, 2)]
    [PropertyFilter(true)]
    [Browsable(false)]
    [PrintPropertyDescription(25, 2)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public Color Color
    {
        get
        {
            return this.color;
        }
        set
        {
            this.color = value;
            if (this.legend == null)
                return;
            this.legend.RequestRefresh();
            if (this.legend.Canvas == null)
                return;
            this.legend.Canvas.InvalidatePageImage();
        }
    }

    [PrintPropertyDescription(25, 3)]
    [PropertyFilter(true)]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [PrintDisplayName(25, 3)]
    public HorizontalAlignment Align
    {
        get
        {
            return this.align;
        }
        set
        {
            this.align = value;
            if (this.legend == null)
                return;
            this.legend.RequestRefresh();
            if (this.legend.Canvas == null)
                return;
            this.legend.Canvas.InvalidatePageImage();
        }
    }

    public bool ShouldSerializeText()
    {
        return false;
    }

    public bool ShouldSerializeFont()
    {
        return false;
    }

    public bool ShouldSerializeColor()
    {
        return false;
    }
    public bool ShouldSerializeAlign()
    {
        return false;
    }

    /// <summary>
    /// The default font is 12 scaled by the page's inch-per-millimetre factor, in bold. The default
    /// text comes from the localizer.
    /// </summary>
    internal LegendTitle(BaseLegend legend)
    {
        this.legend = legend;
        this.text = Localizer2.GetLocalizedString("5648");
        this.font = new Font("Microsoft Sans Serif", 12f * PrintPage.GetInchPerMmFactor(), System.Drawing.FontStyle.Bold);
        this.color = Color.Black;
        this.align = HorizontalAlignment.Center;
    }

    /// <summary>
    /// This has no null check, and it copies fields without any refresh. The Font instance is
    /// shared with the source, not duplicated.
    /// </summary>
    public void CopyFrom(LegendTitle source)
    {
        this.text = source.text;
        this.font = source.font;
        this.color = source.color;
        this.align = source.align;
    }

    /// <summary>
    /// Color is written as the signed ARGB integer that ReadXml converts back, and Align is written
    /// as its enum name.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
        writer.WriteStartElement(TitleElementName);
        TPrintObject.WriteFontXml(writer, this.Font, TFontSize.Custom);
        writer.WriteStartElement(TextElementName);
        writer.WriteString(this.Text);
        writer.WriteEndElement();
        writer.WriteStartElement(ColorElementName);
        writer.WriteString(this.Color.ToArgb().ToString());
        writer.WriteEndElement();
        writer.WriteStartElement(AlignElementName);
        writer.WriteString(this.Align.ToString());
        writer.WriteEndElement();
        writer.WriteEndElement();
    }

    public void ReadXml(XmlReader reader, StringBuilder errors)
    {
        if (reader.NodeType != XmlNodeType.Element || !(reader.Name == TitleElementName))
            return;
        // This steps into the Title element's first child. Each case reads its child element
        // whole, so the loop goes on at the next sibling, and it ends at the first node that is
        // not an element.
        reader.Read();
        while (reader.NodeType == XmlNodeType.Element)
        {
            switch (reader.Name)
            {
                case "Font":
                    // The font element is read by the shared font reader, and its size category is
                    // discarded.
                    this.font = TPrintObject.ReadFontXml(reader, errors, TitleElementName, out TFontSize _);
                    continue;
                case TextElementName:
                    this.text = reader.ReadElementContentAsString();
                    continue;
                case ColorElementName:
                    // A non-numeric color or an unknown alignment name throws out of ReadXml to
                    // the caller, after the earlier children have already been applied.
                    this.color = Color.FromArgb(Convert.ToInt32(reader.ReadElementContentAsString()));
                    continue;
                case AlignElementName:
                    this.align = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), reader.ReadElementContentAsString());
                    continue;
                default:
                    // An unexpected child is recorded in errors and its content is skipped, so
                    // reading goes on with the next child.
                    errors.AppendFormat(TPrintObject.err_badAttr1, TitleElementName, reader.Name);
                    reader.ReadElementContentAsString();
                    continue;
            }
        }
        // This consumes the Title end tag, leaving the reader after the element.
        reader.Read();
    }

    public override string ToString()
    {
        return this.text;
    }
}
