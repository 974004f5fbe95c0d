/*
 * Dialog that chooses a rainfall time series, a rain format and a unit system for the
 * RainGridBuilder singleton, and enables that builder on Create. Load fills the time-series list
 * from the keys of the project's list 22 and the other two lists from FieldCatalog, then selects
 * the values the builder already holds. Create and Cancel both write the three choices back to the
 * builder. Only Create sets IsEnabled, and only after a time series has been selected.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;
using PCSWMM;

public class FormRainOnGrid : HelpAwareForm
{
    #region Properties

    #endregion

    #region Variables

    FormMain formMain;
    private System.ComponentModel.IContainer components;
    private ComboBoxWithDefaultText cmbTS;
    private System.Windows.Forms.Label lblTs;
    private NButton btnCreate;
    private NButton btnCancel;
    private Label lblTitle;
    private Label lblNotes;
    private Label lblRainFormat;
    private ComboBoxWithDefaultText cmbRainFormat;
    private ComboBoxWithDefaultText cmbRainUnits;
    private Label lblRainUnits;
    private StyledToolbar barTimeseries;
    private NCommand optionsPopupCommand;
    #endregion

    #region Event Handlers

    // ******************************************************************************************
    public FormRainOnGrid()
    {
        // Help topic number for this dialog, set before the controls are built.
        HelpTopic = 269;
        InitializeComponent();
        formMain = AppContext.MainForm;
        this.Owner = formMain;
        // Registers Create and Cancel with the dialog helper, with a callback that applies the
        // main form's button theme.
        AppHelpers.ConfigureDialog(this, btnCreate, btnCancel, delegate(System.Windows.Forms.Form form)
        {
            FormMain.ApplyButtonTheme(form);
        });

        setText();
        attachEventHandlers();
    }

    #endregion

    // ******************************************************************************************
    // ******************************************************************************************
    // ******************************************************************************************
    #region Language

    // ******************************************************************************************
    protected override void setText()
    {
        // The caption and the title label use the same localized string.
        Text = Localizer2.GetLocalizedString("10879");
        lblTitle.Text = Localizer2.GetLocalizedString("10879");
        lblNotes.Text = Localizer2.GetLocalizedString("10880");
        lblTs.Text = Localizer2.GetLocalizedString("9668") + AppConstants.ColonSeparator();
        lblRainFormat.Text = AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("4270")) + AppConstants.ColonSeparator();
        lblRainUnits.Text = AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("4273")) + AppConstants.ColonSeparator();
        btnCreate.Text = Localizer2.GetLocalizedString("598");
        btnCancel.Text = Localizer2.GetLocalizedString("3");
        optionsPopupCommand.Properties.TooltipHeading = false;
        optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("3774");
    }

    #endregion

    // ******************************************************************************************
    // ******************************************************************************************
    // ******************************************************************************************
    #region Methods

    // ******************************************************************************************
    protected override void attachEventHandlers()
    {
        this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
        this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
        this.Load += new System.EventHandler(this.FormRainOnGrid_Load);
        optionsPopupCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.optionsPopupCommand_Click);
    }
    // ******************************************************************************************
    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        // Hands editing to FormInflows.EditTimeseries, with cmbTS as the target list.
        FormInflows.EditTimeseries(cmbTS, null);
    }
    // ******************************************************************************************
    private void FormRainOnGrid_Load(object sender, EventArgs e)
    {
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;

        AppHelpers.ResizeCheckAndRadioButtons(this);
        LoadItems();
    }
    // ******************************************************************************************
    private void btnCreate_Click(object sender, EventArgs e)
    {
        // No time series selected: warn, focus the list and return without saving or enabling the
        // builder.
        if (cmbTS.SelectedIndex < 0)
        {
            FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4855"), this.Text, MessageBoxIcon.Hand);
            cmbTS.Focus();
            return;
        }
        // Saved before IsEnabled is set, so the builder already holds the chosen id, format and
        // units when it is enabled.
        SaveSettings();
        RainGridBuilder.GetInstance().IsEnabled = true;
        this.Close();
    }

    // ******************************************************************************************
    private void btnCancel_Click(object sender, EventArgs e)
    {
        // Cancel also writes the current choices to the builder but leaves IsEnabled unchanged.
        // Closing the window any other way saves nothing, because only these two buttons call
        // SaveSettings.
        SaveSettings();
        this.Close();
    }

    // ******************************************************************************************
    private void SaveSettings()
    {
        // The time series is stored by its text, and format and units by list position; a list
        // with nothing selected stores -1.
        RainGridBuilder.GetInstance().RainTimeseriesId = cmbTS.Text;
        RainGridBuilder.GetInstance().ConversionMode = cmbRainFormat.SelectedIndex;
        RainGridBuilder.GetInstance().UnitSystem = cmbRainUnits.SelectedIndex;
    }

    // ******************************************************************************************
    private void LoadItems()
    {
        // Each list is cleared before it is filled, so repeated loads do not duplicate items.
        cmbTS.Items.Clear();
        // Each key of project list 22 becomes one entry, in the order the keys are enumerated.
        foreach (string item in formMain.GetProject().Lists[22].Keys)
        {
            cmbTS.Items.Add(item);
        }

        cmbRainFormat.Items.Clear();
        cmbRainFormat.Items.AddRange(FieldCatalog.GetRainFormatChoices());

        cmbRainUnits.Items.Clear();
        cmbRainUnits.Items.AddRange(FieldCatalog.GetRainUnitChoices());

        // Selection runs only after all three lists are filled, because the stored id and indexes
        // refer to these items.
        cmbTS.SelectMatchingItem(RainGridBuilder.GetInstance().RainTimeseriesId);
        cmbRainFormat.SelectedIndex = RainGridBuilder.GetInstance().ConversionMode;
        cmbRainUnits.SelectedIndex = RainGridBuilder.GetInstance().UnitSystem;

    }

    #endregion

    // ******************************************************************************************
    // ******************************************************************************************
    // ******************************************************************************************
    #region Controls Code

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. setText replaces the placeholder label and button texts.
    /// </summary>
    private void InitializeComponent()
    {
        this.cmbTS = new ComboBoxWithDefaultText();
        this.lblTs = new System.Windows.Forms.Label();
        this.btnCreate = new Nevron.UI.WinForm.Controls.NButton();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.lblTitle = new System.Windows.Forms.Label();
        this.lblNotes = new System.Windows.Forms.Label();
        this.lblRainFormat = new System.Windows.Forms.Label();
        this.cmbRainFormat = new ComboBoxWithDefaultText();
        this.cmbRainUnits = new ComboBoxWithDefaultText();
        this.lblRainUnits = new System.Windows.Forms.Label();
        this.barTimeseries = new StyledToolbar();
        this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.SuspendLayout();
        // 
        // cmbTS
        // 
        this.cmbTS.DefaultText = null;
        this.cmbTS.Location = new System.Drawing.Point(28, 93);
        this.cmbTS.Name = "cmbTS";
        this.cmbTS.Size = new System.Drawing.Size(328, 20);
        this.cmbTS.TabIndex = 1;
        // 
        // lblTs
        // 
        this.lblTs.AutoSize = true;
        this.lblTs.Location = new System.Drawing.Point(25, 77);
        this.lblTs.Name = "lblTs";
        this.lblTs.Size = new System.Drawing.Size(149, 13);
        this.lblTs.TabIndex = 89;
        this.lblTs.Text = "Rainfall time series in intensity:";
        // 
        // btnCreate
        // 
        this.btnCreate.Location = new System.Drawing.Point(244, 244);
        this.btnCreate.Name = "btnCreate";
        this.btnCreate.Size = new System.Drawing.Size(75, 23);
        this.btnCreate.TabIndex = 8;
        this.btnCreate.Text = "Create";
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(325, 244);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 9;
        this.btnCancel.Text = "&Cancel";
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblTitle.Location = new System.Drawing.Point(25, 19);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(77, 13);
        this.lblTitle.TabIndex = 88;
        this.lblTitle.Text = "place holder";
        // 
        // lblNotes
        // 
        this.lblNotes.AutoSize = true;
        this.lblNotes.Location = new System.Drawing.Point(25, 39);
        this.lblNotes.Name = "lblNotes";
        this.lblNotes.Size = new System.Drawing.Size(65, 13);
        this.lblNotes.TabIndex = 87;
        this.lblNotes.Text = "place holder";
        // 
        // lblRainFormat
        // 
        this.lblRainFormat.AutoSize = true;
        this.lblRainFormat.Location = new System.Drawing.Point(25, 133);
        this.lblRainFormat.Name = "lblRainFormat";
        this.lblRainFormat.Size = new System.Drawing.Size(64, 13);
        this.lblRainFormat.TabIndex = 92;
        this.lblRainFormat.Text = "Rain format:";
        // 
        // cmbRainFormat
        // 
        this.cmbRainFormat.DefaultText = null;
        this.cmbRainFormat.Location = new System.Drawing.Point(28, 149);
        this.cmbRainFormat.Name = "cmbRainFormat";
        this.cmbRainFormat.Size = new System.Drawing.Size(175, 20);
        this.cmbRainFormat.TabIndex = 2;
        // 
        // cmbRainUnits
        // 
        this.cmbRainUnits.DefaultText = null;
        this.cmbRainUnits.Location = new System.Drawing.Point(28, 203);
        this.cmbRainUnits.Name = "cmbRainUnits";
        this.cmbRainUnits.Size = new System.Drawing.Size(90, 20);
        this.cmbRainUnits.TabIndex = 3;
        // 
        // lblRainUnits
        // 
        this.lblRainUnits.AutoSize = true;
        this.lblRainUnits.Location = new System.Drawing.Point(25, 187);
        this.lblRainUnits.Name = "lblRainUnits";
        this.lblRainUnits.Size = new System.Drawing.Size(64, 13);
        this.lblRainUnits.TabIndex = 94;
        this.lblRainUnits.Text = "Rain format:";
        // 
        // barTimeseries
        // 
        this.barTimeseries.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Office2010_Backstage_Tabs;
        this.barTimeseries.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
        this.optionsPopupCommand});
        this.barTimeseries.HasGripper = false;
        this.barTimeseries.Location = new System.Drawing.Point(362, 90);
        this.barTimeseries.Name = "barTimeseries";
        this.barTimeseries.Size = new System.Drawing.Size(26, 26);
        this.barTimeseries.Tag = "";
        // 
        // optionsPopupCommand
        // 
        this.optionsPopupCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.edit16;
        // 
        // FormRainOnGrid
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(412, 279);
        this.Controls.Add(this.barTimeseries);
        this.Controls.Add(this.cmbRainUnits);
        this.Controls.Add(this.lblRainUnits);
        this.Controls.Add(this.cmbRainFormat);
        this.Controls.Add(this.lblRainFormat);
        this.Controls.Add(this.cmbTS);
        this.Controls.Add(this.lblTs);
        this.Controls.Add(this.btnCreate);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.lblTitle);
        this.Controls.Add(this.lblNotes);
        this.Name = "FormRainOnGrid";
        this.Text = "FormRainGrid";
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    #endregion
}
