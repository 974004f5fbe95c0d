/*
 * Renders a panel's secondary chart through one shared loader. Load reuses a single static
 * instance and records the target panel and style flag. Render then resets the chart through
 * PrepareChart and hands it to the panel's ChartBinder to fill. It finishes and refreshes the
 * chart only when binding succeeds. Otherwise, or on an exception, it shows a message on the
 * panel.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using System;
using System.Drawing;
using System.Windows.Forms;

internal class ChartLoader
{
    private static ChartLoader instance;

    private Pesgo chart;

    private SensitivityChartPanel panel;

    private bool plainStyle;

    /// <summary>
    /// The instance is created on the first call only, and each later call overwrites its panel and
    /// style flag before rendering.
    /// </summary>
    internal static void Load(SensitivityChartPanel targetPanel, GraphPropertiesState state, bool usePlainStyle)
    {
        if (instance == null)
        {
            instance = new ChartLoader();
        }
        instance.panel = targetPanel;
        instance.plainStyle = usePlainStyle;
        instance.Render(state);
    }

    private void Render(GraphPropertiesState state)
    {
        try
        {
            if (panel != null && panel.ChartBinder != null)
            {
                PrepareChart();
                // On failure the chart stays prepared but is not refreshed, and a localized
                // message replaces it.
                if (!panel.ChartBinder.RenderChart(chart, state))
                {
                    panel.ShowMessage(Localizer2.GetLocalizedString("17"));
                    return;
                }
                chart.PeData.DateTimeMode = false;
                chart.PeData.UsingXDataii = false;
                chart.PeFunction.ReinitializeResetImage();
                chart.Refresh();
            }
        }
        catch (Exception ex)
        {
            panel?.ShowMessage(ex.Message);
        }
    }

    /// <summary>
    /// Takes the panel's secondary chart, then clears its message, configures and styles it, turns
    /// off zooming and empties old subsets before the binder adds data.
    /// </summary>
    private void PrepareChart()
    {
        chart = panel.SecondaryChart;
        panel.ClearMessage();
        panel.ConfigureChart(chart);
        GigaChart.ApplyStandardRendering(chart);
        chart.PeUserInterface.Allow.Zooming = AllowZooming.None;
        if (plainStyle)
        {
            chart.PeConfigure.BorderTypes = (TABorder)4;
            chart.PeColor.GraphForeground = Color.Black;
        }
        chart.Visible = true;
        GigaChart.ClearGraphSubsets(chart);
        chart.PeFunction.Reinitialize();
    }
}
