using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using Xunit;

/// <summary>Imports into the open model through FormMain.ImportFrom and the import window it opens.</summary>
public class ImportTests
{
    private const string Merged = "[TITLE]\r\nMerged\r\n\r\n[OPTIONS]\r\nFLOW_UNITS CMS\r\n\r\n[JUNCTIONS]\r\nJ2 11.25 2 0 0 0\r\n\r\n[OUTFALLS]\r\nO2 7.5 FREE NO\r\n\r\n" +
        "[CONDUITS]\r\nC2 J2 O2 42.125 0.014 0 0 0 0\r\n\r\n[XSECTIONS]\r\nC2 CIRCULAR 0.375 0 0 0 1\r\n\r\n[COORDINATES]\r\nJ2 300 200\r\nO2 330 240\r\n";

    [Fact]
    public void MergedInputFileBringsTickedObjectsUnrounded()
    {
        string inp = MainWindow.WriteInput("merge");
        string other = Path.Combine(Path.GetDirectoryName(inp), "other.inp");
        File.WriteAllText(other, Merged);
        string[] seen = null;
        WithObjectLabels(() => MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            main.ImportFrom(ImportSourceType.SWMM5);
            TProject project = main.GetProject();
            TLink conduit = project.FindLink(8, "C2");
            seen = new[] { project.FindNode(4, "J2")?.Data[Index(FieldCatalog.JunctionFields(), "InvertElev")], conduit?.Data[Index(FieldCatalog.smethod_47(), "Roughness")],
                conduit?.Data[Index(FieldCatalog.smethod_47(), "Length")], Convert.ToString(main.gclass27_0.FindShapeInLayer(5, "C2")?.GetField("Roughness"), System.Globalization.CultureInfo.InvariantCulture) };
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form => TickAndImport(form, other, "L1", "L2", "L5")));
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Equal(new[] { "11.25", "0.014", "42.125", "0.014" }, seen);
    }

    /// <summary>The position of a field in the object's Data.</summary>
    private static int Index(FieldCatalog.FieldDefinition[] fields, string name) => Array.FindIndex(fields, f => f.string_1 == name);

    /// <summary>
    /// The localized texts are empty here, so the merge tree's object items (named by the toolbar
    /// labels) get the names L0..L9 while the test runs, as a translation would give them.
    /// </summary>
    private static void WithObjectLabels(Action run)
    {
        FieldInfo cache = typeof(AppConstants).GetField("toolbarLabels", BindingFlags.NonPublic | BindingFlags.Static);
        object before = cache.GetValue(null);
        cache.SetValue(null, Enumerable.Range(0, 10).Select(i => "L" + i).ToArray());
        try { run(); }
        finally { cache.SetValue(null, before); }
    }

    /// <summary>
    /// In the import window: ticks the named items of the merge tree and presses OK; in the file
    /// dialog that OK opens, chooses <paramref name="file"/>.
    /// </summary>
    private static bool TickAndImport(Form form, string file, params string[] items)
    {
        if (form is FormImport && form.Visible && form.Tag == null)
        {
            form.Tag = "ticked";
            var tree = (NTreeViewEx)typeof(FormImport).GetField("treeItems", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            if (tree != null)
                foreach (NTreeNode node in Nodes(tree.Nodes))
                    node.CheckState = items.Contains(node.Text) ? ItemCheckState.Checked : ItemCheckState.Unchecked;
            form.BeginInvoke((Action)(() => MainWindow.Call(form, "btnOK_Click", form, EventArgs.Empty)));
            return true;
        }
        if (form is FormImport)
            return true;
        if (form.GetType().Name == "DialogForm")
        {
            List<Control> controls = All(form).ToList();
            controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
            controls.OfType<Button>().First(b => b.Text.Contains("Open")).PerformClick();
            return true;
        }
        return false;
    }

    private static IEnumerable<NTreeNode> Nodes(System.Collections.IEnumerable nodes)
    {
        foreach (NTreeNode node in nodes)
        {
            yield return node;
            foreach (NTreeNode child in Nodes(node.Nodes))
                yield return child;
        }
    }

    private static IEnumerable<Control> All(Control control)
    {
        foreach (Control child in control.Controls)
        {
            yield return child;
            foreach (Control grandChild in All(child))
                yield return grandChild;
        }
    }
}
