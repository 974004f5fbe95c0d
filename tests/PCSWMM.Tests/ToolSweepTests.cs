using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Enums;
using TatukGIS.NDK;
using Xunit;

/// <summary>Model tools started as the tools browser starts them (FormMain.RunTool), pressed with their defaults.</summary>
public class ToolSweepTests
{
    // J5 and J6 lie in S1 and have no links; C4 runs up from J2 to J4, away from the outfall.
    private static string WriteModel()
    {
        string inp = MainWindow.WriteInput("sweep");
        File.WriteAllText(inp, "[TITLE]\r\nSweep\r\n\r\n[OPTIONS]\r\nFLOW_UNITS CMS\r\n\r\n[RAINGAGES]\r\nRG1 INTENSITY 0:05 1.0 TIMESERIES TS1\r\n\r\n" +
            "[SUBCATCHMENTS]\r\nS1 RG1 J1 1 50 100 1 0\r\n\r\n[SUBAREAS]\r\nS1 0.01 0.1 0.05 0.05 25 OUTLET\r\n\r\n[INFILTRATION]\r\nS1 3 0.5 4 7 0\r\n\r\n" +
            "[JUNCTIONS]\r\nJ1 10 2 0 0 0\r\nJ2 9 2 0 0 0\r\nJ4 9.6 2 0 0 0\r\nJ5 9.7 2 0 0 0\r\nJ6 9.8 2 0 0 0\r\n\r\n[OUTFALLS]\r\nO1 8 FREE NO\r\n\r\n" +
            "[CONDUITS]\r\nC1 J1 J2 50 0.013 0 0 0 0\r\nC2 J2 O1 50 0.013 0 0 0 0\r\nC4 J2 J4 30 0.013 0 0 0 0\r\n\r\n" +
            "[XSECTIONS]\r\nC1 CIRCULAR 0.5 0 0 0 1\r\nC2 CIRCULAR 0.6 0 0 0 1\r\nC4 CIRCULAR 0.3 0 0 0 1\r\n\r\n[TIMESERIES]\r\nTS1 0:00 0\r\nTS1 1:00 10\r\n\r\n" +
            "[COORDINATES]\r\nJ1 100 200\r\nJ2 130 240\r\nJ4 160 230\r\nJ5 40 180\r\nJ6 75 170\r\nO1 170 280\r\n\r\n" +
            "[POLYGONS]\r\nS1 20 150\r\nS1 90 150\r\nS1 90 220\r\nS1 20 220\r\n\r\n[SYMBOLS]\r\nRG1 50 300\r\n");
        return inp;
    }

    /// <summary>
    /// Opens the model, makes the layer holding <paramref name="current"/> (index, name) the current one, selects
    /// <paramref name="select"/> when given, starts the tool and reads the model with <paramref name="read"/>. The tool's
    /// modal window of type T gets <paramref name="set"/> and then its handlers, in order, and is closed.
    /// </summary>
    private static void Tool<T>(TToolsType tool, int layer, string current, string select, Action<T> set, string[] handlers, Action<FormMain> read) where T : Form
    {
        string inp = WriteModel();
        bool pressed = false;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(300);
            main.SetCurrentLayer(main.gclass27_0.FindShapeInLayer(layer, current).Layer);
            if (select != null)
                ShapeExtensions.Select(main.gclass27_0.FindShapeInLayer(2, select));
            main.RunTool(tool);
            MainWindow.Pump(300);
            read(main);
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form =>
        {
            if (!(form is T) || pressed)
                return form is T;
            pressed = true;
            form.BeginInvoke((Action)(() =>
            {
                set?.Invoke((T)form);
                foreach (string handler in handlers)
                    MainWindow.Call(form, handler, form, EventArgs.Empty);
                form.Close();
            }));
            return true;
        });
        Directory.Delete(Path.GetDirectoryName(inp), true);
    }

    private static string Value(FormMain main, int layer, string name, string field) =>
        Convert.ToString(main.gclass27_0.FindShapeInLayer(layer, name).GetField(field), CultureInfo.InvariantCulture);

    private static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

    [Fact]
    public void AnalyzeThenApplyWritesTheSubcatchmentAreaFromItsPolygon()
    {
        string area = null;
        Tool<FormSetArea>(TToolsType.SetAreaLength, 0, "S1", null, null, new[] { "btnAnalyze_Click", "btnAnalyze_Click" },
            main => area = Value(main, 0, "S1", "Area"));
        Assert.Equal("0.49", area);
    }

    [Fact]
    public void SetWidthWritesTheWidthFromTheFlowLength()
    {
        string[] values = null;
        Tool<FormSetWidth>(TToolsType.SetWidth, 0, "S1", null, form => Field<Control>(form, "txtLength").Text = "50",
            new[] { "btnAnalyze_Click", "btnOK_Click" }, main => values = new[] { Value(main, 0, "S1", "Width"), Value(main, 0, "S1", "Length") });
        Assert.Equal(new[] { "200", "50" }, values);
    }

}
