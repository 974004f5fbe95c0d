/*
 * Shows each export item held by a DssImporter as one grid row and fills path parts A, B, C and F
 * from token patterns kept in the registry. On export, it writes the assembled DssPath and the
 * units back onto each item. Load reads the patterns, builds the columns and adds one row per
 * item, with the item stored in the row Tag; UpdatePathParts then substitutes tokens row by row.
 * The Options button edits the patterns through FormExportOptions, saves them and runs the
 * substitution again. The exported flag tells the caller, through the dialog result, whether the
 * items were updated.
 */
using Hec.Dss;
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

public class FormExportDSS : Form
{
	/// <summary>
	/// Never assigned, so it stays 0 and the ID column is the first grid column; the column index
	/// fields must match the order of the header array built in Load.
	/// </summary>
	private int idColumn;

	private const string DssSection = "HEC DSS";

	private const string PartAKey = "Part A";

	private const string PartBKey = "Part B";

	private const string PartCKey = "Part C";

	private const string PartFKey = "Part F";

	private const string FileToken = "<file>";

	private const string ProjectToken = "<project>";

	private const string CategoryToken = "<category>";

	private const string FunctionToken = "<function>";

	private const string LocationToken = "<location>";

	private string partAPattern;

	private string partBPattern;

	private string partCPattern;

	private string partFPattern;

	private FormMain formMain;

	private DssImporter importer;

	/// <summary>
	/// Set only after every row passes validation in btnExport_Click; FormClosing turns it into
	/// DialogResult.OK.
	/// </summary>
	private bool exported;

	private System.ComponentModel.IContainer components;

	private NButton btnOptions;

	private ScrollableDataGridView grid;

	private NButton btnCancel;

	private NButton btnExport;

	private System.Windows.Forms.Label lblTitle;

	private int typeColumn = 1;

	private int categoryColumn = 2;

	private int partAColumn = 3;

	private int partBColumn = 4;

	private int partCColumn = 5;

	private int partDColumn = 6;

	private int partEColumn = 7;

	private int partFColumn = 8;

	private int unitsColumn = 9;

	public FormExportDSS(FormMain mainForm, DssImporter dssImporter)
	{
		this.formMain = mainForm;
		base.Owner = mainForm;
		this.importer = dssImporter;
		this.exported = false;
		this.InitializeComponent();
		this.btnOptions.Text = Localizer2.GetLocalizedString("215") + "...";
		this.btnCancel.Text = Localizer2.GetLocalizedString("32");
		this.btnExport.Text = Localizer2.GetLocalizedString("165");
		FormMain.ApplyFormStyle(this);
		// Matches the 300-pixel thresholds in FormExportDSS_SizeChanged, so the layout code always
		// runs once the form has been sized.
		base.MinimumSize = new Size(300, 300);
	}

