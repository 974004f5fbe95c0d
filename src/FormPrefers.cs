/*
 * Keeps the program preferences in static fields shared by the whole program and offers a dialog
 * to edit them. LoadDefaults fills the statics from the registry, and the constructor copies them
 * into controls built in code. btnOK_Click writes the controls back to the statics and the
 * registry, then closes with OK. The language choice is returned only through selectedLanguage.
 * The static helpers read the values back or build default field lists and tree nodes for a layer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.LyrProp;

// Form of the program's own, written from its callers: the program preferences (confirmations,
// map tooltips, tag column, workbook folder, language), kept in the registry.
public class FormPrefers : Form
{
	/// <summary>
	/// Every value is read and written under this key name, with null as the first argument to the
	/// registry helpers.
	/// </summary>
	private const string RegistryKey = "Preferences";

	/// <summary>Ask before shapes or layers are deleted.</summary>
	internal static bool confirmDelete = true;

	/// <summary>Show the tooltip of the object under the mouse on the map.</summary>
	internal static bool showMapTooltips = true;

	/// <summary>Ask before a simulation is run.</summary>
	internal static bool confirmRun = false;

	private static bool hideTagColumn;

	/// <summary>
	/// Null until LoadDefaults runs, then the stored folder or an empty string.
	/// </summary>
	private static string workbookFolder;

	/// <summary>Options the caller passes in (the page to open on).</summary>
	internal bool bool_5;

	internal bool bool_6;

	internal bool bool_7;

	/// <summary>Set when a change needs the map to be redrawn.</summary>
	internal bool tagColumnChanged;

	/// <summary>The language chosen.</summary>
	internal Localizer2.Languages selectedLanguage;

	private readonly FormMain formMain;

	private CheckBox chkConfirmDelete;

	private CheckBox chkTooltips;

	private CheckBox chkConfirmRun;

	private CheckBox chkHideTag;

	private TextBox txtWorkbook;

	private ComboBox cmbLanguage;

	/// <summary>
	/// The controls are built in code at fixed positions, each starting from the current static
	/// value.
	/// </summary>
	public FormPrefers(FormMain mainForm)
	{
		this.formMain = mainForm;
		this.selectedLanguage = Localizer2.GetLanguage();
		this.Text = "Preferences";
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.StartPosition = FormStartPosition.CenterParent;
		this.ClientSize = new Size(400, 230);
		this.chkConfirmDelete = new CheckBox { Text = "Confirm deletions", Location = new Point(12, 12), AutoSize = true, Checked = FormPrefers.confirmDelete };
		this.chkTooltips = new CheckBox { Text = "Show map tooltips", Location = new Point(12, 38), AutoSize = true, Checked = FormPrefers.showMapTooltips };
		this.chkConfirmRun = new CheckBox { Text = "Confirm before running", Location = new Point(12, 64), AutoSize = true, Checked = FormPrefers.confirmRun };
		this.chkHideTag = new CheckBox { Text = "Hide the tag column in tables", Location = new Point(12, 90), AutoSize = true, Checked = FormPrefers.hideTagColumn };
		this.txtWorkbook = new TextBox { Location = new Point(130, 120), Width = 258, Text = FormPrefers.workbookFolder };
		this.cmbLanguage = new ComboBox { Location = new Point(130, 150), Width = 150, DropDownStyle = ComboBoxStyle.DropDownList };
		this.cmbLanguage.Items.AddRange(Enum.GetNames(typeof(Localizer2.Languages)));
		// The enum value doubles as the list index, and btnOK_Click casts the index back the same
		// way.
		this.cmbLanguage.SelectedIndex = (int)this.selectedLanguage;
		Button btnOK = new Button { Text = "OK", Location = new Point(232, 194) };
		btnOK.Click += new EventHandler(this.btnOK_Click);
		// Its DialogResult closes the dialog with Cancel without any handler, and CancelButton
		// below lets Esc do the same.
		Button btnCancel = new Button { Text = "Cancel", Location = new Point(314, 194), DialogResult = DialogResult.Cancel };
		this.Controls.AddRange(new Control[]
		{
			this.chkConfirmDelete, this.chkTooltips, this.chkConfirmRun, this.chkHideTag,
			new Label { Text = "Workbook folder", Location = new Point(12, 123), AutoSize = true },
			new Label { Text = "Language", Location = new Point(12, 153), AutoSize = true },
			this.txtWorkbook, this.cmbLanguage, btnOK, btnCancel
		});
		this.CancelButton = btnCancel;
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		// Compared before hideTagColumn is overwritten below; moving this line after that
		// assignment would always give false.
		this.tagColumnChanged = FormPrefers.hideTagColumn != this.chkHideTag.Checked;
		FormPrefers.confirmDelete = this.chkConfirmDelete.Checked;
		FormPrefers.showMapTooltips = this.chkTooltips.Checked;
		FormPrefers.confirmRun = this.chkConfirmRun.Checked;
		FormPrefers.hideTagColumn = this.chkHideTag.Checked;
		// Stored trimmed, so surrounding blanks never reach the registry.
		FormPrefers.workbookFolder = this.txtWorkbook.Text.Trim();
		this.selectedLanguage = (Localizer2.Languages)this.cmbLanguage.SelectedIndex;
		// Booleans are stored as the text of bool.ToString, True or False, which LoadDefaults
		// reads back through ReadRegistryBool.
		AppHelpers.WriteRegistryString(null, RegistryKey, "ConfirmDelete", FormPrefers.confirmDelete.ToString());
		AppHelpers.WriteRegistryString(null, RegistryKey, "MapTooltips", FormPrefers.showMapTooltips.ToString());
		AppHelpers.WriteRegistryString(null, RegistryKey, "ConfirmRun", FormPrefers.confirmRun.ToString());
		AppHelpers.WriteRegistryString(null, RegistryKey, "HideTagColumn", FormPrefers.hideTagColumn.ToString());
		AppHelpers.WriteRegistryString(null, RegistryKey, "WorkbookFolder", FormPrefers.workbookFolder);
		// Set last, after the registry writes; on a modal dialog this closes it.
		this.DialogResult = DialogResult.OK;
	}

	internal static bool ConfirmBeforeRun
	{
		get { return FormPrefers.confirmRun; }
	}

	/// <summary>Reads the preferences from the registry.</summary>
	internal static void LoadDefaults()
	{
		// Each fallback matches the field's initial value, so a missing registry value leaves the
		// preference as it was before loading.
		FormPrefers.confirmDelete = AppHelpers.ReadRegistryBool(null, RegistryKey, "ConfirmDelete", true);
		FormPrefers.showMapTooltips = AppHelpers.ReadRegistryBool(null, RegistryKey, "MapTooltips", true);
		FormPrefers.confirmRun = AppHelpers.ReadRegistryBool(null, RegistryKey, "ConfirmRun", false);
		FormPrefers.hideTagColumn = AppHelpers.ReadRegistryBool(null, RegistryKey, "HideTagColumn", false);
		FormPrefers.workbookFolder = AppHelpers.ReadRegistryString(null, RegistryKey, "WorkbookFolder", string.Empty);
	}

	internal static bool HideTagColumn()
	{
		return FormPrefers.hideTagColumn;
	}

	internal static string GetWorkbookFolder()
	{
		return FormPrefers.workbookFolder;
	}

	/// <summary>The fields of a model layer that are shown by default, all enabled.</summary>
	internal static Dictionary<string, bool> GetDefaultFieldVisibility(int layerIndex)
	{
		// Names compare ignoring case and the first definition wins on a duplicate; null
		// definitions give an empty dictionary, and empty names are skipped.
		Dictionary<string, bool> result = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);
		FieldCatalog.FieldDefinition[] definitions = ProjectLayerSync.GetFieldDefinitions(layerIndex);
		if (definitions != null)
		{
			foreach (FieldCatalog.FieldDefinition definition in definitions)
			{
				string name = definition.GetLayerFieldName();
				if (!string.IsNullOrEmpty(name) && !result.ContainsKey(name))
				{
					result.Add(name, true);
				}
			}
		}
		return result;
	}

	/// <summary>A checkable tree node for each field of the layer that the filter accepts.</summary>
	internal static List<NTreeNode> CreateFieldNodes(TatukGIS.NDK.TGIS_LayerVector layer, Func<TField, bool> filter)
	{
		List<NTreeNode> result = new List<NTreeNode>();
		foreach (TField field in LayerFieldConfig.GetCachedFields(layer))
		{
			if (filter(field))
			{
				// The TField goes into Tag so the field can be read back from a checked node.
				CheckableTreeNode node = new CheckableTreeNode(field.Name);
				node.Tag = field;
				result.Add(node);
			}
		}
		return result;
	}
}
