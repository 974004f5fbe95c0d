/*
 * A dialog that edits how a radar vector layer is drawn and how transparent it is. On load it
 * fills the mode combo and picks the current mode by inspecting the layer's parameter sections. It
 * also seeds the transparency slider from the layer. Apply rebuilds the sections for the chosen
 * mode, copies the slider value to the layer, redraws the main viewer and writes the layer's
 * properties file. Advanced opens the library's full layer dialog and re-detects the mode
 * afterwards.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public class RadarLayerPropertiesForm : Form
{
    private const int RenderModeRainfall = 0;
    private const int RenderModeClasses = 1;
    private const int RenderModeCustom = 2;
    private FormMain formMain;
    private TGIS_LayerVector layer;
    private string layerFileName;
    private IContainer components = null;
    private Label lblRenderExp;
    private ComboBoxWithDefaultText cmbRenderExp;
    private NButton btnApply;
    private NButton btnAdvance;
    private NButton btnClose;
    private ClickJumpTrackBar barTransparency;
    private Label label1;
    private Label lblValue;
    /// <summary>
    /// The order must match the combo indices used by btnApply_Click and UpdateRenderSelection: 0
    /// rebuilds with ApplyRainfallRendering, 1 with ApplyClassRendering, and 2 leaves the layer's
    /// sections as they are.
    /// </summary>
    private readonly string[] renderModeNames = new string[] { Localizer2.GetLocalizedString("2179"), Localizer2.GetLocalizedString("3264"), Localizer2.GetLocalizedString("110") };

    public RadarLayerPropertiesForm(FormMain mainForm, TGIS_LayerVector layerVector, string fileName)
    {
        this.layer = layerVector;
        this.layerFileName = fileName;
        this.Owner = mainForm;
        this.formMain = mainForm;
        this.InitializeComponent();
        // This runs after InitializeComponent so the localized texts replace the designer's
        // literal ones; lblValue gets a placeholder that the Load handler overwrites with the
        // percentage.
        this.lblRenderExp.Text = Localizer2.GetLocalizedString("7515");
        this.btnApply.Text = Localizer2.GetLocalizedString("7516");
        this.btnAdvance.Text = Localizer2.GetLocalizedString("7517");
        this.btnClose.Text = Localizer2.GetLocalizedString("168");
        this.label1.Text = Localizer2.GetLocalizedString("7518");
        this.lblValue.Text = Localizer2.GetLocalizedString("109");
        this.Text = Localizer2.GetLocalizedString("7519");
        FormMain.ApplyButtonTheme(this);
    }

    private void btnAdvance_Click(object sender, EventArgs e)
    {
        // The advanced dialog may rewrite the sections, so the combo is re-detected unless the
        // user cancelled. A new, unattached legend control is passed in.
        if (TGIS_ControlLegendForm.ShowLayerProperties(this.layer, new TGIS_ControlLegend()) != DialogResult.Cancel)
        {
            this.UpdateRenderSelection();
        }
    }

    private void btnApply_Click(object sender, EventArgs e)
    {
        try
        {
            AppHelpers.ShowWaitCursor();
            // Index 2 builds no sections, so Apply then only changes transparency and saves,
            // keeping whatever was set through Advanced.
            if (this.cmbRenderExp.SelectedIndex == 0)
            {
                this.ApplyRainfallRendering();
            }
            else if (this.cmbRenderExp.SelectedIndex == 1)
            {
                this.ApplyClassRendering();
            }
            // Transparency is written in every mode; the slider is limited to 0..100.
            this.layer.Transparency = this.barTransparency.TrackBarElement.Value;
            this.formMain.RefreshViewer();
            // The save comes after the redraw; if it throws, the finally block still restores the
            // cursor and the exception propagates.
            ProjectFile.WriteLayerPropertiesFile(this.layer, this.layerFileName);
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
        this.Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void RadarLayerPropertiesForm_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        // Items must exist before UpdateRenderSelection sets SelectedIndex to 0, 1 or 2.
        this.cmbRenderExp.AddItems(this.renderModeNames);
        this.UpdateRenderSelection();
        this.barTransparency.TrackBarElement.Maximum = 100;
        this.barTransparency.TrackBarElement.LargeChange = 10;
        this.barTransparency.TrackBarElement.SmallChange = 5;
        // The value is set before the handler is attached below, so this initial value does not
        // raise barTransparency_Changed; the label is filled directly instead. For example, layer
        // transparency 40 shows "40 %".
        this.barTransparency.TrackBarElement.Value = this.layer.Transparency;
        this.lblValue.Text = string.Format("{0} %", this.barTransparency.TrackBarElement.Value);
        this.barTransparency.TrackBarElement.ValueChanged += new EventHandler(this.barTransparency_Changed);
    }

    private void InitializeComponent()
    {
        this.lblRenderExp = new Label();
        this.cmbRenderExp = new ComboBoxWithDefaultText();
        this.btnApply = new NButton();
        this.btnAdvance = new NButton();
        this.btnClose = new NButton();
        this.barTransparency = new ClickJumpTrackBar();
        this.label1 = new Label();
        this.lblValue = new Label();
        ((ISupportInitialize) this.barTransparency).BeginInit();
        base.SuspendLayout();
        this.lblRenderExp.AutoSize = true;
        this.lblRenderExp.Location = new System.Drawing.Point(0x2b, 0x15);
        this.lblRenderExp.Name = "lblRenderExp";
        this.lblRenderExp.Size = new Size(60, 13);
        this.lblRenderExp.TabIndex = 0x5f;
        this.lblRenderExp.Text = "Render on:";
        this.cmbRenderExp.ListProperties.ColumnOnLeft = false;
        this.cmbRenderExp.Location = new System.Drawing.Point(0x75, 0x12);
        this.cmbRenderExp.Name = "cmbRenderExp";
        this.cmbRenderExp.Size = new Size(150, 0x15);
        this.cmbRenderExp.TabIndex = 1;
        this.btnApply.Location = new System.Drawing.Point(0x8a, 0x5b);
        this.btnApply.Name = "btnApply";
        this.btnApply.Size = new Size(0x4b, 0x17);
        this.btnApply.TabIndex = 4;
        this.btnApply.Text = "A&pply";
        this.btnApply.UseVisualStyleBackColor = false;
        this.btnApply.Click += new EventHandler(this.btnApply_Click);
        this.btnAdvance.Location = new System.Drawing.Point(0x39, 0x5b);
        this.btnAdvance.Name = "btnAdvance";
        this.btnAdvance.Size = new Size(0x4b, 0x17);
        this.btnAdvance.TabIndex = 3;
        this.btnAdvance.Text = "&Advanced...";
        this.btnAdvance.UseVisualStyleBackColor = false;
        this.btnAdvance.Click += new EventHandler(this.btnAdvance_Click);
        this.btnClose.DialogResult = DialogResult.Cancel;
        this.btnClose.Location = new System.Drawing.Point(0xdb, 0x5b);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new Size(0x4b, 0x17);
        this.btnClose.TabIndex = 5;
        this.btnClose.Text = "&Close";
        this.btnClose.UseVisualStyleBackColor = false;
        this.btnClose.Click += new EventHandler(this.btnClose_Click);
        this.barTransparency.Location = new System.Drawing.Point(0x6a, 0x31);
        this.barTransparency.Name = "barTransparency";
        this.barTransparency.Size = new Size(0x85, 0x1c);
        this.barTransparency.TabIndex = 2;
        this.barTransparency.Text = "nTrackBar1";
        this.barTransparency.TrackBarElement.Maximum = 100;
        this.barTransparency.TrackBarElement.SmallChange = 5;
        this.barTransparency.TrackBarElement.ThumbSize = new Nevron.GraphicsCore.NSize(9, 17);
        this.barTransparency.TrackBarElement.TickInfo = new Nevron.UI.NTickInfo(3, 5, TickStyle.None);
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(0x1c, 0x38);
        this.label1.Name = "label1";
        this.label1.Size = new Size(0x4b, 13);
        this.label1.TabIndex = 0x89;
        this.label1.Text = "Transparency:";
        this.lblValue.AutoSize = true;
        this.lblValue.Location = new System.Drawing.Point(0xf5, 0x38);
        this.lblValue.Name = "lblValue";
        this.lblValue.Size = new Size(0x21, 13);
        this.lblValue.TabIndex = 0x8a;
        this.lblValue.Text = "value";
        base.AcceptButton = this.btnApply;
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.CancelButton = this.btnClose;
        base.ClientSize = new Size(0x132, 0x7e);
        base.Controls.Add(this.barTransparency);
        base.Controls.Add(this.label1);
        base.Controls.Add(this.lblValue);
        base.Controls.Add(this.btnApply);
        base.Controls.Add(this.btnAdvance);
        base.Controls.Add(this.btnClose);
        base.Controls.Add(this.lblRenderExp);
        base.Controls.Add(this.cmbRenderExp);
        base.FormBorderStyle = FormBorderStyle.Fixed3D;
        base.MaximizeBox = false;
        base.MinimizeBox = false;
        base.Name = "FormProperties";
        base.ShowIcon = false;
        base.ShowInTaskbar = false;
        base.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Radar Layer Properties";
        base.Load += new EventHandler(this.RadarLayerPropertiesForm_Load);
        ((ISupportInitialize) this.barTransparency).EndInit();
        base.ResumeLayout(false);
        base.PerformLayout();
    }

    /// <summary>
    /// After Clear, index 0 is written through Params, and each later index adds a section that is
    /// then fetched with get_Items(i). The layer ends with one section per entry in LabelColors,
    /// which is the count IsClassRendering checks. Nulling Render.Expression keeps a value-driven
    /// render from replacing each section's fixed colour.
    /// </summary>
    private void ApplyClassRendering()
    {
        this.layer.ParamsList.Clear();
        for (int i = 0; i < RadarDataManager.LabelColors.Length; i++)
        {
            if (i == 0)
            {
                this.layer.Params.Query = RadarDataManager.ColorIndexCommands[i];
                this.layer.Params.Legend = RadarDataManager.ColorIndexCommands[i];
                this.layer.Params.Area.Color = ConversionExtensions.ToTatukColor(RadarDataManager.LabelColors[i]);
                this.layer.Params.Area.ShowLegend = true;
                this.layer.Params.Area.OutlineWidth = 0;
                this.layer.Params.Render.Expression = null;
            }
            else
            {
                this.layer.ParamsList.Add();
                TGIS_ParamsSectionVector items = (TGIS_ParamsSectionVector) this.layer.ParamsList.get_Items(i);
                items.Query = RadarDataManager.ColorIndexCommands[i];
                items.Legend = RadarDataManager.ColorIndexCommands[i];
                items.Area.Color = ConversionExtensions.ToTatukColor(RadarDataManager.LabelColors[i]);
                items.Area.ShowLegend = true;
                items.Area.OutlineWidth = 0;
                items.Render.Expression = null;
            }
        }
    }

    /// <summary>
    /// This leaves one section driven by the Rainfall field, with two ranges: 75..1600 maps blue to
    /// red, and 0.04..75 maps light cyan to blue. Nulling Query and Legend makes the section match
    /// every feature. The RenderColor fill makes the area colour follow these Render settings.
    /// </summary>
    private void ApplyRainfallRendering()
    {
        this.layer.ParamsList.Clear();
        this.layer.Params.Render.ColorDefault = TGIS_Color.White;
        this.layer.Params.Render.EndColor = TGIS_Color.Red;
        this.layer.Params.Render.EndColorEx = TGIS_Color.Blue;
        this.layer.Params.Render.EndSize = 480;
        this.layer.Params.Render.EndSizeEx = 480;
        this.layer.Params.Render.Expression = "Rainfall";
        this.layer.Params.Render.MaxVal = 1600.0;
        this.layer.Params.Render.MaxValEx = 75.0;
        this.layer.Params.Render.MinVal = 75.0;
        this.layer.Params.Render.MinValEx = 0.04;
        this.layer.Params.Render.Round = 0;
        this.layer.Params.Render.SizeDefault = 120;
        this.layer.Params.Render.StartColor = TGIS_Color.Blue;
        this.layer.Params.Render.StartColorEx = TGIS_Color.FromRGB(0xc4, 0xff, 0xff);
        this.layer.Params.Render.StartSize = 2;
        this.layer.Params.Render.StartSizeEx = 2;
        this.layer.Params.Render.Zones = -5;
        this.layer.Params.Render.ZonesEx = -5;
        this.layer.Params.Area.OutlineWidth = 0;
        this.layer.Params.Query = null;
        this.layer.Params.Legend = null;
        this.layer.Params.Area.Color = TGIS_Color.RenderColor;
    }

    /// <summary>
    /// Rainfall is tested first, then the class layout; anything else counts as custom.
    /// </summary>
    private void UpdateRenderSelection()
    {
        if (RadarDataManager.IsDefaultRainfallLayer(this.layer))
        {
            this.cmbRenderExp.SelectedIndex = 0;
        }
        else if (IsClassRendering(this.layer))
        {
            this.cmbRenderExp.SelectedIndex = 1;
        }
        else
        {
            this.cmbRenderExp.SelectedIndex = 2;
        }
    }

    /// <summary>
    /// A null layer returns false. The section count must equal the number of label colours. Each
    /// section's Query must match its command, and its colour must match by ARGB. Legend and
    /// outline are not compared. For example, recolouring one class in Advanced makes this return
    /// false, so the combo shows custom.
    /// </summary>
    public static bool IsClassRendering(TGIS_LayerVector layerVector)
    {
        if (layerVector == null)
        {
            return false;
        }
        if (layerVector.ParamsList.Count != RadarDataManager.LabelColors.Length)
        {
            return false;
        }
        for (int i = 0; i < RadarDataManager.LabelColors.Length; i++)
        {
            TGIS_ParamsSectionVector items = (TGIS_ParamsSectionVector) layerVector.ParamsList.get_Items(i);
            if (items.Query != RadarDataManager.ColorIndexCommands[i])
            {
                return false;
            }
            if (!AppHelpers.SameArgbColor(ConversionExtensions.ToDrawingColor(items.Area.Color), RadarDataManager.LabelColors[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// This only updates the label; the layer changes only when Apply is pressed.
    /// </summary>
    private void barTransparency_Changed(object sender, EventArgs e)
    {
        this.lblValue.Text = $"{this.barTransparency.TrackBarElement.Value} %";
    }
}
