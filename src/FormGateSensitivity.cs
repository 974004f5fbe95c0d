/*
 * Runs a sensitivity test on the current EPANET project: it flips the status of each pipe whose
 * Tag matches the chosen text, one pipe per model copy, and shows two ratios per pipe, IDN and
 * ICH, in a grid and two bar charts. Two panels share one spot. The input panel collects the tag,
 * a minimum pressure and a save option. Test writes one input file per pipe, runs them all through
 * the scenario runner, then switches to the resizable results panel. The parallel lists pipeIds
 * and pipeStatuses, filled by CollectTaggedPipes, must exist before CreateChecks or btnRun_Click
 * read them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;
using PCSWMM;
using PCSWMM.EPANET;

public class FormGateSensitivity : HelpAwareForm
{
	private FormMain formMain;

	private ScrollableDataGridView grid;

	/// <summary>
	/// Junctions with demand above zero, found when the form is shown; each JunctionSeriesCheck
	/// receives this list and totalDemand, their demand sum.
	/// </summary>
	private List<TJunc> demandJunctions;

	/// <summary>
	/// Names of the tagged pipes; index i pairs with pipeStatuses[i], the status the pipe had
	/// before any test, so both lists must stay the same length and order.
	/// </summary>
	private List<string> pipeIds;

	private List<string> pipeStatuses;

	private double totalDemand;

	/// <summary>
	/// Holds the chart copy made by FormEnergyReport.CopyChartToClipboard between copies; it is
	/// disposed when the form closes.
	/// </summary>
	private Pego clipboardGraph;

	private TimedContextMenu gridContextMenu;

	private NCommand optionsPopupCommand;

	private IContainer components;

	/// <summary>
	/// These three static fields keep the last tag, pressure and save choice for the rest of the
	/// process, so a new instance starts with the previous inputs; FormClosing writes them and
	/// InitializeLayout reads them back.
	/// </summary>
	private static string lastTag = string.Empty;

	private static string lastMinPressure = "0";

	private static bool lastSaveResults = true;

	private NComboBox cmbTag;

	private NButton btnBack;

	private NOptionButton btnCopy;

	private NButton btnClose;

	private Pego graphIDN;

	private Panel pnlMain;

	private Label lblPipes;

	private Panel pnlResults;

	private NButton btnTest;

	private NButton btnCancel;

	private NTextBox txtMinPressure;

	private Label lblMinPressure;

	private Pego graphICH;

	private NButton btnReport;

	private Label lblResults;

	private Label lblUnits;

	private NUIPanel pnlGraph;

	private NUIPanel pnlGrid;

	private NButton btnRun;

	private NCheckBox chkSaveResults;

	/// <summary>
	/// Returns null, with no form, when the engine is not EPANET or no EPANET project is loaded; it
	/// also returns null, after a message, when no junction has positive demand. An open owned
	/// instance is reused, so at most one such form is owned by the main form at a time. The demand
	/// list is recomputed on every call, so a reused form picks up demand edits. Showing the form
	/// is left to the caller.
	/// </summary>
	internal static FormGateSensitivity ShowGateSensitivity()
	{
		FormMain formMain = AppContext.MainForm;
		if (formMain.IsEpanetEngine() && formMain.GetEpanetProject() != null)
		{
			double totalDemand;
			List<TJunc> junctions = GetDemandJunctions(out totalDemand);
			if (junctions.Count == 0)
			{
				FormMessage.ShowTextWithIcon("No nodes with positive demand in this project.", MessageBoxIcon.Hand);
				return null;
			}
			FormGateSensitivity formGateSensitivity = null;
			for (int i = 0; i < formMain.OwnedForms.Length; i++)
			{
				if (formMain.OwnedForms[i] is FormGateSensitivity formGateSensitivity2)
				{
					formGateSensitivity = formGateSensitivity2;
					break;
				}
			}
			if (formGateSensitivity == null || formGateSensitivity.IsDisposed)
			{
				formGateSensitivity = new FormGateSensitivity();
			}
			formGateSensitivity.demandJunctions = junctions;
			formGateSensitivity.totalDemand = totalDemand;
			return formGateSensitivity;
		}
		return null;
	}

	/// <summary>
	/// Scans Lists[0] and reads slot 6 of each entry with ParseDoubleOrZero; only values above zero
	/// are kept. For demands 2.5, 0 and 1.5 the result holds two junctions and totalDemand is 4.0.
	/// </summary>
	private static List<TJunc> GetDemandJunctions(out double totalDemand)
	{
		TBaseProject tBaseProject = AppContext.MainForm.GetEpanetProject();
		List<TJunc> junctions = new List<TJunc>();
		totalDemand = 0.0;
		if (tBaseProject != null)
		{
			foreach (TJunc value in tBaseProject.Lists[0].Values)
			{
				double demand = AppHelpers.ParseDoubleOrZero(value.Data[6]);
				if (demand > 0.0)
				{
					junctions.Add(value);
					totalDemand += demand;
				}
			}
		}
		return junctions;
	}

	/// <summary>
	/// The call order matters. setText can move btnCancel and sets btnCopy.Text.
	/// InitializeGridContextMenu copies that text, and InitializeLayout sizes the form from
	/// btnCancel's bounds, so both must run after setText. attachEventHandlers subscribes to grid
	/// events, so CreateGrid must run first.
	/// </summary>
	public FormGateSensitivity()
	{
		HelpTopic = 245;
		formMain = AppContext.MainForm;
		base.Owner = formMain;
		InitializeComponent();
		setText();
		CreateGrid();
		InitializeCopyCommands();
		InitializeGridContextMenu();
		InitializeLayout();
		attachEventHandlers();
		ShowInputPanel();
	}

	/// <summary>
	/// Fills the drop-down list of btnCopy with three commands: the whole table, the IDN chart and
	/// the ICH chart. A plain click on the button opens that list.
	/// </summary>
	private void InitializeCopyCommands()
	{
		string graphSuffix = AppConstants.WordSpacing() + Localizer2.GetLocalizedString("473");
		NCommand nCommand = new NCommand();
		nCommand.Properties.Text = Localizer2.GetLocalizedString("472");
		nCommand.Click += CopyTable_Click;
		btnCopy.Commands.Add(nCommand);
		NCommand nCommand2 = new NCommand();
		nCommand2.Properties.Text = "IDN" + graphSuffix;
		nCommand2.Click += CopyIdnGraph_Click;
		btnCopy.Commands.Add(nCommand2);
		NCommand nCommand3 = new NCommand();
		nCommand3.Properties.Text = "ICH" + graphSuffix;
		nCommand3.Click += CopyIchGraph_Click;
		btnCopy.Commands.Add(nCommand3);
		btnCopy.Click += btnCopy_Click;
	}

	private void btnCopy_Click(object sender, EventArgs e)
	{
		btnCopy.ShowOptions();
	}

	private void CopyIchGraph_Click(object sender, CommandEventArgs e)
	{
		FormEnergyReport.CopyChartToClipboard(graphICH, ref clipboardGraph);
	}

	private void CopyIdnGraph_Click(object sender, CommandEventArgs e)
	{
		FormEnergyReport.CopyChartToClipboard(graphIDN, ref clipboardGraph);
	}

	private void CopyTable_Click(object sender, CommandEventArgs e)
	{
		// The table command selects every row before copying; the right-click menu copies whatever
		// is already selected.
		grid.SelectAll();
		FormEnergyReport.CopyGridToClipboard(grid);
	}

	private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		FormEnergyReport.CopyGridToClipboard(grid);
	}

	private void InitializeGridContextMenu()
	{
		gridContextMenu = new TimedContextMenu();
		optionsPopupCommand = new NCommand();
		optionsPopupCommand.Properties.Text = btnCopy.Text;
		optionsPopupCommand.Click += optionsPopupCommand_Click;
		gridContextMenu.Commands.Add(optionsPopupCommand);
		grid.MouseUp += grid_MouseUp;
	}

	private void grid_MouseUp(object sender, MouseEventArgs e)
	{
		if (e.Button == MouseButtons.Right)
		{
			gridContextMenu.Show(sender, Cursor.Position);
		}
	}

	private void InitializeLayout()
	{
		// The dialog size is btnCancel's right and bottom edge plus a 12 pixel margin. With the
		// designer placement, a button at 301,128 sized 75 by 23 gives 388 by 163.
		Size size = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);
		base.ClientSize = size;
		pnlMain.Size = size;
		// Moves the results panel onto the input panel's spot; only one of the two is ever
		// visible.
		pnlResults.Location = pnlMain.Location;
		txtMinPressure.Text = lastMinPressure;
		chkSaveResults.Checked = lastSaveResults;
		cmbTag.Text = lastTag;
		AppHelpers.ConfigureDialog(this, null, btnCancel, FormMain.ApplyButtonTheme);
		cmbTag.Editable = true;
	}

	private void CreateGrid()
	{
		grid = new ScrollableDataGridView();
		grid.AllowUserToAddRows = false;
		grid.AllowUserToDeleteRows = false;
		grid.AllowUserToResizeColumns = false;
		grid.AllowUserToResizeRows = false;
		grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		grid.Location = new Point(12, lblResults.Bounds.Bottom + 6);
		pnlGrid.Controls.Add(grid);
		AppHelpers.StyleGridWithHeader(grid, 28);
		grid.ReadOnly = true;
		grid.ScrollBars = ScrollBars.Vertical;
		grid.RowHeadersVisible = false;
		grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		grid.MultiSelect = false;
		grid.SelectionChanged += grid_SelectionChanged;
		AddGridColumns();
	}

	private void AddGridColumns()
	{
		// Column order is fixed: 0 pipe name, 1 status, 2 IDN and 3 ICH. FillRow, GetSelectedPipe,
		// GetResultsByPipe and grid_SelectionChanged all read cells by these indexes.
		grid.Columns.Add("col0", ModelConstants.InletLabelList()[3]);
		grid.Columns.Add("col1", Localizer2.GetLocalizedString("9663"));
		grid.Columns.Add("col2", "IDN");
		grid.Columns.Add("col3", "ICH");
		grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.ColumnHeader);
		for (int i = 0; i < grid.Columns.Count; i++)
		{
			grid.Columns[i].HeaderCell = new ColumnHeaderCell(grid.Columns[i]);
			grid.Columns[i].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
			grid.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
		}
	}

	/// <summary>
	/// Mirrors the grid selection on the map. The pipe layer is cleared, then the shape for each
	/// selected pipe name is selected, made the current layer and the attributes view refreshed.
	/// The viewer lock is released in finally even when a lookup throws. Rows with an empty name
	/// cell are skipped.
	/// </summary>
	private void grid_SelectionChanged(object sender, EventArgs e)
	{
		DataGridViewSelectedRowCollection selectedRows = grid.SelectedRows;
		if (selectedRows == null || selectedRows.Count == 0)
		{
			return;
		}
		ViewerLock viewerLock = new ViewerLock(formMain.tgis_ViewerWnd_0);
		try
		{
			TGIS_LayerVector pipeLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[3]);
			pipeLayer.DeselectAll();
			for (int i = 0; i < selectedRows.Count; i++)
			{
				if (selectedRows[i].Cells[0].Value == null)
				{
					continue;
				}
				string pipeId = selectedRows[i].Cells[0].Value.ToString();
				TGIS_Shape shape = formMain.gclass27_0.method_62(3, pipeId);
				if (shape != null)
				{
					ShapeExtensions.Select(shape);
				}
			}
			if (formMain.GetCurrentLayer() != pipeLayer)
			{
				formMain.SetCurrentLayer(pipeLayer);
			}
			formMain.RefreshAttributesAsync();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			viewerLock.ReleaseLock();
		}
	}

	protected override void setText()
	{
		base.Text = Localizer2.GetLocalizedString("9540");
		lblPipes.Text = Localizer2.GetLocalizedString("9541");
		lblMinPressure.Text = Localizer2.GetLocalizedString("9542") + AppConstants.ColonSeparator();
		lblUnits.Text = GetPressureUnits();
		chkSaveResults.Text = Localizer2.GetLocalizedString("9543");
		btnTest.Text = Localizer2.GetLocalizedString("9544");
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		btnRun.Text = Localizer2.GetLocalizedString("9545");
		btnReport.Visible = false;
		btnReport.Text = Localizer2.GetLocalizedString("1291");
		btnCopy.Text = Localizer2.GetLocalizedString("451");
		btnBack.Text = Localizer2.GetLocalizedString("311");
		btnClose.Text = Localizer2.GetLocalizedString("168");
		// Widens btnTest to its text width plus 12 when translation makes it longer. It is moved
		// left to keep a 6 pixel gap before btnCancel.
		int width = AppHelpers.MeasureTextWidth(btnTest.Text, btnTest.Font) + 12;
		if (width > btnTest.Width)
		{
			btnTest.Width = width;
			btnTest.Location = new Point(btnCancel.Location.X - 6 - width, btnCancel.Location.Y);
		}
		width = AppHelpers.MeasureTextWidth(btnRun.Text, btnRun.Font) + 12;
		if (width > btnRun.Width)
		{
			btnRun.Width = width;
		}
		// If the longest label's right edge plus 6 passes the combo's left edge, the inputs shift
		// right and the units label follows. The panel then grows only if the units label crosses
		// the right margin, which is kept equal to the labels' left offset, and Cancel and Test
		// are placed again from the new right edge.
		width = AppHelpers.GetMaxRightEdge(new Control[] { lblPipes, lblMinPressure });
		width += 6;
		if (width <= cmbTag.Location.X)
		{
			return;
		}
		AppHelpers.AlignControlsLeft(new Control[] { cmbTag, txtMinPressure }, width, false);
		lblUnits.Location = new Point(txtMinPressure.Bounds.Right + 6, lblUnits.Location.Y);
		if (lblUnits.Bounds.Right > pnlMain.Width - lblMinPressure.Location.X)
		{
			pnlMain.Width = lblUnits.Bounds.Right + lblMinPressure.Location.X;
			width = pnlMain.Width - 12 - btnCancel.Width;
			btnCancel.Location = new Point(width, btnCancel.Location.Y);
			width = width - 6 - btnTest.Width;
			btnTest.Location = new Point(width, btnTest.Location.Y);
		}
	}

	/// <summary>
	/// Returns the DataUnits of the function found in the selected file, or null when there is no
	/// file or no match; a null label text shows as empty.
	/// </summary>
	private string GetPressureUnits()
	{
		PCSWMM.FileType fileType = formMain.GetContext().GetSelectedFile();
		if (fileType != null && fileType.TryFindFunction(AppConstants.SaveMenuLabel, ModelConstants.ProjectKeyAlt(), out var functionType))
		{
			return functionType.DataUnits;
		}
		return null;
	}

	protected override void attachEventHandlers()
	{
		btnTest.Click += btnTest_Click;
		btnCancel.Click += btnClose_Click;
		btnClose.Click += btnClose_Click;
		btnBack.Click += btnBack_Click;
		btnReport.Click += btnReport_Click;
		btnRun.Click += btnRun_Click;
		txtMinPressure.KeyPress += AppHelpers.HandleNumericKeyPress;
		base.FormClosing += FormGateSensitivity_FormClosing;
		base.Load += FormGateSensitivity_Load;
		base.SizeChanged += FormGateSensitivity_SizeChanged;
		grid.ColumnHeaderMouseClick += grid_ColumnHeaderMouseClick;
	}

	/// <summary>
	/// The sort direction of each column is kept in its header cell Tag. A column with no Tag
	/// counts as Ascending, so its first click sorts Descending and later clicks alternate. Tags on
	/// the other columns are cleared and their headers redrawn, so only one column shows a
	/// direction.
	/// </summary>
	private void grid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
	{
		try
		{
			DataGridViewColumn dataGridViewColumn = grid.Columns[e.ColumnIndex];
			ListSortDirection currentDirection;
			if (dataGridViewColumn.HeaderCell.Tag is ListSortDirection)
			{
				currentDirection = (ListSortDirection)dataGridViewColumn.HeaderCell.Tag;
			}
			else
			{
				currentDirection = ListSortDirection.Ascending;
			}
			ListSortDirection newDirection;
			if (currentDirection == ListSortDirection.Descending)
			{
				newDirection = ListSortDirection.Ascending;
			}
			else
			{
				newDirection = ListSortDirection.Descending;
			}
			grid.Sort(dataGridViewColumn, newDirection);
			dataGridViewColumn.HeaderCell.Tag = newDirection;
			for (int i = 0; i < grid.Columns.Count; i++)
			{
				if (i != e.ColumnIndex)
				{
					DataGridViewCell headerCell = grid.Columns[i].HeaderCell;
					if (headerCell.Tag != null)
					{
						headerCell.Tag = null;
						grid.InvalidateCell(headerCell);
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void SaveResultsToAttributes()
	{
		try
		{
			CoordinateWriter writer = new CoordinateWriter();
			Dictionary<string, Tuple<double, double>> item = GetResultsByPipe();
			writer.WriteCoordinates(item);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private Dictionary<string, Tuple<double, double>> GetResultsByPipe()
	{
		Dictionary<string, Tuple<double, double>> results = new Dictionary<string, Tuple<double, double>>(StringComparer.InvariantCultureIgnoreCase);
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			string key = grid.Rows[i].Cells[0].Value.ToString();
			double item = Convert.ToDouble(grid.Rows[i].Cells[2].Value);
			double item2 = Convert.ToDouble(grid.Rows[i].Cells[3].Value);
			Tuple<double, double> value = new Tuple<double, double>(item, item2);
			results.Add(key, value);
		}
		return results;
	}

	/// <summary>
	/// Requires exactly one selected row. It first puts every tagged pipe back to its original
	/// status in the live project and on the map, then gives the selected pipe the status shown in
	/// its row and runs a normal simulation. The live project keeps that change after the run.
	/// </summary>
	private void btnRun_Click(object sender, EventArgs e)
	{
		try
		{
			string status;
			TLink tLink = GetSelectedPipe(out status);
			if (tLink == null)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9546"), MessageBoxIcon.Hand);
				return;
			}
			RestorePipeStatuses(formMain.GetEpanetProject(), true);
			SetPipeStatus(tLink, status, true);
			formMain.RunSimulation(false, false, true, null);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void RestorePipeStatuses(TProject2 project, bool updateShapes)
	{
		for (int i = 0; i < pipeIds.Count; i++)
		{
			// Slot 9 of a link is its status, the same slot PipeColumnList()[9] names for the map
			// field.
			project.Lists[3].TryGetValue(pipeIds[i], out var value);
			value.Data[9] = pipeStatuses[i];
			if (updateShapes)
			{
				TGIS_Shape shape = formMain.gclass27_0.method_62(3, value.ID);
				if (shape != null)
				{
					shape.SetField(ModelConstants.PipeColumnList()[9].GetLayerFieldName(), pipeStatuses[i]);
				}
			}
		}
	}

	/// <summary>
	/// Does nothing for a null link. When updateShapes is set, the map field and the status refresh
	/// follow, so the model copies in CreateChecks pass false to leave the map alone.
	/// </summary>
	private void SetPipeStatus(TLink link, string status, bool updateShapes)
	{
		if (link != null)
		{
			link.Data[9] = status;
			if (updateShapes)
			{
				TGIS_Shape shape = formMain.gclass27_0.method_62(3, link.ID);
				if (shape != null)
				{
					shape.SetField(ModelConstants.PipeColumnList()[9].GetLayerFieldName(), status);
				}
				formMain.RefreshStatusSafe(true);
			}
		}
	}

	private TLink GetSelectedPipe(out string status)
	{
		status = null;
		DataGridViewSelectedRowCollection selectedRows = grid.SelectedRows;
		if (selectedRows != null && selectedRows.Count == 1)
		{
			string arg = selectedRows[0].Cells[0].Value?.ToString();
			status = selectedRows[0].Cells[1].Value?.ToString();
			return formMain.GetEpanetProject().FindConduitLink(arg);
		}
		return null;
	}

	private void btnReport_Click(object sender, EventArgs e)
	{
	}

	private void FormGateSensitivity_SizeChanged(object sender, EventArgs e)
	{
		LayoutResultsPanel();
	}

	/// <summary>
	/// Works only while the results panel is visible. Buttons line up from the bottom right with 12
	/// pixel margins and 6 pixel gaps. The grid and chart area take the rest, split into two charts
	/// of equal height. For an 850 by 568 client, Close sits at 763,533 and Back at 682. The chart
	/// panel becomes 509 by 493 and each chart (493 - 6) / 2 = 243 high.
	/// </summary>
	private void LayoutResultsPanel()
	{
		if (pnlResults.Visible)
		{
			pnlResults.Size = base.ClientSize;
			int x = pnlResults.Size.Width - 12 - btnClose.Width;
			int y = pnlResults.Size.Height - 12 - btnClose.Height;
			btnClose.Location = new Point(x, y);
			x = x - btnBack.Width - 6;
			btnBack.Location = new Point(x, y);
			x = x - btnCopy.Width - 6;
			btnCopy.Location = new Point(x, y);
			x = x - btnReport.Width - 6;
			btnReport.Location = new Point(x, y);
			btnRun.Location = new Point(btnRun.Location.X, y);
			y = y - 12 - pnlGraph.Location.Y;
			x = btnClose.Bounds.Right - pnlGraph.Location.X;
			pnlGraph.Size = new Size(x, y);
			pnlGrid.Height = y;
			Size graphSize = new Size(x, (y - 6) / 2);
			graphICH.Size = graphSize;
			graphIDN.Size = graphSize;
			graphICH.Location = new Point(graphIDN.Location.X, graphIDN.Bounds.Bottom + 6);
			grid.Location = new Point(-1, -1);
			grid.Size = new Size(pnlGrid.Size.Width + 1, pnlGraph.Size.Height + 1);
		}
	}

	private void FormGateSensitivity_Load(object sender, EventArgs e)
	{
		base.BackColor = NUIManager.Palette.Control;
		graphICH.BackColor = NUIManager.Palette.Control;
		graphIDN.BackColor = NUIManager.Palette.Control;
		NUIManager.ApplyPalette(this);
		AppHelpers.ResizeCheckAndRadioButtons(pnlMain);
		LoadTags();
	}

	/// <summary>
	/// Gathers the distinct non-empty values of slot 4 from Lists[3] into the tag combo. Load runs
	/// once per form instance, so the items are not added twice.
	/// </summary>
	private void LoadTags()
	{
		Dictionary<string, int> tags = new Dictionary<string, int>();
		foreach (TObject value in formMain.GetEpanetProject().Lists[3].Values)
		{
			string tag = value.Data[4];
			if (!string.IsNullOrEmpty(tag) && !tags.ContainsKey(tag))
			{
				tags.Add(tag, 8);
			}
		}
		foreach (string key in tags.Keys)
		{
			cmbTag.Items.Add(key);
		}
	}

	private void FormGateSensitivity_FormClosing(object sender, FormClosingEventArgs e)
	{
		lastTag = cmbTag.Text;
		lastMinPressure = txtMinPressure.Text;
		lastSaveResults = chkSaveResults.Checked;
		if (clipboardGraph != null)
		{
			clipboardGraph.Dispose();
		}
		AppHelpers.DisposeContextMenu(gridContextMenu);
	}

	/// <summary>
	/// The order matters: ShowResults fills the grid that SaveResultsToAttributes reads. Errors
	/// from any check are collected into one log entry before the temporary input files are
	/// deleted. An empty tag match stops with a message before any file is written.
	/// </summary>
	private void btnTest_Click(object sender, EventArgs e)
	{
		try
		{
			CollectTaggedPipes();
			if (pipeIds.Count == 0)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1306"), ModelConstants.OutletLabelList()[3]), MessageBoxIcon.Asterisk);
				return;
			}
			lblResults.Text = string.Format(Localizer2.GetLocalizedString("9552"), txtMinPressure.Text, lblUnits.Text);
			List<JunctionSeriesCheck> checks = CreateChecks();
			RunChecks(checks);
			ShowResults(checks);
			if (chkSaveResults.Checked)
			{
				SaveResultsToAttributes();
			}
			ReportErrors(checks);
			DeleteTempFiles(checks);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void DeleteTempFiles(List<JunctionSeriesCheck> checks)
	{
		for (int i = 0; i < checks.Count; i++)
		{
			checks[i].DeleteTempFiles();
		}
	}

	private void ReportErrors(List<JunctionSeriesCheck> checks)
	{
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < checks.Count; i++)
		{
			if (checks[i].HasErrors())
			{
				stringBuilder.AppendLine(checks[i].GetReportText());
			}
		}
		if (stringBuilder.Length > 0)
		{
			formMain.WriteLogMessage(stringBuilder.ToString(), AppConstants.ApplicationTitle);
		}
	}

	/// <summary>
	/// Duplicates the live model once and reuses the copy for every pipe. Each pass first puts all
	/// tagged pipes back to their original statuses, then flips only pipe i, so each input file
	/// differs from the original in exactly one pipe. Files are named after the pipe in the folder
	/// from gclass1_0.string_106, with a trailing backslash added when missing.
	/// </summary>
	private List<JunctionSeriesCheck> CreateChecks()
	{
		double minPressure = AppHelpers.ParseDoubleOrZero(txtMinPressure.Text);
		List<JunctionSeriesCheck> checks = new List<JunctionSeriesCheck>();
		string folder = formMain.gclass1_0.string_106;
		if (!folder.EndsWith("\\"))
		{
			folder += "\\";
		}
		TProject2 tProject = (TProject2)formMain.GetEpanetProject().DuplicateModel();
		for (int i = 0; i < pipeIds.Count; i++)
		{
			RestorePipeStatuses(tProject, false);
			TLink tLink = tProject.FindConduitLink(pipeIds[i]);
			string status = ToggleStatus(pipeStatuses[i]);
			SetPipeStatus(tLink, status, false);
			string inputPath = folder + pipeIds[i] + ".inp";
			WriteInputFile(tProject, inputPath);
			JunctionSeriesCheck check = new JunctionSeriesCheck(inputPath, demandJunctions, totalDemand, minPressure);
			check.Title = pipeIds[i];
			check.Label = status;
			checks.Add(check);
		}
		return checks;
	}

	/// <summary>
	/// A status of Open, ignoring case and surrounding spaces, or CV becomes Closed; any other
	/// value, such as Closed, becomes Open.
	/// </summary>
	private string ToggleStatus(string status)
	{
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(status, "Open") && !"CV".Equals(status?.ToUpper()))
		{
			return "Open";
		}
		return "Closed";
	}

	private void WriteInputFile(TProject2 project, string path)
	{
		project.CreateInputWriter(SwmmVersions.SwmmVersion.SWMM5_2_4).ShouldSkipLine(path);
	}

	/// <summary>
	/// Swaps the main form's scenario list for the checks, since each JunctionSeriesCheck is added
	/// as a ProjectScenario, then runs them all in a modal FormRunScenario. The finally block
	/// restores the saved list and the running flag even when the run throws.
	/// </summary>
	private void RunChecks(List<JunctionSeriesCheck> checks)
	{
		List<ProjectScenario> savedScenarios = formMain.gclass1_0.list_0;
		bool isScenarioRunning = formMain.IsScenarioRunning;
		try
		{
			List<int> scenarioIndexes = new List<int>();
			formMain.gclass1_0.list_0 = new List<ProjectScenario>();
			for (int i = 0; i < checks.Count; i++)
			{
				scenarioIndexes.Add(i);
				formMain.gclass1_0.list_0.Add(checks[i]);
			}
			formMain.IsScenarioRunning = true;
			FormRunScenario formRunScenario = new FormRunScenario(formMain, scenarioIndexes, false);
			if (formMain.IsScenarioRunning)
			{
				formRunScenario.Text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("6269"), false);
			}
			else
			{
				formRunScenario.Text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("6270"), false);
			}
			formRunScenario.ShowDialog();
			formRunScenario.Dispose();
		}
		finally
		{
			formMain.IsScenarioRunning = isScenarioRunning;
			formMain.gclass1_0.list_0.Clear();
			formMain.gclass1_0.list_0 = null;
			formMain.gclass1_0.list_0 = savedScenarios;
		}
	}

	/// <summary>
	/// Rows are filled in pipeIds order before the two plots. The plots reorder the checks list, so
	/// the grid rows keep the original order.
	/// </summary>
	private void ShowResults(List<JunctionSeriesCheck> checks)
	{
		formMain.Activate();
		Activate();
		ShowResultsPanel();
		grid.Rows.Clear();
		if (checks.Count > 0)
		{
			grid.Rows.Add(checks.Count);
			for (int i = 0; i < checks.Count; i++)
			{
				FillRow(i, checks[i]);
			}
		}
		grid.ClearSelection();
		FitGridColumns();
		PlotIdn(checks);
		PlotIch(checks);
	}

	/// <summary>
	/// Sizes columns to their content, then spreads any spare width evenly, leaving room for a
	/// visible scroll bar. With columns totalling 200 in a 311 wide grid and no scroll bar, each
	/// gains 111 / 4 = 27 pixels. The leftover pixels stay unused.
	/// </summary>
	private void FitGridColumns()
	{
		grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
		int totalWidth = 0;
		for (int i = 0; i < grid.Columns.Count; i++)
		{
			totalWidth += grid.Columns[i].Width;
		}
		if (totalWidth >= grid.Width)
		{
			return;
		}
		totalWidth = grid.Width - totalWidth;
		if (grid.IsVerticalScrollBarVisible())
		{
			totalWidth -= grid.ScrollBarWidth;
		}
		totalWidth /= grid.Columns.Count;
		if (totalWidth > 0)
		{
			for (int j = 0; j < grid.Columns.Count; j++)
			{
				grid.Columns[j].Width += totalWidth;
			}
		}
	}

	private void PlotIdn(List<JunctionSeriesCheck> checks)
	{
		List<string> labels = new List<string>();
		List<double> values = new List<double>();
		SortByIdn(checks);
		CollectGraphData(checks, true, labels, values);
		PlotGraph(true, labels, values);
	}

	/// <summary>
	/// Sorts the checks in place by FlaggedRatio, largest first, by swapping pairs; SortByIch does
	/// the same with ImpactRatio.
	/// </summary>
	private void SortByIdn(List<JunctionSeriesCheck> checks)
	{
		for (int i = 0; i < checks.Count - 1; i++)
		{
			for (int j = i + 1; j < checks.Count; j++)
			{
				if (checks[j].FlaggedRatio > checks[i].FlaggedRatio)
				{
					JunctionSeriesCheck value = checks[j];
					checks[j] = checks[i];
					checks[i] = value;
				}
			}
		}
	}

	/// <summary>
	/// Takes FlaggedRatio when idn is set, otherwise ImpactRatio, and drops values of zero or less.
	/// Sorted ratios 0.5, 0.3 and 0 give two bars.
	/// </summary>
	private void CollectGraphData(List<JunctionSeriesCheck> checks, bool idn, List<string> labels, List<double> values)
	{
		labels.Clear();
		values.Clear();
		for (int i = 0; i < checks.Count; i++)
		{
			double value = ((!idn) ? checks[i].ImpactRatio : checks[i].FlaggedRatio);
			if (!(value <= 0.0))
			{
				labels.Add(checks[i].Title);
				values.Add(value);
			}
		}
	}

	/// <summary>
	/// Draws one bar per label in a single subset. Each bar is colored by the style
	/// formMain.Graph.method_107 returns for the pipe name, and the chart backdrop matches the
	/// chart panel fill. The final reinitialize and refresh calls apply the new data and settings
	/// to the image.
	/// </summary>
	private void PlotGraph(bool idn, List<string> labels, List<double> values)
	{
		Pego pego = ((!idn) ? graphICH : graphIDN);
		pego.PeData.Subsets = 1;
		pego.PeData.Points = labels.Count;
		for (int i = 0; i < labels.Count; i++)
		{
			LocationStyle style = formMain.Graph.method_107(labels[i]);
			pego.PeData.Y[0, i] = (float)values[i];
			pego.PeString.PointLabels[i] = labels[i];
			pego.PeColor.PointColors[0, i] = style.Color;
		}
		FormEnergyReport.ConfigureChart(pego);
		pego.PePlot.Method = GraphPlottingMethod.Bar;
		pego.PeGrid.LineControl = GridLineControl.YAxis;
		pego.PeGrid.Option.ShowTickMarkY = ShowTickMarks.Hide;
		pego.PeColor.Desk = pnlGraph.FillInfo.Color;
		pego.PeString.XAxisLabel = ModelConstants.InletLabelList()[3];
		pego.PeString.SubTitle = string.Empty;
		if (idn)
		{
			pego.PeString.YAxisLabel = "IDN";
		}
		else
		{
			pego.PeString.YAxisLabel = "ICH";
		}
		pego.PeFunction.ReinitializeResetImage();
		pego.Refresh();
	}

	private void PlotIch(List<JunctionSeriesCheck> checks)
	{
		List<string> labels = new List<string>();
		List<double> values = new List<double>();
		SortByIch(checks);
		CollectGraphData(checks, false, labels, values);
		PlotGraph(false, labels, values);
	}

	private void SortByIch(List<JunctionSeriesCheck> checks)
	{
		for (int i = 0; i < checks.Count - 1; i++)
		{
			for (int j = i + 1; j < checks.Count; j++)
			{
				if (checks[j].ImpactRatio > checks[i].ImpactRatio)
				{
					JunctionSeriesCheck value = checks[j];
					checks[j] = checks[i];
					checks[i] = value;
				}
			}
		}
	}

	/// <summary>
	/// Pipe name and status are always written. The ratio cells are set only when check.Run()
	/// returns true, otherwise they stay empty.
	/// </summary>
	private void FillRow(int rowIndex, JunctionSeriesCheck check)
	{
		grid.Rows[rowIndex].Cells[0].Value = check.Title;
		grid.Rows[rowIndex].Cells[1].Value = check.Label;
		if (check.Run())
		{
			grid.Rows[rowIndex].Cells[3].Value = check.ImpactRatio;
			grid.Rows[rowIndex].Cells[2].Value = check.FlaggedRatio;
		}
	}

	/// <summary>
	/// Fills the two parallel lists from the map's pipe layer, taking every shape matched by the
	/// tag filter. Each shape's name and current status field are read, in the order the shape ids
	/// are returned.
	/// </summary>
	private void CollectTaggedPipes()
	{
		pipeIds = new List<string>();
		pipeStatuses = new List<string>();
		string statusField = ModelConstants.PipeColumnList()[9].GetLayerFieldName();
		TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[3]);
		List<long> shapeIds = VectorLayerExtensions.GetShapeIdsByExpression(layer, GetTagFilter());
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(shapeIds[i]).MakeEditable();
			string item = ShapeExtensions.GetName(shape);
			pipeIds.Add(item);
			item = AppHelpers.GetShapeFieldString(shape, statusField);
			pipeStatuses.Add(item);
		}
	}

	/// <summary>
	/// Doubles any single quote in the tag so it stays inside the quoted literal; North's becomes
	/// Tag='North''s'.
	/// </summary>
	private string GetTagFilter()
	{
		return string.Format("Tag='{0}'", (cmbTag.Text ?? string.Empty).Replace("'", "''"));
	}

	private void btnBack_Click(object sender, EventArgs e)
	{
		ShowInputPanel();
	}

	private void btnClose_Click(object sender, EventArgs e)
	{
		Close();
	}

	/// <summary>
	/// Fixes the border and sizes the window to the input panel; Escape then maps to Cancel.
	/// </summary>
	private void ShowInputPanel()
	{
		base.MinimumSize = pnlMain.Size;
		pnlMain.Visible = true;
		pnlResults.Visible = false;
		base.FormBorderStyle = FormBorderStyle.Fixed3D;
		base.ClientSize = pnlMain.Size;
		base.CancelButton = btnCancel;
	}

	/// <summary>
	/// Makes the window resizable and sizes it so its client area equals the results panel. The
	/// border width is kept by adding the gap between the outer and client sizes. The window is
	/// then centered in the screen's working area, and the 768 by 408 minimum keeps the button row
	/// and charts usable.
	/// </summary>
	private void ShowResultsPanel()
	{
		Size clientSize = pnlResults.Size;
		base.FormBorderStyle = FormBorderStyle.Sizable;
		pnlMain.Visible = false;
		pnlResults.Visible = true;
		base.CancelButton = btnClose;
		Screen screen = Screen.FromControl(this);
		if (screen != null)
		{
			int width = base.Width - base.ClientSize.Width + clientSize.Width;
			int height = base.Height - base.ClientSize.Height + clientSize.Height;
			int x = (screen.WorkingArea.Width - width) / 2;
			int y = (screen.WorkingArea.Height - height) / 2;
			base.Bounds = new Rectangle(x, y, width, height);
		}
		else
		{
			base.ClientSize = clientSize;
			CenterToScreen();
		}
		base.MinimumSize = new Size(768, 408);
		Refresh();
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
	/// Builds both panels side by side with fixed designer sizes. InitializeLayout later stacks
	/// them, and ShowInputPanel or ShowResultsPanel replaces the client size set here.
	/// </summary>
	private void InitializeComponent()
	{
		this.cmbTag = new Nevron.UI.WinForm.Controls.NComboBox();
		this.btnBack = new Nevron.UI.WinForm.Controls.NButton();
		this.btnCopy = new Nevron.UI.WinForm.Controls.NOptionButton();
		this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
		this.graphIDN = new Gigasoft.ProEssentials.Pego();
		this.pnlMain = new System.Windows.Forms.Panel();
		this.chkSaveResults = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.lblUnits = new System.Windows.Forms.Label();
		this.btnTest = new Nevron.UI.WinForm.Controls.NButton();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.txtMinPressure = new Nevron.UI.WinForm.Controls.NTextBox();
		this.lblMinPressure = new System.Windows.Forms.Label();
		this.lblPipes = new System.Windows.Forms.Label();
		this.pnlResults = new System.Windows.Forms.Panel();
		this.btnRun = new Nevron.UI.WinForm.Controls.NButton();
		this.pnlGrid = new Nevron.UI.WinForm.Controls.NUIPanel();
		this.lblResults = new System.Windows.Forms.Label();
		this.btnReport = new Nevron.UI.WinForm.Controls.NButton();
		this.pnlGraph = new Nevron.UI.WinForm.Controls.NUIPanel();
		this.graphICH = new Gigasoft.ProEssentials.Pego();
		this.pnlMain.SuspendLayout();
		this.pnlResults.SuspendLayout();
		this.pnlGraph.SuspendLayout();
		this.SuspendLayout();
		this.cmbTag.ListProperties.CheckBoxDataMember = "";
		this.cmbTag.ListProperties.DataSource = null;
		this.cmbTag.ListProperties.DisplayMember = "";
		this.cmbTag.Location = new System.Drawing.Point(135, 21);
		this.cmbTag.Name = "cmbTag";
		this.cmbTag.Size = new System.Drawing.Size(88, 23);
		this.cmbTag.TabIndex = 1;
		this.btnBack.Location = new System.Drawing.Point(691, 513);
		this.btnBack.Name = "btnBack";
		this.btnBack.Size = new System.Drawing.Size(75, 23);
		this.btnBack.TabIndex = 8;
		this.btnBack.Text = "Back";
		this.btnCopy.ArrowWidth = 14;
		this.btnCopy.Location = new System.Drawing.Point(610, 513);
		this.btnCopy.Name = "btnCopy";
		this.btnCopy.Size = new System.Drawing.Size(75, 23);
		this.btnCopy.TabIndex = 7;
		this.btnCopy.Text = "Copy";
		this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnClose.Location = new System.Drawing.Point(772, 513);
		this.btnClose.Name = "btnClose";
		this.btnClose.Size = new System.Drawing.Size(75, 23);
		this.btnClose.TabIndex = 9;
		this.btnClose.Text = "&Close";
		this.graphIDN.Location = new System.Drawing.Point(1, 1);
		this.graphIDN.Name = "graphIDN";
		this.graphIDN.Size = new System.Drawing.Size(435, 223);
		this.graphIDN.TabIndex = 16;
		this.pnlMain.Controls.Add(this.chkSaveResults);
		this.pnlMain.Controls.Add(this.lblUnits);
		this.pnlMain.Controls.Add(this.btnTest);
		this.pnlMain.Controls.Add(this.btnCancel);
		this.pnlMain.Controls.Add(this.txtMinPressure);
		this.pnlMain.Controls.Add(this.lblMinPressure);
		this.pnlMain.Controls.Add(this.lblPipes);
		this.pnlMain.Controls.Add(this.cmbTag);
		this.pnlMain.Location = new System.Drawing.Point(0, 0);
		this.pnlMain.Name = "pnlMain";
		this.pnlMain.Size = new System.Drawing.Size(393, 168);
		this.pnlMain.TabIndex = 1;
		this.chkSaveResults.ButtonProperties.BorderOffset = 2;
		this.chkSaveResults.Location = new System.Drawing.Point(36, 96);
		this.chkSaveResults.Name = "chkSaveResults";
		this.chkSaveResults.Size = new System.Drawing.Size(259, 19);
		this.chkSaveResults.TabIndex = 23;
		this.chkSaveResults.Text = "Store IDN and ICH results in pipe attributes";
		this.lblUnits.AutoSize = true;
		this.lblUnits.Location = new System.Drawing.Point(229, 60);
		this.lblUnits.Name = "lblUnits";
		this.lblUnits.Size = new System.Drawing.Size(94, 13);
		this.lblUnits.TabIndex = 22;
		this.lblUnits.Text = "Minimum pressure:";
		this.btnTest.Location = new System.Drawing.Point(220, 128);
		this.btnTest.Name = "btnTest";
		this.btnTest.Size = new System.Drawing.Size(75, 23);
		this.btnTest.TabIndex = 8;
		this.btnTest.Text = "Test";
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(301, 128);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 9;
		this.btnCancel.Text = "Cancel";
		this.txtMinPressure.Location = new System.Drawing.Point(135, 58);
		this.txtMinPressure.Name = "txtMinPressure";
		this.txtMinPressure.Size = new System.Drawing.Size(88, 18);
		this.txtMinPressure.TabIndex = 2;
		this.lblMinPressure.AutoSize = true;
		this.lblMinPressure.Location = new System.Drawing.Point(36, 60);
		this.lblMinPressure.Name = "lblMinPressure";
		this.lblMinPressure.Size = new System.Drawing.Size(94, 13);
		this.lblMinPressure.TabIndex = 21;
		this.lblMinPressure.Text = "Minimum pressure:";
		this.lblPipes.AutoSize = true;
		this.lblPipes.Location = new System.Drawing.Point(36, 24);
		this.lblPipes.Name = "lblPipes";
		this.lblPipes.Size = new System.Drawing.Size(68, 13);
		this.lblPipes.TabIndex = 0;
		this.lblPipes.Text = "Pipes to test:";
		this.pnlResults.Controls.Add(this.btnRun);
		this.pnlResults.Controls.Add(this.pnlGrid);
		this.pnlResults.Controls.Add(this.lblResults);
		this.pnlResults.Controls.Add(this.btnReport);
		this.pnlResults.Controls.Add(this.btnBack);
		this.pnlResults.Controls.Add(this.btnCopy);
		this.pnlResults.Controls.Add(this.btnClose);
		this.pnlResults.Controls.Add(this.pnlGraph);
		this.pnlResults.Location = new System.Drawing.Point(442, 0);
		this.pnlResults.Name = "pnlResults";
		this.pnlResults.Size = new System.Drawing.Size(850, 568);
		this.pnlResults.TabIndex = 2;
		this.btnRun.Location = new System.Drawing.Point(12, 513);
		this.btnRun.Name = "btnRun";
		this.btnRun.Size = new System.Drawing.Size(93, 23);
		this.btnRun.TabIndex = 5;
		this.btnRun.Text = "Run selected";
		this.pnlGrid.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.Flat;
		this.pnlGrid.Location = new System.Drawing.Point(12, 28);
		this.pnlGrid.Name = "pnlGrid";
		this.pnlGrid.Size = new System.Drawing.Size(311, 479);
		this.pnlGrid.TabIndex = 19;
		this.pnlGrid.UseCustomScrollBars = true;
		this.lblResults.AutoSize = true;
		this.lblResults.Location = new System.Drawing.Point(9, 9);
		this.lblResults.Name = "lblResults";
		this.lblResults.Size = new System.Drawing.Size(68, 13);
		this.lblResults.TabIndex = 18;
		this.lblResults.Text = "Pipes to test:";
		this.btnReport.Location = new System.Drawing.Point(529, 513);
		this.btnReport.Name = "btnReport";
		this.btnReport.Size = new System.Drawing.Size(75, 23);
		this.btnReport.TabIndex = 6;
		this.btnReport.Text = "Report";
		this.pnlGraph.Controls.Add(this.graphIDN);
		this.pnlGraph.Controls.Add(this.graphICH);
		this.pnlGraph.FillInfo.Color = System.Drawing.Color.FromArgb(255, 255, 255);
		this.pnlGraph.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.Flat;
		this.pnlGraph.Location = new System.Drawing.Point(329, 28);
		this.pnlGraph.Name = "pnlGraph";
		this.pnlGraph.Size = new System.Drawing.Size(518, 479);
		this.pnlGraph.TabIndex = 20;
		this.pnlGraph.UseCustomScrollBars = true;
		this.graphICH.Location = new System.Drawing.Point(3, 232);
		this.graphICH.Name = "graphICH";
		this.graphICH.Size = new System.Drawing.Size(435, 236);
		this.graphICH.TabIndex = 17;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(1450, 589);
		base.Controls.Add(this.pnlMain);
		base.Controls.Add(this.pnlResults);
		base.Name = "FormGateSensitivity";
		this.Text = "FormGateSensitivity";
		this.pnlMain.ResumeLayout(false);
		this.pnlMain.PerformLayout();
		this.pnlResults.ResumeLayout(false);
		this.pnlResults.PerformLayout();
		this.pnlGraph.ResumeLayout(false);
		this.ResumeLayout(false);
	}
}
