/*
 * Shows the catalog paths of a DSS file in a read-only grid, one row per path, so the user can
 * pick which ones the importer should take. Rows are filled in Shown, which runs after Load has
 * created the columns. Location, Function and Category are not read from the path. They are built
 * from its A–F parts using templates such as "<B>", which are kept in static fields and saved in
 * the registry through the Options dialog. OK copies the selected rows into importer.ExportItems
 * and sets the accepted flag, which FormClosing turns into DialogResult.OK.
 */
using Hec.Dss;
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public class FormDSSTable : Form
{
    /// <summary>
    /// Column indexes must match the order of the header array built in Load. Number is 0, the
    /// three derived name columns are 1–3, and the path parts A–F are 4–9. ApplyNameFormat depends
    /// on Location..Category being the continuous range 1..3.
    /// </summary>
    private int NumberColumn;
    private int LocationColumn = 1;
    private int FunctionColumn = 2;
    private int CategoryColumn = 3;
    private int APartColumn = 4;
    private int BPartColumn = 5;
    private int CPartColumn = 6;
    private int DPartColumn = 7;
    private int EPartColumn = 8;
    private int FPartColumn = 9;
    private const string RegistrySection = "HEC DSS";
    private const string CategoryKey = "Category";
    private const string FunctionKey = "Function";
    private const string LocationKey = "Location";
    /// <summary>
    /// These templates are static, so every instance of the form shares them. Load fills them from
    /// the registry, and btnOptions_Click changes them.
    /// </summary>
    private static string categoryFormat;
    private static string functionFormat;
    private static string locationFormat;
    private DssImporter importer;
    /// <summary>
    /// Set to true only by btnOK_Click, and only after at least one export item was collected;
    /// FormClosing reads it.
    /// </summary>
    private bool accepted;
    private IContainer components;
    private NButton btnCancel;
    private NButton btnOK;
    private Label lblTitle;
    private NButton btnOptions;
    private ScrollableDataGridView grid;
    private NButton btnSelectAll;

    public FormDSSTable(FormMain formMain, DssImporter dssImporter)
    {
        this.Owner = formMain;
        this.importer = dssImporter;
        this.accepted = false;
        this.InitializeComponent();
        // The localized captions replace the design-time text that InitializeComponent set just
        // before.
        this.btnCancel.Text = Localizer2.GetLocalizedString("32");
        this.btnOK.Text = Localizer2.GetLocalizedString("218");
        this.btnOptions.Text = Localizer2.GetLocalizedString("215") + "...";
        this.btnSelectAll.Text = Localizer2.GetLocalizedString("13");
        this.Shown += new EventHandler(this.FormDSSTable_Shown);
        FormMain.ApplyButtonTheme(this);
        this.MinimumSize = new Size(500, 300);
        try
        {
            // If the localized "select all" caption is wider than the button, the button is
            // widened to fit. A failed text measurement is ignored and leaves the designer width.
            int neededWidth = AppHelpers.MeasureTextWidth(this.btnSelectAll.Text, this.btnSelectAll.Font) + LayoutHelpers.FormMargin;
            if (neededWidth > this.btnSelectAll.Width)
            {
                this.btnSelectAll.Width = neededWidth;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Runs after Load, so the columns already exist when rows are added. Refresh first paints the
    /// empty form, then the rows are filled, the name templates applied and the window sized to the
    /// content.
    /// </summary>
    private void FormDSSTable_Shown(object sender, EventArgs e)
    {
        this.Refresh();
        // DataGridViewRowCollection.Add(int) throws when the count is below 1, so an empty catalog
        // adds no rows.
        if (this.importer.CatalogPaths.Count > 0)
        {
            this.grid.Rows.Add(this.importer.CatalogPaths.Count);
            for (int index = 0; index < this.importer.CatalogPaths.Count; index++)
            {
                this.FillRow(this.importer.CatalogPaths[index], index);
            }
        }
        this.ApplyNameFormats();
        this.FitFormToGrid();
    }

    /// <summary>
    /// Writes the row number and the six path parts into one row. The derived name columns 1–3 stay
    /// empty here; ApplyNameFormats fills them afterwards.
    /// </summary>
    private void FillRow(DssPath path, int rowIndex)
    {
        // The number is 1-based and stored as an int. It moves with its row when the user sorts by
        // another column, because the number column itself is not sortable.
        this.grid.Rows[rowIndex].Cells[this.NumberColumn].Value = rowIndex + 1;
        this.grid.Rows[rowIndex].Cells[this.APartColumn].Value = path.Apart;
        this.grid.Rows[rowIndex].Cells[this.BPartColumn].Value = path.Bpart;
        this.grid.Rows[rowIndex].Cells[this.CPartColumn].Value = path.Cpart;
        this.grid.Rows[rowIndex].Cells[this.DPartColumn].Value = path.Dpart;
        this.grid.Rows[rowIndex].Cells[this.EPartColumn].Value = path.Epart;
        this.grid.Rows[rowIndex].Cells[this.FPartColumn].Value = path.Fpart;
        // The DssPath itself is kept in Tag, so btnOK_Click gets the exact path object back
        // whatever the row order is after sorting.
        this.grid.Rows[rowIndex].Tag = path;
    }

    private void FormDSSTable_Load(object sender, EventArgs e)
    {
        try
        {
            // The window title is a localized prefix plus the file name only, without its folder.
            this.Text = Localizer2.GetLocalizedString("5465") + Path.GetFileName(this.importer.FilePath);
            this.lblTitle.Text = Localizer2.GetLocalizedString("5466");
            // Each template is read with a default and then trimmed. Category falls back to a
            // localized string, Function to "<C>" and Location to "<B>".
            categoryFormat = AppHelpers.ReadRegistryString(null, RegistrySection, CategoryKey, Localizer2.GetLocalizedString("998"));
            categoryFormat = categoryFormat.Trim();
            functionFormat = AppHelpers.ReadRegistryString(null, RegistrySection, FunctionKey, "<C>");
            functionFormat = functionFormat.Trim();
            locationFormat = AppHelpers.ReadRegistryString(null, RegistrySection, LocationKey, "<B>");
            locationFormat = locationFormat.Trim();
            NUIManager.ApplyPalette(this);
            this.BackColor = NUIManager.Palette.Control;
            // The first header is empty for the number column. The positions here define the
            // indexes held in the *Column fields.
            string[] headers = new string[] { string.Empty, Localizer2.GetLocalizedString("4982"), Localizer2.GetLocalizedString("4043"), Localizer2.GetLocalizedString("3863"), Localizer2.GetLocalizedString("5446"), Localizer2.GetLocalizedString("5447"), Localizer2.GetLocalizedString("5448"), Localizer2.GetLocalizedString("5449"), Localizer2.GetLocalizedString("5450"), Localizer2.GetLocalizedString("5451") };
            for (int index = 0; index < headers.Length; index++)
            {
                string header = headers[index];
                this.grid.Columns.Add(header, header);
            }
            AppHelpers.ApplyGridStyle(this.grid, false, 0x17, true);
            this.grid.ScrollBars = ScrollBars.Both;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            this.btnOptions.Click += new EventHandler(this.btnOptions_Click);
            this.btnSelectAll.Click += new EventHandler(this.btnSelectAll_Click);
            this.FormClosing += new FormClosingEventHandler(this.FormDSSTable_FormClosing);
            this.SizeChanged += new EventHandler(this.FormDSSTable_SizeChanged);
            // Lays out the buttons and grid once for the current size, because later layout only
            // happens when the size changes.
            this.FormDSSTable_SizeChanged(null, null);
            this.grid.ReadOnly = true;
            // A clone is used so that changing the background does not touch the grid's shared
            // default style. It goes to the part columns 4–9 and the number column; the derived
            // name columns 1–3 keep the default look.
            DataGridViewCellStyle style = this.grid.DefaultCellStyle.Clone();
            style.BackColor = NUIManager.Palette.Control;
            for (int num = this.APartColumn; num < this.grid.Columns.Count; num++)
            {
                this.grid.Columns[num].DefaultCellStyle = style;
            }
            this.grid.Columns[this.NumberColumn].DefaultCellStyle = style;
            for (int num = 0; num < this.grid.Columns.Count; num++)
            {
                this.grid.Columns[num].SortMode = DataGridViewColumnSortMode.Automatic;
            }
            this.grid.Columns[this.NumberColumn].SortMode = DataGridViewColumnSortMode.NotSortable;
        }
        catch (Exception exception1)
        {
            System.Console.Write(exception1);
        }
    }

    /// <summary>
    /// Sizes the window to the grid and centres it. Width is column 0 plus every visible later
    /// column (each raised to at least 90), plus 19, the grid's X and 28, then held between 800 and
    /// 80% of the screen's working width. Example: 30 + 9×90 = 840, +19 +12 +28 = 899 on a
    /// 1920-wide area (limit 1536), so 899.
    /// </summary>
    private void FitFormToGrid()
    {
        int screenHeight = Screen.PrimaryScreen.WorkingArea.Height;
        int screenWidth = Screen.PrimaryScreen.WorkingArea.Width;
        // DisplayedCells sizes each column to the rows currently on screen only, not to every row.
        this.grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
        // Column 0, the row number, is counted at its auto width and not raised to the 90-pixel
        // minimum.
        int width = this.grid.Columns[0].Width;
        int index = 1;
        while (index < this.grid.Columns.Count)
        {
            if (this.grid.Columns[index].Visible)
            {
                if (this.grid.Columns[index].Width < 90)
                {
                    this.grid.Columns[index].Width = 90;
                }
                width += this.grid.Columns[index].Width;
            }
            index++;
        }
        width = ((width + 0x13) + this.grid.Location.X) + 0x1c;
        if (width < 800)
        {
            width = 800;
        }
        int limit = (int) (screenWidth * 0.8);
        if (width > limit)
        {
            width = limit;
        }
        if (width != base.Width)
        {
            base.Width = width;
        }
        // Height is the header height plus 22 per row, plus the grid's Y and 77, held between 600
        // and 80% of the working height. Example: a 23-pixel header and 100 rows give 23 + 2200 +
        // 35 + 77 = 2335, cut to 832 on a 1040-high area.
        width = ((this.grid.ColumnHeadersHeight + (0x16 * this.grid.Rows.Count)) + this.grid.Location.Y) + 0x4d;
        if (width < 600)
        {
            width = 600;
        }
        limit = (int) (screenHeight * 0.8);
        if (width > limit)
        {
            width = limit;
        }
        if (width != base.Height)
        {
            base.Height = width;
        }
        // The position uses only the working area's width and height, offset by half the leftover
        // space on each axis.
        limit = (screenWidth - base.Width) / 2;
        int top = (screenHeight - base.Height) / 2;
        this.Location = new Point(limit, top);
    }

    /// <summary>
    /// Pins Cancel 12 pixels from the right edge, with OK 6 pixels to its left, and stretches the
    /// grid to Cancel's right edge. All four buttons sit 12 pixels above the bottom, and the grid
    /// ends 12 pixels above them. An axis below 300 pixels is left as it is.
    /// </summary>
    private void FormDSSTable_SizeChanged(object sender, EventArgs e)
    {
        if (base.Width >= 300)
        {
            int left = (base.ClientSize.Width - 12) - this.btnCancel.Width;
            this.btnCancel.Location = new Point(left, this.btnCancel.Location.Y);
            left = (left - 6) - this.btnOK.Width;
            this.btnOK.Location = new Point(left, this.btnOK.Location.Y);
            this.grid.Width = this.btnCancel.Bounds.Right - this.grid.Location.X;
        }
        if (base.Height >= 300)
        {
            int buttonTop = (base.ClientSize.Height - 12) - this.btnCancel.Height;
            this.btnOptions.Location = new Point(this.btnOptions.Location.X, buttonTop);
            this.btnSelectAll.Location = new Point(this.btnSelectAll.Location.X, buttonTop);
            this.btnOK.Location = new Point(this.btnOK.Location.X, buttonTop);
            this.btnCancel.Location = new Point(this.btnCancel.Location.X, buttonTop);
            this.grid.Height = (buttonTop - 12) - this.grid.Location.Y;
        }
    }

    /// <summary>
    /// Every way of closing, including the title-bar button and Escape, ends as Cancel unless
    /// btnOK_Click set accepted first.
    /// </summary>
    private void FormDSSTable_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (this.accepted)
        {
            base.DialogResult = DialogResult.OK;
        }
        else
        {
            base.DialogResult = DialogResult.Cancel;
        }
    }

    /// <summary>
    /// Opens the options dialog with the current templates. After OK, only a real change in at
    /// least one template saves all three to the registry and rebuilds the name columns and window
    /// size. An unchanged or cancelled dialog does nothing.
    /// </summary>
    private void btnOptions_Click(object sender, EventArgs e)
    {
        FormDSSOptions options = new FormDSSOptions(this) {
            Category = categoryFormat,
            Function = functionFormat,
            Location = locationFormat
        };
        DialogResult result = options.ShowDialog();
        options.Dispose();
        if (result == DialogResult.OK)
        {
            bool changed = false;
            if (categoryFormat != options.Category)
            {
                changed = true;
                categoryFormat = options.Category;
            }
            if (functionFormat != options.Function)
            {
                changed = true;
                functionFormat = options.Function;
            }
            if (locationFormat != options.Location)
            {
                changed = true;
                locationFormat = options.Location;
            }
            if (changed)
            {
                AppHelpers.WriteRegistryString(null, RegistrySection, CategoryKey, categoryFormat);
                AppHelpers.WriteRegistryString(null, RegistrySection, FunctionKey, functionFormat);
                AppHelpers.WriteRegistryString(null, RegistrySection, LocationKey, locationFormat);
                this.ApplyNameFormats();
                this.FitFormToGrid();
            }
        }
    }

    private void btnSelectAll_Click(object sender, EventArgs e)
    {
        this.grid.SelectAll();
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        this.Close();
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
        try
        {
            // Clearing first means a second click does not add the earlier selection again.
            this.importer.ExportItems.Clear();
            // Rows are read in their current display order, so a sorted grid gives a sorted export
            // list.
            for (int index = 0; index < this.grid.Rows.Count; index++)
            {
                if (this.grid.Rows[index].Selected)
                {
                    // These cells hold the names built by ApplyNameFormat; what the user sees is
                    // what is exported.
                    string category = this.grid.Rows[index].Cells[this.CategoryColumn].Value.ToString();
                    string functionName = this.grid.Rows[index].Cells[this.FunctionColumn].Value.ToString();
                    string locationId = this.grid.Rows[index].Cells[this.LocationColumn].Value.ToString();
                    DssExportItem item = new DssExportItem();
                    item.DssPath = (DssPath) this.grid.Rows[index].Tag;
                    item.Category = category;
                    item.Type = functionName;
                    item.LocationId = locationId;
                    this.importer.ExportItems.Add(item);
                }
            }
            // With nothing selected, a message is shown and the form stays open for another try.
            if (this.importer.ExportItems.Count != 0)
            {
                this.accepted = true;
                this.Close();
            }
            else
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5467"), MessageBoxIcon.Hand);
            }
        }
        catch (Exception exception1)
        {
            AppHelpers.ShowErrorDialog(exception1, null);
        }
    }

    /// <summary>
    /// Each call reads only the part columns 4–9 and writes one name column, so the three calls do
    /// not depend on each other's order.
    /// </summary>
    private void ApplyNameFormats()
    {
        this.ApplyNameFormat(this.CategoryColumn, categoryFormat);
        this.ApplyNameFormat(this.FunctionColumn, functionFormat);
        this.ApplyNameFormat(this.LocationColumn, locationFormat);
    }

    /// <summary>
    /// Builds the name in the given column for every row by replacing tokens &lt;A&gt;…&lt;F&gt;
    /// with that row's trimmed part, or with an empty string when the cell is null. Text outside
    /// the tokens and tokens for other letters are kept. Example: "&lt;B&gt;-&lt;c&gt;" with B =
    /// "RIVER " and C = "FLOW" gives "RIVER-FLOW". Columns outside 1–3 are ignored.
    /// </summary>
    private void ApplyNameFormat(int column, string format)
    {
        if ((column >= this.LocationColumn) && (column <= this.CategoryColumn))
        {
            StringComparison comparisonType = StringComparison.InvariantCultureIgnoreCase;
            // Tokens are found case-insensitively once per template. The replacements below cover
            // both "<A>" and "<a>", which are the only two spellings a case-insensitive match can
            // mean.
            bool hasA = format.IndexOf("<A>", comparisonType) >= 0;
            bool hasB = format.IndexOf("<B>", comparisonType) >= 0;
            bool hasC = format.IndexOf("<C>", comparisonType) >= 0;
            bool hasD = format.IndexOf("<D>", comparisonType) >= 0;
            bool hasE = format.IndexOf("<E>", comparisonType) >= 0;
            bool hasF = format.IndexOf("<F>", comparisonType) >= 0;
            for (int index = 0; index < this.grid.Rows.Count; index++)
            {
                string name = format;
                // part is set again in every branch that uses it, so no value carries over from an
                // earlier letter or row.
                string part = "";
                if (hasA)
                {
                    if (this.grid.Rows[index].Cells[this.APartColumn].Value != null)
                    {
                        part = this.grid.Rows[index].Cells[this.APartColumn].Value.ToString().Trim();
                    }
                    else
                    {
                        part = "";
                    }
                    if (name.Contains("<A>"))
                    {
                        name = name.Replace("<A>", part);
                    }
                    if (name.Contains("<a>"))
                    {
                        name = name.Replace("<a>", part);
                    }
                }
                if (hasB)
                {
                    if (this.grid.Rows[index].Cells[this.BPartColumn].Value != null)
                    {
                        part = this.grid.Rows[index].Cells[this.BPartColumn].Value.ToString().Trim();
                    }
                    else
                    {
                        part = "";
                    }
                    if (name.Contains("<B>"))
                    {
                        name = name.Replace("<B>", part);
                    }
                    if (name.Contains("<b>"))
                    {
                        name = name.Replace("<b>", part);
                    }
                }
                if (hasC)
                {
                    if (this.grid.Rows[index].Cells[this.CPartColumn].Value != null)
                    {
                        part = this.grid.Rows[index].Cells[this.CPartColumn].Value.ToString().Trim();
                    }
                    else
                    {
                        part = "";
                    }
                    if (name.Contains("<C>"))
                    {
                        name = name.Replace("<C>", part);
                    }
                    if (name.Contains("<c>"))
                    {
                        name = name.Replace("<c>", part);
                    }
                }
                if (hasD)
                {
                    if (this.grid.Rows[index].Cells[this.DPartColumn].Value != null)
                    {
                        part = this.grid.Rows[index].Cells[this.DPartColumn].Value.ToString().Trim();
                    }
                    else
                    {
                        part = "";
                    }
                    if (name.Contains("<D>"))
                    {
                        name = name.Replace("<D>", part);
                    }
                    if (name.Contains("<d>"))
                    {
                        name = name.Replace("<d>", part);
                    }
                }
                if (hasE)
                {
                    if (this.grid.Rows[index].Cells[this.EPartColumn].Value != null)
                    {
                        part = this.grid.Rows[index].Cells[this.EPartColumn].Value.ToString().Trim();
                    }
                    else
                    {
                        part = "";
                    }
                    if (name.Contains("<E>"))
                    {
                        name = name.Replace("<E>", part);
                    }
                    if (name.Contains("<e>"))
                    {
                        name = name.Replace("<e>", part);
                    }
                }
                if (hasF)
                {
                    if (this.grid.Rows[index].Cells[this.FPartColumn].Value != null)
                    {
                        part = this.grid.Rows[index].Cells[this.FPartColumn].Value.ToString().Trim();
                    }
                    else
                    {
                        part = "";
                    }
                    if (name.Contains("<F>"))
                    {
                        name = name.Replace("<F>", part);
                    }
                    if (name.Contains("<f>"))
                    {
                        name = name.Replace("<f>", part);
                    }
                }
                // The cell is overwritten each time, so running the method again after the
                // template changes gives a fresh result from the unchanged part columns.
                this.grid.Rows[index].Cells[column].Value = name;
            }
        }
    }

    /// <summary>
    /// Returns true for a non-blank string in which every '&lt;' is followed by one letter A–F in
    /// either case and then '&gt;'. Other text and a stray '&gt;' are allowed. Example:
    /// "&lt;B&gt;_&lt;C&gt;" is true, while "&lt;G&gt;" and "&lt;AB&gt;" are false. A '&lt;' in the
    /// last two positions reads past the array, and the caught IndexOutOfRangeException returns
    /// false, so "x&lt;" is false.
    /// </summary>
    public bool IsValidFormat(string format)
    {
        try
        {
            if (format == null)
            {
                return false;
            }
            format = format.Trim();
            if (format.Length == 0)
            {
                return false;
            }
            char[] chars = format.ToCharArray();
            for (int index = 0; index < chars.Length; index++)
            {
                if (chars[index] == '<')
                {
                    char ch = chars[index + 1];
                    if (chars[index + 2] != '>')
                    {
                        return false;
                    }
                    if ((ch != 'a') && (ch != 'A') && (ch != 'b') && (ch != 'B') && (ch != 'c') && (ch != 'C') && (ch != 'd') && (ch != 'D') && (ch != 'e') && (ch != 'E') && (ch != 'f') && (ch != 'F'))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        catch
        {
        }
        return false;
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
    /// Designer layout. Enter triggers OK through AcceptButton, and Escape triggers Cancel through
    /// CancelButton. Load is hooked here, while the other handlers are hooked in the constructor
    /// and in Load. The placeholder captions are replaced later by localized text.
    /// </summary>
    private void InitializeComponent()
    {
        this.btnCancel = new NButton();
        this.btnOK = new NButton();
        this.lblTitle = new Label();
        this.grid = new ScrollableDataGridView();
        this.btnOptions = new NButton();
        this.btnSelectAll = new NButton();
        ((ISupportInitialize) this.grid).BeginInit();
        base.SuspendLayout();
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(0x2bf, 0x217);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(0x4b, 0x17);
        this.btnCancel.TabIndex = 5;
        this.btnCancel.Text = "Cancel";
        this.btnOK.Location = new Point(0x26e, 0x217);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new Size(0x4b, 0x17);
        this.btnOK.TabIndex = 4;
        this.btnOK.Text = "Open";
        this.lblTitle.AutoSize = true;
        this.lblTitle.Location = new Point(9, 0x13);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new Size(0x42, 13);
        this.lblTitle.TabIndex = 5;
        this.lblTitle.Text = "Place holder";
        this.grid.AllowUserToAddRows = false;
        this.grid.AllowUserToDeleteRows = false;
        this.grid.AllowUserToResizeRows = false;
        this.grid.BorderStyle = BorderStyle.None;
        this.grid.EnableHeadersVisualStyles = false;
        this.grid.Location = new Point(12, 0x23);
        this.grid.Name = "grid";
        this.grid.RowHeadersVisible = false;
        this.grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        this.grid.Size = new Size(0x2fe, 0x1dd);
        this.grid.TabIndex = 1;
        this.btnOptions.Location = new Point(12, 0x225);
        this.btnOptions.Name = "btnOptions";
        this.btnOptions.Size = new Size(0x4b, 0x17);
        this.btnOptions.TabIndex = 2;
        this.btnOptions.Text = "Options...";
        this.btnSelectAll.Location = new Point(0x5d, 0x225);
        this.btnSelectAll.Name = "btnSelectAll";
        this.btnSelectAll.Size = new Size(0x4b, 0x17);
        this.btnSelectAll.TabIndex = 3;
        this.btnSelectAll.Text = "Select all";
        base.AcceptButton = this.btnOK;
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.CancelButton = this.btnCancel;
        base.ClientSize = new Size(0x321, 580);
        base.Controls.Add(this.btnSelectAll);
        base.Controls.Add(this.btnOptions);
        base.Controls.Add(this.grid);
        base.Controls.Add(this.btnCancel);
        base.Controls.Add(this.btnOK);
        base.Controls.Add(this.lblTitle);
        this.MinimizeBox = false;
        base.Name = "FormDSSTable";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        base.StartPosition = FormStartPosition.CenterParent;
        base.Load += new EventHandler(this.FormDSSTable_Load);
        ((ISupportInitialize) this.grid).EndInit();
        base.ResumeLayout(false);
        base.PerformLayout();
    }
}
