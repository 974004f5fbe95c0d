/*
 * Represents a draggable tab that wraps one content control and tracks three strips: the one it
 * sits in, the one a drag started from and one it hovers over. Per-drag data lives in a DragInfo
 * that is created on first use. A drag handler drives the drag and calls back into SetHost or
 * ResolveHost, DetachFromStrips, ResetDrag and CancelDrag; by default this is a TabDragHandler
 * built for the strip's TabHost. Host resolution must run while the tab is still in its strip,
 * because IsSingleTab is set only when strip.TabCount is 1 and DetachFromStrips clears strip.
 * Header changes, reorders and drops are reported through three delegate fields with lock-free add
 * and remove methods.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Threading;
using PCSWMM;

public partial class DraggableTab : IDraggable
{
	public delegate void HeaderChangedHandler(TabStrip strip, NamedItemEventArgs e);

	public delegate void TabEventHandler(TabStrip strip, DragEventArgs2 e);

	/// <summary>
	/// Created on first read of DragHandler, then replaced by TabDragHandler.BeginDrag with the
	/// handler that runs the drag.
	/// </summary>
	internal IDragHandler dragHandler;

	private DragInfo dragInfo;

	private bool isDragging;

	private bool allowDrag;

	private bool isSingleTab;

	private IPanelHost host;

	internal string editorName;

	internal string header;

	internal Control content;

	private string tooltips;

	internal TabStrip strip;

	public Rectangle bounds;

	internal TabStrip hoverStrip;

	/// <summary>
	/// Set by BeginDrag to the strip the tab was in. DetachFromStrips does not clear it, so a
	/// cancelled drag can put the tab back there.
	/// </summary>
	internal TabStrip originStrip;

	private HeaderChangedHandler headerChanged;

	private TabEventHandler reordered;

	private TabEventHandler dropped;

	public virtual IDragHandler DragHandler
	{
		get
		{
			if (dragHandler == null)
			{
				// Built once and cached, so it keeps the TabHost of whatever strip holds the tab
				// at first access; with no strip the handler gets a null host.
				dragHandler = new TabDragHandler(strip?.TabHost);
			}
			return dragHandler;
		}
		set
		{
			dragHandler = value;
		}
	}

	public DragInfo DragInfo
	{
		get
		{
			if (dragInfo == null)
			{
				dragInfo = new DragInfo();
			}
			return dragInfo;
		}
	}

	public virtual Size DragSize
	{
		get
		{
			if ((object)content == null)
			{
				return Size.Empty;
			}
			return content.Size;
		}
	}

	public bool IsDragging => isDragging;

	public virtual bool AllowDrag
	{
		get
		{
			return allowDrag;
		}
		set
		{
			allowDrag = value;
		}
	}

	public bool IsSingleTab => isSingleTab;

	/// <summary>
	/// originStrip is checked too, because strip is null once DetachFromStrips has run during a
	/// drag.
	/// </summary>
	public bool SupportReorder
	{
		get
		{
			if ((object)strip != null && strip.MultiRow)
			{
				return true;
			}
			if ((object)originStrip != null && originStrip.MultiRow)
			{
				return true;
			}
			return false;
		}
	}

	internal IPanelHost Host => host;

	internal bool IsScriptPanel => host is FormScripts;

	internal void DetachHost()
	{
		host = null;
	}

	internal FormMain.ExportMode IconSize
	{
		get
		{
			if ((object)strip == null)
			{
				return FormMain.ExportMode.Standard;
			}
			return strip.iconSize;
		}
	}

	internal void RefreshHomeStrip()
	{
		if ((object)strip != null)
		{
			strip.ApplyIconSize();
		}
	}

	public virtual bool TryBeginDrag()
	{
		return true;
	}

	public virtual void CancelDrag()
	{
		isDragging = false;
		if ((object)strip != null)
		{
			strip.ResetDrag();
		}
	}

	/// <summary>
	/// Accepts only a single left-button press on a tab that allows dragging; a double click
	/// (Clicks of 2) is refused.
	/// </summary>
	public virtual bool HandleMouseEvent(MouseEventArgs e)
	{
		if (!allowDrag)
		{
			return false;
		}
		if (e.Clicks == 2)
		{
			return false;
		}
		if (e.Button != MouseButtons.Left)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// In any of the three listed states the window position is recomputed from the current mouse
	/// position; other states leave it unchanged.
	/// </summary>
	public virtual void ResetDrag()
	{
		switch (DragInfo.GetState())
		{
		case ExportFormat.Value3:
		case ExportFormat.Value2:
		case ExportFormat.Value1:
			UpdateWindowBounds();
			break;
		}
	}

	internal FormFloating FloatingWin
	{
		get
		{
			if (((object)content.TopLevelControl is FormFloating result) && (object)strip != null && strip.TabCount == 1)
			{
				return result;
			}
			return null;
		}
	}

	internal void ResolveHost()
	{
		host = null;
		isSingleTab = false;
		if ((object)content == null)
		{
			return;
		}
		// Falls back to the strip's top-level window when the content has no top-level control
		// yet.
		Control control = content.TopLevelControl;
		if (control == null && (object)strip != null)
		{
			control = strip.TopLevelControl;
		}
		if (control != null && control is IPanelHost panelHost)
		{
			host = panelHost;
			if ((object)strip != null && strip.TabCount == 1)
			{
				isSingleTab = true;
			}
		}
	}

	/// <summary>
	/// An explicit host takes precedence; with null it uses the same top-level lookup as
	/// ResolveHost. isSingleTab is set only when a host was found and the strip holds exactly one
	/// tab.
	/// </summary>
	internal void SetHost(IPanelHost panelHost)
	{
		host = null;
		isSingleTab = false;
		if (panelHost != null)
		{
			host = panelHost;
		}
		else
		{
			if ((object)content == null)
			{
				return;
			}
			Control control = content.TopLevelControl;
			if (control == null && (object)strip != null)
			{
				control = strip.TopLevelControl;
			}
			if (control != null && control is IPanelHost topLevelHost)
			{
				host = topLevelHost;
			}
		}
		if (host != null && (object)strip != null && strip.TabCount == 1)
		{
			isSingleTab = true;
		}
	}

	/// <summary>
	/// Keeps the window size and places its corner at the mouse position minus the offset: mouse
	/// (500,300) with offset (20,10) gives location (480,290).
	/// </summary>
	private void UpdateWindowBounds()
	{
		Point mousePosition = Control.MousePosition;
		DragInfo info = DragInfo;
		info.SetWindowBounds(new Rectangle(mousePosition.X - info.GetOffset().X, mousePosition.Y - info.GetOffset().Y, info.GetWindowBounds().Width, info.GetWindowBounds().Height));
	}

	public string Tooltips
	{
		get
		{
			return tooltips;
		}
		set
		{
			tooltips = value;
		}
	}

	/// <summary>
	/// Horizontal centre of bounds; for example, X 100 and Width 80 give 140.
	/// </summary>
	public int Middle => bounds.X + bounds.Width / 2;

	[SpecialName]
	public void AddHeaderChangedHandler(HeaderChangedHandler handler)
	{
		// Compare-and-swap loop: if another thread changed headerChanged between the read and the
		// exchange, the combine is retried on the new value, so no subscription is lost.
		while (true)
		{
			HeaderChangedHandler current = headerChanged;
			HeaderChangedHandler combined = (HeaderChangedHandler)Delegate.Combine(current, handler);
			if ((object)Interlocked.CompareExchange(ref headerChanged, combined, current) == current)
			{
				break;
			}
		}
	}

	[SpecialName]
	public void RemoveHeaderChangedHandler(HeaderChangedHandler handler)
	{
		while (true)
		{
			HeaderChangedHandler current = headerChanged;
			HeaderChangedHandler combined = (HeaderChangedHandler)Delegate.Remove(current, handler);
			if ((object)Interlocked.CompareExchange(ref headerChanged, combined, current) == current)
			{
				break;
			}
		}
	}

	public string Header
	{
		get
		{
			return header;
		}
		// The setter never writes the header field. It only passes the new name to headerChanged
		// subscribers and does nothing when there are none.
		set
		{
			if (headerChanged != null)
			{
				NamedItemEventArgs e = new NamedItemEventArgs();
				e.name = value;
				e.tab = this;
				headerChanged(strip, e);
			}
		}
	}

	/// <summary>
	/// The host is both the content control and the owner that receives this tab through its Tab
	/// property. A script editor's Name is kept as editorName, which PlaceTab uses to name a new
	/// floating window.
	/// </summary>
	public DraggableTab(ITabHost tabHost)
	{
		content = (Control)tabHost;
		if (tabHost != null)
		{
			tabHost.Tab = this;
			if (tabHost is PCSWMM.Scripts.ScriptEditor)
			{
				editorName = ((PCSWMM.Scripts.ScriptEditor)tabHost).Name;
			}
		}
		AllowDrag = true;
	}

	/// <summary>
	/// Does nothing without a strip. If the tab is already selected it focuses the content;
	/// otherwise it makes the tab the strip's selected tab.
	/// </summary>
	internal void Activate()
	{
		if (!((object)strip == null))
		{
			if ((object)strip.SelectedTab == this)
			{
				content.Focus();
			}
			else
			{
				strip.SelectedTab = this;
			}
		}
	}

	public bool Visible
	{
		get
		{
			TabStrip tabStrip = strip;
			if (tabStrip != null && tabStrip.SelectedTab == this)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Unlike Visible, this also requires the strip to contain the keyboard focus.
	/// </summary>
	public bool IsSelected
	{
		get
		{
			if (strip != null && strip.ContainsFocus && (object)strip.SelectedTab == this)
			{
				return true;
			}
			return false;
		}
	}

	[SpecialName]
	public void AddReorderedHandler(TabEventHandler handler)
	{
		while (true)
		{
			TabEventHandler current = reordered;
			TabEventHandler combined = (TabEventHandler)Delegate.Combine(current, handler);
			if ((object)Interlocked.CompareExchange(ref reordered, combined, current) == current)
			{
				break;
			}
		}
	}

	[SpecialName]
	public void RemoveReorderedHandler(TabEventHandler handler)
	{
		while (true)
		{
			TabEventHandler current = reordered;
			TabEventHandler combined = (TabEventHandler)Delegate.Remove(current, handler);
			if ((object)Interlocked.CompareExchange(ref reordered, combined, current) == current)
			{
				break;
			}
		}
	}

	public void RaiseReordered(TabStrip tabStrip, DragEventArgs2 e)
	{
		reordered?.Invoke(tabStrip, e);
	}

	[SpecialName]
	public void AddDroppedHandler(TabEventHandler handler)
	{
		while (true)
		{
			TabEventHandler current = dropped;
			TabEventHandler combined = (TabEventHandler)Delegate.Combine(current, handler);
			if ((object)Interlocked.CompareExchange(ref dropped, combined, current) == current)
			{
				break;
			}
		}
	}

	[SpecialName]
	public void RemoveDroppedHandler(TabEventHandler handler)
	{
		while (true)
		{
			TabEventHandler current = dropped;
			TabEventHandler combined = (TabEventHandler)Delegate.Remove(current, handler);
			if ((object)Interlocked.CompareExchange(ref dropped, combined, current) == current)
			{
				break;
			}
		}
	}

	public void RaiseDropped(TabStrip tabStrip, DragEventArgs2 e)
	{
		dropped?.Invoke(tabStrip, e);
	}

	public override string ToString()
	{
		return header;
	}

	/// <summary>
	/// Recomputes the tab layout and repaints the given strip; null is ignored.
	/// </summary>
	internal void ResetStrip(TabStrip tabStrip)
	{
		if (!((object)tabStrip == null))
		{
			tabStrip.UpdateTabBounds();
			tabStrip.Refresh();
		}
	}

	/// <summary>
	/// Removes the content control from its parent and removes the tab from both its current and
	/// hover strips. Each strip is relaid out and repainted and its reference cleared; originStrip
	/// is left intact.
	/// </summary>
	internal void DetachFromStrips()
	{
		if ((object)content == null)
		{
			return;
		}
		if ((object)content.Parent != null)
		{
			content.Parent.Controls.Remove(content);
		}
		if ((object)strip != null)
		{
			strip.RemoveTab(this);
			strip.UpdateTabBounds();
			strip.Refresh();
			strip = null;
		}
		if ((object)hoverStrip != null)
		{
			hoverStrip.RemoveTab(this);
			hoverStrip.UpdateTabBounds();
			hoverStrip.Refresh();
			hoverStrip = null;
		}
	}

	/// <summary>
	/// area is a copy, so Intersect does not change the caller's rectangle. With a bounds width of
	/// 80, an overlap of 41 counts as mostly visible and 40 does not.
	/// </summary>
	internal bool IsMostlyVisible(Rectangle area)
	{
		area.Intersect(bounds);
		return area.Width > bounds.Width / 2;
	}
}
