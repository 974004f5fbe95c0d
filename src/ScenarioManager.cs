/*
 * A popup panel lists the open project's scenarios in a gallery and lets the user open, reorder,
 * rename, move to another folder, remove from the project, delete from disk or push changes to
 * them. The constructor builds the gallery, then the toolbar, then the context menu, because each
 * later step reads bounds or texts set by an earlier one. Every command works on
 * formMain.gclass1_0.Scenarios, then rebuilds the gallery through ReloadList and PopulateGallery
 * and recomputes the enabled commands in SetTaskState. The public static helpers take the project
 * and the gallery panel as parameters instead of reading this panel's fields. A BackgroundWorker
 * checks on another thread which scenario files still exist, and ReportMissingFiles offers to drop
 * the missing ones.
 */
using Nevron.UI.WinForm.Controls;
using Nevron.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Web;
using PCSWMM.Utility;

/// <summary>
/// The popup field, Title, HelpIndex, ClosePopup and OnEnterPressed used below are inherited from
/// MyPopup; commands that open another dialog call ClosePopup through btnClose_Click first.
/// </summary>
public class ScenarioManager : MyPopup
{
    public ScenarioManager()
    {
        HelpIndex = 105;
        // formMain is checked for null in this constructor and in ApplyToolbarStyle, but
        // InitializeManageCommand and the command handlers dereference it without a check.
        formMain = AppContext.MainForm;

        // InitializeComponent must run first: it creates btnOpen, btnClose and barCommands, whose
        // bounds InitializeFileList reads to size the gallery.
        InitializeComponent();

        this.btnOpen.Text = Localizer2.GetLocalizedString("218");
        Title = Localizer2.GetLocalizedString("8093");
        this.commandOpenScenario.Properties.Text = Localizer2.GetLocalizedString("220");
        this.btnClose.Text = Localizer2.GetLocalizedString("168");

        FormMain.ApplyButtonTheme(this);

        // Order matters: the gallery is sized from btnClose, the context menu copies texts from
        // the toolbar commands built just before it, and ApplyToolbarStyle sets images on those
        // commands and shifts the gallery against the toolbar's final height.
        InitializeFileList();
        InitializeBarCommands();
        InitializeContextMenu();
        ApplyToolbarStyle();

        this.barCommands.TabStop = false;

        this.barCommands.CommandSize = new Size(42, 20);

        // Subscribed only once the toolbar commands exist; SetTaskState still returns early if it
        // is reached before deleteCommand is built.
        this.lstFile.ItemSelectionChanged += new Nevron.UI.WinForm.Controls.NGalleryItemSelectionChangedEventHandler(this.lstFile_ItemSelectionChanged);

        // The worker runs backgroundWorker_DoWork when StartFileCheck is called, and
        // RunWorkerCompleted then receives one bool per scenario in e.Result; cancellation is
        // enabled so btnClose_Click can request it.
        m_backgroundWorker = new System.ComponentModel.BackgroundWorker();
        m_backgroundWorker.WorkerSupportsCancellation = true;
        m_backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundWorker_DoWork);
        m_backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);

        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;

        // For Chinese, each toolbar tooltip is passed through TaskDialog.WrapWithFont after all
        // commands have been added, so commands added later would not get this treatment.
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese) {
            for (int i = 0; i < this.barCommands.Commands.Count; i++) {
                this.barCommands.Commands[i].Properties.TooltipText = TaskDialog.WrapWithFont(this.barCommands.Commands[i].Properties.TooltipText);
            }
        }

        // Copies the main form's font to the panel and to the dropdown menus of the two commands
        // that have submenus.
        if (formMain != null)
        {
            Font = formMain.Font;
            this.commandOpenScenario.Properties.MenuOptions.Font = formMain.Font;
            this.changeOrderCommand.Properties.MenuOptions.Font = formMain.Font;
        }
        // When the toolbar is wider than the client area, both buttons are right-aligned to the
        // toolbar's right edge and the gallery widened to match. Example: toolbar Right 450 gives
        // right 459; with a client width of 392, btnClose goes to X 459-9-75=375, btnOpen to
        // 375-6-75=294, and the gallery width becomes btnClose's right edge 450 minus the gallery
        // X of 4, so 446.
        int right = this.barCommands.Bounds.Right + 9;

        if (ClientSize.Width < right) {
            right = right - 9 - btnClose.Width;
            btnClose.Location = new System.Drawing.Point(right, btnClose.Location.Y);

            right = right - 6 - btnOpen.Width;
            btnOpen.Location = new System.Drawing.Point(right, btnOpen.Location.Y);

            lstFile.Width = btnClose.Bounds.Right - lstFile.Location.X;
        }

        LayoutHelpers.FitClientToButton(btnClose, this);
    }

    #region Gui

    /// <summary>
    /// Rebuilds the toolbar from scratch, discarding the designer's entry, in this order: the
    /// scenario menu, push, the change-order dropdown holding top, up, down and bottom, then
    /// rename, move, remove and delete. Each tooltip is HTML with the command text in bold as its
    /// heading, with TooltipHeading turned off.
    /// </summary>
    private void InitializeBarCommands()
    {
        this.barCommands.Commands.Clear();

        // InitializeManageCommand assigns a new commandOpenScenario, so this Add uses that new
        // instance rather than the one created in InitializeComponent.
        InitializeManageCommand();
        this.barCommands.Commands.Add(this.commandOpenScenario);
        this.pushCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.pushCommand.Properties.Text = Localizer2.GetLocalizedString("8507");
        this.pushCommand.Properties.TooltipHeading = false;
        this.pushCommand.Properties.TooltipText = $"<b>{this.pushCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("8650");
        this.pushCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.pushCommand_Click);
        this.barCommands.Commands.Add(this.pushCommand);
        this.changeOrderCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.changeOrderCommand.Properties.MenuOptions.Shadow = false;
        this.changeOrderCommand.Properties.ShowArrowStyle = ShowArrowStyle.Always;
        this.changeOrderCommand.Properties.Text = Localizer2.GetLocalizedString("5659");
        this.changeOrderCommand.Properties.TooltipHeading = false;
        this.changeOrderCommand.Properties.TooltipText = $"<b>{this.changeOrderCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("8142");
        this.barCommands.Commands.Add(this.changeOrderCommand);
        this.moveTopCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.moveTopCommand.Properties.Text = Localizer2.GetLocalizedString("1639");
        this.moveTopCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.moveTopCommand_Click);
        this.changeOrderCommand.Commands.Add(this.moveTopCommand);
        this.moveUpCommand = new Nevron.UI.WinForm.Controls.NCommand();
        // BeginGroup on moveUp and moveBottom starts new groups in the dropdown, splitting it into
        // top, then up and down, then bottom.
        this.moveUpCommand.Properties.BeginGroup = true;
        this.moveUpCommand.Properties.Text = Localizer2.GetLocalizedString("1397");
        this.moveUpCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.moveUp16;
        this.moveUpCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.moveUpCommand_Click);
        this.changeOrderCommand.Commands.Add(this.moveUpCommand);
        this.moveDownCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.moveDownCommand.Properties.Text = Localizer2.GetLocalizedString("1398");
        this.moveDownCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.moveDown16;
        this.moveDownCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.moveDownCommand_Click);
        this.changeOrderCommand.Commands.Add(this.moveDownCommand);
        this.moveBottomCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.moveBottomCommand.Properties.BeginGroup = true;
        this.moveBottomCommand.Properties.Text = Localizer2.GetLocalizedString("1640");
        this.moveBottomCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.moveBottomCommand_Click);
        this.changeOrderCommand.Commands.Add(this.moveBottomCommand);
        this.renameCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.renameCommand.Properties.Text = Localizer2.GetLocalizedString("111");
        this.renameCommand.Properties.TooltipHeading = false;
        this.renameCommand.Properties.TooltipText = $"<b>{this.renameCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("2508");
        this.renameCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.renameCommand_Click);
        this.barCommands.Commands.Add(this.renameCommand);
        this.moveCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.moveCommand.Properties.Text = Localizer2.GetLocalizedString("649");
        this.moveCommand.Properties.TooltipHeading = false;
        this.moveCommand.Properties.TooltipText = $"<b>{this.moveCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("2509");
        this.moveCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.moveCommand_Click);
        this.barCommands.Commands.Add(this.moveCommand);
        this.removeCommand = new Nevron.UI.WinForm.Controls.NCommand();
        // French gets a fixed text instead of the localized string; the tooltip below and the
        // context menu entry both reuse whatever text is set here.
        if (Localizer2.GetLanguage() == Localizer2.Languages.French) {
            this.removeCommand.Properties.Text = "Enlever";
        }else
        {
            this.removeCommand.Properties.Text = Localizer2.GetLocalizedString("244");
        }
        removeCommand.Properties.TooltipHeading = false;
        removeCommand.Properties.TooltipText = $"<b>{this.removeCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("2510");
        this.removeCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.removeCommand_Click);
        this.barCommands.Commands.Add(this.removeCommand);
        this.deleteCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.deleteCommand.Properties.Text = Localizer2.GetLocalizedString("35");
        deleteCommand.Properties.TooltipHeading = false;
        deleteCommand.Properties.TooltipText = $"<b>{this.deleteCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("2511");
        this.deleteCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.deleteCommand_Click);
        this.barCommands.Commands.Add(this.deleteCommand);
        this.barCommands.BringToFront();
    }

    /// <summary>
    /// Builds the dropdown under commandOpenScenario. When IsEpanetEngine is true it gets a source
    /// tracing entry, otherwise the two scenario dialog entries; the fields for the branch not
    /// taken stay null. The new-scenario and add-files entries are added in both cases.
    /// </summary>
    private void InitializeManageCommand()
    {
        this.commandOpenScenario = new Nevron.UI.WinForm.Controls.NCommand();
        this.commandOpenScenario.Properties.Text = Localizer2.GetLocalizedString("37");
        this.commandOpenScenario.Properties.TooltipHeading = false;
        this.commandOpenScenario.Properties.TooltipText = $"<b>{this.commandOpenScenario.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("8139");
        this.commandOpenScenario.Properties.ShowArrowStyle = Nevron.UI.WinForm.Controls.ShowArrowStyle.Always;
        this.commandOpenScenario.Properties.MenuOptions.Shadow = false;

        this.newScenarioCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.newScenarioCommand.Properties.Text = Localizer2.GetLocalizedString("8438") + "...";
        this.newScenarioCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.newScenarioCommand_Click);
        this.newScenarioCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_copy;
        this.commandOpenScenario.Commands.Add(this.newScenarioCommand);

        if (formMain.IsEpanetEngine())
        {
            this.sourceTracingCommand = new Nevron.UI.WinForm.Controls.NCommand();
            this.sourceTracingCommand.Properties.Text = Localizer2.GetLocalizedString("9497") + "...";
            this.sourceTracingCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.sourceTracingCommand_Click);
            this.commandOpenScenario.Commands.Add(this.sourceTracingCommand);

        }
        else
        {
            this.scenarioDialogCommand = new Nevron.UI.WinForm.Controls.NCommand();
            this.scenarioDialogCommand.Properties.Text = Localizer2.GetLocalizedString("8428") + "...";
            this.scenarioDialogCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.scenarioDialogCommand_Click);
            this.commandOpenScenario.Commands.Add(this.scenarioDialogCommand);

            this.checkedScenarioDialogCommand = new Nevron.UI.WinForm.Controls.NCommand();
            this.checkedScenarioDialogCommand.Properties.Text = Localizer2.GetLocalizedString("8140") + "...";
            this.checkedScenarioDialogCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.checkedScenarioDialogCommand_Click);
            this.commandOpenScenario.Commands.Add(this.checkedScenarioDialogCommand);
        }

        this.addLayerFilesCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.addLayerFilesCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        this.addLayerFilesCommand.Properties.Text = Localizer2.GetLocalizedString("8141") + "...";
        this.addLayerFilesCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.ImageAndText;
        this.addLayerFilesCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.addLayerFilesCommand_Click);
        this.commandOpenScenario.Commands.Add(this.addLayerFilesCommand);
    }

    /// <summary>
    /// Each context command copies the text of its toolbar counterpart and shares its click
    /// handler, so both paths run the same code. It must run after InitializeBarCommands, or the
    /// toolbar commands read here would be null. Enabled states are not linked and are copied in
    /// lstFile_MouseUp.
    /// </summary>
    private void InitializeContextMenu()
    {
        this.contextMenu = new TimedContextMenu();

        #region ContextMenu

        #region Move

        this.contextMoveTopCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.contextMoveTopCommand.Properties.Text = this.moveTopCommand.Properties.Text;
        this.contextMoveTopCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.moveTopCommand_Click);
        this.contextMenu.Commands.Add(this.contextMoveTopCommand);

        this.contextMoveUpCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.contextMoveUpCommand.Properties.BeginGroup = true;
        this.contextMoveUpCommand.Properties.Text = this.moveUpCommand.Properties.Text;
        this.contextMoveUpCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.moveUpCommand_Click);
        this.contextMenu.Commands.Add(this.contextMoveUpCommand);

        this.contextMoveDownCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.contextMoveDownCommand.Properties.Text = this.moveDownCommand.Properties.Text;
        this.contextMoveDownCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.moveDownCommand_Click);
        this.contextMenu.Commands.Add(this.contextMoveDownCommand);

        this.contextMoveBottomCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.contextMoveBottomCommand.Properties.BeginGroup = true;
        this.contextMoveBottomCommand.Properties.Text = this.moveBottomCommand.Properties.Text;
        this.contextMoveBottomCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.moveBottomCommand_Click);
        this.contextMenu.Commands.Add(this.contextMoveBottomCommand);

        #endregion Move

        #region Rename

        this.contextRenameCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.contextRenameCommand.Properties.BeginGroup = true;
        this.contextRenameCommand.Properties.Text = this.renameCommand.Properties.Text + "...";
        this.contextRenameCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.renameCommand_Click);
        this.contextMenu.Commands.Add(this.contextRenameCommand);

        #endregion Rename

        #region Move to folder

        this.contextMoveCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.contextMoveCommand.Properties.Text = this.moveCommand.Properties.Text + "...";
        this.contextMoveCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.moveCommand_Click);
        this.contextMenu.Commands.Add(this.contextMoveCommand);

        #endregion Move to folder

        #region Remove

        this.contextRemoveCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.contextRemoveCommand.Properties.Text = this.removeCommand.Properties.Text;
        this.contextRemoveCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.removeCommand_Click);
        this.contextMenu.Commands.Add(this.contextRemoveCommand);

        #endregion Remove

        #region Delete

        this.contextDeleteCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.contextDeleteCommand.Properties.Text = this.deleteCommand.Properties.Text;
        this.contextDeleteCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.deleteCommand_Click);
        this.contextMenu.Commands.Add(this.contextDeleteCommand);

        #endregion Delete

        #endregion ContextMenu
    }

    /// <summary>
    /// Lays out the two buttons and a placeholder toolbar on a 398x368 panel. The toolbar command
    /// set here is replaced when InitializeBarCommands clears the bar; the button and toolbar
    /// bounds set here are what InitializeFileList and the constructor's width check read.
    /// </summary>
    private void InitializeComponent()
    {
        this.btnOpen = new Nevron.UI.WinForm.Controls.NButton();
        this.barCommands = new StyledToolbar();
        this.commandOpenScenario = new Nevron.UI.WinForm.Controls.NCommand();
        this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
        this.SuspendLayout();

        // btnOpen
        this.btnOpen.Location = new System.Drawing.Point(233, 339);
        this.btnOpen.Name = "btnOpen";
        this.btnOpen.Size = new System.Drawing.Size(75, 23);
        this.btnOpen.TabIndex = 2;
        this.btnOpen.Text = "Open";
        this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
        // 
        // barCommands
        // 
        this.barCommands.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Solid;
        this.barCommands.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
       this.commandOpenScenario});
        this.barCommands.HasGripper = false;
        this.barCommands.ImageSize = new System.Drawing.Size(32, 32);
        this.barCommands.Location = new System.Drawing.Point(2, 26);
        this.barCommands.Name = "barCommands";
        this.barCommands.Size = new System.Drawing.Size(76, 42);
        this.barCommands.Text = "nToolbar1";
        // 
        // commandOpenScenario
        // 
        this.commandOpenScenario.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._32_newProject;
        this.commandOpenScenario.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.ImageAndText;
        this.commandOpenScenario.Properties.Text = "New";
        // 
        // btnClose
        // 
        this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnClose.Location = new System.Drawing.Point(314, 339);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new System.Drawing.Size(75, 23);
        this.btnClose.TabIndex = 3;
        this.btnClose.Text = "&Close";
        this.btnClose.UseVisualStyleBackColor = false;
        this.btnClose.Click += new System.EventHandler(this.btnClose_Click);

        // 
        // ScenarioManager
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.btnClose);
        this.Controls.Add(this.barCommands);
        this.Controls.Add(this.btnOpen);
        this.Name = "ScenarioManager";
        this.Size = new System.Drawing.Size(398, 368);
        this.Controls.SetChildIndex(this.btnOpen, 0);
        this.Controls.SetChildIndex(this.barCommands, 0);
        this.Controls.SetChildIndex(this.btnClose, 0);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    /// <summary>
    /// Creates the gallery with one row per scenario. Its size comes from btnClose: it spans from X
    /// 4 to the button's right edge and stops 6 pixels above the buttons, which with the designer
    /// values is 389-4=385 wide and 339-6-65=268 high. MultiExtended selection lets several
    /// scenarios be chosen for remove, delete and move.
    /// </summary>
    private void InitializeFileList()
    {
        //
        // lstFile
        //
        this.lstFile = new GalleryDragPanel();
        this.lstFile.BeginInit();
        this.lstFile.EnableSkinning = false;
        lstFile.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.Gradient;
        lstFile.HScrollVisibility = ScrollVisibility.Never;
        lstFile.Location = new Point(4, 65);
        lstFile.Name = "lstFile";
        lstFile.ShadowInfo.Draw = false;
        lstFile.ShadowInfo.OffsetX = 0;
        lstFile.ShadowInfo.OffsetY = 0;
        lstFile.ShowFocusRect = false;
        lstFile.Size = new Size(btnClose.Bounds.Right - lstFile.Location.X, btnClose.Location.Y - 6 - lstFile.Location.Y);
        lstFile.TabIndex = 1;
        this.Controls.Add(this.lstFile);
        this.lstFile.EndInit();

        lstFile.ItemLayout = GalleryPanelLayout.HorizontalText;
        lstFile.SelectionMode = GalleryPanelSelectionMode.MultiExtended;
        lstFile.EnableElementTooltips = true;
        lstFile.UseCustomScrollbars = true;
        lstFile.HideSelection = false;
        lstFile.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.Gradient;
        lstFile.FillInfo.Color = lstFile.FillInfo.Gradient1;
        lstFile.VScrollVisibility = ScrollVisibility.Always;

        lstFile.ItemClick += new Nevron.UI.WinForm.Controls.NGalleryItemEventHandler(this.lstFile_ItemClick);
        lstFile.MouseDoubleClick += lstFile_MouseDoubleClick;
        lstFile.MouseDown += new MouseEventHandler(this.lstFile_MouseDown);
        lstFile.MouseUp += new MouseEventHandler(this.lstFile_MouseUp);
        // The null-conditional passes null instead of throwing when there is no main form.
        lstFile.SetOwner(formMain?.gclass1_0);
    }

    #endregion Gui

    #region Interactions

    /// <summary>
    /// On a right-button release the context commands take the current Enabled state of their
    /// toolbar twins, which SetTaskState keeps up to date, and the menu opens at the cursor's
    /// screen position.
    /// </summary>
    private void lstFile_MouseUp(object sender, MouseEventArgs e) {
        if (e.Button == MouseButtons.Right)
        {
            this.contextMoveTopCommand.Enabled = this.moveTopCommand.Enabled;
            this.contextMoveUpCommand.Enabled = this.moveUpCommand.Enabled;
            this.contextMoveDownCommand.Enabled = this.moveDownCommand.Enabled;
            this.contextMoveBottomCommand.Enabled = this.moveBottomCommand.Enabled;
            this.contextRenameCommand.Enabled = this.renameCommand.Enabled;
            this.contextMoveCommand.Enabled = this.moveCommand.Enabled;
            this.contextRemoveCommand.Enabled = this.removeCommand.Enabled;
            this.contextDeleteCommand.Enabled = this.deleteCommand.Enabled;

            this.contextMenu.Show(Control.MousePosition);
        }
    }

    /// <summary>
    /// A right-click on an item makes it the only selection before the context menu opens on mouse
    /// up, so the menu acts on the item under the cursor; a right-click on empty space leaves the
    /// selection as it was.
    /// </summary>
    private void lstFile_MouseDown(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Right)
        {
            NGalleryItem itemFromPoint = lstFile.ItemFromPoint(new Nevron.GraphicsCore.NPoint(e.X, e.Y), true);
            if (itemFromPoint != null)
            {
                lstFile.DeselectAllButOne(itemFromPoint);
                itemFromPoint.Selected = true;
                lstFile.Refresh();
                SetTaskState();
            }
        }
    }

    private void lstFile_ItemSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e) {
        SetTaskState();
    }

    /// <summary>
    /// Moves the single selected scenario to the end of the open project's list. The item's file is
    /// matched against each scenario's gclass1_0.InputFilePath; if none matches, count ends equal
    /// to Count and the test below fails, as it does for the scenario already last. Example with
    /// four scenarios and the selection at index 1: it is removed and appended, ending at index 3.
    /// </summary>
    private void moveBottomCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (lstFile.SelectedItems != null && lstFile.SelectedItems.Length == 1)
            {
                bool changed = false;
                string fileName = GetNGalleryItemFileName(lstFile.SelectedItems[0]);

                int count;
                for (count = 0; count < formMain.gclass1_0.Scenarios.Count; count++)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(formMain.gclass1_0.Scenarios[count].gclass1_0.InputFilePath, fileName))
                    {
                        break;
                    }
                }
                if (count < formMain.gclass1_0.Scenarios.Count - 1)
                {
                    ProjectScenario scenario = formMain.gclass1_0.Scenarios[count];
                    formMain.gclass1_0.Scenarios.RemoveAt(count);
                    formMain.gclass1_0.Scenarios.Add(scenario);
                    // After each change of order the open project's linked scenarios are
                    // refreshed; the gallery is then rebuilt from the new order and the moved item
                    // reselected by file name, because rebuilding replaces every gallery item.
                    formMain.gclass1_0.RefreshLinkedScenarios();
                    changed = true;
                }
                if (changed)
                {
                    this.ReloadList();
                    this.SelectItemByFileName(fileName);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Same lookup as moveBottomCommand_Click, but the match is taken out and inserted at index 0;
    /// count &gt; 0 skips a scenario already first and count &lt; Count skips a file that was not
    /// found. Example: A, B, C with C selected becomes C, A, B.
    /// </summary>
    private void moveTopCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (lstFile.SelectedItems != null && lstFile.SelectedItems.Length == 1)
            {
                bool changed = false;
                string fileName = GetNGalleryItemFileName(lstFile.SelectedItems[0]);

                int count;
                for (count = 0; count < formMain.gclass1_0.Scenarios.Count; count++)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(formMain.gclass1_0.Scenarios[count].gclass1_0.InputFilePath, fileName))
                    {
                        break;
                    }
                }
                if (count < formMain.gclass1_0.Scenarios.Count && count > 0)
                {
                    ProjectScenario scenario = formMain.gclass1_0.Scenarios[count];
                    formMain.gclass1_0.Scenarios.RemoveAt(count);
                    formMain.gclass1_0.Scenarios.Insert(0, scenario);
                    formMain.gclass1_0.RefreshLinkedScenarios();
                    changed = true;
                }
                if (changed)
                {
                    this.ReloadList();
                    this.SelectItemByFileName(fileName);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Swaps the selected scenario with the one after it, so A, B, C with A selected becomes B, A,
    /// C. The bound Count - 1 excludes the last scenario and keeps count + 1 inside the list; a
    /// file not found fails it too, because count then equals Count.
    /// </summary>
    private void moveDownCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (lstFile.SelectedItems != null && lstFile.SelectedItems.Length == 1)
            {
                bool changed = false;
                string fileName = GetNGalleryItemFileName(lstFile.SelectedItems[0]);

                int count;
                for (count = 0; count < formMain.gclass1_0.Scenarios.Count; count++)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(formMain.gclass1_0.Scenarios[count].gclass1_0.InputFilePath, fileName))
                    {
                        break;
                    }
                }
                if (count < formMain.gclass1_0.Scenarios.Count - 1)
                {
                    ProjectScenario scenario = formMain.gclass1_0.Scenarios[count];
                    formMain.gclass1_0.Scenarios[count] = formMain.gclass1_0.Scenarios[count + 1];
                    formMain.gclass1_0.Scenarios[count + 1] = scenario;
                    formMain.gclass1_0.RefreshLinkedScenarios();
                    changed = true;
                }
                if (changed)
                {
                    this.ReloadList();
                    this.SelectItemByFileName(fileName);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Swaps the selected scenario with the one before it; count &gt; 0 keeps count - 1 valid.
    /// Example: A, B, C with C selected becomes A, C, B.
    /// </summary>
    private void moveUpCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (lstFile.SelectedItems != null && lstFile.SelectedItems.Length == 1)
            {
                bool changed = false;
                string fileName = GetNGalleryItemFileName(lstFile.SelectedItems[0]);

                int count;
                for (count = 0; count < formMain.gclass1_0.Scenarios.Count; count++)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(formMain.gclass1_0.Scenarios[count].gclass1_0.InputFilePath, fileName))
                    {
                        break;
                    }
                }
                if (count < formMain.gclass1_0.Scenarios.Count && count > 0)
                {
                    ProjectScenario scenario = formMain.gclass1_0.Scenarios[count];
                    formMain.gclass1_0.Scenarios[count] = formMain.gclass1_0.Scenarios[count - 1];
                    formMain.gclass1_0.Scenarios[count - 1] = scenario;
                    formMain.gclass1_0.RefreshLinkedScenarios();
                    changed = true;
                }
                if (changed)
                {
                    this.ReloadList();
                    this.SelectItemByFileName(fileName);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Selects the item whose file name matches, ignoring case and surrounding spaces, and focuses
    /// the gallery. When nothing matches, nGalleryItem still holds the last item visited, so the
    /// index test, not the variable, decides whether anything is selected. SetTaskState runs in
    /// either case.
    /// </summary>
    private void SelectItemByFileName(string fileName)
    {
        int index;
        NGalleryItem nGalleryItem = null;
        for (index = 0; index < lstFile.Items.Count; index++)
        {
            nGalleryItem = lstFile.Items[index];
            if (AppHelpers.EqualsIgnoreCaseTrimmed(GetNGalleryItemFileName(lstFile.Items[index]), fileName))
            {
                break;
            }
        }
        if (index < lstFile.Items.Count)
        {
            lstFile.DeselectAllButOne(nGalleryItem);
            lstFile.Focus();
            nGalleryItem.Selected = true;
        }
        SetTaskState();
    }

    /// <summary>
    /// Picks large or small toolbar images from the main form's tab strip mode, then closes any
    /// vertical gap between toolbar and gallery by moving the gallery up and growing it by the same
    /// amount. Example: a toolbar at Y 26 that is 30 high, with the gallery at Y 65, leaves a gap
    /// of 9, so the gallery moves to Y 56 and gains 9 pixels. An overlap is handled in ReloadList
    /// instead.
    /// </summary>
    private void ApplyToolbarStyle()
    {
        if (formMain == null)
        {
            return;
        }
        if (formMain.tabStrip2.genum4_0 == FormMain.ExportMode.Alternate)
        {
            this.ApplyLargeIcons();
        }
        else
        {
            this.ApplySmallIcons();
        }
        int gap = this.lstFile.Location.Y - this.barCommands.Location.Y - this.barCommands.Height;
        if (gap > 0)
        {
            this.lstFile.Height += gap;
            this.lstFile.Location = new System.Drawing.Point(this.lstFile.Location.X, this.lstFile.Location.Y - gap);
        }
    }

    /// <summary>
    /// Sets 32-pixel images with the text overlaid. All seven top-level toolbar commands get their
    /// large image here and their small one in ApplySmallIcons, so a new toolbar command needs an
    /// image in both methods.
    /// </summary>
    private void ApplyLargeIcons()
    {
        ControlExtensions.ApplyLargeImageSize(this.barCommands);
        this.barCommands.DefaultCommandStyle = CommandStyle.ImageAndText;
        barCommands.ImageTextRelation = ImageTextRelation.Overlay;
        this.commandOpenScenario.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._32_addShape;
        this.changeOrderCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.move_up_down32;
        this.renameCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.renameProject32;
        this.moveCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.moveProject32;
        this.removeCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._32_remove;
        this.deleteCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._32_deleteShape;
        this.pushCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.push32;
        this.barCommands.Refresh();
    }

    private void ApplySmallIcons()
    {
        this.barCommands.ImageSize = new Size(16, 16);
        this.commandOpenScenario.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_addShape;
        this.changeOrderCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.move_up_down16;
        this.renameCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.renameProject16;
        this.moveCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.moveProject16;
        this.removeCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_remove;
        this.deleteCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_deleteShape;
        this.pushCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.push16;
    }

    /// <summary>
    /// Used after scenarios are added: rebuilds the gallery and then calls SetTaskState, which
    /// ReloadList alone does not call.
    /// </summary>
    internal void RefreshList()
    {
        this.ReloadList();
        this.SetTaskState();
    }

    /// <summary>
    /// Refills the gallery from the open project and resizes the panel so the items fit, up to
    /// three quarters of the height of the screen's working area.
    /// </summary>
    private void ReloadList()
    {
        PopulateGallery(this.formMain.gclass1_0, this.lstFile);
        int maxHeight = Screen.GetWorkingArea(this).Height * 3 / 4;
        // A negative value means the gallery overlaps the toolbar, so it is pushed down and
        // shortened by the overlap. Example: toolbar at Y 26 and 42 high with the gallery at Y 65
        // gives -3, so the gallery moves to Y 68 and loses 3 pixels.
        int num = this.lstFile.Location.Y - this.barCommands.Location.Y - this.barCommands.Height;
        if (num < 0)
        {
            this.lstFile.Height += num;
            this.lstFile.Location = new Point(this.lstFile.Location.X, this.lstFile.Location.Y - num);
        }
        // The items need count times (item height + 2) pixels. When that exceeds the gallery, the
        // panel height grows by the shortfall, capped at maxHeight, and buttons and gallery are
        // laid out again from the bottom. Example: 10 items of 50 need 520; with a 270-high
        // gallery in a 368-high panel the new height is 520-270+368=618, the buttons go to Y
        // 618-23-9=586 and the gallery ends 6 pixels above them at 580.
        num = this.lstFile.Items.Count * (this.lstFile.ItemSize.Height + 2);
        if (num > this.lstFile.Height)
        {
            num = num - this.lstFile.Height + this.Height;
            if (num > maxHeight)
            {
                num = maxHeight;
            }
            // The popup hosting the panel is given the same height, keeping its width, when it
            // exists.
            if (this.popup != null)
            {
                this.popup.Size = new Nevron.GraphicsCore.NSize(this.popup.Size.Width, num);
            }
            this.Height = num;
            num = num - this.btnClose.Height - 9;
            this.btnOpen.Location = new Point(this.btnOpen.Location.X, num);
            this.btnClose.Location = new Point(this.btnClose.Location.X, num);
            num -= 6;
            this.lstFile.Height = num - this.lstFile.Location.Y;
        }
        this.ActiveControl = this.lstFile;
        this.Refresh();
    }

    /// <summary>
    /// Fills the gallery with the scenarios of the project, keeping the selection and scroll position
    /// </summary>
    public static void PopulateGallery(ProjectFile project, NGalleryPanel galleryPanel)
    {
        // Each item stores the scenario's InputPath in its label Tag and tooltip, which
        // GetNGalleryItemFileName reads back later. A single previous selection is restored by
        // file name; otherwise the item for the project's own input file is selected. Nothing
        // happens when the panel, the project or its scenario list is null.
        NGalleryItem selected = null;
        string selectedFileName = null;
        int scrollHeight;

        if (galleryPanel == null)
        {
            return;
        }

        if (project == null || project.Scenarios == null)
        {
            return;
        }

        if ((galleryPanel.SelectedItems != null) && (galleryPanel.SelectedItems.Length == 1))
        {
            selectedFileName = GetNGalleryItemFileName(galleryPanel.SelectedItems[0]);
        }

        scrollHeight = galleryPanel.ScrollAmount.Height;

        int itemWidth = galleryPanel.Width - 3;

        // Reserves 18 pixels for the vertical scrollbar when the rows may not fit, counting 40
        // pixels per row. Example: a 270-high panel gives 270/40 = 6 in integer division, so seven
        // or more scenarios narrow each item by 18.
        if (galleryPanel.Height / 40 < project.Scenarios.Count)
        {
            itemWidth -= 18;
        }

        galleryPanel.ItemSize = new Nevron.GraphicsCore.NSize(itemWidth, AppHelpers.ScaleVertical(50));
        galleryPanel.Items.Clear();
        galleryPanel.Suspend();

        for (int i = 0; i < project.Scenarios.Count; i++)
        {
            string fileName = project.Scenarios[i].InputPath;

            NGalleryItem item = new NGalleryItem();
            NLabelElement label = item.Label;
            label.Suspend();
            label.ContentAlign = ContentAlignment.MiddleCenter;
            label.TreatAsOneEntity = false;
            label.ImageAlign = ContentAlignment.MiddleLeft;
            label.TextAlign = ContentAlignment.MiddleLeft;
            label.TooltipText = fileName;
            label.Text = GetNGalleryItemHtml(project.Scenarios[i]);
            label.Height = 24;
            label.Tag = fileName;

            // The entry whose path equals the project's ProjectName is shown disabled.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(fileName, project.ProjectName))
            {
                label.Enabled = false;
            }

            label.Resume(false);

            galleryPanel.Items.Add(item);

            // With no previous single selection, the project's own input file is chosen; otherwise
            // the previous file is matched with plain string equality, unlike the case-insensitive
            // comparisons used elsewhere in this method.
            if (selectedFileName == null)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(fileName, project.InputFilePath))
                {
                    selected = item;
                }
            }
            else if (selectedFileName == fileName)
            {
                selected = item;
            }
        }

        // The scroll offset read before Items.Clear is put back so the rebuilt list keeps its
        // position.
        galleryPanel.ScrollAmount = new Nevron.GraphicsCore.NSize(0, scrollHeight);
        galleryPanel.Resume(true);

        // Hide FocusRect
        galleryPanel.ShowFocusRect = false;
        galleryPanel.DeselectAllButOne(selected);

        if (selected != null)
        {
            selected.Selected = true;
        }
    }

    /// <summary>
    /// Builds the label markup: the scenario's base name on the first line and its description in
    /// gray below. Both are HTML-encoded so characters such as &lt; or &amp; in a name cannot break
    /// the markup, and a null description becomes an empty second line. For Chinese, explicit sizes
    /// and the font face from Localizer2.GetFontName are added. A null scenario returns null.
    /// </summary>
    private static string GetNGalleryItemHtml(ProjectScenario scenario)
    {
        string htmlColor = AppHelpers.ColorToHex(Color.Gray);
        if (scenario == null)
        {
            return null;
        }
        string arg = HttpUtility.HtmlEncode(scenario.BaseName);
        string arg2;
        if (scenario.Description == null)
        {
            arg2 = string.Empty;
        }
        else
        {
            arg2 = HttpUtility.HtmlEncode(scenario.Description);
        }
        string result;
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            result = string.Format("<font face='{3}' size='12'>{0}</font><br/><font face='{3}' size='10' color='{2}'>{1}</font>", new object[]
            {
                arg,
                arg2,
                htmlColor,
                Localizer2.GetFontName()
            });
        }
        else
        {
            result = string.Format("<font size='10'>{0}</font><br/><font color='{2}'>{1}</font>", arg, arg2, htmlColor);
        }
        return result;
    }

    private void lstFile_ItemClick(object sender, NGalleryItemEventArgs e)
    {
        SetTaskState();
    }

    /// <summary>
    /// Double-click opens the scenario only when exactly one item is selected; btnOpen_Click
    /// repeats that check.
    /// </summary>
    private void lstFile_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        if (this.lstFile.SelectedItems != null && this.lstFile.SelectedItems.Length == 1)
        {
            this.btnOpen_Click(null, null);
        }
    }

    /// <summary>
    /// Recomputes every command's Enabled state from the selection. Open and rename need exactly
    /// one selected item that is not the open project's own input file; changeOrderCommand and the
    /// four position moves only need one selected item found in the scenario list. Top and up need
    /// an index above 0, down and bottom one below Count - 1, so with three scenarios and the first
    /// selected only down and bottom are on.
    /// </summary>
    private void SetTaskState()
    {
        try
        {
            // Returns early while the toolbar commands are not built yet.
            if (this.deleteCommand == null)
            {
                return;
            }
            bool flag = false;
            bool flag2 = false;
            bool flag3 = this.lstFile.SelectedItems != null && this.lstFile.SelectedItems.Length == 1;
            if (this.formMain.gclass1_0 == null)
            {
                flag3 = false;
            }
            this.changeOrderCommand.Enabled = flag3;
            if (flag3)
            {
                string gItemFileName = GetNGalleryItemFileName(this.lstFile.SelectedItems[0]);
                if (AppHelpers.EqualsIgnoreCaseTrimmed(gItemFileName, this.formMain.gclass1_0.InputFilePath))
                {
                    flag3 = false;
                }
                int scenarioIndex;
                for (scenarioIndex = 0; scenarioIndex < this.formMain.gclass1_0.Scenarios.Count; scenarioIndex++)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(gItemFileName, this.formMain.gclass1_0.Scenarios[scenarioIndex].gclass1_0.InputFilePath))
                    {
                        break;
                    }
                }
                if (scenarioIndex < this.formMain.gclass1_0.Scenarios.Count)
                {
                    flag = (scenarioIndex > 0);
                    flag2 = (scenarioIndex < this.formMain.gclass1_0.Scenarios.Count - 1);
                }
            }
            this.renameCommand.Enabled = flag3;
            this.btnOpen.Enabled = flag3;
            this.moveTopCommand.Enabled = flag;
            this.moveUpCommand.Enabled = flag;
            this.moveDownCommand.Enabled = flag2;
            this.moveBottomCommand.Enabled = flag2;
            // Remove, delete and move accept any non-empty selection; HasFileToUpdateByIntegrity
            // checks each file when the command runs.
            flag3 = (this.lstFile.SelectedItems != null && this.lstFile.SelectedItems.Length != 0);
            this.deleteCommand.Enabled = flag3;
            this.moveCommand.Enabled = flag3;
            this.removeCommand.Enabled = flag3;
            // Push needs at least two items and IsSwmmEngine or IsEpanetEngine to be true.
            this.pushCommand.Enabled = (this.lstFile.Items.Count > 1 && (formMain.IsSwmmEngine() || formMain.IsEpanetEngine()));
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Enter in the popup acts as the Open button.
    /// </summary>
    protected override void OnEnterPressed()
    {
        btnOpen_Click(btnOpen, null);
    }

    /// <summary>
    /// Opens the single selected scenario as the main project. The open project's own file is
    /// refused with a message; a file no longer on disk is reported and its item removed from the
    /// gallery and the scenario list. Otherwise CheckNetworkWarning and ConfirmProjectOpen must
    /// both pass, and the popup is closed and disposed before OpenProjectFile is called.
    /// </summary>
    private void btnOpen_Click(object sender, EventArgs e)
    {
        try
        {
            if (this.lstFile.SelectedItems != null)
            {
                if (this.lstFile.SelectedItems.Length != 1)
                {
                    return;
                }
                NGalleryItem item = this.lstFile.SelectedItems[0];
                if (item != null && this.formMain.gclass1_0 != null)
                {
                    string gItemFileName = GetNGalleryItemFileName(item);
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(gItemFileName, this.formMain.gclass1_0.InputFilePath))
                    {
                        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8143"), MessageBoxIcon.Hand);
                    }
                    else
                    {
                        if (!File.Exists(gItemFileName))
                        {
                            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("535"), gItemFileName), MessageBoxIcon.Hand);
                            bool changed;
                            ScenarioManager.RemoveNGalleryItemByIndex(this.lstFile, this.lstFile.SelectedItems[0].Index, this.formMain.gclass1_0, out changed);
                            // With a null project, SaveAndRefresh does nothing unless
                            // RemoveNGalleryItemByIndex changed the open project's scenario list.
                            ScenarioManager.SaveAndRefresh(null, changed);
                        }
                        else if (this.formMain.CheckNetworkWarning(gItemFileName))
                        {
                            ProjectFile project = new ProjectFile(gItemFileName, false);
                            if (project.ConfirmProjectOpen())
                            {
                                if (this.popup != null && this.popup.IsDisplayed)
                                {
                                    this.popup.Close();
                                    this.popup.Dispose();
                                }
                                this.formMain.OpenProjectFile(gItemFileName);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Collects the selected items that can be processed; reports the others and returns false if any cannot
    /// </summary>
    private static bool HasFileToUpdateByIntegrity(ProjectFile project, NGalleryPanel galleryPanel, string title, bool checkExists, out List<NGalleryItem> items)
    {
        // Walks Items in display order, not SelectedItems, so the returned list is ordered by
        // index, which callers rely on when they process it backwards. A selected item is rejected
        // when it is the given project's own input file or, with checkExists, when its file is
        // missing. Any rejection shows all messages and returns false even if other items were
        // valid. Example: three items selected for delete and one file missing, so nothing is
        // deleted.
        items = new List<NGalleryItem>();
        StringBuilder stringBuilder = new StringBuilder();
        try
        {
            if (galleryPanel != null && galleryPanel.SelectedItems != null && galleryPanel.SelectedItems.Length != 0)
            {
                for (int i = 0; i < galleryPanel.Items.Count; i++)
                {
                    NGalleryItem nGalleryItem = galleryPanel.Items[i];
                    if (nGalleryItem != null && nGalleryItem.Selected)
                    {
                        string gItemFileName = GetNGalleryItemFileName(nGalleryItem);
                        if (project != null && AppHelpers.EqualsIgnoreCaseTrimmed(gItemFileName, project.InputFilePath))
                        {
                            stringBuilder.AppendLine(Localizer2.GetLocalizedString("2512"));
                        }
                        else if (checkExists && !File.Exists(gItemFileName))
                        {
                            stringBuilder.AppendLine(string.Format(FormMain.UnitsLabel(), gItemFileName));
                        }
                        else
                        {
                            items.Add(nGalleryItem);
                        }
                    }
                }
                if (stringBuilder.Length == 0)
                {
                    // True only with no rejection and at least one accepted item.
                    return items.Count > 0;
                }
            }
            else
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            // An exception joins the same message list, is shown under the given title, and the
            // method returns false.
            stringBuilder.AppendLine(AppHelpers.GetExceptionDetails(ex));
        }
        if (stringBuilder.Length > 0)
        {
            FormMessage.ShowTextWithCaptionAndIcon(stringBuilder.ToString(), title, MessageBoxIcon.Hand);
        }
        return false;
    }

    /// <summary>
    /// Package items carry their path in their entry; plain items carry it in the label Tag set by
    /// PopulateGallery and UpdateNGalleryItemForBackup. The cast throws InvalidCastException for a
    /// Tag that is not a string and yields null for a null Tag.
    /// </summary>
    internal static string GetNGalleryItemFileName(NGalleryItem item)
    {
        PackageGalleryItem packageItem = item as PackageGalleryItem;
        string result;
        if (packageItem != null)
        {
            result = packageItem.GetEntry().FilePath;
        }
        else
        {
            result = (string)item.Label.Tag;
        }
        return result;
    }

    private void deleteCommand_Click(object sender, CommandEventArgs e)
    {
        DeleteScenarios(formMain.gclass1_0, lstFile);

        // Command states are recomputed because DeleteScenarios moved the selection to a
        // neighbouring item.
        this.SetTaskState();
    }

    /// <summary>
    /// Deletes the files of the selected scenarios after confirmation
    /// </summary>
    public static void DeleteScenarios(ProjectFile project, NGalleryPanel galleryPanel)
    {
        // Messages from Backstage.DeleteProjectFiles and any exception collect in stringBuilder
        // and are written to the main form's log in the finally block, so they are logged even
        // when the method returns early.
        StringBuilder stringBuilder = new StringBuilder();
        string title = Localizer2.GetLocalizedString("8144");
        bool project_changed = false;
        try
        {
            List<NGalleryItem> ngalleryItems;
            if (!HasFileToUpdateByIntegrity(project, galleryPanel, title, true, out ngalleryItems))
            {
                return;
            }
            // The confirmation lists file names without path or extension, e.g. C:\p\s1.inp shows
            // as s1; one name is put into the localized text, several follow it one per line.
            StringBuilder names = new StringBuilder();
            int i;
            for (i = 0; i < ngalleryItems.Count; i++)
            {
                string gItemFileName = GetNGalleryItemFileName(ngalleryItems[i]);
                names.Append("\r\n" + Path.GetFileNameWithoutExtension(gItemFileName));
            }
            if (ngalleryItems.Count == 1)
            {
                if (FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("1303"), names.ToString().Trim()), title, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
                {
                    return;
                }
            }
            else if (FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("1303"), string.Empty) + "\r\n" + names.ToString(), title, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
            {
                return;
            }
            // firstIndex is read before any removal and later selects the item that moves into
            // that slot. Items are deleted from last to first, so removing one does not shift the
            // indexes of items still to come. Example: five items with 3 and 4 both deleted;
            // firstIndex 3 now exceeds the last index 2, so item 2 is selected.
            int firstIndex = ngalleryItems[0].Index;
            i = ngalleryItems.Count - 1;
            while (i >= 0)
            {
                NGalleryItem nGalleryItem = ngalleryItems[i];
                string gItemFileName = GetNGalleryItemFileName(nGalleryItem);
                ProjectFile scenarioProject = new ProjectFile(gItemFileName, false);
                // Only files that DeleteProjectFiles reports as deleted are taken off the list;
                // the others stay visible and their messages are logged.
                if (Backstage.DeleteProjectFiles(title, scenarioProject, gItemFileName, ReportSection.Value0, stringBuilder))
                {
                    bool changed;
                    RemoveNGalleryItemByIndex(galleryPanel, nGalleryItem.Index, project, out changed);
                    if (changed)
                    {
                        project_changed = true;
                    }
                }
                i--;
            }
            i = firstIndex;
            if (galleryPanel.Items.Count > 0)
            {
                if (i >= galleryPanel.Items.Count)
                {
                    i = galleryPanel.Items.Count - 1;
                }
                galleryPanel.Items[i].Selected = true;
            }
            ScenarioManager.SaveAndRefresh(project, project_changed);
        }
        catch (Exception ex)
        {
            stringBuilder.AppendLine(AppHelpers.GetExceptionDetails(ex));
        }
        finally
        {
            if (stringBuilder.Length > 0)
            {
                AppContext.MainForm.WriteLogMessage(stringBuilder.ToString(), title);
            }
        }
    }

    /// <summary>
    /// Removes the item from the panel and the scenario from the given project and from the open project
    /// </summary>
    private static void RemoveNGalleryItemByIndex(NGalleryPanel galleryPanel, int index, ProjectFile project, out bool project_changed)
    {
        // An index outside the panel does nothing. The item leaves the panel first; its scenario
        // is then removed from the given project when that is a different object from the open
        // project, and from the open project only when IsSwmmEngine or IsEpanetEngine is true.
        // project_changed reports only a change to the open project. The loop reuses the index
        // parameter once the item is gone.
        FormMain mainForm = AppContext.MainForm;
        project_changed = false;
        if (index >= 0 && index < galleryPanel.Items.Count)
        {
            string gItemFileName = GetNGalleryItemFileName(galleryPanel.Items[index]);
            galleryPanel.Items.RemoveAt(index);
            int scenarioIndex = -1;
            if (project != null && project != AppContext.MainForm.gclass1_0)
            {
                for (index = 0; index < project.Scenarios.Count; index++)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(gItemFileName, project.Scenarios[index].InputPath))
                    {
                        scenarioIndex = index;
                        break;
                    }
                }
                if (scenarioIndex >= 0)
                {
                    project.Scenarios.RemoveAt(scenarioIndex);
                }
            }
            if (mainForm.IsSwmmEngine() || mainForm.IsEpanetEngine())
            {
                if (mainForm.gclass1_0 != null)
                {
                    scenarioIndex = -1;
                    for (index = 0; index < mainForm.gclass1_0.Scenarios.Count; index++)
                    {
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(gItemFileName, mainForm.gclass1_0.Scenarios[index].InputPath))
                        {
                            scenarioIndex = index;
                            break;
                        }
                    }
                    if (scenarioIndex >= 0)
                    {
                        project_changed = true;
                        mainForm.gclass1_0.Scenarios.RemoveAt(scenarioIndex);
                        // The scenario's loaded results are found by the .out path beside its
                        // input, e.g. C:\run\s1.inp gives C:\run\s1.out, and only an entry flagged
                        // IsScenario is dropped; the return ends the method after the first such
                        // entry.
                        string path = Path.ChangeExtension(gItemFileName, ".out");
                        for (index = 0; index < mainForm.GetContext().list_0.Count; index++)
                        {
                            if (AppHelpers.EqualsIgnoreCaseTrimmed(path, mainForm.GetContext().list_0[index].FilePath) && mainForm.GetContext().list_0[index].IsScenario)
                            {
                                mainForm.GetContext().list_0.RemoveAt(index);
                                return;
                            }
                        }
                    }
                }
            }
        }
    }

    private void moveCommand_Click(object sender, CommandEventArgs e)
    {
        MoveScenarios(formMain.gclass1_0, lstFile);
    }

    /// <summary>
    /// Lets the user choose a target folder; the returned path ends with a backslash
    /// </summary>
    public static bool TryBrowseFolder(ProjectFile project, out string folder)
    {
        // The browser starts in the project's base directory with the project name in its prompt.
        // A trailing backslash is added so callers can append file names, e.g. D:\Runs becomes
        // D:\Runs\. Cancelling, or any exception such as the one a null project causes, returns
        // false with folder left null; exceptions are also shown in a dialog.
        folder = null;
        try
        {
            string description = string.Format(Localizer2.GetLocalizedString("2405"), project.ProjectName);
            LayerExporter folderBrowser = new LayerExporter();
            if (folderBrowser.SelectFile(description, null, project.BaseDirectory, AppContext.MainForm, null))
            {
                folder = folderBrowser.CurrentFile();
                if (!folder.EndsWith("\\"))
                {
                    folder += "\\";
                }
                return true;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }

    /// <summary>
    /// Moves the files of the selected scenarios to a chosen folder
    /// </summary>
    public static void MoveScenarios(ProjectFile project, NGalleryPanel galleryPanel)
    {
        // Validation runs before the folder prompt, so a rejected selection never asks for a
        // folder. Each file is moved through Backstage.smethod_12, which returns the new path; on
        // success the gallery item and the project's scenario are pointed at it, and the open
        // project through ApplyRename. Items are handled last to first as in DeleteScenarios, and
        // messages are logged in the finally block.
        StringBuilder stringBuilder = new StringBuilder();
        string title = Localizer2.GetLocalizedString("8146");
        bool project_changed = false;
        try
        {
            List<NGalleryItem> selectedItems;
            if (!HasFileToUpdateByIntegrity(project, galleryPanel, title, true, out selectedItems))
            {
                return;
            }
            ProjectFile scenarioProject = null;
            string projectFolder;
            if (!TryBrowseFolder(project, out projectFolder))
            {
                return;
            }
            for (int i = selectedItems.Count - 1; i >= 0; i--)
            {
                NGalleryItem nGalleryItem = selectedItems[i];
                string gItemFileName = GetNGalleryItemFileName(nGalleryItem);
                scenarioProject = new ProjectFile(gItemFileName, false);
                string newProjectFile;
                if (Backstage.smethod_12(title, scenarioProject, gItemFileName, projectFolder, ReportSection.Value0, stringBuilder, out newProjectFile))
                {
                    UpdateNGalleryItemForBackup(project, galleryPanel, nGalleryItem, gItemFileName, newProjectFile);
                    bool changed;
                    ApplyRename(project, gItemFileName, newProjectFile, out changed);
                    if (changed)
                    {
                        project_changed = true;
                    }
                }
            }
            SaveAndRefresh(project, project_changed);
        }
        catch (Exception ex)
        {
            stringBuilder.AppendLine(AppHelpers.GetExceptionDetails(ex));
        }
        finally
        {
            if (stringBuilder.Length > 0)
            {
                AppContext.MainForm.WriteLogMessage(stringBuilder.ToString(), title);
            }
        }
    }

    private void renameCommand_Click(object sender, CommandEventArgs e)
    {
        RenameScenario(formMain.gclass1_0, lstFile);
    }

    /// <summary>
    /// Works only on a single accepted item; with more than one, nothing further happens after
    /// validation. The new path comes back from Backstage.smethod_14.
    /// </summary>
    public static void RenameScenario(ProjectFile project, NGalleryPanel galleryPanel)
    {
        try
        {
            string title = Localizer2.GetLocalizedString("8147");
            List<NGalleryItem> selectedItems;
            if (!HasFileToUpdateByIntegrity(project, galleryPanel, title, true, out selectedItems))
            {
                return;
            }
            if (selectedItems.Count == 1)
            {
                NGalleryItem nGalleryItem = selectedItems[0];
                string gItemFileName = GetNGalleryItemFileName(nGalleryItem);
                ProjectFile scenarioProject = new ProjectFile(gItemFileName, false);
                // The temporary project opened for the scenario is given project.Scenarios before
                // Backstage.smethod_14 runs with it.
                scenarioProject.Scenarios = project.Scenarios;
                string newProjectFile;
                if (Backstage.smethod_14(title, scenarioProject, gItemFileName, ReportSection.Value0, out newProjectFile))
                {
                    // On success the panel item and the project's scenario are updated first, then
                    // the open project and its loaded results through ApplyRename, then the
                    // refresh.
                    UpdateNGalleryItemForBackup(project, galleryPanel, nGalleryItem, gItemFileName, newProjectFile);
                    bool changed;
                    ApplyRename(project, gItemFileName, newProjectFile, out changed);
                    SaveAndRefresh(project, changed);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Points the open project's scenario and its loaded results at the new file name
    /// </summary>
    internal static void ApplyRename(ProjectFile project, string fileName, string newName, out bool project_changed)
    {
        // Acts only when IsSwmmEngine is true. When the project passed in is the open project,
        // both shown callers have already updated its scenario through
        // UpdateNGalleryItemForBackup, so only the flag is set; otherwise the open project's
        // matching scenario gets the new FilePath and a fresh ProjectFile.
        int scenarioIndex;
        FormMain mainForm = AppContext.MainForm;
        project_changed = false;
        if (mainForm.IsSwmmEngine())
        {
            if (mainForm.gclass1_0 == project)
            {
                project_changed = true;
            }
            else
            {
                for (scenarioIndex = 0; scenarioIndex < mainForm.gclass1_0.Scenarios.Count; scenarioIndex++)
                {
                    ProjectScenario scenario = mainForm.gclass1_0.Scenarios[scenarioIndex];
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(scenario.InputPath, fileName))
                    {
                        project_changed = true;
                        scenario.FilePath = newName;
                        scenario.gclass1_0 = new ProjectFile(newName, false);
                        break;
                    }
                }
            }
            if (project_changed)
            {
                // When something changed, the loaded results of the old name, e.g. s1.out for
                // s1.inp, are looked up among the IsScenario entries; method_12 is called with the
                // new .out path, then the old entry is removed at the index found.
                string path = Path.ChangeExtension(fileName, ".out");
                for (scenarioIndex = 0; scenarioIndex < mainForm.GetContext().list_0.Count; scenarioIndex++)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(path, mainForm.GetContext().list_0[scenarioIndex].FilePath) && mainForm.GetContext().list_0[scenarioIndex].IsScenario)
                    {
                        path = Path.ChangeExtension(newName, ".out");
                        PCSWMM.FileType fileType;
                        mainForm.GetContext().method_12(path, false, true, out fileType);
                        mainForm.GetContext().list_0.RemoveAt(scenarioIndex);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A change to the open project refreshes its linked scenarios and the status details and ends
    /// there; otherwise only the given project, if any, refreshes its linked scenarios.
    /// </summary>
    internal static void SaveAndRefresh(ProjectFile project, bool project_changed)
    {
        if (project_changed)
        {
            FormMain mainForm = AppContext.MainForm;
            mainForm.gclass1_0.RefreshLinkedScenarios();
            mainForm.ResetStatusDetails();
            return;
        }
        if (project != null)
        {
            project.RefreshLinkedScenarios();
        }
    }

    /// <summary>
    /// Points one scenario of the given project and its gallery item at newName. The scenario is
    /// found by its old InputPath; if none matches, neither it nor the item changes. The Tag must
    /// be updated because GetNGalleryItemFileName reads the path from it, and the text is rebuilt
    /// because it shows the scenario's BaseName.
    /// </summary>
    private static void UpdateNGalleryItemForBackup(ProjectFile project, NGalleryPanel galleryPanel, NGalleryItem item, string fileName, string newName)
    {
        int scenarioIndex;
        for (scenarioIndex = 0; scenarioIndex < project.Scenarios.Count; scenarioIndex++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(project.Scenarios[scenarioIndex].InputPath, fileName))
            {
                break;
            }
        }
        if (scenarioIndex >= project.Scenarios.Count)
        {
            return;
        }
        project.Scenarios[scenarioIndex].FilePath = newName;
        project.Scenarios[scenarioIndex].gclass1_0 = new ProjectFile(newName, false);
        item.Label.Text = GetNGalleryItemHtml(project.Scenarios[scenarioIndex]);
        item.Label.Tag = newName;
        item.Label.TooltipText = newName;
        galleryPanel.Refresh();
    }

    private void pushCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            // Collects the selected files, skipping the open project's own input file and
            // duplicates, each mapped to its gallery index; keys ignore case. Example: items 0 and
            // 2 selected with item 0 being the open project's file gives one entry, the file of
            // item 2 mapped to 2. The popup closes before ShowPushChangesDialog opens.
            Dictionary<string, int> targetIndexes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            string fileName;
            for (int i = 0; i < this.lstFile.Items.Count; i++)
            {
                if (this.lstFile.Items[i].Selected)
                {
                    fileName = GetNGalleryItemFileName(this.lstFile.Items[i]);
                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(this.formMain.gclass1_0.InputFilePath, fileName) && !targetIndexes.ContainsKey(fileName))
                    {
                        targetIndexes.Add(fileName, i);
                    }
                }
            }
            btnClose_Click(null, null);
            this.formMain.ShowPushChangesDialog(targetIndexes, false);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void removeCommand_Click(object sender, CommandEventArgs e)
    {
        RemoveScenarios(formMain.gclass1_0, lstFile);

    }

    /// <summary>
    /// Takes scenarios off the list without touching their files, so checkExists is false and
    /// missing files can still be removed, while the open project's own file is still rejected.
    /// Items go last to first and the selection moves to firstIndex or to the new last item, as in
    /// DeleteScenarios.
    /// </summary>
    public static void RemoveScenarios(ProjectFile project, NGalleryPanel galleryPanel)
    {
        string title = Localizer2.GetLocalizedString("8144");
        bool project_changed = false;
        try
        {
            List<NGalleryItem> ngalleryItems;
            if (ScenarioManager.HasFileToUpdateByIntegrity(project, galleryPanel, title, false, out ngalleryItems))
            {
                int firstIndex = ngalleryItems[0].Index;
                for (int i = ngalleryItems.Count - 1; i >= 0; i--)
                {
                    bool changed;
                    ScenarioManager.RemoveNGalleryItemByIndex(galleryPanel, ngalleryItems[i].Index, project, out changed);
                    if (changed)
                    {
                        project_changed = true;
                    }
                }
                int selectIndex = firstIndex;
                if (galleryPanel.Items.Count > 0)
                {
                    if (selectIndex >= galleryPanel.Items.Count)
                    {
                        selectIndex = galleryPanel.Items.Count - 1;
                    }
                    galleryPanel.Items[selectIndex].Selected = true;
                }
                ScenarioManager.SaveAndRefresh(project, project_changed);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// When method_0 or method_1 of the realtime run manager returns true, its help is shown
    /// instead. Otherwise the scenario count before and after AddLayerFiles decides whether the
    /// list is rebuilt, so an addition that adds nothing leaves the gallery as it is.
    /// </summary>
    private void addLayerFilesCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
            {
                if (this.formMain.gclass1_0 == null)
                {
                    return;
                }
                int count = this.formMain.gclass1_0.Scenarios.Count;
                this.formMain.gclass1_0.AddLayerFiles();
                if (this.formMain.gclass1_0.Scenarios.Count > count)
                {
                    this.RefreshList();
                }
                return;
            }
            else
            {
                this.formMain.GetRealtimeRunManager().ShowHelp();
                return;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Same guard and count comparison as addLayerFilesCommand_Click, around CreateNewScenario; the
    /// string it returns in text is not used here.
    /// </summary>
    private void newScenarioCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
            {
                if (this.formMain.gclass1_0 == null)
                {
                    return;
                }
                int count = this.formMain.gclass1_0.Scenarios.Count;
                string text;
                this.formMain.gclass1_0.CreateNewScenario(out text, false, true);
                if (this.formMain.gclass1_0.Scenarios.Count > count)
                {
                    this.RefreshList();
                }
                return;
            }
            else
            {
                this.formMain.GetRealtimeRunManager().ShowHelp();
                return;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Needs at least one event in the main form's graph; otherwise a message is shown and the
    /// popup stays open. The popup closes before the dialog is shown with true, while
    /// scenarioDialogCommand_Click passes false.
    /// </summary>
    private void checkedScenarioDialogCommand_Click(object sender, CommandEventArgs e)
    {
        if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
        {
            if (this.formMain.Graph.EventsManager.EventCount() == 0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4670"), MessageBoxIcon.Hand);
                return;
            }
            this.btnClose_Click(null, null);
            this.formMain.ShowScenarioDialog(true);
            return;
        }
        else
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }
    }

    /// <summary>
    /// Requests cancellation of a running file check before the popup closes.
    /// </summary>
    private void btnClose_Click(object sender, EventArgs e)
    {
        if (this.m_backgroundWorker.IsBusy)
        {
            this.m_backgroundWorker.CancelAsync();
        }
        base.ClosePopup();
    }

    /// <summary>
    /// Handles the result of the background file check. When every file exists it returns at once;
    /// otherwise ReportMissingFiles may remove scenarios, and the gallery is rebuilt only when its
    /// item count no longer matches the scenario count, reselecting the previous single selection
    /// by name. Reading e.Result rethrows an exception from DoWork, which here is only written to
    /// the console.
    /// </summary>
    private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        string fileName = null;
        try
        {
            bool[] array = (bool[])e.Result;
            int i;
            for (i = 0; i < array.Length; i++)
            {
                if (!array[i])
                {
                    break;
                }
            }
            if (i >= array.Length)
            {
                return;
            }
            ScenarioManager.ReportMissingFiles(this.Title, array);
            if (this.lstFile.Items.Count == this.formMain.gclass1_0.Scenarios.Count)
            {
                return;
            }
            if (this.lstFile.SelectedItems != null && this.lstFile.SelectedItems.Length == 1)
            {
                fileName = GetNGalleryItemFileName(this.lstFile.SelectedItems[0]);
            }
            ReloadList();
            if (!string.IsNullOrEmpty(fileName))
            {
                SelectItemByFileName(fileName);
            }
            SetTaskState();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Runs off the UI thread and records File.Exists for each scenario input path in list order;
    /// index i of the result belongs to scenario i at the time of the check, and ReportMissingFiles
    /// rejects an array whose length differs from the current count.
    /// </summary>
    private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        bool[] array = new bool[formMain.gclass1_0.Scenarios.Count];
        for (int i = 0; i < formMain.gclass1_0.Scenarios.Count; i++)
        {
            array[i] = File.Exists(formMain.gclass1_0.Scenarios[i].InputPath);
        }
        e.Result = array;
    }

    /// <summary>
    /// Checks whether the files of all scenarios exist on disk
    /// </summary>
    internal static void CheckFileExistence(string title)
    {
        // The same check as backgroundWorker_DoWork, but run on the calling thread and reported
        // straight away.
        FormMain mainForm = AppContext.MainForm;
        bool[] array = new bool[mainForm.gclass1_0.Scenarios.Count];
        for (int i = 0; i < mainForm.gclass1_0.Scenarios.Count; i++)
        {
            array[i] = File.Exists(mainForm.gclass1_0.Scenarios[i].InputPath);
        }
        ReportMissingFiles(title, array);
    }


    /// <summary>
    /// Lists the missing scenario files and lets the user remove them from the project
    /// </summary>
    internal static void ReportMissingFiles(string title, bool[] exists)
    {
        // Does nothing for a null array or for one whose length no longer matches the scenario
        // count. Up to 29 missing names are listed, joined by <br/>, and the rest are summed into
        // one line; e.g. 35 missing files give 29 names and a count of 6.
        int missingCount = 0;
        string inputPath;
        StringBuilder stringBuilder = new StringBuilder();
        List<int> missingIndexes = new List<int>();
        FormMain mainForm = AppContext.MainForm;
        if (exists != null)
        {
            if (exists.Length != mainForm.gclass1_0.Scenarios.Count)
            {
                return;
            }
            int unlistedCount = 0;
            for (int i = 0; i < mainForm.gclass1_0.Scenarios.Count; i++)
            {
                inputPath = mainForm.gclass1_0.Scenarios[i].InputPath;
                if (!exists[i])
                {
                    if (missingCount < 29)
                    {
                        if (missingCount > 0)
                        {
                            stringBuilder.Append("<br/>");
                        }
                        stringBuilder.AppendLine(Path.GetFileNameWithoutExtension(inputPath));
                    }
                    else
                    {
                        unlistedCount++;
                    }
                    missingCount++;
                    missingIndexes.Add(i);
                }
            }
            if (missingCount == 0)
            {
                return;
            }
            if (unlistedCount > 0)
            {
                stringBuilder.Append("<br/>");
                stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("8148"), unlistedCount));
            }
            string message;
            if (missingCount == 1)
            {
                message = Localizer2.GetLocalizedString("8149");
            }
            else
            {
                message = string.Format(Localizer2.GetLocalizedString("8150"), missingCount);
            }
            int choice;
            if (!ScenarioManager.AskMissingFilesAction(title, message, missingCount, stringBuilder.ToString(), out choice))
            {
                return;
            }
            // Only choice 1 changes the project: missing scenarios are removed from the highest
            // index down so the stored indexes stay valid, e.g. 2 and 5 are removed as 5 then 2,
            // and then status, linked scenarios and the backstage project list are updated.
            if (choice == 1)
            {
                for (int i = missingIndexes.Count - 1; i >= 0; i--)
                {
                    mainForm.gclass1_0.Scenarios.RemoveAt(missingIndexes[i]);
                }
                mainForm.ResetStatusDetails();
                mainForm.gclass1_0.RefreshLinkedScenarios();
                mainForm.BackstageView.MarkProjectsStale();
            }
            return;
        }
    }

    /// <summary>
    /// Asks whether to remove the missing files from the list (1) or relocate them (2)
    /// </summary>
    private static bool AskMissingFilesAction(string title, string message, int missingCount, string details, out int choice)
    {
        // Adds two command buttons with ids 1 and 2, their headings formatted with the palette's
        // control text color as hex, singular or plural by missingCount. Any other result, such as
        // closing the dialog, returns false with choice holding that result. An exception is shown
        // with its stack trace and also returns false.
        choice = -1;
        try
        {
            string style = AppHelpers.ColorToHex(Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlText);
            TaskDialog taskDialog = new TaskDialog(null);
            string heading;
            if (missingCount == 1)
            {
                heading = string.Format(Localizer2.GetLocalizedString("8151"), style);
            }
            else
            {
                heading = string.Format(Localizer2.GetLocalizedString("8152"), style);
            }
            taskDialog.AddButton(1, global::PCSWMM.Properties.Resources.remove48, heading);
            if (missingCount == 1)
            {
                heading = string.Format(Localizer2.GetLocalizedString("8153"), style);
            }
            else
            {
                heading = string.Format(Localizer2.GetLocalizedString("8154"), style);
            }
            taskDialog.AddButton(2, global::PCSWMM.Properties.Resources.greenCheckMark48, heading);
            taskDialog.ConfigureDialogWithDetails(title, message, details, TaskDialogButtons.None, 1);
            choice = taskDialog.ShowDialog();
            if (choice != 1 && choice != 2)
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(ex.Message + ex.StackTrace, MessageBoxIcon.Hand);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Starts the background existence check and focuses the gallery. BackgroundWorker throws
    /// InvalidOperationException if this is called while a previous check is still running.
    /// </summary>
    internal void StartFileCheck()
    {
        this.m_backgroundWorker.RunWorkerAsync();
        this.ActiveControl = this.lstFile;
    }

    /// <summary>
    /// Closes the popup first, then opens the scenario dialog with false.
    /// </summary>
    private void scenarioDialogCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            this.btnClose_Click(null, null);
            this.formMain.ShowScenarioDialog(false);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void sourceTracingCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            // Closes the popup before the source tracing dialog opens.
            this.btnClose_Click(null, null);
            this.formMain.ShowSourceTracingDialog();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    #endregion Interactions

    /// <summary>
    /// The context menu is never added to Controls, so it is disposed here explicitly before the
    /// base class disposes the panel.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        AppHelpers.DisposeContextMenu(this.contextMenu);
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Main form read once in the constructor; its gclass1_0 is the open project whose Scenarios
    /// this panel lists and reorders.
    /// </summary>
    private FormMain formMain;
    /// <summary>
    /// Toolbar commands; SetTaskState sets their Enabled state after each selection change or list
    /// rebuild.
    /// </summary>
    private NCommand changeOrderCommand;
    private NCommand moveTopCommand;
    private NCommand moveUpCommand;
    private NCommand moveDownCommand;
    private NCommand moveBottomCommand;
    private NCommand removeCommand;
    private NCommand deleteCommand;
    private NCommand renameCommand;
    private NCommand moveCommand;
    private NCommand pushCommand;
    /// <summary>
    /// Context menu twins of the toolbar commands; they share the same handlers and copy Enabled on
    /// each right-click.
    /// </summary>
    private NCommand contextMoveTopCommand;
    private NCommand contextMoveUpCommand;
    private NCommand contextMoveDownCommand;
    private NCommand contextMoveBottomCommand;
    private NCommand contextRemoveCommand;
    private NCommand contextDeleteCommand;
    private NCommand contextRenameCommand;
    private NCommand contextMoveCommand;
    private TimedContextMenu contextMenu;
    /// <summary>
    /// Entries of the commandOpenScenario dropdown; depending on IsEpanetEngine either
    /// sourceTracingCommand or the two scenario dialog commands stay null.
    /// </summary>
    private Nevron.UI.WinForm.Controls.NCommand newScenarioCommand;
    private Nevron.UI.WinForm.Controls.NCommand scenarioDialogCommand;
    private Nevron.UI.WinForm.Controls.NCommand checkedScenarioDialogCommand;
    private Nevron.UI.WinForm.Controls.NCommand addLayerFilesCommand;
    private Nevron.UI.WinForm.Controls.NCommand sourceTracingCommand;
    /// <summary>
    /// Runs the file existence check started by StartFileCheck and cancelled by btnClose_Click.
    /// </summary>
    private BackgroundWorker m_backgroundWorker;
    /// <summary>
    /// Gallery of scenarios; each item's label Tag holds the scenario file path that every command
    /// looks up.
    /// </summary>
    private GalleryDragPanel lstFile;
    private IContainer components;
    private NButton btnOpen;
    private StyledToolbar barCommands;
    private Nevron.UI.WinForm.Controls.NCommand commandOpenScenario;
    private Nevron.UI.WinForm.Controls.NButton btnClose;
}
