using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Utility;
using Xunit;
using Resources = PCSWMM.Properties.Resources;

public class FormTests
{
    /// <summary>The licence prompt of Startup2.CheckLicense: a Yes/No message whose Yes and Cancel buttons are relabelled.</summary>
    [Theory]
    [InlineData("Activate", DlgResult.Yes)]
    [InlineData("Close", DlgResult.No)]
    public void MessageDialogReturnsTheClickedButton(string clicked, DlgResult expected)
    {
        Display.Ensure();
        FormMessage.LastResult = DlgResult.None;
        using (var form = new FormMessage("licence expired", null, MessageButtons.YesNo, MessageBoxIcon.Hand))
        {
            form.SetYesText("Activate");
            form.SetCancelText("Close", true);
            // Shown and pumped rather than modal: a main window closed earlier in the run has posted
            // the quit message that ends Mono's modal loops.
            form.Show();
            Application.DoEvents();
            List<NButton> shown = form.Controls.OfType<NButton>().Where(b => b.Visible).ToList();
            shown.Single(b => b.Text == clicked).PerformClick();
            Application.DoEvents();
            Assert.Equal(new[] { "Activate", "Close" }, shown.Select(b => b.Text).OrderBy(t => t));
            Assert.Equal(expected, FormMessage.LastResult);
        }
    }

    /// <summary>Forms that build their controls from their own .resx, opened the way the program opens them, and the program's resource class.</summary>
    [Fact]
    public void FormsReadingResourcesOpen()
    {
        Display.Ensure();
        Assert.NotNull(Resources.error);
        Assert.NotNull(Resources.pcswmm);
        Assert.NotNull(Resources.defColorRamp);
        var errors = new List<Exception>();
        ThreadExceptionEventHandler onError = (s, e) => errors.Add(e.Exception);
        Application.ThreadException += onError;
        try
        {
            var host = new Form();
            host.Controls.Add(new PCSWMM.Scripts.CodeExplorer { Size = AppHelpers.ScaleDimensions(288, 588) });
            foreach (Form form in new Form[] { new SupportExpires(), new FormQuickLabels(), host })
            {
                using (form)
                {
                    form.Show();
                    Application.DoEvents();
                    Assert.True(form.Visible, form.GetType().Name);
                    form.Close();
                }
            }
        }
        finally
        {
            Application.ThreadException -= onError;
        }
        Assert.Empty(errors);
    }
}
