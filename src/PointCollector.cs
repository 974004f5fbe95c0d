/*
 * Keeps System.Drawing points in a list in the order they are added. Duplicates are kept.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using TatukGIS.NDK;

internal class PointCollector
{
    internal List<Point> points;
    internal PointCollector()
    {
        this.points = new List<Point>();
    }

    internal void AddPoint(Point point)
    {
        this.points.Add(point);
    }
}
