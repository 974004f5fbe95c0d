/*
 * Edits a project's pollutant list in a dialog. The list box holds one item per pollutant, with
 * the pollutant object in the item's Tag. The property grid shows the selected pollutant through
 * one shared CustomProperty, whose get and set handlers read and write the object stored in
 * propGrid.Tag. Two maps pair each current ID with the ID it was loaded under, so additions,
 * renames and deletions stay tracked until OK. On OK, if anything changed, the code checks field
 * keys, confirms removals, applies renames, saves list category 26, and rebuilds field
 * definitions, parameter lists and layer properties; Cancel only closes.
 */
using System;
using Nevron.UI.WinForm.Controls;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PCSWMM;
using Utility = PCSWMM.Utility;

public class FormPollutant : HelpAwareForm
{
	/// <summary>
	/// Prefix handed to MakeUniqueId when a new pollutant needs an ID.
	/// </summary>
	internal const string PollutantIdPrefix = "Pollut";

	public const int DefaultTabIndex = 7;

	/// <summary>
	/// One property set reused for every selection; BuildProperties clears and refills its rows.
	/// </summary>
	private CustomProperty pollutantProperties;

	/// <summary>
	/// Last accepted ID of the shown pollutant. A rejected rename restores it, and a successful
	/// rename moves it to the new ID.
	/// </summary>
	private string originalId;

	/// <summary>
	/// Passed to LoadAquiferList when the dialog is shown.
	/// </summary>
	internal string currentId;

	private FormMain formMain;

	/// <summary>
	/// Only when this is true does OK validate, apply and save anything.
	/// </summary>
	private bool isModified;

	/// <summary>
	/// Both maps are filled by LoadAquiferList and updated by add, rename and delete.
	/// </summary>
	private Dictionary<string, string> originalToCurrent;

	private Dictionary<string, string> currentToOriginal;

	private IContainer components;

	private NButton btnOK;

	private NButton btnCancel;

	private ExtendedPropertyGrid propGrid;

	private ThemedListBox lstPollutant;

	private NButton btnDel;

	private NButton btnAdd;

	private Label lblList;

	private Label lblProperty;

	/// <summary>
	/// Hooks the grid's get/set events before any pollutant is selected. At this point propGrid.Tag
	/// is still null, which OnGetPropertyValue checks for.
	/// </summary>
	public FormPollutant(FormMain owner)
	{
		HelpTopic = 143;
		InitializeComponent();
		btnOK.Text = Localizer2.GetLocalizedString("4");
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		btnDel.Text = Localizer2.GetLocalizedString("3712");
		btnAdd.Text = Localizer2.GetLocalizedString("1162");
		lblList.Text = Localizer2.GetLocalizedString("289") + AppConstants.ColonSeparator();
		lblProperty.Text = Localizer2.GetLocalizedString("2716") + AppConstants.ColonSeparator();
		Text = Localizer2.GetLocalizedString("4241");
		isModified = false;
		base.Owner = owner;
		formMain = owner;
		FormMain.ApplyButtonTheme(this);
		pollutantProperties = new CustomProperty();
		pollutantProperties.GetValue += OnGetPropertyValue;
		pollutantProperties.SetValue += OnSetPropertyValue;
		propGrid.SelectedObject = pollutantProperties;
		AppHelpers.SetButtonTooltip(this.btnAdd, Localizer2.GetLocalizedString("4246"));
		AppHelpers.SetButtonTooltip(this.btnDel, Localizer2.GetLocalizedString("4247"));
		AppHelpers.SetButtonTooltip(this.btnOK, Localizer2.GetLocalizedString("3717"));
		AppHelpers.SetButtonTooltip(this.btnCancel, Localizer2.GetLocalizedString("3718"));
	}

