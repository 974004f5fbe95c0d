/*
 * Writes a small SWMM input with a four-point time series to a temporary file, loads it and shows
 * that series in a TimeSeriesPicker placed on a plain form inside the running main window. After
 * the picker is clicked, its private chart is read by reflection. The test then checks the chart's
 * subsets, points, X dates, Y values, annotation line and manual Y scale.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using PCSWMM;
using Xunit;

public class ChartTests
{
    private const string Model = "[OPTIONS]\nFLOW_UNITS CMS\nSTART_DATE 01/01/2020\nSTART_TIME 00:00:00\n\n" +
        "[TIMESERIES]\nTS1  01/01/2020  00:00  0\nTS1  01/01/2020  01:00  12.5\nTS1  01/01/2020  02:00  3\nTS1  01/01/2020  03:00  0.25\n";

    [Fact]
    public void TimeStepPickerChartHoldsTheSeriesPoints()
    {
        // The GUID in "N" format makes the file name unique, so repeated or parallel runs never
        // share an input file.
        string path = Path.Combine(Path.GetTempPath(), "chart-" + Guid.NewGuid().ToString("N") + ".inp");
        File.WriteAllText(path, Model);
        // In the running main window: the picker's pop-up waits until closed, as a modal window
        // does, and is closed there as a user closes it.
        MainWindow.Run(main =>
        {
            using (var host = new Form())
            {
                FileType file = FileType.Create(path);
                Assert.True(file.LoadContents(false));
                TimeSeriesType series = file.Fns[0].Locations[0];
                var picker = new TimeSeriesPicker();
                host.Controls.Add(picker);
                host.Show();
                picker.LoadSeries(series, 1);
                picker.PerformClick();

                // Reflection reads a non-public instance field named chart, so renaming that field
                // makes GetField return null and the test fail here.
                var chart = (Pesgo)typeof(TimeSeriesPicker).GetField("chart", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(picker);
                Assert.Equal(1, chart.PeData.Subsets);
                Assert.Equal(4, chart.PeData.Points);
                float[] values = { 0f, 12.5f, 3f, 0.25f };
                for (int i = 0; i < 4; i++)
                {
                    // X values are OLE Automation dates counted in days; one hour is about 0.0417
                    // days, so six decimal places tell the points apart.
                    Assert.Equal(new DateTime(2020, 1, 1, i, 0, 0).ToOADate(), chart.PeData.Xii[0, i], 6);
                    Assert.Equal(values[i], chart.PeData.Y[0, i]);
                }
                // The vertical annotation is expected at 01:00, the time of the point at index 1,
                // which is the index passed to LoadSeries.
                Assert.Equal(new DateTime(2020, 1, 1, 1, 0, 0).ToOADate(), chart.PeAnnotation.Line.XAxis[0], 6);
                // The Y range is the series' range padded by a twelfth on each side.
                Assert.Equal(ManualScaleControl.MinMax, chart.PeGrid.Configure.ManualScaleControlY);
                // Worked numbers: the series runs from 0 to 12.5, and a twelfth of that range is
                // about 1.0417, so the expected minimum is about -1.0417 and the maximum about
                // 13.5417.
                Assert.Equal(-12.5 / 12, chart.PeGrid.Configure.ManualMinY, 4);
                Assert.Equal(12.5 + 12.5 / 12, chart.PeGrid.Configure.ManualMaxY, 4);
            }
        });
        File.Delete(path);
    }
}
