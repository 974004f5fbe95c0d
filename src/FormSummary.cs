/*
 * Shows a window of summary tables beside a side bar with two lists: built-in tables, one per
 * object type, and custom tables taken from formMain.gclass1_0.SummaryFilterGroups. Selecting a
 * table in either list fills the tree list through SummaryState and then FormatSummaryTree
 * regroups, relabels and orders the rows. Toolbar and context-menu commands add or remove rows,
 * add, edit, delete or import tables, move rows, and copy or export the shown table as text or to
 * a workbook through OLE DB. Row and table edits change the shared formMain.gclass1_0.SummaryItems
 * and SummaryFilterGroups, call RequestRefresh, and then redraw through ShowTable. Window
 * placement is read from and written to registry section "Summary", and the last shown table name
 * is kept in a static field so a later window can select it again.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

public class FormSummary : Form
{
	/// <summary>
	/// Static, so it outlives this window: FormatSummaryTree stores the shown table name here and
	/// RefreshTables of a later FormSummary selects the same entry again.
	/// </summary>
	private static string selectedTableName;

	private const string LocationKey = "Location";

	private const string SizeKey = "Size";

	private const string MaximizedKey = "Maximized";

	/// <summary>
	/// Matches the section name that the registry calls in this class pass as a literal.
	/// </summary>
	internal const string SettingsSection = "Summary";

	private FormMain formMain;

	/// <summary>
	/// Builds and holds the report rows and columns; created in FormSummary_Load, so every handler
	/// that reads it assumes Load has run.
	/// </summary>
	internal SummaryTableBuilder SummaryState;

	/// <summary>
	/// Created in CreateSummaryList rather than InitializeComponent; its Tag holds the name of the
	/// table being shown, which ShowTable, ShowCustomTable, UpdateCommandStates, GetSelectedRow and
	/// ExportToExcel read.
	/// </summary>
	private NTreeList lstSummary;

	/// <summary>
	/// Toolbar filled in CreateToolbar; field names of its commands do not match their actions, so
	/// each command's Click handler in CreateToolbar is the guide to what it does.
	/// </summary>
	private StyledToolbar barOptions;

	private NCommand optionsPopupCommand;

	private NCommand pageCommandOne;

	private NCommand pageCommandTwo;

	private NCommand pageCommandThree;

	/// <summary>
	/// Drop-down holding the two export commands; no Click handler of its own.
	/// </summary>
	private NCommand editShapeCommand;

	/// <summary>
	/// Click runs ExportExcel_Click.
	/// </summary>
	private NCommand flagCommand;

	/// <summary>
	/// Click runs ExportReport_Click.
	/// </summary>
	private NCommand zoomInCommand;

	private NCommand zoomOutCommand;

	/// <summary>
	/// Click runs DeleteTable_Click; its text is also reused for the custom-table context menu.
	/// </summary>
	private NCommand fitCommand;

	/// <summary>
	/// Click runs EditTable_Click; enabled only while exactly one custom table is selected.
	/// </summary>
	private NCommand clearSelectionCommand;

	/// <summary>
	/// Floating bar centred over the tree by FormSummary_Resize and shown by ShowTable when a
	/// built-in table has no rows; its single label command runs AddRows_Click.
	/// </summary>
	private StyledToolbar emptyTableBar;

	private NCommand selectAllCommand;

	private NCommand panLeftCommand;

	private NCommand panRightCommand;

	/// <summary>
	/// panDownCommand, panRightCommand, panUpCommand and gridCommand live only in the row context
	/// menu and run MoveTop, MoveUp, MoveDown and MoveBottom respectively.
	/// </summary>
	private NCommand panUpCommand;

	private NCommand panDownCommand;

	private NCommand gridCommand;

	/// <summary>
	/// Checked state decides whether the difference column is shown, copied and exported;
	/// ShowDifference_Click lets it stay checked only with exactly two scenarios.
	/// </summary>
	private NCommand onePanelCommand;

	/// <summary>
	/// Checked state is passed to the scenario popup; ToggleScenarioChecked flips it.
	/// </summary>
	private NCommand twoPanelCommand;

	/// <summary>
	/// One display name per object type; an index into this array is the Entry.Column value for
	/// that type, so Array.IndexOf on a table name gives the column used to match entries.
	/// </summary>
	internal string[] BuiltInTableNames;

	/// <summary>
	/// Both context menus are built lazily on first right-click and disposed in
	/// FormSummary_FormClosing.
	/// </summary>
	private TimedContextMenu summaryContextMenu;

	private TimedContextMenu tablesContextMenu;

	/// <summary>
	/// Placeholder laid over the custom-table list while no custom tables exist; clicking its
	/// single item opens the add-table dialog.
	/// </summary>
	private NGalleryPanel noTablesPanel;

	private IContainer components;

	/// <summary>
	/// Side bar whose upper list holds the built-in tables and whose lower list holds the custom
	/// tables.
	/// </summary>
	private SideBar lstTables;

	private ToolbarDecorator toolbarDecorator;

	/// <summary>
	/// InitializeComponent must run first because CreateToolbar and HelpButton.AttachTo use
	/// toolbarDecorator, which it creates; the tree list and SummaryState are not built until Load.
	/// </summary>
	public FormSummary(FormMain mainForm)
	{
		this.InitializeComponent();
		base.Text = Localizer2.GetLocalizedString("1601");
		base.Owner = mainForm;
		this.formMain = mainForm;
		this.BuiltInTableNames = FormSummary.BuildTableNames();
		this.CreateToolbar();
		global::HelpButton.AttachTo(this.toolbarDecorator, 91);
	}
	/// <summary>
	/// Builds one name per entry of AppConstants.ToolbarLabels(), filling each slot from the label
	/// of the same index in AppConstants.DisplayLabels(), optionally wrapped by the localized
	/// format string.
	/// </summary>
	internal static string[] BuildTableNames()
	{
		string[] array = new string[AppConstants.ToolbarLabels().Length];
		string format = Localizer2.GetLocalizedString("18");
		for (int i = 0; i < array.Length; i++)
		{
			// With the format text absent, a table goes by its object type's label.
			array[i] = format.Length > 0 ? string.Format(format, AppConstants.DisplayLabels()[i]) : AppConstants.DisplayLabels()[i];
		}
		return array;
	}
	/// <summary>
	/// Setup order matters: the side-bar lists must exist before CreateSummaryList places the tree
	/// to their right and before CreateNoTablesPanel copies the lower list's bounds, and
	/// SummaryState must exist before BuildSummaryColumns. Any exception is only written to the
	/// console, leaving the window partly built.
	/// </summary>
	private void FormSummary_Load(object sender, EventArgs e)
	{
		try
		{
			base.MinimumSize = new Size(588, 408);
			this.SetupTableLists();
			this.CreateSummaryList();
			this.CreateNoTablesPanel();
			// With KeyPreview on, key presses reach FormSummary_KeyDown even when a child control
			// has focus, so Escape closes the window from anywhere.
			base.KeyPreview = true;
			this.KeyDown += new KeyEventHandler(this.FormSummary_KeyDown);
			NUIManager.ApplyPalette(this);
			this.BackColor = NUIManager.Palette.Control;
			// Kept hidden until FormSummary_Shown so the tree is not painted before its rows are
			// loaded.
			this.lstSummary.Visible = false;
			this.SummaryState = new SummaryTableBuilder();
			this.BuildSummaryColumns();
			this.RestoreWindowPlacement();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}
	/// <summary>
	/// SummaryState writes any problems into the builder while building the report; they are shown
	/// in one message after the columns are created, and nothing is shown when the builder stays
	/// empty.
	/// </summary>
	private void BuildSummaryColumns()
	{
		StringBuilder stringBuilder = new StringBuilder();
		this.SummaryState.BuildReport(stringBuilder);
		this.SummaryState.FillTreeColumns(this.lstSummary);
		if (stringBuilder.Length > 0)
		{
			FormMessage.ShowTextWithIcon(stringBuilder.ToString(), MessageBoxIcon.Hand);
		}
	}
	/// <summary>
	/// Places the side bar below the toolbar and wires selection and mouse events of both lists;
	/// the custom list is hidden when there are no custom tables so the placeholder panel can take
	/// its place.
	/// </summary>
	private void SetupTableLists()
	{
		this.lstTables.Location = new Point(6, this.toolbarDecorator.Height);
		this.lstTables.GetUpButton().Text = Localizer2.GetLocalizedString("1607");
		this.lstTables.GetDownButton().Text = Localizer2.GetLocalizedString("1608");
		this.lstTables.GetUpList().ItemSelectionChanged += new NGalleryItemSelectionChangedEventHandler(this.OnBuiltInTableSelected);
		this.lstTables.GetDownList().ItemSelectionChanged += new NGalleryItemSelectionChangedEventHandler(this.OnCustomTableSelected);
		this.lstTables.GetUpList().MouseDown += new MouseEventHandler(this.OnGalleryMouseDown);
		this.lstTables.GetDownList().MouseDown += new MouseEventHandler(this.OnGalleryMouseDown);
		this.lstTables.GetDownList().MouseUp += new MouseEventHandler(this.OnCustomTablesMouseUp);
		this.lstTables.GetDownList().Visible = (this.formMain.gclass1_0.SummaryFilterGroups.Count > 0);
	}
	/// <summary>
	/// The placeholder is a sibling of the lower list inside the same panel, at the list's
	/// location, with the panel height minus the lower button's height so it does not cover that
	/// button.
	/// </summary>
	private void CreateNoTablesPanel()
	{
		NUIPanel nUIPanel = (NUIPanel)this.lstTables.GetDownList().Parent;
		this.noTablesPanel = new NGalleryPanel();
		this.noTablesPanel.Location = this.lstTables.GetDownList().Location;
		this.noTablesPanel.Size = new Size(this.lstTables.GetDownList().Width, nUIPanel.Height - this.lstTables.GetDownButton().Height);
		this.noTablesPanel.ItemSize = this.lstTables.GetDownList().ItemSize;
		this.noTablesPanel.ShadowInfo.Draw = false;
		this.noTablesPanel.StrokeInfo.Draw = false;
		this.noTablesPanel.VScrollVisibility = ScrollVisibility.Never;
		this.noTablesPanel.ItemLayout = GalleryPanelLayout.ListText;
		this.noTablesPanel.FillInfo.Draw = true;
		this.noTablesPanel.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.SolidColor;
		NGalleryItem nGalleryItem = new NGalleryItem();
		nGalleryItem.Label.Text = Localizer2.GetLocalizedString("1609");
		this.noTablesPanel.Items.Add(nGalleryItem);
		this.noTablesPanel.ItemClick += new NGalleryItemEventHandler(this.NoTablesPanel_ItemClick);
		nUIPanel.Controls.Add(this.noTablesPanel);
		// Exactly one of the custom list and this panel is visible; DeleteTable_Click,
		// AddTable_Click and FillCustomTableList keep that in step with the count of custom
		// tables.
		this.noTablesPanel.Visible = (this.formMain.gclass1_0.SummaryFilterGroups.Count == 0);
		nUIPanel.SizeChanged += new EventHandler(this.OnTablesPanelSizeChanged);
	}
	/// <summary>
	/// The tree starts to the right of the side bar with an 8-pixel gap and below the toolbar; its
	/// final width and height come from FormSummary_Resize.
	/// </summary>
	private void CreateSummaryList()
	{
		this.lstSummary = new NTreeList();
		this.Controls.Add(this.lstSummary);
		this.lstSummary.Name = "lstSummary";
		this.lstSummary.RowHeaderWidth = AppHelpers.ScaleHorizontal(8);
		this.lstSummary.Size = new Size(381, 331);
		this.lstSummary.TabIndex = 1;
		AppHelpers.ScaleTreeListHeaders(this.lstSummary, this.lstSummary.ColumnHeaderHeight);
		this.lstSummary.ShowRowHeader = false;
		this.lstSummary.DefaultColumnHeaderContextMenu = false;
		this.lstSummary.SortedColumnFillInfo.Draw = false;
		this.lstSummary.BoxVisibility = TreeViewAdornerVisibility.None;
		this.lstSummary.MouseUp += new MouseEventHandler(this.lstSummary_MouseUp);
		this.lstSummary.MouseDown += new MouseEventHandler(this.lstSummary_MouseDown);
		NTreeListGridInfo gridInfo = this.lstSummary.GridInfo;
		gridInfo.HLineStyle = TreeListGridLineHStyle.Dotted;
		gridInfo.VLineStyle = TreeListGridLineVStyle.Solid;
		this.lstSummary.GridInfo = gridInfo;
		this.lstSummary.Location = new Point(this.lstTables.Width + 8, this.toolbarDecorator.Height);
	}
	/// <summary>
	/// Keeps the placeholder as tall as its parent panel minus the lower button; a zero or negative
	/// height, seen while the panel collapses, is ignored.
	/// </summary>
	private void OnTablesPanelSizeChanged(object sender, EventArgs e)
	{
		int num = ((NUIPanel)this.lstTables.GetDownList().Parent).Height - this.lstTables.GetDownButton().Height;
		if (num > 0 && this.noTablesPanel != null)
		{
			this.noTablesPanel.Size = new Size(this.lstTables.GetDownList().Width, num);
		}
	}
	/// <summary>
	/// Reuses the add-table handler; null arguments are fine because AddTable_Click reads neither.
	/// </summary>
	private void NoTablesPanel_ItemClick(object sender, NGalleryItemEventArgs e)
	{
		this.AddTable_Click(null, null);
	}
	/// <summary>
	/// Right-click menu of the custom-table list, built once with add, delete and edit commands
	/// whose texts come from the matching toolbar commands.
	/// </summary>
	private void OnCustomTablesMouseUp(object sender, MouseEventArgs e)
	{
		if (e.Button != MouseButtons.Right)
		{
			return;
		}
		if (this.tablesContextMenu == null)
		{
			this.tablesContextMenu = new TimedContextMenu();
			NCommand nCommand = new NCommand();
			nCommand.Properties.Text = this.zoomOutCommand.Properties.Text;
			nCommand.Properties.ImageInfo.Image = Resources.addTable16;
			nCommand.Click += new CommandEventHandler(this.AddTable_Click);
			this.tablesContextMenu.Commands.Add(nCommand);
			nCommand = new NCommand();
			nCommand.Properties.Text = this.fitCommand.Properties.Text;
			nCommand.Properties.ImageInfo.Image = Resources.deleteTable16;
			nCommand.Click += new CommandEventHandler(this.DeleteTable_Click);
			this.tablesContextMenu.Commands.Add(nCommand);
			nCommand = new NCommand();
			nCommand.Properties.Text = this.clearSelectionCommand.Properties.Text;
			nCommand.Properties.ImageInfo.Image = Resources.editTable16;
			nCommand.Click += new CommandEventHandler(this.EditTable_Click);
			this.tablesContextMenu.Commands.Add(nCommand);
		}
		// Delete and edit, at indexes 1 and 2, apply to a single table, so both are enabled only
		// when exactly one custom table is selected.
		if (this.tablesContextMenu.Commands.Count == 3)
		{
			this.tablesContextMenu.Commands[1].Enabled = (this.lstTables.GetDownList().SelectedItems != null && this.lstTables.GetDownList().SelectedItems.Length == 1);
			this.tablesContextMenu.Commands[2].Enabled = this.tablesContextMenu.Commands[1].Enabled;
		}
		this.tablesContextMenu.Show(Control.MousePosition);
	}
	/// <summary>
	/// Selects the row under the cursor before the command states are recomputed, so a right-click
	/// acts on the clicked row and not on an older selection.
	/// </summary>
	private void lstSummary_MouseDown(object sender, MouseEventArgs e)
	{
		NLightUIItem nLightUIItem = this.lstSummary.ItemFromPoint(new NPoint(e.X, e.Y));
		if (nLightUIItem != null)
		{
			nLightUIItem.Selected = true;
		}
		this.UpdateCommandStates();
	}
	/// <summary>
	/// Row context menu: the four move commands, then add rows and remove rows; built on first use
	/// and reused afterwards.
	/// </summary>
	private void lstSummary_MouseUp(object sender, MouseEventArgs e)
	{
		if (e.Button != MouseButtons.Right)
		{
			return;
		}
		if (this.summaryContextMenu == null)
		{
			this.summaryContextMenu = new TimedContextMenu();
			this.summaryContextMenu.Commands.Add(this.panDownCommand);
			this.summaryContextMenu.Commands.Add(this.panRightCommand);
			this.summaryContextMenu.Commands.Add(this.panUpCommand);
			this.summaryContextMenu.Commands.Add(this.gridCommand);
			NCommand nCommand = new NCommand();
			nCommand.Properties.Text = this.pageCommandOne.Properties.Text;
			nCommand.Properties.ImageInfo.Image = Resources._16_addShape;
			nCommand.Properties.BeginGroup = true;
			nCommand.Click += new CommandEventHandler(this.AddRows_Click);
			this.summaryContextMenu.Commands.Add(nCommand);
			nCommand = new NCommand();
			nCommand.Properties.ImageInfo.Image = Resources._16_remove;
			nCommand.Properties.Text = this.pageCommandTwo.Properties.Text;
			nCommand.Click += new CommandEventHandler(this.RemoveRows_Click);
			this.summaryContextMenu.Commands.Add(nCommand);
		}
		if (this.summaryContextMenu.Commands.Count > 0)
		{
			// The last command is the remove-rows item, which follows the toolbar remove command's
			// enabled state.
			this.summaryContextMenu.Commands[this.summaryContextMenu.Commands.Count - 1].Enabled = this.pageCommandTwo.Enabled;
		}
		string tableName;
		NTreeListNode parentNode;
		// GetSelectedRow returns a row only when a built-in table is shown, exactly one node is
		// selected and that node has a parent, so here num always becomes the sibling count.
		// Example: with 3 siblings and the row at index 0, move up and move to top are disabled
		// while move down and move to bottom are enabled; a single sibling disables all four.
		NTreeListNode nTreeListNode = this.GetSelectedRow(out parentNode, out tableName);
		bool canMoveUp = false;
		bool canMoveDown = false;
		if (nTreeListNode != null)
		{
			int num = nTreeListNode.Index;
			NTreeListNode nTreeListNode2 = nTreeListNode.Parent as NTreeListNode;
			if (nTreeListNode2 != null)
			{
				num = nTreeListNode2.Nodes.Count;
			}
			if (num > 1)
			{
				canMoveUp = (nTreeListNode.Index > 0);
				canMoveDown = (nTreeListNode.Index < num - 1);
			}
		}
		this.panDownCommand.Enabled = canMoveUp;
		this.panRightCommand.Enabled = canMoveUp;
		this.panUpCommand.Enabled = canMoveDown;
		this.gridCommand.Enabled = canMoveDown;
		this.summaryContextMenu.Show(Control.MousePosition);
	}
	/// <summary>
	/// Right-click on either side-bar list selects the item under the cursor, which raises
	/// ItemSelectionChanged and so shows that table before any context menu opens.
	/// </summary>
	private void OnGalleryMouseDown(object sender, MouseEventArgs e)
	{
		NGalleryPanel nGalleryPanel = sender as NGalleryPanel;
		if (nGalleryPanel != null && e.Button == MouseButtons.Right)
		{
			NGalleryItem nGalleryItem = nGalleryPanel.ItemFromPoint(new NPoint(e.X, e.Y));
			if (nGalleryItem != null)
			{
				nGalleryItem.Selected = true;
			}
		}
	}
	private void FormSummary_KeyDown(object sender, KeyEventArgs e)
	{
		if (e.KeyCode == Keys.Escape)
		{
			this.Close();
		}
	}
	/// <summary>
	/// Resize fires before Load has created lstSummary, hence the null check. Layout keeps a
	/// 6-pixel margin on the right and bottom; example: with a 784 by 510 client area and the tree
	/// at (218, 40), the tree becomes 560 by 464 and the side bar 464 tall. The empty-table bar is
	/// then centred over the tree.
	/// </summary>
	private void FormSummary_Resize(object sender, EventArgs e)
	{
		base.SuspendLayout();
		try
		{
			// A toolbar taller than its decorator would be clipped, so the decorator lays its
			// toolbars out again.
			if (this.toolbarDecorator.Height < this.barOptions.Height)
			{
				this.toolbarDecorator.LayoutToolbars();
			}
			this.toolbarDecorator.Width = this.ClientRectangle.Width;
			if (this.lstSummary == null)
			{
				return;
			}
			if (this.lstSummary.Location.Y < this.toolbarDecorator.Height)
			{
				this.lstSummary.Location = new Point(this.lstSummary.Location.X, this.toolbarDecorator.Height);
			}
			this.lstSummary.Width = this.ClientSize.Width - this.lstSummary.Location.X - 6;
			this.lstSummary.Height = this.ClientSize.Height - this.lstSummary.Location.Y - 6;
			if (this.lstTables.Location.Y < this.toolbarDecorator.Height)
			{
				this.lstTables.Location = new Point(6, this.toolbarDecorator.Height);
			}
			this.lstTables.Height = this.lstSummary.Height;
			this.ResizeColumns();
			int x = (this.lstSummary.Width - this.emptyTableBar.Width) / 2 + this.lstSummary.Location.X;
			int y = (this.lstSummary.Height - this.emptyTableBar.Height) / 2 + this.lstSummary.Location.Y;
			this.emptyTableBar.Location = new Point(x, y);
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		base.ResumeLayout();
	}
	/// <summary>
	/// Column 1 gets a fixed 290 scaled pixels and the rest of the width, less 4 pixels and a
	/// scroll bar width when rows overflow, is shared among the scenario columns. Example at scale
	/// 1: width 1000 with 3 scenarios gives (1000 - 290 - 4) / 3 = 235 each; with the difference
	/// column shown, 100 is taken first. Each share is at least 60 scaled pixels.
	/// </summary>
	private void ResizeColumns()
	{
		if (this.lstSummary.Columns.Count == 0)
		{
			return;
		}
		int firstColumnWidth = AppHelpers.ScaleHorizontal(290);
		this.lstSummary.Columns[1].Width = firstColumnWidth;
		int scenarioColumns;
		// With no scenarios the width is still divided by 1, so there is no division by zero.
		if (this.SummaryState.ScenarioCount() > 0)
		{
			scenarioColumns = this.SummaryState.ScenarioCount();
		}
		else
		{
			scenarioColumns = 1;
		}
		int remainingWidth = this.lstSummary.Width - firstColumnWidth - 4;
		if (this.lstSummary.ScrollSize.Height >= this.lstSummary.Size.Height)
		{
			remainingWidth -= SystemInformation.VerticalScrollBarWidth;
		}
		if (this.SummaryState.HasTwoScenarios && this.onePanelCommand.Checked)
		{
			this.lstSummary.Columns[this.SummaryState.PercentColumnIndex].Width = AppHelpers.ScaleHorizontal(100);
			remainingWidth = (remainingWidth - AppHelpers.ScaleHorizontal(100)) / scenarioColumns;
		}
		else
		{
			remainingWidth /= scenarioColumns;
		}
		// Automatic sizing is turned off so the widths set below are not recomputed by the
		// control.
		this.lstSummary.AutoSizeColumns = false;
		scenarioColumns = AppHelpers.ScaleHorizontal(60);
		if (remainingWidth < scenarioColumns)
		{
			remainingWidth = scenarioColumns;
		}
		// Variables are reused here: the local now holds the loop index, and the widths go to
		// columns 3 through Count - 2, leaving columns 0, 1, 2 and the last column as they are.
		firstColumnWidth = 3;
		while (firstColumnWidth < this.lstSummary.Columns.Count - 1)
		{
			this.lstSummary.Columns[firstColumnWidth].Width = remainingWidth;
			firstColumnWidth++;
		}
	}
	/// <summary>
	/// Placement is saved only when the window is larger than 100 by 100; location and size only in
	/// the normal state, so a maximized window keeps the last normal bounds plus the maximized
	/// flag. Any failure is shown in an error dialog rather than blocking the close.
	/// </summary>
	private void FormSummary_FormClosing(object sender, FormClosingEventArgs e)
	{
		try
		{
			base.Owner = null;
			AppHelpers.DisposeContextMenu(this.summaryContextMenu);
			if (base.Width > 100 && base.Height > 100)
			{
				if (base.WindowState == FormWindowState.Normal)
				{
					string value = this.Location.X.ToString() + "," + this.Location.Y;
					AppHelpers.WriteRegistryString(null, "Summary", "Location", value);
					value = this.Width + "," + this.Height;
					AppHelpers.WriteRegistryString(null, "Summary", "Size", value);
				}
				AppHelpers.WriteRegistryObject(null, "Summary", "Maximized", this.WindowState == FormWindowState.Maximized);
			}
			// Saves the side bar's own state; RefreshTables restores it through LoadState.
			this.lstTables.SaveState();
			AppHelpers.DisposeContextMenu(this.tablesContextMenu);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// Starts with 800 by 600 centred on the primary screen's working area, e.g. (1920 - 800) / 2 =
	/// 560 and (1040 - 600) / 2 = 220 for a 1920 by 1040 area. A saved size is used only if both
	/// parts exceed 100, and the saved or centred bounds are applied only when they meet a screen's
	/// working area, so a window left on a removed monitor keeps its default placement.
	/// </summary>
	private void RestoreWindowPlacement()
	{
		try
		{
			char[] separator = new char[]
			{
				','
			};
			string @string = AppHelpers.ReadRegistryString(null, "Summary", "Size", "");
			int width;
			int height;
			Size size = new Size(800, 600);
			if (!string.IsNullOrEmpty(@string))
			{
				string[] array = @string.Split(separator);
				if (array.Length == 2)
				{
					// A saved value that is not an integer makes Convert.ToInt32 throw; the catch
					// below writes it to the console and the rest of the restore, including the
					// maximized flag, is skipped.
					width = Convert.ToInt32(array[0]);
					height = Convert.ToInt32(array[1]);
					if (width > 100 && height > 100)
					{
						size = new Size(width, height);
					}
				}
			}
			width = (Screen.PrimaryScreen.WorkingArea.Width - size.Width) / 2;
			height = (Screen.PrimaryScreen.WorkingArea.Height - size.Height) / 2;
			Point point = new Point(width, height);
			@string = AppHelpers.ReadRegistryString(null, "Summary", "Location", "");
			if (!string.IsNullOrEmpty(@string))
			{
				string[] array = @string.Split(separator);
				if (array.Length == 2)
				{
					width = Convert.ToInt32(array[0]);
					height = Convert.ToInt32(array[1]);
					point = new Point(width, height);
				}
			}
			Rectangle rect = new Rectangle(point, size);
			Screen screen = Screen.FromRectangle(rect);
			if (screen != null && screen.WorkingArea.IntersectsWith(rect))
			{
				this.Location = point;
				this.Size = size;
			}
			if (AppHelpers.ReadRegistryBool(null, "Summary", "Maximized", false))
			{
				base.WindowState = FormWindowState.Maximized;
			}
			else
			{
				base.WindowState = FormWindowState.Normal;
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}
	/// <summary>
	/// Refresh paints the empty frame first; the tree is shown and its data loaded only after the
	/// window is on screen.
	/// </summary>
	private void FormSummary_Shown(object sender, EventArgs e)
	{
		this.Refresh();
		this.lstSummary.Visible = true;
		this.RefreshTables();
	}
	/// <summary>
	/// Detaches the tree's scroll bars found through GetPrivateFieldValue, if any, and calls the
	/// tree's non-public InitializeDefault through InvokeNonPublicMethod; failures there are
	/// ignored so that the columns and tables are rebuilt in any case.
	/// </summary>
	internal void ResetSummaryTree()
	{
		try
		{
			Type type = typeof(NScrollableControl);
			NVScrollBar nVScrollBar = AppHelpers.GetPrivateFieldValue(this.lstSummary, "", type) as NVScrollBar;
			if (nVScrollBar != null)
			{
				nVScrollBar.Parent.Controls.Remove(nVScrollBar);
			}
			NHScrollBar nHScrollBar = AppHelpers.GetPrivateFieldValue(this.lstSummary, "", type) as NHScrollBar;
			if (nHScrollBar != null)
			{
				nHScrollBar.Parent.Controls.Remove(nHScrollBar);
			}
			AppHelpers.InvokeNonPublicMethod(typeof(NTreeList), this.lstSummary, "InitializeDefault", null, false, null);
		}
		catch
		{
		}
		this.BuildSummaryColumns();
		this.RefreshTables();
	}
	/// <summary>
	/// The window is disabled and shows a wait cursor while the report is rebuilt; the finally
	/// block re-enables it and recomputes the commands even if the rebuild throws.
	/// </summary>
	private void RefreshTables()
	{
		try
		{
			AppHelpers.ShowWaitCursor();
			base.Enabled = false;
			this.SummaryState.RefreshReport(this.lstTables);
			this.FillCustomTableList();
			for (int i = 2; i < this.lstSummary.Columns.Count; i++)
			{
				this.lstSummary.Columns[i].Header.TooltipInfo.ContentText = this.lstSummary.Columns[i].Name;
			}
			// Orders top-level nodes by SummaryState.SectionTitles: the node whose text matches
			// title i, ignoring case and surrounding spaces, is moved to position i.
			for (int i = 0; i < this.SummaryState.SectionTitles.Count; i++)
			{
				for (int j = 0; j < this.lstSummary.Nodes.Count; j++)
				{
					NTreeNode nTreeNode = this.lstSummary.Nodes[j];
					if (AppHelpers.EqualsIgnoreCaseTrimmed(this.SummaryState.SectionTitles[i], nTreeNode.Text))
					{
						this.lstSummary.Nodes.SetIndex(nTreeNode, i);
						break;
					}
				}
			}
			this.lstTables.LoadState();
			// Reselects the table shown last, looking first in the built-in list and then in the
			// custom list; when the name is found in neither, or none was stored, the first
			// built-in table is selected and its list scrolled to the top. Selecting raises
			// ItemSelectionChanged, which loads that table.
			if (!string.IsNullOrEmpty(FormSummary.selectedTableName))
			{
				int index;
				for (index = 0; index < this.lstTables.GetUpList().Items.Count; index++)
				{
					string text = this.lstTables.GetUpList().Items[index].Label.Text;
					if (FormSummary.selectedTableName == text)
					{
						this.lstTables.GetUpList().Items[index].Selected = true;
						break;
					}
				}
				if (index >= this.lstTables.GetUpList().Items.Count)
				{
					for (index = 0; index < this.lstTables.GetDownList().Items.Count; index++)
					{
						string text = this.lstTables.GetDownList().Items[index].Label.Text;
						if (FormSummary.selectedTableName == text)
						{
							this.lstTables.GetDownList().Items[index].Selected = true;
							break;
						}
					}
					if (index >= this.lstTables.GetDownList().Items.Count)
					{
						this.lstTables.GetUpList().Items[0].Selected = true;
						this.lstTables.GetUpList().ScrollAmount = new NSize(0, 0);
					}
				}
			}
			else
			{
				this.lstTables.GetUpList().Items[0].Selected = true;
				this.lstTables.GetUpList().ScrollAmount = new NSize(0, 0);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			AppHelpers.ResetCursor();
			base.Enabled = true;
			this.UpdateCommandStates();
		}
		// Runs the resize logic once more so column widths and the empty-table bar fit the freshly
		// loaded data.
		this.FormSummary_Resize(null, null);
	}
	/// <summary>
	/// Called after SummaryState has filled the rows: hides column 0 after sorting on it in
	/// descending order, groups the rows by the "Type" column, then renames and orders the group
	/// nodes. Errors are written to the console; the finally block always restores the cursor.
	/// </summary>
	private void FormatSummaryTree()
	{
		try
		{
			AppHelpers.ShowWaitCursor();
			string text = this.lstSummary.Tag as string;
			if (text != null)
			{
				// Remembers the shown table for the next RefreshTables, including in a later
				// FormSummary.
				FormSummary.selectedTableName = text;
			}
			this.lstSummary.Visible = true;
			this.emptyTableBar.Visible = false;
			this.lstSummary.ColumnHeaderHeight = LayoutHelpers.RowHeight + 6;
			this.lstSummary.Suspend();
			for (int i = 2; i < this.lstSummary.Columns.Count; i++)
			{
				NTreeListColumn nTreeListColumn = this.lstSummary.Columns[i];
				nTreeListColumn.Header.TooltipInfo.ContentText = this.lstSummary.Columns[i].Name;
			}
			NTreeListColumn nTreeListColumn2 = this.lstSummary.Columns[0];
			this.lstSummary.SortColumn(nTreeListColumn2, TreeListSortMode.Descending);
			nTreeListColumn2.Visible = false;
			nTreeListColumn2 = this.lstSummary.Columns["Type"];
			this.lstSummary.ShowRowHeader = false;
			this.lstSummary.GroupBy(nTreeListColumn2);
			if (this.SummaryState.HasTwoScenarios)
			{
				this.lstSummary.Columns[this.SummaryState.PercentColumnIndex].Visible = this.onePanelCommand.Checked;
			}
			this.ResizeColumns();
			// Group labels keep only the text after the first colon, trimmed; with no colon
			// IndexOf gives -1 and the whole label is kept. A label equal to
			// FormMain.TitleSuffix() is shown as FormMain.StatusLabelPrefix() instead.
			for (int i = 0; i < this.lstSummary.Nodes.Count; i++)
			{
				string nodeLabel = this.lstSummary.Nodes[i].Text;
				nodeLabel = nodeLabel.Substring(nodeLabel.IndexOf(':') + 1);
				nodeLabel = nodeLabel.Trim();
				NTreeNode nTreeNode = this.lstSummary.Nodes[i];
				if (nodeLabel == FormMain.TitleSuffix())
				{
					nodeLabel = FormMain.StatusLabelPrefix();
				}
				nTreeNode.Text = nodeLabel;
			}
			// Maps each group label back to its section name, undoing the TitleSuffix swap above;
			// lookups ignore case.
			Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			for (int i = 0; i < this.lstSummary.Nodes.Count; i++)
			{
				string name = this.lstSummary.Nodes[i].Text;
				if (name == FormMain.StatusLabelPrefix())
				{
					name = FormMain.TitleSuffix();
				}
				dictionary.Add(name, i);
			}
			// Wanted order: section titles first in SummaryState order, then built-in table names
			// in array order, each only if a group of that name exists. Example: groups for one
			// title and two built-in tables end up at positions 0, 1 and 2 in that order.
			List<string> list = new List<string>();
			for (int i = 0; i < this.SummaryState.SectionTitles.Count; i++)
			{
				if (dictionary.ContainsKey(this.SummaryState.SectionTitles[i]))
				{
					list.Add(this.SummaryState.SectionTitles[i]);
				}
			}
			for (int i = 0; i < this.BuiltInTableNames.Length; i++)
			{
				if (dictionary.ContainsKey(this.BuiltInTableNames[i]))
				{
					list.Add(this.BuiltInTableNames[i]);
				}
			}
			for (int i = 0; i < list.Count; i++)
			{
				NTreeNode nTreeNode;
				for (int j = 0; j < this.lstSummary.Nodes.Count; j++)
				{
					nTreeNode = this.lstSummary.Nodes[j];
					if (AppHelpers.EqualsIgnoreCaseTrimmed(list[i], nTreeNode.Text))
					{
						this.lstSummary.Nodes.SetIndex(nTreeNode, i);
						break;
					}
				}
			}
			// Resume(true) applies the changes made while the tree was suspended; ExpandAll then
			// opens every group.
			this.lstSummary.Resume(true);
			this.lstSummary.ExpandAll();
			return;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
			return;
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}
	/// <summary>
	/// Copies the shown table to the clipboard as tab-separated text: one scenario header line,
	/// then for each group a blank line, the group name and the rows appended by SummaryState. When
	/// the realtime run manager's method_0 returns true, its ShowHelp is called and nothing is
	/// copied.
	/// </summary>
	private void Copy_Click(object sender, CommandEventArgs e)
	{
		StringBuilder stringBuilder = new StringBuilder();
		bool headerPerSection = false;
		try
		{
			if (this.formMain.GetRealtimeRunManager().method_0())
			{
				this.formMain.GetRealtimeRunManager().ShowHelp();
			}
			else
			{
				string text;
				List<string> list = new List<string>();
				// Group names go back through the TitleSuffix swap because SummaryState looks
				// sections up by their original names.
				foreach (object obj in this.lstSummary.Nodes)
				{
					string name = ((NTreeListNode)obj).Text;
					if (name == FormMain.StatusLabelPrefix())
					{
						name = FormMain.TitleSuffix();
					}
					list.Add(name);
				}
				if (!headerPerSection)
				{
					text = this.SummaryState.GetScenarioHeaderLine();
					// The difference column header is added only while the difference column is
					// switched on and two scenarios are loaded, matching what the tree shows.
					if (this.SummaryState.HasTwoScenarios && this.onePanelCommand.Checked)
					{
						text = text + "\t" + this.lstSummary.Columns[this.SummaryState.PercentColumnIndex].Header.Text;
					}
					stringBuilder.AppendLine(text);
				}
				for (int i = 0; i < list.Count; i++)
				{
					stringBuilder.AppendLine();
					stringBuilder.AppendLine(list[i]);
					if (headerPerSection)
					{
						text = this.SummaryState.GetScenarioHeaderLine();
						if (this.SummaryState.HasTwoScenarios && this.onePanelCommand.Checked)
						{
							text = text + "\t" + this.lstSummary.Columns[this.SummaryState.PercentColumnIndex].Header.Text;
						}
						stringBuilder.AppendLine(text);
					}
					this.SummaryState.AppendReportText(stringBuilder, list[i], false);
				}
				text = stringBuilder.ToString();
				Clipboard.SetText(text);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// Same text as Copy_Click, with a heading line from BuildCopyrightLine and the project name,
	/// and rows appended with the final argument true; the result goes to formMain.WriteLogMessage
	/// under the chosen title rather than to the clipboard.
	/// </summary>
	private void ExportReport_Click(object sender, CommandEventArgs e)
	{
		StringBuilder stringBuilder = new StringBuilder();
		bool headerPerSection = false;
		try
		{
			if (this.formMain.GetRealtimeRunManager().method_0())
			{
				this.formMain.GetRealtimeRunManager().ShowHelp();
			}
			else
			{
				List<string> list = new List<string>();
				foreach (object obj in this.lstSummary.Nodes)
				{
					string name = ((NTreeListNode)obj).Text;
					if (name == FormMain.StatusLabelPrefix())
					{
						name = FormMain.TitleSuffix();
					}
					list.Add(name);
				}
				bool showDifference = this.SummaryState.HasTwoScenarios && this.onePanelCommand.Checked;
				string title;
				// The title string depends on whether more than one scenario is loaded.
				if (this.SummaryState.ScenarioCount() > 1)
				{
					title = Localizer2.GetLocalizedString("1617");
				}
				else
				{
					title = Localizer2.GetLocalizedString("1618");
				}
				stringBuilder.AppendLine(AppHelpers.BuildCopyrightLine(title, this.formMain.gclass1_0.ProjectName));
				string text;
				if (!headerPerSection)
				{
					text = this.SummaryState.GetScenarioHeaderLine();
					if (showDifference)
					{
						text = text + "\t" + this.lstSummary.Columns[this.SummaryState.PercentColumnIndex].Header.Text;
					}
					stringBuilder.AppendLine(text);
				}
				for (int i = 0; i < list.Count; i++)
				{
					stringBuilder.AppendLine();
					stringBuilder.AppendLine(list[i]);
					if (headerPerSection)
					{
						text = this.SummaryState.GetFormattedHeaderLine();
						if (this.SummaryState.HasTwoScenarios && this.onePanelCommand.Checked)
						{
							text = text + "\t" + this.lstSummary.Columns[this.SummaryState.PercentColumnIndex].Header.Text;
						}
						stringBuilder.AppendLine(text);
					}
					this.SummaryState.AppendReportText(stringBuilder, list[i], true);
				}
				text = stringBuilder.ToString();
				this.formMain.WriteLogMessage(text, title);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// Lets SummaryState put its rows into the tree and then regroups and reorders them.
	/// </summary>
	private void ShowSummaryRows()
	{
		this.SummaryState.FillTreeRows(this.lstSummary);
		this.FormatSummaryTree();
	}
	/// <summary>
	/// Remove rows needs a built-in table shown in the tree plus at least one selected node; delete
	/// and edit table need exactly one selected custom table; copy and the export drop-down need at
	/// least one node in the tree.
	/// </summary>
	private void UpdateCommandStates()
	{
		bool enabled = false;
		string text = this.lstSummary.Tag as string;
		if (text != null && this.lstSummary.SelectedNodes != null && this.lstSummary.SelectedNodes.Length != 0)
		{
			string a = text;
			int i = 0;
			while (i < this.BuiltInTableNames.Length)
			{
				if (!(a == this.BuiltInTableNames[i]))
				{
					i++;
				}
				else
				{
					enabled = true;
					break;
				}
			}
		}
		this.pageCommandTwo.Enabled = enabled;
		bool enabled2 = this.lstTables.GetDownList().SelectedItems != null && this.lstTables.GetDownList().SelectedItems.Length == 1;
		this.fitCommand.Enabled = enabled2;
		this.clearSelectionCommand.Enabled = enabled2;
		this.pageCommandThree.Enabled = (this.lstSummary.Nodes != null && this.lstSummary.Nodes.Count > 0);
		this.editShapeCommand.Enabled = this.pageCommandThree.Enabled;
	}
	/// <summary>
	/// Shows a custom table: SummaryState.MarkInflowRows returns how many rows belong to it; with
	/// none the tree is cleared instead of being left with another table's rows. The Tag is set
	/// either way so later commands know which table is shown.
	/// </summary>
	private void ShowCustomTable(PageCache table)
	{
		if (table == null)
		{
			return;
		}
		try
		{
			int num = this.SummaryState.MarkInflowRows(table);
			this.lstSummary.Visible = true;
			this.emptyTableBar.Visible = false;
			this.lstSummary.Tag = table.Name;
			if (num > 0)
			{
				this.ShowSummaryRows();
			}
			else
			{
				this.lstSummary.Nodes.Clear();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// Builds the main toolbar in visual order, two drop-downs (the options menu with import and
	/// the difference toggle, and the export menu with workbook and report export) and the floating
	/// empty-table bar. The four move commands are created last and are not placed on any toolbar;
	/// lstSummary_MouseUp adds them to the row context menu.
	/// </summary>
	private void CreateToolbar()
	{
		this.barOptions = new StyledToolbar();
		this.barOptions.Dock = DockStyle.Left;
		this.barOptions.HasGripper = false;
		this.barOptions.Location = new Point(0, 0);
		this.barOptions.Name = "barOptions";
		this.optionsPopupCommand = new NCommand();
		this.optionsPopupCommand.Properties.MenuOptions.Shadow = false;
		this.optionsPopupCommand.Properties.DropDownBehavior = DropDownBehavior.AsSiblingMenu;
		this.optionsPopupCommand.Properties.ImageInfo.DrawMode = ImageDrawMode.ContrastedImageWithCenteredArrow;
		this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("1619");
		this.optionsPopupCommand.Properties.ShowArrowStyle = ShowArrowStyle.ArrowOnly;
		this.optionsPopupCommand.Properties.TooltipHeading = false;
		this.optionsPopupCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.optionsPopupCommand.Properties.Text) + Localizer2.GetLocalizedString("1620");
		this.barOptions.Commands.Add(this.optionsPopupCommand);
		this.pageCommandOne = new NCommand();
		this.pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("1621");
		this.pageCommandOne.Properties.TooltipHeading = false;
		this.pageCommandOne.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.pageCommandOne.Properties.Text) + Localizer2.GetLocalizedString("1622");
		this.pageCommandOne.Click += new CommandEventHandler(this.AddRows_Click);
		this.barOptions.Commands.Add(this.pageCommandOne);
		this.pageCommandTwo = new NCommand();
		this.pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("1623");
		this.pageCommandTwo.Properties.TooltipHeading = false;
		this.pageCommandTwo.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.pageCommandTwo.Properties.Text) + Localizer2.GetLocalizedString("1624");
		this.pageCommandTwo.Click += new CommandEventHandler(this.RemoveRows_Click);
		this.barOptions.Commands.Add(this.pageCommandTwo);
		this.zoomOutCommand = new NCommand();
		this.zoomOutCommand.Properties.Text = Localizer2.GetLocalizedString("1625");
		this.zoomOutCommand.Properties.TooltipHeading = false;
		this.zoomOutCommand.Properties.BeginGroup = true;
		this.zoomOutCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.zoomOutCommand.Properties.Text) + Localizer2.GetLocalizedString("1626");
		this.zoomOutCommand.Click += new CommandEventHandler(this.AddTable_Click);
		this.barOptions.Commands.Add(this.zoomOutCommand);
		this.fitCommand = new NCommand();
		this.fitCommand.Properties.Text = Localizer2.GetLocalizedString("1627");
		this.fitCommand.Properties.TooltipHeading = false;
		this.fitCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.fitCommand.Properties.Text) + Localizer2.GetLocalizedString("1628");
		this.fitCommand.Click += new CommandEventHandler(this.DeleteTable_Click);
		this.barOptions.Commands.Add(this.fitCommand);
		this.clearSelectionCommand = new NCommand();
		this.clearSelectionCommand.Properties.Text = Localizer2.GetLocalizedString("1629");
		this.clearSelectionCommand.Properties.TooltipHeading = false;
		this.clearSelectionCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.clearSelectionCommand.Properties.Text) + Localizer2.GetLocalizedString("1630");
		this.clearSelectionCommand.Click += new CommandEventHandler(this.EditTable_Click);
		this.barOptions.Commands.Add(this.clearSelectionCommand);
		this.pageCommandThree = new NCommand();
		this.pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("1631");
		this.pageCommandThree.Properties.BeginGroup = true;
		this.pageCommandThree.Properties.TooltipHeading = false;
		this.pageCommandThree.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.pageCommandThree.Properties.Text) + Localizer2.GetLocalizedString("1632");
		this.pageCommandThree.Click += new CommandEventHandler(this.Copy_Click);
		this.barOptions.Commands.Add(this.pageCommandThree);
		this.editShapeCommand = new NCommand();
		this.editShapeCommand.Properties.MenuOptions.Shadow = false;
		this.editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("165");
		this.editShapeCommand.Properties.TooltipHeading = false;
		this.editShapeCommand.Properties.ShowArrowStyle = ShowArrowStyle.ArrowOnly;
		this.editShapeCommand.Properties.DropDownBehavior = DropDownBehavior.AsSiblingMenu;
		this.editShapeCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.editShapeCommand.Properties.Text) + Localizer2.GetLocalizedString("1633");
		this.barOptions.Commands.Add(this.editShapeCommand);
		this.twoPanelCommand = new NCommand();
		this.twoPanelCommand.Properties.TooltipHeading = false;
		this.twoPanelCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", GigaChart.SectionLabelA()) + GigaChart.SectionLabelB();
		this.twoPanelCommand.Click += new CommandEventHandler(this.Scenarios_Click);
		this.barOptions.Commands.Add(this.twoPanelCommand);
		this.flagCommand = new NCommand();
		this.flagCommand.Properties.Text = Localizer2.GetLocalizedString("1634");
		this.flagCommand.Click += new CommandEventHandler(this.ExportExcel_Click);
		this.editShapeCommand.Commands.Add(this.flagCommand);
		this.zoomInCommand = new NCommand();
		this.zoomInCommand.Properties.Text = Localizer2.GetLocalizedString("1635") + "...";
		this.zoomInCommand.Click += new CommandEventHandler(this.ExportReport_Click);
		this.editShapeCommand.Commands.Add(this.zoomInCommand);
		this.emptyTableBar = new StyledToolbar();
		this.emptyTableBar.BackgroundType = BackgroundType.Picture;
		this.emptyTableBar.HasGripper = false;
		this.panLeftCommand = new NCommand();
		this.panLeftCommand.Properties.Style = CommandStyle.Label;
		this.panLeftCommand.Properties.Text = Localizer2.GetLocalizedString("1636");
		this.panLeftCommand.Properties.TooltipHeading = false;
		this.panLeftCommand.Properties.TooltipText = this.pageCommandOne.Properties.TooltipText;
		this.panLeftCommand.Click += new CommandEventHandler(this.AddRows_Click);
		this.emptyTableBar.Commands.Add(this.panLeftCommand);
		this.emptyTableBar.Visible = false;
		this.selectAllCommand = new NCommand();
		this.selectAllCommand.Properties.Text = Localizer2.GetLocalizedString("442") + "...";
		this.selectAllCommand.Properties.ImageInfo.Image = Resources._16_import;
		this.selectAllCommand.Click += new CommandEventHandler(this.Import_Click);
		this.optionsPopupCommand.Commands.Add(this.selectAllCommand);
		this.onePanelCommand = new NCommand();
		this.onePanelCommand.Properties.Text = Localizer2.GetLocalizedString("1638");
		this.onePanelCommand.Properties.BeginGroup = true;
		this.onePanelCommand.Click += new CommandEventHandler(this.ShowDifference_Click);
		this.optionsPopupCommand.Commands.Add(this.onePanelCommand);
		this.toolbarDecorator.Controls.Add(this.barOptions);
		this.Controls.Add(this.emptyTableBar);
		// Large or small images are picked by formMain.tabStrip2.genum4_0; this must come before
		// the decorator height is set because the image size changes the bar's height.
		if (this.formMain.tabStrip2.genum4_0 == FormMain.ExportMode.Alternate)
		{
			this.UseLargeImages();
		}
		else
		{
			this.UseSmallImages();
		}
		// One pixel taller than the bar so it is not clipped; FormSummary_Resize lays the toolbars
		// out again if the decorator ends up shorter.
		this.toolbarDecorator.Height = this.barOptions.Height + 1;
		this.barOptions.Dock = DockStyle.Left;
		this.emptyTableBar.Dock = DockStyle.None;
		this.panDownCommand = new NCommand();
		this.panDownCommand.Properties.Text = Localizer2.GetLocalizedString("1639");
		this.panDownCommand.Click += new CommandEventHandler(this.MoveTop_Click);
		this.panRightCommand = new NCommand();
		this.panRightCommand.Properties.BeginGroup = true;
		this.panRightCommand.Properties.Text = Localizer2.GetLocalizedString("1397");
		this.panRightCommand.Properties.ImageInfo.Image = Resources.moveUp16;
		this.panRightCommand.Click += new CommandEventHandler(this.MoveUp_Click);
		this.panUpCommand = new NCommand();
		this.panUpCommand.Properties.Text = Localizer2.GetLocalizedString("1398");
		this.panUpCommand.Properties.ImageInfo.Image = Resources.moveDown16;
		this.panUpCommand.Click += new CommandEventHandler(this.MoveDown_Click);
		this.gridCommand = new NCommand();
		this.gridCommand.Properties.BeginGroup = true;
		this.gridCommand.Properties.Text = Localizer2.GetLocalizedString("1640");
		this.gridCommand.Click += new CommandEventHandler(this.MoveBottom_Click);
	}
	private void Scenarios_Click(object sender, CommandEventArgs e)
	{
		try
		{
			this.ShowScenarioPopup();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// Does nothing while MyPopup.CanActivate() is false. Otherwise it hosts a ScenarioProperties
	/// control in a popup placed below the toolbar at the scenario button's left edge, passes in
	/// the button's checked state, records the display time in MyPopup.lastClickTime and then
	/// disposes the control and the popup.
	/// </summary>
	private void ShowScenarioPopup()
	{
		if (!MyPopup.CanActivate())
		{
			return;
		}
		NPopup nPopup = this.formMain.CreatePopup(this);
		nPopup.Owner = this;
		ScenarioProperties scenarioProperties = new ScenarioProperties(nPopup, ScenarioFillStyle.Value3, this);
		scenarioProperties.RefreshGrid();
		scenarioProperties.UpdateScenarioButton(this.twoPanelCommand.Checked);
		nPopup.PlacementTarget = this.barOptions;
		nPopup.PlacementInfo.Offset = new NPoint((float)this.twoPanelCommand.VisualState.Bounds.Left, -2f);
		nPopup.HostedControl = scenarioProperties;
		nPopup.Size = new NSize(scenarioProperties.Size);
		// Subscribed before Display so the file check starts once the popup is on screen.
		nPopup.Displayed += new EventHandler(this.OnScenarioPopupDisplayed);
		nPopup.Display();
		MyPopup.lastClickTime = DateTime.Now;
		scenarioProperties.Dispose();
		scenarioProperties = null;
		nPopup.Dispose();
	}
	private void OnScenarioPopupDisplayed(object sender, EventArgs e)
	{
		ScenarioProperties scenarioProperties = ((NPopup)sender).HostedControl as ScenarioProperties;
		if (scenarioProperties != null)
		{
			scenarioProperties.StartFileCheck();
		}
	}
	/// <summary>
	/// Flips the scenario button's checked state, skipped while formMain.gclass1_0 is null;
	/// ShowScenarioPopup passes this state to the popup.
	/// </summary>
	internal void ToggleScenarioChecked()
	{
		if (this.formMain.gclass1_0 == null)
		{
			return;
		}
		this.twoPanelCommand.Checked = !this.twoPanelCommand.Checked;
	}
	/// <summary>
	/// The toggle is applied first and undone with a message when it would be checked while the
	/// scenario count is not 2. With exactly 2 scenarios the percent column is shown or hidden, and
	/// the widths redone, only if its index lies between 1 and the last column.
	/// </summary>
	private void ShowDifference_Click(object sender, CommandEventArgs e)
	{
		this.onePanelCommand.Checked = !this.onePanelCommand.Checked;
		if (this.onePanelCommand.Checked && this.SummaryState.ScenarioCount() != 2)
		{
			this.onePanelCommand.Checked = false;
			FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("1641"), this.SummaryState.ScenarioCount()) + "\r\n\r\n" + Localizer2.GetLocalizedString("1642"), Localizer2.GetLocalizedString("1638"), MessageBoxIcon.Hand);
			return;
		}
		if (this.SummaryState.ScenarioCount() == 2)
		{
			int columnIndex = this.SummaryState.PercentColumnIndex;
			if (columnIndex < this.lstSummary.Columns.Count && columnIndex > 0)
			{
				this.lstSummary.Columns[columnIndex].Visible = this.onePanelCommand.Checked;
				this.ResizeColumns();
			}
		}
	}
	/// <summary>
	/// Imports summary rows and custom tables from another project file; needs a loaded network,
	/// otherwise formMain.ShowErrorNotice is called. Only indexed entries not already present
	/// (IsSameAs) are added. When an entry's ObjectId is not in formMain.shapeNameIndexes for its
	/// column, the user is asked: yes or yes-to-all keep it, while no or no-to-all also strip it
	/// from the imported project's tables so those tables do not refer to it.
	/// </summary>
	private void Import_Click(object sender, CommandEventArgs e)
	{
		if (FormMain.IsNetworkLoaded)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			try
			{
				openFileDialog.Filter = Localizer2.GetLocalizedString("1643");
				openFileDialog.Title = Localizer2.GetLocalizedString("1644");
				DialogResult dialogResult = openFileDialog.ShowDialog();
				// The file name is read before checking the result; any result other than OK
				// leaves without changes, and the finally block disposes the dialog.
				string fileName = openFileDialog.FileName;
				if (dialogResult != DialogResult.OK)
				{
					return;
				}
				bool yesToAll = false;
				bool noToAll = false;
				ProjectFile project = new ProjectFile(fileName, false);
				project.LoadSettings();
				string text = Localizer2.GetLocalizedString("1645");
				for (int i = 0; i < project.SummaryItems.Count; i++)
				{
					Entry entry = project.SummaryItems[i];
					if (!entry.IsIndexed)
					{
						continue;
					}
					int j;
					for (j = 0; j < this.formMain.gclass1_0.SummaryItems.Count; j++)
					{
						if (this.formMain.gclass1_0.SummaryItems[j].IsSameAs(entry))
						{
							break;
						}
					}
					if (j < this.formMain.gclass1_0.SummaryItems.Count)
					{
						continue;
					}
					if (!this.formMain.shapeNameIndexes[entry.Column].Contains(entry.ObjectId))
					{
						if (noToAll)
						{
							this.RemoveEntryFromTables(entry, project);
							continue;
						}
						if (!yesToAll)
						{
							DlgResult dlgResult = FormMessage.ShowTextWithKindAndIcon(string.Format(text, AppConstants.DisplayLabels()[entry.Column], entry.ObjectId), MessageButtons.const_8, MessageBoxIcon.Question);
							if (dlgResult == DlgResult.Yes2All)
							{
								yesToAll = true;
							}
							else if (dlgResult == DlgResult.No)
							{
								this.RemoveEntryFromTables(entry, project);
								continue;
							}
							else if (dlgResult == DlgResult.No2All)
							{
								this.RemoveEntryFromTables(entry, project);
								noToAll = true;
								continue;
							}
						}
					}
					this.formMain.gclass1_0.SummaryItems.Add(entry);
					this.SummaryState.AddLayerObject(entry);
				}
				// Both "to all" answers are reset because the table prompts below are a separate
				// question.
				yesToAll = false;
				noToAll = false;
				text = Localizer2.GetLocalizedString("1302");
				bool tablesAdded = false;
				// Empty imported tables are skipped. A table whose name already exists is replaced
				// only on yes or yes-to-all; no skips that table and no-to-all skips every later
				// clash without asking.
				foreach (PageCache current in project.SummaryFilterGroups.Values)
				{
					if (current.Entries.Count != 0)
					{
						if (this.formMain.gclass1_0.SummaryFilterGroups.ContainsKey(current.Name))
						{
							if (!noToAll)
							{
								if (!yesToAll)
								{
									DlgResult dlgResult = FormMessage.ShowTextWithKindAndIcon(string.Format(text, current.Name), MessageButtons.const_8, MessageBoxIcon.Question);
									if (dlgResult == DlgResult.Yes2All)
									{
										yesToAll = true;
									}
									else if (dlgResult == DlgResult.No)
									{
										continue;
									}
									else if (dlgResult == DlgResult.No2All)
									{
										noToAll = true;
										continue;
									}
								}
								this.formMain.gclass1_0.SummaryFilterGroups.Remove(current.Name);
							}
							else
							{
								continue;
							}
						}
						this.formMain.gclass1_0.SummaryFilterGroups.Add(current.Name, current);
						tablesAdded = true;
					}
				}
				// The custom list is rebuilt only when a table was added, reselecting the
				// previously selected custom table by name if it is still listed, before
				// RequestRefresh is called.
				if (tablesAdded)
				{
					string selectedTable = null;
					if (this.lstTables.GetDownList().SelectedItems != null && this.lstTables.GetDownList().SelectedItems.Length == 1)
					{
						selectedTable = this.lstTables.GetDownList().SelectedItems[0].Label.Text;
					}
					this.FillCustomTableList();
					if (selectedTable != null)
					{
						for (int i = 0; i < this.lstTables.GetDownList().Items.Count; i++)
						{
							if (this.lstTables.GetDownList().Items[i].Label.Text == selectedTable)
							{
								this.lstTables.GetDownList().Items[i].Selected = true;
								break;
							}
						}
					}
					this.formMain.gclass1_0.RequestRefresh();
				}
				return;
			}
			catch (Exception ex)
			{
				AppHelpers.ShowErrorDialog(ex, null);
				return;
			}
			finally
			{
				openFileDialog.Dispose();
			}
		}
		this.formMain.ShowErrorNotice();
	}
	/// <summary>
	/// Removes the first entry matching by IsSameAs from each table of the imported project;
	/// nothing happens when either argument is null.
	/// </summary>
	private void RemoveEntryFromTables(Entry entry, ProjectFile project)
	{
		if (entry != null && project != null)
		{
			foreach (PageCache current in project.SummaryFilterGroups.Values)
			{
				int i;
				for (i = 0; i < current.Entries.Count; i++)
				{
					if (current.Entries[i].IsSameAs(entry))
					{
						break;
					}
				}
				if (i < current.Entries.Count)
				{
					current.Entries.RemoveAt(i);
				}
			}
		}
	}
	/// <summary>
	/// Opens the filter dialog prefilled from the single selected custom table, or with null when
	/// none or several are selected. On OK with a non-empty result, any table of the same name is
	/// replaced, the custom list is rebuilt from all tables and the edited table is selected again,
	/// which reloads it through OnCustomTableSelected.
	/// </summary>
	private void EditTable_Click(object sender, CommandEventArgs e)
	{
		try
		{
			PageCache table = null;
			if (this.lstTables.GetDownList().SelectedItems != null && this.lstTables.GetDownList().SelectedItems.Length == 1)
			{
				string text = this.lstTables.GetDownList().SelectedItems[0].Label.Text;
				if (this.formMain.gclass1_0.SummaryFilterGroups.ContainsKey(text))
				{
					this.formMain.gclass1_0.SummaryFilterGroups.TryGetValue(text, out table);
				}
			}
			FormSummaryFilter formSummaryFilter = new FormSummaryFilter(this.formMain, true, this);
			formSummaryFilter.CopyFilterFrom(table);
			DialogResult dialogResult = formSummaryFilter.ShowDialog();
			table = formSummaryFilter.Filter;
			formSummaryFilter.Dispose();
			if (dialogResult == DialogResult.OK && table != null && table.Entries.Count > 0)
			{
				if (this.formMain.gclass1_0.SummaryFilterGroups.ContainsKey(table.Name))
				{
					this.formMain.gclass1_0.SummaryFilterGroups.Remove(table.Name);
				}
				this.formMain.gclass1_0.SummaryFilterGroups.Add(table.Name, table);
				this.formMain.gclass1_0.RequestRefresh();
				this.lstTables.GetDownList().Items.Clear();
				foreach (PageCache current in this.formMain.gclass1_0.SummaryFilterGroups.Values)
				{
					NGalleryItem nGalleryItem = new NGalleryItem();
					nGalleryItem.Label.Text = current.Name;
					this.lstTables.GetDownList().Items.Add(nGalleryItem);
				}
				for (int i = 0; i < this.lstTables.GetDownList().Items.Count; i++)
				{
					if (this.lstTables.GetDownList().Items[i].Label.Text == table.Name)
					{
						this.lstTables.GetDownList().Items[i].Selected = true;
						break;
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// With no single selection the delete command is only disabled. A list item with no matching
	/// table is removed from the list without asking; otherwise the user must confirm before the
	/// table is removed, its item dropped, RequestRefresh called and the list or placeholder shown
	/// to match the new count.
	/// </summary>
	private void DeleteTable_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (this.lstTables.GetDownList().SelectedItems == null || this.lstTables.GetDownList().SelectedItems.Length != 1)
			{
				this.fitCommand.Enabled = false;
			}
			else
			{
				string text = this.lstTables.GetDownList().SelectedItems[0].Label.Text;
				if (!this.formMain.gclass1_0.SummaryFilterGroups.ContainsKey(text))
				{
					this.RemoveTableItem(this.lstTables.GetDownList().SelectedItems[0]);
				}
				else
				{
					PageCache table;
					this.formMain.gclass1_0.SummaryFilterGroups.TryGetValue(text, out table);
					if (table != null)
					{
						if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("1646"), table.Name), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
						{
							return;
						}
						this.formMain.gclass1_0.SummaryFilterGroups.Remove(table.Name);
						this.RemoveTableItem(this.lstTables.GetDownList().SelectedItems[0]);
						this.formMain.gclass1_0.RequestRefresh();
						this.lstTables.GetDownList().Visible = (this.formMain.gclass1_0.SummaryFilterGroups.Count > 0);
						this.noTablesPanel.Visible = (this.formMain.gclass1_0.SummaryFilterGroups.Count == 0);
						this.UpdateCommandStates();
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// After removing an item the one now at the same index is selected, or the last one when the
	/// removed item was last; e.g. removing index 2 of 3 selects index 1. Selecting loads that
	/// table; when the list becomes empty the tree is cleared instead.
	/// </summary>
	private void RemoveTableItem(NGalleryItem item)
	{
		int i = item.Index;
		this.lstTables.GetDownList().Items.Remove(item);
		if (this.lstTables.GetDownList().Items.Count > 0)
		{
			if (i >= this.lstTables.GetDownList().Items.Count)
			{
				i = this.lstTables.GetDownList().Items.Count - 1;
			}
			this.lstTables.GetDownList().Items[i].Selected = true;
			return;
		}
		this.lstSummary.Nodes.Clear();
	}
	/// <summary>
	/// Opens the filter dialog for a new table; the result is kept only on OK with at least one
	/// entry. A clashing name needs confirmation before the old table is replaced; the custom list
	/// is then rebuilt and the new table's item selected, which shows it.
	/// </summary>
	private void AddTable_Click(object sender, CommandEventArgs e)
	{
		try
		{
			FormSummaryFilter formSummaryFilter = new FormSummaryFilter(this.formMain, false, this);
			DialogResult dialogResult = formSummaryFilter.ShowDialog();
			PageCache table = formSummaryFilter.Filter;
			formSummaryFilter.Dispose();
			if (dialogResult == DialogResult.OK && table != null && table.Entries.Count > 0)
			{
				if (this.formMain.gclass1_0.SummaryFilterGroups.ContainsKey(table.Name))
				{
					if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("1302"), table.Name), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
					{
						return;
					}
					this.formMain.gclass1_0.SummaryFilterGroups.Remove(table.Name);
				}
				this.formMain.gclass1_0.SummaryFilterGroups.Add(table.Name, table);
				this.formMain.gclass1_0.RequestRefresh();
				this.lstTables.GetDownList().Items.Clear();
				NGalleryItem nGalleryItem = null;
				foreach (PageCache current in this.formMain.gclass1_0.SummaryFilterGroups.Values)
				{
					NGalleryItem nGalleryItem2 = new NGalleryItem();
					nGalleryItem2.Label.Text = current.Name;
					this.lstTables.GetDownList().Items.Add(nGalleryItem2);
					if (current.Name == table.Name)
					{
						nGalleryItem = nGalleryItem2;
					}
				}
				if (nGalleryItem != null)
				{
					nGalleryItem.Selected = true;
				}
				this.lstTables.GetDownList().Visible = true;
				this.noTablesPanel.Visible = false;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// Removes the selected rows from the shown built-in table, needing a loaded network. A
	/// selected group node removes every entry of that type from SummaryItems and every indexed one
	/// from all custom tables; a selected row removes only the matching entry. RequestRefresh is
	/// called only when something was removed, and the table of the last handled node is shown
	/// again.
	/// </summary>
	private void RemoveRows_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (!FormMain.IsNetworkLoaded)
			{
				this.formMain.ShowErrorNotice();
			}
			else
			{
				string tableName = null;
				if (this.lstSummary.SelectedNodes.Length != 0)
				{
					bool changed = false;
					for (int i = 0; i < this.lstSummary.SelectedNodes.Length; i++)
					{
						NTreeNode nTreeNode = this.lstSummary.SelectedNodes[i];
						NTreeNode parentNode = (NTreeNode)nTreeNode.Parent;
						if (parentNode == null)
						{
							if (nTreeNode.Nodes.Count != 0)
							{
								tableName = nTreeNode.Text;
								// The group's name gives its index in BuiltInTableNames, which is
								// the Entry.Column to remove; names not in the array are ignored.
								int column = Array.IndexOf(this.BuiltInTableNames, tableName);
								if (column >= 0)
								{
									for (int j = 0; j < this.formMain.gclass1_0.SummaryItems.Count; j++)
									{
										if (this.formMain.gclass1_0.SummaryItems[j].Column == column)
										{
											this.formMain.gclass1_0.SummaryItems.RemoveAt(j);
											changed = true;
											// Stepping back after RemoveAt keeps the next entry,
											// which moved into slot j, from being skipped.
											j--;
										}
									}
									foreach (PageCache current in this.formMain.gclass1_0.SummaryFilterGroups.Values)
									{
										for (int j = 0; j < current.Entries.Count; j++)
										{
											if (current.Entries[j].IsIndexed && current.Entries[j].Column == column)
											{
												current.Entries.RemoveAt(j);
												changed = true;
												j--;
											}
										}
									}
									this.SummaryState.RemoveRowsWithSection(tableName);
								}
							}
						}
						else
						{
							tableName = parentNode.Text;
							int column = Array.IndexOf(this.BuiltInTableNames, tableName);
							if (column >= 0)
							{
								NTreeListNode nTreeListNode = nTreeNode as NTreeListNode;
								// The row key is split into ObjectId and Value: text from " ("
								// onward is dropped, then the part before " - " is the ObjectId
								// and the part after is the Value. Example: "A - B (C)" becomes
								// ObjectId "A" and Value "B". A key with no " - " after its first
								// character removes nothing.
								if (nTreeListNode != null && nTreeListNode.SubItems != null && nTreeListNode.SubItems[1].RawData != null)
								{
									string text = nTreeListNode.SubItems[1].RawData.ToString();
									int num = text.IndexOf(" (");
									if (num > 0)
									{
										text = text.Substring(0, num);
									}
									num = text.IndexOf(" - ");
									if (num > 0)
									{
										string value = text.Substring(num + " - ".Length);
										text = text.Substring(0, num);
										int j;
										for (j = 0; j < this.formMain.gclass1_0.SummaryItems.Count; j++)
										{
											Entry item = this.formMain.gclass1_0.SummaryItems[j];
											if (item.Column == column && item.ObjectId == text && item.Value == value)
											{
												break;
											}
										}
										if (j < this.formMain.gclass1_0.SummaryItems.Count)
										{
											this.formMain.gclass1_0.SummaryItems.RemoveAt(j);
											changed = true;
										}
										foreach (PageCache current in this.formMain.gclass1_0.SummaryFilterGroups.Values)
										{
											for (j = 0; j < current.Entries.Count; j++)
											{
												Entry item = current.Entries[j];
												if (item.IsIndexed && item.Column == column && item.ObjectId == text && item.Value == value)
												{
													break;
												}
											}
											if (j < current.Entries.Count)
											{
												current.Entries.RemoveAt(j);
												changed = true;
											}
										}
										// SummaryState is given the full, uncut key so it can find
										// its own row.
										text = nTreeListNode.SubItems[1].RawData.ToString();
										this.SummaryState.RemoveRow(tableName, text);
									}
								}
							}
						}
					}
					if (changed)
					{
						this.formMain.gclass1_0.RequestRefresh();
					}
					this.ShowTable(tableName);
					this.UpdateCommandStates();
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// Opens the add dialog on the selected built-in table's type, or on type 0 when no single
	/// built-in table is selected. Entries already present by IsSameAs are skipped, new ones are
	/// added to SummaryItems and SummaryState, and the tree is refilled only when something was
	/// added.
	/// </summary>
	private void AddRows_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (!FormMain.IsNetworkLoaded)
			{
				this.formMain.ShowErrorNotice();
			}
			else
			{
				int column = 0;
				if (this.lstTables.GetUpList().SelectedItems != null && this.lstTables.GetUpList().SelectedItems.Length == 1)
				{
					string text = this.lstTables.GetUpList().SelectedItems[0].Label.Text;
					int index = Array.IndexOf(this.BuiltInTableNames, text);
					if (index >= 0)
					{
						column = index;
					}
				}
				FormAddCustom formAddCustom = new FormAddCustom(this.formMain, column);
				DialogResult dialogResult = formAddCustom.ShowDialog();
				List<Entry> list = formAddCustom.Selections;
				formAddCustom.Dispose();
				if (dialogResult == DialogResult.OK && list != null && list.Count > 0)
				{
					bool rowsAdded = false;
					for (int j = 0; j < list.Count; j++)
					{
						Entry entry = list[j];
						if (entry != null)
						{
							bool isNew = true;
							column = entry.Column;
							int k;
							for (k = 0; k < this.formMain.gclass1_0.SummaryItems.Count; k++)
							{
								if (this.formMain.gclass1_0.SummaryItems[k].IsSameAs(entry))
								{
									break;
								}
							}
							if (k < this.formMain.gclass1_0.SummaryItems.Count)
							{
								entry = this.formMain.gclass1_0.SummaryItems[k];
								isNew = false;
							}
							else
							{
								this.formMain.gclass1_0.SummaryItems.Add(entry);
							}
							if (isNew)
							{
								this.SummaryState.AddLayerObject(entry);
								rowsAdded = true;
							}
						}
					}
					if (rowsAdded)
					{
						this.ShowSummaryRows();
						this.UpdateCommandStates();
					}
					// column holds the type of the last non-null returned entry, so that entry's
					// built-in table is selected afterwards.
					this.lstTables.SelectItem(this.BuiltInTableNames[column]);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// Sets 32-pixel images on the toolbar commands; UseSmallImages is the 16-pixel counterpart,
	/// and the two are chosen in CreateToolbar.
	/// </summary>
	private void UseLargeImages()
	{
		ControlExtensions.ApplyLargeImageSize(this.barOptions);
		this.optionsPopupCommand.Properties.ImageInfo.Image = Resources.menu32;
		this.pageCommandOne.Properties.ImageInfo.Image = Resources._32_addShape;
		this.pageCommandTwo.Properties.ImageInfo.Image = Resources._32_remove;
		this.pageCommandThree.Properties.ImageInfo.Image = Resources._32_copy;
		this.editShapeCommand.Properties.ImageInfo.Image = Resources._32_exportSum;
		this.twoPanelCommand.Properties.ImageInfo.Image = Resources._32_scenario;
		this.zoomOutCommand.Properties.ImageInfo.Image = Resources.addTable32;
		this.fitCommand.Properties.ImageInfo.Image = Resources.deleteTable32;
		this.clearSelectionCommand.Properties.ImageInfo.Image = Resources.editTable32;
	}
	private void UseSmallImages()
	{
		this.barOptions.ImageSize = new Size(16, 16);
		this.optionsPopupCommand.Properties.ImageInfo.Image = Resources.menu16;
		this.pageCommandOne.Properties.ImageInfo.Image = Resources._16_addShape;
		this.pageCommandTwo.Properties.ImageInfo.Image = Resources._16_remove;
		this.pageCommandThree.Properties.ImageInfo.Image = Resources._16_copy;
		this.editShapeCommand.Properties.ImageInfo.Image = Resources._16_exportSum;
		this.twoPanelCommand.Properties.ImageInfo.Image = Resources._16_scenario;
		this.zoomOutCommand.Properties.ImageInfo.Image = Resources.addTable16;
		this.fitCommand.Properties.ImageInfo.Image = Resources.deleteTable16;
		this.clearSelectionCommand.Properties.ImageInfo.Image = Resources.editTable16;
	}
	/// <summary>
	/// Builds the same key that tree rows carry in SubItems[1].RawData; MoveRow uses it to find the
	/// entry behind a row.
	/// </summary>
	internal string GetItemKey(Entry entry)
	{
		return this.SummaryState.BuildDisplayName(entry);
	}
	/// <summary>
	/// Clears the custom list's selection so only one table is selected across both lists, then
	/// shows the chosen built-in table.
	/// </summary>
	private void OnBuiltInTableSelected(object sender, NGalleryItemSelectionChangedEventArgs e)
	{
		if (e.Item != null && e.Item.Selected)
		{
			this.lstTables.GetDownList().DeselectAllButOne(null);
			string text = e.Item.Label.Text;
			this.ShowTable(text);
		}
		this.UpdateCommandStates();
	}
	/// <summary>
	/// Clears the built-in list's selection, then shows the custom table of that name if it exists;
	/// errors go to the console only.
	/// </summary>
	private void OnCustomTableSelected(object sender, NGalleryItemSelectionChangedEventArgs e)
	{
		try
		{
			if (e.Item != null && e.Item.Selected)
			{
				this.lstTables.GetUpList().DeselectAllButOne(null);
				string text = e.Item.Label.Text;
				if (this.formMain.gclass1_0.SummaryFilterGroups.ContainsKey(text))
				{
					PageCache table;
					this.formMain.gclass1_0.SummaryFilterGroups.TryGetValue(text, out table);
					this.ShowCustomTable(table);
				}
			}
			this.UpdateCommandStates();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}
	/// <summary>
	/// SummaryState.SetStatusForSection returns the row count of the named table. With rows the
	/// tree is refilled; with none, a built-in table swaps the tree for the empty-table bar, which
	/// offers to add rows, while an unknown name leaves the view as it was. An empty or null name
	/// does nothing.
	/// </summary>
	private void ShowTable(string tableName)
	{
		try
		{
			if (string.IsNullOrEmpty(tableName))
			{
				return;
			}
			int num = this.SummaryState.SetStatusForSection(tableName);
			this.lstSummary.Tag = tableName;
			if (num > 0)
			{
				this.lstSummary.Visible = true;
				this.emptyTableBar.Visible = false;
				this.ShowSummaryRows();
				this.lstSummary.ExpandAll();
			}
			else
			{
				for (int i = 0; i < this.BuiltInTableNames.Length; i++)
				{
					if (tableName == this.BuiltInTableNames[i])
					{
						this.lstSummary.Visible = false;
						this.emptyTableBar.Visible = true;
						break;
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// CheckFileExists is off so the user may type a new workbook name; any result other than
	/// Cancel goes on to the export.
	/// </summary>
	private void ExportExcel_Click(object sender, CommandEventArgs e)
	{
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			openFileDialog.Filter = Localizer2.GetLocalizedString("1647");
			openFileDialog.Multiselect = false;
			openFileDialog.CheckFileExists = false;
			if (openFileDialog.ShowDialog() != DialogResult.Cancel)
			{
				this.ExportToExcel(openFileDialog.FileName);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			openFileDialog.Dispose();
		}
	}
	/// <summary>
	/// Writes the shown table to a workbook sheet through OLE DB: the sheet is named after the
	/// table, dropped and created again when it exists, then filled with a header row, and for each
	/// group a row holding only the group name followed by rows written by SummaryState. The
	/// connection is closed and the cursor restored in the finally block.
	/// </summary>
	private void ExportToExcel(string fileName)
	{
		OleDbConnection oleDbConnection = null;
		try
		{
			AppHelpers.ShowWaitCursor();
			OleDbCommand oleDbCommand;
			int num;
			string text;
			string text2;
			string tableName = "Summary";
			string taggedName = this.lstSummary.Tag as string;
			if (taggedName != null)
			{
				tableName = taggedName;
			}
			// Spaces and dots become underscores, and any ']' too since it would end the bracketed
			// name; e.g. "My Table.1" becomes "My_Table_1".
			if (tableName.IndexOf(' ') > 0)
			{
				tableName = tableName.Replace(' ', '_');
			}
			if (tableName.IndexOf('.') > 0)
			{
				tableName = tableName.Replace('.', '_');
			}
			if (tableName.IndexOf(']') >= 0)
			{
				tableName = tableName.Replace(']', '_');
			}
			// A missing file is created first with a sheet of that name; a requested ".xlsx"
			// extension is changed to ".xls" before the workbook is created.
			if (!File.Exists(fileName))
			{
				text = Path.GetExtension(fileName);
				if (AppHelpers.EqualsIgnoreCaseTrimmed(text, ".xlsx"))
				{
					fileName = Path.ChangeExtension(fileName, ".xls");
				}
				FormImport.CreateWorkbook(fileName, tableName);
			}
			oleDbConnection = FormImport.OpenDatabaseFile(fileName);
			if (oleDbConnection == null)
			{
				FormMessage.ShowTextWithIcon("Failed open file:\r\n\r\n" + fileName, MessageBoxIcon.Hand);
			}
			else
			{
				DataTable schema = oleDbConnection.GetSchema("Tables");
				// Schema table names are gathered ignoring case so a sheet can be found whatever
				// the case of the table name.
				Dictionary<string, int> existingTables = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
				foreach (DataRow dataRow in schema.Rows)
				{
					text2 = dataRow["TABLE_NAME"].ToString();
					if (!existingTables.ContainsKey(text2))
					{
						existingTables.Add(text2, 0);
					}
				}
				bool isNewTable = false;
				if (existingTables.ContainsKey(tableName))
				{
					oleDbCommand = new OleDbCommand(string.Format("Drop table [{0}]", tableName), oleDbConnection);
					num = oleDbCommand.ExecuteNonQuery();
				}
				else
				{
					// A name listed only with a trailing "$" is reported by message and the export
					// stops without writing.
					if (existingTables.ContainsKey(tableName + "$"))
					{
						FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1648"), tableName), MessageBoxIcon.Hand);
						return;
					}
					isNewTable = true;
				}
				StringBuilder stringBuilder = new StringBuilder();
				// Every column is Text; with two scenarios and the difference on this gives
				// "Create Table [T] ([Attributes] Text, [Scenario1] Text, [Scenario2] Text,
				// [Difference] Text)", a column list of four names and columnCount 4.
				stringBuilder.AppendFormat("Create Table [{0}] ([Attributes] Text", tableName);
				string columnList = "[Attributes]";
				int columnCount = 1;
				num = 0;
				while (num < this.SummaryState.ScenarioCount())
				{
					text2 = string.Format("[Scenario{0}] Text", num + 1);
					columnList = columnList + ", " + string.Format("[Scenario{0}]", num + 1);
					columnCount++;
					stringBuilder.Append(", " + text2);
					num++;
				}
				if (this.SummaryState.HasTwoScenarios && this.onePanelCommand.Checked)
				{
					text2 = "[Difference]";
					columnList = columnList + ", " + text2;
					stringBuilder.Append(", " + text2 + " Text");
					columnCount++;
				}
				stringBuilder.Append(")");
				text2 = stringBuilder.ToString();
				oleDbCommand = new OleDbCommand(text2, oleDbConnection);
				try
				{
					num = oleDbCommand.ExecuteNonQuery();
				}
				catch
				{
					// When creating a new sheet fails the user is told and the export stops; after
					// a drop, the failure is rethrown to the outer error dialog.
					if (!isNewTable)
					{
						throw;
					}
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1649"), tableName, fileName), MessageBoxIcon.Hand);
					return;
				}
				List<string> list = new List<string>();
				foreach (object obj in this.lstSummary.Nodes)
				{
					string rowLabel = ((NTreeListNode)obj).Text;
					if (rowLabel == FormMain.StatusLabelPrefix())
					{
						rowLabel = FormMain.TitleSuffix();
					}
					list.Add(rowLabel);
				}
				// OLE DB fills "?" placeholders by position, so parameters are added in column
				// order: an empty Attributes cell, one scenario name per scenario and "Difference
				// (%)" when that column exists. The same command object that created the sheet is
				// reused with new text.
				text2 = "?";
				oleDbCommand.Parameters.AddWithValue("@p0", string.Empty);
				num = 0;
				while (num < this.SummaryState.ScenarioCount())
				{
					text2 += ", ?";
					oleDbCommand.Parameters.AddWithValue("@p" + (num + 1), this.SummaryState.GetScenarioName(num) ?? string.Empty);
					num++;
				}
				if (this.SummaryState.HasTwoScenarios && this.onePanelCommand.Checked)
				{
					text2 += ", ?";
					oleDbCommand.Parameters.AddWithValue("@difference", "Difference (%)");
				}
				text2 = string.Format("INSERT INTO [{0}] ({1}) Values ({2})", tableName, columnList, text2);
				oleDbCommand.CommandText = text2;
				oleDbCommand.ExecuteNonQuery();
				num = 0;
				// Each group gets a row holding only its name; parameters are cleared before and
				// after so SummaryState starts with an empty collection when it inserts the
				// group's rows.
				while (num < list.Count)
				{
					text2 = string.Format("INSERT INTO [{0}] ([Attributes]) Values (?)", tableName);
					oleDbCommand.CommandText = text2;
					oleDbCommand.Parameters.Clear();
					oleDbCommand.Parameters.AddWithValue("@attributes", list[num] ?? string.Empty);
					oleDbCommand.ExecuteNonQuery();
					oleDbCommand.Parameters.Clear();
					this.SummaryState.InsertIntoDatabase(oleDbCommand, list[num], tableName, columnList, columnCount);
					num++;
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			if (oleDbConnection != null)
			{
				oleDbConnection.Close();
			}
			AppHelpers.ResetCursor();
		}
	}
	/// <summary>
	/// Rebuilds the custom list from every table in SummaryFilterGroups and shows the list only
	/// when at least one exists; it does not touch the placeholder panel.
	/// </summary>
	private void FillCustomTableList()
	{
		this.lstTables.GetDownList().Items.Clear();
		this.lstTables.GetDownList().Visible = (this.formMain.gclass1_0.SummaryFilterGroups.Count > 0);
		if (this.formMain.gclass1_0.SummaryFilterGroups.Count > 0)
		{
			foreach (PageCache current in this.formMain.gclass1_0.SummaryFilterGroups.Values)
			{
				NGalleryItem nGalleryItem = new NGalleryItem();
				nGalleryItem.Label.Text = current.Name;
				this.lstTables.GetDownList().Items.Add(nGalleryItem);
			}
		}
	}
	/// <summary>
	/// Moves the selected row before the first row of its group.
	/// </summary>
	private void MoveTop_Click(object sender, CommandEventArgs e)
	{
		try
		{
			NTreeListNode parentNode;
			string tableName;
			NTreeListNode selectedNode = this.GetSelectedRow(out parentNode, out tableName);
			if (selectedNode != null && parentNode != null)
			{
				NTreeListNode nTreeListNode2 = parentNode.Nodes[0] as NTreeListNode;
				if (nTreeListNode2 != null)
				{
					this.MoveRow(selectedNode, nTreeListNode2, tableName, false);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// Moves the selected row after the last row of its group.
	/// </summary>
	private void MoveBottom_Click(object sender, CommandEventArgs e)
	{
		try
		{
			NTreeListNode parentNode;
			string tableName;
			NTreeListNode selectedNode = this.GetSelectedRow(out parentNode, out tableName);
			if (selectedNode != null && parentNode != null)
			{
				int num = parentNode.Nodes.Count - 1;
				NTreeListNode nTreeListNode2 = parentNode.Nodes[num] as NTreeListNode;
				if (nTreeListNode2 != null)
				{
					this.MoveRow(selectedNode, nTreeListNode2, tableName, true);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// Moves the selected row after its next sibling; the last row has none and stays.
	/// </summary>
	private void MoveDown_Click(object sender, CommandEventArgs e)
	{
		try
		{
			NTreeListNode parentNode;
			string tableName;
			NTreeListNode selectedNode = this.GetSelectedRow(out parentNode, out tableName);
			if (selectedNode != null && parentNode != null)
			{
				int num = selectedNode.Index + 1;
				if (num >= 0 && num < parentNode.Nodes.Count)
				{
					NTreeListNode nTreeListNode2 = parentNode.Nodes[num] as NTreeListNode;
					if (nTreeListNode2 != null)
					{
						this.MoveRow(selectedNode, nTreeListNode2, tableName, true);
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// Moves the selected row before its previous sibling; the first row has none and stays.
	/// </summary>
	private void MoveUp_Click(object sender, CommandEventArgs e)
	{
		try
		{
			NTreeListNode parentNode;
			string tableName;
			NTreeListNode selectedNode = this.GetSelectedRow(out parentNode, out tableName);
			if (selectedNode != null && parentNode != null)
			{
				int num = selectedNode.Index - 1;
				if (num >= 0 && num < parentNode.Nodes.Count)
				{
					NTreeListNode nTreeListNode2 = parentNode.Nodes[num] as NTreeListNode;
					if (nTreeListNode2 != null)
					{
						this.MoveRow(selectedNode, nTreeListNode2, tableName, false);
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// Finds both rows' entries in SummaryItems by comparing GetItemKey with the row key and moves
	/// the entry in that shared list, then moves the report row, refills the table and reselects
	/// the moved row. Either row without a matching entry leaves everything unchanged.
	/// </summary>
	private void MoveRow(NTreeListNode node, NTreeListNode target, string tableName, bool after)
	{
		if (node == null || target == null)
		{
			return;
		}
		string text = node.SubItems[1].RawData.ToString();
		int from;
		for (from = 0; from < this.formMain.gclass1_0.SummaryItems.Count; from++)
		{
			if (this.GetItemKey(this.formMain.gclass1_0.SummaryItems[from]) == text)
			{
				break;
			}
		}
		if (from >= this.formMain.gclass1_0.SummaryItems.Count)
		{
			return;
		}
		Entry entry = this.formMain.gclass1_0.SummaryItems[from];
		text = target.SubItems[1].RawData.ToString();
		int to;
		for (to = 0; to < this.formMain.gclass1_0.SummaryItems.Count; to++)
		{
			if (this.GetItemKey(this.formMain.gclass1_0.SummaryItems[to]) == text)
			{
				break;
			}
		}
		if (to >= this.formMain.gclass1_0.SummaryItems.Count)
		{
			return;
		}
		// Index math for removal before insertion. Example: from 2 to target 5 with after gives 6,
		// then 5 because removing slot 2 shifts later items down, so the entry lands right after
		// the old item 5. From 5 to target 2 without after inserts at 2, before that item. Moving
		// after the last entry gives Count - 1, which equals the shortened count, so Add is used.
		if (after)
		{
			to++;
		}
		if (from == to)
		{
			return;
		}
		if (from < to)
		{
			to--;
		}
		this.formMain.gclass1_0.SummaryItems.RemoveAt(from);
		if (to < this.formMain.gclass1_0.SummaryItems.Count)
		{
			this.formMain.gclass1_0.SummaryItems.Insert(to, entry);
		}
		else
		{
			this.formMain.gclass1_0.SummaryItems.Add(entry);
		}
		this.formMain.gclass1_0.RequestRefresh();
		this.SummaryState.MoveReportRow(node, target, after);
		this.ShowTable(tableName);
		// ShowTable rebuilt the tree, so the moved row is found again by its key inside its
		// table's group and selected, keeping the move commands usable for repeated moves.
		NTreeNode tableNode = null;
		for (int k = 0; k < this.lstSummary.Nodes.Count; k++)
		{
			if (this.lstSummary.Nodes[k].Text == tableName)
			{
				tableNode = this.lstSummary.Nodes[k];
				break;
			}
		}
		if (tableNode != null)
		{
			string key = node.SubItems[1].RawData.ToString();
			for (int j = 0; j < tableNode.Nodes.Count; j++)
			{
				NTreeListNode row = (NTreeListNode)tableNode.Nodes[j];
				if (key == row.SubItems[1].RawData.ToString())
				{
					row.Selected = true;
					break;
				}
			}
		}
		this.UpdateCommandStates();
	}
	/// <summary>
	/// Returns the selected row only when the tree shows a built-in table, exactly one node is
	/// selected and that node has a parent; a selected group node yields null. tableName is set
	/// whenever the tree has a table name in its Tag, even when no row is returned.
	/// </summary>
	private NTreeListNode GetSelectedRow(out NTreeListNode parentNode, out string tableName)
	{
		NTreeListNode nTreeListNode = null;
		tableName = null;
		parentNode = null;
		string text = this.lstSummary.Tag as string;
		if (text != null)
		{
			tableName = text;
			int num;
			for (num = 0; num < this.BuiltInTableNames.Length; num++)
			{
				if (tableName == this.BuiltInTableNames[num])
				{
					break;
				}
			}
			if (num < this.BuiltInTableNames.Length && this.lstSummary.SelectedNodes != null && this.lstSummary.SelectedNodes.Length == 1)
			{
				NTreeListNode selected = this.lstSummary.SelectedNodes[0] as NTreeListNode;
				if (selected != null)
				{
					nTreeListNode = selected;
					NTreeListNode parent = nTreeListNode.Parent as NTreeListNode;
					if (parent == null)
					{
						return null;
					}
					parentNode = parent;
				}
			}
		}
		return nTreeListNode;
	}
	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}
	/// <summary>
	/// Creates the side bar and the toolbar decorator and wires the form's Load, Shown, Resize and
	/// FormClosing events; the tree list and toolbar commands are built later in code.
	/// </summary>
	private void InitializeComponent()
	{
		this.lstTables = new SideBar();
		this.toolbarDecorator = new ToolbarDecorator();
		base.SuspendLayout();
		this.toolbarDecorator.Location = new Point(0, 0);
		this.toolbarDecorator.Name = "toolbarDecorator";
		this.toolbarDecorator.Size = new Size(200, 64);
		this.toolbarDecorator.SetRowCount(1);
		this.toolbarDecorator.StrokeInfo.Draw = false;
		this.toolbarDecorator.Dock = DockStyle.Top;
		this.toolbarDecorator.Tag = 1;
		this.lstTables.Location = new Point(12, 43);
		this.lstTables.Name = "lstTables";
		this.lstTables.Size = new Size(210, 443);
		this.lstTables.TabIndex = 5;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new Size(784, 510);
		base.Controls.Add(this.toolbarDecorator);
		base.Controls.Add(this.lstTables);
		base.MinimizeBox = false;
		base.Name = "FormSummary";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = FormStartPosition.CenterScreen;
		this.Text = "Project Summary/Comparison";
		base.FormClosing += new FormClosingEventHandler(this.FormSummary_FormClosing);
		base.Load += new EventHandler(this.FormSummary_Load);
		base.Shown += new EventHandler(this.FormSummary_Shown);
		base.Resize += new EventHandler(this.FormSummary_Resize);
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
