/*
 * Computes a filled copy of an elevation grid in which each relaxed cell ends at its own ground
 * value or at the lowest of its eight neighbours, whichever is higher, so closed hollows rise to
 * their spill level. Process fixes edge cells, cells next to no-data and seed points at ground,
 * sets every other cell to float.MaxValue, then lowers queued cells until a pass changes nothing.
 * Small grids run that loop on two ping-pong stacks. Larger ones are split into strips with halo
 * rows, relaxed in alternating odd and even phases, and copied back into the parent's filled grid.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

internal class RasterStrip {
    /// <summary>
    /// Each Parallel.For worker touches only its own strip. The only shared write is the
    /// Interlocked increment of pending, which counts the strips that still changed in the current
    /// round.
    /// </summary>
    private sealed class ParallelState {
        public RasterStrip[] strips;

        public List<RasterStrip> oddStrips;

        public int pending;

        public List<RasterStrip> evenStrips;

        public ParallelState() { }

        internal void SeedStrip(int index) {
            strips[index].InitializeStacks(null);
        }

        internal void RelaxOdd(int index) {
            bool done = true;
            oddStrips[index].Relax(ref done);
            if (!done) {
                Interlocked.Add(ref pending, 1);
            }
        }

        internal void RelaxEven(int index) {
            bool done = true;
            evenStrips[index].Relax(ref done);
            if (!done) {
                Interlocked.Add(ref pending, 1);
            }
        }
    }

    /// <summary>
    /// Used as the no-data value of every filled grid created here.
    /// </summary>
    private const float EmptyValue = -99999f;

    /// <summary>
    /// Equals float.MaxValue. It marks interior cells not yet lowered and starts each search for
    /// the lowest neighbour.
    /// </summary>
    private const float Infinity = 3.40282347E+38f;

    /// <summary>
    /// Paired with DeltaY. Entry 0 is the cell itself, and entries 1 to 8 are the eight neighbours,
    /// starting east and turning through north (row minus one), west and south. The loops use only
    /// entries 1 to 8.
    /// </summary>
    internal static int[] DeltaX = new int[9] { 0, 1, 1, 0, -1, -1, -1, 0, 1 };

    internal static int[] DeltaY = new int[9] { 0, 0, -1, -1, -1, 0, 1, 1, 1 };

    private FloatGrid source;

    private FloatGrid filled;

    private ChunkedStack<int> stack;

    private ChunkedStack<int> nextStack;

    private int firstRow;

    private int endRow;

    private bool isTopStrip;

    private RasterStrip previous;

    private RasterStrip next;

    internal RasterStrip(FloatGrid grid) {
        source = grid;
    }

    /// <summary>
    /// Copies the strip's rows plus one halo row above (unless the strip starts at row 0) and one
    /// below (unless it reaches the parent's last row). Example: startRow 100 and rowCount 50 in a
    /// 1000-row parent copy rows 99 to 150, which is 52 rows.
    /// </summary>
    public RasterStrip(int startRow, int rowCount, RasterStrip parent) {
        firstRow = startRow;
        endRow = startRow + rowCount;
        int copyFrom, copyTo;
        if (startRow > 0) {
            copyFrom = startRow - 1;
            isTopStrip = false;
            copyTo = 1;
        } else {
            copyFrom = startRow;
            isTopStrip = true;
            copyTo = 0;
        }
        copyTo = copyTo + copyFrom + rowCount + 1;
        if (copyTo > parent.source.Rows()) {
            copyTo = parent.source.Rows();
        }
        TatukGIS.NDK.TGIS_Extent extent = parent.source.Extent();
        extent.YMax -= copyFrom * parent.source.CellHeight();
        extent.YMin = extent.YMax - copyTo * parent.source.CellHeight();
        FloatGrid sourceStrip = new FloatGrid();
        sourceStrip.Configure(parent.source.Columns(), copyTo - copyFrom, parent.source.CellWidth(), parent.source.CellHeight(), parent.source.NoDataValue());
        sourceStrip.SetExtent(extent);
        sourceStrip.CopyRowsFrom(0, parent.source, copyFrom, copyTo);
        FloatGrid filledStrip = new FloatGrid(sourceStrip, EmptyValue);
        // Starts from the parent's current filled values, so the parent's filled grid must already
        // be initialised.
        filledStrip.CopyRowsFrom(0, parent.filled, copyFrom, copyTo);
        source = sourceStrip;
        filled = filledStrip;
    }

    internal FloatGrid Process(StreamMerger merger, bool applySeeds = true) {
        int columns = source.Columns();
        int rows = source.Rows();
        // The progress bar maximum is cells / 80000 in integer division, e.g. 4000 × 2000 gives
        // 100. step is then reused as the number of rows between ticks.
        int step = (int)(columns * rows * 1.0) / 80000;
        filled = new FloatGrid(source, EmptyValue);
        FormMain mainForm = AppContext.MainForm;
        mainForm.SetProgressBar(Localizer2.GetLocalizedString("8838"), step);
        step = rows / 50;
        int counter = 0;
        for (int row = 0; row < rows; row++) {
            for (int column = 0; column < columns; column++) {
                if (source.IsNoData(column, row)) {
                    filled.ClearCell(column, row);
                } else if (source.IsInside(column - 1, row) && source.IsInside(column + 1, row) && source.IsInside(column, row - 1) && source.IsInside(column, row + 1)) {
                    bool nearNoData = false;
                    for (int k = 1; k <= 8; k++) {
                        int neighbourColumn = column + DeltaX[k];
                        int neighbourRow = row + DeltaY[k];
                        if (source.IsNoData(neighbourColumn, neighbourRow)) {
                            nearNoData = true;
                            break;
                        }
                    }
                    // Interior cells touching no-data in any direction also keep ground. The rest
                    // start at float.MaxValue and are lowered later.
                    if (nearNoData) {
                        filled.SetValue(column, row, source.GetValue(column, row));
                    } else {
                        filled.SetValue(column, row, Infinity);
                    }
                } else {
                    filled.SetValue(column, row, source.GetValue(column, row));
                }
            }
            counter++;
            if (counter > step) {
                counter = 0;
                mainForm.IncrementProgress();
            }
        }
        if (applySeeds) {
            ApplySeedPoints();
        }
        merger?.WriteBack(filled);
        // Goes parallel only when each of the 2 × ProcessorCount strips would get more than 10
        // rows. With 8 processors, 200 rows gives 12 and runs in parallel; 160 rows gives 10 and
        // stays serial.
        try {
            int stripRows = rows / Environment.ProcessorCount / 2;
            if (stripRows > 10) {
                ProcessParallel();
                return filled;
            }
            bool done = false;
            InitializeStacks(mainForm.IncrementProgress);
            while (!done) {
                step = (int)(stack.Count / 100);
                Relax(ref done);
                counter++;
                if (counter > step) {
                    counter = 0;
                    mainForm.IncrementProgress();
                }
            }
            mainForm.CloseBar();
        } catch (Exception e) {
            if (Debugger.IsAttached) {
                Debugger.Break();
            }

            Console.Write(e.ToString());
            throw;
        }
        return filled;
    }

    private void ApplySeedPoints() {
        List<Point> points = CollectSeedPoints(source);
        for (int i = 0; i < points.Count; i++) {
            int x = points[i].X;
            int y = points[i].Y;
            // CollectSeedPoints has already lowered the source at each seed, so the seed cell is
            // fixed at that lowered ground, or cleared if the source marks it as no-data.
            if (source.IsNoData(x, y)) {
                filled.ClearCell(x, y);
            } else {
                filled.SetValue(x, y, source.GetValue(x, y));
            }
        }
    }

    /// <summary>
    /// Cells popped from stack are relaxed onto nextStack, then those are relaxed back onto stack.
    /// done is reset before the second drain, so it reports only whether that drain changed a cell.
    /// Cells that reach ground are not requeued.
    /// </summary>
    private void Relax(ref bool done) {
        done = true;
        while (stack.Count != 0) {
            int row = stack.Pop();
            RelaxCell(stack.Pop(), row, source, filled, nextStack, ref done);
        }
        done = true;
        while (nextStack.Count != 0) {
            int row = nextStack.Pop();
            RelaxCell(nextStack.Pop(), row, source, filled, stack, ref done);
        }
    }

    /// <summary>
    /// Queues every cell still above its ground, first lowering it to its lowest neighbour; a cell
    /// whose ground is at or above that neighbour is set to ground and not queued. When not null,
    /// progress is called about every rows/50 rows; strips pass null.
    /// </summary>
    private void InitializeStacks(Action progress) {
        stack = new ChunkedStack<int>();
        nextStack = new ChunkedStack<int>();
        int columns = source.Columns();
        int rows = source.Rows();
        int counter = 0;
        int step = rows / 50;
        for (int row = 0; row < rows; row++) {
            for (int column = 0; column < columns; column++) {
                float current = filled.GetValue(column, row);
                float ground = source.GetValue(column, row);
                if (filled.IsNoData(column, row) || !(current > ground)) {
                    continue;
                }
                float lowest = Infinity;
                for (int k = 1; k <= 8; k++) {
                    int neighbourColumn = column + DeltaX[k];
                    int neighbourRow = row + DeltaY[k];
                    if (filled.IsInside(neighbourColumn, neighbourRow)) {
                        float neighbour = filled.GetValue(neighbourColumn, neighbourRow);
                        if (neighbour < lowest) {
                            lowest = neighbour;
                        }
                    }
                }
                if (ground >= lowest) {
                    filled.SetValue(column, row, ground);
                    continue;
                }
                stack.Push(column);
                stack.Push(row);
                if (current > lowest) {
                    filled.SetValue(column, row, lowest);
                }
            }
            if (progress != null) {
                counter++;
                if (counter > step) {
                    counter = 0;
                    progress();
                }
            }
        }
    }

    /// <summary>
    /// Takes the lowest in-grid neighbour. If ground reaches that value, the cell is pinned at
    /// ground and dropped; otherwise it is requeued and lowered when higher. Example: ground 5,
    /// current 9, lowest neighbour 7 makes the cell 7 and keeps it queued, while ground 7.5 sets it
    /// to 7.5 and drops it.
    /// </summary>
    private static void RelaxCell(int column, int row, FloatGrid sourceGrid, FloatGrid filledGrid, ChunkedStack<int> target, ref bool done) {
        float lowest = Infinity;
        for (int k = 1; k <= 8; k++) {
            int neighbourColumn = column + DeltaX[k];
            int neighbourRow = row + DeltaY[k];
            if (filledGrid.IsInside(neighbourColumn, neighbourRow)) {
                float neighbour = filledGrid.GetValue(neighbourColumn, neighbourRow);
                if (neighbour < lowest) {
                    lowest = neighbour;
                }
            }
        }
        float ground = sourceGrid.GetValue(column, row);
        if (ground >= lowest) {
            filledGrid.SetValue(column, row, ground);
            done = false;
            return;
        }
        target.Push(column);
        target.Push(row);
        if (filledGrid.GetValue(column, row) > lowest) {
            filledGrid.SetValue(column, row, lowest);
            done = false;
        }
    }

    /// <summary>
    /// Takes the first point of each shape in the viewer's vector layer and converts it to a cell.
    /// It lowers that cell by 8 in the given grid, changing the source in place, and returns the
    /// cells.
    /// </summary>
    private static List<Point> CollectSeedPoints(FloatGrid grid) {
        List<Point> points = new List<Point>();
        TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[2]);
        List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
        if (shapeIds.Count > 0) {
            for (int i = 0; i < shapeIds.Count; i++) {
                TatukGIS.NDK.TGIS_Shape shape = layer.GetShape(shapeIds[i]).MakeEditable();
                TatukGIS.NDK.TGIS_Point point = shape.GetPoint(0, 0);
                Point cell = grid.CoordinateToPixel(point.X, point.Y);
                points.Add(cell);
                float value = grid.GetValue(cell.X, cell.Y);
                value -= 8f;
                grid.SetValue(cell.X, cell.Y, value);
            }
        }
        return points;
    }

    private void ProcessParallel() {
        ParallelState state = new ParallelState();
        FormMain mainForm = AppContext.MainForm;
        int processorCount = Environment.ProcessorCount;
        int rows = source.Rows();
        // Example: 1003 rows on 4 processors make 8 strips of 125 rows, and the remainder 3 adds
        // one row to each of the first three strips.
        int rowsPerStrip = rows / processorCount / 2;
        int remainder = rows - rowsPerStrip * processorCount * 2;
        int stripCount = processorCount * 2;
        int[] rowCounts = new int[stripCount];
        state.strips = new RasterStrip[stripCount];
        for (int i = 0; i < rowCounts.Length; i++) {
            rowCounts[i] = rowsPerStrip;
        }
        for (int i = 0; i < remainder; i++) {
            rowCounts[i]++;
        }
        int startRow = 0;
        for (int i = 0; i < rowCounts.Length; i++) {
            state.strips[i] = new RasterStrip(startRow, rowCounts[i], this);
            startRow += rowCounts[i];
        }
        mainForm.IncrementProgress();
        state.evenStrips = new List<RasterStrip>();
        state.oddStrips = new List<RasterStrip>();
        for (int i = 0; i < state.strips.Length; i++) {
            if (i > 0) {
                state.strips[i].previous = state.strips[i - 1];
            }
            if (i < state.strips.Length - 1) {
                state.strips[i].next = state.strips[i + 1];
            }
            if (i % 2 == 0) {
                state.evenStrips.Add(state.strips[i]);
            } else {
                state.oddStrips.Add(state.strips[i]);
            }
        }
        mainForm.IncrementProgress();
        Parallel.For(0, state.strips.Length, state.SeedStrip);
        // Set to 1 only so the loop is entered. Each round resets it, and the workers count the
        // strips that changed.
        state.pending = 1;
        mainForm.IncrementProgress();
        while (state.pending > 0) {
            state.pending = 0;
            // Halo rows are refreshed on one thread before each phase, from neighbours in the
            // other list, which are idle during that phase. Each strip gets one Relax per phase,
            // and rounds repeat until no strip changes.
            ExchangeBoundaryRows(state.oddStrips);
            Parallel.For(0, state.oddStrips.Count, state.RelaxOdd);
            mainForm.IncrementProgress();
            ExchangeBoundaryRows(state.evenStrips);
            Parallel.For(0, state.evenStrips.Count, state.RelaxEven);
            mainForm.IncrementProgress();
        }
        MergeStrips(state.strips);
        mainForm.CloseBar();
    }

    /// <summary>
    /// The strip above's second-to-last row is its last owned row, because its last row is a halo.
    /// The strip below's row 1 is its first owned row. These overwrite this strip's top and bottom
    /// halo rows.
    /// </summary>
    private void ExchangeBoundaryRows(List<RasterStrip> strips) {
        for (int i = 0; i < strips.Count; i++) {
            RasterStrip strip = strips[i];
            RasterStrip above = strip.previous;
            RasterStrip below = strip.next;
            if (above != null) {
                int sourceRow = above.filled.Rows() - 2;
                strip.filled.CopyRowsFrom(0, above.filled, sourceRow, sourceRow + 1);
            }
            if (below != null) {
                int targetRow = strip.filled.Rows() - 1;
                strip.filled.CopyRowsFrom(targetRow, below.filled, 1, 2);
            }
        }
    }

    private void MergeStrips(RasterStrip[] strips) {
        for (int i = 0; i < strips.Length; i++) {
            RasterStrip strip = strips[i];
            // Skips the halo row above on every strip except the top one. Example: a strip owning
            // parent rows 100 to 149 copies its own rows 1 to 50 into them.
            int offset = ((!strip.isTopStrip) ? 1 : 0);
            filled.CopyRowsFrom(strip.firstRow, strip.filled, offset, offset + strip.endRow - strip.firstRow);
        }
    }
}
