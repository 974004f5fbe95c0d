/*
 * Builds and runs the profile view's toolbar, keyboard navigation, animation recording and
 * in-place elevation edits. BuildToolbar creates the commands, wires their handlers and fills
 * three collections: the options bar, the panel-layout drop-down under CommandAbout and the
 * position submenu under CommandPrevious. The position handlers and CommandReset store their
 * choice under OverviewPositionKey or ShowOverviewKey through AppHelpers, and BuildToolbar reads
 * the position back at startup. Recording is split in three steps: CommandShare_Click opens the
 * setup window or stops recording, Invalidate starts recording, and ResetRecordCommand or
 * SetRecordingCommand switch the record button between its two looks. CommandSettings_Click writes
 * the value being edited back to the node or link shape and then propagates it.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Animate;
using System;
using System.Drawing;
using System.Windows.Forms;

public partial class ProfileView : UserControl, ITabHost, IListHost, IFavoriteStore, INamedLayer
{
    /// <summary>
    /// Returns before touching any label when there is no active project, so the labels keep what
    /// the last read set.
    /// </summary>
    private void LoadFileUnits()
    {
        if (mainForm.GetActiveProject() == null)
          return;
        // Reset runs before the read, so the loop below is the only source of label values for
        // this file.
        this.ResetUnitLabels();
        FileType fileType = this.mainForm.GetContext().GetSelectedFile();
        this.ReadDataUnits(fileType);
    }

    /// <summary>
    /// Scans every function of the file, and a function matching both a type and a category sets
    /// one label to its DataUnits with a leading space. The else-if chain lets one function set at
    /// most one label. If several functions match the same pair, the last one in Fns wins. A null
    /// file or a null Fns list leaves every label as it was and also skips the trimming step.
    /// </summary>
    private void ReadDataUnits(FileType fileType)
    {
        if (fileType == null || fileType.Fns == null)
          return;
        for (int index = 0; index < fileType.Fns.Count; ++index)
        {
          FunctionType functionType = fileType.Fns[index];
          // Example: a function for which TypeIs(AddLabel) and CategoryIs(PrintMenuTitle) are both
          // true, with DataUnits "m", sets FileNameText to " m".
          if (functionType.TypeIs(AppConstants.AddLabel) && functionType.CategoryIs(AppConstants.PrintMenuTitle))
            this.FileNameText = " " + functionType.DataUnits;
          else if (functionType.TypeIs(AppConstants.RemoveLabel) && functionType.CategoryIs(AppConstants.PrintMenuTitle))
            this.FolderText = " " + functionType.DataUnits;
          else if (functionType.TypeIs(AppConstants.MessageTitleText) && functionType.CategoryIs(AppConstants.SaveMenuLabel))
            this.DescriptionText = " " + functionType.DataUnits;
          else if (functionType.TypeIs(AppConstants.EditLabel) && functionType.CategoryIs(AppConstants.SaveMenuLabel))
            this.TitleText = " " + functionType.DataUnits;
          else if (functionType.TypeIs(ModelConstants.LegacyProjectKey()) && functionType.CategoryIs(AppConstants.SaveMenuLabel))
            this.MessageText = " " + functionType.DataUnits;
          else if (functionType.TypeIs(ModelConstants.ProjectKeyAlt()) && functionType.CategoryIs(AppConstants.SaveMenuLabel))
            this.SourceText = " " + functionType.DataUnits;
        }
        // Trimming is the last step, so it also sees the padding space added by the branches
        // above.
        this.TrimUnitStrings();
    }

    /// <summary>
    /// Only runs under the Chinese language setting. There it strips the padding space added in
    /// ReadDataUnits, and any other surrounding whitespace, from seven labels, including NameText,
    /// which ReadDataUnits never sets. The null-conditional calls keep unset labels null instead of
    /// throwing.
    /// </summary>
    private void TrimUnitStrings()
    {
      if (Localizer2.GetLanguage() != Localizer2.Languages.Chinese)
        return;
      this.NameText = this.NameText?.Trim();
      this.FileNameText = this.FileNameText?.Trim();
      this.FolderText = this.FolderText?.Trim();
      this.DescriptionText = this.DescriptionText?.Trim();
      this.TitleText = this.TitleText?.Trim();
      this.MessageText = this.MessageText?.Trim();
      this.SourceText = this.SourceText?.Trim();
    }

    /// <summary>
    /// A mouse press on the options bar comes before the command's click, so the main form's map
    /// and Dhgl tasks are stopped before any toolbar command runs.
    /// </summary>
    private void barOptions_MouseDown(object sender, MouseEventArgs e) => this.mainForm.StopMapAndDhglTasks();

    /// <summary>
    /// Tab moves the selection to the next renderer in gclass96_1 and Shift+Tab to the previous
    /// one, and both wrap around the ends. Escape switches to pan mode. Both Tab keys return true
    /// even when nothing is selected, so focus stays inside this control. All other keys go to the
    /// base handler.
    /// </summary>
    protected override bool ProcessDialogKey(Keys keyData)
    {
        int index1;
        if (keyData == Keys.Tab)
        {
            // With no array or a single renderer there is nothing to cycle, but the key is still
            // consumed.
            if (this.gclass96_1 != null && this.gclass96_1.Length > 1)
            {
                if (this.GetCurrentProfile() == null)
                {
                    this.SelectPanel(this.gclass96_1[0]);
                }
                else
                {
                    // Linear search for the current renderer. If it is not in the array, the loop
                    // ends at Length, the increment passes Length and the selection wraps to 0.
                    // Example: with three renderers and the current one at 2, index becomes 3 and
                    // wraps to 0.
                    for (index1 = 0; index1 < this.gclass96_1.Length; ++index1)
                    {
                        if (this.gclass96_1[index1] == this.GetCurrentProfile())
                            break;
                    }
                    ++index1;
                    if (index1 >= this.gclass96_1.Length)
                        index1 = 0;
                    this.SelectPanel(this.gclass96_1[index1]);
                }
            }
            return true;
        }
        if (keyData == (Keys.Tab | Keys.Shift))
        {
          if (this.gclass96_1 != null && this.gclass96_1.Length > 1)
          {
            if (this.GetCurrentProfile() == null)
            {
              this.SelectPanel(this.gclass96_1[0]);
            }
            else
            {
              // Same search backwards. A renderer that is not found leaves index at Length, so the
              // decrement selects the last entry. Example: current at 0 gives -1, which wraps to
              // Length - 1.
              for (index1 = 0; index1 < this.gclass96_1.Length && this.gclass96_1[index1] != this.GetCurrentProfile(); ++index1)
                ;
              --index1;
              if (index1 < 0)
                index1 = this.gclass96_1.Length - 1;
              this.SelectPanel(this.gclass96_1[index1]);
            }
          }
          return true;
        }
        switch (keyData)
        {
            case Keys.Escape:
                this.SetPanMode(true);
                return true;
            default:
                return base.ProcessDialogKey(keyData);
        }
    }

    /// <summary>
    /// Marks only the given renderer as collecting and clears the flag on all others. A renderer
    /// that is not in gclass96_1 gets no flag set here. The current profile is replaced only when
    /// it differs, and the stable view is refreshed only then and only while IsCommand5On is true.
    /// The profile panel is redrawn in every case.
    /// </summary>
    private void SelectPanel(ProfileRenderer renderer)
    {
      if (this.gclass96_1 != null)
      {
        for (int index = 0; index < this.gclass96_1.Length; ++index)
        {
          if (renderer == this.gclass96_1[index])
            renderer.IsCollecting = true;
          else
            this.gclass96_1[index].IsCollecting = false;
        }
      }
      if (this.GetCurrentProfile() != renderer)
      {
        this.SetCurrentProfile(renderer);
        if (this.mainForm.GIStable.IsCommand5On())
          this.mainForm.RefreshStableView();
      }
      this.RefreshProfilePanel();
    }

    /// <summary>
    /// While CommandShare is checked, which means recording is active, the hover name and state are
    /// kept and no redraw happens. Otherwise hover is cleared and the panel is redrawn.
    /// </summary>
    private void pnlProfile_MouseLeave(object sender, EventArgs e)
    {
      if (this.CommandShare.Checked)
        return;
      this.HoverItemName = (string) null;
      this.HoverState = false;
      this.RefreshProfilePanel();
    }

    /// <summary>
    /// Lays out the bottom strip of spltMain. Panel2 gets a scaled height of 37, barAnimate is
    /// centered vertically in it, AnimateControl starts 10 px right of barAnimate and lblTime
    /// follows AnimateControl. Heights below 100 skip the whole layout. Example: Panel2 width 800,
    /// barAnimate at X 0 and 120 wide gives num 130. With x1 at 140, AnimateControl is 800 - 130 -
    /// 10 - 140 = 520 wide, and lblTime goes at X 660.
    /// </summary>
    private void pnlMain_Resize(object sender, EventArgs e)
    {
        int x1 = AppHelpers.ScaleHorizontal(140);
        if (this.pnlMain.Height < 100)
          return;
        // The space reserved on the right is never narrower than lblTime itself.
        if (x1 < this.lblTime.Width)
          x1 = this.lblTime.Width;
        int x2 = AppHelpers.ScaleVertical(37);
        this.spltMain.SplitterDistance = this.pnlMain.Height - x2;
        this.barAnimate.Location = new Point(0, (x2 - this.barAnimate.Height) / 2);
        int width = this.spltMain.Panel2.ClientRectangle.Width;
        int num = this.barAnimate.Location.X + this.barAnimate.Width + 10;
        this.AnimateControl.Location = new Point(num, 3);
        // When x3 is 10 or less, AnimateControl keeps its old width, but lblTime's X is still
        // computed from x3.
        int x3 = width - num - 10 - x1;
        if (x3 > 10)
          this.AnimateControl.Width = x3;
        int x4 = num + x3 + 10;
        int y = (this.lblTime.Parent.Height - this.lblTime.Height) / 2;
        this.lblTime.Location = new Point(x4, y);
    }

    /// <summary>
    /// Creates most toolbar commands, attaches their handlers and fills the command collections. It
    /// also restores the saved position choice and creates BusyLabel, Recorder and the record
    /// command. The handlers later in this file read gcontrol7_0, Recorder, CommandShare and the
    /// position commands, so this method must run before any of them fire. UseSmallToolbarIcons
    /// runs last, after every command exists.
    /// </summary>
    private void BuildToolbar()
    {
      this.AnimatePlayCommand.Properties.ImageInfo.Image = (Image) PCSWMM.Properties.Resources.Play24;
      this.AnimateStepCommand.Properties.ImageInfo.Image = (Image) PCSWMM.Properties.Resources.Next24;
      this.AnimateStopCommand.Properties.ImageInfo.Image = (Image) PCSWMM.Properties.Resources.Stop24;
      this.AnimateRewindCommand.Properties.ImageInfo.Image = (Image) PCSWMM.Properties.Resources.Back24;
      // The selector is placed at a fixed, unscaled location and width, and only its height is
      // scaled.
      this.gcontrol7_0 = new ProfileSelector();
      this.gcontrol7_0.Location = new System.Drawing.Point(288, 8);
      this.gcontrol7_0.Size = new System.Drawing.Size(300, AppHelpers.ScaleVertical(21));
      // Registers this view as the IFavoriteStore that backs the selector's favorite entry.
      this.gcontrol7_0.AddFavorite(Localizer2.GetLocalizedString("5897"), Localizer2.GetLocalizedString("475"), ButtonStyle.const_0, (IFavoriteStore) this);
      this.toolbarDecorator.Controls.Add((Control) this.gcontrol7_0);
      this.barOptions.ImageTextRelation = Nevron.UI.ImageTextRelation.ImageAboveText;
      // The info command opens its drop-down on click, and CommandInfo_Popup handles the popup.
      this.CommandInfo = new NCommand();
      this.CommandInfo.Properties.MenuOptions.Shadow = false;
      this.CommandInfo.Properties.DropDownBehavior = DropDownBehavior.HandleClick;
      this.CommandInfo.Properties.ImageInfo.DrawMode = ImageDrawMode.Centered;
      this.CommandInfo.Properties.ShowArrowStyle = ShowArrowStyle.WhenChecked;
      this.CommandInfo.Properties.TooltipHeading = false;
      this.CommandInfo.Popup += new CommandEventHandler(this.CommandInfo_Popup);
      this.CommandPrint.Properties.TooltipHeading = false;
      this.CommandPrint.Click += new CommandEventHandler(this.TemplateCommand_Click);
      this.CommandDescribe = new NCommand();
      this.CommandDescribe.Checked = true;
      this.CommandDescribe.Properties.TooltipHeading = false;
      this.CommandDescribe.Properties.BeginGroup = true;
      this.CommandDescribe.Click += new CommandEventHandler(this.CommandDescribe_Click);
      this.CommandPreview.Properties.TooltipHeading = false;
      this.CommandPreview.Click += new CommandEventHandler(this.CommandPreview_Click);
      this.CommandRefresh = new NCommand();
      this.CommandRefresh.Properties.TooltipHeading = false;
      this.CommandRefresh.Click += new CommandEventHandler(this.CommandRefresh_Click);
      // Clearing first leaves the drop-down with exactly the four layout commands added below.
      this.CommandAbout.Commands.Clear();
      this.CommandAbout.Properties.MenuOptions.Shadow = false;
      this.CommandAbout.Properties.Style = CommandStyle.DropDown;
      this.CommandAbout.Properties.DropDownBehavior = DropDownBehavior.HandleClick;
      this.CommandAbout.Properties.TooltipHeading = false;
      this.CommandAbout.Properties.ShowArrowStyle = ShowArrowStyle.WhenChecked;
      // Without a loaded network the layout drop-down is disabled. CommandFit_Click checks the
      // same flag again.
      if (!FormMain.IsNetworkLoaded)
      {
        this.CommandAbout.Properties.TooltipImage = false;
        this.CommandAbout.Enabled = false;
      }
      this.CommandFilter = new NCommand();
      this.CommandFilter.Properties.ImageInfo.Image = (Image) PCSWMM.Properties.Resources.onePanel16;
      this.CommandFilter.Click += new CommandEventHandler(this.OnePanelCommand_Click);
      this.CommandZoomIn = new NCommand();
      this.CommandZoomIn.Properties.ImageInfo.Image = (Image) PCSWMM.Properties.Resources.twoPanel16;
      this.CommandZoomIn.Click += new CommandEventHandler(this.TwoPanelCommand_Click);
      this.CommandZoomOut = new NCommand();
      this.CommandZoomOut.Properties.ImageInfo.Image = (Image) PCSWMM.Properties.Resources.horiz_16;
      this.CommandZoomOut.Click += new CommandEventHandler(this.HorizontalPanelCommand_Click);
      this.CommandFit = new NCommand();
      this.CommandFit.Properties.ImageInfo.Image = (Image) PCSWMM.Properties.Resources.fourPanel16;
      this.CommandFit.Click += new CommandEventHandler(this.CommandFit_Click);
      // The four panel-layout choices are one panel, two panels, horizontal and four panels, each
      // with its own click handler.
      ListBoxExtensions.AddCommands(this.CommandAbout.Commands, new NCommand[4]
      {
        this.CommandFilter,
        this.CommandZoomIn,
        this.CommandZoomOut,
        this.CommandFit
      });
      this.CommandSettings = new NCommand();
      this.CommandSettings.Properties.TooltipHeading = false;
      this.CommandSettings.Properties.BeginGroup = true;
      this.CommandSettings.Click += new CommandEventHandler(this.CommandSettings_Click);
      this.CommandReset = new NCommand();
      this.CommandReset.Click += new CommandEventHandler(this.CommandReset_Click);
      // CommandOpenFile, CommandHelp and CommandSaveAs use shared handlers. CommandHelp and
      // CommandImport both call ResetViewCommand_Click, and CommandSaveAs and CommandEdit both
      // call PropertiesCommand_Click.
      this.CommandOpenFile.Properties.TooltipHeading = false;
      this.CommandOpenFile.Properties.BeginGroup = false;
      this.CommandOpenFile.Click += new CommandEventHandler(this.RefreshDataCommand_Click);
      this.CommandHelp = new NCommand();
      this.CommandHelp.Properties.TooltipHeading = false;
      this.CommandHelp.Click += new CommandEventHandler(this.ResetViewCommand_Click);
      this.CommandSaveAs.Properties.TooltipHeading = false;
      this.CommandSaveAs.Click += new CommandEventHandler(this.PropertiesCommand_Click);
      this.CommandOverview.Properties.BeginGroup = false;
      this.CommandOverview.Properties.TooltipHeading = false;
      // Toggle style lets CommandOverview show a checked state, which ToggleMainPanel flips.
      this.CommandOverview.Properties.Style = CommandStyle.Toggle;
      this.CommandOverview.Properties.ShowArrowStyle = ShowArrowStyle.WhenChecked;
      this.CommandOverview.Click += new CommandEventHandler(this.CommandOverview_Click);
      // The order of this array is the order of the commands on the options bar.
      this.barOptions.Commands.Clear();
      ListBoxExtensions.AddCommands((NCommandCollection) this.barOptions.Commands, new NCommand[11]
      {
        this.CommandInfo,
        this.CommandPrint,
        this.CommandDescribe,
        this.CommandPreview,
        this.CommandRefresh,
        this.CommandSettings,
        this.CommandOpenFile,
        this.CommandHelp,
        this.CommandAbout,
        this.CommandSaveAs,
        this.CommandOverview
      });
      this.CommandCopy = new NCommand();
      this.CommandCopy.Click += new CommandEventHandler(this.CommandCopy_Click);
      this.CommandPaste = new NCommand();
      this.CommandPaste.Click += new CommandEventHandler(this.SyncCommand_Click);
      this.CommandRename = new NCommand();
      this.CommandRename.Click += new CommandEventHandler(this.RefreshCommand_Click);
      this.CommandSave = new NCommand();
      this.CommandSave.Properties.BeginGroup = true;
      this.CommandSave.Click += new CommandEventHandler(this.RedrawCommand_Click);
      this.CommandExport = new NCommand();
      this.CommandExport.Click += new CommandEventHandler(this.ExportCommand_Click);
      this.CommandImport = new NCommand();
      this.CommandImport.Properties.BeginGroup = true;
      this.CommandImport.Click += new CommandEventHandler(this.ResetViewCommand_Click);
      this.ChangeStepToggle = new NCommand();
      this.ChangeStepToggle.Click += new CommandEventHandler(this.ChangeStepToggle_Click);
      this.CommandEdit = new NCommand();
      this.CommandEdit.Click += new CommandEventHandler(this.PropertiesCommand_Click);
      // CommandNext_Click acts only when this menu's isRecentlyShown flag is set.
      this.gclass84_0 = new TimedContextMenu();
      this.CommandOpen = new NCommand();
      this.CommandOpen.Click += new CommandEventHandler(this.ChooseProfileCommand_Click);
      this.CommandClose = new NCommand();
      this.CommandClose.Click += new CommandEventHandler(this.CommandClose_Click);
      this.CommandNext = new NCommand();
      this.CommandNext.Click += new CommandEventHandler(this.CommandNext_Click);
      this.CommandPrevious = new NCommand();
      this.CommandStart = new NCommand();
      this.CommandStart.Properties.BeginGroup = true;
      this.CommandStart.Click += new CommandEventHandler(this.CommandStart_Click);
      this.CommandEnd = new NCommand();
      this.CommandEnd.Click += new CommandEventHandler(this.CommandEnd_Click);
      this.CommandPause = new NCommand();
      this.CommandPause.Click += new CommandEventHandler(this.CommandPause_Click);
      this.CommandStep = new NCommand();
      this.CommandStep.Click += new CommandEventHandler(this.CommandStep_Click);
      this.CommandLayers = new NCommand();
      this.CommandLayers.Click += new CommandEventHandler(this.CommandLayers_Click);
      // These four position choices form the submenu of CommandPrevious. CommandNext is not among
      // them, but it is the default choice selected below.
      ListBoxExtensions.AddCommands(this.CommandPrevious.Commands, new NCommand[4]
      {
        this.CommandEnd,
        this.CommandPause,
        this.CommandStep,
        this.CommandLayers
      });
      // The saved value is compared with each command's current Text, which is the same string the
      // click handlers store. An empty or unmatched value falls back to CommandNext.
      string str = AppHelpers.ReadRegistryString("Profile", "General", OverviewPositionKey, string.Empty);
      if (str == this.CommandEnd.Properties.Text)
        this.CommandEnd.Checked = true;
      else if (str == this.CommandPause.Properties.Text)
        this.CommandPause.Checked = true;
      else if (str == this.CommandStep.Properties.Text)
        this.CommandStep.Checked = true;
      else if (str == this.CommandLayers.Properties.Text)
        this.CommandLayers.Checked = true;
      else
        this.CommandNext.Checked = true;
      this.BusyLabel = new System.Windows.Forms.Label();
      this.BusyLabel.AutoSize = true;
      this.BusyLabel.BackColor = System.Drawing.Color.Transparent;
      this.toolbarDecorator.Controls.Add((Control) this.BusyLabel);
      // Recorder is created here, and IsVideoReady returns false until it exists.
      this.Recorder = new Video();
      this.CommandShare = new NCommand();
      this.CommandShare.Properties.TooltipHeading = false;
      // The record command starts unchecked, showing the record image and text.
      ResetRecordCommand(this.CommandShare);
      // The record command is wired and added to the animation bar only when a network is loaded.
      if (FormMain.IsNetworkLoaded)
      {
        this.CommandShare.Click += new CommandEventHandler(this.CommandShare_Click);
        this.barAnimate.Commands.Add(this.CommandShare);
      }
      this.UseSmallToolbarIcons();
    }

    /// <summary>
    /// With a current profile, this clears the chart, deselects the selector entry (-1), forgets
    /// the last index and element id, disables Play, and then lays out, redraws and updates the
    /// command states. Exceptions are shown in an error dialog instead of leaving the event
    /// handler.
    /// </summary>
    private void CommandClose_Click(object sender, CommandEventArgs e)
    {
      try
      {
        if (this.GetCurrentProfile() == null)
          return;
        this.GetCurrentProfile().ResetChart();
        this.gcontrol7_0.SelectedIndex(-1);
        this.LastSelectedIndex = -1;
        this.AnimatePlayCommand.Enabled = false;
        this.LastElementId = (string) null;
        this.ResetLayout();
        this.RefreshProfilePanel();
        this.UpdateCommandStates();
      }
      catch (Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, (string) null);
      }
    }

    /// <summary>
    /// Checked means recording is active: SetRecordingCommand sets it in Invalidate, and
    /// ResetRecordCommand clears it. A click while recording stops playback or the timer, resets
    /// the button, builds the video, re-enables the animation controls, restores gradient fills if
    /// they were turned off, and lays out the full panel. A click while idle stops playback and
    /// opens the video setup window.
    /// </summary>
    private void CommandShare_Click(object sender, CommandEventArgs e)
    {
        if (this.CommandShare.Checked)
        {
          // If playback is running it is toggled off. Otherwise an enabled timer is switched off
          // directly.
          if (this.IsPlaying)
            this.TogglePlayback();
          else if (this.PlaybackTimer != null && this.PlaybackTimer.Enabled)
            this.PlaybackTimer.Enabled = false;
          ResetRecordCommand(this.CommandShare);
          this.Recorder.CreateVideo();
          this.SetAnimateEnabled(true);
          // isSpeedPopupOpen is set by Invalidate only when gradient fills were disabled for
          // Compressor 1, so fills are restored only in that case.
          if (this.isSpeedPopupOpen)
          {
            for (int index = 0; index < this.gclass96_1.Length; ++index)
              this.gclass96_1[index]?.RestoreGradientFill();
          }
          // Layout uses the whole profile panel as its bounds and passes no Graphics.
          this.LayoutProfile((Graphics) null, new RectangleF(0.0f, 0.0f, (float) this.pnlProfile.Width, (float) this.pnlProfile.Height), false);
          this.RefreshProfilePanel();
        }
        else
        {
          if (this.IsPlaying)
            this.TogglePlayback();
          ProfileView.OpenVideoSetup((System.Windows.Forms.Form) this.mainForm, (INamedLayer) this, this.Recorder, (System.Windows.Forms.Control) this.pnlProfile);
        }
    }

    /// <summary>
    /// Keeps one setup window per owner form. An undisposed FormVideoSetup already owned by the
    /// form is focused and the method returns. Otherwise the video is marked as set up and
    /// targeted, and a topmost, modeless window owned by the form is shown. The method is static
    /// and uses only its arguments, with no ProfileView state.
    /// </summary>
    internal static void OpenVideoSetup(
      System.Windows.Forms.Form form,
      INamedLayer layer,
      Video video,
      System.Windows.Forms.Control target)
    {
      bool flag = false;
      for (int index = 0; index < form.OwnedForms.Length; ++index)
      {
        if (form.OwnedForms[index] is FormVideoSetup && !form.OwnedForms[index].IsDisposed)
        {
          flag = true;
          form.OwnedForms[index].Focus();
          break;
        }
      }
      if (flag)
        return;
      // IsSetup is set before the window opens, and IsVideoReady reads this flag.
      video.IsSetup = true;
      video.SetTarget(target);
      new FormVideoSetup(layer, video, target)
      {
        TopMost = true,
        Owner = form
      }.Show();
    }

    /// <summary>
    /// True only while recording is active and the recorder's Compressor is 1.
    /// </summary>
    internal bool IsCompressing() => this.CommandShare.Checked && this.Recorder.Compressor == 1;

    /// <summary>
    /// Declared with new, so it hides Control.Invalidate: calls through a Control-typed reference
    /// still reach the base method. The method switches the button to its recording look, disables
    /// the animation controls and starts the recorder. When Compressor is 1 it also turns off every
    /// renderer's gradient fill and remembers that in isSpeedPopupOpen. Playback starts last.
    /// </summary>
    public new void Invalidate()
    {
      ProfileView.SetRecordingCommand(this.CommandShare);
      this.SetAnimateEnabled(false);
      this.Recorder.StartRecording();
      // Cleared first so a value left from an earlier recording cannot trigger a fill restore in
      // CommandShare_Click.
      this.isSpeedPopupOpen = false;
      if (this.Recorder.Compressor == 1)
      {
        this.isSpeedPopupOpen = true;
        for (int index = 0; index < this.gclass96_1.Length; ++index)
          this.gclass96_1[index]?.DisableGradientFill();
      }
      this.TogglePlayback();
    }

    /// <summary>
    /// Sets the idle look: unchecked, record image, localized text, and a tooltip made of a bold
    /// heading (the text) followed by a localized description.
    /// </summary>
    internal static void ResetRecordCommand(NCommand command)
    {
      command.Checked = false;
      command.Properties.ImageInfo.Image = (Image) PCSWMM.Properties.Resources.record24;
      command.Properties.Text = Localizer2.GetLocalizedString("2218");
      command.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) command.Properties.Text) + Localizer2.GetLocalizedString("2219");
    }

    /// <summary>
    /// Sets the recording look, the checked counterpart of ResetRecordCommand, with a stop image
    /// and its own texts.
    /// </summary>
    internal static void SetRecordingCommand(NCommand command)
    {
      command.Checked = true;
      command.Properties.ImageInfo.Image = (Image) PCSWMM.Properties.Resources.stopRecording;
      command.Properties.Text = Localizer2.GetLocalizedString("5870");
      command.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) command.Properties.Text) + Localizer2.GetLocalizedString("5871");
    }

    /// <summary>
    /// Disabling turns off every animation control. Enabling sets Rewind from CanDecrease and Step
    /// from CanIncrease, and Stop follows Rewind. Example: at the first step with more steps after
    /// it, Rewind and Stop are disabled and Step is enabled.
    /// </summary>
    private void SetAnimateEnabled(bool enabled)
    {
      this.AnimatePlayCommand.Enabled = enabled;
      if (!enabled)
      {
        this.AnimateRewindCommand.Enabled = false;
        this.AnimateStepCommand.Enabled = false;
        this.AnimateStopCommand.Enabled = false;
        this.AnimateControl.Enabled = false;
      }
      else
      {
        this.AnimateRewindCommand.Enabled = this.AnimateControl.CanDecrease();
        this.AnimateStepCommand.Enabled = this.AnimateControl.CanIncrease();
        this.AnimateStopCommand.Enabled = this.AnimateRewindCommand.Enabled;
        this.AnimateControl.Enabled = true;
      }
    }

    /// <summary>
    /// False before BuildToolbar has created Recorder, or before OpenVideoSetup has marked it set
    /// up.
    /// </summary>
    internal bool IsVideoReady() => this.Recorder != null && this.Recorder.IsSetup;

    private void CommandOverview_Click(object sender, CommandEventArgs e)
    {
      try
      {
        this.ShowScenarioPropertiesPopup();
      }
      catch (Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, (string) null);
      }
    }

    /// <summary>
    /// Does nothing while mainForm.gclass1_0 is null. Otherwise it flips the overview command and
    /// mirrors its state into IsOverviewVisible, and only then refreshes the animation data, layout
    /// and panel.
    /// </summary>
    internal void ToggleMainPanel()
    {
      if (this.mainForm.gclass1_0 == null)
        return;
      this.CommandOverview.Checked = !this.CommandOverview.Checked;
      this.IsOverviewVisible = this.CommandOverview.Checked;
      this.RefreshAnimationData();
      this.ResetLayout();
      this.RefreshProfilePanel();
    }

    /// <summary>
    /// The four position handlers and CommandNext_Click form a radio group: exactly one choice ends
    /// up checked. The chosen Text is stored under OverviewPositionKey, which BuildToolbar reads
    /// back, and then the layout is reset and the panel redrawn.
    /// </summary>
    private void CommandLayers_Click(object sender, CommandEventArgs e)
    {
      this.CommandLayers.Checked = true;
      this.CommandStep.Checked = false;
      this.CommandPause.Checked = false;
      this.CommandEnd.Checked = false;
      this.CommandNext.Checked = false;
      AppHelpers.WriteRegistryString("Profile", "General", OverviewPositionKey, this.CommandLayers.Properties.Text);
      this.ResetLayout();
      this.RefreshProfilePanel();
    }

    /// <summary>
    /// Same pattern as CommandLayers_Click, selecting CommandStep.
    /// </summary>
    private void CommandStep_Click(object sender, CommandEventArgs e)
    {
      this.CommandLayers.Checked = false;
      this.CommandStep.Checked = true;
      this.CommandPause.Checked = false;
      this.CommandEnd.Checked = false;
      this.CommandNext.Checked = false;
      AppHelpers.WriteRegistryString("Profile", "General", OverviewPositionKey, this.CommandStep.Properties.Text);
      this.ResetLayout();
      this.RefreshProfilePanel();
    }

    /// <summary>
    /// Same pattern, selecting CommandPause.
    /// </summary>
    private void CommandPause_Click(object sender, CommandEventArgs e)
    {
      this.CommandLayers.Checked = false;
      this.CommandStep.Checked = false;
      this.CommandPause.Checked = true;
      this.CommandEnd.Checked = false;
      this.CommandNext.Checked = false;
      AppHelpers.WriteRegistryString("Profile", "General", OverviewPositionKey, this.CommandPause.Properties.Text);
      this.ResetLayout();
      this.RefreshProfilePanel();
    }

    /// <summary>
    /// Same pattern, selecting CommandEnd.
    /// </summary>
    private void CommandEnd_Click(object sender, CommandEventArgs e)
    {
      this.CommandLayers.Checked = false;
      this.CommandStep.Checked = false;
      this.CommandPause.Checked = false;
      this.CommandEnd.Checked = true;
      this.CommandNext.Checked = false;
      AppHelpers.WriteRegistryString("Profile", "General", OverviewPositionKey, this.CommandEnd.Properties.Text);
      this.ResetLayout();
      this.RefreshProfilePanel();
    }

    /// <summary>
    /// Always unchecks CommandReset rather than toggling it, and stores false under the same
    /// ShowOverviewKey that CommandReset_Click toggles.
    /// </summary>
    private void CommandStart_Click(object sender, CommandEventArgs e)
    {
      this.CommandReset.Checked = false;
      AppHelpers.WriteRegistryObject("Profile", "General", ShowOverviewKey, (object) this.CommandReset.Checked);
      this.RefreshProfilePanel();
    }

    /// <summary>
    /// Acts only when gclass84_0 has just been shown, and clears that flag. A later click does
    /// nothing until the flag is set again.
    /// </summary>
    private void CommandNext_Click(object sender, CommandEventArgs e)
    {
      if (!this.gclass84_0.isRecentlyShown)
        return;
      this.gclass84_0.isRecentlyShown = false;
      this.CommandLayers.Checked = false;
      this.CommandStep.Checked = false;
      this.CommandPause.Checked = false;
      this.CommandEnd.Checked = false;
      this.CommandNext.Checked = true;
      AppHelpers.WriteRegistryString("Profile", "General", OverviewPositionKey, this.CommandNext.Properties.Text);
      this.ResetLayout();
      this.RefreshProfilePanel();
    }

    /// <summary>
    /// Toggles the setting and stores the new value under ShowOverviewKey before redrawing.
    /// </summary>
    private void CommandReset_Click(object sender, CommandEventArgs e)
    {
        this.CommandReset.Checked = !this.CommandReset.Checked;
        AppHelpers.WriteRegistryObject("Profile", "General", ShowOverviewKey, (object)this.CommandReset.Checked);
        this.RefreshProfilePanel();
    }

    /// <summary>
    /// Writes the value being edited back to the matching shape, chosen by genum15_0. Value0 sets
    /// the node's rim elevation or depth, Value1 its invert elevation, Value2 the link's inlet
    /// offset, Value3 its outlet offset, Value4 Geom1, and Value5 both offsets. Values are rounded
    /// to 3 decimals and written as strings, formatted with the current culture. Any other mode
    /// writes nothing but still refreshes the attributes.
    /// </summary>
    private void CommandSettings_Click(object sender, CommandEventArgs e)
    {
      try
      {
        // Both happen before any lookup, so an early return below still leaves the flag cleared
        // and the command disabled. Those returns also skip RefreshAttributesAsync.
        this.gclass94_0.bool_0 = false;
        this.CommandSettings.Enabled = false;
        TatukGIS.NDK.TGIS_Shape shape;
        TatukGIS.NDK.TGIS_Shape nodeShape;
        NodeElevationData node;
        ConduitLink link;
        string fieldName;
        string value;
        double offset;
        bool hasValidConduits;
        switch (this.gclass94_0.genum15_0)
        {
          case ViewMode2.Value0:
            node = this.gclass94_0.gclass89_0;
            // The node shape is found by Priority and string_0, and a missing node or shape ends
            // the handler.
            if (node == null || (shape = this.mainForm.gclass27_0.method_60(node.Priority, node.string_0)) == null)
              return;
            shape = shape.MakeEditable();
            // When ShowNotes is on and Priority is not 2, depth is stored as top minus invert.
            // Example: 102.3456 - 100.1 = 2.2456, stored as "2.246". Otherwise the rim elevation
            // itself is stored.
            if (this.mainForm.ShowNotes && node.Priority != 2)
            {
              value = string.Empty + System.Math.Round((double) (node.TopElevation - node.InvertElevation), 3).ToString();
              fieldName = "Depth";
            }
            else
            {
              fieldName = "RimElev";
              value = string.Empty + System.Math.Round((double) node.TopElevation, 3).ToString();
            }
            this.mainForm.SetShapeAttribute(shape, fieldName, (object) value, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, fieldName), false);
            this.PropagateNodeChanges(node, false);
            this.LocateSelectedShape();
            break;
          case ViewMode2.Value1:
            node = this.gclass94_0.gclass89_0;
            if (node == null || (shape = this.mainForm.gclass27_0.method_60(node.Priority, node.string_0)) == null)
              return;
            shape = shape.MakeEditable();
            value = string.Empty + System.Math.Round((double) node.InvertElevation, 3).ToString();
            this.mainForm.SetShapeAttribute(shape, "InvertElev", (object) value, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "InvertElev"), false);
            if (this.mainForm.ShowNotes)
            {
                value = string.Empty + System.Math.Round((double) (node.TopElevation - node.InvertElevation), 3).ToString();
                this.mainForm.SetShapeAttribute(shape, "Depth", (object) value, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Depth"), false);
                // RimElev is set directly on the shape as a number, not through SetShapeAttribute.
                shape.SetField("RimElev", (object)System.Math.Round((double)node.TopElevation, 3));
            }
            // The base offset is applied only when HasValidConduits is false.
            if (!this.mainForm.HasValidConduits())
              this.ApplyBaseOffset(node);
            this.PropagateNodeChanges(node, false);
            // The invert changed, so link slopes for this node are recomputed and all groups
            // refreshed.
            this.mainForm.ComputeLinkSlopes(node.string_0);
            this.RefreshAllGroups();
            break;
          case ViewMode2.Value2:
            link = this.gclass94_0.gclass87_0;
            if (link == null || (shape = this.mainForm.gclass27_0.method_62(link.int_0, link.string_0)) == null)
              return;
            shape = shape.MakeEditable();
            // When HasValidConduits is false, the stored offset is float_2 plus the InvertElev of
            // the node found by string_4. Example: 0.5 + 100.25 gives "100.75". Otherwise float_2
            // is stored alone. hasValidConduits is kept for CalculateCurveRatio below.
            offset = (double) link.float_2;
            if (!(hasValidConduits = this.mainForm.HasValidConduits()))
            {
              if ((nodeShape = this.mainForm.gclass27_0.method_61(link.string_4)) == null)
                return;
              offset += AppHelpers.ToDoubleOrZero((object) nodeShape.MakeEditable().GetField("InvertElev"));
            }
            value = string.Empty + System.Math.Round(offset, 3).ToString();
            this.mainForm.SetShapeAttribute(shape, "InOffset", (object) value, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "InOffset"), false);
            // After the offset changes, the slope is appended and link.double_0 is recomputed
            // before the change is propagated.
            this.mainForm.AppendShapeSlope(shape, null);
            link.double_0 = this.mainForm.CalculateCurveRatio(shape, null, hasValidConduits);
            this.PropagateLinkChanges(link, false);
            break;
          case ViewMode2.Value3:
            link = this.gclass94_0.gclass87_0;
            if (link == null || (shape = this.mainForm.gclass27_0.method_62(link.int_0, link.string_0)) == null)
              return;
            shape = shape.MakeEditable();
            // Mirror of the inlet case, using float_3 and the node found by string_5.
            offset = (double) link.float_3;
            if (!(hasValidConduits = this.mainForm.HasValidConduits()))
            {
              if ((nodeShape = this.mainForm.gclass27_0.method_61(link.string_5)) == null)
                return;
              offset += AppHelpers.ToDoubleOrZero((object) nodeShape.MakeEditable().GetField("InvertElev"));
            }
            value = string.Empty + System.Math.Round(offset, 3).ToString();
            this.mainForm.SetShapeAttribute(shape, "OutOffset", (object) value, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "OutOffset"), false);
            this.mainForm.AppendShapeSlope(shape, null);
            link.double_0 = this.mainForm.CalculateCurveRatio(shape, null, hasValidConduits);
            this.PropagateLinkChanges(link, false);
            break;
          case ViewMode2.Value4:
            link = this.gclass94_0.gclass87_0;
            if (link == null || (shape = this.mainForm.gclass27_0.method_62(link.int_0, link.string_0)) == null)
              return;
            shape = shape.MakeEditable();
            // Geom1 comes from float_1 and needs no node lookup.
            value = string.Empty + System.Math.Round((double) link.float_1, 3).ToString();
            this.mainForm.SetShapeAttribute(shape, "Geom1", (object) value, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Geom1"), false);
            this.PropagateLinkChanges(link, false);
            break;
          case ViewMode2.Value5:
            link = this.gclass94_0.gclass87_0;
            if (link == null || (shape = this.mainForm.gclass27_0.method_62(link.int_0, link.string_0)) == null)
              return;
            shape = shape.MakeEditable();
            // Writes both offsets with the same rule as the single-offset cases. A missing outlet
            // node returns after the inlet offset is already written. This branch does not
            // recompute slope or double_0.
            offset = (double) link.float_2;
            if (!this.mainForm.HasValidConduits())
            {
              if ((nodeShape = this.mainForm.gclass27_0.method_61(link.string_4)) == null)
                return;
              offset += AppHelpers.ToDoubleOrZero((object) nodeShape.MakeEditable().GetField("InvertElev"));
            }
            value = string.Empty + System.Math.Round(offset, 3).ToString();
            this.mainForm.SetShapeAttribute(shape, "InOffset", (object) value, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "InOffset"), false);
            offset = (double) link.float_3;
            if (!this.mainForm.HasValidConduits())
            {
              if ((nodeShape = this.mainForm.gclass27_0.method_61(link.string_5)) == null)
                return;
              offset += AppHelpers.ToDoubleOrZero((object) nodeShape.MakeEditable().GetField("InvertElev"));
            }
            value = string.Empty + System.Math.Round(offset, 3).ToString();
            this.mainForm.SetShapeAttribute(shape, "OutOffset", (object) value, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "OutOffset"), false);
            this.PropagateLinkChanges(link, false);
            break;
        }
        // Runs after every branch that did not return early, including modes that no branch
        // handles.
        this.mainForm.RefreshAttributesAsync();
      }
      catch (Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, (string) null);
      }
    }

    /// <summary>
    /// With a network loaded, the drop-down shows the four-panel icon (the 32 px one when
    /// Tab.IconSize is Alternate), genum16_0 becomes Value3, and the bar and panels are rebuilt.
    /// Without a network, genum16_0 becomes Value0 and the main form shows its error notice.
    /// </summary>
    private void CommandFit_Click(object sender, CommandEventArgs e)
    {
      if (FormMain.IsNetworkLoaded)
      {
        this.CommandAbout.Properties.ImageInfo.Image = !(Tab.IconSize == FormMain.ExportMode.Alternate) ? (Image) PCSWMM.Properties.Resources.fourPanel16 : (Image) PCSWMM.Properties.Resources.four32;
        this.genum16_0 = SortOrder2.Value3;
        this.barOptions.Refresh();
        this.RebuildPanels();
      }
      else
      {
        this.genum16_0 = SortOrder2.Value0;
        this.mainForm.ShowErrorNotice();
      }
    }
}
