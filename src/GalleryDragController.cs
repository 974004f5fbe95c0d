/*
 * Runs drag-and-drop for a gallery host. BeginDrag records the image, source and item, sets the
 * dragging flag, stores the grab offset and starts a message loop monitor with this controller as
 * its handler. EndDrag drops an item on the panel under the mouse or moves a dragged group, then
 * shows the image in a layered window. SetDragging tears all of this down and clears the flag. The
 * flag gates TryStartDrag and SetHook, and this controller owns and disposes the image.
 */
using Nevron.Interop.Win32;
using PCSWMM;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Nevron.UI;
using Nevron.GraphicsCore;

internal class GalleryDragController : IDragHandler
{

    private Image dragImage;

    private PackageGalleryItem dragItem;
    
    private LayeredWindow dragWindow;

    private GalleryGroupHost host;

    private IDraggable dragSource;

    private bool dragging;

    internal MessageLoopMonitor Hook;  

    [SpecialName]
    public IDraggable GetHost()
    {
        return this.dragSource;
    }

    [SpecialName]
    public bool IsActive()
    {
        return this.dragging;
    }

    [SpecialName]
    internal virtual MessageLoopMonitor GetHook()
    {
        return this.Hook;
    }

    [SpecialName]
    internal virtual void SetHook(MessageLoopMonitor hook)
    {
        // Null is rejected; during a drag the call is ignored, so the running monitor is not
        // swapped.
        if (hook == null)
        {
            throw new ArgumentException("You may not set null as a hook!");
        }
        if (!this.dragging)
        {
            this.Hook = hook;
        }
    }

    internal GalleryDragController(GalleryGroupHost host)
    {
        this.host = host;
    }

    /// <summary>
    /// Creates the monitor once and starts pumping only when it is not running, so repeated calls
    /// do not start a second loop.
    /// </summary>
    internal void EnsureHook()
    {
        if (this.Hook == null)
        {
            this.Hook = new MessageLoopMonitor(this);
        }
        if (!this.Hook.get_IsRunning())
        {
            this.Hook.PumpMessages();
        }
    }

    /// <summary>
    /// The static RequestStop runs even when no monitor exists or it has already stopped.
    /// </summary>
    internal void ReleaseHook()
    {
        if (this.Hook != null && this.Hook.get_IsRunning())
        {
            this.Hook.Stop();
        }
        MessageLoopMonitor.RequestStop();
    }

    public virtual bool CanDrag(IDraggable source)
    {
        return true;
    }

    internal void BeginDrag(IDraggable source, PackageGalleryItem item, Bitmap image)
    {
        try
        {
            // The previous image is disposed first; the passed bitmap is then owned by this
            // controller.
            if (this.dragImage != null)
            {
                this.dragImage.Dispose();
                this.dragImage = null;
            }
            this.dragImage = image;
            this.dragSource = source;
            this.dragItem = item;
            this.dragging = true;
            source.DragInfo.SetState(ExportFormat.Value1);
            Point location;
            DragInfo info = source.DragInfo;
            location = info.GetItemBounds().Location;
            // The offset is the start point minus the item's top-left corner, i.e. the grab point
            // inside the item: start (130,45) with bounds at (100,20) gives (30,25).
            info.SetOffset(new Point(info.GetStartPoint().X - location.X, info.GetStartPoint().Y - location.Y));
            if (item == null)
            {
                ((Control)source).Parent.Refresh();
            }
            this.EnsureHook();
            return;
        }
        catch (Exception ex)
        {
            // A failure is logged to the console and the monitor is stopped.
            Console.Write(ex.ToString());
            this.ReleaseHook();
            return;
        }
    }

    public virtual bool TryStartDrag(IDraggable source)
    {
        // Refuses while a drag is running or when there is no source; otherwise the source's
        // AllowDrag decides.
        if (this.dragging)
        {
            return false;
        }
        if (source == null)
        {
            return false;
        }
        return source.AllowDrag;
    }

