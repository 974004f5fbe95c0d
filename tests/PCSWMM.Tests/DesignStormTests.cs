using System;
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

    [Fact]
    public void DesignStormCommandAddsTheChosenStormToTheGraph()
    {
        string inp = MainWindow.WriteInput("design-storm");
        string kinds = null, tree = null;
        bool started = false;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            MainWindow.Call(main.Graph, "CommandPaste_Click", null, null);
            tree = Nodes(((TreeView)MainWindow.Field(main.Graph, "fileTree")).Nodes);
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: form =>
        {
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
                    storms.SelectedIndex = 1;
                    ((Control)MainWindow.Field(form, "txtSCSDepth")).Text = "50";
                    MainWindow.Pump(200);
                    ((Control)MainWindow.Field(form, "txtName")).Text = "SCS50";
                    MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
                };
                choose.Start();
            }
            return true;
        });
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Equal("Custom,SCS,AES,Chicago,Huff,Hurricane Hazel,Timmins,SCS-SA,Calgary,Edmonton,Symmetric,NOAA TP-30,NRCC,MSE,California,Nevada,Florida Type II", kinds);
        Assert.Contains("SCS50()", tree);
    }
}
