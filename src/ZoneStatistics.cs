/*
 * Computes per-polygon statistics of a pixel layer. For each listed shape uid it builds a
 * CellSummary, then summarises all of them in parallel on a background task while the calling
 * thread polls a progress bar. Each summary holds the count, minimum, maximum and mean of the data
 * cells whose centres fall inside the polygon. When there are none, it falls back to the cell
 * under the centroid. ExportStatistics runs this on the Subcatchments layer against the current
 * layer and writes a tab-separated table to the log.
 */
using System.Threading.Tasks;
using TatukGIS.NDK;
using static AppHelpers;
using static Localizer2;

using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Threading;

internal class ZoneStatistics
{
	internal CellSummary[] BuildCells(TGIS_LayerVector layer, List<long> uids, TGIS_LayerPixel pixelLayer, string caption)
	{
		var formMain = AppContext.MainForm;

		var grid = new FloatGrid(pixelLayer);

		// An empty uid list returns null, which ExportStatistics treats as producing no rows.
		if (uids.Count == 0)
		{
			return null;
		}

		var cells = new CellSummary[uids.Count];
		
		try
		{
			ShowWaitCursor();
			
			formMain.SetProgressBar(caption, uids.Count);

			int count = uids.Count;
			int index = 0;
			// Summaries are created one by one on this thread before the parallel pass starts.
			while (index < count)
			{
				var shape = layer.GetShape(uids[index]);
				shape = shape.MakeEditable();

				cells[index] = new CellSummary((TGIS_ShapePolygon)shape);

				index++;
			}

			index = 0;

			var task = Task.Factory.StartNew(delegate ()
			{
				Parallel.For(0, count, new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, delegate (int cellIndex)
				{
					// onDone runs only after SummarizeCell succeeds, so progress counts completed
					// cells.
					this.SummarizeCell(cells[cellIndex], grid, delegate
					{
						index++;
					});
				});
			});

			int reported = 0;
			while (true)
			{
				if (index > reported)
				{
					formMain.SetRange(index, 1);
					reported = index;
				}
				// Polls every 200 ms until the parallel task has run to completion.
				if (task.Status == TaskStatus.RanToCompletion)
				{
					break;
				}
				Thread.Sleep(200);
			}
			formMain.CloseBar();
		}
		catch (Exception exception)
		{
			ShowErrorDialog(exception, null);
		}
		finally
		{
			ResetCursor();
		}

		return cells;
	}

	private void SummarizeCell(CellSummary cell, FloatGrid grid, Action onDone)
	{
		try
		{
			var points = InverseDistanceSampler.CollectPointsInside(cell.Polygon, grid, true);

			if (points.Count > 0)
			{
				double sum = 0, min = 0, max = 0;
				for (int i = 0; i < points.Count; i++)
				{
					double value = grid.GetValue(points[i].index.X, points[i].index.Y);
					// The first value seeds sum, min and max; values 3, 7, 5 give min 3, max 7 and
					// mean 5.
					if (i == 0)
						min = (sum = (max = value));
					else
					{
						sum += value;
						if (value > max)
							max = value;
						if (value < min)
							min = value;
					}
				}

				cell.CellCount = points.Count;
				cell.Min = min;
				cell.Max = max;
				cell.Mean = sum / points.Count;
			}
			else
			{
				// When no cell centre lies inside, as with a polygon smaller than a cell, the cell
				// under the centroid counts as one sample if it has data; otherwise CellCount
				// stays 0.
				var polygonCentroid = cell.Polygon.Centroid();
				var point = grid.CoordinateToPixel(polygonCentroid.X, polygonCentroid.Y);
				if (!grid.IsNoData(point.X, point.Y))
				{
					cell.CellCount = 1;
					cell.Min = cell.Max = cell.Mean =
						grid.GetValue(point.X, point.Y);
				}
					
			}

			onDone();
		}
		catch (Exception exception)
		{
			// Exceptions break into an attached debugger and are written to the console; onDone is
			// then skipped.
			if (Debugger.IsAttached)
				Debugger.Break();
			Console.Write(exception.ToString());
		}
	}

	internal static void ExportStatistics()
	{
		var formMain = AppContext.MainForm;

		var layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get("Subcatchments");
		var pixelLayer = (TGIS_LayerPixel)formMain.GetCurrentLayer();
		var uids = GetAllShapeIds(layer);
		var tFloodAreaHelper = new ZoneStatistics();
		var array = tFloodAreaHelper.BuildCells(layer, uids, pixelLayer, GetLocalizedString("8836"));
		var stringBuilder = new StringBuilder();
		stringBuilder.AppendLine("Uid \t cells \t Min \t Max \t Mean");
		// Rows follow uid order, and null entries are skipped.
		for (int i = 0; array != null && i < array.Length; i++)
		{

			if (array[i] != null)
			{
				stringBuilder.AppendLine(array[i].ToString());
			}
		}

		formMain.WriteLogMessage(stringBuilder.ToString(), null);

	}
}
