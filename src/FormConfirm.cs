/*
 * Asks the user to keep or revert polygon edits held in a list of PolygonSnapper objects. The
 * dialog has no control box, and its FormClosing handler cancels any close until one of its two
 * buttons has set accepted or undone. Undo writes each polygon's original vertices back and
 * refreshes the viewer. Accept recomputes the area fields of the changed polygons when the layer
 * counts as a subcatchment layer and a settings flag is on, then refreshes the status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TatukGIS.NDK;
using Nevron.UI.WinForm.Controls;
using PCSWMM.LyrProp;

public class FormConfirm : Form
{
    private List<PolygonSnapper> snappers;

    private FormMain formMain;

    private bool undone;

    private bool accepted;

    private IContainer components = null;

    private NButton btnUndo;

    private NButton btnAccept;

    private Label timeLabel;

    public FormConfirm(FormMain mainForm, List<PolygonSnapper> snappers)
    {
        this.InitializeComponent();
        this.btnUndo.Text = Localizer2.GetLocalizedString("5854");
        this.btnAccept.Text = Localizer2.GetLocalizedString("6589");
        this.Text = Localizer2.GetLocalizedString("6590");
        this.snappers = snappers;
        this.formMain = mainForm;
        base.Owner = mainForm;
        AppHelpers.ConfigureDialog(this, null, null, new Action<Form>(FormMain.ApplyButtonTheme));
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        base.TopMost = true;
        // The wording depends on whether one polygon or several changed; the plural text receives
        // the count.
        bool singleShape = snappers.Count == 1;
        if (singleShape)
        {
            this.timeLabel.Text = Localizer2.GetLocalizedString("6591");
        }
        else
        {
            this.timeLabel.Text = string.Format(Localizer2.GetLocalizedString("6592"), snappers.Count);
        }
        this.undone = false;
        this.accepted = false;
        this.FormClosing += new FormClosingEventHandler(this.FormConfirm_FormClosing);
        base.StartPosition = FormStartPosition.Manual;
        // Centres the dialog over the map viewer. The offsets are computed inside the viewer and
        // converted to screen coordinates because StartPosition is Manual. For example, a viewer
        // 800 wide and a form 320 wide give x = 240.
        int val = (this.formMain.tgis_ViewerWnd_0.Width - base.Width) / 2;
        int val2 = (this.formMain.tgis_ViewerWnd_0.Height - base.Height) / 2;
        System.Drawing.Point point = new System.Drawing.Point(val, val2);
        point = this.formMain.tgis_ViewerWnd_0.PointToScreen(point);
        base.Location = point;
        base.ControlBox = false;
    }

    private void FormConfirm_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Only the two button handlers set these flags, so any other close attempt is cancelled.
        bool refuseClose = !this.accepted && !this.undone;
        if (refuseClose)
        {
            e.Cancel = true;
        }
    }

    /// <summary>
    /// If restoring throws, the error is shown and the dialog still refreshes and closes. With a
    /// null or empty list, done stays false and the dialog stays open.
    /// </summary>
    private void btnUndo_Click(object sender, EventArgs e)
    {
        bool done = false;
        try
        {
            bool hasSnappers = this.snappers != null && this.snappers.Count != 0;
            if (hasSnappers)
            {
                for (int i = 0; i < this.snappers.Count; i++)
                {
                    this.snappers[i].RestoreOriginalShape();
                }
                done = true;
            }
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            done = true;
        }
        if (done)
        {
            this.formMain.RefreshViewer();
            this.undone = true;
            this.Close();
        }
    }

    /// <summary>
    /// As with Undo, a failure is reported and the dialog still closes; with a null or empty list,
    /// done stays false and the dialog stays open.
    /// </summary>
    private void btnAccept_Click(object sender, EventArgs e)
    {
        bool done = false;
        try
        {
            bool hasSnappers = this.snappers != null && this.snappers.Count != 0;
            if (hasSnappers)
            {
                this.ApplyChanges();
                done = true;
            }
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            done = true;
        }
        if (done)
        {
            this.accepted = true;
            this.Close();
        }
    }

    /// <summary>
    /// Takes the layer from the first snapper, so every snapper is treated as belonging to that one
    /// layer. The layer counts as a subcatchment layer under the SWMM engine when its name index is
    /// 0, or when the runoff settings name it.
    /// </summary>
    private void ApplyChanges()
    {
        TGIS_LayerVector layer = this.snappers[0].layer;
        bool isSubcatchLayer = this.formMain.IsSwmmEngine() && this.formMain.GetLayerNameIndex(layer.Name) == 0;
        if (this.formMain.GetRunoffSettings().IsSubcatchmentLayer(layer))
        {
            isSubcatchLayer = true;
        }
        bool updateAreas = isSubcatchLayer && this.formMain.GetSettingsFlag();
        if (updateAreas)
        {
            List<TField> areaFields = LayerFieldConfig.GetFieldsByAttribute(layer, "Area");
            for (int i = 0; i < this.snappers.Count; i++)
            {
                // Each shape is fetched again by uid and made editable before its area is
                // recomputed.
                TGIS_Shape shape = layer.GetShape(this.snappers[i].shapeUid).MakeEditable();
                ShapeMeasures.UpdateShapeArea(shape, areaFields);
            }
        }
        this.formMain.RefreshStatusSafe(isSubcatchLayer);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.btnUndo = new NButton();
        this.btnAccept = new NButton();
        this.timeLabel = new Label();
        this.SuspendLayout();
        this.btnUndo.Location = new System.Drawing.Point(75, 50);
        this.btnUndo.Name = "btnUndo";
        this.btnUndo.Size = new System.Drawing.Size(75, 23);
        this.btnUndo.TabIndex = 1;
        this.btnUndo.Text = "Undo";
        this.btnUndo.Click += new EventHandler(this.btnUndo_Click);
        this.btnAccept.Location = new System.Drawing.Point(156, 50);
        this.btnAccept.Name = "btnAccept";
        this.btnAccept.Size = new System.Drawing.Size(75, 23);
        this.btnAccept.TabIndex = 2;
        this.btnAccept.Text = "Accept";
        this.btnAccept.Click += new EventHandler(this.btnAccept_Click);
        this.timeLabel.AutoSize = true;
        this.timeLabel.Location = new System.Drawing.Point(12, 18);
        this.timeLabel.Name = "lbl";
        this.timeLabel.Size = new System.Drawing.Size(65, 13);
        this.timeLabel.TabIndex = 71;
        this.timeLabel.Text = "place holder";
        this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(306, 84);
        this.Controls.Add(this.timeLabel);
        this.Controls.Add(this.btnUndo);
        this.Controls.Add(this.btnAccept);
        this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FormConfirm";
        this.Text = "Accept Changes";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
