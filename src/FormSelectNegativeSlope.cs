/*
 * A two-panel dialog finds conduit shapes in the viewer's conduit layer whose slope ratio is
 * negative, below a percentage the user enters, or flagged invalid. It lists them so the user can
 * select them on the map, view a profile, print a text report or call TryCommitLink on them. The
 * constructor localizes text and lays out controls, and Load builds the grid columns and fetches
 * the layer. btnSelect_Click then calls RunSelection, which fills the grid through FindConduits
 * and writes the summary label. The grid's selection-change events only raise the selectionChanged
 * flag, and mouse-up, key-up or select-all then pass the whole selection to SyncSelection in one
 * call.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using Nevron.UI;

public class FormSelectNegativeSlope : HelpAwareForm
{
	/// <summary>
	/// Grid column indices that Load checks when it appends the unit suffix and chooses each
	/// column's sort mode. The grid has seven columns; the last one holds the slope percentage.
	/// </summary>
	private const int ColumnId = 0;

	private const int ColumnInletNode = 1;

	private const int ColumnInOffset = 2;

	private const int ColumnOutletNode = 3;

	private const int ColumnOutOffset = 4;

	private const int ColumnLength = 5;

	/// <summary>
	/// The caption btnSelect carries in search mode. btnSelect_Click compares the current caption
	/// with it to choose between searching and reporting, and btnBack_Click restores it.
	/// </summary>
	private readonly string selectCaption = Localizer2.GetLocalizedString("6730");

	private FormMain formMain;

	/// <summary>
	/// Recreated on each FindConduits run and passed to CalculateCurveRatio. If it ends up
	/// non-empty, its text is shown in a modal editor.
	/// </summary>
	private StringBuilder log;

	private TGIS_LayerVector conduitLayer;

	/// <summary>
	/// Threshold as a ratio, not a percent: 0 for the negative-only option, otherwise the entered
	/// percent divided by 100, so an entry of 0.5 gives 0.005.
	/// </summary>
	private double minSlope = 0;

	/// <summary>
	/// Number of shape IDs in the conduit layer at the last search; the result messages report it
	/// as the total.
	/// </summary>
	private int totalCount = 0;

	/// <summary>
	/// Suffix chosen from the project's unit system. It is appended to the column 2, 4 and 5
	/// headers and formatted into the report header.
	/// </summary>
	private string slopeUnit;

	/// <summary>
	/// Set when AdjustSlopeInputPosition has to move the slope box. btnSelect_Click then gives the
	/// grid a taller header.
	/// </summary>
	private bool layoutShifted;

	/// <summary>
	/// Dirty flag raised by SelectedIndexChanged and cleared by SyncSelection. It lets one sync
	/// cover a whole multi-item selection gesture.
	/// </summary>
	private bool selectionChanged;

	private System.ComponentModel.IContainer components = null;

	private NButton btnBack;

	private NCheckBox chkCenterSelection;

	private NButton btnSelect;

	private NButton btnClose;

	private System.Windows.Forms.Label label3;

	private System.Windows.Forms.Label lblNote;

	private NCommand optionsPopupCommand;

	private System.Windows.Forms.Label lblOption;

	private NRadioButton optNegative;

	private NRadioButton optLessThan;

	private CaptionTextBox txtMinSlope;

	private System.Windows.Forms.Label lblUnit;

	private NButton btnReverse;

	private NCheckBox chkShowProfile;

	private NButton btnSelectAll;

	private NListView grid;

	private System.Windows.Forms.Panel pnlMain;

	private System.Windows.Forms.Panel pnlResults;

	private System.Windows.Forms.Label label1;

	private System.Windows.Forms.Label lblResults;

	private TimedContextMenu contextMenu;

	private NRadioButton optInvalid;

	public FormSelectNegativeSlope(FormMain mainForm)
	{
		HelpTopic = 73;
		InitializeComponent();
		btnBack.Text = Localizer2.GetLocalizedString("1290");
		chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
		btnSelect.Text = Localizer2.GetLocalizedString("6730");
		btnClose.Text = Localizer2.GetLocalizedString("168");
		label3.Text = Localizer2.GetLocalizedString("6862");
		lblOption.Text = Localizer2.GetLocalizedString("6863");
		optNegative.Text = Localizer2.GetLocalizedString("6864");
		optLessThan.Text = Localizer2.GetLocalizedString("6865");
		btnReverse.Text = Localizer2.GetLocalizedString("6866");
		chkShowProfile.Text = Localizer2.GetLocalizedString("654");
		btnSelectAll.Text = Localizer2.GetLocalizedString("13");
		label1.Text = Localizer2.GetLocalizedString("6862");
		Text = Localizer2.GetLocalizedString("6862");
		optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("13");
		formMain = mainForm;
		// When the viewer sits inside its own top-level form, that form becomes the owner;
		// otherwise the main form does.
		if (formMain.tgis_ViewerWnd_0.TopLevelControl is Form)
		{
			base.Owner = (Form)formMain.tgis_ViewerWnd_0.TopLevelControl;
		}
		else
		{
			base.Owner = formMain;
		}
		optInvalid.Text = Localizer2.GetLocalizedString("8788");
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			label3.Font = new System.Drawing.Font(base.Font.Name, base.Font.Size, FontStyle.Bold);
		}
		else if (Localizer2.GetLanguage() == Localizer2.Languages.English)
		{
			Text = AppHelpers.TitleCaseWords(Text);
		}
		FormMain.ApplyButtonTheme(this);
		if (mainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			slopeUnit = AppConstants.WarningCaption;
		}
		else
		{
			slopeUnit = AppConstants.QuestionCaption;
		}
		layoutShifted = false;
		// Widen Select all so its localized text plus the standard gap fits.
		int num = AppHelpers.MeasureTextWidth(btnSelectAll.Text, btnSelectAll.Font) + LayoutHelpers.ControlGap;
		if (num > btnSelectAll.Width)
		{
			btnSelectAll.Width = num;
		}
		lblNote.Text = Localizer2.GetLocalizedString("6858");
		// The client width is the larger of three values: the note label with equal left and right
		// margins, 588, and the room needed for the bottom button row. For example, a note at X 25
		// with width 600 gives 650.
		int clientWidth = lblNote.Location.X * 2 + lblNote.Width;
		if (clientWidth < 588)
		{
			clientWidth = 588;
		}
		num = btnSelectAll.Bounds.Right + 28 + 28 + btnBack.Width + btnSelect.Width + btnClose.Width;
		if (clientWidth < num)
		{
			clientWidth = num;
		}
		ClientSize = new System.Drawing.Size(clientWidth, btnClose.Bounds.Bottom + 12);
		// Right-align Close 12 px from the edge, then place Select and Back leftward with 6 px
		// gaps. With width 650 and 75 px buttons, the X positions are 563, 482 and 401.
		num = clientWidth - 12 - btnClose.Width;
		btnClose.Location = new Point(num, btnClose.Location.Y);
		pnlMain.Width = num + btnClose.Width;
		pnlMain.SendToBack();
		pnlResults.Width = base.Width;
		num = num - 6 - btnSelect.Width;
		btnSelect.Location = new Point(num, btnSelect.Location.Y);
		num = num - 6 - btnBack.Width;
		btnBack.Location = new Point(num, btnBack.Location.Y);
		// Stretch the grid to the right edge of pnlMain.
		clientWidth = pnlMain.Width - grid.Location.X;
		grid.Width = clientWidth;
		// Both checkboxes get the same width, the wider text plus 22 px for the box glyph. They
		// are right-aligned to the grid's right edge.
		clientWidth = AppHelpers.MeasureTextWidth(chkShowProfile.Text, chkShowProfile.Font);
		num = clientWidth + 22;
		clientWidth = AppHelpers.MeasureTextWidth(chkCenterSelection.Text, chkCenterSelection.Font);
		if (clientWidth + 22 > num)
		{
			num = clientWidth + 22;
		}
		chkCenterSelection.Width = num;
		chkShowProfile.Width = num;
		num = grid.Bounds.Right - chkCenterSelection.Width;
		chkCenterSelection.Location = new Point(num, chkCenterSelection.Location.Y);
		chkShowProfile.Location = new Point(num, chkShowProfile.Location.Y);
	}

	private void FormSelectNegativeSlope_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		txtMinSlope.KeyPress += AppHelpers.HandleNumericKeyPress;
		// The seven header texts, in the same order as the values FindConduits adds to each row.
		string text = "";
		int num = 7;
		string[] array = new string[num];
		array[0] = Localizer2.GetLocalizedString("119");
		array[1] = Localizer2.GetLocalizedString("383");
		array[2] = Localizer2.GetLocalizedString("6859");
		array[3] = Localizer2.GetLocalizedString("385");
		array[4] = Localizer2.GetLocalizedString("6860");
		array[5] = AppConstants.DescriptionLabel;
		array[6] = Localizer2.GetLocalizedString("6861");
		string[] array2 = array;
		// Headers 2 and 4 get one label replaced by another when HasValidConduits is false, the
		// same flag FindConduits passes to CalculateCurveRatio.
		if (!formMain.HasValidConduits())
		{
			array2[2] = array2[2].Replace(AppConstants.TitleLabel, AppConstants.HeaderLabel);
			array2[4] = array2[4].Replace(AppConstants.TitleLabel, AppConstants.HeaderLabel);
		}
		for (int i = 0; i < array2.Length; i++)
		{
			text = array2[i];
			if (i == ColumnInOffset || i == ColumnOutOffset || i == ColumnLength)
			{
				text += slopeUnit;
			}
			grid.Columns.Add("col" + i, text);
			// The ID and node columns sort as ASCII; every other column sorts lexicographically,
			// ignoring case.
			if (i != ColumnId && i != ColumnInletNode && i != ColumnOutletNode)
			{
				grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.LexicographicalIgnoreCase, true));
			}
			else
			{
				grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.ASCII, true));
			}
		}
		// The conduit layer is looked up by its type name. If it is missing, an error is shown and
		// the form closes.
		conduitLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
		if (conduitLayer == null)
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("731"), MessageBoxIcon.Hand);
			Close();
		}
		// Makes the conduit layer the viewer's current layer, redrawing only when it actually
		// changes.
		if (formMain.GetCurrentLayer() != conduitLayer)
		{
			formMain.SetCurrentLayer(conduitLayer);
			formMain.RefreshStableView();
		}
		ShowResultsPanel(false);
		// The designer places the results panel far to the right; moving it to the origin makes it
		// occupy the same area as pnlMain.
		pnlResults.Location = new Point(0, 0);
		AppHelpers.ResizeCheckAndRadioButtons(pnlMain);
		AppHelpers.ResizeCheckAndRadioButtons(pnlResults);
		// Runs after the radio buttons are resized, because it reads optLessThan's final right
		// edge.
		AdjustSlopeInputPosition();
	}

	private void AdjustSlopeInputPosition()
	{
		// If the less-than radio's right edge plus the gap passes the text box, the box and its
		// unit label shift right by the overlap. For example, a right edge of 180 plus a gap of 6
		// against X 172 shifts both by 14.
		int num = optLessThan.Bounds.Right + LayoutHelpers.ControlGap;
		if (num > txtMinSlope.Location.X)
		{
			num -= txtMinSlope.Location.X;
			txtMinSlope.Location = new Point(txtMinSlope.Location.X + num, txtMinSlope.Location.Y);
			lblUnit.Location = new Point(lblUnit.Location.X + num, lblUnit.Location.Y);
			layoutShifted = true;
		}
	}

	private void ShowResultsPanel(bool showResults)
	{
		// Only one panel is visible at a time, and Back appears only with the results.
		pnlMain.Visible = !showResults;
		pnlResults.Visible = showResults;
		btnBack.Visible = showResults;
	}

	private void btnSelect_Click(object sender, EventArgs e)
	{
		try
		{
			// The button caption is the mode switch: the select caption runs a search, any other
			// caption opens the report.
			if (AppHelpers.EqualsIgnoreCaseTrimmed(btnSelect.Text, selectCaption))
			{
				if (optNegative.Checked)
				{
					// A threshold of 0 keeps only ratios below zero.
					minSlope = 0.0;
				}
				else if (optLessThan.Checked)
				{
					if (string.IsNullOrEmpty(txtMinSlope.Text))
					{
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6867"), MessageBoxIcon.Hand);
						txtMinSlope.Focus();
						return;
					}
					// A value that will not parse throws here; the outer catch shows the exception
					// message and the form stays on the criteria panel.
					minSlope = Convert.ToDouble(txtMinSlope.Text);
					minSlope /= 100.0;
				}
				RunSelection();
				// After a search the same button switches to report mode.
				btnSelect.Text = Localizer2.GetLocalizedString("1360");
				ShowResultsPanel(true);
				// With no matches the grid and its buttons stay hidden and only the summary label
				// shows.
				bool flag = grid.Items.Count > 0;
				btnSelectAll.Visible = flag;
				btnReverse.Visible = flag;
				btnReverse.Enabled = flag;
				grid.Visible = flag;
				if (flag)
				{
					// With matches, the form grows to include the Reverse button row, and the
					// bottom buttons are moved to the new bottom.
					ClientSize = new System.Drawing.Size(btnClose.Bounds.Right + 12, btnReverse.Bounds.Bottom + 12);
					PositionBottomButtons();
				}
				else
				{
					ClientSize = new System.Drawing.Size(ClientSize.Width, btnClose.Bounds.Bottom + 12);
				}
				// Recenter the resized form on the primary screen's working area.
				int x = (Screen.PrimaryScreen.WorkingArea.Width - Width) / 2;
				int y = (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2;
				base.Location = new Point(x, y);
				Refresh();
				AppHelpers.StyleListView(grid);
				if (layoutShifted)
				{
					// The header is made taller, scaled to the display, when the slope box had to
					// be shifted.
					grid.HeaderHeight = AppHelpers.ScaleVertical(43);
				}
			}
			else
			{
				ShowReport();
				grid.Focus();
			}
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
		}
	}

	private void btnClose_Click(object sender, EventArgs e)
	{
		Close();
	}

	/// <summary>
	/// Rebuilds the grid from every shape in the conduit layer; exceptions go to the error dialog
	/// and the cursor is always reset.
	/// </summary>
	private void FindConduits()
	{
		log = new StringBuilder();
		try
		{
			AppHelpers.ShowWaitCursor();
			List<long> list = AppHelpers.GetAllShapeIds(conduitLayer);
			if (list.Count == 0)
			{
				return;
			}
			ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("802"), list.Count, false);
			bool visible = grid.Visible;
			// The grid is hidden while rows are added, and its previous visibility is restored
			// afterwards.
			grid.Visible = false;
			grid.Items.Clear();
			totalCount = list.Count;
			bool flag = formMain.HasValidConduits();
			for (int i = 0; i < list.Count; i++)
			{
				TGIS_Shape shape = conduitLayer.GetShape(list[i]);
				// The editable copy of each shape is the one passed to CalculateCurveRatio and
				// read for field values.
				shape = shape.MakeEditable();
				double slope = formMain.CalculateCurveRatio(shape, log, flag);
				// A ratio of -999 marks an invalid result. The invalid option keeps only those
				// rows; the other options drop them and keep only ratios strictly below minSlope.
				if (optInvalid.Checked)
				{
					if (slope != -999.0)
					{
						continue;
					}
				}
				else if (slope >= minSlope || slope == -999.0)
				{
					continue;
				}
				ListViewItem listViewItem = new ListViewItem(shape != null ? ShapeExtensions.GetName(shape) : null);
				listViewItem.SubItems.Add(AppHelpers.GetShapeFieldString(shape, "InletNode"));
				listViewItem.SubItems.Add(AppHelpers.GetShapeFieldString(shape, "InOffset"));
				listViewItem.SubItems.Add(AppHelpers.GetShapeFieldString(shape, "OutletNode"));
				listViewItem.SubItems.Add(AppHelpers.GetShapeFieldString(shape, "OutOffset"));
				listViewItem.SubItems.Add(AppHelpers.GetShapeFieldString(shape, "Length"));
				// The last column shows the ratio as a percent, so -0.0123 appears as about -1.23
				// after rounding.
				listViewItem.SubItems.Add(AppHelpers.RoundToDefaultPrecision(slope * 100.0).ToString());
				grid.Items.Add(listViewItem);
				progress.Increment(0);
			}
			grid.Visible = visible;
			progress.Finish();
			string text = log.ToString();
			// Messages collected by CalculateCurveRatio are shown in a modal editor after the
			// scan.
			if (!string.IsNullOrEmpty(text))
			{
				FormTextEditor formTextEditor = new FormTextEditor(this, true, Localizer2.GetLocalizedString("1216"))
				{
					showActionButton = false
				};
				formTextEditor.SetEditorText(text);
				formTextEditor.ShowDialog();
				formTextEditor.Dispose();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	private void ShowReport()
	{
		StringBuilder stringBuilder = new StringBuilder();
		// When the run manager's method_0 returns true, its help is shown and no report is built.
		if (formMain.GetRealtimeRunManager().method_0())
		{
			formMain.GetRealtimeRunManager().ShowHelp();
			return;
		}
		stringBuilder.AppendLine(AppHelpers.BuildCopyrightLine(Localizer2.GetLocalizedString("6862"), formMain.gclass1_0.string_124));
		stringBuilder.AppendLine(lblResults.Text);
		if (grid.Items.Count > 0)
		{
			string text = Localizer2.GetLocalizedString("6868");
			stringBuilder.AppendLine(text);
			text = string.Format(Localizer2.GetLocalizedString("6869"), slopeUnit);
			stringBuilder.AppendLine(text);
			for (int i = 0; i < grid.Items.Count; i++)
			{
				// Each row is written as its subitems, each padded to 10 characters and joined by
				// tabs.
				text = AppHelpers.PadWithSpaces(10, grid.Items[i].SubItems[0].Text);
				for (int j = 1; j < grid.Items[i].SubItems.Count; j++)
				{
					text = text + "\t" + AppHelpers.PadWithSpaces(10, grid.Items[i].SubItems[j].Text);
				}
				stringBuilder.AppendLine(text);
			}
		}
		string reportText = stringBuilder.ToString();
		FormTextEditor formTextEditor = new FormTextEditor(this, true, Localizer2.GetLocalizedString("6870"))
		{
			showActionButton = false
		};
		formTextEditor.SetEditorText(reportText);
		formTextEditor.ShowDialog();
		formTextEditor.Dispose();
	}

	private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		btnSelectAll_Click(null, null);
	}

	private void grid_MouseUp(object sender, MouseEventArgs e)
	{
		try
		{
			if (!grid.Visible)
			{
				return;
			}
			// Pending selection changes are synced before any right-click menu opens. Exceptions
			// here are only written to the console.
			if (selectionChanged)
			{
				SyncSelection();
			}
			if (e != null && e.Button == MouseButtons.Right)
			{
				contextMenu.Show(sender, Cursor.Position);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void grid_KeyUp(object sender, KeyEventArgs e)
	{
		if (selectionChanged)
		{
			SyncSelection();
		}
	}

	private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
	{
		if (chkCenterSelection.Checked)
		{
			// Passes the inverse of the profile checkbox to ZoomToLayers.
			formMain.ZoomToLayers(!chkShowProfile.Checked);
		}
		grid.Focus();
	}

	private void btnBack_Click(object sender, EventArgs e)
	{
		grid.Visible = false;
		grid.Items.Clear();
		lblOption.Text = Localizer2.GetLocalizedString("6863");
		btnSelect.Text = selectCaption;
		ShowResultsPanel(false);
		// The height shrinks back to pnlMain plus a 12 px margin, the button height and another 12
		// px.
		ClientSize = new System.Drawing.Size(ClientSize.Width, pnlMain.Bounds.Bottom + 12 + btnClose.Height + 12);
		PositionBottomButtons();
	}

	private void PositionBottomButtons()
	{
		// Place Back, Close and Select 12 px above the bottom edge of the client area.
		int y = ClientSize.Height - 12 - btnClose.Height;
		btnBack.Location = new Point(btnBack.Location.X, y);
		btnClose.Location = new Point(btnClose.Location.X, y);
		btnSelect.Location = new Point(btnSelect.Location.X, y);
	}

	private void txtMinSlope_Enter(object sender, EventArgs e)
	{
		// Typing a threshold implies the less-than option, so entering the box checks it.
		optLessThan.Checked = true;
	}

	private void btnReverse_Click(object sender, EventArgs e)
	{
		int num = 0;
		string feature = "";
		bool flag = false;
		int num2 = 0;
		List<ListViewItem> list = ShapeSelection.GetSelectedItems(grid);
		// The command is blocked, and help is shown instead, when either method_0 or method_1 of
		// the run manager returns true.
		if (!formMain.GetRealtimeRunManager().method_0() && !formMain.GetRealtimeRunManager().method_1())
		{
			if (list.Count == 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6871"), MessageBoxIcon.Hand);
				grid.Focus();
				return;
			}
			if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("6872"), list.Count), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.No)
			{
				grid.Focus();
				return;
			}
			StringBuilder stringBuilder = new StringBuilder();
			// The ID in the first column of each selected row goes to TryCommitLink, and successes
			// are counted; messages are collected in one builder.
			for (num = 0; num < list.Count; num++)
			{
				feature = list[num].SubItems[0].Text;
				if (formMain.TryCommitLink(feature, stringBuilder))
				{
					num2++;
					flag = true;
				}
			}
			string text = stringBuilder.ToString();
			if (!string.IsNullOrEmpty(text))
			{
				formMain.WriteLogMessage(text, Localizer2.GetLocalizedString("663"));
			}
			// After any success the search runs again with the same criteria and the main views
			// refresh, so the grid reflects recomputed ratios.
			if (flag)
			{
				RunSelection();
				formMain.RefreshStatusSafe(true);
				formMain.RefreshStableView();
				formMain.RefreshAttributesAsync();
			}
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("6873"), num2), MessageBoxIcon.Asterisk);
			grid.Focus();
		}
		else
		{
			formMain.GetRealtimeRunManager().ShowHelp();
		}
	}

	private void RunSelection()
	{
		FindConduits();
		// The message is chosen by option and match count: more than one, exactly one, or none.
		// The less-than messages quote the raw text the user entered.
		if (optNegative.Checked)
		{
			if (grid.Items.Count > 1)
			{
				lblResults.Text = string.Format(Localizer2.GetLocalizedString("6874"), grid.Items.Count, totalCount);
			}
			else if (grid.Items.Count > 0)
			{
				lblResults.Text = string.Format(Localizer2.GetLocalizedString("6875"), totalCount);
			}
			else
			{
				lblResults.Text = string.Format(Localizer2.GetLocalizedString("6876"), totalCount);
			}
		}
		else if (optLessThan.Checked)
		{
			if (grid.Items.Count > 1)
			{
				lblResults.Text = string.Format(Localizer2.GetLocalizedString("6877"), grid.Items.Count, txtMinSlope.Text, totalCount);
			}
			else if (grid.Items.Count > 0)
			{
				lblResults.Text = string.Format(Localizer2.GetLocalizedString("6878"), txtMinSlope.Text, totalCount);
			}
			else
			{
				lblResults.Text = string.Format(Localizer2.GetLocalizedString("6879"), txtMinSlope.Text, totalCount);
			}
		}
		else if (grid.Items.Count > 1)
		{
			lblResults.Text = string.Format(Localizer2.GetLocalizedString("8789"), grid.Items.Count, totalCount);
		}
		else if (grid.Items.Count > 0)
		{
			lblResults.Text = string.Format(Localizer2.GetLocalizedString("8790"), totalCount);
		}
		else
		{
			lblResults.Text = string.Format(Localizer2.GetLocalizedString("8791"), totalCount);
		}
	}

	private void ShowProfile()
	{
		// A profile is shown only for a single selected row; the link is looked up by its ID in
		// list 8.
		if (grid.SelectedItems.Count == 1)
		{
			string id = grid.SelectedItems[0].SubItems[0].Text;
			TLink link = formMain.GetProject().FindLinkInList(8, id);
			formMain.HydraulicPanel.ShowProfileForLink(link);
		}
	}

	private void chkShowProfile_CheckedChanged(object sender, EventArgs e)
	{
		if (chkShowProfile.Checked)
		{
			ShowProfile();
		}
		grid.Focus();
	}

	private void btnSelectAll_Click(object sender, EventArgs e)
	{
		for (int i = 0; i < grid.Items.Count; i++)
		{
			// Each Selected assignment raises SelectedIndexChanged and sets the flag, so a single
			// SyncSelection below covers them all.
			grid.Items[i].Selected = true;
		}
		grid.Refresh();
		if (selectionChanged)
		{
			SyncSelection();
		}
		btnReverse.Enabled = grid.Items.Count > 0;
		grid.Focus();
	}

	private void grid_SelectedIndexChanged(object sender, EventArgs e)
	{
		selectionChanged = true;
	}

	private void SyncSelection()
	{
		// The flag is cleared first so that follow-up events start a new batch.
		selectionChanged = false;
		// Maps the selected rows to shapes in layer index 5 of the conduit layer, applying the
		// centering and profile options, with ShowProfile as the profile callback.
		ShapeSelection selection = new ShapeSelection(grid, chkCenterSelection.Checked, chkShowProfile.Checked, new Action(ShowProfile))
		{
			LayerIndex = 5
		};
		selection.ProcessSelectedShapes(new Func<ListViewItem, TGIS_Shape>(selection.GetShapeByItem), conduitLayer, null);
	}

	private void FormSelectNegativeSlope_FormClosing(object sender, FormClosingEventArgs e)
	{
		// Clears the Ctrl+A shortcut, detaches the owner and disposes the context menu before the
		// form goes away.
		optionsPopupCommand.Properties.Shortcut = null;
		base.Owner = null;
		AppHelpers.DisposeContextMenu(contextMenu);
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
	/// Designer layout. The constructor and Load replace the panel positions, the sizes and the
	/// oversized client size shown here.
	/// </summary>
	private void InitializeComponent()
	{
		this.btnBack = new Nevron.UI.WinForm.Controls.NButton();
		this.chkCenterSelection = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.btnSelect = new Nevron.UI.WinForm.Controls.NButton();
		this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
		this.label3 = new System.Windows.Forms.Label();
		this.lblNote = new System.Windows.Forms.Label();
		this.contextMenu = new TimedContextMenu();
		this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.lblOption = new System.Windows.Forms.Label();
		this.optNegative = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.optLessThan = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.txtMinSlope = new CaptionTextBox();
		this.lblUnit = new System.Windows.Forms.Label();
		this.btnReverse = new Nevron.UI.WinForm.Controls.NButton();
		this.chkShowProfile = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.btnSelectAll = new Nevron.UI.WinForm.Controls.NButton();
		this.grid = new Nevron.UI.WinForm.Controls.NListView();
		this.pnlMain = new System.Windows.Forms.Panel();
		this.optInvalid = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.pnlResults = new System.Windows.Forms.Panel();
		this.label1 = new System.Windows.Forms.Label();
		this.lblResults = new System.Windows.Forms.Label();
		this.pnlMain.SuspendLayout();
		this.pnlResults.SuspendLayout();
		base.SuspendLayout();
		this.btnBack.Location = new System.Drawing.Point(385, 188);
		this.btnBack.Name = "btnBack";
		this.btnBack.Size = new System.Drawing.Size(75, 23);
		this.btnBack.TabIndex = 9;
		this.btnBack.Text = "&Back";
		this.btnBack.Click += new System.EventHandler(btnBack_Click);
		this.chkCenterSelection.ButtonProperties.BorderOffset = 2;
		this.chkCenterSelection.Location = new System.Drawing.Point(510, 57);
		this.chkCenterSelection.Name = "chkCenterSelection";
		this.chkCenterSelection.Size = new System.Drawing.Size(112, 17);
		this.chkCenterSelection.TabIndex = 5;
		this.chkCenterSelection.Text = "Center selection";
		this.chkCenterSelection.CheckedChanged += new System.EventHandler(chkCenterSelection_CheckedChanged);
		this.btnSelect.Location = new System.Drawing.Point(466, 188);
		this.btnSelect.Name = "btnSelect";
		this.btnSelect.Size = new System.Drawing.Size(75, 23);
		this.btnSelect.TabIndex = 10;
		this.btnSelect.Text = "&Select";
		this.btnSelect.Click += new System.EventHandler(btnSelect_Click);
		this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnClose.Location = new System.Drawing.Point(547, 188);
		this.btnClose.Name = "btnClose";
		this.btnClose.Size = new System.Drawing.Size(75, 23);
		this.btnClose.TabIndex = 11;
		this.btnClose.Text = "&Close";
		this.btnClose.Click += new System.EventHandler(btnClose_Click);
		this.label3.AutoSize = true;
		this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
		this.label3.Location = new System.Drawing.Point(25, 19);
		this.label3.Name = "label3";
		this.label3.Size = new System.Drawing.Size(94, 13);
		this.label3.TabIndex = 55;
		this.label3.Text = "Select by slope";
		this.lblNote.AutoSize = true;
		this.lblNote.Location = new System.Drawing.Point(25, 39);
		this.lblNote.Name = "lblNote";
		this.lblNote.Size = new System.Drawing.Size(65, 13);
		this.lblNote.TabIndex = 54;
		this.lblNote.Text = "place holder";
		this.contextMenu.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[1]
		{
			this.optionsPopupCommand
		});
		this.contextMenu.MenuOptions.ColumnOnLeft = false;
		this.optionsPopupCommand.Properties.Shortcut = new Nevron.UI.WinForm.Controls.NShortcut(System.Windows.Forms.Keys.A, System.Windows.Forms.Keys.Control);
		this.optionsPopupCommand.Properties.Text = "Select All";
		this.optionsPopupCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(optionsPopupCommand_Click);
		this.lblOption.AutoSize = true;
		this.lblOption.Location = new System.Drawing.Point(25, 79);
		this.lblOption.Name = "lblOption";
		this.lblOption.Size = new System.Drawing.Size(149, 13);
		this.lblOption.TabIndex = 61;
		this.lblOption.Text = "Select all conduit entities with:";
		this.optNegative.ButtonProperties.BorderOffset = 2;
		this.optNegative.Checked = true;
		this.optNegative.Location = new System.Drawing.Point(69, 99);
		this.optNegative.Name = "optNegative";
		this.optNegative.Size = new System.Drawing.Size(215, 17);
		this.optNegative.TabIndex = 1;
		this.optNegative.TabStop = true;
		this.optNegative.Text = "negative slopes only";
		this.optLessThan.ButtonProperties.BorderOffset = 2;
		this.optLessThan.Location = new System.Drawing.Point(69, 125);
		this.optLessThan.Name = "optLessThan";
		this.optLessThan.Size = new System.Drawing.Size(105, 17);
		this.optLessThan.TabIndex = 2;
		this.optLessThan.Text = "slopes less than ";
		this.txtMinSlope.Caption = null;
		this.txtMinSlope.SetPasteFilterEnabled(false);
		this.txtMinSlope.Location = new System.Drawing.Point(172, 125);
		this.txtMinSlope.Name = "txtMinSlope";
		this.txtMinSlope.Size = new System.Drawing.Size(55, 18);
		this.txtMinSlope.TabIndex = 3;
		this.txtMinSlope.Enter += new System.EventHandler(txtMinSlope_Enter);
		this.lblUnit.AutoSize = true;
		this.lblUnit.Location = new System.Drawing.Point(233, 128);
		this.lblUnit.Name = "lblUnit";
		this.lblUnit.Size = new System.Drawing.Size(15, 13);
		this.lblUnit.TabIndex = 65;
		this.lblUnit.Text = "%";
		this.btnReverse.Location = new System.Drawing.Point(28, 435);
		this.btnReverse.Name = "btnReverse";
		this.btnReverse.Size = new System.Drawing.Size(94, 23);
		this.btnReverse.TabIndex = 7;
		this.btnReverse.Text = "&Reverse link";
		this.btnReverse.Click += new System.EventHandler(btnReverse_Click);
		this.chkShowProfile.ButtonProperties.BorderOffset = 2;
		this.chkShowProfile.Location = new System.Drawing.Point(510, 34);
		this.chkShowProfile.Name = "chkShowProfile";
		this.chkShowProfile.Size = new System.Drawing.Size(112, 17);
		this.chkShowProfile.TabIndex = 4;
		this.chkShowProfile.Text = "Show profile";
		this.chkShowProfile.CheckedChanged += new System.EventHandler(chkShowProfile_CheckedChanged);
		this.btnSelectAll.Location = new System.Drawing.Point(128, 435);
		this.btnSelectAll.Name = "btnSelectAll";
		this.btnSelectAll.Size = new System.Drawing.Size(75, 23);
		this.btnSelectAll.TabIndex = 8;
		this.btnSelectAll.Text = "Select all";
		this.btnSelectAll.Click += new System.EventHandler(btnSelectAll_Click);
		this.grid.AlternateRowColorBackColor = System.Drawing.Color.Empty;
		this.grid.AlternateRows = true;
		this.grid.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
		this.grid.ForeColor = System.Drawing.Color.Red;
		this.grid.FullRowSelect = true;
		this.grid.GridLines = true;
		this.grid.HeaderHeight = 32;
		this.grid.Location = new System.Drawing.Point(28, 77);
		this.grid.Name = "grid";
		this.grid.Size = new System.Drawing.Size(594, 352);
		this.grid.TabIndex = 6;
		this.grid.UseCompatibleStateImageBehavior = false;
		this.grid.View = System.Windows.Forms.View.Details;
		this.grid.SelectedIndexChanged += new System.EventHandler(grid_SelectedIndexChanged);
		this.grid.KeyUp += new System.Windows.Forms.KeyEventHandler(grid_KeyUp);
		this.grid.MouseUp += new System.Windows.Forms.MouseEventHandler(grid_MouseUp);
		this.pnlMain.Controls.Add(this.optInvalid);
		this.pnlMain.Controls.Add(this.label3);
		this.pnlMain.Controls.Add(this.lblNote);
		this.pnlMain.Controls.Add(this.lblOption);
		this.pnlMain.Controls.Add(this.optNegative);
		this.pnlMain.Controls.Add(this.lblUnit);
		this.pnlMain.Controls.Add(this.txtMinSlope);
		this.pnlMain.Controls.Add(this.optLessThan);
		this.pnlMain.Location = new System.Drawing.Point(0, 0);
		this.pnlMain.Name = "pnlMain";
		this.pnlMain.Size = new System.Drawing.Size(497, 178);
		this.pnlMain.TabIndex = 66;
		this.optInvalid.ButtonProperties.BorderOffset = 2;
		this.optInvalid.Location = new System.Drawing.Point(69, 151);
		this.optInvalid.Name = "optInvalid";
		this.optInvalid.Size = new System.Drawing.Size(215, 17);
		this.optInvalid.TabIndex = 3;
		this.optInvalid.Text = "Invalid slope";
		this.pnlResults.Controls.Add(this.label1);
		this.pnlResults.Controls.Add(this.lblResults);
		this.pnlResults.Controls.Add(this.grid);
		this.pnlResults.Controls.Add(this.chkShowProfile);
		this.pnlResults.Controls.Add(this.chkCenterSelection);
		this.pnlResults.Location = new System.Drawing.Point(728, 0);
		this.pnlResults.Name = "pnlResults";
		this.pnlResults.Size = new System.Drawing.Size(688, 433);
		this.pnlResults.TabIndex = 67;
		this.label1.AutoSize = true;
		this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
		this.label1.Location = new System.Drawing.Point(25, 19);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(94, 13);
		this.label1.TabIndex = 57;
		this.label1.Text = "Select by slope";
		this.lblResults.AutoSize = true;
		this.lblResults.Location = new System.Drawing.Point(27, 39);
		this.lblResults.Name = "lblResults";
		this.lblResults.Size = new System.Drawing.Size(65, 13);
		this.lblResults.TabIndex = 56;
		this.lblResults.Text = "place holder";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = this.btnClose;
		base.ClientSize = new System.Drawing.Size(1415, 470);
		base.Controls.Add(this.pnlMain);
		base.Controls.Add(this.btnBack);
		base.Controls.Add(this.btnSelectAll);
		base.Controls.Add(this.btnReverse);
		base.Controls.Add(this.btnSelect);
		base.Controls.Add(this.btnClose);
		base.Controls.Add(this.pnlResults);
		base.Name = "FormSelectNegativeSlope";
		this.Text = "Select by Slope";
		base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormSelectNegativeSlope_FormClosing);
		base.Load += new System.EventHandler(FormSelectNegativeSlope_Load);
		this.pnlMain.ResumeLayout(false);
		this.pnlMain.PerformLayout();
		this.pnlResults.ResumeLayout(false);
		this.pnlResults.PerformLayout();
		base.ResumeLayout(false);
	}
}
