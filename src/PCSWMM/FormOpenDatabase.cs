/*
 * Previews tabular data (delimited text, an Excel sheet or an OLE DB table) in a read-only grid
 * and lets the user tag each column through a four-row header grid above it. It then imports the
 * tagged columns either as time series into targetFileType or as storm events into the main form's
 * events manager. Load decides between text and database input and fills cmbTables; a selection
 * there loads dataTable, binds grid and rebuilds the header through LayoutGrid and
 * BuildHeaderGrid. OK checks the header, hands the date columns to DateColumnParser and runs
 * ImportTimeseries, ImportKeyedTimeseries or ImportHourlyRainfall. Column mappings and parsing
 * options can be saved as .ini files in a per-mode folder, and the registry remembers which saved
 * configuration was last used for each source.
 */
using Microsoft.Office.Interop.Excel;

using Nevron.UI.WinForm.Controls;

using PCSWMM.Utility;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using DataTable = System.Data.DataTable;
using Font = System.Drawing.Font;
using Point = System.Drawing.Point;
using TextBox = System.Windows.Forms.TextBox;

namespace PCSWMM;

/// <summary>
/// importEvents is fixed by the constructor and switches the title, the config folder, the registry
/// section, the labels of column types 1 and 2 and the import path for the whole life of the
/// dialog.
/// </summary>
public class FormOpenDatabase : HelpAwareForm
{
    private const int KeyColumn = 1;

    private const int ValueColumn = 2;

    /// <summary>
    /// Delimiter choices by cmbTables index when the source is text: LoadTextData splits on tab for
    /// 0 and comma for 1, and on space for any other index; SaveConfig stores that index under the
    /// Delimiter key.
    /// </summary>
    private const int TabDelimited = 0;

    private const int CommaDelimited = 1;

    private const int SpaceDelimited = 2;

    /// <summary>
    /// Row numbering of gridHeader. The code addresses these rows by literal index: 0 holds the
    /// column-type combos, 1 the name combos, 2 the units text and 3 the location text.
    /// </summary>
    private const int TypeRow = 0;

    private const int NameRow = 1;

    private const int UnitsRow = 2;

    private const int LocationRow = 3;

    /// <summary>
    /// Pixel gap that LayoutGrid leaves between OK and Cancel, and the margin it keeps below Cancel
    /// when it picks a client height.
    /// </summary>
    private const int Spacing = 15;

    /// <summary>
    /// Extra width that LayoutGrid adds when it sizes the form to fit the grid exactly, so the
    /// vertical scroll bar does not cover the last column.
    /// </summary>
    private const int ScrollBarAllowance = 19;

    /// <summary>
    /// Lower bound on the client width, applied when LayoutGrid finds the columns narrower than the
    /// controls above them.
    /// </summary>
    private const int MinClientWidth = 777;

    /// <summary>
    /// Static, so when LayoutGrid raises it to fit btnEdit, the larger cap carries over to every
    /// later instance of this form in the process.
    /// </summary>
    private static int maxClientWidth = 1024;

    private const int ConfigIndexField = 0;

    private const int ConfigTypeField = 1;

    private const int ConfigNameField = 2;

    private const int ConfigUnitsField = 3;

    /// <summary>
    /// Section name for per-column entries in a saved .ini; SaveConfig keys them "0", "1", ... with
    /// no gaps, and LoadColumnConfig stops at the first missing key.
    /// </summary>
    private const string ColumnsSection = "Columns";

    private const string DelimiterKey = "Delimiter";

    private const string DecimalKey = "Decimal";

    private const string SkipRowsKey = "Skip Rows";

    private const string DateFormatKey = "Date Format";

    private const string DateDelimiterKey = "Date Delimiter";

    private const string Hours24Key = "Hours24";

    private const string ImportEventsSection = "Import Events";

    private const string ImportTimeseriesSection = "Import Timeseries";

    /// <summary>
    /// Each load resets this to 81 before LayoutGrid runs. LayoutGrid raises it to the computed
    /// even share of the grid width when that share is larger, so 81 acts as the floor for column
    /// width.
    /// </summary>
    private int minColumnWidth = 81;

    /// <summary>
    /// Height of one header row, scaled for DPI; LayoutGrid places the data grid one or four of
    /// these rows down, depending on the mode.
    /// </summary>
    private int headerRowHeight = AppHelpers.ScaleHorizontal(22);

    private int smallRowHeight = AppHelpers.ScaleHorizontal(18);

    private int buttonHeight = LayoutHelpers.ButtonHeight;

    /// <summary>
    /// Number of leading data rows the user chose to skip, set by cmbSkip_SelectedIndexChanged only
    /// when it is smaller than the row count; it is the minimum of barV and is used to decide
    /// whether barV is shown.
    /// </summary>
    private int skipRows;

    /// <summary>
    /// Set only after an import method returns true; FormOpenDatabase_FormClosing turns it into
    /// DialogResult.OK.
    /// </summary>
    private bool importSucceeded;

    /// <summary>
    /// Holds the rows of whichever source was loaded last. It is replaced by the Excel and OLE DB
    /// loaders, cleared and refilled by LoadTextData, and read by every import method.
    /// </summary>
    private DataTable dataTable;

    /// <summary>
    /// Receives the imported time series. If it is still null at Load in time-series mode, it is
    /// created from filePath, and the dialog returns OK in that mode only when it is non-null.
    /// </summary>
    internal FileType targetFileType;

    private readonly string valueLabel = Localizer2.GetLocalizedName("109");

    /// <summary>
    /// Replaces the value label at index 2 of each type combo while chk24Hours is checked;
    /// GetColumnType maps it back to type 2.
    /// </summary>
    private readonly string hourlyValuesLabel = Localizer2.GetLocalizedName("902");

    /// <summary>
    /// Name suggestions for row 1 of the header. The same array seeds nameComboTemplate, which
    /// later also collects the names the user types.
    /// </summary>
    private readonly string[] nameOptions = new string[4]
    {
        Localizer2.GetLocalizedString("905"),
        Localizer2.GetLocalizedString("458"),
        Localizer2.GetLocalizedString("906"),
        GigaChart.DefaultFileLabel()
    };

    /// <summary>
    /// Column-type labels whose index is the type code used throughout: 0 is the default that marks
    /// a column as not imported, 1 a key column and 2 a value column. Load overwrites entries 1 and
    /// 2 in place with mode-specific labels; since each cell is built from this field, the change
    /// reaches every type combo made afterwards.
    /// </summary>
    private readonly string[] columnTypes = new string[11]
    {
        Localizer2.GetLocalizedName("907"),
        Localizer2.GetLocalizedName("119"),
        Localizer2.GetLocalizedName("109"),
        Localizer2.GetLocalizedName("908"),
        Localizer2.GetLocalizedName("909"),
        Localizer2.GetLocalizedName("910"),
        Localizer2.GetLocalizedName("911"),
        Localizer2.GetLocalizedName("912"),
        Localizer2.GetLocalizedName("913"),
        Localizer2.GetLocalizedName("914"),
        Localizer2.GetLocalizedName("915")
    };

    private FormMain mainForm;

    /// <summary>
    /// In time-series mode Load treats the input as text only when this is set and filePath is
    /// null; in events mode Load fills it by reading filePath when the extension is not a
    /// spreadsheet or database.
    /// </summary>
    internal string fileText;

    /// <summary>
    /// Load reads this before anything else, so it has to be assigned before the form loads; for
    /// database input it is also the file opened by OLE DB or Excel.
    /// </summary>
    internal string filePath;

    /// <summary>
    /// Decided once in Load; it selects the delimiter UI in cmbTables, LoadTextData instead of
    /// table queries, and the registry keys used to remember configurations.
    /// </summary>
    private bool isTextData;

    /// <summary>
    /// fileText split into lines with empty lines dropped; its first line doubles as a registry key
    /// for time-series configurations.
    /// </summary>
    private string[] textLines;

    private bool importEvents;

    /// <summary>
    /// Count of events added by the last ImportTimeseries run in events mode; it is reset to 0 just
    /// before events are added.
    /// </summary>
    internal int importedEventCount;

    /// <summary>
    /// Set by btnOK_Click when any column has type 1 in time-series mode. It chooses
    /// ImportKeyedTimeseries over ImportTimeseries and lifts the rule that every value column needs
    /// a location.
    /// </summary>
    private bool hasKeyColumn;

    /// <summary>
    /// Application-data folder plus "Import Events" or "Import Timeseries"; every saved
    /// configuration is a .ini file directly inside it.
    /// </summary>
    private string configFolder;

    /// <summary>
    /// Registry key naming the source. For database input GetSourceKey fills it with the file name
    /// when null and appends "=&gt;" and the table name, e.g. "flows.mdb=&gt;Gauge1".
    /// </summary>
    internal string sourceKey;

    /// <summary>
    /// Set by nearly every option change. When true after a successful import, btnOK_Click offers
    /// to save; SaveConfig and LoadConfig clear it.
    /// </summary>
    private bool configChanged;

    /// <summary>
    /// Created in Load. It holds the date-part order and separator shown in txtDateFormat, and it
    /// maps, checks and parses the date and time columns for both time-series import paths.
    /// </summary>
    private DateColumnParser dateParser;

    /// <summary>
    /// Format string for out-of-order rows; AppendOutOfOrderRows fills it with the later row index
    /// and the text of both rows.
    /// </summary>
    private string timeOrderMessage;

    /// <summary>
    /// Background for header cells in rows 1 to 3 that are read-only because their column is not a
    /// value column.
    /// </summary>
    private Color disabledColor;

    private AutoCompleteStringCollection unitsAutoComplete;

    /// <summary>
    /// Read-only preview of dataTable, created in code under gridHeader inside pnlOut; horizontal
    /// scrolling is mirrored to gridHeader and vertical scrolling is driven by barV.
    /// </summary>
    private ScrollableDataGridView grid;

    /// <summary>
    /// Hidden combo handed to every name cell as its editing control; names typed in any column are
    /// added here, so later columns offer them too.
    /// </summary>
    private ComboBoxWithDefaultText nameComboTemplate;

    private System.ComponentModel.IContainer components;

    internal NButton btnEdit;

    internal CaptionTextBox txtDateFormat;

    public System.Windows.Forms.Label lblDate;

    public System.Windows.Forms.Label lblRows;

    public System.Windows.Forms.Label lblSkip;

    internal ComboBoxWithDefaultText cmbTables;

    internal System.Windows.Forms.Panel pnlOut;

    internal NButton btnCancel;

    internal NButton btnOK;

    private System.Windows.Forms.Label lblTable;

    internal NVScrollBar barV;

    private NCheckBox chk24Hours;

    public System.Windows.Forms.Label lblDecimal;

    private ComboBoxWithDefaultText cmbSkip;

    private ComboBoxWithDefaultText cmbDecimalSymbol;

    private System.Windows.Forms.Label lblSavedNames;

    internal ComboBoxWithDefaultText cmbConfig;

    private StyledToolbar barConfig;

    private NCommand cmdSave;

    private NCommand cmdDelete;

    /// <summary>
    /// Four-row grid whose columns mirror grid's columns and widths; the user edits it to give each
    /// data column a type, name, units and location.
    /// </summary>
    private System.Windows.Forms.DataGridView gridHeader;

    /// <summary>
    /// The order matters: importEvents must be set before setText, which picks the config folder
    /// from it; InitializeComponent must run before CreateGrid adds the grid to pnlOut; and
    /// LayoutControls must come last, because it positions controls next to label widths that only
    /// settle once setText has applied the localized text.
    /// </summary>
    public FormOpenDatabase(FormMain formMain, bool events)
    {
        HelpTopic = 220;
        importedEventCount = 0;
        importEvents = events;
        mainForm = formMain;
        base.Owner = formMain;
        importSucceeded = false;
        configChanged = false;
        InitializeComponent();
        CreateGrid();
        nameComboTemplate = CreateNameCombo(nameOptions);
        setText();
        FormMain.ApplyButtonTheme(this);
        grid.DataError += grid_DataError;
        grid.ColumnAdded += grid_ColumnAdded;
        grid.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
        grid.Scroll += grid_Scroll;
        cmbDecimalSymbol.Items.Add(Localizer2.GetLocalizedString("925"));
        cmbDecimalSymbol.Items.Add(Localizer2.GetLocalizedString("926"));
        cmbDecimalSymbol.SelectedIndex = 0;
        cmbDecimalSymbol.SelectedIndexChanged += cmbDecimalSymbol_SelectedIndexChanged;
        disabledColor = Color.FromArgb(220, 220, 220);
        SetupHeaderGrid();
        unitsAutoComplete = CreateUnitsAutoComplete();
        LayoutControls();
    }

    /// <summary>
    /// Builds the editable, auto-completing combo that BuildHeaderGrid hands to each name cell. The
    /// drop-down height is the item count, but at least 8 rows; the four default names therefore
    /// give 8.
    /// </summary>
    private ComboBoxWithDefaultText CreateNameCombo(string[] items)
    {
        ComboBoxWithDefaultText combo = new ComboBoxWithDefaultText();
        combo.Items.AddRange(items);
        combo.Editable = true;
        combo.EditControl.AutoCompleteMode = AutoCompleteMode.Suggest;
        combo.EditControl.AutoCompleteSource = AutoCompleteSource.CustomSource;
        combo.EditControl.AutoCompleteCustomSource.AddRange(items);
        combo.DropDownItems = Math.Max(items.Length, 8);
        combo.BringToFront();
        combo.Visible = false;
        return combo;
    }

