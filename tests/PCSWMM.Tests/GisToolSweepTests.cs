using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PCSWMM.Enums;
using TatukGIS.NDK;
using Xunit;

/// <summary>GIS tools started from the tools browser, as the main window starts them.</summary>
public class GisToolSweepTests
{
    [Fact]
    public void MergeDemJoinsTwoTilesIntoOneGrid()
    {
        // Two tiles of 15 x 10 cells of 10 m side by side, at 100 and at 200.
        string inp = MainWindow.WriteInput("merge");
        string folder = Path.GetDirectoryName(inp);
        string west = WriteTile(folder, "west", 0, 100), east = WriteTile(folder, "east", 150, 200);
        string output = Path.Combine(folder, "merged.grd");
        TGIS_LayerPixel merged = null;
        bool ran = false;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            main.AddLayers(new List<string> { west, east });
            MainWindow.Pump(300);
            main.RunTool(TToolsType.MergeDEM);
            MainWindow.Pump(500);
            merged = main.GisViewer.Get("merged") as TGIS_LayerPixel;
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form =>
        {
            if (!(form is FormMergeDEM))
                return false;
            if (!ran)
            {
                // Snap to the west tile, take the union of the ticked tiles, name the output.
                ran = true;
                MainWindow.Call(Field(form, "cmbSnapLayer"), "DisplayText", "west");
                MainWindow.Call(form, "cmbSnapLayer_SelectedIndexChanged", form, EventArgs.Empty);
                MainWindow.Call(MainWindow.Call(Field(form, "extentCommands"), "GetUnionCommand"), "PerformClick");
                ((Control)Field(form, "txtDEMPath")).Text = output;
                form.BeginInvoke((Action)(() =>
                {
                    MainWindow.Call(form, "btnMerge_Click", form, EventArgs.Empty);
                    form.Close();
                }));
            }
            return true;
        });
        Directory.Delete(folder, true);
        Assert.True(ran);
        Assert.NotNull(merged);
        Assert.Equal(new[] { 30, 10 }, new[] { merged.BitWidth, merged.BitHeight });
        Assert.Equal(new[] { 100f, 200f }, new[] { merged.MinHeight, merged.MaxHeight });
    }

    private static object Field(object owner, string name) =>
        owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);

    /// <summary>An ESRI ASCII grid of 15 x 10 cells of 10 m from x, all at one value.</summary>
    private static string WriteTile(string folder, string name, int x, int value)
    {
        string path = Path.Combine(folder, name + ".asc");
        File.WriteAllText(path, $"ncols 15\nnrows 10\nxllcorner {x}\nyllcorner 0\ncellsize 10\nNODATA_value -9999\n" +
            string.Concat(Enumerable.Repeat(string.Join(" ", Enumerable.Repeat(value, 15)) + "\n", 10)));
        return path;
    }
}
