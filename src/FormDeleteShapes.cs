/*
 * Deletes the selected shapes of vector layers in the map viewer. The static entry point gathers
 * every vector layer that has selected shapes, reaching into compound layers through their active
 * sub-layer. It offers to unlock any of those layers whose name is registered with the main form.
 * With a single layer it deletes right after the main form's confirmation. With several it opens
 * this dialog, where each list item keeps its layer in its Tag, and Delete passes the checked
 * layers to the main form.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;

public class FormDeleteShapes : HelpAwareForm
{
    private FormMain formMain;
    private IContainer components;
    private NCheckBox chkSelected;
    private NButton btnCancel;
    private NButton btnDelete;
    private Label lblNote;
    private Label lblLayers;
    private ThemedListBox lstLayers;

    /// <summary>
    /// Returns without doing anything when no shape is selected or the user declines to unlock.
    /// With several layers, the note is formatted with the total shape count and the layer count,
    /// so 7 shapes across 3 layers gives the arguments 7 and 3.
    /// </summary>
    internal static void ShowDeleteShapesDialog()
    {
        FormMain mainForm = AppContext.MainForm;
        List<TGIS_LayerVector> layers;
        List<int> counts;
        int totalCount;
        int lockedCount;
        string lockedCaption;
        // Passing true leaves WFS items out of the collection, so their selections are never
        // deleted here.
        CollectVectorLayers(true, out layers, out counts, out totalCount, out lockedCount, out lockedCaption);
        if (totalCount == 0)
        {
            return;
        }
        if (!ConfirmUnlockLayers(lockedCount, layers, lockedCaption))
        {
            return;
        }
        // A single layer skips the dialog, because there is nothing to choose between.
        if (layers.Count == 1)
        {
            if (!mainForm.ConfirmDeleteLayers(layers, counts, totalCount))
            {
                return;
            }
            mainForm.DeleteLayerShapes(layers);
            return;
        }
        FormDeleteShapes form = new FormDeleteShapes();
        form.lblNote.Text = string.Format(Localizer2.GetLocalizedString("10361"), totalCount, counts.Count);
        form.PopulateLayers(layers, counts);
        form.ShowDialog();
        // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
        form.Dispose();
    }

    /// <summary>
    /// Returns true at once when nothing is locked. Otherwise it shows a task dialog with Unlock
    /// (result 1) and Cancel (result 2), where 2 is the default, and any result but 1 returns
    /// false. The passed caption is used only when exactly one layer is locked; with several, the
    /// message shows the count instead.
    /// </summary>
    private static bool ConfirmUnlockLayers(int lockedCount, List<TGIS_LayerVector> layers, string message)
    {
        if (lockedCount > 0)
        {
            FormMain mainForm = AppContext.MainForm;
            TaskDialog dialog = new TaskDialog(mainForm);
            dialog.AddCommandLink(1, PCSWMM.Properties.Resources.unlock48, Localizer2.GetLocalizedString("671"), Localizer2.GetLocalizedString("672"));
            dialog.AddCommandLink(2, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("635"));
            if (lockedCount == 1)
            {
                message = string.Format(Localizer2.GetLocalizedString("636"), message);
            }
            else
            {
                message = string.Format(Localizer2.GetLocalizedString("673"), lockedCount);
            }
            string title = Localizer2.GetLocalizedString("670");
            dialog.Initialize(title, message, null, TaskDialogButtons.None, 2);
            if (dialog.ShowAndGetResult() != 1)
            {
                return false;
            }
            // Every listed layer whose name is still registered is re-registered with false.
            // Layers that were never registered are left alone. A compound's active sub-layer is
            // locked under the compound's name (see CollectVectorLayers), so the compound is the
            // one unlocked.
            for (int i = 0; i < layers.Count; i++)
            {
                // The cast to TGIS_Layer lets the null-coalescing operator choose between the
                // compound parent and the vector layer itself.
                TGIS_Layer layer = (TGIS_Layer)(layers[i].ParentLayer as TGIS_LayerCompoundVector) ?? layers[i];
                if (mainForm.ContainsLayerName(layer.Name))
                {
                    mainForm.RegisterLayer(layer, false);
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Walks the viewer items from the last index down to the first. The layers and counts lists
    /// stay parallel, so counts[i] is the number of selected shapes in layers[i]. Only layers with
    /// at least one selected shape are added. The locked caption ends up as that of the last locked
    /// layer met, the one with the lowest index.
    /// </summary>
    internal static void CollectVectorLayers(bool skipWfs, out List<TGIS_LayerVector> layers, out List<int> counts, out int totalCount, out int lockedCount, out string lockedCaption)
    {
        totalCount = 0;
        lockedCount = 0;
        lockedCaption = null;
        int selectedCount;
        FormMain mainForm = AppContext.MainForm;
        layers = new List<TGIS_LayerVector>();
        counts = new List<int>();
        for (int i = mainForm.ViewerWnd.Items.Count - 1; i >= 0; i--)
        {
            object item = mainForm.ViewerWnd.Items.get_Items(i);
            // The WFS test runs before the vector cast, so a skipped WFS item reaches neither
            // branch.
            if (skipWfs && item is TGIS_LayerWFS)
            {
                continue;
            }
            TGIS_LayerVector layer = item as TGIS_LayerVector;
            if (layer != null)
            {
                selectedCount = AppHelpers.CountSelectedShapes(layer);
                if (selectedCount > 0)
                {
                    layers.Add(layer);
                    counts.Add(selectedCount);
                    totalCount += selectedCount;
                    if (mainForm.ContainsLayerName(layer.Name))
                    {
                        lockedCount++;
                        lockedCaption = layer.Caption;
                    }
                }
            }
            else
            {
                // For a compound, only its active sub-layer is counted, while the lock test uses
                // the compound's own name.
                TGIS_LayerCompoundVector compound = item as TGIS_LayerCompoundVector;
                TGIS_LayerVector subLayer;
                if (compound != null && VectorLayerExtensions.FindActiveSubLayer(compound, out subLayer))
                {
                    selectedCount = AppHelpers.CountSelectedShapes(subLayer);
                    if (selectedCount > 0)
                    {
                        layers.Add(subLayer);
                        counts.Add(selectedCount);
                        totalCount += selectedCount;
                        if (mainForm.ContainsLayerName(compound.Name))
                        {
                            lockedCount++;
                            lockedCaption = compound.Caption;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Events are wired after the controls exist. The CheckedChanged handler must be attached
    /// before PopulateLayers runs, so that its final step checks every item.
    /// </summary>
    public FormDeleteShapes()
    {
        this.HelpTopic = 0xf2;
        this.InitializeComponent();
        this.setText();
        this.formMain = AppContext.MainForm;
        this.Owner = this.formMain;
        this.lstLayers.CheckBoxes = true;
        this.chkSelected.CheckedChanged += new EventHandler(this.chkSelected_CheckedChanged);
        this.btnDelete.Click += new EventHandler(this.btnDelete_Click);
        AppHelpers.ConfigureDialog(this, this.btnDelete, this.btnCancel, FormMain.ApplyDialogStyle);
        this.Load += new EventHandler(this.FormDeleteShapes_Load);
    }

    private void FormDeleteShapes_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        AppHelpers.ResizeCheckAndRadioButtons(this);
    }

    /// <summary>
    /// Copies the select-all box state to every list item. When PopulateLayers sets the box to
    /// true, this handler checks all items at the start.
    /// </summary>
    private void chkSelected_CheckedChanged(object sender, EventArgs e)
    {
        for (int i = 0; i < this.lstLayers.Items.Count; i++)
        {
            this.lstLayers.Items[i].Checked = this.chkSelected.Checked;
        }
    }

    protected override void setText()
    {
        this.Text = Localizer2.GetLocalizedString("670");
        this.lblLayers.Text = Localizer2.GetLocalizedString("10362");
        this.chkSelected.Text = Localizer2.GetLocalizedString("13");
        this.btnDelete.Text = Localizer2.GetLocalizedString("35");
        this.btnCancel.Text = FormMessage.CancelText;
    }

    /// <summary>
    /// Each item shows the layer's count and either its type label or, for a layer type that is not
    /// enabled, its caption. The Tag holds the layer so GetCheckedLayers can recover it later.
    /// </summary>
    private void PopulateLayers(List<TGIS_LayerVector> layers, List<int> counts)
    {
        for (int i = 0; i < layers.Count; i++)
        {
            string text;
            int typeIndex = this.formMain.GetLayerTypeIndex(layers[i]);
            if (this.formMain.IsLayerTypeEnabled(typeIndex))
            {
                // The type label list depends on the engine: the EPANET list is used when that
                // engine is active, and the toolbar labels otherwise.
                string typeName = this.formMain.IsEpanetEngine() ? ModelConstants.OutletLabelList()[typeIndex] : AppConstants.ToolbarLabels()[typeIndex];
                text = string.Format(Localizer2.GetLocalizedString("677"), counts[i], typeName);
            }
            else
            {
                text = string.Format(Localizer2.GetLocalizedString("678"), counts[i], layers[i].Caption);
            }
            int index = this.lstLayers.Items.Add(text);
            this.lstLayers.Items[index].Tag = layers[i];
        }
        this.chkSelected.Checked = true;
    }

    private void btnDelete_Click(object sender, EventArgs e)
    {
        List<TGIS_LayerVector> layers = this.GetCheckedLayers();
        this.formMain.DeleteLayerShapes(layers);
        this.Close();
    }

    /// <summary>
    /// Returns the checked layers in list order and skips any item whose Tag is not a vector layer.
    /// </summary>
    private List<TGIS_LayerVector> GetCheckedLayers()
    {
        List<TGIS_LayerVector> layers = new List<TGIS_LayerVector>();
        for (int i = 0; i < this.lstLayers.Items.Count; i++)
        {
            if (this.lstLayers.Items[i].Checked)
            {
                TGIS_LayerVector layer = this.lstLayers.Items[i].Tag as TGIS_LayerVector;
                if (layer != null)
                {
                    layers.Add(layer);
                }
            }
        }
        return layers;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The designer texts are placeholders. setText replaces them, and lblNote is filled in by
    /// ShowDeleteShapesDialog.
    /// </summary>
    private void InitializeComponent()
    {
        this.chkSelected = new NCheckBox();
        this.btnCancel = new NButton();
        this.btnDelete = new NButton();
        this.lblNote = new Label();
        this.lblLayers = new Label();
        this.lstLayers = new ThemedListBox();
        base.SuspendLayout();
        this.chkSelected.ButtonProperties.BorderOffset = 2;
        this.chkSelected.Location = new Point(0x1a, 0x100);
        this.chkSelected.Name = "chkSelected";
        this.chkSelected.Size = new Size(0x112, 0x11);
        this.chkSelected.TabIndex = 2;
        this.chkSelected.Text = "Selected points only";
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(0x19b, 280);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(0x4b, 0x17);
        this.btnCancel.TabIndex = 8;
        this.btnCancel.Text = "&Cancel";
        this.btnDelete.Location = new Point(330, 280);
        this.btnDelete.Name = "btnDelete";
        this.btnDelete.Size = new Size(0x4b, 0x17);
        this.btnDelete.TabIndex = 7;
        this.btnDelete.Text = "Delete";
        this.lblNote.AutoSize = true;
        this.lblNote.Location = new Point(0x19, 0x13);
        this.lblNote.Name = "lblNote";
        this.lblNote.Size = new Size(0x1b, 13);
        this.lblNote.TabIndex = 50;
        this.lblNote.Text = "num";
        this.lblLayers.AutoSize = true;
        this.lblLayers.Location = new Point(0x19, 0x33);
        this.lblLayers.Name = "lblLayers";
        this.lblLayers.Size = new Size(0x1b, 13);
        this.lblLayers.TabIndex = 0x33;
        this.lblLayers.Text = "num";
        this.lstLayers.CheckBoxDataMember = "";
        this.lstLayers.Location = new Point(0x1c, 0x43);
        this.lstLayers.Name = "lstLayers";
        this.lstLayers.Size = new Size(0x1bb, 0xb8);
        this.lstLayers.TabIndex = 1;
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.ClientSize = new Size(0x1f2, 0x13b);
        base.Controls.Add(this.lstLayers);
        base.Controls.Add(this.lblLayers);
        base.Controls.Add(this.chkSelected);
        base.Controls.Add(this.btnCancel);
        base.Controls.Add(this.btnDelete);
        base.Controls.Add(this.lblNote);
        base.Name = "FormDeleteShapes";
        this.Text = "FormDeleteShapes";
        base.ResumeLayout(false);
        base.PerformLayout();
    }
}
