using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using Xunit;

/// <summary>
/// Jobs that rest on the Nevron stand-in behaving as the program expects: windows whose Load uses
/// the combo's edit box, list tags and tab events, and popups whose Display waits until closed.
/// </summary>
public class NevronJobTests
{
    /// <summary>Leaves each window its command opens open for a while, noting what it showed, then lets the harness close it.</summary>
    private sealed class Opened
    {
        private readonly Dictionary<Form, DateTime> first = new Dictionary<Form, DateTime>();
        internal readonly List<string> StayedOpen = new List<string>();
        internal Func<Form, string> Describe = form => form.GetType().Name;

        internal bool OnDialog(Form form)
        {
            if (form is FormMessage || form is FormTextEditor || form.GetType() == typeof(Form)) // the error box, the opening's log, a task dialog's question
                return false;
            if (!first.ContainsKey(form))
                first[form] = DateTime.Now;
            if ((DateTime.Now - first[form]).TotalMilliseconds < 600)
                return true;
            if (form.Visible)
                StayedOpen.Add(Describe(form));
            return false;
        }
    }

    /// <summary>Opens a project, runs the command, and answers what each window it opened showed while it stayed open.</summary>
    private static List<string> OpenedBy(Action<FormMain> command, Func<Form, string> describe)
    {
        string inp = MainWindow.WriteInput("nevron-window");
        var opened = new Opened { Describe = describe };
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            command(main);
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: opened.OnDialog);
        Directory.Delete(Path.GetDirectoryName(inp), true);
        return opened.StayedOpen;
    }

    /// <summary>Clicks the backstage item of this kind, as the File tab's command does.</summary>
    private static void Choose(FormMain main, string gallery, CategoryKind kind)
    {
        var panel = (NGalleryPanel)MainWindow.Field(main.BackstageView, gallery);
        NGalleryItem item = panel.Items.Cast<NGalleryItem>().First(i => Equals(i.Label.Tag, kind));
        MainWindow.Call(main.BackstageView, "galExit_ItemClick", panel, new NGalleryItemEventArgs(item));
    }

    [Fact]
    public void DefaultsWindowShowsItsTabsUntilClosed()
    {
        var opened = OpenedBy(main => Choose(main, "galExit", CategoryKind.Option9),
            form => form.GetType().Name + " tabs=" + ((TabControl)MainWindow.Field(form, "tabControl")).TabPages.Count);
        Assert.Equal(new[] { "FormDefaults tabs=4" }, opened);
    }

    [Fact]
    public void ReportDesignerShowsItsTabsUntilClosed()
    {
        var opened = OpenedBy(main => Choose(main, "galProfessional", CategoryKind.Option8),
            form => form.GetType().Name + " tabs=" + ((NListBox)MainWindow.Field(form, "lstItems")).Items.Count);
        Assert.Equal(new[] { "FormReporting tabs=8" }, opened);
    }

    [Fact]
    public void RestructureWindowShowsTheLayersFieldsUntilClosed()
    {
        var opened = OpenedBy(main =>
        {
            main.SetCurrentLayer(main.LayerSync.FindShapeInLayer(1, "J1").Layer);
            MainWindow.Call(main.layerCtrl, "RestructureCommand_Click", null, null);
        }, form => form.GetType().Name + " " + form.Text + " categories>0=" + (((NTreeView)MainWindow.Field(form, "lstFields")).Nodes.Count > 0));
        Assert.Equal(new[] { "FormRestructure Junctions categories>0=True" }, opened);
    }

    [Fact]
    public void AnimationPopupOfARunStaysOpenUntilClosed()
    {
        string inp = MainWindow.WriteInput("nevron-animate");
        string text = File.ReadAllText(inp).Replace("[JUNCTIONS]", "[RAINGAGES]\r\nRG1 INTENSITY 0:15 1.0 TIMESERIES TS1\r\n\r\n" +
            "[SUBCATCHMENTS]\r\nS1 RG1 J1 1 25 100 0.5 0\r\n\r\n[SUBAREAS]\r\nS1 0.01 0.1 0.05 0.05 25 OUTLET\r\n\r\n[INFILTRATION]\r\nS1 3 0.5 4 7 0\r\n\r\n" +
            "[TIMESERIES]\r\nTS1 0:00 1\r\nTS1 1:00 0\r\n\r\n[POLYGONS]\r\nS1 80 180\r\nS1 90 180\r\nS1 90 190\r\n\r\n[JUNCTIONS]");
        File.WriteAllText(inp, text.Replace("FLOW_UNITS CMS", "FLOW_UNITS CMS\r\nEND_TIME 06:00:00\r\nREPORT_STEP 00:15:00"));
        var opened = new Opened();
        opened.Describe = form => string.Join(",", form.Controls.Cast<Control>().Select(c => c.GetType().Name));
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(1200);
            main.RunSimulation(false, true);
            main.GetContext().method_12(main.gclass1_0.OutputFilePath, true, false, out _); // the run's output, as the run's end opens it
            MapControl.ShowAnimatePopup(main.MapPanel, (NCommand)MainWindow.Field(main.MapPanel, "animateCommand"));
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: form =>
        {
            // The run asks which gage the subcatchment without one takes: the first offered.
            Button gage = form.GetType() == typeof(Form) ? form.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<Button>()).FirstOrDefault() : null;
            gage?.PerformClick();
            return gage != null || form is FormRunSWMM5 || opened.OnDialog(form);
        });
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Equal(new[] { "FormAnimateProperties" }, opened.StayedOpen);
    }

    [Fact]
    public void PointLayerPropertiesStayOpenUntilClosed()
    {
        string inp = MainWindow.WriteInput("nevron-properties");
        var opened = new Opened();
        opened.Describe = form => form.GetType().Name + ":" + MainWindow.Texts(form).Contains("Circle");
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            main.SetCurrentLayer(main.LayerSync.FindShapeInLayer(1, "J1").Layer);
            MainWindow.Call(main.MapPanel, "OnLayerPropertiesClick", null, null);
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: opened.OnDialog);
        Directory.Delete(Path.GetDirectoryName(inp), true);
        // The popup of the junction layer, its point style listed by its item's tag.
        Assert.Equal(new[] { "PopupWindow:True" }, opened.StayedOpen);
    }

    [Fact]
    public void NoteAddedToAJunctionIsSaved()
    {
        string inp = MainWindow.WriteInput("nevron-note");
        string notes = null, kept = null, nameKept = null;
        int added = 0, asked = 0;
        var listed = new List<string>();
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            var shape = main.LayerSync.FindShapeInLayer(1, "J1");
            MainWindow.Call(main.NotesPanel, "LoadShapeNotes", shape); // as selecting J1 shows its notes
            MainWindow.Call(main, "AddNotesCommand_Click", null, null);
            notes = ((TObject)MainWindow.Call(main.NotesPanel, "FindObject", shape)).UserNotes;
            // A second note; then the find window's query matches the first only, and all its
            // results deleted (notes only) leave the second.
            MainWindow.Pump(300);
            MainWindow.Call(main, "AddNotesCommand_Click", null, null);
            MainWindow.Call(main.NotesPanel, "findCommand_Click", null, null);
            MainWindow.Pump(500);
            Form find = main.OwnedForms.OfType<FormFindNotes>().First();
            ((Control)MainWindow.Field(find, "txtQuery")).Text = "manhole";
            MainWindow.Call(find, "btnFind_Click", null, EventArgs.Empty);
            ((CheckBox)MainWindow.Field(find, "chkSelectAll")).Checked = true;
            MainWindow.Call(find, "btnDelete_Click", null, EventArgs.Empty);
            kept = ((TObject)MainWindow.Call(main.NotesPanel, "FindObject", shape)).UserNotes;
            find.Close();
            // The documentation panel, on a new POI file (as its New command makes one), with an
            // image, a video and a PDF added: the Photos, Videos and Documents kinds clicked.
            string folder = Path.GetDirectoryName(inp), db = Path.Combine(folder, "docs.poi");
            File.CreateText(db).Dispose();
            main.SetNotes(db);
            main.Documentation.RefreshAfterOpen();
            foreach (string name in new[] { "site.jpg", "flow.mp4", "report.pdf" })
            {
                File.WriteAllText(Path.Combine(folder, name), "x");
                MainWindow.Call(main.Documentation, "AddPoiFromFile", Path.Combine(folder, name));
            }
            object pois = MainWindow.Field(main.Documentation, "poiControl");
            var grid = (DataGridView)MainWindow.Field(pois, "grid");
            var types = (NGalleryPanel)MainWindow.Field(main.Documentation.GetDocumentList(), "lstTypes");
            foreach (NGalleryItem kind in types.Items.Cast<NGalleryItem>().Take(3).ToList())
            {
                types.DeselectAllButOne(kind);
                kind.Selected = true;
                listed.Add(string.Join(",", grid.Rows.Cast<DataGridViewRow>().Select(r => ((PoiEntry)r.Cells[0].Value).Name)));
            }
            // The listed PDF's name cleared, and Yes to the discard prompt: its save fails.
            ((Control)MainWindow.Field(pois, "txtName")).Text = "";
            MainWindow.Call(pois, "ConfirmDiscardChanges");
            MainWindow.Pump(300);
            nameKept = ((Control)MainWindow.Field(pois, "txtName")).Text;
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: form =>
        {
            if (form is FormMessage && nameKept == null && listed.Count == 3)
            {
                // The discard prompt and the save's message: accepted; a question after them counted and answered No.
                var no = (Control)MainWindow.Field(form, "btnNo");
                if (!no.Visible && ((Control)MainWindow.Field(form, "btnCancel")).Visible && form.Tag == null)
                    asked++;
                if (form.Tag == null)
                    form.BeginInvoke((Action)((IButtonControl)(no.Visible || asked == 0 ? form.AcceptButton : form.CancelButton)).PerformClick);
                form.Tag = "pressed";
                return true;
            }
            // The delete-all choice: its first command, which deletes the notes (not the start's Python install).
            FlowLayoutPanel choices = form.Controls.OfType<FlowLayoutPanel>().FirstOrDefault(p => p.FlowDirection == FlowDirection.TopDown);
            if (choices != null && choices.Controls.Count > 0 && Application.OpenForms.OfType<FormFindNotes>().Any())
            {
                if (!"pressed".Equals(form.Tag))
                    form.BeginInvoke((Action)((Button)choices.Controls[0]).PerformClick);
                form.Tag = "pressed";
                return true;
            }
            NotesEditor editor = form.Controls.OfType<NotesEditor>().FirstOrDefault();
            if (editor == null)
                return false;
            editor.NotesText = added++ == 0 ? "Inspect the manhole" : "Paint the cover";
            ((Control)MainWindow.Field(editor, "txtAuthor")).Text = "Crew";
            MainWindow.Call(editor, "btnSave_Click", null, EventArgs.Empty);
            return true;
        });
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Contains("Inspect the manhole", notes);
        Assert.Contains("Paint the cover", kept);
        Assert.DoesNotContain("Inspect the manhole", kept);
        Assert.Equal(new[] { "site", "flow", "report" }, listed);
        Assert.Equal((0, ""), (asked, nameKept));
    }

    [Fact]
    public void LayersAreExportedToTheChosenFolder()
    {
        string inp = MainWindow.WriteInput("nevron-export");
        string folder = Path.Combine(Path.GetDirectoryName(inp), "exported");
        Directory.CreateDirectory(folder);
        bool filled = false, allTicked = false;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            MainWindow.Call(main.MapPanel, "editShapeCommand_Click", null, null);
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: form =>
        {
            FormExportLayers export = form.Controls.OfType<FormExportLayers>().FirstOrDefault();
            if (export == null || filled)
                return export != null;
            filled = true;
            var layers = ((NListBox)MainWindow.Field(export, "lstLayers")).Items;
            // Select all ticked while System layers is ticked leaves every layer ticked.
            ((CheckBox)MainWindow.Field(export, "chkAllSysemLayers")).Checked = true;
            ((CheckBox)MainWindow.Field(export, "chkSelectAllLayers")).Checked = true;
            allTicked = layers.Count > 0 && Enumerable.Range(0, layers.Count).All(i => layers[i].Checked);
            ((CheckBox)MainWindow.Field(export, "chkSelectAllLayers")).Checked = false;
            for (int i = 0; i < layers.Count; i++)
                layers[i].Checked = layers[i].Text == "Junctions" || layers[i].Text == "Conduits";
            ((Control)MainWindow.Field(export, "txtFolder")).Text = folder;
            MainWindow.Call(export, "btnOK_Click", null, EventArgs.Empty);
            return true;
        });
        string[] written = Directory.GetFiles(folder).Select(f => Path.GetFileName(f).Split('.')[0]).Distinct().OrderBy(n => n).ToArray();
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.True(allTicked);
        Assert.Equal(new[] { "Conduits", "Junctions" }, written);
    }
}
