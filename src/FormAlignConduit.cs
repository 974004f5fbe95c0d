/*
 * Lets the user align conduit offsets across the drainage network on the conduit layer, preview
 * the results in grids, and then write them back to the map shapes. Analysis starts at every node
 * with no downstream links in project lists 4 to 7 and walks upstream link by link, shifting each
 * upstream conduit's outlet offset so its top matches the top of the conduit it drains into. The
 * walk caches per-link offsets in shared dictionaries, which the optional node pass then reads to
 * raise node inverts. The OK button is reused: the first click analyzes and fills the grids, and
 * the click after that applies the grid values to shapes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using TatukGIS.NDK;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;

public class FormAlignConduit : HelpAwareForm
{
    /// <summary>
    /// Column positions in the conduit grid: column 2 holds the new inlet offset and column 5 the
    /// new outlet offset, and `ApplyChanges` reads those two. Column 7 holds the warning text built
    /// in `AddConduitRow`.
    /// </summary>
    const int ColIdx_ConduitName = 0;
    const int ColIdx_InOffset = 2;
    const int ColIdx_OutOffset = 5;
    const int ColIdx_Flags = 7;

    /// <summary>
    /// Column positions in the node grid built in `btnOK_Click`. Columns 5 and 6 get new header
    /// captions when rim elevations are not preserved.
    /// </summary>
    const int NodeColIdx_NodeName = 1;
    const int NodeColIdx_NodeRimElev = 5;
    const int NodeColIdx_NodeRimHt = 6;
    const int NodeColIdx_Flags = 7;

    /// <summary>
    /// Static, so the last analysis options carry over to the next time the form is opened. They
    /// are read in the constructor and written only after a successful analysis in `btnOK_Click`.
    /// </summary>
    static bool _preserveSlope = true;
    static bool _adjustNodeChecked = true;
    static bool _keepRimChecked = true;

    FormMain formMain;

    /// <summary>
    /// Names of conduits selected on the map, keyed case-insensitively; the value is only the
    /// selection index. An empty dictionary means no filter, so every conduit is processed.
    /// </summary>
    Dictionary<string, int> _dicSelection;
    /// <summary>
    /// Link ID to working offsets for every conduit touched by alignment. `AlignLinks` edits these
    /// entries in place, and `AdjustNodes` and `Analyze` later read the same objects, so edits made
    /// upstream are seen downstream.
    /// </summary>
    Dictionary<string, LinkOffsets> _dicLinks;
    /// <summary>
    /// Conduits skipped by alignment because their cross-section record is active. One link can be
    /// added more than once here; `Analyze` removes the duplicates when it builds the rows.
    /// </summary>
    List<LinkOffsets> _lstLinksEx;
    /// <summary>
    /// Nodes of type 4 or 6 at either end of an aligned conduit. It is filled only while the
    /// adjust-node box is checked, and `AdjustNodes` works through it.
    /// </summary>
    Dictionary<string, TNode> _dicNode;
    /// <summary>
    /// Conduits next to an adjusted node that were not in `_dicLinks`. They are created in
    /// `AdjustNodes` only when `HasValidConduits` is true, so their offsets can be shifted along
    /// with the node.
    /// </summary>
    Dictionary<string, LinkOffsets> _dicLinksEx;

    /// <summary>
    /// Unit-dependent text passed through `string.Format` into the numeric column headers of both
    /// grids.
    /// </summary>
    string _strSI;
    /// <summary>
    /// Error state filled by `AddError` during analysis and printed after `Analyze` and at the end
    /// of the report.
    /// </summary>
    bool _hasError = false;
    StringBuilder _sbError = new StringBuilder();
    int _errCount = 0;
    /// <summary>
    /// Copied from `formMain.HasValidConduits()`. When true, every top and bottom in the offset
    /// checks also adds the node value taken from `Data[7]`.
    /// </summary>
    bool hasTimeArray;

    /// <summary>
    /// Set when the grid selection changed and the map selection still has to follow.
    /// </summary>
    bool isPlaying;

    /// <summary>
    /// Created only when analysis runs with the adjust-node box checked. Tab 0 holds the conduit
    /// grid and tab 1 the node grid; while it is null, every handler falls back to the conduit
    /// grid.
    /// </summary>
    Control4 tabControlPanels;
    /// <summary>
    /// Node results grid, created at the same time as `tabControlPanels` and null until then.
    /// </summary>
    NListView gridNodes;

    private System.ComponentModel.IContainer components = null;
    private Panel pnlResults;
    private NListView gridConduits;
    private NCheckBox chkCenterSelection;
    private Label lblResults;
    private NButton btnReport;
    private NButton btnCopy;
    private NButton btnCancel;
    private NButton btnOK;
    private NCheckBox chkSelectedOnly;
    private Label lblTitle;
    private NCheckBox chkPreserveSlope;
    private Label lblNote;
    private NCommand optionsPopupCommand;
    private NCheckBox chkShowProfile;
    private NCheckBox chkAdjustNode;
    private NCheckBox chkKeepRim;
    private TimedContextMenu _aContextMenuOptions;

    /// <summary>
    /// Localizes the captions, sizes the form to fit the note text, creates the case-insensitive
    /// dictionaries and wires the handlers. The results panel and its buttons stay hidden until the
    /// first analysis.
    /// </summary>
    public FormAlignConduit(FormMain formMain)
    {
        this.HelpTopic = 52;
        InitializeComponent();

        chkShowProfile.Text = Localizer2.GetLocalizedString("654");
        chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
        lblResults.Text = Localizer2.GetLocalizedString("990");
        btnReport.Text = Localizer2.GetLocalizedString("1291");
        btnCopy.Text = Localizer2.GetLocalizedString("451");
        btnCancel.Text = Localizer2.GetLocalizedString("3");
        btnOK.Text = Localizer2.GetLocalizedString("6406");
        chkSelectedOnly.Text = Localizer2.GetLocalizedString("6407");
        lblTitle.Text = Localizer2.GetLocalizedString("6408");
        chkPreserveSlope.Text = Localizer2.GetLocalizedString("6946");
        chkAdjustNode.Text = Localizer2.GetLocalizedString("6410");
        chkKeepRim.Text = Localizer2.GetLocalizedString("6411");
        lblNote.Text = Localizer2.GetLocalizedString("6412");
        this.Text = Localizer2.GetLocalizedString("6408");
        this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("13");
        FormMain.ApplyButtonTheme(this);
        // Chinese gets a bold title label, and English gets a title-cased window caption.
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            lblTitle.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
        }
        else if (Localizer2.GetLanguage() == Localizer2.Languages.English)
        {
            this.Text = AppHelpers.TitleCaseWords(this.Text);
        }
        // The width is the larger of the Cancel button's or the note label's right edge, plus a
        // 12px margin. For example, a note ending at x=500 gives a width of 512; with 75px
        // buttons, Cancel then moves to x=425 and OK to 425-6-75=344.
        int formWidth = btnCancel.Bounds.Right + 12;
        if (formWidth < lblNote.Bounds.Right + 12)
        {
            formWidth = lblNote.Bounds.Right + 12;
            btnCancel.Location = new Point(formWidth - 12 - btnCancel.Width, btnCancel.Location.Y);
            btnOK.Location = new Point(btnCancel.Location.X - 6 - btnOK.Width, btnOK.Location.Y);
        }
        this.ClientSize = new Size(formWidth, btnCancel.Bounds.Bottom + 12);

        AppHelpers.ResizeCheckAndRadioButtons(pnlResults);

        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;

        this.formMain = formMain;
        this.Owner = this.formMain;

        isPlaying = false;
        hasTimeArray = false;
        _sbError = new StringBuilder();
        _errCount = 0;

        // Map shape names and link IDs are looked up in these dictionaries, so "C1" and "c1" count
        // as the same key.
        _dicSelection = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        _dicLinks = new Dictionary<string, LinkOffsets>(StringComparer.InvariantCultureIgnoreCase);
        _dicNode = new Dictionary<string, TNode>(StringComparer.InvariantCultureIgnoreCase);
        _dicLinksEx = new Dictionary<string, LinkOffsets>(StringComparer.InvariantCultureIgnoreCase);
        _lstLinksEx = new List<LinkOffsets>();

        hasTimeArray = formMain.HasValidConduits();

        this.Load += new EventHandler(FormAlignConduit_Load);
        this.btnOK.Click += new EventHandler(btnOK_Click);
        this.btnCopy.Click += new EventHandler(btnCopy_Click);
        this.btnReport.Click += new EventHandler(btnReport_Click);
        // The conduit grid shares the handlers named for the node grid; `btnOK_Click` attaches the
        // same three handlers to the node grid once it exists.
        this.gridConduits.KeyUp += new KeyEventHandler(gridNodes_KeyUp);
        this.gridConduits.MouseUp += new MouseEventHandler(gridNodes_MouseUp);
        this.gridConduits.SelectedIndexChanged += new EventHandler(gridNodes_SelectedIndexChanged);
        this.optionsPopupCommand.Click += new CommandEventHandler(optionsPopupCommand_Click);
        this.chkShowProfile.CheckedChanged += new EventHandler(chkShowProfile_CheckedChanged);
        // Restores the saved slope option. The saved node options are set at the end of the
        // constructor.
        this.chkPreserveSlope.Checked = _preserveSlope;
        this.FormClosing += new FormClosingEventHandler(FormAlignConduit_FormClosing);
        // The keep-rim box starts disabled, and `chkAdjustNode_CheckedChanged` is wired before the
        // saved value is set below. If the saved adjust-node value is true, setting it raises
        // CheckedChanged and enables keep-rim; if it is false, nothing changes and keep-rim stays
        // disabled, which still matches.
        this.chkKeepRim.Enabled = false;
        this.chkAdjustNode.CheckedChanged += new EventHandler(chkAdjustNode_CheckedChanged);
        this.chkCenterSelection.CheckedChanged += new EventHandler(chkCenterSelection_CheckedChanged);

        // Only the option controls show at first. `btnOK_Click` shows the results panel, Copy and
        // Report after analysis.
        this.pnlResults.Visible = false;
        this.btnReport.Visible = false;
        this.btnCopy.Visible = false;

        chkAdjustNode.Checked = _adjustNodeChecked;
        chkKeepRim.Checked = _keepRimChecked;
    }

    /// <summary>
    /// Clears the Ctrl+A shortcut given to the select-all command in `InitializeComponent`,
    /// detaches the owner and disposes the context menu.
    /// </summary>
    void FormAlignConduit_FormClosing(object sender, FormClosingEventArgs e)
    {
        optionsPopupCommand.Properties.Shortcut = null;
        this.Owner = null;

        AppHelpers.DisposeContextMenu(_aContextMenuOptions);
    }

    /// <summary>
    /// Builds the eight conduit grid columns, enables the selected-only option when the conduit
    /// layer has a selection, makes the conduit layer current, and widens the form if the
    /// adjust-node checkbox would be clipped.
    /// </summary>
    void FormAlignConduit_Load(object sender, EventArgs e)
    {
        // The choice of unit string depends on whether the project uses the SI unit system.
        if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
        {
            _strSI = AppConstants.ApplyLabel;
        }
        else
        {
            _strSI = AppConstants.CancelLabel;
        }

        string colHdrCaption;
        string[] colArray = new string[]
        {
            Localizer2.GetLocalizedString("119"),
            Localizer2.GetLocalizedString("6393"),
            Localizer2.GetLocalizedString("6394"),
            Localizer2.GetLocalizedString("6395"),
            Localizer2.GetLocalizedString("6396"),
            Localizer2.GetLocalizedString("6397"),
            Localizer2.GetLocalizedString("6398"),
            Localizer2.GetLocalizedString("240"),
        };

        // The name and flags columns keep their captions and sort as strings. Every other column
        // gets the unit string formatted in and sorts numerically, so offsets order by value
        // rather than by text.
        for (int i = 0; i < colArray.Length; i++)
        {
            if (i == ColIdx_ConduitName || i == ColIdx_Flags)
            {
                colHdrCaption = colArray[i];
            }
            else
            {
                colHdrCaption = string.Format(colArray[i], _strSI);
            }
            this.gridConduits.Columns.Add("col" + i.ToString(), colHdrCaption);

            if (i == ColIdx_ConduitName || i == ColIdx_Flags)
            {
                this.gridConduits.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(
                   this.gridConduits.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter,
                   ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4),
                   true, SortMode.String, true));
            }
            else
            {
                this.gridConduits.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(
                   this.gridConduits.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter,
                   ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4),
                   true, SortMode.Numeric, true));
            }
        }

        AppHelpers.StyleListView(gridConduits);

        // Name is 80px, the six offset columns are 66px each, and the flags column is widened by
        // 360px to fit the multi-line warnings.
        this.gridConduits.Columns[0].Width = 80;
        for (int i = 1; i < 7; i++)
        {
            this.gridConduits.Columns[i].Width = 66;
        }

        this.gridConduits.Columns[7].Width = this.gridConduits.Columns[7].Width + 360;
        this.gridConduits.HeaderHeight = 48;

        AppHelpers.ResizeCheckAndRadioButtons(this);

        // `AppConstants.ObjectTypeNames[5]` is the conduit layer throughout this class, as the
        // comment in `Analyze` marks. The selected-only option starts checked whenever it is
        // enabled.
        TatukGIS.NDK.TGIS_LayerVector lyr = ((TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]));
        chkSelectedOnly.Enabled = (AppHelpers.GetSelectedShapeIds(lyr).Count > 0);
        chkSelectedOnly.Checked = chkSelectedOnly.Enabled;

        // Layer index 5 is made current if it is not already, so map selections made through
        // `SyncSelection` apply to conduits.
        int formLayerIdx = -1;
        if (formMain.GetCurrentLayer() != null)
        {
            formLayerIdx = formMain.GetLayerNameIndex(formMain.GetCurrentLayer().Name);
        }
        if (formLayerIdx != 5)
        {
            TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, AppConstants.ObjectTypeNames[5]);
            formMain.SetCurrentLayer(layer);
            formMain.ReloadLayerState();
        }

        // If the adjust-node checkbox's right edge plus 30px exceeds the form width, the form
        // grows by the difference and OK and Cancel shift right by the same amount.
        int resizeWidthDiff = chkAdjustNode.Location.X + chkAdjustNode.Width + 30;
        resizeWidthDiff -= this.Width;
        if (resizeWidthDiff > 0)
        {
            this.Width = this.Width + resizeWidthDiff;
            btnOK.Location = new Point(btnOK.Location.X + resizeWidthDiff, btnOK.Location.Y);
            btnCancel.Location = new Point(btnCancel.Location.X + resizeWidthDiff, btnCancel.Location.Y);
        }
    }

    /// <summary>
    /// Shows a profile for the rows selected in whichever grid is visible. When the tab control
    /// exists, only the grid on the active tab is visible.
    /// </summary>
    private void ShowProfileForSelection()
    {
        if (this.gridConduits.Visible == true)
        {
            ShapeSelection steps = new ShapeSelection(gridConduits, false, false, null);
            steps.SelectLink();
        }
        else if (this.gridNodes.Visible == true)
        {
            ShapeSelection steps = new ShapeSelection(gridNodes, false, false, null);
            steps.SelectNode();
        }
    }

    /// <summary>
    /// Turning the option on shows the profile at once. Turning it off just returns focus to the
    /// grid.
    /// </summary>
    void chkShowProfile_CheckedChanged(object sender, EventArgs e)
    {
        if (this.chkShowProfile.Checked == true)
        {
            ShowProfileForSelection();
        }
        gridConduits.Focus();
    }

    /// <summary>
    /// Records one analysis problem. The text is shown later, with the count, by `Analyze` and
    /// `ShowReport`.
    /// </summary>
    void AddError(string message)
    {
        this._hasError = true;
        this._sbError.AppendLine(message);
        this._errCount++;
    }

    /// <summary>
    /// Both Copy and Report do nothing but call `ShowHelp` while the realtime run manager's
    /// `method_0` returns true.
    /// </summary>
    void btnCopy_Click(object sender, EventArgs e)
    {
        if (formMain.GetRealtimeRunManager().method_0())
        {
            formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }

        // Tab 1 is the node tab, so Copy takes the grid the user is looking at.
        if (tabControlPanels != null && tabControlPanels.SelectedIndex == 1 && gridNodes != null)
        {
            CopyGridToClipboard(gridNodes);
        }
        else
        {
            CopyGridToClipboard(gridConduits);
        }
    }

    /// <summary>
    /// Writes a header line with the column captions and then one line per row, with cells
    /// separated by tabs, so the text pastes into a spreadsheet as a table.
    /// </summary>
    private void CopyGridToClipboard(NListView gridInput)
    {

        StringBuilder sb = new StringBuilder();
        string strValue = null;

        for (int i = 0; i < gridInput.Columns.Count; i++)
        {
            if (i == 0)
            {
                strValue = gridInput.Columns[i].Text;
            }
            else
            {
                strValue = strValue + "\t" + gridInput.Columns[i].Text;
            }
        }
        sb.AppendLine(strValue);

        for (int i = 0; i < gridInput.Items.Count; i++)
        {
            for (int j = 0; j < gridInput.Items[i].SubItems.Count; j++)
            {
                if (j == 0)
                {
                    strValue = (gridInput.Items[i].SubItems[j]).Text;
                }
                else
                {
                    strValue = strValue + "\t" + (gridInput.Items[i].SubItems[j]).Text;
                }
            }
            sb.AppendLine(strValue);
        }

        strValue = sb.ToString();
        Clipboard.SetText(strValue);

        gridInput.Focus();
    }

    /// <summary>
    /// Writes the report to the application log, then returns focus to the conduit grid.
    /// </summary>
    void btnReport_Click(object sender, EventArgs e)
    {
        if (formMain.GetRealtimeRunManager().method_0())
        {
            formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }

        ShowReport();
        gridConduits.Focus();
    }

    /// <summary>
    /// Syncs the map only if the selection changed since the last sync. A right click also opens
    /// the select-all menu at the cursor. Exceptions are written to the console, not shown.
    /// </summary>
    void gridNodes_MouseUp(object sender, MouseEventArgs e)
    {
        try
        {
            if (this.isPlaying == true)
            {
                this.SyncSelection();
            }
            if (e != null && e.Button == MouseButtons.Right)
            {
                _aContextMenuOptions.Show(sender, Cursor.Position);
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Handles keyboard navigation the same way: sync only if `isPlaying` was set.
    /// </summary>
    void gridNodes_KeyUp(object sender, KeyEventArgs e)
    {
        if (this.isPlaying == true)
        {
            this.SyncSelection();
        }
    }

    /// <summary>
    /// A single click can raise several SelectedIndexChanged events. Only a flag is set here, so
    /// the map is synced once, on the following mouse or key up.
    /// </summary>
    void gridNodes_SelectedIndexChanged(object sender, EventArgs e)
    {
        isPlaying = true;
    }
    /// <summary>
    /// Clears the pending flag first and then pushes the selected rows of the visible grid to the
    /// map. It passes the center and profile options, and `ShowProfileForSelection` as the
    /// callback.
    /// </summary>
    private void SyncSelection()
    {
        this.isPlaying = false;
       
        if (gridConduits.Visible == true)
        {
            ShapeSelection steps = new ShapeSelection(gridConduits, this.chkCenterSelection.Checked, this.chkShowProfile.Checked, new Action(this.ShowProfileForSelection));
            // Conduit rows are resolved on layer 5 through `GetShapeByItem`. Node rows are
            // resolved through `GetShapeByName`, without a fixed layer, because the node grid
            // mixes node types.
            steps.LayerIndex = 5;
            steps.ProcessSelectedShapes(new Func<ListViewItem, TGIS_Shape>(steps.GetShapeByItem), null, null);
        }
        else if (gridNodes.Visible == true)
        {
            ShapeSelection steps = new ShapeSelection(this.gridNodes, this.chkCenterSelection.Checked, this.chkShowProfile.Checked, new Action(this.ShowProfileForSelection));
            steps.ProcessSelectedShapes(new Func<ListViewItem, TGIS_Shape> (steps.GetShapeByName), null, null);
        }
    }

    /// <summary>
    /// Select-all for the active grid: every row is marked selected and the map is synced at once.
    /// </summary>
    void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        NListView gridInput;
        if (tabControlPanels != null && tabControlPanels.SelectedIndex == 1 && gridNodes != null)
        {
            gridInput = gridNodes;
        } else
        {
            gridInput = gridConduits;
        }
        
        for (int i = 0; i < gridInput.Items.Count; i++)
        {
            gridInput.Items[i].Selected = true;
        }

        gridInput.Refresh();
        // Programmatic selection comes with no mouse or key up, so the sync is called directly
        // instead of waiting for `isPlaying` to be handled.
        SyncSelection();
        gridInput.Focus();
    }

    /// <summary>
    /// Builds a plain-text report: the title line, the conduit count, the conduit table with
    /// tab-separated cells, the node table when node adjustment is checked, and the error summary
    /// if analysis logged any errors. The report goes to the application log window.
    /// </summary>
    private void ShowReport()
    {
        string strValue;
        int num;

        StringBuilder sb = new StringBuilder();
        sb.AppendLine(AppHelpers.BuildCopyrightLine(this.Text, formMain.gclass1_0.string_124));
        sb.AppendLine(string.Format(Localizer2.GetLocalizedString("6413"), gridConduits.Items.Count));
        sb.AppendLine();

        strValue = string.Empty;

        for (num = 0; num < this.gridConduits.Columns.Count; num++)
        {
            if (num == 0)
            {
                strValue = this.gridConduits.Columns[num].Text;
            }
            else
            {
                strValue = strValue + "\t" + this.gridConduits.Columns[num].Text;
            }
        }
        sb.AppendLine(strValue);

        for (num = 0; num < this.gridConduits.Items.Count; ++num)
        {
            for (int index = 0; index < this.gridConduits.Items[num].SubItems.Count; ++index)
            {
                if (index == 0)
                {
                    strValue = this.gridConduits.Items[num].SubItems[index].Text;
                }
                else
                {
                    strValue = strValue + "\t" + this.gridConduits.Items[num].SubItems[index].Text;
                }
            }
            sb.AppendLine(strValue);
        }

        // The node section uses `gridNodes`, which exists only if analysis ran with the
        // adjust-node box checked.
        if (this.chkAdjustNode.Checked)
        {
            sb.AppendLine(Localizer2.GetLocalizedString("6414"));
            strValue = string.Empty;
            for (num = 0; num < this.gridNodes.Columns.Count; num++)
            {
                if (num == 0)
                {
                    strValue = this.gridNodes.Columns[num].Text;
                }
                else
                {
                    strValue = strValue + "\t" + this.gridNodes.Columns[num].Text;
                }
            }
            sb.AppendLine(strValue);
            num = 0;
            while (num < this.gridNodes.Items.Count)
            {
                strValue = string.Empty;
                for (int index = 0; index < this.gridNodes.Items[num].SubItems.Count; ++index)
                {
                    if (index == 0)
                    {
                        strValue = this.gridNodes.Items[num].SubItems[index].Text;
                    }
                    else
                    {
                        strValue = strValue + "\t" + this.gridNodes.Items[num].SubItems[index].Text;
                    }
                }
                sb.AppendLine(strValue);
                ++num;
            }
        }
        strValue = sb.ToString();
        // Appends the error count header and the collected messages after the tables.
        if (this._hasError)
        {
            strValue = strValue + string.Format(Localizer2.GetLocalizedString("6415"), this._errCount) + this._sbError.ToString();
        }

        this.formMain.WriteLogMessage(strValue, this.Text);
    }

    /// <summary>
    /// Writes the analyzed values back to the shapes. Node invert and rim or depth go first, if
    /// enabled; then, for each conduit row, the new inlet and outlet offsets and a slope update.
    /// After that the UI refreshes, and any conduit names that could not be found are logged.
    /// </summary>
    void ApplyChanges()
    {
        TGIS_Shape shape;
        string strNodeID, strVal;
        StringBuilder sb = new StringBuilder();
        // Node edits are applied before conduit edits.
        if (this.chkAdjustNode.Enabled && this.chkAdjustNode.Checked)
        {
            ApplyNodeChanges();
        }

        int j;
        ProgressCounter progressHandler = new ProgressCounter(Localizer2.GetLocalizedString("6416"), this.gridConduits.Items.Count, false);

        TGIS_LayerVector lyr = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
        // The field lists are looked up once, outside the loop, and passed to every attribute
        // write.
        List<PCSWMM.LyrProp.TField> fieldCol = LayerFieldConfig.GetFieldsByAttribute(lyr, "InOffset");
        List<PCSWMM.LyrProp.TField> outCol = LayerFieldConfig.GetFieldsByAttribute(lyr, "OutOffset");
        List<PCSWMM.LyrProp.TField> slopeCol = LayerFieldConfig.GetFieldsByAttribute(lyr, "Slope");
        bool isSurcharged = formMain.HasValidConduits();
        for (j = 0; j < this.gridConduits.Items.Count; j++)
        {

            // Column 0 holds the conduit name. Rows whose shape cannot be found are listed in the
            // log and skipped, and the loop continues.
            strNodeID = this.gridConduits.Items[j].SubItems[0].Text;
            shape = this.formMain.gclass27_0.method_64(strNodeID);
            if (shape == null)
            {
                sb.AppendLine(string.Format(Localizer2.GetLocalizedString("6417"), strNodeID));
                continue;
            }

            shape = shape.MakeEditable();

            // Columns 2 and 5 are the new rounded offsets, not the original ones in columns 1 and
            // 4. An empty cell leaves that attribute unchanged.
            strVal = this.gridConduits.Items[j].SubItems[2].Text;
            if (!string.IsNullOrEmpty(strVal))
            {
                this.formMain.SetShapeAttribute(shape, "InOffset", strVal, false, fieldCol, false);
            }
            strVal = this.gridConduits.Items[j].SubItems[5].Text;
            if (!string.IsNullOrEmpty(strVal))
            {
                this.formMain.SetShapeAttribute(shape, "OutOffset", strVal, false, outCol, false);
            }
            // Slope is recomputed after both offsets are written, so it uses the new values. Any
            // messages are added to the same log text.
            this.formMain.AppendSlopeForShape(shape, sb, isSurcharged, slopeCol);

            progressHandler.Increment(0);
        }
        List<string> colHeader = new List<string>();
        colHeader.Add("InOffset");
        colHeader.Add("OutOffset");
        // Runs after every shape has been edited, for the two offset fields.
        this.formMain.TryAddExpressionFields(lyr, colHeader);
        progressHandler.Finish();

        this.formMain.RefreshStatusSafe(true);
        this.formMain.HydraulicPanel.RefreshAllGroups();

        this.formMain.RefreshStableView();
        this.formMain.RefreshAttributesAsync();
        this.formMain.RefreshViewer();

        // Messages about conduits that were not found are shown together, once, after all
        // refreshes.
        if (sb.Length > 0)
        {
            this.formMain.WriteLogMessage(sb.ToString(), AppConstants.ApplicationTitle);
            sb.Length = 0; ;
        }
    }

    /// <summary>
    /// Returns false when `PromptExpressionFields` returns true for any node layer, which stops the
    /// apply. Each node type is checked once, even when many nodes share it.
    /// </summary>
    private bool CheckNodeFieldsEditable()
    {
        Dictionary<int, int> dicHandled = new Dictionary<int, int>();
        foreach (TNode node in _dicNode.Values)
        {
            if (!dicHandled.ContainsKey(node.ObjType))
            {
                dicHandled.Add(node.ObjType, 0);
                // ObjType minus 3 gives the index into the layer name table. For example, node
                // type 4 maps to layer index 1.
                int ShapeVIdx = node.ObjType - 3;
                TGIS_LayerVector lyr = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[ShapeVIdx]);
                string fieldName;
                // The same rule as `ApplyNodeChanges`: a Depth field when `ShowNotes` is on and
                // the layer index is not 2, otherwise RimElev.
                if (formMain.ShowNotes && ShapeVIdx != 2)
                {
                    fieldName = "Depth";
                }
                else
                {
                    fieldName = "RimElev";
                }

                if (formMain.PromptExpressionFields(this.Text, lyr,
                   new string[] { "InvertElev", fieldName}, this))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Two-mode handler. While the button text differs from `AppConstants.ErrorDialogTitle`, a
    /// click builds the result grids and runs the analysis, and the text is then switched. Once the
    /// text matches, a click checks the fields and applies the changes.
    /// </summary>
    void btnOK_Click(object sender, EventArgs e)
    {

        // Apply mode, reached only after a successful analysis has set this text.
        if (btnOK.Text == AppConstants.ErrorDialogTitle)
        {
            // If the realtime run manager's `method_0` or `method_1` returns true, nothing is
            // applied and `ShowHelp` is called instead.
            if (!formMain.GetRealtimeRunManager().method_0() && !formMain.GetRealtimeRunManager().method_1())
            {
                if (this.chkAdjustNode.Enabled && this.chkAdjustNode.Checked)
                {
                    if (!CheckNodeFieldsEditable())
                    {
                        return;
                    }
                }

                // The user may cancel here if the offset fields are expression-driven. The return
                // leaves the form in apply mode, so the user can try again.
                List<string> colHeader = new List<string>();
                colHeader.Add("InOffset");
                colHeader.Add("OutOffset");
                TGIS_LayerVector lyr = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
                if (formMain.PromptExpressionFields(this.Text, lyr, colHeader.ToArray(), this))
                {
                    return;
                }

                // OK is disabled after the apply so the same changes cannot be written twice, and
                // Cancel takes another caption.
                ApplyChanges();
                this.btnOK.Enabled = false;
                this.btnCancel.Text = AppConstants.WarningDialogTitle;
                return;
            }

            formMain.GetRealtimeRunManager().ShowHelp();
        }
        else
        {
            try
            {

                AppHelpers.ShowWaitCursor();
                int num3;

                // Builds the node results UI only when node adjustment is requested: the existing
                // conduit grid moves into tab 0 and a new node grid fills tab 1.
                if (this.chkAdjustNode.Checked)
                {
                    tabControlPanels = new Control4();
                    this.pnlResults.Controls.Add(tabControlPanels);
                    tabControlPanels.Location = AppHelpers.ScalePoint(2, 25);
                    tabControlPanels.Width = gridConduits.Width;
                    tabControlPanels.Height = pnlResults.Height - 25;

                    NTabPage conduitPage = new NTabPage();
                    conduitPage.Name = AppConstants.PrintMenuTitle;
                    conduitPage.Text = Localizer2.GetLocalizedString("6418");
                    tabControlPanels.TabPages.Add(conduitPage);
                    // Adding the grid to the tab page takes it out of the results panel, because a
                    // control has only one parent.
                    conduitPage.Controls.Add(gridConduits);
                    this.gridConduits.Dock = DockStyle.Fill;

                    NTabPage nodePage = new NTabPage();
                    nodePage.Name = AppConstants.SaveMenuLabel;
                    nodePage.Text = AppConstants.SaveMenuLabel;
                    tabControlPanels.TabPages.Add(nodePage);

                    tabControlPanels.SelectedIndex = 0;
                    tabControlPanels.CloseTabOnMiddleClick = false;

                    this.gridNodes = new NListView();
                    this.gridNodes.AlternateRowColorBackColor = System.Drawing.Color.Empty;
                    this.gridNodes.AlternateRows = true;
                    this.gridNodes.FullRowSelect = true;
                    this.gridNodes.GridLines = true;
                    this.gridNodes.HeaderHeight = 32;
                    this.gridNodes.Location = AppHelpers.ScalePoint(22, 25);
                    this.gridNodes.Name = "gridNodes";
                    this.gridNodes.TabIndex = 4;
                    this.gridNodes.UseCompatibleStateImageBehavior = false;
                    this.gridNodes.View = System.Windows.Forms.View.Details;
                    this.gridNodes.SelectedIndexChanged += new System.EventHandler(this.gridNodes_SelectedIndexChanged);
                    this.gridNodes.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridNodes_MouseUp);
                    this.gridNodes.KeyUp += new System.Windows.Forms.KeyEventHandler(this.gridNodes_KeyUp);
                    this.gridNodes.Dock = DockStyle.Fill;
                    nodePage.Controls.Add(gridNodes);

                    string colHdrCaption;
                    string[] colArray = new string[]
                    {
                        Localizer2.GetLocalizedString("6399"),
                        Localizer2.GetLocalizedString("6400"),
                        Localizer2.GetLocalizedString("6401"),
                        Localizer2.GetLocalizedString("6402"),
                        Localizer2.GetLocalizedString("6403"),
                        Localizer2.GetLocalizedString("6404"),
                        Localizer2.GetLocalizedString("6405"),
                        Localizer2.GetLocalizedString("240"),
                    };

                    // Column 0, the name column and the flags column sort as strings. The other
                    // columns are numeric and get the unit string in their captions.
                    for (int i = 0; i < colArray.Length; i++)
                    {
                        if (i == 0 || i == NodeColIdx_NodeName || i == NodeColIdx_Flags)
                        {
                            colHdrCaption = colArray[i];
                        }
                        else
                        {
                            colHdrCaption = string.Format(colArray[i], _strSI);
                        }

                        this.gridNodes.Columns.Add("col" + i.ToString(), colHdrCaption);

                        if (i == 0 || i == NodeColIdx_NodeName || i == NodeColIdx_Flags)
                        {
                            this.gridNodes.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(
                               this.gridNodes.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter,
                               ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4),
                              true, SortMode.String, true));
                        }
                        else
                        {
                            this.gridNodes.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(
                               this.gridNodes.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter,
                               ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4),
                               true, SortMode.Numeric, true));
                        }
                    }

                    AppHelpers.StyleListView(gridNodes);

                    for (int i = 1; i < 7; i++)
                    {
                        this.gridNodes.Columns[i].Width = 80;
                    }
                    this.gridNodes.HeaderHeight = 48;

                    this.gridNodes.Columns[7].Width = 200;

                    // Without keep-rim, columns 5 and 6 hold the current rim and the new computed
                    // value, not the rim-to-invert height, so their captions change.
                    if (!chkKeepRim.Checked)
                    {
                        this.gridNodes.Columns[NodeColIdx_NodeRimElev].Text = string.Format(Localizer2.GetLocalizedString("6419"), _strSI);
                        this.gridNodes.Columns[NodeColIdx_NodeRimHt].Text = string.Format(Localizer2.GetLocalizedString("6420"), _strSI);
                    }
                }

                // The project is prepared before `Analyze` reads node and link data from it.
                this.formMain.gclass34_0.PrepareProject();
                Analyze();

                // Options are saved only after `Analyze` returns without throwing.
                _preserveSlope = this.chkPreserveSlope.Checked;
                _keepRimChecked = this.chkKeepRim.Checked;
                _adjustNodeChecked = this.chkAdjustNode.Checked;

                pnlResults.BringToFront();
                pnlResults.Visible = true;
                pnlResults.Location = AppHelpers.ScalePoint(15, 10);
                btnCopy.Visible = true;
                btnReport.Visible = true;
                // The client area is sized to the results panel plus a 12px margin. Cancel, OK,
                // Report and Copy are then placed right to left on Report's row, 6px apart.
                int x = pnlResults.Bounds.Right + 12;
                ClientSize = new System.Drawing.Size(x, btnReport.Bounds.Bottom + 12);
                x = x - 12 - this.btnCancel.Width;
                num3 = btnReport.Location.Y;
                this.btnCancel.Location = new Point(x, num3);
                x = x - 6 - this.btnCancel.Width;
                this.btnOK.Location = new Point(x, num3);
                x = x - 6 - this.btnOK.Width;
                this.btnReport.Location = new Point(x, num3);
                x = x - 6 - this.btnReport.Width;
                this.btnCopy.Location = new Point(x, num3);
                this.Refresh();
                // Switches the button into apply mode for the next click.
                this.btnOK.Text = AppConstants.ErrorDialogTitle;
                // Centers the enlarged form in the primary screen's working area.
                x = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
                num3 = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;
                this.Location = new Point(x, num3);
                // The summary label shows both row counts when the node grid exists, otherwise
                // only the conduit count.
                if (this.chkAdjustNode.Checked && this.gridNodes != null)
                {
                    this.lblResults.Text = string.Format(Localizer2.GetLocalizedString("6421"), this.gridConduits.Items.Count, this.gridNodes.Items.Count);
                    return;
                }
                this.lblResults.Text = string.Format(Localizer2.GetLocalizedString("6422"), this.gridConduits.Items.Count);
            }
            catch (Exception exception)
            {
                AppHelpers.ShowErrorDialog(exception, null);
            }
            finally
            {
                AppHelpers.ResetCursor();
            }
        }
    }

    /// <summary>
    /// Checking the box zooms the viewer. Focus goes back to the grid on the active tab.
    /// </summary>
    void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
    {
        if (this.chkCenterSelection.Checked == true)
        {
            formMain.ZoomToLayers(true);
        }
        if (tabControlPanels == null || tabControlPanels.SelectedIndex == 0)
        {
            gridConduits.Focus();
        } else
        {
            gridNodes.Focus();
        }
    }

    /// <summary>
    /// Keep-rim only matters when nodes are adjusted, so it follows the adjust-node box.
    /// </summary>
    void chkAdjustNode_CheckedChanged(object sender, EventArgs e)
    {
        this.chkKeepRim.Enabled = this.chkAdjustNode.Checked;
    }

    /// <summary>
    /// Runs the full analysis. It reads the selection filter, finds outlet nodes, aligns every
    /// chain of conduits above them, optionally adjusts nodes, then fills the conduit grid and logs
    /// any errors.
    /// </summary>
    void Analyze()
    {

        List<long> selArray;
        TGIS_LayerVector lyr;
        TGIS_Shape shp;
        string shpUID;
        int collectionCnt;

        List<TNode> topLevelNodeList = new List<TNode>();
        // The working collections are emptied, but `_dicSelection` is not. The button switches to
        // apply mode afterwards, so analysis runs once per form.
        _lstLinksEx.Clear();
        _dicLinks.Clear();
        _dicNode.Clear();
        _dicLinksEx.Clear();

        lyr = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]); // 5:Conduit
        
        // Only shapes that still exist are recorded, by name, which `AlignLinks` and the row
        // filters compare with link IDs.
        if (this.chkSelectedOnly.Enabled && this.chkSelectedOnly.Checked)
        {
            selArray = AppHelpers.GetSelectedShapeIds(lyr);
            for (collectionCnt = 0; collectionCnt < selArray.Count; collectionCnt++)
            {
                shp = lyr.GetShape(selArray[collectionCnt]);
                if (shp != null)
                {
                    shp = shp.MakeEditable();
                    shpUID = ShapeExtensions.GetName(shp);
                    if (!_dicSelection.ContainsKey(shpUID))
                    {
                        _dicSelection.Add(shpUID, collectionCnt);
                    }
                }
            }
        }

        // Project lists 4 to 7 are cast to nodes. A node with no downstream links ends a branch,
        // and alignment starts from there.
        for (collectionCnt = 4; collectionCnt <= 7; collectionCnt++)
        {
            foreach (TObject collectObj in this.formMain.GetProject().Lists[collectionCnt].Values)
            {
                TNode nodeObj = (TNode)collectObj;
                if (nodeObj.NumDownLinks == 0)
                {
                    topLevelNodeList.Add(nodeObj);
                }
            }
        }

        // Every link attached to such a node is used as a starting point for the upstream walk.
        for (int i = 0; i < topLevelNodeList.Count; i++)
        {
            TNode nodeObj = topLevelNodeList[i];
            for (collectionCnt = 0; collectionCnt < nodeObj.Links.Count; collectionCnt++)
            {
                AlignUpstreamLinks(nodeObj.Links[collectionCnt]);
            }
        }

        // Node adjustment runs after all alignment, so it sees the final offsets in `_dicLinks`.
        if (this.chkAdjustNode.Checked)
        {
            AdjustNodes();
        }

        // `bufferLink.Comment` is the link ID set in `TryCreateLinkOffsets`.
        foreach (LinkOffsets bufferLink in _dicLinks.Values)
        {
            /// Either this feature deactivated 
            /// or ALL conduits selected or
            /// current conduit belong to users' selected list.
            if (_dicSelection.Count <= 0 || _dicSelection.ContainsKey(bufferLink.Comment))
            {
                AddConduitRow(bufferLink);
            }
        }

        // Links created in `AdjustNodes` are added without the selection filter.
        foreach (LinkOffsets extLink in _dicLinksEx.Values)
        {
            AddConduitRow(extLink);
        }

        // Conduits skipped because of their cross-section are listed with zero change and flag
        // 6423. Their rows use the raw offsets, because no alignment was done.
        for (collectionCnt = 0; collectionCnt < _lstLinksEx.Count; collectionCnt++)
        {
            LinkOffsets bufferLink = _lstLinksEx[collectionCnt];
            if (_dicSelection.Count <= 0 || _dicSelection.ContainsKey(bufferLink.Comment))
            {
                if (!_dicLinksEx.ContainsKey(bufferLink.Comment)
                    && !_dicLinks.ContainsKey(bufferLink.Comment))
                {
                    ListViewItem item = new ListViewItem(bufferLink.Comment);
                    item.SubItems.Add(bufferLink.UpstreamOffset.ToString());
                    item.SubItems.Add(System.Math.Round(bufferLink.UpstreamOffset, 3).ToString());
                    item.SubItems.Add("0");
                    item.SubItems.Add(bufferLink.DownstreamOffset.ToString());
                    item.SubItems.Add(System.Math.Round(bufferLink.DownstreamOffset, 3).ToString());
                    item.SubItems.Add("0");
                    item.SubItems.Add(Localizer2.GetLocalizedString("6423"));
                    this.gridConduits.Items.Add(item);

                    // Adding the link to `_dicLinks` stops a later duplicate in `_lstLinksEx` from
                    // producing a second row.
                    _dicLinks.Add(bufferLink.Comment, bufferLink);
                }
            }
        }

        // Problems are logged once, after the grid is filled.
        if (this._hasError)
        {
            string message = string.Format(Localizer2.GetLocalizedString("6415"), this._errCount) + this._sbError.ToString();
            formMain.WriteLogMessage(message, AppConstants.ApplicationTitle);
        }
    }

    /// <summary>
    /// Adds one conduit row: original, new and change for the inlet (columns 1 to 3) and for the
    /// outlet (columns 4 to 6), plus warning text. Changes are rounded to 3 places; for example, an
    /// original inlet of 1.2 and a new one of 1.45 gives 0.25.
    /// </summary>
    private void AddConduitRow(LinkOffsets offsets)
    {
        ListViewItem item = new ListViewItem(offsets.Comment);
        // Columns 1 and 4 come from `GetInletOffset` and `GetOutletOffset`. Columns 2 and 5 come
        // from the working offsets edited by alignment.
        item.SubItems.Add(offsets.GetInletOffset().ToString());
        item.SubItems.Add(System.Math.Round(offsets.UpstreamOffset, 3).ToString());
        double temp = System.Math.Round(offsets.UpstreamOffset - offsets.GetInletOffset(), 3);
        item.SubItems.Add(temp.ToString());
        item.SubItems.Add(offsets.GetOutletOffset().ToString());
        item.SubItems.Add(System.Math.Round(offsets.DownstreamOffset, 3).ToString());
        temp = System.Math.Round(offsets.DownstreamOffset - offsets.GetOutletOffset(), 3);
        item.SubItems.Add(temp.ToString());

        System.Text.StringBuilder errorBuilder = new System.Text.StringBuilder();
        // Head-end top check: the offset plus max depth (plus the head node's `Data[7]` value when
        // `hasTimeArray` is set) must not exceed `Length + Roughness`, the head node's `Data[7]`
        // and `Data[8]`. For example, an offset of 1.5 and depth 1.0 against 0 + 2.2 gives 2.5 >
        // 2.2, so message 6424 is added.
        if (hasTimeArray)
        {
            temp = offsets.UpstreamOffset + offsets.Length + offsets.Width;
        }
        else
        {
            temp = offsets.UpstreamOffset + offsets.Width;
        }

        if (temp > offsets.Length + offsets.Roughness)
        {
            errorBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("6424"),
                System.Math.Round(temp, 3), System.Math.Round(offsets.Length + offsets.Roughness, 3)));
        }

        // Head-end bottom check, which compares against the head node's `Data[7]`.
        if (hasTimeArray)
        {
            temp = offsets.Length + offsets.UpstreamOffset;
        }
        else
        {
            temp = offsets.UpstreamOffset;
        }

        //Starting point of conduit height, not lower than node's invert elev.
        if (temp < offsets.Length)
        {
            errorBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("6425"),
                System.Math.Round(temp, 3), offsets.Length));
        }

        // If tail node is not an outfall. (Note: an outfall node does not have max depth)
        if (offsets.IsEnabled == false)
        {
            // The tail-end top check mirrors the head check, using `Diameter` and `Slope` from the
            // tail node.
            if (hasTimeArray)
            {
                temp = offsets.DownstreamOffset + offsets.Diameter + offsets.Width;
            } else
            {
                temp = offsets.DownstreamOffset  + offsets.Width;
            }
            if (temp > offsets.Diameter + offsets.Slope)
            {
                errorBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("6426"),
                    System.Math.Round(temp, 3), System.Math.Round(offsets.Diameter + offsets.Slope, 3)));
            }
        }

        // Tail-end bottom check, which compares against the tail node's `Data[7]`.
        if (hasTimeArray)
        {
            temp = offsets.Diameter + offsets.DownstreamOffset;
        } else
        {
            temp = offsets.DownstreamOffset;
        }

        if (temp < offsets.Diameter)
        {
            errorBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("6427"),
                System.Math.Round(temp, 3), offsets.Diameter));
        }

        // All failed checks go into column 7, one message per line. The cell is empty when every
        // check passes.
        item.SubItems.Add(errorBuilder.ToString());

        this.gridConduits.Items.Add(item);
    }

    /// <summary>
    /// Walks upstream from one starting link, breadth first. Each queued pair holds a downstream
    /// link and one link entering that link's head node. Each pair is aligned and the walk then
    /// goes on from the entering link's own head node, so one outlet reaches its whole upstream
    /// tree.
    /// </summary>
    private void AlignUpstreamLinks(TLink thisLink)
    {
        TNode nextNode;
        TLink tmpLink, theDLink;
        int tmpCnt;

        Queue<TLink> theDStreamLinkList = new Queue<TLink>();
        Queue<TLink> theUStreamLinkList = new Queue<TLink>();
        HashSet<Tuple<TLink, TLink>> visitedPairs = new HashSet<Tuple<TLink, TLink>>();

        theUStreamLinkList.Clear();
        tmpLink = thisLink;
        if (tmpLink == null)
        {
            return;
        }

        // Node1 is the link's upstream end. The walk stops here, with an error, if that node is
        // missing.
        nextNode = this.formMain.GetProject().GetNodeById(tmpLink.Node1);
        if (nextNode == null)
        {
            AddError(Localizer2.GetLocalizedString("6428") + tmpLink.ID);
            return;
        }

        // A link whose Node2 is this node flows into it. The two parallel queues keep each such
        // link paired with the link it drains into.
        for (tmpCnt = 0; tmpCnt < nextNode.Links.Count; tmpCnt++)
        {
            if (nextNode.Links[tmpCnt].Node2 == nextNode.ID)   //Link's incoming ID
            {
                theDStreamLinkList.Enqueue(nextNode.Links[tmpCnt]);
                theUStreamLinkList.Enqueue(tmpLink);
            }
        }

        // Pairs are handled in order of distance from the outlet. A link is therefore aligned to
        // its downstream neighbour after that neighbour's offsets have been updated, and shifts
        // carry upstream.
        while (theDStreamLinkList.Count > 0)
        {
            tmpLink = theUStreamLinkList.Dequeue();
            theDLink = theDStreamLinkList.Dequeue();
            // Looped networks could queue the same pair forever; a pair already seen is skipped.
            if (!visitedPairs.Add(Tuple.Create(tmpLink, theDLink)))
            {
                continue;
            }
            // Only pairs of two type-8 links (conduits) are aligned. The walk still passes through
            // other link types.
            if (tmpLink.ObjType == 8 && theDLink.ObjType == 8)
            {
                AlignLinks(tmpLink, theDLink);
            }
            nextNode = this.formMain.GetProject().GetNodeById(theDLink.Node1);
            if (nextNode == null)
            {
                AddError(Localizer2.GetLocalizedString("6428") + theDLink.ID);
            }
            else
            {
                // A link whose two ends are the same node is reported and not expanded, which
                // would otherwise queue it again from its own node.
                if (theDLink.Node1 == theDLink.Node2)
                {
                    AddError(string.Format(Localizer2.GetLocalizedString("6429"), theDLink.ID, theDLink.Node2));
                }
                else
                {
                    for (tmpCnt = 0; tmpCnt < nextNode.Links.Count; tmpCnt++)
                    {
                        if (nextNode.Links[tmpCnt].Node2 == nextNode.ID)
                        {
                            theDStreamLinkList.Enqueue(nextNode.Links[tmpCnt]);
                            theUStreamLinkList.Enqueue(theDLink);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves the upstream link's outlet so its top meets the top of the downstream link's inlet at
    /// their shared node. The downstream link is `nodeLink`, the upstream one is `nextLink`.
    /// </summary>
    private void AlignLinks(TLink nodeLink, TLink nextLink)
    {
        LinkOffsets upperTLink;
        LinkOffsets lowerTLink;

        // With a selection active, only selected upstream links are moved. The downstream
        // reference link may itself be unselected.
        if ((_dicSelection.Count > 0) && !_dicSelection.ContainsKey(nextLink.ID))
        {
            return;
        }
        // Cached entries are reused so earlier shifts hold. If either link cannot be turned into
        // offsets, nothing moves, though an entry already created for the other link stays cached.
        if (_dicLinks.ContainsKey(nodeLink.ID))
        {
            _dicLinks.TryGetValue(nodeLink.ID, out lowerTLink);
        }
        else
        {
            if (!TryCreateLinkOffsets(nodeLink, out lowerTLink))
            {
                return;
            }
            _dicLinks.Add(nodeLink.ID, lowerTLink);
        }

        if (_dicLinks.ContainsKey(nextLink.ID))
        {
            _dicLinks.TryGetValue(nextLink.ID, out upperTLink);
        }
        else
        {
            if (!TryCreateLinkOffsets(nextLink, out upperTLink))
            {
                return;
            }
            _dicLinks.Add(nextLink.ID, upperTLink);
        }

        // Top of the downstream link at its inlet: inlet offset plus max depth, plus the head
        // node's `Data[7]` value when `hasTimeArray` is set.
        double upperVal;
        if (hasTimeArray)
        {
            upperVal = lowerTLink.Length + lowerTLink.UpstreamOffset + lowerTLink.Width;
        }
        else
        {
            upperVal = lowerTLink.UpstreamOffset + lowerTLink.Width;
        }

        // Top of the upstream link at its outlet, worked out the same way from its outlet offset
        // and its tail node, which is the same shared node.
        double lowerVal;
        if (hasTimeArray)
        {
            lowerVal = upperTLink.Diameter + upperTLink.DownstreamOffset + upperTLink.Width;
        } else
        {
            lowerVal = upperTLink.DownstreamOffset + upperTLink.Width;
        }

        // For example, a downstream inlet of 1.0 with depth 0.6 has a top of 1.6, and an upstream
        // outlet of 0.5 with depth 0.9 has a top of 1.4. The delta is 0.2, which moves the outlet
        // to 0.7 so both tops are 1.6. A negative delta lowers the outlet.
        double deltaVal = upperVal - lowerVal;

        upperTLink.DownstreamOffset = upperTLink.DownstreamOffset + deltaVal;

        // Moving the inlet by the same delta keeps the drop across the conduit, and so its slope.
        // Otherwise only the outlet end moves.
        if (chkPreserveSlope.Checked)
        {
            upperTLink.UpstreamOffset = upperTLink.UpstreamOffset + deltaVal;
        }
        return;
    }

    /// <summary>
    /// Builds working offsets for a type-8 link from its own data and its end nodes. It returns
    /// false for other types, for missing end nodes (an error is logged) and for links whose
    /// cross-section record is active. When node adjustment is on, it also records qualifying end
    /// nodes.
    /// </summary>
    private bool TryCreateLinkOffsets(TLink link, out LinkOffsets offsets)
    {
        offsets = new LinkOffsets();
        if (link.ObjType != 8)
        {
            return false;
        }

        offsets.Comment = link.ID;
        offsets.LoadOffsets(hasTimeArray, link, this.formMain.GetProject());

        // Links with an active cross-section record go to `_lstLinksEx` and are left out of
        // alignment.
        ImportRecord xsect = FormXsect.FindShapeRecord(link.Data[16]);
        if (xsect != null && xsect.isActive)
        {
            _lstLinksEx.Add(offsets);
            return false;
        }

        // Width is the link's max depth. Length and Roughness are the head node's `Data[7]` and
        // `Data[8]`; Diameter and Slope are the tail node's.
        offsets.Width = link.GetMaxDepth();
        TNode headNode = this.formMain.GetProject().GetNodeById(link.Node1);
        if (headNode == null)
        {
            AddError(Localizer2.GetLocalizedString("6428") + link.ID);
            return false;
        }
        offsets.Length = System.Convert.ToDouble(headNode.Data[7]);
        // Type-5 nodes get 0 instead of their `Data[8]`; the comment in `AddConduitRow` notes that
        // an outfall has no max depth.
        if (headNode.ObjType != 5)
        {
            offsets.Roughness = System.Convert.ToDouble(headNode.Data[8]);
        }
        else
        {
            offsets.Roughness = 0;   //set to 0.
        }

        TNode tailNode = this.formMain.GetProject().GetNodeById(link.Node2);
        if (tailNode == null)
        {
            AddError(Localizer2.GetLocalizedString("1319") + link.ID);
            return false;
        }
        offsets.Diameter = System.Convert.ToDouble(tailNode.Data[7]);
        if (tailNode.ObjType != 5)
        {
            offsets.Slope = System.Convert.ToDouble(tailNode.Data[8]);
        }
        else
        {
            offsets.Slope = 0;   //set to 0.
        }

        // `IsEnabled` marks a type-5 tail node, and `AddConduitRow` skips the tail top check for
        // it.
        offsets.IsEnabled = tailNode.ObjType == 5;

        // Only end nodes of type 4 or 6 are collected for adjustment, each once.
        if (this.chkAdjustNode.Checked)
        {
            if (headNode.ObjType == 4 || headNode.ObjType == 6)
            {
                if (!_dicNode.ContainsKey(headNode.ID))
                {
                    _dicNode.Add(headNode.ID, headNode);
                }
            }

            if (tailNode.ObjType == 4 || tailNode.ObjType == 6)
            {
                if (!_dicNode.ContainsKey(tailNode.ID))
                {
                    _dicNode.Add(tailNode.ID, tailNode);
                }
            }
        }
        return true;
    }

    /// <summary>
    /// For each collected node, finds the lowest offset among its conduit ends, moves the node
    /// invert by that amount and adds a node grid row. When `HasValidConduits` is true, it also
    /// lowers those conduit offsets by the same amount so they stay at the same elevation.
    /// </summary>
    void AdjustNodes()
    {
        int num;
        double currentVal, valLink, depth;
        TNode nodeObj;
        TLink linkObj;
        LinkOffsets offsets;

        double val4, num8;
        ListViewItem item;
        TGIS_Shape shape;
        ProgressCounter progressHandler = new ProgressCounter(Localizer2.GetLocalizedString("6430"), this._dicNode.Count, false);
        bool isSurcharged = formMain.HasValidConduits();

        foreach (KeyValuePair<string, TNode> pair in _dicNode)
        {
            nodeObj = pair.Value;
            // Nodes of type 7 or 5 are passed over, and the progress counter only advances for
            // nodes that are processed.
            if (nodeObj.ObjType != 7 && nodeObj.ObjType != 5)
            {
                currentVal = System.Convert.ToDouble(nodeObj.Data[7]);
                // 10000 is a start value that any real conduit end replaces as the minimum.
                depth = 10000.0;

                for (num = 0; num < nodeObj.Links.Count; num++)
                {
                    linkObj = nodeObj.Links[num];
                    if (linkObj.ObjType == 8)
                    {
                        // If the node is the link's Node2, the outlet end sits here; otherwise the
                        // inlet end does. Offsets come from the aligned cache, or from link
                        // `Data[8]` and `Data[7]` for links that were not aligned.
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(linkObj.Node2, nodeObj.ID))
                        {
                            if (this._dicLinks.ContainsKey(linkObj.ID))
                            {
                                _dicLinks.TryGetValue(linkObj.ID, out offsets);
                                valLink = offsets.DownstreamOffset;
                            }
                            else
                            {
                                valLink = AppHelpers.ParseDoubleOrZero(linkObj.Data[8]);
                            }
                        }
                        else
                        {
                            if (_dicLinks.ContainsKey(linkObj.ID))
                            {
                                _dicLinks.TryGetValue(linkObj.ID, out offsets);
                                valLink = offsets.UpstreamOffset;
                            }
                            else
                            {
                                valLink = AppHelpers.ParseDoubleOrZero(linkObj.Data[7]);
                            }
                        }

                        // When `HasValidConduits` is false, the node's `Data[7]` value is
                        // subtracted and the result rounded to 4 places before the comparison;
                        // otherwise the value is compared as it is.
                        if (!isSurcharged)
                        {
                            valLink = System.Math.Round((valLink - currentVal), 4);
                        }
                        if (valLink < depth)
                        {
                            depth = valLink;
                        }
                    }
                }
                // A node whose lowest end is already at 0 needs no change and gets no row.
                if (depth != 0)
                {
                    item = new ListViewItem(nodeObj.ID);
                    
                    // Column 1 shows a type label: display label 1 for type 4 and label 3 for
                    // every other type.
                    if (nodeObj.ObjType == 4)
                    {
                        item.SubItems.Add(AppConstants.DisplayLabels()[1]);
                    }
                    else
                    {
                        item.SubItems.Add(AppConstants.DisplayLabels()[3]);
                    }

                    // For example, with `Data[7]` = 100.0 and conduit ends at 0.3 and 0.5, the
                    // depth is 0.3. Column 2 is 100, column 3 is 100.3 and column 4 is 0.3.
                    val4 = currentVal + depth;
                    valLink = System.Math.Round((currentVal + depth), 3);

                    item.SubItems.Add(currentVal.ToString());
                    item.SubItems.Add(valLink.ToString());
                    item.SubItems.Add(System.Math.Round((valLink - currentVal), 3).ToString());
                    // Keep-rim: column 5 is the node's `Data[8]` and column 6 is the RimElev field
                    // minus the new invert, rounded to 3 places. For example, a rim of 103.0 and
                    // an invert of 100.3 give 2.7.
                    if (this.chkKeepRim.Checked)
                    {
                        if (nodeObj.ObjType == 4)
                        {
                            item.SubItems.Add(nodeObj.Data[8]);
                        }
                        else
                        {
                            item.SubItems.Add(nodeObj.Data[8]);
                        }
                        shape = nodeObj.GetShape();
                        num8 = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "RimElev"));
                        valLink = (System.Math.Round((num8 - val4), 3));

                        // A rim at or below the new invert records 0 and adds a warning in an
                        // extra column.
                        if (valLink <= 0)
                        {
                            item.SubItems.Add("0");
                            item.SubItems.Add(Localizer2.GetLocalizedString("6431"));
                        }
                        else
                        {
                            item.SubItems.Add(valLink.ToString());
                        }
                    }
                    else
                    {
                        // Without keep-rim, column 5 is the current RimElev field and column 6 is
                        // the new invert plus `Data[8]`, so the rim moves with the invert.
                        if (nodeObj.ObjType == 4)
                        {
                            valLink = AppHelpers.ParseDoubleOrZero(nodeObj.Data[8]);
                        }
                        else
                        {
                            valLink = AppHelpers.ParseDoubleOrZero(nodeObj.Data[8]);
                        }
                        num8 = (System.Math.Round((val4 + valLink), 3));
                        shape = nodeObj.GetShape();
                        item.SubItems.Add(AppHelpers.GetShapeFieldString(shape, "RimElev"));
                        item.SubItems.Add(num8.ToString());
                    }
                    this.gridNodes.Items.Add(item);

                    // Each conduit end at the node is lowered by the depth. In the example above,
                    // offsets of 0.3 and 0.5 become 0.0 and 0.2, so the lowest conduit sits on the
                    // raised invert.
                    if (isSurcharged)
                    {
                        for (num = 0; num < nodeObj.Links.Count; num++)
                        {
                            linkObj = nodeObj.Links[num];
                            if (linkObj.ObjType == 8)
                            {
                                if (this._dicLinks.ContainsKey(linkObj.ID))
                                {
                                    _dicLinks.TryGetValue(linkObj.ID, out offsets);
                                }
                                else if (_dicLinksEx.ContainsKey(linkObj.ID))
                                {
                                    _dicLinksEx.TryGetValue(linkObj.ID, out offsets);
                                }
                                else
                                {
                                    // Links not yet cached are built here the same way as in
                                    // `TryCreateLinkOffsets`, but without the cross-section check.
                                    // They are stored in `_dicLinksEx` only when both end nodes
                                    // are found.
                                    offsets = new LinkOffsets();
                                    offsets.Comment = linkObj.ID;
                                    offsets.LoadOffsets(isSurcharged, linkObj, this.formMain.GetProject());
                                    offsets.Width = linkObj.GetMaxDepth();
                                    TNode node2 = this.formMain.GetProject().GetNodeById(linkObj.Node1);
                                    if (node2 == null)
                                    {
                                        AddError(Localizer2.GetLocalizedString("6428") + linkObj.ID);
                                    }
                                    else
                                    {
                                        offsets.Length = System.Convert.ToDouble(node2.Data[7]);
                                        if (node2.ObjType != 5)
                                        {
                                            offsets.Roughness = System.Convert.ToDouble(node2.Data[8]);
                                        }
                                        else
                                        {
                                            offsets.Roughness = 0;
                                        }
                                        TNode node3 = this.formMain.GetProject().GetNodeById(linkObj.Node2);
                                        if (node3 == null)
                                        {
                                            AddError(Localizer2.GetLocalizedString("1319") + linkObj.ID);
                                        }
                                        else
                                        {
                                            offsets.Diameter = System.Convert.ToDouble(node3.Data[7]);
                                            if (node3.ObjType != 5)
                                            {
                                                offsets.Slope = System.Convert.ToDouble(node3.Data[8]);
                                            }
                                            else
                                            {
                                                offsets.Slope = 0;
                                            }
                                            offsets.IsEnabled = node3.ObjType == 5;
                                            _dicLinksEx.Add(linkObj.ID, offsets);
                                        }
                                    }
                                }
                                // The depth is taken from the end that touches this node, matched
                                // by Node2 as above.
                                if (AppHelpers.EqualsIgnoreCaseTrimmed(linkObj.Node2, nodeObj.ID))
                                {
                                    offsets.DownstreamOffset = offsets.DownstreamOffset - depth;
                                }
                                else
                                {
                                    offsets.UpstreamOffset = offsets.UpstreamOffset - depth;
                                }
                            }
                        }
                    }
                }
                // One step per processed node, against a total of `_dicNode.Count`.
                progressHandler.Increment(0);
            }
        }
        progressHandler.Finish();
    }

    /// <summary>
    /// Writes each node row back to its shape: column 3 becomes InvertElev, and a rim-related value
    /// goes to either Depth or RimElev. It does nothing when the node grid was never built or is
    /// empty.
    /// </summary>
    void ApplyNodeChanges()
    {
        if (this.gridNodes != null)
        {
            if (this.gridNodes.Items.Count != 0)
            {
                int layerIndex;
                for (int i = 0; i < this.gridNodes.Items.Count; i++)
                {
                    TGIS_Shape shape;
                    string text2;
                    string nodeName = this.gridNodes.Items[i].SubItems[0].Text;
                    shape = this.formMain.gclass27_0.method_61(nodeName);
                    if (shape != null)
                    {
                        shape = shape.MakeEditable();
                        layerIndex = this.formMain.GetLayerNameIndex(shape.Layer.Name);
                        string text3;
                        double num9, inputHeight;
                        // Column 3 is the new invert, rounded to 3 places in `AdjustNodes`.
                        double invert = AppHelpers.ParseDoubleOrZero(this.gridNodes.Items[i].SubItems[3].Text);
                        // With keep-rim, column 6 is rim minus invert, so adding the invert gives
                        // the rim back; for example, 100.3 + 2.7 = 103.0. Without it, column 6 is
                        // already the new rim.
                        if (this.chkKeepRim.Checked)
                        {
                            inputHeight = (invert + AppHelpers.ParseDoubleOrZero(this.gridNodes.Items[i].SubItems[6].Text));
                        }
                        else
                        {
                            inputHeight = AppHelpers.ParseDoubleOrZero(this.gridNodes.Items[i].SubItems[6].Text);
                        }
                        // Depth layers store rim minus invert (2.7 in the example), while the
                        // others store the rim itself.
                        if (this.formMain.ShowNotes && layerIndex != 2)
                        {
                            text2 = "Depth";
                            num9 = inputHeight - invert;
                            text3 = string.Empty + System.Math.Round(num9, 3).ToString();
                        }
                        else
                        {
                            text2 = "RimElev";
                            text3 = string.Empty + System.Math.Round(inputHeight, 3).ToString();
                        }
                        // The invert is written as the grid text, and the rim or depth as a value
                        // rounded to 3 places.
                        this.formMain.SetShapeAttribute(shape, "InvertElev", this.gridNodes.Items[i].SubItems[3].Text, false, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "InvertElev"), false);
                        this.formMain.SetShapeAttribute(shape, text2, text3, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, text2), false);
                    }
                }
                // Runs once after all node writes, and only when there were rows.
                this.formMain.HydraulicPanel.ResetAllGroups();
                return;
            }
        }
    }

    /// <summary>
    /// Standard designer dispose of the component container before the base form dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. The results panel starts off to the right of the options and is moved to
    /// the top left after analysis. Keep-rim starts checked, Ctrl+A is bound to the select-all
    /// command, and the client size set here is replaced in the constructor.
    /// </summary>
    private void InitializeComponent()
    {
        this.pnlResults = new System.Windows.Forms.Panel();
        this.chkShowProfile = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.gridConduits = new Nevron.UI.WinForm.Controls.NListView();
        this.chkCenterSelection = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.lblResults = new System.Windows.Forms.Label();
        this.btnReport = new Nevron.UI.WinForm.Controls.NButton();
        this.btnCopy = new Nevron.UI.WinForm.Controls.NButton();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
        this.chkSelectedOnly = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.lblTitle = new System.Windows.Forms.Label();
        this.chkPreserveSlope = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.lblNote = new System.Windows.Forms.Label();
        this._aContextMenuOptions = new TimedContextMenu();
        this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.chkAdjustNode = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.chkKeepRim = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.pnlResults.SuspendLayout();
        this.SuspendLayout();
        // 
        // pnlResults
        // 
        this.pnlResults.Controls.Add(this.chkShowProfile);
        this.pnlResults.Controls.Add(this.gridConduits);
        this.pnlResults.Controls.Add(this.chkCenterSelection);
        this.pnlResults.Controls.Add(this.lblResults);
        this.pnlResults.Location = new System.Drawing.Point(496, 12);
        this.pnlResults.Name = "pnlResults";
        this.pnlResults.Size = new System.Drawing.Size(788, 512);
        this.pnlResults.TabIndex = 68;
        // 
        // chkShowProfile
        // 
        this.chkShowProfile.ButtonProperties.BorderOffset = 2;
        this.chkShowProfile.Location = new System.Drawing.Point(675, 1);
        this.chkShowProfile.Name = "chkShowProfile";
        this.chkShowProfile.Size = new System.Drawing.Size(112, 17);
        this.chkShowProfile.TabIndex = 73;
        this.chkShowProfile.Text = "Show profile";
        // 
        // gridConduits
        // 
        this.gridConduits.AlternateRowColorBackColor = System.Drawing.Color.Empty;
        this.gridConduits.AlternateRows = true;
        this.gridConduits.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
        this.gridConduits.ForeColor = System.Drawing.Color.Red;
        this.gridConduits.FullRowSelect = true;
        this.gridConduits.GridLines = true;
        this.gridConduits.HeaderHeight = 32;
        this.gridConduits.HideSelection = false;
        this.gridConduits.Location = new System.Drawing.Point(2, 50);
        this.gridConduits.Name = "gridConduits";
        this.gridConduits.Size = new System.Drawing.Size(783, 462);
        this.gridConduits.TabIndex = 8;
        this.gridConduits.UseCompatibleStateImageBehavior = false;
        this.gridConduits.View = System.Windows.Forms.View.Details;
        // 
        // chkCenterSelection
        // 
        this.chkCenterSelection.ButtonProperties.BorderOffset = 2;
        this.chkCenterSelection.Location = new System.Drawing.Point(675, 20);
        this.chkCenterSelection.Name = "chkCenterSelection";
        this.chkCenterSelection.Size = new System.Drawing.Size(107, 17);
        this.chkCenterSelection.TabIndex = 3;
        this.chkCenterSelection.Text = "Center selection";
        // 
        // lblResults
        // 
        this.lblResults.AutoSize = true;
        this.lblResults.Location = new System.Drawing.Point(5, 5);
        this.lblResults.Name = "lblResults";
        this.lblResults.Size = new System.Drawing.Size(29, 13);
        this.lblResults.TabIndex = 53;
        this.lblResults.Text = "label";
        // 
        // btnReport
        // 
        this.btnReport.Location = new System.Drawing.Point(561, 535);
        this.btnReport.Name = "btnReport";
        this.btnReport.Size = new System.Drawing.Size(75, 23);
        this.btnReport.TabIndex = 7;
        this.btnReport.Text = "Report";
        // 
        // btnCopy
        // 
        this.btnCopy.Location = new System.Drawing.Point(480, 535);
        this.btnCopy.Name = "btnCopy";
        this.btnCopy.Size = new System.Drawing.Size(75, 23);
        this.btnCopy.TabIndex = 6;
        this.btnCopy.Text = "Copy";
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(360, 217);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 9;
        this.btnCancel.Text = "&Cancel";
        // 
        // btnOK
        // 
        this.btnOK.Location = new System.Drawing.Point(279, 217);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new System.Drawing.Size(75, 23);
        this.btnOK.TabIndex = 8;
        this.btnOK.Text = "&Analyze...";
        // 
        // chkSelectedOnly
        // 
        this.chkSelectedOnly.ButtonProperties.BorderOffset = 2;
        this.chkSelectedOnly.Location = new System.Drawing.Point(28, 193);
        this.chkSelectedOnly.Name = "chkSelectedOnly";
        this.chkSelectedOnly.Size = new System.Drawing.Size(176, 18);
        this.chkSelectedOnly.TabIndex = 4;
        this.chkSelectedOnly.Text = "Selected conduits only";
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblTitle.Location = new System.Drawing.Point(25, 19);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(125, 13);
        this.lblTitle.TabIndex = 72;
        this.lblTitle.Text = "Align conduit crowns";
        // 
        // chkPreserveSlope
        // 
        this.chkPreserveSlope.ButtonProperties.BorderOffset = 2;
        this.chkPreserveSlope.Location = new System.Drawing.Point(28, 113);
        this.chkPreserveSlope.Name = "chkPreserveSlope";
        this.chkPreserveSlope.Size = new System.Drawing.Size(176, 18);
        this.chkPreserveSlope.TabIndex = 1;
        this.chkPreserveSlope.Text = "Preserve conduit slope";
        // 
        // lblNote
        // 
        this.lblNote.AutoSize = true;
        this.lblNote.Location = new System.Drawing.Point(25, 39);
        this.lblNote.Name = "lblNote";
        this.lblNote.Size = new System.Drawing.Size(65, 13);
        this.lblNote.TabIndex = 71;
        this.lblNote.Text = "place holder";
        // 
        // _aContextMenuOptions
        // 
        this._aContextMenuOptions.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
        this.optionsPopupCommand});
        this._aContextMenuOptions.MenuOptions.ColumnOnLeft = false;
        // 
        // optionsPopupCommand
        // 
        this.optionsPopupCommand.Properties.Shortcut = new Nevron.UI.WinForm.Controls.NShortcut(System.Windows.Forms.Keys.A, System.Windows.Forms.Keys.Control);
        this.optionsPopupCommand.Properties.Text = "Select All";
        // 
        // chkAdjustNode
        // 
        this.chkAdjustNode.ButtonProperties.BorderOffset = 2;
        this.chkAdjustNode.Location = new System.Drawing.Point(28, 137);
        this.chkAdjustNode.Name = "chkAdjustNode";
        this.chkAdjustNode.Size = new System.Drawing.Size(407, 18);
        this.chkAdjustNode.TabIndex = 2;
        this.chkAdjustNode.Text = "Adjust node invert elevations to match lowest connected conduit";
        // 
        // chkKeepRim
        // 
        this.chkKeepRim.ButtonProperties.BorderOffset = 2;
        this.chkKeepRim.Checked = true;
        this.chkKeepRim.CheckState = System.Windows.Forms.CheckState.Checked;
        this.chkKeepRim.Location = new System.Drawing.Point(69, 161);
        this.chkKeepRim.Name = "chkKeepRim";
        this.chkKeepRim.Size = new System.Drawing.Size(366, 16);
        this.chkKeepRim.TabIndex = 3;
        this.chkKeepRim.Text = "Preserve node rim elevations";
        // 
        // FormAlignConduit
        // 
        this.AcceptButton = this.btnOK;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new System.Drawing.Size(1349, 567);
        this.Controls.Add(this.chkAdjustNode);
        this.Controls.Add(this.chkKeepRim);
        this.Controls.Add(this.chkSelectedOnly);
        this.Controls.Add(this.lblTitle);
        this.Controls.Add(this.chkPreserveSlope);
        this.Controls.Add(this.lblNote);
        this.Controls.Add(this.btnReport);
        this.Controls.Add(this.pnlResults);
        this.Controls.Add(this.btnCopy);
        this.Controls.Add(this.btnOK);
        this.Controls.Add(this.btnCancel);
        this.Name = "FormAlignConduit";
        this.pnlResults.ResumeLayout(false);
        this.pnlResults.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
