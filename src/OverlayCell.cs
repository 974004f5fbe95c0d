using System;
using System.Runtime.InteropServices;

/// <summary>
/// One cell drawn by the overlay panel, in screen coordinates.
/// </summary>
internal class OverlayCell
{
    internal string FieldName;
    internal bool isVisible;
    internal bool isSinglePoint;
    internal int pointCount;
    internal HandleRef brushHandle;
    /// <summary>
    /// Unmanaged buffer of pointCount points, used only when isSinglePoint is false; Reset frees
    /// it.
    /// </summary>
    internal IntPtr pointsPtr;
    internal int pointX;
    internal int pointY;
    internal int locationIndex;
    internal double scale;
    internal double baseValue;
    internal long shapeUid;

    internal OverlayCell(string fieldName)
    {
        FieldName = fieldName;
        // -1 marks a cell with no time series, which UpdateCellValues skips.
        locationIndex = -1;
    }
}
