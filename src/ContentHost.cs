/*
 * Shows one child control at a time in a themed panel: the requested control fills the panel and
 * is raised above any others. Errors go to an error dialog instead of being thrown.
 */
using System;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

internal class ContentHost : NUIPanel
{

    public ContentHost()
        : base()
    {

    }

    internal void ShowControl(Control ctrl)
    {
        try
        {
            // Null or disposed controls are ignored without any message.
            if (ctrl != null && !ctrl.IsDisposed)
            {
                if (Controls.Count == 1 && Controls[0] == ctrl)
                    return;

                // A control that is already a child is only raised, so it is never added twice.
                foreach (Control child in Controls)
                {
                    if (child == ctrl)
                    {
                        child.BringToFront();
                        return;
                    }
                }

                Controls.Add(ctrl);
                ctrl.Dock = DockStyle.Fill;
                ctrl.BringToFront();
                Refresh();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    internal void ApplyTheme()
    {
        // The palette is applied first, so the back colour below overrides whatever it set for
        // this panel.
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
    }
}
