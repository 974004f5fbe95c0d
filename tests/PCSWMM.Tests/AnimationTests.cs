using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Xunit;

/// <summary>
/// The map's result animation after a run, through its animate command: the quantities chosen in its
/// pop-up, each step's values on the junctions and conduits, and the video setup's recording start.
/// The engine stand-in writes zero depths and flows: the steps' values are zeros from the output.
/// </summary>
public class AnimationTests
{
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    private const string Input =
        "[TITLE]\r\nanim\r\n\r\n[OPTIONS]\r\nFLOW_UNITS CMS\r\nSTART_DATE 01/01/2024\r\nSTART_TIME 00:00:00\r\n" +
        "REPORT_START_DATE 01/01/2024\r\nREPORT_START_TIME 00:00:00\r\nEND_DATE 01/01/2024\r\nEND_TIME 06:00:00\r\n" +
        "REPORT_STEP 00:15:00\r\nROUTING_STEP 0:00:30\r\n\r\n[JUNCTIONS]\r\nJ1 10 2 0 0 0\r\nJ2 9.5 2 0 0 0\r\n\r\n" +
        "[OUTFALLS]\r\nO1 9 FREE NO\r\n\r\n[CONDUITS]\r\nC1 J1 J2 100 0.013 0 0 0 0\r\nC2 J2 O1 100 0.013 0 0 0 0\r\n\r\n" +
        "[XSECTIONS]\r\nC1 CIRCULAR 1 0 0 0 1\r\nC2 CIRCULAR 1 0 0 0 1\r\n\r\n[INFLOWS]\r\nJ1 FLOW TS1 FLOW 1.0 1.0\r\n\r\n" +
        "[TIMESERIES]\r\nTS1 0:00 0\r\nTS1 1:00 0.5\r\nTS1 3:00 0.1\r\nTS1 6:00 0\r\n\r\n[COORDINATES]\r\nJ1 0 0\r\nJ2 100 0\r\nO1 200 0\r\n";

    private static Control Find(Control parent, Type type) =>
        type.IsInstanceOfType(parent) ? parent : parent.Controls.Cast<Control>().Select(c => Find(c, type)).FirstOrDefault(c => c != null);

    /// <summary>
    /// The dialogs of the job: the run window runs; in the animation pop-up the user picks node depth
    /// and link flow (the entries after "none": the first node and the third link result field) and
    /// Apply; messages whose localized text is absent here and the closing window's save question
    /// (don't save) pass.
    /// </summary>
    private static bool Dialogs(Form form)
    {
        if (form is FormRunSWMM5) return true;
        if (Find(form, typeof(FormAnimateProperties)) is FormAnimateProperties animate)
        {
            if (!form.Visible) return true;
            ((ItemGridControl)typeof(FormAnimateProperties).GetField("cmbNodeAttribute", Any).GetValue(animate)).SetSelectedIndex(1);
            ((ItemGridControl)typeof(FormAnimateProperties).GetField("cmbLinkAttribute", Any).GetValue(animate)).SetSelectedIndex(3);
            MainWindow.Call(animate, "btnApply_Click", null, EventArgs.Empty);
            return true;
        }
        if (form is FormMessage && MainWindow.Texts(form).Trim().Length == 0)
        {
            form.Close();
            return true;
        }
        var choices = form.Controls.OfType<FlowLayoutPanel>().FirstOrDefault(p => p.FlowDirection == FlowDirection.TopDown);
        if (form.GetType() != typeof(Form) || choices == null || choices.Controls.Count < 2) return false;
        ((Button)choices.Controls[1]).PerformClick();
        return true;
    }

    [Fact]
    public void AnimatedStepsReachJunctionsAndConduitsAndRecordStartsTheLoop()
    {
        MainWindow.Run(main =>
        {
            string folder = Path.Combine(Path.GetTempPath(), "anim-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string inp = Path.Combine(folder, "anim.inp");
            File.WriteAllText(inp, Input);
            main.OpenProject(inp);
            MainWindow.Pump(500);
            main.RunSimulation(false, false, true, null);
            MapControl map = main.MapPanel;
            MainWindow.Call(map, "animateCommand_Click", null, null);

            // The chosen quantities are found: the animation has the run's 24 steps.
            Assert.Equal("TSDepth", main.ModelBridge.NodeStyle.Expression);
            Assert.Equal("TSFlow", main.ModelBridge.LinkStyle.Expression);
            Assert.Equal(24, map.TimeSteps?.Length);

            // A step writes the output's depths on the junction layer and flows on the conduit layer.
            var j1 = main.gclass27_0.FindShapeInLayer(1, "J1").MakeEditable();
            var c1 = main.gclass27_0.FindShapeInLayer(5, "C1").MakeEditable();
            j1.SetField("TSDepth", -1);
            c1.SetField("TSFlow", -1);
            MainWindow.Call(map, "stepForwardCommand_Click", null, null);
            Assert.Equal(1, map.AnimateControl.GetPosition());
            Assert.Equal(0.0, Convert.ToDouble(main.gclass27_0.FindShapeInLayer(1, "J1").GetField("TSDepth")));
            Assert.Equal(0.0, Convert.ToDouble(main.gclass27_0.FindShapeInLayer(5, "C1").GetField("TSFlow")));

            // The loop command's video setup: closed without Record, nothing records; Record starts the
            // map's recording loop.
            NCommand loop = (NCommand)typeof(MapControl).GetField("loopCommand", Any).GetValue(map);
            MainWindow.Call(map, "loopCommand_Click", loop, null);
            Application.OpenForms.OfType<FormVideoSetup>().Single().Close();
            Assert.False(loop.Checked);
            MainWindow.Call(map, "loopCommand_Click", loop, null);
            FormVideoSetup setup = Application.OpenForms.OfType<FormVideoSetup>().Single();
            // Its region, made 200 x 100 in its boxes, dragged on the map by (40,30) moves there.
            foreach (var (box, value) in new[] { ("numWidth", 200), ("numHeight", 100) })
                ((NumericUpDown)typeof(FormVideoSetup).GetField(box, Any).GetValue(setup)).Value = value;
            foreach (var (handler, x, y) in new[] { ("OnMouseDown", 100, 50), ("OnMouseMove", 140, 80), ("OnMouseUp", 140, 80) })
                MainWindow.Call(main.GisViewer, handler, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            Assert.Equal(new System.Drawing.Rectangle(40, 30, 200, 100), ((PCSWMM.Animate.Video)typeof(FormVideoSetup).GetField("video", Any).GetValue(setup)).Region);
            ((TextBox)typeof(FormVideoSetup).GetField("txtFile", Any).GetValue(setup)).Text = Path.Combine(folder, "anim.avi");
            MainWindow.Call(setup, "btnRecord_Click", null, EventArgs.Empty);
            Assert.True(loop.Checked);
        }, onDialog: Dialogs);
    }
}
