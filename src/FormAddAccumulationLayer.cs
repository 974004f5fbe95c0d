/*
 * Shows a dialog for picking one polygon vector layer from the main viewer. On Load, the combo box
 * is filled with layers that have a file path, are not keys in the passed dictionary and are not
 * radar files according to radarDataManager. Add stores the chosen name in SelectedLayerName and
 * sets the accepted flag. FormClosing turns that flag into OK or Cancel, so callers should read
 * SelectedLayerName only after an OK result.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;

public class FormAddAccumulationLayer : Form
{
    private FormMain formMain;
    /// <summary>
    /// Only the keys are used here, as layer names to leave out of the list; the int values are not
    /// read.
    /// </summary>
    private Dictionary<string, int> existingLayers;
    /// <summary>
    /// Set only by btnAdd_Click, so closing through Cancel or the window's close box always ends
    /// with Cancel.
    /// </summary>
    private bool accepted = false;
    /// <summary>
    /// Holds the combo text once Add is accepted and stays null otherwise.
    /// </summary>
    internal string SelectedLayerName;
    private IContainer components;
    private NButton btnAdd;
    private NButton btnCancel;
    private ComboBoxWithDefaultText cmbTarget;
    private Label label2;
    public FormAddAccumulationLayer(FormMain mainForm, Dictionary<string, int> layers)
    {
        formMain = mainForm;
        Owner = mainForm;
        existingLayers = layers;
        base.Text = Localizer2.GetLocalizedString("7297");
        InitializeComponent();
        // Localized captions are set after InitializeComponent, because it assigns its own fixed
        // captions and would overwrite them.
        btnAdd.Text = Localizer2.GetLocalizedString("37");
        btnCancel.Text = Localizer2.GetLocalizedString("3");
        label2.Text = Localizer2.GetLocalizedString("7298");
        Load += FormAddAccumulationLayer_Load;
        FormClosing += FormAddAccumulationLayer_FormClosing;
        btnCancel.Click += btnCancel_Click;
        btnAdd.Click += btnAdd_Click;
        AppHelpers.ConfigureDialog(this, btnAdd, btnCancel, FormMain.ApplyButtonTheme);
    }

    /// <summary>
    /// Runs on every close and overrides the Cancel result that btnCancel carries from the
    /// designer.
    /// </summary>
    private void FormAddAccumulationLayer_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (accepted)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }
        else
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }
    }

    private void FormAddAccumulationLayer_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
        int i = 0;
        for (; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
        {
            // A layer is listed only when it is a vector layer, has a non-empty Path, is not
            // already in existingLayers, is not a radar file and has Polygon as its default shape
            // type.
            if (formMain.tgis_ViewerWnd_0.Items[i] is TGIS_LayerVector && !string.IsNullOrEmpty(((TGIS_Layer)(formMain.tgis_ViewerWnd_0.Items[i] as TGIS_LayerVector)).Path) && !existingLayers.ContainsKey(((TGIS_Layer)(formMain.tgis_ViewerWnd_0.Items[i] as TGIS_LayerVector)).Name) && !formMain.radarDataManager.IsRadarFile(((TGIS_Layer)(formMain.tgis_ViewerWnd_0.Items[i] as TGIS_LayerVector)).Name) && (formMain.tgis_ViewerWnd_0.Items[i] as TGIS_LayerVector).DefaultShapeType == TGIS_ShapeType.Polygon)
            {
                cmbTarget.Items.Add(((TGIS_Layer)(formMain.tgis_ViewerWnd_0.Items[i] as TGIS_LayerVector)).Name);
            }
        }
        // The first entry is selected only when some layer meets the filter, because index 0
        // doesn't exist in an empty list.
        if (cmbTarget.Items.Count > 0)
        {
            cmbTarget.SelectedIndex = 0;
        }
    }

    private void btnAdd_Click(object sender, EventArgs e)
    {
        // With an empty list nothing is selected, so Add does nothing and the dialog stays open.
        if (cmbTarget.SelectedIndex >= 0)
        {
            SelectedLayerName = cmbTarget.Text;
            accepted = true;
            Close();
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

    private void InitializeComponent()
    {
        this.btnAdd = new Nevron.UI.WinForm.Controls.NButton();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.cmbTarget = new ComboBoxWithDefaultText();
        this.label2 = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // btnAdd
        // 
        this.btnAdd.Location = new System.Drawing.Point(112, 76);
        this.btnAdd.Name = "btnAdd";
        this.btnAdd.Size = new System.Drawing.Size(75, 23);
        this.btnAdd.TabIndex = 83;
        this.btnAdd.Text = "Add";
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(193, 76);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 84;
        this.btnCancel.Text = "&Cancel";
        // 
        // cmbTarget
        // 
        this.cmbTarget.ListProperties.CheckBoxDataMember = "";
        this.cmbTarget.ListProperties.DataSource = null;
        this.cmbTarget.ListProperties.DisplayMember = "";
        this.cmbTarget.Location = new System.Drawing.Point(26, 31);
        this.cmbTarget.Name = "cmbTarget";
        this.cmbTarget.Size = new System.Drawing.Size(329, 19);
        this.cmbTarget.TabIndex = 82;
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Location = new System.Drawing.Point(23, 15);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(92, 13);
        this.label2.TabIndex = 135;
        this.label2.Text = "Watersheds layer:";
        // 
        // FormAddAccumulationLayer
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(379, 114);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.btnAdd);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.cmbTarget);
        this.Name = "FormAddAccumulationLayer";
        this.ResumeLayout(false);
        this.PerformLayout();

    }
}
