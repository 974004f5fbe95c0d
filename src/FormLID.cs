using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PCSWMM;

// Form of the program's own, written from its callers: the LID control editor (the values of
// each layer of the selected control).
public class FormLID : ProjectObjectEditorForm
{
	private List<string[]> layers;

	public FormLID(FormMain mainForm)
		: base(mainForm, 32, false, null, "LID Controls", null)
	{
	}

	/// <summary>ID of the LID control selected when the form opens.</summary>
	internal string string_2
	{
		get { return this.SelectedId; }
		set { this.SelectedId = value; }
	}

	protected override TObject NewItem(string id)
	{
		return new LidSection.TLID(id);
	}

	protected override void lstItems_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.grid.EndEdit();
		this.grid.Rows.Clear();
		this.grid.Columns.Clear();
		LidSection.TLID lid = this.Current as LidSection.TLID;
		if (lid == null)
		{
			return;
		}
		this.grid.Columns.Add("Layer", "Layer");
		this.grid.Columns.Add("Value", "Value");
		this.grid.Columns[0].ReadOnly = true;
		string[] names = new string[] { "Surface", "Pavement", "Soil", "Storage", "Drain", "Drain Mat" };
		this.layers = new List<string[]> { lid.SurfaceLayer, lid.PavementLayer, lid.SoilLayer, lid.StorageLayer, lid.DrainLayer, lid.DrainMatLayer };
		for (int layer = 0; layer < this.layers.Count; layer++)
		{
			if (this.layers[layer] == null)
			{
				continue;
			}
			for (int i = 0; i < this.layers[layer].Length; i++)
			{
				int row = this.grid.Rows.Add(names[layer] + " " + (i + 1), this.layers[layer][i]);
				this.grid.Rows[row].Tag = new int[] { layer, i };
			}
		}
		this.grid.CellEndEdit -= new DataGridViewCellEventHandler(this.grid_CellEndEdit);
		this.grid.CellEndEdit += new DataGridViewCellEventHandler(this.grid_CellEndEdit);
	}

	private void grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
	{
		int[] position = e.RowIndex < 0 ? null : this.grid.Rows[e.RowIndex].Tag as int[];
		if (position == null || this.layers == null)
		{
			return;
		}
		object cell = this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
		this.layers[position[0]][position[1]] = cell == null ? string.Empty : cell.ToString().Trim();
		this.Project.SetHasChanged(true);
	}

	/// <summary>All but the storage's cover flag (YES or NO) and the drain's flow curve are numbers.</summary>
	protected override bool IsNumber(int rowIndex, int columnIndex)
	{
		int[] position = (int[])this.grid.Rows[rowIndex].Tag;
		return !(position[0] == 3 && position[1] == 4) && !(position[0] == 4 && position[1] == 6);
	}

	protected override void Restore(TObject item, TObject copy)
	{
		LidSection.TLID lid = (LidSection.TLID)item;
		LidSection.TLID saved = (LidSection.TLID)copy;
		lid.SurfaceLayer = saved.SurfaceLayer;
		lid.PavementLayer = saved.PavementLayer;
		lid.SoilLayer = saved.SoilLayer;
		lid.StorageLayer = saved.StorageLayer;
		lid.DrainLayer = saved.DrainLayer;
		lid.DrainMatLayer = saved.DrainMatLayer;
	}

	/// <summary>True when a subcatchment of the project uses the LID control.</summary>
	internal static bool IsLidInUse(TProject project, LidSection.TLID lid)
	{
		foreach (TObject item in project.Lists[3].Values)
		{
			TSubcatch subcatch = (TSubcatch)item;
			if (subcatch.LIDs == null)
			{
				continue;
			}
			foreach (LidSection.TLIDUnit unit in subcatch.LIDs)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(unit.ID, lid.ID))
				{
					return true;
				}
			}
		}
		return false;
	}
}
