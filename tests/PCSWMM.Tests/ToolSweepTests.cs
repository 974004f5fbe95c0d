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

    /// <summary>
    /// On C1 J1→J2 and C2 J2→O1: set surcharge elevation with no user field on the junctions refuses (the inflow fields
    /// are model fields), and with one offers and writes only it; find and replace renumbers the junctions up (J1 to J2
    /// while J2 becomes J3) and back, C1 between them each time; find and replace sets Roughness (a field whose caption
    /// text is absent); simplify merges the two conduits in series into C1 J1→O1 and removes J2; then find and replace's
    /// Auto-expression makes Roughness [Length] / 1000 (through the field's expression editor), 0.09 as saved; set slope
    /// to 3 % with rims kept raises J1 and saves depth = rim 12 − new invert, asking nothing (Depth is the typed field).
    /// </summary>
    [Fact]
    public void NetworkToolsSetSurchargeReplaceRoughnessAndMergeConduitsInSeries()
    {
        string inp = MainWindow.WriteInput("network");
        File.WriteAllText(inp, "[TITLE]\r\nNetwork\r\n\r\n[OPTIONS]\r\nFLOW_UNITS CMS\r\n\r\n[JUNCTIONS]\r\nJ1 10 2 0 0 0\r\nJ2 9 2 0 0 0\r\n\r\n[OUTFALLS]\r\nO1 8 FREE NO\r\n\r\n" +
            "[CONDUITS]\r\nC1 J1 J2 50 0.013 0 0 0 0\r\nC2 J2 O1 40 0.013 0 0 0 0\r\n\r\n[XSECTIONS]\r\nC1 CIRCULAR 0.5 0 0 0 1\r\nC2 CIRCULAR 0.6 0 0 0 1\r\n\r\n" +
            "[COORDINATES]\r\nJ1 100 200\r\nJ2 130 240\r\nO1 170 280\r\n");
        var seen = new System.Collections.Generic.HashSet<Form>();
        var found = new System.Collections.Generic.List<string>();
        bool replaced = false;
        string rename = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(300);
            var junctions = (TGIS_LayerVector)main.gclass27_0.FindShapeInLayer(1, "J1").Layer;
            main.SetCurrentLayer(junctions);
            main.RunTool(TToolsType.SetSurchargeEl);
            junctions.AddField("SurEl", TGIS_FieldType.Float, 10, 3);
            main.RunTool(TToolsType.SetSurchargeEl);
            found.Add($"J1 {Value(main, 1, "J1", "SurEl")} {Value(main, 1, "J1", "BaseFlow")}");
            // Junctions renumbered up (J1 takes the name J2 gives up) and back: C1 follows both times.
            foreach (string expression in new[] { "Replace(Replace([Name], \"2\", \"3\"), \"1\", \"2\")", "Replace(Replace([Name], \"2\", \"1\"), \"3\", \"2\")" })
            {
                rename = expression;
                main.RunTool(TToolsType.Replace);
                PCSWMM.TLink c1 = main.GetActiveProject().FindLink("C1");
                found.Add($"C1 {c1?.Node1}-{c1?.Node2} {Value(main, 5, "C1", "InletNode")}-{Value(main, 5, "C1", "OutletNode")}");
            }
            rename = null;
            main.SetCurrentLayer(main.gclass27_0.FindShapeInLayer(5, "C1").Layer);
            main.RunTool(TToolsType.Replace);
            main.RunTool(TToolsType.Simplify);
            MainWindow.Pump(300);
            found.Add("C1 " + Value(main, 5, "C1", "Roughness"));
            main.RunTool(TToolsType.Replace);
            found.Add(PCSWMM.LyrProp.TField.FindField((TGIS_LayerVector)main.GetCurrentLayer(), "Roughness").Expression?.Expression);
            main.RunTool(TToolsType.SetSlope);
            found.Add($"J1 {Value(main, 1, "J1", "InvertElev")} {Value(main, 1, "J1", "Depth")} {Value(main, 1, "J1", "RimElev")}");
            Assert.True(main.SaveProject());
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form =>
        {
            if (!seen.Add(form))
                return form is FormSetSurchargeEl || form is FormReplace || form is FormSimplify || form is FormSetSlope;
            if (form is FormMessage)
                found.Add("message");
            else if (form is FormSetSurchargeEl surcharge)
                found.Add(string.Join(",", surcharge.FieldNames));
            else if (form.GetType() == typeof(Form)) // the task dialog's first choice: go ahead
            {
                if (Environment.StackTrace.Contains("PySetSlope"))
                    found.Add("asked");
                form.Controls.OfType<FlowLayoutPanel>().First(p => p.FlowDirection == FlowDirection.TopDown).Controls.OfType<Button>().First().PerformClick();
                return true;
            }
            else if (!(form is FormReplace || form is FormSimplify || form is FormSetSlope))
                return false;
            form.BeginInvoke((Action)(() =>
            {
                if (form is FormSetSurchargeEl)
                    foreach (string handler in new[] { "btnAnalyze_Click", "btnAnalyze_Click" })
                        MainWindow.Call(form, handler, form, EventArgs.Empty);
                else if (form is FormReplace && Field<bool>(form, "ignoreSelection")) // the expression editor Auto-expression opens
                    MainWindow.Call(form, "btnApply_Click", form, EventArgs.Empty);
                else if (form is FormReplace)
                {
                    var attribute = Field<ItemGridControl>(form, "cmbAttribute");
                    attribute.SelectedIndex(Enumerable.Range(0, attribute.items.method_2()).First(i => ((ColumnInfo2)attribute.items.method_10(i).Value).name == (rename == null ? "Roughness" : "Name")));
                    Field<RichTextBox>(form, "txtExpression").Text = rename ?? (replaced ? "[Length] / 1000" : "0.02");
                    foreach (string handler in replaced && rename == null ? new[] { "btnAutoExpr_Click" } : new[] { "btnAnalyze_Click", "btnAnalyze_Click" })
                        MainWindow.Call(form, handler, form, EventArgs.Empty);
                    replaced |= rename == null;
                }
                else if (form is FormSimplify)
                    MainWindow.Call(form, "btnSimplify_Click", form, EventArgs.Empty);
                else if (form is FormSetSlope)
                {
                    Field<Control>(form, "txtSlope").Text = "3";
                    Field<CheckBox>(form, "chkChangeDepth").Checked = true; // rims kept
                    foreach (string handler in new[] { "btnOK_Click", "btnOK_Click" }) // analyze, then apply
                        MainWindow.Call(form, handler, form, EventArgs.Empty);
                }
                form.Close();
            }));
            return true;
        });
        string[] lines = File.ReadAllLines(inp).Select(l => string.Join(" ", l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))).ToArray();
        Func<string, string[]> section = name => lines.SkipWhile(l => l != name).Skip(1).TakeWhile(l => l.Length > 0).Where(l => !l.StartsWith(";")).ToArray();
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Equal(new[] { "message", "SurEl", "J1 10.5 0", "C1 J2-J3 J2-J3", "C1 J1-J2 J1-J2", "C1 0.02", "[Length] / 1000", "J1 10.698786 1.301214 12" }, found);
        Assert.Equal(new[] { "C1 J1 O1 90 0.09 0 0 0 0" }, section("[CONDUITS]"));
        Assert.Equal(new[] { "J1 10.698786 1.301214 0 0 0" }, section("[JUNCTIONS]"));
        Assert.Empty(section("[INFLOWS]"));
    }
}
