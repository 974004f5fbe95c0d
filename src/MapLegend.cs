/*
 * Legend bound by name to a map object on the same page, with two extra entry kinds taken from the
 * page: icon items and numbered sequence markers. Setting MapName looks up that map, reloads its
 * layers and refreshes; RefreshLegend renders the legend into a cached bitmap at the object's DPI,
 * which RenderObject stretches into the current bounds, while DrawBody renders a fresh bitmap on
 * each call. RenderBitmap sets fontScale, which the icon and sequence painters read while the
 * legend body is drawn. LoadLayers keeps a single item of each extra kind whose visibility follows
 * IncludeSequence or IncludeIcon, and WriteXml and ReadXml round-trip the settings under a Legend
 * element.
 */
using PCSWMM.Enums;
using PCSWMM.Print;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;

internal partial class MapLegend : BaseLegend
{
	/// <summary>
	/// Only the owning page is stored here; other state starts at field defaults until set or read
	/// from XML.
	/// </summary>
	public MapLegend(PrintPage page)
	{
		this.TopPage = page;
	}

	public override string GetObjectName()
	{
		return string.Format("{0}: {1}", PCSWMM.Print.TPrintObject.Categories[7], this.Name);
	}

	/// <summary>
	/// With copyProperties false the clone is a blank legend on the new page. MapName is assigned
	/// last through its setter, so the clone looks up a map with that name on the new page and
	/// loads its layers.
	/// </summary>
	public override PCSWMM.Print.TPrintObject CloneFor(PrintPage page, bool copyProperties)
	{
		MapLegend clone = new MapLegend(page);
		if (copyProperties)
		{
			clone.CopyFrom(this);
			clone.includeSequence = this.includeSequence;
			clone.includeIcon = this.includeIcon;
			clone.Title.CopyFrom(this.Title);
			clone.Font = this.Font;
			clone.FontColor = this.FontColor;
			clone.MapName = this.MapName;
		}
		return clone;
	}

	protected override void OnRealSizeChanged(EventArgs e)
	{
		base.OnRealSizeChanged(e);
		// While the left mouse button is held, as during a drag-resize, the costly re-render is
		// skipped and only the drag flag is set; RefreshLegend clears it when it next runs.
		if (Control.MouseButtons == MouseButtons.Left)
		{
			this.isDragging = true;
			return;
		}
		this.RequestRefresh();
	}

	[EditorBrowsable(EditorBrowsableState.Always)]
	[PropertyFilter(true)]
	[TypeConverter(typeof(MapNameConverter))]
	[Browsable(false)]
	[PrintDisplayName(7, 10)]
	[PrintPropertyDescription(7, 10)]
	[PrintCategory(7)]
	public string MapName
	{
		get
		{
			return this.mapName;
		}
		set
		{
			// The setter reloads layers from the named map and refreshes; the page image is not
			// invalidated while a template is loading.
			this.mapName = value;
			this.LoadMapLayers();
			this.RequestRefresh();
			if (this.Canvas != null && !this.IsLoadingTemplate)
			{
				this.Canvas.InvalidatePageImage();
			}
		}
	}

	[PrintCategory(7)]
	[PropertyFilter(true)]
	public override TFrameStyle FrameStyle
	{
		get
		{
			return base.FrameStyle;
		}
		set
		{
			base.FrameStyle = value;
		}
	}