    /// <summary>
    /// Applies localized captions and also derives configFolder from importEvents. That folder is
    /// then passed to ProjectFile.EnsureDirectory before Load lists the .ini files in it.
    /// </summary>
    protected override void setText()
    {
        lblDate.Text = Localizer2.GetLocalizedString("916");
        lblRows.Text = Localizer2.GetLocalizedString("917");
        lblSkip.Text = Localizer2.GetLocalizedString("918");
        lblTable.Text = Localizer2.GetLocalizedString("6105") + AppConstants.ColonSeparator();
        btnCancel.Text = Localizer2.GetLocalizedString("32");
        btnOK.Text = Localizer2.GetLocalizedString("66");
        lblDecimal.Text = Localizer2.GetLocalizedString("920");
        lblSavedNames.Text = Localizer2.GetLocalizedString("921");
        Text = Localizer2.GetLocalizedString("922");
        timeOrderMessage = Localizer2.GetLocalizedString("953");
        configFolder = AppHelpers.GetAppDataDirectory();
        if (importEvents)
        {
            Text = Localizer2.GetLocalizedString("923");
            configFolder += "Import Events";
        }
        else
        {
            Text = Localizer2.GetLocalizedString("924");
            configFolder += "Import Timeseries";
        }
        ProjectFile.EnsureDirectory(configFolder, false);
    }

    /// <summary>
    /// Packs the top-row controls left to right with 6-pixel gaps, because the localized labels
    /// size themselves. For example, if lblTable ends at 105, x is 111; since cmbTables already
    /// starts at 118 it stays put. lblDate is placed right-aligned against txtDateFormat instead.
    /// </summary>
    private void LayoutControls()
    {
        int x = lblTable.Bounds.Right + 6;
        if (x > cmbTables.Location.X)
        {
            cmbTables.Location = new Point(x, cmbTables.Location.Y);
            cmbTables.Width = lblDecimal.Location.X - 6 - x;
        }
        x = lblDecimal.Bounds.Right + 6;
        cmbDecimalSymbol.Location = new Point(x, cmbDecimalSymbol.Location.Y);
        x = x + cmbDecimalSymbol.Width + 6;
        lblSkip.Location = new Point(x, lblSkip.Location.Y);
        x = x + lblSkip.Width + 6;
        cmbSkip.Location = new Point(x, cmbSkip.Location.Y);
        x = x + cmbSkip.Width + 6;
        lblRows.Location = new Point(x, lblRows.Location.Y);
        x = txtDateFormat.Location.X - 6 - lblDate.Width;
        lblDate.Location = new Point(x, lblDate.Location.Y);
        LayoutHelpers.AlignRightOf(barConfig, cmbConfig);
    }

    /// <summary>
    /// The data grid is built in code rather than in InitializeComponent. It hides row and column
    /// headers, because gridHeader above it plays the header role.
    /// </summary>
    private void CreateGrid()
    {
        grid = new ScrollableDataGridView();
        grid.AllowUserToAddRows = false;
        grid.AllowUserToDeleteRows = false;
        grid.AllowUserToResizeRows = false;
        grid.BackgroundColor = SystemColors.ActiveBorder;
        grid.BorderStyle = System.Windows.Forms.BorderStyle.None;
        grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        grid.ColumnHeadersVisible = false;
        grid.Location = new Point(0, 113);
        grid.Margin = new System.Windows.Forms.Padding(6);
        grid.Name = "grid";
        grid.RowHeadersVisible = false;
        grid.RowHeadersWidth = 82;
        grid.Size = new Size(1090, 384);
        grid.TabIndex = 7;
        grid.TabStop = false;
        pnlOut.Controls.Add(grid);
    }

    /// <summary>
    /// Copies the horizontal offset to gridHeader so the type, name, units and location cells stay
    /// over their data columns.
    /// </summary>
    private void grid_Scroll(object sender, ScrollEventArgs e)
    {
        if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
        {
            gridHeader.HorizontalScrollingOffset = grid.HorizontalScrollingOffset;
        }
    }

    /// <summary>
    /// Edit-on-enter lets one click open a type or name combo; the handlers added here commit
    /// combos at once, keep the header from scrolling vertically and swallow bad values.
    /// </summary>
    private void SetupHeaderGrid()
    {
        gridHeader.AllowUserToResizeColumns = false;
        gridHeader.AllowUserToResizeRows = false;
        gridHeader.EditMode = DataGridViewEditMode.EditOnEnter;
        gridHeader.CurrentCellDirtyStateChanged += gridHeader_CurrentCellDirtyStateChanged;
        gridHeader.Scroll += gridHeader_Scroll;
        gridHeader.DataError += gridHeader_DataError;
        gridHeader.CellEndEdit += gridHeader_CellEndEdit;
        gridHeader.EditingControlShowing += gridHeader_EditingControlShowing;
        gridHeader.CellValidating += gridHeader_CellValidating;
    }

    /// <summary>
    /// A typed name is added to that cell's own item list before validation finishes, so the combo
    /// cell can hold a name it did not list.
    /// </summary>
    private void gridHeader_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
    {
        if (e.RowIndex == 1)
        {
            var value = e.FormattedValue?.ToString();
            SetNameCell(e.ColumnIndex, value);
        }
    }

