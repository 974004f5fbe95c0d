/*
 * Builds the editing user interface of the map control and handles part of what it does.
 * InitializeEditModeMenu fills the edit drop-down with one command per edit mode, and a registry
 * flag decides whether clicking that button executes or opens the list. InitializeCommandPanel,
 * InitializeSplitPanel and InitializeMovePanel create the toolbars and inputs of three hidden
 * panels and wire their events, so they must run before any of these handlers can fire. Simplify
 * and densify change the selected shapes of editState.TargetLayer and push one LayerEdit per run
 * onto stack_0, which both undo buttons pop. The base, target and difference text boxes keep each
 * other in step through the isProcessingMouse guard.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using TatukGIS.NDK;

public partial class MapControl : UserControl, ITabHost, IListHost, IFavoriteStore, IMessageFilter, IGraphicsPainter, INamedLayer
{
    private void InitializeEditModeMenu()
    {
        // Shows the drop-down arrow on the right of the edit button, so its mode list can be
        // opened.
        this.editCommand.Properties.ShowArrowStyle = ShowArrowStyle.Right;
        // Gets its own handler; it turns on the Execute drop-down behaviour and opens the edit
        // browser popup.
        this.profileThreeCommand = new NCommand();
        this.profileThreeCommand.Click += new CommandEventHandler(this.profileThreeCommand_Click);
        // Each mode command below differs only in its EditModes Tag and its image, and all of them
        // share editModeCommand_Click. BeginGroup on this first one draws a separator after
        // profileThreeCommand.
        this.ncommand_93 = new NCommand();
        this.ncommand_93.Properties.BeginGroup = true;
        this.ncommand_93.Properties.Tag = EditModes.Edit;
        this.ncommand_93.Properties.ImageInfo.Image = Resources.editMode16;
        this.ncommand_93.Click += new CommandEventHandler(this.editModeCommand_Click);
        this.ncommand_94 = new NCommand();
        this.ncommand_94.Properties.Tag = EditModes.Translate;
        this.ncommand_94.Properties.ImageInfo.Image = Resources.translate16;
        this.ncommand_94.Click += new CommandEventHandler(this.editModeCommand_Click);
        this.ncommand_95 = new NCommand();
        this.ncommand_95.Properties.Tag = EditModes.Rotate;
        this.ncommand_95.Properties.ImageInfo.Image = Resources.rotate16;
        this.ncommand_95.Click += new CommandEventHandler(this.editModeCommand_Click);
        this.ncommand_96 = new NCommand();
        this.ncommand_96.Properties.Tag = EditModes.Adjust;
        this.ncommand_96.Properties.ImageInfo.Image = Resources.adjust16;
        this.ncommand_96.Click += new CommandEventHandler(this.editModeCommand_Click);
        this.ncommand_97 = new NCommand();
        this.ncommand_97.Properties.Tag = EditModes.Snap;
        this.ncommand_97.Properties.ImageInfo.Image = Resources.snap16;
        this.ncommand_97.Click += new CommandEventHandler(this.editModeCommand_Click);
        this.ncommand_98 = new NCommand();
        this.ncommand_98.Properties.Tag = EditModes.Relocate;
        this.ncommand_98.Properties.ImageInfo.Image = Resources.relocate16;
        this.ncommand_98.Click += new CommandEventHandler(this.editModeCommand_Click);
        this.ncommand_99 = new NCommand();
        this.ncommand_99.Properties.Tag = EditModes.Insert;
        this.ncommand_99.Properties.ImageInfo.Image = Resources.insert16;
        this.ncommand_99.Click += new CommandEventHandler(this.editModeCommand_Click);
        this.ncommand_100 = new NCommand();
        this.ncommand_100.Properties.Tag = EditModes.Straighten;
        this.ncommand_100.Properties.ImageInfo.Image = Resources.straighten16;
        this.ncommand_100.Click += new CommandEventHandler(this.editModeCommand_Click);
        this.ncommand_101 = new NCommand();
        this.ncommand_101.Properties.Tag = EditModes.Simplify;
        this.ncommand_101.Properties.ImageInfo.Image = Resources.simplify16;
        this.ncommand_101.Click += new CommandEventHandler(this.editModeCommand_Click);
        this.ncommand_102 = new NCommand();
        this.ncommand_102.Properties.Tag = EditModes.Densify;
        this.ncommand_102.Properties.ImageInfo.Image = Resources.densify16;
        this.ncommand_102.Click += new CommandEventHandler(this.editModeCommand_Click);
        this.ncommand_103 = new NCommand();
        this.ncommand_103.Properties.Tag = EditModes.Slide;
        this.ncommand_103.Properties.ImageInfo.Image = Resources.slide16;
        this.ncommand_103.Click += new CommandEventHandler(this.editModeCommand_Click);
        // Split and Union carry an EditModes Tag like the others but are routed to their own click
        // handlers.
        this.closeSplitCommand = new NCommand();
        this.closeSplitCommand.Properties.Tag = EditModes.Split;
        this.closeSplitCommand.Properties.ImageInfo.Image = Resources._16_split;
        this.closeSplitCommand.Click += new CommandEventHandler(this.OnSplitCommandClick);
        this.ncommand_105 = new NCommand();
        this.ncommand_105.Properties.Tag = EditModes.Union;
        this.ncommand_105.Properties.ImageInfo.Image = Resources._16_union;
        this.ncommand_105.Click += new CommandEventHandler(this.OnShapeUnionClick);
        this.editCommand.Popup += new CommandEventHandler(this.editCommand_Popup);
        // The registry flag under "General" named by string_33 defaults to true, so a missing
        // value gives the Execute behaviour.
        if (AppHelpers.ReadRegistryBool(null, "General", this.string_33, true))
        {
            this.editCommand.Properties.DropDownBehavior = DropDownBehavior.Execute;
        }
        else
        {
            this.editCommand.Properties.DropDownBehavior = DropDownBehavior.DropDown;
        }
        // Clearing before adding keeps a repeated call from listing the commands twice.
        this.editCommand.Commands.Clear();
        ListBoxExtensions.AddCommands(this.editCommand.Commands, new NCommand[] {
            this.profileThreeCommand,
            this.ncommand_93,
            this.ncommand_94,
            this.ncommand_95,
            this.ncommand_96,
            this.ncommand_97,
            this.ncommand_98,
            this.ncommand_99,
            this.ncommand_100,
            this.ncommand_101,
            this.ncommand_102,
            this.ncommand_103,
            this.closeSplitCommand,
            this.ncommand_105
        });
    }

    /// <summary>
    /// Saves the flag as true and switches the button to Execute at once, so the choice also holds
    /// the next time the menu is built.
    /// </summary>
    private void profileThreeCommand_Click(object sender, CommandEventArgs e)
    {
        AppHelpers.WriteRegistryObject(null, "General", this.string_33, true);
        this.editCommand.Properties.DropDownBehavior = DropDownBehavior.Execute;
        this.ShowEditBrowserPopup();
    }

    /// <summary>
    /// Undoes what profileThreeCommand_Click turns on: back to DropDown, menu shadow off, and the
    /// flag saved as false for the next InitializeEditModeMenu.
    /// </summary>
    internal void ResetDropDownBehavior()
    {
        this.editCommand.Properties.DropDownBehavior = DropDownBehavior.DropDown;
        this.editCommand.Properties.MenuOptions.Shadow = false;
        AppHelpers.WriteRegistryObject(null, "General", this.string_33, false);
    }

    /// <summary>
    /// Builds the hidden panel shown while digitizing or editing a shape: a toolbar with navigate,
    /// digitize, finish, cancel, undo, a split popup button, point numbers and the winding command,
    /// plus a label and a check box.
    /// </summary>
    private void InitializeCommandPanel()
    {
        this.commandPanel = new NUIPanel();
        this.commandPanel.FillInfo.FillStyle = FillStyle.Solid;
        this.commandPanel.Visible = false;
        this.Controls.Add(this.commandPanel);
        // The panel is added to this control's own Controls and brought to the front, so when
        // shown it is drawn above the other child controls.
        this.commandPanel.BringToFront();
        this.gclass113_8 = new StyledToolbar
        {
            HasGripper = false,
            ShowTooltips = false,
            BackgroundType = BackgroundType.GradientSkinnedNormal
        };
        this.commandPanel.Controls.Add(this.gclass113_8);
        this.gclass113_8.Dock = System.Windows.Forms.DockStyle.None;
        // With Dock set to None the toolbar keeps this fixed spot, one pixel up and left of the
        // panel corner.
        this.gclass113_8.Location = new System.Drawing.Point(-1, -1);
        this.navigateCommand = new NCommand();
        this.navigateCommand.Properties.Style = CommandStyle.ImageAndText;
        this.navigateCommand.Click += new CommandEventHandler(this.navigateToolCommand_Click);
        this.digitizeCommand = new NCommand();
        this.digitizeCommand.Properties.Style = CommandStyle.ImageAndText;
        this.digitizeCommand.Click += new CommandEventHandler(this.digitizeToolCommand_Click);
        this.finishShapeCommand = new NCommand();
        this.finishShapeCommand.Properties.BeginGroup = true;
        this.finishShapeCommand.Properties.Style = CommandStyle.ImageAndText;
        this.finishShapeCommand.Click += new CommandEventHandler(this.finishShapeCommand_Click);
        this.cancelShapeCommand = new NCommand();
        this.cancelShapeCommand.Properties.Style = CommandStyle.ImageAndText;
        this.cancelShapeCommand.Click += new CommandEventHandler(this.cancelShapeCommand_Click);
        this.undoCommand = new NCommand();
        this.undoCommand.Properties.Style = CommandStyle.ImageAndText;
        this.undoCommand.Click += new CommandEventHandler(this.undoCommand_Click);
        // The popup button is made by CreateSplitGroupCommand so its arrow and grouping settings
        // live in one place.
        this.popupButtonCommand = this.CreateSplitGroupCommand();
        this.showPointNumbersCommand = new NCommand();
        this.showPointNumbersCommand.Properties.Style = CommandStyle.Text;
        this.showPointNumbersCommand.Click += new CommandEventHandler(this.showPointNumbersCommand_Click);
        this.dissolveCommand = new NCommand();
        this.dissolveCommand.Properties.Style = CommandStyle.Text;
        this.dissolveCommand.Click += new CommandEventHandler(this.dissolveCommand_Click);
        this.gclass113_8.Commands.Clear();
        ListBoxExtensions.AddCommands(this.gclass113_8.Commands, new NCommand[] {
            this.navigateCommand,
            this.digitizeCommand,
            this.finishShapeCommand,
            this.cancelShapeCommand,
            this.undoCommand,
            this.popupButtonCommand,
            this.showPointNumbersCommand,
            this.dissolveCommand
        });
        // chkReverse belongs to the move panel, yet its renderer is set here; InitializeMovePanel
        // later also wires its events and position.
        this.chkReverse.Renderer = new ButtonThemeRenderer(this.chkReverse);
        this.timeLabel = new Label();
        this.timeLabel.AutoSize = true;
        this.timeLabel.Text = null;
        this.timeLabel.BackColor = Color.Transparent;
        this.commandPanel.Controls.Add(this.timeLabel);
        this.overlayCheckBox = new NCheckBox();
        this.commandPanel.Controls.Add(this.overlayCheckBox);
        this.overlayCheckBox.Renderer = new ButtonThemeRenderer(this.overlayCheckBox);
        this.overlayCheckBox.BackColor = Color.Transparent;
    }

    /// <summary>
    /// Returns a text-only command that starts a new group and shows a right-hand arrow; a click
    /// goes to OnPopupCommandClick.
    /// </summary>
    private NCommand CreateSplitGroupCommand()
    {
        var command = new NCommand
        {
            Properties =
            {
                BeginGroup = true,
                ShowArrowStyle = ShowArrowStyle.Right,
                Style = CommandStyle.Text
            }
        };
        command.Click += this.OnPopupCommandClick;
        return command;
    }

    /// <summary>
    /// For a polygon being edited, reverses its winding through the editor and redraws; anything
    /// else does nothing.
    /// </summary>
    private void dissolveCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            // The cast throws when CurrentShape is not a TGIS_Shape, and that exception is caught
            // below like any other.
            var shape = (TGIS_Shape)this.GisViewer.Editor.CurrentShape;
            if ((shape != null) && (shape.ShapeType == TGIS_ShapeType.Polygon))
            {
                this.GisViewer.Editor.ChangeWinding();
                this.GisViewer.Refresh();
            }
        }
        catch
        {
            // Any failure, including no editor, disables the command for good; nothing in this
            // file enables it again.
            this.dissolveCommand.Enabled = false;
        }
    }

    /// <summary>
    /// Flips the command's check mark and copies the new state to the editor, so the two cannot
    /// drift apart.
    /// </summary>
    private void showPointNumbersCommand_Click(object sender, CommandEventArgs e)
    {
        this.showPointNumbersCommand.Checked = !this.showPointNumbersCommand.Checked;
        this.GisViewer.Editor.ShowPointsNumbers = this.showPointNumbersCommand.Checked;
        this.GisViewer.Refresh();
    }

    /// <summary>
    /// Builds the hidden panel used for splitting shapes: navigate and digitize tools, confirm and
    /// cancel, a layer check box, and a FormShapeSplit hosted as a child control.
    /// </summary>
    private void InitializeSplitPanel()
    {
        this.splitPanel = new NUIPanel();
        this.splitPanel.FillInfo.FillStyle = FillStyle.Solid;
        this.splitPanel.Visible = false;
        this.Controls.Add(this.splitPanel);
        this.splitPanel.BringToFront();
        this.gclass113_9 = new StyledToolbar
        {
            ShowTooltips = false
        };
        this.splitPanel.Controls.Add(this.gclass113_9);
        this.gclass113_9.Dock = System.Windows.Forms.DockStyle.None;
        this.gclass113_9.Location = new System.Drawing.Point(-1, -1);
        // These are separate command objects from the command panel's, but they use the same
        // navigate and digitize click handlers.
        this.navigateToolCommand = new NCommand();
        this.navigateToolCommand.Properties.Style = CommandStyle.ImageAndText;
        this.navigateToolCommand.Click += new CommandEventHandler(this.navigateToolCommand_Click);
        this.digitizeToolCommand = new NCommand();
        this.digitizeToolCommand.Properties.Style = CommandStyle.ImageAndText;
        this.digitizeToolCommand.Click += new CommandEventHandler(this.digitizeToolCommand_Click);
        this.confirmSplitCommand = new NCommand();
        this.confirmSplitCommand.Properties.BeginGroup = true;
        this.confirmSplitCommand.Properties.TooltipHeading = false;
        this.confirmSplitCommand.Properties.Style = CommandStyle.ImageAndText;
        this.confirmSplitCommand.Click += new CommandEventHandler(this.confirmSplitCommand_Click);
        this.cancelSplitCommand = new NCommand();
        this.cancelSplitCommand.Properties.Style = CommandStyle.ImageAndText;
        this.cancelSplitCommand.Click += new CommandEventHandler(this.cancelSplitCommand_Click);
        this.splitLayerCheckBox = new NCheckBox();
        this.splitLayerCheckBox.BackColor = Color.Transparent;
        this.splitPanel.Controls.Add(this.splitLayerCheckBox);
        this.shapeSplitForm = new FormShapeSplit();
        this.splitPanel.Controls.Add(this.shapeSplitForm);
    }

    /// <summary>
    /// Sets up the designer-made move panel: snapping, translate by base and target points, rotate,
    /// simplify and densify, plus an apply button.
    /// </summary>
    private void InitializeMovePanel()
    {
        this.pnlMove.FillInfo.FillStyle = FillStyle.Solid;
        this.pnlMove.Visible = false;
        this.pnlMove.BringToFront();
        this.cmbSnapLayers.SelectedIndexChanged += this.cmbSnapLayers_SelectedIndexChanged;
        // Snap distance starts at 12; the decimal key filter limits what can be typed in it.
        this.txtSnapDist.Text = "12";
        this.txtSnapDist.KeyPress += AppHelpers.HandleDecimalKeyPress;
        this.txtSnapDist.TextChanged += this.txtSnapDist_TextChanged;
        this.gclass113_10 = new StyledToolbar
        {
            ShowTooltips = false
        };
        this.pnlMove.Controls.Add(this.gclass113_10);
        this.gclass113_10.Dock = System.Windows.Forms.DockStyle.None;
        this.gclass113_10.ImageSize = new System.Drawing.Size(0x18, 0x18);
        // Uses pnlMove's height from before the change further down, where it becomes pnlRotate's
        // height plus 2.
        this.gclass113_10.Height = this.pnlMove.Height - 2;
        this.chkReverse.CheckedChanged += this.chkReverse_CheckedChanged;
        // Lines up chkReverse with the left edge of the snap layer combo and keeps its own
        // vertical position.
        this.chkReverse.Location = new System.Drawing.Point(this.cmbSnapLayers.Location.X, this.chkReverse.Location.Y);
        this.chkReverse.SendToBack();
        this.txtX.KeyPress += AppHelpers.HandleNumericKeyPress;
        this.txtY.KeyPress += AppHelpers.HandleNumericKeyPress;
        this.txtDeg.KeyPress += AppHelpers.HandleNumericKeyPress;
        // X, Y and angle all share one TextChanged handler.
        this.txtX.TextChanged += this.txtDeg_TextChanged;
        this.txtY.TextChanged += this.txtDeg_TextChanged;
        this.txtDeg.TextChanged += this.txtDeg_TextChanged;
        this.btnRotate.Click += this.btnRotate_Click;
        this.barCenter.HasGripper = false;
        this.barCenter.BackgroundType = BackgroundType.GradientSkinnedNormal;
        this.pickRotateCommand = new NCommand();
        this.pickRotateCommand.Properties.ImageInfo.Image = Resources._16_selectMode;
        this.pickRotateCommand.Click += this.pickRotateCommand_Click;
        this.barCenter.Commands.Add(this.pickRotateCommand);
        this.btnTranslate.Click += this.btnTranslate_Click;
        var panel = this.pnlTranslate;
        var panel2 = this.pnlRotate;
        var panel3 = this.pnlSimplify;
        var panel4 = this.pnlDensify;
        // All four sub-panels are placed on the same spot, at pnlRotate's x and at the top of
        // pnlMove, so they overlap one another.
        var point = new System.Drawing.Point(this.pnlRotate.Location.X, 0);
        panel4.Location = point;
        panel3.Location = point;
        panel2.Location = point;
        panel.Location = point;
        this.barBase.HasGripper = false;
        this.barBase.BackgroundType = BackgroundType.GradientSkinnedNormal;
        this.barTarget.HasGripper = false;
        this.barTarget.BackgroundType = BackgroundType.GradientSkinnedNormal;
        this.pickOriginCommand = new NCommand();
        this.pickOriginCommand.Properties.ImageInfo.Image = Resources._16_selectMode;
        this.pickOriginCommand.Click += this.pickOriginCommand_Click;
        this.barBase.Commands.Add(this.pickOriginCommand);
        this.lineSnapCommand = new NCommand();
        this.lineSnapCommand.Properties.ImageInfo.Image = Resources._16_selectMode;
        this.lineSnapCommand.Click += this.lineSnapCommand_Click;
        this.barTarget.Commands.Add(this.lineSnapCommand);
        this.txtBaseX.KeyPress += AppHelpers.HandleNumericKeyPress;
        this.txtBaseY.KeyPress += AppHelpers.HandleNumericKeyPress;
        this.txtTargetX.KeyPress += AppHelpers.HandleNumericKeyPress;
        this.txtTargetY.KeyPress += AppHelpers.HandleNumericKeyPress;
        this.txtDifferenceX.KeyPress += AppHelpers.HandleNumericKeyPress;
        this.txtDifferenceY.KeyPress += AppHelpers.HandleNumericKeyPress;
        this.txtBaseX.TextChanged += this.txtBaseX_TextChanged;
        this.txtBaseY.TextChanged += this.txtBaseY_TextChanged;
        this.txtTargetX.TextChanged += this.txtTargetX_TextChanged;
        this.txtTargetY.TextChanged += this.txtTargetY_TextChanged;
        this.txtDifferenceX.TextChanged += this.txtDifferenceX_TextChanged;
        this.txtDifferenceY.TextChanged += this.txtDifferenceY_TextChanged;
        // Makes the move panel two pixels taller than the rotate panel.
        this.pnlMove.Height = this.pnlRotate.Height + 2;
        this.btnRotate.Renderer = new ButtonThemeRenderer(this.btnRotate);
        this.btnTranslate.Renderer = new ButtonThemeRenderer(this.btnTranslate);
        this.btnSimplify.Renderer = new ButtonThemeRenderer(this.btnSimplify);
        this.btnUndoSimplify.Renderer = new ButtonThemeRenderer(this.btnUndoSimplify);
        this.btnSimplify.Click += this.btnSimplify_Click;
        // This undo button uses the densify undo handler; both undo paths pop the same stack_0.
        this.btnUndoSimplify.Click += this.btnUndoDensify_Click;
        this.txtMaxDistance.KeyPress += AppHelpers.HandleDecimalKeyPress;
        this.btnDensify.Renderer = new ButtonThemeRenderer(this.btnDensify);
        this.btnUndoDensify.Renderer = new ButtonThemeRenderer(this.btnUndoDensify);
        this.btnDensify.Click += this.btnDensify_Click;
        this.btnUndoDensify.Click += this.btnUndoDensify_Click;
        this.txtMaxDensifyDistance.KeyPress += AppHelpers.HandleDecimalKeyPress;
        this.applyEditCommand = new NCommand();
        this.applyEditCommand.Properties.ImageInfo.Image = Resources.undo24;
        this.applyEditCommand.Properties.Style = CommandStyle.ImageAndText;
        this.applyEditCommand.Click += this.applyEditCommand_Click;
        // The apply command is the only command on the move panel's toolbar.
        this.gclass113_10.Commands.Add(this.applyEditCommand);
    }

    private void btnDensify_Click(object sender, EventArgs e)
    {
        DensifyShapes();
    }

    /// <summary>
    /// Pops the last simplify or densify run from stack_0 and applies it, then redraws the viewer
    /// and refreshes attributes. Both undo buttons are disabled once the stack is empty, or
    /// straight away when it is null or already empty. When entries remain, their Enabled state is
    /// left as it was.
    /// </summary>
    private void btnUndoDensify_Click(object sender, EventArgs e)
    {
        if (stack_0 != null && stack_0.Count > 0)
        {
            stack_0.Pop().Apply();
            mainForm.RefreshViewer();
            mainForm.RefreshAttributesAsync();
            if (stack_0.Count == 0)
            {
                var undoSimplifyButton = btnUndoSimplify;
                btnUndoDensify.Enabled = false;
                undoSimplifyButton.Enabled = false;
                return;
            }
        }
        else
        {
            var undoSimplifyButton = btnUndoSimplify;
            btnUndoDensify.Enabled = false;
            undoSimplifyButton.Enabled = false;
        }
    }

    /// <summary>
    /// Reads the tolerance from txtMaxDistance and simplifies every selected shape of the target
    /// layer.
    /// </summary>
    private void btnSimplify_Click(object sender, EventArgs e)
    {
        SimplifyShapes();
    }

    /// <summary>
    /// Runs under a ViewerLock. Each selected uid is fetched and made editable, passed to the
    /// LayerEdit, and then given the simplified geometry. The whole run becomes one undo step on
    /// stack_0.
    /// </summary>
    private void SimplifyShapes()
    {
        TGIS_Shape simplified;
        TGIS_Shape shape;
        double tolerance = AppHelpers.ParseDoubleOrZero(txtMaxDistance.Text);
        // Empty, unreadable, zero or negative input gives a tolerance of zero or less, so nothing
        // changes and no undo step is pushed.
        if (tolerance <= 0.0)
        {
            return;
        }
        var viewerLock = new ViewerLock(GisViewer);
        try
        {
            var layerEdit = new LayerEdit(editState.TargetLayer);
            for (var i = 0; i < editState.SelectedUids.Count; i++)
            {
                shape = editState.TargetLayer.GetShape(editState.SelectedUids[i]);
                // The editable shape is what gets modified and handed to LayerEdit, so the shape
                // read from the layer is not used after this.
                shape = shape.MakeEditable();
                // The shape goes to the LayerEdit before its geometry is replaced; the later
                // Pop().Apply() is the undo path for it.
                layerEdit.AddShape(shape);
                simplified = shape.Simplify(tolerance);
                // When Simplify returns null, that shape keeps its geometry but is still part of
                // the undo step.
                if (simplified != null)
                {
                    shape.CopyGeometry(simplified);
                }
            }
            // Pushed even when SelectedUids is empty. If an exception stops the loop part way, the
            // shapes already changed stay changed and nothing is pushed.
            stack_0.Push(layerEdit);
            btnUndoSimplify.Enabled = true;
            // The extent is recalculated because simplified shapes may cover less area than
            // before.
            editState.TargetLayer.RecalcExtent();
            mainForm.method_487(mainForm.IsKnownLayerName(editState.TargetLayer.Name));
            mainForm.RefreshAttributesAsync();
        }
        catch (Exception exception)
        {
            // Errors are shown in a dialog instead of being rethrown, so the finally block still
            // releases the lock and redraws.
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            // Releasing in finally means the viewer is never left locked, whether the run
            // succeeds, fails or pushes nothing.
            viewerLock.ReleaseLock();
            mainForm.RefreshViewer();
        }
    }

    /// <summary>
    /// Works like SimplifyShapes, but adds points so no segment is longer than the value in
    /// txtMaxDensifyDistance; it enables the densify undo button.
    /// </summary>
    private void DensifyShapes()
    {
        TGIS_Shape shape;
        var maxDistance = AppHelpers.ParseDoubleOrZero(txtMaxDensifyDistance.Text);
        if (maxDistance <= 0.0)
        {
            return;
        }
        var viewerLock = new ViewerLock(GisViewer);
        try
        {
            var layerEdit = new LayerEdit(editState.TargetLayer);
            for (var i = 0; i < editState.SelectedUids.Count; i++)
            {
                shape = editState.TargetLayer.GetShape(editState.SelectedUids[i]);
                shape = shape.MakeEditable();
                layerEdit.AddShape(shape);
                // Densify changes the editable shape in place, so there is no null result to check
                // as there is in SimplifyShapes.
                ShapeExtensions.Densify(shape, maxDistance);
            }
            stack_0.Push(layerEdit);
            btnUndoDensify.Enabled = true;
            editState.TargetLayer.RecalcExtent();
            mainForm.method_487(mainForm.IsKnownLayerName(editState.TargetLayer.Name));
            mainForm.RefreshAttributesAsync();
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            viewerLock.ReleaseLock();
            mainForm.RefreshViewer();
        }
    }

    /// <summary>
    /// Sets secondPoint.Y to tgis_Point_0.Y plus the typed difference, then shows tgis_Point_1.Y in
    /// txtTargetY. For example, 200 plus 15 gives 215.
    /// </summary>
    private void txtDifferenceY_TextChanged(object sender, EventArgs e)
    {
        try
        {
            // isProcessingMouse is true while a handler writes the partner box, so this return
            // stops the two boxes from updating each other without end.
            if (isProcessingMouse)
            {
                return;
            }
            // Empty or non-numeric text makes Convert.ToDecimal throw; the catch writes it to the
            // console and the points stay as they were.
            var d = Convert.ToDecimal(txtDifferenceY.Text);
            d = ((decimal)tgis_Point_0.Y) + d;
            secondPoint.Y = (double)d;
            // Set just around the write to txtTargetY, so that box's TextChanged returns at once
            // instead of recalculating the difference.
            isProcessingMouse = true;
            txtTargetY.Text = tgis_Point_1.Y.ToString();
            isProcessingMouse = false;
            GisViewer.Refresh();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Same as the Y handler on the X axis: secondPoint.X becomes tgis_Point_0.X plus the
    /// difference, for example 100 plus 5 gives 105.
    /// </summary>
    private void txtDifferenceX_TextChanged(object sender, EventArgs e)
    {
        try
        {
            if (isProcessingMouse)
            {
                return;
            }
            // Working in decimal keeps values such as 0.1 exact while adding, before the result is
            // turned back into a double.
            var d = Convert.ToDecimal(txtDifferenceX.Text);
            d = ((decimal)tgis_Point_0.X) + d;
            secondPoint.X = (double)d;
            isProcessingMouse = true;
            txtTargetX.Text = tgis_Point_1.X.ToString();
            isProcessingMouse = false;
            GisViewer.Refresh();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Takes the typed value as the new secondPoint.Y and shows target minus tgis_Point_0.Y in
    /// txtDifferenceY. For example, 215 typed with a base of 200 shows 15.
    /// </summary>
    private void txtTargetY_TextChanged(object sender, EventArgs e)
    {
        try
        {
            if (isProcessingMouse)
            {
                return;
            }
            decimal d = Convert.ToDecimal(txtTargetY.Text);
            secondPoint.Y = (double)d;
            d = (decimal)tgis_Point_0.Y;
            // The text is parsed again instead of reusing d, because d now holds the base Y.
            d = Convert.ToDecimal(txtTargetY.Text) - d;
            isProcessingMouse = true;
            // Written between the guard settings so the difference box's handler does not change
            // the point a second time.
            txtDifferenceY.Text = d.ToString();
            isProcessingMouse = false;
            GisViewer.Refresh();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// X version of the target handler: secondPoint.X becomes the typed value and txtDifferenceX
    /// shows it minus tgis_Point_0.X, for example 105 minus 100 gives 5.
    /// </summary>
    private void txtTargetX_TextChanged(object sender, EventArgs e)
    {
        try
        {
            if (isProcessingMouse)
            {
                return;
            }
            decimal d = Convert.ToDecimal(txtTargetX.Text);
            secondPoint.X = (double)d;
            d = (decimal)tgis_Point_0.X;
            d = Convert.ToDecimal(txtTargetX.Text) - d;
            isProcessingMouse = true;
            txtDifferenceX.Text = d.ToString();
            isProcessingMouse = false;
            // Redraws so the map shows the moved target point right after each valid keystroke.
            GisViewer.Refresh();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }
}
