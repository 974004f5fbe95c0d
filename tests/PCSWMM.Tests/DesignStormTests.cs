using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Xunit;

public class DesignStormTests
{
    private static string Nodes(TreeNodeCollection nodes) =>
        string.Join(" ", nodes.Cast<TreeNode>().Select(n => n.Text + "(" + Nodes(n.Nodes) + ")"));

    private static IEnumerable<Control> Controls(Control control) =>
        control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));

    [Fact]
    public void DesignStormCommandAddsTheChosenStormToTheGraph()
    {
        string inp = MainWindow.WriteInput("design-storm");
        string kinds = null, tree = null, idfName = null, removable = null, scs48 = null;
        bool started = false;
        object fitted = null;
        var handled = new HashSet<Form>();
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            MainWindow.Call(main.Graph, "CommandPaste_Click", null, null);
            tree = Nodes(((TreeView)MainWindow.Field(main.Graph, "fileTree")).Nodes);
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: form =>
        {
            if (form is FormMessage)
            {
                // The IDF editor's question on OK (save the changed curves) is answered Yes; an
                // error box fails the test.
                Button yes = Controls(form).OfType<Button>().FirstOrDefault(b => b.Visible && b.Tag?.ToString() == "Yes");
                if (yes == null || !handled.Add(form))
                    return yes != null;
                form.BeginInvoke((Action)yes.PerformClick);
                return true;
            }
            if ((form is FormIDF || form is FormAddIDFDuration || form is FormIDFRemoveColumns) && handled.Add(form))
            {
                form.BeginInvoke((Action)(() =>
                {
                    if (form is FormIDF)
                    {
                        // A new tabular curve (standard durations 5 min to 24 hr), a 90-minute
                        // duration added, two durations ticked and removed, then OK, which saves it.
                        MainWindow.Call(form, "addTabular_Click", null, null);
                        // 30 typed in the first row's first duration: its curve is fitted as the edit ends.
                        var grid = (DataGridView)MainWindow.Field(form, "grid");
                        grid.CurrentCell = grid.Rows[0].Cells[3];
                        grid.BeginEdit(true);
                        grid.EditingControl.Text = "30";
                        grid.EndEdit();
                        fitted = grid.Rows[0].Cells[grid.ColumnCount - 4].Value;
                        MainWindow.Call(form, "addDuration_Click", null, null);
                        MainWindow.Call(form, "removeDurations_Click", null, null);
                        idfName = ((Control)MainWindow.Field(form, "txtName")).Text;
                        MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
                    }
                    else if (form is FormAddIDFDuration)
                    {
                        ((Control)MainWindow.Field(form, "txtDuration")).Text = "90";
                        MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
                    }
                    else
                    {
                        // The 10- and 30-minute columns.
                        var columns = (NListBox)MainWindow.Field(form, "lstColumns");
                        removable = string.Join(",", Enumerable.Range(0, columns.Items.Count).Select(i => columns.Items[i].Text));
                        columns.Items[1].Checked = columns.Items[3].Checked = true;
                        MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
                    }
                }));
                return true;
            }
            if (!(form is FormDesignStorm))
                return false;
            if (!started)
            {
                started = true;
                // Chosen as a user would once the window is up: the Chicago storm (its grid paints
                // drop-down cells), then SCS at 50 under a name of one's own, then OK.
                var choose = new Timer { Interval = 100 };
                choose.Tick += (s, e) =>
                {
                    choose.Dispose();
                    var storms = (NListBox)MainWindow.Field(form, "lstStormType");
                    kinds = string.Join(",", Enumerable.Range(0, storms.Items.Count).Select(i => storms.Items[i].Text));
                    storms.SelectedIndex = 3;
                    MainWindow.Pump(300);
                    // The Chicago storm's IDF button opens the IDF editor.
                    MainWindow.Call(form, "btnIDF_Click", null, EventArgs.Empty);
                    storms.SelectedIndex = 1;
                    ((Control)MainWindow.Field(form, "txtSCSDepth")).Text = "50";
                    MainWindow.Pump(200);
                    // The 48-hour duration its third type offers, whose interval box shows 30 minutes.
                    ((ComboBoxWithDefaultText)MainWindow.Field(form, "cmbSCSType")).SelectedIndex = 2;
                    ((ComboBoxWithDefaultText)MainWindow.Field(form, "cmbSCSDuration")).SelectedIndex = 4;
                    MainWindow.Pump(200);
                    var series = (PCSWMM.TTimeseries)MainWindow.Field(form, "timeseries");
                    scs48 = series == null ? null : series.Times.Count + " " + string.Join(",", series.Times.Take(3));
                    ((Control)MainWindow.Field(form, "txtName")).Text = "SCS50";
                    MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
                };
                choose.Start();
            }
            return true;
        });
        Directory.Delete(Path.GetDirectoryName(inp), true);
        string idfFile = IdfCurve.GetFilePathFor(idfName);
        string[] idf = File.ReadAllLines(idfFile);
        File.Delete(idfFile);
        // Each duration's header reads back to its minutes, so the 90 minutes go in and the ticked
        // 10 and 30 minutes come out of the saved file.
        Assert.Equal(16.855, Convert.ToDouble(fitted));
        Assert.Equal(11, removable.Split(',').Distinct().Count());
        Assert.Contains("Intervals (min)=5\t15\t60\t90\t120\t180\t360\t720\t1440", idf);
        Assert.Equal("Custom,SCS,AES,Chicago,Huff,Hurricane Hazel,Timmins,SCS-SA,Calgary,Edmonton,Symmetric,NOAA TP-30,NRCC,MSE,California,Nevada,Florida Type II", kinds);
        Assert.Contains("SCS50()", tree);
        // The 48-hour SCS storm is built at the 30-minute interval shown.
        Assert.Equal("96 0:00,0:30,1:00", scs48);
    }
}
