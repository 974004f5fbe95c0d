/*
 * A gallery item that lays out and paints one TNote inside a NoteGalleryPanel. SetBounds stacks
 * items vertically, taking the panel's running ContentHeight as its Y and then adding its own
 * height, so items must be bounded in display order. Height is remeasured only when the note's
 * contents changed or no height is cached yet; UpdateBounds then clears ContentsChanged and
 * mirrors the bounds into NGalleryItem's private m_Bounds. PaintContent draws the note's lines, an
 * optional edit icon and a header through the virtual DrawNoteText that subclasses extend.
 * CompareTo sorts items by note CreateDate.
 */
using System;
using System.Drawing;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;

internal class NoteItemBase : TableGalleryItem, IComparable
{
	/// <summary>
	/// Pixels taken off the text width and added after each measured line, in both measuring and
	/// painting.
	/// </summary>
	internal const int Padding = 6;

	private TNote note;

	internal Nevron.GraphicsCore.NRectangle Bounds;

	private NoteGalleryPanel galleryPanel;

	/// <summary>
	/// Hit area of the edit icon, recorded during painting; it keeps its last value if the note
	/// stops being editable.
	/// </summary>
	private Rectangle editButtonBounds;

	private const int Inset = 3;

	[System.Runtime.CompilerServices.SpecialName]
	internal TNote GetNote()
	{
		return note;
	}

