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
}
