/*
 * Snaps the shared edges of a vector layer's polygons and then cuts rings of their union into
 * triangles. On a worker thread, Execute merges every shape of the layer into one union shape and
 * wraps each single-part shape in a PolygonSnapper. Snapping keeps in Results only the snappers
 * whose shape changed, and writes those shapes back. Qualifying rings of the topology-fixed union
 * are cut into triangles, and each triangle is passed to an ArcSnapper together with Results.
 * After the await, ExecuteAsync logs the report lines and then opens a confirmation form or shows
 * a nothing-found message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class PolygonTriangulator
{
	private readonly TGIS_LayerVector layer;

	/// <summary>
	/// Snappers whose shape changed. Every ArcSnapper.Process call also receives this list, and its
	/// count decides what ShowResults opens.
	/// </summary>
	internal List<PolygonSnapper> Results;

	/// <summary>
	/// Snap distance given to every PolygonSnapper and ArcSnapper. It is read while Execute runs,
	/// so it must be set before ExecuteAsync.
	/// </summary>
	internal double Tolerance;

	internal bool IsBusy;

	private FormMain formMain;

	private string caption;

	/// <summary>
	/// Recreated at the start of each Execute. It gathers one line per skipped multipart shape and
	/// the message of any exception.
	/// </summary>
	private StringBuilder report;

	private ProgressCounter progress;

	/// <summary>
	/// The two calls after the await run only once Execute has finished, so they see the complete
	/// report and Results.
	/// </summary>
	internal async void ExecuteAsync()
	{
		await Task.Run(new Action(RunExecute));
		ReportSkippedShapes();
		ShowResults();
	}

	internal TGIS_LayerVector Layer
	{
		get
		{
			return layer;
		}
	}

	internal PolygonTriangulator(TGIS_LayerVector vectorLayer)
	{
		layer = vectorLayer;
		Results = new List<PolygonSnapper>();
		IsBusy = false;
		formMain = AppContext.MainForm;
		caption = Localizer2.GetLocalizedString("6582");
	}

	private void ReportSkippedShapes()
	{
		string text = report.ToString();
		if (!string.IsNullOrEmpty(text))
		{
			text = Localizer2.GetLocalizedString("6588") + "\r\n\r\n" + text;
			formMain.WriteLogMessage(text, caption);
		}
	}

	private void ShowResults()
	{
		if (Results.Count > 0)
		{
			FormConfirm formConfirm = new FormConfirm(formMain, Results);
			formConfirm.Show();
		}
		else
		{
			FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("6585"), caption, MessageBoxIcon.Asterisk);
		}
	}

	/// <summary>
	/// The first shape's parts seed a new polygon, and every later shape is unioned into it. The
	/// progress total is twice the id count because this pass and SnapShapes each step once per
	/// item.
	/// </summary>
	private void CollectShapes(List<PolygonSnapper> snappers, out TGIS_Shape unionShape)
	{
		TGIS_LayerVector vectorLayer = Layer;
		List<long> uids = AppHelpers.GetAllShapeIds(vectorLayer);
		unionShape = null;
		if (uids != null && uids.Count != 0)
		{
			progress = new ProgressCounter(Localizer2.GetLocalizedString("6586"), uids.Count * 2, true);
			for (int i = 0; i < uids.Count; i++)
			{
				TGIS_Shape shape = vectorLayer.GetShape(uids[i]);
				shape = shape.MakeEditable();
				if (unionShape == null)
				{
					unionShape = new TGIS_ShapePolygon();
					unionShape.Layer = vectorLayer;
					List<TGIS_Point>[] coords = AppHelpers.GetShapeParts(shape);
					AppHelpers.SetShapeParts(unionShape, coords);
				}
				else
				{
					unionShape.Layer = vectorLayer;
					unionShape = unionShape.Union(shape, true);
				}
				// This check comes after the union, so a multipart shape still joins unionShape
				// but gets no snapper, and continue also skips its progress step.
				int numParts = shape.GetNumParts();
				if (numParts > 1)
				{
					report.AppendLine(string.Format(Localizer2.GetLocalizedString("6587"), numParts, shape.Uid));
					continue;
				}
				PolygonSnapper snapper = new PolygonSnapper(vectorLayer, shape);
				snappers.Add(snapper);
				progress.Increment(0);
			}
		}
	}

	private void SnapShapes(List<PolygonSnapper> snappers)
	{
		// One point list is shared by all snappers in order, not created fresh per shape.
		List<TGIS_Point> pts = new List<TGIS_Point>();
		for (int i = 0; i < snappers.Count; i++)
		{
			PolygonSnapper snapper = snappers[i];
			snapper.SnapPoints(Tolerance, pts);
			if (snapper.IsChanged())
			{
				Results.Add(snapper);
			}
			progress.Increment(0);
		}
	}

	internal void Execute()
	{
		report = new StringBuilder();
		TGIS_LayerVector vectorLayer = Layer;
		ViewStateSnapshot snapshot = new ViewStateSnapshot();
		try
		{
			// If activation fails nothing runs, but finally still restores the view.
			if (!snapshot.ActivateLayerList(vectorLayer, null))
			{
				return;
			}
			List<PolygonSnapper> snappers = new List<PolygonSnapper>();
			CollectShapes(snappers, out var unionShape);
			if (snappers.Count == 0)
			{
				return;
			}
			SnapShapes(snappers);
			for (int i = 0; i < Results.Count; i++)
			{
				Results[i].WriteCleanedShape();
			}
			unionShape = AppHelpers.SharedTopology().FixShape(unionShape, true);
			unionShape.Layer = vectorLayer;
			ProcessUnion(unionShape, Tolerance);
			progress.Finish();
			if (Results.Count > 0)
			{
				formMain.RefreshViewer();
			}
		}
		catch (Exception ex)
		{
			// A failure ends the run and its message is logged through ReportSkippedShapes instead
			// of escaping the worker thread.
			report.AppendLine(ex.Message);
		}
		finally
		{
			snapshot.RestoreView();
		}
	}

	/// <summary>
	/// Only parts whose PartStatus returns -1 are handled. A closed ring repeats its first point at
	/// the end, so 4 points form a triangle and more than 4 are cut into triangles; shorter parts
	/// are ignored.
	/// </summary>
	private void ProcessUnion(TGIS_Shape shape, double tolerance)
	{
		if (shape == null)
		{
			return;
		}
		int status = 0;
		shape.Lock(TGIS_Lock.Projection);
		TGIS_ShapePolygon polygon = shape.AsPolygon();
		shape.Unlock();
		TGIS_Topology topology = new TGIS_Topology();
		List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(polygon);
		for (int i = 0; i < parts.Length; i++)
		{
			if (topology.PartStatus(polygon, i, ref status) != -1)
			{
				continue;
			}
			if (parts[i].Count > 4)
			{
				ProcessPart(parts[i], tolerance);
			}
			else if (parts[i].Count == 4)
			{
				ProcessTriangle(parts[i], tolerance);
			}
		}
	}

	private void ProcessPart(List<TGIS_Point> points, double tolerance)
	{
		List<ArcSnapper> list = new List<ArcSnapper>();
		ArcSnapper item;
		while (TryCutTriangle(points, tolerance, out item))
		{
			list.Add(item);
		}
		for (int i = 0; i < list.Count; i++)
		{
			list[i].Process(Results);
		}
	}

	/// <summary>
	/// This is ear cutting. The first run of three distinct consecutive points whose chord from
	/// first to third lies inside the ring is cut off, and its middle point is removed. Example:
	/// A,B,C,D,E,A with A-C inside yields A,B,C,A and leaves A,C,D,E,A. At four points the whole
	/// list becomes the last triangle and is cleared, so the next call returns false.
	/// </summary>
	private bool TryCutTriangle(List<TGIS_Point> points, double tolerance, out ArcSnapper snapper)
	{
		snapper = null;
		if (points.Count < 4)
		{
			return false;
		}
		if (points.Count == 4)
		{
			snapper = new ArcSnapper(Layer, points, tolerance);
			points.Clear();
			return true;
		}
		// Rebuilt from the current points on each call, so each test sees the ring after earlier
		// cuts.
		TGIS_ShapePolygon polygon = new TGIS_ShapePolygon();
		AppHelpers.SetShapePoints(polygon, points.ToArray());
		TGIS_ShapeArc arc = new TGIS_ShapeArc();
		int i;
		for (i = 2; i < points.Count; i++)
		{
			if (!TGIS_Utils.GisIsSamePoint(points[i - 1], points[i - 2]) && !TGIS_Utils.GisIsSamePoint(points[i - 1], points[i]) && !TGIS_Utils.GisIsSamePoint(points[i], points[i - 2]))
			{
				AppHelpers.SetShapeLine(arc, points[i - 2], points[i]);
				if (polygon.Contains(arc))
				{
					List<TGIS_Point> triangle = new List<TGIS_Point>();
					triangle.Add(points[i - 2]);
					triangle.Add(points[i - 1]);
					triangle.Add(points[i]);
					triangle.Add(points[i - 2]);
					points.RemoveAt(i - 1);
					snapper = new ArcSnapper(Layer, triangle, tolerance);
					return true;
				}
			}
		}
		return false;
	}

	private void ProcessTriangle(List<TGIS_Point> points, double tolerance)
	{
		ArcSnapper snapper = new ArcSnapper(Layer, points, tolerance);
		snapper.Process(Results);
	}

	private void RunExecute()
	{
		Execute();
	}
}
