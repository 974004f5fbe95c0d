/*
 * Provides the reporting tab that configures a forecast time series report: where it goes (a
 * database file or an SQL link), which minute offsets it covers, and a grid of locations, each a
 * type, a variable and a name. Show copies a ReportItem into the controls, IsVisible checks them,
 * and Hide writes them back to the same ReportItem. A toolbar command opens a popup whose pickers
 * append rows to the grid, and another command removes the selected rows. Both of those set
 * locationsChanged, which decides whether Hide rebuilds the item's SensorIndex. Most of the
 * loading and saving happens only when FormMain.IsCompactMode is set.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Hosted by FormReporting through IReportHost, which uses GetReportId, Show, IsVisible and Hide to
/// load, check and save one report item.
/// </summary>
public class ReportForecastTSTab : UserControl, IReportHost
{
	private int reportId;

	private string title;

	/// <summary>
	/// The item being edited. It stays null until Show is called, so the two SQL buttons return
	/// early before then.
	/// </summary>
	private ReportItem reportItem;

	private FormMain formMain;

	private FormReporting formReporting;

	/// <summary>
	/// Set by adding or removing rows, or when a stored key cannot be split into three cells. Hide
	/// rebuilds SensorIndex from the grid only when this is true, so an untouched grid leaves the
	/// stored index as it was.
	/// </summary>
	private bool locationsChanged;

	private StyledToolbar toolbar;

	private NCommand optionsPopupCommand;

	private NCommand pageCommandOne;

	/// <summary>
	/// typeCombo, variableCombo and nameList are created anew each time the popup opens. The popup
	/// handlers always act on the most recent set.
	/// </summary>
	private ItemGridControl typeCombo;

	private ItemGridControl variableCombo;

	private ThemedListBox nameList;

	private IContainer components;

	private PictureBox picFTS;

	private Label lblFTS;

	private ItemGridControl cmbDest;

	private Label lblDest;

	private NButton btnBrowseSQLF;

	private CaptionTextBox txtSQLFTS;

	private CaptionTextBox txtFileFTS;

	private NButton btnOpenSQLF;

	private NButton btnBrowseFTS;

	private Label lblLocations;

	private Label lblTimes;

	private ThemedListBox lstRange;

	private ScrollableDataGridView grid;

	public int GetReportId()
	{
		return reportId;
	}

	private void SetReportId(int id)
	{
		reportId = id;
	}

	public string GetTitle()
	{
		return title;
	}

	private void SetTitle(string text)
	{
		title = text;
	}

	/// <summary>
	/// InitializeComponent must run first, because the next two lines move the file box and its
	/// browse button onto the SQL box and its setup button. The two destination modes then share
	/// one spot, and cmbDest_SelectedIndexChanged shows only one pair at a time.
	/// </summary>
	public ReportForecastTSTab(int id, string text)
	{
		SetTitle(text);
		SetReportId(id);
		InitializeComponent();
		((Control)txtFileFTS).Location = ((Control)txtSQLFTS).Location;
		((Control)btnBrowseFTS).Location = ((Control)btnOpenSQLF).Location;
		formMain = AppContext.MainForm;
		if (!base.DesignMode)
		{
			InitializeGrid();
			CreateToolbar();
			FillRangeList();
			FillDestinations();
			LocalizeText();
			HookEvents();
			picFTS.BackColor = Color.Transparent;
			picFTS.BackgroundImage = Resources._32_Graph;
			picFTS.BackgroundImageLayout = ImageLayout.Center;
			AppHelpers.ResizeCheckAndRadioButtons(this);
		}
		// Runs the handler directly so the visible controls match the current destination
		// selection. It runs even in design mode.
		cmbDest_SelectedIndexChanged(null, null);
	}

	private void InitializeGrid()
	{
		grid.ReadOnly = true;
		grid.AllowUserToOrderColumns = false;
		grid.BorderStyle = BorderStyle.None;
		grid.EnableHeadersVisualStyles = false;
		grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
		// Header resizing is disabled, so the height stays fixed at the font height plus 12
		// pixels.
		grid.ColumnHeadersHeight = grid.Font.Height + 12;
		grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		// Columns are type, variable and name, in that order. addButton_Click adds row values in
		// this order, and Hide joins the three cells into the SensorIndex key in the same order.
		grid.Columns.Add(Localizer2.GetLocalizedString("3863"), Localizer2.GetLocalizedString("3863"));
		grid.Columns.Add(Localizer2.GetLocalizedString("4043"), Localizer2.GetLocalizedString("4043"));
		grid.Columns.Add(Localizer2.GetLocalizedString("4982"), Localizer2.GetLocalizedString("4982"));
		grid.RowHeadersVisible = false;
		AppHelpers.ApplyPaletteToGrid(grid);
		// Splits the width, less 18 pixels, evenly among the three columns. With the designer
		// width of 389, each column is (389 - 18) / 3 = 123 pixels.
		int columnWidth = (grid.Width - 18) / 3;
		for (int i = 0; i < grid.Columns.Count; i++)
		{
			grid.Columns[i].Width = columnWidth;
		}
		grid.BackgroundColor = Color.White;
	}

	private void FillRangeList()
	{
		// Each minute count is stored in its item's Tag, which CheckRangeItems and Hide read back
		// as an int. 60 and 120 have their own labels, and the other values go into a format
		// string, so 15 is shown through the text for "1247".
		int[] rangeMinutes = new int[6] { 5, 10, 15, 30, 60, 120 };
		for (int i = 0; i < rangeMinutes.Length; i++)
		{
			NListBoxItem nListBoxItem = new NListBoxItem();
			nListBoxItem.Tag = rangeMinutes[i];
			if (rangeMinutes[i] == 60)
			{
				nListBoxItem.Text = Localizer2.GetLocalizedString("6153");
			}
			else if (rangeMinutes[i] == 120)
			{
				nListBoxItem.Text = Localizer2.GetLocalizedString("6154");
			}
			else
			{
				nListBoxItem.Text = string.Format(Localizer2.GetLocalizedString("1247"), rangeMinutes[i]);
			}
			lstRange.Items.Add(nListBoxItem);
		}
		lstRange.ShowFocusRect = false;
	}

	/// <summary>
	/// Adds the two toolbar commands, which open the popup and remove the selected rows, then
	/// aligns the toolbar above the right edge of the grid.
	/// </summary>
	private void CreateToolbar()
	{
		toolbar = new StyledToolbar();
		base.Controls.Add(toolbar);
		optionsPopupCommand = new NCommand();
		optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("37");
		optionsPopupCommand.Properties.TooltipHeading = false;
		optionsPopupCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", optionsPopupCommand.Properties.Text) + Localizer2.GetLocalizedString("6155");
		optionsPopupCommand.Properties.ImageInfo.Image = Resources._16_addShape;
		optionsPopupCommand.Click += optionsPopupCommand_Click;
		((NCommandParent)toolbar).Commands.Add(optionsPopupCommand);
		pageCommandOne = new NCommand();
		pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("244");
		pageCommandOne.Properties.TooltipHeading = false;
		pageCommandOne.Properties.ImageInfo.Image = Resources._16_remove;
		pageCommandOne.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", pageCommandOne.Properties.Text) + Localizer2.GetLocalizedString("6156");
		pageCommandOne.Click += pageCommandOne_Click;
		((NCommandParent)toolbar).Commands.Add(pageCommandOne);
		LayoutHelpers.AlignAboveRight(toolbar, grid);
	}

	private void pageCommandOne_Click(object sender, CommandEventArgs e)
	{
		try
		{
			DataGridViewSelectedRowCollection selectedRows = grid.SelectedRows;
			if (selectedRows == null)
			{
				return;
			}
			List<int> rowIndexes = new List<int>();
			for (int i = 0; i < selectedRows.Count; i++)
			{
				rowIndexes.Add(selectedRows[i].Index);
			}
			// Rows are removed from the highest index down. With rows 2 and 5 selected, removing 2
			// first would shift row 5 to 4 and delete the wrong row.
			rowIndexes.Sort();
			for (int index = rowIndexes.Count - 1; index >= 0; index--)
			{
				grid.Rows.RemoveAt(rowIndexes[index]);
			}
			grid.Refresh();
			locationsChanged = true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Builds the location picker popup by hand. It returns early when no file is selected in the
	/// main form or MyPopup.CanActivate refuses.
	/// </summary>
	private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			FileType fileType = formMain.GetContext().GetSelectedFile();
			if (fileType == null || !MyPopup.CanActivate())
			{
				return;
			}
			MyPopup popupControl = new MyPopup();
			popupControl.HideTitleBar();
			popupControl.Size = new Size(300, 500);
			Panel panel = new Panel();
			panel.Dock = DockStyle.Fill;
			popupControl.Controls.Add(panel);
			panel.BackColor = NUIManager.Palette.Control;
			NGrouper nGrouper = new NGrouper();
			nGrouper.FooterFillInfo.Draw = false;
			nGrouper.FooterItem.ContentAlign = ContentAlignment.MiddleRight;
			nGrouper.FooterItem.Visible = false;
			nGrouper.HeaderItem.Text = lblLocations.Text;
			nGrouper.Location = new Point(-1, -1);
			nGrouper.ShadowInfo.Draw = false;
			nGrouper.Size = new Size(panel.Width + 12, 22);
			panel.Controls.Add(nGrouper);
			Label label = new Label();
			label.Text = Localizer2.GetLocalizedString("3863") + AppConstants.ColonSeparator();
			panel.SuspendLayout();
			panel.Controls.Add(label);
			label.Location = new Point(8, 32);
			label.AutoSize = true;
			typeCombo = new ItemGridControl();
			typeCombo.Width = 150;
			typeCombo.items.AddTexts(new string[4]
			{
				AppConstants.OpenMenuLabel,
				AppConstants.SaveMenuLabel,
				AppConstants.PrintMenuTitle,
				AppConstants.ErrorMessageHeader
			});
			panel.Controls.Add(typeCombo);
			// Right-aligns the combo 12 pixels from the panel edge and centres it vertically on
			// its label.
			typeCombo.Location = new Point(panel.Width - 12 - typeCombo.Width, label.Location.Y - (typeCombo.Height - label.Height) / 2);
			typeCombo.SelectedIndexChanged(typeCombo_SelectedIndexChanged);
			// The type handler reads this Tag as the FileType. The first selection happens at the
			// end of setup, after the Tag is set and after variableCombo and nameList exist,
			// because the handler clears both.
			typeCombo.Tag = fileType;
			int labelTop = typeCombo.Bounds.Bottom + 6 + (typeCombo.Height - label.Height) / 2;
			Label label2 = new Label();
			label2.Text = Localizer2.GetLocalizedString("4043") + AppConstants.ColonSeparator();
			label2.Location = new Point(label.Location.X, labelTop);
			label2.AutoSize = true;
			panel.Controls.Add(label2);
			variableCombo = new ItemGridControl();
			variableCombo.Width = typeCombo.Width;
			variableCombo.Location = new Point(typeCombo.Location.X, labelTop - (variableCombo.Height - label2.Height) / 2);
			panel.Controls.Add(variableCombo);
			labelTop = variableCombo.Bounds.Bottom + 6;
			Label label3 = new Label();
			label3.Text = Localizer2.GetLocalizedString("4982") + AppConstants.ColonSeparator();
			label3.Location = new Point(label.Location.X, labelTop);
			label3.AutoSize = true;
			panel.Controls.Add(label3);
			labelTop = labelTop + label3.Height + 6;
			nameList = new ThemedListBox();
			nameList.ShowFocusRect = false;
			nameList.Location = new Point(label3.Location.X, labelTop);
			nameList.Width = panel.Width - 12 - nameList.Location.X;
			nameList.IntegralHeight = false;
			nameList.CheckBoxes = true;
			// Leaves room below the list for a 12-pixel margin, the 25-pixel button row and a
			// 6-pixel gap.
			nameList.Height = panel.Height - 12 - 25 - 6 - labelTop;
			panel.Controls.Add(nameList);
			NButton nButton = new NButton();
			nButton.Text = Localizer2.GetLocalizedString("199");
			nButton.Size = new Size(75, 25);
			nButton.Location = new Point(panel.Width - 12 - nButton.Width, panel.Height - 12 - nButton.Height);
			panel.Controls.Add(nButton);
			nButton.Click += closeButton_Click;
			NButton nButton2 = new NButton();
			nButton2.Text = Localizer2.GetLocalizedString("37");
			nButton2.Size = new Size(75, 25);
			nButton2.Location = new Point(nButton.Location.X - 6 - nButton2.Width, panel.Height - 12 - nButton2.Height);
			panel.Controls.Add(nButton2);
			nButton2.Click += addButton_Click;
			NCheckBox nCheckBox = new NCheckBox();
			nCheckBox.Text = Localizer2.GetLocalizedString("2048");
			nCheckBox.Location = new Point(nameList.Location.X, nameList.Bounds.Bottom + 8);
			panel.Controls.Add(nCheckBox);
			AppHelpers.ResizeCheckAndRadioButtons(panel);
			((CheckBox)nCheckBox).CheckedChanged += selectAll_CheckedChanged;
			// Selecting the first type raises typeCombo_SelectedIndexChanged, which fills the
			// variable combo and the name list before the popup is shown.
			typeCombo.SelectedIndex(0);
			NPopup nPopup = formMain.CreatePopup(this);
			nPopup.PlacementTarget = toolbar;
			nPopup.PlacementInfo.Offset = new NPoint(optionsPopupCommand.VisualState.Bounds.Left, -2);
			nPopup.HostedControl = popupControl;
			// closeButton_Click reads this Tag to find the popup to close.
			nButton.Tag = nPopup;
			NPopupAnimationInfo animationInfo = nPopup.AnimationInfo;
			animationInfo.FadeIn = false;
			animationInfo.FadeOut = false;
			nPopup.AnimationInfo = animationInfo;
			nPopup.Size = new NSize(popupControl.Size);
			nPopup.Display();
			MyPopup.lastClickTime = DateTime.Now;
			panel.Dispose();
			panel = null;
			nPopup.Dispose();
			nPopup = null;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Refills the variable combo with the functions whose category matches the chosen type, then
	/// lists the names for that type. Object names are loaded only when nodeNames is null. Types
	/// other than the first three list a single "System" entry and skip the loop below.
	/// </summary>
	private void typeCombo_SelectedIndexChanged(object sender, EventArgs e)
	{
		try
		{
			variableCombo.items.Clear();
			nameList.Items.Clear();
			ItemGridControl combo = (ItemGridControl)sender;
			FileType fileType = (FileType)combo.Tag;
			for (int i = 0; i < fileType.Fns.Count; i++)
			{
				if (fileType.Fns[i].CategoryIs(combo.Text))
				{
					variableCombo.items.AddText(fileType.Fns[i].Type);
				}
			}
			variableCombo.SelectedIndex(0);
			if (fileType.nodeNames == null)
			{
				fileType.LoadObjectNames();
			}
			List<string> names = null;
			if (combo.Text == AppConstants.OpenMenuLabel)
			{
				names = fileType.subNames;
			}
			else if (combo.Text == AppConstants.SaveMenuLabel)
			{
				names = fileType.nodeNames;
			}
			else
			{
				if (!(combo.Text == AppConstants.PrintMenuTitle))
				{
					nameList.Items.Add("System");
					return;
				}
				names = fileType.linkNames;
			}
			for (int j = 0; j < names.Count; j++)
			{
				nameList.Items.Add(names[j]);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Copies the select-all checkbox state to every name in the current list.
	/// </summary>
	private void selectAll_CheckedChanged(object sender, EventArgs e)
	{
		NCheckBox nCheckBox = (NCheckBox)sender;
		for (int i = 0; i < nameList.Items.Count; i++)
		{
			nameList.Items[i].Checked = nCheckBox.Checked;
		}
	}

	private void closeButton_Click(object sender, EventArgs e)
	{
		((NPopup)((NButton)sender).Tag).Close();
	}

	/// <summary>
	/// Adds one row per checked name, using the current type and variable texts. Rows are not
	/// checked for duplicates here, and Hide keeps only the first of any repeated key.
	/// </summary>
	private void addButton_Click(object sender, EventArgs e)
	{
		try
		{
			for (int i = 0; i < nameList.Items.Count; i++)
			{
				if (nameList.Items[i].Checked)
				{
					object[] values = new string[3]
					{
						typeCombo.Text,
						variableCombo.Text,
						nameList.Items[i].Text
					};
					grid.Rows.Add(values);
				}
			}
			grid.Refresh();
			locationsChanged = true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void LocalizeText()
	{
		lblTimes.Text = Localizer2.GetLocalizedString("6146");
		lblFTS.Text = Localizer2.GetLocalizedString("6147");
		btnBrowseFTS.Text = Localizer2.GetLocalizedString("178");
		btnBrowseSQLF.Text = btnBrowseFTS.Text;
		btnOpenSQLF.Text = Localizer2.GetLocalizedString("5156");
		lblDest.Text = Localizer2.GetLocalizedString("6140") + AppConstants.ColonSeparator();
		lblLocations.Text = Localizer2.GetLocalizedString("6148") + AppConstants.ColonSeparator();
	}

	/// <summary>
	/// Index 0 is the database file destination and index 1 is SQL, as Show and Hide map them to
	/// TableFormat.MDB and TableFormat.SQL. This runs before HookEvents, so the initial selection
	/// does not raise the handler.
	/// </summary>
	private void FillDestinations()
	{
		cmbDest.items.Clear();
		cmbDest.items.AddText(Localizer2.GetLocalizedString("6149"));
		cmbDest.items.AddText(Localizer2.GetLocalizedString("6091"));
		cmbDest.SelectedIndex(0);
	}

	private void HookEvents()
	{
		btnBrowseFTS.Click += btnBrowseFTS_Click;
		btnOpenSQLF.Click += btnOpenSQLF_Click;
		btnBrowseSQLF.Click += btnBrowseSQLF_Click;
		cmbDest.SelectedIndexChanged(cmbDest_SelectedIndexChanged);
	}

	/// <summary>
	/// Loads an SQL link from a file into the report item, creating a TimeseriesLink when none
	/// exists. It remembers the chosen folder in path slot 37, the same slot FormOpenSQL is opened
	/// with.
	/// </summary>
	private void btnBrowseSQLF_Click(object sender, EventArgs e)
	{
		if (reportItem == null)
		{
			return;
		}
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			string filter = Localizer2.GetLocalizedString("256");
			openFileDialog.Filter = filter;
			openFileDialog.InitialDirectory = formMain.locationPaths.GetPath(37);
			openFileDialog.CheckFileExists = true;
			openFileDialog.Title = btnOpenSQLF.Text;
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				txtSQLFTS.Text = openFileDialog.FileName;
				formMain.locationPaths.SetPath(37, Path.GetDirectoryName(openFileDialog.FileName));
				if (reportItem.FtsLink == null)
				{
					reportItem.FtsLink = new PCSWMM.Timeseries.TimeseriesLink();
				}
				reportItem.FtsLink.LoadFromFile(openFileDialog.FileName);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			openFileDialog.Dispose();
			openFileDialog = null;
		}
	}

	/// <summary>
	/// Opens the SQL setup dialog with the item's current link. On OK it switches the item to SQL,
	/// stores the edited link and refreshes the displayed link text.
	/// </summary>
	private void btnOpenSQLF_Click(object sender, EventArgs e)
	{
		try
		{
			if (reportItem == null)
			{
				return;
			}
			FormOpenSQL formOpenSQL = new FormOpenSQL(37);
			formOpenSQL.currentLink = reportItem.FtsLink;
			if (formOpenSQL.ShowDialog() == DialogResult.OK)
			{
				reportItem.TableFormat = TableFormat.SQL;
				reportItem.FtsLink = formOpenSQL.currentLink;
				if (formMain.IsSwmmEngine())
				{
					formMain.gclass1_0.method_115();
				}
				UpdateSqlText();
			}
			formOpenSQL.Dispose();
			formOpenSQL = null;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// CheckFileExists is off, so the user can type a new file name. Any result other than Cancel
	/// is accepted, and IsVisible later creates a missing .mdb or .accdb file.
	/// </summary>
	private void btnBrowseFTS_Click(object sender, EventArgs e)
	{
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			openFileDialog.Filter = Localizer2.GetLocalizedString("4773");
			openFileDialog.InitialDirectory = formMain.locationPaths.GetPath(25);
			openFileDialog.Multiselect = false;
			openFileDialog.CheckFileExists = false;
			if (openFileDialog.ShowDialog() != DialogResult.Cancel)
			{
				txtFileFTS.Text = openFileDialog.FileName;
				formMain.locationPaths.SetPath(25, Path.GetDirectoryName(openFileDialog.FileName));
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			openFileDialog.Dispose();
			openFileDialog = null;
		}
	}

	/// <summary>
	/// Shows the link text only when the item is in SQL format and has a link. Otherwise the box is
	/// cleared.
	/// </summary>
	private void UpdateSqlText()
	{
		if (reportItem.TableFormat == TableFormat.SQL && reportItem.FtsLink != null)
		{
			txtSQLFTS.Text = reportItem.FtsLink.ToString();
		}
		else
		{
			txtSQLFTS.Text = null;
		}
	}

	/// <summary>
	/// Index 1 shows the SQL box with its setup and browse buttons. Any other index shows the file
	/// box and its browse button.
	/// </summary>
	private void cmbDest_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (cmbDest.SelectedIndex() == 1)
		{
			((Control)txtSQLFTS).Visible = true;
			NButton nButton = btnBrowseSQLF;
			((Control)btnOpenSQLF).Visible = true;
			((Control)nButton).Visible = true;
			((Control)txtFileFTS).Visible = false;
			((Control)btnBrowseFTS).Visible = false;
		}
		else
		{
			((Control)txtSQLFTS).Visible = false;
			NButton nButton2 = btnBrowseSQLF;
			((Control)btnOpenSQLF).Visible = false;
			((Control)nButton2).Visible = false;
			((Control)txtFileFTS).Visible = true;
			((Control)btnBrowseFTS).Visible = true;
		}
	}

	/// <summary>
	/// The item, the form, the flag and the grid are reset before the compact mode check, so
	/// outside that mode the tab is left empty. Any format other than MDB selects the SQL
	/// destination.
	/// </summary>
	public void Show(ReportItem item, FormReporting form)
	{
		reportItem = item;
		formReporting = form;
		locationsChanged = false;
		grid.Rows.Clear();
		if (!FormMain.IsCompactMode)
		{
			return;
		}
		if (item.TableFormat == TableFormat.MDB)
		{
			cmbDest.SelectedIndex(0);
			txtFileFTS.Text = item.FtsDbPath;
		}
		else
		{
			cmbDest.SelectedIndex(1);
			UpdateSqlText();
		}
		cmbDest_SelectedIndexChanged(null, null);
		CheckRangeItems();
		if (item.SensorIndex == null)
		{
			return;
		}
		char[] separator = new char[1] { ',' };
		foreach (string key in item.SensorIndex.Keys)
		{
			// Keys have the form "type,variable,name", and empty parts are dropped.
			// "Node,Depth,J1" becomes a row. "Node,,J1" gives two parts and a name containing a
			// comma gives four, so both are left out and the flag is set, which makes Hide rewrite
			// the index without them.
			string[] array = key.Split(separator, StringSplitOptions.RemoveEmptyEntries);
			if (array.Length == grid.Columns.Count)
			{
				DataGridViewRowCollection rows = grid.Rows;
				object[] values = array;
				rows.Add(values);
			}
			else
			{
				locationsChanged = true;
			}
		}
	}

	/// <summary>
	/// Checks each minute item whose Tag is a key in the item's range offsets and unchecks the
	/// rest.
	/// </summary>
	private void CheckRangeItems()
	{
		Dictionary<int, int> rangeOffsets = reportItem.GetRangeOffsets();
		for (int i = 0; i < lstRange.Items.Count; i++)
		{
			int key = (int)lstRange.Items[i].Tag;
			lstRange.Items[i].Checked = rangeOffsets.ContainsKey(key);
		}
	}

	/// <summary>
	/// Acts as the tab's validation. It returns false after reporting the first problem through
	/// formReporting.ShowValidationError, and returns true outright unless gclass1_0 is set and
	/// compact mode is on.
	/// </summary>
	public bool IsVisible()
	{
		if (formMain.gclass1_0 != null && FormMain.IsCompactMode)
		{
			if (cmbDest.SelectedIndex() == 1)
			{
				// An SQL destination with no link or no server counts as valid and returns at
				// once, skipping the range and location checks below.
				if (reportItem.FtsLink == null || string.IsNullOrEmpty(reportItem.FtsLink.Server))
				{
					return true;
				}
				if (reportItem.FtsLink.OpenConnection() == null)
				{
					formReporting.ShowValidationError(null, GetReportId(), btnOpenSQLF);
					return false;
				}
			}
			else
			{
				// An empty file path also returns true at once, skipping the range and location
				// checks.
				if (string.IsNullOrEmpty(txtFileFTS.Text))
				{
					return true;
				}
				string filePath = txtFileFTS.Text;
				string extension = Path.GetExtension(filePath);
				if (!File.Exists(filePath))
				{
					// A missing file is accepted only with an .accdb or .mdb extension, compared
					// case-insensitively and trimmed, and is then passed to EnsureDatabaseFile.
					if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".accdb") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".mdb"))
					{
						formReporting.ShowValidationError(Localizer2.GetLocalizedString("6166"), GetReportId(), txtFileFTS);
						return false;
					}
					AppHelpers.EnsureDatabaseFile(filePath);
				}
			}
			// Stops at the first checked range. Reaching the end of the list means none is
			// checked.
			int index = 0;
			while (index < lstRange.Items.Count && !lstRange.Items[index].Checked)
			{
				index++;
			}
			if (index >= lstRange.Items.Count)
			{
				formReporting.ShowValidationError(Localizer2.GetLocalizedString("6167"), GetReportId(), lstRange);
				return false;
			}
			if (grid.Rows.Count == 0)
			{
				formReporting.ShowValidationError(Localizer2.GetLocalizedString("6168"), GetReportId(), grid);
				return false;
			}
			return true;
		}
		return true;
	}

	/// <summary>
	/// Writes the controls back to the item. FtsDbPath is taken from the file box even when the SQL
	/// destination is selected.
	/// </summary>
	public new void Hide()
	{
		if (!FormMain.IsCompactMode)
		{
			return;
		}
		reportItem.FtsDbPath = txtFileFTS.Text;
		if (cmbDest.SelectedIndex() == 0)
		{
			reportItem.TableFormat = TableFormat.MDB;
		}
		else
		{
			reportItem.TableFormat = TableFormat.SQL;
		}
		// Rebuilds OffsetMinutes in list order. With 15 and 60 checked, it becomes [15, 60].
		reportItem.OffsetMinutes.Clear();
		for (int i = 0; i < lstRange.Items.Count; i++)
		{
			if (lstRange.Items[i].Checked)
			{
				int item = (int)lstRange.Items[i].Tag;
				reportItem.OffsetMinutes.Add(item);
			}
		}
		if (!locationsChanged)
		{
			return;
		}
		reportItem.SensorIndex.Clear();
		// Each key maps to the first grid row that has it. For rows A, B, A, C the index becomes
		// A→0, B→1, C→3, so values can skip numbers.
		for (int j = 0; j < grid.Rows.Count; j++)
		{
			string key = string.Format("{0},{1},{2}", grid.Rows[j].Cells[0].Value, grid.Rows[j].Cells[1].Value, grid.Rows[j].Cells[2].Value);
			if (!reportItem.SensorIndex.ContainsKey(key))
			{
				reportItem.SensorIndex.Add(key, j);
			}
		}
	}

	/// <summary>
	/// Gives IReportHost the control's parent.
	/// </summary>
	Control IReportHost.Parent => base.Parent;

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout. The constructor later moves txtFileFTS and btnBrowseFTS onto the SQL
	/// controls' positions.
	/// </summary>
	private void InitializeComponent()
	{
		picFTS = new System.Windows.Forms.PictureBox();
		lblFTS = new System.Windows.Forms.Label();
		cmbDest = new ItemGridControl();
		lblDest = new System.Windows.Forms.Label();
		btnBrowseSQLF = new Nevron.UI.WinForm.Controls.NButton();
		txtSQLFTS = new CaptionTextBox();
		txtFileFTS = new CaptionTextBox();
		btnOpenSQLF = new Nevron.UI.WinForm.Controls.NButton();
		btnBrowseFTS = new Nevron.UI.WinForm.Controls.NButton();
		lblLocations = new System.Windows.Forms.Label();
		lblTimes = new System.Windows.Forms.Label();
		lstRange = new ThemedListBox();
		grid = new ScrollableDataGridView();
		((System.ComponentModel.ISupportInitialize)picFTS).BeginInit();
		((System.ComponentModel.ISupportInitialize)grid).BeginInit();
		SuspendLayout();
		picFTS.Location = new System.Drawing.Point(18, 12);
		picFTS.Name = "picFTS";
		picFTS.Size = new System.Drawing.Size(32, 32);
		picFTS.TabIndex = 42;
		picFTS.TabStop = false;
		lblFTS.AutoSize = true;
		lblFTS.BackColor = System.Drawing.Color.Transparent;
		lblFTS.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		lblFTS.Location = new System.Drawing.Point(56, 20);
		lblFTS.Name = "lblFTS";
		lblFTS.Size = new System.Drawing.Size(265, 16);
		lblFTS.TabIndex = 41;
		lblFTS.Text = "Options for reporting forecasting time series";
		cmbDest.Location = new System.Drawing.Point(18, 71);
		cmbDest.Name = "cmbDest";
		cmbDest.Size = new System.Drawing.Size(288, 21);
		cmbDest.TabIndex = 1;
		lblDest.AutoSize = true;
		lblDest.Location = new System.Drawing.Point(14, 53);
		lblDest.Name = "lblDest";
		lblDest.Size = new System.Drawing.Size(60, 13);
		lblDest.TabIndex = 52;
		lblDest.Text = "Destination";
		((System.Windows.Forms.Control)btnBrowseSQLF).Location = new System.Drawing.Point(455, 105);
		((System.Windows.Forms.Control)btnBrowseSQLF).Name = "btnBrowseSQLF";
		((System.Windows.Forms.Control)btnBrowseSQLF).Size = new System.Drawing.Size(75, 23);
		((System.Windows.Forms.Control)btnBrowseSQLF).TabIndex = 3;
		((System.Windows.Forms.Control)btnBrowseSQLF).Text = "Browse...";
		((System.Windows.Forms.ButtonBase)btnBrowseSQLF).UseVisualStyleBackColor = false;
		txtSQLFTS.Caption = null;
		txtSQLFTS.SetPasteFilterEnabled(false);
		((System.Windows.Forms.Control)txtSQLFTS).Location = new System.Drawing.Point(18, 108);
		((System.Windows.Forms.Control)txtSQLFTS).Name = "txtSQLFTS";
		((System.Windows.Forms.TextBoxBase)txtSQLFTS).ReadOnly = true;
		((System.Windows.Forms.Control)txtSQLFTS).Size = new System.Drawing.Size(431, 18);
		((System.Windows.Forms.Control)txtSQLFTS).TabIndex = 2;
		txtFileFTS.Caption = null;
		txtFileFTS.SetPasteFilterEnabled(false);
		((System.Windows.Forms.Control)txtFileFTS).Location = new System.Drawing.Point(34, 13);
		((System.Windows.Forms.Control)txtFileFTS).Name = "txtFileFTS";
		((System.Windows.Forms.Control)txtFileFTS).Size = new System.Drawing.Size(512, 18);
		((System.Windows.Forms.Control)txtFileFTS).TabIndex = 3;
		((System.Windows.Forms.Control)btnOpenSQLF).Location = new System.Drawing.Point(536, 105);
		((System.Windows.Forms.Control)btnOpenSQLF).Name = "btnOpenSQLF";
		((System.Windows.Forms.Control)btnOpenSQLF).Size = new System.Drawing.Size(75, 23);
		((System.Windows.Forms.Control)btnOpenSQLF).TabIndex = 5;
		((System.Windows.Forms.Control)btnOpenSQLF).Text = "Setup...";
		((System.Windows.Forms.ButtonBase)btnOpenSQLF).UseVisualStyleBackColor = false;
		((System.Windows.Forms.Control)btnBrowseFTS).Location = new System.Drawing.Point(553, 13);
		((System.Windows.Forms.Control)btnBrowseFTS).Name = "btnBrowseFTS";
		((System.Windows.Forms.Control)btnBrowseFTS).Size = new System.Drawing.Size(75, 23);
		((System.Windows.Forms.Control)btnBrowseFTS).TabIndex = 5;
		((System.Windows.Forms.Control)btnBrowseFTS).Text = "Browse...";
		((System.Windows.Forms.ButtonBase)btnBrowseFTS).UseVisualStyleBackColor = false;
		lblLocations.AutoSize = true;
		lblLocations.Location = new System.Drawing.Point(14, 140);
		lblLocations.Name = "lblLocations";
		lblLocations.Size = new System.Drawing.Size(88, 13);
		lblLocations.TabIndex = 62;
		lblLocations.Text = "Choose locations";
		lblTimes.AutoSize = true;
		lblTimes.Location = new System.Drawing.Point(422, 140);
		lblTimes.Name = "lblTimes";
		lblTimes.Size = new System.Drawing.Size(68, 13);
		lblTimes.TabIndex = 63;
		lblTimes.Text = "Choose time:";
		lstRange.CheckBoxDataMember = "";
		lstRange.CheckBoxes = true;
		lstRange.IntegralHeight = false;
		lstRange.Location = new System.Drawing.Point(425, 156);
		lstRange.Name = "lstRange";
		lstRange.ShowFocusRect = true;
		lstRange.Size = new System.Drawing.Size(186, 387);
		lstRange.TabIndex = 8;
		grid.AllowUserToAddRows = false;
		grid.AllowUserToDeleteRows = false;
		grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		grid.Location = new System.Drawing.Point(18, 156);
		grid.Name = "grid";
		grid.ReadOnly = true;
		grid.Size = new System.Drawing.Size(389, 387);
		grid.TabIndex = 7;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(lstRange);
		base.Controls.Add(grid);
		base.Controls.Add(lblTimes);
		base.Controls.Add(lblLocations);
		base.Controls.Add(btnBrowseSQLF);
		base.Controls.Add(txtSQLFTS);
		base.Controls.Add(txtFileFTS);
		base.Controls.Add(btnOpenSQLF);
		base.Controls.Add(btnBrowseFTS);
		base.Controls.Add(cmbDest);
		base.Controls.Add(lblDest);
		base.Controls.Add(picFTS);
		base.Controls.Add(lblFTS);
		base.Name = "ReportForecastTSTab";
		base.Size = new System.Drawing.Size(631, 558);
		((System.ComponentModel.ISupportInitialize)picFTS).EndInit();
		((System.ComponentModel.ISupportInitialize)grid).EndInit();
		ResumeLayout(false);
		PerformLayout();
	}
}
