/*
 * Derives a flow-direction grid from an elevation grid, using codes 1 to 8, or -1 where a cell has
 * no usable downhill neighbour. AssignDirections must run first: it fills inverseDistances, which
 * the slope and direction searches read. RouteFlow then calls ResolveFlats repeatedly, passing it
 * a queue of unresolved cells. Each pass builds a surface from distance to a draining cell plus
 * nearness to higher ground, and while cells remain it writes that surface over the elevation
 * grid. FillSinks instead labels flats and routes them by two breadth-first gradients.
 * ComputeDrainage turns directions into slopes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

internal class FlowRouter
{
	internal const short NoData = -32768;

	private const int Unassigned = -1;

	/// <summary>
	/// Reciprocal centre-to-centre distance to each neighbour, indexed by direction 1 to 8 (index 0
	/// unused). AssignDirections fills it from the cell size, so every slope calculation here
	/// depends on that call.
	/// </summary>
	private double[] inverseDistances;

	internal FlowRouter()
	{
		inverseDistances = new double[9];
	}

	/// <summary>
	/// Returns a new direction grid and may overwrite the passed elevation grid with the adjusted
	/// surface from ResolveFlats. Passes repeat only while the unresolved count is positive and
	/// still falling, so a pass that frees no cell stops the loop and the rest keep -1.
	/// </summary>
	internal FloatGrid RouteFlow(FloatGrid elevation)
	{
		FormMain formMain0 = AppContext.MainForm;
		int columns = elevation.Columns();
		int rows = elevation.Rows();
		// Progress range scales with cell count: 4000 columns by 2000 rows gives 8,000,000 /
		// 80,000 = 100 steps, and grids under 80,000 cells give 0.
		int value = columns * rows / 80000;
		formMain0.SetProgressBar((string)Localizer2.GetLocalizedString("8835"), value);
		FloatGrid directions = new FloatGrid(elevation, -99999f);
		formMain0.Step(1);
		formMain0.Step(3);
		long unresolved = AssignDirections(elevation, directions);
		formMain0.Step(5);
		long previous;
		Queue<Point> depressions = new Queue<Point>();
		// Makes the first ResolveFlats call seed the queue from the -1 cells. That call clears the
		// flag, so later calls reuse what it left queued.
		bool populateQueue = true;
		if (unresolved > 0)
		{
			previous = unresolved;
			unresolved = ResolveFlats(elevation, directions, depressions, ref populateQueue);
			formMain0.IncrementProgress();
			while (unresolved > 0 && unresolved < previous)
			{
				previous = unresolved;
				unresolved = ResolveFlats(elevation, directions, depressions, ref populateQueue);
			}
		}
		formMain0.CloseBar();
		return directions;
	}

	/// <summary>
	/// Scans every cell in row order and writes a direction, writes -1 for an interior cell with no
	/// usable downhill neighbour, or clears the cell. Returns the number of -1 cells.
	/// </summary>
	private int AssignDirections(FloatGrid elevation, FloatGrid directions)
	{
		double cellWidth = elevation.CellWidth();
		double cellHeight = elevation.CellHeight();
		int xSize = elevation.Columns();
		int ySize = elevation.Rows();
		int unresolved = 0;
		for (int i = 1; i <= 8; i++)
		{
			// Computes 1 / sqrt((dx·w)² + (dy·h)²). With 10 by 10 cells, an offset on one axis
			// gives 0.1 and an offset on both axes gives 1/sqrt(200) ≈ 0.0707.
			inverseDistances[i] = 1.0 / Math.Sqrt((double)RasterStrip.DeltaX[i] * cellWidth * (double)RasterStrip.DeltaX[i] * cellWidth + (double)RasterStrip.DeltaY[i] * (double)RasterStrip.DeltaY[i] * cellHeight * cellHeight);
		}
		for (int y = 0; y < ySize; y++)
		{
			for (int x = 0; x < xSize; x++)
			{
				// A cell with any of its four axis neighbours outside the grid is cleared, so the
				// edge rows and columns never get a direction.
				if (elevation.IsInside(x - 1, y) && elevation.IsInside(x + 1, y) && elevation.IsInside(x, y - 1) && elevation.IsInside(x, y + 1))
				{
					if (elevation.IsNoData(x, y))
					{
						directions.ClearCell(x, y);
						continue;
					}
					int state = 0;
					// A no-data cell anywhere among the eight neighbours also clears the cell.
					// state becomes -1 at the first such neighbour, and the loop stops at the next
					// check.
					for (int direction = 1; direction <= 8; direction++)
					{
						if (state == -1)
						{
							break;
						}
						System.Drawing.Point point = default(System.Drawing.Point);
						point.Y = y + RasterStrip.DeltaY[direction];
						point.X = x + RasterStrip.DeltaX[direction];
						if (elevation.IsNoData(point.X, point.Y))
						{
							state = -1;
						}
					}
					if (state == -1)
					{
						directions.ClearCell(x, y);
						continue;
					}
					// The cell is preset to -1 so that it keeps -1, and is counted, when
					// SetSteepestDirection finds no positive slope.
					directions.SetValue(x, y, -1f);
					SetSteepestDirection(x, y, directions, elevation);
					if (directions.GetValue(x, y) == -1f)
					{
						unresolved++;
					}
				}
				else
				{
					directions.ClearCell(x, y);
				}
			}
			AppContext.MainForm.IncrementProgress();
		}
		return unresolved;
	}

	/// <summary>
	/// For each interior cell with a direction, stores the elevation drop to the downstream
	/// neighbour multiplied by that direction's inverse distance. Cells without data or on the edge
	/// are cleared in slopes.
	/// </summary>
	private void ComputeSlopes(FloatGrid directions, FloatGrid elevation, FloatGrid slopes)
	{
		int xSize = elevation.Columns();
		int ySize = elevation.Rows();
		for (int y = 0; y < ySize; y++)
		{
			for (int x = 0; x < xSize; x++)
			{
				if (!directions.IsNoData(x, y))
				{
					if (directions.IsInside(x - 1, y) && directions.IsInside(x + 1, y) && directions.IsInside(x, y - 1) && directions.IsInside(x, y + 1))
					{
						short direction = (short)directions.GetValue(x, y);
						if (direction < 1)
						{
							slopes.SetValue(x, y, 0f);
							continue;
						}
						int neighbourX = x + RasterStrip.DeltaX[direction];
						int neighbourY = y + RasterStrip.DeltaY[direction];
						float drop = elevation.GetValue(x, y) - elevation.GetValue(neighbourX, neighbourY);
						// A cell at 105 flowing to 100 with an inverse distance of 0.1 gives 5 ×
						// 0.1 = 0.5.
						slopes.SetValue(x, y, (float)((double)drop * inverseDistances[direction]));
					}
					else
					{
						slopes.ClearCell(x, y);
					}
				}
				else
				{
					slopes.ClearCell(x, y);
				}
			}
		}
	}

	/// <summary>
	/// Runs one flat-resolution pass over the queued -1 cells. Output starts at 1 and a cell is
	/// raised once per sweep until it drains, and cells that never drain are cleared. A count that
	/// is larger the earlier a cell was linked to higher ground is then added, and ResolveDirection
	/// reroutes each queued cell on the result. Only cells still at -1 stay queued, and their
	/// number is returned. When any remain, Output replaces the elevation values.
	/// </summary>
	private long ResolveFlats(FloatGrid elevation, FloatGrid directions, Queue<Point> depressions, ref bool populateQueue)
	{
		SweepContext context = new SweepContext();
		context.Owner = this;
		context.Source = directions;
		context.Target = elevation;
		int columns = context.Target.Columns();
		int rows = context.Target.Rows();
		double cellWidth = context.Target.CellWidth();
		double cellHeight = context.Target.CellHeight();
		int xSize;
		int ySize;
		bool resolved;
		bool finished;
		float drop = 0f;
		context.Output = new FloatGrid(context.Target, 1f);
		int changed;
		int previous;
		int progressStep;
		int progress;
		int count = 0;
		FloatGrid higher = new FloatGrid(context.Target, 0f);
		FloatGrid towardsHigher;
		System.Drawing.Point point;
		int neighbourY;
		int neighbourX;
		// On the first pass only, every -1 cell is collected in row order. Later passes take the
		// queue as the last pass left it.
		if (populateQueue)
		{
			populateQueue = false;
			for (ySize = 0; ySize < rows; ySize++)
			{
				for (xSize = 0; xSize < columns; xSize++)
				{
					if (context.Source.GetValue(xSize, ySize) == -1f)
					{
						point = default(System.Drawing.Point);
						point.X = xSize;
						point.Y = ySize;
						depressions.Enqueue(point);
						count++;
					}
				}
			}
		}
		else
		{
			count = depressions.Count;
		}
		context.Cells = new List<System.Drawing.Point>();
		// Dequeuing and re-enqueuing each item copies the queue into Cells for the parallel sweep
		// and leaves the queue in its original order. The later loops rotate it the same way.
		for (int q = 0; q < count; q++)
		{
			point = depressions.Dequeue();
			context.Cells.Add(point);
			depressions.Enqueue(point);
		}
		int direction;
		finished = false;
		previous = -1;
		context.Iteration = 1;
		changed = 0;
		progressStep = count / 100;
		// Sweeps repeat until two consecutive sweeps raise the same number of cells. A sweep that
		// raises none ends the loop at once. Cells with no outlet are raised every sweep by a
		// steady count, which also ends it.
		while (changed != previous)
		{
			context.Changed = 0;
			previous = changed;
			if (context.Iteration > 1)
			{
				progress = 0;
				for (int i = 0; i < count; i++)
				{
					point = depressions.Dequeue();
					xSize = point.X;
					ySize = point.Y;
					depressions.Enqueue(point);
					resolved = false;
					// A cell drains if any neighbour that IsDiagonalOpen allows is no higher and
					// already holds a direction 1 to 8. It also drains if such a neighbour is
					// level with it and its Output is below the sweep number, meaning it stopped
					// being raised earlier.
					for (direction = 1; direction <= 8; direction++)
					{
						if (IsDiagonalOpen(direction, xSize, ySize, context.Source))
						{
							neighbourY = ySize + RasterStrip.DeltaY[direction];
							neighbourX = xSize + RasterStrip.DeltaX[direction];
							drop = context.Target.GetValue(xSize, ySize) - context.Target.GetValue(neighbourX, neighbourY);
							float neighbourDirection = context.Source.GetValue(neighbourX, neighbourY);
							if (drop >= 0f && neighbourDirection > 0f && neighbourDirection < 9f)
							{
								resolved = true;
							}
							else if (drop == 0f)
							{
								float neighbourOutput = context.Output.GetValue(neighbourX, neighbourY);
								if (neighbourOutput >= 0f && neighbourOutput < (float)context.Iteration)
								{
									resolved = true;
								}
							}
						}
					}
					// A cell three steps from a draining neighbour is raised in sweeps 1 and 2 and
					// ends with Output 3, so Output tracks step distance to an outlet.
					if (!resolved)
					{
						context.Output.AddToCell(xSize, ySize, 1f);
						context.Changed++;
					}
					progress++;
					if (progress > progressStep)
					{
						progress = 0;
						AppContext.MainForm.IncrementProgress();
					}
				}
			}
			else
			{
				// The first sweep runs in parallel through SweepContext over Cells. Each worker
				// sums the cells it raised, and the sums are added to Changed at the end. Later
				// sweeps run in queue order.
				System.Threading.Tasks.Parallel.For(0,
					count,
					delegate () { return 0; },
					(item, state, localResult) => context.ProcessIndex(item, state, localResult),
					(finalResult) => context.AddChanged(finalResult)
					);
			}
			changed = context.Changed;
			context.Iteration++;
		}
		// Cells still undrained after the last sweep are cleared in the direction grid. They stay
		// in the queue.
		if (changed > 0)
		{
			progress = 0;
			for (int i = 0; i < count; i++)
			{
				point = depressions.Dequeue();
				xSize = point.X;
				ySize = point.Y;
				depressions.Enqueue(point);
				resolved = false;
				for (direction = 1; direction <= 8; direction++)
				{
					if (IsDiagonalOpen(direction, xSize, ySize, context.Source))
					{
						neighbourY = ySize + RasterStrip.DeltaY[direction];
						neighbourX = xSize + RasterStrip.DeltaX[direction];
						drop = context.Target.GetValue(xSize, ySize) - context.Target.GetValue(neighbourX, neighbourY);
						float neighbourDirection = context.Source.GetValue(neighbourX, neighbourY);
						if (drop >= 0f && neighbourDirection > 0f && neighbourDirection < 9f)
						{
							resolved = true;
						}
						else if (drop == 0f && context.Output.GetValue(neighbourX, neighbourY) >= 0f && context.Output.GetValue(neighbourX, neighbourY) < (float)context.Iteration)
						{
							resolved = true;
						}
					}
				}
				if (!resolved)
				{
					context.Source.ClearCell(xSize, ySize);
				}
				progress++;
				if (progress > progressStep)
				{
					progress = 0;
					AppContext.MainForm.IncrementProgress();
				}
			}
		}
		towardsHigher = new FloatGrid();
		towardsHigher.Configure(columns, rows, cellWidth, cellHeight, 0f);
		finished = false;
		previous = 0;
		// Marks queued cells that sit next to higher ground. Each later pass also marks cells
		// beside a marked cell whose towardsHigher count is positive. higher is never reset, so
		// the marked set only grows.
		while (!finished)
		{
			context.Changed = 0;
			progress = 0;
			for (int i = 0; i < count; i++)
			{
				point = depressions.Dequeue();
				xSize = point.X;
				ySize = point.Y;
				depressions.Enqueue(point);
				for (direction = 1; direction <= 8; direction++)
				{
					neighbourY = ySize + RasterStrip.DeltaY[direction];
					neighbourX = xSize + RasterStrip.DeltaX[direction];
					if (context.Target.GetValue(xSize, ySize) - context.Target.GetValue(neighbourX, neighbourY) < 0f)
					{
						higher.SetValue(xSize, ySize, 1f);
					}
					if (higher.GetValue(neighbourX, neighbourY) > 0f && towardsHigher.GetValue(neighbourX, neighbourY) > 0f)
					{
						higher.SetValue(xSize, ySize, 1f);
					}
				}
				progress++;
				if (progress > progressStep)
				{
					progress = 0;
					AppContext.MainForm.IncrementProgress();
				}
			}
			for (int row = 0; row < rows; row++)
			{
				for (int column = 0; column < columns; column++)
				{
					float higherValue = higher.GetValue(column, row);
					// Every marked cell gains 1 per pass, so earlier marks end larger. Over 4
					// passes, a cell marked in pass 1 ends at 4 and one marked in pass 3 ends at
					// 2.
					towardsHigher.AddToCell(column, row, (higherValue > 0f) ? 1 : 0);
					if (higherValue > 0f)
					{
						context.Changed++;
					}
				}
			}
			changed = context.Changed;
			// Stops after a pass that marks no new cells. Because previous starts at 0, a queue
			// with no higher ground ends after one pass.
			if (changed == previous)
			{
				finished = true;
			}
			previous = changed;
		}
		for (int i = 0; i < count; i++)
		{
			point = depressions.Dequeue();
			xSize = point.X;
			ySize = point.Y;
			depressions.Enqueue(point);
			// Output now grows with distance from a draining cell and with nearness to higher
			// ground, so descending it leads toward outlets and away from higher ground.
			context.Output.AddToCell(xSize, ySize, towardsHigher.GetValue(xSize, ySize));
		}
		long remaining = 0L;
		long result = 0L;
		progress = 0;
		// Cells are re-enqueued only if ResolveDirection leaves them at -1, so the queue and the
		// returned count hold exactly the cells left for the next pass.
		for (int i = 0; i < count; i++)
		{
			point = depressions.Dequeue();
			xSize = point.X;
			ySize = point.Y;
			ResolveDirection(xSize, ySize, context.Source, context.Target, context.Output, higher);
			if (context.Source.GetValue(xSize, ySize) == -1f)
			{
				depressions.Enqueue(point);
				remaining++;
			}
			progress++;
			if (progress > progressStep)
			{
				progress = 0;
				AppContext.MainForm.IncrementProgress();
			}
		}
		result = remaining;
		// The adjusted surface overwrites the caller's elevation for the whole grid, so the next
		// pass routes on it.
		if (result > 0L)
		{
			for (int row = 0; row < rows; row++)
			{
				for (int column = 0; column < columns; column++)
				{
					context.Target.SetValue(column, row, context.Output.GetValue(column, row));
				}
			}
		}
		context.Output.Release();
		higher.Release();
		towardsHigher.Release();
		return result;
	}

	/// <summary>
	/// Per-cell form of the sweep test, used by the parallel first sweep. It raises Output by 1 and
	/// returns 1 when no open neighbour drains or settled before iteration, and otherwise returns
	/// 0.
	/// </summary>
	private int MarkUnresolved(System.Drawing.Point point, FloatGrid directions, FloatGrid elevation, FloatGrid output, int iteration)
	{
		int x = point.X;
		int y = point.Y;
		bool resolved = false;
		for (int i = 1; i <= 8; i++)
		{
			if (!IsDiagonalOpen(i, x, y, directions))
			{
				continue;
			}
			int neighbourY = y + RasterStrip.DeltaY[i];
			int neighbourX = x + RasterStrip.DeltaX[i];
			float drop = elevation.GetValue(x, y) - elevation.GetValue(neighbourX, neighbourY);
			float neighbourDirection = directions.GetValue(neighbourX, neighbourY);
			if (drop >= 0f && neighbourDirection > 0f && neighbourDirection < 9f)
			{
				resolved = true;
			}
			else if (drop == 0f && output.GetValue(neighbourX, neighbourY) >= 0f && output.GetValue(neighbourX, neighbourY) < (float)iteration)
			{
				resolved = true;
			}
		}
		int result = 0;
		if (!resolved)
		{
			output.AddToCell(x, y, 1f);
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Only directions 2, 4, 6 and 8 can be closed. Each one reads the two neighbours listed in its
	/// case: 1 and 3, 3 and 5, 7 and 5, or 1 and 7. It is closed when the first holds the literal
	/// code or the second holds crossing. Every other direction returns true.
	/// </summary>
	private bool IsDiagonalOpen(int direction, int x, int y, FloatGrid directions)
	{
		int blocked = 0;
		switch (direction)
		{
		case 2:
		{
			int crossing = 8;
			int firstX = x + RasterStrip.DeltaX[1];
			int firstY = y + RasterStrip.DeltaY[1];
			int secondX = x + RasterStrip.DeltaX[3];
			int secondY = y + RasterStrip.DeltaY[3];
			if (directions.GetValue(firstX, firstY) == 4f || directions.GetValue(secondX, secondY) == (float)crossing)
			{
				blocked = 1;
			}
			break;
		}
		case 4:
		{
			int crossing = 2;
			int firstX = x + RasterStrip.DeltaX[3];
			int firstY = y + RasterStrip.DeltaY[3];
			int secondX = x + RasterStrip.DeltaX[5];
			int secondY = y + RasterStrip.DeltaY[5];
			if (directions.GetValue(firstX, firstY) == 6f || directions.GetValue(secondX, secondY) == (float)crossing)
			{
				blocked = 1;
			}
			break;
		}
		case 6:
		{
			int crossing = 8;
			int firstX = x + RasterStrip.DeltaX[7];
			int firstY = y + RasterStrip.DeltaY[7];
			int secondX = x + RasterStrip.DeltaX[5];
			int secondY = y + RasterStrip.DeltaY[5];
			if (directions.GetValue(firstX, firstY) == 4f || directions.GetValue(secondX, secondY) == (float)crossing)
			{
				blocked = 1;
			}
			break;
		}
		case 8:
		{
			int crossing = 2;
			int firstX = x + RasterStrip.DeltaX[1];
			int firstY = y + RasterStrip.DeltaY[1];
			int secondX = x + RasterStrip.DeltaX[7];
			int secondY = y + RasterStrip.DeltaY[7];
			if (directions.GetValue(firstX, firstY) == 6f || directions.GetValue(secondX, secondY) == (float)crossing)
			{
				blocked = 1;
			}
			break;
		}
		}
		return blocked == 0;
	}

	/// <summary>
	/// Picks the neighbour with the largest positive drop per unit distance. Odd directions are
	/// scanned first, and even ones replace the choice only when strictly steeper and open, so ties
	/// keep the lower odd code. Level or higher neighbours never qualify because steepest starts at
	/// 0.
	/// </summary>
	private void SetSteepestDirection(int x, int y, FloatGrid directions, FloatGrid elevation)
	{
		double steepest = 0.0;
		short direction = 1;
		int best = 0;
		double height = elevation.GetValue(x, y);
		for (direction = 1; direction <= 8; direction += 2)
		{
			int neighbourX = x + RasterStrip.DeltaX[direction];
			int neighbourY = y + RasterStrip.DeltaY[direction];
			// From a height of 100, with inverse distances of 0.1 and 0.0707, a neighbour at 98
			// gives 0.2 and one at 97 gives about 0.212.
			double slope = inverseDistances[direction] * (height - (double)elevation.GetValue(neighbourX, neighbourY));
			if (slope > steepest)
			{
				steepest = slope;
				best = direction;
			}
		}
		for (direction = 2; direction <= 8; direction += 2)
		{
			int neighbourX = x + RasterStrip.DeltaX[direction];
			int neighbourY = y + RasterStrip.DeltaY[direction];
			double slope = inverseDistances[direction] * (height - (double)elevation.GetValue(neighbourX, neighbourY));
			if (slope > steepest && IsDiagonalOpen(direction, x, y, directions))
			{
				steepest = slope;
				best = direction;
			}
		}
		if (best > 0)
		{
			directions.SetValue(x, y, best);
		}
	}

	/// <summary>
	/// Sets a flat cell's direction on the Output surface. It scans odd before even directions and
	/// skips neighbours for which IsFlowingInto is true. Marked neighbours compete by Output slope,
	/// keeping the steepest positive one. The first unmarked neighbour not higher in elevation is
	/// taken at once, overriding any earlier pick. If none qualifies, the value stays.
	/// </summary>
	private void ResolveDirection(int x, int y, FloatGrid directions, FloatGrid elevation, FloatGrid output, FloatGrid higher)
	{
		short[] order = new short[8] { 1, 3, 5, 7, 2, 4, 6, 8 };
		double steepest = 0.0;
		short direction = 1;
		for (int i = 0; i < 8; i++)
		{
			direction = order[i];
			int neighbourY = y + RasterStrip.DeltaY[direction];
			int neighbourX = x + RasterStrip.DeltaX[direction];
			if (directions.IsFlowingInto(x, y, neighbourX, neighbourY))
			{
				continue;
			}
			if (higher.GetValue(neighbourX, neighbourY) > 0f)
			{
				double slope = inverseDistances[direction] * (double)(output.GetValue(x, y) - output.GetValue(neighbourX, neighbourY));
				if (slope > steepest)
				{
					directions.SetValue(x, y, direction);
					steepest = slope;
				}
			}
			else if (!((double)elevation.GetValue(x, y) - (double)elevation.GetValue(neighbourX, neighbourY) < 0.0))
			{
				directions.SetValue(x, y, direction);
				return;
			}
		}
	}

	/// <summary>
	/// Alternative to RouteFlow that leaves the elevation grid untouched. Directions start at -1
	/// with -99999 as no-data, and ResolveFlatAreas then routes the flats that have an outlet.
	/// </summary>
	internal FloatGrid FillSinks(FloatGrid elevation)
	{
		FormMain formMain0 = AppContext.MainForm;
		int columns = elevation.Columns();
		int rows = elevation.Rows();
		int value = columns * rows / 80000;
		formMain0.SetProgressBar((string)Localizer2.GetLocalizedString("8835"), value);
		FloatGrid directions = new FloatGrid();
		directions.Configure(elevation.Columns(), elevation.Rows(), elevation.CellWidth(), elevation.CellHeight(), -1f);
		directions.SetExtent(elevation.Extent());
		directions.SetNoDataValue(-99999);
		formMain0.Step(1);
		AssignDirections(elevation, directions);
		formMain0.Step(5);
		ResolveFlatAreas(elevation, directions);
		formMain0.CloseBar();
		return directions;
	}

	/// <summary>
	/// Low edges are cells with a direction beside a level -1 cell, and high edges are -1 cells
	/// beside higher ground. Flats are labelled from the low edges, two breadth-first gradients are
	/// combined, and each unresolved flat cell points down that gradient.
	/// </summary>
	private void ResolveFlatAreas(FloatGrid elevation, FloatGrid directions)
	{
		FloatGrid gradient = new FloatGrid(elevation, 0f);
		FloatGrid labels = new FloatGrid(elevation, 0f);
		Queue<System.Drawing.Point> lowEdges = new Queue<System.Drawing.Point>();
		Queue<System.Drawing.Point> highEdges = new Queue<System.Drawing.Point>();
		FindFlatEdges(elevation, directions, highEdges, lowEdges);
		// With no outlet anywhere, no flat can be routed and every -1 cell keeps -1.
		if (lowEdges.Count == 0)
		{
			return;
		}
		int label = 1;
		Queue<System.Drawing.Point> kept = new Queue<System.Drawing.Point>();
		// Each unlabelled low edge starts a flood fill with a new label. Every edge is moved into
		// kept, so lowEdges is intact afterwards.
		while (lowEdges.Count > 0)
		{
			System.Drawing.Point point = lowEdges.Dequeue();
			kept.Enqueue(point);
			if (labels.GetValue(point.X, point.Y) == 0f)
			{
				LabelFlat(point.X, point.Y, label, labels, elevation);
				label++;
				AppContext.MainForm.IncrementProgress();
			}
		}
		lowEdges = kept;
		kept = new Queue<System.Drawing.Point>();
		// High edges with no label belong to flats without an outlet and are dropped.
		while (highEdges.Count > 0)
		{
			System.Drawing.Point point2 = highEdges.Dequeue();
			if (labels.GetValue(point2.X, point2.Y) > 0f)
			{
				kept.Enqueue(point2);
			}
		}
		highEdges = kept;
		// label ends one past the last label used. Entries 1 to label-1 receive each flat's
		// largest away-from-higher step.
		int[] maxima = new int[label + 1];
		GradientAwayFromHigher(highEdges, directions, labels, gradient, maxima);
		GradientTowardsLower(lowEdges, directions, labels, gradient, maxima);
		AssignFlatDirections(gradient, labels, directions);
		gradient.Release();
		labels.Release();
		GC.Collect();
	}

	/// <summary>
	/// Only interior cells still at -1 are set. Those with no lower same-label neighbour get -1
	/// back, including all unlabelled cells, which share gradient 0.
	/// </summary>
	private void AssignFlatDirections(FloatGrid gradient, FloatGrid labels, FloatGrid directions)
	{
		int lastColumn = directions.Columns() - 1;
		int lastRow = directions.Rows() - 1;
		for (int i = 1; i < lastColumn; i++)
		{
			for (int j = 1; j < lastRow; j++)
			{
				if (!gradient.IsNoData(i, j) && directions.GetValue(i, j) == -1f)
				{
					float value = FindLowestNeighbour(gradient, labels, i, j);
					directions.SetValue(i, j, value);
				}
			}
		}
	}

	/// <summary>
	/// Returns the direction of the same-label neighbour whose gradient is lowest and below the
	/// cell's own value, or -1 when no neighbour is lower.
	/// </summary>
	private float FindLowestNeighbour(FloatGrid gradient, FloatGrid labels, int x, int y)
	{
		float lowest = gradient.GetValue(x, y);
		int best = -1;
		for (int i = 1; i <= 8; i++)
		{
			int neighbourX = x + RasterStrip.DeltaX[i];
			int neighbourY = y + RasterStrip.DeltaY[i];
			if (labels.GetValue(neighbourX, neighbourY) == labels.GetValue(x, y))
			{
				float value = gradient.GetValue(neighbourX, neighbourY);
				// On equal values an odd code replaces an even one already chosen, so neighbours 2
				// and 3 both at 4 yield 3. The reverse never happens.
				if (value < lowest || (value == lowest && best > 0 && best % 2 == 0 && i % 2 == 1))
				{
					lowest = gradient.GetValue(neighbourX, neighbourY);
					best = i;
				}
			}
		}
		return best;
	}

	/// <summary>
	/// Spreads breadth-first from the high edges through same-label -1 cells, writing the ring
	/// number: edge cells get 1, their neighbours 2, and so on. The (-1,-1) marker separates rings.
	/// The loop ends when the marker is the only item, which is immediate for an empty queue.
	/// </summary>
	private void GradientAwayFromHigher(Queue<System.Drawing.Point> edges, FloatGrid directions, FloatGrid labels, FloatGrid gradient, int[] maxima)
	{
		int step = 1;
		System.Drawing.Point point = default(System.Drawing.Point);
		System.Drawing.Point marker = new System.Drawing.Point(-1, -1);
		edges.Enqueue(marker);
		while (edges.Count != 1)
		{
			point = edges.Dequeue();
			int x = point.X;
			int y = point.Y;
			if (x == -1)
			{
				step++;
				edges.Enqueue(marker);
				AppContext.MainForm.IncrementProgress();
				continue;
			}
			if (gradient.GetValue(x, y) > 0f)
			{
				continue;
			}
			gradient.SetValue(x, y, step);
			// Steps never decrease, so this ends as the flat's largest step.
			maxima[(int)labels.GetValue(x, y)] = step;
			for (int i = 1; i <= 8; i++)
			{
				int neighbourX = x + RasterStrip.DeltaX[i];
				int neighbourY = y + RasterStrip.DeltaY[i];
				if (labels.IsInside(neighbourX, neighbourY) && labels.GetValue(neighbourX, neighbourY) == labels.GetValue(x, y) && directions.GetValue(neighbourX, neighbourY) == -1f)
				{
					edges.Enqueue(new System.Drawing.Point(neighbourX, neighbourY));
				}
			}
		}
	}

	/// <summary>
	/// Runs the same ring-by-ring spread from the low edges, using its own visited grid because
	/// gradient is being rewritten. With a flat maximum of 3, a cell at away-step 1 reached in ring
	/// 3 gets 8, and one at away-step 3 reached in ring 1 gets 2.
	/// </summary>
	private void GradientTowardsLower(Queue<System.Drawing.Point> edges, FloatGrid directions, FloatGrid labels, FloatGrid gradient, int[] maxima)
	{
		int step = 1;
		System.Drawing.Point point = default(System.Drawing.Point);
		System.Drawing.Point marker = new System.Drawing.Point(-1, -1);
		FloatGrid visited = new FloatGrid(directions, -1f);
		edges.Enqueue(marker);
		while (edges.Count != 1)
		{
			point = edges.Dequeue();
			int x = point.X;
			int y = point.Y;
			if (x == -1)
			{
				step++;
				edges.Enqueue(marker);
				AppContext.MainForm.IncrementProgress();
				continue;
			}
			if (visited.GetValue(x, y) > 0f)
			{
				continue;
			}
			// The towards-lower step is doubled so it outweighs the away-from-higher term. The
			// result is the flat maximum minus the current value plus 2×step.
			visited.SetValue(x, y, 2 * step);
			float current = gradient.GetValue(x, y);
			gradient.SetValue(x, y, (float)maxima[(int)labels.GetValue(x, y)] - current + (float)(2 * step));
			for (int i = 1; i <= 8; i++)
			{
				int neighbourX = x + RasterStrip.DeltaX[i];
				int neighbourY = y + RasterStrip.DeltaY[i];
				if (labels.IsInside(neighbourX, neighbourY) && labels.GetValue(neighbourX, neighbourY) == labels.GetValue(x, y) && directions.GetValue(neighbourX, neighbourY) == -1f)
				{
					edges.Enqueue(new System.Drawing.Point(neighbourX, neighbourY));
				}
			}
		}
	}

	/// <summary>
	/// Flood-fills label over connected cells with exactly the start cell's elevation. Neighbours
	/// are queued whenever they are inside and hold data, and are filtered on dequeue, so a cell
	/// may be queued twice but is labelled once.
	/// </summary>
	private void LabelFlat(int x, int y, int label, FloatGrid labels, FloatGrid elevation)
	{
		Queue<System.Drawing.Point> queue = new Queue<System.Drawing.Point>();
		System.Drawing.Point point = new System.Drawing.Point(x, y);
		queue.Enqueue(point);
		float height = elevation.GetValue(x, y);
		while (queue.Count > 0)
		{
			point = queue.Dequeue();
			if (elevation.GetValue(point.X, point.Y) != height || labels.GetValue(point.X, point.Y) > 0f)
			{
				continue;
			}
			labels.SetValue(point.X, point.Y, label);
			for (int i = 1; i < RasterStrip.DeltaX.Length; i++)
			{
				int neighbourX = point.X + RasterStrip.DeltaX[i];
				int neighbourY = point.Y + RasterStrip.DeltaY[i];
				if (elevation.IsInside(neighbourX, neighbourY) && !elevation.IsNoData(neighbourX, neighbourY))
				{
					queue.Enqueue(new System.Drawing.Point(neighbourX, neighbourY));
				}
			}
		}
	}

	/// <summary>
	/// Classifies each cell with data at most once, stopping at its first matching neighbour.
	/// </summary>
	private void FindFlatEdges(FloatGrid elevation, FloatGrid directions, Queue<System.Drawing.Point> highEdges, Queue<System.Drawing.Point> lowEdges)
	{
		int columns = elevation.Columns();
		int rows = elevation.Rows();
		for (int y = 0; y < rows; y++)
		{
			for (int x = 0; x < columns; x++)
			{
				if (directions.IsNoData(x, y))
				{
					continue;
				}
				float direction = directions.GetValue(x, y);
				float height = elevation.GetValue(x, y);
				for (int k = 1; k < RasterStrip.DeltaX.Length; k++)
				{
					int neighbourX = x + RasterStrip.DeltaX[k];
					int neighbourY = y + RasterStrip.DeltaY[k];
					if (directions.IsInside(neighbourX, neighbourY) && !directions.IsNoData(neighbourX, neighbourY))
					{
						if (direction != -1f)
						{
							if (directions.GetValue(neighbourX, neighbourY) == -1f && elevation.GetValue(neighbourX, neighbourY) == height)
							{
								System.Drawing.Point lowEdge = new System.Drawing.Point(x, y);
								lowEdges.Enqueue(lowEdge);
								break;
							}
						}
						else if (direction == -1f && height < elevation.GetValue(neighbourX, neighbourY))
						{
							System.Drawing.Point highEdge = new System.Drawing.Point(x, y);
							highEdges.Enqueue(highEdge);
							break;
						}
					}
				}
			}
			AppContext.MainForm.IncrementProgress();
		}
	}

	/// <summary>
	/// Builds a temporary direction grid and returns only the slope grid. With no flat resolution,
	/// -1 cells get slope 0.
	/// </summary>
	internal FloatGrid ComputeDrainage(FloatGrid elevation)
	{
		FormMain formMain0 = AppContext.MainForm;
		formMain0.SetProgressBar((string)Localizer2.GetLocalizedString("8835"), 100);
		FloatGrid directions = new FloatGrid(elevation, -1f);
		directions.SetNoDataValue(-99999);
		formMain0.Step(1);
		float noDataValue = -99999f;
		FloatGrid slopes = new FloatGrid(elevation, noDataValue);
		formMain0.Step(2);
		AssignDirections(elevation, directions);
		formMain0.Step(8);
		ComputeSlopes(directions, elevation, slopes);
		directions.Release();
		formMain0.CloseBar();
		return slopes;
	}

	/// <summary>
	/// Shared state for the parallel first sweep. Changed is added to only through AddChanged.
	/// </summary>
	private sealed class SweepContext
	{
		public List<System.Drawing.Point> Cells;

		public FlowRouter Owner;

		public FloatGrid Source;

		public FloatGrid Target;

		public FloatGrid Output;

		public short Iteration;

		public int Changed;

		/// <summary>
		/// Loop body for Parallel.For: adds 1 to the worker's running total when MarkUnresolved
		/// raised Cells[index].
		/// </summary>
		internal int ProcessIndex(int index, System.Threading.Tasks.ParallelLoopState state, int localResult)
		{
			System.Drawing.Point point = Cells[index];
			localResult += Owner.MarkUnresolved(point, Source, Target, Output, Iteration);
			return localResult;
		}

		/// <summary>
		/// Runs once per worker with its total. Interlocked.Add lets workers finishing together add
		/// to Changed without losing counts.
		/// </summary>
		internal void AddChanged(int value)
		{
			if (value > 0)
			{
				System.Threading.Interlocked.Add(ref Changed, value);
			}
		}
	}
}