	public bool IncludeSequence
	{
		get
		{
			return this.includeSequence;
		}
		set
		{
			this.includeSequence = value;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (this.cachedBitmap != null)
		{
			this.cachedBitmap.Dispose();
		}
		this.cachedBitmap = null;
		base.Dispose(disposing);
	}

	public bool IncludeIcon
	{
		get
		{
			return this.includeIcon;
		}
		set
		{
			this.includeIcon = value;
		}
	}

	[PrintDisplayName(7, 3)]
	[PropertyFilter(true)]
	[PrintCategory(7)]
	[PrintPropertyDescription(7, 3)]
	public override bool IsTransparent
	{
		get
		{
			return base.IsTransparent;
		}
		set
		{
			base.IsTransparent = value;
		}
	}

	[PropertyFilter(false)]
	public override TShape ShapeType
	{
		get
		{
			return base.ShapeType;
		}
		set
		{
			base.ShapeType = value;
		}
	}

	[PropertyFilter(false)]
	public override ItemPosition SequenceLink
	{
		get
		{
			return base.SequenceLink;
		}
		set
		{
			base.SequenceLink = value;
		}
	}

	/// <summary>
	/// True from a resize made with the left button held until the next RefreshLegend.
	/// </summary>
	public bool IsDragging
	{
		get
		{
			return this.isDragging;
		}
	}

	/// <summary>
	/// Returning false, by the ShouldSerialize convention, keeps IncludeSequence and MapName from
	/// being treated as changed for designer serialization.
	/// </summary>
	public bool ShouldSerializeIncludeSequence()
	{
		return false;
	}

	public bool ShouldSerializeMapName()
	{
		return false;
	}

	/// <summary>
	/// Does nothing when no map of this name is on the page; otherwise ensures the map's saved
	/// state is loaded before ReloadLayers reads its layers.
	/// </summary>
	private void LoadMapLayers()
	{
		PrintableMap map = this.CreateStyle();
		if (map == null)
		{
			return;
		}
		map.EnsureSavedMapLoaded();
		this.ReloadLayers();
	}

	/// <summary>
	/// Rebuilds the cached bitmap at the object's DPI, disposing the previous one first. If the
	/// bounds have no area, RenderBitmap returns null and no cache remains, so RenderObject then
	/// draws only the base content.
	/// </summary>
	protected override void RefreshLegend()
	{
		if (this.IsLoadingTemplate)
		{
			return;
		}
		this.isDragging = false;
		if (this.TopPage == null)
		{
			return;
		}
		if (this.cachedBitmap != null)
		{
			this.cachedBitmap.Dispose();
			this.cachedBitmap = null;
		}
		DpiScale scale = new DpiScale((float)this.DPI, (float)this.DPI);
		RectangleF bounds = this.GetBoundsFor(scale);
		this.cachedBitmap = this.RenderBitmap(bounds, scale);
	}

	/// <summary>
	/// The resolution used for fonts is the horizontal DPI, lowered to the bound map's computed
	/// scale when that map auto-scales and the scale is smaller; e.g. DPI 300 with map scale 150
	/// gives 150. The caller owns and disposes the returned bitmap.
	/// </summary>
	internal Bitmap RenderBitmap(RectangleF bounds, DpiScale scale)
	{
		this.fontScale = scale.DpiX();
		PrintableMap map = this.CreateStyle();
		if (map != null && map.AutoScale)
		{
			float mapScale = map.ComputeScale(scale);
			if (mapScale < this.fontScale)
			{
				this.fontScale = mapScale;
			}
		}
		Rectangle rectangle = ConversionExtensions.ToRectangle(bounds);
		if (rectangle.Width <= 0 || rectangle.Height <= 0)
		{
			return null;
		}
		Bitmap image = new Bitmap(rectangle.Width, rectangle.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
		image.SetResolution(this.fontScale, this.fontScale);
		Graphics graphics = Graphics.FromImage(image);
		// The bitmap covers only the legend, so drawing restarts at its top-left corner.
		bounds = new RectangleF(0f, 0f, bounds.Width, bounds.Height);
		this.DrawLegendBody(graphics, bounds);
		graphics.Dispose();
		return image;
	}

	/// <summary>
	/// The cached bitmap is stretched to the current bounds, so between refreshes, such as during a
	/// drag, the last rendering is shown at the new size.
	/// </summary>
	public override void RenderObject(Graphics graphics, DpiScale scale)
	{
		base.RenderObject(graphics, scale);
		if (this.cachedBitmap != null)
		{
			RectangleF bounds = this.GetBoundsFor(scale);
			RectangleF srcRect = new RectangleF(0f, 0f, (float)this.cachedBitmap.Width, (float)this.cachedBitmap.Height);
			graphics.DrawImage(this.cachedBitmap, bounds, srcRect, GraphicsUnit.Pixel);
		}
	}

	/// <summary>
	/// Renders and disposes a fresh bitmap on each call without touching the cache.
	/// </summary>
	public override void DrawBody(Graphics graphics, DpiScale scale)
	{
		base.DrawBody(graphics, scale);
		RectangleF bounds = this.GetBoundsFor(scale);
		Bitmap image = this.RenderBitmap(bounds, scale);
		if (image != null)
		{
			RectangleF srcRect = new RectangleF(0f, 0f, (float)image.Width, (float)image.Height);
			graphics.DrawImage(image, bounds, srcRect, GraphicsUnit.Pixel);
			image.Dispose();
		}
	}

	/// <summary>
	/// Paints icon entries. The symbol column width follows baseSize's aspect ratio at the font's
	/// height: baseSize 20×10 with a 12-pixel font gives 24, and text begins after spacing, symbol
	/// and spacing.
	/// </summary>
	protected override void PaintCustomItem(Graphics graphics, RectangleF bounds, ref RectangleF column, float columnTop, ref float currentY)
	{
		float spacing = this.GetSymbolSpacing(this.fontScale);
		Font font = this.ScaleFont(this.Font, (float)graphics.DpiX, 1f);
		float width = this.baseSize.Width * font.Height / this.baseSize.Height;
		float textLeft = column.Left + spacing + width + spacing;
		if (this.IncludeIcon && this.TopPage != null)
		{
			if (this.Canvas != null)
			{
				this.Canvas.IsSuspended = false;
			}
			// Collects icons that have a description, keeping one per IconKey and Rotation pair;
			// the first in page control order wins.
			List<IconItem> icons = new List<IconItem>();
			for (int i = 0; i < this.TopPage.Controls.Count; i++)
			{
				IconItem icon = this.TopPage.Controls[i] as IconItem;
				if (icon != null && !string.IsNullOrEmpty(icon.Description))
				{
					int j;
					for (j = 0; j < icons.Count; j++)
					{
						if (icons[j].SelectedIcon.IconKey == icon.SelectedIcon.IconKey && icons[j].Rotation == icon.Rotation)
						{
							break;
						}
					}
					if (j >= icons.Count)
					{
						icons.Add(icon);
					}
				}
			}
			for (int k = 0; k < icons.Count; k++)
			{
				if (icons[k].GetRotatedPicture() != null)
				{
					SizeF textSize = this.MeasureDescription(graphics, column, icons[k].Description, spacing, column.X + width + spacing, font);
					// When an entry would pass the bottom, AdvanceColumn moves to the next column
					// and Y returns to the column top; if there is no further column, the
					// remaining entries are not drawn.
					if (currentY + textSize.Height + spacing > bounds.Bottom)
					{
						if (!this.AdvanceColumn(ref column, spacing, bounds.Width))
						{
							break;
						}
						currentY = columnTop;
					}
					Image image = icons[k].GetRotatedPicture();
					RectangleF srcRect = new RectangleF(0f, 0f, (float)image.Width, (float)image.Height);
					// The picture is scaled to width minus spacing, keeping its aspect ratio:
					// width 24, spacing 4 and a 40×20 image give a 20×10 rectangle.
					float imageHeight = (width - spacing) * (float)image.Height / (float)image.Width;
					RectangleF dstRect = new RectangleF(column.X + spacing * 1.5f, currentY, width - spacing, imageHeight);
					graphics.DrawImage(image, dstRect, srcRect, GraphicsUnit.Pixel);
					// currentY changes only by reference through DrawWrappedText or by the column
					// reset, which moves the next entry down.
					this.DrawWrappedText(graphics, column, icons[k].Description, spacing, textLeft, ref currentY, imageHeight, font);
				}
			}
		}
	}

	/// <summary>
	/// Paints sequence marker entries, with a scale built from fontScale so spacing and marker
	/// symbols match the bitmap's resolution.
	/// </summary>
	protected override void PaintCustomOverlay(Graphics graphics, RectangleF bounds, ref RectangleF column, float columnTop, ref float currentY)
	{
		DpiScale scale = new DpiScale(this.fontScale, this.fontScale);
		float spacing = this.GetSymbolSpacing(scale.DpiX());
		Font font = this.ScaleFont(this.Font, (float)graphics.DpiX, 1f);
		float symbolWidth = this.baseSize.Width * font.Height / this.baseSize.Height;
		float x = column.Left + spacing;
		float textLeft = x + symbolWidth + spacing;
		if (this.IncludeSequence && this.TopPage != null)
		{
			if (this.Canvas != null)
			{
				this.Canvas.IsLocked = false;
			}
			// The SortedList orders markers by ascending Sequence and keeps the first marker per
			// number in control order; descriptions are checked only when drawing, so that kept
			// marker is used whether or not it has one.
			SortedList<int, SequenceMarker> sortedList = new SortedList<int, SequenceMarker>();
			for (int i = 0; i < this.TopPage.Controls.Count; i++)
			{
				SequenceMarker marker = this.TopPage.Controls[i] as SequenceMarker;
				if (marker != null && !sortedList.ContainsKey(marker.Sequence))
				{
					sortedList.Add(marker.Sequence, marker);
				}
			}
			using (IEnumerator<SequenceMarker> enumerator = sortedList.Values.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SequenceMarker current = enumerator.Current;
					if (!string.IsNullOrEmpty(current.Description))
					{
						SizeF textSize = this.MeasureDescription(graphics, column, current.Description, spacing, column.X + symbolWidth + spacing, font);
						if (currentY + textSize.Height + spacing > bounds.Bottom)
						{
							if (!this.AdvanceColumn(ref column, spacing, bounds.Width))
							{
								break;
							}
							currentY = columnTop;
						}
						// The marker draws its own symbol at x within symbolWidth, then its
						// description wraps starting at textLeft.
						current.DrawText(graphics, current, false, font, this.FontColor, x, currentY, symbolWidth, scale, true);
						this.DrawWrappedText(graphics, column, current.Description, spacing, textLeft, ref currentY, 0f, font);
					}
				}
			}
		}
	}

	/// <summary>
	/// After the base loads map layers, the first Option2 item (sequence) and first Option1 item
	/// (icon) are updated with caption and visibility from IncludeSequence and IncludeIcon, or
	/// added when absent. The editor is then marked for reload.
	/// </summary>
	protected override void LoadLayers(Dictionary<string, int> layerIndexes)
	{
		base.LoadLayers(layerIndexes);
		List<LayerLegendItem> items = this.legendItems;
		int i;
		for (i = 0; i < items.Count; i++)
		{
			if (items[i].stageKind == StageKind.Option2)
			{
				break;
			}
		}
		if (i < items.Count)
		{
			items[i].isVisible = this.IncludeSequence;
			items[i].SetCaptionText(Localizer2.GetLocalizedString("5140"));
		}
		if (i >= items.Count)
		{
			LayerLegendItem sequenceItem = new LayerLegendItem(null, StageKind.Option2);
			sequenceItem.SetCaptionText(Localizer2.GetLocalizedString("5140"));
			sequenceItem.isVisible = this.IncludeSequence;
			this.AddItem(sequenceItem);
		}
		for (i = 0; i < items.Count; i++)
		{
			if (items[i].stageKind == StageKind.Option1)
			{
				break;
			}
		}
		if (i < items.Count)
		{
			items[i].isVisible = this.IncludeIcon;
			items[i].SetCaptionText(Localizer2.GetLocalizedString("1030"));
		}
		if (i >= items.Count)
		{
			LayerLegendItem iconItem = new LayerLegendItem(null, StageKind.Option1);
			iconItem.SetCaptionText(Localizer2.GetLocalizedString("1030"));
			iconItem.isVisible = this.IncludeIcon;
			this.AddItem(iconItem);
		}
		this.legendEditor.SetNeedsReload(true);
	}

	/// <summary>
	/// Text may use the column from left to its right edge minus spacing, e.g. right 200, left 50,
	/// spacing 4 leaves 146; LineLimit counts only lines that fit completely.
	/// </summary>
	private SizeF MeasureDescription(Graphics graphics, RectangleF column, string text, float spacing, float left, Font font)
	{
		StringFormat format = new StringFormat(StringFormatFlags.LineLimit);
		format.Alignment = StringAlignment.Near;
		format.LineAlignment = StringAlignment.Center;
		SizeF layoutArea = new SizeF(column.Right - left - spacing, column.Height);
		int charactersFitted;
		int linesFilled;
		return graphics.MeasureString(text, font, layoutArea, format, out charactersFitted, out linesFilled);
	}

	/// <summary>
	/// Prefers the cached map of the bound map and falls back to the shared cached map when there
	/// is no binding or no cached map.
	/// </summary>
	protected override MapFavorite CreateContext()
	{
		MapFavorite result = null;
		PrintableMap map = this.CreateStyle();
		if (map != null)
		{
			result = map.FindCachedMap();
		}
		if (result == null)
		{
			result = PrintableMap.GetSharedCachedMap();
		}
		return result;
	}

	/// <summary>
	/// Returns the first map on the page whose Name equals MapName exactly (case-sensitive); null
	/// when MapName is empty, the page is missing or nothing matches.
	/// </summary>
	protected override PrintableMap CreateStyle()
	{
		PrintableMap result = null;
		if (!string.IsNullOrEmpty(this.MapName) && this.TopPage != null)
		{
			int index;
			for (index = 0; index < this.TopPage.Controls.Count; index++)
			{
				PrintableMap map = this.TopPage.Controls[index] as PrintableMap;
				if (map != null && map.Name == this.MapName)
				{
					result = map;
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// TopPage must be set. Binds to the first map in control order that contains the legend, else
	/// the first that intersects it, else the first map at all. If the legend sits after that map
	/// in the control collection, it is moved to the map's index, which in Windows Forms places it
	/// above the map in the z-order.
	/// </summary>
	public void AttachToMap()
	{
		bool found = false;
		int i;
		for (i = 0; i < this.TopPage.Controls.Count; i++)
		{
			PrintableMap map = this.TopPage.Controls[i] as PrintableMap;
			if (map != null && map.AbsBounds.Contains(this.AbsBounds))
			{
				this.MapName = map.Name;
				found = true;
				if (this.TopPage.Controls.GetChildIndex(this) > i)
				{
					this.TopPage.Controls.SetChildIndex(this, i);
					break;
				}
				break;
			}
		}
		if (!found)
		{
			for (i = 0; i < this.TopPage.Controls.Count; i++)
			{
				PrintableMap intersectingMap = this.TopPage.Controls[i] as PrintableMap;
				if (intersectingMap != null && intersectingMap.AbsBounds.IntersectsWith(this.AbsBounds))
				{
					this.MapName = intersectingMap.Name;
					found = true;
					if (this.TopPage.Controls.GetChildIndex(this) > i)
					{
						this.TopPage.Controls.SetChildIndex(this, i);
						break;
					}
					break;
				}
			}
		}
		if (!found)
		{
			for (i = 0; i < this.TopPage.Controls.Count; i++)
			{
				PrintableMap anyMap = this.TopPage.Controls[i] as PrintableMap;
				if (anyMap != null)
				{
					this.MapName = anyMap.Name;
					found = true;
					if (this.TopPage.Controls.GetChildIndex(this) > i)
					{
						this.TopPage.Controls.SetChildIndex(this, i);
						break;
					}
					break;
				}
			}
		}
		// The template form's property grid is refreshed so it shows the new MapName.
		if (found && this.ParentForm is FormTemplate)
		{
			((FormTemplate)this.ParentForm).propGrid.Refresh();
		}
	}

	/// <summary>
	/// Clears SequenceLink's number before writing. Child elements are written in a fixed order;
	/// Map is written only when named, and the color is written as a signed ARGB integer.
	/// </summary>
	public override void WriteXml(XmlWriter writer)
	{
		if (this.SequenceLink != null)
		{
			this.SequenceLink.Number = 0;
		}
		writer.WriteStartElement("Legend");
		base.WriteXml(writer);
		this.Title.WriteXml(writer);
		writer.WriteStartElement("IncludeSequence");
		writer.WriteString(this.IncludeSequence.ToString());
		writer.WriteEndElement();
		writer.WriteStartElement("IncludeIcon");
		writer.WriteString(this.IncludeIcon.ToString());
		writer.WriteEndElement();
		writer.WriteStartElement("IndentSubitems");
		writer.WriteString(this.IndentSubitems.ToString());
		writer.WriteEndElement();
		this.WriteLayers(writer);
		writer.WriteStartElement("LargeGradient");
		writer.WriteString(this.LargeGradient.ToString());
		writer.WriteEndElement();
		writer.WriteStartElement("SlantedLine");
		writer.WriteString(this.SlantedLine.ToString());
		writer.WriteEndElement();
		writer.WriteStartElement("NumColumn");
		writer.WriteString(this.NumColumn.ToString());
		writer.WriteEndElement();
		if (!string.IsNullOrEmpty(this.MapName))
		{
			writer.WriteStartElement("Map");
			writer.WriteString(this.MapName);
			writer.WriteEndElement();
		}
		PCSWMM.Print.TPrintObject.WriteFontXml(writer, this.Font, this.FontStyle.GetFontSize());
		writer.WriteStartElement("Color");
		writer.WriteString(this.FontColor.ToArgb().ToString());
		writer.WriteEndElement();
		writer.WriteEndElement();
	}

	/// <summary>
	/// Clears existing items, then reads only when the reader is on a Legend element. An optional
	/// Textbox wrapper is stepped into, and its Text, HAlign and VAlign children are then accepted
	/// silently. The loop runs until the Legend end tag; layers are reloaded once at the end.
	/// </summary>
	public override void ReadXml(XmlReader reader, StringBuilder errors)
	{
		LayerLegendItem layerItem = null;
		this.legendItems.Clear();
		if (reader.NodeType == XmlNodeType.Element && reader.Name == "Legend")
		{
			reader.Read();
			bool inTextbox = false;
			if (reader.NodeType == XmlNodeType.Element && reader.Name == "Textbox")
			{
				reader.Read();
				inTextbox = true;
			}
			base.ReadXml(reader, errors);
			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != "Legend")
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					string value;
					switch (reader.Name)
					{
					case "Map":
						// Both field and property are set, so the setter looks up the map and
						// loads its layers.
						this.mapName = reader.ReadElementContentAsString();
						this.MapName = this.mapName;
						// ReadElementContentAsString and the other readers already move past the
						// element, so the loop continues without another Read.
						continue;
					case ele_font:
						TFontSize fontSize;
						this.Font = PCSWMM.Print.TPrintObject.ReadFontXml(reader, errors, this.Name, out fontSize);
						this.FontStyle.SetFontSizeSilently(fontSize);
						continue;
					// A single Read steps into these containers, so their children are handled by
					// this loop.
					case "Icon":
						reader.Read();
						continue;
					case "Color":
						string color = reader.ReadElementContentAsString();
						this.FontColor = Color.FromArgb(Convert.ToInt32(color));
						continue;
					case "Layer":
						// The returned layer is the one that later Section elements attach to.
						layerItem = this.ReadLayer(reader);
						continue;
					case "Title":
						this.Title.ReadXml(reader, errors);
						continue;
					case "Layers":
						reader.Read();
						continue;
					case "Series":
						reader.Read();
						continue;
					case "Section":
						this.ReadLayerAttributes(layerItem, reader);
						continue;
					case "NumColumn":
						value = reader.ReadElementContentAsString();
						// A bad value is recorded in errors and reading continues with the current
						// value unchanged.
						try
						{
							this.numColumn = Convert.ToInt32(value);
						}
						catch
						{
							errors.AppendFormat(PCSWMM.Print.TPrintObject.err_badValue, new object[]
							{
								"Legend",
								this.Name,
								value,
								"NumColumn"
							});
						}
						continue;
					case "IncludeIcon":
						value = reader.ReadElementContentAsString();
						try
						{
							this.IncludeIcon = Convert.ToBoolean(value);
						}
						catch
						{
							errors.AppendFormat(PCSWMM.Print.TPrintObject.err_badValue, new object[]
							{
								"Legend",
								this.Name,
								value,
								"IncludeIcon"
							});
						}
						continue;
					case "SlantedLine":
						value = reader.ReadElementContentAsString();
						try
						{
							this.slantedLine = Convert.ToBoolean(value);
						}
						catch
						{
							errors.AppendFormat(PCSWMM.Print.TPrintObject.err_badValue, new object[]
							{
								"Legend",
								this.Name,
								value,
								"SlantedLine"
							});
						}
						continue;
					case "LargeGradient":
						value = reader.ReadElementContentAsString();
						try
						{
							this.largeGradient = Convert.ToBoolean(value);
						}
						catch
						{
							errors.AppendFormat(PCSWMM.Print.TPrintObject.err_badValue, new object[]
							{
								"Legend",
								this.Name,
								value,
								"LargeGradient"
							});
						}
						continue;
					case "IndentSubitems":
						value = reader.ReadElementContentAsString();
						try
						{
							this.IndentSubitems = Convert.ToBoolean(value);
						}
						catch
						{
							errors.AppendFormat(PCSWMM.Print.TPrintObject.err_badValue, new object[]
							{
								"Legend",
								this.Name,
								value,
								"IndentSubitems"
							});
						}
						continue;
					case "IncludeSequence":
						value = reader.ReadElementContentAsString();
						try
						{
							this.IncludeSequence = Convert.ToBoolean(value);
						}
						catch
						{
							errors.AppendFormat(PCSWMM.Print.TPrintObject.err_badValue, new object[]
							{
								"Legend",
								this.Name,
								value,
								"IncludeSequence"
							});
						}
						continue;
					}
					// Unknown elements are recorded as errors, then a single Read steps into them,
					// so their children are visited in turn.
					if (!inTextbox || !this.IsTextboxElement(reader.Name))
					{
						errors.AppendFormat(PCSWMM.Print.TPrintObject.err_badAttr, "Legend", this.Name, reader.Name);
					}
					reader.Read();
				}
				else
				{
					reader.Read();
				}
			}
			this.ReloadLayers();
		}
	}

	private bool IsTextboxElement(string name)
	{
		return name == "Text" || name == "HAlign" || name == "VAlign";
	}

	/// <summary>
	/// Element names of the XML layout; the Layers, Layer and Section names are internal so other
	/// classes can read the same layout.
	/// </summary>
	internal const string LayersElement = "Layers";

	internal const string LayerElement = "Layer";

	internal const string SectionElement = "Section";

	private const string SlantedLineElement = "SlantedLine";

	private const string LargeGradientElement = "LargeGradient";

	private const string IncludeSequenceElement = "IncludeSequence";

	private const string IncludeIconElement = "IncludeIcon";

	private const string IndentSubitemsElement = "IndentSubitems";

	private const string NumColumnElement = "NumColumn";

	private const string MapElement = "Map";

	/// <summary>
	/// Set while a left-button resize is under way; cleared by RefreshLegend.
	/// </summary>
	private bool isDragging;

	/// <summary>
	/// Owned by this legend: replaced on every refresh and disposed in Dispose.
	/// </summary>
	private Bitmap cachedBitmap;

	private bool includeSequence;

	private string mapName;

	private bool includeIcon;
}
