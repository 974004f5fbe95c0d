/*
 * Holds per-surface drawing state: the target `Graphics`, TatukGIS pen, brush and font objects,
 * their GDI+ descriptors, clip, transform and flags. It can wrap either an existing `Graphics` or
 * an `Image`.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using TatukGIS.NDK;
using TatukGIS.RTL;

public class RenderContext
{
	internal Image image;

	internal bool isImageTarget;

	internal Graphics graphics;

	internal TGIS_Pen gisPen;

	internal TGIS_Brush gisBrush;

	internal TGIS_Font gisFont;

	internal PenDescriptor penState;

	internal BrushSettings brushState;

	internal FontDescriptor fontState;

	internal Region clipRegion;

	internal Matrix transform;

	internal int scalePercent;

	internal bool isAntiAliased;

	internal bool isDrawEnabled;

	/// <summary>
	/// Relies on `graphics` already being set, because the font descriptor is created with the
	/// surface's DpiX rounded to an integer.
	/// </summary>
	private void Initialize()
	{
		gisPen = new TGIS_Pen();
		gisBrush = new TGIS_Brush();
		gisFont = new TGIS_Font();
		penState = new PenDescriptor();
		brushState = new BrushSettings();
		fontState = new FontDescriptor((int)__Global.TruncS(Math.Round((double)graphics.DpiX, 0)));
		clipRegion = null;
		transform = null;
		scalePercent = 100;
		isAntiAliased = true;
		isDrawEnabled = true;
	}

	public RenderContext(Graphics g)
	{
		image = null;
		graphics = g;
		isImageTarget = false;
		Initialize();
	}

	public RenderContext(Image targetImage)
	{
		image = targetImage;
		// For image targets, the context creates its own `Graphics` from the image.
		graphics = Graphics.FromImage(image);
		isImageTarget = true;
		Initialize();
	}
}
