/*
 * Edits the project's aquifer list on copies. LoadAquiferList copies each object of project list
 * 28 into the list box, and the property grid edits the selected copy through GetPropertyValue and
 * SetPropertyValue. btnOK_Click writes the result back. Between load and save, two
 * case-insensitive maps, originalToCurrent and currentToOriginal, track renames and deletions, so
 * every add, rename and delete must update both. On OK, FindRemovedIds compares those maps with
 * the project list, subcatchments that use removed aquifers can be detached, renames go into the
 * groundwater data, and SaveAquifers rebuilds list 28 from the list box, while Cancel only closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using TatukGIS.NDK;

public class FormAquifer : HelpAwareForm {
	private const string DefaultAquiferName = "Aquifer";

	private static string titleText;

	private static string confirmCaptionText;

	private static string emptyNameText;

	private static string duplicateNameText;

	public const int DefaultMargin = 12;

	public const int ColumnIndex0 = 0;

	public const int ColumnIndex1 = 1;

	public const int ColumnIndex2 = 2;

	public const int ColumnIndex3 = 3;

	public const int ColumnIndex4 = 4;

	public const int ColumnIndex5 = 5;

	public const int ColumnIndex6 = 6;

	public const int ColumnIndex7 = 7;

	public const int ColumnIndex8 = 8;

	public const int ColumnIndex9 = 9;

	public const int LabelTop = 10;

	public const int ColumnIndex11 = 11;

	public const int ColumnIndex12 = 12;

	public const int LabelHeight = 13;

	private static FieldCatalog.FieldDefinition[] editorColumns;

	/// <summary>
	/// Fourteen entries in the same order as EditorColumns; entries 0 and 13 are empty strings.
	/// </summary>
	public static readonly string[] DefaultPropertyValues = new string[14] { "", "0.5", "0.15", "0.30", "5.0", "10.0", "15.0", "0.35", "14.0", "0.002", "0.0", "10.0", "0.30", "" };

	private static string[] columnDescriptions;

	/// <summary>
	/// One row per editor column and two columns chosen by the project's UnitSystem cast to int;
	/// rows holding empty strings add nothing to the description.
	/// </summary>
	private static string[,] unitLabels;

	/// <summary>
	/// ID of the aquifer last shown in the grid; FormAquifer_Shown passes it to LoadAquiferList so
	/// the list opens on that item.
	/// </summary>
	internal string selectedId;

	/// <summary>
	/// Single property bag reused for every aquifer: BuildProperties refills it, and its GetValue
	/// and SetValue events route grid reads and writes to the aquifer stored in propGrid.Tag.
	/// </summary>
	private PCSWMM.CustomProperty aquiferProperties;

	/// <summary>
	/// Current ID of the aquifer in the grid. SetPropertyValue uses it as the value to revert to on
	/// a rejected name and as the old key when renaming.
	/// </summary>
	private string profileSettingKey;

	private FormMain formMain;

	/// <summary>
	/// Set by add, delete and any accepted property edit; when it stays false, OK skips the removal
	/// check, renames and saving.
	/// </summary>
	private bool isModified;

	/// <summary>
	/// Keyed by the ID each aquifer had at load (or its new ID when added), valued by its ID now; a
	/// deleted aquifer loses its entry.
	/// </summary>
	private Dictionary<string, string> originalToCurrent;

	/// <summary>
	/// Inverse of originalToCurrent: current ID to ID at load. Added aquifers map to themselves, so
	/// ApplyRenames skips them.
	/// </summary>
	private Dictionary<string, string> currentToOriginal;

	/// <summary>
	/// Win32 mouse_event flag bits. SelectListItem passes their sums as literals: 32770 is
	/// MouseAbsolute plus MouseLeftDown, and 32772 is MouseAbsolute plus MouseLeftUp.
	/// </summary>
	private const uint MouseLeftDown = 2u;

	private const uint MouseLeftUp = 4u;

	private const uint MouseAbsolute = 32768u;

	private IContainer components;

	private NButton btnOK;

	private NButton btnCancel;

	private ExtendedPropertyGrid propGrid;

	private ThemedListBox lstAquifer;

	private NButton btnDel;

	private NButton btnAdd;

	private System.Windows.Forms.Label lblList;

	private System.Windows.Forms.Label lblProperty;

	/// <summary>
	/// Clears every lazily built localized string and table, so the next access reads them again
	/// from Localizer2.
	/// </summary>
	public static void ResetStaticCache()
	{
		titleText = null;
		confirmCaptionText = null;
		emptyNameText = null;
		duplicateNameText = null;
		editorColumns = null;
		columnDescriptions = null;
		unitLabels = null;
	}

	/// <summary>
	/// Fetched once and kept in a static field until ResetStaticCache clears it; the next three
	/// getters follow the same pattern.
	/// </summary>
	private static string EditorTitle()
	{
		if (titleText == null)
		{
			titleText = Localizer2.GetLocalizedString("3684");
		}
		return titleText;
	}

	private static string ConfirmCaption()
	{
		if (confirmCaptionText == null)
		{
			confirmCaptionText = Localizer2.GetLocalizedString("3685");
		}
		return confirmCaptionText;
	}

	private static string EmptyNameMessage()
	{
		if (emptyNameText == null)
		{
			emptyNameText = Localizer2.GetLocalizedString("3686");
		}
		return emptyNameText;
	}

	private static string DuplicateNameMessage()
	{
		if (duplicateNameText == null)
		{
			duplicateNameText = Localizer2.GetLocalizedString("3687");
		}
		return duplicateNameText;
	}

	/// <summary>
	/// Column i (for i of 1 and above) is aquifer.Data[i] and matches row i of ColumnDescriptions
	/// and UnitLabels, while column 0 stands for the ID. The property handlers find a column by
	/// comparing captions, so the captions must differ from one another.
	/// </summary>
	public static FieldCatalog.FieldDefinition[] EditorColumns()
	{
		if (editorColumns == null)
		{
			editorColumns = new FieldCatalog.FieldDefinition[14]
			{
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("119"), "Name", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String, false),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("3688"), "AQ_Porosity", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float, true),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("3689"), "AQ_WiltingPoint", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float, true),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("3690"), "AQ_FieldCapacity", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float, true),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("2898"), "AQ_Conductivity", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float, true),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("3691"), "AQ_ConductSlope", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float, true),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("3692"), "AQ_TensionSlope", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float, true),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("3693"), "AQ_UpperEvapFraction", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float, true),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("3694"), "AQ_LowerEvapDepth", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float, true),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("3695"), "AQ_LowerGWLossRate", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float, true),
				new FieldCatalog.FieldDefinition(AppHelpers.TitleCaseWords(Localizer2.GetLocalizedName("1309")), "AQ_BottomElevation", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float, true),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("3697"), "AQ_WaterTableElev", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float, true),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("3698"), "AQ_UnsatZoneMoisture", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float, true),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("5350"), "AQ_UnsatZonePattern", FieldCatalog.TEditStyle.esButton, TGIS_FieldType.String, false)
			};
		}
		return editorColumns;
	}

	private static string[] ColumnDescriptions()
	{
		if (columnDescriptions == null)
		{
			columnDescriptions = new string[14]
			{
				Localizer2.GetLocalizedString("3699"),
				Localizer2.GetLocalizedString("3700"),
				Localizer2.GetLocalizedString("3701"),
				Localizer2.GetLocalizedString("3702"),
				Localizer2.GetLocalizedString("3703"),
				Localizer2.GetLocalizedString("3704"),
				Localizer2.GetLocalizedString("3705"),
				Localizer2.GetLocalizedString("3706"),
				Localizer2.GetLocalizedString("3707"),
				Localizer2.GetLocalizedString("3708"),
				Localizer2.GetLocalizedString("3709"),
				Localizer2.GetLocalizedString("3710"),
				Localizer2.GetLocalizedString("3711"),
				Localizer2.GetLocalizedString("8233")
			};
		}
		return columnDescriptions;
	}

	private static string[,] UnitLabels()
	{
		if (unitLabels == null)
		{
			unitLabels = new string[14, 2]
			{
				{ "", "" },
				{ "", "" },
				{ "", "" },
				{ "", "" },
				{ Localizer2.GetLocalizedString("2185"), Localizer2.GetLocalizedString("2186") },
				{ "", "" },
				{ "", "" },
				{ "", "" },
				{ AppConstants.QuestionCaption, AppConstants.WarningCaption },
				{ Localizer2.GetLocalizedString("2185"), Localizer2.GetLocalizedString("2186") },
				{ AppConstants.QuestionCaption, AppConstants.WarningCaption },
				{ AppConstants.QuestionCaption, AppConstants.WarningCaption },
				{ Localizer2.GetLocalizedString("2207"), Localizer2.GetLocalizedString("2207") },
				{ "", "" }
			};
		}
		return unitLabels;
	}

	/// <summary>
	/// The grid's GetValue and SetValue handlers are attached before SelectedObject is assigned, so
	/// the grid's first read already goes through GetPropertyValue.
	/// </summary>
	public FormAquifer(FormMain mainForm)
	{
		HelpTopic = 132;
		InitializeComponent();
		btnOK.Text = Localizer2.GetLocalizedString("4");
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		btnDel.Text = Localizer2.GetLocalizedString("3712");
		btnAdd.Text = Localizer2.GetLocalizedString("1162");
		lblList.Text = Localizer2.GetLocalizedString("272") + AppConstants.ColonSeparator();
		lblProperty.Text = Localizer2.GetLocalizedString("2716") + AppConstants.ColonSeparator();
		Text = Localizer2.GetLocalizedString("3684");
		base.Owner = mainForm;
		formMain = mainForm;
		FormMain.InitializeDialog(this);
		aquiferProperties = new PCSWMM.CustomProperty();
		aquiferProperties.GetValue += GetPropertyValue;
		aquiferProperties.SetValue += SetPropertyValue;
		propGrid.SelectedObject = aquiferProperties;
		isModified = false;
		AppHelpers.SetButtonTooltip(btnAdd, Localizer2.GetLocalizedString("3715"));
		AppHelpers.SetButtonTooltip(btnDel, Localizer2.GetLocalizedString("3716"));
		AppHelpers.SetButtonTooltip(btnOK, Localizer2.GetLocalizedString("3717"));
		AppHelpers.SetButtonTooltip(btnCancel, Localizer2.GetLocalizedString("3718"));
		Shown += FormAquifer_Shown;
	}

	private void FormAquifer_Load(object sender, EventArgs e)
	{
		BackColor = NUIManager.Palette.Control;
		propGrid.BackColor = NUIManager.Palette.Control;
		NUIManager.ApplyPalette(this);
		propGrid.CategoryForeColor = NUIManager.Palette.WindowText;
		// IntegralHeight is turned off below so the list can take exactly the grid's height
		// instead of snapping to whole rows.
		AppHelpers.SetDocCommentLines(propGrid, 4);
		AppHelpers.MovePropertyGridSplitter(propGrid, AppHelpers.ScaleHorizontal(142));
		lstAquifer.IntegralHeight = false;
		lstAquifer.Height = propGrid.Height;
	}

	private void FormAquifer_Shown(object sender, EventArgs e)
	{
		try
		{
			// Paints the form before the list loads, since loading and the subcatchment lookup can
			// take time.
			Refresh();
			if (AppHelpers.IsDefaultColorScheme())
			{
				propGrid.LineColor = Color.LightGray;
			}
			LoadAquiferList(lstAquifer, 28, selectedId, out originalToCurrent, out currentToOriginal);
			// InitializeComponent sets MultiExtended, so this block runs. It replaces the restored
			// selection with every aquifer used by the subcatchments selected on the map and
			// scrolls to the first one.
			if (lstAquifer.SelectionMode != SelectionMode.One)
			{
				List<string> selectedAquifers = GetSelectedSubcatchAquifers();
				int firstSelected = -1;
				if (selectedAquifers != null && selectedAquifers.Count > 0)
				{
					lstAquifer.ClearSelected();
					for (int i = 0; i < lstAquifer.Items.Count; i++)
					{
						if (selectedAquifers.IndexOf(lstAquifer.Items[i].Text) >= 0)
						{
							lstAquifer.SetSelected(i, value: true);
							if (firstSelected < 0)
							{
								firstSelected = i;
							}
						}
					}
					if (firstSelected >= 0)
					{
						lstAquifer.TopIndex = firstSelected;
					}
				}
			}
			// Called with null arguments to bring the grid in line with whatever the list now
			// selects.
			lstAquifer_MouseUp(lstAquifer, null);
			ActiveControl = lstAquifer;
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Collects the aquifer names of the selected map subcatchments whose GrndWater field reads YES
	/// in any letter case. Returns null when the subcatchment layer is missing. Any exception ends
	/// the scan and returns the names gathered so far, and duplicates are kept.
	/// </summary>
	private List<string> GetSelectedSubcatchAquifers()
	{
		List<string> aquiferNames = new List<string>();
		try
		{
			TGIS_LayerVector subcatchLayer = (TGIS_LayerVector)formMain.GisViewer.Get(AppConstants.ObjectTypeNames[0]);
			if (subcatchLayer == null)
			{
				return null;
			}
			List<long> selectedIds = AppHelpers.GetSelectedShapeIds(subcatchLayer);
			string aquiferField = FieldCatalog.GetSubcatchFields()[35].FieldName;
			for (int i = 0; i < selectedIds.Count; i++)
			{
				TGIS_Shape shape = subcatchLayer.GetShape(selectedIds[i]);
				shape = shape.MakeEditable();
				string value = AppHelpers.GetShapeFieldString(shape, "GrndWater");
				if (value.ToUpper() == "YES")
				{
					value = AppHelpers.GetShapeFieldString(shape, aquiferField);
					if (!string.IsNullOrEmpty(value))
					{
						aquiferNames.Add(value);
					}
				}
			}
		}
		catch
		{
		}
		return aquiferNames;
	}

	private void FormAquifer_FormClosing(object sender, FormClosingEventArgs e)
	{
		base.Owner = null;
	}

	/// <summary>
	/// New aquifers use the type's default data and the first free name built from "Aquifer". They
	/// map to themselves in both maps, which keeps them out of FindRemovedIds and ApplyRenames.
	/// </summary>
	private void AddAquifer()
	{
		PCSWMM.TAquifer tAquifer = new PCSWMM.TAquifer();
		tAquifer.ID = MakeUniqueId(DefaultAquiferName, currentToOriginal, originalToCurrent);
		ShowAquifer(tAquifer);
		AddListItem(lstAquifer, tAquifer, tAquifer.ID);
		currentToOriginal.Add(tAquifer.ID, tAquifer.ID);
		originalToCurrent.Add(tAquifer.ID, tAquifer.ID);
		isModified = true;
	}

	private void ShowAquifer(PCSWMM.TAquifer aquifer)
	{
		profileSettingKey = aquifer.ID;
		selectedId = aquifer.ID;
		propGrid.Tag = aquifer;
		BuildProperties(aquifer);
		propGrid.SelectedObject = aquiferProperties;
	}

	/// <summary>
	/// Stores grid edits into the aquifer held in propGrid.Tag. An empty name, or one with
	/// separator characters, is put back to profileSettingKey and the list item is reselected. Any
	/// other column is found by caption and its text goes into Data at the same index.
	/// </summary>
	private void SetPropertyValue(object sender, PropertyEventArgs e)
	{
		PCSWMM.TAquifer aquifer = (PCSWMM.TAquifer)propGrid.Tag;
		object newValue = e.GetValue();
		string valueText = newValue.ToString();
		if (e.GetProperty().GetIndex() == 0)
		{
			if (string.IsNullOrEmpty(valueText))
			{
				e.SetValue(profileSettingKey);
				propGrid.Refresh();
				FormMessage.ShowTextWithCaptionAndIcon(EmptyNameMessage(), EditorTitle(), MessageBoxIcon.Hand);
				SelectListItem(lstAquifer, profileSettingKey);
				return;
			}
			if (AppHelpers.ContainsSeparatorChars(valueText))
			{
				e.SetValue(profileSettingKey);
				propGrid.Refresh();
				AppHelpers.ShowFailureMessage();
				SelectListItem(lstAquifer, profileSettingKey);
				return;
			}
		}
		int column = 0;
		while (column < EditorColumns().Length && !(EditorColumns()[column].Caption == e.GetProperty().GetCaption()))
		{
			column++;
		}
		if (column >= EditorColumns().Length)
		{
			return;
		}
		if (column == 0)
		{
			// The map ignores case, so a new name that differs from another aquifer's ID only in
			// letter case is rejected too.
			if (valueText != profileSettingKey && currentToOriginal.ContainsKey(valueText))
			{
				e.SetValue(profileSettingKey);
				propGrid.Refresh();
				FormMessage.ShowTextWithIcon(DuplicateNameMessage(), MessageBoxIcon.Hand);
				SelectListItem(lstAquifer, profileSettingKey);
				return;
			}
			aquifer.ID = valueText;
			// Updates both maps and the list text before profileSettingKey moves on, because
			// RenameListItem needs the old ID as its key.
			RenameListItem(lstAquifer, profileSettingKey, valueText, currentToOriginal, originalToCurrent);
			profileSettingKey = valueText;
		}
		else
		{
			aquifer.Data[column] = valueText;
		}
		e.GetProperty().SetValue(valueText);
		isModified = true;
	}

	/// <summary>
	/// If propGrid.Tag holds no aquifer, the event value is left untouched. Column 0 reads the ID
	/// and every other column reads Data at its own index.
	/// </summary>
	private void GetPropertyValue(object sender, PropertyEventArgs e)
	{
		if (!(propGrid.Tag is PCSWMM.TAquifer tAquifer))
		{
			return;
		}
		int column = 0;
		while (column < EditorColumns().Length && !(EditorColumns()[column].Caption == e.GetProperty().GetCaption()))
		{
			column++;
		}
		if (column < EditorColumns().Length)
		{
			if (column == 0)
			{
				e.SetValue(tAquifer.ID);
			}
			else
			{
				e.SetValue(tAquifer.Data[column]);
			}
		}
	}

	/// <summary>
	/// Publishes the aquifer in AppContext.CurrentAquifer, then rebuilds the bag: the name as a
	/// string, button-style columns with ButtonEditor2, and every other column as a double. Each
	/// description gets the unit label for the project's unit system appended.
	/// </summary>
	private void BuildProperties(PCSWMM.TAquifer aquifer)
	{
		AppContext.CurrentAquifer = aquifer;
		aquiferProperties.Properties.Clear();
		string category = Localizer2.GetLocalizedString("477");
		CustomPropertyItem value = new CustomPropertyItem(EditorColumns()[0].Caption, typeof(string), category, ColumnDescriptions()[0], aquifer.ID, false);
		aquiferProperties.Properties.Add(value);
		for (int i = 1; i < EditorColumns().Length; i++)
		{
			FieldCatalog.FieldDefinition column = EditorColumns()[i];
			string caption = EditorColumns()[i].Caption;
			string description = ColumnDescriptions()[i] + UnitLabels()[i, (int)formMain.GetProject().UnitSystem];
			if (column.EditStyle == FieldCatalog.TEditStyle.esButton)
			{
				Type type = typeof(ButtonEditor2);
				value = new CustomPropertyItem(caption, column.FieldName, typeof(string), category, description, aquifer.Data[i], false, null, type, (int)column.EditStyle, i);
			}
			else
			{
				value = new CustomPropertyItem(caption, typeof(double), category, description, aquifer.Data[i], false);
			}
			aquiferProperties.Properties.Add(value);
		}
		aquiferProperties.NotifyChanged();
	}

	/// <summary>
	/// The order matters. Removed aquifers are confirmed first, so Cancel aborts before anything
	/// changes. Renames are then carried into the project's groundwater data, and only after that
	/// is the list saved. The form is disabled during the work and enabled again before it closes
	/// (Mono doesn't close a disabled form).
	/// </summary>
	private void btnOK_Click(object sender, EventArgs e)
	{
		try
		{
			Enabled = false;
			if (isModified)
			{
				if (!ConfirmRemovedAquifers())
				{
					return;
				}
				ApplyRenames();
				SaveAquifers(lstAquifer, 28);
				// Attribute views are refreshed only when layer index 0 is the selected one.
				if (formMain.GetSelectedLayerIndex() == 0)
				{
					formMain.RefreshAttributesAsync();
				}
			}
			// Runs whether or not anything changed, and also records which list row was selected.
			formMain.ApplyStableStateAt(28);
			formMain.GetProject().CurrentItem[28] = lstAquifer.SelectedIndex;
			Enabled = true;
			Close();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			if (!IsDisposed)
			{
				Enabled = true;
			}
		}
	}

	/// <summary>
	/// Replaces the project list wholesale with the list box's tagged objects in list order. If an
	/// ID occurs twice, only the first occurrence is added. The project state is then updated and
	/// the status refreshed.
	/// </summary>
	public static void SaveAquifers(NListBox listBox, int listIndex)
	{
		TBaseProject tBaseProject = AppContext.MainForm.GetActiveProject();
		tBaseProject.Lists[listIndex].Clear();
		for (int i = 0; i < listBox.Items.Count; i++)
		{
			PCSWMM.TObject tObject = (PCSWMM.TObject)listBox.Items[i].Tag;
			if (!tBaseProject.Lists[listIndex].ContainsKey(tObject.ID))
			{
				tBaseProject.Lists[listIndex].Add(tObject.ID, tObject);
			}
		}
		tBaseProject.UpdateState(false);
		AppContext.MainForm.RefreshStatusSafe(true);
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	private void btnAdd_Click(object sender, EventArgs e)
	{
		// Adding is refused when the project is read-only or locked; the permission object shows
		// the message.
		if (!formMain.GetEditPermission().IsReadOnly() && !formMain.GetEditPermission().IsLocked())
		{
			AddAquifer();
			FocusPropertyGrid(propGrid);
		}
		else
		{
			formMain.GetEditPermission().ShowDeniedMessage();
		}
	}

	/// <summary>
	/// Resynchronises the grid after deletion. isModified is set whether or not deletion was
	/// permitted.
	/// </summary>
	private void btnDel_Click(object sender, EventArgs e)
	{
		DeleteSelectedAquifers(lstAquifer, originalToCurrent, currentToOriginal);
		lstAquifer_MouseUp(null, null);
		isModified = true;
	}

	/// <summary>
	/// Disabling also detaches the bag, so the grid shows no stale values while zero or several
	/// aquifers are selected.
	/// </summary>
	private void EnablePropertyGrid(bool enabled)
	{
		propGrid.Enabled = enabled;
		if (enabled)
		{
			propGrid.SelectedObject = aquiferProperties;
		}
		else
		{
			propGrid.SelectedObject = null;
		}
	}

	/// <summary>
	/// Only a single selection loads the grid. It also stores the index in CurrentItem[28] before
	/// OK is pressed, while no selection or a multiple selection disables the grid.
	/// </summary>
	private void lstAquifer_MouseUp(object sender, MouseEventArgs e)
	{
		if (lstAquifer.SelectedItems.Count <= 1 && lstAquifer.SelectedItems.Count != 0)
		{
			if (lstAquifer.SelectedItems.Count == 1)
			{
				EnablePropertyGrid(true);
				formMain.GetProject().CurrentItem[28] = lstAquifer.SelectedIndex;
				if (lstAquifer.SelectedIndex >= 0)
				{
					PCSWMM.TAquifer tAquifer = (PCSWMM.TAquifer)lstAquifer.Items[lstAquifer.SelectedIndex].Tag;
					ShowAquifer(tAquifer);
					btnDel.Enabled = true;
				}
				else
				{
					propGrid.SelectedObject = null;
				}
				Refresh();
			}
		}
		else
		{
			EnablePropertyGrid(false);
			lstAquifer.Refresh();
		}
	}

	private void lstAquifer_KeyUp(object sender, KeyEventArgs e)
	{
		// The equality test needs Control alone, so Ctrl+Shift+A does not select everything.
		bool ctrlDown = Control.ModifierKeys == Keys.Control;
		if (e.KeyCode == Keys.A & ctrlDown)
		{
			lstAquifer.SelectAll();
		}
		else if (e.KeyCode == Keys.Delete)
		{
			btnDel_Click(btnDel, null);
		}
		lstAquifer_MouseUp(lstAquifer, null);
	}

	/// <summary>
	/// True when any subcatchment in list 3 has groundwater and names the aquifer in GWData[0],
	/// compared through AppHelpers.EqualsIgnoreCaseTrimmed. A null project or aquifer gives false.
	/// </summary>
	public static bool IsAquiferInUse(TProject project, PCSWMM.TAquifer aquifer)
	{
		if (project != null && aquifer != null)
		{
			foreach (KeyValuePair<string, PCSWMM.TObject> item in project.Lists[3])
			{
				PCSWMM.TSubcatch tSubcatch = (PCSWMM.TSubcatch)item.Value;
				if (tSubcatch.HasGroundWater && AppHelpers.EqualsIgnoreCaseTrimmed(tSubcatch.GWData[0], aquifer.ID))
				{
					return true;
				}
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Numbers only the columns whose IsEditable is true, so the indexes run without gaps. For
	/// example, if column 0 is not editable and column 1 is, column 1 gets 0. Caption lookup
	/// ignores case.
	/// </summary>
	public static Dictionary<string, int> GetEditableColumnIndexes()
	{
		int editableIndex = 0;
		Dictionary<string, int> indexes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		for (int i = 0; i < EditorColumns().Length; i++)
		{
			if (EditorColumns()[i].IsEditable)
			{
				indexes.Add(EditorColumns()[i].Caption, editableIndex);
				editableIndex++;
			}
		}
		return indexes;
	}

	/// <summary>
	/// Returns false only when the user cancels. On Yes, subcatchments using a removed aquifer lose
	/// groundwater, their aquifer name is cleared and their map GrndWater attribute becomes NO. On
	/// No they are left as they are. Both answers let the save continue.
	/// </summary>
	private bool ConfirmRemovedAquifers()
	{
		string message;
		bool detach = true;
		Dictionary<string, int> removedIds = FindRemovedIds(28, originalToCurrent, out var removedId);
		if (removedIds.Count == 0)
		{
			return true;
		}
		// One removed ID gives a message naming it; several give a message with their count.
		message = ((removedIds.Count != 1) ? string.Format(Localizer2.GetLocalizedString("7877"), removedIds.Count, Localizer2.GetLocalizedString("272").ToLower()) : string.Format(Localizer2.GetLocalizedString("3719"), (object)removedId));
		message += Localizer2.GetLocalizedString("3720");
		PCSWMM.Utility.DlgResult dlgResult = FormMessage.ShowTextWithKindCaption(message, ConfirmCaption(), MessageButtons.YesNoCancel, MessageBoxIcon.Question);
		switch (dlgResult)
		{
		case PCSWMM.Utility.DlgResult.No:
			detach = false;
			break;
		case PCSWMM.Utility.DlgResult.Cancel:
			return false;
		}
		if (detach)
		{
			try
			{
				AppHelpers.ShowWaitCursor();
				int detachedCount = 0;
				formMain.SetProgressBar(Localizer2.GetLocalizedString("3721"), formMain.GetProject().Lists[3].Count);
				int num2 = 0;
				int processed = 0;
				int sinceStep = num2;
				// The progress bar steps about 100 times overall. For example, 250 catchments give
				// progressStep = 2, so the bar steps every third catchment. Lists under 100 catchments
				// step on every second one.
				int progressStep = formMain.GetProject().Lists[3].Count / 100;
				if (progressStep < 1)
				{
					progressStep = 1;
				}
				List<PCSWMM.LyrProp.TField> fields = LayerFieldConfig.GetFieldsByAttribute((TGIS_LayerVector)formMain.GisViewer.Get(AppConstants.ObjectTypeNames[0]), "GrndWater");
				foreach (KeyValuePair<string, PCSWMM.TObject> item in formMain.GetProject().Lists[3])
				{
					processed++;
					sinceStep++;
					if (sinceStep > progressStep)
					{
						sinceStep = 0;
						formMain.Step(processed);
					}
					PCSWMM.TSubcatch tSubcatch = (PCSWMM.TSubcatch)item.Value;
					// removedIds ignores case, so a subcatchment's aquifer name matches in any
					// letter case.
					if (tSubcatch.HasGroundWater && removedIds.ContainsKey(tSubcatch.GWData[0]))
					{
						detachedCount++;
						tSubcatch.HasGroundWater = false;
						tSubcatch.GWData[0] = string.Empty;
						TGIS_Shape shape = formMain.ShapeIndex.FindShape(tSubcatch.ID);
						formMain.SetShapeAttribute(shape, "GrndWater", "NO", false, fields, false);
					}
				}
				formMain.CloseBar();
				FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("6931"), detachedCount), ConfirmCaption(), MessageBoxIcon.Asterisk);
				return true;
			}
			catch (Exception ex)
			{
				AppHelpers.ShowErrorDialog(ex, null);
				// A failure part way through is reported but still returns true, so renames and
				// the save go ahead after some subcatchments may already be detached.
				return true;
			}
			finally
			{
				AppHelpers.ResetCursor();
			}
		}
		return true;
	}

	/// <summary>
	/// Passes old then new name to RenameGroundwaterData for each aquifer whose current ID differs
	/// from its ID at load.
	/// </summary>
	private void ApplyRenames()
	{
		foreach (KeyValuePair<string, string> item in currentToOriginal)
		{
			if (item.Key != item.Value)
			{
				formMain.GetProject().RenameGroundwaterData(item.Value, item.Key);
			}
		}
	}

	/// <summary>
	/// Appends 1, 2 and so on until the name is in neither map. With the default maps that ignore
	/// case, if "Aquifer" and "aquifer1" exist, the result is "Aquifer2". Checking originalIds too
	/// keeps a name that was renamed away from being reused.
	/// </summary>
	internal static string MakeUniqueId(string baseId, Dictionary<string, string> currentIds, Dictionary<string, string> originalIds)
	{
		if (!currentIds.ContainsKey(baseId) && !originalIds.ContainsKey(baseId))
		{
			return baseId;
		}
		string key;
		int suffix = 0;
		do
		{
			suffix++;
			key = baseId + suffix;
		}
		while (currentIds.ContainsKey(key) || originalIds.ContainsKey(key));
		return key;
	}

	/// <summary>
	/// A free baseId is returned unchanged. Otherwise "X" becomes "X-Copy" without further checks,
	/// "X-Copy" goes to MakeUniqueId and gives "X-Copy1" or higher, and "X-Copy3" is cut back to
	/// "X" before "-Copy" is numbered the same way. A name that begins with "-Copy" fails the
	/// copyIndex &gt; 0 test and just gets "-Copy" appended.
	/// </summary>
	internal static string MakeCopyId(string baseId, Dictionary<string, string> currentIds, Dictionary<string, string> originalIds)
	{
		if (!currentIds.ContainsKey(baseId) && !originalIds.ContainsKey(baseId))
		{
			return baseId;
		}
		string copyId = baseId + "-Copy";
		if (baseId != null)
		{
			if (baseId.EndsWith("-Copy", StringComparison.InvariantCultureIgnoreCase))
			{
				copyId = MakeUniqueId(baseId, currentIds, originalIds);
				return copyId;
			}
			Regex regex = new Regex("-Copy\\d*$", RegexOptions.IgnoreCase);
			if (regex.IsMatch(baseId))
			{
				int copyIndex = baseId.LastIndexOf("-Copy", StringComparison.InvariantCultureIgnoreCase);
				if (copyIndex > 0)
				{
					copyId = MakeUniqueId(baseId.Substring(0, copyIndex).Trim() + "-Copy", currentIds, originalIds);
				}
			}
		}
		return copyId;
	}

	/// <summary>
	/// Fills the list with copies of each object in the given project list, so edits touch the
	/// project only when SaveAquifers runs. Both output maps start with every ID mapped to itself
	/// and ignore case. When there is no active project the maps are empty and the list box is left
	/// as it was.
	/// </summary>
	internal static void LoadAquiferList(ThemedListBox listBox, int listIndex, string selectId, out Dictionary<string, string> originalIds, out Dictionary<string, string> currentIds)
	{
		TBaseProject tBaseProject = AppContext.MainForm.GetActiveProject();
		List<PCSWMM.TObject> copies = new List<PCSWMM.TObject>();
		originalIds = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		currentIds = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		if (tBaseProject == null)
		{
			return;
		}
		foreach (PCSWMM.TObject value in tBaseProject.Lists[listIndex].Values)
		{
			PCSWMM.TObject tObject = value.Copy();
			copies.Add(tObject);
			currentIds.Add(tObject.ID, tObject.ID);
			originalIds.Add(tObject.ID, tObject.ID);
		}
		listBox.Items.Clear();
		if (copies.Count > 0)
		{
			List<NListBoxItem> items = new List<NListBoxItem>();
			foreach (PCSWMM.TObject item in copies)
			{
				NListBoxItem nListBoxItem = new NListBoxItem(item.ID);
				nListBoxItem.Tag = item;
				items.Add(nListBoxItem);
			}
			listBox.AddItems(items.ToArray());
		}
		copies.Clear();
		// Clamps the remembered index: a negative value with items present becomes 0, and a value
		// of 5 with three items becomes 2. An empty list gives -1, which selects nothing.
		if (tBaseProject.CurrentItem[listIndex] < 0 && tBaseProject.Lists[listIndex].Count > 0)
		{
			tBaseProject.CurrentItem[listIndex] = 0;
		}
		if (tBaseProject.CurrentItem[listIndex] >= tBaseProject.Lists[listIndex].Count)
		{
			tBaseProject.CurrentItem[listIndex] = tBaseProject.Lists[listIndex].Count - 1;
		}
		if (!string.IsNullOrEmpty(selectId))
		{
			AppHelpers.SelectListBoxItem(listBox, selectId, tBaseProject.CurrentItem[listIndex]);
		}
		else
		{
			listBox.SelectedIndex = tBaseProject.CurrentItem[listIndex];
		}
	}

	/// <summary>
	/// Same loading and index clamping as LoadAquiferList, but IDs are registered with nameMapping,
	/// which is reset even when there is no active project.
	/// </summary>
	internal static void LoadAquiferListWithTracker(ThemedListBox listBox, int listIndex, string selectId, NameMapping nameMapping)
	{
		TBaseProject tBaseProject = AppContext.MainForm.GetActiveProject();
		List<PCSWMM.TObject> copies = new List<PCSWMM.TObject>();
		nameMapping.Reset();
		if (tBaseProject == null)
		{
			return;
		}
		foreach (PCSWMM.TObject value in tBaseProject.Lists[listIndex].Values)
		{
			PCSWMM.TObject tObject = value.Copy();
			copies.Add(tObject);
			nameMapping.Register(tObject.ID);
		}
		listBox.Items.Clear();
		if (copies.Count > 0)
		{
			List<NListBoxItem> items = new List<NListBoxItem>();
			foreach (PCSWMM.TObject item in copies)
			{
				NListBoxItem nListBoxItem = new NListBoxItem(item.ID);
				nListBoxItem.Tag = item;
				items.Add(nListBoxItem);
			}
			listBox.AddItems(items.ToArray());
		}
		copies.Clear();
		if (tBaseProject.CurrentItem[listIndex] < 0 && tBaseProject.Lists[listIndex].Count > 0)
		{
			tBaseProject.CurrentItem[listIndex] = 0;
		}
		if (tBaseProject.CurrentItem[listIndex] >= tBaseProject.Lists[listIndex].Count)
		{
			tBaseProject.CurrentItem[listIndex] = tBaseProject.Lists[listIndex].Count - 1;
		}
		if (!string.IsNullOrEmpty(selectId))
		{
			AppHelpers.SelectListBoxItem(listBox, selectId, tBaseProject.CurrentItem[listIndex]);
		}
		else
		{
			listBox.SelectedIndex = tBaseProject.CurrentItem[listIndex];
		}
	}

	/// <summary>
	/// Appends the item and makes it the only selection.
	/// </summary>
	internal static void AddListItem(ThemedListBox listBox, object tag, string text)
	{
		NListBoxItem nListBoxItem = new NListBoxItem(text);
		nListBoxItem.Tag = tag;
		listBox.Items.Add(nListBoxItem);
		listBox.ClearSelected();
		listBox.SelectedIndex = listBox.Items.Count - 1;
	}

	/// <summary>
	/// Moves the current key from oldId to newId while keeping its original ID, and points the
	/// original's entry at newId. The text change then applies only to the first item whose text
	/// equals oldId exactly, in letter case too.
	/// </summary>
	internal static void RenameListItem(NListBox listBox, string oldId, string newId, Dictionary<string, string> currentIds, Dictionary<string, string> originalIds)
	{
		if (currentIds.ContainsKey(oldId))
		{
			currentIds.TryGetValue(oldId, out var value);
			if (originalIds.ContainsKey(value))
			{
				originalIds[value] = newId;
				currentIds.Remove(oldId);
				currentIds.Add(newId, value);
			}
		}
		for (int i = 0; i < listBox.Items.Count; i++)
		{
			NListBoxItem nListBoxItem = listBox.Items[i];
			if (nListBoxItem.Text == oldId)
			{
				nListBoxItem.Text = newId;
				listBox.Refresh();
				break;
			}
		}
	}

	internal static void RenameListItemWithTracker(NListBox listBox, string oldId, string newId, NameMapping nameMapping)
	{
		nameMapping.Rename(oldId, newId);
		for (int i = 0; i < listBox.Items.Count; i++)
		{
			NListBoxItem nListBoxItem = listBox.Items[i];
			if (nListBoxItem.Text == oldId)
			{
				nListBoxItem.Text = newId;
				listBox.Refresh();
				break;
			}
		}
	}

	/// <summary>
	/// Synthesises a left press and release at the item's centre on screen, so selection goes
	/// through the list's normal mouse handling, including lstAquifer_MouseUp for this form's list.
	/// Items are matched by exact text.
	/// </summary>
	public static void SelectListItem(NListBox listBox, string id)
	{
		for (int i = 0; i < listBox.Items.Count; i++)
		{
			if (listBox.Items[i].Text == id)
			{
				Rectangle itemRectangle = listBox.GetItemRectangle(i);
				Point point = new Point(itemRectangle.X + itemRectangle.Width / 2, itemRectangle.Y + itemRectangle.Height / 2);
				point = listBox.PointToScreen(point);
				uint dx = (uint)point.X;
				uint dy = (uint)point.Y;
				NativeMethods.mouse_event(32770u, dx, dy, 0u, IntPtr.Zero);
				NativeMethods.mouse_event(32772u, dx, dy, 0u, IntPtr.Zero);
				listBox.Focus();
				break;
			}
		}
	}

	/// <summary>
	/// Walks from the selected grid item up to the root and selects the first item of the first
	/// category before sending Tab. Any failure, such as no selected item, is ignored.
	/// </summary>
	internal static void FocusPropertyGrid(PropertyGrid propertyGrid)
	{
		try
		{
			propertyGrid.Enabled = true;
			propertyGrid.Focus();
			propertyGrid.SelectedGridItem.Parent.Parent.GridItems[0].GridItems[0].Select();
			SendKeys.Send("{TAB}");
		}
		catch
		{
		}
	}

	/// <summary>
	/// Sorts the selected indexes in descending order first so each RemoveAt leaves the lower
	/// indexes valid; for example, {1, 4} becomes {4, 1}. Each removed aquifer's current ID leaves
	/// currentIds and its original ID leaves originalIds.
	/// </summary>
	internal static void DeleteSelectedAquifers(NListBox listBox, Dictionary<string, string> originalIds, Dictionary<string, string> currentIds)
	{
		if (!AppContext.MainForm.GetEditPermission().IsReadOnly() && !AppContext.MainForm.GetEditPermission().IsLocked())
		{
			int[] selected = GetSelectedIndices(listBox);
			if (selected != null)
			{
				for (int i = 0; i < selected.Length - 1; i++)
				{
					for (int j = i + 1; j < selected.Length; j++)
					{
						if (selected[i] < selected[j])
						{
							int swap = selected[i];
							selected[i] = selected[j];
							selected[j] = swap;
						}
					}
				}
				for (int k = 0; k < selected.Length; k++)
				{
					PCSWMM.TObject tObject = (PCSWMM.TObject)listBox.Items[selected[k]].Tag;
					listBox.Items.RemoveAt(selected[k]);
					if (currentIds != null && currentIds.ContainsKey(tObject.ID))
					{
						currentIds.TryGetValue(tObject.ID, out var value);
						currentIds.Remove(tObject.ID);
						if (originalIds.ContainsKey(value))
						{
							originalIds.Remove(value);
						}
					}
				}
				// selected[0] is the highest removed index. With five items, removing 1 and 4
				// leaves three, so 4 is clamped to 2. Removing all items gives -1.
				int nextSelection = selected[0];
				if (nextSelection >= listBox.Items.Count)
				{
					nextSelection = listBox.Items.Count - 1;
				}
				listBox.SelectedIndex = nextSelection;
				listBox.Focus();
			}
		}
		else
		{
			AppContext.MainForm.GetEditPermission().ShowDeniedMessage();
		}
	}

	/// <summary>
	/// Same descending removal as DeleteSelectedAquifers, but each removed ID is unregistered from
	/// nameMapping instead of the two maps.
	/// </summary>
	internal static void DeleteSelectedWithTracker(NListBox listBox, NameMapping nameMapping)
	{
		if (!AppContext.MainForm.GetEditPermission().IsReadOnly() && !AppContext.MainForm.GetEditPermission().IsLocked())
		{
			int[] selected = GetSelectedIndices(listBox);
			if (selected != null)
			{
				for (int i = 0; i < selected.Length - 1; i++)
				{
					for (int j = i + 1; j < selected.Length; j++)
					{
						if (selected[i] < selected[j])
						{
							int swap = selected[i];
							selected[i] = selected[j];
							selected[j] = swap;
						}
					}
				}
				for (int k = 0; k < selected.Length; k++)
				{
					PCSWMM.TObject tObject = (PCSWMM.TObject)listBox.Items[selected[k]].Tag;
					listBox.Items.RemoveAt(selected[k]);
					nameMapping.Unregister(tObject.ID);
				}
				int nextSelection = selected[0];
				if (nextSelection >= listBox.Items.Count)
				{
					nextSelection = listBox.Items.Count - 1;
				}
				listBox.SelectedIndex = nextSelection;
				listBox.Focus();
			}
		}
		else
		{
			AppContext.MainForm.GetEditPermission().ShowDeniedMessage();
		}
	}

	/// <summary>
	/// Returns a copy of the selected indexes in the order the list reports them, or null when
	/// nothing is selected.
	/// </summary>
	internal static int[] GetSelectedIndices(NListBox listBox)
	{
		if (listBox.SelectedIndices != null && listBox.SelectedIndices.Count != 0)
		{
			int[] indices = new int[listBox.SelectedIndices.Count];
			for (int i = 0; i < listBox.SelectedIndices.Count; i++)
			{
				indices[i] = listBox.SelectedIndices[i];
			}
			return indices;
		}
		return null;
	}

	/// <summary>
	/// Returns the project IDs that no longer exist in the edit, and reports the last one found.
	/// Keys found in kept or pending are still present, and a key whose current name is pending was
	/// renamed. Example: project A and B; rename A to C and delete B. A goes to pending under C, so
	/// A is treated as renamed, while B has no map entry and is returned as removed.
	/// </summary>
	internal static Dictionary<string, int> FindRemovedIds(int listIndex, Dictionary<string, string> originalIds, out string lastRemovedId)
	{
		lastRemovedId = string.Empty;
		Dictionary<string, int> removed = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		Dictionary<string, string> pending = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		Dictionary<string, string> kept = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		TBaseProject tBaseProject = AppContext.MainForm.GetActiveProject();
		if (tBaseProject == null)
		{
			return removed;
		}
		foreach (KeyValuePair<string, string> item in originalIds)
		{
			if (item.Key == item.Value)
			{
				kept.Add(item.Key, item.Value);
			}
			else if (tBaseProject.Lists[listIndex].ContainsKey(item.Value))
			{
				kept.Add(item.Value, item.Value);
			}
			else
			{
				pending.Add(item.Value, item.Key);
			}
		}
		foreach (string key in tBaseProject.Lists[listIndex].Keys)
		{
			if (kept.ContainsKey(key) || pending.ContainsKey(key))
			{
				continue;
			}
			if (originalIds.ContainsKey(key))
			{
				originalIds.TryGetValue(key, out var value);
				// The original was renamed to a name that is already present, so the original ID
				// itself counts as removed.
				if (kept.ContainsKey(value))
				{
					lastRemovedId = key;
					removed.Add(key, 0);
					continue;
				}
				if (pending.ContainsKey(value))
				{
					pending.Remove(value);
					continue;
				}
			}
			lastRemovedId = key;
			removed.Add(key, 0);
		}
		return removed;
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
	/// Designer layout. MultiExtended selection is what enables the map-driven selection in
	/// FormAquifer_Shown, and Enter and Esc trigger OK and Cancel.
	/// </summary>
	private void InitializeComponent()
	{
		btnOK = new Nevron.UI.WinForm.Controls.NButton();
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		lstAquifer = new ThemedListBox();
		btnDel = new Nevron.UI.WinForm.Controls.NButton();
		btnAdd = new Nevron.UI.WinForm.Controls.NButton();
		lblList = new System.Windows.Forms.Label();
		lblProperty = new System.Windows.Forms.Label();
		propGrid = new ExtendedPropertyGrid();
		SuspendLayout();
		btnOK.Location = new System.Drawing.Point(241, 422);
		btnOK.Name = "btnOK";
		btnOK.Size = new System.Drawing.Size(75, 23);
		btnOK.TabIndex = 4;
		btnOK.Text = "&OK";
		btnOK.Click += new System.EventHandler(btnOK_Click);
		btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnCancel.Location = new System.Drawing.Point(322, 422);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(75, 23);
		btnCancel.TabIndex = 5;
		btnCancel.Text = "&Cancel";
		btnCancel.Click += new System.EventHandler(btnCancel_Click);
		lstAquifer.CheckBoxDataMember = "";
		lstAquifer.Location = new System.Drawing.Point(12, 26);
		lstAquifer.Name = "lstAquifer";
		lstAquifer.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
		lstAquifer.Size = new System.Drawing.Size(153, 384);
		lstAquifer.TabIndex = 0;
		lstAquifer.KeyUp += new System.Windows.Forms.KeyEventHandler(lstAquifer_KeyUp);
		lstAquifer.MouseUp += new System.Windows.Forms.MouseEventHandler(lstAquifer_MouseUp);
		btnDel.Location = new System.Drawing.Point(90, 422);
		btnDel.Name = "btnDel";
		btnDel.Size = new System.Drawing.Size(75, 23);
		btnDel.TabIndex = 2;
		btnDel.Text = "&Del";
		btnDel.Click += new System.EventHandler(btnDel_Click);
		btnAdd.Location = new System.Drawing.Point(12, 422);
		btnAdd.Name = "btnAdd";
		btnAdd.Size = new System.Drawing.Size(75, 23);
		btnAdd.TabIndex = 1;
		btnAdd.Text = "&Add";
		btnAdd.Click += new System.EventHandler(btnAdd_Click);
		lblList.AutoSize = true;
		lblList.Location = new System.Drawing.Point(9, LabelTop);
		lblList.Name = "lblList";
		lblList.Size = new System.Drawing.Size(48, LabelHeight);
		lblList.TabIndex = 27;
		lblList.Text = "Aquifers:";
		lblProperty.AutoSize = true;
		lblProperty.Location = new System.Drawing.Point(177, LabelTop);
		lblProperty.Name = "lblProperty";
		lblProperty.Size = new System.Drawing.Size(57, LabelHeight);
		lblProperty.TabIndex = 30;
		lblProperty.Text = "Properties:";
		propGrid.CategoryForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
		propGrid.LineColor = System.Drawing.Color.FromArgb(230, 230, 230);
		propGrid.Location = new System.Drawing.Point(180, 26);
		propGrid.Name = "propGrid";
		propGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
		propGrid.Size = new System.Drawing.Size(217, 384);
		propGrid.TabIndex = 3;
		propGrid.ToolbarVisible = false;
		propGrid.ViewBackColor = System.Drawing.Color.FromArgb(230, 230, 230);
		base.AcceptButton = btnOK;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = btnCancel;
		base.ClientSize = new System.Drawing.Size(409, 457);
		Controls.Add(lblProperty);
		Controls.Add(lstAquifer);
		Controls.Add(btnDel);
		Controls.Add(btnAdd);
		Controls.Add(lblList);
		Controls.Add(propGrid);
		Controls.Add(btnCancel);
		Controls.Add(btnOK);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormAquifer";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		Text = "Aquifer Editor";
		FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormAquifer_FormClosing);
		Load += new System.EventHandler(FormAquifer_Load);
		ResumeLayout(false);
		PerformLayout();
	}
}
