/*
 * Moves a DraggableTab between tab strips and floating windows. BeginDrag records the item and its
 * image, detaches the tab from its strip unless the whole window will move, computes the pointer
 * offset, collects candidate strips from the host and starts a MessageLoopMonitor. EndDrag updates
 * feedback for the current pointer: it marks the strip under the pointer with IncomingTab, or,
 * when no strip is hit, moves the host form or a layered window showing the drag image.
 * SetDragging ends the drag: it releases the image and window, stops the hook and places the tab
 * in its origin strip, a target strip or a floating form, and the host's ClearTabs always runs
 * last.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Nevron.Interop.Win32;
using PCSWMM;

public class TabDragHandler : IDragHandler
{
	private bool isDragging;

	private IDraggable dragItem;

	/// <summary>
	/// Owned here: disposed when BeginDrag receives a new image and when SetDragging finishes.
	/// </summary>
	private Image dragImage;

	/// <summary>
	/// Filled by the host's AddPanelItems in BeginDrag. Without a host it stays empty, so EndDrag
	/// always shows feedback and PlaceTab places nothing.
	/// </summary>
	private List<TabStrip> targetStrips;

	private LayeredWindow dragWindow;

	internal IPanelHost host;

	internal MessageLoopMonitor dragHook;

	internal TabDragHandler(IPanelHost panelHost)
	{
		host = panelHost;
		targetStrips = new List<TabStrip>();
	}

	public virtual bool CanDrag(IDraggable item)
	{
		return true;
	}

	/// <summary>
	/// Returns true even when setup throws; in that case the exception is written to the console
	/// and the hook is released.
	/// </summary>
	public virtual bool BeginDrag(IDraggable item, Image image)
	{
		if (!TryStartDrag(item))
		{
			return false;
		}
		try
		{
			if ((object)dragImage != null)
			{
				dragImage.Dispose();
				dragImage = null;
			}
			dragImage = image;
			DragInfo dragInfo = item.DragInfo;
			dragItem = item;
			isDragging = true;
			dragInfo.SetState(ExportFormat.Value1);
			DraggableTab tab = (DraggableTab)dragItem;
			tab.DragHandler = this;
			tab.originStrip = tab.strip;
			// Script editors take this handler's host, while other tabs look theirs up from their
			// top-level window. This must precede DetachFromStrips, which clears strip and with it
			// IsSingleTab's tab-count check.
			if (tab.content is PCSWMM.Scripts.ScriptEditor)
			{
				tab.SetHost(host);
			}
			else
			{
				tab.ResolveHost();
			}
			// The tab stays in its strip only when it is the sole tab and no multi-row strip is
			// involved; in that case the whole window is dragged instead.
			if (!tab.IsSingleTab || tab.SupportReorder)
			{
				tab.DetachFromStrips();
			}
			Rectangle rectangle;
			// Offset from the window corner: a mouse-down at (300,200) with the origin strip's
			// screen rectangle at (250,180) gives (50,20).
			if (tab.Host != null && tab.IsSingleTab && !tab.SupportReorder)
			{
				if ((object)tab.originStrip != null)
				{
					rectangle = tab.originStrip.RectangleToScreen(tab.originStrip.Bounds);
				}
				else
				{
					rectangle = tab.Host.GetForm().Bounds;
				}
				Point location = rectangle.Location;
				dragInfo.SetOffset(new Point(dragInfo.GetMouseDownPoint().X - location.X, dragInfo.GetMouseDownPoint().Y - location.Y));
			}
			else
			{
				// The offset is mouse-down minus the source bounds location plus the tab bounds
				// location: (130,40) - (100,30) + (10,5) = (40,15). The first SetOffset only holds
				// the tab location for the second to add.
				Point point = dragInfo.GetSourceBounds().Location;
				point = new Point(dragInfo.GetMouseDownPoint().X - point.X, dragInfo.GetMouseDownPoint().Y - point.Y);
				dragInfo.SetOffset(dragInfo.GetTabBounds().Location);
				dragInfo.SetOffset(new Point(point.X + dragInfo.GetOffset().X, point.Y + dragInfo.GetOffset().Y));
			}
			host?.AddPanelItems(targetStrips, tab);
			EnsureHookActive();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
			ReleaseHook();
		}
		return true;
	}

	public virtual bool TryStartDrag(IDraggable item)
	{
		if (isDragging)
		{
			return false;
		}
		if (item == null)
		{
			return false;
		}
		return item.AllowDrag;
	}

	/// <summary>
	/// Any strip containing the pointer gets IncomingTab and suppresses feedback. The loop still
	/// visits every strip, so the others lose a stale IncomingTab.
	/// </summary>
	public virtual void EndDrag()
	{
		bool showFeedback = true;
		if ((object)dragItem != null && (object)dragItem.DragInfo != null)
		{
			dragItem.DragInfo.SetState(ExportFormat.Value2);
			dragItem.ResetDrag();
			DraggableTab tab = dragItem as DraggableTab;
			if ((object)tab != null)
			{
				Point mousePosition = Control.MousePosition;
				for (int i = 0; i < targetStrips.Count; i++)
				{
					if (targetStrips[i].StripBounds.Contains(mousePosition))
					{
						bool hidden = false;
						// If the tab is still in a strip and its host form is a live FormFloating,
						// that form is passed to ShowWindow and the layered window is left alone.
						if ((object)tab.strip != null)
						{
							FormFloating formFloating = tab.Host.GetForm() as FormFloating;
							if ((object)formFloating != null && !formFloating.IsDisposed)
							{
								NUser32.ShowWindow(formFloating.Handle, 0);
								hidden = true;
							}
						}
						if (!hidden && (object)dragWindow != null)
						{
							dragWindow.HideWindow();
						}
						ActivateTargetWindow(targetStrips[i]);
						showFeedback = false;
						targetStrips[i].IncomingTab = tab;
					}
					else if ((object)targetStrips[i].IncomingTab != null)
					{
						targetStrips[i].IncomingTab = null;
					}
				}
				if (!tab.IsScriptPanel && tab.IsSingleTab && tab.Host.GetForm() is FormFloating formFloating2 && !formFloating2.IsDisposed && formFloating2.Visible)
				{
					formFloating2.RefreshItem(tab);
				}
			}
			if (showFeedback)
			{
				ShowDragFeedback();
			}
		}
	}

	/// <summary>
	/// Brings the strip's top-level window to the foreground only when the window under the pointer
	/// belongs to another top-level window; failures are only written to the console.
	/// </summary>
	private void ActivateTargetWindow(TabStrip strip)
	{
		try
		{
			if (strip == null)
			{
				return;
			}
			Control control = strip.TopLevelControl;
			if ((object)control == null)
			{
				return;
			}
			IntPtr intPtr = NativeMethods.WindowFromPoint(Control.MousePosition);
			if (!(intPtr != IntPtr.Zero))
			{
				return;
			}
			Control control2 = Control.FromHandle(intPtr);
			if ((object)control2 != null)
			{
				control2 = control2.TopLevelControl;
			}
			if ((object)control2 != control)
			{
				NativeMethods.SetForegroundWindow(control.Handle);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Either moves the host form itself (single tab, no reordering) or shows the drag image in a
	/// layered window. An empty location first triggers ResetDrag to compute it from the mouse.
	/// </summary>
	private void ShowDragFeedback()
	{
		if ((object)dragItem == null)
		{
			return;
		}
		DraggableTab tab = (DraggableTab)dragItem;
		Point location = dragItem.DragInfo.GetWindowBounds().Location;
		if (location.IsEmpty)
		{
			tab.ResetDrag();
			location = dragItem.DragInfo.GetWindowBounds().Location;
		}
		Form form = tab.Host.GetForm();
		if (tab.content?.TopLevelControl is FormFloating formFloating)
		{
			form = formFloating;
		}
		if (tab.IsSingleTab && (object)form != null && !tab.SupportReorder)
		{
			if (form.IsDisposed)
			{
				return;
			}
			if (form is FormMain formMain)
			{
				// In the main form with other tabs present, a non-script tab moves nothing.
				if (formMain.tabStrip.TabCount > 1 && !tab.IsScriptPanel)
				{
					return;
				}
			}
			else
			{
				ActivateTargetWindow(tab.strip);
			}
			// A maximized form is restored first so that the new Location applies.
			if (form.WindowState == FormWindowState.Maximized)
			{
				form.WindowState = FormWindowState.Normal;
			}
			form.Location = location;
			if (form is FormFloating formFloating2 && !formFloating2.Visible)
			{
				NUser32.ShowWindow(formFloating2.Handle, 4);
				formFloating2.StartRefreshTimer();
			}
		}
		else
		{
			if ((object)dragWindow == null)
			{
				dragWindow = new LayeredWindow();
				dragWindow.TopMost = true;
				dragWindow.Moveable = false;
				dragWindow.Transparent = true;
				((Control)dragWindow).Visible = false;
			}
			// An earlier background image other than dragImage is disposed; dragImage itself stays
			// owned by this handler.
			if ((object)((Control)dragWindow).BackgroundImage != null && (object)((Control)dragWindow).BackgroundImage != (object)dragImage)
			{
				((Control)dragWindow).BackgroundImage.Dispose();
				((Control)dragWindow).BackgroundImage = null;
			}
			((Control)dragWindow).BackgroundImage = dragImage;
			if ((object)dragImage != null)
			{
				((Control)dragWindow).Size = dragImage.Size;
			}
			dragWindow.ShowWindow(location);
			tab.ResetStrip(tab.originStrip);
			tab.ResetStrip(tab.hoverStrip);
		}
	}

	/// <summary>
	/// dropped chooses between placing the tab at the pointer and returning it to its origin strip.
	/// </summary>
	public virtual void SetDragging(bool dropped)
	{
		try
		{
			if ((object)dragWindow != null)
			{
				NUser32.DestroyWindow(((Control)dragWindow).Handle);
				dragWindow = null;
			}
			if ((object)dragImage != null)
			{
				dragImage.Dispose();
				dragImage = null;
				GC.Collect();
			}
			DraggableTab tab = (DraggableTab)dragItem;
			if (tab == null)
			{
				return;
			}
			Point mousePosition = Control.MousePosition;
			TabStrip dropTarget = null;
			// dropTarget ends as the last strip that both has IncomingTab and contains the
			// pointer; the other strips lose the marker and repaint.
			for (int i = 0; i < targetStrips.Count; i++)
			{
				if ((object)targetStrips[i].IncomingTab != null)
				{
					if (targetStrips[i].StripBounds.Contains(mousePosition))
					{
						dropTarget = targetStrips[i];
						continue;
					}
					targetStrips[i].IncomingTab = null;
				}
				targetStrips[i].Refresh();
			}
			ReleaseHook();
			Form form = tab.Host.GetForm();
			if (form is FormFloating formFloating)
			{
				formFloating.StopRefreshTimer();
			}
			bool placeTab = true;
			bool handled = false;
			// Snapshot needed because isDragging is cleared below, but the fallback still depends
			// on its earlier value.
			bool wasDragging = isDragging;
			if (isDragging)
			{
				dragItem.DragInfo.SetState(ExportFormat.Value3);
				isDragging = false;
				// Releases whichever control holds the mouse capture.
				Control control = Control.FromHandle(NUser32.GetCapture());
				if ((object)control != null)
				{
					control.Capture = false;
				}
				if (!dropped)
				{
					if (tab.originStrip != null)
					{
						tab.originStrip.AddTab(tab);
						// SelectedTab is set to null first when the tab is already selected, so
						// the final assignment always goes from a different value to the tab.
						if ((object)tab.originStrip.SelectedTab == tab)
						{
							tab.originStrip.SelectedTab = null;
						}
						tab.originStrip.SelectedTab = tab;
						tab.originStrip.UpdateTabBounds();
						tab.originStrip.Refresh();
						handled = true;
					}
				}
				else
				{
					// A single-tab, non-script drop first tries to dock into the strip under the
					// pointer; PlaceTab is used only when that fails.
					if (tab.IsSingleTab && !tab.IsScriptPanel && TryDockToStrip(tab, form, mousePosition))
					{
						handled = true;
						placeTab = false;
					}
					if (placeTab)
					{
						PlaceTab(dropTarget);
						handled = true;
					}
					dragItem.CancelDrag();
				}
			}
			// Only a cancelled drag with no origin strip reaches this branch, since every other
			// path sets handled.
			if (!handled && wasDragging)
			{
				if (tab.IsSingleTab)
				{
					if (form != null && !form.IsDisposed)
					{
						if (form is FormFloating)
						{
							((FormFloating)form).ShowForItem(tab);
						}
						else if (form is FormMain formMain)
						{
							formMain.tabStrip.AddTab(tab);
							if ((object)formMain.tabStrip.SelectedTab == tab)
							{
								formMain.tabStrip.SelectedTab = null;
							}
							formMain.tabStrip.SelectedTab = tab;
						}
					}
					else
					{
						FormFloating newForm = new FormFloating();
						newForm.SetOwner(dropTarget.TabHost);
						newForm.ShowForItem(tab);
					}
				}
				else if (tab.strip != null)
				{
					tab.strip.AddTab(tab);
					if ((object)tab.strip.SelectedTab == tab)
					{
						tab.strip.SelectedTab = null;
					}
					tab.strip.SelectedTab = tab;
				}
				else
				{
					FormFloating newForm = new FormFloating();
					newForm.SetOwner(dropTarget.TabHost);
					newForm.ShowForItem(tab);
				}
			}
			if ((object)dropTarget != null)
			{
				if ((object)dropTarget.IncomingTab != null)
				{
					dropTarget.IncomingTab = null;
				}
				dropTarget.Refresh();
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			// Runs whether or not placement threw.
			host?.ClearTabs();
		}
	}

	/// <summary>
	/// Has three outcomes: move and show a floating window that holds only this tab, add the tab to
	/// dropTarget, or open a new floating window for it.
	/// </summary>
	private void PlaceTab(TabStrip dropTarget)
	{
		DraggableTab tab = (DraggableTab)dragItem;
		if (targetStrips.Count == 0)
		{
			return;
		}
		FormFloating formFloating = tab.FloatingWin;
		if (formFloating != null)
		{
			Point location = tab.DragInfo.GetWindowBounds().Location;
			if (location.IsEmpty)
			{
				tab.ResetDrag();
			}
			formFloating.Location = tab.DragInfo.GetWindowBounds().Location;
			if (!formFloating.Visible)
			{
				formFloating.Show();
			}
		}
		else if (dropTarget != null)
		{
			// Removes the tab from a different strip before adding it to the drop target.
			if ((object)tab.strip != null && (object)tab.strip != (object)dropTarget)
			{
				tab.DetachFromStrips();
			}
			dropTarget.AddTab(tab);
			if ((object)dropTarget.SelectedTab == tab)
			{
				dropTarget.SelectedTab = null;
			}
			dropTarget.SelectedTab = tab;
		}
		else
		{
			if (tab.originStrip != null)
			{
				tab.originStrip.UpdateTabBounds();
				tab.originStrip.Refresh();
			}
			// The new window takes editorName as its Name and, when the tab has a host, is owned
			// by it, with its strip passed to the host's RemovePanelItem.
			formFloating = new FormFloating();
			formFloating.Name = tab.editorName;
			IPanelHost panelHost = tab.Host;
			if (panelHost != null)
			{
				formFloating.SetOwner(panelHost);
				panelHost.RemovePanelItem(formFloating.tabStrip);
			}
			else
			{
				formFloating.tabStrip.TabHost = dropTarget?.TabHost;
			}
			formFloating.ShowForItem(tab);
		}
	}

	[SpecialName]
	public IDraggable GetHost()
	{
		return dragItem;
	}

	[SpecialName]
	public bool IsActive()
	{
		return isDragging;
	}

	internal virtual MessageLoopMonitor Hook
	{
		get
		{
			return dragHook;
		}
		set
		{
			// Null is rejected with an exception; other values are ignored while a drag is in
			// progress.
			if (value == null)
			{
				throw new ArgumentException("You may not set null as a hook!");
			}
			if (!isDragging)
			{
				dragHook = value;
			}
		}
	}

	/// <summary>
	/// Creates the monitor on first use and starts pumping only when it is not already running.
	/// </summary>
	internal void EnsureHookActive()
	{
		if (dragHook == null)
		{
			dragHook = new MessageLoopMonitor(this);
		}
		if (!dragHook.get_IsRunning())
		{
			dragHook.PumpMessages();
		}
	}

	/// <summary>
	/// Stops this handler's monitor if it is running, then always issues the static RequestStop.
	/// </summary>
	internal void ReleaseHook()
	{
		if (dragHook != null && dragHook.get_IsRunning())
		{
			dragHook.Stop();
		}
		MessageLoopMonitor.RequestStop();
	}

	private bool TryDockToStrip(DraggableTab tab, Form form, Point point)
	{
		int index;
		// Finds the first strip that contains the point; an index equal to Count means none did.
		for (index = 0; index < targetStrips.Count; index++)
		{
			if (targetStrips[index].StripBounds.Contains(point))
			{
				break;
			}
		}
		if (index == targetStrips.Count)
		{
			return false;
		}
		// A floating source form is closed and disposed after the tab leaves its strip, and the
		// tab's host is cleared before the tab joins the target strip.
		if (form is FormFloating)
		{
			tab.strip?.RemoveTab(tab);
			form.Close();
			form.Dispose();
			tab.DetachHost();
		}
		targetStrips[index].AddTab(tab);
		if ((object)targetStrips[index].SelectedTab == tab)
		{
			targetStrips[index].SelectedTab = null;
		}
		targetStrips[index].SelectedTab = tab;
		return true;
	}
}
