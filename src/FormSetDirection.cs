/*
 * Walks a link-node network breadth-first from one selected node and lists every link it reaches,
 * marking those whose ends must be swapped so they point back toward that node. It can then write
 * the swapped ends into the project links and the map shapes. The constructor and Load build a
 * small prompt and disable Analyze unless exactly one shape is selected. The first Analyze click
 * runs TraceNetwork, fills the grid and switches the form to its results layout. The button's new
 * text then acts as the state flag, so the next click runs ApplyDirections. Copy, Report and map
 * selection all read the grid rows, whose sub-item positions TraceNetwork fixes and
 * ApplyDirections depends on.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;

public class FormSetDirection : HelpAwareForm
{
    public FormSetDirection(FormMain mainForm)
    {
        this.HelpTopic = 79;
        this.formMain = mainForm;
        base.Owner = mainForm;
        this.InitializeComponent();
        this.lblTitle.Text = Localizer2.GetLocalizedString("6936");
        this.chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
        this.lblResults.Text = string.Empty;
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
        this.btnCopy.Text = Localizer2.GetLocalizedString("451");
        this.btnReport.Text = Localizer2.GetLocalizedString("1360");
        this.btnAnalyze.Text = Localizer2.GetLocalizedString("6406");
        this.Text = this.lblTitle.Text;
        AppHelpers.ConfigureDialog(this, this.btnAnalyze, this.btnCancel, delegate (Form form)
        {
            FormMain.ApplyButtonTheme(form);
        });
        this.lblNote.Text = Localizer2.GetLocalizedString("6933");
        // Shrinks the large designer client area to end 12 pixels past Cancel, so only the title,
        // note, Analyze and Cancel show. With the designer's Cancel at (323,132) and 75x23, that
        // gives 410x167 before scaling.
        base.ClientSize = new Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            this.lblTitle.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
        }
        base.Load += this.FormSetDirection_Load;
        this.btnCancel.Click += this.btnCancel_Click;
        this.btnAnalyze.Click += this.btnAnalyze_Click;
        this.btnCopy.Click += this.btnCopy_Click;
        this.btnReport.Click += this.btnReport_Click;
        this.chkCenterSelection.CheckedChanged += this.chkCenterSelection_CheckedChanged;
        this.grid.MouseUp += this.grid_MouseUp;
        this.grid.KeyUp += this.grid_KeyUp;
        this.grid.SelectedIndexChanged += this.grid_SelectedIndexChanged;
        // Widens the form when the localized note is wider than the buttons, then right-aligns
        // Cancel with a 12-pixel margin and puts Analyze 6 pixels to its left. Example: a note
        // ending at 500 gives width 512, Cancel at x=425 and Analyze at x=344 when both buttons
        // are 75 wide.
        int num = this.lblNote.Bounds.Right + 12;
        if (num > base.ClientSize.Width)
        {
            base.ClientSize = new Size(num, base.ClientSize.Height);
            num = num - 12 - this.btnCancel.Width;
            this.btnCancel.Location = new Point(num, this.btnCancel.Location.Y);
            num = num - 6 - this.btnCancel.Width;
            this.btnAnalyze.Location = new Point(num, this.btnAnalyze.Location.Y);
        }
    }

    private void FormSetDirection_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        // GetSelectedNode returns null unless exactly one shape is selected, so Analyze stays
        // disabled in that case. TraceNetwork depends on this, as it uses the shape without a null
        // check.
        if (this.GetSelectedNode() == null)
        {
            this.lblNote.Text += Localizer2.GetLocalizedString("6937");
            this.btnAnalyze.Enabled = false;
        }
        // Adds one column per heading, seven in all, matching the seven sub-items TraceNetwork
        // puts in each row.
        for (int i = 0; i < this.columnHeaders.Length; i++)
        {
            string text = this.columnHeaders[i];
            this.grid.Columns.Add("col" + i.ToString(), text);
            this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, (ImageTextRelation)2, null, new NPadding(4, 2, 2, 4), true, (SortMode)1, true));
        }
        AppHelpers.StyleListView(this.grid);
        this.pnlResults.Visible = false;
        this.btnCopy.Visible = false;
        this.btnReport.Visible = false;
        AppHelpers.ResizeCheckAndRadioButtons(this.pnlResults);
    }

    /// <summary>
    /// Reads the selection on the layer at ObjectTypeNames[2] and returns a shape only when exactly
    /// one is selected. Zero or several selected shapes both give null.
    /// </summary>
    private TGIS_Shape GetSelectedNode()
    {
        TGIS_LayerVector layer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[2]);
        List<long> list = AppHelpers.GetSelectedShapeIds(layer);
        TGIS_Shape result = null;
        if (list.Count == 1)
        {
            result = layer.GetShape(list[0]);
        }
        return result;
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        base.Close();
    }

    private void btnAnalyze_Click(object sender, EventArgs e)
    {
        try
        {
            AppHelpers.ShowWaitCursor();
            // After a trace, the Analyze button's text is set to ErrorDialogTitle, so this branch
            // is the second click that applies the traced directions. After a successful apply,
            // Analyze is disabled and Cancel relabelled, so the apply cannot run twice.
            if (this.btnAnalyze.Text == AppConstants.ErrorDialogTitle)
            {
                if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
                {
                    this.ApplyDirections();
                    this.btnAnalyze.Enabled = false;
                    this.btnCancel.Text = AppConstants.WarningDialogTitle;
                }
                else
                {
                    this.formMain.GetRealtimeRunManager().ShowHelp();
                }
            }
            else
            {
                // Switches to the results layout: Analyze goes 6 pixels right of Report, Cancel 6
                // right of Analyze, and the form is resized around them and centred on the primary
                // screen. Example: a 900-wide form on a 1920-wide working area lands at x=510.
                this.TraceNetwork();
                this.pnlResults.BringToFront();
                this.pnlResults.Location = AppHelpers.ScalePoint(15, 10);
                int num = this.btnReport.Bounds.Right + 6;
                this.btnAnalyze.Location = new Point(num, this.btnReport.Location.Y);
                num = this.btnAnalyze.Bounds.Right + 6;
                this.btnCancel.Location = new Point(num, this.btnReport.Location.Y);
                base.ClientSize = new Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
                this.pnlResults.Visible = true;
                this.btnCopy.Visible = true;
                this.btnReport.Visible = true;
                this.lblTitle.Visible = false;
                this.lblNote.Visible = false;
                base.Refresh();
                this.btnAnalyze.Text = AppConstants.ErrorDialogTitle;
                num = (Screen.PrimaryScreen.WorkingArea.Width - base.Width) / 2;
                int num2 = (Screen.PrimaryScreen.WorkingArea.Height - base.Height) / 2;
                base.Location = new Point(num, num2);
                if (this.grid.Items.Count > 0)
                {
                    this.lblResults.Text = string.Format(Localizer2.GetLocalizedString("6938"), this.grid.Items.Count);
                }
                else
                {
                    // An empty trace leaves nothing to apply, so Analyze is disabled and only the
                    // close path remains.
                    this.lblResults.Text = null;
                    this.btnCancel.Text = AppConstants.WarningDialogTitle;
                    this.btnAnalyze.Enabled = false;
                }
            }
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithCaptionAndIcon(ex.Message, this.Text, MessageBoxIcon.Hand);
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }

    private void btnCopy_Click(object sender, EventArgs e)
    {
        if (this.formMain.GetRealtimeRunManager().method_0())
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }
        // Builds tab-separated text: one header line from the column captions, then one line per
        // row from its sub-items in column order. An empty grid copies just the header line.
        string text = null;
        for (int i = 0; i < this.grid.Columns.Count; i++)
        {
            if (i == 0)
            {
                text = this.grid.Columns[i].Text;
            }
            else
            {
                text = text + "\t" + this.grid.Columns[i].Text;
            }
        }
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine(text);
        for (int j = 0; j < this.grid.Items.Count; j++)
        {
            for (int k = 0; k < this.grid.Items[j].SubItems.Count; k++)
            {
                if (k == 0)
                {
                    text = this.grid.Items[j].SubItems[k].Text;
                }
                else
                {
                    text = text + "\t" + this.grid.Items[j].SubItems[k].Text;
                }
            }
            stringBuilder.AppendLine(text);
        }
        text = stringBuilder.ToString();
        Clipboard.SetText(text);
        this.grid.Focus();
    }

    private void btnReport_Click(object sender, EventArgs e)
    {
        if (this.formMain.GetRealtimeRunManager().method_0())
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }
        this.ShowReport();
        this.grid.Focus();
    }

    private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
    {
        if (this.chkCenterSelection.Checked)
        {
            this.formMain.ZoomToLayers(true);
        }
        this.grid.Focus();
    }

    /// <summary>
    /// The mouse and key handlers push the grid selection to the map only when SelectedIndexChanged
    /// has fired since the last push. This syncs once per release, not for every index change.
    /// </summary>
    private void grid_MouseUp(object sender, MouseEventArgs e)
    {
        if (this.selectionChanged)
        {
            this.SelectGridShapes();
        }
    }

    private void grid_KeyUp(object sender, KeyEventArgs e)
    {
        if (this.selectionChanged)
        {
            this.SelectGridShapes();
        }
    }

    private void grid_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.selectionChanged = true;
    }

    /// <summary>
    /// Finds the layer from the type label in column 1 and the shape from the Uid stored in the
    /// row's Tag. Rows whose link had no shape have no Tag and yield null.
    /// </summary>
    private TGIS_Shape GetShapeForItem(ListViewItem item)
    {
        int layerIndex = this.formMain.FindTypeIndexByName(item.SubItems[1].Text);
        TGIS_LayerVector layer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[layerIndex]);
        if (item.Tag == null)
        {
            return null;
        }
        long uid = (long)item.Tag;
        return layer.GetShape(uid);
    }

    /// <summary>
    /// Clears the flag before syncing, so the next mouse or key release does nothing until the grid
    /// selection changes again. The Center selection checkbox state is passed through to
    /// ShapeSelection.
    /// </summary>
    private void SelectGridShapes()
    {
        this.selectionChanged = false;
        new ShapeSelection(this.grid, this.chkCenterSelection.Checked, false, null).ProcessSelectedShapes(new Func<ListViewItem, TGIS_Shape>(this.GetShapeForItem), null, null);
    }

    private void ShowReport()
    {
        StringBuilder stringBuilder = new StringBuilder();
        try
        {
            stringBuilder.AppendLine(AppHelpers.BuildCopyrightLine(this.Text, this.formMain.gclass1_0.string_124));
            stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("6939"), this.grid.Items.Count));
            stringBuilder.AppendLine();
            if (this.grid.Items.Count > 0)
            {
                string text = "";
                for (int i = 0; i < this.grid.Columns.Count; i++)
                {
                    if (i == 0)
                    {
                        text = this.grid.Columns[i].Text;
                    }
                    else
                    {
                        text = text + "\t" + this.grid.Columns[i].Text;
                    }
                }
                stringBuilder.AppendLine(text);
                for (int j = 0; j < this.grid.Items.Count; j++)
                {
                    text = AppHelpers.PadWithSpaces(10, this.grid.Items[j].SubItems[0].Text);
                    for (int k = 1; k < this.grid.Columns.Count; k++)
                    {
                        text = text + "\t" + AppHelpers.PadWithSpaces(10, this.grid.Items[j].SubItems[k].Text);
                    }
                    stringBuilder.AppendLine(text);
                }
            }
            string report = stringBuilder.ToString();
            this.formMain.WriteLogMessage(report, Localizer2.GetLocalizedString("6940"));
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Acts only on rows with a non-empty column 6, which TraceNetwork fills only for links that
    /// must be reversed. For each such link it sets Node1 and Node2 from columns 3 and 5 and
    /// updates the shape's InletNode and OutletNode attributes to match. Rows whose shape or link
    /// cannot be found, or whose new ends are equal, are skipped. A line is collected for each, and
    /// all of them are logged together after slopes and views are refreshed.
    /// </summary>
    private void ApplyDirections()
    {
        string[] array = new string[]
        {
            "OutletNode",
            "InletNode"
        };
        StringBuilder stringBuilder = new StringBuilder();
        // An empty grid returns before any refresh or logging.
        if (this.grid.Items.Count == 0)
        {
            return;
        }
        for (int i = 0; i < this.grid.Items.Count; i++)
        {
            string text = this.grid.Items[i].SubItems[6].Text;
            if (!string.IsNullOrEmpty(text))
            {
                text = this.grid.Items[i].SubItems[0].Text;
                string typeName = this.grid.Items[i].SubItems[1].Text;
                int typeIndex = this.formMain.FindTypeIndexByName(typeName);
                TGIS_Shape shape = this.formMain.gclass27_0.method_62(typeIndex, text);
                if (shape == null)
                {
                    stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("6567"), text, typeName));
                }
                else
                {
                    shape = shape.MakeEditable();
                    // typeIndex + 3 reverses the ObjType - 3 mapping TraceNetwork uses to pick the
                    // type label in column 1.
                    TLink tlink = this.formMain.GetProject().FindLinkInList(typeIndex + 3, text);
                    if (tlink == null)
                    {
                        stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("6567"), text, typeName));
                    }
                    else
                    {
                        string text3 = this.grid.Items[i].SubItems[3].Text;
                        string text4 = this.grid.Items[i].SubItems[5].Text;
                        if (text3 == text4)
                        {
                            stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("6568"), text, typeName) + " " + Localizer2.GetLocalizedString("3653"));
                        }
                        else
                        {
                            // The project link and the shape attributes both get column 3 as inlet
                            // and column 5 as outlet, so model and map agree.
                            tlink.Node1 = text3;
                            tlink.Node2 = text4;
                            this.formMain.SetShapeAttribute(shape, "OutletNode", text4, false, null, false);
                            this.formMain.SetShapeAttribute(shape, "InletNode", text3, false, LayerFieldConfig.GetFieldsByNames(shape.Layer, array), false);
                            this.formMain.gclass27_0.OrientLinkToNode(shape, text3);
                        }
                    }
                }
            }
        }
        this.formMain.ComputeAllSlopes();
        this.formMain.RefreshStatusSafe(true);
        this.formMain.RefreshAttributesAsync();
        ViewerExtensions.InvalidateMapSafe(this.formMain.tgis_ViewerWnd_0);
        string message = stringBuilder.ToString();
        if (!string.IsNullOrEmpty(message))
        {
            this.formMain.WriteLogMessage(message, AppConstants.ApplicationTitle);
        }
    }

    /// <summary>
    /// Breadth-first search from the selected node. Each unmarked link of a dequeued node becomes
    /// one row, and the far end is queued if it is not yet marked. Nodes are marked on dequeue, so
    /// a node can be queued twice. Its second dequeue adds no rows because all its links were
    /// already marked. The viewer lock is released in finally even if the walk throws.
    /// </summary>
    private void TraceNetwork()
    {
        this.formMain.gclass34_0.PrepareProject();
        ViewerLock viewerLock = new ViewerLock(this.formMain.tgis_ViewerWnd_0);
        try
        {
            TGIS_Shape shape = this.GetSelectedNode();
            // The start node is deselected, and each traced link shape is selected, so afterwards
            // the map selection shows the links found.
            shape = shape.MakeEditable();
            shape.IsSelected = false;
            Queue<TNode> queue = new Queue<TNode>();
            TNode tnode = this.formMain.GetProject().GetNodeInList(5, AppHelpers.GetShapeFieldString(shape, "Name"));
            queue.Enqueue(tnode);
            List<ListViewItem> list = new List<ListViewItem>();
            while (queue.Count > 0)
            {
                tnode = queue.Dequeue();
                tnode.Marked = true;
                for (int i = 0; i < tnode.Links.Count; i++)
                {
                    TLink tlink = tnode.Links[i];
                    if (!tlink.Marked)
                    {
                        tlink.Marked = true;
                        // Row layout: 0 link ID, 1 type label, 2 current Node1, 3 new inlet, 4
                        // current Node2, 5 new outlet, 6 reversed mark.
                        ListViewItem listViewItem = new ListViewItem(tlink.ID);
                        int num = tlink.ObjType - 3;
                        listViewItem.SubItems.Add(AppConstants.DisplayLabels()[num]);
                        listViewItem.SubItems.Add(tlink.Node1);
                        TNode tnode2;
                        // A link already ending at the node being expanded keeps its ends and gets
                        // an empty column 6. Any other link is swapped so it ends there. Example:
                        // a link A→B reached from A gets new inlet B, new outlet A and the
                        // reversed mark, and B is queued next.
                        if (tlink.Node2 == tnode.ID)
                        {
                            listViewItem.SubItems.Add(tlink.Node1);
                            listViewItem.SubItems.Add(tlink.Node2);
                            listViewItem.SubItems.Add(tlink.Node2);
                            listViewItem.SubItems.Add(string.Empty);
                            tnode2 = this.formMain.GetProject().GetNodeById(tlink.Node1);
                        }
                        else
                        {
                            listViewItem.SubItems.Add(tlink.Node2);
                            listViewItem.SubItems.Add(tlink.Node2);
                            listViewItem.SubItems.Add(tlink.Node1);
                            listViewItem.SubItems.Add(Localizer2.GetLocalizedName("6941"));
                            tnode2 = this.formMain.GetProject().GetNodeById(tlink.Node2);
                        }
                        shape = tlink.GetLinkShape();
                        if (shape != null)
                        {
                            ShapeExtensions.Select(shape);
                            // Rows whose link has no shape get no Tag, and GetShapeForItem
                            // returns no shape for such a row.
                            listViewItem.Tag = shape.Uid;
                        }
                        list.Add(listViewItem);
                        if (tnode2 != null && !tnode2.Marked)
                        {
                            queue.Enqueue(tnode2);
                        }
                    }
                }
            }
            // Rows are collected first and added in one AddRange after the whole walk.
            this.grid.Items.AddRange(list.ToArray());
            ViewerExtensions.InvalidateMapSafe(this.formMain.tgis_ViewerWnd_0);
        }
        finally
        {
            viewerLock.ReleaseLock();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. The constructor and the Analyze handler later override the form size and
    /// the button positions.
    /// </summary>
    private void InitializeComponent()
    {
        this.lblTitle = new System.Windows.Forms.Label();
        this.lblNote = new System.Windows.Forms.Label();
        this.chkCenterSelection = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.grid = new Nevron.UI.WinForm.Controls.NListView();
        this.lblResults = new System.Windows.Forms.Label();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.pnlResults = new System.Windows.Forms.Panel();
        this.btnCopy = new Nevron.UI.WinForm.Controls.NButton();
        this.btnReport = new Nevron.UI.WinForm.Controls.NButton();
        this.btnAnalyze = new Nevron.UI.WinForm.Controls.NButton();
        this.pnlResults.SuspendLayout();
        this.SuspendLayout();
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblTitle.Location = new System.Drawing.Point(21, 25);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(81, 13);
        this.lblTitle.TabIndex = 18;
        this.lblTitle.Text = "Set Direction";
        this.lblNote.AutoSize = true;
        this.lblNote.Location = new System.Drawing.Point(21, 45);
        this.lblNote.Name = "lblNote";
        this.lblNote.Size = new System.Drawing.Size(0, 13);
        this.lblNote.TabIndex = 17;
        this.chkCenterSelection.ButtonProperties.BorderOffset = 2;
        this.chkCenterSelection.Location = new System.Drawing.Point(693, 9);
        this.chkCenterSelection.Name = "chkCenterSelection";
        this.chkCenterSelection.Size = new System.Drawing.Size(107, 17);
        this.chkCenterSelection.TabIndex = 1;
        this.chkCenterSelection.Text = "Center selection";
        this.grid.AlternateRowColorBackColor = System.Drawing.Color.Empty;
        this.grid.AlternateRows = true;
        this.grid.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
        this.grid.ForeColor = System.Drawing.Color.Red;
        this.grid.FullRowSelect = true;
        this.grid.GridLines = true;
        this.grid.HeaderHeight = 32;
        this.grid.Location = new System.Drawing.Point(1, 36);
        this.grid.Name = "grid";
        this.grid.Size = new System.Drawing.Size(797, 357);
        this.grid.TabIndex = 2;
        this.grid.UseCompatibleStateImageBehavior = false;
        this.grid.View = System.Windows.Forms.View.Details;
        this.lblResults.AutoSize = true;
        this.lblResults.Location = new System.Drawing.Point(3, 2);
        this.lblResults.Name = "lblResults";
        this.lblResults.Size = new System.Drawing.Size(29, 13);
        this.lblResults.TabIndex = 53;
        this.lblResults.Text = "label";
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(323, 132);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 80;
        this.btnCancel.Text = "&Cancel";
        this.pnlResults.Controls.Add(this.grid);
        this.pnlResults.Controls.Add(this.chkCenterSelection);
        this.pnlResults.Controls.Add(this.lblResults);
        this.pnlResults.Location = new System.Drawing.Point(519, 12);
        this.pnlResults.Name = "pnlResults";
        this.pnlResults.Size = new System.Drawing.Size(800, 395);
        this.pnlResults.TabIndex = 81;
        this.btnCopy.Location = new System.Drawing.Point(501, 426);
        this.btnCopy.Name = "btnCopy";
        this.btnCopy.Size = new System.Drawing.Size(75, 23);
        this.btnCopy.TabIndex = 77;
        this.btnCopy.Text = "Copy";
        this.btnReport.Location = new System.Drawing.Point(582, 426);
        this.btnReport.Name = "btnReport";
        this.btnReport.Size = new System.Drawing.Size(75, 23);
        this.btnReport.TabIndex = 78;
        this.btnReport.Text = "&Report";
        this.btnAnalyze.Location = new System.Drawing.Point(242, 132);
        this.btnAnalyze.Name = "btnAnalyze";
        this.btnAnalyze.Size = new System.Drawing.Size(75, 23);
        this.btnAnalyze.TabIndex = 79;
        this.btnAnalyze.Text = "&Analyze...";
        this.AcceptButton = this.btnAnalyze;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new System.Drawing.Size(1436, 552);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.pnlResults);
        this.Controls.Add(this.btnCopy);
        this.Controls.Add(this.btnReport);
        this.Controls.Add(this.lblTitle);
        this.Controls.Add(this.lblNote);
        this.Controls.Add(this.btnAnalyze);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FormSetDirection";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.pnlResults.ResumeLayout(false);
        this.pnlResults.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    /// <summary>
    /// Column indices of the rows TraceNetwork builds and ApplyDirections reads.
    /// </summary>
    private const int NameColumn = 0;

    private const int TypeColumn = 1;

    private const int NewInletColumn = 3;

    private const int NewOutletColumn = 5;

    private const int ReversedColumn = 6;

    /// <summary>
    /// Set by SelectedIndexChanged and cleared by SelectGridShapes.
    /// </summary>
    private bool selectionChanged;

    private FormMain formMain;

    private IContainer components;

    private Label lblTitle;

    private Label lblNote;

    private NCheckBox chkCenterSelection;

    private NListView grid;

    private Label lblResults;

    private NButton btnCancel;

    private Panel pnlResults;

    private NButton btnCopy;

    private NButton btnReport;

    private NButton btnAnalyze;

    /// <summary>
    /// Seven headings in the row layout order: link ID, type, then the current and new end nodes,
    /// and the reversed mark.
    /// </summary>
    private readonly string[] columnHeaders = new string[]
    {
        Localizer2.GetLocalizedString("6934"),
        Localizer2.GetLocalizedString("6935"),
        Localizer2.GetLocalizedString("6819"),
        Localizer2.GetLocalizedString("6820"),
        Localizer2.GetLocalizedString("6821"),
        Localizer2.GetLocalizedString("6822"),
        Localizer2.GetLocalizedString("240")
    };
}
