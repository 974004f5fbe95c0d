/*
 * Modal dialog that edits the events-analysis options stored in the main form's
 * ModelBridge.ExportOptions. The constructor builds the controls and wires the handlers. Load
 * fixes the layout. Shown fills the plotting-position list, copies the stored settings into the
 * controls and then clears the dirty flag that this loading raised. Edits set that flag. OK and
 * Report both validate first, and they write the settings back only if something changed. Report
 * also opens a report dialog; when a report was created, the form closes with ReportRequested set
 * so the caller can act on it.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class FormEventsAnalysis : HelpAwareForm
{
	private FormMain formMain;
	/// <summary>
	/// Built in code rather than in InitializeComponent and laid over the hidden txtIDF; its Text
	/// holds the chosen IDF name, which SaveSettings stores.
	/// </summary>
	private StatusButton btnIdfFile;
	/// <summary>
	/// Dirty flag: set by every edit handler, cleared at the end of Shown, and checked by
	/// SaveSettings so an unchanged dialog writes nothing back.
	/// </summary>
	private bool settingsChanged;
	/// <summary>
	/// Read by the caller after the dialog closes; true only when the Report path produced a
	/// report.
	/// </summary>
	private bool reportRequested;
	private System.ComponentModel.IContainer components;
	private NButton btnCancel;
	private NButton btnOK;
	private System.Windows.Forms.Panel pnlMain;
	private StyledToolbar barEventFile;
	private NCommand optionsPopupCommand;
	private NRadioButton optIDF;
	private Label lblEventFile;
	private CaptionTextBox txtEventFile;
	private NCheckBox chkEventsAnalysis;
	private System.Windows.Forms.Label lblReturnPeriodMethod;
	private Nevron.UI.WinForm.Controls.NRadioButton optPP;
	private StyledToolbar barIDF;
	private Nevron.UI.WinForm.Controls.NCommand pageCommandOne;
	private CaptionTextBox txtIDF;
	private ComboBoxWithDefaultText cmbPP;
	private Nevron.UI.WinForm.Controls.NButton btnReport;
	private System.Windows.Forms.Label lblDurations;
	private CaptionTextBox txtIntervals;
	private Nevron.UI.WinForm.Controls.NRichTextLabel lblDefault;

	internal bool ReportRequested
	{
		get
		{
			return this.reportRequested;
		}
		private set
		{
			this.reportRequested = value;
		}
	}

	/// <summary>
	/// InitializeComponent must run before CreateIdfButton, which needs pnlMain and txtIDF.Bounds.
	/// The button must exist before setText sets its text and before attachEventHandlers subscribes
	/// to its Click.
	/// </summary>
	public FormEventsAnalysis()
	{
		this.HelpTopic = 249;
		this.ReportRequested = false;
		this.Owner = this.formMain = AppContext.MainForm;
		this.InitializeComponent();
		AppHelpers.ConfigureDialog(this, this.btnOK, this.btnCancel, FormMain.ApplyButtonTheme);
		this.CreateIdfButton();
		this.setText();
		this.attachEventHandlers();
	}

	/// <summary>
	/// Takes txtIDF's exact bounds, so the button occupies the slot that setText leaves empty by
	/// hiding txtIDF and barIDF.
	/// </summary>
	private void CreateIdfButton()
	{
		this.btnIdfFile = FormMain.CreateStatusButton();
		this.btnIdfFile.Image = (Bitmap)null;
		this.btnIdfFile.ShowArrow = true;
		this.btnIdfFile.TrimText = true;
		this.btnIdfFile.UseHoverColor = true;
		this.btnIdfFile.HoverColor = Color.White;
		this.btnIdfFile.FlatStyle = FlatStyle.Standard;
		this.pnlMain.Controls.Add((Control)this.btnIdfFile);
		this.btnIdfFile.TabIndex = 2;
		this.btnIdfFile.Bounds = this.txtIDF.Bounds;
	}

	protected override void setText()
	{
		this.Text = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("10473"));
		this.chkEventsAnalysis.Text = Localizer2.GetLocalizedString("10526");
		this.lblEventFile.Text = Localizer2.GetLocalizedString("5113") + AppConstants.ColonSeparator();
		this.lblReturnPeriodMethod.Text = Localizer2.GetLocalizedString("10527") + AppConstants.ColonSeparator();
		this.optIDF.Text = Localizer2.GetLocalizedString("9658");
		this.optPP.Text = Localizer2.GetLocalizedString("4935");
		this.btnIdfFile.Text = Localizer2.GetLocalizedString("4894") + "...";
		this.lblDurations.Text = Localizer2.GetLocalizedString("4879") + Localizer2.GetLocalizedString("10528") + AppConstants.ColonSeparator();
		CaptionTextBox gclass = this.txtIDF;
		// The IDF path is chosen only through btnIdfFile, so the text box and its browse bar stay
		// hidden.
		this.barIDF.Visible = false;
		((Control)gclass).Visible = false;
		FormEventsAnalysis.ConfigureDefaultLabel(this.lblDefault);
		this.btnReport.Text = Localizer2.GetLocalizedString("1291");
		this.btnOK.Text = Localizer2.GetLocalizedString("4");
		this.btnCancel.Text = Localizer2.GetLocalizedString("3");
	}

	/// <summary>
	/// Width is measured from the plain text before it is wrapped in anchor markup, so the tags do
	/// not widen the label. Fill, shadow and stroke drawing are switched off so only the link text
	/// shows.
	/// </summary>
	internal static void ConfigureDefaultLabel(NRichTextLabel label)
	{
		((Control)label).Text = Localizer2.GetLocalizedString("10585");
		((Control)label).Width = AppHelpers.MeasureTextWidth(((Control)label).Text, ((Control)label).Font);
		((Control)label).Text = "<a href='blank'>" + ((Control)label).Text + "</a>";
		((Nevron.UI.WinForm.Controls.NRenderInfo)((Nevron.UI.WinForm.Controls.NDecorator)label).FillInfo).Draw = false;
		((Nevron.UI.WinForm.Controls.NRenderInfo)((Nevron.UI.WinForm.Controls.NShadowDecorator)label).ShadowInfo).Draw = false;
		((Nevron.UI.WinForm.Controls.NRenderInfo)((Nevron.UI.WinForm.Controls.NDecorator)label).StrokeInfo).Draw = false;
	}

	protected override void attachEventHandlers()
	{
		this.Load += new System.EventHandler(this.FormEventsAnalysis_Load);
		this.Shown += new System.EventHandler(this.FormEventsAnalysis_Shown);
		((CheckBox)this.chkEventsAnalysis).CheckedChanged += new System.EventHandler(this.chkEventsAnalysis_CheckedChanged);
		((RadioButton)this.optIDF).CheckedChanged += new System.EventHandler(this.optIDF_CheckedChanged);
		this.optionsPopupCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.optionsPopupCommand_Click);
		((Control)this.btnIdfFile).Click += new System.EventHandler(this.btnIdfFile_Click);
		this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
		((Control)this.txtEventFile).TextChanged += new EventHandler(txtIntervals_TextChanged);
		((Control)this.txtIDF).TextChanged += new EventHandler(txtIntervals_TextChanged);
		this.cmbPP.SelectedIndexChanged += new EventHandler(txtIntervals_TextChanged);
		((Control)this.txtIntervals).TextChanged += new EventHandler(txtIntervals_TextChanged);
		this.btnReport.Click += new EventHandler(btnReport_Click);
		this.lblDefault.Click += new EventHandler(lblDefault_Click);
	}

	/// <summary>
	/// Writing the preset list raises TextChanged, which marks the settings as changed.
	/// </summary>
	private void lblDefault_Click(object sender, EventArgs e)
	{
		this.txtIntervals.Text = "5, 10, 15, 30, 1h, 2h, 3h, 6h, 12h, 24h";
	}

	private void txtIntervals_TextChanged(object sender, EventArgs e)
	{
		this.settingsChanged = true;
	}

	/// <summary>
	/// optPP has no handler of its own. Both radio buttons sit in the same panel, so checking optPP
	/// unchecks optIDF and this handler runs. Each group of controls is enabled only when analysis
	/// is on and its own option is selected.
	/// </summary>
	private void optIDF_CheckedChanged(object sender, System.EventArgs e)
	{
		CaptionTextBox gclass;
		bool flag;
		((Control)(gclass = this.txtIDF)).Enabled = flag = (this.btnIdfFile.Enabled = this.optIDF.Checked && this.chkEventsAnalysis.Checked);
		this.pageCommandOne.Enabled = flag;
		ComboBoxWithDefaultText gclass2 = this.cmbPP;
		this.lblDurations.Enabled = (((Control)this.txtIntervals).Enabled = (this.chkEventsAnalysis.Checked && this.optPP.Checked));
		((Control)gclass2).Enabled = this.lblDurations.Enabled;
		this.settingsChanged = true;
	}

	private void chkEventsAnalysis_CheckedChanged(object sender, System.EventArgs e)
	{
		this.UpdateEnabledState();
		this.settingsChanged = true;
	}

	/// <summary>
	/// chkEventsAnalysis sits on the form, outside pnlMain, so disabling the panel leaves the
	/// checkbox usable for turning analysis back on.
	/// </summary>
	private void UpdateEnabledState()
	{
		this.pnlMain.Enabled = (this.optionsPopupCommand.Enabled = this.chkEventsAnalysis.Checked);
		this.pageCommandOne.Enabled = (this.btnIdfFile.Enabled = (this.chkEventsAnalysis.Checked && this.optIDF.Checked));
		((Control)this.cmbPP).Enabled = (this.lblDurations.Enabled = (((Control)this.txtIntervals).Enabled = (this.chkEventsAnalysis.Checked && this.optPP.Checked)));
	}

	private void FormEventsAnalysis_Shown(object sender, System.EventArgs e)
	{
		try
		{
			// Right-aligns the link with the intervals box, using the width computed in
			// ConfigureDefaultLabel.
			this.lblDefault.Left = ((Control)this.txtIntervals).Right - this.lblDefault.Width;

			this.Refresh();
			this.LoadPlottingPositions();
			this.LoadSettings();
			this.UpdateEnabledState();
			// Filling the combo and the text boxes above fired the change handlers, so the flag is
			// cleared only after loading is done.
			this.settingsChanged = false;
		}
		catch (System.Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Two parallel arrays pair each enum value with its label by index. The enum is kept in the
	/// item's Tag for SaveSettings to read back. If no item matches the stored value, the first
	/// item (Cunnane) is selected.
	/// </summary>
	private void LoadPlottingPositions()
	{
		FormIDFOptions.TPlottingPositions[] positions = new FormIDFOptions.TPlottingPositions[8]
		{
			FormIDFOptions.TPlottingPositions.Cunnane, FormIDFOptions.TPlottingPositions.Gringorten, FormIDFOptions.TPlottingPositions.Blom, FormIDFOptions.TPlottingPositions.Weibull, FormIDFOptions.TPlottingPositions.Chegodayev, FormIDFOptions.TPlottingPositions.Hazen, FormIDFOptions.TPlottingPositions.Unknown, FormIDFOptions.TPlottingPositions.California
		};
		string[] array = new string[8]
		{
			Localizer2.GetLocalizedString("8918"), Localizer2.GetLocalizedString("4772"), Localizer2.GetLocalizedString("4771"), Localizer2.GetLocalizedString("4770"), Localizer2.GetLocalizedString("4769"), Localizer2.GetLocalizedString("4768"), Localizer2.GetLocalizedString("4767"), Localizer2.GetLocalizedString("4766")
		};
		for (int i = 0; i < positions.Length; i++)
		{
			int index = cmbPP.Items.Add(array[i]);
			this.cmbPP.Items[index].Tag = positions[i];
			if (positions[i] == this.formMain.ModelBridge.ExportOptions.PlottingPosition)
			{
				this.cmbPP.SelectedIndex = index;
			}
		}
		this.cmbPP.DropDownItems = positions.Length;
		if (this.cmbPP.SelectedIndex < 0)
		{
			this.cmbPP.SelectedIndex = 0;
		}
	}

	private void FormEventsAnalysis_Load(object sender, System.EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		this.BackColor = NUIManager.Palette.Control;

		AppHelpers.ResizeCheckAndRadioButtons(this);
		AppHelpers.ResizeCheckAndRadioButtons(this.pnlMain);
		// Keeps the button's right edge fixed and moves its left edge to one margin past optIDF.
		// For example, a right edge of 431, optIDF.Right of 140 and a margin of 8 give width 283
		// starting at x 148. The combo below gets the same treatment relative to optPP.
		int num = this.btnIdfFile.Right - LayoutHelpers.FormMargin - this.optIDF.Right;
		this.btnIdfFile.Location = new System.Drawing.Point(this.btnIdfFile.Right - num, this.btnIdfFile.Location.Y);
		this.btnIdfFile.Width = num;
		num = this.cmbPP.Right - this.optPP.Right - LayoutHelpers.FormMargin;
		this.cmbPP.Location = new System.Drawing.Point(this.cmbPP.Right - num, this.cmbPP.Location.Y);
		this.cmbPP.Width = num;
	}

	private void LoadSettings()
	{
		EventAnalysis2 settings = this.formMain.ModelBridge.ExportOptions;
		this.chkEventsAnalysis.Checked = settings.IsEnabled;
		this.txtEventFile.Text = settings.EventFilePath;
		this.optIDF.Checked = settings.UseIdf;
		this.optPP.Checked = !settings.UseIdf;
		this.txtIDF.Text = (this.btnIdfFile.Text = settings.IdfFilePath);
		this.btnIdfFile.Refresh();
		this.txtIntervals.Text = settings.IntervalsText;
	}

	/// <summary>
	/// Besides copying the values, this rebuilds the layer columns, clears the layers and refreshes
	/// the main form's attributes. Skipping it when nothing changed avoids that work.
	/// </summary>
	private void SaveSettings()
	{
		if (!this.settingsChanged)
		{
			return;
		}
		EventAnalysis2 settings = this.formMain.ModelBridge.ExportOptions;
		settings.IsEnabled = this.chkEventsAnalysis.Checked;
		settings.EventFilePath = this.txtEventFile.Text;
		settings.UseIdf = this.optIDF.Checked;
		// Read from the button, not from txtIDF, because the button holds the visible selection.
		settings.IdfFilePath = this.btnIdfFile.Text;
		settings.PlottingPosition = (FormIDFOptions.TPlottingPositions)this.cmbPP.Items[this.cmbPP.SelectedIndex].Tag;
		settings.IntervalsText = this.txtIntervals.Text;
		settings.AddColumnsToLayers();
		settings.ClearAllLayers();
		this.formMain.gclass1_0.method_115();
		this.formMain.RefreshAttributesAsync();
	}

	/// <summary>
	/// The report dialog runs only after the settings pass validation and are saved. reportCreated
	/// is a field and is read after Dispose.
	/// </summary>
	private void btnReport_Click(object sender, System.EventArgs e)
	{
		if (!this.ValidateAndSave())
		{
			return;
		}
		FormEAReport formEAReport = new FormEAReport();
		formEAReport.ShowDialog();
		formEAReport.Dispose();
		if (formEAReport.reportCreated)
		{
			this.ReportRequested = true;
			this.Close();
		}
	}

	private void btnOK_Click(object sender, System.EventArgs e)
	{
		if (!this.ValidateAndSave())
		{
			return;
		}
		this.Close();
	}

	/// <summary>
	/// Any exception during validation or saving is shown to the user and treated as failure, so
	/// the dialog stays open.
	/// </summary>
	private bool ValidateAndSave()
	{
		try
		{
			if (!this.ValidateInput())
			{
				return false;
			}
			this.SaveSettings();
			return true;
		}
		catch (System.Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
			return false;
		}
	}

	/// <summary>
	/// Every check is skipped while analysis is disabled, so it can be turned off without a valid
	/// event file. On the first failure, a message is shown, focus moves to the offending control
	/// and the method returns false.
	/// </summary>
	private bool ValidateInput()
	{
		if (this.chkEventsAnalysis.Checked)
		{
			if (string.IsNullOrEmpty(this.txtEventFile.Text))
			{
				FormMessage.ShowTextWithCaptionAndIcon(AppHelpers.FormatCaption(this.lblEventFile.Text), this.Text, MessageBoxIcon.Hand);
				this.txtEventFile.Focus();
				return false;
			}
			if (!System.IO.File.Exists(this.txtEventFile.Text))
			{
				FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4775") + "\r\n\r\n" + this.txtEventFile.Text, this.Text, MessageBoxIcon.Hand);
				this.txtEventFile.Focus();
				return false;
			}
			if (this.optIDF.Checked && string.IsNullOrEmpty(this.btnIdfFile.Text))
			{
				FormMessage.ShowTextWithCaptionAndIcon(AppHelpers.FormatTitle(this.optIDF.Text), this.Text, MessageBoxIcon.Hand);
				this.btnIdfFile.Focus();
				return false;
			}
			if (this.cmbPP.SelectedIndex < 0)
			{
				this.cmbPP.SelectedIndex = 0;
			}
			// The parsed result is discarded here; only a non-null message, which signals a parse
			// error, matters.
			EventAnalysis2.ParseIntervals(this.txtIntervals.Text, out string message);
			if (message != null)
			{
				FormMessage.ShowTextWithCaptionAndIcon(message, this.Text, MessageBoxIcon.Hand);
				this.txtIntervals.Focus();
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The button stays locked while the picker is open and is unlocked in finally even if the
	/// picker throws. The current name is passed in as the initial selection, and only an accepted
	/// choice changes the text and marks the settings dirty.
	/// </summary>
	private void btnIdfFile_Click(object sender, System.EventArgs e)
	{
		try
		{
			this.btnIdfFile.Locked = true;
			FormIDF formIDF = new FormIDF();
			formIDF.SetSelectOnOpen(true);
			formIDF.SetOkButtonText(Localizer2.GetLocalizedString("1285"));
			formIDF.selectedName = this.btnIdfFile.Text;
			formIDF.ShowDialog();
			if (formIDF.GetAccepted())
			{
				this.btnIdfFile.Text = formIDF.selectedName;
				this.btnIdfFile.Refresh();
				this.settingsChanged = true;
			}
			formIDF.Dispose();
		}
		catch (System.Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			this.btnIdfFile.Locked = false;
		}
	}

	private void optionsPopupCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		try
		{
			string arg;
			// Chinese joins the two caption parts without a space; other languages use one.
			if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
			{
				arg = Localizer2.GetLocalizedString("218") + Localizer2.GetLocalizedString("5104");
			}
			else
			{
				arg = Localizer2.GetLocalizedString("218") + " " + Localizer2.GetLocalizedString("5104");
			}
			FileDialogs.ShowOpenFileDialog(arg, this.txtEventFile, GigaChart.SectionLabelC(), this.formMain.locationPaths.GetPath(26), this, out string fileName, false);
		}
		catch (System.Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Positions and texts here are fixed starting values. setText replaces the texts, and Load and
	/// Shown adjust the IDF button, the combo and the link label.
	/// </summary>
	private void InitializeComponent()
	{
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
		this.pnlMain = new System.Windows.Forms.Panel();
		this.lblDefault = new NRichTextLabel();
		this.lblDurations = new Label();
		this.txtIntervals = new CaptionTextBox();
		this.cmbPP = new ComboBoxWithDefaultText();
		this.barIDF = new StyledToolbar();
		pageCommandOne = new NCommand();
		this.txtIDF = new CaptionTextBox();
		this.optPP = new NRadioButton();
		this.lblReturnPeriodMethod = new Label();
		this.barEventFile = new StyledToolbar();
		this.optionsPopupCommand = new NCommand();
		this.optIDF = new NRadioButton();
		this.lblEventFile = new Label();
		this.txtEventFile = new CaptionTextBox();
		this.chkEventsAnalysis = new NCheckBox();
		this.btnReport = new NButton();
		this.pnlMain.SuspendLayout();
		this.lblDefault.BeginInit();
		this.SuspendLayout();
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(419, 222);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 18;
		this.btnCancel.Text = "&Cancel";
		this.btnOK.Location = new System.Drawing.Point(338, 222);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 17;
		this.btnOK.Text = "&OK";
		this.pnlMain.Controls.Add(this.lblDefault);
		this.pnlMain.Controls.Add(this.lblDurations);
		this.pnlMain.Controls.Add(this.txtIntervals);
		this.pnlMain.Controls.Add(this.cmbPP);
		this.pnlMain.Controls.Add(this.barIDF);
		this.pnlMain.Controls.Add(this.txtIDF);
		this.pnlMain.Controls.Add(this.optPP);
		this.pnlMain.Controls.Add(this.lblReturnPeriodMethod);
		this.pnlMain.Controls.Add(this.barEventFile);
		this.pnlMain.Controls.Add(this.optIDF);
		this.pnlMain.Controls.Add(this.lblEventFile);
		this.pnlMain.Controls.Add(this.txtEventFile);
		this.pnlMain.Location = new System.Drawing.Point(17, 45);
		this.pnlMain.Name = "pnlMain";
		this.pnlMain.Size = new System.Drawing.Size(475, 171);
		this.pnlMain.TabIndex = 2;
		this.lblDefault.Location = new System.Drawing.Point(393, 125);
		this.lblDefault.Name = "lblDefault";
		this.lblDefault.Size = new System.Drawing.Size(38, 13);
		this.lblDefault.TabIndex = 46;
		this.lblDefault.Text = "Event ";
		this.lblDurations.AutoSize = true;
		this.lblDurations.Location = new System.Drawing.Point(76, 125);
		this.lblDurations.Name = "lblDurations";
		this.lblDurations.Size = new System.Drawing.Size(38, 13);
		this.lblDurations.TabIndex = 43;
		this.lblDurations.Text = "Event ";
		this.txtIntervals.Caption = null;
		this.txtIntervals.SetPasteFilterEnabled(false);
		this.txtIntervals.Location = new System.Drawing.Point(79, 143);
		this.txtIntervals.Name = "txtIntervals";
		this.txtIntervals.Size = new System.Drawing.Size(352, 18);
		this.txtIntervals.TabIndex = 42;
		this.cmbPP.DefaultText = null;
		this.cmbPP.ListProperties.CheckBoxDataMember = "";
		this.cmbPP.ListProperties.DataSource = null;
		this.cmbPP.ListProperties.DisplayMember = "";
		this.cmbPP.Location = new System.Drawing.Point(176, 96);
		this.cmbPP.Name = "cmbPP";
		this.cmbPP.Size = new System.Drawing.Size(255, 21);
		this.cmbPP.TabIndex = 39;
		this.barIDF.BackgroundType = (BackgroundType)2;
		this.barIDF.Commands.AddRange(new NCommand[1] { this.pageCommandOne });
		this.barIDF.HasGripper = false;
		this.barIDF.Location = new System.Drawing.Point(435, 65);
		this.barIDF.Name = "barIDF";
		this.barIDF.Size = new System.Drawing.Size(26, 26);
		this.barIDF.Tag = "";
		this.pageCommandOne.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
		this.txtIDF.Caption = null;
		this.txtIDF.SetPasteFilterEnabled(false);
		this.txtIDF.Location = new System.Drawing.Point(132, 66);
		this.txtIDF.Name = "txtIDF";
		this.txtIDF.Size = new System.Drawing.Size(299, 21);
		this.txtIDF.TabIndex = 6;
		this.optPP.ButtonProperties.BorderOffset = 2;
		this.optPP.Location = new System.Drawing.Point(58, 98);
		this.optPP.Name = "optPP";
		this.optPP.Size = new System.Drawing.Size(305, 17);
		this.optPP.TabIndex = 7;
		this.optPP.Text = "Ploting position";
		this.lblReturnPeriodMethod.AutoSize = true;
		this.lblReturnPeriodMethod.Location = new System.Drawing.Point(18, 45);
		this.lblReturnPeriodMethod.Name = "lblReturnPeriodMethod";
		this.lblReturnPeriodMethod.Size = new System.Drawing.Size(74, 13);
		this.lblReturnPeriodMethod.TabIndex = 28;
		this.lblReturnPeriodMethod.Text = "Return period:";
		this.barEventFile.BackgroundType = (BackgroundType)2;
		this.barEventFile.Commands.AddRange(new NCommand[1] { this.optionsPopupCommand });
		this.barEventFile.HasGripper = false;
		this.barEventFile.Location = new System.Drawing.Point(435, 12);
		this.barEventFile.Name = "barEventFile";
		this.barEventFile.Size = new System.Drawing.Size(26, 26);
		this.barEventFile.Tag = "";
		this.optionsPopupCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
		this.optIDF.ButtonProperties.BorderOffset = 2;
		this.optIDF.Location = new System.Drawing.Point(58, 69);
		this.optIDF.Name = "optIDF";
		this.optIDF.Size = new System.Drawing.Size(305, 17);
		this.optIDF.TabIndex = 5;
		this.optIDF.Text = "IDF file";
		this.lblEventFile.AutoSize = true;
		this.lblEventFile.Location = new System.Drawing.Point(18, 1);
		this.lblEventFile.Name = "lblEventFile";
		this.lblEventFile.Size = new System.Drawing.Size(54, 13);
		this.lblEventFile.TabIndex = 27;
		this.lblEventFile.Text = "Event file:";
		this.txtEventFile.Caption = null;
		this.txtEventFile.SetPasteFilterEnabled(false);
		this.txtEventFile.Location = new System.Drawing.Point(21, 17);
		this.txtEventFile.Name = "txtEventFile";
		this.txtEventFile.Size = new System.Drawing.Size(410, 18);
		this.txtEventFile.TabIndex = 3;
		this.chkEventsAnalysis.ButtonProperties.BorderOffset = 2;
		this.chkEventsAnalysis.Location = new System.Drawing.Point(36, 22);
		this.chkEventsAnalysis.Name = "chkEventsAnalysis";
		this.chkEventsAnalysis.Size = new System.Drawing.Size(329, 17);
		this.chkEventsAnalysis.TabIndex = 1;
		this.chkEventsAnalysis.Text = "Enable events analysis";
		this.btnReport.Location = new System.Drawing.Point(37, 222);
		this.btnReport.Name = "btnReport";
		this.btnReport.Size = new System.Drawing.Size(95, 23);
		this.btnReport.TabIndex = 19;
		this.btnReport.Text = "Report";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(505, 257);
		base.Controls.Add(this.btnReport);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.btnOK);
		base.Controls.Add(this.pnlMain);
		base.Controls.Add(this.chkEventsAnalysis);
		base.Name = "FormEventsAnalysis";
		this.Text = "FormEventsAnalysis";
		this.pnlMain.ResumeLayout(false);
		this.pnlMain.PerformLayout();
		this.lblDefault.EndInit();
		this.ResumeLayout(false);
	}
}
