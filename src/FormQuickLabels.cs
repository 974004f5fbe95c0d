/*
 * Turns name labels on or off for model object layers. The tree shows layer entries under two
 * headers, one for enabled types and one for extended types; the SWMM engine also gets top-level
 * entries. Each entry's Tag is a layer name, and an entry starts checked when that layer already
 * labels by the name expression. On OK, checked layers get that expression and the chosen font
 * size in every vector params section, and unchecked ones are cleared when the clear box is on or
 * they were labelled at open. The clear box and the font size are kept in static fields between
 * openings.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;

public class FormQuickLabels : HelpAwareForm
{
    /// <summary>
    /// The name expression is used both to detect existing labels, by exact string comparison, and
    /// to set new ones.
    /// </summary>
    private const string NameLabelExpression = "{Name}";
    private FormMain formMain;
    /// <summary>
    /// Saved in FormClosing and restored on Load, so these values outlive each dialog instance.
    /// </summary>
    private static bool rememberedClearLabels = false;
    /// <summary>
    /// True while the tree is being filled, so AfterCheck does not push the header check states
    /// down onto their children.
    /// </summary>
    private bool isLoading;
    private static int rememberedFontSize = 8;
    private IContainer components;
    private NButton btnCancel;
    private NButton btnOK;
    private MultiSelectTreeView lstEntities;
    private Label lblEntities;
    private SkinnedUpDown numFontSize;
    private Label lblFontSize;
    private NCheckBox chkClearLabel;
    /// <summary>
    /// Maps each layer name to whether it had a name label when the dialog opened. Add throws on a
    /// repeated key, so each layer name may appear only once in the tree.
    /// </summary>
    private Dictionary<string, bool> initialLabelStates = new Dictionary<string, bool>();

    public FormQuickLabels()
    {
        this.HelpTopic = 0x10f;
        this.formMain = AppContext.MainForm;
        this.InitializeComponent();
        this.Owner = this.formMain;
        this.setText();
        this.attachEventHandlers();
        this.lstEntities.CheckBoxes = true;
        // Load later replaces this value with the remembered font size.
        this.numFontSize.Value = new decimal(8);
        AppHelpers.ConfigureDialog(this, this.btnOK, this.btnCancel, FormMain.ApplyDialogStyle);
    }

    protected override void setText()
    {
        this.Text = Localizer2.GetLocalizedString("10918");
        this.lblEntities.Text = Localizer2.GetLocalizedString("11");
        this.lblFontSize.Text = Localizer2.GetLocalizedString("7976");
        this.chkClearLabel.Text = Localizer2.GetLocalizedString("10850");
        this.btnOK.Text = Localizer2.GetLocalizedString("4");
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
    }

    protected override void attachEventHandlers()
    {
        this.Load += new EventHandler(this.FormQuickLabels_Load);
        this.FormClosing += new FormClosingEventHandler(this.FormQuickLabels_FormClosing);
        this.lstEntities.AfterCheck += new TreeViewEventHandler(this.lstEntities_AfterCheck);
        this.btnOK.Click += new EventHandler(this.btnOK_Click);
        this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
    }

    /// <summary>
    /// Runs for both OK and Cancel, so the last values shown are remembered either way.
    /// </summary>
    private void FormQuickLabels_FormClosing(object sender, EventArgs e)
    {
        rememberedClearLabels = chkClearLabel.Checked;
        rememberedFontSize = (int)numFontSize.Value;
    }

    /// <summary>
    /// Checking a header checks or unchecks all of its children. Checking a child never updates its
    /// header.
    /// </summary>
    private void lstEntities_AfterCheck(object sender, TreeViewEventArgs e)
    {
        if (this.isLoading)
        {
            return;
        }
        if (e.Node.Nodes.Count > 0)
        {
            foreach (TreeNode node in e.Node.Nodes)
            {
                node.Checked = e.Node.Checked;
            }
        }
    }

    private void FormQuickLabels_Load(object sender, EventArgs e)
    {
        // The empty catch swallows any exception thrown while loading, which can leave the tree
        // partly filled. The finally block still resets isLoading.
        try
        {
            NUIManager.ApplyPalette(this);
            this.BackColor = NUIManager.Palette.Control;
            AppHelpers.ResizeCheckAndRadioButtons(this);
            this.isLoading = true;
            this.PopulateEntities();
            this.chkClearLabel.Checked = rememberedClearLabels;
            this.numFontSize.Value = rememberedFontSize;
        }
        catch
        {
        }
        finally
        {
            this.isLoading = false;
        }
    }

    /// <summary>
    /// For SWMM, the type-0 entry and, when the ARM controller is enabled and has a subcatchment
    /// layer, an ARM entry go at the top level. Other engines take labels and layer names from the
    /// outlet and group lists. Each type index goes under the enabled header if its type is
    /// enabled, else under the extended header if extended, else nowhere.
    /// </summary>
    private void PopulateEntities()
    {
        TreeNode node;
        string[] strArray;
        string[] strArray2;
        if (this.formMain.IsSwmmEngine())
        {
            node = this.CreateEntityNode(AppConstants.ToolbarLabels()[0], AppConstants.ObjectTypeNames[0]);
            this.lstEntities.Nodes.Add(node);
            strArray = AppConstants.ToolbarLabels();
            strArray2 = AppConstants.ObjectTypeNames;
            if (this.formMain.GetArmController().IsEnabled() && (this.formMain.GetArmController().GetSubcatchmentLayer() != null))
            {
                node = this.CreateEntityNode(ArmLayerController.savedLayerName, "ARM Subcatchments");
                this.lstEntities.Nodes.Add(node);
            }
        }
        else
        {
            strArray = ModelConstants.OutletLabelList();
            strArray2 = ModelConstants.ObjectGroupNames;
        }
        TreeNode node2 = new TreeNode(Localizer2.GetLocalizedString("276"));
        this.lstEntities.Nodes.Add(node2);
        TreeNode treeNode = new TreeNode(Localizer2.GetLocalizedString("281"));
        this.lstEntities.Nodes.Add(treeNode);
        for (int i = 0; i < strArray.Length; i++)
        {
            if (this.formMain.IsLayerTypeEnabled(i))
            {
                node = this.CreateEntityNode(strArray[i], strArray2[i]);
                node2.Nodes.Add(node);
            }
            else if (this.formMain.IsLayerTypeExtended(i))
            {
                node = this.CreateEntityNode(strArray[i], strArray2[i]);
                treeNode.Nodes.Add(node);
            }
        }
        this.lstEntities.ExpandAll();
        // isLoading is still true here, so these assignments do not cascade down. An empty header
        // starts checked, because AreAllChildrenChecked returns true when there are no children.
        node2.Checked = this.AreAllChildrenChecked(node2);
        treeNode.Checked = this.AreAllChildrenChecked(treeNode);
    }

    private bool AreAllChildrenChecked(TreeNode parent)
    {
        foreach (TreeNode node in parent.Nodes)
        {
            if (!node.Checked)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns false when the name does not resolve to a vector layer. Only the layer's Params
    /// section is compared, not every section in ParamsList.
    /// </summary>
    private bool HasNameLabel(string layerName)
    {
        TGIS_LayerVector vector = this.formMain.ViewerWnd.Get(layerName) as TGIS_LayerVector;
        return (vector != null) && (vector.Params.Labels.Value == NameLabelExpression);
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
        this.ApplyLabels();
        this.Close();
    }

    /// <summary>
    /// Top-level entries without children are applied directly. A header with children is not
    /// applied itself, only its children are. A childless header has a null Tag, so ApplyLabel
    /// returns early for it.
    /// </summary>
    private void ApplyLabels()
    {
        int num = (int)this.numFontSize.Value;
        foreach (TreeNode node in this.lstEntities.Nodes)
        {
            if (node.Nodes.Count == 0)
            {
                this.ApplyLabel(node, num);
            }
            foreach (TreeNode node2 in node.Nodes)
            {
                this.ApplyLabel(node2, num);
            }
        }
        this.formMain.RefreshViewer();
        this.formMain.RefreshStatusSafe(false);
    }

    /// <summary>
    /// Visits every section in ParamsList and skips sections that are not vector sections. Suppose
    /// a layer was labelled at open, is now unchecked, and the clear box is off: it is cleared
    /// because its initial state is true. If that same layer was not labelled at open, its sections
    /// are left as they are.
    /// </summary>
    private void ApplyLabel(TreeNode treeNode, int fontSize)
    {
        string layerName = treeNode.Tag?.ToString();
        bool isChecked = treeNode.Checked;
        if (layerName == null)
        {
            return;
        }
        TGIS_LayerVector vector = this.formMain.ViewerWnd.Get(layerName) as TGIS_LayerVector;
        if (vector != null)
        {
            int num = 0;
            int count = vector.ParamsList.Count;
            while (num < count)
            {
                TGIS_ParamsSectionVector vector2 = vector.ParamsList.get_Items(num) as TGIS_ParamsSectionVector;
                if (vector2 != null)
                {
                    if (isChecked)
                    {
                        vector2.Labels.Field = string.Empty;
                        vector2.Labels.Value = NameLabelExpression;
                        vector2.Labels.Font.Size = fontSize;
                    }
                    else if (ShouldClearLabel())
                    {
                        vector2.Labels.Field = string.Empty;
                        vector2.Labels.Value = string.Empty;
                    }
                }
                num++;
            }
        }

        // This local function reads the clear box at call time and uses the captured layer name as
        // the key into initialLabelStates.
        bool ShouldClearLabel()
        {
            if (chkClearLabel.Checked) return true;
            if (initialLabelStates.ContainsKey(layerName) && initialLabelStates[layerName]) return true;
            return false;
        }
    }

    private void btnCancel_Click(object sender, EventArgs e)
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

    /// <summary>
    /// The font size control is bounded from 5 to 50. setText replaces the designer texts.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(FormQuickLabels));
        this.btnCancel = new NButton();
        this.btnOK = new NButton();
        this.lstEntities = new MultiSelectTreeView();
        this.lblEntities = new Label();
        this.numFontSize = new SkinnedUpDown();
        this.lblFontSize = new Label();
        this.chkClearLabel = new NCheckBox();
        ((ISupportInitialize)this.numFontSize).BeginInit();
        base.SuspendLayout();
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(0xdd, 380);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(0x4b, 0x17);
        this.btnCancel.TabIndex = 10;
        this.btnCancel.Text = "&Cancel";
        this.btnOK.Location = new Point(140, 380);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new Size(0x4b, 0x17);
        this.btnOK.TabIndex = 9;
        this.btnOK.Text = "OK";
        this.lstEntities.BorderStyle = BorderStyle.None;
        this.lstEntities.LineColor = Color.FromArgb(0x7f, 0x7f, 0x7f);
        this.lstEntities.Location = new Point(12, 0x22);
        this.lstEntities.SetMultiSelect(false);
        this.lstEntities.Name = "lstEntities";
        this.lstEntities.SetSelectedNodes((ArrayList)resources.GetObject("lstEntities.SelectedNodes"));
        this.lstEntities.Size = new Size(0x11c, 0x110);
        this.lstEntities.TabIndex = 1;
        this.lblEntities.AutoSize = true;
        this.lblEntities.Location = new Point(12, 0x12);
        this.lblEntities.Name = "lblEntities";
        this.lblEntities.Size = new Size(0x1b, 13);
        this.lblEntities.TabIndex = 0x36;
        this.lblEntities.Text = "num";
        this.numFontSize.BackColor = Color.FromArgb(0xf5, 0xf5, 0xf5);
        this.numFontSize.BorderStyle = BorderStyle.None;
        this.numFontSize.ForeColor = Color.FromArgb(0, 0, 0);
        this.numFontSize.Location = new Point(0x70, 0x13e);
        this.numFontSize.Maximum = new decimal(new int[] { 50, 0, 0, 0 });
        this.numFontSize.Minimum = new decimal(new int[] { 5, 0, 0, 0 });
        this.numFontSize.Name = "numFontSize";
        this.numFontSize.Size = new Size(0x42, 20);
        this.numFontSize.TabIndex = 2;
        this.numFontSize.Value = new decimal(new int[] { 5, 0, 0, 0 });
        this.lblFontSize.AutoSize = true;
        this.lblFontSize.Location = new Point(12, 0x13d);
        this.lblFontSize.Name = "lblFontSize";
        this.lblFontSize.Size = new Size(0x34, 13);
        this.lblFontSize.TabIndex = 0x95;
        this.lblFontSize.Text = "Font size:";
        this.chkClearLabel.ButtonProperties.BorderOffset = 2;
        this.chkClearLabel.Location = new Point(12, 0x15c);
        this.chkClearLabel.Name = "chkClearLabel";
        this.chkClearLabel.Size = new Size(0x112, 0x11);
        this.chkClearLabel.TabIndex = 3;
        this.chkClearLabel.Text = "Selected points only";
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.ClientSize = new Size(0x134, 0x19f);
        base.Controls.Add(this.chkClearLabel);
        base.Controls.Add(this.numFontSize);
        base.Controls.Add(this.lblFontSize);
        base.Controls.Add(this.lstEntities);
        base.Controls.Add(this.lblEntities);
        base.Controls.Add(this.btnCancel);
        base.Controls.Add(this.btnOK);
        base.Name = "FormQuickLabels";
        this.Text = "FormQuickLabels";
        ((ISupportInitialize)this.numFontSize).EndInit();
        base.ResumeLayout(false);
        base.PerformLayout();
    }

    /// <summary>
    /// The node text is the display label, while the Tag is the layer name that ApplyLabel and
    /// HasNameLabel look up. The node's starting check state is also recorded in initialLabelStates
    /// for ShouldClearLabel.
    /// </summary>
    private TreeNode CreateEntityNode(string text, string layerName)
    {
        TreeNode node = new TreeNode(text);
        node.Tag = layerName;
        node.Checked = this.HasNameLabel(layerName);
        initialLabelStates.Add(layerName, node.Checked);
        return node;
    }
}
