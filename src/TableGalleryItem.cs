/*
 * A gallery item that paints its own background according to its label's Tag and its interaction
 * state. LayerImportItem tags get a light green fill when importable, and FavoritePage tags get
 * their colour fill and a dashed focus box when pressed or checked. Hot, selected, checked and
 * pressed states then get a gradient highlight and border, and optionally a table icon cell at the
 * right edge whose rectangle is kept in IconBounds. Bounds, owner panel, text colour and a
 * selection flag of the NGalleryItem base are read or written by field name through AppHelpers
 * reflection.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;

internal class TableGalleryItem : NGalleryItem
{
	internal bool ShowTopLine
	{
		get
		{
			return this.showTopLine;
		}
		set
		{
			this.showTopLine = value;
		}
	}

	internal bool ShowTableIcon
	{
		get
		{
			return this.showTableIcon;
		}
		set
		{
			this.showTableIcon = value;
		}
	}

	/// <summary>
	/// Set to Empty by each background paint that gets past the favourite check, and filled in only
	/// when the icon cell is drawn.
	/// </summary>
	internal Rectangle IconBounds
	{
		get
		{
			return this.iconBounds;
		}
	}

	private NGalleryPanel OwnerPanel
	{
		get
		{
			// Found once by reflection from the base field l1llIIIll, then cached.
			if (this.ownerPanel == null)
			{
				Type itemType = typeof(NGalleryItem);
				this.ownerPanel = (NGalleryPanel)AppHelpers.GetPrivateFieldValue(this, "l1llIIIll", itemType);
			}
			return this.ownerPanel;
		}
	}

	internal TableGalleryItem()
	{
		this.showTableIcon = false;
	}

	internal TableGalleryItem(bool showTableIcon)
	{
		this.showTableIcon = showTableIcon;
	}

	public override string ToString()
	{
		// Shows the label's Tag text when there is a Tag.
		if (base.Label.Tag != null)
		{
			return base.Label.Tag.ToString();
		}
		return base.ToString();
	}

	internal static void Deselect(NGalleryItem item)
	{
		item.Selected = false;
		// Clears both the public Selected property and the base class's private field l1l1lIII1.
		AppHelpers.SetPrivateFieldValue(item, "l1l1lIII1", typeof(NGalleryItem), false);
	}

	protected override void PaintBackground(NPaintContext context)
	{
		Type itemType = typeof(NGalleryItem);
		bool isFavorite = false;

		try
		{
			if (base.Label.Tag is LayerImportItem)
			{
				this.DrawImportableHighlight(context.Graphics);
			}
			else if (base.Label.Tag is FavoritePage)
			{
				isFavorite = true;
				this.FillFavoriteColor(context.Graphics);
				// A pressed favourite shows only its colour and focus box and returns before
				// IconBounds is reset, so IconBounds keeps its earlier value.
				if (base.State == ItemState.Pressed)
				{
					this.DrawFocusRectangle(context.Graphics);
					return;
				}
			}
			this.iconBounds = Rectangle.Empty;
			NPalette palette = this.OwnerPanel.Palette;
			Color color = palette.ControlText;
			Color lightColor = Color.Empty;
			Color darkColor = Color.Empty;
			bool drawHighlight = false;
			// Every path stores a text colour into the base field l11llllII: grayscale control
			// text when the panel is disabled, control text otherwise, and HighlightText for
			// highlighted states.
			if (!this.OwnerPanel.Enabled)
			{
				color = NColorHelper.ToGrayScale(color);
				AppHelpers.SetPrivateFieldValue(this, "l11llllII", itemType, color);
			}
			else
			{
				AppHelpers.SetPrivateFieldValue(this, "l11llllII", itemType, color);
				switch (base.State)
				{
					case ItemState.Hot:
						lightColor = NUIManager.Palette.PressedLight;
						darkColor = NUIManager.Palette.PressedDark;
						drawHighlight = true;
						color = NUIManager.Palette.HighlightText;
						AppHelpers.SetPrivateFieldValue(this, "l11llllII", itemType, color);
						break;
					case ItemState.Selected:
						lightColor = NUIManager.Palette.HighlightLight;
						darkColor = NUIManager.Palette.HighlightDark;
						color = NUIManager.Palette.HighlightText;
						AppHelpers.SetPrivateFieldValue(this, "l11llllII", itemType, color);
						drawHighlight = true;
						break;
					case ItemState.Checked:
						lightColor = NUIManager.Palette.PressedLight;
						darkColor = NUIManager.Palette.PressedDark;
						drawHighlight = true;
						color = NUIManager.Palette.HighlightText;
						AppHelpers.SetPrivateFieldValue(this, "l11llllII", itemType, color);
						break;
					case ItemState.Pressed:
						// Pressed uses checked colours if the panel has focus; if not, the panel's
						// private flag lIl1111Il decides: false gives a plain control-coloured
						// highlight, true gives none.
						if (this.OwnerPanel.ContainsFocus)
						{
							lightColor = NUIManager.Palette.CheckedLight;
							darkColor = NUIManager.Palette.CheckedDark;
							color = NUIManager.Palette.HighlightText;
							AppHelpers.SetPrivateFieldValue(this, "l11llllII", itemType, color);
							drawHighlight = true;
						}
						else if (!(bool)AppHelpers.GetPrivateFieldValue(this.OwnerPanel, "lIl1111Il", typeof(NGalleryPanel)))
						{
							drawHighlight = true;
							lightColor = NUIManager.Palette.ControlLight;
							darkColor = NUIManager.Palette.ControlDark;
						}
						else
						{
							drawHighlight = false;
						}
						break;
				}
			}
			// The normal state or a disabled panel ends here, so no highlight and no icon cell are
			// drawn.
			if (!drawHighlight)
			{
				return;
			}
			NoteItemBase noteItem = this as NoteItemBase;
			Rectangle rectangle;
			// A NoteItemBase supplies its own Bounds; other items read m_Bounds by reflection.
			if (noteItem != null)
			{
				rectangle = noteItem.Bounds.ToRectangle();
			}
			else
			{
				rectangle = ((NRectangle)AppHelpers.GetPrivateFieldValue(this, "m_Bounds", itemType)).ToRectangle();
			}

			bool bGammaCorrected = palette.BlendStyle != BlendStyle.GammaCorrected;
			// Widens the rectangle by one for the fill, capped at the panel's ElementBounds width,
			// then narrows it again before the border.
			rectangle.Width++;
			if (rectangle.Width > this.OwnerPanel.ElementBounds.Width)
			{
				rectangle.Width = this.OwnerPanel.ElementBounds.Width;
			}
			NUIRenderer.Fill(context.Graphics, rectangle, 90.0f, lightColor, darkColor, palette.BlendStyle, RoundingStyle.Straight);
			rectangle.Width--;
			// White is used for the border call and later as the pen colour for the outer icon
			// divider lines.
			color = Color.White;
			NUIRenderer.Draw(context.Graphics, rectangle, NUIManager.Palette.SelectedBorder, color, RoundingStyle.Straight, bGammaCorrected);
			if (isFavorite && base.State == ItemState.Checked)
			{
				this.DrawFocusRectangle(context.Graphics);
			}

			if (showTableIcon)
			{
				var img = PCSWMM.Properties.Resources.table;

				Pen pen = new Pen(color);

				// The cell width is the image width scaled to the row height plus 5, at least 55:
				// a 16x16 image in a 24 px row gives 16*24/16+5 = 29, raised to 55.
				int imgWidth = (img.Width * rectangle.Height / img.Height) + 5;
				var gr = context.Graphics;
				if (imgWidth < 55)
				{
					imgWidth = 55;
				}
				int x;
				int y = rectangle.Y + 1;
				// Draws white lines on both sides of a border-coloured line: with X = 0, Width =
				// 300 and a 55 px cell, lines fall at x = 244, 246, then 245.
				x = rectangle.X + rectangle.Width - imgWidth - 1;
				gr.DrawLine(pen, x, y, x, rectangle.Bottom - 1);
				x = rectangle.X + rectangle.Width - imgWidth + 1;
				gr.DrawLine(pen, x, y, x, rectangle.Bottom - 1);
				pen.Color = NUIManager.Palette.ControlBorder;
				x = rectangle.X + rectangle.Width - imgWidth;
				gr.DrawLine(pen, x, y, x, rectangle.Bottom - 1);

				// The clickable icon area starts at the border line and is the cell width plus 2
				// wide.
				this.iconBounds = new System.Drawing.Rectangle(x, rectangle.Y, imgWidth + 2, rectangle.Height);

				// Centres the image in the cell and the row: a 55 px cell and a 16 px image give
				// an offset of 19.
				x = (x + (imgWidth - img.Width) / 2);
				y = rectangle.Y + (rectangle.Height - img.Height) / 2;

				gr.DrawImage(img, x, y);
				pen.Dispose();
				pen = null;
			}
		}
		catch (Exception ex)
		{
			// Any exception, including failed reflection casts, is written to the console and the
			// rest of the background is skipped.
			Console.Write(ex.ToString());
		}
	}

	protected override void PaintContent(NPaintContext context)
	{
		base.PaintContent(context);
		if (this.ShowTopLine)
		{
			using (Pen pen = new Pen(NUIManager.Palette.ControlBorder))
			{
				Rectangle rectangle;
				Type itemType = typeof(NGalleryItem);
				rectangle = ((NRectangle)AppHelpers.GetPrivateFieldValue(this, "m_Bounds", itemType)).ToRectangle();
				context.Graphics.DrawLine(pen, rectangle.X, rectangle.Y, rectangle.Right, rectangle.Y);
			}
		}
	}

	private void DrawFocusRectangle(Graphics graphics)
	{
		Rectangle rectangle;
		Type itemType = typeof(NGalleryItem);
		rectangle = ((NRectangle)AppHelpers.GetPrivateFieldValue(this, "m_Bounds", itemType)).ToRectangle();
		Pen pen = new Pen(Color.Black);
		pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
		// Shrinks by 2 on each side, then by one more so the outline fits: 100x20 at 0,0 becomes
		// 95x15 at 2,2, covering x 2 to 97.
		rectangle.Inflate(-2, -2);
		rectangle.Width--;
		rectangle.Height--;
		graphics.DrawRectangle(pen, rectangle);
		pen.Dispose();
	}

	private void FillFavoriteColor(Graphics graphics)
	{
		Rectangle rectangle;
		Type itemType = typeof(NGalleryItem);
		FavoritePage favorite = (FavoritePage)base.Label.Tag;
		rectangle = ((NRectangle)AppHelpers.GetPrivateFieldValue(this, "m_Bounds", itemType)).ToRectangle();
		SolidBrush solidBrush = new SolidBrush(favorite.Color);
		graphics.FillRectangle(solidBrush, rectangle);
		solidBrush.Dispose();
	}

	private void DrawImportableHighlight(Graphics graphics)
	{
		Type itemType = typeof(NGalleryItem);
		// Fills only when CanImport returns true; the rest of PaintBackground still runs.
		if (((LayerImportItem)base.Label.Tag).CanImport())
		{
			Rectangle rectangle = ((NRectangle)AppHelpers.GetPrivateFieldValue(this, "m_Bounds", itemType)).ToRectangle();
			graphics.FillRectangle(Brushes.LightGreen, rectangle);
		}
	}

	private bool showTopLine;
	private bool showTableIcon;
	private Rectangle iconBounds;
	private NGalleryPanel ownerPanel;
}
