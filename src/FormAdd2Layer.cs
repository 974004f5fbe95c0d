/*
 * Shows a dialog where the user picks a layer and a file format, then clicks one of two gallery
 * items whose text and enabled state come from the constructor's series name and count. The
 * constructor localizes the labels, builds the gallery panel below the radio buttons and lays out
 * the controls. Load wires the click, closing and layer-change handlers, so UpdateGalleryItems
 * rewrites the descriptions whenever the layer changes. A click on an enabled item stores its tag,
 * sets confirmed and closes. FormClosing then copies the layer text and format choice into the
 * internal fields and sets DialogResult to OK, or to Cancel when nothing was confirmed.
 */
using System;

public class FormAdd2Layer : HelpAwareForm {
    internal const int FirstItemTag = 0;

    internal const int SecondItemTag = 1;

    internal const int FirstSelection = 0;

    internal const int SecondSelection = 1;

    private Nevron.UI.WinForm.Controls.NGalleryPanel galleryPanel;

    /// <summary>
    /// Set only by a click on an enabled gallery item; FormClosing uses it to choose between OK and
    /// Cancel and to decide whether to fill the selection fields.
    /// </summary>
    private bool confirmed;

    private string seriesName;

    private int seriesCount;

    /// <summary>
    /// Tag of the clicked gallery item, FirstItemTag or SecondItemTag; it only has meaning when the
    /// dialog returns OK.
    /// </summary>
    internal int selectedItemTag;

    internal string selectedLayer;

    /// <summary>
    /// FirstSelection when optTSB was checked at close, otherwise SecondSelection.
    /// </summary>
    internal int selectedUnitType;

    private System.ComponentModel.IContainer components;

    private System.Windows.Forms.Label lblTitle;

    private System.Windows.Forms.Label lblSpec;

    private System.Windows.Forms.Label lblLayer;

    private ItemGridControl cmbLayer;

    private System.Windows.Forms.Label lblType;

    private Nevron.UI.WinForm.Controls.NRadioButton optTSB;

    private Nevron.UI.WinForm.Controls.NRadioButton optTSF;

    private Nevron.UI.WinForm.Controls.NButton btnCancel;

    public FormAdd2Layer(string[] layerNames, int layerIndex, string seriesName, int selectedIndex) {
        base.HelpTopic = 10;
        this.InitializeComponent();
        this.confirmed = false;
        this.seriesName = seriesName;
        this.seriesCount = selectedIndex;
        this.lblTitle.Text = Localizer2.GetLocalizedString("8558");
        this.lblSpec.Text = Localizer2.GetLocalizedString("8559");
        this.lblLayer.Text = Localizer2.GetLocalizedString("1035");
        this.lblType.Text = Localizer2.GetLocalizedString("1158") + AppConstants.ColonSeparator();
        string text = Localizer2.GetLocalizedString("5077");
        // When GetLanguage returns 0, the last character of the localized text is dropped before
        // the extension is appended; Math.Max keeps the Substring length at zero or more.
        if (Localizer2.GetLanguage() == 0) {
            text = text.Substring(0, Math.Max(text.Length - 1, 0));
        }
        this.optTSB.Text = text + " (.tsb)";
        text = Localizer2.GetLocalizedString("5078");
        if (Localizer2.GetLanguage() == 0) {
            text = text.Substring(0, Math.Max(text.Length - 1, 0));
        }
        this.optTSF.Text = string.Format("ASCII {0} (.tsf)", text);
        this.Text = Localizer2.GetLocalizedString("8594");
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
        AppHelpers.ConfigureDialog(this, null, this.btnCancel, new System.Action<System.Windows.Forms.Form>(FormMain.CenterForm));
        this.cmbLayer.items.AddRange(layerNames);
        this.cmbLayer.SelectedIndex(layerIndex);
        this.galleryPanel = new Nevron.UI.WinForm.Controls.NGalleryPanel();
        this.galleryPanel.TabIndex = 8;
        // The panel starts 28 pixels below the second radio button, at lblSpec's left edge, and
        // keeps the same margin on the right. It ends 12 pixels above Cancel. With the designer
        // sizes (480 wide, X = 25) the width is 480 - 50 = 430.
        this.galleryPanel.Location = new System.Drawing.Point(this.lblSpec.Location.X, this.optTSF.Bounds.Bottom + 28);
        this.galleryPanel.Width = base.ClientSize.Width - this.galleryPanel.Location.X * 2;
        this.galleryPanel.Height = this.btnCancel.Location.Y - 12 - this.galleryPanel.Location.Y;
        // Each item is half the panel height minus one pixel, so the two items stacked in one
        // column by Vertical1 fit the panel's height.
        this.galleryPanel.ItemSize = new Nevron.GraphicsCore.NSize((double)this.galleryPanel.Width, (double)(this.galleryPanel.Height / 2 - 1));
        this.galleryPanel.ItemLayout = Nevron.UI.WinForm.Controls.GalleryPanelLayout.Vertical1;
        this.galleryPanel.StrokeInfo.Draw = false;
        this.galleryPanel.ShadowInfo.Draw = false;
        this.galleryPanel.VScrollVisibility = Nevron.UI.ScrollVisibility.Always;
        this.galleryPanel.ShowFocusRect = false;
        this.galleryPanel.SelectionMode = Nevron.UI.WinForm.Controls.GalleryPanelSelectionMode.One;
        this.Controls.Add(this.galleryPanel);
        Nevron.UI.WinForm.Controls.NGalleryItem item = new TableGalleryItem(false);
        this.galleryPanel.Items.Add(item);
        item = new TableGalleryItem(false);
        this.galleryPanel.Items.Add(item);
        // A positive selectedIndex preselects the second item, and zero or less preselects the
        // first. The same value is kept in seriesCount and decides whether the second item is
        // enabled.
        if (selectedIndex > 0) {
            this.galleryPanel.Items[1].Selected = true;
        } else {
            this.galleryPanel.Items[0].Selected = true;
        }
        // Called once here so the items have text before the form is shown; later calls come from
        // the layer combo.
        this.UpdateGalleryItems(null, null);
        AppHelpers.ResizeCheckAndRadioButtons(this);
        base.Load += new System.EventHandler(this.FormAdd2Layer_Load);
        // The combo and radio buttons start 12 pixels right of whichever of lblLayer and lblType
        // ends further right, so neither label overlaps them.
        int num = this.lblLayer.Bounds.Right + 12;
        if (num < this.lblType.Bounds.Right + 12) {
            num = this.lblType.Bounds.Right + 12;
        }
        AppHelpers.AlignControlsLeft(new System.Windows.Forms.Control[] {
            this.cmbLayer,
            this.optTSB,
            this.optTSF
        }, num, false);
        // Right-aligns Cancel with the gallery panel.
        num = this.galleryPanel.Bounds.Right - this.btnCancel.Width;
        this.btnCancel.Location = new System.Drawing.Point(num, this.btnCancel.Location.Y);
        // If the spec label plus a 12-pixel margin is wider than the client area, the form widens
        // to fit it and Cancel moves to 12 pixels from the new right edge.
        num = this.lblSpec.Bounds.Right + 12;
        if (num > base.ClientSize.Width) {
            base.ClientSize = new System.Drawing.Size(num, base.ClientSize.Height);
            this.btnCancel.Location = new System.Drawing.Point(num - 12 - this.btnCancel.Width, this.btnCancel.Location.Y);
        }
    }

