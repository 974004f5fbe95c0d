/*
 * Shows a borderless form holding a tiled gallery of compass images loaded by name from the
 * application's resources, hosted either by a Windows Forms editor drop-down service or by an
 * NPopup. The constructor sizes the gallery from a DPI-scaled item size. The Load handler fills
 * the items, pre-selects the one whose key matches the incoming entry, and then wires the click
 * and close handlers. A click stores the clicked item's IconEntry in compassSelected, sets
 * SelectionMade and closes the form; closing in turn dismisses the host. Two static helpers build
 * an IconEntry from a resource name without showing the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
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

namespace PCSWMM
{
  /// <summary>
  /// Drop-down gallery for choosing a compass image.
  /// </summary>
  public class FormCompassSelector : System.Windows.Forms.Form
  {
    const int iIconSize    = 2;

    /// <summary>
    /// Order here is gallery order. Each name serves as the resource key, the IconKey and the
    /// DisplayText. Index 0 is the entry CreateDefault names.
    /// </summary>
    internal readonly static string[] CompassNames = {"compass","compass5","compass6","compass1","compass7","compass8","compass2","compass3"};
    
    /// <summary>
    /// When non-null, this takes precedence over popup when the form closes.
    /// </summary>
    private System.Windows.Forms.Design.IWindowsFormsEditorService wfe;
    /// <summary>
    /// Holds the caller's entry until a click replaces it, so it is only a new choice when
    /// SelectionMade is true.
    /// </summary>
    public IconEntry compassSelected;
    private Nevron.UI.WinForm.Controls.NPopup popup;
    public bool SelectionMade;
    int iIconPix;
    private System.ComponentModel.IContainer components;
    private Nevron.UI.WinForm.Controls.NGalleryPanel lstIcons;
    const int numItemsPerRow  = 4;


    public FormCompassSelector(System.Windows.Forms.Design.IWindowsFormsEditorService wfe, Nevron.UI.WinForm.Controls.NPopup popup, IconEntry thisCompassSelected)
    {
      this.popup = popup;
      this.compassSelected = thisCompassSelected;
      
      this.wfe = wfe;
      InitializeComponent();

      iIconPix = AppHelpers.ScaleHorizontal(96);      

      this.lstIcons.ItemSize = new Nevron.GraphicsCore.NSize(iIconPix, iIconPix);
      // Each cell is the item plus 2 pixels, in four columns and two rows, which fits the eight
      // names. Unscaled, 96-pixel items give a 392 x 196 panel.
      this.lstIcons.Width   = (lstIcons.ItemSize.Width + 2) * numItemsPerRow;
      this.lstIcons.Height = (lstIcons.ItemSize.Height + 2) * 2;
      this.lstIcons.StrokeInfo.Draw = false;
      this.lstIcons.ShowFocusRect = false;
      // The form is borderless, so its client area is made exactly the panel's size.
      this.ClientSize              = lstIcons.Size;
      Load                        += new EventHandler(FormCompassSelector_Load);
    }
    
    private void FormCompassSelector_Load(object sender, EventArgs e)
    {
      Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);

      String SelName;
      // A null SelName matches no name, so no item ends up pre-selected.
      if (compassSelected != null)
        SelName = compassSelected.IconKey;
      else
        SelName = null;

      System.Drawing.Image img;
      IconEntry     ci;
      Nevron.UI.WinForm.Controls.NGalleryItem Item;
      Nevron.UI.WinForm.Controls.NGalleryItem FoundItem = null;
      
      this.lstIcons.Items.Clear();

      this.lstIcons.ItemLayout = Nevron.UI.WinForm.Controls.GalleryPanelLayout.Tile;

      object           obj;
      System.Resources.ResourceManager res = PCSWMM.Properties.Resources.ResourceManager;

      for (int n = 0; n < CompassNames.Length; ++n)
      {
        Item = new NGalleryItem();
        img  = null;
        // Lookup failures are swallowed and the item is still added with a null image, so gallery
        // order is kept. If GetObject throws, the match check below it is skipped for that name.
        try
        {
          obj = res.GetObject(CompassNames[n]);
          if (obj is System.Drawing.Image)
            img = (System.Drawing.Image)obj;
          
          if (SelName == CompassNames[n])
            FoundItem = Item;
        }
        catch {}

        // The click handler returns this IconEntry through label.Tag, so the tag must stay an
        // IconEntry.
        ci           = new IconEntry(img);
        ci.IconKey   = CompassNames[n];
        ci.DisplayText = CompassNames[n];

        // first process the content of the cell, then the cell
        Nevron.UI.NLabelElement label = Item.Label;
        label.Tag = ci;
        label.Suspend();

        label.ImageSize = new Nevron.GraphicsCore.NSize(iIconPix, iIconPix);
        label.Image = img;
        label.ContentAlign = System.Drawing.ContentAlignment.MiddleCenter;
        label.TreatAsOneEntity = false;
        label.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
        label.Text = null;
        label.TooltipText = ci.DisplayText;
        label.Animatable = false;
        label.Resume(false);
        
        lstIcons.Items.Add(Item);
      }
      // Clears every other selection; FoundItem may be null when nothing matched.
      lstIcons.DeselectAllButOne(FoundItem);
      if (FoundItem != null)
        FoundItem.Selected = true;
      lstIcons.ItemClick += new NGalleryItemEventHandler(lstIcons_ItemClick);
      FormClosed         += new FormClosedEventHandler(FormCompassSelector_FormClosed);
    }

    private void FormCompassSelector_FormClosed(object sender, FormClosedEventArgs e)
    {
      // Closing the form must also dismiss whatever hosts it. If both hosts are null, nothing else
      // is closed.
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
          // Only items tagged with an IconEntry end the dialog; any other click leaves the
          // selection unchanged and the form open.
          if (GalItem.Label.Tag is IconEntry)
          {
            this.SelectionMade  = true; 
            compassSelected     = (IconEntry)GalItem.Label.Tag;
            Close();
          }
        }
      }
    }

    
    /// <summary>
    /// If the resource is missing or is not an image, the entry gets a null image but still carries
    /// the name as key and text.
    /// </summary>
    public static IconEntry CreateFromResource(string strIconName)
    {
      System.Resources.ResourceManager res = PCSWMM.Properties.Resources.ResourceManager;
      Image        img      = null;
      // Load the image
      try
      {
        object obj = res.GetObject(strIconName);
        if (obj is System.Drawing.Image)
          img = (System.Drawing.Image)obj;
      }
      catch {}

      return new IconEntry(img){IconKey = strIconName, DisplayText = strIconName};
    }
    
    /// <summary>
    /// Pairs the compass resource with CompassNames[0], so the default matches the first gallery
    /// tile's key.
    /// </summary>
    public static IconEntry CreateDefault()
    {
      IconEntry compassInfo     = new IconEntry(PCSWMM.Properties.Resources.compass);
      
    
      compassInfo.IconKey = compassInfo.DisplayText = CompassNames[0];

      return compassInfo;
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


      this.lstIcons.Size = new System.Drawing.Size(300, 488);
      this.lstIcons.TabIndex = 1;
      this.lstIcons.Text = "nGalleryPanel1";
      // 
      // FormCompassSelector
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(380, 490);
      this.ControlBox = false;
      this.Controls.Add(this.lstIcons);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "FormCompassSelector";
        this.ShowInTaskbar = false;
      this.Text = "FormCompassSelector";
      ((System.ComponentModel.ISupportInitialize)(this.lstIcons)).EndInit();
      this.ResumeLayout(false);
    }
    #endregion
  }
}