    public virtual void EndDrag()
    {
        bool flag = true;
        // Nothing happens without a source or its DragInfo.
        if (this.GetHost() != null && this.GetHost().DragInfo != null)
        {
            this.GetHost().DragInfo.SetState(ExportFormat.Value2);
            this.GetHost().ResetDrag();
            if (this.GetHost() is DraggableGalleryPanel)
            {
                DraggableGalleryPanel targetPanel;
                // Control.MousePosition is in screen coordinates; the first panel whose visible
                // bounds contain it becomes the target.
                Point mousePosition = Control.MousePosition;
                targetPanel = null;
                int num = 0;
                while (num < this.host.Panels.Length)
                {
                    if (!this.host.Panels[num].GetVisibleBounds().Contains(mousePosition))
                    {
                        num++;
                    }
                    else
                    {
                        targetPanel = this.host.Panels[num];
                        break;
                    }
                }
                // Only a panel whose group type is the default value accepts the drop; any other
                // panel is discarded.
                if (targetPanel != null && targetPanel.GetGroupType() != default)
                {
                    targetPanel = null;
                }
                if (targetPanel != null)
                {
                    targetPanel.InsertDroppedItem(this.dragItem, this.GetHost().DragInfo.GetDragBounds());
                }
            }
            else if (this.GetHost() is GalleryGroupControl)
            {
                this.host.MoveGroup(this.GetHost());
            }
            if (flag)
            {
                this.ShowDragWindow();
                return;
            }
            return;
        }
    }

    private void ShowDragWindow()
    {
        if (this.GetHost() == null)
        {
            return;
        }
        Point location = this.GetHost().DragInfo.GetDragBounds().Location;
        // An empty location (0,0) makes the source reset its drag data, and the location is read
        // again.
        if (location.IsEmpty)
        {
            this.GetHost().ResetDrag();
            location = this.GetHost().DragInfo.GetDragBounds().Location;
        }
        // The window is created once as hidden, topmost, transparent and fixed, then reused for
        // later drags.
        if (this.dragWindow == null)
        {
            this.dragWindow = new LayeredWindow();
            this.dragWindow.TopMost = true;
            this.dragWindow.Moveable = false;
            this.dragWindow.Transparent = true;
            this.dragWindow.Visible = false;
        }
        // An old background is disposed only when it differs from dragImage, so the image still
        // being shown is not disposed here.
        if (this.dragWindow.BackgroundImage != null && this.dragWindow.BackgroundImage != this.dragImage)
        {
            this.dragWindow.BackgroundImage.Dispose();
            this.dragWindow.BackgroundImage = null;
        }
        this.dragWindow.BackgroundImage = this.dragImage;
        if (this.dragImage != null)
        {
            this.dragWindow.Size = this.dragImage.Size;
        }
        this.dragWindow.ShowWindow(location);
    }

    public virtual void SetDragging(bool cancel)
    {
        try
        {
            if (this.dragWindow != null)
            {
                // The native window is destroyed and the reference dropped, so ShowDragWindow
                // builds a new one next time.
                NUser32.DestroyWindow(this.dragWindow.Handle);
                this.dragWindow = null;
            }
            if (this.dragImage != null)
            {
                this.dragImage.Dispose();
                this.dragImage = null;
                GC.Collect();
            }
            // The item is reselected or set back to Normal, depending on a value read by
            // reflection from its NGalleryItem base.
            if (this.dragItem != null)
            {
                Type type = typeof(NGalleryItem);
                if ((bool)AppHelpers.GetPrivateFieldValue(this.dragItem, "", type))
                {
                    AppHelpers.SetPrivateFieldValue(this.dragItem, "l1l1lIII1", type, false);
                    this.dragItem.Selected = true;
                }
                else
                {
                    this.dragItem.ApplyItemState(ItemState.Normal);
                }
            }
            // The monitor stops before the flag is cleared; the state change, capture release and
            // cancel run only if a drag was active.
            this.ReleaseHook();
            if (this.dragging)
            {
                this.GetHost().DragInfo.SetState(ExportFormat.Value3);
                this.dragging = false;
                Control control = Control.FromHandle( NUser32.GetCapture());
                if (control != null)
                {
                    control.Capture = false;
                    control.Refresh();
                }
                // Only when cancel is true is the source told to cancel its drag.
                if (cancel)
                {
                    this.GetHost().CancelDrag();
                }
            }
            this.host.Refresh();
            return;
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
            return;
        }
        finally
        {
            // Painting of the item is turned back on even after an exception.
            if (this.dragItem != null)
            {
                this.dragItem.suppressPaint = false;
            }
        }
    }
}
