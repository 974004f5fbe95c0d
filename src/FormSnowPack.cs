using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PCSWMM;

// Form of the program's own, written from its callers: the snow pack editor, with the names of
// the snow pack surfaces and parameters.
public class FormSnowPack : ProjectObjectEditorForm
{
	private static string[] surfaces;

	private static string[] parameters;

	public FormSnowPack(FormMain mainForm)
		: base(mainForm, 31, false, null, "Snow Packs", null)
	{
	}

	/// <summary>ID of the snow pack selected when the form opens.</summary>
	internal string string_6
	{
		get { return this.SelectedId; }
		set { this.SelectedId = value; }
	}

	protected override TObject NewItem(string id)
	{
		return new TSnowpack();
	}

	protected override void lstItems_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.grid.EndEdit();
		this.grid.Rows.Clear();
		this.grid.Columns.Clear();
		TSnowpack pack = this.Current as TSnowpack;
		if (pack == null)
		{
			return;
		}
		this.grid.Columns.Add("Parameter", "Parameter");
		this.grid.Columns[0].ReadOnly = true;
		string[] names = FormSnowPack.GetSurfaceNames();
		for (int surface = 1; surface <= 3; surface++)
		{
			this.grid.Columns.Add(names[surface], names[surface]);
		}
		string[] rows = FormSnowPack.GetSurfaceParameterNames();
		for (int row = 0; row < rows.Length; row++)
		{
			this.grid.Rows.Add(rows[row], row < 6 ? pack.Data[0, row] : pack.FracPlowable, pack.Data[1, row], pack.Data[2, row]);
		}
		this.grid.CellEndEdit -= new DataGridViewCellEventHandler(this.grid_CellEndEdit);
		this.grid.CellEndEdit += new DataGridViewCellEventHandler(this.grid_CellEndEdit);
	}

	private void grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
	{
		TSnowpack pack = this.Current as TSnowpack;
		if (pack == null || e.RowIndex < 0 || e.ColumnIndex < 1)
		{
			return;
		}
		object cell = this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
		string value = cell == null ? string.Empty : cell.ToString().Trim();
		if (e.ColumnIndex == 1 && e.RowIndex == 6)
		{
			pack.FracPlowable = value;
		}
		else
		{
			pack.Data[e.ColumnIndex - 1, e.RowIndex] = value;
		}
		this.Project.SetHasChanged(true);
	}

	protected override void Restore(TObject item, TObject copy)
	{
		((TSnowpack)item).Data = ((TSnowpack)copy).Data;
		((TSnowpack)item).FracPlowable = ((TSnowpack)copy).FracPlowable;
	}

	/// <summary>
	/// Clears the cached names so they are built again (after a language change).
	/// </summary>
	internal static void ClearNames()
	{
		FormSnowPack.surfaces = null;
		FormSnowPack.parameters = null;
	}

	/// <summary>The seven parameters of a snow pack surface.</summary>
	internal static string[] GetSurfaceParameterNames()
	{
		if (FormSnowPack.parameters == null)
		{
			FormSnowPack.parameters = new string[]
			{
				"Min. Melt Coeff.", "Max. Melt Coeff.", "Base Temperature", "Free Water Capacity",
				"Initial Snow Depth", "Initial Free Water", "Depth at 100% Cover"
			};
		}
		return FormSnowPack.parameters;
	}

	/// <summary>The snow pack heading, then its three surfaces (plowable, impervious, pervious).</summary>
	internal static string[] GetSurfaceNames()
	{
		if (FormSnowPack.surfaces == null)
		{
			FormSnowPack.surfaces = new string[] { "Snow Pack", "Plowable", "Impervious", "Pervious" };
		}
		return FormSnowPack.surfaces;
	}

	/// <summary>True when a subcatchment of the project uses the snow pack (Data[22]).</summary>
	internal static bool IsPackUsed(TProject project, TObject pack)
	{
		foreach (TObject subcatch in project.Lists[3].Values)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(subcatch.Data[22], pack.ID))
			{
				return true;
			}
		}
		return false;
	}
}
