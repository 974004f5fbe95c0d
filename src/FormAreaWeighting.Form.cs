using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;

/// <summary>
/// The area-weighting dialog: a source and a target polygon layer of the map, and a grid that
/// pairs each number field of the source with a number field of the target. OK overlays the
/// target polygons (all or the selected ones) with the source polygons and writes the
/// area-weighted source values into the paired target fields (GetAreaShapes, FindOverlappingSources, TransferWeightedValues),
/// then shows the log. The field pairings are the favourites of the dialog (AreaWeightingFavorite,
/// .ini files of the AreaWeighting folder); the dialog is their store.
/// </summary>
public partial class FormAreaWeighting : Form, IFavoriteStore
{
	/// <summary>Class name of the part of a shape that no class covers.</summary>
	internal static string otherClassName = "Other";

	private readonly FormMain mainForm;

	private readonly ComboBox cmbSource;

	private readonly ComboBox cmbTarget;

	private readonly ScrollableDataGridView grid;

	private readonly DataGridViewComboBoxColumn targetColumn;

	private readonly CheckBox chkSelectedOnly;

	private readonly CheckBox chkNormalize;

	private readonly List<TGIS_LayerVector> layers = new List<TGIS_LayerVector>();

	private AreaWeightingFavorite selectedFavorite;

