/*
 * Lets the user reorder the items of a Nevron gallery panel by dragging one vertically with the
 * left mouse button, and keeps the owning ProjectFile's Scenarios list in the same order. Mouse
 * down picks the candidate item and records the press point. Mouse move arms the drag after 5
 * pixels of vertical travel, starts a 20 ms timer that scrolls near the top and bottom edges, and
 * repaints. OnPaint then draws a dashed insertion line and a translucent copy of the item's label,
 * placed by helpers that recompute the label's image and text bounds. Mouse up turns the drop slot
 * into a new index, moves the gallery item, repeats the move on the scenarios and raises the
 * item-moved callback; draggedItem, isDragging and mouseDownPoint carry the drag state between
 * these handlers.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;

public class GalleryDragPanel : NGalleryPanel
{
	/// <summary>
	/// Signature of the callbacks run after a successful reorder; the event args carry the moved
	/// item and its index before the move.
	/// </summary>
	public delegate void ItemMovedHandler(object sender, GalleryItemEventArgs e);

	/// <summary>
	/// Item picked as drag candidate on left mouse down; null when no drag is in progress, and
	/// cleared after every mouse up.
	/// </summary>
	private NGalleryItem draggedItem;

	/// <summary>
	/// Set once the pointer has moved more than 5 pixels vertically from the press point; mouse up
	/// only reorders when it is set.
	/// </summary>
	private bool isDragging;

	/// <summary>
	/// Client-space press point, used for the 5 pixel drag threshold and as the horizontal origin
	/// for shifting the dragged copy.
	/// </summary>
	private Point mouseDownPoint;

	private Timer playTimer;

	/// <summary>
	/// Project whose Scenarios list is kept in the same order as the gallery items; while null,
	/// only the gallery is reordered.
	/// </summary>
	private ProjectFile owner;

	/// <summary>
	/// Multicast delegate built up by AddItemMovedHandler and RemoveItemMovedHandler.
	/// </summary>
	private ItemMovedHandler itemMoved;

	/// <summary>
	/// Index of an item that mouse down will not offer for dragging; the default of -1 matches no
	/// item.
	/// </summary>
	private int dragIndex = -1;

	internal ProjectFile GetOwner()
	{
		return owner;
	}

	internal void SetOwner(ProjectFile projectFile)
	{
		owner = projectFile;
	}

	/// <summary>
	/// The CompareExchange loop retries Combine until no other thread has replaced the delegate
	/// between the read and the write, so concurrent subscriptions cannot overwrite each other.
	/// </summary>
	public void AddItemMovedHandler(ItemMovedHandler handler)
	{
		ItemMovedHandler current = itemMoved;
		ItemMovedHandler previous;
		do
		{
			previous = current;
			ItemMovedHandler combined = (ItemMovedHandler)Delegate.Combine(previous, handler);
			current = System.Threading.Interlocked.CompareExchange(ref itemMoved, combined, previous);
		}
		while (current != previous);
	}

	/// <summary>
	/// Same retry loop as AddItemMovedHandler, using Delegate.Remove instead of Combine.
	/// </summary>
	public void RemoveItemMovedHandler(ItemMovedHandler handler)
	{
		ItemMovedHandler current = itemMoved;
		ItemMovedHandler previous;
		do
		{
			previous = current;
			ItemMovedHandler remaining = (ItemMovedHandler)Delegate.Remove(previous, handler);
			current = System.Threading.Interlocked.CompareExchange(ref itemMoved, remaining, previous);
		}
		while (current != previous);
	}

	protected virtual void OnItemMoved(GalleryItemEventArgs e)
	{
		itemMoved?.Invoke(this, e);
	}

	internal int GetDragIndex()
	{
		return dragIndex;
	}

	internal void SetDragIndex(int index)
	{
		dragIndex = index;
	}

	/// <summary>
	/// Turns off the shadow, uses a plain fill and hides the focus rectangle. OnMouseDown only
	/// starts drags while ItemLayout keeps the default value set here. The timer is created
	/// disabled and OnMouseMove turns it on.
	/// </summary>
	public GalleryDragPanel()
	{
		base.ShadowInfo.Draw = false;
		base.FillInfo.FillStyle = FillStyle.PlainColor;
		base.FillInfo.Draw = true;
		base.ShowFocusRect = false;
		base.ItemLayout = default(GalleryPanelLayout);
		playTimer = new Timer();
		playTimer.Interval = 20;
		playTimer.Tick += PlayTimer_Tick;
	}

	/// <summary>
	/// Runs every 20 ms during a drag and stops itself once the left button is no longer held. A
	/// pointer within half an item height of the top scrolls up one item height, clamped at 0. A
	/// pointer within half an item height of the bottom scrolls down one item height, clamped at
	/// Items.Count * ItemHeight - Height. Example: 10 items of 30 pixels in a 200 pixel panel give
	/// a maximum of 100, so scrolling down from 90 stops at 100.
	/// </summary>
	private void PlayTimer_Tick(object sender, EventArgs e)
	{
		if (Control.MouseButtons != MouseButtons.Left)
		{
			playTimer.Enabled = false;
			return;
		}
		Point location = Control.MousePosition;
		location = PointToClient(location);
		if (location.Y < base.ItemSize.Height / 2)
		{
			int scroll = base.ScrollAmount.Height - base.ItemSize.Height;
			if (scroll < 0)
			{
				scroll = 0;
			}
			// Refresh is skipped when the clamp leaves the offset unchanged, so a pointer held at
			// the top edge does not repaint every tick.
			if (scroll != base.ScrollAmount.Height)
			{
				base.ScrollAmount = new Nevron.GraphicsCore.NSize(base.ScrollAmount.Width, scroll);
				Refresh();
			}
		}
		else
		{
			if (location.Y <= Height - base.ItemSize.Height / 2)
			{
				return;
			}
			int scroll = base.ScrollAmount.Height + base.ItemSize.Height;
			if (scroll > base.Items.Count * base.ItemSize.Height - Height)
			{
				scroll = Math.Max(0, base.Items.Count * base.ItemSize.Height - Height);
			}
			if (scroll != base.ScrollAmount.Height)
			{
				base.ScrollAmount = new Nevron.GraphicsCore.NSize(base.ScrollAmount.Width, scroll);
				Refresh();
			}
		}
	}

	protected override void OnResize(EventArgs e)
	{
		base.OnResize(e);
		AdjustSizes();
	}

	/// <summary>
	/// Stretches items to the panel width. When all items fit vertically (count * item height &lt;
	/// Height), it leaves 2 scaled pixels; otherwise it leaves 19. Example: 5 items of 30 pixels in
	/// a 200 pixel panel total 150, so the width is Width - ScaleHorizontal(2). The local named
	/// width holds the total item height until it is reassigned.
	/// </summary>
	private void AdjustSizes()
	{
		if (base.Items.Count > 0)
		{
			int width = base.Items.Count * base.ItemSize.Height;
			if (width < Height)
			{
				width = base.Width - AppHelpers.ScaleHorizontal(2);
			}
			else
			{
				width = base.Width - AppHelpers.ScaleHorizontal(19);
			}
			base.ItemSize = new Nevron.GraphicsCore.NSize(width, base.ItemSize.Height);
		}
	}

	/// <summary>
	/// Draws the drag feedback on top of the normal paint. It draws nothing unless the left button
	/// is down, a candidate exists and the pointer is more than 5 pixels from the press point
	/// vertically. Exceptions are written to the console rather than thrown out of the paint
	/// handler.
	/// </summary>
	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		try
		{
			if (Control.MouseButtons != MouseButtons.Left || draggedItem == null)
			{
				return;
			}
			Graphics graphics = e.Graphics;
			Pen pen = new Pen(NUIManager.Palette.ControlBorder);
			Point location = Control.MousePosition;
			location = PointToClient(location);
			if (Math.Abs(location.Y - mouseDownPoint.Y) <= 5)
			{
				return;
			}
			int lineY;
			int value = GetDropIndex(out lineY);
			// A drop line past the bottom edge is moved up one item when that row is less than one
			// item height from the bottom; otherwise it is pinned 2 pixels above the bottom. A
			// line at or above the top is moved to y = 1 so it stays visible.
			if (lineY > Height - 2)
			{
				int previousLineY = lineY - base.ItemSize.Height;
				if (Height - previousLineY < base.ItemSize.Height)
				{
					lineY = previousLineY;
				}
				else
				{
					lineY = Height - 2;
				}
			}
			if (lineY <= 0)
			{
				lineY = 1;
			}
			pen.DashStyle = DashStyle.Dash;
			// Slots equal to the dragged index or one past it would leave the item where it is, so
			// no line is drawn for them. Example: dragging item 2 shows no line at slot 2 or slot
			// 3.
			if (value >= 0 && (value < draggedItem.Index || value > draggedItem.Index + 1))
			{
				graphics.DrawLine(pen, 3, lineY, base.ItemSize.Width + 1, lineY);
			}
			lineY = location.Y;
			// The translucent copy is the label's size, centred vertically on the pointer, and
			// shifted sideways by how far the pointer has moved horizontally since the press.
			Nevron.GraphicsCore.NRectangle ghostBounds = new Nevron.GraphicsCore.NRectangle(0, lineY - base.ItemSize.Height / 2, draggedItem.Label.Bounds.Width, draggedItem.Label.Bounds.Height);
			ghostBounds.Offset(location.X - mouseDownPoint.X, 0);
			SolidBrush solidBrush = new SolidBrush(Color.FromArgb(128, 128, 128, 128));
			graphics.FillRectangle(solidBrush, ghostBounds.X, ghostBounds.Y, ghostBounds.Width, ghostBounds.Height);
			Nevron.UI.NPaintContext paintContext = new Nevron.UI.NPaintContext(graphics);
			NThemeStyle style = (NThemeStyle)draggedItem.Label.Style.Clone();
			paintContext.Styles.Push(style);
			paintContext.Device = new Nevron.GraphicsCore.N2DDeviceGDI(graphics, new Nevron.GraphicsCore.NResolution(graphics));
			// The label's image and text bounds come out relative to the item, so their Y is added
			// to the copy's top and they get the same horizontal shift.
			LayoutImageAndText(paintContext, draggedItem.Label, out var imageBounds, out var textBounds);
			if (draggedItem.Label.Image != null && draggedItem.Label.ItemStyle != ItemStyle.TextOnly && !imageBounds.IsEmpty)
			{
				imageBounds.Y = ghostBounds.Y + imageBounds.Y;
				imageBounds.Offset(location.X - mouseDownPoint.X, 0);
				Image image = draggedItem.Label.Image;
				// The image is drawn in grayscale so the copy stands apart from the real item.
				image = AppHelpers.ToGrayscaleBitmap(image);
				graphics.DrawImage(image, imageBounds.ToRectangle());
			}
			if (!string.IsNullOrEmpty(draggedItem.Label.Text) && draggedItem.Label.ItemStyle != ItemStyle.ImageOnly && textBounds.Width > 8)
			{
				textBounds.Y = ghostBounds.Y + textBounds.Y;
				textBounds.Offset(location.X - mouseDownPoint.X, 0);
				// For HTML text, a non-leading font color value is replaced with #ffffff, and the
				// whole text is wrapped in a white font tag before drawing. Plain text is drawn
				// with the same half-transparent gray brush as the backdrop, using the label's own
				// format and font.
				if (draggedItem.Label.Style.TextRenderMode == TextRenderMode.GdiPlusHtmlText)
				{
					string text = draggedItem.Label.Text;
					string fontTag = "<font color='";
					value = text.IndexOf(fontTag);
					int quoteIndex = value + fontTag.Length + 1;
					if (quoteIndex < text.Length)
					{
						quoteIndex = text.IndexOf("'", quoteIndex);
					}
					else
					{
						quoteIndex = -1;
					}
					if (value > 0 && quoteIndex > value)
					{
						text = ((value != 0) ? string.Concat(text.Substring(0, value), fontTag) : fontTag);
						text += "#ffffff";
						text += draggedItem.Label.Text.Substring(quoteIndex);
					}
					string richText = (text = $"<font color='#ffffff'>{text}</font>");
					NTextRenderer.DrawRichText(paintContext, textBounds, richText, paintContext.Style, TextOrientation.Horizontal);
				}
				else
				{
					StringFormat stringFormat = new StringFormat();
					draggedItem.Label.Style.GdiPlusTextFormat.Apply(stringFormat);
					graphics.DrawString(draggedItem.Label.Text, draggedItem.Label.Style.FontInfo.ToFont(), solidBrush, textBounds.ToRectangleF(), stringFormat);
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Recomputes where the item paints its image and text inside its content rectangle. First it
	/// finds the image size, then the text area left after the image and spacing, then the text
	/// size: measured, raised to MinimumTextSize, swapped for vertical orientations and clamped to
	/// the text area. When ImageTextRelation is not None, the combined block is placed by the
	/// RTL-adjusted ContentAlign. Image and text bounds are then taken from that block.
	/// </summary>
	private void LayoutImageAndText(Nevron.UI.NPaintContext paintContext, NImageAndTextItem item, out Nevron.GraphicsCore.NRectangle imageBounds, out Nevron.GraphicsCore.NRectangle textBounds)
	{
		System.Windows.Forms.RightToLeft rightToLeft = item.RightToLeft;
		ImageTextRelation imageTextRelation = item.ImageTextRelation;
		Image currentImage = item.CurrentImage;
		string text = item.Text;
		Nevron.GraphicsCore.NSize minimumTextSize = item.MinimumTextSize;
		Nevron.GraphicsCore.NRectangle contentRectangle = item.GetContentRectangle();
		Nevron.GraphicsCore.NSize imageSize;
		// No image, or TextOnly style, gives an empty image size, so no room is reserved for an
		// image and no spacing is added.
		if (currentImage == null)
		{
			imageSize = Nevron.GraphicsCore.NSize.Empty;
		}
		else if (item.ItemStyle == ItemStyle.TextOnly)
		{
			imageSize = Nevron.GraphicsCore.NSize.Empty;
		}
		else
		{
			imageSize = item.ImageSize;
		}
		int spacing = 0;
		if (imageTextRelation != ImageTextRelation.None)
		{
			spacing = ((!(imageSize == Nevron.GraphicsCore.NSize.Empty)) ? item.ImageTextSpacing : 0);
		}
		Nevron.GraphicsCore.NRectangle textArea = GetTextArea(item, contentRectangle, imageSize, imageTextRelation, spacing);
		// The item's property storage is read by reflection from a non-public field declared on
		// NVisualElement; MeasureText uses it as a cache.
		Nevron.Collections.NSequentialPropertyStorage propertyStorage = (Nevron.Collections.NSequentialPropertyStorage)AppHelpers.GetPrivateFieldValue(item, "", typeof(NVisualElement));
		Nevron.GraphicsCore.NSize textSize = MeasureText(paintContext, item, text, textArea, propertyStorage);
		textSize.Width = Math.Max(minimumTextSize.Width, textSize.Width);
		textSize.Height = Math.Max(minimumTextSize.Height, textSize.Height);
		TextOrientation textOrientation = item.TextOrientation;
		if (textOrientation == TextOrientation.Downward || textOrientation == TextOrientation.Upward)
		{
			textSize = new Nevron.GraphicsCore.NSize(textSize.Height, textSize.Width);
		}
		textSize.Width = Math.Min(textSize.Width, textArea.Width);
		textSize.Height = Math.Min(textSize.Height, textArea.Height);
		Nevron.GraphicsCore.NRectangle combinedBounds = Nevron.GraphicsCore.NRectangle.Empty;
		bool treatAsOneEntity = false;
		if (imageTextRelation != ImageTextRelation.None)
		{
			// Spacing is recomputed here and applies only when both text and image are non-empty,
			// so a lone image or lone text is not pushed off-centre.
			spacing = ((!(textSize != Nevron.GraphicsCore.NSize.Empty) || !(imageSize != Nevron.GraphicsCore.NSize.Empty)) ? 0 : item.ImageTextSpacing);
			Nevron.GraphicsCore.NSize combinedSize = GetCombinedSize(imageSize, textSize, spacing, imageTextRelation);
			treatAsOneEntity = item.TreatAsOneEntity;
			ContentAlignment alignment = NLayoutHelper.RtlTranslateContent(rightToLeft, item.ContentAlign);
			combinedBounds = NLayoutHelper.GetContentBounds(contentRectangle, combinedSize, alignment);
		}
		imageBounds = GetImageBounds(item, rightToLeft, currentImage, contentRectangle, combinedBounds, imageSize, treatAsOneEntity);
		textBounds = GetTextBounds(item, rightToLeft, textArea, combinedBounds, contentRectangle, textSize, imageSize, treatAsOneEntity, spacing);
		// The style's text offset always moves the text, but it moves the image only when image
		// and text are treated as one block.
		if (paintContext.Style != null)
		{
			Nevron.GraphicsCore.NPoint textOffset = paintContext.Style.TextOffset;
			textBounds.Offset(textOffset.X, textOffset.Y);
			if (treatAsOneEntity)
			{
				imageBounds.Offset(textOffset.X, textOffset.Y);
			}
		}
	}

	/// <summary>
	/// Returns the bounding size of image and text placed side by side or stacked, per the
	/// relation. Example: a 16x16 image, 40x12 text and 4 spacing give 60x16 for the side-by-side
	/// relations and 40x32 for the stacked ones. If either size is empty, the other is returned
	/// unchanged.
	/// </summary>
	private Nevron.GraphicsCore.NSize GetCombinedSize(Nevron.GraphicsCore.NSize imageSize, Nevron.GraphicsCore.NSize textSize, int spacing, ImageTextRelation imageTextRelation)
	{
		if (imageSize == Nevron.GraphicsCore.NSize.Empty)
		{
			return textSize;
		}
		if (textSize == Nevron.GraphicsCore.NSize.Empty)
		{
			return imageSize;
		}
		Nevron.GraphicsCore.NSize result = imageSize;
		switch (imageTextRelation)
		{
		case ImageTextRelation.ImageBeforeText:
		case ImageTextRelation.TextBeforeImage:
			result.Width += textSize.Width + spacing;
			result.Height = Math.Max(result.Height, textSize.Height);
			break;
		case ImageTextRelation.ImageAboveText:
		case ImageTextRelation.TextAboveImage:
			result.Height += textSize.Height + spacing;
			result.Width = Math.Max(result.Width, textSize.Width);
			break;
		}
		return result;
	}

	/// <summary>
	/// When image and text form one block, the image sits against the block edge named by the
	/// relation and is centred on the other axis, then clamped to the content rectangle. Otherwise
	/// it is placed alone in the content rectangle using the RTL-adjusted ImageAlign. A null image
	/// gives an empty rectangle.
	/// </summary>
	private Nevron.GraphicsCore.NRectangle GetImageBounds(NImageAndTextItem item, System.Windows.Forms.RightToLeft rightToLeft, Image image, Nevron.GraphicsCore.NRectangle contentRectangle, Nevron.GraphicsCore.NRectangle combinedBounds, Nevron.GraphicsCore.NSize imageSize, bool treatAsOneEntity)
	{
		if (image == null)
		{
			return Nevron.GraphicsCore.NRectangle.Empty;
		}
		Nevron.GraphicsCore.NRectangle result = Nevron.GraphicsCore.NRectangle.Empty;
		if (treatAsOneEntity)
		{
			switch (item.ImageTextRelation)
			{
			case ImageTextRelation.ImageBeforeText:
				result = new Nevron.GraphicsCore.NRectangle(combinedBounds.X, combinedBounds.Y + (combinedBounds.Height - imageSize.Height) / 2, imageSize.Width, imageSize.Height);
				break;
			case ImageTextRelation.ImageAboveText:
				result = new Nevron.GraphicsCore.NRectangle(combinedBounds.X + (combinedBounds.Width - imageSize.Width) / 2, combinedBounds.Y, imageSize.Width, imageSize.Height);
				break;
			case ImageTextRelation.TextBeforeImage:
				result = new Nevron.GraphicsCore.NRectangle(combinedBounds.Right - imageSize.Width, combinedBounds.Y + (combinedBounds.Height - imageSize.Height) / 2, imageSize.Width, imageSize.Height);
				break;
			case ImageTextRelation.TextAboveImage:
				result = new Nevron.GraphicsCore.NRectangle(combinedBounds.X + (combinedBounds.Width - imageSize.Width) / 2, combinedBounds.Bottom - imageSize.Height, imageSize.Width, imageSize.Height);
				break;
			}
			result.X = Math.Max(result.X, contentRectangle.X);
			result.Y = Math.Max(result.Y, contentRectangle.Y);
			result.Width = Math.Min(result.Width, contentRectangle.Width);
			result.Height = Math.Min(result.Height, contentRectangle.Height);
		}
		else
		{
			result = NLayoutHelper.GetContentBounds(contentRectangle, imageSize, NLayoutHelper.RtlTranslateContent(rightToLeft, item.ImageAlign));
		}
		return result;
	}

	/// <summary>
	/// Places the text on the side of the combined block opposite the image, centred on the other
	/// axis with rounding, then clamped so it does not overlap the image. Example: for
	/// ImageBeforeText, a 60x16 block at (10,5) and 40x12 text give X = 70 - 40 = 30 and Y = 5 + 2
	/// = 7. When the two are not one block, the text is aligned within the text area by TextAlign.
	/// </summary>
	private Nevron.GraphicsCore.NRectangle GetTextBounds(NImageAndTextItem item, System.Windows.Forms.RightToLeft rightToLeft, Nevron.GraphicsCore.NRectangle textArea, Nevron.GraphicsCore.NRectangle combinedBounds, Nevron.GraphicsCore.NRectangle contentRectangle, Nevron.GraphicsCore.NSize textSize, Nevron.GraphicsCore.NSize imageSize, bool treatAsOneEntity, int spacing)
	{
		if (textSize == Nevron.GraphicsCore.NSize.Empty)
		{
			return Nevron.GraphicsCore.NRectangle.Empty;
		}
		Nevron.GraphicsCore.NRectangle result = Nevron.GraphicsCore.NRectangle.Empty;
		if (!treatAsOneEntity)
		{
			return NLayoutHelper.GetContentBounds(textArea, textSize, NLayoutHelper.RtlTranslateContent(rightToLeft, item.TextAlign));
		}
		switch (item.ImageTextRelation)
		{
		case ImageTextRelation.None:
			return NLayoutHelper.GetContentBounds(contentRectangle, textSize, NLayoutHelper.RtlTranslateContent(rightToLeft, item.TextAlign));
		case ImageTextRelation.ImageBeforeText:
		{
			int offset = (int)Nevron.NMath.Round((combinedBounds.Height - textSize.Height) / 2f);
			result = new Nevron.GraphicsCore.NRectangle(combinedBounds.Right - textSize.Width, combinedBounds.Y + offset, textSize.Width, textSize.Height);
			if (treatAsOneEntity)
			{
				result.X = Math.Max(contentRectangle.X + imageSize.Width + spacing, result.X);
				result.Y = Math.Max(contentRectangle.Y, result.Y);
				result.Width = Math.Min(result.Width, combinedBounds.Width - (imageSize.Width + spacing));
				result.Height = Math.Min(contentRectangle.Height, result.Height);
			}
			break;
		}
		case ImageTextRelation.ImageAboveText:
		{
			int offset = (int)Nevron.NMath.Round((combinedBounds.Width - textSize.Width) / 2f);
			result = new Nevron.GraphicsCore.NRectangle(combinedBounds.X + offset, combinedBounds.Bottom - textSize.Height, textSize.Width, textSize.Height);
			if (treatAsOneEntity)
			{
				result.X = Math.Max(contentRectangle.X, result.X);
				result.Y = Math.Max(contentRectangle.Y + imageSize.Height + spacing, result.Y);
				result.Width = Math.Min(result.Width, contentRectangle.Width);
				result.Height = Math.Min(combinedBounds.Height - (imageSize.Height + spacing), result.Height);
			}
			break;
		}
		case ImageTextRelation.TextBeforeImage:
		{
			int offset = (int)Nevron.NMath.Round((combinedBounds.Height - textSize.Height) / 2f);
			result = new Nevron.GraphicsCore.NRectangle(combinedBounds.X, combinedBounds.Y + offset, textSize.Width, textSize.Height);
			if (treatAsOneEntity)
			{
				result.X = Math.Max(contentRectangle.X, result.X);
				result.Y = Math.Max(contentRectangle.Y, result.Y);
				result.Width = Math.Min(result.Width, combinedBounds.Width - (imageSize.Width + spacing));
				result.Height = Math.Min(contentRectangle.Height, result.Height);
			}
			break;
		}
		case ImageTextRelation.TextAboveImage:
		{
			int offset = (int)Nevron.NMath.Round((combinedBounds.Width - textSize.Width) / 2f);
			result = new Nevron.GraphicsCore.NRectangle(combinedBounds.X + offset, combinedBounds.Y, textSize.Width, textSize.Height);
			if (treatAsOneEntity)
			{
				result.X = Math.Max(contentRectangle.X, result.X);
				result.Y = Math.Max(contentRectangle.Y, result.Y);
				result.Width = Math.Min(result.Width, contentRectangle.Width);
				result.Height = Math.Min(combinedBounds.Height - (imageSize.Height + spacing), result.Height);
			}
			break;
		}
		}
		return result;
	}

	/// <summary>
	/// Returns an empty size for ImageOnly items and for null or empty text. Otherwise it takes the
	/// item's cached measurement, or measures through the item's non-public MeasureText with an
	/// empty rectangle and caches the result. That size is returned only if it fits the available
	/// area and a non-empty rectangle stored under the second key is at least as large. In every
	/// other case the text is measured again within the text area.
	/// </summary>
	private Nevron.GraphicsCore.NSize MeasureText(Nevron.UI.NPaintContext paintContext, NImageAndTextItem item, string text, Nevron.GraphicsCore.NRectangle textArea, Nevron.Collections.NSequentialPropertyStorage propertyStorage)
	{
		if (item.ItemStyle == ItemStyle.ImageOnly)
		{
			return Nevron.GraphicsCore.NSize.Empty;
		}
		if (text != null && text.Length != 0)
		{
			bool found = false;
			object value = propertyStorage.GetValue(12, out found);
			Nevron.GraphicsCore.NSize measuredSize;
			if (!found)
			{
				measuredSize = (Nevron.GraphicsCore.NSize)AppHelpers.InvokeNonPublicMethod(item.GetType(), item, "MeasureText", new object[2]
				{
					paintContext,
					Nevron.GraphicsCore.NRectangle.Empty
				}, false, null);
				propertyStorage.SetValue(12, measuredSize);
			}
			else
			{
				measuredSize = (Nevron.GraphicsCore.NSize)value;
			}
			Nevron.GraphicsCore.NSize availableSize;
			// Vertical text is measured along its own axis, so the area's width and height are
			// swapped before the fit check.
			switch (item.TextOrientation)
			{
			case TextOrientation.Downward:
			case TextOrientation.Upward:
				availableSize = new Nevron.GraphicsCore.NSize(textArea.Height, textArea.Width);
				break;
			default:
				availableSize = new Nevron.GraphicsCore.NSize(textArea.Width, textArea.Height);
				break;
			}
			bool boundsFound = false;
			Nevron.GraphicsCore.NSize cachedBoundsSize = ((value = propertyStorage.GetValue(16, out boundsFound)) == null) ? Nevron.GraphicsCore.NSize.Empty : ((Nevron.GraphicsCore.NRectangle)value).Size;
			if (measuredSize.Width <= availableSize.Width && measuredSize.Height <= availableSize.Height && !cachedBoundsSize.IsEmpty && cachedBoundsSize.Width >= measuredSize.Width && cachedBoundsSize.Height >= measuredSize.Height)
			{
				return measuredSize;
			}
			measuredSize = (Nevron.GraphicsCore.NSize)AppHelpers.InvokeNonPublicMethod(item.GetType(), item, "MeasureText", new object[2]
			{
				paintContext,
				textArea
			}, false, null);
			return measuredSize;
		}
		return Nevron.GraphicsCore.NSize.Empty;
	}

	/// <summary>
	/// Removes the image and spacing from the side of the content rectangle that the relation gives
	/// the image, then applies TextMargins. Example: content (0,0,100,20), a 16 pixel wide image
	/// and 4 spacing with ImageBeforeText give (20,0,80,20) before margins.
	/// </summary>
	private Nevron.GraphicsCore.NRectangle GetTextArea(NImageAndTextItem item, Nevron.GraphicsCore.NRectangle contentRectangle, Nevron.GraphicsCore.NSize imageSize, ImageTextRelation imageTextRelation, int spacing)
	{
		Nevron.GraphicsCore.NRectangle result = Nevron.GraphicsCore.NRectangle.Empty;
		switch (imageTextRelation)
		{
		case ImageTextRelation.None:
			result = contentRectangle;
			break;
		case ImageTextRelation.ImageBeforeText:
			result = new Nevron.GraphicsCore.NRectangle(contentRectangle.X + (imageSize.Width + spacing), contentRectangle.Y, contentRectangle.Width - (imageSize.Width + spacing), contentRectangle.Height);
			break;
		case ImageTextRelation.ImageAboveText:
			result = new Nevron.GraphicsCore.NRectangle(contentRectangle.X, contentRectangle.Y + (imageSize.Height + spacing), contentRectangle.Width, contentRectangle.Height - (imageSize.Height + spacing));
			break;
		case ImageTextRelation.TextBeforeImage:
			result = new Nevron.GraphicsCore.NRectangle(contentRectangle.X, contentRectangle.Y, contentRectangle.Width - (imageSize.Width + spacing), contentRectangle.Height);
			break;
		case ImageTextRelation.TextAboveImage:
			result = new Nevron.GraphicsCore.NRectangle(contentRectangle.X, contentRectangle.Y, contentRectangle.Width, contentRectangle.Height - (imageSize.Height + spacing));
			break;
		}
		return NLayoutHelper.ApplyPadding(result, item.TextMargins);
	}

	/// <summary>
	/// Maps the pointer to an insertion slot from 0 to Items.Count and the y of the line to draw
	/// there. With fewer than two items it returns -1, so nothing can be reordered.
	/// </summary>
	private int GetDropIndex(out int lineY)
	{
		lineY = 0;
		int result = -1;
		Point mouse = Control.MousePosition;
		mouse = PointToClient(mouse);
		int itemTop = base.ScrollAmount.Height;
		if (base.Items.Count > 1)
		{
			// Finds the first item whose top is at or below the client top. Example: 30 pixel
			// items scrolled by 70 give index 2 with 10 pixels left over, so index becomes 3 with
			// its top at y = 20.
			int index = itemTop / base.ItemSize.Height;
			itemTop -= base.ItemSize.Height * index;
			if (itemTop > 0)
			{
				index++;
				itemTop = base.ItemSize.Height - itemTop;
			}
			// A pointer at or above the top selects the first whole item's slot. A pointer below
			// the last item selects the end slot. Otherwise the upper half of an item means the
			// slot before it and the lower half the slot after it. A pointer inside the partly
			// hidden item above leaves -1.
			if (mouse.Y <= 0)
			{
				result = index;
			}
			else if (mouse.Y > itemTop + (base.Items.Count - index) * base.ItemSize.Height)
			{
				result = base.Items.Count;
				lineY = itemTop + (base.Items.Count - index) * base.ItemSize.Height;
			}
			else
			{
				while (index < base.Items.Count)
				{
					if (mouse.Y >= itemTop && mouse.Y < itemTop + base.ItemSize.Height)
					{
						if (mouse.Y <= itemTop + base.ItemSize.Height / 2)
						{
							result = index;
							lineY = itemTop;
						}
						else
						{
							result = index + 1;
							lineY = itemTop + base.ItemSize.Height;
						}
						break;
					}
					itemTop += base.ItemSize.Height;
					index++;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Completes a drag. The finally block clears the candidate and repaints even when the move
	/// throws, which removes the line and the dragged copy.
	/// </summary>
	protected override void OnMouseUp(MouseEventArgs e)
	{
		base.OnMouseUp(e);
		try
		{
			if (draggedItem != null && e.Button == MouseButtons.Left && isDragging)
			{
				int newIndex = GetDropIndex(out int _);
				// Slots after the dragged item shift down by one once it is removed. Example: with
				// A, B, C, D, dropping A at slot 3 gives index 2, and the order becomes B, C, A,
				// D. A slot one past the item therefore becomes its own index and causes no move.
				if (newIndex > draggedItem.Index)
				{
					newIndex--;
				}
				if (newIndex >= 0 && newIndex != draggedItem.Index)
				{
					int oldIndex = draggedItem.Index;
					draggedItem.Selected = false;
					base.Items.Remove(draggedItem);
					TableGalleryItem.Deselect(draggedItem);
					// Each gallery move is repeated on the owner's Scenarios list, so scenario
					// positions keep matching item positions.
					if (newIndex >= base.Items.Count)
					{
						base.Items.Add(draggedItem);
						MoveScenarioToEnd(oldIndex);
					}
					else
					{
						base.Items.Insert(newIndex, draggedItem);
						if (newIndex == 0)
						{
							MoveScenarioToFront(oldIndex);
						}
						else if (newIndex > oldIndex)
						{
							MoveScenarioForward(oldIndex, newIndex);
						}
						else
						{
							MoveScenarioBackward(oldIndex, newIndex);
						}
					}
					// Only the moved item is left selected before subscribers are told its old
					// index.
					base.DeselectAll();
					draggedItem.Selected = true;
					OnItemMoved(new GalleryItemEventArgs(draggedItem, oldIndex));
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			draggedItem = null;
			Refresh();
		}
	}

	/// <summary>
	/// With no button pressed, hover is driven by hand through NGalleryItem's non-public
	/// OnMouseLeave and OnMouseEnter. The first item currently over, highlighted or pressed gets
	/// OnMouseLeave if it is not under the pointer, and the item under the pointer gets
	/// OnMouseEnter on every move.
	/// </summary>
	protected override void OnMouseMove(MouseEventArgs e)
	{
		Type itemType = typeof(NGalleryItem);
		base.OnMouseMove(e);
		if (e.Button == MouseButtons.None)
		{
			Nevron.GraphicsCore.NPoint location = new Nevron.GraphicsCore.NPoint(e.X, e.Y);
			NGalleryItem[] items = GetItems(ItemState.Over | ItemState.Highlighted | ItemState.Pressed, true);
			NGalleryItem hoveredItem = ItemFromPoint(location, true);
			if (items != null)
			{
				NGalleryItem previousItem = items[0];
				if (previousItem != hoveredItem)
				{
					itemType.InvokeMember("OnMouseLeave", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, previousItem, new object[0]);
				}
			}
			if (hoveredItem != null)
			{
				itemType.InvokeMember("OnMouseEnter", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, hoveredItem, new object[0]);
			}
		}
		// During a left-button drag, this starts the edge-scroll timer, arms the drop once the
		// pointer passes the 5 pixel threshold and repaints the drag feedback.
		if (e.Button == MouseButtons.Left && draggedItem != null)
		{
			if (!playTimer.Enabled)
			{
				playTimer.Enabled = true;
			}
			if (Math.Abs(e.Location.Y - mouseDownPoint.Y) > 5)
			{
				isDragging = true;
			}
			Refresh();
		}
	}

	/// <summary>
	/// Resets the drag state on each press, but only when ItemLayout is the default. A plain left
	/// or right click selects the item under the pointer. A left press becomes a drag candidate
	/// only when exactly one item is selected and its index differs from the value set by
	/// SetDragIndex.
	/// </summary>
	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);
		if (base.ItemLayout != default(GalleryPanelLayout))
		{
			return;
		}
		draggedItem = null;
		isDragging = false;
		mouseDownPoint = e.Location;
		NGalleryItem item = ItemFromPoint(new Nevron.GraphicsCore.NPoint(e.X, e.Y), true);
		if (item != null)
		{
			if ((e.Button == MouseButtons.Left || e.Button == MouseButtons.Right) && Control.ModifierKeys == Keys.None)
			{
				item.Selected = true;
			}
			if (e.Button == MouseButtons.Left && base.SelectedItems != null && base.SelectedItems.Length == 1 && item.Index != GetDragIndex())
			{
				draggedItem = item;
			}
		}
	}

	private void MoveScenarioToFront(int oldIndex)
	{
		if (owner == null)
		{
			return;
		}
		// Index 0 is already at the front, so only indexes from 1 up to the last scenario are
		// moved.
		if (oldIndex > 0 && oldIndex < GetOwner().Scenarios.Count)
		{
			ProjectScenario item = GetOwner().Scenarios[oldIndex];
			GetOwner().Scenarios.RemoveAt(oldIndex);
			GetOwner().Scenarios.Insert(0, item);
			GetOwner().RefreshLinkedScenarios();
		}
	}

	private void MoveScenarioToEnd(int oldIndex)
	{
		if (owner == null)
		{
			return;
		}
		// The last scenario is already at the end, so only indexes before it are moved.
		if (oldIndex >= 0 && oldIndex < GetOwner().Scenarios.Count - 1)
		{
			ProjectScenario item = GetOwner().Scenarios[oldIndex];
			GetOwner().Scenarios.RemoveAt(oldIndex);
			GetOwner().Scenarios.Add(item);
			GetOwner().RefreshLinkedScenarios();
		}
	}

	/// <summary>
	/// Shifts the scenarios between the two indexes down by one and puts the moved one at newIndex.
	/// Example: moving from 1 to 3 turns a, b, c, d, e into a, c, d, b, e, which matches removing
	/// the item and inserting it at 3.
	/// </summary>
	private void MoveScenarioForward(int oldIndex, int newIndex)
	{
		if (owner != null && oldIndex != newIndex && oldIndex >= 0 && oldIndex < newIndex)
		{
			ProjectScenario scenario = GetOwner().Scenarios[oldIndex];
			int i;
			for (i = oldIndex; i < newIndex; i++)
			{
				GetOwner().Scenarios[i] = GetOwner().Scenarios[i + 1];
			}
			GetOwner().Scenarios[i] = scenario;
			GetOwner().RefreshLinkedScenarios();
		}
	}

	/// <summary>
	/// Shifts the scenarios between the two indexes up by one and puts the moved one at newIndex.
	/// Example: moving from 3 to 1 turns a, b, c, d into a, d, b, c.
	/// </summary>
	private void MoveScenarioBackward(int oldIndex, int newIndex)
	{
		if (owner != null && oldIndex != newIndex && newIndex >= 0 && oldIndex > newIndex)
		{
			ProjectScenario scenario = GetOwner().Scenarios[oldIndex];
			int i;
			for (i = oldIndex; i > newIndex; i--)
			{
				GetOwner().Scenarios[i] = GetOwner().Scenarios[i - 1];
			}
			GetOwner().Scenarios[i] = scenario;
			GetOwner().RefreshLinkedScenarios();
		}
	}
}
