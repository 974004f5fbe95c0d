/*
 * Shows the main form's project scenarios in a grid, one row per scenario, and lets the user
 * choose which ones a view uses, recolor them, rename them and, in one style, pick a graph point
 * marker. The ScenarioFillStyle passed to the constructor sets the column layout and which
 * scenario flag a check box writes: ShowFooter, ShowHeader or IsDirty. It also decides which view
 * is refreshed afterwards: the main graph, the hydraulic panel or the summary form. RefreshGrid
 * has to run first, because it sets formMain, and every handler and the background file check read
 * that field. StartFileCheck then tests each scenario's InputPath off the UI thread, and if any
 * file is missing the grid is rebuilt without those rows. Each row's Tag holds the ProjectScenario
 * itself, so the handlers never assume that a row index matches a list index.
 */
using Gigasoft.ProEssentials.Enums;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// Hosted inside the NPopup passed to the constructor, which is kept in the inherited popup field;
/// ClosePopup and Title also come from the MyPopup base.
/// </summary>
public class ScenarioProperties : MyPopup
{
    internal const int DefaultIconSize = 20;

    /// <summary>
    /// Upper limit on the client height that RefreshGrid computes; rows beyond it are reached by
    /// scrolling the grid, whose scroll bars are turned on there.
    /// </summary>
    private const int MaxClientHeight = 570;

    /// <summary>
    /// Holds one entry per scenario in gclass1_0.list_0, at the same index, true when that
    /// scenario's InputPath existed at the last file check. It is null until the first check
    /// completes, and then RefreshGrid shows every scenario.
    /// </summary>
    private bool[] fileExists;

    private FormMain formMain;

    /// <summary>
    /// The open point-type picker, kept so the gallery click handler can close and dispose it; null
    /// when no picker is open.
    /// </summary>
    private NPopup pointTypePopup;

    private BackgroundWorker fileCheckWorker;

    /// <summary>
    /// Set once in the constructor and never changed; every choice of column layout, scenario flag
    /// and view to refresh branches on it.
    /// </summary>
    private ScenarioFillStyle fillStyle;

    private FormSummary formSummary;

    /// <summary>
    /// Created only for the Value1 style, on the first RefreshGrid call where HydraulicPanel
    /// exists, and it mirrors HydraulicPanel.bool_22. In other styles it stays null, and the sizing
    /// and layout code tests for that.
    /// </summary>
    private NCheckBox optionCheckBox;

    private ScrollableDataGridView grid;

    /// <summary>
    /// Position of the check-box column: 0 in Value3, which has no color column, 1 in the default
    /// style and Value1, and 2 in Value2, where the point column comes first. RefreshGrid expects
    /// the name column and the read-only column at +1 and +2.
    /// </summary>
    private int checkColumnIndex;

    private int nameColumnIndex;

    private string selectAllText;

    private string deselectAllText;

    /// <summary>
    /// Its parity drives the Select all button. An odd count means the last action checked every
    /// row, so the button now offers to uncheck. RefreshGrid resets it to 0 or 1 to match the rows
    /// it loads.
    /// </summary>
    private int selectAllClicks;

    /// <summary>
    /// Set by UpdateScenarioButton. When true, btnScenario does nothing but warn unless at least
    /// one row is checked. It stays false until that method runs.
    /// </summary>
    private bool requireSelection;

    private System.ComponentModel.IContainer components;

    private NButton btnClose;

    private NButton btnScenario;

    private NButton btnSelectAll;

    /// <summary>
    /// Builds the grid columns in a fixed order that every other method depends on, and wires the
    /// events. It adds no rows; RefreshGrid fills them.
    /// </summary>
    public ScenarioProperties(NPopup popupHost, ScenarioFillStyle style, FormSummary summary)
    {
        base.HelpIndex = 195;
        // Keeping the host lets RefreshGrid resize the popup together with this control.
        this.popup = popupHost;
        if (popupHost != null)
        {
            popupHost.AcceptKey = Keys.None;
        }
        this.fillStyle = style;
        this.formSummary = summary;
        this.InitializeComponent_1();
        this.Title = Localizer2.GetLocalizedString("5072");
        this.btnClose.Text = Localizer2.GetLocalizedString("168");
        this.selectAllText = Localizer2.GetLocalizedString("13");
        this.deselectAllText = Localizer2.GetLocalizedString("36");
        // Widens Select all only when the localized label plus 8 px of padding does not fit, so a
        // short label never shrinks the button.
        int neededWidth = AppHelpers.MeasureTextWidth(this.selectAllText, this.btnSelectAll.Font) + 8;
        if (neededWidth > this.btnSelectAll.Width)
        {
            this.btnSelectAll.Width = neededWidth;
        }
        base.BackColor = NUIManager.Palette.Control;
        FormMain.ApplyButtonTheme(this);
        // Only this class can start the worker, through StartFileCheck; its result reaches
        // fileCheckWorker_RunWorkerCompleted.
        this.fileCheckWorker = new BackgroundWorker();
        this.fileCheckWorker.WorkerSupportsCancellation = true;
        this.fileCheckWorker.DoWork += this.fileCheckWorker_DoWork;
        this.fileCheckWorker.RunWorkerCompleted += this.fileCheckWorker_RunWorkerCompleted;
        this.btnScenario.Click += this.btnScenario_Click;
        this.CreateGrid();
        // Every style except Value3 gets the color column first, at index 0, so Value3 rows begin
        // with the check box.
        if (this.fillStyle != ScenarioFillStyle.Value3)
        {
            ScenarioProperties.AddButtonColumn(this.grid);
        }
        // Only Value2 adds the point-type column, at index 1. Its PointButtonCell template is how
        // grid_CellContentClick tells it apart from the color column.
        if (this.fillStyle == ScenarioFillStyle.Value2)
        {
            DataGridViewButtonColumn dataGridViewButtonColumn = new DataGridViewButtonColumn();
            dataGridViewButtonColumn.HeaderText = Localizer2.GetLocalizedString("869");
            dataGridViewButtonColumn.Name = "col1.1";
            dataGridViewButtonColumn.Text = string.Empty;
            dataGridViewButtonColumn.FlatStyle = FlatStyle.System;
            dataGridViewButtonColumn.UseColumnTextForButtonValue = false;
            dataGridViewButtonColumn.CellTemplate = new PointButtonCell();
            this.grid.Columns.Add(dataGridViewButtonColumn);
        }
        // Read before the column is added, so the value equals the new column's position: 0, 1 or
        // 2 depending on the columns added above.
        this.checkColumnIndex = this.grid.Columns.Count;
        ScenarioProperties.AddCheckBoxColumn(this.grid);
        this.nameColumnIndex = this.grid.Columns.Count;
        ScenarioProperties.AddTextColumn(this.grid);
        // A read-only last column painted in the control color. RefreshGrid fills it from the
        // scenario's gclass1_0.string_124 and uses string_108 as its tooltip.
        DataGridViewTextBoxColumn dataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
        dataGridViewTextBoxColumn.HeaderText = Localizer2.GetLocalizedString("8652");
        dataGridViewTextBoxColumn.Name = "col4";
        dataGridViewTextBoxColumn.ReadOnly = true;
        dataGridViewTextBoxColumn.DefaultCellStyle.BackColor = NUIManager.Palette.Control;
        dataGridViewTextBoxColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
        dataGridViewTextBoxColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
        this.grid.Columns.Add(dataGridViewTextBoxColumn);
        this.grid.BringToFront();
        this.grid.CellContentClick += this.grid_CellContentClick;
        this.grid.CellEndEdit += this.grid_CellEndEdit;
        // Resize places the buttons and stretches the grid; it runs whenever RefreshGrid changes
        // ClientSize.
        base.Resize += this.ScenarioProperties_Resize;
        this.btnSelectAll.Click += this.btnSelectAll_Click;
        // Starts in select mode, so the first click checks every row.
        this.selectAllClicks = 0;
    }

