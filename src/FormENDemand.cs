/*
 * Shows a dialog for editing the demand rows of one junction in a four-column grid: a row number,
 * a numeric column, and two text columns. On load it builds the columns, pads the grid with blank
 * rows to fill its visible height, and loads the junction's demands into it. Cell edits, Clear All
 * and Pause set a modified flag. OK writes the grid back to the junction only when that flag is
 * set, then sets ResultText to the junction's demand count. The static helpers here build, size,
 * renumber and clear grids, and FormENDemands calls them on its own grid.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.EPANET;

public class FormENDemand : HelpAwareForm, IWorkflow {
	private FormMain formMain;

	private TJunc junction;

	/// <summary>
	/// Set true only by OK; FormClosing turns it into the DialogResult, so any other way of closing
	/// returns Cancel.
	/// </summary>
	private bool accepted;

	/// <summary>
	/// Set by cell edits, Clear All and Pause, and cleared at the end of Load, so the demands that
	/// Load puts in the grid do not count as a change.
	/// </summary>
	private bool modified;

	/// <summary>
	/// Built on the first hover over OK and then reused; normalImage keeps the original so
	/// MouseLeave can restore it.
	/// </summary>
	private System.Drawing.Image hoverImage;

	private System.Drawing.Image normalImage;

	private GridCommandHandler gridHandler;

	private IContainer components;

	private NButton btnCancel;

	private NButton btnOK;

	private ScrollableDataGridView grid;

	private DataGridViewTextBoxColumn colIndex;

	private DataGridViewTextBoxColumn colValue;

	private NButton btnClearAll;

	/// <summary>
	/// Stays null unless OK was pressed.
	/// </summary>
	public string ResultText { get; private set; }

	/// <summary>
	/// InitializeComponent must run first because the grid handler, setText and the event wiring
	/// all use the controls it creates.
	/// </summary>
	public FormENDemand(TJunc junction) {
		HelpTopic = 227;
		formMain = AppContext.MainForm;
		this.junction = junction;
		InitializeComponent();
		CreateGridHandler();
		this.setText();
		ConfigureOwner();
		this.attachEventHandlers();
	}

	private void CreateGridHandler() {
		gridHandler = new GridCommandHandler(grid, this);
		gridHandler.ApplyCommandTexts();
	}

	protected override void setText() {
		Text = string.Format(Localizer2.GetLocalizedString("9474"), junction.ID);
		btnOK.Text = Localizer2.GetLocalizedString("4");
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		btnClearAll.Text = Localizer2.GetLocalizedString("36");
	}

	private void ConfigureOwner() {
		Owner = formMain;
		accepted = false;
		AppHelpers.ConfigureDialog(this, btnOK, btnCancel, FormMain.ApplyButtonTheme);
	}

	/// <summary>
	/// Columns 0 and 1 are typed double and columns 2 and 3 are string, so an entry in column 1
	/// that does not parse raises DataError. Any existing columns are removed first.
	/// </summary>
	internal static void BuildColumns(ScrollableDataGridView gridView) {
		string[] array = new string[4] { string.Empty, ModelConstants.JunctionColumnList()[6].CaptionText, Localizer2.GetLocalizedString("2652"), Localizer2.GetLocalizedString("3863") };
		gridView.Columns.Clear();
		for (int i = 0; i < array.Length; i++) {
			DataGridViewColumn dataGridViewColumn = new DataGridViewColumn();
			dataGridViewColumn.Name = "Col" + i;
			dataGridViewColumn.HeaderText = array[i];
			dataGridViewColumn.CellTemplate = new DataGridViewTextBoxCell();
			dataGridViewColumn.CellTemplate.ValueType = dataGridViewColumn.ValueType = ((i < 2) ? typeof(double) : typeof(string));
			gridView.Columns.Add(dataGridViewColumn);
		}
		StyleGrid(gridView);
		gridView.Rows.Add();
		// Fills the visible height with rows. Example: height 396, header 23 and row height 22
		// give (396-23)/22 = 16; one row already exists, leaving 15, and one more is dropped for
		// the new-row line, so 14 rows are added.
		int num = (gridView.Height - gridView.ColumnHeadersHeight) / gridView.Rows[0].Height;
		num--;
		if (gridView.AllowUserToAddRows) {
			num--;
		}
		if (num > 0) {
			gridView.Rows.Add(num);
		}
		RenumberRows(gridView);
	}

	protected override void attachEventHandlers() {
		grid.RowsAdded += grid_RowsAdded;
		grid.DataError += grid_DataError;
		grid.CellEndEdit += grid_CellEndEdit;
		btnCancel.Click += btnCancel_Click;
		btnOK.Click += btnOK_Click;
		btnClearAll.Click += btnClearAll_Click;
		btnOK.MouseEnter += btnOK_MouseEnter;
		btnOK.MouseLeave += btnOK_MouseLeave;
		base.Load += FormENDemand_Load;
		base.FormClosing += FormENDemand_FormClosing;
	}

	private void FormENDemand_FormClosing(object sender, FormClosingEventArgs e) {
		if (accepted) {
			DialogResult = DialogResult.OK;
		} else {
			DialogResult = DialogResult.Cancel;
		}
		gridHandler.ConfigureContextMenu();
	}

	private void grid_CellEndEdit(object sender, DataGridViewCellEventArgs e) {
		modified = true;
	}

	private void grid_DataError(object sender, DataGridViewDataErrorEventArgs e) {
		// Only column 1 failures show a message; failures in other columns are silently swallowed
		// by this handler.
		if (e.ColumnIndex == 1) {
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4684"), MessageBoxIcon.Hand);
		}
	}

	/// <summary>
	/// Renumbers the whole grid each time rows are added, including the padding rows from
	/// BuildColumns and the rows a user creates through the new-row line.
	/// </summary>
	private void grid_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e) {
		RenumberRows(grid);
	}

	internal static void RenumberRows(ScrollableDataGridView gridView) {
		for (int i = 0; i < gridView.Rows.Count; i++) {
			// Writes 1-based numbers, so column 0 always matches each row's position.
			gridView.Rows[i].Cells[0].Value = i + 1;
		}
	}

	private void FormENDemand_Load(object sender, EventArgs e) {
		base.BackColor = NUIManager.Palette.Control;
		NUIManager.ApplyPalette(this);
		// Must be set before BuildColumns, because the padding count subtracts one extra row when
		// this is true.
		grid.AllowUserToAddRows = true;
		BuildColumns(grid);
		SizeColumns(grid);
		junction.LoadDemandsToGrid(grid);
		modified = false;
	}

	private static void StyleGrid(ScrollableDataGridView gridView) {
		AppHelpers.ApplyGridStyle(gridView, false, 23, false);
		gridView.ScrollBars = ScrollBars.Vertical;
		gridView.Columns[0].ReadOnly = true;
		// Column 0 is made read-only and styled like the headers, so it reads as row labels.
		gridView.Columns[0].DefaultCellStyle = gridView.ColumnHeadersDefaultCellStyle;
		gridView.TabStop = false;
	}

	internal static void SizeColumns(ScrollableDataGridView gridView) {
		int num = AppHelpers.ScaleHorizontal(28);
		// The index column gets a DPI-scaled width of 28 and the remaining width is split evenly
		// over the three other columns. Example: width 478 at 100% scale gives (478-28-1)/3 = 149.
		int num2 = (gridView.Width - num - 1) / 3;
		gridView.Columns[0].Width = num;
		for (int i = 1; i < gridView.Columns.Count; i++) {
			gridView.Columns[i].Width = num2;
		}
	}

	private void btnOK_MouseLeave(object sender, EventArgs e) {
		if (btnOK.Image != null) {
			btnOK.Image = normalImage;
		}
	}

	private void btnOK_MouseEnter(object sender, EventArgs e) {
		if (btnOK.Image != null) {
			if (hoverImage == null) {
				normalImage = btnOK.Image;
				hoverImage = FormPattern.CreateHoverImage(btnOK);
			}
			btnOK.Image = hoverImage;
		}
	}

	private void btnCancel_Click(object sender, EventArgs e) {
		accepted = false;
		Close();
	}

	private void btnClearAll_Click(object sender, EventArgs e) {
		ClearDemands(grid);
		modified = true;
	}

	internal static void ClearDemands(ScrollableDataGridView gridView) {
		for (int i = 0; i < gridView.Rows.Count; i++) {
			if (i == 0) {
				// Row 0 keeps a demand of 0 and every other row becomes empty.
				gridView.Rows[i].Cells[1].Value = 0;
			} else {
				gridView.Rows[i].Cells[1].Value = null;
			}
			gridView.Rows[i].Cells[2].Value = null;
			gridView.Rows[i].Cells[3].Value = null;
		}
	}

	private void btnOK_Click(object sender, EventArgs e) {
		// The junction and the main form are left untouched unless the grid changed, but
		// ResultText is always set.
		if (modified) {
			junction.ReadDemandsFromGrid(grid);
			formMain.RefreshStatusSafe(true);
			formMain.RefreshAttributesAsync();
			formMain.ApplyStableStateAt(13);
		}
		ResultText = junction.Demands.Count.ToString();
		accepted = true;
		Close();
	}

	public void Begin() {
		RenumberRows(grid);
	}

	public void Pause() {
		modified = true;
	}

	/// <summary>
	/// Resume copies the grid to the clipboard and Finish pastes from it, through the FormENDemands
	/// helpers.
	/// </summary>
	public void Resume() {
		FormENDemands.CopyGridToClipboard(grid, gridHandler);
	}

	public void Finish() {
		FormENDemands.PasteGridFromClipboard(gridHandler);
	}

	protected override void Dispose(bool disposing) {
		if (disposing && components != null) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent() {
		btnCancel = new NButton();
		btnOK = new NButton();
		grid = new ScrollableDataGridView();
		colIndex = new DataGridViewTextBoxColumn();
		colValue = new DataGridViewTextBoxColumn();
		btnClearAll = new NButton();
		((ISupportInitialize)grid).BeginInit();
		SuspendLayout();
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new System.Drawing.Point(415, 414);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(75, 23);
		btnCancel.TabIndex = 9;
		btnCancel.Text = "&Cancel";
		btnOK.Location = new System.Drawing.Point(334, 414);
		btnOK.Name = "btnOK";
		btnOK.Size = new System.Drawing.Size(75, 23);
		btnOK.TabIndex = 8;
		btnOK.Text = "&OK";
		grid.AllowUserToDeleteRows = false;
		grid.AllowUserToResizeColumns = false;
		grid.AllowUserToResizeRows = false;
		grid.BorderStyle = BorderStyle.None;
		grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		grid.Location = new System.Drawing.Point(12, 12);
		grid.Name = "grid";
		grid.RowHeadersVisible = false;
		grid.Size = new System.Drawing.Size(478, 396);
		grid.TabIndex = 1;
		colIndex.Frozen = true;
		colIndex.HeaderText = "Index";
		colIndex.Name = "colIndex";
		colValue.HeaderText = "Value";
		colValue.Name = "colValue";
		btnClearAll.Location = new System.Drawing.Point(12, 414);
		btnClearAll.Name = "btnClearAll";
		btnClearAll.Size = new System.Drawing.Size(75, 23);
		btnClearAll.TabIndex = 2;
		btnClearAll.Text = "&Cancel";
		AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new System.Drawing.Size(502, 449);
		Controls.Add(btnClearAll);
		Controls.Add(btnCancel);
		Controls.Add(btnOK);
		Controls.Add(grid);
		Name = "FormENDemand";
		Text = "FormENDemand";
		((ISupportInitialize)grid).EndInit();
		ResumeLayout(false);
	}
}
