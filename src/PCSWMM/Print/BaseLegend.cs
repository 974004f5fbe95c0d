/*
 * Builds a printable map legend from the layers of the main map viewer and draws it on a page, one
 * layer item at a time. DrawLegendBody draws the title, fills legendItems from the viewer when the
 * list is empty, then walks the visible items and wraps them into columns. Each vector item is
 * drawn by rebuilding a sample shape in the hidden viewer GIS (PrepareSampleShape) and then
 * painting one symbol per style section (DrawLayerItem). Because GIS is shared, each sample must
 * be prepared right before it is drawn. MeasureLegend repeats the same layout arithmetic to size
 * the legend, and WriteLayers/ReadLayer/ReadLayerAttributes save and restore the item list as XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Xml;
using PCSWMM.Enums;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using TatukGIS.RTL;
namespace PCSWMM.Print
{
	internal class BaseLegend : TPrintObject
	{
		private const string CaptionAttribute = "Caption";

		private const string VisibleAttribute = "Visible";

		internal const int DefaultLegendWidth = 90;

		/// <summary>
		/// Off-screen viewer placed at (-888,-888). PrepareSampleShape and DrawLayerSymbol reuse it
		/// for every item, so each sample layer replaces the one before it.
		/// </summary>
		private TGIS_ViewerWnd GIS;

		private LegendTitle title;

		/// <summary>
		/// Set to the visible item count on every DrawLegendBody pass.
		/// </summary>
		private int numLayers;

		private Color fontColor;

		private bool underlineHeadings;

		private bool indentSubitems;

		protected bool slantedLine;

		protected bool largeGradient;

		protected int numColumn;

		/// <summary>
		/// Used as the DPI for the title, margins, marker scaling and the GIS CustomPPI, while item
		/// text is scaled by the Graphics DPI.
		/// </summary>
		protected float fontScale;

		protected LegendEditorPanel legendEditor;

		/// <summary>
		/// Only the 900:500 ratio matters: symbol width = Width * lineHeight / Height, so a 20 px
		/// line gets a 36 x 20 symbol.
		/// </summary>
		protected Size baseSize = new Size(900, 500);

		internal List<LayerLegendItem> legendItems;

		/// <summary>
		/// Keyed case-insensitively by layer name once created. It holds choices made through
		/// RememberVisibility so ReloadLayers can reapply them after items are rebuilt.
		/// </summary>
		private Dictionary<string, bool> visibilityStates;

		[PropertyFilter(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Browsable(false)]
		[PrintCategory(7)]
		[PrintDisplayName(7, 0)]
		[PrintPropertyDescription(7, 0)]
		public LegendTitle Title
		{
			get
			{
				return this.title;
			}
			set
			{
				this.title = value;
			}
		}

		[PrintPropertyDescription(7, 6)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[PrintDisplayName(7, 6)]
		[Browsable(false)]
		[Editor(typeof(LegendDropDownEditor), typeof(UITypeEditor))]
		[PrintCategory(7)]
		[PropertyFilter(true)]
		public int NumLayers
		{
			get
			{
				return this.numLayers;
			}
			set
			{
				this.numLayers = value;
			}
		}

		[PrintCategory(7)]
		[PropertyFilter(true)]
		public override PrintFontSetting FontStyle
		{
			get
			{
				return base.FontStyle;
			}
			set
			{
				// The new font is applied before the refresh so RefreshLegend sees it. The page
				// image is only invalidated when a canvas exists and no template is loading; this
				// matches the other setters.
				this.ApplyFontStyle(value);
				this.RequestRefresh();
				if (this.Canvas != null && !this.IsLoadingTemplate)
				{
					this.Canvas.InvalidatePageImage();
				}
			}
		}

		[PrintDisplayName(7, 5)]
		[PrintPropertyDescription(7, 5)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Browsable(false)]
		[PrintCategory(7)]
		[PropertyFilter(true)]
		public virtual Color FontColor
		{
			get
			{
				return this.fontColor;
			}
			set
			{
				this.fontColor = value;
				this.RequestRefresh();
				if (this.Canvas != null && !this.IsLoadingTemplate)
				{
					this.Canvas.InvalidatePageImage();
				}
			}
		}

		[PrintPropertyDescription(7, 11)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[PrintCategory(7)]
		[PrintDisplayName(7, 11)]
		[PropertyFilter(true)]
		public bool UnderlineHeadings
		{
			get
			{
				return this.underlineHeadings;
			}
			set
			{
				this.underlineHeadings = value;
				this.RequestRefresh();
				if (this.Canvas != null && !this.IsLoadingTemplate)
				{
					// Options that change layout also ask the canvas to renumber before the page
					// image is redrawn.
					this.Canvas.UpdateSequenceNumbers();
					this.Canvas.InvalidatePageImage();
				}
			}
		}

		[PrintPropertyDescription(7, 2)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Browsable(false)]
		[PrintDisplayName(7, 2)]
		[PrintCategory(7)]
		[PropertyFilter(true)]
		public bool IndentSubitems
		{
			get
			{
				return this.indentSubitems;
			}
			set
			{
				this.indentSubitems = value;
				this.RequestRefresh();
				if (this.Canvas != null && !this.IsLoadingTemplate)
				{
					this.Canvas.UpdateSequenceNumbers();
					this.Canvas.InvalidatePageImage();
				}
			}
		}

		[Browsable(false)]
		[PrintDisplayName(7, 8)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[PrintPropertyDescription(7, 8)]
		[PrintCategory(7)]
		[PropertyFilter(true)]
		public bool SlantedLine
		{
			get
			{
				return this.slantedLine;
			}
			set
			{
				this.slantedLine = value;
				this.RequestRefresh();
				if (this.Canvas != null && !this.IsLoadingTemplate)
				{
					this.Canvas.UpdateSequenceNumbers();
					this.Canvas.InvalidatePageImage();
				}
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[PrintPropertyDescription(7, 9)]
		[PrintDisplayName(7, 9)]
		[PrintCategory(7)]
		[PropertyFilter(true)]
		public bool LargeGradient
		{
			get
			{
				return this.largeGradient;
			}
			set
			{
				this.largeGradient = value;
				this.RequestRefresh();
				if (this.Canvas != null && !this.IsLoadingTemplate)
				{
					this.Canvas.UpdateSequenceNumbers();
					this.Canvas.InvalidatePageImage();
				}
			}
		}

		[PrintCategory(7)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[PrintPropertyDescription(7, 1)]
		[Browsable(false)]
		[PrintDisplayName(7, 1)]
		[PropertyFilter(true)]
		public int NumColumn
		{
			get
			{
				// Values below 1 are clamped and written back, so the column-width division in
				// DrawLegendBody never divides by zero or a negative count.
				if (this.numColumn < 1)
				{
					this.numColumn = 1;
				}
				return this.numColumn;
			}
			set
			{
				this.numColumn = value;
				this.RequestRefresh();
				if (this.Canvas != null && !this.IsLoadingTemplate)
				{
					this.Canvas.UpdateSequenceNumbers();
					this.Canvas.InvalidatePageImage();
				}
			}
		}

		/// <summary>
		/// Under the ShouldSerialize naming convention, returning false marks each of these
		/// properties as never changed from its default for component serialization and the
		/// property grid.
		/// </summary>
		public bool ShouldSerializeTitle()
		{
			return false;
		}

		public bool ShouldSerializeIndentSubitems()
		{
			return false;
		}

		public bool ShouldSerializeNumLayers()
		{
			return false;
		}

		public bool ShouldSerializeSlantedLine()
		{
			return false;
		}

		public bool ShouldSerializeLargeGradient()
		{
			return false;
		}

		public bool ShouldSerializeNumColumn()
		{
			return false;
		}

		public bool ShouldSerializeFontColor()
		{
			return false;
		}

		public bool ShouldSerializeUnderlineHeadings()
		{
			return false;
		}

		internal LegendEditorPanel Editor
		{
			get
			{
				return this.legendEditor;
			}
		}

		/// <summary>
		/// Hooks for derived legends. The defaults give no map context, no style, no refresh and no
		/// custom painting, so Option1/Option2 items draw nothing here.
		/// </summary>
		protected virtual MapFavorite CreateContext()
		{
			return null;
		}

		protected virtual PrintableMap CreateStyle()
		{
			return null;
		}

		protected virtual void RefreshLegend()
		{
		}

		/// <summary>
		/// Overrides receive the current column and y by reference, so they can move to a new
		/// column and advance the drawing position for the items after them.
		/// </summary>
		protected virtual void PaintCustomItem(Graphics graphics, RectangleF bounds, ref RectangleF column, float top, ref float y)
		{
		}

		protected virtual void PaintCustomOverlay(Graphics graphics, RectangleF bounds, ref RectangleF column, float top, ref float y)
		{
		}

		/// <summary>
		/// The hidden viewer is created before the editor panel so both exist before any property
		/// is used. Headings start underlined and sub-items start unindented.
		/// </summary>
		internal BaseLegend()
		{
			this.legendItems = new List<LayerLegendItem>();
			this.Title = new LegendTitle(this);
			this.Name = "Legend";
			this.Border.Style = TBorderStyle.Solid;
			this.IsOnlyOne = false;
			this.CreateViewer();
			this.legendEditor = new LegendEditorPanel(this);
			this.BGColor = Color.White;
			this.fontColor = Color.Black;
			this.ShapeType = TShape.Rectangle;
			this.Border.Color = Color.Black;
			this.DropShadow = false;
			this.indentSubitems = false;
			this.underlineHeadings = true;
		}

		/// <summary>
		/// Added to Controls so the viewer has a parent window, but positioned off-screen so it is
		/// never seen. It is only used to render bitmaps through PrintBmp.
		/// </summary>
		private void CreateViewer()
		{
			this.GIS = new TGIS_ViewerWnd();
			base.Controls.Add(this.GIS);
			this.GIS.CausesValidation = false;
			this.GIS.Location = new Point(-888, -888);
			this.GIS.Name = "GIS";
			this.GIS.BackColor = Color.Transparent;
			this.GIS.Size = new Size(100, 50);
			this.GIS.Renderer = new TGIS_RendererWinForms();
		}

		protected override void Dispose(bool disposing)
		{
			// The editor panel is released after the base control has been disposed.
			base.Dispose(disposing);
			if (this.legendEditor != null)
			{
				this.legendEditor.DisposePanel();
			}
		}

		/// <summary>
		/// Returns a new list with visible items in their existing order. Hidden items stay in
		/// legendItems so they are still saved.
		/// </summary>
		internal List<LayerLegendItem> GetVisibleItems()
		{
			List<LayerLegendItem> list = new List<LayerLegendItem>();
			for (int i = 0; i < this.legendItems.Count; i++)
			{
				if (this.legendItems[i].isVisible)
				{
					list.Add(this.legendItems[i]);
				}
			}
			return list;
		}

		internal int CountVisibleItems()
		{
			int count = 0;
			for (int i = 0; i < this.legendItems.Count; i++)
			{
				if (this.legendItems[i].isVisible)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Syncs the item list with the main viewer. Layer items whose layer is missing, or whose
		/// name is a repeat (case-insensitive), are removed. Layers not yet listed are appended
		/// through LoadLayers, and remembered visibility is then reapplied.
		/// </summary>
		internal virtual void ReloadLayers()
		{
			if (this.legendItems.Count > 0)
			{
				FormMain mainForm = AppContext.MainForm;
				Dictionary<string, int> indexes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
				for (int i = 0; i < this.legendItems.Count; i++)
				{
					if (this.legendItems[i].stageKind == StageKind.Option0)
					{
						TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(mainForm.tgis_ViewerWnd_0, this.legendItems[i].GetName());
						if (!indexes.ContainsKey(this.legendItems[i].GetName()) && layer != null)
						{
							indexes.Add(this.legendItems[i].GetName(), i);
							this.legendItems[i].LoadLayer(layer);
						}
						else
						{
							// The decrement revisits index i, which now holds the next item after
							// RemoveAt.
							this.legendItems.RemoveAt(i);
							i--;
						}
					}
				}
				// Empty flags are refreshed before new layers are appended. DrawLegendBody skips
				// layer items flagged empty.
				this.UpdateEmptyFlags();
				this.LoadLayers(indexes);
				// Only Option0 items with a name found in visibilityStates are changed. All others
				// keep the visibility they were created or read with.
				if (this.visibilityStates != null && this.visibilityStates.Count > 0)
				{
					for (int j = 0; j < this.legendItems.Count; j++)
					{
						LayerLegendItem item = this.legendItems[j];
						if (item.stageKind == StageKind.Option0 && !string.IsNullOrEmpty(item.GetName()) && this.visibilityStates.ContainsKey(item.GetName()))
						{
							bool visible;
							this.visibilityStates.TryGetValue(item.GetName(), out visible);
							item.isVisible = visible;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds or overwrites the remembered state for a layer. Empty names are ignored, so unnamed
		/// items are never remembered.
		/// </summary>
		internal void RememberVisibility(string layerName, bool visible)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return;
			}
			if (this.visibilityStates == null)
			{
				this.visibilityStates = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);
			}
			if (this.visibilityStates.ContainsKey(layerName))
			{
				this.visibilityStates[layerName] = visible;
				return;
			}
			this.visibilityStates.Add(layerName, visible);
		}

		/// <summary>
		/// Pixel items are skipped, and so are items whose viewer layer can no longer be found, so
		/// their previous isEmpty value stays.
		/// </summary>
		private void UpdateEmptyFlags()
		{
			for (int i = 0; i < this.legendItems.Count; i++)
			{
				if (!(this.legendItems[i] is PixelLayerLegendItem))
				{
					TGIS_LayerVector layer = this.legendItems[i].FindViewerLayer();
					if (layer != null)
					{
						bool empty = VectorLayerExtensions.IsEmptyLayer(layer);
						if (empty != this.legendItems[i].isEmpty)
						{
							this.legendItems[i].isEmpty = empty;
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets the flag and records it, so a later ReloadLayers restores the same state.
		/// </summary>
		protected void SetItemVisibility(LayerLegendItem item, bool visible)
		{
			if (item != null && !string.IsNullOrEmpty(item.GetName()))
			{
				item.isVisible = visible;
				this.RememberVisibility(item.GetName(), visible);
			}
		}

		/// <summary>
		/// When called from another thread, RefreshLegend runs through a synchronous Invoke. On the
		/// UI thread it runs only if the main form reports the application thread; otherwise the
		/// call does nothing.
		/// </summary>
		internal void RequestRefresh()
		{
			if (this.InvokeRequired)
			{
				BaseLegend.RefreshDelegate d = new BaseLegend.RefreshDelegate(this.RefreshLegend);
				base.Invoke(d, new object[0]);
				return;
			}
			if (AppContext.MainForm.IsPcswmmThread())
			{
				this.RefreshLegend();
			}
		}

		/// <summary>
		/// Returns the y where items start. Without a title text this is the top margin plus 3.
		/// </summary>
		protected float DrawTitle(Graphics graphics, RectangleF bounds)
		{
			// Margin is 1/16 inch at fontScale DPI, for example 18.75 at 300.
			float margin = 0.0625f * this.fontScale;
			float top = margin + bounds.Y;
			Font font = this.ScaleFont(this.Title.Font, this.fontScale, 1f);
			if (!string.IsNullOrEmpty(this.Title.Text))
			{
				SizeF textSize = new SizeF(bounds.Width - margin * 2f, bounds.Height);
				StringFormat stringFormat = new StringFormat(StringFormatFlags.LineLimit);
				HorizontalAlignment align = this.Title.Align;
				// The title's HorizontalAlignment is mapped to StringAlignment. Near is used for
				// Left, Far for Right, Center for Center, and any other value keeps the
				// StringFormat default.
				if (align != HorizontalAlignment.Left)
				{
					if (align != HorizontalAlignment.Right)
					{
						if (align == HorizontalAlignment.Center)
						{
							stringFormat.Alignment = StringAlignment.Center;
						}
					}
					else
					{
						stringFormat.Alignment = StringAlignment.Far;
					}
				}
				else
				{
					stringFormat.Alignment = StringAlignment.Near;
				}
				// Measured inside the bounds width minus both margins so that wrapped title lines
				// give the real height. LineLimit keeps only whole lines.
				textSize = graphics.MeasureString(this.Title.Text, font, textSize, stringFormat);
				RectangleF layoutRectangle = new RectangleF(margin, top, bounds.Width - margin * 2f, textSize.Height);
				SolidBrush brush = new SolidBrush(this.Title.Color);
				graphics.DrawString(this.Title.Text, font, brush, layoutRectangle, stringFormat);
				top = top + textSize.Height + top;
			}
			else
			{
				top += 3f;
			}
			return top;
		}

		/// <summary>
		/// Lays items into columns, advancing y for each one. When y passes the bottom it moves to
		/// the next column, or stops if there is no room. With one column, the first item that
		/// overflows ends the drawing.
		/// </summary>
		protected void DrawLegendBody(Graphics graphics, RectangleF bounds)
		{
			MapFavorite favorite = this.CreateContext();
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
			float margin = 0.0625f * this.fontScale;
			// Column width is the page width in inches (or millimetres under SI, converted first)
			// times fontScale, minus one margin. Example: 4 in / 2 columns = 2 in, x 300 = 600, -
			// 18.75 = 581.25.
			float columnWidth = this.RealSize.Width / (float)this.NumColumn;
			if (this.TopPage != null && this.TopPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
			{
				columnWidth /= InchPerMM;
			}
			columnWidth *= this.fontScale;
			columnWidth -= margin;
			float y = this.DrawTitle(graphics, bounds);
			float top = y;
			RectangleF column;
			if (this.NumColumn > 1)
			{
				// Multi-column layouts start each column below the title. A single column uses the
				// full bounds, and its y still starts from the title bottom.
				column = new RectangleF(0f, y, columnWidth, bounds.Height - y - 1f);
			}
			else
			{
				column = new RectangleF(0f, 0f, bounds.Width, bounds.Height);
			}
			// An empty list is filled from the main viewer here, so a new legend shows every layer
			// without a reload.
			if (this.legendItems.Count == 0)
			{
				this.LoadLayers(null);
			}
			List<LayerLegendItem> items = this.GetVisibleItems();
			this.NumLayers = items.Count;
			bool previousUnderlined = false;
			for (int i = 0; i < items.Count; i++)
			{
				LayerLegendItem item = items[i];
				// Layer items flagged empty are skipped entirely, including the separator and the
				// previousUnderlined update.
				if (item.stageKind != StageKind.Option0 || !item.isEmpty)
				{
					if (y > bounds.Bottom)
					{
						if (!this.AdvanceColumn(ref column, margin, bounds.Width))
						{
							break;
						}
						y = top;
					}
					else if (this.UnderlineHeadings && previousUnderlined && !item.HasMultipleItems())
					{
						y -= margin / 2f;
						this.DrawSeparator(graphics, column, ref y);
						y += margin / 2f;
					}
					bool underlined = false;
					if (item.stageKind == StageKind.Option0)
					{
						if (item.IsActive())
						{
							// In multi-column mode an item that would cross the bottom is moved to
							// the next column as a whole rather than split, as long as it is not
							// already first in its column. Here the columns touch with no margin.
							if (y > top && this.NumColumn > 1)
							{
								float itemWidth;
								float itemHeight = this.MeasureItem(graphics, column, item, 1f, y, out itemWidth);
								if (itemHeight + y > bounds.Bottom)
								{
									column.X = column.Right;
									y = top;
									if (column.Right > bounds.Width)
									{
										break;
									}
								}
							}
							PixelLayerLegendItem pixelItem;
							if ((pixelItem = (item as PixelLayerLegendItem)) != null)
							{
								pixelItem.DrawLegend(graphics, column, ref y);
								underlined = false;
							}
							else
							{
								// PrepareSampleShape closes and rebuilds the hidden viewer, so it
								// has to run right before DrawLayerItem for the same item.
								TGIS_Shape shape = this.PrepareSampleShape(item, favorite);
								if (shape != null)
								{
									underlined = this.DrawLayerItem(item, graphics, column, shape, ref y);
								}
							}
						}
					}
					else if (item.stageKind == StageKind.Option2)
					{
						this.PaintCustomOverlay(graphics, bounds, ref column, top, ref y);
					}
					else if (item.stageKind == StageKind.Option1)
					{
						this.PaintCustomItem(graphics, bounds, ref column, top, ref y);
					}
					previousUnderlined = underlined;
				}
			}
		}

		/// <summary>
		/// Estimates the legend size in screen pixels by running MeasureItem over the visible items
		/// in one tall column. Separators are counted between multi-section and single-section
		/// items as in DrawLegendBody.
		/// </summary>
		protected Size MeasureLegend()
		{
			// The 8888-unit area is effectively unbounded, so measuring almost never stops early.
			RectangleF area = new RectangleF(0f, 0f, 8888f, 8888f);
			float maxWidth = 0f;
			Graphics graphics = Graphics.FromHwnd(base.Handle);
			float margin = 0.0625f * this.fontScale;
			// The height starts at 6, and a final margin is added after the loop. Custom items of
			// other stage kinds add no height here.
			float height = 6f;
			if (this.legendItems.Count == 0)
			{
				this.LoadLayers(null);
			}
			List<LayerLegendItem> items = this.GetVisibleItems();
			bool previousHasItems = false;
			for (int i = 0; i < items.Count; i++)
			{
				LayerLegendItem item = items[i];
				if (item.stageKind != StageKind.Option0 || !item.isEmpty)
				{
					if (height > area.Bottom)
					{
						break;
					}
					if (this.UnderlineHeadings && previousHasItems && !item.HasMultipleItems())
					{
						height = height + this.GetBorderWidth(graphics.DpiX, 1f) + margin / 2f;
					}
					bool hasItems = false;
					if (item.stageKind == StageKind.Option0)
					{
						hasItems = item.HasMultipleItems();
						float itemWidth;
						float itemHeight = this.MeasureItem(graphics, area, item, 1f, height, out itemWidth);
						height += itemHeight;
						if (itemWidth > maxWidth)
						{
							maxWidth = itemWidth;
						}
						if (height > area.Bottom)
						{
							break;
						}
					}
					previousHasItems = hasItems;
				}
			}
			height += margin;
			// The width gets 2.5 and the height 0.5 before truncating to int. Example: 120.3 x
			// 88.6 becomes 122 x 89.
			return new Size((int)(maxWidth + 2.5f), (int)(height + 0.5f));
		}

		/// <summary>
		/// Draws one vector layer item at y and advances y past it. A single section draws symbol
		/// plus name on one row. Several sections draw a heading (underlined when there is room)
		/// followed by one symbol row per section. Returns true only when that heading underline
		/// was drawn.
		/// </summary>
		private bool DrawLayerItem(LayerLegendItem item, Graphics graphics, RectangleF bounds, TGIS_Shape shape, ref float y)
		{
			Font font = this.ScaleFont(this.Font, graphics.DpiX, 1f);
			bool result = false;
			if (shape == null)
			{
				return false;
			}
			TGIS_LayerVector layer = (TGIS_LayerVector)shape.Layer;
			// Symbol height equals the font height and its width follows the baseSize ratio.
			// Spacing is 1/16 inch at the Graphics DPI, 6 px at 96.
			SizeF symbolSize = this.GetSymbolSize(font.Height);
			TGIS_ChartStyle chartStyle = TGIS_ChartStyle.Bar;
			float spacing = this.GetSymbolSpacing(graphics.DpiX);
			float left = bounds.Left + spacing;
			float textLeft = left + symbolSize.Width + spacing;
			float subLeft;
			// Sub-items are indented by half a symbol width when IndentSubitems is set, otherwise
			// they line up with the symbol column.
			if (this.IndentSubitems)
			{
				subLeft = left + symbolSize.Width / 2f + spacing;
			}
			else
			{
				subLeft = left;
			}
			LayerStyle style = null;
			// Polygon samples are rebuilt so their extent has the symbol's aspect ratio and the
			// rectangle fills the rendered bitmap.
			if (layer.DefaultShapeType == TGIS_ShapeType.Polygon)
			{
				TGIS_Extent extent = this.FitExtentToSymbol(shape.Extent, symbolSize);
				this.BuildSampleShape(layer, shape, extent);
			}
			// The type of the actual sample shape takes precedence over the item's stored
			// shapeType when looking up the layer style.
			TGIS_ShapeType shapeType = item.shapeType;
			if (shape is TGIS_ShapePoint)
			{
				shapeType = TGIS_ShapeType.Point;
			}
			else if (shape is TGIS_ShapeArc)
			{
				shapeType = TGIS_ShapeType.Arc;
			}
			else if (shape is TGIS_ShapePolygon)
			{
				shapeType = TGIS_ShapeType.Polygon;
			}
			TGIS_Extent visibleExtent = this.GIS.VisibleExtent;
			List<SectionEntry> sections = item.GetActiveItems();
			if (sections.Count == 0)
			{
				return false;
			}
			if (sections.Count > 1)
			{
				this.DrawWrappedText(graphics, bounds, item.GetDisplayName(), spacing, left + 2f, ref y, 0f, font);
				if (y > bounds.Bottom)
				{
					return false;
				}
				// Border width is stored in twips, so dividing by 1440 and multiplying by DPI
				// gives pixels.
				float borderWidth = this.Border.Width / 1440f * graphics.DpiX;
				// The underline is only drawn if the space left below can hold the line plus two
				// spacings.
				if (this.UnderlineHeadings && bounds.Bottom - y > borderWidth + spacing * 2f)
				{
					result = true;
					y -= spacing / 2f;
					this.DrawSeparator(graphics, bounds, ref y);
				}
			}
			else if (sections.Count == 1)
			{
				style = AppContext.MainForm.MapPanel.method_189(layer, shapeType);
			}
			((TGIS_Layer)layer).ParamsList.ClearAndSetDefaults();
			bool classified = style != null && style.IsClassified;
			List<string> chartLabels = null;
			List<TGIS_Color> chartColors = new List<TGIS_Color>();
			for (int i = 0; i < sections.Count; i++)
			{
				SectionEntry section = sections[i];
				// An expression-driven color gives a gradient swatch, unless the single-section
				// style is classified.
				bool gradient = !classified && section.HasExpressionColor();
				this.ApplySectionParams(layer, section);
				// The first section that yields chart entries supplies the labels, colors and
				// chart style for the whole item.
				if (chartLabels == null)
				{
					List<string> labels = this.GetChartLabels(section.GetParamsSection(), chartColors);
					if (labels.Count > 0)
					{
						chartLabels = labels;
						chartStyle = section.GetParamsSection().Chart.Style;
					}
				}
				if (gradient)
				{
					if (style == null)
					{
						style = new LayerStyle(string.Empty);
					}
					style.LoadFrom(section.GetParamsSection());
				}
				float x;
				if (gradient && this.LargeGradient)
				{
					if (sections.Count == 1)
					{
						x = left;
					}
					else
					{
						x = subLeft;
					}
				}
				else
				{
					RectangleF symbolRect;
					if (sections.Count == 1)
					{
						symbolRect = new RectangleF(new PointF(left, y), symbolSize);
						x = textLeft;
					}
					else
					{
						x = subLeft;
						symbolRect = new RectangleF(new PointF(x, y), symbolSize);
						x = x + symbolSize.Width + spacing;
					}
					if (gradient)
					{
						// Gradient swatches are shrunk by 1.5 px on each side horizontally and 1
						// px vertically inside the symbol cell.
						symbolRect.Inflate(-1.5f, -1f);
						this.DrawGradient(graphics, item.CreatePen(section.GetParamsSection()), style, symbolRect);
					}
					else
					{
						this.DrawLayerSymbol(layer, visibleExtent, symbolRect, graphics, symbolSize);
					}
				}
				float textBottom = 0f;
				// Labels are skipped when 9 px or less of width remains right of x, but the row
				// still takes its height.
				if (bounds.Right - spacing - x > 9f)
				{
					string label = this.GetItemLabel(sections.Count, section.GetCaption(), item, gradient, style);
					textBottom = y;
					this.DrawWrappedText(graphics, bounds, label, spacing, x, ref textBottom, symbolSize.Height, font);
				}
				// A row is as tall as the larger of the symbol plus spacing and the wrapped label,
				// so long labels push later rows down.
				y = y + symbolSize.Height + spacing;
				if (y < textBottom)
				{
					y = textBottom;
				}
				if (gradient && this.LargeGradient)
				{
					x = subLeft;
					this.DrawLargeGradient(graphics, item.CreatePen(section.GetParamsSection()), style, font, bounds, x, spacing, ref y);
				}
				if (y > bounds.Bottom)
				{
					break;
				}
			}
			// The chart key is drawn only if all its rows fit above the bottom, so it is never cut
			// off partway.
			if (chartLabels != null && y + (Math.Max(symbolSize.Height, (float)font.Height) + spacing) * chartLabels.Count < bounds.Bottom)
			{
				this.DrawChartLegend(graphics, chartLabels, chartColors, chartStyle, font, left, symbolSize, spacing, ref y);
			}
			return result;
		}

		internal SizeF GetSymbolSize(int height)
		{
			SizeF size = SizeF.Empty;
			size.Height = (float)height;
			size.Width = (float)this.baseSize.Width * size.Height / (float)this.baseSize.Height;
			return size;
		}

		private TGIS_Extent FitExtentToSymbol(TGIS_Extent extent, SizeF symbolSize)
		{
			// Keeps XMin and the height and sets the width to height x symbol width / symbol
			// height. Example: a 10-unit tall extent with a 36 x 20 symbol becomes 18 units wide.
			extent.XMax = extent.XMin + (double)symbolSize.Width * (extent.YMax - extent.YMin) / (double)symbolSize.Height;
			return extent;
		}

		/// <summary>
		/// With several sections the row shows the section caption. Otherwise it shows the item's
		/// display name, with the style's field title appended when a single section is drawn as a
		/// gradient.
		/// </summary>
		private string GetItemLabel(int sectionCount, string caption, LayerLegendItem item, bool gradient, LayerStyle style)
		{
			string result;
			if (sectionCount > 1)
			{
				result = caption;
			}
			else
			{
				result = item.GetDisplayName();
				if (sectionCount == 1 && gradient)
				{
					result += style.GetFieldTitle(item.GetName());
				}
			}
			return result;
		}

		/// <summary>
		/// One sixteenth of an inch at the given DPI, for example 6 px at 96 DPI.
		/// </summary>
		internal float GetSymbolSpacing(float dpi)
		{
			return 0.0625f * dpi;
		}

		/// <summary>
		/// Draws a line in the border color at half alpha, inset by 1.5 spacings from each side,
		/// then moves y below the line plus half a spacing.
		/// </summary>
		private void DrawSeparator(Graphics graphics, RectangleF bounds, ref float y)
		{
			System.Drawing.Pen pen = this.CreateBorderPen();
			pen.Color = Color.FromArgb(128, pen.Color);
			float dpiX = graphics.DpiX;
			float spacing = this.GetSymbolSpacing(dpiX);
			float inset = spacing + spacing / 2f;
			pen.Width = this.GetBorderWidth(dpiX, 1f);
			graphics.DrawLine(pen, bounds.X + inset, y, bounds.Right - inset, y);
			y = y + pen.Width + spacing / 2f;
		}

		/// <summary>
		/// Draws a small sample chart in the symbol column, then one color box and label per chart
		/// entry. Boxes are the symbol size reduced by 7 x 3 px, and each row advances by the
		/// larger of box and font height plus spacing.
		/// </summary>
		private void DrawChartLegend(Graphics graphics, List<string> labels, List<TGIS_Color> colors, TGIS_ChartStyle chartStyle, Font font, float left, SizeF symbolSize, float spacing, ref float y)
		{
			double[] values = this.CreateChartValues(chartStyle, labels.Count);
			int chartSize = (int)(symbolSize.Width - spacing);
			Point center = new Point((int)(left + symbolSize.Width / 2f), (int)y + chartSize / 2);
			ViewerExtensions.DrawChart(graphics, center, chartSize, chartStyle, values, colors.ToArray());
			float boxLeft = left + symbolSize.Width + spacing;
			symbolSize.Width -= 7f;
			symbolSize.Height -= 3f;
			// When the chart is taller than a box, the boxes start at the chart's vertical center
			// rather than at y.
			float boxTop = center.Y - symbolSize.Height / 2f;
			if (boxTop > y)
			{
				y = boxTop;
			}
			// BluePen and brush are shared TPrintObject statics. Their colors are overwritten here
			// and are not restored.
			TPrintObject.BluePen.Color = Color.Black;
			for (int i = 0; i < labels.Count; i++)
			{
				PointF[] points = this.CreateBoxPoints(boxLeft, y, symbolSize);
				TPrintObject.brush.Color = ConversionExtensions.ToDrawingColor(colors[i]);
				graphics.FillPolygon(TPrintObject.brush, points);
				graphics.DrawPolygon(TPrintObject.BluePen, points);
				TPrintObject.brush.Color = this.FontColor;
				graphics.DrawString(labels[i], font, TPrintObject.brush, boxLeft + symbolSize.Width + spacing, y + (symbolSize.Height - (float)font.Height) / 2f);
				y = y + Math.Max(symbolSize.Height, (float)font.Height) + spacing;
			}
		}

		private PointF[] CreateBoxPoints(float left, float top, SizeF size)
		{
			PointF[] array = new PointF[5];
			// The fifth point repeats the first to close the outline.
			array[0] = (array[4] = new PointF(left, top));
			array[1] = new PointF(left + size.Width, top);
			array[2] = new PointF(left + size.Width, top + size.Height);
			array[3] = new PointF(left, top + size.Height);
			return array;
		}

		/// <summary>
		/// Fills chart values from slot 2 onward for at most 6 entries, leaving slots 0 and 1 at
		/// zero. Pie charts get equal ones. Other styles get 1..count with the remaining slots set
		/// to double.MaxValue; for example 3 bars give [0,0,1,2,3,Max,Max,Max,Max,Max].
		/// </summary>
		private double[] CreateChartValues(TGIS_ChartStyle chartStyle, int count)
		{
			double[] values = new double[10];
			if (count > 6)
			{
				count = 6;
			}
			int i;
			if (chartStyle == TGIS_ChartStyle.Pie)
			{
				for (i = 0; i < count; i++)
				{
					values[i + 2] = 1.0;
				}
			}
			else
			{
				for (i = 0; i < count; i++)
				{
					values[i + 2] = (double)(i + 1);
				}
				i += 2;
				while (i < values.Length)
				{
					values[i] = double.MaxValue;
					i++;
				}
			}
			return values;
		}

		/// <summary>
		/// Splits the render chart string and the chart legend string on ':'. Each non-empty chart
		/// entry from index 2 on becomes a label, taken from the legend entry at the same index if
		/// non-empty. Its color is read from ColorsInternal at index minus 2, so "a:b:X:Y" yields X
		/// and Y with colors 0 and 1.
		/// </summary>
		private List<string> GetChartLabels(TGIS_ParamsSectionVector section, List<TGIS_Color> colors)
		{
			List<string> list = new List<string>();
			char[] separator = new char[]
			{
				':'
			};
			// colors is cleared even when no labels are found, so the caller's list always matches
			// the returned labels.
			colors.Clear();
			string[] chartValues = section?.Render.Chart?.Split(separator);
			string[] legendValues = section?.Chart.Legend?.Split(separator);
			if (chartValues != null)
			{
				for (int i = 2; i < chartValues.Length; i++)
				{
					if (!string.IsNullOrEmpty(chartValues[i]))
					{
						string item;
						if (legendValues != null && i < legendValues.Length && !string.IsNullOrEmpty(legendValues[i]))
						{
							item = legendValues[i];
						}
						else
						{
							item = chartValues[i];
						}
						list.Add(item);
						colors.Add(section.Chart.ColorsInternal[i - 2]);
					}
				}
			}
			return list;
		}

		private void DrawLayerSymbol(TGIS_LayerVector layer, TGIS_Extent extent, RectangleF target, Graphics graphics, SizeF symbolSize)
		{
			int width = (int)symbolSize.Width;
			int height = (int)symbolSize.Height;
			// Point markers are drawn in a square of the symbol height, centered horizontally in
			// the symbol cell.
			if (layer.DefaultShapeType == TGIS_ShapeType.MultiPoint || layer.DefaultShapeType == TGIS_ShapeType.Point)
			{
				width = height;
				target.X += (target.Width - target.Height) / 2f;
				target.Width = (float)width;
				try
				{
					// Marker size plus outline is in twips, converted to inches and scaled by
					// fontScale plus 4.5. If that exceeds the square, the bitmap grows and the
					// target is inflated evenly. Example: a square of 20 and a marker of 30 gives
					// a 30 x 30 bitmap with target inflated by 5.
					float markerSize = (float)layer.Params.Marker.Size;
					markerSize += (float)layer.Params.Marker.OutlineWidth;
					markerSize /= 1440f;
					markerSize = markerSize * this.fontScale + 4.5f;
					if (markerSize > (float)width)
					{
						width = (int)markerSize;
						markerSize = (float)(width - height) / 2f;
						height = width;
						target.Inflate(markerSize, markerSize);
					}
				}
				catch
				{
				}
			}
			RectangleF source = new RectangleF(0f, 0f, (float)width, (float)height);
			TGIS_Bitmap tgisBitmap = new TGIS_Bitmap(width, height);
			tgisBitmap.Transparent = true;
			// The viewer is sized to the bitmap and given fontScale as its PPI before PrintBmp
			// renders the sample layer over the requested extent.
			this.GIS.Size = new Size(width, height);
			this.GIS.CustomPPI = (int)this.fontScale;
			this.GIS.VisibleExtent = extent;
			this.GIS.PrintBmp(ref tgisBitmap);
			Bitmap bitmap = tgisBitmap.NativeBitmap as Bitmap;
			if (bitmap != null)
			{
				graphics.DrawImage(bitmap, target, source, GraphicsUnit.Pixel);
			}
			tgisBitmap.Dispose();
		}

		/// <summary>
		/// Draws a wide gradient bar under the item row, then five tick marks and the two range
		/// values underneath. y advances by two bar-heights plus spacings, which matches the extra
		/// two rows MeasureItem reserves.
		/// </summary>
		private void DrawLargeGradient(Graphics graphics, System.Drawing.Pen pen, LayerStyle style, Font font, RectangleF bounds, float left, float spacing, ref float y)
		{
			StringFormat stringFormat = new StringFormat(StringFormatFlags.LineLimit);
			stringFormat.Alignment = StringAlignment.Near;
			stringFormat.LineAlignment = StringAlignment.Near;
			RectangleF gradientRect = this.GetGradientBounds(left, y, bounds, font);
			float height = gradientRect.Height;
			this.DrawGradient(graphics, pen, style, gradientRect);
			y = y + (height + spacing);
			if (y > bounds.Bottom)
			{
				// If the bar already reaches the bottom, the ticks and labels are left out.
				return;
			}
			double first = style.GetMaxValue();
			double second = style.GetMinValue();
			if (second - first > 10.0)
			{
				first = Math.Round(first);
				second = Math.Round(second);
			}
			else if (second - first > 1.0)
			{
				first = Math.Round(first, 1);
				second = Math.Round(second, 1);
			}
			string firstText = first.ToString();
			string secondText = second.ToString();
			// Ticks hang just under the bar. The GetMaxValue text goes at the left end and the
			// GetMinValue text at the right end.
			this.DrawTickMarks(graphics, pen, gradientRect, y - spacing, spacing);
			this.DrawRangeLabels(graphics, font, bounds, firstText, secondText, left, y, spacing, gradientRect.Width);
			y = y + (height + spacing);
		}

		/// <summary>
		/// The left label starts at the bar's left edge unless both labels together are wider than
		/// the bar, and it never goes left of bounds.X. The right label ends near the bar's right
		/// edge, is pulled inside bounds, and never starts before the end of the left label.
		/// </summary>
		internal void DrawRangeLabels(Graphics graphics, Font font, RectangleF bounds, string lowText, string highText, float left, float top, float spacing, float width)
		{
			float padding = font.SizeInPoints / 2f;
			SolidBrush brush = new SolidBrush(this.FontColor);
			SizeF textSize = graphics.MeasureString(lowText + highText, font);
			float totalWidth = textSize.Width + spacing;
			textSize = graphics.MeasureString(lowText, font);
			float x;
			if (totalWidth > width)
			{
				if ((totalWidth - width) / 2f < textSize.Width / 2f)
				{
					x = left - (totalWidth - 2f) / width;
				}
				else
				{
					x = left - textSize.Width / 2f;
				}
				if (x < bounds.X)
				{
					x = bounds.X;
				}
			}
			else
			{
				x = left;
			}
			float lowRight = x + textSize.Width;
			graphics.DrawString(lowText, font, brush, x, top);
			textSize = graphics.MeasureString(highText, font);
			x = left + width - textSize.Width + padding;
			if (x + textSize.Width + spacing > bounds.Right)
			{
				x = bounds.Right - spacing - textSize.Width;
			}
			if (x < lowRight)
			{
				x = lowRight;
			}
			graphics.DrawString(highText, font, brush, x, top);
			brush.Dispose();
		}

		/// <summary>
		/// Five ticks of half-spacing length at 0, 1/4, 1/2, 3/4 and the full bar width.
		/// </summary>
		internal void DrawTickMarks(Graphics graphics, System.Drawing.Pen pen, RectangleF bounds, float top, float spacing)
		{
			float width = bounds.Width;
			float bottom = top + spacing / 2f;
			graphics.DrawLine(pen, bounds.X, top, bounds.X, bottom);
			float offset = width / 4f;
			graphics.DrawLine(pen, bounds.X + offset, top, bounds.X + offset, bottom);
			offset = width / 2f;
			graphics.DrawLine(pen, bounds.X + offset, top, bounds.X + offset, bottom);
			offset = width * 3f / 4f;
			graphics.DrawLine(pen, bounds.X + offset, top, bounds.X + offset, bottom);
			graphics.DrawLine(pen, bounds.X + width, top, bounds.X + width, bottom);
		}

		/// <summary>
		/// The bar is one font line tall and is inset from both sides by the distance between left
		/// and bounds.X, less half the point size. Example: 10 pt, bounds 0..200, left 10 gives
		/// width 175 starting at 12.5.
		/// </summary>
		internal RectangleF GetGradientBounds(float left, float top, RectangleF bounds, Font font)
		{
			float padding = font.SizeInPoints / 2f;
			float width = left - bounds.X;
			float height = font.Height;
			width = bounds.Width - width * 2f;
			width -= padding;
			padding /= 2f;
			return new RectangleF(left + padding, top, width, height);
		}

		private void DrawGradient(Graphics graphics, System.Drawing.Pen pen, LayerStyle style, RectangleF bounds)
		{
			LinearGradientBrush gradientBrush;
			Rectangle rect = new Rectangle((int)(bounds.X + 0.5f), (int)bounds.Y, (int)(bounds.Width + 0.5f), (int)(bounds.Height + 0.5f));
			// Zoned styles blend start to mid over the left half and mid to end over the right
			// half. Anti-aliasing is off while filling so the halves meet without a seam, and the
			// smoothing mode is restored in finally.
			if (style.IsZoned)
			{
				int halfWidth = rect.Width / 2;
				SmoothingMode smoothingMode = graphics.SmoothingMode;
				try
				{
					graphics.SmoothingMode = SmoothingMode.None;
					graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
					Rectangle halfRect = new Rectangle(rect.X, rect.Y, halfWidth, rect.Height);
					gradientBrush = new LinearGradientBrush(halfRect, style.StartColor, style.MidColor, LinearGradientMode.Horizontal);
					graphics.FillRectangle(gradientBrush, halfRect);
					halfRect.X += halfWidth;
					halfRect.Width = rect.Width - halfWidth;
					gradientBrush = new LinearGradientBrush(halfRect, style.MidColor, style.EndColor, LinearGradientMode.Horizontal);
					graphics.FillRectangle(gradientBrush, halfRect);
				}
				finally
				{
					graphics.SmoothingMode = smoothingMode;
					graphics.PixelOffsetMode = PixelOffsetMode.Default;
				}
			}
			else
			{
				gradientBrush = new LinearGradientBrush(rect, style.StartColor, style.EndColor, LinearGradientMode.Horizontal);
				graphics.FillRectangle(gradientBrush, rect);
			}
			// The outline uses the item's pen around the pixel-rounded rectangle.
			graphics.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
		}

		/// <summary>
		/// Copies the section's parameters onto the cloned sample layer. Label field, label value
		/// and query are cleared so the single sample shape renders without labels and without a
		/// filter.
		/// </summary>
		private void ApplySectionParams(TGIS_LayerVector layer, SectionEntry section)
		{
			layer.Params.Assign(section.GetParamsSection());
			layer.Params.Labels.Field = null;
			layer.Params.Labels.Value = null;
			layer.Params.Query = null;
			ViewerExtensions.InvalidateMapSafe(this.GIS);
		}

		/// <summary>
		/// Draws text at left, wrapping within the width up to bounds.Right minus spacing,
		/// vertically centered in a box at least minHeight tall. It then advances y by that box
		/// height plus spacing. The box is inflated by 1 px so the glyph edges are not clipped.
		/// </summary>
		internal void DrawWrappedText(Graphics graphics, RectangleF bounds, string text, float spacing, float left, ref float y, float minHeight, Font font)
		{
			StringFormat stringFormat = new StringFormat(StringFormatFlags.LineLimit);
			stringFormat.Alignment = StringAlignment.Near;
			stringFormat.LineAlignment = StringAlignment.Center;
			SolidBrush brush = new SolidBrush(this.FontColor);
			SizeF textSize = new SizeF(bounds.Right - left - spacing, bounds.Height);
			int charactersFitted;
			int linesFilled;
			textSize = graphics.MeasureString(text, font, textSize, stringFormat, out charactersFitted, out linesFilled);
			RectangleF layoutRectangle;
			if (textSize.Height > minHeight)
			{
				layoutRectangle = new RectangleF(left, y, textSize.Width, textSize.Height);
				minHeight = textSize.Height;
			}
			else
			{
				layoutRectangle = new RectangleF(left, y, textSize.Width, minHeight);
			}
			layoutRectangle.Inflate(1f, 1f);
			graphics.DrawString(text, font, brush, layoutRectangle, stringFormat);
			y = y + (minHeight + spacing);
		}

		/// <summary>
		/// Variant of DrawWrappedText that measures and draws with TextRenderer (GDI) instead of
		/// GDI+. Empty text draws nothing and leaves y unchanged.
		/// </summary>
		protected void DrawTextGdi(Graphics graphics, RectangleF bounds, string text, float spacing, float left, ref float y, float minHeight, Font font)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			Size proposedSize = Size.Round(new SizeF(bounds.Right - left - spacing, bounds.Height));
			TextFormatFlags textFormatFlags = TextFormatFlags.VerticalCenter;
			proposedSize = TextRenderer.MeasureText(graphics, text, font, proposedSize, TextFormatFlags.VerticalCenter);
			Rectangle textBounds;
			if (proposedSize.Height > minHeight)
			{
				textBounds = Rectangle.Round(new RectangleF(left, y, (float)proposedSize.Width, (float)proposedSize.Height));
				minHeight = (float)proposedSize.Height;
			}
			else
			{
				textBounds = Rectangle.Round(new RectangleF(left, y, (float)proposedSize.Width, minHeight));
			}
			TextRenderer.DrawText(graphics, text, font, textBounds, this.FontColor, textFormatFlags);
			y = y + (minHeight + spacing);
		}

		private TGIS_Shape PrepareSampleShape(LayerLegendItem item, MapFavorite favorite)
		{
			// Closing first drops the previous item's sample layer from the hidden viewer,
			// including on the early returns below.
			this.GIS.Close();
			if (item == null)
			{
				return null;
			}
			TGIS_LayerVector layer = item.FindViewerLayer();
			if (layer == null)
			{
				// A missing layer or one without shapes is flagged empty, and DrawLegendBody skips
				// it from then on.
				item.isEmpty = true;
				return null;
			}
			TGIS_Shape shape = layer.FindFirst();
			if (shape == null)
			{
				item.isEmpty = true;
				return null;
			}
			shape = shape.MakeEditable();
			// The extent is taken from the first real shape so the sample uses map units of the
			// right scale. The shape itself is then rebuilt in a new empty layer inside GIS.
			TGIS_Extent extent = this.GetSampleExtent(shape);
			layer = this.CloneLayer(layer);
			shape = this.CreateSampleShape(layer, extent);
			if (favorite != null)
			{
				favorite.ResolveLayers(this.GIS);
			}
			return shape;
		}

		/// <summary>
		/// Widens a zero-width or zero-height extent by 1% of the source viewer's visible size on
		/// each side, or by 1 if that is zero too. Then the height is set to 3/5 of the width.
		/// Example: a point at x=50 with a 200-wide view gives 48..52 and a height of 2.4.
		/// </summary>
		private TGIS_Extent GetSampleExtent(TGIS_Shape shape)
		{
			TGIS_Extent extent = shape.Extent;
			IGIS_Viewer viewer = shape.Layer.Viewer.Ref;
			if (extent.XMax == extent.XMin)
			{
				double dx = (viewer.VisibleExtent.XMax - viewer.VisibleExtent.XMin) / 100.0;
				if (dx == 0.0)
				{
					dx = 1.0;
				}
				extent.XMax += dx;
				extent.XMin -= dx;
			}
			if (extent.YMax == extent.YMin)
			{
				double dy = (viewer.VisibleExtent.YMax - viewer.VisibleExtent.YMin) / 100.0;
				if (dy == 0.0)
				{
					dy = 1.0;
				}
				extent.YMax += dy;
				extent.YMin -= dy;
			}
			double width = extent.XMax - extent.XMin;
			double height = width * 3.0 / 5.0;
			extent.XMax = extent.XMin + width;
			extent.YMax = extent.YMin + height;
			return extent;
		}

		/// <summary>
		/// Creates an empty vector layer with the source's type, dimension, transparency, name and
		/// coordinate system and adds it to GIS. The instance held by GIS is fetched back by name.
		/// </summary>
		private TGIS_LayerVector CloneLayer(TGIS_LayerVector source)
		{
			TGIS_LayerVector newLayer = new TGIS_LayerVector();
			newLayer.DefaultShapeType = source.DefaultShapeType;
			newLayer.DefaultDimension = source.DefaultDimension;
			newLayer.Transparency = source.Transparency;
			newLayer.Name = source.Name;
			newLayer.CS = source.CS;
			this.GIS.CS = source.CS;
			this.GIS.Add(newLayer);
			TGIS_LayerVector layer = (TGIS_LayerVector)this.GIS.Get(newLayer.Name);
			layer.DefaultShapeType = source.DefaultShapeType;
			// With shape params ignored, the layer params set by ApplySectionParams decide how the
			// sample is drawn.
			layer.IgnoreShapeParams = true;
			return layer;
		}

		private TGIS_Shape CreateSampleShape(TGIS_LayerVector layer, TGIS_Extent extent)
		{
			// If the layer cannot create its default type, the type bits are tried in the order
			// Point, Polygon, Arc.
			TGIS_Shape shape = layer.CreateShape(layer.DefaultShapeType);
			if (shape == null)
			{
				if ((layer.DefaultShapeType & TGIS_ShapeType.Point) == TGIS_ShapeType.Point)
				{
					shape = layer.CreateShape(TGIS_ShapeType.Point);
				}
				else if ((layer.DefaultShapeType & TGIS_ShapeType.Polygon) == TGIS_ShapeType.Polygon)
				{
					shape = layer.CreateShape(TGIS_ShapeType.Polygon);
				}
				else if ((layer.DefaultShapeType & TGIS_ShapeType.Arc) == TGIS_ShapeType.Arc)
				{
					shape = layer.CreateShape(TGIS_ShapeType.Arc);
				}
			}
			if (shape == null)
			{
				return null;
			}
			return this.BuildSampleShape(layer, shape, extent);
		}

		/// <summary>
		/// Replaces the shape's geometry with one part that fills the extent: a center point, a
		/// diagonal or horizontal mid-line for arcs (depending on SlantedLine), or a rectangle for
		/// polygons. It then frames GIS on the extent. Other shape types return null.
		/// </summary>
		private TGIS_Shape BuildSampleShape(TGIS_LayerVector layer, TGIS_Shape shape, TGIS_Extent extent)
		{
			shape.Reset();
			shape.Lock(TGIS_Lock.Extent);
			shape.AddPart();
			TGIS_Point point;
			switch (shape.ShapeType)
			{
			case TGIS_ShapeType.Point:
			case TGIS_ShapeType.MultiPoint:
				point = TGIS_Utils.GisCenterPoint(extent);
				shape.AddPoint(point);
				break;
			case TGIS_ShapeType.Arc:
				if (this.slantedLine)
				{
					point = new TGIS_Point(extent.XMin, extent.YMin);
					shape.AddPoint(point);
					point = new TGIS_Point(extent.XMax, extent.YMax);
					shape.AddPoint(point);
				}
				else
				{
					point = new TGIS_Point(extent.XMin, (extent.YMin + extent.YMax) / 2.0);
					shape.AddPoint(point);
					point.X = extent.XMax;
					shape.AddPoint(point);
				}
				break;
			case TGIS_ShapeType.Polygon:
				point = new TGIS_Point(extent.XMin, extent.YMin);
				shape.AddPoint(point);
				point = new TGIS_Point(extent.XMin, extent.YMax);
				shape.AddPoint(point);
				point = new TGIS_Point(extent.XMax, extent.YMax);
				shape.AddPoint(point);
				point = new TGIS_Point(extent.XMax, extent.YMin);
				shape.AddPoint(point);
				break;
			default:
				return null;
			}
			shape.Unlock();
			((TGIS_Layer)layer).RecalcExtent();
			this.GIS.RecalcExtent();
			// The view is padded by 5% of the width on each side, and vertically by at least as
			// much. Example: 0..20 x 0..12 gives dx=1, dy raised from 0.6 to 1, view -1..21 x
			// -1..13.
			double dx = (extent.XMax - extent.XMin) / 20.0;
			extent.XMin -= dx;
			extent.XMax += dx;
			double dy = (extent.YMax - extent.YMin) / 20.0;
			if (dy < dx)
			{
				dy = dx;
			}
			extent.YMin -= dy;
			extent.YMax += dy;
			this.GIS.VisibleExtent = extent;
			this.GIS.InvalidateWholeMap();
			return shape;
		}

		/// <summary>
		/// Returns the height DrawLayerItem would use for the item at the given scale, and gives
		/// the needed width through the out parameter. Pixel items are handed to MeasurePixelItem.
		/// Items with no active sections, or whose main-viewer layer is empty, measure as 0.
		/// </summary>
		private float MeasureItem(Graphics graphics, RectangleF bounds, LayerLegendItem item, float scale, float y, out float width)
		{
			PixelLayerLegendItem pixelItem = item as PixelLayerLegendItem;
			if (pixelItem != null)
			{
				return this.MeasurePixelItem(graphics, bounds, pixelItem, scale, y, out width);
			}
			float height = 0f;
			StringFormat stringFormat = new StringFormat(StringFormatFlags.LineLimit);
			stringFormat.Alignment = StringAlignment.Near;
			stringFormat.LineAlignment = StringAlignment.Center;
			width = 0f;
			List<SectionEntry> sections = item.GetActiveItems();
			if (sections.Count == 0)
			{
				return 0f;
			}
			if (VectorLayerExtensions.IsEmptyLayer((TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(item.GetName())))
			{
				return 0f;
			}
			Font font = this.ScaleFont(this.Font, graphics.DpiX, scale);
			float lineHeight = (float)font.Height;
			float symbolWidth = (float)this.baseSize.Width * lineHeight / (float)this.baseSize.Height;
			float spacing = 0.0625f * graphics.DpiX * scale;
			float left = bounds.Left + spacing;
			float textLeft = left + symbolWidth + spacing;
			float subLeft = left + symbolWidth / 2f + spacing;
			float maxTextWidth = 0f;
			LayerStyle style = null;
			SizeF textSize;
			string text;
			int charactersFitted;
			int linesFilled;
			if (sections.Count > 1)
			{
				if (!string.IsNullOrEmpty(item.GetCaption()))
				{
					text = item.GetCaption();
				}
				else
				{
					text = item.GetName();
				}
				// The heading is measured against the control's Width rather than the bounds
				// passed in.
				textSize = new SizeF((float)this.Width - left - spacing, bounds.Height);
				textSize = graphics.MeasureString(text, font, textSize, stringFormat, out charactersFitted, out linesFilled);
				height += textSize.Height + spacing;
				y += textSize.Height + spacing;
				if (this.UnderlineHeadings)
				{
					y += this.GetBorderWidth(graphics.DpiX, 1f);
					height += this.GetBorderWidth(graphics.DpiX, 1f);
				}
			}
			else if (sections.Count == 1)
			{
				style = AppContext.MainForm.MapPanel.method_189(item.FindViewerLayer(), item.shapeType);
			}
			bool classified = style != null && style.IsClassified;
			List<string> chartLabels = null;
			List<TGIS_Color> chartColors = new List<TGIS_Color>();
			for (int i = 0; i < sections.Count; i++)
			{
				SectionEntry section = sections[i];
				bool gradient = !classified && section.HasExpressionColor();
				if (gradient)
				{
					if (style == null)
					{
						style = new LayerStyle(string.Empty);
					}
					style.LoadFrom(section.GetParamsSection());
				}
				if (chartLabels == null)
				{
					List<string> labels = this.GetChartLabels(section.GetParamsSection(), chartColors);
					if (labels.Count > 0)
					{
						chartLabels = labels;
					}
				}
				text = this.GetItemLabel(sections.Count, section.GetCaption(), item, gradient, style);
				// In a multi-section item, sections with an empty label add no height.
				if (sections.Count <= 1 || !string.IsNullOrEmpty(text))
				{
					float x;
					if (gradient && this.LargeGradient)
					{
						if (sections.Count == 1)
						{
							x = left;
						}
						else
						{
							x = subLeft;
						}
					}
					else if (sections.Count == 1)
					{
						x = textLeft;
					}
					else
					{
						x = subLeft;
						x = x + symbolWidth + spacing;
					}
					float textBottom = 0f;
					// As in drawing, text is only measured when more than 9 px of width remains.
					if (bounds.Right - spacing - x > 9f)
					{
						textSize = new SizeF(bounds.Width - x - spacing, bounds.Height);
						textSize = graphics.MeasureString(text, font, textSize, stringFormat, out charactersFitted, out linesFilled);
						textBottom = y + textSize.Height + spacing;
						if (textSize.Width > maxTextWidth)
						{
							maxTextWidth = textSize.Width;
						}
					}
					y = y + lineHeight + spacing;
					height = height + lineHeight + spacing;
					if (y < textBottom)
					{
						height += textBottom - y;
					}
					if (gradient && this.LargeGradient)
					{
						height += (lineHeight + spacing) * 2f;
					}
				}
			}
			if (sections.Count == 1)
			{
				width = textLeft + maxTextWidth + 9f;
			}
			else
			{
				// The multi-section width always includes the half-symbol indent, whether or not
				// IndentSubitems is set. The 9 px matches the drawing threshold.
				width = subLeft + symbolWidth + spacing + maxTextWidth + 9f;
			}
			if (chartLabels != null)
			{
				height += (Math.Max(lineHeight, (float)font.Height) + spacing) * chartLabels.Count;
				float chartWidth = this.MeasureMaxTextWidth(chartLabels, graphics, font);
				// The chart key needs room for the chart and the box (about two symbol widths)
				// plus the widest label.
				chartWidth = left + (symbolWidth + spacing) * 2f + chartWidth + spacing;
				if (chartWidth > width)
				{
					width = chartWidth;
				}
			}
			return height;
		}

		/// <summary>
		/// A pixel item is measured as its display name on one symbol row, plus two extra rows when
		/// LargeGradient is set. A missing name measures as 0.
		/// </summary>
		private float MeasurePixelItem(Graphics graphics, RectangleF bounds, PixelLayerLegendItem item, float scale, float y, out float width)
		{
			float height = 0f;
			StringFormat stringFormat = new StringFormat(StringFormatFlags.LineLimit);
			stringFormat.Alignment = StringAlignment.Near;
			stringFormat.LineAlignment = StringAlignment.Center;
			width = 0f;
			Font font = this.ScaleFont(this.Font, graphics.DpiX, scale);
			float lineHeight = (float)font.Height;
			float symbolWidth = (float)this.baseSize.Width * lineHeight / (float)this.baseSize.Height;
			float spacing = 0.0625f * graphics.DpiX * scale;
			float left = bounds.Left + spacing;
			float textLeft = left + symbolWidth + spacing;
			float maxTextWidth = 0f;
			string text = item.GetDisplayName();
			if (string.IsNullOrEmpty(text))
			{
				return 0f;
			}
			float x;
			if (this.LargeGradient)
			{
				x = left;
			}
			else
			{
				x = textLeft;
			}
			float textBottom = 0f;
			if (bounds.Right - spacing - x > 9f)
			{
				SizeF textSize = new SizeF(bounds.Width - x - spacing, bounds.Height);
				int charactersFitted;
				int linesFilled;
				textSize = graphics.MeasureString(text, font, textSize, stringFormat, out charactersFitted, out linesFilled);
				textBottom = y + textSize.Height + spacing;
				if (textSize.Width > maxTextWidth)
				{
					maxTextWidth = textSize.Width;
				}
			}
			y = y + lineHeight + spacing;
			height = height + lineHeight + spacing;
			if (y < textBottom)
			{
				height += textBottom - y;
			}
			if (this.LargeGradient)
			{
				height += (lineHeight + spacing) * 2f;
			}
			width = textLeft + maxTextWidth + 9f;
			return height;
		}

		private float MeasureMaxTextWidth(List<string> texts, Graphics graphics, Font font)
		{
			float result = 0f;
			for (int i = 0; i < texts.Count; i++)
			{
				float width = graphics.MeasureString(texts[i], font).Width;
				if (width > result)
				{
					result = width;
				}
			}
			return result;
		}

		/// <summary>
		/// Moves the column right by its own width plus spacing and reports whether the new column
		/// still fits within maxWidth. In single-column mode it returns false so drawing stops.
		/// </summary>
		protected bool AdvanceColumn(ref RectangleF column, float spacing, float maxWidth)
		{
			if (this.NumColumn > 1)
			{
				column.X = column.Right + spacing;
				return column.Right <= maxWidth;
			}
			return false;
		}

		/// <summary>
		/// Converts the font's point size to pixels at the given DPI and scale. Example: 9 pt at 96
		/// DPI gives 12 px, at 300 DPI 37.5 px. Each call returns a new Font.
		/// </summary>
		protected Font ScaleFont(Font font, float dpi, float scale)
		{
			float size = font.SizeInPoints / 72f;
			size *= dpi;
			size *= scale;
			return new Font(font.Name, size, font.Style, GraphicsUnit.Pixel);
		}

		public Font GetScaledFont(float dpi, float scale)
		{
			return this.ScaleFont(this.Font, dpi, scale);
		}

		/// <summary>
		/// Appends an item for every vector layer, and every pixel layer whose zones load, in the
		/// main viewer. Layers with TagInternal 1 and names already in existingLayers are skipped.
		/// The viewer list is walked from last to first, so items are added in reverse of its
		/// order.
		/// </summary>
		protected virtual void LoadLayers(Dictionary<string, int> existingLayers)
		{
			FormMain mainForm = AppContext.MainForm;
			if (mainForm.tgis_ViewerWnd_0 != null)
			{
				for (int i = mainForm.tgis_ViewerWnd_0.Items.Count - 1; i >= 0; i--)
				{
					TGIS_Layer layer = mainForm.tgis_ViewerWnd_0.Items.get_Items(i) as TGIS_Layer;
					if (layer != null && layer.TagInternal != 1 && (existingLayers == null || !existingLayers.ContainsKey(layer.Name)))
					{
						TGIS_LayerVector vectorLayer = layer as TGIS_LayerVector;
						if (vectorLayer != null)
						{
							LayerLegendItem item = new LayerLegendItem(vectorLayer, StageKind.Option0);
							this.AddItem(item);
						}
						else
						{
							TGIS_LayerPixel pixelLayer = layer as TGIS_LayerPixel;
							if (pixelLayer != null)
							{
								PixelLayerLegendItem pixelItem = new PixelLayerLegendItem(pixelLayer, StageKind.Option0);
								if (pixelItem.LoadZones())
								{
									this.AddItem(pixelItem);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets the item's back-reference so it can reach this legend.
		/// </summary>
		internal LayerLegendItem AddItem(LayerLegendItem item)
		{
			this.legendItems.Add(item);
			item.SetBaseLegend(this);
			return item;
		}

		/// <summary>
		/// Writes a Layers element with one Layer element per Option0 item. Section children are
		/// written only when an item has more than one sub-item. Nothing is written for an empty
		/// list.
		/// </summary>
		protected void WriteLayers(XmlWriter writer)
		{
			if (this.legendItems.Count > 0)
			{
				writer.WriteStartElement("Layers");
				for (int i = 0; i < this.legendItems.Count; i++)
				{
					LayerLegendItem item = this.legendItems[i];
					if (item.stageKind == StageKind.Option0)
					{
						BaseLegend.WriteLayer(writer, item);
						if (item.subItems != null && item.subItems.Count > 1)
						{
							for (int j = 0; j < item.subItems.Count; j++)
							{
								BaseLegend.WriteSection(writer, item.subItems[j]);
							}
						}
						// Closes the Layer element that WriteLayer leaves open.
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
			}
		}

		internal static void WriteSection(XmlWriter writer, SectionEntry section)
		{
			if (section == null)
			{
				return;
			}
			writer.WriteStartElement("Section");
			// The name attribute of a section carries its legend text.
			writer.WriteAttributeString(attr_name, section.GetLegend());
			writer.WriteAttributeString(BaseLegend.CaptionAttribute, section.GetCaption());
			writer.WriteAttributeString(BaseLegend.VisibleAttribute, section.visible.ToString());
			writer.WriteEndElement();
		}

		/// <summary>
		/// Opens a Layer element and writes its attributes but leaves it open, so the caller can
		/// add Section children and must close it.
		/// </summary>
		internal static void WriteLayer(XmlWriter writer, LayerLegendItem item)
		{
			if (item == null)
			{
				return;
			}
			writer.WriteStartElement("Layer");
			writer.WriteAttributeString(attr_name, item.GetName());
			writer.WriteAttributeString(BaseLegend.CaptionAttribute, item.GetCaption());
			writer.WriteAttributeString(BaseLegend.VisibleAttribute, item.isVisible.ToString());
		}

		/// <summary>
		/// Builds an item from a Layer element's attributes and adds it only if both name and
		/// caption are non-empty. When the name matches a pixel layer in the main viewer, a pixel
		/// item replaces the one being built, so any caption read before the name is lost. Returns
		/// null when nothing is added.
		/// </summary>
		protected LayerLegendItem ReadLayer(XmlReader reader)
		{
			LayerLegendItem result = null;
			LayerLegendItem item = new LayerLegendItem(null, StageKind.Option0);
			bool visible = true;
			bool hasVisible = false;
			if (reader.HasAttributes)
			{
				while (reader.MoveToNextAttribute())
				{
					if (reader.Name == attr_name)
					{
						TGIS_LayerPixel pixelLayer = AppContext.MainForm.tgis_ViewerWnd_0.Get(reader.Value) as TGIS_LayerPixel;
						if (pixelLayer != null)
						{
							item = new PixelLayerLegendItem(pixelLayer, StageKind.Option0);
						}
						else
						{
							item.SetName(reader.Value);
						}
					}
					else if (reader.Name == BaseLegend.CaptionAttribute)
					{
						item.SetCaptionText(reader.Value);
					}
					else if (reader.Name == BaseLegend.VisibleAttribute)
					{
						visible = AppHelpers.ToBoolOrFalse(reader.Value);
						hasVisible = true;
					}
				}
				if (!string.IsNullOrEmpty(item.GetName()) && !string.IsNullOrEmpty(item.GetCaption()))
				{
					result = this.AddItem(item);
					// Visibility is applied and remembered only when the attribute was present, so
					// a later ReloadLayers keeps it.
					if (hasVisible)
					{
						this.SetItemVisibility(result, visible);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Reads a Section element into a sub-item of the given item, keeping it only if both name
		/// and caption are non-empty. Visible defaults to true when absent. With no item, the
		/// reader is advanced past the element instead.
		/// </summary>
		protected void ReadLayerAttributes(LayerLegendItem item, XmlReader reader)
		{
			if (item == null)
			{
				reader.Read();
				return;
			}
			if (reader.HasAttributes)
			{
				string name = null;
				string caption = null;
				bool visible = true;
				while (reader.MoveToNextAttribute())
				{
					if (reader.Name == attr_name)
					{
						name = reader.Value;
					}
					else if (reader.Name == BaseLegend.CaptionAttribute)
					{
						caption = reader.Value;
					}
					else if (reader.Name == BaseLegend.VisibleAttribute)
					{
						visible = AppHelpers.ToBoolOrFalse(reader.Value);
					}
				}
				if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(caption))
				{
					item.AddItem(name, caption, visible);
				}
			}
		}

		private delegate void RefreshDelegate();
	}
}
