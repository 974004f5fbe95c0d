/*
 * Builds the script panel's header toolbar and switches it between two layouts. BuildCommandBars
 * creates the commands, the drop-down menu, the group bars and the dividers inside pnlHeader, then
 * starts in the small layout. In that layout every command sits on barControls as a bare image. In
 * the large layout most commands are spread over the group bars, shown with text, and separated by
 * dividers. ApplyIconSize chooses the layout and caches the control's size so that repeated calls
 * with nothing changed do no work. UpdateCommandStyles and pnlHeader_Paint then adjust group
 * widths and divider positions to the space available.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Scripts;
using PCSWMM;
using Properties = PCSWMM.Properties;
public partial class FormScripts : UserControl, IPanelHost, IProgressBar, IPanelOutputParent, IScriptHost, IListHost, ITabHost
{
    /// <summary>
    /// The steps run in dependency order: commands and the menu first, then the group bars, then
    /// the dividers that take some of those bars' neighbours as arguments. ApplySmallIcons comes
    /// last because SetCommandBarsVisible touches every bar and divider, so all of them must
    /// already exist.
    /// </summary>
    private void BuildCommandBars()
    {
        menuCommand = CreateMenuCommand();
        newCommand = new NCommand();
        openCommand = new NCommand();
        redoCommand = new NCommand();
        redoCommand.Properties.Style = CommandStyle.Text;
        undoCommand = new NCommand();
        undoCommand.Properties.Style = CommandStyle.Text;
        undoCommand.Properties.BeginGroup = true;
        viewCommand = new NCommand();
        viewCommand.Properties.Style = CommandStyle.Text;
        viewCommand.Properties.BeginGroup = true;
        settingsCommand = new NCommand();
        settingsCommand.Properties.Style = CommandStyle.Text;
        // The menu lists new, open, undo, redo, the editor group and view, in that order, because
        // that is the order they are added.
        menuCommand.Commands.Add(newCommand);
        menuCommand.Commands.Add(openCommand);
        menuCommand.Commands.Add(undoCommand);
        menuCommand.Commands.Add(redoCommand);
        // The Popup handler recomputes the enabled state each time the menu opens, so undo, redo
        // and the editor group follow whether an editor is open at that moment.
        menuCommand.Popup += menuCommand_Popup;
        editorMenuCommand = CreateCommandGroup();
        menuCommand.Commands.Add(editorMenuCommand);
        menuCommand.Commands.Add(viewCommand);
        saveAllCommand.Properties.Style = CommandStyle.Image;
        saveAllCommand.Properties.BeginGroup = false;
        saveAllCommand.Properties.TooltipHeading = false;
        saveAllCommand.Enabled = false;
        importCommand.Properties.Style = CommandStyle.Image;
        importCommand.Properties.BeginGroup = false;
        importCommand.Properties.TooltipHeading = false;
        addBreakpointCommand.Properties.BeginGroup = false;
        pasteCommand = new NCommand();
        copyCommand2 = new NCommand();
        jupyterCommand = new NCommand();
        jupyterCommand.Properties.BeginGroup = true;
        jupyterCommand.Properties.MenuOptions.Shadow = false;
        closeDialogCommand = new NCommand();
        layoutCommand.Properties.BeginGroup = true;
        // The header is emptied here so that it holds only the bars and dividers created below,
        // plus barControls.
        pnlHeader.Controls.Clear();
        // This divider gets pnlHeader's parent rather than pnlHeader. pnlHeader_Paint stretches it
        // to the header's width and pins it to the header's bottom pixel row.
        dividerCenter = MapControl.smethod_18(null, pnlHeader.Parent);
        dividerCenter.Dock = DockStyle.None;
        dividerCenter.Orientation = Orientation.Horizontal;
        dividerCenter.Visible = true;
        dividerCenter.BringToFront();
        // The group bars are kept in fields because ApplyLargeIcons fills them,
        // SetCommandBarsVisible empties and hides them, and UpdateCommandStyles resizes their
        // contents.
        gclass113_1 = MapControl.smethod_16(32, pnlHeader);
        editorPanel = MapControl.smethod_17(pnlHeader);
        gclass113_8 = MapControl.smethod_16(16, pnlHeader);
        gclass113_7 = MapControl.smethod_16(16, pnlHeader);
        gclass113_6 = MapControl.smethod_16(16, pnlHeader);
        gclass113_2 = MapControl.smethod_16(32, pnlHeader);
        middleSpacer = MapControl.smethod_17(pnlHeader);
        gclass113_5 = MapControl.smethod_16(16, pnlHeader);
        gclass113_3 = MapControl.smethod_16(32, pnlHeader);
        outputPanel = MapControl.smethod_17(pnlHeader);
        gclass113_4 = MapControl.smethod_16(16, pnlHeader);
        importCommand.Properties.BeginGroup = true;
        renameCommand.Properties.Style = CommandStyle.Image;
        saveAllCommand.Properties.ImageInfo.Image = Properties.Resources._16_saveAll;
        renameCommand.Properties.ImageInfo.Image = Properties.Resources.renamePython16;
        commentCommand.Properties.ImageInfo.Image = Properties.Resources._16_comment;
        stopCommand.Properties.ImageInfo.Image = Properties.Resources.media_stop_symbol_blue16;
        debugCommand.Properties.ImageInfo.Image = Properties.Resources.debug_step_into16;
        stepOutCommand.Properties.ImageInfo.Image = Properties.Resources.debug_step_out16;
        stepOverCommand.Properties.ImageInfo.Image = Properties.Resources.debug_step_over16;
        addBreakpointCommand.Properties.ImageInfo.Image = Properties.Resources.debug_br_add_red16;
        clearBreakpointsCommand.Properties.ImageInfo.Image = Properties.Resources.debug_clear_all_br_red16;
        UpdateLayoutIcon();
        // The dividers are created after the bars and spacers they are passed. Their height and X
        // position are set later, in pnlHeader_Paint.
        dividerLeft = MapControl.smethod_18(null, pnlHeader);
        dividerBottom = MapControl.smethod_18(editorPanel, pnlHeader);
        dividerTop = MapControl.smethod_18(middleSpacer, pnlHeader);
        dividerRight = MapControl.smethod_18(outputPanel, pnlHeader);
        // barControls is added after the group bars and dividers, which puts it last in the
        // header's control collection.
        pnlHeader.Controls.Add(barControls);
        pnlHeader.Paint += pnlHeader_Paint;
        // The toolbar always starts in the small layout. ApplyIconSize switches it to the large
        // layout when asked for Alternate.
        ApplySmallIcons();
    }

    /// <summary>
    /// The horizontal layout wins over the two-panel layout when both are checked. When neither is
    /// checked, the one-panel image is shown.
    /// </summary>
    private void UpdateLayoutIcon()
    {
        if (horizontalLayoutCommand.Checked)
        {
            layoutCommand.Properties.ImageInfo.Image = Properties.Resources.horiz_16;
        }
        else if (twoPanelCommand.Checked)
        {
            layoutCommand.Properties.ImageInfo.Image = Properties.Resources.twoPanel16;
        }
        else
        {
            layoutCommand.Properties.ImageInfo.Image = Properties.Resources.onePanel16;
        }
    }

    /// <summary>
    /// Painting does nothing until tab.gcontrol11_0 is set. Each divider property is assigned only
    /// when it differs from the wanted value, so a paint that finds everything already in place
    /// changes nothing.
    /// </summary>
    private void pnlHeader_Paint(object sender, PaintEventArgs e)
    {
        if (tab.gcontrol11_0 == null)
        {
            return;
        }
        int num4;
        if (dividerCenter.Width != pnlHeader.Width)
        {
            dividerCenter.Width = pnlHeader.Width;
        }
        if (dividerCenter.Top != pnlHeader.Bottom - 1)
        {
            dividerCenter.Top = pnlHeader.Bottom - 1;
        }
        // Dividers are placed only in the Alternate (large) layout. The check on dividerLeft skips
        // the case where the dividers have not been created yet.
        if (Tab.IconSize == FormMain.ExportMode.Alternate && dividerLeft != null)
        {
            // Each divider is 9 pixels shorter than the bar and starts at y = 4. For example, a
            // bar 60 pixels tall gives dividers 51 pixels tall, spanning y = 4 to y = 54.
            num4 = barControls.Height - 9;
            dividerBottom.Height = num4;
            dividerTop.Height = num4;
            dividerRight.Height = num4;
            dividerLeft.Height = num4;
            // A divider's right edge is placed against the left edge of a bar. If gclass113_3 sits
            // at X = 300 and the divider is 2 pixels wide, the divider goes to X = 298.
            num4 = gclass113_3.Location.X - dividerLeft.Width;
            if (num4 != dividerLeft.Location.X)
            {
                dividerLeft.Location = new Point(num4, 4);
            }
            dividerLeft.Visible = true;
            num4 = gclass113_3.Location.X - dividerRight.Width;
            if (num4 != dividerRight.Location.X)
            {
                dividerRight.Location = new Point(num4, 4);
            }
            num4 = gclass113_2.Location.X - dividerTop.Width;
            if (num4 != dividerTop.Location.X)
            {
                dividerTop.Location = new Point(num4, 4);
            }
            num4 = gclass113_1.Location.X - dividerBottom.Width;
            if (num4 != dividerBottom.Location.X)
            {
                dividerBottom.Location = new Point(num4, 4);
            }
        }
    }

    /// <summary>
    /// Compact layout: all 23 commands go on barControls, image only, in the array's order, and the
    /// group bars and dividers are hidden. UpdateCommandStyles is called at the end but only acts
    /// in the Alternate mode.
    /// </summary>
    private void ApplySmallIcons()
    {
        pnlHeader.SuspendLayout();
        SetCommandBarsVisible(barVisible: false);
        // SetCommandBarsVisible has already cleared barControls. This second clear leaves it empty
        // before the full command list is added.
        barControls.Commands.Clear();
        barControls.ImageSize = new Size(16, 16);
        barControls.Commands.AddRange(new NCommand[23]
        {
            menuCommand, closeCommand, importCommand, newScriptCommand, deleteCommand, copyCommand2, pasteCommand, renameCommand, saveCommand, saveAllCommand,
            layoutCommand, commentCommand, copyCommand, helpCommand, runCommand, debugCommand2, stopCommand, debugCommand, stepOverCommand, stepOutCommand,
            addBreakpointCommand, clearBreakpointsCommand, jupyterCommand
        });
        for (int i = 0; i < barControls.Commands.Count; i++)
        {
            barControls.Commands[i].Properties.Style = CommandStyle.Image;
        }
        barControls.ImageTextRelation = ImageTextRelation.ImageAboveText;
        // This starts a new group at layoutCommand within the single bar, separating the file
        // commands from the editing and run commands.
        layoutCommand.Properties.BeginGroup = true;
        menuCommand.Properties.ImageInfo.Image = Properties.Resources.menu16;
        closeCommand.Properties.ImageInfo.Image = Properties.Resources._16_print;
        importCommand.Properties.ImageInfo.Image = Properties.Resources._16_python_import;
        saveCommand.Properties.ImageInfo.Image = Properties.Resources._16_save;
        newScriptCommand.Properties.ImageInfo.Image = Properties.Resources._16_addShape;
        copyCommand2.Properties.ImageInfo.Image = Properties.Resources._16_python_copy;
        pasteCommand.Properties.ImageInfo.Image = Properties.Resources._16_python_paste;
        deleteCommand.Properties.ImageInfo.Image = Properties.Resources._16_deleteShape;
        copyCommand.Properties.ImageInfo.Image = Properties.Resources._16_Find;
        runCommand.Properties.ImageInfo.Image = Properties.Resources._16_Play;
        debugCommand2.Properties.ImageInfo.Image = Properties.Resources.debug16;
        jupyterCommand.Properties.ImageInfo.Image = Properties.Resources.jupyterLab16;
        pnlHeader.ResumeLayout();
        UpdateCommandStyles(performChecks: true);
    }

    /// <summary>
    /// Large layout: barControls keeps only the menu, close, import and save commands, and the rest
    /// are spread over the group bars. barControls, gclass113_1, gclass113_2 and gclass113_3 are
    /// forced to ImageAndText. The paired bars 4 to 8 keep their current style, and
    /// UpdateCommandStyles then decides whether they show text.
    /// </summary>
    private void ApplyLargeIcons()
    {
        pnlHeader.SuspendLayout();
        // ApplyIconSize treats an image width of 32 on barControls as the sign that this layout is
        // already in place.
        ControlExtensions.ApplyLargeImageSize(barControls);
        barControls.ImageTextRelation = ImageTextRelation.ImageBelowText;
        SetCommandBarsVisible(barVisible: true);
        // In this layout debugCommand2 opens a new group after runCommand on gclass113_2.
        debugCommand2.Properties.BeginGroup = true;
        ListBoxExtensions.AddCommands(barControls.Commands, new NCommand[4]
        {
            menuCommand, closeCommand, importCommand, saveCommand
        });
        ListBoxExtensions.AddCommands(gclass113_8.Commands, new NCommand[2] { addBreakpointCommand, clearBreakpointsCommand });
        ListBoxExtensions.AddCommands(gclass113_7.Commands, new NCommand[2] { stepOverCommand, stepOutCommand });
        ListBoxExtensions.AddCommands(gclass113_6.Commands, new NCommand[2] { stopCommand, debugCommand });
        gclass113_5.Commands.AddRange(new NCommand[2] { layoutCommand, commentCommand });
        ListBoxExtensions.AddCommands(gclass113_4.Commands, new NCommand[2] { saveAllCommand, renameCommand });
        gclass113_1.Commands.AddRange(new NCommand[1] { jupyterCommand });
        gclass113_2.Commands.AddRange(new NCommand[2] { runCommand, debugCommand2 });
        gclass113_3.Commands.AddRange(new NCommand[5] { newScriptCommand, copyCommand2, pasteCommand, deleteCommand, copyCommand });
        for (int i = 0; i < barControls.Commands.Count; i++)
        {
            barControls.Commands[i].Properties.Style = CommandStyle.ImageAndText;
        }

        for (int j = 0; j < gclass113_2.Commands.Count; j++)
        {
            gclass113_2.Commands[j].Properties.Style = CommandStyle.ImageAndText;
        }
        
        for (int k = 0; k < gclass113_1.Commands.Count; k++)
        {
            gclass113_1.Commands[k].Properties.Style = CommandStyle.ImageAndText;
        }
        
        for (int l = 0; l < gclass113_3.Commands.Count; l++)
        {
            gclass113_3.Commands[l].Properties.Style = CommandStyle.ImageAndText;
        }
        
        menuCommand.Properties.ImageInfo.Image = Properties.Resources.menu32;
        closeCommand.Properties.ImageInfo.Image = Properties.Resources._32_print;
        importCommand.Properties.ImageInfo.Image = Properties.Resources._32_python_import;
        saveCommand.Properties.ImageInfo.Image = Properties.Resources._32_save;
        newScriptCommand.Properties.ImageInfo.Image = Properties.Resources._32_addShape;
        copyCommand2.Properties.ImageInfo.Image = Properties.Resources._32_python_copy;
        pasteCommand.Properties.ImageInfo.Image = Properties.Resources._32_python_paste;
        deleteCommand.Properties.ImageInfo.Image = Properties.Resources._32_deleteShape;
        copyCommand.Properties.ImageInfo.Image = Properties.Resources._32_Find;
        runCommand.Properties.ImageInfo.Image = Properties.Resources._32_Play;
        debugCommand2.Properties.ImageInfo.Image = Properties.Resources.debug32;
        jupyterCommand.Properties.ImageInfo.Image = Properties.Resources.JupyterLab32;
        pnlHeader.ResumeLayout();
        UpdateCommandStyles(performChecks: true);
    }

    /// <summary>
    /// All nine bars are cleared whatever the flag, so both layouts fill them from empty and no
    /// command is left on a bar from the previous layout. The flag only decides whether the group
    /// bars and dividers are shown.
    /// </summary>
    private void SetCommandBarsVisible(bool barVisible)
    {
        barControls.Commands.Clear();
        gclass113_8.Commands.Clear();
        gclass113_7.Commands.Clear();
        gclass113_1.Commands.Clear();
        gclass113_2.Commands.Clear();
        gclass113_6.Commands.Clear();
        gclass113_5.Commands.Clear();
        gclass113_4.Commands.Clear();
        gclass113_3.Commands.Clear();
        dividerRight.Visible = barVisible;
        dividerLeft.Visible = barVisible;
        dividerBottom.Visible = barVisible;
        dividerTop.Visible = barVisible;
        gclass113_3.Visible = barVisible;
        gclass113_2.Visible = barVisible;
        gclass113_1.Visible = barVisible;
        gclass113_4.Visible = barVisible;
        gclass113_5.Visible = barVisible;
        gclass113_6.Visible = barVisible;
        gclass113_7.Visible = barVisible;
        gclass113_8.Visible = barVisible;
    }

    /// <summary>
    /// Returns at once if the width and height match the cached values and the toolbar already
    /// reports the requested size. Otherwise the cache is refreshed and a layout is rebuilt only if
    /// the image width is wrong or barControls is empty. A resize that keeps a correct, filled bar
    /// only rechecks the header height.
    /// </summary>
    internal void ApplyIconSize(FormMain.ExportMode iconSize)
    {
        if (Width == lastMainSplit && Height == lastHeight && tab.gcontrol11_0.IsToolbarIconSize(barControls, iconSize))
        {
            return;
        }
        lastHeight = Height;
        lastMainSplit = Width;
        if (iconSize == FormMain.ExportMode.Alternate)
        {
            if (barControls.ImageSize.Width != 32 || barControls.Commands.Count == 0)
            {
                ApplyLargeIcons();
            }
        }
        else if (barControls.ImageSize.Width != 16 || barControls.Commands.Count == 0)
        {
            ApplySmallIcons();
        }
        RefreshHeaderHeight();
    }

    /// <summary>
    /// The header is laid out again only when it is visible and its height no longer matches
    /// barControls, for example after switching between the 16- and 32-pixel layouts.
    /// </summary>
    private void RefreshHeaderHeight()
    {
        if (pnlHeader.Visible && pnlHeader.Height != barControls.Height)
        {
            pnlHeader.LayoutToolbars();
        }
    }

    /// <summary>
    /// Returns 32 when there is no parent, the parent is zero width, the control is hidden, or the
    /// parent is at least the minimum width. It returns 16 only when the control is visible in a
    /// parent narrower than that. With a FormMargin of 10, a parent 685 wide gives 16 and one 686
    /// wide gives 32.
    /// </summary>
    internal int GetIconSize()
    {
        if (Parent == null)
        {
            return 32;
        }
        if (Parent.Width == 0)
        {
            return 32;
        }
        if (!Visible)
        {
            return 32;
        }
        if (Parent.Width >= GetMinimumWidth())
        {
            return 32;
        }
        return 16;
    }

    private int GetMinimumWidth()
    {
        return 676 + LayoutHelpers.FormMargin;
    }

    /// <summary>
    /// Acts only in the Alternate mode. When the control's width is at or below the minimum,
    /// ResetCommandStyles runs and the collapse branch is taken whatever performChecks was.
    /// Otherwise, widening resumes at the first pair-bar, in the order 4, 5, 6, 7, 8, whose leading
    /// command lacks text. Each FitCommandStyles must return true before the next bar is tried.
    /// </summary>
    internal void UpdateCommandStyles(bool performChecks)
    {
        int num = GetMinimumWidth();
        try
        {
            if (Tab == null)
            {
                return;
            }
            if (Tab.IconSize == FormMain.ExportMode.Alternate)
            {
                if (Width <= num)
                {
                    ResetCommandStyles();
                    if (performChecks)
                    {
                        performChecks = false;
                    }
                }
                if (performChecks)
                {
                    if (renameCommand.Properties.Style != CommandStyle.ImageAndText)
                    {
                        // Example: if rename and comment already show text but stop does not, the
                        // chain below the stopCommand check runs and tries bars 6, 7 and 8. It
                        // stops at the first bar that returns false.
                        if (FitCommandStyles(gclass113_4, renameCommand, saveAllCommand) && FitCommandStyles(gclass113_5, commentCommand, layoutCommand) && FitCommandStyles(gclass113_6, stopCommand, debugCommand) && FitCommandStyles(gclass113_7, stepOverCommand, stepOutCommand))
                        {
                            FitCommandStyles(gclass113_8, addBreakpointCommand, clearBreakpointsCommand);
                        }
                    }
                    else if (commentCommand.Properties.Style != CommandStyle.ImageAndText)
                    {
                        if (FitCommandStyles(gclass113_5, commentCommand, layoutCommand) && FitCommandStyles(gclass113_6, stopCommand, debugCommand) && FitCommandStyles(gclass113_7, stepOverCommand, stepOutCommand))
                        {
                            FitCommandStyles(gclass113_8, addBreakpointCommand, clearBreakpointsCommand);
                        }
                    }
                    else if (stopCommand.Properties.Style != CommandStyle.ImageAndText)
                    {
                        if (FitCommandStyles(gclass113_6, stopCommand, debugCommand) && FitCommandStyles(gclass113_7, stepOverCommand, stepOutCommand))
                        {
                            FitCommandStyles(gclass113_8, addBreakpointCommand, clearBreakpointsCommand);
                        }
                    }
                    else if (stepOverCommand.Properties.Style != CommandStyle.ImageAndText)
                    {
                        if (FitCommandStyles(gclass113_7, stepOverCommand, stepOutCommand))
                        {
                            FitCommandStyles(gclass113_8, addBreakpointCommand, clearBreakpointsCommand);
                        }
                    }
                    else if (addBreakpointCommand.Properties.Style != CommandStyle.ImageAndText)
                    {
                        FitCommandStyles(gclass113_8, addBreakpointCommand, clearBreakpointsCommand);
                    }
                }
                else
                {
                    // Collapsing runs in the opposite order from widening, starting at the last
                    // bar (8) and moving back to bar 4.
                    CollapseOverflowingBar(gclass113_8);
                    CollapseOverflowingBar(gclass113_7);
                    CollapseOverflowingBar(gclass113_6);
                    CollapseOverflowingBar(gclass113_5);
                    CollapseOverflowingBar(gclass113_4);
                }
                // When the comment and layout bar shows text, it is held at a minimum width of
                // lineCounter. Otherwise it has no minimum and may shrink to its images.
                if (commentCommand.Properties.Style == CommandStyle.ImageAndText)
                {
                    gclass113_5.MinimumSize = new Size(lineCounter, 0);
                }
                else
                {
                    gclass113_5.MinimumSize = new Size(0, 0);
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    private void closeDialogCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            // The form reference is cleared after closing, so a second click does not close it
            // again. Any exception from closing or stopping the JupyterLab server is swallowed.
            if (labForm != null)
            {
                labForm.Close();
                labForm = null;
            }
            StopJupyterLabInBackground();
        }
        catch
        {
        }
    }

    private void menuCommand_Popup(object sender, CommandEventArgs e)
    {
        // One expression sets all three flags from a single check: each is true only while
        // CurrentEditor is not null.
        redoCommand.Enabled = (undoCommand.Enabled = (editorMenuCommand.Enabled = CurrentEditor != null));
    }

    /// <summary>
    /// Builds the top menu command with a single drop-down arrow and left-right drop-down
    /// behaviour. The sub-commands are added by BuildCommandBars.
    /// </summary>
    private NCommand CreateMenuCommand()
    {
        NCommand nCommand = new NCommand();
        nCommand.Properties.ShowArrowStyle = ShowArrowStyle.SingleArrow;
        nCommand.Properties.DropDownBehavior = DropDownBehavior.LeftRight;
        return nCommand;
    }

    /// <summary>
    /// Only the splitter strips of the three split containers are invalidated, which repaints the
    /// bars between panels after a resize without redrawing the panels themselves.
    /// </summary>
    private void splitViews_SizeChanged(object sender, EventArgs e)
    {
        splitViews.Invalidate(splitViews.SplitterRectangle);
        splitMain.Invalidate(splitMain.SplitterRectangle);
        splitWatch.Invalidate(splitWatch.SplitterRectangle);
    }

    /// <summary>
    /// splitMain's splitter is repainted after a move only when splitViews is split horizontally.
    /// </summary>
    private void splitViews_SplitterMoved(object sender, SplitterEventArgs e)
    {
        if (splitViews.Orientation == Orientation.Horizontal)
        {
            splitMain.Invalidate(splitMain.SplitterRectangle);
        }
    }

    /// <summary>
    /// The toolbar is removed from its current parent, if it has one, before being added to the tab
    /// strip. It is then right-aligned with a 1-pixel margin: a strip 500 wide and a toolbar 120
    /// wide give X = 379, Y = 1.
    /// </summary>
    private void AttachFloatingBar(TabStrip tabStrip)
    {
        optionsToolbar.Parent?.Controls.Remove(optionsToolbar);
        tabStrip.Controls.Add(optionsToolbar);
        optionsToolbar.Location = new Point(tabStrip.Width - optionsToolbar.Width - 1, 1);
    }
}
