/*
 * Dialog for the major-system line style: it edits the color, width, pen style and outline flag
 * stored on formMain.gclass1_0 and applies them to a vector layer's params section. The
 * constructor localizes and themes the controls. The Shown handler wires the width label and loads
 * the stored values. Apply writes the values back only when they differ, then restyles the layer
 * and refreshes the main window.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;

public class FormMajorProperties : Form
{
    /// <summary>
    /// Stored width equals trackbar value times this. For example, a stored 55 loads as 5 (integer
    /// division), and Apply saves 5 × 10 = 50.
    /// </summary>
    private const int WidthScale = 10;
    private FormMain formMain;
    /// <summary>
    /// Selects the XSection value ("STREET" or "IRREGULAR") used to filter the layer section.
    /// </summary>
    private bool isStreet;
    private IContainer components;
    private NButton btnDefault;
    private NButton btnCancel;
    private NButton btnOK;
    private ItemGridControl cmbStyle;
    private Label lblColor;
    private Label lblOutlineColor;
    private NColorButton btnColor;
    private Label lblSizeValue;
    private Label lblSize;
    private ClickJumpTrackBar barSize;
    private NCheckBox chkOutlines;

    public FormMajorProperties(FormMain mainForm, bool street)
    {
        Owner = (Form)mainForm;
        formMain = mainForm;
        isStreet = street;
        InitializeComponent();
        btnDefault.Text = Localizer2.GetLocalizedString("462");
        btnCancel.Text = Localizer2.GetLocalizedString("32");
        btnOK.Text = Localizer2.GetLocalizedString("31");
        cmbStyle.Tag = Localizer2.GetLocalizedString("276");
        lblColor.Text = Localizer2.GetLocalizedString("6758");
        lblOutlineColor.Text = Localizer2.GetLocalizedString("6759");
        lblSizeValue.Text = Localizer2.GetLocalizedString("109");
        lblSize.Text = Localizer2.GetLocalizedString("6760");
        chkOutlines.Tag = Localizer2.GetLocalizedString("281");
        chkOutlines.Text = Localizer2.GetLocalizedString("6761");
        this.Text = Localizer2.GetLocalizedString("6762");
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        Shown += new EventHandler(FormMajorProperties_Shown);
        AppHelpers.ResizeCheckAndRadioButtons(this);
        FormMain.ApplyButtonTheme(this);
    }

    private void FormMajorProperties_Shown(object sender, EventArgs e)
    {
        this.Refresh();
        // The handler is subscribed before LoadSettings, so setting Value there updates the label.
        // The Maximum of 100 replaces the designer's 20.
        barSize.TrackBarElement.ValueChanged += new EventHandler(UpdateSizeLabel);
        barSize.TrackBarElement.Maximum = 100;
        LoadSettings();
        // Called directly so the label is filled even when loading leaves the trackbar value
        // unchanged.
        UpdateSizeLabel(null, null);
    }

    private void UpdateSizeLabel(object sender, EventArgs e)
    {
        double size = barSize.TrackBarElement.Value;
        // The displayed width is half the trackbar value. For example, value 7 gives 3.5, then
        // 3.51, which rounds back to 3.5.
        size = size * 10.0 / 20.0;
        size += 0.01;
        size = Math.Round(size, 1);
        lblSizeValue.Text = string.Format(Localizer2.GetLocalizedString("6763"), size);
    }

    private void LoadSettings()
    {
        // The stored width is scaled down and clamped into the trackbar range before it is shown.
        int trackValue = formMain.gclass1_0.int_16;
        trackValue /= WidthScale;
        if (trackValue > barSize.TrackBarElement.Maximum)
        {
            trackValue = barSize.TrackBarElement.Maximum;
        }
        if (trackValue < barSize.TrackBarElement.Minimum)
        {
            trackValue = barSize.TrackBarElement.Minimum;
        }
        btnColor.Color = Color.FromArgb(formMain.gclass1_0.int_15);
        barSize.TrackBarElement.Value = trackValue;
        chkOutlines.Checked = formMain.gclass1_0.bool_5;
        BaseLayerProperties.PopulatePenStyles(formMain.gclass1_0.string_132, cmbStyle);
    }

    private void btnDefault_Click(object sender, EventArgs e)
    {
        // Default resets and reloads the stored settings but does not call ApplyLayerStyle, so the
        // layer is only restyled by a later Apply.
        formMain.gclass1_0.ResetDefaults();
        LoadSettings();
        formMain.gclass1_0.method_115();
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
        try
        {
            int argb = btnColor.Color.ToArgb();
            int width = barSize.TrackBarElement.Value * WidthScale;
            bool changed = false;
            string styleName = cmbStyle.Text;
            // Enum.Parse throws if the combo text is not a TGIS_PenStyle name. The catch below
            // then shows the error, nothing is written, and the dialog stays open.
            TGIS_PenStyle penStyle = (TGIS_PenStyle)Enum.Parse(typeof(TGIS_PenStyle), styleName);
            // The chain stops at the first difference, since a single difference is enough to save
            // all four values.
            if (argb != formMain.gclass1_0.int_15)
            {
                changed = true;
            }
            else if (width != formMain.gclass1_0.int_16)
            {
                changed = true;
            }
            else if (chkOutlines.Checked != formMain.gclass1_0.bool_5)
            {
                changed = true;
            }
            else if (!AppHelpers.EqualsIgnoreCaseTrimmed(styleName, formMain.gclass1_0.string_132))
            {
                changed = true;
            }
            if (changed)
            {
                formMain.gclass1_0.int_15 = argb;
                formMain.gclass1_0.bool_5 = chkOutlines.Checked;
                formMain.gclass1_0.string_132 = styleName;
                formMain.gclass1_0.int_16 = width;
                formMain.gclass1_0.method_115();
            }
            // The layer is restyled even when nothing changed.
            ApplyLayerStyle(isStreet);
            formMain.MapPanel.RefreshCommandStatesFromForm();
            formMain.RefreshViewer();
            Close();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// This method is static and reads settings from AppContext.MainForm rather than from a dialog
    /// instance, so it needs no open dialog. Any exception is swallowed, which can leave the
    /// section partly updated.
    /// </summary>
    internal static void ApplyLayerStyle(bool street)
    {
        try
        {
            string xSection;
            if (street)
            {
                xSection = "STREET";
            }
            else
            {
                xSection = "IRREGULAR";
            }
            FormMain mainForm = AppContext.MainForm;
            // The section is found or created by a filter such as TAG = '<MajorSystemTag>' AND
            // XSection = 'STREET' on the layer at AppConstants.ObjectTypeNames[5].
            TGIS_ParamsSectionVector section = VectorLayerExtensions.GetOrCreateParamsSection((TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]), string.Format("{0} = '{1}' AND {2} = '{3}'", new object[]
            {
                "TAG",
                FormCreateMajor.MajorSystemTag,
                "XSection",
                xSection
            }));
            section.Legend = Localizer2.GetLocalizedString("6764");
            section.Line.Color = ConversionExtensions.ToTatukColor(Color.FromArgb(mainForm.gclass1_0.int_15));
            // The outline checkbox maps to an outline width of 2, or 0 when it is cleared.
            if (mainForm.gclass1_0.bool_5)
            {
                section.Line.OutlineWidth = 2;
            }
            else
            {
                section.Line.OutlineWidth = 0;
            }
            section.Line.Width = mainForm.gclass1_0.int_16;
            section.Line.Style = (TGIS_PenStyle)Enum.Parse(typeof(TGIS_PenStyle), mainForm.gclass1_0.string_132);
        }
        catch
        {
        }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The texts and Tags set here are replaced by localized strings in the constructor.
    /// </summary>
    private void InitializeComponent()
    {
        btnDefault = new NButton();
        btnCancel = new NButton();
        btnOK = new NButton();
        cmbStyle = new ItemGridControl();
        lblColor = new Label();
        lblOutlineColor = new Label();
        btnColor = new NColorButton();
        lblSizeValue = new Label();
        lblSize = new Label();
        barSize = new ClickJumpTrackBar();
        chkOutlines = new NCheckBox();
        ((ISupportInitialize)barSize).BeginInit();
        SuspendLayout();
        btnDefault.Location = new Point(48, 156);
        btnDefault.Name = "btnDefault";
        btnDefault.Size = new Size(75, 23);
        btnDefault.TabIndex = 5;
        btnDefault.Text = "Default";
        btnDefault.Click += new EventHandler(btnDefault_Click);
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(210, 156);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(75, 23);
        btnCancel.TabIndex = 7;
        btnCancel.Text = "Cancel";
        btnCancel.Click += new EventHandler(btnCancel_Click);
        btnOK.Location = new Point(129, 156);
        btnOK.Name = "btnOK";
        btnOK.Size = new Size(75, 23);
        btnOK.TabIndex = 6;
        btnOK.Text = "Apply";
        btnOK.Click += new EventHandler(btnOK_Click);
        cmbStyle.Location = new Point(123, 87);
        cmbStyle.Name = "cmbStyle";
        cmbStyle.Size = new Size(157, 21);
        cmbStyle.TabIndex = 3;
        cmbStyle.Tag = "Nodes";
        lblColor.AutoSize = true;
        lblColor.Location = new Point(35, 31);
        lblColor.Name = "lblColor";
        lblColor.Size = new Size(56, 13);
        lblColor.TabIndex = 149;
        lblColor.Text = "Line color:";
        lblOutlineColor.AutoSize = true;
        lblOutlineColor.Location = new Point(35, 89);
        lblOutlineColor.Name = "lblOutlineColor";
        lblOutlineColor.Size = new Size(54, 13);
        lblOutlineColor.TabIndex = 150;
        lblOutlineColor.Text = "Line style:";
        btnColor.ArrowClickOptions = false;
        btnColor.ArrowWidth = 14;
        btnColor.ButtonProperties.ShowFocusRect = true;
        btnColor.Location = new Point(123, 26);
        btnColor.Name = "btnColor";
        btnColor.Size = new Size(71, 23);
        btnColor.TabIndex = 1;
        btnColor.UseVisualStyleBackColor = false;
        lblSizeValue.AutoSize = true;
        lblSizeValue.Location = new Point(251, 59);
        lblSizeValue.Name = "lblSizeValue";
        lblSizeValue.Size = new Size(33, 13);
        lblSizeValue.TabIndex = 148;
        lblSizeValue.Text = "value";
        lblSize.AutoSize = true;
        lblSize.Location = new Point(35, 59);
        lblSize.Name = "lblSize";
        lblSize.Size = new Size(58, 13);
        lblSize.TabIndex = 147;
        lblSize.Text = "Line width:";
        barSize.Location = new Point(112, 53);
        barSize.Name = "barSize";
        barSize.Size = new Size(133, 28);
        barSize.TabIndex = 2;
        barSize.Text = "nTrackBar2";
        barSize.TrackBarElement.Maximum = 20;
        barSize.TrackBarElement.ThumbSize = new NSize(9f, 17f);
        barSize.TrackBarElement.TickInfo = new NTickInfo(3, 1, TickStyle.None);
        chkOutlines.ButtonProperties.BorderOffset = 2;
        chkOutlines.Location = new Point(123, 117);
        chkOutlines.Name = "chkOutlines";
        chkOutlines.Size = new Size(158, 19);
        chkOutlines.TabIndex = 4;
        chkOutlines.Tag = "Links";
        chkOutlines.Text = "Outline";
        AcceptButton = btnOK;
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(333, 191);
        Controls.Add(cmbStyle);
        Controls.Add(lblColor);
        Controls.Add(lblOutlineColor);
        Controls.Add(btnColor);
        Controls.Add(lblSizeValue);
        Controls.Add(lblSize);
        Controls.Add(barSize);
        Controls.Add(chkOutlines);
        Controls.Add(btnDefault);
        Controls.Add(btnCancel);
        Controls.Add(btnOK);
        FormBorderStyle = FormBorderStyle.Fixed3D;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FormMajorProperties";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Major System Properties";
        ((ISupportInitialize)barSize).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
