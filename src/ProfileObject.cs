/*
 * Shows a hydraulic profile on a print page. Setting ProfileName runs LoadProfile, which briefly
 * swaps the hydraulic panel's profile list for one fresh ProfileRenderer. It then has the tracer
 * fill that renderer, keeps it as profileSource and restores the panel. RenderPreview prints the
 * profile into a bitmap cached in previewImage, which RenderObject draws. DrawBody instead prints
 * straight to the given graphics. Resizes during a left-button drag only set redrawPending. The
 * name and font are saved under a Profile element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using PCSWMM.Enums;
using PCSWMM.Print;

public class ProfileObject : TPrintObject
  {
    private const string ProfileNameElement = "Profilename";
    private string profileName;
    private Image previewImage;
    /// <summary>
    /// The renderer holding this object's profile data. It is set by LoadProfile, and PrintProfile
    /// reads it through this object.
    /// </summary>
    private ProfileRenderer profileSource;
    private bool redrawPending;

    public ProfileObject(PrintPage page, string profileName)
      : base(page)
    {
      this.profileName = profileName;
    }

    public bool IsRedrawPending()
    {
      return this.redrawPending;
    }

    public ProfileRenderer GetProfileSource()
    {
      return this.profileSource;
    }

    public void SetProfileSource(ProfileRenderer source)
    {
      this.profileSource = source;
    }

    internal Image GetPreviewImage()
    {
      return this.previewImage;
    }

    [PropertyFilter(true)]
    [PrintCategory(3)]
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

    [TypeConverter(typeof (ProfileNameConverter))]
    [PrintPropertyDescription(3, 0)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Browsable(false)]
    [PropertyFilter(true)]
    [PrintCategory(3)]
    [PrintDisplayName(3, 0)]
    public string ProfileName
    {
      get
      {
        return this.profileName;
      }
      set
      {
        string str = value;
        // A null or empty name clears only the name; the profile source and preview stay.
        if (string.IsNullOrEmpty(str))
        {
          this.profileName = str;
        }
        else
        {
          // If loading fails, the old name stays and nothing is refreshed or redrawn.
          if (!this.LoadProfile(str))
            return;
          this.profileName = value;
          this.RefreshPreview();
          if (this.Canvas == null || this.IsLoadingTemplate)
            return;
          this.Canvas.Redraw();
        }
      }
    }

    [PrintCategory(3)]
    [PropertyFilter(true)]
    public override PrintFontSetting FontStyle
    {
      get
      {
        return base.FontStyle;
      }
      set
      {
        base.FontStyle = value;
        // The preview is rebuilt because the profile is printed using this object, whose font has
        // changed.
        this.RefreshPreview();
        if (this.Canvas == null || this.IsLoadingTemplate)
          return;
        this.Canvas.Redraw();
      }
    }

    [PrintCategory(3)]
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

    public bool ShouldSerializeProfileName()
    {
      return false;
    }

    protected override void InitializeDefaults()
    {
      base.InitializeDefaults();
      this.Name = Localizer2.GetLocalizedName("475");
    }

    public override string GetObjectName()
    {
      return string.Format("{0}: {1}", (object) TPrintObject.Categories[3], (object) this.Name);
    }

    protected override void Dispose(bool disposing)
    {
      if (this.previewImage != null)
        this.previewImage.Dispose();
      this.previewImage = (Image) null;
      base.Dispose(disposing);
    }

    protected override void OnRealSizeChanged(EventArgs e)
    {
      base.OnRealSizeChanged(e);
      // During a left-button drag, the preview rebuild is put off by only flagging it.
      if (Control.MouseButtons == MouseButtons.Left)
      {
        this.redrawPending = true;
      }
      else
      {
        this.RefreshPreview();
      }
    }

    public void RefreshPreview()
    {
      // A call from another thread runs RenderPreview on the control's thread through Invoke. On
      // the control's thread, it runs only if the main form reports its own thread.
      if (this.InvokeRequired)
      {
        ProfileObject.RenderCallback renderCallback = new ProfileObject.RenderCallback(this.RenderPreview);
        this.Invoke((System.Delegate) renderCallback);
      }
      else
      {
        if (!AppContext.MainForm.IsPcswmmThread())
          return;
        this.RenderPreview();
      }
    }

    private void RenderPreview()
    {
      // Skipped while a template loads, and redrawPending keeps its value then.
      if (this.IsLoadingTemplate)
        return;
      Graphics graphics = (Graphics) null;
      DpiScale scale = (DpiScale) null;
      try
      {
        this.redrawPending = false;
        // Reloads the profile when no source is held. If there is still none, no preview is made.
        this.EnsureProfileLoaded();
        if (this.GetProfileSource() == null)
          return;
        // Starts at the object's DPI, but uses the printer's resolution when it is higher on both
        // axes. For example, 96 DPI with a 600 by 600 printer gives 600. If reading the printer
        // settings fails, the object's DPI is kept.
        scale = new DpiScale((float) this.DPI, (float) this.DPI);
        try
        {
          PrinterResolution printerResolution = this.TopPage.GetPrintDocument().DefaultPageSettings.PrinterResolution;
          if ((double) printerResolution.X > (double) scale.DpiX() && (double) printerResolution.Y > (double) scale.DpiY())
            scale = new DpiScale((float) printerResolution.X, (float) printerResolution.Y);
        }
        catch
        {
        }
        RectangleF rectangleF = this.GetBoundsFor(scale);
        Rectangle rectangle = ConversionExtensions.ToRectangle(rectangleF);
        // Bounds with no area make no bitmap, and the old preview stays.
        if (rectangle.Width <= 0 || rectangle.Height <= 0)
          return;
        Bitmap bitmap = new Bitmap(rectangle.Width, rectangle.Height, PixelFormat.Format32bppPArgb);
        bitmap.SetResolution((float) scale.DpiX(), (float) scale.DpiY());
        graphics = Graphics.FromImage((Image) bitmap);
        // The profile fills the whole bitmap from its origin rather than the object's page
        // position.
        rectangleF = new RectangleF(0.0f, 0.0f, (float) bitmap.Width, (float) bitmap.Height);
        string str;
        AppContext.MainForm.HydraulicPanel.PrintProfile(graphics, this, rectangleF, out str);
        // Any message from PrintProfile is drawn onto the preview itself.
        if (!string.IsNullOrEmpty(str))
          this.DrawErrorText(graphics, scale, str);
        // The old preview is swapped out only after the new bitmap is fully drawn.
        if (this.previewImage != null)
        {
          this.previewImage.Dispose();
          this.previewImage = (Image) null;
        }
        this.previewImage = (Image) bitmap;
      }
      catch (Exception ex)
      {
        // Exceptions are not rethrown; their details are drawn as error text instead.
        this.DrawErrorText(graphics, scale, AppHelpers.GetExceptionDetails(ex));
      }
    }

    private void EnsureProfileLoaded()
    {
      // When no source exists, the name is cleared and set again so the setter runs LoadProfile.
      // Clearing only sets the field. After a successful load, the setter also refreshes the
      // preview.
      if (this.GetProfileSource() != null)
        return;
      string str = this.ProfileName;
      this.ProfileName = (string) null;
      this.ProfileName = str;
    }

    private bool LoadProfile(string name)
    {
      FormMain formMain = AppContext.MainForm;
      // The reserved name uses the panel's active profile and skips the tracer.
      if (name == ProfileView.GetReservedName())
      {
        this.SetProfileSource(formMain.HydraulicPanel.GetActivePanel());
        return true;
      }
      // The panel's profile list and current profile are saved here and restored in finally,
      // whatever happens.
      ProfileRenderer[] savedProfiles = formMain.HydraulicPanel.Profiles;
      ProfileRenderer savedCurrent = formMain.HydraulicPanel.GetCurrentProfile();
      ProfileRenderer previousSource = this.GetProfileSource();
      try
      {
        this.redrawPending = false;
        // An empty name returns false, but the finally block still runs. The source was not
        // replaced at this point.
        if (string.IsNullOrEmpty(name))
          return false;
        // The panel is given a single fresh renderer and made current, so the tracer fills this
        // object's renderer only.
        ProfileRenderer[] profiles = new ProfileRenderer[1];
        ProfileRenderer renderer = new ProfileRenderer(formMain.HydraulicPanel, false);
        renderer.HasPreviewSegments = false;
        this.SetProfileSource(renderer);
        profiles[0] = renderer;
        formMain.HydraulicPanel.Profiles = profiles;
        formMain.HydraulicPanel.SetCurrentProfile(profiles[0]);
        formMain.HydraulicPanel.GetCurrentProfile().IsCollecting = true;
        List<ProfileObject> list = new List<ProfileObject>();
        list.Add(this);
        if (formMain.Tracer.LoadFavoriteProfile(name, true, list))
        {
          this.GetProfileSource().startIndex = 0;
          // Selects the whole loaded range; for example, 5 indices gives 0 to 4.
          this.GetProfileSource().endIndex = this.GetProfileSource().Indices.Count - 1;
          return true;
        }
      }
      catch (Exception ex)
      {
        if (this.IsLoadingTemplate && this.Canvas != null && this.Canvas.GetLoadLog() != null)
          this.LogMessage(ex.Message);
        else
          FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
      }
      finally
      {
        // Puts the panel's own profiles back and refreshes its layout, even after a successful
        // load.
        formMain.HydraulicPanel.Profiles = savedProfiles;
        formMain.HydraulicPanel.SetCurrentProfile(savedCurrent);
        formMain.HydraulicPanel.SyncFavoriteSelection();
        formMain.HydraulicPanel.ResetLayout();
        formMain.HydraulicPanel.RefreshProfilePanel();
      }
      // Reached only when loading fails or throws. The source held before the call is put back.
      this.SetProfileSource(previousSource);
      return false;
    }

    public override void RenderObject(Graphics graphics, DpiScale scale)
    {
      base.RenderObject(graphics, scale);
      if (this.previewImage != null)
      {
        // Scales the cached preview into the bounds. Nothing is rendered here, so a missing
        // preview just leaves only the base drawing and sequence link.
        RectangleF rectangleF1 = this.GetBoundsFor(scale);
        RectangleF rectangleF2 = new RectangleF(0.0f, 0.0f, (float) this.previewImage.Width, (float) this.previewImage.Height);
        graphics.DrawImage(this.previewImage, rectangleF1, rectangleF2, GraphicsUnit.Pixel);
      }
      this.DrawSequenceLink(graphics, scale);
    }

    public override void DrawBody(Graphics graphics, DpiScale scale)
    {
      try
      {
        base.DrawBody(graphics, scale);
        // Prints the profile directly at the target scale, loading it first if needed. Any
        // exception is shown in an error dialog rather than thrown.
        this.EnsureProfileLoaded();
        RectangleF rectangleF = this.GetBoundsFor(scale);
        string str;
        AppContext.MainForm.HydraulicPanel.PrintProfile(graphics, this, rectangleF, out str);
        this.DrawSequenceLink(graphics, scale);
      }
      catch (Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, (string) null);
      }
    }

    public override TPrintObject CloneFor(PrintPage page, bool copyProperties)
    {
      // The clone starts with no name. With copyProperties, ProfileName goes through the setter,
      // so the clone loads its own renderer. The copied preview then replaces whatever that setter
      // rendered.
      ProfileObject profileObject = new ProfileObject(page, (string) null);
      if (copyProperties)
      {
        profileObject.CopyFrom(this);
        profileObject.FontStyle = this.FontStyle;
        profileObject.ProfileName = this.ProfileName;
        if (this.previewImage != null)
          profileObject.previewImage = (Image) this.previewImage.Clone();
      }
      return (TPrintObject) profileObject;
    }

    public override void WriteXml(XmlWriter writer)
    {
      writer.WriteStartElement("Profile");
      base.WriteXml(writer);
      // The font is saved with its size setting so ReadXml can restore both.
      TPrintObject.WriteFontXml(writer, this.Font, this.FontStyle.GetFontSize());
      writer.WriteStartElement("Profilename");
      writer.WriteString(this.ProfileName);
      writer.WriteEndElement();
      writer.WriteEndElement();
    }

    public override void ReadXml(XmlReader reader, StringBuilder errors)
    {
      if (reader.NodeType != XmlNodeType.Element || !(reader.Name == "Profile"))
        return;
      reader.Read();
      base.ReadXml(reader, errors);
      while (reader.NodeType == XmlNodeType.Element)
      {
        TFontSize fontSize;
        string elementName = reader.Name;
        if (elementName == ele_font)
        {
          this.Font = TPrintObject.ReadFontXml(reader, errors, this.Name, out fontSize);
          // A size other than Custom is applied to FontStyle after Font is set.
          if (fontSize != TFontSize.Custom)
            this.FontStyle.SetFontSize(fontSize);
        }
        else if (elementName == "Profilename")
        {
          // Going through the setter loads the named profile while reading.
          this.ProfileName = reader.ReadElementContentAsString();
        }
        else
        {
          // Unknown children are reported in errors and skipped, and loading goes on.
          errors.AppendFormat(TPrintObject.err_badAttr, (object) "Profile", (object) this.Name, (object) reader.Name);
          reader.ReadElementContentAsString();
        }
      }
    }

    /// <summary>
    /// Parameterless delegate used to pass RenderPreview to Invoke.
    /// </summary>
    private delegate void RenderCallback();
  }
