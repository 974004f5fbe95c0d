using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Xunit;

/// <summary>The project panel's entries open their editors, and a curves entry's table icon its table.</summary>
public class ProjectPanelTests
{
    [Fact]
    public void PanelEntriesOpenTheOptionsTheCurveEditorAndTheCurvesTable()
    {
        string inp = MainWindow.WriteInput("panel");
        File.AppendAllText(inp, "\r\n[CURVES]\r\nSC1 Storage 0 10\r\nSC1 2 20\r\n\r\n[TIMESERIES]\r\nTS1 0:00 1.0\r\nTS1 1:00 2.0\r\n");
        string bare = MainWindow.WriteInput("panel-bare");
        var opened = new List<string>();
        bool tableShown = false;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            NGalleryPanel gallery = main.ProjectCtrl.GalleryPanel;
            NGalleryItem Entry(string key) => gallery.Items.Cast<NGalleryItem>().First(item => item.Label.Tag as string == key);
            MainWindow.Call(main.ProjectCtrl, "GalleryPanel_ItemClick", gallery, new NGalleryItemEventArgs(Entry(ProjectControl.KeyNone)));
            // The curves entry under the mouse is hot and paints its table icon; a click on its text
            // opens the curve editor, a click on the icon the curves' table.
            var curves = (TableGalleryItem)Entry(ProjectControl.KeyCalibration);
            void ClickAt(Point point)
            {
                Cursor.Position = gallery.PointToScreen(point);
                MainWindow.Call(gallery, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, point.X, point.Y, 0));
                MainWindow.Pump(300);
                MainWindow.Call(main.ProjectCtrl, "GalleryPanel_ItemClick", gallery, new NGalleryItemEventArgs(curves));
            }
            ClickAt(new Point(curves.Bounds.X + 30, curves.Bounds.Y + curves.Bounds.Height / 2));
            ClickAt(new Point(curves.IconBounds.X + curves.IconBounds.Width / 2, curves.IconBounds.Y + curves.IconBounds.Height / 2));
            MainWindow.Pump(300);
            tableShown = main.tableTab.strip.SelectedTab == main.tableTab;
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
        Assert.True(tableShown);
    }

    [Fact]
    public void PanelTableIconsShowTheirRows()
    {
        string inp = MainWindow.WriteInput("panel-tables");
        File.AppendAllText(inp, "\r\n[RAINGAGES]\r\nRG1 INTENSITY 1:00 1.0 TIMESERIES TS1\r\n\r\n[SUBCATCHMENTS]\r\nS1 RG1 J1 10 25 500 0.5 0\r\n\r\n" +
            "[TRANSECTS]\r\nNC 0.015 0.015 0.015\r\nX1 T1 3 0 20 0 0 0 0 0 0\r\nGR 10 0 0 10 10 20\r\n\r\n[POLLUTANTS]\r\nTSS MG/L 0 0 0 0 NO * 0.0 0 0\r\n\r\n" +
            "[LANDUSES]\r\nResidential 0 0 0\r\n\r\n[CURVES]\r\nCC1 Control 0 0\r\nCC1 1 1\r\n\r\n[TIMESERIES]\r\nTS1 0:00 1.0\r\nTS1 1:00 2.0\r\n\r\n" +
            "[PATTERNS]\r\nP1 MONTHLY 1 1 1 1 1 1 1 1 1 1 1 1\r\n\r\n[SYMBOLS]\r\nRG1 50 50\r\n");
        var shown = new List<string>();
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            NGalleryPanel gallery = main.ProjectCtrl.GalleryPanel;
            // Each entry's table icon, clicked as the curves' one in the test above.
            foreach (TableGalleryItem item in gallery.Items.OfType<TableGalleryItem>().Where(i => i.ShowTableIcon).ToList())
            {
                var point = new Point(item.IconBounds.X + item.IconBounds.Width / 2, item.IconBounds.Y + item.IconBounds.Height / 2);
                Cursor.Position = gallery.PointToScreen(point);
                MainWindow.Call(gallery, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, point.X, point.Y, 0));
                MainWindow.Pump(300);
                MainWindow.Call(main.ProjectCtrl, "GalleryPanel_ItemClick", gallery, new NGalleryItemEventArgs(item));
                MainWindow.Pump(300);
                shown.Add(main.GIStable.currentTableId + ":" + main.GIStable.grid.Rows.Count);
            }
            main.CloseProjectInternal(false, false, false, false, true, null);
        });
        Directory.Delete(Path.GetDirectoryName(inp), true);
        // Rain gages, transects, pollutants, land uses, curves, time series, patterns: one row each.
        Assert.Equal(new[] { "2:1", "24:1", "26:1", "27:1", "14:1", "22:1", "23:1" }, shown);
    }
}
