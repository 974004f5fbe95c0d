/*
 * Implements a combo-style button that keeps a list of items with one selected index and opens a
 * hosted control in a Nevron popup when clicked. The selection changes through the mouse wheel,
 * the Home, End, Up and Down keys, ApplyText or SelectedIndex(int). Each change repaints the
 * control and raises the registered handler. Mouse, focus and press events feed
 * SetInteractiveState, which ComboButtonPainter draws. A click counter and the popup's Closed
 * handler together decide whether a press opens the popup or only dismisses it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

public partial class PopupListControl : Control
{
	/// <summary>
	/// Visual state read by the painter; Default, MouseOver or Pressed as set by the event
	/// handlers.
	/// </summary>
	private InteractiveState currentState;

	/// <summary>
	/// Index into items, or -1 for no selection.
	/// </summary>
	private int selectedIndex;

	private bool isActive = true;

	/// <summary>
	/// System vertical scroll bar width plus one, computed once in the constructor.
	/// </summary>
	internal int verticalScrollWidth;

	private Control hostedControl;

	internal ShapeList items;

	public NTooltipInfo tooltipInfo;

	private NPopup popup;

	/// <summary>
	/// Counts presses starting from -1. Even values open the popup, and odd values are the press
	/// that closed it. popup_Closed resets it to -1 so the next press opens again.
	/// </summary>
	private int clickCount;

	private string caption;

	private bool isHighlighted;

	private Color highlightColor;

	/// <summary>
	/// Set by CloseHostedPopup and read in popup_Closed to tell an explicit close from a dismissal
	/// by clicking.
	/// </summary>
	private bool closeRequested;

	private ComboButtonPainter painter;

	private EventHandler selectedIndexChanged;

	/// <summary>
	/// Adds a handler that runs when the selected index changes.
	/// </summary>
	public void SelectedIndexChanged(EventHandler handler)
	{
		selectedIndexChanged += handler;
	}

	/// <summary>
	/// When the selected item's Value is a LayerItem, the layer name is returned; otherwise the
	/// item's own text. With no valid selection the result is empty.
	/// </summary>
	public override string Text
	{
		get
		{
			string empty = string.Empty;
			if (selectedIndex >= 0 && selectedIndex < items.Count)
			{
				LayerItem layerItem = items[SelectedIndex()].Value as LayerItem;
				if (layerItem != null)
				{
					return layerItem.GetLayerName();
				}
				return items[selectedIndex].GetText();
			}
			return empty;
		}
	}

	internal InteractiveState CurrentState
	{
		get
		{
			return currentState;
		}
		set
		{
			currentState = value;
		}
	}

	public int SelectedIndex()
	{
		return selectedIndex;
	}

	/// <summary>
	/// Any out-of-range value, including negatives, becomes -1. The refresh and handler call happen
	/// only when the index actually changes, and the handler receives null event args.
	/// </summary>
	public void SelectedIndex(int value)
	{
		int num = value;
		if (num < 0 || num >= items.Count)
		{
			num = -1;
		}
		if (selectedIndex != num)
		{
			selectedIndex = num;
			Refresh();
			if (selectedIndexChanged != null)
			{
				selectedIndexChanged(this, null);
			}
		}
	}

	internal string DisplayText()
	{
		return Text;
	}

	internal void DisplayText(string value)
	{
		ApplyText(value);
	}

	public Control HostedControl()
	{
		return hostedControl;
	}

	/// <summary>
	/// Also updates an existing popup; a popup created later picks up the control in OnMouseDown.
	/// </summary>
	public void HostedControl(Control value)
	{
		hostedControl = value;
		if (popup != null)
		{
			popup.HostedControl = hostedControl;
			if (hostedControl is ItemGrid)
			{
				popup.BorderStyle = PopupBorderStyle.Custom;
				popup.HasShadow = false;
			}
		}
	}

	public int PopupWidth()
	{
		if (popup != null)
		{
			return (int)popup.Size.Width;
		}
		return base.Width;
	}

	/// <summary>
	/// Has no effect before the popup exists, and each opening resets the popup to the hosted
	/// control's size.
	/// </summary>
	public void PopupWidth(int value)
	{
		if (popup != null)
		{
			popup.Size = new NSize(value, popup.Size.Height);
		}
	}

	public string Caption()
	{
		return caption;
	}

	public void Caption(string value)
	{
		caption = value;
	}

	public bool IsActive()
	{
		return isActive;
	}

	public void IsActive(bool value)
	{
		isActive = value;
	}

	public bool IsHighlighted()
	{
		return isHighlighted;
	}

	public void IsHighlighted(bool value)
	{
		isHighlighted = value;
		Invalidate();
	}

	public Color HighlightColor()
	{
		return highlightColor;
	}

	public void HighlightColor(Color value)
	{
		highlightColor = value;
	}

	internal bool IsPopupDisplayed
	{
		get
		{
			if (popup != null)
			{
				return popup.IsDisplayed;
			}
			return false;
		}
	}

	/// <summary>
	/// Starts with no selection and a default size of 88 by 21.
	/// </summary>
	internal PopupListControl()
	{
		SetStyle(ControlStyles.UserPaint, value: true);
		SetStyle(ControlStyles.AllPaintingInWmPaint, value: true);
		SetStyle(ControlStyles.OptimizedDoubleBuffer, value: true);
		SetStyle(ControlStyles.ResizeRedraw, value: true);
		UpdateStyles();
		clickCount = -1;
		currentState = InteractiveState.Default;
		painter = new ComboButtonPainter(this);
		items = new ShapeList(this);
		tooltipInfo = new NTooltipInfo();
		tooltipInfo.VisibleDuration = 0;
		selectedIndex = -1;
		verticalScrollWidth = SystemInformation.VerticalScrollBarWidth + 1;
		base.Size = new Size(88, 21);
		highlightColor = Color.White;
		isHighlighted = false;
	}

	/// <summary>
	/// Uses the item count taken before AddItem as the new item's index. It stores the LayerItem as
	/// the item's Value, which the Text getter relies on.
	/// </summary>
	internal void LoadLayer(TGIS_LayerVector layer)
	{
		int num = items.Count;
		LayerItem layerItem = new LayerItem(layer);
		items.AddItem(layerItem);
		items[num].Value = layerItem;
		items[num].SetText(layerItem.GetLayerName());
	}

	protected override void OnSizeChanged(EventArgs e)
	{
		base.OnSizeChanged(e);
		AppHelpers.ApplyScaledItemHeight(this);
	}

	/// <summary>
	/// The popup, hosted control and tooltip are disposed along with this control.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			if (popup != null)
			{
				popup.Dispose();
			}
			if (hostedControl != null)
			{
				hostedControl.Dispose();
			}
			if (tooltipInfo != null)
			{
				tooltipInfo.Dispose();
			}
		}
		base.Dispose(disposing);
	}

	protected override void OnMouseEnter(EventArgs e)
	{
		base.OnMouseEnter(e);
		SetInteractiveState(InteractiveState.MouseOver);
		if (tooltipInfo != null && tooltipInfo.TirggerEvent == TooltipTriggerEvent.MouseEnter)
		{
			ShowTooltip();
		}
	}

	protected override void OnMouseHover(EventArgs e)
	{
		base.OnMouseHover(e);
		if (tooltipInfo != null && tooltipInfo.TirggerEvent == TooltipTriggerEvent.MouseHover)
		{
			ShowTooltip();
		}
	}

	protected override void OnMouseLeave(EventArgs e)
	{
		base.OnMouseLeave(e);
		SetInteractiveState(InteractiveState.Default);
	}

	protected override void OnMouseMove(MouseEventArgs e)
	{
		base.OnMouseMove(e);
		if (tooltipInfo != null && tooltipInfo.TirggerEvent == TooltipTriggerEvent.MouseMove)
		{
			ShowTooltip();
		}
	}

	protected override void OnMouseUp(MouseEventArgs e)
	{
		base.OnMouseUp(e);
		if (tooltipInfo != null && tooltipInfo.TirggerEvent == TooltipTriggerEvent.MouseUp)
		{
			ShowTooltip();
		}
	}

	protected override void OnMouseWheel(MouseEventArgs e)
	{
		base.OnMouseWheel(e);
		if (items.Count == 0)
		{
			return;
		}
		int num = selectedIndex;
		// A positive or zero delta moves toward the first item. The result is clamped to the list,
		// so from no selection (-1) either direction lands on index 0.
		num = ((e.Delta >= 0) ? (num - 1) : (num + 1));
		num = Math.Min(Math.Max(0, num), items.Count - 1);
		if (num != selectedIndex)
		{
			SelectedIndex(num);
		}
	}

	protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
	{
		// PageUp and PageDown step by one item, exactly like Up and Down.
		if (e.KeyCode == Keys.Home)
		{
			OnHome(e);
		}
		else if (e.KeyCode == Keys.Up || e.KeyCode == Keys.PageUp)
		{
			OnUp(e);
		}
		else if (e.KeyCode == Keys.Down || e.KeyCode == Keys.PageDown)
		{
			OnDown(e);
		}
		else if (e.KeyCode == Keys.End)
		{
			OnEnd(e);
		}
		else
		{
			base.OnPreviewKeyDown(e);
		}
	}

	internal virtual void OnHome(PreviewKeyDownEventArgs e)
	{
		// Marking the key as input keeps it with this control rather than letting the form treat
		// it as a navigation key.
		e.IsInputKey = true;
		if (items.Count > 0)
		{
			SelectedIndex(0);
		}
	}

	internal virtual void OnEnd(PreviewKeyDownEventArgs e)
	{
		e.IsInputKey = true;
		int num = items.Count - 1;
		if (num >= 0)
		{
			SelectedIndex(num);
		}
	}

	internal virtual void OnUp(PreviewKeyDownEventArgs e)
	{
		e.IsInputKey = true;
		// From index 0 or from no selection this yields an invalid index, so nothing changes.
		int num = SelectedIndex() - 1;
		if (num >= 0 && num < items.Count)
		{
			SelectedIndex(num);
		}
	}

	internal virtual void OnDown(PreviewKeyDownEventArgs e)
	{
		e.IsInputKey = true;
		// From no selection (-1) this selects the first item.
		int num = SelectedIndex() + 1;
		if (num >= 0 && num < items.Count)
		{
			SelectedIndex(num);
		}
	}

	internal void SetInteractiveState(InteractiveState state)
	{
		Point client = PointToClient(Control.MousePosition);
		// A request for Default is raised to MouseOver while the control holds focus or the cursor
		// is inside it. Only a real change triggers a repaint.
		if (state == InteractiveState.Default && (base.ContainsFocus || base.ClientRectangle.Contains(client)))
		{
			state = InteractiveState.MouseOver;
		}
		if (currentState != state)
		{
			currentState = state;
			Refresh();
		}
	}

	protected override void OnGotFocus(EventArgs e)
	{
		base.OnGotFocus(e);
		SetInteractiveState(InteractiveState.MouseOver);
	}

	protected override void OnLostFocus(EventArgs e)
	{
		base.OnLostFocus(e);
		Point client = PointToClient(Control.MousePosition);
		if (base.ClientRectangle.Contains(client))
		{
			SetInteractiveState(InteractiveState.MouseOver);
		}
		else
		{
			SetInteractiveState(InteractiveState.Default);
		}
	}

	private void ShowTooltip()
	{
		if (tooltipInfo != null && !NTooltipController.Instance.HasRequest(this))
		{
			NTooltipController.Instance.Display(this, tooltipInfo);
		}
	}

	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);
		if (tooltipInfo != null && tooltipInfo.TirggerEvent == TooltipTriggerEvent.MouseDown)
		{
			ShowTooltip();
		}
		Focus();
		clickCount++;
		// Wrapping from 100 to 0 keeps the parity, since both are even.
		if (clickCount == 100)
		{
			clickCount = 0;
		}
		if (clickCount % 2 == 1)
		{
			return;
		}
		bool flag = true;
		// An ItemGrid with no items counts as nothing to show. In that case, or with no hosted
		// control, the counter resets so the next press is treated as a first click.
		if (hostedControl is ItemGrid itemGrid && (itemGrid.Items == null || itemGrid.Items.Count == 0))
		{
			flag = false;
		}
		if (!(hostedControl != null && flag))
		{
			clickCount = -1;
			return;
		}
		SetInteractiveState(InteractiveState.Pressed);
		if (CurrentState != InteractiveState.Pressed)
		{
			SetInteractiveState(InteractiveState.Pressed);
		}
		// The popup is created lazily on the first opening press, when the main form exists. It is
		// placed one pixel up against this control, and the hosted control is attached. A hosted
		// MyPopup also gets a back-reference to the popup.
		if (AppContext.MainForm != null && popup == null)
		{
			popup = AppContext.MainForm.CreatePopup(this);
			popup.PlacementTarget = this;
			popup.HasShadow = false;
			popup.PlacementInfo.Offset = new NPoint(popup.PlacementInfo.Offset.X, -1);
			popup.Rounding = PopupRounding.None;
			popup.Closed += popup_Closed;
			popup.Displayed += popup_Displayed;
			if (hostedControl != null)
			{
				popup.HostedControl = hostedControl;
				if (hostedControl is ItemGrid)
				{
					popup.BorderStyle = PopupBorderStyle.Custom;
					popup.HasShadow = false;
				}
				if (hostedControl is MyPopup myPopup)
				{
					myPopup.popup = popup;
				}
			}
		}
		// The palette is reapplied before every opening, and a hosted FavoriteManager first syncs
		// the shared favorites.
		if (popup.HostedControl is MyPopup hostedPopup)
		{
			hostedPopup.ApplyPalette();
			if (hostedPopup is FavoriteManager)
			{
				SharedFavoriteManager.Instance().SyncIfChanged();
			}
		}
		OnPopupOpening();
		// The popup is sized to the hosted control each time, replacing sizes set through
		// PopupWidth or SetPopupHeight.
		popup.Size = new NSize(hostedControl.Size.Width, hostedControl.Size.Height);
		closeRequested = false;
		popup.Display();
		// After Display returns, a cancelled close on a FavoriteManager shows the selected
		// favorite unless its close button is active.
		if (popup.CloseResult == PopupCloseResult.Cancel)
		{
			if (hostedControl is FavoriteManager favoriteManager && !favoriteManager.IsCloseButtonActive())
			{
				favoriteManager.ViewSelectedFavorite();
			}
		}
		if (CurrentState == InteractiveState.MouseOver)
		{
			Refresh();
		}
	}

	private void popup_Displayed(object sender, EventArgs e)
	{
		try
		{
			// Any exception while selecting the current favorite is swallowed.
			if (popup.HostedControl is LabelFavoriteManager labelFavoriteManager)
			{
				labelFavoriteManager.SelectCurrentFavorite();
			}
		}
		catch
		{
		}
	}

	private void popup_Closed(object sender, EventArgs e)
	{
		Point client = Control.MousePosition;
		client = PointToClient(client);
		// A close with the cursor outside, or inside with no button held and no explicit request,
		// resets the counter so the next press reopens. Otherwise the pressing click increments it
		// to an odd value and is ignored.
		if (base.ClientRectangle.Contains(client))
		{
			if (!closeRequested && Control.MouseButtons == MouseButtons.None)
			{
				clickCount = -1;
			}
		}
		else
		{
			clickCount = -1;
		}
	}

	protected override void OnPaint(PaintEventArgs pevent)
	{
		painter.Paint(pevent.Graphics);
	}

	internal void CloseHostedPopup(bool requested)
	{
		closeRequested = requested;
		if (popup != null)
		{
			popup.Close();
		}
	}

	internal void SetPopupHeight(int height)
	{
		if (popup != null)
		{
			popup.Size = new NSize(popup.Size.Width, height);
		}
	}

	internal virtual void OnPopupOpening()
	{
	}

	internal virtual void ApplyText(string text)
	{
		// A text that FindItemIndex cannot place in range ends as no selection through
		// SelectedIndex(int).
		SelectedIndex(ItemGridControl.FindItemIndex(items, text));
	}
}