	private void FormPollutant_Load(object sender, EventArgs e)
	{
		BackColor = NUIManager.Palette.Control;
		propGrid.BackColor = NUIManager.Palette.Control;
		AppHelpers.SetDocCommentLines(propGrid, 4);
		NUIManager.ApplyPalette(this);
		base.ActiveControl = propGrid;
		// With IntegralHeight off, the list keeps the grid's exact height instead of snapping to
		// whole rows; the client area then ends 12 pixels past the Cancel button.
		lstPollutant.IntegralHeight = false;
		lstPollutant.Height = propGrid.Height;
		ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);
	}

	private void FormPollutant_Shown(object sender, EventArgs e)
	{
		try
		{
			Refresh();
			if (AppHelpers.IsDefaultColorScheme())
			{
				propGrid.LineColor = Color.LightGray;
			}
			// Loads category 26 into the list and fills both ID maps. The MouseUp call then shows
			// whatever item is selected.
			FormAquifer.LoadAquiferList(lstPollutant, 26, currentId, out originalToCurrent, out currentToOriginal);
			lstPollutant_MouseUp(lstPollutant, null);
			base.ActiveControl = lstPollutant;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void FormPollutant_FormClosed(object sender, FormClosedEventArgs e)
	{
		base.Owner = null;
	}

	/// <summary>
	/// Resets both IDs to the pollutant's ID and parks the object in propGrid.Tag, where the
	/// get/set handlers find it.
	/// </summary>
	private void ShowPollutant(TPollutant pollutant)
	{
		originalId = pollutant.ID;
		currentId = pollutant.ID;
		propGrid.Tag = pollutant;
		BuildProperties(pollutant);
		propGrid.SelectedObject = pollutantProperties;
	}

	/// <summary>
	/// Row 0 is the ID. It is rejected when blank, when it holds separator characters, or when it
	/// duplicates another current ID. Each rejection puts originalId back and reselects that list
	/// entry. Re-entering the unchanged ID passes the duplicate test.
	/// </summary>
	private void OnSetPropertyValue(object sender, PropertyEventArgs e)
	{
		string newValue = e.GetChangedValue().ToString();
		if (newValue != null)
		{
			newValue = newValue.Trim();
		}
		TPollutant pollutant = (TPollutant)propGrid.Tag;
		if (e.GetPropertyItem().GetRowIndex() == 0)
		{
			if (string.IsNullOrEmpty(newValue))
			{
				e.SetChangedValue(originalId);
				propGrid.Refresh();
				FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4242"), Text, MessageBoxIcon.Hand);
				FormAquifer.SelectListItem(lstPollutant, originalId);
				return;
			}
			if (AppHelpers.ContainsSeparatorChars(newValue))
			{
				e.SetChangedValue(originalId);
				propGrid.Refresh();
				AppHelpers.ShowFailureMessage();
				FormAquifer.SelectListItem(lstPollutant, originalId);
				return;
			}
			if (newValue != originalId && currentToOriginal.ContainsKey(newValue))
			{
				e.SetChangedValue(originalId);
				propGrid.Refresh();
				FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4243"), Text, MessageBoxIcon.Hand);
				FormAquifer.SelectListItem(lstPollutant, originalId);
				return;
			}
			pollutant.ID = newValue;
			// Both maps are passed along so they follow the new ID.
			FormAquifer.RenameListItem(lstPollutant, originalId, newValue, currentToOriginal, originalToCurrent);
			originalId = newValue;
		}
		else
		{
			// Row index equals field index (see BuildProperties), so row n writes Data[n].
			pollutant.Data[e.GetPropertyItem().GetRowIndex()] = newValue;
		}
		e.GetPropertyItem().SetCurrentValue(newValue);
		isModified = true;
	}

	/// <summary>
	/// For combo rows (edit style 3 or 4), the choice list is published in AppContext.string_0
	/// before the value is returned. Row 1 gets the yes/no values, row 8 the unit values, and any
	/// other combo row gets null.
	/// </summary>
	private void OnGetPropertyValue(object sender, PropertyEventArgs e)
	{
		string[] choices = null;
		TPollutant pollutant = (TPollutant)propGrid.Tag;
		if (pollutant != null)
		{
			if (e.GetPropertyItem().GetEditStyle() == 3 || e.GetPropertyItem().GetEditStyle() == 4)
			{
				if (e.GetPropertyItem().GetRowIndex() == 1)
				{
					choices = FieldCatalog.PollutantYesNoValues;
				}
				else if (e.GetPropertyItem().GetRowIndex() == 8)
				{
					choices = FieldCatalog.PollutantUnitValues;
				}
				AppContext.string_0 = choices;
			}
			int index = e.GetPropertyItem().GetRowIndex();
			if (index == 0)
			{
				e.SetChangedValue(pollutant.ID);
			}
			else
			{
				e.SetChangedValue(pollutant.Data[index]);
			}
		}
	}

	/// <summary>
	/// Heading fields create no row; they only set the category for the rows after them. Each row
	/// keeps its field index i as its row index, so indexes skip over headings.
	/// </summary>
	private void BuildProperties(TPollutant pollutant)
	{
		string category = AppConstants.DeepIndentText;
		pollutantProperties.Properties.Clear();
		for (int i = 0; i < FieldCatalog.PollutantFields().Length; i++)
		{
			FieldCatalog.FieldDefinition field = FieldCatalog.PollutantFields()[i];
			int editStyle = (int)field.Style;
			bool readOnly = false;
			Type editor = null;
			Type typeConverter = null;
			switch (field.Style)
			{
			case FieldCatalog.TEditStyle.esHeading:
				category = field.CaptionText;
				continue;
			case FieldCatalog.TEditStyle.esReadOnly:
				readOnly = true;
				break;
			case FieldCatalog.TEditStyle.esComboList:
				editor = typeof(ComboListEditor);
				break;
			case FieldCatalog.TEditStyle.esComboEdit:
				editor = typeof(ComboEditEditor);
				break;
			}
			Type valueType = field.GetDataType();
			string caption;
			// Field 4's caption has each '&' doubled, the escape for a literal ampersand.
			if (i == 4)
			{
				caption = field.CaptionText.Replace("&", "&&");
			}
			else
			{
				caption = field.CaptionText;
			}
			// Field 0 shows the pollutant's ID rather than Data[0].
			CustomPropertyItem value = i != 0 ? new CustomPropertyItem(caption, valueType, category, FieldCatalog.GetPollutantDescriptions()[i], pollutant.Data[i], readOnly, editor, typeConverter, editStyle, i) : new CustomPropertyItem(caption, valueType, category, FieldCatalog.GetPollutantDescriptions()[i], pollutant.ID, readOnly, editor, typeConverter, editStyle, i);
			pollutantProperties.Properties.Add(value);
		}
		pollutantProperties.RefreshRows();
	}

	/// <summary>
	/// The new ID is made unique against both maps and entered in both with itself as original.
	/// ApplyRenamedPollutants therefore treats it as unchanged and only ensures its layer field
	/// exists.
	/// </summary>
	private void AddPollutant()
	{
		TPollutant pollutant = new TPollutant();
		pollutant.ID = FormAquifer.MakeUniqueId(PollutantIdPrefix, currentToOriginal, originalToCurrent);
		ShowPollutant(pollutant);
		FormAquifer.AddListItem(lstPollutant, pollutant, pollutant.ID);
		currentToOriginal.Add(pollutant.ID, pollutant.ID);
		originalToCurrent.Add(pollutant.ID, pollutant.ID);
		isModified = true;
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		try
		{
			// Disabled while applying; each early return passes through finally, which re-enables
			// the form.
			base.Enabled = false;
			if (isModified)
			{
				if (!ValidateUniqueFieldNames())
				{
					return;
				}
				// IDs are compared case-insensitively here. Two list IDs differing only in case
				// make Add throw, which is caught below and leaves the dialog open.
				Dictionary<string, TObject> pollutantsById = new Dictionary<string, TObject>(StringComparer.InvariantCultureIgnoreCase);
				for (int i = 0; i < lstPollutant.Items.Count; i++)
				{
					TPollutant pollutant = (TPollutant)lstPollutant.Items[i].Tag;
					pollutantsById.Add(pollutant.ID, pollutant);
				}
				// Removals are confirmed and applied first, then renames, then the list is saved.
				if (!ConfirmRemovedPollutants(pollutantsById))
				{
					return;
				}
				ApplyRenamedPollutants(pollutantsById);
				FormAquifer.SaveAquifers(lstPollutant, 26);
				formMain.gclass27_0.RebuildFieldDefinitions();
				formMain.MapPanel.RebuildParameterLists();
				// For every object type, drops the stored view state and saves that layer's
				// properties if the layer exists.
				for (int j = 0; j < AppConstants.ObjectTypeNames.Length; j++)
				{
					formMain.GIStable.RemoveViewState(AppConstants.ObjectTypeNames[j]);
					TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[j]);
					if (layer != null)
					{
						ProjectFile.SaveLayerProperties(layer, true);
					}
				}
				formMain.RefreshAttributesAsync();
			}
			// Runs even with no changes, recording the selected list index for category 26.
			formMain.ApplyStableStateAt(26);
			formMain.GetProject().CurrentItem[26] = lstPollutant.SelectedIndex;
			base.Enabled = true;
			Close();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			// Close may have disposed the form, so Enabled is set only while it is not disposed.
			if (!IsDisposed)
			{
				base.Enabled = true;
			}
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	private void btnAdd_Click(object sender, EventArgs e)
	{
		// Adding is blocked while either run-manager check is true; help is shown instead.
		if (formMain.GetRealtimeRunManager().method_0() || formMain.GetRealtimeRunManager().method_1())
		{
			formMain.GetRealtimeRunManager().ShowHelp();
			return;
		}
		AddPollutant();
		btnDel.Enabled = true;
		FormAquifer.FocusPropertyGrid(propGrid);
	}

	private void btnDel_Click(object sender, EventArgs e)
	{
		// After deletion, the grid is re-synced with what remains selected.
		FormAquifer.DeleteSelectedAquifers(lstPollutant, originalToCurrent, currentToOriginal);
		lstPollutant_MouseUp(null, null);
		isModified = true;
	}

	private void lstPollutant_MouseUp(object sender, MouseEventArgs e)
	{
		// Exactly one selected item shows that pollutant; zero or several selected items disable
		// the grid.
		if (lstPollutant.SelectedItems.Count <= 1 && lstPollutant.SelectedItems.Count != 0)
		{
			if (lstPollutant.SelectedItems.Count == 1)
			{
				propGrid.Enabled = true;
				formMain.GetProject().CurrentItem[26] = lstPollutant.SelectedIndex;
				if (lstPollutant.SelectedIndex >= 0)
				{
					TPollutant pollutant = (TPollutant)lstPollutant.Items[lstPollutant.SelectedIndex].Tag;
					ShowPollutant(pollutant);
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
			propGrid.Enabled = false;
			lstPollutant.Refresh();
		}
	}

	private void lstPollutant_KeyUp(object sender, KeyEventArgs e)
	{
		// Ctrl must be the only modifier for Ctrl+A. Every key release ends by re-syncing the grid
		// with the selection.
		bool controlPressed = Control.ModifierKeys == Keys.Control;
		if (e.KeyCode == Keys.A && controlPressed)
		{
			lstPollutant.SelectAll();
		}
		else if (e.KeyCode == Keys.Delete)
		{
			btnDel_Click(btnDel, null);
		}
		lstPollutant_MouseUp(sender, null);
	}

	/// <summary>
	/// Maps each analysed field's caption to its position among analysed fields only. For example,
	/// analysed fields at positions 2, 5 and 7 get 0, 1 and 2. Duplicate captions would make Add
	/// throw.
	/// </summary>
	public static Dictionary<string, int> GetEditableFieldIndexes()
	{
		int editableIndex = 0;
		Dictionary<string, int> indexes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		for (int i = 0; i < FieldCatalog.PollutantFields().Length; i++)
		{
			if (FieldCatalog.PollutantFields()[i].IsAnalysed)
			{
				indexes.Add(FieldCatalog.PollutantFields()[i].CaptionText, editableIndex);
				editableIndex++;
			}
		}
		return indexes;
	}

	/// <summary>
	/// Returns false only when the user answers No. The message names the single removed ID, or
	/// gives the count when several are removed. Each removed ID is renamed to an empty string; a
	/// failure is shown but still returns true.
	/// </summary>
	private bool ConfirmRemovedPollutants(Dictionary<string, TObject> pollutants)
	{
		Dictionary<string, int> removedIds = FormAquifer.FindRemovedIds(26, originalToCurrent, out string removedId);
		if (removedIds.Count == 0)
		{
			return true;
		}
		string messageText;
		if (removedIds.Count == 1)
		{
			messageText = string.Format(Localizer2.GetLocalizedString("4248"), removedId);
		}
		else
		{
			messageText = string.Format(Localizer2.GetLocalizedString("4249"), removedIds.Count);
		}
		if (FormMessage.ShowTextWithKindAndIcon(messageText, MessageButtons.YesNo, MessageBoxIcon.Question) == Utility.DlgResult.No)
		{
			return false;
		}
		try
		{
			foreach (string key in removedIds.Keys)
			{
				formMain.GetProject().RenamePollutant(key, string.Empty, true, false, pollutants);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return true;
	}

	/// <summary>
	/// Collects the names of non-deleted fields on the first object type's layer. Each renamed pair
	/// is renamed in the project and its key recorded. An unchanged ID whose "IB_" key is missing
	/// gets a layer field created.
	/// </summary>
	private void ApplyRenamedPollutants(Dictionary<string, TObject> pollutants)
	{
		TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
		Dictionary<string, int> fieldNames = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		for (int i = 0; i < layer.Fields.Count; i++)
		{
			TatukGIS.NDK.TGIS_FieldInfo fieldInfo = layer.FieldInfo(i);
			if (!fieldInfo.Deleted)
			{
				fieldNames.Add(fieldInfo.Name, i);
			}
		}
		foreach (KeyValuePair<string, string> item in currentToOriginal)
		{
			string key = ProjectLayerSync.BuildShortFieldKey("IB_", item.Key);
			if (item.Key != item.Value)
			{
				formMain.GetProject().RenamePollutant(item.Value, item.Key, true, false, pollutants);
				if (!fieldNames.ContainsKey(key))
				{
					fieldNames.Add(key, 0);
				}
			}
			else if (!fieldNames.ContainsKey(key))
			{
				formMain.gclass27_0.EnsureLayerField("IB_", item.Key);
			}
		}
	}

	/// <summary>
	/// Builds the "IB_" short key from each item's text. The first key already seen
	/// (case-insensitive) stops the scan, selects that later item, shows it in the grid, and
	/// reports the clash. When every key is distinct, returns true.
	/// </summary>
	private bool ValidateUniqueFieldNames()
	{
		Dictionary<string, int> fieldKeys = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		int itemIndex = 0;
		while (true)
		{
			if (itemIndex < lstPollutant.Items.Count)
			{
				string key = ProjectLayerSync.BuildShortFieldKey("IB_", lstPollutant.Items[itemIndex].Text);
				if (fieldKeys.ContainsKey(key))
				{
					break;
				}
				fieldKeys.Add(key, itemIndex);
				itemIndex++;
				continue;
			}
			return true;
		}
		lstPollutant.ClearSelected();
		lstPollutant.SelectedIndex = itemIndex;
		lstPollutant_MouseUp(null, null);
		FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4244"), Text, MessageBoxIcon.Hand);
		return false;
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
	/// Designer layout. The captions set here are replaced with localized text in the constructor,
	/// and Cancel doubles as the form's CancelButton.
	/// </summary>
	private void InitializeComponent()
	{
		this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.propGrid = new ExtendedPropertyGrid();
		this.lstPollutant = new ThemedListBox();
		this.btnDel = new Nevron.UI.WinForm.Controls.NButton();
		this.btnAdd = new Nevron.UI.WinForm.Controls.NButton();
		this.lblList = new System.Windows.Forms.Label();
		this.lblProperty = new System.Windows.Forms.Label();
		this.SuspendLayout();
		// 
		// btnOK
		// 
		this.btnOK.Location = new System.Drawing.Point(237, 377);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 6;
		this.btnOK.Text = "&OK";
		this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
		// 
		// btnCancel
		// 
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(318, 377);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 7;
		this.btnCancel.Text = "&Cancel";
		this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
		// 
		// propGrid
		// 
		this.propGrid.Location = new System.Drawing.Point(181, 25);
		this.propGrid.Name = "propGrid";
		this.propGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
		this.propGrid.Size = new System.Drawing.Size(212, 344);
		this.propGrid.TabIndex = 5;
		this.propGrid.ToolbarVisible = false;
		// 
		// lstPollutant
		// 
		this.lstPollutant.ColumnOnLeft = false;
		this.lstPollutant.Location = new System.Drawing.Point(12, 25);
		this.lstPollutant.Name = "lstPollutant";
		this.lstPollutant.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
		this.lstPollutant.Size = new System.Drawing.Size(153, 344);
		this.lstPollutant.TabIndex = 1;
		this.lstPollutant.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lstPollutant_MouseUp);
		this.lstPollutant.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lstPollutant_KeyUp);
		// 
		// btnDel
		// 
		this.btnDel.Location = new System.Drawing.Point(90, 377);
		this.btnDel.Name = "btnDel";
		this.btnDel.Size = new System.Drawing.Size(75, 23);
		this.btnDel.TabIndex = 3;
		this.btnDel.Text = "&Del";
		this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
		// 
		// btnAdd
		// 
		this.btnAdd.Location = new System.Drawing.Point(12, 377);
		this.btnAdd.Name = "btnAdd";
		this.btnAdd.Size = new System.Drawing.Size(75, 23);
		this.btnAdd.TabIndex = 2;
		this.btnAdd.Text = "&Add";
		this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
		// 
		// lblList
		// 
		this.lblList.AutoSize = true;
		this.lblList.Location = new System.Drawing.Point(9, 10);
		this.lblList.Name = "lblList";
		this.lblList.Size = new System.Drawing.Size(56, 13);
		this.lblList.TabIndex = 0;
		this.lblList.Text = "Pollutants:";
		// 
		// lblProperty
		// 
		this.lblProperty.AutoSize = true;
		this.lblProperty.Location = new System.Drawing.Point(178, 10);
		this.lblProperty.Name = "lblProperty";
		this.lblProperty.Size = new System.Drawing.Size(57, 13);
		this.lblProperty.TabIndex = 4;
		this.lblProperty.Text = "Properties:";
		// 
		// FormPollutant
		// 
		this.AcceptButton = this.btnOK;
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.CancelButton = this.btnCancel;
		this.ClientSize = new System.Drawing.Size(406, 406);
		this.Controls.Add(this.lblProperty);
		this.Controls.Add(this.lstPollutant);
		this.Controls.Add(this.btnDel);
		this.Controls.Add(this.btnAdd);
		this.Controls.Add(this.lblList);
		this.Controls.Add(this.propGrid);
		this.Controls.Add(this.btnCancel);
		this.Controls.Add(this.btnOK);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "FormPollutant";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "Pollutant Editor";
		this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormPollutant_FormClosed);
		this.Shown += new System.EventHandler(this.FormPollutant_Shown);
		this.Load += new System.EventHandler(this.FormPollutant_Load);
		this.ResumeLayout(false);
		this.PerformLayout();

	}
}
