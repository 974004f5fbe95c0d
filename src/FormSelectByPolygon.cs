/*
 * Dialog that marks features in other vector layers using the shapes currently selected in a given
 * polygon layer. The constructor labels and lays out the form, Load fills the layer list and
 * restores the previous layer and relationship choice from static fields, and FormClosing writes
 * those choices back. The Select button may first ask to register the chosen layer, then
 * SelectFeatures reads the polygon layer's selected ids and hands them to SelectInLayer for one
 * target layer or for every named layer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TatukGIS.NDK;
using Nevron.UI.WinForm.Controls;

public class FormSelectByPolygon : HelpAwareForm
{
    /// <summary>
    /// Static, so the choice outlives each dialog instance; it starts true, so the touch option is
    /// checked the first time.
    /// </summary>
    private static bool lastTouchBy = true;
    private FormMain formMain;
    /// <summary>
    /// Source of the selecting polygons; it is also left out of the target list by name.
    /// </summary>
    private TGIS_LayerVector polygonLayer;
    /// <summary>
    /// Starts null, so on first use no layer name matches in Load and index 0 stays selected.
    /// </summary>
    private static string lastSelectedLayer = null;
    private System.ComponentModel.IContainer components;
    private ItemGridControl cmbLayer;
    private NButton btnClose;
    private NButton btnSelect;
    private Label label4;
    private Label label1;
    private NRadioButton optTouchBy;
    private NRadioButton optEncompassedBy;
    private Label label2;
    private Label lblNotes;
    private Label lblPolygon;

    public FormSelectByPolygon(FormMain owner, TGIS_LayerVector layer)
    {
        HelpTopic = 171;
        InitializeComponent();

        this.setText();
        this.formMain = owner;
        this.Owner = owner;

        this.polygonLayer = layer;

        // For this layer name the label shows the main form's checked command text instead of the
        // layer name.
        if(this.polygonLayer.Name == "_Measure_Layer_")
        {//in modeler
            this.lblPolygon.Text = this.formMain.GetCheckedCommandText();
        }
        else
        {
            this.lblPolygon.Text = this.polygonLayer.Name;
        }

        // lblNotes auto-sizes to its localized text, so lblPolygon is placed 6 pixels below
        // wherever that text ends.
        this.lblPolygon.Location = new System.Drawing.Point(this.lblPolygon.Location.X,
            this.lblNotes.Bounds.Bottom + 6);

        FormMain.ApplyButtonTheme(this);

        // Pushes the combo right when the auto-sized label2 would overlap it: a label ending at
        // x=158 gives 164, which is past the designer position of 154, so the combo moves to 164.
        int num = this.label2.Bounds.Right + 6;
        if (num > this.cmbLayer.Location.X)
        {
            this.cmbLayer.Location = new System.Drawing.Point(num, this.cmbLayer.Location.Y);
        }

        this.FormClosing += new FormClosingEventHandler(this.FormSelectByPolygon_FormClosing);
    }

    protected override void setText()
    {
        this.btnClose.Text = Localizer2.GetLocalizedString("199");
        this.btnSelect.Text = Localizer2.GetLocalizedString("1285");
        this.label4.Text = Localizer2.GetLocalizedString("1320");
        this.label1.Text = Localizer2.GetLocalizedString("1321");
        this.optTouchBy.Text = Localizer2.GetLocalizedString("1322");
        this.optEncompassedBy.Text = Localizer2.GetLocalizedString("1323");
        this.label2.Text = Localizer2.GetLocalizedString("1324");
        this.Text = Localizer2.GetLocalizedString("1320");
        this.lblNotes.Text = Localizer2.GetLocalizedString("1325");
    }

    private void FormSelectByPolygon_FormClosing(object sender, FormClosingEventArgs e)
    {
        // The combo text is stored because Load matches it against layer names, not indexes.
        lastSelectedLayer = this.cmbLayer.Text;
        lastTouchBy = this.optTouchBy.Checked;

    }

    private void FormSelectByPolygon_Load(object sender, EventArgs e)
    {
        try
        {
            NUIManager.ApplyPalette(this);
            this.BackColor = NUIManager.Palette.Control;
            
            TGIS_Layer layer;
            int num = 0;
            // This entry is added before any layer; selecting index 0 later means every layer the
            // main form names.
            string item = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("1326"), false);
            this.cmbLayer.items.AddText(item);
            for (int i = 0; i < this.formMain.tgis_ViewerWnd_0.Items.Count; i++)
            {
                layer = (TGIS_Layer)this.formMain.tgis_ViewerWnd_0.Items[i];
                // Only vector layers with a non-empty path qualify, and the polygon layer itself
                // is skipped by name.
                if (!(layer.Name == this.polygonLayer.Name) && !string.IsNullOrEmpty(layer.Path) && layer is TGIS_LayerVector)
                {
                    if (layer.Name == lastSelectedLayer)
                    {
                        num = this.cmbLayer.items.method_2();
                    }
                    this.cmbLayer.items.AddText(layer.Name);
                }
            }
            // num stays 0 unless a layer matching the last saved name was found.
            this.cmbLayer.SelectedIndex(num);
            if (lastTouchBy)
            {
                this.optTouchBy.Checked = true;
            }
            else
            {
                this.optEncompassedBy.Checked = true;
            }

            AppHelpers.ResizeCheckAndRadioButtons(this);

        }
        catch (Exception exception)
        {
            // Any failure while filling the form shows the error and closes the dialog.
            AppHelpers.ShowErrorDialog(exception, null);
            base.Close();
        }
    }

    private void btnClose_Click(object sender, EventArgs e)
    {

        this.Close();
    }

    private void btnSelect_Click(object sender, EventArgs e)
    {
        // With no selected index and empty text a message is shown and the dialog stays open; with
        // no index but some text, control falls through to SelectFeatures, which returns at once,
        // and the form closes.
        if (this.cmbLayer.SelectedIndex() < 0)
        {
            if (string.IsNullOrEmpty(this.cmbLayer.Text))
            {
                MessageBoxIcon messageBoxIcon = MessageBoxIcon.Hand;
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("972"), messageBoxIcon);
                this.cmbLayer.Focus();
                return;
            }
        }
        else if ((this.cmbLayer.SelectedIndex() > 0) && this.formMain.ContainsLayerName(this.cmbLayer.Text))
        {
            // Only button 1 registers the layer and continues; any other result returns and leaves
            // the dialog open.
            TaskDialog dialog = new TaskDialog(this);
             
            dialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources.unlock48, Localizer2.GetLocalizedString("671"), Localizer2.GetLocalizedString("1327"));
            dialog.AddButtonWithDetail(2, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("635"));
            dialog.ConfigureDialogWithDetails(this.Text, string.Format(Localizer2.GetLocalizedString("636"), this.cmbLayer.Text), null, 0, 2);
            if (dialog.ShowDialog() == 1)
            {
                this.formMain.RegisterLayer(VectorLayerExtensions.FindLayerByName(this.formMain.tgis_ViewerWnd_0, this.cmbLayer.Text), false);
            }
            else
            {
                return;
            }
        }

        this.SelectFeatures();
        this.Close();

    }

    private void SelectFeatures()
    {
        try
        {
            if (this.cmbLayer.SelectedIndex() < 0)
            {
                return;
            }
            AppHelpers.ShowWaitCursor();
            // Ids are read from the polygon layer before the viewer is reset.
            List<long> list = AppHelpers.GetSelectedShapeIds(this.polygonLayer);
            this.formMain.ResetViewer();
            
            if (this.cmbLayer.SelectedIndex() == 0)
            {
                string[] strArray = this.formMain.GetLayerNames();
                for (int i = 0; i < (int)strArray.Length; i++)
                {
                    // Get looks layers up by name, so a name with no layer gives null and is
                    // skipped below.
                    TGIS_LayerVector layer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(strArray[i]);
                    // Layers not found by name are skipped, as is the polygon layer wherever it
                    // comes.
                    if ((layer != null) && layer.Name != this.polygonLayer.Name)
                    {
                        this.SelectInLayer(list, layer);
                    }
                }
            }
            else
            {
                // The target name is read back from the item at the selected index and used to
                // fetch the layer.
                String name = this.cmbLayer.items.method_10(this.cmbLayer.SelectedIndex()).GetText();
                TGIS_LayerVector targetLayer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(name);
                this.SelectInLayer(list, targetLayer);

                this.formMain.SetCurrentLayer(targetLayer);
            }
            // The map state is refreshed only while a drawing area is active; attributes and the
            // table are refreshed either way.
            if (this.formMain.IsDrawingArea)
            {
                this.formMain.RefreshMapState();
            }
            this.formMain.RefreshAttributesAsync();
            this.formMain.GIStable.RefreshIfSelected();


        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            // Runs even after the early return above, when no wait cursor was shown.
            AppHelpers.ResetCursor();
        }
        
    }

    /// <summary>
    /// Marks target features related to each polygon; nothing happens with no polygon layer, no
    /// target or an empty id list.
    /// </summary>
    private void SelectInLayer(List<long> shapeIds, TGIS_LayerVector targetLayer)
    {
        TGIS_Topology topology = new TGIS_Topology();
        string lbl = string.Format(Localizer2.GetLocalizedString("1328"), targetLayer.Name);
        if (this.polygonLayer != null && targetLayer != null && shapeIds.Count != 0)
        {
            // Touch maps to Value0 and encompass to Value1; the first assignment is always
            // overwritten.
            SearchScope scope = SearchScope.Value0;
            if(this.optTouchBy.Checked)
            {
                scope = SearchScope.Value0;
            }
            else
            {
                scope = SearchScope.Value1;
            }

            // The bar counts polygons, while each ProgressCounter below tracks one query sized by
            // the target's last uid.
            this.formMain.SetProgressBar(lbl, shapeIds.Count);
            for (int i = 0; i < shapeIds.Count; i++)
            {
                TGIS_Shape shape = this.polygonLayer.GetShape(shapeIds[i]);
                shape = shape.MakeEditable();
                int lastUid = (int)targetLayer.GetLastUid();
                ProgressCounter progress = new ProgressCounter(lbl, lastUid, true);
                List<long> item = VectorLayerExtensions.FindRelatedShapes(targetLayer, shape, scope, new Action(progress.Step));
                progress.Finish();
                // Selection is only added, so matches from several polygons accumulate in the
                // target layer.
                VectorLayerExtensions.SetShapesSelected(targetLayer, item, true);
            }
            this.formMain.CloseBar();
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Frees designer components only on an explicit dispose, then lets the base form finish.
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout; texts here are replaced by setText, and the checked radio button is
    /// overridden in Load.
    /// </summary>
    private void InitializeComponent()
    {
        this.cmbLayer = new ItemGridControl();
        this.btnClose = new NButton();
        this.btnSelect = new NButton();
        this.label4 = new Label();
        this.label1 = new Label();
        this.optTouchBy = new NRadioButton();
        this.optEncompassedBy = new NRadioButton();
        this.label2 = new Label();
        this.lblNotes = new Label();
        this.lblPolygon = new Label();
        base.SuspendLayout();
        this.cmbLayer.SetEditable(false);
        this.cmbLayer.SetListBackColor(System.Drawing.Color.White);
        this.cmbLayer.SetImageList(null);
        this.cmbLayer.SetDropDownWidth(198);
        this.cmbLayer.SetSorted(true);
        this.cmbLayer.Location = new System.Drawing.Point(154, 102);
        this.cmbLayer.Name = "cmbLayer";
        this.cmbLayer.Size = new System.Drawing.Size(198, 20);
        this.cmbLayer.TabIndex = 1;
        this.btnClose.DialogResult = DialogResult.Cancel;
        this.btnClose.Location = new System.Drawing.Point(371, 195);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new System.Drawing.Size(75, 23);
        this.btnClose.TabIndex = 5;
        this.btnClose.Text = "Close";
        this.btnClose.Click += new EventHandler(this.btnClose_Click);
        this.btnSelect.Location = new System.Drawing.Point(290, 195);
        this.btnSelect.Name = "btnSelect";
        this.btnSelect.Size = new System.Drawing.Size(75, 23);
        this.btnSelect.TabIndex = 4;
        this.btnSelect.Text = "Select";
        this.btnSelect.Click += new EventHandler(this.btnSelect_Click);
        this.label4.AutoSize = true;
        this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        this.label4.Location = new System.Drawing.Point(25, 19);
        this.label4.Name = "label4";
        this.label4.Size = new System.Drawing.Size(108, 13);
        this.label4.TabIndex = 33;
        this.label4.Text = "Select by polygon";
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(24, 124);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(68, 13);
        this.label1.TabIndex = 34;
        this.label1.Text = "Relationship:";
        this.optTouchBy.ButtonProperties.BorderOffset = 2;
        this.optTouchBy.Checked = true;
        this.optTouchBy.Location = new System.Drawing.Point(69, 144);
        this.optTouchBy.Name = "optTouchBy";
        this.optTouchBy.Size = new System.Drawing.Size(247, 20);
        this.optTouchBy.TabIndex = 2;
        this.optTouchBy.TabStop = true;
        this.optTouchBy.Text = "Touched by currently selected polygons";
        this.optEncompassedBy.ButtonProperties.BorderOffset = 2;
        this.optEncompassedBy.Location = new System.Drawing.Point(69, 164);
        this.optEncompassedBy.Name = "optEncompassedBy";
        this.optEncompassedBy.Size = new System.Drawing.Size(275, 20);
        this.optEncompassedBy.TabIndex = 3;
        this.optEncompassedBy.Text = "Encompassed by currently selected polygons";
        this.label2.AutoSize = true;
        this.label2.Location = new System.Drawing.Point(24, 104);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(124, 13);
        this.label2.TabIndex = 38;
        this.label2.Text = "Select entities from layer:";
        this.lblNotes.AutoSize = true;
        this.lblNotes.Location = new System.Drawing.Point(25, 39);
        this.lblNotes.Name = "lblNotes";
        this.lblNotes.Size = new System.Drawing.Size(65, 13);
        this.lblNotes.TabIndex = 39;
        this.lblNotes.Text = "place holder";
        this.lblPolygon.AutoSize = true;
        this.lblPolygon.Location = new System.Drawing.Point(151, 77);
        this.lblPolygon.Name = "lblPolygon";
        this.lblPolygon.Size = new System.Drawing.Size(65, 13);
        this.lblPolygon.TabIndex = 40;
        this.lblPolygon.Text = "place holder";
        base.AcceptButton = this.btnSelect;
        base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        base.CancelButton = this.btnClose;
        base.ClientSize = new System.Drawing.Size(458, 230);
        base.Controls.Add(this.lblPolygon);
        base.Controls.Add(this.lblNotes);
        base.Controls.Add(this.label2);
        base.Controls.Add(this.optTouchBy);
        base.Controls.Add(this.optEncompassedBy);
        base.Controls.Add(this.label1);
        base.Controls.Add(this.label4);
        base.Controls.Add(this.btnClose);
        base.Controls.Add(this.btnSelect);
        base.Controls.Add(this.cmbLayer);
        base.FormBorderStyle = FormBorderStyle.Fixed3D;
        base.MaximizeBox = false;
        base.MinimizeBox = false;
        base.Name = "FormSelectByPolygon";
        base.ShowIcon = false;
        base.ShowInTaskbar = false;
        base.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Select by Polygon";
        base.Load += new EventHandler(this.FormSelectByPolygon_Load);
        base.ResumeLayout(false);
        base.PerformLayout();
    }


}
