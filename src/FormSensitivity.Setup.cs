/*
 * Sets up the sensitivity form's controls, commands and background workers when it loads, runs
 * startup checks and restores saved state when it is first shown, and writes settings and saved
 * verification entries back when it closes. Load copies stored option values into command check
 * states, and FormSensitivity_FormClosing writes the same command states back, so the two must be
 * changed together when a toggle is added. Shown checks the analysis folder and fills the
 * attribute tree. It then picks a panel layout from enum10_0 and, if the user agrees, reloads
 * earlier runs and reads the Verifications section of the analysis log file into savedEntries.
 * When tuning was cancelled, closing rewrites that section from savedEntries, using the same path
 * built from AnalysisFolder and LogFileName.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public partial class FormSensitivity : Form
{
    /// <summary>
    /// Runs once when the form loads and wires most runtime state: palette, tabs, event handlers,
    /// commands, toolbars and the saved-locations combo box. The whole body is one try block, so
    /// the first exception skips every step after it and is only written to the console, and the
    /// form still opens partly set up. Several later steps depend on earlier ones, so reorder with
    /// care.
    /// </summary>
    private void FormSensitivity_Load(object sender, EventArgs e)
    {
        try
        {
            // Palette colours are read right after the palette is applied to the form, so the form
            // background and both trees match it.
            NUIManager.ApplyPalette(this);
            this.BackColor = NUIManager.Palette.Control;
            this.lstAttributes.ForeColor = NUIManager.Palette.ControlText;
            this.tvwProject.ForeColor = NUIManager.Palette.ControlText;
            this.tvwProject.ImageList = GigaChart.CreateTreeImageList();
            // Next stays disabled until CheckSavedAttributes finds a saved attribute or earlier
            // runs are reloaded in Shown.
            this.btnNext.Enabled = false;
            // This creates mainTabPage, which is added as the last page a few lines below, so it
            // must run before that.
            this.CreateGradientTab();
            // Whatever tab pages control4_0 held are dropped and replaced by five pages in a fixed
            // order, with the gradient page last.
            this.control4_0.TabPages.Clear();
            this.control4_0.TabPages.Add(this.ntpTuning);
            this.control4_0.TabPages.Add(this.ntpObjFn);
            this.control4_0.TabPages.Add(this.ntpErrFn);
            this.control4_0.TabPages.Add(this.ntpEvents);
            this.control4_0.TabPages.Add(this.mainTabPage);
            // The events manager is attached to the main form and this form first. It then
            // refreshes its palette and shares state with the main graph's events manager before
            // its group list is rebuilt.
            this.eventsManager.AttachSensitivityForm(this.MainForm, this);
            this.eventsManager.RefreshPalette();
            this.eventsManager.ShareStateWith(this.MainForm.Graph.EventsManager);
            this.eventsManager.RebuildGroupList();
            this.control4_0.SelectedTabChanged += new EventHandler(this.tabControl_SelectedTabChanged);
            this.tvwProject.AfterCollapse += new TreeViewEventHandler(this.tvwProject_AfterCollapse);
            this.tvwProject.AfterExpand += new TreeViewEventHandler(this.tvwProject_AfterExpand);
            this.tvwProject.AfterSelect += new TreeViewEventHandler(this.tvwProject_AfterSelect);
            this.tvwProject.KeyUp += new KeyEventHandler(this.tvwProject_KeyUp);
            this.SaveFlags();
            // gclass69_0 gets a new GraphStyleSet whose styles and font size are taken from the
            // main form's graph set.
            this.gclass69_0 = new GraphStyleSet();
            this.gclass69_0.GraphStyles = this.MainForm.Graph.gclass69_0.GraphStyles;
            this.gclass69_0.Properties.FontSize = this.MainForm.Graph.gclass69_0.Properties.FontSize;
            this.objFn.AttachToSensitivity(this.MainForm, this);
            this.errFn.BindForms(this.MainForm, this, false);
            // The progress bar is configured now but kept hidden, with its text drawn on the bar.
            this.barProgress.Palette.BlendStyle = (BlendStyle)3;
            this.barProgress.Properties.Style = (Nevron.UI.WinForm.Controls.ProgressBarStyle)1;
            this.barProgress.Visible = false;
            this.barProgress.Properties.ShowText = true;
            this.barProgress.Properties.Text = Localizer2.GetLocalizedString("4525");
            // Two BackgroundWorker instances are wired: calibrationWorker to the calibration
            // handlers and tuningWorker to the objFn handlers.
            this.calibrationWorker.DoWork += new DoWorkEventHandler(this.calibrationWorker_DoWork);
            this.calibrationWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.calibrationWorker_RunWorkerCompleted);
            this.tuningWorker.DoWork += new DoWorkEventHandler(this.objFnWorker_DoWork);
            this.tuningWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.objFnWorker_RunWorkerCompleted);
            this.FilterTreeCommand.Checked = AllowCancel;
            this.FilterTreeCommand.Click += new CommandEventHandler(this.FilterTreeCommand_Click);
            this.BackStepCommand.Checked = RedrawOnChange;
            this.BackStepCommand.Click += new CommandEventHandler(this.BackStepCommand_Click);
            // ReportCommand and the events manager's ShowChartCommand both start from the main
            // graph's HasEvents flag.
            this.ReportCommand.Checked = this.MainForm.Graph.HasEvents;
            this.eventsManager.ShowChartCommand.Checked = this.MainForm.Graph.HasEvents;
            this.ReportCommand.Click += new CommandEventHandler(this.ReportCommand_Click);
            this.RetryCommand.Checked = backupObservedFlag;
            this.RetryCommand.Click += new CommandEventHandler(this.RetryCommand_Click);
            this.MoveDownCommand.Click += new CommandEventHandler(this.MoveDownCommand_Click);
            this.PauseCommand.Properties.Text = Localizer2.GetLocalizedString("6251");
            this.PauseCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6252");
            this.PauseCommand.Click += new CommandEventHandler(this.PauseCommand_Click);
            // HelpLinkCommand, ApplyCommand and CloseCommand must exist before RebuildOptionsBar
            // runs, because it adds them to barOptions.
            this.HelpLinkCommand = new NCommand();
            this.HelpLinkCommand.Properties.Text = Localizer2.GetLocalizedString("6253");
            this.HelpLinkCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6254");
            this.HelpLinkCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.input24;
            this.HelpLinkCommand.Click += new CommandEventHandler(this.HelpLinkCommand_Click);
            this.ApplyCommand = new NCommand();
            this.ApplyCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.undo24;
            this.ApplyCommand.Properties.Text = Localizer2.GetLocalizedString("5854");
            this.ApplyCommand.Click += new CommandEventHandler(this.ApplyCommand_Click);
            // BeginGroup starts a new visual group in the bar at this command.
            this.ApplyCommand.Properties.BeginGroup = true;
            this.CloseCommand = new NCommand();
            this.CloseCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.redo24;
            this.CloseCommand.Properties.Text = Localizer2.GetLocalizedString("6255");
            this.CloseCommand.Click += new CommandEventHandler(this.CloseCommand_Click);
            this.GraphCommand.Properties.BeginGroup = true;
            // Refills barOptions with its sixteen fixed commands. Commands added to barOptions
            // later in this method, the four option toggles, come after them and are not reached
            // by RebuildOptionsBar's shadow loop.
            this.RebuildOptionsBar();
            this.InitializeGraphCommands();
            // FilterCommand becomes a drop-down holding three layout commands. Each keeps one
            // image in ImageInfo and a second image resource in Properties.Tag, and Shown triggers
            // one of the three through enum10_0.
            this.FilterCommand.Commands.Clear();
            this.FilterCommand.Properties.DropDownBehavior = (DropDownBehavior)1;
            this.FilterCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6256");
            this.NewCommand = new NCommand();
            this.NewCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.onePanel16;
            this.NewCommand.Properties.Tag = PCSWMM.Properties.Resources.onePanel24;
            this.NewCommand.Properties.Text = Localizer2.GetLocalizedString("5851");
            this.NewCommand.Click += new CommandEventHandler(this.NewCommand_Click);
            this.FilterCommand.Commands.Add(this.NewCommand);
            this.ConfirmCommand = new NCommand();
            this.ConfirmCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.twoPanel16;
            this.ConfirmCommand.Properties.Tag = PCSWMM.Properties.Resources.twoPanel24;
            this.ConfirmCommand.Properties.Text = Localizer2.GetLocalizedString("5852");
            this.ConfirmCommand.Click += new CommandEventHandler(this.ConfirmCommand_Click);
            this.FilterCommand.Commands.Add(this.ConfirmCommand);
            this.DetailsCommand = new NCommand();
            this.DetailsCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.fourPanel16;
            this.DetailsCommand.Properties.Tag = PCSWMM.Properties.Resources.fourPanel24;
            this.DetailsCommand.Properties.Text = Localizer2.GetLocalizedString("5853");
            this.DetailsCommand.Click += new CommandEventHandler(this.DetailsCommand_Click);
            this.FilterCommand.Commands.Add(this.DetailsCommand);
            this.FormClosing += new FormClosingEventHandler(this.FormSensitivity_FormClosing);
            // Four option toggles follow the same pattern: a checked state from a stored value,
            // text from a static helper on this class, and a tooltip that repeats the command text
            // in bold, adds two line breaks and then a localized body. TooltipHeading is off
            // because the heading is built into the tooltip text, and FormSensitivity_FormClosing
            // writes each checked state back.
            this.AddCommand = new NCommand();
            this.AddCommand.Checked = UseDefaultTuning;
            this.AddCommand.Properties.Text = FormSensitivity.GetSrtcPath();
            this.AddCommand.Properties.Style = (CommandStyle)3;
            this.AddCommand.Properties.BeginGroup = true;
            this.AddCommand.Properties.TooltipHeading = false;
            this.AddCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.AddCommand.Properties.Text) + Localizer2.GetLocalizedString("6257");
            this.AddCommand.Click += new CommandEventHandler(this.AddCommand_Click);
            this.barOptions.Commands.Add(this.AddCommand);
            this.RemoveCommand = new NCommand();
            this.RemoveCommand.Checked = UseDefaultObjective;
            this.RemoveCommand.Properties.Text = FormSensitivity.GetExtension();
            this.RemoveCommand.Properties.Style = (CommandStyle)3;
            this.RemoveCommand.Properties.TooltipHeading = false;
            this.RemoveCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.RemoveCommand.Properties.Text) + Localizer2.GetLocalizedString("6258");
            this.RemoveCommand.Click += new CommandEventHandler(this.RemoveCommand_Click);
            this.barOptions.Commands.Add(this.RemoveCommand);
            this.EditCommand = new NCommand();
            this.EditCommand.Checked = UseDefaultErrors;
            // EditCommand starts disabled; nothing in this method enables it.
            this.EditCommand.Enabled = false;
            this.EditCommand.Properties.Text = FormSensitivity.GetHeaderText();
            this.EditCommand.Properties.Style = (CommandStyle)3;
            this.EditCommand.Properties.TooltipHeading = false;
            this.EditCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.EditCommand.Properties.Text) + Localizer2.GetLocalizedString("6259");
            this.EditCommand.Click += new CommandEventHandler(this.EditCommand_Click);
            this.barOptions.Commands.Add(this.EditCommand);
            this.SaveCommand = new NCommand();
            this.SaveCommand.Checked = UseDefaultEvents;
            this.SaveCommand.Properties.Text = FormSensitivity.GetDataFolder();
            this.SaveCommand.Properties.Style = (CommandStyle)3;
            this.SaveCommand.Properties.TooltipHeading = false;
            this.SaveCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.SaveCommand.Properties.Text) + Localizer2.GetLocalizedString("6260");
            this.SaveCommand.Click += new CommandEventHandler(this.SaveCommand_Click);
            this.barOptions.Commands.Add(this.SaveCommand);
            // LoadCommand only holds a submenu of five toggles and has no click handler of its
            // own. All five toggles share ToggleOptionCommand_Click, so that handler learns which
            // toggle was clicked only from its sender.
            this.LoadCommand = new NCommand();
            this.LoadCommand.Properties.MenuOptions.Shadow = false;
            this.LoadCommand.Properties.Text = Localizer2.GetLocalizedString("5199");
            this.ResetCommand = new NCommand();
            this.ResetCommand.Properties.Text = Localizer2.GetLocalizedString("5200");
            this.ResetCommand.Click += new CommandEventHandler(this.ToggleOptionCommand_Click);
            this.LoadCommand.Commands.Add(this.ResetCommand);
            this.RunCommand2 = new NCommand();
            this.RunCommand2.Properties.Text = Localizer2.GetLocalizedString("5201");
            this.RunCommand2.Click += new CommandEventHandler(this.ToggleOptionCommand_Click);
            this.LoadCommand.Commands.Add(this.RunCommand2);
            this.StopCommand = new NCommand();
            this.StopCommand.Properties.Text = Localizer2.GetLocalizedString("5202");
            this.StopCommand.Click += new CommandEventHandler(this.ToggleOptionCommand_Click);
            this.LoadCommand.Commands.Add(this.StopCommand);
            this.ExportCommand = new NCommand();
            this.ExportCommand.Properties.Text = Localizer2.GetLocalizedString("5203");
            this.LoadCommand.Commands.Add(this.ExportCommand);
            this.ExportCommand.Click += new CommandEventHandler(this.ToggleOptionCommand_Click);
            this.ImportCommand = new NCommand();
            this.ImportCommand.Properties.Text = Localizer2.GetLocalizedString("5204");
            this.LoadCommand.Commands.Add(this.ImportCommand);
            this.ImportCommand.Click += new CommandEventHandler(this.ToggleOptionCommand_Click);
            // MenuCommand's items are replaced with six commands, with LoadCommand among them as a
            // nested submenu.
            this.MenuCommand.Commands.Clear();
            this.MenuCommand.Properties.MenuOptions.Shadow = false;
            this.MenuCommand.Commands.AddRange(new NCommand[]
            {
                this.MoveDownCommand,
                this.BackStepCommand,
                this.LoadCommand,
                this.FilterTreeCommand,
                this.RetryCommand,
                this.ReportCommand
            });
            // These check states are set after the menu is built. They match one for one the
            // values FormSensitivity_FormClosing writes back, so each toggle's state round-trips
            // through close and load.
            this.BackStepCommand.Checked = IsUnitsMetric;
            this.FilterTreeCommand.Checked = AllowCancel;
            this.RetryCommand.Checked = IsEventSelected;
            this.ResetCommand.Checked = IsCalibrationMode;
            this.RunCommand2.Checked = IsDirty;
            this.StopCommand.Checked = IsBusy;
            this.ExportCommand.Checked = ShowWarnings;
            this.ImportCommand.Checked = IsOptimizing;
            // The combo box keeps a fixed pixel location while its size goes through
            // AppHelpers.ScaleDimensions. Its list is sorted, and its selection handler is wired
            // before it joins spltMain.Panel2.
            this.cmbSavedLocations = new ComboBoxWithDefaultText();
            this.cmbSavedLocations.ListProperties.ColumnOnLeft = false;
            this.cmbSavedLocations.ListProperties.Sorted = true;
            this.cmbSavedLocations.Location = new Point(406, 0);
            this.cmbSavedLocations.Name = "cmbSavedLocations";
            this.cmbSavedLocations.Size = AppHelpers.ScaleDimensions(300, 22);
            this.cmbSavedLocations.TabStop = false;
            this.cmbSavedLocations.SelectedIndexChanged += new EventHandler(this.cmbSavedLocations_SelectedIndexChanged);
            this.spltMain.Panel2.Controls.Add(this.cmbSavedLocations);
            // With Dock set to None, barCommands keeps its own position instead of filling an edge
            // of its container.
            this.barCommands.Dock = DockStyle.None;
            this.barCommands.ImageTextRelation = (ImageTextRelation)2;
            this.AddCommand2.Properties.TooltipHeading = false;
            // Unlike the option toggles, this tooltip takes its bold heading from a localized
            // string rather than from the command text.
            this.AddCommand2.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("6261")) + Localizer2.GetLocalizedString("6262");
            this.AddCommand2.Click += new CommandEventHandler(this.AddCommand2_Click);
            this.AddItemCommand.Properties.Text = Localizer2.GetLocalizedString("244");
            this.AddItemCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.remove16;
            this.AddItemCommand.Click += new CommandEventHandler(this.DeleteCommand_Click);
            // The combo box is brought forward first and barCommands second, so barCommands ends
            // up on top where the two overlap.
            this.cmbSavedLocations.BringToFront();
            this.barCommands.BringToFront();
            this.BuildMenu();
            // The map is created only when still null, so an existing map keeps its entries. Keys
            // compare case-insensitively with the invariant culture, so "A,b" and "a,B" are the
            // same key, and CheckSavedAttributes in Shown needs the map to be non-null.
            if (attributeIndexByName == null)
            {
                attributeIndexByName = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            }
            this.chkObservedOnly.Checked = IsLoadingSettings;
            this.GraphCommand.Checked = true;
            this.LoadCommandImages();
        }
        catch (Exception ex)
        {
            // The exception is only written to the console; no message reaches the user.
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// For Chinese, one localized string is returned unchanged. Every other language gets a
    /// different string passed through AppHelpers.TitleCaseWords.
    /// </summary>
    internal static string GetLocalizedCaption()
    {
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            return Localizer2.GetLocalizedString("4733");
        }
        return AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("4337"));
    }

    /// <summary>
    /// Sets the visible text of labels, tabs and commands from localized strings. MoveDownCommand
    /// gets the same string as MoveUpCommand with an ellipsis appended, and MinCommand's text comes
    /// from GetLocalizedCaption.
    /// </summary>
    private void ApplyLocalizedText()
    {
        this.lblTitle.Text = Localizer2.GetLocalizedString("6228");
        this.btnNext.Text = Localizer2.GetLocalizedName("312");
        this.btnCancel.Text = Localizer2.GetLocalizedString("32");
        this.ntpTuning.Text = Localizer2.GetLocalizedString("6229");
        this.ntpObjFn.Text = Localizer2.GetLocalizedString("5117");
        this.ntpErrFn.Text = Localizer2.GetLocalizedString("182");
        this.ntpEvents.Text = Localizer2.GetLocalizedString("5104");
        this.lblParas.Text = Localizer2.GetLocalizedString("6233");
        this.chkObservedOnly.Text = Localizer2.GetLocalizedString("6234");
        this.Text = Localizer2.GetLocalizedString("6235");
        this.lblNotes.Text = Localizer2.GetLocalizedString("6236");
        this.MinCommand.Properties.Text = FormSensitivity.GetLocalizedCaption();
        this.MenuCommand.Properties.Text = Localizer2.GetLocalizedString("1619");
        this.MoveDownCommand.Properties.Text = Localizer2.GetLocalizedString("6249") + "...";
        this.BackStepCommand.Properties.Text = Localizer2.GetLocalizedString("4698");
        this.FilterTreeCommand.Properties.Text = Localizer2.GetLocalizedString("6231");
        this.RetryCommand.Properties.Text = Localizer2.GetLocalizedString("6232");
        this.ReportCommand.Properties.Text = Localizer2.GetLocalizedString("4756");
        this.MaxCommand.Properties.Text = Localizer2.GetLocalizedString("5305");
        this.MeanCommand.Properties.Text = Localizer2.GetLocalizedString("4734");
        this.TotalCommand.Properties.Text = Localizer2.GetLocalizedString("4735");
        this.lblRealization.Text = Localizer2.GetLocalizedString("9963");
        this.MenuCommand.Properties.Text = Localizer2.GetLocalizedString("1619");
        this.MenuCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6237");
        this.ApplyCommand2.Properties.Text = Localizer2.GetLocalizedString("6238");
        this.CopyCommand2.Properties.Text = Localizer2.GetLocalizedString("451");
        this.CopyCommand2.Properties.TooltipText = Localizer2.GetLocalizedString("6239");
        this.RunCommand.Properties.Text = Localizer2.GetLocalizedString("6240");
        this.RunCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6241");
        this.ApplyAllCommand.Properties.Text = Localizer2.GetLocalizedString("1163");
        this.ApplyAllCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6242");
        this.FullExtentCommand.Properties.Text = Localizer2.GetLocalizedString("6243");
        this.FullExtentCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6244");
        this.GraphCommand.Properties.Text = Localizer2.GetLocalizedString("6245");
        this.GraphCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6246");
        this.ApplyCommand3.Properties.Text = Localizer2.GetLocalizedString("6247");
        this.ApplyCommand3.Properties.TooltipText = Localizer2.GetLocalizedString("6248");
        this.MoveUpCommand.Properties.Text = Localizer2.GetLocalizedString("6249");
        this.MoveUpCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6250");
    }

    /// <summary>
    /// Builds the fifth tab: a new NTabPage that hosts a SensitivityGradientTab and gives the
    /// gradient tab this form as its parent.
    /// </summary>
    private void CreateGradientTab()
    {
        this.mainTabPage = new NTabPage();
        this.mainTabPage.Text = Localizer2.GetLocalizedString("566");
        this.gradientTab = new SensitivityGradientTab();
        this.mainTabPage.Controls.Add(this.gradientTab);
        ((Control)this.gradientTab).Dock = DockStyle.Fill;
        this.gradientTab.SetParentForm(this);
    }

    /// <summary>
    /// Creates twelve command icons. Eight come from CreateLineIcon, pairing each first argument 0
    /// to 3 with a second argument of 1 or 3, and four come from CreateShapeIcon with arguments 0
    /// to 3. Load calls this as its last step.
    /// </summary>
    private void LoadCommandImages()
    {
        this.IconOpen = this.CreateLineIcon(0, 1);
        this.IconSave = this.CreateLineIcon(2, 1);
        this.IconRun = this.CreateLineIcon(3, 1);
        this.IconStop = this.CreateLineIcon(1, 1);
        this.IconExport = this.CreateLineIcon(0, 3);
        this.IconImport = this.CreateLineIcon(2, 3);
        this.IconHelp = this.CreateLineIcon(3, 3);
        this.IconOptions = this.CreateLineIcon(1, 3);
        this.IconRefresh = this.CreateShapeIcon(0);
        this.IconClose = this.CreateShapeIcon(2);
        this.IconAdd = this.CreateShapeIcon(3);
        this.IconRemove = this.CreateShapeIcon(1);
    }

    /// <summary>
    /// Gives the two realization commands their tooltips, images and click handlers. The tooltips
    /// use the bold-heading pattern used elsewhere but pass through TaskDialog.WrapWithFont, and
    /// title and txt are reused for the second command.
    /// </summary>
    private void InitializeGraphCommands()
    {
        string title = Localizer2.GetLocalizedString("9964");
        string txt = Localizer2.GetLocalizedString("9965");
        this.ConfirmRealizationCommand.Properties.TooltipHeading = false;
        this.ConfirmRealizationCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", title) + txt);
        this.ConfirmRealizationCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.gradientGraph24;
        this.ConfirmRealizationCommand.Click += new CommandEventHandler(this.ConfirmRealizationCommand_Click);
        title = Localizer2.GetLocalizedString("9966");
        txt = Localizer2.GetLocalizedString("9967");
        this.CancelRealizationCommand.Properties.TooltipHeading = false;
        this.CancelRealizationCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", title) + txt);
        this.CancelRealizationCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.rankedGraph24;
        this.CancelRealizationCommand.Click += new CommandEventHandler(this.CancelRealizationCommand_Click);
    }

    /// <summary>
    /// Clears barOptions and refills it in a fixed order, so command order in the bar is decided
    /// only here. Every command listed must already exist when this runs.
    /// </summary>
    private void RebuildOptionsBar()
    {
        this.barOptions.Commands.Clear();
        this.barOptions.Commands.AddRange(new NCommand[]
        {
            this.MenuCommand,
            this.ApplyCommand2,
            this.MoveUpCommand,
            this.CopyCommand2,
            this.RunCommand,
            this.ApplyAllCommand,
            this.FullExtentCommand,
            this.ApplyCommand,
            this.CloseCommand,
            this.GraphCommand,
            this.ApplyCommand3,
            this.HelpLinkCommand,
            this.PauseCommand,
            this.ConfirmRealizationCommand,
            this.CancelRealizationCommand,
            this.FilterCommand
        });
        // Shadows are turned off only for the commands present at this moment; commands appended
        // afterwards keep their default.
        for (int i = 0; i < this.barOptions.Commands.Count; i++)
        {
            this.barOptions.Commands[i].Properties.MenuOptions.Shadow = false;
        }
    }

    /// <summary>
    /// Writes the toggles' check states back to the members Load reads them from and stores the
    /// current layout as DefaultTabIndex. It also caches status-panel values, rewrites saved
    /// verifications if tuning was cancelled, and finally deletes test outputs for
    /// MainForm.gclass1_0.
    /// </summary>
    private void FormSensitivity_FormClosing(object sender, FormClosingEventArgs e)
    {
        UseDefaultTuning = this.AddCommand.Checked;
        UseDefaultObjective = this.RemoveCommand.Checked;
        UseDefaultErrors = this.EditCommand.Checked;
        UseDefaultEvents = this.SaveCommand.Checked;
        IsUnitsMetric = this.BackStepCommand.Checked;
        IsCalibrationMode = this.ResetCommand.Checked;
        IsDirty = this.RunCommand2.Checked;
        IsBusy = this.StopCommand.Checked;
        ShowWarnings = this.ExportCommand.Checked;
        IsOptimizing = this.ImportCommand.Checked;
        AllowCancel = this.FilterTreeCommand.Checked;
        IsEventSelected = this.RetryCommand.Checked;
        // The layout enum is stored as its integer value.
        DefaultTabIndex = (int)this.enum10_0;
        // gclass135_0 may be null and may hold null slots, and only entries whose GetViewMode
        // returns ScaleUnit.Value3 are read. If several match, the last one's values overwrite the
        // earlier cached ones.
        if (this.gclass135_0 != null)
        {
            for (int i = 0; i < this.gclass135_0.Length; i++)
            {
                if (this.gclass135_0[i] != null && this.gclass135_0[i].GetViewMode() == ScaleUnit.Value3)
                {
                    CachedDescription = this.gclass135_0[i].StatusPanel.GetWindowStyle().ToString();
                    CachedCaption = this.gclass135_0[i].StatusPanel.GetSelectedSection();
                }
            }
        }
        // isTuningCanceled is reset to false each time the form is shown.
        if (this.isTuningCanceled)
        {
            this.LoadVerifications();
        }
        // Runs on every close, after the verification section has been rewritten.
        FormSensitivity.DeleteTestOutputs(this.MainForm.gclass1_0, false);
    }

    /// <summary>
    /// Writes, not reads: removes the Verifications section from the analysis log file and saves
    /// each entry of savedEntries back into it. Nothing is written when the file does not exist, so
    /// this never creates it, and exceptions are only written to the console.
    /// </summary>
    private void LoadVerifications()
    {
        try
        {
            // The path is plain concatenation, so AnalysisFolder must end with a separator or
            // LogFileName must begin with one. ReadVerificationFile builds the same path.
            string text = this.MainForm.gclass1_0.AnalysisFolder + FormSensitivity.LogFileName;
            if (!File.Exists(text))
            {
                return;
            }
            IniFile ini = new IniFile(text);
            ini.DeleteSection("Verifications");
            // num is passed by reference, so each entry's Save receives the counter as the
            // previous entry left it.
            int num = 0;
            foreach (Verification rtc in this.savedEntries)
            {
                rtc.Save(ini, ref num);
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Runs startup checks in order and closes the form when the analysis folder check fails or the
    /// attribute tree has no root nodes. When LoadProjectTree returns false, the method returns
    /// without closing. Otherwise a layout is chosen, saved attribute checks are restored, and
    /// earlier runs are optionally reloaded; any exception shows an error dialog.
    /// </summary>
    private void FormSensitivity_Shown(object sender, EventArgs e)
    {
        try
        {
            this.isTuningCanceled = false;
            // Repaints the now visible form before the tree building and file reads below.
            base.Refresh();
            if (!ProjectFile.EnsureDirectory(this.MainForm.gclass1_0.AnalysisFolder, false))
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("6263"), this.MainForm.gclass1_0.AnalysisFolder), MessageBoxIcon.Hand);
                base.Close();
                return;
            }
            else
            {
                this.isPlotVisible = true;
                this.ApplyCommand2.Properties.TooltipText = Localizer2.GetLocalizedString("6216");
                this.ApplyCommand2.Checked = true;
                this.PopulateAttributeTree();
                if (this.lstAttributes.Nodes.Count == 0)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6265"), MessageBoxIcon.Hand);
                    base.Close();
                    return;
                }
                else if (!this.LoadProjectTree())
                {
                    return;
                }
                else
                {
                    // Calls the matching layout command's handler directly, with null sender and
                    // arguments. Any value other than Observed, Simulated and Error is first reset
                    // to Observed.
                    switch (this.enum10_0)
                    {
                        case PanelLayout.Observed:
                            this.NewCommand_Click(null, null);
                            break;
                        case PanelLayout.Simulated:
                            this.ConfirmCommand_Click(null, null);
                            break;
                        case PanelLayout.Error:
                            this.DetailsCommand_Click(null, null);
                            break;
                        default:
                            this.enum10_0 = PanelLayout.Observed;
                            this.NewCommand_Click(null, null);
                            break;
                    }
                    // isSaving stays true while saved checks are restored and the summary is
                    // updated. The early returns all happen before it is set, and the reset after
                    // the catch still runs when an exception is caught.
                    this.isSaving = true;
                    this.CheckSavedAttributes();
                    this.UpdateSummary();
                    // Three conditions are checked in order: valid results, LoadRunsFromLog
                    // succeeding for the current tree, and a Yes from the user. The question is
                    // asked only when the first two hold, and only a Yes processes the runs,
                    // enables Next and reads verification entries from the log file.
                    if (this.MainForm.gclass1_0.HasValidResults() && this.ChartOptions.LoadRunsFromLog(this.lstAttributes) && FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("6266"), MessageButtons.YesNo, MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.Yes)
                    {
                        this.ChartOptions.ProcessRuns();
                        this.btnNext.Enabled = true;
                        this.InitFileTypes();
                        this.InitializeLayout();
                        this.ReadVerificationFile();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        this.isSaving = false;
    }

    /// <summary>
    /// Fills lstAttributes through UncertaintyTreeBuilder and expands every node. Shown closes the
    /// form when this leaves the tree without root nodes.
    /// </summary>
    private void PopulateAttributeTree()
    {
        UncertaintyTreeBuilder treeBuilder = new UncertaintyTreeBuilder(this.lstAttributes);
        treeBuilder.PopulateTree();
        this.lstAttributes.ExpandAll();
    }

    /// <summary>
    /// Restores checks from attributeIndexByName using a comma-joined key of node texts. For a root
    /// "A" with a leaf child "B" the key is "A,B"; for a child "B" that has children, each
    /// grandchild "C" gives "A,B,C". A match checks that node and each of its ancestors, and nodes
    /// below the third level are never examined. Next is enabled only when at least one key
    /// matched.
    /// </summary>
    private void CheckSavedAttributes()
    {
        bool flag = false;
        foreach (TreeNode result in this.lstAttributes.Nodes)
        {
            foreach (TreeNode result2 in result.Nodes)
            {
                // A second-level node with no children is matched by a two-part key. A node with
                // children is never matched by itself, only through its children.
                if (result2.Nodes.Count == 0)
                {
                    string key = string.Format("{0},{1}", result.Text, result2.Text);
                    if (attributeIndexByName.ContainsKey(key))
                    {
                        result2.Checked = true;
                        result.Checked = true;
                        flag = true;
                    }
                }
                else
                {
                    foreach (TreeNode result3 in result2.Nodes)
                    {
                        string key = string.Format("{0},{1},{2}", result.Text, result2.Text, result3.Text);
                        if (attributeIndexByName.ContainsKey(key))
                        {
                            result3.Checked = true;
                            result2.Checked = true;
                            result.Checked = true;
                            flag = true;
                        }
                    }
                }
            }
        }
        this.btnNext.Enabled = flag;
    }

    /// <summary>
    /// Reads the Verifications section of the analysis log file into savedEntries. A line with
    /// exactly two tab-separated fields declares a name and count: "Node\t3" creates
    /// Verification("Node") if Initialize(3) succeeds. A line with three or more fields, such as
    /// "Node\t1.2\t3.4", passes all its fields to LoadValues of a name declared on an earlier line.
    /// Value lines for undeclared names, repeated declarations and counts that convert to zero or
    /// less are skipped, and names compare case-insensitively.
    /// </summary>
    private void ReadVerificationFile()
    {
        try
        {
            string text = this.MainForm.gclass1_0.AnalysisFolder + FormSensitivity.LogFileName;
            if (!File.Exists(text))
            {
                return;
            }
            IniFile ini = new IniFile(text);
            List<string> list = ini.ReadSectionLines("Verifications", 327670L);
            Dictionary<string, Verification> declared = new Dictionary<string, Verification>(StringComparer.InvariantCultureIgnoreCase);
            char[] separator = new char[]{'\t'};
            for (int i = 0; i < list.Count; i++)
            {
                string line = list[i];
                if (!string.IsNullOrEmpty(line))
                {
                    // Only the text after the first '=' is used, so the key before it is ignored;
                    // lines without '=' are skipped.
                    int equalsIndex = line.IndexOf('=');
                    if (equalsIndex >= 0)
                    {
                        line = line.Substring(equalsIndex + 1);
                        // Because empty entries are removed, consecutive tabs collapse, and an
                        // empty field shifts the remaining fields left instead of leaving a gap.
                        string[] fields = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        if (fields != null && fields.Length >= 2)
                        {
                            string name = fields[0];
                            if (fields.Length == 2)
                            {
                                if (!declared.ContainsKey(name))
                                {
                                    int count = AppHelpers.ToIntOrZero(fields[1]);
                                    if (count > 0)
                                    {
                                        Verification verification = new Verification(name);
                                        if (verification.Initialize(count))
                                        {
                                            declared.Add(name, verification);
                                        }
                                    }
                                }
                            }
                            else if (declared.ContainsKey(name))
                            {
                                // ContainsKey has already matched, and only non-null entries are
                                // ever added, so existing is set here.
                                declared.TryGetValue(name, out Verification existing);
                                existing.LoadValues(fields);
                            }
                        }
                    }
                }
            }
            // Nothing is added when no name was declared. Otherwise every declared entry is
            // appended to savedEntries, and the saved-locations list is refreshed with the combo
            // box's current text.
            if (declared.Count == 0)
            {
                return;
            }
            foreach (Verification item in declared.Values)
            {
                this.savedEntries.Add(item);
            }
            this.RefreshSavedLocations(this.cmbSavedLocations.Text);
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// On mouse press, clears isDragging, sets SkipSeriesRedraw, and records the pointer's X
    /// coordinate in both MaxIterations and IterationCount, so both start from the same position.
    /// </summary>
    private void HandleDragStart(object sender, MouseEventArgs e)
    {
        this.isDragging = false;
        this.SkipSeriesRedraw = true;
        this.MaxIterations = e.X;
        this.IterationCount = e.X;
    }
}
