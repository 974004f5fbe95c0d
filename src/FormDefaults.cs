/*
 * A dialog for editing project-wide defaults on four tabs: ID prefixes, subcatchment values, node
 * and link values, and general options. It uses one property grid, which moves to whichever tab
 * page is selected. On load it copies the project's values as strings into one list per tab. The
 * grid reads and writes those lists by row index through the GetValue and SetValue handlers of a
 * CustomProperty. OK checks the ID prefixes, writes every list back into the project, may confirm
 * flow-unit or option switches with the main form, can save the values to the ini file, and starts
 * refreshes. The coordinate system is kept in a static field shared by all instances.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TatukGIS.NDK;

public class FormDefaults : HelpAwareForm
{
	/// <summary>
	/// Cached coordinate system, loaded on first use by GetCoordinateSystem. It is replaced by
	/// SetCoordinateSystem or by an edit of the coordinate-system row in OnSetValue.
	/// </summary>
	private static TGIS_CSCoordinateSystem coordinateSystem;

	private const int TabCount = 4;

	private const int RowIndex0 = 0;

	private const int RowIndex1 = 1;

	private const int RowIndex2 = 2;

	private const int RowIndex3 = 3;

	private const int RowIndex4 = 4;

	private const int RowIndex5 = 5;

	private const int RowIndex6 = 6;

	private const int RowIndex7 = 7;

	private const int RowIndex8 = 8;

	private const int RowIndex9 = 9;

	private const int RowIndex10 = 10;

	/// <summary>
	/// Tab identifiers that match the Tag of each tab page; currentTab takes one of these values.
	/// </summary>
	private const int TabIdLabels = 0;

	private const int TabSubcatchments = 1;

	private const int TabNodesLinks = 2;

	private const int TabGeneral = 3;

	/// <summary>
	/// Localized captions used to recognize rows by caption text in OnGetValue and OnSetValue, so
	/// any row with the same caption is handled the same way.
	/// </summary>
	private readonly string infiltrationLabel = Localizer2.GetLocalizedString("123");

	private readonly string routingLabel = Localizer2.GetLocalizedString("124");

	private readonly string flowUnitsLabel = Localizer2.GetLocalizedString("125");

	private readonly string forceMainLabel = Localizer2.GetLocalizedString("126");

	private readonly string nodeSettingLabel = Localizer2.GetLocalizedString("127");

	private readonly string flowOptionLabel = Localizer2.GetLocalizedString("128");

	private readonly string shapeLabel = Localizer2.GetLocalizedString("129");

	/// <summary>
	/// Captions of the four cross-section geometry rows, set in the static constructor. Editing one
	/// of these rows copies the new value into the matching AppContext geometry default.
	/// </summary>
	internal static readonly string SharedKeyOne;

	internal static readonly string SharedKeyTwo;

	internal static readonly string SharedKeyThree;

	internal static readonly string SharedKeyFour;

	private readonly string linkSettingLabel = Localizer2.GetLocalizedString("134");

	/// <summary>
	/// Display names for the force-main equation. Index 0 maps to the stored keyword "H-W" and
	/// index 1 to "D-W".
	/// </summary>
	private static readonly string[] ForceMainEquations;

	/// <summary>
	/// One string list per tab, indexed by the row index each grid item carries. Tab 0 holds 12
	/// prefixes and then the ID increment. Tab 1 holds 9 subcatchment values (0 area, 1 width), the
	/// infiltration model at 9, and infiltration parameters from 10 on. Tab 2 holds 3 node values,
	/// conduit values at 3–9 (5 is the shape, 6–9 the geometry) and one weir value at 10. Tab 3
	/// holds flow units, flow option, routing choice and force-main name.
	/// </summary>
	private List<string>[] tabValues;

	/// <summary>
	/// Restored into the project when the dialog is cancelled.
	/// </summary>
	private FieldCatalog.TUnitSystem originalUnitSystem;

	private TProject project;

	private CustomProperty properties;

	/// <summary>
	/// Which tabValues list OnGetValue and OnSetValue index; taken from the selected page's Tag.
	/// </summary>
	private int currentTab;

	private ProjectLayerSync layerSync;

	/// <summary>
	/// Set when loading syncs an option into the defaults or when any grid edit is stored; on OK it
	/// triggers SetHasChanged(false) and a pending details refresh.
	/// </summary>
	private bool isModified;

	private FormMain formMain;

	/// <summary>
	/// Index into each field definition's Suffixes. It starts at the numeric unit system, and a
	/// flow-units edit resets it to 0 or 1.
	/// </summary>
	private int unitIndex;

	/// <summary>
	/// Flow units and flow option as they were on opening. Used to undo a declined switch and to
	/// detect changes after OK.
	/// </summary>
	private string originalFlowUnits;

	private string originalFlowOption;

	/// <summary>
	/// Subcatchment flow length, shown in an extra grid row with row index -1. Width equals area ×
	/// factor / flowLength, where the factor is 10000 for SI and 43560 otherwise (square metres per
	/// hectare, square feet per acre).
	/// </summary>
	private double flowLength;

	private NTabPage ntpGeneral;

	private IContainer components;

	private NButton btnOK;

	private NButton btnCancel;

	private Control4 tabControl;

	private NTabPage ntpID;

	private NTabPage ntpSubcatch;

	private NTabPage ntpNodeLink;

	private NCheckBox chkDefaults;

	private ExtendedPropertyGrid grid;

	/// <summary>
	/// Returns the cached system. On first use it starts as an unknown system and is replaced by
	/// the one read from the ini file if that file exists.
	/// </summary>
	internal static TGIS_CSCoordinateSystem GetCoordinateSystem()
	{
		if (coordinateSystem == null)
		{
			coordinateSystem = new TGIS_CSUnknownCoordinateSystem();
			if (File.Exists(ProjectFile.GetIniFilePath()))
			{
				coordinateSystem = ProjectFile.ReadCoordinateSystem(new IniFile(ProjectFile.GetIniFilePath()));
			}
		}
		return coordinateSystem;
	}

	internal static void SetCoordinateSystem(TGIS_CSCoordinateSystem value)
	{
		coordinateSystem = value;
	}

	/// <summary>
	/// The main form supplies the project, the layer sync object and the stored flow length; the
	/// grid is wired to this form's value handlers rather than to object properties.
	/// </summary>
	public FormDefaults(FormMain owner)
	{
		HelpTopic = 131;
		base.Owner = owner;
		formMain = owner;
		project = owner.GetProject();
		InitializeComponent();
		// The General page is built in code, not in InitializeComponent; its Tag of 3 makes
		// ShowTabProperties build the general rows.
		ntpGeneral = new NTabPage();
		ntpGeneral.Tag = 3;
		ntpGeneral.Text = Localizer2.GetLocalizedString("998");
		btnOK.Text = Localizer2.GetLocalizedString("66");
		btnCancel.Text = Localizer2.GetLocalizedString("32");
		ntpSubcatch.Text = Localizer2.GetLocalizedString("135");
		ntpNodeLink.Text = Localizer2.GetLocalizedString("136");
		ntpID.Text = Localizer2.GetLocalizedString("137");
		chkDefaults.Text = Localizer2.GetLocalizedString("138");
		base.Text = Localizer2.GetLocalizedString("139");
		// Four lists, one per tab, filled later in FormDefaults_Load.
		tabValues = new List<string>[4];
		for (int i = 0; i < 4; i++)
		{
			tabValues[i] = new List<string>();
		}
		originalUnitSystem = project.UnitSystem;
		isModified = false;
		FormMain.ApplyButtonTheme(this);
		unitIndex = (int)project.UnitSystem;
		// Option slot 0 is flow units and slot 27 is the flow option, the two settings ApplyValues
		// may need the user to confirm.
		originalFlowUnits = project.Options.Data[0];
		originalFlowOption = project.Options.Data[27];
		properties = new CustomProperty();
		// Every grid read and write goes through OnGetValue and OnSetValue, which map row indices
		// onto tabValues.
		properties.GetValue += OnGetValue;
		properties.SetValue += OnSetValue;
		grid.PropertySort = PropertySort.NoSort;
		layerSync = owner.gclass27_0;
		// Marks the dialog as open; FormDefaults_FormClosing clears it.
		AppContext.DefaultsDialogOpen = true;
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			Font = formMain.Font;
		}
	}

	/// <summary>
	/// Syncs option fields into the defaults, fills all four lists, reconciles flow length with
	/// area and width, then orders the pages with General first. Any exception is shown in an error
	/// dialog.
	/// </summary>
	private void FormDefaults_Load(object sender, EventArgs e)
	{
		try
		{
			NUIManager.ApplyPalette(this);
			BackColor = NUIManager.Palette.Control;
			grid.BackColor = BackColor;
			// Each of options 1, 2, 0, 26 and 27 is copied into DefProp[1] when they differ,
			// ignoring case and surrounding spaces, so the tabs show the current options. Each
			// copy marks the dialog modified.
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(project.Options.Data[1], project.DefProp[1].Data[1]))
			{
				project.DefProp[1].Data[1] = project.Options.Data[1];
				isModified = true;
			}
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(project.Options.Data[2], project.DefProp[1].Data[2]))
			{
				project.DefProp[1].Data[2] = project.Options.Data[2];
				isModified = true;
			}
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(project.Options.Data[0], project.DefProp[1].Data[0]))
			{
				project.DefProp[1].Data[0] = project.Options.Data[0];
				isModified = true;
			}
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(project.Options.Data[26], project.DefProp[1].Data[26]))
			{
				project.DefProp[1].Data[26] = project.Options.Data[26];
				isModified = true;
			}
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(project.Options.Data[27], project.DefProp[1].Data[27]))
			{
				project.DefProp[1].Data[27] = project.Options.Data[27];
				isModified = true;
			}
			flowLength = formMain.gclass1_0.Scale;
			for (int i = 0; i < 4; i++)
			{
				LoadTabValues(i);
			}
			// With no stored length, or when the map is ready, flow length is derived from area
			// and width (SI, area 2, width 50 → 2×10000/50 = 400). Otherwise width is derived from
			// area and the stored length. Zero area or width leaves flowLength unchanged.
			if (flowLength <= 0.0 || formMain.IsMapReady)
			{
				double area = AppHelpers.ParseDoubleOrZero(tabValues[1][0]);
				double width = AppHelpers.ParseDoubleOrZero(tabValues[1][1]);
				if (area > 0.0 && width > 0.0)
				{
					flowLength = ((formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI) ? (area * 10000.0 / width) : (area * 43560.0 / width));
				}
			}
			else
			{
				double area = AppHelpers.ParseDoubleOrZero(tabValues[1][0]);
				if (area > 0.0)
				{
					double value = ((formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI) ? (area * 10000.0 / flowLength) : (area * 43560.0 / flowLength));
					tabValues[1][1] = value.ToString();
				}
			}
			// Pages are re-added so General comes first, then General is selected;
			// tabControl_SelectedTabChanged moves the grid onto the selected page.
			tabControl.TabPages.Clear();
			tabControl.TabPages.Add(ntpGeneral);
			tabControl.TabPages.Add(ntpID);
			tabControl.TabPages.Add(ntpSubcatch);
			tabControl.TabPages.Add(ntpNodeLink);
			tabControl.SelectedTab = ntpGeneral;
			AppHelpers.ResizeCheckAndRadioButtons(this);
			AppHelpers.SetDocCommentLines(grid, 4);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Order matters: null values are ignored, the coordinate-system row is handled apart, tab 1
	/// keeps area, width and flow length consistent, then the value is stored by row index, and
	/// finally caption-specific side effects run.
	/// </summary>
	private void OnSetValue(object sender, PropertyEventArgs e)
	{
		double areaFactor;
		if (project.UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			areaFactor = 10000.0;
		}
		else
		{
			areaFactor = 43560.0;
		}
		if (e.GetChangedValue() == null)
		{
			return;
		}
		// The coordinate-system row shares row index 3 with the force-main row on tab 3. Returning
		// before the store keeps tabValues[3][3] from being overwritten.
		if (e.GetPropertyItem().editor != null && e.GetPropertyItem().editor == typeof(CoordinateSystemEditor))
		{
			if (e.GetChangedValue() is TGIS_CSCoordinateSystem)
			{
				coordinateSystem = (TGIS_CSCoordinateSystem)e.GetChangedValue();
				e.GetPropertyItem().SetCurrentValue(formMain.GetCsDescription(GetCoordinateSystem()));
			}
			return;
		}
		if (currentTab == 1)
		{
			double area;
			double width;
			// Flow-length row: width is recomputed from it (SI, area 2, length 400 → 50). The
			// early return matters because -1 is not a valid list index.
			if (e.GetPropertyItem().GetRowIndex() == -1)
			{
				flowLength = (double)e.GetChangedValue();
				area = AppHelpers.ParseDoubleOrZero(tabValues[1][0]);
				width = area * areaFactor / flowLength;
				tabValues[1][1] = width.ToString();
				properties.Properties[1].SetCurrentValue(width);
				grid.Refresh();
				return;
			}
			// Width row: flow length is recomputed and shown in grid item 2, which
			// ShowSubcatchmentProperties places right after the width row. The width itself is
			// stored below.
			if (e.GetPropertyItem().GetRowIndex() == 1)
			{
				area = AppHelpers.ParseDoubleOrZero(tabValues[1][0]);
				width = (double)e.GetChangedValue();
				flowLength = area * areaFactor / width;
				properties.Properties[2].SetCurrentValue(flowLength);
				grid.Refresh();
			}
			else if (e.GetPropertyItem().GetRowIndex() == 0)
			{
				// Area row: when the map is ready, width is held and flow length recomputed;
				// otherwise flow length is held and width recomputed.
				area = (double)e.GetChangedValue();
				if (formMain.IsMapReady)
				{
					width = AppHelpers.ParseDoubleOrZero(tabValues[1][1]);
					flowLength = area * areaFactor / width;
					properties.Properties[2].SetCurrentValue(flowLength);
					grid.Refresh();
				}
				else
				{
					width = area * areaFactor / flowLength;
					tabValues[1][1] = width.ToString();
					properties.Properties[1].SetCurrentValue(width);
					grid.Refresh();
				}
			}
		}
		// Stored as a string whatever its type, since every tab list holds strings.
		tabValues[currentTab][e.GetPropertyItem().GetRowIndex()] = e.GetChangedValue().ToString();
		e.GetPropertyItem().SetCurrentValue(e.GetChangedValue());
		isModified = true;
		// Shape change: the new shape becomes the AppContext default, the geometry entries (rows
		// 6–9) are reloaded from the AppContext geometry defaults, and the cross-section rules are
		// reapplied to the grid rows.
		if (e.GetPropertyItem().GetCaption() == shapeLabel)
		{
			AppContext.XsectShapeDefault = tabValues[2][5];
			tabValues[2][6] = AppContext.XsectGeom1Default;
			tabValues[2][7] = AppContext.XsectGeom2Default;
			tabValues[2][8] = AppContext.XsectGeom3Default;
			tabValues[2][9] = AppContext.XsectGeom4Default;
			layerSync.ApplyXsectRules(properties, e.GetChangedValue().ToString());
			grid.Refresh();
		}
		else if (e.GetPropertyItem().GetCaption() == SharedKeyOne)
		{
			AppContext.XsectGeom1Default = e.GetChangedValue().ToString();
		}
		else if (e.GetPropertyItem().GetCaption() == SharedKeyTwo)
		{
			AppContext.XsectGeom2Default = e.GetChangedValue().ToString();
		}
		else if (e.GetPropertyItem().GetCaption() == SharedKeyThree)
		{
			AppContext.XsectGeom3Default = e.GetChangedValue().ToString();
		}
		else if (e.GetPropertyItem().GetCaption() == SharedKeyFour)
		{
			AppContext.XsectGeom4Default = e.GetChangedValue().ToString();
		}
		else if (e.GetPropertyItem().GetCaption() == flowUnitsLabel)
		{
			// unitIndex becomes 0 when the text matches one of the first three FlowUnitValues,
			// ignoring case and surrounding spaces, and 1 otherwise. A match at index 2 sets 0; no
			// match sets 1.
			string unitText = e.GetChangedValue().ToString();
			int index = 0;
			while (true)
			{
				if (index < 3)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(unitText, FieldCatalog.FlowUnitValues[index]))
					{
						break;
					}
					index++;
					continue;
				}
				unitIndex = 1;
				return;
			}
			unitIndex = 0;
		}
	}

	/// <summary>
	/// Supplies each row's displayed value. Flow length and the coordinate system come from fields;
	/// all other rows come from tabValues.
	/// </summary>
	private void OnGetValue(object sender, PropertyEventArgs e)
	{
		if (e.GetPropertyItem().GetRowIndex() == -1 && currentTab == 1)
		{
			e.SetChangedValue(flowLength);
			return;
		}
		if (e.GetPropertyItem().editor != null && e.GetPropertyItem().editor == typeof(CoordinateSystemEditor))
		{
			e.SetChangedValue(formMain.GetCsDescription(GetCoordinateSystem()));
			return;
		}
		// For drop-down rows, the matching choice list is published in AppContext.string_0 before
		// the value is returned.
		if (e.GetPropertyItem().GetCaption() == infiltrationLabel)
		{
			AppContext.string_0 = FieldCatalog.InfiltrationModelKeywords;
		}
		else if (e.GetPropertyItem().GetCaption() == flowUnitsLabel)
		{
			AppContext.string_0 = FieldCatalog.FlowUnitValues;
		}
		else if (e.GetPropertyItem().GetCaption() == routingLabel)
		{
			AppContext.string_0 = FieldCatalog.GetRoutingModelChoices();
		}
		else if (e.GetPropertyItem().GetCaption() == forceMainLabel)
		{
			AppContext.string_0 = ForceMainEquations;
		}
		else if (e.GetPropertyItem().GetCaption() == flowOptionLabel)
		{
			AppContext.string_0 = FieldCatalog.LinkOffsetKeywords;
		}
		e.SetChangedValue(tabValues[currentTab][e.GetPropertyItem().GetRowIndex()]);
	}

	/// <summary>
	/// The order of Add calls fixes each row index. The Show* methods and ApplyValues rely on these
	/// same positions.
	/// </summary>
	private void LoadTabValues(int tab)
	{
		switch (tab)
		{
		case 0:
			tabValues[tab].Add(project.IDPrefix[2].Prefix);
			tabValues[tab].Add(project.IDPrefix[3].Prefix);
			tabValues[tab].Add(project.IDPrefix[4].Prefix);
			tabValues[tab].Add(project.IDPrefix[5].Prefix);
			tabValues[tab].Add(project.IDPrefix[6].Prefix);
			tabValues[tab].Add(project.IDPrefix[7].Prefix);
			tabValues[tab].Add(project.IDPrefix[8].Prefix);
			tabValues[tab].Add(project.IDPrefix[9].Prefix);
			tabValues[tab].Add(project.IDPrefix[10].Prefix);
			tabValues[tab].Add(project.IDPrefix[11].Prefix);
			tabValues[tab].Add(project.IDPrefix[12].Prefix);
			tabValues[tab].Add(project.IDPrefixRunoff.Prefix);
			// The increment is kept as text like every other entry and parsed back in ApplyValues.
			tabValues[tab].Add(project.IDincrement.ToString() ?? "");
			break;
		case 1:
		{
			// DefProp[3] fields 7 to 15, giving tab-1 rows 0 to 8.
			for (int i = 7; i <= 15; i++)
			{
				tabValues[tab].Add(project.DefProp[3].Data[i]);
			}
			tabValues[tab].Add(project.DefProp[1].Data[1]);
			// The number of infiltration parameters copied follows the length of
			// InfiltrationDefaultsSI.
			for (int j = 0; j < FieldCatalog.InfiltrationDefaultsSI.Length; j++)
			{
				tabValues[tab].Add(project.DefInfil.Data[j]);
			}
			break;
		}
		case 2:
			tabValues[tab].Add(project.DefProp[4].Data[7]);
			tabValues[tab].Add(project.DefProp[4].Data[8]);
			tabValues[tab].Add(project.DefProp[4].Data[11]);
			AddConduitValues(tabValues[tab], project.DefProp[8]);
			tabValues[tab].Add(project.DefProp[11].Data[10]);
			break;
		case 3:
		{
			tabValues[tab].Add(project.DefProp[1].Data[0]);
			tabValues[tab].Add(project.DefProp[1].Data[27]);
			// The stored routing keyword is turned into its display choice; no match falls back to
			// choice 0.
			int routingIndex = AppHelpers.FindPrefixIndex(project.DefProp[1].Data[2], FieldCatalog.RoutingModelKeywords, 2);
			if (routingIndex < 0)
			{
				routingIndex = 0;
			}
			tabValues[tab].Add(FieldCatalog.GetRoutingModelChoices()[routingIndex]);
			// Only "H-W" shows Hazen-Williams; any other stored value shows Darcy-Weisbach.
			if (project.DefProp[1].Data[26] == "H-W")
			{
				tabValues[tab].Add(ForceMainEquations[0]);
			}
			else
			{
				tabValues[tab].Add(ForceMainEquations[1]);
			}
			break;
		}
		}
	}

	/// <summary>
	/// Seven conduit values, landing at tab-2 rows 3 to 9; StoreConduitValues writes them back in
	/// the same order.
	/// </summary>
	private void AddConduitValues(List<string> values, TDefProp defaults)
	{
		values.Add(defaults.Data[5]);
		values.Add(defaults.Data[6]);
		values.Add(defaults.Data[16]);
		values.Add(defaults.Data[17]);
		values.Add(defaults.Data[18]);
		values.Add(defaults.Data[19]);
		values.Add(defaults.Data[20]);
	}

	/// <summary>
	/// Writes every tab list into the project. It returns false, after restoring the option and
	/// showing General, when the main form rejects a flow-unit or flow-option switch. result
	/// records whether a project option changed, so the status can be refreshed.
	/// </summary>
	private bool ApplyValues()
	{
		bool result = false;
		// flowUnits is reused below for the flow option and the infiltration model.
		string flowUnits = tabValues[3][0];
		if (project.Options.Data[0] != flowUnits)
		{
			result = true;
			if (!formMain.ConfirmProjectSwitch(flowUnits))
			{
				if (tabControl.SelectedTab != ntpGeneral)
				{
					tabControl.SelectedTab = ntpGeneral;
				}
				project.Options.Data[0] = originalFlowUnits;
				return false;
			}
		}
		flowUnits = tabValues[3][1];
		if (project.Options.Data[27] != flowUnits)
		{
			result = true;
			if (!formMain.SetFlowOption(flowUnits))
			{
				if (tabControl.SelectedTab != ntpGeneral)
				{
					tabControl.SelectedTab = ntpGeneral;
				}
				project.Options.Data[27] = originalFlowOption;
				return false;
			}
		}
		project.IDPrefix[2] = new TIDPrefix(tabValues[0][0]);
		project.IDPrefix[3] = new TIDPrefix(tabValues[0][1]);
		project.IDPrefix[4] = new TIDPrefix(tabValues[0][2]);
		project.IDPrefix[5] = new TIDPrefix(tabValues[0][3]);
		project.IDPrefix[6] = new TIDPrefix(tabValues[0][4]);
		project.IDPrefix[7] = new TIDPrefix(tabValues[0][5]);
		project.IDPrefix[8] = new TIDPrefix(tabValues[0][6]);
		project.IDPrefix[9] = new TIDPrefix(tabValues[0][7]);
		project.IDPrefix[10] = new TIDPrefix(tabValues[0][8]);
		project.IDPrefix[11] = new TIDPrefix(tabValues[0][9]);
		project.IDPrefix[12] = new TIDPrefix(tabValues[0][10]);
		project.IDPrefixRunoff = new TIDPrefix(tabValues[0][11]);
		// An increment that is missing, unparsable or not positive becomes 1.
		int increment = AppHelpers.ToIntOrZero(tabValues[0][12]);
		if (increment <= 0)
		{
			increment = 1;
		}
		project.IDincrement = increment;
		// For each of the 37 ID lists, NextID moves on by the increment when it is above the
		// increment and the list is not empty; otherwise it resets to the increment. For example,
		// with increment 1, NextID 5 and a non-empty list, it becomes 6; with an empty list, it
		// becomes 1.
		int i = 0;
		for (; i < 37; i++)
		{
			if (project.IDPrefix[i].NextID > increment && project.Lists[i].Count != 0)
			{
				project.IDPrefix[i].NextID += increment;
			}
			else
			{
				project.IDPrefix[i].NextID = increment;
			}
		}
		for (int row = 0; row < 9; row++)
		{
			project.DefProp[3].Data[7 + row] = tabValues[1][row];
		}
		project.DefProp[1].Data[1] = tabValues[1][9];
		// Infiltration parameters start at row 10, after the nine subcatchment values and the
		// model.
		for (int j = 10; j < tabValues[1].Count; j++)
		{
			project.DefInfil.Data[j - 10] = tabValues[1][j];
		}
		// Node value 0 goes to DefProp 4 to 7; values 1 and 2 go to DefProp 4, 6 and 7 only.
		for (int k = 4; k <= 7; k++)
		{
			project.DefProp[k].Data[7] = tabValues[2][0];
		}
		project.DefProp[4].Data[8] = tabValues[2][1];
		project.DefProp[6].Data[8] = tabValues[2][1];
		project.DefProp[7].Data[8] = tabValues[2][1];
		project.DefProp[4].Data[11] = tabValues[2][2];
		project.DefProp[6].Data[11] = tabValues[2][2];
		project.DefProp[7].Data[11] = tabValues[2][2];
		StoreConduitValues(project.DefProp[8], tabValues[2]);
		project.DefProp[11].Data[10] = tabValues[2][10];
		project.DefProp[1].Data[0] = tabValues[3][0];
		project.DefProp[1].Data[27] = tabValues[3][1];
		// The routing choice maps back to its keyword; a failed match resets to keyword 0.
		int routingIndex = AppHelpers.FindPrefixIndex(tabValues[3][2], FieldCatalog.GetRoutingModelChoices(), 2);
		if (routingIndex < 0 || routingIndex > FieldCatalog.GetRoutingModelChoices().Length)
		{
			routingIndex = 0;
		}
		project.DefProp[1].Data[2] = FieldCatalog.RoutingModelKeywords[routingIndex];
		if (tabValues[3][3] == ForceMainEquations[0])
		{
			project.DefProp[1].Data[26] = "H-W";
		}
		else
		{
			project.DefProp[1].Data[26] = "D-W";
		}
		if (project.Options.Data[2] != project.DefProp[1].Data[2])
		{
			result = true;
		}
		if (project.Options.Data[26] != project.DefProp[1].Data[26])
		{
			result = true;
		}
		// A changed infiltration model is passed to the main form along with the user's answer
		// from ConfirmReplace.
		if (project.Options.Data[1] != project.DefProp[1].Data[1])
		{
			result = true;
			string oldInfiltration = project.Options.Data[1];
			flowUnits = project.DefProp[1].Data[1];
			formMain.ChangeProjectOption(flowUnits, formMain.ConfirmReplace(oldInfiltration, flowUnits));
		}
		// Options take their values from the defaults only after every check has passed.
		project.Options.Data[0] = project.DefProp[1].Data[0];
		project.Options.Data[27] = project.DefProp[1].Data[27];
		project.Options.Data[2] = project.DefProp[1].Data[2];
		project.Options.Data[26] = project.DefProp[1].Data[26];
		if (result)
		{
			formMain.RefreshStatusSafe(true);
		}
		if (flowLength != formMain.gclass1_0.Scale)
		{
			formMain.gclass1_0.Scale = flowLength;
		}
		return true;
	}

	private void StoreConduitValues(TDefProp defaults, List<string> values)
	{
		defaults.Data[5] = values[3];
		defaults.Data[6] = values[4];
		defaults.Data[16] = values[5];
		defaults.Data[17] = values[6];
		defaults.Data[18] = values[7];
		defaults.Data[19] = values[8];
		defaults.Data[20] = values[9];
	}

	/// <summary>
	/// Edits live only in tabValues until OK, so closing discards them. Option values copied into
	/// DefProp[1] during load remain.
	/// </summary>
	private void btnCancel_Click(object sender, EventArgs e)
	{
		project.UnitSystem = originalUnitSystem;
		Close();
	}

	/// <summary>
	/// Order: the run-manager check, prefix validation, ApplyValues, then optional saving to the
	/// ini file, change flags and refreshes. Any failed step stops the dialog from closing.
	/// </summary>
	private void btnOK_Click(object sender, EventArgs e)
	{
		// When the run manager's check returns true, its help is shown and the dialog closes
		// without applying anything.
		if (formMain.GetRealtimeRunManager().method_0())
		{
			formMain.GetRealtimeRunManager().ShowHelp();
			Close();
			return;
		}
		// Only the first 11 prefixes are validated; the runoff prefix at index 11 and the
		// increment at index 12 are not.
		for (int i = 0; i < 11; i++)
		{
			if (!IsValidPrefix(tabValues[0][i]))
			{
				return;
			}
		}
		if (!ApplyValues())
		{
			return;
		}
		if (project.IDincrement <= 0)
		{
			project.IDincrement = 1;
		}
		// Saves prefixes, default properties and the flow length as defaults for new projects.
		if (chkDefaults.Checked)
		{
			IniFile iniFile = new IniFile(ProjectFile.GetIniFilePath());
			iniFile.SaveIdPrefixes(formMain.GetProject());
			iniFile.SaveDefaultProperties(formMain.GetProject());
			if (formMain.gclass1_0 != null)
			{
				iniFile.WriteSetting("Defaults", "SUBCATCH_FLOWLENGTH", formMain.gclass1_0.Scale.ToString());
			}
		}
		if (isModified)
		{
			project.SetHasChanged(false);
			formMain.DetailsPanel.SetPendingRefresh(true);
		}
		// Refreshes run only when flow units or the flow option differ from their values on
		// opening.
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(project.Options.Data[0], originalFlowUnits))
		{
			formMain.UpdateFlowUnitsButton();
			project.UpdateUnitSystem();
			formMain.RefreshAttributesAsync();
			formMain.RefreshStableView();
		}
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(project.Options.Data[27], originalFlowOption))
		{
			formMain.UpdateStatusText();
			formMain.RefreshAttributesAsync();
			formMain.RefreshStableView();
		}
		Close();
	}

	/// <summary>
	/// The single grid is moved onto the selected page and rebuilt for it. Clearing SelectedObject
	/// first detaches the previous tab's rows.
	/// </summary>
	private void tabControl_SelectedTabChanged(object sender, EventArgs e)
	{
		currentTab = AppHelpers.ToIntOrZero(tabControl.SelectedTab.Tag);
		grid.SelectedObject = null;
		tabControl.SelectedTab.Controls.Add(grid);
		grid.Dock = DockStyle.Fill;
		ShowTabProperties();
		if (AppHelpers.IsDefaultColorScheme())
		{
			grid.LineColor = Color.LightGray;
		}
	}

	/// <summary>
	/// Rebuilds the shared property list for currentTab and then refreshes its rows.
	/// </summary>
	private void ShowTabProperties()
	{
		switch (currentTab)
		{
		case 0:
			ShowIdProperties();
			break;
		case 1:
			ShowSubcatchmentProperties();
			break;
		case 2:
			ShowNodeLinkProperties();
			break;
		case 3:
			ShowGeneralProperties();
			break;
		}
		properties.RefreshRows();
	}

	/// <summary>
	/// Five rows. The last is the coordinate-system row, which GetValue and SetValue recognize by
	/// its editor type, not by its row index.
	/// </summary>
	private void ShowGeneralProperties()
	{
		properties.Properties.Clear();
		CustomPropertyItem item = new CustomPropertyItem(flowUnitsLabel, "", typeof(string), AppConstants.DeepIndentText, Localizer2.GetLocalizedString("4753") + "\r\n" + Localizer2.GetLocalizedString("154"), tabValues[3][0], false, typeof(ComboListEditor), null, 0, 0);
		properties.Properties.Add(item);
		item = new CustomPropertyItem(flowOptionLabel, "", typeof(string), AppConstants.DeepIndentText, Localizer2.GetLocalizedString("4014") + "\r\n" + Localizer2.GetLocalizedString("154"), tabValues[3][1], false, typeof(ComboListEditor), null, 0, 1);
		properties.Properties.Add(item);
		item = new CustomPropertyItem(routingLabel, "", typeof(string), AppConstants.DeepIndentText, Localizer2.GetLocalizedString("7358") + "\r\n" + Localizer2.GetLocalizedString("155"), tabValues[3][2], false, typeof(ComboListEditor), null, 0, 2);
		properties.Properties.Add(item);
		item = new CustomPropertyItem(forceMainLabel, "", typeof(string), AppConstants.DeepIndentText, Localizer2.GetLocalizedString("1369") + "\r\n" + Localizer2.GetLocalizedString("155"), tabValues[3][3], false, typeof(ComboListEditor), null, 0, 3);
		properties.Properties.Add(item);
		item = new CustomPropertyItem(Localizer2.GetLocalizedString("488"), string.Empty, typeof(string), AppConstants.DeepIndentText, Localizer2.GetLocalizedString("489"), formMain.GetCsDescription(GetCoordinateSystem()), false, null, typeof(CoordinateSystemEditor), 5, 3);
		properties.Properties.Add(item);
		grid.SelectedObject = properties;
		AppContext.customProperty_0 = properties;
	}

	/// <summary>
	/// Rows: a first prefix at 0, one per object type, a saved-layer row, then the integer
	/// increment row. These match tabValues[0]'s 13 entries (rows 0 to 12) only when
	/// ObjectTypeNames has ten entries.
	/// </summary>
	private void ShowIdProperties()
	{
		string descriptionSuffix = "\r\n" + Localizer2.GetLocalizedString("140");
		properties.Properties.Clear();
		CustomPropertyItem item = new CustomPropertyItem(Localizer2.GetLocalizedString("141"), typeof(string), AppConstants.IndentText, Localizer2.GetLocalizedString("142") + descriptionSuffix, tabValues[0][0], false, null, null, 0, 0);
		properties.Properties.Add(item);
		int i;
		for (i = 0; i < AppConstants.ObjectTypeNames.Length; i++)
		{
			string label;
			if (i == 4)
			{
				label = Localizer2.GetLocalizedString("143");
			}
			else
			{
				label = AppConstants.ToolbarLabels()[i];
			}
			item = new CustomPropertyItem(label, typeof(string), AppConstants.IndentText, string.Format(Localizer2.GetLocalizedString("144"), label) + descriptionSuffix, tabValues[0][i + 1], false, null, null, 0, i + 1);
			properties.Properties.Add(item);
		}
		item = new CustomPropertyItem(ArmLayerController.savedLayerName, typeof(string), AppConstants.IndentText, string.Format(Localizer2.GetLocalizedString("144"), ArmLayerController.savedLayerName) + descriptionSuffix, tabValues[0][i + 1], false, null, null, 0, i + 1);
		properties.Properties.Add(item);
		i++;
		item = new CustomPropertyItem(Localizer2.GetLocalizedString("145"), typeof(int), AppConstants.IndentText, Localizer2.GetLocalizedString("146"), tabValues[0][i + 1], false, null, null, 0, i + 1);
		properties.Properties.Add(item);
		grid.SelectedObject = properties;
	}

	/// <summary>
	/// Empty is accepted. After trimming, an inner space is rejected, and '#' characters must form
	/// one unbroken run: "J##" passes, "J#A#" fails. On failure the ID tab is selected and a
	/// message is shown.
	/// </summary>
	private bool IsValidPrefix(string prefix)
	{
		if (string.IsNullOrEmpty(prefix))
		{
			return true;
		}
		prefix = prefix.Trim();
		if (prefix.IndexOf(' ') > 0)
		{
			if (tabControl.SelectedTab != ntpID)
			{
				tabControl.SelectedTab = ntpID;
			}
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("147"), prefix) + "\r\n\r\n" + Localizer2.GetLocalizedString("148"), MessageBoxIcon.Hand);
			return false;
		}
		char[] array = prefix.ToCharArray();
		int i;
		for (i = 0; i < array.Length && array[i] != '#'; i++)
		{
		}
		if (i < array.Length)
		{
			for (; i < array.Length && array[i] == '#'; i++)
			{
			}
			while (i < array.Length)
			{
				if (array[i] == '#')
				{
					if (tabControl.SelectedTab != ntpID)
					{
						tabControl.SelectedTab = ntpID;
					}
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("147"), prefix) + "\r\n\r\n" + Localizer2.GetLocalizedString("149"), MessageBoxIcon.Hand);
					return false;
				}
				i++;
			}
		}
		return true;
	}

	/// <summary>
	/// Rows 0–8 come from subcatchment fields 7–15. The flow-length row (field 51, row -1) follows
	/// width, so grid item 1 is width and item 2 is flow length, as OnSetValue expects. Width is
	/// editable only when the map is ready, and flow length only when it is not.
	/// </summary>
	private void ShowSubcatchmentProperties()
	{
		properties.Properties.Clear();
		int index = 0;
		for (int i = 7; i <= 15; i++)
		{
			index = i - 7;
			FieldCatalog.FieldDefinition definition = FieldCatalog.GetSubcatchmentFields()[i];
			CustomPropertyItem item = new CustomPropertyItem(definition.CaptionText, definition.ShortName, typeof(double), AppConstants.DeepIndentText, definition.DescriptionText + definition.Suffixes[unitIndex], tabValues[1][index], false, null, null, (int)definition.Style, index);
			if (i == 8 && !formMain.IsMapReady)
			{
				item.ChangeReadOnly(true);
			}
			properties.Properties.Add(item);
			if (index == 1)
			{
				definition = FieldCatalog.GetSubcatchmentFields()[51];
				item = new CustomPropertyItem(definition.CaptionText, definition.ShortName, typeof(double), AppConstants.DeepIndentText, definition.DescriptionText + definition.Suffixes[unitIndex], flowLength, false, null, null, (int)definition.Style, -1);
				if (formMain.IsMapReady)
				{
					item.ChangeReadOnly(true);
				}
				properties.Properties.Add(item);
			}
		}
		// Infiltration model at row 9, then fields 25 to 33 as rows 10 to 18.
		index++;
		CustomPropertyItem entry = new CustomPropertyItem(infiltrationLabel, "", typeof(string), AppConstants.DeepIndentText, Localizer2.GetLocalizedString("6949"), tabValues[1][index], false, typeof(ComboListEditor), null, 0, index);
		properties.Properties.Add(entry);
		for (int j = 25; j <= 33; j++)
		{
			index++;
			FieldCatalog.FieldDefinition definition = FieldCatalog.GetSubcatchmentFields()[j];
			entry = new CustomPropertyItem(definition.CaptionText, definition.ShortName, typeof(double), AppConstants.DeepIndentText, definition.DescriptionText + definition.Suffixes[unitIndex], tabValues[1][index], false, null, null, (int)definition.Style, index);
			properties.Properties.Add(entry);
		}
		grid.SelectedObject = properties;
	}

	/// <summary>
	/// Rows 0–2 are node values, 3–9 conduit fields with a shared caption prefix (5 is the shape,
	/// using a string editor), and 10 a weir value. Cross-section rules and AppContext defaults are
	/// then set from the shape and geometry entries.
	/// </summary>
	private void ShowNodeLinkProperties()
	{
		properties.Properties.Clear();
		CustomPropertyItem item = null;
		int index = 0;
		FieldCatalog.FieldDefinition definition = FieldCatalog.GetJunctionFields()[7];
		item = new CustomPropertyItem(Localizer2.GetLocalizedString("151"), "", typeof(double), AppConstants.DeepIndentText, Localizer2.GetLocalizedString("2864") + definition.Suffixes[unitIndex], tabValues[2][0], false, null, null, 0, index);
		properties.Properties.Add(item);
		index = 1;
		definition = FieldCatalog.GetJunctionFields()[8];
		item = new CustomPropertyItem(Localizer2.GetLocalizedString("152"), "", typeof(double), AppConstants.DeepIndentText, definition.DescriptionText + definition.Suffixes[unitIndex], tabValues[2][1], false, null, null, 0, index);
		properties.Properties.Add(item);
		index = 2;
		definition = FieldCatalog.GetJunctionFields()[11];
		item = new CustomPropertyItem(nodeSettingLabel, "", typeof(double), AppConstants.DeepIndentText, definition.DescriptionText + definition.Suffixes[unitIndex], tabValues[2][2], false, null, null, 0, index);
		properties.Properties.Add(item);
		string text = Localizer2.GetLocalizedString("3248");
		// A space separates the prefix from the caption except in CJK languages.
		if (!Localizer2.IsCjkLanguage())
		{
			text += " ";
		}
		index++;
		definition = FieldCatalog.ConduitFields()[5];
		item = new CustomPropertyItem(text + definition.CaptionText, definition.ShortName, typeof(double), AppConstants.DeepIndentText, definition.DescriptionText + definition.Suffixes[unitIndex], tabValues[2][index], false, null, null, (int)definition.Style, index);
		properties.Properties.Add(item);
		index++;
		definition = FieldCatalog.ConduitFields()[6];
		item = new CustomPropertyItem(text + definition.CaptionText, definition.ShortName, typeof(double), AppConstants.DeepIndentText, definition.DescriptionText + definition.Suffixes[unitIndex], tabValues[2][index], false, null, null, (int)definition.Style, index);
		properties.Properties.Add(item);
		index++;
		definition = FieldCatalog.ConduitFields()[16];
		item = new CustomPropertyItem(text + definition.CaptionText, definition.ShortName, typeof(string), AppConstants.DeepIndentText, definition.DescriptionText + definition.Suffixes[unitIndex], tabValues[2][index], false, null, typeof(StringEditor), (int)definition.Style, index);
		properties.Properties.Add(item);
		for (int i = 17; i <= 20; i++)
		{
			index++;
			definition = FieldCatalog.ConduitFields()[i];
			item = new CustomPropertyItem(text + definition.CaptionText, definition.ShortName, typeof(double), AppConstants.DeepIndentText, definition.DescriptionText + definition.Suffixes[unitIndex], tabValues[2][index], false, null, null, (int)definition.Style, index);
			properties.Properties.Add(item);
		}
		index++;
		definition = FieldCatalog.WeirFields()[10];
		item = new CustomPropertyItem(linkSettingLabel, "", typeof(double), AppConstants.DeepIndentText, definition.DescriptionText + definition.Suffixes[unitIndex], tabValues[2][index], false, null, null, 0, index);
		properties.Properties.Add(item);
		grid.SelectedObject = properties;
		layerSync.ApplyXsectRules(properties, tabValues[2][5]);
		grid.Refresh();
		AppContext.XsectShapeDefault = tabValues[2][5];
		AppContext.XsectGeom1Default = tabValues[2][6];
		AppContext.XsectGeom2Default = tabValues[2][7];
		AppContext.XsectGeom3Default = tabValues[2][8];
		AppContext.XsectGeom4Default = tabValues[2][9];
		AppContext.customProperty_0 = properties;
	}

	/// <summary>
	/// Clears the open flag whether the dialog ends by OK or Cancel.
	/// </summary>
	private void FormDefaults_FormClosing(object sender, FormClosingEventArgs e)
	{
		AppContext.DefaultsDialogOpen = false;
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
	/// The designer pages carry string Tags "0" to "2", which ToIntOrZero turns into currentTab;
	/// the grid starts on the ID page.
	/// </summary>
	private void InitializeComponent()
	{
		btnOK = new NButton();
		btnCancel = new NButton();
		tabControl = new Control4();
		ntpSubcatch = new NTabPage();
		ntpNodeLink = new NTabPage();
		ntpID = new NTabPage();
		grid = new ExtendedPropertyGrid();
		chkDefaults = new NCheckBox();
		tabControl.SuspendLayout();
		ntpID.SuspendLayout();
		SuspendLayout();
		btnOK.Location = new Point(232, 885);
		btnOK.Margin = new Padding(6);
		btnOK.Name = "btnOK";
		btnOK.Size = new Size(150, 44);
		btnOK.TabIndex = 5;
		btnOK.Text = "OK";
		btnOK.Click += btnOK_Click;
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(394, 885);
		btnCancel.Margin = new Padding(6);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(150, 44);
		btnCancel.TabIndex = 6;
		btnCancel.Text = "Cancel";
		btnCancel.Click += btnCancel_Click;
		tabControl.CloseTabOnMiddleClick = false;
		tabControl.Controls.Add(ntpSubcatch);
		tabControl.Controls.Add(ntpNodeLink);
		tabControl.Controls.Add(ntpID);
		tabControl.HasArrows = false;
		tabControl.Location = new Point(24, 23);
		tabControl.Margin = new Padding(6);
		tabControl.Name = "ntc";
		tabControl.Padding = new Padding(8, 73, 8, 8);
		tabControl.Selectable = true;
		tabControl.SelectedIndex = 0;
		tabControl.ShowFocusRect = false;
		tabControl.Size = new Size(728, 807);
		tabControl.TabCurveWidth = 0;
		tabControl.TabFitMode = default(TabFitMode);
		tabControl.TabIndex = 0;
		tabControl.SelectedTabChanged += tabControl_SelectedTabChanged;
		ntpSubcatch.Location = new Point(8, 73);
		ntpSubcatch.Margin = new Padding(6);
		ntpSubcatch.Name = "ntpSubcatch";
		ntpSubcatch.Size = new Size(712, 726);
		ntpSubcatch.TabIndex = 3;
		ntpSubcatch.Tag = "1";
		ntpSubcatch.Text = "Subcatchments";
		ntpNodeLink.Location = new Point(8, 73);
		ntpNodeLink.Margin = new Padding(6);
		ntpNodeLink.Name = "ntpNodeLink";
		ntpNodeLink.Size = new Size(712, 726);
		ntpNodeLink.TabIndex = 1;
		ntpNodeLink.Tag = "2";
		ntpNodeLink.Text = "Nodes/Links";
		ntpID.Controls.Add(grid);
		ntpID.Location = new Point(8, 73);
		ntpID.Margin = new Padding(6);
		ntpID.Name = "ntpID";
		ntpID.Size = new Size(712, 726);
		ntpID.TabIndex = 2;
		ntpID.Tag = "0";
		ntpID.Text = "ID Labels";
		grid.CategoryForeColor = Color.FromArgb(0, 0, 0);
		grid.Dock = DockStyle.Fill;
		grid.HelpBackColor = Color.FromArgb(251, 251, 253);
		grid.LineColor = Color.FromArgb(251, 251, 253);
		grid.Location = new Point(0, 0);
		grid.Margin = new Padding(6);
		grid.Name = "grid";
		grid.Size = new Size(712, 726);
		grid.TabIndex = 2;
		grid.ToolbarVisible = false;
		grid.ViewBackColor = Color.FromArgb(230, 230, 230);
		chkDefaults.ButtonProperties.BorderOffset = 2;
		chkDefaults.Location = new Point(24, 841);
		chkDefaults.Margin = new Padding(6);
		chkDefaults.Name = "chkDefaults";
		chkDefaults.Size = new Size(614, 33);
		chkDefaults.TabIndex = 4;
		chkDefaults.Text = "Save as defaults for all new projects";
		AcceptButton = btnOK;
		AutoScaleDimensions = new SizeF(12f, 25f);
		AutoScaleMode = AutoScaleMode.Font;
		CancelButton = btnCancel;
		ClientSize = new Size(776, 953);
		Controls.Add(chkDefaults);
		Controls.Add(tabControl);
		Controls.Add(btnCancel);
		Controls.Add(btnOK);
		Margin = new Padding(6);
		Name = "FormDefaults";
		Text = "Project Defaults";
		FormClosing += FormDefaults_FormClosing;
		Load += FormDefaults_Load;
		tabControl.ResumeLayout(false);
		ntpID.ResumeLayout(false);
		ResumeLayout(false);
	}

	/// <summary>
	/// Sets the four geometry-row captions and the two force-main names once per process.
	/// </summary>
	static FormDefaults()
	{
		SharedKeyOne = Localizer2.GetLocalizedString("130");
		SharedKeyTwo = Localizer2.GetLocalizedString("131");
		SharedKeyThree = Localizer2.GetLocalizedString("132");
		SharedKeyFour = Localizer2.GetLocalizedString("133");
		ForceMainEquations = new string[2]
		{
			"Hazen-Williams",
			"Darcy-Weisbach"
		};
	}
}
