/*
 * A button that shows a color swatch and opens a color picker when clicked. The swatch is a single
 * solid color, unless styleSection and shapeType call for the style's render gradient; both are
 * set from outside. A picked color is stored only when it differs from the current one. Each store
 * invalidates the button and raises the color-changed event. Handlers are added and removed
 * without locking.
 */
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class ShapeColorButton : NOptionButton
{
	/// <summary>
	/// May be null; in that case the swatch is always the selected color.
	/// </summary>
	internal StyleSection styleSection;

	internal TGIS_ShapeType shapeType;

	private Color selectedColor;

	private EventHandler colorChanged;

	public Color GetSelectedColor()
	{
		return selectedColor;
	}

	public void SetSelectedColor(Color color)
	{
		selectedColor = color;
		Invalidate();
		// Raised even when the color has not changed; the click path is what filters out an
		// unchanged color.
		OnColorChanged(new EventArgs());
	}

	public void AddColorChanged(EventHandler handler)
	{
		EventHandler current = colorChanged;
		EventHandler previous;
		// Compare-and-swap loop: if another thread changed the delegate between the read and the
		// exchange, the combine is retried on the new value.
		do
		{
			previous = current;
			EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
			current = System.Threading.Interlocked.CompareExchange(ref colorChanged, combined, previous);
		}
		while ((object)current != previous);
	}

	public void RemoveColorChanged(EventHandler handler)
	{
		EventHandler current = colorChanged;
		EventHandler previous;
		do
		{
			previous = current;
			EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
			current = System.Threading.Interlocked.CompareExchange(ref colorChanged, remaining, previous);
		}
		while ((object)current != previous);
	}

	protected virtual void OnColorChanged(EventArgs e)
	{
		colorChanged?.Invoke(this, e);
	}

	protected override void OnMouseClick(MouseEventArgs e)
	{
		base.OnMouseClick(e);
		// Picker shown at offset (0, -1); nothing changes if it is cancelled or returns the same
		// color.
		if (ColorRamp.PickColor(this, GetSelectedColor(), new NPoint(0, -1), out var color) && color != GetSelectedColor())
		{
			SetSelectedColor(color);
		}
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		DrawColorSwatch(e.Graphics);
	}

	private bool UsesRenderColors()
	{
		bool result = false;
		if (styleSection != null)
		{
			// Point, arc and polygon shapes use the render colors only when their marker, line or
			// area color counts as the map background color. Any other shape uses IsRendered.
			switch (shapeType)
			{
			case TGIS_ShapeType.Point:
			case TGIS_ShapeType.MultiPoint:
				result = ConversionExtensions.IsMapBackgroundColor(styleSection.Marker.Color);
				break;
			case TGIS_ShapeType.Arc:
				result = ConversionExtensions.IsMapBackgroundColor(styleSection.Line.Color);
				break;
			case TGIS_ShapeType.Polygon:
				result = ConversionExtensions.IsMapBackgroundColor(styleSection.Area.Color);
				break;
			default:
				result = styleSection.IsRendered;
				break;
			}
		}
		return result;
	}

	private void DrawColorSwatch(Graphics graphics)
	{
		bool pressed = AppHelpers.IsDefaultColorScheme() && base.State == InteractiveState.Active;
		Rectangle clientRectangle = ClientRectangle;
		// Room is left at the right for the arrow when it is shown. Example: width 80 and arrow 12
		// give a swatch 54 px wide at x 5.
		int rightMargin = (m_bShowArrow ? (m_nArrowWidth + 14) : 11);
		Rectangle rect = new Rectangle(5, 5, clientRectangle.Width - rightMargin, clientRectangle.Height - 10);
		if (pressed)
		{
			// A pressed button moves the swatch 1 px down and right, but only in the default color
			// scheme.
			rect.Offset(1, 1);
		}
		if (UsesRenderColors())
		{
			if (styleSection.HasZones)
			{
				// With zones, each half gets its own gradient, from the Ex color to the plain
				// color. For an odd width, the right half gets the extra pixel.
				int halfWidth = rect.Width / 2;
				Rectangle halfRect = rect;
				halfRect.Width = halfWidth;
				graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
				LinearGradientBrush linearGradientBrush = new LinearGradientBrush(halfRect, ConversionExtensions.ToDrawingColor(styleSection.Render.StartColorEx), ConversionExtensions.ToDrawingColor(styleSection.Render.StartColor), 0f);
				graphics.FillRectangle(linearGradientBrush, halfRect);
				halfRect.X += halfWidth;
				halfRect.Width = rect.Width - halfWidth;
				linearGradientBrush = new LinearGradientBrush(halfRect, ConversionExtensions.ToDrawingColor(styleSection.Render.EndColorEx), ConversionExtensions.ToDrawingColor(styleSection.Render.EndColor), 0f);
				graphics.FillRectangle(linearGradientBrush, halfRect);
				graphics.PixelOffsetMode = PixelOffsetMode.Default;
			}
			else
			{
				LinearGradientBrush linearGradientBrush2 = new LinearGradientBrush(rect, ConversionExtensions.ToDrawingColor(styleSection.Render.StartColor), ConversionExtensions.ToDrawingColor(styleSection.Render.EndColor), 0f);
				graphics.FillRectangle(linearGradientBrush2, rect);
			}
		}
		else
		{
			base.Renderer.Brush.Color = GetSelectedColor();
			graphics.FillRectangle(base.Renderer.Brush, rect);
		}
		Pen pen = new Pen(Color.Black);
		// The outline is shrunk by 1 because DrawRectangle covers width+1 by height+1 pixels, so
		// this keeps it on the filled area.
		rect.Width--;
		rect.Height--;
		graphics.DrawRectangle(pen, rect);
		pen.Dispose();
	}
}
