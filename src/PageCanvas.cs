/*
 * Hosts an editable print page in a zoomable image viewer. The page and its child print objects
 * are rendered into an off-screen bitmap, and the control paints selection frames, snap guides,
 * drag previews and a text caret over it. Mouse handlers run one gesture at a time: OnMouseDown
 * records each object's start location and size, OnMouseMove moves or resizes from that baseline
 * through SnapToObjects, and OnMouseUp selects, adds objects or refreshes dependent objects.
 * During a drag the unselected objects are cached in a background bitmap, so each move redraws
 * only the selected ones. Text boxes are edited in place, with keys forwarded to the box and a
 * caret blinked by two alternating timers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Enums;
using PCSWMM.Print;

public partial class PageCanvas : ImageViewer
{
	public const int HitTolerance = 5;

	public const int SelectionThickness = 2;

	/// <summary>
	/// Form that owns this canvas; it supplies the tool mode, selection, property grid and command
	/// state. OnMouseDown, OnMouseUp and OnMouseDoubleClick return early when it is null.
	/// </summary>
	public FormTemplate Host;

	/// <summary>
	/// Page being edited. Its Controls collection holds the print objects, and rendering walks it
	/// from the last index to the first, so index 0 ends up on top.
	/// </summary>
	private PrintPage page;

	/// <summary>
	/// True while a new object is being placed from a tool; OnMouseUp then clones the prototype
	/// object held in the cursor's Tag.
	/// </summary>
	private bool isDragging;

	/// <summary>
	/// Client point of the last button press. It is the reference for the click-versus-drag
	/// thresholds and for the rubber-band and new-object rectangles.
	/// </summary>
	private System.Drawing.Point mouseDownPoint;

	/// <summary>
	/// Set by ToggleLocked to true only when no legend on the page includes the sequence.
	/// </summary>
	private bool isLocked;

	/// <summary>
	/// Set by ToggleSuspended to true only when no legend on the page includes the icon.
	/// </summary>
	private bool isSuspended;

	/// <summary>
	/// Set by OnMouseMove during a placement drag and cleared on mouse up; OnPaint draws the
	/// placement outline only while it is true.
	/// </summary>
	private bool isDrawingPreview;

	private StringBuilder textBuffer;

	/// <summary>
	/// Static page layer. It holds the page without the selected objects during a move or resize
	/// (CaptureBackground), or the full page while text is edited (CaptureTextArea).
	/// RedrawSelection copies it into currentImage before drawing the selected objects.
	/// </summary>
	private System.Drawing.Image backgroundImage;

	/// <summary>
	/// Pointer offset within the grabbed handle or object, taken from GetResizeOffset at mouse
	/// down. Later pointer positions have it subtracted, so targets are computed for the grabbed
	/// edge and not for the pointer itself.
	/// </summary>
	private SizeF resizeOffset = default(SizeF);

	/// <summary>
	/// Object grabbed at mouse down (the first one whose selection area contains the pointer) or
	/// the one chosen by SelectObjectAt; move, resize and snapping all work from it.
	/// </summary>
	private TPrintObject activeObject;

	/// <summary>
	/// Object matched by the last left-edge snap, paired with which of its edges (Left or Right)
	/// matched; OnPaint draws a vertical guide there. The top, right, bottom and centre fields
	/// below pair up the same way.
	/// </summary>
	private TPrintObject snapLeftObject;

	private TResize snapLeftEdge;

	private TPrintObject snapTopObject;

	private TResize snapTopEdge;

	private TPrintObject snapRightObject;

	private TResize snapRightEdge;

	private TPrintObject snapBottomObject;

	private TResize snapBottomEdge;

	private TPrintObject snapCenterXObject;

	private TPrintObject snapCenterYObject;

	/// <summary>
	/// Unselected object under the pointer while no button is held. OnPaint frames it in the
	/// highlight colour, and OnMouseUp uses it to tell which object a click lands on.
	/// </summary>
	internal TPrintObject HoveredObject;

	/// <summary>
	/// Handle of activeObject hit at mouse down. It picks the branch in ResizeActiveObject and
	/// limits which edges SnapToObjects tries.
	/// </summary>
	private TResize activeHandle;

	/// <summary>
	/// True when mouse down landed on a resize handle of activeObject.
	/// </summary>
	private bool isResizing;

	/// <summary>
	/// Set by UpdateCursor when hovering shows the move cursor over an object that nothing in front
	/// covers, and cleared at the end of OnMouseUp; it tells OnMouseMove that a left drag moves the
	/// selection.
	/// </summary>
	private bool isMoving;

	/// <summary>
	/// Set once MoveSelection actually moves objects, so that OnMouseUp re-renders the page.
	/// </summary>
	private bool hasMoved;

	/// <summary>
	/// A Ctrl press in select mode starts a rubber band; OnPaint clears the flag as soon as the
	/// left button is no longer held.
	/// </summary>
	private bool isRubberBandSelecting;

	/// <summary>
	/// While true, RenderPage, RedrawSelection and OnPaint do nothing; ResumeRefresh clears it and
	/// re-renders once.
	/// </summary>
	private bool refreshPaused;

	/// <summary>
	/// Marks the current click as part of a double-click, so OnMouseUp skips its normal
	/// click-select; OnMouseUp's finally block clears it.
	/// </summary>
	private bool doubleClicked;

	/// <summary>
	/// Set when a double-click in select mode, with something selected, switches the host to pan
	/// mode. A later mouse up in edit mode returns to select mode once a click makes another object
	/// active.
	/// </summary>
	private bool returnToSelectMode;

	/// <summary>
	/// Text box being edited in place; key events and caret placement go to it.
	/// </summary>
	private TextBoxObject editingTextBox;

	/// <summary>
	/// Glyph index where a text drag started; OnMouseMove selects from here to the glyph under the
	/// pointer.
	/// </summary>
	private int selectionAnchor;

	/// <summary>
	/// Two 500 ms timers that alternate. Each tick stops both, flips the caret's visibility,
	/// repaints and starts the other, so at most one runs at a time.
	/// </summary>
	private Timer caretOnTimer;

	private Timer caretOffTimer;

	/// <summary>
	/// Crop of the full page rendering around the edited text box, with a margin. OnPaint copies it
	/// back over currentImage before repainting the text, so each repaint starts from the area as
	/// captured and not from the previous text.
	/// </summary>
	private System.Drawing.Image textAreaImage;

	/// <summary>
	/// Pixel rectangle in currentImage that textAreaImage was cut from and is drawn back to.
	/// </summary>
	private System.Drawing.Rectangle textAreaRect = default(System.Drawing.Rectangle);

	/// <summary>
	/// Blink phase flipped by the timers; the caret line is drawn only when this is true and no
	/// text is selected.
	/// </summary>
	private bool caretVisible;

	/// <summary>
	/// Top and bottom of the caret line in page-image coordinates, taken from glyph bounds in
	/// SetCaretIndex; OnPaint maps them to the screen with ToScreenPoint.
	/// </summary>
	private System.Drawing.PointF caretTop = default(System.Drawing.PointF);

	private System.Drawing.PointF caretBottom = default(System.Drawing.PointF);

	/// <summary>
	/// True between BeginTextEdit and EndTextEdit.
	/// </summary>
	private bool isTextEditing;

	/// <summary>
	/// True only while BeginTextEdit is running CaptureTextArea.
	/// </summary>
	internal bool IsCapturingText;

	/// <summary>
	/// When true the caret sits on the right edge of its glyph instead of the left, which is how
	/// the position after a line's last glyph is shown.
	/// </summary>
	private bool caretAtTrailingEdge;

	/// <summary>
	/// Union of the page-unit bounds of all selected objects at mouse down; MoveSelection clamps
	/// this box to the page, not each object separately.
	/// </summary>
	private System.Drawing.RectangleF selectionBounds = default(System.Drawing.RectangleF);

	/// <summary>
	/// True while a scroll-bar button is held; OnPaint skips selection frames and snap guides in
	/// the meantime.
	/// </summary>
	private bool scrollBarPressed;

	/// <summary>
	/// Optional zoom window kept in step with this control's zoom level.
	/// </summary>
	internal Zoom ZoomWindow;

	public bool IsDragging
	{
		get
		{
			return this.isDragging;
		}
		set
		{
			this.isDragging = value;
		}
	}

	public bool IsRefreshPaused
	{
		get
		{
			return this.refreshPaused;
		}
	}

	public bool IsLocked
	{
		get
		{
			return this.isLocked;
		}
		set
		{
			this.isLocked = value;
		}
	}

	public bool IsSuspended
	{
		get
		{
			return this.isSuspended;
		}
		set
		{
			this.isSuspended = value;
		}
	}

	public StringBuilder TextBuffer
	{
		get
		{
			return this.textBuffer;
		}
		set
		{
			this.textBuffer = value;
		}
	}

	public bool IsTextEditing
	{
		get
		{
			return this.isTextEditing;
		}
	}

	public bool CaretAtTrailingEdge
	{
		get
		{
			return this.caretAtTrailingEdge;
		}
		set
		{
			this.caretAtTrailingEdge = value;
		}
	}

	/// <summary>
	/// Wires the viewer's zoom, pan and scroll-bar events and creates the caret timers, which stay
	/// stopped until SetCaretIndex first shows a caret.
	/// </summary>
	public PageCanvas(PrintPage page, FormTemplate host)
	{
		// User painting with double buffering lets the overlays drawn in OnPaint repaint without
		// flicker.
		this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		this.Host = host;
		this.page = page;
		this.ZoomChanged += this.HandleZoomChanged;
		this.PanChanged += this.HandlePanChanged;
		this.ScrollBarMouseDown += this.HandleScrollBarMouseDown;
		this.ScrollBarMouseUp += this.HandleScrollBarMouseUp;
		this.scrollBarPressed = false;
		this.caretOffTimer = new Timer();
		this.caretOffTimer.Interval = 500;
		this.caretOffTimer.Tick += this.CaretOffTimer_Tick;
		this.caretOnTimer = new Timer();
		this.caretOnTimer.Interval = 500;
		this.caretOnTimer.Tick += this.CaretOnTimer_Tick;
	}

	/// <summary>
	/// Releasing the scroll bar repaints, so the selection frames hidden while it was held
	/// reappear.
	/// </summary>
	private void HandleScrollBarMouseUp(object sender, System.EventArgs e)
	{
		this.scrollBarPressed = false;
		this.Invalidate();
	}

	private void HandleScrollBarMouseDown(object sender, System.EventArgs e)
	{
		this.scrollBarPressed = true;
	}

	/// <summary>
	/// The base viewer always sees the key first; only during text editing does the box also
	/// receive it. Exceptions from editing are shown in a dialog instead of escaping the message
	/// loop.
	/// </summary>
	protected override void OnKeyDown(KeyEventArgs e)
	{
		try
		{
			base.OnKeyDown(e);
			if (this.IsTextEditing && this.editingTextBox != null)
			{
				this.editingTextBox.ProcessKeyDown(e);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// While editing, characters go only to the text box and never reach the base viewer.
	/// </summary>
	protected override void OnKeyPress(KeyPressEventArgs e)
	{
		if (this.IsTextEditing && this.editingTextBox != null)
		{
			this.editingTextBox.ProcessKeyPress(e);
		}
		else
		{
			base.OnKeyPress(e);
		}
	}

	/// <summary>
	/// A pan changes where the page sits on screen, so the page recomputes its layout.
	/// </summary>
	private void HandlePanChanged(object sender, System.EventArgs e)
	{
		if (this.page != null)
		{
			this.page.RefreshLayout();
		}
	}

	/// <summary>
	/// Zooming also relays out the page and pushes the new level to an open zoom window.
	/// </summary>
	private void HandleZoomChanged(object sender, System.EventArgs e)
	{
		if (this.page != null)
		{
			this.page.RefreshLayout();
		}
		if (this.ZoomWindow != null && !this.ZoomWindow.IsDisposed)
		{
			this.ZoomWindow.SetZoomLevel(this.Zoom);
		}
	}

	/// <summary>
	/// Frees the page bitmap and forces a collection. The next RenderPage finds a null image and
	/// allocates one at the current size.
	/// </summary>
	public void ReleaseImage()
	{
		if (this.currentImage != null)
		{
			this.currentImage.Dispose();
			this.currentImage = null;
			GC.Collect();
		}
	}

	/// <summary>
	/// Unlike RenderPage, this always allocates a fresh bitmap and draws only the page's own
	/// RenderObject, not its child objects. It does not check the refresh pause or the print
	/// document, and it does not repaint the control.
	/// </summary>
	public void RebuildPageImage()
	{
		if (this.page == null)
		{
			return;
		}
		float dpi = this.page.DPI;
		// In screen mode dpi is rewritten so the longer side is at least 1920 pixels; see
		// GetPageImageSize.
		Size size = this.GetPageImageSize(ref dpi, true);
		DpiScale scale = new DpiScale(dpi, dpi);
		// Disposing the old bitmap before allocating the new one means two full-page bitmaps are
		// never alive together.
		if (this.currentImage != null)
		{
			this.currentImage.Dispose();
			this.currentImage = null;
			GC.Collect();
		}
		try
		{
			// If allocation fails, the error only goes to the console, the image stays null and
			// nothing is drawn.
			Bitmap image = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppPArgb);
			image.SetResolution(scale.DpiX(), scale.DpiY());
			this.currentImage = image;
			// The fit rectangle and view are recomputed because the image size may have changed.
			this.ComputeFitRect();
			this.ResetView();
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
			this.currentImage = null;
			return;
		}
		Graphics graphics = Graphics.FromImage(this.currentImage);
		graphics.SmoothingMode = SmoothingMode.AntiAlias;
		graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
		graphics.Clear(this.page.GetMarginColor());
		// When the margin's left value and the page's real X location disagree, the page is first
		// resized to the paper.
		if (this.page.PageSetup.Margins.Left != this.page.RealLocation.X)
		{
			this.page.ResizeToPaper();
		}
		this.page.RenderObject(graphics, scale);
	}

	public void InvalidatePageImage()
	{
		this.RenderPage(false);
	}

	/// <summary>
	/// Redraws the whole page image. currentImage is reused while its pixel size still matches;
	/// then the page and every print object are drawn from the last Controls index to the first.
	/// With skipSelected the selected objects are left out and the control is not refreshed, which
	/// is how CaptureBackground builds its static layer. Drawing errors are shown in a dialog,
	/// while allocation errors only reach the console and leave currentImage null.
	/// </summary>
	public void RenderPage(bool skipSelected)
	{
		if (this.IsRefreshPaused)
		{
			return;
		}
		// Nothing renders until the page has a print document.
		if (this.page != null && this.page.GetPrintDocument() != null)
		{
			float dpi = this.page.DPI;
			Size size = this.GetPageImageSize(ref dpi, true);
			DpiScale scale = new DpiScale(dpi, dpi);
			if (this.currentImage != null && (this.currentImage.Width != size.Width || this.currentImage.Height != size.Height))
			{
				this.currentImage.Dispose();
				this.currentImage = null;
				GC.Collect();
			}
			if (this.currentImage == null)
			{
				try
				{
					Bitmap image = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppPArgb);
					image.SetResolution(scale.DpiX(), scale.DpiY());
					this.currentImage = image;
					this.ComputeFitRect();
					this.ResetView();
				}
				catch (Exception ex)
				{
					Console.Write(ex.Message);
					this.currentImage = null;
					return;
				}
			}
			try
			{
				Graphics graphics = Graphics.FromImage(this.currentImage);
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
				graphics.Clear(this.page.GetMarginColor());
				if (this.page.PageSetup.Margins.Left != this.page.RealLocation.X)
				{
					this.page.ResizeToPaper();
				}
				this.page.RenderObject(graphics, scale);
				for (int i = this.page.Controls.Count - 1; i >= 0; i--)
				{
					if (this.page.Controls[i] is TPrintObject printObject && (!skipSelected || !printObject.IsSelected))
					{
						printObject.RenderObject(graphics, scale);
					}
				}
			}
			catch (Exception ex)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
			finally
			{
				// Skipped when building the background layer, so the page without its selected
				// objects is never painted to the screen.
				if (!skipSelected)
				{
					this.Refresh();
				}
			}
		}
	}

	/// <summary>
	/// Renders the page without the selected objects and keeps that bitmap as backgroundImage. It
	/// then restores a clone of the previously current image, so the screen still shows the full
	/// page. The clone must be taken first because RenderPage draws into currentImage. OnMouseDown
	/// calls this when a move or resize starts.
	/// </summary>
	private void CaptureBackground()
	{
		System.Drawing.Image image = null;
		if (this.currentImage != null)
		{
			image = (System.Drawing.Image)this.currentImage.Clone();
		}
		try
		{
			if (this.backgroundImage != null)
			{
				this.backgroundImage.Dispose();
				this.backgroundImage = null;
				GC.Collect();
			}
			if (this.page == null)
			{
				return;
			}
			this.RenderPage(true);
			this.backgroundImage = this.currentImage;
		}
		finally
		{
			// Runs even when page is null, restoring the clone, or null if there was no image.
			this.currentImage = image;
		}
	}

	/// <summary>
	/// Per-move redraw: copies backgroundImage over currentImage, draws only the selected objects
	/// on top, then refreshes. CaptureBackground must have run first; without a background layer
	/// this does nothing.
	/// </summary>
	private void RedrawSelection()
	{
		if (this.IsRefreshPaused || this.backgroundImage == null || this.currentImage == null)
		{
			return;
		}
		if (this.page == null)
		{
			return;
		}
		DpiScale scale = new DpiScale(this.page.DPI, this.page.DPI);
		try
		{
			Graphics graphics = Graphics.FromImage(this.currentImage);
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
			graphics.DrawImageUnscaled(this.backgroundImage, 0, 0);
			for (int i = this.page.Controls.Count - 1; i >= 0; i--)
			{
				if (this.page.Controls[i] is TPrintObject printObject && printObject.IsSelected)
				{
					printObject.RenderObject(graphics, scale);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			this.Refresh();
		}
	}

	/// <summary>
	/// Pixel size of the page bitmap. Non-positive paper sides are reset by passing 10 for that
	/// side to ParseSize, landscape swaps the sides, and SI sizes are divided by 25.4. In screen
	/// mode dpi starts at 98; if both sides stay under 1920 pixels, the longer side becomes 1920,
	/// the other keeps the aspect, and dpi is recomputed. Example: portrait 8.5 x 11 gives 833 x
	/// 1078, so the height becomes 1920, the width 1920*8.5/11 = 1483.6, dpi 174.5 and the size
	/// 1483 x 1920. Print mode keeps the caller's dpi.
	/// </summary>
	private Size GetPageImageSize(ref float dpi, bool fitToScreen)
	{
		if (this.page.PageSetup.PaperSize.Height <= 0f)
		{
			this.page.PageSetup.ParseSize(this.page.PageSetup.PaperSize.Width + ",10");
		}
		if (this.page.PageSetup.PaperSize.Width <= 0f)
		{
			this.page.PageSetup.ParseSize("10," + this.page.PageSetup.PaperSize.Height);
		}
		float paperWidth;
		float paperHeight;
		if (this.page.PageSetup.IsLandscape)
		{
			paperWidth = this.page.PageSetup.PaperSize.Height;
			paperHeight = this.page.PageSetup.PaperSize.Width;
		}
		else
		{
			paperWidth = this.page.PageSetup.PaperSize.Width;
			paperHeight = this.page.PageSetup.PaperSize.Height;
		}
		if (this.page.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
		{
			paperWidth /= 25.4f;
			paperHeight /= 25.4f;
		}
		float pixelWidth;
		float pixelHeight;
		if (fitToScreen)
		{
			dpi = 98f;
			pixelWidth = dpi * paperWidth;
			pixelHeight = dpi * paperHeight;
			if (pixelWidth < 1920f && pixelHeight < 1920f)
			{
				if (paperWidth > paperHeight)
				{
					pixelWidth = 1920f;
					pixelHeight = pixelWidth * paperHeight / paperWidth;
				}
				else
				{
					pixelHeight = 1920f;
					pixelWidth = pixelHeight * paperWidth / paperHeight;
				}
				dpi = pixelWidth / paperWidth;
			}
			// Only screen mode publishes its dpi through TPrintObject.SetDpi; print mode leaves
			// that value as it was.
			TPrintObject.SetDpi(dpi);
		}
		else
		{
			pixelWidth = paperWidth * dpi;
			pixelHeight = paperHeight * dpi;
		}
		// The cast truncates, so 1483.6 becomes 1483.
		return new Size((int)pixelWidth, (int)pixelHeight);
	}

	/// <summary>
	/// Builds a separate bitmap for printing at the requested dpi, filled white and painted with
	/// the page's PaintObjects, without touching currentImage. On failure the user sees the error
	/// with the attempted size and null is returned; the wait cursor is reset either way. The
	/// caller owns the returned bitmap.
	/// </summary>
	internal System.Drawing.Image CreatePrintImage(float dpi)
	{
		// Size reported in the error text if sizing itself throws.
		Size size = new Size(8, 8);
		Bitmap bitmap = null;
		try
		{
			AppHelpers.ShowWaitCursor();
			size = this.GetPageImageSize(ref dpi, false);
			bitmap = new Bitmap(size.Width, size.Height);
			DpiScale scale = new DpiScale(dpi, dpi);
			bitmap.SetResolution(scale.DpiX(), scale.DpiY());
			Graphics graphics = Graphics.FromImage(bitmap);
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
			System.Drawing.Rectangle bounds = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
			graphics.FillRectangle(Brushes.White, bounds);
			this.page.PaintObjects(graphics, scale);
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithIcon(string.Format("Canvas->Get Print Image: " + ex.Message + "\r\n\r\nImage size: {0} X {1}", size.Width, size.Height), MessageBoxIcon.Hand);
			if (bitmap != null)
			{
				bitmap.Dispose();
				bitmap = null;
			}
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
		return bitmap;
	}

	/// <summary>
	/// Pair with ResumeRefresh. While paused, rendering and painting are skipped, and resuming
	/// re-renders once.
	/// </summary>
	public void SuspendRefresh()
	{
		this.refreshPaused = true;
	}

	public void ResumeRefresh()
	{
		this.refreshPaused = false;
		this.InvalidatePageImage();
	}

	/// <summary>
	/// Publishes the sorted sequence numbers of all markers on the page with a leading 0; markers 3
	/// and 1 give [0, 1, 3]. Duplicates are kept.
	/// </summary>
	public void UpdateSequenceNumbers()
	{
		List<int> list = new List<int>();
		list.Add(0);
		if (this.page != null)
		{
			for (int i = 0; i < this.page.Controls.Count; i++)
			{
				if (this.page.Controls[i] is SequenceMarker marker)
				{
					list.Add(marker.Sequence);
				}
			}
		}
		list.Sort();
		TPrintObject.seqNumbers = list.ToArray();
	}

	/// <summary>
	/// Asks each legend that includes the sequence to refresh, and sets IsLocked to true only if
	/// there is none. The result depends on the legends alone, not on the current IsLocked value.
	/// </summary>
	public void ToggleLocked()
	{
		if (this.IsRefreshPaused || this.page == null)
		{
			return;
		}
		bool found = false;
		for (int i = 0; i < this.page.Controls.Count; i++)
		{
			if (this.page.Controls[i] is MapLegend legend && legend.IncludeSequence)
			{
				found = true;
				legend.RequestRefresh();
			}
		}
		this.IsLocked = !found;
	}

	/// <summary>
	/// Same scan for legends that include the icon, which sets IsSuspended.
	/// </summary>
	public void ToggleSuspended()
	{
		if (this.IsRefreshPaused || this.page == null)
		{
			return;
		}
		bool found = false;
		for (int i = 0; i < this.page.Controls.Count; i++)
		{
			if (this.page.Controls[i] is MapLegend legend && legend.IncludeIcon)
			{
				found = true;
				legend.RequestRefresh();
			}
		}
		this.IsSuspended = !found;
	}

	/// <summary>
	/// Flags the double-click so the mouse up that follows skips its click-select. A middle
	/// double-click asks the host to refresh the canvas. In select mode with a selection, the host
	/// switches to pan mode and returnToSelectMode records that select mode should come back.
	/// </summary>
	protected override void OnMouseDoubleClick(MouseEventArgs e)
	{
		base.OnMouseDoubleClick(e);
		this.doubleClicked = true;
		if (this.Host == null)
		{
			return;
		}
		try
		{
			if (e.Button == MouseButtons.Middle)
			{
				this.Host.RefreshCanvas();
				return;
			}
			if (!this.Host.IsSelectModeChecked())
			{
				return;
			}
			if (this.page.GetSelectedObjects() != null && this.page.GetSelectedObjects().Count > 0)
			{
				this.returnToSelectMode = true;
				this.Host.SetPanMode();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Starts a gesture, after resetting the per-gesture state and all snap guides. In select mode
	/// it only picks the viewer mode: any of the five listed modifier combinations turns panning
	/// off, any other press pans. In edit mode a left press either starts or moves text editing, or
	/// records every object's location and size as the baseline for MoveSelection and
	/// ResizeActiveObject.
	/// </summary>
	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);
		this.isResizing = false;
		this.hasMoved = false;
		this.isRubberBandSelecting = false;
		this.activeObject = null;
		this.snapBottomObject = null;
		this.snapCenterXObject = null;
		this.snapLeftObject = null;
		this.snapCenterYObject = null;
		this.snapRightObject = null;
		this.snapTopObject = null;
		if (this.Host == null)
		{
			return;
		}
		// Ctrl alone in select mode marks a rubber band; OnMouseUp completes it if the pointer
		// moved more than 3 pixels on both axes.
		if (Control.ModifierKeys == Keys.Control && this.Host.IsSelectModeChecked())
		{
			this.isRubberBandSelecting = true;
		}
		this.mouseDownPoint = e.Location;
		// Focus is taken so that key events reach OnKeyDown and OnKeyPress.
		this.Focus();
		if (this.Host.IsSelectModeChecked())
		{
			bool hasModifier = false;
			if (Control.ModifierKeys == (Keys.Shift | Keys.Control))
			{
				hasModifier = true;
			}
			else if (Control.ModifierKeys == (Keys.Control | Keys.Alt))
			{
				hasModifier = true;
			}
			else if (Control.ModifierKeys == Keys.Control)
			{
				hasModifier = true;
			}
			else if (Control.ModifierKeys == Keys.Shift)
			{
				hasModifier = true;
			}
			else if (Control.ModifierKeys == Keys.Alt)
			{
				hasModifier = true;
			}
			if (hasModifier)
			{
				this.Mode = ImageViewer.ViewMode2.None;
			}
			else
			{
				this.Mode = ImageViewer.ViewMode2.Pan;
			}
			return;
		}
		if (!this.Host.IsEditModeChecked())
		{
			return;
		}
		// Panning is switched off in edit mode, so drags move or resize objects instead of the
		// view.
		if (this.Mode != ImageViewer.ViewMode2.None)
		{
			this.Mode = ImageViewer.ViewMode2.None;
		}
		if (e.Button == MouseButtons.Left)
		{
			// The I-beam test in TrySetTextCursor requires exactly one selected plain text box
			// under the pointer, which is why the first selected object can be cast to a text box.
			if (Cursor.Current == Cursors.IBeam && this.TrySetTextCursor(e.Location))
			{
				if (this.IsTextEditing)
				{
					this.PlaceCaretAt(e.Location);
				}
				else
				{
					this.activeObject = this.page.GetSelectedObjects()[0];
					TextBoxObject textBox = (TextBoxObject)this.activeObject;
					this.SetEditingTextBox(textBox);
					this.BeginTextEdit(e.Location);
				}
				// Anchors a possible drag selection at the caret's new position.
				this.selectionAnchor = this.editingTextBox.GetSelectionStart();
				return;
			}
			// Reset so the loop below rebuilds the union of the selected objects' bounds.
			this.selectionBounds = RectangleF.Empty;
			for (int i = 0; i < this.page.Controls.Count; i++)
			{
				if (!(this.page.Controls[i] is TPrintObject printObject))
				{
					continue;
				}
				// Every object, selected or not, stores its start state, so each mouse move is
				// computed from the press position and not from the previous move.
				printObject.MouseDwLocation = printObject.RealLocation;
				printObject.MouseDwSize = printObject.RealSize;
				// Only the first object whose selection area holds the pointer becomes active;
				// whether a handle was hit decides between resize and move.
				if (this.activeObject == null && printObject.IsPointInSelection(e.Location))
				{
					this.activeObject = printObject;
					this.isResizing = this.activeObject.HitTestResizeHandle(e.Location, out this.activeHandle);
					this.resizeOffset = printObject.GetResizeOffset(this.activeHandle, e.Location);
				}
				if (printObject.IsSelected)
				{
					RectangleF objectBounds = new RectangleF(printObject.RealLocation.X, printObject.RealLocation.Y, printObject.RealSize.Width, printObject.RealSize.Height);
					if (this.selectionBounds.IsEmpty)
					{
						this.selectionBounds = objectBounds;
					}
					else
					{
						// The union keeps growing: boxes (1,1,2,2) and (4,0,1,1) give (1,0,4,3).
						this.selectionBounds = RectangleF.Union(objectBounds, this.selectionBounds);
					}
				}
			}
			// A press that starts neither a move nor a resize ends text editing only when the
			// cursor is the default arrow. Starting a move or resize always ends it and caches the
			// background layer.
			if (!this.isMoving && !this.isResizing)
			{
				if (base.Cursor == Cursors.Default)
				{
					this.EndTextEdit();
				}
			}
			else
			{
				this.EndTextEdit();
				this.CaptureBackground();
			}
		}
	}

	/// <summary>
	/// Picks the first object in Controls order whose hit test contains the point, which is the
	/// topmost because rendering draws index 0 last. With no hit the page itself is selected. A hit
	/// also becomes activeObject.
	/// </summary>
	private void SelectObjectAt(System.Drawing.Point point)
	{
		TPrintObject found = null;
		for (int i = 0; i < this.page.Controls.Count; i++)
		{
			if (this.page.Controls[i] is TPrintObject printObject && printObject.HitTest(point))
			{
				found = printObject;
				if (this.activeObject != printObject)
				{
					this.activeObject = printObject;
				}
				break;
			}
		}
		if (found == null)
		{
			found = this.page;
		}
		this.Host.SelectObject(found);
	}

	/// <summary>
	/// Ctrl+Shift and Shift alone leave the move to the base viewer. Otherwise it updates, in this
	/// order, the rubber band, the placement preview, a text selection, a resize or a move. With no
	/// button held it updates the cursor and, under a default cursor, looks for the topmost object
	/// for hover. The finally block repaints only when the hover changes, so any move that finds no
	/// object clears it, Shift moves and drags included.
	/// </summary>
	protected override void OnMouseMove(MouseEventArgs e)
	{
		TPrintObject hovered = null;
		base.OnMouseMove(e);
		try
		{
			if (Control.ModifierKeys == (Keys.Shift | Keys.Control))
			{
				return;
			}
			if (Control.ModifierKeys == Keys.Shift)
			{
				return;
			}
			if (this.isRubberBandSelecting)
			{
				this.Refresh();
				return;
			}
			if (e.Button == MouseButtons.Left)
			{
				if (this.IsDragging)
				{
					this.isDrawingPreview = true;
					this.Invalidate();
					return;
				}
				if (Cursor.Current == Cursors.IBeam && this.IsTextEditing)
				{
					// A text selection is extended only while the pointer is inside the box's
					// handle bounds.
					if (this.editingTextBox != null && this.editingTextBox.GetHandleBounds().Contains(e.Location))
					{
						int index = this.GetCaretIndexAt(e.Location);
						this.editingTextBox.SetSelection(this.selectionAnchor, index);
					}
					return;
				}
				if (this.Host.IsEditModeChecked())
				{
					if (this.isResizing)
					{
						this.ResizeActiveObject(e);
						return;
					}
					if (this.isMoving)
					{
						this.MoveSelection(e);
						return;
					}
				}
			}
			else if (e.Button == MouseButtons.None && !this.IsDragging)
			{
				// The I-beam takes precedence; the resize or move cursor is computed only when it
				// does not apply.
				if (!this.TrySetTextCursor(e.Location))
				{
					this.UpdateCursor(e);
				}
				if (Cursor.Current == Cursors.Default)
				{
					for (int i = 0; i < this.page.Controls.Count; i++)
					{
						if (this.page.Controls[i] is TPrintObject printObject && printObject.HitTest(e.Location))
						{
							hovered = printObject;
							break;
						}
					}
				}
			}
		}
		finally
		{
			if (hovered != this.HoveredObject)
			{
				this.HoveredObject = hovered;
				this.Invalidate();
			}
		}
	}

	/// <summary>
	/// Moves all selected objects together once the pointer has left the press point by 3 pixels on
	/// either axis. activeObject's target is snapped, and its delta from the press location is
	/// applied to selectionBounds, which is clamped to the page. The clamped delta then moves each
	/// selected object from its own press location. Example: selectionBounds at X 0.5 and a delta
	/// of -0.8 give -0.3, clamped to 0, so every object moves by -0.5 and the X snaps are dropped.
	/// </summary>
	private void MoveSelection(MouseEventArgs e)
	{
		if (Math.Abs(e.Location.X - this.mouseDownPoint.X) < 3 && Math.Abs(e.Location.Y - this.mouseDownPoint.Y) < 3)
		{
			return;
		}
		if (this.activeObject == null)
		{
			return;
		}
		// The pointer minus the grab offset, still in screen pixels; SnapToObjects converts it to
		// page units.
		PointF target = new PointF((float)e.Location.X - this.resizeOffset.Width, (float)e.Location.Y - this.resizeOffset.Height);
		this.SnapToObjects(target, TResize.All, out var snapped);
		float dx = (float)Math.Round(snapped.X - this.activeObject.MouseDwLocation.X, 2);
		float dy = (float)Math.Round(snapped.Y - this.activeObject.MouseDwLocation.Y, 2);
		// activeObject also gets the unclamped delta through MoveByMouse; the loop below then sets
		// the final clamped location of every selected object.
		this.activeObject.MoveByMouse(dx, dy);
		snapped.X = this.selectionBounds.X + dx;
		snapped.Y = this.selectionBounds.Y + dy;
		float left = snapped.X;
		if (left < 0f)
		{
			left = 0f;
			this.snapLeftObject = null;
			this.snapCenterXObject = null;
			this.snapRightObject = null;
		}
		if (left + this.selectionBounds.Width > this.page.RealSize.Width)
		{
			left = this.page.RealSize.Width - this.selectionBounds.Width;
			this.snapLeftObject = null;
			this.snapCenterXObject = null;
			this.snapRightObject = null;
		}
		float top = snapped.Y;
		if (top < 0f)
		{
			top = 0f;
			this.snapTopObject = null;
			this.snapCenterYObject = null;
			this.snapBottomObject = null;
		}
		if (top + this.selectionBounds.Height > this.page.RealSize.Height)
		{
			top = this.page.RealSize.Height - this.selectionBounds.Height;
			this.snapTopObject = null;
			this.snapCenterYObject = null;
			this.snapBottomObject = null;
		}
		dx = left - this.selectionBounds.X;
		dy = top - this.selectionBounds.Y;
		for (int i = 0; i < this.page.Controls.Count; i++)
		{
			if (this.page.Controls[i] is TPrintObject printObject && printObject.IsSelected)
			{
				// Positions are rounded to two decimals.
				printObject.SetRealLoc = new FloatPoint((float)Math.Round(printObject.MouseDwLocation.X + dx, 2), (float)Math.Round(printObject.MouseDwLocation.Y + dy, 2));
				printObject.UpdateBounds();
			}
		}
		this.hasMoved = true;
		// Only the selected objects are redrawn over the cached layer; the property grid then
		// shows the new values and the page is marked changed.
		this.RedrawSelection();
		this.Host.propGrid.Refresh();
		this.page.MarkDirty();
	}

	/// <summary>
	/// Resizes activeObject from the handle grabbed at mouse down. The edge branches measure from
	/// the press location and size, so the opposite edge stays put. Each snaps the dragged edge,
	/// clamps it to the page, enforces a minimum of 2.7 (SI) or 0.1, and for KeepProportion objects
	/// rescales the other side from the press aspect ratio, shrinking both when one would leave the
	/// page. Lines keep a zero thickness. Start, End and AnchorPoint move arrow ends or a callout
	/// anchor to the pointer.
	/// </summary>
	private void ResizeActiveObject(MouseEventArgs e)
	{
		float minWidth;
		float minHeight;
		if (this.page.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
		{
			minWidth = 2.7f;
			minHeight = 2.7f;
		}
		else
		{
			minWidth = 0.1f;
			minHeight = 0.1f;
		}
		PointF target;
		FloatPoint snapped;
		float width;
		float height;
		float altWidth;
		float left;
		float top;
		switch (this.activeHandle)
		{
		case TResize.UpperLeft:
		{
			target = new PointF((float)e.Location.X - this.resizeOffset.Width, (float)e.Location.Y - this.resizeOffset.Height);
			// Proportional objects first push the target corner out along their screen aspect
			// ratio before snapping. Example: bounds 100 x 50 with right 300 and bottom 200, and a
			// target of (220, 170), give width 80 and height 30; 100*30/50 = 60 is less than 80,
			// so the height becomes 40 and the target (220, 160).
			if (this.activeObject != null && this.activeObject.KeepProportion)
			{
				width = (float)this.activeObject.AbsBounds.Right - target.X;
				height = (float)this.activeObject.AbsBounds.Bottom - target.Y;
				altWidth = (float)this.activeObject.AbsBounds.Width * height / (float)this.activeObject.AbsBounds.Height;
				if (altWidth < width)
				{
					height = (float)this.activeObject.AbsBounds.Height * width / (float)this.activeObject.AbsBounds.Width;
				}
				else
				{
					width = altWidth;
				}
				target = new PointF((float)this.activeObject.AbsBounds.Right - width, (float)this.activeObject.AbsBounds.Bottom - height);
			}
			this.SnapToObjects(target, this.activeHandle, out snapped);
			top = snapped.Y;
			if (top < 0f)
			{
				top = 0f;
				this.snapTopObject = null;
			}
			// The height grows as the top edge moves up: the press bottom minus the new top.
			height = this.activeObject.MouseDwLocation.Y + this.activeObject.MouseDwSize.Height - top;
			if (height < minHeight)
			{
				height = minHeight;
				this.snapTopObject = null;
			}
			left = snapped.X;
			if (left < 0f)
			{
				left = 0f;
				this.snapLeftObject = null;
			}
			width = this.activeObject.MouseDwLocation.X + this.activeObject.MouseDwSize.Width - left;
			if (width < minWidth)
			{
				width = minWidth;
				this.snapLeftObject = null;
			}
			// A snapped edge wins: with a left snap the height follows the width, with a top snap
			// the width follows the height, and otherwise the larger of the two requested sizes
			// decides.
			if (this.activeObject.KeepProportion)
			{
				if (this.snapLeftObject != null)
				{
					height = width * this.activeObject.MouseDwSize.Height / this.activeObject.MouseDwSize.Width;
					this.snapTopObject = null;
				}
				else if (this.snapTopObject != null)
				{
					width = this.activeObject.MouseDwSize.Width * height / this.activeObject.MouseDwSize.Height;
				}
				else
				{
					altWidth = this.activeObject.MouseDwSize.Width * height / this.activeObject.MouseDwSize.Height;
					if (altWidth < width)
					{
						height = width * this.activeObject.MouseDwSize.Height / this.activeObject.MouseDwSize.Width;
					}
					else
					{
						width = altWidth;
					}
				}
				// If the box still runs off the page, both sides shrink by the ratio and all
				// guides are dropped.
				if (width + this.activeObject.RealLocation.X > this.page.RealSize.Width)
				{
					width = this.page.RealSize.Width - this.activeObject.RealLocation.X;
					height = width * this.activeObject.MouseDwSize.Height / this.activeObject.MouseDwSize.Width;
					this.ClearSnapObjects();
				}
				if (height + this.activeObject.RealLocation.Y > this.page.RealSize.Height)
				{
					height = this.page.RealSize.Height - this.activeObject.RealLocation.Y;
					width = this.activeObject.MouseDwSize.Width * height / this.activeObject.MouseDwSize.Height;
					this.ClearSnapObjects();
				}
			}
			// The size is set first; the top-left is then recomputed from the fixed bottom-right
			// corner using the rounded size.
			this.activeObject.SetRealSize = new FloatSize((float)Math.Round(width, 2), (float)Math.Round(height, 2));
			top = this.activeObject.MouseDwLocation.Y + this.activeObject.MouseDwSize.Height - this.activeObject.RealSize.Height;
			left = this.activeObject.MouseDwLocation.X + this.activeObject.MouseDwSize.Width - this.activeObject.RealSize.Width;
			if (top < 0f)
			{
				top = 0f;
			}
			if (left < 0f)
			{
				left = 0f;
			}
			this.activeObject.SetRealLoc = new FloatPoint((float)Math.Round(left, 2), (float)Math.Round(top, 2));
			this.activeObject.UpdateBounds();
			break;
		}
		case TResize.Upper:
		{
			// Only the vertical pointer component is used, and for this handle SnapToObjects tries
			// only the top edge.
			target = new PointF(e.Location.X, (float)e.Location.Y - this.resizeOffset.Height);
			this.SnapToObjects(target, this.activeHandle, out snapped);
			if (snapped.Y < 0f)
			{
				snapped = new FloatPoint(snapped.X, 0f);
			}
			height = this.activeObject.MouseDwLocation.Y + this.activeObject.MouseDwSize.Height - snapped.Y;
			if (height < minHeight)
			{
				height = minHeight;
			}
			width = this.activeObject.RealSize.Width;
			if (this.activeObject.KeepProportion)
			{
				width = this.activeObject.MouseDwSize.Width * height / this.activeObject.MouseDwSize.Height;
				if (width + this.activeObject.RealLocation.X > this.page.RealSize.Width)
				{
					width = this.page.RealSize.Width - this.activeObject.RealLocation.X;
					height = width * this.activeObject.MouseDwSize.Height / this.activeObject.MouseDwSize.Width;
					this.ClearSnapObjects();
				}
			}
			// A vertical line keeps zero width whatever the proportion math produced.
			if (this.activeObject.ShapeType == TShape.VerticalLine)
			{
				width = 0f;
			}
			this.activeObject.SetRealSize = new FloatSize((float)Math.Round(width, 2), (float)Math.Round(height, 2));
			top = this.activeObject.MouseDwLocation.Y + this.activeObject.MouseDwSize.Height - this.activeObject.RealSize.Height;
			this.activeObject.SetRealLoc = new FloatPoint(this.activeObject.RealLocation.X, (float)Math.Round(top, 2));
			this.activeObject.UpdateBounds();
			break;
		}
		case TResize.UpperRight:
		{
			target = new PointF((float)e.Location.X - this.resizeOffset.Width, (float)e.Location.Y - this.resizeOffset.Height);
			if (this.activeObject != null && this.activeObject.KeepProportion)
			{
				width = target.X - (float)this.activeObject.AbsBounds.Left;
				if (width < 0f)
				{
					width = 0f;
				}
				height = (float)this.activeObject.AbsBounds.Bottom - target.Y;
				altWidth = (float)this.activeObject.AbsBounds.Width * height / (float)this.activeObject.AbsBounds.Height;
				if (altWidth < width)
				{
					height = (float)this.activeObject.AbsBounds.Height * width / (float)this.activeObject.AbsBounds.Width;
				}
				else
				{
					width = altWidth;
				}
				target = new PointF((float)this.activeObject.AbsBounds.Left + width, (float)this.activeObject.AbsBounds.Bottom - height);
			}
			this.SnapToObjects(target, this.activeHandle, out snapped);
			top = snapped.Y;
			if (top < 0f)
			{
				top = 0f;
				this.snapTopObject = null;
			}
			height = this.activeObject.MouseDwLocation.Y + this.activeObject.MouseDwSize.Height - top;
			if (height < minHeight)
			{
				height = minHeight;
				this.snapTopObject = null;
			}
			// For the right side snapped.X is the right edge in page units; the page width caps it
			// before the object's left is subtracted to give the width.
			width = snapped.X;
			if (width > this.page.RealSize.Width)
			{
				width = this.page.RealSize.Width;
			}
			width -= this.activeObject.RealLocation.X;
			if (width < minWidth)
			{
				width = minWidth;
				this.snapRightObject = null;
			}
			if (this.activeObject.KeepProportion)
			{
				if (this.snapRightObject != null)
				{
					height = width * this.activeObject.MouseDwSize.Height / this.activeObject.MouseDwSize.Width;
					this.snapTopObject = null;
				}
				else if (this.snapTopObject != null)
				{
					width = this.activeObject.MouseDwSize.Width * height / this.activeObject.MouseDwSize.Height;
				}
				else
				{
					altWidth = this.activeObject.MouseDwSize.Width * height / this.activeObject.MouseDwSize.Height;
					if (altWidth < width)
					{
						height = width * this.activeObject.MouseDwSize.Height / this.activeObject.MouseDwSize.Width;
					}
					else
					{
						width = altWidth;
					}
				}
				if (width + this.activeObject.RealLocation.X > this.page.RealSize.Width)
				{
					width = this.page.RealSize.Width - this.activeObject.RealLocation.X;
					height = width * this.activeObject.MouseDwSize.Height / this.activeObject.MouseDwSize.Width;
					this.ClearSnapObjects();
				}
				if (height + this.activeObject.RealLocation.Y > this.page.RealSize.Height)
				{
					height = this.page.RealSize.Height - this.activeObject.RealLocation.Y;
					width = this.activeObject.MouseDwSize.Width * height / this.activeObject.MouseDwSize.Height;
					this.ClearSnapObjects();
				}
			}
			this.activeObject.SetRealSize = new FloatSize((float)Math.Round(width, 2), (float)Math.Round(height, 2));
			top = this.activeObject.MouseDwLocation.Y + this.activeObject.MouseDwSize.Height - this.activeObject.RealSize.Height;
			if (top < 0f)
			{
				top = 0f;
			}
			this.activeObject.SetRealLoc = new FloatPoint(this.activeObject.RealLocation.X, (float)Math.Round(top, 2));
			this.activeObject.UpdateBounds();
			break;
		}
		case TResize.Right:
		{
			// Only the horizontal pointer component is used; with KeepProportion the height
			// follows the width from the press aspect ratio.
			target = new PointF((float)e.Location.X - this.resizeOffset.Width, e.Location.Y);
			this.SnapToObjects(target, this.activeHandle, out snapped);
			width = snapped.X;
			if (width > this.page.RealSize.Width)
			{
				width = this.page.RealSize.Width;
			}
			width -= this.activeObject.RealLocation.X;
			if (width < minWidth)
			{
				width = minWidth;
			}
			height = this.activeObject.RealSize.Height;
			if (this.activeObject.KeepProportion)
			{
				height = width * this.activeObject.MouseDwSize.Height / this.activeObject.MouseDwSize.Width;
				if (height + this.activeObject.RealLocation.Y > this.page.RealSize.Height)
				{
					height = this.page.RealSize.Height - this.activeObject.RealLocation.Y;
					width = this.activeObject.MouseDwSize.Width * height / this.activeObject.MouseDwSize.Height;
					this.ClearSnapObjects();
				}
			}
			if (this.activeObject.ShapeType == TShape.HorizontalLine)
			{
				height = 0f;
			}
			this.activeObject.SetRealSize = new FloatSize((float)Math.Round(width, 2), (float)Math.Round(height, 2));
			this.activeObject.UpdateBounds();
			break;
		}
		case TResize.LowerRight:
		{
			target = new PointF((float)e.Location.X - this.resizeOffset.Width, (float)e.Location.Y - this.resizeOffset.Height);
			if (this.activeObject != null && this.activeObject.KeepProportion)
			{
				width = target.X - (float)this.activeObject.AbsBounds.Left;
				if (width < 0f)
				{
					width = 0f;
				}
				height = target.Y - (float)this.activeObject.AbsBounds.Top;
				altWidth = (float)this.activeObject.AbsBounds.Width * height / (float)this.activeObject.AbsBounds.Height;
				if (altWidth < width)
				{
					height = (float)this.activeObject.AbsBounds.Height * width / (float)this.activeObject.AbsBounds.Width;
				}
				else
				{
					width = altWidth;
				}
				target = new PointF((float)this.activeObject.AbsBounds.Left + width, (float)this.activeObject.AbsBounds.Top + height);
			}
			this.SnapToObjects(target, this.activeHandle, out snapped);
			width = snapped.X;
			if (width > this.page.RealSize.Width)
			{
				width = this.page.RealSize.Width;
			}
			width -= this.activeObject.RealLocation.X;
			if (width < minWidth)
			{
				width = minWidth;
				this.snapRightObject = null;
			}
			// snapped.Y is the bottom edge here; the page height caps it and subtracting the top
			// gives the height.
			height = snapped.Y;
			if (height > this.page.RealSize.Height)
			{
				height = this.page.RealSize.Height;
			}
			height -= this.activeObject.RealLocation.Y;
			if (height < minHeight)
			{
				height = minHeight;
				this.snapBottomObject = null;
			}
			if (this.activeObject.KeepProportion)
			{
				if (this.snapRightObject != null)
				{
					height = width * this.activeObject.MouseDwSize.Height / this.activeObject.MouseDwSize.Width;
					this.snapBottomObject = null;
				}
				else if (this.snapBottomObject != null)
				{
					width = this.activeObject.MouseDwSize.Width * height / this.activeObject.MouseDwSize.Height;
				}
				else
				{
					altWidth = this.activeObject.MouseDwSize.Width * height / this.activeObject.MouseDwSize.Height;
					if (altWidth < width)
					{
						height = width * this.activeObject.MouseDwSize.Height / this.activeObject.MouseDwSize.Width;
					}
					else
					{
						width = altWidth;
					}
				}
				if (width + this.activeObject.RealLocation.X > this.page.RealSize.Width)
				{
					width = this.page.RealSize.Width - this.activeObject.RealLocation.X;
					height = width * this.activeObject.MouseDwSize.Height / this.activeObject.MouseDwSize.Width;
					this.ClearSnapObjects();
				}
				if (height + this.activeObject.RealLocation.Y > this.page.RealSize.Height)
				{
					height = this.page.RealSize.Height - this.activeObject.RealLocation.Y;
					width = this.activeObject.MouseDwSize.Width * height / this.activeObject.MouseDwSize.Height;
					this.ClearSnapObjects();
				}
			}
			this.activeObject.SetRealSize = new FloatSize((float)Math.Round(width, 2), (float)Math.Round(height, 2));
			this.activeObject.UpdateBounds();
			break;
		}
		case TResize.Lower:
		{
			// Only the vertical pointer component is used; the top stays where it is.
			target = new PointF(e.Location.X, (float)e.Location.Y - this.resizeOffset.Height);
			this.SnapToObjects(target, this.activeHandle, out snapped);
			height = snapped.Y;
			if (height > this.page.RealSize.Height)
			{
				height = this.page.RealSize.Height;
			}
			height -= this.activeObject.RealLocation.Y;
			if (height < minHeight)
			{
				height = minHeight;
			}
			width = this.activeObject.RealSize.Width;
			if (this.activeObject.KeepProportion)
			{
				width = this.activeObject.MouseDwSize.Width * height / this.activeObject.MouseDwSize.Height;
				if (width + this.activeObject.RealLocation.X > this.page.RealSize.Width)
				{
					width = this.page.RealSize.Width - this.activeObject.RealLocation.X;
					height = width * this.activeObject.MouseDwSize.Height / this.activeObject.MouseDwSize.Width;
					this.ClearSnapObjects();
				}
			}
			if (this.activeObject.ShapeType == TShape.VerticalLine)
			{
				width = 0f;
			}
			this.activeObject.SetRealSize = new FloatSize((float)Math.Round(width, 2), (float)Math.Round(height, 2));
			this.activeObject.UpdateBounds();
			break;
		}
		case TResize.LowerLeft:
		{
			target = new PointF((float)e.Location.X - this.resizeOffset.Width, (float)e.Location.Y - this.resizeOffset.Height);
			if (this.activeObject != null && this.activeObject.KeepProportion)
			{
				width = (float)this.activeObject.AbsBounds.Right - target.X;
				if (width < 0f)
				{
					width = 0f;
				}
				height = target.Y - (float)this.activeObject.AbsBounds.Top;
				altWidth = (float)this.activeObject.AbsBounds.Width * height / (float)this.activeObject.AbsBounds.Height;
				if (altWidth < width)
				{
					height = (float)this.activeObject.AbsBounds.Height * width / (float)this.activeObject.AbsBounds.Width;
				}
				else
				{
					width = altWidth;
				}
				target = new PointF((float)this.activeObject.AbsBounds.Right - width, (float)this.activeObject.AbsBounds.Top + height);
			}
			this.SnapToObjects(target, this.activeHandle, out snapped);
			left = snapped.X;
			if (left < 0f)
			{
				left = 0f;
				this.snapLeftObject = null;
			}
			width = this.activeObject.MouseDwLocation.X + this.activeObject.MouseDwSize.Width - left;
			if (width < minWidth)
			{
				width = minWidth;
				this.snapLeftObject = null;
			}
			height = snapped.Y;
			if (height > this.page.RealSize.Height)
			{
				height = this.page.RealSize.Height;
			}
			height -= this.activeObject.RealLocation.Y;
			if (height < minHeight)
			{
				height = minHeight;
				this.snapBottomObject = null;
			}
			if (this.activeObject.KeepProportion)
			{
				if (this.snapLeftObject != null)
				{
					height = width * this.activeObject.MouseDwSize.Height / this.activeObject.MouseDwSize.Width;
					this.snapBottomObject = null;
				}
				else if (this.snapBottomObject != null)
				{
					width = this.activeObject.MouseDwSize.Width * height / this.activeObject.MouseDwSize.Height;
				}
				else
				{
					altWidth = this.activeObject.MouseDwSize.Width * height / this.activeObject.MouseDwSize.Height;
					if (altWidth < width)
					{
						height = width * this.activeObject.MouseDwSize.Height / this.activeObject.MouseDwSize.Width;
					}
					else
					{
						width = altWidth;
					}
				}
				if (width + this.activeObject.RealLocation.X > this.page.RealSize.Width)
				{
					width = this.page.RealSize.Width - this.activeObject.RealLocation.X;
					height = width * this.activeObject.MouseDwSize.Height / this.activeObject.MouseDwSize.Width;
					this.ClearSnapObjects();
				}
				if (height + this.activeObject.RealLocation.Y > this.page.RealSize.Height)
				{
					height = this.page.RealSize.Height - this.activeObject.RealLocation.Y;
					width = this.activeObject.MouseDwSize.Width * height / this.activeObject.MouseDwSize.Height;
					this.ClearSnapObjects();
				}
			}
			this.activeObject.SetRealSize = new FloatSize((float)Math.Round(width, 2), (float)Math.Round(height, 2));
			left = this.activeObject.MouseDwLocation.X + this.activeObject.MouseDwSize.Width - this.activeObject.RealSize.Width;
			this.activeObject.SetRealLoc = new FloatPoint((float)Math.Round(left, 2), this.activeObject.RealLocation.Y);
			this.activeObject.UpdateBounds();
			break;
		}
		case TResize.Left:
		{
			// Only the horizontal pointer component is used; the right edge from the press stays
			// fixed.
			target = new PointF((float)e.Location.X - this.resizeOffset.Width, e.Location.Y);
			this.SnapToObjects(target, this.activeHandle, out snapped);
			left = snapped.X;
			if (left < 0f)
			{
				left = 0f;
			}
			width = this.activeObject.MouseDwLocation.X + this.activeObject.MouseDwSize.Width - left;
			if (width < minWidth)
			{
				width = minWidth;
			}
			height = this.activeObject.RealSize.Height;
			if (this.activeObject.KeepProportion)
			{
				height = width * this.activeObject.MouseDwSize.Height / this.activeObject.MouseDwSize.Width;
				if (height + this.activeObject.RealLocation.Y > this.page.RealSize.Height)
				{
					height = this.page.RealSize.Height - this.activeObject.RealLocation.Y;
					width = this.activeObject.MouseDwSize.Width * height / this.activeObject.MouseDwSize.Height;
					this.ClearSnapObjects();
				}
			}
			if (this.activeObject.ShapeType == TShape.HorizontalLine)
			{
				height = 0f;
			}
			this.activeObject.SetRealSize = new FloatSize((float)Math.Round(width, 2), (float)Math.Round(height, 2));
			left = this.activeObject.MouseDwLocation.X + this.activeObject.MouseDwSize.Width - this.activeObject.RealSize.Width;
			this.activeObject.SetRealLoc = new FloatPoint((float)Math.Round(left, 2), this.activeObject.RealLocation.Y);
			this.activeObject.UpdateBounds();
			break;
		}
		// Arrow ends and callout anchors are neither snapped nor clamped; they follow the pointer
		// directly.
		case TResize.Start:
		{
			if (this.activeObject is TArrow arrow)
			{
				arrow.Start = this.page.ScreenToLocation(e.Location);
			}
			break;
		}
		case TResize.End:
		{
			if (this.activeObject is TArrow arrow)
			{
				arrow.End = this.page.ScreenToLocation(e.Location);
			}
			break;
		}
		case TResize.AnchorPoint:
		{
			if (this.activeObject is CalloutShape callout)
			{
				callout.SetAnchorPoint(this.page.ScreenToLocation(e.Location));
			}
			break;
		}
		}
		this.RedrawSelection();
		this.Host.propGrid.Refresh();
		this.page.MarkDirty();
	}

	/// <summary>
	/// Shows the I-beam and returns true only when exactly one object is selected, the host is in
	/// edit mode, and that object is a text box that is not a sequence marker, holds no HTML tags
	/// and has the point inside its handle bounds.
	/// </summary>
	private bool TrySetTextCursor(System.Drawing.Point point)
	{
		if (this.page.GetSelectedObjects().Count == 1 && this.Host.IsEditModeChecked() && this.page.GetSelectedObjects()[0] is TextBoxObject textBox && !(textBox is SequenceMarker) && !AppHelpers.ContainsHtmlTag(textBox.Text2) && textBox.GetHandleBounds().Contains(point))
		{
			Cursor.Current = Cursors.IBeam;
			this.Cursor = Cursors.IBeam;
			return true;
		}
		return false;
	}

	/// <summary>
	/// While a new object is being placed, an I-beam left over from text editing is swapped back to
	/// the checked tool's cursor. In edit mode the first object whose selection area holds the
	/// pointer chooses the cursor. A move cursor also sets isMoving, unless an unselected object
	/// earlier in Controls, and so drawn above, covers the point; a text box with a transparent
	/// background blocks only inside its handle bounds.
	/// </summary>
	private void UpdateCursor(MouseEventArgs e)
	{
		if (this.IsDragging)
		{
			if (Cursor.Current == Cursors.IBeam)
			{
				NCommand command = this.Host.GetCheckedCommand();
				if (command != null)
				{
					this.Host.SetCanvasCursor((Cursor)command.Properties.Tag);
				}
			}
			return;
		}
		if (!this.Host.IsEditModeChecked())
		{
			return;
		}
		bool found = false;
		Cursor cursor = Cursors.Default;
		TPrintObject hitObject = null;
		for (int i = 0; i < this.page.Controls.Count; i++)
		{
			if (!(this.page.Controls[i] is TPrintObject printObject) || !printObject.IsPointInSelection(e.Location))
			{
				continue;
			}
			cursor = printObject.GetCursor(e.Location);
			found = true;
			hitObject = printObject;
			break;
		}
		if (cursor == Cursors.SizeAll)
		{
			this.isMoving = true;
			int index = 0;
			while (index < this.page.Controls.Count)
			{
				if (!(this.page.Controls[index] is TPrintObject other))
				{
					index++;
					continue;
				}
				if (other == hitObject)
				{
					break;
				}
				if (!other.IsSelected && other.AbsBounds.Contains(e.Location))
				{
					TextBoxObject textBox = other as TextBoxObject;
					if (textBox == null || textBox.BGColor.A != 0 || textBox.GetHandleBounds().Contains(e.Location))
					{
						found = false;
						this.isMoving = false;
						break;
					}
				}
				index++;
			}
		}
		if (!found)
		{
			cursor = Cursors.Default;
		}
		Cursor.Current = cursor;
		this.Cursor = cursor;
	}

	/// <summary>
	/// Drops every guide. The edge fields keep their old values but are read only when their object
	/// is set.
	/// </summary>
	private void ClearSnapObjects()
	{
		this.snapBottomObject = null;
		this.snapCenterXObject = null;
		this.snapLeftObject = null;
		this.snapCenterYObject = null;
		this.snapRightObject = null;
		this.snapTopObject = null;
	}

	/// <summary>
	/// Converts a screen target to page units and pulls it onto nearby edges of unselected objects.
	/// The tolerance is the page-unit width of 10 screen pixels, so the snap distance on screen is
	/// the same at any zoom. The passes run in order: left, top, right (only without a left snap),
	/// bottom (only without a top snap), then the centres for whole moves. Each axis keeps its best
	/// distance across passes, so a later match replaces an earlier one only if it is closer. Alt
	/// alone disables snapping.
	/// </summary>
	private void SnapToObjects(PointF location, TResize handle, out FloatPoint snapped)
	{
		// Example: if 10 pixels span 0.12 page units, edges within 0.12 of the target can capture
		// it.
		PointF offsetPoint = new PointF(location.X + 10f, location.Y + 10f);
		snapped = this.page.ScreenToLocation(new System.Drawing.Point((int)offsetPoint.X, (int)offsetPoint.Y));
		float tolerance = snapped.X;
		snapped = this.page.ScreenToLocation(new System.Drawing.Point((int)location.X, (int)location.Y));
		tolerance -= snapped.X;
		// With no active object the converted point is returned unsnapped and the guides keep
		// their old values.
		if (this.activeObject == null)
		{
			return;
		}
		float width = this.activeObject.RealSize.Width;
		float height = this.activeObject.RealSize.Height;
		if (Control.ModifierKeys == Keys.Alt)
		{
			this.ClearSnapObjects();
			return;
		}
		this.snapLeftObject = null;
		float refX = snapped.X;
		float bestX = 200f;
		TPrintObject candidate = null;
		TResize candidateEdge = TResize.Left;
		// Left-edge snapping applies to moves and to the None, Left and LowerLeft handles. Both
		// edges of each other object are candidates, so an edge can align with a neighbour's
		// matching edge or meet its opposite one.
		if (handle == TResize.All || handle == TResize.None || handle == TResize.LowerLeft || handle == TResize.Left)
		{
			for (int i = 0; i < this.page.Controls.Count; i++)
			{
				if (!(this.page.Controls[i] is TPrintObject other) || other.IsSelected)
				{
					continue;
				}
				float edgeX = other.RealLocation.X;
				float distance;
				if (edgeX > refX)
				{
					distance = edgeX - refX;
				}
				else
				{
					distance = refX - edgeX;
				}
				if (distance < tolerance && distance < bestX)
				{
					bestX = distance;
					candidate = other;
					candidateEdge = TResize.Left;
				}
				edgeX = other.RealLocation.X + other.RealSize.Width;
				if (edgeX > refX)
				{
					distance = edgeX - refX;
				}
				else
				{
					distance = refX - edgeX;
				}
				if (distance < tolerance && distance < bestX)
				{
					bestX = distance;
					candidate = other;
					candidateEdge = TResize.Right;
				}
			}
			if (candidate != null)
			{
				this.snapLeftObject = candidate;
				this.snapLeftEdge = candidateEdge;
				if (this.snapLeftEdge == TResize.Left)
				{
					snapped.X = this.snapLeftObject.RealLocation.X;
				}
				else
				{
					snapped.X = this.snapLeftObject.RealLocation.X + this.snapLeftObject.RealSize.Width;
				}
			}
		}
		this.snapTopObject = null;
		float refY = snapped.Y;
		float bestY = 200f;
		candidate = null;
		// Top-edge snapping applies to moves and to the None, Upper and UpperRight handles.
		if (handle == TResize.All || handle == TResize.Upper || handle == TResize.None || handle == TResize.UpperRight)
		{
			for (int j = 0; j < this.page.Controls.Count; j++)
			{
				if (!(this.page.Controls[j] is TPrintObject other) || other.IsSelected)
				{
					continue;
				}
				float edgeY = other.RealLocation.Y;
				float distance;
				if (edgeY > refY)
				{
					distance = edgeY - refY;
				}
				else
				{
					distance = refY - edgeY;
				}
				if (distance < tolerance && distance < bestY)
				{
					bestY = distance;
					candidate = other;
					candidateEdge = TResize.Upper;
				}
				edgeY = other.RealLocation.Y + other.RealSize.Height;
				if (edgeY > refY)
				{
					distance = edgeY - refY;
				}
				else
				{
					distance = refY - edgeY;
				}
				if (distance < tolerance && distance < bestY)
				{
					bestY = distance;
					candidate = other;
					candidateEdge = TResize.Lower;
				}
			}
			if (candidate != null)
			{
				this.snapTopObject = candidate;
				this.snapTopEdge = candidateEdge;
				if (this.snapTopEdge == TResize.Upper)
				{
					snapped.Y = this.snapTopObject.RealLocation.Y;
				}
				else
				{
					snapped.Y = this.snapTopObject.RealLocation.Y + this.snapTopObject.RealSize.Height;
				}
			}
		}
		this.snapRightObject = null;
		// For a move the right edge is the target X plus the object's width; for a right-side
		// handle snapped.X is already the right edge.
		if (this.snapLeftObject == null && (handle == TResize.All || handle == TResize.LowerRight || handle == TResize.Right || handle == TResize.UpperRight))
		{
			if (handle == TResize.All)
			{
				refX = snapped.X + width;
			}
			else
			{
				refX = snapped.X;
			}
			candidate = null;
			for (int k = 0; k < this.page.Controls.Count; k++)
			{
				if (!(this.page.Controls[k] is TPrintObject other) || other.IsSelected)
				{
					continue;
				}
				float edgeX = other.RealLocation.X;
				float distance;
				if (edgeX > refX)
				{
					distance = edgeX - refX;
				}
				else
				{
					distance = refX - edgeX;
				}
				if (distance < tolerance && distance < bestX)
				{
					bestX = distance;
					candidate = other;
					candidateEdge = TResize.Left;
				}
				edgeX = other.RealLocation.X + other.RealSize.Width;
				if (edgeX > refX)
				{
					distance = edgeX - refX;
				}
				else
				{
					distance = refX - edgeX;
				}
				if (distance < tolerance && distance < bestX)
				{
					bestX = distance;
					candidate = other;
					candidateEdge = TResize.Right;
				}
			}
			if (candidate != null)
			{
				this.snapLeftObject = null;
				this.snapRightObject = candidate;
				this.snapRightEdge = candidateEdge;
				if (handle == TResize.All)
				{
					// On a move the snapped right edge is turned back into a left position by
					// subtracting the width.
					if (this.snapRightEdge == TResize.Left)
					{
						snapped.X = this.snapRightObject.RealLocation.X - width;
					}
					else
					{
						snapped.X = this.snapRightObject.RealLocation.X + this.snapRightObject.RealSize.Width - width;
					}
				}
				else if (this.snapRightEdge == TResize.Left)
				{
					snapped.X = this.snapRightObject.RealLocation.X;
				}
				else
				{
					snapped.X = this.snapRightObject.RealLocation.X + this.snapRightObject.RealSize.Width;
				}
			}
		}
		this.snapBottomObject = null;
		if (this.snapTopObject == null && (handle == TResize.All || handle == TResize.Lower || handle == TResize.LowerLeft || handle == TResize.LowerRight))
		{
			if (handle == TResize.All)
			{
				refY = snapped.Y + height;
			}
			else
			{
				refY = snapped.Y;
			}
			candidate = null;
			for (int l = 0; l < this.page.Controls.Count; l++)
			{
				if (!(this.page.Controls[l] is TPrintObject other) || other.IsSelected)
				{
					continue;
				}
				float edgeY = other.RealLocation.Y;
				float distance;
				if (edgeY > refY)
				{
					distance = edgeY - refY;
				}
				else
				{
					distance = refY - edgeY;
				}
				if (distance < tolerance && distance < bestY)
				{
					bestY = distance;
					candidate = other;
					candidateEdge = TResize.Upper;
				}
				edgeY = other.RealLocation.Y + other.RealSize.Height;
				if (edgeY > refY)
				{
					distance = edgeY - refY;
				}
				else
				{
					distance = refY - edgeY;
				}
				if (distance < tolerance && distance < bestY)
				{
					bestY = distance;
					candidate = other;
					candidateEdge = TResize.Lower;
				}
			}
			if (candidate != null)
			{
				this.snapTopObject = null;
				this.snapBottomObject = candidate;
				this.snapBottomEdge = candidateEdge;
				if (handle == TResize.All)
				{
					if (this.snapBottomEdge == TResize.Upper)
					{
						snapped.Y = this.snapBottomObject.RealLocation.Y - height;
					}
					else
					{
						snapped.Y = this.snapBottomObject.RealLocation.Y + this.snapBottomObject.RealSize.Height - height;
					}
				}
				else if (this.snapBottomEdge == TResize.Upper)
				{
					snapped.Y = this.snapBottomObject.RealLocation.Y;
				}
				else
				{
					snapped.Y = this.snapBottomObject.RealLocation.Y + this.snapBottomObject.RealSize.Height;
				}
			}
		}
		this.snapCenterXObject = null;
		// Centre snapping applies only to whole moves and, if it is closer, replaces the left or
		// right match.
		if (handle == TResize.All)
		{
			refX = snapped.X + width / 2f;
			candidate = null;
			for (int m = 0; m < this.page.Controls.Count; m++)
			{
				if (!(this.page.Controls[m] is TPrintObject other) || other.IsSelected)
				{
					continue;
				}
				float centerX = other.RealLocation.X + other.RealSize.Width / 2f;
				float distance;
				if (centerX > refX)
				{
					distance = centerX - refX;
				}
				else
				{
					distance = refX - centerX;
				}
				if (distance < tolerance && distance < bestX)
				{
					bestX = distance;
					candidate = other;
				}
			}
			if (candidate != null)
			{
				this.snapRightObject = null;
				this.snapLeftObject = null;
				this.snapCenterXObject = candidate;
				snapped.X = this.snapCenterXObject.RealLocation.X + this.snapCenterXObject.RealSize.Width / 2f - width / 2f;
			}
		}
		this.snapCenterYObject = null;
		if (handle != TResize.All)
		{
			return;
		}
		refY = snapped.Y + height / 2f;
		candidate = null;
		for (int n = 0; n < this.page.Controls.Count; n++)
		{
			if (this.page.Controls[n] is TPrintObject other && !other.IsSelected)
			{
				float centerY = other.RealLocation.Y + other.RealSize.Height / 2f;
				float distance;
				if (centerY > refY)
				{
					distance = centerY - refY;
				}
				else
				{
					distance = refY - centerY;
				}
				if (distance < tolerance && distance < bestY)
				{
					bestY = distance;
					candidate = other;
				}
			}
		}
		if (candidate != null)
		{
			this.snapBottomObject = null;
			this.snapTopObject = null;
			this.snapCenterYObject = candidate;
			snapped.Y = this.snapCenterYObject.RealLocation.Y + this.snapCenterYObject.RealSize.Height / 2f - height / 2f;
		}
	}

	/// <summary>
	/// Only an exact type match counts; a subclass of the given type does not.
	/// </summary>
	private bool ContainsObjectOfType(Type type)
	{
		bool result = false;
		if (this.page != null && this.page.Controls != null)
		{
			System.Collections.IEnumerator enumerator = this.page.Controls.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					if (((Control)enumerator.Current).GetType() == type)
					{
						result = true;
						break;
					}
				}
			}
			finally
			{
				if (enumerator is IDisposable disposable)
				{
					disposable.Dispose();
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Ends a gesture. Non-left buttons, a missing page or host, and Shift or Ctrl+Shift releases
	/// return at once. In select mode the release completes a pan-click, a rubber band or a plain
	/// click; while placing, it adds the new object; in edit mode it settles the active object and
	/// may return to select mode. Dependent objects with pending work are then refreshed, and the
	/// page is re-rendered once if anything changed. Past the checks, the finally block clears
	/// isMoving and doubleClicked and repaints.
	/// </summary>
	protected override void OnMouseUp(MouseEventArgs e)
	{
		this.isDrawingPreview = false;
		base.OnMouseUp(e);
		if (e.Button != MouseButtons.Left)
		{
			return;
		}
		if (this.page == null || this.Host == null)
		{
			return;
		}
		if (Control.ModifierKeys == (Keys.Shift | Keys.Control))
		{
			return;
		}
		if (Control.ModifierKeys == Keys.Shift)
		{
			return;
		}
		bool needsRefresh = false;
		try
		{
			if (this.Host.IsSelectModeChecked())
			{
				if (this.Mode == ImageViewer.ViewMode2.Pan)
				{
					this.Mode = ImageViewer.ViewMode2.None;
					// A pan-mode press that moved less than 3 pixels on both axes counts as a
					// click and selects the object under it.
					if (Math.Abs(e.X - this.mouseDownPoint.X) < 3 && Math.Abs(e.Y - this.mouseDownPoint.Y) < 3)
					{
						this.SelectObjectAt(e.Location);
					}
				}
				else if (this.isRubberBandSelecting && Math.Abs(e.X - this.mouseDownPoint.X) > 3 && Math.Abs(e.Y - this.mouseDownPoint.Y) > 3)
				{
					this.isRubberBandSelecting = false;
					// Every object whose screen bounds merely intersect the band is added to the
					// selection; nothing already selected is cleared.
					System.Drawing.Rectangle selectionRect = TPrintObject.GetRectangleFromPoints(this.mouseDownPoint, e.Location);
					if (selectionRect.Width > 0 && selectionRect.Height > 0)
					{
						for (int i = 0; i < this.page.Controls.Count; i++)
						{
							if (this.page.Controls[i] is TPrintObject printObject && printObject.AbsBounds.IntersectsWith(selectionRect))
							{
								printObject.IsSelected = true;
							}
						}
						this.page.GetSelectedOrSelf();
						this.Host.RefreshSelection();
					}
				}
				else if (!this.doubleClicked)
				{
					this.SelectObjectAt(e.Location);
				}
			}
			else if (this.IsDragging && base.Cursor.Tag is TPrintObject)
			{
				this.AddNewObject(e);
			}
			else if (this.Host.IsEditModeChecked() && !this.doubleClicked)
			{
				// Decides whether this click ends the mode entered by a double-click. A click on
				// the active object itself keeps the mode, and a click on a different hovered
				// object selects that object.
				TPrintObject previousObject = this.activeObject;
				bool restoreSelectMode = this.returnToSelectMode;
				if (this.activeObject == null)
				{
					this.SelectObjectAt(e.Location);
				}
				else if (this.activeObject.HitTest(e.Location))
				{
					if (this.HoveredObject != null && this.HoveredObject.HitTest(e.Location))
					{
						if (this.HoveredObject == this.activeObject)
						{
							restoreSelectMode = false;
						}
						else
						{
							previousObject = null;
							this.SelectObjectAt(e.Location);
						}
					}
					else
					{
						restoreSelectMode = false;
					}
				}
				// Select mode returns only when this click made another object active, and not
				// when that object is the text box being edited.
				if (restoreSelectMode && previousObject != this.activeObject)
				{
					if (this.IsTextEditing && this.activeObject == this.editingTextBox)
					{
						previousObject = this.activeObject;
						restoreSelectMode = false;
					}
					if (restoreSelectMode)
					{
						if (this.IsTextEditing)
						{
							this.EndTextEdit();
						}
						this.returnToSelectMode = false;
						this.Host.SetSelectMode();
					}
				}
			}
			if (this.activeObject != null)
			{
				if (this.activeObject is TScale)
				{
					// A scale bar whose location differs from its press location reattaches to a
					// map frame.
					if (this.activeObject.Location.X != this.activeObject.MouseDwLocation.X || this.activeObject.Location.Y != this.activeObject.MouseDwLocation.Y)
					{
						((TScale)this.activeObject).AttachToMapFrame();
					}
				}
				else if (this.activeObject is GraphObject && this.isResizing)
				{
					((GraphObject)this.activeObject).RefreshGraph();
					needsRefresh = true;
				}
				if (this.hasMoved || this.isResizing)
				{
					needsRefresh = true;
				}
			}
			// Each dependent type is checked for its own pending-work flag; any work done forces
			// one InvalidatePageImage at the end.
			for (int j = 0; j < this.page.Controls.Count; j++)
			{
				if (this.page.Controls[j] is PrintableMap map)
				{
					if (map.GetSkipRefresh())
					{
						map.RequestRedraw(true);
						needsRefresh = true;
					}
					continue;
				}
				if (this.page.Controls[j] is TScale scale)
				{
					if (scale.NeedRefresh)
					{
						scale.UpdateScaleBitmap();
						needsRefresh = true;
					}
					continue;
				}
				if (this.page.Controls[j] is MapLegend legend)
				{
					if (legend.IsDragging)
					{
						legend.RequestRefresh();
						needsRefresh = true;
					}
					continue;
				}
				if (this.page.Controls[j] is GraphObject graph)
				{
					if (graph.IsRedrawPending())
					{
						graph.RefreshGraph();
						needsRefresh = true;
					}
					continue;
				}
				if (this.page.Controls[j] is ProfileObject profile && profile.IsRedrawPending())
				{
					profile.RefreshPreview();
					needsRefresh = true;
				}
			}
			if (needsRefresh)
			{
				this.InvalidatePageImage();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			this.isMoving = false;
			this.doubleClicked = false;
			this.Invalidate();
			this.Host.UpdateCommandStates();
		}
	}

	/// <summary>
	/// Makes every map (with RequestRedraw(false)), graph and profile on the page redraw, then
	/// re-renders the page once.
	/// </summary>
	internal void ResetToggles()
	{
		for (int i = 0; i < this.page.Controls.Count; i++)
		{
			if (this.page.Controls[i] is PrintableMap map)
			{
				map.RequestRedraw(false);
				continue;
			}
			if (this.page.Controls[i] is GraphObject graph)
			{
				graph.RefreshGraph();
				continue;
			}
			if (this.page.Controls[i] is ProfileObject profile)
			{
				profile.RefreshPreview();
			}
		}
		this.InvalidatePageImage();
	}

	/// <summary>
	/// Places a clone of the tool's prototype where the user clicked or dragged. Types marked
	/// IsOnlyOne are refused with a message if the page already holds that exact type. A drag takes
	/// its size from the rectangle, and a click smaller than 5 pixels on both axes gets a 1 x 1
	/// square (25.4 x 25.4 in SI) centred on the press. Compasses, icons, arrows and callouts get
	/// their own sizing or anchoring. The object is kept on the page, and the host selects it and
	/// returns to select mode.
	/// </summary>
	private void AddNewObject(MouseEventArgs e)
	{
		int minSize = 5;
		TPrintObject printObject = (TPrintObject)base.Cursor.Tag;
		if (printObject.IsOnlyOne && this.page != null)
		{
			Type type = printObject.GetType();
			if (this.ContainsObjectOfType(type))
			{
				this.Refresh();
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("5561"), printObject.Name), MessageBoxIcon.Hand);
				if (this.Host != null)
				{
					this.Host.SetSelectMode();
				}
				return;
			}
		}
		// Arrows are cloned with true as the second argument, other objects with false.
		printObject = ((!(printObject is TArrow)) ? printObject.CloneFor(null, false) : printObject.CloneFor(null, true));
		printObject.IsSelected = true;
		if (!printObject.IsOnlyOne)
		{
			printObject.Name = TPrintObject.GetUniqueName(printObject.Name, this.page);
		}
		printObject.TopPage = this.page;
		bool isMarker;
		if (isMarker = printObject is SequenceMarker)
		{
			((SequenceMarker)printObject).RenumberSequence();
		}
		System.Drawing.Rectangle boundsRect = TPrintObject.GetRectangleFromPoints(this.mouseDownPoint, e.Location);
		printObject.SetRealLoc = this.page.ScreenToLocation(this.mouseDownPoint);
		// A rectangle exactly 5 pixels on its larger side matches neither this branch nor the next
		// and keeps the clone's size.
		if (boundsRect.Width < minSize && boundsRect.Height < minSize)
		{
			if (!isMarker)
			{
				if (this.page.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
				{
					printObject.SetRealSize = new FloatSize(25.4f, 25.4f);
				}
				else
				{
					printObject.SetRealSize = new FloatSize(1f, 1f);
				}
			}
			// The press point becomes the centre; for example, a 1 x 1 square pressed at (3, 4)
			// gets location (2.5, 3.5).
			printObject.SetRealLoc = new FloatPoint(printObject.RealLocation.X - printObject.RealSize.Width / 2f, printObject.RealLocation.Y - printObject.RealSize.Height / 2f);
		}
		if (!isMarker && (boundsRect.Width > minSize || boundsRect.Height > minSize))
		{
			printObject.SetRealSize = this.page.ScreenToSize(new System.Drawing.Size(boundsRect.Width, boundsRect.Height));
		}
		// A compass smaller than its minimum gets a square side of one twentieth of the shorter
		// paper side in inches, capped at 1 and converted back for SI. Example: A4 at 210 mm is
		// 8.27 in; divided by 20 that is 0.41, or 10.5 mm. A compass large enough is squared to
		// its longer side.
		if (!isMarker && printObject is CompassObject && boundsRect.Width < printObject.MinimumSize.Width && boundsRect.Height < printObject.MinimumSize.Height)
		{
			float side = this.page.PageSetup.PaperSize.Width;
			if (side > this.page.PageSetup.PaperSize.Height)
			{
				side = this.page.PageSetup.PaperSize.Height;
			}
			if (this.page.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
			{
				side /= 25.4f;
			}
			side /= 20f;
			if (side > 1f)
			{
				side = 1f;
			}
			if (this.page.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
			{
				side *= 25.4f;
			}
			printObject.SetRealSize = new FloatSize(side, side);
		}
		else if (!isMarker && printObject is CompassObject)
		{
			if (printObject.RealSize.Width > printObject.RealSize.Height)
			{
				printObject.SetRealSize = new FloatSize(printObject.RealSize.Width, printObject.RealSize.Width);
			}
			else
			{
				printObject.SetRealSize = new FloatSize(printObject.RealSize.Height, printObject.RealSize.Height);
			}
		}
		// Icons get a fixed size (8 in SI, otherwise 0.3), and their ResizeMode picks which point
		// of the icon sits on the press. LowerRight puts the lower-right corner there, All centres
		// the icon, and UpperLeft leaves the press as the top-left.
		if (printObject is IconItem)
		{
			if (this.page.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
			{
				printObject.RealSize = new FloatSize(8f, 8f);
			}
			else
			{
				printObject.RealSize = new FloatSize(0.3f, 0.3f);
			}
			printObject.SetRealLoc = this.page.ScreenToLocation(this.mouseDownPoint);
			IconItem iconItem = (IconItem)printObject;
			if (iconItem.SelectedIcon != null)
			{
				switch (iconItem.SelectedIcon.ResizeMode)
				{
				case TResize.UpperLeft:
					break;
				case TResize.Upper:
					printObject.SetRealLoc = new FloatPoint(printObject.RealLocation.X - printObject.RealSize.Width / 2f, printObject.RealLocation.Y);
					break;
				case TResize.UpperRight:
					printObject.SetRealLoc = new FloatPoint(printObject.RealLocation.X - printObject.RealSize.Width, printObject.RealLocation.Y);
					break;
				case TResize.Right:
					printObject.SetRealLoc = new FloatPoint(printObject.RealLocation.X - printObject.RealSize.Width, printObject.RealLocation.Y - printObject.RealSize.Height / 2f);
					break;
				case TResize.LowerRight:
					printObject.SetRealLoc = new FloatPoint(printObject.RealLocation.X - printObject.RealSize.Width, printObject.RealLocation.Y - printObject.RealSize.Height);
					break;
				case TResize.Lower:
					printObject.SetRealLoc = new FloatPoint(printObject.RealLocation.X - printObject.RealSize.Width / 2f, printObject.RealLocation.Y - printObject.RealSize.Height);
					break;
				case TResize.LowerLeft:
					printObject.SetRealLoc = new FloatPoint(printObject.RealLocation.X, printObject.RealLocation.Y - printObject.RealSize.Height);
					break;
				case TResize.Left:
					printObject.SetRealLoc = new FloatPoint(printObject.RealLocation.X, printObject.RealLocation.Y - printObject.RealSize.Height / 2f);
					break;
				case TResize.All:
					printObject.SetRealLoc = new FloatPoint(printObject.RealLocation.X - printObject.RealSize.Width / 2f, printObject.RealLocation.Y - printObject.RealSize.Height / 2f);
					break;
				}
			}
		}
		if (printObject is TArrow arrow)
		{
			arrow.Start = this.page.ScreenToLocation(this.mouseDownPoint);
			arrow.End = this.page.ScreenToLocation(e.Location);
		}
		printObject.Canvas = this;
		bool resized = false;
		float newWidth = printObject.RealSize.Width;
		float newHeight = printObject.RealSize.Height;
		float newLeft = printObject.RealLocation.X;
		float newTop = printObject.RealLocation.Y;
		// Keeps the new object on the page: negative positions go to 0, an object running past the
		// right or bottom edge is pulled back, and one larger than the page is shrunk to fit.
		// Example: 3 wide at X 7 on an 8.5 page moves to 5.5; at 10 wide the left would be -1.5,
		// so the width becomes 8.5 at X 0.
		if (newLeft < 0f)
		{
			newLeft = 0f;
		}
		if (newTop < 0f)
		{
			newTop = 0f;
		}
		if (newLeft + printObject.RealSize.Width > this.page.RealSize.Width)
		{
			newLeft = this.page.RealSize.Width - printObject.RealSize.Width;
			if (newLeft < 0f)
			{
				newWidth += newLeft;
				newLeft = 0f;
				resized = true;
			}
		}
		if (newTop + printObject.RealSize.Height > this.page.RealSize.Height)
		{
			newTop = this.page.RealSize.Height - printObject.RealSize.Height;
			if (newTop < 0f)
			{
				newHeight += newTop;
				newTop = 0f;
				resized = true;
			}
		}
		printObject.SetRealLoc = new FloatPoint(newLeft, newTop);
		// After the location is set, any overflow left trims the size, keeping the aspect ratio
		// for KeepProportion objects.
		if (newWidth + printObject.RealLocation.X > this.page.RealSize.Width)
		{
			newWidth = this.page.RealSize.Width - printObject.RealLocation.X;
			if (printObject.KeepProportion)
			{
				newHeight = printObject.RealSize.Height * newWidth / printObject.RealSize.Width;
			}
			resized = true;
		}
		if (newHeight + printObject.RealLocation.Y > this.page.RealSize.Height)
		{
			newHeight = this.page.RealSize.Height - printObject.RealLocation.Y;
			if (printObject.KeepProportion)
			{
				newWidth = printObject.RealSize.Width * newHeight / printObject.RealSize.Height;
			}
			resized = true;
		}
		if (resized)
		{
			printObject.SetRealSize = new FloatSize(newWidth, newHeight);
		}
		// BringToFront moves the object to index 0 of Controls, which rendering draws on top.
		this.page.Controls.Add(printObject);
		printObject.BringToFront();
		printObject.Canvas = this;
		printObject.UpdateBounds();
		if (printObject is PrintableMap map)
		{
			map.MapExtent = ExtentSelectorEditor.GetViewExtentItem();
		}
		else if (printObject is TScale scale)
		{
			scale.AttachToMapFrame();
		}
		else if (printObject is MapLegend legend)
		{
			legend.AttachToMap();
			legend.RequestRefresh();
		}
		else if (printObject is SequenceMarker)
		{
			this.UpdateSequenceNumbers();
		}
		else if (printObject is CalloutShape callout)
		{
			// The callout pointer is set a third of the way across and half the object's height
			// beyond the top edge when the drag went upward, otherwise beyond the bottom edge.
			float pointerLength = printObject.RealSize.Height / 2f;
			if (this.mouseDownPoint.Y > e.Y)
			{
				callout.SetAnchorPoint(new FloatPoint(printObject.RealLocation.X + printObject.RealSize.Width / 3f, printObject.RealLocation.Y - pointerLength));
			}
			else
			{
				callout.SetAnchorPoint(new FloatPoint(printObject.RealLocation.X + printObject.RealSize.Width / 3f, printObject.RealLocation.Y + printObject.RealSize.Height + pointerLength));
			}
		}
		if (this.Host != null)
		{
			this.Host.SelectObject(printObject);
			this.Host.RebuildObjectList();
			this.Host.SetSelectMode();
		}
		this.page.MarkDirty();
		this.InvalidatePageImage();
	}

	/// <summary>
	/// Paints overlays over the viewer's image. While placing it draws an arrow or rectangle
	/// preview; otherwise a rubber band; otherwise selection and hover frames, snap guides during a
	/// left drag in edit mode, and the text editing layer. Text editing draws into currentImage
	/// itself: the captured area is put back and the text or selection repainted, while the caret
	/// line goes straight to the screen.
	/// </summary>
	protected override void OnPaint(PaintEventArgs pevent)
	{
		base.OnPaint(pevent);
		if (this.refreshPaused)
		{
			return;
		}
		float textOffset = 0f;
		Graphics graphics = pevent.Graphics;
		if (this.page == null)
		{
			return;
		}
		graphics.SmoothingMode = SmoothingMode.AntiAlias;
		graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
		if (Control.MouseButtons != MouseButtons.Left)
		{
			this.isRubberBandSelecting = false;
		}
		Pen pen = new Pen(NUIManager.Palette.Border);
		if (Control.MouseButtons == MouseButtons.Left && this.IsDragging && this.isDrawingPreview)
		{
			System.Drawing.Point client = Control.MousePosition;
			client = this.PointToClient(client);
			if (base.Cursor.Tag is TArrow arrow)
			{
				// The preview arrow uses the default scale and turns the screen points into inch
				// positions with PointToInches.
				arrow.Start = DpiScale.GetDefault().PointToInches(this.mouseDownPoint);
				arrow.End = DpiScale.GetDefault().PointToInches(client);
				textOffset = 0f;
				arrow.DrawTextAligned(graphics, DpiScale.GetDefault(), 0f, 0f, ref textOffset, out var _, out var _);
			}
			else
			{
				pen.Width = 2f;
				pen.DashStyle = DashStyle.Solid;
				graphics.DrawRectangle(pen, TPrintObject.GetRectangleFromPoints(this.mouseDownPoint, client));
			}
		}
		else if (this.isRubberBandSelecting)
		{
			pen.Width = 1f;
			pen.DashStyle = DashStyle.Solid;
			System.Drawing.Point client2 = Control.MousePosition;
			client2 = this.PointToClient(client2);
			graphics.DrawRectangle(pen, TPrintObject.GetRectangleFromPoints(this.mouseDownPoint, client2));
		}
		else
		{
			if (!this.scrollBarPressed)
			{
				foreach (Control control in this.page.Controls)
				{
					if (control is TPrintObject printObject)
					{
						if (printObject.IsSelected)
						{
							this.DrawSelectionFrame(graphics, printObject, this.Host.IsEditModeChecked());
						}
						else if (printObject == this.HoveredObject)
						{
							this.DrawSelectionFrame(graphics, printObject, false);
						}
					}
				}
			}
			if (Control.MouseButtons == MouseButtons.Left && this.Host.IsEditModeChecked() && !this.scrollBarPressed)
			{
				pen = new Pen(NUIManager.Palette.ControlBorder, 1f);
				if (this.activeObject != null)
				{
					// Each guide is a line through the matched edge spanning both objects; for a
					// left guide it runs from the higher of the two tops to the lower of the two
					// bottoms.
					if (this.snapLeftObject != null)
					{
						float x;
						if (this.snapLeftEdge == TResize.Left)
						{
							x = this.snapLeftObject.AbsBounds.Left;
						}
						else
						{
							x = this.snapLeftObject.AbsBounds.Right;
						}
						float y;
						if ((float)this.snapLeftObject.AbsBounds.Top < (float)this.activeObject.AbsBounds.Top)
						{
							y = this.snapLeftObject.AbsBounds.Top;
						}
						else
						{
							y = this.activeObject.AbsBounds.Top;
						}
						float y2;
						if ((float)this.activeObject.AbsBounds.Bottom > (float)this.snapLeftObject.AbsBounds.Bottom)
						{
							y2 = this.activeObject.AbsBounds.Bottom;
						}
						else
						{
							y2 = this.snapLeftObject.AbsBounds.Bottom;
						}
						graphics.DrawLine(pen, x, y, x, y2);
					}
					if (this.snapTopObject != null)
					{
						float y2;
						if (this.snapTopEdge == TResize.Upper)
						{
							y2 = this.snapTopObject.AbsBounds.Top;
						}
						else
						{
							y2 = this.snapTopObject.AbsBounds.Bottom;
						}
						float x;
						if ((float)this.activeObject.AbsBounds.Left > (float)this.snapTopObject.AbsBounds.Left)
						{
							x = this.snapTopObject.AbsBounds.Left;
						}
						else
						{
							x = this.activeObject.AbsBounds.Left;
						}
						float x2;
						if ((float)this.activeObject.AbsBounds.Right > (float)this.snapTopObject.AbsBounds.Right)
						{
							x2 = this.activeObject.AbsBounds.Right;
						}
						else
						{
							x2 = this.snapTopObject.AbsBounds.Right;
						}
						graphics.DrawLine(pen, x, y2, x2, y2);
					}
					if (this.snapRightObject != null)
					{
						float x;
						if (this.snapRightEdge == TResize.Left)
						{
							x = this.snapRightObject.AbsBounds.Left;
						}
						else
						{
							x = this.snapRightObject.AbsBounds.Right;
						}
						float y;
						if ((float)this.snapRightObject.AbsBounds.Top < (float)this.activeObject.AbsBounds.Top)
						{
							y = this.snapRightObject.AbsBounds.Top;
						}
						else
						{
							y = this.activeObject.AbsBounds.Top;
						}
						float y2;
						if ((float)this.activeObject.AbsBounds.Bottom > (float)this.snapRightObject.AbsBounds.Bottom)
						{
							y2 = this.activeObject.AbsBounds.Bottom;
						}
						else
						{
							y2 = this.snapRightObject.AbsBounds.Bottom;
						}
						graphics.DrawLine(pen, x, y, x, y2);
					}
					if (this.snapBottomObject != null)
					{
						float y2;
						if (this.snapBottomEdge == TResize.Upper)
						{
							y2 = this.snapBottomObject.AbsBounds.Top;
						}
						else
						{
							y2 = this.snapBottomObject.AbsBounds.Bottom;
						}
						float x;
						if ((float)this.activeObject.AbsBounds.Left > (float)this.snapBottomObject.AbsBounds.Left)
						{
							x = this.snapBottomObject.AbsBounds.Left;
						}
						else
						{
							x = this.activeObject.AbsBounds.Left;
						}
						float x2;
						if ((float)this.activeObject.AbsBounds.Right > (float)this.snapBottomObject.AbsBounds.Right)
						{
							x2 = this.activeObject.AbsBounds.Right;
						}
						else
						{
							x2 = this.snapBottomObject.AbsBounds.Right;
						}
						graphics.DrawLine(pen, x, y2, x2, y2);
					}
					// The centre guides run through the other object's centre line over the same
					// combined span.
					if (this.snapCenterXObject != null)
					{
						float x = this.snapCenterXObject.AbsBounds.Left + this.snapCenterXObject.AbsBounds.Width / 2f;
						float y;
						if ((float)this.activeObject.AbsBounds.Top > (float)this.snapCenterXObject.AbsBounds.Top)
						{
							y = this.snapCenterXObject.AbsBounds.Top;
						}
						else
						{
							y = this.activeObject.AbsBounds.Top;
						}
						float y2;
						if ((float)this.activeObject.AbsBounds.Bottom > (float)this.snapCenterXObject.AbsBounds.Bottom)
						{
							y2 = this.activeObject.AbsBounds.Bottom;
						}
						else
						{
							y2 = this.snapCenterXObject.AbsBounds.Bottom;
						}
						graphics.DrawLine(pen, x, y, x, y2);
					}
					if (this.snapCenterYObject != null)
					{
						float y2 = this.snapCenterYObject.AbsBounds.Top + this.snapCenterYObject.AbsBounds.Height / 2f;
						float x;
						if ((float)this.activeObject.AbsBounds.Left > (float)this.snapCenterYObject.AbsBounds.Left)
						{
							x = this.snapCenterYObject.AbsBounds.Left;
						}
						else
						{
							x = this.activeObject.AbsBounds.Left;
						}
						float x2;
						if ((float)this.activeObject.AbsBounds.Right > (float)this.snapCenterYObject.AbsBounds.Right)
						{
							x2 = this.activeObject.AbsBounds.Right;
						}
						else
						{
							x2 = this.snapCenterYObject.AbsBounds.Right;
						}
						graphics.DrawLine(pen, x, y2, x2, y2);
					}
				}
			}
			// The text layer is painted into the page bitmap, which base.OnPaint has already
			// drawn, so it appears on the next paint. The caret is drawn only when nothing is
			// selected.
			if (this.isTextEditing && this.currentImage != null && this.editingTextBox != null)
			{
				if (this.textAreaImage != null)
				{
					graphics = Graphics.FromImage(this.currentImage);
					graphics.DrawImageUnscaled(this.textAreaImage, this.textAreaRect.X, this.textAreaRect.Y);
					DpiScale scale = new DpiScale(graphics.DpiX, graphics.DpiY);
					this.editingTextBox.PaintText(graphics, scale);
				}
				if (this.caretVisible && this.editingTextBox.GetSelectionLength() == 0)
				{
					pen.Color = Color.Black;
					graphics = pevent.Graphics;
					graphics.DrawLine(pen, this.ToScreenPoint(this.caretTop), this.ToScreenPoint(this.caretBottom));
				}
				else if (this.editingTextBox.GetSelectionLength() > 0 && this.textAreaImage != null)
				{
					graphics = Graphics.FromImage(this.currentImage);
					DpiScale scale2 = new DpiScale(graphics.DpiX, graphics.DpiY);
					this.editingTextBox.PaintSelection(graphics, scale2);
				}
			}
		}
		pen.Dispose();
	}

	/// <summary>
	/// Hovered unselected objects use the highlight colour, the Black and Blue schemes a near-black
	/// pen, and others the palette's border colours. The dashed rectangle is drawn only for objects
	/// with a background, arrows get their own outline, and handles appear only when drawHandles is
	/// true.
	/// </summary>
	private void DrawSelectionFrame(Graphics graphics, TPrintObject printObject, bool drawHandles)
	{
		if (graphics != null && printObject != null)
		{
			SolidBrush solidBrush = new SolidBrush(NUIManager.Palette.Control);
			Pen pen = new Pen(NUIManager.Palette.Border, 1f);
			Pen dashPen = new Pen(NUIManager.Palette.ControlBorder, 1f);
			dashPen.DashStyle = DashStyle.Dash;
			if (printObject == this.HoveredObject && !printObject.IsSelected)
			{
				dashPen.Color = NUIManager.Palette.HighlightDark;
				pen.Color = dashPen.Color;
			}
			else if (NUIManager.Palette.Scheme == ColorScheme.Black || NUIManager.Palette.Scheme == ColorScheme.Blue)
			{
				dashPen.Color = Color.FromArgb(24, 24, 24);
				pen.Color = dashPen.Color;
			}
			RectangleF rect = printObject.SelectBounds;
			if (printObject.HasBackground)
			{
				graphics.DrawRectangle(dashPen, rect.X, rect.Y, rect.Width, rect.Height);
			}
			if (printObject is TArrow arrow)
			{
				arrow.DrawSelectionOutline(graphics, dashPen);
			}
			if (drawHandles)
			{
				printObject.DrawResizeHandles(graphics, solidBrush, pen);
			}
			solidBrush.Dispose();
			dashPen.Dispose();
			pen.Dispose();
		}
	}

	/// <summary>
	/// Maps a point in page-image pixels to client coordinates from the viewer's source and view
	/// rectangles; ToPagePoint undoes it, apart from the truncation to integers here.
	/// </summary>
	public System.Drawing.Point ToScreenPoint(System.Drawing.PointF location)
	{
		float x = this.ViewRect.X + (this.ViewRect.X - (this.SourceRect.X - location.X) * this.ViewRect.Width) / this.SourceRect.Width;
		float y = this.ViewRect.Y + (this.ViewRect.Y - (this.SourceRect.Y - location.Y) * this.ViewRect.Height) / this.SourceRect.Height;
		return new System.Drawing.Point((int)x, (int)y);
	}

	/// <summary>
	/// Used to hit-test glyph bounds, which are in page-image coordinates.
	/// </summary>
	public PointF ToPagePoint(System.Drawing.Point point)
	{
		float x = this.SourceRect.X - (this.ViewRect.X - (point.X - this.ViewRect.X) * this.SourceRect.Width) / this.ViewRect.Width;
		float y = this.SourceRect.Y - (this.ViewRect.Y - (point.Y - this.ViewRect.Y) * this.SourceRect.Height) / this.ViewRect.Height;
		return new PointF(x, y);
	}

	private void SetEditingTextBox(TextBoxObject textBox)
	{
		this.editingTextBox = textBox;
	}

	/// <summary>
	/// Starts in-place editing of editingTextBox. It captures the text area from a fresh full
	/// render, turns editing on and places the caret at the point while refresh is paused;
	/// ResumeRefresh in the finally block re-renders once. With no text box it only stops the caret
	/// timers.
	/// </summary>
	public void BeginTextEdit(System.Drawing.Point point)
	{
		if (this.editingTextBox == null)
		{
			this.caretOffTimer.Enabled = false;
			this.caretOnTimer.Enabled = false;
			return;
		}
		try
		{
			this.IsCapturingText = true;
			this.CaptureTextArea();
			this.IsCapturingText = false;
			this.SuspendRefresh();
			this.isTextEditing = true;
			this.RedrawSelection();
			this.PlaceCaretAt(point);
		}
		finally
		{
			this.ResumeRefresh();
		}
	}

	/// <summary>
	/// Maps a client point to a glyph index. Above the first line or with empty text it gives 0,
	/// and below the last line the last glyph. Otherwise the line holding the point decides: left
	/// of it gives the line's first glyph, right of it the last glyph with a trailing caret. Inside
	/// a glyph the nearer edge wins: 3 from the left and 5 from the right picks that glyph, the
	/// reverse the next one, or the trailing edge on the line's last glyph.
	/// </summary>
	internal int GetCaretIndexAt(System.Drawing.Point point)
	{
		int result = 0;
		this.caretAtTrailingEdge = false;
		if (this.editingTextBox == null || this.editingTextBox.GlyphBounds == null || this.editingTextBox.GlyphBounds.Count == 0 || this.editingTextBox.Lines == null || this.editingTextBox.Lines.Count == 0)
		{
			return result;
		}
		string text2 = this.editingTextBox.Text2;
		PointF pagePoint = this.ToPagePoint(point);
		LineInfo line = this.editingTextBox.Lines[0];
		int index = this.editingTextBox.Lines.Count - 1;
		if (pagePoint.Y > line.Bounds.Top && !string.IsNullOrEmpty(text2))
		{
			if (pagePoint.Y >= this.editingTextBox.Lines[index].Bounds.Bottom)
			{
				result = this.editingTextBox.GlyphBounds.Count - 1;
			}
			else
			{
				int lineIndex;
				for (lineIndex = 0; lineIndex < this.editingTextBox.Lines.Count; lineIndex++)
				{
					line = this.editingTextBox.Lines[lineIndex];
					if (!(line.Bounds.Top > pagePoint.Y) && !(pagePoint.Y > line.Bounds.Bottom))
					{
						break;
					}
				}
				if (lineIndex < this.editingTextBox.Lines.Count)
				{
					if (pagePoint.X <= line.Bounds.Left)
					{
						result = line.FirstGlyph;
					}
					else if (pagePoint.X >= line.Bounds.Right)
					{
						this.caretAtTrailingEdge = true;
						result = line.FirstGlyph + line.GlyphCount - 1;
					}
					else
					{
						int i;
						for (i = 0; i < line.GlyphCount; i++)
						{
							index = line.FirstGlyph + i;
							if (this.editingTextBox.GlyphBounds[index].Left <= pagePoint.X && !(pagePoint.X > this.editingTextBox.GlyphBounds[index].Right))
							{
								break;
							}
						}
						if (i < line.GlyphCount)
						{
							if (pagePoint.X - this.editingTextBox.GlyphBounds[index].Left < this.editingTextBox.GlyphBounds[index].Right - pagePoint.X)
							{
								result = index;
							}
							else if (i == line.GlyphCount - 1)
							{
								result = index;
								this.caretAtTrailingEdge = true;
							}
							else
							{
								result = index + 1;
							}
						}
					}
				}
			}
		}
		else
		{
			result = 0;
		}
		// A caret between \r and \n moves back before the \r, so "ab\r\ncd" at index 3 becomes 2
		// and a line break is never split.
		if (result > 0 && result < this.editingTextBox.GlyphBounds.Count && text2[result] == '\n' && text2[result - 1] == '\r')
		{
			result--;
			this.caretAtTrailingEdge = false;
		}
		return result;
	}

	/// <summary>
	/// Moves the box's caret to index and derives the caret line from glyph bounds. Past the end it
	/// uses the last glyph's right edge; on a \r, the next glyph's bounds; otherwise the glyph's
	/// left edge, or its right edge when caretAtTrailingEdge. Index 0 uses the first glyph, or the
	/// second if the text starts with \r. It can then scroll the box to the caret's X, and it
	/// restarts the blink with the caret visible.
	/// </summary>
	internal void SetCaretIndex(int index, bool updateScroll)
	{
		try
		{
			if (this.editingTextBox == null || this.editingTextBox.GlyphBounds == null || this.editingTextBox.GlyphBounds.Count == 0 || this.editingTextBox.Lines == null || this.editingTextBox.Lines.Count == 0)
			{
				this.caretOffTimer.Enabled = false;
				this.caretOnTimer.Enabled = false;
				return;
			}
			this.editingTextBox.SetCaretPosition(index);
			RectangleF glyphRect;
			string text2 = this.editingTextBox.Text2;
			float caretX;
			if (index > 0 && !string.IsNullOrEmpty(text2))
			{
				if (index >= this.editingTextBox.GlyphBounds.Count)
				{
					glyphRect = this.editingTextBox.GlyphBounds[this.editingTextBox.GlyphBounds.Count - 1];
					caretX = glyphRect.Right;
					this.caretTop = new PointF(caretX, glyphRect.Top);
					this.caretBottom = new PointF(caretX, glyphRect.Bottom);
				}
				else
				{
					glyphRect = ((text2[index] == '\r') ? this.editingTextBox.GlyphBounds[index + 1] : this.editingTextBox.GlyphBounds[index]);
					caretX = (this.caretAtTrailingEdge ? glyphRect.Right : glyphRect.Left);
					this.caretTop = new PointF(caretX, glyphRect.Top);
					this.caretBottom = new PointF(caretX, glyphRect.Bottom);
				}
			}
			else
			{
				glyphRect = ((!string.IsNullOrEmpty(text2)) ? ((text2[0] != '\r') ? this.editingTextBox.GlyphBounds[0] : this.editingTextBox.GlyphBounds[1]) : ((this.editingTextBox.GlyphBounds.Count <= 0) ? this.editingTextBox.GetBounds2() : this.editingTextBox.GlyphBounds[0]));
				caretX = glyphRect.Left;
				this.caretTop = new PointF(caretX, glyphRect.Top);
				this.caretBottom = new PointF(caretX, glyphRect.Bottom);
			}
			if (updateScroll)
			{
				this.editingTextBox.SetScrollX(caretX);
			}
			// Calling the on-tick handler directly shows the caret at once and restarts the off
			// timer, so the caret does not blink off right after it moves.
			this.CaretOnTimer_Tick(null, null);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void PlaceCaretAt(System.Drawing.Point point)
	{
		int index = this.GetCaretIndexAt(point);
		this.SetCaretIndex(index, true);
	}

	/// <summary>
	/// Renders the full page, keeps it as backgroundImage and cuts the text box's draw bounds plus
	/// a margin into textAreaImage, then restores currentImage to a clone taken beforehand. The
	/// margin is the larger of 90 and the border width, times 3/1440 and the dpi: at 174.5 dpi,
	/// 90*3/1440*174.5 = 32.7 pixels per side. The crop is clipped to the background bitmap.
	/// </summary>
	private void CaptureTextArea()
	{
		System.Drawing.Image image = null;
		if (this.currentImage != null)
		{
			image = (System.Drawing.Image)this.currentImage.Clone();
		}
		try
		{
			if (this.backgroundImage != null)
			{
				this.backgroundImage.Dispose();
				this.backgroundImage = null;
			}
			if (this.page == null)
			{
				return;
			}
			DpiScale scale = new DpiScale(this.page.DPI, this.page.DPI);
			this.RenderPage(false);
			this.backgroundImage = this.currentImage;
			if (this.editingTextBox != null)
			{
				if (this.textAreaImage != null)
				{
					this.textAreaImage.Dispose();
					this.textAreaImage = null;
				}
				RectangleF drawBounds = this.editingTextBox.GetDrawBounds(scale);
				float margin = 90f;
				if (margin < (float)this.editingTextBox.Border.Width)
				{
					margin = this.editingTextBox.Border.Width;
				}
				margin = margin * 3f / 1440f * scale.DpiX();
				this.textAreaRect.X = (int)(drawBounds.X - margin);
				this.textAreaRect.Y = (int)(drawBounds.Y - margin);
				// Doubled for the width and height because the margin is added on both sides.
				margin *= 2f;
				this.textAreaRect.Width = (int)(drawBounds.Width + margin);
				this.textAreaRect.Height = (int)(drawBounds.Height + margin);
				if (this.textAreaRect.X < 0)
				{
					this.textAreaRect.X = 0;
				}
				if (this.textAreaRect.Y < 0)
				{
					this.textAreaRect.Y = 0;
				}
				if (this.textAreaRect.Right > this.backgroundImage.Width)
				{
					this.textAreaRect.Width = this.backgroundImage.Width - this.textAreaRect.X;
				}
				if (this.textAreaRect.Bottom > this.backgroundImage.Height)
				{
					this.textAreaRect.Height = this.backgroundImage.Height - this.textAreaRect.Y;
				}
				Bitmap bitmap = new Bitmap(this.textAreaRect.Width, this.textAreaRect.Height);
				bitmap.SetResolution(scale.DpiX(), scale.DpiY());
				Graphics graphics = Graphics.FromImage(bitmap);
				graphics.DrawImage(this.backgroundImage, 0, 0, this.textAreaRect, GraphicsUnit.Pixel);
				this.textAreaImage = bitmap;
			}
			else
			{
				this.textAreaImage = null;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			this.currentImage = image;
			GC.Collect();
		}
	}

	/// <summary>
	/// Stops the blink, drops the text-area crop and re-renders the page; when not editing it does
	/// nothing.
	/// </summary>
	public void EndTextEdit()
	{
		if (this.isTextEditing)
		{
			this.caretOnTimer.Enabled = false;
			this.caretOffTimer.Enabled = false;
			this.isTextEditing = false;
			if (this.textAreaImage != null)
			{
				this.textAreaImage.Dispose();
				this.textAreaImage = null;
			}
			this.InvalidatePageImage();
		}
	}

	/// <summary>
	/// Shows the caret and arms the off timer; both timers are stopped first so only one runs at a
	/// time.
	/// </summary>
	private void CaretOnTimer_Tick(object sender, System.EventArgs e)
	{
		this.caretOnTimer.Enabled = false;
		this.caretOffTimer.Enabled = false;
		this.caretVisible = true;
		this.Refresh();
		this.caretOffTimer.Start();
	}

	private void CaretOffTimer_Tick(object sender, System.EventArgs e)
	{
		this.caretOnTimer.Enabled = false;
		this.caretOffTimer.Enabled = false;
		this.caretVisible = false;
		this.Refresh();
		this.caretOnTimer.Start();
	}

	/// <summary>
	/// Returns a new Graphics on the background layer if there is one, otherwise on the text-area
	/// crop, and null when neither exists; the caller must dispose it.
	/// </summary>
	internal Graphics GetDrawingGraphics()
	{
		Graphics result = null;
		if (this.textAreaImage != null)
		{
			result = Graphics.FromImage(this.textAreaImage);
		}
		if (this.backgroundImage != null)
		{
			result = Graphics.FromImage(this.backgroundImage);
		}
		return result;
	}
}