	internal FormAreaWeighting(FormMain mainForm)
	{
		this.mainForm = mainForm;
		Text = "Area Weighting";
		StartPosition = FormStartPosition.CenterParent;
		FormBorderStyle = FormBorderStyle.Sizable;
		MinimizeBox = false;
		MaximizeBox = false;
		ShowInTaskbar = false;
		ClientSize = new Size(520, 460);
		Label lblSource = new Label { Text = "Source layer", Location = new Point(12, 15), AutoSize = true };
		cmbSource = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 12), Width = 388, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
		Label lblTarget = new Label { Text = "Target layer", Location = new Point(12, 45), AutoSize = true };
		cmbTarget = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 42), Width = 388, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
		grid = new ScrollableDataGridView
		{
			Location = new Point(12, 75),
			Size = new Size(496, 300),
			Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
			AllowUserToAddRows = false,
			AllowUserToDeleteRows = false,
			RowHeadersVisible = false,
			AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
		};
		grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Source field", ReadOnly = true });
		targetColumn = new DataGridViewComboBoxColumn { HeaderText = "Target field" };
		grid.Columns.Add(targetColumn);
		chkSelectedOnly = new CheckBox { Text = "Selected target shapes only", Location = new Point(12, 385), AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
		chkNormalize = new CheckBox { Text = "Weight over the covered area only", Location = new Point(12, 408), AutoSize = true, Checked = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
		Button btnOK = new Button { Text = Localizer2.GetLocalizedString("4"), Location = new Point(352, 425), Width = 75, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
		Button btnCancel = new Button { Text = Localizer2.GetLocalizedString("3"), Location = new Point(433, 425), Width = 75, DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
		btnOK.Click += btnOK_Click;
		AcceptButton = btnOK;
		CancelButton = btnCancel;
		Controls.AddRange(new Control[] { lblSource, cmbSource, lblTarget, cmbTarget, grid, chkSelectedOnly, chkNormalize, btnOK, btnCancel });
		FillLayers();
		cmbSource.SelectedIndexChanged += delegate { FillGrid(); };
		cmbTarget.SelectedIndexChanged += delegate { FillGrid(); };
		if (layers.Count > 1)
		{
			cmbSource.SelectedIndex = 0;
			cmbTarget.SelectedIndex = 1;
		}
	}

	private TGIS_LayerVector SourceLayer => cmbSource.SelectedIndex >= 0 ? layers[cmbSource.SelectedIndex] : null;

	private TGIS_LayerVector TargetLayer => cmbTarget.SelectedIndex >= 0 ? layers[cmbTarget.SelectedIndex] : null;

	/// <summary>The polygon layers of the map.</summary>
	private void FillLayers()
	{
		for (int i = 0; i < mainForm.mapViewer.Items.Count; i++)
		{
			TGIS_LayerVector layer = mainForm.mapViewer.Items[i] as TGIS_LayerVector;
			if (layer != null && (layer.DefaultShapeType & TGIS_ShapeType.Polygon) != 0)
			{
				layers.Add(layer);
				string name = GetLayerLabel(layer);
				cmbSource.Items.Add(name);
				cmbTarget.Items.Add(name);
			}
		}
	}

	private static List<string> NumberFields(TGIS_LayerVector layer)
	{
		List<string> names = new List<string>();
		if (layer == null)
		{
			return names;
		}
		foreach (TGIS_FieldInfo field in layer.Fields)
		{
			if (!field.Deleted && !field.Hidden && (field.FieldType == TGIS_FieldType.Float || field.FieldType == TGIS_FieldType.Number))
			{
				names.Add(field.Name);
			}
		}
		return names;
	}

	/// <summary>One row per number field of the source, paired with the target field of the same name if any.</summary>
	private void FillGrid()
	{
		grid.Rows.Clear();
		targetColumn.Items.Clear();
		List<string> targetFields = NumberFields(TargetLayer);
		targetColumn.Items.Add(string.Empty);
		foreach (string name in targetFields)
		{
			targetColumn.Items.Add(name);
		}
		foreach (string name in NumberFields(SourceLayer))
		{
			grid.Rows.Add(name, targetFields.Contains(name) ? name : string.Empty);
		}
	}

	/// <summary>The pairs of the grid: source field to target field, rows without a target left out.</summary>
	private void GetPairs(List<string> sourceFields, List<string> targetFields)
	{
		foreach (DataGridViewRow row in grid.Rows)
		{
			string target = row.Cells[1].Value as string;
			if (!string.IsNullOrEmpty(target))
			{
				sourceFields.Add(row.Cells[0].Value.ToString());
				targetFields.Add(target);
			}
		}
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		try
		{
			TGIS_LayerVector source = SourceLayer;
			TGIS_LayerVector target = TargetLayer;
			List<string> sourceFields = new List<string>();
			List<string> targetFields = new List<string>();
			GetPairs(sourceFields, targetFields);
			if (source == null || target == null || source == target || sourceFields.Count == 0)
			{
				return;
			}
			AreaBasedShape[] shapes = GetAreaShapes(target, chkSelectedOnly.Checked);
			AppHelpers.TryGetNameField(source, out string nameField);
			StringBuilder log = new StringBuilder();
			FindOverlappingSources(shapes, source, target, nameField, chkNormalize.Checked, log);
			TransferWeightedValues(shapes, source, target, sourceFields, targetFields, sourceFields, nameField, chkNormalize.Checked, log, out int count);
			mainForm.RefreshMap();
			using (FormTextEditor report = new FormTextEditor(this, true, Text))
			{
				report.SetText(log.ToString());
				report.ShowDialog(this);
			}
			DialogResult = DialogResult.OK;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>The favourite of the current pairings (unsaved, named like the selected one).</summary>
	internal BaseFavorite CreateCurrentFavorite()
	{
		AreaWeightingFavorite favorite = new AreaWeightingFavorite(selectedFavorite?.Name ?? string.Empty);
		List<string> sourceFields = new List<string>();
		List<string> targetFields = new List<string>();
		GetPairs(sourceFields, targetFields);
		for (int i = 0; i < sourceFields.Count; i++)
		{
			favorite.SetSetting(sourceFields[i], targetFields[i]);
		}
		return favorite;
	}

	/// <summary>The query favourite of the dialog; it has no query box, so none.</summary>
	internal BaseFavorite GetQueryFavorite()
	{
		return null;
	}

	public bool TryAdd(BaseFavorite favorite)
	{
		AreaWeightingFavorite added = favorite as AreaWeightingFavorite;
		if (added == null || string.IsNullOrEmpty(added.Name))
		{
			return false;
		}
		return Save(added.Name, AreaWeightingFavorite.GetFolderPath(), false);
	}

	public void Rename(string name)
	{
		selectedFavorite?.Rename(name);
	}

	public void Delete(string name)
	{
		try
		{
			File.Delete(Path.Combine(AreaWeightingFavorite.GetFolderPath(), name + ".ini"));
		}
		catch
		{
		}
		if (selectedFavorite != null && AppHelpers.EqualsIgnoreCaseTrimmed(selectedFavorite.Name, name))
		{
			selectedFavorite = null;
		}
	}

	public string GetName()
	{
		return selectedFavorite?.Name;
	}

	public string GetPath()
	{
		return AreaWeightingFavorite.GetFolderPath();
	}

	/// <summary>Saves the current pairings under the name; an existing one is replaced only with overwrite or the user's consent.</summary>
	public bool Save(string name, string path, bool overwrite)
	{
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		AreaWeightingFavorite favorite = (AreaWeightingFavorite)CreateCurrentFavorite();
		favorite.Name = name;
		if (overwrite)
		{
			favorite.Save();
		}
		else if (!favorite.AllowsGroup(name))
		{
			return false;
		}
		selectedFavorite = favorite;
		return true;
	}

	public bool LoadList(List<BaseFavorite> favorites)
	{
		foreach (string file in Directory.GetFiles(AreaWeightingFavorite.GetFolderPath(), "*.ini"))
		{
			favorites.Add(new AreaWeightingFavorite(Path.GetFileNameWithoutExtension(file)));
		}
		return true;
	}

	public bool IsEmpty()
	{
		return Directory.GetFiles(AreaWeightingFavorite.GetFolderPath(), "*.ini").Length == 0;
	}

	public bool IsValid()
	{
		return SourceLayer != null && TargetLayer != null && SourceLayer != TargetLayer;
	}

	public BaseFavorite GetSelected()
	{
		return selectedFavorite;
	}

	public void Reset()
	{
		selectedFavorite = null;
	}
}
