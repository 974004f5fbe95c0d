/*
 * Snapshots one vector layer's shape names when constructed, splitting them into selected and
 * unselected lists, and later gathers per-shape field values as OverrideRow entries. The
 * constructor runs CollectShapeNames, which creates both name lists, so every other member relies
 * on construction having completed. Callers then report the selected names, test or remove
 * unselected names from a project list, and add the shapes whose fields should be copied.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Text;
using TatukGIS.NDK;

internal class LayerOverrides
{
	private string layerName;

	private List<string> unselectedNames;

	private List<string> selectedNames;

	protected FormMain mainForm;

	private int listIndex;

	/// <summary>
	/// Filled only by AddShape; starts empty and is handed out by reference from GetShapeRecords,
	/// so callers see later additions.
	/// </summary>
	private List<OverrideRow> shapeRecords;

	internal List<OverrideRow> GetShapeRecords()
	{
		return this.shapeRecords;
	}

	internal int SelectedCount()
	{
		return this.selectedNames.Count;
	}

	internal string LayerName()
	{
		return this.layerName;
	}

	internal int ListIndex()
	{
		return this.listIndex;
	}

	internal LayerOverrides(string layerName, int listIndex)
	{
		this.listIndex = listIndex;
		this.layerName = layerName;
		this.mainForm = AppContext.MainForm;
		this.shapeRecords = new List<OverrideRow>();
		this.CollectShapeNames();
	}

	internal void WriteSelectedReport(StringBuilder report)
	{
		if (this.SelectedCount() > 0)
		{
			report.AppendLine(string.Format(Localizer2.GetLocalizedString("2330"), this.selectedNames.Count, this.layerName));
			for (int i = 0; i < this.selectedNames.Count; i++)
			{
				report.AppendLine("\t" + this.selectedNames[i]);
			}
			report.AppendLine();
		}
	}

	/// <summary>
	/// Removes each unselected name from project list listIndex + 3, e.g. listIndex 2 targets
	/// Lists[5]; a negative listIndex leaves every list untouched.
	/// </summary>
	internal virtual void RemoveFromProjectLists(TProject project)
	{
		if (this.listIndex >= 0)
		{
			int index = this.listIndex + 3;
			for (int i = 0; i < this.unselectedNames.Count; i++)
			{
				string key = this.unselectedNames[i];
				if (project.Lists[index].ContainsKey(key))
				{
					project.Lists[index].Remove(key);
				}
			}
		}
	}

	/// <summary>
	/// Walks every shape of the layer with FindFirst over the whole world, then FindNext until it
	/// returns null; duplicate names are kept in both lists.
	/// </summary>
	private void CollectShapeNames()
	{
		TGIS_LayerVector layer = (TGIS_LayerVector)this.mainForm.GisViewer.Get(this.layerName);
		TGIS_Shape shape = layer.FindFirst(TGIS_Utils.GisWholeWorld());
		this.unselectedNames = new List<string>();
		this.selectedNames = new List<string>();
		while (shape != null)
		{
			shape = shape.MakeEditable();
			string text = ShapeExtensions.GetName(shape);
			if (shape.IsSelected)
			{
				this.selectedNames.Add(text);
			}
			else
			{
				this.unselectedNames.Add(text);
			}
			shape = layer.FindNext();
		}
	}

	internal bool ContainsUnselected(string name)
	{
		return this.unselectedNames.Contains(name);
	}

	internal void AddShape(TGIS_Shape shape)
	{
		if (shape != null && shape.Layer != null)
		{
			shape = shape.MakeEditable();
			// Copies every field of the shape's own layer into the row, keyed by field name.
			Dictionary<string, int> fields = VectorLayerExtensions.GetFieldIndexMap(shape.Layer);
			OverrideRow item = new OverrideRow(ShapeExtensions.GetName(shape));
			foreach (string current in fields.Keys)
			{
				item.SetFieldValue(current, shape.GetField(current));
			}
			this.shapeRecords.Add(item);
		}
	}
}
