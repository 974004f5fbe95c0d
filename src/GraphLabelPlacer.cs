/*
 * Draws a bordered multi-column text box as annotations on a Pesgo chart. Place copies its
 * arguments into a new instance, runs it, and returns the last annotation slot and the box's X and
 * width so a later call can continue numbering and sit beside this box. Run measures the text in
 * pixels, converts pixel offsets to graph units with ConvPixelToGraph and stops if the box cannot
 * fit. It then picks a position and writes annotations in this order: background, column text,
 * border.
 */
using System.Collections.Generic;
using System.Drawing;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;

internal class GraphLabelPlacer
{
    private Pesgo chart;

    /// <summary>
    /// One list per column, holding that column's lines. Each list needs at least one entry,
    /// because [0] is read unchecked.
    /// </summary>
    private List<string>[] columns;

    private bool scaleFonts;

    private bool searchFreeSpace;

    /// <summary>
    /// Last annotation slot used. Every write increments it first, so the first new annotation goes
    /// in the slot after the incoming value.
    /// </summary>
    private int annotationIndex;

    private int axis;

    private double previousX;

    /// <summary>
    /// X and width in graph units of the box from the previous call; a width above zero means such
    /// a box exists.
    /// </summary>
    private double previousWidth;

    private float scale;

    /// <summary>
    /// Padding in pixels, converted to graph units as paddingX and paddingY.
    /// </summary>
    private int padding;

    private Size boxSize;

    private int[] columnWidths;

    private double maxX;

    private double minX;

    private double maxY;

    private double minY;

    private double paddingX;

    private double paddingY;

    /// <summary>
    /// Left and top edges of the box in graph units; boxWidth and boxHeight extend it right and
    /// down.
    /// </summary>
    private double boxX;

    private double boxY;

    private double boxWidth;

    private double boxHeight;

    private double[] columnX;

    /// <summary>
    /// The ref arguments are inputs and outputs. When the box does not fit, or finds no room beside
    /// the previous box, they come back unchanged and nothing is drawn.
    /// </summary>
    internal static void Place(Pesgo pesgo, List<string>[] columnTexts, bool scaleFontsForOutput, bool avoidData, ref int lastAnnotationIndex, int workingAxis, ref double lastX, ref double lastWidth, float fontScale)
    {
        GraphLabelPlacer placer = new GraphLabelPlacer();
        placer.chart = pesgo;
        placer.columns = columnTexts;
        placer.scaleFonts = scaleFontsForOutput;
        placer.searchFreeSpace = avoidData;
        placer.annotationIndex = lastAnnotationIndex;
        placer.axis = workingAxis;
        placer.previousX = lastX;
        placer.previousWidth = lastWidth;
        placer.scale = fontScale;
        placer.Run();
        lastAnnotationIndex = placer.annotationIndex;
        lastX = placer.previousX;
        lastWidth = placer.previousWidth;
    }

    /// <summary>
    /// PrepareAnnotations sets fonts and refreshes the chart before MeasureLegend and the
    /// pixel/graph conversions use it. ComputeOffsets must run before any placement step, because
    /// each of them uses paddingX, boxWidth and the other values it sets.
    /// </summary>
    private void Run()
    {
        InitializeExtents();
        PrepareAnnotations();
        boxSize = MeasureLegend();
        if (!FitsInPlot())
        {
            return;
        }

        ComputeOffsets();
        // With a previous box, the new box goes beside it or nothing is drawn; otherwise the first
        // free slot is searched. In both paths boxY stays at the top edge set by ComputeOffsets.
        if (searchFreeSpace)
        {
            if (previousWidth > 0.0)
            {
                if (!PlaceBesideExisting())
                {
                    return;
                }
            }
            else
            {
                boxX = FindFreeX();
            }
        }
        else
        {
            PlaceTopLeft();
        }
        ComputeColumnPositions();
        DrawBackground();
        AddText();
        DrawBorder();
    }

