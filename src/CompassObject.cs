/*
 * Places a compass picture on a print page and turns it to show north. The chosen icon and the
 * angle both go through TImage.ApplyRotation, which rebuilds the cached rotatedImage. OnPaint,
 * RenderObject and DrawBody then stretch that image into the object's bounds. Setting either value
 * redraws the canvas unless a template is loading. The icon key and angle are saved as Iconname
 * and Degree children of a Compass element. ReadXml sets them back through the same setters, so
 * loading rebuilds the rotated picture.
 */
using PCSWMM.Properties;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using PCSWMM.Print;
using PCSWMM;

public class CompassObject : TPrintObject
  {
    private const string IconNameElement = "Iconname";
    private const string DegreeElement = "Degree";
    private float north;
    /// <summary>
    /// The selected icon's picture turned by north. Each setter and InitializeDefaults rebuild it,
    /// and Dispose releases it.
    /// </summary>
    private Image rotatedImage;
    private IconEntry selectedIcon;

    [Browsable(false)]
    [PrintCategory(5)]
    [PrintDisplayName(5, 0)]
    [PrintPropertyDescription(5, 0)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Editor(typeof (IconEditor), typeof (UITypeEditor))]
    [PropertyFilter(true)]
    public IconEntry SelectedIcon
    {
      get
      {
        return this.selectedIcon;
      }
      set
      {
        // A null entry, or one without a picture, is ignored; the current icon and rotated image
        // stay as they are.
        if (value == null || value.Picture == null)
          return;
        this.selectedIcon = value;
        TImage.ApplyRotation(ref this.rotatedImage, value.Picture, this.north, false);
        // The image is still rotated while a template loads, but the canvas is only repainted
        // outside loading.
        if (this.Canvas == null || this.IsLoadingTemplate)
          return;
        this.Canvas.Redraw();
      }
    }

    /// <summary>
    /// Returning false keeps this property out of designer serialization; WriteXml stores the icon
    /// key itself.
    /// </summary>
    public bool ShouldSerializeSelectedIcon()
    {
      return false;
    }

    [EditorBrowsable(EditorBrowsableState.Always)]
    [PrintPropertyDescription(5, 1)]
    [Browsable(false)]
    [PrintCategory(5)]
    [PrintDisplayName(5, 1)]
    [PropertyFilter(true)]
    public float North
    {
      get
      {
        return this.north;
      }
      set
      {
        this.north = value;
        // Wraps the angle by whole turns into the range 0 to 360. For example, -30 becomes 330,
        // and 725 becomes 365 and then 5. Both 0 and 360 are kept as given.
        while ((double) this.north < 0.0)
          this.north += 360f;
        while ((double) this.north > 360.0)
          this.north -= 360f;
        // Before any icon exists only the angle is stored; the SelectedIcon setter applies it
        // later, since it rotates by the current north.
        if (this.selectedIcon == null)
          return;
        Image image = this.selectedIcon.Picture;
        TImage.ApplyRotation(ref this.rotatedImage, image, this.north, false);
        if (this.Canvas == null || this.IsLoadingTemplate)
          return;
        this.Canvas.Redraw();
      }
    }

    public bool ShouldSerializeNorth()
    {
      return false;
    }

    public override bool KeepProportion
    {
      get
      {
        return true;
      }
    }

    public CompassObject(PrintPage page)
      : base(page)
    {
    }

    protected override void InitializeDefaults()
    {
      base.InitializeDefaults();
      this.Name = Localizer2.GetLocalizedName("5644");
      this.IsOnlyOne = true;
      this.north = 0.0f;
      this.BGColor = Color.Transparent;
      // The default icon is the compass3 resource. Its key is set here because IconEntry only
      // takes a key from the picture's Tag, and WriteXml needs a key to save.
      this.selectedIcon = new IconEntry((Image) Resources.compass3);
      this.selectedIcon.IconKey = "compass3";
      TImage.ApplyRotation(ref this.rotatedImage, this.selectedIcon.Picture, this.north, false);
    }

    public override string GetObjectName()
    {
      return string.Format("{0}: {1}", (object) TPrintObject.Categories[5], (object) this.Name);
    }

    protected override void OnPaint(PaintEventArgs pevent)
    {
      base.OnPaint(pevent);
      Graphics graphics = pevent.Graphics;
      // Maps the whole rotated bitmap onto the whole client area, scaling it to fit.
      RectangleF rectangleF1 = new RectangleF(0.0f, 0.0f, (float) this.ClientSize.Width, (float) this.ClientSize.Height);
      RectangleF rectangleF2 = new RectangleF(0.0f, 0.0f, (float) this.rotatedImage.Width, (float) this.rotatedImage.Height);
      graphics.SmoothingMode = SmoothingMode.HighQuality;
      graphics.DrawImage(this.rotatedImage, rectangleF1, rectangleF2, GraphicsUnit.Pixel);
    }

    public override TPrintObject CloneFor(PrintPage page, bool copyProperties)
    {
      CompassObject compassObject = new CompassObject(page);
      // The clone gets the same IconEntry reference, but its setter builds the clone's own rotated
      // image.
      if (this.SelectedIcon != null)
        compassObject.SelectedIcon = this.SelectedIcon;
      if (copyProperties)
      {
        compassObject.CopyFrom(this);
        // North is set after CopyFrom, so the clone's image ends up turned to the source's angle.
        compassObject.North = this.North;
      }
      return (TPrintObject) compassObject;
    }

    protected override void Dispose(bool disposing)
    {
      if (this.rotatedImage != null)
        this.rotatedImage.Dispose();
      this.rotatedImage = (Image) null;
      base.Dispose(disposing);
    }

    public override void RenderObject(Graphics graphics, DpiScale scale)
    {
      base.RenderObject(graphics, scale);
      RectangleF rectangleF2 = this.GetBoundsFor(scale);
      // Without a rotated image, only the base drawing is done.
      if (this.rotatedImage == null)
        return;
      RectangleF rectangleF1 = new RectangleF(0.0f, 0.0f, (float) this.rotatedImage.Width, (float) this.rotatedImage.Height);
      graphics.DrawImage(this.rotatedImage, rectangleF2, rectangleF1, GraphicsUnit.Pixel);
    }

    public override void DrawBody(Graphics graphics, DpiScale scale)
    {
      base.DrawBody(graphics, scale);
      RectangleF rectangleF2 = this.GetBoundsFor(scale);
      if (this.rotatedImage == null)
        return;
      RectangleF rectangleF1 = new RectangleF(0.0f, 0.0f, (float) this.rotatedImage.Width, (float) this.rotatedImage.Height);
      graphics.DrawImage(this.rotatedImage, rectangleF2, rectangleF1, GraphicsUnit.Pixel);
    }

    public override void WriteXml(XmlWriter writer)
    {
      // The sequence link number is cleared to 0 on the live object before it is saved.
      if (this.SequenceLink != null)
        this.SequenceLink.Number = 0;
      writer.WriteStartElement("Compass");
      base.WriteXml(writer);
      if (this.selectedIcon != null)
      {
        writer.WriteStartElement("Iconname");
        writer.WriteString(this.selectedIcon.IconKey);
        writer.WriteEndElement();
      }
      writer.WriteStartElement("Degree");
      // XmlConvert writes the angle in invariant form, so ReadElementContentAsFloat can parse it
      // back.
      writer.WriteString(XmlConvert.ToString(this.north));
      writer.WriteEndElement();
      writer.WriteEndElement();
    }

    public override void ReadXml(XmlReader reader, StringBuilder errors)
    {
      // The reader is left untouched unless it sits on a Compass start element.
      if (reader.NodeType != XmlNodeType.Element || !(reader.Name == "Compass"))
        return;
      // Steps inside the Compass element, so the base class reads the shared child elements first.
      reader.Read();
      base.ReadXml(reader, errors);
      // The loop stops at the first node that is not an element. Every branch consumes its
      // element, so the reader always moves forward.
      while (reader.NodeType == XmlNodeType.Element)
      {
        switch (reader.Name)
        {
          case "Degree":
            this.North = reader.ReadElementContentAsFloat();
            break;
          case "Iconname":
            // The icon is rebuilt from the stored key. If the result is null or has no picture,
            // the setter keeps the current icon.
            this.SelectedIcon = FormCompassSelector.CreateFromResource(reader.ReadElementContentAsString());
            break;
          default:
            // Unknown children are reported in errors and skipped, and loading goes on.
            errors.AppendFormat(TPrintObject.err_badAttr, (object) "Compass", (object) this.Name, (object) reader.Name);
            reader.ReadElementContentAsString();
            break;
        }
      }
    }
  }
