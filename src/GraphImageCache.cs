/*
 * Caches a bitmap of a ProEssentials scientific graph so that, in one mode, a vertical cursor line
 * can follow the mouse over that bitmap while the left button is held, without redrawing the
 * chart. Once the chart is drawn, RefreshImage captures it and records the plot and per-axis
 * rectangles. Zooming, resizing or setting ImageDirty to true discards the capture. OnPaint takes
 * the fast path only while the capture still matches the control's size; otherwise the base chart
 * paints normally.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using PCSWMM.Enums;

public class GraphImageCache : Pesgo
{
	/// <summary>
	/// Capture made by FormMain.CaptureControlBitmap; null before the first RefreshImage and after
	/// every invalidation.
	/// </summary>
	private Image cachedImage;

	private Rectangle graphRect;

	/// <summary>
	/// One rectangle per subset, filled by RefreshImage; OnPaint draws the cursor across each of
	/// them.
	/// </summary>
	private Rectangle[] axisRects;

	/// <summary>
	/// Only YesNo.Value1 enables the cached-image cursor path in OnPaint.
	/// </summary>
	private YesNo mode;

	private Color cursorColor;

	private bool imageDirty;

	public YesNo Mode
	{
		get
		{
			return mode;
		}
		set
		{
			mode = value;
		}
	}

	public Color CursorColor
	{
		get
		{
			return cursorColor;
		}
		set
		{
			cursorColor = value;
		}
	}

	public bool ImageDirty
	{
		get
		{
			return imageDirty;
		}
		// Setting true discards the capture through InvalidateImage; setting false only clears the
		// flag and keeps whatever image exists.
		set
		{
			if (value)
			{
				InvalidateImage();
			}
			else
			{
				imageDirty = value;
			}
		}
	}

	public GraphImageCache()
	{
		SetStyle(ControlStyles.UserPaint, value: true);
		SetStyle(ControlStyles.AllPaintingInWmPaint, value: true);
		SetStyle(ControlStyles.OptimizedDoubleBuffer, value: true);
		PeZoomIn += GraphImageCache_PeZoomIn;
		PeZoomOut += GraphImageCache_PeZoomOut;
		SizeChanged += GraphImageCache_SizeChanged;
	}

	private void GraphImageCache_SizeChanged(object sender, EventArgs e)
	{
		InvalidateImage();
	}

	private void GraphImageCache_PeZoomOut(object sender, EventArgs e)
	{
		InvalidateImage();
	}

	private void GraphImageCache_PeZoomIn(object sender, EventArgs e)
	{
		InvalidateImage();
	}

	/// <summary>
	/// Marks the capture stale and releases its bitmap, so a later RefreshImage always recaptures.
	/// </summary>
	private void InvalidateImage()
	{
		imageDirty = true;
		if (cachedImage != null)
		{
			cachedImage.Dispose();
			cachedImage = null;
		}
	}

	/// <summary>
	/// The rectangles are recomputed on every call, even when the existing capture is reused. A
	/// capture is kept only if it is clean and matches the current width and height.
	/// </summary>
	public void RefreshImage()
	{
		graphRect = PeFunction.GetRectGraph();
		axisRects = new Rectangle[base.PeData.Subsets];
		for (int i = 0; i < base.PeData.Subsets; i++)
		{
			// GetRectAxis reports on the working axis, so each subset index is selected before
			// reading it; WorkingAxis is left at the last subset afterwards.
			base.PeGrid.WorkingAxis = i;
			axisRects[i] = PeFunction.GetRectAxis();
		}
		if (cachedImage != null)
		{
			if (!ImageDirty && cachedImage.Width == base.Width && cachedImage.Height == base.Height)
			{
				return;
			}
			cachedImage.Dispose();
			cachedImage = null;
		}
		cachedImage = FormMain.CaptureControlBitmap(this);
		ImageDirty = false;
	}

	protected override void OnPaint(PaintEventArgs paintEventArgs)
	{
		bool flag = false;
		FormMain formMain = null;
		try
		{
			// The fast path needs a current-size capture and the left button down at paint time;
			// anything else falls through to a full chart render.
			if (mode == YesNo.Value1 && cachedImage != null && cachedImage.Width == base.Width && cachedImage.Height == base.Height && Control.MouseButtons == MouseButtons.Left)
			{
				paintEventArgs.Graphics.DrawImage(cachedImage, 0, 0);
				Pen pen = new Pen(cursorColor, 3f);
				Point mousePosition = Control.MousePosition;
				mousePosition = PointToClient(mousePosition);
				if (axisRects != null && axisRects.Length != 0)
				{
					// The cursor X is clamped to the first axis's horizontal span; for example,
					// with that span at 50..450 and the mouse at 20, the line is drawn at X 50 on
					// every axis.
					if (mousePosition.X < axisRects[0].X)
					{
						mousePosition.X = axisRects[0].X;
					}
					if (mousePosition.X > axisRects[0].Right)
					{
						mousePosition.X = axisRects[0].Right;
					}
					for (int i = 0; i < axisRects.Length; i++)
					{
						paintEventArgs.Graphics.DrawLine(pen, mousePosition.X, axisRects[i].Top, mousePosition.X, axisRects[i].Bottom);
					}
				}
				else
				{
					if (mousePosition.X < graphRect.X)
					{
						mousePosition.X = graphRect.X;
					}
					if (mousePosition.X > graphRect.Right)
					{
						mousePosition.X = graphRect.Right;
					}
					paintEventArgs.Graphics.DrawLine(pen, mousePosition.X, graphRect.Top, mousePosition.X, graphRect.Bottom);
				}
			}
			else
			{
				formMain = AppContext.MainForm;
				// For more than 256 subsets a progress bar is shown during the base render. The
				// flag records this so the finally block closes it.
				if (flag = base.PeData.Subsets > 256)
				{
					formMain.SetProgressBar(Localizer2.GetLocalizedString("9185"), 3);
					formMain.SetRange(2, 0);
				}
				base.OnPaint(paintEventArgs);
			}
		}
		catch (Exception ex)
		{
			// A rendering failure paints the exception details in red, centered on a white
			// background, instead of propagating out of OnPaint.
			string message = AppHelpers.GetExceptionDetails(ex);
			Graphics graphics = paintEventArgs.Graphics;
			Rectangle bounds = base.Bounds;
			SolidBrush brush = new SolidBrush(Color.Red);
			StringFormat format = TextBoxObject.CreateStringFormatForAlignment(base.Font.Size, HorizontalAlignment.Center, VAlign.Middle);
			graphics.FillRectangle(Brushes.White, bounds);
			graphics.DrawString(message, base.Font, brush, bounds, format);
		}
		finally
		{
			if (flag)
			{
				formMain.CloseBar();
			}
		}
	}
}
