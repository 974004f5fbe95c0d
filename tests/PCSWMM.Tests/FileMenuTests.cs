using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Xunit;

/// <summary>
/// Jobs of the file menu (the backstage view), run through its items' own handlers in the main window.
/// </summary>
public class FileMenuTests
{
    /// <summary>Clicks the backstage item of this kind, as the File tab does.</summary>
    private static void Choose(FormMain main, string gallery, CategoryKind kind)
    {
        var panel = (NGalleryPanel)MainWindow.Field(main.BackstageView, gallery);
        NGalleryItem item = panel.Items.Cast<NGalleryItem>().First(i => Equals(i.Label.Tag, kind));
        MainWindow.Call(main.BackstageView, "galExit_ItemClick", panel, new NGalleryItemEventArgs(item));
    }

    [Fact]
    public void ReportDesignerPublishesANewReportToItsFolder()
    {
        string inp = MainWindow.WriteInput("report-publish");
        string folder = Path.Combine(Path.GetDirectoryName(inp), "published");
        Directory.CreateDirectory(folder);
        bool started = false;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            Choose(main, "galProfessional", CategoryKind.Option8);
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: form =>
        {
            if (form is FormInput input) // the new report's name
            {
                ((Control)MainWindow.Field(input, "txtValue")).Text = "Daily";
                ((Button)MainWindow.Field(input, "btnOK")).PerformClick();
                return true;
            }
            if (!(form is FormReporting) || started)
                return form is FormReporting;
            started = true;
            form.BeginInvoke((Action)(() =>
            {
                MainWindow.Call(MainWindow.Field(form, "pnlLeft"), "New", new object[] { null });
                object general = MainWindow.Field(form, "generalTab");
                ((CheckBox)MainWindow.Field(general, "chkFiles")).Checked = true;
                ((Control)MainWindow.Field(general, "txtFolder")).Text = folder;
                ((CheckBox)MainWindow.Field(general, "chkCreateWeb")).Checked = true;
                MainWindow.Call(form, "btnPublish_Click", null, EventArgs.Empty);
                form.Close();
            }));
            return true;
        });
        string page = Path.Combine(folder, "report-publish.html");
        Assert.True(File.Exists(page), string.Join(" ", Directory.GetFiles(folder)));
        Assert.Contains("</html>", File.ReadAllText(page));
        Directory.Delete(Path.GetDirectoryName(inp), true);
    }
}
