/*
 * Defines the base control for items placed on a printable page layout. Each item keeps its
 * position and size in page units: millimetres when the owning page uses the SI unit system,
 * inches otherwise. It turns these into pixel rectangles in two ways: UpdateBounds computes the
 * editing-canvas rectangles that hit-testing and handle drawing read, and GetDrawBounds computes
 * output rectangles for a DpiScale. Property setters clamp values to the page, then call
 * UpdateBounds, then ask the Canvas to rebuild its page image. Rendering runs from RenderObject or
 * DrawBody through DrawWithBorder, which draws the overlay, the fill with its layered shadow, and
 * the border. Localized property labels and category names are cached in statics, cleared by
 * ResetCachedProps and written back into property descriptors by RefreshCategories. WriteXml and
 * ReadXml persist the shared attributes, and ReadXml ends by working out the frame style again
 * from the loaded values.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using PCSWMM.GUI.Components;

namespace PCSWMM.Print
{
    /// <summary>
    /// Base type for every page item, including the page itself. Location, size, padding and line
    /// lengths are in page units, and border widths are in twips, converted with Width / 1440 ×
    /// dpi. The static dpi and the Canvas view mapping tie these units to pixels.
    /// </summary>
    [Serializable]
    public class TPrintObject : UserControl
    {
        /// <summary>
        /// The second argument of the label attributes (9) is this property's index in BaseProps,
        /// and the first (1) is its index in Categories. The other base properties follow the same
        /// pairing.
        /// </summary>
        [PrintPropertyDescription(1, 9), System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(EditorBrowsableState.Always), PrintDisplayName(1, 9)]
        public virtual TShape ShapeType
        {
            get
            {
                return this._shapeType;
            }
            set
            {
                // The new shape is stored before the size fix-ups below, so the line checks in
                // RealSize and UpdateBounds see the new type.
                this._shapeType = value;
                // A vertical line is kept at zero width. If it has no length yet it gets a default
                // of 25.4 page units in SI (25.4 mm, one inch) or 1 inch otherwise, so it stays
                // visible and can be grabbed.
                if (this._shapeType == PCSWMM.Enums.TShape.VerticalLine)
                {
                    if (this._size.Width != 0f)
                    {
                        this._size.Width = 0f;
                        // UpdateBounds runs after each size change so AbsBounds and SelectBounds
                        // match the collapsed width before the canvas repaints.
                        this.UpdateBounds();
                    }
                    if (this._size.Height == 0f)
                    {
                        // With no TopPage the unit system is unknown, and the default of 1 is used
                        // as if the page were in inches.
                        if ((this.TopPage != null) && (this.TopPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI))
                        {
                            this._size.Height = 25.4f;
                        }
                        else
                        {
                            this._size.Height = 1f;
                        }
                        this.UpdateBounds();
                    }
                }
                else if (this._shapeType == PCSWMM.Enums.TShape.HorizontalLine)
                {
                    if (this._size.Height != 0f)
                    {
                        this._size.Height = 0f;
                        this.UpdateBounds();
                    }
                    if (this._size.Width == 0f)
                    {
                        if ((this.TopPage != null) && (this.TopPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI))
                        {
                            this._size.Width = 25.4f;
                        }
                        else
                        {
                            this._size.Width = 1f;
                        }
                        this.UpdateBounds();
                    }
                }
                // The page image is invalidated on every assignment, even when the shape did not
                // change.
                if (this.Canvas != null)
                {
                    this.Canvas.InvalidatePageImage();
                }
            }
        }

        [PrintPropertyDescription(1, 8), System.ComponentModel.EditorBrowsable(EditorBrowsableState.Always), System.ComponentModel.Browsable(false), PropertyFilter(false), PrintDisplayName(1, 8)]
        public virtual PrintFontSetting FontStyle
        {
            get
            {
                return this._fontStyle;
            }
            set
            {
                // A null value is ignored without any message, so the current font setting stays
                // in place.
                if (value != null)
                {
                    this._fontStyle = value;
                    // The control's own Font is kept equal to the setting's TextFont, because
                    // MeasureText, DrawDescription and DrawErrorText read this.Font rather than
                    // the setting.
                    base.Font = value.TextFont;
                    if (this.Canvas != null)
                    {
                        this.Canvas.InvalidatePageImage();
                    }
                }
            }
        }

        [PrintPropertyDescription(1, 7), System.ComponentModel.Editor(typeof(FrameStyleEditor), typeof(UITypeEditor)), System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(EditorBrowsableState.Always), PropertyFilter(false), PrintCategory(1), PrintDisplayName(1, 7)]
        public virtual TFrameStyle FrameStyle
        {
            get
            {
                return this.m_frameStyle;
            }
            set
            {
                // All logic is in SetFrameStyleInternal. A preset style overwrites padding, drop
                // shadow and border (and for some presets the background). Custom only records the
                // value.
                this.SetFrameStyleInternal(value);
            }
        }

        /// <summary>
        /// Under the component-model ShouldSerialize naming rule, each of these methods returning
        /// false tells designer serialization and property grids never to persist the matching
        /// property or show it as changed. These values are saved only through WriteXml.
        /// </summary>
        public bool ShouldSerializeName()
        {
            return false;
        }

        public bool ShouldSerializeRealLocation()
        {
            return false;
        }

        public bool ShouldSerializeRealSize()
        {
            return false;
        }

        public bool ShouldSerializeBGColor()
        {
            return false;
        }

        public bool ShouldSerializeDropShadow()
        {
            return false;
        }

        public bool ShouldSerializeBorder()
        {
            return false;
        }

        public bool ShouldSerializeShapeType()
        {
            return false;
        }

        public bool ShouldSerializeSequenceLink()
        {
            return false;
        }

        public bool ShouldSerializeIsTransparent()
        {
            return false;
        }

        public bool ShouldSerializeFontStyle()
        {
            return false;
        }

        public bool ShouldSerializePadding()
        {
            return false;
        }

        public bool ShouldSerializeFrameStyle()
        {
            return false;
        }

        /// <summary>
        /// Snapshot of RealLocation taken when a mouse drag starts. MoveByMouse adds the drag
        /// deltas to this value, not to the current location, so rounding does not build up over
        /// many mouse moves.
        /// </summary>
        internal virtual FloatPoint MouseDwLocation
        {
            get
            {
                return this.mouseDownLocation;
            }
            set
            {
                this.mouseDownLocation = value;
            }
        }

        /// <summary>
        /// Size snapshot for a drag, paired with MouseDwLocation. It is marked NonSerialized like
        /// the location snapshot.
        /// </summary>
        internal FloatSize MouseDwSize
        {
            get
            {
                return this.mouseDownSize;
            }
            set
            {
                this.mouseDownSize = value;
            }
        }

        /// <summary>
        /// When true, DrawBorder still draws the border shadow but skips the final border stroke
        /// for circles, ellipses, rounded rectangles and rectangle-like shapes. Straight lines
        /// ignore this flag.
        /// </summary>
        internal bool LateBorder
        {
            get
            {
                return this._lateBorder;
            }
            set
            {
                this._lateBorder = value;
            }
        }

        /// <summary>
        /// The setter trims the new name and rejects it when it is empty or already used anywhere
        /// under TopPage. In both cases it shows a localized message box and leaves the old name in
        /// place, so callers get no exception or return value.
        /// </summary>
        [PrintPropertyDescription(1, 0), System.ComponentModel.Browsable(false), PrintCategory(1), PropertyFilter(true), PrintDisplayName(1, 0), System.ComponentModel.EditorBrowsable(EditorBrowsableState.Always)]
        public virtual string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                string text = value;
                if (text != null)
                {
                    text = text.Trim();
                }
                // Null, empty and all-whitespace input all land here, because trimming turns
                // whitespace into an empty string.
                if (string.IsNullOrEmpty(text))
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5710"), MessageBoxIcon.Hand);
                }
                else if (this.IsNameUsed(this._topPage, this, text))
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5711"), MessageBoxIcon.Hand);
                }
                else
                {
                    // The list entry in the template form is renamed before base.Name changes,
                    // because RenameListItem is passed the old name to find the entry.
                    if ((this.ParentForm != null) && (this.ParentForm is FormTemplate))
                    {
                        (this.ParentForm as FormTemplate).RenameListItem(base.Name, text);
                    }
                    base.Name = text;
                }
            }
        }

        /// <summary>
        /// Setter clamps the new position so the item stays on the page. Example with a page 8.5
        /// wide: an item of width 2 moved to x = 7 gives 7 + 2 &gt; 8.5, so x becomes
        /// Math.Round(8.5 − 2, 2) = 6.5.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Always), PrintPropertyDescription(1, 1), PropertyFilter(true), PrintCategory(1), PrintDisplayName(1, 1), System.ComponentModel.Browsable(false)]
        public virtual FloatPoint RealLocation
        {
            get
            {
                return this._loc;
            }
            set
            {
                float x = value.X;
                float y = value.Y;
                // Clamping needs the page size, so without a TopPage the value is stored exactly
                // as given.
                if (this.TopPage != null)
                {
                    // The left edge is clamped before the right edge. If an item is wider than the
                    // page, the right-edge rule runs last and leaves x negative: for width 10 on
                    // an 8.5 page, x = −1.5.
                    if (x < 0f)
                    {
                        x = 0f;
                    }
                    if ((x + this.RealSize.Width) > this.TopPage.RealSize.Width)
                    {
                        // Rounding to two decimals (DecNum) matches the precision that
                        // ScreenToLocation and ScreenToSize produce.
                        x = (float)Math.Round((double)(this.TopPage.RealSize.Width - this.RealSize.Width), 2);
                    }
                    if (y < 0f)
                    {
                        y = 0f;
                    }
                    if ((y + this.RealSize.Height) > this.TopPage.RealSize.Height)
                    {
                        y = (float)Math.Round((double)(this.TopPage.RealSize.Height - this.RealSize.Height), 2);
                    }
                }
                this._loc = new FloatPoint(x, y);
                // AbsBounds, SelectBounds and DisplayBounds depend on the location, so they are
                // recomputed before the canvas repaints.
                this.UpdateBounds();
                if (this.Canvas != null)
                {
                    this.Canvas.InvalidatePageImage();
                }
            }
        }

        /// <summary>
        /// Write-only raw setter: it does not clamp, does not recompute bounds and does not
        /// invalidate the canvas. MoveByMouse uses it and calls UpdateBounds itself. The equality
        /// test only skips a store of the same value.
        /// </summary>
        public virtual FloatPoint SetRealLoc
        {
            set
            {
                if ((this._loc.X != value.X) || (this._loc.Y != value.Y))
                {
                    this._loc = value;
                }
            }
        }

        /// <summary>
        /// Setter shrinks the size so the item ends at the page's right and bottom edges at most;
        /// it sets no lower bound. Example: x = 6 on an 8.5 page with a requested width of 3 gives
        /// width Math.Round(8.5 − 6, 2) = 2.5.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Always), System.ComponentModel.Browsable(false), PrintPropertyDescription(1, 2), PropertyFilter(true), PrintCategory(1), PrintDisplayName(1, 2)]
        public virtual FloatSize RealSize
        {
            get
            {
                return this._size;
            }
            set
            {
                // For SequenceMarker the whole assignment is ignored, so a marker's size cannot be
                // changed through this property.
                if (!(this is SequenceMarker))
                {
                    float width = value.Width;
                    float height = value.Height;
                    if (this.TopPage != null)
                    {
                        if ((width + this.RealLocation.X) > this.TopPage.RealSize.Width)
                        {
                            width = (float)Math.Round((double)(this.TopPage.RealSize.Width - this.RealLocation.X), 2);
                        }
                        if ((height + this.RealLocation.Y) > this.TopPage.RealSize.Height)
                        {
                            height = (float)Math.Round((double)(this.TopPage.RealSize.Height - this.RealLocation.Y), 2);
                        }
                    }
                    // Line shapes force their zero dimension again after clamping, so a size
                    // entered in a property grid cannot give a line any thickness.
                    if (this._shapeType == PCSWMM.Enums.TShape.VerticalLine)
                    {
                        width = 0f;
                    }
                    else if (this._shapeType == PCSWMM.Enums.TShape.HorizontalLine)
                    {
                        height = 0f;
                    }
                    this._size = new FloatSize(width, height);
                    this.UpdateBounds();
                    // RealSizeChanged is raised after UpdateBounds, so handlers read bounds that
                    // already match the new size.
                    this.OnRealSizeChanged(new EventArgs());
                    if (this.Canvas != null)
                    {
                        this.Canvas.InvalidatePageImage();
                    }
                }
            }
        }

        /// <summary>
        /// Raw size setter used while resizing with the mouse. It applies the line-shape zeroing
        /// but does not clamp to the page, recompute bounds or invalidate.
        /// </summary>
        public FloatSize SetRealSize
        {
            set
            {
                float width = value.Width;
                float height = value.Height;
                if (this._shapeType == PCSWMM.Enums.TShape.VerticalLine)
                {
                    width = 0f;
                }
                else if (this._shapeType == PCSWMM.Enums.TShape.HorizontalLine)
                {
                    height = 0f;
                }
                this._size = new FloatSize(width, height);
                // Control.MouseButtons is the current global button state. RealSizeChanged is
                // raised only while the left button is down, so setting this property in code with
                // no drag in progress raises no event.
                if (Control.MouseButtons == MouseButtons.Left)
                {
                    this.OnRealSizeChanged(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Setter stores the color first, so the canvas calls below already see it. Only the
        /// Canvas.A channel matters elsewhere: alpha 0 is treated as no background by
        /// DrawWithBorder, DrawDescription and HitTest.
        /// </summary>
        [PrintPropertyDescription(1, 3), System.ComponentModel.EditorBrowsable(EditorBrowsableState.Always), System.ComponentModel.Browsable(false), PrintCategory(1), PropertyFilter(true), PrintDisplayName(1, 3)]
        public virtual Color BGColor
        {
            get
            {
                return this._bgColor;
            }
            set
            {
                this._bgColor = value;
                if (this.Canvas != null)
                {
                    // For markers the setter calls Canvas.ToggleLocked, and for icons
                    // Canvas.ToggleSuspended, before invalidating. DrawDescription reads
                    // Canvas.IsLocked for markers and Canvas.IsSuspended for icons to decide
                    // whether to draw a description.
                    if (this is SequenceMarker)
                    {
                        this.Canvas.ToggleLocked();
                    }
                    else if (this is IconItem)
                    {
                        this.Canvas.ToggleSuspended();
                    }
                    this.Canvas.InvalidatePageImage();
                }
            }
        }

        /// <summary>
        /// Like BGColor, this setter calls Canvas.ToggleLocked, but only for SequenceMarker items,
        /// and then invalidates the page image.
        /// </summary>
        [PrintPropertyDescription(1, 4), System.ComponentModel.EditorBrowsable(EditorBrowsableState.Always), System.ComponentModel.Browsable(false), PrintCategory(1), PropertyFilter(true), PrintDisplayName(1, 4)]
        public virtual bool DropShadow
        {
            get
            {
                return this._dropShadow;
            }
            set
            {
                this._dropShadow = value;
                if (this.Canvas != null)
                {
                    if (this is SequenceMarker)
                    {
                        this.Canvas.ToggleLocked();
                    }
                    this.Canvas.InvalidatePageImage();
                }
            }
        }

        /// <summary>
        /// Replacing the border does not invalidate the canvas or call UpdateBounds. The border
        /// width feeds the SelectBounds pen allowance, so selection rectangles keep the old width
        /// until the next UpdateBounds.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Always), PrintPropertyDescription(1, 5), PrintDisplayName(1, 5), System.ComponentModel.Browsable(false), PropertyFilter(true), PrintCategory(1)]
        public virtual BorderSettings Border
        {
            get
            {
                return this._border;
            }
            set
            {
                this._border = value;
            }
        }

        /// <summary>
        /// Padding is in page units and shrinks the content rectangle in GetBoundsFor.
        /// DetectFrameStyle compares Padding.All with the preset sizes, so changing padding by hand
        /// makes the frame style read back as Custom.
        /// </summary>
        [PropertyFilter(true), PrintDisplayName(1, 6), PrintPropertyDescription(1, 6), PrintCategory(1), System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(EditorBrowsableState.Always)]
        public virtual PageMargins Padding
        {
            get
            {
                return this._padding;
            }
            set
            {
                this._padding = value;
                if (this.Canvas != null)
                {
                    this.Canvas.InvalidatePageImage();
                }
            }
        }

        /// <summary>
        /// Number picks the SequenceMarker on the same page whose Sequence equals it. A value below
        /// 1 means no link: DrawSequenceLink needs at least 1 and WriteXml writes the element only
        /// when it is above 0.
        /// </summary>
        [PrintDisplayName(1, 11), PrintPropertyDescription(1, 11), System.ComponentModel.Browsable(false)]
        public virtual ItemPosition SequenceLink
        {
            get
            {
                return this._seqLink;
            }
            set
            {
                this._seqLink = value;
            }
        }

        /// <summary>
        /// When true, DrawFillAndShadow fills with alpha 178 out of 255 in place of the background
        /// color's own alpha, keeping its RGB.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public virtual bool IsTransparent
        {
            get
            {
                return this._isTransparent;
            }
            set
            {
                this._isTransparent = value;
                if (this.Canvas != null)
                {
                    this.Canvas.InvalidatePageImage();
                }
            }
        }

        /// <summary>
        /// Subclasses override this to return true. The base value is always false.
        /// </summary>
        public virtual bool KeepProportion
        {
            get
            {
                return false;
            }
        }

        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                // A selection change calls Canvas.Invalidate, while appearance properties call
                // InvalidatePageImage instead.
                this._isSelected = value;
                if (this.Canvas != null)
                {
                    this.Canvas.Invalidate();
                }
            }
        }

        public bool IsOnlyOne
        {
            get
            {
                return this._isOnlyOne;
            }
            set
            {
                this._isOnlyOne = value;
            }
        }

        /// <summary>
        /// Setting true on a PrintPage makes the page its own TopPage, so code that reads TopPage
        /// works the same for pages and for items. Setting false leaves TopPage unchanged.
        /// </summary>
        public bool IsPage
        {
            get
            {
                return this._isPage;
            }
            set
            {
                this._isPage = value;
                if (this._isPage && (this is PrintPage))
                {
                    this._topPage = (PrintPage)this;
                }
            }
        }

        public PrintPage TopPage
        {
            get
            {
                return this._topPage;
            }
            set
            {
                this._topPage = value;
            }
        }

        public PageCanvas Canvas
        {
            get
            {
                return this._canvas;
            }
            set
            {
                // UpdateBounds depends on the Canvas view rectangles, so assigning a canvas
                // recomputes bounds at once. Assigning null makes it take the fallback branch,
                // which updates only RealBounds.
                this._canvas = value;
                this.UpdateBounds();
            }
        }

        public bool IsLoadingTemplate
        {
            get
            {
                return this._isLoadingTemplate;
            }
            set
            {
                this._isLoadingTemplate = value;
            }
        }

        /// <summary>
        /// A line is appended only when both Canvas and Canvas.TextBuffer exist. Otherwise the
        /// message is dropped without any error. The localized format receives the item name and
        /// the message.
        /// </summary>
        public void LogMessage(string message)
        {
            if ((this.Canvas != null) && (this.Canvas.TextBuffer != null))
            {
                this.Canvas.TextBuffer.AppendLine(string.Format(Localizer2.GetLocalizedString("5722"), this.Name, message));
            }
        }

        /// <summary>
        /// SelectBounds grown by a further 2 px on each side. Like SelectBounds, it is recomputed
        /// only when both Canvas and TopPage are set.
        /// </summary>
        public RectangleF DisplayBounds
        {
            get
            {
                return this._displayRect;
            }
        }

        /// <summary>
        /// Canvas-space rectangle around the item, widened for the border pen and a few pixels of
        /// margin. All resize-handle hit tests and handle drawing place their squares on its
        /// corners and edge midpoints.
        /// </summary>
        public RectangleF SelectBounds
        {
            get
            {
                return this._selectRect;
            }
        }

        public bool HasBackground
        {
            get
            {
                // Every shape except Arrow counts as having a background.
                return (this.ShapeType != PCSWMM.Enums.TShape.Arrow);
            }
        }

        public RectangleF AbsBounds
        {
            get
            {
                // The item's rectangle on the canvas at the current Zoom, before the selection
                // margins. GetResizeOffset measures mouse offsets from its edges.
                return this._absBounds;
            }
        }

        /// <summary>
        /// Item rectangle in page-image pixels at the static dpi (not screen space). Both
        /// UpdateBounds and RenderObject write it, and HitTest compares points mapped by
        /// ScreenToAbsolute against it.
        /// </summary>
        public virtual RectangleF RealBounds
        {
            get
            {
                return this._realBounds;
            }
            set
            {
                this._realBounds = value;
            }
        }

        /// <summary>
        /// Handle type recorded by the last successful HitTestUpperRight, HitTestUpper,
        /// HitTestUpperLeft or HitTestLeft call. A miss does not reset it, so it may hold an older
        /// result.
        /// </summary>
        public TResize ResizeType
        {
            get
            {
                return this._resizeType;
            }
        }

        /// <summary>
        /// Converts a canvas pixel to a page-relative location in page units. The steps are: view
        /// space to source (page-image) pixels, divide by DPI to get inches, multiply by 25.4 in
        /// SI, subtract the page's own offset, and round to 2 decimals. Example: ViewRect.X 0,
        /// width 500, SourceRect.X 0, width 1000, DPI 100, point.X 200 gives 200 × 1000 / 500 = 400
        /// px, then 4 in, then 101.6 mm in SI.
        /// </summary>
        public FloatPoint ScreenToLocation(Point point)
        {
            // With neither a canvas nor a page there is no mapping, and the origin is returned.
            if ((this.Canvas == null) && (this.TopPage == null))
            {
                return new FloatPoint(0f, 0f);
            }
            float x;
            float y;
            if (this.Canvas != null)
            {
                x = this.Canvas.SourceRect.X + (((point.X - this.Canvas.ViewRect.X) * this.Canvas.SourceRect.Width) / this.Canvas.ViewRect.Width);
                y = this.Canvas.SourceRect.Y + (((point.Y - this.Canvas.ViewRect.Y) * this.Canvas.SourceRect.Height) / this.Canvas.ViewRect.Height);
            }
            else
            {
                // Without a canvas the point is taken to be in page-image pixels already. TopPage
                // is still dereferenced below, so this branch needs a page.
                x = point.X;
                y = point.Y;
            }
            x /= this.DPI;
            y /= this.DPI;
            if (this.TopPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
            {
                x *= 25.4f;
                y *= 25.4f;
            }
            x = (float)Math.Round((double)(x - this.TopPage.RealLocation.X), 2);
            y = (float)Math.Round((double)(y - this.TopPage.RealLocation.Y), 2);
            return new FloatPoint(x, y);
        }

        /// <summary>
        /// Inverse of ScreenToLocation. It dereferences both TopPage and Canvas without checks, so
        /// both must be set. The cast to int truncates toward zero the value that Math.Round(…, 2)
        /// produced.
        /// </summary>
        public Point LocationToScreen(FloatPoint location)
        {
            float x = location.X + this.TopPage.RealLocation.X;
            float y = location.Y + this.TopPage.RealLocation.Y;
            if (this.TopPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
            {
                x /= 25.4f;
                y /= 25.4f;
            }
            x *= this.DPI;
            y *= this.DPI;
            x = this.Canvas.ViewRect.X + (((x - this.Canvas.SourceRect.X) * this.Canvas.ViewRect.Width) / this.Canvas.SourceRect.Width);
            y = this.Canvas.ViewRect.Y + (((y - this.Canvas.SourceRect.Y) * this.Canvas.ViewRect.Height) / this.Canvas.SourceRect.Height);
            return new Point((int)Math.Round((double)x, 2), (int)Math.Round((double)y, 2));
        }

        /// <summary>
        /// Converts a pixel size to page units with the same ratio as ScreenToLocation but without
        /// the offsets. Example: 50 px with SourceRect width 1000 and ViewRect width 500 gives 100
        /// px; at DPI 100 that is 1.0 in, or 25.4 mm in SI. Without a canvas it returns 1 × 1.
        /// </summary>
        public FloatSize ScreenToSize(Size size)
        {
            if (this.Canvas == null)
            {
                return new FloatSize(1f, 1f);
            }
            float width = (size.Width * this.Canvas.SourceRect.Width) / this.Canvas.ViewRect.Width;
            float height = (size.Height * this.Canvas.SourceRect.Height) / this.Canvas.ViewRect.Height;
            width /= this.DPI;
            height /= this.DPI;
            if ((this.TopPage != null) && (this.TopPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI))
            {
                width *= 25.4f;
                height *= 25.4f;
            }
            return new FloatSize((float)Math.Round((double)width, 2), (float)Math.Round((double)height, 2));
        }

        /// <summary>
        /// Maps a canvas pixel only into page-image pixel space, the space of RealBounds, with no
        /// DPI or unit conversion. HitTest calls this through TopPage. The early return runs only
        /// when both Canvas and TopPage are null, so a TopPage without a Canvas still reaches the
        /// Canvas dereference.
        /// </summary>
        public PointF ScreenToAbsolute(Point point)
        {
            if ((this.Canvas == null) && (this.TopPage == null))
            {
                return new PointF((float)point.X, (float)point.Y);
            }
            float x = this.Canvas.SourceRect.X + (((point.X - this.Canvas.ViewRect.X) * this.Canvas.SourceRect.Width) / this.Canvas.ViewRect.Width);
            float y = this.Canvas.SourceRect.Y + (((point.Y - this.Canvas.ViewRect.Y) * this.Canvas.SourceRect.Height) / this.Canvas.ViewRect.Height);
            return new PointF(x, y);
        }

        /// <summary>
        /// Scales a canvas length to page-image pixels using the horizontal ratio only. Example: 5
        /// px with SourceRect width 1000 and ViewRect width 500 gives 10. Without a canvas the
        /// length is returned unchanged.
        /// </summary>
        public float ScreenLengthToReal(int length)
        {
            if (this.Canvas == null)
            {
                return length;
            }
            return (length * this.Canvas.SourceRect.Width) / this.Canvas.ViewRect.Width;
        }

        public delegate void SizeChangedHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised by OnRealSizeChanged from the RealSize setter and, during a left-button drag,
        /// from SetRealSize.
        /// </summary>
        public event SizeChangedHandler RealSizeChanged;

        /// <summary>
        /// Element names for WriteXml and ReadXml. Name, Size and Style are shared with the Font
        /// element written by WriteFontXml.
        /// </summary>
        public const string ele_common = "CommonAttr";
        public const string attr_name = "Name";
        public const string attr_loc = "Location";
        public const string attr_size = "Size";
        public const string attr_bgColor = "bgcolor";
        public const string attr_border = "border";
        public const string attr_shadow = "shadow";
        public const string attr_shape = "shape";
        private const string attr_transparent = "Transparent";
        private const string attr_seqLink = "SequenceLink";
        public const string ele_font = "Font";
        public const string attr_style = "Style";
        private const string attr_FontStyle = "FontStyle";
        private const string attr_padding = "padding";
        /// <summary>
        /// Number of decimals used for rounding page-unit values from the clamps and screen
        /// conversions.
        /// </summary>
        public const int DecNum = 2;
        /// <summary>
        /// Millimetres per inch. Every conversion between SI page units and inches multiplies or
        /// divides by 25.4.
        /// </summary>
        public const float InchPerMM = 25.4f;
        private const int shadowOffset = 20;
        internal const int BlurSize = 90;
        private const float radiusSize = 0.125f;
        private const int shadowRadius = 3;
        private const int alpha = 70;
        public static string[] graphNames;
        public static string[] profileNames;
        public static string[] printerNames;
        public static string[] paperNames;
        public static string[] mapNames;
        public static string[] savedMapNames;
        public static int[] seqNumbers;
        /// <summary>
        /// Created once in the static constructor and shared by every instance, so they must not be
        /// disposed by any one object.
        /// </summary>
        protected static SolidBrush brush;
        protected static Pen BluePen;
        private FloatPoint _loc;
        private FloatSize _size;
        private Color _bgColor;
        private BorderSettings _border;
        private bool _dropShadow;
        /// <summary>
        /// One drawing DPI for all print objects, set through SetDpi. UpdateBounds, DPI and
        /// RenderObject read it. Changing it does not recompute existing bounds until each object's
        /// UpdateBounds runs again.
        /// </summary>
        private static float dpi;
        /// <summary>
        /// Screen DPI shared by all instances, set through SetScreenDpi and exposed as ScreenDPI.
        /// </summary>
        private static float dpis;
        private TShape _shapeType;
        private PrintFontSetting _fontStyle;
        private TFrameStyle m_frameStyle;
        private bool _isSelected;
        private bool _isOnlyOne;
        private bool _isPage;
        private bool _isLoadingTemplate;
        private PrintPage _topPage;
        private PageCanvas _canvas;
        private RectangleF _displayRect;
        private RectangleF _selectRect;
        private RectangleF _absBounds;
        private RectangleF _realBounds;
        private bool _isTransparent;
        private ItemPosition _seqLink;
        private bool _lateBorder;
        /// <summary>
        /// Set by ResetCachedProps when categories were already applied, so the next
        /// RefreshCategories writes fresh localized text into the descriptors. RefreshCategories
        /// clears it.
        /// </summary>
        private static bool dirtyCategory;
        private TResize _resizeType;
        /// <summary>
        /// Its keys are category indices from 0 to 13. RefreshCategories applies the labels for
        /// each key present, and the values are not read here.
        /// </summary>
        internal static Dictionary<int, int> lstTypes;
        [NonSerialized]
        private FloatPoint mouseDownLocation;
        [NonSerialized]
        private FloatSize mouseDownSize;
        /// <summary>
        /// Lazily built label caches. Each is filled on first access by its matching static
        /// property and set back to null by ResetCachedProps.
        /// </summary>
        private static string[] m_categories;
        private static PropertyLabels[] m_BaseProps;
        private static PropertyLabels[] m_BorderProps;
        private static PropertyLabels[] m_PageProps;
        private static PropertyLabels[] m_MapProps;
        private static PropertyLabels[] m_LegendProps;
        private static PropertyLabels[] m_LegendTitleProps;
        private static PropertyLabels[] m_SeriesLinkProps;
        private static PropertyLabels[] m_ProfileProps;
        private static PropertyLabels[] m_GraphProps;
        private static PropertyLabels[] m_CompassProps;
        private static PropertyLabels[] m_ScaleProps;
        private static PropertyLabels[] m_ShapeProps;
        private static PropertyLabels[] m_SeriesProps;
        private static PropertyLabels[] m_ImageProps;
        private static PropertyLabels[] m_IconProps;
        private static PropertyLabels[] m_PaddingProps;
        private PageMargins _padding;
        /// <summary>
        /// Parallel arrays of six entries: tags[i] pairs with values[i]. The values start as empty
        /// strings.
        /// </summary>
        internal static readonly string[] tags;
        internal static string[] values;
        /// <summary>
        /// Rectangle for the description text, written by DrawDescription and passed to
        /// DrawDescriptionText for icon items.
        /// </summary>
        internal RectangleF DescRect;
        private static string[] m_UnitsNames;
        /// <summary>
        /// Lazily loaded localized error formats. ReadXml and ReadFontXml use err_badAttr1 with the
        /// object name and the unknown element name.
        /// </summary>
        private static string m_err_badAttr;
        private static string m_err_badValue;
        private static string m_err_badAttr1;
        private static string m_err_badObj;
        private static PropertyLabels[] m_ArrowProps;
        private static PropertyLabels[] m_CalloutProps;

        /// <summary>
        /// Runs once per type before first use. It creates the shared brush and pen and starts with
        /// every label cache empty.
        /// </summary>
        static TPrintObject()
        {
            dirtyCategory = false;
            tags = new string[] { "<project>", "<filepath>", "<filename>", "<filedate>", "<pcswmmversion>", "<swmmversion>" };
            values = new string[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
            brush = new SolidBrush(Color.Blue);
            BluePen = new Pen(Color.Blue);
            ResetCachedProps();
        }

        /// <summary>
        /// Clears every cached localized string and label array so the next access reloads them
        /// from Localizer2. The categories are marked dirty only if lstTypes already has entries;
        /// otherwise there are no descriptors to rewrite.
        /// </summary>
        public static void ResetCachedProps()
        {
            m_err_badAttr = null;
            m_err_badValue = null;
            m_err_badAttr1 = null;
            m_err_badObj = null;
            m_UnitsNames = null;
            m_BaseProps = null;
            m_BorderProps = null;
            m_PageProps = null;
            m_categories = null;
            m_MapProps = null;
            m_LegendProps = null;
            m_ProfileProps = null;
            m_GraphProps = null;
            m_CompassProps = null;
            m_ScaleProps = null;
            m_ShapeProps = null;
            m_SeriesProps = null;
            m_ImageProps = null;
            m_IconProps = null;
            m_PaddingProps = null;
            m_SeriesLinkProps = null;
            m_LegendTitleProps = null;
            m_ArrowProps = null;
            m_CalloutProps = null;
            if ((lstTypes != null) && (lstTypes.Count > 0))
            {
                dirtyCategory = true;
            }
        }

        /// <summary>
        /// Rewrites descriptor categories and descriptions for each category key in lstTypes, but
        /// only after ResetCachedProps has set dirtyCategory. The flag is cleared even when nothing
        /// was done, and keys outside 0 to 13 match no case and are skipped.
        /// </summary>
        internal static void RefreshCategories()
        {
            if (dirtyCategory && (lstTypes != null))
            {
                foreach (int key in lstTypes.Keys)
                {
                    switch (key)
                    {
                        case 0:
                            ApplyCategory(typeof(PrintPage), PageProps, Categories[key]);
                            break;

                        case 1:
                            // Key 1 holds the shared base labels, so they are applied to
                            // TPrintObject and to the nested value types it shows: border,
                            // padding, sequence link, font setting, and FloatSize, which reuses
                            // PaddingProps[5] and [6] for its Width and Height.
                            ApplyCategory(typeof(TPrintObject), BaseProps, Categories[key]);
                            ApplyCategory(typeof(BorderSettings), BorderProps, Categories[key]);
                            ApplyCategory(typeof(PageMargins), PaddingProps, Categories[key]);
                            ApplyCategory(typeof(ItemPosition), SeriesLinkProps, Categories[key]);
                            ApplyCategory(typeof(FloatSize), new PropertyLabels[] { PaddingProps[5], PaddingProps[6] }, Categories[key]);
                            ApplyCategory(typeof(PrintFontSetting), new PropertyLabels[] { new PropertyLabels(Localizer2.GetLocalizedString("5774"), Localizer2.GetLocalizedString("5788"), "TextFont") }, Categories[key]);
                            break;

                        case 2:
                            ApplyCategory(typeof(PrintableMap), MapProps, Categories[key]);
                            break;

                        case 3:
                            ApplyCategory(typeof(ProfileObject), ProfileProps, Categories[key]);
                            break;

                        case 4:
                            ApplyCategory(typeof(GraphObject), GraphProps, Categories[key]);
                            break;

                        case 5:
                            ApplyCategory(typeof(CompassObject), CompassProps, Categories[key]);
                            break;

                        case 6:
                            ApplyCategory(typeof(TScale), ScaleProps, Categories[key]);
                            break;

                        case 7:
                            ApplyCategory(typeof(MapLegend), LegendProps, Categories[key]);
                            ApplyCategory(typeof(LegendTitle), LegendTitleProps, Categories[key]);
                            break;

                        case 8:
                            ApplyCategory(typeof(TextBoxObject), ShapeProps, Categories[key]);
                            break;

                        case 9:
                            ApplyCategory(typeof(SequenceMarker), SeriesProps, Categories[key]);
                            break;

                        case 10:
                            ApplyCategory(typeof(TImage), ImageProps, Categories[key]);
                            break;

                        case 11:
                            ApplyCategory(typeof(IconItem), IconProps, Categories[key]);
                            break;

                        case 12:
                            ApplyCategory(typeof(TArrow), ArrowProps, Categories[key]);
                            break;

                        case 13:
                            ApplyCategory(typeof(CalloutShape), CalloutProps, Categories[key]);
                            break;
                    }
                }
            }
            dirtyCategory = false;
        }

        /// <summary>
        /// Uses reflection on the private "category" and "description" fields of MemberDescriptor
        /// to change the descriptors that TypeDescriptor.GetProperties returns, so property grids
        /// show the localized category and hint. Each descriptor is looked up by the label's Title,
        /// and names that match no property are skipped.
        /// </summary>
        private static void ApplyCategory(Type type, PropertyLabels[] labels, string category)
        {
            FieldInfo categoryField = typeof(MemberDescriptor).GetField("category", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo descriptionField = typeof(MemberDescriptor).GetField("description", BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < labels.Length; i++)
            {
                PropertyDescriptor descriptor = TypeDescriptor.GetProperties(type)[labels[i].Title];
                if (descriptor != null)
                {
                    categoryField.SetValue(descriptor, category);
                    // The hint replaces the description only when the descriptor already holds a
                    // non-null description value.
                    if (descriptionField.GetValue(descriptor) != null)
                    {
                        descriptionField.SetValue(descriptor, labels[i].Hint);
                    }
                }
            }
        }

        /// <summary>
        /// Fourteen localized category names. Each index is a key used by RefreshCategories and the
        /// first argument of the PrintCategory and PrintDisplayName attributes.
        /// </summary>
        public static string[] Categories
        {
            get
            {
                if (m_categories == null)
                {
                    m_categories = new string[14];
                    m_categories[0] = Localizer2.GetLocalizedString("5723");
                    m_categories[1] = Localizer2.GetLocalizedString("5706");
                    m_categories[2] = Localizer2.GetLocalizedString("5741");
                    m_categories[3] = Localizer2.GetLocalizedString("5754");
                    m_categories[4] = Localizer2.GetLocalizedString("5005");
                    m_categories[5] = Localizer2.GetLocalizedString("5762");
                    m_categories[6] = Localizer2.GetLocalizedString("5766");
                    m_categories[7] = Localizer2.GetLocalizedString("5768");
                    m_categories[8] = Localizer2.GetLocalizedString("5780");
                    m_categories[9] = Localizer2.GetLocalizedString("5791");
                    m_categories[10] = Localizer2.GetLocalizedString("5798");
                    m_categories[11] = Localizer2.GetLocalizedString("5778");
                    m_categories[12] = Localizer2.GetLocalizedString("10933");
                    m_categories[13] = Localizer2.GetLocalizedString("10934");
                }
                return m_categories;
            }
        }

        /// <summary>
        /// The order matters: each index is the second argument of the PrintDisplayName and
        /// PrintPropertyDescription attributes on the matching property above, for example 0 Name,
        /// 1 RealLocation and 9 ShapeType.
        /// </summary>
        public static PropertyLabels[] BaseProps
        {
            get
            {
                if (m_BaseProps == null)
                {
                    m_BaseProps = new PropertyLabels[12];
                    m_BaseProps[0] = new PropertyLabels(Localizer2.GetLocalizedString("119"), Localizer2.GetLocalizedString("5709"), "Name");
                    m_BaseProps[1] = new PropertyLabels(Localizer2.GetLocalizedString("5712"), Localizer2.GetLocalizedString("5713"), "RealLocation");
                    m_BaseProps[2] = new PropertyLabels(Localizer2.GetLocalizedString("5714"), Localizer2.GetLocalizedString("5715"), "RealSize");
                    m_BaseProps[3] = new PropertyLabels(Localizer2.GetLocalizedString("5716"), Localizer2.GetLocalizedString("5717"), "BGColor");
                    m_BaseProps[4] = new PropertyLabels(Localizer2.GetLocalizedString("5718"), Localizer2.GetLocalizedString("5719"), "DropShadow");
                    m_BaseProps[5] = new PropertyLabels(Localizer2.GetLocalizedString("5720"), Localizer2.GetLocalizedString("5721"), "Border");
                    m_BaseProps[6] = new PropertyLabels(Localizer2.GetLocalizedString("8377"), Localizer2.GetLocalizedString("8378"), "Padding");
                    m_BaseProps[7] = new PropertyLabels(Localizer2.GetLocalizedString("8389"), Localizer2.GetLocalizedString("8390"), "FrameStyle");
                    m_BaseProps[8] = new PropertyLabels(Localizer2.GetLocalizedString("4951"), Localizer2.GetLocalizedString("5014"), "FontStyle");
                    m_BaseProps[9] = new PropertyLabels(Localizer2.GetLocalizedString("5707"), Localizer2.GetLocalizedString("5708"), "ShapeType");
                    m_BaseProps[10] = new PropertyLabels(Localizer2.GetLocalizedString("5774"), Localizer2.GetLocalizedString("5788"), "TextFont");
                    m_BaseProps[11] = new PropertyLabels(Localizer2.GetLocalizedString("5752"), Localizer2.GetLocalizedString("5753"), "SequenceLink");
                }
                return m_BaseProps;
            }
        }

        public static PropertyLabels[] BorderProps
        {
            get
            {
                if (m_BorderProps == null)
                {
                    m_BorderProps = new PropertyLabels[3];
                    m_BorderProps[0] = new PropertyLabels(Localizer2.GetLocalizedString("5817"), Localizer2.GetLocalizedString("5818"), "Style");
                    m_BorderProps[1] = new PropertyLabels(Localizer2.GetLocalizedString("5819"), Localizer2.GetLocalizedString("5820"), "Width");
                    m_BorderProps[2] = new PropertyLabels(Localizer2.GetLocalizedString("5821"), Localizer2.GetLocalizedString("5822"), "Color");
                }
                return m_BorderProps;
            }
        }

        public static PropertyLabels[] PageProps
        {
            get
            {
                if (m_PageProps == null)
                {
                    m_PageProps = new PropertyLabels[7];
                    m_PageProps[0] = new PropertyLabels(Localizer2.GetLocalizedString("5726"), Localizer2.GetLocalizedString("5727"), "UnitsToDisplay");
                    m_PageProps[1] = new PropertyLabels(Localizer2.GetLocalizedString("5728"), Localizer2.GetLocalizedString("5729"), "Printer");
                    m_PageProps[2] = new PropertyLabels(Localizer2.GetLocalizedString("3637"), Localizer2.GetLocalizedString("8397"), "PrintResolution");
                    m_PageProps[3] = new PropertyLabels(Localizer2.GetLocalizedString("5823"), Localizer2.GetLocalizedString("5824"), "Paper");
                    m_PageProps[4] = new PropertyLabels(Localizer2.GetLocalizedString("5825"), Localizer2.GetLocalizedString("5826"), "PaperSize");
                    m_PageProps[5] = new PropertyLabels(Localizer2.GetLocalizedString("5827"), Localizer2.GetLocalizedString("5828"), "IsLandscape");
                    m_PageProps[6] = new PropertyLabels(Localizer2.GetLocalizedString("5829"), Localizer2.GetLocalizedString("5830"), "Margins");
                }
                return m_PageProps;
            }
        }

        public static PropertyLabels[] MapProps
        {
            get
            {
                if (m_MapProps == null)
                {
                    m_MapProps = new PropertyLabels[8];
                    m_MapProps[0] = new PropertyLabels(Localizer2.GetLocalizedString("5744"), Localizer2.GetLocalizedString("5745"), "MapExtent");
                    m_MapProps[1] = new PropertyLabels(Localizer2.GetLocalizedString("5746"), Localizer2.GetLocalizedString("5747"), "AutoScale");
                    m_MapProps[2] = new PropertyLabels(Localizer2.GetLocalizedString("5748"), Localizer2.GetLocalizedString("5749"), "HighlightExtent");
                    m_MapProps[3] = new PropertyLabels(Localizer2.GetLocalizedString("5750"), Localizer2.GetLocalizedString("5751"), "HighlightBorder");
                    m_MapProps[4] = new PropertyLabels(string.Empty, Localizer2.GetLocalizedString("8390"), "FrameStyle");
                    m_MapProps[5] = new PropertyLabels(string.Empty, Localizer2.GetLocalizedString("5753"), "SequenceLink");
                    m_MapProps[6] = new PropertyLabels(Localizer2.GetLocalizedString("9187"), Localizer2.GetLocalizedString("9188"), "SavedMap");
                    m_MapProps[7] = new PropertyLabels(Localizer2.GetLocalizedString("10170"), Localizer2.GetLocalizedString("10171"), "MapScaleText");
                }
                return m_MapProps;
            }
        }

        public static PropertyLabels[] LegendProps
        {
            get
            {
                if (m_LegendProps == null)
                {
                    // All twelve slots are filled, slot 1 after slot 9. Only the order of the
                    // statements differs from the index order.
                    m_LegendProps = new PropertyLabels[12];
                    m_LegendProps[0] = new PropertyLabels(Localizer2.GetLocalizedString("192"), Localizer2.GetLocalizedString("5769"), "Title");
                    m_LegendProps[2] = new PropertyLabels(Localizer2.GetLocalizedString("8386"), Localizer2.GetLocalizedString("8387"), "IndentSubitems");
                    m_LegendProps[3] = new PropertyLabels(Localizer2.GetLocalizedString("5772"), Localizer2.GetLocalizedString("5773"), "IsTransparent");
                    m_LegendProps[4] = new PropertyLabels(Localizer2.GetLocalizedString("5774"), Localizer2.GetLocalizedString("5775"), "FontStyle");
                    m_LegendProps[5] = new PropertyLabels(Localizer2.GetLocalizedString("5776"), Localizer2.GetLocalizedString("5777"), "FontColor");
                    m_LegendProps[6] = new PropertyLabels(Localizer2.GetLocalizedString("8630"), Localizer2.GetLocalizedString("8631"), "NumLayers");
                    m_LegendProps[7] = new PropertyLabels(string.Empty, Localizer2.GetLocalizedString("8390"), "FrameStyle");
                    m_LegendProps[8] = new PropertyLabels(Localizer2.GetLocalizedString("8632"), Localizer2.GetLocalizedString("8633"), "SlantedLine");
                    m_LegendProps[9] = new PropertyLabels(Localizer2.GetLocalizedString("8634"), Localizer2.GetLocalizedString("8635"), "LargeGradient");
                    m_LegendProps[1] = new PropertyLabels(Localizer2.GetLocalizedString("8636"), Localizer2.GetLocalizedString("8637"), "NumColumn");
                    m_LegendProps[10] = new PropertyLabels(Localizer2.GetLocalizedString("471"), Localizer2.GetLocalizedString("9189"), "mapName");
                    m_LegendProps[11] = new PropertyLabels(Localizer2.GetLocalizedString("9581"), Localizer2.GetLocalizedString("9582"), "UnderlineHeadings");
                }
                return m_LegendProps;
            }
        }

        public static PropertyLabels[] LegendTitleProps
        {
            get
            {
                if (m_LegendTitleProps == null)
                {
                    m_LegendTitleProps = new PropertyLabels[4];
                    m_LegendTitleProps[0] = new PropertyLabels(Localizer2.GetLocalizedString("5804"), Localizer2.GetLocalizedString("5805"), "Text");
                    m_LegendTitleProps[1] = new PropertyLabels(Localizer2.GetLocalizedString("5774"), Localizer2.GetLocalizedString("5806"), "Font");
                    m_LegendTitleProps[2] = new PropertyLabels(Localizer2.GetLocalizedString("5776"), Localizer2.GetLocalizedString("5807"), "Color");
                    m_LegendTitleProps[3] = new PropertyLabels(Localizer2.GetLocalizedString("5808"), Localizer2.GetLocalizedString("5809"), "Align");
                }
                return m_LegendTitleProps;
            }
        }

        public static PropertyLabels[] SeriesLinkProps
        {
            get
            {
                if (m_SeriesLinkProps == null)
                {
                    m_SeriesLinkProps = new PropertyLabels[3];
                    m_SeriesLinkProps[0] = new PropertyLabels(Localizer2.GetLocalizedString("5811"), Localizer2.GetLocalizedString("5812"), "Number");
                    m_SeriesLinkProps[1] = new PropertyLabels(Localizer2.GetLocalizedString("5813"), Localizer2.GetLocalizedString("5814"), "HorizontalPos");
                    m_SeriesLinkProps[2] = new PropertyLabels(Localizer2.GetLocalizedString("5815"), Localizer2.GetLocalizedString("5816"), "VerticalPos");
                }
                return m_SeriesLinkProps;
            }
        }

        public static PropertyLabels[] ProfileProps
        {
            get
            {
                if (m_ProfileProps == null)
                {
                    m_ProfileProps = new PropertyLabels[4];
                    m_ProfileProps[0] = new PropertyLabels(Localizer2.GetLocalizedString("5755"), Localizer2.GetLocalizedString("5756"), "ProfileName");
                    m_ProfileProps[1] = new PropertyLabels(string.Empty, Localizer2.GetLocalizedString("8390"), "FrameStyle");
                    m_ProfileProps[2] = new PropertyLabels(string.Empty, Localizer2.GetLocalizedString("5753"), "SequenceLink");
                    m_ProfileProps[3] = new PropertyLabels(string.Empty, Localizer2.GetLocalizedString("5014"), "FontStyle");
                }
                return m_ProfileProps;
            }
        }

        public static PropertyLabels[] GraphProps
        {
            get
            {
                if (m_GraphProps == null)
                {
                    m_GraphProps = new PropertyLabels[4];
                    m_GraphProps[0] = new PropertyLabels(Localizer2.GetLocalizedString("5758"), Localizer2.GetLocalizedString("5759"), "GraphName");
                    m_GraphProps[1] = new PropertyLabels(string.Empty, Localizer2.GetLocalizedString("8390"), "FrameStyle");
                    m_GraphProps[2] = new PropertyLabels(string.Empty, Localizer2.GetLocalizedString("5753"), "SequenceLink");
                    m_GraphProps[3] = new PropertyLabels(string.Empty, Localizer2.GetLocalizedString("5014"), "FontStyle");
                }
                return m_GraphProps;
            }
        }

        public static PropertyLabels[] CompassProps
        {
            get
            {
                if (m_CompassProps == null)
                {
                    m_CompassProps = new PropertyLabels[2];
                    m_CompassProps[0] = new PropertyLabels(Localizer2.GetLocalizedString("1832"), Localizer2.GetLocalizedString("5763"), "SelectedIcon");
                    m_CompassProps[1] = new PropertyLabels(Localizer2.GetLocalizedString("5764"), Localizer2.GetLocalizedString("5765"), "North");
                }
                return m_CompassProps;
            }
        }

        public static PropertyLabels[] ScaleProps
        {
            get
            {
                if (m_ScaleProps == null)
                {
                    // The localized hint is read into a local first, then used for the Units
                    // entry.
                    string unitsHint = Localizer2.GetLocalizedString("8848");
                    m_ScaleProps = new PropertyLabels[2];
                    m_ScaleProps[0] = new PropertyLabels(Localizer2.GetLocalizedString("471"), Localizer2.GetLocalizedString("5767"), "MapName");
                    m_ScaleProps[1] = new PropertyLabels(Localizer2.GetLocalizedString("3191"), unitsHint, "Units");
                }
                return m_ScaleProps;
            }
        }

        public static PropertyLabels[] ShapeProps
        {
            get
            {
                if (m_ShapeProps == null)
                {
                    m_ShapeProps = new PropertyLabels[9];
                    m_ShapeProps[0] = new PropertyLabels(Localizer2.GetLocalizedString("1832"), Localizer2.GetLocalizedString("5781"), "Style");
                    m_ShapeProps[1] = new PropertyLabels(Localizer2.GetLocalizedString("5782"), Localizer2.GetLocalizedString("5783"), "Text2");
                    m_ShapeProps[2] = new PropertyLabels(Localizer2.GetLocalizedString("5784"), Localizer2.GetLocalizedString("5785"), "HorizontalAlign");
                    m_ShapeProps[3] = new PropertyLabels(Localizer2.GetLocalizedString("5786"), Localizer2.GetLocalizedString("5787"), "VerticalAlign");
                    m_ShapeProps[4] = new PropertyLabels(Localizer2.GetLocalizedString("5776"), Localizer2.GetLocalizedString("5789"), "FontColor");
                    m_ShapeProps[5] = new PropertyLabels(Localizer2.GetLocalizedString("5772"), Localizer2.GetLocalizedString("5790"), "IsTransparent");
                    m_ShapeProps[6] = new PropertyLabels(string.Empty, Localizer2.GetLocalizedString("5708"), "ShapeType");
                    m_ShapeProps[7] = new PropertyLabels(string.Empty, Localizer2.GetLocalizedString("5014"), "FontStyle");
                    m_ShapeProps[8] = new PropertyLabels(string.Empty, Localizer2.GetLocalizedString("5753"), "SequenceLink");
                }
                return m_ShapeProps;
            }
        }

        public static PropertyLabels[] SeriesProps
        {
            get
            {
                if (m_SeriesProps == null)
                {
                    m_SeriesProps = new PropertyLabels[6];
                    m_SeriesProps[0] = new PropertyLabels(Localizer2.GetLocalizedString("1832"), Localizer2.GetLocalizedString("5792"), "SelectedStyle");
                    m_SeriesProps[1] = new PropertyLabels(Localizer2.GetLocalizedString("5774"), Localizer2.GetLocalizedString("5793"), "FontStyle");
                    m_SeriesProps[2] = new PropertyLabels(Localizer2.GetLocalizedString("5776"), Localizer2.GetLocalizedString("5794"), "FontColor");
                    m_SeriesProps[3] = new PropertyLabels(Localizer2.GetLocalizedString("1811"), Localizer2.GetLocalizedString("5795"), "Description");
                    m_SeriesProps[4] = new PropertyLabels(Localizer2.GetLocalizedString("5796"), Localizer2.GetLocalizedString("5797"), "DescColor");
                    m_SeriesProps[5] = new PropertyLabels(Localizer2.GetLocalizedString("8383"), Localizer2.GetLocalizedString("8384"), "DescStyle");
                }
                return m_SeriesProps;
            }
        }

        public static PropertyLabels[] ImageProps
        {
            get
            {
                if (m_ImageProps == null)
                {
                    m_ImageProps = new PropertyLabels[4];
                    m_ImageProps[0] = new PropertyLabels(Localizer2.GetLocalizedString("5799"), Localizer2.GetLocalizedString("5800"), "FilePath");
                    m_ImageProps[1] = new PropertyLabels(Localizer2.GetLocalizedString("5802"), Localizer2.GetLocalizedString("5803"), "Rotation");
                    m_ImageProps[2] = new PropertyLabels(string.Empty, Localizer2.GetLocalizedString("8390"), "FrameStyle");
                    m_ImageProps[3] = new PropertyLabels(string.Empty, Localizer2.GetLocalizedString("5753"), "SequenceLink");
                }
                return m_ImageProps;
            }
        }

        public static PropertyLabels[] IconProps
        {
            get
            {
                if (m_IconProps == null)
                {
                    m_IconProps = new PropertyLabels[6];
                    m_IconProps[0] = new PropertyLabels(Localizer2.GetLocalizedString("5802"), Localizer2.GetLocalizedString("5803"), "Rotation");
                    m_IconProps[1] = new PropertyLabels(Localizer2.GetLocalizedString("5655"), Localizer2.GetLocalizedString("5779"), "SelectedIcon");
                    m_IconProps[2] = new PropertyLabels(Localizer2.GetLocalizedString("5774"), Localizer2.GetLocalizedString("5788"), "FontStyle");
                    m_IconProps[3] = new PropertyLabels(Localizer2.GetLocalizedString("1811"), Localizer2.GetLocalizedString("8385"), "Description");
                    m_IconProps[4] = new PropertyLabels(Localizer2.GetLocalizedString("5796"), Localizer2.GetLocalizedString("5797"), "DescColor");
                    m_IconProps[5] = new PropertyLabels(Localizer2.GetLocalizedString("8383"), Localizer2.GetLocalizedString("8384"), "DescStyle");
                }
                return m_IconProps;
            }
        }

        public static PropertyLabels[] PaddingProps
        {
            get
            {
                if (m_PaddingProps == null)
                {
                    m_PaddingProps = new PropertyLabels[7];
                    m_PaddingProps[0] = new PropertyLabels(Localizer2.GetLocalizedString("2048"), Localizer2.GetLocalizedString("5833"), "All");
                    m_PaddingProps[1] = new PropertyLabels(Localizer2.GetLocalizedString("3214"), Localizer2.GetLocalizedString("5834"), "Left");
                    m_PaddingProps[2] = new PropertyLabels(Localizer2.GetLocalizedString("1400"), Localizer2.GetLocalizedString("5835"), "Top");
                    m_PaddingProps[3] = new PropertyLabels(Localizer2.GetLocalizedString("3215"), Localizer2.GetLocalizedString("5836"), "Right");
                    m_PaddingProps[4] = new PropertyLabels(Localizer2.GetLocalizedString("1401"), Localizer2.GetLocalizedString("5837"), "Bottom");
                    m_PaddingProps[5] = new PropertyLabels(Localizer2.GetLocalizedString("1159"), Localizer2.GetLocalizedString("1159"), "Width");
                    m_PaddingProps[6] = new PropertyLabels(Localizer2.GetLocalizedString("3103"), Localizer2.GetLocalizedString("3103"), "Height");
                }
                return m_PaddingProps;
            }
        }

        public static PropertyLabels[] ArrowProps
        {
            get
            {
                if (m_ArrowProps == null)
                {
                    m_ArrowProps = new PropertyLabels[3];
                    m_ArrowProps[0] = new PropertyLabels(Localizer2.GetLocalizedString("1207"), Localizer2.GetLocalizedString("10935"), "Start");
                    m_ArrowProps[1] = new PropertyLabels(Localizer2.GetLocalizedString("1206"), Localizer2.GetLocalizedString("10936"), "End");
                    m_ArrowProps[2] = new PropertyLabels(Localizer2.GetLocalizedString("10937"), Localizer2.GetLocalizedString("10938"), "ArrowType");
                }
                return m_ArrowProps;
            }
        }

        /// <summary>
        /// Eleven entries: two callout labels followed by clones of the nine ShapeProps labels made
        /// with CloneSwapped at indices 2 to 10. ShapeProps must keep exactly nine entries for the
        /// loop to fit.
        /// </summary>
        public static PropertyLabels[] CalloutProps
        {
            get
            {
                if (m_CalloutProps == null)
                {
                    m_CalloutProps = new PropertyLabels[11];
                    m_CalloutProps[0] = new PropertyLabels(Localizer2.GetLocalizedString("10940"), Localizer2.GetLocalizedString("10940"), "AnchorPoint");
                    m_CalloutProps[1] = new PropertyLabels(Localizer2.GetLocalizedString("10937"), Localizer2.GetLocalizedString("10938"), "ArrowType");
                    for (int i = 0; i < ShapeProps.Length; i++)
                    {
                        m_CalloutProps[i + 2] = ShapeProps[i].CloneSwapped();
                    }
                }
                return m_CalloutProps;
            }
        }

        /// <summary>
        /// Two localized unit names, created on first access.
        /// </summary>
        internal static string[] UnitsNames
        {
            get
            {
                if (m_UnitsNames == null)
                {
                    m_UnitsNames = new string[] { Localizer2.GetLocalizedString("5724"), Localizer2.GetLocalizedString("5725") };
                }
                return m_UnitsNames;
            }
        }

        public static string err_badAttr
        {
            get
            {
                if (m_err_badAttr == null)
                {
                    m_err_badAttr = Localizer2.GetLocalizedString("5702");
                }
                return m_err_badAttr;
            }
        }

        public static string err_badValue
        {
            get
            {
                if (m_err_badValue == null)
                {
                    m_err_badValue = Localizer2.GetLocalizedString("5703");
                }
                return m_err_badValue;
            }
        }

        public static string err_badAttr1
        {
            get
            {
                if (m_err_badAttr1 == null)
                {
                    m_err_badAttr1 = Localizer2.GetLocalizedString("5704");
                }
                return m_err_badAttr1;
            }
        }

        public static string err_badObj
        {
            get
            {
                if (m_err_badObj == null)
                {
                    m_err_badObj = Localizer2.GetLocalizedString("5705");
                }
                return m_err_badObj;
            }
        }

        /// <summary>
        /// Copies the event field to nothing and calls it directly after the null check. Subclasses
        /// can override to react before or instead of raising the event.
        /// </summary>
        protected virtual void OnRealSizeChanged(EventArgs e)
        {
            if (this.RealSizeChanged != null)
            {
                this.RealSizeChanged(this, e);
            }
        }

        /// <summary>
        /// Instance view of the static dpi, so every object returns the same value.
        /// </summary>
        public float DPI
        {
            get
            {
                return dpi;
            }
        }

        internal float ScreenDPI
        {
            get
            {
                return dpis;
            }
        }

        public TPrintObject()
        {
            InitializeDefaults();
        }

        public TPrintObject(PrintPage page)
        {
            // InitializeDefaults runs before TopPage is assigned. The default Name set there
            // therefore skips the duplicate check, which needs a page.
            InitializeDefaults();
            this.TopPage = page;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Recomputes every cached rectangle. With a Canvas and TopPage it adds the page offset
        /// (except for the page itself), converts mm to inches in SI, multiplies by the static dpi
        /// to get RealBounds, then maps into canvas space and adds pen and handle margins. Example:
        /// AbsBounds width 100 at Zoom 1 with no border gives SelectBounds width 106 and
        /// DisplayBounds width 110.
        /// </summary>
        internal virtual void UpdateBounds()
        {
            float x;
            float y;
            float width;
            float height;
            float penWidth = 0f;
            if ((this.Canvas != null) && (this.TopPage != null))
            {
                if ((this._border != null) && (this._border.Style != TBorderStyle.None))
                {
                    // Border width is in twips: 10 twips at dpi 96 is 10 / 1440 × 96 ≈ 0.67 px. A
                    // style of None counts as zero width, so no border makes no margin.
                    penWidth = (this._border.Width / 1440f) * dpi;
                }
                // A page's location is already absolute. Other items are placed relative to their
                // page, so the page offset is added.
                if (IsPage)
                {
                    x = this.RealLocation.X;
                    y = this.RealLocation.Y;
                }
                else
                {
                    x = this.TopPage.RealLocation.X + this.RealLocation.X;
                    y = this.TopPage.RealLocation.Y + this.RealLocation.Y;
                }
                if (TopPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
                {
                    x /= 25.4f;
                    y /= 25.4f;
                }
                x *= dpi;
                y *= dpi;
                if (TopPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
                {
                    width = (this.RealSize.Width * dpi) / 25.4f;
                    height = (this.RealSize.Height * dpi) / 25.4f;
                }
                else
                {
                    width = this.RealSize.Width * dpi;
                    height = this.RealSize.Height * dpi;
                }
                this.RealBounds = new RectangleF(x, y, width, height);
                // Turns the page-image coordinate into canvas coordinates from the ViewRect and
                // SourceRect of the canvas.
                x = this.Canvas.ViewRect.X + ((this.Canvas.ViewRect.X - ((this.Canvas.SourceRect.X - x) * this.Canvas.ViewRect.Width)) / this.Canvas.SourceRect.Width);
                y = this.Canvas.ViewRect.Y + ((this.Canvas.ViewRect.Y - ((this.Canvas.SourceRect.Y - y) * this.Canvas.ViewRect.Height)) / this.Canvas.SourceRect.Height);
                float halfPen = penWidth / 2f;
                // The width and height come from the dpi-scaled size times Canvas.Zoom, not from
                // the ViewRect/SourceRect ratio used for the position.
                this._absBounds = new RectangleF(x, y, width * this.Canvas.Zoom, height * this.Canvas.Zoom);
                // SelectBounds adds half the pen plus 3 px on the left and top, and pen + 5 + Zoom
                // in total width and height. That leaves room for the 7 px hit boxes of the
                // HitTest methods.
                this._selectRect = new RectangleF((x - halfPen) - 3f, (y - halfPen) - 3f, ((this._absBounds.Width + penWidth) + 5f) + this.Canvas.Zoom, ((this._absBounds.Height + penWidth) + 5f) + this.Canvas.Zoom);
                this._displayRect = new RectangleF((x - halfPen) - 5f, (y - halfPen) - 5f, ((this._absBounds.Width + penWidth) + 9f) + this.Canvas.Zoom, ((this._absBounds.Height + penWidth) + 9f) + this.Canvas.Zoom);
            }
            else
            {
                // Without a canvas or page, location and size are treated as inches with no SI
                // conversion. Only RealBounds is updated, and SelectBounds, DisplayBounds and
                // AbsBounds keep their previous values.
                x = this.RealLocation.X * dpi;
                y = this.RealLocation.Y * dpi;
                width = this.RealSize.Width * dpi;
                height = this.RealSize.Height * dpi;
                this.RealBounds = new RectangleF(x, y, width, height);
            }
        }

        /// <summary>
        /// Border and font setting are created first because later property setters and
        /// UpdateBounds read them. The location and size fields stay zero, while the underlying
        /// control gets a 100 × 100 pixel size and a 10 × 10 minimum.
        /// </summary>
        protected virtual void InitializeDefaults()
        {
            base.Location = new Point(0, 0);
            base.Size = new Size(100, 100);
            this._isPage = false;
            this._isOnlyOne = false;
            this._bgColor = Color.White;
            this._border = new BorderSettings(this);
            this._shapeType = PCSWMM.Enums.TShape.Rectangle;
            this._lateBorder = false;
            this._fontStyle = new PrintFontSetting(this);
            base.DoubleBuffered = true;
            // Goes through the Name setter. With no TopPage or ParentForm yet, only the empty-name
            // rule applies.
            this.Name = "tObject";
            base.MinimumSize = new Size(10, 10);
            // Set through the property so the link's owner is this object. Its Number starts with
            // whatever ItemPosition uses as a default.
            this.SequenceLink = new ItemPosition(this);
            this._padding = new PageMargins(0f);
        }

        public virtual string GetObjectName()
        {
            return this.Name;
        }

        /// <summary>
        /// Same as the FontStyle setter but without invalidating the canvas. It is for loading
        /// values while nothing has to repaint yet.
        /// </summary>
        public void ApplyFontStyle(PrintFontSetting fontStyle)
        {
            if (fontStyle != null)
            {
                this._fontStyle = fontStyle;
                base.Font = fontStyle.TextFont;
            }
        }

        /// <summary>
        /// Rescales stored values when the page switches unit systems. It does not check the
        /// current system, so calling it twice with SI scales twice. Padding is rounded to 1
        /// decimal in mm and 2 in inches: 0.06 in becomes 1.524, stored as 1.5 mm, and 1.5 mm
        /// becomes 0.059, stored as 0.06 in. Those are the preset padding values DetectFrameStyle
        /// looks for.
        /// </summary>
        public void ConvertUnits(FieldCatalog.TUnitSystem unitSystem)
        {
            if (unitSystem == FieldCatalog.TUnitSystem.SI)
            {
                // Location and size are not rounded and do not go through the clamping setters.
                // The caller must refresh bounds afterward.
                this._loc = new FloatPoint(this._loc.X * 25.4f, this._loc.Y * 25.4f);
                this._size = new FloatSize(this._size.Width * 25.4f, this._size.Height * 25.4f);
                this._padding.Top = (float)Math.Round((double)(this._padding.Top * 25.4f), 1);
                this._padding.Left = (float)Math.Round((double)(this._padding.Left * 25.4f), 1);
                this._padding.Right = (float)Math.Round((double)(this._padding.Right * 25.4f), 1);
                this._padding.Bottom = (float)Math.Round((double)(this._padding.Bottom * 25.4f), 1);
            }
            else
            {
                this._loc = new FloatPoint(this._loc.X / 25.4f, this._loc.Y / 25.4f);
                this._size = new FloatSize(this._size.Width / 25.4f, this._size.Height / 25.4f);
                this._padding.Top = (float)Math.Round((double)(this._padding.Top / 25.4f), 2);
                this._padding.Left = (float)Math.Round((double)(this._padding.Left / 25.4f), 2);
                this._padding.Right = (float)Math.Round((double)(this._padding.Right / 25.4f), 2);
                this._padding.Bottom = (float)Math.Round((double)(this._padding.Bottom / 25.4f), 2);
            }
        }

        /// <summary>
        /// Changes the dpi for every print object at once. Existing RealBounds and canvas
        /// rectangles stay stale until each object's UpdateBounds runs again.
        /// </summary>
        public static void SetDpi(float value)
        {
            dpi = value;
        }

        public static void SetScreenDpi(float value)
        {
            dpis = value;
        }

        /// <summary>
        /// The base version ignores duplicate and copies nothing. It returns a fresh default object
        /// attached to the given page.
        /// </summary>
        public virtual TPrintObject CloneFor(PrintPage page, bool duplicate)
        {
            return new TPrintObject(page);
        }

        /// <summary>
        /// Copies appearance and geometry into this object's existing border and sequence-link
        /// objects, field by field. Name and font are not copied, and bounds and the canvas are not
        /// refreshed. A null source does nothing.
        /// </summary>
        public virtual void CopyFrom(TPrintObject source)
        {
            if (source != null)
            {
                this._loc = new FloatPoint(source.RealLocation.X, source.RealLocation.Y);
                this._size = new FloatSize(source.RealSize.Width, source.RealSize.Height);
                this._bgColor = source._bgColor;
                this._dropShadow = source._dropShadow;
                this._border.Color = source._border.Color;
                this._border.Style = source._border.Style;
                this._border.Width = source._border.Width;
                this._seqLink.Number = source._seqLink.Number;
                this._seqLink.HorizontalPos = source._seqLink.HorizontalPos;
                this._seqLink.VerticalPos = source._seqLink.VerticalPos;
                this._shapeType = source._shapeType;
                this._isTransparent = source._isTransparent;
                this._isOnlyOne = source._isOnlyOne;
                this._padding = source._padding;
                this.m_frameStyle = source.m_frameStyle;
            }
        }

        /// <summary>
        /// Tries prefix1, prefix2, … until Controls.Find, searching all nested controls, finds no
        /// control with that name. Example: with Text1 and Text2 present it returns Text3. A null
        /// container returns prefix1 without a search.
        /// </summary>
        public static string GetUniqueName(string prefix, Control container)
        {
            if (container != null)
            {
                int index = 1;
                string name = prefix + index.ToString();
                for (Control[] found = container.Controls.Find(name, true); found != null; found = container.Controls.Find(name, true))
                {
                    if (found.Length == 0)
                    {
                        break;
                    }
                    index++;
                    name = prefix + index.ToString();
                }
                return name;
            }
            return (prefix + "1");
        }

        /// <summary>
        /// The HitTest helpers run in order and each records _resizeType when it matches. The
        /// HitTest call comes before !isMarker in each condition, so for a SequenceMarker the
        /// helpers still run and set _resizeType even though the move cursor is returned. Opposite
        /// corners share a diagonal cursor.
        /// </summary>
        public virtual Cursor GetCursor(Point point)
        {
            Cursor cursor;
            bool isMarker = this is SequenceMarker;
            if (this.HitTestUpperRight(point) && !isMarker)
            {
                cursor = Cursors.SizeNESW;
            }
            else if (this.HitTestUpper(point) && !isMarker)
            {
                cursor = Cursors.SizeNS;
            }
            else if (this.HitTestUpperLeft(point) && !isMarker)
            {
                cursor = Cursors.SizeNWSE;
            }
            else if (this.HitTestLeft(point) && !isMarker)
            {
                cursor = Cursors.SizeWE;
            }
            else
            {
                cursor = Cursors.SizeAll;
            }
            return cursor;
        }

        /// <summary>
        /// Tests 7 × 7 pixel boxes that start 3 px up and left of the upper-right and lower-left
        /// corners of SelectBounds. Both corners are tested here because they share the NE–SW
        /// resize cursor. Lines have no corner handles.
        /// </summary>
        public bool HitTestUpperRight(Point point)
        {
            if ((this.ShapeType == PCSWMM.Enums.TShape.VerticalLine) || (this.ShapeType == PCSWMM.Enums.TShape.HorizontalLine))
            {
                return false;
            }
            int handleSize = 7;
            int halfHandle = 3;
            RectangleF handle = new RectangleF(this.SelectBounds.Right - halfHandle, this.SelectBounds.Top - halfHandle, (float)handleSize, (float)handleSize);
            if (handle.Contains(point))
            {
                this._resizeType = TResize.UpperRight;
                return true;
            }
            handle = new RectangleF(this.SelectBounds.Left - halfHandle, this.SelectBounds.Bottom - halfHandle, (float)handleSize, (float)handleSize);
            if (handle.Contains(point))
            {
                this._resizeType = TResize.LowerLeft;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks handles at the top and bottom midpoints. A horizontal line has zero height, so
        /// these are turned off for it.
        /// </summary>
        public bool HitTestUpper(Point point)
        {
            if (this.ShapeType == PCSWMM.Enums.TShape.HorizontalLine)
            {
                return false;
            }
            int handleSize = 7;
            int halfHandle = 3;
            float centerX = (this.SelectBounds.Width / 2f) + this.SelectBounds.Left;
            centerX -= halfHandle;
            RectangleF handle = new RectangleF(centerX, this.SelectBounds.Top - halfHandle, (float)handleSize, (float)handleSize);
            if (handle.Contains(point))
            {
                this._resizeType = TResize.Upper;
                return true;
            }
            handle = new RectangleF(centerX, this.SelectBounds.Bottom - halfHandle, (float)handleSize, (float)handleSize);
            if (handle.Contains(point))
            {
                this._resizeType = TResize.Lower;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the upper-left and lower-right corners, which share the NW–SE cursor.
        /// </summary>
        public bool HitTestUpperLeft(Point point)
        {
            if ((this.ShapeType == PCSWMM.Enums.TShape.VerticalLine) || (this.ShapeType == PCSWMM.Enums.TShape.HorizontalLine))
            {
                return false;
            }
            int handleSize = 7;
            int halfHandle = 3;
            RectangleF handle = new RectangleF(this.SelectBounds.Left - halfHandle, this.SelectBounds.Top - halfHandle, (float)handleSize, (float)handleSize);
            if (handle.Contains(point))
            {
                this._resizeType = TResize.UpperLeft;
                return true;
            }
            handle = new RectangleF(this.SelectBounds.Right - halfHandle, this.SelectBounds.Bottom - halfHandle, (float)handleSize, (float)handleSize);
            if (handle.Contains(point))
            {
                this._resizeType = TResize.LowerRight;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks handles at the left and right midpoints. A vertical line has zero width, so these
        /// are turned off for it.
        /// </summary>
        public bool HitTestLeft(Point point)
        {
            if (this.ShapeType == PCSWMM.Enums.TShape.VerticalLine)
            {
                return false;
            }
            int handleSize = 7;
            int halfHandle = 3;
            float centerY = (this.SelectBounds.Height / 2f) + this.SelectBounds.Top;
            centerY -= halfHandle;
            RectangleF handle = new RectangleF(this.SelectBounds.Left - halfHandle, centerY, (float)handleSize, (float)handleSize);
            if (handle.Contains(point))
            {
                this._resizeType = TResize.Left;
                return true;
            }
            handle = new RectangleF(this.SelectBounds.Right - halfHandle, centerY, (float)handleSize, (float)handleSize);
            if (handle.Contains(point))
            {
                this._resizeType = TResize.Right;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Offset from the mouse point to the edges being dragged, measured from AbsBounds. The X
        /// part uses Right for right-side handles and the Y part uses Bottom for lower handles;
        /// other handles measure from Left and Top. Example: LowerRight with Right 200, Bottom 150
        /// and point (203, 148) gives (3, −2).
        /// </summary>
        public virtual SizeF GetResizeOffset(TResize resize, Point point)
        {
            SizeF offset;
            switch (resize)
            {
                case TResize.UpperLeft:
                    offset = new SizeF((point.X - this.AbsBounds.Left), (point.Y - this.AbsBounds.Top));
                    break;

                case TResize.Upper:
                    offset = new SizeF((point.X - this.AbsBounds.Left), (point.Y - this.AbsBounds.Top));
                    break;

                case TResize.UpperRight:
                    offset = new SizeF((point.X - this.AbsBounds.Right), (point.Y - this.AbsBounds.Top));
                    break;

                case TResize.Right:
                    offset = new SizeF((point.X - this.AbsBounds.Right), (point.Y - this.AbsBounds.Top));
                    break;

                case TResize.LowerRight:
                    offset = new SizeF((point.X - this.AbsBounds.Right), (point.Y - this.AbsBounds.Bottom));
                    break;

                case TResize.Lower:
                    offset = new SizeF((point.X - this.AbsBounds.Left), (point.Y - this.AbsBounds.Bottom));
                    break;

                case TResize.LowerLeft:
                    offset = new SizeF((point.X - this.AbsBounds.Left), (point.Y - this.AbsBounds.Bottom));
                    break;

                case TResize.Left:
                    offset = new SizeF((point.X - this.AbsBounds.Left), (point.Y - this.AbsBounds.Top));
                    break;

                default:
                    offset = new SizeF((point.X - this.AbsBounds.Left), (point.Y - this.AbsBounds.Top));
                    break;
            }
            return offset;
        }

        /// <summary>
        /// Converts a page-relative location to output pixels: add the page margins, convert mm to
        /// inches in SI, and multiply by the scale's dpi. Without a TopPage the location is scaled
        /// as inches with no margins.
        /// </summary>
        protected PointF GetPagePoint(FloatPoint location, DpiScale scale)
        {
            float x = location.X;
            float y = location.Y;
            if (this.TopPage != null)
            {
                x += this.TopPage.PageSetup.Margins.Left;
                y += this.TopPage.PageSetup.Margins.Top;
                if (this.TopPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
                {
                    x /= 25.4f;
                    y /= 25.4f;
                }
            }
            x *= scale.DpiX();
            y *= scale.DpiY();
            return new PointF(x, y);
        }

        /// <summary>
        /// Edges count as inside. Negative values or values past the page width or height are
        /// outside. Without a TopPage every location counts as inside.
        /// </summary>
        protected bool IsWithinPage(FloatPoint location)
        {
            float x = location.X;
            float y = location.Y;
            if (this.TopPage != null)
            {
                if (x < 0f)
                {
                    return false;
                }
                if (x > this.TopPage.RealSize.Width)
                {
                    return false;
                }
                if (y < 0f)
                {
                    return false;
                }
                if (y > this.TopPage.RealSize.Height)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same handle layout as the separate HitTest helpers, but it returns the handle through
        /// resize (Left on a miss) and does not change _resizeType. Markers never resize, and lines
        /// have only their two end handles.
        /// </summary>
        public virtual bool HitTestResizeHandle(Point point, out TResize resize)
        {
            resize = TResize.Left;
            if (this is SequenceMarker)
            {
                return false;
            }
            int handleSize = 7;
            int halfHandle = 3;
            if (this.ShapeType == PCSWMM.Enums.TShape.VerticalLine)
            {
                float centerX = (this.SelectBounds.Width / 2f) + this.SelectBounds.Left;
                centerX -= halfHandle;
                RectangleF handle = new RectangleF(centerX, this.SelectBounds.Top - halfHandle, (float)handleSize, (float)handleSize);
                if (handle.Contains(point))
                {
                    resize = TResize.Upper;
                    return true;
                }
                handle = new RectangleF(centerX, this.SelectBounds.Bottom - halfHandle, (float)handleSize, (float)handleSize);
                if (handle.Contains(point))
                {
                    resize = TResize.Lower;
                    return true;
                }
                return false;
            }
            if (this.ShapeType == PCSWMM.Enums.TShape.HorizontalLine)
            {
                float centerY = (this.SelectBounds.Height / 2f) + this.SelectBounds.Top;
                centerY -= halfHandle;
                RectangleF handle = new RectangleF(this.SelectBounds.Left - halfHandle, centerY, (float)handleSize, (float)handleSize);
                if (handle.Contains(point))
                {
                    resize = TResize.Left;
                    return true;
                }
                handle = new RectangleF(this.SelectBounds.Right - halfHandle, centerY, (float)handleSize, (float)handleSize);
                if (handle.Contains(point))
                {
                    resize = TResize.Right;
                    return true;
                }
                return false;
            }
            // The order of checks decides between handles that overlap on small items. Diagonal
            // corners are checked first, then the top and bottom midpoints, then the other
            // diagonal, then the side midpoints. On an item only a few pixels wide the midpoint
            // boxes cover the corners, and the first match wins.
            RectangleF cornerHandle = new RectangleF(this.SelectBounds.Right - halfHandle, this.SelectBounds.Top - halfHandle, (float)handleSize, (float)handleSize);
            if (cornerHandle.Contains(point))
            {
                resize = TResize.UpperRight;
                return true;
            }
            cornerHandle = new RectangleF(this.SelectBounds.Left - halfHandle, this.SelectBounds.Bottom - halfHandle, (float)handleSize, (float)handleSize);
            if (cornerHandle.Contains(point))
            {
                resize = TResize.LowerLeft;
                return true;
            }
            float middleX = (this.SelectBounds.Width / 2f) + this.SelectBounds.Left;
            middleX -= halfHandle;
            cornerHandle = new RectangleF(middleX, this.SelectBounds.Top - halfHandle, (float)handleSize, (float)handleSize);
            if (cornerHandle.Contains(point))
            {
                resize = TResize.Upper;
                return true;
            }
            cornerHandle = new RectangleF(middleX, this.SelectBounds.Bottom - halfHandle, (float)handleSize, (float)handleSize);
            if (cornerHandle.Contains(point))
            {
                resize = TResize.Lower;
                return true;
            }
            cornerHandle = new RectangleF(this.SelectBounds.Left - halfHandle, this.SelectBounds.Top - halfHandle, (float)handleSize, (float)handleSize);
            if (cornerHandle.Contains(point))
            {
                resize = TResize.UpperLeft;
                return true;
            }
            cornerHandle = new RectangleF(this.SelectBounds.Right - halfHandle, this.SelectBounds.Bottom - halfHandle, (float)handleSize, (float)handleSize);
            if (cornerHandle.Contains(point))
            {
                resize = TResize.LowerRight;
                return true;
            }
            float middleY = (this.SelectBounds.Height / 2f) + this.SelectBounds.Top;
            middleY -= halfHandle;
            cornerHandle = new RectangleF(this.SelectBounds.Left - halfHandle, middleY, (float)handleSize, (float)handleSize);
            if (cornerHandle.Contains(point))
            {
                resize = TResize.Left;
                return true;
            }
            cornerHandle = new RectangleF(this.SelectBounds.Right - halfHandle, middleY, (float)handleSize, (float)handleSize);
            if (cornerHandle.Contains(point))
            {
                resize = TResize.Right;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks every nested control depth-first and stops at the first match. The compare ignores
        /// case and trims spaces. The control being renamed is skipped, along with its own
        /// children.
        /// </summary>
        private bool IsNameUsed(Control parent, Control self, string name)
        {
            bool used = false;
            if ((parent != null) && (parent.Controls != null))
            {
                foreach (Control control in parent.Controls)
                {
                    if (!ReferenceEquals(control, self))
                    {
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(control.Name, name))
                        {
                            used = true;
                        }
                        else
                        {
                            used = this.IsNameUsed(control, self, name);
                        }
                        if (used)
                        {
                            return used;
                        }
                    }
                }
            }
            return used;
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // Base processing runs first, then the cached rectangles are recomputed for the new
            // parent.
            this.UpdateBounds();
        }

        /// <summary>
        /// Moves the item down and right by one step: 5 mm in SI, 0.25 in otherwise. It needs
        /// _topPage, does not clamp to the page and does not invalidate the canvas.
        /// </summary>
        public void Nudge()
        {
            float step;
            if (this._topPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
            {
                step = 5f;
            }
            else
            {
                step = 0.25f;
            }
            this._loc = new FloatPoint(this._loc.X + step, this._loc.Y + step);
            this.UpdateBounds();
        }

        /// <summary>
        /// Builds a rectangle from two drag points in any order. Example: start (10, 40) and end
        /// (4, 20) give X 4, Y 20, width 6, height 20.
        /// </summary>
        public static System.Drawing.Rectangle GetRectangleFromPoints(Point start, Point end)
        {
            int left;
            int right;
            int top;
            int bottom;
            if (end.X > start.X)
            {
                left = start.X;
                right = end.X;
            }
            else
            {
                left = end.X;
                right = start.X;
            }
            if (end.Y > start.Y)
            {
                top = start.Y;
                bottom = end.Y;
            }
            else
            {
                top = end.Y;
                bottom = start.Y;
            }
            return new System.Drawing.Rectangle(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Paints the control's own surface, separate from the RenderObject output path. Any
        /// exception, including one from the style-name parse, is written to the console and
        /// painting stops.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pevent)
        {
            try
            {
                Graphics graphics = pevent.Graphics;
                Pen pen = new Pen(NUIManager.Palette.ControlBorder, 1f);
                base.OnPaint(pevent);
                if (!(this.BGColor.IsEmpty || (this.BGColor == Color.Transparent)))
                {
                    SolidBrush backBrush = new SolidBrush(this.BGColor);
                    graphics.FillRectangle(backBrush, base.ClientRectangle);
                }
                if (this._border.Style != TBorderStyle.None)
                {
                    // Converts the border style to a DashStyle by its name, so every TBorderStyle
                    // value other than None must have a DashStyle member of the same name.
                    pen.DashStyle = (DashStyle)Enum.Parse(typeof(DashStyle), this._border.Style.ToString());
                    // Border width in twips times the device's horizontal dpi gives the pen width
                    // in pixels.
                    pen.Width = (this._border.Width * graphics.DpiX) / 1440f;
                    pen.Color = this._border.Color;
                    graphics.DrawRectangle(pen, 0, 0, base.Width - 1, base.Height - 1);
                }
            }
            catch (Exception exception)
            {
                Console.Write(exception.ToString());
            }
        }

        /// <summary>
        /// Alpha used by DrawFillAndShadow when IsTransparent is set: 178 out of 255.
        /// </summary>
        public int GetTransparentAlpha()
        {
            return 178;
        }

        /// <summary>
        /// Only a selected item takes clicks inside its selection frame, and either SelectBounds or
        /// the wider DisplayBounds counts.
        /// </summary>
        public virtual bool IsPointInSelection(Point point)
        {
            if (this.IsSelected && (this.SelectBounds.Contains((PointF)point) || this.DisplayBounds.Contains((PointF)point)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Most items count as hit anywhere inside SelectBounds. A text box whose background alpha
        /// is 0 and whose text is empty, or whose text area does not contain the point, is hit only
        /// near its outline. MapLegend and SequenceMarker always use the full rectangle.
        /// </summary>
        public virtual bool HitTest(Point point)
        {
            double angle;
            double distance;
            bool outlineOnly = false;
            bool hit = false;
            TextBoxObject textBox = this as TextBoxObject;
            if (textBox != null)
            {
                Color backColor = this.BGColor;
                if (backColor.A == 0)
                {
                    bool outsideText;
                    if (string.IsNullOrEmpty(textBox.Text2))
                    {
                        outsideText = true;
                    }
                    else
                    {
                        outsideText = !textBox.GetHandleBounds().Contains((PointF)point);
                    }
                    outlineOnly = outsideText;
                }
            }
            if (this is MapLegend)
            {
                outlineOnly = false;
            }
            else if (this is SequenceMarker)
            {
                outlineOnly = false;
            }
            if (!outlineOnly)
            {
                return this.SelectBounds.Contains((PointF)point);
            }
            // The outline test works in page-image pixels, the space of RealBounds, so the click
            // point is mapped there first.
            PointF target = this.TopPage.ScreenToAbsolute(point);
            RectangleF realBounds = this.RealBounds;
            PointF center = new PointF(realBounds.X + (realBounds.Width / 2f), realBounds.Y + (realBounds.Height / 2f));
            // Half the border pen in page-image pixels, added to the tolerance so thick borders
            // are easier to hit.
            float halfPen = this._border.Width / 1440f;
            halfPen *= this.DPI;
            halfPen /= 2f;
            // Five screen pixels converted to page-image pixels, plus half the pen. Example:
            // SourceRect width twice the ViewRect width, and a 10-twip border at DPI 96, give 10 +
            // 0.33 ≈ 10.33.
            float tolerance = this.ScreenLengthToReal(5) + halfPen;
            switch (this.ShapeType)
            {
                // Finds the angle from the center to the click, takes the point on the circle
                // (radius half the smaller side) at that angle, and compares the distance to that
                // point with the tolerance. Screen y grows downward, so the sign is flipped in the
                // atan and in edgeY.
                case TShape.Circle:
                    {
                        // A click straight above or below the center would divide by zero in the
                        // atan, so the angle is set to 0 instead.
                        if (target.X == center.X)
                        {
                            angle = 0.0;
                        }
                        else
                        {
                            angle = Math.Atan((center.Y - target.Y) / Math.Abs((float)(target.X - center.X)));
                        }
                        if (target.X < center.X)
                        {
                            angle = Math.PI - angle;
                        }
                        if (this.RealBounds.Width > this.RealBounds.Height)
                        {
                            distance = this.RealBounds.Height / 2f;
                        }
                        else
                        {
                            distance = this.RealBounds.Width / 2f;
                        }
                        double edgeX = center.X + (distance * Math.Cos(angle));
                        double edgeY = center.Y - (distance * Math.Sin(angle));
                        double dx = target.X - edgeX;
                        double dy = target.Y - edgeY;
                        distance = Math.Sqrt((dx * dx) + (dy * dy));
                        if (distance < tolerance)
                        {
                            hit = true;
                        }
                        break;
                    }
                // Puts the point into the ellipse equation x²/a² + y²/b² and measures how far the
                // result is from 1, which is the outline. Both branches set a from the width and b
                // from the height.
                case TShape.Ellipse:
                    {
                        double semiMajor;
                        double semiMinor;
                        if (this.RealBounds.Width > this.RealBounds.Height)
                        {
                            semiMajor = this.RealBounds.Width / 2f;
                            semiMinor = this.RealBounds.Height / 2f;
                        }
                        else
                        {
                            semiMajor = this.RealBounds.Width / 2f;
                            semiMinor = this.RealBounds.Height / 2f;
                        }
                        double dx = center.X - target.X;
                        double dy = center.Y - target.Y;
                        distance = ((dx * dx) / (semiMajor * semiMajor)) + ((dy * dy) / (semiMinor * semiMinor));
                        distance = Math.Abs((double)(distance - 1.0));
                        // This case uses its own tolerance, not the pixel one. Any border under 30
                        // twips gives 0.001 × w + (30 − w) × 0.001 = 0.03. Wider borders give
                        // 0.001 × w, for example 50 twips gives 0.05.
                        tolerance = 0.001f * this.Border.Width;
                        if (this.Border.Width < 30)
                        {
                            tolerance += (30 - this.Border.Width) * 0.001f;
                        }
                        if (distance < tolerance)
                        {
                            hit = true;
                        }
                        break;
                    }
                case TShape.VerticalLine:
                    if ((target.X > (this.RealBounds.Left - tolerance)) && (target.X < (this.RealBounds.Left + tolerance)) && ((target.Y > (this.RealBounds.Top - tolerance)) && (target.Y < (this.RealBounds.Bottom + tolerance))))
                    {
                        hit = true;
                    }
                    break;

                case TShape.HorizontalLine:
                    if ((target.Y > (this.RealBounds.Top - tolerance)) && (target.Y < (this.RealBounds.Top + tolerance)) && ((target.X > (this.RealBounds.Left - tolerance)) && (target.X < (this.RealBounds.Right + tolerance))))
                    {
                        hit = true;
                    }
                    break;

                // Rectangle-like shapes: the point must lie in a band of ± tolerance around one of
                // the four edges and within that edge's extent. The bands are checked top, bottom,
                // left, right, and the first match decides.
                default:
                    if ((target.Y > (this.RealBounds.Top - tolerance)) && (target.Y < (this.RealBounds.Top + tolerance)))
                    {
                        if ((target.X > (this.RealBounds.Left - tolerance)) && (target.X < (this.RealBounds.Right + tolerance)))
                        {
                            hit = true;
                        }
                    }
                    else if ((target.Y > (this.RealBounds.Bottom - tolerance)) && (target.Y < (this.RealBounds.Bottom + tolerance)))
                    {
                        if ((target.X > (this.RealBounds.Left - tolerance)) && (target.X < (this.RealBounds.Right + tolerance)))
                        {
                            hit = true;
                        }
                    }
                    else if ((target.X > (this.RealBounds.Left - tolerance)) && (target.X < (this.RealBounds.Left + tolerance)))
                    {
                        if ((target.Y > (this.RealBounds.Top - tolerance)) && (target.Y < (this.RealBounds.Bottom + tolerance)))
                        {
                            hit = true;
                        }
                    }
                    else if ((target.X > (this.RealBounds.Right - tolerance)) && (target.X < (this.RealBounds.Right + tolerance)) && ((target.Y > (this.RealBounds.Top - tolerance)) && (target.Y < (this.RealBounds.Bottom + tolerance))))
                    {
                        hit = true;
                    }
                    break;
            }
            return hit;
        }

        /// <summary>
        /// Draws 5 × 5 handles offset by 2 px. They are smaller than the 7 × 7 boxes the hit tests
        /// use, so a click can land a pixel outside the drawn square and still hit. Lines get two
        /// handles and other shapes get eight.
        /// </summary>
        public virtual void DrawResizeHandles(Graphics graphics, SolidBrush fill, Pen outline)
        {
            int handleSize = 5;
            int halfHandle = 2;
            if (this.ShapeType == PCSWMM.Enums.TShape.HorizontalLine)
            {
                float centerY = (this.SelectBounds.Height / 2f) + this.SelectBounds.Top;
                centerY -= halfHandle;
                RectangleF handle = new RectangleF(this.SelectBounds.Left - halfHandle, centerY, (float)handleSize, (float)handleSize);
                graphics.FillRectangle(fill, handle);
                graphics.DrawRectangle(outline, handle.X, handle.Y, handle.Width, handle.Height);
                handle = new RectangleF(this.SelectBounds.Right - halfHandle, centerY, (float)handleSize, (float)handleSize);
                graphics.FillRectangle(fill, handle);
                graphics.DrawRectangle(outline, handle.X, handle.Y, handle.Width, handle.Height);
            }
            else if (this.ShapeType == PCSWMM.Enums.TShape.VerticalLine)
            {
                float centerX = (this.SelectBounds.Width / 2f) + this.SelectBounds.Left;
                centerX -= halfHandle;
                RectangleF handle = new RectangleF(centerX, this.SelectBounds.Top - halfHandle, (float)handleSize, (float)handleSize);
                graphics.FillRectangle(fill, handle);
                graphics.DrawRectangle(outline, handle.X, handle.Y, handle.Width, handle.Height);
                handle = new RectangleF(centerX, this.SelectBounds.Bottom - halfHandle, (float)handleSize, (float)handleSize);
                graphics.FillRectangle(fill, handle);
                graphics.DrawRectangle(outline, handle.X, handle.Y, handle.Width, handle.Height);
            }
            else
            {
                RectangleF handle = new RectangleF(this.SelectBounds.Right - halfHandle, this.SelectBounds.Top - halfHandle, (float)handleSize, (float)handleSize);
                graphics.FillRectangle(fill, handle);
                graphics.DrawRectangle(outline, handle.X, handle.Y, handle.Width, handle.Height);
                handle = new RectangleF(this.SelectBounds.Left - halfHandle, this.SelectBounds.Bottom - halfHandle, (float)handleSize, (float)handleSize);
                graphics.FillRectangle(fill, handle);
                graphics.DrawRectangle(outline, handle.X, handle.Y, handle.Width, handle.Height);
                float centerX = (this.SelectBounds.Width / 2f) + this.SelectBounds.Left;
                centerX -= halfHandle;
                handle = new RectangleF(centerX, this.SelectBounds.Top - halfHandle, (float)handleSize, (float)handleSize);
                graphics.FillRectangle(fill, handle);
                graphics.DrawRectangle(outline, handle.X, handle.Y, handle.Width, handle.Height);
                handle = new RectangleF(centerX, this.SelectBounds.Bottom - halfHandle, (float)handleSize, (float)handleSize);
                graphics.FillRectangle(fill, handle);
                graphics.DrawRectangle(outline, handle.X, handle.Y, handle.Width, handle.Height);
                handle = new RectangleF(this.SelectBounds.Left - halfHandle, this.SelectBounds.Top - halfHandle, (float)handleSize, (float)handleSize);
                graphics.FillRectangle(fill, handle);
                graphics.DrawRectangle(outline, handle.X, handle.Y, handle.Width, handle.Height);
                handle = new RectangleF(this.SelectBounds.Right - halfHandle, this.SelectBounds.Bottom - halfHandle, (float)handleSize, (float)handleSize);
                graphics.FillRectangle(fill, handle);
                graphics.DrawRectangle(outline, handle.X, handle.Y, handle.Width, handle.Height);
                float centerY = (this.SelectBounds.Height / 2f) + this.SelectBounds.Top;
                centerY -= halfHandle;
                handle = new RectangleF(this.SelectBounds.Left - halfHandle, centerY, (float)handleSize, (float)handleSize);
                graphics.FillRectangle(fill, handle);
                graphics.DrawRectangle(outline, handle.X, handle.Y, handle.Width, handle.Height);
                handle = new RectangleF(this.SelectBounds.Right - halfHandle, centerY, (float)handleSize, (float)handleSize);
                graphics.FillRectangle(fill, handle);
                graphics.DrawRectangle(outline, handle.X, handle.Y, handle.Width, handle.Height);
            }
        }

        /// <summary>
        /// Draws a square of side 2 × halfSize centered on (x, y) and returns it so callers can
        /// remember where it is.
        /// </summary>
        protected RectangleF DrawHandle(Graphics graphics, SolidBrush fill, Pen outline, float x, float y, int halfSize)
        {
            RectangleF rect = new RectangleF(x - halfSize, y - halfSize, (float)(halfSize * 2), (float)(halfSize * 2));
            graphics.FillRectangle(fill, rect);
            graphics.DrawRectangle(outline, rect.X, rect.Y, rect.Width, rect.Height);
            return rect;
        }

        /// <summary>
        /// Draws the item for output. RealBounds is recomputed at the static dpi, and the drawing
        /// rectangle comes from GetDrawBounds at the scale's dpi. With no page and no real size,
        /// the control's own pixel size is used, inset by half the rounded border width so the pen
        /// stays inside.
        /// </summary>
        public virtual void RenderObject(Graphics graphics, DpiScale scale)
        {
            RectangleF bounds;
            float x;
            float y;
            float width;
            float height;
            if (this.TopPage != null)
            {
                if (this.TopPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
                {
                    x = (this.TopPage.RealLocation.X + this.RealLocation.X) / 25.4f;
                    y = (this.TopPage.RealLocation.Y + this.RealLocation.Y) / 25.4f;
                    width = this.RealSize.Width / 25.4f;
                    height = this.RealSize.Height / 25.4f;
                }
                else
                {
                    x = this.TopPage.RealLocation.X + this.RealLocation.X;
                    y = this.TopPage.RealLocation.Y + this.RealLocation.Y;
                    width = this.RealSize.Width;
                    height = this.RealSize.Height;
                }
                this.RealBounds = new RectangleF(x * this.DPI, y * this.DPI, width * this.DPI, height * this.DPI);
                bounds = this.GetDrawBounds(scale);
            }
            else
            {
                if ((this.RealSize.Width > 0f) && (this.RealSize.Height > 0f))
                {
                    width = this.RealSize.Width;
                    this.RealBounds = new RectangleF(this.RealLocation.X * this.DPI, this.RealLocation.Y * this.DPI, this.RealSize.Width * this.DPI, this.RealSize.Height * this.DPI);
                    bounds = this.GetDrawBounds(scale);
                }
                else
                {
                    // Example: a 10-twip border at 96 dpi is about 0.67 px, which rounds to 1, so
                    // the rectangle is (0.5, 0.5, Width − 1, Height − 1).
                    width = this.GetBorderWidth(scale.DpiX(), 1f);
                    width = (float)Math.Round((double)width);
                    this.RealBounds = bounds = new RectangleF(width / 2f, width / 2f, this.Width - width, this.Height - width);
                }
            }
            float outHeight;
            // width is passed by reference and DrawWithBorder overwrites it with the width that
            // includes the shadow. The value set above only matters on input.
            this.DrawWithBorder(graphics, bounds, scale, 1f, ref width, out outHeight);
        }

        /// <summary>
        /// Draws at (x, y). If the item's drawing rectangle is narrower than width, the item is
        /// centered in it and offset returns the shift. Example: a 40 px item in width 100 gives
        /// offset 30. On return, width and height hold the size including the shadow.
        /// </summary>
        public void DrawTextAligned(Graphics graphics, DpiScale scale, float x, float y, ref float width, out float offset, out float height)
        {
            offset = 0f;
            float factor;
            RectangleF rectangle = this.GetDrawBounds(scale);
            factor = 1f;
            if (rectangle.Width < width)
            {
                offset = (width - rectangle.Width) / 2f;
                rectangle = new RectangleF(x + offset, y, rectangle.Width, rectangle.Height);
            }
            else
            {
                rectangle = new RectangleF(x, y, rectangle.Width, rectangle.Height);
            }
            this.DrawWithBorder(graphics, rectangle, scale, factor, ref width, out height);
        }

        /// <summary>
        /// Same as DrawTextAligned but with a caller-supplied scale factor, and it returns the
        /// rectangle actually drawn.
        /// </summary>
        public RectangleF DrawAndMeasure(Graphics graphics, DpiScale scale, float x, float y, float factor, ref float width, out float offset, out float height)
        {
            offset = 0f;
            RectangleF rectangle = this.GetDrawBounds(scale);
            if (rectangle.Width < width)
            {
                offset = (width - rectangle.Width) / 2f;
                rectangle = new RectangleF(x + offset, y, rectangle.Width, rectangle.Height);
            }
            else
            {
                rectangle = new RectangleF(x, y, rectangle.Width, rectangle.Height);
            }
            this.DrawWithBorder(graphics, rectangle, scale, factor, ref width, out height);
            return rectangle;
        }

        /// <summary>
        /// Draws the linked sequence marker over this item. It looks for the first marker on
        /// TopPage whose Sequence equals SequenceLink.Number, picks an anchor on this item's edge
        /// from the horizontal and vertical positions, and centers the marker there. Without a
        /// match nothing is drawn.
        /// </summary>
        internal void DrawSequenceLink(Graphics graphics, DpiScale scale)
        {
            SequenceMarker linked = null;
            if ((this.SequenceLink != null) && (this.SequenceLink.Number >= 1))
            {
                for (int i = 0; i < this.TopPage.Controls.Count; i++)
                {
                    SequenceMarker candidate = this.TopPage.Controls[i] as SequenceMarker;
                    if ((candidate != null) && (candidate.Sequence == this.SequenceLink.Number))
                    {
                        linked = candidate;
                        break;
                    }
                }
                if (linked != null)
                {
                    float x;
                    float y;
                    RectangleF bounds = this.GetDrawBounds(scale);
                    switch (this.SequenceLink.HorizontalPos)
                    {
                        case HorizontalAlignment.Left:
                            x = bounds.X;
                            break;

                        case HorizontalAlignment.Center:
                            x = bounds.X + (bounds.Width / 2f);
                            break;

                        case HorizontalAlignment.Right:
                            x = bounds.Right;
                            break;

                        default:
                            x = bounds.X;
                            break;
                    }
                    switch (this.SequenceLink.VerticalPos)
                    {
                        case PCSWMM.Enums.VAlign.Top:
                            y = bounds.Top;
                            break;

                        case PCSWMM.Enums.VAlign.Middle:
                            y = bounds.Top + (bounds.Height / 2f);
                            break;

                        case PCSWMM.Enums.VAlign.Bottom:
                            y = bounds.Bottom;
                            break;

                        default:
                            y = bounds.Top;
                            break;
                    }
                    bounds = linked.GetDrawBounds(scale);
                    // Centers the marker on the anchor, less one pixel. Example: anchor at the
                    // right middle of (100, 50, 200, 80) is (300, 90); a 20 × 20 marker then
                    // starts at (291, 81).
                    x -= (bounds.Width / 2f) - 1f;
                    y -= (bounds.Height / 2f) - 1f;
                    float width = bounds.Width;
                    string description = linked.Description;
                    try
                    {
                        // The marker's Description is cleared so DrawDescription returns before it
                        // reads the marker's Canvas, which is null during this call. The finally
                        // block restores the description and sets Canvas to this object's canvas.
                        linked.Canvas = null;
                        linked.Description = null;
                        this.DrawText(graphics, linked, false, base.Font, this.BGColor, x, y, width, scale, false);
                    }
                    finally
                    {
                        linked.Description = description;
                        linked.Canvas = this.Canvas;
                    }
                }
            }
        }

        /// <summary>
        /// Draws a sequence marker at (x, y), and with withDescription also its description text to
        /// the right. With asImage the marker is first drawn into an offscreen bitmap, then scaled
        /// into a square the height of the font, centered within width.
        /// </summary>
        public void DrawText(Graphics graphics, SequenceMarker marker, bool withDescription, Font font, Color color, float x, float y, float width, DpiScale scale, bool asImage)
        {
            if ((marker != null) && (graphics != null))
            {
                string text = marker.Text2;
                // If a description is requested but the marker has none, nothing is drawn at all,
                // not even the marker.
                if (withDescription && string.IsNullOrEmpty(marker.Description))
                {
                    return;
                }
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }
                Graphics targetGraphics = graphics;
                float targetWidth = width;
                Bitmap image = null;
                float startX = x;
                float startY = y;
                // The gap between marker and description is 1/16 inch at the scale's dpi, for
                // example 6 px at 96 dpi.
                float gap = 0.0625f * scale.DpiX();
                if (asImage)
                {
                    RectangleF drawBounds = this.GetDrawBounds(scale);
                    float borderWidth = this._border.Width / 1440f;
                    borderWidth *= scale.DpiX();
                    // The bitmap fits the drawing rectangle plus a border width on each side. The
                    // + 0.5 rounds the float size to the nearest pixel when cast to int. The
                    // shadow size is added unless the marker style is image-only.
                    Size imageSize = new Size((int)((drawBounds.Width + 0.5) + (borderWidth * 2f)), (int)((drawBounds.Height + 0.5) + (borderWidth * 2f)));
                    if (!marker.HasImageOnlyStyle())
                    {
                        float shadowSize = this.GetMinPixelSize(scale.DpiX(), 1f);
                        imageSize.Width += (int)shadowSize;
                        imageSize.Height += (int)shadowSize;
                    }
                    image = new Bitmap(imageSize.Width, imageSize.Height);
                    image.SetResolution(scale.DpiX(), scale.DpiY());
                    graphics = Graphics.FromImage(image);
                    // Inside the bitmap, drawing starts one border width in, so the left and top
                    // of the border are not cut off.
                    x = borderWidth;
                    y = borderWidth;
                    width = drawBounds.Width;
                }
                float offset;
                float height;
                // Draws the marker's frame and returns the horizontal centering offset. The marker
                // text is then placed at x + offset so it lines up with the frame.
                marker.DrawTextAligned(graphics, scale, x, y, ref width, out offset, out height);
                RectangleF textBounds = marker.GetBoundsFor(scale);
                Font scaledFont = scale.ScaleFont(marker.Font);
                float factor = 1f;
                float dpiX = scale.DpiX();
                textBounds = new RectangleF(x + offset, y, textBounds.Width, textBounds.Height);
                marker.DrawText(graphics, scaledFont, textBounds, withDescription, dpiX, factor);
                if (asImage && (image != null))
                {
                    x = startX;
                    y = startY;
                    graphics = targetGraphics;
                    RectangleF sourceRect = new RectangleF(0f, 0f, (float)image.Width, (float)image.Height);
                    int fontHeight = font.Height;
                    width = targetWidth;
                    RectangleF destRect = new RectangleF(x, y, width, (float)fontHeight);
                    // Example: width 40 and a font height of 15 give a destination 15 px wide
                    // starting 12.5 px to the right, so the square is centered horizontally.
                    if (width > fontHeight)
                    {
                        destRect.X += (width - fontHeight) / 2f;
                        destRect.Width = (float)fontHeight;
                    }
                    graphics.DrawImage(image, destRect, sourceRect, GraphicsUnit.Pixel);
                    textBounds.Height = (float)fontHeight;
                }
                if (withDescription)
                {
                    // The description starts after whichever is wider, the requested width or the
                    // width returned by drawing, plus the gap.
                    if (width < targetWidth)
                    {
                        x = (x + targetWidth) + gap;
                    }
                    else
                    {
                        x = (x + width) + gap;
                    }
                    // width now holds the description's y: the top of the text rectangle plus half
                    // the difference between its height and the font height, which centers the
                    // text vertically.
                    width = y + ((textBounds.Height - font.Height) / 2f);
                    SolidBrush textBrush = new SolidBrush(color);
                    graphics.DrawString(marker.Description, font, textBrush, new PointF(x, width));
                }
            }
        }

        /// <summary>
        /// Draws the item at its drawing rectangle with scale factor 1. The size outputs are
        /// discarded.
        /// </summary>
        public virtual void DrawBody(Graphics graphics, DpiScale scale)
        {
            float width = 0f;
            float height;
            RectangleF bounds = this.GetDrawBounds(scale);
            this.DrawWithBorder(graphics, bounds, scale, 1f, ref width, out height);
        }

        /// <summary>
        /// Draws the message in red, 18 pt in the control font's family, centered in the drawing
        /// rectangle. A null graphics or scale, or an empty message, draws nothing.
        /// </summary>
        public void DrawErrorText(Graphics graphics, DpiScale scale, string message)
        {
            if ((graphics != null) && (scale != null))
            {
                if (string.IsNullOrEmpty(message))
                {
                    return;
                }
                RectangleF bounds = this.GetDrawBounds(scale);
                StringFormat format = new StringFormat(StringFormatFlags.LineLimit);
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                SolidBrush redBrush = new SolidBrush(Color.Red);
                Font font = new Font(this.Font.FontFamily, 18f);
                graphics.DrawString(message, font, redBrush, bounds, format);
            }
        }

        /// <summary>
        /// Measures with the control font scaled to the output dpi, so the result is in output
        /// pixels.
        /// </summary>
        private SizeF MeasureText(Graphics graphics, DpiScale scale, string text)
        {
            Font font = scale.ScaleFont(this.Font);
            return graphics.MeasureString(text, font);
        }

        /// <summary>
        /// Draws the background box for a marker's or icon's description. It starts at the item's
        /// horizontal center, is as tall as the text, is vertically centered on the item, and
        /// extends right by the text width plus a quarter of the text height. Example: item X 100,
        /// W 40, text 60 × 16 gives a box at X 120, width 84; DescRect starts at 136 and is 72
        /// wide.
        /// </summary>
        private void DrawDescription(Graphics graphics, RectangleF bounds, DpiScale scale, float factor)
        {
            TDescStyle descStyle = TDescStyle.Transparent;
            Pen pen;
            GraphicsPath path;
            string text = null;
            bool isMarker = false;
            IconItem icon = null;
            try
            {
                SequenceMarker marker = this as SequenceMarker;
                bool transparentBack;
                if (marker != null)
                {
                    descStyle = marker.DescStyle;
                    if (marker.Description != null)
                    {
                        text = marker.Description.Trim();
                    }
                    isMarker = true;
                }
                else if (this is IconItem)
                {
                    icon = (IconItem)this;
                    descStyle = icon.DescStyle;
                    if (icon.Description != null)
                    {
                        text = icon.Description.Trim();
                    }
                }
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }
                // Markers draw a description only while Canvas.IsLocked, and icons only while
                // Canvas.IsSuspended. Canvas is dereferenced without a check, so it must be set
                // whenever the description is not empty.
                if (isMarker && !this.Canvas.IsLocked)
                {
                    return;
                }
                if (!isMarker && !this.Canvas.IsSuspended)
                {
                    return;
                }
                bool hasText = !string.IsNullOrEmpty(text);
                if (this.BGColor.A == 0)
                {
                    transparentBack = true;
                }
                else
                {
                    transparentBack = false;
                }
                float dpiX = scale.DpiX();
                // Shadow depth is 1/16 inch and corner radius 1/8 inch at the output dpi, times
                // the factor. At 96 dpi that is 6 px and 12 px, and the shadow is at least 1 px.
                float shadowSize = ((0.0625f * dpiX) * factor);
                float radius = ((0.125f * dpiX) * factor);
                if (shadowSize < 1f)
                {
                    shadowSize = 1f;
                }
                float step = 1f;
                // The shadow is drawn in at most 9 passes. At 96 dpi, 6 px gives 7 passes 1 px
                // apart; at 300 dpi, 18.75 px gives 9 passes 18.75 / 8 ≈ 2.34 px apart.
                int steps = (int)shadowSize;
                if (shadowSize > 8f)
                {
                    step = shadowSize / 8f;
                    steps = 8;
                }
                float borderWidth = ((this._border.Width / 1440f) * dpiX) * factor;
                float halfBorder = borderWidth / 2f;
                SizeF textSize = this.MeasureText(graphics, scale, text);
                float halfWidth = bounds.Width / 2f;
                float centerY = bounds.Y + (bounds.Height / 2f);
                bounds.Height = textSize.Height;
                bounds.X += halfWidth;
                bounds.Width = (textSize.Width + halfWidth) + (textSize.Height / 4f);
                bounds.Y = centerY - (bounds.Height / 2f);
                this.DescRect = bounds;
                halfWidth -= textSize.Height / 4f;
                this.DescRect.X += halfWidth;
                this.DescRect.Width -= halfWidth - (textSize.Height / 4f);
                // The corner radius is capped at a quarter of the box height so short boxes still
                // keep straight sides.
                if (radius > (bounds.Height / 4f))
                {
                    radius = bounds.Height / 4f;
                }
                RectangleF borderBounds = new RectangleF(bounds.Left - halfBorder, bounds.Top - halfBorder, bounds.Width + borderWidth, bounds.Height + borderWidth);
                // The shadow rectangle starts 1/72 inch up and left of the border, for example
                // 1.33 px at 96 dpi, and grows by the shadow depth.
                float offset = (-0.013888889f * dpiX) * factor;
                if (hasText && !transparentBack)
                {
                    SolidBrush backBrush = new SolidBrush(this.BGColor);
                    // Each shadow pass fills with a faint black (alpha 0x16) and shrinks the
                    // rectangle by one step on every side. The overlapping passes build up darker
                    // toward the middle.
                    SolidBrush shadowBrush = new SolidBrush(Color.FromArgb(0x16, 0, 0, 0));
                    RectangleF shadowRect = new RectangleF(borderBounds.Left + offset, borderBounds.Top + offset, borderBounds.Width + shadowSize, borderBounds.Height + shadowSize);
                    if (descStyle == TDescStyle.RoundedRectangle)
                    {
                        if (this.DropShadow)
                        {
                            for (int i = steps; i >= 0; i--)
                            {
                                if (!this.TryGetRoundedPath(scale, shadowRect, radius, out path))
                                {
                                    break;
                                }
                                graphics.FillPath(shadowBrush, path);
                                path.Dispose();
                                shadowRect = new RectangleF(shadowRect.Left + step, shadowRect.Top + step, shadowRect.Width - (2f * step), shadowRect.Height - (2f * step));
                            }
                        }
                        if (this.TryGetRoundedPath(scale, bounds, radius, out path))
                        {
                            graphics.FillPath(backBrush, path);
                            path.Dispose();
                        }
                    }
                    else if (descStyle == TDescStyle.Rectangle)
                    {
                        if (this.DropShadow)
                        {
                            float cornerRadius = shadowSize;
                            // In the square style the shadow corners start rounded by the shadow
                            // size and shrink by at least 2 px per pass. When the radius drops
                            // under 1 it is set back to 2, so it never reaches zero.
                            float radiusStep = cornerRadius / ((float)steps);
                            if (radiusStep < 2f)
                            {
                                radiusStep = 2f;
                            }
                            for (int i = steps; i >= 0; i--)
                            {
                                if (!this.TryGetRoundedPath(scale, shadowRect, cornerRadius, out path))
                                {
                                    break;
                                }
                                graphics.FillPath(shadowBrush, path);
                                path.Dispose();
                                shadowRect = new RectangleF(shadowRect.Left + step, shadowRect.Top + step, shadowRect.Width - (2f * step), shadowRect.Height - (2f * step));
                                cornerRadius -= radiusStep;
                                if (cornerRadius < 1f)
                                {
                                    cornerRadius = 2f;
                                }
                            }
                        }
                        graphics.FillRectangle(backBrush, bounds);
                    }
                }
                // Outline drawing is separate from the fill, so a box with a transparent
                // background still gets its border.
                if (hasText && (this.Border.Style != TBorderStyle.None))
                {
                    Color shadowColor = Color.FromArgb(0x0c, 0, 0, 0);
                    float shadowPenWidth = borderWidth + shadowSize;
                    Pen shadowPen = new Pen(shadowColor, shadowPenWidth);
                    // The border shadow is drawn with a thick pen that narrows by 2 × step per
                    // pass. Halving step doubles the number of passes.
                    step /= 2f;
                    if (step <= 0f)
                    {
                        step = 1f;
                    }
                    RectangleF shadowRect = new RectangleF(borderBounds.Left + offset, borderBounds.Top + offset, borderBounds.Width + shadowSize, borderBounds.Height + shadowSize);
                    float halfShadowPen = shadowPenWidth / 2f;
                    // The shadow rectangle is inset by half the shadow pen so the thick stroke
                    // stays within the outer shadow area.
                    shadowRect = new RectangleF(shadowRect.Left + halfShadowPen, shadowRect.Top + halfShadowPen, shadowRect.Width - shadowPenWidth, shadowRect.Height - shadowPenWidth);
                    if (descStyle == TDescStyle.RoundedRectangle)
                    {
                        // CreateBorderPen leaves the pen at its default width of 1, so description
                        // borders are drawn 1 px wide whatever the border setting.
                        pen = this.CreateBorderPen();
                        if (transparentBack && this.DropShadow)
                        {
                            if (this.TryGetRoundedPath(scale, shadowRect, radius, out path))
                            {
                                while (shadowPen.Width > 0f)
                                {
                                    graphics.DrawPath(shadowPen, path);
                                    shadowPen.Width -= 2f * step;
                                }
                            }
                        }
                        if (this.TryGetRoundedPath(scale, bounds, radius, out path))
                        {
                            graphics.DrawPath(pen, path);
                            path.Dispose();
                        }
                    }
                    else if (descStyle == TDescStyle.Rectangle)
                    {
                        pen = this.CreateBorderPen();
                        if (transparentBack && this.DropShadow)
                        {
                            // Corner radius of 3 px at 96 dpi, scaled to the output dpi and
                            // factor, and truncated to an int.
                            int cornerRadius = (int)(((3f * dpiX) * factor) / 96f);
                            if (this.TryGetRoundedPath(scale, shadowRect, cornerRadius, out path))
                            {
                                while (shadowPen.Width > 0f)
                                {
                                    graphics.DrawPath(shadowPen, path);
                                    shadowPen.Width -= 2f * step;
                                }
                            }
                        }
                        graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
                    }
                }
            }
            finally
            {
                // Runs even on the early returns above, so the same tests are repeated. Only icons
                // draw their description text here, and only when the text is not empty and the
                // canvas is suspended.
                if (((icon != null) && !string.IsNullOrEmpty(text)) && this.Canvas.IsSuspended)
                {
                    Font font = scale.ScaleFont(this.Font);
                    this.DrawDescriptionText(graphics, text, font, icon.DescColor, this.DescRect);
                }
            }
        }

        internal void DrawDescriptionText(Graphics graphics, string text, Font font, Color color, RectangleF bounds)
        {
            // The text is centered both ways within the description rectangle.
            StringFormat format = TextBoxObject.CreateStringFormatForAlignment(font.Size, HorizontalAlignment.Center, PCSWMM.Enums.VAlign.Middle);
            SolidBrush textBrush = new SolidBrush(color);
            graphics.DrawString(text, font, textBrush, bounds, format);
        }

        /// <summary>
        /// Returns 1/16 inch in pixels at dpiX times factor, but never less than 1. Examples: 96
        /// dpi gives 6; 10 dpi gives 0.625, raised to 1.
        /// </summary>
        protected float GetMinPixelSize(float dpiX, float factor)
        {
            float size = ((0.0625f * dpiX) * factor);
            if (size < 1f)
            {
                size = 1f;
            }
            return size;
        }

        /// <summary>
        /// Hook that subclasses override. DrawWithBorder calls it before the fill and border, so an
        /// opaque fill is painted over whatever it draws.
        /// </summary>
        protected virtual void DrawOverlay(Graphics graphics, RectangleF bounds, DpiScale scale)
        {
        }

        /// <summary>
        /// Shared drawing path. On return, width and height hold the outer size including border
        /// and shadow. Example at 96 dpi with a 10-twip border on a 200 × 100 rectangle: the border
        /// adds about 0.67 and the shadow 6, giving about 206.7 × 106.7.
        /// </summary>
        protected virtual void DrawWithBorder(Graphics graphics, RectangleF bounds, DpiScale scale, float factor, ref float width, out float height)
        {
            float dpiX = scale.DpiX();
            float shadowSize = this.GetMinPixelSize(dpiX, factor);
            float borderWidth = this.GetBorderWidth(dpiX, factor);
            float halfBorder = borderWidth / 2f;
            RectangleF borderBounds = new RectangleF(bounds.Left - halfBorder, bounds.Top - halfBorder, bounds.Width + borderWidth, bounds.Height + borderWidth);
            float offset = (-0.013888889f * dpiX) * factor;
            RectangleF shadowBounds = new RectangleF(borderBounds.Left + offset, borderBounds.Top + offset, borderBounds.Width + shadowSize, borderBounds.Height + shadowSize);
            height = shadowBounds.Height;
            width = shadowBounds.Width;
            // Corner radius of 1/8 inch, capped at a quarter of the height, used by rounded shapes
            // and their shadows.
            float radius = (0.125f * dpiX) * factor;
            if (radius > (bounds.Height / 4f))
            {
                radius = bounds.Height / 4f;
            }
            this.DrawOverlay(graphics, bounds, scale);
            SequenceMarker marker = this as SequenceMarker;
            // Markers draw their description box first. An image-only marker then draws its
            // picture stretched over the border rectangle and skips the fill and border.
            if (marker != null)
            {
                this.DrawDescription(graphics, bounds, scale, factor);
                if (marker.HasImageOnlyStyle())
                {
                    shadowBounds = new RectangleF(0f, 0f, (float)marker.SelectedStyle.Picture.Width, (float)marker.SelectedStyle.Picture.Height);
                    graphics.DrawImage(marker.SelectedStyle.Picture, borderBounds, shadowBounds, GraphicsUnit.Pixel);
                    return;
                }
            }
            else if (this is IconItem)
            {
                // Icons draw only the description here and never a fill or border from this
                // method.
                this.DrawDescription(graphics, bounds, scale, factor);
                return;
            }
            bool transparentBack;
            if (this.BGColor.A == 0)
            {
                transparentBack = true;
            }
            else
            {
                transparentBack = false;
            }
            // The fill and shadow need a real area and a background with alpha above 0. Lines have
            // one zero dimension, so they skip this.
            if (((this._size.Width > 0f) && (this._size.Height > 0f)) && !transparentBack)
            {
                this.DrawFillAndShadow(scale, graphics, bounds, shadowBounds, shadowSize, radius);
            }
            // A border is drawn when either dimension is positive, so zero-thickness lines still
            // get their stroke.
            if ((this._size.Width > 0f) || (this._size.Height > 0f))
            {
                if (this.Border.Style != TBorderStyle.None)
                {
                    this.DrawBorder(scale, graphics, bounds, shadowBounds, factor, shadowSize, radius, borderWidth, offset);
                }
                CalloutShape callout = this as CalloutShape;
                if (callout != null)
                {
                    // Callouts draw their pointer after the border, so it appears on top of the
                    // outline.
                    callout.DrawPointer(scale, graphics, bounds, factor);
                }
            }
        }

        /// <summary>
        /// Draws the border and, when the background is transparent, the border shadow; opaque
        /// shapes get their shadow from DrawFillAndShadow. step is fixed at 0.5, so the shadow pen
        /// narrows by 1 px per pass. Example: about 0.67 + 6 px at 96 dpi gives 7 passes.
        /// </summary>
        protected virtual void DrawBorder(DpiScale scale, Graphics graphics, RectangleF bounds, RectangleF shadowBounds, float factor, float shadowSize, float radius, float penWidth, float offset)
        {
            float step = 1f;
            Color color = Color.FromArgb(0x0c, 0, 0, 0);
            Pen pen = this.CreateBorderPen();
            pen.Width = penWidth;
            step = 0.5f;
            if (step <= 0f)
            {
                step = 1f;
            }
            float shadowPenWidth = penWidth + shadowSize;
            float halfPen = penWidth / 2f;
            RectangleF borderBounds = new RectangleF(bounds.Left - halfPen, bounds.Top - halfPen, bounds.Width + penWidth, bounds.Height + penWidth);
            RectangleF shadowRect = new RectangleF(borderBounds.Left + offset, borderBounds.Top + offset, borderBounds.Width + shadowSize, borderBounds.Height + shadowSize);
            float halfShadowPen = shadowPenWidth / 2f;
            shadowRect = new RectangleF(shadowRect.Left + halfShadowPen, shadowRect.Top + halfShadowPen, shadowRect.Width - shadowPenWidth, shadowRect.Height - shadowPenWidth);
            Pen shadowPen = new Pen(color, shadowPenWidth);
            bool transparentBack = this.BGColor.A == 0;
            switch (this.ShapeType)
            {
                case PCSWMM.Enums.TShape.Circle:
                    if (transparentBack && this.DropShadow)
                    {
                        // Circles are drawn in the largest centered square of the rectangle, so
                        // they stay round when width and height differ.
                        shadowRect = this.GetSquareBounds(shadowRect);
                        while (shadowPen.Width > 0f)
                        {
                            graphics.DrawEllipse(shadowPen, shadowRect);
                            shadowPen.Width -= 2f * step;
                        }
                    }
                    if (!this.LateBorder)
                    {
                        shadowRect = this.GetSquareBounds(bounds);
                        graphics.DrawEllipse(pen, shadowRect);
                    }
                    return;

                case PCSWMM.Enums.TShape.Ellipse:
                    if (transparentBack && this.DropShadow)
                    {
                        while (shadowPen.Width > 0f)
                        {
                            graphics.DrawEllipse(shadowPen, shadowRect);
                            shadowPen.Width -= 2f * step;
                        }
                    }
                    if (!this.LateBorder)
                    {
                        graphics.DrawEllipse(pen, bounds);
                    }
                    return;

                // Line shadows are drawn whenever DropShadow is set, whatever the background. Each
                // pass moves both ends 0.5 px toward the middle while the pen narrows, and round
                // caps taper the shadow.
                case PCSWMM.Enums.TShape.VerticalLine:
                {
                    if (this.DropShadow)
                    {
                        shadowPen.EndCap = LineCap.Round;
                        shadowPen.StartCap = LineCap.Round;
                        PointF start = new PointF(shadowRect.Left, shadowRect.Top);
                        for (PointF end = new PointF(start.X, shadowRect.Top + shadowRect.Height); shadowPen.Width > 0f; end = new PointF(end.X, end.Y - step))
                        {
                            graphics.DrawLine(shadowPen, start, end);
                            shadowPen.Width -= step * 2f;
                            start = new PointF(start.X, start.Y + step);
                        }
                    }
                    // A vertical line is drawn down the left edge of the rectangle, whose width is
                    // zero for this shape.
                    graphics.DrawLine(pen, new PointF(bounds.Left, bounds.Top), new PointF(bounds.Left, bounds.Bottom));
                    return;
                }
                case PCSWMM.Enums.TShape.HorizontalLine:
                {
                    if (this.DropShadow)
                    {
                        shadowPen.EndCap = LineCap.Round;
                        shadowPen.StartCap = LineCap.Round;
                        PointF start = new PointF(shadowRect.Left, shadowRect.Top);
                        for (PointF end = new PointF(start.X + shadowRect.Width, start.Y); shadowPen.Width > 0f; end = new PointF(end.X - step, end.Y))
                        {
                            graphics.DrawLine(shadowPen, start, end);
                            shadowPen.Width -= step * 2f;
                            start = new PointF(start.X + step, start.Y);
                        }
                    }
                    graphics.DrawLine(pen, new PointF(bounds.Left, bounds.Top), new PointF(bounds.Right, bounds.Top));
                    return;
                }
                case PCSWMM.Enums.TShape.RoundedRectangle:
                case PCSWMM.Enums.TShape.CalloutRounded:
                {
                    GraphicsPath path;
                    if (transparentBack && (this.DropShadow && this.TryGetRoundedPath(scale, shadowRect, radius, out path)))
                    {
                        while (shadowPen.Width > 0f)
                        {
                            graphics.DrawPath(shadowPen, path);
                            shadowPen.Width -= 2f * step;
                        }
                    }
                    if (!this.LateBorder && this.TryGetRoundedPath(scale, bounds, radius, out path))
                    {
                        graphics.DrawPath(pen, path);
                        path.Dispose();
                    }
                    return;
                }
                // Arrow borders are not drawn here.
                case PCSWMM.Enums.TShape.Arrow:
                    return;

                case PCSWMM.Enums.TShape.None:
                case PCSWMM.Enums.TShape.Rectangle:
                case PCSWMM.Enums.TShape.Callout:
                case PCSWMM.Enums.TShape.ProfileLabel:
                default:
                {
                    if (transparentBack && this.DropShadow)
                    {
                        float cornerRadius = (int)(((3f * dpi) * factor) / 96f);
                        GraphicsPath path;
                        if (this.TryGetRoundedPath(scale, shadowRect, cornerRadius, out path))
                        {
                            while (shadowPen.Width > 0f)
                            {
                                graphics.DrawPath(shadowPen, path);
                                shadowPen.Width -= 2f * step;
                            }
                        }
                    }
                    if (!this.LateBorder)
                    {
                        // A callout outlines its rectangle as a path built by TryGetRoundedPath
                        // with radius 0, not with DrawRectangle.
                        if (this.ShapeType == PCSWMM.Enums.TShape.Callout)
                        {
                            GraphicsPath path;
                            this.TryGetRoundedPath(scale, bounds, 0f, out path);
                            graphics.DrawPath(pen, path);
                        }
                        else
                        {
                            graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Fills the background and, with DropShadow, stacks faint black passes (alpha 0x16), each
        /// shrinking the shadow rectangle by one step per side. IsTransparent replaces the fill
        /// alpha with 178. Lines and arrows draw nothing here.
        /// </summary>
        protected virtual void DrawFillAndShadow(DpiScale scale, Graphics graphics, RectangleF bounds, RectangleF shadowBounds, float shadowSize, float radius)
        {
            float step = 1f;
            Color color = Color.FromArgb(0x16, 0, 0, 0);
            // Uses the same pass count as DrawDescription: int(shadowSize) passes 1 px apart, or 9
            // evenly spaced passes once the shadow is deeper than 8 px.
            int steps = (int)shadowSize;
            if (shadowSize > 8f)
            {
                step = shadowSize / 8f;
                steps = 8;
            }
            SolidBrush shadowBrush = new SolidBrush(color);
            bool transparentBack = this.BGColor.A == 0;
            SolidBrush backBrush = new SolidBrush(this.BGColor);
            if (this.IsTransparent)
            {
                backBrush = new SolidBrush(Color.FromArgb(this.GetTransparentAlpha(), (int)this.BGColor.R, (int)this.BGColor.G, (int)this.BGColor.B));
            }
            switch (this.ShapeType)
            {
                case PCSWMM.Enums.TShape.Circle:
                    if (this.DropShadow)
                    {
                        shadowBounds = this.GetSquareBounds(shadowBounds);
                        for (int i = steps; i >= 0; i--)
                        {
                            graphics.FillEllipse(shadowBrush, shadowBounds);
                            shadowBounds = new RectangleF(shadowBounds.Left + step, shadowBounds.Top + step, shadowBounds.Width - (2f * step), shadowBounds.Height - (2f * step));
                        }
                    }
                    if (!transparentBack)
                    {
                        graphics.FillEllipse(backBrush, this.GetSquareBounds(bounds));
                    }
                    return;

                case PCSWMM.Enums.TShape.Ellipse:
                    if (this.DropShadow)
                    {
                        for (int i = steps; i >= 0; i--)
                        {
                            graphics.FillEllipse(shadowBrush, shadowBounds);
                            shadowBounds = new RectangleF(shadowBounds.Left + step, shadowBounds.Top + step, shadowBounds.Width - (2f * step), shadowBounds.Height - (2f * step));
                        }
                    }
                    if (!transparentBack)
                    {
                        graphics.FillEllipse(backBrush, bounds);
                    }
                    return;

                case PCSWMM.Enums.TShape.RoundedRectangle:
                case PCSWMM.Enums.TShape.CalloutRounded:
                    {
                        if (this.DropShadow)
                        {
                            for (int i = steps; i >= 0; i--)
                            {
                                GraphicsPath path;

                                // Stops at the first pass whose rectangle has shrunk to no area,
                                // because CreateRoundedPath returns false for it.
                                if (!this.TryGetRoundedPath(scale, shadowBounds, radius, out path))
                                {
                                    break;
                                }
                                graphics.FillPath(shadowBrush, path);
                                path.Dispose();
                                shadowBounds = new RectangleF(shadowBounds.Left + step, shadowBounds.Top + step, shadowBounds.Width - (2f * step), shadowBounds.Height - (2f * step));
                            }
                        }
                        GraphicsPath fillPath;
                        if (!transparentBack && this.TryGetRoundedPath(scale, bounds, radius, out fillPath))
                        {
                            graphics.FillPath(backBrush, fillPath);
                            fillPath.Dispose();
                        }
                        return;
                    }
                case PCSWMM.Enums.TShape.VerticalLine:
                case PCSWMM.Enums.TShape.HorizontalLine:
                case PCSWMM.Enums.TShape.Arrow:
                    return;

                case PCSWMM.Enums.TShape.None:
                case PCSWMM.Enums.TShape.Rectangle:
                case PCSWMM.Enums.TShape.Callout:
                case PCSWMM.Enums.TShape.ProfileLabel:
                default:
                    if (this.DropShadow)
                    {
                        float cornerRadius = shadowSize;
                        float radiusStep = cornerRadius / ((float)steps);
                        if (radiusStep < 2f)
                        {
                            radiusStep = 2f;
                        }
                        for (int i = steps; i >= 0; i--)
                        {
                            GraphicsPath shadowPath;
                            if (!this.TryGetRoundedPath(scale, shadowBounds, cornerRadius, out shadowPath))
                            {
                                break;
                            }
                            graphics.FillPath(shadowBrush, shadowPath);
                            shadowPath.Dispose();
                            shadowBounds = new RectangleF(shadowBounds.Left + step, shadowBounds.Top + step, shadowBounds.Width - (2f * step), shadowBounds.Height - (2f * step));
                            cornerRadius -= radiusStep;
                            if (cornerRadius < 1f)
                            {
                                cornerRadius = 2f;
                            }
                        }
                    }
                    if (!transparentBack)
                    {
                        // Rectangle-like shapes fill through the virtual FillBackground, so
                        // subclasses can change how the background is painted.
                        this.FillBackground(graphics, bounds, backBrush, scale);
                    }
                    break;
            }
        }

        /// <summary>
        /// Default fill for rectangle-like shapes: the whole rectangle.
        /// </summary>
        internal virtual void FillBackground(Graphics graphics, RectangleF bounds, SolidBrush fillBrush, DpiScale scale)
        {
            graphics.FillRectangle(fillBrush, bounds);
        }

        /// <summary>
        /// Border width in pixels: twips / 1440 × dpiX × factor, or 0 when the style is None.
        /// Example: 20 twips at 144 dpi gives 2 px.
        /// </summary>
        protected float GetBorderWidth(float dpiX, float factor)
        {
            float width = 0f;
            if (this.Border.Style == TBorderStyle.None)
            {
                return width;
            }
            return (((this.Border.Width / 1440f) * dpiX) * factor);
        }

        /// <summary>
        /// Pen with the border color and dash pattern, left at the default width of 1. Callers that
        /// want the real width set it themselves. None is mapped to Solid, so a pen is always
        /// usable.
        /// </summary>
        protected Pen CreateBorderPen()
        {
            Pen pen = new Pen(this._border.Color);
            switch (this._border.Style)
            {
                case TBorderStyle.None:
                case TBorderStyle.Solid:
                    pen.DashStyle = DashStyle.Solid;
                    return pen;

                case TBorderStyle.Dash:
                    pen.DashStyle = DashStyle.Dash;
                    return pen;

                case TBorderStyle.DashDot:
                    pen.DashStyle = DashStyle.DashDot;
                    return pen;

                case TBorderStyle.DashDotDot:
                    pen.DashStyle = DashStyle.DashDotDot;
                    return pen;

                case TBorderStyle.Dot:
                    pen.DashStyle = DashStyle.Dot;
                    return pen;
            }
            pen.DashStyle = DashStyle.Solid;
            return pen;
        }

        /// <summary>
        /// Outline only, with no shadow, at dpiX. It is drawn only for a visible border on an item
        /// with some size. Lines get no outline here.
        /// </summary>
        internal void DrawBorderOutline(Graphics graphics, RectangleF bounds, float dpiX)
        {
            if (((this._size.Width != 0f) || (this._size.Height != 0f)) && (this.Border.Style != TBorderStyle.None))
            {
                Pen pen = this.CreateBorderPen();
                pen.Width = (this._border.Width / 1440f) * dpiX;
                float radius = 0.125f * dpiX;
                if (radius > (bounds.Height / 4f))
                {
                    radius = bounds.Height / 4f;
                }
                switch (this.ShapeType)
                {
                    case PCSWMM.Enums.TShape.RoundedRectangle:
                        {
                            // The rounded path gets a DpiScale built from dpiX on both axes, so it
                            // uses the same dpi as the pen.
                            DpiScale outlineScale = new DpiScale(dpiX, dpiX);
                            GraphicsPath path;
                            if (this.TryGetRoundedPath(outlineScale, bounds, radius, out path))
                            {
                                graphics.DrawPath(pen, path);
                                path.Dispose();
                            }
                            return;
                        }
                    case PCSWMM.Enums.TShape.Circle:
                        {
                            RectangleF square = this.GetSquareBounds(bounds);
                            graphics.DrawEllipse(pen, square);
                            break;
                        }
                    case PCSWMM.Enums.TShape.Ellipse:
                        graphics.DrawEllipse(pen, bounds);
                        break;

                    case PCSWMM.Enums.TShape.VerticalLine:
                    case PCSWMM.Enums.TShape.HorizontalLine:
                        break;

                    case PCSWMM.Enums.TShape.Rectangle:
                    case PCSWMM.Enums.TShape.ProfileLabel:
                    default:
                        graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
                        return;
                }
            }
        }

        /// <summary>
        /// Rounds the rectangle out to whole pixels and adds one pixel on the right and bottom when
        /// a border is visible. Example: (10.3, 5.7, 20.2, 10) with a border gives X 10, Y 5; right
        /// 30.5 → 31 → 32, so width 22; bottom 15.7 → 16 → 17, so height 12.
        /// </summary>
        internal System.Drawing.Rectangle GetIntegerBounds(RectangleF bounds)
        {
            int x = (int)bounds.X;
            int y = (int)bounds.Y;
            int right = (int)bounds.Right;
            if (right < bounds.Right)
            {
                right++;
            }
            if ((this.Border.Style != TBorderStyle.None) && (this.Border.Width > 0))
            {
                right++;
            }
            right -= x;
            int bottom = (int)bounds.Bottom;
            if (bottom < bounds.Bottom)
            {
                bottom++;
            }
            if ((this.Border.Style != TBorderStyle.None) && (this.Border.Width > 0))
            {
                bottom++;
            }
            bottom -= y;
            return new System.Drawing.Rectangle(x, y, right, bottom);
        }

        /// <summary>
        /// Largest square centered in the rectangle. Example: 200 × 100 at (0, 0) gives (50, 0,
        /// 100, 100).
        /// </summary>
        protected RectangleF GetSquareBounds(RectangleF bounds)
        {
            if (bounds.Width > bounds.Height)
            {
                float inset = (bounds.Width - bounds.Height) / 2f;
                return new RectangleF(bounds.Left + inset, bounds.Top, bounds.Height, bounds.Height);
            }
            float offset = (bounds.Height - bounds.Width) / 2f;
            return new RectangleF(bounds.Left, bounds.Top + offset, bounds.Width, bounds.Width);
        }

        /// <summary>
        /// Hook that subclasses can override to supply their own outline path. The base version
        /// builds the rounded rectangle.
        /// </summary>
        protected virtual bool TryGetRoundedPath(DpiScale scale, RectangleF bounds, float radius, out GraphicsPath path)
        {
            return this.CreateRoundedPath(scale, bounds, radius, out path);
        }

        /// <summary>
        /// Builds a closed clockwise path: top edge, upper-right arc, right edge, lower-right arc,
        /// bottom edge, lower-left arc, left edge, upper-left arc. It returns false with a null
        /// path when either dimension is not positive, and false when building throws.
        /// </summary>
        protected bool CreateRoundedPath(DpiScale scale, RectangleF bounds, float radius, out GraphicsPath path)
        {
            path = null;
            if ((bounds.Width > 0f) && (bounds.Height > 0f))
            {
                try
                {
                    float left = bounds.Left;
                    float top = bounds.Top;
                    float width = bounds.Width;
                    float height = bounds.Height;
                    // The radius is capped at half of each side so opposite arcs cannot overlap.
                    // Example: 100 × 20 with radius 12 is capped to 10.
                    if (radius > (width / 2f))
                    {
                        radius = width / 2f;
                    }
                    if (radius > (height / 2f))
                    {
                        radius = height / 2f;
                    }
                    path = new GraphicsPath();
                    float lineStartX = left + radius;
                    float lineEndX = (left + width) - (2f * radius);
                    // A straight edge is added only when the arcs leave room for it. When the
                    // radius fills a side, only the arcs remain and the path draws as an ellipse.
                    if (lineEndX > lineStartX)
                    {
                        path.AddLine(lineStartX, top, lineEndX, top);
                    }
                    if (radius > 0f)
                    {
                        path.AddArc((left + width) - (2f * radius), top, radius * 2f, radius * 2f, 270f, 90f);
                    }
                    float lineStartY = top + radius;
                    float lineEndY = (top + height) - (2f * radius);
                    if (lineEndY > lineStartY)
                    {
                        path.AddLine(left + width, lineStartY, left + width, lineEndY);
                    }
                    if (radius > 0f)
                    {
                        path.AddArc((left + width) - (2f * radius), (top + height) - (2f * radius), radius * 2f, radius * 2f, 0f, 90f);
                    }
                    if (lineEndX > lineStartX)
                    {
                        path.AddLine(lineEndX, top + height, lineStartX, top + height);
                    }
                    if (radius > 0f)
                    {
                        path.AddArc(left, (top + height) - (2f * radius), radius * 2f, radius * 2f, 90f, 90f);
                    }
                    if (lineEndY > lineStartY)
                    {
                        path.AddLine(left, lineEndY, left, lineStartY);
                    }
                    if (radius > 0f)
                    {
                        path.AddArc(left, top, radius * 2f, radius * 2f, 180f, 90f);
                    }
                    path.CloseFigure();
                    return true;
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// The full area the item covers when drawn: the drawing rectangle grown by half the border
        /// on each side, then with a shadow moved 1/72 inch up and left and grown by 1/16 inch. At
        /// 96 dpi that is −1.33 px and +6 px.
        /// </summary>
        public RectangleF GetOuterBounds(DpiScale scale)
        {
            RectangleF bounds = this.GetDrawBounds(scale);
            float width = 0f;
            if (this.Border.Style != TBorderStyle.None)
            {
                width = (this.Border.Width / 1440f) * scale.DpiX();
            }
            float halfWidth = width / 2f;
            bounds = new RectangleF(bounds.Left - halfWidth, bounds.Top - halfWidth, bounds.Width + width, bounds.Height + width);
            if (this.DropShadow)
            {
                float offset = -0.013888889f * scale.DpiX();
                float shadowSize = 0.0625f * scale.DpiX();
                bounds = new RectangleF(bounds.Left + offset, bounds.Top + offset, bounds.Width + shadowSize, bounds.Height + shadowSize);
            }
            return bounds;
        }

        /// <summary>
        /// Output-pixel rectangle for an item at the scale's dpi. The page starts at its margins,
        /// and other items add the margins to their own location. Values are converted mm to inches
        /// in SI, then multiplied by dpi. Example: location (1, 2) in with 0.5 in margins at 300
        /// dpi gives (450, 750). Each side is at least 1 px.
        /// </summary>
        public RectangleF GetDrawBounds(DpiScale scale)
        {
            float x;
            float y;
            if (this.IsPage)
            {
                x = this.TopPage.PageSetup.Margins.Left;
                y = this.TopPage.PageSetup.Margins.Top;
            }
            else
            {
                x = this._loc.X;
                y = this._loc.Y;
            }
            // Only non-page items with a TopPage add the margins here; a page already took them as
            // its origin.
            if (!((this.IsPage || (this.TopPage == null))))
            {
                x += this.TopPage.PageSetup.Margins.Left;
                y += this.TopPage.PageSetup.Margins.Top;
            }
            float width = this.RealSize.Width;
            float height = this.RealSize.Height;
            if ((this.TopPage != null) && (this.TopPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI))
            {
                width /= 25.4f;
                height /= 25.4f;
                x /= 25.4f;
                y /= 25.4f;
            }
            x *= scale.DpiX();
            y *= scale.DpiY();
            width *= scale.DpiX();
            height *= scale.DpiY();
            RectangleF bounds = new RectangleF(x, y, width, height);
            if (bounds.Width < 1f)
            {
                bounds.Width = 1f;
            }
            if (bounds.Height < 1f)
            {
                bounds.Height = 1f;
            }
            return bounds;
        }

        /// <summary>
        /// Content rectangle inside the border and padding: half the border width is removed on
        /// each side, then each padding side converted to pixels. Each result side is at least 1
        /// px.
        /// </summary>
        public RectangleF GetBoundsFor(DpiScale scale)
        {
            RectangleF bounds = this.GetDrawBounds(scale);
            float width = 0f;
            if (this.Border.Style != TBorderStyle.None)
            {
                width = scale.TwipsToPixels(this.Border.Width);
            }
            float halfWidth = width / 2f;
            RectangleF inner = new RectangleF(bounds.X + halfWidth, bounds.Y + halfWidth, bounds.Width - width, bounds.Height - width);
            if (this.Padding.Top > 0f)
            {
                width = this.ToPixels(scale, this.Padding.Top);
                inner.Y += width;
                inner.Height -= width;
            }
            if (this.Padding.Left > 0f)
            {
                width = this.ToPixels(scale, this.Padding.Left);
                inner.X += width;
                inner.Width -= width;
            }
            if (this.Padding.Bottom > 0f)
            {
                inner.Height -= this.ToPixels(scale, this.Padding.Bottom);
            }
            if (this.Padding.Right > 0f)
            {
                inner.Width -= this.ToPixels(scale, this.Padding.Right);
            }
            if (inner.Width < 1f)
            {
                inner.Width = 1f;
            }
            if (inner.Height < 1f)
            {
                inner.Height = 1f;
            }
            return inner;
        }

        /// <summary>
        /// Converts a page-unit length to output pixels, dividing by 25.4 first in SI.
        /// </summary>
        private float ToPixels(DpiScale scale, float value)
        {
            if ((this.TopPage != null) && (this.TopPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI))
            {
                value /= 25.4f;
            }
            value *= scale.DpiX();
            return value;
        }

        /// <summary>
        /// Writes the shared attributes as child elements of CommonAttr in a fixed order. Font and
        /// frame style are not written here; ReadXml works the frame style out again from the saved
        /// values. The color is saved as a signed ARGB integer.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(ele_common);
            writer.WriteStartElement("Name");
            writer.WriteString(this.Name);
            writer.WriteEndElement();
            writer.WriteStartElement("Location");
            writer.WriteString(this.RealLocation.ToPlainString());
            writer.WriteEndElement();
            writer.WriteStartElement("Size");
            writer.WriteString(this.RealSize.ToPlainString());
            writer.WriteEndElement();
            writer.WriteStartElement(attr_bgColor);
            writer.WriteString(this.BGColor.ToArgb().ToString());
            writer.WriteEndElement();
            writer.WriteStartElement(attr_border);
            writer.WriteString(this.Border.ToPlainString());
            writer.WriteEndElement();
            writer.WriteStartElement(attr_shadow);
            writer.WriteString(this.DropShadow.ToString());
            writer.WriteEndElement();
            writer.WriteStartElement(attr_shape);
            writer.WriteString(this.ShapeType.ToString());
            writer.WriteEndElement();
            writer.WriteStartElement(attr_transparent);
            writer.WriteString(this.IsTransparent.ToString());
            writer.WriteEndElement();
            writer.WriteStartElement(attr_padding);
            writer.WriteString(this.Padding.ToString());
            writer.WriteEndElement();
            // The link element is written only for a real link, Number above 0.
            if ((this.SequenceLink != null) && (this.SequenceLink.Number > 0))
            {
                writer.WriteStartElement(attr_seqLink);
                writer.WriteString(this.SequenceLink.ToPlainString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a Font element with name, point size (culture-invariant through XmlConvert),
        /// style, and the TFontSize value. A combined FontStyle writes as comma-separated names,
        /// for example "Bold, Italic", which ReadFontXml splits on commas.
        /// </summary>
        public static void WriteFontXml(XmlWriter writer, Font font, TFontSize fontSize)
        {
            writer.WriteStartElement(ele_font);
            writer.WriteStartElement(attr_name);
            writer.WriteString(font.Name);
            writer.WriteEndElement();
            writer.WriteStartElement(attr_size);
            writer.WriteString(XmlConvert.ToString(font.SizeInPoints));
            writer.WriteEndElement();
            writer.WriteStartElement(attr_style);
            writer.WriteString(font.Style.ToString());
            writer.WriteEndElement();
            writer.WriteStartElement(attr_FontStyle);
            writer.WriteString(fontSize.ToString());
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader on a CommonAttr start element and does nothing otherwise. It reads
        /// each child element in any order; unknown ones are logged to errors and skipped. It then
        /// moves past the end element and works out the frame style from the loaded padding,
        /// shadow, border and background.
        /// </summary>
        public virtual void ReadXml(XmlReader reader, StringBuilder errors)
        {
            string value;
            if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == ele_common))
            {
                reader.Read();
                while (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case attr_size:
                            value = reader.ReadElementContentAsString();
                            // Size goes straight into the field, bypassing clamping and line-shape
                            // rules.
                            this._size = new FloatSize(value);
                            break;

                        case attr_name:
                            // The name goes through the setter, so an empty or duplicate name
                            // shows a message box and keeps the old name.
                            this.Name = reader.ReadElementContentAsString();
                            break;

                        case attr_shape:
                            value = reader.ReadElementContentAsString();
                            // Goes through the ShapeType setter, which can change the size for
                            // lines and invalidate. An unknown shape name makes Enum.Parse throw.
                            this.ShapeType = (PCSWMM.Enums.TShape)Enum.Parse(typeof(PCSWMM.Enums.TShape), value);
                            break;

                        case "Frame":
                            // Read and discarded. The frame style is recomputed by
                            // DetectFrameStyle after the loop.
                            reader.ReadElementContentAsString();
                            break;

                        case attr_shadow:
                            value = reader.ReadElementContentAsString();
                            this.DropShadow = Convert.ToBoolean(value);
                            break;

                        case attr_border:
                            value = reader.ReadElementContentAsString();
                            this.Border = new BorderSettings(value, this);
                            break;

                        case attr_padding:
                            value = reader.ReadElementContentAsString();
                            this._padding = new PageMargins(value);
                            break;

                        case attr_bgColor:
                            this.BGColor = Color.FromArgb(reader.ReadElementContentAsInt());
                            // A saved color with alpha 0 is normalized to Color.Transparent,
                            // whatever its RGB.
                            if (this.BGColor.A == 0)
                            {
                                this.BGColor = Color.Transparent;
                            }
                            break;

                        case attr_loc:
                            value = reader.ReadElementContentAsString();
                            // Goes through the clamping setter, which uses the size present at
                            // this moment. WriteXml puts Location before Size, so for such input
                            // the clamp sees the size the object had before the Size element was
                            // read.
                            this.RealLocation = new FloatPoint(value);
                            break;

                        case attr_transparent:
                            value = reader.ReadElementContentAsString();
                            try
                            {
                                // An unreadable boolean is ignored and IsTransparent keeps its
                                // current value.
                                this.IsTransparent = Convert.ToBoolean(value);
                            }
                            catch
                            {
                            }
                            break;

                        case attr_seqLink:
                            value = reader.ReadElementContentAsString();
                            this.SequenceLink = new ItemPosition(value, this);
                            break;

                        default:
                            errors.AppendFormat(err_badAttr1, this.Name, reader.Name);
                            reader.ReadElementContentAsString();
                            break;
                    }
                }
                reader.Read();
                // Must come after every element is read, since it tests the final padding, shadow,
                // border and background together.
                this.DetectFrameStyle();
            }
        }

        /// <summary>
        /// Reads a Font element. The result starts as the main form's font and is replaced only
        /// when both a name and a positive size were read. fontSize stays Custom unless a valid
        /// value is found.
        /// </summary>
        public static Font ReadFontXml(XmlReader reader, StringBuilder errors, string objectName, out TFontSize fontSize)
        {
            Font font = AppContext.MainForm.Font;
            fontSize = TFontSize.Custom;
            if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == ele_font))
            {
                reader.Read();
                string style = null;
                string fontName = null;
                float size = 0f;
                string value;
                while (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case attr_name:
                            fontName = reader.ReadElementContentAsString();
                            break;

                        case attr_size:
                            size = reader.ReadElementContentAsFloat();
                            break;

                        case attr_style:
                            style = reader.ReadElementContentAsString();
                            break;

                        case attr_FontStyle:
                            value = reader.ReadElementContentAsString();
                            try
                            {
                                // An unknown value is ignored and fontSize stays Custom.
                                fontSize = (TFontSize)Enum.Parse(typeof(TFontSize), value);
                            }
                            catch
                            {
                            }
                            break;

                        default:
                            errors.AppendFormat(err_badAttr1, objectName, reader.Name);
                            reader.ReadElementContentAsString();
                            break;
                    }
                }
                reader.Read();
                if (!(string.IsNullOrEmpty(fontName) || (size <= 0f)))
                {
                    if (string.IsNullOrEmpty(style))
                    {
                        font = new Font(fontName, size, GraphicsUnit.Point);
                    }
                    else
                    {
                        char[] separator = new char[] { ',' };
                        // The style string is split on commas and each name is parsed and OR-ed
                        // in. An unknown name makes Enum.Parse throw.
                        string[] parts = style.Split(separator);
                        FontStyle fontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), parts[0].Trim());
                        for (int i = 1; i < parts.Length; i++)
                        {
                            fontStyle |= (FontStyle)Enum.Parse(typeof(FontStyle), parts[i].Trim());
                        }
                        font = new Font(fontName, size, fontStyle, GraphicsUnit.Point);
                    }
                }
            }
            return font;
        }

        /// <summary>
        /// Public entry for sending a key event to this item. OnKeyDown skips events already marked
        /// handled.
        /// </summary>
        public void ProcessKeyDown(KeyEventArgs e)
        {
            this.OnKeyDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (!e.Handled)
            {
                this.HandleKeyDown(e.KeyData);
            }
        }

        /// <summary>
        /// Hook that subclasses override to handle keys. The base version does nothing.
        /// </summary>
        protected virtual void HandleKeyDown(Keys keys)
        {
        }

        /// <summary>
        /// Public entry for sending a key press to this item.
        /// </summary>
        public void ProcessKeyPress(KeyPressEventArgs e)
        {
            this.HandleKeyPress(e);
        }

        /// <summary>
        /// Hook that subclasses override to handle key presses. The base version does nothing.
        /// </summary>
        protected virtual void HandleKeyPress(KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// Does nothing when the style does not change. Custom only records the value. Each preset
        /// sets padding, drop shadow and border together, so DetectFrameStyle can recognize the
        /// result later.
        /// </summary>
        internal void SetFrameStyleInternal(TFrameStyle frameStyle)
        {
            if (this.m_frameStyle != frameStyle)
            {
                if (frameStyle == TFrameStyle.Custom)
                {
                    this.m_frameStyle = frameStyle;
                }
                else
                {
                    float paddingSize;
                    if ((this.TopPage != null) && (this.TopPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI))
                    {
                        // Preset padding is 1.5 mm in SI and 0.06 in otherwise. ConvertUnits maps
                        // one to the other.
                        paddingSize = 1.5f;
                    }
                    else
                    {
                        paddingSize = 0.06f;
                    }
                    this.m_frameStyle = frameStyle;
                    switch (this.m_frameStyle)
                    {
                        case TFrameStyle.None:
                            this._padding = new PageMargins(0f);
                            this._dropShadow = false;
                            this._border.Style = TBorderStyle.None;
                            break;

                        case TFrameStyle.Simple:
                            this._padding = new PageMargins(0f);
                            this._dropShadow = false;
                            this._border.Style = TBorderStyle.Solid;
                            // Border width 10 is in twips, 10 / 1440 inch, about 0.67 px at 96
                            // dpi.
                            this._border.Width = 10;
                            this._border.Color = Color.Black;
                            break;

                        case TFrameStyle.Padded:
                            this._padding = new PageMargins(paddingSize);
                            this._dropShadow = false;
                            this._border.Style = TBorderStyle.Solid;
                            this._border.Width = 10;
                            this._border.Color = Color.Black;
                            // Padded and Shadow also set a white background. None and Simple keep
                            // the current background.
                            this._bgColor = Color.White;
                            break;

                        case TFrameStyle.Shadow:
                            this._padding = new PageMargins(paddingSize);
                            this._dropShadow = true;
                            this._border.Style = TBorderStyle.Solid;
                            this._border.Width = 10;
                            this._border.Color = Color.Black;
                            this._bgColor = Color.White;
                            break;
                    }
                    if (this.Canvas != null)
                    {
                        this.Canvas.InvalidatePageImage();
                    }
                }
            }
        }

        /// <summary>
        /// Inverse of SetFrameStyleInternal. It compares the current values exactly with each
        /// preset, including a float equality test on Padding.All, and falls back to Custom.
        /// Example: padding 0.06 in, shadow on, white background and a solid black 10-twip border
        /// give Shadow; padding 0.05 gives Custom.
        /// </summary>
        internal TFrameStyle DetectFrameStyle()
        {
            TFrameStyle detected = TFrameStyle.Custom;
            float paddingSize;
            if ((this.TopPage != null) && (this.TopPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI))
            {
                paddingSize = 1.5f;
            }
            else
            {
                paddingSize = 0.06f;
            }
            if (this.Padding.All == paddingSize)
            {
                if (this._dropShadow)
                {
                    if (AppHelpers.SameArgbColor(this._bgColor, Color.White) && (this._border.Style == TBorderStyle.Solid) && (this._border.Width == 10) && AppHelpers.SameArgbColor(this._border.Color, Color.Black))
                    {
                        detected = TFrameStyle.Shadow;
                    }
                }
                else if (AppHelpers.SameArgbColor(this._bgColor, Color.White) && (this._border.Style == TBorderStyle.Solid) && (this._border.Width == 10) && AppHelpers.SameArgbColor(this._border.Color, Color.Black))
                {
                    detected = TFrameStyle.Padded;
                }
            }
            else if ((this.Padding.All == 0f) && !this._dropShadow)
            {
                if (this._border.Style == TBorderStyle.None)
                {
                    detected = TFrameStyle.None;
                }
                else if ((this._border.Style == TBorderStyle.Solid) && (this._border.Width == 10) && AppHelpers.SameArgbColor(this._border.Color, Color.Black))
                {
                    detected = TFrameStyle.Simple;
                }
            }
            this.m_frameStyle = detected;
            return this.m_frameStyle;
        }

        /// <summary>
        /// Places the item at the drag-start location plus the mouse deltas, without clamping to
        /// the page. Only the cached rectangles are refreshed, and the canvas is not invalidated
        /// here.
        /// </summary>
        internal virtual void MoveByMouse(float dx, float dy)
        {
            this.SetRealLoc = new FloatPoint(this.MouseDwLocation.X + dx, this.MouseDwLocation.Y + dy);
            this.UpdateBounds();
        }
    }
}