    /// <summary>
    /// Adds name to the name cell's items if absent and selects it. Null or empty names and cells
    /// of other types are ignored, and any exception is swallowed.
    /// </summary>
    private void SetNameCell(int column, string name)
    {
        try
        {
            if (!string.IsNullOrEmpty(name) && gridHeader.Rows[1].Cells[column] is ComboCellTemplate nameCell)
            {
                if (nameCell.Items.IndexOf(name) < 0)
                {
                    nameCell.Items.Add(name);
                }
                nameCell.Value = name;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// The grid reuses one editing TextBox across cells, so the units auto-complete set for row 2
    /// is removed again for row 3; otherwise location cells would suggest units.
    /// </summary>
    private void gridHeader_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
    {
        try
        {
            if (gridHeader.CurrentCell != null)
            {
                if (gridHeader.CurrentCell.RowIndex == 0)
                {
                    e.CellStyle.BackColor = Color.White;
                }
                else if (gridHeader.CurrentCell.RowIndex == 2)
                {
                    if (e.Control is TextBox textBox)
                    {
                        textBox.AutoCompleteMode = AutoCompleteMode.Suggest;
                        textBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
                        textBox.AutoCompleteCustomSource = unitsAutoComplete;
                    }
                }
                else if (gridHeader.CurrentCell.RowIndex == 3 && e.Control is TextBox textBox2)
                {
                    textBox2.AutoCompleteMode = AutoCompleteMode.None;
                    textBox2.AutoCompleteSource = AutoCompleteSource.None;
                    textBox2.AutoCompleteCustomSource = null;
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Clears the offending header cell and suppresses the exception dialog instead of leaving an
    /// invalid value in place.
    /// </summary>
    private void gridHeader_DataError(object sender, DataGridViewDataErrorEventArgs e)
    {
        try
        {
            gridHeader.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = null;
            e.ThrowException = false;
            e.Cancel = true;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Pins vertical scrolling to 0 so the four header rows never scroll out of view.
    /// </summary>
    private void gridHeader_Scroll(object sender, ScrollEventArgs e)
    {
        if (e.ScrollOrientation == ScrollOrientation.VerticalScroll)
        {
            e.NewValue = 0;
        }
    }

    /// <summary>
    /// Commits a combo pick the moment it changes instead of when focus leaves. As a result
    /// CellEndEdit, and with it UpdateColumnState, runs as soon as a type is chosen. Toggling
    /// EditMode lets EndEdit close the editor without reopening it at once.
    /// </summary>
    private void gridHeader_CurrentCellDirtyStateChanged(object sender, EventArgs e)
    {
        if (gridHeader.CurrentCell is DataGridViewComboBoxCell)
        {
            gridHeader.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
            gridHeader.CommitEdit(DataGridViewDataErrorContexts.Commit);
            gridHeader.EndEdit();
            gridHeader.EditMode = DataGridViewEditMode.EditOnEnter;
        }
    }

    /// <summary>
    /// A new type in row 0 updates the enabling and colours of that column. A name committed in row
    /// 1 is added to the shared template's items and auto-complete list so every column can offer
    /// it, and it marks the configuration as changed.
    /// </summary>
    private void gridHeader_CellEndEdit(object sender, DataGridViewCellEventArgs e)
    {
        try
        {
            if (e.RowIndex == 0)
            {
                UpdateColumnState(e.ColumnIndex);
            }
            else if (e.RowIndex == 1)
            {
                string text = gridHeader.Rows[e.RowIndex].Cells[e.ColumnIndex].Value?.ToString();
                if (!string.IsNullOrEmpty(text) && nameComboTemplate.Items.IndexOf(text) < 0)
                {
                    nameComboTemplate.Items.Add(text);
                    nameComboTemplate.EditControl.AutoCompleteCustomSource.Add(text);
                }
                configChanged = true;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Only value columns (type 2) get editable name, units and location cells, with the units and
    /// location rows refilled with localized default text. Other types grey those rows out and
    /// clear them. Types 0 or unmatched show grey data text, and any other type a green type cell
    /// with black data. For an hourly-values column with chk24Hours checked, the following columns
    /// are then relabelled by ApplyHourlyColumns.
    /// </summary>
    private void UpdateColumnState(int column)
    {
        int columnType = GetColumnType(column);
        bool isValue = columnType == 2;
        gridHeader.Rows[1].Cells[column].ReadOnly = !isValue;
        gridHeader.Rows[2].Cells[column].ReadOnly = !isValue;
        gridHeader.Rows[3].Cells[column].ReadOnly = !isValue;
        if (columnType <= 0)
        {
            SetCellColors(gridHeader.Rows[0].Cells[column], NUIManager.Palette.WindowText, gridHeader.BackgroundColor);
            grid.Columns[column].DefaultCellStyle.ForeColor = Color.Gray;
        }
        else
        {
            SetCellColors(gridHeader.Rows[0].Cells[column], NUIManager.Palette.WindowText, Color.LightGreen);
            grid.Columns[column].DefaultCellStyle.ForeColor = Color.Black;
        }
        if (isValue)
        {
            SetCellColors(gridHeader.Rows[1].Cells[column], NUIManager.Palette.WindowText, gridHeader.BackgroundColor);
            SetCellColors(gridHeader.Rows[2].Cells[column], NUIManager.Palette.WindowText, gridHeader.BackgroundColor);
            SetCellColors(gridHeader.Rows[3].Cells[column], NUIManager.Palette.WindowText, gridHeader.BackgroundColor);
            if (gridHeader.Rows[1].Cells[column] is ComboCellTemplate nameCell)
            {
                nameCell.emptyText = Localizer2.GetLocalizedString("943");
            }
            // Overwrites whatever the units and location rows held, which is why LoadColumnConfig
            // assigns the saved units and location only after calling this method.
            SetHeaderValue(2, column, Localizer2.GetLocalizedString("944"));
            SetHeaderValue(3, column, Localizer2.GetLocalizedString("945"));
            if (GetHeaderText(0, column) == hourlyValuesLabel && chk24Hours.Checked)
            {
                ApplyHourlyColumns(column);
                return;
            }
        }
        else
        {
            SetCellColors(gridHeader.Rows[1].Cells[column], NUIManager.Palette.WindowText, disabledColor);
            SetCellColors(gridHeader.Rows[2].Cells[column], NUIManager.Palette.WindowText, disabledColor);
            SetCellColors(gridHeader.Rows[3].Cells[column], NUIManager.Palette.WindowText, disabledColor);
            if (gridHeader.Rows[1].Cells[column] is ComboCellTemplate nameCell)
            {
                nameCell.emptyText = string.Empty;
                nameCell.Value = null;
            }
            SetHeaderValue(2, column, string.Empty);
            SetHeaderValue(3, column, string.Empty);
        }
    }

    /// <summary>
    /// Selection colours match the normal ones, so a selected header cell keeps the colour that
    /// signals its state rather than the selection highlight.
    /// </summary>
    private void SetCellColors(DataGridViewCell cell, Color foreColor, Color backColor)
    {
        cell.Style.BackColor = backColor;
        cell.Style.SelectionBackColor = backColor;
        cell.Style.ForeColor = (cell.Style.SelectionForeColor = foreColor);
    }

    /// <summary>
    /// Runs once before the form is shown: it applies the theme, sets the mode-specific type
    /// labels, decides text versus database input, fills cmbTables, which triggers the first data
    /// load, prepares the date parser and skip list, and lists saved configurations.
    /// </summary>
    private void FormOpenDatabase_Load(object sender, EventArgs e)
    {
        try
        {
            string eventValueLabel = Localizer2.GetLocalizedName("4139");
            string eventKeyLabel = Localizer2.GetLocalizedName("904");
            string keyLabel = Localizer2.GetLocalizedName("119");
            NUIManager.ApplyPalette(this);
            BackColor = NUIManager.Palette.Control;
            pnlOut.BackColor = NUIManager.Palette.Control;
            grid.BackgroundColor = NUIManager.Palette.Control;
            // array is the columnTypes field itself, not a copy, so these assignments change the
            // labels that BuildHeaderGrid and GetColumnType use.
            string[] array = columnTypes;
            if (importEvents)
            {
                chk24Hours.Text = Localizer2.GetLocalizedString("927");
                array[2] = eventValueLabel;
                array[1] = eventKeyLabel;
            }
            else
            {
                array[1] = keyLabel;
                array[2] = valueLabel;
                chk24Hours.Text = Localizer2.GetLocalizedString("928");
            }
            chk24Hours.CheckedChanged += chk24Hours_CheckedChanged;
            AppHelpers.ResizeCheckAndRadioButtons(this);
            string text;
            if (importEvents)
            {
                string extension = Path.GetExtension(filePath);
                // In events mode anything that is not .xls, .xlsx, .mdb or .accdb is read as
                // delimited text.
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".xls") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".xlsx") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".mdb") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".accdb"))
                {
                    isTextData = true;
                }
                else
                {
                    isTextData = false;
                }
                if (isTextData)
                {
                    fileText = File.ReadAllText(filePath);
                }
            }
            else
            {
                // In time-series mode text input means the text came in through fileText with no
                // file path.
                isTextData = filePath == null && fileText != null;
            }
            dataTable = new DataTable();
            if (isTextData)
            {
                string[] separator = new string[2] { "\r\n", "\n" };
                // Both "\r\n" and "\n" are treated as line breaks, and empty lines are dropped, so
                // blank lines in the middle do not become empty rows.
                textLines = fileText.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                if (textLines != null && textLines.Length != 0)
                {
                    lblTable.Text = Localizer2.GetLocalizedString("929");
                    cmbTables.Items.Clear();
                    cmbTables.Items.Add(Localizer2.GetLocalizedString("930"));
                    cmbTables.Items.Add(Localizer2.GetLocalizedString("926"));
                    cmbTables.Items.Add(Localizer2.GetLocalizedString("931"));
                    // Guesses the delimiter from the whole text: tab if any tab occurs, else comma
                    // if any comma occurs, else space. Setting SelectedIndex fires
                    // cmbTables_SelectedIndexChanged, which parses and shows the data.
                    if (fileText.Contains("\t"))
                    {
                        cmbTables.SelectedIndex = 0;
                    }
                    else if (fileText.Contains(","))
                    {
                        cmbTables.SelectedIndex = 1;
                    }
                    else
                    {
                        cmbTables.SelectedIndex = 2;
                    }
                }
                else
                {
                    // Text with no non-empty line has nothing to preview, so the dialog closes
                    // straight away.
                    Close();
                    return;
                }
            }
            else
            {
                LoadTableNames(filePath);
                if (filePath.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                {
                    text = Path.GetFileName(filePath);
                    // Selects the table whose name is the file name with '.' written as '#', e.g.
                    // "rain.csv" becomes "rain#csv".
                    text = text.Replace('.', '#');
                    cmbTables.SelectMatchingItem(text);
                }
            }
            // Repeats the label fit from LayoutControls, because lblTable.Text may have just
            // changed to the delimiter caption for text input.
            int x = lblTable.Bounds.Right + 6;
            if (x > cmbTables.Location.X)
            {
                cmbTables.Width -= x - cmbTables.Location.X;
                cmbTables.Location = new Point(x, cmbTables.Location.Y);
            }
            dateParser = new DateColumnParser();
            txtDateFormat.Text = dateParser.BuildDatePattern();
            // Offers skip counts 0 to 20; the combo is editable, so larger numbers can be typed.
            for (int i = 0; i < 21; i++)
            {
                cmbSkip.Items.Add(i);
            }
            cmbSkip.EditControl.TextChanged += cmbSkip_TextChanged;
            // Data text starts grey; UpdateColumnState turns a column black once it is given a
            // non-default type.
            grid.ReadOnly = true;
            DataGridViewCellStyle dataGridViewCellStyle = grid.DefaultCellStyle.Clone();
            dataGridViewCellStyle.ForeColor = Color.Gray;
            dataGridViewCellStyle.SelectionForeColor = Color.Gray;
            grid.DefaultCellStyle = dataGridViewCellStyle;
            if (!importEvents && targetFileType == null)
            {
                targetFileType = FileType.FromPath(filePath);
            }

            cmdSave.Properties.TooltipText = Localizer2.GetLocalizedString("932") + "...";
            cmdDelete.Properties.TooltipText = Localizer2.GetLocalizedString("933");

            //Get list of configurations
            foreach (var file in Directory.GetFiles(configFolder, "*.ini", SearchOption.TopDirectoryOnly))
            {
                text = Path.GetFileNameWithoutExtension(file);
                cmbConfig.Items.Add(text);
            }

            //Add the button's click event handlers
            cmdSave.Click += cmdSave_Click;
            cmdDelete.Click += cmdDelete_Click;
            cmbConfig.SelectedIndexChanged += cmbConfig_SelectedIndexChanged;
        }
        catch (Exception ex2)
        {
            AppHelpers.ShowErrorDialog(ex2, null);
        }
    }

    /// <summary>
    /// Time-series mode only: swaps entry 2 of every type combo between the value label and the
    /// hourly-values label, and re-selects it in the first value column so the new label shows.
    /// GetColumnType maps both labels to 2. ApplyHourlyColumns then labels or frees the following
    /// columns, but only when that first value column is not column 0.
    /// </summary>
    private void chk24Hours_CheckedChanged(object sender, EventArgs e)
    {
        configChanged = true;
        if (!importEvents)
        {
            int firstValueColumn = -1;
            for (int i = 0; i < gridHeader.Columns.Count; i++)
            {
                if (gridHeader.Rows[0].Cells[i] is ComboCellTemplate typeCell)
                {
                    if (chk24Hours.Checked)
                    {
                        typeCell.Items[2] = hourlyValuesLabel;
                    }
                    else
                    {
                        typeCell.Items[2] = valueLabel;
                    }
                    if (GetColumnType(i) == 2 && firstValueColumn < 0)
                    {
                        firstValueColumn = i;
                        typeCell.Value = typeCell.Items[2];
                    }
                }
            }
            if (firstValueColumn > 0)
            {
                ApplyHourlyColumns(firstValueColumn);
            }
        }
    }

    /// <summary>
    /// Rejects non-numeric text with a message. Valid text re-applies the skip through
    /// cmbSkip_SelectedIndexChanged, because typing does not raise SelectedIndexChanged.
    /// </summary>
    private void cmbSkip_TextChanged(object sender, EventArgs e)
    {
        try
        {
            configChanged = true;
            if (!string.IsNullOrEmpty(cmbSkip.Text))
            {
                Convert.ToInt32(cmbSkip.Text);
                cmbSkip_SelectedIndexChanged(null, null);
            }
        }
        catch
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("98"), MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// For database input, selecting the first table when none is selected triggers the first load.
    /// For text input it looks up the configuration last used for sourceKey in the mode's registry
    /// section; in time-series mode it falls back to the first line of the text, so files with the
    /// same header line reuse a configuration.
    /// </summary>
    private void FormOpenDatabase_Shown(object sender, EventArgs e)
    {
        Refresh();
        if (!isTextData)
        {
            if (cmbTables.SelectedIndex < 0)
            {
                cmbTables.SelectedIndex = 0;
            }
            return;
        }
        string text = null;
        if (!string.IsNullOrEmpty(sourceKey))
        {
            if (importEvents)
            {
                text = AppHelpers.ReadRegistryString("Graph", "Import Events", sourceKey, string.Empty);
            }
            else
            {
                text = AppHelpers.ReadRegistryString("Graph", "Import Timeseries", sourceKey, string.Empty);
            }
        }
        if (string.IsNullOrEmpty(text) && textLines.Length != 0 && !string.IsNullOrEmpty(textLines[0]) && !importEvents)
        {
            text = AppHelpers.ReadRegistryString("Graph", "Import Timeseries", textLines[0], string.Empty);
        }
        if (!string.IsNullOrEmpty(text))
        {
            cmbConfig.SelectMatchingItem(text);
        }
    }

    /// <summary>
    /// DialogResult is decided here and not in the click handlers, so any way of closing reports OK
    /// only after a successful import, and in time-series mode only with a target file.
    /// </summary>
    private void FormOpenDatabase_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (importSucceeded && (importEvents || targetFileType != null))
        {
            base.DialogResult = DialogResult.OK;
        }
        else
        {
            base.DialogResult = DialogResult.Cancel;
        }
    }

    /// <summary>
    /// barV drives the grid's first visible row; its Minimum is the skip count, so skipped rows
    /// cannot be scrolled back into view with it.
    /// </summary>
    private void barV_ValueChanged(object sender, ScrollBarEventArgs e)
    {
        grid.FirstDisplayedScrollingRowIndex = barV.Value;
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Checks, in order: at least two columns; at least one value column, else in time-series mode
    /// the fixed-layout ImportHourlyRainfall is tried; a name, units and location for each value
    /// column; the date columns through dateParser. It then imports, offers to save a changed
    /// configuration and records which configuration was used for this source in the registry.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        hasKeyColumn = false;
        int columnCount = grid.Columns.Count;
        if (!importEvents)
        {
            for (int i = 0; i < columnCount; i++)
            {
                if (GetColumnType(i) == 1)
                {
                    hasKeyColumn = true;
                    break;
                }
            }
        }
        if (columnCount < 2)
        {
            ShowError(Localizer2.GetLocalizedString("934"));
            return;
        }
        int column;
        // Leaves column at the first value column, or at columnCount if there is none.
        for (column = 0; column < columnCount && GetColumnType(column) != 2; column++)
        {
        }
        if (column >= columnCount)
        {
            if (importEvents)
            {
                ShowError(Localizer2.GetLocalizedString("935"));
                return;
            }
            if (ImportHourlyRainfall())
            {
                importSucceeded = true;
                Close();
                return;
            }
            ShowError(Localizer2.GetLocalizedString("936"));
            return;
        }
        if (!importEvents)
        {
            for (column = 0; column < columnCount; column++)
            {
                // Only columns labelled exactly with valueLabel are checked here; a column showing
                // the hourly-values label skips these checks.
                if (!(GetHeaderText(0, column) == valueLabel))
                {
                    continue;
                }
                if (string.IsNullOrEmpty(GetHeaderText(1, column)))
                {
                    ShowError(Localizer2.GetLocalizedString("937"));
                    EditHeaderCell(1, column);
                    return;
                }
                if (string.IsNullOrEmpty(GetHeaderText(2, column)))
                {
                    ShowError(Localizer2.GetLocalizedString("938"));
                    EditHeaderCell(2, column);
                    return;
                }
                // Location may be empty when a key column exists, because ImportKeyedTimeseries
                // names each location after the key text.
                if (string.IsNullOrEmpty(GetHeaderText(3, column)) && !hasKeyColumn)
                {
                    ShowError(Localizer2.GetLocalizedString("939"));
                    EditHeaderCell(3, column);
                    return;
                }
            }
        }
        if (!dateParser.TryLoadColumns(gridHeader.Rows[0], GetColumnType, hasKeyColumn, out var message))
        {
            ShowError(message);
            return;
        }
        if (hasKeyColumn)
        {
            if (!ImportKeyedTimeseries())
            {
                return;
            }
            importSucceeded = true;
        }
        else
        {
            if (!ImportTimeseries())
            {
                return;
            }
            importSucceeded = true;
        }
        if (configChanged && FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("942"), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
        {
            string configName;
            // An already-selected configuration is overwritten silently; otherwise the user names
            // a new one. If they cancel, PromptConfigName returns null and SaveConfig does
            // nothing.
            if (cmbConfig.SelectedIndex >= 0)
            {
                configName = cmbConfig.Text;
                SaveConfig(configName, false);
            }
            else
            {
                configName = PromptConfigName();
                SaveConfig(configName, true);
            }
        }
        string selectedConfig = cmbConfig.Text;
        // Without a selected configuration there is nothing to remember, so the form just closes.
        if (cmbConfig.SelectedIndex < 0 || string.IsNullOrEmpty(selectedConfig))
        {
            Close();
            return;
        }
        if (isTextData)
        {
            if (!string.IsNullOrEmpty(sourceKey))
            {
                string key = sourceKey;
                if (importEvents)
                {
                    AppHelpers.WriteRegistryString("Graph", "Import Events", key, selectedConfig);
                }
                else
                {
                    AppHelpers.WriteRegistryString("Graph", "Import Timeseries", key, selectedConfig);
                }
            }
            // In time-series mode the first text line is stored as a second key, matching the
            // fallback lookup in FormOpenDatabase_Shown.
            if (textLines.Length != 0 && !string.IsNullOrEmpty(textLines[0]))
            {
                string key = textLines[0];
                if (!importEvents)
                {
                    AppHelpers.WriteRegistryString("Graph", "Import Timeseries", key, selectedConfig);
                }
            }
        }
        else
        {
            string key = GetSourceKey();
            if (importEvents)
            {
                AppHelpers.WriteRegistryString("Graph", "Import Events", key, selectedConfig);
            }
            else
            {
                AppHelpers.WriteRegistryString("Graph", "Import Timeseries", key, selectedConfig);
            }
        }
        Close();
    }

    /// <summary>
    /// Returns null for an empty cell; callers test with string.IsNullOrEmpty.
    /// </summary>
    private string GetHeaderText(int row, int column)
    {
        return gridHeader.Rows[row].Cells[column].Value?.ToString();
    }

    private void SetHeaderValue(int row, int column, object value)
    {
        gridHeader.Rows[row].Cells[column].Value = value;
    }

    /// <summary>
    /// Moves focus to the cell and opens its editor with the text selected, so the user can fix the
    /// value the last error named.
    /// </summary>
    private void EditHeaderCell(int row, int column)
    {
        gridHeader.CurrentCell = gridHeader.Rows[row].Cells[column];
        gridHeader.BeginEdit(selectAll: true);
    }

    private void ShowError(string message)
    {
        FormMessage.ShowTextWithCaptionAndIcon(message, Text, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Caches the file name in sourceKey the first time it is needed, so later calls reuse it even
    /// if filePath changes.
    /// </summary>
    private string GetSourceKey()
    {
        if (sourceKey == null)
        {
            sourceKey = Path.GetFileName(filePath);
        }
        return sourceKey + "=>" + cmbTables.Text;
    }

    /// <summary>
    /// Sizes columns to an even share of the grid width, at least minColumnWidth, then fits the
    /// form: it widens to the minimum width when columns are narrow, caps at maxClientWidth when
    /// the grid is wide, and otherwise hugs the grid. Example: a 1000-pixel grid with 4 columns
    /// gives (1000 - 17) / 4 = 245 per column; with 20 columns the share is 49, so 81 is used.
    /// </summary>
    private void LayoutGrid()
    {
        grid.Width = pnlOut.Width - barV.Width;
        int width = (grid.Width - 17) / grid.Columns.Count;
        int i;
        if (width < minColumnWidth)
        {
            width = minColumnWidth;
        }
        else
        {
            minColumnWidth = width;
        }
        for (i = 0; i < grid.Columns.Count; i++)
        {
            grid.Columns[i].Width = width;
        }
        double totalWidth = width * grid.Columns.Count;
        int clientHeight = ClientSize.Height;
        if (clientHeight < btnCancel.Bottom + Spacing)
        {
            clientHeight = btnCancel.Bottom + Spacing;
        }
        int minWidth = btnEdit.Location.X + btnEdit.Width + 30;
        if (minWidth < MinClientWidth)
        {
            minWidth = MinClientWidth;
        }
        if (totalWidth < (double)minWidth)
        {
            ClientSize = new Size(minWidth, clientHeight);
            pnlOut.Width = minWidth - 30;
        }
        else if (grid.Width > maxClientWidth)
        {
            if (maxClientWidth < btnEdit.Bounds.Right + 12)
            {
                maxClientWidth = btnEdit.Bounds.Right + 12;
            }
            ClientSize = new Size(maxClientWidth, clientHeight);
            pnlOut.Width = maxClientWidth - 30;
        }
        else
        {
            width = grid.Width + 30 + ScrollBarAllowance;
            ClientSize = new Size(width, clientHeight);
            pnlOut.Width = grid.Width + ScrollBarAllowance;
        }
        // Whatever branch ran, the panel width is reset here to the client width less a scaled
        // 30-pixel margin, and Cancel and OK are right-aligned under it.
        int x = ClientSize.Width - AppHelpers.ScaleHorizontal(30);
        pnlOut.Width = x;
        x = x - btnCancel.Width + pnlOut.Location.X;
        btnCancel.Location = new Point(x, btnCancel.Location.Y);
        x = x - Spacing - btnOK.Width;
        btnOK.Location = new Point(x, btnOK.Location.Y);
        // In events mode only the type row is needed, so the data grid starts one header row down;
        // otherwise all four header rows sit above it. BuildHeaderGrid sets gridHeader's height to
        // this top, which hides rows 1 to 3 in events mode.
        if (importEvents)
        {
            grid.Location = new Point(0, headerRowHeight - 1);
        }
        else
        {
            grid.Location = new Point(0, headerRowHeight * 4);
        }
        barV.Value = barV.Minimum;
        grid.Height = pnlOut.Height - grid.Location.Y - 1;
        if (grid.Rows.Count == 0)
        {
            return;
        }
        // barV is shown only when more rows remain after the skipped ones than fit, e.g. a
        // 400-pixel grid with 20-pixel rows shows 20, so 30 rows with 5 skipped need the bar.
        int visibleRows = grid.Height / grid.Rows[0].Height;
        if (grid.Rows.Count - skipRows > visibleRows)
        {
            barV.Visible = true;
            barV.BringToFront();
            barV.Maximum = grid.Rows.Count;
        }
        else
        {
            barV.Visible = false;
        }
        BuildHeaderGrid();
        grid.SendToBack();
    }

    /// <summary>
    /// Rebuilds the header from scratch every time the data changes, one column per data column
    /// with matching width and FillWeight. Every type starts at columnTypes[0], and rows 1 to 3
    /// start read-only and greyed, so any earlier mapping is lost until a configuration is loaded
    /// again.
    /// </summary>
    private void BuildHeaderGrid()
    {
        gridHeader.Rows.Clear();
        gridHeader.Columns.Clear();
        for (int i = 0; i < grid.Columns.Count; i++)
        {
            gridHeader.Columns.Add("col" + i.ToString(), "col" + i.ToString());
            gridHeader.Columns[i].Width = grid.Columns[i].Width;
            gridHeader.Columns[i].FillWeight = grid.Columns[i].FillWeight;
        }
        gridHeader.Rows.Add(4);
        gridHeader.Size = new Size(grid.Width, grid.Location.Y);
        gridHeader.Visible = true;
        for (int j = 0; j < grid.Columns.Count; j++)
        {
            ComboCellTemplate cell;
            gridHeader.Rows[0].Cells[j] = cell = new ComboCellTemplate(columnTypes);
            cell.Value = columnTypes[0];
            cell.Style.SelectionBackColor = (cell.Style.BackColor = gridHeader.BackgroundColor);
            cell.Style.SelectionForeColor = (cell.Style.ForeColor = NUIManager.Palette.WindowText);
            gridHeader.Rows[1].Cells[j] = cell = new ComboCellTemplate(nameOptions);
            cell.AutoComplete = true;
            cell.SetAcceptsTypedValues(true);
            // Every name cell shares nameComboTemplate as its editing combo, so items added
            // through one column are offered in all of them.
            cell.SetEditingComboBox(nameComboTemplate);
            cell.Style.SelectionBackColor = (cell.Style.BackColor = gridHeader.BackgroundColor);
            cell.Style.SelectionForeColor = (cell.Style.ForeColor = NUIManager.Palette.WindowText);
            gridHeader.Rows[1].Cells[j].ReadOnly = true;
            gridHeader.Rows[2].Cells[j].ReadOnly = true;
            gridHeader.Rows[3].Cells[j].ReadOnly = true;
            SetCellColors(gridHeader.Rows[1].Cells[j], NUIManager.Palette.WindowText, disabledColor);
            SetCellColors(gridHeader.Rows[2].Cells[j], NUIManager.Palette.WindowText, disabledColor);
            SetCellColors(gridHeader.Rows[3].Cells[j], NUIManager.Palette.WindowText, disabledColor);
        }
        // Clearing the current cell keeps a header cell from opening its editor or showing as
        // selected right after a rebuild.
        gridHeader.CurrentCell = null;
    }


    /// <summary>
    /// Suggestions offered when typing units in row 2 of the header; the list is built once in the
    /// constructor and shared by every units cell.
    /// </summary>
    private AutoCompleteStringCollection CreateUnitsAutoComplete()
    {
        List<string> range = new List<string>
        {
            FieldCatalog.GetCubicMetersPerSecondLabel(),
                "m" + Properties.Resources.strSuper3 + "/h",
                "cfs",
                "m",
                "ft",
                "m/s",
                "ft/s",
                "mm/hr",
                "in/hr",
                "mm",
                "in",
                "mg/l",
                "mg",
                "pH",
                "Deg. C",
                "Deg. F"
        };
        AutoCompleteStringCollection autoCompleteStringCollection = new AutoCompleteStringCollection();
        autoCompleteStringCollection.AddRange(range.ToArray());
        return autoCompleteStringCollection;
    }

    private void cmbDecimalSymbol_SelectedIndexChanged(object sender, EventArgs e)
    {
        configChanged = true;
    }

    /// <summary>
    /// Labels up to 23 columns after firstColumn with placeholder text running from 2 to 24 and
    /// locks their type cells; columns further right are reset to the default type. Unchecking
    /// unlocks them and resets them to the default. For example, with the hourly column at 3,
    /// columns 4 to 26 read as hours 2 to 24.
    /// </summary>
    private void ApplyHourlyColumns(int firstColumn)
    {
        int hour = 2;
        for (var col = firstColumn + 1; col < gridHeader.Columns.Count; col++)
        {
            if (gridHeader.Rows[0].Cells[col] is not ComboCellTemplate typeCell)
                continue;
            if (chk24Hours.Checked)
            {
                gridHeader.Rows[0].Cells[col].ReadOnly = true;
                if (hour < 25)
                {
                    typeCell.emptyText = valueLabel + " " + hour;
                    // A null value with placeholder text shows the hour label while leaving the
                    // column untyped, so UpdateColumnState greys it and it is not imported as its
                    // own series.
                    typeCell.Value = null;
                }
                else
                {
                    typeCell.emptyText = null;
                    typeCell.Value = columnTypes[0];
                }
            }
            else
            {
                gridHeader.Rows[0].Cells[col].ReadOnly = false;
                gridHeader.Rows[0].Cells[col].Value = columnTypes[0];
            }
            UpdateColumnState(col);
            hour++;
        }
    }

    /// <summary>
    /// Fills cmbTables with the file's tables or sheets. It returns false with no change when the
    /// path is empty or missing, and shows an error naming the path when no table is found.
    /// </summary>
    private bool LoadTableNames(string path)
    {
        if (!string.IsNullOrEmpty(path) && File.Exists(path))
        {
            List<string> list = GetTableNames(path);
            if (list.Count == 0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("946") + path, MessageBoxIcon.Hand);
                return false;
            }
            cmbTables.Items.Clear();
            for (var i = 0; i < list.Count; i++)
            {
                cmbTables.Items.Add(list[i]);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Tries Excel first. When that fails or the file is not a spreadsheet, it lists OLE DB tables,
    /// and for .accdb and .mdb files also views, using column 2 of each schema row as the name.
    /// </summary>
    private List<string> GetTableNames(string path)
    {
        List<string> list = new List<string>();
        if (TryGetExcelSheetNames(list, path))
        {
            return list;
        }
        OleDbConnection oleDbConnection = FormImport.OpenDatabase(path);
        if (oleDbConnection == null)
        {
            return list;
        }

        DataTable oleDbSchemaTable = oleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[4] { null, null, null, "TABLE" });
        for (var i = 0; i < oleDbSchemaTable.Rows.Count; i++)
        {
            list.Add(oleDbSchemaTable.Rows[i].ItemArray.GetValue(2).ToString());
        }
        string extension = Path.GetExtension(path);
        if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".accdb") || AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".mdb"))
        {
            oleDbSchemaTable = oleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Views, new object[3]);
            for (var i = 0; i < oleDbSchemaTable.Rows.Count; i++)
            {
                list.Add(oleDbSchemaTable.Rows[i].ItemArray.GetValue(2).ToString());
            }
        }
        oleDbConnection.Close();
        return list;
    }

    /// <summary>
    /// Loads the chosen table or delimiter into dataTable and binds it, while the form is disabled
    /// and shows a wait cursor. For database input it then clears the configuration selection and
    /// re-selects the one remembered for "file=&gt;table". The finally block re-enables the form
    /// even after the early returns.
    /// </summary>
    private void cmbTables_SelectedIndexChanged(object sender, EventArgs e)
    {
        OleDbConnection oleDbConnection = null;
        try
        {
            configChanged = true;
            AppHelpers.ShowWaitCursor();
            this.Enabled = false;
            if (isTextData)
            {
                LoadTextData();
                return;
            }
            string text = cmbTables.Text;
            if (text != null)
                text = text.Trim();
            if (string.IsNullOrWhiteSpace(text))
            {
                grid.DataSource = null;
                return;
            }
            // Excel is tried first; any failure there falls back to OLE DB.
            if (!TryLoadExcelSheet(filePath, text))
            {
                oleDbConnection = FormImport.OpenDatabase(filePath);
                if (oleDbConnection == null)
                {
                    grid.DataSource = null;
                    return;
                }
                // Brackets the table name and doubles any ']' inside it, so "A]B" becomes [A]]B]
                // and the name cannot end the bracket early.
                var oleDbCommand = new OleDbCommand($"Select * from [{text.Replace("]", "]]")}]");
                var oleDbDataAdapter = new OleDbDataAdapter(oleDbCommand);
                oleDbCommand.Connection = oleDbConnection;
                dataTable = new DataTable();
                oleDbDataAdapter.Fill(dataTable);
            }
            grid.AutoGenerateColumns = true;
            grid.DataSource = dataTable;
            minColumnWidth = 81;
            LayoutGrid();
            if (oleDbConnection != null)
            {
                oleDbConnection.Close();
                oleDbConnection = null;
            }
            // Clears the previous source's configuration so the lookup below selects only one tied
            // to this table.
            cmbConfig.SelectedIndex = -1;
            string configName = GetSourceKey();
            configName = (!importEvents) ? AppHelpers.ReadRegistryString("Graph", "Import Timeseries", configName, string.Empty) : AppHelpers.ReadRegistryString("Graph", "Import Events", configName, string.Empty);
            if (!string.IsNullOrEmpty(configName))
            {
                cmbConfig.SelectMatchingItem(configName);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            this.Enabled = true;
            AppHelpers.ResetCursor();
            oleDbConnection?.Close();
        }
    }

    /// <summary>
    /// Runs only for .xls, .xlsx and .csv paths. It opens the workbook read-only in a hidden Excel
    /// instance without alerts, lists its sheet names, and in the finally block closes without
    /// saving, quits and releases the COM objects. On any exception it breaks into an attached
    /// debugger, writes to the console and returns false.
    /// </summary>
    private bool TryGetExcelSheetNames(List<string> sheetNames, string path)
    {
        try
        {
            Microsoft.Office.Interop.Excel.Application application = null;
            Workbook workbook = null;
            try
            {
                if (!IsExcelFile(path))
                {
                    return false;
                }
                // Creates the COM object for this class id and casts it to the Excel Application
                // interface.
                Microsoft.Office.Interop.Excel.Application excel = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                excel.Visible = false;
                excel.DisplayAlerts = false;
                application = excel;
                workbook = application.Workbooks.Open(path, false, true);
                foreach (Worksheet sheet in workbook.Sheets)
                {
                    sheetNames.Add(sheet.Name);
                }
                return true;
            }
            finally
            {
                if (application != null)
                {
                    if (workbook != null)
                    {
                        workbook.Close(false);
                        Marshal.ReleaseComObject(workbook);
                    }
                    application.Quit();
                    Marshal.ReleaseComObject(application);
                    application = null;
                }
            }
        }
        catch (Exception ex)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
            Console.Write(ex.ToString());
        }
        return false;
    }

    /// <summary>
    /// Copies one sheet into a new dataTable with columns named Col0, Col1, ... The extent runs
    /// from A1 to the sheet's last used cell. Reading a whole column per COM call rather than cell
    /// by cell keeps the number of calls equal to the column count.
    /// </summary>
    private bool TryLoadExcelSheet(string path, string sheetName)
    {
        try
        {
            if (!IsExcelFile(path))
                return false;
            // OLE DB lists sheets with a trailing '$', so "Sheet1$" is matched as "Sheet1".
            if (sheetName.EndsWith("$"))
            {
                sheetName = sheetName.Substring(0, sheetName.Length - 1);
            }
            Microsoft.Office.Interop.Excel.Application application = null;
            Workbook workbook = null;
            try
            {
                application = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                application.Visible = false;
                application.DisplayAlerts = false;
                workbook = application.Workbooks.Open(path, false, true);
                Worksheet worksheet = null;
                foreach (Worksheet sheet in workbook.Sheets)
                {
                    if (sheet.Name == sheetName)
                    {
                        worksheet = sheet;
                        break;
                    }
                }

                if (worksheet == null)
                {
                    return false;
                }

                Range range = worksheet.Cells.SpecialCells(XlCellType.xlCellTypeLastCell);
                var columnCount = range.Column;
                var rowCount = range.Row;
                var values = new object[rowCount, columnCount];
                mainForm.SetProgressBar(Localizer2.GetLocalizedString("959"), columnCount);
                // step is the count divided by 100, so the bar advances about every hundredth
                // column; with fewer than 100 columns step is 0 and it advances on every column.
                int step = columnCount / 100;
                int counter = 0;
                for (var i = 1; i <= columnCount; i++)
                {
                    var firstCell = worksheet.Cells[1, i];
                    var lastCell = worksheet.Cells[rowCount, i];

                    range = worksheet.Range[firstCell, lastCell];

                    Array columnValues = range.Cells.Value;
                    for (var j = 1; j <= rowCount; j++)
                    {
                        // The range value is a one-based 2-D array, so row j of this column is at
                        // (j, 1).
                        values[j - 1, i - 1] = columnValues?.GetValue(j, 1);
                    }
                    counter++;
                    if (counter > step)
                    {
                        counter = 0;
                        mainForm.SetRange(i, 1);
                    }
                }
                dataTable = new DataTable();
                for (var i = 0; i < columnCount; i++)
                {
                    dataTable.Columns.Add("Col" + i.ToString());
                }
                mainForm.SetProgressBar(Localizer2.GetLocalizedString("959"), rowCount);
                step = rowCount / 100;
                counter = 0;
                for (var i = 0; i < rowCount; i++)
                {
                    DataRow dataRow = dataTable.NewRow();
                    for (var j = 0; j < columnCount; j++)
                    {
                        dataRow[j] = values[i, j];
                    }
                    dataTable.Rows.Add(dataRow);
                    counter++;
                    if (counter > step)
                    {
                        counter = 0;
                        mainForm.SetRange(i, 1);
                    }
                }
                mainForm.CloseBar();
                return true;
            }
            finally
            {
                if (application != null)
                {
                    if (workbook != null)
                    {
                        workbook.Close(false);
                        Marshal.ReleaseComObject(workbook);
                    }
                    application.Quit();
                    Marshal.ReleaseComObject(application);
                    application = null;
                }
            }
        }
        catch (Exception ex)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
            Console.Write(ex.ToString());
        }
        return false;
    }

    /// <summary>
    /// Case-insensitive extension test; .csv counts as Excel, so CSV files are also opened through
    /// Excel first.
    /// </summary>
    private bool IsExcelFile(string path)
    {
        string extension = Path.GetExtension(path);
        if (string.IsNullOrEmpty(extension))
        {
            return false;
        }
        extension = extension.ToLower();
        if (!(extension == ".xls") && !(extension == ".xlsx") && !(extension == ".csv"))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Splits every line of textLines on the chosen delimiter into a fresh set of string columns
    /// named col0, col1, ... The column count grows to the widest line, and shorter lines are
    /// padded with nulls. It then binds the grid, lays it out and re-applies the skip count.
    /// </summary>
    private void LoadTextData()
    {
        char[] array = new char[1];
        if (cmbTables.SelectedIndex == 0)
        {
            array[0] = '\t';
        }
        else if (cmbTables.SelectedIndex == 1)
        {
            array[0] = ',';
        }
        else
        {
            array[0] = ' ';
        }
        mainForm.SetProgressBar(Localizer2.GetLocalizedString("947"), textLines.Length);
        int step = textLines.Length / 100;
        int counter = 0;
        grid.DataSource = null;
        if (dataTable == null)
        {
            dataTable = new DataTable();
        }
        dataTable.Rows.Clear();
        dataTable.Columns.Clear();
        for (var i = 0; i < textLines.Length; i++)
        {
            string line = textLines[i];
            string[] fields;
            // Tab and comma keep empty fields, so "a,,b" gives three columns; space drops them, so
            // runs of spaces act as one separator and "a   b" gives two.
            if (cmbTables.SelectedIndex == 0 || cmbTables.SelectedIndex == 1)
            {
                fields = line.Split(array, StringSplitOptions.None);
            }
            else
            {
                fields = line.Split(array, StringSplitOptions.RemoveEmptyEntries);
            }
            if (fields.Length > dataTable.Columns.Count)
            {
                for (var j = dataTable.Columns.Count; j < fields.Length; j++)
                {
                    dataTable.Columns.Add("col" + j.ToString());
                }
            }
            object[] rowValues = new object[dataTable.Columns.Count];
            for (var j = 0; j < fields.Length; j++)
            {
                rowValues[j] = fields[j];
            }
            dataTable.Rows.Add(rowValues);
            counter++;
            if (counter > step)
            {
                counter = 0;
                mainForm.SetRange(i, 1);
            }
        }
        mainForm.CloseBar();
        grid.AutoGenerateColumns = true;
        grid.DataSource = dataTable;
        minColumnWidth = 81;
        LayoutGrid();
        cmbSkip_SelectedIndexChanged(null, null);
    }

    /// <summary>
    /// With more than 600 columns each width and FillWeight is set to 65535 divided by the count
    /// (1000 columns give 65). This keeps their sum within 65535, the cap DataGridView puts on the
    /// total of fill weights.
    /// </summary>
    private void grid_ColumnAdded(object sender, DataGridViewColumnEventArgs e)
    {
        if (grid.DataSource is DataTable source && source.Columns.Count > 600)
        {
            var width = 65535 / source.Columns.Count;
            e.Column.Width = width;
            e.Column.FillWeight = width;
        }
    }

    /// <summary>
    /// Reads the skip count (0 for unparsable text) and scrolls the grid past those rows. A count
    /// not below the row count is refused with a message giving both numbers, and skipRows keeps
    /// its old value.
    /// </summary>
    private void cmbSkip_SelectedIndexChanged(object sender, EventArgs e)
    {
        var rows = AppHelpers.ToIntOrZero(cmbSkip.Text);
        configChanged = true;
        if (rows < grid.Rows.Count)
        {
            skipRows = rows;
            grid.FirstDisplayedScrollingRowIndex = skipRows;
            if (barV.Visible)
            {
                barV.Minimum = skipRows;
                barV.Value = skipRows;
                barV_ValueChanged(barV, null);
            }
        }
        else
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("948"), grid.Rows.Count, rows), MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Imports the first value column, or every value column when chk24Hours is unchecked in
    /// time-series mode, row by row from the skip count on. The date comes from dateParser. Time
    /// series go into targetFileType, one location per channel; in events mode each positive value
    /// becomes an event lasting that many hours. Problem messages are collected and shown for
    /// confirmation at the end.
    /// </summary>
    private bool ImportTimeseries()
    {
        StringBuilder stringBuilder = new StringBuilder();
        try
        {
            bool commaDecimal = cmbDecimalSymbol.SelectedIndex == 1;
            dateParser.Configure(importEvents, chk24Hours.Checked, AppHelpers.ToIntOrZero(cmbSkip.Text));
            dateParser.MapColumns(gridHeader.Rows[0], GetColumnType);
            int firstRow = AppHelpers.ToIntOrZero(cmbSkip.Text);
            if (!dateParser.HasRequiredColumns())
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("949"), MessageBoxIcon.Hand);
                return false;
            }
            List<Channel> channels = new List<Channel>();
            for (var i = 0; i < grid.Columns.Count; i++)
            {
                if (GetColumnType(i) != 2)
                {
                    continue;
                }
                Channel channel;
                if (importEvents)
                {
                    channel = new Channel("events", "", i);
                }
                else
                {
                    channel = new Channel(GetHeaderText(1, i), GetHeaderText(2, i), i);
                }
                channels.Add(channel);
                // Events mode and hourly mode both use one channel only, so the loop stops after
                // the first value column.
                if (importEvents || chk24Hours.Checked)
                {
                    break;
                }
                channel.Description = GetHeaderText(3, i);
            }
            if (channels.Count == 0)
            {
                return false;
            }

            dateParser.Initialize();
            DateTime date = DateTime.Now;
            DateTime previousDate = default(DateTime);
            bool askOnInvalid = true;
            int invalidAction = 2;
            List<DateTime> dates = new List<DateTime>();
            List<float> values = new List<float>();
            int keyColumn = -1;
            List<string> keys = new List<string>();
            // In events mode the first type-1 column supplies each event's group text.
            if (importEvents)
            {
                for (var col = 0; col < dataTable.Columns.Count; col++)
                {
                    if (GetColumnType(col) == 1)
                    {
                        keyColumn = col;
                        break;
                    }
                }
            }
            var progress = (importEvents) ? new ProgressCounter(Text + "...", grid.Rows.Count, false) : new ProgressCounter(Localizer2.GetLocalizedString("950"), grid.Rows.Count, false);

            for (var row = firstRow; row < dataTable.Rows.Count; row++)
            {
                progress.Increment(0);

                string[] fields = dataTable.Rows[row].ItemArray.Select(x => x != null ? x.ToString() : string.Empty).ToArray();

                // A row whose date cannot be parsed is skipped; TryParseRow records the reason in
                // stringBuilder.
                if (!dateParser.TryParseRow(fields, row, ref date, stringBuilder))
                    continue;
                // previousDate starts at DateTime's default, so the first parsed row is never
                // reported. Later rows are reported when not strictly later than the one before,
                // with both rows' text.
                if (!importEvents && date <= previousDate)
                {
                    AppendOutOfOrderRows(stringBuilder, row - 1);
                }
                previousDate = date;
                for (var col = 0; col < channels.Count; col++)
                {
                    float value = ParseValue(fields[channels[col].Order], commaDecimal, out var invalid);
                    if (importEvents)
                    {
                        string key;
                        // Only valid values above zero become events; zeros, negatives and
                        // unparsable cells are dropped without asking.
                        if (!invalid && value > 0f)
                        {
                            dates.Add(date);
                            values.Add(value);
                            key = string.Empty;
                            if (keyColumn >= 0)
                            {
                                object obj = fields[keyColumn];
                                if (obj != null)
                                {
                                    key = obj.ToString();
                                }
                            }
                            keys.Add(key);
                        }
                        continue;
                    }
                    // Asks once, on the first invalid value. Choice 2 aborts the import, 1 keeps
                    // invalid values as 0 and 0 drops them; the answer then applies to every later
                    // invalid value.
                    if (invalid & askOnInvalid)
                    {
                        askOnInvalid = false;
                        invalidAction = AskInvalidValueAction();
                        if (invalidAction == 2)
                        {
                            return false;
                        }
                    }
                    if (chk24Hours.Checked)
                    {
                        // Hourly mode: the row's date is cut to midnight, the value column is
                        // stored at midnight, and each of up to 23 further columns adds one hour.
                        // With the value in column 3 and 30 columns, columns 4 to 26 become 01:00
                        // to 23:00; with only 10 columns, the rows end at column 9.
                        DateTime hourDate = new DateTime(date.Year, date.Month, date.Day);
                        if (!invalid || (invalid && invalidAction == 1))
                        {
                            dates.Add(hourDate);
                            values.Add(value);
                        }
                        int lastColumn = channels[col].Order + 24;
                        if (lastColumn > dataTable.Columns.Count)
                        {
                            lastColumn = dataTable.Columns.Count;
                        }
                        for (int hourColumn = channels[col].Order + 1; hourColumn < lastColumn; hourColumn++)
                        {
                            value = ParseValue(fields[hourColumn], commaDecimal, out invalid);
                            if (invalid & askOnInvalid)
                            {
                                askOnInvalid = false;
                                invalidAction = AskInvalidValueAction();
                                if (invalidAction == 2)
                                {
                                    return false;
                                }
                            }
                            hourDate = hourDate.AddHours(1.0);
                            if (!invalid || (invalid && invalidAction == 1))
                            {
                                dates.Add(hourDate);
                                values.Add(value);
                            }
                        }
                    }
                    else if (!invalid || (invalid && invalidAction == 1))
                    {
                        channels[col].Timestamps.Add(date);
                        channels[col].Values.Add(value);
                    }
                }
            }
            if (!importEvents)
            {
                for (var i = 0; i < channels.Count; i++)
                {
                    // Each channel becomes a function named and unit-labelled from the header,
                    // with one location named by its location row; in hourly mode the single
                    // channel gets the shared dates and values lists.
                    FunctionType functionType = targetFileType.GetOrAddFunction(null, channels[i].Name, channels[i].Units);
                    if (chk24Hours.Checked)
                    {
                        functionType.GetOrAddLocation(GetHeaderText(3, channels[i].Order)).SetData(dates, values, true);
                    }
                    else
                    {
                        functionType.GetOrAddLocation(channels[i].Description).SetData(channels[i].Timestamps, channels[i].Values, true);
                    }
                    channels[i] = null;
                }
            }
            // Collected messages are shown in an editor; anything but OK makes the method return
            // false, so btnOK_Click leaves the dialog open.
            if (stringBuilder.Length > 0 && !ConfirmMessages(stringBuilder.ToString()))
            {
                return false;
            }
            if (importEvents && dates.Count > 0)
            {
                importedEventCount = 0;
                // In events mode, checking chk24Hours clears the existing events before adding, so
                // the import replaces them instead of adding to them.
                if (chk24Hours.Checked)
                {
                    mainForm.Graph.EventsManager.ClearEvents();
                }
                int counter = 1;
                for (var i = 0; i < dates.Count; i++)
                {
                    // Each event starts at the row date and ends value hours later, e.g. 10:00
                    // with 2.5 ends at 12:30. Its label comes from method_73 with a counter that
                    // starts at 1, and its group is set from the key text.
                    DisaggregationEngine.StormEvent stormEvent = new DisaggregationEngine.StormEvent
                    {
                        StartTime = dates[i],
                        EndTime = dates[i].AddHours(values[i]),
                        Label = mainForm.Graph.EventsManager.method_73(ref counter)
                    };
                    stormEvent.Duration = stormEvent.EndTime - stormEvent.StartTime;
                    stormEvent.Group.SetGroupsFromText(keys[i]);
                    mainForm.Graph.EventsManager.AddOrReplaceEvent(stormEvent);
                    importedEventCount++;
                }
                mainForm.Graph.EventsManager.RenumberEvents(null, true, true);
            }
            return true;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return false;
        }
        finally
        {
            mainForm.CloseBar();
            stringBuilder.Length = 0;
        }
    }

    /// <summary>
    /// Maps a column's type-cell text to its index in columnTypes, treating the hourly-values label
    /// as 2. A value not found in the list returns the negative result that callers treat as not
    /// imported.
    /// </summary>
    private int GetColumnType(int column)
    {
        string text = gridHeader.Rows[0].Cells[column].Value?.ToString();
        int columnType = AppHelpers.IndexOfTrimmedMatch(text, columnTypes);
        if (columnType < 0 && text == hourlyValuesLabel)
        {
            columnType = 2;
        }
        return columnType;
    }

    /// <summary>
    /// row is the earlier of the two rows. Both rows are joined cell by cell with six spaces, the
    /// first row ending in a line break, and the message is formatted with the index of the later
    /// row.
    /// </summary>
    private void AppendOutOfOrderRows(StringBuilder stringBuilder, int row)
    {
        string text = "";
        for (var i = 0; i < dataTable.Columns.Count; i++)
        {
            if (i == 0)
            {
                text = dataTable.Rows[row].ItemArray[i].ToString();
            }
            else
            {
                text = text + "      " + dataTable.Rows[row].ItemArray[i].ToString();
            }
        }
        text += "\r\n";
        row++;
        for (var i = 0; i < dataTable.Columns.Count; i++)
        {
            if (i == 0)
            {
                text += dataTable.Rows[row].ItemArray[i].ToString();
            }
            else
            {
                text = text + "      " + dataTable.Rows[row].ItemArray[i].ToString();
            }
        }
        stringBuilder.AppendLine(string.Format(timeOrderMessage, row, text));
    }

    /// <summary>
    /// Returns 0 and sets invalid for null, empty or unparsable text. With commaDecimal, commas
    /// become dots before conversion, so "1,5" gives 1.5; conversion uses the current culture.
    /// </summary>
    private float ParseValue(string text, bool commaDecimal, out bool invalid)
    {
        float value = 0f;
        invalid = false;
        try
        {
            if (text == null)
            {
                value = 0f;
                invalid = true;
            }
            else if (commaDecimal)
            {
                if (string.IsNullOrEmpty(text))
                {
                    value = 0f;
                    invalid = true;
                }
                else
                {
                    if (text.IndexOf(',') >= 0)
                    {
                        text = text.Replace(',', '.');
                    }
                    value = Convert.ToSingle(text);
                }
            }
            else if (string.IsNullOrEmpty(text))
            {
                value = 0f;
                invalid = true;
            }
            else
            {
                value = Convert.ToSingle(text);
            }
        }
        catch
        {
            invalid = true;
        }
        return value;
    }

    /// <summary>
    /// Shows a task dialog with choices 0 and 1 plus Cancel. Any other result, or an exception, is
    /// returned as 2, which callers treat as abort.
    /// </summary>
    private int AskInvalidValueAction()
    {
        try
        {
            TaskDialog dialog = new TaskDialog(this);
            dialog.AddButtonWithDetail(0, null, Localizer2.GetLocalizedString("954"), Localizer2.GetLocalizedString("955"));
            dialog.AddButtonWithDetail(1, null, Localizer2.GetLocalizedString("956"), Localizer2.GetLocalizedString("957"));
            dialog.ConfigureDialogWithDetails(Text, Localizer2.GetLocalizedString("958"), null, TaskDialogButtons.Cancel, 1);
            int choice = dialog.ShowDialog();
            if (choice != 1 && choice != 0)
            {
                choice = 2;
            }
            return choice;
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(ex.Message + ex.StackTrace, MessageBoxIcon.Hand);
            return 2;
        }
    }

    /// <summary>
    /// Fixed-layout path used when no column is typed as a value. Column 0 is the station, columns
    /// 1 to 3 the year, month and day, and hourly values start at column 5, the first stored at
    /// 01:00. All go into one rainfall location named after the first unskipped row's station. Any
    /// exception, such as a non-numeric year, returns false.
    /// </summary>
    private bool ImportHourlyRainfall()
    {
        try
        {
            int row = AppHelpers.ToIntOrZero(cmbSkip.Text);
            if (row < 0)
            {
                row = 0;
            }
            List<DateTime> dates = new List<DateTime>();
            List<float> values = new List<float>();
            bool hasFlagColumns = false;
            mainForm.SetProgressBar(Localizer2.GetLocalizedString("959"), dataTable.Rows.Count);
            int step = dataTable.Rows.Count / 100;
            int counter = 0;
            // With exactly 53 columns every value column is followed by one column that is
            // skipped, so columns 5 to 52 give 24 values.
            if (dataTable.Columns.Count == 53)
            {
                hasFlagColumns = true;
            }
            while (row < dataTable.Rows.Count)
            {
                int year = Convert.ToInt32(dataTable.Rows[row].ItemArray[1]);
                int month = Convert.ToInt32(dataTable.Rows[row].ItemArray[2]);
                int day = Convert.ToInt32(dataTable.Rows[row].ItemArray[3]);
                DateTime t = new DateTime(year, month, day);
                int hour = 0;
                for (var i = 5; i < dataTable.Columns.Count; i++)
                {
                    try
                    {
                        string text = dataTable.Rows[row].ItemArray[i].ToString();
                        hour++;
                        // Empty cells and cells starting with AppConstants.ApplyLabel are stored
                        // as 0.
                        if (!text.StartsWith(AppConstants.ApplyLabel) && !string.IsNullOrEmpty(text))
                        {
                            var value = Convert.ToSingle(text);
                            dates.Add(t.AddHours(hour));
                            // -99999 is stored as 0; any other value is divided by 10, so "25"
                            // becomes 2.5.
                            if ((double)value == -99999.0)
                            {
                                values.Add(0f);
                            }
                            else
                            {
                                value /= 10f;
                                values.Add(value);
                            }
                        }
                        else
                        {
                            dates.Add(t.AddHours(hour));
                            values.Add(0f);
                        }
                        if (hasFlagColumns)
                        {
                            i++;
                        }
                    }
                    catch
                    {
                        dates.Add(t.AddHours(hour));
                        values.Add(0f);
                        if (hasFlagColumns)
                        {
                            i++;
                        }
                    }
                }
                counter++;
                if (counter > step)
                {
                    mainForm.Step(row + 1);
                    counter = 0;
                }
                row++;
            }
            mainForm.CloseBar();
            row = AppHelpers.ToIntOrZero(cmbSkip.Text);
            if (row < 0)
            {
                row = 0;
            }
            string stationName = dataTable.Rows[row].ItemArray[0].ToString();
            FunctionType functionType = targetFileType.GetOrAddFunction("General", GigaChart.DefaultFileLabel(), "?");
            functionType.IsRainfall = true;
            functionType.TimeUnits = "Date";
            TimeSeriesType timeSeriesType = functionType.GetOrAddLocation(stationName);
            timeSeriesType.SetData(dates, values, true);
            timeSeriesType.IsSelected = true;
            return true;
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        return false;
    }

    /// <summary>
    /// Opens the date-format dialog with the parser's current three parts and separator; on OK they
    /// are copied back, txtDateFormat is rebuilt and the configuration is marked changed.
    /// </summary>
    private void btnEdit_Click(object sender, EventArgs e)
    {
        FormDateFormat formDateFormat = new FormDateFormat { firstPattern = dateParser.FirstDatePart, secondPattern = dateParser.SecondDatePart, thirdPattern = dateParser.ThirdDatePart, selectedDelimiter = dateParser.DateSeparator, Owner = mainForm };
        if (formDateFormat.ShowDialog() == DialogResult.OK)
        {
            configChanged = true;
            dateParser.DateSeparator = formDateFormat.selectedDelimiter;
            dateParser.FirstDatePart = formDateFormat.firstPattern;
            dateParser.SecondDatePart = formDateFormat.secondPattern;
            dateParser.ThirdDatePart = formDateFormat.thirdPattern;
            txtDateFormat.Text = dateParser.BuildDatePattern();
        }
    }

    /// <summary>
    /// Bad preview values show as a cell error text instead of raising an exception dialog.
    /// </summary>
    private void grid_DataError(object sender, DataGridViewDataErrorEventArgs e)
    {
        e.Cancel = true;
        grid.Rows[e.RowIndex].Cells[e.ColumnIndex].ErrorText = e.Exception.Message;
        e.ThrowException = false;
    }

    /// <summary>
    /// Imports every value column split by key: the text of all type-1 columns, joined with "_",
    /// names a separate series per channel, e.g. keys "A" and "12" give "A_12". Each channel
    /// becomes a function, each key one location in it. Rows without a key or a parsable date are
    /// skipped with a message.
    /// </summary>
    private bool ImportKeyedTimeseries()
    {
        StringBuilder stringBuilder = new StringBuilder();
        try
        {
            bool commaDecimal = cmbDecimalSymbol.SelectedIndex == 1;
            bool askOnInvalid = true;
            dateParser.MapColumns(gridHeader.Rows[0], GetColumnType);
            List<int> keyColumns = new List<int>();
            for (var i = 0; i < grid.Columns.Count; i++)
            {
                if (GetColumnType(i) == 1)
                {
                    keyColumns.Add(i);
                }
            }
            if (keyColumns.Count == 0)
            {
                return false;
            }
            List<Channel> channels = new List<Channel>();
            for (var i = 0; i < grid.Columns.Count; i++)
            {
                if (GetColumnType(i) == 2)
                {
                    var channel = new Channel(GetHeaderText(1, i), GetHeaderText(2, i), i);
                    channels.Add(channel);
                }
            }
            if (channels.Count == 0)
            {
                return false;
            }
            int firstRow = AppHelpers.ToIntOrZero(cmbSkip.Text);
            dateParser.Initialize();
            int invalidAction = 1;
            int step = grid.Rows.Count - firstRow;
            mainForm.SetProgressBar(Localizer2.GetLocalizedString("950"), step);
            step /= 100;
            int counter = 0;
            DateTime date = DateTime.Now;
            string rowFormat = Localizer2.GetLocalizedString("951");
            string missingKeyText = Localizer2.GetLocalizedString("961");
            for (var i = firstRow; i < grid.Rows.Count; i++)
            {
                counter++;
                if (counter > step)
                {
                    mainForm.SetRange(i - firstRow, 1);
                    counter = 0;
                }
                string key = GetKeyText(keyColumns, i);
                if (string.IsNullOrEmpty(key))
                {
                    stringBuilder.AppendLine(string.Format(rowFormat, i) + missingKeyText);
                    continue;
                }
                var fields = dataTable.Rows[i].ItemArray.Select(x => x != null ? x.ToString() : string.Empty).ToArray();
                if (!dateParser.TryParseRow(fields, i, ref date, stringBuilder))
                {
                    continue;
                }
                for (var j = 0; j < channels.Count; j++)
                {
                    // Values are read from the grid's cells rather than from dataTable.
                    var cellValue = grid.Rows[i].Cells[channels[j].Order].Value;
                    var value = ParseValue(cellValue?.ToString(), commaDecimal, out var invalid);
                    if (invalid & askOnInvalid)
                    {
                        askOnInvalid = false;
                        invalidAction = AskInvalidValueAction();
                        if (invalidAction == 2)
                        {
                            return false;
                        }

                        // When the user picks "drop" at the first invalid value, that value is
                        // skipped before its series is created; later dropped values fall through
                        // to the check below and are not added.
                        if (invalidAction == 0)
                        {
                            continue;
                        }
                    }
                    Series2 series;
                    if (channels[j].SeriesByName.ContainsKey(key))
                    {
                        channels[j].SeriesByName.TryGetValue(key, out series);
                    }
                    else
                    {
                        series = new Series2(key);
                        channels[j].SeriesByName.Add(key, series);
                    }
                    if (!invalid || (invalid && invalidAction == 1))
                    {
                        // A date earlier than the series' last one sets IsFilled once; each
                        // flagged series is then listed with its function in the messages the user
                        // must confirm.
                        if (series.Timestamps.Count > 0 && !series.IsFilled && date < series.Timestamps[series.Timestamps.Count - 1])
                        {
                            series.IsFilled = true;
                        }
                        series.Timestamps.Add(date);
                        series.Values.Add(value);
                    }
                }
            }
            for (var i = 0; i < channels.Count; i++)
            {
                FunctionType functionType = targetFileType.GetOrAddFunction(null, channels[i].Name, channels[i].Units);
                foreach (Series2 series in channels[i].SeriesByName.Values)
                {
                    functionType.GetOrAddLocation(series.Name).SetData(series.Timestamps, series.Values, true);
                    if (series.IsFilled)
                    {
                        stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("962"), series.Name, functionType.Name));
                    }
                }
                channels[i].SeriesByName.Clear();
                channels[i] = null;
            }

            if (stringBuilder.Length > 0 && !ConfirmMessages(stringBuilder.ToString()))
            {
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return false;
        }
        finally
        {
            mainForm.CloseBar();
            stringBuilder.Length = 0;
        }
    }
    /// <summary>
    /// Shows the collected messages in a text editor with an action button; only OK returns true.
    /// </summary>
    private bool ConfirmMessages(string messages)
    {
        FormTextEditor formTextEditor = new FormTextEditor(this, true, this.Text);
        formTextEditor.SetActionCaption(Localizer2.GetLocalizedString("963"));
        formTextEditor.showActionButton = true;
        formTextEditor.SetEditorText(messages);
        DialogResult dialogResult = formTextEditor.ShowDialog();
        formTextEditor.Dispose();
        if (dialogResult != DialogResult.OK)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Joins the trimmed non-empty texts of the key columns with "_" in column order; returns null
    /// when every key cell is null or blank.
    /// </summary>
    private string GetKeyText(List<int> keyColumns, int row)
    {
        string text = null;
        for (var i = 0; i < keyColumns.Count; i++)
        {
            if (grid.Rows[row].Cells[keyColumns[i]].Value != null)
            {
                var part = grid.Rows[row].Cells[keyColumns[i]].Value.ToString().Trim();
                if (part.Length != 0)
                {
                    text = ((text == null) ? part : (text + "_" + part));
                }
            }
        }
        return text;
    }

    /// <summary>
    /// When both method_0 and method_1 of the run manager return false, it deletes the selected
    /// configuration's .ini after a Yes and removes the name from the list; the name is removed
    /// even if no file exists. Otherwise it shows the run manager's help.
    /// </summary>
    private void cmdDelete_Click(object sender, CommandEventArgs e)
    {
        string text = cmbConfig.Text;
        try
        {
            if (!mainForm.GetRealtimeRunManager().method_0() && !mainForm.GetRealtimeRunManager().method_1())
            {
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }
                string path = configFolder + "\\" + text + ".ini";
                if (File.Exists(path))
                {
                    if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("965"), text), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.No)
                    {
                        return;
                    }
                    File.Delete(path);
                }
                cmbConfig.Items.Remove(text);
                cmbConfig.SelectedIndex = -1;
                return;
            }
            mainForm.GetRealtimeRunManager().ShowHelp();
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Commits any header cell still being edited, by forcing EndEdit under a programmatic edit
    /// mode, so the value just typed is saved. It then asks for a name and saves with an overwrite
    /// check.
    /// </summary>
    private void cmdSave_Click(object sender, CommandEventArgs e)
    {
        if (mainForm.GetRealtimeRunManager().method_0())
        {
            mainForm.GetRealtimeRunManager().ShowHelp();
            return;
        }
        gridHeader.EditMode = DataGridViewEditMode.EditProgrammatically;
        gridHeader.EndEdit();
        gridHeader.EditMode = DataGridViewEditMode.EditOnEnter;
        var configName = PromptConfigName();
        SaveConfig(configName, true);
    }

    /// <summary>
    /// Offers the existing configuration names in a combo, prefilled with the current one; returns
    /// null when the user cancels.
    /// </summary>
    private string PromptConfigName()
    {
        List<string> list = new List<string>();
        for (var i = 0; i < cmbConfig.Items.Count; i++)
        {
            list.Add(cmbConfig.Items[i].Text);
        }
        FormInput formInput = new FormInput(mainForm, Localizer2.GetLocalizedString("932"), lblSavedNames.Text);
        formInput.useCombo = true;
        formInput.showCancel = true;
        formInput.comboItems = list;
        formInput.ResultText = cmbConfig.Text;
        DialogResult dialogResult = formInput.ShowDialog();
        string result = formInput.ResultText;
        formInput.Dispose();
        if (dialogResult != DialogResult.OK)
        {
            return null;
        }
        return result;
    }

    /// <summary>
    /// Writes name.ini in configFolder. It starts by overwriting the file with just "[General]", so
    /// entries from an older save are gone, then writes the options and one Columns entry per typed
    /// column numbered 0, 1, ... in order. Events entries hold "index,type"; time-series entries
    /// hold "index,type,name,units,location", e.g. "3,&lt;type label&gt;,Flow,cms,Site1".
    /// </summary>
    private void SaveConfig(string name, bool confirmOverwrite)
    {
        try
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            string path = configFolder + "\\" + name + ".ini";
            if (confirmOverwrite && File.Exists(path) && FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("966"), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.No)
            {
                return;
            }
            File.WriteAllText(path, "[General]");
            IniFile iniFile = new IniFile(path);
            if (isTextData)
            {
                // The delimiter index only means something for text input, so database
                // configurations omit it.
                iniFile.WriteSetting("General", "Delimiter", cmbTables.SelectedIndex.ToString());
            }
            iniFile.WriteSetting("General", "Decimal", cmbDecimalSymbol.SelectedIndex.ToString());
            iniFile.WriteSetting("General", "Skip Rows", cmbSkip.Text);
            iniFile.WriteSetting("General", "Date Format", txtDateFormat.Text);
            iniFile.WriteSetting("General", "Date Delimiter", dateParser.DateSeparator);
            iniFile.WriteSetting("General", "Hours24", chk24Hours.Checked.ToString());
            int count = 0;
            for (var i = 0; i < gridHeader.Columns.Count; i++)
            {
                // Columns of type 0 or unmatched are not saved, so loading resets them to the
                // default through ResetHeaderGrid.
                if (GetColumnType(i) <= 0)
                    continue;
                string entry = importEvents ? $"{i},{GetHeaderText(0, i)}" : $"{i},{GetHeaderText(0, i)},{GetHeaderText(1, i)},{GetHeaderText(2, i)},{GetHeaderText(3, i)}";
                iniFile.WriteSetting(ColumnsSection, count.ToString(), entry);
                count++;
            }
            int index;
            for (index = 0; index < cmbConfig.Items.Count; index++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(cmbConfig.Items[index].Text, name))
                {
                    break;
                }
            }
            // Names are compared ignoring case and surrounding spaces, so "Flow " and "flow" share
            // one list entry.
            if (index >= cmbConfig.Items.Count)
            {
                cmbConfig.Items.Add(name);
            }
            cmbConfig.SelectMatchingItem(name);
            configChanged = false;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    
    /// <summary>
    /// Applies a saved configuration, in an order that matters. Setting the delimiter reloads text
    /// data and rebuilds the header, chk24Hours must be set before LoadColumnConfig reads it, and
    /// the header is reset just before the columns are applied. Each bad option is ignored on its
    /// own, and configChanged is cleared at the end, because applying options fires handlers that
    /// set it.
    /// </summary>
    private void LoadConfig(string name)
    {
        try
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            string path = configFolder + "\\" + name + ".ini";
            if (!File.Exists(path))
            {
                return;
            }
            IniFile iniFile = new IniFile(path);
            string text;
            if (isTextData)
            {
                text = iniFile.ReadSetting("General", "Delimiter", string.Empty);
                if (!string.IsNullOrEmpty(text))
                {
                    try
                    {
                        int index = Convert.ToInt32(text);
                        if (index < 0)
                        {
                            index = 0;
                        }
                        // A stored delimiter index is clamped into the list's range, e.g. 5 with
                        // three items selects 2.
                        if (index >= cmbTables.Items.Count)
                        {
                            index = cmbTables.Items.Count - 1;
                        }
                        cmbTables.SelectedIndex = index;
                    }
                    catch
                    {
                    }
                }
            }
            text = iniFile.ReadSetting("General", "Decimal", string.Empty);
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    int index = Convert.ToInt32(text);
                    if (index < 0)
                    {
                        index = 0;
                    }
                    // An out-of-range decimal index falls back to the first choice rather than the
                    // last.
                    if (index >= cmbDecimalSymbol.Items.Count)
                    {
                        index = 0;
                    }
                    cmbDecimalSymbol.SelectedIndex = index;
                }
                catch
                {
                }
            }
            string skipText = iniFile.ReadSetting("General", "Skip Rows", string.Empty);
            if (!string.IsNullOrEmpty(skipText))
            {
                try
                {
                    Convert.ToInt32(skipText);
                    // Setting the same text would not raise TextChanged, so the handler is called
                    // directly to re-apply the skip.
                    if (cmbSkip.Text == skipText)
                    {
                        cmbSkip_SelectedIndexChanged(null, null);
                    }
                    else
                    {
                        cmbSkip.Text = skipText;
                    }
                }
                catch
                {
                }
            }
            string dateFormat = iniFile.ReadSetting("General", "Date Format", string.Empty);
            if (!string.IsNullOrEmpty(dateFormat))
            {
                string dateDelimiter = iniFile.ReadSetting("General", "Date Delimiter", string.Empty);
                if (!string.IsNullOrEmpty(dateDelimiter))
                {
                    string[] array = new string[1] { dateDelimiter };
                    array = dateFormat.Split(array, StringSplitOptions.RemoveEmptyEntries);
                    // The format is used only when the stored delimiter splits it into exactly
                    // three parts, e.g. "X.Y.Z" with "." gives X, Y and Z for the parser's three
                    // date parts.
                    if (array.Length == 3)
                    {
                        txtDateFormat.Text = dateFormat;
                        dateParser.DateSeparator = dateDelimiter;
                        dateParser.FirstDatePart = array[0];
                        dateParser.SecondDatePart = array[1];
                        dateParser.ThirdDatePart = array[2];
                    }
                }
            }
            string hours24 = iniFile.ReadSetting("General", "Hours24", string.Empty);
            if (!string.IsNullOrEmpty(hours24))
            {
                try
                {
                    chk24Hours.Checked = Convert.ToBoolean(hours24);
                }
                catch
                {
                }
            }
            ResetHeaderGrid();
            LoadColumnConfig(iniFile);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            configChanged = false;
        }
    }
    