	private void FormExportDSS_Load(object sender, EventArgs e)
	{
		try
		{
			base.Text = Localizer2.GetLocalizedString("5454");
			this.lblTitle.Text = Localizer2.GetLocalizedString("5455") + this.importer.FilePath;
			// A, B and C are lowercased because the token constants are lowercase and the Replace
			// and IndexOf calls in ApplyPattern are case-sensitive. Part F is only trimmed, so its
			// case is kept.
			this.partAPattern = AppHelpers.ReadRegistryString(null, "HEC DSS", "Part A", "<category>");
			this.partAPattern = this.partAPattern.Trim().ToLower();
			this.partBPattern = AppHelpers.ReadRegistryString(null, "HEC DSS", "Part B", "<location>");
			this.partBPattern = this.partBPattern.Trim().ToLower();
			this.partCPattern = AppHelpers.ReadRegistryString(null, "HEC DSS", "Part C", "<function>");
			this.partCPattern = this.partCPattern.Trim().ToLower();
			this.partFPattern = AppHelpers.ReadRegistryString(null, "HEC DSS", "Part F", "Edit");
			this.partFPattern = this.partFPattern.Trim();
			NUIManager.ApplyPalette(this);
			this.BackColor = NUIManager.Palette.Control;
			// Ten headers, one per column index from idColumn (0) to unitsColumn (9); adding or
			// reordering a header requires changing those index fields too.
			string[] obj = new string[]
			{
			Localizer2.GetLocalizedString("4982"),
			Localizer2.GetLocalizedString("4043"),
			Localizer2.GetLocalizedString("3863"),
			Localizer2.GetLocalizedString("5446"),
			Localizer2.GetLocalizedString("5447"),
			Localizer2.GetLocalizedString("5448"),
			Localizer2.GetLocalizedString("5449"),
			Localizer2.GetLocalizedString("5450"),
			Localizer2.GetLocalizedString("5451"),
			Localizer2.GetLocalizedString("5452")
			};
			for (int i = 0; i < obj.Length; i++)
			{
				this.grid.Columns.Add(obj[i], obj[i]);
			}
			for (int i = 0; i < this.importer.ExportItems.Count; i++)
			{
				this.AddRow(this.importer.ExportItems[i]);
			}
			// Must run after every row exists, because it writes into each row's A, B, C and F
			// cells, which AddRow leaves null.
			this.UpdatePathParts();
			AppHelpers.ApplyGridStyle(this.grid, false, 23, true);
            this.grid.ScrollBars = ScrollBars.Both;
			this.btnExport.Click += new EventHandler(this.btnExport_Click);
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			this.btnOptions.Click += new EventHandler(this.btnOptions_Click);
			base.FormClosing += new FormClosingEventHandler(this.FormExportDSS_FormClosing);
			base.SizeChanged += new EventHandler(this.FormExportDSS_SizeChanged);
			// Called directly with null arguments so the buttons and grid get laid out before the
			// first user resize.
			this.FormExportDSS_SizeChanged(null, null);
			this.ResizeToFit();
			this.grid.Columns[this.partDColumn].DefaultCellStyle = this.formMain.GIStable.ReadOnlyCellStyle;
			this.grid.Columns[this.partEColumn].DefaultCellStyle = this.formMain.GIStable.ReadOnlyCellStyle;
			// Runs before the loop below, which then replaces the read-only style on columns 0 to
			// 2 with a palette-coloured background.
			for (int i = 0; i < readOnlyColumns.Length; i++)
			{
				this.grid.Columns[readOnlyColumns[i]].ReadOnly = true;
				this.grid.Columns[readOnlyColumns[i]].DefaultCellStyle = this.formMain.GIStable.ReadOnlyCellStyle;
			}
			DataGridViewCellStyle dataGridViewCellStyle = (DataGridViewCellStyle)this.grid.DefaultCellStyle.Clone();
			dataGridViewCellStyle.BackColor = NUIManager.Palette.Control;
			for (int i = this.idColumn; i <= this.categoryColumn; i++)
			{
				this.grid.Columns[i].DefaultCellStyle = dataGridViewCellStyle;
			}
			for (int i = 0; i < this.grid.Columns.Count; i++)
			{
				this.grid.Columns[i].SortMode = DataGridViewColumnSortMode.Automatic;
			}
		}
		catch (Exception ex)
		{
			// A failure here is only written to the console, and the form still opens with
			// whatever was built before the exception.
			Console.Write(ex);
		}
	}

	/// <summary>
	/// Fills only the columns taken straight from the item; path parts A, B, C and F stay null
	/// until ApplyPattern runs. The item kept in Tag follows its row when a column sort reorders
	/// rows, so later passes always reach the right item.
	/// </summary>
	private void AddRow(DssExportItem item)
	{
		if (item == null)
		{
			return;
		}
		object[] array = new object[this.grid.Columns.Count];
		array[this.idColumn] = item.SeriesInfo.Source.ID;
		array[this.typeColumn] = item.Type;
		array[this.categoryColumn] = item.Category;
		array[this.partDColumn] = item.SeriesInfo.Period;
		array[this.partEColumn] = item.SeriesInfo.Interval;
		array[this.unitsColumn] = item.SeriesInfo.Units;
		this.grid.Rows.Add(array);
		this.grid.Rows[this.grid.Rows.Count - 1].Tag = item;
	}

	private void UpdatePathParts()
	{
		this.ApplyPattern(this.partAColumn, this.partAPattern);
		this.ApplyPattern(this.partBColumn, this.partBPattern);
		this.ApplyPattern(this.partCColumn, this.partCPattern);
		this.ApplyPattern(this.partFColumn, this.partFPattern);
	}

