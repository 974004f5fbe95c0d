using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Xunit;

/// <summary>The main window's own commands: the status bar's menus and the view tabs.</summary>
public class RibbonTests
{
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    /// <summary>Answers the form's question with its accept button once it is shown.</summary>
    private static bool Accept(Form form)
    {
        if (form.Tag == null)
        {
            form.Tag = form;
            form.BeginInvoke((Action)(() => form.AcceptButton.PerformClick()));
        }
        return true;
    }

    [Fact]
    public void FlowUnitsButtonOpensItsMenuWhoseItemSwitchesTheProjectsUnits()
    {
        string inp = MainWindow.WriteInput("ribbon-units");
        string before = null, after = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            before = main.GetActiveProject().GetFlowUnitsText();
            var menu = (TimedContextMenu)typeof(FormMain).GetProperty("gclass84_3", Any).GetValue(main);
            NCommand lps = menu.Commands.Cast<NCommand>().Single(c => c.Properties.Text == "LPS");
            MainWindow.Call(main, "statusButton_8_Click", main, EventArgs.Empty);
            var items = (System.Collections.Generic.List<ToolStripItem>)typeof(NCommand).GetProperty("Views", Any).GetValue(lps);
            items.Last().PerformClick(); // the shown menu's LPS item
            MainWindow.Pump(500);
            after = main.GetActiveProject().GetFlowUnitsText();
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: form => form is FormMessage && Accept(form)); // the switch's question: OK
        Assert.NotEqual("LPS", before);
        Assert.Equal("LPS", after);
        Directory.Delete(Path.GetDirectoryName(inp), true);
    }

    [Fact]
    public void TableTabShowsTheTableWithNoError()
    {
        string inp = MainWindow.WriteInput("ribbon-table");
        bool shown = false;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            main.tableTab.Activate();
            MainWindow.Pump(500);
            shown = main.GIStable.Visible;
            main.CloseProjectInternal(false, false, false, false, true, null);
        });
        Assert.True(shown);
        Directory.Delete(Path.GetDirectoryName(inp), true);
    }
}
