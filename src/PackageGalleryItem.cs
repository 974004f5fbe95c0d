/*
 * Draws one project entry as a custom tile inside a Nevron gallery, replacing the base painting
 * whenever the item has an entry and can find its gallery. The owning gallery and the tile bounds
 * are read from private base-class fields by reflection. The bounds are shrunk for a border, and
 * shrunk again while the owner's drag manager is active. Painting fills the tile with the entry's
 * tab color, then draws a kind-specific icon or a cropped overlay thumbnail, an optional status
 * bar, the name split into lines at the bottom, and a state-dependent highlight frame. Icons, the
 * text format and the display text are built lazily and cached.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

internal class PackageGalleryItem : NGalleryItem
{
    internal const int BorderInset = 2;
    private ProjectItem entry;
    private DraggableGalleryPanel gallery;
    private static Image packageIcon;
    private static Image lockedPackageIcon;
    /// <summary>
    /// Starts false; ClearOverlay sets it true, and DrawIcon draws the overlay only while it is
    /// false.
    /// </summary>
    private bool faded;
    private Image overlayImage;
    /// <summary>
    /// Cached multi-line name; null means GetDisplayText rebuilds it, which ChangeEntry forces.
    /// </summary>
    private string displayText;
    private static StringFormat textFormat;

    internal DraggableGalleryPanel hostGallery;
    /// <summary>
    /// When set, PaintBackground and PaintContent draw nothing for an item that has an entry and a
    /// gallery; PaintItem ignores it.
    /// </summary>
    internal bool suppressPaint;

    internal string rawText;

    internal ProjectItem GetEntry()
    {
        return this.entry;
    }

    /// <summary>
    /// Reads the base class's private gallery field by reflection on the first call and caches it,
    /// so a different gallery is only seen after ClearGallery.
    /// </summary>
    internal DraggableGalleryPanel GetGallery()
    {
        if (this.gallery == null)
        {
            Type type = typeof(NGalleryItem);
            this.gallery = (DraggableGalleryPanel)AppHelpers.GetPrivateFieldValue(this, "l1llIIIll", type);
        }
        return this.gallery;
    }

    /// <summary>
    /// Takes the base class's private bounds by reflection and shrinks them 2 px per side, plus 2
    /// px more while the owner's drag manager is active. A 100x80 tile at the origin gives
    /// (2,2,96,76), or (4,4,92,72) during a drag.
    /// </summary>
    internal Rectangle GetBounds()
    {
        NRectangle nrectangle = (NRectangle)AppHelpers.GetPrivateFieldValue(this, "m_Bounds", typeof(NGalleryItem));
        Rectangle result = nrectangle.ToRectangle();
        result.Inflate(-2, -2);
        if (this.GetGallery().ownerControl != null && this.GetGallery().ownerControl.DragManager.IsActive())
        {
            result.Inflate(-2, -2);
        }
        return result;
    }

    internal static Image GetPackageIcon()
    {
        // Rebuilt whenever IsImageValid rejects the cached bitmap; the 72 px resource is scaled
        // down into a new 48x48 bitmap.
        if (!FormOpenLayer.IsImageValid(PackageGalleryItem.packageIcon))
        {
            PackageGalleryItem.packageIcon = new Bitmap(48, 48);
            Image image = Resources.package72;
            Graphics.FromImage(PackageGalleryItem.packageIcon).DrawImage(image, new Rectangle(0, 0, 48, 48), new Rectangle(0, 0, 72, 72), GraphicsUnit.Pixel);
        }
        return PackageGalleryItem.packageIcon;
    }

    private static Image GetLockedPackageIcon()
    {
        // Copies the package icon and draws the lock image 3 px in from its left and bottom edges;
        // GetPackageIcon rebuilds the base icon first if needed.
        if (!FormOpenLayer.IsImageValid(PackageGalleryItem.lockedPackageIcon))
        {
            PackageGalleryItem.lockedPackageIcon = new Bitmap(48, 48);
            Image image = Resources._16_lock;
            Graphics graphics = Graphics.FromImage(PackageGalleryItem.lockedPackageIcon);
            graphics.DrawImage(PackageGalleryItem.GetPackageIcon(), 0, 0);
            graphics.DrawImage(image, new Point(3, PackageGalleryItem.lockedPackageIcon.Height - image.Height - 3));
        }
        return PackageGalleryItem.lockedPackageIcon;
    }

    internal bool IsFaded()
    {
        return this.faded;
    }

    internal Image GetOverlayImage()
    {
        return this.overlayImage;
    }

    /// <summary>
    /// Joins the name parts one per line and trims the trailing newline; the result stays cached
    /// until ChangeEntry clears it.
    /// </summary>
    internal string GetDisplayText()
    {
        if (this.displayText == null)
        {
            string[] nameParts = this.SplitNameParts();
            StringBuilder lines = new StringBuilder();
            for (int i = 0; i < nameParts.Length; i++)
            {
                lines.AppendLine(nameParts[i]);
            }
            this.displayText = lines.ToString().Trim();
        }
        return this.displayText;
    }

    /// <summary>
    /// Near horizontal and far vertical alignment put the name at the bottom-left of its layout
    /// rectangle.
    /// </summary>
    private static StringFormat GetTextFormat()
    {
        if (PackageGalleryItem.textFormat == null)
        {
            PackageGalleryItem.textFormat = new StringFormat();
            PackageGalleryItem.textFormat.Alignment = StringAlignment.Near;
            PackageGalleryItem.textFormat.LineAlignment = StringAlignment.Far;
        }
        return PackageGalleryItem.textFormat;
    }

    public bool HasSingleItem()
    {
        return this.GetGallery() != null && this.GetGallery().Items.Count == 1;
    }

    internal PackageGalleryItem(ProjectItem item)
    {
        this.entry = item;
    }

    /// <summary>
    /// Splits BaseName on underscores and commas, drops empty pieces and trims each one, so
    /// "Storm_Run, A" gives Storm, Run and A. Returns null when there is no entry or no base name.
    /// </summary>
    internal string[] SplitNameParts()
    {
        if (this.GetEntry() != null && this.GetEntry().BaseName != null)
        {
            char[] separator = new char[]
            {
                '_',
                ','
            };
            string[] parts = this.GetEntry().BaseName.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = parts[i].Trim();
            }
            return parts;
        }
        return null;
    }

    internal void ClearGallery()
    {
        this.gallery = null;
    }

    /// <summary>
    /// Requires a current entry, because its tab color is carried over to the new item. The cached
    /// display text is dropped so the new name is split afresh.
    /// </summary>
    internal void ChangeEntry(ProjectItem item)
    {
        Color color = this.entry.TabColor;
        this.entry = item;
        this.displayText = null;
        item.ChangeTabColor(color);
    }

    internal void SetOverlay(Image image, bool isFaded)
    {
        this.overlayImage = image;
        this.faded = isFaded;
    }

    internal void ClearOverlay()
    {
        this.overlayImage = null;
        this.faded = true;
    }

    internal void ApplyItemState(ItemState state)
    {
        base.SetItemState(state);
    }

    /// <summary>
    /// Paints into the given graphics outside the gallery's paint cycle and ignores suppressPaint.
    /// Only the fill and the text use the given bounds; the icon, status bar and highlight still
    /// use GetBounds.
    /// </summary>
    internal void PaintItem(Graphics graphics, Rectangle bounds)
    {
        this.PaintItemBackground(graphics, bounds);
        this.PaintItemContent(graphics, bounds);
    }

    protected override void PaintBackground(NPaintContext context)
    {
        if (this.GetEntry() != null && this.GetGallery() != null)
        {
            if (this.suppressPaint)
            {
                return;
            }
            Graphics graphics = context.Graphics;
            Rectangle bounds = this.GetBounds();
            this.PaintItemBackground(graphics, bounds);
            return;
        }
        else
        {
            base.PaintBackground(context);
        }
    }

    private void PaintItemBackground(Graphics graphics, Rectangle bounds)
    {
        SolidBrush brush = new SolidBrush(this.GetEntry().TabColor);
        graphics.FillRectangle(brush, bounds);
        brush.Dispose();
    }

    protected override void PaintContent(NPaintContext context)
    {
        if (this.GetEntry() != null && this.GetGallery() != null)
        {
            if (this.suppressPaint)
            {
                return;
            }
            Graphics graphics = context.Graphics;
            Rectangle bounds = this.GetBounds();
            this.PaintItemContent(graphics, bounds);
            // While a drag is active, the drawn content is washed with gray at alpha 128 of 255.
            if (this.GetGallery().ownerControl.DragManager.IsActive())
            {
                SolidBrush solidBrush = new SolidBrush(Color.FromArgb(128, 0x80, 0x80, 0x80));
                graphics.FillRectangle(solidBrush, bounds);
                solidBrush.Dispose();
                return;
            }
        }
        else
        {
            base.PaintContent(context);
        }
    }

    private void PaintItemContent(Graphics graphics, Rectangle bounds)
    {
        SolidBrush solidBrush = new SolidBrush(Color.White);
        this.DrawIcon(graphics);
        Color tabColor = this.GetEntry().TabColor;
        // Relative luminance from linearized sRGB channels picks the text color: above 0.3 the
        // palette's control text is used, otherwise white. Mid gray 128 linearizes to about 0.216
        // and keeps white text; pure white gives 1.0 and gets control text.
        if (0.2126 * (double)this.ToLinear((int)tabColor.R) + 0.7152 * (double)this.ToLinear((int)tabColor.G) + 0.0722 * (double)this.ToLinear((int)tabColor.B) > 0.3)
        {
            solidBrush.Color = NUIManager.Palette.ControlText;
        }
        bounds.Inflate(-4, -4);
        // When a status bar is drawn, the text box loses another 4 px at the bottom so the text
        // ends above the bar.
        if (this.DrawIndicator(graphics))
        {
            bounds.Height -= 4;
        }
        graphics.DrawString(this.GetDisplayText(), this.GetGallery().Font, solidBrush, bounds, PackageGalleryItem.GetTextFormat());
        solidBrush.Dispose();
    }

    /// <summary>
    /// Same test as DrawIndicator without drawing, used to reserve room under the overlay
    /// thumbnail. The cast throws if an entry of the default kind is not a ProjectScenario.
    /// </summary>
    private bool HasIndicator()
    {
        return this.entry.Kind == default(ReportSection) && ((ProjectScenario)this.entry).MissingValue != -999.0;
    }

    private bool DrawIndicator(Graphics graphics)
    {
        if (this.entry.Kind == default(ReportSection))
        {
            ProjectScenario scenario = (ProjectScenario)this.entry;
            // At -999.0 no bar is drawn, and false tells the caller to keep the full text height.
            if (scenario.MissingValue == -999.0)
            {
                return false;
            }
            Color color;
            // Above 5 gives the error color, above 1 up to 5 the warning color, and 1 or less the
            // ok color, so 3.2 is drawn as a warning.
            if (scenario.MissingValue > 5.0)
            {
                color = AppContext.MainForm.errorColor;
            }
            else if (scenario.MissingValue > 1.0)
            {
                color = AppContext.MainForm.warningColor;
            }
            else
            {
                color = AppContext.MainForm.okColor;
            }
            Rectangle bounds = this.GetBounds();
            int lineY = bounds.Bottom - 6;
            Pen pen = new Pen(color, 3f);
            graphics.DrawLine(pen, bounds.X + 4, lineY, bounds.Right - 4, lineY);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Entries of kinds Value2, Value3 and Value4 get a fixed icon placed above the text; every
    /// other case falls through to the overlay thumbnail. Both paths end in DrawHighlight, passing
    /// the thumbnail's bottom or 0.
    /// </summary>
    protected virtual void DrawIcon(Graphics graphics)
    {
        Image image;
        if (this.GetEntry() != null)
        {
            if (this.GetEntry().Kind == ReportSection.Value3)
            {
                image = Resources.tsp48;
            }
            else if (this.GetEntry().Kind == ReportSection.Value2)
            {
                image = Resources.rap48;
            }
            else if (this.GetEntry().Kind == ReportSection.Value4)
            {
                // A label tagged with a locked ProjectPackager shows the lock variant; any other
                // tag gets the plain package icon.
                if (this.Label.Tag is ProjectPackager)
                {
                    if (((ProjectPackager)this.Label.Tag).isLocked)
                    {
                        image = PackageGalleryItem.GetLockedPackageIcon();
                    }
                    else
                    {
                        image = PackageGalleryItem.GetPackageIcon();
                    }
                }
                else
                {
                    image = PackageGalleryItem.GetPackageIcon();
                }
            }
            else
            {
                image = null;
            }
            if (image != null)
            {
                Rectangle imageRect = new Rectangle(0, 0, image.Width, image.Height);
                int textTop = this.MeasureTextHeight(graphics);
                Rectangle targetRect = this.GetBounds();
                targetRect.Inflate(-3, -3);
                // textTop becomes the y where the bottom-aligned text starts, 3 px above the text
                // within the 3 px-inset bounds.
                textTop = targetRect.Bottom - textTop - 3;
                targetRect.X += (targetRect.Width - imageRect.Width) / 2;
                targetRect.Y += (targetRect.Height - imageRect.Height) / 2;
                targetRect.Width = imageRect.Width;
                targetRect.Height = imageRect.Height;
                // A centered icon that overlaps the text is pushed up to end at textTop. If that
                // moves it above y 3, it is shrunk to fit between 3 and textTop, keeping its
                // aspect and recentered. A 48x48 icon with textTop 40 becomes 37x37 at y 3,
                // shifted 5 px right.
                if (targetRect.Bottom > textTop)
                {
                    targetRect.Y = textTop - targetRect.Height;
                    if (targetRect.Y < 3 && textTop > 3)
                    {
                        targetRect.Height = textTop - 3;
                        targetRect.Y = 3;
                        int width = imageRect.Width * targetRect.Height / imageRect.Height;
                        targetRect.X += (targetRect.Width - width) / 2;
                        targetRect.Width = width;
                    }
                }
                graphics.DrawImage(image, targetRect, imageRect, GraphicsUnit.Pixel);
                this.DrawHighlight(graphics, 0);
                return;
            }
        }
        // Reached when no kind icon was drawn. A thumbnail is drawn only if an overlay is set and
        // the item is not faded; otherwise DrawHighlight gets 0 and draws no inner frame.
        int imageBottom = 0;
        image = this.GetOverlayImage();
        if (image != null && !this.faded)
        {
            Rectangle bounds = this.GetBounds();
            bounds.Inflate(-4, -4);
            imageBottom = this.MeasureTextHeight(graphics);
            // Thumbnail height is the inner box minus the text height and 8 px, and 4 px less when
            // a status bar is shown.
            imageBottom = bounds.Height - imageBottom - 8;
            if (this.HasIndicator())
            {
                imageBottom -= 4;
            }
            Size thumbnailSize = FormMain.ThumbnailSize;
            // The variable height actually holds the thumbnail width, derived from the aspect of
            // FormMain.ThumbnailSize. If it exceeds the box width, it is clamped and the height is
            // recomputed from the same ratio. The thumbnail is right-aligned.
            int height = thumbnailSize.Width * imageBottom / thumbnailSize.Height;
            if (height > bounds.Width)
            {
                height = bounds.Width;
                imageBottom = height * thumbnailSize.Height / thumbnailSize.Width;
            }
            bounds.X = bounds.Right - height;
            bounds.Width = height;
            bounds.Height = imageBottom;
            Rectangle sourceRect = new Rectangle(0, 0, image.Width, image.Height);
            double sourceAspect = (double)sourceRect.Width * 1.0 / (double)sourceRect.Height;
            double targetAspect = (double)bounds.Width * 1.0 / (double)bounds.Height;
            // Center-crops the source to the target aspect. A 400x300 image in a 120x60 box
            // (aspect 2.0) keeps 400x200, trimming 50 px from top and bottom; a wider source is
            // trimmed left and right instead.
            if (sourceAspect < targetAspect)
            {
                imageBottom = (int)((double)sourceRect.Width / targetAspect);
                imageBottom = (sourceRect.Height - imageBottom) / 2;
                sourceRect.Inflate(0, -imageBottom);
            }
            else if (sourceAspect > targetAspect)
            {
                height = (int)((double)sourceRect.Height * targetAspect);
                height = (sourceRect.Width - height) / 2;
                sourceRect.Inflate(-height, 0);
            }
            graphics.DrawImage(image, bounds, sourceRect, GraphicsUnit.Pixel);
            imageBottom = bounds.Bottom;
        }
        this.DrawHighlight(graphics, imageBottom);
    }

    /// <summary>
    /// Draws only for Hot, HighlightSelect, Selected or HighlightDrop. Hot uses the palette
    /// highlight color and the others its lighter variant. A non-zero imageBottom adds a 2 px
    /// tab-colored frame around the thumbnail area, and every state except HighlightDrop gets an
    /// outer black 2 px frame.
    /// </summary>
    private void DrawHighlight(Graphics graphics, int imageBottom)
    {
        if (base.State == ItemState.Hot || base.State == ItemState.HighlightSelect || base.State == ItemState.Selected || base.State == ItemState.HighlightDrop)
        {
            Pen pen = new Pen(NUIManager.Palette.Highlight, 3f);
            if (base.State != ItemState.Hot)
            {
                pen.Color = NUIManager.Palette.HighlightLight;
            }
            Rectangle bounds = this.GetBounds();
            bounds.Inflate(-2, -2);
            // DrawRectangle spans one pixel more than its width and height, so both are reduced by
            // one.
            bounds.Width--;
            bounds.Height--;
            graphics.DrawRectangle(pen, bounds);
            if (imageBottom > 0)
            {
                Rectangle innerBounds = bounds;
                innerBounds.Inflate(-2, -2);
                innerBounds.Offset(1, 1);
                innerBounds.Width--;
                innerBounds.Height = imageBottom - bounds.Y;
                pen.Color = this.GetEntry().TabColor;
                pen.Width = 2f;
                graphics.DrawRectangle(pen, innerBounds);
            }
            if (base.State != ItemState.HighlightDrop)
            {
                bounds = this.GetBounds();
                bounds.Inflate(-1, -1);
                pen.Color = Color.Black;
                pen.Width = 2f;
                graphics.DrawRectangle(pen, bounds);
            }
            pen.Dispose();
        }
    }

    private int MeasureTextHeight(Graphics graphics)
    {
        Rectangle bounds = this.GetBounds();
        bounds.Inflate(-4, -4);
        SizeF sizeF = graphics.MeasureString(this.GetDisplayText(), this.gallery.Font, bounds.Width);
        return (int)sizeF.Height;
    }

    /// <summary>
    /// Converts one 0 to 255 sRGB channel to linear light: low values are divided by 12.92, and the
    /// rest go through the 2.4 power curve.
    /// </summary>
    private double ToLinear(int component)
    {
        double channel = (double)component / 255.0;
        if (channel <= 0.03928)
        {
            channel /= 12.92;
        }
        else
        {
            channel = Math.Pow((channel + 0.055) / 1.055, 2.4);
        }
        return channel;
    }
}