    private void FormAdd2Layer_Load(object sender, System.EventArgs e) {
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
        // The layer-change handler is attached only here, so selecting layerIndex in the
        // constructor does not run UpdateGalleryItems a second time.
        this.galleryPanel.ItemClick += new Nevron.UI.WinForm.Controls.NGalleryItemEventHandler(this.galleryPanel_ItemClick);
        this.galleryPanel.Focus();
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormAdd2Layer_FormClosing);
        this.cmbLayer.SelectedIndexChanged(new System.EventHandler(this.UpdateGalleryItems));
    }

    private void FormAdd2Layer_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
        if (this.confirmed) {
            // Read when the dialog closes, so the values reflect the combo text and radio state at
            // that moment; nothing is stored on cancel.
            this.selectedLayer = this.cmbLayer.Text;
            if (this.optTSB.Checked) {
                this.selectedUnitType = FirstSelection;
            } else {
                this.selectedUnitType = SecondSelection;
            }
            base.DialogResult = System.Windows.Forms.DialogResult.OK;
            return;
        }
        base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
    }

    private void UpdateGalleryItems(object sender, System.EventArgs e) {
        // An item's Label.Tag is set to an int only when the item is drawn enabled, and
        // galleryPanel_ItemClick treats an int tag as the sign that the item can be chosen. The
        // first item is enabled when seriesName is non-empty, and its description embeds that name
        // and the current layer text.
        Nevron.UI.WinForm.Controls.NGalleryItem nGalleryItem = this.galleryPanel.Items[0];
        string caption = Localizer2.GetLocalizedString("8614");
        string description;
        if (string.IsNullOrEmpty(this.seriesName)) {
            description = Localizer2.GetLocalizedString("5335");
            nGalleryItem.Label.Text = TaskDialog.FormatDisabledItem(caption, description);
        } else {
            description = string.Format(Localizer2.GetLocalizedString("8615"), this.seriesName, this.cmbLayer.Text);
            nGalleryItem.Label.Text = TaskDialog.FormatEnabledItem(caption, description);
            nGalleryItem.Label.Tag = FirstItemTag;
        }
        nGalleryItem = this.galleryPanel.Items[1];
        caption = Localizer2.GetLocalizedString("8616");
        // The second item is enabled only for a positive seriesCount. seriesName and seriesCount
        // are fixed at construction, so a layer change rewrites the descriptions but never changes
        // which items are enabled.
        description = string.Format(Localizer2.GetLocalizedString("8617"), this.seriesCount, this.cmbLayer.Text);
        if (this.seriesCount > 0) {
            nGalleryItem.Label.Text = TaskDialog.FormatEnabledItem(caption, description);
            nGalleryItem.Label.Tag = SecondItemTag;
        } else {
            nGalleryItem.Label.Text = TaskDialog.FormatDisabledItem(caption, description);
        }
        this.galleryPanel.Refresh();
    }

    private void galleryPanel_ItemClick(object sender, Nevron.UI.WinForm.Controls.NGalleryItemEventArgs e) {
        // A click on a disabled item (one without an int tag) does not close the dialog; that item
        // is deselected and the selection moves to the other item.
        if (e.Item.Label.Tag is int) {
            this.selectedItemTag = (int)e.Item.Label.Tag;
            this.confirmed = true;
            base.Close();
            return;
        }
        e.Item.Selected = false;
        if (e.Item.Index == 0) {
            this.galleryPanel.Items[1].Selected = true;
            return;
        }
        this.galleryPanel.Items[0].Selected = true;
    }

    protected override void Dispose(bool disposing) {
        if (disposing && this.components != null) {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent() {
        this.lblTitle = new System.Windows.Forms.Label();
        this.lblSpec = new System.Windows.Forms.Label();
        this.lblLayer = new System.Windows.Forms.Label();
        this.lblType = new System.Windows.Forms.Label();
        this.optTSB = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.optTSF = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.cmbLayer = new ItemGridControl();
        base.SuspendLayout();
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        this.lblTitle.Location = new System.Drawing.Point(25, 19);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(28, 13);
        this.lblTitle.TabIndex = 17;
        this.lblTitle.Text = "title";
        this.lblSpec.AutoSize = true;
        this.lblSpec.Location = new System.Drawing.Point(25, 39);
        this.lblSpec.Name = "lblSpec";
        this.lblSpec.Size = new System.Drawing.Size(30, 13);
        this.lblSpec.TabIndex = 16;
        this.lblSpec.Text = "spec";
        this.lblLayer.AutoSize = true;
        this.lblLayer.Location = new System.Drawing.Point(25, 85);
        this.lblLayer.Name = "lblLayer";
        this.lblLayer.Size = new System.Drawing.Size(30, 13);
        this.lblLayer.TabIndex = 18;
        this.lblLayer.Text = "spec";
        this.lblType.AutoSize = true;
        this.lblType.Location = new System.Drawing.Point(25, 126);
        this.lblType.Name = "lblType";
        this.lblType.Size = new System.Drawing.Size(30, 13);
        this.lblType.TabIndex = 20;
        this.lblType.Text = "spec";
        this.optTSB.ButtonProperties.BorderOffset = 2;
        this.optTSB.Checked = true;
        this.optTSB.Location = new System.Drawing.Point(63, 127);
        this.optTSB.Name = "optTSB";
        this.optTSB.Size = new System.Drawing.Size(244, 17);
        this.optTSB.TabIndex = 2;
        this.optTSB.TabStop = true;
        this.optTSB.Text = "All SWMM5 node layers";
        this.optTSF.ButtonProperties.BorderOffset = 2;
        this.optTSF.Location = new System.Drawing.Point(63, 147);
        this.optTSF.Name = "optTSF";
        this.optTSF.Size = new System.Drawing.Size(262, 17);
        this.optTSF.TabIndex = 3;
        this.optTSF.Text = "Current layer";
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(393, 328);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 9;
        this.btnCancel.Text = "&Cancel";
        this.cmbLayer.IsHighlighted(false);
        this.cmbLayer.HighlightColor(System.Drawing.Color.White);
        this.cmbLayer.Caption(null);
        this.cmbLayer.PopupWidth(375);
        this.cmbLayer.IsActive(true);
        this.cmbLayer.Location = new System.Drawing.Point(63, 83);
        this.cmbLayer.Name = "cmbLayer";
        this.cmbLayer.Size = new System.Drawing.Size(375, 22);
        this.cmbLayer.TabIndex = 1;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        base.ClientSize = new System.Drawing.Size(480, 363);
        base.Controls.Add(this.btnCancel);
        base.Controls.Add(this.optTSB);
        base.Controls.Add(this.optTSF);
        base.Controls.Add(this.lblType);
        base.Controls.Add(this.cmbLayer);
        base.Controls.Add(this.lblLayer);
        base.Controls.Add(this.lblTitle);
        base.Controls.Add(this.lblSpec);
        base.Name = "FormAdd2Layer";
        this.Text = "FormAdd2Layer";
        base.ResumeLayout(false);
        base.PerformLayout();
    }
}
