/*
 * Builds a shadowed popup that shows a header label above a footer label. It can place itself next
 * to the mouse pointer or dock along the bottom of an anchor control. ComputeContentSize measures
 * both labels. ApplyAnchoredBounds then sets the bounds and the clip region and calls
 * LayoutLabels, and OnPaint draws each label through a 2D device shared via SharedDeviceHost. The
 * labels are owned by the popup and disposed with it.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Color = System.Drawing.Color;

class LabelPopupDecorator : Nevron.UI.WinForm.Controls.NShadowDecorator {
/// <summary>
/// Header and footer elements are painted by hand in OnPaint. They auto-size both ways, and their
/// text and image are aligned to the top left.
/// </summary>
internal Nevron.UI.NLabelElement HeaderLabel;

	internal Nevron.UI.NLabelElement FooterLabel;

	/// <summary>
	/// This guards the label disposal so that a second Dispose call does not dispose them again.
	/// </summary>
	internal bool IsDisposed;

	/// <summary>
	/// When this is null, ApplyAnchoredBounds leaves the popup's bounds unchanged.
	/// </summary>
	internal System.Windows.Forms.Control AnchorControl;

	/// <summary>
	/// Measured content width plus 9, recorded on each anchored layout.
	/// </summary>
	internal int ContentWidth;

	internal System.Drawing.Point AnchorOffset;

	internal LabelPopupDecorator() {
		((System.Windows.Forms.Control)this).Dock = System.Windows.Forms.DockStyle.None;
		HeaderLabel = new Nevron.UI.NLabelElement();
		((Nevron.UI.NBoundableElement)HeaderLabel).AutoSizeMask = Nevron.UI.AutoSizeMask.Width | Nevron.UI.AutoSizeMask.Height;
		((Nevron.UI.NImageAndTextItem)HeaderLabel).TreatAsOneEntity = false;
		((Nevron.UI.NImageAndTextItem)HeaderLabel).TextAlign = System.Drawing.ContentAlignment.TopLeft;
		((Nevron.UI.NImageAndTextItem)HeaderLabel).ImageAlign = System.Drawing.ContentAlignment.TopLeft;
		FooterLabel = new Nevron.UI.NLabelElement();
		((Nevron.UI.NBoundableElement)FooterLabel).AutoSizeMask = Nevron.UI.AutoSizeMask.Width | Nevron.UI.AutoSizeMask.Height;
		((Nevron.UI.NImageAndTextItem)FooterLabel).TreatAsOneEntity = false;
		((Nevron.UI.NImageAndTextItem)FooterLabel).TextAlign = System.Drawing.ContentAlignment.TopLeft;
		((Nevron.UI.NImageAndTextItem)FooterLabel).ImageAlign = System.Drawing.ContentAlignment.TopLeft;
		// Double buffering together with all-in-WM_PAINT painting avoids flicker from the separate
		// background erase.
		base.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint | System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
		base.UpdateStyles();
	}

	internal void Redraw() {
		((System.Windows.Forms.Control)this).Invalidate();
	}

	protected override void Dispose(bool disposing) {
		if (disposing && !IsDisposed) {
			if (FooterLabel != null) {
				((Nevron.UI.NDisposableObject)FooterLabel).Dispose();
			}
			if (HeaderLabel != null) {
				((Nevron.UI.NDisposableObject)HeaderLabel).Dispose();
			}
		}
		IsDisposed = true;
		base.Dispose(disposing);
	}
	/// <summary>
	/// The popup is placed three quarters of a cursor height below the pointer, and a 32x32 cursor
	/// is assumed when none is current. For example, with a 32-high cursor, the pointer at
	/// (100,500), a popup 80 high and a screen bottom of 560: 524+80 exceeds 560, so Y flips above
	/// the pointer to 500-80-2=418. X is clamped so the popup stays within the virtual screen
	/// horizontally.
	/// </summary>
	internal System.Drawing.Rectangle GetPopupLocation(System.Drawing.Size popupSize) {
		System.Drawing.Size size;
		System.Drawing.Rectangle virtualScreen = NUIManager.VirtualScreen;
		System.Windows.Forms.Cursor current = System.Windows.Forms.Cursor.Current;
		if (current != null) {
			size = current.Size;
		} else {
			size = new System.Drawing.Size(32, 32);
		}
		System.Drawing.Point mousePosition = System.Windows.Forms.Control.MousePosition;
		int num = 3 * (size.Height / 4);
		int x = mousePosition.X;
		int num2 = mousePosition.Y + num;
		x = System.Math.Min(virtualScreen.Right - popupSize.Width - 1, x);
		x = System.Math.Max(virtualScreen.Left, x);
		if (num2 + popupSize.Height > virtualScreen.Bottom) {
			num2 = mousePosition.Y - popupSize.Height - 2;
		}
		return new System.Drawing.Rectangle(new System.Drawing.Point(x, num2), popupSize);
	}

	/// <summary>
	/// The header starts at (5,6), and the footer starts at the header's bottom edge. Both heights
	/// come from the labels' cached preferred sizes, so ComputeContentSize should have run first.
	/// </summary>
	internal void LayoutLabels() {
		System.Drawing.Size size = ((System.Windows.Forms.Control)this).Size;
		Nevron.GraphicsCore.NSize preferredSize = ((Nevron.UI.NBoundableElement)HeaderLabel).PreferredSize;
		Nevron.GraphicsCore.NSize preferredSize2 = ((Nevron.UI.NBoundableElement)FooterLabel).PreferredSize;
		((Nevron.UI.NBoundableElement)HeaderLabel).Bounds = new Nevron.GraphicsCore.NRectangle(5, 6, size.Width - 5, preferredSize.Height);
		((Nevron.UI.NBoundableElement)FooterLabel).Bounds = new Nevron.GraphicsCore.NRectangle(5, ((Nevron.UI.NBoundableElement)HeaderLabel).Bottom, size.Width - 10, preferredSize2.Height);
	}

	/// <summary>
	/// Render caches are cleared first so that the preferred sizes reflect the current text. For
	/// example, a 120x16 header and a 90x14 footer give 130x40 (max width + 10, summed heights +
	/// 10). When both labels are empty, Size.Empty is returned.
	/// </summary>
	internal System.Drawing.Size ComputeContentSize(Nevron.GraphicsCore.NSize availableSize) {
		((Nevron.UI.NVisualElement)HeaderLabel).ClearRenderCache();
		((Nevron.UI.NVisualElement)FooterLabel).ClearRenderCache();
		Nevron.GraphicsCore.NSize preferredSize = ((Nevron.UI.NBoundableElement)HeaderLabel).GetPreferredSize(availableSize);
		Nevron.GraphicsCore.NSize preferredSize2 = ((Nevron.UI.NBoundableElement)FooterLabel).GetPreferredSize(availableSize);
		if (preferredSize.IsEmpty && preferredSize2.IsEmpty) {
			return System.Drawing.Size.Empty;
		}
		return new System.Drawing.Size(System.Math.Max(preferredSize.Width, preferredSize2.Width) + 10, preferredSize.Height + preferredSize2.Height + 10);
	}

	protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
		System.Drawing.Graphics graphics = e.Graphics;
		// The default paint context is shared. It is loaded with this Graphics and the shared
		// device here, then detached and reset at the end.
		Nevron.UI.NPaintContext paintContext = Nevron.UI.NPaintContext.Default;
		paintContext.Initialize(graphics);
		paintContext.Device = SharedDeviceHost.GetSharedDevice();
		paintContext.Device.Attach(graphics);
		// The text fill is reapplied on every paint, so the labels follow the current palette's
		// ControlText colour.
		Nevron.GraphicsCore.NColorFillStyle nColorFillStyle = new Nevron.GraphicsCore.NColorFillStyle((Nevron.GraphicsCore.NColor)new Nevron.GraphicsCore.NArgbColor((System.Drawing.Color)NUIManager.Palette.ControlText));
		((Nevron.UI.NThemableElement)HeaderLabel).Style.TextFillStyle = (Nevron.GraphicsCore.NFillStyle)nColorFillStyle;
		((Nevron.UI.NThemableElement)FooterLabel).Style.TextFillStyle = (Nevron.GraphicsCore.NFillStyle)nColorFillStyle;
		((Nevron.UI.NBoundableElement)HeaderLabel).Width = ((System.Windows.Forms.Control)this).Width;
		Nevron.GraphicsCore.NRectangle deviceBounds = ((Nevron.UI.NBoundableElement)HeaderLabel).DeviceBounds;
		// Each label paints at its own origin. The Graphics and the render transform are shifted
		// to its device bounds, and the shift is undone after it paints.
		graphics.TranslateTransform((float)deviceBounds.X, (float)deviceBounds.Y);
		paintContext.RenderTransform = new Nevron.GraphicsCore.NMatrix2DF((float)deviceBounds.X, (float)deviceBounds.Y);
		((Nevron.UI.NVisualElement)HeaderLabel).Paint(paintContext);
		graphics.TranslateTransform((float)(-deviceBounds.X), (float)(-deviceBounds.Y));
		deviceBounds = ((Nevron.UI.NBoundableElement)FooterLabel).DeviceBounds;
		graphics.TranslateTransform((float)deviceBounds.X, (float)deviceBounds.Y);
		paintContext.RenderTransform = new Nevron.GraphicsCore.NMatrix2DF((float)deviceBounds.X, (float)deviceBounds.Y);
		((Nevron.UI.NVisualElement)FooterLabel).Paint(paintContext);
		graphics.TranslateTransform((float)(-deviceBounds.X), (float)(-deviceBounds.Y));
		paintContext.Device.Detach();
		paintContext.Reset();
	}

	/// <summary>
	/// Takes an anchor 300 wide with its bottom at 400, content of 130x40, a shadow OffsetY of 3
	/// and a zero AnchorOffset. The size is 291x43, and Y = 400-43+3 = 360, so the popup hugs the
	/// anchor's bottom edge. The order matters: bounds come first, then the region and the label
	/// layout, then the repaint.
	/// </summary>
	internal System.Drawing.Rectangle ApplyAnchoredBounds(Nevron.GraphicsCore.NSize availableSize) {
		System.Drawing.Rectangle result;
		if (AnchorControl != null) {
			System.Drawing.Point point;
			System.Drawing.Size size = ComputeContentSize(availableSize);
			ContentWidth = size.Width + 9;
			System.Drawing.Size size2 = new System.Drawing.Size(AnchorControl.Width - 9, size.Height + base.ShadowInfo.OffsetY);
			point = new System.Drawing.Point(6 + AnchorOffset.X, AnchorControl.Bounds.Bottom - size2.Height + base.ShadowInfo.OffsetY + AnchorOffset.Y);
			System.Drawing.Rectangle rectangle = new System.Drawing.Rectangle(point, size2);
			((System.Windows.Forms.Control)this).Bounds = rectangle;
			ApplyRoundedRegion(size2);
			LayoutLabels();
			((System.Windows.Forms.Control)this).Invalidate();
			result = rectangle;
		} else {
			result = ((System.Windows.Forms.Control)this).Bounds;
		}
		return result;
	}
	/// <summary>
	/// With zero rounding the region is removed and the popup is rectangular. Otherwise the outline
	/// is built from four corner arcs joined by straight edges. The path is disposed once the
	/// Region has been built from it.
	/// </summary>
	internal void ApplyRoundedRegion(System.Drawing.Size regionSize) {
		if (base.StrokeInfo.Rounding == 0) {
			((System.Windows.Forms.Control)this).Region = null;
			return;
		}
		int width = regionSize.Width;
		int height = regionSize.Height;
		System.Drawing.Drawing2D.GraphicsPath graphicsPath = new System.Drawing.Drawing2D.GraphicsPath();
		System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, 4, 4);
		graphicsPath.AddArc(rect, 180f, 90f);
		graphicsPath.AddLine(2, 0, width - 2, 0);
		rect = new System.Drawing.Rectangle(width - 4, 0, 4, 14);
		graphicsPath.AddArc(rect, 270f, 90f);
		graphicsPath.AddLine(width, 2, width, height - 2);
		rect = new System.Drawing.Rectangle(width - 4, height - 4 - 1, 3, 4);
		graphicsPath.AddArc(rect, 0f, 90f);
		graphicsPath.AddLine(width - 2, height, 0, height);
		rect = new System.Drawing.Rectangle(0, height - 4 - 1, 4, 4);
		graphicsPath.AddArc(rect, 90f, 90f);
		graphicsPath.AddLine(0, height - 4, 0, 2);
		graphicsPath.CloseAllFigures();
		((System.Windows.Forms.Control)this).Region = new System.Drawing.Region(graphicsPath);
		graphicsPath.Dispose();
	}

}
/// <summary>
/// Creates one Nevron 2D device on first use from a paint context over a 1x1 bitmap. That device is
/// kept in a static field and is reused by every later popup paint.
/// </summary>
class SharedDeviceHost : Nevron.UI.WinForm.NUIElementHost {
    private static Nevron.GraphicsCore.N2DDevice sharedDevice;
    public static Nevron.GraphicsCore.N2DDevice GetSharedDevice() {
        if (sharedDevice == null) {
            System.Drawing.Bitmap image = new System.Drawing.Bitmap(1, 1);
            sharedDevice = new SharedDeviceHost().CreatePaintContext(System.Drawing.Graphics.FromImage(image), new NRectangle(0, 0, 8, 8), new NRectangle(0, 0, 8, 8)).Device;
        }
        return sharedDevice;
    }

    protected override NPaintContext CreatePaintContext(System.Drawing.Graphics graphics, Nevron.GraphicsCore.NRectangle paintRect, Nevron.GraphicsCore.NRectangle clipRect) {
        return base.CreatePaintContext(graphics, paintRect, clipRect);
    }
}
