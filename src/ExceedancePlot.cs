/*
 * Builds exceedance curves for the main form's loaded time series, draws them on a ProEssentials
 * scientific graph, and can add an analysis: each series compared against a chosen baseline
 * (optHydro), or each series scored against a full-control and a no-control series
 * (optDurationControl). Nearly every option handler calls RenderPlot, which validates the inputs,
 * fills seriesGroups through BuildSeries, loads the chart with LoadChartData, sets axes and
 * labels, runs the chosen analysis, and then draws the annotations. The analysis, annotation,
 * export and report methods all read seriesGroups and the three index fields, so they depend on a
 * render having run first. suppressEvents mutes some handlers while code changes controls itself.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

public partial class ExceedancePlot : UserControl
{
	/// <summary>
	/// Assigned once in the constructor from AppContext.MainForm. It supplies the graph state, the
	/// ok and error colours, and the error-message area.
	/// </summary>
	private FormMain formMain;

	/// <summary>
	/// Graph supplied by the caller. This control writes data, labels, scales and annotations into
	/// it, and keeps it hidden until RenderPlot succeeds.
	/// </summary>
	private Pesgo chart;

	/// <summary>
	/// One list in continuous mode, or one list per storm event in per-event mode. Each inner list
	/// follows the order of formMain.Graph.timeSeriesTypes, so an index from FindSeriesIndex points
	/// at the same series in every group. Null until the first BuildSeries.
	/// </summary>
	private List<ExceedanceSeries>[] seriesGroups;

	/// <summary>
	/// True while code changes combos, list checks or settings itself. Handlers that test it skip
	/// RenderPlot, so one batch of changes does not trigger many renders.
	/// </summary>
	private bool suppressEvents;

	/// <summary>
	/// Position in timeSeriesTypes, set by ValidateBaseline, or -1 when the selection matches no
	/// series. It starts at 0 before any validation has run.
	/// </summary>
	private int baselineIndex;

	/// <summary>
	/// Set by ValidateDurationControl. It uses the same index space as baselineIndex and holds -1
	/// when the full-control selection is not found.
	/// </summary>
	private int fullControlIndex;

	/// <summary>
	/// Set by ValidateDurationControl. It holds -1 when the no-control selection is not found.
	/// </summary>
	private int noControlIndex;

	/// <summary>
	/// Disposed in Dispose when it is not null.
	/// </summary>
	private IContainer components;

	/// <summary>
	/// True only when the event type is not the first entry, at most one time series is loaded,
	/// chkEvents is checked and an event is selected. As a side effect it selects the first event
	/// when the list has items but none is selected.
	/// </summary>
	public bool EventsAvailable()
	{
		if (cmbEventType.SelectedIndex() == 0)
		{
			return false;
		}
		if (formMain.Graph.timeSeriesTypes.Count > 1)
		{
			return false;
		}
		if (lstEvents.SelectedIndex < 0 && lstEvents.Items.Count > 0)
		{
			lstEvents.SelectedIndex = 0;
		}
		return chkEvents.Checked && lstEvents.Items.Count > 0 && lstEvents.SelectedIndex >= 0;
	}

	/// <summary>
	/// Read-only views of option controls for code that holds this control; AddSeries passes this
	/// control to ExceedanceSeries.
	/// </summary>
	internal bool IsByNumber()
	{
		return optByNumber.Checked;
	}

	internal bool IsDurationPercent()
	{
		return chkPercentDuration.Checked;
	}

	internal bool IsFunctionPercent()
	{
		return chkPercentFunction.Checked;
	}

	/// <summary>
	/// Gives callers the list box itself. Each item's Tag holds its StormEvent.
	/// </summary>
	public NListBox EventList()
	{
		return lstEvents;
	}

	/// <summary>
	/// The order matters. Controls are created and captioned first, defaults are written before
	/// their change handlers are attached so they cause no renders, and only then is formMain set
	/// and the handlers wired.
	/// </summary>
	public ExceedancePlot(Pesgo chartControl)
	{
		chart = chartControl;
		InitializeComponent();
		ApplyLocalizedText();
		// ApplyLocalizedText has already run GetCustomQuantileLabel against a blank txtx and
		// written "1" into it. The "0.1" below replaces that value.
		optByNumber.Checked = true;
		txtInterval.Text = "1";
		txtNumber.Text = "100";
		txtLow.Text = "0.75";
		txtHigh.Text = "1.25";
		txtx.Text = "0.1";
		txty.Text = "5";
		txtControlLevel.Text = "90";
		txtInterval.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtNumber.KeyPress += AppHelpers.HandleIntegerKeyPress;
		// formMain is still null when ApplyLocalizedText runs above, so its RefreshEventList call
		// returns early. The event list is first filled by a later call.
		formMain = AppContext.MainForm;
		// txtControlLevel_TextChanged serves as the shared "re-render" handler for many inputs. It
		// only does extra work, toggling the interval and number boxes, when the sender is
		// optByInterval.
		optByInterval.CheckedChanged += txtControlLevel_TextChanged;
		txtInterval.TextChanged += txtControlLevel_TextChanged;
		txtNumber.TextChanged += txtControlLevel_TextChanged;
		chkLogDuration.CheckedChanged += chkLogDuration_CheckedChanged;
		chkLogFunction.CheckedChanged += chkLogFunction_CheckedChanged;
		chkPercentDuration.CheckedChanged += txtControlLevel_TextChanged;
		txtMin.TextChanged += txtControlLevel_TextChanged;
		txtMax.TextChanged += txtControlLevel_TextChanged;
		txtMin.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtMax.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtLow.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtHigh.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtControlLevel.KeyPress += AppHelpers.HandleDecimalKeyPress;
		chkPercentFunction.CheckedChanged += txtControlLevel_TextChanged;
		chkNormalize.CheckedChanged += txtControlLevel_TextChanged;
		chart.Visible = false;
		chkSwitchXY.CheckedChanged += txtControlLevel_TextChanged;
		lstEvents.ShowFocusRect = false;
		lstEvents.IntegralHeight = false;
		chkAllEvents.CheckedChanged += chkAllEvents_CheckedChanged;
		lstEvents.CheckedChanged += lstEvents_CheckedChanged;
		chartControl.MouseUp += OnChartMouseUp;
		// These combos take their handler through a method call rather than an event field.
		cmbBaseline.SelectedIndexChanged(OnSeriesChoiceChanged);
		cmbFullControl.SelectedIndexChanged(OnSeriesChoiceChanged);
		cmbNoControl.SelectedIndexChanged(OnSeriesChoiceChanged);
		txtLow.TextChanged += txtControlLevel_TextChanged;
		txtHigh.TextChanged += txtControlLevel_TextChanged;
		txtControlLevel.TextChanged += txtControlLevel_TextChanged;
		btnReport.Click += btnReport_Click;
		btnReport2.Click += btnReport2_Click;
		chkEvents.CheckedChanged += chkEvents_CheckedChanged;
		cmbEventType.SelectedIndexChanged(OnEventTypeChanged);
		cmbGroup.SelectedIndexChanged += cmbGroup_SelectedIndexChanged;
		chkAnalysis.CheckedChanged += chkAnalysis_CheckedChanged;
		chkShowRange.CheckedChanged += chkShowRange_CheckedChanged;
		chkQ2Q10.CheckedChanged += chkQ2Q10_CheckedChanged;
		optHydro.CheckedChanged += optDurationControl_CheckedChanged;
		optDurationControl.CheckedChanged += optDurationControl_CheckedChanged;
		// Set after the handlers are attached, so if the state changes,
		// optDurationControl_CheckedChanged lays out the analysis panels and attempts a render.
		optHydro.Checked = true;
		// The event options stay disabled until chkEvents is checked; see
		// chkEvents_CheckedChanged.
		pnlEvents.Enabled = false;
		txtx.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtx.TextChanged += txty_TextChanged;
		txty.TextChanged += txty_TextChanged;
		chkQCustom.CheckedChanged += chkQCustom_CheckedChanged;
		// Called directly so chkQCustom's caption reflects the default x and y values written
		// above.
		txty_TextChanged(null, null);
		// Raises the two boxes above any sibling that overlaps them, such as chkQCustom once its
		// width follows its caption.
		txtx.BringToFront();
		txty.BringToFront();
		HelpButton.AttachTo(this, 18);
	}

	/// <summary>
	/// The x and y inputs are usable only when the box is checked and itself enabled. Enabled is
	/// false whenever its parent panel is disabled. The return-period lines are redrawn in all
	/// cases.
	/// </summary>
	private void chkQCustom_CheckedChanged(object sender, EventArgs e)
	{
		System.Windows.Forms.Label label = lblX;
		System.Windows.Forms.Label label2 = lbly;
		bool enabled;
		txtx.Enabled = (enabled = (txty.Enabled = chkQCustom.Checked && chkQCustom.Enabled));
		label2.Enabled = enabled;
		label.Enabled = enabled;
		DrawReturnPeriodLines();
	}

	/// <summary>
	/// Handles changes to both txtx and txty. It rebuilds chkQCustom's caption from the current
	/// values, resizes it, and redraws the lines.
	/// </summary>
	private void txty_TextChanged(object sender, EventArgs e)
	{
		double percent;
		double years;
		chkQCustom.Text = Localizer2.GetLocalizedString("10737") + AppConstants.WordSpacing() + GetCustomQuantileLabel(out percent, out years);
		AppHelpers.ResizeCheckBoxToText(chkQCustom);
		DrawReturnPeriodLines();
	}

	/// <summary>
	/// Reads txtx as a fraction and txty as a period. A trailing "m" means months and is divided by
	/// 12; a trailing "y" is simply dropped. The result is rounded to 3 decimals. For x "0.1" and y
	/// "5" it returns "0.1Q5y" with percent 10 and years 5; for y "18m" years is 1.5.
	/// </summary>
	private string GetCustomQuantileLabel(out double percent, out double years)
	{
		percent = 100.0;
		double fraction = AppHelpers.ParseDoubleOrZero(txtx.Text);
		// The text is lowercased, so "5Y" and "18M" are accepted as well.
		string text = txty.Text.ToLower();
		double divisor = 1.0;
		if (text.EndsWith("m"))
		{
			divisor = 12.0;
			text = text.Substring(0, text.Length - 1);
		}
		else if (text.EndsWith("y"))
		{
			text = text.Substring(0, text.Length - 1);
		}
		years = Math.Round(AppHelpers.ParseDoubleOrZero(text) / divisor, 3);
		// Only fractions strictly between 0 and 1 scale the quantile. Any other x, including 0 and
		// exactly 1, leaves percent at 100 and rewrites txtx to "1".
		if (fraction > 0.0 && fraction < 1.0)
		{
			percent = fraction * 100.0;
			return string.Format("{0}Q{1}y", txtx.Text, years);
		}
		txtx.Text = "1";
		return string.Format("Q{0}y", years);
	}

	/// <summary>
	/// Both analysis radio buttons use this handler. It refreshes panel visibility and then
	/// renders.
	/// </summary>
	private void optDurationControl_CheckedChanged(object sender, EventArgs e)
	{
		UpdateAnalysisPanels();
		RenderPlot();
	}

	/// <summary>
	/// All three analysis panels follow chkAnalysis. Only the panel for the selected mode is
	/// visible; the two share a location (see ApplyLocalizedText). Re-running chkQCustom's handler
	/// updates the x and y inputs, whose enabled state depends on their panel.
	/// </summary>
	private void UpdateAnalysisPanels()
	{
		System.Windows.Forms.Panel panel = pnlAnalysisType;
		bool flag;
		pnlHydromodification.Enabled = (flag = (pnlDurationControl.Enabled = chkAnalysis.Checked));
		panel.Enabled = flag;
		pnlHydromodification.Visible = optHydro.Checked;
		pnlDurationControl.Visible = optDurationControl.Checked;
		chkQCustom_CheckedChanged(null, null);
	}

	/// <summary>
	/// Shared by the baseline, full-control and no-control combos. It is muted while
	/// PopulateSeriesChoice or RestoreSettings refills or sets them.
	/// </summary>
	private void OnSeriesChoiceChanged(object sender, EventArgs e)
	{
		if (!suppressEvents)
		{
			RenderPlot();
		}
	}

	/// <summary>
	/// Handles left clicks on a plotted subset only. When not in event mode, the subset number is
	/// matched to a location by counting Locations across functionTypes in order. With two function
	/// types holding 3 and 2 locations, subset 4 is the second type's second location. That
	/// location's tree node is then selected. Graph properties are shown for every subset click, in
	/// event mode too.
	/// </summary>
	private void OnChartMouseUp(object sender, MouseEventArgs e)
	{
		if (e.Button != MouseButtons.Left)
		{
			return;
		}
		// GetHotSpot must run first so that GetHotSpotData reports the item under this pixel.
		chart.PeFunction.GetHotSpot(e.X, e.Y);
		Gigasoft.ProEssentials.Structs.HotSpotData hotSpotData = chart.PeFunction.GetHotSpotData();
		if (hotSpotData.Type != HotSpotType.Subset)
		{
			return;
		}
		if (!chkEvents.Checked)
		{
			int data = hotSpotData.Data1;
			int num = 0;
			TimeSeriesType timeSeriesType = null;
			foreach (FunctionType item in formMain.Graph.functionTypes)
			{
				foreach (TimeSeriesType location in item.Locations)
				{
					if (num == data)
					{
						timeSeriesType = location;
						break;
					}
					num++;
				}
				if (timeSeriesType != null)
				{
					break;
				}
			}
			if (timeSeriesType != null && formMain.Graph.TrySelectTimeSeriesNode(formMain.Graph.fileTree, timeSeriesType, true, out var treeNode))
			{
				formMain.Graph.fileTree.SelectedNode = treeNode;
			}
		}
		formMain.Graph.ShowGraphProperties();
	}

	/// <summary>
	/// Sets every caption, then redoes the layout, because the localized text changes control
	/// widths. It ends by refilling the event list and stacking the duration-control panel on the
	/// hydromodification panel.
	/// </summary>
	internal void ApplyLocalizedText()
	{
		lblDuration.Text = Localizer2.GetLocalizedString("4301") + AppConstants.ColonSeparator();
		lblFunction.Text = Localizer2.GetLocalizedString("4043") + AppConstants.ColonSeparator();
		lblExceedance.Text = Localizer2.GetLocalizedString("4781");
		optByInterval.Text = Localizer2.GetLocalizedString("4782");
		optByNumber.Text = Localizer2.GetLocalizedString("4783");
		chkPercentDuration.Text = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("7778"));
		chkPercentFunction.Text = chkPercentDuration.Text;
		chkLogDuration.Text = Localizer2.GetLocalizedString("4891");
		chkLogFunction.Text = Localizer2.GetLocalizedString("4891");
		chkSwitchXY.Text = Localizer2.GetLocalizedString("5102");
		// Drops the last character of the fetched caption, provided it is longer than one
		// character.
		if (chkSwitchXY.Text != null && chkSwitchXY.Text.Length > 1)
		{
			chkSwitchXY.Text = chkSwitchXY.Text.Substring(0, chkSwitchXY.Text.Length - 1);
		}
		chkNormalize.Text = Localizer2.GetLocalizedString("4210");
		chkEvents.Text = Localizer2.GetLocalizedString("4788");
		chkAllEvents.Text = Localizer2.GetLocalizedString("13");
		lblType.Text = Localizer2.GetLocalizedString("1158") + AppConstants.ColonSeparator();
		lblGroup.Text = Localizer2.GetLocalizedString("904") + AppConstants.ColonSeparator();
		chkAnalysis.Text = Localizer2.GetLocalizedString("10346") + AppConstants.ColonSeparator();
		optHydro.Text = Localizer2.GetLocalizedString("8991");
		optDurationControl.Text = Localizer2.GetLocalizedString("10347");
		lblBaseline.Text = Localizer2.GetLocalizedString("8992") + AppConstants.ColonSeparator();
		lblLow.Text = Localizer2.GetLocalizedString("8993") + AppConstants.ColonSeparator();
		lblHigh.Text = Localizer2.GetLocalizedString("8994") + AppConstants.ColonSeparator();
		lblControlLevel.Text = Localizer2.GetLocalizedString("8995") + AppConstants.ColonSeparator();
		System.Windows.Forms.Label label = lblLowUnits;
		string text;
		lblHighUnits.Text = (text = Localizer2.GetLocalizedString("8996"));
		label.Text = text;
		// Keeps the event-type selection across the refill. Math.Max turns -1 (nothing selected)
		// into 0, so the combo always ends with a selection.
		int num = Math.Max(0, cmbEventType.SelectedIndex());
		cmbEventType.items.Clear();
		cmbEventType.items.AddText(Localizer2.GetLocalizedString("8934"));
		cmbEventType.items.AddText(Localizer2.GetLocalizedString("10348"));
		cmbEventType.SelectedIndex(num);
		// The first two group entries are fixed. GetEventsForGroup treats index 0 as all events
		// and index 1 as the grid events, so only their captions are replaced here.
		if (cmbGroup.Items.Count > 0)
		{
			cmbGroup.Items[0].Text = EventsManager.AllGroupsLabel();
		}
		if (cmbGroup.Items.Count > 1)
		{
			cmbGroup.Items[1].Text = EventsManager.GroupedByLabel();
		}
		lblRange.Text = Localizer2.GetLocalizedString("8919") + AppConstants.ColonSeparator();
		lblMin.Text = Localizer2.GetLocalizedString("8920") + AppConstants.ColonSeparator();
		lblMax.Text = Localizer2.GetLocalizedString("8921") + AppConstants.ColonSeparator();
		chkShowRange.Text = Localizer2.GetLocalizedString("10349");
		chkQ2Q10.Text = Localizer2.GetLocalizedString("10738");
		// Called with discards just to build the caption. It may still rewrite txtx to "1" when x
		// is not between 0 and 1.
		chkQCustom.Text = Localizer2.GetLocalizedString("10737") + AppConstants.WordSpacing() + GetCustomQuantileLabel(out var _, out var _);
		lblX.Text = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("6330")) + AppConstants.ColonSeparator();
		lbly.Text = AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("4742")) + AppConstants.ColonSeparator();
		// Placed after the label captions are set, because both positions depend on the label
		// widths.
		txty.Left = lbly.Right + LayoutHelpers.FormMargin;
		lblX.Left = txtx.Left - lblX.Width - LayoutHelpers.ControlGap;
		lblFullControl.Text = Localizer2.GetLocalizedString("10350") + AppConstants.ColonSeparator();
		lblNoControl.Text = Localizer2.GetLocalizedString("10351") + AppConstants.ColonSeparator();
		NButton button = btnReport;
		btnReport2.Text = (text = Localizer2.GetLocalizedString("10352"));
		button.Text = text;
		AppHelpers.ResizeCheckAndRadioButtons(this);
		AppHelpers.ResizeCheckAndRadioButtons(pnlEvents);
		AppHelpers.ResizeCheckAndRadioButtons(pnlHydromodification);
		AppHelpers.ResizeCheckAndRadioButtons(pnlAnalysisType);
		// Every input in the analysis panels starts at the right edge of the widest label, so the
		// values line up in one column.
		int num2 = AppHelpers.GetMaxRightEdge(new Control[] { lblBaseline, lblLow, lblHigh, lblControlLevel, lblFullControl, lblNoControl });
		AppHelpers.AlignControlsLeft(new Control[] { cmbBaseline, txtLow, txtHigh, txtControlLevel, cmbFullControl, cmbNoControl, btnReport, btnReport2 }, num2, false);
		chkShowRange.Location = new Point(num2 - 2, chkShowRange.Location.Y);
		chkQ2Q10.Left = (chkQCustom.Left = chkShowRange.Left);
		// chkShowRange.Left is relative to pnlHydromodification and optHydro.Left is relative to
		// pnlAnalysisType. Adding the panel offset and subtracting optHydro's offset puts optHydro
		// directly above chkShowRange on screen. With the designer values, 153 + 518 - 16 = 655.
		pnlAnalysisType.Left = chkShowRange.Left + pnlHydromodification.Left - optHydro.Left;
		num2 = txtControlLevel.Bounds.Right + 6;
		AppHelpers.AlignControlsLeft(new Control[] { lblLowUnits, lblHighUnits, lblPercent }, num2, false);
		// The two report buttons only grow, to the measured text width plus a margin, and share
		// one width.
		num2 = AppHelpers.MeasureTextWidth(btnReport.Text, btnReport.Font) + LayoutHelpers.FormMargin;
		if (num2 > btnReport.Width)
		{
			btnReport.Width = (btnReport2.Width = num2);
		}
		lstEvents.Items.Clear();
		RefreshEventList();
		// The two analysis panels occupy the same spot. UpdateAnalysisPanels shows the one that
		// matches the selected mode.
		pnlDurationControl.Location = pnlHydromodification.Location;
		pnlDurationControl.Visible = false;
	}

	/// <summary>
	/// The series combos are filled only when exactly one function type is loaded. Otherwise,
	/// including a null list, all three are emptied under suppressEvents so no render is triggered.
	/// </summary>
	public void PopulateSeriesChoices(List<ListItem> choices)
	{
		if (formMain.Graph.functionTypes != null && formMain.Graph.functionTypes.Count == 1)
		{
			PopulateSeriesChoice(cmbBaseline, choices);
			PopulateSeriesChoice(cmbFullControl, choices);
			PopulateSeriesChoice(cmbNoControl, choices);
			return;
		}
		suppressEvents = true;
		cmbBaseline.items.Clear();
		cmbFullControl.items.Clear();
		cmbNoControl.items.Clear();
		suppressEvents = false;
	}

	/// <summary>
	/// Refills one combo and restores the previous choice by matching its text against the new
	/// items; the first match wins. If no item matches, the combo is left as refilled.
	/// suppressEvents is cleared in finally even when an error dialog is shown.
	/// </summary>
	private void PopulateSeriesChoice(ItemGridControl combo, List<ListItem> choices)
	{
		try
		{
			suppressEvents = true;
			string text = combo.Text;
			combo.items.Clear();
			// Nothing is added when the main form's context is null or its list is empty, or when
			// choices is null. The combo is then left empty.
			if (formMain.GetContext() != null && formMain.GetContext().list_0.Count != 0 && choices != null)
			{
				combo.items.AddItems(choices.ToArray());
				if (!string.IsNullOrEmpty(text))
				{
					int num = 0;
					while (num < combo.items.method_2() && !(combo.items.method_10(num).GetText() == text))
					{
						num++;
					}
					if (num < combo.items.method_2())
					{
						combo.SelectedIndex(num);
					}
				}
				combo.Refresh();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			suppressEvents = false;
		}
	}

	/// <summary>
	/// Muted during chkAllEvents_CheckedChanged, so checking all items renders once instead of once
	/// per item.
	/// </summary>
	private void lstEvents_CheckedChanged(object sender, NListBoxItemCheckEventArgs e)
	{
		if (!suppressEvents)
		{
			RenderPlot();
		}
	}

	/// <summary>
	/// Writes the same check into every item with the handlers muted, then renders once.
	/// </summary>
	private void chkAllEvents_CheckedChanged(object sender, EventArgs e)
	{
		suppressEvents = true;
		for (int i = 0; i < lstEvents.Items.Count; i++)
		{
			lstEvents.Items[i].Checked = chkAllEvents.Checked;
		}
		suppressEvents = false;
		RenderPlot();
	}

	/// <summary>
	/// Rebuilds the event list for the current group. Each item's check comes from the event's
	/// IsSelected, and RenderPlot writes the checks back into IsSelected, so choices survive a
	/// rebuild. Errors are shown in a dialog.
	/// </summary>
	internal void RefreshEventList()
	{
		if (formMain == null || formMain.Graph == null || formMain.Graph.EventsManager == null)
		{
			return;
		}
		try
		{
			lstEvents.Items.Clear();
			// If chkAllEvents was checked, its handler runs here against the just-emptied list and
			// calls RenderPlot.
			chkAllEvents.Checked = false;
			foreach (DisaggregationEngine.StormEvent item in GetEventsForGroup())
			{
				NListBoxItem nListBoxItem = new NListBoxItem();
				nListBoxItem.Text = item.FormatStart();
				nListBoxItem.Tag = item;
				nListBoxItem.Checked = item.IsSelected;
				lstEvents.Items.Add(nListBoxItem);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Index 0, or -1 when nothing is selected, returns all events. Index 1 returns the grid
	/// events. Any later index looks up events by the selected group's text.
	/// </summary>
	private List<DisaggregationEngine.StormEvent> GetEventsForGroup()
	{
		if (cmbGroup.SelectedIndex <= 0)
		{
			return formMain.Graph.EventsManager.GetAllEvents();
		}
		if (cmbGroup.SelectedIndex == 1)
		{
			return formMain.Graph.EventsManager.GetGridEvents();
		}
		return formMain.Graph.EventsManager.GetEventsWithGroup(cmbGroup.Text);
	}

	/// <summary>
	/// Shared re-render handler. When the sender is optByInterval, it also makes exactly one of the
	/// interval and number boxes editable.
	/// </summary>
	private void txtControlLevel_TextChanged(object sender, EventArgs e)
	{
		if (sender == optByInterval)
		{
			txtInterval.Enabled = optByInterval.Checked;
			txtNumber.Enabled = !optByInterval.Checked;
		}
		RenderPlot();
	}

	private void chkLogDuration_CheckedChanged(object sender, EventArgs e)
	{
		ApplyAxisScales();
	}

	/// <summary>
	/// The duration axis is X and the function axis is Y, or the other way round when chkSwitchXY
	/// is checked. Each axis is set to log or linear from its own box. A percent function axis
	/// without log is pinned to 0–100. Annotations are cleared and redrawn afterwards, because
	/// their graph coordinates come from pixel conversions that change with the scale.
	/// </summary>
	private void ApplyAxisScales()
	{
		if (chkLogDuration.Checked)
		{
			if (chkSwitchXY.Checked)
			{
				chart.PeGrid.Configure.YAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Log;
			}
			else
			{
				chart.PeGrid.Configure.XAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Log;
			}
		}
		else if (chkSwitchXY.Checked)
		{
			chart.PeGrid.Configure.YAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Linear;
		}
		else
		{
			chart.PeGrid.Configure.XAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Linear;
		}
		if (chkLogFunction.Checked)
		{
			if (chkSwitchXY.Checked)
			{
				chart.PeGrid.Configure.XAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Log;
			}
			else
			{
				chart.PeGrid.Configure.YAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Log;
			}
		}
		else if (chkSwitchXY.Checked)
		{
			chart.PeGrid.Configure.XAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Linear;
		}
		else
		{
			chart.PeGrid.Configure.YAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Linear;
		}
		// The duration axis never keeps a manual range; only the function axis can be pinned
		// below.
		if (chkSwitchXY.Checked)
		{
			chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.None;
		}
		else
		{
			chart.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.None;
		}
		if (chkPercentFunction.Checked && !chkLogFunction.Checked)
		{
			// In switched mode the 0–100 range goes on X only while the duration log box is off;
			// otherwise X is left on automatic scaling.
			if (chkSwitchXY.Checked)
			{
				if (chkLogDuration.Checked)
				{
					chart.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.None;
				}
				else
				{
					chart.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.MinMax;
					chart.PeGrid.Configure.ManualMinX = 0.0;
					chart.PeGrid.Configure.ManualMaxX = 100.0;
				}
			}
			else
			{
				chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.MinMax;
				chart.PeGrid.Configure.ManualMinY = 0.0;
				chart.PeGrid.Configure.ManualMaxY = 100.0;
			}
		}
		else if (chkSwitchXY.Checked)
		{
			chart.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.None;
		}
		else
		{
			chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.None;
		}
		GigaChart.ClearGraphAnnotations(chart);
		chart.Refresh();
		RedrawAnnotations();
	}

	private void chkLogFunction_CheckedChanged(object sender, EventArgs e)
	{
		ApplyAxisScales();
	}

	/// <summary>
	/// Produces tab-separated text, or null before any render. A title line is followed, for each
	/// group, by a blank line, a row of series IDs, a row of axis-label pairs, and then one row per
	/// point with a value and a threshold for each series. Because RenderPlot swaps the axis labels
	/// in switched mode, both branches put the same label over the Values column.
	/// </summary>
	public string BuildExportText()
	{
		if (seriesGroups == null || seriesGroups.Length == 0)
		{
			return null;
		}
		string text = null;
		string headerLine = null;
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendLine(formMain.Graph.functionTypes[0].Name + " " + formMain.Graph.ntpDuration.Text);
		for (int i = 0; i < seriesGroups.Length; i++)
		{
			List<ExceedanceSeries> list = seriesGroups[i];
			int num2 = 0;
			for (int j = 0; j < list.Count; j++)
			{
				if (chkSwitchXY.Checked)
				{
					if (j == 0)
					{
						text = "\t" + list[j].BaseId;
						headerLine = chart.PeString.YAxisLabel + "\t" + chart.PeString.XAxisLabel;
					}
					else
					{
						text = text + "\t\t" + list[j].BaseId;
						headerLine = headerLine + "\t" + chart.PeString.YAxisLabel + "\t" + chart.PeString.XAxisLabel;
					}
				}
				else if (j == 0)
				{
					text = "\t" + list[j].BaseId;
					headerLine = chart.PeString.XAxisLabel + "\t" + chart.PeString.YAxisLabel;
				}
				else
				{
					text = text + "\t\t" + list[j].BaseId;
					headerLine = headerLine + "\t" + chart.PeString.XAxisLabel + "\t" + chart.PeString.YAxisLabel;
				}
				// The row count for the group is the longest Thresholds array in it.
				if (list[j].Thresholds.Length > num2)
				{
					num2 = list[j].Thresholds.Length;
				}
			}
			stringBuilder.AppendLine();
			stringBuilder.AppendLine(text);
			stringBuilder.AppendLine(headerLine);
			// Shorter series are padded with blank cells. With series of 3 and 2 points, the third
			// row ends in "\t \t ".
			for (int k = 0; k < num2; k++)
			{
				for (int l = 0; l < list.Count; l++)
				{
					if (k < list[l].Thresholds.Length)
					{
						if (l == 0)
						{
							text = list[l].Values[k] + "\t" + list[l].Thresholds[k];
						}
						else
						{
							text = text + "\t" + list[l].Values[k] + "\t" + list[l].Thresholds[k];
						}
					}
					else if (l == 0)
					{
						text = " \t ";
					}
					else
					{
						text += "\t \t ";
					}
				}
				stringBuilder.AppendLine(text);
			}
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Central refresh. Each failed check shows a message and returns with the chart still hidden,
	/// so the error label is what the user sees. Events are collected and validated, the point
	/// count is chosen, ValidateAnalysis sets the reference indexes, and then data, labels, scales
	/// and analysis annotations are applied in that order. Any exception becomes an error message,
	/// and the cursor is reset in finally.
	/// </summary>
	public void RenderPlot()
	{
		if (formMain == null || formMain.Graph == null)
		{
			return;
		}
		try
		{
			AppHelpers.ShowWaitCursor();
			// Both charts are hidden first. Only the success path further down shows this one
			// again.
			formMain.Graph.Graph.Visible = false;
			chart.Visible = false;
			formMain.Graph.HideErrorLabel();
			if (formMain.Graph.functionTypes.Count == 0)
			{
				formMain.Graph.ShowErrorMessage(GigaChart.MmUnitLabel());
				return;
			}
			formMain.Graph.ApplyGraphSettings(chart);
			chart.PeString.MainTitle = formMain.Graph.gclass69_0.Properties.MainTitle2;
			chart.PeString.SubTitle = formMain.Graph.gclass69_0.Properties.SubTitle2;
			chart.PeGrid.Option.LogScaleExpLabels = false;
			// Exceedance plotting here supports exactly one function type.
			if (formMain.Graph.functionTypes.Count > 1)
			{
				formMain.Graph.ShowErrorMessage(Localizer2.GetLocalizedString("4791"));
				return;
			}
			if (chart == null)
			{
				return;
			}
			float interval = AppHelpers.ParseFloatOrZero(txtInterval.Text);
			// Checked only in interval mode. An interval of zero would make
			// GetPointCountForInterval divide by zero.
			if (optByInterval.Checked && interval <= 0f)
			{
				formMain.Graph.ShowErrorMessage(Localizer2.GetLocalizedString("4792"));
				txtInterval.Focus();
				return;
			}
			List<DisaggregationEngine.StormEvent> list = new List<DisaggregationEngine.StormEvent>();
			if (chkEvents.Checked)
			{
				// Copies each list check into its event's IsSelected, so the choice persists when
				// RefreshEventList rebuilds the list.
				for (int i = 0; i < lstEvents.Items.Count; i++)
				{
					DisaggregationEngine.StormEvent stormEvent = (DisaggregationEngine.StormEvent)lstEvents.Items[i].Tag;
					stormEvent.IsSelected = lstEvents.Items[i].Checked;
					if (stormEvent.IsSelected)
					{
						list.Add(stormEvent);
					}
				}
				if (list.Count == 0)
				{
					formMain.Graph.ShowErrorMessage(Localizer2.GetLocalizedString("4793"));
					lstEvents.Focus();
					return;
				}
				// With the first event type, the selected events are merged by
				// TimeSeriesTreatment.MergeRanges. The non-empty list then makes BuildSeries
				// splice them into one continuous series per time series.
				if (cmbEventType.SelectedIndex() == 0)
				{
					list = TimeSeriesTreatment.MergeRanges(list, PCSWMM.Enums.DataType.Missing, false);
				}
			}
			int pointCount;
			if (optByNumber.Checked)
			{
				pointCount = AppHelpers.ToIntOrZero(txtNumber.Text);
			}
			else
			{
				pointCount = GetPointCountForInterval(interval);
			}
			// A product of zero or less covers no loaded series, a blank or zero number, and an
			// interval larger than every series' value range.
			if (formMain.Graph.timeSeriesTypes.Count * pointCount <= 0)
			{
				formMain.Graph.ShowErrorMessage(Localizer2.GetLocalizedString("3903"));
				return;
			}
			// Must run before BuildSeries; it sets baselineIndex, fullControlIndex and
			// noControlIndex, which the compute steps below read.
			if (!ValidateAnalysis())
			{
				return;
			}
			BuildSeries(list, pointCount, interval);
			LoadChartData(pointCount);
			chart.PeGrid.WorkingAxis = 0;
			int num4 = 0;
			chart.PeGrid.MultiAxesSubsets[0] = formMain.Graph.functionTypes[0].Locations.Count;
			chart.PePlot.Method = SGraphPlottingMethod.Line;
			if (chkPercentDuration.Checked)
			{
				chart.PeString.XAxisLabel = Localizer2.GetLocalizedString("4794");
			}
			else
			{
				// In English the last character of the first string is dropped before the second
				// is appended.
				string text = Localizer2.GetLocalizedString("5352");
				if (Localizer2.GetLanguage() == Localizer2.Languages.English && text.Length > 0)
				{
					text = text.Substring(0, text.Length - 1);
				}
				chart.PeString.XAxisLabel = text + Localizer2.GetLocalizedString("3116");
			}
			if (chkPercentFunction.Checked)
			{
				chart.PeString.YAxisLabel = $"{formMain.Graph.functionTypes[num4].Type} (%)";
			}
			else
			{
				chart.PeString.YAxisLabel = formMain.Graph.functionTypes[num4].Name;
			}
			if (chkNormalize.Checked)
			{
				SGraphTextItems peString = chart.PeString;
				peString.YAxisLabel = peString.YAxisLabel + " / " + Localizer2.GetLocalizedString("4734") + " " + chart.PeString.YAxisLabel;
			}
			// Swaps the captions so each label follows its data onto the other axis.
			if (chkSwitchXY.Checked)
			{
				string yAxisLabel = chart.PeString.YAxisLabel;
				chart.PeString.YAxisLabel = chart.PeString.XAxisLabel;
				chart.PeString.XAxisLabel = yAxisLabel;
			}
			chart.PePlot.Method = SGraphPlottingMethod.Line;
			chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.None;
			if (formMain.Graph.functionTypes.Count > 1 && formMain.Graph.gclass69_0.Properties.SeparateYAxis == FormGraphProperties.OnOffType.Off)
			{
				chart.PeGrid.Option.MultiAxisStyle = (MultiAxisStyle)0;
				chart.PeGrid.Option.MultiAxesSeparators = (MultiAxesSeparators)0;
			}
			else
			{
				chart.PeGrid.Option.MultiAxisStyle = (MultiAxisStyle)1;
				chart.PeGrid.Option.MultiAxesSeparators = (MultiAxesSeparators)1;
			}
			// Called after the labels are set and data is loaded. It also redraws the annotations.
			ApplyAxisScales();
			chart.PeColor.GraphForeground = Color.Gray;
			chart.PeColor.Text = Color.Black;
			chart.PeGrid.WorkingAxis = 0;
			chart.PeUserInterface.Scrollbar.ScrollingScaleControl = true;
			chart.Visible = true;
			chart.PeUserInterface.HotSpot.Data = true;
			chart.PeData.DateTimeMode = false;
			chart.PeData.UsingXDataii = false;
			chart.PeColor.TickColor = Color.LightGray;
			// Rebuilds the chart image, so the annotation code's GetRectAxis and pixel-to-graph
			// conversions see the new data and scales.
			chart.PeFunction.ReinitializeResetImage();
			// The compute step fills Summary, PlotColor and statistics on the series, and the
			// annotation steps below read those results, so this order must hold.
			if (chkAnalysis.Checked)
			{
				if (optDurationControl.Checked)
				{
					ComputeDurationControl();
				}
				else
				{
					ComputeHydromodification();
				}
				DrawReturnPeriodLines();
				RedrawAnnotations();
			}
			chart.Refresh();
		}
		catch (Exception ex)
		{
			formMain.Graph.ShowErrorMessage(ex.Message);
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	/// <summary>
	/// When the analysis is on, it requires by-number mode, a non-empty maximum, valid reference
	/// selections, and enough series: 2 for hydromodification, 3 for duration control. With
	/// duration control and two loaded series, the message is formatted with 3.
	/// </summary>
	private bool ValidateAnalysis()
	{
		if (chkAnalysis.Checked)
		{
			if (optByInterval.Checked)
			{
				string text = Localizer2.GetLocalizedString("8997");
				formMain.Graph.ShowErrorMessage(text);
				return false;
			}
			if (string.IsNullOrEmpty(txtMax.Text))
			{
				string text = Localizer2.GetLocalizedString("10103");
				formMain.Graph.ShowErrorMessage(text);
				return false;
			}
			int num = 0;
			if (optHydro.Checked)
			{
				num = 2;
				if (!ValidateBaseline())
				{
					return false;
				}
			}
			else if (optDurationControl.Checked)
			{
				num = 3;
				if (!ValidateDurationControl())
				{
					return false;
				}
			}
			if (formMain.Graph.timeSeriesTypes.Count < num)
			{
				string text = Localizer2.GetLocalizedString("10353");
				formMain.Graph.ShowErrorMessage(string.Format(text, num));
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Both selections must exist and resolve to a loaded series, and they must differ by combo
	/// index and by resolved series index. fullControlIndex may already be set when a later check
	/// fails.
	/// </summary>
	private bool ValidateDurationControl()
	{
		if (!CheckSelection(cmbFullControl, lblFullControl.Text))
		{
			return false;
		}
		fullControlIndex = FindSeriesIndex(cmbFullControl);
		if (fullControlIndex < 0)
		{
			string text = string.Format(Localizer2.GetLocalizedString("9608"), lblFullControl.Text + cmbFullControl.Text);
			formMain.Graph.ShowErrorMessage(text);
			return false;
		}
		if (!CheckSelection(cmbNoControl, lblNoControl.Text))
		{
			return false;
		}
		noControlIndex = FindSeriesIndex(cmbNoControl);
		if (noControlIndex < 0)
		{
			string text = string.Format(Localizer2.GetLocalizedString("9608"), lblNoControl.Text + cmbNoControl.Text);
			formMain.Graph.ShowErrorMessage(text);
			return false;
		}
		if (cmbFullControl.SelectedIndex() == cmbNoControl.SelectedIndex() || fullControlIndex == noControlIndex)
		{
			string text = Localizer2.GetLocalizedString("4831");
			formMain.Graph.ShowErrorMessage(string.Format(text, AppHelpers.StripUnitSuffix(lblFullControl.Text), AppHelpers.StripUnitSuffix(lblNoControl.Text)));
			return false;
		}
		return true;
	}

	/// <summary>
	/// Sets baselineIndex as a side effect, including -1 when the selection does not resolve.
	/// </summary>
	private bool ValidateBaseline()
	{
		if (!CheckSelection(cmbBaseline, lblBaseline.Text))
		{
			return false;
		}
		baselineIndex = FindSeriesIndex(cmbBaseline);
		if (baselineIndex < 0)
		{
			string text = string.Format(Localizer2.GetLocalizedString("9608"), lblBaseline.Text + cmbBaseline.Text);
			formMain.Graph.ShowErrorMessage(text);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Resolves the selected combo item to a position in timeSeriesTypes. It first matches by
	/// reference. Otherwise it matches on the same file path plus ID, or on ID alone when the
	/// selection has no file path. The first match in list order wins. Any exception, such as
	/// having no valid selection, yields -1.
	/// </summary>
	private int FindSeriesIndex(ItemGridControl combo)
	{
		try
		{
			if (combo.items.method_10(combo.SelectedIndex()).Value is TimeSeriesType selectedSeries)
			{
				string text = selectedSeries.Fn?.TSFile?.FilePath;
				for (int i = 0; i < formMain.Graph.timeSeriesTypes.Count; i++)
				{
					TimeSeriesType timeSeriesType = formMain.Graph.timeSeriesTypes[i];
					if (selectedSeries == timeSeriesType)
					{
						return i;
					}
					if (!string.IsNullOrEmpty(text))
					{
						if (text.Equals(timeSeriesType.Fn?.TSFile?.FilePath) && selectedSeries.ID == timeSeriesType.ID)
						{
							return i;
						}
					}
					else if (selectedSeries.ID == timeSeriesType.ID)
					{
						return i;
					}
				}
			}
		}
		catch
		{
		}
		return -1;
	}

	/// <summary>
	/// Shows the caption as a message and focuses the combo when nothing is selected.
	/// </summary>
	private bool CheckSelection(ItemGridControl combo, string caption)
	{
		if (combo.SelectedIndex() < 0)
		{
			formMain.Graph.ShowErrorMessage(AppHelpers.FormatTitle(caption));
			combo.Focus();
			return false;
		}
		return true;
	}

	/// <summary>
	/// In every group, each series other than the two references gets statistics computed against
	/// the no-control and full-control series of that same group, passed in that order. The indexes
	/// are valid in every group because each group holds one entry per loaded series.
	/// </summary>
	private void ComputeDurationControl()
	{
		if (!optDurationControl.Checked || fullControlIndex < 0 || noControlIndex < 0)
		{
			return;
		}
		for (int i = 0; i < seriesGroups.Length; i++)
		{
			ExceedanceSeries fullControl = seriesGroups[i][fullControlIndex];
			ExceedanceSeries noControl = seriesGroups[i][noControlIndex];
			for (int j = 0; j < seriesGroups[i].Count; j++)
			{
				if (j != fullControlIndex && j != noControlIndex)
				{
					seriesGroups[i][j].ComputeStatistics(noControl, fullControl);
				}
			}
		}
	}

	/// <summary>
	/// In every group, each series except the baseline is compared with that group's baseline
	/// entry.
	/// </summary>
	private void ComputeHydromodification()
	{
		if (!optHydro.Checked || baselineIndex < 0)
		{
			return;
		}
		for (int i = 0; i < seriesGroups.Length; i++)
		{
			ExceedanceSeries baseline = seriesGroups[i][baselineIndex];
			for (int j = 0; j < seriesGroups[i].Count; j++)
			{
				if (j != baselineIndex)
				{
					CompareWithBaseline(baseline, seriesGroups[i][j]);
				}
			}
		}
	}

	/// <summary>
	/// Only the first group's baseline is returned, whatever the number of groups.
	/// </summary>
	private bool TryGetBaseline(out ExceedanceSeries baseline)
	{
		if (chkAnalysis.Checked && optHydro.Checked && baselineIndex >= 0 && seriesGroups != null)
		{
			baseline = seriesGroups[0][baselineIndex];
			return true;
		}
		baseline = null;
		return false;
	}

	/// <summary>
	/// Always clears the old line annotations first, so unchecking both boxes removes the lines.
	/// For every event in the events manager, regardless of group or checks, it computes the
	/// baseline's function value and collects those values. The return-period calculator turns them
	/// into values, and the selected lines are drawn from them. Events whose function cannot be
	/// built leave 0 in their slot.
	/// </summary>
	private void DrawReturnPeriodLines()
	{
		GigaChart.ClearLineAnnotations(chart);
		if (!chkQ2Q10.Checked && !chkQCustom.Checked)
		{
			return;
		}
		ExceedanceSeries baseline;
		if (!TryGetBaseline(out baseline))
		{
			return;
		}
		List<DisaggregationEngine.StormEvent> list = formMain.Graph.EventsManager.GetAllEvents();
		if (list == null || list.Count == 0)
		{
			return;
		}
		TimeSeriesType timeSeriesType = baseline.SourceSeries;
		FunctionDisplayInfo displayInfo = new FunctionDisplayInfo();
		formMain.Graph.ApplyFunctionUnits(displayInfo, timeSeriesType.Fn);
		double[] array = new double[list.Count];
		for (int i = 0; i < list.Count; i++)
		{
			bool flag = true;
			FunctionType functionType;
			if (timeSeriesType.Fn != null && EventsManager.TryBuildFunction(timeSeriesType, list[i], out functionType, ref flag) && ObjFunction.ComputeSeries(displayInfo, functionType, flag))
			{
				array[i] = displayInfo.values[0, 0];
			}
		}
		ReturnPeriodCalculator calculator = new ReturnPeriodCalculator(formMain.ModelBridge.tplottingPositions_0);
		object[] array2 = calculator.Calculate(baseline.SourceSeries, array);
		int lineCount = 0;
		string format = "{0} ({1}" + AppConstants.WordSpacing() + baseline.SourceSeries.Fn?.DataUnits + ")";
		// Positions 3, 4 and 5 of the calculator result are drawn as Q10y, Q5y and Q2y, in that
		// order.
		if (chkQ2Q10.Checked)
		{
			AddReturnPeriodLine(array2[3], Color.Blue, "Q10y", format, ref lineCount);
			AddReturnPeriodLine(array2[4], Color.FromArgb(0, 106, 255), "Q5y", format, ref lineCount);
			AddReturnPeriodLine(array2[5], Color.FromArgb(56, 156, 255), "Q2y", format, ref lineCount);
		}
		if (chkQCustom.Checked)
		{
			double percent;
			double years;
			string text = GetCustomQuantileLabel(out percent, out years);
			// The custom line is drawn only when the rounded years exactly equals an entry of
			// ReturnPeriods, and that entry's value is scaled by percent. For x 0.1 and y 5, a
			// 5-year value of 40 becomes 4. If no entry matches, no custom line is drawn.
			for (int j = 0; j < ReturnPeriodCalculator.ReturnPeriods.Length; j++)
			{
				if (years != ReturnPeriodCalculator.ReturnPeriods[j])
				{
					continue;
				}
				if (AppHelpers.TryToDouble(array2[j], out double result))
				{
					result = result * percent / 100.0;
					AddReturnPeriodLine(result, Color.FromArgb(56, 156, 255), text, format, ref lineCount);
				}
				break;
			}
		}
		// The line set is shown only when at least one value converted to a number.
		chart.PeAnnotation.Line.YAxisShow = lineCount > 0;
		chart.PeAnnotation.Line.TextSize = 100;
		chart.Refresh();
	}

	/// <summary>
	/// Skips values that do not convert to a number. Otherwise it fills one line slot and advances
	/// lineIndex, so drawn lines occupy slots 0..n-1 with no gaps. The caption reads "label (value
	/// units)", with the value rounded to 3 decimals.
	/// </summary>
	private void AddReturnPeriodLine(object value, Color color, string label, string format, ref int lineIndex)
	{
		if (AppHelpers.TryToDouble(value, out var result))
		{
			result = Math.Round(result, 3);
			chart.PeAnnotation.Line.YAxisAxis[lineIndex] = 0;
			chart.PeAnnotation.Line.YAxis[lineIndex] = result;
			chart.PeAnnotation.Line.YAxisColor[lineIndex] = color;
			chart.PeAnnotation.Line.YAxisText[lineIndex] = string.Format(format, label, result);
			chart.PeAnnotation.Line.YAxisType[lineIndex] = (LineAnnotationType)16;
			chart.PeAnnotation.Line.YAxisInFront[lineIndex] = (AnnotationInFront)2;
			lineIndex++;
		}
	}

	/// <summary>
	/// Scores one series against the baseline. Only points where the series is not -99999 and the
	/// baseline is positive count. The share of those whose ratio lies within [low, high] is
	/// rounded to a whole percent. Example: 92 of 100 within 0.75–1.25 gives 92, which meets a
	/// level of 90 and sets the ok colour. If no point qualifies, 0/0 yields NaN, the level test
	/// fails, and the error colour is used.
	/// </summary>
	private void CompareWithBaseline(ExceedanceSeries baseline, ExceedanceSeries series)
	{
		if (series == null || baseline == null)
		{
			return;
		}
		double low = AppHelpers.ParseDoubleOrZero(txtLow.Text);
		double high = AppHelpers.ParseDoubleOrZero(txtHigh.Text);
		// A high value at or below the low value leaves the series without a Summary, so later
		// reports and annotations skip it.
		if (high <= low)
		{
			return;
		}
		double controlLevel = AppHelpers.ParseDoubleOrZero(txtControlLevel.Text);
		// The factors are passed as percentages, so 0.75 and 1.25 become 75 and 125.
		series.WriteComparison(baseline, low * 100.0, high * 100.0);
		int withinCount = 0;
		int num5 = 0;
		for (int i = 0; i < series.Values.Length; i++)
		{
			if (series.Values[i] != -99999f && baseline.Values[i] > 0f)
			{
				num5++;
				double ratio = series.Values[i] / baseline.Values[i];
				if (ratio >= low && ratio <= high)
				{
					withinCount++;
				}
			}
		}
		double percentWithin = Math.Round(withinCount * 100.0 / num5);
		string result;
		if (percentWithin >= controlLevel)
		{
			series.PlotColor = formMain.okColor;
			result = Localizer2.GetLocalizedString("8998");
		}
		else
		{
			series.PlotColor = formMain.errorColor;
			result = Localizer2.GetLocalizedString("8999");
		}
		series.Summary = string.Format("{0}% {1}", percentWithin, result);
		series.PercentText = string.Format("{0}%", percentWithin);
	}

	/// <summary>
	/// Writes the duration-control report to the main form's log instead of opening the editor.
	/// </summary>
	private void ShowDurationControlReport()
	{
		if (seriesGroups != null)
		{
			StringBuilder stringBuilder = new StringBuilder();
			AppendReportTitle(stringBuilder, optDurationControl.Text);
			AppendExceedanceSettings(stringBuilder);
			AppendDurationControlResults(stringBuilder);
			formMain.WriteLogMessage(stringBuilder.ToString(), AppHelpers.BuildCopyrightLine(optDurationControl.Text, formMain.gclass1_0?.string_124));
		}
	}

	/// <summary>
	/// Prints both reference selections and their files, then statistics for every series in every
	/// group. It uses the indexes from the last validation and writes nothing when either is
	/// negative.
	/// </summary>
	private void AppendDurationControlResults(StringBuilder builder)
	{
		string text = "\t";
		if (fullControlIndex >= 0 && noControlIndex >= 0)
		{
			builder.AppendLine(lblFullControl.Text + text + cmbFullControl.Text);
			AppendFileName(builder, seriesGroups[0][fullControlIndex]);
			builder.AppendLine(lblNoControl.Text + text + cmbNoControl.Text);
			AppendFileName(builder, seriesGroups[0][noControlIndex]);
			builder.AppendLine();
			builder.AppendLine(Localizer2.GetLocalizedString("1054") + AppConstants.ColonSeparator());
			string dataUnits = formMain.Graph.functionTypes[0].DataUnits;
			for (int i = 0; i < seriesGroups.Length; i++)
			{
				for (int j = 0; j < seriesGroups[i].Count; j++)
				{
					seriesGroups[i][j].AppendStatistics(builder, dataUnits);
				}
			}
		}
	}

	/// <summary>
	/// Writes nothing for a null series or an empty file name.
	/// </summary>
	private void AppendFileName(StringBuilder builder, ExceedanceSeries series)
	{
		if (series != null && !string.IsNullOrEmpty(series.FileName))
		{
			string format = " (" + Localizer2.GetLocalizedString("509") + AppConstants.ColonSeparator() + " {0})";
			builder.AppendLine(string.Format(format, series.FileName));
		}
	}

	/// <summary>
	/// Only series with a Summary, meaning those scored by CompareWithBaseline, appear in the
	/// results. The text opens in an editor that can also export a PDF.
	/// </summary>
	private void ShowHydromodificationReport()
	{
		if (seriesGroups == null)
		{
			return;
		}
		StringBuilder stringBuilder = BuildHydromodificationHeader();
		stringBuilder.AppendLine(Localizer2.GetLocalizedString("1054") + AppConstants.ColonSeparator());
		stringBuilder.AppendLine();
		for (int i = 0; i < seriesGroups.Length; i++)
		{
			for (int j = 0; j < seriesGroups[i].Count; j++)
			{
				if (!string.IsNullOrEmpty(seriesGroups[i][j].Summary))
				{
					stringBuilder.AppendLine(seriesGroups[i][j].Title);
					stringBuilder.AppendLine(string.Format(PdfSummaryReport.HeaderFormat(), seriesGroups[i][j].SourceSeries?.Fn?.Name));
					stringBuilder.AppendLine(seriesGroups[i][j].Report);
				}
			}
		}
		ShowReportEditor(stringBuilder.ToString(), AppHelpers.BuildCopyrightLine(optHydro.Text, formMain.gclass1_0?.string_124));
	}

	/// <summary>
	/// Settings header shared by the editor text and the PDF export, so both describe the same
	/// inputs.
	/// </summary>
	private StringBuilder BuildHydromodificationHeader()
	{
		StringBuilder stringBuilder = new StringBuilder();
		AppendReportTitle(stringBuilder, optHydro.Text);
		AppendExceedanceSettings(stringBuilder);
		AppendHydromodificationSettings(stringBuilder);
		return stringBuilder;
	}

	/// <summary>
	/// Opens the modal editor and disposes it. Only on OK does it ask for a PDF path and confirm
	/// any overwrite. The PDF is built from a fresh header and seriesGroups, not from the text as
	/// edited.
	/// </summary>
	private void ShowReportEditor(string reportText, string title)
	{
		FormTextEditor formTextEditor = new FormTextEditor(AppContext.MainForm, true, title);
		formTextEditor.showActionButton = true;
		formTextEditor.SetEditorText(reportText);
		formTextEditor.SetActionCaption("PDF");
		formTextEditor.SetHeading(AppConstants.WarningDialogTitle);
		DialogResult dialogResult = formTextEditor.ShowDialog();
		formTextEditor.Dispose();
		if (dialogResult != DialogResult.OK)
		{
			return;
		}
		title = optHydro.Text + AppConstants.WordSpacing() + formMain.gclass1_0?.string_124;
		string filter = $"{Localizer2.GetLocalizedString("9937")} (*.pdf)|*.pdf";
		if (FileDialogs.ShowSaveFileDialog(title, null, filter, null, title + ".pdf", AppContext.MainForm, out var path) && AppHelpers.ConfirmFileOverwrite(path))
		{
			new PdfSummaryReport(BuildHydromodificationHeader().ToString(), seriesGroups).ExportSummary(path);
		}
	}

	/// <summary>
	/// Each line reads label, tab, value, then units.
	/// </summary>
	private void AppendHydromodificationSettings(StringBuilder builder)
	{
		string text = "\t";
		builder.AppendLine(lblBaseline.Text + text + cmbBaseline.Text);
		builder.AppendLine(lblLow.Text + text + txtLow.Text + AppConstants.WordSpacing() + lblLowUnits.Text);
		builder.AppendLine(lblHigh.Text + text + txtHigh.Text + AppConstants.WordSpacing() + lblHighUnits.Text);
		builder.AppendLine(lblControlLevel.Text + text + txtControlLevel.Text + AppConstants.WordSpacing() + lblPercent.Text);
		builder.AppendLine();
	}

	/// <summary>
	/// Writes whichever of interval or number is active, then the min and max range boxes.
	/// </summary>
	private void AppendExceedanceSettings(StringBuilder builder)
	{
		string text = "\t";
		builder.AppendLine(lblExceedance.Text);
		if (optByInterval.Checked)
		{
			builder.AppendLine(text + optByInterval.Text + text + txtInterval.Text);
		}
		else
		{
			builder.AppendLine(text + optByNumber.Text + text + txtNumber.Text);
		}
		builder.AppendLine(lblRange.Text);
		builder.AppendLine(text + lblMin.Text + text + txtMin.Text);
		builder.AppendLine(text + lblMax.Text + text + txtMax.Text);
	}

	/// <summary>
	/// Title, default caption, current time in the localized format, then a blank line.
	/// </summary>
	private void AppendReportTitle(StringBuilder builder, string title)
	{
		builder.AppendLine(title);
		builder.AppendLine(FormMessage.DefaultCaption);
		builder.AppendLine(DateTime.Now.ToString(Localizer2.GetDateTimeFormat()));
		builder.AppendLine();
	}

	/// <summary>
	/// Rebuilds every graph annotation from seriesGroups. The acceptance band comes first, and its
	/// last slot index is passed on so the summary is written after it. A single group holding
	/// exactly the minimum series count (2 or 3) gets one box for its first summarized series; any
	/// other case gets a table.
	/// </summary>
	internal void RedrawAnnotations()
	{
		GigaChart.ClearGraphAnnotations(chart);
		if (seriesGroups == null || !chkAnalysis.Checked)
		{
			return;
		}
		int num = -1;
		if (optHydro.Checked && chkShowRange.Checked)
		{
			num = DrawAcceptanceRange();
		}
		int num2 = (optHydro.Checked ? 2 : 3);
		if (seriesGroups.Length == 1 && seriesGroups[0].Count == num2)
		{
			for (int i = 0; i < seriesGroups[0].Count; i++)
			{
				if (!string.IsNullOrEmpty(seriesGroups[0][i].Summary))
				{
					DrawSummaryBox(seriesGroups[0][i], num);
					break;
				}
			}
		}
		else
		{
			DrawSummaryTable(num);
		}
	}

	/// <summary>
	/// Draws a translucent band (alpha 88, baseline's line colour) from low×value to high×value
	/// around the baseline, once per group. It returns the last annotation slot used. Returns -1
	/// before drawing when there are no groups or no baseline. After an exception it still returns
	/// the slot reached, so later annotations do not overwrite the band.
	/// </summary>
	private int DrawAcceptanceRange()
	{
		AnnotationBuildState state = default(AnnotationBuildState);
		state.Owner = this;
		if (seriesGroups.Length == 0 || baselineIndex < 0)
		{
			return -1;
		}
		state.AnnotationIndex = -1;
		state.Probabilities = new List<float>();
		state.UpperBand = new List<float>();
		state.LowerBand = new List<float>();
		state.LowerFactor = AppHelpers.ParseFloatOrZero(txtLow.Text);
		state.UpperFactor = AppHelpers.ParseFloatOrZero(txtHigh.Text);
		try
		{
			state.BandColor = seriesGroups[0][baselineIndex].LineColor;
			state.BandColor = Color.FromArgb(88, state.BandColor.R, state.BandColor.G, state.BandColor.B);
			for (int i = 0; i < seriesGroups.Length; i++)
			{
				CollectRangeBand(seriesGroups[i][baselineIndex], ref state);
				DrawRangeBand(ref state);
			}
			chart.Refresh();
			return state.AnnotationIndex;
		}
		catch
		{
			return state.AnnotationIndex;
		}
	}

	/// <summary>
	/// Collects every series that has a Summary and returns the longest DisplayName, which sets the
	/// width of the table's name column.
	/// </summary>
	private List<ExceedanceSeries> GetSummarizedSeries(out string longestName)
	{
		longestName = string.Empty;
		List<ExceedanceSeries> list = new List<ExceedanceSeries>();
		for (int i = 0; i < seriesGroups.Length; i++)
		{
			for (int j = 0; j < seriesGroups[i].Count; j++)
			{
				if (!string.IsNullOrEmpty(seriesGroups[i][j].Summary))
				{
					string text = seriesGroups[i][j].DisplayName;
					list.Add(seriesGroups[i][j]);
					if (text.Length > longestName.Length)
					{
						longestName = text;
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Builds a two-column table at the top right of the plot, with a header row above the
	/// summarized series. The percent column is measured first. Its width then becomes the right
	/// offset for the name column, so names sit to its left. Rows step downward until they would
	/// pass the axis bottom. Afterwards come row separators, the column divider and an outer
	/// border.
	/// </summary>
	private void DrawSummaryTable(int annotationIndex)
	{
		SummaryLineState state = default(SummaryLineState);
		state.Owner = this;
		state.AnnotationIndex = annotationIndex;
		List<ExceedanceSeries> list = GetSummarizedSeries(out var longestName);
		if (list.Count == 0)
		{
			return;
		}
		ExceedanceSeries header = new ExceedanceSeries(null);
		header.DisplayName = Localizer2.GetLocalizedString("5860");
		header.PlotColor = chart.PeColor.Desk;
		list.Insert(0, header);
		if (optHydro.Checked)
		{
			header.PercentText = Localizer2.GetLocalizedString("10354");
		}
		else
		{
			header.PercentText = Localizer2.GetLocalizedString("10355");
		}
		// Measuring the header percent text gives the divider x (MarkerX), the right edge, the
		// first row's bottom edge, and the percent column's text x and pixel width.
		MeasureAnnotation(header.PercentText, 28, 100, out state.MarkerX, out var _, out state.EndX, out var rowTop, out var percentX, out var _, out var _, out var _, out var _, out var percentWidth);
		if (header.DisplayName.Length > longestName.Length)
		{
			longestName = header.DisplayName;
		}
		// Measuring the longest name, with the percent width as offset, gives the table's left
		// edge and top, the name text position, the axis bottom (minY), graph units per pixel
		// (rowStep) and the row pixel height.
		MeasureAnnotation(longestName, percentWidth, 100, out state.StartX, out state.MarkerTop, out var _, out var _, out var nameX, out var textY, out var minY, out var rowStep, out var rowHeight, out var _);
		// Height of one row in graph units, used to step the rows down on a linear axis.
		double num = state.MarkerTop - rowTop;
		state.MarkerBottom = state.MarkerTop;
		Rectangle rectAxis = chart.PeFunction.GetRectAxis();
		int axis = 0;
		int pixelX = rectAxis.Width - 28;
		int pixelY = rectAxis.Top + 28 + rowHeight - 1;
		double graphX = 0.0;
		state.Ticks = new List<double>();
		for (int i = 0; i < list.Count; i++)
		{
			if (i > 0)
			{
				state.Ticks.Add(state.MarkerBottom);
			}
			AddBoxAnnotation(ref state.AnnotationIndex, chart.PeColor.Desk, Color.Gray, state.StartX, state.MarkerBottom, state.EndX, rowTop, false, true);
			if (optHydro.Checked)
			{
				// In hydromodification mode the percent cell is filled with the series' ok or
				// error colour.
				AddBoxAnnotation(ref state.AnnotationIndex, list[i].PlotColor, Color.Gray, state.MarkerX, state.MarkerBottom, state.EndX, rowTop, false, true);
			}
			AddTextAnnotation(ref state.AnnotationIndex, list[i].DisplayName, nameX, textY);
			AddTextAnnotation(ref state.AnnotationIndex, list[i].PercentText, percentX, textY);
			// On a log Y axis equal value steps are not equal pixel steps, so each row's edges and
			// text line are converted from pixel rows that advance by rowHeight.
			if (chart.PeGrid.Configure.YAxisScaleControl == Gigasoft.ProEssentials.Enums.ScaleControl.Log)
			{
				int textPixelY = pixelY + 7;
				chart.PeFunction.ConvPixelToGraph(ref axis, ref pixelX, ref textPixelY, ref graphX, ref textY, false, false, false);
				chart.PeFunction.ConvPixelToGraph(ref axis, ref pixelX, ref pixelY, ref graphX, ref state.MarkerBottom, false, false, false);
				pixelY += rowHeight;
				chart.PeFunction.ConvPixelToGraph(ref axis, ref pixelX, ref pixelY, ref graphX, ref rowTop, false, false, false);
				pixelY--;
			}
			else
			{
				// On a linear axis the next row's top sits one pixel's worth of graph units above
				// the previous bottom, and the bottom and text move down by one row height.
				state.MarkerBottom = rowTop + rowStep;
				rowTop -= num;
				textY -= num;
			}
			// Stops adding rows once a row would end below the axis bottom, so long tables are cut
			// off.
			if (rowTop < minY)
			{
				break;
			}
		}
		DrawSummaryLines(ref state);
		AddBoxAnnotation(ref state.AnnotationIndex, Color.Empty, Color.Gray, state.StartX, state.MarkerTop, state.EndX, state.MarkerBottom, true, false);
		chart.Refresh();
	}

	/// <summary>
	/// Single summary box at the top right, with text size 200 against the table's 100. It is
	/// filled with the series' ok or error colour in hydromodification mode, and with the desk
	/// colour otherwise. Returns -1 without drawing when there is no summary.
	/// </summary>
	private int DrawSummaryBox(ExceedanceSeries series, int annotationIndex)
	{
		if (string.IsNullOrEmpty(series?.Summary))
		{
			return -1;
		}
		MeasureAnnotation(series.Summary, 28, 200, out var left, out var top, out var right, out var bottom, out var textX, out var textY, out var _, out var _, out var _, out var _);
		Color fillColor = (optHydro.Checked ? series.PlotColor : chart.PeColor.Desk);
		AddBoxAnnotation(ref annotationIndex, fillColor, Color.Gray, left, top, right, bottom, true, true);
		AddTextAnnotation(ref annotationIndex, series.Summary, textX, textY);
		chart.Refresh();
		return annotationIndex;
	}

	/// <summary>
	/// Each annotation helper pre-increments annotationIndex before writing, so it always holds the
	/// last slot written and -1 means none. A line uses two slots: a start point whose type follows
	/// isFavoriteModified, and an end point.
	/// </summary>
	private void AddLineAnnotation(ref int annotationIndex, Color color, double startX, double startY, double endX, double endY)
	{
		chart.PeAnnotation.Graph.X[++annotationIndex] = startX;
		chart.PeAnnotation.Graph.Y[annotationIndex] = startY;
		if (formMain.Graph.isFavoriteModified)
		{
			chart.PeAnnotation.Graph.Type[annotationIndex] = 43;
		}
		else
		{
			chart.PeAnnotation.Graph.Type[annotationIndex] = 38;
		}
		chart.PeAnnotation.Graph.Color[annotationIndex] = color;
		chart.PeAnnotation.Graph.Text[annotationIndex] = "";
		chart.PeAnnotation.Graph.Axis[annotationIndex] = 0;
		chart.PeAnnotation.Graph.X[++annotationIndex] = endX;
		chart.PeAnnotation.Graph.Y[annotationIndex] = endY;
		chart.PeAnnotation.Graph.Type[annotationIndex] = 45;
		chart.PeAnnotation.Graph.Color[annotationIndex] = color;
		chart.PeAnnotation.Graph.Text[annotationIndex] = "";
		chart.PeAnnotation.Graph.Axis[annotationIndex] = 0;
	}

	/// <summary>
	/// Uses two slots for the corners, plus one slot for the fill when fill is true and one for the
	/// border when drawBorder is true, so a box takes 2 to 4 slots.
	/// </summary>
	private void AddBoxAnnotation(ref int annotationIndex, Color fillColor, Color borderColor, double left, double top, double right, double bottom, bool drawBorder, bool fill)
	{
		chart.PeAnnotation.Graph.X[++annotationIndex] = left;
		chart.PeAnnotation.Graph.Y[annotationIndex] = top;
		chart.PeAnnotation.Graph.Type[annotationIndex] = 46;
		chart.PeAnnotation.Graph.Color[annotationIndex] = Color.Black;
		chart.PeAnnotation.Graph.Text[annotationIndex] = "";
		chart.PeAnnotation.Graph.Axis[annotationIndex] = 0;
		chart.PeAnnotation.Graph.X[++annotationIndex] = right;
		chart.PeAnnotation.Graph.Y[annotationIndex] = bottom;
		chart.PeAnnotation.Graph.Type[annotationIndex] = 47;
		chart.PeAnnotation.Graph.Color[annotationIndex] = Color.Black;
		chart.PeAnnotation.Graph.Text[annotationIndex] = "";
		chart.PeAnnotation.Graph.Axis[annotationIndex] = 0;
		if (fill)
		{
			chart.PeAnnotation.Graph.X[++annotationIndex] = left;
			chart.PeAnnotation.Graph.Y[annotationIndex] = top;
			chart.PeAnnotation.Graph.Type[annotationIndex] = 55;
			chart.PeAnnotation.Graph.Color[annotationIndex] = fillColor;
			chart.PeAnnotation.Graph.Text[annotationIndex] = "";
			chart.PeAnnotation.Graph.Axis[annotationIndex] = 0;
		}
		if (drawBorder)
		{
			chart.PeAnnotation.Graph.X[++annotationIndex] = left;
			chart.PeAnnotation.Graph.Y[annotationIndex] = top;
			if (formMain.Graph.isFavoriteModified)
			{
				chart.PeAnnotation.Graph.Type[annotationIndex] = 53;
			}
			else
			{
				chart.PeAnnotation.Graph.Type[annotationIndex] = 48;
			}
			chart.PeAnnotation.Graph.Color[annotationIndex] = borderColor;
			chart.PeAnnotation.Graph.Text[annotationIndex] = "";
			chart.PeAnnotation.Graph.Axis[annotationIndex] = 0;
		}
	}

	/// <summary>
	/// Uses two slots: the first carries the text at 0,0 and the second gives the position.
	/// </summary>
	private void AddTextAnnotation(ref int annotationIndex, string text, double x, double y)
	{
		chart.PeAnnotation.Graph.X[++annotationIndex] = 0.0;
		chart.PeAnnotation.Graph.Y[annotationIndex] = 0.0;
		chart.PeAnnotation.Graph.Type[annotationIndex] = 84;
		chart.PeAnnotation.Graph.Color[annotationIndex] = Color.Black;
		chart.PeAnnotation.Graph.Text[annotationIndex] = text;
		chart.PeAnnotation.Graph.Axis[annotationIndex] = 0;
		chart.PeAnnotation.Graph.X[++annotationIndex] = x;
		chart.PeAnnotation.Graph.Y[annotationIndex] = y;
		chart.PeAnnotation.Graph.Type[annotationIndex] = 86;
		chart.PeAnnotation.Graph.Color[annotationIndex] = Color.Black;
		chart.PeAnnotation.Graph.Text[annotationIndex] = "";
		chart.PeAnnotation.Graph.Axis[annotationIndex] = 0;
	}

	/// <summary>
	/// Lays out a text box anchored 28 px below the top of the axis rectangle and rightOffset px
	/// left of its right edge, converting pixels to graph units. Height is text height + 12 and
	/// boxWidth = rightOffset + text width + 12. For offset 28 and text 80×15: height 27, left at
	/// Right-120, right at Right-28, and text at Right-114, which is 6 px inside the box.
	/// </summary>
	private void MeasureAnnotation(string text, int rightOffset, int textSize, out double left, out double top, out double right, out double bottom, out double textX, out double textY, out double axisBottom, out double valuePerPixel, out int boxHeight, out int boxWidth)
	{
		Font font = GetAnnotationFont(textSize);
		Size size = TextRenderer.MeasureText(text, font);
		boxHeight = size.Height + 12;
		int nAxis = 0;
		Rectangle rectAxis = chart.PeFunction.GetRectAxis();
		boxWidth = rightOffset + size.Width + 12;
		int pixelX = rectAxis.Right - boxWidth;
		int pixelY = rectAxis.Bottom - 28;
		axisBottom = 0.0;
		left = 0.0;
		chart.PeFunction.ConvPixelToGraph(ref nAxis, ref pixelX, ref pixelY, ref left, ref axisBottom, false, false, false);
		pixelY = rectAxis.Top + 28;
		top = 0.0;
		left = 0.0;
		chart.PeFunction.ConvPixelToGraph(ref nAxis, ref pixelX, ref pixelY, ref left, ref top, false, false, false);
		// Graph units per pixel, from the span between points 28 px below the top and 28 px above
		// the bottom of the axis rectangle.
		valuePerPixel = (top - axisBottom) / rectAxis.Height;
		pixelX = rectAxis.Right - rightOffset;
		pixelY = rectAxis.Top + 28 + boxHeight;
		bottom = 0.0;
		right = 0.0;
		chart.PeFunction.ConvPixelToGraph(ref nAxis, ref pixelX, ref pixelY, ref right, ref bottom, false, false, false);
		pixelX = rectAxis.Right - (rightOffset + size.Width + 6);
		pixelY = rectAxis.Top + 28 + 6;
		textY = 0.0;
		textX = 0.0;
		chart.PeFunction.ConvPixelToGraph(ref nAxis, ref pixelX, ref pixelY, ref textX, ref textY, false, false, false);
	}

	/// <summary>
	/// Sets the annotation text size and turns annotations on, then builds a font from the chart's
	/// label font at the pixel size the chart reports. At scale factors up to 1 that size is cut by
	/// 10% before TextRenderer measures with it.
	/// </summary>
	private Font GetAnnotationFont(int textSize)
	{
		chart.PeAnnotation.Graph.TextSize = textSize;
		chart.PeGrid.WorkingAxis = 0;
		chart.PeAnnotation.Show = true;
		chart.PeAnnotation.Graph.Show = true;
		float pxSize = GigaChart.GetAnnotationTextSize(chart, formMain.Graph.ScaleFactor);
		if (formMain.Graph.ScaleFactor <= 1f)
		{
			pxSize *= 0.9f;
		}
		return new Font(chart.PeFont.Label.Font, pxSize);
	}

	/// <summary>
	/// True only when auto-refresh is checked, the first function type has more than one location,
	/// and every location ID's part before its first space matches the first one's, ignoring case
	/// and padding. "MH1 in" and "MH1 out" share "MH1". IDs with no space, or with a space at
	/// position 0, are compared whole. Any exception gives false.
	/// </summary>
	internal bool HasCommonLocationPrefix()
	{
		bool result = false;
		FunctionType functionType = formMain.Graph.functionTypes[0];
		if (formMain.Graph.IsAutoRefreshChecked() && functionType.Locations.Count > 1)
		{
			try
			{
				string text = functionType.Locations[0].ID;
				int spaceIndex = text.IndexOf(' ');
				if (spaceIndex > 0)
				{
					text = text.Substring(0, spaceIndex);
				}
				int i;
				for (i = 1; i < functionType.Locations.Count; i++)
				{
					string prefix = functionType.Locations[i].ID;
					spaceIndex = prefix.IndexOf(' ');
					if (spaceIndex > 0)
					{
						prefix = prefix.Substring(0, spaceIndex);
					}
					if (!AppHelpers.EqualsIgnoreCaseTrimmed(text, prefix))
					{
						break;
					}
				}
				if (i >= functionType.Locations.Count)
				{
					result = true;
				}
			}
			catch
			{
			}
		}
		return result;
	}

	/// <summary>
	/// Writes each series' two arrays into the chart at a running offset that grows by pointCount
	/// per subset, so with 3 subsets of 100 points the offsets are 0, 100 and 200. The two arrays
	/// trade places when chkSwitchXY is checked. num2 counts subsets across all groups in the same
	/// order BuildSeries used to size the chart.
	/// </summary>
	private void LoadChartData(int pointCount)
	{
		int num = 0;
		float pFloatResult = 0f;
		int num2 = -1;
		for (int i = 0; i < seriesGroups.Length; i++)
		{
			for (int j = 0; j < seriesGroups[i].Count; j++)
			{
				num2++;
				ExceedanceSeries series = seriesGroups[i][j];
				if (chkSwitchXY.Checked)
				{
					Gigasoft.ProEssentials.Api.PEvsetEx(chart.PeSpecial.HObject, 2135, num, pointCount, series.Thresholds, ref pFloatResult);
					Gigasoft.ProEssentials.Api.PEvsetEx(chart.PeSpecial.HObject, 2140, num, pointCount, series.Values, ref pFloatResult);
				}
				else
				{
					Gigasoft.ProEssentials.Api.PEvsetEx(chart.PeSpecial.HObject, 2135, num, pointCount, series.Values, ref pFloatResult);
					Gigasoft.ProEssentials.Api.PEvsetEx(chart.PeSpecial.HObject, 2140, num, pointCount, series.Thresholds, ref pFloatResult);
				}
				num += pointCount;
				chart.PeColor.SubsetColors[num2] = series.LineColor;
				chart.PePlot.SubsetLineTypes[num2] = series.LineStyle;
				chart.PePlot.SubsetPointTypes[num2] = series.PointStyle;
				chart.PeString.SubsetLabels[num2] = series.DisplayName;
			}
		}
	}

	/// <summary>
	/// Sizes the chart, then builds the series. Per-event mode is used when events were passed and
	/// the event type is not the first entry; there each time series gets one subset per event. So
	/// 2 series, 3 events and 100 points give 6 subsets and 600 points. Otherwise one subset per
	/// series is built, with any merged events spliced in.
	/// </summary>
	private void BuildSeries(List<DisaggregationEngine.StormEvent> events, int pointCount, float interval)
	{
		SeriesBuildState state = default(SeriesBuildState);
		state.Owner = this;
		state.Events = events;
		state.Interval = interval;
		state.PointCount = pointCount;
		int subsetCount = formMain.Graph.timeSeriesTypes.Count;
		if (state.Events.Count > 0 && cmbEventType.SelectedIndex() != 0)
		{
			subsetCount *= state.Events.Count;
		}
		int totalPoints = subsetCount * state.PointCount;
		chart.PeUserInterface.Cursor.HourGlassThreshold = totalPoints + 1;
		chart.PeData.Subsets = subsetCount;
		chart.PeData.Points = state.PointCount;
		if (state.Events.Count > 0 && cmbEventType.SelectedIndex() != 0)
		{
			BuildEventSeries(ref state);
		}
		else
		{
			BuildContinuousSeries(ref state);
		}
	}

	/// <summary>
	/// Replaces the main title with the series' location label when auto-refresh is on and there is
	/// a single function type whose locations share a prefix, or when only one time series is
	/// loaded.
	/// </summary>
	private void SetMainTitle(TimeSeriesType series)
	{
		if (series == null || series.Fn == null)
		{
			return;
		}
		bool commonPrefix = HasCommonLocationPrefix();
		bool useLocationTitle = formMain.Graph.functionTypes.Count == 1 && commonPrefix && formMain.gclass1_0 != null;
		if (formMain.Graph.IsAutoRefreshChecked() && useLocationTitle)
		{
			chart.PeString.MainTitle = series.Fn.GetLocationLabel(series);
		}
		else if (formMain.Graph.timeSeriesTypes.Count == 1)
		{
			chart.PeString.MainTitle = series.Fn.GetLocationLabel(series);
		}
	}

	/// <summary>
	/// Returns the series unchanged when there are no events. Otherwise it clips the series to each
	/// event window and joins the pieces in event order, inserting zero points between them through
	/// AppendGap. With a single event the one clipped copy is returned. The result keeps the
	/// source's ID and Fn.
	/// </summary>
	private TimeSeriesType MergeEventPeriods(TimeSeriesType series, List<DisaggregationEngine.StormEvent> events)
	{
		if (events == null || events.Count == 0)
		{
			return series;
		}
		MergeState merge = default(MergeState);
		merge.Series = new TimeSeriesType();
		bool flag = false;
		GigaChart.CopySeriesWithSuffix(series, merge.Series, events[0].StartTime, events[0].EndTime, true, ref flag);
		if (events.Count > 1)
		{
			GapState gap = default(GapState);
			gap.Times = new List<DateTime>();
			gap.Values = new List<float>();
			if (merge.Series.Time != null)
			{
				gap.Times.AddRange(merge.Series.Time);
				gap.Values.AddRange(merge.Series.Value);
			}
			for (int i = 1; i < events.Count; i++)
			{
				merge.Series = new TimeSeriesType();
				GigaChart.CopySeriesWithSuffix(series, merge.Series, events[i].StartTime, events[i].EndTime, true, ref flag);
				if (merge.Series.Time != null)
				{
					AppendGap(ref merge, ref gap);
					gap.Times.AddRange(merge.Series.Time);
					gap.Values.AddRange(merge.Series.Value);
				}
			}
			merge.Series.SetData(gap.Times, gap.Values, true);
		}
		merge.Series.ID = series.ID;
		merge.Series.Fn = series.Fn;
		return merge.Series;
	}

	/// <summary>
	/// Largest whole count of intervals spanning any series' value range, loading data and
	/// computing min and max where needed. A range of 0–12.5 with interval 1 gives 12. The min and
	/// max boxes are not applied here.
	/// </summary>
	private int GetPointCountForInterval(float interval)
	{
		int maxCount = 0;
		for (int i = 0; i < formMain.Graph.timeSeriesTypes.Count; i++)
		{
			TimeSeriesType timeSeriesType = formMain.Graph.timeSeriesTypes[i];
			if (!timeSeriesType.IsLoaded)
			{
				timeSeriesType.EnsureLoaded();
			}
			if (!timeSeriesType.MaxMinSet)
			{
				timeSeriesType.UpdateMinMax();
			}
			if (timeSeriesType.MaxMinSet)
			{
				int count = (int)((timeSeriesType.MaxValue - timeSeriesType.MinValue) / interval);
				if (count > maxCount)
				{
					maxCount = count;
				}
			}
		}
		return maxCount;
	}

	/// <summary>
	/// Starts from the series' own min and max and applies parseable min and max box values. A min
	/// at or above the series max, or a max at or below the resulting min, throws. With a series
	/// 0–10, min "2" and max "8" give 2–8, while min "12" throws.
	/// </summary>
	internal void GetValueRange(TimeSeriesType series, out float minValue, out float maxValue)
	{
		minValue = series.MinValue;
		maxValue = series.MaxValue;
		if (!string.IsNullOrEmpty(txtMin.Text) && AppHelpers.TryParseFloat(txtMin.Text, out float result))
		{
			if (result < maxValue)
			{
				minValue = result;
			}
			else
			{
				throw new Exception(series.ID + AppConstants.ColonSeparator() + "Invalid min value: " + result.ToString() + $" (>{maxValue})");
			}
		}
		if (string.IsNullOrEmpty(txtMax.Text) || !AppHelpers.TryParseFloat(txtMax.Text, out result))
		{
			return;
		}
		if (result > minValue)
		{
			maxValue = result;
			return;
		}
		throw new Exception(series.ID + AppConstants.ColonSeparator() + "Invalid max value: " + result.ToString() + $" (<{minValue})");
	}

	/// <summary>
	/// Stores the analysis inputs in GraphFavorite fields whose names do not match their content;
	/// for example, Dataset holds the min box and LogScale holds the mode. RestoreSettings must
	/// read the same pairing.
	/// </summary>
	internal GraphFavorite CaptureSettings(string name)
	{
		GraphFavorite favorite = new GraphFavorite(name);
		favorite.Dataset = txtMin.Text;
		favorite.Series = txtMax.Text;
		favorite.Start = cmbBaseline.Text;
		favorite.End = txtLow.Text;
		favorite.Interval = txtHigh.Text;
		favorite.Units = txtControlLevel.Text;
		favorite.ShowLegend = chkEvents.Checked;
		favorite.Stage = ProcessStage.Value2;
		favorite.ShowMarkers = chkAnalysis.Checked;
		favorite.ShowGrid = chkShowRange.Checked;
		favorite.LogScale = optHydro.Checked;
		favorite.Heading = cmbFullControl.Text;
		favorite.Description = cmbNoControl.Text;
		favorite.ShowAverage = chkQ2Q10.Checked;
		favorite.ShowMinimum = chkQCustom.Checked;
		favorite.Caption = txtx.Text;
		favorite.Footnote = txty.Text;
		return favorite;
	}

	/// <summary>
	/// suppressEvents only mutes handlers that test it, the combo and event-list ones. Text and
	/// check handlers such as txtControlLevel_TextChanged still run and may render. Errors are
	/// swallowed and the flag is cleared in finally.
	/// </summary>
	internal void RestoreSettings(GraphFavorite favorite)
	{
		try
		{
			suppressEvents = true;
			txtMin.Text = favorite.Dataset;
			txtMax.Text = favorite.Series;
			cmbBaseline.DisplayText(favorite.Start);
			txtLow.Text = favorite.End;
			txtHigh.Text = favorite.Interval;
			txtControlLevel.Text = favorite.Units;
			chkAnalysis.Checked = favorite.ShowMarkers;
			chkShowRange.Checked = favorite.ShowGrid;
			optHydro.Checked = favorite.LogScale;
			optDurationControl.Checked = !favorite.LogScale;
			cmbFullControl.DisplayText(favorite.Heading);
			cmbNoControl.DisplayText(favorite.Description);
			chkQ2Q10.Checked = favorite.ShowAverage;
			chkQCustom.Checked = favorite.ShowMinimum;
			txtx.Text = favorite.Caption;
			txty.Text = favorite.Footnote;
		}
		catch
		{
		}
		finally
		{
			suppressEvents = false;
		}
	}

	/// <summary>
	/// Restores the previous suppression state instead of clearing it, so it can run inside another
	/// suppressed block.
	/// </summary>
	internal void PopulateGroups(Dictionary<string, SeriesStyle> styles)
	{
		bool flag = suppressEvents;
		try
		{
			suppressEvents = true;
			GigaChart.PopulateEventList(cmbGroup, styles);
		}
		finally
		{
			suppressEvents = flag;
		}
	}

	/// <summary>
	/// The event list must be rebuilt for the new group before rendering, because RenderPlot reads
	/// the events from the list items.
	/// </summary>
	private void cmbGroup_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (!suppressEvents)
		{
			RefreshEventList();
			RenderPlot();
		}
	}

	private void btnReport_Click(object sender, EventArgs e)
	{
		ShowHydromodificationReport();
	}

	private void btnReport2_Click(object sender, EventArgs e)
	{
		ShowDurationControlReport();
	}

	private void chkEvents_CheckedChanged(object sender, EventArgs e)
	{
		pnlEvents.Enabled = chkEvents.Checked;
		RenderPlot();
	}

	private void OnEventTypeChanged(object sender, EventArgs e)
	{
		RenderPlot();
	}

	private void chkAnalysis_CheckedChanged(object sender, EventArgs e)
	{
		UpdateAnalysisPanels();
		RenderPlot();
	}

	private void chkShowRange_CheckedChanged(object sender, EventArgs e)
	{
		RedrawAnnotations();
	}

	private void chkQ2Q10_CheckedChanged(object sender, EventArgs e)
	{
		DrawReturnPeriodLines();
	}

	/// <summary>
	/// Clears the shared lists first, so each group starts fresh. For every point with a value that
	/// is neither -99999 nor zero or below, it records the threshold and the value scaled by both
	/// factors. A value of 10 with 0.75 and 1.25 gives 7.5 and 12.5.
	/// </summary>
	private void CollectRangeBand(ExceedanceSeries series, ref AnnotationBuildState state)
	{
		state.Probabilities.Clear();
		state.UpperBand.Clear();
		state.LowerBand.Clear();
		for (int i = 0; i < series.Values.Length; i++)
		{
			if (series.Values[i] != -99999f && series.Values[i] > 0f)
			{
				state.Probabilities.Add(series.Thresholds[i]);
				state.ScratchValue = series.Values[i] * state.UpperFactor;
				state.UpperBand.Add(state.ScratchValue);
				state.ScratchValue = series.Values[i] * state.LowerFactor;
				state.LowerBand.Add(state.ScratchValue);
			}
		}
	}

	/// <summary>
	/// Needs at least two points. It walks the lower band forward and then the upper band backward,
	/// so the outline runs out along one edge and returns along the other. The first point, the
	/// closing point and the points between each get their own annotation type.
	/// </summary>
	private void DrawRangeBand(ref AnnotationBuildState state)
	{
		if (state.LowerBand.Count < 2)
		{
			return;
		}
		for (int i = 0; i < state.LowerBand.Count; i++)
		{
			AddBandPoint(state.LowerBand[i], state.Probabilities[i], (i == 0) ? 74 : 75, ref state);
		}
		for (int j = state.UpperBand.Count - 1; j >= 0; j--)
		{
			AddBandPoint(state.UpperBand[j], state.Probabilities[j], (j == 0) ? 76 : 75, ref state);
		}
	}

	/// <summary>
	/// Without switching, the band value goes on X and the threshold on Y; with switching they
	/// trade axes, matching LoadChartData.
	/// </summary>
	private void AddBandPoint(float value, float probability, int annotationType, ref AnnotationBuildState state)
	{
		state.AnnotationIndex++;
		if (chkSwitchXY.Checked)
		{
			chart.PeAnnotation.Graph.X[state.AnnotationIndex] = probability;
			chart.PeAnnotation.Graph.Y[state.AnnotationIndex] = value;
		}
		else
		{
			chart.PeAnnotation.Graph.X[state.AnnotationIndex] = value;
			chart.PeAnnotation.Graph.Y[state.AnnotationIndex] = probability;
		}
		chart.PeAnnotation.Graph.Type[state.AnnotationIndex] = annotationType;
		chart.PeAnnotation.Graph.Color[state.AnnotationIndex] = state.BandColor;
		chart.PeAnnotation.Graph.Text[state.AnnotationIndex] = "";
		chart.PeAnnotation.Graph.Axis[state.AnnotationIndex] = 0;
	}

	/// <summary>
	/// One horizontal line across the table at each recorded row edge, then one vertical line at
	/// MarkerX spanning the table height.
	/// </summary>
	private void DrawSummaryLines(ref SummaryLineState state)
	{
		for (int i = 0; i < state.Ticks.Count; i++)
		{
			AddLineAnnotation(ref state.AnnotationIndex, Color.Gray, state.StartX, state.Ticks[i], state.EndX, state.Ticks[i]);
		}
		AddLineAnnotation(ref state.AnnotationIndex, Color.Gray, state.MarkerX, state.MarkerTop, state.MarkerX, state.MarkerBottom);
	}

	/// <summary>
	/// A single group with one entry per loaded series, in list order. The first series sets the
	/// title. Each entry keeps the series' own display name.
	/// </summary>
	private void BuildContinuousSeries(ref SeriesBuildState state)
	{
		seriesGroups = new List<ExceedanceSeries>[1];
		seriesGroups[0] = new List<ExceedanceSeries>();
		for (int i = 0; i < formMain.Graph.timeSeriesTypes.Count; i++)
		{
			state.SourceSeries = formMain.Graph.timeSeriesTypes[i];
			if (!state.SourceSeries.IsLoaded)
			{
				state.SourceSeries.EnsureLoaded();
			}
			if (i == 0)
			{
				SetMainTitle(state.SourceSeries);
			}
			state.TargetSeries = MergeEventPeriods(state.SourceSeries, state.Events);
			AddSeries(seriesGroups[0], null, ref state);
		}
	}

	/// <summary>
	/// One group per event. Each series is clipped to the event's window and renamed with the
	/// event's start, or with the series ID followed by the start when several series are loaded.
	/// </summary>
	private void BuildEventSeries(ref SeriesBuildState state)
	{
		bool flag = true;
		seriesGroups = new List<ExceedanceSeries>[state.Events.Count];
		for (int i = 0; i < state.Events.Count; i++)
		{
			seriesGroups[i] = new List<ExceedanceSeries>();
			for (int j = 0; j < formMain.Graph.timeSeriesTypes.Count; j++)
			{
				state.SourceSeries = formMain.Graph.timeSeriesTypes[j];
				if (!state.SourceSeries.IsLoaded)
				{
					state.SourceSeries.EnsureLoaded();
				}
				state.TargetSeries = new TimeSeriesType();
				GigaChart.CopySeriesWithSuffix(state.SourceSeries, state.TargetSeries, state.Events[i].StartTime, state.Events[i].EndTime, true, ref flag);
				state.TargetSeries.Fn = state.SourceSeries.Fn;
				if (formMain.Graph.timeSeriesTypes.Count == 1)
				{
					state.TargetSeries.ID = state.Events[i].FormatStart();
				}
				else
				{
					state.TargetSeries.ID = state.SourceSeries.ID + string.Format(" ({0})", state.Events[i].FormatStart());
				}
				AddSeries(seriesGroups[i], state.TargetSeries.ID, ref state);
			}
		}
	}

	/// <summary>
	/// The display name is assigned last, so an explicit name replaces whatever DisplayName the
	/// earlier calls left.
	/// </summary>
	private void AddSeries(List<ExceedanceSeries> target, string displayName, ref SeriesBuildState state)
	{
		ExceedanceSeries series = new ExceedanceSeries(state.TargetSeries);
		series.LoadSourceInfo(state.SourceSeries);
		series.ApplyDisplayStyle(this, state.SourceSeries);
		series.BuildExceedance(state.Interval, state.PointCount, chkNormalize.Checked, this);
		if (displayName != null)
		{
			series.DisplayName = displayName;
		}
		target.Add(series);
	}

	/// <summary>
	/// Before the next segment is appended, if the data so far ends on a positive value and has at
	/// least two points, a zero is added one sample step after its last time, provided that is
	/// before the next segment starts. If the next segment starts positive, a second zero is added
	/// one step before its start. For example, 10:00, 10:05 ending at 2, then a segment from 11:00
	/// at 3, adds zeros at 10:10 and 10:55.
	/// </summary>
	private static void AppendGap(ref MergeState merge, ref GapState gap)
	{
		int num = gap.Values.Count - 1;
		if (gap.Times.Count > 1 && gap.Values[num] > 0f)
		{
			DateTime dateTime = gap.Times[num];
			TimeSpan timeSpan = dateTime - gap.Times[num - 1];
			dateTime = dateTime.Add(timeSpan);
			if (merge.Series.Time != null && merge.Series.Time.Length != 0 && dateTime < merge.Series.Time[0])
			{
				gap.Times.Add(dateTime);
				gap.Values.Add(0f);
				if (merge.Series.Value[0] > 0f)
				{
					DateTime dateTime2 = merge.Series.Time[0].Add(-timeSpan);
					if (dateTime2 > dateTime)
					{
						gap.Times.Add(dateTime2);
						gap.Values.Add(0f);
					}
				}
			}
		}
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
	/// Designer layout. The placeholder captions set here are replaced by ApplyLocalizedText.
	/// </summary>
	private void InitializeComponent()
	{
		lblExceedance = new System.Windows.Forms.Label();
		optByNumber = new Nevron.UI.WinForm.Controls.NRadioButton();
		optByInterval = new Nevron.UI.WinForm.Controls.NRadioButton();
		chkLogDuration = new Nevron.UI.WinForm.Controls.NCheckBox();
		chkLogFunction = new Nevron.UI.WinForm.Controls.NCheckBox();
		chkPercentFunction = new Nevron.UI.WinForm.Controls.NCheckBox();
		chkAllEvents = new Nevron.UI.WinForm.Controls.NCheckBox();
		chkSwitchXY = new Nevron.UI.WinForm.Controls.NCheckBox();
		lblDuration = new System.Windows.Forms.Label();
		lblFunction = new System.Windows.Forms.Label();
		chkPercentDuration = new Nevron.UI.WinForm.Controls.NCheckBox();
		chkNormalize = new Nevron.UI.WinForm.Controls.NCheckBox();
		lblRange = new System.Windows.Forms.Label();
		lblMin = new System.Windows.Forms.Label();
		lblMax = new System.Windows.Forms.Label();
		btnReport = new Nevron.UI.WinForm.Controls.NButton();
		lblBaseline = new System.Windows.Forms.Label();
		lblPercent = new System.Windows.Forms.Label();
		lblHighUnits = new System.Windows.Forms.Label();
		lblLowUnits = new System.Windows.Forms.Label();
		lblControlLevel = new System.Windows.Forms.Label();
		lblHigh = new System.Windows.Forms.Label();
		lblLow = new System.Windows.Forms.Label();
		btnReport2 = new Nevron.UI.WinForm.Controls.NButton();
		lblNoControl = new System.Windows.Forms.Label();
		lblFullControl = new System.Windows.Forms.Label();
		pnlEvents = new System.Windows.Forms.Panel();
		lblGroup = new System.Windows.Forms.Label();
		lblType = new System.Windows.Forms.Label();
		pnlDurationControl = new System.Windows.Forms.Panel();
		pnlHydromodification = new System.Windows.Forms.Panel();
		chkShowRange = new Nevron.UI.WinForm.Controls.NCheckBox();
		chkEvents = new Nevron.UI.WinForm.Controls.NCheckBox();
		chkAnalysis = new Nevron.UI.WinForm.Controls.NCheckBox();
		pnlAnalysisType = new System.Windows.Forms.Panel();
		optDurationControl = new Nevron.UI.WinForm.Controls.NRadioButton();
		optHydro = new Nevron.UI.WinForm.Controls.NRadioButton();
		chkQ2Q10 = new Nevron.UI.WinForm.Controls.NCheckBox();
		chkQCustom = new Nevron.UI.WinForm.Controls.NCheckBox();
		lblX = new System.Windows.Forms.Label();
		lbly = new System.Windows.Forms.Label();
		txty = new CaptionTextBox();
		txtx = new CaptionTextBox();
		txtHigh = new CaptionTextBox();
		cmbBaseline = new ItemGridControl();
		txtLow = new CaptionTextBox();
		txtControlLevel = new CaptionTextBox();
		cmbFullControl = new ItemGridControl();
		cmbNoControl = new ItemGridControl();
		cmbGroup = new ComboBoxWithDefaultText();
		cmbEventType = new ItemGridControl();
		lstEvents = new ThemedListBox();
		txtMax = new CaptionTextBox();
		txtMin = new CaptionTextBox();
		txtNumber = new CaptionTextBox();
		txtInterval = new CaptionTextBox();
		pnlEvents.SuspendLayout();
		pnlDurationControl.SuspendLayout();
		pnlHydromodification.SuspendLayout();
		pnlAnalysisType.SuspendLayout();
		SuspendLayout();
		lblExceedance.AutoSize = true;
		lblExceedance.Location = new System.Drawing.Point(13, 100);
		lblExceedance.Name = "lblExceedance";
		lblExceedance.Size = new System.Drawing.Size(65, 13);
		lblExceedance.TabIndex = 13;
		lblExceedance.Text = "place holder";
		optByNumber.ButtonProperties.BorderOffset = 2;
		optByNumber.Location = new System.Drawing.Point(33, 145);
		optByNumber.Name = "optByNumber";
		optByNumber.Size = new System.Drawing.Size(104, 17);
		optByNumber.TabIndex = 9;
		optByNumber.Text = "place holder";
		optByInterval.ButtonProperties.BorderOffset = 2;
		optByInterval.Location = new System.Drawing.Point(33, 122);
		optByInterval.Name = "optByInterval";
		optByInterval.Size = new System.Drawing.Size(104, 17);
		optByInterval.TabIndex = 7;
		optByInterval.Text = "place holder";
		chkLogDuration.ButtonProperties.BorderOffset = 2;
		chkLogDuration.Location = new System.Drawing.Point(33, 31);
		chkLogDuration.Name = "chkLogDuration";
		chkLogDuration.Size = new System.Drawing.Size(104, 17);
		chkLogDuration.TabIndex = 1;
		chkLogDuration.Text = "registro";
		chkLogFunction.ButtonProperties.BorderOffset = 2;
		chkLogFunction.Location = new System.Drawing.Point(158, 31);
		chkLogFunction.Name = "chkLogFunction";
		chkLogFunction.Size = new System.Drawing.Size(104, 17);
		chkLogFunction.TabIndex = 4;
		chkLogFunction.Text = "registro";
		chkPercentFunction.ButtonProperties.BorderOffset = 2;
		chkPercentFunction.Location = new System.Drawing.Point(158, 53);
		chkPercentFunction.Name = "chkPercentFunction";
		chkPercentFunction.Size = new System.Drawing.Size(104, 17);
		chkPercentFunction.TabIndex = 5;
		chkPercentFunction.Text = "pourcentage";
		chkAllEvents.ButtonProperties.BorderOffset = 2;
		chkAllEvents.Location = new System.Drawing.Point(17, 182);
		chkAllEvents.Name = "chkAllEvents";
		chkAllEvents.Size = new System.Drawing.Size(104, 17);
		chkAllEvents.TabIndex = 19;
		chkAllEvents.Text = "place holder";
		chkSwitchXY.ButtonProperties.BorderOffset = 2;
		chkSwitchXY.Location = new System.Drawing.Point(33, 75);
		chkSwitchXY.Name = "chkSwitchXY";
		chkSwitchXY.Size = new System.Drawing.Size(104, 17);
		chkSwitchXY.TabIndex = 3;
		chkSwitchXY.Text = "y-axis";
		lblDuration.AutoSize = true;
		lblDuration.Location = new System.Drawing.Point(13, 12);
		lblDuration.Name = "lblDuration";
		lblDuration.Size = new System.Drawing.Size(65, 13);
		lblDuration.TabIndex = 17;
		lblDuration.Text = "place holder";
		lblFunction.AutoSize = true;
		lblFunction.Location = new System.Drawing.Point(138, 12);
		lblFunction.Name = "lblFunction";
		lblFunction.Size = new System.Drawing.Size(65, 13);
		lblFunction.TabIndex = 18;
		lblFunction.Text = "place holder";
		chkPercentDuration.ButtonProperties.BorderOffset = 2;
		chkPercentDuration.Location = new System.Drawing.Point(33, 53);
		chkPercentDuration.Name = "chkPercentDuration";
		chkPercentDuration.Size = new System.Drawing.Size(104, 17);
		chkPercentDuration.TabIndex = 2;
		chkPercentDuration.Text = "pourcentage";
		chkNormalize.ButtonProperties.BorderOffset = 2;
		chkNormalize.Location = new System.Drawing.Point(158, 75);
		chkNormalize.Name = "chkNormalize";
		chkNormalize.Size = new System.Drawing.Size(104, 17);
		chkNormalize.TabIndex = 6;
		chkNormalize.Text = "y-axis";
		lblRange.AutoSize = true;
		lblRange.Location = new System.Drawing.Point(13, 173);
		lblRange.Name = "lblRange";
		lblRange.Size = new System.Drawing.Size(65, 13);
		lblRange.TabIndex = 21;
		lblRange.Text = "place holder";
		lblMin.AutoSize = true;
		lblMin.Location = new System.Drawing.Point(30, 195);
		lblMin.Name = "lblMin";
		lblMin.Size = new System.Drawing.Size(65, 13);
		lblMin.TabIndex = 22;
		lblMin.Text = "place holder";
		lblMax.AutoSize = true;
		lblMax.Location = new System.Drawing.Point(30, 219);
		lblMax.Name = "lblMax";
		lblMax.Size = new System.Drawing.Size(65, 13);
		lblMax.TabIndex = 23;
		lblMax.Text = "place holder";
		btnReport.Location = new System.Drawing.Point(155, 184);
		btnReport.Name = "btnReport";
		btnReport.Size = new System.Drawing.Size(75, 23);
		btnReport.TabIndex = 36;
		btnReport.Text = "Report";
		btnReport.UseVisualStyleBackColor = false;
		lblBaseline.AutoSize = true;
		lblBaseline.Location = new System.Drawing.Point(16, 6);
		lblBaseline.Name = "lblBaseline";
		lblBaseline.Size = new System.Drawing.Size(78, 13);
		lblBaseline.TabIndex = 39;
		lblBaseline.Text = "Hyplace holder";
		lblPercent.AutoSize = true;
		lblPercent.Location = new System.Drawing.Point(229, 87);
		lblPercent.Name = "lblPercent";
		lblPercent.Size = new System.Drawing.Size(15, 13);
		lblPercent.TabIndex = 35;
		lblPercent.Text = "%";
		lblHighUnits.AutoSize = true;
		lblHighUnits.Location = new System.Drawing.Point(229, 60);
		lblHighUnits.Name = "lblHighUnits";
		lblHighUnits.Size = new System.Drawing.Size(65, 13);
		lblHighUnits.TabIndex = 34;
		lblHighUnits.Text = "place holder";
		lblLowUnits.AutoSize = true;
		lblLowUnits.Location = new System.Drawing.Point(229, 33);
		lblLowUnits.Name = "lblLowUnits";
		lblLowUnits.Size = new System.Drawing.Size(65, 13);
		lblLowUnits.TabIndex = 33;
		lblLowUnits.Text = "place holder";
		lblControlLevel.AutoSize = true;
		lblControlLevel.Location = new System.Drawing.Point(16, 87);
		lblControlLevel.Name = "lblControlLevel";
		lblControlLevel.Size = new System.Drawing.Size(65, 13);
		lblControlLevel.TabIndex = 32;
		lblControlLevel.Text = "place holder";
		lblHigh.AutoSize = true;
		lblHigh.Location = new System.Drawing.Point(16, 60);
		lblHigh.Name = "lblHigh";
		lblHigh.Size = new System.Drawing.Size(65, 13);
		lblHigh.TabIndex = 30;
		lblHigh.Text = "place holder";
		lblLow.AutoSize = true;
		lblLow.Location = new System.Drawing.Point(16, 33);
		lblLow.Name = "lblLow";
		lblLow.Size = new System.Drawing.Size(65, 13);
		lblLow.TabIndex = 29;
		lblLow.Text = "place holder";
		btnReport2.Location = new System.Drawing.Point(155, 57);
		btnReport2.Name = "btnReport2";
		btnReport2.Size = new System.Drawing.Size(75, 23);
		btnReport2.TabIndex = 27;
		btnReport2.Text = "Report";
		btnReport2.UseVisualStyleBackColor = false;
		lblNoControl.AutoSize = true;
		lblNoControl.Location = new System.Drawing.Point(16, 33);
		lblNoControl.Name = "lblNoControl";
		lblNoControl.Size = new System.Drawing.Size(65, 13);
		lblNoControl.TabIndex = 45;
		lblNoControl.Text = "place holder";
		lblFullControl.AutoSize = true;
		lblFullControl.Location = new System.Drawing.Point(16, 6);
		lblFullControl.Name = "lblFullControl";
		lblFullControl.Size = new System.Drawing.Size(65, 13);
		lblFullControl.TabIndex = 43;
		lblFullControl.Text = "place holder";
		pnlEvents.Controls.Add(lblGroup);
		pnlEvents.Controls.Add(cmbGroup);
		pnlEvents.Controls.Add(lblType);
		pnlEvents.Controls.Add(cmbEventType);
		pnlEvents.Controls.Add(lstEvents);
		pnlEvents.Controls.Add(chkAllEvents);
		pnlEvents.Location = new System.Drawing.Point(256, 33);
		pnlEvents.Name = "pnlEvents";
		pnlEvents.Size = new System.Drawing.Size(252, 208);
		pnlEvents.TabIndex = 16;
		lblGroup.AutoSize = true;
		lblGroup.Location = new System.Drawing.Point(16, 36);
		lblGroup.Name = "lblGroup";
		lblGroup.Size = new System.Drawing.Size(35, 13);
		lblGroup.TabIndex = 43;
		lblGroup.Text = "Event";
		lblType.AutoSize = true;
		lblType.Location = new System.Drawing.Point(16, 9);
		lblType.Name = "lblType";
		lblType.Size = new System.Drawing.Size(31, 13);
		lblType.TabIndex = 41;
		lblType.Text = "Type";
		pnlDurationControl.Controls.Add(btnReport2);
		pnlDurationControl.Controls.Add(lblNoControl);
		pnlDurationControl.Controls.Add(cmbFullControl);
		pnlDurationControl.Controls.Add(cmbNoControl);
		pnlDurationControl.Controls.Add(lblFullControl);
		pnlDurationControl.Location = new System.Drawing.Point(951, 296);
		pnlDurationControl.Name = "pnlDurationControl";
		pnlDurationControl.Size = new System.Drawing.Size(384, 111);
		pnlDurationControl.TabIndex = 25;
		pnlHydromodification.Controls.Add(lbly);
		pnlHydromodification.Controls.Add(chkShowRange);
		pnlHydromodification.Controls.Add(txty);
		pnlHydromodification.Controls.Add(btnReport);
		pnlHydromodification.Controls.Add(lblX);
		pnlHydromodification.Controls.Add(lblBaseline);
		pnlHydromodification.Controls.Add(txtx);
		pnlHydromodification.Controls.Add(txtHigh);
		pnlHydromodification.Controls.Add(chkQCustom);
		pnlHydromodification.Controls.Add(cmbBaseline);
		pnlHydromodification.Controls.Add(chkQ2Q10);
		pnlHydromodification.Controls.Add(txtLow);
		pnlHydromodification.Controls.Add(lblPercent);
		pnlHydromodification.Controls.Add(lblLow);
		pnlHydromodification.Controls.Add(lblHighUnits);
		pnlHydromodification.Controls.Add(lblHigh);
		pnlHydromodification.Controls.Add(lblLowUnits);
		pnlHydromodification.Controls.Add(txtControlLevel);
		pnlHydromodification.Controls.Add(lblControlLevel);
		pnlHydromodification.Location = new System.Drawing.Point(518, 59);
		pnlHydromodification.Name = "pnlHydromodification";
		pnlHydromodification.Size = new System.Drawing.Size(609, 212);
		pnlHydromodification.TabIndex = 25;
		chkShowRange.ButtonProperties.BorderOffset = 2;
		chkShowRange.Location = new System.Drawing.Point(153, 109);
		chkShowRange.Name = "chkShowRange";
		chkShowRange.Size = new System.Drawing.Size(104, 17);
		chkShowRange.TabIndex = 29;
		chkShowRange.Text = "place holder";
		chkEvents.ButtonProperties.BorderOffset = 2;
		chkEvents.Location = new System.Drawing.Point(256, 12);
		chkEvents.Name = "chkEvents";
		chkEvents.Size = new System.Drawing.Size(104, 17);
		chkEvents.TabIndex = 15;
		chkEvents.Text = "Events based";
		chkAnalysis.ButtonProperties.BorderOffset = 2;
		chkAnalysis.Location = new System.Drawing.Point(518, 12);
		chkAnalysis.Name = "chkAnalysis";
		chkAnalysis.Size = new System.Drawing.Size(104, 17);
		chkAnalysis.TabIndex = 22;
		chkAnalysis.Text = "Analysis";
		pnlAnalysisType.Controls.Add(optDurationControl);
		pnlAnalysisType.Controls.Add(optHydro);
		pnlAnalysisType.Location = new System.Drawing.Point(653, 10);
		pnlAnalysisType.Name = "pnlAnalysisType";
		pnlAnalysisType.Size = new System.Drawing.Size(295, 50);
		pnlAnalysisType.TabIndex = 23;
		optDurationControl.ButtonProperties.BorderOffset = 2;
		optDurationControl.Location = new System.Drawing.Point(16, 26);
		optDurationControl.Name = "optDurationControl";
		optDurationControl.Size = new System.Drawing.Size(104, 17);
		optDurationControl.TabIndex = 24;
		optDurationControl.Text = "Duration control";
		optHydro.ButtonProperties.BorderOffset = 2;
		optHydro.Location = new System.Drawing.Point(16, 3);
		optHydro.Name = "optHydro";
		optHydro.Size = new System.Drawing.Size(104, 17);
		optHydro.TabIndex = 23;
		optHydro.Text = "Hydromodification";
		chkQ2Q10.ButtonProperties.BorderOffset = 2;
		chkQ2Q10.Location = new System.Drawing.Point(153, 132);
		chkQ2Q10.Name = "chkQ2Q10";
		chkQ2Q10.Size = new System.Drawing.Size(104, 17);
		chkQ2Q10.TabIndex = 30;
		chkQ2Q10.Text = "pourcentage";
		chkQCustom.ButtonProperties.BorderOffset = 2;
		chkQCustom.Location = new System.Drawing.Point(153, 155);
		chkQCustom.Name = "chkQCustom";
		chkQCustom.Size = new System.Drawing.Size(104, 17);
		chkQCustom.TabIndex = 31;
		chkQCustom.Text = "pourcentage";
		lblX.AutoSize = true;
		lblX.Location = new System.Drawing.Point(286, 159);
		lblX.Name = "lblX";
		lblX.Size = new System.Drawing.Size(15, 13);
		lblX.TabIndex = 29;
		lblX.Text = "x:";
		lbly.AutoSize = true;
		lbly.Location = new System.Drawing.Point(392, 159);
		lbly.Name = "lbly";
		lbly.Size = new System.Drawing.Size(15, 13);
		lbly.TabIndex = 31;
		lbly.Text = "y:";
		txty.Caption = null;
		txty.SetPasteFilterEnabled(false);
		txty.Location = new System.Drawing.Point(414, 157);
		txty.Name = "txty";
		txty.Size = new System.Drawing.Size(54, 18);
		txty.TabIndex = 33;
		txtx.Caption = null;
		txtx.SetPasteFilterEnabled(false);
		txtx.Location = new System.Drawing.Point(308, 157);
		txtx.Name = "txtx";
		txtx.Size = new System.Drawing.Size(54, 18);
		txtx.TabIndex = 32;
		txtHigh.Caption = null;
		txtHigh.SetPasteFilterEnabled(false);
		txtHigh.Location = new System.Drawing.Point(155, 57);
		txtHigh.Name = "txtHigh";
		txtHigh.Size = new System.Drawing.Size(68, 18);
		txtHigh.TabIndex = 27;
		cmbBaseline.IsHighlighted(false);
		cmbBaseline.HighlightColor(System.Drawing.Color.White);
		cmbBaseline.Caption(null);
		cmbBaseline.PopupWidth(188);
		cmbBaseline.IsActive(true);
		cmbBaseline.Location = new System.Drawing.Point(155, 3);
		cmbBaseline.Name = "cmbBaseline";
		cmbBaseline.Size = new System.Drawing.Size(188, 21);
		cmbBaseline.TabIndex = 25;
		txtLow.Caption = null;
		txtLow.SetPasteFilterEnabled(false);
		txtLow.Location = new System.Drawing.Point(155, 30);
		txtLow.Name = "txtLow";
		txtLow.Size = new System.Drawing.Size(68, 18);
		txtLow.TabIndex = 26;
		txtControlLevel.Caption = null;
		txtControlLevel.SetPasteFilterEnabled(false);
		txtControlLevel.Location = new System.Drawing.Point(155, 84);
		txtControlLevel.Name = "txtControlLevel";
		txtControlLevel.Size = new System.Drawing.Size(68, 18);
		txtControlLevel.TabIndex = 28;
		cmbFullControl.IsHighlighted(false);
		cmbFullControl.HighlightColor(System.Drawing.Color.White);
		cmbFullControl.Caption(null);
		cmbFullControl.PopupWidth(188);
		cmbFullControl.IsActive(true);
		cmbFullControl.Location = new System.Drawing.Point(155, 3);
		cmbFullControl.Name = "cmbFullControl";
		cmbFullControl.Size = new System.Drawing.Size(188, 21);
		cmbFullControl.TabIndex = 25;
		cmbNoControl.IsHighlighted(false);
		cmbNoControl.HighlightColor(System.Drawing.Color.White);
		cmbNoControl.Caption(null);
		cmbNoControl.PopupWidth(188);
		cmbNoControl.IsActive(true);
		cmbNoControl.Location = new System.Drawing.Point(155, 30);
		cmbNoControl.Name = "cmbNoControl";
		cmbNoControl.Size = new System.Drawing.Size(188, 21);
		cmbNoControl.TabIndex = 26;
		cmbGroup.DefaultText = null;
		cmbGroup.ListProperties.CheckBoxDataMember = "";
		cmbGroup.ListProperties.DataSource = null;
		cmbGroup.ListProperties.DisplayMember = "";
		cmbGroup.Location = new System.Drawing.Point(106, 33);
		cmbGroup.Name = "cmbGroup";
		cmbGroup.SetDropDownOffset(0);
		cmbGroup.Size = new System.Drawing.Size(139, 21);
		cmbGroup.TabIndex = 17;
		cmbEventType.IsHighlighted(false);
		cmbEventType.HighlightColor(System.Drawing.Color.White);
		cmbEventType.Caption(null);
		cmbEventType.PopupWidth(139);
		cmbEventType.IsActive(true);
		cmbEventType.Location = new System.Drawing.Point(106, 6);
		cmbEventType.Name = "cmbEventType";
		cmbEventType.Size = new System.Drawing.Size(139, 21);
		cmbEventType.TabIndex = 16;
		lstEvents.CheckBoxDataMember = "";
		lstEvents.CheckBoxes = true;
		lstEvents.IntegralHeight = false;
		lstEvents.Location = new System.Drawing.Point(19, 59);
		lstEvents.Name = "lstEvents";
		lstEvents.ShowFocusRect = true;
		lstEvents.Size = new System.Drawing.Size(226, 116);
		lstEvents.TabIndex = 18;
		txtMax.Caption = null;
		txtMax.SetPasteFilterEnabled(false);
		txtMax.Location = new System.Drawing.Point(160, 216);
		txtMax.Name = "txtMax";
		txtMax.Size = new System.Drawing.Size(68, 18);
		txtMax.TabIndex = 12;
		txtMin.Caption = null;
		txtMin.SetPasteFilterEnabled(false);
		txtMin.Location = new System.Drawing.Point(160, 192);
		txtMin.Name = "txtMin";
		txtMin.Size = new System.Drawing.Size(68, 18);
		txtMin.TabIndex = 11;
		txtNumber.Caption = null;
		txtNumber.SetPasteFilterEnabled(false);
		txtNumber.Location = new System.Drawing.Point(160, 145);
		txtNumber.Name = "txtNumber";
		txtNumber.Size = new System.Drawing.Size(68, 18);
		txtNumber.TabIndex = 10;
		txtInterval.Caption = null;
		txtInterval.SetPasteFilterEnabled(false);
		txtInterval.Location = new System.Drawing.Point(160, 121);
		txtInterval.Name = "txtInterval";
		txtInterval.Size = new System.Drawing.Size(68, 18);
		txtInterval.TabIndex = 8;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		Controls.Add(pnlAnalysisType);
		Controls.Add(chkAnalysis);
		Controls.Add(chkEvents);
		Controls.Add(pnlHydromodification);
		Controls.Add(pnlDurationControl);
		Controls.Add(pnlEvents);
		Controls.Add(lblMax);
		Controls.Add(lblMin);
		Controls.Add(lblRange);
		Controls.Add(txtMax);
		Controls.Add(txtMin);
		Controls.Add(chkNormalize);
		Controls.Add(chkPercentDuration);
		Controls.Add(lblFunction);
		Controls.Add(lblDuration);
		Controls.Add(chkSwitchXY);
		Controls.Add(txtNumber);
		Controls.Add(txtInterval);
		Controls.Add(lblExceedance);
		Controls.Add(optByNumber);
		Controls.Add(optByInterval);
		Controls.Add(chkLogDuration);
		Controls.Add(chkLogFunction);
		Controls.Add(chkPercentFunction);
		Name = "ExceedancePlot";
		Size = new System.Drawing.Size(1381, 472);
		pnlEvents.ResumeLayout(false);
		pnlEvents.PerformLayout();
		pnlDurationControl.ResumeLayout(false);
		pnlDurationControl.PerformLayout();
		pnlHydromodification.ResumeLayout(false);
		pnlHydromodification.PerformLayout();
		pnlAnalysisType.ResumeLayout(false);
		ResumeLayout(false);
		PerformLayout();
	}

	private CaptionTextBox txtNumber;

	private CaptionTextBox txtInterval;

	private System.Windows.Forms.Label lblExceedance;

	private NRadioButton optByNumber;

	private NRadioButton optByInterval;

	private NCheckBox chkLogDuration;

	private NCheckBox chkLogFunction;

	private NCheckBox chkPercentFunction;

	/// <summary>
	/// Checkbox list whose items carry their StormEvent in Tag.
	/// </summary>
	private ThemedListBox lstEvents;

	private NCheckBox chkAllEvents;

	private NCheckBox chkSwitchXY;

	private System.Windows.Forms.Label lblDuration;

	private System.Windows.Forms.Label lblFunction;

	private NCheckBox chkPercentDuration;

	private NCheckBox chkNormalize;

	private CaptionTextBox txtMax;

	private CaptionTextBox txtMin;

	private System.Windows.Forms.Label lblRange;

	private System.Windows.Forms.Label lblMin;

	private System.Windows.Forms.Label lblMax;

	private System.Windows.Forms.Label lblHigh;

	private System.Windows.Forms.Label lblLow;

	private CaptionTextBox txtLow;

	private CaptionTextBox txtHigh;

	private System.Windows.Forms.Label lblBaseline;

	private ItemGridControl cmbBaseline;

	private System.Windows.Forms.Label lblPercent;

	private System.Windows.Forms.Label lblHighUnits;

	private System.Windows.Forms.Label lblLowUnits;

	private System.Windows.Forms.Label lblControlLevel;

	private CaptionTextBox txtControlLevel;

	private NButton btnReport;

	private System.Windows.Forms.Label lblNoControl;

	private ItemGridControl cmbNoControl;

	private System.Windows.Forms.Label lblFullControl;

	private ItemGridControl cmbFullControl;

	private NButton btnReport2;

	private System.Windows.Forms.Panel pnlEvents;

	private System.Windows.Forms.Label lblGroup;

	private ComboBoxWithDefaultText cmbGroup;

	private System.Windows.Forms.Label lblType;

	/// <summary>
	/// Index 0 merges the selected events into continuous series, and any other index plots each
	/// event separately.
	/// </summary>
	private ItemGridControl cmbEventType;

	private System.Windows.Forms.Panel pnlDurationControl;

	private System.Windows.Forms.Panel pnlHydromodification;

	private NCheckBox chkEvents;

	private NCheckBox chkAnalysis;

	private System.Windows.Forms.Panel pnlAnalysisType;

	private NRadioButton optDurationControl;

	private NRadioButton optHydro;

	private NCheckBox chkShowRange;

	private NCheckBox chkQ2Q10;

	private NCheckBox chkQCustom;

	private System.Windows.Forms.Label lblX;

	/// <summary>
	/// Fraction x of the custom quantile; values outside (0, 1) are reset to "1".
	/// </summary>
	private CaptionTextBox txtx;

	private System.Windows.Forms.Label lbly;

	/// <summary>
	/// Return period y in years, or in months with a trailing "m".
	/// </summary>
	private CaptionTextBox txty;

	/// <summary>
	/// Working state for DrawAcceptanceRange, passed by ref through CollectRangeBand, DrawRangeBand
	/// and AddBandPoint. AnnotationIndex holds the last slot written.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct AnnotationBuildState
	{
		public List<float> Probabilities;

		public List<float> UpperBand;

		public List<float> LowerBand;

		public float ScratchValue;

		public float UpperFactor;

		public float LowerFactor;

		public int AnnotationIndex;

		public ExceedancePlot Owner;

		public Color BandColor;
	}

	/// <summary>
	/// Table geometry in graph units. StartX and EndX bound the table, MarkerX is the column
	/// divider, MarkerTop is the top edge and MarkerBottom is the moving lower edge, and Ticks
	/// holds the y of each row separator.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct SummaryLineState
	{
		public ExceedancePlot Owner;

		public int AnnotationIndex;

		public double StartX;

		public List<double> Ticks;

		public double EndX;

		public double MarkerX;

		public double MarkerTop;

		public double MarkerBottom;
	}

	/// <summary>
	/// Inputs and the current series pair shared by BuildSeries, its two build paths and AddSeries.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct SeriesBuildState
	{
		public ExceedancePlot Owner;

		public TimeSeriesType SourceSeries;

		public TimeSeriesType TargetSeries;

		public List<DisaggregationEngine.StormEvent> Events;

		public float Interval;

		public int PointCount;
	}

	/// <summary>
	/// Holds the most recently clipped event segment while MergeEventPeriods and AppendGap join the
	/// segments.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct MergeState
	{
		public TimeSeriesType Series;
	}

	/// <summary>
	/// Accumulated times and values of the merged series. The two lists grow in step.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct GapState
	{
		public List<float> Values;

		public List<DateTime> Times;
	}
}
