/*
 * Adapts the Nevron toolbar to the display scale and adds a few options. It scales the drop-down
 * arrow width, command heights and image sizes, draws an optional bottom border, and supplies
 * custom command collection and renderer types. It can also hold off command updates until
 * ResumeUpdates runs a full measure and refresh.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Windows.Forms;

public class StyledToolbar : NToolbar
{
    static StyledToolbar()
    {
        // The arrow width scales from 13 pixels, never goes below 13, and is forced to be odd.
        // Example: a scaled width of 20 becomes 21.
        StyledToolbar.ArrowWidth = Math.Max(13, AppHelpers.ScaleHorizontal(13));
        if (StyledToolbar.ArrowWidth % 2 == 0)
        {
            StyledToolbar.ArrowWidth++;
        }
    }

    public StyledToolbar()
    {
        this.ShowBottomBorder = false;
        this.HasPadding = false;
        this.HasGripper = false;
        this.BackgroundType = BackgroundType.SystemGradient;
        this.ImageSize = AppHelpers.ScaleDimensions(16, 16);
        this.TabStop = false;
    }

    protected override NCommandCollection CreateCommandsCore()
    {
        return new OwnedCommandCollection(this);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        try
        {
            // Exceptions thrown by the base mouse-leave handling are swallowed.
            base.OnMouseLeave(e);
        }
        catch
        {
        }
    }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
        base.OnPaintBackground(e);
        if (this.ShowBottomBorder)
        {
            Pen pen = new Pen(NUIManager.Palette.ControlBorder);
            // One-pixel line along the last client row.
            e.Graphics.DrawLine(pen, 0, base.ClientSize.Height - 1, base.ClientSize.Width, base.ClientSize.Height - 1);
            pen.Dispose();
        }
    }

    protected override NCommandRenderer CreateRendererCore()
    {
        return new CommandToolbarRenderer(this);
    }

    protected override Rectangle GetArrowRect(NCommand comm)
    {
        Rectangle bounds = comm.VisualState.Bounds;
        // The arrow occupies a strip ArrowWidth wide at the right end of the command, at full
        // height.
        int x = bounds.Right - StyledToolbar.ArrowWidth;
        int top = bounds.Top;
        return new Rectangle(x, top, StyledToolbar.ArrowWidth, bounds.Height);
    }

    /// <summary>
    /// Exposes the protected arrow rectangle to callers in the same assembly.
    /// </summary>
    internal Rectangle GetArrowBounds(NCommand command)
    {
        return this.GetArrowRect(command);
    }

    protected override void MeasureCommand(MeasureCommandEventArgs args)
    {
        base.MeasureCommand(args);
        // Adjusts sizes only when scaling has widened the arrow past its 13 pixel base.
        if (StyledToolbar.ArrowWidth > 13)
        {
            NCommand command = args.Command;
            int width = args.Size.Width;
            int height = args.Size.Height;
            if (command.Commands.Count > 0 || command.Properties.ShowArrowStyle == ShowArrowStyle.Always)
            {
                // Commands with a drop-down arrow grow by the extra arrow width. Example:
                // ArrowWidth 21 adds 8 pixels.
                width = args.Size.Width + StyledToolbar.ArrowWidth - 13;
            }
            if (height < LayoutHelpers.ButtonHeight)
            {
                height = LayoutHelpers.ButtonHeight;
            }
            args.Size = new Size(width, height);
        }
    }

    protected override void SetDropped(NCommand comm)
    {
        // Raises menu command height to LayoutHelpers.ButtonHeight and scales the image size. Both
        // happen only while the height is below that value, so a second drop does not scale the
        // images again.
        if (comm.Properties.MenuOptions.CommandSize.Height < LayoutHelpers.ButtonHeight)
        {
            comm.Properties.MenuOptions.CommandSize = new Size(comm.Properties.MenuOptions.CommandSize.Width, LayoutHelpers.ButtonHeight);
            comm.Properties.MenuOptions.ImageSize = AppHelpers.ScaleSize(comm.Properties.MenuOptions.ImageSize);
        }
        base.SetDropped(comm);
    }

    public override void UpdateCommands(bool measure, bool refresh)
    {
        // While suspended, update requests are dropped, not queued; ResumeUpdates makes up for
        // them.
        if (!this.updatesSuspended)
        {
            if (this.HasPadding)
            {
                NPadding value = new NPadding(1);
                // Writes an NPadding of 1 into the base class field named l1l1lllI1 before the
                // base update runs.
                AppHelpers.SetPrivateFieldValue(this, "l1l1lllI1", typeof(NCommandParent), value);
            }
            base.UpdateCommands(measure, refresh);
        }
    }

    internal void SuspendUpdates()
    {
        this.updatesSuspended = true;
    }

    internal void ResumeUpdates()
    {
        this.updatesSuspended = false;
        // Forces a full measure and refresh so that changes made while suspended take effect.
        this.UpdateCommands(true, true);
    }

    internal bool ShowBottomBorder;

    internal bool HasPadding;

    internal static int ArrowWidth;

    private bool updatesSuspended;
}
