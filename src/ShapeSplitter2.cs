using System.Collections.Generic;
using TatukGIS.NDK;

/// <summary>
/// Splits a line shape into segments of a given length.
/// </summary>
public class ShapeSplitter2
{
  public long PartCount;
  public double TotalLength;
  public double MinLength;
  public double MaxLength;
  internal List<TGIS_Point> SplitPoints = new List<TGIS_Point>();
  internal bool IsReversed;

  /// <summary>
  /// Divides the total length into segments of the given length. The remainder
  /// goes at the end when <paramref name="appendRemainder"/> is true, otherwise at the start.
  /// </summary>
  public List<double> SplitIntoSegments(double segmentLength, bool appendRemainder)
  {
    List<double> segments = new List<double>();
    segments.Add(segmentLength);
    // The first full segment is always counted, even when TotalLength is shorter. Example: 25 with
    // length 10 gives 10,10,5 when appending, else 5,10,10.
    double remaining = TotalLength - segmentLength;
    while (remaining > 0d)
    {
      if (remaining > segmentLength)
      {
        if (appendRemainder)
          segments.Add(segmentLength);
        else
          segments.Insert(0, segmentLength);
      }
      else
      {
        if (appendRemainder)
          segments.Add(remaining);
        else
          segments.Insert(0, remaining);
        // The remainder ends the list, so no loop pass is left with remaining at or below zero.
        break;
      }
      remaining -= segmentLength;
    }
    return segments;
  }

  /// <summary>
  /// Finds the split points along the first part of the shape for the given segment lengths.
  /// </summary>
  public void SplitShape(TGIS_Shape shape, List<double> segmentLengths)
  {
    int numPoints = shape.GetNumPoints();
    SplitPoints.Clear();
    List<TGIS_Point> points = new List<TGIS_Point>();
    for (int i = 0; i < numPoints; i++)
    {
      points.Add(shape.GetPoint(0, i));
    }
    // current and index carry across calls, so each cut is measured from the last one, not the
    // start.
    TGIS_Point current = points[0];
    int index = 1;
    // Stops one short of the last length: N segments need only N-1 cuts, and the last piece runs
    // to the line's end.
    for (int i = 0; i < segmentLengths.Count - 1; i++)
    {
      double length = segmentLengths[i];
      FormShapeSplit.SplitPolyline(points, ref current, length, ref index);
      SplitPoints.Add(current);
    }
  }

  public ShapeSplitter2()
  {
  }
}
