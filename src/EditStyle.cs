/*
 * Dialog that edits a label StyleInfo in place and redraws a callout preview after every change.
 * The constructor fixes the alignment, swaps in a status button, and sizes two callout shapes and
 * a preview bitmap. Load applies theming, localized texts and event handlers, and Shown then fills
 * the controls from the style and draws the first preview. Each control handler writes one style
 * field and calls UpdatePreview, which renders into the shared bitmap. Callers read the edited
 * object back through GetLabelStyle.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Enums;

public class EditStyle : HelpAwareForm
{
    /// <summary>
    /// Two preview shapes that share size and anchor; UpdatePreview picks one of them from the
    /// style's shape.
    /// </summary>
    private CalloutShape calloutShape;
    private CalloutArrowShape calloutArrowShape;
    /// <summary>
    /// The constructor keeps the caller's instance here, so the handlers change that object
    /// directly and GetLabelStyle returns the same object.
    /// </summary>
    private StyleInfo style;
    private Bitmap previewBitmap;
    private DpiScale dpiScale;
    /// <summary>
    /// Set while LoadControls fills the controls. Only the font handler checks it, so filling the
    /// font combos does not rebuild the style font.
    /// </summary>
    private bool isLoading = false;
    private IContainer components;
    private PictureBox pictureBox1;
    private Label lblBorderColor;
    private Label lblBorderStyle;
    private ShapeColorButton btnBorderColor;
    private ItemGridControl cmbBorderStyle;
    private Label lblBorderWidth;
    private ClickJumpTrackBar barBorderWidth;
    private ShapeColorButton btnBGColor;
    private Label lblBGColor;
    private NCheckBox chkShadow;
    private StatusButton btnLabelStyle;
    private Label lblStyle;
    private NButton btnCancel;
    private NButton btnOK;
    private ShapeColorButton btnTextColor;
    private Label lblFontColor;
    private NFontComboBox cmbFont;
    private Label lblFont;
    private ComboBoxWithDefaultText cmbFontSize;
    private Label lblFontSize;
    private Label lblTextColor;

    public EditStyle(StyleInfo initialStyle)
    {
        this.HelpTopic = 270;
        if (initialStyle == null)
        {
            initialStyle = CreateDefaultStyle();
        }
        // The passed style itself is changed here: bool_2 is set and the alignment is forced to
        // centre and middle before any control is built.
        this.style = initialStyle;
        this.style.bool_2 = true;
        this.style.horizontalAlignment = HorizontalAlignment.Center;
        this.style.verticalAlignment = VAlign.Middle;
        this.InitializeComponent();
        // The designer's status button is replaced by one from FormMain at the same bounds, and
        // the field now points to the new button so later handlers and LoadControls use it.
        StatusButton control = FormMain.CreateStatusButton();
        control.Bounds = this.btnLabelStyle.Bounds;
        this.Controls.Add(control);
        this.Controls.Remove(this.btnLabelStyle);
        this.btnLabelStyle = control;
        this.dpiScale = new DpiScale(98f, 98f);
        this.calloutShape = new CalloutShape();
        // With the designer's 128 by 128 picture box, the callout starts at 110 by 85 pixels (128
        // - 18 and 128 * 2 / 3) before SetCalloutRealSize is applied. The anchor is then placed
        // from the resulting width and height.
        int x = this.pictureBox1.Width - 0x12;
        int y = this.pictureBox1.Height * 2 / 3;
        this.calloutShape.Size = new Size(x, y);
        FormStyleSelector.SetCalloutRealSize(this.calloutShape, this.dpiScale);
        this.calloutShape.SetAnchorPoint(this.dpiScale.ToInches(this.calloutShape.Width / 3, this.calloutShape.Height - 12));
        this.calloutArrowShape = new CalloutArrowShape();
        this.calloutArrowShape.Size = this.calloutShape.Size;
        FormStyleSelector.SetCalloutRealSize(this.calloutArrowShape, this.dpiScale);
        // The arrow shape copies the callout's size and anchor, so either shape draws at the same
        // place in the preview.
        this.calloutArrowShape.SetAnchorPoint(this.calloutShape.GetAnchorPoint());
        // The bitmap matches the picture box size and is shown as its background image.
        // UpdatePreview draws into it and then refreshes the box.
        this.previewBitmap = new Bitmap(this.pictureBox1.Width, this.pictureBox1.Height);
        this.pictureBox1.BackgroundImage = this.previewBitmap;
        this.pictureBox1.BackgroundImageLayout = ImageLayout.Center;
        this.Load += new EventHandler(this.EditStyle_Load);
    }

    [SpecialName]
    public StyleInfo GetLabelStyle()
    {
        return this.style;
    }

    /// <summary>
    /// Used when the caller passes null. Its border width of 10 maps to trackbar position 0,
    /// because LoadControls divides by 20 with integer division.
    /// </summary>
    private StyleInfo CreateDefaultStyle()
    {
        StyleInfo defaultStyle = new StyleInfo {
            borderStyle = TBorderStyle.Solid,
            borderColor = Color.Black,
            borderWidth = 10,
            backColor = Color.White,
            dropShadow = false
        };
        defaultStyle.SetShape(TShape.Callout);
        defaultStyle.textColor = Color.Black;
        defaultStyle.font = new Font("Microsoft Sans Serif", 7f);
        defaultStyle.SetName(Localizer2.GetLocalizedString("10945"));
        return defaultStyle;
    }

    protected override void setText()
    {
        this.lblStyle.Text = Localizer2.GetLocalizedString("10928") + AppConstants.ColonSeparator();
        this.lblBGColor.Text = Localizer2.GetLocalizedString("5716") + AppConstants.ColonSeparator();
        this.lblBorderColor.Text = Localizer2.GetLocalizedString("5821") + AppConstants.ColonSeparator();
        this.lblBorderWidth.Text = Localizer2.GetLocalizedString("5819") + AppConstants.ColonSeparator();
        this.lblBorderStyle.Text = Localizer2.GetLocalizedString("5817") + AppConstants.ColonSeparator();
        this.lblFontColor.Text = Localizer2.GetLocalizedString("10946") + AppConstants.ColonSeparator();
        this.lblFont.Text = Localizer2.GetLocalizedString("5774") + AppConstants.ColonSeparator();
        this.lblFontSize.Text = Localizer2.GetLocalizedString("4986") + AppConstants.ColonSeparator();
        this.chkShadow.Text = Localizer2.GetLocalizedString("5718");
        this.Text = Localizer2.GetLocalizedString("10947");
        // Appends the style's key to the caption when one is set; for example, caption T and key K
        // give "T - K".
        if ((this.style != null) && !string.IsNullOrEmpty(this.style.key))
        {
            this.Text = this.Text + " - " + this.style.key;
        }
    }

    /// <summary>
    /// Called from EditStyle_Load, so these handlers are already live when EditStyle_Shown fills
    /// the controls.
    /// </summary>
    protected override void attachEventHandlers()
    {
        this.btnOK.Click += new EventHandler(this.btnOK_Click);
        this.btnLabelStyle.Click += new EventHandler(this.btnLabelStyle_Click);
        this.btnBorderColor.AddColorChanged(new EventHandler(this.BorderColor_Changed));
        this.btnBGColor.AddColorChanged(new EventHandler(this.BackgroundColor_Changed));
        this.btnTextColor.AddColorChanged(new EventHandler(this.TextColor_Changed));
        this.barBorderWidth.TrackBarElement.ValueChanged += new EventHandler(this.BorderWidth_ValueChanged);
        this.cmbBorderStyle.SelectedIndexChanged(new EventHandler(this.BorderStyle_SelectedIndexChanged));
        this.chkShadow.CheckedChanged += new EventHandler(this.chkShadow_CheckedChanged);
        this.cmbFont.SelectedIndexChanged += new EventHandler(this.cmbFont_SelectedIndexChanged);
        // Typing in the size box goes to the same handler as picking a font, so both rebuild the
        // font from the two combos together.
        this.cmbFontSize.EditControl.TextChanged += new EventHandler(this.cmbFont_SelectedIndexChanged);
        this.Shown += new EventHandler(this.EditStyle_Shown);
    }

    private void btnLabelStyle_Click(object sender, EventArgs e)
    {
        try
        {
            using (NPopup popup = new NPopup())
            {
                DefaultStyleSelector form2 = new DefaultStyleSelector(popup, this.style) {
                    TopLevel = false
                };
                popup.PlacementTarget = this.btnLabelStyle;
                popup.HostedControl = form2;
                popup.Size = new NSize(form2.Size);
                popup.Display();
                // Only an accepted selection is copied into the current style. The button's tag
                // and text and the preview are then refreshed from it.
                if (form2.Accepted)
                {
                    this.style.CopyStyleFrom(form2.SelectedStyle, false);
                    this.btnLabelStyle.Tag = this.style.GetShape();
                    this.btnLabelStyle.Text = this.style.GetDisplayName();
                    this.btnLabelStyle.Refresh();
                    this.UpdatePreview();
                }
                form2.Dispose();
                form2 = null;
            }
        }
        catch (Exception ex)
        {
            // Any failure while building or showing the popup is reported in an error dialog
            // instead of being thrown on.
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
        // Cancel closes through the DialogResult set in the designer, while OK sets its result
        // explicitly before closing.
        base.DialogResult = DialogResult.OK;
        base.Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void EditStyle_Load(object sender, EventArgs e)
    {
        AppHelpers.ResizeCheckAndRadioButtons(this);
        this.BackColor = NUIManager.Palette.Control;
        NUIManager.ApplyPalette(this);
        FormMain.ApplyButtonTheme(this);
        this.cmbFontSize.Editable = true;
        this.setText();
        this.attachEventHandlers();
    }

    private void EditStyle_Shown(object sender, EventArgs e)
    {
        // Repaints and processes pending messages so the form is painted before the controls are
        // filled.
        base.Refresh();
        Application.DoEvents();
        this.LoadControls();
        this.UpdatePreview();
    }

    private void chkShadow_CheckedChanged(object sender, EventArgs e)
    {
        this.style.dropShadow = this.chkShadow.Checked;
        this.UpdatePreview();
    }

    private void cmbFont_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (!this.isLoading)
        {
            try
            {
                // Builds a new font from both combo texts. If float.Parse rejects the size, for
                // example on empty text, the exception is swallowed and the style keeps its
                // previous font.
                this.style.font = new Font(this.cmbFont.Text, float.Parse(this.cmbFontSize.Text));
                this.UpdatePreview();
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Designer layout. The constructor reads the 128 by 128 picture box size for the preview
    /// bitmap and callout size, and the trackbar maximum of 20 caps border widths at 400.
    /// </summary>
    private void InitializeComponent()
    {
        this.pictureBox1 = new PictureBox();
        this.lblBorderColor = new Label();
        this.lblBorderStyle = new Label();
        this.btnBorderColor = new ShapeColorButton();
        this.cmbBorderStyle = new ItemGridControl();
        this.lblBorderWidth = new Label();
        this.barBorderWidth = new ClickJumpTrackBar();
        this.btnBGColor = new ShapeColorButton();
        this.lblBGColor = new Label();
        this.chkShadow = new NCheckBox();
        this.btnLabelStyle = new StatusButton();
        this.lblStyle = new Label();
        this.btnCancel = new NButton();
        this.btnOK = new NButton();
        this.btnTextColor = new ShapeColorButton();
        this.lblFontColor = new Label();
        this.cmbFont = new NFontComboBox();
        this.lblFont = new Label();
        this.cmbFontSize = new ComboBoxWithDefaultText();
        this.lblFontSize = new Label();
        this.lblTextColor = new Label();
        ((ISupportInitialize)this.pictureBox1).BeginInit();
        ((ISupportInitialize)this.barBorderWidth).BeginInit();
        base.SuspendLayout();
        this.pictureBox1.Location = new System.Drawing.Point(20, 0x60);
        this.pictureBox1.Name = "pictureBox1";
        this.pictureBox1.Size = new Size(0x80, 0x80);
        this.pictureBox1.TabIndex = 0;
        this.pictureBox1.TabStop = false;
        this.lblBorderColor.AutoSize = true;
        this.lblBorderColor.Location = new System.Drawing.Point(0xb9, 0x9f);
        this.lblBorderColor.Name = "lblBorderColor";
        this.lblBorderColor.Size = new Size(0x43, 13);
        this.lblBorderColor.TabIndex = 1;
        this.lblBorderColor.Text = "Border color:";
        this.lblBorderStyle.AutoSize = true;
        this.lblBorderStyle.Location = new System.Drawing.Point(0xb9, 0xdb);
        this.lblBorderStyle.Name = "lblBorderStyle";
        this.lblBorderStyle.Size = new Size(0x41, 13);
        this.lblBorderStyle.TabIndex = 2;
        this.lblBorderStyle.Text = "Border style:";
        this.btnBorderColor.ArrowClickOptions = false;
        this.btnBorderColor.ArrowWidth = 14;
        this.btnBorderColor.SetSelectedColor(Color.Empty);
        this.btnBorderColor.Location = new System.Drawing.Point(0xbc, 0xaf);
        this.btnBorderColor.Name = "btnBorderColor";
        this.btnBorderColor.Size = new Size(0x5b, 0x19);
        this.btnBorderColor.TabIndex = 5;
        this.btnBorderColor.UseVisualStyleBackColor = false;
        this.cmbBorderStyle.IsHighlighted(false);
        this.cmbBorderStyle.HighlightColor(Color.White);
        this.cmbBorderStyle.Caption(null);
        this.cmbBorderStyle.PopupWidth(0x9e);
        this.cmbBorderStyle.IsActive(true);
        this.cmbBorderStyle.Location = new System.Drawing.Point(0xbc, 0xeb);
        this.cmbBorderStyle.Name = "cmbBorderStyle";
        this.cmbBorderStyle.Size = new Size(0x9e, 0x19);
        this.cmbBorderStyle.TabIndex = 7;
        this.lblBorderWidth.AutoSize = true;
        this.lblBorderWidth.Location = new System.Drawing.Point(0x139, 0x9f);
        this.lblBorderWidth.Name = "lblBorderWidth";
        this.lblBorderWidth.Size = new Size(0x45, 13);
        this.lblBorderWidth.TabIndex = 0x93;
        this.lblBorderWidth.Text = "Border width:";
        this.barBorderWidth.Location = new System.Drawing.Point(0x13c, 0xaf);
        this.barBorderWidth.Name = "barBorderWidth";
        this.barBorderWidth.Size = new Size(0x85, 0x1c);
        this.barBorderWidth.TabIndex = 6;
        this.barBorderWidth.Text = "nTrackBar2";
        this.barBorderWidth.TrackBarElement.Maximum = 20;
        this.barBorderWidth.TrackBarElement.ThumbSize = new NSize(9, 0x11);
        this.barBorderWidth.TrackBarElement.TickInfo = new NTickInfo(3, 1, TickStyle.None);
        this.btnBGColor.ArrowClickOptions = false;
        this.btnBGColor.ArrowWidth = 14;
        this.btnBGColor.SetSelectedColor(Color.Empty);
        this.btnBGColor.Location = new System.Drawing.Point(0xbc, 0x73);
        this.btnBGColor.Name = "btnBGColor";
        this.btnBGColor.Size = new Size(0x5b, 0x19);
        this.btnBGColor.TabIndex = 2;
        this.btnBGColor.UseVisualStyleBackColor = false;
        this.lblBGColor.AutoSize = true;
        this.lblBGColor.Location = new System.Drawing.Point(0xb9, 0x63);
        this.lblBGColor.Name = "lblBGColor";
        this.lblBGColor.Size = new Size(0x5e, 13);
        this.lblBGColor.TabIndex = 0x94;
        this.lblBGColor.Text = "Background color:";
        this.chkShadow.ButtonProperties.BorderOffset = 2;
        this.chkShadow.Location = new System.Drawing.Point(0xbc, 0x195);
        this.chkShadow.Name = "chkShadow";
        this.chkShadow.Size = new Size(0x9e, 0x13);
        this.chkShadow.TabIndex = 10;
        this.chkShadow.Tag = "Links";
        this.chkShadow.Text = "Drop shadow";
        this.btnLabelStyle.BackColor = Color.FromArgb(0xf5, 0xf5, 0xf5);
        this.btnLabelStyle.UseHoverColor = false;
        this.btnLabelStyle.HoverColor = Color.White;
        this.btnLabelStyle.DefaultText = null;
        this.btnLabelStyle.ShowArrow = false;
        this.btnLabelStyle.FlatStyle = FlatStyle.Flat;
        this.btnLabelStyle.Image = null;
        this.btnLabelStyle.ImageSize = new System.Drawing.Size(0, 0);
        this.btnLabelStyle.Location = new System.Drawing.Point(0xbc, 0x37);
        this.btnLabelStyle.Name = "btnLabelStyle";
        this.btnLabelStyle.Locked = false;
        this.btnLabelStyle.Size = new Size(0xc6, 0x19);
        this.btnLabelStyle.TabIndex = 1;
        this.lblStyle.AutoSize = true;
        this.lblStyle.Location = new System.Drawing.Point(0xb9, 0x27);
        this.lblStyle.Name = "lblStyle";
        this.lblStyle.Size = new Size(0x21, 13);
        this.lblStyle.TabIndex = 0x97;
        this.lblStyle.Text = "Style:";
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(0x1ac, 450);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(0x4b, 0x17);
        this.btnCancel.TabIndex = 0x12;
        this.btnCancel.Text = "&Cancel";
        this.btnOK.Location = new System.Drawing.Point(0x15b, 450);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new Size(0x4b, 0x17);
        this.btnOK.TabIndex = 0x11;
        this.btnOK.Text = "&OK";
        this.btnTextColor.ArrowClickOptions = false;
        this.btnTextColor.ArrowWidth = 14;
        this.btnTextColor.SetSelectedColor(Color.Empty);
        this.btnTextColor.Location = new System.Drawing.Point(0x146, 0x163);
        this.btnTextColor.Name = "btnTextColor";
        this.btnTextColor.Size = new Size(0x5b, 0x19);
        this.btnTextColor.TabIndex = 3;
        this.btnTextColor.UseVisualStyleBackColor = false;
        this.lblFontColor.AutoSize = true;
        this.lblFontColor.Location = new System.Drawing.Point(0x143, 0x153);
        this.lblFontColor.Name = "lblFontColor";
        this.lblFontColor.Size = new Size(0x39, 13);
        this.lblFontColor.TabIndex = 0x9b;
        this.lblFontColor.Text = "Text color:";
        this.cmbFont.AutoSizeDropDown = true;
        this.cmbFont.DropDownWidth = 0x191;
        this.cmbFont.ListProperties.CheckBoxDataMember = "";
        this.cmbFont.ListProperties.DataSource = null;
        this.cmbFont.ListProperties.DisplayMember = "";
        this.cmbFont.Location = new System.Drawing.Point(0xbc, 0x127);
        this.cmbFont.Name = "cmbFont";
        this.cmbFont.Size = new Size(305, 0x19);
        this.cmbFont.TabIndex = 8;
        this.lblFont.AutoSize = true;
        this.lblFont.Location = new System.Drawing.Point(0xb9, 0x117);
        this.lblFont.Name = "lblFont";
        this.lblFont.Size = new Size(0x1f, 13);
        this.lblFont.TabIndex = 0x9d;
        this.lblFont.Text = "Font:";
        this.cmbFontSize.DefaultText = null;
        this.cmbFontSize.ListProperties.CheckBoxDataMember = "";
        this.cmbFontSize.ListProperties.DataSource = null;
        this.cmbFontSize.ListProperties.DisplayMember = "";
        this.cmbFontSize.Location = new System.Drawing.Point(0xbc, 0x163);
        this.cmbFontSize.Name = "cmbFontSize";
        this.cmbFontSize.SetDropDownOffset(0);
        this.cmbFontSize.Size = new Size(0x5b, 0x19);
        this.cmbFontSize.TabIndex = 9;
        this.lblFontSize.AutoSize = true;
        this.lblFontSize.Location = new System.Drawing.Point(0xb9, 0x153);
        this.lblFontSize.Name = "lblFontSize";
        this.lblFontSize.Size = new Size(0x34, 13);
        this.lblFontSize.TabIndex = 0x9f;
        this.lblFontSize.Text = "Font size:";
        this.lblTextColor.AutoSize = true;
        this.lblTextColor.Location = new System.Drawing.Point(0x13c, 0x11e);
        this.lblTextColor.Name = "lblTextColor";
        this.lblTextColor.Size = new Size(0x39, 13);
        this.lblTextColor.TabIndex = 0x9b;
        this.lblTextColor.Text = "Text color:";
        this.AcceptButton = this.btnOK;
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new Size(0x203, 0x1e5);
        base.Controls.Add(this.cmbFontSize);
        base.Controls.Add(this.lblFontSize);
        base.Controls.Add(this.cmbFont);
        base.Controls.Add(this.lblFont);
        base.Controls.Add(this.btnTextColor);
        base.Controls.Add(this.lblFontColor);
        base.Controls.Add(this.btnCancel);
        base.Controls.Add(this.btnOK);
        base.Controls.Add(this.btnLabelStyle);
        base.Controls.Add(this.lblStyle);
        base.Controls.Add(this.chkShadow);
        base.Controls.Add(this.btnBGColor);
        base.Controls.Add(this.lblBGColor);
        base.Controls.Add(this.lblBorderWidth);
        base.Controls.Add(this.barBorderWidth);
        base.Controls.Add(this.cmbBorderStyle);
        base.Controls.Add(this.btnBorderColor);
        base.Controls.Add(this.lblBorderStyle);
        base.Controls.Add(this.lblBorderColor);
        base.Controls.Add(this.pictureBox1);
        base.Name = "EditStyle";
        ((ISupportInitialize)this.pictureBox1).EndInit();
        ((ISupportInitialize)this.barBorderWidth).EndInit();
        base.ResumeLayout(false);
        base.PerformLayout();
    }

    private void BorderWidth_ValueChanged(object sender, EventArgs e)
    {
        // Trackbar positions 0 to 20 become style widths 0 to 400 in steps of 20; for example,
        // position 3 stores 60.
        this.style.borderWidth = this.barBorderWidth.TrackBarElement.Value * 20;
        this.UpdatePreview();
    }

    private void BorderStyle_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // The combo items are the enum names added in LoadControls, so the display text parses
            // back to a TBorderStyle. If parsing fails, the style stays unchanged.
            this.style.borderStyle = (TBorderStyle) Enum.Parse(typeof(TBorderStyle), this.cmbBorderStyle.DisplayText().ToString());
            this.UpdatePreview();
        }
        catch
        {
        }
    }

    private void UpdatePreview()
    {
        Graphics graphics = Graphics.FromImage(this.previewBitmap);
        // Clearing to transparent removes the previous drawing before the chosen shape renders, so
        // only the current style shows.
        graphics.Clear(Color.Transparent);
        // Styles with shape CalloutA use the arrow variant; every other shape previews as the
        // plain callout.
        CalloutShape shape = (this.style.GetShape() == TShape.CalloutA) ? this.calloutArrowShape : this.calloutShape;
        shape.ApplyStyle(this.style);
        shape.RenderObject(graphics, this.dpiScale);
        this.pictureBox1.Refresh();
    }

    private void LoadControls()
    {
        this.isLoading = true;
        try
        {
            this.cmbBorderStyle.items.Clear();
            this.cmbBorderStyle.items.AddTexts(Enum.GetNames(typeof(TBorderStyle)));
            this.cmbBorderStyle.DisplayText(this.style.borderStyle.ToString());
            this.btnLabelStyle.Tag = this.style.GetShape();
            this.btnLabelStyle.Text = this.style.GetDisplayName();
            this.btnLabelStyle.Refresh();
            this.btnBorderColor.SetSelectedColor(this.style.borderColor);
            // Integer division reverses the scale of 20: a stored width of 60 gives position 3,
            // while 10 and 59 truncate to 0 and 2.
            this.barBorderWidth.TrackBarElement.Value = this.style.borderWidth / 20;
            this.btnBGColor.SetSelectedColor(this.style.backColor);
            this.chkShadow.Checked = this.style.dropShadow;
            this.btnTextColor.SetSelectedColor(this.style.textColor);
            this.cmbFontSize.Items.Clear();
            this.cmbFontSize.Items.AddRange(new object[] { "7", "8", "9", "10", "11", "12", "14", "16", "18", "20", "22", "24", "26", "28", "36", "48", "72" });
            // Set while isLoading is true, so the size box's text-change handler does not rebuild
            // the font.
            this.cmbFontSize.Text = this.style.font.Size.ToString();
            this.cmbFont.DisplayStyle = FontDisplayStyle.FontType;
            this.cmbFont.AutoSizeDropDown = false;
            // The font name is matched without regard to case. A return on a match still runs the
            // finally block, and if nothing matches, no font is selected.
            string fontName = this.style.font.Name.ToLower();
            for (int i = 0; i < this.cmbFont.Items.Count; i++)
            {
                if (this.cmbFont.Items[i].ToString().ToLower() == fontName)
                {
                    this.cmbFont.SelectedIndex = i;
                    this.cmbFont.Refresh();
                    return;
                }
            }
        }
        finally
        {
            this.isLoading = false;
        }
    }

    private void BorderColor_Changed(object sender, EventArgs e)
    {
        this.style.borderColor = this.btnBorderColor.GetSelectedColor();
        this.UpdatePreview();
    }

    private void BackgroundColor_Changed(object sender, EventArgs e)
    {
        this.style.backColor = this.btnBGColor.GetSelectedColor();
        this.UpdatePreview();
    }

    private void TextColor_Changed(object sender, EventArgs e)
    {
        this.style.textColor = this.btnTextColor.GetSelectedColor();
        this.UpdatePreview();
    }
}
