/*
 * Drives an animation-settings popup that maps user choices onto the styles kept on the main
 * form's model bridge, such as gradient schemes, thresholds, size scaling, 2D depth and velocity
 * display, flood animation and EPANET source-tracing charts. The constructor localizes captions
 * and rearranges the designer layout for the active engine. The Load handler fills the attribute
 * lists, then reads the current styles back into the controls while isLoading suppresses change
 * tracking. SaveSettings writes each section back in a fixed order. Apply, Accept All and the
 * gradient-picker commands all go through SaveSettings, and settingsChanged decides whether the
 * project's animation layers are refreshed on close.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Utility;
using TatukGIS.NDK;

/// <summary>
/// Popup hosted in an NPopup supplied by the caller. Each section has the same shape: an attribute
/// list whose index 0 means "none", a gradient toolbar command, a threshold box that is enabled
/// only for two-range styles, and a units label filled by ShowUnits.
/// </summary>
public class FormAnimateProperties : MyPopup
{
	/// <summary>
	/// Index of the placeholder item that every attribute list and the source-tracing lists get
	/// first; a selection at this index means the section is off.
	/// </summary>
	private const int NoneIndex = 0;

	private FormMain formMain;

	/// <summary>
	/// Set to true by Apply and false by Accept All, so whoever reads this after the popup closes
	/// can tell which button closed it.
	/// </summary>
	internal bool applyPressed;

	/// <summary>
	/// Becomes true on any user edit once loading has finished, and also when a gradient is picked.
	/// The button handlers refresh the project's animation layers only when it is set.
	/// </summary>
	private bool settingsChanged;

	/// <summary>
	/// True from the constructor until the end of the Load handler, so programmatic selections and
	/// text changes made while populating are not counted as user edits.
	/// </summary>
	private bool isLoading;

	/// <summary>
	/// Created only when the animation command is checked, so code that positions or sizes it must
	/// null-check it first.
	/// </summary>
	private NButton btnAcceptAll;

	/// <summary>
	/// Set by Accept All and cleared by Apply.
	/// </summary>
	internal bool acceptedAll;

	/// <summary>
	/// Row of the grid that holds the synthetic reference scenario. AddReferenceRow sets it to the
	/// row count before the row is appended, so it is always the last row.
	/// </summary>
	private int referenceRowIndex;

	/// <summary>
	/// Static, so a reference colour chosen in one instance of the popup is reused by later
	/// instances in the same process.
	/// </summary>
	private static Color referenceColor = Color.FromArgb(51, 102, 204);

	private IContainer components;

	private NButton btnApply;

	private NCheckBox chkNodeSize;

	private Label lblSubTS;

	private ItemGridControl cmbSubAttribute;

	private Label label2;

	private StyledToolbar barSubGradient;

	private NCommand pageCommandTwo;

	private CaptionTextBox txtSubThreshold;

	private Label lblSubThreshold;

	private Label lblNodeTS;

	private CaptionTextBox txtNodeThreshold;

	private ItemGridControl cmbNodeAttribute;

	private Label label4;

	private Label lblNodeThreshold;

	private StyledToolbar barNodeGradient;

	private NCommand pageCommandThree;

	private Label lblLinkTS;

	private CaptionTextBox txtLinkThreshold;

	private ItemGridControl cmbLinkAttribute;

	private NCheckBox chkLinkSize;

	private Label label7;

	private Label lblLinkThreshold;

	private StyledToolbar barLinkGradient;

	private NCommand editShapeCommand;

	private NCheckBox chkHide;

	private NExpander expNode;

	private NExpander expSub;

	private NExpander expLink;

	private NUIPanel pnlNode;

	private NUIPanel pnlSubcatchment;

	private NUIPanel pnlLink;

	private NExpander expFlooding;

	private NUIPanel pnlFlood;

	private NCheckBox chkFlooding;

	private NCheckBox chkAnimateFVA;

	private Label lblSubUnits;

	private Label lblNodeUnits;

	private Label lblLinkUnits;

	private NExpander exp2D;

	private NUIPanel pnl2D;

	private NCheckBox chkShowVelocity;

	private Label lbl2D2;

	private StyledToolbar bar2DVelocity;

	private NCommand flagCommand;

	private Label lbl2D1;

	private StyledToolbar bar2DDepth;

	private NCommand zoomInCommand;

	private ClickJumpTrackBar barSize;

	private Label lbl2Dsize;

	private Label lblDepthUnits;

	private CaptionTextBox txt2DThreshold;

	private Label lblDepthThreshold;

	private Label lblVelocityUnits;

	private CaptionTextBox txtVelocityThresh;

	private Label lblVelocityThreshold;

	private NButton btnClose;

	private Label lbl2D;

	private ItemGridControl cmb2DAttribute;

	private NExpander expSourceTracing;

	private NUIPanel nuiPanel1;

	private Label lblLayers;

	private ItemGridControl cmbLayers;

	private ItemGridControl cmbChartStyle;

	private Label lblChartType;

	private Label lblChartScenarios;

	/// <summary>
	/// Source-tracing scenario grid: column 0 holds the tab colour, column 1 an include flag,
	/// column 2 the editable name, and column 3 the ProjectScenario object itself.
	/// </summary>
	private ScrollableDataGridView grid;

	private Label lblChartSize;

	private SkinnedUpDown numChartSize;

	/// <summary>
	/// Setup order matters. OnPopupShown sets a default Apply caption that SetupApplyButtons then
	/// replaces, and the unit labels it fills are cleared again by InitializeTabStops. Layout moves
	/// for the engine happen before ClientSize is computed from the Close button's final position.
	/// </summary>
	public FormAnimateProperties(FormMain mainForm, NPopup hostPopup)
    {
		// Stays true until FormAnimateProperties_Load finishes, covering every handler that fires
		// during construction and loading.
		isLoading = true;
		HelpIndex = 172;
		formMain = mainForm;
		popup = hostPopup;
		applyPressed = false;
		acceptedAll = false;
		settingsChanged = false;
		InitializeComponent();
		OnPopupShown();
		InitializeTabStops();
		AlignAttributeCombos();
		SetupApplyButtons();
		InitializeSourceTracing();
		pageCommandTwo.Click += GradientCommand_Click;
		pageCommandThree.Click += GradientCommand_Click;
		editShapeCommand.Click += GradientCommand_Click;
		FormMain.ApplyButtonTheme(this);
		// EPANET gets its own layout with the source-tracing section. For other engines, the 2D
		// section is wired up only when results exist; otherwise it is removed and the controls
		// below it shift up.
		if (formMain.IsEpanetEngine())
        {
			ConfigureForEpanet();
		}
		else if (FormMain.HasResults)
        {
			Enable2DSection();
		}
		else
        {
			Remove2DSection();
		}
		// The client area ends 9 pixels past the Close button. With the designer values that is
		// 358 + 75 + 9 = 442 wide, which leaves the source-tracing expander at X 494 outside the
		// visible area unless ConfigureForEpanet has moved it.
		ClientSize = new Size(btnClose.Bounds.Right + 9, btnClose.Bounds.Bottom + 9);
		// Clips the vector-size track bar so its right edge never extends past the 2D attribute
		// list after AlignAttributeCombos has moved that list.
		if (barSize.Bounds.Right > cmb2DAttribute.Bounds.Right)
        {
			barSize.Width = cmb2DAttribute.Bounds.Right - barSize.Location.X;
		}
	}

	/// <summary>
	/// Captions and aligns the source-tracing controls, fills its two lists and the chart-size
	/// spinner, and loads the scenario rows. The reference row is added later by
	/// LoadSourceTracingSettings, so it ends up after these rows.
	/// </summary>
	private void InitializeSourceTracing()
    {
		LayoutSourceTracingLabels();
		// Layer-mode items are read back by position: 0 disables the chart, 1 means "use visible
		// layers" and 2 the other layer mode (see SaveSourceTracingSettings).
		cmbLayers.items.AddText(Localizer2.GetLocalizedString("202"));
		cmbLayers.items.AddText(AppConstants.SaveMenuLabel);
		cmbLayers.items.AddText(AppConstants.PrintMenuTitle);
		cmbLayers.SelectedIndex(NoneIndex);
		// Chart-style positions: index 1 is saved as a bar chart and anything else as a pie chart.
		cmbChartStyle.items.AddText(Localizer2.GetLocalizedString("9283"));
		cmbChartStyle.items.AddText(Localizer2.GetLocalizedString("6518"));
		cmbChartStyle.SelectedIndex(NoneIndex);
		// Chart size is limited to 10–60 and starts at 25; LoadSourceTracingSettings may replace
		// this with the chart's stored size.
		numChartSize.Minimum = new decimal(10);
		numChartSize.Maximum = new decimal(60);
		numChartSize.Value = new decimal(25);
		cmbLinkAttribute.SetMaxVisibleRows(10);
		BaseLayerProperties.InitScenarioGrid(grid);
		grid.BackgroundColor = NUIManager.Palette.Control;
		grid.EditMode = DataGridViewEditMode.EditOnEnter;
		LoadScenarioRows();
		// Only EPANET shows the section. For other engines it stays hidden, and its grid handlers
		// are never attached.
		expSourceTracing.Visible = formMain.IsEpanetEngine();
	}

	/// <summary>
	/// Rebuilds the grid with one row per source-tracing scenario. With no scenarios the grid is
	/// left empty and the loop does nothing, because it runs over grid rows rather than the list.
	/// </summary>
	private void LoadScenarioRows()
    {
		List<ProjectScenario> scenarios = GetSourceTracingScenarios();
		grid.Rows.Clear();
		if (scenarios != null && scenarios.Count > 0)
        {
			grid.Rows.Add(scenarios.Count);
		}
		for (int i = 0; i < grid.Rows.Count; i++)
        {
			ProjectScenario scenario = scenarios[i];
			grid.Rows[i].Cells[0].Value = scenario.TabColor;
			grid.Rows[i].Cells[2].Value = scenario.DisplayName;
			grid.Rows[i].Cells[3].Value = scenario;
		}
	}

	/// <summary>
	/// Returns an empty list when there is no project or scenario list, or when the engine is not
	/// EPANET. Otherwise it returns only the scenarios that report IsSourceTracing, in project
	/// order.
	/// </summary>
	private List<ProjectScenario> GetSourceTracingScenarios()
    {
		List<ProjectScenario> list = new List<ProjectScenario>();
		if (formMain.Project != null && formMain.Project.Scenarios != null)
        {
			if (formMain.IsEpanetEngine())
            {
				for (int i = 0; i < formMain.Project.Scenarios.Count; i++)
                {
					if (formMain.Project.Scenarios[i].IsSourceTracing())
                    {
						list.Add(formMain.Project.Scenarios[i]);
					}
				}
			}
			return list;
		}
		return list;
	}

	/// <summary>
	/// After captioning, the layers list and grid are aligned on the widest of the three left-hand
	/// labels, and the size spinner is right-aligned to the layers list.
	/// </summary>
	private void LayoutSourceTracingLabels()
    {
		lblLayers.Text = Localizer2.GetLocalizedString("7961") + AppConstants.ColonSeparator();
		lblChartType.Text = Localizer2.GetLocalizedString("1832") + AppConstants.ColonSeparator();
		lblChartSize.Text = Localizer2.GetLocalizedString("6126") + " (pts)" + AppConstants.ColonSeparator();
		lblChartScenarios.Text = Localizer2.GetLocalizedString("2500") + AppConstants.ColonSeparator();
		expSourceTracing.Text = Localizer2.GetLocalizedString("9520");
		int num = AppHelpers.GetMaxRightEdge(new Control[3]
		{
			lblLayers,
			lblChartSize,
			lblChartScenarios
		});
		AppHelpers.AlignControlsLeft(new Control[2]
		{
			cmbLayers,
			grid
		}, num, true);
		// Example: if cmbLayers ends at X 187 and the spinner is 49 wide, the spinner moves to X
		// 138 so both right edges line up.
		num = cmbLayers.Bounds.Right - numChartSize.Width;
		numChartSize.Location = new Point(num, numChartSize.Location.Y);
		// When the localized chart-type caption runs into the chart-style list, the label is
		// pulled left so that it ends 6 pixels before the list.
		if (lblChartType.Bounds.Right > cmbChartStyle.Location.X)
        {
			num = cmbChartStyle.Location.X - 6 - lblChartType.Width;
			lblChartType.Location = new Point(num, lblChartType.Location.Y);
		}
	}

	/// <summary>
	/// While animation is running, Apply gets a different caption and an extra Accept All button is
	/// created to its left. Each button then widens to fit its text plus 12 pixels.
	/// </summary>
	private void SetupApplyButtons()
    {
		if (formMain.MapPanel.AnimateCommand.Checked)
        {
			btnApply.Text = Localizer2.GetLocalizedString("2040");
			btnAcceptAll = new NButton();
			btnAcceptAll.Text = Localizer2.GetLocalizedString("2041");
			btnAcceptAll.Click += btnAcceptAll_Click;
			Controls.Add(btnAcceptAll);
		}
		else
        {
			btnApply.Text = Localizer2.GetLocalizedString("2042");
		}
		// Apply grows leftward so its right edge stays put. Example: text measuring 80 gives 92,
		// which exceeds 75 by 17, so X goes from 277 to 260 and the width to 92.
		int num = AppHelpers.MeasureTextWidth(btnApply.Text, btnApply.Font) + 12;
		if (num > btnApply.Width)
        {
			num -= btnApply.Width;
			btnApply.Location = new Point(btnApply.Location.X - num, btnApply.Location.Y);
			btnApply.Width += num;
		}
		if (btnAcceptAll != null)
        {
			num = AppHelpers.MeasureTextWidth(btnAcceptAll.Text, btnAcceptAll.Font) + 12;
			if (num > btnAcceptAll.Width)
            {
				btnAcceptAll.Width = num;
			}
			// Accept All is never narrower than Apply. It is placed 6 pixels to Apply's left, with
			// the same height and top.
			if (btnAcceptAll.Width < btnApply.Width)
            {
				btnAcceptAll.Width = btnApply.Width;
			}
			num = btnApply.Location.X - 6 - btnAcceptAll.Width;
			btnAcceptAll.Height = btnApply.Height;
			btnAcceptAll.Location = new Point(num, btnApply.Location.Y);
		}
	}

	/// <summary>
	/// If the localized "time series" caption reaches past the attribute lists (6-pixel gap
	/// included), all four lists shift right by the overlap and shrink by the same amount, keeping
	/// their right edges. Example: a label at X 3 that is 90 wide gives 99, which is 6 past 93, so
	/// each list moves to 99 and loses 6 pixels of width.
	/// </summary>
	private void AlignAttributeCombos()
    {
		int num = lblSubTS.Location.X + lblSubTS.Width + 6;
		if (num > cmbSubAttribute.Location.X)
        {
			num -= cmbSubAttribute.Location.X;
			cmbSubAttribute.Width -= num;
			cmbSubAttribute.Location = new Point(cmbSubAttribute.Location.X + num, cmbSubAttribute.Location.Y);
			cmbNodeAttribute.Width -= num;
			cmbNodeAttribute.Location = new Point(cmbNodeAttribute.Location.X + num, cmbNodeAttribute.Location.Y);
			cmbLinkAttribute.Width -= num;
			cmbLinkAttribute.Location = new Point(cmbLinkAttribute.Location.X + num, cmbLinkAttribute.Location.Y);
			cmb2DAttribute.Width -= num;
			cmb2DAttribute.Location = new Point(cmb2DAttribute.Location.X + num, cmb2DAttribute.Location.Y);
		}
	}

	/// <summary>
	/// Gradient bars, panels and expanders are taken out of the tab order. The three unit labels
	/// are blanked here because OnPopupShown has just filled them with the threshold caption; they
	/// are refilled by ShowUnits once an attribute is chosen.
	/// </summary>
	private void InitializeTabStops()
    {
		lblSubUnits.Text = null;
		lblNodeUnits.Text = null;
		lblLinkUnits.Text = null;
		bar2DDepth.TabStop = false;
		bar2DVelocity.TabStop = false;
		barLinkGradient.TabStop = false;
		barNodeGradient.TabStop = false;
		barSubGradient.TabStop = false;
		pnlSubcatchment.TabStop = false;
		pnlNode.TabStop = false;
		pnlLink.TabStop = false;
		pnlFlood.TabStop = false;
		pnl2D.TabStop = false;
		exp2D.TabStop = false;
		expFlooding.TabStop = false;
		expLink.TabStop = false;
		expNode.TabStop = false;
		expSub.TabStop = false;
	}

	/// <summary>
	/// Applies localized captions to every label, checkbox and expander. Threshold labels and unit
	/// labels all start with the same threshold caption; the unit labels are later overwritten or
	/// cleared.
	/// </summary>
	protected override void OnPopupShown()
    {
		string text = Localizer2.GetLocalizedString("2115") + AppConstants.ColonSeparator();
		btnApply.Text = Localizer2.GetLocalizedString("1080");
		chkNodeSize.Text = Localizer2.GetLocalizedString("2030");
		label2.Text = Localizer2.GetLocalizedString("2031");
		lblSubTS.Text = Localizer2.GetLocalizedString("2032");
		lblNodeTS.Text = lblSubTS.Text;
		label4.Text = Localizer2.GetLocalizedString("2031");
		lblLinkTS.Text = lblSubTS.Text;
		chkLinkSize.Text = Localizer2.GetLocalizedString("2030");
		label7.Text = Localizer2.GetLocalizedString("2031");
		chkHide.Text = Localizer2.GetLocalizedString("2033");
		expNode.Text = Localizer2.GetLocalizedString("276");
		expSub.Text = Localizer2.GetLocalizedString("135");
		expLink.Text = Localizer2.GetLocalizedString("281");
		lblSubThreshold.Text = text;
		lblNodeThreshold.Text = text;
		lblLinkThreshold.Text = text;
		lblNodeUnits.Text = text;
		lblLinkUnits.Text = text;
		lblSubUnits.Text = text;
		Title = Localizer2.GetLocalizedString("2034");
		expFlooding.Text = Localizer2.GetLocalizedString("2035");
		chkAnimateFVA.Text = Localizer2.GetLocalizedString("2036");
		chkFlooding.Text = Localizer2.GetLocalizedString("2037");
		exp2D.Text = Localizer2.GetLocalizedString("849");
		lblVelocityUnits.Text = text;
		lbl2Dsize.Text = Localizer2.GetLocalizedString("6126") + AppConstants.ColonSeparator();
		lblDepthUnits.Text = text;
		lbl2D2.Text = Localizer2.GetLocalizedString("2031");
		lblDepthThreshold.Text = text;
		lbl2D1.Text = Localizer2.GetLocalizedString("2031");
		chkShowVelocity.Text = Localizer2.GetLocalizedString("2039");
		btnClose.Text = Localizer2.GetLocalizedString("168");
		lbl2D.Text = lblSubTS.Text;
		lblVelocityThreshold.Text = text;
	}

	/// <summary>
	/// EPANET layout: the subcatchment, flooding and 2D sections are hidden, and the remaining
	/// expanders shift up one slot each, with source tracing taking the link slot. The checkbox
	/// goes 6 pixels below source tracing and the buttons 6 pixels below the checkbox.
	/// </summary>
	private void ConfigureForEpanet()
    {
		expSub.Visible = false;
		expFlooding.Visible = false;
		exp2D.Visible = false;
		// Reads expLink's location before expLink itself moves, so the shifts must stay in this
		// order.
		expSourceTracing.Location = expLink.Location;
		expSourceTracing.FocusRect = false;
		expSourceTracing.TabStop = false;
		// Fixing the minimum size to the current size keeps the expander from shrinking when other
		// layout changes happen.
		expSourceTracing.MinimumSize = new Size(expSourceTracing.Width, expSourceTracing.Height);
		expLink.Location = expNode.Location;
		expNode.Location = expSub.Location;
		int num = expSourceTracing.Bounds.Bottom + 6;
		chkHide.Location = new Point(chkHide.Location.X, num);
		chkHide.Text = Localizer2.GetLocalizedString("9285");
		num = num + 6 + chkHide.Height;
		btnApply.Location = new Point(btnApply.Location.X, num);
		btnClose.Location = new Point(btnClose.Location.X, num);
		if (btnAcceptAll != null)
        {
			int x = btnApply.Location.X - 6 - btnAcceptAll.Width;
			btnAcceptAll.Location = new Point(x, btnApply.Location.Y);
		}
		// Grid editing handlers are attached only in the EPANET layout, which is the only layout
		// where the grid is visible.
		HookGridEvents();
	}

	private void HookGridEvents()
    {
		grid.CellContentClick += delegate (object sender, DataGridViewCellEventArgs e)
        {
			BaseLayerProperties.OnCellContentClick(sender, e);
		};
		grid.CellEndEdit += grid_CellEndEdit;
		grid.DataError += delegate (object sender, DataGridViewDataErrorEventArgs e)
        {
			BaseLayerProperties.HandleDataError(sender, e);
		};
	}

	/// <summary>
	/// Handles edits to the name column and the include column. A blank name is ignored. Renaming
	/// the reference row changes the static display name shared through
	/// ScenarioChart.ScenarioFields[7]. Renaming any other row goes through TryRenameScenario, and
	/// the cell reverts to the scenario's current name if that call refuses.
	/// </summary>
	private void grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
	{
		if (e.ColumnIndex == 2)
		{
			string text = grid.Rows[e.RowIndex].Cells[2].Value?.ToString();
			if (!string.IsNullOrEmpty(text))
			{
				if (e.RowIndex == referenceRowIndex)
				{
					ScenarioChart.ScenarioFields[7].DisplayName = text;
					return;
				}
				ProjectScenario scenario = (ProjectScenario)grid.Rows[e.RowIndex].Cells[3].Value;
				if (scenario != null && !scenario.TryRenameScenario(text))
				{
					grid.Rows[e.RowIndex].Cells[2].Value = scenario.DisplayName;
				}
			}
		}
		else if (e.ColumnIndex == 1 && e.RowIndex == referenceRowIndex)
		{
			grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = true;
		}
	}

	/// <summary>
	/// Without results, the 2D expander is detached and the flooding expander moves into its slot.
	/// The checkbox, buttons and form height all move up by the gap between the two slots; with the
	/// designer values that is 491 − 317 = 174 pixels.
	/// </summary>
	private void Remove2DSection()
    {
		formMain.GetAnimator().Show2D = false;
		int num = expFlooding.Location.Y - exp2D.Location.Y;
		expFlooding.Location = exp2D.Location;
		chkHide.Location = new Point(chkHide.Location.X, chkHide.Location.Y - num);
		btnApply.Location = new Point(btnApply.Location.X, btnApply.Location.Y - num);
		// Close is aligned to Apply's new top rather than shifted separately, so the two stay
		// level.
		btnClose.Location = new Point(btnClose.Location.X, btnApply.Location.Y);
		if (btnAcceptAll != null)
        {
			int x = btnApply.Location.X - 6 - btnAcceptAll.Width;
			btnAcceptAll.Location = new Point(x, btnApply.Location.Y);
		}
		exp2D.Parent.Controls.Remove(exp2D);
		Height -= num;
	}

	/// <summary>
	/// Runs only when results exist for a non-EPANET engine. It connects the 2D gradient commands
	/// and threshold boxes to the shared handlers, restricts the thresholds to decimal input, and
	/// blanks the 2D unit labels until an attribute is chosen.
	/// </summary>
	private void Enable2DSection()
    {
		zoomInCommand.Click += GradientCommand_Click;
		flagCommand.Click += GradientCommand_Click;
		txt2DThreshold.TextChanged += txtLinkThreshold_TextChanged;
		txtVelocityThresh.TextChanged += txtLinkThreshold_TextChanged;
		txt2DThreshold.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtVelocityThresh.KeyPress += AppHelpers.HandleDecimalKeyPress;
		lblDepthUnits.Text = null;
		lblVelocityUnits.Text = null;
	}

	/// <summary>
	/// Runs after construction. Order matters: styling and handler wiring come first, then the
	/// attribute lists are filled, and only then does LoadSettings select saved entries by text.
	/// isLoading is cleared last so none of these programmatic changes set settingsChanged.
	/// </summary>
	private void FormAnimateProperties_Load(object sender, EventArgs e)
    {
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		// The same handler re-expands each of these expanders whenever its state changes, so the
		// user cannot collapse them.
		expSub.StateChanged += expSourceTracing_StateChanged;
		expNode.StateChanged += expSourceTracing_StateChanged;
		expLink.StateChanged += expSourceTracing_StateChanged;
		exp2D.StateChanged += expSourceTracing_StateChanged;
		expSourceTracing.StateChanged += expSourceTracing_StateChanged;
		expSub.FocusRect = false;
		expNode.FocusRect = false;
		expLink.FocusRect = false;
		exp2D.FocusRect = false;
		expFlooding.FocusRect = false;
		NExpanderRenderer renderer = new ArrowlessExpanderRenderer();
		expSourceTracing.Renderer = renderer;
		expFlooding.Renderer = renderer;
		exp2D.Renderer = renderer;
		expLink.Renderer = renderer;
		expNode.Renderer = renderer;
		expSub.Renderer = renderer;
		// Locks each expander's minimum size to its designer size so later relayout cannot shrink
		// it.
		expSub.MinimumSize = new Size(expSub.Width, expSub.Height);
		expNode.MinimumSize = new Size(expNode.Width, expNode.Height);
		expLink.MinimumSize = new Size(expLink.Width, expLink.Height);
		exp2D.MinimumSize = new Size(exp2D.Width, exp2D.Height);
		txtSubThreshold.KeyPress += AppHelpers.HandleNumericKeyPress;
		txtNodeThreshold.KeyPress += AppHelpers.HandleNumericKeyPress;
		txtLinkThreshold.KeyPress += AppHelpers.HandleNumericKeyPress;
		MakeBackgroundsTransparent();
		chkHide.Checked = formMain.ModelBridge.HideOtherLayers;
		// The gradient toolbars get one DPI-scaled command size and image size, with a stretched
		// image, so the legend bitmap fills the button.
		Size imageSize = AppHelpers.ScaleDimensions(168, 21);
		Size imageSize2 = AppHelpers.ScaleDimensions(140, 16);
		barSubGradient.ImageTextRelation = ImageTextRelation.ImageAboveText;
		barSubGradient.CommandSize = imageSize;
		barSubGradient.ImageSize = imageSize2;
		pageCommandTwo.Properties.ImageInfo.DrawMode = ImageDrawMode.Stretch;
		barLinkGradient.ImageTextRelation = ImageTextRelation.ImageAboveText;
		barLinkGradient.CommandSize = imageSize;
		barLinkGradient.ImageSize = imageSize2;
		editShapeCommand.Properties.ImageInfo.DrawMode = ImageDrawMode.Stretch;
		barNodeGradient.ImageTextRelation = ImageTextRelation.ImageAboveText;
		barNodeGradient.CommandSize = imageSize;
		barNodeGradient.ImageSize = imageSize2;
		pageCommandThree.Properties.ImageInfo.DrawMode = ImageDrawMode.Stretch;
		chkShowVelocity.CheckedChanged += chkShowVelocity_CheckedChanged;
		// Called directly to sync the velocity controls' enabled state with the checkbox;
		// isLoading is still true, so this does not mark settings as changed.
		chkShowVelocity_CheckedChanged(null, null);
		bar2DDepth.ImageTextRelation = ImageTextRelation.ImageAboveText;
		bar2DDepth.CommandSize = imageSize;
		bar2DDepth.ImageSize = imageSize2;
		zoomInCommand.Properties.ImageInfo.DrawMode = ImageDrawMode.Stretch;
		ShowUnits(lblDepthUnits, AppConstants.SaveMenuLabel, AppConstants.ConnectionLabel);
		bar2DVelocity.ImageTextRelation = ImageTextRelation.ImageAboveText;
		bar2DVelocity.CommandSize = imageSize;
		bar2DVelocity.ImageSize = imageSize2;
		flagCommand.Properties.ImageInfo.DrawMode = ImageDrawMode.Stretch;
		ShowUnits(lblVelocityUnits, AppConstants.PrintMenuTitle, AppConstants.RemoveLabel);
		// The animator's 2D results are prepared before the vector size is read for the track bar;
		// the track bar accepts 1–50.
		formMain.GetAnimator().Prepare2DResults();
		barSize.TrackBarElement.Minimum = 1;
		barSize.TrackBarElement.Maximum = 50;
		barSize.TrackBarElement.Value = formMain.GetAnimator().VectorSize;
		barSize.TrackBarElement.LargeChange = 2;
		LoadNodeAndLinkAttributes();
		// Subcatchment and 2D lists are filled only for SWMM. For EPANET they stay empty and their
		// sections are hidden.
		if (formMain.IsSwmmEngine())
        {
			LoadSubcatchmentAnd2DAttributes();
		}
		// Must come after the flood checkboxes have been set from the model bridge, because it may
		// disable them again and shrink the layout.
		AdjustFloodSection();
		LoadSettings();
		expFlooding.MinimumSize = new Size(expFlooding.Width, expFlooding.Height);
		AppHelpers.ResizeCheckAndRadioButtons(this);
		AppHelpers.ResizeCheckAndRadioButtons(pnlNode);
		AppHelpers.ResizeCheckAndRadioButtons(pnlLink);
		AppHelpers.ResizeCheckAndRadioButtons(pnlFlood);
		AppHelpers.ResizeCheckAndRadioButtons(pnl2D);
		isLoading = false;
	}

	/// <summary>
	/// Fills the subcatchment list with the placeholder, every subcatchment field except the last,
	/// and then the output-file series in the subcatchment category. The 2D list gets the
	/// placeholder plus every mesh field. The 2D and flood controls are then enabled according to
	/// whether the needed layers exist.
	/// </summary>
	private void LoadSubcatchmentAnd2DAttributes()
    {
		cmbSubAttribute.items.AddText(FormMain.InfoCaption());
		for (int i = 0; i < formMain.MapPanel.SubcatchmentFields.Length - 1; i++)
        {
			cmbSubAttribute.items.AddText(formMain.MapPanel.SubcatchmentFields[i].DisplayName);
		}
		cmbSubAttribute.SelectedIndex(NoneIndex);
		AdjustVisibleRows(cmbSubAttribute);
		AddSeriesItems(cmbSubAttribute, AppConstants.OpenMenuLabel);
		cmb2DAttribute.items.AddText(FormMain.InfoCaption());
		for (int i = 0; i < formMain.MapPanel.MeshFields.Length; i++)
        {
			cmb2DAttribute.items.AddText(formMain.MapPanel.MeshFields[i].DisplayName);
		}
		cmb2DAttribute.SelectedIndex(NoneIndex);
		// The 2D list is usable only when the animator can find a 2D vector layer, and the
		// velocity checkbox follows the same condition.
		cmb2DAttribute.Enabled = formMain.GetAnimator().TryGet2DLayer(out TGIS_LayerVector layer);
		chkShowVelocity.Enabled = cmb2DAttribute.Enabled;
		chkShowVelocity.Checked = formMain.ModelBridge.VelocityStyle.IsEnabled;
		chkAnimateFVA.Checked = formMain.ModelBridge.FloodStructureStyle.IsEnabled;
		chkFlooding.Checked = formMain.ModelBridge.AnimateFlooding;
		chkAnimateFVA.Enabled = formMain.GetFloodResults().HasActiveTransectLayer();
		chkFlooding.Enabled = formMain.GetFloodResults().HasValidLayers();
	}

	/// <summary>
	/// Raises the drop-down height to fit the items, capped at 12, and never lowers it. Example: a
	/// limit of 10 with 15 items becomes 12; a limit of 10 with 4 items stays 10.
	/// </summary>
	private void AdjustVisibleRows(ItemGridControl combo)
    {
		int num = Math.Max(combo.GetMaxVisibleRows(), combo.items.GetCount());
		num = Math.Min(12, num);
		if (combo.GetMaxVisibleRows() < num)
        {
			combo.SetMaxVisibleRows(num);
		}
	}

	/// <summary>
	/// Node and link lists each get the placeholder, every field except the last, and then the
	/// output-file series for their category. Only the link list's drop-down height is adjusted.
	/// </summary>
	private void LoadNodeAndLinkAttributes()
    {
		int num = formMain.MapPanel.NodeFields.Length - 1;
		cmbNodeAttribute.items.AddText(FormMain.InfoCaption());
		for (int i = 0; i < num; i++)
        {
			cmbNodeAttribute.items.AddText(formMain.MapPanel.NodeFields[i].DisplayName);
		}
		cmbNodeAttribute.SelectedIndex(NoneIndex);
		num = formMain.MapPanel.LinkFields.Length - 1;
		cmbLinkAttribute.items.AddText(FormMain.InfoCaption());
		for (int i = 0; i < num; i++)
        {
			cmbLinkAttribute.items.AddText(formMain.MapPanel.LinkFields[i].DisplayName);
		}
		cmbLinkAttribute.SelectedIndex(NoneIndex);
		AdjustVisibleRows(cmbLinkAttribute);
		AddSeriesItems(cmbNodeAttribute, AppConstants.SaveMenuLabel);
		AddSeriesItems(cmbLinkAttribute, AppConstants.PrintMenuTitle);
	}

	/// <summary>
	/// Skipped for EPANET. When flood results are disabled, the section collapses and is re-laid
	/// out compactly, and expanding it instead offers to run a flood analysis. When they are
	/// enabled, the form only grows if the Close button would otherwise be cut off.
	/// </summary>
	private void AdjustFloodSection()
    {
		if (formMain.IsEpanetEngine())
        {
			return;
		}
		if (!formMain.GetFloodResults().Enabled)
        {
			chkAnimateFVA.Enabled = false;
			chkFlooding.Enabled = false;
			expFlooding.State = ExpanderState.Collapsed;
			expFlooding.StateChanged += expFlooding_StateChanged;
			// The checkbox goes at the flooding expander's top, or 6 pixels below its bottom when
			// it is visible; the buttons follow 6 pixels below the checkbox.
			int num = expFlooding.Location.Y;
			if (expFlooding.Visible)
            {
				num += expFlooding.Height + 6;
			}
			chkHide.Location = new Point(chkHide.Location.X, num);
			num = num + chkHide.Height + 6;
			btnApply.Location = new Point(btnApply.Location.X, num);
			btnClose.Location = new Point(btnClose.Location.X, btnApply.Location.Y);
			if (btnAcceptAll != null)
            {
				btnAcceptAll.Location = new Point(btnAcceptAll.Location.X, btnApply.Location.Y);
			}
			// Popup height is the buttons' top plus 6, plus the button height, plus 3. Example: a
			// top of 550 with 23-pixel buttons gives 582.
			num += 6 + btnApply.Height + 3;
			Height = btnClose.Bounds.Bottom + 9;
			if (popup != null)
            {
				popup.Size = new NSize(popup.Size.Width, num);
			}
		}
        else
        {
			int num = btnClose.Bounds.Bottom + 9;
			if (Height < num)
            {
				Height = btnClose.Bounds.Bottom + 9;
				if (popup != null)
                {
					popup.Size = new NSize(popup.Size.Width, num);
				}
			}
		}
	}

	private void MakeBackgroundsTransparent()
    {
		chkLinkSize.BackColor = Color.Transparent;
		chkNodeSize.BackColor = Color.Transparent;
		barLinkGradient.BackColor = Color.Transparent;
		barNodeGradient.BackColor = Color.Transparent;
		barSubGradient.BackColor = Color.Transparent;
		chkFlooding.BackColor = Color.Transparent;
		chkAnimateFVA.BackColor = Color.Transparent;
		chkShowVelocity.BackColor = Color.Transparent;
		barSize.BackColor = Color.Transparent;
		bar2DDepth.BackColor = Color.Transparent;
		bar2DVelocity.BackColor = Color.Transparent;
	}

	/// <summary>
	/// Appends every function in the graph source's output file whose category matches, storing the
	/// FunctionType as the item's value. Because of that value, ApplySelectedFunction locks a style
	/// only for these series entries and not for plain field names. Nothing is added when there is
	/// no output file.
	/// </summary>
	private void AddSeriesItems(ItemGridControl combo, string category)
    {
		PCSWMM.FileType fileType = formMain.Graph.GetSource().GetOutputFile();
		if (fileType != null && fileType.Fns != null)
        {
			for (int i = 0; i < fileType.Fns.Count; i++)
            {
				FunctionType functionType = fileType.Fns[i];
				if (functionType.CategoryIs(category))
                {
					ListItem item = new ListItem(functionType);
					item.SetText(functionType.Type);
					combo.items.Add(item);
				}
			}
		}
	}

	/// <summary>
	/// Besides marking the change, enables the scheme bar, size slider and label to match the
	/// checkbox. The threshold controls are enabled only when the checkbox is on and the velocity
	/// style is two-range.
	/// </summary>
	private void chkShowVelocity_CheckedChanged(object sender, EventArgs e)
    {
		if (!isLoading)
        {
			settingsChanged = true;
		}
		lbl2D2.Enabled = chkShowVelocity.Checked;
		bar2DVelocity.Enabled = chkShowVelocity.Checked;
		flagCommand.Enabled = chkShowVelocity.Checked;
		bool enabled = chkShowVelocity.Checked && formMain.ModelBridge.VelocityStyle.IsTwoRange;
		lblVelocityThreshold.Enabled = enabled;
		txtVelocityThresh.Enabled = enabled;
		lblVelocityUnits.Enabled = enabled;
		lbl2Dsize.Enabled = chkShowVelocity.Checked;
		barSize.Enabled = chkShowVelocity.Checked;
	}

	/// <summary>
	/// Attached only when flood results are disabled. Any attempt to expand is reverted at once; if
	/// the user answers yes, the popup closes and a flood analysis is started.
	/// </summary>
	private void expFlooding_StateChanged(object sender, EventArgs e)
    {
		NExpander expander = (NExpander)sender;
		if (expander.State == ExpanderState.Expanded)
        {
			expander.State = ExpanderState.Collapsed;
			if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("2043"), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
            {
				popup?.Close();
				formMain.RunFloodAnalysis(true);
			}
		}
	}

	/// <summary>
	/// Shared by several expanders to keep them expanded: whatever state change occurs, the state
	/// is set back to Expanded.
	/// </summary>
	private void expSourceTracing_StateChanged(object sender, EventArgs e)
    {
		NExpander expander = (NExpander)sender;
		expander.State = ExpanderState.Expanded;
	}

	/// <summary>
	/// Writes every section into the model bridge in this order and returns whether any section is
	/// active. It returns false when source-tracing validation fails, whatever the other sections
	/// reported; both button handlers then stop without closing.
	/// </summary>
	private bool SaveSettings()
    {
		bool changed = false;
		SaveSubcatchmentSettings(ref changed);
		SaveNodeSettings(ref changed);
		SaveLinkSettings(ref changed);
		Save2DAndFloodSettings(ref changed);
		if (!SaveSourceTracingSettings(ref changed))
        {
			return false;
		}
		return changed;
	}

	/// <summary>
	/// The label is cleared first, so leaving the placeholder selected turns node colouring off.
	/// Otherwise it stores the attribute name, any chosen series function, size scaling, and, for
	/// two-range styles, both the raw threshold text and its parsed value.
	/// </summary>
	private void SaveNodeSettings(ref bool changed)
    {
		formMain.ModelBridge.NodeStyle.LowLabel = null;
		if (cmbNodeAttribute.SelectedIndex() > 0)
        {
			changed = true;
			formMain.ModelBridge.NodeStyle.LowLabel = cmbNodeAttribute.Text;
			ApplySelectedFunction(cmbNodeAttribute, formMain.ModelBridge.NodeStyle);
			formMain.ModelBridge.NodeStyle.UseSizeScaling = chkNodeSize.Checked;
			if (formMain.ModelBridge.NodeStyle.IsTwoRange)
            {
				formMain.ModelBridge.NodeStyle.Threshold = txtNodeThreshold.Text;
				formMain.ModelBridge.NodeStyle.Scale = AppHelpers.ParseDoubleOrZero(txtNodeThreshold.Text);
			}
		}
	}

	/// <summary>
	/// Same pattern as the node section, except that the label goes through UpdateLinkAttribute,
	/// which can turn certain attribute choices into a base field plus UseAbsoluteRange.
	/// </summary>
	private void SaveLinkSettings(ref bool changed)
    {
		formMain.ModelBridge.LinkStyle.LowLabel = null;
		if (cmbLinkAttribute.SelectedIndex() > 0)
        {
			changed = true;
			UpdateLinkAttribute();
			ApplySelectedFunction(cmbLinkAttribute, formMain.ModelBridge.LinkStyle);
			formMain.ModelBridge.LinkStyle.UseSizeScaling = chkLinkSize.Checked;
			if (formMain.ModelBridge.LinkStyle.IsTwoRange)
            {
				formMain.ModelBridge.LinkStyle.Threshold = txtLinkThreshold.Text;
				formMain.ModelBridge.LinkStyle.Scale = AppHelpers.ParseDoubleOrZero(txtLinkThreshold.Text);
			}
		}
	}

	/// <summary>
	/// Skipped for EPANET. A flood or 2D option counts only when its control is both checked and
	/// enabled. The vector size is saved only while velocity display is on.
	/// </summary>
	private void Save2DAndFloodSettings(ref bool changed)
    {
		if (formMain.IsEpanetEngine())
        {
			return;
		}
		formMain.ModelBridge.AnimateFlooding = chkFlooding.Checked && chkFlooding.Enabled;
		formMain.ModelBridge.FloodStructureStyle.IsEnabled = chkAnimateFVA.Checked && chkAnimateFVA.Enabled;
		if (formMain.ModelBridge.AnimateFlooding || formMain.ModelBridge.FloodStructureStyle.IsEnabled)
        {
			changed = true;
		}
		formMain.ModelBridge.DepthStyle.LowLabel = null;
		formMain.ModelBridge.DepthStyle.IsEnabled = cmb2DAttribute.SelectedIndex() > 0 && cmb2DAttribute.Enabled;
		formMain.ModelBridge.VelocityStyle.IsEnabled = chkShowVelocity.Enabled && chkShowVelocity.Checked;
		if (formMain.ModelBridge.DepthStyle.IsEnabled)
        {
			changed = true;
			formMain.ModelBridge.DepthStyle.LowLabel = cmb2DAttribute.Text;
			if (formMain.ModelBridge.DepthStyle.IsTwoRange)
            {
				formMain.ModelBridge.DepthStyle.Threshold = txt2DThreshold.Text;
				formMain.ModelBridge.DepthStyle.Scale = AppHelpers.ParseDoubleOrZero(txt2DThreshold.Text);
			}
		}
		if (formMain.ModelBridge.VelocityStyle.IsEnabled)
        {
			changed = true;
			formMain.GetAnimator().VectorSize = barSize.TrackBarElement.Value;
			if (formMain.ModelBridge.VelocityStyle.IsTwoRange)
            {
				formMain.ModelBridge.VelocityStyle.Threshold = txtVelocityThresh.Text;
				formMain.ModelBridge.VelocityStyle.Scale = AppHelpers.ParseDoubleOrZero(txtVelocityThresh.Text);
			}
		}
	}

	/// <summary>
	/// Skipped for EPANET; otherwise the same pattern as the node section, but with no size-scaling
	/// option.
	/// </summary>
	private void SaveSubcatchmentSettings(ref bool changed)
    {
		if (formMain.IsEpanetEngine())
        {
			return;
		}
		formMain.ModelBridge.SubcatchmentStyle.LowLabel = null;
		if (cmbSubAttribute.SelectedIndex() > 0)
        {
			changed = true;
			formMain.ModelBridge.SubcatchmentStyle.LowLabel = cmbSubAttribute.Text;
			ApplySelectedFunction(cmbSubAttribute, formMain.ModelBridge.SubcatchmentStyle);
			if (formMain.ModelBridge.SubcatchmentStyle.IsTwoRange)
            {
				formMain.ModelBridge.SubcatchmentStyle.Threshold = txtSubThreshold.Text;
				formMain.ModelBridge.SubcatchmentStyle.Scale = AppHelpers.ParseDoubleOrZero(txtSubThreshold.Text);
			}
		}
	}

	/// <summary>
	/// Unlocks the style first. It locks again only when the selected item carries a FunctionType,
	/// which is true only for the series entries added by AddSeriesItems.
	/// </summary>
	private void ApplySelectedFunction(ItemGridControl combo, LayerStyle style)
    {
		style.IsLocked = false;
		if (combo.SelectedIndex() > 0)
        {
			ListItem item = combo.items.GetItem(combo.SelectedIndex());
			if (item.Value is FunctionType)
            {
				style.SelectedFunction = (FunctionType)item.Value;
				style.IsLocked = true;
			}
		}
	}

	/// <summary>
	/// Opens the gradient picker for the section that owns the clicked command. Settings are saved
	/// first so the picker sees the current attribute choices. For the subcatchment, node and link
	/// sections, the style is attached to a map layer if needed and given the selected field's
	/// expression. Any exception is reported in an error dialog instead of propagating.
	/// </summary>
	private void GradientCommand_Click(object sender, CommandEventArgs e)
    {
		NCommand command = (NCommand)sender;
		LayerStyle style = null;
		try
        {
			// CanActivate guards against reopening straight after a popup closes; lastClickTime is
			// updated after display for the same purpose.
			if (!MyPopup.CanActivate())
            {
				return;
			}
			// The result is ignored here, so a failed source-tracing validation still lets the
			// picker open.
			SaveSettings();
			GradientPicker gradientPicker = new GradientPicker(this);
			NPopup gradientPopup = formMain.CreatePopup(formMain.MapPanel);
			gradientPopup.HostedControl = gradientPicker;
			string text;
			if (command == pageCommandTwo)
            {
				gradientPopup.PlacementTarget = barSubGradient;
				text = formMain.ModelBridge.SubcatchmentStyle.LayerName;
				style = EnsureStyleLayer(formMain.ModelBridge.SubcatchmentStyle, AppConstants.ObjectTypeNames[0]);
				UpdateStyleExpression(style, cmbSubAttribute);
			}
			else if (command == pageCommandThree)
            {
				gradientPopup.PlacementTarget = barNodeGradient;
				text = formMain.ModelBridge.NodeStyle.LayerName;
				// The first node layer name is used when the style has no layer yet. With no layer
				// list the name becomes null.
				style = EnsureStyleLayer(formMain.ModelBridge.NodeStyle, formMain.MapPanel.GetNodeLayerNames()?[0]);
				UpdateStyleExpression(style, cmbNodeAttribute);
			}
			else if (command == editShapeCommand)
            {
				gradientPopup.PlacementTarget = barLinkGradient;
				text = formMain.ModelBridge.LinkStyle.LayerName;
				style = EnsureStyleLayer(formMain.ModelBridge.LinkStyle, formMain.MapPanel.GetLinkLayerNames()?[0]);
				UpdateStyleExpression(style, cmbLinkAttribute);
			}
			else if (command == zoomInCommand)
            {
				// The 2D commands leave the style null, so the picker gets no layer style and the
				// post-display apply step below is skipped for them.
				gradientPopup.PlacementTarget = bar2DDepth;
				text = formMain.ModelBridge.DepthStyle.LayerName;
			}
			else if (command == flagCommand)
            {
				gradientPopup.PlacementTarget = bar2DVelocity;
				text = formMain.ModelBridge.VelocityStyle.LayerName;
			}
			else
            {
				return;
			}
			gradientPicker.SetGradients(formMain.MapPanel.GradientStyles, true, style);
			gradientPopup.Size = new NSize(gradientPicker.Size.Width, gradientPicker.Size.Height);
			// The picker keeps the command so that a chosen gradient can be matched back to its
			// section through ApplyPickedGradient and ApplyGradient.
			gradientPicker.applyCommand = command;
			gradientPicker.SelectGradientByName(text);
			gradientPicker.popup = gradientPopup;
			gradientPopup.Display();
			MyPopup.lastClickTime = DateTime.Now;
			gradientPopup.Dispose();
			// After the popup is shown and disposed, a layer-based style is applied directly if
			// the picker reports it is still updating.
			if (style != null && style.UseLayerSettings && gradientPicker.GetIsUpdating())
            {
				ApplyGradient(command, style);
			}
		}
		catch (Exception ex)
        {
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Sets the style title to the list text, then copies the expression of the first field whose
	/// display name matches. The expression is left unchanged when there is no field list or no
	/// match.
	/// </summary>
	private void UpdateStyleExpression(LayerStyle style, ItemGridControl combo)
    {
		style.Title = combo.Text;
		FieldCatalog.FieldDefinition[] fields = formMain.MapPanel.GetStyleFields(style);
		if (fields == null)
        {
			return;
		}
		for (int i = 0; i < fields.Length; i++)
        {
			if (fields[i].DisplayName == style.Title)
            {
				style.Expression = fields[i].GetExpression();
				return;
			}
		}
	}

	/// <summary>
	/// Attaches a named layer from the viewer only when the style has no layer settings yet, so an
	/// existing attachment is never replaced.
	/// </summary>
	private LayerStyle EnsureStyleLayer(LayerStyle style, string layerName)
    {
		if (style.LayerSettings == null)
        {
			TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(formMain.Viewer, layerName);
			style.AttachLayer(layer);
		}
		return style;
	}

	/// <summary>
	/// Order mirrors SaveSettings. It must run after the lists are filled, because each section
	/// re-selects its saved attribute by comparing item text.
	/// </summary>
	private void LoadSettings()
    {
		LoadSubcatchmentSettings();
		LoadNodeSettings();
		LoadLinkSettings();
		Load2DSettings();
		LoadSourceTracingSettings();
	}

	/// <summary>
	/// Skipped for EPANET. It shows both 2D legends and threshold states, fills a missing threshold
	/// from the scale, and re-selects the saved depth attribute. The depth command is enabled only
	/// when an attribute is chosen and the list is usable; the velocity command follows the
	/// checkbox.
	/// </summary>
	private void Load2DSettings()
    {
		if (formMain.IsEpanetEngine())
        {
			return;
		}
		LayerStyle style = formMain.ModelBridge.DepthStyle;
		Bitmap image = style.CreateLegendBitmap();
		zoomInCommand.Properties.ImageInfo.Image = image;
		lblDepthThreshold.Enabled = style.IsTwoRange;
		txt2DThreshold.Enabled = style.IsTwoRange;
		// A style with no stored threshold text gets its numeric scale as text, so the box is
		// never blank on first load. The same is done in every section.
		if (string.IsNullOrEmpty(style.Threshold))
        {
			style.Threshold = style.Scale.ToString();
		}
		txt2DThreshold.Text = style.Threshold;
		lblDepthUnits.Enabled = style.IsTwoRange;
		if (!string.IsNullOrEmpty(style.LowLabel))
        {
			for (int i = 0; i < cmb2DAttribute.items.GetCount(); i++)
            {
				if (AppHelpers.EqualsIgnoreCaseTrimmed(cmb2DAttribute.items.GetItem(i).GetText(), style.LowLabel))
                {
					cmb2DAttribute.SelectedIndex(i);
					// Item 2 of the 2D list looks up its units under a fixed type instead of its
					// own text, the same rule Attribute_SelectedIndexChanged applies.
					if (i == 2)
                    {
						ShowUnits(lblDepthUnits, AppConstants.SaveMenuLabel, AppConstants.MessageTitleText);
					}
                    else
                    {
						ShowUnits(lblDepthUnits, AppConstants.SaveMenuLabel, style.LowLabel);
					}
					break;
				}
			}
		}
		zoomInCommand.Enabled = cmb2DAttribute.SelectedIndex() > 0 && cmb2DAttribute.Enabled;
		style = formMain.ModelBridge.VelocityStyle;
		image = style.CreateLegendBitmap();
		flagCommand.Properties.ImageInfo.Image = image;
		lblVelocityThreshold.Enabled = style.IsTwoRange;
		txtVelocityThresh.Enabled = style.IsTwoRange;
		if (string.IsNullOrEmpty(style.Threshold))
        {
			style.Threshold = style.Scale.ToString();
		}
		txtVelocityThresh.Text = style.Threshold;
		lblVelocityUnits.Enabled = style.IsTwoRange;
		flagCommand.Enabled = chkShowVelocity.Checked;
	}

	/// <summary>
	/// Restores the link section. If the saved style uses an absolute range, the stored base field
	/// name is first mapped back to the list entry that UpdateLinkAttribute turned into it (field 2
	/// to 5, field 4 to 6), so that the right item is found. Units are still looked up with the
	/// stored label.
	/// </summary>
	private void LoadLinkSettings()
    {
		LayerStyle style = formMain.ModelBridge.LinkStyle;
		Bitmap image = style.CreateLegendBitmap();
		editShapeCommand.Properties.ImageInfo.Image = image;
		lblLinkThreshold.Enabled = style.IsTwoRange;
		txtLinkThreshold.Enabled = style.IsTwoRange;
		if (string.IsNullOrEmpty(style.Threshold))
        {
			style.Threshold = style.Scale.ToString();
		}
		txtLinkThreshold.Text = style.Threshold;
		chkLinkSize.Checked = style.UseSizeScaling;
		lblLinkUnits.Enabled = txtLinkThreshold.Enabled;
		if (!string.IsNullOrEmpty(style.LowLabel))
        {
			string text = style.LowLabel;
			if (style.UseAbsoluteRange)
            {
				if (text == MapControl.GetLinkFields()[2].DisplayName)
                {
					text = MapControl.GetLinkFields()[5].DisplayName;
				}
                else if (text == MapControl.GetLinkFields()[4].DisplayName)
                {
					text = MapControl.GetLinkFields()[6].DisplayName;
				}
			}
			for (int i = 0; i < cmbLinkAttribute.items.GetCount(); i++)
            {
				if (AppHelpers.EqualsIgnoreCaseTrimmed(cmbLinkAttribute.items.GetItem(i).GetText(), text))
                {
					cmbLinkAttribute.SelectedIndex(i);
					ShowUnits(lblLinkUnits, AppConstants.PrintMenuTitle, style.LowLabel);
					break;
				}
			}
		}
		// The scheme command and size checkbox are usable only while an attribute is selected.
		editShapeCommand.Enabled = cmbLinkAttribute.SelectedIndex() > 0;
		chkLinkSize.Enabled = editShapeCommand.Enabled;
	}

	/// <summary>
	/// Restores the node section: legend image, threshold text, size scaling, threshold enablement
	/// for two-range styles, and the saved attribute matched by trimmed, case-insensitive text.
	/// </summary>
	private void LoadNodeSettings()
    {
		LayerStyle style = formMain.ModelBridge.NodeStyle;
		Bitmap image = style.CreateLegendBitmap();
		pageCommandThree.Properties.ImageInfo.Image = image;
		if (string.IsNullOrEmpty(style.Threshold))
        {
			style.Threshold = style.Scale.ToString();
		}
		txtNodeThreshold.Text = style.Threshold;
		chkNodeSize.Checked = style.UseSizeScaling;
		lblNodeThreshold.Enabled = style.IsTwoRange;
		txtNodeThreshold.Enabled = style.IsTwoRange;
		lblNodeUnits.Enabled = txtNodeThreshold.Enabled;
		if (!string.IsNullOrEmpty(style.LowLabel))
        {
			for (int i = 0; i < cmbNodeAttribute.items.GetCount(); i++)
            {
				if (AppHelpers.EqualsIgnoreCaseTrimmed(cmbNodeAttribute.items.GetItem(i).GetText(), style.LowLabel))
                {
					cmbNodeAttribute.SelectedIndex(i);
					ShowUnits(lblNodeUnits, AppConstants.SaveMenuLabel, style.LowLabel);
					break;
				}
			}
		}
		pageCommandThree.Enabled = cmbNodeAttribute.SelectedIndex() > 0;
		chkNodeSize.Enabled = pageCommandThree.Enabled;
	}

	/// <summary>
	/// Skipped for EPANET; otherwise the same as the node section without size scaling.
	/// </summary>
	private void LoadSubcatchmentSettings()
    {
		if (formMain.IsEpanetEngine())
        {
			return;
		}
		LayerStyle style = formMain.ModelBridge.SubcatchmentStyle;
		Bitmap image = style.CreateLegendBitmap();
		pageCommandTwo.Properties.ImageInfo.Image = image;
		lblSubThreshold.Enabled = style.IsTwoRange;
		txtSubThreshold.Enabled = style.IsTwoRange;
		if (string.IsNullOrEmpty(style.Threshold))
        {
			style.Threshold = style.Scale.ToString();
		}
		txtSubThreshold.Text = style.Threshold;
		lblSubUnits.Enabled = txtSubThreshold.Enabled;
		if (!string.IsNullOrEmpty(style.LowLabel))
        {
			for (int i = 0; i < cmbSubAttribute.items.GetCount(); i++)
            {
				if (AppHelpers.EqualsIgnoreCaseTrimmed(cmbSubAttribute.items.GetItem(i).GetText(), style.LowLabel))
                {
					cmbSubAttribute.SelectedIndex(i);
					ShowUnits(lblSubUnits, AppConstants.OpenMenuLabel, style.LowLabel);
					break;
				}
			}
		}
		pageCommandTwo.Enabled = cmbSubAttribute.SelectedIndex() > 0;
	}

	/// <summary>
	/// Called with the index of a gradient chosen in the picker. The shared gradient style is
	/// marked as not using layer settings before being routed to its section; the change is then
	/// flagged and the picker popup closed.
	/// </summary>
	internal void ApplyPickedGradient(int index, NCommand zoomOutCommand, NPopup pickerPopup)
    {
		LayerStyle style = formMain.MapPanel.GradientStyles[index];
		style.UseLayerSettings = false;
		ApplyGradient(zoomOutCommand, style);
		settingsChanged = true;
		pickerPopup?.Close();
	}

	/// <summary>
	/// Dispatches on which command's toolbar opened the picker. A command that matches none of the
	/// five does nothing.
	/// </summary>
	private void ApplyGradient(NCommand zoomOutCommand, LayerStyle style)
    {
		if (zoomOutCommand == pageCommandTwo)
        {
			ApplySubcatchmentGradient(style);
			return;
		}
		if (zoomOutCommand == pageCommandThree)
        {
			ApplyNodeGradient(style);
			return;
		}
		if (zoomOutCommand == editShapeCommand)
        {
			ApplyLinkGradient(style);
			return;
		}
		if (zoomOutCommand == zoomInCommand)
        {
			ApplyDepthGradient(style);
			return;
		}
		if (zoomOutCommand == flagCommand)
        {
			ApplyVelocityGradient(style);
		}
	}

	/// <summary>
	/// Copies the chosen gradient into the subcatchment style, refreshes the legend image,
	/// re-applies the current attribute label (which the copy may have overwritten), and
	/// re-evaluates threshold enablement.
	/// </summary>
	private void ApplySubcatchmentGradient(LayerStyle style)
    {
		formMain.ModelBridge.SubcatchmentStyle.CopyFrom(style, false);
		pageCommandTwo.Properties.ImageInfo.Image = style.CreateLegendBitmap();
		if (cmbSubAttribute.SelectedIndex() == 0)
        {
			formMain.ModelBridge.SubcatchmentStyle.LowLabel = null;
		}
        else
        {
			formMain.ModelBridge.SubcatchmentStyle.LowLabel = cmbSubAttribute.Text;
		}
		lblSubThreshold.Enabled = style.IsTwoRange;
		txtSubThreshold.Enabled = style.IsTwoRange;
		lblSubUnits.Enabled = txtSubThreshold.Enabled;
		barSubGradient.Refresh();
	}

	private void ApplyNodeGradient(LayerStyle style)
    {
		formMain.ModelBridge.NodeStyle.CopyFrom(style, false);
		pageCommandThree.Properties.ImageInfo.Image = style.CreateLegendBitmap();
		if (cmbNodeAttribute.SelectedIndex() == 0)
        {
			formMain.ModelBridge.NodeStyle.LowLabel = null;
		}
        else
        {
			formMain.ModelBridge.NodeStyle.LowLabel = cmbNodeAttribute.Text;
		}
		// Size scaling is disabled when the gradient comes from layer settings, and the stored
		// flag only stays on while the checkbox is both checked and enabled.
		chkNodeSize.Enabled = !style.UseLayerSettings;
		lblNodeThreshold.Enabled = style.IsTwoRange;
		txtNodeThreshold.Enabled = style.IsTwoRange;
		lblNodeUnits.Enabled = txtNodeThreshold.Enabled;
		formMain.ModelBridge.NodeStyle.UseSizeScaling = chkNodeSize.Checked && chkNodeSize.Enabled;
		barNodeGradient.Refresh();
	}

	private void ApplyLinkGradient(LayerStyle style)
    {
		formMain.ModelBridge.LinkStyle.CopyFrom(style, false);
		editShapeCommand.Properties.ImageInfo.Image = style.CreateLegendBitmap();
		UpdateLinkAttribute();
		chkLinkSize.Enabled = !style.UseLayerSettings;
		lblLinkThreshold.Enabled = style.IsTwoRange;
		txtLinkThreshold.Enabled = style.IsTwoRange;
		lblLinkUnits.Enabled = txtLinkThreshold.Enabled;
		formMain.ModelBridge.LinkStyle.UseSizeScaling = chkLinkSize.Checked && chkLinkSize.Enabled;
		barLinkGradient.Refresh();
	}

	/// <summary>
	/// Placeholder clears the label. Link fields 5 and 6 are stored as fields 2 and 4 with
	/// UseAbsoluteRange set; LoadLinkSettings reverses this mapping. Any other choice is stored
	/// as-is with the flag cleared.
	/// </summary>
	private void UpdateLinkAttribute()
    {
		if (cmbLinkAttribute.SelectedIndex() == 0)
        {
			formMain.ModelBridge.LinkStyle.LowLabel = null;
			return;
		}
		string text = cmbLinkAttribute.Text;
		if (text == MapControl.GetLinkFields()[5].DisplayName)
        {
			formMain.ModelBridge.LinkStyle.LowLabel = MapControl.GetLinkFields()[2].DisplayName;
			formMain.ModelBridge.LinkStyle.UseAbsoluteRange = true;
			return;
		}
		if (text == MapControl.GetLinkFields()[6].DisplayName)
        {
			formMain.ModelBridge.LinkStyle.LowLabel = MapControl.GetLinkFields()[4].DisplayName;
			formMain.ModelBridge.LinkStyle.UseAbsoluteRange = true;
			return;
		}
		formMain.ModelBridge.LinkStyle.LowLabel = text;
		formMain.ModelBridge.LinkStyle.UseAbsoluteRange = false;
	}

	private void ApplyDepthGradient(LayerStyle style)
    {
		// The depth label is fixed on the incoming style before copying, so the depth style always
		// gets this label whatever gradient was picked.
		style.LowLabel = AppConstants.ConnectionLabel;
		formMain.ModelBridge.DepthStyle.CopyFrom(style, false);
		zoomInCommand.Properties.ImageInfo.Image = style.CreateLegendBitmap();
		lblDepthThreshold.Enabled = style.IsTwoRange;
		txt2DThreshold.Enabled = style.IsTwoRange;
		lblDepthUnits.Enabled = style.IsTwoRange;
		bar2DDepth.Refresh();
	}

	private void ApplyVelocityGradient(LayerStyle style)
    {
		formMain.ModelBridge.VelocityStyle.CopyFrom(style, false);
		flagCommand.Properties.ImageInfo.Image = style.CreateLegendBitmap();
		lblVelocityThreshold.Enabled = style.IsTwoRange;
		txtVelocityThresh.Enabled = style.IsTwoRange;
		lblVelocityUnits.Enabled = style.IsTwoRange;
		bar2DVelocity.Refresh();
	}

	/// <summary>
	/// Saves, stores the hide-layers choice, records that Accept All closed the popup, refreshes
	/// animation layers if anything changed, and closes. It stays open only when SaveSettings
	/// returns false.
	/// </summary>
	private void btnAcceptAll_Click(object sender, EventArgs e)
    {
		if (!SaveSettings())
        {
			return;
		}
		formMain.ModelBridge.HideOtherLayers = chkHide.Checked;
		applyPressed = false;
		acceptedAll = true;
		if (settingsChanged)
        {
			formMain.Project.RefreshAnimationLayers();
		}
		popup?.Close();
	}

	private void btnApply_Click(object sender, EventArgs e)
    {
		// Without an Accept All button, Apply stays open when nothing is active or validation
		// fails. With one, only SaveSettings' own checks run, and the popup closes.
		if (!SaveSettings() && btnAcceptAll == null)
        {
			return;
		}
		formMain.ModelBridge.HideOtherLayers = chkHide.Checked;
		applyPressed = true;
		acceptedAll = false;
		if (settingsChanged)
        {
			formMain.Project.RefreshAnimationLayers();
		}
		popup?.Close();
	}

	/// <summary>
	/// Shared by all four attribute lists. It ignores changes during loading, then enables the
	/// scheme command, size checkbox and threshold controls for the list that changed and updates
	/// its units label. Threshold controls need both a real attribute and a two-range style.
	/// </summary>
	private void Attribute_SelectedIndexChanged(object sender, EventArgs e)
    {
		if (isLoading)
        {
			return;
		}
		settingsChanged = true;
		ItemGridControl combo = (ItemGridControl)sender;
		bool flag = combo.SelectedIndex() > 0;
		if (combo == cmbSubAttribute)
        {
			pageCommandTwo.Enabled = flag;
			txtSubThreshold.Enabled = flag && formMain.ModelBridge.SubcatchmentStyle.IsTwoRange;
			lblSubThreshold.Enabled = txtSubThreshold.Enabled;
			lblSubUnits.Enabled = txtSubThreshold.Enabled;
			if (combo.SelectedIndex() <= 0)
            {
				lblSubUnits.Text = null;
			}
            else
            {
				ShowUnits(lblSubUnits, AppConstants.OpenMenuLabel, combo.Text);
			}
			return;
		}
		if (combo == cmbNodeAttribute)
        {
			pageCommandThree.Enabled = flag;
			txtNodeThreshold.Enabled = flag && formMain.ModelBridge.NodeStyle.IsTwoRange;
			lblNodeThreshold.Enabled = txtNodeThreshold.Enabled;
			lblNodeUnits.Enabled = txtNodeThreshold.Enabled;
			chkNodeSize.Enabled = flag;
			if (combo.SelectedIndex() <= 0)
            {
				lblNodeUnits.Text = null;
			}
            else
            {
				ShowUnits(lblNodeUnits, AppConstants.SaveMenuLabel, combo.Text);
			}
			return;
		}
		if (combo == cmbLinkAttribute)
        {
			editShapeCommand.Enabled = flag;
			txtLinkThreshold.Enabled = flag && formMain.ModelBridge.LinkStyle.IsTwoRange;
			lblLinkThreshold.Enabled = txtLinkThreshold.Enabled;
			lblLinkUnits.Enabled = txtLinkThreshold.Enabled;
			chkLinkSize.Enabled = flag;
			if (combo.SelectedIndex() <= 0)
            {
				lblLinkUnits.Text = null;
			}
            else
            {
				ShowUnits(lblLinkUnits, AppConstants.PrintMenuTitle, combo.Text);
			}
			return;
		}
		if (combo == cmb2DAttribute)
        {
			lbl2D1.Enabled = flag;
			bar2DDepth.Enabled = flag;
			zoomInCommand.Enabled = flag;
			lblDepthThreshold.Enabled = flag && formMain.ModelBridge.DepthStyle.IsTwoRange;
			txt2DThreshold.Enabled = flag && formMain.ModelBridge.DepthStyle.IsTwoRange;
			lblDepthUnits.Enabled = flag && formMain.ModelBridge.DepthStyle.IsTwoRange;
			if (combo.SelectedIndex() <= 0)
            {
				lblDepthUnits.Text = null;
				return;
			}
			// Second 2D item: units come from a fixed type instead of the list text, matching
			// Load2DSettings.
			if (combo.SelectedIndex() == 2)
            {
				ShowUnits(lblDepthUnits, AppConstants.SaveMenuLabel, AppConstants.MessageTitleText);
				return;
			}
			ShowUnits(lblDepthUnits, AppConstants.SaveMenuLabel, combo.Text);
		}
	}

	/// <summary>
	/// Looks up the function for this category and type in the context's output file and shows its
	/// data units. The label is cleared when there is no output file, no function list or no match.
	/// </summary>
	private void ShowUnits(Label timeLabel, string category, string type)
    {
		PCSWMM.FileType fileType = formMain.GetContext().GetOutputFile();
		if (fileType != null && fileType.Fns != null)
        {
			if (fileType.TryFindFunction(category, type, out FunctionType functionType))
            {
				timeLabel.Text = functionType.DataUnits;
			}
            else
            {
				timeLabel.Text = null;
			}
		}
        else
        {
			timeLabel.Text = null;
		}
	}

	/// <summary>
	/// Shared change tracker for every threshold box; changes made while loading are not counted.
	/// </summary>
	private void txtLinkThreshold_TextChanged(object sender, EventArgs e)
    {
		if (!isLoading)
        {
			settingsChanged = true;
		}
	}

	/// <summary>
	/// Also attached to both size checkboxes, so it marks a change for any of those three controls.
	/// </summary>
	private void chkHide_CheckedChanged(object sender, EventArgs e)
    {
		if (!isLoading)
        {
			settingsChanged = true;
		}
	}

	private void btnClose_Click(object sender, EventArgs e)
    {
		ClosePopup();
	}

	/// <summary>
	/// Returns true without touching the chart for non-EPANET engines. Otherwise it rebuilds the
	/// chart's scenario and colour lists from the grid. Rows are taken when their include box is
	/// set or when they are the reference row. The reference row adds only a colour and updates the
	/// static referenceColor. Example: with scenario rows 0 and 2 checked and the reference in row
	/// 3, Scenarios holds rows 0 and 2 and Colors holds the colours of rows 0, 2 and 3.
	/// </summary>
	private bool SaveSourceTracingSettings(ref bool changed)
    {
		if (!formMain.IsEpanetEngine())
        {
			return true;
		}
		ScenarioChart chart = formMain.ModelBridge.SourceTracingChart;
		chart.IsEnabled = cmbLayers.SelectedIndex() > 0;
		chart.SetUseVisibleLayers(cmbLayers.SelectedIndex() == 1);
		if (cmbChartStyle.SelectedIndex() == 1)
        {
			chart.SetChartStyle(TGIS_ChartStyle.Bar);
		}
        else
        {
			chart.SetChartStyle(TGIS_ChartStyle.Pie);
		}
		chart.SetChartSize(BaseLayerProperties.GetChartSize(numChartSize));
		chart.SetCaption("100");
		chart.Scenarios.Clear();
		chart.Colors.Clear();
		for (int i = 0; i < grid.Rows.Count; i++)
        {
			if (AppHelpers.ToBoolOrFalse(grid.Rows[i].Cells[1].Value) || i == referenceRowIndex)
            {
				ProjectScenario scenario = (ProjectScenario)grid.Rows[i].Cells[3].Value;
				if (i == referenceRowIndex)
                {
					referenceColor = scenario.TabColor;
				}
                else
                {
					chart.Scenarios.Add(scenario);
				}
				chart.Colors.Add(ConversionExtensions.ToTatukColor(scenario.TabColor));
			}
		}
		// An enabled chart needs at least one real scenario besides the reference. Otherwise a
		// message is shown and false is returned, which makes SaveSettings fail.
		if (chart.IsEnabled && chart.Scenarios.Count == 0)
        {
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8138"), MessageBoxIcon.Hand);
			return false;
		}
		if (chart.IsEnabled)
        {
			changed = true;
			chart.RefreshScenarioSpec();
		}
        else
        {
			// A disabled chart has its render field and legend text cleared.
			chart.SetRenderField(null);
			chart.SetLegendText(null);
		}
		return true;
	}

	/// <summary>
	/// Mirror of SaveSourceTracingSettings: layer mode 1 or 2 when enabled and 0 otherwise, bar
	/// style at index 1 and anything else at 0, then the stored size and the grid selections.
	/// </summary>
	private void LoadSourceTracingSettings()
    {
		ScenarioChart chart = formMain.ModelBridge.SourceTracingChart;
		if (chart.IsEnabled)
        {
			if (chart.GetUseVisibleLayers())
            {
				cmbLayers.SelectedIndex(1);
			}
            else
            {
				cmbLayers.SelectedIndex(2);
			}
		}
        else
        {
			cmbLayers.SelectedIndex(NoneIndex);
		}
		if (chart.GetChartStyle() == TGIS_ChartStyle.Bar)
        {
			cmbChartStyle.SelectedIndex(1);
		}
        else
        {
			cmbChartStyle.SelectedIndex(NoneIndex);
		}
		BaseLayerProperties.SetChartSizeValue(numChartSize, chart.GetChartSize());
		AddReferenceRow();
	}

	/// <summary>
	/// Ticks every grid row whose scenario input path the chart already knows, then appends the
	/// reference row, which is always checked, after all scenario rows. It returns early without
	/// adding anything when the grid has no columns.
	/// </summary>
	private void AddReferenceRow()
    {
		if (grid.Columns.Count == 0)
        {
			return;
		}
		Dictionary<string, int> dictionary = formMain.ModelBridge.SourceTracingChart.BuildScenarioIndex();
		if (dictionary != null && dictionary.Count > 0)
        {
			for (int i = 0; i < grid.Rows.Count; i++)
            {
				ProjectScenario scenario = (ProjectScenario)grid.Rows[i].Cells[3].Value;
				if (dictionary.ContainsKey(scenario.InputPath))
                {
					grid.Rows[i].Cells[1].Value = true;
				}
			}
		}
		ProjectScenario reference = new ProjectScenario();
		reference.ChangeTabColor(referenceColor);
		reference.DisplayName = ScenarioChart.ScenarioFields[7].DisplayName;
		// The index is taken before the row is added, so it points at the new last row.
		referenceRowIndex = grid.Rows.Count;
		grid.Rows.Add();
		grid.Rows[referenceRowIndex].Cells[0].Value = reference.TabColor;
		grid.Rows[referenceRowIndex].Cells[2].Value = reference.DisplayName;
		grid.Rows[referenceRowIndex].Cells[3].Value = reference;
		grid.Rows[referenceRowIndex].Cells[1].Value = true;
	}

	/// <summary>
	/// Releases the designer component container before the base disposal runs.
	/// </summary>
	protected override void Dispose(bool disposing)
    {
		if (disposing && components != null)
        {
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds the designer layout with fixed coordinates. The constructor, ConfigureForEpanet,
	/// Remove2DSection and AdjustFloodSection treat these as the baseline and shift controls from
	/// there, so moving a control here changes every later offset.
	/// </summary>
	private void InitializeComponent()
    {
		this.btnApply = new Nevron.UI.WinForm.Controls.NButton();
		this.txtSubThreshold = new CaptionTextBox();
		this.lblSubThreshold = new System.Windows.Forms.Label();
		this.barSubGradient = new StyledToolbar();
		this.pageCommandTwo = new Nevron.UI.WinForm.Controls.NCommand();
		this.chkNodeSize = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.label2 = new System.Windows.Forms.Label();
		this.lblSubTS = new System.Windows.Forms.Label();
		this.cmbSubAttribute = new ItemGridControl();
		this.lblNodeTS = new System.Windows.Forms.Label();
		this.txtNodeThreshold = new CaptionTextBox();
		this.cmbNodeAttribute = new ItemGridControl();
		this.label4 = new System.Windows.Forms.Label();
		this.lblNodeThreshold = new System.Windows.Forms.Label();
		this.barNodeGradient = new StyledToolbar();
		this.pageCommandThree = new Nevron.UI.WinForm.Controls.NCommand();
		this.lblLinkTS = new System.Windows.Forms.Label();
		this.txtLinkThreshold = new CaptionTextBox();
		this.cmbLinkAttribute = new ItemGridControl();
		this.chkLinkSize = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.label7 = new System.Windows.Forms.Label();
		this.lblLinkThreshold = new System.Windows.Forms.Label();
		this.barLinkGradient = new StyledToolbar();
		this.editShapeCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.chkHide = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.expNode = new Nevron.UI.WinForm.Controls.NExpander();
		this.pnlNode = new Nevron.UI.WinForm.Controls.NUIPanel();
		this.lblNodeUnits = new System.Windows.Forms.Label();
		this.expSub = new Nevron.UI.WinForm.Controls.NExpander();
		this.pnlSubcatchment = new Nevron.UI.WinForm.Controls.NUIPanel();
		this.lblSubUnits = new System.Windows.Forms.Label();
		this.expLink = new Nevron.UI.WinForm.Controls.NExpander();
		this.pnlLink = new Nevron.UI.WinForm.Controls.NUIPanel();
		this.lblLinkUnits = new System.Windows.Forms.Label();
		this.expFlooding = new Nevron.UI.WinForm.Controls.NExpander();
		this.pnlFlood = new Nevron.UI.WinForm.Controls.NUIPanel();
		this.chkAnimateFVA = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.chkFlooding = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.exp2D = new Nevron.UI.WinForm.Controls.NExpander();
		this.pnl2D = new Nevron.UI.WinForm.Controls.NUIPanel();
		this.lbl2D = new System.Windows.Forms.Label();
		this.lblVelocityUnits = new System.Windows.Forms.Label();
		this.cmb2DAttribute = new ItemGridControl();
		this.txtVelocityThresh = new CaptionTextBox();
		this.lblVelocityThreshold = new System.Windows.Forms.Label();
		this.barSize = new ClickJumpTrackBar();
		this.lbl2Dsize = new System.Windows.Forms.Label();
		this.lblDepthUnits = new System.Windows.Forms.Label();
		this.lbl2D2 = new System.Windows.Forms.Label();
		this.txt2DThreshold = new CaptionTextBox();
		this.bar2DVelocity = new StyledToolbar();
		this.flagCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.lblDepthThreshold = new System.Windows.Forms.Label();
		this.lbl2D1 = new System.Windows.Forms.Label();
		this.bar2DDepth = new StyledToolbar();
		this.zoomInCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.chkShowVelocity = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
		this.expSourceTracing = new Nevron.UI.WinForm.Controls.NExpander();
		this.nuiPanel1 = new Nevron.UI.WinForm.Controls.NUIPanel();
		this.lblChartScenarios = new System.Windows.Forms.Label();
		this.grid = new ScrollableDataGridView();
		this.lblChartSize = new System.Windows.Forms.Label();
		this.numChartSize = new SkinnedUpDown();
		this.cmbChartStyle = new ItemGridControl();
		this.lblChartType = new System.Windows.Forms.Label();
		this.lblLayers = new System.Windows.Forms.Label();
		this.cmbLayers = new ItemGridControl();
		((System.ComponentModel.ISupportInitialize)(this.expNode)).BeginInit();
		this.expNode.SuspendLayout();
		this.pnlNode.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.expSub)).BeginInit();
		this.expSub.SuspendLayout();
		this.pnlSubcatchment.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.expLink)).BeginInit();
		this.expLink.SuspendLayout();
		this.pnlLink.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.expFlooding)).BeginInit();
		this.expFlooding.SuspendLayout();
		this.pnlFlood.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.exp2D)).BeginInit();
		this.exp2D.SuspendLayout();
		this.pnl2D.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.barSize)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.expSourceTracing)).BeginInit();
		this.expSourceTracing.SuspendLayout();
		this.nuiPanel1.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.numChartSize)).BeginInit();
		base.SuspendLayout();
		btnApply.Location = new System.Drawing.Point(277, 610);
		btnApply.Name = "btnApply";
		btnApply.Size = new System.Drawing.Size(75, 23);
		btnApply.TabIndex = 21;
		btnApply.Text = "&Apply";
		btnApply.UseVisualStyleBackColor = false;
		btnApply.Click += new System.EventHandler(btnApply_Click);
		txtSubThreshold.Caption = null;
		txtSubThreshold.SetPasteFilterEnabled(false);
		txtSubThreshold.Location = new System.Drawing.Point(329, 35);
		txtSubThreshold.Name = "txtSubThreshold";
		txtSubThreshold.Size = new System.Drawing.Size(51, 18);
		txtSubThreshold.TabIndex = 3;
		txtSubThreshold.TextChanged += new System.EventHandler(txtLinkThreshold_TextChanged);
		lblSubThreshold.AutoSize = true;
		lblSubThreshold.BackColor = System.Drawing.Color.Transparent;
		lblSubThreshold.Location = new System.Drawing.Point(266, 37);
		lblSubThreshold.Name = "lblSubThreshold";
		lblSubThreshold.Size = new System.Drawing.Size(57, 13);
		lblSubThreshold.TabIndex = 139;
		lblSubThreshold.Text = "Threshold:";
		barSubGradient.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Control;
		barSubGradient.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[1]
		{
			pageCommandTwo
		});
		barSubGradient.CommandSize = new System.Drawing.Size(168, 21);
		barSubGradient.HasGripper = false;
		barSubGradient.ImageSize = new System.Drawing.Size(150, 16);
		barSubGradient.Location = new System.Drawing.Point(77, 32);
		barSubGradient.Name = "barSubGradient";
		barSubGradient.Size = new System.Drawing.Size(174, 27);
		barSubGradient.Text = "nToolbar1";
		pageCommandTwo.Properties.ShowArrowStyle = Nevron.UI.WinForm.Controls.ShowArrowStyle.OnHover;
		chkNodeSize.ButtonProperties.BorderOffset = 2;
		chkNodeSize.Location = new System.Drawing.Point(269, 8);
		chkNodeSize.Name = "chkNodeSize";
		chkNodeSize.Size = new System.Drawing.Size(125, 17);
		chkNodeSize.TabIndex = 6;
		chkNodeSize.Text = "Adjust size";
		chkNodeSize.CheckedChanged += new System.EventHandler(chkHide_CheckedChanged);
		label2.AutoSize = true;
		label2.BackColor = System.Drawing.Color.Transparent;
		label2.Location = new System.Drawing.Point(3, 37);
		label2.Name = "label2";
		label2.Size = new System.Drawing.Size(49, 13);
		label2.TabIndex = 125;
		label2.Text = "Scheme:";
		lblSubTS.AutoSize = true;
		lblSubTS.BackColor = System.Drawing.Color.Transparent;
		lblSubTS.Location = new System.Drawing.Point(3, 8);
		lblSubTS.Name = "lblSubTS";
		lblSubTS.Size = new System.Drawing.Size(63, 13);
		lblSubTS.TabIndex = 123;
		lblSubTS.Text = "Time series:";
		cmbSubAttribute.IsHighlighted(false);
		cmbSubAttribute.HighlightColor(System.Drawing.Color.White);
		cmbSubAttribute.Caption(null);
		cmbSubAttribute.PopupWidth(160);
		cmbSubAttribute.IsActive(true);
		cmbSubAttribute.Location = new System.Drawing.Point(93, 6);
		cmbSubAttribute.Name = "cmbSubAttribute";
		cmbSubAttribute.Size = new System.Drawing.Size(160, 21);
		cmbSubAttribute.TabIndex = 2;
		cmbSubAttribute.SelectedIndexChanged(Attribute_SelectedIndexChanged);
		lblNodeTS.AutoSize = true;
		lblNodeTS.BackColor = System.Drawing.Color.Transparent;
		lblNodeTS.Location = new System.Drawing.Point(3, 8);
		lblNodeTS.Name = "lblNodeTS";
		lblNodeTS.Size = new System.Drawing.Size(63, 13);
		lblNodeTS.TabIndex = 123;
		lblNodeTS.Text = "Time series:";
		txtNodeThreshold.Caption = null;
		txtNodeThreshold.SetPasteFilterEnabled(false);
		txtNodeThreshold.Location = new System.Drawing.Point(329, 35);
		txtNodeThreshold.Name = "txtNodeThreshold";
		txtNodeThreshold.Size = new System.Drawing.Size(51, 18);
		txtNodeThreshold.TabIndex = 7;
		txtNodeThreshold.TextChanged += new System.EventHandler(txtLinkThreshold_TextChanged);
		cmbNodeAttribute.IsHighlighted(false);
		cmbNodeAttribute.HighlightColor(System.Drawing.Color.White);
		cmbNodeAttribute.Caption(null);
		cmbNodeAttribute.PopupWidth(160);
		cmbNodeAttribute.IsActive(true);
		cmbNodeAttribute.Location = new System.Drawing.Point(93, 6);
		cmbNodeAttribute.Name = "cmbNodeAttribute";
		cmbNodeAttribute.Size = new System.Drawing.Size(160, 21);
		cmbNodeAttribute.TabIndex = 5;
		cmbNodeAttribute.SelectedIndexChanged(Attribute_SelectedIndexChanged);
		label4.AutoSize = true;
		label4.BackColor = System.Drawing.Color.Transparent;
		label4.Location = new System.Drawing.Point(3, 37);
		label4.Name = "label4";
		label4.Size = new System.Drawing.Size(49, 13);
		label4.TabIndex = 125;
		label4.Text = "Scheme:";
		lblNodeThreshold.AutoSize = true;
		lblNodeThreshold.BackColor = System.Drawing.Color.Transparent;
		lblNodeThreshold.Location = new System.Drawing.Point(266, 37);
		lblNodeThreshold.Name = "lblNodeThreshold";
		lblNodeThreshold.Size = new System.Drawing.Size(57, 13);
		lblNodeThreshold.TabIndex = 139;
		lblNodeThreshold.Text = "Threshold:";
		barNodeGradient.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Control;
		barNodeGradient.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[1]
		{
			pageCommandThree
		});
		barNodeGradient.CommandSize = new System.Drawing.Size(168, 21);
		barNodeGradient.HasGripper = false;
		barNodeGradient.ImageSize = new System.Drawing.Size(150, 16);
		barNodeGradient.Location = new System.Drawing.Point(77, 32);
		barNodeGradient.Name = "barNodeGradient";
		barNodeGradient.Size = new System.Drawing.Size(174, 27);
		barNodeGradient.Text = "nToolbar1";
		pageCommandThree.Properties.ShowArrowStyle = Nevron.UI.WinForm.Controls.ShowArrowStyle.OnHover;
		lblLinkTS.AutoSize = true;
		lblLinkTS.BackColor = System.Drawing.Color.Transparent;
		lblLinkTS.Location = new System.Drawing.Point(3, 8);
		lblLinkTS.Name = "lblLinkTS";
		lblLinkTS.Size = new System.Drawing.Size(63, 13);
		lblLinkTS.TabIndex = 123;
		lblLinkTS.Text = "Time series:";
		txtLinkThreshold.Caption = null;
		txtLinkThreshold.SetPasteFilterEnabled(false);
		txtLinkThreshold.Location = new System.Drawing.Point(329, 35);
		txtLinkThreshold.Name = "txtLinkThreshold";
		txtLinkThreshold.Size = new System.Drawing.Size(51, 18);
		txtLinkThreshold.TabIndex = 11;
		txtLinkThreshold.TextChanged += new System.EventHandler(txtLinkThreshold_TextChanged);
		cmbLinkAttribute.IsHighlighted(false);
		cmbLinkAttribute.HighlightColor(System.Drawing.Color.White);
		cmbLinkAttribute.Caption(null);
		cmbLinkAttribute.PopupWidth(160);
		cmbLinkAttribute.IsActive(true);
		cmbLinkAttribute.Location = new System.Drawing.Point(93, 6);
		cmbLinkAttribute.Name = "cmbLinkAttribute";
		cmbLinkAttribute.Size = new System.Drawing.Size(160, 21);
		cmbLinkAttribute.TabIndex = 9;
		cmbLinkAttribute.SelectedIndexChanged(Attribute_SelectedIndexChanged);
		chkLinkSize.ButtonProperties.BorderOffset = 2;
		chkLinkSize.Location = new System.Drawing.Point(269, 8);
		chkLinkSize.Name = "chkLinkSize";
		chkLinkSize.Size = new System.Drawing.Size(125, 17);
		chkLinkSize.TabIndex = 10;
		chkLinkSize.Text = "Adjust size";
		chkLinkSize.CheckedChanged += new System.EventHandler(chkHide_CheckedChanged);
		label7.AutoSize = true;
		label7.BackColor = System.Drawing.Color.Transparent;
		label7.Location = new System.Drawing.Point(3, 37);
		label7.Name = "label7";
		label7.Size = new System.Drawing.Size(49, 13);
		label7.TabIndex = 125;
		label7.Text = "Scheme:";
		lblLinkThreshold.AutoSize = true;
		lblLinkThreshold.BackColor = System.Drawing.Color.Transparent;
		lblLinkThreshold.Location = new System.Drawing.Point(266, 37);
		lblLinkThreshold.Name = "lblLinkThreshold";
		lblLinkThreshold.Size = new System.Drawing.Size(57, 13);
		lblLinkThreshold.TabIndex = 139;
		lblLinkThreshold.Text = "Threshold:";
		barLinkGradient.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Control;
		barLinkGradient.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[1]
		{
			editShapeCommand
		});
		barLinkGradient.CommandSize = new System.Drawing.Size(168, 21);
		barLinkGradient.HasGripper = false;
		barLinkGradient.ImageSize = new System.Drawing.Size(150, 16);
		barLinkGradient.Location = new System.Drawing.Point(77, 32);
		barLinkGradient.Name = "barLinkGradient";
		barLinkGradient.Size = new System.Drawing.Size(174, 27);
		barLinkGradient.Text = "nToolbar2";
		editShapeCommand.Properties.ShowArrowStyle = Nevron.UI.WinForm.Controls.ShowArrowStyle.OnHover;
		chkHide.ButtonProperties.BorderOffset = 2;
		chkHide.Location = new System.Drawing.Point(10, 582);
		chkHide.Name = "chkHide";
		chkHide.Size = new System.Drawing.Size(244, 19);
		chkHide.TabIndex = 20;
		chkHide.Text = "Hide non-SWMM5 layers";
		chkHide.CheckedChanged += new System.EventHandler(chkHide_CheckedChanged);
		expNode.Animate = false;
		expNode.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
		expNode.Controls.Add(pnlNode);
		expNode.Location = new System.Drawing.Point(4, 124);
		expNode.Margin = new System.Windows.Forms.Padding(0);
		expNode.Name = "expNode";
		expNode.Size = new System.Drawing.Size(429, 91);
		expNode.TabIndex = 4;
		expNode.Text = "Nodes";
		pnlNode.Controls.Add(lblNodeUnits);
		pnlNode.Controls.Add(lblNodeTS);
		pnlNode.Controls.Add(label4);
		pnlNode.Controls.Add(chkNodeSize);
		pnlNode.Controls.Add(lblNodeThreshold);
		pnlNode.Controls.Add(txtNodeThreshold);
		pnlNode.Controls.Add(cmbNodeAttribute);
		pnlNode.Controls.Add(barNodeGradient);
		pnlNode.Dock = System.Windows.Forms.DockStyle.Fill;
		pnlNode.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.GradientRadial;
		pnlNode.Location = new System.Drawing.Point(0, 24);
		pnlNode.Name = "pnlNode";
		pnlNode.Size = new System.Drawing.Size(429, 67);
		pnlNode.TabIndex = 0;
		pnlNode.Text = "nuiPanel2";
		pnlNode.UseCustomScrollBars = true;
		lblNodeUnits.AutoSize = true;
		lblNodeUnits.BackColor = System.Drawing.Color.Transparent;
		lblNodeUnits.Location = new System.Drawing.Point(386, 37);
		lblNodeUnits.Name = "lblNodeUnits";
		lblNodeUnits.Size = new System.Drawing.Size(57, 13);
		lblNodeUnits.TabIndex = 141;
		lblNodeUnits.Text = "Threshold:";
		expSub.Animate = false;
		expSub.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
		expSub.Controls.Add(pnlSubcatchment);
		expSub.Location = new System.Drawing.Point(4, 28);
		expSub.Name = "expSub";
		expSub.Size = new System.Drawing.Size(429, 91);
		expSub.TabIndex = 1;
		expSub.Text = "Subcatchments";
		pnlSubcatchment.Controls.Add(lblSubUnits);
		pnlSubcatchment.Controls.Add(lblSubTS);
		pnlSubcatchment.Controls.Add(label2);
		pnlSubcatchment.Controls.Add(txtSubThreshold);
		pnlSubcatchment.Controls.Add(lblSubThreshold);
		pnlSubcatchment.Controls.Add(cmbSubAttribute);
		pnlSubcatchment.Controls.Add(barSubGradient);
		pnlSubcatchment.Dock = System.Windows.Forms.DockStyle.Fill;
		pnlSubcatchment.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.GradientRadial;
		pnlSubcatchment.Location = new System.Drawing.Point(0, 24);
		pnlSubcatchment.Name = "pnlSubcatchment";
		pnlSubcatchment.Size = new System.Drawing.Size(429, 67);
		pnlSubcatchment.TabIndex = 0;
		pnlSubcatchment.Text = "nuiPanel1";
		pnlSubcatchment.UseCustomScrollBars = true;
		lblSubUnits.AutoSize = true;
		lblSubUnits.BackColor = System.Drawing.Color.Transparent;
		lblSubUnits.Location = new System.Drawing.Point(386, 37);
		lblSubUnits.Name = "lblSubUnits";
		lblSubUnits.Size = new System.Drawing.Size(57, 13);
		lblSubUnits.TabIndex = 141;
		lblSubUnits.Text = "Threshold:";
		expLink.Animate = false;
		expLink.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
		expLink.Controls.Add(pnlLink);
		expLink.Location = new System.Drawing.Point(4, 220);
		expLink.Name = "expLink";
		expLink.Size = new System.Drawing.Size(429, 91);
		expLink.TabIndex = 8;
		expLink.Text = "Links";
		pnlLink.Controls.Add(lblLinkUnits);
		pnlLink.Controls.Add(lblLinkTS);
		pnlLink.Controls.Add(txtLinkThreshold);
		pnlLink.Controls.Add(label7);
		pnlLink.Controls.Add(barLinkGradient);
		pnlLink.Controls.Add(chkLinkSize);
		pnlLink.Controls.Add(cmbLinkAttribute);
		pnlLink.Controls.Add(lblLinkThreshold);
		pnlLink.Dock = System.Windows.Forms.DockStyle.Fill;
		pnlLink.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.GradientRadial;
		pnlLink.Location = new System.Drawing.Point(0, 24);
		pnlLink.Name = "pnlLink";
		pnlLink.Size = new System.Drawing.Size(429, 67);
		pnlLink.TabIndex = 1;
		pnlLink.Text = "nuiPanel3";
		pnlLink.UseCustomScrollBars = true;
		lblLinkUnits.AutoSize = true;
		lblLinkUnits.BackColor = System.Drawing.Color.Transparent;
		lblLinkUnits.Location = new System.Drawing.Point(386, 37);
		lblLinkUnits.Name = "lblLinkUnits";
		lblLinkUnits.Size = new System.Drawing.Size(57, 13);
		lblLinkUnits.TabIndex = 140;
		lblLinkUnits.Text = "Threshold:";
		expFlooding.Animate = false;
		expFlooding.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
		expFlooding.Controls.Add(pnlFlood);
		expFlooding.Location = new System.Drawing.Point(4, 491);
		expFlooding.Name = "expFlooding";
		expFlooding.Size = new System.Drawing.Size(429, 80);
		expFlooding.TabIndex = 17;
		expFlooding.Text = "Flood Inundation";
		pnlFlood.Controls.Add(chkAnimateFVA);
		pnlFlood.Controls.Add(chkFlooding);
		pnlFlood.Dock = System.Windows.Forms.DockStyle.Fill;
		pnlFlood.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.GradientRadial;
		pnlFlood.Location = new System.Drawing.Point(0, 24);
		pnlFlood.Name = "pnlFlood";
		pnlFlood.Size = new System.Drawing.Size(429, 56);
		pnlFlood.TabIndex = 1;
		pnlFlood.Text = "nuiPanel4";
		pnlFlood.UseCustomScrollBars = true;
		chkAnimateFVA.ButtonProperties.BorderOffset = 2;
		chkAnimateFVA.Location = new System.Drawing.Point(6, 28);
		chkAnimateFVA.Name = "chkAnimateFVA";
		chkAnimateFVA.Size = new System.Drawing.Size(210, 19);
		chkAnimateFVA.TabIndex = 19;
		chkAnimateFVA.Text = "Animate flood vulnerable structures";
		chkFlooding.ButtonProperties.BorderOffset = 2;
		chkFlooding.Location = new System.Drawing.Point(6, 3);
		chkFlooding.Name = "chkFlooding";
		chkFlooding.Size = new System.Drawing.Size(210, 19);
		chkFlooding.TabIndex = 18;
		chkFlooding.Text = "Animate flooding";
		exp2D.Animate = false;
		exp2D.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
		exp2D.Controls.Add(pnl2D);
		exp2D.Location = new System.Drawing.Point(4, 317);
		exp2D.Name = "exp2D";
		exp2D.Size = new System.Drawing.Size(429, 168);
		exp2D.TabIndex = 12;
		exp2D.Text = "2D";
		pnl2D.Controls.Add(lbl2D);
		pnl2D.Controls.Add(lblVelocityUnits);
		pnl2D.Controls.Add(cmb2DAttribute);
		pnl2D.Controls.Add(txtVelocityThresh);
		pnl2D.Controls.Add(lblVelocityThreshold);
		pnl2D.Controls.Add(barSize);
		pnl2D.Controls.Add(lbl2Dsize);
		pnl2D.Controls.Add(lblDepthUnits);
		pnl2D.Controls.Add(lbl2D2);
		pnl2D.Controls.Add(txt2DThreshold);
		pnl2D.Controls.Add(bar2DVelocity);
		pnl2D.Controls.Add(lblDepthThreshold);
		pnl2D.Controls.Add(lbl2D1);
		pnl2D.Controls.Add(bar2DDepth);
		pnl2D.Controls.Add(chkShowVelocity);
		pnl2D.Dock = System.Windows.Forms.DockStyle.Fill;
		pnl2D.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.GradientRadial;
		pnl2D.Location = new System.Drawing.Point(0, 24);
		pnl2D.Name = "pnl2D";
		pnl2D.Size = new System.Drawing.Size(429, 144);
		pnl2D.TabIndex = 1;
		pnl2D.Text = "nuiPanel5";
		pnl2D.UseCustomScrollBars = true;
		lbl2D.AutoSize = true;
		lbl2D.BackColor = System.Drawing.Color.Transparent;
		lbl2D.Location = new System.Drawing.Point(3, 8);
		lbl2D.Name = "lbl2D";
		lbl2D.Size = new System.Drawing.Size(63, 13);
		lbl2D.TabIndex = 144;
		lbl2D.Text = "Time series:";
		lblVelocityUnits.AutoSize = true;
		lblVelocityUnits.BackColor = System.Drawing.Color.Transparent;
		lblVelocityUnits.Location = new System.Drawing.Point(386, 88);
		lblVelocityUnits.Name = "lblVelocityUnits";
		lblVelocityUnits.Size = new System.Drawing.Size(57, 13);
		lblVelocityUnits.TabIndex = 152;
		lblVelocityUnits.Text = "Threshold:";
		cmb2DAttribute.IsHighlighted(false);
		cmb2DAttribute.HighlightColor(System.Drawing.Color.White);
		cmb2DAttribute.Caption(null);
		cmb2DAttribute.PopupWidth(160);
		cmb2DAttribute.IsActive(true);
		cmb2DAttribute.Location = new System.Drawing.Point(93, 6);
		cmb2DAttribute.Name = "cmb2DAttribute";
		cmb2DAttribute.Size = new System.Drawing.Size(160, 21);
		cmb2DAttribute.TabIndex = 143;
		cmb2DAttribute.SelectedIndexChanged(Attribute_SelectedIndexChanged);
		txtVelocityThresh.Caption = null;
		txtVelocityThresh.SetPasteFilterEnabled(false);
		txtVelocityThresh.Location = new System.Drawing.Point(329, 86);
		txtVelocityThresh.Name = "txtVelocityThresh";
		txtVelocityThresh.Size = new System.Drawing.Size(51, 18);
		txtVelocityThresh.TabIndex = 16;
		lblVelocityThreshold.AutoSize = true;
		lblVelocityThreshold.BackColor = System.Drawing.Color.Transparent;
		lblVelocityThreshold.Location = new System.Drawing.Point(266, 88);
		lblVelocityThreshold.Name = "lblVelocityThreshold";
		lblVelocityThreshold.Size = new System.Drawing.Size(57, 13);
		lblVelocityThreshold.TabIndex = 151;
		lblVelocityThreshold.Text = "Threshold:";
		barSize.Location = new System.Drawing.Point(77, 112);
		barSize.Name = "barSize";
		barSize.Size = new System.Drawing.Size(174, 27);
		barSize.TabIndex = 149;
		barSize.TabStop = false;
		barSize.Text = "nTrackBar1";
		barSize.TrackBarElement.ThumbSize = new Nevron.GraphicsCore.NSize(8, 16);
		barSize.TrackBarElement.TickInfo = new Nevron.UI.NTickInfo(3, 1, System.Windows.Forms.TickStyle.None);
		lbl2Dsize.AutoSize = true;
		lbl2Dsize.BackColor = System.Drawing.Color.Transparent;
		lbl2Dsize.Location = new System.Drawing.Point(36, 117);
		lbl2Dsize.Name = "lbl2Dsize";
		lbl2Dsize.Size = new System.Drawing.Size(30, 13);
		lbl2Dsize.TabIndex = 142;
		lbl2Dsize.Text = "Size:";
		lblDepthUnits.AutoSize = true;
		lblDepthUnits.BackColor = System.Drawing.Color.Transparent;
		lblDepthUnits.Location = new System.Drawing.Point(386, 37);
		lblDepthUnits.Name = "lblDepthUnits";
		lblDepthUnits.Size = new System.Drawing.Size(57, 13);
		lblDepthUnits.TabIndex = 144;
		lblDepthUnits.Text = "Threshold:";
		lbl2D2.AutoSize = true;
		lbl2D2.BackColor = System.Drawing.Color.Transparent;
		lbl2D2.Location = new System.Drawing.Point(17, 88);
		lbl2D2.Name = "lbl2D2";
		lbl2D2.Size = new System.Drawing.Size(49, 13);
		lbl2D2.TabIndex = 146;
		lbl2D2.Text = "Scheme:";
		txt2DThreshold.Caption = null;
		txt2DThreshold.SetPasteFilterEnabled(false);
		txt2DThreshold.Location = new System.Drawing.Point(329, 35);
		txt2DThreshold.Name = "txt2DThreshold";
		txt2DThreshold.Size = new System.Drawing.Size(51, 18);
		txt2DThreshold.TabIndex = 14;
		bar2DVelocity.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Control;
		bar2DVelocity.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[1]
		{
			flagCommand
		});
		bar2DVelocity.CommandSize = new System.Drawing.Size(168, 21);
		bar2DVelocity.HasGripper = false;
		bar2DVelocity.ImageSize = new System.Drawing.Size(150, 16);
		bar2DVelocity.Location = new System.Drawing.Point(77, 83);
		bar2DVelocity.Name = "bar2DVelocity";
		bar2DVelocity.Size = new System.Drawing.Size(174, 27);
		bar2DVelocity.Text = "nToolbar2";
		flagCommand.Properties.ShowArrowStyle = Nevron.UI.WinForm.Controls.ShowArrowStyle.OnHover;
		lblDepthThreshold.AutoSize = true;
		lblDepthThreshold.BackColor = System.Drawing.Color.Transparent;
		lblDepthThreshold.Location = new System.Drawing.Point(266, 37);
		lblDepthThreshold.Name = "lblDepthThreshold";
		lblDepthThreshold.Size = new System.Drawing.Size(57, 13);
		lblDepthThreshold.TabIndex = 143;
		lblDepthThreshold.Text = "Threshold:";
		lbl2D1.AutoSize = true;
		lbl2D1.BackColor = System.Drawing.Color.Transparent;
		lbl2D1.Location = new System.Drawing.Point(17, 37);
		lbl2D1.Name = "lbl2D1";
		lbl2D1.Size = new System.Drawing.Size(49, 13);
		lbl2D1.TabIndex = 143;
		lbl2D1.Text = "Scheme:";
		bar2DDepth.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Control;
		bar2DDepth.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[1]
		{
			zoomInCommand
		});
		bar2DDepth.CommandSize = new System.Drawing.Size(168, 21);
		bar2DDepth.HasGripper = false;
		bar2DDepth.ImageSize = new System.Drawing.Size(150, 16);
		bar2DDepth.Location = new System.Drawing.Point(77, 32);
		bar2DDepth.Name = "bar2DDepth";
		bar2DDepth.Size = new System.Drawing.Size(174, 27);
		bar2DDepth.Text = "nToolbar2";
		zoomInCommand.Properties.ShowArrowStyle = Nevron.UI.WinForm.Controls.ShowArrowStyle.OnHover;
		chkShowVelocity.ButtonProperties.BorderOffset = 2;
		chkShowVelocity.Location = new System.Drawing.Point(6, 61);
		chkShowVelocity.Name = "chkShowVelocity";
		chkShowVelocity.Size = new System.Drawing.Size(104, 19);
		chkShowVelocity.TabIndex = 15;
		chkShowVelocity.Text = "Velocity vectors";
		btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnClose.Location = new System.Drawing.Point(358, 610);
		btnClose.Name = "btnClose";
		btnClose.Size = new System.Drawing.Size(75, 23);
		btnClose.TabIndex = 22;
		btnClose.Text = "&Close";
		btnClose.UseVisualStyleBackColor = false;
		btnClose.Click += new System.EventHandler(btnClose_Click);
		expSourceTracing.Animate = false;
		expSourceTracing.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
		expSourceTracing.Controls.Add(nuiPanel1);
		expSourceTracing.Location = new System.Drawing.Point(494, 121);
		expSourceTracing.Name = "expSourceTracing";
		expSourceTracing.Size = new System.Drawing.Size(429, 303);
		expSourceTracing.TabIndex = 13;
		expSourceTracing.Text = "Source Tracing";
		nuiPanel1.Controls.Add(lblChartScenarios);
		nuiPanel1.Controls.Add(grid);
		nuiPanel1.Controls.Add(lblChartSize);
		nuiPanel1.Controls.Add(numChartSize);
		nuiPanel1.Controls.Add(cmbChartStyle);
		nuiPanel1.Controls.Add(lblChartType);
		nuiPanel1.Controls.Add(lblLayers);
		nuiPanel1.Controls.Add(cmbLayers);
		nuiPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
		nuiPanel1.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.GradientRadial;
		nuiPanel1.Location = new System.Drawing.Point(0, 24);
		nuiPanel1.Name = "nuiPanel1";
		nuiPanel1.Size = new System.Drawing.Size(429, 279);
		nuiPanel1.TabIndex = 1;
		nuiPanel1.Text = "nuiPanel5";
		nuiPanel1.UseCustomScrollBars = true;
		lblChartScenarios.AutoSize = true;
		lblChartScenarios.BackColor = System.Drawing.Color.Transparent;
		lblChartScenarios.Location = new System.Drawing.Point(3, 66);
		lblChartScenarios.Name = "lblChartScenarios";
		lblChartScenarios.Size = new System.Drawing.Size(49, 13);
		lblChartScenarios.TabIndex = 174;
		lblChartScenarios.Text = "Attribute:";
		grid.Location = new System.Drawing.Point(69, 69);
		grid.Name = "grid";
		grid.Size = new System.Drawing.Size(337, 204);
		grid.TabIndex = 173;
		lblChartSize.AutoSize = true;
		lblChartSize.BackColor = System.Drawing.Color.Transparent;
		lblChartSize.Location = new System.Drawing.Point(3, 37);
		lblChartSize.Name = "lblChartSize";
		lblChartSize.Size = new System.Drawing.Size(30, 13);
		lblChartSize.TabIndex = 170;
		lblChartSize.Text = "Size:";
		numChartSize.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
		numChartSize.BorderStyle = System.Windows.Forms.BorderStyle.None;
		numChartSize.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
		numChartSize.Location = new System.Drawing.Point(117, 32);
		numChartSize.Name = "numChartSize";
		numChartSize.Size = new System.Drawing.Size(49, 20);
		numChartSize.TabIndex = 169;
		cmbChartStyle.Location = new System.Drawing.Point(288, 6);
		cmbChartStyle.Name = "cmbChartStyle";
		cmbChartStyle.Size = new System.Drawing.Size(118, 21);
		cmbChartStyle.TabIndex = 159;
		cmbChartStyle.Text = "&Save...";
		lblChartType.AutoSize = true;
		lblChartType.BackColor = System.Drawing.Color.Transparent;
		lblChartType.Location = new System.Drawing.Point(220, 8);
		lblChartType.Name = "lblChartType";
		lblChartType.Size = new System.Drawing.Size(62, 13);
		lblChartType.TabIndex = 158;
		lblChartType.Text = "Graph type:";
		lblLayers.AutoSize = true;
		lblLayers.BackColor = System.Drawing.Color.Transparent;
		lblLayers.Location = new System.Drawing.Point(3, 8);
		lblLayers.Name = "lblLayers";
		lblLayers.Size = new System.Drawing.Size(38, 13);
		lblLayers.TabIndex = 144;
		lblLayers.Text = "Layers";
		cmbLayers.IsHighlighted(false);
		cmbLayers.HighlightColor(System.Drawing.Color.White);
		cmbLayers.Caption(null);
		cmbLayers.PopupWidth(118);
		cmbLayers.IsActive(true);
		cmbLayers.Location = new System.Drawing.Point(69, 6);
		cmbLayers.Name = "cmbLayers";
		cmbLayers.Size = new System.Drawing.Size(118, 21);
		cmbLayers.TabIndex = 143;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(expSourceTracing);
		base.Controls.Add(btnClose);
		base.Controls.Add(exp2D);
		base.Controls.Add(expFlooding);
		base.Controls.Add(expSub);
		base.Controls.Add(expLink);
		base.Controls.Add(btnApply);
		base.Controls.Add(chkHide);
		base.Controls.Add(expNode);
		base.Name = "FormAnimateProperties";
		base.Size = new System.Drawing.Size(1019, 637);
		base.Load += new System.EventHandler(FormAnimateProperties_Load);
		base.Controls.SetChildIndex(expNode, 0);
		base.Controls.SetChildIndex(chkHide, 0);
		base.Controls.SetChildIndex(btnApply, 0);
		base.Controls.SetChildIndex(expLink, 0);
		base.Controls.SetChildIndex(expSub, 0);
		base.Controls.SetChildIndex(expFlooding, 0);
		base.Controls.SetChildIndex(exp2D, 0);
		base.Controls.SetChildIndex(btnClose, 0);
		base.Controls.SetChildIndex(expSourceTracing, 0);
		((System.ComponentModel.ISupportInitialize)expNode).EndInit();
		expNode.ResumeLayout(false);
		pnlNode.ResumeLayout(false);
		pnlNode.PerformLayout();
		((System.ComponentModel.ISupportInitialize)expSub).EndInit();
		expSub.ResumeLayout(false);
		pnlSubcatchment.ResumeLayout(false);
		pnlSubcatchment.PerformLayout();
		((System.ComponentModel.ISupportInitialize)expLink).EndInit();
		expLink.ResumeLayout(false);
		pnlLink.ResumeLayout(false);
		pnlLink.PerformLayout();
		((System.ComponentModel.ISupportInitialize)expFlooding).EndInit();
		expFlooding.ResumeLayout(false);
		pnlFlood.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)exp2D).EndInit();
		exp2D.ResumeLayout(false);
		pnl2D.ResumeLayout(false);
		pnl2D.PerformLayout();
		((System.ComponentModel.ISupportInitialize)barSize).EndInit();
		((System.ComponentModel.ISupportInitialize)expSourceTracing).EndInit();
		expSourceTracing.ResumeLayout(false);
		nuiPanel1.ResumeLayout(false);
		nuiPanel1.PerformLayout();
		((System.ComponentModel.ISupportInitialize)grid).EndInit();
		((System.ComponentModel.ISupportInitialize)numChartSize).EndInit();
		base.ResumeLayout(false);
	}
}
