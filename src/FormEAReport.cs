/*
 * Dialog that edits the events-analysis report settings stored on
 * formMain.ModelBridge.EventsAnalysis: lookback days, entity rows or columns, per-year or
 * per-month periods, and the durations list. Load copies the stored settings into the controls.
 * The Report click writes back only the values that differ and remembers whether any did. It
 * closes the dialog only when ParseDurations(true) accepts the durations. The Cancel button
 * carries DialogResult.Cancel, so it closes without writing anything.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

public class FormEAReport : HelpAwareForm
{
	private FormMain formMain;

	internal bool reportCreated;

	private IContainer components;

	private NButton btnReport;

	private NButton btnCancel;

	private NRadioButton optColumn;

	private Label lblEntityTableFormat;

	private NRadioButton optRow;

	private Label lblPreviousDays;

	private CaptionTextBox txtDays;

	private Panel pnlMain;

	private NRadioButton optMonth;

	private NRadioButton optYear;

	private Label lblPeriod;

	private Label lblReturnPeriods;

	private CaptionTextBox txtDurations;

	private NRichTextLabel lblDefault;

	public FormEAReport()
	{
		HelpTopic = 250;
		reportCreated = false;
		// formMain is kept because every later handler reads and writes settings through it.
		Owner = (formMain = AppContext.MainForm);
		// Controls are created here, so this must run before setText and attachEventHandlers,
		// which both dereference them.
		InitializeComponent();
		setText();
		attachEventHandlers();
		AppHelpers.ConfigureDialog(this, btnReport, btnCancel, FormMain.OpenHelp);
	}

	protected override void setText()
	{
		Text = Localizer2.GetLocalizedString("10549");
		lblPreviousDays.Text = Localizer2.GetLocalizedString("10515") + AppConstants.ColonSeparator();
		lblEntityTableFormat.Text = Localizer2.GetLocalizedString("10516") + AppConstants.ColonSeparator();
		optColumn.Text = Localizer2.GetLocalizedString("10517");
		optRow.Text = Localizer2.GetLocalizedString("10518");
		lblPeriod.Text = AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("10519")) + AppConstants.ColonSeparator();
		optMonth.Text = Localizer2.GetLocalizedString("10520");
		optYear.Text = Localizer2.GetLocalizedString("10521");
		lblReturnPeriods.Text = Localizer2.GetLocalizedString("10522") + AppConstants.ColonSeparator() + "\r\n" + Localizer2.GetLocalizedString("10523");
		FormEventsAnalysis.ConfigureDefaultLabel(lblDefault);
		// The return-periods label spans two lines of localized text; if it grows into lblDefault,
		// lblDefault moves up to the label's top.
		if (lblReturnPeriods.Bounds.IntersectsWith(lblDefault.Bounds))
		{
			lblDefault.Top = lblReturnPeriods.Top;
		}
		btnReport.Text = Localizer2.GetLocalizedString("1635");
		btnCancel.Text = Localizer2.GetLocalizedString("32");
	}

	protected override void attachEventHandlers()
	{
		base.Load += FormEAReport_Load;
		btnReport.Click += btnReport_Click;
		// Only the lookback field gets the decimal key filter; the durations field accepts any
		// text and relies on ParseDurations.
		txtDays.KeyPress += AppHelpers.HandleDecimalKeyPress;
		lblDefault.Click += lblDefault_Click;
	}

	private void lblDefault_Click(object sender, EventArgs e)
	{
		// Restores the default durations in the box only; the setting changes when Report is
		// clicked.
		txtDurations.Text = "1, 2, 5, 10, 25, 50, 100";
	}

	private void btnReport_Click(object sender, EventArgs e)
	{
		// Becomes true when any of the four settings differs from the stored value; only then is
		// the status refreshed.
		bool doPrepare = false;
		double num = AppHelpers.ParseDoubleOrZero(txtDays.Text);
		if (formMain.ModelBridge.EventsAnalysis.LookbackDays != num)
		{
			formMain.ModelBridge.EventsAnalysis.LookbackDays = num;
			doPrepare = true;
		}
		if (formMain.ModelBridge.EventsAnalysis.EntityInRow != optRow.Checked)
		{
			formMain.ModelBridge.EventsAnalysis.EntityInRow = optRow.Checked;
			doPrepare = true;
		}
		if (formMain.ModelBridge.EventsAnalysis.PerYear != optYear.Checked)
		{
			formMain.ModelBridge.EventsAnalysis.PerYear = optYear.Checked;
			doPrepare = true;
		}
		if (formMain.ModelBridge.EventsAnalysis.DurationsText != txtDurations.Text)
		{
			formMain.ModelBridge.EventsAnalysis.DurationsText = txtDurations.Text;
			doPrepare = true;
		}
		// The new values are already stored when this check runs; if it returns false the dialog
		// stays open and reportCreated stays false.
		if (formMain.ModelBridge.EventsAnalysis.ParseDurations(true))
		{
			if (doPrepare)
			{
				formMain.RefreshStatusSafe(false);
			}
			// Set only on this path, so it remains false after Cancel or a rejected durations
			// list.
			reportCreated = true;
			Close();
		}
	}

	private void FormEAReport_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		AppHelpers.ResizeCheckAndRadioButtons(this);
		// The year and month options sit inside pnlMain, so the panel gets its own resize call.
		AppHelpers.ResizeCheckAndRadioButtons(pnlMain);
		txtDays.Text = formMain.ModelBridge.EventsAnalysis.LookbackDays.ToString();
		// Each pair of radio options is set from one boolean, so exactly one of each pair is
		// checked.
		if (formMain.ModelBridge.EventsAnalysis.EntityInRow)
		{
			optRow.Checked = true;
		}
		else
		{
			optColumn.Checked = true;
		}
		if (formMain.ModelBridge.EventsAnalysis.PerYear)
		{
			optYear.Checked = true;
		}
		else
		{
			optMonth.Checked = true;
		}
		txtDurations.Text = formMain.ModelBridge.EventsAnalysis.DurationsText;
		// Right-aligns lblDefault with the durations box; done here after the palette and resizing
		// have been applied.
		lblDefault.Left = txtDurations.Right - lblDefault.Width;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Texts assigned here are replaced by setText, which the constructor calls right after this
	/// method.
	/// </summary>
	private void InitializeComponent()
	{
		btnReport = new Nevron.UI.WinForm.Controls.NButton();
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		optColumn = new Nevron.UI.WinForm.Controls.NRadioButton();
		lblEntityTableFormat = new System.Windows.Forms.Label();
		optRow = new Nevron.UI.WinForm.Controls.NRadioButton();
		lblPreviousDays = new System.Windows.Forms.Label();
		txtDays = new CaptionTextBox();
		pnlMain = new System.Windows.Forms.Panel();
		optMonth = new Nevron.UI.WinForm.Controls.NRadioButton();
		optYear = new Nevron.UI.WinForm.Controls.NRadioButton();
		lblPeriod = new System.Windows.Forms.Label();
		lblReturnPeriods = new System.Windows.Forms.Label();
		txtDurations = new CaptionTextBox();
		lblDefault = new Nevron.UI.WinForm.Controls.NRichTextLabel();
		pnlMain.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)lblDefault).BeginInit();
		SuspendLayout();
		btnReport.Location = new System.Drawing.Point(192, 268);
		btnReport.Name = "btnReport";
		btnReport.Size = new System.Drawing.Size(101, 23);
		btnReport.TabIndex = 18;
		btnReport.Text = "Create Report";
		btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnCancel.Location = new System.Drawing.Point(299, 268);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(75, 23);
		btnCancel.TabIndex = 19;
		btnCancel.Text = "&Cancel";
		optColumn.ButtonProperties.BorderOffset = 2;
		optColumn.Location = new System.Drawing.Point(62, 85);
		optColumn.Name = "optColumn";
		optColumn.Size = new System.Drawing.Size(305, 17);
		optColumn.TabIndex = 3;
		optColumn.Text = "Show entities in columns";
		lblEntityTableFormat.AutoSize = true;
		lblEntityTableFormat.Location = new System.Drawing.Point(22, 66);
		lblEntityTableFormat.Name = "lblEntityTableFormat";
		lblEntityTableFormat.Size = new System.Drawing.Size(91, 13);
		lblEntityTableFormat.TabIndex = 46;
		lblEntityTableFormat.Text = "Entity table format";
		optRow.ButtonProperties.BorderOffset = 2;
		optRow.Checked = true;
		optRow.Location = new System.Drawing.Point(62, 108);
		optRow.Name = "optRow";
		optRow.Size = new System.Drawing.Size(305, 17);
		optRow.TabIndex = 2;
		optRow.TabStop = true;
		optRow.Text = "Show entities in rows";
		lblPreviousDays.AutoSize = true;
		lblPreviousDays.Location = new System.Drawing.Point(22, 22);
		lblPreviousDays.Name = "lblPreviousDays";
		lblPreviousDays.Size = new System.Drawing.Size(75, 13);
		lblPreviousDays.TabIndex = 45;
		lblPreviousDays.Text = "Previous Days";
		txtDays.Caption = null;
		txtDays.SetPasteFilterEnabled(false);
		txtDays.Location = new System.Drawing.Point(25, 38);
		txtDays.Name = "txtDays";
		txtDays.Size = new System.Drawing.Size(167, 18);
		txtDays.TabIndex = 1;
		pnlMain.Controls.Add(optMonth);
		pnlMain.Controls.Add(optYear);
		pnlMain.Location = new System.Drawing.Point(59, 156);
		pnlMain.Name = "pnlMain";
		pnlMain.Size = new System.Drawing.Size(141, 47);
		pnlMain.TabIndex = 5;
		optMonth.ButtonProperties.BorderOffset = 2;
		optMonth.Location = new System.Drawing.Point(3, 26);
		optMonth.Name = "optMonth";
		optMonth.Size = new System.Drawing.Size(305, 17);
		optMonth.TabIndex = 7;
		optMonth.Text = "Per month";
		optYear.ButtonProperties.BorderOffset = 2;
		optYear.Location = new System.Drawing.Point(3, 3);
		optYear.Name = "optYear";
		optYear.Size = new System.Drawing.Size(305, 17);
		optYear.TabIndex = 6;
		optYear.Text = "Per year";
		lblPeriod.AutoSize = true;
		lblPeriod.Location = new System.Drawing.Point(22, 136);
		lblPeriod.Name = "lblPeriod";
		lblPeriod.Size = new System.Drawing.Size(70, 13);
		lblPeriod.TabIndex = 28;
		lblPeriod.Text = "Event period:";
		lblReturnPeriods.AutoSize = true;
		lblReturnPeriods.Location = new System.Drawing.Point(22, 209);
		lblReturnPeriods.Name = "lblReturnPeriods";
		lblReturnPeriods.Size = new System.Drawing.Size(51, 26);
		lblReturnPeriods.TabIndex = 48;
		lblReturnPeriods.Text = "Previous \r\nDays";
		txtDurations.Caption = null;
		txtDurations.SetPasteFilterEnabled(false);
		txtDurations.Location = new System.Drawing.Point(25, 238);
		txtDurations.Name = "txtDurations";
		txtDurations.Size = new System.Drawing.Size(331, 18);
		txtDurations.TabIndex = 8;
		lblDefault.Location = new System.Drawing.Point(318, 222);
		lblDefault.Name = "lblDefault";
		lblDefault.Size = new System.Drawing.Size(38, 13);
		lblDefault.TabIndex = 49;
		lblDefault.Text = "Event ";
		AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		ClientSize = new System.Drawing.Size(386, 303);
		Controls.Add(lblDefault);
		Controls.Add(lblReturnPeriods);
		Controls.Add(txtDurations);
		Controls.Add(pnlMain);
		Controls.Add(lblPeriod);
		Controls.Add(btnReport);
		Controls.Add(btnCancel);
		Controls.Add(optColumn);
		Controls.Add(lblEntityTableFormat);
		Controls.Add(optRow);
		Controls.Add(lblPreviousDays);
		Controls.Add(txtDays);
		Name = "FormEAReport";
		Text = "FormEAReport";
		pnlMain.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)lblDefault).EndInit();
		ResumeLayout(false);
		PerformLayout();
	}
}