    /// <summary>
    /// X limits come from the zoom window while zoomed, otherwise from the manual range; Y always
    /// uses the manual range. Padding is 8 pixels times the scale, for example 12 at scale 1.5, and
    /// is further adjusted by display scaling for screen output.
    /// </summary>
    private void InitializeExtents()
    {
        columnWidths = new int[columns.Length];
        columnX = new double[columns.Length];
        chart.PeGrid.WorkingAxis = axis;
        if (chart.PeGrid.Zoom.Mode)
        {
            minX = chart.PeGrid.Zoom.MinX;
            maxX = chart.PeGrid.Zoom.MaxX;
        }
        else
        {
            minX = chart.PeGrid.Configure.ManualMinX;
            maxX = chart.PeGrid.Configure.ManualMaxX;
        }
        minY = chart.PeGrid.Configure.ManualMinY;
        maxY = chart.PeGrid.Configure.ManualMaxY;
        padding = (int)(8f * scale);
        if (AppHelpers.ScalingEnabled && !scaleFonts)
        {
            padding = AppHelpers.ScaleHorizontal(padding);
        }
    }

    /// <summary>
    /// For scaled output, a scale above 2 switches to small points and the scale drives the global
    /// font size. For screen output the scale is reset to 1 after padding was already computed, so
    /// only the measured font and MeasureLegend's extra height use that reset value.
    /// </summary>
    private void PrepareAnnotations()
    {
        chart.PeAnnotation.Show = true;
        chart.PeAnnotation.Graph.Show = true;
        chart.PePlot.PointSize = PointSize.Medium;
        if (scaleFonts)
        {
            if (scale > 2f)
            {
                chart.PePlot.PointSize = PointSize.Small;
            }
            chart.PeFont.SizeGlobalCntl = scale;
            chart.PeFont.GraphAnnotationTextSize = 90;
        }
        else
        {
            scale = 1f;
            chart.PeFont.GraphAnnotationTextSize = 90;
            GigaChart.ApplyFontDefaults(chart);
        }
        chart.PeFunction.ReinitializeResetImage();
        chart.Refresh();
    }

    /// <summary>
    /// Each column's lines are joined and measured as one block. The width is padding plus each
    /// column's width plus padding, and the height is the tallest column plus twice the padding.
    /// For example, columns 40 and 60 pixels wide with padding 8 give 8 + 48 + 68 = 124, and a
    /// tallest column of 30 pixels gives a height of 46.
    /// </summary>
    private Size MeasureLegend()
    {
        int num = padding;
        Font font;
        float font_Size_In_Points = GigaChart.GetAnnotationTextSize(chart, scale);
        font = new Font(chart.PeFont.Label.Font, font_Size_In_Points);
        string text;
        int i;
        int j;
        int num2 = 0;
        Size size;
        for (i = 0; i < columns.Length; i++)
        {
            text = columns[i][0];
            for (j = 1; j < columns[i].Count; j++)
            {
                text = text + "\r\n" + columns[i][j];
            }
            size = System.Windows.Forms.TextRenderer.MeasureText(text, font);
            columnWidths[i] = size.Width + padding;
            num += columnWidths[i];
            if (size.Height > num2)
            {
                num2 = size.Height;
            }
        }
        size = new Size(num, num2 + padding * 2);
        // Above scale 1, the height grows by the first column's line count times the scale; for
        // example, 3 lines at scale 2 add 6 pixels.
        if (scale > 1f)
        {
            size.Height += (int)((float)columns[0].Count * scale);
        }
        return size;
    }

