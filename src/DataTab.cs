/*
 * A user control that shows the values of one time series in a grid and lets the user pick the
 * series from a sorted drop-down list. The list is filled by LoadSeries, which keeps the earlier
 * choice when its text is still there. The series can also be picked from the graph's tree or by
 * SelectSeries. Each change of selection goes through cmbList_SelectedIndexChanged, which loads
 * the series into the grid, syncs the tree node and sets which columns are read-only. For output
 * series it may add side-by-side columns from other open models. Grid row indices double as time
 * indices when selecting by date or zooming the graph on a double click.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;

public class DataTab : UserControl {
    private FormMain formMain;
    /// <summary>
    /// True only while LoadSeries repopulates the list, so cmbList_SelectedIndexChanged ignores the
    /// changes it causes.
    /// </summary>
    private bool isLoading;

    private HelpButton helpButton;

    private System.ComponentModel.IContainer components;
    private ItemGridControl cmbList;
    private Label lblTitle;

    private SeriesGridView grid;
    internal SeriesGridView GetGrid() {
	    return this.grid;
    }

    private Label lblError;

	/// <summary>
	/// InitializeComponent must run before ApplyLabelText and the handler wiring, because both use
	/// the controls it creates; formMain is read from AppContext only after the handlers are
	/// attached, which is why the handlers check it for null.
	/// </summary>
	public DataTab() {
		this.InitializeComponent();
		this.ApplyLabelText();
        this.SizeChanged += new System.EventHandler(this.DataTab_SizeChanged);
        this.cmbList.SelectedIndexChanged(new EventHandler(this.cmbList_SelectedIndexChanged));
        this.grid.SelectionChanged += new EventHandler(this.grid_SelectionChanged);
        this.grid.CellDoubleClick += new DataGridViewCellEventHandler(this.grid_CellDoubleClick);
        this.formMain = AppContext.MainForm;
		this.helpButton = HelpButton.AttachTo(this, 16);
	}

	/// <summary>
	/// Stretches the grid from its location to the right edge and to 1 px above the bottom, and
	/// pins the help button to the right edge; the empty catch swallows any exception from this,
	/// such as a null helpButton.
	/// </summary>
	private void DataTab_SizeChanged(object sender, EventArgs e) {
		try {
            this.grid.Width = this.Width - this.grid.Location.X;
			this.grid.Height = this.ClientSize.Height - this.grid.Location.Y - 1;
			this.helpButton.Location = new System.Drawing.Point(this.Width - this.helpButton.Width, this.helpButton.Location.Y);
		}
		catch {
		}
	}

	/// <summary>
	/// Keeps the combo's right edge fixed and moves its left edge to 6 px past the title, but only
	/// when the gap is below 6 or above 12 px. Example: a title ending at 100 gives 106, which is
	/// more than the combo's X of 90, so the width becomes 393 - 106 = 287 and X becomes 106.
	/// </summary>
	private void AlignComboToTitle() {
		int tmp1 = this.lblTitle.Bounds.Right + 6;
        if (tmp1 > this.cmbList.Location.X || tmp1 + 6 < this.cmbList.Location.X) {
            this.cmbList.Width = this.cmbList.Bounds.Right - tmp1;
            this.cmbList.Location = new Point(tmp1, this.cmbList.Location.Y);
		}
	}

	/// <summary>
	/// Localized text can change the title's width, so the combo is realigned after it is set.
	/// </summary>
	internal void ApplyLabelText() {
		this.lblError.Text = Localizer2.GetLocalizedString("4706");
        this.lblTitle.Text = Localizer2.GetLocalizedString("8917");
		this.AlignComboToTitle();
	}

	public void ClearSeries() {
		this.cmbList.items.Clear();
		this.grid.Rows.Clear();
		this.grid.Visible = false;
	}

	/// <summary>
	/// Replaces the list items and reselects the first item whose text equals the earlier text; the
	/// list stays empty when the main form's context is null or has no entries, or when items is
	/// null or empty. isLoading is cleared in finally even on an exception, so later user
	/// selections are not ignored.
	/// </summary>
	public void LoadSeries(List<ListItem> items) {
		try {
			this.isLoading = true;
			int tmp1;
            string previousText = this.cmbList.Text;
            this.cmbList.items.Clear();
			if (this.formMain.GetContext() != null && this.formMain.GetContext().list_0.Count > 0 && items != null && items.Count > 0) {
				this.cmbList.items.AddItems(items.ToArray());
				if (!string.IsNullOrEmpty(previousText)) {
					for (tmp1 = 0; tmp1 < this.cmbList.items.method_2(); tmp1++) {
						if (this.cmbList.items.method_10(tmp1).GetText() == previousText) {
							break;
						}
					}
					if (tmp1 < this.cmbList.items.method_2()) {
						this.cmbList.SelectedIndex(tmp1);
					}
				}
			}
			this.cmbList.Refresh();
			// No match or no items leaves no selection, so the grid is replaced by the error
			// label.
			if (this.cmbList.SelectedIndex() < 0) {
				this.grid.Visible = false;
				this.lblError.Visible = true;
			}
			return;
		}
		catch (Exception exc) {
			AppHelpers.ShowErrorDialog(exc, null);
			return;
		}
		finally {
			this.isLoading = false;
		}
	}

	internal void ClearGridSelection() {
		if (this.grid.HasSelectedRows()) {
			this.grid.ClearSelection();
		}
	}

	internal void ClearComboSelection() {
		this.cmbList.SelectedIndex(-1);
	}

	/// <summary>
	/// Mirrors the tree selection into the combo, acting only on level-3 nodes whose Tag is a
	/// TimeSeriesType. When the series is not listed, the graph's method_65 supplies a new item,
	/// which is appended and selected; if it returns null, the selection is cleared.
	/// </summary>
	public void SelectFromTree() {
		try {
			if (this.formMain != null) {
				if (this.formMain.Graph != null) {
					if (this.formMain.Graph.class194_0 != null) {
						if (this.formMain.Graph.class194_0.SelectedNode != null) {
							int tmp1;
							TreeNode treeNode1 = this.formMain.Graph.class194_0.SelectedNode;
							if (treeNode1.Level == 3) {
								TimeSeriesType selectedSeries = (TimeSeriesType)treeNode1.Tag;
								for (tmp1 = 0; tmp1 < this.cmbList.items.method_2(); tmp1++) {
									// Items holding a FunctionType are skipped; only
									// TimeSeriesType values are compared, by reference.
									if (!(this.cmbList.items.method_10(tmp1).Value is FunctionType) && this.cmbList.items.method_10(tmp1).Value is TimeSeriesType) {
										TimeSeriesType listedSeries = (TimeSeriesType)this.cmbList.items.method_10(tmp1).Value;
										if (listedSeries == selectedSeries) {
											break;
										}
									}
								}
								if (tmp1 < this.cmbList.items.method_2()) {
									this.cmbList.SelectedIndex(tmp1);
								}
								if (tmp1 >= this.cmbList.items.method_2()) {
									ListItem newItem = this.formMain.Graph.method_65();
									if (newItem != null) {
										this.cmbList.items.AddItem(newItem);
										this.cmbList.SelectedIndex(this.cmbList.items.method_2() - 1);
									}
									else {
										this.cmbList.SelectedIndex(-1);
									}
								}
							}
							return;
						}
						return;
					}
					return;
				}
				return;
			}
		}
		catch (Exception ex) {
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Returns whether the series is listed. The combo index is left untouched when the series is
	/// already selected.
	/// </summary>
	internal bool SelectSeries(TimeSeriesType series) {
		for (int tmp1 = 0; tmp1 < this.cmbList.items.method_2(); tmp1++) {
			ListItem item = this.cmbList.items.method_10(tmp1);
			if (item.Value is TimeSeriesType && (TimeSeriesType)item.Value == series) {
				if (this.cmbList.SelectedIndex() != tmp1) {
					this.cmbList.SelectedIndex(tmp1);
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Rebuilds the grid for the chosen series. It hides the grid when nothing is selected, selects
	/// the matching tree node when method_350 finds one, then formats the columns and refreshes the
	/// graph's selection annotation.
	/// </summary>
	private void cmbList_SelectedIndexChanged(object sender, EventArgs e) {
		TimeSeriesType timeSeriesType = null;
		if (this.isLoading) {
			return;
		}
		try {
			if (this.formMain != null && this.formMain.Graph != null) {
				if (this.cmbList.SelectedIndex() < 0) {
					this.grid.Visible = false;
					this.lblError.Visible = true;
					return;
				}
				this.lblError.Visible = false;
				this.grid.DataSource = null;
				bool tmp1 = false;
				if (this.cmbList.SelectedIndex() >= 0 && this.cmbList.SelectedIndex() < this.cmbList.items.method_2()) {
					ListItem item = this.cmbList.items.method_10(this.cmbList.SelectedIndex());
					if (item.Value is TimeSeriesType) {
						timeSeriesType = (TimeSeriesType)item.Value;
						TreeNode treeNode1;
						if (this.formMain.Graph.method_350(this.formMain.Graph.class194_0, timeSeriesType, true, out treeNode1)) {
							this.formMain.Graph.method_173(treeNode1, true);
						}
						this.grid.SetSeries(timeSeriesType);
						tmp1 = true;
					}
				}
				this.grid.Visible = tmp1;
				this.grid.ClearSelection();
				// Column formatting needs at least two columns; column 1 becomes read-only when
				// the series' file is read-only, while column 0 is always read-only.
				if (tmp1 && this.grid.Columns.Count > 1) {
					int tmp2 = this.ClientSize.Height - this.grid.Location.Y - 1;
					if (this.grid.Height < tmp2) {
						this.grid.Height = tmp2;
					}
					this.FormatGrid();
					this.grid.Columns[0].ReadOnly = true;
					if (timeSeriesType != null && timeSeriesType.Fn != null && timeSeriesType.Fn.TSFile != null && timeSeriesType.Fn.TSFile.ReadOnly) {
						this.grid.Columns[1].ReadOnly = true;
					}
					else {
						this.grid.Columns[1].ReadOnly = false;
					}
					// AddOutputColumns can add or remove columns, so the selection is cleared
					// again afterwards.
					if (this.formMain.Graph.method_12()) {
						this.AddOutputColumns();
						this.grid.ClearSelection();
					}
					this.formMain.Graph.UpdateSelectionAnnotation(this.grid, true);
				}
			}
		}
		catch (Exception exc) {
			AppHelpers.ShowErrorDialog(exc, null);
		}
	}

	/// <summary>
	/// After auto-sizing, widens columns 0 and 1 by 18 px each. Column 0 takes column 1's selection
	/// colours, so a selected row is highlighted in one colour across both.
	/// </summary>
	private void FormatGrid() {
		this.formMain.Graph.ConfigureGrid(this.grid);
		this.grid.ScrollBars = ScrollBars.Vertical;
		if (this.grid.Columns.Count > 1) {
			this.grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
			this.grid.Columns[0].Width += 18;
			this.grid.Columns[1].Width += 18;
			DataGridViewCellStyle valueStyle = this.grid.Columns[1].DefaultCellStyle;
			this.grid.Columns[0].DefaultCellStyle.SelectionBackColor = valueStyle.SelectionBackColor;
			this.grid.Columns[0].DefaultCellStyle.SelectionForeColor = valueStyle.SelectionForeColor;
			this.grid.Update();
		}
	}

	public void ApplyTheme() {
		AppHelpers.ApplyGridStyle(this.grid, false, 23, false);
		this.formMain.Graph.ConfigureGrid(this.grid);
		this.grid.ScrollBars = ScrollBars.Vertical;

        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
	}

	/// <summary>
	/// SelectRow can change the row count; the grid is reformatted only then, since new rows may
	/// need different column widths.
	/// </summary>
	internal void ScrollToRow(int rowIndex) {
		int tmp1 = this.grid.Rows.Count;
		this.grid.SelectRow(rowIndex);
		if (tmp1 != this.grid.Rows.Count) {
			this.FormatGrid();
		}
	}

	/// <summary>
	/// Skipped while the grid reports it is updating. Otherwise the graph annotation is only
	/// updated when the mouse point, converted to grid coordinates, lies in the grid's Bounds or
	/// the grid has focus.
	/// </summary>
	private void grid_SelectionChanged(object sender, EventArgs e) {
		if (this.grid.GetUpdating()) {
			return;
		}
		Point tmp1 = Control.MousePosition;
		tmp1 = this.grid.PointToClient(tmp1);
		if (this.grid.Bounds.Contains(tmp1) || this.grid.Focused) {
			this.formMain.Graph.UpdateSelectionAnnotation(this.grid, true);
		}
	}

	/// <summary>
	/// The selected row's index is passed to the graph as the time index of the series selected in
	/// the combo.
	/// </summary>
	private void grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e) {
		if (this.grid.HasSingleSelectedRow() && this.cmbList.SelectedIndex() >= 0) {
			int tmp1 = this.grid.SelectedRows[0].Index;
			TimeSeriesType series = (TimeSeriesType)this.cmbList.items.method_10(this.cmbList.SelectedIndex()).Value;
			this.formMain.Graph.ZoomToTimeIndex(series, tmp1);
		}
	}

	/// <summary>
	/// Converts the OLE Automation date and selects the row whose time is nearest. An index equal
	/// to the array length is clamped to the last row. Example: with 10:00 before the index and
	/// 11:00 at it, a date of 10:20 gives gaps of 20 and 40 minutes, so the earlier row is chosen;
	/// equal gaps keep the later row.
	/// </summary>
	internal void SelectTimeByDate(double oaDate) {
		DateTime date = DateTime.FromOADate(oaDate);
		if (this.cmbList.SelectedIndex() >= 0) {
			TimeSeriesType ts = (TimeSeriesType)this.cmbList.items.method_10(this.cmbList.SelectedIndex()).Value;
			int tmp1 = ts.BinarySearchIndex(date, 0, ts.Time.Length);
			if (tmp1 == ts.Time.Length) {
				tmp1 = ts.Time.Length - 1;
			}
			if (tmp1 > 0) {
				TimeSpan beforeSpan = date - ts.Time[tmp1 - 1];
				TimeSpan afterSpan = ts.Time[tmp1] - date;
				if (beforeSpan.TotalMinutes < afterSpan.TotalMinutes) {
					tmp1--;
				}
			}
			this.grid.SelectRow(tmp1);
			this.grid.Refresh();
		}
	}

	/// <summary>
	/// For an output series whose file path equals the engine object's string_110, finds the first
	/// function in the graph's list_2 with the same type and units. It collects that function's
	/// other locations whose output model is open in list_0 (bool_3 set) and whose times match.
	/// Columns past index 1 are then removed and one read-only float column is added per match.
	/// </summary>
	internal void AddOutputColumns() {
		try {
			int i;
			TimeSeriesType series;
			if (this.grid.GetSeries() is TimeSeriesType) {
				series = (TimeSeriesType)this.grid.GetSeries();
			}
			else {
				series = null;
			}
			if (series != null && series.Fn != null && series.Fn.TSFile != null && series.Fn.TSFile.IsOutput) {
				if (this.formMain.IsSwmmEngine()) {
					if (this.formMain.gclass1_0 != null) {
						if (this.formMain.gclass1_0.string_110 != series.Fn.TSFile.FilePath) {
							return;
						}
						if (this.grid.Columns.Count < 2) {
							return;
						}
						List<TimeSeriesType> tmp1 = new List<TimeSeriesType>();
						FunctionType functionType1 = null;
						for (i = 0; i < this.formMain.Graph.list_2.Count; i++) {
							if (series.Fn.MatchesTypeAndUnits(this.formMain.Graph.list_2[i])) {
								functionType1 = this.formMain.Graph.list_2[i];
								break;
							}
						}
						if (functionType1 != null) {
							for (i = 0; i < functionType1.Locations.Count; i++) {
								TimeSeriesType location = functionType1.Locations[i];
								if (location.ID != series.ID && location != null && location.Fn != null && location.Fn.TSFile != null && location.Fn.TSFile.IsOutput) {
									bool isOpen = false;
									for (int j = 0; j < this.formMain.gclass1_0.list_0.Count; j++) {
										if (this.formMain.gclass1_0.list_0[j].bool_3 && this.formMain.gclass1_0.list_0[j].ModelPath == location.Fn.TSFile.FilePath) {
											isOpen = true;
											break;
										}
									}
									if (isOpen && location.HasSameTimes(series)) {
										tmp1.Add(location);
									}
								}
							}
						}
						i = 2;
						while (this.grid.Columns.Count > i) {
							this.grid.Columns.RemoveAt(i);
						}
						// With no matches, column 1 is named by data type and units; otherwise it
						// is named by series ID plus the display name of the model whose path is
						// string_110, falling back to string_124.
						if (tmp1.Count == 0) {
							this.grid.Columns[1].Name = $"{series.Fn.Type} ({series.Fn.DataUnits})";
						}
						else {
							string tmp2 = this.formMain.gclass1_0.string_124;
							for (int j = 0; j < this.formMain.gclass1_0.list_0.Count; j++) {
								if (this.formMain.gclass1_0.list_0[j].ModelPath == this.formMain.gclass1_0.string_110) {
									tmp2 = this.formMain.gclass1_0.list_0[j].DisplayName;
									break;
								}
							}
							this.grid.Columns[1].Name = series.ID + " " + tmp2;
							for (int j = 0; j < tmp1.Count; j++) {
								series = tmp1[j];
								StoreColumn column = new StoreColumn(series);
								column.Name = series.ID;
								column.CellTemplate = new StoreCell();
								column.ValueType = typeof(float);
								column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
								column.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
								column.ReadOnly = true;
								this.grid.Columns.Add(column);
							}
						}
						return;
					}
					return;
				}
				return;
			}
		}
		catch (Exception exc) {
			AppHelpers.ShowErrorDialog(exc, null);
		}
	}

	protected override void Dispose(bool disposing) {
		if (disposing && this.components != null) {
            this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Creates and lays out the list, title, grid and error label; grid initialization is bracketed
	/// by BeginInit and EndInit, and the list is set to sorted.
	/// </summary>
	private void InitializeComponent() {
        DataGridViewCellStyle headerStyle = new DataGridViewCellStyle();
        DataGridViewCellStyle cellStyle = new DataGridViewCellStyle();
        DataGridViewCellStyle rowHeaderStyle = new DataGridViewCellStyle();
		this.cmbList = new ItemGridControl();
		this.lblTitle = new Label();
		this.grid = new SeriesGridView();
		this.lblError = new Label();
        ((System.ComponentModel.ISupportInitialize)this.grid).BeginInit();
		this.SuspendLayout();
		this.cmbList.SetEditable(false);
		this.cmbList.SetListBackColor(Color.White);
		this.cmbList.SetImageList(null);
		this.cmbList.SetDropDownWidth(303);
		this.cmbList.SetSorted(true);
		this.cmbList.Location = new Point(90, 2);
		this.cmbList.Name = "cmbList";
		this.cmbList.Size = new Size(303, 21);
		this.cmbList.TabIndex = 32;
		this.lblTitle.AutoSize = true;
		this.lblTitle.BackColor = Color.Transparent;
		this.lblTitle.Location = new Point(5, 5);
		this.lblTitle.Name = "lblTitle";
		this.lblTitle.Size = new Size(79, 13);
		this.lblTitle.TabIndex = 31;
		this.lblTitle.Text = "Data values for";
		this.grid.AllowUserToAddRows = false;
		this.grid.AllowUserToDeleteRows = false;
		this.grid.AllowUserToResizeRows = false;
		this.grid.BackgroundColor = Color.White;
		this.grid.BorderStyle = BorderStyle.None;
		headerStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
		headerStyle.BackColor = SystemColors.Control;
		headerStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
		headerStyle.ForeColor = SystemColors.WindowText;
		headerStyle.SelectionBackColor = SystemColors.Highlight;
		headerStyle.SelectionForeColor = SystemColors.HighlightText;
		headerStyle.WrapMode = DataGridViewTriState.True;
		this.grid.ColumnHeadersDefaultCellStyle = headerStyle;
		this.grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
		cellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
		cellStyle.BackColor = SystemColors.Window;
		cellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
		cellStyle.ForeColor = Color.FromArgb(0, 0, 0);
		cellStyle.SelectionBackColor = SystemColors.Highlight;
		cellStyle.SelectionForeColor = SystemColors.HighlightText;
		cellStyle.WrapMode = DataGridViewTriState.False;
		this.grid.DefaultCellStyle = cellStyle;
		this.grid.GridColor = Color.White;
		this.grid.Location = new Point(8, 29);
		this.grid.Name = "grid";
		rowHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
		rowHeaderStyle.BackColor = SystemColors.Control;
		rowHeaderStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
		rowHeaderStyle.ForeColor = SystemColors.WindowText;
		rowHeaderStyle.SelectionBackColor = SystemColors.Highlight;
		rowHeaderStyle.SelectionForeColor = SystemColors.HighlightText;
		rowHeaderStyle.WrapMode = DataGridViewTriState.True;
		this.grid.RowHeadersDefaultCellStyle = rowHeaderStyle;
		this.grid.RowHeadersVisible = false;
		this.grid.ScrollBars = ScrollBars.Vertical;
		this.grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		this.grid.Size = new Size(385, 241);
		this.grid.TabIndex = 30;
		this.grid.SetSeries(null);
		this.lblError.AutoSize = true;
		this.lblError.BackColor = Color.Transparent;
		this.lblError.Location = new Point(20, 92);
		this.lblError.Name = "lblError";
		this.lblError.Size = new Size(51, 13);
		this.lblError.TabIndex = 33;
		this.lblError.Text = "Error msg";
		this.AutoScaleDimensions = new SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Controls.Add(this.lblError);
		this.Controls.Add(this.cmbList);
		this.Controls.Add(this.lblTitle);
		this.Controls.Add(this.grid);
		this.Name = "DataTab";
		this.Size = new Size(638, 409);
        ((System.ComponentModel.ISupportInitialize)this.grid).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