	/// <summary>
	/// Builds one cell value per row by replacing each token found in the pattern. For example,
	/// "&lt;category&gt;_&lt;location&gt;" with Category "Flow" and Source ID "N12" gives
	/// "Flow_N12". Text outside tokens is copied as is.
	/// </summary>
	private void ApplyPattern(int column, string pattern)
	{
		bool flag = pattern.IndexOf("<file>") >= 0;
		bool flag2 = pattern.IndexOf("<project>") >= 0;
		bool flag3 = pattern.IndexOf("<category>") >= 0;
		bool flag4 = pattern.IndexOf("<function>") >= 0;
		bool flag5 = pattern.IndexOf("<location>") >= 0;
		for (int i = 0; i < this.grid.Rows.Count; i++)
		{
			DssExportItem item = (DssExportItem)this.grid.Rows[i].Tag;
			string text = pattern;
			if (flag && text.Contains("<file>"))
			{
				text = text.Replace("<file>", System.IO.Path.GetFileNameWithoutExtension(this.importer.FilePath));
			}
			// When no project is open, "<project>" is left in the cell as literal text.
			if (flag2 && this.formMain.CurrentProject != null && text.Contains("<project>"))
			{
				text = text.Replace("<project>", this.formMain.CurrentProject.Name);
			}
			if (flag3 && text.Contains("<category>"))
			{
				text = text.Replace("<category>", item.Category);
			}
			if (flag4 && text.Contains("<function>"))
			{
				text = text.Replace("<function>", item.Type);
			}
			if (flag5 && text.Contains("<location>"))
			{
				text = text.Replace("<location>", item.SeriesInfo.Source.ID);
			}
			this.grid.Rows[i].Cells[column].Value = text;
		}
	}

	/// <summary>
	/// Sizes the form to the grid contents within screen limits. Width is the sum of visible column
	/// widths, each raised to at least 100, plus 19, grid X and 28, clamped between 800 and 80% of
	/// the working width. For example, ten 100-pixel columns give 1000 + 19 + 12 + 28 = 1059.
	/// Height is header height plus 22 per row plus grid Y plus 77, clamped between 600 and 80% of
	/// the working height. For example, 20 rows give 23 + 440 + 35 + 77 = 575, which is raised to
	/// 600.
	/// </summary>
	private void ResizeToFit()
	{
		int i = 0;
		int height = Screen.PrimaryScreen.WorkingArea.Height;
		int width = Screen.PrimaryScreen.WorkingArea.Width;
		this.grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
		int num;
		for (int j = 0; j < this.grid.Columns.Count; j++)
		{
			if (this.grid.Columns[j].Visible)
			{
				if (this.grid.Columns[j].Width < 100)
				{
					this.grid.Columns[j].Width = 100;
				}
				i += this.grid.Columns[j].Width;
			}
		}
		i += 19;
		i = this.grid.Location.X + i + 28;
		if (i < 800)
		{
			i = 800;
		}
		num = (int)((double)width * 0.8);
		if (i > num)
		{
			i = num;
		}
		if (i != this.Width)
		{
			this.Width = i;
		}
		i = this.grid.ColumnHeadersHeight + 22 * this.grid.Rows.Count + this.grid.Location.Y + 77;
		if (i < 600)
		{
			i = 600;
		}
		num = (int)((double)height * 0.8);
		if (i > num)
		{
			i = num;
		}
		if (i != this.Height)
		{
			this.Height = i;
		}
		// Centres the form using the size of the primary screen's working area.
		int num2 = (width - this.Width) / 2;
		int num3 = (height - this.Height) / 2;
		this.Location = new Point(num2, num3);
	}

	/// <summary>
	/// Keeps Cancel 12 pixels from the right edge, Export 6 pixels to its left and the grid
	/// stretched to Cancel's right edge. Vertically, the buttons sit 12 pixels above the bottom and
	/// the grid ends 12 pixels above them.
	/// </summary>
	private void FormExportDSS_SizeChanged(object sender, EventArgs e)
	{
		if (this.Width >= 300)
		{
			int num = base.ClientSize.Width - 12 - this.btnCancel.Width;
			this.btnCancel.Location = new Point(num, this.btnCancel.Location.Y);
			num = num - 6 - this.btnExport.Width;
			this.btnExport.Location = new Point(num, this.btnExport.Location.Y);
			this.grid.Width = this.btnCancel.Bounds.Right - this.grid.Location.X;
		}
		if (this.Height >= 300)
		{
			int num = base.ClientSize.Height - 12 - this.btnCancel.Height;
			this.btnOptions.Location = new Point(this.btnOptions.Location.X, num);
			this.btnExport.Location = new Point(this.btnExport.Location.X, num);
			this.btnCancel.Location = new Point(this.btnCancel.Location.X, num);
			this.grid.Height = num - 12 - this.grid.Location.Y;
		}
	}