    /// <summary>
    /// Reads Columns entries "0", "1", ... until the first missing one. In events mode it sets each
    /// column's type from "index,type". In time-series mode it sets type, name, units and location
    /// from five-part entries, converting a numeric type to its label. Entries with another part
    /// count or a column index beyond the current columns are skipped, and a non-numeric column
    /// index throws to LoadConfig's handler.
    /// </summary>
    private void LoadColumnConfig(IniFile iniFile)
    {
        int index = 0;
        bool hourlyFound = false;
        char[] separator = new char[1] { ',' };
        while (true)
        {
            string text = iniFile.ReadOrEmpty(ColumnsSection, index.ToString());
            if (string.IsNullOrEmpty(text))
            {
                break;
            }
            string[] array = text.Split(separator);
            if (importEvents)
            {
                if (array.Length == 2)
                {
                    int column = Convert.ToInt32(array[0]);
                    if (column < gridHeader.Columns.Count)
                    {
                        gridHeader.Rows[0].Cells[column].Value = array[1];
                        UpdateColumnState(column);
                    }
                }
            }
            else if (array.Length == 5)
            {
                int column = Convert.ToInt32(array[0]);
                if (column < gridHeader.Columns.Count)
                {
                    if (AppHelpers.TryToInt(array[1], out var typeIndex) && typeIndex < columnTypes.Length)
                    {
                        // With chk24Hours checked only the first saved value column becomes the
                        // hourly column; later value entries are skipped, and index still advances
                        // so the loop moves on.
                        if (typeIndex == 2 && chk24Hours.Checked)
                        {
                            if (hourlyFound)
                            {
                                index++;
                                continue;
                            }
                            hourlyFound = true;
                            array[1] = hourlyValuesLabel;
                        }
                        else
                        {
                            array[1] = columnTypes[typeIndex];
                        }
                    }
                    gridHeader.Rows[0].Cells[column].Value = array[1];
                    // UpdateColumnState runs before units and location are assigned, because it
                    // overwrites those rows with default text.
                    UpdateColumnState(column);
                    SetNameCell(column, array[2]);
                    gridHeader.Rows[2].Cells[column].Value = array[3];
                    gridHeader.Rows[3].Cells[column].Value = array[4];
                }
            }
            index++;
        }
        gridHeader.CurrentCell = null;
    }
    
