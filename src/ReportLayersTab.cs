/*
 * A reporting-dialog page that wraps an embedded KMLOptions control. Show loads that control from
 * the item's TimeseriesConfig and Hide tells it to save its settings. IsVisible rejects invalid
 * layer choices; when layers are to be exported, it also requires the main form's projection
 * confirmation.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class ReportLayersTab : System.Windows.Forms.UserControl, IReportHost
{
	private int pageIndex;

	private string title;

	private FormMain formMain;

	private FormReporting formReporting;

	private System.ComponentModel.IContainer components;

	private System.Windows.Forms.PictureBox picKML;

	private System.Windows.Forms.Label lblLayers;

	private KMLOptions kmlOptions;

	public int GetPageIndex()
	{
		return pageIndex;
	}

	private void SetPageIndex(int value)
	{
		pageIndex = value;
	}

	public string GetTitle()
	{
		return title;
	}

	private void SetTitle(string value)
	{
		title = value;
	}

	public ReportLayersTab(int index, string caption)
	{
		SetTitle(caption);
		SetPageIndex(index);
		InitializeComponent();
		formMain = AppContext.MainForm;
		if (!base.DesignMode)
		{
			LocalizeText();
			picKML.BackgroundImage = PCSWMM.Properties.Resources._32_Google_Earth;
			picKML.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			picKML.BackColor = System.Drawing.Color.Transparent;
		}
		// Runs even in design mode: it hides the export controls and stops the panel from drawing
		// its fill.
		kmlOptions.HideExportControls();
		((Nevron.UI.WinForm.Controls.NRenderInfo)kmlOptions.pnlMain.FillInfo).Draw = false;
	}

	/// <summary>
	/// Keeps the embedded options and its main panel the same color as this page.
	/// </summary>
	protected override void OnBackColorChanged(System.EventArgs e)
	{
		base.OnBackColorChanged(e);
		kmlOptions.BackColor = base.BackColor;
		((System.Windows.Forms.Control)kmlOptions.pnlMain).BackColor = base.BackColor;
	}

	private void LocalizeText()
	{
		lblLayers.Text = Localizer2.GetLocalizedString("6130");
	}

	public void Show(ReportItem item, FormReporting owner)
	{
		formReporting = owner;
		kmlOptions.LoadKmlSettings(item.TimeseriesConfig);
	}

	/// <summary>
	/// Saving uses the embedded control's own state, not the item given to Show.
	/// </summary>
	public new void Hide()
	{
		kmlOptions.SaveSettings();
	}

	/// <summary>
	/// Both failures report a null message with the embedded options as the focus target, and the
	/// confirmation is asked only when there are layers to export.
	/// </summary>
	public bool IsVisible()
	{
		if (!kmlOptions.AreChosenLayersValid())
		{
			formReporting.ShowValidationError(null, GetPageIndex(), kmlOptions);
			return false;
		}
		if (kmlOptions.HasLayersToExport() && !formMain.ConfirmProjectionChange(null, false, formReporting))
		{
			formReporting.ShowValidationError(null, GetPageIndex(), kmlOptions);
			return false;
		}
		return true;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		picKML = new System.Windows.Forms.PictureBox();
		lblLayers = new System.Windows.Forms.Label();
		kmlOptions = new KMLOptions();
		((System.ComponentModel.ISupportInitialize)picKML).BeginInit();
		SuspendLayout();
		picKML.Location = new System.Drawing.Point(18, 12);
		picKML.Name = "picKML";
		picKML.Size = new System.Drawing.Size(32, 32);
		picKML.TabIndex = 42;
		picKML.TabStop = false;
		lblLayers.AutoSize = true;
		lblLayers.BackColor = System.Drawing.Color.Transparent;
		lblLayers.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		lblLayers.Location = new System.Drawing.Point(56, 20);
		lblLayers.Name = "lblLayers";
		lblLayers.Size = new System.Drawing.Size(191, 16);
		lblLayers.TabIndex = 41;
		lblLayers.Text = "Options for reporting to KML file";
		kmlOptions.BackColor = System.Drawing.Color.FromArgb(230, 230, 230);
		kmlOptions.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
		kmlOptions.Location = new System.Drawing.Point(12, 52);
		kmlOptions.Name = "kmlOptions";
		kmlOptions.Size = new System.Drawing.Size(585, 529);
		kmlOptions.TabIndex = 43;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(kmlOptions);
		base.Controls.Add(picKML);
		base.Controls.Add(lblLayers);
		base.Name = "ReportLayersTab";
		base.Size = new System.Drawing.Size(631, 592);
		((System.ComponentModel.ISupportInitialize)picKML).EndInit();
		ResumeLayout(false);
		PerformLayout();
	}

	System.Windows.Forms.Control IReportHost.Parent
	{
		get
		{
			return base.Parent;
		}
	}
}
