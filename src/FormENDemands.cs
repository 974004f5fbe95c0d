/*
 * Shows a dialog for editing the demands of every junction in the project. A list of junctions
 * sits beside one grid laid out by FormENDemand's helpers. When a different junction is selected
 * by mouse or navigation key, the grid's pending edits are first stored into the previous
 * junction's JunctionDemands wrapper, which is recorded in changedDemands. Then the newly selected
 * junction's demands are shown in the grid. Project junctions are changed only when OK is pressed,
 * which stores the current grid and applies each recorded wrapper to the junction found by its ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.EPANET;

public class FormENDemands : HelpAwareForm, IWorkflow {
	private FormMain formMain;

	private GridCommandHandler gridHandler;

	private bool accepted;

	/// <summary>
	/// True when the grid has been edited since the last StoreCurrentDemands call.
	/// </summary>
	private bool modified;

	/// <summary>
	/// The wrapper currently shown in the grid; null until a junction is first selected.
	/// </summary>
	private JunctionDemands currentDemands;

	/// <summary>
	/// If set before the dialog is shown, FillJunctionList selects the junction by this name
	/// instead of only by the saved index.
	/// </summary>
	internal string pendingSelectionName;

	private string demandsLabelFormat;

	/// <summary>
	/// Keys are junction IDs compared case-insensitively, so each wrapper is recorded once however
	/// often it is edited.
	/// </summary>
	private Dictionary<string, JunctionDemands> changedDemands;

	private IContainer components;

	private ItemGrid lstJunction;

	private SerializableTextColumn tColumn1;

	private System.Windows.Forms.Label lblJunctions;

	private NButton btnClearAll;

	private NButton btnClose;

	private NButton btnOK;

	private ScrollableDataGridView grid;

	private System.Windows.Forms.Label lblDemands;

	public FormENDemands() {
		HelpTopic = 226;
		formMain = AppContext.MainForm;
		InitializeComponent();
		CreateGridHandler();
		this.setText();
		ConfigureOwner();
		this.attachEventHandlers();
		lstJunction.MultiSelect = false;
		changedDemands = new Dictionary<string, JunctionDemands>(StringComparer.OrdinalIgnoreCase);
	}

	private void CreateGridHandler() {
		gridHandler = new GridCommandHandler(grid, this);
		gridHandler.ApplyCommandTexts();
	}

	protected override void setText() {
		Text = Localizer2.GetLocalizedString("9908");
		demandsLabelFormat = Localizer2.GetLocalizedString("9474");
		btnOK.Text = Localizer2.GetLocalizedString("4");
		btnClose.Text = Localizer2.GetLocalizedString("32");
		btnClearAll.Text = Localizer2.GetLocalizedString("36");
		lblJunctions.Text = ModelConstants.OutletLabelList()[0] + AppConstants.ColonSeparator();
		lblDemands.Text = ProjectControl.KeyAdvanced + AppConstants.ColonSeparator();
	}

	protected override void attachEventHandlers() {
		grid.DataError += grid_DataError;
		grid.CellEndEdit += grid_CellEndEdit;
		grid.CellEnter += grid_CellEnter;
		btnClose.Click += btnClose_Click;
		btnOK.Click += btnOK_Click;
		btnClearAll.Click += btnClearAll_Click;
		base.Load += FormENDemands_Load;
		base.FormClosing += FormENDemands_FormClosing;
		base.Shown += FormENDemands_Shown;
		lstJunction.MouseUp += lstJunction_MouseUp;
		lstJunction.KeyUp += lstJunction_KeyUp;
	}

	private void grid_CellEnter(object sender, DataGridViewCellEventArgs e) {
		try {
			if (e.ColumnIndex == 0) {
				// Entering the read-only index column sends Tab, which moves focus on to the next
				// cell.
				SendKeys.Send("{tab}");
			}
		} catch (Exception ex) {
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void lstJunction_KeyUp(object sender, KeyEventArgs e) {
		// Navigation keys change the selection without a click, so they reuse the mouse handler to
		// switch the grid to the new junction.
		if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Prior || e.KeyCode == Keys.Next || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Home || e.KeyCode == Keys.End) {
			lstJunction_MouseUp(sender, null);
		}
	}

	private void lstJunction_MouseUp(object sender, MouseEventArgs e) {
		try {
			// Must run before currentDemands is replaced, or the grid's pending edits would be
			// lost or stored into the wrong junction.
			StoreCurrentDemands();
			if (lstJunction.GetSelectedItems().Count == 0) {
				btnClearAll.Enabled = grid.Enabled = false;
				return;
			}
			if (lstJunction.GetSelectedItems().Count == 1) {
				// Saves the selected row index on the project; FillJunctionList reads it back as
				// the default selection.
				formMain.GetEpanetProject().CurrentItem[0] = lstJunction.GetSelectedRow();
				if (lstJunction.GetSelectedRow() >= 0) {
					btnClearAll.Enabled = grid.Enabled = true;
					currentDemands = (JunctionDemands)lstJunction.Items.method_10(lstJunction.GetSelectedRow()).Value;
					currentDemands.ExportDemands(grid);
					// Renumbers column 0 after the export so the row labels match the grid's rows.
					FormENDemand.RenumberRows(grid);
					lblDemands.Text = string.Format(demandsLabelFormat, currentDemands.GetJunctionId()) + AppConstants.ColonSeparator();
				} else {
					btnClearAll.Enabled = grid.Enabled = false;
				}
				this.Refresh();
			}
		} catch (Exception ex) {
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void FormENDemands_Shown(object sender, EventArgs e) {
		this.Refresh();
		List<JunctionDemands> junctions = CollectJunctions();
		FillJunctionList(junctions, pendingSelectionName);
		// Loads the selected junction into the grid; currentDemands is still null here, so nothing
		// is stored.
		lstJunction_MouseUp(null, null);
		// Starts the session with no junctions recorded as changed.
		changedDemands.Clear();
	}

	private void FillJunctionList(List<JunctionDemands> junctions, string selectionName) {
		lstJunction.Items.Clear();
		if (junctions == null || junctions.Count <= 0) {
			return;
		}
		List<ListItem> items = new List<ListItem>();
		foreach (JunctionDemands item in junctions) {
			ListItem listItem = new ListItem(item);
			listItem.SetText(item.GetJunctionId());
			items.Add(listItem);
		}
		lstJunction.SuspendLayout();
		lstJunction.Items.AddItems(items.ToArray());
		lstJunction.ResumeLayout();
		// Empties the caller's list once its items have been added.
		junctions.Clear();
		if (!string.IsNullOrEmpty(selectionName)) {
			lstJunction.SelectByName(selectionName, formMain.GetEpanetProject().CurrentItem[0]);
		} else {
			lstJunction.SetSelectedRow(formMain.GetEpanetProject().CurrentItem[0]);
		}
	}

	private List<JunctionDemands> CollectJunctions() {
		List<JunctionDemands> demands = new List<JunctionDemands>();
		// Only TJunc entries of the first project list are taken, each wrapped in a new
		// JunctionDemands that holds its edits until OK.
		foreach (TObject value in formMain.GetEpanetProject().Lists[0].Values) {
			if (value is TJunc junction) {
				demands.Add(new JunctionDemands(junction));
			}
		}
		return demands;
	}

	private void ConfigureOwner() {
		Owner = formMain;
		accepted = false;
		AppHelpers.ConfigureDialog(this, btnOK, btnClose, FormMain.ApplyButtonTheme);
	}

	private void FormENDemands_FormClosing(object sender, FormClosingEventArgs e) {
		if (accepted) {
			DialogResult = DialogResult.OK;
		} else {
			DialogResult = DialogResult.Cancel;
		}
		gridHandler.ConfigureContextMenu();
	}

	private void FormENDemands_Load(object sender, EventArgs e) {
		base.BackColor = NUIManager.Palette.Control;
		NUIManager.ApplyPalette(this);
		// With no new-row line, the grid keeps the fixed row count set by BuildColumns, which
		// always adds at least one row, so Rows[0] exists.
		grid.AllowUserToAddRows = false;
		FormENDemand.BuildColumns(grid);
		FormENDemand.SizeColumns(grid);
		lstJunction.StandardTab = true;
		// Starts the cursor in column 1 so typing goes straight into the demand column.
		grid.CurrentCell = grid.Rows[0].Cells[1];
		grid.TabStop = true;
	}

	private void grid_CellEndEdit(object sender, DataGridViewCellEventArgs e) {
		modified = true;
	}

	private void grid_DataError(object sender, DataGridViewDataErrorEventArgs e) {
		if (e.ColumnIndex == 1) {
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4684"), MessageBoxIcon.Hand);
		}
	}

	private void btnClearAll_Click(object sender, EventArgs e) {
		FormENDemand.ClearDemands(grid);
		modified = true;
	}

	private void btnClose_Click(object sender, EventArgs e) {
		accepted = false;
		Close();
	}

	private void btnOK_Click(object sender, EventArgs e) {
		try {
			// The form is disabled while changes are applied. If an exception is thrown, the error
			// is shown and the dialog stays open; finally re-enables it unless Close has already
			// disposed it.
			Enabled = false;
			StoreCurrentDemands();
			// The refresh and reconnect calls run only when at least one junction changed.
			if (changedDemands.Count > 0) {
				ApplyChanges();
				formMain.RefreshAttributesAsync();
				formMain.ApplyStableStateAt(13);
				formMain.GetActiveProject().ConnectNetwork();
				formMain.RefreshStatusSafe(true);
			}
			accepted = true;
			Enabled = true;
			Close();
		} catch (Exception ex) {
			AppHelpers.ShowErrorDialog(ex, null);
			return;
		} finally {
			if (!IsDisposed) {
				Enabled = true;
			}
		}
	}

	private void ApplyChanges() {
		foreach (JunctionDemands value in changedDemands.Values) {
			// Each wrapper is matched to its project junction by ID when applied.
			TJunc junc = formMain.GetEpanetProject().FindJunction(value.GetJunctionId());
			value.ApplyToJunction(junc);
		}
	}

	private void StoreCurrentDemands() {
		if (modified) {
			if (currentDemands != null) {
				currentDemands.ExportNamedDemands(grid);
				if (!changedDemands.ContainsKey(currentDemands.GetJunctionId())) {
					changedDemands.Add(currentDemands.GetJunctionId(), currentDemands);
				}
			}
			// Cleared even when no junction is selected, so edits made before any selection are
			// dropped.
			modified = false;
		}
	}

	public void Begin() {
		FormENDemand.RenumberRows(grid);
	}

	public void Pause() {
		modified = true;
	}

	public void Resume() {
		CopyGridToClipboard(grid, gridHandler);
	}

	internal static void CopyGridToClipboard(ScrollableDataGridView gridView, GridCommandHandler handler) {
		try {
			// Hiding the index column and disabling header text keeps only the data columns in the
			// copied text; the finally block restores the column even if ReloadData throws.
			gridView.Columns[0].Visible = false;
			gridView.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
			handler.ReloadData();
			gridView.ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
		} finally {
			gridView.Columns[0].Visible = true;
		}
	}

	public void Finish() {
		PasteGridFromClipboard(gridHandler);
	}

	internal static void PasteGridFromClipboard(GridCommandHandler handler) {
		// Each line gets a zero-based index and the delimiter detected in the first line
		// prepended, to fill the grid's index column. Example: "12.5\tP1" becomes "0\t12.5\tP1".
		if (handler.TryGetClipboardLines(out string[] values)) {
			PrefixRowNumbers();
			handler.PasteLines(values);
		}

		void PrefixRowNumbers() {
			char[] delimiters = handler.DetectDelimiter(values[0]);
			for (int i = 0; i < values.Length; i++) {
				values[i] = i.ToString() + delimiters[0].ToString() + values[i];
			}
		}
	}

	protected override void Dispose(bool disposing) {
		if (disposing && components != null) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent() {
		lstJunction = new ItemGrid();
		tColumn1 = new SerializableTextColumn("tColumn1", "Name");
		lblJunctions = new System.Windows.Forms.Label();
		btnClearAll = new NButton();
		btnClose = new NButton();
		btnOK = new NButton();
		grid = new ScrollableDataGridView();
		lblDemands = new System.Windows.Forms.Label();
		((ISupportInitialize)lstJunction).BeginInit();
		((ISupportInitialize)grid).BeginInit();
		SuspendLayout();
		lstJunction.AllowUserToAddRows = false;
		lstJunction.AllowUserToDeleteRows = false;
		lstJunction.AllowUserToResizeColumns = false;
		lstJunction.AllowUserToResizeRows = false;
		lstJunction.BackgroundColor = System.Drawing.Color.White;
		lstJunction.ColumnHeadersVisible = false;
		lstJunction.GetColumnCollection().AddRange(new DataGridViewColumn[] { tColumn1 });
		lstJunction.GridColor = System.Drawing.Color.White;
		lstJunction.Location = new System.Drawing.Point(15, 24);
		lstJunction.Name = "lstJunction";
		lstJunction.ReadOnly = true;
		lstJunction.RowHeadersVisible = false;
		lstJunction.ScrollBars = ScrollBars.Vertical;
		lstJunction.SetSelectedRow(-1);
		lstJunction.SelectionMode = DataGridViewSelectionMode.CellSelect;
		lstJunction.SetSingleSelection(true);
		lstJunction.Size = new System.Drawing.Size(156, 464);
		lstJunction.TabIndex = 2;
		tColumn1.HeaderText = "Name";
		tColumn1.Name = "tColumn1";
		tColumn1.ReadOnly = true;
		tColumn1.Width = 156;
		lblJunctions.AutoSize = true;
		lblJunctions.Location = new System.Drawing.Point(12, 9);
		lblJunctions.Name = "lblJunctions";
		lblJunctions.Size = new System.Drawing.Size(55, 13);
		lblJunctions.TabIndex = 3;
		lblJunctions.Text = "Junctions:";
		btnClearAll.Location = new System.Drawing.Point(187, 465);
		btnClearAll.Name = "btnClearAll";
		btnClearAll.Size = new System.Drawing.Size(75, 23);
		btnClearAll.TabIndex = 11;
		btnClearAll.Text = "Clear";
		btnClose.DialogResult = DialogResult.Cancel;
		btnClose.Location = new System.Drawing.Point(605, 465);
		btnClose.Name = "btnClose";
		btnClose.Size = new System.Drawing.Size(75, 23);
		btnClose.TabIndex = 13;
		btnClose.Text = "&Cancel";
		btnOK.Location = new System.Drawing.Point(524, 465);
		btnOK.Name = "btnOK";
		btnOK.Size = new System.Drawing.Size(75, 23);
		btnOK.TabIndex = 12;
		btnOK.Text = "&OK";
		grid.AllowUserToDeleteRows = false;
		grid.AllowUserToResizeColumns = false;
		grid.AllowUserToResizeRows = false;
		grid.BorderStyle = BorderStyle.None;
		grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		grid.Location = new System.Drawing.Point(187, 24);
		grid.Name = "grid";
		grid.RowHeadersVisible = false;
		grid.Size = new System.Drawing.Size(493, 435);
		grid.TabIndex = 10;
		lblDemands.AutoSize = true;
		lblDemands.Location = new System.Drawing.Point(184, 8);
		lblDemands.Name = "lblDemands";
		lblDemands.Size = new System.Drawing.Size(55, 13);
		lblDemands.TabIndex = 14;
		lblDemands.Text = "Demands:";
		AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new System.Drawing.Size(692, 500);
		Controls.Add(lblDemands);
		Controls.Add(btnClearAll);
		Controls.Add(btnClose);
		Controls.Add(btnOK);
		Controls.Add(grid);
		Controls.Add(lblJunctions);
		Controls.Add(lstJunction);
		Name = "FormENDemands";
		Text = "FormENDemands";
		((ISupportInitialize)lstJunction).EndInit();
		((ISupportInitialize)grid).EndInit();
		ResumeLayout(false);
		PerformLayout();
	}
}
