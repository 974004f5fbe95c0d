/*
 * A dialog that finds chains of links that start at a node with only one link, where that node is
 * the link's Node1, and follow Node2 onward through nodes that have exactly two links. The user
 * first sets a maximum total length and/or a maximum link count on the criteria panel. Select then
 * runs FindLaterals, lists the matching chains in the grid and swaps to the results panel. It also
 * renames the Select button, so the next click opens a text report instead. Picking rows selects
 * the chain's shapes on the map, and can also center the view and show a profile. The static
 * fields carry the criteria from one instance of the dialog to the next.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using System.Windows.Forms;

public class FormLaterals : HelpAwareForm
{
	/// <summary>
	/// Static, so every FormLaterals in the process shares these four values. They seed the
	/// controls in the constructor and are written back in FormClosing.
	/// </summary>
	private static bool lastUseLength = false;

	private static bool lastUseNumLinks = true;

	private static string lastLength = "60";

	private static int lastNumLinks = 1;

	/// <summary>
	/// Column titles for the grid and the report. Entry 1 is run through string.Format with the
	/// unit label in the constructor.
	/// </summary>
	private string[] columnHeaders;

	private const int LengthColumn = 1;

	private const int LinksColumn = 2;

	/// <summary>
	/// Localized Select caption. btnSelect_Click compares the button text against it to tell search
	/// mode from report mode.
	/// </summary>
	private string selectText;

	private System.ComponentModel.IContainer components;

	private FormMain formMain;

	private NButton btnBack;

	private System.Windows.Forms.Label lblOption;

	private NCheckBox chkLength;

	private CaptionTextBox txtLength;

	private NButton btnSelectAll;

	private NListView grid;

	private NCheckBox chkShowProfile;

	private System.Windows.Forms.Label lblNote;

	private System.Windows.Forms.Panel pnlMain;

	private System.Windows.Forms.Label lblTitle;

	private System.Windows.Forms.Label lblUnit;

	private NCheckBox chkNumLinks;

	private System.Windows.Forms.Panel pnlResults;

	private System.Windows.Forms.Label lblResults;

	private NCheckBox chkCenterSelection;

	private NButton btnSelect;

	private NButton btnClose;

	/// <summary>
	/// Chains kept by the last FindLaterals. Each grid row's Tag points at one of them.
	/// </summary>
	private System.Collections.Generic.List<ModelExporter> results;

	/// <summary>
	/// Set on every SelectedIndexChanged and cleared by ApplySelection, so the map update runs once
	/// per mouse-up or key-up rather than once per index change.
	/// </summary>
	private bool selectionChanged;

	private NCommand optionsPopupCommand;

	private SkinnedUpDown numLinks;

	private System.Windows.Forms.PictureBox pic2;

	private System.Windows.Forms.PictureBox pic1;

	private TimedContextMenu contextMenu;

	public FormLaterals(FormMain mainForm)
	{
		base.HelpTopic = 74;
		this.InitializeComponent();
		this.selectText = Localizer2.GetLocalizedString("6730");
		this.btnBack.Text = Localizer2.GetLocalizedString("1290");
		this.lblOption.Text = Localizer2.GetLocalizedString("6553") + AppConstants.ColonSeparator();
		this.chkLength.Text = AppConstants.DescriptionLabel;
		this.btnSelectAll.Text = Localizer2.GetLocalizedString("13");
		this.chkShowProfile.Text = Localizer2.GetLocalizedString("654");
		this.chkNumLinks.Text = Localizer2.GetLocalizedString("281");
		this.chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
		this.btnSelect.Text = Localizer2.GetLocalizedString("6730");
		this.btnClose.Text = Localizer2.GetLocalizedString("168");
		this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("13");
		this.columnHeaders = new string[]
		{
			Localizer2.GetLocalizedString("6728"),
			Localizer2.GetLocalizedString("6641"),
			Localizer2.GetLocalizedString("6729")
		};
		this.results = new System.Collections.Generic.List<ModelExporter>();
		this.formMain = mainForm;
		// The dialog is owned by the viewer's top-level form when that is a Form, otherwise by
		// formMain.
		if (this.formMain.tgis_ViewerWnd_0.TopLevelControl is System.Windows.Forms.Form)
		{
			base.Owner = (System.Windows.Forms.Form)this.formMain.tgis_ViewerWnd_0.TopLevelControl;
		}
		else
		{
			base.Owner = this.formMain;
		}
		AppHelpers.ConfigureDialog(this, this.btnSelect, this.btnClose, new System.Action<System.Windows.Forms.Form>(FormMain.ApplyButtonTheme));
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			this.lblTitle.Font = new System.Drawing.Font(this.Font.Name, this.Font.Size, System.Drawing.FontStyle.Bold);
		}
		if (mainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			this.lblUnit.Text = AppConstants.ApplyLabel;
		}
		else
		{
			this.lblUnit.Text = AppConstants.CancelLabel;
		}
		// Must run after lblUnit.Text is set, because the unit text fills the {0} placeholder in
		// the second column header.
		this.columnHeaders[1] = string.Format(this.columnHeaders[1], this.lblUnit.Text);
		this.Text = Localizer2.GetLocalizedString("803");
		base.Load += new System.EventHandler(this.FormLaterals_Load);
		base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormLaterals_FormClosing);
		this.optionsPopupCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.optionsPopupCommand_Click);
		this.grid.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grid_MouseUp);
		this.grid.KeyUp += new System.Windows.Forms.KeyEventHandler(this.grid_KeyUp);
		this.grid.SelectedIndexChanged += new System.EventHandler(this.grid_SelectedIndexChanged);
		this.chkCenterSelection.CheckedChanged += new System.EventHandler(this.chkCenterSelection_CheckedChanged);
		this.chkShowProfile.CheckedChanged += new System.EventHandler(this.chkShowProfile_CheckedChanged);
		this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
		this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
		this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
		this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
		this.lblTitle.Text = Localizer2.GetLocalizedString("803");
		// lblNote is AutoSize and is measured just below, so its localized text has to be set
		// before the width math.
		this.lblNote.Text = Localizer2.GetLocalizedString("6732");
		this.chkLength.Checked = FormLaterals.lastUseLength;
		this.chkNumLinks.Checked = FormLaterals.lastUseNumLinks;
		this.txtLength.Text = FormLaterals.lastLength;
		this.numLinks.Value = FormLaterals.lastNumLinks;
		// The client width mirrors the note's left margin on the right. For example, lblNote at X
		// 25 and width 400 gives 450, so btnClose goes to 355, pnlMain becomes 430 wide, btnSelect
		// goes to 274, btnBack to 193 and the grid becomes 413 wide.
		int num = this.lblNote.Location.X * 2 + this.lblNote.Width;
		base.ClientSize = new System.Drawing.Size(num, this.btnClose.Bounds.Bottom + 12);
		num -= 20 + this.btnClose.Width;
		this.btnClose.Location = new System.Drawing.Point(num, this.btnClose.Location.Y);
		this.pnlMain.Width = num + this.btnClose.Width;
		this.pnlMain.SendToBack();
		this.pnlResults.Width = base.ClientSize.Width;
		num -= 6 + this.btnSelect.Width;
		this.btnSelect.Location = new System.Drawing.Point(num, this.btnSelect.Location.Y);
		num -= 6 + this.btnBack.Width;
		this.btnBack.Location = new System.Drawing.Point(num, this.btnBack.Location.Y);
		num = this.pnlMain.Width - this.grid.Location.X;
		this.grid.Width = num;
		this.btnSelectAll.Location = new System.Drawing.Point(this.grid.Location.X, this.btnSelectAll.Location.Y);
		this.pnlResults.SendToBack();
	}

	private void FormLaterals_Load(object sender, System.EventArgs e)
	{
		// Columns and their extended header info are added in pairs by index, so grid.Columns[i]
		// already exists when its NHeaderColumnExtendedInfo is built.
		NUIManager.ApplyPalette(this);
		this.BackColor = NUIManager.Palette.Control;
		this.txtLength.KeyPress += new System.Windows.Forms.KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
		for (int i = 0; i < this.columnHeaders.Length; i++)
		{
			string stringParam = this.columnHeaders[i];
			this.grid.Columns.Add("col" + i, stringParam);
			this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[i], System.Drawing.ContentAlignment.MiddleCenter, System.Drawing.ContentAlignment.MiddleCenter, System.Drawing.ContentAlignment.MiddleCenter, Nevron.UI.ImageTextRelation.ImageAboveTextCenter, null, new Nevron.UI.NPadding(4, 2, 2, 4), true, Nevron.UI.WinForm.Controls.SortMode.PartialText, true));
		}
		this.ShowResultsPanel(false);
		// The designer places pnlResults far to the right. Moving it to the origin lets it occupy
		// the same spot as pnlMain once the two are swapped.
		this.pnlResults.Location = new System.Drawing.Point(0, 0);
		AppHelpers.ResizeCheckAndRadioButtons(this.pnlMain);
		AppHelpers.ResizeCheckAndRadioButtons(this.pnlResults);
		// Both glyph pictures line up 2 px past whichever checkbox is wider and are vertically
		// centered on their checkbox, less 1 px. The inputs follow 8 px after the picture and
		// lblUnit 6 px after txtLength.
		int right = this.chkLength.Bounds.Right;
		if (this.chkNumLinks.Bounds.Right > right)
		{
			right = this.chkNumLinks.Bounds.Right;
		}
		right += 2;
		this.pic1.Location = new System.Drawing.Point(right, this.chkNumLinks.Location.Y + (this.chkNumLinks.Height - this.pic1.Height) / 2 - 1);
		this.pic2.Location = new System.Drawing.Point(right, this.chkLength.Location.Y + (this.chkLength.Height - this.pic2.Height) / 2 - 1);
		right = right + this.pic2.Width + 8;
		this.txtLength.Location = new System.Drawing.Point(right, this.txtLength.Location.Y);
		this.numLinks.Location = new System.Drawing.Point(right, this.numLinks.Location.Y);
		right = right + this.txtLength.Width + 6;
		this.lblUnit.Location = new System.Drawing.Point(right, this.lblUnit.Location.Y);
		// Draws a '<' made of two lines meeting at (1,5) over a horizontal bar at y 10. One bitmap
		// is shared by both picture boxes.
		Bitmap image = new Bitmap(this.pic2.Width, this.pic2.Height);
		System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(image);
		graphics.SmoothingMode = SmoothingMode.AntiAlias;
		System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black);
		graphics.DrawLine(pen, 1, 5, 9, 1);
		graphics.DrawLine(pen, 1, 5, 9, 8);
		graphics.DrawLine(pen, 1, 10, 9, 10);
		this.pic2.Image = image;
		this.pic1.Image = image;
	}

	private void FormLaterals_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
	{
		// Saves the criteria for the next instance. The shortcut is cleared and the context menu
		// disposed so they do not outlive the form.
		FormLaterals.lastUseLength = this.chkLength.Checked;
		FormLaterals.lastLength = this.txtLength.Text;
		FormLaterals.lastUseNumLinks = this.chkNumLinks.Checked;
		FormLaterals.lastNumLinks = (int)this.numLinks.Value;
		this.optionsPopupCommand.Properties.Shortcut = null;
		base.Owner = null;
		AppHelpers.DisposeContextMenu(this.contextMenu);
	}

	private void ShowResultsPanel(bool showResults)
	{
		this.pnlMain.Visible = !showResults;
		this.pnlResults.Visible = showResults;
		this.btnBack.Visible = showResults;
	}

	/// <summary>
	/// Works in two modes keyed on the button text: the Select caption validates the criteria and
	/// searches, and any other caption shows the report. Any exception ends up in a message box.
	/// </summary>
	private void btnSelect_Click(object sender, System.EventArgs e)
	{
		try
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(this.btnSelect.Text, this.selectText))
			{
				// With the length criterion on, a blank or non-positive length is rejected.
				// Otherwise the links criterion must be on, so at least one filter always applies.
				if (this.chkLength.Checked)
				{
					string message = Localizer2.GetLocalizedString("6733");
					if (string.IsNullOrEmpty(this.txtLength.Text))
					{
						FormMessage.ShowTextWithIcon(message, System.Windows.Forms.MessageBoxIcon.Hand);
						this.txtLength.Focus();
						return;
					}
					if (AppHelpers.ParseDoubleOrZero(this.txtLength.Text) <= 0.0)
					{
						FormMessage.ShowTextWithIcon(message, System.Windows.Forms.MessageBoxIcon.Hand);
						this.txtLength.Focus();
						return;
					}
				}
				else if (!this.chkNumLinks.Checked)
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6734"), System.Windows.Forms.MessageBoxIcon.Hand);
					return;
				}
				this.FindLaterals();
				this.btnSelect.Text = Localizer2.GetLocalizedString("1360");
				this.ShowResultsPanel(true);
				// When nothing matches, the grid and Select all stay hidden and the form falls
				// back to a fixed scaled height.
				bool visible = this.grid.Items.Count > 0;
				this.btnSelectAll.Visible = visible;
				this.grid.Visible = visible;
				if (visible)
				{
					base.ClientSize = new System.Drawing.Size(this.pnlResults.Bounds.Right + 12, this.pnlResults.Bounds.Bottom + 20 + this.btnSelectAll.Height);
					this.ArrangeButtons();
				}
				else
				{
					base.Height = AppHelpers.ScaleVertical(222);
					this.ArrangeButtons();
				}
				this.btnSelectAll.Location = new System.Drawing.Point(this.grid.Location.X, this.btnClose.Location.Y);
				// Both result checkboxes are right-aligned to the grid's right edge, using the
				// wider of the two.
				int num = this.chkShowProfile.Width;
				if (num < this.chkCenterSelection.Width)
				{
					num = this.chkCenterSelection.Width;
				}
				num = this.grid.Bounds.Right - num;
				this.chkCenterSelection.Location = new System.Drawing.Point(num, this.chkCenterSelection.Location.Y);
				this.chkShowProfile.Location = new System.Drawing.Point(num, this.chkShowProfile.Location.Y);
				AppHelpers.StyleListView(this.grid);
				// Re-centers the resized form on the primary screen's working area.
				num = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - base.Width) / 2;
				int top = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - base.Height) / 2;
				base.Location = new System.Drawing.Point(num, top);
			}
			else
			{
				this.ShowResultsReport();
				this.grid.Focus();
			}
		}
		catch (System.Exception ex)
		{
			FormMessage.ShowTextWithIcon(ex.Message, System.Windows.Forms.MessageBoxIcon.Hand);
		}
	}

	/// <summary>
	/// Walks one chain from each candidate start node and keeps those that pass the enabled
	/// filters. Rows are appended to the grid without clearing it first; btnBack_Click is what
	/// empties the grid between searches.
	/// </summary>
	private void FindLaterals()
	{
		StringBuilder log = new StringBuilder();
		double maxLength = AppHelpers.ParseDoubleOrZero(this.txtLength.Text);
		int maxLinks = (int)this.numLinks.Value;
		this.formMain.gclass34_0.PrepareProject();
		List<TNode> nodes = new List<TNode>();
		// Candidates come from project lists 4 to 7: nodes with exactly one link that is that
		// link's Node1.
		for (int i = 4; i <= 7; i++)
		{
			foreach (TObject @object in this.formMain.GetProject().Lists[i].Values)
			{
				TNode tNode = (TNode)@object;
				if (tNode.Links.Count == 1 && tNode.ID == tNode.Links[0].Node1)
				{
					nodes.Add(tNode);
				}
			}
		}
		this.results.Clear();
		this.formMain.SetProgressBar(this.Text + "...", nodes.Count);
		for (int j = 0; j < nodes.Count; j++)
		{
			TNode tNode2 = nodes[j];
			TLink tLink = tNode2.Links[0];
			double totalLength = 0.0;
			bool brokenChain = false;
			ModelExporter @class = new ModelExporter();
			// Example: start A with link L1 to B. B has links L1 and L2, and L2.Node1 is B, so the
			// walk continues along L2 to C. If C has three links the walk stops, leaving Nodes [A,
			// B], Links [L1, L2] and EndNode C.
			while (true)
			{
				@class.Nodes.Add(tNode2);
				@class.Links.Add(tLink);
				// Only links whose ObjType is 8 add the value parsed from Data[5] to the total.
				// Other links count toward the link limit but add no length.
				if (tLink.ObjType == 8)
				{
					double linkLength = AppHelpers.ParseDoubleOrZero(tLink.Data[5]);
					totalLength += linkLength;
				}
				tNode2 = this.formMain.GetProject().GetNodeById(tLink.Node2);
				// A Node2 that cannot be found is logged, and the whole chain is dropped.
				if (tNode2 == null)
				{
					log.AppendLine(string.Format(Localizer2.GetLocalizedString("2870"), tLink.Node2, tLink.ID));
					brokenChain = true;
					break;
				}
				if (tNode2.Links.Count != 2)
				{
					break;
				}
				if (tNode2.Links[0].ID == tLink.ID)
				{
					tLink = tNode2.Links[1];
				}
				else
				{
					tLink = tNode2.Links[0];
				}
				// The chain also ends when the next link does not start at the current node.
				if (tLink.Node1 != tNode2.ID)
				{
					break;
				}
			}
			this.formMain.Step(j + 1);
			if (!brokenChain)
			{
				@class.EndNode = tNode2;
				@class.Offset = totalLength;
				// A chain is kept only if it passes each enabled filter, and equal values pass.
				// With a limit of 60, totals of 40 + 30 = 70 fail, while 60 passes.
				if (!this.chkLength.Checked || !(@class.Offset > maxLength))
				{
					if (!this.chkNumLinks.Checked || @class.Links.Count <= maxLinks)
					{
						this.results.Add(@class);
					}
				}
			}
		}
		// Unresolved-node messages are gathered during the walk and written to the log in one
		// call.
		if (log.Length > 0)
		{
			this.formMain.WriteLogMessage(log.ToString(), this.Text);
			log.Length = 0;
		}
		this.lblResults.Text = string.Format(Localizer2.GetLocalizedString("6735"), this.results.Count);
		for (int k = 0; k < this.results.Count; k++)
		{
			// Each row holds a 1-based number, the summed length and the link count. The Tag keeps
			// the chain for selection and profile display.
			ListViewItem listViewItem = new ListViewItem(string.Empty + (k + 1).ToString());
			listViewItem.SubItems.Add(this.results[k].Offset.ToString());
			listViewItem.SubItems.Add(this.results[k].Links.Count.ToString());
			listViewItem.Tag = this.results[k];
			this.grid.Items.Add(listViewItem);
		}
		this.formMain.CloseBar();
	}

	private void btnClose_Click(object sender, System.EventArgs e)
	{
		base.Close();
	}

	/// <summary>
	/// Builds a tab-separated text of the result rows, each cell padded to 10 characters, and shows
	/// it modally in a text editor. When GetRealtimeRunManager().method_0() returns true, it shows
	/// help instead and returns.
	/// </summary>
	private void ShowResultsReport()
	{
		StringBuilder report = new StringBuilder();
		if (this.formMain.GetRealtimeRunManager().method_0())
		{
			this.formMain.GetRealtimeRunManager().ShowHelp();
			return;
		}
		report.AppendLine(AppHelpers.BuildCopyrightLine(this.Text, this.formMain.gclass1_0.string_124));
		report.AppendLine(this.lblResults.Text);
		if (this.grid.Items.Count > 0)
		{
			string header = string.Format("          \t{0}  \t{1}", this.columnHeaders[1], this.columnHeaders[2]);
			report.AppendLine(header);
			for (int i = 0; i < this.grid.Items.Count; i++)
			{
				header = AppHelpers.PadWithSpaces(10, this.grid.Items[i].SubItems[0].Text);
				for (int j = 1; j < this.grid.Items[i].SubItems.Count; j++)
				{
					header = header + "\t" + AppHelpers.PadWithSpaces(10, this.grid.Items[i].SubItems[j].Text);
				}
				report.AppendLine(header);
			}
		}
		string defaultStr = report.ToString();
		FormTextEditor formTextEditor = new FormTextEditor(this, true, string.Format(Localizer2.GetLocalizedString("6736"), this.Text))
		{
			showActionButton = false
		};
		formTextEditor.SetEditorText(defaultStr);
		formTextEditor.ShowDialog();
		formTextEditor.Dispose();
	}

	private void optionsPopupCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		// The handler ignores its arguments, so nulls are fine here.
		this.btnSelectAll_Click(null, null);
	}

	private void grid_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
	{
		try
		{
			if (this.grid.Visible)
			{
				if (this.selectionChanged)
				{
					this.ApplySelection();
				}
				// A right-click opens the context menu at the cursor after any pending selection
				// has been applied. Exceptions are only written to the console.
				if (e != null && e.Button == System.Windows.Forms.MouseButtons.Right)
				{
					this.contextMenu.Show(sender, System.Windows.Forms.Cursor.Position);
				}
			}
		}
		catch (System.Exception ex)
		{
			System.Console.Write(ex.ToString());
		}
	}

	private void grid_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		if (this.selectionChanged)
		{
			this.ApplySelection();
		}
	}

	private void chkCenterSelection_CheckedChanged(object sender, System.EventArgs e)
	{
		// Runs on both check and uncheck. The current-layer switch inside CenterSelection happens
		// either way, but the zoom only happens when the box is checked.
		this.CenterSelection();
		this.grid.Focus();
	}

	private void btnBack_Click(object sender, System.EventArgs e)
	{
		this.grid.Visible = false;
		// The grid is emptied here because FindLaterals only appends rows. Restoring the Select
		// caption makes the next click search again.
		this.grid.Items.Clear();
		this.btnSelect.Text = this.selectText;
		this.ShowResultsPanel(false);
		base.Height = AppHelpers.ScaleVertical(222);
		this.ArrangeButtons();
	}

	/// <summary>
	/// Lays the bottom row out 12 px above the client bottom with 6 px gaps, keeping Back at least
	/// 6 px right of Select all, and widens the form if needed. Example: Select all ends at 125 and
	/// Back sits at 100, so Back moves to 131, Select to 212 and Close to 293, and the client must
	/// be at least 380 wide.
	/// </summary>
	private void ArrangeButtons()
	{
		int top = base.ClientSize.Height - 12 - this.btnBack.Height;
		int left = this.btnBack.Location.X;
		if (left < this.btnSelectAll.Bounds.Right + 6)
		{
			left = this.btnSelectAll.Bounds.Right + 6;
		}
		this.btnBack.Location = new System.Drawing.Point(left, top);
		left = left + this.btnBack.Width + 6;
		this.btnSelect.Location = new System.Drawing.Point(left, top);
		left = left + this.btnSelect.Width + 6;
		this.btnClose.Location = new System.Drawing.Point(left, top);
		left = this.btnClose.Bounds.Right + 12;
		if (base.ClientSize.Width < left)
		{
			base.ClientSize = new System.Drawing.Size(left, base.ClientSize.Height);
		}
	}

	private void ShowProfile()
	{
		// Runs only when exactly one row is selected. The chain's records are built on first use
		// and reused afterwards.
		if (this.grid.SelectedItems.Count == 1)
		{
			try
			{
				ModelExporter lateral = (ModelExporter)this.grid.SelectedItems[0].Tag;
				if (lateral.LinkRecords == null)
				{
					lateral.BuildRecords();
				}
				if (!this.formMain.draggableTab2.Visible)
				{
					this.formMain.draggableTab2.Activate();
				}
				this.formMain.HydraulicPanel.method_119(lateral.LinkRecords, lateral.NodeRecords, lateral.PartIndices, false, null, null, null);
			}
			catch (System.Exception ex)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}
	}

	private void chkShowProfile_CheckedChanged(object sender, System.EventArgs e)
	{
		if (this.chkShowProfile.Checked)
		{
			this.ShowProfile();
		}
		this.grid.Focus();
	}

	private void btnSelectAll_Click(object sender, System.EventArgs e)
	{
		// Each newly selected row raises SelectedIndexChanged, which sets selectionChanged, so
		// ApplySelection runs once after the loop. If every row was already selected, nothing is
		// reapplied.
		for (int i = 0; i < this.grid.Items.Count; i++)
		{
			this.grid.Items[i].Selected = true;
		}
		this.grid.Refresh();
		if (this.selectionChanged)
		{
			this.ApplySelection();
		}
		this.grid.Focus();
	}

	private void grid_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		this.selectionChanged = true;
	}

	private TatukGIS.NDK.TGIS_Shape SelectLateralShapes(ListViewItem item)
	{
		ModelExporter lateral = (ModelExporter)item.Tag;
		for (int i = 0; i < lateral.Links.Count; i++)
		{
			TatukGIS.NDK.TGIS_Shape linkShape = lateral.Links[i].GetLinkShape();
			if (linkShape != null)
			{
				ShapeExtensions.Select(linkShape);
			}
		}
		// Only the nodes added during the walk are selected. EndNode is not in Nodes, so its shape
		// is not selected here.
		for (int i = 0; i < lateral.Nodes.Count; i++)
		{
			TatukGIS.NDK.TGIS_Shape nodeShape = lateral.Nodes[i].GetShape();
			if (nodeShape != null)
			{
				ShapeExtensions.Select(nodeShape);
			}
		}
		return null;
	}

	private void ApplySelection()
	{
		// The flag is cleared first so that later index changes are tracked afresh.
		// SelectLateralShapes is passed as the per-item function, and ShowProfile as the callback.
		this.selectionChanged = false;
		ShapeSelection @class = new ShapeSelection(this.grid, this.chkCenterSelection.Checked, this.chkShowProfile.Checked, new System.Action(this.ShowProfile));
		@class.ProcessSelectedShapes(new System.Func<System.Windows.Forms.ListViewItem, TatukGIS.NDK.TGIS_Shape>(this.SelectLateralShapes), null, null);
		// Centering happens here only when the profile option is off.
		if (this.chkCenterSelection.Checked && !this.chkShowProfile.Checked)
		{
			this.CenterSelection();
		}
	}

	/// <summary>
	/// Makes sure the current layer has a selection before zooming. It keeps the current vector
	/// layer if that layer has selected shapes. Otherwise it tries the layer named by
	/// ObjectTypeNames[5], then scans from index 1 for the first layer with a selection.
	/// </summary>
	private void CenterSelection()
	{
		bool currentHasSelection = true;
		if (this.formMain.GetCurrentLayer() != null && !(this.formMain.GetCurrentLayer() is TatukGIS.NDK.TGIS_LayerPixel))
		{
			TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.GetCurrentLayer();
			System.Collections.Generic.List<long> selectedIds = AppHelpers.GetSelectedShapeIds(layer);
			if (selectedIds == null || selectedIds.Count == 0)
			{
				currentHasSelection = false;
			}
		}
		else
		{
			currentHasSelection = false;
		}
		if (!currentHasSelection)
		{
			TatukGIS.NDK.TGIS_LayerVector conduitLayer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
			System.Collections.Generic.List<long> conduitIds = AppHelpers.GetSelectedShapeIds(conduitLayer);
			if (conduitIds.Count > 0)
			{
				currentHasSelection = true;
				this.formMain.SetCurrentLayer(conduitLayer);
			}
		}
		if (!currentHasSelection)
		{
			for (int i = 1; i < AppConstants.ObjectTypeNames.Length; i++)
			{
				TatukGIS.NDK.TGIS_LayerVector otherLayer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
				System.Collections.Generic.List<long> otherIds = AppHelpers.GetSelectedShapeIds(otherLayer);
				if (otherIds.Count > 0)
				{
					this.formMain.SetCurrentLayer(otherLayer);
					break;
				}
			}
		}
		if (this.chkCenterSelection.Checked)
		{
			// The zoom call receives the inverse of the profile option.
			this.formMain.ZoomToLayers(!this.chkShowProfile.Checked);
		}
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
	/// Creates and places the controls. The initial 1467×516 client size and the offset results
	/// panel are overridden by the constructor and Load layout code.
	/// </summary>
	private void InitializeComponent()
	{
		this.btnBack = new Nevron.UI.WinForm.Controls.NButton();
		this.lblOption = new System.Windows.Forms.Label();
		this.chkLength = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.txtLength = new CaptionTextBox();
		this.btnSelectAll = new Nevron.UI.WinForm.Controls.NButton();
		this.grid = new Nevron.UI.WinForm.Controls.NListView();
		this.chkShowProfile = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.lblNote = new System.Windows.Forms.Label();
		this.pnlMain = new System.Windows.Forms.Panel();
		this.pic2 = new System.Windows.Forms.PictureBox();
		this.numLinks = new SkinnedUpDown();
		this.pic1 = new System.Windows.Forms.PictureBox();
		this.lblTitle = new System.Windows.Forms.Label();
		this.lblUnit = new System.Windows.Forms.Label();
		this.chkNumLinks = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.pnlResults = new System.Windows.Forms.Panel();
		this.lblResults = new System.Windows.Forms.Label();
		this.chkCenterSelection = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.btnSelect = new Nevron.UI.WinForm.Controls.NButton();
		this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
		this.contextMenu = new TimedContextMenu();
		this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.pnlMain.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)this.pic2).BeginInit();
		((System.ComponentModel.ISupportInitialize)this.numLinks).BeginInit();
		((System.ComponentModel.ISupportInitialize)this.pic1).BeginInit();
		this.pnlResults.SuspendLayout();
		base.SuspendLayout();
		this.btnBack.Location = new System.Drawing.Point(385, 157);
		this.btnBack.Name = "btnBack";
		this.btnBack.Size = new System.Drawing.Size(75, 23);
		this.btnBack.TabIndex = 8;
		this.btnBack.Text = "&Back";
		this.lblOption.AutoSize = true;
		this.lblOption.Location = new System.Drawing.Point(25, 67);
		this.lblOption.Name = "lblOption";
		this.lblOption.Size = new System.Drawing.Size(42, 13);
		this.lblOption.TabIndex = 61;
		this.lblOption.Text = "Criteria:";
		this.chkLength.ButtonProperties.BorderOffset = 2;
		this.chkLength.Checked = true;
		this.chkLength.CheckState = System.Windows.Forms.CheckState.Checked;
		this.chkLength.Location = new System.Drawing.Point(69, 114);
		this.chkLength.Name = "chkLength";
		this.chkLength.Size = new System.Drawing.Size(86, 17);
		this.chkLength.TabIndex = 3;
		this.chkLength.Text = "length";
		this.txtLength.Location = new System.Drawing.Point(194, 114);
		this.txtLength.Name = "txtLength";
		this.txtLength.Size = new System.Drawing.Size(55, 18);
		this.txtLength.TabIndex = 4;
		this.btnSelectAll.Location = new System.Drawing.Point(745, 429);
		this.btnSelectAll.Name = "btnSelectAll";
		this.btnSelectAll.Size = new System.Drawing.Size(108, 23);
		this.btnSelectAll.TabIndex = 4;
		this.btnSelectAll.Text = "Select all";
		this.grid.AlternateRowColorBackColor = System.Drawing.Color.Empty;
		this.grid.AlternateRows = true;
		this.grid.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
		this.grid.ForeColor = System.Drawing.Color.Red;
		this.grid.FullRowSelect = true;
		this.grid.GridLines = true;
		this.grid.HeaderHeight = 32;
		this.grid.Location = new System.Drawing.Point(17, 49);
		this.grid.Name = "grid";
		this.grid.Size = new System.Drawing.Size(594, 368);
		this.grid.TabIndex = 3;
		this.grid.UseCompatibleStateImageBehavior = false;
		this.grid.View = System.Windows.Forms.View.Details;
		this.chkShowProfile.ButtonProperties.BorderOffset = 2;
		this.chkShowProfile.Location = new System.Drawing.Point(499, 6);
		this.chkShowProfile.Name = "chkShowProfile";
		this.chkShowProfile.Size = new System.Drawing.Size(112, 17);
		this.chkShowProfile.TabIndex = 1;
		this.chkShowProfile.Text = "Show profile";
		this.lblNote.AutoSize = true;
		this.lblNote.Location = new System.Drawing.Point(25, 39);
		this.lblNote.Name = "lblNote";
		this.lblNote.Size = new System.Drawing.Size(65, 13);
		this.lblNote.TabIndex = 54;
		this.lblNote.Text = "place holder";
		this.pnlMain.Controls.Add(this.pic2);
		this.pnlMain.Controls.Add(this.numLinks);
		this.pnlMain.Controls.Add(this.pic1);
		this.pnlMain.Controls.Add(this.lblTitle);
		this.pnlMain.Controls.Add(this.lblNote);
		this.pnlMain.Controls.Add(this.lblOption);
		this.pnlMain.Controls.Add(this.chkLength);
		this.pnlMain.Controls.Add(this.lblUnit);
		this.pnlMain.Controls.Add(this.txtLength);
		this.pnlMain.Controls.Add(this.chkNumLinks);
		this.pnlMain.Location = new System.Drawing.Point(0, 0);
		this.pnlMain.Name = "pnlMain";
		this.pnlMain.Size = new System.Drawing.Size(497, 151);
		this.pnlMain.TabIndex = 0;
		this.pic2.Location = new System.Drawing.Point(125, 116);
		this.pic2.Name = "pic2";
		this.pic2.Size = new System.Drawing.Size(9, 11);
		this.pic2.TabIndex = 13;
		this.pic2.TabStop = false;
		this.numLinks.Location = new System.Drawing.Point(194, 87);
		this.numLinks.Minimum = new decimal(new int[]
		{
			1,
			0,
			0,
			0
		});
		this.numLinks.Name = "numLinks";
		this.numLinks.Size = new System.Drawing.Size(55, 20);
		this.numLinks.TabIndex = 2;
		this.numLinks.Value = new decimal(new int[]
		{
			1,
			0,
			0,
			0
		});
		this.pic1.Location = new System.Drawing.Point(125, 89);
		this.pic1.Name = "pic1";
		this.pic1.Size = new System.Drawing.Size(9, 11);
		this.pic1.TabIndex = 12;
		this.pic1.TabStop = false;
		this.lblTitle.AutoSize = true;
		this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
		this.lblTitle.Location = new System.Drawing.Point(25, 19);
		this.lblTitle.Name = "lblTitle";
		this.lblTitle.Size = new System.Drawing.Size(77, 13);
		this.lblTitle.TabIndex = 55;
		this.lblTitle.Text = "place holder";
		this.lblUnit.AutoSize = true;
		this.lblUnit.Location = new System.Drawing.Point(255, 115);
		this.lblUnit.Name = "lblUnit";
		this.lblUnit.Size = new System.Drawing.Size(65, 13);
		this.lblUnit.TabIndex = 65;
		this.lblUnit.Text = "place holder";
		this.chkNumLinks.ButtonProperties.BorderOffset = 2;
		this.chkNumLinks.Location = new System.Drawing.Point(69, 88);
		this.chkNumLinks.Name = "chkNumLinks";
		this.chkNumLinks.Size = new System.Drawing.Size(105, 17);
		this.chkNumLinks.TabIndex = 2;
		this.chkNumLinks.Text = "links";
		this.pnlResults.Controls.Add(this.lblResults);
		this.pnlResults.Controls.Add(this.grid);
		this.pnlResults.Controls.Add(this.chkShowProfile);
		this.pnlResults.Controls.Add(this.chkCenterSelection);
		this.pnlResults.Location = new System.Drawing.Point(728, 0);
		this.pnlResults.Name = "pnlResults";
		this.pnlResults.Size = new System.Drawing.Size(613, 423);
		this.pnlResults.TabIndex = 0;
		this.lblResults.AutoSize = true;
		this.lblResults.Location = new System.Drawing.Point(16, 11);
		this.lblResults.Name = "lblResults";
		this.lblResults.Size = new System.Drawing.Size(65, 13);
		this.lblResults.TabIndex = 56;
		this.lblResults.Text = "place holder";
		this.chkCenterSelection.ButtonProperties.BorderOffset = 2;
		this.chkCenterSelection.Location = new System.Drawing.Point(499, 29);
		this.chkCenterSelection.Name = "chkCenterSelection";
		this.chkCenterSelection.Size = new System.Drawing.Size(112, 17);
		this.chkCenterSelection.TabIndex = 2;
		this.chkCenterSelection.Text = "Center selection";
		this.btnSelect.Location = new System.Drawing.Point(466, 157);
		this.btnSelect.Name = "btnSelect";
		this.btnSelect.Size = new System.Drawing.Size(75, 23);
		this.btnSelect.TabIndex = 9;
		this.btnSelect.Text = "&Select";
		this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnClose.Location = new System.Drawing.Point(547, 157);
		this.btnClose.Name = "btnClose";
		this.btnClose.Size = new System.Drawing.Size(75, 23);
		this.btnClose.TabIndex = 11;
		this.btnClose.Text = "&Close";
		this.contextMenu.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[]
		{
			this.optionsPopupCommand
		});
		this.contextMenu.MenuOptions.ColumnOnLeft = false;
		this.optionsPopupCommand.Properties.Shortcut = new Nevron.UI.WinForm.Controls.NShortcut(System.Windows.Forms.Keys.A, System.Windows.Forms.Keys.Control);
		this.optionsPopupCommand.Properties.Text = "Select All";
		this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(1467, 516);
		base.Controls.Add(this.btnBack);
		base.Controls.Add(this.btnSelectAll);
		base.Controls.Add(this.pnlMain);
		base.Controls.Add(this.pnlResults);
		base.Controls.Add(this.btnSelect);
		base.Controls.Add(this.btnClose);
		base.Name = "FormLaterals";
		this.pnlMain.ResumeLayout(false);
		this.pnlMain.PerformLayout();
		((System.ComponentModel.ISupportInitialize)this.pic2).EndInit();
		((System.ComponentModel.ISupportInitialize)this.numLinks).EndInit();
		((System.ComponentModel.ISupportInitialize)this.pic1).EndInit();
		this.pnlResults.ResumeLayout(false);
		this.pnlResults.PerformLayout();
		base.ResumeLayout(false);
	}
}
