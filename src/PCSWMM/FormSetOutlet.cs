/*
 * Hosts a two-stage dialog that proposes an outlet node for each subcatchment shape and then
 * writes the chosen outlets back to the shapes. On the options stage the user picks one criterion:
 * lowest invert, highest invert, or nearest to the centroid. Analyze indexes every eligible node
 * and fills the grid with one row per shape: current outlet, proposed outlet, whether they match,
 * and two measure columns. ShowResults then swaps panels and changes the Analyze button's text, so
 * a second click on that button runs ApplyOutlets instead of a new analysis. Grid selections are
 * mirrored onto the map through SyncSelection, and the chosen options are kept in static fields
 * between openings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

namespace PCSWMM
{
    public partial class FormSetOutlet : HelpAwareForm
    {
        #region Private Declarations

        /// <summary>
        /// Main window that supplies layers, project data, the simulation state, progress display
        /// and the attribute writes used by ApplyOutlets.
        /// </summary>
        private FormMain formMain;
        /// <summary>
        /// Layer whose shapes get an outlet, chosen in ResolveTargetLayer each time the form loads.
        /// </summary>
        private TGIS_LayerVector targetLayer;
        /// <summary>
        /// True when the target came from the layer manager; SyncSelection and ApplyOutlets then
        /// look shapes up through the layer manager instead of the viewer or network.
        /// </summary>
        private bool isManagedLayer;
        /// <summary>
        /// Set by every grid SelectedIndexChanged event and cleared by SyncSelection, so a burst of
        /// selection events is pushed to the map once, on the following mouse-up or key-up.
        /// </summary>
        private bool selectionChanged;

        #endregion

        public FormSetOutlet(FormMain mainForm)
        {
            // Localized captions overwrite the designer text for every visible control right after
            // InitializeComponent creates the controls.
            HelpTopic = 84;
            InitializeComponent();
            lblResults.Text = string.Empty;
            optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("13");
            chkSelectedOnly.Text = Localizer2.GetLocalizedString("1782");
            chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
            btnAnalyze.Text = Localizer2.GetLocalizedString("6799") + "...";
            optHighest.Text = Localizer2.GetLocalizedString("7011");
            chkWithin.Text = Localizer2.GetLocalizedString("7012");
            lblTitle.Text = Localizer2.GetLocalizedString("7013");
            optCentral.Text = Localizer2.GetLocalizedString("7014");
            optLowest.Text = Localizer2.GetLocalizedString("7015");
            label2.Text = Localizer2.GetLocalizedString("7016");
            btnReport.Text = Localizer2.GetLocalizedString("1360");
            btnCopy.Text = Localizer2.GetLocalizedString("451");
            btnCancel.Text = Localizer2.GetLocalizedString("3");
            btnBack.Text = Localizer2.GetLocalizedString("311");
            chkExclude2DNodes.Text = Localizer2.GetLocalizedString("9604");
            // The 2D-node filter is only meaningful, and only offered, when the mesh builder is
            // enabled; otherwise it stays unchecked and disabled.
            chkExclude2DNodes.Checked = mainForm.GetMeshBuilder().IsEnabled;
            chkExclude2DNodes.Enabled = mainForm.GetMeshBuilder().IsEnabled;
            chkUseTag.Text = Localizer2.GetLocalizedString("10371");
            chkUseTag.CheckedChanged += new EventHandler(chkUseTag_CheckedChanged);
            formMain = mainForm;
            this.Owner = mainForm;
            if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
            {
                lblTitle.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
            }
            FormMain.ApplyFormStyle(this);
            this.Text = Localizer2.GetLocalizedString("7017");
            Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
            this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
            this.Load += new EventHandler(FormSetOutlet_Load);
            this.FormClosing += new FormClosingEventHandler(FormSetOutlet_FormClosing);
            optionsPopupCommand.Click += new CommandEventHandler(this.optionsPopupCommand_Click);
            btnAnalyze.Click += new EventHandler(btnAnalyze_Click);
            btnCopy.Click += new EventHandler(btnCopy_Click);
            btnReport.Click += new EventHandler(btnReport_Click);
            chkCenterSelection.CheckedChanged += new EventHandler(chkCenterSelection_CheckedChanged);
            grid.MouseUp += new MouseEventHandler(this.grid_MouseUp);
            grid.KeyUp += new KeyEventHandler(grid_KeyUp);
            grid.SelectedIndexChanged += new EventHandler(grid_SelectedIndexChanged);
            // Lowest is checked before the optCentral handler is attached, so this line does not
            // toggle chkWithin; RestoreOptions later sets the saved criterion with the handler
            // attached, which enables chkWithin when central is restored.
            optLowest.Checked = true;
            chkWithin.Enabled = false;
            optCentral.CheckedChanged += new EventHandler(optCentral_CheckedChanged);
            // Both panels share the client area, so the options panel is sent behind the results
            // panel; ShowOptions and ShowResults then toggle which one is visible.
            pnlMain.SendToBack();
            ShowOptions();
        }

        private void optCentral_CheckedChanged(object sender, EventArgs e)
        {
            // Within-only restricts the nearest-node search, so it is editable only while the
            // centroid criterion is selected.
            chkWithin.Enabled = optCentral.Checked;
        }

        #region Events

        private void FormSetOutlet_Load(Object sender, EventArgs e)
        {
            // The target layer has to be resolved before the selection check, because
            // HasSelectedShapes inspects that layer.
            ResolveTargetLayer();
            if (AppHelpers.HasSelectedShapes(targetLayer))
            {
                // When shapes are selected, the form starts in selected-only mode; with no
                // selection, analysis always covers every shape.
                chkSelectedOnly.Enabled = true;
                chkSelectedOnly.Checked = true;
            }
            else
            {
                chkSelectedOnly.Enabled = false;
            }
            pnlResults.Visible = false;
            btnCopy.Visible = false;
            btnReport.Visible = false;
            // Check and radio buttons are resized before AdjustWidth runs, so the width test sees
            // their final size.
            AppHelpers.ResizeCheckAndRadioButtons(pnlMain);
            AppHelpers.ResizeCheckAndRadioButtons(pnlResults);
            cmbTag.Left = chkUseTag.Right + LayoutHelpers.ControlGap;
            cmbTag.Editable = true;
            AdjustWidth();
            // Restoring last because it loads the tag list and sets the radio buttons, which fire
            // the CheckedChanged handlers attached in the constructor.
            RestoreOptions();
        }

        private void LoadTags()
        {
            // Fills the tag combo with the distinct TAG values found on the node layer at index 1
            // of ObjectTypeNames; any failure while reading leaves the list as it stands.
            try
            {
                TGIS_LayerVector nodeLayer = formMain.ViewerWnd.Get(AppConstants.ObjectTypeNames[1]) as TGIS_LayerVector;
                if (nodeLayer != null)
                {
                    foreach (string tag in VectorLayerExtensions.BuildValueCounts(nodeLayer, "TAG").Keys)
                    {
                        this.cmbTag.Items.Add(tag);
                    }
                }
            }
            catch
            {
            }
        }

        private void RestoreOptions()
        {
            LoadTags();
            // Criterion codes: 0 selects lowest, 1 selects highest, and any other value selects
            // central, so an unset static (0) restores lowest.
            if (lastCriterion == 0)
            {
                optLowest.Checked = true;
            }
            else if (lastCriterion == 1)
            {
                optHighest.Checked = true;
            }
            else
            {
                optCentral.Checked = true;
            }
            chkWithin.Checked = lastWithin;
            chkUseTag.Checked = lastUseTag;
            // The saved tag text is restored even when it is not in the loaded list, because the
            // combo is editable.
            cmbTag.Text = lastTag;
            // The combo's enabled state is set directly because CheckedChanged does not fire when
            // the restored value equals the current one.
            cmbTag.Enabled = chkUseTag.Checked;
        }

        private void SaveOptions()
        {
            // Writes the current choices into the static fields, using the same 0/1/2 criterion
            // codes that RestoreOptions reads; it runs from FormClosing, so the choices are saved
            // whether the dialog was applied or cancelled.
            if (optLowest.Checked)
            {
                lastCriterion = 0;
            }
            else if (optHighest.Checked)
            {
                lastCriterion = 1;
            }
            else
            {
                lastCriterion = 2;
            }
            lastWithin = chkWithin.Checked;
            lastUseTag = chkUseTag.Checked;
            lastTag = cmbTag.Text;
        }

        private void ResolveTargetLayer()
        {
            // A current layer that the layer manager manages becomes the target; otherwise the
            // viewer layer named by ObjectTypeNames[0] is used.
            if (formMain.GetLayerManager().IsManagedLayer(formMain.GetCurrentLayer()))
            {
                targetLayer = (TGIS_LayerVector)formMain.GetCurrentLayer();
                isManagedLayer = true;
            }
            else
            {
                targetLayer = (TGIS_LayerVector)formMain.ViewerWnd.Get(AppConstants.ObjectTypeNames[0]);
                isManagedLayer = false;
            }
        }

        private void AdjustWidth()
        {
            // Overflow is how far the right edge of the lowest-invert option, plus a 30 pixel
            // margin, passes the form's right edge. With the panel at 0, the option at 63 and 352
            // wide, and the form 460 wide, overflow is 63+352+30−460 = 15.
            int overflow = this.pnlMain.Location.X + this.optLowest.Location.X + this.optLowest.Width + 30 - this.Width;
            if (overflow > 0)
            {
                // The form, the options panel, and both buttons all move by the same overflow, so
                // the buttons keep their gap to the right edge.
                Width += overflow;
                pnlMain.Width += overflow;
                btnAnalyze.Location = new Point(btnAnalyze.Location.X + overflow, btnAnalyze.Location.Y);
                btnCancel.Location = new Point(btnCancel.Location.X + overflow, btnCancel.Location.Y);
            }
        }

        private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
        {
            // Handles the Ctrl+A popup command: selects every row, then pushes the selection to
            // the map once if any row actually changed.
            for (int i = 0; i < grid.Items.Count; i++)
            {
                grid.Items[i].Selected = true;
            }
            grid.Refresh();
            if (selectionChanged)
            {
                SyncSelection();
            }
            grid.Focus();
        }

        private void FormSetOutlet_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Clearing the shortcut and the owner and disposing the context menu happen before
            // options are saved, on every close path.
            optionsPopupCommand.Properties.Shortcut = null;
            this.Owner = null;
            AppHelpers.DisposeContextMenu(contextMenu);
            SaveOptions();
        }

        private void btnAnalyze_Click(object sender, EventArgs e)
        {
            // ShowResults sets the button text to this constant, so a match means results are on
            // screen and this click applies them rather than analyzing again.
            if (btnAnalyze.Text == AppConstants.ErrorDialogTitle)
            {
                // Outlets are not written while a simulation is running or paused; the user is
                // told and the results stay on screen.
                if (formMain.GetSimulation().IsRunning() || formMain.GetSimulation().IsPaused())
                {
                    formMain.GetSimulation().ShowRunningMessage();
                    return;
                }

                ApplyOutlets();
                // After applying, the button is disabled so the same results cannot be written
                // twice; ShowOptions re-enables it when the user goes Back.
                btnAnalyze.Enabled = false;
                btnCancel.Text = AppConstants.WarningDialogTitle;
                return;
            }
            else
            {
                try
                {
                    AppHelpers.ShowWaitCursor();
                    // Columns are rebuilt for the current options before Analyze fills rows,
                    // because the measure columns depend on the chosen criterion and on
                    // within-only.
                    BuildColumns();
                    AppHelpers.StyleListView(grid);
                    Analyze();
                    ShowResults();
                }
                finally
                {
                    AppHelpers.ResetCursor();
                }
            }
        }

        private void ShowResults()
        {
            pnlResults.BringToFront();
            // Lays out the results stage: the Analyze and Cancel buttons are placed to the right
            // of Report with 6 pixel gaps, and the client area is sized to end 12 pixels past
            // Cancel.
            pnlResults.Location = AppHelpers.ScalePoint(15, 10);
            int left = btnReport.Bounds.Right + 6;
            btnAnalyze.Location = new Point(left, btnReport.Location.Y);
            left = btnAnalyze.Bounds.Right + 6;
            btnCancel.Location = new Point(left, btnReport.Location.Y);
            ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);
            pnlResults.Visible = true;
            btnCopy.Visible = true;
            btnReport.Visible = true;
            pnlMain.Visible = false;
            Refresh();
            // The text change marks the results stage for btnAnalyze_Click; it must come after the
            // panel swap so Back can restore the normal caption.
            btnAnalyze.Text = AppConstants.ErrorDialogTitle;
            // Centers the form on the primary screen's working area; a 1920 wide area and a 1100
            // wide form give x = 410.
            int x = (Screen.PrimaryScreen.WorkingArea.Width - Width) / 2;
            int y = (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2;
            Location = new Point(x, y);
            lblResults.Text = string.Format(Localizer2.GetLocalizedString("7021"), grid.Items.Count);
        }

        private void BuildColumns()
        {
            // Clears rows and columns so each analysis starts from an empty grid with a fresh
            // header set.
            this.grid.Items.Clear();
            this.grid.Columns.Clear();
            string title;
            int column;
            // The four base columns line up with the item text (the shape name) and the three
            // subitems that AddOutletComparison adds.
            for (int i = 0; i < baseColumnTitles.Length; i++)
            {
                title = baseColumnTitles[i];
                this.grid.Columns.Add("col" + i.ToString(), title);
                this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.Manual, true));
            }
            string unitSuffix = string.Empty;
            // The unit suffix is appended to the distance column title; for millimeters and
            // unlisted units it stays empty.
            switch (formMain.MapUnits)
            {
                case FieldCatalog.MapUnitKind.Feet:
                    unitSuffix = AppConstants.QuestionCaption;
                    break;
                case FieldCatalog.MapUnitKind.Meters:
                    unitSuffix = AppConstants.WarningCaption;
                    break;
                case FieldCatalog.MapUnitKind.Centimeters:
                    unitSuffix = AppConstants.DeleteConfirmMessage;
                    break;
                case FieldCatalog.MapUnitKind.Millimeters:
                    break;
                default:
                    break;
            }
            column = grid.Columns.Count;
            // Neither elevation option is checked, so the centroid criterion applies. With
            // within-only, the columns are distance then count; otherwise location then distance.
            // This matches the order in which AddResult appends subitems.
            if ((!optLowest.Checked) && (!optHighest.Checked))
            {
                if (chkWithin.Checked)
                {
                    title = Localizer2.GetLocalizedString("7019") + unitSuffix;
                    this.grid.Columns.Add("col" + column.ToString(), title);
                    this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[column], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.Automatic, true));
                    column++;
                    title = Localizer2.GetLocalizedString("7018");
                    this.grid.Columns.Add("col" + column.ToString(), title);
                    this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[column], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.Automatic, true));
                }
                else
                {
                    title = Localizer2.GetLocalizedString("7020");
                    this.grid.Columns.Add("col" + column.ToString(), title);
                    this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[column], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.Manual, true));
                    column++;
                    title = Localizer2.GetLocalizedString("7019") + unitSuffix;
                    this.grid.Columns.Add("col" + column.ToString(), title);
                    this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[column], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.Automatic, true));
                }
            }
            else
            {
                title = Localizer2.GetLocalizedString("2987");

                // In elevation mode the suffix follows the project unit system, not the map units,
                // followed by the count column that AssignByElevation fills.
                if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
                {
                    title += AppConstants.WarningCaption;
                }
                else
                {
                    title += AppConstants.QuestionCaption;
                }

                this.grid.Columns.Add("col" + column.ToString(), title);
                this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[column], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.Automatic, true));
                column++;
                title = Localizer2.GetLocalizedString("7018");

                this.grid.Columns.Add("col" + column.ToString(), title);
                this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[column], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.Automatic, true));
            }
        }

        private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
        {
            if (chkCenterSelection.Checked)
            {
                // Zooming runs only when the option is switched on; switching it off leaves the
                // view unchanged.
                formMain.ZoomToLayers(true);
            }
            grid.Focus();
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            // Going back re-checks the selection because the map selection may have changed while
            // results were shown, but it leaves the selected-only checkbox as the user set it.
            ShowOptions();
            if (AppHelpers.HasSelectedShapes(targetLayer))
            {
                chkSelectedOnly.Enabled = true;
            }
            else
            {
                chkSelectedOnly.Enabled = false;
            }

            AdjustWidth();
        }

        private void ShowOptions()
        {
            // Places Cancel 6 pixels below the selected-only checkbox and Analyze 6 pixels to its
            // left, then sizes the client area to end 12 pixels past Cancel.
            int bottom = chkSelectedOnly.Bounds.Bottom + 6;
            btnCancel.Location = new Point(btnCancel.Location.X, bottom);
            btnAnalyze.Location = new Point(btnCancel.Location.X - 6 - btnAnalyze.Width, bottom);
            ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);
            btnAnalyze.Enabled = true;
            pnlResults.Visible = false;
            btnCopy.Visible = false;
            btnReport.Visible = false;
            pnlMain.Visible = true;
            // Restoring the normal caption is what takes btnAnalyze_Click out of apply mode.
            this.btnAnalyze.Text = Localizer2.GetLocalizedString("6799") + "...";
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            // Copy is refused only while a simulation is running; otherwise the grid headers and
            // rows are built with FormCheckOutlet's helpers and placed on the clipboard.
            if (formMain.GetSimulation().IsRunning())
            {
                formMain.GetSimulation().ShowRunningMessage();
                return;
            }
            StringBuilder stringBuilder = new StringBuilder();
            FormCheckOutlet.AppendColumnHeaders(grid, stringBuilder);
            FormCheckOutlet.AppendRowValues(grid, stringBuilder);
            Clipboard.SetText(stringBuilder.ToString());
            this.grid.Focus();
        }

        private void btnReport_Click(object sender, EventArgs e)
        {
            if (formMain.GetSimulation().IsRunning())
            {
                formMain.GetSimulation().ShowRunningMessage();
                return;
            }
            ShowReport();
            this.grid.Focus();
        }

        private void grid_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // The pending selection is synced before any context menu opens, so the map
                // reflects the rows the menu will act on.
                if (selectionChanged)
                {
                    SyncSelection();
                }
                if (e != null && e.Button == MouseButtons.Right)
                {
                    this.contextMenu.Show(sender, Cursor.Position);
                }
            }
            catch (Exception ex)
            {
                // Errors from syncing or showing the menu are written to the console and do not
                // reach the user.
                Console.Write(ex.ToString());
            }
        }

        private void grid_KeyUp(object sender, KeyEventArgs e)
        {
            if (selectionChanged)
            {
                SyncSelection();
            }
        }

        private void grid_SelectedIndexChanged(object sender, EventArgs e)
        {
            selectionChanged = true;
        }

        #endregion

        #region Private Methods

        private void SyncSelection()
        {
            // The flag is cleared first, so another event raised during processing schedules a new
            // sync instead of being lost.
            selectionChanged = false;
            ShapeSelection selection = new ShapeSelection(grid, chkCenterSelection.Checked, false, null);
            if (isManagedLayer)
            {
                // Managed layers resolve rows to shapes through the layer manager with the target
                // layer; other rows are resolved by ShapeSelection itself.
                selection.ProcessSelectedShapes(formMain.GetLayerManager().GetShapeByItem, targetLayer, null);
            }
            else
            {
                selection.ProcessSelectedShapes(selection.GetShapeByItem, null, null);
            }
        }

        private void Analyze()
        {
            // The viewer's coordinate system and visible extent are captured before the layer
            // check, so the finally block can restore them if CheckLayerCoordinateSystems changed
            // them.
            bool coordinateSystemChanged = false;
            TGIS_CSCoordinateSystem originalCS = formMain.ViewerWnd.CS;
            TGIS_Extent originalExtent = formMain.ViewerWnd.VisibleExtent;
            if (targetLayer == null)
            {
                // Without a target layer nothing is analyzed and the grid keeps only the columns
                // built before this call.
                return;
            }
            List<TGIS_LayerVector> nodeLayers = new List<TGIS_LayerVector>();
            try
            {
                CollectNodeLayers(nodeLayers);
                if (nodeLayers.Count == 0)
                {
                    // Early returns inside the try still pass through the finally block, which
                    // restores the viewer when the coordinate system had been changed.
                    return;
                }
                List<TGIS_Layer> layers = new List<TGIS_Layer>();
                layers.AddRange(nodeLayers);
                if (!formMain.CheckLayerCoordinateSystems(targetLayer, layers, out coordinateSystemChanged))
                {
                    return;
                }
                grid.Items.Clear();
                TGIS_Extent extent;
                // One spatial index over all eligible nodes, bounded by the combined extent,
                // serves the polygon queries in both the elevation and within-shape searches.
                SpatialIndex spatialIndex = SpatialIndex.FromItems(CollectNodes(nodeLayers, out extent), extent);
                ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("7022"), formMain.GetProject().Lists[3].Count, false);

                TGIS_Shape shape;
                List<long> uids;

                if (chkSelectedOnly.Checked)
                {
                    uids = AppHelpers.GetSelectedShapeIds(targetLayer);
                }
                else
                {
                    uids = AppHelpers.GetAllShapeIds(targetLayer);
                }

                // Each shape gets exactly one row, even when no node qualifies; in that case the
                // proposed outlet is "*" and ApplyOutlets skips the row.
                for (int i = 0; i < uids.Count; i++)
                {
                    shape = targetLayer.GetShape(uids[i]);
                    shape = shape.MakeEditable();
                    ListViewItem listViewItem = new ListViewItem(shape != null ? ShapeExtensions.GetName(shape) : null);
                    if ((!this.optLowest.Checked) && (!this.optHighest.Checked))
                    {
                        // Centroid mode first tries nodes inside the shape through the index, and
                        // only when none is found falls back to a scan of the node layers.
                        if (!TryAssignNearestWithin(spatialIndex, shape, listViewItem))
                        {
                            AssignNearestNode(nodeLayers, shape, listViewItem);
                        }
                    }
                    else
                    {
                        AssignByElevation(spatialIndex, shape, listViewItem);
                    }
                    grid.Items.Add(listViewItem);
                    progress.Increment(0);
                }
                progress.Finish();
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            finally
            {
                if (coordinateSystemChanged)
                {
                    formMain.SetCoordinateSystem(originalCS);
                    formMain.ViewerWnd.VisibleExtent = originalExtent;
                }
            }
        }

        private List<SpatialItem> CollectNodes(List<TGIS_LayerVector> nodeLayers, out TGIS_Extent extent)
        {
            List<SpatialItem> items = new List<SpatialItem>();
            // The extent starts as the target layer extent and grows to cover each node layer; it
            // is then widened by ExpandExtent against the target extent before the index is built.
            extent = ((TGIS_Layer)targetLayer).Extent;
            for (int i = 0; i < nodeLayers.Count; i++)
            {
                TGIS_LayerVector nodeLayer = nodeLayers[i];
                if (nodeLayer == null)
                {
                    continue;
                }
                extent = TGIS_Utils.GisMaxExtent(extent, ((TGIS_Layer)nodeLayer).Extent);
                List<long> uids = AppHelpers.GetAllShapeIds(nodeLayer);
                for (int j = 0; j < uids.Count; j++)
                {
                    TGIS_Shape shape = nodeLayer.GetShape(uids[j]);
                    shape = shape.MakeEditable();
                    // Tag and 2D filters are applied here, so every item in the index already
                    // passed IsNodeIncluded.
                    if (IsNodeIncluded(shape))
                    {
                        items.Add(new SpatialItem(shape, "InvertElev"));
                    }
                }
            }
            extent = MeshBuilder.ExpandExtent(extent, ((TGIS_Layer)targetLayer).Extent);
            return items;
        }

        private bool IsNodeIncluded(TGIS_Shape shape)
        {
            // A node is excluded when the 2D filter is on and it carries a 2D tag, or when the tag
            // filter is on and its TAG value differs from the combo text exactly.
            if (chkExclude2DNodes.Checked && ShapeExtensions.IsAny2DTag(shape))
            {
                return false;
            }
            if (chkUseTag.Checked && AppHelpers.GetShapeFieldString(shape, "TAG") != cmbTag.Text)
            {
                return false;
            }
            return true;
        }

        private void CollectNodeLayers(List<TGIS_LayerVector> nodeLayers)
        {
            // Scans the object types at indices 1 to 4 of ObjectTypeNames and keeps the layer of
            // each type that has a nonzero counter and exists in the viewer.
            for (int i = 1; i <= 4; i++)
            {
                if (formMain.ObjectCounters[i].GetCount() != 0)
                {
                    TGIS_LayerVector nodeLayer = (TGIS_LayerVector)formMain.ViewerWnd.Get(AppConstants.ObjectTypeNames[i]);
                    if (nodeLayer != null)
                    {
                        nodeLayers.Add(nodeLayer);
                    }
                }
            }
        }

        private bool TryAssignNearestWithin(SpatialIndex spatialIndex, TGIS_Shape shape, ListViewItem listViewItem)
        {
            // Picks the indexed node inside the shape polygon nearest the shape centroid.
            // nearestOutletCnt counts how many times a closer candidate replaced the current best,
            // so candidates at distances 5, 3, 4 give a count of 2.
            string nearestName = null;
            int nearestOutletCnt = 0;
            double minDistance = double.MaxValue;
            TGIS_Point centroid = shape.Centroid();
            List<SpatialItem> candidates = spatialIndex.QueryPolygon(((TGIS_ShapeAbstract)shape).AsPolygon());
            for (int i = 0; i < candidates.Count; i++)
            {
                SpatialItem item = candidates[i];
                double distance = TGIS_Utils.GisPoint2Point(centroid, item.Location);
                if (distance < minDistance)
                {
                    nearestOutletCnt++;
                    minDistance = distance;
                    nearestName = item.Label;
                }
            }
            // A true result means a node inside the polygon was found and the row is complete;
            // false tells Analyze to run AssignNearestNode.
            if (nearestOutletCnt > 0)
            {
                string name = AppHelpers.GetShapeFieldString(shape, "Outlet");
                AddResult(listViewItem, name, nearestName, minDistance, nearestOutletCnt, AppConstants.FooterLabel);
                return true;
            }
            return false;
        }

        private void AssignNearestNode(List<TGIS_LayerVector> nodeLayers, TGIS_Shape shape, ListViewItem listViewItem)
        {
            string nearestName = null;
            string location = null;
            string insideText = AppConstants.FooterLabel;
            string outsideText = AppConstants.NoteLabel;
            TGIS_Point centroid = shape.Centroid();
            nearestName = null;
            int count = 0;
            double minDistance = double.MaxValue;
            // Location starts as the inside label and changes only when a new nearest node is
            // accepted outside within-only mode, so it always describes the node finally chosen.
            location = insideText;
            string name = AppHelpers.GetShapeFieldString(shape, "Outlet");

            for (int i = 0; i < nodeLayers.Count; i++)
            {
                TGIS_LayerVector nodeLayer = nodeLayers[i];
                List<long> uids;

                // With within-only, only nodes in the shape's bounding extent are fetched and,
                // further down, only those the shape contains are accepted; otherwise every node
                // of every layer is measured.
                if (chkWithin.Checked)
                {
                    uids = VectorLayerExtensions.GetShapeIdsInExtent(nodeLayer, shape.Extent);
                }
                else
                {
                    uids = AppHelpers.GetAllShapeIds(nodeLayer);
                }
                for (int j = 0; j < uids.Count; j++)
                {
                    TGIS_Shape node = nodeLayer.GetShape(uids[j]);
                    node = node.MakeEditable();
                    if (!IsNodeIncluded(node))
                    {
                        continue;
                    }
                    TGIS_Point nodeCentroid = node.Centroid();
                    double distance = TGIS_Utils.GisPoint2Point(centroid, nodeCentroid);
                    // Only a strictly closer node replaces the best one, so on a distance tie the
                    // first node found is kept.
                    if (!(distance < minDistance))
                    {
                        continue;
                    }
                    if (chkWithin.Checked)
                    {
                        if (!shape.Contains(node))
                        {
                            continue;
                        }
                    }
                    else if (shape.Contains(node))
                    {
                        location = insideText;
                    }
                    else
                    {
                        location = outsideText;
                    }
                    // Count is incremented each time the best node improves, not for every node
                    // measured.
                    count++;
                    minDistance = distance;
                    nearestName = node != null ? ShapeExtensions.GetName(node) : null;
                }
            }
            AddResult(listViewItem, name, nearestName, minDistance, count, location);
        }

        private void AddResult(ListViewItem listViewItem, string currentOutlet, string newOutlet, double distance, int count, string location)
        {
            // Without a proposed node the row shows "*" and a distance of 0 instead of the initial
            // double.MaxValue.
            if (newOutlet == null)
            {
                distance = 0.0;
                newOutlet = "*";
            }
            AddOutletComparison(currentOutlet, newOutlet, listViewItem);
            // Distance is rounded to three decimals; 12.34567 shows as 12.346.
            distance = Math.Round(distance, 3);
            // Subitem order follows the within-only choice, and has to match the columns that
            // BuildColumns added for the same setting.
            if (chkWithin.Checked)
            {
                listViewItem.SubItems.Add(distance.ToString());
                listViewItem.SubItems.Add(count.ToString());
            }
            else
            {
                listViewItem.SubItems.Add(location);
                listViewItem.SubItems.Add(distance.ToString());
            }
        }

        private void AddOutletComparison(string currentOutlet, string newOutlet, ListViewItem listViewItem)
        {
            listViewItem.SubItems.Add(currentOutlet); //outlet currently assigned
            listViewItem.SubItems.Add(newOutlet); //new outlet
            // The match test ignores case and surrounding whitespace, so " J1" and "j1" count as
            // the same outlet.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(newOutlet, currentOutlet))
            {
                listViewItem.SubItems.Add(AppConstants.NoteLabel); //is same
            }
            else
            {
                listViewItem.SubItems.Add(AppConstants.FooterLabel); //is different
            }
        }

        private void AssignByElevation(SpatialIndex spatialIndex, TGIS_Shape shape, ListViewItem listViewItem)
        {
            string nodeName = null;
            System.Collections.Generic.List<SpatialItem> candidates;
            double bestElevation;
            // The best value starts at the opposite extreme for the chosen direction, so the first
            // candidate always replaces it.
            if (optHighest.Checked)
            {
                bestElevation = double.MinValue;
            }
            else
            {
                bestElevation = double.MaxValue;
            }
            nodeName = null;
            string name = AppHelpers.GetShapeFieldString(shape, "Outlet");

            int count = 0;
            // Count is the number of indexed nodes inside the shape polygon, and each candidate's
            // Radius value is compared as its elevation.
            candidates = spatialIndex.QueryPolygon(shape.AsPolygon());
            for (int i = 0; i < candidates.Count; i++)
            {
                SpatialItem item = candidates[i];
                count++;
                double elevation = item.Radius;
                // Comparisons are strict, so when elevations tie the earliest candidate keeps the
                // outlet.
                if (optLowest.Checked)
                {
                    if (elevation < bestElevation)
                    {
                        bestElevation = elevation;
                        nodeName = item.Label;
                    }
                }
                else if (elevation > bestElevation)
                {
                    bestElevation = elevation;
                    nodeName = item.Label;
                }
            }
            // With no candidate in the shape, the row shows "*" and an elevation of 0 instead of
            // the starting extreme.
            if (nodeName == null)
            {
                bestElevation = 0.0;
                nodeName = "*";
            }
            AddOutletComparison(name, nodeName, listViewItem);
            listViewItem.SubItems.Add(bestElevation.ToString());
            listViewItem.SubItems.Add(count.ToString());
        }

        private void ApplyOutlets()
        {
            TGIS_Shape shape;
            string name;
            string outlet;
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            int index;
            int step;
            int counter;
            // The outlet field definitions are fetched once and passed to every SetShapeAttribute
            // call.
            List<PCSWMM.LyrProp.TField> fields = LayerFieldConfig.GetFieldsByAttribute(targetLayer, "Outlet");

            step = grid.Items.Count;
            formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("709"), "Outlet"), step);
            // Progress advances after every step+1 rows: 250 rows give step 2, so the bar moves on
            // every third row. Below 100 rows, step is 0 and every row moves it.
            step = step / 100;
            counter = 0;
            for (index = 0; index < grid.Items.Count; index++)
            {
                counter++;
                if (counter > step)
                {
                    counter = 0;
                    formMain.Step(index);
                }
                // Column 0 holds the shape name and column 2 the proposed outlet, as laid out by
                // AddOutletComparison; column 1 is the current outlet.
                name = grid.Items[index].SubItems[0].Text;
                outlet = grid.Items[index].SubItems[2].Text;
                if (outlet == "*")
                {
                    continue;
                }
                if (isManagedLayer)
                {
                    shape = formMain.GetLayerManager().FindShapeByName(name);
                }
                else
                {
                    shape = formMain.Network.FindShape(name);
                }
                // Names that can no longer be found are collected and written to the log after the
                // loop, instead of stopping the update.
                if (shape == null)
                {
                    stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2658"), name));
                }
                else
                {
                    shape = shape.MakeEditable();
                    formMain.SetShapeAttribute(shape, "Outlet", outlet, true, fields, false);
                }
            }
            // The progress bar is closed and the status, viewer, stable view and attributes are
            // refreshed once after all rows are written.
            formMain.CloseBar();
            formMain.RefreshStatusSafe(true);
            formMain.RefreshViewer();
            formMain.RefreshStableView();
            formMain.RefreshAttributesAsync();
            string log = Convert.ToString(stringBuilder);
            if (!string.IsNullOrEmpty(log))
            {
                formMain.WriteLogMessage(log, AppConstants.ApplicationTitle);
            }
        }

        private void ShowReport()
        {
            StringBuilder text = new StringBuilder();
            // Builds the report only when the grid has rows: a title line, a count line, the
            // headers, a separator, then every row. An empty grid gives empty text, so a message
            // box is shown and nothing is logged.
            if (grid.Items.Count > 0)
            {
                text.AppendLine(AppHelpers.BuildCopyrightLine(Localizer2.GetLocalizedString("7023"), formMain.Settings.ProjectName));
                text.AppendLine(string.Format(Localizer2.GetLocalizedString("7024"), grid.Items.Count));
                FormCheckOutlet.AppendColumnHeaders(grid, text);
                text.AppendLine("-----------------------------------------------------");
                FormCheckOutlet.AppendRowValues(grid, text);
            }
            if (text.Length == 0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6573"), System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }
            formMain.WriteLogMessage(text.ToString(), this.Text);
        }

        #endregion

        #region Private Fields

        private void chkUseTag_CheckedChanged(object sender, EventArgs e)
        {
            // The tag combo is enabled only while the tag filter is on.
            cmbTag.Enabled = chkUseTag.Checked;
        }
        /// <summary>
        /// Static fields keep the last options for every instance of this form for the life of the
        /// process; SaveOptions writes them and RestoreOptions reads them.
        /// </summary>
        private static int lastCriterion;
        private static bool lastWithin;
        private static bool lastUseTag;
        private static string lastTag;
        private readonly string[] baseColumnTitles = new string[4]
        {
            Localizer2.GetLocalizedString("119"),
            Localizer2.GetLocalizedString("6551"),
            Localizer2.GetLocalizedString("6552"),
            Localizer2.GetLocalizedString("7010")
        };

        /// <summary>
        /// Same value that SaveOptions and RestoreOptions use for the lowest-invert choice.
        /// </summary>
        private const int LowestCriterion = 0;

        /// <summary>
        /// Same value that SaveOptions writes for the centroid choice.
        /// </summary>
        private const int CentralCriterion = 2;

        #endregion
    }
}
