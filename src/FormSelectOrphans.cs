/*
 * Finds network objects whose connections do not resolve, lists them in a grid, selects their
 * shapes on the map and builds a text report. The objects are nodes without links, links whose
 * inlet or outlet node is not on the map, and subcatchments or ARM subcatchments whose outlet is
 * not found. On the options page, btnSelect_Click searches the current layer or every layer
 * through FindInLayer, then switches to the results page, where the same button shows the log.
 * Each grid row's Tag holds a layer type index, or -8 for an ARM subcatchment, and GetShapeForItem
 * and DeleteObject branch on it. layerCounts, armCount, the grid and the report belong to one
 * search; btnBack_Click clears them.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;

public class FormSelectOrphans : HelpAwareForm
{
    // Declarations
    private Nevron.UI.WinForm.Controls.NListView grid;

    // Accessors
    internal static void SelectAllItems(ListView listView)
    {
        for (int i = 0; i < listView.Items.Count; i++)
            listView.Items[i].Selected = true;
        listView.Refresh();
    }
    /// <summary>
    /// Callback handed to ShapeSelection by SelectShapesOnMap to turn a grid row back into a map
    /// shape. ARM rows (tag -8) go to the runoff settings; other rows are resolved by type index.
    /// </summary>
    private TGIS_Shape GetShapeForItem(ListViewItem item)
    {
        // Unboxed as int, so each row must carry an int Tag; all rows built in this class do.
        int typeIndex = (int)item.Tag;
        if (typeIndex == -8)
            return formMain.GetRunoffSettings().GetShape(item);
        return formMain.FindShapeForItem(typeIndex, item);
    }
    /// <summary>
    /// Runs DeleteObject for each row, using the name in column 0. It returns true if at least one
    /// object was removed, and btnDelete_Click uses that to decide whether the map and panels need
    /// refreshing. A false result does not stop the loop, but an exception ends it and reaches the
    /// caller's catch.
    /// </summary>
    private bool DeleteItems(List<ListViewItem> items)
    {
        bool deletedAny = false;
        PCSWMM.TBaseProject project = formMain.GetActiveProject();
        for (int i = 0; i < items.Count; i++)
        {
            int typeIndex = (int)items[i].Tag;
            string name = items[i].SubItems[0].Text;
            if (DeleteObject(project, typeIndex, name))
                deletedAny = true;
        }
        return deletedAny;
    }
    /// <summary>
    /// Rows are picked by their Selected state; the list only supplies the count for the fast path
    /// that clears the whole grid. The loop walks backward so each RemoveAt leaves the indices
    /// still to be visited unchanged.
    /// </summary>
    private void RemoveItems(List<ListViewItem> items)
    {
        if (items.Count == grid.Items.Count)
        {
            grid.Items.Clear();
            return;
        }
        for (int i = grid.Items.Count - 1; i >= 0; i--)
        {
            if (grid.Items[i].Selected)
            {
                grid.Items.RemoveAt(i);
            }
        }
    }
    /// <summary>
    /// ARM rows are removed through the runoff settings and always count as deleted. For other
    /// rows, a missing layer returns false with nothing touched. Otherwise the name leaves the
    /// project list first, then the name index. A positive uid from the index drops the
    /// attribute-table row when the table shows this layer. If no uid comes back, the shape is
    /// searched for by its Name field and deleted from the layer.
    /// </summary>
    private bool DeleteObject(PCSWMM.TBaseProject project, int typeIndex, string name)
    {
        if (typeIndex == -8)
        {
            formMain.GetRunoffSettings().RemoveId(name);
            return true;
        }
        TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerNames[typeIndex]);
        if (layer == null)
            return false;
        // Turns the layer type index into a project list index; FindOrphanLinks and
        // FindOrphanNodes use the same mapping when sizing their progress.
        int listIndex = formMain.AdjustTypeIndex(typeIndex);
        project.Lists[listIndex].Remove(name);
        long uid = formMain.shapeNameIndexes[typeIndex].DeleteByName(name);
        if (uid > 0L)
        {
            if (formMain.GIStable.IsLayerNamed(layer.Name))
                formMain.GIStable.RemoveRowByUid(uid);
        }
        else
        {
            // Single quotes are doubled so the name survives inside the quoted filter: A'1 becomes
            // A''1, giving Name = 'A''1'. A null name stays null.
            string quotedName = name == null ? name : name.Replace("'", "''");
            // Searches the whole world extent with the filter, and only the first matching shape
            // is deleted.
            var shape = layer.FindFirst(TGIS_Utils.GisWholeWorld(), "Name = '" + quotedName + "'");
            if (shape != null)
            {
                layer.Delete(shape.Uid);
            }
        }
        return true;
    }
    /// <summary>
    /// Walks the name-index entries of layer type 0 and skips any uid whose shape the layer does
    /// not return. A subcatchment is an orphan when its Outlet is empty, or when IsSubcatchIdUsed
    /// and IsIdOnMap both reject it. An outlet naming another subcatchment therefore counts as
    /// connected.
    /// </summary>
    private void FindOrphanSubcatchments()
    {
        try
        {
            string layerName = AppConstants.ObjectTypeNames[0];
            TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerName);
            if (layer == null)
            {
                // A missing layer leaves only a note in the report and adds no grid rows.
                report.AppendLine(string.Format(Localizer2.GetLocalizedString("1924"), layerName));
                return;
            }
            ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("6891"), layerName), formMain.GetProject().Lists[3].Count, false);
            bool isFirstOrphan = true;
            foreach (KeyValuePair<string, NamedShapeRef> entry in formMain.shapeNameIndexes[0].EnsureEntries())
            {
                TGIS_Shape shape = layer.GetShape(entry.Value.Uid);
                if (shape != null)
                {
                    string outlet = AppHelpers.GetShapeFieldString(shape, "Outlet");
                    if (string.IsNullOrEmpty(outlet) || (!formMain.GetProject().IsSubcatchIdUsed(outlet) && !formMain.GetProject().IsIdOnMap(outlet)))
                    {
                        // The layer header is written once, before the first orphan, so layers
                        // with no orphans add nothing to the report.
                        if (isFirstOrphan)
                        {
                            report.AppendLine(string.Format(layerHeaderFormat, layerName));
                            isFirstOrphan = false;
                        }
                        string arg;
                        // A named outlet gets a reason that quotes it. An empty outlet, or one
                        // equal to "*" after trimming and ignoring case (so " * " counts), gets
                        // the generic reason.
                        if (!string.IsNullOrEmpty(outlet) && !AppHelpers.EqualsIgnoreCaseTrimmed(outlet, "*"))
                        {
                            arg = string.Format(Localizer2.GetLocalizedString("6897"), outlet);
                        }
                        else
                        {
                            arg = Localizer2.GetLocalizedString("6575");
                        }
                        ListViewItem listViewItem = new ListViewItem(entry.Key);
                        listViewItem.SubItems.Add(AppConstants.DisplayLabels()[0]);
                        listViewItem.SubItems.Add(arg);
                        // Tag 0 is the type index, so GetShapeForItem and DeleteObject later route
                        // this row through layerNames[0] and shapeNameIndexes[0].
                        listViewItem.Tag = 0;
                        grid.Items.Add(listViewItem);
                        layerCounts[0]++;
                        // Report lines pad the name to 20 characters, then add a tab and the
                        // reason, matching the other search methods.
                        report.AppendLine(string.Format("{0}\t{1}", AppHelpers.PadWithSpaces(20, entry.Key), arg));
                        ShapeExtensions.Select(shape);
                    }
                    // Progress advances only for shapes the layer returned; skipped uids do not
                    // count.
                    progress.Increment(0);
                }
            }
            progress.Finish();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Header order must match the column constants and the order in which the search methods add
    /// subitems; ResizeColumns sets widths by index 0 to 2.
    /// </summary>
    private readonly string[] columnHeaders = new string[]
    {
        Localizer2.GetLocalizedString("1371"),
        Localizer2.GetLocalizedString("1158"),
        Localizer2.GetLocalizedString("6724")
    };
    /// <summary>
    /// Used both as the summary label text and in the report header when a search finds nothing.
    /// </summary>
    private readonly string noOrphansText = Localizer2.GetLocalizedString("6880");
    /// <summary>
    /// ARM orphans found in the current search. They are counted apart from layerCounts because
    /// their rows carry tag -8 rather than a layer index.
    /// </summary>
    private int armCount;
    /// <summary>
    /// Outlet ids of ARM subcatchments, filled once in LoadArmOutlets. Only the keys are read in
    /// this class; FindOrphanNodes uses them to leave such nodes out of the results.
    /// </summary>
    private Dictionary<string, int> armOutlets;
    private const int NameColumn = 0;
    private const int TypeColumn = 1;
    private const int ReasonColumn = 2;
    private const int ArmSubcatchmentTag = -8;
    private FormMain formMain;
    /// <summary>
    /// Rebuilt on each search; InsertLogHeader prepends its header afterwards and ShowLog writes
    /// the whole text out.
    /// </summary>
    private StringBuilder report;
    /// <summary>
    /// Filled at load. A position in this array is the type index used as a row Tag and as an index
    /// into layerCounts and shapeNameIndexes.
    /// </summary>
    private string[] layerNames;
    /// <summary>
    /// Parallel to layerNames: the orphan count per layer type for the current search, zeroed by
    /// btnBack_Click.
    /// </summary>
    private int[] layerCounts;
    /// <summary>
    /// Set by every SelectedIndexChanged and cleared in SelectShapesOnMap, so the map is updated
    /// once per mouse or key release rather than once per index change.
    /// </summary>
    private bool selectionChanged;
    private IContainer components;
    private Label lblTitle;
    private Label lblNote;
    private NButton btnSelect;
    private NButton btnClose;
    private Label lblResultsSummary;
    private Panel pnlResults;
    private NCheckBox chkCenterSelection;
    private NButton btnDelete;
    private NButton btnSelectAll;
    private NRadioButton optAllLayers;
    private NRadioButton optCurrentLayer;
    private TimedContextMenu contextMenu;
    private NCommand optionsPopupCommand;
    private NButton btnBack;
    private Label lblApplyTo;
    private Panel pnlMain;
    private readonly string layerHeaderFormat = Localizer2.GetLocalizedString("6883");
    private readonly string showLogText = Localizer2.GetLocalizedName("1291");

    // Constructor
    public FormSelectOrphans(FormMain mainForm)
    {
        // Sets the help topic before the controls are built.
        this.HelpTopic = 75;
        this.formMain = mainForm;
        this.InitializeComponent();
        this.setText();
        // The dialog is owned by the top-level form hosting the map viewer, falling back to the
        // main form, so it stays above the window showing the map. FormClosing clears the owner
        // again.
        if (((Control)formMain.tgis_ViewerWnd_0).TopLevelControl is Form)
        {
            base.Owner = (Form)((Control)this.formMain.tgis_ViewerWnd_0).TopLevelControl;
        }
        else
        {
            base.Owner = this.formMain;
        }
        FormMain.ApplyButtonTheme(this);
        // For Chinese the title stays bold but takes the form's font family and size instead of
        // the fixed designer font.
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            this.lblTitle.Font = new Font(this.Font.Name, this.Font.Size, System.Drawing.FontStyle.Bold);
        }
        // Runs after setText because the widths it computes come from the localized texts.
        this.AdjustLayout();
    }

    // Helpers
    private void AdjustLayout()
    {
        // Select All grows to its text width plus 10 px when the localized text is longer, but
        // never shrinks.
        int x = AppHelpers.MeasureTextWidth(((Control)this.btnSelectAll).Text, ((Control)this.btnSelectAll).Font) + 10;
        if (x > ((Control)this.btnSelectAll).Width)
        {
            ((Control)this.btnSelectAll).Width = x;
        }
        int clientWidth = this.lblNote.Location.X * 2 + this.lblNote.Width;
        this.ClientSize = new Size(clientWidth, ((Control)this.btnClose).Bounds.Bottom + 12);
        x = clientWidth - 12 - ((Control)this.btnClose).Width;
        ((Control)this.btnClose).Location = new Point(x, ((Control)this.btnClose).Location.Y);
        x = x - 6 - ((Control)this.btnSelect).Width;
        ((Control)this.btnSelect).Location = new Point(x, ((Control)this.btnSelect).Location.Y);
        x = x - 6 - ((Control)this.btnBack).Width;
        ((Control)this.btnBack).Location = new Point(x, ((Control)this.btnBack).Location.Y);
        ((Control)this.grid).Width = this.lblNote.Width + 10;
        this.pnlResults.Width = this.lblNote.Width + this.lblNote.Location.X;
        if (this.pnlResults.Width > this.pnlMain.Width)
        {
            this.pnlMain.Width = this.pnlResults.Width;
        }
        // Puts pnlMain at the bottom of the z-order beneath the overlapping results panel.
        this.pnlMain.SendToBack();
    }
    protected override void setText()
    {
        this.lblTitle.Text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("6884"), false);
        ((Control)this.btnSelect).Text = Localizer2.GetLocalizedString("6730");
        ((Control)this.btnClose).Text = Localizer2.GetLocalizedString("168");
        ((Control)this.chkCenterSelection).Text = Localizer2.GetLocalizedString("1287");
        ((Control)this.btnDelete).Text = Localizer2.GetLocalizedString("35");
        ((Control)this.btnSelectAll).Text = Localizer2.GetLocalizedString("13");
        ((Control)this.optAllLayers).Text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("1326"), false);
        ((Control)this.optCurrentLayer).Text = Localizer2.GetLocalizedString("6885");
        ((Control)this.btnBack).Text = Localizer2.GetLocalizedString("311");
        this.lblApplyTo.Text = Localizer2.GetLocalizedString("4653") + AppConstants.ColonSeparator();
        base.Text = Localizer2.GetLocalizedString("6886");
        this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("13");
        // The summary stays blank until a search fills it.
        this.lblResultsSummary.Text = string.Empty;
        // The note text depends on the engine in use; the other texts do not.
        if (this.formMain.IsSwmmEngine())
        {
            this.lblNote.Text = Localizer2.GetLocalizedString("6887");
            return;
        }
        this.lblNote.Text = Localizer2.GetLocalizedString("9592");
    }
    /// <summary>
    /// Prepares the options page. It defaults to all layers and enables the current-layer option
    /// only when the current layer is a known layer or the ARM subcatchment layer, appending that
    /// layer's display name. It then builds the grid columns, resets state through btnBack_Click
    /// and loads the ARM outlets.
    /// </summary>
    private void FormSelectOrphans_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        TGIS_Layer currentLayer = this.formMain.GetCurrentLayer();
        ((RadioButton)this.optAllLayers).Checked = true;
        if (currentLayer != null && (this.formMain.IsKnownLayerName(currentLayer.Name) || this.formMain.GetRunoffSettings().IsSubcatchmentLayer(currentLayer)))
        {
            Control control = this.optCurrentLayer;
            control.Text = control.Text + " (" + this.formMain.GetLayerDisplayName(currentLayer) + ")";
        }
        else
        {
            ((Control)this.optCurrentLayer).Enabled = false;
        }
        this.layerNames = this.formMain.GetLayerNames();
        // layerCounts is sized here; btnBack_Click below zeroes it, so the allocation must come
        // first.
        this.layerCounts = new int[this.layerNames.Length];
        for (int i = 0; i < this.columnHeaders.Length; i++)
        {
            ((ListView)this.grid).Columns.Add("col" + i.ToString(), this.columnHeaders[i]);
            // Each column gets centred header content and alphabetic sorting.
            this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(((ListView)this.grid).Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageAboveText, null, new NPadding(4, 2, 2, 4), true, SortMode.Alphabetic, true));
        }
        this.pnlResults.BringToFront();
        // Reuses the Back handler to put the form into its options-page state: buttons, client
        // size, empty grid and zero counts.
        this.btnBack_Click(null, null);
        AppHelpers.ResizeCheckAndRadioButtons(this.pnlMain);
        AppHelpers.ResizeCheckAndRadioButtons(this.pnlResults);
        ((Control)this.chkCenterSelection).Location = new Point(((Control)this.grid).Bounds.Right - ((Control)this.chkCenterSelection).Width, ((Control)this.chkCenterSelection).Location.Y);
        // Called only here, so later searches use the ARM outlets as they were when the form
        // loaded.
        this.LoadArmOutlets();
    }
    /// <summary>
    /// Reads the ARM layer only when runoff settings are enabled and imethod_10 returns it. It
    /// records each distinct non-empty Outlet other than "*", with the first occurrence's position
    /// as the value. Keys compare case-sensitively, and "*" is matched exactly here, unlike the
    /// trimmed, case-insensitive test in the search methods. Any exception is swallowed, leaving
    /// the dictionary empty or partial so node searches can still run.
    /// </summary>
    private void LoadArmOutlets()
    {
        this.armOutlets = new Dictionary<string, int>(StringComparer.InvariantCulture);
        this.armCount = 0;
        try
        {
            TGIS_LayerVector armLayer;
            if (this.formMain.GetRunoffSettings().IsEnabled() && this.formMain.GetRunoffSettings().imethod_10(out armLayer))
            {
                List<long> ids = AppHelpers.GetAllShapeIds(armLayer);
                for (int i = 0; i < ids.Count; i++)
                {
                    string outlet = AppHelpers.GetShapeFieldString(armLayer.GetShape(ids[i]).MakeEditable(), "Outlet");
                    if (!string.IsNullOrEmpty(outlet) && !(outlet == "*") && !this.armOutlets.ContainsKey(outlet))
                    {
                        this.armOutlets.Add(outlet, i);
                    }
                }
            }
        }
        catch
        {
        }
    }
    /// <summary>
    /// Switches between the options page and the results page; the results-only buttons are shown
    /// only with the results page.
    /// </summary>
    private void ShowResults(bool showResults)
    {
        this.pnlMain.Visible = !showResults;
        this.pnlResults.Visible = showResults;
        this.btnSelectAll.Visible = showResults;
        this.btnDelete.Visible = showResults;
        this.btnBack.Visible = showResults;
    }
    private void btnClose_Click(object sender, EventArgs e)
    {
        this.Close();
    }
    /// <summary>
    /// Searches on the options page and shows the log on the results page, distinguished by the
    /// button's current text. The viewer stays locked through the search, and the finally block
    /// releases it even when the search throws.
    /// </summary>
    private void btnSelect_Click(object sender, EventArgs e)
    {
        if (this.btnSelect.Text == this.showLogText)
        {
            this.ShowLog();
            return;
        }
        ViewerLock viewerLock = new ViewerLock(this.formMain.tgis_ViewerWnd_0);
        try
        {
            AppHelpers.ShowWaitCursor();
            this.formMain.ResetViewer();
            this.formMain.gclass34_0.PrepareProject();
            // A fresh builder per search, so logs from earlier runs are not carried over.
            this.report = new StringBuilder();
            // Falls back to all layers when the current-layer option is checked but disabled.
            if (this.optCurrentLayer.Checked && this.optCurrentLayer.Enabled)
            {
                this.FindInCurrentLayer();
            }
            else
            {
                this.FindInAllLayers();
            }
            AppHelpers.StyleListView(this.grid);
            this.ResizeColumns();
            this.formMain.RefreshAttributesAsync();
            this.ShowResultsPanel();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            AppHelpers.ResetCursor();
            viewerLock.ReleaseLock();
        }
        // Runs after the catch as well, so the header is inserted whenever a search was started.
        this.InsertLogHeader();
    }
    /// <summary>
    /// Runs FindInLayer for each layer in layerNames order, then the ARM search when runoff
    /// settings are enabled, and finally builds the summary from the counts gathered.
    /// </summary>
    private void FindInAllLayers()
    {
        for (int i = 0; i < this.layerNames.Length; i++)
        {
            this.FindInLayer(this.layerNames[i]);
        }
        if (this.formMain.GetRunoffSettings().IsEnabled())
        {
            this.FindOrphanArmSubcatchments();
        }
        this.UpdateSummary();
    }
    /// <summary>
    /// The first matching test wins. A layer type enabled by IsLayerTypeEnabled is searched as
    /// nodes, one passing IsLayerTypeExtended as links, and type 0 under the SWMM engine as
    /// subcatchments. Any other layer is skipped silently.
    /// </summary>
    private void FindInLayer(string layerName)
    {
        int layerIndex = this.formMain.GetLayerNameIndex(layerName);
        if (this.formMain.IsLayerTypeEnabled(layerIndex))
        {
            this.FindOrphanNodes(layerName);
            return;
        }
        if (this.formMain.IsLayerTypeExtended(layerIndex))
        {
            this.FindOrphanLinks(layerName);
            return;
        }
        if (this.formMain.IsSwmmEngine() && layerIndex == 0)
        {
            this.FindOrphanSubcatchments();
        }
    }
    /// <summary>
    /// Searches only the current layer and writes its own summary: the orphan count for that layer,
    /// or the empty-result text with the layer caption when the grid is empty.
    /// </summary>
    private void FindInCurrentLayer()
    {
        string emptyFormat = Localizer2.GetLocalizedString("6881");
        int orphanCount;
        if (this.formMain.GetRunoffSettings().IsSubcatchmentLayer(this.formMain.GetCurrentLayer()))
        {
            this.FindOrphanArmSubcatchments();
            orphanCount = this.armCount;
        }
        else
        {
            // The type index comes from the current layer's name, and its layerCounts slot
            // supplies the count shown in the summary.
            int layerIndex = this.formMain.GetLayerNameIndex(this.formMain.GetCurrentLayer().Name);
            this.FindInLayer(this.formMain.GetCurrentLayer().Name);
            orphanCount = this.layerCounts[layerIndex];
        }
        if (((ListView)this.grid).Items.Count > 0)
        {
            this.lblResultsSummary.Text = string.Format(Localizer2.GetLocalizedString("6889"), orphanCount, this.formMain.GetCurrentLayer().Caption);
            return;
        }
        this.lblResultsSummary.Text = string.Format(emptyFormat, this.formMain.GetCurrentLayer().Caption);
    }
    /// <summary>
    /// Either realtime manager flag set by method_0 redirects to its help instead. An empty report
    /// is not written; focus then returns to the grid.
    /// </summary>
    private void ShowLog()
    {
        if (this.formMain.GetRealtimeRunManager().method_0())
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }
        string log = this.report.ToString();
        if (!string.IsNullOrEmpty(log))
        {
            this.formMain.WriteLogMessage(log, Localizer2.GetLocalizedString("6888"));
        }
        ((Control)this.grid).Focus();
    }
    /// <summary>
    /// Insert(0) places the header before the per-layer lines appended during the search. The
    /// header ends with the total row count, or with the no-orphans text followed by a blank line.
    /// </summary>
    private void InsertLogHeader()
    {
        string countFormat = Localizer2.GetLocalizedString("6882");
        string header;
        header = AppHelpers.BuildCopyrightLine(Localizer2.GetLocalizedString("6886"), this.formMain.gclass1_0.string_124);
        if (((ListView)this.grid).Items.Count > 0)
        {
            header += string.Format(countFormat, ((ListView)this.grid).Items.Count);
        }
        else
        {
            header = header + this.noOrphansText + "\r\n\r\n";
        }
        this.report.Insert(0, header);
    }
    /// <summary>
    /// Builds the all-layers summary. For example, layerCounts {2, 0, 3} and armCount 1 give "2
    /// &lt;type 0 name&gt;, 3 &lt;type 2 name&gt;, 1 &lt;ARM layer name&gt;", placed after the
    /// prefix formatted with the total of 6. Chinese joins the count and name with a resource
    /// string instead of a space.
    /// </summary>
    private void UpdateSummary()
    {
        if (((ListView)this.grid).Items.Count > 0)
        {
            bool isFirst = true;
            string summary = "";
            string itemFormat;
            if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
            {
                itemFormat = "{0}" + PCSWMM.Properties.Resources.aCN + "{1}";
            }
            else
            {
                itemFormat = "{0} {1}";
            }
            for (int i = 0; i < this.layerCounts.Length; i++)
            {
                if (this.layerCounts[i] > 0)
                {
                    if (isFirst)
                    {
                        summary = string.Format(itemFormat, this.layerCounts[i], this.formMain.GetLongNameAt(i));
                        isFirst = false;
                    }
                    else
                    {
                        summary = summary + AppConstants.CommaSeparator() + string.Format(itemFormat, this.layerCounts[i], this.formMain.GetLongNameAt(i));
                    }
                }
            }
            // ARM orphans come last because their rows are not counted in layerCounts.
            if (this.armCount > 0)
            {
                if (isFirst)
                {
                    summary = string.Format(itemFormat, this.armCount, ArmLayerController.savedLayerName);
                }
                else
                {
                    summary = summary + AppConstants.CommaSeparator() + string.Format(itemFormat, this.armCount, ArmLayerController.savedLayerName);
                }
            }
            this.lblResultsSummary.Text = string.Format(Localizer2.GetLocalizedString("6890"), ((ListView)this.grid).Items.Count) + summary;
            return;
        }
        this.lblResultsSummary.Text = this.noOrphansText;
    }
    /// <summary>
    /// Lays out the results page. Back, Select and Close are placed left to right on the Delete
    /// row, starting 6 px after Select All or at Back's current X, whichever is further right. For
    /// example, with Select All ending at 174 and Back at 394, Back stays at 394, Select moves to
    /// 475, Close to 556, and the client becomes 643 wide.
    /// </summary>
    private void ShowResultsPanel()
    {
        this.pnlResults.BringToFront();
        this.pnlResults.Location = AppHelpers.ScalePoint(18, 18);
        int left = ((Control)this.btnSelectAll).Bounds.Right + 6;
        if (left < ((Control)this.btnBack).Location.X)
        {
            left = ((Control)this.btnBack).Location.X;
        }
        int y = ((Control)this.btnDelete).Location.Y;
        ((Control)this.btnBack).Location = new Point(left, y);
        left += ((Control)this.btnBack).Width + 6;
        ((Control)this.btnSelect).Location = new Point(left, y);
        left += ((Control)this.btnSelect).Width + 6;
        ((Control)this.btnClose).Location = new Point(left, y);
        this.ClientSize = new Size(((Control)this.btnClose).Bounds.Right + 12, ((Control)this.btnClose).Bounds.Bottom + 12);
        this.pnlResults.Visible = true;
        this.pnlResults.BringToFront();
        this.ShowResults(true);
        // Centres the resized form on the primary screen's working area.
        left = (Screen.PrimaryScreen.WorkingArea.Width - base.Width) / 2;
        y = (Screen.PrimaryScreen.WorkingArea.Height - base.Height) / 2;
        base.Location = new Point(left, y);
        // Changing the text switches btnSelect_Click to showing the log until Back is pressed.
        this.btnSelect.Text = this.showLogText;
        this.lblNote.Visible = false;
        base.Refresh();
    }
    /// <summary>
    /// The reason column takes half the grid width, and the name and type columns split the other
    /// half less 18 px, using integer division. A 613 px grid gives 306 for the reason and 144 for
    /// each of the other two.
    /// </summary>
    private void ResizeColumns()
    {
        int width = ((Control)this.grid).Width / 2;
        ((ListView)this.grid).Columns[2].Width = width;
        width = (width - 18) / 2;
        ((ListView)this.grid).Columns[0].Width = width;
        ((ListView)this.grid).Columns[1].Width = width;
    }
    /// <summary>
    /// Walks the name-index entries for this layer type and checks the inlet before the outlet, so
    /// each link appears at most once. When both ends fail, the inlet reason is the one shown.
    /// Progress advances only for fully connected links. The displayed name comes from the shape
    /// itself rather than from the index key.
    /// </summary>
    private void FindOrphanLinks(string layerName)
    {
        PCSWMM.TBaseProject project = this.formMain.GetActiveProject();
        try
        {
            TGIS_LayerVector layer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(layerName);
            if (layer == null)
            {
                this.report.AppendLine(string.Format(Localizer2.GetLocalizedString("1924"), layerName));
                return;
            }
            int typeIndex = this.formMain.GetLayerNameIndex(layerName);
            int listIndex = this.formMain.AdjustTypeIndex(typeIndex);
            ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("6891"), layerName), project.Lists[listIndex].Count, false);
            bool firstOrphan = true;
            foreach (KeyValuePair<string, NamedShapeRef> entry in this.formMain.shapeNameIndexes[typeIndex].EnsureEntries())
            {
                TGIS_Shape shape = layer.GetShape(entry.Value.Uid);
                if (shape != null)
                {
                    shape = shape.MakeEditable();
                    string linkName = (shape != null) ? ShapeExtensions.GetName(shape) : null;
                    string inletNode = AppHelpers.GetShapeFieldString(shape, "InletNode");
                    string reason;
                    // For example, InletNode J1 on the map with an empty OutletNode gives the
                    // missing-outlet reason, while InletNode J9 not on the map gives the inlet
                    // reason quoting J9 whatever the outlet holds.
                    if (inletNode != null && !(inletNode == "") && project.IsIdOnMap(inletNode))
                    {
                        string outletNode = AppHelpers.GetShapeFieldString(shape, "OutletNode");
                        if (outletNode != null && !(outletNode == "") && project.IsIdOnMap(outletNode))
                        {
                            progress.Increment(0);
                        }
                        else
                        {
                            if (firstOrphan)
                            {
                                this.report.AppendLine(string.Format(this.layerHeaderFormat, layerName));
                                firstOrphan = false;
                            }
                            if (string.IsNullOrEmpty(outletNode))
                            {
                                reason = Localizer2.GetLocalizedString("6894");
                            }
                            else
                            {
                                reason = string.Format(Localizer2.GetLocalizedString("6895"), outletNode);
                            }
                            ListViewItem listViewItem = new ListViewItem(linkName);
                            listViewItem.SubItems.Add(this.formMain.GetShortNameAt(typeIndex));
                            listViewItem.SubItems.Add(reason);
                            // The type index is stored as the Tag so deletion and map selection
                            // can find this layer again.
                            listViewItem.Tag = typeIndex;
                            ((ListView)this.grid).Items.Add(listViewItem);
                            this.layerCounts[typeIndex] += 1;
                            this.report.AppendLine(string.Format("{0}\t{1}", AppHelpers.PadWithSpaces(20, linkName), reason));
                            ShapeExtensions.Select(shape);
                        }
                    }
                    else
                    {
                        if (firstOrphan)
                        {
                            this.report.AppendLine(string.Format(this.layerHeaderFormat, this.formMain.GetLongNameAt(typeIndex)));
                            firstOrphan = false;
                        }
                        if (string.IsNullOrEmpty(inletNode))
                        {
                            reason = Localizer2.GetLocalizedString("6892");
                        }
                        else
                        {
                            reason = string.Format(Localizer2.GetLocalizedString("6893"), inletNode);
                        }
                        ListViewItem listViewItem = new ListViewItem(linkName);
                        listViewItem.SubItems.Add(this.formMain.GetShortNameAt(typeIndex));
                        listViewItem.SubItems.Add(reason);
                        listViewItem.Tag = typeIndex;
                        ((ListView)this.grid).Items.Add(listViewItem);
                        this.layerCounts[typeIndex] += 1;
                        this.report.AppendLine(string.Format("{0}\t{1}", AppHelpers.PadWithSpaces(20, linkName), reason));
                        ShapeExtensions.Select(shape);
                    }
                }
            }
            progress.Finish();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Walks the project list objects rather than map shapes and reports each node with no links.
    /// Under the SWMM engine, for list index 5, nodes flagged by HasOutletSubs or whose ID is an
    /// ARM outlet key are left out. The continue also skips their progress step.
    /// </summary>
    private void FindOrphanNodes(string layerName)
    {
        PCSWMM.TBaseProject project = this.formMain.GetActiveProject();
        string orphanLabel = Localizer2.GetLocalizedString("6896");
        try
        {
            TGIS_LayerVector layer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(layerName);
            if (layer == null)
            {
                this.report.AppendLine(string.Format(Localizer2.GetLocalizedString("1924"), layerName));
                return;
            }
            int layerIndex = this.formMain.GetLayerNameIndex(layerName);
            int listIndex = this.formMain.AdjustTypeIndex(layerIndex);
            ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("6891"), layerName), project.Lists[listIndex].Count, false);
            bool isFirstOrphan = true;
            foreach (KeyValuePair<string, PCSWMM.TObject> entry in project.Lists[listIndex])
            {
                PCSWMM.TBaseNode node = (PCSWMM.TBaseNode)entry.Value;
                if (node.Links.Count == 0)
                {
                    if (this.formMain.IsSwmmEngine() && listIndex == 5 && (((PCSWMM.TNode)node).HasOutletSubs || this.armOutlets.ContainsKey(node.ID)))
                    {
                        continue;
                    }
                    if (isFirstOrphan)
                    {
                        this.report.AppendLine(string.Format(this.layerHeaderFormat, layerName));
                        isFirstOrphan = false;
                    }
                    ListViewItem listViewItem = new ListViewItem(node.ID);
                    listViewItem.SubItems.Add(this.formMain.GetShortNameAt(layerIndex));
                    listViewItem.SubItems.Add(orphanLabel);
                    listViewItem.Tag = layerIndex;
                    ((ListView)this.grid).Items.Add(listViewItem);
                    this.layerCounts[layerIndex]++;
                    this.report.AppendLine(string.Format("{0}\t{1}", AppHelpers.PadWithSpaces(20, node.ID), orphanLabel));
                    // The row is added even when the node has no shape; only the map selection
                    // depends on it.
                    TGIS_Shape shape = node.GetShape();
                    if (shape != null)
                    {
                        ShapeExtensions.Select(shape);
                    }
                }
                progress.Increment(0);
            }
            progress.Finish();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Resets armCount so a repeated call does not add to the earlier total. The fixed-name layer
    /// is fetched only when runoff settings are enabled. An ARM subcatchment is an orphan when its
    /// outlet is empty or fails IsIdOnMap; there is no subcatchment-id test as in the regular
    /// search. Rows are tagged -8.
    /// </summary>
    private void FindOrphanArmSubcatchments()
    {
        TGIS_LayerVector layer = null;
        try
        {
            this.armCount = 0;
            string layerName = "ARM Subcatchments";
            if (this.formMain.GetRunoffSettings().IsEnabled())
            {
                layer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(layerName);
            }
            if (layer == null)
            {
                this.report.AppendLine(string.Format(Localizer2.GetLocalizedString("1924"), layerName));
                return;
            }
            List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
            ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("6891"), layerName), shapeIds.Count, false);
            bool isFirstOrphan = true;
            for (int i = 0; i < shapeIds.Count; i++)
            {
                TGIS_Shape shape = layer.GetShape(shapeIds[i]);
                shape = shape.MakeEditable();
                string outlet = AppHelpers.GetShapeFieldString(shape, "Outlet");
                if (string.IsNullOrEmpty(outlet) || !this.formMain.GetProject().IsIdOnMap(outlet))
                {
                    if (isFirstOrphan)
                    {
                        this.report.AppendLine(string.Format(this.layerHeaderFormat, layerName));
                        isFirstOrphan = false;
                    }
                    string reason;
                    if (!string.IsNullOrEmpty(outlet) && !AppHelpers.EqualsIgnoreCaseTrimmed(outlet, "*"))
                    {
                        reason = string.Format(Localizer2.GetLocalizedString("660"), outlet);
                    }
                    else
                    {
                        reason = Localizer2.GetLocalizedString("6575");
                    }
                    string name = (shape != null) ? ShapeExtensions.GetName(shape) : null;
                    ListViewItem listViewItem = new ListViewItem(name);
                    listViewItem.SubItems.Add(ArmLayerController.savedLayerName);
                    listViewItem.SubItems.Add(reason);
                    listViewItem.Tag = -8;
                    ((ListView)this.grid).Items.Add(listViewItem);
                    this.armCount++;
                    this.report.AppendLine(string.Format("{0}\t{1}", AppHelpers.PadWithSpaces(20, name), reason));
                    ShapeExtensions.Select(shape);
                }
                progress.Increment(0);
            }
            progress.Finish();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Deletion runs only when neither realtime manager flag is set; otherwise its help is shown.
    /// After a confirmation quoting the number of selected rows, it deletes the objects and then
    /// removes the rows. Map, status, attributes and gallery are refreshed only when at least one
    /// object was deleted.
    /// </summary>
    private void btnDelete_Click(object sender, EventArgs e)
    {
        if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
        {
            List<ListViewItem> selectedItems = ShapeSelection.GetSelectedItems(this.grid);
            if (selectedItems.Count == 0)
            {
                return;
            }
            if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("6804"), selectedItems.Count), MessageButtons.YesNo, MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
            {
                ((Control)this.grid).Focus();
                return;
            }
            try
            {
                bool deletedAny = this.DeleteItems(selectedItems);
                // The rows are removed whatever deletedAny holds.
                this.RemoveItems(selectedItems);
                if (deletedAny)
                {
                    ViewerExtensions.InvalidateMapSafe(this.formMain.tgis_ViewerWnd_0);
                    this.formMain.RefreshStatusSafe(true);
                    this.formMain.RefreshAttributesAsync();
                    this.formMain.layerCtrl.gclass283_0.RefreshGallery();
                }
                ((Control)this.grid).Focus();
                return;
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
                return;
            }
        }
        this.formMain.GetRealtimeRunManager().ShowHelp();
    }
    /// <summary>
    /// SelectAllItems raises selection changes, so the map is updated here when any row was not
    /// already selected. Delete is enabled only while rows exist.
    /// </summary>
    private void btnSelectAll_Click(object sender, EventArgs e)
    {
        FormSelectOrphans.SelectAllItems(this.grid);
        if (this.selectionChanged)
        {
            this.SelectShapesOnMap();
        }
        ((Control)this.btnDelete).Enabled = (((ListView)this.grid).Items.Count > 0);
        ((Control)this.grid).Focus();
    }
    /// <summary>
    /// Sends a pending selection to the map when the mouse is released, and opens the context menu
    /// at the cursor on a right click. Exceptions are written to the console only.
    /// </summary>
    private void grid_MouseUp(object sender, MouseEventArgs e)
    {
        try
        {
            if (this.selectionChanged)
            {
                this.SelectShapesOnMap();
            }
            if (e != null && e.Button == MouseButtons.Right)
            {
                this.contextMenu.Show(sender, Cursor.Position);
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }
    private void grid_KeyUp(object sender, KeyEventArgs e)
    {
        if (this.selectionChanged)
        {
            this.SelectShapesOnMap();
        }
    }
    /// <summary>
    /// Only flags the change; the map work waits for the mouse or key release, so a drag or range
    /// selection updates the map once.
    /// </summary>
    private void grid_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.selectionChanged = true;
    }
    /// <summary>
    /// Clears the flag before processing so a change raised during the map update is not lost.
    /// GetShapeForItem turns each selected row back into its shape, and the checkbox decides
    /// whether the view is centred on the selection.
    /// </summary>
    private void SelectShapesOnMap()
    {
        this.selectionChanged = false;
        ShapeSelection selection = new ShapeSelection(this.grid, this.chkCenterSelection.Checked, false, null);
        selection.ProcessSelectedShapes(new Func<ListViewItem, TGIS_Shape>(this.GetShapeForItem), null, null);
    }
    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        // The context-menu command, bound to Ctrl+A, reuses the Select All button's handler.
        this.btnSelectAll_Click(null, null);
    }
    private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
    {
        if (this.chkCenterSelection.Checked)
        {
            // Checking the option zooms the map to its layers; unchecking only returns focus to
            // the grid.
            this.formMain.ZoomToLayers(true);
        }
        ((Control)this.grid).Focus();
    }
    /// <summary>
    /// Returns to the options page: buttons back at a scaled Y of 137, client shrunk to Close plus
    /// a 12 px margin, and the Select text restored so the button searches again. Searching is only
    /// reachable from this page, so clearing the grid and counts here keeps runs from accumulating.
    /// </summary>
    private void btnBack_Click(object sender, EventArgs e)
    {
        ((Control)this.btnSelect).Location = new Point(((Control)this.btnSelect).Location.X, AppHelpers.ScaleVertical(137));
        ((Control)this.btnClose).Location = new Point(((Control)this.btnClose).Location.X, AppHelpers.ScaleVertical(137));
        this.ClientSize = new Size(((Control)this.btnClose).Bounds.Right + 12, ((Control)this.btnClose).Bounds.Bottom + 12);
        ((Control)this.btnSelect).Text = Localizer2.GetLocalizedString("1285");
        this.lblNote.Visible = true;
        this.ShowResults(false);
        ((ListView)this.grid).Items.Clear();
        for (int i = 0; i < this.layerCounts.Length; i++)
        {
            this.layerCounts[i] = 0;
        }
        this.armCount = 0;
    }
    private void FormSelectOrphans_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Drops the Ctrl+A shortcut and the owner, then disposes the context menu, before the form
        // goes away.
        this.optionsPopupCommand.Properties.Shortcut = null;
        base.Owner = null;
        AppHelpers.DisposeContextMenu(this.contextMenu);
    }

    protected override void Dispose(bool disposing)
    {
        // Disposes the designer component container when disposing.
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }
    /// <summary>
    /// Builds the controls with design-time positions. AdjustLayout, btnBack_Click and
    /// ShowResultsPanel later overwrite the button positions and client size. The results panel
    /// starts at X 728, off to the right of the options page, until ShowResultsPanel moves it.
    /// </summary>
    private void InitializeComponent()
    {
        this.lblTitle = new Label();
        this.lblNote = new Label();
        this.btnSelect = new NButton();
        this.btnClose = new NButton();
        this.lblResultsSummary = new Label();
        this.pnlResults = new Panel();
        this.grid = new NListView();
        this.chkCenterSelection = new NCheckBox();
        this.btnDelete = new NButton();
        this.btnSelectAll = new NButton();
        this.optAllLayers = new NRadioButton();
        this.optCurrentLayer = new NRadioButton();
        this.contextMenu = new TimedContextMenu();
        this.optionsPopupCommand = new NCommand();
        this.btnBack = new NButton();
        this.lblApplyTo = new Label();
        this.pnlMain = new Panel();
        this.pnlResults.SuspendLayout();
        this.pnlMain.SuspendLayout();
        base.SuspendLayout();
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, GraphicsUnit.Point, 0);
        this.lblTitle.Location = new Point(24, 20);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new Size(182, 13);
        this.lblTitle.TabIndex = 12;
        this.lblTitle.Text = "Select SWMM5 orphan entities";
        this.lblNote.AutoSize = true;
        this.lblNote.Location = new Point(23, 40);
        this.lblNote.Name = "lblNote";
        this.lblNote.Size = new Size(0, 13);
        this.lblNote.TabIndex = 11;
        ((Control)this.btnSelect).Location = new Point(475, 137);
        ((Control)this.btnSelect).Name = "btnSelect";
        ((Control)this.btnSelect).Size = new Size(75, 23);
        ((Control)this.btnSelect).TabIndex = 8;
        ((Control)this.btnSelect).Text = "&Select";
        ((Control)this.btnSelect).Click += new EventHandler(this.btnSelect_Click);
        ((Button)this.btnClose).DialogResult = DialogResult.Cancel;
        ((Control)this.btnClose).Location = new Point(556, 137);
        ((Control)this.btnClose).Name = "btnClose";
        ((Control)this.btnClose).Size = new Size(75, 23);
        ((Control)this.btnClose).TabIndex = 9;
        ((Control)this.btnClose).Text = "&Close";
        ((Control)this.btnClose).Click += new EventHandler(this.btnClose_Click);
        this.lblResultsSummary.AutoSize = true;
        this.lblResultsSummary.Location = new Point(8, 3);
        this.lblResultsSummary.Name = "lblResultsSummary";
        this.lblResultsSummary.Size = new Size(29, 13);
        this.lblResultsSummary.TabIndex = 53;
        this.lblResultsSummary.Text = "label";
        this.pnlResults.Controls.Add(this.grid);
        this.pnlResults.Controls.Add(this.chkCenterSelection);
        this.pnlResults.Controls.Add(this.lblResultsSummary);
        this.pnlResults.Location = new Point(728, 18);
        this.pnlResults.Name = "pnlResults";
        this.pnlResults.Size = new Size(552, 389);
        this.pnlResults.TabIndex = 54;
        this.grid.AlternateRowColorBackColor = Color.Empty;
        this.grid.AlternateRows = true;
        ((Control)this.grid).BackColor = Color.FromArgb(245, 245, 245);
        ((Control)this.grid).ForeColor = Color.Red;
        ((ListView)this.grid).FullRowSelect = true;
        ((ListView)this.grid).GridLines = true;
        this.grid.HeaderHeight = 32;
        ((Control)this.grid).Location = new Point(0, 34);
        ((Control)this.grid).Name = "grid";
        ((Control)this.grid).Size = new Size(613, 353);
        ((Control)this.grid).TabIndex = 4;
        ((ListView)this.grid).UseCompatibleStateImageBehavior = false;
        ((ListView)this.grid).View = System.Windows.Forms.View.Details;
        ((ListView)this.grid).SelectedIndexChanged += new EventHandler(this.grid_SelectedIndexChanged);
        ((Control)this.grid).KeyUp += new KeyEventHandler(this.grid_KeyUp);
        ((Control)this.grid).MouseUp += new MouseEventHandler(this.grid_MouseUp);
        this.chkCenterSelection.ButtonProperties.BorderOffset = 2;
        ((Control)this.chkCenterSelection).Location = new Point(445, 0);
        ((Control)this.chkCenterSelection).Name = "chkCenterSelection";
        ((Control)this.chkCenterSelection).Size = new Size(107, 25);
        ((Control)this.chkCenterSelection).TabIndex = 3;
        ((Control)this.chkCenterSelection).Text = "Center selection";
        ((CheckBox)this.chkCenterSelection).CheckedChanged += new EventHandler(this.chkCenterSelection_CheckedChanged);
        ((Control)this.btnDelete).Location = new Point(18, 413);
        ((Control)this.btnDelete).Name = "btnDelete";
        ((Control)this.btnDelete).Size = new Size(75, 23);
        ((Control)this.btnDelete).TabIndex = 5;
        ((Control)this.btnDelete).Text = "Delete";
        ((Control)this.btnDelete).Click += new EventHandler(this.btnDelete_Click);
        ((Control)this.btnSelectAll).Location = new Point(99, 413);
        ((Control)this.btnSelectAll).Name = "btnSelectAll";
        ((Control)this.btnSelectAll).Size = new Size(75, 23);
        ((Control)this.btnSelectAll).TabIndex = 6;
        ((Control)this.btnSelectAll).Text = "Select All";
        ((Control)this.btnSelectAll).Click += new EventHandler(this.btnSelectAll_Click);
        this.optAllLayers.ButtonProperties.BorderOffset = 2;
        ((Control)this.optAllLayers).Location = new Point(68, 115);
        ((Control)this.optAllLayers).Name = "optAllLayers";
        ((Control)this.optAllLayers).Size = new Size(339, 17);
        ((Control)this.optAllLayers).TabIndex = 2;
        ((Control)this.optAllLayers).Text = "All SWMM5 layers";
        this.optCurrentLayer.ButtonProperties.BorderOffset = 2;
        ((Control)this.optCurrentLayer).Location = new Point(68, 90);
        ((Control)this.optCurrentLayer).Name = "optCurrentLayer";
        ((Control)this.optCurrentLayer).Size = new Size(405, 17);
        ((Control)this.optCurrentLayer).TabIndex = 1;
        ((Control)this.optCurrentLayer).Text = "Current layer only";
        this.contextMenu.Commands.AddRange(new NCommand[] { this.optionsPopupCommand });
        this.contextMenu.MenuOptions.ColumnOnLeft = false;
        this.optionsPopupCommand.Properties.Shortcut = new NShortcut(Keys.A, Keys.Control);
        this.optionsPopupCommand.Properties.Text = "Select All";
        this.optionsPopupCommand.Click += new CommandEventHandler(this.optionsPopupCommand_Click);
        ((Control)this.btnBack).Location = new Point(394, 413);
        ((Control)this.btnBack).Name = "btnBack";
        ((Control)this.btnBack).Size = new Size(75, 23);
        ((Control)this.btnBack).TabIndex = 7;
        ((Control)this.btnBack).Text = "Back";
        ((Control)this.btnBack).Click += new EventHandler(this.btnBack_Click);
        this.lblApplyTo.AutoSize = true;
        this.lblApplyTo.Location = new Point(24, 74);
        this.lblApplyTo.Name = "lblApplyTo";
        this.lblApplyTo.Size = new Size(48, 13);
        this.lblApplyTo.TabIndex = 58;
        this.lblApplyTo.Text = "Apply to:";
        this.pnlMain.Controls.Add(this.lblTitle);
        this.pnlMain.Controls.Add(this.lblApplyTo);
        this.pnlMain.Controls.Add(this.lblNote);
        this.pnlMain.Controls.Add(this.optCurrentLayer);
        this.pnlMain.Controls.Add(this.optAllLayers);
        this.pnlMain.Location = new Point(0, 0);
        this.pnlMain.Name = "pnlMain";
        this.pnlMain.Size = new Size(613, 135);
        this.pnlMain.TabIndex = 59;
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.CancelButton = this.btnClose;
        this.ClientSize = new Size(1476, 543);
        base.Controls.Add(this.pnlMain);
        base.Controls.Add(this.btnBack);
        base.Controls.Add(this.btnSelectAll);
        base.Controls.Add(this.btnDelete);
        base.Controls.Add(this.btnClose);
        base.Controls.Add(this.btnSelect);
        base.Controls.Add(this.pnlResults);
        base.Name = "FormSelectOrphans";
        this.Text = "Select Orphans";
        base.FormClosing += new FormClosingEventHandler(this.FormSelectOrphans_FormClosing);
        base.Load += new EventHandler(this.FormSelectOrphans_Load);
        this.pnlResults.ResumeLayout(false);
        this.pnlResults.PerformLayout();
        this.pnlMain.ResumeLayout(false);
        this.pnlMain.PerformLayout();
        base.ResumeLayout(false);
    }
}
