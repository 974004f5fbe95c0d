using Nevron.UI.WinForm.Controls;
using System.Drawing;
using System.Windows.Forms;

partial class FormDEM2Polygons
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;


    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    private void InitializeComponent()
    {
        this.txtTolerance = new CaptionTextBox();
        this.lblTolerance = new System.Windows.Forms.Label();
        this.cmbPolygonsLyr = new ItemGridControl();
        this.chkDeleteExistingPolygons = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.btnCreate = new Nevron.UI.WinForm.Controls.NButton();
        this.barDEM = new StyledToolbar();
        this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.lblPolygons = new System.Windows.Forms.Label();
        this.cmbElev = new ItemGridControl();
        this.lblTitle = new System.Windows.Forms.Label();
        this.lblNote = new System.Windows.Forms.Label();
        this.cmbDEM = new ItemGridControl();
        this.lblDEMLayer = new System.Windows.Forms.Label();
        this.pageCommandOne = new Nevron.UI.WinForm.Controls.NCommand();
        this.barPolygon = new StyledToolbar();
        this.lblElev = new System.Windows.Forms.Label();
        this.chkSplit = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.chkIgoreNoData = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.lblMaxValue = new System.Windows.Forms.Label();
        this.lblMax = new System.Windows.Forms.Label();
        this.lblMinValue = new System.Windows.Forms.Label();
        this.lblMin = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // txtTolerance
        // 
        this.txtTolerance.Caption = null;
        this.txtTolerance.SetPasteFilterEnabled(false);
        this.txtTolerance.Location = new System.Drawing.Point(172, 163);
        this.txtTolerance.Name = "txtTolerance";
        this.txtTolerance.Size = new System.Drawing.Size(123, 21);
        this.txtTolerance.TabIndex = 6;
        // 
        // lblTolerance
        // 
        this.lblTolerance.AutoSize = true;
        this.lblTolerance.Location = new System.Drawing.Point(29, 166);
        this.lblTolerance.Name = "lblTolerance";
        this.lblTolerance.Size = new System.Drawing.Size(49, 13);
        this.lblTolerance.TabIndex = 74;
        this.lblTolerance.Text = "Save as:";
        // 
        // cmbPolygonsLyr
        // 
        this.cmbPolygonsLyr.IsHighlighted(false);
        this.cmbPolygonsLyr.HighlightColor(System.Drawing.Color.White);
        this.cmbPolygonsLyr.Caption(null);
        this.cmbPolygonsLyr.PopupWidth(308);
        this.cmbPolygonsLyr.IsActive(true);
        this.cmbPolygonsLyr.Location = new System.Drawing.Point(172, 103);
        this.cmbPolygonsLyr.Name = "cmbPolygonsLyr";
        this.cmbPolygonsLyr.Size = new System.Drawing.Size(308, 21);
        this.cmbPolygonsLyr.TabIndex = 2;
        // 
        // chkDeleteExistingPolygons
        // 
        this.chkDeleteExistingPolygons.ButtonProperties.BorderOffset = 2;
        this.chkDeleteExistingPolygons.Location = new System.Drawing.Point(170, 257);
        this.chkDeleteExistingPolygons.Name = "chkDeleteExistingPolygons";
        this.chkDeleteExistingPolygons.Size = new System.Drawing.Size(274, 17);
        this.chkDeleteExistingPolygons.TabIndex = 9;
        this.chkDeleteExistingPolygons.Text = "Selected points only";
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(489, 280);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 18;
        this.btnCancel.Text = "&Cancel";
        // 
        // btnCreate
        // 
        this.btnCreate.Location = new System.Drawing.Point(408, 280);
        this.btnCreate.Name = "btnCreate";
        this.btnCreate.Size = new System.Drawing.Size(75, 23);
        this.btnCreate.TabIndex = 17;
        this.btnCreate.Text = "&Analyze...";
        // 
        // barDEM
        // 
        this.barDEM.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Office2007;
        this.barDEM.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
        this.optionsPopupCommand});
        this.barDEM.HasGripper = false;
        this.barDEM.Location = new System.Drawing.Point(486, 71);
        this.barDEM.Name = "barDEM";
        this.barDEM.Size = new System.Drawing.Size(26, 26);
        this.barDEM.Tag = "";
        // 
        // optionsPopupCommand
        // 
        this.optionsPopupCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // lblPolygons
        // 
        this.lblPolygons.AutoSize = true;
        this.lblPolygons.Location = new System.Drawing.Point(29, 106);
        this.lblPolygons.Name = "lblPolygons";
        this.lblPolygons.Size = new System.Drawing.Size(54, 13);
        this.lblPolygons.TabIndex = 73;
        this.lblPolygons.Text = "Output to:";
        // 
        // cmbElev
        // 
        this.cmbElev.IsHighlighted(false);
        this.cmbElev.HighlightColor(System.Drawing.Color.White);
        this.cmbElev.Caption(null);
        this.cmbElev.PopupWidth(145);
        this.cmbElev.IsActive(true);
        this.cmbElev.Location = new System.Drawing.Point(172, 133);
        this.cmbElev.Name = "cmbElev";
        this.cmbElev.Size = new System.Drawing.Size(145, 21);
        this.cmbElev.TabIndex = 3;
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblTitle.Location = new System.Drawing.Point(29, 23);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(88, 13);
        this.lblTitle.TabIndex = 70;
        this.lblTitle.Text = "Points to DEM";
        // 
        // lblNote
        // 
        this.lblNote.AutoSize = true;
        this.lblNote.Location = new System.Drawing.Point(29, 43);
        this.lblNote.Name = "lblNote";
        this.lblNote.Size = new System.Drawing.Size(0, 13);
        this.lblNote.TabIndex = 69;
        // 
        // cmbDEM
        // 
        this.cmbDEM.IsHighlighted(false);
        this.cmbDEM.HighlightColor(System.Drawing.Color.White);
        this.cmbDEM.Caption(null);
        this.cmbDEM.PopupWidth(308);
        this.cmbDEM.IsActive(true);
        this.cmbDEM.Location = new System.Drawing.Point(172, 73);
        this.cmbDEM.Name = "cmbDEM";
        this.cmbDEM.Size = new System.Drawing.Size(308, 21);
        this.cmbDEM.TabIndex = 1;
        // 
        // lblDEMLayer
        // 
        this.lblDEMLayer.AutoSize = true;
        this.lblDEMLayer.Location = new System.Drawing.Point(29, 76);
        this.lblDEMLayer.Name = "lblDEMLayer";
        this.lblDEMLayer.Size = new System.Drawing.Size(59, 13);
        this.lblDEMLayer.TabIndex = 71;
        this.lblDEMLayer.Text = "DEM layer:";
        // 
        // pageCommandOne
        // 
        this.pageCommandOne.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // barPolygon
        // 
        this.barPolygon.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Office2007;
        this.barPolygon.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
        this.pageCommandOne});
        this.barPolygon.HasGripper = false;
        this.barPolygon.Location = new System.Drawing.Point(486, 101);
        this.barPolygon.Name = "barPolygon";
        this.barPolygon.Size = new System.Drawing.Size(26, 26);
        this.barPolygon.Tag = "";
        // 
        // lblElev
        // 
        this.lblElev.AutoSize = true;
        this.lblElev.Location = new System.Drawing.Point(29, 136);
        this.lblElev.Name = "lblElev";
        this.lblElev.Size = new System.Drawing.Size(95, 13);
        this.lblElev.TabIndex = 72;
        this.lblElev.Text = "Elevation attribute:";
        // 
        // chkSplit
        // 
        this.chkSplit.ButtonProperties.BorderOffset = 2;
        this.chkSplit.Location = new System.Drawing.Point(170, 199);
        this.chkSplit.Name = "chkSplit";
        this.chkSplit.Size = new System.Drawing.Size(274, 17);
        this.chkSplit.TabIndex = 7;
        this.chkSplit.Text = "Selected points only";
        // 
        // chkIgoreNoData
        // 
        this.chkIgoreNoData.ButtonProperties.BorderOffset = 2;
        this.chkIgoreNoData.Location = new System.Drawing.Point(170, 228);
        this.chkIgoreNoData.Name = "chkIgoreNoData";
        this.chkIgoreNoData.Size = new System.Drawing.Size(274, 17);
        this.chkIgoreNoData.TabIndex = 8;
        this.chkIgoreNoData.Text = "Selected points only";
        // 
        // lblMaxValue
        // 
        this.lblMaxValue.Location = new System.Drawing.Point(402, 171);
        this.lblMaxValue.Name = "lblMaxValue";
        this.lblMaxValue.Size = new System.Drawing.Size(78, 13);
        this.lblMaxValue.TabIndex = 85;
        this.lblMaxValue.Text = "888.8888";
        this.lblMaxValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
        // 
        // lblMax
        // 
        this.lblMax.AutoSize = true;
        this.lblMax.Location = new System.Drawing.Point(366, 171);
        this.lblMax.Name = "lblMax";
        this.lblMax.Size = new System.Drawing.Size(30, 13);
        this.lblMax.TabIndex = 84;
        this.lblMax.Text = "Max:";
        // 
        // lblMinValue
        // 
        this.lblMinValue.Location = new System.Drawing.Point(402, 153);
        this.lblMinValue.Name = "lblMinValue";
        this.lblMinValue.Size = new System.Drawing.Size(78, 13);
        this.lblMinValue.TabIndex = 83;
        this.lblMinValue.Text = "888.8888";
        this.lblMinValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
        // 
        // lblMin
        // 
        this.lblMin.AutoSize = true;
        this.lblMin.Location = new System.Drawing.Point(368, 153);
        this.lblMin.Name = "lblMin";
        this.lblMin.Size = new System.Drawing.Size(27, 13);
        this.lblMin.TabIndex = 82;
        this.lblMin.Text = "Min:";
        // 
        // FormDEM2Polygons
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(576, 315);
        this.Controls.Add(this.lblMaxValue);
        this.Controls.Add(this.lblMax);
        this.Controls.Add(this.lblMinValue);
        this.Controls.Add(this.lblMin);
        this.Controls.Add(this.chkIgoreNoData);
        this.Controls.Add(this.chkSplit);
        this.Controls.Add(this.txtTolerance);
        this.Controls.Add(this.lblTolerance);
        this.Controls.Add(this.cmbPolygonsLyr);
        this.Controls.Add(this.chkDeleteExistingPolygons);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnCreate);
        this.Controls.Add(this.barDEM);
        this.Controls.Add(this.lblPolygons);
        this.Controls.Add(this.cmbElev);
        this.Controls.Add(this.lblTitle);
        this.Controls.Add(this.lblNote);
        this.Controls.Add(this.cmbDEM);
        this.Controls.Add(this.lblDEMLayer);
        this.Controls.Add(this.barPolygon);
        this.Controls.Add(this.lblElev);
        this.Name = "FormDEM2Polygons";
        this.Text = "FormDEM2Polygons";
        this.ResumeLayout(false);
        this.PerformLayout();
    }


    private CaptionTextBox txtTolerance;
    private Label lblTolerance;
    private ItemGridControl cmbPolygonsLyr;
    private NCheckBox chkDeleteExistingPolygons;
    private NButton btnCancel;
    private NButton btnCreate;
    private StyledToolbar barDEM;
    private NCommand optionsPopupCommand;
    private Label lblPolygons;
    private ItemGridControl cmbElev;
    private Label lblTitle;
    private Label lblNote;
    private ItemGridControl cmbDEM;
    private Label lblDEMLayer;
    private NCommand pageCommandOne;
    private StyledToolbar barPolygon;
    private Label lblElev;
    private NCheckBox chkSplit;
    private NCheckBox chkIgoreNoData;
    private Label lblMaxValue;
    private Label lblMax;
    private Label lblMinValue;
    private Label lblMin;
}
