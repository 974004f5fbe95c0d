/*
 * Fills grid cells inside a polygon by inverse-distance weighting with power 2. ApplyInterpolation
 * collects the cells whose centres lie inside the shape and gathers sample cells with data from a
 * thin buffer around the shape's outline. It computes each target's value in parallel, and only
 * then writes the values back to the grid. CollectPointsInside and CollectPointsParallel are the
 * two cell collectors. The parallel one splits the work by column on a background task while the
 * caller polls progress.
 */
using System.Threading.Tasks;
using TatukGIS.NDK;
using static AppHelpers;
using static Localizer2;
using System;
using System.Collections.Generic;
using System.Threading;

internal class InverseDistanceSampler
{
	internal void ApplyInterpolation(TGIS_Shape shape, FloatGrid grid, bool skipNoData)
	{
		// With skipNoData false, NoData cells inside the polygon are also targets.
		var shapes = InverseDistanceSampler.CollectPointsInside(shape.AsPolygon(), grid, skipNoData);

		if (shapes.Count == 0)
		{
			return;
		}

		var arc_shapes = this.CollectBufferPoints(shape, grid);

		int count = shapes.Count;
		// Each iteration writes only its own target's value and only reads arc_shapes, so targets
		// can run concurrently.
		Parallel.For(0, count, new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
			(int index) =>
			{
				this.InterpolatePoint(shapes[index], arc_shapes);
			}
		);
		
		// Grid writes run on this thread after the parallel pass has finished.
		for (var index = 0; index < shapes.Count; index++)
		{
			grid.SetValue(shapes[index].index.X, shapes[index].index.Y, shapes[index].value);
		}
	}

	internal void InterpolateAll(FloatGrid grid, List<SamplePoint> targets, List<SamplePoint> samples)
	{
		for (int i = 0; i < targets.Count; i++)
		{
			this.InterpolatePoint(targets[i], samples);
		}

		for (var index = 0; index < targets.Count; index++)
		{
			grid.SetValue(targets[index].index.X, targets[index].index.Y, targets[index].value);
		}
	}

	/// <summary>
	/// A sample at distance zero supplies its value directly, which also avoids dividing by zero.
	/// Raw weights are 1/d²: samples at distances 1 and 2 with values 10 and 20 give 1 and 0.25,
	/// normalised to 0.8 and 0.2, which yields 12.
	/// </summary>
	private void InterpolatePoint(SamplePoint target, List<SamplePoint> samples)
	{
		int power = 2;
		var total = 0.0;
		var distances = new double[samples.Count];

		for (int i = 0; i < samples.Count; i++)
		{
			distances[i] = TGIS_Utils.GisPoint2Point(target.location, samples[i].location);
			if (distances[i] == 0.0)
			{
				target.value = samples[i].value;
				return;
			}
			distances[i] = 1.0 / Math.Pow(distances[i], (double)power);
			total += distances[i];
		}

		// With no samples the target keeps the value it was collected with.
		if (samples.Count == 0)
		{
			return;
		}

		var weights = new double[samples.Count];
		double weightSum = 0.0;
		// Weight 0 is taken as the remainder so the weights sum to exactly 1 despite rounding.
		for (int i = 1; i < samples.Count; i++)
		{
			weights[i] = distances[i] / total;
			weightSum += weights[i];
		}
		weights[0] = 1.0 - weightSum;

		total = 0.0;
		for (int i = 0; i < samples.Count; i++)
		{
			total += (double)samples[i].value * weights[i];
		}
		target.value = (float)total;
	}

	private List<SamplePoint> CollectBufferPoints(TGIS_Shape shape, FloatGrid grid)
	{
		// c is half a square cell's diagonal; for width 10, sqrt(200) ≈ 14.14 and c ≈ 7.07. A
		// buffer of that width reaches the centre of every cell the outline passes through.
		var c = Math.Sqrt(grid.CellWidth() * grid.CellWidth() * 2);
		c /= 2;

		var tgis_ShapeArc = shape.AsArc();
		var bufferShape = SharedTopology().MakeBuffer(tgis_ShapeArc, c);
		var bufferedArcPolygon = bufferShape.AsPolygon();

		// Samples skip NoData so only cells with values feed the weighting.
		return InverseDistanceSampler.CollectPointsInside(bufferedArcPolygon, grid, true);
	}

