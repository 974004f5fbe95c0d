/*
 * A gallery label that paints its own text in TextColor with the owning gallery panel's font,
 * widened to the panel width minus 18 pixels, and can draw a divider along its top edge. The text
 * rectangle is taken by reflection from a private property store in NImageAndTextItem.
 */
using Nevron.Collections;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System.Drawing;

internal class GalleryLabelElement : NLabelElement
{
	private NGalleryPanel galleryPanel;
	private bool showDivider;
	private Color textColor;

	public bool ShowDivider
	{
		get
		{
			return this.showDivider;
		}
		set
		{
			this.showDivider = value;
		}
	}

	public Color TextColor
	{
		get
		{
			return this.textColor;
		}
		set
		{
			this.textColor = value;
		}
	}

	public GalleryLabelElement(NGalleryPanel galleryPanel)
	{
		this.galleryPanel = galleryPanel;
	}

	public override void PaintText(NPaintContext context)
	{
		// Without a style or a panel nothing is painted, including the divider.
		if (context.Style != null && this.galleryPanel != null)
		{
			object value = AppHelpers.GetPrivateFieldValue(this, "l1llI11lI", typeof(NImageAndTextItem));
			if (value == null)
			{
				return;
			}
			// Slot 10 of the storage must hold an NRectangle; any other value skips painting.
			value = ((NSequentialPropertyStorage)value).GetValue(10);
			if (value is NRectangle)
			{
				NRectangle nrectangle = (NRectangle)value;
				// For example, a 200 px wide panel gives a 182 px text width; a panel 18 px wide
				// or less gives zero or less, and nothing is drawn.
				nrectangle.Width = this.galleryPanel.Width - 18;
				if (nrectangle.Width > 0 && nrectangle.Height > 0)
				{
					using (SolidBrush solidBrush = new SolidBrush(this.TextColor))
					{
						context.Graphics.DrawString(this.Text, this.galleryPanel.Font, solidBrush, nrectangle.ToRectangleF());
					}
					// The divider is drawn only when the text was drawn, across the top of the
					// element's Bounds.
					if (showDivider)
					{
						using (Pen pen = new Pen(NUIManager.Palette.Border))
						{
							context.Graphics.DrawLine(pen, this.Bounds.X, this.Bounds.Y, this.Bounds.Right, this.Bounds.Y);
						}
					}
				}
			}
		}
	}
}
