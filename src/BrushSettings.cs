/*
 * Caches a GDI+ brush built from a color, a brush style and an optional bitmap, and rebuilds it
 * only after one of those three changes. The setters compare against the stored value and raise a
 * dirty flag. GetBrush recreates the brush when it is dirty or absent, then re-applies Origin and
 * Dpi to texture brushes on every call. Origin and Dpi therefore never mark the brush dirty.
 */
using System;
using System.Drawing;
using TatukGIS.NDK;
using TatukGIS.RTL;

internal class BrushSettings
{
	/// <summary>
	/// Supplies pattern bitmaps for styles that are neither Clear nor Solid when no bitmap is set,
	/// so it must be assigned before such a style is drawn.
	/// </summary>
	public BrushBitmapFactory BitmapFactory;

	private Brush brush;

	private TGIS_Color color;

	private TGIS_BrushStyle brushStyle;

	private TGIS_Bitmap bitmap;

	private Point origin;

	private float dpi;

	private bool isDirty;

	public TGIS_Color Color
	{
		get
		{
			return color;
		}
		set
		{
			SetColor(value);
		}
	}

	public TGIS_BrushStyle BrushStyle
	{
		get
		{
			return brushStyle;
		}
		set
		{
			SetBrushStyle(value);
		}
	}

	public TGIS_Bitmap Bitmap
	{
		get
		{
			return bitmap;
		}
		set
		{
			SetBitmap(value);
		}
	}

	public float Dpi
	{
		get
		{
			return dpi;
		}
		set
		{
			dpi = value;
		}
	}

	public Point Origin
	{
		get
		{
			return origin;
		}
		set
		{
			origin = value;
		}
	}

	protected internal void SetColor(TGIS_Color value)
	{
		// Colors are compared by ARGB value, so assigning an equal color keeps the cached brush.
		if (color.ARGB != value.ARGB)
		{
			color = value;
			isDirty = true;
		}
	}

	protected internal void SetBrushStyle(TGIS_BrushStyle value)
	{
		if (brushStyle != value)
		{
			brushStyle = value;
			isDirty = true;
		}
	}

	protected internal void SetBitmap(TGIS_Bitmap value)
	{
		// A new bitmap counts as a change when the references differ or when Equals reports them
		// unequal.
		if (bitmap != value || (bitmap != null && !bitmap.Equals(value)))
		{
			bitmap = value;
			isDirty = true;
		}
	}

	public BrushSettings()
	{
		color = TGIS_Color.White;
		brushStyle = TGIS_BrushStyle.Solid;
		bitmap = null;
		origin = new Point(0, 0);
		brush = null;
		// 96 is the baseline that gives a texture scale of 1 in GetBrush.
		dpi = 96f;
		isDirty = false;
	}

	/// <summary>
	/// Returns null for the Clear style, so callers must handle a missing brush.
	/// </summary>
	public Brush GetBrush()
	{
		if (brush == null || isDirty)
		{
			CreateBrush();
		}
		// The transform is reset and rebuilt each call; for example, Dpi 144 scales the texture by
		// 1.5 after shifting it to Origin.
		if (brush != null && brush is TextureBrush)
		{
			(brush as TextureBrush).ResetTransform();
			(brush as TextureBrush).TranslateTransform(origin.X, origin.Y);
			(brush as TextureBrush).ScaleTransform((float)((double)dpi / 96.0), (float)((double)dpi / 96.0));
		}
		isDirty = false;
		return brush;
	}

	private void CreateBrush()
	{
		// Clear wins over everything, then an assigned bitmap wins over any style, then Solid,
		// then a pattern from BitmapFactory.
		if (brushStyle == TGIS_BrushStyle.Clear)
		{
			brush = null;
		}
		else if (bitmap != null)
		{
			brush = new TextureBrush(bitmap.NativeBitmap as Image);
		}
		else if (brushStyle == TGIS_BrushStyle.Solid)
		{
			brush = new SolidBrush(__Global.WinFormsColor(color));
		}
		else
		{
			Bitmap image = BitmapFactory.GetBrushBitmap(color, brushStyle);
			brush = new TextureBrush(image);
		}
	}
}