    /// <summary>
    /// Returns every column to the default type and unlocks its type cell, undoing any lock from
    /// ApplyHourlyColumns, then clears name, units and location.
    /// </summary>
    private void ResetHeaderGrid()
    {
        for (var i = 0; i < gridHeader.Columns.Count; i++)
        {
            gridHeader.Rows[0].Cells[i].Value = columnTypes[0];
            gridHeader.Rows[0].Cells[i].ReadOnly = false;
            UpdateColumnState(i);
            gridHeader.Rows[1].Cells[i].Value = null;
            gridHeader.Rows[2].Cells[i].Value = null;
            gridHeader.Rows[3].Cells[i].Value = null;
        }
    }

    /// <summary>
    /// Ignores a cleared selection (index -1), such as when cmbTables_SelectedIndexChanged or
    /// cmdDelete_Click resets it.
    /// </summary>
    private void cmbConfig_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (cmbConfig.SelectedIndex < 0)
        {
            return;
        }
        LoadConfig(cmbConfig.Text);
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
    /// Creates and places the controls at design-time sizes; LayoutControls and LayoutGrid move
    /// them later. It also wires cmbTables, cmbSkip, barV, the buttons and the form's Load, Shown
    /// and FormClosing events, so cmbTables' handler already fires when Load sets its first
    /// selection.
    /// </summary>
    private void InitializeComponent()
    {
        btnEdit = new NButton();
        txtDateFormat = new CaptionTextBox();
        lblDate = new System.Windows.Forms.Label();
        cmbSkip = new ComboBoxWithDefaultText();
        lblRows = new System.Windows.Forms.Label();
        lblSkip = new System.Windows.Forms.Label();
        cmbTables = new ComboBoxWithDefaultText();
        lblTable = new System.Windows.Forms.Label();
        pnlOut = new System.Windows.Forms.Panel();
        gridHeader = new System.Windows.Forms.DataGridView();
        barV = new NVScrollBar();
        btnCancel = new NButton();
        btnOK = new NButton();
        chk24Hours = new NCheckBox();
        cmbDecimalSymbol = new ComboBoxWithDefaultText();
        lblDecimal = new System.Windows.Forms.Label();
        lblSavedNames = new System.Windows.Forms.Label();
        cmbConfig = new ComboBoxWithDefaultText();
        barConfig = new StyledToolbar();
        cmdSave = new NCommand();
        cmdDelete = new NCommand();
        pnlOut.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)gridHeader).BeginInit();
        SuspendLayout();
        // 
        // btnEdit
        // 
        btnEdit.Location = new Point(1772, Spacing);
        btnEdit.Margin = new System.Windows.Forms.Padding(6);
        btnEdit.Name = "btnEdit";
        btnEdit.Size = new Size(40, 38);
        btnEdit.TabIndex = 4;
        btnEdit.Text = "...";
        btnEdit.Click += btnEdit_Click;
        // 
        // txtDateFormat
        // 
        txtDateFormat.Caption = null;
        txtDateFormat.SetPasteFilterEnabled(false);
        txtDateFormat.Location = new Point(1620, 17);
        txtDateFormat.Margin = new System.Windows.Forms.Padding(6);
        txtDateFormat.Name = "txtDateFormat";
        txtDateFormat.ReadOnly = true;
        txtDateFormat.Size = new Size(140, 35);
        txtDateFormat.TabIndex = 3;
        // 
        // lblDate
        // 
        lblDate.AutoSize = true;
        lblDate.BackColor = Color.Transparent;
        lblDate.Cursor = Cursors.Default;
        lblDate.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
        lblDate.ForeColor = SystemColors.ControlText;
        lblDate.Location = new Point(1476, 21);
        lblDate.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
        lblDate.Name = "lblDate";
        lblDate.RightToLeft = RightToLeft.No;
        lblDate.Size = new Size(133, 25);
        lblDate.TabIndex = 59;
        lblDate.Text = "Date format:";
        // 
        // cmbSkip
        // 
        cmbSkip.DefaultText = null;
        cmbSkip.Editable = true;
        cmbSkip.ListProperties.CheckBoxDataMember = "";
        cmbSkip.ListProperties.DataSource = null;
        cmbSkip.ListProperties.DisplayMember = "";
        cmbSkip.Location = new Point(1136, Spacing);
        cmbSkip.Margin = new System.Windows.Forms.Padding(6);
        cmbSkip.Name = "cmbSkip";
        cmbSkip.Size = new Size(96, 42);
        cmbSkip.TabIndex = 2;
        cmbSkip.Text = "0";
        cmbSkip.SelectedIndexChanged += cmbSkip_SelectedIndexChanged;
        // 
        // lblRows
        // 
        lblRows.AutoSize = true;
        lblRows.BackColor = Color.Transparent;
        lblRows.Cursor = Cursors.Default;
        lblRows.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
        lblRows.ForeColor = SystemColors.ControlText;
        lblRows.Location = new Point(1244, 21);
        lblRows.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
        lblRows.Name = "lblRows";
        lblRows.RightToLeft = RightToLeft.No;
        lblRows.Size = new Size(58, 25);
        lblRows.TabIndex = 57;
        lblRows.Text = "rows";
        // 
        // lblSkip
        // 
        lblSkip.AutoSize = true;
        lblSkip.BackColor = Color.Transparent;
        lblSkip.Cursor = Cursors.Default;
        lblSkip.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
        lblSkip.ForeColor = SystemColors.ControlText;
        lblSkip.Location = new Point(1020, 21);
        lblSkip.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
        lblSkip.Name = "lblSkip";
        lblSkip.RightToLeft = RightToLeft.No;
        lblSkip.Size = new Size(102, 25);
        lblSkip.TabIndex = 56;
        lblSkip.Text = "Skip first:";
        // 
        // cmbTables
        // 
        cmbTables.DefaultText = null;
        cmbTables.ListProperties.CheckBoxDataMember = "";
        cmbTables.ListProperties.DataSource = null;
        cmbTables.ListProperties.DisplayMember = "";
        cmbTables.Location = new Point(118, Spacing);
        cmbTables.Margin = new System.Windows.Forms.Padding(6);
        cmbTables.Name = "cmbTables";
        cmbTables.Size = new Size(522, 42);
        cmbTables.TabIndex = 0;
        cmbTables.Text = " ";
        cmbTables.SelectedIndexChanged += cmbTables_SelectedIndexChanged;
        // 
        // lblTable
        // 
        lblTable.AutoSize = true;
        lblTable.BackColor = Color.Transparent;
        lblTable.Cursor = Cursors.Default;
        lblTable.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
        lblTable.ForeColor = SystemColors.ControlText;
        lblTable.Location = new Point(24, 21);
        lblTable.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
        lblTable.Name = "lblTable";
        lblTable.RightToLeft = RightToLeft.No;
        lblTable.Size = new Size(81, 25);
        lblTable.TabIndex = 62;
        lblTable.Text = "Tables:";
        // 
        // pnlOut
        // 
        pnlOut.Controls.Add(gridHeader);
        pnlOut.Controls.Add(barV);
        pnlOut.Location = new Point(20, 127);
        pnlOut.Margin = new System.Windows.Forms.Padding(6);
        pnlOut.Name = "pnlOut";
        pnlOut.Size = new Size(1792, 883);
        pnlOut.TabIndex = 5;
        // 
        // gridHeader
        // 
        gridHeader.AllowUserToAddRows = false;
        gridHeader.AllowUserToDeleteRows = false;
        gridHeader.AllowUserToResizeRows = false;
        gridHeader.BackgroundColor = Color.White;
        gridHeader.BorderStyle = System.Windows.Forms.BorderStyle.None;
        gridHeader.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        gridHeader.ColumnHeadersVisible = false;
        gridHeader.Location = new Point(0, 0);
        gridHeader.Margin = new System.Windows.Forms.Padding(6);
        gridHeader.Name = "gridHeader";
        gridHeader.RowHeadersVisible = false;
        gridHeader.RowHeadersWidth = 82;
        gridHeader.ScrollBars = System.Windows.Forms.ScrollBars.None;
        gridHeader.Size = new Size(1630, 110);
        gridHeader.TabIndex = 8;
        gridHeader.TabStop = false;
        // 
        // barV
        // 
        barV.Dock = DockStyle.Right;
        barV.Location = new Point(1754, 0);
        barV.Margin = new System.Windows.Forms.Padding(6);
        barV.MinimumSize = new Size(34, 65);
        barV.Name = "barV";
        barV.Size = new Size(38, 883);
        barV.TabIndex = 54;
        barV.Visible = false;
        barV.ValueChanged += barV_ValueChanged;
        // 
        // btnCancel
        // 
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(1662, 1022);
        btnCancel.Margin = new System.Windows.Forms.Padding(6);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(150, 44);
        btnCancel.TabIndex = 12;
        btnCancel.Text = "Cancel";
        btnCancel.Click += btnCancel_Click;
        // 
        // btnOK
        // 
        btnOK.Location = new Point(1500, 1022);
        btnOK.Margin = new System.Windows.Forms.Padding(6);
        btnOK.Name = "btnOK";
        btnOK.Size = new Size(150, 44);
        btnOK.TabIndex = 9;
        btnOK.Text = "OK";
        btnOK.Click += btnOK_Click;
        // 
        // chk24Hours
        // 
        chk24Hours.ButtonProperties.BorderOffset = 2;
        chk24Hours.Location = new Point(20, 1022);
        chk24Hours.Margin = new System.Windows.Forms.Padding(6);
        chk24Hours.Name = "chk24Hours";
        chk24Hours.Size = new Size(302, 33);
        chk24Hours.TabIndex = 8;
        chk24Hours.Text = "place holder";
        // 
        // cmbDecimalSymbol
        // 
        cmbDecimalSymbol.DefaultText = null;
        cmbDecimalSymbol.ListProperties.CheckBoxDataMember = "";
        cmbDecimalSymbol.ListProperties.DataSource = null;
        cmbDecimalSymbol.ListProperties.DisplayMember = "";
        cmbDecimalSymbol.Location = new Point(832, Spacing);
        cmbDecimalSymbol.Margin = new System.Windows.Forms.Padding(6);
        cmbDecimalSymbol.Name = "cmbDecimalSymbol";
        cmbDecimalSymbol.Size = new Size(176, 42);
        cmbDecimalSymbol.TabIndex = 1;
        // 
        // lblDecimal
        // 
        lblDecimal.AutoSize = true;
        lblDecimal.BackColor = Color.Transparent;
        lblDecimal.Cursor = Cursors.Default;
        lblDecimal.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
        lblDecimal.ForeColor = SystemColors.ControlText;
        lblDecimal.Location = new Point(652, 21);
        lblDecimal.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
        lblDecimal.Name = "lblDecimal";
        lblDecimal.RightToLeft = RightToLeft.No;
        lblDecimal.Size = new Size(171, 25);
        lblDecimal.TabIndex = 70;
        lblDecimal.Text = "Decimal symbol:";
        // 
        // lblSavedNames
        // 
        lblSavedNames.AutoSize = true;
        lblSavedNames.Location = new Point(24, 75);
        lblSavedNames.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
        lblSavedNames.Name = "lblSavedNames";
        lblSavedNames.Size = new Size(181, 25);
        lblSavedNames.TabIndex = 48;
        lblSavedNames.Text = "Configuration set:";
        // 
        // cmbConfig
        // 
        cmbConfig.DefaultText = null;
        cmbConfig.ListProperties.CheckBoxDataMember = "";
        cmbConfig.ListProperties.DataSource = null;
        cmbConfig.ListProperties.DisplayMember = "";
        cmbConfig.Location = new Point(214, 69);
        cmbConfig.Margin = new System.Windows.Forms.Padding(6);
        cmbConfig.Name = "cmbConfig";
        cmbConfig.Size = new Size(1018, 42);
        cmbConfig.TabIndex = 5;
        // 
        // barConfig
        // 
        barConfig.BackgroundType = BackgroundType.Transparent;
        barConfig.Commands.AddRange(new NCommand[] { cmdSave, cmdDelete });
        barConfig.HasGripper = false;
        barConfig.Location = new Point(1244, 65);
        barConfig.Margin = new System.Windows.Forms.Padding(6);
        barConfig.Name = "bar";
        barConfig.Size = new Size(48, 26);
        // 
        // cmdSave
        // 
        cmdSave.Properties.ImageInfo.Image = Properties.Resources._16_save;
        cmdSave.Properties.TooltipText = "";
        // 
        // cmdDelete
        // 
        cmdDelete.Properties.ImageInfo.Image = Properties.Resources._16_deleteShape;
        cmdDelete.Properties.TooltipText = "";
        // 
        // FormOpenDatabase
        // 
        AutoScaleDimensions = new SizeF(12f, 25f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(1836, 1089);
        Controls.Add(barConfig);
        Controls.Add(cmbConfig);
        Controls.Add(lblSavedNames);
        Controls.Add(cmbDecimalSymbol);
        Controls.Add(lblDecimal);
        Controls.Add(chk24Hours);
        Controls.Add(btnCancel);
        Controls.Add(btnOK);
        Controls.Add(pnlOut);
        Controls.Add(cmbTables);
        Controls.Add(lblTable);
        Controls.Add(btnEdit);
        Controls.Add(txtDateFormat);
        Controls.Add(lblDate);
        Controls.Add(cmbSkip);
        Controls.Add(lblRows);
        Controls.Add(lblSkip);
        Margin = new System.Windows.Forms.Padding(6);
        Name = "FormOpenDatabase";
        Text = "Open Custom Timeseries Format";
        FormClosing += FormOpenDatabase_FormClosing;
        Load += FormOpenDatabase_Load;
        Shown += FormOpenDatabase_Shown;
        pnlOut.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)gridHeader).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
