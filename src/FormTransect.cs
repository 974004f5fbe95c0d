using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using PCSWMM;
using TatukGIS.NDK;

// Form of the program's own, written from its callers: the transect editor, the transect fields,
// the transect chart helpers, and the list helpers that the object editors share (add, rename,
// delete and store the objects of an ItemGrid).
public class FormTransect : ProjectObjectEditorForm
{
	private static FieldCatalog.FieldDefinition[] fields;

	public FormTransect(FormMain mainForm, bool selectMode, string title, string okText)
		: base(mainForm, 24, selectMode, title, "Transects", okText)
	{
		this.grid.CellEndEdit += new DataGridViewCellEventHandler(this.grid_RowsChanged);
		this.grid.UserAddedRow += new DataGridViewRowEventHandler(this.grid_RowsChanged);
		this.grid.RowsRemoved += new DataGridViewRowsRemovedEventHandler(this.grid_RowsChanged);
	}

	/// <summary>Set while the grid is filled for another transect.</summary>
	private bool clearing;

	/// <summary>ID of the transect selected when the form opens.</summary>
	internal string SelectedTransectId
	{
		get { return this.SelectedId; }
		set { this.SelectedId = value; }
	}

	/// <summary>ID of the transect selected when the form opens, and the one picked with OK.</summary>
	internal string flagSettingKey
	{
		get { return this.SelectedId; }
		set { this.SelectedId = value; }
	}

	/// <summary>A new transect; its bank stations and modifiers (beyond the defaults' three roughnesses) are 0.</summary>
	protected override TObject NewItem(string id)
	{
		TTransect transect = new TTransect();
		for (int i = FieldCatalog.TransectDefaults.Length; i < transect.Data.Length; i++)
		{
			transect.Data[i] = "0";
		}
		return transect;
	}

	protected override IList<KeyValuePair<int, string>> GetRows(TObject item)
	{
		List<KeyValuePair<int, string>> rows = new List<KeyValuePair<int, string>>();
		FieldCatalog.FieldDefinition[] definitions = FormTransect.GetTransectFields();
		for (int i = 2; i < definitions.Length && i - 2 < item.Data.Length; i++)
		{
			rows.Add(new KeyValuePair<int, string>(i - 2, definitions[i].CaptionText));
		}
		return rows;
	}

