using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Enums;
using Xunit;

/// <summary>Tools and file-menu modules, started as the main window starts them.</summary>
public class ToolTests
{
    [Fact]
    public void ProfileGroundFollowsTheJunctionRim()
    {
        string inp = MainWindow.WriteInput("profile");
        float top = 0;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(300);
            // As the profile view loads each node of its path from the node's shape.
            var node = new NodeElevationData();
            node.LoadState(main.gclass27_0.FindShapeInLayer(1, "J1"));
            top = node.TopElevation;
            main.CloseProjectInternal(false, false, false, false, true, null);
        });
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Equal(12f, top);
    }

    [Fact]
    public void NoteAddedFromTheToolbarSurvivesSaveAndReopen()
    {
        string inp = MainWindow.WriteInput("notes");
        string kept = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(300);
            main.NotesPanel.AddNote("Check the outfall gate", "tester");
            Assert.True(main.SaveProject());
            Assert.True(main.CloseProjectInternal(false, false, false, false, true, null));
            main.OpenProject(inp);
            MainWindow.Pump(300);
            kept = main.GetProject().NotesObj.BuildText(true);
            main.CloseProjectInternal(false, false, false, false, true, null);
        });
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Contains("Check the outfall gate", kept);
    }

    [Fact]
    public void RunoffModuleSavesItsFactorsAndThisMachinesInflowPath()
    {
        string inp = MainWindow.WriteInput("runoff");
        File.AppendAllText(inp, "\r\n[RAINGAGES]\r\nG1 INTENSITY 0:15 1.0 TIMESERIES TS1\r\n\r\n[TIMESERIES]\r\nTS1 0:00 1.0\r\n");
        string folder = Path.GetDirectoryName(inp);
        string[] inflows = null;
        double[] factors = null, kept = null;
        TRaingage gage = null;
        int opened = 0;
        AfterLicenceCheck(() => MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(300);
            main.RunRunoff();
            inflows = main.GetProject().IfaceFiles.ToArray();
            // The gage's start and duration (as its table sets them) saved and read back under a decimal-comma culture.
            gage = (TRaingage)main.GetProject().Lists[2].Values.First();
            gage.StartTime = new DateTime(2024, 5, 1, 12, 0, 0);
            gage.Duration = 1.5;
            typeof(FormMain).GetField("ForceSave", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(main, true);
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            Assert.True(main.SaveProject());
            Assert.True(main.CloseProjectInternal(false, false, false, false, true, null));
            main.OpenProject(inp);
            MainWindow.Pump(300);
            factors = new[] { main.GetRunoffSettings().GetOpacity(), main.GetRunoffSettings().GetScale() };
            gage = (TRaingage)main.GetProject().Lists[2].Values.First();
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            main.RunRunoff();
            kept = new[] { main.GetRunoffSettings().GetOpacity(), main.GetRunoffSettings().GetScale() };
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form =>
        {
            if (!(form is FormRunoff) || form.Tag != null)
                return form is FormRunoff;
            form.Tag = "set";
            // The second time: other factors, runoff unchecked, OK, its confirmation cancelled (closed), then Cancel.
            bool again = ++opened == 2;
            Field<Control>(form, "txtAbatt").Text = again ? "0.5" : "0.65";
            Field<Control>(form, "txtXlagFactor").Text = again ? "0.4" : "0.7";
            Field<CheckBox>(form, "chkRunoff").Checked = !again;
            form.BeginInvoke((Action)(() =>
            {
                MainWindow.Call(form, "btnOK_Click", form, EventArgs.Empty);
                if (again) MainWindow.Call(form, "btnCancel_Click", form, EventArgs.Empty);
            }));
            return true;
        }));
        Directory.Delete(folder, true);
        Assert.Equal(new[] { "USE INFLOWS \"" + Path.Combine(folder, "runoff.arm.txt") + "\"" }, inflows);
        Assert.Equal(new[] { 0.65, 0.7 }, factors);
        Assert.Equal(factors, kept);
        Assert.Equal((new DateTime(2024, 5, 1, 12, 0, 0), 1.5), (gage.StartTime, gage.Duration));
    }

    [Fact]
    public void PolygonToRasterOpensTheFirstTime()
    {
        string inp = MainWindow.WriteInput("polygon");
        string asc = Path.Combine(Path.GetDirectoryName(inp), "ground.asc");
        File.WriteAllText(asc, "ncols 2\nnrows 2\nxllcorner 0\nyllcorner 0\ncellsize 50\nNODATA_value -9999\n1 2\n3 4\n");
        int opened = 0;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(300);
            main.RunTool(TToolsType.Polygon2DEM);
            // A snap raster picked, then removed from the map: the tool opens again.
            main.AddLayerFromPath(asc, true);
            main.RunTool(TToolsType.Polygon2DEM);
            main.DeleteLayerByName("ground");
            main.RunTool(TToolsType.Polygon2DEM);
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form =>
        {
            if (form is FormPolygon2Raster tool)
            {
                opened++;
                var snap = (ComboBox)MainWindow.Field(tool, "cmbSnapLayer");
                snap.SelectedIndex = snap.Items.Count - 1;
            }
            return false;
        });
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Equal(3, opened);
    }

    [Fact]
    public void PipeSizingAfterARunKeepsTheJunctionDepths()
    {
        string inp = MainWindow.WriteInput("sizing");
        File.WriteAllText(inp, File.ReadAllText(inp).Replace("FLOW_UNITS CMS\r\n", "FLOW_UNITS CMS\r\nEND_TIME 06:00:00\r\n"));
        string[] saved = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(300);
            MainWindow.Call(main, "HandleKeyDown", new KeyEventArgs(Keys.F5));
            main.RunTool(TToolsType.PipeSizing);
            Assert.True(main.SaveProject());
            saved = File.ReadAllLines(inp).Select(l => string.Join(" ", l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))).ToArray();
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form =>
        {
            if (form is FormPipeSizing && form.Tag == null)
            {
                // The run gave no flow, so the minimum diameter (0.6 of the list) sizes C1.
                form.Tag = "sized";
                form.BeginInvoke((Action)(() =>
                {
                    MainWindow.Call(Field<Control>(form, "cmbMinDia"), "SelectedIndex", 6);
                    MainWindow.Call(form, "btnOK_Click", form, EventArgs.Empty);
                    MainWindow.Call(form, "btnApply_Click", form, EventArgs.Empty);
                    form.Close();
                }));
            }
            return form is FormRunSWMM5 || form is FormPipeSizing;
        });
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Contains("J1 10 2 0 0 0", saved);
        Assert.Contains("C1 CIRCULAR 0.6 0 0 0 1", saved);
    }

    [Fact]
    public void SubcatchmentLengthFollowsAreaOverWidthWithNoErrorLog()
    {
        string inp = MainWindow.WriteInput("length");
        File.AppendAllText(inp, "\r\n[RAINGAGES]\r\nRG1 INTENSITY 0:05 1.0 TIMESERIES TS1\r\n\r\n[SUBCATCHMENTS]\r\nS1 RG1 J1 1.5 25 100 0.5 0\r\n\r\n" +
            "[SUBAREAS]\r\nS1 0.01 0.1 0.05 0.05 25 OUTLET\r\n\r\n[INFILTRATION]\r\nS1 3.0 0.5 4 7 0\r\n\r\n[POLYGONS]\r\nS1 0 0\r\nS1 100 0\r\nS1 100 150\r\n");
        var dialogs = new System.Collections.Generic.List<string>();
        object length = null;
        double concentration = 0;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(300);
            // Width 100 -> 50 in the property editor: the Length field's expression gives 1.5 ha * 10000 / 50.
            main.attrCtrl.ShowShapeFields(main.gclass27_0.FindShapeInLayer(0, "S1"));
            object shown = main.attrCtrl.propGrid.SelectedObject;
            System.ComponentModel.TypeDescriptor.GetProperties(shown).Find("Width", true).SetValue(shown, "50");
            length = main.gclass27_0.FindShapeInLayer(0, "S1").GetField("Length");
            // Bransby Williams on this metric project: 14.6 * 0.3 km / (0.015 km² ^ 0.1 * 0.005 ^ 0.2).
            TatukGIS.NDK.TGIS_Shape s1 = main.gclass27_0.FindShapeInLayer(0, "S1");
            s1.Layer.AddField("RunoffType", TatukGIS.NDK.TGIS_FieldType.String, 50, 0);
            s1.Layer.AddField("TCMethod", TatukGIS.NDK.TGIS_FieldType.String, 50, 0);
            s1.MakeEditable().SetField("RunoffType", RunoffOptions.UnitHydrographMethods[0]);
            s1.SetField("TCMethod", RunoffTypeValues.MethodNames[4]);
            concentration = RunoffTypeValues.ComputeConcentrationTime(s1, new SubcatchmentModel(s1, new ArmInterfaceExporter(main.GetRunoffSettings(), main.GetProject(), null)));
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form => { dialogs.Add(form.GetType().Name + ": " + MainWindow.Texts(form)); return false; });
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Empty(dialogs);
        Assert.Equal(300.0, Convert.ToDouble(length));
        Assert.Equal(14.6 * 0.3 / (Math.Pow(0.015, 0.1) * Math.Pow(0.005, 0.2)), concentration, 6);
    }

    /// <summary>Runs with the licence that the start's check leaves in place once it has passed.</summary>
    private static void AfterLicenceCheck(Action run)
    {
        PropertyInfo current = typeof(LicenseManager).GetProperty("CurrentLicense", BindingFlags.NonPublic | BindingFlags.Static);
        current.SetValue(null, new LicenseInfo());
        try { run(); }
        finally { current.SetValue(null, null); }
    }

    private static T Field<T>(object owner, string name) where T : class
    {
        for (Type type = owner.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (field != null)
                return (T)field.GetValue(owner);
        }
        return null;
    }
}
