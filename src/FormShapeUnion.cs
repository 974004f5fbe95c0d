/*
 * Merges the selected shapes of the current vector layer into one shape, in two stages shown as
 * two panels of one dialog. The first panel reports the selection, and btnAnalyse_Click then picks
 * one of several paths from the layer kind and the engine. For links it orders the selection into
 * a chain and unions it per run between branch nodes. For subcatchment areas and other layers it
 * unions the selection and combines the field values. Each path fills a preview grid, or one grid
 * per tab, and keeps the pending result in that grid's Tag as a shape or a ShapeEditCommand.
 * ShowResults swaps to the results panel, and btnApply_Click writes the result into the layer
 * using the flags and lists that the analysis left in the fields.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;

/// <summary>
/// Rows in every preview grid are layer fields. Column 0 is the caption, column 1 the merged value,
/// column 2 a note on how that value was obtained, and columns 3 onward hold each source shape's
/// value in selection or chain order.
/// </summary>
public class FormShapeUnion : HelpAwareForm
{
    /// <summary>
    /// Static, so it is shared by every instance of the dialog. FormClosing saves it, and the
    /// constructor reuses it only when both coordinates are non-zero.
    /// </summary>
    private static System.Drawing.Point lastLocation;

    /// <summary>
    /// The owning main window. Every layer, project, engine and refresh call goes through it.
    /// </summary>
    private FormMain formMain;

    /// <summary>
    /// One ShapeRecord per selected link: Title is compared as the inlet node, Source as the outlet
    /// node, and Length is passed to GetShape as the shape uid. BuildLinkChain later replaces the
    /// list with the ordered chain, or with the segment records from BuildLinkSegments, and the
    /// analysis methods then read that replacement.
    /// </summary>
    private List<ShapeRecord> records;

    /// <summary>
    /// Number of selected shapes at the time the dialog opened. FillTreeListCore uses it in the
    /// results label.
    /// </summary>
    private int selectedCount;

    /// <summary>
    /// First record of the link chain, that is, the record whose inlet matches no other selected
    /// record's outlet.
    /// </summary>
    private ShapeRecord headRecord;

    /// <summary>
    /// Node IDs at which the ordered chain is cut into separate unions. It holds branch nodes from
    /// CollectBranchNodes plus the last record's outlet, which btnAnalyse_Click appends so that the
    /// final run is closed.
    /// </summary>
    private System.Collections.Generic.List<string> branchNodeIds;

    /// <summary>
    /// Filled by UnionLinkShapes with nodes that are endpoints of two or more merged links, so it
    /// lists the nodes inside each union. ApplyEditsToLayer deletes their shapes and then clears
    /// the list.
    /// </summary>
    internal System.Collections.Generic.List<PCSWMM.TBaseNode> nodeSelection;

    /// <summary>
    /// Set on the link paths. It makes IsSummedField add Length values instead of averaging them,
    /// and it sends Apply to ApplyEditsToLayer.
    /// </summary>
    internal bool lengthWeighted;

    /// <summary>
    /// Set only for the SWMM layer at name index 0. It removes one field from averaging, turns on
    /// the LID collection and the percent clamping, forces area weights, and sends Apply to
    /// MergeSubcatchments.
    /// </summary>
    private bool mergeSubcatchments;

    /// <summary>
    /// Becomes true after ApplyEditsToLayer has committed link unions. It is internal so that code
    /// outside this class can read it after the dialog closes.
    /// </summary>
    internal bool hasChanges;

    /// <summary>
    /// LID units gathered from every merged subcatchment. The entries are the same objects that the
    /// source subcatchments hold, and UpdateLidAreaShares rewrites their Data[4].
    /// </summary>
    private System.Collections.Generic.List<LidSection.TLIDUnit> lidUnits;

    /// <summary>
    /// Parallel to lidUnits, index for index. Each entry is the area share of the matching LID,
    /// computed by GetLidShare.
    /// </summary>
    private System.Collections.Generic.List<double> lidAreas;

    /// <summary>
    /// Sum over the merged shapes of GetImperviousArea, that is, impervious area net of LID area,
    /// in converted units.
    /// </summary>
    private double impervArea;

    /// <summary>
    /// Sum of each shape's impervious area times its subcatchment field 15 value divided by 100.
    /// ApplyLidResults divides it by impervArea to get an area-weighted value.
    /// </summary>
    private double weightedImpervArea;

    private IContainer components;

    private System.Windows.Forms.Panel pnlResults;

    private Nevron.UI.WinForm.Controls.NRadioButton optAttributes1stShape;

    private NRadioButton optBlankAttributes;

    private System.Windows.Forms.Panel pnlMain;

    private System.Windows.Forms.Label lblTitle;

    private Nevron.UI.WinForm.Controls.NButton btnCancel;

    private Nevron.UI.WinForm.Controls.NButton btnAnalyse;

    private System.Windows.Forms.PictureBox picArea;

    private System.Windows.Forms.Label lblNotes;

    private System.Windows.Forms.Label lblResults;
    internal Nevron.UI.WinForm.Controls.NTreeList grid;
    private Nevron.UI.WinForm.Controls.NButton btnClose;
    private Nevron.UI.WinForm.Controls.NButton btnApply;
    private Nevron.UI.WinForm.Controls.NButton btnReport;
    private Nevron.UI.WinForm.Controls.NButton btnCopy;
    private Control4 tabControl;
    private System.Windows.Forms.Label lblNoFields;

    /// <summary>
    /// Looked up again on each access, so it follows whichever project the main window currently
    /// reports as active.
    /// </summary>
    private TBaseProject ActiveProject => this.formMain.GetActiveProject();


    /// <summary>
    /// Only prepares the first panel. No analysis runs until the Analyze button is clicked.
    /// </summary>
    public FormShapeUnion(FormMain mainForm)
    {
        this.HelpTopic = 50;
        this.formMain = mainForm;
        this.Owner = mainForm;
        this.lengthWeighted = false;
        this.mergeSubcatchments = false;
        this.nodeSelection = new System.Collections.Generic.List<TBaseNode>();
        // Must run before the lines below, because it creates every control that they configure.
        this.InitializeComponent();
        this.btnClose.Text = Localizer2.GetLocalizedString("32");
        this.btnApply.Text = Localizer2.GetLocalizedString("31");
        this.btnReport.Text = Localizer2.GetLocalizedString("1360");
        this.btnCopy.Text = Localizer2.GetLocalizedString("451");
        this.btnCancel.Text = Localizer2.GetLocalizedString("32");
        this.btnAnalyse.Text = Localizer2.GetLocalizedString("6799") + "...";
        this.optAttributes1stShape.Text = Localizer2.GetLocalizedString("1362");
        this.optBlankAttributes.Text = Localizer2.GetLocalizedString("1363");
        this.Text = Localizer2.GetLocalizedString("1364");
        this.lblNoFields.Text = Localizer2.GetLocalizedString("9082");
        this.lblNoFields.Visible = false;
        FormMain.ApplyButtonTheme(this);
        // The designer also sets this. ShowResults later switches the cancel role to btnClose.
        this.CancelButton = this.btnCancel;
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        this.lblResults.Text = null;
        this.pnlResults.Visible = false;
        // The results panel is moved to the top-left, because the designer places it beside the
        // main panel. The tab control is stacked on the grid so that only one of the two is shown
        // at a time.
        this.pnlResults.Location = AppHelpers.ScalePoint(11, 11);
        this.tabControl.Visible = false;
        this.tabControl.Location = this.grid.Location;
        this.grid.SelectionMode = Nevron.UI.WinForm.Controls.ItemSelectionMode.BoundsSelect;
        AppHelpers.ResizeCheckAndRadioButtons(this.pnlMain);
        // The results-panel buttons are wired here. btnCancel and btnAnalyse are wired in
        // InitializeComponent.
        this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
        this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
        this.btnReport.Click += new System.EventHandler(this.btnReport_Click);
        this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
        this.FormClosing += new FormClosingEventHandler(this.FormShapeUnion_FormClosing);
        // A remembered position is used only if both X and Y are non-zero. Otherwise the dialog
        // opens at a scaled default of 16, 110.
        if (FormShapeUnion.lastLocation.X != 0 && FormShapeUnion.lastLocation.Y != 0)
        {
            this.Location = FormShapeUnion.lastLocation;
        }
        else
        {
            this.Location = AppHelpers.ScalePoint(16, 110);
        }
        this.Load += new System.EventHandler(this.FormShapeUnion_Load);
        // Fits the window to the main panel first. InitializeSummary may then widen both and
        // recompute the final size from the Cancel button.
        this.ClientSize = this.pnlMain.Size;
        this.InitializeSummary();

    }

    /// <summary>
    /// Applies the Nevron palette at load time and matches the form's back colour to it.
    /// </summary>
    private void FormShapeUnion_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
    }

    /// <summary>
    /// Saves the position in the static field so that the next instance opens in the same place.
    /// </summary>
    void FormShapeUnion_FormClosing(object sender, FormClosingEventArgs e)
    {
        FormShapeUnion.lastLocation = this.Location;
    }

    /// <summary>
    /// Fills the first panel only when the current layer is a vector layer. It then widens the
    /// panel to fit the longer of the two labels plus a 20 pixel margin, shifting both buttons
    /// right by the same amount.
    /// </summary>
    private void InitializeSummary()
    {
        string str;
        TatukGIS.NDK.TGIS_LayerVector layer = this.formMain.GetCurrentLayer() as TatukGIS.NDK.TGIS_LayerVector;
        if (layer != null)
        {
            str = this.formMain.GetLayerDisplayName(layer);
            this.selectedCount = AppHelpers.GetSelectedShapeIds(layer).Count;
            this.lblTitle.Text = string.Format(Localizer2.GetLocalizedString("1365"), this.selectedCount, str);
            this.lblNotes.Text = Localizer2.GetLocalizedString("1366");
            this.btnAnalyse.Enabled = true;
            this.Text = Localizer2.GetLocalizedString("2286") + AppConstants.ColonSeparator() + layer.Name;
        }
        // Example: lblNotes at X 66 with width 300 needs 386. If the title's right edge plus 20 is
        // smaller, 386 minus the panel width 350 gives 36, so the panel grows by 36 and both
        // buttons move 36 to the right.
        int width = this.lblNotes.Location.X + this.lblNotes.Width + 20;
        if (this.lblTitle.Bounds.Right + 20 > width)
        {
            width = this.lblTitle.Bounds.Right + 20;
        }
        width -= this.pnlMain.Width;
        if (width > 0)
        {
            this.pnlMain.Width += width;
            this.btnAnalyse.Location = new System.Drawing.Point(this.btnAnalyse.Location.X + width, this.btnAnalyse.Location.Y);
            this.btnCancel.Location = new System.Drawing.Point(this.btnCancel.Location.X + width, this.btnCancel.Location.Y);
        }
        // The client area ends 12 pixels beyond the Cancel button on the right and at the bottom.
        width = this.btnCancel.Bounds.Right + 12;
        this.ClientSize = new System.Drawing.Size(width, this.btnCancel.Bounds.Bottom + 12);
    }

    /// <summary>
    /// Turns the selected links into records and orders them. It returns true without doing
    /// anything for layers other than the link layer, at name index 3 under EPANET and 5 otherwise,
    /// so that btnAnalyse_Click can go on to the area and generic paths. It returns false after
    /// reporting the problem when the selection cannot be chained.
    /// </summary>
    private bool BuildLinkChain()
    {
        int index = 0;
        TatukGIS.NDK.TGIS_Shape shape = null;
        TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.GetCurrentLayer();
        int n = this.formMain.GetLayerNameIndex(layer.Name);
        if (this.formMain.IsEpanetEngine())
        {
            if (n != 3)
            {
                return true;
            }
        }
        else if (n != 5)
        {
            return true;
        }
        this.records = new List<ShapeRecord>();
        List<long> selected = AppHelpers.GetSelectedShapeIds(layer);
        for (int i = 0; i < selected.Count; i++)
        {
            shape = layer.GetShape(selected[i]);
            // Field values are read from the editable form of the shape, as everywhere else in
            // this class.
            shape = shape.MakeEditable();
            string field = AppHelpers.GetShapeFieldString(shape, "InletNode");
            string outletNode = AppHelpers.GetShapeFieldString(shape, "OutletNode");
            ShapeRecord shapeRecord = new ShapeRecord(field, outletNode, shape.Uid);
            this.records.Add(shapeRecord);
        }
        if (this.formMain.IsEpanetEngine())
        {
            // EPANET links are walked without regard to their direction and split at branch nodes.
            // If no segment holds two or more links, nothing can be merged, and
            // ShowNotConnectedMessage also closes the dialog.
            List<ShapeRecord> segments = this.BuildLinkSegments(out bool hasUnion);
            if (!hasUnion)
            {
                this.ShowNotConnectedMessage();
                return false;
            }
            this.records = segments;
            return true;
        }

        // Linear search for the first unlocked record whose inlet equals the given node, compared
        // case-insensitively and trimmed. It locks the record so that it can never be used twice.
        // It writes the shared index variable, so it must not be called inside another loop over
        // index.
        ShapeRecord FindNextByInlet(string node)
        {
            for (index = 0; index < this.records.Count; index++)
            {
                if (!this.records[index].IsLocked && AppHelpers.EqualsIgnoreCaseTrimmed(this.records[index].Title, node))
                {
                    this.records[index].IsLocked = true;
                    return this.records[index];
                }
            }
            return null;
        }

        int head;
        // The head is the first record whose inlet is nobody's outlet. Example: with A n1→n2, B
        // n2→n3 and C n3→n4 in any order, only n1 is unmatched, so A becomes the head.
        for (head = 0; head < this.records.Count; head++)
        {
            string inlet = this.records[head].Title;
            index = 0;
            while (index < this.records.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(this.records[index].Source, inlet))
            {
                index++;
            }
            if (index == this.records.Count)
            {
                break;
            }
        }
        if (head < this.records.Count)
        {
            this.headRecord = this.records[head];
        }
        List<ShapeRecord> chain = new List<ShapeRecord>()
        {
            this.headRecord
        };
        ShapeRecord current = this.headRecord;
        current.IsLocked = true;
        // Follows outlets downstream. From A's outlet n2 it finds B, from n3 it finds C, and the
        // walk stops on a miss or once every record is placed.
        while (true)
        {
            current = FindNextByInlet(current.Source);
            if (current == null)
            {
                break;
            }
            chain.Add(current);
            if (chain.Count == this.records.Count)
            {
                break;
            }
        }
        // A chain that is shorter than the selection means there is a gap or a fork. Records are
        // matched to the chain by shape uid, and every one left out is listed by its Name field.
        if (chain.Count != this.records.Count)
        {
            string message = "";
            for (int j = 0; j < this.records.Count; j++)
            {
                index = 0;
                while (index < chain.Count && this.records[j].Length != chain[index].Length)
                {
                    index++;
                }
                if (index == chain.Count)
                {
                    message = message + ", " + AppHelpers.GetShapeFieldString(layer.GetShape(this.records[j].Length), "Name");
                }
            }
            if (message != "")
            {
                // Removes the leading ", " that the loop puts before the first name.
                message = message.Substring(2);
                message = this.formMain.GetLayerDisplayName(layer) + AppConstants.ColonSeparator() + string.Format(Localizer2.GetLocalizedString("1368"), message);
                // Messages longer than 256 characters go to the log window instead of a message
                // box. The same rule is used for every error text in this class.
                if (message.Length > 256)
                {
                    this.formMain.WriteLogMessage(message, AppConstants.ApplicationTitle);
                }
                else
                {
                    FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                }
            }
            return false;
        }
        // From here on, records holds the links in upstream-to-downstream order, which
        // UnionLinkShapes relies on for its inlet and outlet values.
        this.records = chain;
        return true;
    }

    /// <summary>
    /// Walks the outlet of every chain record except the last and keeps the nodes that have more
    /// than two links in the active project, because a union must stop there. The last outlet is
    /// left out because btnAnalyse_Click appends it itself. Any outlet that cannot be found makes
    /// the method report all missing nodes and return false.
    /// </summary>
    private bool CollectBranchNodes()
    {
        TBaseNode tbasenode;
        string txt = "";
        this.branchNodeIds = new List<string>();
        for (int i = 0; i < this.records.Count - 1; i++)
        {
            tbasenode = this.ActiveProject.FindNodeInAnyList(this.records[i].Source);
            if (tbasenode != null)
            {
                if (tbasenode.Links.Count > 2)
                {
                    this.branchNodeIds.Add(tbasenode.ID);
                }
            }
            else
            {
                txt += string.Format(Localizer2.GetLocalizedString("2633"), this.records[i].Source);
            }
        }
        if (txt != "")
        {
            if (txt.Length > 256)
            {
                this.formMain.WriteLogMessage(txt, AppConstants.ApplicationTitle);
            }
            else
            {
                FormMessage.ShowTextWithIcon(txt, MessageBoxIcon.Hand);
            }
            return false;
        }
        return true;
    }

    private void btnCancel_Click(object sender, System.EventArgs e) => this.Close();

    /// <summary>
    /// Runs one analysis path, fills the preview, and switches to the results panel. Any exception
    /// is shown in the error dialog instead of being propagated.
    /// </summary>
    private void btnAnalyse_Click(object sender, System.EventArgs e)
    {
        try
        {
            // Analysis runs only when both method_0 and method_1 of the realtime run manager
            // return false. Otherwise ShowHelp of that manager is called.
            if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
            {
                TatukGIS.NDK.TGIS_LayerVector iLayerVector = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.GetCurrentLayer();
                int layerIndex = this.formMain.GetLayerNameIndex(iLayerVector.Name);
                bool bool2 = this.formMain.IsValidLayerType(layerIndex);

                if (!this.formMain.ValidateShapeUnionLayer())
                {
                    return;
                }
                // The notice is shown when the layer has no active fields. Its background is
                // copied from the grid fill, solid or the first gradient colour, so that it blends
                // into the grid.
                this.lblNoFields.Visible = LayerUtils.CountActiveFields(iLayerVector) == 0;
                if (this.grid.FillInfo.FillStyle == FillStyle.Solid)
                {
                    this.lblNoFields.BackColor = this.grid.FillInfo.Color;
                }
                else if (this.grid.FillInfo.FillStyle == FillStyle.Gradient)
                {
                    this.lblNoFields.BackColor = this.grid.FillInfo.Gradient1;
                }
                // BuildLinkChain has already reported any failure, so this only stops the
                // analysis.
                if (!this.BuildLinkChain())
                {
                    return;
                }
                if (bool2)
                {
                    if (this.formMain.IsKindFiveName(iLayerVector.Name))
                    {
                        // The link path. lengthWeighted must be set before any FillTreeList call,
                        // because that flag also controls how IsSummedField treats Length.
                        this.lengthWeighted = true;
                        this.formMain.gclass34_0.PrepareProject();
                        if (this.formMain.IsEpanetEngine())
                        {
                            this.AnalyzeEpanetLinks();
                        }
                        else
                        {
                            if (!this.CollectBranchNodes())
                            {
                                return;
                            }
                            // Closes the final run. Without this node the last group in
                            // AnalyzeSwmmLinks would never find its end and would go past the
                            // chain.
                            this.branchNodeIds.Add(this.records[this.records.Count - 1].Source);
                            this.AnalyzeSwmmLinks();
                        }
                    }
                    else if (this.formMain.IsSwmmEngine() && (layerIndex == 0))
                    {
                        // Merging SWMM subcatchments. Field events are suspended for the whole
                        // analysis, and the finally block resumes them even if the analysis
                        // throws.
                        this.mergeSubcatchments = true;
                        PcswmmVectorLayer pcswmmLayer = iLayerVector as PcswmmVectorLayer;
                        if (pcswmmLayer != null)
                        {
                            try
                            {
                                pcswmmLayer.SuspendFieldEvents();
                                this.AnalyzeAreaUnion(iLayerVector);
                            }
                            finally
                            {
                                pcswmmLayer.ResumeFieldEvents();
                            }
                        }
                        else
                        {
                            this.AnalyzeAreaUnion(iLayerVector);
                        }
                        // The second format argument is the number of source columns, that is, the
                        // grid columns minus the three fixed ones.
                        this.lblResults.Text = string.Format(Localizer2.GetLocalizedString("1370"), 1, (AppConstants.DisplayLabels()[0].ToLower()), ((this.grid.Columns.Count - 3)), AppConstants.ToolbarLabels()[0].ToLower());
                    }
                }
                else if (this.formMain.GetRunoffSettings().IsSubcatchmentLayer(iLayerVector))
                {
                    // Subcatchments of the runoff-settings layer use the same area union, but
                    // mergeSubcatchments stays false, so no LID handling and no percent clamping
                    // take place.
                    this.AnalyzeAreaUnion(iLayerVector);
                    this.lblResults.Text = string.Format(Localizer2.GetLocalizedString("1370"), 1, ArmLayerController.savedLayerName, (this.grid.Columns.Count - 3), ArmLayerController.savedLayerName);
                }
                else
                {
                    this.AnalyzeGenericUnion();
                    this.lblResults.Text = string.Format(Localizer2.GetLocalizedString("1370"), 1, Localizer2.GetLocalizedString("1371"), (this.grid.Columns.Count - 3), Localizer2.GetLocalizedString("1372"));
                }
                // AnalyzeSwmmLinks sets Tag to the tab control when no tab could be filled. The
                // dialog is already closed in that case, so the results must not be shown.
                if (this.Tag == this.tabControl)
                {
                    return;
                }
                this.ShowResults();
                // Centres the window in the primary screen's working area. Example: a 1920 pixel
                // wide area and an 800 pixel wide form give X = 560.
                int x = (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
                int y = (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;
                this.Location = new System.Drawing.Point(x, y);
                this.btnApply.Focus();
                return;
            }
            this.formMain.GetRealtimeRunManager().ShowHelp();
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Switches the dialog to the results panel, sized to that panel plus a 12 pixel margin. Close
    /// becomes the cancel button and Apply the accept button, and the border becomes sizable with
    /// the Resize handler hooked.
    /// </summary>
    public void ShowResults()
    {
        this.ClientSize = new System.Drawing.Size(this.pnlResults.Bounds.Right + 12, this.pnlResults.Bounds.Bottom + 12);
        this.pnlMain.Visible = false;
        this.pnlResults.Visible = true;
        this.btnApply.Enabled = true;
        this.CancelButton = this.btnClose;
        this.AcceptButton = this.btnApply;
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
        this.Resize += new System.EventHandler(this.FormShapeUnion_Resize);
        this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;

        // The first panel is shown first, so this opens the dialog modally only if it is not yet
        // visible. ShowDialog does not return until the dialog is closed.
        if (!this.Visible)
        {
            ShowDialog();
        }

    }

    /// <summary>
    /// Best-fits the columns, then raises any column narrower than 68 pixels to 68. The three fixed
    /// columns are pinned so that they stay in view while the per-shape columns scroll; this needs
    /// at least three columns, and BuildColumns always creates three.
    /// </summary>
    private void ConfigureTreeList(NTreeList treeList)
    {
        treeList.AutoSizeColumns = false;
        treeList.ShowRowHeader = false;
        treeList.BestFitAllColumns();
        treeList.ColumnHeaderHeight = 50;
        for (int i = 0; i < treeList.Columns.Count; i++)
        {
            if (treeList.Columns[i].MinimumWidth < 68)
            {
                treeList.Columns[i].MinimumWidth = 68;
            }
        }
        treeList.Columns[0].PinMode = TreeListColumnPinMode.Pinned;
        treeList.Columns[1].PinMode = TreeListColumnPinMode.Pinned;
        treeList.Columns[2].PinMode = TreeListColumnPinMode.Pinned;
        treeList.SelectionMode = ItemSelectionMode.BoundsSelect;
        treeList.ShowFocusedItemCues = false;
    }

    /// <summary>
    /// Lays out the results panel only while it is visible. The grid and the tab control share one
    /// size, and the four buttons are right-aligned on one row, 6 pixels apart.
    /// </summary>
    private void FormShapeUnion_Resize(object sender, System.EventArgs e)
    {
        if (this.pnlResults.Visible)
        {
            this.SuspendLayout();
            this.pnlResults.Width = this.Width - AppHelpers.ScaleHorizontal(35);
            this.pnlResults.Height = this.Height - AppHelpers.ScaleVertical(53);
            int width = this.pnlResults.Width - AppHelpers.ScaleHorizontal(6);
            int height = this.pnlResults.Height - AppHelpers.ScaleVertical(35) - this.grid.Location.Y;
            this.grid.Size = new System.Drawing.Size(width, height);
            this.tabControl.Size = new System.Drawing.Size(width, height);
            height = this.grid.Location.Y + this.grid.Height + AppHelpers.ScaleVertical(6);
            // Example with the designer sizes: a panel 776 wide and 75-pixel buttons put Close at
            // 776 − 3 − 75 = 698, Apply at 617, Report at 536 and Copy at 455, which matches the
            // designer positions.
            width = this.pnlResults.Width - 3 - this.btnClose.Width;
            this.btnClose.Location = new System.Drawing.Point(width, height);
            width = width - 6 - this.btnApply.Width;
            this.btnApply.Location = new System.Drawing.Point(width, height);
            width = width - 6 - this.btnReport.Width;
            this.btnReport.Location = new System.Drawing.Point(width, height);
            width = width - 6 - this.btnCopy.Width;
            this.btnCopy.Location = new System.Drawing.Point(width, height);
            this.ResumeLayout();
        }
    }

    /// <summary>
    /// Builds the union of two or more selected polygons as a new shape. Its non-numeric attributes
    /// come from the largest shape, and its numeric fields are summed or area-weighted by
    /// AggregateFieldValues. It then gets a new name, its centroid and an outlet, and one grid row
    /// per field explains each value.
    /// </summary>
    private void AnalyzeAreaUnion(TatukGIS.NDK.TGIS_LayerVector layer)
    {
        // True when this is the runoff-settings subcatchment layer. It chooses the ID generator
        // and the rule for checking whether a name is already taken.
        bool bool2 = this.formMain.GetRunoffSettings().IsSubcatchmentLayer(layer);
        System.Collections.Generic.List<string> numericFields = LayerUtils.GetNumericFieldNames(layer);
        // X and Y are left out of the averaging because they are set from the centroid of the
        // union further down.
        numericFields.Remove("X");
        numericFields.Remove("Y");
        string excludedName = FieldCatalog.GetSubcatchmentFields()[23].GetLayerFieldName();

        // When subcatchments are merged, the field named by subcatchment field 23 is also left
        // out, because ApplyLidResults sets it from the LID count.
        if (this.mergeSubcatchments)
        {
            numericFields = numericFields.Where(fieldName => !AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, excludedName)).ToList();
        }

        System.Collections.Generic.List<long> shapeIds = AppHelpers.GetSelectedShapeIds(layer);
        // With fewer than two shapes there is nothing to union, and the grid stays empty.
        if (shapeIds.Count < 2)
        {
            return;
        }
        System.Collections.Generic.List<string> sourceNames = new System.Collections.Generic.List<string>();
        // This also fills sourceNames with every source name, in selection order, for the common-name
        // check below.
        TatukGIS.NDK.TGIS_Shape sourceShape = this.FindLargestShape(layer, shapeIds, sourceNames);
        TatukGIS.NDK.TGIS_Shape newShape = this.UnionSelectedShapes(layer, shapeIds);
        VectorLayerExtensions.CopyShapeAttributes(layer, sourceShape, newShape);
        System.Collections.Generic.Dictionary<string, string> vf = FieldCatalog.GetReadOnlyFields(layer);
        // Runs after CopyShapeAttributes, so the numeric fields it computes overwrite the values
        // copied from the largest shape.
        this.AggregateFieldValues(layer, shapeIds, newShape, numericFields);
        string str = null;
        if (bool2)
        {
            str = this.formMain.GetRunoffSettings().GenerateId();
        }
        else
        {
            str = this.formMain.GetProject().GenerateSubcatchId(true);
        }
        newShape.SetField("Name", str);
        // A freshly generated ID is always assigned first. ApplyCommonName then replaces it only
        // when the source names share a name that is not already in use.
        this.ApplyCommonName(newShape, sourceNames, bool2);
        newShape.SetField("X", newShape.Centroid().X);
        newShape.SetField("Y", newShape.Centroid().Y);
        // A common outlet is kept only when every source shape has the same one. Otherwise the
        // outlet is chosen again through AssignOutlet.
        str = this.GetCommonOutlet(layer, shapeIds);
        bool hasCommonOutlet;
        if (string.IsNullOrEmpty(str))
        {
            this.formMain.AssignOutlet(newShape, null);
            hasCommonOutlet = false;
        }
        else
        {
            newShape.SetField("Outlet", str);
            hasCommonOutlet = true;
        }
        FormShapeUnion.BuildColumns(shapeIds.Count, this.grid);
        if (this.mergeSubcatchments)
        {
            // Fills the LID lists and impervious totals now, before the rows are built, because
            // ApplyLidResults reads them further down.
            this.CollectLidUnits(layer, shapeIds);
        }
        string expressionNote = Localizer2.GetLocalizedString("8236");
        string weightedNote = Localizer2.GetLocalizedString("1378");
        string zeroedNote = Localizer2.GetLocalizedString("1379");
        LayerFieldConfig vi = VectorLayerExtensions.GetOrCreateLayerWrapper(layer);
        System.Collections.Generic.List<ColumnInfo2> columns = this.formMain.GIStable.GetFieldsForLayer(layer, true, true);
        str = ShapeExtensions.GetName(sourceShape);
        string largestShapeNote = string.Format(Localizer2.GetLocalizedString("1373"), str);
        // First pass: one row per table column. Expression fields show no merged value and get the
        // expression note. Name, X and Y get no note, and Outlet gets a note only when the outlet
        // had to be reassigned.
        for (int i = 0; i < columns.Count; i++)
        {
            ColumnInfo2 column = columns[i];
            string fieldName = column.name;
            NTreeListNode ntreeListNode = new NTreeListNode();
            PCSWMM.LyrProp.TField layerField = vi.FindFieldAny(fieldName);
            bool isExpression = layerField != null && layerField.IsExpression;
            NTreeListNodeStringSubItem ntreeListNodeStringSubItem = new NTreeListNodeStringSubItem();
            ntreeListNodeStringSubItem.Text = column.caption;
            ntreeListNodeStringSubItem.Column = this.grid.Columns[0];
            ntreeListNode.SubItems.Add(ntreeListNodeStringSubItem);
            ntreeListNodeStringSubItem = new NTreeListNodeStringSubItem();
            if (isExpression)
            {
                ntreeListNodeStringSubItem.Text = string.Empty;
            }
            else
            {
                ntreeListNodeStringSubItem.Text = AppHelpers.GetShapeFieldString(newShape, fieldName);
            }
            ntreeListNodeStringSubItem.Column = this.grid.Columns[1];
            ntreeListNode.SubItems.Add(ntreeListNodeStringSubItem);
            ntreeListNodeStringSubItem = new NTreeListNodeStringSubItem();
            if (isExpression)
            {
                ntreeListNodeStringSubItem.Text = expressionNote;
            }
            else if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Name") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "X") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Y"))
            {
                ntreeListNodeStringSubItem.Text = "";
            }
            else if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Outlet"))
            {
                if (hasCommonOutlet)
                {
                    ntreeListNodeStringSubItem.Text = string.Empty;
                }
                else
                {
                    ntreeListNodeStringSubItem.Text = Localizer2.GetLocalizedString("1374");
                }
            }
            else
            {
                ntreeListNodeStringSubItem.Text = largestShapeNote;
            }
            ntreeListNodeStringSubItem.Column = this.grid.Columns[2];
            ntreeListNode.SubItems.Add(ntreeListNodeStringSubItem);
            for (int j = 0; j < shapeIds.Count; j++)
            {
                sourceShape = layer.GetShape(shapeIds[j]);
                sourceShape = sourceShape.MakeEditable();
                ntreeListNodeStringSubItem = new NTreeListNodeStringSubItem();
                ntreeListNodeStringSubItem.Text = AppHelpers.GetShapeFieldString(sourceShape, fieldName);
                ntreeListNodeStringSubItem.Column = this.grid.Columns[j + 3];
                ntreeListNode.SubItems.Add(ntreeListNodeStringSubItem);
            }
            // The field name is stored in the row Tag. The second pass and ApplyLidResults use it
            // to find the row again.
            ntreeListNode.Tag = fieldName;
            this.grid.Nodes.Add(ntreeListNode);
        }
        // Area is recomputed from the union's geometry only when the main window's settings flag
        // is set and the engine is SWMM. The recomputed text is written back into the shape as
        // well.
        bool recomputeArea = formMain.GetSettingsFlag() && formMain.IsSwmmEngine();
        // Second pass, over numeric non-expression fields only. It finds the field's row by Tag
        // and replaces the largest-shape note with a note for Area, Width or Length, the zeroed
        // note for read-only fields, or the weighted note for everything else.
        for (int k = 0; k < numericFields.Count; k++)
        {
            PCSWMM.LyrProp.TField layerField = vi.FindFieldAny(numericFields[k]);
            if (layerField == null || !layerField.IsExpression)
            {
                NTreeListNode ntreeListNode = null;
                int l;
                for (l = 0; l < this.grid.Nodes.Count; l++)
                {
                    ntreeListNode = (NTreeListNode)this.grid.Nodes[l];
                    str = ntreeListNode.Tag.ToString();
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(str, numericFields[k]))
                    {
                        break;
                    }
                }
                if (l != this.grid.Nodes.Count)
                {
                    NTreeListNodeStringSubItem subItem = (NTreeListNodeStringSubItem)ntreeListNode.SubItems[2];
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(str, "Area"))
                    {
                        if (recomputeArea)
                        {
                            subItem.Text = Localizer2.GetLocalizedString("454");
                            subItem = (NTreeListNodeStringSubItem)ntreeListNode.SubItems[1];
                            subItem.Text = ShapeMeasures.FormatArea(newShape);
                            newShape.SetField(str, subItem.Text);
                        }
                        else
                        {
                            subItem.Text = Localizer2.GetLocalizedString("1376");
                        }
                    }
                    else if (AppHelpers.EqualsIgnoreCaseTrimmed(str, "Width"))
                    {
                        // Width and Length test IsMapReady in opposite ways. The branch that takes
                        // the 1377 note also refreshes the merged cell from the shape.
                        if (!this.formMain.IsMapReady)
                        {
                            subItem.Text = Localizer2.GetLocalizedString("1377");
                            subItem = (NTreeListNodeStringSubItem)ntreeListNode.SubItems[1];
                            subItem.Text = AppHelpers.GetShapeFieldString(newShape, str);
                        }
                        else
                        {
                            subItem.Text = weightedNote;
                        }
                    }
                    else if (AppHelpers.EqualsIgnoreCaseTrimmed(str, "Length"))
                    {
                        if (this.formMain.IsMapReady)
                        {
                            subItem.Text = Localizer2.GetLocalizedString("1377");
                            subItem = (NTreeListNodeStringSubItem)ntreeListNode.SubItems[1];
                            subItem.Text = AppHelpers.GetShapeFieldString(newShape, str);
                        }
                        else
                        {
                            subItem.Text = weightedNote;
                        }
                    }
                    else if (vf.ContainsKey(str))
                    {
                        subItem.Text = zeroedNote;
                    }
                    else
                    {
                        subItem.Text = weightedNote;
                    }
                }
            }
        }
        if (this.mergeSubcatchments)
        {
            this.ApplyLidResults(newShape);
        }
        // GetResultShape reads this later, and Apply adds it to the layer.
        this.grid.Tag = newShape;
        this.ConfigureTreeList(this.grid);
        AppHelpers.ResetCursor();
    }

    /// <summary>
    /// Sets the LID-related fields of the merged subcatchment and updates their grid rows. It does
    /// nothing when no source subcatchment had LIDs. Areas are rounded to 2 decimals before being
    /// compared, so a tiny difference counts as equal.
    /// </summary>
    private void ApplyLidResults(TatukGIS.NDK.TGIS_Shape shape)
    {
        if (this.lidUnits == null || this.lidUnits.Count == 0)
        {
            return;
        }

        var areaAreteria = FieldCatalog.GetSubcatchmentFields()[15].GetLayerFieldName();
        var lidsKey = FieldCatalog.GetSubcatchmentFields()[23].GetLayerFieldName();
        var trackKey = FieldCatalog.GetSubcatchmentFields()[24].GetLayerFieldName();
        TatukGIS.NDK.TGIS_LayerVector lyrProjectSubs = formMain.GetFirstLayer();
        var totalLidArea = Math.Round(GetLIDsArea(), 2);
        var totalArea = Math.Round(ConvertAreaUnits(AppHelpers.ToDoubleOrZero(shape.GetField("Area"))), 2);

        for (int i = 0; i < grid.Nodes.Count; i++)
        {
            if (grid.Nodes[i].Tag is string)
            {
                NTreeListNode ntvNode = (NTreeListNode)grid.Nodes[i];
                string tag = (string)ntvNode.Tag;

                Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem ntdSubItem = (Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem)ntvNode.SubItems[1];


                // The LID count field gets the number of collected units, for example 3 when two
                // sources had 2 and 1 LIDs.
                if (AppHelpers.EqualsIgnoreCaseTrimmed(tag, lidsKey))
                {
                    var countCombos = lidUnits.Count;

                    ntdSubItem.Text = countCombos.ToString();
                    ntdSubItem = (Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem)ntvNode.SubItems[2];
                    ntdSubItem.Text = string.Empty;
                    shape.SetField(lidsKey, countCombos);
                }
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(tag, trackKey))
                {
                    ntdSubItem.Text = PCSWMM.TSubcatch.JoinLidIds(lidUnits);
                    shape.SetField(trackKey, ntdSubItem.Text);
                    ntdSubItem = (Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem)ntvNode.SubItems[2];
                    ntdSubItem.Text = string.Empty;
                }
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(tag, "Imperv"))
                {
                    // Imperv becomes the impervious area as a percentage of the non-LID area.
                    // Example: totalArea 20000, LID area 2000 and impervArea 9000 give
                    // 9000·100/18000 = 50. The row is left unchanged when LIDs cover the whole
                    // area.
                    if (totalArea > totalLidArea)
                    {

                        var value = (impervArea * 100d / (totalArea - totalLidArea));
                        formMain.SetShapeAttribute(shape, tag, value, false, LayerFieldConfig.GetFieldsByAttribute(lyrProjectSubs, tag), false);
                        ntdSubItem.Text = Math.Round(value, 3).ToString();
                        ntdSubItem = (Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem)ntvNode.SubItems[2];
                        ntdSubItem.Text = Localizer2.GetLocalizedString("9822");
                    }
                }
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(tag, areaAreteria) && totalArea > totalLidArea && impervArea > 0d)
                {
                    var value = weightedImpervArea * 100d / impervArea;
                    shape.SetField(tag, value);
                    ntdSubItem.Text = Math.Round(value, 3).ToString();
                    ntdSubItem = (Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem)ntvNode.SubItems[2];
                    ntdSubItem.Text = Localizer2.GetLocalizedString("1377");

                }
            }
        }

        // Runs after Imperv has been rewritten above, because the impervious area computed inside
        // depends on it.
        UpdateLidAreaShares(shape);

    }

    /// <summary>
    /// Turns each stored LID area into a percentage of the merged shape's impervious area and
    /// writes it into that LID's Data[4]. Example: a LID share of 900 against 9000 becomes "10".
    /// Nothing changes when that area is zero. lidAreas and lidUnits are filled in pairs, so index
    /// i matches in both lists.
    /// </summary>
    private void UpdateLidAreaShares(TatukGIS.NDK.TGIS_Shape shape)
    {
        double impervArea = this.GetImperviousArea(shape, this.GetLIDsArea());
        if (impervArea > 0d)
        {
            for (int i = 0; i < this.lidAreas.Count; i++)
            {
                double sharePercent = Math.Round((this.lidAreas[i] * 100d) / impervArea, 3);
                this.lidUnits[i].Data[4] = sharePercent.ToString();
            }
        }
    }

    /// <summary>
    /// Builds a throwaway subcatchment with no project, holding only the collected LIDs, so that
    /// TotalLidArea can add up their areas.
    /// </summary>
    private double GetLIDsArea() => new TSubcatch((TProject)null) { LIDs = lidUnits }.TotalLidArea();

    /// <summary>
    /// Resets and refills lidUnits, lidAreas, impervArea and weightedImpervArea from the selected
    /// shapes in selection order, looking each subcatchment up by the shape's name. The returned
    /// string is always string.Empty.
    /// </summary>
    private string CollectLidUnits(TatukGIS.NDK.TGIS_LayerVector layer, List<long> shapeIds)
    {
        string name;
        string result = string.Empty;
        string areaKey = FieldCatalog.GetSubcatchmentFields()[15].GetLayerFieldName();
        lidAreas = new List<double>();
        lidUnits = new List<LidSection.TLIDUnit>();
        impervArea = 0;
        weightedImpervArea = 0;
        for (int i = 0; i < shapeIds.Count; i++)
        {
            var shape = layer.GetShape(shapeIds[i]);
            shape = shape.MakeEditable();
            name = ShapeExtensions.GetName(shape);
            var tSubcatch = formMain.GetProject().FindSubcatch(name);
            var valuePerv = tSubcatch.TotalLidArea();
            var value = GetImperviousArea(shape, valuePerv);

            impervArea += value;
            // Field 15 is read from the shape as a percentage and applied to this shape's
            // impervious area before it is summed.
            weightedImpervArea += (value * AppHelpers.ToDoubleOrZero(shape.GetField(areaKey)) / 100d);

            if (tSubcatch != null && tSubcatch.LIDs.Count > 0)
            {
                for (int j = 0; j < tSubcatch.LIDs.Count; j++)
                {
                    lidUnits.Add(tSubcatch.LIDs[j]);
                    // Each LID is stored together with its area share, so that index i refers to
                    // the same LID in both lists.
                    lidAreas.Add(this.GetLidShare(value, tSubcatch.LIDs[j]));
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Net impervious area: the shape's Area field, converted by ConvertAreaUnits and rounded to 2
    /// decimals, minus the LID area, times the Imperv percentage. Example: Area 2 under SI gives
    /// 20000; with a LID area of 2000 and Imperv 45 the result is 18000·45/100 = 8100. When the LID
    /// area is at least the total area, the result is 0.
    /// </summary>
    private double GetImperviousArea(TatukGIS.NDK.TGIS_Shape shape, double lidArea)
    {
        double area = AppHelpers.ToDoubleOrZero(shape.GetField("Area"));
        double imperv = AppHelpers.ToDoubleOrZero(shape.GetField("Imperv"));
        area = Math.Round(ConvertAreaUnits(area), 2);
        lidArea = Math.Round(lidArea, 2);
        if (area > lidArea)
        {
            area -= lidArea;
            area = (area * imperv) / 100d;
        }
        else
        {
            area = 0d;
        }
        return area;
    }

    /// <summary>
    /// Scales the Area field value by a factor that depends on the unit system. Under SI it divides
    /// by 1/10000, so 2 becomes 20000. With no project, or with another unit system, it divides by
    /// 22956E-09.
    /// </summary>
    private double ConvertAreaUnits(double area)
    {
        if (this.formMain.GetProject() != null && this.formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
        {
            return area / (1d / 10000);
        }
        return area / 22956E-09;
    }

    /// <summary>
    /// Applies the LID's Data[4], read as a percentage, to the given area. Example: 8100 with "10"
    /// gives 810, and a value that cannot be parsed gives 0.
    /// </summary>
    private double GetLidShare(double area, LidSection.TLIDUnit lidUnit)
    {
        double value = AppHelpers.ParseDoubleOrZero(lidUnit.Data[4]);
        area = (area * value) / 100d;
        return area;
    }

    /// <summary>
    /// Replaces the name with the sources' common name only when that name is free. On the runoff
    /// layer that means IdExists returns false; otherwise the name must not be in
    /// shapeNameIndexes[0]. If there is no common name, the generated name stays.
    /// </summary>
    private void ApplyCommonName(TatukGIS.NDK.TGIS_Shape shape, System.Collections.Generic.List<string> names, bool isArmLayer)
    {
        string item;
        if (FormShapeUnion.TryGetCommonPrefix(names, out item))
        {
            if (isArmLayer)
            {
                if (!this.formMain.GetRunoffSettings().IdExists(item))
                {
                    shape.SetField("Name", item);
                    return;
                }
            }
            else if (!this.formMain.shapeNameIndexes[0].Contains(item))
            {
                shape.SetField("Name", item);
            }
        }
    }

    /// <summary>
    /// Unions the selected shapes one at a time into the editable first shape, in selection order,
    /// and advances the progress counter after each one. With a single id it returns the editable
    /// first shape unchanged. The wait cursor is reset in finally even if a union throws.
    /// </summary>
    private TGIS_Shape UnionSelectedShapes(TGIS_LayerVector layer, List<long> shapeIds)
    {
        TGIS_Shape mergedShape = layer.GetShape(shapeIds[0]);
        mergedShape = mergedShape.MakeEditable();
        AppHelpers.ShowWaitCursor();

        try
        {
            var progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("2643"), layer.Caption), shapeIds.Count, false);
            for (int i = 1; i < shapeIds.Count; i++)
            {
                var nextShape = layer.GetShape(shapeIds[i]);
                nextShape = nextShape.MakeEditable();
                mergedShape = ShapeExtensions.Union(mergedShape, nextShape, null);
                progress.Increment(0);
            }
            progress.Finish();
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
        return mergedShape;
    }

    /// <summary>
    /// Returns the shape with the largest area, keeping the first one on ties. It also adds every
    /// shape's name to names, in selection order. Because the comparison starts from 0 and is
    /// strict, the result stays null if no shape has an area above zero.
    /// </summary>
    private TGIS_Shape FindLargestShape(TGIS_LayerVector layer, System.Collections.Generic.List<long> shapeIds, System.Collections.Generic.List<string> names)
    {
        TGIS_Shape result = null;
        double maxArea = 0.0;

        for (int i = 0; i < shapeIds.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(shapeIds[i]);
            shape = shape.MakeEditable();

            string id = ShapeExtensions.GetName(shape);
            names.Add(id);

            if (shape.Area() > maxArea)
            {
                maxArea = shape.Area();
                result = shape;
            }
        }

        return result;
    }

    /// <summary>
    /// Sets every listed numeric field of the target. Read-only fields become 0; Area, and Length
    /// when lengthWeighted is set, are summed; every other field gets a weighted average using
    /// GetShapeWeights. Each result is rounded to that field's decimals, and percent fields are
    /// clamped to 0–100.
    /// </summary>
    private void AggregateFieldValues(TatukGIS.NDK.TGIS_LayerVector layer, System.Collections.Generic.List<long> shapeIds, TatukGIS.NDK.TGIS_Shape targetShape, System.Collections.Generic.List<string> fields)
    {
        System.Collections.Generic.Dictionary<string, string> layerProp = FieldCatalog.GetReadOnlyFields(layer);
        // Indexed in the same order as fields, so numericRoundFract[i] belongs to fields[i].
        int[] numericRoundFract = FormAreaWeighting.GetDecimalsOfFields(layer, fields);
        double[] weights = this.GetShapeWeights(layer, shapeIds);
        System.Collections.Generic.Dictionary<string, int> dictPct = this.GetPercentFields();

        for (int i = 0; i < fields.Count; i++)
        {
            if (layerProp.ContainsKey(fields[i])) //Expression
            {
                targetShape.SetField(fields[i], 0);
            }
            else
            {
                double total = 0d;

                bool wSum = this.IsSummedField(fields[i]);
                for (int j = 0; j < shapeIds.Count; j++)
                {
                    var value = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(layer.GetShape(shapeIds[j]).MakeEditable(), fields[i]));
                    if (wSum)
                    {
                        total += value;
                    }
                    else
                    {
                        // Example: polygons of area 3 and 1 give weights 0.75 and 0.25, so field
                        // values 40 and 80 average to 30 + 20 = 50, while their Area values 3 and
                        // 1 are summed to 4.
                        total += value * weights[j];
                    }
                }
                total = Math.Round(total, numericRoundFract[i]);
                // The clamp applies only to the four fields that GetPercentFields returns when
                // merging subcatchments. On any other path the dictionary is empty.
                if (dictPct.ContainsKey(fields[i]))
                {
                    if (total < 0d)
                    {
                        total = 0d;
                    }
                    if (total > 100d)
                    {
                        total = 100d;
                    }
                }
                targetShape.SetField(fields[i], total);
            }
        }
    }

    /// <summary>
    /// Area is always summed, and Length only on the link path. Every other field is averaged.
    /// </summary>
    private bool IsSummedField(string fieldName)
    {
        if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Area"))
        {
            return true;
        }
        return AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Length") && lengthWeighted;
    }

    /// <summary>
    /// Case-insensitive set of the short names of subcatchment fields 9, 10, 17 and 15, used only
    /// when merging subcatchments. Only the keys are used; each value is 0.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, int> GetPercentFields()
    {
        System.Collections.Generic.Dictionary<string, int> percentFields = new System.Collections.Generic.Dictionary<string, int>((System.Collections.Generic.IEqualityComparer<string>)System.StringComparer.InvariantCultureIgnoreCase);
        if (mergeSubcatchments)
        {
            string fieldName = FieldCatalog.GetSubcatchmentFields()[9].ShortName;
            int value = 0;
            percentFields.Add(fieldName, value);
            fieldName = FieldCatalog.GetSubcatchmentFields()[10].ShortName;
            percentFields.Add(fieldName, value);
            fieldName = FieldCatalog.GetSubcatchmentFields()[17].ShortName;
            percentFields.Add(fieldName, value);
            fieldName = FieldCatalog.GetSubcatchmentFields()[15].ShortName;
            percentFields.Add(fieldName, value);
        }
        return percentFields;
    }

    /// <summary>
    /// One weight per shape, normalized to add up to 1. Polygons, and any shape while merging
    /// subcatchments, are weighted by area, arcs by length, and other shape types equally. If every
    /// weight is 0, the weights stay 0, so averaged fields come out as 0.
    /// </summary>
    private double[] GetShapeWeights(TatukGIS.NDK.TGIS_LayerVector layer, System.Collections.Generic.List<long> shapeIds)
    {
        TatukGIS.NDK.TGIS_Shape shape = null;

        double x = 0.0;
        int count = shapeIds.Count;
        double[] weights = new double[count];
        for (int i = 0; i < count; i++)
        {
            shape = layer.GetShape(shapeIds[i]);
            shape = shape.MakeEditable();
            if (layer.DefaultShapeType != TatukGIS.NDK.TGIS_ShapeType.Polygon && !this.mergeSubcatchments)
            {
                if (layer.DefaultShapeType == TatukGIS.NDK.TGIS_ShapeType.Arc)
                {
                    weights[i] = shape.Length();
                }
                else
                {
                    // Example: four point shapes each get 1, and after normalizing each weighs
                    // 0.25.
                    weights[i] = 1.0;
                }
            }
            else
            {
                weights[i] = shape.Area();
            }
            x += weights[i];
        }
        if (x > 0.0)
        {
            for (int j = 0; j < weights.Length; j++)
            {
                weights[j] /= x;
            }
        }
        return weights;
    }

    /// <summary>
    /// Returns the first shape's Outlet when every selected shape has the same one, compared
    /// case-insensitively and trimmed. Otherwise it returns null.
    /// </summary>
    private string GetCommonOutlet(TatukGIS.NDK.TGIS_LayerVector layer, System.Collections.Generic.List<long> shapeIds)
    {
        string outlet;
        string result = null;
        for (int i = 0; i < shapeIds.Count; i++)
        {
            outlet = AppHelpers.GetShapeFieldString(layer.GetShape(shapeIds[i]).MakeEditable(), "Outlet");
            if (result == null)
            {
                result = outlet;
            }
            else if (!AppHelpers.EqualsIgnoreCaseTrimmed(result, outlet))
            {
                result = null;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Maps every shape name held in the main window's name indexes to the first index it appears
    /// in, case-insensitively. Indexes 3 to 5 are scanned under EPANET and 5 to 9 otherwise.
    /// UnionLinkShapes receives the map as usedNames to decide whether a common prefix is already
    /// taken.
    /// </summary>
    internal static System.Collections.Generic.Dictionary<string, int> BuildFieldIndexMap()
    {
        FormMain mainForm = AppContext.MainForm;
        System.Collections.Generic.Dictionary<string, int> layerIndexByName = new System.Collections.Generic.Dictionary<string, int>((System.Collections.Generic.IEqualityComparer<string>)System.StringComparer.InvariantCultureIgnoreCase);
        if (mainForm.shapeNameIndexes != null)
        {
            int firstLayer;
            int lastLayer;
            if (mainForm.IsEpanetEngine())
            {
                firstLayer = 3;
                lastLayer = 5;
            }
            else
            {
                firstLayer = 5;
                lastLayer = 9;
            }
            for (int i = firstLayer; i <= lastLayer; i++)
            {
                if (mainForm.shapeNameIndexes[i].Count() != 0)
                {
                    // When a name appears in several indexes, only its first index is kept.
                    foreach (string name in mainForm.shapeNameIndexes[i].EnsureEntries().Keys)
                    {
                        if (!layerIndexByName.ContainsKey(name))
                        {
                            layerIndexByName.Add(name, i);
                        }
                    }
                }
            }
        }
        return layerIndexByName;
    }

    /// <summary>
    /// Fills one preview per segment from BuildLinkSegments that holds two or more links, using a
    /// separate tab when there is more than one segment. Segments with a single link are skipped
    /// because there is nothing to merge.
    /// </summary>
    private void AnalyzeEpanetLinks()
    {
        TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.GetCurrentLayer();
        if (!this.formMain.IsKindFiveName(layer.Name))
        {
            return;
        }
        System.Collections.Generic.List<ColumnInfo2> columns = this.formMain.GIStable.GetFieldsForLayer(layer, true, true);
        System.Collections.Generic.Dictionary<string, string> expressionFields = FieldCatalog.GetReadOnlyFields(layer);
        System.Collections.Generic.Dictionary<string, int> fieldIndexMap = FormShapeUnion.BuildFieldIndexMap();
        bool multipleSegments;
        // The tab control is shown whenever there is more than one segment. Tabs are numbered only
        // for segments that actually hold a union, so the numbers have no gaps.
        if (multipleSegments = ((this.records.Count > 1)))
        {
            this.ShowTabControl();
        }
        NTreeList treeList = this.grid;
        int tabNumber = 1;
        for (int i = 0; i < this.records.Count; i++)
        {
            if (this.records[i].ShapeIds.Count > 1)
            {
                if (multipleSegments)
                {
                    treeList = this.AddResultTab(Localizer2.GetLocalizedString("2286") + " " + tabNumber.ToString());
                    tabNumber++;
                }
                this.FillTreeList(treeList, layer, this.records[i].ShapeIds, columns, expressionFields, fieldIndexMap);
                ShapeEditCommand editCommand = treeList.Tag as ShapeEditCommand;
                if (editCommand != null)
                {
                    PcswmmVectorLayer pcswmmLayer = (PcswmmVectorLayer)layer;
                    try
                    {
                        pcswmmLayer.SuspendFieldEvents();
                        TatukGIS.NDK.TGIS_Shape resultShape = editCommand.Shape;
                        // The walk may pass links against their drawn direction, so the inlet and
                        // outlet are set to the segment's own start and end nodes. The code
                        // updates the merged cell of rows 1 and 2, so it relies on those rows
                        // being the inlet and outlet fields.
                        if (AppHelpers.GetShapeFieldString(resultShape, "InletNode") != this.records[i].Title)
                        {
                            resultShape.SetField("InletNode", this.records[i].Title);
                            NTreeListNode ntreeListNode = treeList.Nodes[1] as NTreeListNode;
                            if (ntreeListNode != null)
                            {
                                NTreeListNodeStringSubItem ntreeListNodeStringSubItem = ntreeListNode.SubItems[1] as NTreeListNodeStringSubItem;
                                if (ntreeListNodeStringSubItem != null)
                                {
                                    ntreeListNodeStringSubItem.Text = this.records[i].Title;
                                }
                            }
                        }
                        if (AppHelpers.GetShapeFieldString(resultShape, "OutletNode") != this.records[i].Source)
                        {
                            resultShape.SetField("OutletNode", this.records[i].Source);
                            NTreeListNode ntreeListNode2 = treeList.Nodes[2] as NTreeListNode;
                            if (ntreeListNode2 != null)
                            {
                                NTreeListNodeStringSubItem ntreeListNodeStringSubItem2 = ntreeListNode2.SubItems[1] as NTreeListNodeStringSubItem;
                                if (ntreeListNodeStringSubItem2 != null)
                                {
                                    ntreeListNodeStringSubItem2.Text = this.records[i].Source;
                                }
                            }
                        }
                    }
                    finally
                    {
                        pcswmmLayer.ResumeFieldEvents();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Splits the selected links into segments that end at chain ends and at project nodes with
    /// more than two links, walking links in either direction. It returns null when there is no
    /// chain end, as in a closed loop, or when a node is missing. hasUnion is true only if some
    /// segment holds two or more links.
    /// </summary>
    private System.Collections.Generic.List<ShapeRecord> BuildLinkSegments(out bool hasUnion)
    {
        int index;
        string currentNode;
        System.Collections.Generic.List<ShapeRecord> segments = new System.Collections.Generic.List<ShapeRecord>();
        hasUnion = false;
        // Counts how often each node appears as an endpoint among all selected links,
        // case-insensitively. A count of 1 marks an end of the chain.
        System.Collections.Generic.Dictionary<string, int> nodeUseCounts = new System.Collections.Generic.Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
        for (index = 0; index < this.records.Count; index++)
        {
            this.records[index].IsLocked = false;
            if (nodeUseCounts.ContainsKey(this.records[index].Title))
            {
                nodeUseCounts[this.records[index].Title]++;
            }
            else
            {
                nodeUseCounts.Add(this.records[index].Title, 1);
            }
            if (nodeUseCounts.ContainsKey(this.records[index].Source))
            {
                nodeUseCounts[this.records[index].Source]++;
            }
            else
            {
                nodeUseCounts.Add(this.records[index].Source, 1);
            }
        }

        // Finds the first unlocked record that touches currentNode at either end and moves
        // currentNode to its other end. Unlike BuildLinkChain, this ignores link direction. It
        // uses the shared index variable.
        ShapeRecord FindNextConnected()
        {
            for (index = 0; index < this.records.Count; index++)
            {
                if (!this.records[index].IsLocked)
                {
                    if (currentNode == this.records[index].Title)
                    {
                        currentNode = this.records[index].Source;
                        return this.records[index];
                    }
                    if (currentNode == this.records[index].Source)
                    {
                        currentNode = this.records[index].Title;
                        return this.records[index];
                    }
                }
            }
            return null;
        }

        ShapeRecord first = null;
        currentNode = null;
        string startNode = null;
        // Starts from the first record that has an endpoint used only once. Example: with a–b, b–c
        // and c–d, node a has count 1, so the walk starts at a and moves on to b.
        for (index = 0; index < this.records.Count; index++)
        {
            int useCount;
            nodeUseCounts.TryGetValue(this.records[index].Title, out useCount);
            if (useCount == 1)
            {
                startNode = this.records[index].Title;
                currentNode = this.records[index].Source;
                first = this.records[index];
                break;
            }
            nodeUseCounts.TryGetValue(this.records[index].Source, out useCount);
            if (useCount == 1)
            {
                startNode = this.records[index].Source;
                currentNode = this.records[index].Title;
                first = this.records[index];
                break;
            }
        }
        if (first == null)
        {
            return null;
        }
        string errors = "";
        ShapeRecord segment = new ShapeRecord(startNode);
        segments.Add(segment);
        segment.ShapeIds.Add(first.Length);
        first.IsLocked = true;
        int placedCount = 1;
        // Continuing the example, if node c has three links in the project, the first segment ends
        // at c with a–b and b–c, and a second segment starts at c with c–d. The walk ends at d,
        // where no unlocked link touches the current node.
        while (true)
        {
            TBaseNode tbaseNode = this.ActiveProject.FindNodeInAnyList(currentNode);
            if (tbaseNode != null)
            {
                // A new segment is opened only while some records remain unplaced, so a branch
                // node at the very end does not leave an empty segment.
                if (tbaseNode.Links.Count > 2)
                {
                    segment.Source = currentNode;
                    if (placedCount < this.records.Count)
                    {
                        segment = new ShapeRecord(currentNode);
                        segments.Add(segment);
                    }
                }
            }
            else
            {
                errors += string.Format(Localizer2.GetLocalizedString("2633"), this.records[index].Source);
            }
            // Records in a separate part of the selection are never reached by the walk and are
            // not placed in any segment.
            ShapeRecord next = FindNextConnected();
            if (next == null)
            {
                break;
            }
            segment.ShapeIds.Add(next.Length);
            next.IsLocked = true;
            placedCount++;
        }
        // Closes the last segment at the node where the walk stopped.
        segment.Source = currentNode;
        if (errors != "")
        {
            if (errors.Length > 256)
            {
                this.formMain.WriteLogMessage(errors, AppConstants.ApplicationTitle);
            }
            else
            {
                FormMessage.ShowTextWithIcon(errors, MessageBoxIcon.Hand);
            }
            return null;
        }
        // hasUnion reports whether at least one segment has something to merge.
        for (index = 0; index < segments.Count; index++)
        {
            if (segments[index].ShapeIds.Count > 1)
            {
                hasUnion = true;
                break;
            }
        }
        return segments;
    }

    /// <summary>
    /// Cuts the ordered chain into groups, each ending at the next branch node ID, and fills one
    /// preview per group of two or more links. A separate tab is used for each such group when
    /// there is more than one branch node.
    /// </summary>
    private void AnalyzeSwmmLinks()
    {
        TatukGIS.NDK.TGIS_LayerVector LyrProjectSubs = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.GetCurrentLayer();
        if (!this.formMain.IsKindFiveName(LyrProjectSubs.Name))
        {
            return;
        }
        System.Collections.Generic.List<ColumnInfo2> columns = this.formMain.GIStable.GetFieldsForLayer(LyrProjectSubs, true, true);
        System.Collections.Generic.Dictionary<string, string> expressionFields = FieldCatalog.GetReadOnlyFields(LyrProjectSubs);
        System.Collections.Generic.Dictionary<string, int> fieldIndexMap = FormShapeUnion.BuildFieldIndexMap();
        bool multipleMerges;
        if (multipleMerges = ((this.branchNodeIds.Count > 1)))
        {
            this.ShowTabControl();
        }
        NTreeList nTreeList = this.grid;
        int recordIndex = 0;
        int tabNumber = 1;
        for (int i = 0; i < this.branchNodeIds.Count; i++)
        {
            System.Collections.Generic.List<long> shapeIds = new System.Collections.Generic.List<long>();
            var shape = LyrProjectSubs.GetShape(this.records[recordIndex].Length);

            // Example: with chain n1→n2, n2→n3, n3→n4 and branch IDs [n3, n4], the first group
            // takes the first two links because the second ends at n3. The second group holds only
            // the third link, so it is skipped.
            while (shape != null)
            {
                shapeIds.Add(shape.Uid);
                recordIndex++;
                if (AppHelpers.EqualsIgnoreCaseTrimmed(this.branchNodeIds[i], this.records[recordIndex - 1].Source))
                {
                    break;
                }
                shape = LyrProjectSubs.GetShape(this.records[recordIndex].Length);
            }
            if (shapeIds.Count > 1)
            {
                if (multipleMerges)
                {
                    nTreeList = this.AddResultTab(Localizer2.GetLocalizedString("2286") + " " + tabNumber.ToString());
                    tabNumber++;
                }
                this.FillTreeList(nTreeList, LyrProjectSubs, shapeIds, columns, expressionFields, fieldIndexMap);
            }
        }
        // Tabs were expected but no group had two links. This marks the form so that
        // btnAnalyse_Click skips ShowResults, and then shows the not-connected message, which also
        // closes the dialog.
        if (multipleMerges && this.tabControl.TabPages.Count == 0)
        {
            this.Tag = this.tabControl;
            this.ShowNotConnectedMessage();
        }
    }

    /// <summary>
    /// Shows the localized not-connected text after closing the dialog. Under EPANET one lowercase
    /// label in that text is swapped for another label from the model lists.
    /// </summary>
    private void ShowNotConnectedMessage()
    {
        string txt = Localizer2.GetLocalizedString("1381");
        if (this.formMain.IsEpanetEngine())
        {
            txt = txt.Replace(AppConstants.ToolbarLabels()[5].ToLower(), ModelConstants.OutletLabelList()[3].ToLower());
        }
        this.Close();
        FormMessage.ShowTextWithIcon(txt, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Adds a titled tab page and returns a new docked tree list on it, ready for FillTreeList.
    /// </summary>
    private NTreeList AddResultTab(string caption)
    {
        NTabPage ntabPage = new NTabPage();
        ntabPage.Text = caption;
        this.tabControl.TabPages.Add(ntabPage);
        NTreeList ntreeList = new NTreeList();
        ntabPage.Controls.Add(ntreeList);
        ntreeList.Dock = System.Windows.Forms.DockStyle.Fill;
        ntreeList.FixedColumnLineWidth = 1;
        return ntreeList;
    }

    /// <summary>
    /// Puts the tab control exactly where the grid is, hides the grid, and removes the pages left
    /// from an earlier analysis.
    /// </summary>
    private void ShowTabControl()
    {
        this.tabControl.Location = this.grid.Location;
        this.tabControl.Size = this.grid.Size;
        this.tabControl.Visible = true;
        this.grid.Visible = false;
        if (((System.Collections.CollectionBase)this.tabControl.TabPages).Count > 0)
        {
            ((System.Collections.CollectionBase)this.tabControl.TabPages).Clear();
        }
    }

    /// <summary>
    /// Unions link shapes in the order given and returns the new shape, with its attributes copied
    /// from the longest link. Length is summed, and the other numeric fields are averaged by each
    /// link's length over the union's length. Inlet values come from the first link and outlet
    /// values from the last, so shapeIds must run upstream to downstream. Nodes shared by merged
    /// links are added to connectedNodes when that list is not null.
    /// </summary>
    public static TGIS_Shape UnionLinkShapes(TGIS_LayerVector layer, System.Collections.Generic.List<long> shapeIds, System.Collections.Generic.List<TBaseNode> connectedNodes, System.Collections.Generic.List<string> fields, System.Collections.Generic.Dictionary<string, int> usedNames, System.Collections.Generic.Dictionary<string, string> expressionFields, out TatukGIS.NDK.TGIS_Shape longestShape)
    {
        System.Collections.Generic.Dictionary<string, int> endpointCounts = new System.Collections.Generic.Dictionary<string, int>((System.Collections.Generic.IEqualityComparer<string>)System.StringComparer.OrdinalIgnoreCase);

        void CountEndpoint(string node)
        {
            if (endpointCounts.ContainsKey(node))
            {
                endpointCounts[node]++;
                return;
            }
            endpointCounts.Add(node, 1);
        }

        FormMain mainForm = AppContext.MainForm;
        string inletKey = FieldCatalog.ConduitFields()[11].GetLayerFieldName();
        string outletKey = FieldCatalog.ConduitFields()[12].GetLayerFieldName();
        string combinedKey = FieldCatalog.ConduitFields()[13].GetLayerFieldName();
        var baseShape = layer.GetShape(shapeIds[0]);
        baseShape = baseShape.MakeEditable();
        double length = baseShape.Length();
        longestShape = baseShape;
        // Endpoints are counted only when connectedNodes is given. Otherwise the dictionary stays
        // empty, and the loop over it further down adds nothing.
        if (connectedNodes != null)
        {
            CountEndpoint(AppHelpers.GetShapeFieldString(baseShape, "InletNode"));
            CountEndpoint(AppHelpers.GetShapeFieldString(baseShape, "OutletNode"));
        }
        for (var idx = 1; idx < shapeIds.Count; idx++)
        {
            var shape = layer.GetShape(shapeIds[idx]);
            shape = shape.MakeEditable();
            var length2 = shape.Length();
            if (length2 > length)
            {
                length = length2;
                longestShape = shape;
            }
            // When a union returns null, the shape built so far is kept and that link's geometry
            // is left out.
            var union = baseShape.Union(shape, true);
            if (union != null)
            {
                baseShape = union.MakeEditable();
            }
            if (connectedNodes != null)
            {
                CountEndpoint(AppHelpers.GetShapeFieldString(shape, "InletNode"));
                CountEndpoint(AppHelpers.GetShapeFieldString(shape, "OutletNode"));
            }
        }
        // Every node counted more than once lies between two merged links. Example: a–b and b–c
        // give b a count of 2, so b is added.
        foreach (KeyValuePair<string, int> keyValuePair in endpointCounts)
        {
            if (keyValuePair.Value > 1)
            {
                PCSWMM.TBaseNode tbaseNode = mainForm.GetActiveProject().FindNodeInAnyList(keyValuePair.Key);
                connectedNodes.Add(tbaseNode);
            }
        }
        if (baseShape.Layer == null)
        {
            baseShape.Layer = layer;
        }
        int[] decimals = FormAreaWeighting.GetDecimalsOfFields(layer, fields);
        VectorLayerExtensions.CopyShapeAttributes(layer, longestShape, baseShape);
        System.Collections.Generic.List<string> names = FormShapeUnion.GetShapeNames(layer, shapeIds);
        string prefix;
        if (FormShapeUnion.TryGetCommonPrefix(names, out prefix))
        {
            // The common prefix is used when no other shape already has that name, or when it is
            // one of the merged links' own names. A newly used prefix is added to usedNames with
            // the value 8, so later unions in the same analysis cannot take it.
            if (!usedNames.ContainsKey(prefix) || names.Contains(prefix))
            {
                if (!usedNames.ContainsKey(prefix))
                {
                    usedNames.Add(prefix, 8);
                }
                baseShape.SetField("Name", prefix);
            }
        }
        length = baseShape.Length();
        for (var k = 0; k < fields.Count; k++)
        {
            // Under SWMM the offsets and conduit fields 11 to 13 are skipped here, because the
            // code below sets them from the end links and ComputeCombinedLoss.
            if (!mainForm.IsSwmmEngine() || (!AppHelpers.EqualsIgnoreCaseTrimmed(fields[k], "InOffset") && !AppHelpers.EqualsIgnoreCaseTrimmed(fields[k], "OutOffset") && !AppHelpers.EqualsIgnoreCaseTrimmed(fields[k], inletKey) && !AppHelpers.EqualsIgnoreCaseTrimmed(fields[k], outletKey) && !AppHelpers.EqualsIgnoreCaseTrimmed(fields[k], combinedKey)))
            {
                if (expressionFields.ContainsKey(fields[k]))
                {
                    baseShape.SetField(fields[k], 0);
                }
                else
                {
                    double aggregate = 0.0;
                    for (var l = 0; l < shapeIds.Count; l++)
                    {
                        var shape2 = layer.GetShape(shapeIds[l]);
                        double fieldValue = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape2, fields[k]));
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(fields[k], "Length"))
                        {
                            aggregate += fieldValue;
                        }
                        else
                        {
                            // Example: links 30 and 70 long with a union 100 long, and values 0.01
                            // and 0.02, give 0.003 + 0.014 = 0.017.
                            aggregate += fieldValue * shape2.Length() / length;
                        }
                    }
                    aggregate = Math.Round(aggregate, decimals[k]);
                    baseShape.SetField(fields[k], aggregate);
                }
            }
        }

        var firstShape = layer.GetShape(shapeIds[0]);
        baseShape.SetField("InletNode", AppHelpers.GetShapeFieldString(firstShape, "InletNode"));
        if (mainForm.IsSwmmEngine())
        {
            baseShape.SetField("InOffset", AppHelpers.GetShapeFieldString(firstShape, "InOffset"));
            baseShape.SetField(inletKey, AppHelpers.GetShapeFieldString(firstShape, inletKey));
        }
        var lastShape = layer.GetShape(shapeIds[shapeIds.Count - 1]);
        baseShape.SetField("OutletNode", AppHelpers.GetShapeFieldString(lastShape, "OutletNode"));
        if (mainForm.IsSwmmEngine())
        {
            baseShape.SetField("OutOffset", AppHelpers.GetShapeFieldString(lastShape, "OutOffset"));
            baseShape.SetField(outletKey, AppHelpers.GetShapeFieldString(lastShape, outletKey));
            double value = ComputeCombinedLoss(layer, shapeIds);
            baseShape.SetField(combinedKey, value);
        }
        return baseShape;
    }

    /// <summary>
    /// Returns the pending result: grid.Tag holds a shape on the area and generic paths and a
    /// ShapeEditCommand on the link paths. It returns null when neither is set.
    /// </summary>
    internal TGIS_Shape GetResultShape()
    {
        TGIS_Shape shape = this.grid.Tag as TGIS_Shape;
        if (shape != null)
        {
            return shape;
        }
        ShapeEditCommand editCommand = this.grid.Tag as ShapeEditCommand;
        if (editCommand != null)
        {
            return editCommand.Shape;
        }
        return null;
    }

    /// <summary>
    /// Names of the given shapes in the order of shapeIds, used to look for a common prefix.
    /// </summary>
    private static System.Collections.Generic.List<string> GetShapeNames(TatukGIS.NDK.TGIS_LayerVector layer, System.Collections.Generic.List<long> shapeIds)
    {
        string name;
        System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
        for (int i = 0; i < shapeIds.Count; i++)
        {
            name = ShapeExtensions.GetName(layer.GetShape(shapeIds[i]).MakeEditable());
            names.Add(name);
        }
        return names;
    }

    /// <summary>
    /// Adds field 13 of every link, plus each link's values at the joints inside the chain: field
    /// 12 of the first link, field 11 of the last, and both fields for the links in between. It
    /// stops early once the sum passes 1, rounds to the field's decimals, and caps the result at 1.
    /// Example: three links with field 13 at 0.1 each, joint values of 0.2, 0.1, 0.1 and 0.2 give
    /// 0.3, then 0.6, then 0.9.
    /// </summary>
    private static double ComputeCombinedLoss(TatukGIS.NDK.TGIS_LayerVector layer, System.Collections.Generic.List<long> shapeIds)
    {
        int num;
        TatukGIS.NDK.TGIS_Shape shape;
        string value;
        double total = 0.0;
        string inletKey = FieldCatalog.ConduitFields()[11].GetLayerFieldName();
        string outletKey = FieldCatalog.ConduitFields()[12].GetLayerFieldName();
        string combinedKey = FieldCatalog.ConduitFields()[13].GetLayerFieldName();
        num = 0;
        while (num < shapeIds.Count)
        {
            shape = layer.GetShape(shapeIds[num]);
            shape = shape.MakeEditable();
            value = AppHelpers.GetShapeFieldString(shape, combinedKey);
            total += AppHelpers.ParseDoubleOrZero(value);
            if (num == 0)
            {
                value = AppHelpers.GetShapeFieldString(shape, outletKey);
                total += AppHelpers.ParseDoubleOrZero(value);
            }
            else if (num == shapeIds.Count - 1)
            {
                value = AppHelpers.GetShapeFieldString(shape, inletKey);
                total += AppHelpers.ParseDoubleOrZero(value);
            }
            else
            {
                value = AppHelpers.GetShapeFieldString(shape, inletKey);
                total += AppHelpers.ParseDoubleOrZero(value);
                value = AppHelpers.GetShapeFieldString(shape, outletKey);
                total += AppHelpers.ParseDoubleOrZero(value);
            }
            if (total > 1.0)
            {
                break;
            }
            num++;
        }
        num = FormAreaWeighting.GetDecimals(layer, combinedKey);
        total = Math.Round(total, num);
        if (total > 1.0)
        {
            total = 1.0;
        }
        return total;
    }

    /// <summary>
    /// First tries the shortest name that every name starts with. Failing that, every name must be
    /// a prefix, an underscore and an integer, with the same prefix throughout. Example: "S1_1" and
    /// "S1_2" give "S1". A suffix that is not an integer makes Convert.ToInt32 throw, and the catch
    /// turns that into false, as it does for a null name.
    /// </summary>
    internal static bool TryGetCommonPrefix(System.Collections.Generic.List<string> names, out string prefix)
    {
        prefix = null;
        try
        {
            if (FormShapeUnion.TryGetShortestCommonName(names, ref prefix))
            {
                return true;
            }
            for (int i = 0; i < names.Count; i++)
            {
                string name = names[i];
                int separatorIndex = name.LastIndexOf('_');
                // A name with no underscore, or one starting with an underscore, has no usable
                // prefix, so the search ends.
                if (separatorIndex <= 0)
                {
                    prefix = null;
                    break;
                }
                string value = name.Substring(separatorIndex + 1);
                Convert.ToInt32(value);
                value = name.Substring(0, separatorIndex);
                if (prefix == null)
                {
                    prefix = value;
                }
                else if (prefix != value)
                {
                    prefix = null;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(prefix))
            {
                return true;
            }
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Example: "P10" and "p10a" give "P10", compared case-insensitively. Any null or empty name,
    /// or an empty list, gives false. 888888 only serves as a length larger than any real name.
    /// </summary>
    private static bool TryGetShortestCommonName(System.Collections.Generic.List<string> names, ref string prefix)
    {
        int shortestLength = 888888;
        string shortest = null;
        for (int i = 0; i < names.Count; i++)
        {
            if (string.IsNullOrEmpty(names[i]))
            {
                return false;
            }
            if (names[i].Length < shortestLength)
            {
                shortest = names[i];
                shortestLength = names[i].Length;
            }
        }
        if (string.IsNullOrEmpty(shortest))
        {
            return false;
        }
        for (int j = 0; j < names.Count; j++)
        {
            if (!names[j].StartsWith(shortest, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
        }
        prefix = shortest;
        return true;
    }

    /// <summary>
    /// Fills one preview for a single group of links. Field events are suspended for the whole fill
    /// when the layer is a PcswmmVectorLayer, and a finally block resumes them.
    /// </summary>
    public void FillTreeList(NTreeList treeList, TatukGIS.NDK.TGIS_LayerVector layer, System.Collections.Generic.List<long> shapeIds, System.Collections.Generic.List<ColumnInfo2> columns, System.Collections.Generic.Dictionary<string, string> expressionFields, System.Collections.Generic.Dictionary<string, int> usedNames)
    {
        PcswmmVectorLayer pcswmmLayer = layer as PcswmmVectorLayer;
        if (pcswmmLayer != null)
        {
            try
            {
                pcswmmLayer.SuspendFieldEvents();
                this.FillTreeListCore(treeList, layer, shapeIds, columns, expressionFields, usedNames);
            }
            finally
            {
                pcswmmLayer.ResumeFieldEvents();
            }
        }
        else
        {
            this.FillTreeListCore(treeList, layer, shapeIds, columns, expressionFields, usedNames);
        }
    }

    private void FillTreeListCore(NTreeList treeList, TatukGIS.NDK.TGIS_LayerVector layer, System.Collections.Generic.List<long> shapeIds, System.Collections.Generic.List<ColumnInfo2> columns, System.Collections.Generic.Dictionary<string, string> expressionFields, System.Collections.Generic.Dictionary<string, int> usedNames)
    {
        FormMain mainForm = AppContext.MainForm;
        string inletKey = FieldCatalog.ConduitFields()[11].GetLayerFieldName();
        string outletKey = FieldCatalog.ConduitFields()[12].GetLayerFieldName();
        string combinedKey = FieldCatalog.ConduitFields()[13].GetLayerFieldName();
        System.Collections.Generic.List<string> numericFields = LayerUtils.GetNumericFieldNames(layer);
        TatukGIS.NDK.TGIS_Shape longestShape = null;
        // Passes this.nodeSelection, so shared nodes from every group and tab collect in the same
        // list that ApplyEditsToLayer uses later.
        TatukGIS.NDK.TGIS_Shape unionShape = FormShapeUnion.UnionLinkShapes(layer, shapeIds, this.nodeSelection, numericFields, usedNames, expressionFields, out longestShape);
        // The union is not added to the layer here. The command stored in treeList.Tag carries it,
        // together with the source ids, until Apply commits it.
        ShapeEditCommand editCommand = new ShapeEditCommand(unionShape, layer, shapeIds);
        FormShapeUnion.BuildColumns(shapeIds.Count, treeList);
        LayerFieldConfig vf = VectorLayerExtensions.GetOrCreateLayerWrapper(layer);
        string expressionNote = Localizer2.GetLocalizedString("8236");
        string lengthWeightedNote = Localizer2.GetLocalizedString("1387");
        string zeroedNote = Localizer2.GetLocalizedString("1379");
        string longestName = ShapeExtensions.GetName(longestShape);
        string longestShapeNote = string.Format(Localizer2.GetLocalizedString("1382"), longestName);
        for (int i = 0; i < columns.Count; i++)
        {
            ColumnInfo2 field = columns[i];
            Nevron.UI.WinForm.Controls.NTreeListNode ntreeListNode = new Nevron.UI.WinForm.Controls.NTreeListNode();
            Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem ntreeListNodeStringSubItem = new Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem();
            ntreeListNodeStringSubItem.Text = field.caption;
            ntreeListNodeStringSubItem.Column = treeList.Columns[0];
            ntreeListNode.SubItems.Add(ntreeListNodeStringSubItem);
            PCSWMM.LyrProp.TField layerField = vf.FindFieldAny(field.name);
            bool isExpression = layerField != null && layerField.IsExpression;
            ntreeListNodeStringSubItem = new Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem();
            if (isExpression)
            {
                ntreeListNodeStringSubItem.Text = string.Empty;
            }
            else
            {
                ntreeListNodeStringSubItem.Text = AppHelpers.GetShapeFieldString(unionShape, field.name);
            }
            ntreeListNodeStringSubItem.Column = treeList.Columns[1];
            ntreeListNode.SubItems.Add(ntreeListNodeStringSubItem);
            ntreeListNodeStringSubItem = new Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem();
            // Inlet-side fields, outlet-side fields and the combined field each get their own
            // note. Every other non-expression field except Name gets the longest-link note.
            if (isExpression)
                ntreeListNodeStringSubItem.Text = expressionNote;
            else if (AppHelpers.EqualsIgnoreCaseTrimmed(field.name, "Name"))
                ntreeListNodeStringSubItem.Text = "";
            else if (AppHelpers.EqualsIgnoreCaseTrimmed(field.name, "InletNode"))
                ntreeListNodeStringSubItem.Text = Localizer2.GetLocalizedString("1383");
            else if (AppHelpers.EqualsIgnoreCaseTrimmed(field.name, "OutletNode"))
                ntreeListNodeStringSubItem.Text = Localizer2.GetLocalizedString("1384");
            else if (mainForm.IsSwmmEngine())
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(field.name, "InOffset") || AppHelpers.EqualsIgnoreCaseTrimmed(field.name, inletKey))
                    ntreeListNodeStringSubItem.Text = Localizer2.GetLocalizedString("1383");
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(field.name, "OutOffset") || AppHelpers.EqualsIgnoreCaseTrimmed(field.name, outletKey))
                    ntreeListNodeStringSubItem.Text = Localizer2.GetLocalizedString("1384");
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(field.name, combinedKey))
                    ntreeListNodeStringSubItem.Text = Localizer2.GetLocalizedString("1385");
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(field.name, "TimeMaxFlow"))
                    ntreeListNodeStringSubItem.Text = Localizer2.GetLocalizedString("1386");
                else
                    ntreeListNodeStringSubItem.Text = longestShapeNote;
            }
            else
                ntreeListNodeStringSubItem.Text = longestShapeNote;
            ntreeListNodeStringSubItem.Column = treeList.Columns[2];
            ntreeListNode.SubItems.Add(ntreeListNodeStringSubItem);
            for (int j = 0; j < shapeIds.Count; j++)
            {
                longestShape = layer.GetShape(shapeIds[j]);
                longestShape = longestShape.MakeEditable();
                ntreeListNodeStringSubItem = new Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem();
                ntreeListNodeStringSubItem.Text = AppHelpers.GetShapeFieldString(longestShape, field.name);
                ntreeListNodeStringSubItem.Column = treeList.Columns[j + 3];
                ntreeListNode.SubItems.Add(ntreeListNodeStringSubItem);
            }
            ntreeListNode.Tag = field.name;
            treeList.Nodes.Add(ntreeListNode);
        }
        // This second pass sets the method column of numeric rows, defaulting to lengthWeightedNote. Length can
        // be recomputed from geometry under the setting, and Slope is always recomputed with
        // AppendShapeSlope.
        for (int i = 0; i < numericFields.Count; i++)
        {
            // Skips the same SWMM end fields that UnionLinkShapes leaves out of the averaging.
            if (!mainForm.IsSwmmEngine() || 
                (!AppHelpers.EqualsIgnoreCaseTrimmed(numericFields[i], "InOffset") && !AppHelpers.EqualsIgnoreCaseTrimmed(numericFields[i], "OutOffset") && 
                 !AppHelpers.EqualsIgnoreCaseTrimmed(numericFields[i], inletKey) && 
                 !AppHelpers.EqualsIgnoreCaseTrimmed(numericFields[i], outletKey) && !AppHelpers.EqualsIgnoreCaseTrimmed(numericFields[i], combinedKey)))
            {
                Nevron.UI.WinForm.Controls.NTreeListNode ntreeListNode = null;
                int j;
                PCSWMM.LyrProp.TField layerField = vf.FindFieldAny(numericFields[i]);
                if (layerField == null || !layerField.IsExpression)
                {
                    for (j = 0; j < treeList.Nodes.Count; j++)
                    {
                        ntreeListNode = (Nevron.UI.WinForm.Controls.NTreeListNode)treeList.Nodes[j];
                        longestName = ntreeListNode.Tag.ToString();
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(longestName, numericFields[i]))
                        {
                            break;
                        }
                    }
                    if (j != ((System.Collections.CollectionBase)treeList.Nodes).Count)
                    {
                        Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem ntreeListNodeStringSubItem = (Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem)ntreeListNode.SubItems[2];
                        ntreeListNodeStringSubItem.Text = lengthWeightedNote;
                        if (expressionFields.ContainsKey(longestName))
                        {
                            ntreeListNodeStringSubItem.Text = zeroedNote;
                        }
                        else if (AppHelpers.EqualsIgnoreCaseTrimmed(longestName, "Length"))
                        {
                            if (mainForm.GetSettingsFlag())
                            {
                                ntreeListNodeStringSubItem.Text = Localizer2.GetLocalizedString("454");
                                ntreeListNodeStringSubItem = (Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem)ntreeListNode.SubItems[1];
                                ntreeListNodeStringSubItem.Text = ShapeMeasures.FormatLength(unionShape);
                                unionShape.SetField(longestName, ntreeListNodeStringSubItem.Text);
                            }
                            else
                            {
                                ntreeListNodeStringSubItem.Text = Localizer2.GetLocalizedString("1376");
                            }
                        }
                        else if (AppHelpers.EqualsIgnoreCaseTrimmed(longestName, "Slope"))
                        {
                            ntreeListNodeStringSubItem.Text = Localizer2.GetLocalizedString("1377");
                            mainForm.AppendShapeSlope(unionShape, null);
                            ntreeListNodeStringSubItem = (Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem)ntreeListNode.SubItems[1];
                            ntreeListNodeStringSubItem.Text = AppHelpers.GetShapeFieldString(unionShape, longestName);
                        }
                    }
                }
            }
        }
        treeList.Tag = editCommand;
        ConfigureTreeList(treeList);
        // The label is rewritten on every fill, so after several tabs it shows the page count as
        // of the last fill.
        int tabCount = 1;
        int layerIndex = mainForm.GetLayerNameIndex(layer.Name);
        if (this.tabControl.TabPages.Count > 0)
        {
            tabCount = this.tabControl.TabPages.Count;
        }
        string txt;
        if (mainForm.IsEpanetEngine())
        {
            if (tabCount > 1)
            {
                txt = ModelConstants.OutletLabelList()[layerIndex].ToLower();
            }
            else
            {
                txt = ModelConstants.InletLabelList()[layerIndex].ToLower();
            }
        }
        else if (tabCount > 1)
        {
            txt = AppConstants.ToolbarLabels()[layerIndex].ToLower();
        }
        else
        {
            txt = AppConstants.DisplayLabels()[layerIndex].ToLower();
        }
        this.lblResults.Text = string.Format(Localizer2.GetLocalizedString("1370"), tabCount, txt, this.selectedCount, mainForm.GetLayerDisplayName(layer)?.ToLower());
    }

    /// <summary>
    /// Unions all selected shapes of any other layer, copies every field from the dominant shape,
    /// and replaces numeric fields with the values from AggregateFieldValues. Every non-deleted
    /// layer field gets a row whose note says whether it was summed, weighted or copied.
    /// </summary>
    private void AnalyzeGenericUnion()
    {
        TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.GetCurrentLayer();
        System.Collections.Generic.List<long> shapeIds = AppHelpers.GetSelectedShapeIds(layer);
        if (shapeIds.Count == 0)
        {
            return;
        }
        TatukGIS.NDK.TGIS_Shape unionShape = this.UnionSelectedShapes(layer, shapeIds);
        TatukGIS.NDK.TGIS_Shape dominantShape = this.FindDominantShape(layer, shapeIds, out int dominantIndex);
        unionShape.CopyFields(dominantShape);
        string txt = Localizer2.GetLocalizedString("1388");
        // The character "1" in the localized note is replaced by the dominant shape's 1-based
        // position. Example: dominantIndex 2 becomes "3".
        if (dominantIndex > 0)
        {
            txt = txt.Replace("1", (dominantIndex + 1).ToString());
        }
        System.Collections.Generic.List<string> numericFields = LayerUtils.GetNumericFieldNames(layer);
        this.AggregateFieldValues(layer, shapeIds, unionShape, numericFields);
        System.Collections.Generic.Dictionary<string, int> fieldIndexes = this.IndexFields(numericFields);
        string weightNote;
        if (layer.DefaultShapeType == TatukGIS.NDK.TGIS_ShapeType.Arc)
        {
            weightNote = Localizer2.GetLocalizedString("1387");
        }
        else if (layer.DefaultShapeType == TatukGIS.NDK.TGIS_ShapeType.Polygon)
        {
            weightNote = Localizer2.GetLocalizedString("1378");
        }
        else
        {
            weightNote = Localizer2.GetLocalizedString("2970");
        }
        FormShapeUnion.BuildColumns(shapeIds.Count, this.grid);
        for (int i = 0; i < layer.Fields.Count; i++)
        {
            if (!layer.FieldInfo(i).Deleted)
            {
                string fieldName = layer.FieldInfo(i).Name;
                Nevron.UI.WinForm.Controls.NTreeListNode ntreeListNode = new Nevron.UI.WinForm.Controls.NTreeListNode();
                Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem ntreeListNodeStringSubItem = new Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem();
                ntreeListNodeStringSubItem.Text = fieldName;
                ntreeListNodeStringSubItem.Column = this.grid.Columns[0];
                ntreeListNode.SubItems.Add(ntreeListNodeStringSubItem);
                ntreeListNodeStringSubItem = new Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem();
                ntreeListNodeStringSubItem.Text = AppHelpers.GetShapeFieldString(unionShape, fieldName);
                ntreeListNodeStringSubItem.Column = this.grid.Columns[1];
                ntreeListNode.SubItems.Add(ntreeListNodeStringSubItem);
                ntreeListNodeStringSubItem = new Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem();
                // lengthWeighted is false on this path, so only Area gets the summed note.
                if (this.IsSummedField(fieldName))
                {
                    ntreeListNodeStringSubItem.Text = Localizer2.GetLocalizedString("1385");
                }
                else if (fieldIndexes.ContainsKey(fieldName))
                {
                    ntreeListNodeStringSubItem.Text = weightNote;
                }
                else
                {
                    ntreeListNodeStringSubItem.Text = txt;
                }
                ntreeListNodeStringSubItem.Column = this.grid.Columns[2];
                ntreeListNode.SubItems.Add(ntreeListNodeStringSubItem);
                int j = 0;
                while (j < shapeIds.Count)
                {
                    dominantShape = layer.GetShape(shapeIds[j]);
                    ntreeListNodeStringSubItem = new Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem();
                    ntreeListNodeStringSubItem.Text = AppHelpers.GetShapeFieldString(dominantShape, fieldName);
                    ntreeListNodeStringSubItem.Column = this.grid.Columns[j + 3];
                    ntreeListNode.SubItems.Add(ntreeListNodeStringSubItem);
                    j++;
                }
                ntreeListNode.Tag = fieldName;
                this.grid.Nodes.Add(ntreeListNode);
            }
        }
        this.grid.Tag = unionShape;
        this.ConfigureTreeList(this.grid);
    }

    /// <summary>
    /// Maps each field name to its first position, case-insensitively. Here it is used only to test
    /// whether a field is numeric.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, int> IndexFields(System.Collections.Generic.List<string> fields)
    {
        System.Collections.Generic.Dictionary<string, int> fieldIndexes = new System.Collections.Generic.Dictionary<string, int>(System.StringComparer.InvariantCultureIgnoreCase);
        for (int i = 0; i < fields.Count; i++)
        {
            if (!fieldIndexes.ContainsKey(fields[i]))
            {
                fieldIndexes.Add(fields[i], i);
            }
        }
        return fieldIndexes;
    }

    /// <summary>
    /// Returns the largest polygon by area or the longest arc by length, together with its index.
    /// Ties keep the earlier shape, and other shape types always give the first shape at index 0.
    /// </summary>
    private TGIS_Shape FindDominantShape(TGIS_LayerVector layer, System.Collections.Generic.List<long> shapeIds, out int dominantIndex)
    {
        TGIS_Shape dominantShape = layer.GetShape(shapeIds[0]);
        double maxArea = dominantShape.Area();
        double maxLength = dominantShape.Length();
        dominantIndex = 0;
        for (int i = 1; i < shapeIds.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(shapeIds[i]);
            double measure;
            if (layer.DefaultShapeType == TGIS_ShapeType.Polygon)
            {
                measure = shape.Area();
                if (measure > maxArea)
                {
                    maxArea = measure;
                    dominantShape = shape;
                    dominantIndex = i;
                }
            }
            else if (layer.DefaultShapeType == TGIS_ShapeType.Arc)
            {
                measure = shape.Length();
                if (measure > maxLength)
                {
                    maxLength = measure;
                    dominantShape = shape;
                    dominantIndex = i;
                }
            }
        }
        return dominantShape;
    }

    /// <summary>
    /// Clears the columns and rebuilds them: three fixed columns, then one per source shape. Each
    /// per-shape caption is the formatted 1394 text plus a "&lt;br/&gt;" and a number counted from
    /// 1. Example: 3 shapes give 6 columns.
    /// </summary>
    private static void BuildColumns(int shapeCount, NTreeList treeList)
    {
        int i;
        string str, str2;
        System.Collections.Generic.List<string> captions = new System.Collections.Generic.List<string>();
        string arg = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("1371"));
        str2 = Localizer2.GetLocalizedString("1394");
        str = Localizer2.GetLocalizedString("1389");
        str2 = string.Format(str2, arg) + "<br/>{0}";
        str = string.Format(str, arg);
        captions.Add(Localizer2.GetLocalizedString("477"));
        captions.Add(str);
        captions.Add(Localizer2.GetLocalizedString("240"));
        for (i = 0; i < shapeCount; i++)
        {
            arg = string.Format(str2, i + 1);
            captions.Add(arg);
        }
        ((System.Collections.CollectionBase)treeList.Columns).Clear();
        for (i = 0; i < captions.Count; i++)
        {
            FormShapeUnion.AddColumn(treeList, captions[i]);
        }
    }

    /// <summary>
    /// Column names follow their position, col0, col1 and so on. Header text processing is turned
    /// off.
    /// </summary>
    private static void AddColumn(NTreeList treeList, string caption)
    {
        Nevron.UI.WinForm.Controls.NTreeListColumn nTreeListColumn = new Nevron.UI.WinForm.Controls.NTreeListColumn();
        nTreeListColumn.Name = "col" + ((System.Collections.CollectionBase)treeList.Columns).Count.ToString();
        nTreeListColumn.Header.Text = caption;
        nTreeListColumn.Header.TextProcessMode = ItemTextProcessMode.None;
        nTreeListColumn.ContentAlign = System.Drawing.ContentAlignment.MiddleLeft;
        treeList.Columns.Add(nTreeListColumn);
    }

    /// <summary>
    /// Copies the table of the selected tab, or of the single grid, as tab-separated text. Errors,
    /// including clipboard failures, are shown in the error dialog.
    /// </summary>
    private void btnCopy_Click(object sender, System.EventArgs e)
    {
        try
        {
            string tableText;
            if (this.tabControl.Visible)
            {
                Nevron.UI.WinForm.Controls.NTreeList treeList = (Nevron.UI.WinForm.Controls.NTreeList)this.tabControl.SelectedTab.Controls[0];
                tableText = this.BuildTableText(treeList);
            }
            else
            {
                tableText = this.BuildTableText(this.grid);
            }
            System.Windows.Forms.Clipboard.SetText(tableText);
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// First line: the column headers with "&lt;br/&gt;" removed, separated by tabs. Then a blank
    /// line, then one tab-separated line per row. Example: "Field", "Value" and "Method" headers
    /// produce "Field\tValue\tMethod".
    /// </summary>
    private string BuildTableText(Nevron.UI.WinForm.Controls.NTreeList treeList)
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        string line = null;
        for (int i = 0; i < treeList.Columns.Count; i++)
        {
            string b = treeList.Columns[i].Header.Text;

            b = b.Replace("<br/>", "");

            if (i == 0)
            {
                line = b;
            }
            else
            {
                line = line + "\t" + b;
            }
        }
        stringBuilder.AppendLine(line);
        stringBuilder.AppendLine();
        for (int i = 0; i < treeList.Nodes.Count; i++)
        {
            Nevron.UI.WinForm.Controls.NTreeListNode ntreeListNode = (Nevron.UI.WinForm.Controls.NTreeListNode)treeList.Nodes[i];
            for (int j = 0; j < ntreeListNode.SubItems.Count; j++)
            {
                Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem ntreeListNodeStringSubItem = (Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem)ntreeListNode.SubItems[j];
                if (j == 0)
                {
                    line = ntreeListNodeStringSubItem.Text;
                }
                else
                {
                    line = line + "\t" + ntreeListNodeStringSubItem.Text;
                }
            }
            stringBuilder.AppendLine(line);
        }
        string text = stringBuilder.ToString();
        return text;
    }

    /// <summary>
    /// Writes a heading line followed by the table of every tab, each followed by a blank line, or
    /// only the single grid's table, to the log window under the dialog title.
    /// </summary>
    private void btnReport_Click(object sender, System.EventArgs e)
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        string reportText;
        try
        {
            stringBuilder.AppendLine(AppHelpers.BuildCopyrightLine(this.Text, this.formMain.gclass1_0.string_124));
            if (this.tabControl.Visible)
            {
                for (int i = 0; i < this.tabControl.TabPages.Count; i++)
                {
                    Nevron.UI.WinForm.Controls.NTreeList treeList = (Nevron.UI.WinForm.Controls.NTreeList)this.tabControl.TabPages[i].Controls[0];
                    stringBuilder.AppendLine(this.BuildTableText(treeList));
                    stringBuilder.AppendLine();
                }
            }
            else
            {
                stringBuilder.AppendLine(this.BuildTableText(this.grid));
            }
            reportText = stringBuilder.ToString();
            this.formMain.WriteLogMessage(reportText, this.Text);
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Commits the previewed result along the path chosen during analysis. Apply is then disabled
    /// so that the same result cannot be added twice, and the close button gets a new caption.
    /// </summary>
    private void btnApply_Click(object sender, System.EventArgs e)
    {
        try
        {
            TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.GetCurrentLayer();

            //Merge and Union of Subcatchments
            if (mergeSubcatchments)
            {
                // Subcatchment merges go through the model so that LIDs and renames are kept.
                this.MergeSubcatchments();
            }
            //Union of Conduits or Links
            else if (lengthWeighted)
            {
                // Link unions commit their ShapeEditCommands and delete the nodes inside the
                // unions.
                ApplyEditsToLayer(layer);
            }
            else
            {
                // Other layers: the selected ids are read before anything is deleted, then the
                // sources are removed and the union stored in grid.Tag is added and selected.
                List<long> selectedIds = AppHelpers.GetSelectedShapeIds(layer);
                for (int idx = 0; idx < selectedIds.Count; idx++)
                {
                    layer.Delete(selectedIds[idx]);
                }

                TatukGIS.NDK.TGIS_Shape resultShape = this.AddResultShape(layer);
                ShapeExtensions.ApplyAutoExpressions(resultShape);
                if (this.formMain.GetRunoffSettings().IsSubcatchmentLayer(layer))
                {
                    this.formMain.GetRunoffSettings().AddShape(resultShape, false, null);
                }
            }
            this.formMain.RefreshStableView();
            this.formMain.RefreshViewer();
            this.formMain.RefreshStatusSafe((this.mergeSubcatchments || this.lengthWeighted));
            this.formMain.RefreshAttributesAsync();
            this.btnApply.Enabled = false;
            this.btnClose.Text = AppConstants.WarningDialogTitle;
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Removes the source subcatchments through gclass27_0 and adds the merged shape. It then hands
    /// the collected LIDs to the new subcatchment and maps every old name to the new ID so that
    /// references elsewhere in the project are renamed. The names must be read before the shapes
    /// are deleted.
    /// </summary>
    private void MergeSubcatchments()
    {
        TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.GetCurrentLayer();
        System.Collections.Generic.List<long> selectedIds = AppHelpers.GetSelectedShapeIds(layer);
        System.Collections.Generic.List<string> oldNames = new System.Collections.Generic.List<string>();
        TranslationTables translations = new TranslationTables();
        for (int i = 0; i < selectedIds.Count; i++)
        {
            TatukGIS.NDK.TGIS_Shape selectedShape = layer.GetShape(selectedIds[i]);
            selectedShape = selectedShape.MakeEditable();
            oldNames.Add(ShapeExtensions.GetName(selectedShape));
            this.formMain.gclass27_0.DeleteShape(selectedShape);
        }
        TatukGIS.NDK.TGIS_Shape resultShape = this.AddResultShape(layer);
        this.formMain.gclass27_0.method_13(resultShape, false, null, null);
        PCSWMM.TSubcatch tsubcatch = this.formMain.GetProject().FindSubcatch(ShapeExtensions.GetName(resultShape));
        if (this.lidUnits != null && this.lidUnits.Count > 0)
        {
            tsubcatch.LIDs = this.lidUnits;
        }
        for (int i = 0; i < oldNames.Count; i++)
        {
            translations.AddCaption(oldNames[i], tsubcatch.ID);
        }
        this.formMain.GetActiveProject().ApplyRenames(translations, null);
    }

    /// <summary>
    /// Adds the pending result from GetResultShape to the layer, selects the added shape, and
    /// returns it.
    /// </summary>
    private TGIS_Shape AddResultShape(TGIS_LayerVector layer)
    {
        TGIS_Shape result = this.GetResultShape();
        result = layer.AddShape(result, true);
        ShapeExtensions.Select(result);
        return result;
    }

    /// <summary>
    /// First deletes the shapes of the nodes inside the unions, skipping null entries and nodes
    /// whose shape cannot be found, and clears the list. It then commits each tab's
    /// ShapeEditCommand, or the single grid's. grid is reassigned while going through the tabs, so
    /// afterwards it refers to the last tab's tree list.
    /// </summary>
    public void ApplyEditsToLayer(TatukGIS.NDK.TGIS_LayerVector layer)
    {
        for (int i = 0; i < this.nodeSelection.Count; i++)
        {
            PCSWMM.TBaseNode tbaseNode = this.nodeSelection[i];
            if (tbaseNode != null)
            {
                TatukGIS.NDK.TGIS_Shape nodeShape = formMain.shapeNameIndexes[tbaseNode.GetShapeLayerType()].GetEditableShape(tbaseNode.ID);
                if (nodeShape != null)
                {
                    this.formMain.gclass27_0.DeleteShape(nodeShape);
                }
            }
        }
        this.nodeSelection.Clear();
        System.Collections.Generic.List<long> list = new System.Collections.Generic.List<long>();
        if (this.tabControl.Visible && this.tabControl.TabPages.Count > 0)
        {
            for (int i = 0; i < this.tabControl.TabPages.Count; i++)
            {
                this.grid = (NTreeList)tabControl.TabPages[i].Controls[0];
                ShapeEditCommand editCommand = grid.Tag as ShapeEditCommand;
                if (editCommand != null)
                {
                    editCommand.Commit(layer);
                    list.Add(editCommand.ShapeUid2());
                }
            }
        }
        else
        {
            ShapeEditCommand editCommand = grid.Tag as ShapeEditCommand;
            if (editCommand != null)
            {
                editCommand.Commit(layer);
                list.Add(editCommand.ShapeUid2());
            }
        }

        // Runs after the commits, then marks the dialog as having changed the project. Under SWMM
        // the new shape ids are passed to the transect manager.
        formMain.gclass34_0.PrepareProject();
        this.hasChanges = true;
        if (this.formMain.IsSwmmEngine())
        {
            this.formMain.GetTransectManager()?.method_37(list);
        }
    }

    private void btnClose_Click(object sender, System.EventArgs e) => this.Close();

    /// <summary>
    /// Disposes the designer's component container when it exists, then the form itself.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. The constructor later overrides many of these texts, positions and sizes.
    /// </summary>
    private void InitializeComponent()
    {
        this.pnlResults = new System.Windows.Forms.Panel();
        this.lblResults = new System.Windows.Forms.Label();
        this.grid = new Nevron.UI.WinForm.Controls.NTreeList();
        this.tabControl = new Control4();
        this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
        this.btnApply = new Nevron.UI.WinForm.Controls.NButton();
        this.btnReport = new Nevron.UI.WinForm.Controls.NButton();
        this.btnCopy = new Nevron.UI.WinForm.Controls.NButton();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.btnAnalyse = new Nevron.UI.WinForm.Controls.NButton();
        this.optAttributes1stShape = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.optBlankAttributes = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.pnlMain = new System.Windows.Forms.Panel();
        this.lblNotes = new System.Windows.Forms.Label();
        this.picArea = new System.Windows.Forms.PictureBox();
        this.lblTitle = new System.Windows.Forms.Label();
        this.lblNoFields = new System.Windows.Forms.Label();
        this.pnlResults.SuspendLayout();
        this.pnlMain.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.picArea)).BeginInit();
        this.SuspendLayout();
        // 
        // pnlResults
        // 
        this.pnlResults.Controls.Add(this.lblNoFields);
        this.pnlResults.Controls.Add(this.lblResults);
        this.pnlResults.Controls.Add(this.grid);
        this.pnlResults.Controls.Add(this.tabControl);
        this.pnlResults.Controls.Add(this.btnClose);
        this.pnlResults.Controls.Add(this.btnApply);
        this.pnlResults.Controls.Add(this.btnReport);
        this.pnlResults.Controls.Add(this.btnCopy);
        this.pnlResults.Location = new System.Drawing.Point(353, 12);
        this.pnlResults.Name = "pnlResults";
        this.pnlResults.Size = new System.Drawing.Size(776, 537);
        this.pnlResults.TabIndex = 1;
        // 
        // lblResults
        // 
        this.lblResults.AutoSize = true;
        this.lblResults.Location = new System.Drawing.Point(3, 15);
        this.lblResults.Name = "lblResults";
        this.lblResults.Size = new System.Drawing.Size(65, 13);
        this.lblResults.TabIndex = 5;
        this.lblResults.Text = "place holder";
        // 
        // grid
        // 
        this.grid.FixedColumnLineWidth = 1;
        this.grid.Location = new System.Drawing.Point(3, 35);
        this.grid.Name = "grid";
        this.grid.Size = new System.Drawing.Size(770, 470);
        this.grid.TabIndex = 7;
        this.grid.Text = "nTreeList1";
        // 
        // tabControl
        // 
        this.tabControl.CloseTabOnMiddleClick = false;
        this.tabControl.HasArrows = false;
        this.tabControl.Location = new System.Drawing.Point(135, 285);
        this.tabControl.Name = "ntc";
        this.tabControl.Padding = new System.Windows.Forms.Padding(4, 24, 4, 4);
        this.tabControl.Selectable = true;
        this.tabControl.SelectedIndex = -1;
        this.tabControl.ShowFocusRect = false;
        this.tabControl.Size = new System.Drawing.Size(150, 150);
        this.tabControl.TabCurveWidth = 0;
        this.tabControl.TabFitMode = Nevron.UI.WinForm.Controls.TabFitMode.Center;
        this.tabControl.TabIndex = 6;
        // 
        // btnClose
        // 
        this.btnClose.Location = new System.Drawing.Point(698, 511);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new System.Drawing.Size(75, 23);
        this.btnClose.TabIndex = 5;
        this.btnClose.Text = "Cancel";
        // 
        // btnApply
        // 
        this.btnApply.Location = new System.Drawing.Point(617, 511);
        this.btnApply.Name = "btnApply";
        this.btnApply.Size = new System.Drawing.Size(75, 23);
        this.btnApply.TabIndex = 4;
        this.btnApply.Text = "Apply";
        // 
        // btnReport
        // 
        this.btnReport.Location = new System.Drawing.Point(536, 511);
        this.btnReport.Name = "btnReport";
        this.btnReport.Size = new System.Drawing.Size(75, 23);
        this.btnReport.TabIndex = 3;
        this.btnReport.Text = "&Report";
        // 
        // btnCopy
        // 
        this.btnCopy.Location = new System.Drawing.Point(455, 511);
        this.btnCopy.Name = "btnCopy";
        this.btnCopy.Size = new System.Drawing.Size(75, 23);
        this.btnCopy.TabIndex = 2;
        this.btnCopy.Text = "Copy";
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(263, 80);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 3;
        this.btnCancel.Text = "Cancel";
        this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
        // 
        // btnAnalyse
        // 
        this.btnAnalyse.Location = new System.Drawing.Point(182, 80);
        this.btnAnalyse.Name = "btnAnalyse";
        this.btnAnalyse.Size = new System.Drawing.Size(75, 23);
        this.btnAnalyse.TabIndex = 2;
        this.btnAnalyse.Text = "Analyze...";
        this.btnAnalyse.Click += new System.EventHandler(this.btnAnalyse_Click);
        // 
        // optAttributes1stShape
        // 
        this.optAttributes1stShape.ButtonProperties.BorderOffset = 2;
        this.optAttributes1stShape.Checked = true;
        this.optAttributes1stShape.Location = new System.Drawing.Point(65, 258);
        this.optAttributes1stShape.Name = "optAttributes1stShape";
        this.optAttributes1stShape.Size = new System.Drawing.Size(174, 17);
        this.optAttributes1stShape.TabIndex = 3;
        this.optAttributes1stShape.TabStop = true;
        this.optAttributes1stShape.Text = "Attributes from first shape";
        // 
        // optBlankAttributes
        // 
        this.optBlankAttributes.ButtonProperties.BorderOffset = 2;
        this.optBlankAttributes.Location = new System.Drawing.Point(65, 235);
        this.optBlankAttributes.Name = "optBlankAttributes";
        this.optBlankAttributes.Size = new System.Drawing.Size(143, 17);
        this.optBlankAttributes.TabIndex = 2;
        this.optBlankAttributes.Text = "Blank attributes";
        // 
        // pnlMain
        // 
        this.pnlMain.Controls.Add(this.lblNotes);
        this.pnlMain.Controls.Add(this.btnCancel);
        this.pnlMain.Controls.Add(this.btnAnalyse);
        this.pnlMain.Controls.Add(this.picArea);
        this.pnlMain.Controls.Add(this.lblTitle);
        this.pnlMain.Location = new System.Drawing.Point(0, -1);
        this.pnlMain.Name = "pnlMain";
        this.pnlMain.Size = new System.Drawing.Size(350, 120);
        this.pnlMain.TabIndex = 0;
        // 
        // lblNotes
        // 
        this.lblNotes.AutoSize = true;
        this.lblNotes.Location = new System.Drawing.Point(66, 34);
        this.lblNotes.Name = "lblNotes";
        this.lblNotes.Size = new System.Drawing.Size(65, 13);
        this.lblNotes.TabIndex = 1;
        this.lblNotes.Text = "place holder";
        // 
        // picArea
        // 
        this.picArea.BackgroundImage = global::PCSWMM.Properties.Resources._48_union;
        this.picArea.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
        this.picArea.Location = new System.Drawing.Point(12, 12);
        this.picArea.Name = "picArea";
        this.picArea.Size = new System.Drawing.Size(48, 48);
        this.picArea.TabIndex = 2;
        this.picArea.TabStop = false;
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblTitle.Location = new System.Drawing.Point(66, 12);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(77, 13);
        this.lblTitle.TabIndex = 0;
        this.lblTitle.Text = "place holder";
        // 
        // lblNoFields
        // 
        this.lblNoFields.AutoSize = true;
        this.lblNoFields.Location = new System.Drawing.Point(356, 262);
        this.lblNoFields.Name = "lblNoFields";
        this.lblNoFields.Size = new System.Drawing.Size(65, 13);
        this.lblNoFields.TabIndex = 8;
        this.lblNoFields.Text = "place holder";
        // 
        // FormShapeUnion
        // 
        this.AcceptButton = this.btnAnalyse;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new System.Drawing.Size(1264, 640);
        this.Controls.Add(this.pnlResults);
        this.Controls.Add(this.pnlMain);
        this.Controls.Add(this.optAttributes1stShape);
        this.Controls.Add(this.optBlankAttributes);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FormShapeUnion";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Shape Union";
        this.pnlResults.ResumeLayout(false);
        this.pnlResults.PerformLayout();
        this.pnlMain.ResumeLayout(false);
        this.pnlMain.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.picArea)).EndInit();
        this.ResumeLayout(false);

    }
}
