using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Xunit;

/// <summary>Radar projects in the main window: a new one's panel, the panel's import command and the panel after them.</summary>
public class RadarProjectTests
{
    [Fact]
    public void NewRadarProjectsPanelActsAndItsMenuImportsRadarFiles()
    {
        string folder = Path.Combine(Path.GetTempPath(), "radar-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // A saved radar project with its data folder and station (NEXRAD KBUF).
        string rap = Path.Combine(folder, "kbuf.rap");
        File.WriteAllText(rap, "[General]\r\nRadar Type=NEXRAD\r\n\r\n[Download]\r\nLocation=" + Path.Combine(folder, "data") +
            "\r\nState=New York\r\nStation=kbuf\r\n\r\n[Visualize]\r\nAnimate Product=Digital instantaneous precipitation rate\r\n");
        string inp = MainWindow.WriteInput("radar-after");
        bool newOptions = false, galleryAfterInput = false, radarPanelAfterInput = true, batchStarted = false, stoppedBusy = false, waitAfterStop = true;
        int[] kmlStyles = null, stationGrid = null;
        string junk = Directory.CreateDirectory(Path.Combine(folder, "junk")).FullName;
        for (int i = 0; i < 10000; i++) File.WriteAllText(Path.Combine(junk, "KBUFN1P" + i + ".dat"), "not radar");
        string batchLog = null;
        var messages = new List<string>();
        var imports = new List<string>();
        MainWindow.Run(main =>
        {
            try
            {
                Assert.True(main.NewProject(ReportSection.Value2));
                MainWindow.Pump(300);
                ProjectControl panel = main.ProjectCtrl;
                MainWindow.Call(panel, "optionsCommand_Click", panel, null);
                Form options = main.OwnedForms.FirstOrDefault(f => f is FormOptions);
                newOptions = options != null;
                options?.Close();
                // With no radar data folder the properties and the import say so.
                MainWindow.Call(panel, "btnProperty_Click", panel, EventArgs.Empty);
                var menu = (NCommandParent)MainWindow.Field(panel, "contextMenu");
                var import = (NCommand)menu.Commands[menu.Commands.Count - 1];
                import.PerformClick();
                Assert.True(main.CloseProjectInternal(false, false, true, true, false, rap));
                main.OpenProject(rap);
                MainWindow.Pump(300);
                // A radar cell coloured and then dry gives no KML style any more.
                var cells = new TatukGIS.NDK.TGIS_LayerVector { DefaultShapeType = TatukGIS.NDK.TGIS_ShapeType.Polygon };
                var cell = cells.CreateShape(TatukGIS.NDK.TGIS_ShapeType.Polygon);
                cell.AddPart();
                foreach (var (x, y) in new[] { (10, 10), (300, 10), (300, 300), (10, 300) })
                    cell.AddPoint(main.tgis_ViewerWnd_0.ScreenToMap(new System.Drawing.Point(x, y)));
                var station = new RadarStation();
                station.AddShape(cell, 0);
                var brushes = new BrushCache();
                brushes.Build(255, main.radarDataManager.RainfallStyle, false);
                kmlStyles = new[] { 5f, 0f }.Select(rain =>
                {
                    station.values = new[] { rain };
                    station.SelectShapes(cells, brushes);
                    var styles = new Dictionary<long, KmlExporter.ShapeStyle>();
                    station.FillBrushMap(styles, cells.Params);
                    return styles.Count;
                }).ToArray();
                // A 10 by 20 station file with dot decimals, read under a comma-decimal culture: its cell count and centre cell.
                string stationFile = Path.Combine(folder, "station.txt");
                File.WriteAllText(stationFile, "SiteID XAB\nSiteName Test\nLatCentre 45.5\nLonCentre -63.5\nLatitudeIncrement 0.01\nLongitudeIncrement 0.02\nHeight 10\nWidth 20\nData \n");
                var (culture, kept) = (Thread.CurrentThread.CurrentCulture, main.radarDataManager.LayerStyleInstance);
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                try { new RadarStation().LoadFromFile(stationFile); } finally { Thread.CurrentThread.CurrentCulture = culture; }
                var loaded = main.radarDataManager.LayerStyleInstance;
                main.radarDataManager.LayerStyleInstance = kept;
                int centre = -1;
                try { centre = loaded.GetIndex(45.5, -63.5); } catch (ArgumentOutOfRangeException) { }
                stationGrid = new[] { loaded.GetCellCount(), centre };
                import.PerformClick();
                // Two saved events run as a batch (the date picker's batch dialog), cancelled while it runs.
                for (int i = 1; i <= 2; i++)
                    main.radarDataManager.AddOrReplaceEvent(new RadarDataManager.ImportedSeries("storm" + i, new DateTime(2024, 1, i), new DateTime(2024, 1, i, 6, 0, 0)));
                using (var batch = new FormBatchRun(main)) batch.ShowDialog();
                Assert.True(main.CloseProjectInternal(false, false, true, true, false, inp));
                main.OpenProject(inp);
                MainWindow.Pump(300);
                galleryAfterInput = panel.GalleryPanel.Visible;
                radarPanelAfterInput = panel.pnlRadarProject.Visible;
            }
            finally { main.CloseProjectInternal(false, false, false, false, true, null); }
        }, onDialog: form =>
        {
            if (form is FormNewProject dialog)
            {
                form.BeginInvoke(new Action(() =>
                {
                    ((Control)MainWindow.Field(dialog, "txtName")).Text = "storm";
                    ((Control)MainWindow.Field(dialog, "txtLocation")).Text = folder;
                    MainWindow.Call(dialog, "btnOK_Click", null, EventArgs.Empty);
                    if (!dialog.IsDisposed) dialog.Close();
                }));
                return true;
            }
            if (form is FormBatchRun && !batchStarted)
            {
                batchStarted = true;
                form.BeginInvoke(new Action(() =>
                {
                    MainWindow.Call(form, "btnSelectAll_Click", null, EventArgs.Empty);
                    ((RadioButton)MainWindow.Field(form, "optDisplayLast")).Checked = true;
                    ((Control)MainWindow.Field(form, "btnRun")).Text = "Run"; // its caption, which the absent texts leave empty
                    var context = SynchronizationContext.Current;
                    SynchronizationContext.SetSynchronizationContext(new ControlContext(form)); // the batch's end is reported to this thread
                    MainWindow.Call(form, "btnRun_Click", null, EventArgs.Empty);
                    SynchronizationContext.SetSynchronizationContext(context);
                    Thread.Sleep(300);
                    form.BeginInvoke(new Action(() => MainWindow.Call(form, "btnRun_Click", null, EventArgs.Empty))); // Cancel
                }));
                return true;
            }
            if (form is FormBatchRun)
            {
                if (((System.ComponentModel.BackgroundWorker)MainWindow.Field(form, "backgroundWorker")).IsBusy) return true;
                batchLog = MainWindow.Field(form, "log").ToString();
                return false;
            }
            if (form is FormImportRadarFiles)
            {
                if (form.Tag != null) return true;
                form.Tag = "stop";
                imports.Add(((Control)MainWindow.Field(form, "txtDst")).Text);
                // A folder import stopped while it runs hides the wait display shown on Stop once it ends.
                form.BeginInvoke(new Action(() =>
                {
                    ((RadioButton)MainWindow.Field(form, "optFolder")).Checked = true;
                    ((Control)MainWindow.Field(form, "txtFolder")).Text = junk;
                    var worker = (System.ComponentModel.BackgroundWorker)MainWindow.Field(form, "backgroundWorker");
                    var progress = (NStatusBarPanel)MainWindow.Field(AppContext.MainForm, "staRadarProgress");
                    var context = SynchronizationContext.Current;
                    SynchronizationContext.SetSynchronizationContext(new ControlContext(form)); // the import's end is reported to this thread
                    MainWindow.Call(form, "btnImport_Click", null, EventArgs.Empty);
                    SynchronizationContext.SetSynchronizationContext(context);
                    while (worker.IsBusy && progress.Control == null) MainWindow.Pump(5);
                    stoppedBusy = worker.IsBusy;
                    if (stoppedBusy) MainWindow.Call(form, "btnImport_Click", null, EventArgs.Empty); // Stop
                    while (worker.IsBusy) MainWindow.Pump(5);
                    MainWindow.Pump(300);
                    waitAfterStop = AppContext.MainForm.staRadarWait.Control != null;
                    form.Close();
                }));
                return true;
            }
            else if (form is FormMessage)
                messages.Add(MainWindow.Texts(form));
            else
                return false;
            form.Close();
            return true;
        });
        Assert.True(newOptions);
        Assert.NotEmpty(batchLog); // the cancel is noted: the batch saw it while running
        Assert.Equal(2, messages.Count);
        Assert.DoesNotContain(messages, m => m.Contains("Error occurred"));
        Assert.Equal(new[] { Path.Combine(folder, "data") }, imports);
        Assert.True(stoppedBusy);
        Assert.False(waitAfterStop);
        Assert.Equal(new[] { 1, 0 }, kmlStyles);
        Assert.Equal(new[] { 200, 110 }, stationGrid);
        Assert.True(galleryAfterInput);
        Assert.False(radarPanelAfterInput);
        Directory.Delete(folder, true);
        Directory.Delete(Path.GetDirectoryName(inp), true);
    }

    /// <summary>
    /// Posts to a control's thread. Mono's WindowsFormsSynchronizationContext posts to the first UI
    /// thread of the process, which is an earlier test's.
    /// </summary>
    private sealed class ControlContext : SynchronizationContext
    {
        private readonly Control control;

        internal ControlContext(Control control) { this.control = control; }

        public override void Post(SendOrPostCallback d, object state) => control.BeginInvoke(d, state);
    }
}