	/// <summary>
	/// Finds all grid cells whose centres lie inside the polygon and returns them as pixel points
	/// </summary>
	internal static List<SamplePoint> CollectPointsInside(TGIS_ShapePolygon polygon, FloatGrid grid, bool skipNoData = true)
	{
		var formMain = AppContext.MainForm;

		var list = new List<SamplePoint>();
		double x;
		double y;
		y = x = 0.0;
		var rectangle = grid.GetCellRectangle(polygon.Extent);
		// The progress bar is driven only when called on the UI thread; calls from worker threads
		// skip it.
		var openBar = !formMain.InvokeRequired;
		if (openBar)
		{
			formMain.SetProgressBar(GetLocalizedString("9110"), rectangle.Right + 1);
		}
		// step is about 1% of the columns; 500 columns give step 5 and an update every 6 columns.
		// Grids taller than 1000 rows get step 1 so they report more often.
		var step = rectangle.Width / 100;
		var counter = 0;
		if (rectangle.Height > 1000 && step > 1)
			step = 1;
		// Right and Bottom are inclusive bounds.
		for (var i = rectangle.X; i <= rectangle.Right; i++)
		{
			for (var j = rectangle.Y; j <= rectangle.Bottom; j++)
			{
				if (skipNoData && grid.IsNoData(i, j))
					continue;
				grid.CellCenter(i, j, ref x, ref y);
				var point = new TGIS_Point(x, y);
				if (TGIS_Utils.GisIsPointInsidePolygon(point, polygon))
				{
					var item = new SamplePoint(i, j, point);
					item.value = grid.GetValue(i, j);
					list.Add(item);
				}
			}
			counter++;
			if (openBar && counter > step)
			{
				counter = 0;
				formMain.SetRange(i, 1);
			}
		}
		if (openBar)
		{
			formMain.CloseBar();
		}

		return list;
	}

	/// <summary>
	/// Finds all grid cells whose centres lie inside the polygon, column by column in parallel, and returns them as pixel points
	/// </summary>
	internal static List<SamplePoint> CollectPointsParallel(TGIS_ShapePolygon polygon, FloatGrid grid, bool skipNoData = true)
	{
		var formMain = AppContext.MainForm;

		ProgressCounter progressCounter = null;
		var bounds = grid.GetCellRectangle(polygon.Extent);
		var openBar = !formMain.InvokeRequired;
		if (openBar)
		{
			progressCounter = new ProgressCounter(GetLocalizedString("9110"), bounds.Width, false);
		}

		// output is indexed by absolute column so each iteration fills only its own slot. Slots
		// below bounds.X stay null and are skipped when merging.
		var output = new List<SamplePoint>[bounds.Right + 1];
		int processed = 0;
		var task = Task.Factory.StartNew(delegate ()
		{
			Parallel.For(bounds.X, output.Length, new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
				delegate (int column)
				{
					output[column] = new List<SamplePoint>();
						for (var j = bounds.Y; j <= bounds.Bottom; j++)
						{
							if (skipNoData && grid.IsNoData(column, j))
								continue;
							var point = grid.CellToPoint(column, j);
							if (TGIS_Utils.GisIsPointInsidePolygon(point, polygon))
							{
								var item = new SamplePoint(column, j, point);
								item.value = grid.GetValue(column, j);
								output[column].Add(item);
							}
						}
						// Iterations run concurrently, so the shared count is incremented under a
						// lock.
						lock (polygon)
						{ 
							processed++; 
						}
				}
			);
		});
		var reported = 0;
		// Polls every 200 ms, advancing progress by one step whenever the count has grown, until
		// the task completes or faults.
		while (true)
		{
			if (openBar && processed > reported)
			{
				progressCounter.Increment(1);
				reported = processed;
			}
			if (task.Status == TaskStatus.RanToCompletion || task.Status == TaskStatus.Faulted)
				break;
			Thread.Sleep(200);
		}

		if (openBar)
		{
			progressCounter.Finish();
		}

		var result = new List<SamplePoint>();

		// Merging slot by slot orders the result by column, then by row.
		processed = 0;
		while (processed < output.Length)
		{
			if (output[processed] != null && output[processed].Count != 0)
			{
				result.AddRange(output[processed]);
				output[processed].Clear();
			}

			processed++;
		}

		return result;
	}

	/// <summary>
	/// Returns the simplified polygon, or the input when Simplify does not yield a polygon.
	/// </summary>
	private static TGIS_ShapePolygon SimplifyPolygon(TGIS_ShapePolygon polygon, double tolerance)
	{
		var simplified = polygon.Simplify(tolerance, true) as TGIS_ShapePolygon;
		if (simplified != null)
		{
			polygon = simplified;
		}
		return polygon;
	}

	internal static FloatGrid BuildSampleGrid(FloatGrid grid, TGIS_LayerVector layer, double distance)
	{
		var tFloodEdgeInterpolateHelper = new SurfaceProcessor();

		var result = tFloodEdgeInterpolateHelper.ApplyRampAdjustment(grid, layer, 10f, 100f, distance);
		
		return result;
	}

	/// <summary>
	/// Builds a one-point shape at a fixed coordinate and iterates the pixel items the first viewer
	/// layer yields for it, discarding each; any exception is written to the console.
	/// </summary>
	internal static void ProbeLayerLoop()
	{
		var point = new TGIS_Point(453908.712448815, 4987521.5);
		var tgis_ShapePoint = new TGIS_ShapePoint();
		tgis_ShapePoint.Reset();
		tgis_ShapePoint.Lock(TGIS_Lock.Extent);
		tgis_ShapePoint.AddPart();
		tgis_ShapePoint.AddPoint(point);
		tgis_ShapePoint.Unlock();

		try
		{
			foreach (object obj in ((TGIS_LayerPixel)AppContext.MainForm.tgis_ViewerWnd_0.Items[0]).Loop(0.0, tgis_ShapePoint, false))
			{
				_ = (TGIS_PixelItem)obj;
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
		}
	}
}
