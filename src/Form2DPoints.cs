/*
 * A dialog for choosing map layers to generate mesh points from: a points layer, a bounding
 * polygon layer, and optional obstruction, center line and DEM layers. On load it fills each
 * dropdown by filtering the viewer's layers by kind and shape type, then restores names stored on
 * the mesh builder. Changing the points, bounding or selected-only choice recomputes a cell-count
 * label. OK validates the choices, writes them back to the mesh builder, may ask for confirmation,
 * and only when the user proceeds fills generatePointsScript, which the caller can read after the
 * form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;
using PCSWMM.Properties;
using PCSWMM.Scripts;

public class Form2DPoints : HelpAwareForm
{
    /// <summary>
    /// Keeps the "selected only" choice across instances of the form: saved in FormClosing and
    /// restored in Load.
    /// </summary>
    private static bool lastSelectedOnly;

    /// <summary>
    /// Assigned only in btnOK_Click when the user proceeds, so a null value after closing means
    /// nothing should be generated.
    /// </summary>
    internal PCSWMM.Scripts.Py2DGeneratePoints generatePointsScript;

    private FormMain formMain;

    private IContainer components;

    private ItemGridControl cmbPoints;

    private ItemGridControl cmbObstruction;

    private Label label7;

    private ItemGridControl cmbBounding;

    private Label lblBounding;

    private Label lblNum;

    private NButton btnOK;

    private NButton btnCancel;

    private Label lblPoints;

    private NCheckBox chkSelectedOnly;

    private Label label3;

    private ItemGridControl cmbCenterLine;

    private ItemGridControl cmbDEM;

    private Label label4;

    public Form2DPoints(FormMain mainForm)
    {
        HelpTopic = 174;
        formMain = mainForm;
        base.Owner = mainForm;
        InitializeComponent();
        label7.Text = Localizer2.GetLocalizedString("1702");
        lblBounding.Text = Localizer2.GetLocalizedString("1703");
        btnOK.Text = Localizer2.GetLocalizedString("66");
        btnCancel.Text = Localizer2.GetLocalizedString("3");
        lblPoints.Text = Localizer2.GetLocalizedString("1712");
        chkSelectedOnly.Text = Localizer2.GetLocalizedString("1713");
        label3.Text = Localizer2.GetLocalizedString("1714");
        label4.Text = Localizer2.GetLocalizedString("1708") + AppConstants.ColonSeparator();
        Text = Localizer2.GetLocalizedString("1718");
        btnOK.Click += new EventHandler(btnOK_Click);
        btnCancel.Click += btnCancel_Click;
        base.Load += Form2DPoints_Load;
        // Clears the dropdown texts so they start empty until Load restores the stored selections.
        cmbCenterLine.Text = null;
        cmbPoints.Text = null;
        cmbBounding.Text = null;
        cmbObstruction.Text = null;
        cmbPoints.AddSelectedIndexChangedHandler(cmbPoints_SelectedIndexChanged);
        // Load replaces this text with null; the count label is filled by UpdateCellCount.
        lblNum.Text = MeshBuilder.UnitsLabel();
        // Localized labels may end up wider than the designer text. If the rightmost label edge,
        // less 3 pixels, passes the combo column, the four combos are moved right. For example,
        // with cmbPoints at X=118 and a label ending at 130, 127 > 118, so the combos are
        // realigned using 130. The DEM row is not part of either set.
        int maxRight = AppHelpers.GetMaxRightEdge(new Control[4] { lblBounding, lblPoints, label3, label7 });
        if (maxRight - 3 > cmbPoints.Location.X)
        {
            AppHelpers.AlignControlsLeft(new Control[4] { cmbBounding, cmbPoints, cmbCenterLine, cmbObstruction }, maxRight, true);
        }
        FormMain.ApplyFormStyle(this);
    }

    private void Form2DPoints_FormClosing(object sender, FormClosingEventArgs e)
    {
        lastSelectedOnly = chkSelectedOnly.Checked;
    }

    private void Form2DPoints_Load(object sender, EventArgs e)
    {
        AppHelpers.ResizeCheckAndRadioButtons(this);
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
        // The saved state is restored before CheckedChanged is attached, so restoring it does not
        // trigger a recount.
        chkSelectedOnly.Checked = lastSelectedOnly;
        lblNum.Text = null;
        FormClosing += Form2DPoints_FormClosing;
        chkSelectedOnly.CheckedChanged += chkSelectedOnly_CheckedChanged;
        // Non-vector layers go to the DEM list only if they are grid layers. Vector layers must
        // have a path and must not be cell layers. They are then sorted by default shape type:
        // points, polygons (added to both bounding and obstruction), or arcs. Any other shape type
        // is left out.
        for (int i = 0; i < formMain.GisViewer.Items.Count; i++)
        {
            TGIS_Layer layer = (TGIS_Layer)(object)formMain.GisViewer.Items.get_Items(i);
            if (!(layer is TGIS_LayerVector vectorLayer))
            {
                if (TransectManager2.IsGridLayer(layer))
                {
                    cmbDEM.ItemList.Add(layer.Name);
                }
            }
            else if (!string.IsNullOrEmpty(((TGIS_Layer)vectorLayer).Path) && !VectorLayerExtensions.IsCellLayerType(vectorLayer))
            {
                if (vectorLayer.DefaultShapeType == TGIS_ShapeType.Point)
                {
                    cmbPoints.ItemList.Add(((TGIS_Layer)vectorLayer).Name);
                }
                else if (vectorLayer.DefaultShapeType == TGIS_ShapeType.Polygon)
                {
                    cmbBounding.ItemList.Add(((TGIS_Layer)vectorLayer).Name);
                    cmbObstruction.ItemList.Add(((TGIS_Layer)vectorLayer).Name);
                }
                else if (vectorLayer.DefaultShapeType == TGIS_ShapeType.Arc)
                {
                    cmbCenterLine.ItemList.Add(((TGIS_Layer)vectorLayer).Name);
                }
            }
        }
        cmbCenterLine.SelectText(formMain.GetMeshBuilder().CenterLineLayerName);
        // Without any polygon layer no mesh area can be chosen, so the form closes and the 2D
        // setup dialog opens instead. The return skips the remaining selections and the bounding
        // handler.
        if (cmbBounding.ItemList.GetCount() == 0)
        {
            Close();
            formMain.Show2DSetupDialog();
            return;
        }
        // The handler is attached before the stored bounding layer is restored, so the restored
        // selection can refresh the count.
        cmbBounding.AddSelectedIndexChangedHandler(cmbBounding_SelectedIndexChanged);
        cmbBounding.SelectText(formMain.GetMeshBuilder().LayerName);
        cmbObstruction.SelectText(formMain.GetMeshBuilder().GetObstructionLayerName());
        cmbPoints.SelectText(formMain.GetMeshBuilder().PointsLayerName);
        cmbDEM.SelectText(formMain.GetMeshBuilder().DemLayerName);
        // Focusing OK lets Enter accept the restored choices directly.
        ActiveControl = btnOK;
    }

    private void cmbPoints_SelectedIndexChanged(object sender, EventArgs e)
    {
        UpdateCellCount();
    }

    private void chkSelectedOnly_CheckedChanged(object sender, EventArgs e)
    {
        UpdateCellCount();
    }

    private void cmbBounding_SelectedIndexChanged(object sender, EventArgs e)
    {
        UpdateCellCount();
    }

    /// <summary>
    /// Asks the mesh builder for a cell count over the bounding layer. The flag passed with it says
    /// whether the chosen points layer is the mesh builder's own points layer (compared
    /// case-insensitively and trimmed). A count of 250 shows the units label, a space, then 250. A
    /// missing layer or any exception leaves only the units label.
    /// </summary>
    private void UpdateCellCount()
    {
        try
        {
            // With no bounding layer chosen, the label is left as it is.
            if (string.IsNullOrEmpty(cmbBounding.Text))
            {
                return;
            }
            // The cast throws if the named layer is not a vector layer; the catch below then
            // resets the label.
            TGIS_LayerVector boundingLayer = (TGIS_LayerVector)(object)formMain.GisViewer.Get(cmbBounding.Text);
            if (boundingLayer != null)
            {
                bool isMeshPointsLayer = AppHelpers.EqualsIgnoreCaseTrimmed(cmbPoints.Text, formMain.GetMeshBuilder().PointsLayerName);
                int cellCount = formMain.GetMeshBuilder().CountCells(boundingLayer, chkSelectedOnly.Checked, isMeshPointsLayer);
                lblNum.Text = MeshBuilder.UnitsLabel() + " " + cellCount;
            }
            else
            {
                lblNum.Text = MeshBuilder.UnitsLabel();
            }
        }
        catch
        {
            lblNum.Text = MeshBuilder.UnitsLabel();
        }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
        try
        {
            // One format string serves all four validation messages below.
            string messageFormat = Localizer2.GetLocalizedString("1719");
            if (cmbBounding.GetSelectedIndex() < 0)
            {
                // Drops the label's last character and lower-cases the rest, so "Bounding layer:"
                // becomes "bounding layer". Math.Max keeps Substring valid for an empty label.
                string labelText = lblBounding.Text.ToLower();
                labelText = labelText.Substring(0, Math.Max(labelText.Length - 1, 0));
                string message = string.Format(messageFormat, labelText);
                cmbBounding.Focus();
                FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                return;
            }
            if (cmbPoints.GetSelectedIndex() < 0)
            {
                string labelText = lblPoints.Text.ToLower();
                labelText = labelText.Substring(0, Math.Max(labelText.Length - 1, 0));
                string message2 = string.Format(messageFormat, labelText);
                cmbPoints.Focus();
                FormMessage.ShowTextWithIcon(message2, MessageBoxIcon.Hand);
                return;
            }
            string pointsLayerName = cmbPoints.Text;
            // The choices are written to the mesh builder before the layer lookups, so they stay
            // stored even if a later check returns early. The obstruction layer is set even when
            // its text is empty.
            formMain.GetMeshBuilder().LayerName = cmbBounding.Text;
            formMain.GetMeshBuilder().SetObstructionLayer(cmbObstruction.Text);
            if (cmbDEM.GetSelectedIndex() >= 0)
            {
                formMain.GetMeshBuilder().DemLayerName = cmbDEM.Text;
            }
            // These two messages pass the layer name as a second format argument and keep the
            // label's original case.
            TGIS_LayerVector pointsLayer = (TGIS_LayerVector)(object)formMain.GisViewer.Get(pointsLayerName);
            if (pointsLayer == null)
            {
                string labelText = lblPoints.Text;
                labelText = labelText.Substring(0, Math.Max(labelText.Length - 1, 0));
                string message3 = string.Format(messageFormat, labelText, pointsLayerName);
                cmbPoints.Focus();
                FormMessage.ShowTextWithIcon(message3, MessageBoxIcon.Hand);
                return;
            }
            // The lookup uses the LayerName just assigned from cmbBounding.
            TGIS_LayerVector boundingLayer = (TGIS_LayerVector)(object)formMain.GisViewer.Get(formMain.GetMeshBuilder().LayerName);
            if (boundingLayer == null)
            {
                string labelText = lblBounding.Text;
                labelText = labelText.Substring(0, Math.Max(labelText.Length - 1, 0));
                string message4 = string.Format(messageFormat, labelText, formMain.GetMeshBuilder().LayerName);
                cmbBounding.Focus();
                FormMessage.ShowTextWithIcon(message4, MessageBoxIcon.Hand);
                return;
            }
            if (cmbCenterLine.GetSelectedIndex() >= 0)
            {
                formMain.GetMeshBuilder().CenterLineLayerName = cmbCenterLine.Text;
            }
            bool isMeshPointsLayer = AppHelpers.EqualsIgnoreCaseTrimmed(cmbPoints.Text, formMain.GetMeshBuilder().PointsLayerName);
            bool proceed = true;
            List<long> problemShapes = null;
            // Confirmation is only needed when the chosen points layer is the mesh builder's own
            // points layer.
            if (isMeshPointsLayer)
            {
                // Above 100000 cells the user is asked to confirm. Button 0 continues, and any
                // other result cancels.
                if (formMain.GetMeshBuilder().CountCells(boundingLayer, chkSelectedOnly.Checked, isMeshPointsLayer) > 100000)
                {
                    TaskDialog dialog = new TaskDialog(this);
                    dialog.AddButtonWithDetail(0, Resources.greenCheckMark48, Localizer2.GetLocalizedString("604"), Localizer2.GetLocalizedString("1720"));
                    dialog.AddButtonWithDetail(1, Resources.cancel48, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("1721"));
                    dialog.ConfigureDialogWithDetails(Text, Localizer2.GetLocalizedString("1722"), string.Empty, TaskDialogButtons.Yes, 1);
                    if (dialog.ShowDialog() != 0)
                    {
                        proceed = false;
                    }
                }
                // Problem shapes are collected even if the size prompt was declined, so they can
                // still be selected for the user below.
                problemShapes = new List<long>();
                formMain.GetMeshBuilder().CollectProblemShapes(boundingLayer, chkSelectedOnly.Checked, problemShapes);
                // The second prompt appears only while the user is still proceeding and problem
                // shapes exist.
                if (proceed && problemShapes.Count > 0)
                {
                    TaskDialog dialog2 = new TaskDialog(this);
                    dialog2.AddButtonWithDetail(0, Resources.greenCheckMark48, Localizer2.GetLocalizedString("604"), Localizer2.GetLocalizedString("1720"));
                    dialog2.AddButtonWithDetail(1, Resources.cancel48, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("1721"));
                    dialog2.ConfigureDialogWithDetails(Text, Localizer2.GetLocalizedString("1723"), string.Empty, TaskDialogButtons.Yes, 1);
                    if (dialog2.ShowDialog() != 0)
                    {
                        proceed = false;
                    }
                }
            }
            if (proceed)
            {
                // SelectedOnly is true only if the checkbox is both checked and enabled. The DEM
                // layer is passed only when one is chosen.
                generatePointsScript = new PCSWMM.Scripts.Py2DGeneratePoints();
                generatePointsScript.PointsLayer = pointsLayerName;
                generatePointsScript.SetEntitiesFromGUI(chkSelectedOnly.Checked, boundingLayer);
                generatePointsScript.SelectedOnly = chkSelectedOnly.Checked && chkSelectedOnly.Enabled;
                if (cmbDEM.GetSelectedIndex() >= 0)
                {
                    generatePointsScript.DEMLayer = cmbDEM.Text;
                }
            }
            else if (problemShapes != null)
            {
                // After declining a prompt on the mesh-points path, the bounding layer is made
                // current and active, and only the problem shapes are selected so the user can
                // inspect them. With an empty list this just clears the selection.
                formMain.SetCurrentLayer(boundingLayer);
                if (!boundingLayer.Active)
                {
                    boundingLayer.Active = true;
                }
                if (formMain.ContainsLayerName(((TGIS_Layer)boundingLayer).Name))
                {
                    formMain.UnregisterLayer(boundingLayer);
                }
                boundingLayer.DeselectAll();
                VectorLayerExtensions.SetShapesSelected(boundingLayer, problemShapes, true);
                formMain.RefreshAttributesAsync();
            }
            // The form closes on every path that reaches here, whether or not the script was
            // filled.
            Close();
        }
        catch (Exception ex)
        {
            // Any exception is shown to the user and the form stays open.
            AppHelpers.ShowErrorDialog(ex, null);
        }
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
    /// Designer layout. The texts set here are defaults that the constructor replaces with
    /// localized strings. All five dropdowns are non-editable and sorted.
    /// </summary>
    private void InitializeComponent()
    {
        cmbPoints = new ItemGridControl();
        cmbObstruction = new ItemGridControl();
        label7 = new Label();
        cmbBounding = new ItemGridControl();
        lblBounding = new Label();
        lblNum = new Label();
        btnOK = new NButton();
        btnCancel = new NButton();
        lblPoints = new Label();
        chkSelectedOnly = new NCheckBox();
        label3 = new Label();
        cmbCenterLine = new ItemGridControl();
        cmbDEM = new ItemGridControl();
        label4 = new Label();
        SuspendLayout();
        cmbPoints.SetEditable(false);
        cmbPoints.SetListBackColor(Color.White);
        cmbPoints.SetImageList(null);
        cmbPoints.SetDropDownWidth(219);
        cmbPoints.SetSorted(true);
        cmbPoints.Location = new Point(118, 16);
        cmbPoints.Name = "cmbPoints";
        cmbPoints.Size = new Size(219, 20);
        cmbPoints.TabIndex = 1;
        cmbObstruction.SetEditable(false);
        cmbObstruction.SetListBackColor(Color.White);
        cmbObstruction.SetImageList(null);
        cmbObstruction.SetDropDownWidth(219);
        cmbObstruction.SetSorted(true);
        cmbObstruction.Location = new Point(118, 94);
        cmbObstruction.Name = "cmbObstruction";
        cmbObstruction.Size = new Size(219, 20);
        cmbObstruction.TabIndex = 6;
        label7.AutoSize = true;
        label7.Location = new Point(23, 97);
        label7.Name = "label7";
        label7.Size = new Size(89, 13);
        label7.TabIndex = 47;
        label7.Text = "Obstruction layer:";
        cmbBounding.SetEditable(false);
        cmbBounding.SetListBackColor(Color.White);
        cmbBounding.SetImageList(null);
        cmbBounding.SetDropDownWidth(219);
        cmbBounding.SetSorted(true);
        cmbBounding.Location = new Point(118, 42);
        cmbBounding.Name = "cmbBounding";
        cmbBounding.Size = new Size(219, 20);
        cmbBounding.TabIndex = 4;
        lblBounding.AutoSize = true;
        lblBounding.Location = new Point(25, 45);
        lblBounding.Name = "lblBounding";
        lblBounding.Size = new Size(80, 13);
        lblBounding.TabIndex = 45;
        lblBounding.Text = "Bounding layer:";
        lblNum.AutoSize = true;
        lblNum.Location = new Point(25, 175);
        lblNum.Name = "lblNum";
        lblNum.Size = new Size(65, 13);
        lblNum.TabIndex = 25;
        lblNum.Text = "place holder";
        btnOK.Location = new Point(210, 208);
        btnOK.Name = "btnOK";
        btnOK.Size = new Size(75, 23);
        btnOK.TabIndex = 18;
        btnOK.Text = "OK";
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(291, 208);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(75, 23);
        btnCancel.TabIndex = 19;
        btnCancel.Text = "&Cancel";
        lblPoints.AutoSize = true;
        lblPoints.Location = new Point(25, 19);
        lblPoints.Name = "lblPoints";
        lblPoints.Size = new Size(64, 13);
        lblPoints.TabIndex = 49;
        lblPoints.Text = "Points layer:";
        chkSelectedOnly.ButtonProperties.BorderOffset = 2;
        chkSelectedOnly.Location = new Point(55, 68);
        chkSelectedOnly.Name = "chkSelectedOnly";
        chkSelectedOnly.Size = new Size(148, 17);
        chkSelectedOnly.TabIndex = 5;
        chkSelectedOnly.Text = "Selected polygons only";
        label3.AutoSize = true;
        label3.Location = new Point(25, 123);
        label3.Name = "label3";
        label3.Size = new Size(85, 13);
        label3.TabIndex = 56;
        label3.Text = "Center line layer:";
        cmbCenterLine.SetEditable(false);
        cmbCenterLine.SetListBackColor(Color.White);
        cmbCenterLine.SetImageList(null);
        cmbCenterLine.SetDropDownWidth(219);
        cmbCenterLine.SetSorted(true);
        cmbCenterLine.Location = new Point(118, 120);
        cmbCenterLine.Name = "cmbCenterLine";
        cmbCenterLine.Size = new Size(219, 20);
        cmbCenterLine.TabIndex = 7;
        cmbDEM.SetEditable(false);
        cmbDEM.SetListBackColor(Color.White);
        cmbDEM.SetImageList(null);
        cmbDEM.SetDropDownWidth(219);
        cmbDEM.SetSorted(true);
        cmbDEM.Location = new Point(118, 146);
        cmbDEM.Name = "cmbDEM";
        cmbDEM.Size = new Size(219, 20);
        cmbDEM.TabIndex = 8;
        label4.AutoSize = true;
        label4.Location = new Point(25, 149);
        label4.Name = "label4";
        label4.Size = new Size(59, 13);
        label4.TabIndex = 61;
        label4.Text = "DEM layer:";
        AcceptButton = btnOK;
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(378, 243);
        Controls.Add(cmbDEM);
        Controls.Add(label4);
        Controls.Add(cmbCenterLine);
        Controls.Add(label3);
        Controls.Add(chkSelectedOnly);
        Controls.Add(lblNum);
        Controls.Add(cmbPoints);
        Controls.Add(cmbObstruction);
        Controls.Add(label7);
        Controls.Add(cmbBounding);
        Controls.Add(lblBounding);
        Controls.Add(btnOK);
        Controls.Add(btnCancel);
        Controls.Add(lblPoints);
        FormBorderStyle = FormBorderStyle.Fixed3D;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "Form2DPoints";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Generate Points";
        ResumeLayout(false);
        PerformLayout();
    }
}