	/// <summary>
	/// Any close that is not a completed export, including Cancel, Esc or the title-bar button,
	/// ends with DialogResult.Cancel.
	/// </summary>
	private void FormExportDSS_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (this.exported)
		{
			base.DialogResult = DialogResult.OK;
			return;
		}
		base.DialogResult = DialogResult.Cancel;
	}

	private void btnOptions_Click(object sender, EventArgs e)
	{
		FormExportOptions formExportOptions = new FormExportOptions(this);
		formExportOptions.partAValue = this.partAPattern;
		formExportOptions.partBValue = this.partBPattern;
		formExportOptions.partCValue = this.partCPattern;
		formExportOptions.partFValue = this.partFPattern;
		// The pattern fields are plain strings, so they can still be read after the dialog is
		// disposed.
		DialogResult dialogResult = formExportOptions.ShowDialog();
		formExportOptions.Dispose();
		if (dialogResult == DialogResult.OK)
		{
			bool flag = false;
			if (this.partAPattern != formExportOptions.partAValue)
			{
				flag = true;
				this.partAPattern = formExportOptions.partAValue;
			}
			if (this.partBPattern != formExportOptions.partBValue)
			{
				flag = true;
				this.partBPattern = formExportOptions.partBValue;
			}
			if (this.partCPattern != formExportOptions.partCValue)
			{
				flag = true;
				this.partCPattern = formExportOptions.partCValue;
			}
			if (this.partFPattern != formExportOptions.partFValue)
			{
				flag = true;
				this.partFPattern = formExportOptions.partFValue;
			}
			// All four values are saved together, but only when at least one changed; the cells
			// and the form size are then rebuilt from the new patterns.
			if (flag)
			{
				AppHelpers.WriteRegistryString(null, "HEC DSS", "Part A", this.partAPattern);
				AppHelpers.WriteRegistryString(null, "HEC DSS", "Part B", this.partBPattern);
				AppHelpers.WriteRegistryString(null, "HEC DSS", "Part C", this.partCPattern);
				AppHelpers.WriteRegistryString(null, "HEC DSS", "Part F", this.partFPattern);
				this.UpdatePathParts();
				this.ResizeToFit();
			}
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		this.Close();
	}

	private void btnExport_Click(object sender, EventArgs e)
	{
		int num = 0;
		try
		{
			this.grid.ClearSelection();
			num = 0;
			// Rows are handled in grid order. At the first row with a null A, B, C, F or units
			// cell, that cell is selected and the export stops. Rows before it keep the DssPath
			// and units already assigned.
			while (num < this.grid.Rows.Count)
			{
				if (this.grid.Rows[num].Cells[this.partAColumn].Value == null)
				{
					this.grid.Rows[num].Cells[this.partAColumn].Selected = true;
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5444"), MessageBoxIcon.Hand);
					return;
				}
				else if (this.grid.Rows[num].Cells[this.partBColumn].Value == null)
				{
					this.grid.Rows[num].Cells[this.partBColumn].Selected = true;
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5444"), MessageBoxIcon.Hand);
					return;
				}
				else if (this.grid.Rows[num].Cells[this.partCColumn].Value == null)
				{
					this.grid.Rows[num].Cells[this.partCColumn].Selected = true;
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5444"), MessageBoxIcon.Hand);
					return;
				}
				else if (this.grid.Rows[num].Cells[this.partFColumn].Value == null)
				{
					this.grid.Rows[num].Cells[this.partFColumn].Selected = true;
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5444"), MessageBoxIcon.Hand);
					return;
				}
				else if (this.grid.Rows[num].Cells[this.unitsColumn].Value == null)
				{
					this.grid.Rows[num].Cells[this.unitsColumn].Selected = true;
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5444"), MessageBoxIcon.Hand);
					return;
				}
				else
				{
					string text = this.grid.Rows[num].Cells[this.partAColumn].Value.ToString();
					string text2 = this.grid.Rows[num].Cells[this.partBColumn].Value.ToString();
					string text3 = this.grid.Rows[num].Cells[this.partCColumn].Value.ToString();
					string partE = this.grid.Rows[num].Cells[this.partEColumn].Value.ToString();
					string text4 = this.grid.Rows[num].Cells[this.partFColumn].Value.ToString();
					string units = this.grid.Rows[num].Cells[this.unitsColumn].Value.ToString().Trim();
					// Units longer than 8 characters after trimming are rejected, and the
					// offending cell is selected.
					if (units.Length > 8)
					{
						this.grid.Rows[num].Cells[this.unitsColumn].Selected = true;
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5456") + units + "\r\n\r\n" + Localizer2.GetLocalizedString("5457"), MessageBoxIcon.Hand);
						return;
					}
					DssPath dssPath = new DssPath(text, text2, text3, this.grid.Rows[num].Cells[this.partDColumn].Value.ToString(), partE, text4, RecordType.Regular, "", "", -9999.0, -9999.0, -9999.0);
					DssExportItem item = (DssExportItem)this.grid.Rows[num].Tag;
					item.SeriesInfo.DssPath = dssPath;
					item.SeriesInfo.Units = units;
				}
				num++;
			}
			this.exported = true;
			this.Close();
		}
		catch (Exception ex)
		{
			// Highlights the row being processed when the exception was thrown, if there is one;
			// exported stays false, so the form stays open.
			if (num < this.grid.Rows.Count)
			{
				this.grid.Rows[num].Selected = true;
			}
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	public bool IsValidPath(string path)
	{
		try
		{
			if (path == null)
			{
				return false;
			}
			path = path.Trim();
			if (path.Length == 0)
			{
				return false;
			}
			char[] array = path.ToCharArray();
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i] == '<')
				{
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.Append(array[i]);
					int j = i + 1;
					while (j < array.Length)
					{
						stringBuilder.Append(array[j]);
						if (array[j] == '>')
						{
							break;
						}
						j++;
					}
					// The inner loop ran off the end without finding ">", so the token is
					// unterminated.
					if (j >= array.Length)
					{
						return false;
					}
					i = j;
					string text = stringBuilder.ToString();
					if (!(text == "<category>") && !(text == "<file>") && !(text == "<function>") && !(text == "<location>") && !(text == "<project>"))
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
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.btnOptions = new NButton();
		this.grid = new ScrollableDataGridView();
		this.btnCancel = new NButton();
		this.btnExport = new NButton();
		this.lblTitle = new System.Windows.Forms.Label();
		((System.ComponentModel.ISupportInitialize)this.grid).BeginInit();
		base.SuspendLayout();
		this.btnOptions.Location = new System.Drawing.Point(11, 536);
		this.btnOptions.Name = "btnOptions";
		this.btnOptions.Size = new System.Drawing.Size(75, 23);
		this.btnOptions.TabIndex = 2;
		this.btnOptions.Text = "Options...";
		this.grid.AllowUserToAddRows = false;
		this.grid.AllowUserToDeleteRows = false;
		this.grid.AllowUserToResizeRows = false;
		this.grid.BorderStyle = BorderStyle.None;
		this.grid.EnableHeadersVisualStyles = false;
		this.grid.Location = new System.Drawing.Point(12, 35);
		this.grid.Name = "grid";
		this.grid.RowHeadersVisible = false;
		this.grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
		this.grid.Size = new System.Drawing.Size(766, 477);
		this.grid.TabIndex = 1;
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(702, 522);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 4;
		this.btnCancel.Text = "Cancel";
		this.btnExport.Location = new System.Drawing.Point(621, 522);
		this.btnExport.Name = "btnExport";
		this.btnExport.Size = new System.Drawing.Size(75, 23);
		this.btnExport.TabIndex = 3;
		this.btnExport.Text = "Export";
		this.lblTitle.AutoSize = true;
		this.lblTitle.Location = new System.Drawing.Point(9, 19);
		this.lblTitle.Name = "lblTitle";
		this.lblTitle.Size = new System.Drawing.Size(66, 13);
		this.lblTitle.TabIndex = 10;
		this.lblTitle.Text = "Place holder";
		base.AcceptButton = this.btnExport;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.CancelButton = this.btnCancel;
		base.ClientSize = new System.Drawing.Size(784, 564);
		base.Controls.Add(this.btnOptions);
		base.Controls.Add(this.grid);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.btnExport);
		base.Controls.Add(this.lblTitle);
		base.MinimizeBox = false;
		base.Name = "FormExportDSS";
		base.ShowIcon = false;
		base.StartPosition = FormStartPosition.CenterScreen;
		base.Load += new EventHandler(this.FormExportDSS_Load);
		((System.ComponentModel.ISupportInitialize)this.grid).EndInit();
		base.ResumeLayout(false);
		base.PerformLayout();
	}

	/// <summary>
	/// Indexes of the ID, type, category, part D and part E columns, whose values come from the
	/// item in AddRow and cannot be edited.
	/// </summary>
	private static readonly int[] readOnlyColumns = new int[]
	{
			0,
			1,
			2,
			6,
			7
	};
}