	/// <summary>
	/// Reads the owning panel once from a private field declared on NGalleryItem and caches it; a
	/// null result is retried on the next call.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	private NoteGalleryPanel GetGalleryPanel()
	{
		if (galleryPanel == null)
		{
			Type typeFromHandle = typeof(NGalleryItem);
			galleryPanel = (NoteGalleryPanel)AppHelpers.GetPrivateFieldValue(this, "l1llIIIll", typeFromHandle);
		}
		return galleryPanel;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal Rectangle GetEditButtonBounds()
	{
		return editButtonBounds;
	}

	[System.Runtime.CompilerServices.SpecialName]
	protected virtual Color TextColor()
	{
		return NUIManager.Palette.ControlText;
	}

	[System.Runtime.CompilerServices.SpecialName]
	protected virtual bool CanEdit()
	{
		if (note != null)
		{
			return note.Editable;
		}
		return false;
	}

	internal NoteItemBase(TNote value)
	{
		note = value;
	}

	/// <summary>
	/// Null notes sort first; a null or non-NoteItemBase argument makes this item compare as
	/// greater.
	/// </summary>
	public int CompareTo(object target)
	{
		if (target != null && target is NoteItemBase)
		{
			NoteItemBase other = (NoteItemBase)target;
			TNote tNote = GetNote();
			TNote tNote2 = other.GetNote();
			if (tNote == null)
			{
				if (tNote2 == null)
				{
					return 0;
				}
				return -1;
			}
			if (tNote2 == null)
			{
				return 1;
			}
			return tNote.CreateDate.CompareTo(tNote2.CreateDate);
		}
		return 1;
	}

	internal void UpdateBounds(Nevron.GraphicsCore.NRectangle newBounds)
	{
		// Size and location changes are detected separately, so each event fires only for what
		// changed, size first.
		bool flag = Bounds.Width != newBounds.Width || Bounds.Height != newBounds.Height;
		bool flag2 = Bounds.X != newBounds.X || Bounds.Y != newBounds.Y;
		Bounds = newBounds;
		// Clearing this makes the next SetBounds reuse the cached height instead of remeasuring.
		note.ContentsChanged = false;
		AppHelpers.SetPrivateFieldValue(this, "m_Bounds", typeof(NGalleryItem), newBounds);
		if (flag)
		{
			OnSizeChanged();
		}
		if (flag2)
		{
			OnLocationChanged();
		}
	}

	protected override void SetBounds(Nevron.GraphicsCore.NRectangle bounds)
	{
		// Without a panel the bounds go to UpdateBounds unchanged.
		if (GetGalleryPanel() != null)
		{
			if (GetGalleryPanel().NeedsScrollBar)
			{
				// Narrows the item by the scrollbar width so text wraps inside the visible area.
				bounds.Width = galleryPanel.ElementBounds.Width - GetGalleryPanel().VerticalScrollBar.Width;
			}
			// If ContentHeight starts at 0, items 40 and 60 high get Y 0 and 40, leaving
			// ContentHeight 100.
			bounds.Y = GetGalleryPanel().ContentHeight;
			// Below 8 the cached height counts as not yet measured.
			if (!note.ContentsChanged && Bounds.Height >= 8)
			{
				bounds.Height = Bounds.Height;
			}
			else
			{
				bounds.Height = MeasureHeight(bounds.Width, bounds.Height);
			}
			GetGalleryPanel().ContentHeight += bounds.Height;
		}
		UpdateBounds(bounds);
	}

	/// <summary>
	/// Returns DefaultItemHeight + text height + Inset, never less than minHeight, and just
	/// minHeight without a note or panel.
	/// </summary>
	internal int MeasureHeight(int width, int minHeight)
	{
		if (note != null && GetGalleryPanel() != null)
		{
			Graphics graphics = AppHelpers.SharedGraphics();
			StringFormat stringFormat = new StringFormat();
			stringFormat.Alignment = StringAlignment.Near;
			stringFormat.LineAlignment = StringAlignment.Near;
			int num;
			if (note.Lines != null && note.Lines.Length != 0)
			{
				num = 0;
				for (int i = 0; i < note.Lines.Length; i++)
				{
					int height = (int)graphics.MeasureString(note.Lines[i], GetGalleryPanel().Font, width - 6, stringFormat).Height;
					num += height + 6;
				}
			}
			else
			{
				SizeF sizeF = graphics.MeasureString(note.Contents, GetGalleryPanel().Font, width - 6, stringFormat);
				num = (int)(sizeF.Height + 0.5f);
			}
			// Texts taller than 50 px get 6 extra pixels.
			if (num > 50)
			{
				num += 6;
			}
			int num2 = NoteGalleryPanel.DefaultItemHeight + num + 3;
			if (num2 < minHeight)
			{
				num2 = minHeight;
			}
			return num2;
		}
		return minHeight;
	}

	protected virtual void DrawNoteText(Graphics graphics, SolidBrush brush, Font font, Rectangle rect)
	{
		string text = note.BuildHeader();
		StringFormat stringFormat = new StringFormat();
		stringFormat.Alignment = StringAlignment.Far;
		stringFormat.LineAlignment = StringAlignment.Far;
		graphics.DrawString(text, font, brush, rect, stringFormat);
	}

	protected override void PaintContent(NPaintContext context)
	{
		if (note != null && GetGalleryPanel() != null)
		{
			Graphics graphics = context.Graphics;
			Rectangle rectangle = Bounds.ToRectangle();
			Color color = TextColor();
			SolidBrush solidBrush = new SolidBrush(color);
			// Header area, inset 3 px from the top-left and 9 px shorter; DrawNoteText draws into
			// it.
			Rectangle rectangle2 = new Rectangle(rectangle.X + 3, rectangle.Y + 3, rectangle.Width - 3, rectangle.Height - 9);
			bool hasLines;
			if (note.Lines != null && note.Lines.Length != 0)
			{
				hasLines = true;
				StringFormat stringFormat = new StringFormat();
				stringFormat.Alignment = StringAlignment.Near;
				stringFormat.LineAlignment = StringAlignment.Near;
				int num = NoteGalleryPanel.DefaultItemHeight;
				// Lines start 5 px down, with DefaultItemHeight reserved at the bottom, and
				// advance by the same height + 6 used in MeasureHeight.
				rectangle.Y += 5;
				rectangle.Height -= num + 5;
				rectangle.X += 3;
				rectangle.Width -= 6;
				int num2 = 0;
				while (num2 < note.Lines.Length)
				{
					graphics.DrawString(note.Lines[num2], GetGalleryPanel().Font, solidBrush, rectangle, stringFormat);
					num = (int)graphics.MeasureString(note.Lines[num2], GetGalleryPanel().Font, rectangle.Width, stringFormat).Height + 6;
					rectangle.Y += num;
					rectangle.Height -= num;
					num2++;
				}
				// With space left below the lines, the header area shrinks by that space minus the
				// Contents height, raising the header's bottom edge.
				if (rectangle.Height > GetGalleryPanel().Font.Height)
				{
					num = (int)(graphics.MeasureString(note.Contents, GetGalleryPanel().Font, rectangle.Width, stringFormat).Height + 0.5f);
					if (num < rectangle.Height)
					{
						rectangle2.Height -= rectangle.Height - num;
					}
				}
			}
			else
			{
				rectangle2.Height -= 2;
				hasLines = false;
			}
			bool flag = CanEdit();
			if (flag)
			{
				Image edit = PCSWMM.Properties.Resources.edit16;
				// A 12×12 icon, 19 px in from the right and bottom-aligned with the header area;
				// its hit area is inflated 2 px and highlighted only when selected or hovered.
				rectangle = new Rectangle(Bounds.Right - 12 - 3, rectangle2.Bottom - 12, 12, 12);
				Rectangle srcRect = new Rectangle(0, 0, edit.Width, edit.Height);
				rectangle.X -= 4;
				editButtonBounds = rectangle;
				editButtonBounds.Inflate(2, 2);
				if (base.State == ItemState.Selected || base.State == ItemState.MouseOver)
				{
					NUIRenderer.Fill(graphics, editButtonBounds, 90f, NUIManager.Palette.HighlightDark, NUIManager.Palette.HighlightLight, NUIManager.Palette.BlendStyle, RoundingStyle.All);
					Pen pen = new Pen(NUIManager.Palette.ControlBorder);
					graphics.DrawRectangle(pen, editButtonBounds);
					pen.Dispose();
				}
				graphics.DrawImage(edit, rectangle, srcRect, GraphicsUnit.Pixel);
				rectangle2.Width -= 22;
			}
			else
			{
				rectangle2.Width -= 6;
			}
			// Draws the header in grayscale; only a HighlightNoteItem without lines skips it.
			if (hasLines || !(this is HighlightNoteItem))
			{
				solidBrush.Color = NColorHelper.ToGrayScale(color);
				DrawNoteText(graphics, solidBrush, galleryPanel.Font, rectangle2);
			}
			solidBrush.Dispose();
		}
		else
		{
			// Falls back to default painting without a note or panel.
			base.PaintContent(context);
		}
	}
}
