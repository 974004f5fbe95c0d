/*
 * Computes outlet offsets (drops) and/or exit losses for conduits from the deflection angle at
 * each junction, using an editable angle table, then previews the results and applies them.
 * btnOK_Click runs in two phases. The first click reads and saves the table (ReadAngleTable) and
 * walks the network upstream from each node in project lists 4 to 7 that has no downstream links
 * (Analyze, TraceUpstream). For each pair of consecutive type-8 links it measures the angle
 * (TryGetDropAngle) and looks up drop and loss (ProcessJunction), collecting results in
 * conduitOffsets and, when slopes are preserved, shifted node values in nodeSlopes. Those
 * dictionaries fill gridConduits and gridNodes, and the second click writes the list text back to
 * the layers in ApplyResults; the static last* fields carry option choices between instances.
 */
using Nevron.UI; using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PCSWMM.LyrProp;
using TatukGIS.NDK;
using PCSWMM;

/// <summary>
/// Dialog whose state only grows during one analysis: selectedConduits, conduitOffsets, nodeSlopes
/// and the warning buffer are never cleared, so the form is built for a single Analyze pass
/// followed by an apply.
/// </summary>
public class FormSetDrop : HelpAwareForm
{
    private const int ConduitIdColumn = 0;

    private const int ConduitOffsetColumn = 3;

    private const int ConduitLossColumn = 6;

    private const int ConduitNotesColumn = 8;

    private const int NodeTypeColumn = 1;

    private const int NodeInvertColumn = 3;

    private const int NodeRimColumn = 5;

    /// <summary>
    /// Header column retitled together with NodeRimColumn when rims are not preserved; holds the
    /// same index as NodeRimValueColumn.
    /// </summary>
    private const int NodeRimResultColumn = 6;

    /// <summary>
    /// Column read back by ApplyNodeElevations. With chkKeepRim checked it holds a value added to
    /// the invert; otherwise it holds the rim figure used directly.
    /// </summary>
    private const int NodeRimValueColumn = 6;

    private const int NodeNotesColumn = 7;

    /// <summary>
    /// Settings section holding the angle table as entries row0, row1, … each formatted "angle drop
    /// loss". ReadAngleTable writes it and FormSetDrop_Shown reads it back.
    /// </summary>
    private const string DropAnglesKey = "Drop Angles";

    /// <summary>
    /// Operation indexes match the order of the three items added to cmbOperation in
    /// FormSetDrop_Load, and every branch on cmbOperation.SelectedIndex() compares against them.
    /// </summary>
    private const int OperationOffsets = 0;

    private const int OperationLosses = 1;

    private const int OperationBoth = 2;

    private FormMain formMain;

    /// <summary>
    /// Names of conduits selected on the map, compared case-insensitively. When the dictionary is
    /// empty, ProcessJunction and Analyze treat every conduit as included.
    /// </summary>
    private Dictionary<string, int> selectedConduits;

    /// <summary>
    /// One LinkOffsets per processed upstream link ID, so a conduit reached from several downstream
    /// partners is updated in place rather than duplicated.
    /// </summary>
    private Dictionary<string, LinkOffsets> conduitOffsets;

    private string lengthUnit;

    /// <summary>
    /// Set by AddWarning. The text in warnings and the count in warningCount are appended to the
    /// log by Analyze and ShowReport.
    /// </summary>
    private bool hasWarnings;

    private StringBuilder warnings;

    private int warningCount;

    /// <summary>
    /// Taken from formMain.HasValidConduits() at construction. It selects how offsets are compared
    /// throughout: when true, DownstreamOffset is used as is; when false, it is compared after
    /// subtracting Diameter.
    /// </summary>
    private bool offsetsAsDepth;

    /// <summary>
    /// Created only when slopes are preserved and offsets are calculated. When it is null, copy and
    /// select-all fall back to gridConduits.
    /// </summary>
    private Control4 resultTabs;

    private NListView gridNodes;

    /// <summary>
    /// Per-node records keyed by node ID. Only nodes whose invert was shifted, or end nodes of type
    /// 4 or 6 met while slopes are preserved, get an entry. MaxX accumulates the shift applied by
    /// ShiftNodeInvert.
    /// </summary>
    private Dictionary<string, ShapeRecord2> nodeSlopes;

    /// <summary>
    /// Angle table sorted ascending by Angle and never empty after ReadAngleTable succeeds;
    /// ProcessJunction depends on both properties for its lookup.
    /// </summary>
    private List<AngleRow> angleRows;

    private bool calculateOffsets;

    private bool calculateLosses;

    /// <summary>
    /// Set on SelectedIndexChanged and consumed on the next mouse or key release, so a multi-row
    /// selection drag triggers a single map update.
    /// </summary>
    private bool selectionChanged;

    private IContainer components;

    private NCheckBox chkKeepRim;

    private NCheckBox chkSelectedOnly;

    private NCommand selectAllCommand;

    private NCheckBox chkPreserveSlope;

    private Label lblTitle;

    private Label lblNote;

    private NButton btnReport;

    private NCheckBox chkShowProfile;

    private Panel pnlResults;

    private NListView gridConduits;

    private NCheckBox chkCenterSelection;

    private Label lblResults;

    private NButton btnCopy;

    private NButton btnOK;

    private NButton btnCancel;

    private ScrollableDataGridView grid;

    private NCommand copyRowsCommand;

    private NCommand pasteCommand;

    private NCommand clearRowsCommand;

    private NCommand insertFromClipboardCommand;

    private NCommand insertRowCommand;

    private NCommand deleteRowsCommand;

    private NCommand deleteAllCommand;

    private NCheckBox chkPreserveLargeDrop;

    private ItemGridControl cmbOperation;

    private Label label1;

    private TimedContextMenu conduitsContextMenu;

    private TimedContextMenu gridContextMenu;

    private readonly string[] conduitColumnTitles = new string[] { Localizer2.GetLocalizedString("119"), Localizer2.GetLocalizedString("3275"), Localizer2.GetLocalizedString("6396"), Localizer2.GetLocalizedString("6397"), Localizer2.GetLocalizedString("6398"), Localizer2.GetLocalizedString("6942"), Localizer2.GetLocalizedString("6943"), Localizer2.GetLocalizedString("6944"), Localizer2.GetLocalizedString("240") };

    private readonly string[] nodeColumnTitles = new string[] { Localizer2.GetLocalizedString("6399"), Localizer2.GetLocalizedString("6400"), Localizer2.GetLocalizedString("6401"), Localizer2.GetLocalizedString("6402"), Localizer2.GetLocalizedString("6403"), Localizer2.GetLocalizedString("6945"), Localizer2.GetLocalizedString("6405"), Localizer2.GetLocalizedString("240") };

    /// <summary>
    /// Static, so these choices persist for later openings of the dialog within the same process.
    /// </summary>
    private static bool lastPreserveSlope = true;

    private static bool lastKeepRim = true;

    private static bool lastPreserveLargeDrop = true;

    /// <summary>
    /// Defaults to index 2 (OperationBoth). FormSetDrop_FormClosing also falls back to it when
    /// nothing is selected.
    /// </summary>
    private static int lastOperation = 2;

