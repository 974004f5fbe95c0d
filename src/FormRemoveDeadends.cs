/*
 * Finds nodes that nothing feeds and lets the user select them on the map or delete them. When the
 * form is first shown, it gathers two sets of node IDs to skip: locations named in FLOW functions
 * of "USE INFLOWS" interface files, and nodes named by subcatchment groundwater data. Analyze
 * tests every node in the project list at index 4 against IsDeadend, skipping both sets, and fills
 * the grid. The first run also switches the form to its results layout. SelectedIndexChanged only
 * raises selectionChanged; mouse-up, key-up and Select All consume that flag so the map selection
 * is synced once per user gesture.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using TatukGIS.NDK;

public class FormRemoveDeadends : HelpAwareForm
{
	/// <summary>
	/// Column positions in the grid, in the same order as columnHeaders; GetShapeForItem reads the
	/// text in column 1 and btnDelete_Click reads the ID in column 0.
	/// </summary>
	private const int ColumnId = 0;

	private const int ColumnType = 1;

	private const int ColumnNote = 2;

	private FormMain formMain;

	/// <summary>
	/// Keys are node IDs compared case-insensitively; only the keys are read. Null until the Shown
	/// handler builds it.
	/// </summary>
	private Dictionary<string, int> inflowNodeIds;

	private Dictionary<string, int> groundwaterNodeIds;

	/// <summary>
	/// Set on every index change and cleared by SelectShapes, so a drag or shift-selection triggers
	/// one map update instead of one per changed row.
	/// </summary>
	private bool selectionChanged;

	private readonly string[] columnHeaders = new string[]
	{
		Localizer2.GetLocalizedString("1826"),
		Localizer2.GetLocalizedString("1158"),
		Localizer2.GetLocalizedString("6724")
	};

	private readonly string noDeadendsText = Localizer2.GetLocalizedString("6797");

	private readonly string deadendsFoundFormat = Localizer2.GetLocalizedString("6798");

	private IContainer components;

	private Panel pnlMain;

	private Label label5;

	private Label lblNote;

	private NButton btnSelectAll;

	private NButton btnDelete;

	private NButton btnClose;

	private NButton btnAnalyze;

	private Panel pnlResults;

	private NListView grid;

	private NCheckBox chkCenterSelection;

	private Label timeLabel;

	public FormRemoveDeadends(FormMain mainForm)
	{
		this.HelpTopic = 70;
		this.InitializeComponent();
		this.formMain = mainForm;
		this.Owner = mainForm;
		this.btnSelectAll.Text = Localizer2.GetLocalizedString("13");
		this.btnDelete.Text = Localizer2.GetLocalizedString("35");
		this.btnClose.Text = Localizer2.GetLocalizedString("168");
		this.btnAnalyze.Text = Localizer2.GetLocalizedString("6799");
		this.chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
		this.timeLabel.Text = string.Empty;
		this.lblNote.Text = Localizer2.GetLocalizedString("6800");
		this.Text = Localizer2.GetLocalizedString("6801");
		this.label5.Text = this.Text;
		FormMain.ApplyButtonTheme(this);
		this.label5.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
		this.AcceptButton = this.btnAnalyze;
		this.CancelButton = this.btnClose;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = FormStartPosition.CenterScreen;
		this.FormBorderStyle = FormBorderStyle.Fixed3D;
		// Widens Select All to fit its localized text plus 10 px, but never shrinks it.
		int num = AppHelpers.MeasureTextWidth(this.btnSelectAll.Text, this.btnSelectAll.Font) + 10;
		if (num > this.btnSelectAll.Width)
		{
			this.btnSelectAll.Width = num;
		}
		// If the localized note runs past the Close button, Close is right-aligned to the note and
		// Analyze sits 6 px to its left. For example, a note right edge of 450 gives Close at 375
		// and Analyze at 375 - 6 - 75 = 294.
		num = this.lblNote.Bounds.Right - this.btnClose.Width;
		if (num > this.btnClose.Location.X)
		{
			this.btnClose.Location = new Point(num, this.btnClose.Location.Y);
			num = num - 6 - this.btnAnalyze.Width;
			this.btnAnalyze.Location = new Point(num, this.btnAnalyze.Location.Y);
		}
		// Sizes the client area to leave a 12 px margin past the Close button, which drops the
		// large designer size.
		this.ClientSize = new Size(this.btnClose.Bounds.Right + 12, this.btnClose.Bounds.Bottom + 12);
		this.pnlMain.Width = this.ClientSize.Width;
		this.Load += this.FormRemoveDeadends_Load;
		this.btnClose.Click += this.btnClose_Click;
		this.btnAnalyze.Click += this.btnAnalyze_Click;
		this.btnSelectAll.Click += this.btnSelectAll_Click;
		this.btnDelete.Click += this.btnDelete_Click;
		this.chkCenterSelection.CheckedChanged += this.chkCenterSelection_CheckedChanged;
		this.grid.MouseUp += this.grid_MouseUp;
		this.grid.KeyUp += this.grid_KeyUp;
		this.grid.SelectedIndexChanged += this.grid_SelectedIndexChanged;
		this.Shown += this.FormRemoveDeadends_Shown;
	}

	private void FormRemoveDeadends_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		this.BackColor = NUIManager.Palette.Control;
		AppHelpers.ResizeCheckAndRadioButtons(this.pnlResults);
		for (int i = 0; i < this.columnHeaders.Length; i++)
		{
			string text = this.columnHeaders[i];
			this.grid.Columns.Add("col" + i.ToString(), text);
			this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, Nevron.UI.ImageTextRelation.ImageBeforeText, null, new Nevron.UI.NPadding(4, 2, 2, 4), true, SortMode.Alphabetical, true));
		}
		AppHelpers.StyleListView(this.grid);
		this.ShowResults(false);
	}

	private void FormRemoveDeadends_Shown(object sender, EventArgs e)
	{
		// Paints the form before the inflow files are loaded, since reading them may take a while.
		// Both ID sets are rebuilt each time the form is shown.
		this.Refresh();
		this.inflowNodeIds = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		this.groundwaterNodeIds = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		this.CollectInflowNodes(this.inflowNodeIds);
		this.CollectGroundwaterNodes(this.groundwaterNodeIds);
	}

	private void ShowResults(bool showResults)
	{
		this.pnlMain.Visible = !showResults;
		this.pnlResults.Visible = showResults;
		this.btnSelectAll.Visible = showResults;
		this.btnDelete.Visible = showResults;
	}

	private void btnClose_Click(object sender, EventArgs e)
	{
		this.Close();
	}

	private void btnAnalyze_Click(object sender, EventArgs e)
	{
		this.FindDeadends();
		// Layout switches only on the first run, while the results panel is still hidden; later
		// clicks only refill the grid.
		if (!this.pnlResults.Visible)
		{
			AppHelpers.StyleListView(this.grid);
			// The note column gets half the grid and the other two share the rest less 18 px. For
			// a 552 px grid: 276, then (276 - 18) / 2 = 129 each.
			int num = this.grid.Width / 2;
			this.grid.Columns[2].Width = num;
			num = (num - 18) / 2;
			this.grid.Columns[0].Width = num;
			this.grid.Columns[1].Width = num;
			this.formMain.RefreshAttributesAsync();
			this.pnlResults.BringToFront();
			this.pnlResults.Location = AppHelpers.ScalePoint(12, 39);
			this.ClientSize = new Size(this.pnlResults.Bounds.Right + 12, this.btnDelete.Bounds.Bottom + 12);
			this.btnClose.Location = new Point(this.ClientSize.Width - 12 - this.btnClose.Width, this.btnDelete.Location.Y);
			this.btnAnalyze.Location = new Point(this.btnClose.Location.X - 6 - this.btnAnalyze.Width, this.btnDelete.Location.Y);
			this.pnlResults.Visible = true;
			this.pnlResults.BringToFront();
			this.ShowResults(true);
			// Re-centers the resized form on the primary screen's working area.
			int x = (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
			int y = (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;
			this.Location = new Point(x, y);
			this.Refresh();
			this.btnAnalyze.Text = Localizer2.GetLocalizedString("6802");
			this.lblNote.Visible = false;
		}
	}

	private void FindDeadends()
	{
		try
		{
			AppHelpers.ShowWaitCursor();
			this.formMain.gclass34_0.PrepareProject();
			// Cleared first, so re-running replaces the list instead of adding to it.
			this.grid.Items.Clear();
			foreach (TNode tjunction in this.formMain.GetProject().Lists[4].Values)
			{
				if (!this.inflowNodeIds.ContainsKey(tjunction.ID) && !this.groundwaterNodeIds.ContainsKey(tjunction.ID) && this.IsDeadend(tjunction))
				{
					ListViewItem listViewItem = new ListViewItem(tjunction.ID);
					listViewItem.SubItems.Add(AppConstants.DisplayLabels()[1]);
					listViewItem.SubItems.Add(Localizer2.GetLocalizedString("6803"));
					TGIS_Shape tgis_Shape = tjunction.GetShape();
					if (tgis_Shape != null)
					{
						// The shape Uid is stored only when the node has a shape; otherwise Tag
						// stays null.
						listViewItem.Tag = tgis_Shape.Uid;
					}
					this.grid.Items.Add(listViewItem);
				}
			}
			if (this.grid.Items.Count == 0)
			{
				this.timeLabel.Text = this.noDeadendsText;
			}
			else
			{
				this.timeLabel.Text = string.Format(this.deadendsFoundFormat, this.grid.Items.Count);
			}
		}
		catch (Exception ex)
		{
			// Any failure is reported in a message box, and the cursor is restored in finally.
			FormMessage.ShowTextWithCaptionAndIcon(ex.Message, this.Text, MessageBoxIcon.Hand);
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	private void CollectGroundwaterNodes(Dictionary<string, int> ids)
	{
		foreach (TSubcatch tsubcatch in this.formMain.GetProject().Lists[3].Values)
		{
			if (tsubcatch.HasGroundWater)
			{
				// Element 1 of GWData is taken as the node ID; duplicates are skipped, so each ID
				// is stored once.
				string text = tsubcatch.GWData[1];
				if (!ids.ContainsKey(text))
				{
					ids.Add(text, 1);
				}
			}
		}
	}

	private void CollectInflowNodes(Dictionary<string, int> ids)
	{
		if (this.formMain.GetProject() == null)
		{
			return;
		}
		for (int i = 0; i < this.formMain.GetProject().IfaceFiles.Count; i++)
		{
			// Lines are upper-cased before matching. For USE INFLOWS "C:\A.TXT", Substring(4)
			// leaves INFLOWS "C:\A.TXT", and Substring(9) also skips the opening quote, leaving
			// C:\A.TXT" before the closing quote is cut.
			string text = this.formMain.GetProject().IfaceFiles[i].ToUpper();
			if (text.StartsWith("USE "))
			{
				text = text.Substring(4);
				if (text.StartsWith("INFLOWS "))
				{
					text = text.Substring(9);
					if (text.EndsWith("\""))
					{
						text = text.Substring(0, text.Length - 1);
					}
					FileType fileType = FileType.FromPath(text);
					if (fileType.LoadFromExternalFile(text, fileType))
					{
						for (int j = 0; j < fileType.Fns.Count; j++)
						{
							FunctionType functionType = fileType.Fns[j];
							// Only FLOW functions count. Each location ID is stored with its index
							// k, and the first occurrence wins.
							if (functionType.TypeIs("FLOW"))
							{
								for (int k = 0; k < functionType.Locations.Count; k++)
								{
									TimeSeriesType timeSeriesType = functionType.Locations[k];
									if (!ids.ContainsKey(timeSeriesType.ID))
									{
										ids.Add(timeSeriesType.ID, k);
									}
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// A node counts as a dead end only if no entry in its Links has it as Node2 and it has no
	/// outlet subcatchments, no direct or dry-weather inflow entries and no RDII. A null node
	/// returns false.
	/// </summary>
	private bool IsDeadend(TNode node)
	{
		if (node == null)
		{
			return false;
		}
		for (int i = 0; i < node.Links.Count; i++)
		{
			// The IDs are compared with string equality, which is case-sensitive, unlike the
			// lookups in the ID sets.
			if (node.Links[i].Node2 == node.ID)
			{
				return false;
			}
		}
		return !node.HasOutletSubs && (node.DXInflow == null || node.DXInflow.Count <= 0) && (node.DWInflow == null || node.DWInflow.Count <= 0) && !node.HasRDII;
	}

	private void btnDelete_Click(object sender, EventArgs e)
	{
		List<ListViewItem> list = ShapeSelection.GetSelectedItems(this.grid);
		if (list.Count == 0)
		{
			return;
		}
		// If either realtime run manager check returns true, its help is shown and nothing is
		// deleted.
		if (this.formMain.GetRealtimeRunManager().method_0() || this.formMain.GetRealtimeRunManager().method_1())
		{
			this.formMain.GetRealtimeRunManager().ShowHelp();
			return;
		}
		if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("6804"), list.Count), MessageButtons.YesNo, MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
		{
			this.grid.Focus();
			return;
		}
		bool flag = false;
		try
		{
			string text = AppConstants.ObjectTypeNames[1];
			// Objects are deleted by the ID in column 0 under the type name at ObjectTypeNames[1].
			// If a delete throws, the loop stops: objects already deleted stay deleted and no grid
			// rows are removed.
			for (int i = 0; i < list.Count; i++)
			{
				string text2 = list[i].SubItems[0].Text;
				this.formMain.gclass27_0.DeleteObject(text, text2, true);
				flag = true;
			}
			// Runs backwards so that RemoveAt does not shift rows not yet visited. With rows 1 and
			// 3 selected, removing 3 first leaves row 1 at the same index.
			for (int i = this.grid.Items.Count - 1; i >= 0; i--)
			{
				if (this.grid.Items[i].Selected)
				{
					this.grid.Items.RemoveAt(i);
				}
			}
			if (flag)
			{
				// The map, status, attributes and views are refreshed only when at least one
				// delete call returned.
				ViewerExtensions.InvalidateMapSafe(this.formMain.tgis_ViewerWnd_0);
				this.formMain.RefreshStatusSafe(true);
				this.formMain.RefreshAttributesAsync();
				this.formMain.RefreshStableView();
				this.timeLabel.Text = null;
			}
			this.grid.Focus();
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	private void btnSelectAll_Click(object sender, EventArgs e)
	{
		FormSelectOrphans.SelectAllItems(this.grid);
		if (this.selectionChanged)
		{
			this.SelectShapes();
		}
		// Delete is enabled whenever the grid has rows, whether or not any are selected.
		this.btnDelete.Enabled = (this.grid.Items.Count > 0);
		this.grid.Focus();
	}

	private void grid_MouseUp(object sender, MouseEventArgs e)
	{
		try
		{
			if (this.selectionChanged)
			{
				this.SelectShapes();
			}
		}
		catch (Exception ex)
		{
			// Selection errors on mouse-up are written to the console rather than shown.
			Console.Write(ex.ToString());
		}
	}

	private void grid_KeyUp(object sender, KeyEventArgs e)
	{
		if (this.selectionChanged)
		{
			this.SelectShapes();
		}
	}

	private void grid_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.selectionChanged = true;
	}

	private TGIS_Shape GetShapeForItem(ListViewItem item)
	{
		// The type label in column 1 is turned into a type index, which the main form uses with
		// the item to find the shape.
		int num = this.formMain.FindTypeIndexByName(item.SubItems[1].Text);
		return this.formMain.FindShapeForItem(num, item);
	}

	private void SelectShapes()
	{
		// Cleared before processing, so events raised while the selection is processed set it
		// again rather than being lost.
		this.selectionChanged = false;
		new ShapeSelection(this.grid, this.chkCenterSelection.Checked, false, null).ProcessSelectedShapes(new Func<ListViewItem, TGIS_Shape>(this.GetShapeForItem), null, null);
	}

	private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
	{
		// Only the checked state zooms the map; unchecking does nothing besides refocusing the
		// grid.
		if (this.chkCenterSelection.Checked)
		{
			this.formMain.ZoomToLayers(true);
		}
		this.grid.Focus();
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
	/// Designer layout: the results panel starts far to the right at x = 728, and btnAnalyze_Click
	/// moves it to (12, 39). The large client size is replaced in the constructor.
	/// </summary>
	private void InitializeComponent()
	{
		this.pnlMain = new Panel();
		this.label5 = new Label();
		this.lblNote = new Label();
		this.btnSelectAll = new NButton();
		this.btnDelete = new NButton();
		this.btnClose = new NButton();
		this.btnAnalyze = new NButton();
		this.pnlResults = new Panel();
		this.grid = new NListView();
		this.chkCenterSelection = new NCheckBox();
		this.timeLabel = new Label();
		this.pnlMain.SuspendLayout();
		this.pnlResults.SuspendLayout();
		base.SuspendLayout();
		this.pnlMain.Controls.Add(this.label5);
		this.pnlMain.Controls.Add(this.lblNote);
		this.pnlMain.Location = new Point(0, 0);
		this.pnlMain.Name = "pnlMain";
		this.pnlMain.Size = new Size(397, 101);
		this.pnlMain.TabIndex = 66;
		this.label5.AutoSize = true;
		this.label5.Location = new Point(24, 20);
		this.label5.Name = "label5";
		this.label5.Size = new Size(182, 13);
		this.label5.TabIndex = 12;
		this.label5.Text = "Select SWMM5 orphan entities";
		this.lblNote.AutoSize = true;
		this.lblNote.Location = new Point(23, 40);
		this.lblNote.Name = "lblNote";
		this.lblNote.Size = new Size(0, 13);
		this.lblNote.TabIndex = 11;
		this.btnSelectAll.Location = new Point(99, 413);
		this.btnSelectAll.Name = "btnSelectAll";
		this.btnSelectAll.Size = new Size(75, 23);
		this.btnSelectAll.TabIndex = 61;
		this.btnSelectAll.Text = "Select All";
		this.btnDelete.Location = new Point(18, 413);
		this.btnDelete.Name = "btnDelete";
		this.btnDelete.Size = new Size(75, 23);
		this.btnDelete.TabIndex = 60;
		this.btnDelete.Text = "Delete";
		this.btnClose.DialogResult = DialogResult.Cancel;
		this.btnClose.Location = new Point(322, 107);
		this.btnClose.Name = "btnClose";
		this.btnClose.Size = new Size(75, 23);
		this.btnClose.TabIndex = 64;
		this.btnClose.Text = "&Close";
		this.btnAnalyze.Location = new Point(241, 107);
		this.btnAnalyze.Name = "btnAnalyze";
		this.btnAnalyze.Size = new Size(75, 23);
		this.btnAnalyze.TabIndex = 63;
		this.btnAnalyze.Text = "Analyze";
		this.pnlResults.Controls.Add(this.grid);
		this.pnlResults.Controls.Add(this.chkCenterSelection);
		this.pnlResults.Controls.Add(this.timeLabel);
		this.pnlResults.Location = new Point(728, 39);
		this.pnlResults.Name = "pnlResults";
		this.pnlResults.Size = new Size(552, 358);
		this.pnlResults.TabIndex = 65;
		this.grid.AlternateRowColorBackColor = Color.Empty;
		this.grid.AlternateRows = true;
		this.grid.BackColor = Color.FromArgb(245, 245, 245);
		this.grid.ForeColor = Color.Red;
		this.grid.FullRowSelect = true;
		this.grid.GridLines = true;
		this.grid.HeaderHeight = 32;
		this.grid.Location = new Point(0, 34);
		this.grid.Name = "grid";
		this.grid.Size = new Size(552, 324);
		this.grid.TabIndex = 4;
		this.grid.UseCompatibleStateImageBehavior = false;
		this.grid.View = View.Details;
		this.chkCenterSelection.ButtonProperties.BorderOffset = 2;
		this.chkCenterSelection.Location = new Point(445, 0);
		this.chkCenterSelection.Name = "chkCenterSelection";
		this.chkCenterSelection.Size = new Size(107, 25);
		this.chkCenterSelection.TabIndex = 3;
		this.chkCenterSelection.Text = "Center selection";
		this.timeLabel.AutoSize = true;
		this.timeLabel.Location = new Point(8, 3);
		this.timeLabel.Name = "lbl";
		this.timeLabel.Size = new Size(29, 13);
		this.timeLabel.TabIndex = 53;
		this.timeLabel.Text = "label";
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new Size(1353, 555);
		base.Controls.Add(this.pnlMain);
		base.Controls.Add(this.btnSelectAll);
		base.Controls.Add(this.btnDelete);
		base.Controls.Add(this.btnClose);
		base.Controls.Add(this.btnAnalyze);
		base.Controls.Add(this.pnlResults);
		base.Name = "FormRemoveDeadends";
		this.pnlMain.ResumeLayout(false);
		this.pnlMain.PerformLayout();
		this.pnlResults.ResumeLayout(false);
		this.pnlResults.PerformLayout();
		base.ResumeLayout(false);
	}
}
