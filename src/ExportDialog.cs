/*
 * Collects the width and height for an image export, either in pixels or in a physical unit
 * (millimetres or inches), and records whether the user confirmed. The constructor prefills both
 * boxes from the registry, falling back to the graph's size rounded down to a multiple of ten. It
 * also fixes the mode: pixels, or a choice of millimetres or inches. While "constrain proportions"
 * is checked, editing one box rewrites the other from the graph's aspect ratio, using updatingText
 * to stop the two TextChanged handlers from triggering each other. btnExport_Click validates the
 * values, converts physical sizes to hundredths of a millimetre into exportWidth/exportHeight,
 * saves what was typed, and closes, after which FormClosing turns exportConfirmed into the
 * DialogResult.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class ExportDialog : Form {
    private FormMain formMain;
    /// <summary>
    /// Set only by btnExport_Click. Closing by Cancel, Escape or the title bar leaves it false, so
    /// FormClosing reports Cancel.
    /// </summary>
    private bool exportConfirmed;
    /// <summary>
    /// Reentrancy guard shared by both TextChanged handlers. It is true only while one handler
    /// writes into the other box.
    /// </summary>
    private bool updatingText; // for constraining proportions
    /// <summary>
    /// Holds pixels in pixel mode, otherwise hundredths of a millimetre. It is meaningful only
    /// after a confirmed export.
    /// </summary>
    internal int exportWidth; // Width
    internal int exportHeight; // Height
    private IContainer components;
    private Label lbl1;
    private Label lbl2;
    private Label label7;
    private NCheckBox chkProportion;
    private Label label3;
    private CaptionTextBox txtHeight;
    private CaptionTextBox txtWidth;
    private Label label2;
    private NButton btnExport;
    private NButton btnCancel;
    private NRadioButton optPixel;
    private Label label1;
    private NRadioButton optInches;
    private NRadioButton optMillimeter;

    #region "Windows Generated Code "


    public ExportDialog(FormMain mainForm, bool usePhysicalUnits) {
        // This call is required by the Windows Form Designer.
        InitializeComponent();
        //Translate
        lbl1.Text = Localizer2.GetLocalizedString("991");
        lbl2.Text = Localizer2.GetLocalizedString("991");
        label7.Text = Localizer2.GetLocalizedString("4866");
        chkProportion.Text = Localizer2.GetLocalizedString("4867");
        label3.Text = Localizer2.GetLocalizedString("1159") + AppConstants.ColonSeparator();
        label2.Text = Localizer2.GetLocalizedString("3103") + AppConstants.ColonSeparator();
        btnExport.Text = Localizer2.GetLocalizedString("165");
        btnCancel.Text = Localizer2.GetLocalizedString("32");
        optPixel.Text = Localizer2.GetLocalizedString("991");
        label1.Text = Localizer2.GetLocalizedString("3191") + AppConstants.ColonSeparator();
        optInches.Text = Localizer2.GetLocalizedString("4869");
        optMillimeter.Text = Localizer2.GetLocalizedString("4870");
        this.Text = Localizer2.GetLocalizedString("173");
        //****end
        formMain = mainForm;
        Owner = mainForm;
        exportConfirmed = false;
        this.FormClosing += ExportDialog_FormClosing;

        AppHelpers.ResizeCheckAndRadioButtons(this);
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
        txtHeight.KeyPress += AppHelpers.HandleIntegerKeyPress;
        txtWidth.KeyPress += AppHelpers.HandleIntegerKeyPress;

        FormMain.ApplyButtonTheme(this);

        // Default when the registry has no stored value, for example a graph width of 437 gives
        // 430.
        int stdWidth = mainForm.Graph.Graph.Width / 10 * 10;
        int value = AppHelpers.ReadRegistryInt("Graph", "General", "Image Width", stdWidth);
        txtWidth.Text = value.ToString();

        int stdHeight = mainForm.Graph.Graph.Height / 10 * 10;
        int height = AppHelpers.ReadRegistryInt("Graph", "General", "Image Height", stdHeight);
        txtHeight.Text = height.ToString();

        // These handlers are attached only after the initial values are filled in, so prefilling
        // runs no proportion logic.
        txtHeight.TextChanged += this.txtHeight_TextChanged;
        txtWidth.TextChanged += this.txtWidth_TextChanged;

        // btnExport_Click later tests optPixel.Enabled to detect this mode. The unit handler is
        // attached before a radio is checked, so the unit labels update right away. Any stored
        // unit other than "mm" selects inches.
        if (usePhysicalUnits) {
            optPixel.Enabled = false;
            optMillimeter.CheckedChanged += this.optInches_CheckedChanged;
            optInches.CheckedChanged += this.optInches_CheckedChanged;
            if ((AppHelpers.ReadRegistryString("Graph", "General", "Image Units", "mm") == "mm")) {
                optMillimeter.Checked = true;
            } else {
                optInches.Checked = true;
            }
        } else {
            optPixel.Checked = true;
            optMillimeter.Enabled = false;
            optInches.Enabled = false;
        }
    }

    /// <summary>
    /// Shared by both physical-unit radios. It shows the selected unit name on both size labels.
    /// </summary>
    private void optInches_CheckedChanged(object sender, EventArgs e) {
        if (optMillimeter.Checked) {
            lbl1.Text = Localizer2.GetLocalizedString("4870");
            lbl2.Text = lbl1.Text;
        } else {
            lbl1.Text = Localizer2.GetLocalizedString("4869");
            lbl2.Text = lbl1.Text;
        }
    }

    private void txtHeight_TextChanged(object sender, EventArgs e) {

        // No event handling during loop
        if (this.updatingText) {
            return;
        }

        if (chkProportion.Checked) {
            // Convert to integer
            int height = AppHelpers.ToIntOrZero(txtHeight.Text);
            if (height <= 0) {
                // Ignore
                return;
            }

            // Calculate new width
            int newWidth = height * this.formMain.Graph.Width / this.formMain.Graph.Height;

            // Update textbox without triggering event
            this.updatingText = true;
            txtWidth.Text = newWidth.ToString();
            this.updatingText = false;
        }
    }

    private void txtWidth_TextChanged(object sender, EventArgs e) {
        // No event handling during loop
        if (this.updatingText) {
            return;
        }

        if (chkProportion.Checked) {
            // Convert to integer
            int width = AppHelpers.ToIntOrZero(txtWidth.Text);
            if (width <= 0) {
                // Ignore
                return;
            }

            // Calculate new height
            int newHeight = width * this.formMain.Graph.Height / this.formMain.Graph.Width;

            // Update textbox without triggering event
            this.updatingText = true;
            txtHeight.Text = newHeight.ToString();
            this.updatingText = false;
        }
    }

    private void ExportDialog_FormClosing(object sender, FormClosingEventArgs e) {
        if (this.exportConfirmed) {
            DialogResult = DialogResult.OK;
        } else {
            DialogResult = DialogResult.Cancel;
        }
    }

    /// <summary>
    /// Handles the Click action event for the btnExport object.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void btnExport_Click(object sender, EventArgs e) {
        // Test first
        this.exportWidth = AppHelpers.ToIntOrZero(txtWidth.Text);
        this.exportHeight = AppHelpers.ToIntOrZero(txtHeight.Text);
        var enteredWidth = exportWidth;
        var enteredHeight = exportHeight;
        // To hundredths of a millimeter for saving
        if (!optPixel.Enabled) {
            if (optInches.Checked) {
                exportWidth = (int)(exportWidth * 25.4);
                exportHeight = (int)(exportHeight * 25.4);
            }

            exportWidth *= 100;
            exportHeight *= 100;
        }

        // Check for a minimum value
        if (this.exportWidth < 10) {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("172"), MessageBoxIcon.Hand);
            txtWidth.Focus();
            txtWidth.SelectAll();
            return;
        }
        // Check for a minimum value
        if (this.exportHeight < 10) {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("172"), MessageBoxIcon.Hand);
            txtHeight.Focus();
            txtHeight.SelectAll();
            return;
        }

        AppHelpers.WriteRegistryInt("Graph", "General", "Image Width", enteredWidth);
        AppHelpers.WriteRegistryInt("Graph", "General", "Image Height", enteredHeight);

        // Pixel mode also stores "mm", because optInches is unchecked there.
        string units = optInches.Checked ? "in" : "mm";
        AppHelpers.WriteRegistryString("Graph", "General", "Image Units", units);

        // The flag must be set before Close, because FormClosing reads it to return OK.
        this.exportConfirmed = true;
        Close();
    }

    #region "Windows Form Designer generated code "
    protected override void Dispose(bool disposing) {
        if (disposing && (components != null)) {
            components.Dispose();
        }
        base.Dispose(disposing);

    }

    /// <summary>
    /// This is designer layout. Export is wired to its click handler here, while Cancel closes
    /// through its DialogResult and CancelButton. AcceptButton lets Enter run btnExport_Click.
    /// </summary>
    private void InitializeComponent() {
        lbl1 = new Label();
        lbl2 = new Label();
        label7 = new Label();
        chkProportion = new NCheckBox();
        label3 = new Label();
        txtHeight = new CaptionTextBox();
        txtWidth = new CaptionTextBox();
        label2 = new Label();
        btnExport = new NButton();
        btnCancel = new NButton();
        optPixel = new NRadioButton();
        label1 = new Label();
        optInches = new NRadioButton();
        optMillimeter = new NRadioButton();
        this.SuspendLayout();
        //
        // lbl1
        //
        lbl1.AutoSize = true;
        lbl1.Location = new Point(196, 125);
        lbl1.Name = "lbl1";
        lbl1.Size = new Size(33, 13);
        lbl1.TabIndex = 38;
        lbl1.Text = "pixels";
        //
        // lbl2
        //
        lbl2.AutoSize = true;
        lbl2.Location = new Point(196, 150);
        lbl2.Name = "lbl2";
        lbl2.Size = new Size(33, 13);
        lbl2.TabIndex = 37;
        lbl2.Text = "pixels";
        //
        // label7
        //
        label7.AutoSize = true;
        label7.Location = new Point(24, 104);
        label7.Name = "label7";
        label7.Size = new Size(60, 13);
        label7.TabIndex = 36;
        label7.Text = "Image size:";
        //
        // chkProportion
        //
        chkProportion.ButtonProperties.BorderOffset = 2;
        chkProportion.Location = new Point(67, 173);
        chkProportion.Name = "chkProportion";
        chkProportion.Size = new Size(193, 17);
        chkProportion.TabIndex = 3;
        chkProportion.Text = "Constrain proportions";
        //
        // label3
        //
        label3.AutoSize = true;
        label3.Location = new Point(64, 125);
        label3.Name = "label3";
        label3.Size = new Size(38, 13);
        label3.TabIndex = 32;
        label3.Text = "Width:";
        //
        // txtHeight
        //
        txtHeight.InputMode = TextBoxInputMode.Numeric;
        txtHeight.Location = new Point(115, 149);
        txtHeight.Name = "txtHeight";
        txtHeight.Size = new Size(75, 18);
        txtHeight.TabIndex = 2;
        //
        // txtWidth
        //
        txtWidth.InputMode = TextBoxInputMode.Numeric;
        txtWidth.Location = new Point(115, 125);
        txtWidth.Name = "txtWidth";
        txtWidth.Size = new Size(75, 18);
        txtWidth.TabIndex = 1;
        //
        // label2
        //
        label2.AutoSize = true;
        label2.Location = new Point(64, 150);
        label2.Name = "label2";
        label2.Size = new Size(41, 13);
        label2.TabIndex = 31;
        label2.Text = "Height:";
        //
        // btnExport
        //
        btnExport.Location = new Point(77, 202);
        btnExport.Name = "btnExport";
        btnExport.Size = new Size(75, 23);
        btnExport.TabIndex = 5;
        btnExport.Text = "Export";
        btnExport.Click += this.btnExport_Click;
        //
        // btnCancel
        //
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(158, 202);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(75, 23);
        btnCancel.TabIndex = 6;
        btnCancel.Text = "Cancel";
        //
        // optPixel
        //
        optPixel.ButtonProperties.BorderOffset = 2;
        optPixel.Location = new Point(67, 35);
        optPixel.Name = "optPixel";
        optPixel.Size = new Size(104, 17);
        optPixel.TabIndex = 39;
        optPixel.Text = "pixels";
        //
        // label1
        //
        label1.AutoSize = true;
        label1.Location = new Point(24, 19);
        label1.Name = "label1";
        label1.Size = new Size(34, 13);
        label1.TabIndex = 40;
        label1.Text = "Units:";
        //
        // optInches
        //
        optInches.ButtonProperties.BorderOffset = 2;
        optInches.Location = new Point(67, 81);
        optInches.Name = "optInches";
        optInches.Size = new Size(104, 17);
        optInches.TabIndex = 41;
        optInches.Text = "inches";
        //
        // optMillimeter
        //
        optMillimeter.ButtonProperties.BorderOffset = 2;
        optMillimeter.Location = new Point(67, 58);
        optMillimeter.Name = "optMillimeter";
        optMillimeter.Size = new Size(104, 17);
        optMillimeter.TabIndex = 42;
        optMillimeter.Text = "millimeters";
        //
        // ExportDialog
        //
        AcceptButton = btnExport;
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(313, 241);
        this.Controls.Add(optMillimeter);
        this.Controls.Add(optInches);
        this.Controls.Add(label1);
        this.Controls.Add(optPixel);
        this.Controls.Add(btnExport);
        this.Controls.Add(btnCancel);
        this.Controls.Add(lbl1);
        this.Controls.Add(lbl2);
        this.Controls.Add(label7);
        this.Controls.Add(chkProportion);
        this.Controls.Add(label3);
        this.Controls.Add(txtHeight);
        this.Controls.Add(txtWidth);
        this.Controls.Add(label2);
        FormBorderStyle = FormBorderStyle.Fixed3D;
        MaximizeBox = false;
        MinimizeBox = false;
        this.Name = "FormExport";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Export to Image";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    #endregion
    #endregion
}
