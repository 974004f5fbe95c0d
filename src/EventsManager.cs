/*
 * A WinForms user control that keeps a set of storm events in a dictionary keyed by label and
 * shows them in a grid. It runs in one of two modes. After AttachMainForm it is in graph mode,
 * where the grid is filled by loader objects for the function or time series picked in cmbList.
 * After AttachSensitivityForm it binds a result table built by the sensitivity form. Most edits
 * follow the same path: change events, call RenumberEvents (which sorts the events and relabels
 * them 1..n), call RebuildGroupList, then call RefreshEventGrid. The shared suppressSelection flag
 * mutes the selection handlers while code changes grid rows or combo items itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;
using PCSWMM.Utility;

public partial class EventsManager : UserControl
{
	/// <summary>
	/// Lazily filled by EventTypeNames with ten localized names. ResetStaticCaches sets it back to
	/// null so the next call reloads it in the current language.
	/// </summary>
	private static string[] eventTypeNames;

	private static string autoGroupName;

	internal const int MaxEvents = 100;

	private static string noGroupLabel;

	private static string allGroupsLabel;

	private static string groupedByLabel;

	/// <summary>
	/// Name of the stored setting that holds the rounding interval in minutes. CreateCommands reads
	/// the same literal name and roundingCommand_Click writes it.
	/// </summary>
	private const string RoundEventKey = "Round Event";

	private const string ShowReturnPeriodKey = "Show Return Period";

	private const string ShowFrequencyKey = "Show Frequency";

	internal const string PlottingPositionKey = "Plotting Position";

	/// <summary>
	/// Lazily filled by GridColumnHeaders. Entries 4 and 6 end in a "{0}" placeholder that callers
	/// fill with string.Format; CreateEventTable passes an empty string for the headers it formats.
	/// </summary>
	private static string[] gridColumnHeaders;

	/// <summary>
	/// Grid column positions. Column 0 always holds the event label, and every method that maps a
	/// grid row back to an event looks the label up in events.
	/// </summary>
	internal const int EventIdColumn = 0;

	internal const int EventNameColumn = 1;

	internal const int EventDateColumn = 2;

	internal const int EventDurationColumn = 3;

	internal const int EventValueColumn = 4;

	internal const int EventRankColumn = 5;

	internal const int EventSeriesColumn = 6;

	internal const int EventNotesColumn = 7;

	/// <summary>
	/// Set from AppContext.MainForm in CreateCommands, then set again by whichever Attach method is
	/// called. Graph, ModelBridge and locationPaths are all read through it.
	/// </summary>
	private FormMain formMain;

	/// <summary>
	/// Only set by AttachSensitivityForm, so it stays null in graph mode. Several sensitivity-only
	/// branches use it without a null check because isGraphMode is false only after that attach.
	/// </summary>
	private FormSensitivity formSensitivity;

	/// <summary>
	/// Keys are event labels and always equal each StormEvent.Label. After RenumberEvents the
	/// labels are "1", "2", ... in start-time order. ShareStateWith can make two managers use the
	/// same dictionary instance.
	/// </summary>
	private Dictionary<string, DisaggregationEngine.StormEvent> events;

	/// <summary>
	/// True after AttachMainForm and false after AttachSensitivityForm; it stays false if neither
	/// has been called. Most handlers branch on it to choose between the graph and the sensitivity
	/// form.
	/// </summary>
	private bool isGraphMode;

	/// <summary>
	/// While true, dgvEvents_SelectionChanged, cmbGroup_SelectedIndexChanged, DeselectRowByName and
	/// part of cmbList_SelectedIndexChanged return early. Code that sets it usually saves the old
	/// value and restores it in a finally block.
	/// </summary>
	private bool suppressSelection;

	/// <summary>
	/// Maps group name to display style, ignoring case. RebuildGroupList replaces the dictionary
	/// but reuses the style objects of groups that still exist. SelectGroup and SelectGroups set
	/// IsHidden on the named entries.
	/// </summary>
	internal Dictionary<string, SeriesStyle> EventGroups;

	private NCommand editCommand;

	private NCommand statisticsCommand;

	private NCommand statisticsItemCommand1;

	private NCommand statisticsItemCommand2;

	private NCommand statisticsItemCommand3;

	private NCommand statisticsItemCommand4;

	private NCommand optionsCommand;

	private NCommand clearEventsCommand;

	private NCommand invertEventsCommand;

	private NCommand controlSeriesCommand;

	internal NCommand ShowChartCommand;

	internal NCommand ClearTitleCommand;

	private NCommand importEventsCommand;

	private NCommand saveAsCommand;

	/// <summary>
	/// Set by MarkChanged. Cleared only by a successful SaveToFile or by ClearAllEvents.
	/// </summary>
	private bool hasChanges;

	private DefaultSizeCommand roundingMenu;

	private NCommand round5Command;

	private NCommand round10Command;

	private NCommand round15Command;

	private NCommand round30Command;

	private NCommand round60Command;

	private NCommand roundDayCommand;

	/// <summary>
	/// RefreshEventGrid sets this back to null each time it runs.
	/// </summary>
	public string LastSelectedKey;

	/// <summary>
	/// Refilled by UpdateSelectedEvents from the group filter or the grid selection.
	/// GetActiveEvents returns this same list instance, not a copy.
	/// </summary>
	internal List<DisaggregationEngine.StormEvent> selectedEvents;

	private NCommand returnPeriodCommand;

	private NCommand frequencyCommand;

	private DefaultSizeCommand plottingPositionMenu;

	private NCommand cunnaneCommand;

	private NCommand californiaCommand;

	private NCommand unknownPositionCommand;

	private NCommand hazenCommand;

	private NCommand chegodayevCommand;

	private NCommand weibullCommand;

	private NCommand blomCommand;

	private NCommand gringortenCommand;

	private NCommand returnPeriodReportCommand;

	private NCommand autoGroupCommand;

	/// <summary>
	/// lblNotes shows this text while there are no events at all. RefreshCaptions sets it.
	/// </summary>
	private string addEventsNote;

	/// <summary>
	/// lblNotes shows this text when events exist but the current grid is empty and nothing is
	/// picked in cmbList. RefreshCaptions sets it.
	/// </summary>
	private string noEventsNote;

	/// <summary>
	/// Runs the loaders started by StartLoader and sits over dgvEvents. BindEventTable hides it
	/// once a table is bound.
	/// </summary>
	private EventsInfoPanel infoPanel;

	/// <summary>
	/// True from an Up or Down key press until any key is released. While it is set, the selection
	/// handler repaints the grid after moving the graph to the event.
	/// </summary>
	private bool isKeyScrolling;

	private IContainer components;

	internal GroupedColumnHeaderGrid dgvEvents;

	private Label lblTitle;

	private StyledToolbar barCommand;

	private NCommand openCommand;

	private NCommand saveCommand;

	private NCommand addCommand;

	private NCommand deleteCommand;

	private NCommand autoSelectCommand;

	private ItemGridControl cmbList;

	private ComboBoxWithDefaultText cmbType;

	private Label lblNotes;

	private Label lblItems;

	private ComboBoxWithDefaultText cmbGroup;

	private Label lblGroup;

	/// <summary>
	/// Clears the localized caches so they are built on first use.
	/// </summary>
	static EventsManager()
	{
		ResetStaticCaches();
	}

	/// <summary>
	/// Sets every cached localized string to null so the next accessor call rebuilds it. Call this
	/// when the UI language changes, before RefreshCaptions.
	/// </summary>
	public static void ResetStaticCaches()
	{
		noGroupLabel = null;
		gridColumnHeaders = null;
		autoGroupName = null;
		allGroupsLabel = null;
		groupedByLabel = null;
		eventTypeNames = null;
	}

	/// <summary>
	/// Builds the list once and caches it. cmbType is filled from this list, and
	/// cmbType.SelectedIndex is passed to FunctionEventLoader, so the order of the entries is the
	/// type index the loader receives.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static string[] EventTypeNames()
	{
		if (eventTypeNames == null)
		{
			eventTypeNames = new string[10]
			{
				Localizer2.GetLocalizedString("4732"),
				Localizer2.GetLocalizedString("4733"),
				Localizer2.GetLocalizedString("4734"),
				Localizer2.GetLocalizedString("5352"),
				Localizer2.GetLocalizedString("5353"),
				Localizer2.GetLocalizedString("5354"),
				Localizer2.GetLocalizedString("5355"),
				Localizer2.GetLocalizedString("5356"),
				Localizer2.GetLocalizedString("5357"),
				Localizer2.GetLocalizedString("4735")
			};
		}
		return eventTypeNames;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public static string AutoGroupName()
	{
		if (autoGroupName == null)
		{
			autoGroupName = Localizer2.GetLocalizedString("4807");
		}
		return autoGroupName;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static string NoGroupLabel()
	{
		if (noGroupLabel == null)
		{
			noGroupLabel = Localizer2.GetLocalizedString("4723");
		}
		return noGroupLabel;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static string AllGroupsLabel()
	{
		if (allGroupsLabel == null)
		{
			allGroupsLabel = Localizer2.GetLocalizedString("2048");
		}
		return allGroupsLabel;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static string GroupedByLabel()
	{
		if (groupedByLabel == null)
		{
			groupedByLabel = Localizer2.GetLocalizedString("5322");
		}
		return groupedByLabel;
	}

	/// <summary>
	/// Index 0 is the label column header and index 2 the start date header. Indices 4 and 6 keep a
	/// "{0}" slot for a suffix added at format time.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal static string[] GridColumnHeaders()
	{
		if (gridColumnHeaders == null)
		{
			gridColumnHeaders = new string[8]
			{
				Localizer2.GetLocalizedString("4724"),
				Localizer2.GetLocalizedString("904"),
				Localizer2.GetLocalizedString("909"),
				Localizer2.GetLocalizedString("4139"),
				Localizer2.GetLocalizedString("5305") + "{0}",
				Localizer2.GetLocalizedString("4726"),
				Localizer2.GetLocalizedString("4734") + "{0}",
				Localizer2.GetLocalizedString("4728")
			};
		}
		return gridColumnHeaders;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsSuppressingSelection()
	{
		return suppressSelection;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetSuppressSelection(bool value)
	{
		suppressSelection = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool HasChanges()
	{
		return hasChanges;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int EventCount()
	{
		return events.Count;
	}

	/// <summary>
	/// Entry 0 of cmbGroup is the all-groups item, so this is also true when the grouped-by entry
	/// at index 1 is chosen.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsGroupSelected()
	{
		return cmbGroup.SelectedIndex > 0;
	}

	/// <summary>
	/// Returns the item's Tag, which holds the bare group name without the " (n)" count that the
	/// item text carries. Returns an empty string when the all-groups item or nothing is chosen.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal string SelectedGroupTag()
	{
		if (cmbGroup.SelectedIndex > 0)
		{
			return cmbGroup.Items[cmbGroup.SelectedIndex].Tag as string;
		}
		return string.Empty;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public bool ReturnPeriodChecked()
	{
		return returnPeriodCommand.Checked;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public bool FrequencyChecked()
	{
		return frequencyCommand.Checked;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal string SelectedFunctionTypeText()
	{
		return cmbType.Text;
	}

	/// <summary>
	/// InitializeComponent must run first because it creates the controls. CreateCommands and
	/// EventsInfoPanel.Create must both run before RefreshCaptions, which sets text on every
	/// command and on the info panel.
	/// </summary>
	public EventsManager()
	{
		InitializeComponent();
		hasChanges = false;
		events = new Dictionary<string, DisaggregationEngine.StormEvent>();
		selectedEvents = new List<DisaggregationEngine.StormEvent>();
		EventGroups = new Dictionary<string, SeriesStyle>(StringComparer.InvariantCultureIgnoreCase);
		base.Resize += EventsManager_Resize;
		// cmbList takes its handler through a method call instead of an event, unlike the two
		// combo boxes below.
		cmbList.SelectedIndexChanged(cmbList_SelectedIndexChanged);
		CreateCommands();
		infoPanel = EventsInfoPanel.Create(this);
		infoPanel.AnchorControl = dgvEvents;
		cmbType.Visible = false;
		// Matches the ten entries that EventTypeNames returns, so the whole type list shows
		// without scrolling.
		cmbType.DropDownItems = 10;
		cmbType.SelectedIndexChanged += cmbType_SelectedIndexChanged;
		cmbGroup.SelectedIndexChanged += cmbGroup_SelectedIndexChanged;
		dgvEvents.KeyDown += dgvEvents_KeyDown;
		dgvEvents.KeyUp += dgvEvents_KeyUp;
		RefreshCaptions();
		HelpButton.AddToToolbar(barCommand, 21);
		ObjFunction.ConfigureOptionsCommand(optionsCommand);
	}

	/// <summary>
	/// The info panel starts the loader. The loader then fills dgvEvents and this manager through
	/// the references given to its constructor.
	/// </summary>
	private void StartLoader(IStateful loader)
	{
		infoPanel.Start(loader);
	}

	private void dgvEvents_KeyUp(object sender, KeyEventArgs e)
	{
		isKeyScrolling = false;
	}

	private void dgvEvents_KeyDown(object sender, KeyEventArgs e)
	{
		if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
		{
			isKeyScrolling = true;
		}
	}

	/// <summary>
	/// Applies every localized caption. It can be run again after a language change and after
	/// ResetStaticCaches. It also moves cmbList when the title text grows.
	/// </summary>
	internal void RefreshCaptions()
	{
		lblTitle.Text = Localizer2.GetLocalizedString("4569");
		noEventsNote = Localizer2.GetLocalizedString("4706");
		// Sets lblNotes and addEventsNote together, so the default note always matches the cached
		// text that BindEventTable switches back to.
		addEventsNote = (lblNotes.Text = Localizer2.GetLocalizedString("4730"));
		lblGroup.Text = Localizer2.GetLocalizedString("904") + AppConstants.ColonSeparator();
		// If the title label now reaches past cmbList's left edge, the combo is moved right and
		// narrowed so its right edge stays put. For example, a title ending at 110 gives comboX
		// 116; a combo at 105 whose right edge is 393 becomes 277 wide at x 116.
		int comboX = lblTitle.Bounds.Right + 6;
		if (comboX > cmbList.Location.X)
		{
			cmbList.Width = cmbList.Bounds.Right - comboX;
			cmbList.Location = new System.Drawing.Point(comboX, cmbList.Location.Y);
		}
		addCommand.Properties.Text = Localizer2.GetLocalizedString("37");
		addCommand.Properties.TooltipText = Localizer2.GetLocalizedString("4745");
		openCommand.Properties.Text = Localizer2.GetLocalizedString("218");
		openCommand.Properties.TooltipText = Localizer2.GetLocalizedString("4746");
		deleteCommand.Properties.Text = Localizer2.GetLocalizedString("244");
		deleteCommand.Properties.TooltipText = Localizer2.GetLocalizedString("4747");
		saveCommand.Properties.Text = Localizer2.GetLocalizedString("1163");
		saveCommand.Properties.TooltipText = Localizer2.GetLocalizedString("4748");
		autoSelectCommand.Properties.TooltipText = Localizer2.GetLocalizedString("4749");
		autoGroupCommand.Properties.Text = Localizer2.GetLocalizedString("4789") + "...";
		saveAsCommand.Properties.Text = Localizer2.GetLocalizedString("1135");
		editCommand.Properties.Text = Localizer2.GetLocalizedString("599");
		editCommand.Properties.TooltipText = Localizer2.GetLocalizedString("4750");
		statisticsItemCommand1.Properties.Text = Localizer2.GetLocalizedString("4751");
		statisticsItemCommand2.Properties.Text = Localizer2.GetLocalizedString("4732");
		statisticsItemCommand3.Properties.Text = Localizer2.GetLocalizedString("4734");
		statisticsItemCommand4.Properties.Text = Localizer2.GetLocalizedString("4735");
		optionsCommand.Properties.Text = Localizer2.GetLocalizedString("215");
		// The tooltip uses the toolbar's bold and line-break markup, with the localized command
		// name as a heading.
		optionsCommand.Properties.TooltipText = $"<b>{optionsCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("4752");
		autoSelectCommand.Properties.Text = Localizer2.GetLocalizedString("4964") + "...";
		importEventsCommand.Properties.Text = Localizer2.GetLocalizedString("923") + "...";
		invertEventsCommand.Properties.Text = Localizer2.GetLocalizedString("4754");
		clearEventsCommand.Properties.Text = Localizer2.GetLocalizedString("36");
		roundingMenu.Properties.Text = Localizer2.GetLocalizedString("4755");
		controlSeriesCommand.Properties.Text = AutoGroupName() + "...";
		ShowChartCommand.Properties.Text = Localizer2.GetLocalizedString("4756");
		ClearTitleCommand.Properties.Text = Localizer2.GetLocalizedString("4758");
		// This format takes a minute count for the 5 to 30 minute items. The hourly item uses a
		// different format given 1.
		string roundFormat = Localizer2.GetLocalizedString("1247");
		round5Command.Properties.Text = string.Format(roundFormat, 5);
		round10Command.Properties.Text = string.Format(roundFormat, 10);
		round15Command.Properties.Text = string.Format(roundFormat, 15);
		round30Command.Properties.Text = string.Format(roundFormat, 30);
		round60Command.Properties.Text = string.Format(Localizer2.GetLocalizedString("4759"), 1);
		roundDayCommand.Properties.Text = Localizer2.GetLocalizedString("913");
		returnPeriodCommand.Properties.Text = Localizer2.GetLocalizedString("4763");
		frequencyCommand.Properties.Text = Localizer2.GetLocalizedString("4764");
		plottingPositionMenu.Properties.Text = Localizer2.GetLocalizedString("4765");
		californiaCommand.Properties.Text = Localizer2.GetLocalizedString("4766");
		unknownPositionCommand.Properties.Text = Localizer2.GetLocalizedString("4767");
		hazenCommand.Properties.Text = Localizer2.GetLocalizedString("4768");
		chegodayevCommand.Properties.Text = Localizer2.GetLocalizedString("4769");
		weibullCommand.Properties.Text = Localizer2.GetLocalizedString("4770");
		blomCommand.Properties.Text = Localizer2.GetLocalizedString("4771");
		gringortenCommand.Properties.Text = Localizer2.GetLocalizedString("4772");
		returnPeriodReportCommand.Properties.Text = Localizer2.GetLocalizedString("9181");
		cunnaneCommand.Properties.Text = Localizer2.GetLocalizedString("8918");
		lblItems.Text = Localizer2.GetLocalizedString("4760") + "\r\n\r\n" + Localizer2.GetLocalizedString("4761") + "\r\n\r\n" + Localizer2.GetLocalizedString("4762");
		// Refills the type combo with the new language but keeps the chosen index.
		FillTypeList(cmbType);
		infoPanel.Properties.Text = Localizer2.GetLocalizedString("4744");
		infoPanel.SetMessage();
		// Only the first entry, the all-groups item, is relocalized here. The other entries are
		// group names taken from the events.
		if (cmbGroup.Items.Count > 0)
		{
			cmbGroup.Items[0].Text = Localizer2.GetLocalizedString("2048");
		}
		if (formMain != null)
		{
			optionsCommand.Properties.MenuOptions.Font = formMain.Font;
		}
	}

	/// <summary>
	/// Saves the selected index, replaces the items with the current type names, then restores the
	/// index. A previous index of -1 stays -1.
	/// </summary>
	internal static void FillTypeList(ComboBoxWithDefaultText typeList)
	{
		int selectedIndex = typeList.SelectedIndex;
		typeList.Items.Clear();
		typeList.Items.AddRange(EventTypeNames());
		typeList.SelectedIndex = selectedIndex;
		typeList.DropDownItems = 10;
	}

	/// <summary>
	/// The grid stays disabled while the info panel is showing a running loader.
	/// </summary>
	internal void EnableGridIfInfoHidden()
	{
		if (!infoPanel.Visible)
		{
			dgvEvents.Enabled = true;
		}
	}

	public void MarkChanged()
	{
		hasChanges = true;
	}

	/// <summary>
	/// Sets colours and grid styling when the control loads. NullValue makes empty cells show the
	/// application's placeholder text instead of a blank.
	/// </summary>
	private void EventsManager_Load(object sender, EventArgs e)
	{
		try
		{
			NUIManager.ApplyPalette(this);
			BackColor = NUIManager.Palette.Control;
			dgvEvents.Columns.Clear();
			AppHelpers.ApplyGridStyle(dgvEvents, false, 23, true);
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle = dgvEvents.DefaultCellStyle;
			dataGridViewCellStyle.NullValue = FormMain.localizedLabel6;
			dgvEvents.DefaultCellStyle = dataGridViewCellStyle;
			dgvEvents.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			LayoutControls();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Keeps the grid 12 pixels narrower than the control, then recomputes the header row layout
	/// and grid height. Errors during resizing are ignored.
	/// </summary>
	private void EventsManager_Resize(object sender, EventArgs e)
	{
		try
		{
			dgvEvents.Width = base.Width - 12;
			LayoutControls();
		}
		catch
		{
		}
	}

	/// <summary>
	/// Switches to graph mode. The options menu is given the main form's font here only for
	/// Chinese; RefreshCaptions does the same for any language once formMain is set.
	/// </summary>
	public void AttachMainForm(FormMain mainForm)
	{
		formMain = mainForm;
		isGraphMode = true;
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			optionsCommand.Properties.MenuOptions.Font = formMain.Font;
		}
	}

	/// <summary>
	/// Switches to sensitivity mode. The return period, frequency and plotting position options are
	/// removed from the menu, and the columns are cleared so the next BindTable builds them from
	/// the sensitivity table.
	/// </summary>
	public void AttachSensitivityForm(FormMain mainForm, FormSensitivity sensitivityForm)
	{
		formSensitivity = sensitivityForm;
		formMain = mainForm;
		isGraphMode = false;
		optionsCommand.Commands.Remove(plottingPositionMenu);
		optionsCommand.Commands.Remove(frequencyCommand);
		optionsCommand.Commands.Remove(returnPeriodCommand);
		dgvEvents.Columns.Clear();
	}

	/// <summary>
	/// Needs formMain to be attached, because the grid style comes from the graph.
	/// </summary>
	public void RefreshPalette()
	{
		formMain.Graph.ConfigureGrid(dgvEvents);
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
	}

	/// <summary>
	/// Needs at least one event. The dialog is disposed before its result is checked. On OK the
	/// group combo is rebuilt, the change is recorded and the grid is reloaded.
	/// </summary>
	private void autoGroupCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (EventCount() == 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4670"), MessageBoxIcon.Hand);
				return;
			}
			FormAutoGroup formAutoGroup = new FormAutoGroup();
			DialogResult dialogResult = formAutoGroup.ShowDialog();
			formAutoGroup.Dispose();
			if (dialogResult == DialogResult.OK)
			{
				RebuildGroupList();
				MarkChanged();
				RefreshEventGrid();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Gathers candidate series, lets the user pick events in FormSelectEvents, and reports how
	/// many were added. If the dialog added events, they are renumbered with a group rebuild and
	/// grid refresh and the owning view is redrawn; otherwise only the grid is refreshed.
	/// </summary>
	private void autoSelectCommand_Click(object sender, CommandEventArgs e)
	{
		FormSelectEvents formSelectEvents = null;
		try
		{
			// Passed to the dialog as its preselected series; it is always null here.
			TimeSeriesType selectType = null;
			List<TimeSeriesType> list = GetCandidateSeries();
			if (list == null || list.Count == 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4655"), MessageBoxIcon.Hand);
				return;
			}
			formSelectEvents = new FormSelectEvents(formMain, list, selectType);
			// When there is more than one series in graph mode, the graph's function types are
			// also offered as pickable items.
			if (isGraphMode && list.Count > 1)
			{
				List<ListItem> list2 = new List<ListItem>();
				for (int i = 0; i < formMain.Graph.functionTypes.Count; i++)
				{
					ListItem item = new ListItem(formMain.Graph.functionTypes[i]);
					item.SetText(string.Format(Localizer2.GetLocalizedString("4651"), formMain.Graph.functionTypes[i].Name));
					list2.Add(item);
				}
				formSelectEvents.SetSeriesItems(list2);
			}
			if (formSelectEvents.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			if (formSelectEvents.addedEventCount > 0)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4736"), formSelectEvents.addedEventCount), MessageBoxIcon.Asterisk);
			}
			else
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4737"), MessageBoxIcon.Asterisk);
			}
			if (formSelectEvents.eventsAdded)
			{
				RenumberEvents(null, true, true);
				if (isGraphMode)
				{
					formMain.Graph.Redraw(false);
				}
				else
				{
					formSensitivity.RefreshAllViews(false);
				}
			}
			else
			{
				RefreshEventGrid();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			if (formSelectEvents != null)
			{
				formSelectEvents.Dispose();
				formSelectEvents = null;
			}
		}
	}

	/// <summary>
	/// In graph mode this returns the graph's own series list. In sensitivity mode it returns one
	/// series: the project tree node's series if there is one, otherwise the series picked in
	/// cmbList. It returns null when neither exists.
	/// </summary>
	private List<TimeSeriesType> GetCandidateSeries()
	{
		List<TimeSeriesType> list = null;
		if (isGraphMode)
		{
			list = formMain.Graph.timeSeriesTypes;
		}
		else
		{
			TreeNode treeNode = formSensitivity.GetProjectTreeNode();
			TimeSeriesType timeSeriesType;
			if (treeNode != null && treeNode.Tag is TimeSeriesType)
			{
				TimeSeriesType timeSeriesType2 = (TimeSeriesType)treeNode.Tag;
				timeSeriesType = timeSeriesType2;
			}
			else
			{
				timeSeriesType = GetSelectedSeries();
			}
			if (timeSeriesType != null)
			{
				list = new List<TimeSeriesType>();
				list.Add(timeSeriesType);
			}
		}
		return list;
	}

	/// <summary>
	/// Returns null when nothing is picked or when the picked item is a function rather than a
	/// series.
	/// </summary>
	private TimeSeriesType GetSelectedSeries()
	{
		TimeSeriesType result = null;
		if (cmbList.SelectedIndex() >= 0)
		{
			ListItem item = cmbList.items.method_10(cmbList.SelectedIndex());
			if (item != null && item.Value is TimeSeriesType)
			{
				TimeSeriesType timeSeriesType = (TimeSeriesType)item.Value;
				result = timeSeriesType;
			}
		}
		return result;
	}

	/// <summary>
	/// Snaps an event's start and end to the rounding option that is checked. Day rounding is
	/// tested first, then the largest checked interval from 60 down to 10, and 5 minutes is the
	/// fallback. If both ends round to the same instant, the end is moved one interval later; for
	/// example, 10:01 to 10:02 at 5 minutes becomes 10:00 to 10:05. Duration is always recomputed.
	/// </summary>
	internal void NormalizeEventTimes(DisaggregationEngine.StormEvent stormEvent)
	{
		if (stormEvent == null)
		{
			return;
		}
		if (roundDayCommand.Checked)
		{
			stormEvent.StartTime = RoundToDay(stormEvent.StartTime);
			stormEvent.EndTime = RoundToDay(stormEvent.EndTime);
			if (stormEvent.EndTime == stormEvent.StartTime)
			{
				stormEvent.EndTime = stormEvent.StartTime.AddDays(1.0);
			}
		}
		else
		{
			int interval;
			if (round60Command.Checked)
			{
				interval = 60;
			}
			else if (round30Command.Checked)
			{
				interval = 30;
			}
			else if (round15Command.Checked)
			{
				interval = 15;
			}
			else if (round10Command.Checked)
			{
				interval = 10;
			}
			else
			{
				interval = 5;
			}
			if (interval == 60)
			{
				stormEvent.StartTime = RoundToHour(stormEvent.StartTime);
				stormEvent.EndTime = RoundToHour(stormEvent.EndTime);
			}
			else
			{
				stormEvent.StartTime = RoundToMinutes(stormEvent.StartTime, interval);
				stormEvent.EndTime = RoundToMinutes(stormEvent.EndTime, interval);
			}
			if (stormEvent.EndTime == stormEvent.StartTime)
			{
				stormEvent.EndTime = stormEvent.StartTime.AddMinutes(interval);
			}
		}
		stormEvent.Duration = stormEvent.EndTime - stormEvent.StartTime;
	}

	/// <summary>
	/// Drops the time of day and rounds to the nearest midnight. 11:59 stays on the same day, while
	/// 12:00 or later becomes the next day.
	/// </summary>
	private DateTime RoundToDay(DateTime time)
	{
		DateTime result = new DateTime(time.Year, time.Month, time.Day);
		if (time.Hour >= 12)
		{
			result = result.AddDays(1.0);
		}
		return result;
	}

	/// <summary>
	/// Drops minutes and seconds. Minute 30 or later rounds up, so 10:29:59 gives 10:00 and
	/// 10:30:00 gives 11:00.
	/// </summary>
	private DateTime RoundToHour(DateTime time)
	{
		DateTime result = new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0);
		if (time.Minute >= 30)
		{
			result = result.AddHours(1.0);
		}
		return result;
	}

	/// <summary>
	/// Rounds down to a multiple of the interval, then rounds up only if the time past that
	/// multiple, seconds included, is strictly more than half the interval. At 15 minutes, 10:37:30
	/// gives 10:30 and 10:37:31 gives 10:45. Seconds are always dropped.
	/// </summary>
	private DateTime RoundToMinutes(DateTime time, int interval)
	{
		int minute = time.Minute;
		minute /= interval;
		minute *= interval;
		double half = interval / 2.0;
		if (time.Minute + time.Second / 60.0 - minute > half)
		{
			minute += interval;
		}
		bool addHour = false;
		// A minute that rounds up to 60 wraps to the next hour. For example, 10:58 at 5 minutes
		// gives 11:00, and AddHours also carries over days and months.
		if (minute > 59)
		{
			minute = 0;
			addHour = true;
		}
		DateTime result = new DateTime(time.Year, time.Month, time.Day, time.Hour, minute, 0);
		if (addHour)
		{
			result = result.AddHours(1.0);
		}
		return result;
	}

	/// <summary>
	/// In graph mode this opens a data file through the graph. In sensitivity mode it resets the
	/// sensitivity form's graph state.
	/// </summary>
	private void openCommand_Click(object sender, CommandEventArgs e)
	{
		if (isGraphMode)
		{
			formMain.Graph.OpenDataFile();
		}
		else
		{
			formSensitivity.ResetGraphState();
		}
	}

	private void saveCommand_Click(object sender, CommandEventArgs e)
	{
		SaveEvents();
	}

	/// <summary>
	/// Returns true only when the events were written. Saving is blocked while the realtime run
	/// manager's method_0 is true, and it is refused when there are no events. Without saveAs, the
	/// remembered path string_7 is reused if that file still exists. Otherwise a dialog suggests a
	/// new file name.
	/// </summary>
	internal bool SaveEvents(bool saveAs = false)
	{
		int fileNumber = 0;
		string path = null;
		string projectName = string.Empty;
		string fileLabel = Localizer2.GetLocalizedString("4724");
		SaveFileDialog saveFileDialog = null;
		try
		{
			if (formMain.GetRealtimeRunManager().method_0())
			{
				formMain.GetRealtimeRunManager().ShowHelp();
				return false;
			}
			if (events.Count == 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4739"), MessageBoxIcon.Hand);
				return false;
			}
			if (!saveAs && !string.IsNullOrEmpty(formMain.ModelBridge.string_7) && File.Exists(formMain.ModelBridge.string_7))
			{
				path = formMain.ModelBridge.string_7;
			}
			else
			{
				saveFileDialog = new SaveFileDialog();
				saveFileDialog.Filter = GigaChart.SectionLabelC();
				saveFileDialog.InitialDirectory = formMain.locationPaths.GetPath(26);
				if (formMain.gclass1_0 != null)
				{
					projectName = formMain.gclass1_0.string_124;
				}
				path = saveFileDialog.InitialDirectory;
				fileNumber = 0;
				// Builds the name "<folder>\<project> <label>N.evt", counting N up from 0 until no
				// such file exists. For example, if the name ending in 0 exists, the one ending in
				// 1 is tried next.
				if (path != "" && projectName != "")
				{
					if (!path.EndsWith("\\"))
					{
						path += "\\";
					}
					string suggestedPath = path + projectName + " " + fileLabel + fileNumber + ".evt";
					while (File.Exists(suggestedPath))
					{
						fileNumber++;
						suggestedPath = path + projectName + " " + fileLabel + fileNumber + ".evt";
					}
					saveFileDialog.FileName = suggestedPath;
				}
				// Reset so that a cancelled dialog leaves path empty and nothing is saved.
				path = null;
				if (saveFileDialog.ShowDialog() != DialogResult.Cancel)
				{
					path = saveFileDialog.FileName;
					// Remembers the chosen folder in the same location entry the dialog opened
					// from.
					formMain.locationPaths.SetPath(26, Path.GetDirectoryName(path));
				}
			}
			if (!string.IsNullOrEmpty(path))
			{
				return SaveToFile(path, saveAs);
			}
			return false;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
		finally
		{
			if (saveFileDialog != null)
			{
				saveFileDialog.Dispose();
			}
		}
	}

	/// <summary>
	/// Selection handling is muted while the event is added, so the grid reload does not move the
	/// graph. In sensitivity mode the add is abandoned when TryGetRunRange reports failure. The
	/// finally block sets the flag to false rather than restoring its earlier value.
	/// </summary>
	private void addCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			suppressSelection = true;
			TimeRange range;
			if (isGraphMode)
			{
				range = formMain.Graph.gclass65_0;
			}
			else
			{
				bool result;
				range = formSensitivity.TryGetRunRange(out result);
				if (!result)
				{
					return;
				}
			}
			AddEventFromPeriod(range);
		}
		finally
		{
			suppressSelection = false;
		}
	}

	/// <summary>
	/// Builds an event from a time range, swapping reversed ends, then rounds it. The rounded times
	/// are written back into the caller's range object.
	/// </summary>
	internal DisaggregationEngine.StormEvent CreateEventFromPeriod(TimeRange range)
	{
		DisaggregationEngine.StormEvent stormEvent = new DisaggregationEngine.StormEvent();
		stormEvent.Label = range.Label;
		stormEvent.StartTime = range.StartTime;
		stormEvent.EndTime = range.EndTime;
		if (stormEvent.EndTime < stormEvent.StartTime)
		{
			DateTime dateTime = stormEvent.StartTime;
			stormEvent.StartTime = stormEvent.EndTime;
			stormEvent.EndTime = dateTime;
		}
		stormEvent.Duration = stormEvent.EndTime - stormEvent.StartTime;
		NormalizeEventTimes(stormEvent);
		range.StartTime = stormEvent.StartTime;
		range.EndTime = stormEvent.EndTime;
		return stormEvent;
	}

	/// <summary>
	/// Labels the new event with the smallest unused positive number. Events whose rounded start
	/// and end both equal an existing event's are rejected. Passing the label to RefreshAfterChange
	/// lets RenumberEvents find and select the new event's row under its new number.
	/// </summary>
	internal void AddEventFromPeriod(TimeRange range)
	{
		try
		{
			if (range == null)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5236"), MessageBoxIcon.Hand);
				return;
			}
			int key = 1;
			range.Label = NextEventKey(ref key);
			DisaggregationEngine.StormEvent stormEvent = CreateEventFromPeriod(range);
			if (IsDuplicatePeriod(stormEvent))
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5237"), MessageBoxIcon.Hand);
			}
			else
			{
				AddOrReplaceEvent(stormEvent);
				RefreshAfterChange(stormEvent.Label);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void deleteCommand_Click(object sender, CommandEventArgs e)
	{
		DeleteSelectedEvents();
	}

	/// <summary>
	/// Asks for confirmation, naming the number of selected rows, then removes each selected row's
	/// event by its label. Labels that are no longer in events are skipped. The refresh, which also
	/// renumbers, runs only if something was removed.
	/// </summary>
	internal void DeleteSelectedEvents()
	{
		try
		{
			bool removed = false;
			if (dgvEvents.SelectedRows.Count == 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4740"), MessageBoxIcon.Hand);
				return;
			}
			if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("4741"), dgvEvents.SelectedRows.Count), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
			{
				return;
			}
			for (int i = 0; i < dgvEvents.Rows.Count; i++)
			{
				if (!dgvEvents.Rows[i].Selected)
				{
					continue;
				}
				string key = dgvEvents.Rows[i].Cells[0].Value.ToString();
				if (events.ContainsKey(key))
				{
					events.Remove(key);
					removed = true;
				}
			}
			if (removed)
			{
				RefreshAfterChange();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Runs with selection muted so that renumbering, rebuilding groups and reloading the grid do
	/// not push selection back to the views. ResumeSelection always ends with the flag false. The
	/// graph view is refreshed in both modes.
	/// </summary>
	private void RefreshAfterChange(string key = null)
	{
		SuspendSelection();
		MarkChanged();
		RenumberEvents(key, true, true);
		ResumeSelection();
		if (formSensitivity != null)
		{
			formSensitivity.RefreshAllViews(false);
		}
		formMain.Graph.RefreshView(true);
	}

	private void dgvEvents_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
	{
		ShowEventForRow(e, true);
	}

	/// <summary>
	/// Acts only when the clicked row is the single selected row. A row whose label is no longer in
	/// events is removed from the grid instead of being shown.
	/// </summary>
	private void ShowEventForRow(DataGridViewCellMouseEventArgs args, bool zoom)
	{
		try
		{
			if (args.RowIndex >= 0 && dgvEvents.SelectedRows.Count == 1 && dgvEvents.SelectedRows[0].Index == args.RowIndex)
			{
				string key = dgvEvents.Rows[args.RowIndex].Cells[0].Value.ToString();
				if (events.ContainsKey(key))
				{
					DisaggregationEngine.StormEvent stormEvent;
					events.TryGetValue(key, out stormEvent);
					if (isGraphMode)
					{
						formMain.Graph.ShowEvent(stormEvent, zoom);
					}
					else
					{
						formSensitivity.ApplyEventSelection(stormEvent, zoom);
					}
				}
				else
				{
					dgvEvents.Rows.RemoveAt(args.RowIndex);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Returns null unless exactly one row is selected. Otherwise it returns that row's values in
	/// column order.
	/// </summary>
	public object[] GetSelectedRowValues()
	{
		object[] result = null;
		if (dgvEvents.HasSingleSelectedRow())
		{
			result = new object[dgvEvents.Columns.Count];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = dgvEvents.SelectedRows[0].Cells[i].Value;
			}
		}
		return result;
	}

	/// <summary>
	/// Empties the events, selection, group combo, grid and group styles, and records that there
	/// are no unsaved changes. A data-bound grid is unbound because WinForms does not allow
	/// clearing the rows of a bound grid. The columns are removed last, so the next BindTable
	/// builds them again.
	/// </summary>
	internal void ClearAllEvents()
	{
		try
		{
			hasChanges = false;
			events.Clear();
			selectedEvents.Clear();
			cmbGroup.Items.Clear();
			cmbGroup.SelectedIndex = -1;
			cmbGroup.Refresh();
			if (dgvEvents.Rows.Count > 0)
			{
				if (dgvEvents.DataSource == null)
				{
					dgvEvents.Rows.Clear();
				}
				else
				{
					dgvEvents.DataSource = null;
				}
			}
			LayoutControls();
			EventGroups.Clear();
			dgvEvents.Columns.Clear();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Recomputes selectedEvents before loading, so the loaders and the sensitivity table see the
	/// current group filter. Graph mode starts a loader and returns without waiting for it.
	/// Sensitivity mode builds and binds its table here, showing the wait cursor.
	/// </summary>
	internal void RefreshEventGrid()
	{
		LastSelectedKey = null;
		dgvEvents.ClearGroups();
		UpdateSelectedEvents();
		if (isGraphMode)
		{
			LoadEventGrid();
			return;
		}
		try
		{
			AppHelpers.ShowWaitCursor();
			if (formSensitivity != null)
			{
				DataTable table = formSensitivity.BuildResultTable();
				BindEventTable(table);
			}
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	/// <summary>
	/// Binds a table while keeping the selection. The selection is read from the graph as label
	/// names before rebinding, then reapplied row by row by matching column 0, then sent back to
	/// the graph.
	/// </summary>
	internal void BindEventTable(DataTable table)
	{
		bool previousSuppress = suppressSelection;
		try
		{
			infoPanel.Hide();
			dgvEvents.Enabled = true;
			Dictionary<string, int> selection = formMain.Graph.GetSelectedNameIndices(dgvEvents);
			BindTable(table);
			if (selection != null && selection.Count > 0)
			{
				int lastSelectedRow = -1;
				for (int i = 0; i < dgvEvents.Rows.Count; i++)
				{
					string key = dgvEvents.Rows[i].Cells[0].Value.ToString();
					if (selection.ContainsKey(key))
					{
						suppressSelection = true;
						dgvEvents.Rows[i].Selected = true;
						lastSelectedRow = i;
					}
					else if (dgvEvents.Rows[i].Selected)
					{
						suppressSelection = true;
						dgvEvents.Rows[i].Selected = false;
					}
				}
				// Scrolls only when the last matching row is beyond index 0.
				if (lastSelectedRow > 0)
				{
					ScrollToRow(dgvEvents, lastSelectedRow);
				}
				formMain.Graph.ApplySelectionByNames(null, selection);
			}
			else
			{
				dgvEvents.ClearSelection();
			}
			dgvEvents.Refresh();
			if (isGraphMode)
			{
				formMain.Graph.patternCreator.UpdateDateLabel();
			}
		}
		finally
		{
			// If nothing is picked in cmbList, events exist and the grid is empty, the "no events"
			// note is shown and the item list is hidden. Otherwise the "add events" note and the
			// item list are shown only when there are no events at all.
			suppressSelection = previousSuppress;
			if (cmbList.SelectedIndex() < 0 && EventCount() > 0 && dgvEvents.Rows.Count == 0)
			{
				lblItems.Visible = false;
				lblNotes.Text = noEventsNote;
				lblNotes.Visible = true;
			}
			else
			{
				lblNotes.Text = addEventsNote;
				lblItems.Visible = (lblNotes.Visible = EventCount() == 0);
			}
		}
	}

	/// <summary>
	/// Starts the loader that matches the item picked in cmbList. A function with at least one
	/// location gets a FunctionEventLoader, with the type index defaulting to 0. A function without
	/// locations returns without loading, and a series gets a SeriesEventLoader.
	/// </summary>
	private void LoadEventGrid()
	{
		if (formMain == null || formMain.Graph == null)
		{
			return;
		}
		if (cmbList.SelectedIndex() >= 0 && cmbList.SelectedIndex() < cmbList.items.method_2())
		{
			FunctionType functionType = cmbList.items.method_10(cmbList.SelectedIndex()).Value as FunctionType;
			if (functionType != null)
			{
				if (functionType != null && functionType.Locations != null && functionType.Locations.Count != 0)
				{
					if (cmbType.SelectedIndex < 0)
					{
						cmbType.SelectedIndex = 0;
					}
					LayoutControls();
					dgvEvents.CurrentFunction = functionType;
					FunctionEventLoader functionLoader = new FunctionEventLoader(dgvEvents, this, functionType, cmbType.SelectedIndex);
					StartLoader(functionLoader);
				}
				return;
			}
			TimeSeriesType timeSeriesType = cmbList.items.method_10(cmbList.SelectedIndex()).Value as TimeSeriesType;
			if (timeSeriesType != null)
			{
				LayoutControls();
				SeriesEventLoader seriesLoader = new SeriesEventLoader(dgvEvents, this, timeSeriesType);
				StartLoader(seriesLoader);
			}
		}
	}

	/// <summary>
	/// Builds four columns: label (double), group (string), start (DateTime) and duration (double).
	/// The captions come from the first four grid headers.
	/// </summary>
	internal DataTable CreateEventTable()
	{
		DataTable dataTable = new DataTable();
		for (int i = 0; i < 4; i++)
		{
			if (i == 2)
			{
				dataTable.Columns.Add(GridColumnHeaders()[i], typeof(DateTime));
			}
			else if (i == 1)
			{
				dataTable.Columns.Add(GridColumnHeaders()[i], typeof(string));
			}
			else
			{
				dataTable.Columns.Add(string.Format(GridColumnHeaders()[i], string.Empty), typeof(double));
			}
		}
		return dataTable;
	}

	/// <summary>
	/// Builds a new one-location function with the series' type, category and units. It then copies
	/// the part of the series between the range's start and end, passing flag on by reference. It
	/// returns false when the series has no time array or the copy throws. The out function is
	/// assigned even when false is returned.
	/// </summary>
	internal static bool TryBuildFunction(TimeSeriesType series, TimeRange range, out FunctionType function, ref bool flag)
	{
		function = new FunctionType();
		try
		{
			function.Type = series.Fn.Type;
			function.Category = series.Fn.Category;
			function.DataUnits = series.Fn.DataUnits;
			TimeSeriesType timeSeriesType = function.GetOrAddLocation(series.ID);
			timeSeriesType.IsLoaded = true;
			if (series.Time == null)
			{
				return false;
			}
			GigaChart.CopySeriesWithSuffix(series, timeSeriesType, range.StartTime, range.EndTime, true, ref flag);
			return true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}

	/// <summary>
	/// Sizes columns to the visible cells. It then sets every column to programmatic sorting, so a
	/// header click sorts only through ToggleColumnSort. This overrides the Automatic mode that
	/// BindTable set just before.
	/// </summary>
	internal void ApplySortModes(DataGridView grid)
	{
		grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
		for (int i = 0; i < grid.Columns.Count; i++)
		{
			grid.Columns[i].SortMode = DataGridViewColumnSortMode.Programmatic;
		}
	}

	/// <summary>
	/// Finds the first column that shows a sort arrow. The ref arguments stay unchanged when no
	/// column is sorted.
	/// </summary>
	private void GetSortState(ref string columnName, ref SortOrder sortOrder)
	{
		for (int i = 0; i < dgvEvents.Columns.Count; i++)
		{
			if (dgvEvents.Columns[i].HeaderCell.SortGlyphDirection != SortOrder.None)
			{
				sortOrder = dgvEvents.Columns[i].HeaderCell.SortGlyphDirection;
				columnName = dgvEvents.Columns[i].Name;
				break;
			}
		}
	}

	/// <summary>
	/// Reapplies a sort by column name, because columns are generated again on each bind. A name
	/// that no longer exists is ignored.
	/// </summary>
	private void RestoreSortState(string columnName, SortOrder sortOrder)
	{
		if (!string.IsNullOrEmpty(columnName) && sortOrder != SortOrder.None)
		{
			if (dgvEvents.Columns[columnName] == null)
			{
				return;
			}
			if (sortOrder == SortOrder.Ascending)
			{
				dgvEvents.Sort(dgvEvents.Columns[columnName], ListSortDirection.Ascending);
				dgvEvents.Columns[columnName].HeaderCell.SortGlyphDirection = SortOrder.Ascending;
			}
			else
			{
				dgvEvents.Sort(dgvEvents.Columns[columnName], ListSortDirection.Descending);
				dgvEvents.Columns[columnName].HeaderCell.SortGlyphDirection = SortOrder.Descending;
			}
		}
	}

	private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
	{
		RefreshEventGrid();
	}

	/// <summary>
	/// Only graph mode reacts. A function shows the type combo and is matched through its first
	/// location; a series hides the combo. The layout is updated even while selection is muted.
	/// Otherwise, if the graph finds a matching file tree node it selects that node; if not, the
	/// grid is reloaded here.
	/// </summary>
	private void cmbList_SelectedIndexChanged(object sender, EventArgs e)
	{
		TimeSeriesType timeSeriesType = null;
		FunctionType functionType = null;
		bool isSeries = false;
		try
		{
			if (formMain == null || formMain.Graph == null)
			{
				return;
			}
			if (cmbList.SelectedIndex() < 0 || cmbList.SelectedIndex() >= cmbList.items.method_2())
			{
				return;
			}
			if (!isGraphMode)
			{
				return;
			}
			object selected = cmbList.items.method_10(cmbList.SelectedIndex()).Value;
			if (selected is FunctionType)
			{
				functionType = (FunctionType)selected;
				cmbType.Visible = true;
				timeSeriesType = functionType.Locations[0];
			}
			else if (selected is TimeSeriesType)
			{
				timeSeriesType = (TimeSeriesType)selected;
				cmbType.Visible = false;
				isSeries = true;
			}
			LayoutControls();
			if (suppressSelection)
			{
				return;
			}
			if (timeSeriesType == null && functionType == null)
			{
				return;
			}
			TreeNode node;
			if (formMain.Graph.TrySelectTimeSeriesNode(formMain.Graph.fileTree, timeSeriesType, isSeries, out node))
			{
				formMain.Graph.SelectNode(node, true);
			}
			else
			{
				RefreshEventGrid();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Builds rows for the events tagged with the chosen group. When the all-groups entry or
	/// nothing is chosen, the table stays empty. BindTable calls this when it is given null.
	/// </summary>
	private void BuildGroupEventTable()
	{
		try
		{
			DataTable table = CreateEventTable();
			if (table == null)
			{
				return;
			}
			string group = null;
			if (cmbGroup.SelectedIndex > 0)
			{
				group = cmbGroup.Items[cmbGroup.SelectedIndex].Tag as string;
			}
			if (!string.IsNullOrEmpty(group))
			{
				// One array is reused for every row, because DataTable.Rows.Add copies the values
				// into a new row.
				object[] row = new object[table.Columns.Count];
				foreach (DisaggregationEngine.StormEvent value in events.Values)
				{
					if (value.Group.IsInGroup(group))
					{
						row[0] = value.GetNumericId();
						row[1] = value.Group;
						row[2] = value.StartTime;
						// Duration in hours, rounded to two decimals. A 90-minute event shows 1.5.
						row[3] = Math.Round(value.Duration.TotalHours, 2);
						table.Rows.Add(row);
					}
				}
			}
			BindTable(table);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// A null table falls through to BuildGroupEventTable, which binds again with a real table.
	/// Otherwise the sort is saved, the old table is disposed and the columns are generated from
	/// the new table. The table needs at least three columns, because columns 1 and 2 are styled
	/// directly.
	/// </summary>
	private void BindTable(DataTable table)
	{
		bool previousSuppress = suppressSelection;
		try
		{
			if (table == null)
			{
				BuildGroupEventTable();
				return;
			}
			string sortColumn = null;
			SortOrder sortOrder = SortOrder.None;
			GetSortState(ref sortColumn, ref sortOrder);
			// Selection is muted because changing DataSource fires SelectionChanged for rows being
			// added and removed.
			suppressSelection = true;
			if (dgvEvents.DataSource != null)
			{
				DataTable oldTable = dgvEvents.DataSource as DataTable;
				if (oldTable != null)
				{
					dgvEvents.DataSource = null;
					oldTable.Dispose();
				}
			}
			dgvEvents.DataSource = null;
			dgvEvents.Columns.Clear();
			dgvEvents.DataSource = table;
			dgvEvents.AutoGenerateColumns = true;
			dgvEvents.Columns[2].DefaultCellStyle.Format = "MMM dd,yyyy h:mm tt";
			dgvEvents.Columns[2].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
			// The group column is shown only when at least one group exists.
			dgvEvents.Columns[1].Visible = EventGroups.Count > 0;
			dgvEvents.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
			formMain.Graph.ConfigureGrid(dgvEvents);
			if (isGraphMode)
			{
				// The header is taller in sensitivity mode than in graph mode, and both heights
				// are scaled to the display.
				dgvEvents.ColumnHeadersHeight = AppHelpers.ScaleVertical(23);
			}
			else
			{
				dgvEvents.ColumnHeadersHeight = AppHelpers.ScaleVertical(45);
			}
			for (int i = 0; i < dgvEvents.Columns.Count; i++)
			{
				if (i == 2)
				{
					dgvEvents.Columns[i].ValueType = typeof(DateTime);
				}
				else
				{
					dgvEvents.Columns[i].ValueType = typeof(double);
				}
				dgvEvents.Columns[i].SortMode = DataGridViewColumnSortMode.Automatic;
				dgvEvents.Columns[i].HeaderText = table.Columns[i].Caption;
			}
			if (!isGraphMode)
			{
				formSensitivity.ColorResultColumns(dgvEvents);
			}
			ApplySortModes(dgvEvents);
			RestoreSortState(sortColumn, sortOrder);
			// Headers with groups need a second header row, so the height is doubled.
			if (dgvEvents.HasGroups)
			{
				dgvEvents.ColumnHeadersHeight *= 2;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			suppressSelection = previousSuppress;
		}
	}

	/// <summary>
	/// Selects the row for a label in the given grid, or in dgvEvents when grid is null. It does
	/// nothing when that row is already the single selection, so no selection event fires again.
	/// Selection handlers are muted only when suppress is true, and the flag is always restored.
	/// </summary>
	internal void SelectEventRow(ScrollableDataGridView grid, string key, bool suppress)
	{
		bool previousSuppress = suppressSelection;
		try
		{
			if (grid == null)
			{
				grid = dgvEvents;
			}
			if (grid.Rows.Count == 0)
			{
				return;
			}
			if (grid.HasSingleSelectedRow() && grid.SelectedRows[0].Cells[0].Value.ToString() == key)
			{
				return;
			}
			if (suppress)
			{
				suppressSelection = true;
			}
			SelectRowByName(grid, key);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			suppressSelection = previousSuppress;
		}
	}

	/// <summary>
	/// The selection is always cleared first, so an empty or unknown label leaves no row selected.
	/// Only the first row whose column 0 matches is selected and scrolled into view.
	/// </summary>
	internal static void SelectRowByName(DataGridView grid, string key)
	{
		grid.ClearSelection();
		if (string.IsNullOrEmpty(key))
		{
			return;
		}
		int row = 0;
		while (true)
		{
			if (row < grid.Rows.Count)
			{
				if (grid.Rows[row].Cells[0].Value != null && grid.Rows[row].Cells[0].Value.ToString() == key)
				{
					break;
				}
				row++;
				continue;
			}
			return;
		}
		grid.Rows[row].Selected = true;
		ScrollToRow(grid, row);
	}

	/// <summary>
	/// Selects the first row whose two cells, converted to float, exactly equal both values. Rows
	/// with an empty cell in either column are skipped.
	/// </summary>
	internal void SelectRowByValues(float firstValue, int firstColumn, float secondValue, int secondColumn)
	{
		try
		{
			dgvEvents.ClearSelection();
			for (int i = 0; i < dgvEvents.Rows.Count; i++)
			{
				if (dgvEvents.Rows[i].Cells[firstColumn].Value == null || string.IsNullOrEmpty(dgvEvents.Rows[i].Cells[firstColumn].Value.ToString()) || dgvEvents.Rows[i].Cells[secondColumn].Value == null || string.IsNullOrEmpty(dgvEvents.Rows[i].Cells[secondColumn].Value.ToString()))
				{
					continue;
				}
				float firstCell = Convert.ToSingle(dgvEvents.Rows[i].Cells[firstColumn].Value);
				float secondCell = Convert.ToSingle(dgvEvents.Rows[i].Cells[secondColumn].Value);
				if (firstCell == firstValue && secondCell == secondValue)
				{
					dgvEvents.Rows[i].Selected = true;
					ScrollToRow(dgvEvents, i);
					break;
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Scrolls a row into view by the smallest move. A row above the view becomes the first visible
	/// row. A row below becomes the last fully visible row; for example, first row 10 with 20 full
	/// rows visible and target 35 gives 35-10-20 = 5 and a new first row of 16. A row already in
	/// view causes no scrolling.
	/// </summary>
	internal static void ScrollToRow(DataGridView grid, int rowIndex)
	{
		int offset = rowIndex - grid.FirstDisplayedScrollingRowIndex;
		if (offset < 0)
		{
			grid.FirstDisplayedScrollingRowIndex = rowIndex;
			return;
		}
		offset -= grid.DisplayedRowCount(includePartialRow: false);
		if (offset >= 0)
		{
			offset = grid.FirstDisplayedScrollingRowIndex + offset + 1;
			if (offset >= grid.Rows.Count)
			{
				offset = grid.Rows.Count - 1;
			}
			grid.FirstDisplayedScrollingRowIndex = offset;
		}
	}

	/// <summary>
	/// Adds events whose range text differs from every event that was present before the call. The
	/// label counter carries on from the last label used. Incoming events are not compared with one
	/// another. Renumbering refreshes neither groups nor the grid, so the caller must do that.
	/// </summary>
	internal void AddEvents(List<DisaggregationEngine.StormEvent> newEvents)
	{
		bool added = false;
		int key = 1;
		Dictionary<string, int> existing = GetExistingRangeKeys();
		for (int i = 0; i < newEvents.Count; i++)
		{
			DisaggregationEngine.StormEvent stormEvent = newEvents[i];
			if (!existing.ContainsKey(stormEvent.GetRangeText()))
			{
				stormEvent.Label = NextEventKey(ref key);
				events.Add(stormEvent.Label, stormEvent);
				added = true;
			}
		}
		if (added)
		{
			RenumberEvents(null, false, false);
		}
	}

	/// <summary>
	/// Used as a set of existing range texts; the int values are never read.
	/// </summary>
	private Dictionary<string, int> GetExistingRangeKeys()
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		foreach (DisaggregationEngine.StormEvent value in events.Values)
		{
			string key = value.GetRangeText();
			if (!dictionary.ContainsKey(key))
			{
				dictionary.Add(key, 0);
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Sorts the events by start time, then end time, and relabels them "1".."n". The row to
	/// reselect is tracked through the new labels. With zero or one event the labels are left
	/// alone. Groups in this manager and in the sensitivity form's manager are then rebuilt, and
	/// the grid is refreshed if asked.
	/// </summary>
	internal void RenumberEvents(string selectedKey, bool rebuildGroups, bool refreshGrid)
	{
		bool keyTranslated = false;
		string keyToSelect;
		if (string.IsNullOrEmpty(selectedKey))
		{
			if (dgvEvents.SelectedRows.Count == 1 && dgvEvents.SelectedRows[0].Cells[0].Value != null)
			{
				keyToSelect = dgvEvents.SelectedRows[0].Cells[0].Value.ToString();
			}
			else
			{
				keyToSelect = null;
			}
		}
		else
		{
			keyToSelect = selectedKey;
		}
		if (events != null && events.Count > 1)
		{
			List<DisaggregationEngine.StormEvent> list = new List<DisaggregationEngine.StormEvent>();
			foreach (DisaggregationEngine.StormEvent value in events.Values)
			{
				list.Add(value);
			}
			// An O(n²) exchange sort. Equal starts are ordered by the earlier end.
			int i = 0;
			for (int count = list.Count; i < count - 1; i++)
			{
				for (int j = i + 1; j < count; j++)
				{
					if (list[i].StartTime > list[j].StartTime)
					{
						DisaggregationEngine.StormEvent value = list[i];
						list[i] = list[j];
						list[j] = value;
					}
					else if (list[i].StartTime == list[j].StartTime && list[i].EndTime > list[j].EndTime)
					{
						DisaggregationEngine.StormEvent value = list[i];
						list[i] = list[j];
						list[j] = value;
					}
				}
			}
			int number = 1;
			events.Clear();
			foreach (DisaggregationEngine.StormEvent item in list)
			{
				string label = string.Format("{0}", number);
				// Translates the selected label into its new number only once. For example, if "1"
				// starts 10:00 and "2" starts 08:00 and "1" is selected, old "2" becomes "1" and
				// old "1" becomes "2", so the key becomes "2". Without the flag, a later event
				// whose old label is "2" would match again.
				if (item.Label == keyToSelect && keyToSelect != null && !keyTranslated)
				{
					keyToSelect = label;
					keyTranslated = true;
				}
				item.Label = label;
				events.Add(label, item);
				number++;
			}
		}
		if (rebuildGroups)
		{
			RebuildGroupList();
			formSensitivity?.GetEventsManager()?.RebuildGroupList();
		}
		if (refreshGrid)
		{
			RefreshEventGrid();
		}
		// Selection handlers are not muted here, so selecting the row also moves the graph or the
		// sensitivity view.
		if (keyToSelect != null)
		{
			SelectEventRow(null, keyToSelect, false);
		}
	}

	internal void SuspendSelection()
	{
		suppressSelection = true;
	}

	internal void ResumeSelection()
	{
		suppressSelection = false;
	}

	/// <summary>
	/// With a single selected row whose label is known, the event is shown in the graph or the
	/// sensitivity form. With no rows or several rows, the sensitivity form's selection is cleared,
	/// or in graph mode the multi-selection is sent to the graph, which redraws when the grouped-by
	/// entry is active.
	/// </summary>
	private void dgvEvents_SelectionChanged(object sender, EventArgs e)
	{
		try
		{
			if (suppressSelection)
			{
				return;
			}
			if (TryGetSelectedValue(dgvEvents, 0, out var key))
			{
				if (events.ContainsKey(key))
				{
					events.TryGetValue(key, out var value);
					if (isGraphMode)
					{
						// Muted so that the graph showing the event cannot change the grid
						// selection while this handler is still running.
						suppressSelection = true;
						formMain.Graph.ShowEvent(value, false);
						suppressSelection = false;
						if (isKeyScrolling)
						{
							dgvEvents.Refresh();
						}
					}
					else
					{
						formSensitivity.ApplyEventSelection(value, false);
					}
				}
			}
			else if (!isGraphMode && formSensitivity != null)
			{
				formSensitivity.ApplyEventSelection(null, false);
			}
			else if (isGraphMode)
			{
				Dictionary<string, int> selection = formMain.Graph.GetSelectedNameIndices(dgvEvents);
				formMain.Graph.ApplySelectionByNames(null, selection);
				if (cmbGroup.Text == GroupedByLabel())
				{
					formMain.Graph.Redraw(false);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Returns true only when exactly one row is selected and the cell in the given column is not
	/// null.
	/// </summary>
	internal static bool TryGetSelectedValue(DataGridView grid, int columnIndex, out string value)
	{
		value = null;
		DataGridViewSelectedRowCollection selectedRows = grid.SelectedRows;
		if (selectedRows != null && selectedRows.Count == 1 && selectedRows[0].Cells[columnIndex].Value != null)
		{
			value = selectedRows[0].Cells[columnIndex].Value.ToString();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Deselects the first selected row with this label. It does nothing while selection is muted
	/// or when the label is empty.
	/// </summary>
	internal void DeselectRowByName(string key)
	{
		if (suppressSelection || string.IsNullOrEmpty(key))
		{
			return;
		}
		int row = 0;
		while (true)
		{
			if (row < dgvEvents.Rows.Count)
			{
				if (dgvEvents.Rows[row].Selected && dgvEvents.Rows[row].Cells[0].Value != null && dgvEvents.Rows[row].Cells[0].Value.ToString() == key)
				{
					break;
				}
				row++;
				continue;
			}
			return;
		}
		dgvEvents.Rows[row].Selected = false;
	}

	/// <summary>
	/// Returns null unless exactly one row is selected and its label is still in events.
	/// </summary>
	internal DisaggregationEngine.StormEvent GetSelectedEvent()
	{
		DisaggregationEngine.StormEvent result = null;
		if (dgvEvents.HasSingleSelectedRow() && dgvEvents.SelectedRows[0].Cells[0].Value != null)
		{
			string key = dgvEvents.SelectedRows[0].Cells[0].Value.ToString();
			events.TryGetValue(key, out result);
		}
		return result;
	}

	/// <summary>
	/// Builds the toolbar and options menu. The toolbar is cleared and refilled with open, save,
	/// add, delete and edit, and autoSelectCommand moves into the options menu. Rounding, return
	/// period, frequency and plotting position states are read from stored settings.
	/// </summary>
	private void CreateCommands()
	{
		editCommand = new NCommand();
		editCommand.Properties.ImageInfo.Image = Resources.edit16;
		editCommand.Click += editCommand_Click;
		statisticsCommand = new NCommand();
		statisticsCommand.Properties.ImageInfo.Image = Resources.Statistics16;
		statisticsCommand.Properties.DropDownBehavior = DropDownBehavior.OpenOnClick;
		statisticsCommand.Properties.ShowArrowStyle = ShowArrowStyle.Menu;
		barCommand.Commands.Clear();
		ListBoxExtensions.AddCommands(barCommand.Commands, new NCommand[] { openCommand, saveCommand, addCommand, deleteCommand, editCommand });
		statisticsItemCommand1 = new NCommand();
		statisticsItemCommand2 = new NCommand();
		statisticsItemCommand3 = new NCommand();
		statisticsItemCommand4 = new NCommand();
		ListBoxExtensions.AddCommands(statisticsCommand.Commands, new NCommand[] { statisticsItemCommand1, statisticsItemCommand2, statisticsItemCommand3, statisticsItemCommand4 });
		optionsCommand = new NCommand();
		optionsCommand.Properties.MenuOptions.Shadow = false;
		optionsCommand.Properties.Style = CommandStyle.Text;
		optionsCommand.Properties.DropDownBehavior = DropDownBehavior.OpenOnClick;
		barCommand.Commands.Add(optionsCommand);
		optionsCommand.Properties.TooltipHeading = false;
		importEventsCommand = new NCommand();
		importEventsCommand.Click += importEventsCommand_Click;
		autoGroupCommand = new NCommand();
		autoGroupCommand.Click += autoGroupCommand_Click;
		saveAsCommand = new NCommand();
		saveAsCommand.Click += saveAsCommand_Click;
		invertEventsCommand = new NCommand();
		invertEventsCommand.Properties.BeginGroup = true;
		invertEventsCommand.Click += invertEventsCommand_Click;
		clearEventsCommand = new NCommand();
		clearEventsCommand.Click += clearEventsCommand_Click;
		roundingMenu = new DefaultSizeCommand();
		roundingMenu.Properties.MenuOptions.Shadow = false;
		controlSeriesCommand = new NCommand();
		controlSeriesCommand.Click += controlSeriesCommand_Click;
		ShowChartCommand = new NCommand();
		ShowChartCommand.Properties.BeginGroup = true;
		ShowChartCommand.Click += ShowChartCommand_Click;
		ClearTitleCommand = new NCommand();
		ClearTitleCommand.Click += ClearTitleCommand_Click;
		round5Command = new NCommand();
		// Each rounding item stores its interval in minutes as its Tag. The day item uses 1440,
		// and roundingCommand_Click stores the Tag.
		round5Command.Properties.Tag = 5;
		round5Command.Click += roundingCommand_Click;
		round10Command = new NCommand();
		round10Command.Properties.Tag = 10;
		round10Command.Click += roundingCommand_Click;
		round15Command = new NCommand();
		round15Command.Properties.Tag = 15;
		round15Command.Click += roundingCommand_Click;
		round30Command = new NCommand();
		round30Command.Properties.Tag = 30;
		round30Command.Click += roundingCommand_Click;
		round60Command = new NCommand();
		round60Command.Properties.Tag = 60;
		round60Command.Click += roundingCommand_Click;
		roundDayCommand = new NCommand();
		roundDayCommand.Properties.Tag = 1440;
		roundDayCommand.Click += roundingCommand_Click;
		ListBoxExtensions.AddCommands(roundingMenu.Commands, new NCommand[] { round5Command, round10Command, round15Command, round30Command, round60Command, roundDayCommand });
		// Checks the item for the stored interval. Any stored value other than 1440, 60, 30, 15 or
		// 10 selects 5 minutes.
		int roundMinutes = AppHelpers.ReadRegistryInt(null, "General", "Round Event", 5);
		if (roundMinutes == 1440)
		{
			roundDayCommand.Checked = true;
		}
		else if (roundMinutes == 60)
		{
			round60Command.Checked = true;
		}
		else if (roundMinutes == 30)
		{
			round30Command.Checked = true;
		}
		else if (roundMinutes == 15)
		{
			round15Command.Checked = true;
		}
		else if (roundMinutes == 10)
		{
			round10Command.Checked = true;
		}
		else
		{
			round5Command.Checked = true;
		}
		returnPeriodCommand = new NCommand();
		returnPeriodCommand.Properties.BeginGroup = true;
		returnPeriodCommand.Click += returnPeriodCommand_Click;
		frequencyCommand = new NCommand();
		frequencyCommand.Click += frequencyCommand_Click;
		plottingPositionMenu = new DefaultSizeCommand();
		plottingPositionMenu.Properties.MenuOptions.Shadow = false;
		californiaCommand = new NCommand();
		californiaCommand.Properties.Tag = FormIDFOptions.TPlottingPositions.California;
		unknownPositionCommand = new NCommand();
		unknownPositionCommand.Properties.Tag = FormIDFOptions.TPlottingPositions.Unknown;
		hazenCommand = new NCommand();
		hazenCommand.Properties.Tag = FormIDFOptions.TPlottingPositions.Hazen;
		chegodayevCommand = new NCommand();
		chegodayevCommand.Properties.Tag = FormIDFOptions.TPlottingPositions.Chegodayev;
		weibullCommand = new NCommand();
		weibullCommand.Properties.Tag = FormIDFOptions.TPlottingPositions.Weibull;
		blomCommand = new NCommand();
		blomCommand.Properties.Tag = FormIDFOptions.TPlottingPositions.Blom;
		gringortenCommand = new NCommand();
		gringortenCommand.Properties.Tag = FormIDFOptions.TPlottingPositions.Gringorten;
		cunnaneCommand = new NCommand();
		cunnaneCommand.Properties.Tag = FormIDFOptions.TPlottingPositions.Cunnane;
		ListBoxExtensions.AddCommands(plottingPositionMenu.Commands, new NCommand[] { cunnaneCommand, gringortenCommand, blomCommand, weibullCommand, chegodayevCommand, hazenCommand, unknownPositionCommand, californiaCommand });
		// Every plotting position item shares one click handler, which reads the item's Tag.
		for (int i = 0; i < plottingPositionMenu.Commands.Count; i++)
		{
			plottingPositionMenu.Commands[i].Click += plottingPositionCommand_Click;
		}
		returnPeriodReportCommand = new NCommand();
		returnPeriodReportCommand.Click += returnPeriodReportCommand_Click;
		ListBoxExtensions.AddCommands(optionsCommand.Commands, new NCommand[] { autoSelectCommand, importEventsCommand, autoGroupCommand, saveAsCommand, invertEventsCommand, clearEventsCommand, roundingMenu, controlSeriesCommand, ShowChartCommand, ClearTitleCommand, returnPeriodCommand, frequencyCommand, plottingPositionMenu, returnPeriodReportCommand });
		frequencyCommand.Checked = AppHelpers.ReadRegistryBool("Graph", "General", "Show Frequency", false);
		returnPeriodCommand.Checked = AppHelpers.ReadRegistryBool("Graph", "General", "Show Return Period", false);
		string key = AppHelpers.ReadRegistryString("Graph", "General", "Plotting Position", FormIDFOptions.TPlottingPositions.Gringorten.ToString());
		// Taken here because SetPlottingPosition needs ModelBridge before either Attach method has
		// run.
		formMain = AppContext.MainForm;
		try
		{
			// A stored name that is not a valid plotting position value falls back to Gringorten.
			formMain.ModelBridge.tplottingPositions_0 = (FormIDFOptions.TPlottingPositions)Enum.Parse(typeof(FormIDFOptions.TPlottingPositions), key);
		}
		catch
		{
			formMain.ModelBridge.tplottingPositions_0 = FormIDFOptions.TPlottingPositions.Gringorten;
		}
		// Runs the item's click path, so the check mark, the stored setting and the grid refresh
		// all match the loaded value.
		SetPlottingPosition(formMain.ModelBridge.tplottingPositions_0);
	}

	/// <summary>
	/// Builds a return period table from the grid's value columns and writes it to the main form's
	/// log as tab-separated text. It needs an item picked in cmbList and at least one grid row. A
	/// function gives one result column per location; a series gives one result column from grid
	/// column 4.
	/// </summary>
	private void returnPeriodReportCommand_Click(object sender, CommandEventArgs e)
	{
		List<object[]> results = new List<object[]>();
		List<string> seriesIds = new List<string>();
		try
		{
			if (cmbList.SelectedIndex() < 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6025"), MessageBoxIcon.Hand);
				return;
			}
			if (dgvEvents.Rows.Count == 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4670"), MessageBoxIcon.Hand);
				return;
			}
			string title = null;
			double[] array = new double[dgvEvents.Rows.Count];
			ReturnPeriodCalculator calculator = new ReturnPeriodCalculator(formMain.ModelBridge.tplottingPositions_0);
			object selected = cmbList.items.method_10(cmbList.SelectedIndex()).Value;
			FunctionType functionType = selected as FunctionType;
			if (functionType != null)
			{
				title = cmbType.Text + AppConstants.WordSpacing() + functionType.Name;
				int extraColumns = 0;
				if (returnPeriodCommand.Checked)
				{
					extraColumns++;
				}
				if (frequencyCommand.Checked)
				{
					extraColumns++;
				}
				for (int i = 0; i < functionType.Locations.Count; i++)
				{
					TimeSeriesType series = functionType.Locations[i];
					// Each location has one value column plus one extra column for each statistic
					// shown, all after the four leading columns. With both statistics shown (extra
					// 2), locations 0, 1 and 2 read columns 4, 7 and 10.
					int index = i + 4 + i * extraColumns;
					for (int j = 0; j < dgvEvents.Rows.Count; j++)
					{
						array[j] = AppHelpers.ToDoubleOrZero(dgvEvents.Rows[j].Cells[index].Value);
					}
					results.Add(calculator.Calculate(series, array));
					seriesIds.Add(series.ID);
				}
			}
			else
			{
				TimeSeriesType series = selected as TimeSeriesType;
				if (series != null)
				{
					title = dgvEvents.Columns[4].HeaderText;
					for (int k = 0; k < dgvEvents.Rows.Count; k++)
					{
						array[k] = AppHelpers.ToDoubleOrZero(dgvEvents.Rows[k].Cells[4].Value);
					}
					results.Add(calculator.Calculate(series, array));
					seriesIds.Add(series.ID);
				}
			}
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(Localizer2.GetLocalizedString("4594") + "\t" + dgvEvents.Rows.Count);
			stringBuilder.AppendLine(Localizer2.GetLocalizedString("4935") + AppConstants.ColonSeparator() + "\t" + formMain.ModelBridge.tplottingPositions_0);
			stringBuilder.AppendLine(Localizer2.GetLocalizedString("4043") + AppConstants.ColonSeparator() + "\t" + title);
			stringBuilder.AppendLine();
			string line = Localizer2.GetLocalizedString("4742");
			for (int l = 0; l < seriesIds.Count; l++)
			{
				line = line + "\t" + seriesIds[l];
			}
			stringBuilder.AppendLine(line);
			// One output row per entry in ReturnPeriods. Each Calculate result array is indexed in
			// that same order, and a null entry prints as empty.
			for (int m = 0; m < ReturnPeriodCalculator.ReturnPeriods.Length; m++)
			{
				line = ReturnPeriodCalculator.ReturnPeriods[m].ToString();
				for (int n = 0; n < results.Count; n++)
				{
					object[] values = results[n];
					line = line + "\t" + values[m]?.ToString();
				}
				stringBuilder.AppendLine(line);
			}
			formMain.WriteLogMessage(stringBuilder.ToString(), string.Empty);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void saveAsCommand_Click(object sender, CommandEventArgs e)
	{
		SaveEvents(true);
	}

	internal FormIDFOptions.TPlottingPositions GetPlottingPosition()
	{
		return formMain.ModelBridge.tplottingPositions_0;
	}

	/// <summary>
	/// Records the position and checks its menu item through the shared click handler, which also
	/// stores the setting and may reload the grid. Custom and any unlisted value become Gringorten.
	/// </summary>
	internal void SetPlottingPosition(FormIDFOptions.TPlottingPositions plottingPosition)
	{
		formMain.ModelBridge.tplottingPositions_0 = plottingPosition;
		NCommand nCommand3;
		switch (formMain.ModelBridge.tplottingPositions_0)
		{
			case FormIDFOptions.TPlottingPositions.California:
				nCommand3 = californiaCommand;
				break;
			case FormIDFOptions.TPlottingPositions.Unknown:
				nCommand3 = unknownPositionCommand;
				break;
			case FormIDFOptions.TPlottingPositions.Hazen:
				nCommand3 = hazenCommand;
				break;
			case FormIDFOptions.TPlottingPositions.Chegodayev:
				nCommand3 = chegodayevCommand;
				break;
			case FormIDFOptions.TPlottingPositions.Weibull:
				nCommand3 = weibullCommand;
				break;
			case FormIDFOptions.TPlottingPositions.Blom:
				nCommand3 = blomCommand;
				break;
			case FormIDFOptions.TPlottingPositions.Gringorten:
				nCommand3 = gringortenCommand;
				break;
			case FormIDFOptions.TPlottingPositions.Cunnane:
				nCommand3 = cunnaneCommand;
				break;
			case FormIDFOptions.TPlottingPositions.Custom:
			default:
				formMain.ModelBridge.tplottingPositions_0 = FormIDFOptions.TPlottingPositions.Gringorten;
				nCommand3 = gringortenCommand;
				break;
		}
		plottingPositionCommand_Click(nCommand3, null);
	}

	/// <summary>
	/// Writes the current position by name under the Graph section of the given settings file.
	/// </summary>
	internal void SavePlottingPosition(IniFile iniFile)
	{
		iniFile.WriteSetting("Graph", "Plotting Position", formMain.ModelBridge.tplottingPositions_0.ToString());
	}

	/// <summary>
	/// Ignores senders whose Tag is not a plotting position. Otherwise it checks only the clicked
	/// item and stores the setting, and reloads the grid only when a function is picked in cmbList.
	/// </summary>
	private void plottingPositionCommand_Click(object sender, CommandEventArgs e)
	{
		NCommand nCommand = (NCommand)sender;
		object tag = nCommand.Properties.Tag;
		if (tag is FormIDFOptions.TPlottingPositions)
		{
			FormIDFOptions.TPlottingPositions tPlottingPositions = (FormIDFOptions.TPlottingPositions)tag;
			formMain.ModelBridge.tplottingPositions_0 = tPlottingPositions;
			for (int i = 0; i < plottingPositionMenu.Commands.Count; i++)
			{
				plottingPositionMenu.Commands[i].Checked = false;
			}
			nCommand.Checked = true;
			AppHelpers.WriteRegistryString("Graph", "General", "Plotting Position", formMain.ModelBridge.tplottingPositions_0.ToString());
			RefreshIfFunctionSelected();
		}
	}

	/// <summary>
	/// Toggles the frequency columns, stores the new state and reloads the grid only when a
	/// function is picked.
	/// </summary>
	private void frequencyCommand_Click(object sender, CommandEventArgs e)
	{
		frequencyCommand.Checked = !frequencyCommand.Checked;
		AppHelpers.WriteRegistryObject("Graph", "General", "Show Frequency", frequencyCommand.Checked);
		RefreshIfFunctionSelected();
	}

	/// <summary>
	/// Toggles the return period columns, stores the new state and reloads the grid only when a
	/// function is picked.
	/// </summary>
	private void returnPeriodCommand_Click(object sender, CommandEventArgs e)
	{
		returnPeriodCommand.Checked = !returnPeriodCommand.Checked;
		AppHelpers.WriteRegistryObject("Graph", "General", "Show Return Period", returnPeriodCommand.Checked);
		RefreshIfFunctionSelected();
	}

	/// <summary>
	/// Reloads the grid only when the item picked in cmbList is a function.
	/// </summary>
	private void RefreshIfFunctionSelected()
	{
		if (cmbList.SelectedIndex() >= 0 && cmbList.SelectedIndex() < cmbList.items.method_2() && cmbList.items.method_10(cmbList.SelectedIndex()).Value is FunctionType)
		{
			RefreshEventGrid();
		}
	}

	/// <summary>
	/// Lets the user pick a file, remembers its folder and passes it to FormOpenDatabase for
	/// import. The imported count is read before the form is disposed. On OK the result is reported
	/// and the grid is reloaded; the change is marked and the view redrawn only when at least one
	/// event arrived.
	/// </summary>
	private void importEventsCommand_Click(object sender, CommandEventArgs e)
	{
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			openFileDialog.Filter = string.Format("{0} ({1})|{1}", GigaChart.SourceNames()[8], GigaChart.FilterExtensions[8]) + "|" + Localizer2.GetLocalizedString("4773") + "|" + Localizer2.GetLocalizedString("485");
			openFileDialog.InitialDirectory = formMain.locationPaths.GetPath(26);
			openFileDialog.Multiselect = false;
			if (openFileDialog.ShowDialog() != DialogResult.Cancel)
			{
				if (!File.Exists(openFileDialog.FileName))
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4775"), MessageBoxIcon.Hand);
					return;
				}
				formMain.locationPaths.SetPath(26, Path.GetDirectoryName(openFileDialog.FileName));
				FormOpenDatabase formOpenDatabase = new FormOpenDatabase(AppContext.MainForm, true);
				formOpenDatabase.filePath = openFileDialog.FileName;
				formOpenDatabase.sourceKey = Path.GetFileName(formOpenDatabase.filePath);
				DialogResult dialogResult = formOpenDatabase.ShowDialog();
				int importedCount = formOpenDatabase.importedEventCount;
				formOpenDatabase.Dispose();
				if (dialogResult == DialogResult.OK)
				{
					if (importedCount > 0)
					{
						FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("4736"), importedCount), formOpenDatabase.Text, MessageBoxIcon.Asterisk);
					}
					else
					{
						FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4737"), formOpenDatabase.Text, MessageBoxIcon.Asterisk);
					}
					if (importedCount > 0)
					{
						MarkChanged();
						if (isGraphMode)
						{
							formMain.Graph.Redraw(false);
						}
						else
						{
							formSensitivity.RefreshAllViews(false);
						}
					}
					RefreshEventGrid();
				}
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
	/// Graph mode only. Builds a step series from the gaps between events within the date range of
	/// the item picked in cmbList. The series goes into an in-memory file named AutoGroupName,
	/// reusing one with no file path or creating it. The dialog's first value is used as offValue
	/// and its second as onValue.
	/// </summary>
	private void controlSeriesCommand_Click(object sender, CommandEventArgs e)
	{
		FormControlTimeseries formControlTimeseries = null;
		try
		{
			if (!isGraphMode)
			{
				return;
			}
			List<DisaggregationEngine.StormEvent> gaps;
			if (TryGetAllEvents(out gaps) && TryGetSelectedDateRange(cmbList, out var startDate, out var endDate))
			{
				gaps = FillGaps(gaps, startDate, endDate);
				if (gaps.Count > 0)
				{
					formControlTimeseries = new FormControlTimeseries(formMain);
					if (formControlTimeseries.ShowDialog() != DialogResult.OK)
					{
						return;
					}
					float offValue = formControlTimeseries.FirstValue;
					float onValue = formControlTimeseries.SecondValue;
					FileType fileType = null;
					for (int i = 0; i < formMain.GetContext().list_0.Count; i++)
					{
						if (AppHelpers.EqualsIgnoreCaseTrimmed(AutoGroupName(), formMain.GetContext().list_0[i].Name) && formMain.GetContext().list_0[i].FilePath == null)
						{
							fileType = formMain.GetContext().list_0[i];
							break;
						}
					}
					if (fileType == null)
					{
						fileType = FileType.FromPath(null);
						fileType.Name = AutoGroupName();
						formMain.GetContext().list_0.Add(fileType);
					}
					TimeSeriesType timeSeriesType = fileType.GetOrAddFunction("General", Localizer2.GetLocalizedName("3883"), null).GetOrAddLocation(Localizer2.GetLocalizedName("3879"));
					List<DateTime> list = new List<DateTime>();
					List<float> list2 = new List<float>();
					// Each gap contributes onValue at its start and end. There is an offValue
					// point one second after each gap except the last, and one second before each
					// gap except the first. Gaps 1:00–2:00 and 5:00–6:00 give 1:00 on, 2:00 on,
					// 2:00:01 off, 4:59:59 off, 5:00 on, 6:00 on.
					for (int j = 0; j < gaps.Count; j++)
					{
						DateTime dateTime = gaps[j].StartTime;
						if (j > 0)
						{
							list.Add(dateTime.AddSeconds(-1.0));
							list2.Add(offValue);
						}
						list.Add(dateTime);
						list2.Add(onValue);
						dateTime = gaps[j].EndTime;
						list.Add(dateTime);
						list2.Add(onValue);
						if (j < gaps.Count - 1)
						{
							list.Add(dateTime.AddSeconds(1.0));
							list2.Add(offValue);
						}
					}
					timeSeriesType.SetData(list, list2, true);
					timeSeriesType.IsSelected = true;
					fileType.HasChanged = true;
					formMain.Graph.AddFileNode(formMain.Graph.fileTree, fileType, true);
					formMain.Graph.RefreshView(true);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			formControlTimeseries?.Dispose();
		}
	}

	/// <summary>
	/// Replaces every event with the gaps between events within the date range of the item picked
	/// in cmbList. When groups exist the user must confirm first, because FillGaps builds the gap
	/// events from scratch instead of copying the old events. The gaps are labelled from 1 and then
	/// renumbered with groups and grid rebuilt.
	/// </summary>
	private void invertEventsCommand_Click(object sender, CommandEventArgs e)
	{
		List<DisaggregationEngine.StormEvent> gaps;
		DateTime startDate;
		DateTime endDate;
		if (!TryGetAllEvents(out gaps) || !TryGetSelectedDateRange(cmbList, out startDate, out endDate))
		{
			return;
		}
		if (EventGroups.Count > 0 && FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("4776"), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
		{
			return;
		}
		gaps = FillGaps(gaps, startDate, endDate);
		if (gaps.Count > 0)
		{
			events.Clear();
			for (int i = 0; i < gaps.Count; i++)
			{
				gaps[i].Label = (i + 1).ToString();
				events.Add(gaps[i].Label, gaps[i]);
			}
			MarkChanged();
			RenumberEvents(null, true, true);
			if (isGraphMode)
			{
				formMain.Graph.Redraw(false);
			}
			else
			{
				formSensitivity.RefreshAllViews(false);
			}
		}
	}

	/// <summary>
	/// Gets the time span of the item picked in cmbList, or of the first item when none is picked.
	/// For a function it is the earliest first time and latest last time over the locations that
	/// have data, and false is returned if none has data. On failure both dates stay at the current
	/// time.
	/// </summary>
	internal static bool TryGetSelectedDateRange(ItemGridControl list, out DateTime startDate, out DateTime endDate)
	{
		startDate = (endDate = DateTime.Now);
		if (list.items.method_2() == 0)
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4655"), MessageBoxIcon.Hand);
			return false;
		}
		ListItem item;
		if (list.SelectedIndex() >= 0 && list.SelectedIndex() < list.items.method_2())
		{
			item = list.items.method_10(list.SelectedIndex());
		}
		else
		{
			item = list.items.method_10(0);
		}
		if (item.Value is FunctionType)
		{
			FunctionType functionType = (FunctionType)item.Value;
			bool result = false;
			for (int i = 0; i < functionType.Locations.Count; i++)
			{
				TimeSeriesType timeSeriesType = functionType.Locations[i];
				if (timeSeriesType.Time != null && timeSeriesType.Time.Length >= 1)
				{
					if (!result)
					{
						startDate = timeSeriesType.Time[0];
						endDate = timeSeriesType.Time[timeSeriesType.Time.Length - 1];
					}
					else
					{
						if (timeSeriesType.Time[0] < startDate)
						{
							startDate = timeSeriesType.Time[0];
						}
						if (timeSeriesType.Time[timeSeriesType.Time.Length - 1] > endDate)
						{
							endDate = timeSeriesType.Time[timeSeriesType.Time.Length - 1];
						}
					}
					result = true;
				}
			}
			return result;
		}
		TimeSeriesType timeSeriesType2 = item.Value as TimeSeriesType;
		if (timeSeriesType2 != null)
		{
			TimeSeriesType timeSeriesType = timeSeriesType2;
			startDate = timeSeriesType.Time[0];
			endDate = timeSeriesType.Time[timeSeriesType.Time.Length - 1];
			return true;
		}
		return false;
	}

	/// <summary>
	/// Copies the events into a new list. It shows a message and returns false when there are none.
	/// </summary>
	internal bool TryGetAllEvents(out List<DisaggregationEngine.StormEvent> allEvents)
	{
		allEvents = new List<DisaggregationEngine.StormEvent>();
		foreach (DisaggregationEngine.StormEvent value in events.Values)
		{
			allEvents.Add(value);
		}
		if (allEvents.Count == 0)
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4739"), MessageBoxIcon.Hand);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Merges overlapping events, sorts the result by start time, and returns the gaps from
	/// startDate to endDate that no event covers. Gaps of zero or negative length are dropped.
	/// Events 1–3, 2–5 and 7–8 merge into 1–5 and 7–8, so a range 0–10 gives the gaps 0–1, 5–7 and
	/// 8–10. On an error or an empty result the returned list is empty.
	/// </summary>
	internal List<DisaggregationEngine.StormEvent> FillGaps(List<DisaggregationEngine.StormEvent> source, DateTime startDate, DateTime endDate)
	{
		List<DisaggregationEngine.StormEvent> list = new List<DisaggregationEngine.StormEvent>();
		try
		{
			List<DisaggregationEngine.StormEvent> list2 = new List<DisaggregationEngine.StormEvent>();
			List<DisaggregationEngine.StormEvent> list3 = new List<DisaggregationEngine.StormEvent>();
			for (int i = 0; i < source.Count; i++)
			{
				DisaggregationEngine.StormEvent current = source[i];
				// Merges the incoming event with every earlier merged block it touches and carries
				// the other blocks forward. The two lists then swap roles so that list3 always
				// holds the merged blocks so far.
				for (int j = 0; j < list3.Count; j++)
				{
					if (EventsOverlap(current, list3[j]))
					{
						current = MergeEvents(current, list3[j]);
					}
					else
					{
						list2.Add(list3[j]);
					}
				}
				list2.Add(current);
				list3.Clear();
				list = list3;
				list3 = list2;
				list2 = list;
			}
			if (list3.Count < 1)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4739"), MessageBoxIcon.Hand);
				list3.Clear();
				return list3;
			}
			for (int k = 0; k < list3.Count - 1; k++)
			{
				for (int l = k + 1; l < list3.Count; l++)
				{
					if (list3[l].StartTime < list3[k].StartTime)
					{
						DisaggregationEngine.StormEvent value = list3[k];
						list3[k] = list3[l];
						list3[l] = value;
					}
				}
			}
			list.Clear();
			DisaggregationEngine.StormEvent gap = new DisaggregationEngine.StormEvent();
			gap.StartTime = startDate;
			gap.EndTime = list3[0].StartTime;
			gap.Duration = gap.EndTime - gap.StartTime;
			if (gap.Duration.TotalMinutes > 0.0)
			{
				list.Add(gap);
			}
			for (int m = 1; m < list3.Count; m++)
			{
				gap = new DisaggregationEngine.StormEvent();
				gap.StartTime = list3[m - 1].EndTime;
				gap.EndTime = list3[m].StartTime;
				gap.Duration = gap.EndTime - gap.StartTime;
				if (gap.Duration.TotalMinutes > 0.0)
				{
					list.Add(gap);
				}
			}
			gap = new DisaggregationEngine.StormEvent();
			gap.StartTime = list3[list3.Count - 1].EndTime;
			gap.EndTime = endDate;
			gap.Duration = gap.EndTime - gap.StartTime;
			if (gap.Duration.TotalMinutes > 0.0)
			{
				list.Add(gap);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			list.Clear();
		}
		return list;
	}

	/// <summary>
	/// Returns a new event from the earlier start to the later end, with duration set. The label
	/// and groups of the inputs are not copied.
	/// </summary>
	private DisaggregationEngine.StormEvent MergeEvents(DisaggregationEngine.StormEvent first, DisaggregationEngine.StormEvent second)
	{
		DisaggregationEngine.StormEvent merged = new DisaggregationEngine.StormEvent();
		if (first.StartTime > second.StartTime)
		{
			merged.StartTime = second.StartTime;
		}
		else
		{
			merged.StartTime = first.StartTime;
		}
		if (first.EndTime > second.EndTime)
		{
			merged.EndTime = first.EndTime;
		}
		else
		{
			merged.EndTime = second.EndTime;
		}
		merged.Duration = merged.EndTime - merged.StartTime;
		return merged;
	}

	/// <summary>
	/// The ends are inclusive, so 1–3 and 3–5 count as overlapping and merge.
	/// </summary>
	private bool EventsOverlap(DisaggregationEngine.StormEvent first, DisaggregationEngine.StormEvent second)
	{
		if (!(first.StartTime > second.EndTime))
		{
			return !(second.StartTime > first.EndTime);
		}
		return false;
	}

	/// <summary>
	/// Checks only the clicked interval and stores its minute Tag. Existing events keep their
	/// times; only events rounded later by NormalizeEventTimes use the new interval.
	/// </summary>
	private void roundingCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			NCommand nCommand = (NCommand)sender;
			int roundMinutes = (int)nCommand.Properties.Tag;
			if (nCommand != round5Command)
			{
				round5Command.Checked = false;
			}
			if (nCommand != round10Command)
			{
				round10Command.Checked = false;
			}
			if (nCommand != round15Command)
			{
				round15Command.Checked = false;
			}
			if (nCommand != round30Command)
			{
				round30Command.Checked = false;
			}
			if (nCommand != round60Command)
			{
				round60Command.Checked = false;
			}
			if (nCommand != roundDayCommand)
			{
				roundDayCommand.Checked = false;
			}
			nCommand.Checked = true;
			AppHelpers.WriteRegistryInt(null, "General", "Round Event", roundMinutes);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Opens the editor for the selected events. The label is kept only for a single edit, because
	/// an edited start time can change the order and RenumberEvents must track that row. When
	/// several events are edited they are not renumbered here. The groups and grid are always
	/// rebuilt after OK.
	/// </summary>
	private void editCommand_Click(object sender, CommandEventArgs e)
	{
		List<DisaggregationEngine.StormEvent> list = null;
		string key = null;
		try
		{
			list = new List<DisaggregationEngine.StormEvent>();
			DataGridViewSelectedRowCollection selectedRows = dgvEvents.SelectedRows;
			if (selectedRows != null && selectedRows.Count > 0)
			{
				for (int i = 0; i < selectedRows.Count; i++)
				{
					key = selectedRows[i].Cells[0].Value.ToString();
					if (events.ContainsKey(key))
					{
						events.TryGetValue(key, out var value);
						list.Add(value);
					}
				}
			}
			if (list.Count == 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4740"), MessageBoxIcon.Hand);
				return;
			}
			if (list.Count > 1)
			{
				key = null;
			}
			FormEditEvent formEditEvent = new FormEditEvent(formMain, list);
			DialogResult dialogResult = formEditEvent.ShowDialog();
			formEditEvent.Dispose();
			if (dialogResult == DialogResult.OK)
			{
				MarkChanged();
				if (list.Count == 1)
				{
					RenumberEvents(key, false, false);
				}
				RebuildGroupList();
				RefreshEventGrid();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Toggles the check mark. Only when it is turned off does it clear the active chart's main
	/// title and subtitle, and only if that title starts with the localized events label, so other
	/// titles are kept.
	/// </summary>
	private void ClearTitleCommand_Click(object sender, CommandEventArgs e)
	{
		ClearTitleCommand.Checked = !ClearTitleCommand.Checked;
		if (!ClearTitleCommand.Checked)
		{
			Gigasoft.ProEssentials.Pesgo pesgo;
			if (isGraphMode)
			{
				pesgo = formMain.Graph.Graph;
			}
			else
			{
				if (formSensitivity == null)
				{
					return;
				}
				SensitivityChartPanel panel = formSensitivity.GetSelectedPanel();
				if (panel == null)
				{
					return;
				}
				pesgo = panel.GetActiveChart();
			}
			if (pesgo != null)
			{
				string mainTitle = ((Gigasoft.ProEssentials.TextItems)pesgo.PeString).MainTitle;
				if (!string.IsNullOrEmpty(mainTitle) && mainTitle.StartsWith(Localizer2.GetLocalizedString("4724")))
				{
					((Gigasoft.ProEssentials.TextItems)pesgo.PeString).MainTitle = null;
					((Gigasoft.ProEssentials.TextItems)pesgo.PeString).SubTitle = null;
					((Control)pesgo).Refresh();
				}
			}
		}
	}

	/// <summary>
	/// Asks for confirmation with the event count. ClearAllEvents clears hasChanges, so MarkChanged
	/// is needed afterwards to record the clear as unsaved.
	/// </summary>
	private void clearEventsCommand_Click(object sender, CommandEventArgs e)
	{
		if (events.Count != 0 && FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("4777"), events.Count), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
		{
			ClearAllEvents();
			MarkChanged();
			RefreshEventGrid();
			if (isGraphMode)
			{
				formMain.Graph.Redraw(false);
				formMain.Graph.patternCreator.UpdateDateLabel();
			}
			else if (formSensitivity != null)
			{
				formSensitivity.RefreshAllViews(false);
			}
		}
	}

	/// <summary>
	/// In graph mode this toggles the graph's events filter; in sensitivity mode it toggles the
	/// sensitivity form's graph flag.
	/// </summary>
	private void ShowChartCommand_Click(object sender, CommandEventArgs e)
	{
		if (isGraphMode)
		{
			formMain.Graph.ToggleEventsFilter();
		}
		else
		{
			formSensitivity.ToggleGraphFlag();
		}
	}

	/// <summary>
	/// In graph mode with one row selected, splits the header of column 7 and combines it with that
	/// row's cell. The first word is dropped and a trailing " (units)" is split off; for example,
	/// "Max Intensity (mm/hr)" with a cell of 12.5 gives name "Intensity" and value "12.5 mm/hr".
	/// Errors are ignored, so the outputs may be only partly set.
	/// </summary>
	public void ParseDurationHeader(out string name, out string value)
	{
		name = (value = null);
		try
		{
			if (!isGraphMode || dgvEvents.SelectedRows.Count != 1)
			{
				return;
			}
			name = dgvEvents.Columns[7].HeaderText;
			int position = name.IndexOf(' ');
			if (position > 0)
			{
				name = name.Substring(position).Trim();
			}
			position = name.IndexOf(" (");
			if (position > 0)
			{
				value = name.Substring(position + 2);
				name = name.Substring(0, position);
				position = value.IndexOf(")");
				if (position > 0)
				{
					value = value.Substring(0, position);
				}
			}
			position = dgvEvents.SelectedRows[0].Index;
			if (dgvEvents.Rows[position].Cells[7].Value != null)
			{
				value = ((value != null) ? (dgvEvents.Rows[position].Cells[7].Value.ToString() + " " + value) : dgvEvents.Rows[position].Cells[7].Value.ToString());
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Builds tab-separated text of the grid. The first line is a title with the row count. For a
	/// function it adds a type and name line, a plotting position note and the group header text
	/// when headers are grouped. Then comes one header line and one line per row, and null cells
	/// use the placeholder text.
	/// </summary>
	public string BuildClipboardText()
	{
		string result = "";
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendLine(lblTitle.Text + " " + cmbList.Text + " " + string.Format(Localizer2.GetLocalizedString("4738"), dgvEvents.Rows.Count));
		stringBuilder.AppendLine();
		if (cmbType.Visible)
		{
			result = string.Format("{0} {1}", cmbType.Text, (dgvEvents.CurrentFunction == null) ? string.Empty : dgvEvents.CurrentFunction.Name);
			if (dgvEvents.HasGroups)
			{
				if (frequencyCommand.Checked && returnPeriodCommand.Checked)
				{
					result += string.Format(Localizer2.GetLocalizedString("4778"), FormEventDurationAnalysis.GetPlottingPositionName(formMain.ModelBridge.tplottingPositions_0));
				}
				else if (returnPeriodCommand.Checked)
				{
					result += string.Format(Localizer2.GetLocalizedString("4779"), FormEventDurationAnalysis.GetPlottingPositionName(formMain.ModelBridge.tplottingPositions_0));
				}
				else if (frequencyCommand.Checked)
				{
					result += string.Format(Localizer2.GetLocalizedString("4780"), FormEventDurationAnalysis.GetPlottingPositionName(formMain.ModelBridge.tplottingPositions_0));
				}
			}
			stringBuilder.AppendLine(result);
			stringBuilder.AppendLine();
			if (dgvEvents.HasGroups)
			{
				stringBuilder.AppendLine(dgvEvents.BuildIndentedText());
			}
		}
		for (int i = 0; i < dgvEvents.Columns.Count; i++)
		{
			// Column 0 starts a new line text, so the value of result from the function line above
			// is overwritten.
			result = ((i != 0) ? (result + "\t" + dgvEvents.Columns[i].HeaderText) : dgvEvents.Columns[i].HeaderText);
		}
		stringBuilder.AppendLine(result);
		for (int j = 0; j < dgvEvents.Rows.Count; j++)
		{
			for (int k = 0; k < dgvEvents.Columns.Count; k++)
			{
				string text;
				if (dgvEvents.Rows[j].Cells[k].Value == null)
				{
					text = FormMain.localizedLabel6;
				}
				else
				{
					text = dgvEvents.Rows[j].Cells[k].Value.ToString();
				}
				result = ((k != 0) ? (result + "\t" + text) : text);
			}
			stringBuilder.AppendLine(result);
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// A click on a group header band does not sort.
	/// </summary>
	private void dgvEvents_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
	{
		if (!dgvEvents.IsMouseOverGroup())
		{
			ToggleColumnSort(dgvEvents, e);
		}
	}

	/// <summary>
	/// The first click sorts columns 0 and 1 ascending and later columns descending, so a first
	/// click on the start column shows the latest events first. Later clicks flip the direction.
	/// The arrows are removed from every other column.
	/// </summary>
	internal static void ToggleColumnSort(DataGridView grid, DataGridViewCellMouseEventArgs args)
	{
		if (args.ColumnIndex < 0 || args.ColumnIndex >= grid.Columns.Count)
		{
			return;
		}
		DataGridViewColumn dataGridViewColumn = grid.Columns[args.ColumnIndex];
		if (dataGridViewColumn.SortMode == DataGridViewColumnSortMode.NotSortable)
		{
			return;
		}
		if (dataGridViewColumn.HeaderCell.SortGlyphDirection == SortOrder.None)
		{
			if (args.ColumnIndex > 1)
			{
				grid.Sort(dataGridViewColumn, ListSortDirection.Descending);
				dataGridViewColumn.HeaderCell.SortGlyphDirection = SortOrder.Descending;
			}
			else
			{
				grid.Sort(dataGridViewColumn, ListSortDirection.Ascending);
				dataGridViewColumn.HeaderCell.SortGlyphDirection = SortOrder.Ascending;
			}
		}
		else if (dataGridViewColumn.HeaderCell.SortGlyphDirection == SortOrder.Ascending)
		{
			grid.Sort(dataGridViewColumn, ListSortDirection.Descending);
			dataGridViewColumn.HeaderCell.SortGlyphDirection = SortOrder.Descending;
		}
		else if (dataGridViewColumn.HeaderCell.SortGlyphDirection == SortOrder.Descending)
		{
			grid.Sort(dataGridViewColumn, ListSortDirection.Ascending);
			dataGridViewColumn.HeaderCell.SortGlyphDirection = SortOrder.Ascending;
		}
		for (int i = 0; i < grid.Columns.Count; i++)
		{
			if (i != args.ColumnIndex)
			{
				grid.Columns[i].HeaderCell.SortGlyphDirection = SortOrder.None;
			}
		}
	}

	/// <summary>
	/// Refills cmbList. In graph mode, function types with at most 253 locations are listed first,
	/// followed by the given series items. The earlier text is reselected with selection muted.
	/// Sensitivity mode then picks index 0 and graph mode picks the file tree's current node.
	/// Nothing is added when there is no context, no files or no items.
	/// </summary>
	public void LoadSeriesList(List<ListItem> seriesItems)
	{
		try
		{
			string previousText = cmbList.Text;
			cmbList.Text = null;
			cmbList.items.Clear();
			if (formMain.GetContext() != null && formMain.GetContext().list_0.Count != 0 && seriesItems != null)
			{
				if (isGraphMode)
				{
					for (int i = 0; i < formMain.Graph.functionTypes.Count; i++)
					{
						if (formMain.Graph.functionTypes[i].Locations.Count <= 253)
						{
							ListItem item = new ListItem(formMain.Graph.functionTypes[i]);
							item.SetText(string.Format(Localizer2.GetLocalizedString("4651"), formMain.Graph.functionTypes[i].Name));
							cmbList.items.AddItem(item);
						}
					}
				}
				cmbList.items.AddItems(seriesItems.ToArray());
				if (!string.IsNullOrEmpty(previousText))
				{
					for (int j = 0; j < cmbList.items.method_2(); j++)
					{
						if (cmbList.items.method_10(j).GetText() == previousText)
						{
							suppressSelection = true;
							cmbList.SelectedIndex(j);
							suppressSelection = false;
							break;
						}
					}
				}
				if (!isGraphMode)
				{
					// In sensitivity mode the change handler returns at once, so this only sets
					// the shown item.
					cmbList.SelectedIndex(0);
				}
				else
				{
					SelectCurrentSeries();
				}
				cmbList.Refresh();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Selects the cmbList item that matches the file tree's selected node. At tree level 3 the
	/// node's Tag is a series, matched by reference; if it is not listed, the graph's main title
	/// item is added and selected, or the selection is cleared. At level 2 a function is matched by
	/// its name against the node text. Errors go only to the console.
	/// </summary>
	public void SelectCurrentSeries()
	{
		try
		{
			if (formMain == null || formMain.Graph == null || formMain.Graph.fileTree == null || formMain.Graph.fileTree.SelectedNode == null)
			{
				return;
			}
			TreeNode selectedNode = formMain.Graph.fileTree.SelectedNode;
			if (selectedNode.Level == 3)
			{
				TimeSeriesType series = (TimeSeriesType)selectedNode.Tag;
				int i;
				for (i = 0; i < cmbList.items.method_2(); i++)
				{
					object value = cmbList.items.method_10(i).Value;
					if (!(value is FunctionType))
					{
						TimeSeriesType candidate = value as TimeSeriesType;
						if (candidate != null && (object)candidate == series)
						{
							suppressSelection = true;
							cmbList.SelectedIndex(i);
							suppressSelection = false;
							break;
						}
					}
				}
				if (i >= cmbList.items.method_2())
				{
					ListItem titleItem = formMain.Graph.CreateMainTitleItem();
					suppressSelection = true;
					if (titleItem != null)
					{
						cmbList.items.AddItem(titleItem);
						cmbList.SelectedIndex(cmbList.items.method_2() - 1);
					}
					else
					{
						cmbList.SelectedIndex(-1);
					}
					suppressSelection = false;
				}
			}
			else if (selectedNode.Level == 2)
			{
				for (int j = 0; j < cmbList.items.method_2(); j++)
				{
					FunctionType functionType = cmbList.items.method_10(j).Value as FunctionType;
					if (functionType != null && functionType.Name == selectedNode.Text)
					{
						suppressSelection = true;
						cmbList.SelectedIndex(j);
						suppressSelection = false;
						break;
					}
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Returns a new list sorted by start time only. Unlike RenumberEvents, ties are not ordered by
	/// end time and labels are not changed.
	/// </summary>
	public List<DisaggregationEngine.StormEvent> GetSortedEvents()
	{
		List<DisaggregationEngine.StormEvent> list = new List<DisaggregationEngine.StormEvent>();
		foreach (DisaggregationEngine.StormEvent value in events.Values)
		{
			list.Add(value);
		}
		int i = 0;
		for (int count = list.Count; i < count - 1; i++)
		{
			for (int j = i + 1; j < count; j++)
			{
				if (list[i].StartTime > list[j].StartTime)
				{
					DisaggregationEngine.StormEvent value = list[i];
					list[i] = list[j];
					list[j] = value;
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Counts events per group name, ignoring case, and rebuilds cmbGroup. Entry 0 is all groups
	/// with the total count, entry 1 is grouped-by, and each group follows with its count. For
	/// example, events in "wet", in "wet" and "summer", and in no group give wet (2) and summer
	/// (1). Existing groups keep their style object; new groups get one with Index set to the
	/// count.
	/// </summary>
	internal void RebuildGroupList()
	{
		bool previousSuppress = suppressSelection;
		try
		{
			suppressSelection = true;
			Dictionary<string, int> groupCounts = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			Dictionary<string, SeriesStyle> previousGroups;
			previousGroups = EventGroups;
			EventGroups = new Dictionary<string, SeriesStyle>(StringComparer.InvariantCultureIgnoreCase);
			foreach (DisaggregationEngine.StormEvent stormEvent in events.Values)
			{
				List<string> list = stormEvent.Group.Groups;
				if (list == null || list.Count == 0)
				{
					continue;
				}
				for (int i = 0; i < list.Count; i++)
				{
					string text = list[i];
					if (!string.IsNullOrEmpty(text))
					{
						if (groupCounts.ContainsKey(text))
						{
							groupCounts[text]++;
						}
						else
						{
							groupCounts.Add(text, 1);
						}
					}
				}
			}
			// The earlier choice is matched by its Tag against the group names. If the grouped-by
			// entry or a group that no longer exists was chosen, the combo falls back to index 0.
			string selectedGroup = null;
			if (cmbGroup.SelectedIndex > 0)
			{
				NListBoxItem nListBoxItem = cmbGroup.Items[cmbGroup.SelectedIndex];
				selectedGroup = nListBoxItem.Tag as string;
			}
			int selectedIndex = 0;
			string countFormat = " ({0})";
			cmbGroup.Items.Clear();
			NListBoxItem nListBoxItem2 = new NListBoxItem(AllGroupsLabel());
			nListBoxItem2.Tag = nListBoxItem2.Text;
			nListBoxItem2.Text += string.Format(countFormat, events.Count);
			cmbGroup.Items.Add(nListBoxItem2);
			NListBoxItem nListBoxItem3 = new NListBoxItem(GroupedByLabel());
			nListBoxItem3.Tag = nListBoxItem3.Text;
			cmbGroup.Items.Add(nListBoxItem3);
			foreach (KeyValuePair<string, int> item in groupCounts)
			{
				if (selectedGroup == item.Key)
				{
					selectedIndex = cmbGroup.Items.Count;
				}
				SeriesStyle value;
				if (previousGroups.ContainsKey(item.Key))
				{
					previousGroups.TryGetValue(item.Key, out value);
				}
				else
				{
					value = new SeriesStyle(item.Key);
					value.Index = item.Value;
				}
				EventGroups.Add(item.Key, value);
				NListBoxItem nListBoxItem4 = new NListBoxItem(item.Key);
				nListBoxItem4.Tag = nListBoxItem4.Text;
				nListBoxItem4.Text += string.Format(countFormat, item.Value);
				cmbGroup.Items.Add(nListBoxItem4);
			}
			cmbGroup.SelectedIndex = selectedIndex;
			formMain.Graph.RefreshEventLists();
		}
		finally
		{
			suppressSelection = previousSuppress;
		}
	}

	/// <summary>
	/// Indexes past the end become 0. When the grouped-by entry is chosen, the graph's current
	/// selection is copied into the grid. The flag ends as false, not at its earlier value.
	/// </summary>
	internal void SelectGroupIndex(int index)
	{
		if (index >= cmbGroup.Items.Count)
		{
			index = 0;
		}
		try
		{
			suppressSelection = true;
			cmbGroup.SelectedIndex = index;
			if (cmbGroup.Text == GroupedByLabel())
			{
				Dictionary<string, int> selection = formMain.Graph.GetSelectedNameIndices(null);
				formMain.Graph.ApplySelectionByNames(dgvEvents, selection);
			}
		}
		catch
		{
		}
		finally
		{
			suppressSelection = false;
		}
	}

	/// <summary>
	/// Reloads the grid for the new filter. In graph mode it also redraws, clears the exceedance
	/// plot's event list and passes the new index to the graph.
	/// </summary>
	private void cmbGroup_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (!suppressSelection)
		{
			RefreshEventGrid();
			if (isGraphMode)
			{
				formMain.Graph.Redraw(false);
				formMain.Graph.exceedancePlot.EventList().Items.Clear();
				formMain.Graph.SelectEventIndex(cmbGroup.SelectedIndex);
			}
			else
			{
				formSensitivity.RefreshAllViews(false);
			}
		}
	}

	/// <summary>
	/// Puts the group label and combo on the same row, right of cmbType (or of cmbList when the
	/// type combo is hidden), when more than 188 pixels remain before the toolbar. Otherwise they
	/// go on a second row under cmbList and the grid moves down. The grid height then fills the
	/// control to 6 pixels above the bottom.
	/// </summary>
	internal void LayoutControls()
	{
		int x;
		if (cmbType.Visible)
		{
			x = cmbType.Bounds.Right + 6;
		}
		else
		{
			x = cmbList.Bounds.Right + 6;
		}
		// With the designer layout (toolbar at 665, cmbList right edge 393, label 39 wide), this
		// gives 665 - (399 + 39 + 12) = 215. That is over 188, so the group combo shares the row
		// and is 215 wide, capped at cmbList's 288.
		int groupWidth = barCommand.Location.X - (x + lblGroup.Width + 6 + 6);
		if (groupWidth > 188)
		{
			if (groupWidth > cmbList.Width)
			{
				groupWidth = cmbList.Width;
			}
			cmbGroup.Width = groupWidth;
			lblGroup.Location = new System.Drawing.Point(x, lblTitle.Location.Y);
			x += lblGroup.Width + 6;
			cmbGroup.Location = new System.Drawing.Point(x, cmbList.Location.Y);
			groupWidth = cmbList.Bounds.Bottom + 6;
			dgvEvents.Location = new System.Drawing.Point(dgvEvents.Location.X, groupWidth);
		}
		else
		{
			groupWidth = cmbList.Bounds.Bottom + 6;
			cmbGroup.Location = new System.Drawing.Point(cmbList.Location.X, groupWidth);
			cmbGroup.Width = cmbList.Width;
			lblGroup.Location = new System.Drawing.Point(lblTitle.Location.X, groupWidth + lblTitle.Location.Y - cmbList.Location.Y);
			groupWidth = groupWidth + cmbGroup.Height + 6;
			dgvEvents.Location = new System.Drawing.Point(dgvEvents.Location.X, groupWidth);
		}
		dgvEvents.Height = base.Height - dgvEvents.Location.Y - 6;
	}

	/// <summary>
	/// Returns a new list of the current group styles.
	/// </summary>
	internal List<SeriesStyle> GetGroupList()
	{
		List<SeriesStyle> list = new List<SeriesStyle>();
		foreach (SeriesStyle value in EventGroups.Values)
		{
			list.Add(value);
		}
		return list;
	}

	/// <summary>
	/// Recounts how many events use each group and stores the count in each style's Index after
	/// resetting every Index to 0. Names missing from EventGroups are added to it. When
	/// selectedOnly is true, only styles whose IsHidden is true are kept, which is the flag
	/// SelectGroup and SelectGroups set on the named groups.
	/// </summary>
	internal Dictionary<string, SeriesStyle> GetGroupCounts(bool selectedOnly)
	{
		Dictionary<string, SeriesStyle> dictionary = new Dictionary<string, SeriesStyle>();
		foreach (SeriesStyle style in EventGroups.Values)
		{
			style.Index = 0;
		}
		foreach (DisaggregationEngine.StormEvent stormEvent in events.Values)
		{
			List<string> groupNames = stormEvent.Group.Groups;
			if (groupNames == null || groupNames.Count == 0)
			{
				continue;
			}
			for (int i = 0; i < groupNames.Count; i++)
			{
				string group = groupNames[i];
				if (string.IsNullOrEmpty(group))
				{
					continue;
				}
				if (dictionary.ContainsKey(group))
				{
					dictionary.TryGetValue(group, out var value);
					value.Index++;
					continue;
				}
				SeriesStyle groupStyle;
				if (EventGroups.ContainsKey(group))
				{
					EventGroups.TryGetValue(group, out groupStyle);
				}
				else
				{
					groupStyle = new SeriesStyle(group);
					EventGroups.Add(group, groupStyle);
				}
				groupStyle.Index = 1;
				dictionary.Add(group, groupStyle);
			}
		}
		if (selectedOnly)
		{
			List<string> list2 = new List<string>();
			foreach (SeriesStyle style in dictionary.Values)
			{
				if (!style.IsHidden)
				{
					list2.Add(style.Name);
				}
			}
			for (int j = 0; j < list2.Count; j++)
			{
				dictionary.Remove(list2[j]);
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Empties the events and selection without touching groups, the grid or the change flag.
	/// </summary>
	internal void ClearEvents()
	{
		events.Clear();
		selectedEvents.Clear();
	}

	/// <summary>
	/// Adds to whatever events are already present. An incoming event whose start and end match any
	/// event already present, including ones added earlier in this loop, is skipped. The grid is
	/// reloaded before the group combo is rebuilt.
	/// </summary>
	internal void ReplaceEvents(List<DisaggregationEngine.StormEvent> newEvents)
	{
		int key = 0;
		if (newEvents == null)
		{
			return;
		}
		for (int i = 0; i < newEvents.Count; i++)
		{
			DisaggregationEngine.StormEvent stormEvent = newEvents[i];
			if (!IsDuplicatePeriod(stormEvent))
			{
				stormEvent.Label = NextEventKey(ref key);
				events.Add(stormEvent.Label, stormEvent);
			}
		}
		MarkChanged();
		RenumberEvents(null, false, true);
		RebuildGroupList();
	}

	/// <summary>
	/// An event with the same label replaces the stored one. A null event is ignored.
	/// </summary>
	internal void AddOrReplaceEvent(DisaggregationEngine.StormEvent stormEvent)
	{
		if (stormEvent != null)
		{
			if (events.ContainsKey(stormEvent.Label))
			{
				events.Remove(stormEvent.Label);
			}
			events.Add(stormEvent.Label, stormEvent);
		}
	}

	/// <summary>
	/// After this call both managers read and change the same events dictionary and selectedEvents
	/// list. Groups, grid and flags stay separate.
	/// </summary>
	internal void ShareStateWith(EventsManager other)
	{
		events = other.events;
		selectedEvents = other.selectedEvents;
	}

	/// <summary>
	/// Returns the smallest label that is not in use, starting from key and never below 1, and
	/// leaves key at that number. With labels 1, 2 and 4 and key 1, it returns "3" and key becomes
	/// 3. The caller must add the event before the next call, or the same label comes back.
	/// </summary>
	internal string NextEventKey(ref int key)
	{
		if (key <= 0)
		{
			key = 1;
		}
		string label;
		for (label = key.ToString(); events.ContainsKey(label); label = key.ToString())
		{
			key++;
		}
		return label;
	}

	/// <summary>
	/// An event is a duplicate only when both its start and end exactly equal those of an existing
	/// event.
	/// </summary>
	internal bool IsDuplicatePeriod(DisaggregationEngine.StormEvent stormEvent)
	{
		foreach (DisaggregationEngine.StormEvent value in events.Values)
		{
			if (value.StartTime == stormEvent.StartTime && value.EndTime == stormEvent.EndTime)
			{
				return true;
			}
		}
		return false;
	}

	internal bool ContainsEvent(string key)
	{
		return events.ContainsKey(key);
	}

	internal void RemoveEvent(string key)
	{
		events.Remove(key);
	}

	internal DisaggregationEngine.StormEvent FindEvent(string key)
	{
		DisaggregationEngine.StormEvent result = null;
		if (events.ContainsKey(key))
		{
			events.TryGetValue(key, out result);
		}
		return result;
	}

	/// <summary>
	/// A null dictionary returns every event. Otherwise it returns events that belong to any of the
	/// given groups.
	/// </summary>
	internal List<DisaggregationEngine.StormEvent> GetEventsInGroups(Dictionary<string, SeriesStyle> groups)
	{
		List<DisaggregationEngine.StormEvent> list = new List<DisaggregationEngine.StormEvent>();
		foreach (DisaggregationEngine.StormEvent value in events.Values)
		{
			if (groups == null || value.Group.IsInAnyGroup(groups))
			{
				list.Add(value);
			}
		}
		return list;
	}

	/// <summary>
	/// With grouped-by (index 1) chosen, the selected events are the selected grid rows. With a
	/// real group (index 2 or more), they are that group's events. With all groups or nothing
	/// chosen, they are all events. The threshold is 1 here, unlike IsGroupSelected, which uses 0.
	/// </summary>
	internal void UpdateSelectedEvents()
	{
		bool groupSelected = cmbGroup.SelectedIndex > 1;
		string selectedGroup = null;
		if (groupSelected)
		{
			NListBoxItem nListBoxItem = cmbGroup.Items[cmbGroup.SelectedIndex];
			selectedGroup = nListBoxItem.Tag as string;
		}
		selectedEvents.Clear();
		if (cmbGroup.SelectedIndex == 1)
		{
			for (int i = 0; i < dgvEvents.Rows.Count; i++)
			{
				if (dgvEvents.Rows[i].Selected)
				{
					string key = dgvEvents.Rows[i].Cells[0].Value.ToString();
					if (events.ContainsKey(key))
					{
						events.TryGetValue(key, out var value);
						selectedEvents.Add(value);
					}
				}
			}
			return;
		}
		foreach (DisaggregationEngine.StormEvent value2 in events.Values)
		{
			if (!groupSelected || value2.Group.IsInGroup(selectedGroup))
			{
				selectedEvents.Add(value2);
			}
		}
	}

	/// <summary>
	/// Renumbers first so the file has labels in order, then writes events and groups and clears
	/// the change flag. A plain save to a new path remembers it in string_7 and saves the main
	/// form's state. Save As leaves the remembered path alone.
	/// </summary>
	private bool SaveToFile(string path, bool saveAs)
	{
		try
		{
			RenumberEvents(null, false, false);
			EventsFile.Save(path, events, EventGroups);
			hasChanges = false;
			if (!saveAs && formMain.ModelBridge.string_7 != path)
			{
				formMain.ModelBridge.string_7 = path;
				formMain.SaveAll();
			}
			return true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}

	/// <summary>
	/// For each event, copies the part of the series it covers and computes its statistics. Events
	/// whose value at the given row and column 0 lies in [minimum, maximum) are given the group
	/// text. Units are applied from the graph only in graph mode.
	/// </summary>
	internal void TagEventsInRange(TimeSeriesType series, int row, double minimum, double maximum, string group)
	{
		if (series == null)
		{
			return;
		}
		FunctionDisplayInfo info = new FunctionDisplayInfo();
		if (isGraphMode)
		{
			formMain.Graph.ApplyFunctionUnits(info, series.Fn);
		}
		foreach (DisaggregationEngine.StormEvent value in events.Values)
		{
			bool flag = true;
			FunctionType function;
			if (TryBuildFunction(series, value, out function, ref flag) && ObjFunction.ComputeSeries(info, function, flag) && info.values[row, 0] >= minimum && info.values[row, 0] < maximum)
			{
				value.Group.SetGroupsFromText(group);
			}
		}
	}

	/// <summary>
	/// Uses the month and day window in each event's start year, with days clamped to the month
	/// length, so February 29 becomes February 28 in 2023. The window is half-open. A window whose
	/// end falls earlier in the calendar than its start matches no event.
	/// </summary>
	internal void TagEventsByDate(DateTime startDate, DateTime endDate, string group)
	{
		int month = startDate.Month;
		int day = startDate.Day;
		int month2 = endDate.Month;
		int day2 = endDate.Day;
		foreach (DisaggregationEngine.StormEvent value in events.Values)
		{
			int year = value.StartTime.Year;
			startDate = new DateTime(year, month, Math.Min(day, DateTime.DaysInMonth(year, month)));
			endDate = new DateTime(year, month2, Math.Min(day2, DateTime.DaysInMonth(year, month2)));
			if (value.StartTime >= startDate && value.StartTime < endDate)
			{
				value.Group.SetGroupsFromText(group);
			}
		}
	}

	/// <summary>
	/// Tags events whose duration in hours lies in [minimumHours, maximumHours).
	/// </summary>
	internal void TagEventsByDuration(double minimumHours, double maximumHours, string group)
	{
		foreach (DisaggregationEngine.StormEvent value in events.Values)
		{
			if (value.Duration.TotalHours >= minimumHours && value.Duration.TotalHours < maximumHours)
			{
				value.Group.SetGroupsFromText(group);
			}
		}
	}

	/// <summary>
	/// Sets every event's group text to null, then rebuilds the group combo, marks the change and
	/// reloads the grid.
	/// </summary>
	internal void ClearGroupTags()
	{
		foreach (DisaggregationEngine.StormEvent value in events.Values)
		{
			value.Group.SetGroupsFromText(null);
		}
		RebuildGroupList();
		MarkChanged();
		RefreshEventGrid();
	}

	/// <summary>
	/// A null or empty list changes nothing. Otherwise every flag is cleared and the named groups
	/// that exist are flagged IsHidden.
	/// </summary>
	internal void SelectGroups(List<string> groupNames)
	{
		if (groupNames != null && groupNames.Count != 0)
		{
			foreach (SeriesStyle value in EventGroups.Values)
			{
				value.IsHidden = false;
			}
			for (int i = 0; i < groupNames.Count; i++)
			{
				if (EventGroups.ContainsKey(groupNames[i]))
				{
					EventGroups[groupNames[i]].IsHidden = true;
				}
			}
		}
	}

	/// <summary>
	/// Clears every flag, then flags the named group if it exists.
	/// </summary>
	internal void SelectGroup(string groupName)
	{
		foreach (SeriesStyle value in EventGroups.Values)
		{
			value.IsHidden = false;
		}
		if (EventGroups.ContainsKey(groupName))
		{
			EventGroups[groupName].IsHidden = true;
		}
	}

	/// <summary>
	/// With the grouped-by entry chosen, returns the live grid selection. Otherwise it returns the
	/// selectedEvents list itself, which later calls to UpdateSelectedEvents change in place.
	/// </summary>
	internal List<DisaggregationEngine.StormEvent> GetActiveEvents()
	{
		List<DisaggregationEngine.StormEvent> result;
		if (cmbGroup.Text == GroupedByLabel())
		{
			result = GetSelectedEventsFromGrid(dgvEvents);
		}
		else
		{
			result = selectedEvents;
		}
		return result;
	}

	internal List<DisaggregationEngine.StormEvent> GetGridEvents()
	{
		return GetSelectedEventsFromGrid(dgvEvents);
	}

	internal List<DisaggregationEngine.StormEvent> GetEventsWithGroup(string groupName)
	{
		List<DisaggregationEngine.StormEvent> list = new List<DisaggregationEngine.StormEvent>();
		foreach (DisaggregationEngine.StormEvent value in events.Values)
		{
			if (value.Group.IsInGroup(groupName))
			{
				list.Add(value);
			}
		}
		return list;
	}

	internal List<DisaggregationEngine.StormEvent> GetAllEvents()
	{
		List<DisaggregationEngine.StormEvent> list = new List<DisaggregationEngine.StormEvent>();
		foreach (DisaggregationEngine.StormEvent value in events.Values)
		{
			list.Add(value);
		}
		return list;
	}

	/// <summary>
	/// Returns the events for the selected rows, in row order. Rows whose labels are no longer in
	/// events are skipped.
	/// </summary>
	internal List<DisaggregationEngine.StormEvent> GetSelectedEventsFromGrid(DataGridView grid)
	{
		List<DisaggregationEngine.StormEvent> list = new List<DisaggregationEngine.StormEvent>();
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			if (grid.Rows[i].Selected)
			{
				string key = grid.Rows[i].Cells[0].Value.ToString();
				if (events.ContainsKey(key))
				{
					events.TryGetValue(key, out var value);
					if (value != null)
					{
						list.Add(value);
					}
				}
			}
		}
		return list;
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
	/// The designer puts autoSelectCommand on the toolbar, but CreateCommands later clears the
	/// toolbar and moves that command into the options menu.
	/// </summary>
	private void InitializeComponent()
	{
		System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
		System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
		System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
		dgvEvents = new GroupedColumnHeaderGrid();
		lblTitle = new System.Windows.Forms.Label();
		barCommand = new StyledToolbar();
		openCommand = new Nevron.UI.WinForm.Controls.NCommand();
		saveCommand = new Nevron.UI.WinForm.Controls.NCommand();
		addCommand = new Nevron.UI.WinForm.Controls.NCommand();
		deleteCommand = new Nevron.UI.WinForm.Controls.NCommand();
		autoSelectCommand = new Nevron.UI.WinForm.Controls.NCommand();
		cmbList = new ItemGridControl();
		cmbType = new ComboBoxWithDefaultText();
		lblNotes = new System.Windows.Forms.Label();
		lblItems = new System.Windows.Forms.Label();
		cmbGroup = new ComboBoxWithDefaultText();
		lblGroup = new System.Windows.Forms.Label();
		((System.ComponentModel.ISupportInitialize)dgvEvents).BeginInit();
		SuspendLayout();
		//
		// dgvEvents
		//
		dgvEvents.AllowUserToAddRows = false;
		dgvEvents.AllowUserToDeleteRows = false;
		dgvEvents.AllowUserToResizeColumns = false;
		dgvEvents.AllowUserToResizeRows = false;
		dgvEvents.BackgroundColor = System.Drawing.Color.White;
		dgvEvents.BorderStyle = System.Windows.Forms.BorderStyle.None;
		dataGridViewCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
		dataGridViewCellStyle.BackColor = System.Drawing.SystemColors.Control;
		dataGridViewCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
		dataGridViewCellStyle.ForeColor = System.Drawing.SystemColors.WindowText;
		dataGridViewCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
		dataGridViewCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
		dataGridViewCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
		dgvEvents.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle;
		dgvEvents.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
		dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
		dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
		dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
		dataGridViewCellStyle2.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
		dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
		dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
		dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
		dgvEvents.DefaultCellStyle = dataGridViewCellStyle2;
		dgvEvents.ShowCollapseBoxes = true;
		dgvEvents.Location = new System.Drawing.Point(8, 58);
		dgvEvents.Name = "dgvEvents";
		dgvEvents.ReadOnly = true;
		dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
		dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
		dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
		dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
		dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
		dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
		dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
		dgvEvents.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
		dgvEvents.RowHeadersVisible = false;
		dgvEvents.Size = new System.Drawing.Size(408, 23);
		dgvEvents.TabIndex = 2;
		dgvEvents.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(dgvEvents_CellMouseDoubleClick);
		dgvEvents.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(dgvEvents_ColumnHeaderMouseClick);
		dgvEvents.SelectionChanged += new System.EventHandler(dgvEvents_SelectionChanged);
		//
		// lblTitle
		//
		lblTitle.AutoSize = true;
		lblTitle.BackColor = System.Drawing.Color.Transparent;
		lblTitle.Location = new System.Drawing.Point(5, 5);
		lblTitle.Name = "lblTitle";
		lblTitle.Size = new System.Drawing.Size(94, 13);
		lblTitle.TabIndex = 15;
		lblTitle.Text = "Event summary for";
		//
		// barCommand
		//
		barCommand.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] { openCommand, saveCommand, addCommand, deleteCommand, autoSelectCommand });
		barCommand.Dock = System.Windows.Forms.DockStyle.Right;
		barCommand.HasGripper = false;
		barCommand.Location = new System.Drawing.Point(665, 0);
		barCommand.Name = "barCommand";
		barCommand.Size = new System.Drawing.Size(171, 26);
		barCommand.Text = "nToolbar1";
		//
		// openCommand
		//
		openCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
		openCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(openCommand_Click);
		//
		// saveCommand
		//
		saveCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_save;
		saveCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(saveCommand_Click);
		//
		// addCommand
		//
		addCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_addShape;
		addCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(addCommand_Click);
		//
		// deleteCommand
		//
		deleteCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_deleteShape;
		deleteCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(deleteCommand_Click);
		//
		// autoSelectCommand
		//
		autoSelectCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Text;
		autoSelectCommand.Properties.Text = "Auto select...";
		autoSelectCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(autoSelectCommand_Click);
		//
		// cmbList
		//
		cmbList.IsHighlighted(false);
		cmbList.HighlightColor(System.Drawing.Color.White);
		cmbList.Caption(null);
		cmbList.PopupWidth(288);
		cmbList.IsActive(true);
		cmbList.Location = new System.Drawing.Point(105, 2);
		cmbList.Name = "cmbList";
		cmbList.Size = new System.Drawing.Size(288, 21);
		cmbList.TabIndex = 38;
		//
		// cmbType
		//
		cmbType.DefaultText = null;
		cmbType.ListProperties.CheckBoxDataMember = "";
		cmbType.ListProperties.DataSource = null;
		cmbType.ListProperties.DisplayMember = "";
		cmbType.Location = new System.Drawing.Point(399, 2);
		cmbType.Name = "cmbType";
		cmbType.Size = new System.Drawing.Size(168, 21);
		cmbType.TabIndex = 30;
		//
		// lblNotes
		//
		lblNotes.AutoSize = true;
		lblNotes.BackColor = System.Drawing.Color.Transparent;
		lblNotes.Location = new System.Drawing.Point(5, 118);
		lblNotes.Name = "lblNotes";
		lblNotes.Size = new System.Drawing.Size(78, 13);
		lblNotes.TabIndex = 32;
		lblNotes.Text = "Add events by:";
		//
		// lblItems
		//
		lblItems.AutoSize = true;
		lblItems.BackColor = System.Drawing.Color.Transparent;
		lblItems.Location = new System.Drawing.Point(35, 138);
		lblItems.Name = "lblItems";
		lblItems.Size = new System.Drawing.Size(65, 13);
		lblItems.TabIndex = 34;
		lblItems.Text = "place holder";
		//
		// cmbGroup
		//
		cmbGroup.DefaultText = null;
		cmbGroup.ListProperties.CheckBoxDataMember = "";
		cmbGroup.ListProperties.DataSource = null;
		cmbGroup.ListProperties.DisplayMember = "";
		cmbGroup.Location = new System.Drawing.Point(105, 27);
		cmbGroup.Name = "cmbGroup";
		cmbGroup.Size = new System.Drawing.Size(288, 21);
		cmbGroup.TabIndex = 37;
		//
		// lblGroup
		//
		lblGroup.AutoSize = true;
		lblGroup.BackColor = System.Drawing.Color.Transparent;
		lblGroup.Location = new System.Drawing.Point(5, 30);
		lblGroup.Name = "lblGroup";
		lblGroup.Size = new System.Drawing.Size(39, 13);
		lblGroup.TabIndex = 36;
		lblGroup.Text = "Group:";
		//
		// EventsManager
		//
		AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		Controls.Add(cmbGroup);
		Controls.Add(lblGroup);
		Controls.Add(lblItems);
		Controls.Add(lblNotes);
		Controls.Add(cmbType);
		Controls.Add(cmbList);
		Controls.Add(barCommand);
		Controls.Add(lblTitle);
		Controls.Add(dgvEvents);
		Name = "EventsManager";
		Size = new System.Drawing.Size(836, 406);
		Load += new System.EventHandler(EventsManager_Load);
		((System.ComponentModel.ISupportInitialize)dgvEvents).EndInit();
		ResumeLayout(false);
		PerformLayout();
	}
}
