/*
 * Builds a ProEssentials scientific-graph chart from two binary data files. LoadTestData reads the
 * first file's X/Y values into lists and reads the second file into the front of a larger array.
 * It then fills the rest of that array with 4300 extra subsets copied from the first file's values
 * and padded with null markers. ResetChart clears the chart's data and per-subset settings,
 * reinitializes the chart and reapplies the fixed look in ConfigureChart. Only after that are
 * subset and point counts set, the arrays pushed and the subsets split over two stacked Y axes.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public class GraphDataLoader
{
    /// <summary>
    /// Chart control given by the caller; every setting and data write in the class goes to it, and
    /// nothing replaces it after construction.
    /// </summary>
    private Pesgo chart;

    public GraphDataLoader(Pesgo chartControl)
    {
        chart = chartControl;
    }

    public void Load()
    {
        LoadTestData();
    }

    private void LoadTestData()
    {
        double[] xValues;
        float[] yValues;
        List<double> xList;
        List<float> yList;
        // Each file starts with three Int32 values (subset count, point count, value count), then
        // valueCount doubles for X, then valueCount floats for Y. Opening this first file and
        // reading its header happen outside the try, so failures here reach Load's caller instead
        // of the error dialog.
        BinaryReader reader = new BinaryReader(new FileStream("C:\\Users\\Sample User\\Desktop\\Technical supports\\Graph\\Client black graph&red cross\\black graph\\bin\\Debug\\blackgraph1.obj", FileMode.Open, FileAccess.Read));
        int subsetCount = reader.ReadInt32();
        int pointCount = reader.ReadInt32();
        int valueCount = reader.ReadInt32();
        try
        {
            int index;
            int filledCount;
            int sourceIndex;
            int pointIndex;
            // The first file's point count is kept as the stride for slicing its values into the
            // extra subsets, because pointCount is overwritten by the second file's header below.
            int sourcePoints = pointCount;
            int extraSubsets = subsetCount;
            xList = new List<double>();
            yList = new List<float>();
            for (index = 0; index < valueCount; index++)
            {
                xList.Add(reader.ReadDouble());
            }
            for (index = 0; index < valueCount; index++)
            {
                yList.Add(reader.ReadSingle());
            }
            reader.Close();
            reader = null;
            reader = new BinaryReader(new FileStream("C:\\Users\\Sample User\\Desktop\\Technical supports\\Graph\\Client black graph&red cross\\black graph\\bin\\Debug\\blackgraph2.obj", FileMode.Open, FileAccess.Read));
            subsetCount = reader.ReadInt32();
            pointCount = reader.ReadInt32();
            valueCount = reader.ReadInt32();
            // The 4300 extra subsets replace the first file's subset count; each one takes
            // pointCount slots, so the arrays grow by 4300 × pointCount beyond the second file's
            // own values.
            extraSubsets = 4300;
            // filledCount marks the next free slot; after the padding loop it equals valueCount,
            // so every array slot has been written.
            filledCount = valueCount;
            valueCount += 4300 * pointCount;
            chart.PeUserInterface.Cursor.HourGlassThreshold = valueCount + 1;
            xValues = new double[valueCount];
            yValues = new float[valueCount];
            for (index = 0; index < filledCount; index++)
            {
                xValues[index] = reader.ReadDouble();
            }
            for (index = 0; index < filledCount; index++)
            {
                yValues[index] = reader.ReadSingle();
            }
            reader.Close();
            // Extra subset i copies first-file values starting at i × sourcePoints and takes at
            // most pointCount of them. Example: sourcePoints 3 and pointCount 5 copies three pairs
            // and pads two; sourcePoints 5 and pointCount 3 copies three and skips the other two.
            // The lists must reach index 4299 × sourcePoints + min(sourcePoints, pointCount) − 1,
            // or indexing throws and the catch shows the error dialog.
            for (index = 0; index < extraSubsets; index++)
            {
                sourceIndex = index * sourcePoints;
                for (pointIndex = 0; pointIndex < sourcePoints && pointIndex < pointCount; pointIndex++)
                {
                    xValues[filledCount] = xList[sourceIndex];
                    yValues[filledCount] = yList[sourceIndex];
                    sourceIndex++;
                    filledCount++;
                }
                // Padding uses -99999, the value ConfigureChart sets as NullDataValue and
                // NullDataValueX, so these slots count as missing data.
                while (pointIndex < pointCount)
                {
                    xValues[filledCount] = -99999.0;
                    yValues[filledCount] = -99999f;
                    filledCount++;
                    pointIndex++;
                }
            }
            // ResetChart must run before the counts, arrays and per-subset settings below, because
            // it clears those arrays and reinitializes the chart; calling it later would wipe
            // them.
            ResetChart();
            // Total subsets is the second file's subset count plus 4300, matching the array layout
            // of one subset after another, each pointCount long.
            subsetCount += extraSubsets;
            chart.PeData.Subsets = subsetCount;
            chart.PeData.Points = pointCount;
            // Each whole array is passed in a single call through the raw property-setting API,
            // with valueCount as its length.
            Api.PEvsetW(chart.PeSpecial.HObject, 3013, xValues, valueCount);
            Api.PEvsetW(chart.PeSpecial.HObject, 2140, yValues, valueCount);
            // Each subset gets the next palette color from AppHelpers, a thin solid line, dot
            // markers and a label ending in its index.
            for (index = 0; index < subsetCount; index++)
            {
                chart.PeColor.SubsetColors[index] = AppHelpers.NextPaletteColor();
                chart.PePlot.SubsetLineTypes[index] = LineType.ThinSolid;
                chart.PePlot.SubsetPointTypes[index] = PointType.Dot;
                chart.PeString.SubsetLabels[index] = "this is sub set title" + index;
            }
            // The first 27 subsets go on the first Y axis and the rest on the second, so
            // subsetCount has to exceed 27 for the second axis to get any subsets.
            chart.PeGrid.MultiAxesSubsets[0] = 27;
            chart.PeGrid.MultiAxesSubsets[1] = subsetCount - 27;
            // WorkingAxis picks which axis the following label, scale control and proportion apply
            // to, so each block must come after its own WorkingAxis assignment. The proportions
            // 0.25 and 0.75 give the first axis a quarter of the space the two axes share.
            chart.PeGrid.WorkingAxis = 0;
            chart.PeString.YAxisLabel = "Test (units)";
            chart.PeGrid.Configure.YAxisScaleControl = ScaleControl.Normal;
            chart.PeGrid.MultiAxesProportions[0] = 0.25f;
            chart.PeGrid.WorkingAxis = 1;
            chart.PeString.YAxisLabel = "Test 2 (units)";
            chart.PeGrid.Configure.YAxisScaleControl = ScaleControl.Normal;
            chart.PeGrid.MultiAxesProportions[1] = 0.75f;
            chart.PeGrid.Option.MultiAxisStyle = MultiAxisStyle.GroupAllAxes;
            chart.PeGrid.Option.MultiAxesSeparators = MultiAxesSeparators.Thin;
            chart.PeColor.GraphForeground = Color.Gray;
            chart.PeColor.Text = Color.Black;
            chart.PeGrid.WorkingAxis = 0;
            chart.PeUserInterface.Scrollbar.ScrollingScaleControl = true;
            chart.PeUserInterface.HotSpot.Data = true;
            chart.Visible = true;
            chart.PeFunction.ReinitializeResetImage();
            chart.PeData.DateTimeMode = true;
            // Refresh redraws with the new data; ClearTableAnnotations then refreshes the chart a
            // second time.
            chart.Refresh();
            ClearTableAnnotations();
        }
        catch (Exception ex)
        {
            // Errors from the second file, the array filling or the chart setup end up here, and
            // the chart keeps whatever settings were applied before the failure.
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Clears graph annotations through GigaChart, then empties both annotation tables: Working
    /// selects table 0 or 1 before its Rows and Columns are zeroed. Exceptions are only written to
    /// the console.
    /// </summary>
    internal void ClearTableAnnotations()
    {
        try
        {
            GigaChart.ClearGraphAnnotations(chart);
            chart.PeAnnotation.Table.Text.Clear();
            chart.PeAnnotation.Table.Color.Clear();
            chart.PeAnnotation.Table.ColumnWidth.Clear();
            chart.PeAnnotation.Table.Bold.Clear();
            chart.PeAnnotation.Table.Working = 0;
            chart.PeAnnotation.Table.Rows = 0;
            chart.PeAnnotation.Table.Columns = 0;
            chart.PeAnnotation.Table.Working = 1;
            chart.PeAnnotation.Table.Rows = 0;
            chart.PeAnnotation.Table.Columns = 0;
            chart.PeAnnotation.InFront = false;
            chart.Refresh();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Clears the data and per-subset arrays and the graph and line annotations, reinitializes,
    /// then reapplies ConfigureChart. Exceptions are written to the console and not rethrown, so
    /// LoadTestData carries on either way.
    /// </summary>
    private void ResetChart()
    {
        try
        {
            chart.PeData.Xii.Clear();
            chart.PeData.Y.Clear();
            chart.PeGrid.MultiAxesSubsets.Clear();
            chart.PeColor.SubsetColors.Clear();
            chart.PePlot.SubsetLineTypes.Clear();
            chart.PePlot.SubsetPointTypes.Clear();
            chart.PeString.SubsetLabels.Clear();
            chart.PeLegend.SubsetsToLegend.Clear();
            chart.PeAnnotation.Graph.X[-1] = 0.0;
            chart.PeAnnotation.Graph.Y[-1] = 0.0;
            chart.PeAnnotation.Graph.Type[-1] = 0;
            chart.PeAnnotation.Graph.Text[-1] = "0";
            chart.PeAnnotation.Graph.Color[-1] = Color.White;
            GigaChart.ClearLineAnnotations(chart);
            chart.PeFunction.Reinitialize();
            ConfigureChart();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Sets the fixed look and behavior: 50-unit image margins, X data as a separate double array
    /// read as date-times, no auto scaling, -99999 as the null marker for X and Y, horizontal-only
    /// zoom with the mouse wheel, cursor tooltips and localized titles, with final rendering
    /// settings from GigaChart.ApplyStandardRendering.
    /// </summary>
    private void ConfigureChart()
    {
        chart.PeConfigure.ImageAdjustTop = 50;
        chart.PeConfigure.ImageAdjustBottom = 50;
        chart.PeConfigure.ImageAdjustLeft = 50;
        chart.PeConfigure.ImageAdjustRight = 50;
        chart.PeAnnotation.Show = true;
        chart.PeAnnotation.Graph.Show = true;
        chart.PeColor.BitmapGradientMode = true;
        chart.PeConfigure.PrepareImages = true;
        chart.PeConfigure.BorderTypes = TABorder.SingleLine;
        chart.PeData.UsingXDataii = true;
        chart.PeData.DateTimeMode = true;
        chart.PeData.AutoScaleData = false;
        chart.PeData.NullDataValue = -99999.0;
        chart.PeData.NullDataValueX = -99999.0;
        chart.PeFont.MainTitle.Font = "Arial";
        chart.PeFont.SubTitle.Font = "Arial";
        chart.PeFont.Label.Font = "Arial";
        chart.PeFont.Fixed = true;
        chart.PeGrid.Option.MultiAxisStyle = MultiAxisStyle.GroupAllAxes;
        chart.PeGrid.Option.MultiAxesSeparators = MultiAxesSeparators.Thin;
        chart.PeGrid.LineControl = GridLineControl.Both;
        chart.PeGrid.Configure.XAxisScaleControl = ScaleControl.Normal;
        chart.PeGrid.Configure.YAxisScaleControl = ScaleControl.Normal;
        chart.PeGrid.Style = GridStyle.Dot;
        chart.PeLegend.SimplePoint = true;
        chart.PeLegend.SimpleLine = true;
        chart.PeLegend.Style = LegendStyle.TwoLine;
        chart.PePlot.DataShadows = DataShadows.None;
        chart.PeString.XAxisLabel = Localizer2.GetLocalizedString("908");
        chart.PeUserInterface.Scrollbar.ScrollingHorzZoom = true;
        chart.PeUserInterface.Allow.Customization = false;
        chart.PeUserInterface.Allow.FocalRect = false;
        chart.PeUserInterface.Menu.AnnotationControl = false;
        chart.PeUserInterface.Allow.ZoomStyle = ZoomStyle.Ro2Not;
        chart.PeUserInterface.Allow.Popup = false;
        chart.PeUserInterface.HotSpot.Data = true;
        chart.PeUserInterface.Cursor.PromptTracking = true;
        chart.PeUserInterface.Cursor.PromptStyle = CursorPromptStyle.XYValues;
        chart.PeUserInterface.Cursor.PromptLocation = CursorPromptLocation.ToolTip;
        chart.PeColor.GridBold = true;
        chart.PeColor.GridBands = false;
        chart.PeUserInterface.Scrollbar.MouseDraggingX = false;
        chart.PeUserInterface.Scrollbar.MouseWheelFunction = MouseWheelFunction.HorizontalZoom;
        chart.PeString.MultiBottomTitles.Clear();
        chart.PeString.MainTitle = Localizer2.GetLocalizedString("4984");
        chart.PeString.SubTitle = Localizer2.GetLocalizedString("4985");
        chart.PeFont.FontSize = FontSize.Medium;
        chart.PeColor.GraphForeground = Color.Black;
        chart.PeColor.Text = Color.Black;
        chart.PeColor.GraphBackground = Color.White;
        chart.PeColor.Desk = Color.White;
        chart.PeColor.Shadow = Color.White;
        chart.PeUserInterface.Allow.Zooming = AllowZooming.Horizontal;
        chart.PeColor.ViewingStyle = ViewingStyle.Color;
        chart.PePlot.ZoomWindow.Show = true;
        GigaChart.ApplyStandardRendering(chart);
    }
}