    /// <summary>
    /// Converts the top-right and bottom-left graph corners to pixels and compares the space
    /// between them, less padding on both sides, with the measured box. For a 500 by 300 pixel plot
    /// and padding 8, a box up to 484 by 284 fits. The starting subset and point values are
    /// overwritten by the first conversion.
    /// </summary>
    private bool FitsInPlot()
    {
        double x;
        double y;
        int subset;
        int point;
        int workingAxis = axis;
        x = maxX;
        y = maxY;
        subset = (point = padding);
        chart.PeFunction.ConvPixelToGraph(ref workingAxis, ref subset, ref point, ref x, ref y, false, false, true);
        Point point2 = new Point(subset, point);
        x = minX;
        y = minY;
        chart.PeFunction.ConvPixelToGraph(ref workingAxis, ref subset, ref point, ref x, ref y, false, false, true);
        double num = (double)point2.X - (double)subset - (double)padding * 2.0;
        // Pixel Y grows downward, so the height is the bottom corner's Y minus the top corner's Y.
        y = (double)point - (double)point2.Y - (double)padding * 2.0;
        if (num - (double)boxSize.Width < 0.0 || y - (double)boxSize.Height < 0.0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// As used here, a call ending in true fills subset and point with the pixel position of x and
    /// y, and false converts them back to x and y. Stepping padding pixels left and down from the
    /// top-right corner gives the padding in graph units. Stepping a further box size gives the
    /// box's left and bottom edges, so the box is anchored inside the top-right corner.
    /// </summary>
    private void ComputeOffsets()
    {
        double x;
        double y;
        int subset;
        int point;
        int workingAxis = axis;
        x = maxX;
        y = maxY;
        subset = 0;
        point = 0;
        chart.PeFunction.ConvPixelToGraph(ref workingAxis, ref subset, ref point, ref x, ref y, false, false, true);
        subset -= padding;
        point += padding;
        chart.PeFunction.ConvPixelToGraph(ref workingAxis, ref subset, ref point, ref x, ref y, false, false, false);
        paddingX = maxX - x;
        paddingY = maxY - y;
        subset -= boxSize.Width;
        point += boxSize.Height;
        chart.PeFunction.ConvPixelToGraph(ref workingAxis, ref subset, ref point, ref x, ref y, false, false, false);
        boxX = x;
        boxY = maxY - paddingY;
        boxWidth = maxX - paddingX - x;
        boxHeight = maxY - paddingY - y;
    }

    /// <summary>
    /// Prefers the gap left of the previous box, then the gap to its right. For example, with minX
    /// 0, paddingX 1, previousX 10 and boxWidth 5, the left gap is 9 &gt; 5, so boxX = 4.
    /// </summary>
    private bool PlaceBesideExisting()
    {
        if (previousWidth > 0.0)
        {
            if (previousX - minX - paddingX > boxWidth)
            {
                boxX = previousX - boxWidth - paddingX;
            }
            else
            {
                if (!(maxX - previousX - previousWidth - paddingX > boxWidth))
                {
                    return false;
                }

                boxX = previousX + previousWidth + paddingX;
            }
        }

        return true;
    }

    /// <summary>
    /// Steps right one box width at a time until a window holds none of this axis's points, falling
    /// back to the right-aligned position when the next step would pass the limit. For example,
    /// with minX 0, maxX 50, paddingX 1 and boxWidth 10, it tries 1, 11, 21 and 31, then returns
    /// 39.
    /// </summary>
    private double FindFreeX()
    {
        int firstSubset = GetSubsetStart();
        int lastSubset = GetSubsetEnd(firstSubset);
        double x = minX + paddingX;
        double limit = maxX - paddingX;
        while (HasPointsInBox(firstSubset, lastSubset, x))
        {
            x += boxWidth;
            if (!(x + boxWidth < limit))
            {
                return maxX - paddingX - boxWidth;
            }
        }

        return x;
    }

    /// <summary>
    /// Tests only the working axis's subsets, using Xii for X values. The box's vertical span runs
    /// from boxY - boxHeight to boxY, both ends inclusive.
    /// </summary>
    private bool HasPointsInBox(int firstSubset, int lastSubset, double left)
    {
        int num;
        int num2;
        double num3;
        double num4;
        int points = chart.PeData.Points;
        double right = left + boxWidth;
        for (num2 = firstSubset; num2 < lastSubset; num2++)
        {
            for (num = 0; num < points; num++)
            {
                num3 = chart.PeData.Xii[num2, num];
                num4 = chart.PeData.Y[num2, num];
                if (num3 >= left && num3 <= right && num4 >= boxY - boxHeight && !(num4 > boxY))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Exclusive end of this axis's subsets, capped at the total subset count.
    /// </summary>
    private int GetSubsetEnd(int firstSubset)
    {
        int subsets = chart.PeData.Subsets;
        int num = firstSubset + chart.PeGrid.MultiAxesSubsets[axis];
        if (num > subsets)
        {
            num = subsets;
        }

        return num;
    }

    /// <summary>
    /// Sums the subset counts of earlier axes. For counts [2, 3, 1] and axis 2, the start is 5 and
    /// GetSubsetEnd gives 6.
    /// </summary>
    private int GetSubsetStart()
    {
        int num = 0;
        for (int i = 0; i < axis; i++)
        {
            num += chart.PeGrid.MultiAxesSubsets[i];
        }

        return num;
    }

    /// <summary>
    /// Checks every subset's X values against the top-left window, excluding the top edge. If any
    /// point falls inside, only boxY moves to the bottom, and boxX keeps the right-aligned value
    /// from ComputeOffsets.
    /// </summary>
    private void PlaceTopLeft()
    {
        double left;
        double bottom;
        double right;
        double top;
        bool flag = false;
        left = minX + paddingX;
        right = left + boxWidth;
        top = maxY - paddingY;
        bottom = top - boxHeight;
        for (int i = 0; i < chart.PeData.Subsets; i++)
        {
            for (int j = 0; j < chart.PeData.Points; j++)
            {
                if (chart.PeData.X[i, j] >= left && chart.PeData.X[i, j] <= right && chart.PeData.Y[i, j] >= bottom &&
                    !(chart.PeData.Y[i, j] >= top))
                {
                    flag = true;
                    break;
                }
            }

            if (flag)
            {
                break;
            }
        }

        if (!flag)
        {
            boxX = left;
            boxY = top;
            return;
        }

        boxY = minY + paddingY + boxHeight;
    }

    /// <summary>
    /// The first column starts paddingX right of the box edge. Each later column is offset from the
    /// box's pixel X by the pixel widths of the columns before it, each of which includes padding,
    /// then converted back to graph X. The box X and width are recorded for the next Place call.
    /// </summary>
    private void ComputeColumnPositions()
    {
        double num;
        double num2;
        int workingAxis = axis;
        num = boxX;
        num2 = boxY;
        int subset = 0;
        int point = 0;
        chart.PeFunction.ConvPixelToGraph(ref workingAxis, ref subset, ref point, ref num, ref num2, false, false, true);
        columnX[0] = boxX + paddingX;
        for (int i = 0; i < columnX.Length - 1; i++)
        {
            subset += columnWidths[i];
            chart.PeFunction.ConvPixelToGraph(ref workingAxis, ref subset, ref point, ref num, ref num2, false, false, false);
            columnX[i + 1] = num;
        }

        previousX = boxX;
        previousWidth = boxWidth;
    }

    /// <summary>
    /// Written before the text annotations, with the border written after them. Each uses two
    /// corner annotations plus one anchored at the top-left corner: white for the background, gray
    /// for the border.
    /// </summary>
    private void DrawBackground()
    {
        AddTopLeftCorner();
        AddBottomRightCorner();
        annotationIndex++;
        chart.PeAnnotation.Graph.X[annotationIndex] = boxX;
        chart.PeAnnotation.Graph.Y[annotationIndex] = boxY;
        chart.PeAnnotation.Graph.Type[annotationIndex] = 55;
        chart.PeAnnotation.Graph.Color[annotationIndex] = Color.White;
        chart.PeAnnotation.Graph.Text[annotationIndex] = "";
        chart.PeAnnotation.Graph.Axis[annotationIndex] = axis;
    }

    private void DrawBorder()
    {
        AddTopLeftCorner();
        AddBottomRightCorner();
        annotationIndex++;
        chart.PeAnnotation.Graph.X[annotationIndex] = boxX;
        chart.PeAnnotation.Graph.Y[annotationIndex] = boxY;
        chart.PeAnnotation.Graph.Type[annotationIndex] = 48;
        chart.PeAnnotation.Graph.Color[annotationIndex] = Color.Gray;
        chart.PeAnnotation.Graph.Text[annotationIndex] = "";
        chart.PeAnnotation.Graph.Axis[annotationIndex] = axis;
        // Redraws the chart once all annotations for this box are set.
        chart.Refresh();
    }

    private void AddTopLeftCorner()
    {
        annotationIndex++;
        chart.PeAnnotation.Graph.X[annotationIndex] = boxX;
        chart.PeAnnotation.Graph.Y[annotationIndex] = boxY;
        chart.PeAnnotation.Graph.Type[annotationIndex] = 46;
        chart.PeAnnotation.Graph.Color[annotationIndex] = Color.Black;
        chart.PeAnnotation.Graph.Text[annotationIndex] = "";
        chart.PeAnnotation.Graph.Axis[annotationIndex] = axis;
    }

    private void AddBottomRightCorner()
    {
        annotationIndex++;
        chart.PeAnnotation.Graph.X[annotationIndex] = boxX + boxWidth;
        chart.PeAnnotation.Graph.Y[annotationIndex] = boxY - boxHeight;
        chart.PeAnnotation.Graph.Type[annotationIndex] = 47;
        chart.PeAnnotation.Graph.Color[annotationIndex] = Color.Black;
        chart.PeAnnotation.Graph.Text[annotationIndex] = "";
        chart.PeAnnotation.Graph.Axis[annotationIndex] = axis;
    }

    /// <summary>
    /// Each column uses one annotation per line, each ending in "\n", plus a final one holding the
    /// column's X at padding below the box top; the line annotations themselves sit at 0,0. A
    /// column with n lines therefore uses n + 1 slots.
    /// </summary>
    private void AddText()
    {
        for (int i = 0; i < columns.Length; i++)
        {
            annotationIndex++;
            chart.PeAnnotation.Graph.X[annotationIndex] = 0.0;
            chart.PeAnnotation.Graph.Y[annotationIndex] = 0.0;
            chart.PeAnnotation.Graph.Type[annotationIndex] = 84;
            chart.PeAnnotation.Graph.Color[annotationIndex] = Color.Black;
            chart.PeAnnotation.Graph.Text[annotationIndex] = columns[i][0] + "\n";
            chart.PeAnnotation.Graph.Axis[annotationIndex] = axis;
            for (int j = 1; j < columns[i].Count; j++)
            {
                annotationIndex++;
                chart.PeAnnotation.Graph.X[annotationIndex] = 0.0;
                chart.PeAnnotation.Graph.Y[annotationIndex] = 0.0;
                chart.PeAnnotation.Graph.Type[annotationIndex] = 85;
                chart.PeAnnotation.Graph.Color[annotationIndex] = Color.Black;
                chart.PeAnnotation.Graph.Text[annotationIndex] = columns[i][j] + "\n";
                chart.PeAnnotation.Graph.Axis[annotationIndex] = axis;
            }

            annotationIndex++;
            chart.PeAnnotation.Graph.X[annotationIndex] = columnX[i];
            chart.PeAnnotation.Graph.Y[annotationIndex] = boxY - paddingY;
            chart.PeAnnotation.Graph.Type[annotationIndex] = 86;
            chart.PeAnnotation.Graph.Color[annotationIndex] = Color.Black;
            chart.PeAnnotation.Graph.Text[annotationIndex] = "";
            chart.PeAnnotation.Graph.Axis[annotationIndex] = axis;
        }
    }
}
