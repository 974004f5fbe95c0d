/*
 * Turns middle-button drags into map panning on top of the base viewer window. The constructor
 * reads a helper object out of a non-public base-class field by reflection. A middle press
 * switches the base viewer into drag mode and records the pointer. Each later middle-button move
 * inside the client area passes the pixel delta to the helper's DoDrag and stores the new
 * position. On a middle release the helper's FitScreenAnimation and UpdateDelayed are called.
 * Exceptions raised while processing window messages are shown in an error dialog and swallowed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public class PanningViewer : TGIS_ViewerWnd
{
	public PanningViewer()
	{
		// The helper comes from the base-class field named by HelperFieldName. If the lookup
		// yields null or an object of another type, helper stays null, and the middle-drag
		// branches in OnMouseMove and OnMouseUp are skipped.
		TGIS_ViewerWndHelper viewerHelper = AppHelpers.GetPrivateFieldValue(this, PanningViewer.HelperFieldName, typeof(TGIS_ViewerWnd)) as TGIS_ViewerWndHelper;
		if (viewerHelper != null)
		{
			this.helper = viewerHelper;
		}
	}

	protected override void OnHandleCreated(EventArgs e)
	{
		// The base handle setup runs only while AppContext.IsRunning is true; otherwise the handle
		// gets none of the base initialisation.
		if (AppContext.IsRunning)
		{
			base.OnHandleCreated(e);
		}
	}

	protected override void OnMouseDown(MouseEventArgs e)
	{
		if (e.Button == MouseButtons.Middle)
		{
			base.ModeMouseButton = MouseButtons.Middle;
			base.Mode = TGIS_ViewerMode.Drag;
			// During a middle drag the viewer shows its select cursor instead of the usual drag
			// cursor.
			base.CursorForDrag = base.CursorForSelect;
		}
		// The position is recorded for every button, so the first move of any drag has a starting
		// point.
		this.lastMousePosition.X = e.X;
		this.lastMousePosition.Y = e.Y;
		base.OnMouseDown(e);
	}

	protected override void OnMouseMove(MouseEventArgs e)
	{
		if (e.Button == MouseButtons.Middle && base.Mode == TGIS_ViewerMode.Drag && this.helper != null)
		{
			// If none of the tested modifier-key and mouse-button bits are set, the move is
			// dropped entirely, without panning and without calling the base handler.
			if ((65536 & (int)Control.ModifierKeys) == 0 && (262144 & (int)Control.ModifierKeys) == 0 && (131072 & (int)Control.ModifierKeys) == 0 && (1048576 & (int)Control.MouseButtons) == 0 && (2097152 & (int)Control.MouseButtons) == 0 && (4194304 & (int)Control.MouseButtons) == 0)
			{
				return;
			}
			int x = e.X;
			int y = e.Y;
			// Points outside the client area are ignored and leave lastMousePosition unchanged.
			// The next in-bounds move then drags by the full distance from the last recorded
			// point.
			if (x >= 0 && y >= 0 && x <= base.Width && y <= base.Height)
			{
				// The delta is the previous position minus the current one. Moving the pointer 5
				// px to the right passes -5 as x.
				this.helper.DoDrag((double)(this.lastMousePosition.X - x), (double)(this.lastMousePosition.Y - y));
				this.SetLastMousePosition(x, y);
			}
		}
		else
		{
			base.OnMouseMove(e);
		}
	}

	internal void SetLastMousePosition(int x, int y)
	{
		this.lastMousePosition.X = x;
		this.lastMousePosition.Y = y;
	}

	protected override void OnMouseUp(MouseEventArgs _e)
	{
		// An empty or busy viewer swallows the release, and even the base handler is skipped.
		if (this.IsEmpty || this.IsBusy)
		{
			return;
		}
		if (_e.Button == MouseButtons.Middle && base.Mode == TGIS_ViewerMode.Drag && this.helper != null)
		{
			this.helper.FitScreenAnimation();
			this.helper.UpdateDelayed();
		}
		base.OnMouseUp(_e);
	}

	protected override void WndProc(ref Message _m)
	{
		try
		{
			base.WndProc(ref _m);
		}
		catch (Exception ex)
		{
			// The exception is reported and not rethrown, so message processing continues.
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	public const string HelperFieldName = "O73g";

	private TGIS_ViewerWndHelper helper;

	private Point lastMousePosition;
}
