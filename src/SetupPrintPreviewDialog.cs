using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Represents a print preview dialog with an additional page setup button
/// and a print button that lets the user choose the printer.
/// </summary>
public class SetupPrintPreviewDialog : PrintPreviewDialog
{
	/// <summary>
    /// Reference to the print preview control of the dialog.
	/// </summary>
	private PrintPreviewControl previewControl;

	/// <summary>
	/// Page setup button.
	/// </summary>
	private ToolStripButton setupButton;

	/// <summary>
    /// Initializes a new instance of the SetupPrintPreviewDialog class.
    /// </summary>
	public SetupPrintPreviewDialog()
	{
        // Hook onto the custom buttons.
		previewControl = PrintPreviewControl;
        var tool_strip = GetToolStrip(this);
        setupButton = new ToolStripButton();
        // Added after the built-in buttons at the end of the toolbar, behind a separator.
        setupButton.Image = (Image)PCSWMM.Properties.Resources.setup.ToBitmap();
        setupButton.ToolTipText = Localizer2.GetLocalizedString("8353");
        tool_strip.Items.Add(new ToolStripSeparator());
        tool_strip.Items.Add(setupButton);
        setupButton.Click += SetupButton_Click;

        // By hooking up the print button to our own click event handler, we can customize its behaviour, like not printing a destroyed document and switching printers.
        var custom_print_button = new ToolStripButton();
        // The first toolbar item is taken to be the built-in print button; its image and tooltip
        // are copied before it is removed.
        custom_print_button.Image = tool_strip.Items[0].Image;
        custom_print_button.ToolTipText = tool_strip.Items[0].ToolTipText;
        custom_print_button.Click += (s, e) =>
        {
            // Opening a PrintDialog lets the user pick a printer before printing, which the
            // built-in button does not offer. Nothing is printed when no document was assigned to
            // the preview.
            var print_dialog = new PrintDialog();
            print_dialog.Document = Document;
            if (print_dialog.ShowDialog() == DialogResult.OK && Document != null)
            {
                // The document is taken back from the dialog, carrying the printer settings chosen there.
                Document = print_dialog.Document;
                // Mono's preview leaves its preview controller on the document: printing takes a standard one.
                Document.PrintController = new System.Drawing.Printing.StandardPrintController();
                Document.Print();
            }
        };
        tool_strip.Items.RemoveAt(0);
        tool_strip.Items.Insert(0, custom_print_button);
    }

    /// <summary>
    /// Gets the print preview's tool strip. Mono's print preview has a ToolBar instead, whose print
    /// button does nothing: that button moves onto a tool strip placed above the toolbar.
    /// </summary>
    internal static ToolStrip GetToolStrip(PrintPreviewDialog dialog)
    {
        if (dialog.Controls[1] is ToolStrip toolStrip)
        {
            return toolStrip;
        }
        var tool_bar = (ToolBar)dialog.Controls[0];
        toolStrip = new ToolStrip();
        toolStrip.Items.Add(new ToolStripButton { Image = tool_bar.ImageList.Images[0], ToolTipText = tool_bar.Buttons[0].ToolTipText });
        tool_bar.Buttons.RemoveAt(0);
        dialog.Controls.Add(toolStrip);
        return toolStrip;
    }

    /// <summary>
    /// Displays the Windows page setup dialog.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SetupButton_Click(object sender, EventArgs e)
    {
        var setup_dialog = new PageSetupDialog
        {
            Document = Document,
            EnableMetric = true
        };
        if (setup_dialog.ShowDialog() == DialogResult.OK)
        {
            // Reassigning and invalidating makes the preview redraw with the new margins and paper
            // size.
            previewControl.Document = setup_dialog.Document;
            previewControl.InvalidatePreview();
        }
    }
}
