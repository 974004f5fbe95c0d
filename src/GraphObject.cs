/*
 * Shows a named graph as a picture on a print page. The main form's Graph component renders the
 * graph. The result is copied into a 32-bit premultiplied bitmap, cached in graphImage and
 * stretched into the object's bounds when drawing. Changing the graph name or font renders it
 * again. So does resizing, unless the left mouse button is held; a drag only sets redrawPending.
 * With no image, drawing shows a localized message, but only for an object larger than a size
 * limit. The name and font are saved under a Graph element.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using PCSWMM.Enums;
using PCSWMM.Print;

public class GraphObject : TPrintObject
  {
    private const string GraphNameElement = "Graphname";
    private string graphName;
    private Image graphImage;
    /// <summary>
    /// Set when a resize happens during a left-button drag, and cleared by RenderGraph.
    /// IsRedrawPending lets callers see that a refresh is still owed.
    /// </summary>
    private bool redrawPending;

    public GraphObject(PrintPage page, string graphName)
      : base(page)
    {
      // The constructor only stores the name. The image is built later, when GraphName or
      // FontStyle is set or the graph is refreshed.
      this.graphName = graphName;
    }

    public bool IsRedrawPending()
    {
      return this.redrawPending;
    }

    internal Image GetGraphImage()
    {
      return this.graphImage;
    }

    [PrintCategory(4)]
    [PropertyFilter(true)]
    public override TFrameStyle FrameStyle
    {
      get
      {
        return base.FrameStyle;
      }
      set
      {
        base.FrameStyle = value;
      }
    }

    [PrintCategory(4)]
    [TypeConverter(typeof (GraphNameConverter))]
    [PrintPropertyDescription(4, 0)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Browsable(false)]
    [PrintDisplayName(4, 0)]
    [PropertyFilter(true)]
    public string GraphName
    {
      get
      {
        return this.graphName;
      }
      set
      {
        string str = value;
        // A null or empty name clears the name but keeps the current image.
        if (string.IsNullOrEmpty(str))
        {
          this.graphName = str;
        }
        else
        {
          this.graphName = str;
          this.UpdateGraphImage();
        }
      }
    }

    [PropertyFilter(true)]
    [PrintCategory(4)]
    public override PrintFontSetting FontStyle
    {
      get
      {
        return base.FontStyle;
      }
      set
      {
        base.FontStyle = value;
        // Every font change re-renders, because the renderer is handed this object.
        this.UpdateGraphImage();
      }
    }

    [PropertyFilter(false)]
    public override Color BGColor
    {
      get
      {
        return base.BGColor;
      }
      set
      {
        base.BGColor = value;
      }
    }

    [PrintCategory(4)]
    [PropertyFilter(true)]
    public override ItemPosition SequenceLink
    {
      get
      {
        return base.SequenceLink;
      }
      set
      {
        base.SequenceLink = value;
      }
    }

    public bool ShouldSerializeGraphName()
    {
      return false;
    }

    protected override void InitializeDefaults()
    {
      base.InitializeDefaults();
      this.Name = Localizer2.GetLocalizedName("473");
      this.LateBorder = true;
    }

    private void UpdateGraphImage()
    {
      try
      {
        Image imageFromGraph = this.CreateGraphImage(this.graphName, true);
        // When rendering gives no image, for example for an empty name, the old image is kept.
        if (imageFromGraph == null)
          return;
        if (this.graphImage != null)
        {
          this.graphImage.Dispose();
          this.graphImage = (Image) null;
          // The old bitmap is disposed and a collection is forced before the new one is stored, so
          // its memory is released at once.
          GC.Collect();
        }
        this.graphImage = imageFromGraph;
        if (this.Canvas == null || this.IsLoadingTemplate)
          return;
        this.Canvas.Redraw();
      }
      catch (Exception ex)
      {
        // While a template loads into a canvas that has a load log, the error goes to that log;
        // otherwise it is shown in a message box.
        if (this.IsLoadingTemplate && this.Canvas != null && this.Canvas.GetLoadLog() != null)
          this.LogMessage(ex.Message);
        else
          FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
      }
    }

    public override string GetObjectName()
    {
      return string.Format("{0}: {1}", (object) TPrintObject.Categories[4], (object) this.Name);
    }

    protected override void OnRealSizeChanged(EventArgs e)
    {
      base.OnRealSizeChanged(e);
      // During a left-button drag, rendering is put off by only flagging it. Once the button is
      // up, a resize renders at the current size.
      if (Control.MouseButtons == MouseButtons.Left)
      {
        this.redrawPending = true;
      }
      else
      {
        this.RefreshGraph();
      }
    }

    public override TPrintObject CloneFor(PrintPage page, bool copyProperties)
    {
      // The clone starts with no name. With copyProperties, the name is written to the field
      // directly, so nothing is re-rendered, and the cached bitmap is cloned instead. Without
      // copyProperties the clone shows no graph.
      GraphObject graphObject = new GraphObject(page, (string) null);
      if (copyProperties)
      {
        graphObject.CopyFrom(this);
        graphObject.graphName = this.GraphName;
        if (this.graphImage != null)
          graphObject.graphImage = (Image) this.graphImage.Clone();
      }
      return (TPrintObject) graphObject;
    }

    protected override void Dispose(bool disposing)
    {
      if (this.graphImage != null)
        this.graphImage.Dispose();
      this.graphImage = (Image) null;
      base.Dispose(disposing);
    }

    internal void RefreshGraph()
    {
      // A call from another thread is sent to the control's thread with Invoke, which waits until
      // rendering ends.
      if (this.InvokeRequired)
      {
        GraphObject.GraphRenderCallback renderCallback = new GraphObject.GraphRenderCallback(this.RenderGraph);
        this.Invoke((System.Delegate) renderCallback);
      }
      else
      {
        // On the control's thread, rendering runs only if the main form reports its own thread;
        // otherwise the call does nothing.
        if (!AppContext.MainForm.IsPcswmmThread())
          return;
        this.RenderGraph();
      }
    }

    private void RenderGraph()
    {
      // Nothing happens while a template loads, and redrawPending keeps its value.
      if (this.IsLoadingTemplate)
        return;
      this.redrawPending = false;
      if (this.graphImage != null)
      {
        this.graphImage.Dispose();
        this.graphImage = (Image) null;
        GC.Collect();
      }
      // Unlike UpdateGraphImage, the old image is dropped before rendering. An empty result
      // therefore leaves graphImage null, and drawing falls back to the size message. No canvas
      // redraw is asked for here.
      this.graphImage = this.CreateGraphImage(this.GraphName, true);
    }

    private Image CreateGraphImage(string name, bool reportErrors)
    {
      if (string.IsNullOrEmpty(name))
        return (Image) null;
      Image image = (Image) null;
      string error;
      // The renderer can return an error text along with an image or in place of one.
      Image imageFromGraph = AppContext.MainForm.Graph.RenderGraphImage(name, this, out error);
      if (imageFromGraph != null)
      {
        // Copies the rendered image, at its own resolution, into a new premultiplied ARGB bitmap
        // so the renderer's image can be disposed right away.
        Bitmap bitmap = new Bitmap(imageFromGraph.Width, imageFromGraph.Height, PixelFormat.Format32bppPArgb);
        bitmap.SetResolution(imageFromGraph.HorizontalResolution, imageFromGraph.VerticalResolution);
        Graphics.FromImage((Image) bitmap).DrawImageUnscaled(imageFromGraph, 0, 0);
        imageFromGraph.Dispose();
        image = (Image) bitmap;
      }
      // Every caller passes true. The error goes to the load log during template loading when a
      // log exists, and to a message box otherwise.
      if (reportErrors && !string.IsNullOrEmpty(error))
      {
        if (this.IsLoadingTemplate && this.Canvas != null && this.Canvas.GetLoadLog() != null)
          this.LogMessage(error);
        else
          FormMessage.ShowTextWithIcon(error, MessageBoxIcon.Hand);
      }
      return image;
    }

    public override void RenderObject(Graphics graphics, DpiScale scale)
    {
      base.RenderObject(graphics, scale);
      if (this.graphImage != null)
      {
        RectangleF rectangle = this.GetBoundsFor(scale);
        // The destination passes through GetIntegerBounds before the full bitmap is scaled into
        // it.
        RectangleF destRect = this.GetIntegerBounds(rectangle);
        RectangleF srcRect = new RectangleF(0.0f, 0.0f, (float) this.graphImage.Width, (float) this.graphImage.Height);
        graphics.DrawImage(this.graphImage, destRect, srcRect, GraphicsUnit.Pixel);
      }
      else
      {
        string error = Localizer2.GetLocalizedString("5760");
        bool flag = false;
        // With no image, the message appears only when width or height is over the limit: 305 for
        // SI pages, otherwise 12 with the text 12" filled in. For example, a non-SI object of 10
        // by 14 shows the message, but one of 10 by 10 shows nothing.
        if (this.TopPage != null && this.TopPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
        {
          if ((double) this.RealSize.Width > 305.0 || (double) this.RealSize.Height > 305.0)
          {
            flag = true;
            error = string.Format(error, (object) Localizer2.GetLocalizedString("5761"));
          }
        }
        else if ((double) this.RealSize.Width > 12.0 || (double) this.RealSize.Height > 12.0)
        {
          flag = true;
          error = string.Format(error, (object) "12\"");
        }
        if (flag)
          this.DrawErrorText(graphics, scale, error);
      }
      // The border outline and sequence link are drawn whether or not an image exists.
      RectangleF rectangle1 = this.GetDrawBounds(scale);
      this.DrawBorderOutline(graphics, rectangle1, scale.DpiX());
      this.DrawSequenceLink(graphics, scale);
    }

    public override void DrawBody(Graphics graphics, DpiScale scale)
    {
      // Draws the same content as RenderObject, but starts from base.DrawBody.
      base.DrawBody(graphics, scale);
      if (this.graphImage != null)
      {
        RectangleF rectangle = this.GetBoundsFor(scale);
        RectangleF destRect = this.GetIntegerBounds(rectangle);
        RectangleF srcRect = new RectangleF(0.0f, 0.0f, (float) this.graphImage.Width, (float) this.graphImage.Height);
        graphics.DrawImage(this.graphImage, destRect, srcRect, GraphicsUnit.Pixel);
      }
      else
      {
        string error = Localizer2.GetLocalizedString("5760");
        bool flag = false;
        if (this.TopPage != null && this.TopPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
        {
          if ((double) this.RealSize.Width > 305.0 || (double) this.RealSize.Height > 305.0)
          {
            flag = true;
            error = string.Format(error, (object) Localizer2.GetLocalizedString("5761"));
          }
        }
        else if ((double) this.RealSize.Width > 12.0 || (double) this.RealSize.Height > 12.0)
        {
          flag = true;
          error = string.Format(error, (object) "12\"");
        }
        if (flag)
          this.DrawErrorText(graphics, scale, error);
      }
      RectangleF rectangle1 = this.GetDrawBounds(scale);
      this.DrawBorderOutline(graphics, rectangle1, scale.DpiX());
      this.DrawSequenceLink(graphics, scale);
    }

    public override void WriteXml(XmlWriter writer)
    {
      writer.WriteStartElement("Graph");
      base.WriteXml(writer);
      // The font is saved with its size setting so ReadXml can restore both.
      TPrintObject.WriteFontXml(writer, this.Font, this.FontStyle.GetFontSize());
      writer.WriteStartElement("Graphname");
      writer.WriteString(this.GraphName);
      writer.WriteEndElement();
      writer.WriteEndElement();
    }

    public override void ReadXml(XmlReader reader, StringBuilder errors)
    {
      if (reader.NodeType != XmlNodeType.Element || !(reader.Name == "Graph"))
        return;
      reader.Read();
      base.ReadXml(reader, errors);
      while (reader.NodeType == XmlNodeType.Element)
      {
        TFontSize fontSize;
        string elementName = reader.Name;
        // A size other than Custom is applied to FontStyle after Font is set; for Custom, the Font
        // alone carries the size.
        if (elementName == ele_font)
        {
          this.Font = TPrintObject.ReadFontXml(reader, errors, this.Name, out fontSize);
          if (fontSize != TFontSize.Custom)
            this.FontStyle.SetFontSize(fontSize);
        }
        else if (elementName == "Graphname")
        {
          // Going through the setter renders the graph while the template loads.
          this.GraphName = reader.ReadElementContentAsString();
        }
        else
        {
          errors.AppendFormat(TPrintObject.err_badAttr, (object) "Graph", (object) this.Name, (object) reader.Name);
          reader.ReadElementContentAsString();
        }
      }
    }

    /// <summary>
    /// Picks a base height from the size setting and multiplies it by 1.2. For Custom, the font's
    /// points are scaled by 1.6/7; for example, 14 points gives 3.2, then 3.84.
    /// </summary>
    internal float GetFontHeight()
    {
      float num;
      if (this.FontStyle.GetFontSize() == TFontSize.Large)
        num = PrintPage.GetUnitScaleTwo() * 1.6f;
      else if (this.FontStyle.GetFontSize() == TFontSize.Medium)
        num = PrintPage.GetInchPerMmFactor() * 1.621f;
      else if (this.FontStyle.GetFontSize() == TFontSize.Small)
        num = PrintPage.GetUnitScaleOne() * 1.638f;
      else
        num = this.FontStyle.TextFont.SizeInPoints * 1.6f / 7f;
      return num * 1.2f;
    }

    internal string GetFontFamilyName()
    {
      // Only the Custom size uses the font's own family; the preset sizes always report Microsoft
      // Sans Serif.
      if (this.FontStyle.GetFontSize() == TFontSize.Custom)
        return this.Font.FontFamily.Name;
      return "Microsoft Sans Serif";
    }

    /// <summary>
    /// Takes the bounds at 300 DPI and truncates them to whole pixels. Narrower results are widened
    /// to 600 with height scaled to keep the aspect ratio, so 300 by 200 becomes 600 by 400.
    /// </summary>
    internal Size GetPreferredSize()
    {
      DpiScale scale = new DpiScale(300f, 300f);
      RectangleF rectangleF = this.GetBoundsFor(scale);
      Size size = new Size((int) rectangleF.Width, (int) rectangleF.Height);
      if (size.Width < 600)
      {
        size.Width = 600;
        size.Height = (int) ((double) size.Width * (double) rectangleF.Height / (double) rectangleF.Width);
      }
      return size;
    }

    /// <summary>
    /// Parameterless delegate used to pass RenderGraph to Invoke.
    /// </summary>
    private delegate void GraphRenderCallback();
  }
