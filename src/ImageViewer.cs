/*
 * Shows an image in a WinForms control that can be zoomed and panned, by drawing part of a private
 * 32bpp copy of the assigned image into a centered on-screen rectangle. Zoom is screen pixels per
 * image pixel. Its lower bound is the fit-to-client minimum computed by ComputeFitRect and its
 * upper bound is maxZoom. viewOrigin is the image-space top-left of the visible area. Every zoom,
 * drag or scroll-bar change rewrites it, clamps it and resyncs the scroll bars, and DrawView maps
 * the resulting sourceRect into viewRect. The wheel zooms around the cursor, dragging pans, and
 * Select mode zooms to a dragged rectangle.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

public class ImageViewer : Control
{

	public delegate void ZoomChangedHandler(object sender, EventArgs e);
	public delegate void PanChangedHandler(object sender, EventArgs e);
	public delegate void ScrollBarMouseDownHandler(object sender, EventArgs e);
	public delegate void ScrollBarMouseUpHandler(object sender, EventArgs e);

	/// <summary>
	/// The cursors are built before the Mode assignment, because the Mode setter assigns panCursor.
	/// The scroll bars start hidden and are shown only by UpdateScrollBars. The three paint styles
	/// route all drawing, background included, through OnPaint into a double buffer.
	/// </summary>
	public ImageViewer()
	{
		panButton = MouseButtons.Left;
		viewOrigin = new Point(0, 0);
		panEnabled = true;
		zoom = 1;
		stretchToFit = false;
		selectionPen = new Pen(Color.Blue, 2);
		IntPtr hicon = PCSWMM.Properties.Resources.panInactive.GetHicon();
		panCursor = new Cursor(hicon);
		hicon = PCSWMM.Properties.Resources.panActive.GetHicon();
		panActiveCursor = new Cursor(hicon);
		useGradientBackground = true;
		scrollBarVisibility = ScrollBars.Both;
		this.BackColor = Color.White;
		this.Mode = ImageViewer.ViewMode2.Pan;
		this.InitializeComponent();
		verticalScrollBar = new VScrollBar()
		{
			Size = new Size(SystemInformation.VerticalScrollBarWidth, Height),
			Dock = DockStyle.Right,
			Visible = false
		};
		this.verticalScrollBar.ValueChanged += new EventHandler(this.verticalScrollBar_ValueChanged);
		Controls.Add(verticalScrollBar);
        horizontalScrollBar = new HScrollBar()
        {
			Size = new Size(Width, SystemInformation.VerticalScrollBarWidth),
			Dock = DockStyle.Bottom,
			Visible = false
		};
		this.horizontalScrollBar.ValueChanged += new EventHandler(this.horizontalScrollBar_ValueChanged);
		Controls.Add(horizontalScrollBar);
		verticalScrollBar.MouseDown += new MouseEventHandler(this.ScrollBar_MouseDown);
		verticalScrollBar.MouseUp += new MouseEventHandler(this.ScrollBar_MouseUp);
		horizontalScrollBar.MouseDown += new MouseEventHandler(this.ScrollBar_MouseDown);
		horizontalScrollBar.MouseUp += new MouseEventHandler(this.ScrollBar_MouseUp);
		this.SetStyle(ControlStyles.UserPaint, true);
		this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
		this.UpdateStyles();
		this.MouseDown += new MouseEventHandler(this.ImageViewer_MouseDown);
		this.MouseMove += new MouseEventHandler(this.ImageViewer_MouseMove);
		this.MouseUp += new MouseEventHandler(this.ImageViewer_MouseUp);
		this.MouseWheel += new MouseEventHandler(this.ImageViewer_MouseWheel);
		this.Resize += new EventHandler(this.ImageViewer_Resize);
	}

	void ScrollBar_MouseUp(object sender, MouseEventArgs e)
	{
		this.OnScrollBarMouseUp(e);
	}

	private void ScrollBar_MouseDown(object sender, MouseEventArgs e)
	{
		this.OnScrollBarMouseDown(e);
	}

	/// <summary>
	/// viewRect first spans the whole client. When zoomed in past the minimum, the fit rectangle is
	/// recomputed but the current zoom is kept, and the view is recentred and reclamped. At the
	/// minimum zoom, ResetView instead refits the whole image to the new size.
	/// </summary>
	private void ImageViewer_Resize(object sender, EventArgs e)
	{
		viewRect = new Rectangle(0, 0, ClientSize.Width, ClientSize.Height);
		if (zoom > minZoom)
		{
			this.ComputeFitRect();
			this.UpdateViewRect();
			this.ClampOrigin();
			if (StretchToFit)
			{
				Invalidate();
			}
		}
		else
		{
			this.ComputeFitRect();
			this.ResetView();
		}
		UpdateScrollBars();
		Refresh();
	}

	/// <summary>
	/// The cursor position is read from Control.MousePosition rather than e.Location, and events
	/// outside the client area are ignored. Only the sign of Delta matters, so each event is one
	/// zoom step; a zero Delta does nothing.
	/// </summary>
	private void ImageViewer_MouseWheel(object sender, MouseEventArgs e)
	{
		if (!PanEnabled)
		{
			return;
		}
		if (currentImage == null)
		{
			return;
		}
		Point mousePosition = Control.MousePosition;
		mousePosition = PointToClient(mousePosition);
		if (!ClientRectangle.Contains(mousePosition))
		{
			return;
		}
		if (e.Delta > 0)
		{
			ZoomAtPoint(true, mousePosition);
			return;
		}
		if (e.Delta < 0)
		{
			ZoomAtPoint(false, mousePosition);
		}
	}

	/// <summary>
	/// Keeps the image point under the cursor fixed. anchor is that point in image pixels, and
	/// after the zoom changes the origin is solved so the same screen offset maps back to it.
	/// Example: zoom 1, origin.X 100, offset 200 gives anchor 300; zooming in to 1.1 gives origin.X
	/// = 300 - 200/1.1 ≈ 118.18.
	/// </summary>
	private void ZoomAtPoint(bool zoomIn, Point location)
	{
		int x = location.X - viewRect.X;
		int y = location.Y - viewRect.Y;
		PointF anchor = new PointF(viewOrigin.X + x / zoom, viewOrigin.Y + y / zoom);
		double newZoom;
		if (zoomIn)
		{
			// Steps are rounded to two decimals and are not inverses: 1 zooms in to 1.1, which
			// zooms out to 0.99.
			newZoom = Math.Round(zoom * 1.1, 2);
		}
		else
		{
			newZoom = Math.Round(zoom * 0.9, 2);
		}
		if (newZoom > maxZoom)
		{
			newZoom = maxZoom;
		}
		if (newZoom < minZoom)
		{
			newZoom = minZoom;
		}
		// When clamping leaves the zoom unchanged, nothing is moved or raised.
		if (newZoom == zoom)
		{
			if (newZoom == minZoom && mode == ImageViewer.ViewMode2.None)
			{
				Cursor = Cursors.Default;
			}
			return;
		}
		if (mode == ImageViewer.ViewMode2.Pan)
		{
			Cursor = panCursor;
			horizontalScrollBar.Cursor = Cursors.Default;
			verticalScrollBar.Cursor = Cursors.Default;
		}
		bool flag = !(zoom == newZoom);
		zoom = (float)newZoom;
		if (currentImage != null)
		{
			this.UpdateViewRect();
		}
		// Solve for the origin that places anchor at the same offset under the new zoom.
		viewOrigin.X = anchor.X - x / zoom;
		viewOrigin.Y = anchor.Y - y / zoom;
		this.ClampOrigin();
		this.UpdateScrollBars();
		// sourceRect is set here as well as in DrawView, so a ZoomChanged handler reading
		// SourceRect sees the new region before any repaint.
		if (stretchToFit)
		{
			sourceRect = new RectangleF(0, 0, currentImage.Width, currentImage.Height);
		}
		else
		{
			sourceRect = new RectangleF(viewOrigin.X, viewOrigin.Y, viewRect.Width / zoom, viewRect.Height / zoom);
		}
		if (flag)
		{
			OnZoomChanged(new EventArgs());
			return;
		}
		Invalidate();
	}

	/// <summary>
	/// Zooms around the centre of viewRect, using the same anchor method as ZoomAtPoint. The Zoom
	/// setter clamps to [minZoom, maxZoom] and refreshes the view rectangle and scroll bars. The
	/// origin is then recomputed and clamped again. The early return compares the unclamped
	/// request, so a request that clamps to the current zoom still raises ZoomChanged.
	/// </summary>
	public void ZoomCentered(float newZoom)
	{
		if (newZoom == zoom)
		{
			return;
		}
		int x = viewRect.Width / 2;
		int y = viewRect.Height / 2;
		PointF anchor = new PointF(viewOrigin.X + x / zoom, viewOrigin.Y + y / zoom);
		Zoom = newZoom;
		if (currentImage != null)
		{
			this.UpdateViewRect();
		}
		viewOrigin.X = anchor.X - x / zoom;
		viewOrigin.Y = anchor.Y - y / zoom;
		this.ClampOrigin();
		this.UpdateScrollBars();
		if (stretchToFit)
		{
			sourceRect = new RectangleF(0, 0, currentImage.Width, currentImage.Height);
		}
		else
		{
			sourceRect = new RectangleF(viewOrigin.X, viewOrigin.Y, viewRect.Width / zoom, viewRect.Height / zoom);
		}
		OnZoomChanged(new EventArgs());
	}

	/// <summary>
	/// In modes other than Pan, holding Shift or Ctrl+Shift switches to a pan cursor. The previous
	/// cursor is saved only if it is not already a pan cursor, so key auto-repeat cannot overwrite
	/// the saved cursor with a pan cursor. Ctrl alone only saves the cursor.
	/// </summary>
	protected override void OnKeyDown(KeyEventArgs e)
	{
		base.OnKeyDown(e);
		if (Mode == ImageViewer.ViewMode2.Pan)
		{
			return;
		}
		if (ModifierKeys != (Keys.Shift | Keys.Control))
		{
			if (ModifierKeys != Keys.Shift)
			{
				if (ModifierKeys == Keys.Control && Cursor != panCursor && Cursor != panActiveCursor)
				{
					savedCursor = Cursor;
				}
				return;
			}
		}
		if (Cursor != panCursor && Cursor != panActiveCursor)
		{
			savedCursor = Cursor;
		}
		if (MouseButtons == PanButton)
		{
			Cursor = panActiveCursor;
			return;
		}
		Cursor = panCursor;
	}

	/// <summary>
	/// ModifierKeys reflects the keys still held after the release. The saved cursor comes back
	/// only once neither Shift nor Ctrl+Shift remains held.
	/// </summary>
	protected override void OnKeyUp(KeyEventArgs e)
	{
		base.OnKeyUp(e);
		if (this.Mode == ImageViewer.ViewMode2.Pan)
		{
			return;
		}
		if (ModifierKeys == (Keys.Shift | Keys.Control))
		{
			return;
		}
		if (ModifierKeys == Keys.Shift)
		{
			return;
		}
		Cursor = savedCursor;
	}

	/// <summary>
	/// In Select mode a non-empty selection triggers ZoomToSelection. A Shift-drag pans instead,
	/// and the selection cleared at mouse-down stays empty, so no zoom follows.
	/// </summary>
	private void ImageViewer_MouseUp(object sender, MouseEventArgs e)
	{
		if (currentImage == null)
		{
			return;
		}
		if (Cursor == panActiveCursor)
		{
			Cursor = panCursor;
		}
		else if (ModifierKeys == (Keys.Shift | Keys.Control) || ModifierKeys == Keys.Shift)
		{
			Cursor = panCursor;
		}
		if (mode == ImageViewer.ViewMode2.Select)
		{
			if (selectionRect.IsEmpty)
			{
				return;
			}
			this.ZoomToSelection();
		}
	}

	/// <summary>
	/// Dragging with the pan button pans in Pan mode, and in other modes while Shift or Ctrl+Shift
	/// is held. Otherwise, in Select mode, the drag updates the selection rectangle. Exceptions are
	/// written to the console and not rethrown.
	/// </summary>
	private void ImageViewer_MouseMove(object sender, MouseEventArgs e)
	{
		try
		{
			if (currentImage == null)
			{
				return;
			}
			bool flag = false;
			if (mode == ImageViewer.ViewMode2.Pan)
			{
				flag = true;
			}
			else
			{
				if (Control.ModifierKeys == (Keys.Shift | Keys.Control))
				{
					flag = true;
				}
				else if (Control.ModifierKeys == Keys.Shift)
				{
					flag = true;
				}
			}
			if (e.Button == panButton)
			{
				if (flag)
				{
					Point screen = e.Location;
					screen = PointToScreen(screen);
					// The offset is measured from the mouse-down point, not from the previous
					// move, so the origin is recomputed from panStartOrigin each time and no
					// rounding error builds up. Example: dragging 50 px left at zoom 2 gives num
					// 50 and origin.X = start + 25, so the image follows the mouse.
					int num = mouseDownScreenPoint.X - screen.X;
					int num2 = mouseDownScreenPoint.Y - screen.Y;
					bool raiseEvent = false;
					float x = panStartOrigin.X + num / zoom;
					float y = panStartOrigin.Y + num2 / zoom;
					// The change test is made against the unclamped target, before ClampOrigin
					// runs.
					if (viewOrigin.X != x || viewOrigin.Y != y)
					{
						raiseEvent = true;
					}
					viewOrigin.X = x;
					viewOrigin.Y = y;
					this.ClampOrigin();
					this.UpdateScrollBars();
					if (stretchToFit)
					{
						sourceRect = new RectangleF(0, 0, currentImage.Width, currentImage.Height);
					}
					else
					{
						sourceRect = new RectangleF(viewOrigin.X, viewOrigin.Y, viewRect.Width / zoom, viewRect.Height / zoom);
					}
					if (raiseEvent)
					{
						OnPanChanged(new EventArgs());
					}
					else
					{
						Invalidate();
					}
				}
				else if (mode == ImageViewer.ViewMode2.Select)
				{
					this.UpdateSelection(e);
				}
			}
		}
		catch (Exception exception)
		{
            Console.Write(exception.ToString());
		}
	}

	/// <summary>
	/// Records the baseline for a drag. The press point is stored in screen coordinates and the
	/// origin is saved for the pan arithmetic in MouseMove. Focus is taken so the control receives
	/// the key events that change the pan cursor.
	/// </summary>
	private void ImageViewer_MouseDown(object sender, MouseEventArgs e)
	{
		if (currentImage == null)
		{
			return;
		}
		if (Cursor == panCursor)
		{
			Cursor = panActiveCursor;
		}
		selectionRect = default(Rectangle);
		mouseDownScreenPoint = e.Location;
		mouseDownScreenPoint = PointToScreen(mouseDownScreenPoint);
		panStartOrigin = viewOrigin;
		Focus();
	}

	protected override void OnPaint(PaintEventArgs pevent)
	{
		// The gradient runs vertically (angle 90) from the UI library palette's light control
		// colour to its dark one, filling the whole client area before the image is drawn.
		if (useGradientBackground)
		{
			using (LinearGradientBrush linearGradientBrush = new LinearGradientBrush(ClientRectangle, Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlLight, Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlDark, 90))
			{
				pevent.Graphics.FillRectangle(linearGradientBrush, ClientRectangle);
			}
		}
		else
		{
			pevent.Graphics.Clear(BackColor);
		}
		this.DrawView(pevent.Graphics);
	}

	/// <summary>
	/// Inverts colours in place on the private copy. The first three rows negate R, G and B, and
	/// the last row adds 1 to each, so every channel c becomes 1 - c (0.2 becomes 0.8). The wait
	/// cursor is reset in finally even when drawing throws.
	/// </summary>
	public void InvertImage()
	{
		try
		{
			Cursor.Current = Cursors.WaitCursor;
			if (currentImage == null)
			{
				return;
			}
			ColorMatrix colorMatrix = new ColorMatrix
			(new float[][]
				{
				    new float[]
				    {
						-1.0F,
						0F,
						0F,
						0F,
						0F
				    },
				    new float[]
				    {
						0F,
						-1.0F,
						0F,
						0F,
						0F
				    },
				    new float[]
				    {
						0F,
						0F,
						-1.0F,
						0F,
						0F
				    },
				    new float[]
				    {
						0F,
						0F,
						0F,
						1F,
						0F
				    },
				    new float[]
				    {
						1F,
						1F,
						1F,
						1F,
						1F
				    }
				}
			);
			ImageAttributes imageAttributes = new ImageAttributes();
			imageAttributes.SetColorMatrix(colorMatrix);
			// The image is drawn onto itself through the matrix, so the result replaces the pixels
			// it was read from.
			Graphics Graphics = Graphics.FromImage(currentImage);
			Rectangle srcRect = new Rectangle(0, 0, currentImage.Width, currentImage.Height);
			Graphics.DrawImage(currentImage, srcRect, 0, 0, currentImage.Width, currentImage.Height, GraphicsUnit.Pixel, imageAttributes);
			Invalidate();
		}
		catch
		{
			throw;
		}
		finally
		{
			Cursor.Current = Cursors.Default;
		}
	}

	/// <summary>
	/// Returns to showing the whole image with nothing stretched. viewRect becomes fitRect, and
	/// Zoom is set to minZoom, which is the ratio of fitRect to the image. The setter then
	/// refreshes the scroll bars and repaints. With no image, only the stretch flag and the origin
	/// are reset.
	/// </summary>
	public void ResetView()
	{
		StretchToFit = false;
		viewOrigin = new Point(0, 0);
		if (currentImage == null)
		{
			return;
		}
		if (fitRect.IsEmpty)
		{
			ComputeFitRect();
		}
		viewRect = fitRect;
		sourceRect = new Rectangle(0, 0, currentImage.Width, currentImage.Height);
		Zoom = minZoom;
	}

	/// <summary>
	/// Moves that leave the control are ignored, which keeps the rectangle inside it. Taking the
	/// minimum corner and absolute sizes lets a drag go in any direction. Example: start (100,80)
	/// and pointer (40,120) give (40,80,60,40).
	/// </summary>
	private void UpdateSelection(MouseEventArgs e)
	{
		Rectangle rectangle = new Rectangle(0, 0, Width, Height);
		if (!rectangle.Contains(PointToClient(Control.MousePosition)))
		{
			return;
		}
		Point start = PointToClient(mouseDownScreenPoint);
		Point point = new Point(Math.Min(start.X, e.X), Math.Min(start.Y, e.Y));
		selectionRect = new Rectangle(point.X, point.Y, Math.Abs(e.X - start.X), Math.Abs(e.Y - start.Y));
	}

	/// <summary>
	/// NearestNeighbor with a Half pixel offset draws magnified pixels as sharp, aligned blocks.
	/// sourceRect spans viewRect divided by zoom. Example: an 800-px-wide viewRect at zoom 2 shows
	/// 400 image pixels from origin.X. In stretch mode the whole image is squeezed into viewRect
	/// instead.
	/// </summary>
	private void DrawView(Graphics graphics)
	{
		if (currentImage == null)
		{
			return;
		}
		graphics.PixelOffsetMode = PixelOffsetMode.Half;
		graphics.SmoothingMode = SmoothingMode.None;
		graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
		if (stretchToFit)
		{
			sourceRect = new RectangleF(0, 0, currentImage.Width, currentImage.Height);
		}
		else
		{
			sourceRect = new RectangleF(viewOrigin.X, viewOrigin.Y, viewRect.Width / zoom, viewRect.Height / zoom);
		}
		graphics.DrawImage(currentImage, viewRect, sourceRect, GraphicsUnit.Pixel);
		if (mode != ImageViewer.ViewMode2.Select)
		{
			return;
		}
		if (selectionRect.Width <= 0 || selectionRect.Height <= 0)
		{
			return;
		}
		graphics.DrawRectangle(selectionPen, selectionRect);
	}

	/// <summary>
	/// The on-screen size is the image size times zoom, held between fitRect and the client size on
	/// each axis, and centred when it is smaller than the client. Example: client 1000x700, image
	/// 2000x1000, zoom 0.4 gives 800x400 at (100,150).
	/// </summary>
	private void UpdateViewRect()
	{
		if (currentImage == null)
		{
			return;
		}
		int num = (int)((float)currentImage.Width * zoom);
		if (num < fitRect.Width)
		{
			num = fitRect.Width;
		}
		if (num > ClientSize.Width)
		{
			num = ClientSize.Width;
		}
		viewRect.Width = num;
		if (num < ClientSize.Width)
		{
			viewRect.X = (ClientSize.Width - num) / 2;
		}
		else
		{
			viewRect.X = 0;
		}
		int num2 = (int)((float)currentImage.Height * zoom);
		if (num2 < fitRect.Height)
		{
			num2 = fitRect.Height;
		}
		if (num2 > ClientSize.Height)
		{
			num2 = ClientSize.Height;
		}
		viewRect.Height = num2;
		if (num2 < ClientSize.Height)
		{
			viewRect.Y = (ClientSize.Height - num2) / 2;
			return;
		}
		viewRect.Y = 0;
	}

	/// <summary>
	/// Finds the largest rectangle with the image's aspect ratio that fits the client, never larger
	/// than the image itself, and centres it. Example: client 800x600 and image 1600x800 give
	/// 800x400 at (0,100) with minZoom 0.5. A 400x300 image in the same client stays 400x300 at
	/// (200,150) with minZoom 1. With no image, the fit rectangle is the whole client.
	/// </summary>
	internal void ComputeFitRect()
	{
		if (currentImage == null)
		{
			fitRect = new Rectangle(0, 0, ClientSize.Width, ClientSize.Height);
			return;
		}
		int width = ClientSize.Width;
		int height = ClientSize.Height;
		int num = height;
		int num2 = (int)((double)currentImage.Width * 1.0 / (double)currentImage.Height * (double)height);
		if (num2 > width)
		{
			num2 = width;
			num = (int)((double)num2 * (double)currentImage.Height * 1.0 / (double)currentImage.Width);
		}
		if (num2 > currentImage.Width)
		{
			num2 = currentImage.Width;
			num = currentImage.Height;
		}
		int x = (ClientSize.Width - num2) / 2;
		int y = (ClientSize.Height - num) / 2;
		fitRect = new Rectangle(x, y, num2, num);
		// minZoom is the smaller scale ratio of the two axes, floored at 0.05.
		minZoom = (float)Math.Min((double)num2 * 1.0 / (double)currentImage.Width, (double)num * 1.0 / (double)currentImage.Height);
		if ((double)minZoom >= 0.05)
		{
			return;
		}
		minZoom = (float)0.05;
	}

	/// <summary>
	/// The largest origin is the image size minus the visible span in image pixels, ClientSize
	/// divided by zoom. Example: image width 1000, client 800, zoom 2 gives at most 600. The lower
	/// clamp is repeated after the upper one, because when the image is narrower than the view the
	/// limit goes negative (1000 - 1600 at zoom 0.5), and the origin must then end at 0.
	/// </summary>
	private void ClampOrigin()
	{
		if (currentImage == null)
		{
			return;
		}
		if (viewOrigin.X < 0f)
		{
			viewOrigin.X = 0f;
		}
		if (viewOrigin.Y < 0f)
		{
			viewOrigin.Y = 0f;
		}
		float num = currentImage.Width - ClientSize.Width / zoom;
		if (viewOrigin.X > num)
		{
			viewOrigin.X = num;
		}
		num = currentImage.Height - ClientSize.Height / zoom;
		if (viewOrigin.Y > num)
		{
			viewOrigin.Y = num;
		}
		if (viewOrigin.X < 0f)
		{
			viewOrigin.X = 0f;
		}
		if (viewOrigin.Y < 0f)
		{
			viewOrigin.Y = 0f;
		}
	}
	
	/// <summary>
	/// The selection's top-left is converted from client to image pixels and truncated to int. The
	/// longer side of the selection then sets the zoom so it fills the client on that axis.
	/// Example: zoom 1, a 200x100 selection and an 800-px-wide client give zoom 4. The Zoom setter
	/// clamps both the zoom and the origin.
	/// </summary>
	private void ZoomToSelection()
	{
		if (currentImage == null)
		{
			return;
		}
		try
		{
			Point point = new Point((int)(viewOrigin.X + selectionRect.X / zoom), (int)(viewOrigin.Y + selectionRect.Y / zoom));
			float newZoom;
			if (selectionRect.Width > selectionRect.Height)
			{
				newZoom = ClientSize.Width / (selectionRect.Width / zoom);
			}
			else
			{
				newZoom = ClientSize.Height / (selectionRect.Height / zoom);
			}
			viewOrigin = point;
			Zoom = newZoom;
		}
		catch
		{
			throw;
		}
		selectionRect = default(Rectangle);
	}

	public void RotateImage(RotateFlipType rotateFlipType)
	{
		if (currentImage == null)
		{
			return;
		}
		currentImage.RotateFlip(rotateFlipType);
		Invalidate();
	}

	/// <summary>
	/// Copies an image in ten vertical strips. Each strip goes through FormTemplate.CropBitmap and
	/// is held in an ImageSnapshot. The source is disposed and collected before the full 32bpp
	/// target is allocated, so both are never held at once. The caller's image is disposed here and
	/// must be a Bitmap, or the cast fails.
	/// </summary>
	private Bitmap CopyLargeImage(Rectangle bounds, Image sourceImage)
	{
		int num = 10;
		int num2 = bounds.Width / num;
		System.Collections.Generic.List<ImageSnapshot> list = new System.Collections.Generic.List<ImageSnapshot>();
		Bitmap bitmap = (Bitmap)sourceImage;
		for (int i = 0; i < num; i++)
		{
			Rectangle rectangle = new Rectangle(i * num2, 0, num2, bounds.Height);
			if (i == num - 1)
			{
				// The last strip takes the remainder. Example: width 10005 gives nine strips of
				// 1000 and a last one of 1005.
				rectangle.Width = bounds.Width - num2 * i;
			}
			Bitmap bitmap2 = FormTemplate.CropBitmap(bitmap, rectangle);
			if (bitmap2 != null)
			{
				ImageSnapshot snapshot = new ImageSnapshot(bitmap2, rectangle);
				list.Add(snapshot);
			}
		}
		bitmap.Dispose();
		GC.Collect();
		bitmap = new Bitmap(bounds.Width, bounds.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
		Graphics graphics = Graphics.FromImage(bitmap);
		for (int j = 0; j < list.Count; j++)
		{
			ImageSnapshot snapshot = list[j];
			Image image = snapshot.RestoreImage();
			if (image != null)
			{
				graphics.DrawImage(image, snapshot.Bounds, new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
				image.Dispose();
			}
			list[j] = null;
		}
		list.Clear();
		GC.Collect();
		return bitmap;
	}

	/// <summary>
	/// A bar is shown only when zoomed above the minimum and the visible span in image pixels is
	/// smaller than the image on that axis. Its range is in screen pixels. Example: image height
	/// 1000 at zoom 2 gives Maximum 2000, and origin.Y 300 gives Value 600. Changing Value raises
	/// ValueChanged, which writes the origin back.
	/// </summary>
	private void UpdateScrollBars()
	{
		bool flag = false;
		if (ScrollBarVisibility != ScrollBars.None && currentImage != null)
		{
			if (ScrollBarVisibility == ScrollBars.Vertical || ScrollBarVisibility == ScrollBars.Both)	
			{
				if (Zoom > minZoom && (float)viewRect.Height / zoom < currentImage.Height)
				{
					flag = true;
				}
				if (flag)
				{
					verticalScrollBar.Visible = true;
					verticalScrollBar.Maximum = (int)((float)currentImage.Height * zoom);
					verticalScrollBar.LargeChange = Height;
					verticalScrollBar.Value = (int)(viewOrigin.Y * zoom);
				}
				else
				{
					verticalScrollBar.Visible = false;
				}
			}
			else
			{
				verticalScrollBar.Visible = false;
			}
			if (ScrollBarVisibility == ScrollBars.Horizontal || ScrollBarVisibility == ScrollBars.Both)
			{
				flag = false;
				if (Zoom > minZoom && (float)viewRect.Width / zoom < currentImage.Width)
				{
					flag = true;
				}
				if (flag)
				{
					horizontalScrollBar.Visible = true;
					horizontalScrollBar.Maximum = (int)((float)currentImage.Width * zoom);
					horizontalScrollBar.LargeChange = Width;
					horizontalScrollBar.Value = (int)(viewOrigin.X * zoom);
					return;
				}
				horizontalScrollBar.Visible = false;
				return;
			}
			horizontalScrollBar.Visible = false;
			return;
		}
		horizontalScrollBar.Visible = false;
		verticalScrollBar.Visible = false;
	}

	/// <summary>
	/// This is the inverse of UpdateScrollBars' mapping: Value 600 at zoom 2 gives origin.X 300.
	/// The origin is not clamped here; it depends on the bar's range.
	/// </summary>
	private void horizontalScrollBar_ValueChanged(object sender, EventArgs e)
	{
		viewOrigin.X = horizontalScrollBar.Value / zoom;
		sourceRect = new RectangleF(viewOrigin.X, viewOrigin.Y, viewRect.Width / zoom, viewRect.Height / zoom);
		OnPanChanged(new EventArgs());
	}

	private void verticalScrollBar_ValueChanged(object sender, EventArgs e)
	{
		viewOrigin.Y = verticalScrollBar.Value / zoom;
		sourceRect = new RectangleF(viewOrigin.X, viewOrigin.Y, viewRect.Width / zoom, viewRect.Height / zoom);
		OnPanChanged(new EventArgs());
	}

	/// <summary>
	/// Releases the owned cursors unless they are the default cursor, then the pen and the private
	/// image copy. components is disposed only on an explicit dispose.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (panActiveCursor != null)
		{
			if (panActiveCursor != this.DefaultCursor)
			{
				panActiveCursor.Dispose();
			}
			panActiveCursor = null;
		}
		if (panCursor != null)
		{
			if (panCursor != this.DefaultCursor)
			{
				panCursor.Dispose();
			}
			panCursor = null;
		}
		if (selectionPen != null)
		{
			selectionPen.Dispose();
			selectionPen = null;
		}
		if (currentImage != null)
		{
			currentImage.Dispose();
			currentImage = null;
		}
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	public ScrollBars ScrollBarVisibility
	{
		get
		{
			return scrollBarVisibility;
		}
		set
		{
			scrollBarVisibility = value;
			UpdateScrollBars();
		}
	}

	public Image Image
	{
		get
		{
			return currentImage;
		}
		// The assigned image is drawn into a new 32bpp premultiplied bitmap that the control owns.
		// Images over 5000 px on either side go through CopyLargeImage. After a successful load,
		// ComputeFitRect, UpdateViewRect and ResetView run in that order, leaving the whole image
		// shown at minZoom. A null or zero-sized image clears the view.
		set
		{
			try
			{
				if (currentImage != null && currentImage.Width > 100 && currentImage.Height > 100)
				{
					currentImage.Dispose();
					currentImage = null;
					viewOrigin = new Point(0, 0);
					zoom = 1;
					GC.Collect();
				}
				this.Cursor = Cursors.Default;
				if (value != null && value.Width != 0 && value.Height != 0)
				{
					Rectangle rectangle = new Rectangle(0, 0, value.Width, value.Height);
					if (rectangle.Width > 5000 || rectangle.Height > 5000)
					{
						currentImage = this.CopyLargeImage(rectangle, value);
					}
					else
					{
						currentImage = new Bitmap(rectangle.Width, rectangle.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
						Graphics.FromImage(currentImage).DrawImage(value, rectangle, rectangle, GraphicsUnit.Pixel);
					}
					ComputeFitRect();
					UpdateViewRect();
					ResetView();
				}
				else
				{
					currentImage = null;
					Invalidate();
				}
				UpdateScrollBars();
			}
			catch
			{
				throw;
			}
		}
	}

	public MouseButtons PanButton
	{
		get
		{
			return panButton;
		}
		set
		{
			panButton = value;
		}
	}

	public bool PanEnabled
	{
		get
		{
			return panEnabled;
		}
		set
		{
			panEnabled = value;
		}
	}

	public ImageViewer.ViewMode2 Mode
	{
		get
		{
			return mode;
		}
		set
		{
			mode = value;
			if (mode == ImageViewer.ViewMode2.Pan)
			{
				Cursor = panCursor;
			}
			else
			{
				Cursor = Cursors.Default;
			}
		}
	}

	public Cursor PanCursor
	{
		get
		{
			return panCursor;
		}
		// Both cursors receive the same value, so the cursor looks the same when idle and during a
		// drag.
		set
		{
			panCursor = value;
			panActiveCursor = value;
		}
	}

	public bool StretchToFit
	{
		get
		{
			return stretchToFit;
		}
		set
		{
			stretchToFit = value;
			Invalidate();
		}
	}

	/// <summary>
	/// Assignments are redirected to Image, and reading always returns null.
	/// </summary>
	override public Image BackgroundImage
	{
		get
		{
			return null;
		}
		set
		{
			this.Image = value;
		}
	}

	public bool UseGradientBackground
	{
		get
		{
			return useGradientBackground;
		}
		set
		{
			useGradientBackground = value;
			this.Invalidate();
		}
	}

	/// <summary>
	/// The value is clamped to [minZoom, maxZoom], and only ClampOrigin moves the origin, so the
	/// top-left image point stays in place. This setter does not raise ZoomChanged; ZoomCentered
	/// and ZoomAtPoint do.
	/// </summary>
	public float Zoom
	{
		get
		{
			return this.zoom;
		}
		set
		{
			this.zoom = value;
			if (this.zoom > maxZoom)
			{
				this.zoom = maxZoom;
			}
			if (this.zoom < minZoom)
			{
				this.zoom = minZoom;
			}
			if (currentImage != null)
			{
				this.UpdateViewRect();
				this.ClampOrigin();
			}
			this.UpdateScrollBars();
			this.Invalidate();
		}
	}

	public float MinZoom
	{
		get
		{
			return minZoom;
		}
	}

	public float MaxZoom
	{
		get
		{
			return maxZoom;
		}
	}

	public Rectangle FitRect
	{
		get
		{
			return fitRect;
		}
	}

	public RectangleF SourceRect
	{
		get
		{
			return sourceRect;
		}
	}

	public Rectangle ViewRect
	{
		get
		{
			return viewRect;
		}
	}

	public event ImageViewer.ZoomChangedHandler ZoomChanged;

	/// <summary>
	/// Invalidates only when there is no subscriber; with a handler attached, the event is raised
	/// instead. OnPanChanged follows the same rule.
	/// </summary>
	protected virtual void OnZoomChanged(System.EventArgs e)
	{
		if (ZoomChanged != null)
		{
			ZoomChanged(this, e);
			return;
		}
		this.Invalidate();
	}

	public event ImageViewer.PanChangedHandler PanChanged;

	protected virtual void OnPanChanged(System.EventArgs e)
	{
		if (PanChanged != null)
		{
			PanChanged(this, e);
			return;
		}
		this.Invalidate();
	}

	public event ImageViewer.ScrollBarMouseDownHandler ScrollBarMouseDown;

	protected virtual void OnScrollBarMouseDown(System.EventArgs e)
	{
		if (ScrollBarMouseDown != null)
		{
			ScrollBarMouseDown(this, e);
		}
	}

	public event ImageViewer.ScrollBarMouseUpHandler ScrollBarMouseUp;

	protected virtual void OnScrollBarMouseUp(System.EventArgs e)
	{
		if (ScrollBarMouseUp != null)
		{
			ScrollBarMouseUp(this, e);
		}
	}

	private MouseButtons panButton;
	protected Image currentImage;
	/// <summary>
	/// Screen coordinates of the last mouse press, the baseline for panning and selection.
	/// </summary>
	private Point mouseDownScreenPoint;
	private PointF panStartOrigin;
	/// <summary>
	/// Image-pixel coordinates of the top-left of the visible region.
	/// </summary>
	private PointF viewOrigin;
	private RectangleF sourceRect;
	/// <summary>
	/// Client-area rectangle that the image is drawn into.
	/// </summary>
	private Rectangle viewRect;
	private bool panEnabled;
	private float zoom;
	private ImageViewer.ViewMode2 mode;
	private Cursor panCursor;
	private Cursor panActiveCursor;
	private bool stretchToFit;
	private Rectangle selectionRect;
	private System.Drawing.Pen selectionPen;
	/// <summary>
	/// Centred rectangle that shows the whole image at minZoom.
	/// </summary>
	private Rectangle fitRect;
	/// <summary>
	/// Set only by ComputeFitRect; stays 0 until a size is computed.
	/// </summary>
	private float minZoom;
	private float maxZoom = 20f;
	private bool useGradientBackground;
	/// <summary>
	/// Cursor restored by OnKeyUp after a temporary pan cursor.
	/// </summary>
	private Cursor savedCursor = Cursors.Default;
	private System.Windows.Forms.ScrollBars scrollBarVisibility;
	private System.Windows.Forms.VScrollBar verticalScrollBar;
	private System.Windows.Forms.HScrollBar horizontalScrollBar;
	private System.ComponentModel.IContainer components;

	/// <summary>
	/// In Pan, dragging always pans. In Select, dragging draws a zoom rectangle and Shift-dragging
	/// pans. In None, only Shift-dragging pans.
	/// </summary>
	public enum ViewMode2
	{
		None,
		Pan,
		Select
	}
	
	/// <summary>
	/// Creates the container that Dispose releases.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
	}
}
