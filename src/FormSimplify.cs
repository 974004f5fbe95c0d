/*
 * Finds links shorter than a length the user enters, lists the ones that sit in series between two
 * neighbours, and joins each with its upstream or downstream neighbour. Joins can be done one at a
 * time, for all candidates at once, or replayed from a saved log. The Analyze step builds the
 * shared candidates dictionary of SeriesLinkTracker objects, and FillGrid shows the ones in
 * series, shortest first. Selecting a row fills three ConduitPreview panes and picks a suggested
 * join; every join is appended to log as "up, down: joined" and then UpdateCandidatesAfterJoin
 * re-evaluates the affected trackers. A separate maximum-simplification pass walks upstream from
 * start nodes and merges every series chain directly in the project.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Properties;
using TatukGIS.NDK;

/// <summary>
/// The form has two pages: pnlMain holds the length input and starting buttons, and pnlResults
/// holds the candidate grid and previews. btnOK_Click moves to the results page through
/// ShowResultsPanel, and btnBack_Click returns to the input page; both pages resize the form and
/// move the shared bottom buttons.
/// </summary>
public class FormSimplify : HelpAwareForm
{
	/// <summary>
	/// btnAcceptAll switches its text between acceptAllText and stopText. btnAcceptAll_Click
	/// compares the current text with stopText to decide whether a click starts the batch or asks
	/// it to stop.
	/// </summary>
	private readonly string acceptAllText = Localizer2.GetLocalizedName("7129");

	private readonly string stopText = Localizer2.GetLocalizedName("1201");

	/// <summary>
	/// This field is static, so the last typed length is kept across instances of the form.
	/// btnOK_Click stores it and InitializeForm puts it back into txtLength.
	/// </summary>
	private static string lastLengthText;

	private Nevron.UI.WinForm.Controls.NCheckBox chkSelectedOnly;

	private FormMain formMain;

	private FormShapeUnion shapeUnionForm;

	/// <summary>
	/// Holds one line per completed interactive or batch join, in the form "upstreamId,
	/// downstreamId: joinedName". It stays null until the first analysis, and btnOK_Click replaces
	/// it with an empty builder each time. ConfirmDiscardLog prompts only when it has text, and a
	/// successful save in btnLog_Click empties it.
	/// </summary>
	private StringBuilder log;

	/// <summary>
	/// Created in attachEventHandlers and shared by the three previews, ChooseSuggestedJoin and the
	/// batch loop. FormSuggestions edits it in place.
	/// </summary>
	private SuggestionSettings suggestionSettings;

	private TGIS_LayerVector layer;

	/// <summary>
	/// The threshold parsed from txtLength. A link qualifies only when its Length field is strictly
	/// below it, and the value is also passed to TryUpdateSeries after each join.
	/// </summary>
	private double maxLength;

	/// <summary>
	/// columns, fieldMap and fieldLayerIndex are filled in FormSimplify_Load and passed unchanged
	/// to every FormShapeUnion call that merges two shapes.
	/// </summary>
	private List<ColumnInfo2> columns;

	private Dictionary<string, string> fieldMap;

	/// <summary>
	/// Case-insensitive map from each key of a layer's name index to that layer's position in the
	/// map panel's layer list. When a key appears in several layers, BuildFieldLayerIndex keeps the
	/// first one found.
	/// </summary>
	private Dictionary<string, int> fieldLayerIndex;

	/// <summary>
	/// Selects which project link list FindLinkInList searches. FormSimplify_Load sets it from the
	/// active engine, and every lookup of a link by shape name uses it.
	/// </summary>
	private int linkListIndex;

	private Label label1;

	private CaptionTextBox txtLength;

	private Label lblUnits;

	private Label lblNote;

	private Nevron.UI.WinForm.Controls.NButton btnCancel;

	private Label lblTitle;

	private Nevron.UI.WinForm.Controls.NButton btnBack;

	private Nevron.UI.WinForm.Controls.NButton btnOK;

	private Panel pnlResults;

	private Nevron.UI.WinForm.Controls.NListView grid;

	private Label lblResults;

	/// <summary>
	/// The three previews show the downstream, current and upstream shapes. upConduit and
	/// downConduit are also stored in btnAccept.Tag as the marker for which side the suggested join
	/// uses.
	/// </summary>
	private ConduitPreview downConduit;

	private ConduitPreview currConduit;

	private ConduitPreview upConduit;

	private Nevron.UI.WinForm.Controls.NCheckBox chkCenterSelection;

	private Nevron.UI.WinForm.Controls.NButton btnDown;

	private Nevron.UI.WinForm.Controls.NButton btnUp;

	private Nevron.UI.WinForm.Controls.NCheckBox chkShowProfile;

	private Panel pnlMain;

	private TBaseProject project;

	/// <summary>
	/// Keyed by link ID, and each value tracks one short link with its previous and next
	/// neighbours. It is rebuilt on each analysis and edited in place by UpdateCandidatesAfterJoin.
	/// </summary>
	private Dictionary<string, SeriesLinkTracker> candidates;

	private Nevron.UI.WinForm.Controls.NCheckBox chkPreview;

	private Nevron.UI.WinForm.Controls.NDecorator pnlUp;

	private Label lblUp;

	private Nevron.UI.WinForm.Controls.NDecorator pnlCurr;

	private Label lblCurr;

	private Nevron.UI.WinForm.Controls.NDecorator pnlDown;

	private Label lblDown;

	private Label lblDown1;

	private Label lblUp1;

	private Nevron.UI.WinForm.Controls.NButton btnLog;

	private Nevron.UI.WinForm.Controls.NButton btnAuto;

	private Nevron.UI.WinForm.Controls.NDecorator decUp;

	private Nevron.UI.WinForm.Controls.NDecorator decDown;

	private Nevron.UI.WinForm.Controls.NDecorator decCurr;

	private Label lblNoDown;

	private Label lblNoUp;

	private Nevron.UI.WinForm.Controls.NButton btnSimplify;

	private Nevron.UI.WinForm.Controls.NButton btnSuggestions;

	private Nevron.UI.WinForm.Controls.NButton btnAccept;

	private Nevron.UI.WinForm.Controls.NButton btnAcceptAll;

	private Label lblCurr1;

	private Panel pnlSuggested;

	private Nevron.UI.WinForm.Controls.NDecorator decSuggested;

	private Label label3;

	private Nevron.UI.WinForm.Controls.NButton btnSkip;

	/// <summary>
	/// Set when Accept all is clicked while its text is stopText. The batch loop checks it after
	/// each tracker and after each pass.
	/// </summary>
	private bool stopRequested;

	private IContainer components;

	/// <summary>
	/// InitializeComponent must run first because setText and InitializeForm read and move the
	/// controls it creates. suggestionSettings is created in attachEventHandlers, so it is still
	/// null while InitializeForm runs.
	/// </summary>
	public FormSimplify(FormMain mainForm)
	{
		HelpTopic = 88;
		formMain = mainForm;
		Owner = mainForm;
		InitializeComponent();
		setText();
		InitializeForm();
		attachEventHandlers();
	}

	protected override void setText()
	{
		lblTitle.Text = Localizer2.GetLocalizedString("7130");
		btnBack.Text = Localizer2.GetLocalizedString("311");
		btnOK.Text = Localizer2.GetLocalizedString("6406");
		chkSelectedOnly.Text = Localizer2.GetLocalizedString("1782");
		btnCancel.Text = Localizer2.GetLocalizedString("199");
		label1.Text = FormSetArea.ReplaceOutletTerm(Localizer2.GetLocalizedString("7131"));
		lblNote.Text = FormSetArea.ReplaceOutletTerm(Localizer2.GetLocalizedString("7142"));
		label3.Text = Localizer2.GetLocalizedString("7132");
		lblDown1.Text = Localizer2.GetLocalizedString("2369");
		btnDown.Text = FormSetArea.ReplaceInletTerm(Localizer2.GetLocalizedString("7133"));
		lblCurr1.Text = FormSetArea.ReplaceInletTerm(Localizer2.GetLocalizedString("7134"));
		lblUp1.Text = Localizer2.GetLocalizedString("2368");
		btnUp.Text = FormSetArea.ReplaceInletTerm(Localizer2.GetLocalizedString("7135"));
		chkPreview.Text = Localizer2.GetLocalizedString("7136");
		chkShowProfile.Text = Localizer2.GetLocalizedString("654");
		chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
		btnAuto.Text = Localizer2.GetLocalizedString("7137");
		btnLog.Text = Localizer2.GetLocalizedString("4152");
		btnSimplify.Text = Localizer2.GetLocalizedString("7138");
		// Chinese text is used as is; in every other language the first letter is capitalised. The
		// ellipsis is added in both cases.
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			btnSuggestions.Text = Localizer2.GetLocalizedString("7175") + "...";
		}
		else
		{
			btnSuggestions.Text = AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("7175")) + "...";
		}
		btnAccept.Text = Localizer2.GetLocalizedString("7140");
		btnSkip.Text = Localizer2.GetLocalizedString("7141");
		Text = Localizer2.GetLocalizedString("7130");
		lblResults.Text = string.Empty;
		lblNoDown.Text = FormSetArea.ReplaceInletTerm(Localizer2.GetLocalizedString("7143"));
		lblNoUp.Text = FormSetArea.ReplaceInletTerm(Localizer2.GetLocalizedString("7144"));
	}

	/// <summary>
	/// Sets up the first-page layout before the form is shown. It places the length row, widens
	/// buttons that are too narrow for their translated text, restores the last length, creates the
	/// shared FormShapeUnion and styles the three column headers.
	/// </summary>
	private void InitializeForm()
	{
		FormMain.ApplyButtonTheme(this);
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			lblTitle.Font = new Font(Font.Name, Font.Size, FontStyle.Bold);
		}
		else if (Localizer2.GetLanguage() == Localizer2.Languages.English)
		{
			Text = AppHelpers.TitleCaseWords(Text);
		}
		btnAcceptAll.Text = acceptAllText;
		btnLog.Enabled = false;
		btnLog.Click += btnLog_Click;
		btnAuto.Click += btnAuto_Click;
		// Places the length row from left to right. With the designer sizes, label1 at X=3 and
		// width 128 puts txtLength at 137, and 137+71+6 puts lblUnits at 214.
		int x = label1.Location.X + label1.Width + 6;
		txtLength.Location = new Point(x, txtLength.Location.Y);
		x += txtLength.Width + 6;
		lblUnits.Location = new Point(x, lblUnits.Location.Y);
		// Reuses the Back handler to apply the first-page layout. log is still null here, so
		// ConfirmDiscardLog returns true without prompting.
		btnBack_Click(null, null);
		// Adds 8 pixels of padding to the measured text width and only ever makes the button
		// wider, never narrower.
		x = AppHelpers.MeasureTextWidth(btnAuto.Text, btnAuto.Font) + 8;
		if (x > btnAuto.Width)
		{
			btnAuto.Width = x;
		}
		x = AppHelpers.MeasureTextWidth(btnSuggestions.Text, btnSuggestions.Font) + 8;
		if (x > btnSuggestions.Width)
		{
			btnSuggestions.Width = x;
		}
		Load += FormSimplify_Load;
		txtLength.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtLength.Text = lastLengthText;
		shapeUnionForm = new FormShapeUnion(formMain);
		pnlUp.StrokeInfo.Draw = false;
		decUp.FillInfo.Draw = false;
		decUp.Tag = pnlUp;
		decUp.FillInfo.Gradient1 = Nevron.UI.WinForm.Controls.NUIManager.Palette.HighlightLight;
		decUp.FillInfo.Gradient2 = Nevron.UI.WinForm.Controls.NUIManager.Palette.HighlightDark;
		pnlCurr.StrokeInfo.Draw = false;
		decCurr.FillInfo.Draw = false;
		decCurr.Tag = pnlCurr;
		decCurr.FillInfo.Gradient1 = Nevron.UI.WinForm.Controls.NUIManager.Palette.HighlightLight;
		decCurr.FillInfo.Gradient2 = Nevron.UI.WinForm.Controls.NUIManager.Palette.HighlightDark;
		pnlDown.StrokeInfo.Draw = false;
		decDown.FillInfo.Draw = false;
		decDown.Tag = pnlDown;
		decDown.FillInfo.Gradient1 = Nevron.UI.WinForm.Controls.NUIManager.Palette.HighlightLight;
		decDown.FillInfo.Gradient2 = Nevron.UI.WinForm.Controls.NUIManager.Palette.HighlightDark;
		// Centres the "no neighbour" labels in their panels. With pnlDown at 197x656 and a 29x13
		// label, the label goes to (84, 321).
		lblNoDown.Location = new Point((pnlDown.Width - lblNoDown.Width) / 2, (pnlDown.Height - lblNoDown.Height) / 2);
		lblNoUp.Location = new Point((pnlUp.Width - lblNoUp.Width) / 2, (pnlUp.Height - lblNoUp.Height) / 2);
	}

	protected override void attachEventHandlers()
	{
		FormClosing += FormSimplify_FormClosing;
		btnSuggestions.Click += btnSuggestions_Click;
		btnAccept.Click += btnAccept_Click;
		btnAcceptAll.Click += btnAcceptAll_Click;
		suggestionSettings = new SuggestionSettings();
		btnUp.MouseLeave += btnUp_MouseLeave;
		btnDown.MouseLeave += btnDown_MouseLeave;
		btnUp.MouseEnter += btnUp_MouseEnter;
		btnDown.MouseEnter += btnDown_MouseEnter;
		btnAccept.MouseEnter += btnAccept_MouseEnter;
		btnAccept.MouseLeave += btnAccept_MouseLeave;
		btnSkip.Click += btnSkip_Click;
		btnOK.Click += btnOK_Click;
		btnBack.Click += btnBack_Click;
		grid.SelectedIndexChanged += grid_SelectedIndexChanged;
		chkCenterSelection.CheckedChanged += chkCenterSelection_CheckedChanged;
		chkShowProfile.CheckedChanged += chkShowProfile_CheckedChanged;
		btnUp.Click += btnUp_Click;
		btnDown.Click += btnDown_Click;
		upConduit.AddTreeMouseMoveHandler(new Action<object, MouseEventArgs>(OnConduitTreeMouseMove));
		currConduit.AddTreeMouseMoveHandler(new Action<object, MouseEventArgs>(OnConduitTreeMouseMove));
		downConduit.AddTreeMouseMoveHandler(new Action<object, MouseEventArgs>(OnConduitTreeMouseMove));
	}

	/// <summary>
	/// Reads the active vector layer and project when the form loads, and closes the form at once
	/// if either one is missing. Every later handler depends on layer and project being set here.
	/// </summary>
	private void FormSimplify_Load(object sender, EventArgs e)
	{
		layer = formMain.GetActiveVectorLayer();
		project = formMain.GetActiveProject();
		if (layer != null && project != null)
		{
			// The unit label is chosen from the project's unit system. It feeds the grid header,
			// the empty-result message and the summary line.
			if (project.UnitSystem == FieldCatalog.TUnitSystem.SI)
			{
				lblUnits.Text = AppConstants.ApplyLabel;
			}
			else
			{
				lblUnits.Text = AppConstants.CancelLabel;
			}
			Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
			BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
			AppHelpers.ResizeCheckAndRadioButtons(pnlMain);
			AppHelpers.ResizeCheckAndRadioButtons(pnlResults);
			if (formMain.IsEpanetEngine())
			{
				linkListIndex = 3;
			}
			else
			{
				linkListIndex = 8;
			}
			columns = formMain.GIStable.GetFieldsForLayer(layer, true, true);
			fieldMap = FieldCatalog.GetReadOnlyFields(layer);
			BuildFieldLayerIndex();
			// The selected-only option is enabled and ticked only when the layer already has
			// selected shapes. Otherwise FindShortConduits scans all shapes.
			chkSelectedOnly.Enabled = (AppHelpers.GetSelectedShapeIds(layer).Count > 0);
			chkSelectedOnly.Checked = chkSelectedOnly.Enabled;
			formMain.RefreshLayerDisplay(layer);
			// AddGridColumns reads lblUnits.Text, so it has to run after the unit label is set
			// above.
			AddGridColumns();
			AppHelpers.StyleListView(grid);
			grid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			grid.Columns[0].Width = 122;
			// The length column takes what is left after the 122-pixel ID column and 21 pixels for
			// scroll bar and border. With the designer grid width of 209 that leaves 66.
			grid.Columns[1].Width = grid.Width - 122 - 21;
			if (string.IsNullOrEmpty(txtLength.Text))
			{
				txtLength.Focus();
			}
			grid.SortedColumnShading = false;
			grid.HideSelection = false;
			grid.AlternateRows = false;
			decSuggested.StrokeInfo.Rounding = 9;
			decSuggested.StrokeInfo.RoundingEdges = (Nevron.UI.RoundingEdges)12;
			decSuggested.StrokeInfo.Color = Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlBorder;
			decSuggested.Location = new Point(0, -2);
			decSuggested.Size = new Size(pnlSuggested.Width, pnlSuggested.Height + 2);
			// Right-aligns the three check boxes with pnlDown. With designer sizes the right edge
			// is 633+197=830, so Show profile goes to 718, Center selection to 718-6-112=600 and
			// Preview to 600-6-165=429.
			int x = pnlDown.Bounds.Right;
			x -= chkShowProfile.Width;
			chkShowProfile.Location = new Point(x, chkShowProfile.Location.Y);
			x = x - 6 - chkCenterSelection.Width;
			chkCenterSelection.Location = new Point(x, chkShowProfile.Location.Y);
			x = x - 6 - chkPreview.Width;
			chkPreview.Location = new Point(x, chkShowProfile.Location.Y);
		}
		else
		{
			Close();
		}
	}

	/// <summary>
	/// Adds the ID and length columns, with the units in brackets after the second header. The two
	/// extended header infos differ only in the sort mode passed.
	/// </summary>
	private void AddGridColumns()
	{
		string[] array = new string[2]
		{
			Localizer2.GetLocalizedString("119"),
			AppConstants.DescriptionLabel
		};
		array[1] += $" ({lblUnits.Text})";
		for (int i = 0; i < array.Length; i++)
		{
			grid.Columns.Add("col" + i, array[i]);
			if (i != 1)
			{
				grid.ExtendedColumns.Add(new Nevron.UI.WinForm.Controls.NHeaderColumnExtendedInfo(grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, (Nevron.UI.ImageTextRelation)2, (Image)null, new Nevron.UI.NPadding(4, 2, 2, 4), true, (Nevron.UI.WinForm.Controls.SortMode)1, true));
			}
			else
			{
				grid.ExtendedColumns.Add(new Nevron.UI.WinForm.Controls.NHeaderColumnExtendedInfo(grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, (Nevron.UI.ImageTextRelation)2, (Image)null, new Nevron.UI.NPadding(4, 2, 2, 4), true, (Nevron.UI.WinForm.Controls.SortMode)3, true));
			}
		}
	}

	/// <summary>
	/// Walks the map panel's layer names in order and records, for each key of every layer's name
	/// index, the position of the first layer that holds it. Later layers never overwrite an
	/// earlier entry.
	/// </summary>
	private void BuildFieldLayerIndex()
	{
		List<string> list = formMain.MapPanel.method_140();
		fieldLayerIndex = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		for (int i = 0; i < list.Count; i++)
		{
			int key = formMain.GetLayerNameIndex(list[i]);
			foreach (string fieldName in formMain.shapeNameIndexes[key].EnsureEntries().Keys)
			{
				if (!fieldLayerIndex.ContainsKey(fieldName))
				{
					fieldLayerIndex.Add(fieldName, i);
				}
			}
		}
	}

	/// <summary>
	/// Cancels closing when the user chooses to review the unsaved log. Any other answer lets the
	/// form close.
	/// </summary>
	private void FormSimplify_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (!ConfirmDiscardLog())
		{
			e.Cancel = true;
		}
	}

	/// <summary>
	/// Keeps the hover row in step across the three previews. It ignores moves outside the tree's
	/// client area, finds the row under the pointer (-1 when none), and forwards that row to the
	/// two previews that did not raise the event, identified by the tree's Parent.
	/// </summary>
	private void OnConduitTreeMouseMove(object sender, MouseEventArgs e)
	{
		Nevron.UI.WinForm.Controls.NTreeList tree = (Nevron.UI.WinForm.Controls.NTreeList)sender;
		Point point = Control.MousePosition;
		point = tree.PointToClient(point);
		if (!tree.ClientRectangle.Contains(point))
		{
			return;
		}
		Control parent = tree.Parent;
		Nevron.GraphicsCore.NPoint location = new Nevron.GraphicsCore.NPoint(e.X, e.Y);
		Nevron.UI.WinForm.Controls.NLightUIItem item = tree.ItemFromPoint(location, true);
		int rowIndex = (item != null) ? item.Index : (-1);
		if (parent != upConduit)
		{
			upConduit.RaiseTreeMouseMove(rowIndex, e);
		}
		if (parent != currConduit)
		{
			currConduit.RaiseTreeMouseMove(rowIndex, e);
		}
		if (parent != downConduit)
		{
			downConduit.RaiseTreeMouseMove(rowIndex, e);
		}
	}

	/// <summary>
	/// Returns to the input page unless ConfirmDiscardLog stops it. The width is the wider of the
	/// note line plus 35, 367, and the bottom button row. With designer sizes the note gives 103
	/// and the button row 153+28+75+6+75+12=349, so the width is 367. Cancel then goes to 280 and
	/// OK to 199.
	/// </summary>
	private void btnBack_Click(object sender, EventArgs e)
	{
		if (!ConfirmDiscardLog())
		{
			return;
		}
		int width = lblNote.Location.X + lblNote.Width + 35;
		int buttonRowWidth = btnSuggestions.Bounds.Right + 28 + btnOK.Width + 6 + btnCancel.Width + 12;
		if (width < 367)
		{
			width = 367;
		}
		if (width < buttonRowWidth)
		{
			width = buttonRowWidth;
		}
		// Sorts the grid on its second, length column.
		grid.Sort(1);
		pnlMain.Visible = true;
		pnlMain.Width = width;
		ClientSize = new Size(width, btnOK.Bounds.Bottom + 12);
		width = ClientSize.Width - btnCancel.Width - 12;
		btnCancel.Location = new Point(width, btnOK.Location.Y);
		width = width - 6 - btnOK.Width;
		btnOK.Location = new Point(width, btnOK.Location.Y);
		pnlResults.Visible = false;
		btnBack.Visible = false;
		btnOK.Visible = true;
		btnLog.Enabled = false;
		btnSimplify.Visible = true;
		btnSuggestions.Visible = false;
		btnAccept.Visible = false;
		btnAcceptAll.Visible = false;
		btnSkip.Visible = false;
	}

	/// <summary>
	/// Validates the length and runs the analysis. ParseDoubleOrZero gives 0 for text it cannot
	/// read, so blank, non-numeric and non-positive input all show the error and keep focus in the
	/// box.
	/// </summary>
	private void btnOK_Click(object sender, EventArgs e)
	{
		try
		{
			lastLengthText = txtLength.Text;
			maxLength = AppHelpers.ParseDoubleOrZero(txtLength.Text);
			if (maxLength <= 0.0)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("99"), txtLength.Text), MessageBoxIcon.Hand);
				txtLength.Focus();
				txtLength.SelectAll();
			}
			else
			{
				// Prepares the project before the candidate search and tracker updates read it.
				formMain.gclass34_0.PrepareProject();
				candidates = FindShortConduits();
				// Moves to the results page only when FillGrid returns true. On the input page
				// FillGrid returns false when nothing qualifies, and the form stays where it is.
				if (FillGrid())
				{
					log = new StringBuilder();
					ShowResultsPanel();
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Shows the results page and lays the bottom buttons out from right to left, each 6 pixels
	/// apart. With pnlResults at (6,6) and 839x721, the client size becomes 847x768, Cancel goes to
	/// X=760 and Log to 679, all at Y=733. The form is then centred on the primary screen and the
	/// first row selected.
	/// </summary>
	private void ShowResultsPanel()
	{
		pnlMain.Visible = false;
		pnlResults.Location = new Point(6, 6);
		pnlResults.Visible = true;
		int x = pnlResults.Bounds.Right + 2;
		int buttonY = pnlResults.Location.Y + pnlResults.Height + 6;
		ClientSize = new Size(x, buttonY + btnCancel.Height + 12);
		x = x - btnCancel.Width - 12;
		btnCancel.Location = new Point(x, buttonY);
		x = x - 6 - btnLog.Width;
		btnLog.Location = new Point(x, buttonY);
		x = x - 6 - btnBack.Width;
		btnSkip.Location = new Point(x, buttonY);
		x = x - 6 - btnSkip.Width;
		btnAcceptAll.Location = new Point(x, buttonY);
		x = x - 6 - btnAccept.Width;
		btnAccept.Location = new Point(x, buttonY);
		x = x - 6 - btnBack.Width;
		btnBack.Location = new Point(x, buttonY);
		btnSuggestions.Location = new Point(btnSuggestions.Location.X, buttonY);
		btnSuggestions.Visible = true;
		btnAccept.Visible = true;
		btnAcceptAll.Visible = true;
		btnSkip.Visible = true;
		btnBack.Visible = true;
		btnOK.Visible = false;
		btnSimplify.Visible = false;
		grid.Focus();
		x = (Screen.PrimaryScreen.WorkingArea.Width - Width) / 2;
		buttonY = (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2;
		Location = new Point(x, buttonY);
		grid.Sort(1);
		grid.Refresh();
		if (grid.Items.Count > 0)
		{
			grid.Items[0].Selected = true;
		}
		// Clears the focused item after selecting row 0. grid_SelectedIndexChanged sets the
		// focused item again whenever it differs from the selected row.
		grid.FocusedItem = null;
	}

	/// <summary>
	/// Replays joins from a text log. Each non-empty line must look like "first, second: joined",
	/// with a colon after at least one character and exactly two comma-separated IDs before it. For
	/// example "C1, C2: C1" joins C1 and C2 and keeps the name C1. Malformed lines and failed joins
	/// are collected, with their zero-based line index, and written to the main log window at the
	/// end.
	/// </summary>
	private void btnAuto_Click(object sender, EventArgs e)
	{
		char[] separators = new char[1] { ',' };
		StringBuilder stringBuilder = new StringBuilder();
		string text2;
		bool anyJoined = false;
		OpenFileDialog dialog = new OpenFileDialog();
		try
		{
			dialog.Title = Localizer2.GetLocalizedString("7145");
			dialog.Filter = Localizer2.GetLocalizedString("7146");
			// The default file name and folder come from the main form's settings, the same as in
			// the save dialog in btnLog_Click.
			dialog.FileName = formMain.gclass1_0.string_124 + ".log";
			dialog.InitialDirectory = formMain.gclass1_0.string_104;
			if (dialog.ShowDialog() != DialogResult.Cancel)
			{
				string logPath = dialog.FileName;
				if (!File.Exists(logPath))
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("376"), logPath), MessageBoxIcon.Hand);
					return;
				}
				string[] lines = AppHelpers.ReadTextLines(logPath);
				if (lines == null || lines.Length == 0)
				{
					return;
				}
				AppHelpers.ShowWaitCursor();
				formMain.SetProgressBar(Localizer2.GetLocalizedString("7147"), lines.Length);
				// Creates the main form's LayerSynchronizer if it does not exist yet, before any
				// join runs.
				if (formMain.LayerSynchronizer == null)
				{
					formMain.LayerSynchronizer = new ChartFieldWriter(formMain);
				}
				for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
				{
					text2 = lines[lineIndex];
					if (string.IsNullOrEmpty(text2))
					{
						continue;
					}
					int colon = text2.IndexOf(':');
					// A colon at index 0 means there are no IDs before it, so the line is reported
					// as malformed, the same as a line with no colon.
					if (colon <= 0)
					{
						stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("6354"), lineIndex) + "\t" + lines[lineIndex]);
						continue;
					}
					string joinedName = text2.Substring(colon + 1).Trim();
					text2 = text2.Substring(0, colon);
					string[] ids = text2.Split(separators, StringSplitOptions.RemoveEmptyEntries);
					if (ids.Length != 2)
					{
						stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("6354"), lineIndex) + "\t" + lines[lineIndex]);
						continue;
					}
					string firstId = ids[0].Trim();
					string secondId = ids[1].Trim();
					if (!JoinFromLog(firstId, secondId, joinedName, out text2))
					{
						stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("7148"), text2, lineIndex) + "\t" + lines[lineIndex]);
					}
					else
					{
						anyJoined = true;
					}
					// The progress bar only moves on lines that reach a join attempt; empty and
					// malformed lines skip this step through continue.
					formMain.Step(lineIndex + 1);
				}
			}
		}
		catch (Exception ex)
		{
			stringBuilder.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			dialog.Dispose();
			dialog = null;
			AppHelpers.ResetCursor();
			formMain.CloseBar();
			// The map, table and attribute views are refreshed only when at least one join
			// succeeded, and this runs even after an exception.
			if (anyJoined)
			{
				formMain.RefreshStableView();
				formMain.RefreshViewer();
				formMain.RefreshStatusSafe(true);
				formMain.RefreshAttributesAsync();
			}
		}
		text2 = stringBuilder.ToString();
		if (!string.IsNullOrEmpty(text2))
		{
			formMain.WriteLogMessage(text2, AppConstants.ApplicationTitle);
		}
	}

	/// <summary>
	/// Returns true when the caller may go on. When the log has text and the user answers Yes, the
	/// log viewer opens and false is returned, so the caller stops. With any other answer the
	/// caller goes on.
	/// </summary>
	private bool ConfirmDiscardLog()
	{
		if (log != null && !string.IsNullOrEmpty(log.ToString()) && FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("7149"), Text, MessageButtons.YesNo, MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.Yes)
		{
			btnLog_Click(null, null);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Shows the log in a text editor that has an action button. The OK result means that action
	/// was chosen, and a save dialog then follows. The text written is log itself, and
	/// FileMode.Create replaces an existing file.
	/// </summary>
	private void btnLog_Click(object sender, EventArgs e)
	{
		FileStream stream = null;
		StreamWriter writer = null;
		SaveFileDialog dialog = null;
		try
		{
			FormTextEditor formTextEditor = new FormTextEditor(formMain, true, Text)
			{
				showActionButton = true
			};
			formTextEditor.SetEditorText(log.ToString());
			formTextEditor.SetActionCaption(Localizer2.GetLocalizedString("7150"));
			DialogResult dialogResult = formTextEditor.ShowDialog();
			formTextEditor.Dispose();
			if (dialogResult == DialogResult.OK)
			{
				dialog = new SaveFileDialog
				{
					Title = Localizer2.GetLocalizedString("7151"),
					Filter = Localizer2.GetLocalizedString("7146"),
					FileName = formMain.gclass1_0.string_124 + ".log",
					InitialDirectory = formMain.gclass1_0.string_104
				};
				if (dialog.ShowDialog() != DialogResult.Cancel)
				{
					try
					{
						stream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write);
						writer = new StreamWriter(stream);
						writer.Write(log.ToString());
						// On success the writer and stream are set to null, so the inner finally
						// does nothing. If Write throws, the finally closes whichever of the two
						// objects was created.
						writer.Close();
						writer = null;
						stream = null;
						// Emptying log after a save stops ConfirmDiscardLog from prompting again
						// for joins that are already saved.
						log.Length = 0;
						log = new StringBuilder();
					}
					finally
					{
						if (writer != null)
						{
							writer.Close();
							writer = null;
							stream = null;
						}
						else if (stream != null)
						{
							stream.Close();
							stream = null;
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
			if (dialog != null)
			{
				dialog.Dispose();
			}
			dialog = null;
		}
	}

	/// <summary>
	/// Builds tracker entries for the shapes in scope whose Length field is below maxLength. A
	/// missing or unreadable length parses as 0, so such a shape always qualifies. A shape is
	/// skipped when no link with its name is found in the linkListIndex list. Entries are keyed by
	/// link ID, so a repeated ID keeps the last tracker.
	/// </summary>
	private Dictionary<string, SeriesLinkTracker> FindShortConduits()
	{
		List<long> list = chkSelectedOnly.Checked ? AppHelpers.GetSelectedShapeIds(layer) : AppHelpers.GetAllShapeIds(layer);
		Dictionary<string, SeriesLinkTracker> dictionary = new Dictionary<string, SeriesLinkTracker>();
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(list[i]);
			shape = shape.MakeEditable();
			double length = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Length"));
			if (length < maxLength)
			{
				TLink tLink = project.FindLinkInList(linkListIndex, (shape != null) ? ShapeExtensions.GetName(shape) : null);
				if (tLink != null)
				{
					SeriesLinkTracker tracker = new SeriesLinkTracker(tLink);
					dictionary[tLink.ID] = tracker;
					// The first series evaluation passes 0.0, whereas UpdateCandidatesAfterJoin
					// passes maxLength. Length is then set from the shape field read above.
					tracker.TryUpdateSeries(project, 0.0);
					tracker.Length = length;
				}
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Rebuilds the grid from candidates, shortest first, and lists only trackers that report
	/// IsInSeries; each row's Tag holds its tracker. It returns false only when nothing qualifies
	/// while the input page is visible. On the results page an empty result becomes the summary
	/// text and the method returns true.
	/// </summary>
	private bool FillGrid()
	{
		grid.Items.Clear();
		List<SeriesLinkTracker> list = candidates.Values.Where(t => t != null).ToList();
		// Sorting ascending by Length puts the shortest links at the top. ShowResultsPanel later
		// sorts the grid on the same column.
		list.Sort((a, b) => a.Length.CompareTo(b.Length));
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].IsInSeries)
			{
				ListViewItem item = new ListViewItem(list[i].CurrLinkId);
				item.SubItems.Add(list[i].Length.ToString());
				item.Tag = list[i];
				grid.Items.Add(item);
			}
		}
		if (grid.Items.Count > 0)
		{
			pnlUp.Visible = true;
			pnlDown.Visible = true;
			pnlCurr.Visible = true;
			grid.Items[0].Selected = true;
		}
		else
		{
			pnlUp.Visible = false;
			pnlDown.Visible = false;
			pnlCurr.Visible = false;
			pnlSuggested.Visible = false;
		}
		if (grid.Items.Count == 0)
		{
			string message = string.Format(Localizer2.GetLocalizedString("7152"), maxLength, lblUnits.Text);
			if (formMain.IsEpanetEngine())
			{
				message = FormSetArea.ReplaceOutletTerm(message);
			}
			// txtLength.Visible is false once pnlMain is hidden, which is how this method tells a
			// first analysis apart from a refill after joins.
			if (txtLength.Visible)
			{
				FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
				txtLength.Focus();
				return false;
			}
			lblResults.Text = message;
			return true;
		}
		string resultFormat = FormSetArea.ReplaceOutletTerm(Localizer2.GetLocalizedString("7153"));
		// The summary format receives the number of rows shown, the total number of candidates,
		// the typed length with a word space, and the units.
		lblResults.Text = string.Format(resultFormat, grid.Items.Count, list.Count, txtLength.Text + AppConstants.WordSpacing(), lblUnits.Text);
		return true;
	}

	/// <summary>
	/// Runs when exactly one row is selected. It selects the current shape on the map, fills the
	/// three previews, and enables Accept when either neighbour can be joined. It then records the
	/// suggested side in btnAccept.Tag, places the "suggested" strip, and optionally zooms and
	/// shows the profile.
	/// </summary>
	private void grid_SelectedIndexChanged(object sender, EventArgs e)
	{
		try
		{
			if (grid.SelectedItems.Count != 1)
			{
				return;
			}
			SeriesLinkTracker tracker = grid.SelectedItems[0].Tag as SeriesLinkTracker;
			if (grid.FocusedItem != grid.SelectedItems[0])
			{
				grid.FocusedItem = grid.SelectedItems[0];
			}
			layer.DeselectAll();
			TGIS_Shape currShape = formMain.gclass27_0.method_64(tracker.CurrLinkId);
			if (currShape != null)
			{
				ShapeExtensions.Select(currShape);
			}
			bool canJoinUp;
			// The current pane has no shape to compare with, so the flag it returns is overwritten
			// by the upstream comparison just below.
			currConduit.ShowShapeDetails(currShape, null, suggestionSettings, out canJoinUp);
			lblCurr.Text = tracker.CurrLinkId;
			lblCurr.Location = new Point((pnlCurr.Width - lblCurr.Width) / 2, lblCurr.Location.Y);
			TGIS_Shape upShape;
			if (tracker.PreviousLink != null)
			{
				btnUp.Enabled = true;
				upShape = formMain.gclass27_0.method_64(tracker.PreviousLink.ID);
				lblUp.Text = tracker.PreviousLink.ID;
				lblUp.Location = new Point((pnlUp.Width - lblUp.Width) / 2, lblUp.Location.Y);
				// With a neighbour, the header caption sits at Y=3 and the neighbour's ID shows
				// below it. Without one, the caption moves down to Y=13 and the "no neighbour"
				// label is shown instead.
				lblUp1.Location = new Point(lblUp1.Location.X, 3);
				lblNoUp.Visible = false;
			}
			else
			{
				upShape = null;
				btnUp.Enabled = false;
				lblUp.Text = null;
				lblUp1.Location = new Point(lblUp1.Location.X, 13);
				lblNoUp.Visible = true;
			}
			upConduit.ShowShapeDetails(upShape, currShape, suggestionSettings, out canJoinUp);
			TGIS_Shape downShape;
			if (tracker.NextLink != null)
			{
				btnDown.Enabled = true;
				downShape = formMain.gclass27_0.method_64(tracker.NextLink.ID);
				lblDown.Text = tracker.NextLink.ID;
				lblDown.Location = new Point((pnlDown.Width - lblDown.Width) / 2, lblDown.Location.Y);
				lblDown1.Location = new Point(lblDown1.Location.X, 3);
				lblNoDown.Visible = false;
			}
			else
			{
				downShape = null;
				btnDown.Enabled = false;
				lblDown.Text = null;
				lblDown1.Location = new Point(lblDown1.Location.X, 13);
				lblNoDown.Visible = true;
			}
			bool canJoinDown;
			downConduit.ShowShapeDetails(downShape, currShape, suggestionSettings, out canJoinDown);
			btnAccept.Enabled = (canJoinUp | canJoinDown);
			SetButtonState(btnAccept, (Nevron.UI.WinForm.Controls.InteractiveState)2);
			SetButtonState(btnUp, (Nevron.UI.WinForm.Controls.InteractiveState)0);
			SetButtonState(btnDown, (Nevron.UI.WinForm.Controls.InteractiveState)0);
			// Only when both sides can be joined does the suggestion settings decide between them.
			// Otherwise the single joinable side is used, or null when neither can be joined.
			if (canJoinUp && canJoinDown)
			{
				btnAccept.Tag = ChooseSuggestedJoin(upShape, downShape, currShape);
			}
			else if (canJoinUp)
			{
				btnAccept.Tag = upConduit;
			}
			else if (canJoinDown)
			{
				btnAccept.Tag = downConduit;
			}
			else
			{
				btnAccept.Tag = null;
			}
			if (btnAccept.Tag == upConduit)
			{
				SetButtonState(btnUp, (Nevron.UI.WinForm.Controls.InteractiveState)2);
				pnlSuggested.Visible = true;
				// The strip spans two panes: from the upstream pane for an upstream join, or from
				// the current pane for a downstream join.
				pnlSuggested.Location = new Point(pnlUp.Location.X + 1, pnlSuggested.Location.Y);
			}
			else if (btnAccept.Tag == downConduit)
			{
				SetButtonState(btnDown, (Nevron.UI.WinForm.Controls.InteractiveState)2);
				pnlSuggested.Visible = true;
				pnlSuggested.Location = new Point(pnlCurr.Location.X + 1, pnlSuggested.Location.Y);
			}
			else
			{
				pnlSuggested.Visible = false;
			}
			if (chkCenterSelection.Checked)
			{
				formMain.ZoomToLayers(!chkShowProfile.Checked);
			}
			if (chkShowProfile.Checked)
			{
				formMain.HydraulicPanel.ShowProfileForLink(tracker.Link);
			}
			formMain.RefreshAttributesAsync();
			// Skip is enabled unless the selection is the last row. With 5 rows and index 4
			// selected it is disabled.
			btnSkip.Enabled = (grid.SelectedIndices != null && grid.SelectedIndices.Count == 1 && grid.SelectedIndices[0] < grid.Items.Count - 1);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Sets the button's private m_State field by reflection so it keeps a chosen look, then
	/// repaints. When the field is not found only the repaint happens.
	/// </summary>
	private void SetButtonState(Nevron.UI.WinForm.Controls.NButton button, Nevron.UI.WinForm.Controls.InteractiveState state)
	{
		FieldInfo field = ((object)button.ButtonProperties).GetType().GetField("m_State", BindingFlags.Instance | BindingFlags.NonPublic);
		if (field != null)
		{
			field.SetValue(button.ButtonProperties, state);
		}
		button.Refresh();
	}

	/// <summary>
	/// Sets a private field of the button properties by reflection, looked up by a fixed name. It
	/// does nothing when the field is missing, and it does not repaint.
	/// </summary>
	private void SetButtonHighlight(Nevron.UI.WinForm.Controls.NButton button, bool highlighted)
	{
		FieldInfo field = ((object)button.ButtonProperties).GetType().GetField("l11I111Il", BindingFlags.Instance | BindingFlags.NonPublic);
		if (field != null)
		{
			field.SetValue(button.ButtonProperties, highlighted);
		}
	}

	/// <summary>
	/// When the pointer leaves, the side button for the suggested join is set back to its
	/// highlighted, pressed look, so the suggestion stays visible. Any other side button is
	/// un-highlighted.
	/// </summary>
	private void btnDown_MouseLeave(object sender, EventArgs e)
	{
		if (btnAccept.Tag == downConduit)
		{
			SetButtonHighlight(btnDown, highlighted: true);
			SetButtonState(btnDown, (Nevron.UI.WinForm.Controls.InteractiveState)2);
			btnDown.Refresh();
		}
		else
		{
			SetButtonHighlight(btnDown, highlighted: false);
		}
	}

	private void btnUp_MouseLeave(object sender, EventArgs e)
	{
		if (btnAccept.Tag == upConduit)
		{
			SetButtonHighlight(btnUp, highlighted: true);
			SetButtonState(btnUp, (Nevron.UI.WinForm.Controls.InteractiveState)2);
			btnUp.Refresh();
		}
		else
		{
			SetButtonHighlight(btnUp, highlighted: false);
		}
	}

	/// <summary>
	/// The highlight is cleared on entry so the button shows its normal hover look while under the
	/// pointer.
	/// </summary>
	private void btnDown_MouseEnter(object sender, EventArgs e)
	{
		SetButtonHighlight(btnDown, highlighted: false);
	}

	private void btnUp_MouseEnter(object sender, EventArgs e)
	{
		SetButtonHighlight(btnUp, highlighted: false);
	}

	/// <summary>
	/// Accept is always set back to highlighted when the pointer leaves, because it stands for the
	/// current suggestion.
	/// </summary>
	private void btnAccept_MouseLeave(object sender, EventArgs e)
	{
		SetButtonHighlight(btnAccept, highlighted: true);
		SetButtonState(btnAccept, (Nevron.UI.WinForm.Controls.InteractiveState)2);
		btnUp.Refresh();
	}

	private void btnAccept_MouseEnter(object sender, EventArgs e)
	{
		SetButtonHighlight(btnAccept, highlighted: false);
	}

	/// <summary>
	/// Called only when both neighbours can be joined, so upShape and downShape are not null. Ties
	/// go downstream because every comparison is strict. For ClosestSlope with current 0.010,
	/// upstream 0.012 and downstream 0.007, the differences 0.002 and 0.003 choose upstream. A
	/// preference with no matching case returns null.
	/// </summary>
	private ConduitPreview ChooseSuggestedJoin(TGIS_Shape upShape, TGIS_Shape downShape, TGIS_Shape currShape)
	{
		ConduitPreview conduitPreview = null;
		switch (suggestionSettings.JoinPreference)
		{
		case PCSWMM.Enums.JoinPreference.ShorterConduit:
		{
			double upLength = AppHelpers.ToDoubleOrZero(upShape.GetField("Length"));
			double downLength = AppHelpers.ToDoubleOrZero(downShape.GetField("Length"));
			conduitPreview = ((upLength < downLength) ? upConduit : downConduit);
			break;
		}
		case PCSWMM.Enums.JoinPreference.LongerConduit:
		{
			double upLength2 = AppHelpers.ToDoubleOrZero(upShape.GetField("Length"));
			double downLength2 = AppHelpers.ToDoubleOrZero(downShape.GetField("Length"));
			conduitPreview = ((upLength2 > downLength2) ? upConduit : downConduit);
			break;
		}
		case PCSWMM.Enums.JoinPreference.ClosestSlope:
		{
			double slope = AppHelpers.ToDoubleOrZero(currShape.GetField("Slope"));
			double upSlope = AppHelpers.ToDoubleOrZero(upShape.GetField("Slope"));
			double downSlope = AppHelpers.ToDoubleOrZero(downShape.GetField("Slope"));
			double upDifference = Math.Abs(upSlope - slope);
			double downDifference = Math.Abs(downSlope - slope);
			conduitPreview = ((upDifference < downDifference) ? upConduit : downConduit);
			break;
		}
		case PCSWMM.Enums.JoinPreference.UpstreamConduit:
			conduitPreview = upConduit;
			break;
		case PCSWMM.Enums.JoinPreference.DownstreamConduit:
			conduitPreview = downConduit;
			break;
		}
		return conduitPreview;
	}

	/// <summary>
	/// Zooms only when the box is ticked, passing the opposite of the profile option. Focus then
	/// goes back to the grid so the keyboard keeps moving through the rows.
	/// </summary>
	private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
	{
		if (chkCenterSelection.Checked)
		{
			formMain.ZoomToLayers(!chkShowProfile.Checked);
		}
		grid.Focus();
	}

	/// <summary>
	/// Shows the profile at once for the selected row when the option is switched on; switching it
	/// off does nothing here.
	/// </summary>
	private void chkShowProfile_CheckedChanged(object sender, EventArgs e)
	{
		if (chkShowProfile.Checked && grid.SelectedItems.Count == 1)
		{
			SeriesLinkTracker tracker = grid.SelectedItems[0].Tag as SeriesLinkTracker;
			formMain.HydraulicPanel.ShowProfileForLink(tracker.Link);
			formMain.RefreshAttributesAsync();
		}
		grid.Focus();
	}

	/// <summary>
	/// Joins the current link with its next link, passing the upstream one first. The button is
	/// disabled when there is no next link.
	/// </summary>
	private void btnDown_Click(object sender, EventArgs e)
	{
		try
		{
			if (grid.SelectedItems.Count == 1)
			{
				SeriesLinkTracker tracker = grid.SelectedItems[0].Tag as SeriesLinkTracker;
				JoinLinks(tracker.Link, tracker.NextLink);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Joins the previous link with the current one, passing the upstream one first.
	/// </summary>
	private void btnUp_Click(object sender, EventArgs e)
	{
		try
		{
			if (grid.SelectedItems.Count == 1)
			{
				SeriesLinkTracker tracker = grid.SelectedItems[0].Tag as SeriesLinkTracker;
				JoinLinks(tracker.PreviousLink, tracker.Link);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Joins the two link shapes through FormShapeUnion, adding their Uids upstream first. With
	/// preview on, the union dialog shows the result; with preview off, the edits go straight to
	/// the layer. Only when hasChanges is true afterwards is the join logged, the candidates
	/// updated, the link reloaded from the new shape and the grid refilled.
	/// </summary>
	private void JoinLinks(TLink upstreamLink, TLink downstreamLink)
	{
		List<long> list = new List<long>();
		TGIS_Shape tGIS_Shape = formMain.gclass27_0.method_64(upstreamLink.ID);
		list.Add(tGIS_Shape.Uid);
		tGIS_Shape = formMain.gclass27_0.method_64(downstreamLink.ID);
		list.Add(tGIS_Shape.Uid);
		if (chkPreview.Checked && (shapeUnionForm == null || shapeUnionForm.IsDisposed))
		{
			shapeUnionForm = new FormShapeUnion(formMain);
		}
		// The shared union form is reset before each use so nodes and selections from the previous
		// join do not carry over.
		shapeUnionForm.grid.Nodes.Clear();
		shapeUnionForm.nodeSelection.Clear();
		shapeUnionForm.hasChanges = false;
		shapeUnionForm.lengthWeighted = true;
		shapeUnionForm.FillTreeList(shapeUnionForm.grid, layer, list, columns, fieldMap, fieldLayerIndex);
		if (chkPreview.Checked)
		{
			shapeUnionForm.ShowResults();
		}
		else
		{
			shapeUnionForm.ApplyEditsToLayer(layer);
			formMain.RefreshStableView();
			formMain.RefreshViewer();
			formMain.RefreshStatusSafe(true);
			formMain.RefreshAttributesAsync();
		}
		if (shapeUnionForm.hasChanges)
		{
			tGIS_Shape = shapeUnionForm.GetResultShape();
			string joinedName = (tGIS_Shape != null) ? ShapeExtensions.GetName(tGIS_Shape) : null;
			log.AppendLine($"{upstreamLink.ID}, {downstreamLink.ID}: {joinedName}");
			UpdateCandidatesAfterJoin(upstreamLink.ID, downstreamLink.ID, joinedName);
			btnLog.Enabled = true;
			TLink tLink = project.FindLinkInList(linkListIndex, joinedName);
			if (tLink != null)
			{
				tLink.LoadFromShape(tGIS_Shape);
			}
			// Keeps the selection at the same row number after the refill, limited to the last
			// row. If row 3 was selected and 3 rows remain, row 2 is selected. If none remain, the
			// index becomes -1 and nothing is selected.
			int selectedRow = 0;
			if (grid.SelectedIndices.Count == 1)
			{
				selectedRow = grid.SelectedIndices[0];
			}
			FillGrid();
			if (selectedRow >= grid.Items.Count)
			{
				selectedRow = grid.Items.Count - 1;
			}
			if (selectedRow >= 0)
			{
				grid.Items[selectedRow].Selected = true;
			}
			grid.Focus();
		}
	}

	/// <summary>
	/// The joined link keeps the ID of one of the two inputs; the other ID is removed from
	/// candidates. Joining C1 and C2 into C1 removes C2. The joined tracker is evaluated again, and
	/// so is every tracker whose previous or next link was the removed ID, so their neighbours
	/// point past it. When the joined name matches neither ID, nothing is removed.
	/// </summary>
	private void UpdateCandidatesAfterJoin(string firstId, string secondId, string joinedId)
	{
		string removedId = null;
		if (firstId == joinedId)
		{
			removedId = secondId;
		}
		else if (secondId == joinedId)
		{
			removedId = firstId;
		}
		SeriesLinkTracker value;
		candidates.TryGetValue(joinedId, out value);
		value?.TryUpdateSeries(project, maxLength);
		if (removedId != null && candidates.ContainsKey(removedId))
		{
			candidates.Remove(removedId);
			List<SeriesLinkTracker> list = candidates.Values.Where(t => t.PreviousLink != null && t.PreviousLink.ID == removedId).ToList();
			if (list != null && list.Count > 0)
			{
				foreach (SeriesLinkTracker item in list)
				{
					item?.TryUpdateSeries(project, maxLength);
				}
			}
			List<SeriesLinkTracker> list2 = candidates.Values.Where(t => t.NextLink != null && t.NextLink.ID == removedId).ToList();
			if (list2 != null)
			{
				foreach (SeriesLinkTracker item2 in list2)
				{
					item2?.TryUpdateSeries(project, maxLength);
				}
			}
		}
	}

	/// <summary>
	/// Joins two links named in a log line without any dialog. Both IDs must resolve to shapes. A
	/// joined name that differs from both IDs, compared trimmed and case-insensitive, must not
	/// already exist, and the result shape is then renamed to it. Any exception becomes the error
	/// text and the result is false.
	/// </summary>
	private bool JoinFromLog(string firstId, string secondId, string joinedId, out string error)
	{
		TLink tLink;
		TGIS_Shape shape;
		List<long> list = new List<long>();
		error = null;
		try
		{
			shape = formMain.gclass27_0.method_64(firstId);
			if (shape == null)
			{
				error = string.Format(Localizer2.GetLocalizedString("6417"), firstId);
				return false;
			}
			list.Add(shape.Uid);
			shape = formMain.gclass27_0.method_64(secondId);
			if (shape == null)
			{
				error = string.Format(Localizer2.GetLocalizedString("6417"), secondId);
				return false;
			}
			list.Add(shape.Uid);
			if (shapeUnionForm == null || shapeUnionForm.IsDisposed)
			{
				shapeUnionForm = new FormShapeUnion(formMain);
			}
			shapeUnionForm.grid.Nodes.Clear();
			shapeUnionForm.nodeSelection.Clear();
			shapeUnionForm.hasChanges = false;
			shapeUnionForm.lengthWeighted = true;
			shapeUnionForm.FillTreeList(shapeUnionForm.grid, layer, list, columns, fieldMap, fieldLayerIndex);
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(joinedId, firstId) && !AppHelpers.EqualsIgnoreCaseTrimmed(joinedId, secondId))
			{
				shape = formMain.gclass27_0.method_64(joinedId);
				if (shape != null)
				{
					error = string.Format(Localizer2.GetLocalizedString("7155"), joinedId);
					return false;
				}
				shape = shapeUnionForm.GetResultShape();
				// Setting Name before ApplyEditsToLayer lets the link lookup below find the new
				// name.
				shape.SetField("Name", joinedId);
			}
			shapeUnionForm.ApplyEditsToLayer(layer);
			tLink = project.FindLinkInList(linkListIndex, joinedId);
			if (tLink != null)
			{
				shape = shapeUnionForm.GetResultShape();
				tLink.LoadFromShape(shape);
			}
			return true;
		}
		catch (Exception ex)
		{
			error = ex.Message;
		}
		return false;
	}

	/// <summary>
	/// Runs maximum simplification after a confirmation dialog, where button 0 means go ahead. The
	/// form closes first. Start nodes are every non-null entry of project.Lists[5] under one
	/// engine, or the flagged nodes under the other. No start nodes ends the method silently. The
	/// report goes to the main log window, or an information message is shown when nothing was
	/// merged.
	/// </summary>
	private void btnSimplify_Click(object sender, EventArgs e)
	{
		string question = FormSetArea.ReplaceOutletTerm(Localizer2.GetLocalizedString("7156"));
		TaskDialog dialog = new TaskDialog(this);
		dialog.AddButtonWithDetail(0, Resources.greenCheckMark48, Localizer2.GetLocalizedString("963"), question);
		dialog.AddButtonWithDetail(1, Resources.cancel48, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("7157"));
		dialog.ConfigureDialogWithDetails(btnSimplify.Text, Localizer2.GetLocalizedString("7158"), string.Empty, (Nevron.UI.WinForm.Controls.TaskDialogButtons)0, 0);
		if (dialog.ShowDialog() != 0)
		{
			return;
		}
		Close();
		List<TBaseNode> list = new List<TBaseNode>();
		if (formMain.IsSwmmEngine())
		{
			foreach (TBaseNode item in project.Lists[5].Values)
			{
				if (item != null)
				{
					list.Add(item);
				}
			}
		}
		else if (formMain.GetEpanetProject() != null)
		{
			list = formMain.GetEpanetProject().GetFlaggedNodes();
		}
		if (list.Count == 0)
		{
			return;
		}
		formMain.gclass34_0.PrepareProject();
		StringBuilder report = new StringBuilder();
		for (int num = 0; num < list.Count; num++)
		{
			SimplifyFromNode(list[num], report);
		}
		formMain.gclass34_0.PrepareProject();
		formMain.RefreshViewer();
		formMain.RefreshStableView();
		formMain.RefreshStatusSafe(true);
		formMain.RefreshAttributesAsync();
		question = report.ToString();
		if (!string.IsNullOrEmpty(question))
		{
			formMain.WriteLogMessage(question, AppConstants.ApplicationTitle);
		}
		else
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7159"), MessageBoxIcon.Asterisk);
		}
	}

	/// <summary>
	/// Walks the network breadth-first from the start node. Each dequeued node is marked, and every
	/// attached link whose Node1 is not this node is passed to MergeSeriesChain. That call enqueues
	/// the unmarked node where its chain ends, so the walk keeps moving upstream.
	/// </summary>
	private void SimplifyFromNode(TBaseNode node, StringBuilder report)
	{
		Queue<TBaseNode> queue = new Queue<TBaseNode>();
		queue.Enqueue(node);
		while (queue.Count > 0)
		{
			node = queue.Dequeue();
			node.Marked = true;
			for (int i = 0; i < node.Links.Count; i++)
			{
				TLink tLink = node.Links[i];
				if (tLink.Node1 != node.ID)
				{
					MergeSeriesChain(tLink, queue, report);
				}
			}
		}
	}

	/// <summary>
	/// Follows series links upstream from link and collects the chain, most upstream first, plus
	/// the interior nodes between links. If links A, B and C meet at n1 and n2, the chain is [A, B,
	/// C] with interior [n2, n1]. A is kept, the lengths 10+4+6 give 20, B and C are deleted, and
	/// A's Node2 becomes C's Node2. A chain with no interior node changes nothing.
	/// </summary>
	private void MergeSeriesChain(TLink link, Queue<TBaseNode> queue, StringBuilder report)
	{
		List<TLink> list = new List<TLink>();
		list.Add(link);
		TBaseNode tBaseNode = project.FindNodeInAnyList(link.Node1);
		List<TBaseNode> list2 = new List<TBaseNode>();
		TLink upstreamLink;
		while (TryGetSeriesLink(link, tBaseNode, out upstreamLink))
		{
			list.Insert(0, upstreamLink);
			list2.Add(tBaseNode);
			link = upstreamLink;
			tBaseNode = project.FindNodeInAnyList(link.Node1);
		}
		// The node where the chain stops is where the walk continues, unless it has already been
		// visited.
		if (tBaseNode != null && !tBaseNode.Marked)
		{
			queue.Enqueue(tBaseNode);
		}
		if (list2.Count <= 0)
		{
			return;
		}
		link = list[0];
		TLink tLink = link;
		TGIS_Shape tGIS_Shape = link.GetLinkShape();
		TGIS_Shape shape = tGIS_Shape.MakeEditable();
		double totalLength = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(tGIS_Shape, "Length"));
		string mergedIds = string.Empty;
		for (int i = 1; i < list.Count; i++)
		{
			link = list[i];
			TGIS_Shape shape2 = link.GetLinkShape();
			shape2 = shape2.MakeEditable();
			totalLength += AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape2, "Length"));
			// The geometry is combined step by step in chain order, so the union holds the whole
			// path from the first link to the last.
			tGIS_Shape = tGIS_Shape.Union(shape2, true);
			if (i == 1)
			{
				mergedIds = link.ID;
			}
			else
			{
				mergedIds = mergedIds + ", " + link.ID;
			}
			shape2.Layer.Delete(shape2.Uid);
			project.Lists[link.ObjType].Remove(link.ID);
		}
		// The kept shape is rebuilt as one part from part 0 of the union. It is then oriented from
		// the first link's Node1 and given the last link's outlet node and the summed length.
		shape.Reset();
		shape.Lock((TGIS_Lock)1);
		shape.AddPart();
		int numPoints = tGIS_Shape.GetNumPoints();
		for (int i = 0; i < numPoints; i++)
		{
			shape.AddPoint(tGIS_Shape.GetPoint(0, i));
		}
		shape.Unlock();
		formMain.gclass27_0.OrientLinkToNode(shape, tLink.Node1);
		tLink.Node2 = link.Node2;
		formMain.SetShapeAttribute(shape, "OutletNode", link.Node2, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "OutletNode"), false);
		formMain.SetShapeAttribute(shape, "Length", totalLength, false, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Length"), false);
		report.AppendLine(string.Format(Localizer2.GetLocalizedString("7160"), mergedIds, tLink.ID));
		mergedIds = string.Empty;
		// Removes every interior node from its layer, from the name index and from the project
		// list. Its ID is added to a comma-separated list for the report.
		for (int i = 0; i < list2.Count; i++)
		{
			tBaseNode = list2[i];
			TGIS_Shape nodeShape = tBaseNode?.GetShape();
			if (nodeShape != null)
			{
				nodeShape.Layer.Delete(nodeShape.Uid);
			}
			formMain.shapeNameIndexes[tBaseNode.GetShapeLayerType()].Unregister(tBaseNode.ID);
			project.Lists[tBaseNode.ObjType].Remove(tBaseNode.ID);
			if (i == 0)
			{
				mergedIds = tBaseNode.ID;
			}
			else
			{
				mergedIds = mergedIds + ", " + tBaseNode.ID;
			}
		}
		report.AppendLine(string.Format(Localizer2.GetLocalizedString("7161"), mergedIds));
		report.AppendLine();
	}

	/// <summary>
	/// A link continues in series only when node has exactly two links, link is one of them, and
	/// the other link has the same ObjType and ends at node (Node2 equals node.ID). A null link or
	/// node, or any other case, returns false with seriesLink set to null.
	/// </summary>
	private bool TryGetSeriesLink(TLink link, TBaseNode node, out TLink seriesLink)
	{
		seriesLink = null;
		if (link != null && node != null)
		{
			if (node.Links.Count != 2)
			{
				return false;
			}
			if (link == node.Links[0])
			{
				seriesLink = node.Links[1];
			}
			else
			{
				if (link != node.Links[1])
				{
					return false;
				}
				seriesLink = node.Links[0];
			}
			if (seriesLink != null)
			{
				if (seriesLink.ObjType != link.ObjType)
				{
					return false;
				}
				return seriesLink.Node2 == node.ID;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Starts the batch join, or when the text is stopText, only sets stopRequested. Each pass
	/// sorts the trackers by length and joins the first one that can be joined, then starts a new
	/// pass because candidates has changed. Trackers that could not be joined are remembered by
	/// neighbourhood key. The loop ends after a pass with no join or after a stop request.
	/// </summary>
	private void btnAcceptAll_Click(object sender, EventArgs e)
	{
		if (grid.Items.Count == 0)
		{
			return;
		}
		if (btnAcceptAll.Text == stopText)
		{
			stopRequested = true;
			btnAcceptAll.Text = acceptAllText;
			return;
		}
		int joinCount = 0;
		try
		{
			TaskDialog dialog = new TaskDialog(this);
			string question = FormSetArea.ReplaceOutletTerm(Localizer2.GetLocalizedString("7163"));
			dialog.AddButtonWithDetail(0, Resources.greenCheckMark48, Localizer2.GetLocalizedString("7162"), question);
			dialog.AddButtonWithDetail(1, Resources.cancel48, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("7164"));
			dialog.ConfigureDialogWithDetails(btnAcceptAll.Text, Localizer2.GetLocalizedString("7165"), string.Empty, (Nevron.UI.WinForm.Controls.TaskDialogButtons)0, 0);
			if (dialog.ShowDialog() != 0)
			{
				return;
			}
			// Disables every top-level control except Accept all, which becomes the stop button.
			SetControlsEnabled(false);
			btnAcceptAll.Enabled = true;
			btnAcceptAll.Text = stopText;
			List<string> list = LayerUtils.GetNumericFieldNames(layer);
			List<SeriesLinkTracker> trackers = candidates.Values.Where(t => t != null).ToList();
			Dictionary<string, int> failedGroups = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			stopRequested = false;
			int progress = 0;
			formMain.SetProgressBar(Text + "...", trackers.Count);
			while (true)
			{
				int passJoins = 0;
				trackers.Sort((a, b) => a.Length.CompareTo(b.Length));
				for (int i = 0; i < trackers.Count; i++)
				{
					SeriesLinkTracker tracker = trackers[i];
					if (tracker == null)
					{
						continue;
					}
					// The key is built from the IDs around the tracker: "C1,C2,C3" with both
					// neighbours, or fewer parts at an end. After a join changes a tracker's
					// neighbours its key changes too, so it is tried again.
					string groupKey;
					if (tracker.PreviousLink == null && tracker.NextLink == null)
					{
						groupKey = tracker.CurrLinkId;
					}
					else if (tracker.PreviousLink == null)
					{
						groupKey = tracker.CurrLinkId + "," + tracker.NextLink.ID;
					}
					else if (tracker.NextLink == null)
					{
						groupKey = tracker.PreviousLink.ID + "," + tracker.CurrLinkId;
					}
					else
					{
						groupKey = tracker.PreviousLink.ID + "," + tracker.CurrLinkId + "," + tracker.NextLink.ID;
					}
					if (failedGroups.ContainsKey(groupKey))
					{
						continue;
					}
					ConduitPreview conduitPreview = null;
					bool canJoinUp = false;
					bool canJoinDown = false;
					TGIS_Shape tGIS_Shape = formMain.gclass27_0.method_64(tracker.CurrLinkId);
					// A tracker whose shape has grown to at least maxLength through earlier joins
					// is skipped.
					if (AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(tGIS_Shape, "Length")) >= maxLength)
					{
						continue;
					}
					TGIS_Shape upShape;
					if (tracker.PreviousLink != null)
					{
						upShape = formMain.gclass27_0.method_64(tracker.PreviousLink.ID);
						upConduit.CompareShapes(upShape, tGIS_Shape, suggestionSettings, ref canJoinUp);
					}
					else
					{
						upShape = null;
					}
					TGIS_Shape downShape;
					if (tracker.NextLink != null)
					{
						downShape = formMain.gclass27_0.method_64(tracker.NextLink.ID);
						downConduit.CompareShapes(downShape, tGIS_Shape, suggestionSettings, ref canJoinDown);
					}
					else
					{
						downShape = null;
					}
					if (canJoinUp && canJoinDown)
					{
						conduitPreview = ChooseSuggestedJoin(upShape, downShape, tGIS_Shape);
					}
					else if (canJoinUp)
					{
						conduitPreview = upConduit;
					}
					else if (canJoinDown)
					{
						conduitPreview = downConduit;
					}
					else
					{
						// Add cannot meet a key that is already there, because such trackers were
						// skipped above.
						failedGroups.Add(groupKey, i);
					}
					if (conduitPreview != null)
					{
						bool joined = (conduitPreview == upConduit) ? JoinLinksQuietly(tracker.PreviousLink, tracker.Link, list) : JoinLinksQuietly(tracker.Link, tracker.NextLink, list);
						if (joined)
						{
							passJoins++;
							// Breaks out after one successful join so the next pass re-sorts a
							// tracker list rebuilt from candidates.
							break;
						}
						progress++;
						formMain.Step(progress);
					}
					if (stopRequested)
					{
						break;
					}
				}
				joinCount += passJoins;
				if (passJoins == 0 || stopRequested)
				{
					break;
				}
				trackers = candidates.Values.Where(IsCandidatePresent).ToList();
			}
			formMain.CloseBar();
			btnAcceptAll.Text = acceptAllText;
			FillGrid();
			if (grid.Items.Count > 0)
			{
				grid.Items[0].Selected = true;
				grid.Focus();
			}
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7166"), joinCount), MessageBoxIcon.Asterisk);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			// Runs even after an exception. Accept is enabled again only when the last selection
			// left it a target.
			SetControlsEnabled(true);
			btnAccept.Enabled = (btnAccept.Tag != null);
			if (joinCount > 0)
			{
				formMain.RefreshStableView();
				formMain.RefreshViewer();
				formMain.RefreshStatusSafe(true);
				formMain.RefreshAttributesAsync();
			}
		}
	}

	/// <summary>
	/// Only the form's direct child controls are changed; disabling a panel also disables
	/// everything inside it.
	/// </summary>
	private void SetControlsEnabled(bool enabled)
	{
		foreach (Control control in Controls)
		{
			control.Enabled = enabled;
		}
	}

	/// <summary>
	/// Sends the click to the side stored in btnAccept.Tag; with a null Tag nothing happens.
	/// </summary>
	private void btnAccept_Click(object sender, EventArgs e)
	{
		try
		{
			if (btnAccept.Tag == upConduit)
			{
				btnUp_Click(null, null);
			}
			else if (btnAccept.Tag == downConduit)
			{
				btnDown_Click(null, null);
			}
			btnAccept.Focus();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Opens the settings editor as a modal dialog, then runs the selection handler again so the
	/// suggestion reflects the new settings.
	/// </summary>
	private void btnSuggestions_Click(object sender, EventArgs e)
	{
		try
		{
			FormSuggestions formSuggestions = new FormSuggestions(suggestionSettings);
			formSuggestions.Owner = this;
			formSuggestions.ShowDialog();
			formSuggestions.Dispose();
			grid_SelectedIndexChanged(null, null);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// The batch version of a join, with no dialog. It returns false when either link's shape is
	/// missing, and true after the merge otherwise. Field events are suspended during the union
	/// when the layer supports it, and resumed even if the union throws. Nodes that the union
	/// reports in list2 are deleted, and the result shape is added and selected.
	/// </summary>
	private bool JoinLinksQuietly(TLink upstreamLink, TLink downstreamLink, List<string> numericFields)
	{
		List<long> list = new List<long>();
		List<TBaseNode> list2 = new List<TBaseNode>();
		TGIS_Shape shape = formMain.gclass27_0.method_64(upstreamLink.ID);
		if (shape == null)
		{
			return false;
		}
		list.Add(shape.Uid);
		shape = formMain.gclass27_0.method_64(downstreamLink.ID);
		if (shape == null)
		{
			return false;
		}
		list.Add(shape.Uid);
		PcswmmVectorLayer vectorLayer = layer as PcswmmVectorLayer;
		TGIS_Shape removedShape;
		if (vectorLayer != null)
		{
			try
			{
				vectorLayer.SuspendFieldEvents();
				shape = FormShapeUnion.UnionLinkShapes(layer, list, list2, numericFields, fieldLayerIndex, fieldMap, out removedShape);
			}
			finally
			{
				vectorLayer.ResumeFieldEvents();
			}
		}
		else
		{
			shape = FormShapeUnion.UnionLinkShapes(layer, list, list2, numericFields, fieldLayerIndex, fieldMap, out removedShape);
		}
		for (int num = 0; num < list2.Count; num++)
		{
			TBaseNode tBaseNode = list2[num];
			if (tBaseNode != null)
			{
				formMain.gclass27_0.DeleteObject(tBaseNode.GetTableName(), tBaseNode.ID, true);
			}
		}
		list2.Clear();
		shape = layer.AddShape(shape);
		ShapeExtensions.Select(shape);
		// Recalculates the Length field from the new geometry only when the main form's settings
		// flag is on.
		if (formMain.GetSettingsFlag())
		{
			shape.SetField("Length", ShapeMeasures.FormatLength(shape));
		}
		formMain.gclass27_0.method_13(shape, false, null, null);
		string joinedName = (shape != null) ? ShapeExtensions.GetName(shape) : null;
		// Logs the join and updates candidates in the same way as the interactive JoinLinks.
		log.AppendLine($"{upstreamLink.ID}, {downstreamLink.ID}: {joinedName}");
		UpdateCandidatesAfterJoin(upstreamLink.ID, downstreamLink.ID, joinedName);
		return true;
	}

	/// <summary>
	/// Selects the next row and scrolls it into view. With no selection this selects row 0; past
	/// the last row it disables Skip instead.
	/// </summary>
	private void btnSkip_Click(object sender, EventArgs e)
	{
		int row = -1;
		if (grid.SelectedIndices.Count == 1)
		{
			row = grid.SelectedIndices[0];
		}
		row++;
		if (row >= grid.Items.Count)
		{
			btnSkip.Enabled = false;
			return;
		}
		if (row >= 0)
		{
			grid.Items[row].Selected = true;
			grid.Items[row].EnsureVisible();
		}
		grid.Focus();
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
	/// Designer layout. The texts set here are replaced by setText, and InitializeForm,
	/// FormSimplify_Load, btnBack_Click and ShowResultsPanel change several positions and sizes.
	/// </summary>
	private void InitializeComponent()
	{
		lblTitle = new Label();
		btnBack = new Nevron.UI.WinForm.Controls.NButton();
		btnOK = new Nevron.UI.WinForm.Controls.NButton();
		chkSelectedOnly = new Nevron.UI.WinForm.Controls.NCheckBox();
		txtLength = new CaptionTextBox();
		lblNote = new Label();
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		label1 = new Label();
		lblUnits = new Label();
		pnlResults = new Panel();
		pnlSuggested = new Panel();
		label3 = new Label();
		decSuggested = new Nevron.UI.WinForm.Controls.NDecorator();
		pnlDown = new Nevron.UI.WinForm.Controls.NDecorator();
		lblNoDown = new Label();
		decDown = new Nevron.UI.WinForm.Controls.NDecorator();
		lblDown1 = new Label();
		lblDown = new Label();
		btnDown = new Nevron.UI.WinForm.Controls.NButton();
		downConduit = new ConduitPreview();
		pnlCurr = new Nevron.UI.WinForm.Controls.NDecorator();
		currConduit = new ConduitPreview();
		decCurr = new Nevron.UI.WinForm.Controls.NDecorator();
		lblCurr1 = new Label();
		lblCurr = new Label();
		pnlUp = new Nevron.UI.WinForm.Controls.NDecorator();
		lblNoUp = new Label();
		decUp = new Nevron.UI.WinForm.Controls.NDecorator();
		lblUp1 = new Label();
		lblUp = new Label();
		btnUp = new Nevron.UI.WinForm.Controls.NButton();
		upConduit = new ConduitPreview();
		chkPreview = new Nevron.UI.WinForm.Controls.NCheckBox();
		chkShowProfile = new Nevron.UI.WinForm.Controls.NCheckBox();
		chkCenterSelection = new Nevron.UI.WinForm.Controls.NCheckBox();
		grid = new Nevron.UI.WinForm.Controls.NListView();
		lblResults = new Label();
		pnlMain = new Panel();
		btnAuto = new Nevron.UI.WinForm.Controls.NButton();
		btnLog = new Nevron.UI.WinForm.Controls.NButton();
		btnSimplify = new Nevron.UI.WinForm.Controls.NButton();
		btnSuggestions = new Nevron.UI.WinForm.Controls.NButton();
		btnAccept = new Nevron.UI.WinForm.Controls.NButton();
		btnAcceptAll = new Nevron.UI.WinForm.Controls.NButton();
		btnSkip = new Nevron.UI.WinForm.Controls.NButton();
		pnlResults.SuspendLayout();
		pnlSuggested.SuspendLayout();
		((ISupportInitialize)decSuggested).BeginInit();
		((ISupportInitialize)pnlDown).BeginInit();
		pnlDown.SuspendLayout();
		((ISupportInitialize)decDown).BeginInit();
		decDown.SuspendLayout();
		((ISupportInitialize)pnlCurr).BeginInit();
		pnlCurr.SuspendLayout();
		((ISupportInitialize)decCurr).BeginInit();
		decCurr.SuspendLayout();
		((ISupportInitialize)pnlUp).BeginInit();
		pnlUp.SuspendLayout();
		((ISupportInitialize)decUp).BeginInit();
		decUp.SuspendLayout();
		pnlMain.SuspendLayout();
		SuspendLayout();
		lblTitle.AutoSize = true;
		lblTitle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
		lblTitle.Location = new Point(3, 0);
		lblTitle.Name = "lblTitle";
		lblTitle.Size = new Size(99, 13);
		lblTitle.TabIndex = 18;
		lblTitle.Text = "Simplify network";
		btnBack.Location = new Point(12, 359);
		btnBack.Name = "btnBack";
		btnBack.Size = new Size(75, 23);
		btnBack.TabIndex = 12;
		btnBack.Text = "Back";
		btnOK.Location = new Point(193, 146);
		btnOK.Name = "btnOK";
		btnOK.Size = new Size(75, 23);
		btnOK.TabIndex = 6;
		btnOK.Text = "&Analyze...";
		chkSelectedOnly.ButtonProperties.BorderOffset = 2;
		chkSelectedOnly.Location = new Point(6, 94);
		chkSelectedOnly.Name = "chkSelectedOnly";
		chkSelectedOnly.Size = new Size(176, 18);
		chkSelectedOnly.TabIndex = 3;
		chkSelectedOnly.Text = "Selected conduits only";
		txtLength.Location = new Point(137, 42);
		txtLength.Name = "txtLength";
		txtLength.Size = new Size(71, 18);
		txtLength.TabIndex = 1;
		lblNote.AutoSize = true;
		lblNote.Location = new Point(3, 20);
		lblNote.Name = "lblNote";
		lblNote.Size = new Size(65, 13);
		lblNote.TabIndex = 16;
		lblNote.Text = "place holder";
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(274, 146);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 17;
		btnCancel.Text = "Close";
		label1.AutoSize = true;
		label1.Location = new Point(3, 43);
		label1.Name = "label1";
		label1.Size = new Size(128, 13);
		label1.TabIndex = 21;
		label1.Text = "Join conduits shorter than";
		lblUnits.AutoSize = true;
		lblUnits.Location = new Point(215, 43);
		lblUnits.Name = "lblUnits";
		lblUnits.Size = new Size(65, 13);
		lblUnits.TabIndex = 22;
		lblUnits.Text = "place holder";
		pnlResults.Controls.Add(pnlSuggested);
		pnlResults.Controls.Add(pnlDown);
		pnlResults.Controls.Add(pnlCurr);
		pnlResults.Controls.Add(pnlUp);
		pnlResults.Controls.Add(chkPreview);
		pnlResults.Controls.Add(chkShowProfile);
		pnlResults.Controls.Add(chkCenterSelection);
		pnlResults.Controls.Add(grid);
		pnlResults.Controls.Add(lblResults);
		pnlResults.Location = new Point(377, 12);
		pnlResults.Name = "pnlResults";
		pnlResults.Size = new Size(839, 721);
		pnlResults.TabIndex = 6;
		pnlSuggested.Controls.Add(label3);
		pnlSuggested.Controls.Add(decSuggested);
		pnlSuggested.Location = new Point(228, 698);
		pnlSuggested.Name = "pnlSuggested";
		pnlSuggested.Size = new Size(398, 20);
		pnlSuggested.TabIndex = 80;
		label3.AutoSize = true;
		label3.Location = new Point(161, 4);
		label3.Name = "label3";
		label3.Size = new Size(77, 13);
		label3.TabIndex = 81;
		label3.Text = "Suggested join";
		decSuggested.FillInfo.Draw = false;
		decSuggested.Location = new Point(46, 5);
		decSuggested.Name = "decSuggested";
		decSuggested.Size = new Size(75, 19);
		decSuggested.TabIndex = 0;
		decSuggested.TabStop = false;
		decSuggested.Text = "nDecorator1";
		pnlDown.Controls.Add(lblNoDown);
		pnlDown.Controls.Add(decDown);
		pnlDown.Controls.Add(btnDown);
		pnlDown.Controls.Add(downConduit);
		pnlDown.FillInfo.FillStyle = (Nevron.UI.WinForm.Controls.FillStyle)1;
		pnlDown.Location = new Point(633, 36);
		pnlDown.Name = "pnlDown";
		pnlDown.Size = new Size(197, 656);
		pnlDown.StrokeInfo.Draw = false;
		pnlDown.TabIndex = 79;
		pnlDown.TabStop = false;
		pnlDown.Text = "nuiPanel1";
		lblNoDown.AutoSize = true;
		lblNoDown.Location = new Point(83, 253);
		lblNoDown.Name = "lblNoDown";
		lblNoDown.Size = new Size(29, 13);
		lblNoDown.TabIndex = 82;
		lblNoDown.Text = "label";
		decDown.Controls.Add(lblDown1);
		decDown.Controls.Add(lblDown);
		decDown.FillInfo.FillStyle = (Nevron.UI.WinForm.Controls.FillStyle)2;
		decDown.FillInfo.GradientStyle = (Nevron.UI.WinForm.Controls.GradientStyle)1;
		decDown.Location = new Point(1, 1);
		decDown.Name = "decDown";
		decDown.Size = new Size(195, 43);
		decDown.StrokeInfo.Draw = false;
		decDown.TabIndex = 81;
		lblDown1.AutoSize = true;
		lblDown1.BackColor = Color.Transparent;
		lblDown1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
		lblDown1.Location = new Point(56, 3);
		lblDown1.Name = "lblDown1";
		lblDown1.Size = new Size(83, 16);
		lblDown1.TabIndex = 78;
		lblDown1.Text = "Downstream";
		lblDown.AutoSize = true;
		lblDown.BackColor = Color.Transparent;
		lblDown.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
		lblDown.Location = new Point(56, 23);
		lblDown.Name = "lblDown";
		lblDown.Size = new Size(83, 16);
		lblDown.TabIndex = 77;
		lblDown.Text = "place holder";
		btnDown.Location = new Point(1, 612);
		btnDown.Name = "btnDown";
		btnDown.Size = new Size(195, 43);
		btnDown.TabIndex = 75;
		btnDown.TabStop = false;
		btnDown.Text = "Join with downstream conduit";
		btnDown.UseVisualStyleBackColor = false;
		downConduit.BackColor = Color.FromArgb(230, 230, 230);
		downConduit.ForeColor = Color.FromArgb(0, 0, 0);
		downConduit.Location = new Point(1, 43);
		downConduit.Name = "downConduit";
		downConduit.Size = new Size(195, 571);
		downConduit.TabIndex = 56;
		pnlCurr.Controls.Add(currConduit);
		pnlCurr.Controls.Add(decCurr);
		pnlCurr.FillInfo.FillStyle = (Nevron.UI.WinForm.Controls.FillStyle)1;
		pnlCurr.Location = new Point(430, 36);
		pnlCurr.Name = "pnlCurr";
		pnlCurr.Size = new Size(197, 614);
		pnlCurr.StrokeInfo.Draw = false;
		pnlCurr.TabIndex = 78;
		pnlCurr.TabStop = false;
		pnlCurr.Text = "nuiPanel1";
		currConduit.BackColor = Color.FromArgb(230, 230, 230);
		currConduit.ForeColor = Color.FromArgb(0, 0, 0);
		currConduit.Location = new Point(1, 43);
		currConduit.Name = "currConduit";
		currConduit.Size = new Size(195, 571);
		currConduit.TabIndex = 55;
		decCurr.Controls.Add(lblCurr1);
		decCurr.Controls.Add(lblCurr);
		decCurr.FillInfo.FillStyle = (Nevron.UI.WinForm.Controls.FillStyle)2;
		decCurr.FillInfo.GradientStyle = (Nevron.UI.WinForm.Controls.GradientStyle)1;
		decCurr.Location = new Point(1, 1);
		decCurr.Name = "decCurr";
		decCurr.Size = new Size(195, 43);
		decCurr.StrokeInfo.Draw = false;
		decCurr.TabIndex = 81;
		lblCurr1.AutoSize = true;
		lblCurr1.BackColor = Color.Transparent;
		lblCurr1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
		lblCurr1.Location = new Point(44, 3);
		lblCurr1.Name = "lblCurr1";
		lblCurr1.Size = new Size(106, 16);
		lblCurr1.TabIndex = 77;
		lblCurr1.Text = "Joinable conduit";
		lblCurr.AutoSize = true;
		lblCurr.BackColor = Color.Transparent;
		lblCurr.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
		lblCurr.Location = new Point(56, 23);
		lblCurr.Name = "lblCurr";
		lblCurr.Size = new Size(83, 16);
		lblCurr.TabIndex = 76;
		lblCurr.Text = "place holder";
		pnlUp.Controls.Add(lblNoUp);
		pnlUp.Controls.Add(decUp);
		pnlUp.Controls.Add(btnUp);
		pnlUp.Controls.Add(upConduit);
		pnlUp.FillInfo.FillStyle = (Nevron.UI.WinForm.Controls.FillStyle)1;
		pnlUp.Location = new Point(227, 36);
		pnlUp.Name = "pnlUp";
		pnlUp.Size = new Size(197, 689);
		pnlUp.StrokeInfo.Draw = false;
		pnlUp.TabIndex = 77;
		pnlUp.TabStop = false;
		pnlUp.Text = "nuiPanel1";
		lblNoUp.AutoSize = true;
		lblNoUp.Location = new Point(83, 253);
		lblNoUp.Name = "lblNoUp";
		lblNoUp.Size = new Size(29, 13);
		lblNoUp.TabIndex = 81;
		lblNoUp.Text = "label";
		decUp.Controls.Add(lblUp1);
		decUp.Controls.Add(lblUp);
		decUp.FillInfo.FillStyle = (Nevron.UI.WinForm.Controls.FillStyle)2;
		decUp.FillInfo.GradientStyle = (Nevron.UI.WinForm.Controls.GradientStyle)1;
		decUp.Location = new Point(1, 1);
		decUp.Name = "decUp";
		decUp.Size = new Size(195, 43);
		decUp.StrokeInfo.Draw = false;
		decUp.TabIndex = 80;
		lblUp1.AutoSize = true;
		lblUp1.BackColor = Color.Transparent;
		lblUp1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
		lblUp1.Location = new Point(64, 3);
		lblUp1.Name = "lblUp1";
		lblUp1.Size = new Size(67, 16);
		lblUp1.TabIndex = 76;
		lblUp1.Text = "Upstream";
		lblUp.AutoSize = true;
		lblUp.BackColor = Color.Transparent;
		lblUp.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
		lblUp.Location = new Point(56, 23);
		lblUp.Name = "lblUp";
		lblUp.Size = new Size(83, 16);
		lblUp.TabIndex = 75;
		lblUp.Text = "place holder";
		btnUp.Location = new Point(1, 612);
		btnUp.Name = "btnUp";
		btnUp.Size = new Size(195, 43);
		btnUp.TabIndex = 74;
		btnUp.TabStop = false;
		btnUp.Text = "Join with upstream conduit";
		btnUp.UseVisualStyleBackColor = false;
		upConduit.BackColor = Color.FromArgb(230, 230, 230);
		upConduit.ForeColor = Color.FromArgb(0, 0, 0);
		upConduit.Location = new Point(1, 43);
		upConduit.Name = "upConduit";
		upConduit.Size = new Size(195, 571);
		upConduit.TabIndex = 54;
		chkPreview.ButtonProperties.BorderOffset = 2;
		chkPreview.Location = new Point(428, 11);
		chkPreview.Name = "chkPreview";
		chkPreview.Size = new Size(165, 19);
		chkPreview.TabIndex = 7;
		chkPreview.Text = "Preview join operation";
		chkShowProfile.ButtonProperties.BorderOffset = 2;
		chkShowProfile.Location = new Point(717, 6);
		chkShowProfile.Name = "chkShowProfile";
		chkShowProfile.Size = new Size(112, 19);
		chkShowProfile.TabIndex = 9;
		chkShowProfile.Text = "Show profile";
		chkCenterSelection.ButtonProperties.BorderOffset = 2;
		chkCenterSelection.Location = new Point(599, 11);
		chkCenterSelection.Name = "chkCenterSelection";
		chkCenterSelection.Size = new Size(112, 19);
		chkCenterSelection.TabIndex = 8;
		chkCenterSelection.Text = "Center selection";
		grid.AlternateRowColorBackColor = Color.Empty;
		grid.AlternateRows = true;
		grid.BackColor = Color.FromArgb(245, 245, 245);
		grid.ForeColor = Color.Red;
		grid.FullRowSelect = true;
		grid.GridLines = true;
		grid.HeaderHeight = 32;
		grid.HideSelection = false;
		grid.Location = new Point(8, 36);
		grid.MultiSelect = false;
		grid.Name = "grid";
		grid.Size = new Size(209, 650);
		grid.TabIndex = 8;
		grid.TabStop = false;
		grid.UseCompatibleStateImageBehavior = false;
		grid.View = System.Windows.Forms.View.Details;
		lblResults.AutoSize = true;
		lblResults.Location = new Point(7, 5);
		lblResults.Name = "lblResults";
		lblResults.Size = new Size(29, 13);
		lblResults.TabIndex = 53;
		lblResults.Text = "label";
		pnlMain.Controls.Add(btnAuto);
		pnlMain.Controls.Add(lblTitle);
		pnlMain.Controls.Add(lblNote);
		pnlMain.Controls.Add(lblUnits);
		pnlMain.Controls.Add(txtLength);
		pnlMain.Controls.Add(label1);
		pnlMain.Controls.Add(chkSelectedOnly);
		pnlMain.Location = new Point(22, 19);
		pnlMain.Name = "pnlMain";
		pnlMain.Size = new Size(337, 119);
		pnlMain.TabIndex = 0;
		btnAuto.Location = new Point(6, 64);
		btnAuto.Name = "btnAuto";
		btnAuto.Size = new Size(202, 23);
		btnAuto.TabIndex = 2;
		btnAuto.Text = "Automate from a log file...";
		btnLog.Location = new Point(12, 475);
		btnLog.Name = "btnLog";
		btnLog.Size = new Size(75, 23);
		btnLog.TabIndex = 16;
		btnLog.Text = "Show log";
		btnSimplify.Location = new Point(12, 146);
		btnSimplify.Name = "btnSimplify";
		btnSimplify.Size = new Size(141, 23);
		btnSimplify.TabIndex = 4;
		btnSimplify.Text = "Maximum simplification";
		btnSimplify.Click += btnSimplify_Click;
		btnSuggestions.Location = new Point(12, 330);
		btnSuggestions.Name = "btnSuggestions";
		btnSuggestions.Size = new Size(141, 23);
		btnSuggestions.TabIndex = 11;
		btnSuggestions.Text = "Suggestion settings...";
		btnAccept.Location = new Point(12, 388);
		btnAccept.Name = "btnAccept";
		btnAccept.Size = new Size(138, 23);
		btnAccept.TabIndex = 13;
		btnAccept.Text = "Accept suggestion";
		btnAcceptAll.Location = new Point(12, 417);
		btnAcceptAll.Name = "btnAcceptAll";
		btnAcceptAll.Size = new Size(75, 23);
		btnAcceptAll.TabIndex = 14;
		btnSkip.Location = new Point(12, 446);
		btnSkip.Name = "btnSkip";
		btnSkip.Size = new Size(75, 23);
		btnSkip.TabIndex = 15;
		btnSkip.Text = "Skip";
		AcceptButton = btnOK;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		CancelButton = btnCancel;
		ClientSize = new Size(1421, 759);
		Controls.Add(btnSkip);
		Controls.Add(btnAcceptAll);
		Controls.Add(btnAccept);
		Controls.Add(btnSuggestions);
		Controls.Add(btnSimplify);
		Controls.Add(btnLog);
		Controls.Add(pnlMain);
		Controls.Add(pnlResults);
		Controls.Add(btnBack);
		Controls.Add(btnOK);
		Controls.Add(btnCancel);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "FormSimplify";
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterScreen;
		Text = "Simplify Network";
		pnlResults.ResumeLayout(false);
		pnlResults.PerformLayout();
		pnlSuggested.ResumeLayout(false);
		pnlSuggested.PerformLayout();
		((ISupportInitialize)decSuggested).EndInit();
		((ISupportInitialize)pnlDown).EndInit();
		pnlDown.ResumeLayout(false);
		pnlDown.PerformLayout();
		((ISupportInitialize)decDown).EndInit();
		decDown.ResumeLayout(false);
		decDown.PerformLayout();
		((ISupportInitialize)pnlCurr).EndInit();
		pnlCurr.ResumeLayout(false);
		((ISupportInitialize)decCurr).EndInit();
		decCurr.ResumeLayout(false);
		decCurr.PerformLayout();
		((ISupportInitialize)pnlUp).EndInit();
		pnlUp.ResumeLayout(false);
		pnlUp.PerformLayout();
		((ISupportInitialize)decUp).EndInit();
		decUp.ResumeLayout(false);
		decUp.PerformLayout();
		pnlMain.ResumeLayout(false);
		pnlMain.PerformLayout();
		ResumeLayout(false);
	}

	/// <summary>
	/// Filter used when the batch loop rebuilds its tracker list from candidates; it keeps every
	/// non-null tracker.
	/// </summary>
	internal static bool IsCandidatePresent(SeriesLinkTracker tracker)
	{
		if (tracker == null)
		{
			return false;
		}
		return true;
	}
}