    public FormSetDrop(FormMain mainForm)
    {
        HelpTopic = 80;
        formMain = mainForm;
        Owner = formMain;
        hasWarnings = false;
        warningCount = 0;
        warnings = new StringBuilder();
        selectedConduits = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        conduitOffsets = new Dictionary<string, LinkOffsets>(StringComparer.InvariantCultureIgnoreCase);
        nodeSlopes = new Dictionary<string, ShapeRecord2>(StringComparer.InvariantCultureIgnoreCase);
        // Read once here; AddConduitRow, ProcessJunction and TryCreateOffsets all branch on it, so
        // it must not change after analysis starts.
        offsetsAsDepth = mainForm.HasValidConduits();
        InitializeComponent();
        chkKeepRim.Text = Localizer2.GetLocalizedString("6411");
        chkSelectedOnly.Text = Localizer2.GetLocalizedString("6407");
        selectAllCommand.Properties.Text = Localizer2.GetLocalizedString("13");
        chkPreserveSlope.Text = Localizer2.GetLocalizedString("6946");
        lblTitle.Text = Localizer2.GetLocalizedString("6947");
        btnReport.Text = Localizer2.GetLocalizedString("1291");
        chkShowProfile.Text = Localizer2.GetLocalizedString("654");
        chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
        lblResults.Text = string.Empty;
        btnCopy.Text = Localizer2.GetLocalizedString("451");
        btnOK.Text = Localizer2.GetLocalizedString("6406");
        btnCancel.Text = Localizer2.GetLocalizedString("168");
        copyRowsCommand.Properties.Text = Localizer2.GetLocalizedString("451");
        pasteCommand.Properties.Text = Localizer2.GetLocalizedString("993");
        clearRowsCommand.Properties.Text = Localizer2.GetLocalizedString("243");
        insertFromClipboardCommand.Properties.Text = Localizer2.GetLocalizedString("3893");
        insertRowCommand.Properties.Text = Localizer2.GetLocalizedString("3894");
        deleteRowsCommand.Properties.Text = Localizer2.GetLocalizedString("3895");
        deleteAllCommand.Properties.Text = Localizer2.GetLocalizedString("3896");
        chkPreserveLargeDrop.Text = Localizer2.GetLocalizedString("6948");
        label1.Text = Localizer2.GetLocalizedString("4307") + AppConstants.ColonSeparator();
        lblNote.Text = Localizer2.GetLocalizedString("6950");
        Text = Localizer2.GetLocalizedString("6951");
        // Sizing to the Cancel button's corner plus a 12 px margin crops the form to the options
        // area. The designer places pnlResults at x 496, beyond Cancel's right edge at 449, so the
        // results panel stays out of view until btnOK_Click enlarges the form.
        ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
        Load += FormSetDrop_Load;
        btnOK.Click += btnOK_Click;
        btnCopy.Click += btnCopy_Click;
        btnReport.Click += btnReport_Click;
        // The conduit list shares the gridNodes_* handlers, so both result lists update the map
        // selection the same way.
        gridConduits.KeyUp += gridNodes_KeyUp;
        gridConduits.MouseUp += gridNodes_MouseUp;
        gridConduits.SelectedIndexChanged += gridNodes_SelectedIndexChanged;
        selectAllCommand.Click += selectAllCommand_Click;
        chkShowProfile.CheckedChanged += chkShowProfile_CheckedChanged;
        chkPreserveSlope.Checked = lastPreserveSlope;
        FormClosing += FormSetDrop_FormClosing;
        chkPreserveSlope.CheckedChanged += chkPreserveSlope_CheckedChanged;
        pnlResults.Visible = false;
        btnReport.Visible = false;
        btnCopy.Visible = false;
        chkKeepRim.Checked = lastKeepRim;
        chkPreserveLargeDrop.Checked = lastPreserveLargeDrop;
        // Called directly to sync chkKeepRim.Enabled with the restored chkPreserveSlope state,
        // because setting Checked above did not fire the handler before it was attached.
        chkPreserveSlope_CheckedChanged(null, null);
        Shown += FormSetDrop_Shown;
        grid.KeyUp += grid_KeyUp;
        grid.MouseUp += grid_MouseUp;
        grid.DataError += grid_DataError;
        clearRowsCommand.Click += clearRowsCommand_Click;
        copyRowsCommand.Click += copyRowsCommand_Click;
        deleteAllCommand.Click += deleteAllCommand_Click;
        deleteRowsCommand.Click += deleteRowsCommand_Click;
        insertFromClipboardCommand.Click += insertFromClipboardCommand_Click;
        insertRowCommand.Click += insertRowCommand_Click;
        pasteCommand.Click += pasteCommand_Click;
        // Overrides the caption assigned a few lines earlier with a different localized string.
        btnCancel.Text = Localizer2.GetLocalizedString("3");
        FormMain.ApplyButtonTheme(this);
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            lblTitle.Font = new Font(Font.Name, Font.Size, FontStyle.Bold);
        }
        // Widens the form when the localized note runs past the right edge, keeping a 30 px
        // margin. Example: the note at x 25 with width 600 on a 470 px form gives dif 185, so the
        // form grows by 185 and OK and Cancel move right by the same amount.
        int dif = lblNote.Location.X + lblNote.Width + 30 - Width;
        if (dif > 0)
        {
            Width += dif;
            btnCancel.Location = new Point(btnCancel.Location.X + dif, btnCancel.Location.Y);
            btnOK.Location = new Point(btnOK.Location.X + dif, btnOK.Location.Y);
        }
    }

    /// <summary>
    /// Refills the angle grid from the saved rows. Reading stops at the first missing or malformed
    /// entry. Rows whose angle is outside 0–180, or repeats an earlier angle, are skipped. The rest
    /// are sorted by angle.
    /// </summary>
    private void FormSetDrop_Shown(object sender, EventArgs e)
    {
        // Paints the form before the settings are read and the grid is filled.
        Refresh();
        char[] sep = new char[] { ' ' };
        var num = 0;
        string str;
        string[] array;
        var sortedList = new SortedList<double, AngleRow>();
        // Reads row0, row1, … in order until an empty value is returned, so a gap in the numbering
        // ends the table there.
        while (!string.IsNullOrEmpty(str = AppHelpers.ReadRegistryString(null, DropAnglesKey, $"row{num}", string.Empty)))
        {
            num++;
            array = str.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            if (array.Length != 3)
            {
                break;
            }
            var row2 = new AngleRow();
            try
            {
                // Both writing in ReadAngleTable and parsing here use the current culture, so
                // saved numbers parse back under an unchanged culture setting. A parse failure
                // ends loading through the catch below.
                row2.Angle = Convert.ToDouble(array[0]);
                row2.Drop = Convert.ToDouble(array[1]);
                row2.Loss = Convert.ToDouble(array[2]);
                if (row2.Angle >= 0.0 && row2.Angle <= 180.0 && !sortedList.ContainsKey(row2.Angle))
                {
                    sortedList.Add(row2.Angle, row2);
                }
            }
            catch
            {
                break;
            }
        }
        if (sortedList.Count == 0)
        {
            // With nothing saved, ten blank rows are offered for entry.
            grid.Rows.Add(10);
        }
        else
        {
            object[] values = new object[grid.Columns.Count];
            foreach (var row3 in sortedList.Values)
            {
                values[0] = row3.Angle;
                values[1] = row3.Drop;
                values[2] = row3.Loss;
                grid.Rows.Add(values);
            }
            // Pads the loaded rows to ten. Example: 4 saved rows produce 4 filled rows and 6 blank
            // ones; with 10 or more saved rows nothing is added.
            num = 10 - grid.Rows.Count;
            if (num > 0)
            {
                grid.Rows.Add(num);
            }
        }
    }

    private void FormSetDrop_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Clears the Ctrl+A shortcut and the owner link and disposes both context menus before the
        // form goes away.
        selectAllCommand.Properties.Shortcut = null;
        Owner = null;
        AppHelpers.DisposeContextMenu(conduitsContextMenu);
        AppHelpers.DisposeContextMenu(gridContextMenu);
        if (cmbOperation.SelectedIndex() >= 0)
        {
            lastOperation = cmbOperation.SelectedIndex();
        }
        else
        {
            lastOperation = 2;
        }
    }

    /// <summary>
    /// Builds the result-list and angle-grid columns, whose headers embed the project's length
    /// unit. It also makes the conduit layer (index 5) current and restores the saved operation
    /// choice.
    /// </summary>
    private void FormSetDrop_Load(object sender, EventArgs e)
    {
        if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
        {
            // lengthUnit takes AppConstants.ApplyLabel for SI projects and
            // AppConstants.CancelLabel otherwise. It is substituted into every header except the
            // ID and notes columns.
            lengthUnit = AppConstants.ApplyLabel;
        }
        else
        {
            lengthUnit = AppConstants.CancelLabel;
        }
        for (int i = 0; i < conduitColumnTitles.Length; i++)
        {
            string text;
            // ID and notes headers have no unit placeholder and sort as text. The numeric columns
            // get the unit and use SortMode.FileName.
            if (i == ConduitIdColumn || i == ConduitNotesColumn)
            {
                text = conduitColumnTitles[i];
            }
            else
            {
                text = string.Format(conduitColumnTitles[i], lengthUnit);
            }
            gridConduits.Columns.Add("col" + i.ToString(), text);
            if (i == ConduitIdColumn || i == ConduitNotesColumn)
            {
                gridConduits.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(gridConduits.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.Text, true));
            }
            else
            {
                gridConduits.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(gridConduits.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.FileName, true));
            }
        }
        AppHelpers.StyleListView(gridConduits);
        gridConduits.Columns[ConduitIdColumn].Width = 80;
        for (int i = 1; i < ConduitNotesColumn; i++)
        {
            gridConduits.Columns[i].Width = 66;
        }
        // Adds 200 px to whatever default width the notes column received, rather than setting an
        // absolute width.
        gridConduits.Columns[ConduitNotesColumn].Width += 200;
        gridConduits.HeaderHeight = 48;
        AppHelpers.ResizeCheckAndRadioButtons(this);
        AppHelpers.ResizeCheckAndRadioButtons(pnlResults);

        var conduitsLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
        // Selected-only is offered, and pre-checked, only when the conduit layer currently has a
        // selection.
        chkSelectedOnly.Enabled = AppHelpers.GetSelectedShapeIds(conduitsLayer).Count > 0;
        chkSelectedOnly.Checked = chkSelectedOnly.Enabled;

        var num = -1;
        if (formMain.GetCurrentLayer() != null)
        {
            num = formMain.GetLayerNameIndex(formMain.GetCurrentLayer().Name);
        }
        // Switches the current layer to the conduit layer when any other layer (or none, giving
        // -1) is current, so map selection works on conduits.
        if (num != 5)
        {
            TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, AppConstants.ObjectTypeNames[5]);
            formMain.SetCurrentLayer(layer);
            formMain.ReloadLayerState();
        }
        grid.BackgroundColor = NUIManager.Palette.Control;
        // Three double-typed columns for angle, drop (headed with the unit) and loss. One text
        // cell template is shared across them as the prototype for new cells.
        var dataGridViewColumn3 = new DataGridViewColumn();
        var dataGridViewTextBoxCell3 = new DataGridViewTextBoxCell();
        dataGridViewColumn3.ValueType = typeof(double);
        dataGridViewColumn3.CellTemplate = dataGridViewTextBoxCell3;
        dataGridViewColumn3.HeaderText = Localizer2.GetLocalizedString("3275");
        grid.Columns.Add(dataGridViewColumn3);
        dataGridViewColumn3 = new DataGridViewColumn();
        dataGridViewColumn3.CellTemplate = dataGridViewTextBoxCell3;
        dataGridViewColumn3.ValueType = typeof(double);
        dataGridViewColumn3.HeaderText = string.Format(Localizer2.GetLocalizedString("6952"), lengthUnit);
        grid.Columns.Add(dataGridViewColumn3);
        dataGridViewColumn3 = new DataGridViewColumn();
        dataGridViewColumn3.CellTemplate = dataGridViewTextBoxCell3;
        dataGridViewColumn3.ValueType = typeof(double);
        dataGridViewColumn3.HeaderText = Localizer2.GetLocalizedString("6953");
        grid.Columns.Add(dataGridViewColumn3);
        grid.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
        grid.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
        AppHelpers.StyleGridWithHeader(grid, 29);
        grid.ScrollBars = ScrollBars.Vertical;
        // Splits the grid width evenly after reserving 18 px for the vertical scroll bar. Example:
        // a 298 px grid gives (298 − 18) / 3 = 93 px per column.
        var num2 = (grid.Width - 18) / 3;
        for (int i = 0; i < grid.Columns.Count; i++)
        {
            grid.Columns[i].Width = num2;
        }
        cmbOperation.items.AddText(Localizer2.GetLocalizedString("6954"));
        cmbOperation.items.AddText(Localizer2.GetLocalizedString("2178"));
        cmbOperation.items.AddText(Localizer2.GetLocalizedString("6955"));
        // The handler is attached before the saved index is restored, so it runs and applies the
        // enable, read-only and style rules for lastOperation.
        cmbOperation.SelectedIndexChanged(new EventHandler(cmbOperation_SelectedIndexChanged));
        cmbOperation.SelectedIndex(lastOperation);
    }

    /// <summary>
    /// Adapts the options to the chosen operation. Slope and rim options apply only when offsets
    /// are calculated. The drop or loss column that will not be used becomes read-only and takes
    /// the header style, which makes it look disabled.
    /// </summary>
    private void cmbOperation_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (cmbOperation.SelectedIndex() == OperationOffsets || cmbOperation.SelectedIndex() == OperationBoth)
        {
            chkPreserveSlope.Enabled = true;
            // Restores the remembered choice. The losses branch unchecks these boxes, but
            // btnOK_Click saves lastPreserveSlope and lastKeepRim only when offsets are
            // calculated, so that forced uncheck is not remembered.
            chkPreserveSlope.Checked = lastPreserveSlope;
            chkKeepRim.Enabled = true;
            chkKeepRim.Checked = lastKeepRim;
            chkPreserveSlope_CheckedChanged(null, null);
        }
        else
        {
            chkPreserveSlope.Enabled = false;
            chkPreserveSlope.Checked = false;
            chkKeepRim.Enabled = false;
            chkKeepRim.Checked = false;
        }
        if (cmbOperation.SelectedIndex() == OperationOffsets)
        {
            grid.Columns[1].ReadOnly = false;
            grid.Columns[1].DefaultCellStyle = grid.DefaultCellStyle;
            grid.Columns[2].ReadOnly = true;
            grid.Columns[2].DefaultCellStyle = grid.ColumnHeadersDefaultCellStyle;
        }
        else if (cmbOperation.SelectedIndex() == OperationLosses)
        {
            grid.Columns[1].ReadOnly = true;
            grid.Columns[1].DefaultCellStyle = grid.ColumnHeadersDefaultCellStyle;
            grid.Columns[2].ReadOnly = false;
            grid.Columns[2].DefaultCellStyle = grid.DefaultCellStyle;
        }
        else
        {
            grid.Columns[1].ReadOnly = false;
            grid.Columns[1].DefaultCellStyle = grid.DefaultCellStyle;
            grid.Columns[2].ReadOnly = false;
            grid.Columns[2].DefaultCellStyle = grid.DefaultCellStyle;
        }
    }

    /// <summary>
    /// Opens a profile for the selection in whichever result list is visible. When the tab control
    /// exists, that depends on the selected tab.
    /// </summary>
    private void ShowProfile()
    {
        if (gridConduits.Visible)
        {
            var linkSelection = new ShapeSelection(gridConduits, false, false, null);
            linkSelection.SelectLink();
        }
        else if (gridNodes.Visible)
        {
            var nodeSelection = new ShapeSelection(gridNodes, false, false, null);
            nodeSelection.SelectNode();
        }
    }

    private void chkShowProfile_CheckedChanged(object sender, EventArgs e)
    {
        if (chkShowProfile.Checked)
        {
            ShowProfile();
        }
        gridConduits.Focus();
    }

    /// <summary>
    /// Each warning is followed by a blank line in the buffer. The count is reported separately in
    /// the "6415" header line.
    /// </summary>
    private void AddWarning(string message)
    {
        hasWarnings = true;
        warnings.AppendLine(message);
        warnings.AppendLine();
        warningCount++;
    }

    /// <summary>
    /// Copies the visible result list to the clipboard as tab-separated text with a header line.
    /// The node list is used only when the second tab is active.
    /// </summary>
    private void btnCopy_Click(object sender, EventArgs e)
    {
        var stringBuilder = new StringBuilder();
        string text = null;
        // While formMain.GetRealtimeRunManager().method_0() is true, that manager's help is shown
        // instead and nothing is copied.
        if (formMain.GetRealtimeRunManager().method_0())
        {
            formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }
        NListView nListView;
        if (resultTabs != null && resultTabs.SelectedIndex == 1 && gridNodes != null)
        {
            nListView = gridNodes;
        }
        else
        {
            nListView = gridConduits;
        }
        for (int i = 0; i < nListView.Columns.Count; i++)
        {
            if (i == 0)
            {
                text = nListView.Columns[i].Text;
            }
            else
            {
                text = text + "\t" + nListView.Columns[i].Text;
            }
        }
        stringBuilder.AppendLine(text);
        for (int i = 0; i < nListView.Items.Count; i++)
        {
            for (int j = 0; j < nListView.Items[i].SubItems.Count; j++)
            {
                if (j == 0)
                {
                    text = nListView.Items[i].SubItems[j].Text;
                }
                else
                {
                    text = text + "\t" + nListView.Items[i].SubItems[j].Text;
                }
            }
            stringBuilder.AppendLine(text);
        }
        text = stringBuilder.ToString();
        Clipboard.SetText(text);
        nListView.Focus();
    }

    private void btnReport_Click(object sender, EventArgs e)
    {
        if (formMain.GetRealtimeRunManager().method_0())
        {
            formMain.GetRealtimeRunManager().ShowHelp();
        }
        else
        {
            ShowReport();
            gridConduits.Focus();
        }
    }

    /// <summary>
    /// Mouse release on either result list: applies any pending selection change to the map and
    /// opens the Select All menu on a right click. Exceptions are only written to the console.
    /// </summary>
    private void gridNodes_MouseUp(object sender, MouseEventArgs e)
    {
        try
        {
            if (selectionChanged)
            {
                UpdateSelection();
            }
            if (e != null && e.Button == MouseButtons.Right)
            {
                conduitsContextMenu.Show(sender, Cursor.Position);
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    private void gridNodes_KeyUp(object sender, KeyEventArgs e)
    {
        if (selectionChanged)
        {
            UpdateSelection();
        }
    }

    private void gridNodes_SelectedIndexChanged(object sender, EventArgs e)
    {
        selectionChanged = true;
    }

    /// <summary>
    /// Clears the pending flag first, then pushes the list selection to the map. Conduit rows are
    /// resolved by item on layer 5; node rows are resolved by name.
    /// </summary>
    private void UpdateSelection()
    {
        selectionChanged = false;
        if (gridConduits.Visible)
        {
            var linkSelection = new ShapeSelection(gridConduits, chkCenterSelection.Checked, chkShowProfile.Checked, new Action(ShowProfile)) { LayerIndex = 5 };
            linkSelection.ProcessSelectedShapes(new Func<ListViewItem, TGIS_Shape>(linkSelection.GetShapeByItem), null, null);
        }
        else if (gridNodes.Visible)
        {
            var nodeSelection = new ShapeSelection(gridNodes, chkCenterSelection.Checked, chkShowProfile.Checked, new Action(ShowProfile));
            nodeSelection.ProcessSelectedShapes(new Func<ListViewItem, TGIS_Shape>(nodeSelection.GetShapeByName), null, null);
        }
    }

    /// <summary>
    /// Selects every row in the active list and pushes the whole selection to the map immediately,
    /// without waiting for a key or mouse release.
    /// </summary>
    private void selectAllCommand_Click(object sender, CommandEventArgs e)
    {
        NListView nListView;
        if (resultTabs != null && resultTabs.SelectedIndex == 1 && gridNodes != null)
        {
            nListView = gridNodes;
        }
        else
        {
            nListView = gridConduits;
        }
        for (int i = 0; i < nListView.Items.Count; i++)
        {
            nListView.Items[i].Selected = true;
        }
        nListView.Refresh();
        UpdateSelection();
        nListView.Focus();
    }

    /// <summary>
    /// Writes a log report with a header line and the conduit count, the tab-separated conduit
    /// table, the node table when slopes were preserved for offsets, and the accumulated warnings.
    /// </summary>
    private void ShowReport()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine(AppHelpers.BuildCopyrightLine(Text, formMain.gclass1_0.string_124));
        stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("6413"), gridConduits.Items.Count));
        stringBuilder.AppendLine();
        string text = string.Empty;
        for (int i = 0; i < gridConduits.Columns.Count; i++)
        {
            if (i == 0)
            {
                text = gridConduits.Columns[i].Text;
            }
            else
            {
                text = text + "\t" + gridConduits.Columns[i].Text;
            }
        }
        stringBuilder.AppendLine(text);
        for (int i = 0; i < gridConduits.Items.Count; i++)
        {
            for (int j = 0; j < gridConduits.Items[i].SubItems.Count; j++)
            {
                if (j == 0)
                {
                    text = gridConduits.Items[i].SubItems[j].Text;
                }
                else
                {
                    text = text + "\t" + gridConduits.Items[i].SubItems[j].Text;
                }
            }
            stringBuilder.AppendLine(text);
        }
        if (chkPreserveSlope.Checked && calculateOffsets)
        {
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("6414"));
            text = string.Empty;
            for (int i = 0; i < gridNodes.Columns.Count; i++)
            {
                if (i == 0)
                {
                    text = gridNodes.Columns[i].Text;
                }
                else
                {
                    text = text + "\t" + gridNodes.Columns[i].Text;
                }
            }
            stringBuilder.AppendLine(text);
            for (int i = 0; i < gridNodes.Items.Count; i++)
            {
                // Reset per row here. The conduit loop above has no reset, but its first subitem
                // assignment replaces text anyway.
                text = string.Empty;
                for (int j = 0; j < gridNodes.Items[i].SubItems.Count; j++)
                {
                    if (j == 0)
                    {
                        text = gridNodes.Items[i].SubItems[j].Text;
                    }
                    else
                    {
                        text = text + "\t" + gridNodes.Items[i].SubItems[j].Text;
                    }
                }
                stringBuilder.AppendLine(text);
            }
        }
        text = stringBuilder.ToString();
        if (hasWarnings)
        {
            text = text + string.Format(Localizer2.GetLocalizedString("6415"), warningCount) + warnings.ToString();
        }
        formMain.WriteLogMessage(text, Text);
    }

    /// <summary>
    /// Writes the analyzed values to the layers. Node elevations go first when slopes were
    /// preserved. Then each conduit row's displayed offset and loss text is written to its shape,
    /// and slopes are recalculated after offsets. Refreshes follow, and lookup failures are
    /// collected and logged at the end.
    /// </summary>
    private void ApplyResults()
    {
        var errors = new StringBuilder();
        // The loss attribute is the short name of field 12 in FieldCatalog.ConduitFields(); the
        // same field is used by btnOK_Click when prompting for expression fields.
        string lossField = FieldCatalog.ConduitFields()[12].ShortName;
        var conduitsLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
        List<TField> lossFields = LayerFieldConfig.GetFieldsByAttribute(conduitsLayer, lossField);
        List<TField> offsetFields = LayerFieldConfig.GetFieldsByAttribute(conduitsLayer, "OutOffset");
        List<TField> slopeFields = LayerFieldConfig.GetFieldsByAttribute(conduitsLayer, "Slope");
        if (chkPreserveSlope.Checked && calculateOffsets)
        {
            // Runs before the conduit loop, so node inverts are already updated when
            // AppendSlopeForShape recalculates each conduit's slope.
            ApplyNodeElevations();
        }
        var progress = new ProgressCounter(Localizer2.GetLocalizedString("6416"), gridConduits.Items.Count, false);
        bool hasValidConduits = formMain.HasValidConduits();
        for (int i = 0; i < gridConduits.Items.Count; i++)
        {
            string id = gridConduits.Items[i].SubItems[ConduitIdColumn].Text;
            // A conduit that no longer resolves to a shape is reported under message "6417" and
            // skipped; the other rows are still applied.
            TGIS_Shape shape = formMain.gclass27_0.method_64(id);
            if (shape == null)
            {
                errors.AppendLine(string.Format(Localizer2.GetLocalizedString("6417"), id));
                continue;
            }
            shape = shape.MakeEditable();
            if (calculateOffsets)
            {
                // The text in column 3 is the rounded new downstream offset. Because the list text
                // is the source, the written value is the rounded figure shown. An empty cell
                // leaves OutOffset untouched.
                string offset = gridConduits.Items[i].SubItems[ConduitOffsetColumn].Text;
                if (!string.IsNullOrEmpty(offset))
                {
                    formMain.SetShapeAttribute(shape, "OutOffset", offset, false, offsetFields, false);
                }
            }
            if (calculateLosses)
            {
                formMain.SetShapeAttribute(shape, lossField, gridConduits.Items[i].SubItems[ConduitLossColumn].Text, false, lossFields, false);
            }
            if (calculateOffsets)
            {
                // Runs only when offsets changed, because the slope depends on the new OutOffset
                // written just above.
                formMain.AppendSlopeForShape(shape, errors, hasValidConduits, slopeFields);
            }
            progress.Increment(0);
        }
        var changedFields = new List<string>();
        if (calculateLosses)
        {
            changedFields.Add(lossField);
        }
        if (calculateOffsets)
        {
            changedFields.Add("OutOffset");
        }
        // Tells formMain which attributes changed so that any expression fields tied to them can
        // be added.
        formMain.TryAddExpressionFields(conduitsLayer, changedFields);
        progress.Finish();
        formMain.RefreshStatusSafe(true);
        if (calculateOffsets)
        {
            formMain.HydraulicPanel.RefreshAllGroups();
        }
        formMain.RefreshStableView();
        formMain.RefreshAttributesAsync();
        formMain.RefreshViewer();
        if (errors.Length > 0)
        {
            formMain.WriteLogMessage(errors.ToString(), AppConstants.ApplicationTitle);
            errors.Length = 0;
        }
    }

    /// <summary>
    /// Asks, once per distinct node layer code among nodeSlopes, whether the invert and rim fields
    /// may be overwritten. Returns false as soon as a prompt returns true, which cancels the apply
    /// in btnOK_Click.
    /// </summary>
    private bool PrepareNodeFields()
    {
        var dictionary = new Dictionary<int, int>();
        foreach (var nodeSlope in nodeSlopes.Values)
        {
            if (dictionary.ContainsKey(nodeSlope.Code))
            {
                continue;
            }
            dictionary.Add(nodeSlope.Code, 0);
            var layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[nodeSlope.Code]);
            string rimField;
            // Same rim-field choice as ApplyNodeElevations: "Depth" when formMain.ShowNotes is set
            // and the layer code is not 2, otherwise "RimElev".
            if (formMain.ShowNotes && nodeSlope.Code != 2)
            {
                rimField = "Depth";
            }
            else
            {
                rimField = "RimElev";
            }
            if (formMain.PromptExpressionFields(Text, layer, new string[] { "InvertElev", rimField }, this))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Two-phase handler. Until the first analysis succeeds it reads options, builds result lists
    /// and runs Analyze. Afterwards btnOK.Text equals AppConstants.ErrorDialogTitle, and a click
    /// applies the results once and then disables the button.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        if (btnOK.Text == AppConstants.ErrorDialogTitle)
        {
            // While either GetRealtimeRunManager check is true, the apply is refused and the
            // manager's help is shown.
            if (formMain.GetRealtimeRunManager().method_0() || formMain.GetRealtimeRunManager().method_1())
            {
                formMain.GetRealtimeRunManager().ShowHelp();
                return;
            }
            if (chkKeepRim.Enabled && chkKeepRim.Checked && !PrepareNodeFields())
            {
                return;
            }
            var list = new List<string>();
            if (calculateLosses)
            {
                list.Add(FieldCatalog.ConduitFields()[12].ShortName);
            }
            if (calculateOffsets)
            {
                list.Add("OutOffset");
            }
            var conduitsLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
            // A true result from the prompt stops the apply before anything is written.
            if (formMain.PromptExpressionFields(Text, conduitsLayer, list.ToArray(), this))
            {
                return;
            }
            ApplyResults();
            btnOK.Enabled = false;
            // The Cancel button's caption switches to AppConstants.WarningDialogTitle after
            // applying.
            btnCancel.Text = AppConstants.WarningDialogTitle;
            return;
        }
        try
        {
            AppHelpers.ShowWaitCursor();
            // The two flags are independent: index 0 sets only calculateOffsets, index 1 only
            // calculateLosses, index 2 both.
            if (cmbOperation.SelectedIndex() == OperationOffsets || cmbOperation.SelectedIndex() == OperationBoth)
            {
                calculateOffsets = true;
            }
            else
            {
                calculateOffsets = false;
            }
            if (cmbOperation.SelectedIndex() == OperationLosses || cmbOperation.SelectedIndex() == OperationBoth)
            {
                calculateLosses = true;
            }
            else
            {
                calculateLosses = false;
            }
            // Node results exist only when shifted inverts must be shown. The conduit list is
            // moved into the first tab of a new tab control, and a new node list on the second tab
            // shares the selection handlers.
            if (chkPreserveSlope.Checked && calculateOffsets)
            {
                resultTabs = new Control4();
                pnlResults.Controls.Add(resultTabs);
                resultTabs.Location = AppHelpers.ScalePoint(2, 25);
                resultTabs.Width = gridConduits.Width;
                resultTabs.Height = pnlResults.Height - AppHelpers.ScaleVertical(25);
                NTabPage nTabPage5 = new NTabPage();
                nTabPage5.Name = AppConstants.PrintMenuTitle;
                nTabPage5.Text = Localizer2.GetLocalizedString("6418");
                resultTabs.TabPages.Add(nTabPage5);
                nTabPage5.Controls.Add(gridConduits);
                gridConduits.Dock = DockStyle.Fill;
                NTabPage nTabPage6 = new NTabPage();
                nTabPage6.Name = AppConstants.SaveMenuLabel;
                nTabPage6.Text = AppConstants.SaveMenuLabel;
                resultTabs.TabPages.Add(nTabPage6);
                resultTabs.SelectedIndex = 0;
                resultTabs.CloseTabOnMiddleClick = false;
                gridNodes = new NListView();
                gridNodes.AlternateRowColorBackColor = Color.Empty;
                gridNodes.AlternateRows = true;
                gridNodes.FullRowSelect = true;
                gridNodes.GridLines = true;
                gridNodes.HeaderHeight = 32;
                gridNodes.Location = AppHelpers.ScalePoint(22, 25);
                gridNodes.Name = "gridNodes";
                gridNodes.Size = AppHelpers.ScaleDimensions(144, 124);
                gridNodes.TabIndex = 4;
                gridNodes.UseCompatibleStateImageBehavior = false;
                gridNodes.View = View.Details;
                gridNodes.SelectedIndexChanged += gridNodes_SelectedIndexChanged;
                gridNodes.MouseUp += gridNodes_MouseUp;
                gridNodes.KeyUp += gridNodes_KeyUp;
                gridNodes.Dock = DockStyle.Fill;
                nTabPage6.Controls.Add(gridNodes);
                for (int i = 0; i < nodeColumnTitles.Length; i++)
                {
                    string text2;
                    // Columns 0, 1 and 7 keep their titles unformatted; the numeric node columns
                    // embed the length unit.
                    if (i == 0 || i == NodeTypeColumn)
                    {
                        text2 = nodeColumnTitles[i];
                    }
                    else if (i == NodeNotesColumn)
                    {
                        text2 = nodeColumnTitles[i];
                    }
                    else
                    {
                        text2 = string.Format(nodeColumnTitles[i], lengthUnit);
                    }
                    gridNodes.Columns.Add("col" + i.ToString(), text2);
                    if (i == 0 || i == NodeTypeColumn)
                    {
                        gridNodes.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(gridNodes.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.Text, true));
                    }
                    else
                    {
                        gridNodes.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(gridNodes.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.FileName, true));
                    }
                }
                AppHelpers.StyleListView(gridNodes);
                for (int i = 1; i < NodeNotesColumn; i++)
                {
                    gridNodes.Columns[i].Width = 80;
                }
                gridNodes.HeaderHeight = 48;
                gridNodes.Columns[NodeNotesColumn].Width = 200;
                // Without preserved rims, columns 5 and 6 hold different figures (see Analyze), so
                // their headers are replaced.
                if (!chkKeepRim.Checked)
                {
                    gridNodes.Columns[NodeRimColumn].Text = string.Format(Localizer2.GetLocalizedString("6419"), lengthUnit);
                    gridNodes.Columns[NodeRimResultColumn].Text = string.Format(Localizer2.GetLocalizedString("6420"), lengthUnit);
                }
            }
            formMain.gclass34_0.PrepareProject();
            // A table error has already been reported and its row selected, so the dialog stays in
            // the options phase.
            if (!ReadAngleTable())
            {
                return;
            }
            Analyze();
            // The slope and rim choices are remembered only when offsets were calculated, because
            // the losses mode forces those boxes off.
            if (calculateOffsets)
            {
                lastPreserveSlope = chkPreserveSlope.Checked;
                lastKeepRim = chkKeepRim.Checked;
            }
            lastPreserveLargeDrop = chkPreserveLargeDrop.Checked;
            pnlResults.BringToFront();
            pnlResults.Visible = true;
            pnlResults.Location = AppHelpers.ScalePoint(15, 10);
            btnCopy.Visible = true;
            btnReport.Visible = true;
            // Lays the buttons out right to left under the results panel with 12 px and 6 px gaps.
            // Example: a panel right edge of 800 gives client width 812, Cancel at 725, OK at 644,
            // Report at 563 and Copy at 482, with the 75 px designer widths.
            int num = pnlResults.Bounds.Right + 12;
            ClientSize = new Size(num, btnReport.Bounds.Bottom + 12);
            num = num - 12 - btnCancel.Width;
            int y = btnReport.Location.Y;
            btnCancel.Location = new Point(num, y);
            num = num - 6 - btnCancel.Width;
            btnOK.Location = new Point(num, y);
            num = num - 6 - btnOK.Width;
            btnReport.Location = new Point(num, y);
            num = num - 6 - btnReport.Width;
            btnCopy.Location = new Point(num, y);
            Refresh();
            // Changing the caption to AppConstants.ErrorDialogTitle is what switches the next
            // click into apply mode.
            btnOK.Text = AppConstants.ErrorDialogTitle;
            // Recenters the enlarged dialog on the primary screen's working area.
            int x = (Screen.PrimaryScreen.WorkingArea.Width - Width) / 2;
            int y2 = (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2;
            Location = new Point(x, y2);
            if (chkPreserveSlope.Checked && calculateOffsets)
            {
                lblResults.Text = string.Format(Localizer2.GetLocalizedString("6421"), gridConduits.Items.Count, gridNodes.Items.Count);
            }
            else
            {
                lblResults.Text = string.Format(Localizer2.GetLocalizedString("6422"), gridConduits.Items.Count);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// Rim preservation only has a meaning when slopes are preserved, so it is enabled only then.
    /// </summary>
    private void chkPreserveSlope_CheckedChanged(object sender, EventArgs e)
    {
        chkKeepRim.Enabled = chkPreserveSlope.Checked;
    }

    /// <summary>
    /// Gathers the selected conduit names and traces upstream from each node in project lists 4–7
    /// with no downstream links. It then turns conduitOffsets into conduit rows and, when offsets
    /// are calculated, nodeSlopes into node rows, and logs any warnings.
    /// </summary>
    private void Analyze()
    {
        var list2 = new List<TNode>();
        AppHelpers.ShowWaitCursor();
        var conduitsLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
        if (chkSelectedOnly.Enabled && chkSelectedOnly.Checked)
        {
            var list = AppHelpers.GetSelectedShapeIds(conduitsLayer);
            for (int i = 0; i < list.Count; i++)
            {
                var shape = conduitsLayer.GetShape(list[i]);
                if (shape != null)
                {
                    shape = shape.MakeEditable();
                    // Keys the selection by shape name; the value stores the selection position
                    // and is not read elsewhere.
                    var text = shape != null ? ShapeExtensions.GetName(shape) : null;
                    if (!selectedConduits.ContainsKey(text))
                    {
                        selectedConduits.Add(text, i);
                    }
                }
            }
        }
        // Project lists 4 to 7 are scanned for nodes with no downstream links; each becomes a
        // starting point for TraceUpstream.
        for (int i = 4; i <= 7; i++)
        {
            foreach (object value in formMain.GetProject().Lists[i].Values)
            {
                var node2 = (TNode)value;
                if (node2.NumDownLinks == 0)
                {
                    list2.Add(node2);
                }
            }
        }
        for (int j = 0; j < list2.Count; j++)
        {
            var node2 = list2[j];
            for (int i = 0; i < node2.Links.Count; i++)
            {
                TraceUpstream(node2.Links[i]);
            }
        }
        foreach (var offsets in conduitOffsets.Values)
        {
            // Rows are filtered by the conduit ID stored in Comment. An empty selection dictionary
            // lets every processed conduit through.
            if (selectedConduits.Count <= 0 || selectedConduits.ContainsKey(offsets.Comment))
            {
                AddConduitRow(offsets);
            }
        }
        // nodeSlopes is filled only when slopes are preserved, the same condition under which
        // gridNodes is created. With offsets but no slope preservation the loop body never runs,
        // so the null gridNodes is not touched.
        if (calculateOffsets)
        {
            foreach (var setSlope in nodeSlopes.Values)
            {
                var listViewItem = new ListViewItem(setSlope.Label);
                listViewItem.SubItems.Add(AppConstants.DisplayLabels()[setSlope.Code]);
                listViewItem.SubItems.Add(setSlope.MinX.ToString());
                // Column 3 is the shifted invert (MaxX rounded to 3 places). Column 4 is the
                // shift, MaxX − MinX.
                listViewItem.SubItems.Add(Math.Round(setSlope.MaxX, 3).ToString());
                listViewItem.SubItems.Add(Math.Round(setSlope.MaxX - setSlope.MinX, 3).ToString());
                if (chkKeepRim.Checked)
                {
                    listViewItem.SubItems.Add(setSlope.MinY.ToString());
                    // With rims kept, column 6 is the distance from the rim value MaxY down to the
                    // new invert. Example: MaxY 101.0 and MaxX 98.5 give 2.5. A negative result is
                    // clamped to 0 and flagged with note "6431".
                    double num = Math.Round(setSlope.MaxY - setSlope.MaxX, 3);
                    if (num < 0.0)
                    {
                        num = 0.0;
                        listViewItem.SubItems.Add(num.ToString());
                        listViewItem.SubItems.Add(Localizer2.GetLocalizedString("6431"));
                    }
                    else
                    {
                        listViewItem.SubItems.Add(num.ToString());
                        listViewItem.SubItems.Add(string.Empty);
                    }
                }
                else
                {
                    listViewItem.SubItems.Add(setSlope.MaxY.ToString());
                    // Without kept rims, column 6 is the new invert plus MinY. Example: MaxX 98.5
                    // and MinY 2.5 give 101.0, which ApplyNodeElevations takes as the rim
                    // directly.
                    double num = Math.Round(setSlope.MaxX + setSlope.MinY, 3);
                    listViewItem.SubItems.Add(num.ToString());
                    listViewItem.SubItems.Add(string.Empty);
                }
                gridNodes.Items.Add(listViewItem);
            }
        }
        if (hasWarnings)
        {
            var message = string.Format(Localizer2.GetLocalizedString("6415"), warningCount) + warnings.ToString();
            formMain.WriteLogMessage(message, AppConstants.ApplicationTitle);
        }
        AppHelpers.ResetCursor();
    }

    /// <summary>
    /// Adds one result row. The columns are: ID, angle (Height), value from GetOutletOffset(), new
    /// DownstreamOffset, offset change, existing loss (Velocity), new loss (MaxFlow), loss change,
    /// and notes built from the range checks below.
    /// </summary>
    private void AddConduitRow(LinkOffsets offsets)
    {
        var listViewItem = new ListViewItem(offsets.Comment);
        listViewItem.SubItems.Add(offsets.Height.ToString());
        listViewItem.SubItems.Add(offsets.GetOutletOffset().ToString());
        listViewItem.SubItems.Add(Math.Round(offsets.DownstreamOffset, 3).ToString());
        double num = Math.Round(offsets.DownstreamOffset - offsets.GetOutletOffset(), 3);
        listViewItem.SubItems.Add(num.ToString());
        listViewItem.SubItems.Add(offsets.Velocity.ToString());
        // In offsets-only mode no loss was computed, so the new loss is set equal to the existing
        // one and the change column reads 0.
        if (cmbOperation.SelectedIndex() == OperationOffsets)
        {
            offsets.MaxFlow = offsets.Velocity;
        }
        listViewItem.SubItems.Add(offsets.MaxFlow.ToString());
        num = Math.Round(offsets.MaxFlow - offsets.Velocity, 3);
        listViewItem.SubItems.Add(num.ToString());
        var stringBuilder = new StringBuilder();
        // Upstream check: the upstream offset plus Width is put on the same base as Length and
        // compared with Length + Roughness. Example: depth mode with UpstreamOffset 1.0, Length
        // 100.0, Width 1.5 and Roughness 2.0 gives 102.5 > 102.0, so note "6424" is added.
        num = offsetsAsDepth ? (offsets.UpstreamOffset + offsets.Length + offsets.Width) : (offsets.UpstreamOffset + offsets.Width);
        if (num > offsets.Length + offsets.Roughness)
        {
            stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("6424"), Math.Round(num, 3), Math.Round(offsets.Length + offsets.Roughness, 3)));
        }
        // Second upstream check: an upstream offset below Length on the same base adds note
        // "6425".
        num = offsetsAsDepth ? (offsets.Length + offsets.UpstreamOffset) : offsets.UpstreamOffset;
        if (num < offsets.Length)
        {
            stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("6425"), Math.Round(num, 3), offsets.Length));
        }
        // The top-of-conduit check at the downstream end is skipped when IsEnabled is set, i.e.
        // when the downstream node has type 5.
        if (!offsets.IsEnabled)
        {
            num = offsetsAsDepth ? (offsets.DownstreamOffset + offsets.Diameter + offsets.Width) : (offsets.DownstreamOffset + offsets.Width);
            if (num > offsets.Diameter + offsets.Slope)
            {
                stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("6426"), Math.Round(num, 3), Math.Round(offsets.Diameter + offsets.Slope, 3)));
            }
        }
        // A downstream offset below Diameter on the same base adds note "6427"; this can occur in
        // elevation mode when the drop is negative.
        num = offsetsAsDepth ? (offsets.Diameter + offsets.DownstreamOffset) : offsets.DownstreamOffset;
        if (num < offsets.Diameter)
        {
            stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("6427"), Math.Round(num, 3), offsets.Diameter));
        }
        // Marks conduits reached with conflicting angles or previously set values (see
        // ProcessJunction) with note "6956".
        if (offsets.IsLocked)
        {
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("6956"));
        }
        listViewItem.SubItems.Add(stringBuilder.ToString());
        gridConduits.Items.Add(listViewItem);
    }

    /// <summary>
    /// Breadth-first walk up the network from startLink's upstream node. Each dequeued item pairs
    /// an inflowing link with the link it drains into, and ProcessJunction runs for pairs where
    /// both are type 8. Missing nodes and self-loops add warnings and end that branch.
    /// </summary>
    private void TraceUpstream(TLink startLink)
    {
        var queue = new Queue<TLink>();
        // Parallel queue: entry k here is the downstream partner of entry k in queue, so both must
        // always be enqueued and dequeued together.
        var queue2 = new Queue<TLink>();
        TLink link;
        if ((link = startLink) == null)
        {
            return;
        }
        TNode node;
        if ((node = formMain.GetProject().GetNodeById(link.Node1)) == null)
        {
            AddWarning(Localizer2.GetLocalizedString("6428") + link.ID);
            return;
        }
        for (int i = 0; i < node.Links.Count; i++)
        {
            // Only links whose Node2 is this node flow into it; outgoing links in node.Links are
            // ignored.
            if (node.Links[i].Node2 == node.ID)
            {
                queue.Enqueue(node.Links[i]);
                queue2.Enqueue(link);
            }
        }
        // Visited set of "upstreamID,downstreamID" pairs. It stops loops from cycling while still
        // letting a conduit be processed once for each distinct downstream partner.
        var dictionary2 = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        while (queue.Count > 0)
        {
            link = queue2.Dequeue();
            var link2 = queue.Dequeue();
            var key = string.Format("{0},{1}", link2.ID, link.ID);
            if (dictionary2.ContainsKey(key))
            {
                continue;
            }
            dictionary2.Add(key, 0);
            if (link.ObjType == 8 && link2.ObjType == 8)
            {
                ProcessJunction(link, link2);
            }
            node = formMain.GetProject().GetNodeById(link2.Node1);
            if (node == null)
            {
                AddWarning(Localizer2.GetLocalizedString("6428") + link2.ID);
            }
            else if (link2.Node1 == link2.Node2)
            {
                AddWarning(string.Format(Localizer2.GetLocalizedString("6429"), link2.ID, link2.Node2));
            }
            else
            {
                for (int i = 0; i < node.Links.Count; i++)
                {
                    if (node.Links[i].Node2 == node.ID)
                    {
                        queue.Enqueue(node.Links[i]);
                        queue2.Enqueue(link2);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Assigns a drop and loss to upstreamLink from its deflection angle into downstreamLink. A
    /// step lookup in angleRows picks the values, the existing values win when larger if the
    /// minimum-criteria option is set, and the result is recorded in the conduit's LinkOffsets.
    /// When offsets change with slopes preserved, the same shift is propagated to every node
    /// upstream.
    /// </summary>
    private void ProcessJunction(TLink downstreamLink, TLink upstreamLink)
    {
        if (downstreamLink.ObjType != 8)
        {
            return;
        }
        // Links for which IsValidCurveType() is true are excluded from processing.
        if (upstreamLink.IsValidCurveType())
        {
            return;
        }
        // With a map selection, only selected conduits receive values. Unselected ones are still
        // walked through by TraceUpstream.
        if (selectedConduits.Count > 0 && !selectedConduits.ContainsKey(upstreamLink.ID))
        {
            return;
        }
        if (!TryGetDropAngle(upstreamLink, downstreamLink, out var angle))
        {
            return;
        }
        LinkOffsets value;
        // An existing entry is reused, so values from an earlier downstream partner feed the
        // conflict checks below.
        if (conduitOffsets.ContainsKey(upstreamLink.ID))
        {
            conduitOffsets.TryGetValue(upstreamLink.ID, out value);
        }
        else
        {
            if (!TryCreateOffsets(upstreamLink, out value))
            {
                return;
            }
            conduitOffsets.Add(upstreamLink.ID, value);
        }
        double drop = 0.0;
        double loss = 0.0;
        int last = angleRows.Count - 1;
        // Step lookup rather than interpolation: the angle takes the values of the first table row
        // whose angle is at or above it, clamped to the first and last rows. Example: rows 0°,
        // 45°, 90° with an angle of 60° use the 90° row; an angle of 120° uses the 90° row as the
        // last.
        if (angle >= angleRows[last].Angle)
        {
            drop = angleRows[last].Drop;
            loss = angleRows[last].Loss;
        }
        else if (angle <= angleRows[0].Angle)
        {
            drop = angleRows[0].Drop;
            loss = angleRows[0].Loss;
        }
        else
        {
            for (int i = 1; i < angleRows.Count; i++)
            {
                if (angle > angleRows[i - 1].Angle && !(angle > angleRows[i].Angle))
                {
                    drop = angleRows[i].Drop;
                    loss = angleRows[i].Loss;
                    break;
                }
            }
        }
        // As a minimum criterion, a larger existing drop or loss is kept instead of the table
        // value. In elevation mode the existing drop is DownstreamOffset − Diameter.
        if (chkPreserveLargeDrop.Checked)
        {
            if (calculateOffsets)
            {
                double existingDrop;
                if (offsetsAsDepth)
                {
                    existingDrop = value.DownstreamOffset;
                }
                else
                {
                    existingDrop = value.DownstreamOffset - value.Diameter;
                }
                if (existingDrop > drop)
                {
                    drop = existingDrop;
                }
            }
            if (cmbOperation.SelectedIndex() == OperationLosses || cmbOperation.SelectedIndex() == OperationBoth)
            {
                if (value.Velocity > loss)
                {
                    loss = value.Velocity;
                }
            }
        }
        angle = Math.Round(angle, 3);
        // Height == 0 is treated as no angle yet recorded. Even then, a nonzero stored loss
        // (MaxFlow) or drop (MinFlow) that differs from the new value flags a conflict. Any
        // different recorded angle also sets IsLocked.
        if (value.Height == 0.0)
        {
            if (value.MaxFlow != loss && value.MaxFlow != 0.0)
            {
                value.IsLocked = true;
            }
            else if (value.MinFlow != drop && value.MinFlow != 0.0)
            {
                value.IsLocked = true;
            }
        }
        else if (value.Height != angle)
        {
            value.IsLocked = true;
        }
        // With conflicting partners the larger recorded angle is kept; a smaller new angle returns
        // without overwriting it.
        if (value.IsLocked && value.Height > angle)
        {
            return;
        }
        value.Height = angle;
        if (cmbOperation.SelectedIndex() == OperationOffsets || cmbOperation.SelectedIndex() == OperationBoth)
        {
            value.MinFlow = drop;
        }
        if (cmbOperation.SelectedIndex() == OperationLosses || cmbOperation.SelectedIndex() == OperationBoth)
        {
            value.MaxFlow = loss;
        }
        if (!calculateOffsets)
        {
            return;
        }
        double shift;
        // shift brings the relative outlet offset to exactly the chosen drop. Example: depth mode
        // with DownstreamOffset 0.02 and drop 0.05 gives shift 0.03; elevation mode with Diameter
        // 100.00 and DownstreamOffset 100.02 gives the same shift, ending at 100.05.
        if (offsetsAsDepth)
        {
            shift = drop - value.DownstreamOffset;
        }
        else
        {
            shift = drop - (value.DownstreamOffset - value.Diameter);
        }
        // A second pass for the same conduit, with an offset already equal to the drop, stops
        // here, so repeated processing does not shift nodes twice.
        if (shift == 0.0)
        {
            return;
        }
        value.DownstreamOffset += shift;
        if (!chkPreserveSlope.Checked)
        {
            return;
        }
        // Rounded to 3 places so that node shifts match the rounded values shown and written.
        shift = Math.Round(shift, 3);
        TNode node = formMain.GetProject().GetNodeById(upstreamLink.Node1);
        // Preserving slope raises the conduit's upstream node by the same shift, then every node
        // further upstream, so that each upstream conduit keeps its slope.
        ShiftNodeInvert(node, shift);
        Queue<TLink> queue = new Queue<TLink>();
        Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        // Visited node IDs, so each upstream node is shifted only once even where branches rejoin.
        dictionary.Add(node.ID, 0);
        for (int i = 0; i < node.Links.Count; i++)
        {
            TLink link = node.Links[i];
            if (link.Node2 == node.ID)
            {
                queue.Enqueue(link);
            }
        }
        while (queue.Count > 0)
        {
            TLink queuedLink = queue.Dequeue();
            if (queuedLink.Node1 == queuedLink.Node2)
            {
                AddWarning(string.Format(Localizer2.GetLocalizedString("6429"), queuedLink.ID, queuedLink.Node2));
                continue;
            }
            node = formMain.GetProject().GetNodeById(queuedLink.Node1);
            if (node == null)
            {
                AddWarning(Localizer2.GetLocalizedString("6428") + queuedLink.ID);
                continue;
            }
            if (dictionary.ContainsKey(node.ID))
            {
                continue;
            }
            ShiftNodeInvert(node, shift);
            dictionary.Add(node.ID, 0);
            for (int j = 0; j < node.Links.Count; j++)
            {
                TLink inflowLink = node.Links[j];
                if (inflowLink.Node2 == node.ID)
                {
                    queue.Enqueue(inflowLink);
                }
            }
        }
    }

    /// <summary>
    /// Builds the LinkOffsets for a type-8 link. LoadOffsets fills the offsets for the current
    /// mode. Width is the maximum depth, Velocity the existing loss from link data 12,
    /// Length/Roughness the upstream node's data 7 and 8, and Diameter/Slope the downstream node's
    /// data 7 and 8. Returns false for a null or non-type-8 link or a missing end node.
    /// </summary>
    private bool TryCreateOffsets(TLink link, out LinkOffsets offsets)
    {
        offsets = new LinkOffsets();
        if (link == null)
        {
            return false;
        }
        if (link.ObjType != 8)
        {
            return false;
        }
        offsets.Comment = link.ID;
        offsets.LoadOffsets(offsetsAsDepth, link, formMain.GetProject());
        offsets.IsLocked = false;
        offsets.Width = link.GetMaxDepth();
        offsets.Velocity = Convert.ToDouble(link.Data[12]);
        TNode node;
        if ((node = formMain.GetProject().GetNodeById(link.Node1)) == null)
        {
            AddWarning(Localizer2.GetLocalizedString("6428") + link.ID);
            return false;
        }
        offsets.Length = Convert.ToDouble(node.Data[7]);
        // For nodes of type 5 the second value is taken as 0 instead of reading data 8.
        if (node.ObjType != 5)
        {
            offsets.Roughness = Convert.ToDouble(node.Data[8]);
        }
        else
        {
            offsets.Roughness = 0.0;
        }
        TNode node2;
        if ((node2 = formMain.GetProject().GetNodeById(link.Node2)) == null)
        {
            AddWarning(Localizer2.GetLocalizedString("1319") + link.ID);
            return false;
        }
        offsets.Diameter = Convert.ToDouble(node2.Data[7]);
        if (node2.ObjType != 5)
        {
            offsets.Slope = Convert.ToDouble(node2.Data[8]);
        }
        else
        {
            offsets.Slope = 0.0;
        }
        // IsEnabled records whether the downstream node has type 5; AddConduitRow then skips its
        // downstream top check.
        offsets.IsEnabled = node2.ObjType == 5;
        // With slopes preserved, end nodes of type 4 or 6 are recorded before any shift, so they
        // appear in the node results even when their shift is zero.
        if (chkPreserveSlope.Checked && calculateOffsets)
        {
            if (node.ObjType == 4 || node.ObjType == 6)
            {
                if (!nodeSlopes.ContainsKey(node.ID))
                {
                    nodeSlopes.Add(node.ID, FormSetSlope.BuildNodeInfo(node));
                }
            }
            if (node2.ObjType == 4 || node2.ObjType == 6)
            {
                if (!nodeSlopes.ContainsKey(node2.ID))
                {
                    nodeSlopes.Add(node2.ID, FormSetSlope.BuildNodeInfo(node2));
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Writes each node row back to its shape: the invert as the list text in column 3, and the rim
    /// either as "Depth" (rim − invert) or as "RimElev". Example with rims kept: invert "98.5" and
    /// column 6 "2.5" give rim 101.0, so Depth is written as 2.5 and RimElev as 101.
    /// </summary>
    private void ApplyNodeElevations()
    {
        if (gridNodes == null || gridNodes.Items.Count == 0)
        {
            return;
        }
        for (int i = 0; i < gridNodes.Items.Count; i++)
        {
            string id = gridNodes.Items[i].SubItems[0].Text;
            // Rows whose ID no longer resolves to a shape through formMain.gclass27_0.method_61
            // are skipped silently.
            TGIS_Shape shape = formMain.gclass27_0.method_61(id);
            if (shape == null)
            {
                continue;
            }
            shape = shape.MakeEditable();
            int layerIndex = formMain.GetLayerNameIndex(shape.Layer.Name);
            string rimField;
            string rimValue;
            double invert = AppHelpers.ParseDoubleOrZero(gridNodes.Items[i].SubItems[NodeInvertColumn].Text);
            double rim;
            if (chkKeepRim.Checked)
            {
                // With rims kept, column 6 holds the distance above the invert, so the rim is
                // rebuilt by adding it back. Otherwise column 6 already holds the rim figure.
                rim = invert + AppHelpers.ParseDoubleOrZero(gridNodes.Items[i].SubItems[NodeRimValueColumn].Text);
            }
            else
            {
                rim = AppHelpers.ParseDoubleOrZero(gridNodes.Items[i].SubItems[NodeRimValueColumn].Text);
            }
            if (formMain.ShowNotes && layerIndex != 2)
            {
                rimField = "Depth";
                rimValue = Math.Round(rim - invert, 3).ToString();
            }
            else
            {
                rimField = "RimElev";
                rimValue = Math.Round(rim, 3).ToString();
            }
            formMain.SetShapeAttribute(shape, "InvertElev", gridNodes.Items[i].SubItems[NodeInvertColumn].Text, false, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "InvertElev"), false);
            // The rim attribute call passes true in the fourth argument, where the invert call
            // passes false.
            formMain.SetShapeAttribute(shape, rimField, rimValue, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, rimField), false);
        }
        formMain.HydraulicPanel.ResetAllGroups();
    }

    /// <summary>
    /// Reports a value the double-typed cell could not accept, showing the edited text and the
    /// exception message, then cancels the edit so the old value returns.
    /// </summary>
    private void grid_DataError(object sender, DataGridViewDataErrorEventArgs e)
    {
        FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("99"), grid.CurrentCell.EditedFormattedValue) + e.Exception.Message, MessageBoxIcon.Hand);
        grid.CancelEdit();
    }

    private void grid_MouseUp(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Right)
        {
            UpdateGridMenu();
            gridContextMenu.Show(sender, Cursor.Position);
        }
    }

    /// <summary>
    /// Enables the row commands only when rows are selected, and the paste commands only when the
    /// clipboard holds text.
    /// </summary>
    private void UpdateGridMenu()
    {
        if (grid.SelectedRows.Count > 0)
        {
            deleteRowsCommand.Enabled = true;
            copyRowsCommand.Enabled = true;
            clearRowsCommand.Enabled = true;
        }
        else
        {
            copyRowsCommand.Enabled = false;
            clearRowsCommand.Enabled = false;
            deleteRowsCommand.Enabled = false;
        }
        if (AppHelpers.ClipboardHasText())
        {
            pasteCommand.Enabled = true;
            insertFromClipboardCommand.Enabled = true;
        }
        else
        {
            insertFromClipboardCommand.Enabled = false;
            pasteCommand.Enabled = false;
        }
    }

    /// <summary>
    /// Keyboard shortcuts for the angle grid. ModifierKeys must equal Control exactly, so
    /// Ctrl+Shift+V does not paste. Enter on the last row moves right one cell, or in the last
    /// column appends a row and starts editing its first cell. Exceptions are swallowed.
    /// </summary>
    private void grid_KeyUp(object sender, KeyEventArgs e)
    {
        bool controlPressed = Control.ModifierKeys == Keys.Control;
        try
        {
            if (e.KeyCode == Keys.Delete)
            {
                deleteRowsCommand_Click(deleteRowsCommand, null);
            }
            else if (e.KeyCode == Keys.Insert)
            {
                insertRowCommand_Click(insertRowCommand, null);
            }
            else if (e.KeyCode == Keys.V && controlPressed)
            {
                pasteCommand_Click(pasteCommand, null);
            }
            else if (e.KeyCode == Keys.C && controlPressed)
            {
                copyRowsCommand_Click(copyRowsCommand, null);
            }
            else if (e.KeyCode == Keys.Return && grid.CurrentCell != null && grid.CurrentCell.RowIndex == grid.Rows.Count - 1)
            {
                int column = grid.CurrentCell.ColumnIndex;
                int row = grid.CurrentCell.RowIndex;
                if (column == grid.Columns.Count - 1)
                {
                    grid.Rows.Add();
                    grid.ClearSelection();
                    grid.Rows[grid.Rows.Count - 1].Selected = true;
                    grid.CurrentCell = grid.Rows[grid.Rows.Count - 1].Cells[0];
                    grid.BeginEdit(true);
                }
                else
                {
                    column++;
                    grid.CurrentCell = grid.Rows[row].Cells[column];
                    grid.BeginEdit(true);
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Blanks the three cells of each selected row. ReadAngleTable skips rows with no angle, so
    /// cleared rows drop out of the table.
    /// </summary>
    private void clearRowsCommand_Click(object sender, CommandEventArgs e)
    {
        DataGridViewSelectedRowCollection rows = grid.SelectedRows;
        if (rows.Count == 0)
        {
            return;
        }
        for (int i = 0; i < rows.Count; i++)
        {
            rows[i].Cells[0].Value = null;
            rows[i].Cells[1].Value = null;
            rows[i].Cells[2].Value = null;
        }
    }

    private void deleteRowsCommand_Click(object sender, CommandEventArgs e)
    {
        DataGridViewSelectedRowCollection rows = grid.SelectedRows;
        if (rows == null)
        {
            return;
        }
        // Removes rows from last to first. At least one row is always left so that the grid stays
        // editable.
        for (int i = rows.Count - 1; i >= 0; i--)
        {
            grid.Rows.Remove(rows[i]);
        }
        if (grid.Rows.Count == 0)
        {
            grid.Rows.Add();
        }
    }

    private void deleteAllCommand_Click(object sender, CommandEventArgs e)
    {
        // Asks for confirmation; only an explicit No cancels.
        if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("3908"), MessageButtons.YesNo, MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.No)
        {
            return;
        }
        grid.Rows.Clear();
        grid.Rows.Add();
    }

    /// <summary>
    /// Inserts a blank row above the current row, or below it when Shift is held; with no current
    /// cell it goes at the top.
    /// </summary>
    private void insertRowCommand_Click(object sender, CommandEventArgs e)
    {
        bool shiftPressed = Control.ModifierKeys == Keys.Shift;
        int index;
        if (grid.CurrentCell == null)
        {
            index = 0;
        }
        else
        {
            index = grid.CurrentCell.RowIndex;
        }
        if (shiftPressed)
        {
            index++;
        }
        grid.Rows.Insert(index, new DataGridViewRow());
    }

    private void copyRowsCommand_Click(object sender, CommandEventArgs e)
    {
        grid.CopySelectionToClipboard(true, null);
    }

    /// <summary>
    /// Pastes clipboard lines into the selected rows in order, then inserts any remaining lines
    /// after the last selected row. The separator comes from the first line: tab, else comma, else
    /// space, else tab. Two-value lines fill only drop and loss; other lines fill up to three cells
    /// from the angle column.
    /// </summary>
    private void pasteCommand_Click(object sender, CommandEventArgs e)
    {
        string invalidMessage = Localizer2.GetLocalizedString("3799");
        try
        {
            // Only acts when the grid has focus, so Ctrl+V typed elsewhere is ignored.
            if (!grid.Focused)
            {
                return;
            }
            if (!AppHelpers.ClipboardHasText())
            {
                FormMessage.ShowTextWithIcon(invalidMessage, MessageBoxIcon.Hand);
                return;
            }
            string text = Clipboard.GetText();
            char[] separator = new char[1];
            var selectedRows = new List<int>();
            string[] lines = text.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length < 1)
            {
                FormMessage.ShowTextWithIcon(invalidMessage, MessageBoxIcon.Hand);
                return;
            }
            for (int i = 0; i < grid.Rows.Count; i++)
            {
                if (grid.Rows[i].Selected)
                {
                    selectedRows.Add(i);
                }
            }
            text = lines[0];
            if (text.IndexOf('\t') >= 0)
            {
                separator[0] = '\t';
            }
            else if (text.IndexOf(',') >= 0)
            {
                separator[0] = ',';
            }
            else if (text.IndexOf(' ') >= 0)
            {
                separator[0] = ' ';
            }
            else
            {
                separator[0] = '\t';
            }
            int count = selectedRows.Count;
            if (count > lines.Length)
            {
                count = lines.Length;
            }
            grid.ClearSelection();
            for (int i = 0; i < count; i++)
            {
                text = lines[i];
                if (text.StartsWith(";"))
                {
                    continue;
                }
                string[] values = text.Split(separator);
                if (values.Length == 2)
                {
                    // Values are stored as strings. ReadAngleTable converts them, so a bad entry
                    // is dropped there rather than rejected here.
                    grid.Rows[selectedRows[i]].Cells[1].Value = values[0];
                    grid.Rows[selectedRows[i]].Cells[2].Value = values[1];
                }
                else
                {
                    for (int j = 0; j < values.Length && j <= 2; j++)
                    {
                        grid.Rows[selectedRows[i]].Cells[j].Value = values[j];
                    }
                }
                grid.Rows[selectedRows[i]].Selected = true;
            }
            int rowIndex;
            if (selectedRows.Count == 0)
            {
                // With no selection, count is 0 and every line is appended at the end.
                rowIndex = grid.Rows.Count;
            }
            else
            {
                rowIndex = selectedRows[selectedRows.Count - 1] + 1;
            }
            // An insertion failure stops the remaining lines silently; rows already pasted stay.
            try
            {
                for (int i = count; i < lines.Length; i++)
                {
                    text = lines[i];
                    if (text.StartsWith(";"))
                    {
                        continue;
                    }
                    string[] values = text.Split(separator);
                    int index = rowIndex;
                    rowIndex++;
                    grid.Rows.Insert(index, new DataGridViewRow());
                    if (values.Length == 2)
                    {
                        grid.Rows[index].Cells[1].Value = values[0];
                        grid.Rows[index].Cells[2].Value = values[1];
                    }
                    else
                    {
                        for (int j = 0; j < values.Length && j <= 2; j++)
                        {
                            grid.Rows[index].Cells[j].Value = values[j];
                        }
                    }
                    grid.Rows[index].Selected = true;
                }
            }
            catch
            {
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Inserts every clipboard line as a new row starting at the last selected row, which pushes
    /// that row down. With no selection the rows go at the end. The inserted rows become the
    /// selection. Example: row 2 selected and 3 lines give new rows 2–4, and the old row 2 moves to
    /// 5.
    /// </summary>
    private void insertFromClipboardCommand_Click(object sender, CommandEventArgs e)
    {
        string invalidMessage = Localizer2.GetLocalizedString("3799");
        if (!AppHelpers.ClipboardHasText())
        {
            FormMessage.ShowTextWithIcon(invalidMessage, MessageBoxIcon.Hand);
            return;
        }
        string text = Clipboard.GetText();
        char[] separator = new char[1];
        var rows = new List<int>();
        string[] lines = text.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        if (lines.Length < 1)
        {
            FormMessage.ShowTextWithIcon(invalidMessage, MessageBoxIcon.Hand);
            return;
        }
        for (int i = 0; i < grid.Rows.Count; i++)
        {
            if (grid.Rows[i].Selected)
            {
                rows.Add(i);
            }
        }
        text = lines[0];
        if (text.IndexOf('\t') >= 0)
        {
            separator[0] = '\t';
        }
        else if (text.IndexOf(',') >= 0)
        {
            separator[0] = ',';
        }
        else if (text.IndexOf(' ') >= 0)
        {
            separator[0] = ' ';
        }
        else
        {
            separator[0] = '\t';
        }
        int rowIndex;
        if (rows.Count == 0)
        {
            rowIndex = grid.Rows.Count;
        }
        else
        {
            rowIndex = rows[rows.Count - 1];
        }
        rows.Clear();
        try
        {
            for (int i = 0; i < lines.Length; i++)
            {
                text = lines[i];
                if (text.StartsWith(";"))
                {
                    continue;
                }
                string[] values = text.Split(separator);
                int index = rowIndex;
                rowIndex++;
                rows.Add(index);
                grid.Rows.Insert(index, new DataGridViewRow());
                if (values.Length == 2)
                {
                    grid.Rows[index].Cells[1].Value = values[0];
                    grid.Rows[index].Cells[2].Value = values[1];
                }
                else
                {
                    for (int j = 0; j < values.Length && j <= 2; j++)
                    {
                        grid.Rows[index].Cells[j].Value = values[j];
                    }
                }
            }
        }
        catch
        {
        }
        grid.ClearSelection();
        for (int i = 0; i < rows.Count; i++)
        {
            grid.Rows[rows[i]].Selected = true;
        }
    }

    /// <summary>
    /// Measures the deflection between upstreamLink and downstreamLink at their shared node. Each
    /// shape is reoriented if its end does not sit on the node centroid (within 1e-06). The angle
    /// is taken between the upstream second-to-last vertex and the downstream second vertex,
    /// converted so that a straight run gives 0. Returns false, usually with a warning, when it
    /// cannot.
    /// </summary>
    private bool TryGetDropAngle(TLink upstreamLink, TLink downstreamLink, out double angle)
    {
        angle = 0.0;
        try
        {
            if (upstreamLink == null || downstreamLink == null)
            {
                return false;
            }
            // The links must meet: the downstream link's Node1 must equal the upstream link's
            // Node2, ignoring case and surrounding spaces.
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(downstreamLink.Node1, upstreamLink.Node2))
            {
                return false;
            }
            TGIS_Shape upstreamShape = formMain.gclass27_0.method_64(upstreamLink.ID);
            TGIS_Shape downstreamShape = formMain.gclass27_0.method_64(downstreamLink.ID);
            TGIS_Shape nodeShape = formMain.gclass27_0.method_61(upstreamLink.Node2);
            if (upstreamShape == null || downstreamShape == null || nodeShape == null)
            {
                return false;
            }
            TGIS_Point center = nodeShape.Centroid();
            int count = upstreamShape.GetNumPoints();
            if (count < 2)
            {
                AddWarning(string.Format("Conduit {0} does not contain enough vertex.", upstreamLink.ID));
                return false;
            }
            // Expects the last vertex of the upstream shape at the node. If it is not there,
            // OrientLinkShape is applied and the point is read again; a second mismatch is a
            // warning.
            TGIS_Point before = upstreamShape.GetPoint(0, count - 1);
            if (TGIS_Utils.GisPoint2Point(before, center) > 1e-06)
            {
                formMain.gclass27_0.OrientLinkShape(upstreamShape);
                before = upstreamShape.GetPoint(0, count - 1);
            }
            if (!(TGIS_Utils.GisPoint2Point(before, center) < 1e-06))
            {
                AddWarning(string.Format("Conduit {0} does not end at node {1}.", upstreamLink.ID, upstreamLink.Node2));
                return false;
            }
            before = upstreamShape.GetPoint(0, count - 2);
            count = downstreamShape.GetNumPoints();
            if (count < 2)
            {
                AddWarning(string.Format("Conduit {0} does not contain enough vertex.", downstreamLink.ID));
                return false;
            }
            TGIS_Point after = downstreamShape.GetPoint(0, 0);
            if (TGIS_Utils.GisPoint2Point(after, center) > 1e-06)
            {
                formMain.gclass27_0.OrientLinkShape(downstreamShape);
                after = downstreamShape.GetPoint(0, 0);
            }
            if (!(TGIS_Utils.GisPoint2Point(after, center) < 1e-06))
            {
                AddWarning(string.Format("Conduit {0} does not end at node {1}.", downstreamLink.ID, downstreamLink.Node1));
                return false;
            }
            after = downstreamShape.GetPoint(0, 1);
            // ComputeAngleDegrees gives the interior angle at the node, so 180 − angle is the
            // deflection. Example: before (0,0), node (10,0), after (10,10) gives interior 90° and
            // deflection 90°; after (20,10) gives interior 135° and deflection 45°.
            angle = ComputeAngleDegrees(center, before, after);
            if (angle > 0.0 && angle < 180.0)
            {
                angle = 180.0 - angle;
            }
            return true;
        }
        catch (Exception ex)
        {
            AddWarning(string.Format("Failed calculating angle for Conduit {0} ({1}).", downstreamLink.ID, ex.Message));
        }
        return false;
    }

    /// <summary>
    /// Interior angle at vertex between first and second by the law of cosines, in degrees. Returns
    /// 0 when first and second coincide, or when vertex lies exactly on the straight segment
    /// between them (path length equal to the direct distance).
    /// </summary>
    internal static double ComputeAngleDegrees(TGIS_Point vertex, TGIS_Point first, TGIS_Point second)
    {
        double pathLength = TGIS_Utils.GisPoint2Point(first, vertex) + TGIS_Utils.GisPoint2Point(vertex, second);
        double direct = TGIS_Utils.GisPoint2Point(first, second);
        if (direct == 0.0 || pathLength == direct)
        {
            return 0.0;
        }
        double opposite = TGIS_Utils.GisPoint2Point(first, second);
        double sideB = TGIS_Utils.GisPoint2Point(vertex, second);
        double sideC = TGIS_Utils.GisPoint2Point(first, vertex);
        double cosine = (sideB * sideB + sideC * sideC - opposite * opposite) / (2.0 * sideB * sideC);
        // Rounding the cosine to 6 places keeps small floating error from pushing it past ±1,
        // where Math.Acos would return NaN.
        double angle = Math.Acos(Math.Round(cosine, 6));
        return angle * 180.0 / Math.PI;
    }

    /// <summary>
    /// Adds shift to the node's MaxX, creating the node's record on first use, so repeated shifts
    /// from different conduits accumulate. A null node is ignored.
    /// </summary>
    private void ShiftNodeInvert(TNode node, double shift)
    {
        if (node == null)
        {
            return;
        }
        ShapeRecord2 setJunctionSlope;
        if (nodeSlopes.ContainsKey(node.ID))
        {
            nodeSlopes.TryGetValue(node.ID, out setJunctionSlope);
        }
        else
        {
            setJunctionSlope = FormSetSlope.BuildNodeInfo(node);
            nodeSlopes.Add(node.ID, setJunctionSlope);
        }
        setJunctionSlope.MaxX += shift;
    }

    /// <summary>
    /// Validates the angle grid into angleRows, sorted ascending. Rows with no angle, or whose
    /// values fail to convert, are skipped silently. An angle outside 0–180 or a repeated angle
    /// selects that row, shows an error and returns false, as does an empty table. On success the
    /// saved rows are replaced with the new table.
    /// </summary>
    private bool ReadAngleTable()
    {
        SortedList<double, AngleRow> sortedList = new SortedList<double, AngleRow>();
        for (int i = 0; i < grid.Rows.Count; i++)
        {
            if (grid.Rows[i].Cells[0].Value == null)
            {
                continue;
            }
            AngleRow bendAngle = new AngleRow();
            try
            {
                bendAngle.Angle = Convert.ToDouble(grid.Rows[i].Cells[0].Value);
                bendAngle.Drop = AppHelpers.ToDoubleOrZero(grid.Rows[i].Cells[1].Value);
                bendAngle.Loss = AppHelpers.ToDoubleOrZero(grid.Rows[i].Cells[2].Value);
                if (!(bendAngle.Angle < 0.0) && bendAngle.Angle <= 180.0)
                {
                    if (sortedList.ContainsKey(bendAngle.Angle))
                    {
                        grid.ClearSelection();
                        grid.Rows[i].Selected = true;
                        FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("6958"), Text, MessageBoxIcon.Hand);
                        return false;
                    }
                    sortedList.Add(bendAngle.Angle, bendAngle);
                }
                else
                {
                    grid.ClearSelection();
                    grid.Rows[i].Selected = true;
                    FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("6957"), Text, MessageBoxIcon.Hand);
                    return false;
                }
            }
            catch
            {
            }
        }
        if (sortedList.Count == 0)
        {
            FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("6959"), Text, MessageBoxIcon.Hand);
            return false;
        }
        angleRows = new List<AngleRow>();
        foreach (var item in sortedList.Values)
        {
            angleRows.Add(item);
        }
        // The old entries are deleted first, so a shorter table leaves no stale rowN values for
        // FormSetDrop_Shown to read.
        AppHelpers.DeleteRegistryKey(null, DropAnglesKey);
        for (int i = 0; i < angleRows.Count; i++)
        {
            AppHelpers.WriteRegistryString(null, DropAnglesKey, string.Format("row{0}", i), string.Format("{0} {1} {2}", angleRows[i].Angle, angleRows[i].Drop, angleRows[i].Loss));
        }
        return angleRows.Count > 0;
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
    /// Creates and positions the controls, command menus and grid styles at their designer layout.
    /// The constructor then replaces most texts with localized strings and crops the form to the
    /// options area.
    /// </summary>
    private void InitializeComponent()
    {
        DataGridViewCellStyle columnHeaderStyle = new DataGridViewCellStyle();
        DataGridViewCellStyle cellStyle = new DataGridViewCellStyle();
        DataGridViewCellStyle rowHeaderStyle = new DataGridViewCellStyle();
        chkKeepRim = new NCheckBox();
        chkSelectedOnly = new NCheckBox();
        conduitsContextMenu = new TimedContextMenu();
        selectAllCommand = new NCommand();
        chkPreserveSlope = new NCheckBox();
        lblTitle = new Label();
        lblNote = new Label();
        btnReport = new NButton();
        chkShowProfile = new NCheckBox();
        pnlResults = new Panel();
        gridConduits = new NListView();
        chkCenterSelection = new NCheckBox();
        lblResults = new Label();
        btnCopy = new NButton();
        btnOK = new NButton();
        btnCancel = new NButton();
        grid = new ScrollableDataGridView();
        gridContextMenu = new TimedContextMenu();
        copyRowsCommand = new NCommand();
        pasteCommand = new NCommand();
        clearRowsCommand = new NCommand();
        insertFromClipboardCommand = new NCommand();
        insertRowCommand = new NCommand();
        deleteRowsCommand = new NCommand();
        deleteAllCommand = new NCommand();
        chkPreserveLargeDrop = new NCheckBox();
        cmbOperation = new ItemGridControl();
        label1 = new Label();
        pnlResults.SuspendLayout();
        ((ISupportInitialize)grid).BeginInit();
        SuspendLayout();
        chkKeepRim.ButtonProperties.BorderOffset = 2;
        chkKeepRim.Checked = true;
        chkKeepRim.CheckState = CheckState.Checked;
        chkKeepRim.Location = new Point(69, 318);
        chkKeepRim.Name = "chkKeepRim";
        chkKeepRim.Size = new Size(205, 16);
        chkKeepRim.TabIndex = 3;
        chkKeepRim.Text = "Preserve node rim elevations";
        chkSelectedOnly.ButtonProperties.BorderOffset = 2;
        chkSelectedOnly.Location = new Point(28, 342);
        chkSelectedOnly.Name = "chkSelectedOnly";
        chkSelectedOnly.Size = new Size(176, 18);
        chkSelectedOnly.TabIndex = 4;
        chkSelectedOnly.Text = "Selected conduits only";
        conduitsContextMenu.Commands.AddRange(new NCommand[] { selectAllCommand });
        conduitsContextMenu.MenuOptions.ColumnOnLeft = false;
        selectAllCommand.Properties.Shortcut = new NShortcut((int)Keys.A, (int)Keys.Control);
        selectAllCommand.Properties.Text = "Select All";
        chkPreserveSlope.ButtonProperties.BorderOffset = 2;
        chkPreserveSlope.Location = new Point(28, 294);
        chkPreserveSlope.Name = "chkPreserveSlope";
        chkPreserveSlope.Size = new Size(176, 18);
        chkPreserveSlope.TabIndex = 2;
        chkPreserveSlope.Text = "Preserve conduit slopes";
        lblTitle.AutoSize = true;
        lblTitle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
        lblTitle.Location = new Point(25, 19);
        lblTitle.Name = "lblTitle";
        lblTitle.Size = new Size(243, 13);
        lblTitle.TabIndex = 83;
        lblTitle.Text = "Calculate outlet offsets and/or exit losses";
        lblNote.AutoSize = true;
        lblNote.Location = new Point(25, 39);
        lblNote.Name = "lblNote";
        lblNote.Size = new Size(65, 13);
        lblNote.TabIndex = 82;
        lblNote.Text = "place holder";
        btnReport.Location = new Point(536, 535);
        btnReport.Name = "btnReport";
        btnReport.Size = new Size(75, 23);
        btnReport.TabIndex = 7;
        btnReport.Text = "Report";
        chkShowProfile.ButtonProperties.BorderOffset = 2;
        chkShowProfile.Location = new Point(678, 2);
        chkShowProfile.Name = "chkShowProfile";
        chkShowProfile.Size = new Size(112, 17);
        chkShowProfile.TabIndex = 2;
        chkShowProfile.Text = "Show profile";
        pnlResults.Controls.Add(chkShowProfile);
        pnlResults.Controls.Add(gridConduits);
        pnlResults.Controls.Add(chkCenterSelection);
        pnlResults.Controls.Add(lblResults);
        pnlResults.Location = new Point(496, 12);
        pnlResults.Name = "pnlResults";
        pnlResults.Size = new Size(788, 512);
        pnlResults.TabIndex = 1;
        gridConduits.AlternateRowColorBackColor = Color.Empty;
        gridConduits.AlternateRows = true;
        gridConduits.BackColor = Color.FromArgb(245, 245, 245);
        gridConduits.ForeColor = Color.Red;
        gridConduits.FullRowSelect = true;
        gridConduits.GridLines = true;
        gridConduits.HeaderHeight = 32;
        gridConduits.HideSelection = false;
        gridConduits.Location = new Point(1, 49);
        gridConduits.Name = "gridConduits";
        gridConduits.Size = new Size(784, 462);
        gridConduits.TabIndex = 5;
        gridConduits.TabStop = false;
        gridConduits.UseCompatibleStateImageBehavior = false;
        gridConduits.View = View.Details;
        chkCenterSelection.ButtonProperties.BorderOffset = 2;
        chkCenterSelection.Location = new Point(678, 21);
        chkCenterSelection.Name = "chkCenterSelection";
        chkCenterSelection.Size = new Size(107, 17);
        chkCenterSelection.TabIndex = 3;
        chkCenterSelection.Text = "Center selection";
        lblResults.AutoSize = true;
        lblResults.Location = new Point(4, 4);
        lblResults.Name = "lblResults";
        lblResults.Size = new Size(29, 13);
        lblResults.TabIndex = 53;
        lblResults.Text = "label";
        btnCopy.Location = new Point(455, 535);
        btnCopy.Name = "btnCopy";
        btnCopy.Size = new Size(75, 23);
        btnCopy.TabIndex = 6;
        btnCopy.Text = "Copy";
        btnOK.Location = new Point(293, 366);
        btnOK.Name = "btnOK";
        btnOK.Size = new Size(75, 23);
        btnOK.TabIndex = 8;
        btnOK.Text = "&Analyze...";
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(374, 366);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(75, 23);
        btnCancel.TabIndex = 9;
        btnCancel.Text = "&Close";
        grid.AllowUserToAddRows = false;
        grid.AllowUserToDeleteRows = false;
        grid.AllowUserToResizeColumns = false;
        grid.AllowUserToResizeRows = false;
        grid.BorderStyle = BorderStyle.None;
        columnHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
        columnHeaderStyle.BackColor = SystemColors.Control;
        columnHeaderStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        columnHeaderStyle.ForeColor = SystemColors.WindowText;
        columnHeaderStyle.SelectionBackColor = SystemColors.Highlight;
        columnHeaderStyle.SelectionForeColor = SystemColors.HighlightText;
        columnHeaderStyle.WrapMode = DataGridViewTriState.True;
        grid.ColumnHeadersDefaultCellStyle = columnHeaderStyle;
        grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        cellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
        cellStyle.BackColor = SystemColors.Window;
        cellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        cellStyle.ForeColor = SystemColors.ControlText;
        cellStyle.SelectionBackColor = SystemColors.Highlight;
        cellStyle.SelectionForeColor = SystemColors.HighlightText;
        cellStyle.WrapMode = DataGridViewTriState.False;
        grid.DefaultCellStyle = cellStyle;
        grid.Location = new Point(28, 122);
        grid.Name = "grid";
        rowHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
        rowHeaderStyle.BackColor = SystemColors.Control;
        rowHeaderStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        rowHeaderStyle.ForeColor = SystemColors.WindowText;
        rowHeaderStyle.SelectionBackColor = SystemColors.Highlight;
        rowHeaderStyle.SelectionForeColor = SystemColors.HighlightText;
        rowHeaderStyle.WrapMode = DataGridViewTriState.True;
        grid.RowHeadersDefaultCellStyle = rowHeaderStyle;
        grid.RowHeadersVisible = false;
        grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        grid.ShowCellToolTips = false;
        grid.Size = new Size(298, 139);
        grid.TabIndex = 0;
        grid.TabStop = false;
        gridContextMenu.Commands.AddRange(new NCommand[] { copyRowsCommand, pasteCommand, clearRowsCommand, insertFromClipboardCommand, insertRowCommand, deleteRowsCommand, deleteAllCommand });
        copyRowsCommand.Properties.Text = "Copy";
        pasteCommand.Properties.Text = "Paste";
        clearRowsCommand.Properties.Text = "Clear";
        clearRowsCommand.Properties.TooltipText = "";
        insertFromClipboardCommand.Properties.BeginGroup = true;
        insertFromClipboardCommand.Properties.Text = "Insert from Clipboard";
        insertFromClipboardCommand.Properties.TooltipText = "";
        insertRowCommand.Properties.Text = "Insert Row";
        insertRowCommand.Properties.TooltipText = "";
        deleteRowsCommand.Properties.BeginGroup = true;
        deleteRowsCommand.Properties.Text = "Delete Row(s)";
        deleteRowsCommand.Properties.TooltipText = "";
        deleteAllCommand.Properties.Text = "Delete All";
        deleteAllCommand.Properties.TooltipText = "";
        chkPreserveLargeDrop.ButtonProperties.BorderOffset = 2;
        chkPreserveLargeDrop.Location = new Point(28, 270);
        chkPreserveLargeDrop.Name = "chkPreserveLargeDrop";
        chkPreserveLargeDrop.Size = new Size(331, 18);
        chkPreserveLargeDrop.TabIndex = 1;
        chkPreserveLargeDrop.Text = "Apply as minimum criteria (preserve larger drops/losses)";
        cmbOperation.IsHighlighted(false);
        cmbOperation.HighlightColor(Color.White);
        cmbOperation.Caption(null);
        cmbOperation.PopupWidth(241);
        cmbOperation.IsActive(true);
        cmbOperation.Location = new Point(85, 88);
        cmbOperation.Name = "cmbOperation";
        cmbOperation.Size = new Size(241, 22);
        cmbOperation.TabIndex = 84;
        label1.AutoSize = true;
        label1.Location = new Point(25, 92);
        label1.Name = "label1";
        label1.Size = new Size(54, 13);
        label1.TabIndex = 85;
        label1.Text = "Calculate:";
        AcceptButton = btnOK;
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(1360, 568);
        Controls.Add(label1);
        Controls.Add(cmbOperation);
        Controls.Add(chkPreserveLargeDrop);
        Controls.Add(grid);
        Controls.Add(chkKeepRim);
        Controls.Add(chkSelectedOnly);
        Controls.Add(chkPreserveSlope);
        Controls.Add(lblTitle);
        Controls.Add(lblNote);
        Controls.Add(btnReport);
        Controls.Add(pnlResults);
        Controls.Add(btnCopy);
        Controls.Add(btnOK);
        Controls.Add(btnCancel);
        Name = "FormSetDrop";
        pnlResults.ResumeLayout(false);
        pnlResults.PerformLayout();
        ((ISupportInitialize)grid).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
