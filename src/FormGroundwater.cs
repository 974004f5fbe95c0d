/*
 * Sets up groundwater components for SWMM subcatchments through a dialog with two phases. In the
 * first phase, the user chooses all subcatchments or only the selected ones. Analyze then fills
 * two grids: one proposed groundwater row per subcatchment and one generated aquifer per
 * subcatchment whose outlet resolves to a node. The button is then relabelled, and a second press
 * writes the aquifers into project list 28 and the grid values into subcatchment fields 35–49. The
 * `aquifers` list built during analysis must therefore exist before ApplyGroundwater runs. Row
 * selection in the groundwater grid is mirrored onto the map through a deferred flag.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Linq;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

using TatukGIS.NDK;
using PCSWMM.Utility;

public class FormGroundwater:HelpAwareForm
{
	/// <summary>
	/// Number of subcatchment attribute columns, fields 35 through 49 inclusive. Each groundwater
	/// row holds the name plus these 15 values, and a padded row is filled to this width.
	/// </summary>
	private const int GRIDCOLS = 15;
	/// <summary>
	/// Used only to give the first three groundwater columns alphabetic sorting.
	/// </summary>
	private const int AQUIFERCOLS = 3;
	private FormMain formMain;
	private TGIS_LayerVector subcatchmentLayer;
	/// <summary>
	/// Filled by AnalyzeSubcatchments in the same order as the aquifer grid rows, and read later by
	/// ApplyGroundwater.
	/// </summary>
	private List<PCSWMM.TAquifer> aquifers;
	/// <summary>
	/// Set on every selection change and cleared by SelectOnMap, so the map is updated once per
	/// mouse or key release rather than once per index change.
	/// </summary>
	private bool selectionChanged;
	private System.ComponentModel.IContainer components;
	private Label label3;
	private NCommand optionsPopupCommand;
	private TimedContextMenu gridContextMenu;
	private Label lblResults;
	private Label timeLabel;
	private NButton btnAnalyze;
	private NButton btnCancel;
	private NCheckBox chkSelectedOnly;
	private Panel pnlMain;
	private NListView grid;
	private NCheckBox chkCenterSelection;
	private NButton btnReport;
	private NButton btnCopy;
	private Panel pnlResults;
	private Control4 tabControl;
	private NListView gridAquifer;
	private NTabPage ntpGroundwater;
	private NTabPage ntpAquifer;

	public FormGroundwater(FormMain main)
	{
		HelpTopic = 66;
		InitializeComponent();

		label3.Text = Localizer2.GetLocalizedString("6717");
		optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("13");
		lblResults.Text = string.Empty;

		btnAnalyze.Text = Localizer2.GetLocalizedString("6406");
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		chkSelectedOnly.Text = Localizer2.GetLocalizedString("8787");
		chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
		btnReport.Text = Localizer2.GetLocalizedString("1291");
		btnCopy.Text = Localizer2.GetLocalizedString("451");
		ntpGroundwater.Text = Localizer2.GetLocalizedString("1475");
		ntpAquifer.Text = Localizer2.GetLocalizedString("6719");

		formMain = main;
		Owner = main;
		if (Localizer2.GetLanguage()
			== Localizer2.Languages.Chinese)
		{
			label3.Font = new Font(Font.Name, Font.Size, FontStyle.Bold);
		}
		FormMain.ApplyButtonTheme(this);

		Load += new System.EventHandler(FormGroundwater_Load);
		FormClosing += new FormClosingEventHandler(FormGroundwater_FormClosing);
		btnCancel.Click += new System.EventHandler(btnCancel_Click);
		btnAnalyze.Click += new System.EventHandler(btnAnalyze_Click);
		btnCopy.Click += new System.EventHandler(btnCopy_Click);
		btnReport.Click += new System.EventHandler(btnReport_Click);
		optionsPopupCommand.Click += new CommandEventHandler(this.optionsPopupCommand_Click);
		grid.MouseUp += new MouseEventHandler(grid_MouseUp);
		grid.KeyUp += new KeyEventHandler(grid_KeyUp);
		grid.SelectedIndexChanged += new System.EventHandler(grid_SelectedIndexChanged);
		chkCenterSelection.CheckedChanged += new System.EventHandler(chkCenterSelection_CheckedChanged);
		tabControl.SelectedTabChanged += new System.EventHandler(tabControl_SelectedTabChanged);

        this.Text = Localizer2.GetLocalizedString("6720");
		// The tab pages are cleared and re-added so that the groundwater tab comes first, whatever
		// order the designer added them in.
		tabControl.TabPages.Clear();
		tabControl.TabPages.Add(ntpGroundwater);
		tabControl.TabPages.Add(ntpAquifer);
		// The results panel stays hidden until the first Analyze press swaps it in for pnlMain.
		pnlResults.Visible = false;
	}

	private void FormGroundwater_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		timeLabel.Text = Localizer2.GetLocalizedString("6721");
		// Right-aligns Cancel 13 px past the end of timeLabel and puts Analyze 6 px to its left.
		// The client size then wraps Cancel with a 12 px margin.
		int x = timeLabel.Location.X + timeLabel.Width + 13 - btnCancel.Width;
		btnCancel.Location = new Point(x, btnCancel.Location.Y);
		x -= 6 + btnAnalyze.Width;
		btnAnalyze.Location = new Point(x, btnAnalyze.Location.Y);
		ClientSize = new System.Drawing.Size(btnCancel.Location.X + btnCancel.Width + 12, btnCancel.Location.Y + btnCancel.Height + 12);
		Location = new System.Drawing.Point((Screen.PrimaryScreen.WorkingArea.Width - Width) / 2, (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2);
		if (timeLabel.Bounds.Right > pnlMain.Bounds.Right)
		{
			pnlMain.Width = timeLabel.Bounds.Right - pnlMain.Location.X;
		}
		string unit;
		// The unit text chosen here is appended to five column captions below.
		if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			unit = AppConstants.ApplyLabel;
		}
		else
		{
			unit = AppConstants.CancelLabel;
		}
		AppHelpers.ResizeCheckAndRadioButtons(pnlMain);
		AppHelpers.ResizeCheckAndRadioButtons(pnlResults);

		unit = " (" + unit + ")";

		List<long> lst = null;
		subcatchmentLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
		if (subcatchmentLayer != null)
		{
			lst = AppHelpers.GetSelectedShapeIds(subcatchmentLayer);
		}
		// When nothing is selected, the option is disabled. AnalyzeSubcatchments only honours it
		// while it is enabled, so the analysis then falls back to all shapes.
		if (lst != null && lst.Count > 0)
		{
			chkSelectedOnly.Checked = true;
		}
		else
		{
			chkSelectedOnly.Enabled = false;
		}

		List<string> dataList = new List<string>();
		dataList.Add(Localizer2.GetLocalizedString("6722"));
		// Builds 17 captions: column 0, then fields 35..49 as columns 1..15, then one trailing
		// column (index 16). The loop bound must stay in step with GRIDCOLS and with the 35..49
		// loops in ApplyGroundwater.
		for (int i = 35; i <= 49; i++)
		{
			string name = FieldCatalog.GetSubcatchmentFields()[i].CaptionText;
			if (name.Contains(Localizer2.GetLocalizedName("1475")))
			{
				name = name.Replace(Localizer2.GetLocalizedName("1475"), Localizer2.GetLocalizedString("6723"));
			}
			// Field 37 maps to column 3 (the rim elevation) and fields 43–46 map to columns 9–12.
			// These are the only captions that get the unit suffix.
			if (i == 37 || i == 43 || i == 44||i==45||i==46)
			{
				name += unit;
			}
			dataList.Add(name);

		}
        dataList.Add(Localizer2.GetLocalizedString("6724"));
		for (int i = 0; i < dataList.Count; i++)
		{
			string colname = dataList[i];
			grid.Columns.Add("col" + i.ToString(), colname);
			// Columns 0, 1, 2, 14 and 15 sort as text; the others use automatic sorting.
			if (i < AQUIFERCOLS || i == 14 || i == GRIDCOLS)
			{
				grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(grid.Columns[i],
					ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter,
					ContentAlignment.MiddleCenter, ImageTextRelation.ImageAfterText,
					null, new NPadding(4, 2, 2, 4), true, SortMode.Alphabetic, true));
			}
			else
			{
				grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(grid.Columns[i],
					ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter,
					ContentAlignment.MiddleCenter, ImageTextRelation.ImageAfterText,
					null, new NPadding(4, 2, 2, 4), true, SortMode.Automatic, true));
			}
		}
		AppHelpers.StyleListView(grid);
		// The trailing column (index 16) is excluded from the shrink and widened by 50 instead.
		for (int i = 0; i < GRIDCOLS; i++)
		{
			grid.Columns[i].Width -= 4;
		}
		grid.Columns[dataList.Count - 1].Width += 50;


		grid.HeaderHeight = AppHelpers.ScaleVertical(64);

		//aquifer
		dataList.Clear();
		dataList.Add(Localizer2.GetLocalizedString("2900"));
		// The editor's column 0 caption is replaced by the localized name. Its remaining captions
		// line up with TAquifer.Data indexes 1 and up, which AddAquifer writes as sub-items.
		for (int i = 1; i < FormAquifer.EditorColumns().Length; i++)
		{
			string name = FormAquifer.EditorColumns()[i].CaptionText;

			dataList.Add(name);

			}

		for (int i = 0; i < dataList.Count; i++)
		{
			string colname = dataList[i];
			gridAquifer.Columns.Add("col" + i.ToString(), colname);
			if (i == 0 || i == 13)
			{
				gridAquifer.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(gridAquifer.Columns[i],
					ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter,
					ContentAlignment.MiddleCenter, ImageTextRelation.ImageAfterText,
					null, new NPadding(4, 2, 2, 4), true, SortMode.Alphabetic, true));
			}
			else
			{
				gridAquifer.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(gridAquifer.Columns[i],
					ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter,
					ContentAlignment.MiddleCenter, ImageTextRelation.ImageAfterText,
					null, new NPadding(4, 2, 2, 4), true, SortMode.Automatic, true));
			}
		}
		AppHelpers.StyleListView(gridAquifer);

		gridAquifer.HeaderHeight = AppHelpers.ScaleVertical(48);
		AcceptButton = btnAnalyze;
		ActiveControl = btnAnalyze;
	}


	/// <summary>
	/// Centering only applies to the groundwater grid, because SelectOnMap works on that grid
	/// alone.
	/// </summary>
	private void tabControl_SelectedTabChanged(object sender, EventArgs e)
	{
		if (tabControl.SelectedTab == ntpGroundwater)
		{
			chkCenterSelection.Enabled = true;
		}
		else
		{
			chkCenterSelection.Enabled = false;
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	private void btnAnalyze_Click(object sender, EventArgs e)
	{
		// Once analysis has run, the button carries this label. A press in that state applies the
		// results instead of analysing again.
		if (btnAnalyze.Text == AppConstants.ErrorDialogTitle)
		{
			// Applying is refused while either realtime run manager check returns true; the help
			// is shown instead.
			if (!formMain.GetRealtimeRunManager().method_0() && !formMain.GetRealtimeRunManager().method_1())
			{
				ApplyGroundwater();
				// Analyze is disabled after applying, so the changes cannot be written twice from
				// the same analysis.
				btnAnalyze.Enabled = false;
				btnCancel.Text = AppConstants.WarningDialogTitle;
			}
			else
			{
				formMain.GetRealtimeRunManager().ShowHelp();
				return;
			}
			return;
		}
		try
		{
			AppHelpers.ShowWaitCursor();
			AnalyzeSubcatchments();

			pnlResults.BringToFront();
			// Places the results panel at the scaled point (15, 10), reusing GRIDCOLS as the x
			// offset. The buttons are then laid right to left under it: Cancel at the panel's
			// right edge, then Analyze, Report and Copy, each 6 px apart.
			pnlResults.Location = AppHelpers.ScalePoint(GRIDCOLS, 10);
			int x = pnlResults.Bounds.Right - btnCancel.Width;
			int y = pnlResults.Bounds.Bottom + 6;
			btnCancel.Location = new Point(x, y);
			x -= btnCancel.Width;
			x -= 6;
			btnAnalyze.Location = new Point(x, y);
			x = btnAnalyze.Location.X - 6 - btnReport.Width;
			btnReport.Location = new Point(x, y);
			x = x - 6 - btnCopy.Width;
			btnCopy.Location = new Point(x, y);

			ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);

			pnlResults.Visible = true;
			btnCopy.Visible = true;
			btnReport.Visible = true;
			pnlMain.Visible = false;
			this.Refresh();

			// This relabel switches the next press to the apply branch above.
			btnAnalyze.Text = AppConstants.ErrorDialogTitle;

			x = (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
			y = (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;
			Location = new System.Drawing.Point(x, y);
			// With no rows there is nothing to apply, so Analyze is disabled.
			if (grid.Items.Count == 0)
			{
				btnAnalyze.Enabled = false;
				btnCancel.Text = AppConstants.WarningDialogTitle;
			}

		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}


	/// <summary>
	/// Builds one groundwater row per subcatchment shape. Rows whose outlet resolves to a node get
	/// default values and a generated aquifer; rows whose outlet does not resolve are padded blanks
	/// and later coloured red.
	/// </summary>
	private void AnalyzeSubcatchments()
	{
		// Counts only subcatchments whose outlet resolved. The finally block reports this count
		// even if an exception stops the loop partway.
		int j = 0;
		try
		{
			aquifers = new List<PCSWMM.TAquifer>();
			List<long> lst;
			if (chkSelectedOnly.Enabled && chkSelectedOnly.Checked)
			{
				lst = AppHelpers.GetSelectedShapeIds(subcatchmentLayer);
			}
			else
			{
				lst = AppHelpers.GetAllShapeIds(subcatchmentLayer);
			}
			if (lst != null && lst.Count > 0)
			{

				for (int i = 0; i < lst.Count; i++)
				{
					TGIS_Shape shp = subcatchmentLayer.GetShape(lst[i]);
					shp = shp.MakeEditable();
					string name = shp != null ? ShapeExtensions.GetName(shp) : null;
					var li = new System.Windows.Forms.ListViewItem(name);
					string node = FindOutletNode(AppHelpers.GetShapeFieldString(shp, "Outlet"), out string invertElev, out string rimElev);
					// When no node is found, 14 empty sub-items bring the row to 15 cells, and the
					// message goes in cell 15. Sub-item 1 stays empty, which marks the row as
					// skipped for the red colouring and for ApplyGroundwater.
					if (string.IsNullOrEmpty(node))
					{
                        li.Tag = shp.Uid;
						for (int k = 1; k < GRIDCOLS; k++)
						{
							li.SubItems.Add(string.Empty);
						}
						li.SubItems.Add(Localizer2.GetLocalizedString("6577"));
						grid.Items.Add(li);
						continue;
					}
					// Cells 1..15 map to fields 35..49. For example, a subcatchment "S1" draining
					// to node "J1" gets aquifer "S1AQ" in cell 1, "J1" in cell 2 and the node's
					// rim elevation in cell 3, followed by the fixed defaults.
					string name_AQ = name + "AQ";
					li.SubItems.Add(name_AQ);
					li.SubItems.Add(node);
					// The aquifer row is created in the same pass, so the two grids and `aquifers`
					// grow together, with one entry per resolved subcatchment.
					AddAquifer(name_AQ, invertElev);
					li.SubItems.Add(rimElev); //rim elevation
					li.SubItems.Add("0.1");
					li.SubItems.Add("1");
					li.SubItems.Add("0.1");
					li.SubItems.Add("1");
					li.SubItems.Add("0");
					li.SubItems.Add("0");
					li.SubItems.Add("-99");
					li.SubItems.Add("-99");
					li.SubItems.Add("-99");
					li.SubItems.Add("-99");
					li.SubItems.Add("");
					li.SubItems.Add("");

					li.Tag = shp.Uid;
					// A rim elevation at or below the invert adds a warning in cell 16. Unparsable
					// text compares as zero, so two blank elevations also trigger the warning.
					if (AppHelpers.ParseDoubleOrZero(rimElev) <= AppHelpers.ParseDoubleOrZero(invertElev))
					{
						li.SubItems.Add(Localizer2.GetLocalizedString("6725"));
					}
					grid.Items.Add(li);

					j++;
				}

				// Only rows with more than 15 sub-items and an empty aquifer cell are turned red,
				// which in practice means the rows padded above for an unresolved outlet.
				for (int m = 0; m < grid.Items.Count; m++)
				{
					if (grid.Items[m].SubItems.Count > GRIDCOLS)
					{
						if (string.IsNullOrEmpty(grid.Items[m].SubItems[1].Text))
						{
							grid.Items[m].ForeColor = Color.Red;
							for (int n = 0; n < grid.Items[m].SubItems.Count; n++)
							{
								grid.Items[m].SubItems[n].ForeColor = Color.Red;
							}
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			if (j == 0)
			{
				lblResults.Text = Localizer2.GetLocalizedString("6726");
			}
			else
			{
				lblResults.Text = string.Format(Localizer2.GetLocalizedString("6727"), j);
			}
		}
	}
	//Gets the outlet node (if supported) and returns the invert and rim elevation 

	private string FindOutletNode(string outlet, out string invertElev, out string rimElev)
	{
		// When the outlet name is not found as a node, the code follows the chain: it fetches the
		// shape of that name through method_55 and reads that shape's own Outlet field, until a
		// node turns up. For example, S2 → S3 → J5 returns "J5". A name seen twice, as in S2 → S3
		// → S2, ends the walk with null, so cycles cannot loop forever.
		invertElev = rimElev = null;
		string result = null;
		TGIS_Shape nodeShape = formMain.gclass27_0.method_61(outlet);
		var visitedOutlets = new HashSet<string>();
		while (nodeShape == null)
		{
			var shp = formMain.gclass27_0.method_55(outlet);
			if (shp == null || !visitedOutlets.Add(outlet))
			{
				break;
			}
			shp = shp.MakeEditable();
			outlet = AppHelpers.GetShapeFieldString(shp, "Outlet");
			nodeShape = formMain.gclass27_0.method_61(outlet);
		}

		// Both elevations stay null when no node was reached.
		if (nodeShape != null)
		{
			result = outlet;
			nodeShape = nodeShape.MakeEditable();
			invertElev = AppHelpers.GetShapeFieldString(nodeShape, "InvertElev");
			rimElev = AppHelpers.GetShapeFieldString(nodeShape, "RimElev");
		}
		return result;
	}

	/// <summary>
	/// Creates a TAquifer with its default data and writes invertElev into data slots 10 and 11 of
	/// both the object and its grid row. Every other cell shows the default as it is.
	/// </summary>
	private void AddAquifer(string aquiferName, string invertElev)
	{
		PCSWMM.TAquifer aquifer = new PCSWMM.TAquifer();
		aquifer.ID = aquiferName;
		var li = new System.Windows.Forms.ListViewItem(aquiferName);
        for (int i = 1; i < aquifer.Data.Length; i++)
        {
            if (i == 10 || i == 11)
			{
				li.SubItems.Add(invertElev);
				aquifer.Data[i] = invertElev;
				continue;
			}
			li.SubItems.Add(aquifer.Data[i]);
		}

		gridAquifer.Items.Add(li);
		aquifers.Add(aquifer);

	}

	/// <summary>
	/// Zooming is triggered only when the box is ticked. Unticking just returns focus to the grid.
	/// </summary>
	private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
	{
		if (chkCenterSelection.Checked)
		{
			formMain.ZoomToLayers(true);
		}
		grid.Focus();
	}

	/// <summary>
	/// Copies whichever grid is on the active tab as tab-separated text, with a header line
	/// followed by one line per row.
	/// </summary>
	private void btnCopy_Click(object sender, EventArgs e)
	{
		int i;
		StringBuilder stringBuilder = new StringBuilder();
		string value = null;

		if (formMain.GetRealtimeRunManager().method_0())
		{
			formMain.GetRealtimeRunManager().ShowHelp();
			return;
		}
		// This local variable hides the field of the same name, so the rest of the method works on
		// the chosen tab's grid.
		NListView grid;
		if (tabControl.SelectedTab == ntpAquifer)
		{
			grid = gridAquifer;
		}
		else
		{
			grid = this.grid;
		}

		for (i = 0; i < grid.Columns.Count; i++)
		{

			if (i == 0)
			{
				value = grid.Columns[i].Text;
			}
			else
			{
				value = value + "\t" + grid.Columns[i].Text;
			}
		}
		stringBuilder.AppendLine(value);

		for (i = 0; i < grid.Items.Count; i++)
		{
			for (int j = 0; j < grid.Columns.Count; j++)
			{
				// Rows can have fewer cells than columns (a padded row has 16 for 17 columns), so
				// each line stops at the row's own cell count.
				if (j >= grid.Items[i].SubItems.Count)
				{
					break;
				}
				if (j == 0)
				{
					value = grid.Items[i].SubItems[j].Text;
				}
				else
				{
					value = value + "\t" + grid.Items[i].SubItems[j].Text;
				}
			}
			stringBuilder.AppendLine(value);
		}
		value = stringBuilder.ToString();
		System.Windows.Forms.Clipboard.SetText(value);
		grid.Focus();
	}

	private void btnReport_Click(object sender, EventArgs e)
	{
		if (formMain.GetRealtimeRunManager().method_0())
		{
			formMain.GetRealtimeRunManager().ShowHelp();
			return;
		}
		ShowReport();
		grid.Focus();
	}

	/// <summary>
	/// Any pending selection is pushed to the map first. A right click then also opens the Select
	/// All menu.
	/// </summary>
	private void grid_MouseUp(object sender, MouseEventArgs e)
	{
		try
		{
			if (selectionChanged)
			{
				SelectOnMap();
			}
			if (e != null && e.Button == MouseButtons.Right)
			{
				gridContextMenu.Show(sender, Cursor.Position);

			}
		}
		catch (Exception e2)
		{
			Console.Write(e2.ToString());
		}
	}

	private void grid_KeyUp(object sender, KeyEventArgs e)
	{
		if (selectionChanged)
		{
			SelectOnMap();
		}
	}

	private void grid_SelectedIndexChanged(object sender, EventArgs e)
	{
		selectionChanged = true;
	}
	/// <summary>
	/// Every row's Tag holds the shape Uid set in AnalyzeSubcatchments, and it is unboxed here to
	/// look the shape up again.
	/// </summary>
	private TGIS_Shape GetShapeForItem(ListViewItem item)
	{
		long uid = (long)item.Tag;
		return subcatchmentLayer.GetShape(uid);

	}

	/// <summary>
	/// The flag is cleared before processing, so a later mouse or key release does not repeat the
	/// same map selection.
	/// </summary>
	private void SelectOnMap()
	{
		selectionChanged = false;
		ShapeSelection map = new ShapeSelection(grid, chkCenterSelection.Checked, false, null);
		map.ProcessSelectedShapes(new Func<ListViewItem, TGIS_Shape>(GetShapeForItem), subcatchmentLayer, null);

	}

	/// <summary>
	/// Merges the generated aquifers into project list 28, asking the user about each ID conflict.
	/// It then writes GrndWater = "Yes" and the fifteen grid values onto each subcatchment whose
	/// row resolved an outlet.
	/// </summary>
	private void ApplyGroundwater()
	{
		long uid;
		string format = Localizer2.GetLocalizedString("408");
        //The number of existing aquifers before the command
        int nExistingAq = formMain.GetProject().Lists[28].Count;
        // These two flags remember a "to all" answer, so later conflicts are handled without
        // another prompt.
        bool replaceAll = false;
        bool replaceNone = false;
		int i;
		for (i = 0; i < aquifers.Count; i++)
		{
			PCSWMM.TAquifer aq = aquifers[i];
            if (formMain.GetProject().Lists[28].ContainsKey(aq.ID))
            {
                if (replaceAll)
                {
                    formMain.GetProject().Lists[28].Remove(aq.ID);
                }
                else
                {
                    if (replaceNone)
                    {
                        //do not replace
                        continue;
                    }
                    string text = string.Format(format, formMain.GetProject().GetListDisplayName(28), aq.ID);
                    // For Yes2All and Yes, control falls through to the remove below and the
                    // aquifer is replaced. No skips only this aquifer; No2All skips it and every
                    // later conflict.
                    DlgResult dlgResult = FormMessage.ShowTextWithKindAndIcon(text, MessageButtons.YesYesAllNoNoAll, MessageBoxIcon.Question);
					if (dlgResult == DlgResult.Yes2All)
					{
						replaceAll = true; 
					}
					else if (dlgResult == DlgResult.No2All)
					{
						replaceNone = true;
					}
					else if (dlgResult == DlgResult.No)
					{
						continue;
					}
					if (replaceNone)
					{
						continue;
					}
					//We will remove old and add new, otherwise add new

                    formMain.GetProject().Lists[28].Remove(aq.ID);
                }
            }
			// Reached for a new ID or after the old entry was removed, so each ID is present at
			// most once.
			formMain.GetProject().Lists[28].Add(aq.ID, aq);
        }

		List<string> fields = new List<string>();
        fields.Add("GrndWater");
		// The field list needs the same 35..49 range as the columns, because the expression fields
		// are resolved from these names.
		for (i = 35; i <= 49; i++)
		{
			string name = FieldCatalog.GetSubcatchmentFields()[i].ShortName;
			fields.Add(name);

		}
        var linkfields = LayerFieldConfig.GetFieldsByNames(subcatchmentLayer, fields.ToArray());
		for (i = 0; i < grid.Items.Count; i++)
		{
			uid = (long)grid.Items[i].Tag;
			var shp = subcatchmentLayer.GetShape(uid);
			// Rows with an empty aquifer cell, meaning an unresolved outlet, are left untouched.
			if (shp != null && !string.IsNullOrEmpty(grid.Items[i].SubItems[1].Text))
			{
				shp = shp.MakeEditable();

				
                formMain.SetShapeAttribute(shp, "GrndWater", "Yes", true, null, false);
				for (int j = 35; j <= 49; j++)
				{
					string name = FieldCatalog.GetSubcatchmentFields()[j].ShortName;
					// Field j takes cell j − 34: field 35 gets cell 1 (the aquifer name) and field
					// 49 gets cell 15. The loop stops early if a row has fewer cells.
					int num3 = j - 35 + 1;
					if (num3 >= grid.Items[i].SubItems.Count)
					{
						break;
					}
					string value = grid.Items[i].SubItems[num3].Text;
					formMain.SetShapeAttribute(shp, name, value, false, null, false);
				}
				// Runs after all fields are written, so that expressions can see the new values.
				ShapeExtensions.ApplyExpressionFields(shp, linkfields);


			}
		}

		formMain.RefreshStatusSafe(true);
		formMain.RefreshStableView();
		formMain.RefreshAttributesAsync();

		long nNewAq = formMain.GetProject().Lists[28].Count;
		// The galleries are refreshed only when this run created the first aquifers in the
		// project.
		if (nExistingAq == 0&& nNewAq > 0)
		{
			formMain.ProjectCtrl.RefreshGallery();
			formMain.GIStable.RefreshGallery(formMain.GIStable.IsFiltered());
		}

	}

	/// <summary>
	/// Writes to the log a header line, the first line of the results label, and then both grids.
	/// It writes nothing but an empty message when the groundwater grid has no rows.
	/// </summary>
	private void ShowReport()
	{
		string str;
		StringBuilder stringBuilder = new StringBuilder();
		if (grid.Items.Count > 0)
		{
			stringBuilder.AppendLine(AppHelpers.BuildCopyrightLine(this.Text, formMain.gclass1_0.string_124));
			str = lblResults.Text;
			// The results label may hold several lines, and only the text before the first line
			// break is kept.
			int num3 = str.IndexOf("\r\n");
			if (num3 > 0)
			{
				str = str.Substring(0, num3);
			}
			stringBuilder.AppendLine(str);
			stringBuilder.AppendLine();

			AppendGridText(stringBuilder, grid);
			stringBuilder.AppendLine();
			AppendGridText(stringBuilder, gridAquifer);
		}
		str = stringBuilder.ToString();
		formMain.WriteLogMessage(str, this.Text);
	}


	private void AppendGridText(StringBuilder stringBuilder, NListView listView)
	{
		int i;
		string value = null;
		for (i = 0; i < listView.Columns.Count; i++)
		{
			if (i == 0)
			{
				value = listView.Columns[i].Text;
			}
			else
			{
				value = value + "\t" + listView.Columns[i].Text;
			}
		}
		stringBuilder.AppendLine(value);

		for (i = 0; i < listView.Items.Count; i++)
		{
			// Each row line holds only cells 0–8, with the first eight padded to 10 characters,
			// while the header lists every column. Every row must have at least nine cells.
			value = AppHelpers.PadWithSpaces(10, listView.Items[i].SubItems[0].Text) + "\t" + AppHelpers.PadWithSpaces(10, listView.Items[i].SubItems[1].Text) + "\t" + AppHelpers.PadWithSpaces(10, listView.Items[i].SubItems[2].Text) + "\t" + AppHelpers.PadWithSpaces(10, listView.Items[i].SubItems[3].Text) + "\t" + AppHelpers.PadWithSpaces(10, listView.Items[i].SubItems[4].Text) + "\t" + AppHelpers.PadWithSpaces(10, listView.Items[i].SubItems[5].Text) + "\t" + AppHelpers.PadWithSpaces(10, listView.Items[i].SubItems[6].Text) + "\t" + AppHelpers.PadWithSpaces(10, listView.Items[i].SubItems[7].Text) + "\t" + listView.Items[i].SubItems[8].Text;
			stringBuilder.AppendLine(value);
		}
	}

	/// <summary>
	/// Selects every groundwater row and pushes the selection to the map. This is the context-menu
	/// command that InitializeComponent binds to Ctrl+A.
	/// </summary>
	private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		for (int i = 0; i < grid.Items.Count; i++)
		{
			grid.Items[i].Selected = true;
		}
		grid.Refresh();
		if (selectionChanged)
		{
			SelectOnMap();
		}
		grid.Focus();
	}

	private void FormGroundwater_FormClosing(object sender, FormClosingEventArgs e)
	{
		// Clears the Ctrl+A shortcut, detaches from the owner and disposes the context menu as the
		// form closes.
		optionsPopupCommand.Properties.Shortcut = null;
		Owner = null;
		AppHelpers.DisposeContextMenu(gridContextMenu);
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
	/// Designer layout. The constructor and the Load handler then replace most texts, the tab
	/// order, sizes and positions set here.
	/// </summary>
	private void InitializeComponent()
	{
		label3 = new Label();
		optionsPopupCommand = new NCommand();
		gridContextMenu = new TimedContextMenu();
		lblResults = new Label();
		timeLabel = new Label();
		btnAnalyze = new NButton();
		btnCancel = new NButton();
		chkSelectedOnly = new NCheckBox();
		pnlMain = new Panel();
		grid = new NListView();
		chkCenterSelection = new NCheckBox();
		btnReport = new NButton();
		btnCopy = new NButton();
		pnlResults = new Panel();
		tabControl = new Control4();
		ntpGroundwater = new NTabPage();
		ntpAquifer = new NTabPage();
		gridAquifer = new NListView();
		pnlMain.SuspendLayout();
		pnlResults.SuspendLayout();
		tabControl.SuspendLayout();
		ntpGroundwater.SuspendLayout();
		ntpAquifer.SuspendLayout();
		this.SuspendLayout();
		// 
		// label3
		// 
		label3.AutoSize = true;
		label3.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
		label3.Location = new Point(25, 29);
		label3.Name = "label3";
		label3.Size = new Size(194, 13);
		label3.TabIndex = 0;
		label3.Text = "Setup groundwater component(s)";
		// 
		// optionsPopupCommand
		// 
		optionsPopupCommand.Properties.Shortcut = new NShortcut(Keys.A, Keys.Control);
		optionsPopupCommand.Properties.Text = "Select All";
		// 
		// gridContextMenu
		// 
		gridContextMenu.Commands.AddRange(new NCommand[] { optionsPopupCommand });
		gridContextMenu.MenuOptions.ColumnOnLeft = false;
		// 
		// lblResults
		// 
		lblResults.AutoSize = true;
		lblResults.Location = new Point(3, 2);
		lblResults.Name = "lblResults";
		lblResults.Size = new Size(29, 13);
		lblResults.TabIndex = 53;
		lblResults.Text = "label";
		// 
		// timeLabel
		// 
		timeLabel.AutoSize = true;
		timeLabel.Location = new Point(25, 49);
		timeLabel.Name = "lbl";
		timeLabel.Size = new Size(65, 13);
		timeLabel.TabIndex = 1;
		timeLabel.Text = "place holder";
		// 
		// btnAnalyze
		// 
		btnAnalyze.Location = new Point(353, 171);
		btnAnalyze.Name = "btnAnalyze";
		btnAnalyze.Size = new Size(75, 23);
		btnAnalyze.TabIndex = 79;
		btnAnalyze.Text = "&Analyze...";
		// 
		// btnCancel
		// 
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(434, 171);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 80;
		btnCancel.Text = "&Cancel";
		// 
		// chkSelectedOnly
		// 
		chkSelectedOnly.ButtonProperties.BorderOffset = 2;
		chkSelectedOnly.Location = new Point(28, 143);
		chkSelectedOnly.Name = "chkSelectedOnly";
		chkSelectedOnly.Size = new Size(244, 17);
		chkSelectedOnly.TabIndex = 10;
		chkSelectedOnly.Text = "Selected nodes only";
		// 
		// pnlMain
		// 
		pnlMain.Controls.Add(label3);
		pnlMain.Controls.Add(timeLabel);
		pnlMain.Controls.Add(chkSelectedOnly);
		pnlMain.Location = new Point(0, 0);
		pnlMain.Name = "pnlMain";
		pnlMain.Size = new Size(532, 166);
		pnlMain.TabIndex = 82;
		// 
		// grid
		// 
		grid.AlternateRowColorBackColor = Color.Empty;
		grid.AlternateRows = true;
		grid.BackColor = Color.FromArgb(245, 245, 245);
		grid.Dock = DockStyle.Fill;
		grid.ForeColor = Color.FromArgb(0, 0, 0);
		grid.FullRowSelect = true;
		grid.GridLines = true;
		grid.HeaderHeight = 32;
		grid.Location = new Point(0, 0);
		grid.Name = "grid";
		grid.Size = new Size(913, 468);
		grid.TabIndex = 2;
		grid.UseCompatibleStateImageBehavior = false;
		grid.View = View.Details;
		// 
		// chkCenterSelection
		// 
		chkCenterSelection.ButtonProperties.BorderOffset = 2;
		chkCenterSelection.Location = new Point(873, 8);
		chkCenterSelection.Name = "chkCenterSelection";
		chkCenterSelection.Size = new Size(107, 17);
		chkCenterSelection.TabIndex = 1;
		chkCenterSelection.Text = "Center selection";
		// 
		// btnReport
		// 
		btnReport.Location = new Point(701, 555);
		btnReport.Name = "btnReport";
		btnReport.Size = new Size(75, 23);
		btnReport.TabIndex = 78;
		btnReport.Text = "Report";
		// 
		// btnCopy
		// 
		btnCopy.Location = new Point(620, 555);
		btnCopy.Name = "btnCopy";
		btnCopy.Size = new Size(75, 23);
		btnCopy.TabIndex = 77;
		btnCopy.Text = "Copy";
		// 
		// pnlResults
		// 
		pnlResults.Controls.Add(tabControl);
		pnlResults.Controls.Add(chkCenterSelection);
		pnlResults.Controls.Add(lblResults);
		pnlResults.Location = new Point(578, 19);
		pnlResults.Name = "pnlResults";
		pnlResults.Size = new Size(983, 599);
		pnlResults.TabIndex = 81;
		// 
		// tabControl
		// 
		tabControl.Controls.Add(ntpAquifer);
		tabControl.Controls.Add(ntpGroundwater);
		tabControl.Location = new Point(1, 38);
		tabControl.Name = "ntc";
		tabControl.Padding = new Padding(4, 29, 4, 4);
		tabControl.Selectable = true;
		tabControl.SelectedIndex = 1;
		tabControl.Size = new Size(981, 561);
		tabControl.TabIndex = 54;
		// 
		// ntpGroundwater
		// 
		ntpGroundwater.Controls.Add(grid);
		ntpGroundwater.Location = new Point(4, 29);
		ntpGroundwater.Name = "ntpGroundwater";
		ntpGroundwater.Size = new Size(913, 468);
		ntpGroundwater.TabIndex = 1;
		ntpGroundwater.Text = "Groundwater";
		// 
		// ntpAquifer
		// 
		ntpAquifer.Controls.Add(gridAquifer);
		ntpAquifer.Location = new Point(4, 29);
		ntpAquifer.Name = "ntpAquifer";
		ntpAquifer.Size = new Size(973, 528);
		ntpAquifer.TabIndex = 2;
		ntpAquifer.Text = "Aquifer";
		// 
		// gridAquifer
		// 
		gridAquifer.AlternateRowColorBackColor = Color.Empty;
		gridAquifer.AlternateRows = true;
		gridAquifer.BackColor = Color.FromArgb(245, 245, 245);
		gridAquifer.Dock = DockStyle.Fill;
		gridAquifer.ForeColor = Color.FromArgb(0, 0, 0);
		gridAquifer.FullRowSelect = true;
		gridAquifer.GridLines = true;
		gridAquifer.HeaderHeight = 32;
		gridAquifer.Location = new Point(0, 0);
		gridAquifer.Name = "gridAquifer";
		gridAquifer.Size = new Size(973, 528);
		gridAquifer.TabIndex = 83;
		gridAquifer.UseCompatibleStateImageBehavior = false;
		gridAquifer.View = View.Details;
		// 
		// FormGroundwater
		// 
		AcceptButton = btnAnalyze;
		this.AutoScaleDimensions = new SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		CancelButton = btnCancel;
		ClientSize = new Size(1535, 610);
		this.Controls.Add(btnAnalyze);
		this.Controls.Add(btnCancel);
		this.Controls.Add(pnlMain);
		this.Controls.Add(btnReport);
		this.Controls.Add(btnCopy);
		this.Controls.Add(pnlResults);
		FormBorderStyle = FormBorderStyle.Fixed3D;
		MaximizeBox = false;
		MinimizeBox = false;
		this.Name = "FormGroundwater";
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterScreen;
		this.Text = "FormGroundwater";
		pnlMain.ResumeLayout(false);
		pnlMain.PerformLayout();
		pnlResults.ResumeLayout(false);
		pnlResults.PerformLayout();
		tabControl.ResumeLayout(false);
		ntpGroundwater.ResumeLayout(false);
		ntpAquifer.ResumeLayout(false);
		this.ResumeLayout(false);
	}

}
