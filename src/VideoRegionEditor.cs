/*
 * Lets the user place and resize a rectangle over the map viewer, shading everything outside it
 * with translucent gray. Passing a form selects edit mode. Passing null selects playback mode, in
 * which a set VideoClip draws the mask over the clip's bounds with green corner brackets, and the
 * mouse handlers do nothing. Otherwise the viewer calls SetRenderer to draw eight 8-pixel handles.
 * OnMouseDown hit-tests the press to choose moving or one of eight resizes, OnMouseMove applies
 * the drag, and OnMouseUp reports a changed region to the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Animate;
using Nevron.UI.WinForm.Controls;

internal class VideoRegionEditor : IRendererHost, IBounds
{
	private const int MinimumSize = 20;

	private const int HandleSize = 8;

	/// <summary>
	/// Shared by the hover hit tests, HitTest and DragTo. OnMouseDown overwrites whatever value
	/// hovering left here.
	/// </summary>
	private TResize resizeMode;

	/// <summary>
	/// True only when the press landed on a handle. A press inside the region but off every handle
	/// leaves this false with resizeMode All, which DragTo treats as a move.
	/// </summary>
	private bool isResizing;

	/// <summary>
	/// Mouse position and region corner captured at the press. A move adds the mouse offset from
	/// dragStart to regionStart, so rounding errors do not build up across events.
	/// </summary>
	private Point dragStart = Point.Empty;

	private Point regionStart = Point.Empty;

	private Rectangle region = Rectangle.Empty;

	private FormVideoSetup setupForm;

	/// <summary>
	/// Set by any drag, and reset at each press, so a plain click does not send the region back to
	/// the form.
	/// </summary>
	private bool regionChanged;

	private bool playbackMode;

	internal Video VideoClip;

	internal TGIS_ViewerWnd ViewerWnd;

	public Rectangle GetBounds()
	{
		return region;
	}

	internal VideoRegionEditor(FormVideoSetup form)
	{
		// A null form means playback mode.
		playbackMode = form == null;
		setupForm = form;
		ViewerWnd = AppContext.MainForm.tgis_ViewerWnd_0;
		// Registers this editor on the viewer so the viewer can reach it while drawing.
		ViewerExtensions.SetViewerTag(ViewerWnd, this);
	}

	public void SetRenderer(TGIS_RendererAbstract renderer)
	{
		// Playback without a clip falls through to the editing display and input.
		if (playbackMode && VideoClip != null)
		{
			DrawRecordingFrame(renderer);
		}
		else
		{
			DrawEditHandles(renderer);
		}
	}

	public void SetBounds(int x, int y, int width, int height)
	{
		region = new Rectangle(x, y, width, height);
	}

	internal void OnMouseDown(MouseEventArgs e)
	{
		if (!playbackMode || VideoClip == null)
		{
			isResizing = HitTest(e.Location, out resizeMode);
			dragStart = e.Location;
			regionStart = new Point(region.X, region.Y);
			regionChanged = false;
		}
	}

	internal void OnMouseMove(MouseEventArgs e)
	{
		if (!playbackMode || VideoClip == null)
		{
			if (e.Button == MouseButtons.None)
			{
				UpdateCursor(e);
			}
			else if (e.Button == MouseButtons.Left)
			{
				DragTo(e.Location);
			}
		}
	}

	internal void OnMouseUp()
	{
		if (!playbackMode || VideoClip == null)
		{
			if (regionChanged)
			{
				setupForm.SetRegion(region.X, region.Y, region.Width, region.Height);
			}
		}
	}

	private void DrawRecordingFrame(TGIS_RendererAbstract renderer)
	{
		// The pen is 4 pixels wide, and each bracket sits 4 pixels outside a corner with 20-pixel
		// arms. For a region at (100,100), the top-left bracket runs from (96,120) to (96,96) to
		// (120,96).
		int offset = 4;
		Point[] points = new Point[3];
		Rectangle bounds = VideoClip.Bounds;
		DrawMask(renderer, bounds, region);
		if (VideoClip.ShowRegion)
		{
			renderer.CanvasPen.Width = offset;
			renderer.CanvasPen.Color = TGIS_Color.FromRGB(144, 238, 144);
			renderer.CanvasPen.Style = TGIS_PenStyle.Solid;
			points[0] = new Point(region.X - offset, region.Y + 20);
			points[1] = new Point(region.X - offset, region.Y - offset);
			points[2] = new Point(region.X + 20, region.Y - offset);
			renderer.CanvasDrawPolyLine(points);
			points[0] = new Point(region.Right - 20, region.Y - offset);
			points[1] = new Point(region.Right + offset, region.Y - offset);
			points[2] = new Point(region.Right + offset, region.Y + 20);
			renderer.CanvasDrawPolyLine(points);
			points[0] = new Point(region.Right + offset, region.Bottom - 20);
			points[1] = new Point(region.Right + offset, region.Bottom + offset);
			points[2] = new Point(region.Right - 20, region.Bottom + offset);
			renderer.CanvasDrawPolyLine(points);
			points[0] = new Point(region.X - offset, region.Bottom - 20);
			points[1] = new Point(region.X - offset, region.Bottom + offset);
			points[2] = new Point(region.X + 20, region.Bottom + offset);
			renderer.CanvasDrawPolyLine(points);
		}
	}

	private void DrawEditHandles(TGIS_RendererAbstract renderer)
	{
		// In edit mode the mask covers the whole viewer client area, not the clip bounds.
		Rectangle bounds = new Rectangle(0, 0, ((Control)ViewerWnd).Width, ((Control)ViewerWnd).Height);
		DrawMask(renderer, bounds, region);
		renderer.CanvasPen.Style = TGIS_PenStyle.Solid;
		renderer.CanvasPen.Color = ConversionExtensions.ToTatukColor(NUIManager.Palette.Border);
		renderer.CanvasBrush.Style = TGIS_BrushStyle.Clear;
		// The right and bottom handles start 9 pixels in from Right or Bottom. Edge-midpoint
		// handles use integer halves: with X 100 and Width 201, the top handle starts at 100 + 100
		// - 4 = 196.
		renderer.CanvasDrawRectangle(new Rectangle(region.X, region.Y, 8, 8));
		renderer.CanvasDrawRectangle(new Rectangle(region.X + region.Width / 2 - 4, region.Y, 8, 8));
		renderer.CanvasDrawRectangle(new Rectangle(region.Right - 8 - 1, region.Y, 8, 8));
		renderer.CanvasDrawRectangle(new Rectangle(region.Right - 8 - 1, region.Y + region.Height / 2 - 4, 8, 8));
		renderer.CanvasDrawRectangle(new Rectangle(region.Right - 8 - 1, region.Bottom - 8 - 1, 8, 8));
		renderer.CanvasDrawRectangle(new Rectangle(region.X + region.Width / 2 - 4, region.Bottom - 8 - 1, 8, 8));
		renderer.CanvasDrawRectangle(new Rectangle(region.X, region.Bottom - 8 - 1, 8, 8));
		renderer.CanvasDrawRectangle(new Rectangle(region.X, region.Y + region.Height / 2 - 4, 8, 8));
	}

	private void DrawMask(TGIS_RendererAbstract renderer, Rectangle outer, Rectangle inner)
	{
		// An empty region draws no mask at all, so nothing is shaded.
		if (inner.IsEmpty)
		{
			return;
		}
		System.Drawing.Color gray = System.Drawing.Color.Gray;
		// Gray at alpha 88 of 255 lets the map show through the shading.
		renderer.CanvasBrush.Color = TGIS_Color.FromARGB(88, gray.R, gray.G, gray.B);
		renderer.CanvasBrush.Style = TGIS_BrushStyle.Solid;
		renderer.CanvasPen.Style = TGIS_PenStyle.Clear;
		Point[] array = new Point[10];
		// The outer rectangle runs top-left, bottom-left, bottom-right, top-right and closes back
		// at top-left. The inner one runs top-left, top-right, bottom-right, bottom-left and
		// closes too. Tracing them in opposite directions leaves the inner rectangle as a hole in
		// the one polygon.
		array[0] = (array[4] = new Point(outer.X, outer.Y));
		array[1] = new Point(outer.X, outer.Bottom);
		array[2] = new Point(outer.Right, outer.Bottom);
		array[3] = new Point(outer.Right, outer.Y);
		array[5] = (array[9] = new Point(inner.X, inner.Y));
		array[6] = new Point(inner.Right, inner.Y);
		array[7] = new Point(inner.Right, inner.Bottom);
		array[8] = new Point(inner.X, inner.Bottom);
		renderer.CanvasDrawPolygon(array);
	}

	private void UpdateCursor(MouseEventArgs e)
	{
		Cursor current;
		// The order of these checks decides which cursor wins where handles overlap on a small
		// region. Each hit test also sets resizeMode as a side effect.
		if (HitDiagonalNESW(e.Location))
		{
			current = Cursors.SizeNESW;
		}
		else if (HitVerticalEdge(e.Location))
		{
			current = Cursors.SizeNS;
		}
		else if (HitDiagonalNWSE(e.Location))
		{
			current = Cursors.SizeNWSE;
		}
		else if (HitHorizontalEdge(e.Location))
		{
			current = Cursors.SizeWE;
		}
		else if (region.Contains(e.Location))
		{
			current = Cursors.SizeAll;
		}
		else
		{
			current = Cursors.Default;
		}
		Cursor.Current = current;
		((Control)ViewerWnd).Cursor = current;
	}

	internal void DragTo(Point location)
	{
		// A press that missed every handle comes here. With mode All, the region moves. With any
		// other mode, meaning the press was outside the region, HitTest left the mode at Left and
		// the drag does nothing.
		if (!isResizing)
		{
			if (resizeMode == TResize.All)
			{
				int dx = location.X - dragStart.X;
				int dy = location.Y - dragStart.Y;
				int newX = regionStart.X + dx;
				if (newX < 0)
				{
					newX = 0;
				}
				// The move is clamped to the viewer's client area. With viewer width 800, region
				// width 200 and start X 500, a drag of +200 gives 700, which is clamped to 600.
				if (newX > ((Control)ViewerWnd).Width - region.Width)
				{
					newX = ((Control)ViewerWnd).Width - region.Width;
				}
				int newY = regionStart.Y + dy;
				if (newY < 0)
				{
					newY = 0;
				}
				if (newY > ((Control)ViewerWnd).Height - region.Height)
				{
					newY = ((Control)ViewerWnd).Height - region.Height;
				}
				region.X = newX;
				region.Y = newY;
				((Control)ViewerWnd).Refresh();
				regionChanged = true;
			}
			return;
		}
		// Resizing uses the absolute mouse position, not an offset. Edges that move left or up are
		// clamped to at least 0 and to at least 20 pixels short of the fixed opposite edge. Edges
		// that move right or down are clamped so the size is 20 or more and stays inside the
		// viewer.
		int x = location.X;
		int y = location.Y;
		switch (resizeMode)
		{
		case TResize.UpperLeft:
		{
			if (x < 0)
			{
				x = 0;
			}
			if (x > region.Right - 20)
			{
				x = region.Right - 20;
			}
			if (y < 0)
			{
				y = 0;
			}
			if (y > region.Bottom - 20)
			{
				y = region.Bottom - 20;
			}
			// Example: region (100,100,200,150) has Right 300 and Bottom 250. Dragging to (290,50)
			// clamps x to 280, which gives (280,50,20,200).
			int width = region.Right - x;
			int height = region.Bottom - y;
			region = new Rectangle(x, y, width, height);
			((Control)ViewerWnd).Refresh();
			break;
		}
		case TResize.Upper:
		{
			if (y < 0)
			{
				y = 0;
			}
			if (y > region.Bottom - 20)
			{
				y = region.Bottom - 20;
			}
			int height = region.Bottom - y;
			region.Y = y;
			region.Height = height;
			((Control)ViewerWnd).Refresh();
			break;
		}
		case TResize.UpperRight:
		{
			if (y < 0)
			{
				y = 0;
			}
			if (y > region.Bottom - 20)
			{
				y = region.Bottom - 20;
			}
			int height;
			height = region.Bottom - y;
			region.Y = y;
			region.Height = height;
			int width;
			// This reads location.X directly because the right edge moves. The local x is clamped
			// only for left-side edges.
			width = location.X - region.X;
			if (width < 20)
			{
				width = 20;
			}
			// Example: X 100, viewer width 800, mouse at 950 gives width 850, which is clamped to
			// 700.
			if (width > ((Control)ViewerWnd).Width - region.X)
			{
				width = ((Control)ViewerWnd).Width - region.X;
			}
			region.Width = width;
			((Control)ViewerWnd).Refresh();
			break;
		}
		case TResize.Right:
		{
			int width = location.X - region.X;
			if (width < 20)
			{
				width = 20;
			}
			if (width > ((Control)ViewerWnd).Width - region.X)
			{
				width = ((Control)ViewerWnd).Width - region.X;
			}
			region.Width = width;
			((Control)ViewerWnd).Refresh();
			break;
		}
		case TResize.LowerRight:
		{
			int width;
			width = location.X - region.X;
			if (width < 20)
			{
				width = 20;
			}
			if (width > ((Control)ViewerWnd).Width - region.X)
			{
				width = ((Control)ViewerWnd).Width - region.X;
			}
			region.Width = width;
			int height;
			height = location.Y - region.Top;
			if (height < 20)
			{
				height = 20;
			}
			if (height > ((Control)ViewerWnd).Height - region.Top)
			{
				height = ((Control)ViewerWnd).Height - region.Top;
			}
			region.Height = height;
			((Control)ViewerWnd).Refresh();
			break;
		}
		case TResize.Lower:
		{
			int height;
			height = location.Y - region.Top;
			if (height < 20)
			{
				height = 20;
			}
			if (height > ((Control)ViewerWnd).Height - region.Top)
			{
				height = ((Control)ViewerWnd).Height - region.Top;
			}
			region.Height = height;
			((Control)ViewerWnd).Refresh();
			break;
		}
		case TResize.LowerLeft:
		{
			if (x < 0)
			{
				x = 0;
			}
			if (x > region.Right - 20)
			{
				x = region.Right - 20;
			}
			int width = region.Right - x;
			region.X = x;
			region.Width = width;
			int height;
			height = location.Y - region.Top;
			if (height < 20)
			{
				height = 20;
			}
			if (height > ((Control)ViewerWnd).Height - region.Top)
			{
				height = ((Control)ViewerWnd).Height - region.Top;
			}
			region.Height = height;
			((Control)ViewerWnd).Refresh();
			break;
		}
		case TResize.Left:
		{
			if (x < 0)
			{
				x = 0;
			}
			if (x > region.Right - 20)
			{
				x = region.Right - 20;
			}
			int width = region.Right - x;
			region.X = x;
			region.Width = width;
			((Control)ViewerWnd).Refresh();
			break;
		}
		case TResize.All:
			break;
		}
		// Only resizes reach this point, because a move returns early. The form is updated with
		// the size during the drag, and the region is sent later by OnMouseUp.
		setupForm.ShowRegionSize(region.Width, region.Height);
		regionChanged = true;
	}

	private bool HitDiagonalNESW(Point point)
	{
		int size = 8;
		// RectangleF.Contains includes the left and top edges and excludes the right and bottom,
		// so this box covers Right-8 up to Right-1.
		var rectangle = new RectangleF(region.Right - 8, region.Y, 8f, 8f);
		if (rectangle.Contains(point))
		{
			resizeMode = TResize.UpperRight;
			return true;
		}
		rectangle = new RectangleF(region.X, region.Bottom - size, size, size);
		if (rectangle.Contains(point))
		{
			resizeMode = TResize.LowerLeft;
			return true;
		}
		return false;
	}

	private bool HitVerticalEdge(Point point)
	{
		int size = 8;
		// Integer division happens before the conversion to float, so an odd width puts the box
		// half a pixel left of the true middle.
		float left = region.Width / 2 + region.Left - 4;
		var rectangle = new RectangleF(left, region.Top, 8f, 8f);
		if (rectangle.Contains(point))
		{
			resizeMode = TResize.Upper;
			return true;
		}
		rectangle = new RectangleF(left, region.Bottom - size, size, size);
		if (rectangle.Contains(point))
		{
			resizeMode = TResize.Lower;
			return true;
		}
		return false;
	}

	private bool HitDiagonalNWSE(Point point)
	{
		int size = 8;
		var rectangle = new RectangleF(region.X, region.Y, 8f, 8f);
		if (rectangle.Contains(point))
		{
			resizeMode = TResize.UpperLeft;
			return true;
		}
		rectangle = new RectangleF(region.Right - size, region.Bottom - size, size, size);
		if (rectangle.Contains(point))
		{
			resizeMode = TResize.LowerRight;
			return true;
		}
		return false;
	}

	private bool HitHorizontalEdge(Point point)
	{
		int size = 8;
		float top = region.Height / 2 + region.Top - 4;
		var rectangle = new RectangleF(region.X, top, 8f, 8f);
		if (rectangle.Contains(point))
		{
			resizeMode = TResize.Left;
			return true;
		}
		rectangle = new RectangleF(region.Right - size, top, size, size);
		if (rectangle.Contains(point))
		{
			resizeMode = TResize.Right;
			return true;
		}
		return false;
	}

	/// <summary>
	/// The first match wins where boxes overlap, which happens once the region nears its 20-pixel
	/// minimum. At width 20, a point 7 pixels right of X on the top edge lies in both the Upper and
	/// UpperLeft boxes. Upper is checked first, so it wins.
	/// </summary>
	private bool HitTest(Point point, out TResize mode)
	{
		int size = 8;
		// This is the default when the point is outside the region. DragTo then ignores the drag,
		// because isResizing is false and the mode is not All.
		mode = TResize.Left;
		var rectangle = new RectangleF(region.Right - 8, region.Top, 8f, 8f);
		if (rectangle.Contains(point))
		{
			mode = TResize.UpperRight;
			return true;
		}
		rectangle = new RectangleF(region.Left, region.Bottom - size, size, size);
		if (rectangle.Contains(point))
		{
			mode = TResize.LowerLeft;
			return true;
		}
		float left = region.Width / 2 + region.Left - size / 2;
		rectangle = new RectangleF(left, region.Top, size, size);
		if (rectangle.Contains(point))
		{
			mode = TResize.Upper;
			return true;
		}
		rectangle = new RectangleF(left, region.Bottom - size, size, size);
		if (rectangle.Contains(point))
		{
			mode = TResize.Lower;
			return true;
		}
		rectangle = new RectangleF(region.Left, region.Top, size, size);
		if (rectangle.Contains(point))
		{
			mode = TResize.UpperLeft;
			return true;
		}
		rectangle = new RectangleF(region.Right - size, region.Bottom - size, size, size);
		if (rectangle.Contains(point))
		{
			mode = TResize.LowerRight;
			return true;
		}
		float top = region.Height / 2 + region.Top - size / 2;
		rectangle = new RectangleF(region.Left, top, size, size);
		if (rectangle.Contains(point))
		{
			mode = TResize.Left;
			return true;
		}
		rectangle = new RectangleF(region.Right - size, top, size, size);
		if (rectangle.Contains(point))
		{
			mode = TResize.Right;
			return true;
		}
		// Inside but off the handles returns false with mode All, so OnMouseDown sets up a move
		// instead of a resize.
		if (region.Contains(point))
		{
			mode = TResize.All;
			return false;
		}
		return false;
	}
}
