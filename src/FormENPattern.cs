using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.EPANET;

// Form of the program's own, written from its callers: the EPANET time pattern editor (the
// multipliers of each pattern), pattern usage, and patterns made from loaded series.
public class FormENPattern : ProjectObjectEditorForm
{
	private const int PatternList = 6;

	public FormENPattern(bool selectMode, string title, string okText)
		: base(AppContext.MainForm, PatternList, selectMode, title, "Patterns", okText)
	{
	}

	/// <summary>ID of the pattern selected when the form opens.</summary>
	internal string SelectedPatternId
	{
		get { return this.SelectedId; }
		set { this.SelectedId = value; }
	}

	protected override TObject NewItem(string id)
	{
		return new TPattern(PatternList);
	}

	protected override void lstItems_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.grid.EndEdit();
		this.grid.Rows.Clear();
		this.grid.Columns.Clear();
		TPattern pattern = this.Current as TPattern;
		if (pattern == null)
		{
			return;
		}
		this.grid.Columns.Add("Period", "Period");
		this.grid.Columns.Add("Multiplier", "Multiplier");
		this.grid.Columns[0].ReadOnly = true;
		this.grid.AllowUserToAddRows = true;
		for (int i = 0; i < pattern.Multipliers.Count; i++)
		{
			this.grid.Rows.Add((i + 1).ToString(), pattern.Multipliers[i]);
		}
		this.grid.CellEndEdit -= new DataGridViewCellEventHandler(this.grid_RowsChanged);
		this.grid.CellEndEdit += new DataGridViewCellEventHandler(this.grid_RowsChanged);
		this.grid.UserAddedRow -= new DataGridViewRowEventHandler(this.grid_RowsChanged);
		this.grid.UserAddedRow += new DataGridViewRowEventHandler(this.grid_RowsChanged);
	}

	/// <summary>
	/// Edited and added rows go back to the pattern's multipliers: Mono commits the value typed into
	/// the new row after its CellEndEdit, so the multipliers are built again as the row is added.
	/// </summary>
	private void grid_RowsChanged(object sender, EventArgs e)
	{
		TPattern pattern = this.Current as TPattern;
		if (pattern == null)
		{
			return;
		}
		pattern.Multipliers.Clear();
		foreach (DataGridViewRow row in this.grid.Rows)
		{
			object value = row.IsNewRow ? null : row.Cells[1].Value;
			if (value != null && value.ToString().Trim().Length > 0)
			{
				pattern.Multipliers.Add(value.ToString().Trim());
			}
		}
		this.Project.SetHasChanged(true);
	}

	protected override void Restore(TObject item, TObject copy)
	{
		((TPattern)item).Multipliers = ((TPattern)copy).Multipliers;
	}

	/// <summary>
	/// The patterns named by the objects of the project (in any of their values), with the number
	/// of references to each.
	/// </summary>
	internal static Dictionary<string, int> CountPatternReferences(TProject2 project)
	{
		Dictionary<string, int> result = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		if (project == null)
		{
			return result;
		}
		Dictionary<string, TObject> patterns = project.Lists[PatternList];
		for (int listIndex = 0; listIndex < project.Lists.Length; listIndex++)
		{
			if (listIndex == PatternList || project.Lists[listIndex] == null)
			{
				continue;
			}
			foreach (TObject item in project.Lists[listIndex].Values)
			{
				if (item.Data == null)
				{
					continue;
				}
				foreach (string value in item.Data)
				{
					if (!string.IsNullOrEmpty(value) && patterns.ContainsKey(value))
					{
						int count;
						result.TryGetValue(value, out count);
						result[value] = count + 1;
					}
				}
			}
		}
		return result;
	}

	/// <summary>An EPANET pattern holding the values of a loaded series; false when it has none.</summary>
	internal static bool TryCreatePattern(TimeSeriesType series, FunctionType function, out TPattern pattern)
	{
		pattern = null;
		if (series == null || series.Value == null || series.Value.Length == 0)
		{
			return false;
		}
		pattern = new TPattern(PatternList);
		pattern.ID = series.ID;
		pattern.Comment = function != null ? function.Name : string.Empty;
		foreach (float value in series.Value)
		{
			pattern.Multipliers.Add(value.ToString());
		}
		return true;
	}
}
