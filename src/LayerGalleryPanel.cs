/*
 * Shows the layers of a TatukGIS viewer as rows of a Nevron gallery, with the last viewer item at
 * the top. Each row has a checkbox icon that toggles the layer's Active flag, and layers whose
 * name the main form contains also get a lock icon. Rows find their layer through Label.Tag,
 * compared by reference. A left press arms a drag and moving more than 5 pixels confirms it;
 * OnPaint then draws the ghost row and drop line, and OnMouseUp reorders both the rows and
 * Viewer.Items. Map redraws after a toggle or drop wait on redrawTimer until the viewer is idle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using Nevron;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using NQT11;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public partial class LayerGalleryPanel : NGalleryPanel
{
	/// <summary>
	/// Adds a handler without a lock: it combines the handler into a snapshot of the field and
	/// publishes it with CompareExchange only if the field still holds that snapshot, otherwise it
	/// retries with the newer value, so concurrent adds are not lost.
	/// </summary>
	public void AddLayerSelected(LayerGalleryPanel.LayerSelectedHandler handler)
	{
		LayerGalleryPanel.LayerSelectedHandler current = this.layerSelected;
		LayerGalleryPanel.LayerSelectedHandler previous;
		do
		{
			previous = current;
			LayerGalleryPanel.LayerSelectedHandler value = (LayerGalleryPanel.LayerSelectedHandler)Delegate.Combine(previous, handler);
			current = System.Threading.Interlocked.CompareExchange<LayerGalleryPanel.LayerSelectedHandler>(ref this.layerSelected, value, previous);
		}
		while (current != previous);
	}

	/// <summary>
	/// Same retry pattern with Delegate.Remove; removing a handler that is not in the list ends
	/// after one pass with the field unchanged.
	/// </summary>
	public void RemoveLayerSelected(LayerGalleryPanel.LayerSelectedHandler handler)
	{
		LayerGalleryPanel.LayerSelectedHandler current = this.layerSelected;
		LayerGalleryPanel.LayerSelectedHandler previous;
		do
		{
			previous = current;
			LayerGalleryPanel.LayerSelectedHandler value = (LayerGalleryPanel.LayerSelectedHandler)Delegate.Remove(previous, handler);
			current = System.Threading.Interlocked.CompareExchange<LayerGalleryPanel.LayerSelectedHandler>(ref this.layerSelected, value, previous);
		}
		while (current != previous);
	}

	public TGIS_Layer GetCurrentLayer()
	{
		return this.currentLayer;
	}

	/// <summary>
	/// A sublayer of a compound vector layer is replaced by its parent, because rows are tagged
	/// with the parent. Passing null clears the selection. When the target is already current or
	/// one of its direct sublayers, nothing changes and no event is raised.
	/// </summary>
	public void SelectLayer(TGIS_Layer layer)
	{
		TGIS_Layer target = layer;
		if (target != null)
		{
			TGIS_LayerCompoundVector compound = target.ParentLayer as TGIS_LayerCompoundVector;
			if (compound != null)
			{
				target = compound;
			}
		}
		// currentLayer is assigned before the row is selected, so the nested call from
		// OnItemSelectionChanged for the same layer stops here instead of looping.
		if (this.IsSameOrSubLayer(this.currentLayer, target))
		{
			return;
		}
		this.currentLayer = target;
		NGalleryItem selectedItem = null;
		if (this.currentLayer != null)
		{
			int i;
			for (i = 0; i < base.Items.Count; i++)
			{
				if (base.Items[i].Label.Tag == this.currentLayer)
				{
					break;
				}
			}
			// i equals Count when no row carries the layer, such as one filtered out by
			// RebuildItems; the layer still becomes current but no row is selected.
			if (i < base.Items.Count)
			{
				selectedItem = base.Items[i];
			}
		}
		base.DeselectAll();
		if (selectedItem != null)
		{
			selectedItem.Selected = true;
		}
		this.Refresh();
		if (this.layerSelected != null)
		{
			this.layerSelected(this, new EventArgs());
		}
	}

	/// <summary>
	/// True when both references are equal, including both null, or when other is a direct entry of
	/// layer.SubLayers; deeper levels are not searched.
	/// </summary>
	private bool IsSameOrSubLayer(TGIS_Layer layer, TGIS_Layer other)
	{
		if (layer == other)
		{
			return true;
		}
		if (layer != null && layer.SubLayers != null)
		{
			for (int i = 0; i < layer.SubLayers.Count; i++)
			{
				if (layer.SubLayers[i] == other)
				{
					return true;
				}
			}
		}
		return false;
	}

	internal Image GetInactiveIcon()
	{
		return this.inactiveImage;
	}

	internal Image GetActiveIcon()
	{
		return this.activeImage;
	}

	/// <summary>
	/// baseIconSize is at least 16 and larger when ScaleHorizontal(16) returns more. The
	/// auto-scroll timer starts disabled. RenderIcons runs here so the bitmaps exist before any row
	/// is built.
	/// </summary>
	internal LayerGalleryPanel()
	{
		this.baseIconSize = Math.Max(16, AppHelpers.ScaleHorizontal(16));
		base.ShadowInfo.Draw = false;
		base.FillInfo.FillStyle = (FillStyle)1;
		base.FillInfo.Draw = true;
		base.ShowFocusRect = false;
		this.autoScrollTimer = new Timer
		{
			Interval = 20
		};
		this.autoScrollTimer.Tick += this.autoScrollTimer_Tick;
		this.RenderIcons();
		this.redrawTimer = new Timer();
		this.redrawTimer.Tick += this.redrawTimer_Tick;
	}

	/// <summary>
	/// Turns itself off once the left button is released, so it only scrolls during a drag that
	/// OnMouseMove enabled it for.
	/// </summary>
	private void autoScrollTimer_Tick(object sender, EventArgs e)
	{
		if (Control.MouseButtons != MouseButtons.Left)
		{
			this.autoScrollTimer.Enabled = false;
			return;
		}
		Point mousePosition = Control.MousePosition;
		mousePosition = base.PointToClient(mousePosition);
		// Scrolls one item per 20 ms tick while the pointer is above or below the panel. Upward
		// scrolling stops at 0. Downward scrolling stops at the total list height minus the panel
		// height, and never below 0 for a short list.
		if (mousePosition.Y < 0)
		{
			// With 24-pixel rows, a scroll of 30 becomes 6, and a scroll of 10 would give -14,
			// which is clamped to 0.
			int scroll = base.ScrollAmount.Height - base.ItemSize.Height;
			if (scroll < 0)
			{
				scroll = 0;
			}
			if (scroll != base.ScrollAmount.Height)
			{
				base.ScrollAmount = new NSize(base.ScrollAmount.Width, scroll);
				this.Refresh();
				return;
			}
		}
		else if (mousePosition.Y > base.Height)
		{
			int scroll = base.ScrollAmount.Height + base.ItemSize.Height;
			// With 10 rows of 24 pixels in a 100-pixel panel, a step from 130 to 154 is cut back
			// to 140.
			if (scroll > base.Items.Count * base.ItemSize.Height - base.Height)
			{
				scroll = Math.Max(0, base.Items.Count * base.ItemSize.Height - base.Height);
			}
			if (scroll != base.ScrollAmount.Height)
			{
				base.ScrollAmount = new NSize(base.ScrollAmount.Width, scroll);
				this.Refresh();
			}
		}
	}

	/// <summary>
	/// Draws ten bitmaps in the current palette colours. They are square checkbox icons and
	/// double-width lock icons with the glyph in the right half, each in active (with a tick) and
	/// inactive forms, plain or hot (highlight fill), plus two lock-hover forms. Bitmaps are
	/// allocated once and redrawn in place, so rows already showing them pick up the new colours
	/// and the hover code's reference comparisons keep working.
	/// </summary>
	public void RenderIcons()
	{
		base.FillInfo.Color = AppContext.MainForm.color_3;
		SolidBrush highlightBrush = new SolidBrush(NUIManager.Palette.HighlightDark);
		SolidBrush windowBrush = new SolidBrush(NUIManager.Palette.Window);
		Pen pen = new Pen(NUIManager.Palette.ControlBorder);
		// With baseIconSize 16 the box becomes 1,1,13,13, leaving a one-pixel margin.
		Rectangle rect = new Rectangle(0, 0, this.baseIconSize - 1, this.baseIconSize - 1);
		rect.Inflate(-1, -1);
		if (this.activeImage == null)
		{
			this.activeImage = new Bitmap(this.baseIconSize, this.baseIconSize);
		}
		Graphics graphics = Graphics.FromImage(this.activeImage);
		graphics.FillRectangle(windowBrush, rect);
		graphics.DrawRectangle(pen, rect);
		this.DrawCheckMark(graphics);
		if (this.inactiveImage == null)
		{
			this.inactiveImage = new Bitmap(this.baseIconSize, this.baseIconSize);
		}
		graphics = Graphics.FromImage(this.inactiveImage);
		graphics.FillRectangle(windowBrush, rect);
		graphics.DrawRectangle(pen, rect);
		if (this.activeHotImage == null)
		{
			this.activeHotImage = new Bitmap(this.baseIconSize, this.baseIconSize);
		}
		graphics = Graphics.FromImage(this.activeHotImage);
		graphics.FillRectangle(highlightBrush, rect);
		graphics.DrawRectangle(pen, rect);
		this.DrawCheckMark(graphics);
		if (this.inactiveHotImage == null)
		{
			this.inactiveHotImage = new Bitmap(this.baseIconSize, this.baseIconSize);
		}
		graphics = Graphics.FromImage(this.inactiveHotImage);
		graphics.FillRectangle(highlightBrush, rect);
		graphics.DrawRectangle(pen, rect);
		// The glyph is 16 pixels up to an icon size of 24, 24 pixels for sizes 25 to 32, and 32
		// pixels above that. It is scaled into the square that starts at x = baseIconSize.
		Image lockImage = global::PCSWMM.Properties.Resources._16_lock;
		Rectangle srcRect = new Rectangle(0, 0, 16, 16);
		Rectangle lockRect = new Rectangle(this.baseIconSize, 0, this.baseIconSize, this.baseIconSize);
		if (this.baseIconSize > 32)
		{
			lockImage = global::PCSWMM.Properties.Resources._32_lock;
			srcRect = new Rectangle(0, 0, 32, 32);
		}
		else if (this.baseIconSize > 24)
		{
			lockImage = global::PCSWMM.Properties.Resources._24_lock;
			srcRect = new Rectangle(0, 0, 24, 24);
		}
		// With baseIconSize 24 and the 16-pixel glyph, spare is 8 and the lock shifts 2 pixels
		// right; at size 20 it shifts 1, and at size 16 it does not shift.
		int spare = this.baseIconSize - srcRect.Width;
		if (spare > 4)
		{
			lockRect.Offset(2, 0);
		}
		else if (spare > 1)
		{
			lockRect.Offset(1, 0);
		}
		if (this.activeLockImage == null)
		{
			this.activeLockImage = new Bitmap(this.baseIconSize * 2, this.baseIconSize);
		}
		graphics = Graphics.FromImage(this.activeLockImage);
		graphics.FillRectangle(windowBrush, rect);
		graphics.DrawRectangle(pen, rect);
		graphics.DrawImage(lockImage, lockRect, srcRect, GraphicsUnit.Pixel);
		this.DrawCheckMark(graphics);
		if (this.inactiveLockImage == null)
		{
			this.inactiveLockImage = new Bitmap(this.baseIconSize * 2, this.baseIconSize);
		}
		graphics = Graphics.FromImage(this.inactiveLockImage);
		graphics.FillRectangle(windowBrush, rect);
		graphics.DrawRectangle(pen, rect);
		graphics.DrawImage(lockImage, lockRect, srcRect, GraphicsUnit.Pixel);
		if (this.activeHotLockImage == null)
		{
			this.activeHotLockImage = new Bitmap(this.baseIconSize * 2, this.baseIconSize);
		}
		graphics = Graphics.FromImage(this.activeHotLockImage);
		graphics.FillRectangle(highlightBrush, rect);
		graphics.DrawRectangle(pen, rect);
		graphics.DrawImage(lockImage, lockRect, srcRect, GraphicsUnit.Pixel);
		this.DrawCheckMark(graphics);
		if (this.inactiveHotLockImage == null)
		{
			this.inactiveHotLockImage = new Bitmap(this.baseIconSize * 2, this.baseIconSize);
		}
		graphics = Graphics.FromImage(this.inactiveHotLockImage);
		graphics.FillRectangle(highlightBrush, rect);
		graphics.DrawRectangle(pen, rect);
		graphics.DrawImage(lockImage, lockRect, srcRect, GraphicsUnit.Pixel);
		if (this.inactiveLockHoverImage == null)
		{
			this.inactiveLockHoverImage = new Bitmap(this.baseIconSize * 2, this.baseIconSize);
		}
		graphics = Graphics.FromImage(this.inactiveLockHoverImage);
		graphics.FillRectangle(windowBrush, rect);
		graphics.DrawRectangle(pen, rect);
		// Only the lock half is highlighted and framed with a dotted line. Width and height drop
		// by one because DrawRectangle covers one pixel more than the given size.
		graphics.FillRectangle(highlightBrush, lockRect);
		graphics.DrawImage(lockImage, lockRect, srcRect, GraphicsUnit.Pixel);
		pen.DashStyle = DashStyle.Dot;
		pen.Color = Color.Black;
		lockRect.Width--;
		lockRect.Height--;
		graphics.DrawRectangle(pen, lockRect);
		if (this.activeLockHoverImage == null)
		{
			this.activeLockHoverImage = new Bitmap(this.baseIconSize * 2, this.baseIconSize);
		}
		graphics = Graphics.FromImage(this.activeLockHoverImage);
		// Copies the finished inactive lock-hover image and adds the tick, so it must come after
		// that image.
		graphics.DrawImage(this.inactiveLockHoverImage, 0, 0);
		this.DrawCheckMark(graphics);
		pen.Dispose();
		windowBrush.Dispose();
		highlightBrush.Dispose();
	}

	/// <summary>
	/// Draws a tick on a 16-unit grid scaled to baseIconSize, from (4,7) and (11,4) to the corner
	/// (6,10); with baseIconSize 24 the corner lands at (9,15). The pen is at least 1 pixel wide.
	/// </summary>
	private void DrawCheckMark(Graphics graphics)
	{
		Pen pen = new Pen(Color.Black);
		pen.Width = (float)Math.Max(1.0, (double)(AppHelpers.scaleX * 1f));
		graphics.SmoothingMode = SmoothingMode.AntiAlias;
		graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
		float x1 = 4f * (float)this.baseIconSize / 16f;
		float y1 = 7f * (float)this.baseIconSize / 16f;
		float x2 = 6f * (float)this.baseIconSize / 16f;
		float y2 = 10f * (float)this.baseIconSize / 16f;
		graphics.DrawLine(pen, x1, y1, x2, y2);
		x1 = 11f * (float)this.baseIconSize / 16f;
		y1 = 4f * (float)this.baseIconSize / 16f;
		graphics.DrawLine(pen, x1, y1, x2, y2);
	}

	protected override void OnResize(EventArgs e)
	{
		base.OnResize(e);
		this.UpdateItemSize();
	}

	/// <summary>
	/// From another thread the rebuild is queued with BeginInvoke, and this method returns before
	/// the rebuild runs.
	/// </summary>
	public void RefreshGallery()
	{
		if (base.InvokeRequired)
		{
			Action method = new Action(this.RebuildItems);
			base.BeginInvoke(method);
			return;
		}
		this.RebuildItems();
	}

	/// <summary>
	/// Recreates the rows, keeps the current layer's row selected and in view, and restores the
	/// scroll position.
	/// </summary>
	private void RebuildItems()
	{
		// Read before Clear so the old offset can be restored afterwards.
		int scroll = base.ScrollAmount.Height;
		base.Items.Clear();
		if (this.Viewer == null)
		{
			return;
		}
		if (this.Viewer.Items == null)
		{
			return;
		}
		List<string> layerNames = new List<string>();
		FormMain formMain = AppContext.MainForm;
		// Caps the icon at int_16 minus 4, where int_16 is the row height that UpdateItemSize
		// applies; for example, baseIconSize 24 with int_16 22 gives 18.
		this.iconSize = this.baseIconSize;
		int maxIconSize = formMain.int_16 - 4;
		if (maxIconSize < this.iconSize)
		{
			this.iconSize = maxIconSize;
		}
		TGIS_Layer selectedLayer = null;
		for (int i = this.Viewer.Items.Count - 1; i >= 0; i--)
		{
			TGIS_Layer layer = (TGIS_Layer)this.Viewer.Items[i];
			// Layers with a non-zero TagInternal and web tile layers get no row.
			if (layer.TagInternal == 0 && !VectorLayerExtensions.IsWebTileLayer(layer))
			{
				bool isLocked = formMain.ContainsLayerName(layer.Name);
				NGalleryItem item = new TableGalleryItem(false);
				NLabelElement label = item.Label;
				if (layer is PlainVectorLayer)
				{
					label.Style.FontInfo = new NThemeFontInfo(base.Font.Name, base.Font.Size, FontStyleEx.Italic);
				}
				else
				{
					label.Style.FontInfo = new NThemeFontInfo(base.Font.Name, base.Font.Size, FontStyleEx.Regular);
				}
				// The tag must be set before ApplyItemImage, which reads the layer from it.
				label.Tag = layer;
				this.ApplyItemImage(item, isLocked);
				LayerGalleryPanel.ConfigureLabel(label);
				layerNames.Add(layer.Name);
				if (layer == this.GetCurrentLayer())
				{
					selectedLayer = layer;
				}
				// Must come after ApplyItemImage, because the truncation width subtracts the label
				// image width.
				LayerGalleryPanel.ApplyLayerLabel(this, label, layer, AppContext.MainForm.GetLayerDisplayName(layer));
				label.Animatable = false;
				base.Items.Add(item);
			}
		}
		this.UpdateItemSize();
		// If the current layer is still listed, SelectLayer returns early without selecting the
		// new row, so the block below selects it. If the layer is gone, selectedLayer is null and
		// the current layer is cleared with an event.
		this.SelectLayer(selectedLayer);
		if (this.GetCurrentLayer() != null)
		{
			int j;
			for (j = 0; j < base.Items.Count; j++)
			{
				TGIS_Layer layer = (TGIS_Layer)base.Items[j].Label.Tag;
				if (layer == this.GetCurrentLayer())
				{
					break;
				}
			}
			if (j < base.Items.Count)
			{
				base.DeselectAllButOne(base.Items[j]);
				base.Items[j].Selected = true;
				// j becomes the row top in pixels. With 24-pixel rows, row 5 starts at 120: a
				// saved scroll of 150 becomes 120, and a scroll of 0 in a 100-pixel client area
				// becomes 44, so the row's bottom meets the edge.
				j *= base.ItemSize.Height;
				if (scroll > j)
				{
					scroll = j;
				}
				else if (j + base.ItemSize.Height - scroll > base.ClientSize.Height)
				{
					scroll = j + base.ItemSize.Height - base.ClientSize.Height;
				}
			}
		}
		base.ScrollAmount = new NSize(0, scroll);
		this.Refresh();
		formMain.GIStable.ForwardListItems(layerNames, base.ItemSize.Height);
		formMain.MapPanel.RefreshCommandStatesFromForm();
	}

	internal static void ConfigureLabel(NLabelElement label)
	{
		label.ContentAlign = ContentAlignment.MiddleCenter;
		label.ImageAlign = ContentAlignment.MiddleLeft;
		label.Padding = new NPadding(4, 4, 3, 2);
		label.TextAlign = ContentAlignment.BottomLeft;
		label.TreatAsOneEntity = false;
	}

	/// <summary>
	/// Rows are the panel width plus 2 while all rows fit, and ScaleHorizontal(19) narrower once
	/// they overflow. For example, 5 rows of 22 pixels fit in a 120-pixel panel but 6 do not. With
	/// no rows the size is left unchanged.
	/// </summary>
	internal void UpdateItemSize()
	{
		if (base.Items.Count > 0)
		{
			int totalHeight = base.Items.Count * AppContext.MainForm.int_16;
			int width;
			if (totalHeight < base.Height)
			{
				width = base.Width + 2;
			}
			else
			{
				width = base.Width + 2 - AppHelpers.ScaleHorizontal(19);
			}
			base.ItemSize = new NSize(width, AppContext.MainForm.int_16);
		}
	}

	/// <summary>
	/// Text wider than the panel width, minus the row height and the label image width, is
	/// shortened: a 200-pixel panel with 22-pixel rows and a 48-pixel lock image leaves 130 pixels.
	/// Empty vector layers are coloured, and Chinese UI wraps the text in the localized font.
	/// </summary>
	internal static void ApplyLayerLabel(NGalleryPanel panel, NLabelElement label, TGIS_Layer layer, string displayName)
	{
		bool isElided = false;
		string text = displayName;
		if (panel != null)
		{
			Graphics graphics = AppHelpers.SharedGraphics();
			Font font = panel.Font;
			int availableWidth = panel.Width - panel.ItemSize.Height;
			if (label.Image != null)
			{
				availableWidth -= label.Image.Width;
			}
			if (graphics.MeasureString(text, font).Width > (float)availableWidth)
			{
				text = Backstage.TruncateText(text, availableWidth, graphics, font);
				isElided = true;
			}
		}
		TGIS_LayerVector vectorLayer = layer as TGIS_LayerVector;
		bool isEmpty;
		if (vectorLayer != null)
		{
			isEmpty = VectorLayerExtensions.IsEmptyLayer(vectorLayer);
		}
		else
		{
			isEmpty = false;
		}
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			if (isEmpty)
			{
				label.Text = string.Format("<font face='{0}' size='{1}' color='{3}'>{2}</font>", new object[]
				{
					Localizer2.GetFontName(),
					Localizer2.GetUiFont().Size,
					text,
					ProjectControl.GetItemColorHex()
				});
			}
			else
			{
				label.Text = string.Format("<font face='{0}' size='{1}'>{2}</font>", Localizer2.GetFontName(), Localizer2.GetUiFont().Size, text);
			}
		}
		else if (isEmpty)
		{
			label.Text = string.Format("<font color='{0}'>{1}</font>", ProjectControl.GetItemColorHex(), text);
		}
		else
		{
			label.Text = text;
		}
		// Without a layer only the text is set, and any earlier tooltip stays.
		if (layer == null)
		{
			return;
		}
		// For this layer type the tooltip is set only when the name was shortened; other layers
		// get the bold name plus the source path.
		if (layer is PcswmmVectorLayer)
		{
			if (isElided)
			{
				label.TooltipText = "<b>" + displayName + "</b>";
			}
			return;
		}
		label.TooltipText = "<b>" + displayName + "</b>";
		label.TooltipText = label.TooltipText + "<br/>" + VectorLayerExtensions.GetLayerSourcePath(layer, true);
	}

	/// <summary>
	/// Returns the text unchanged if it fits. Otherwise it returns the longest prefix found that
	/// fits with EllipsisText appended, or EllipsisText alone. Each step is half the previous one,
	/// rounded up, and is kept only if the candidate fits. For a 10-character text where 7
	/// characters fit, it tries 5 (fits), 8 (fails), 7 (fits) and 8 (fails), keeping 7.
	/// </summary>
	public static string ElideText(string text, Control control, int maxWidth)
	{
		string result;
		using (Graphics graphics = control.CreateGraphics())
		{
			Size size = TextRenderer.MeasureText(graphics, text, control.Font);
			if (size.Width <= maxWidth)
			{
				result = text;
			}
			else
			{
				int kept = 0;
				int step = text.Length;
				string best = "";
				while (step > 1)
				{
					step -= step / 2;
					int candidateLength = kept + step;
					int length = text.Length;
					if (candidateLength <= length)
					{
						string candidate = text.Substring(0, candidateLength) + LayerGalleryPanel.EllipsisText + text.Substring(length);
						size = TextRenderer.MeasureText(graphics, candidate, control.Font);
						if (size.Width <= maxWidth)
						{
							kept += step;
							best = candidate;
						}
					}
				}
				if (kept == 0)
				{
					result = LayerGalleryPanel.EllipsisText;
				}
				else
				{
					result = best;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Paint exceptions are written to the console instead of escaping.
	/// </summary>
	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		try
		{
			Graphics graphics = e.Graphics;
			Pen pen = new Pen(NUIManager.Palette.ControlBorder);
			if (Control.MouseButtons == MouseButtons.Left && this.draggedItem != null)
			{
				Point client = Control.MousePosition;
				client = base.PointToClient(client);
				// Uses the same 5-pixel threshold as OnMouseMove, so a plain click draws no ghost.
				if (Math.Abs(client.Y - this.mouseDownPoint.Y) > 5)
				{
					// Centres the ghost text on the pointer, kept between 6 pixels above the panel
					// and 2 pixels above its bottom.
					int y = client.Y - base.Font.Height / 2;
					if (y < -6)
					{
						y = -6;
					}
					if (y > base.Height - 2)
					{
						y = base.Height - 2;
					}
					Image image = this.draggedItem.Label.Image;
					int x = 5;
					if (image != null)
					{
						graphics.DrawImage(image, new Rectangle(x, y, this.draggedItem.Label.ImageSize.Width, this.draggedItem.Label.ImageSize.Height), new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
						x += this.draggedItem.Label.ImageSize.Width + 5;
					}
					NTextShape textShape = new NTextShape();
					NPaintContext paintContext = new NPaintContext(graphics)
					{
						Type = 0,
						Device = SharedDeviceHost.GetSharedDevice()
					};
					paintContext.Device.Attach(graphics);
					if (paintContext.Styles != null)
					{
						paintContext.Styles.Push(this.draggedItem.Label.Style);
					}
					NRectangle bounds = this.draggedItem.Label.Bounds;
					textShape.Orientation = this.draggedItem.Label.TextOrientation;
					textShape.Text = this.draggedItem.Label.Text;
					bounds = new NRectangle(x, y, bounds.Width, bounds.Height);
					textShape.Paint(paintContext, bounds);
					int dropIndex = this.GetDropIndex(out y);
					if (y > base.Height - 2)
					{
						y = base.Height - 2;
					}
					pen.DashStyle = DashStyle.Dash;
					// Dropping at the row's own index or the next one would not move it, so no
					// line is drawn for those, nor for -1.
					if (dropIndex >= 0 && (dropIndex < this.draggedItem.Index || dropIndex > this.draggedItem.Index + 1))
					{
						graphics.DrawLine(pen, 3, y, base.ItemSize.Width + 1, y);
					}
				}
			}
			if (this.verticalScrollBar != null && this.verticalScrollBar.Visible)
			{
				int bottom = base.ClientRectangle.Height - 1;
				graphics.DrawLine(pen, 0, bottom, base.ClientRectangle.Width, bottom);
			}
			pen.Dispose();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Returns an insertion index from 0 to Count, or -1 with fewer than two rows, and puts the
	/// gap's y in lineY. With 24-pixel rows and a scroll of 30, the first fully visible row is 2 at
	/// offset 18. A pointer at y 20 gives 2 with lineY 18, and one at y 35 gives 3 with lineY 42.
	/// </summary>
	private int GetDropIndex(out int lineY)
	{
		lineY = 0;
		int result = -1;
		Point mousePosition = Control.MousePosition;
		mousePosition = base.PointToClient(mousePosition);
		int offset = base.ScrollAmount.Height;
		if (base.Items.Count <= 1)
		{
			return result;
		}
		int firstIndex = offset / base.ItemSize.Height;
		offset -= base.ItemSize.Height * firstIndex;
		if (offset > 0)
		{
			firstIndex++;
			offset = base.ItemSize.Height - offset;
		}
		// A pointer above the panel gives the first fully visible row; one below the last row
		// gives Count. A pointer over the partly visible top row matches no row and gives -1.
		if (mousePosition.Y <= 0)
		{
			result = firstIndex;
		}
		else if (mousePosition.Y > offset + (base.Items.Count - firstIndex) * base.ItemSize.Height)
		{
			result = base.Items.Count;
			lineY = offset + (base.Items.Count - firstIndex + 1) * base.ItemSize.Height;
		}
		else
		{
			int index;
			for (int i = firstIndex; i < base.Items.Count; i++)
			{
				if (mousePosition.Y >= offset && mousePosition.Y < offset + base.ItemSize.Height)
				{
					if (mousePosition.Y <= offset + base.ItemSize.Height / 2)
					{
						index = i;
						lineY = offset;
					}
					else
					{
						index = i + 1;
						lineY = offset + base.ItemSize.Height;
					}
					return index;
				}
				offset += base.ItemSize.Height;
			}
		}
		return result;
	}

	/// <summary>
	/// Restores the plain checkbox images on rows the pointer has left, then completes a drag,
	/// unless MapPanel.ncommand_37 is checked.
	/// </summary>
	protected override void OnMouseUp(MouseEventArgs e)
	{
		FormMain formMain = AppContext.MainForm;
		bool mapToolActive;
		if (formMain == null)
		{
			mapToolActive = false;
		}
		else
		{
			MapControl mapPanel = formMain.MapPanel;
			mapToolActive = (mapPanel != null && mapPanel.ncommand_37.Checked);
		}
		NGalleryItem itemUnderMouse = base.ItemFromPoint(new NPoint(e.X, e.Y), true);
		int i = 0;
		while (i < base.Items.Count)
		{
			if (base.Items[i] != itemUnderMouse)
			{
				if (base.Items[i].Label.Image == this.activeHotImage)
				{
					base.Items[i].Label.Image = this.activeImage;
				}
				else if (base.Items[i].Label.Image == this.inactiveHotImage)
				{
					base.Items[i].Label.Image = this.inactiveImage;
				}
			}
			i++;
		}
		base.OnMouseUp(e);
		try
		{
			if (this.draggedItem != null && e.Button == MouseButtons.Left && !mapToolActive)
			{
				if (!this.isDragging)
				{
					// A click without a drag ends here, yet the finally block still clears
					// draggedItem and starts redrawTimer if a checkbox toggle set needsMapRefresh.
					return;
				}
				int lineY;
				int dropIndex = this.GetDropIndex(out lineY);
				// Removing the row shifts later rows up, so dragging row 1 to gap 4 inserts at 3.
				if (dropIndex > this.draggedItem.Index)
				{
					dropIndex--;
				}
				if (dropIndex >= 0 && dropIndex != this.draggedItem.Index)
				{
					int originalIndex = this.draggedItem.Index;
					base.Items.Remove(this.draggedItem);
					NGalleryItem movedItem = new NGalleryItem();
					movedItem.Label.Text = this.draggedItem.Label.Text;
					movedItem.Label.Tag = this.draggedItem.Label.Tag;
					movedItem.Label.ImageSize = this.draggedItem.Label.ImageSize;
					movedItem.Label.Image = this.draggedItem.Label.Image;
					movedItem.Label.ContentAlign = ContentAlignment.MiddleCenter;
					movedItem.Label.TreatAsOneEntity = false;
					movedItem.Label.ImageAlign = ContentAlignment.MiddleLeft;
					movedItem.Label.TextAlign = ContentAlignment.MiddleLeft;
					movedItem.Label.Animatable = false;
					movedItem.Label.TooltipText = this.draggedItem.Label.TooltipText;
					movedItem.Label.Style.FontInfo = this.draggedItem.Label.Style.FontInfo;
					this.draggedItem = movedItem;
					// The viewer follows the reversed row order. Past the last row the layer goes
					// to the back, at the top it is brought to the front, and otherwise it moves
					// beside the layer now below it. The dragged layer is current because the
					// press selected it. Passing false leaves the redraw to redrawTimer.
					if (dropIndex >= base.Items.Count)
					{
						base.Items.Add(this.draggedItem);
						this.DeleteCurrentLayer(false);
					}
					else if (base.Items[dropIndex].Label.Tag is TGIS_Layer)
					{
						TGIS_Layer targetLayer = (TGIS_Layer)base.Items[dropIndex].Label.Tag;
						base.Items.Insert(dropIndex, this.draggedItem);
						if (dropIndex == 0)
						{
							this.RemoveCurrentLayer(false);
						}
						else if (dropIndex > originalIndex)
						{
							this.MoveCurrentLayerDown(targetLayer);
						}
						else
						{
							this.MoveCurrentLayerUp(targetLayer);
						}
					}
					base.DeselectAll();
					this.draggedItem.Selected = true;
					this.needsMapRefresh = true;
					if (formMain.gclass1_0 != null)
					{
						formMain.gclass1_0.method_115();
					}
					else
					{
						formMain.radarDataManager.RequestProjectRefresh();
					}
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			// Runs even after the early return or an exception in the try block, so the drag state
			// does not outlive the button press.
			this.draggedItem = null;
			this.Refresh();
			if (this.needsMapRefresh)
			{
				this.redrawTimer.Start();
			}
			this.needsMapRefresh = false;
			AppContext.MainForm.RefreshCurrentView();
		}
	}

	/// <summary>
	/// Waits timer ticks until the viewer is idle, then stops and redraws once, through method_105
	/// and method_104 when ncommand_17 or ncommand_16 is checked, otherwise through
	/// InvalidateMapSafe.
	/// </summary>
	private void redrawTimer_Tick(object sender, EventArgs e)
	{
		if (this.Viewer.IsBusy)
		{
			return;
		}
		this.redrawTimer.Stop();
		FormMain formMain = AppContext.MainForm;
		if (formMain.MapPanel.ncommand_17.Checked || formMain.MapPanel.ncommand_16.Checked)
		{
			formMain.MapPanel.method_105();
			formMain.MapPanel.method_104();
			return;
		}
		ViewerExtensions.InvalidateMapSafe(this.Viewer);
	}

	/// <summary>
	/// With 22-pixel rows, a scroll of 10 and an 18-pixel icon, row 3's box top is 66 - 10 + 2 =
	/// 58. Before the first rebuild iconSize is 0 and gets RebuildItems' capped value.
	/// </summary>
	private Rectangle GetCheckBoxBounds(int index)
	{
		int left = 5;
		int top = index * base.ItemSize.Height - base.ScrollAmount.Height + (base.ItemSize.Height - this.iconSize) / 2;
		if (this.iconSize == 0)
		{
			this.iconSize = this.baseIconSize;
			int maxIconSize = AppContext.MainForm.int_16 - 4;
			if (maxIconSize < this.iconSize)
			{
				this.iconSize = maxIconSize;
			}
		}
		return new Rectangle(left, top, this.iconSize, this.iconSize);
	}

	/// <summary>
	/// Same rectangle, shifted right by baseIconSize over the lock half.
	/// </summary>
	private Rectangle GetLockBounds(int index)
	{
		int left = 5 + this.baseIconSize;
		int top = index * base.ItemSize.Height - base.ScrollAmount.Height + (base.ItemSize.Height - this.iconSize) / 2;
		if (this.iconSize == 0)
		{
			this.iconSize = this.baseIconSize;
			int maxIconSize = AppContext.MainForm.int_16 - 4;
			if (maxIconSize < this.iconSize)
			{
				this.iconSize = maxIconSize;
			}
		}
		return new Rectangle(left, top, this.iconSize, this.iconSize);
	}

	/// <summary>
	/// With no button held, the hot row shows its hot form over the checkbox, its lock-hover form
	/// over a lock, and its normal image elsewhere. The library's non-public OnMouseEnter and
	/// OnMouseLeave are invoked by reflection to move the hot state between rows.
	/// </summary>
	protected override void OnMouseMove(MouseEventArgs e)
	{
		base.OnMouseMove(e);
		if (e.Button == MouseButtons.None)
		{
			NGalleryItem[] hotItems = base.GetItems((ItemState)65, true);
			NGalleryItem itemUnderMouse = base.ItemFromPoint(new NPoint(e.X, e.Y), true);
			if (hotItems != null)
			{
				NGalleryItem hotItem = hotItems[0];
				if (hotItem == itemUnderMouse)
				{
					Rectangle rectangle = this.GetCheckBoxBounds(itemUnderMouse.Index);
					TGIS_Layer layer;
					if (hotItem.Label.Tag is TGIS_Layer)
					{
						layer = (TGIS_Layer)hotItem.Label.Tag;
					}
					else
					{
						layer = null;
					}
					bool isLocked;
					if (layer != null)
					{
						isLocked = AppContext.MainForm.ContainsLayerName(layer.Name);
					}
					else
					{
						isLocked = false;
					}
					if (rectangle.Contains(e.Location))
					{
						if (isLocked)
						{
							if (layer != null && layer.Active)
							{
								itemUnderMouse.Label.Image = this.activeHotLockImage;
							}
							else
							{
								itemUnderMouse.Label.Image = this.inactiveHotLockImage;
							}
						}
						else if (layer != null && layer.Active)
						{
							itemUnderMouse.Label.Image = this.activeHotImage;
						}
						else
						{
							itemUnderMouse.Label.Image = this.inactiveHotImage;
						}
					}
					else if (isLocked)
					{
						rectangle = this.GetLockBounds(itemUnderMouse.Index);
						if (rectangle.Contains(e.Location))
						{
							if (layer != null && layer.Active)
							{
								itemUnderMouse.Label.Image = this.activeLockHoverImage;
							}
							else
							{
								itemUnderMouse.Label.Image = this.inactiveLockHoverImage;
							}
						}
						else
						{
							this.ApplyItemImage(itemUnderMouse, isLocked);
						}
					}
					else
					{
						this.ApplyItemImage(itemUnderMouse, isLocked);
					}
					this.ResetHoverImages(itemUnderMouse);
				}
				else
				{
					typeof(NGalleryItem).InvokeMember("OnMouseLeave", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, hotItem, new object[0]);
					TGIS_Layer layer = (TGIS_Layer)hotItem.Label.Tag;
					bool isLocked = AppContext.MainForm.ContainsLayerName(layer.Name);
					if (layer.Active)
					{
						hotItem.Label.Image = isLocked ? this.activeLockImage : this.activeImage;
					}
					else
					{
						hotItem.Label.Image = isLocked ? this.inactiveLockImage : this.inactiveImage;
					}
				}
			}
			if (itemUnderMouse != null)
			{
				typeof(NGalleryItem).InvokeMember("OnMouseEnter", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, itemUnderMouse, new object[0]);
			}
		}
		if (e.Button != MouseButtons.Left)
		{
			return;
		}
		bool mapToolActive;
		if (AppContext.MainForm != null)
		{
			MapControl mapPanel = AppContext.MainForm.MapPanel;
			mapToolActive = (mapPanel != null && mapPanel.ncommand_37.Checked);
		}
		else
		{
			mapToolActive = false;
		}
		// Keeps auto-scroll running and confirms the drag after more than 5 pixels of vertical
		// travel; the repaint moves the ghost.
		if (this.draggedItem != null && !mapToolActive)
		{
			if (!this.autoScrollTimer.Enabled)
			{
				this.autoScrollTimer.Enabled = true;
			}
			if (Math.Abs(e.Location.Y - this.mouseDownPoint.Y) > 5)
			{
				this.isDragging = true;
			}
			this.Refresh();
		}
	}

	/// <summary>
	/// Maps each hot or lock-hover bitmap back to its plain counterpart by reference on all other
	/// rows.
	/// </summary>
	private void ResetHoverImages(NGalleryItem hoveredItem)
	{
		for (int i = 0; i < base.Items.Count; i++)
		{
			NGalleryItem item = base.Items[i];
			if (item != hoveredItem)
			{
				if (item.Label.Image == this.activeHotImage)
				{
					item.Label.Image = this.activeImage;
				}
				else if (item.Label.Image == this.inactiveHotImage)
				{
					item.Label.Image = this.inactiveImage;
				}
				else if (item.Label.Image == this.activeHotLockImage)
				{
					item.Label.Image = this.activeLockImage;
				}
				else if (item.Label.Image == this.inactiveHotLockImage)
				{
					item.Label.Image = this.inactiveLockImage;
				}
				else if (item.Label.Image == this.activeLockHoverImage)
				{
					item.Label.Image = this.activeLockImage;
				}
				else if (item.Label.Image == this.inactiveLockHoverImage)
				{
					item.Label.Image = this.inactiveLockImage;
				}
			}
		}
	}

	/// <summary>
	/// Chooses from the lock state and Active, and a missing layer counts as inactive. Locked rows
	/// are double width: with iconSize 18 the image is shown at 36 by 18.
	/// </summary>
	private void ApplyItemImage(NGalleryItem item, bool isLocked)
	{
		TGIS_Layer layer;
		if (item.Label.Tag is TGIS_Layer)
		{
			layer = (TGIS_Layer)item.Label.Tag;
		}
		else
		{
			layer = null;
		}
		int lockedWidth = this.iconSize * 2;
		if (isLocked)
		{
			if (layer != null && layer.Active)
			{
				item.Label.Image = this.activeLockImage;
			}
			else
			{
				item.Label.Image = this.inactiveLockImage;
			}
			item.Label.ImageSize = new NSize(lockedWidth, this.iconSize);
			return;
		}
		if (layer != null && layer.Active)
		{
			item.Label.Image = this.activeImage;
		}
		else
		{
			item.Label.Image = this.inactiveImage;
		}
		item.Label.ImageSize = new NSize(this.iconSize, this.iconSize);
	}

	public void RefreshLayerItem(TGIS_Layer layer)
	{
		if (layer == null)
		{
			return;
		}
		int i;
		for (i = 0; i < base.Items.Count; i++)
		{
			TGIS_Layer itemLayer = (TGIS_Layer)base.Items[i].Label.Tag;
			if (itemLayer == layer)
			{
				break;
			}
		}
		if (i >= base.Items.Count)
		{
			return;
		}
		bool isLocked = AppContext.MainForm.ContainsLayerName(layer.Name);
		this.ApplyItemImage(base.Items[i], isLocked);
		LayerGalleryPanel.ApplyLayerLabel(this, base.Items[i].Label, layer, AppContext.MainForm.GetLayerDisplayName(layer));
	}

	/// <summary>
	/// Presses with a viewer reset the drag state and record the point for the 5-pixel threshold.
	/// </summary>
	protected override void OnMouseDown(MouseEventArgs e)
	{
		bool mapToolActive;
		if (AppContext.MainForm != null)
		{
			MapControl mapPanel = AppContext.MainForm.MapPanel;
			mapToolActive = (mapPanel != null && mapPanel.ncommand_37.Checked);
		}
		else
		{
			mapToolActive = false;
		}
		base.OnMouseDown(e);
		if (this.Viewer == null)
		{
			return;
		}
		this.draggedItem = null;
		this.isDragging = false;
		this.needsMapRefresh = false;
		this.mouseDownPoint = e.Location;
		NGalleryItem item = base.ItemFromPoint(new NPoint(e.X, e.Y), true);
		if (item == null)
		{
			return;
		}
		if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
		{
			item.Selected = true;
		}
		TGIS_Layer layer = (TGIS_Layer)item.Label.Tag;
		// A left press arms a drag, except on the checkbox or on a locked row's lock. The checkbox
		// toggles Active and defers the map redraw to mouse up. The lock passes the layer found by
		// name to RegisterLayer.
		if (e.Button == MouseButtons.Left && !mapToolActive)
		{
			this.draggedItem = item;
			FormMain formMain = AppContext.MainForm;
			Rectangle rectangle = this.GetCheckBoxBounds(item.Index);
			bool isLocked = formMain.ContainsLayerName(layer.Name);
			if (rectangle.Contains(e.Location))
			{
				layer.Active = !layer.Active;
				if (isLocked)
				{
					if (layer.Active)
					{
						item.Label.Image = this.activeHotLockImage;
					}
					else
					{
						item.Label.Image = this.inactiveHotLockImage;
					}
				}
				else if (layer.Active)
				{
					item.Label.Image = this.activeHotImage;
				}
				else
				{
					item.Label.Image = this.inactiveHotImage;
				}
				formMain.MapPanel.RefreshCommandStatesFromForm();
				formMain.RefreshStatusSafe(false);
				this.needsMapRefresh = true;
				this.draggedItem = null;
			}
			else if (isLocked)
			{
				rectangle = this.GetLockBounds(item.Index);
				if (rectangle.Contains(e.Location))
				{
					this.draggedItem = null;
					if (layer.Active)
					{
						item.Label.Image = this.activeLockImage;
					}
					else
					{
						item.Label.Image = this.inactiveLockImage;
					}
					formMain.RegisterLayer(VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, layer.Name), formMain.bool_8);
					formMain.RefreshCurrentView();
				}
			}
		}
		// Covers presses whose selection did not make the layer current, such as a middle-button
		// press.
		if (layer != this.GetCurrentLayer())
		{
			this.SelectLayer(layer);
			return;
		}
		AppContext.MainForm.ApplyStableState();
	}

	/// <summary>
	/// Only selection reaches SelectLayer; the nested call that this causes returns early there.
	/// </summary>
	protected override void OnItemSelectionChanged(NGalleryItem item, GalleryItemSelectionChange change)
	{
		base.OnItemSelectionChanged(item, change);
		if (item != null && item.Label.Tag is TGIS_Layer && item.Selected)
		{
			this.SelectLayer((TGIS_Layer)item.Label.Tag);
		}
	}

	/// <summary>
	/// OnMouseUp passes false, leaving the redraw to redrawTimer.
	/// </summary>
	internal void RemoveCurrentLayer(bool invalidate)
	{
		VectorLayerExtensions.BringLayerToFront(this.GetCurrentLayer());
		AppContext.MainForm.MapPanel.RefreshCommandStatesFromForm();
		if (invalidate)
		{
			ViewerExtensions.InvalidateMapSafe(this.Viewer);
		}
	}

	/// <summary>
	/// Moves the first web tile layer to index 0 by shifting the layers before it: [A, B, W, C]
	/// becomes [W, A, B, C].
	/// </summary>
	internal static void MoveWebTilesToTop()
	{
		FormMain formMain = AppContext.MainForm;
		TGIS_LayerWebTiles webTiles = null;
		int webTilesIndex = 0;
		for (int i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
		{
			TGIS_LayerWebTiles candidate = formMain.tgis_ViewerWnd_0.Items[i] as TGIS_LayerWebTiles;
			if (candidate != null && VectorLayerExtensions.IsWebTileLayer(candidate))
			{
				webTiles = candidate;
				webTilesIndex = i;
				break;
			}
		}
		if (webTiles == null)
		{
			return;
		}
		if (webTilesIndex != 0)
		{
			for (int j = webTilesIndex; j > 0; j--)
			{
				formMain.tgis_ViewerWnd_0.Items[j] = formMain.tgis_ViewerWnd_0.Items[j - 1];
			}
			formMain.tgis_ViewerWnd_0.Items[0] = webTiles;
		}
	}

	internal void DeleteCurrentLayer(bool invalidate)
	{
		TGIS_Layer layer = this.GetCurrentLayer();
		if (layer != null)
		{
			VectorLayerExtensions.SendLayerToBack(layer);
		}
		LayerGalleryPanel.MoveWebTilesToTop();
		AppContext.MainForm.MapPanel.RefreshCommandStatesFromForm();
		if (invalidate)
		{
			ViewerExtensions.InvalidateMapSafe(this.Viewer);
		}
	}

	/// <summary>
	/// Puts the current layer right after targetLayer, searching for it only from the target
	/// onward. For example, [A, B, C, D, E] with target B and current D becomes [A, B, D, C, E],
	/// shown as E, C, D, B, A.
	/// </summary>
	private void MoveCurrentLayerDown(TGIS_Layer targetLayer)
	{
		if (this.GetCurrentLayer() == null)
		{
			return;
		}
		if (this.Viewer == null)
		{
			return;
		}
		if (targetLayer == null)
		{
			return;
		}
		int targetIndex = -1;
		int i;
		for (i = 0; i < this.Viewer.Items.Count; i++)
		{
			if (this.Viewer.Items[i] == targetLayer)
			{
				targetIndex = i;
				break;
			}
		}
		if (targetIndex < 0)
		{
			return;
		}
		for (i = targetIndex; i < this.Viewer.Items.Count; i++)
		{
			if (this.Viewer.Items[i] == this.GetCurrentLayer())
			{
				break;
			}
		}
		if (i >= this.Viewer.Items.Count)
		{
			return;
		}
		targetIndex++;
		if (targetIndex < i)
		{
			for (int j = i; j > targetIndex; j--)
			{
				this.Viewer.Items[j] = this.Viewer.Items[j - 1];
			}
			this.Viewer.Items[targetIndex] = this.GetCurrentLayer();
			AppContext.MainForm.MapPanel.RefreshCommandStatesFromForm();
		}
		LayerGalleryPanel.MoveWebTilesToTop();
	}

	/// <summary>
	/// Moves the current layer to the target's slot and shifts the layers between down one place.
	/// For example, [A, B, C, D, E] with current B and target D becomes [A, C, D, B, E]. If the
	/// target is not found after the current layer, nothing moves.
	/// </summary>
	private void MoveCurrentLayerUp(TGIS_Layer targetLayer)
	{
		if (this.GetCurrentLayer() == null)
		{
			return;
		}
		if (this.Viewer == null)
		{
			return;
		}
		if (targetLayer == null)
		{
			return;
		}
		int i;
		for (i = 0; i < this.Viewer.Items.Count; i++)
		{
			if (this.Viewer.Items[i] == this.GetCurrentLayer())
			{
				break;
			}
		}
		int currentIndex = i;
		if (i >= this.Viewer.Items.Count)
		{
			return;
		}
		int targetIndex = i;
		while (i < this.Viewer.Items.Count)
		{
			if (this.Viewer.Items[i] == targetLayer)
			{
				targetIndex = i;
				break;
			}
			i++;
		}
		if (targetIndex > currentIndex)
		{
			for (int j = currentIndex; j < targetIndex; j++)
			{
				this.Viewer.Items[j] = this.Viewer.Items[j + 1];
			}
			this.Viewer.Items[targetIndex] = this.GetCurrentLayer();
			AppContext.MainForm.MapPanel.RefreshCommandStatesFromForm();
		}
	}

	public void RefreshLayerLabel(TGIS_Layer layer)
	{
		if (layer == null)
		{
			return;
		}
		int i;
		for (i = 0; i < base.Items.Count; i++)
		{
			if (base.Items[i].Label.Tag == layer)
			{
				break;
			}
		}
		if (i >= base.Items.Count)
		{
			return;
		}
		LayerGalleryPanel.ApplyLayerLabel(this, base.Items[i].Label, layer, AppContext.MainForm.GetLayerDisplayName(layer));
	}

	/// <summary>
	/// Keeps the vertical scroll bar read from a private field, so OnPaint draws the bottom line
	/// only while it is visible.
	/// </summary>
	protected override NScrollableElement CreateScrollableInstance()
	{
		NScrollableElement scrollable = base.CreateScrollableInstance();
		this.verticalScrollBar = (NVScrollBarElement)AppHelpers.GetPrivateFieldValue(scrollable, "l1l11IlI1", typeof(NScrollableElement));
		return scrollable;
	}

	public static readonly string EllipsisText = "...";

	/// <summary>
	/// Changed only through AddLayerSelected and RemoveLayerSelected.
	/// </summary>
	private LayerGalleryPanel.LayerSelectedHandler layerSelected;

	/// <summary>
	/// For a sublayer of a compound vector layer this holds the parent.
	/// </summary>
	private TGIS_Layer currentLayer;

	/// <summary>
	/// While null the gallery stays empty and presses are ignored.
	/// </summary>
	public TGIS_ViewerWnd Viewer;

	private NGalleryItem draggedItem;

	private bool isDragging;

	/// <summary>
	/// The hover code compares these bitmaps by reference, so RenderIcons redraws them rather than
	/// replacing them.
	/// </summary>
	private Image activeImage;

	private Image inactiveImage;

	private Image activeHotImage;

	private Image inactiveHotImage;

	private Image activeLockImage;

	private Image inactiveLockImage;

	private Image activeHotLockImage;

	private Image inactiveHotLockImage;

	private Image activeLockHoverImage;

	private Image inactiveLockHoverImage;

	private Point mouseDownPoint;

	/// <summary>
	/// Set by a checkbox toggle or a drop; mouse up starts redrawTimer and clears it.
	/// </summary>
	private bool needsMapRefresh;

	/// <summary>
	/// Display size capped by the row height; 0 until first computed.
	/// </summary>
	private int iconSize;

	private Timer autoScrollTimer;

	private int baseIconSize;

	/// <summary>
	/// Null until CreateScrollableInstance runs.
	/// </summary>
	private NVScrollBarElement verticalScrollBar;

	private Timer redrawTimer;

	public delegate void LayerSelectedHandler(object sender, EventArgs e);
}
