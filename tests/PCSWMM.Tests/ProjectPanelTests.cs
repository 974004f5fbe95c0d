using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Xunit;

/// <summary>The project panel's entries open their editors.</summary>
public class ProjectPanelTests
{
    [Fact]
    public void PanelEntriesOpenTheOptionsAndTheCurveEditor()
    {
        string inp = MainWindow.WriteInput("panel");
        File.AppendAllText(inp, "\r\n[CURVES]\r\nSC1 Storage 0 10\r\nSC1 2 20\r\n\r\n[TIMESERIES]\r\nTS1 0:00 1.0\r\nTS1 1:00 2.0\r\n");
        string bare = MainWindow.WriteInput("panel-bare");
        var opened = new List<string>();
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            NGalleryPanel gallery = main.ProjectCtrl.GalleryPanel;
            NGalleryItem Entry(string key) => gallery.Items.Cast<NGalleryItem>().First(item => item.Label.Tag as string == key);
            MainWindow.Call(main.ProjectCtrl, "GalleryPanel_ItemClick", gallery, new NGalleryItemEventArgs(Entry(ProjectControl.KeyNone)));
            // The stand-in gallery paints no item, so the curves entry's table icon has no bounds and
            // the click handler would take any click for one on the icon; a click left of the icon
            // goes on to HandleItemClick.
            main.ProjectCtrl.HandleItemClick(Entry(ProjectControl.KeyCalibration));
            main.CloseProjectInternal(false, false, false, false, true, null);
            // On a project with no time series the options open with no error box.
            main.OpenProject(bare);
            MainWindow.Pump(500);
            MainWindow.Call(main.ProjectCtrl, "GalleryPanel_ItemClick", gallery, new NGalleryItemEventArgs(Entry(ProjectControl.KeyNone)));
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form =>
        {
            if (!(form is FormOptionsEditor || form is FormCurve))
                return false;
            if (!opened.Contains(form.GetType().Name))
                opened.Add(form.GetType().Name);
            form.Close();
            return true;
        });
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Directory.Delete(Path.GetDirectoryName(bare), true);
        Assert.Equal(new[] { "FormOptionsEditor", "FormCurve" }, opened);
    }
}