    /// <summary>
    /// Each click flips the action. Click 1 gives a count of 1, which is odd, so all rows are
    /// checked; click 2 gives 2 and unchecks them; click 3 checks them again.
    /// </summary>
    private void btnSelectAll_Click(object sender, EventArgs e)
    {
        this.selectAllClicks++;
        bool check = this.selectAllClicks % 2 == 1;
        this.SetAllChecked(check);
    }

    /// <summary>
    /// Writes one value into every row's check cell and into the scenario flag that belongs to the
    /// fill style, then refreshes the target view once instead of once per row.
    /// </summary>
    private void SetAllChecked(bool isChecked)
    {
        // The button's label always offers the opposite of what was just done.
        if (isChecked)
        {
            this.btnSelectAll.Text = this.deselectAllText;
        }
        else
        {
            this.btnSelectAll.Text = this.selectAllText;
        }
        int rowIndex = 0;
        while (rowIndex < this.grid.Rows.Count)
        {
            ProjectScenario scenario = (ProjectScenario)this.grid.Rows[rowIndex].Tag;
            // In styles other than the default and Value3, the scenario whose InputPath matches
            // gclass1_0.string_108 (trimmed, ignoring case) cannot be unchecked. Its cell is set
            // back to true and its flag is left alone. No message is shown here, unlike in
            // ApplyRowCheck.
            if (!isChecked && this.fillStyle != default(ScenarioFillStyle) && this.fillStyle != ScenarioFillStyle.Value3 && AppHelpers.EqualsIgnoreCaseTrimmed(this.formMain.gclass1_0.string_108, scenario.InputPath))
            {
                this.grid.Rows[rowIndex].Cells[this.checkColumnIndex].Value = true;
            }
            else
            {
                // The default style and Value2 store the choice in ShowFooter, Value1 in
                // ShowHeader and Value3 in IsDirty. Any other style changes only the cell.
                if (this.fillStyle == default(ScenarioFillStyle) || this.fillStyle == ScenarioFillStyle.Value2)
                {
                    scenario.ShowFooter = isChecked;
                }
                else if (this.fillStyle == ScenarioFillStyle.Value1)
                {
                    scenario.ShowHeader = isChecked;
                }
                else if (this.fillStyle == ScenarioFillStyle.Value3)
                {
                    scenario.IsDirty = isChecked;
                }
                this.grid.Rows[rowIndex].Cells[this.checkColumnIndex].Value = isChecked;
            }
            rowIndex++;
        }
        // Runs once after the loop, so n rows cause one rebuild of the target view rather than n.
        this.UpdateViews();
    }

    /// <summary>
    /// Adds the editable name column. Its Name is "col" plus its index, so it is "col2" when two
    /// columns come before it.
    /// </summary>
    internal static void AddTextColumn(ScrollableDataGridView grid)
    {
        DataGridViewTextBoxColumn dataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
        dataGridViewTextBoxColumn.HeaderText = Localizer2.GetLocalizedString("8651");
        dataGridViewTextBoxColumn.Name = "col" + grid.Columns.Count.ToString();
        grid.Columns.Add(dataGridViewTextBoxColumn);
    }

    /// <summary>
    /// TrueValue and FalseValue make the cell value a bool, which ApplyRowCheck and
    /// btnScenario_Click unbox with a plain cast.
    /// </summary>
    internal static DataGridViewColumn AddCheckBoxColumn(ScrollableDataGridView grid)
    {
        DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn = new DataGridViewCheckBoxColumn();
        dataGridViewCheckBoxColumn.HeaderText = Localizer2.GetLocalizedString("7979");
        dataGridViewCheckBoxColumn.Name = "col" + grid.Columns.Count.ToString();
        dataGridViewCheckBoxColumn.TrueValue = true;
        dataGridViewCheckBoxColumn.FalseValue = false;
        grid.Columns.Add(dataGridViewCheckBoxColumn);
        return dataGridViewCheckBoxColumn;
    }

    /// <summary>
    /// Rows and column order are fixed for the user, and only column widths can be changed. The
    /// grid sits 6 px from the left and 6 px below the title bar. Its size is set later by the
    /// Resize handler.
    /// </summary>
    private void CreateGrid()
    {
        this.grid = new ScrollableDataGridView();
        this.Controls.Add(this.grid);
        AppHelpers.StyleGridWithHeader(this.grid, 32);
        this.grid.AllowDrop = false;
        this.grid.AllowUserToAddRows = false;
        this.grid.AllowUserToDeleteRows = false;
        this.grid.AllowUserToOrderColumns = false;
        this.grid.AllowUserToResizeColumns = true;
        this.grid.AllowUserToResizeRows = false;
        this.grid.ColumnHeadersHeight = AppHelpers.ScaleVertical(32);
        this.grid.RowHeadersVisible = false;
        this.grid.Location = new Point(6, this.TitleBarBottom + 6);
    }

    /// <summary>
    /// Adds the color column. Its ColorButtonCell template is what grid_CellContentClick checks
    /// before opening the color picker. Cell values must be Color, because RefreshGrid stores
    /// TabColor there and the click handler casts to Color.
    /// </summary>
    internal static void AddButtonColumn(ScrollableDataGridView grid)
    {
        DataGridViewButtonColumn dataGridViewButtonColumn = new DataGridViewButtonColumn();
        dataGridViewButtonColumn.HeaderText = Localizer2.GetLocalizedString("5776");
        dataGridViewButtonColumn.Name = "col" + grid.Columns.Count.ToString();
        dataGridViewButtonColumn.Text = string.Empty;
        dataGridViewButtonColumn.FlatStyle = FlatStyle.System;
        dataGridViewButtonColumn.UseColumnTextForButtonValue = false;
        dataGridViewButtonColumn.CellTemplate = new ColorButtonCell();
        grid.Columns.Add(dataGridViewButtonColumn);
    }

