using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Represents a print preview dialog with page setup, fit and copy buttons on its toolbar.
/// </summary>
public class CopyPrintPreviewDialog : PrintPreviewDialog
{
    /// <summary>
    /// Reference to the print preview control of the dialog.
    /// </summary>
    private PrintPreviewControl previewControl;

	/// <summary>
	/// Button that switches fitting the content to the page.
	/// </summary>
	private ToolStripButton fitButton;

	/// <summary>
    /// Page setup button.
	/// </summary>
	private ToolStripButton setupButton;

	/// <summary>
	/// Button that copies the image to the clipboard.
	/// </summary>
	private ToolStripButton copyButton;

	/// <summary>
    /// Button for performing print.
	/// </summary>
	private ToolStripButton printButton;

	/// <summary>
    /// Image copied to the clipboard by the copy button.
	/// </summary>
	public Image CopyImage;

	/// <summary>
	/// Whether the content is fitted to the page.
	/// </summary>
	private bool fitEnabled;

	/// <summary>
    /// Initializes a new instance of the CopyPrintPreviewDialog class.
	/// </summary>
    /// <param name="showFitButton">Whether the fit button is added to the toolbar.</param>
	public CopyPrintPreviewDialog(bool showFitButton)
	{
		// Kept as a field so the handlers can invalidate the preview after settings change.
		previewControl = PrintPreviewControl;

        // Replace the print button with our own.
        var tool_strip = SetupPrintPreviewDialog.GetToolStrip(this);
        printButton = new ToolStripButton();
        // The first toolbar item is taken to be the built-in print button; its image is reused so
        // the replacement looks the same.
        printButton.Image = tool_strip.Items[0].Image;
        printButton.ToolTipText = Localizer2.GetLocalizedString("2242") + "...";
        tool_strip.Items.RemoveAt(0);
        tool_strip.Items.Insert(0, printButton);
        printButton.Click += PrintButton_Click;

		// Add setup button.
        setupButton = new ToolStripButton();
		setupButton.Image = (Image)PCSWMM.Properties.Resources.setup.ToBitmap();
        setupButton.ToolTipText = Localizer2.GetLocalizedString("8353");
        tool_strip.Items.Add(new ToolStripSeparator());
        tool_strip.Items.Add(setupButton);

        // Add the fit button that fits the document to the page.
		if (showFitButton)
		{
            fitButton = new ToolStripButton();
            fitButton.ToolTipText = Localizer2.GetLocalizedString("8354");
            fitButton.Image = (Image)PCSWMM.Properties.Resources.Fit1;
			tool_strip.Items.Add(new ToolStripSeparator());
			tool_strip.Items.Add(fitButton);
			fitButton.Click += FitButton_Click;
		}
		// Attached after the optional fit button is created; the order does not affect behaviour.
		setupButton.Click += SetupButton_Click;

		// Add the copy button.
        copyButton = new ToolStripButton();
		copyButton.Image = (Image)PCSWMM.Properties.Resources._16_copy;
        copyButton.ToolTipText = Localizer2.GetLocalizedString("1631");
        copyButton.Click += CopyButton_Click;
        tool_strip.Items.Add(copyButton);
 
		// Fit mode starts off; the dialog only stores it, and the document rendering reads it
		// through GetFitEnabled.
		fitEnabled = false;
		TopMost = false;

		// Shown in the taskbar and not topmost so the preview behaves like an independent window.
		ShowInTaskbar = true;
		StartPosition = FormStartPosition.CenterScreen;
	}

    /// <summary>
    /// Hooked onto the print button in the print preview dialog.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PrintButton_Click(object sender, EventArgs e)
    {
        var print_dialog = new PrintDialog();
        print_dialog.Document = PrintPreviewControl.Document;
        // Document is checked again after the dialog because it can be null when nothing was
        // assigned to the preview.
        if (print_dialog.ShowDialog() == DialogResult.OK && PrintPreviewControl.Document != null)
        {
            // Mono's preview leaves its preview controller on the document: printing takes a standard one.
            PrintPreviewControl.Document.PrintController = new System.Drawing.Printing.StandardPrintController();
            PrintPreviewControl.Document.Print();
        }
    }

    private void CopyButton_Click(object sender, EventArgs e)
    {
        // Nothing happens unless a caller has set CopyImage; the clipboard is cleared first so no
        // older data stays beside the image.
        if (CopyImage != null)
        {
            Clipboard.Clear();
            Clipboard.SetImage(CopyImage);
        }
    }

	/// <summary>
    /// Switches fitting the content to the page and refreshes the preview.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
	private void FitButton_Click(object sender, EventArgs e)
	{
		// The button's checked state is the toggle; fitEnabled mirrors it so callers can read it
		// without the button.
		fitButton.Checked = !fitButton.Checked;
		if (fitButton.Checked)
		{
            fitEnabled = true;
        }
        else
        {
            fitEnabled = false;
        }

        // Invalidating makes the document print the preview again, now with the new fit setting.
        previewControl.InvalidatePreview();
    }

    /// <summary>
    /// Gets whether the content is fitted to the page.
    /// </summary>
	public bool GetFitEnabled()
    {
        return fitEnabled;
    }

    /// <summary>
    /// Sets whether the content is fitted to the page.
    /// </summary>
	public void SetFitEnabled(bool value)
    {
        fitEnabled = value;
    }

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
