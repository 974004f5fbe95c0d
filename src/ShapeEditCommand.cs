/*
 * Captures a new shape with the names of existing layer shapes given by id; Commit adds it to the
 * layer, selects it, passes it to gclass27_0.method_13, keeps its Uid and records the old names
 * merged into its name.
 */
using PCSWMM;
using System.Windows.Forms;
using TatukGIS.NDK;
using System.Collections.Generic;
using TatukGIS.Viewer.Forms;
using TatukGIS.Viewer.GUI;
using PCSWMM.Enums;

class ShapeEditCommand
{
	private long shapeUid;

	internal TGIS_Shape Shape;

	private List<string> shapeNames;

	internal long ShapeUid2()
	{
		return shapeUid;
	}

	private void SetShapeUid(long uid)
	{
		shapeUid = uid;
	}

	internal ShapeEditCommand(TGIS_Shape shape, TGIS_LayerVector layer, List<long> shapeIds)
	{
		Shape = shape;
		shapeNames = new List<string>();
		// Every id must resolve in the layer; names are read here, before Commit, so later renames
		// are not seen.
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape existing = layer.GetShape(shapeIds[i]);
			existing = existing.MakeEditable();
			shapeNames.Add(ShapeExtensions.GetName(existing));
		}
	}

	internal void Commit(TGIS_LayerVector layer)
	{
		TGIS_Shape added = Shape;
		// The shape returned by AddShape replaces Shape, and ShapeUid2 returns 0 until Commit
		// runs.
		added = layer.AddShape(added, true);
		ShapeExtensions.Select(added);
		FormMain fm = AppContext.MainForm;
		fm.gclass27_0.method_13(added, false, null, null);
		SetShapeUid(added.Uid);
		Shape = added;
		string name = ShapeExtensions.GetName(added);
		fm.GetActiveProject().RecordMerge(shapeNames, name);
	}
}