	/// <summary>
	/// After the property rows, a row for each station with its elevation (in a third column);
	/// stations are added in the grid's new row.
	/// </summary>
	protected override void lstItems_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.clearing = true;
		base.lstItems_SelectedIndexChanged(sender, e);
		TTransect transect = this.Current as TTransect;
		if (transect != null)
		{
			this.grid.Columns.Add("Elevation", "Elevation");
			foreach (DataGridViewRow row in this.grid.Rows)
			{
				row.Cells[2].ReadOnly = row.Tag is int;
			}
			this.grid.AllowUserToAddRows = true;
			for (int i = 0; i < transect.Xdata.Count; i++)
			{
				this.grid.Rows.Add("Station", transect.Xdata[i], transect.Ydata[i]);
			}
		}
		this.clearing = false;
	}

	/// <summary>
	/// Edited, added and deleted station rows go back to the transect's stations and elevations,
	/// and the project is marked changed. Rows removed as the form is disposed are no edit.
	/// </summary>
	private void grid_RowsChanged(object sender, EventArgs e)
	{
		TTransect transect = this.Current as TTransect;
		if (transect != null && !this.clearing && !base.Disposing)
		{
			transect.Xdata.Clear();
			transect.Ydata.Clear();
			foreach (DataGridViewRow row in this.grid.Rows)
			{
				if (!row.IsNewRow && !(row.Tag is int))
				{
					transect.Xdata.Add(AppHelpers.ParseDoubleOrZero(Convert.ToString(row.Cells[1].Value)));
					transect.Ydata.Add(AppHelpers.ParseDoubleOrZero(Convert.ToString(row.Cells[2].Value)));
				}
			}
			transect.UpdateMaxDepth();
			this.Project.SetHasChanged(true);
		}
	}

	protected override void Restore(TObject item, TObject copy)
	{
		base.Restore(item, copy);
		((TTransect)item).Xdata = ((TTransect)copy).Xdata;
		((TTransect)item).Ydata = ((TTransect)copy).Ydata;
	}

	/// <summary>
	/// Clears the cached field definitions so they are built again (after a language change).
	/// </summary>
	internal static void ClearFields()
	{
		FormTransect.fields = null;
	}

	/// <summary>
	/// The transect columns: name and description, then Data[0..7] (roughness of the left
	/// overbank, right overbank and channel, bank stations, and the station, elevation and
	/// meander modifiers). bool_1 marks the six that can be varied for uncertainty.
	/// </summary>
	internal static FieldCatalog.FieldDefinition[] GetTransectFields()
	{
		if (FormTransect.fields == null)
		{
			string[] captions = new string[]
			{
				"Name", "Description", "Left Roughness", "Right Roughness", "Channel Roughness", "Left Bank Station",
				"Right Bank Station", "Stations Modifier", "Elevations Modifier", "Meander Modifier"
			};
			FieldCatalog.FieldDefinition[] result = new FieldCatalog.FieldDefinition[captions.Length];
			for (int i = 0; i < captions.Length; i++)
			{
				result[i] = new FieldCatalog.FieldDefinition(captions[i], captions[i].Replace(" ", string.Empty), FieldCatalog.TEditStyle.esEdit, i < 2 ? TGIS_FieldType.String : TGIS_FieldType.Float);
				result[i].IsAnalysed = i == 2 || i == 3 || i == 4 || i == 7 || i == 8 || i == 9;
			}
			FormTransect.fields = result;
		}
		return FormTransect.fields;
	}

	/// <summary>Length unit suffixes, indexed by the unit system (US, SI).</summary>
	internal static string[] GetLengthUnits()
	{
		return new string[] { " (ft)", " (m)" };
	}

	/// <summary>
	/// The transects named by conduits of irregular section (Data[22]), with their use counts.
	/// </summary>
	internal static Dictionary<string, int> CountTransectUses(TProject project)
	{
		Dictionary<string, int> result = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		string irregular = FormXsect.GetShapeName(5);
		foreach (TObject link in project.Lists[8].Values)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Data[16], irregular) && !string.IsNullOrEmpty(link.Data[22]))
			{
				int count;
				result.TryGetValue(link.Data[22], out count);
				result[link.Data[22]] = count + 1;
			}
		}
		return result;
	}

	/// <summary>
	/// Records the first index at which a value occurs; empty values are left out.
	/// </summary>
	internal static void AddFirstIndex(Dictionary<string, int> values, string value, int index)
	{
		if (!string.IsNullOrEmpty(value) && !values.ContainsKey(value))
		{
			values.Add(value, index);
		}
	}

	/// <summary>
	/// After a project was read: the transects' depths and overbank heights are worked out.
	/// </summary>
	internal static void UpdateTransectDepths(TProject project)
	{
		foreach (TObject item in project.Lists[24].Values)
		{
			TTransect transect = (TTransect)item;
			transect.UpdateMaxDepth();
			transect.UpdateOverbankHeights();
		}
	}

	/// <summary>Adds an object to an editor's list and selects it.</summary>
	internal static void AddAndSelect(ItemGrid list, TObject item)
	{
		list.AddItemObject(item);
	}

	/// <summary>
	/// Renames a list entry, and the key of both name maps (their values, the original names, stay).
	/// </summary>
	internal static void RenameEntry(ItemGrid list, string oldName, string newName, Dictionary<string, string> names, Dictionary<string, string> ids)
	{
		FormTransect.RenameKey(names, oldName, newName);
		FormTransect.RenameKey(ids, oldName, newName);
		for (int i = 0; i < list.Items.Count; i++)
		{
			ListItem item = list.Items.GetItem(i);
			if (item.GetText() == oldName)
			{
				item.SetText(newName);
				list.SetRowText(i, newName);
				break;
			}
		}
	}

	private static void RenameKey(Dictionary<string, string> map, string oldName, string newName)
	{
		string value;
		if (map != null && map.TryGetValue(oldName, out value))
		{
			map.Remove(oldName);
			map[newName] = value;
		}
	}

	/// <summary>
	/// Stores the objects of an editor's list as the project's list of the given index.
	/// </summary>
	internal static void StoreListObjects(ItemGrid list, int listIndex)
	{
		TProject project = AppContext.MainForm.GetProject();
		Dictionary<string, TObject> objects = project.Lists[listIndex];
		objects.Clear();
		for (int i = 0; i < list.Items.Count; i++)
		{
			TObject item = list.Items.GetItem(i).Value as TObject;
			if (item != null)
			{
				objects[item.ID] = item;
			}
		}
		project.SetHasChanged(true);
	}

	/// <summary>
	/// Removes the selected entries of an editor's list, and their names from both maps.
	/// </summary>
	internal static void RemoveSelectedEntries(ItemGrid list, Dictionary<string, string> ids, Dictionary<string, string> names)
	{
		List<int> selected = list.GetSelectedRowIndices();
		if (selected == null)
		{
			return;
		}
		foreach (int index in selected)
		{
			string name = list.Items.GetItem(index).GetText();
			ids?.Remove(name);
			names?.Remove(name);
		}
		list.RemoveSelectedItems();
	}

	/// <summary>Axis, grid and legend settings of a cross-section chart.</summary>
	internal static void SetupCrossSectionChart(Pesgo chart)
	{
		chart.PeData.UsingXDataii = false;
		chart.PeData.DateTimeMode = false;
		chart.PeData.NullDataValue = -99999.0;
		chart.PeData.NullDataValueX = -99999.0;
		chart.PeAnnotation.Show = true;
		chart.PeAnnotation.Graph.Show = true;
		chart.PeGrid.LineControl = GridLineControl.Both;
		chart.PeGrid.Style = GridStyle.Dot;
		chart.PeLegend.Show = false;
		chart.PePlot.Method = SGraphPlottingMethod.Line;
		FormPattern.ApplyChartTextSettings(chart);
	}

	internal static void ApplyChartSettings(Pesgo chart)
	{
		FormTransect.SetupCrossSectionChart(chart);
	}

	internal static void ConfigureGraph(Pesgo chart)
	{
		FormTransect.SetupCrossSectionChart(chart);
	}

	internal static void SetupTransectChart(Pesgo chart)
	{
		FormTransect.SetupCrossSectionChart(chart);
	}

	/// <summary>
	/// Plots a transect's ground line, with its bank stations (and the encroachments) as
	/// vertical lines. Returns the next free annotation index.
	/// </summary>
	internal static int PlotTransect(Pesgo chart, TTransect transect, double leftEncroach, double rightEncroach, float[] stations, float[] elevations, double top, bool markPoints, bool printMode)
	{
		int count = Math.Min(stations.Length, elevations.Length);
		chart.PeData.Subsets = 1;
		chart.PeData.Points = count;
		float minY = float.MaxValue;
		float maxY = float.MinValue;
		for (int i = 0; i < count; i++)
		{
			chart.PeData.X[0, i] = stations[i];
			chart.PeData.Y[0, i] = elevations[i];
			minY = Math.Min(minY, elevations[i]);
			maxY = Math.Max(maxY, elevations[i]);
		}
		chart.PePlot.MarkDataPoints = markPoints;
		int index = 0;
		if (count > 0)
		{
			double upper = Math.Max(maxY, top);
			FormTransect.AddLine(chart, ref index, AppHelpers.ParseDoubleOrZero(transect.Data[3]), minY, AppHelpers.ParseDoubleOrZero(transect.Data[3]), upper, Color.Gray);
			FormTransect.AddLine(chart, ref index, AppHelpers.ParseDoubleOrZero(transect.Data[4]), minY, AppHelpers.ParseDoubleOrZero(transect.Data[4]), upper, Color.Gray);
			if (leftEncroach > 0.0)
			{
				FormTransect.AddLine(chart, ref index, leftEncroach, minY, leftEncroach, upper, Color.Red);
			}
			if (rightEncroach > 0.0)
			{
				FormTransect.AddLine(chart, ref index, rightEncroach, minY, rightEncroach, upper, Color.Red);
			}
		}
		chart.PeFunction.ReinitializeResetImage();
		return index;
	}

	/// <summary>
	/// Draws a water level across the transect between its first and last station.
	/// </summary>
	internal static void AddWaterLevel(Pesgo chart, TTransect transect, double level, Color color, ref int index)
	{
		if (transect.Xdata.Count == 0)
		{
			return;
		}
		FormTransect.AddLine(chart, ref index, transect.Xdata[0], level, transect.Xdata[transect.Xdata.Count - 1], level, color);
		chart.PeFunction.ReinitializeResetImage();
	}

	private static void AddLine(Pesgo chart, ref int index, double x1, double y1, double x2, double y2, Color color)
	{
		chart.PeAnnotation.Graph.X[index] = x1;
		chart.PeAnnotation.Graph.Y[index] = y1;
		chart.PeAnnotation.Graph.Type[index] = 38;
		chart.PeAnnotation.Graph.Color[index] = color;
		chart.PeAnnotation.Graph.Text[index] = string.Empty;
		index++;
		chart.PeAnnotation.Graph.X[index] = x2;
		chart.PeAnnotation.Graph.Y[index] = y2;
		chart.PeAnnotation.Graph.Type[index] = 45;
		chart.PeAnnotation.Graph.Color[index] = color;
		chart.PeAnnotation.Graph.Text[index] = string.Empty;
		index++;
	}
}
