/*
 * Counts the polygon nodes in project list 7 and reports them. When the margins are in the
 * opposite state, it only registers the step. Undo sets the polygon shape types on the
 * InfiltrationLayer. Unless the project was already upgraded or no polygons were counted, Undo
 * also replaces each polygon node's shape with a centroid shape that carries its fields. Undo
 * depends on both fields that Execute sets, so Execute must run first.
 */
using PCSWMM;
using PCSWMM.LyrProp;
using TatukGIS.NDK;

internal class PolygonNodeConversion : UpgradeStep
{
	private bool alreadyUpgraded;

	private int polygonCount;

	public PolygonNodeConversion(ReportBuilder report)
		: base(report)
	{
	}

	internal override void Execute()
	{
		polygonCount = 0;
		// Set before the branch, so Undo sees it even when no report is written.
		alreadyUpgraded = Project().LeftMargin() >= 52002.0;
		if (Project().LeftMargin() < 52002.0 && Project().TopMargin() >= 52002.0)
		{
			foreach (TObject value in Project().Project().Lists[7].Values)
			{
				if (value is TNode tNode && tNode.IsPolygon)
				{
					polygonCount++;
				}
			}
			if (polygonCount > 0)
			{
				string elementHeader = string.Format(Localizer2.GetLocalizedString("10771"), Project().Title(), polygonCount) + "\r\n";
				Project().WriteTable(elementHeader, null);
				// Contains prevents the same step from being registered twice.
				if (!Project().Contains(this))
				{
					Project().AddItem(this);
					return;
				}
			}
		}
		else if (Project().LeftMargin() >= 52002.0 && Project().TopMargin() < 52002.0 && !Project().Contains(this))
		{
			Project().AddItem(this);
		}
	}

	internal override void Undo()
	{
		FormMain formMain = AppContext.MainForm;
		if (!(formMain.GisViewer.Get(AppConstants.ObjectTypeNames[4]) is InfiltrationLayer layer))
		{
			return;
		}
		layer.SetPolygonShapeTypes(alreadyUpgraded);
		if (alreadyUpgraded || polygonCount <= 0)
		{
			return;
		}
		foreach (TObject value in Project().Project().Lists[7].Values)
		{
			if (value is TNode tNode && tNode.IsPolygon)
			{
				TGIS_Shape tGIS_Shape = tNode.GetShape();
				tNode.ClearVertices();
				VectorLayerExtensions.CreateCentroidShape(layer, tGIS_Shape).CopyFields(tGIS_Shape);
				layer.Delete(tGIS_Shape.Uid);
			}
		}
		formMain.LayerGroups[4].Load(layer);
		formMain.RefreshViewer();
	}
}
