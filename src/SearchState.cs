/*
 * Groups the values one search carries: grid bounds, row and column counts, a threshold, minimum
 * and maximum distances, visited and step counters, and a completion flag. It also holds a
 * first-in first-out queue of GridCell2 values waiting to be processed.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;
using TatukGIS.NDK;

internal class SearchState
{
    internal int left;
    internal int top;
    internal int right;
    internal int bottom;
    internal int rowCount;
    internal int columnCount;
    internal double threshold;
    internal double minimumDistance;
    internal double maximumDistance;
    internal int visitedCount;
    internal int stepCount;
    internal bool isComplete;
    internal Queue<GridCell2> pendingCells = new Queue<GridCell2>();

    public SearchState()
    {
    }
}
