using System;
using System.Collections.Generic;
using System.Globalization;
using PCSWMM;
using TatukGIS.NDK;

// Form of the program's own, written from its callers: the RDII unit hydrograph editor and the
// unit hydrograph columns (name, rain gage, R-T-K and initial abstraction of each term).
public class FormHydrograph : ProjectObjectEditorForm
{
	private static readonly string[] Terms = new string[] { "Short-Term", "Medium-Term", "Long-Term" };

	private static FieldCatalog.FieldDefinition[] fields;

	private static string[] months;

	/// <summary>Object type the form was opened for.</summary>
	internal int openedObjectType;

	public FormHydrograph(FormMain mainForm, bool selectMode, string title, string okText)
		: base(mainForm, 25, selectMode, title, "Unit Hydrographs", okText)
	{
	}

	/// <summary>ID of the unit hydrograph selected when the form opens.</summary>
	internal string SelectedHydrographId
	{
		get { return this.SelectedId; }
		set { this.SelectedId = value; }
	}

	protected override TObject NewItem(string id)
	{
		return new THydrograph();
	}

	protected override void lstItems_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.grid.EndEdit();
		this.grid.Rows.Clear();
		this.grid.Columns.Clear();
		THydrograph hydrograph = this.Current as THydrograph;
		if (hydrograph == null)
		{
			return;
		}
		this.grid.Columns.Add("Month", "Month");
		this.grid.Columns[0].ReadOnly = true;
		FieldCatalog.FieldDefinition[] definitions = FormHydrograph.GetFieldDefinitions();
		// The rain gage (column 1) is picked from the project's rain gages, as its combo field says.
		System.Windows.Forms.DataGridViewComboBoxColumn gages = new System.Windows.Forms.DataGridViewComboBoxColumn { Name = definitions[1].CaptionText, HeaderText = definitions[1].CaptionText };
		gages.Items.AddRange(new List<string>(this.Project.Lists[2].Keys).ToArray());
		this.grid.Columns.Add(gages);
		for (int i = 2; i < definitions.Length; i++)
		{
			this.grid.Columns.Add(definitions[i].CaptionText, definitions[i].CaptionText);
		}
		string[] tabs = FormHydrograph.GetMonthTabs();
		for (int month = 0; month < tabs.Length; month++)
		{
			// The rain gage (column 1) is the hydrograph's, shown and edited in the first row.
			object[] row = new object[definitions.Length];
			row[0] = tabs[month];
			row[1] = month == 0 ? hydrograph.Raingage : null;
			for (int i = 0; i < 9; i++)
			{
				row[2 + i] = hydrograph.Params[month, i % 3, i / 3];
				row[11 + i] = hydrograph.InitAbs[month, i % 3, i / 3];
			}
			this.grid.Rows[this.grid.Rows.Add(row)].Cells[1].ReadOnly = month > 0;
		}
		this.grid.CellEndEdit -= new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_CellEndEdit);
		this.grid.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_CellEndEdit);
	}

	private void grid_CellEndEdit(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
	{
		THydrograph hydrograph = this.Current as THydrograph;
		if (hydrograph == null || e.RowIndex < 0 || e.ColumnIndex < 1)
		{
			return;
		}
		object cell = this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
		string value = cell == null || cell.ToString().Trim().Length == 0 ? null : cell.ToString().Trim();
		int i = (e.ColumnIndex - 2) % 9;
		if (e.ColumnIndex == 1)
		{
			hydrograph.Raingage = value ?? string.Empty;
		}
		else if (e.ColumnIndex <= 10)
		{
			hydrograph.Params[e.RowIndex, i % 3, i / 3] = value;
		}
		else
		{
			hydrograph.InitAbs[e.RowIndex, i % 3, i / 3] = value;
		}
		hydrograph.RefreshHasData();
		hydrograph.MarkChanged();
		this.Project.SetHasChanged(true);
	}

	protected override void Restore(TObject item, TObject copy)
	{
		((THydrograph)item).Params = ((THydrograph)copy).Params;
		((THydrograph)item).InitAbs = ((THydrograph)copy).InitAbs;
		((THydrograph)item).HasData = ((THydrograph)copy).HasData;
		((THydrograph)item).Raingage = ((THydrograph)copy).Raingage;
	}

	/// <summary>The rain gage (column 1) is a name; the other columns are numbers.</summary>
	protected override bool IsNumber(int rowIndex, int columnIndex)
	{
		return columnIndex != 1;
	}

	/// <summary>
	/// Clears the cached columns and month names so they are built again (after a language change).
	/// </summary>
	internal static void ResetCaches()
	{
		FormHydrograph.fields = null;
		FormHydrograph.months = null;
	}

	/// <summary>
	/// Columns: name, rain gage, then R, T and K of the short, medium and long term (2 to 10), then
	/// the maximum, recovery and initial abstraction depths of each term (11 to 19).
	/// </summary>
	internal static FieldCatalog.FieldDefinition[] GetFieldDefinitions()
	{
		if (FormHydrograph.fields == null)
		{
			List<FieldCatalog.FieldDefinition> list = new List<FieldCatalog.FieldDefinition>();
			list.Add(new FieldCatalog.FieldDefinition("Name", "Name", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String));
			list.Add(new FieldCatalog.FieldDefinition("Rain Gage", "RainGage", FieldCatalog.TEditStyle.esComboEdit, TGIS_FieldType.String));
			string[] parameters = new string[] { "R", "T", "K" };
			foreach (string term in FormHydrograph.Terms)
			{
				foreach (string parameter in parameters)
				{
					list.Add(new FieldCatalog.FieldDefinition(term + " " + parameter, term.Substring(0, 1) + parameter, FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float));
				}
			}
			string[] depths = new string[] { "Dmax", "Drecov", "Dinit" };
			foreach (string term in FormHydrograph.Terms)
			{
				foreach (string depth in depths)
				{
					list.Add(new FieldCatalog.FieldDefinition(term + " " + depth, term.Substring(0, 1) + depth, FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float));
				}
			}
			FormHydrograph.fields = list.ToArray();
		}
		return FormHydrograph.fields;
	}

	/// <summary>The table's columns, named by their captions.</summary>
	internal static FormRaingage.Field[] GetFields()
	{
		FieldCatalog.FieldDefinition[] definitions = FormHydrograph.GetFieldDefinitions();
		FormRaingage.Field[] result = new FormRaingage.Field[definitions.Length];
		for (int i = 0; i < definitions.Length; i++)
		{
			result[i] = new FormRaingage.Field { name = definitions[i].CaptionText };
		}
		return result;
	}

	/// <summary>Tabs of the parameters: all months, then each month.</summary>
	internal static string[] GetMonthTabs()
	{
		if (FormHydrograph.months == null)
		{
			string[] names = new string[13];
			names[0] = "All Months";
			Array.Copy(CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedMonthNames, 0, names, 1, 12);
			FormHydrograph.months = names;
		}
		return FormHydrograph.months;
	}

	/// <summary>True when a node of the project takes its RDII from the unit hydrograph.</summary>
	internal static bool IsUsedByNodes(TProject project, THydrograph hydrograph)
	{
		for (int listIndex = 4; listIndex <= 7; listIndex++)
		{
			foreach (TObject item in project.Lists[listIndex].Values)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(((TNode)item).IIGroup, hydrograph.ID))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>The columns that can be varied for uncertainty, with their slot in UncertainData.</summary>
	internal static Dictionary<string, int> GetUncertainColumns()
	{
		Dictionary<string, int> result = new Dictionary<string, int>();
		FieldCatalog.FieldDefinition[] definitions = FormHydrograph.GetFieldDefinitions();
		for (int i = 2; i < definitions.Length; i++)
		{
			result.Add(definitions[i].CaptionText, i - 2);
		}
		return result;
	}
}