    /// <summary>
    /// Runs when a cell leaves edit mode. For the check column, grid_CellContentClick also forces
    /// this right after a click, so flag changes take effect at once.
    /// </summary>
    private void grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
    {
        try
        {
            if (e.ColumnIndex == this.checkColumnIndex)
            {
                this.ApplyRowCheck(e.RowIndex);
            }
            else if (e.ColumnIndex == this.nameColumnIndex)
            {
                // Value is null when the cell is empty; that null is passed to TryRenameScenario,
                // which decides whether to accept it.
                string newName = this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value?.ToString();
                ProjectScenario scenario = (ProjectScenario)this.grid.Rows[e.RowIndex].Tag;
                // If the rename succeeds, the graph-based styles redraw the graph. If it fails,
                // the cell goes back to the scenario's DisplayName, so a rejected name never stays
                // on screen.
                if (scenario.TryRenameScenario(newName))
                {
                    if (this.fillStyle == default(ScenarioFillStyle) || this.fillStyle == ScenarioFillStyle.Value2)
                    {
                        int subsets = this.formMain.Graph.Graph.PeData.Subsets;
                        // When method_270 returns true and the graph already has subsets, the
                        // subset count goes up by one before the redraw, for example from 4 to 5.
                        if (this.formMain.Graph.method_270() && subsets > 0)
                        {
                            this.formMain.Graph.Graph.PeData.Subsets = subsets + 1;
                        }
                        this.formMain.Graph.RefreshView(true);
                    }
                }
                else
                {
                    this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = scenario.DisplayName;
                }
            }
        }
        catch (Exception ex)
        {
            // The exception is written to the console and swallowed, so a failed edit leaves the
            // popup usable.
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Handles clicks on the two kinds of button cell and on the check box. Header clicks have a
    /// row or column index of -1 and are ignored.
    /// </summary>
    private void grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
        try
        {
            if (e.ColumnIndex >= 0 && e.RowIndex >= 0)
            {
                if (this.grid.Columns[e.ColumnIndex] is DataGridViewButtonColumn)
                {
                    if (this.grid.Columns[e.ColumnIndex].CellTemplate is ColorButtonCell)
                    {
                        // RefreshGrid stores a Color in this cell. The rectangle that follows is
                        // the cell's visible area in grid coordinates.
                        Color color = (Color)this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
                        Rectangle cellDisplayRectangle = this.grid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                        // The picker offset has x 0 and y equal to the cell bottom minus the grid
                        // height minus 1. For example, a cell bottom of 120 in a 300 px grid gives
                        // -181.
                        NPoint nPoint2 = new NPoint(0, cellDisplayRectangle.Bottom - this.grid.Height - 1);
                        // Shrinks the hit area by 3 px on each side, so a click near the cell
                        // border does not open the picker.
                        cellDisplayRectangle.Inflate(-3, -3);
                        Point point = this.grid.PointToClient(MousePosition);
                        // The picker opens only if the current mouse position is inside that inner
                        // area, and the color is replaced only when PickColor returns true.
                        if (cellDisplayRectangle.Contains(point) && ColorRamp.PickColor(this.grid, color, nPoint2, out color))
                        {
                            this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = color;
                            ProjectScenario scenario = (ProjectScenario)this.grid.Rows[e.RowIndex].Tag;
                            // A color equal to the current tab color, compared by ARGB, changes
                            // nothing else, so picking the same color skips the reload and redraw.
                            if (!AppHelpers.SameArgbColor(scenario.TabColor, color))
                            {
                                scenario.ChangeTabColor(color);
                                // Reloads the scenario in the backstage view, then refreshes the
                                // view that belongs to the fill style.
                                this.formMain.BackstageView.LoadProject(scenario);
                                if (this.fillStyle == default(ScenarioFillStyle) || this.fillStyle == ScenarioFillStyle.Value2)
                                {
                                    if (this.fillStyle == ScenarioFillStyle.Value2)
                                    {
                                        // In Value2, column 1 is the point-type cell. Its Tag is
                                        // cleared and the cell is invalidated so it repaints after
                                        // the color change.
                                        this.grid.Rows[e.RowIndex].Cells[1].Tag = null;
                                        this.grid.InvalidateCell(1, e.RowIndex);
                                    }
                                    this.formMain.Graph.RefreshView(true);
                                }
                                else if (this.fillStyle == ScenarioFillStyle.Value1)
                                {
                                    this.formMain.HydraulicPanel.ResetLayout();
                                    this.formMain.HydraulicPanel.RefreshProfilePanel();
                                }
                            }
                        }
                    }
                    else if (this.grid.Columns[e.ColumnIndex].CellTemplate is PointButtonCell)
                    {
                        DataGridViewCell cell = this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
                        Rectangle cellDisplayRectangle = this.grid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                        // The offset sits one pixel left of the cell and uses the same
                        // bottom-minus-grid-height rule as the color picker.
                        NPoint nPoint = new NPoint(cellDisplayRectangle.X - 1, cellDisplayRectangle.Bottom - this.grid.Height - 1);
                        // PointButtonCell gives the point button's bounds relative to the cell.
                        // They are moved by the cell's position, so the hit test against the mouse
                        // is in grid coordinates.
                        Rectangle rectangle = ((PointButtonCell)cell).GetPointButtonBounds(e.RowIndex);
                        rectangle.Offset(cellDisplayRectangle.X, cellDisplayRectangle.Y);
                        Point point2 = this.grid.PointToClient(MousePosition);
                        if (rectangle.Contains(point2))
                        {
                            this.ShowPointTypePicker(this.grid, e.RowIndex, nPoint);
                        }
                    }
                }
                else if (e.ColumnIndex == this.checkColumnIndex)
                {
                    // A check-box click leaves the cell in edit mode. Committing and ending the
                    // edit fires CellEndEdit at once, so ApplyRowCheck runs on the click rather
                    // than when focus leaves the cell.
                    this.grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
                    this.grid.EndEdit();
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Rebuilds all rows from gclass1_0.list_0, then sizes this control and its host popup to fit.
    /// It also sets formMain, which the other handlers need. It does nothing if the main form or
    /// its gclass1_0 is null.
    /// </summary>
    public void RefreshGrid()
    {
        this.formMain = AppContext.MainForm;
        if (this.formMain != null)
        {
            if (this.formMain.gclass1_0 != null)
            {
                if (this.grid.Rows.Count > 0)
                {
                    this.grid.Rows.Clear();
                }
                int num = 0;
                for (int i = 0; i < this.formMain.gclass1_0.list_0.Count; i++)
                {
                    ProjectScenario scenario = this.formMain.gclass1_0.list_0[i];
                    // A scenario is skipped only if the last file check marked it missing. Indices
                    // beyond the result array, such as scenarios added since the check, are shown.
                    if (this.fileExists == null || i >= this.fileExists.Length || this.fileExists[i])
                    {
                        int rowIndex = this.grid.Rows.Count;
                        this.grid.Rows.Add();
                        this.grid.Rows[rowIndex].Tag = scenario;
                        // Column 0 gets the scenario's TabColor in every style except Value3,
                        // which has no color column.
                        if (this.fillStyle != ScenarioFillStyle.Value3)
                        {
                            this.grid.Rows[rowIndex].Cells[0].Value = this.formMain.gclass1_0.list_0[i].TabColor;
                        }
                        if (this.fillStyle == ScenarioFillStyle.Value2)
                        {
                            this.grid.Rows[rowIndex].Cells[1].Value = scenario.GraphPointType;
                        }
                        bool rowChecked;
                        // The default style, Value2 and Value1 check a row only when the scenario
                        // has a model file and its style flag is set; Value3 uses IsDirty alone.
                        if (this.fillStyle == default(ScenarioFillStyle) || this.fillStyle == ScenarioFillStyle.Value2)
                        {
                            rowChecked = (scenario.HasModelFile && scenario.ShowFooter);
                        }
                        else if (this.fillStyle == ScenarioFillStyle.Value1)
                        {
                            rowChecked = (scenario.HasModelFile && scenario.ShowHeader);
                        }
                        else if (this.fillStyle == ScenarioFillStyle.Value3)
                        {
                            rowChecked = scenario.IsDirty;
                        }
                        else
                        {
                            rowChecked = false;
                        }
                        // num counts checked rows and decides the Select all button state below.
                        if (rowChecked)
                        {
                            num++;
                        }
                        this.grid.Rows[rowIndex].Cells[this.checkColumnIndex].Value = rowChecked;
                        // The name and the read-only column always follow directly after the check
                        // column.
                        this.grid.Rows[rowIndex].Cells[this.checkColumnIndex + 1].Value = this.formMain.gclass1_0.list_0[i].DisplayName;
                        this.grid.Rows[rowIndex].Cells[this.checkColumnIndex + 2].Value = this.formMain.gclass1_0.list_0[i].gclass1_0.string_124;
                        this.grid.Rows[rowIndex].Cells[this.checkColumnIndex + 2].ToolTipText = this.formMain.gclass1_0.list_0[i].gclass1_0.string_108;
                    }
                }
                // Offers select all when no more than half the rows plus one are checked and at
                // least one row is unchecked; otherwise it offers deselect all. With 10 rows, 6
                // checked gives select (6 ≤ 6 and 6 ≤ 9) and 7 checked gives deselect. With 0
                // rows, 0 ≤ -1 fails, so the button offers deselect.
                if (num <= this.grid.Rows.Count / 2 + 1 && num <= this.grid.Rows.Count - 1)
                {
                    this.selectAllClicks = 0;
                    this.btnSelectAll.Text = this.selectAllText;
                }
                else
                {
                    // A count of 1 is odd, so the next click makes it 2 and unchecks the rows, as
                    // the label says.
                    this.selectAllClicks = 1;
                    this.btnSelectAll.Text = this.deselectAllText;
                }
                // Columns first fit their content, then the first one or two are narrowed to their
                // header text plus 6 px. In the default style and Value1, column 1 is the check
                // column.
                this.grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
                this.grid.Columns[0].Width = AppHelpers.MeasureTextWidth(this.grid.Columns[0].HeaderText, this.grid.Font) + 6;
                if (this.fillStyle != ScenarioFillStyle.Value3)
                {
                    this.grid.Columns[1].Width = AppHelpers.MeasureTextWidth(this.grid.Columns[1].HeaderText, this.grid.Font) + 6;
                }
                this.grid.ScrollBars = ScrollBars.Both;
                if (this.fillStyle == ScenarioFillStyle.Value1 && this.formMain.HydraulicPanel != null)
                {
                    // The check box is created on the first Value1 refresh and reused afterwards.
                    if (this.optionCheckBox == null)
                    {
                        this.optionCheckBox = new NCheckBox();
                        this.optionCheckBox.AutoSize = false;
                        this.optionCheckBox.Size = AppHelpers.ScaleDimensions(28, 18);
                        this.optionCheckBox.Checked = this.formMain.HydraulicPanel.bool_22;
                        this.optionCheckBox.Text = Localizer2.GetLocalizedString("8497");
                        this.Controls.Add(this.optionCheckBox);
                        this.optionCheckBox.CheckedChanged += this.optionCheckBox_CheckedChanged;
                        AppHelpers.ResizeCheckAndRadioButtons(this);
                        this.optionCheckBox.Renderer = new ButtonThemeRenderer(this.optionCheckBox);
                    }
                    // The handler is detached while Checked is synced to bool_22, so the sync does
                    // not write the value back and trigger a profile panel refresh.
                    this.optionCheckBox.CheckedChanged -= this.optionCheckBox_CheckedChanged;
                    this.optionCheckBox.Checked = this.formMain.HydraulicPanel.bool_22;
                    this.optionCheckBox.CheckedChanged += this.optionCheckBox_CheckedChanged;
                }
                // Width is the sum of the column widths plus 12 px of grid margin plus 18 px;
                // columns totaling 400 px give 430. The result is capped at four fifths of the
                // screen width (1536 on a 1920 px screen) and then raised to the minimum below.
                int formWidth = 0;
                for (int i = 0; i < this.grid.Columns.Count; i++)
                {
                    formWidth += this.grid.Columns[i].Width;
                }
                formWidth = formWidth + this.grid.Location.X * 2 + 18;
                Rectangle bounds = Screen.GetBounds(this.formMain);
                int maxWidth = bounds.Width * 4 / 5;
                if (formWidth > maxWidth)
                {
                    formWidth = maxWidth;
                }
                int minWidth;
                if (this.optionCheckBox != null)
                {
                    minWidth = this.optionCheckBox.Bounds.Right + 28;
                }
                else
                {
                    minWidth = 188;
                }
                // With the designer button sizes the minimum width is 188 + 75 + 136 + 18 = 417
                // px.
                minWidth = 188 + this.btnClose.Width + this.btnScenario.Width + 18;
                if (formWidth < minWidth)
                {
                    formWidth = minWidth;
                }
                // From here minWidth holds the client height. It covers the grid top, the header,
                // every row and the Close button, plus 22 scaled px, and the option check box's
                // height plus 6 scaled px when the box exists. The result is then capped at
                // MaxClientHeight.
                minWidth = this.grid.Location.Y + this.grid.ColumnHeadersHeight + this.grid.Rows.Count * this.grid.RowTemplate.Height + this.btnClose.Height + AppHelpers.ScaleVertical(22);
                if (this.optionCheckBox != null)
                {
                    minWidth = minWidth + this.optionCheckBox.Height + AppHelpers.ScaleVertical(6);
                }
                if (minWidth > MaxClientHeight)
                {
                    minWidth = MaxClientHeight;
                }
                // The host popup grows by its shadow offset as well, but only while it hosts this
                // control.
                if (this.popup != null && this.popup.HostedControl == this)
                {
                    this.popup.Size = new NSize((double)(formWidth + this.popup.ShadowOffset.X), (double)(minWidth + this.popup.ShadowOffset.Y));
                }
                // A change of ClientSize raises Resize, which places the buttons and stretches the
                // grid to the new size.
                base.ClientSize = new Size(formWidth, minWidth);
                if (AppHelpers.IsDefaultColorScheme())
                {
                    // With the default color scheme the read-only last column uses gray text.
                    this.grid.Columns[this.grid.Columns.Count - 1].DefaultCellStyle.ForeColor = Color.Gray;
                }
                return;
            }
        }
    }

    /// <summary>
    /// Copies the box's state into HydraulicPanel.bool_22 and redraws the profile panel. The
    /// handler is attached only while the box exists, which means only in Value1.
    /// </summary>
    private void optionCheckBox_CheckedChanged(object sender, EventArgs e)
    {
        this.formMain.HydraulicPanel.bool_22 = this.optionCheckBox.Checked;
        this.formMain.HydraulicPanel.RefreshProfilePanel();
    }

    /// <summary>
    /// Lays out from the bottom-right corner. Close sits 9 px from the right and bottom edges,
    /// btnScenario 6 px to its left, and Select all keeps its x on the same row. The option check
    /// box goes at x 12, 6 px above the buttons, and the grid fills the space above.
    /// </summary>
    private void ScenarioProperties_Resize(object sender, EventArgs e)
    {
        try
        {
            int bottom = base.ClientSize.Height - 9 - this.btnClose.Height;
            this.btnClose.Location = new Point(base.ClientSize.Width - 9 - this.btnClose.Width, bottom);
            this.btnScenario.Location = new Point(this.btnClose.Location.X - 6 - this.btnScenario.Width, this.btnClose.Location.Y);
            this.btnSelectAll.Location = new Point(this.btnSelectAll.Location.X, bottom);
            if (this.optionCheckBox != null)
            {
                this.optionCheckBox.Location = new Point(12, this.btnClose.Location.Y - 6 - this.optionCheckBox.Height);
                bottom = bottom - 6 - this.optionCheckBox.Height;
            }
            if (this.grid != null)
            {
                // The grid runs from its left edge to 2 px past Close's right edge.
                this.grid.Width = this.btnClose.Bounds.Right - this.grid.Location.X + 2;
                this.grid.Height = bottom - 6 - this.grid.Location.Y;
                if (this.grid.Rows.Count > 0)
                {
                    // When the columns end short of Close's right edge, half the gap minus 2 px is
                    // added to each of the last two columns. A last cell ending at 300 against an
                    // edge at 340 gives 18 px each. The constructor always adds at least three
                    // columns, so the second-to-last column exists.
                    Rectangle cellDisplayRectangle = this.grid.GetCellDisplayRectangle(this.grid.Columns.Count - 1, 0, true);
                    int num2 = cellDisplayRectangle.Right + this.grid.Location.X;
                    if (num2 < this.btnClose.Bounds.Right)
                    {
                        num2 = (this.btnClose.Bounds.Right - num2) / 2 - 2;
                        int columnIndex = this.grid.Columns.Count - 1;
                        this.grid.Columns[columnIndex].Width += num2;
                        columnIndex--;
                        this.grid.Columns[columnIndex].Width += num2;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Layout errors are written to the console and swallowed.
            Console.Write("scenarioProp.Resize error:" + ex.Message);
        }
    }

    /// <summary>
    /// Opens a gallery with one 48 px icon for every PointType value, drawn in the row's color,
    /// with the row's current type preselected; the user's choice goes to
    /// PointTypeGallery_ItemClick. It returns at once when MyPopup.CanActivate is false.
    /// </summary>
    private void ShowPointTypePicker(Control target, int rowIndex, NPoint offset)
    {
        if (!MyPopup.CanActivate())
        {
            return;
        }
        try
        {
            MyPopup myPopup = new MyPopup();
            NGalleryItem nGalleryItem;
            NPopup pickerPopup = new NPopup();
            this.pointTypePopup = pickerPopup;
            NGalleryPanel nGalleryPanel = new NGalleryPanel();
            nGalleryPanel.Size = new Size(270, 270);
            nGalleryPanel.ShadowInfo.Draw = false;
            nGalleryPanel.ItemLayout = GalleryPanelLayout.Grid;
            nGalleryPanel.ItemSize = new NSize(52.0, 52.0);
            nGalleryPanel.ItemClick += this.PointTypeGallery_ItemClick;
            // The row index travels in the panel's Tag, because the click handler only receives
            // the panel as sender.
            nGalleryPanel.Tag = rowIndex;
            nGalleryPanel.SelectionMode = GalleryPanelSelectionMode.SingleSelection;
            int iconSize = 48;
            // Reads the color from column 0 and the current type from column 1. Both exist because
            // this method is reached only from a PointButtonCell, which only the Value2 layout
            // has.
            Color c = (Color)this.grid.Rows[rowIndex].Cells[0].Value;
            PointType pointType = (PointType)this.grid.Rows[rowIndex].Cells[1].Value;
            // Stays -1 when the current type matches no enum value, and then nothing is
            // preselected.
            int selectedIndex = -1;
            foreach (object obj in Enum.GetValues(typeof(PointType)))
            {
                PointType pointType2 = (PointType)obj;
                nGalleryItem = new NGalleryItem();
                NLabelElement label = nGalleryItem.Label;
                label.Suspend();
                label.ImageSize = new NSize((double)iconSize, (double)iconSize);
                label.Image = ScenarioProperties.CreatePointTypeIcon(pointType2, c, iconSize);
                label.ContentAlign = ContentAlignment.MiddleCenter;
                label.TreatAsOneEntity = false;
                label.ImageAlign = ContentAlignment.TopCenter;
                label.TextAlign = ContentAlignment.BottomCenter;
                label.ImageTextRelation = ImageTextRelation.TextOverImage;
                // The label's Tag carries the PointType that the click handler reads back.
                label.Tag = pointType2;
                label.Resume(false);
                label.Animatable = false;
                if (pointType == pointType2)
                {
                    selectedIndex = nGalleryPanel.Items.Count;
                }
                nGalleryPanel.Items.Add(nGalleryItem);
            }
            if (selectedIndex >= 0)
            {
                nGalleryItem = nGalleryPanel.Items[selectedIndex];
                ExtentManager.SelectGalleryItem(nGalleryPanel, nGalleryItem);
            }
            pickerPopup.PlacementTarget = target;
            pickerPopup.PlacementInfo.Offset = offset;
            myPopup.Size = nGalleryPanel.Size;
            myPopup.Controls.Add(nGalleryPanel);
            myPopup.HideTitleBar();
            nGalleryPanel.Dock = DockStyle.Fill;
            pickerPopup.HostedControl = myPopup;
            pickerPopup.Size = new NSize(nGalleryPanel.Size);
            pickerPopup.Display();
            MyPopup.lastClickTime = DateTime.Now;
            nGalleryPanel.Dispose();
            pickerPopup.Dispose();
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Applies the chosen marker only if it differs from the row's current one: it sets it on the
    /// scenario, stores it in column 1 and, in Value2, redraws the graph. The picker is closed
    /// either way.
    /// </summary>
    private void PointTypeGallery_ItemClick(object sender, NGalleryItemEventArgs e)
    {
        try
        {
            int index = (int)((NGalleryPanel)sender).Tag;
            PointType pointType = (PointType)((NLabelElement)e.Item.Label).Tag;
            PointType pointType2 = (PointType)this.grid.Rows[index].Cells[1].Value;
            if (pointType != pointType2)
            {
                ((ProjectScenario)this.grid.Rows[index].Tag).SetGraphPointType(pointType);
                // The Tag is cleared before the new value is stored, as after a color change.
                this.grid.Rows[index].Cells[1].Tag = null;
                this.grid.Rows[index].Cells[1].Value = pointType;
                if (this.fillStyle == ScenarioFillStyle.Value2)
                {
                    this.formMain.Graph.RefreshView(true);
                }
            }
            // The popup is closed through the stored field, and the field is then nulled, so a
            // later click finds no popup to close again.
            if (this.pointTypePopup != null)
            {
                this.pointTypePopup.Close();
                this.pointTypePopup.Dispose();
                this.pointTypePopup = null;
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Draws a marker for the given PointType on a transparent size×size bitmap. Shapes are laid
    /// out on a 20-unit grid and scaled by size/20, so at size 48 the unit point (4, 16) becomes
    /// (9.6, 38.4). A type with no case gives a blank image, and any exception gives null.
    /// </summary>
    internal static Image CreatePointTypeIcon(PointType pointType, Color color, int size)
    {
        try
        {
            Image image = new Bitmap(size, size);
            Graphics graphics = Graphics.FromImage(image);
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            SolidBrush solidBrush = new SolidBrush(Color.Transparent);
            float baseSize = 20f;
            graphics.FillRectangle(solidBrush, 0, 0, size, size);
            solidBrush = new SolidBrush(color);
            Pen pen = new Pen(color, 1f);
            // The line width is 1 px up to 20 px and 2 px above that, as for the 48 px gallery
            // icons.
            if ((float)size > baseSize)
            {
                pen.Width = 2f;
            }
            PointF[] array;
            switch (pointType)
            {
                // Most shapes fill the square from 4 to 16 units, leaving a 4-unit margin on each
                // side.
                case PointType.Dash:
                    {
                        PointF point = new PointF((float)(4 * size) / baseSize, (float)(10 * size) / baseSize);
                        PointF point2 = new PointF((float)(16 * size) / baseSize, (float)(10 * size) / baseSize);
                        graphics.DrawLine(pen, point, point2);
                        break;
                    }
                case PointType.Plus:
                    {
                        PointF point = new PointF((float)(10 * size) / baseSize, (float)(4 * size) / baseSize);
                        PointF point2 = new PointF((float)(10 * size) / baseSize, (float)(16 * size) / baseSize);
                        PointF point3 = new PointF((float)(4 * size) / baseSize, (float)(10 * size) / baseSize);
                        PointF point4 = new PointF((float)(16 * size) / baseSize, (float)(10 * size) / baseSize);
                        graphics.DrawLine(pen, point, point2);
                        graphics.DrawLine(pen, point3, point4);
                        break;
                    }
                case PointType.Cross:
                    {
                        PointF point = new PointF((float)(4 * size) / baseSize, (float)(4 * size) / baseSize);
                        PointF point2 = new PointF((float)(16 * size) / baseSize, (float)(16 * size) / baseSize);
                        PointF point3 = new PointF((float)(4 * size) / baseSize, (float)(16 * size) / baseSize);
                        PointF point4 = new PointF((float)(16 * size) / baseSize, (float)(4 * size) / baseSize);
                        graphics.DrawLine(pen, point, point2);
                        graphics.DrawLine(pen, point3, point4);
                        break;
                    }
                case PointType.Dot:
                    graphics.DrawEllipse(pen, (float)(4 * size) / baseSize, (float)(4 * size) / baseSize, (float)(12 * size) / baseSize, (float)(12 * size) / baseSize);
                    break;
                case PointType.DotSolid:
                    graphics.FillEllipse(solidBrush, (float)(4 * size) / baseSize, (float)(4 * size) / baseSize, (float)(12 * size) / baseSize, (float)(12 * size) / baseSize);
                    break;
                case PointType.Square:
                    graphics.DrawRectangle(pen, (float)(4 * size) / baseSize, (float)(4 * size) / baseSize, (float)(12 * size) / baseSize, (float)(12 * size) / baseSize);
                    break;
                case PointType.SquareSolid:
                    graphics.FillRectangle(solidBrush, (float)(4 * size) / baseSize, (float)(4 * size) / baseSize, (float)(12 * size) / baseSize, (float)(12 * size) / baseSize);
                    break;
                case PointType.Diamond:
                    // The polygon lists its first point again at the end, so the outline closes on
                    // the start point.
                    array = new PointF[5];
                    array[0] = new PointF((float)(4 * size) / baseSize, (float)(10 * size) / baseSize);
                    array[1] = new PointF((float)(10 * size) / baseSize, (float)(4 * size) / baseSize);
                    array[2] = new PointF((float)(16 * size) / baseSize, (float)(10 * size) / baseSize);
                    array[3] = new PointF((float)(10 * size) / baseSize, (float)(16 * size) / baseSize);
                    array[4] = new PointF((float)(4 * size) / baseSize, (float)(10 * size) / baseSize);
                    graphics.DrawPolygon(pen, array);
                    break;
                case PointType.DiamondSolid:
                    array = new PointF[5];
                    array[0] = new PointF((float)(4 * size) / baseSize, (float)(10 * size) / baseSize);
                    array[1] = new PointF((float)(10 * size) / baseSize, (float)(4 * size) / baseSize);
                    array[2] = new PointF((float)(16 * size) / baseSize, (float)(10 * size) / baseSize);
                    array[3] = new PointF((float)(10 * size) / baseSize, (float)(16 * size) / baseSize);
                    array[4] = new PointF((float)(4 * size) / baseSize, (float)(10 * size) / baseSize);
                    graphics.FillPolygon(solidBrush, array);
                    break;
                case PointType.UpTriangle:
                    array = new PointF[4];
                    array[0] = new PointF((float)(10 * size) / baseSize, (float)(4 * size) / baseSize);
                    array[1] = new PointF((float)(16 * size) / baseSize, (float)(16 * size) / baseSize);
                    array[2] = new PointF((float)(4 * size) / baseSize, (float)(16 * size) / baseSize);
                    array[3] = new PointF((float)(10 * size) / baseSize, (float)(4 * size) / baseSize);
                    graphics.DrawPolygon(pen, array);
                    break;
                case PointType.UpTriangleSolid:
                    array = new PointF[4];
                    array[0] = new PointF((float)(10 * size) / baseSize, (float)(4 * size) / baseSize);
                    array[1] = new PointF((float)(16 * size) / baseSize, (float)(16 * size) / baseSize);
                    array[2] = new PointF((float)(4 * size) / baseSize, (float)(16 * size) / baseSize);
                    array[3] = new PointF((float)(10 * size) / baseSize, (float)(4 * size) / baseSize);
                    graphics.FillPolygon(solidBrush, array);
                    break;
                case PointType.DownTriangle:
                    array = new PointF[4];
                    array[0] = new PointF((float)(4 * size) / baseSize, (float)(4 * size) / baseSize);
                    array[1] = new PointF((float)(16 * size) / baseSize, (float)(4 * size) / baseSize);
                    array[2] = new PointF((float)(10 * size) / baseSize, (float)(16 * size) / baseSize);
                    array[3] = new PointF((float)(4 * size) / baseSize, (float)(4 * size) / baseSize);
                    graphics.DrawPolygon(pen, array);
                    break;
                case PointType.DownTriangleSolid:
                    array = new PointF[4];
                    array[0] = new PointF((float)(4 * size) / baseSize, (float)(4 * size) / baseSize);
                    array[1] = new PointF((float)(16 * size) / baseSize, (float)(4 * size) / baseSize);
                    array[2] = new PointF((float)(10 * size) / baseSize, (float)(16 * size) / baseSize);
                    array[3] = new PointF((float)(4 * size) / baseSize, (float)(4 * size) / baseSize);
                    graphics.FillPolygon(solidBrush, array);
                    break;
                // Each arrow draws a shaft plus two head strokes that meet at the tip, the end the
                // arrow points to. For N the tip is the top point (10, 4), and for SW it is (4,
                // 16).
                case PointType.ArrowN:
                    {
                        PointF point = new PointF((float)(10 * size) / baseSize, (float)(4 * size) / baseSize);
                        PointF point2 = new PointF((float)(10 * size) / baseSize, (float)(16 * size) / baseSize);
                        PointF point3 = new PointF((float)(5 * size) / baseSize, (float)(9 * size) / baseSize);
                        PointF point4 = new PointF((float)(15 * size) / baseSize, (float)(9 * size) / baseSize);
                        graphics.DrawLine(pen, point, point2);
                        graphics.DrawLine(pen, point, point3);
                        graphics.DrawLine(pen, point, point4);
                        break;
                    }
                case PointType.ArrowNE:
                    {
                        PointF point = new PointF((float)(4 * size) / baseSize, (float)(16 * size) / baseSize);
                        PointF point2 = new PointF((float)(16 * size) / baseSize, (float)(4 * size) / baseSize);
                        PointF point3 = new PointF((float)(11 * size) / baseSize, (float)(4 * size) / baseSize);
                        PointF point4 = new PointF((float)(16 * size) / baseSize, (float)(9 * size) / baseSize);
                        graphics.DrawLine(pen, point, point2);
                        graphics.DrawLine(pen, point2, point3);
                        graphics.DrawLine(pen, point2, point4);
                        break;
                    }
                case PointType.ArrowE:
                    {
                        PointF point = new PointF((float)(4 * size) / baseSize, (float)(10 * size) / baseSize);
                        PointF point2 = new PointF((float)(16 * size) / baseSize, (float)(10 * size) / baseSize);
                        PointF point3 = new PointF((float)(11 * size) / baseSize, (float)(5 * size) / baseSize);
                        PointF point4 = new PointF((float)(11 * size) / baseSize, (float)(15 * size) / baseSize);
                        graphics.DrawLine(pen, point, point2);
                        graphics.DrawLine(pen, point2, point3);
                        graphics.DrawLine(pen, point2, point4);
                        break;
                    }
                case PointType.ArrowSE:
                    {
                        PointF point = new PointF((float)(4 * size) / baseSize, (float)(4 * size) / baseSize);
                        PointF point2 = new PointF((float)(16 * size) / baseSize, (float)(16 * size) / baseSize);
                        PointF point3 = new PointF((float)(16 * size) / baseSize, (float)(11 * size) / baseSize);
                        PointF point4 = new PointF((float)(11 * size) / baseSize, (float)(16 * size) / baseSize);
                        graphics.DrawLine(pen, point, point2);
                        graphics.DrawLine(pen, point2, point3);
                        graphics.DrawLine(pen, point2, point4);
                        break;
                    }
                case PointType.ArrowS:
                    {
                        PointF point = new PointF((float)(10 * size) / baseSize, (float)(4 * size) / baseSize);
                        PointF point2 = new PointF((float)(10 * size) / baseSize, (float)(16 * size) / baseSize);
                        PointF point3 = new PointF((float)(5 * size) / baseSize, (float)(11 * size) / baseSize);
                        PointF point4 = new PointF((float)(15 * size) / baseSize, (float)(11 * size) / baseSize);
                        graphics.DrawLine(pen, point, point2);
                        graphics.DrawLine(pen, point2, point3);
                        graphics.DrawLine(pen, point2, point4);
                        break;
                    }
                case PointType.ArrowSW:
                    {
                        PointF point = new PointF((float)(4 * size) / baseSize, (float)(16 * size) / baseSize);
                        PointF point2 = new PointF((float)(16 * size) / baseSize, (float)(4 * size) / baseSize);
                        PointF point3 = new PointF((float)(4 * size) / baseSize, (float)(11 * size) / baseSize);
                        PointF point4 = new PointF((float)(9 * size) / baseSize, (float)(16 * size) / baseSize);
                        graphics.DrawLine(pen, point, point2);
                        graphics.DrawLine(pen, point, point3);
                        graphics.DrawLine(pen, point, point4);
                        break;
                    }
                case PointType.ArrowW:
                    {
                        PointF point = new PointF((float)(4 * size) / baseSize, (float)(10 * size) / baseSize);
                        PointF point2 = new PointF((float)(16 * size) / baseSize, (float)(10 * size) / baseSize);
                        PointF point3 = new PointF((float)(9 * size) / baseSize, (float)(5 * size) / baseSize);
                        PointF point4 = new PointF((float)(9 * size) / baseSize, (float)(15 * size) / baseSize);
                        graphics.DrawLine(pen, point, point2);
                        graphics.DrawLine(pen, point, point3);
                        graphics.DrawLine(pen, point, point4);
                        break;
                    }
                case PointType.ArrowNW:
                    {
                        PointF point = new PointF((float)(4 * size) / baseSize, (float)(4 * size) / baseSize);
                        PointF point2 = new PointF((float)(16 * size) / baseSize, (float)(16 * size) / baseSize);
                        PointF point3 = new PointF((float)(4 * size) / baseSize, (float)(9 * size) / baseSize);
                        PointF point4 = new PointF((float)(9 * size) / baseSize, (float)(4 * size) / baseSize);
                        graphics.DrawLine(pen, point, point2);
                        graphics.DrawLine(pen, point, point3);
                        graphics.DrawLine(pen, point, point4);
                        break;
                    }
                // A 2-unit dot centered on (10, 10), so at size 20 it is 2 px wide.
                case PointType.Pixel:
                    graphics.FillEllipse(solidBrush, (float)(9 * size) / baseSize, (float)(9 * size) / baseSize, (float)(2 * size) / baseSize, (float)(2 * size) / baseSize);
                    break;
            }
            return image;
        }
        catch
        {
        }
        // Reached only when drawing threw, so callers get null instead of an exception.
        return null;
    }

    /// <summary>
    /// Applies one row's check box to its scenario after an edit. It uses the same guard as
    /// SetAllChecked, but here the guard shows a message, and the view refreshes only when the
    /// change is accepted.
    /// </summary>
    private void ApplyRowCheck(int rowIndex)
    {
        try
        {
            // The cell holds a bool, because the column defines TrueValue and FalseValue and
            // RefreshGrid stores bools.
            bool isChecked = (bool)this.grid.Rows[rowIndex].Cells[this.checkColumnIndex].Value;
            ProjectScenario scenario = (ProjectScenario)this.grid.Rows[rowIndex].Tag;
            if (!isChecked && this.fillStyle != default(ScenarioFillStyle) && this.fillStyle != ScenarioFillStyle.Value3 && AppHelpers.EqualsIgnoreCaseTrimmed(this.formMain.gclass1_0.string_108, scenario.InputPath))
            {
                // Puts the check back and warns the user; the scenario's flag is untouched and no
                // refresh happens.
                this.grid.Rows[rowIndex].Cells[this.checkColumnIndex].Value = true;
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8155"), MessageBoxIcon.Hand);
            }
            else
            {
                if (this.fillStyle == default(ScenarioFillStyle) || this.fillStyle == ScenarioFillStyle.Value2)
                {
                    scenario.ShowFooter = isChecked;
                }
                else if (this.fillStyle == ScenarioFillStyle.Value1)
                {
                    scenario.ShowHeader = isChecked;
                }
                else if (this.fillStyle == ScenarioFillStyle.Value3)
                {
                    scenario.IsDirty = isChecked;
                }
                this.UpdateViews();
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Refreshes the view that belongs to the fill style after flags change. Except in Value3, it
    /// first calls gclass1_0.method_115. It then counts scenarios that have the style's flag set,
    /// leaving out the one whose InputPath matches string_108.
    /// </summary>
    private void UpdateViews()
    {
        int shownCount = 0;
        if (this.fillStyle != ScenarioFillStyle.Value3)
        {
            this.formMain.gclass1_0.method_115();
            for (int i = 0; i < this.formMain.gclass1_0.list_0.Count; i++)
            {
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(this.formMain.gclass1_0.string_108, this.formMain.gclass1_0.list_0[i].InputPath))
                {
                    if (this.fillStyle == default(ScenarioFillStyle) || this.fillStyle == ScenarioFillStyle.Value2)
                    {
                        if (this.formMain.gclass1_0.list_0[i].ShowFooter)
                        {
                            shownCount++;
                        }
                    }
                    else if (this.fillStyle == ScenarioFillStyle.Value1 && this.formMain.gclass1_0.list_0[i].ShowHeader)
                    {
                        shownCount++;
                    }
                }
            }
        }
        if (this.fillStyle == default(ScenarioFillStyle) || this.fillStyle == ScenarioFillStyle.Value2)
        {
            // If at least one such scenario exists, the graph's series tree is rebuilt; if none
            // does, MarkScenarioFilesChanged is called instead. In both cases the graph is then
            // redrawn.
            if (shownCount > 0)
            {
                this.formMain.Graph.RebuildSeriesTree();
            }
            else
            {
                this.formMain.Graph.MarkScenarioFilesChanged();
            }
            this.formMain.Graph.RefreshView(true);
        }
        else if (this.fillStyle == ScenarioFillStyle.Value1)
        {
            this.formMain.HydraulicPanel.RefreshAnimationData();
            this.formMain.HydraulicPanel.ResetLayout();
            this.formMain.HydraulicPanel.RefreshProfilePanel();
        }
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
        this.ClosePopup();
    }

    /// <summary>
    /// Runs after DoWork. If every file exists it returns without touching the grid. Otherwise it
    /// rebuilds the grid so missing scenarios drop out, repaints, and passes the results to
    /// ScenarioManager.ReportMissingFiles.
    /// </summary>
    private void fileCheckWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        try
        {
            // If DoWork threw, reading Result throws, and the catch below writes that to the
            // console.
            this.fileExists = (bool[])e.Result;
            int i;
            // Stops at the first missing file; if i reaches Length, none are missing.
            for (i = 0; i < this.fileExists.Length; i++)
            {
                if (!this.fileExists[i])
                {
                    break;
                }
            }
            if (i >= this.fileExists.Length)
            {
                return;
            }
            this.RefreshGrid();
            this.Refresh();
            ScenarioManager.ReportMissingFiles(this.Title, this.fileExists);
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Runs on a worker thread and calls File.Exists on each scenario's InputPath in list order, so
    /// result i belongs to list_0[i]. It reads formMain, so RefreshGrid must have run before the
    /// check starts.
    /// </summary>
    private void fileCheckWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        bool[] array = new bool[this.formMain.gclass1_0.list_0.Count];
        for (int i = 0; i < this.formMain.gclass1_0.list_0.Count; i++)
        {
            array[i] = File.Exists(this.formMain.gclass1_0.list_0[i].InputPath);
        }
        e.Result = array;
    }

    /// <summary>
    /// BackgroundWorker throws if RunWorkerAsync is called while an earlier check is still running.
    /// </summary>
    internal void StartFileCheck()
    {
        this.fileCheckWorker.RunWorkerAsync();
    }

    /// <summary>
    /// Sets btnScenario's label and requireSelection. Value3 always requires a selection, makes the
    /// button as wide as Close and moves it 6 px to Close's left. In other styles, isActive true
    /// drops the requirement and false keeps it.
    /// </summary>
    internal void UpdateScenarioButton(bool isActive)
    {
        if (this.fillStyle == ScenarioFillStyle.Value3)
        {
            this.btnScenario.Width = this.btnClose.Width;
            this.btnScenario.Location = new Point(this.btnClose.Location.X - 6 - this.btnScenario.Width, this.btnScenario.Location.Y);
            this.btnScenario.Text = Localizer2.GetLocalizedString("198");
            this.requireSelection = true;
            return;
        }
        if (isActive)
        {
            this.btnScenario.Text = Localizer2.GetLocalizedString("8156");
            this.requireSelection = false;
            return;
        }
        this.btnScenario.Text = Localizer2.GetLocalizedString("8157");
        this.requireSelection = true;
    }

    private void btnScenario_Click(object sender, EventArgs e)
    {
        if (this.requireSelection)
        {
            int rowIndex;
            // Stops at the first checked row. Reaching Count means no row is checked, so the user
            // is warned and the popup stays open.
            for (rowIndex = 0; rowIndex < this.grid.Rows.Count; rowIndex++)
            {
                if ((bool)this.grid.Rows[rowIndex].Cells[this.checkColumnIndex].Value)
                {
                    break;
                }
            }
            if (rowIndex >= this.grid.Rows.Count)
            {
                FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("8470"), this.Title, MessageBoxIcon.Hand);
                return;
            }
        }
        // The popup closes before the target view is toggled.
        this.ClosePopup();
        if (this.fillStyle == default(ScenarioFillStyle) || this.fillStyle == ScenarioFillStyle.Value2)
        {
            this.formMain.Graph.ToggleSelectionView();
            return;
        }
        if (this.fillStyle == ScenarioFillStyle.Value1)
        {
            this.formMain.HydraulicPanel.ToggleMainPanel();
            return;
        }
        if (this.fillStyle == ScenarioFillStyle.Value3)
        {
            this.formSummary.ToggleScenarioChecked();
        }
    }

    /// <summary>
    /// Disposes the components container when it is set, then lets the base class dispose the
    /// control.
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
    /// Sets the starting sizes and positions of the three buttons; Resize and RefreshGrid move and
    /// resize them later. Both Close and btnScenario carry DialogResult.Cancel. Moving each button
    /// to child index 0 brings it to the front, and the constructor later brings the grid in front
    /// of them.
    /// </summary>
    private void InitializeComponent_1()
    {
        this.btnClose = new NButton();
        this.btnScenario = new NButton();
        this.btnSelectAll = new NButton();
        base.SuspendLayout();
        this.btnClose.DialogResult = DialogResult.Cancel;
        this.btnClose.Location = new Point(259, 567);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new Size(75, 23);
        this.btnClose.TabIndex = 8;
        // Replaced by a localized string in the constructor.
        this.btnClose.Text = "&Close";
        this.btnClose.UseVisualStyleBackColor = false;
        this.btnClose.Click += this.btnClose_Click;
        this.btnScenario.DialogResult = DialogResult.Cancel;
        this.btnScenario.Location = new Point(117, 567);
        this.btnScenario.Name = "btnScenario";
        this.btnScenario.Size = new Size(136, 23);
        this.btnScenario.TabIndex = 7;
        // Replaced when UpdateScenarioButton runs.
        this.btnScenario.Text = "place holder";
        this.btnScenario.UseVisualStyleBackColor = false;
        this.btnSelectAll.ButtonProperties.BorderOffset = 2;
        this.btnSelectAll.Location = new Point(9, 567);
        this.btnSelectAll.Name = "btnSelectAll";
        this.btnSelectAll.Size = new Size(75, 23);
        this.btnSelectAll.TabIndex = 170;
        this.btnSelectAll.Tag = "";
        // Replaced by the localized select or deselect text in RefreshGrid and SetAllChecked.
        this.btnSelectAll.Text = "Select all";
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.btnSelectAll);
        base.Controls.Add(this.btnScenario);
        base.Controls.Add(this.btnClose);
        base.Name = "ScenarioProperties";
        base.Size = new Size(346, 594);
        base.Controls.SetChildIndex(this.btnClose, 0);
        base.Controls.SetChildIndex(this.btnScenario, 0);
        base.Controls.SetChildIndex(this.btnSelectAll, 0);
        base.ResumeLayout(false);
    }
}
