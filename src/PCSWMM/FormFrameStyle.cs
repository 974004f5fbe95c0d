/*
 * Shows a borderless one-row gallery with a preview tile for each of four frame styles, hosted by
 * an editor drop-down service or an NPopup. For each style, the Load handler sets that style on a
 * throwaway TPrintObject sized to the sample image's fitted rectangle. It lets that object draw
 * its frame into a 64 x 64 bitmap, then draws the sample image (the caller's, or a default
 * resource) into the frame area. The tile matching the incoming style is pre-selected. A click
 * stores the tile's style in SelectedStyle, sets SelectionMade and closes the form, and closing
 * dismisses the host.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;
using Nevron.UI.WinForm.Shortcuts;
using Nevron.UI.WinForm.TaskDialog;
using Nevron.UI.WinForm.Docking.Themes;
using Nevron.UI.WinForm.Menu.Theme;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Controls.Primitives;
using Nevron.UI.WinForm.Effects;
using Nevron.UI.WinForm.Autocomplete;
using Nevron.UI.WinForm.Menu;
using Nevron.UI.WinForm.TaskDialog;
using Nevron.UI.WinForm.Dialogs;
using Nevron.UI.WinForm.Docking;
using Nevron.UI.WinForm.Docking.Themes;
using Nevron.UI.WinForm.PropertyGrid;
using Nevron.UI.WinForm.Ribbons;
using Nevron.UI.WinForm.Shortcuts;
using Nevron.UI.WinForm.Sound;
using Nevron.UI.WinForm.Toast;
using Nevron.UI.WinForm.Docking.Themes;
using Nevron.UI.WinForm.Menu.Theme;
using Nevron.UI.WinForm.Autocomplete;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Controls.Primitives;
using Nevron.UI.WinForm.Dialogs;
using Nevron.UI.WinForm.Docking;
using Nevron.UI.WinForm.Effects;
using Nevron.UI.WinForm.Menu;
using Nevron.UI.WinForm.PropertyGrid;
using Nevron.UI.WinForm.Ribbons;
using Nevron.UI.WinForm.Shortcuts;
using Nevron.UI.WinForm.Sound;
using Nevron.UI.WinForm.TaskDialog;
using Nevron.UI.WinForm.Toast;

using Nevron.UI.WinForm.Controls;
using Nevron.GraphicsCore;
using System.Drawing.Imaging;
using Nevron.UI;
using Nevron.UI.WinForm.TaskDialog;
using System.Windows.Forms.Design;

using PCSWMM.Print;

namespace PCSWMM
{
  /// <summary>
  /// Drop-down gallery for choosing a frame style.
  /// </summary>
  public class FormFrameStyle : System.Windows.Forms.Form
  {
    const int iIconSize    = 1;
    const int numItemsPerRow = 4;
    private System.Windows.Forms.Design.IWindowsFormsEditorService wfe;
    /// <summary>
    /// Starts as the caller's value and is replaced only by a click on a style tile.
    /// </summary>
    public PCSWMM.Enums.TFrameStyle SelectedStyle;
    private Nevron.UI.WinForm.Controls.NPopup popup;
    public bool SelectionMade;
    /// <summary>
    /// Sample picture drawn in every preview; when null, image128 is used instead.
    /// </summary>
    System.Drawing.Image imgInput;
    private System.ComponentModel.IContainer components;
    private Nevron.UI.WinForm.Controls.NGalleryPanel lstIcons;
    

    public FormFrameStyle(System.Windows.Forms.Design.IWindowsFormsEditorService wfe, Nevron.UI.WinForm.Controls.NPopup popup, 
                          PCSWMM.Enums.TFrameStyle thisFrameStyleValue, System.Drawing.Image imgInput)
    {
      this.popup = popup;
      this.SelectionMade = false;
      this.wfe = wfe;
      SelectedStyle = thisFrameStyleValue;
      this.imgInput = imgInput;
      InitializeComponent();

      this.lstIcons.ItemSize = new Nevron.GraphicsCore.NSize(64, 64);
      // Four 64-pixel tiles plus 2 gives a panel 258 wide and 66 high, so only one row shows and
      // vertical scrolling is hidden.
      this.lstIcons.Width   = (lstIcons.ItemSize.Width) * 4 + 2;
      this.lstIcons.Height  = (lstIcons.ItemSize.Height) + 2;
      this.lstIcons.StrokeInfo.Draw = false;
      this.lstIcons.ShowFocusRect = false;
      this.lstIcons.VScrollVisibility = Nevron.UI.ScrollVisibility.Hidden;
      this.ClientSize              = lstIcons.Size;
      Load                        += new EventHandler(FormFrameStyle_Load);
    }
    
    private void FormFrameStyle_Load(object sender, EventArgs e)
    {
      this.ControlBox    = false;
      this.ShowInTaskbar = false;

      DpiScale drawTransform;
      // Index order is tile order; strArray supplies each tile's tooltip at the same index.
      PCSWMM.Enums.TFrameStyle[] myArray = new PCSWMM.Enums.TFrameStyle[4];
      myArray[0] = PCSWMM.Enums.TFrameStyle.None;
      myArray[1] = PCSWMM.Enums.TFrameStyle.Simple;
      myArray[2] = PCSWMM.Enums.TFrameStyle.Padded;
      myArray[3] = PCSWMM.Enums.TFrameStyle.Shadow;
      
      Bitmap[] bitmapArray = new Bitmap[4];
      string[] strArray = new string[4] { Localizer2.GetLocalizedString("202"), Localizer2.GetLocalizedString("8391"),
                                          Localizer2.GetLocalizedString("8392"), Localizer2.GetLocalizedString("8393")};

      Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
      this.lstIcons.Items.Clear();
      
      this.lstIcons.ItemLayout = Nevron.UI.WinForm.Controls.GalleryPanelLayout.Tile;
      
      Nevron.UI.WinForm.Controls.NGalleryItem   Item;
      Nevron.UI.WinForm.Controls.NGalleryItem   SelectedItem = null;
      PCSWMM.Enums.TFrameStyle frameStyle;
      PCSWMM.Print.TPrintObject  dummyPO;
      Graphics          g;

      // Passed to every draw and measure call; RealSize below is the pixel size divided by its
      // DpiX and DpiY.
      drawTransform = new DpiScale(98f, 98f);

      System.Drawing.Image img;
      if (imgInput != null)
        img = imgInput;
      else
        img = PCSWMM.Properties.Resources.image128;

      float num;
      float r11;
      float r12;
      float num3;
      float dummy;
      RectangleF DestRect;
      RectangleF SourceRect;
      SourceRect = new RectangleF(0, 0, img.Width, img.Height);

      //Determine drawing area on Compass
      if (img.Width > img.Height)
      {
        // Landscape case: width is fixed at 52 and height scales to keep the aspect ratio, with
        // the image centred vertically. A 200 x 100 image gives num = 26, num3 = (64 - 26) / 2 =
        // 19, and DestRect (2, 19, 52, 26).
        r12            = 52f;
        num            = r12 * img.Height;
        num            = num / img.Width;
        r11            = 2f;
        num3           = (64f - num) / 2;
      }
      else
      {
        // Portrait or square case: height is fixed at 52 and width scales, centred horizontally. A
        // 128 x 128 image gives r12 = 52 and r11 = 6.
        num            = 52f;
        r12            = num * img.Width / img.Height;
        r11            = (64f - r12) / 2;
        num3           = 2f;
      }
      DestRect = new RectangleF(r11, num3, r12, num);

      SourceRect = new RectangleF(0, 0, img.Width, img.Height);

      // Used only to draw frames; its Size is the fitted rectangle truncated to whole pixels.
      dummyPO            = new PCSWMM.Print.TPrintObject();
      dummyPO.Size       = new Size((int)r12, (int)num);
      dummyPO.RealSize   = new FloatSize(dummyPO.Size.Width * 1.0f / drawTransform.DpiX(),
                                        dummyPO.Size.Height * 1.0f / drawTransform.DpiY());

      for (int index = 0; index < myArray.Length; ++index)
      {
        frameStyle = myArray[index];
        // The same object is restyled for each tile. DrawAndMeasure updates r12 by ref and num by
        // out, so later tiles start from the sizes written by earlier calls.
        dummyPO.SetFrameStyleInternal(frameStyle);
        Item         = new NGalleryItem();
        // Each tile gets its own bitmap, which the label keeps as its image.
        bitmapArray[index] = new Bitmap(64, 64);
        try
        {        
          g = Graphics.FromImage(bitmapArray[index]);      
          g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            
          // None draws no frame, and Simple draws one but keeps DestRect. In both, the image lands
          // in the fitted rectangle computed above.
          if (frameStyle == PCSWMM.Enums.TFrameStyle.Simple)
            dummyPO.DrawAndMeasure(g, drawTransform, r11, num3, 1, ref r12, out dummy, out num);
          else if (frameStyle == PCSWMM.Enums.TFrameStyle.Padded)
          {
            dummyPO.DrawAndMeasure(g, drawTransform, r11, num3, 1, ref r12, out dummy, out num);
            // For Padded and Shadow, the image goes inside the object's draw bounds. The bounds
            // are moved to the tile origin plus 3.3 horizontally, then shrunk by 5 on each side,
            // losing 10 in width and height.
            DestRect = dummyPO.GetDrawBounds(drawTransform);
            DestRect.Offset(r11 + 3.3f, num3);
            DestRect.Inflate(-5, -5);
          }
          else if (frameStyle == PCSWMM.Enums.TFrameStyle.Shadow)
          {
            dummyPO.DrawAndMeasure(g, drawTransform, r11, num3, 1, ref r12, out dummy, out num);
            DestRect = dummyPO.GetDrawBounds(drawTransform);
            DestRect.Offset(r11 + 3.3f, num3);
            DestRect.Inflate(-5, -5);
          }

          // Any failure while drawing is swallowed; the tile is still added with whatever the
          // bitmap holds.
          g.DrawImage(img, DestRect, SourceRect, GraphicsUnit.Pixel);
        }
        catch {}
        // first process the content of the cell, then the cell
        Nevron.UI.NLabelElement label = Item.Label;
        // The style is stored boxed in the tag; the click handler reads it back after a type
        // check.
        label.Tag = frameStyle;
        label.Suspend();

        label.ImageSize = new Nevron.GraphicsCore.NSize(64, 64);
        label.Image        = bitmapArray[index];
        label.ContentAlign = System.Drawing.ContentAlignment.MiddleCenter;
        label.TreatAsOneEntity = false;
        label.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
        label.Text               = null;
        label.TooltipText = strArray[index];
        label.Animatable = false;
        label.Resume(false);

        //Determine if this is the user's current selection
        if (myArray[index] == this.SelectedStyle)
          SelectedItem = (NGalleryItem)Item;

        lstIcons.Items.Add(Item);
      }
      // Clears every other selection; SelectedItem is null only if the incoming style is none of
      // the four.
      lstIcons.DeselectAllButOne(SelectedItem);
      if (SelectedItem != null)
          SelectedItem.Selected = true;
        lstIcons.ItemClick += new NGalleryItemEventHandler(lstIcons_ItemClick);
      FormClosed         += new FormClosedEventHandler(FormFrameStyle_FormClosed);
      
      //Adjust to initial height
      if ( this.Height < lstIcons.ItemSize.Height)
        this.lstIcons.Height = this.Height = lstIcons.ItemSize.Height + 2;

    }

    private void FormFrameStyle_FormClosed(object sender, FormClosedEventArgs e)
    {
      // Closing the form must also dismiss its host, preferring the editor service over the popup.
      if (wfe != null)
        wfe.CloseDropDown();
      else if (popup != null)
        popup.Close();
    }

    private void lstIcons_ItemClick(object sender, NGalleryItemEventArgs e)
    {
      Nevron.UI.WinForm.Controls.NGalleryItem GalItem = e.Item;
      if (GalItem != null)
      {
        if (GalItem.Label != null)
        {   
          // Only tiles tagged with a frame style end the dialog; any other click leaves the form
          // open.
          if (GalItem.Label.Tag is PCSWMM.Enums.TFrameStyle )
          {
            this.SelectionMade  = true; 
            SelectedStyle       = (PCSWMM.Enums.TFrameStyle)GalItem.Label.Tag;
            Close();
          }
          
        }
      }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }
    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.lstIcons = new Nevron.UI.WinForm.Controls.NGalleryPanel();
      ((System.ComponentModel.ISupportInitialize)(this.lstIcons)).BeginInit();
      this.SuspendLayout();
      // 
      // lstIcons
      // 
      this.lstIcons.Location = new System.Drawing.Point(0, 0);
      this.lstIcons.Name = "lstIcons";
      this.lstIcons.ShadowInfo.Draw = false;    
      this.lstIcons.Size = new System.Drawing.Size(300, 351);
      this.lstIcons.TabIndex = 2;
      this.lstIcons.Text = "nGalleryPanel1";
      // 
      // FormFrameStyle
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(398, 398);
      this.Controls.Add(this.lstIcons);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "FormFrameStyle";
      this.Text = "FormFrameStyle";
      ((System.ComponentModel.ISupportInitialize)(this.lstIcons)).EndInit();
      this.ResumeLayout(false);
    }
    #endregion
  }
}
