/*
 * Draws a text box on a print page and lets the user edit its text in place. The raw text is kept
 * as typed, and a resolved copy has the tags[i] placeholders replaced by values[i]. DrawText also
 * replaces date, time and map-scale tags at paint time, unless the box is being edited. Each draw
 * or remeasure measures the text into a bounds rectangle, one rectangle per character
 * (GlyphBounds) and per-line records (Lines). Caret movement, selection painting and deletion all
 * index into those measurements, so every text change goes through SetTextAndRefresh, which
 * remeasures before the caret is moved. Key events flow from OnKeyDown and HandleKeyPress into
 * HandleKeyDown, InsertText and DeleteRange. WriteXml and ReadXml persist font, alignment, color
 * and encrypted text, plus anchor point and arrow type for callout subclasses.
 */
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Print;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using TatukGIS.NDK;

/// <summary>
/// Subclasses are tested by type throughout (CalloutShape, CalloutArrowShape, SequenceMarker).
/// Those tests change the XML element name, which shapes are accepted, and whether tags are
/// resolved.
/// </summary>
public class TextBoxObject : TPrintObject
{
	/// <summary>
	/// WriteTextElement and ReadTextElement pass this same literal as the key to StringEncryptor.
	/// The two must match, or saved text cannot be read back.
	/// </summary>
	public const string PlaceholderText = "set to something better";

	/// <summary>
	/// WriteXml and ReadXml write and compare these element names as inline literals, so renaming a
	/// constant alone does not change the file format.
	/// </summary>
	public const string TextElementName = "Text";

	internal const string ColorElementName = "Color";

	internal const string HAlignElementName = "HAlign";

	internal const string VAlignElementName = "VAlign";

	private const string AnchorPointElementName = "AnchorPoint";

	/// <summary>
	/// Text exactly as typed, with tags unresolved. Text2 returns this field, WriteXml saves it,
	/// and all caret and selection indexes refer to it.
	/// </summary>
	private string rawText;

	/// <summary>
	/// rawText after each tags[i] was replaced by values[i]. It equals rawText for a SequenceMarker
	/// or for empty text, and it is what DrawText shows when not editing.
	/// </summary>
	private string resolvedText;

	private Color fontColor;

	private HorizontalAlignment horizontalAlign;

	private VAlign verticalAlign;

	private StyleInfo style;

	/// <summary>
	/// Laid-out text rectangle from MeasureTextBounds, widened by 2 units on each side of the
	/// measured width.
	/// </summary>
	private RectangleF textBounds;

	/// <summary>
	/// String last measured by DrawText after date, time and scale substitution, or the raw text
	/// while editing.
	/// </summary>
	public string RenderedText;

	/// <summary>
	/// textBounds converted into canvas view coordinates by UpdateHandleBounds.
	/// </summary>
	private RectangleF handleBounds;

	/// <summary>
	/// One rectangle per character of the last measured string, indexed by character position.
	/// Entries can be empty; the line, range and caret code skips over those.
	/// </summary>
	public List<RectangleF> GlyphBounds;

	/// <summary>
	/// Line records whose FirstGlyph and GlyphCount index into GlyphBounds, each with a Bounds
	/// rectangle. Caret navigation and selection painting rely on them matching the current Text2.
	/// </summary>
	public List<LineInfo> Lines;

	/// <summary>
	/// Caret index into Text2. It is not clamped on every write; GetSelectionStart clamps it
	/// lazily.
	/// </summary>
	private int selectionStart;

	/// <summary>
	/// Number of selected characters counted from selectionStart. No setter clamps it.
	/// </summary>
	private int selectionLength;

	/// <summary>
	/// Horizontal coordinate that MoveVertical uses to pick the column on the target line. It is
	/// set from outside through SetScrollX.
	/// </summary>
	private float scrollX;

	[PrintCategory(8)]
	[Editor(typeof(StyleEditor), typeof(UITypeEditor))]
	[EditorBrowsable(EditorBrowsableState.Always)]
	[Browsable(false)]
	[PropertyFilter(true)]
	[PrintDisplayName(8, 0)]
	[PrintPropertyDescription(8, 0)]
	public virtual StyleInfo Style
	{
		get
		{
			return style;
		}
		set
		{
			if (value.GetShape() != TShape.Arrow)
			{
				style = value;
				ApplyStyle(style);
			}
		}
	}

	[PropertyFilter(true)]
	[PrintCategory(8)]
	public override TShape ShapeType
	{
		get
		{
			return base.ShapeType;
		}
		set
		{
			if (value == TShape.Circle)
			{
				verticalAlign = VAlign.Middle;
				horizontalAlign = HorizontalAlignment.Center;
				if (Canvas != null && !IsLoadingTemplate)
				{
					// The property grid is refreshed so it shows the forced alignment. This is
					// skipped during template loading and when there is no canvas.
					Canvas.Host.propGrid.Refresh();
				}
			}
			if (value != TShape.Arrow)
			{
				if (value != TShape.CalloutA)
				{
					base.ShapeType = value;
				}
				else if (this is CalloutArrowShape)
				{
					base.ShapeType = TShape.CalloutA;
				}
			}
		}
	}

	[Browsable(false)]
	[PropertyFilter(true)]
	[PrintPropertyDescription(8, 1)]
	[PrintCategory(8)]
	[PrintDisplayName(8, 1)]
	[Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
	[EditorBrowsable(EditorBrowsableState.Always)]
	public virtual string Text2
	{
		get
		{
			return rawText;
		}
		set
		{
			rawText = value;
			if (!string.IsNullOrEmpty(rawText) && !(this is SequenceMarker))
			{
				string text = rawText;
				// Tags are replaced in array order, so a value that itself contains a later tag is
				// also replaced. Replace changes every occurrence of a tag at once.
				for (int i = 0; i < tags.Length; i++)
				{
					if (text.Contains(tags[i]))
					{
						text = text.Replace(tags[i], values[i]);
					}
				}
				resolvedText = text;
			}
			else
			{
				resolvedText = rawText;
			}
			if (Canvas != null && !IsLoadingTemplate)
			{
				Canvas.InvalidatePageImage();
			}
		}
	}

	/// <summary>
	/// Same tag resolution as the Text2 setter, followed by RemeasureText, marking the page dirty
	/// and a canvas refresh. The editing helpers call this so GlyphBounds and Lines already
	/// describe the new text when the caret is moved.
	/// </summary>
	public void SetTextAndRefresh(string value)
	{
		rawText = value;
		if (!string.IsNullOrEmpty(rawText) && !(this is SequenceMarker))
		{
			string text = rawText;
			for (int i = 0; i < tags.Length; i++)
			{
				if (text.Contains(tags[i]))
				{
					text = text.Replace(tags[i], values[i]);
				}
			}
			resolvedText = text;
		}
		else
		{
			resolvedText = rawText;
		}
		RemeasureText();
		if (base.TopPage != null)
		{
			base.TopPage.MarkDirty();
		}
		if (Canvas != null)
		{
			Canvas.Refresh();
		}
	}

	[PrintCategory(8)]
	[PrintDisplayName(8, 2)]
	[PrintPropertyDescription(8, 2)]
	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Always)]
	[PropertyFilter(true)]
	public virtual HorizontalAlignment HorizontalAlign
	{
		get
		{
			return horizontalAlign;
		}
		set
		{
			horizontalAlign = value;
			if (Canvas != null && !IsLoadingTemplate)
			{
				Canvas.InvalidatePageImage();
			}
		}
	}

	[PrintDisplayName(8, 3)]
	[PropertyFilter(true)]
	[PrintPropertyDescription(8, 3)]
	[PrintCategory(8)]
	[EditorBrowsable(EditorBrowsableState.Always)]
	[Browsable(false)]
	public virtual VAlign VerticalAlign
	{
		get
		{
			return verticalAlign;
		}
		set
		{
			verticalAlign = value;
			if (Canvas != null && !IsLoadingTemplate)
			{
				Canvas.InvalidatePageImage();
			}
		}
	}

	[PrintCategory(8)]
	[PropertyFilter(true)]
	public override PrintFontSetting FontStyle
	{
		get
		{
			return base.FontStyle;
		}
		// Goes through ApplyFontStyle rather than the base setter, then invalidates the page image
		// unless a template is loading.
		set
		{
			ApplyFontStyle(value);
			if (Canvas != null && !IsLoadingTemplate)
			{
				Canvas.InvalidatePageImage();
			}
		}
	}

	[PrintCategory(8)]
	[PropertyFilter(true)]
	[EditorBrowsable(EditorBrowsableState.Always)]
	[Browsable(false)]
	[PrintDisplayName(8, 4)]
	[PrintPropertyDescription(8, 4)]
	public virtual Color FontColor
	{
		get
		{
			return fontColor;
		}
		set
		{
			fontColor = value;
			if (Canvas != null && !IsLoadingTemplate)
			{
				Canvas.InvalidatePageImage();
			}
		}
	}

	[PrintPropertyDescription(8, 5)]
	[PrintCategory(8)]
	[PrintDisplayName(8, 5)]
	[PropertyFilter(true)]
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

	[PrintCategory(8)]
	[PropertyFilter(true)]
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

	public RectangleF GetBounds2()
	{
		return textBounds;
	}

	public void SetBounds(RectangleF bounds)
	{
		textBounds = bounds;
	}

	public RectangleF GetHandleBounds()
	{
		return handleBounds;
	}

	public void SetHandleBounds(RectangleF bounds)
	{
		handleBounds = bounds;
	}

	/// <summary>
	/// Clamps the stored caret into [0, Text2.Length] and writes the clamped value back. For
	/// example, with Text2 "abc" and selectionStart 7, it returns 3 and the field becomes 3.
	/// </summary>
	public int GetSelectionStart()
	{
		int start = selectionStart;
		if (start < 0)
		{
			start = (selectionStart = 0);
		}
		if (Text2 != null && start > Text2.Length)
		{
			start = (selectionStart = Text2.Length);
		}
		return start;
	}

	/// <summary>
	/// Clamps like GetSelectionStart (null text forces 0), then moves the canvas caret to the same
	/// index.
	/// </summary>
	public void SetSelectionStart(int value)
	{
		int position = value;
		if (position < 0 || Text2 == null)
		{
			position = 0;
		}
		if (Text2 != null && position > Text2.Length)
		{
			position = Text2.Length;
		}
		selectionStart = position;
		if (Canvas != null)
		{
			Canvas.SetCaretIndex(position, true);
		}
	}

	public int GetSelectionLength()
	{
		return selectionLength;
	}

	public void SetSelectionLength(int value)
	{
		selectionLength = value;
	}

	internal float GetScrollX()
	{
		return scrollX;
	}

	internal void SetScrollX(float value)
	{
		scrollX = value;
	}

	/// <summary>
	/// By the ShouldSerialize naming convention, returning false marks these properties as not
	/// needing component-model serialization; persistence goes through WriteXml instead.
	/// </summary>
	public bool ShouldSerializeText2()
	{
		return false;
	}

	public bool ShouldSerializeHorizontalAlign()
	{
		return false;
	}

	public bool ShouldSerializeVerticalAlign()
	{
		return false;
	}

	public bool ShouldSerializeFontColor()
	{
		return false;
	}

	public bool ShouldSerializeTextFont()
	{
		return false;
	}

	public TextBoxObject()
	{
	}

	/// <summary>
	/// TopPage is assigned again here after the base constructor has received the page.
	/// </summary>
	public TextBoxObject(PrintPage page)
		: base(page)
	{
		base.TopPage = page;
	}

	public bool ShouldSerializeStyle()
	{
		return false;
	}

	/// <summary>
	/// The style snapshot is taken only after the border, shape, color and alignment defaults are
	/// set, because CreateStyleSnapshot reads those properties.
	/// </summary>
	protected override void InitializeDefaults()
	{
		base.InitializeDefaults();
		base.Name = Localizer2.GetLocalizedName("5650");
		base.Border.Style = TBorderStyle.Solid;
		base.BGColor = Color.Transparent;
		base.Border.Color = Color.Red;
		base.DropShadow = true;
		base.ShapeType = TShape.RoundedRectangle;
		fontColor = Color.Black;
		horizontalAlign = HorizontalAlignment.Center;
		verticalAlign = VAlign.Middle;
		style = CreateStyleSnapshot();
		GlyphBounds = new List<RectangleF>();
		Lines = new List<LineInfo>();
	}

	public override string GetObjectName()
	{
		// Prefixes the name with the label at index 8 of Categories, the same category index used
		// in this class's property attributes.
		return $"{Categories[8]}: {base.Name}";
	}

	/// <summary>
	/// Canvas is detached while the properties are written, so each setter's Canvas check fails and
	/// nothing is invalidated per property. The finally block restores Canvas even if a setter
	/// throws, then does one bounds update and one invalidate.
	/// </summary>
	public virtual void ApplyStyle(StyleInfo newStyle)
	{
		if (newStyle == null)
		{
			return;
		}
		PageCanvas canvas = base.Canvas;
		try
		{
			base.Canvas = null;
			base.BGColor = newStyle.backColor;
			base.Border.Color = newStyle.borderColor;
			base.Border.Width = newStyle.borderWidth;
			base.Border.Style = newStyle.borderStyle;
			base.DropShadow = newStyle.dropShadow;
			// ShapeType is set before the alignments. A Circle's forced center alignment is
			// therefore overwritten by the style's own alignment values.
			ShapeType = newStyle.GetShape();
			HorizontalAlign = newStyle.horizontalAlignment;
			VerticalAlign = newStyle.verticalAlignment;
			base.Font = newStyle.font;
			FontColor = newStyle.textColor;
			IsTransparent = newStyle.transparent;
			Style.bool_2 = newStyle.bool_2;
		}
		finally
		{
			base.Canvas = canvas;
			if (base.Canvas != null && !IsLoadingTemplate)
			{
				UpdateBounds();
				base.Canvas.InvalidatePageImage();
			}
		}
	}

	/// <summary>
	/// Captures the current look into a new StyleInfo. If a predefined style LooksLike it, the
	/// first such predefined instance is returned in its place; otherwise the new snapshot is
	/// returned.
	/// </summary>
	public StyleInfo CreateStyleSnapshot()
	{
		StyleInfo snapshot = new StyleInfo();
		snapshot.backColor = base.BGColor;
		snapshot.borderColor = base.Border.Color;
		snapshot.borderWidth = base.Border.Width;
		snapshot.borderStyle = base.Border.Style;
		snapshot.dropShadow = base.DropShadow;
		snapshot.SetShape(ShapeType);
		snapshot.horizontalAlignment = HorizontalAlign;
		snapshot.verticalAlignment = VerticalAlign;
		snapshot.font = base.Font;
		snapshot.textColor = FontColor;
		snapshot.transparent = IsTransparent;
		StyleInfo[] styles = FormStyleSelector.GetPredefinedStyles();
		if (styles != null)
		{
			int i;
			// The empty loop body stops at the first match. If i reaches styles.Length, no
			// predefined style matched.
			for (i = 0; i < styles.Length && !snapshot.LooksLike(styles[i]); i++)
			{
			}
			if (i < styles.Length)
			{
				snapshot = styles[i];
			}
		}
		return snapshot;
	}

	/// <summary>
	/// Text and alignment fields are copied directly, bypassing the setters, so tags are not
	/// re-resolved and no invalidation happens. resolvedText is taken over exactly as the source
	/// had it.
	/// </summary>
	public override void CopyFrom(TPrintObject source)
	{
		base.CopyFrom(source);
		if (source is TextBoxObject other)
		{
			fontColor = other.fontColor;
			horizontalAlign = other.horizontalAlign;
			rawText = other.rawText;
			verticalAlign = other.verticalAlign;
			resolvedText = other.resolvedText;
			base.Font = other.Font;
		}
	}

	/// <summary>
	/// The style is applied first, then CopyFrom and the field copies override it. Without
	/// copyContents, the clone has only the style and no text.
	/// </summary>
	public override TPrintObject CloneFor(PrintPage page, bool copyContents)
	{
		TextBoxObject clone = new TextBoxObject(page);
		clone.Style = Style;
		if (copyContents)
		{
			clone.CopyFrom(this);
			clone.fontColor = fontColor;
			clone.horizontalAlign = horizontalAlign;
			clone.rawText = rawText;
			clone.resolvedText = resolvedText;
			clone.verticalAlign = verticalAlign;
			clone.Font = base.Font;
		}
		return clone;
	}

	/// <summary>
	/// A null scale draws only the base object. Exceptions are written to the console and not
	/// rethrown.
	/// </summary>
	public override void RenderObject(Graphics graphics, DpiScale scale)
	{
		try
		{
			base.RenderObject(graphics, scale);
			if (scale != null)
			{
				Font font = scale.ScaleFont(base.Font);
				RectangleF loc = GetBoundsFor(scale);
				DrawText(graphics, font, loc, drawDescription: true, scale.DpiX(), 1f);
				DrawSequenceLink(graphics, scale);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Same text and sequence-link drawing as RenderObject, without the base drawing and without a
	/// null check on scale.
	/// </summary>
	internal void PaintText(Graphics graphics, DpiScale scale)
	{
		try
		{
			Font font = scale.ScaleFont(base.Font);
			RectangleF loc = GetBoundsFor(scale);
			DrawText(graphics, font, loc, drawDescription: true, scale.DpiX(), 1f);
			DrawSequenceLink(graphics, scale);
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Finds the line holding selectionStart and the line holding the selection end. It fills a
	/// blue box over each covered part of each line, then redraws the whole text in white clipped
	/// to that box, so only selected characters appear inverted. Example: Lines [0,5) and [5,9),
	/// start 3, length 4 give end 7, startLine 0 and endLine 1, and the pieces painted are glyphs
	/// 3–4 and 5–6.
	/// </summary>
	internal void PaintSelection(Graphics graphics, DpiScale scale)
	{
		try
		{
			if (selectionLength <= 0 || Lines.Count == 0 || Text2 == null)
			{
				return;
			}
			Font font = scale.ScaleFont(base.Font);
			RectangleF highlight = default(RectangleF);
			SolidBrush highlightBrush = new SolidBrush(Color.Blue);
			SolidBrush textBrush = new SolidBrush(Color.White);
			int startLine = 0;
			int endLine = 0;
			int line;
			for (line = 0; line < Lines.Count; line++)
			{
				if (Lines[line].FirstGlyph <= selectionStart && selectionStart < Lines[line].FirstGlyph + Lines[line].GlyphCount)
				{
					startLine = line;
					break;
				}
			}
			// If no line contains selectionStart, nothing is painted.
			if (line >= Lines.Count)
			{
				return;
			}
			int selectionEnd = selectionStart + selectionLength;
			for (line = startLine; line < Lines.Count; line++)
			{
				// Here the end index may equal the line's exclusive end, so a selection ending
				// exactly at a line's last glyph still finds that line.
				if (Lines[line].FirstGlyph <= selectionEnd && selectionEnd <= Lines[line].FirstGlyph + Lines[line].GlyphCount)
				{
					endLine = line;
					break;
				}
			}
			if (line >= Lines.Count)
			{
				return;
			}
			// The same format and text area as DrawText are used so the white glyphs land on the
			// drawn ones. Text2 is drawn because selection indexes refer to raw text.
			StringFormat format = CreateStringFormat(font.Size);
			RectangleF loc = GetBoundsFor(scale);
			loc = GetTextArea(loc, scale.DpiX(), 1f);
			string text = Text2;
			if (startLine == endLine)
			{
				highlight = GetRangeBounds(selectionStart, selectionStart + selectionLength - 1);
				if (!highlight.IsEmpty)
				{
					graphics.FillRectangle(highlightBrush, highlight);
					graphics.SetClip(highlight);
					graphics.DrawString(text, font, textBrush, loc, format);
					graphics.ResetClip();
				}
				return;
			}
			int lineEnd = Lines[startLine].FirstGlyph + Lines[startLine].GlyphCount - 1;
			highlight = GetRangeBounds(selectionStart, lineEnd);
			if (!highlight.IsEmpty)
			{
				graphics.FillRectangle(highlightBrush, highlight);
				graphics.SetClip(highlight);
				graphics.DrawString(text, font, textBrush, loc, format);
				graphics.ResetClip();
			}
			for (line = startLine + 1; line < endLine; line++)
			{
				highlight = GetRangeBounds(Lines[line].FirstGlyph, Lines[line].FirstGlyph + Lines[line].GlyphCount - 1);
				if (!highlight.IsEmpty)
				{
					graphics.FillRectangle(highlightBrush, highlight);
					graphics.SetClip(highlight);
					graphics.DrawString(text, font, textBrush, loc, format);
					graphics.ResetClip();
				}
			}
			highlight = GetRangeBounds(Lines[endLine].FirstGlyph, selectionStart + selectionLength - 1);
			if (!highlight.IsEmpty)
			{
				graphics.FillRectangle(highlightBrush, highlight);
				text = Text2;
				graphics.SetClip(highlight);
				graphics.DrawString(text, font, textBrush, loc, format);
				graphics.ResetClip();
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Returns one rectangle covering glyphs first through last, with last clamped to the glyph
	/// count. Empty glyphs are skipped at both ends. Y and Height come from the first glyph, so the
	/// range is treated as one line. Example: the first glyph at X 10 and the last glyph's Right at
	/// 40 give X 10 and Width 32, which includes 2 extra units. Out-of-range input returns an empty
	/// rectangle.
	/// </summary>
	private RectangleF GetRangeBounds(int first, int last)
	{
		RectangleF result = default(RectangleF);
		if (last >= GlyphBounds.Count)
		{
			last = GlyphBounds.Count - 1;
		}
		if (first < 0 || first > last)
		{
			return result;
		}
		if (first >= GlyphBounds.Count)
		{
			return result;
		}
		for (; first < last && GlyphBounds[first].IsEmpty; first++)
		{
		}
		if (first == last)
		{
			return GlyphBounds[first];
		}
		result.X = GlyphBounds[first].X;
		result.Y = GlyphBounds[first].Y;
		result.Height = GlyphBounds[first].Height;
		result.Width = GlyphBounds[first].Width;
		while (last > first && GlyphBounds[last].IsEmpty)
		{
			last--;
		}
		if (first == last)
		{
			return result;
		}
		result.Width = GlyphBounds[last].Right - result.X + 2f;
		return result;
	}

	/// <summary>
	/// Text is drawn only when the raw text is non-empty, while the sequence link is drawn every
	/// time.
	/// </summary>
	public override void DrawBody(Graphics graphics, DpiScale scale)
	{
		try
		{
			base.DrawBody(graphics, scale);
			if (!string.IsNullOrEmpty(rawText))
			{
				Font font = scale.ScaleFont(base.Font);
				RectangleF loc = GetBoundsFor(scale);
				DrawText(graphics, font, loc, drawDescription: true, scale.DpiX(), 1f);
			}
			DrawSequenceLink(graphics, scale);
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	internal StringFormat CreateStringFormat(float fontSize)
	{
		return CreateStringFormatForAlignment(fontSize, horizontalAlign, verticalAlign);
	}

	/// <summary>
	/// MeasureTrailingSpaces makes trailing spaces take width when measured, which keeps the caret
	/// positions after them. The tab stop is twice the font size; for example, a 12-unit font gives
	/// 24-unit tabs.
	/// </summary>
	internal static StringFormat CreateStringFormatForAlignment(float fontSize, HorizontalAlignment horizontal, VAlign vertical)
	{
		StringFormat stringFormat = new StringFormat(StringFormatFlags.MeasureTrailingSpaces);
		switch (horizontal)
		{
		case HorizontalAlignment.Left:
			stringFormat.Alignment = StringAlignment.Near;
			break;
		case HorizontalAlignment.Right:
			stringFormat.Alignment = StringAlignment.Far;
			break;
		case HorizontalAlignment.Center:
			stringFormat.Alignment = StringAlignment.Center;
			break;
		}
		switch (vertical)
		{
		case VAlign.Top:
			stringFormat.LineAlignment = StringAlignment.Near;
			break;
		case VAlign.Middle:
			stringFormat.LineAlignment = StringAlignment.Center;
			break;
		case VAlign.Bottom:
			stringFormat.LineAlignment = StringAlignment.Far;
			break;
		}
		stringFormat.SetTabStops(0f, new float[1] { 2f * fontSize });
		return stringFormat;
	}

	internal void DrawText(Graphics graphics, Font font, RectangleF layoutRect, bool drawDescription, float dpi, float scaleFactor)
	{
		// Arrow shapes get no text and no measurement.
		if (ShapeType != TShape.Arrow)
		{
			string text = null;
			SolidBrush brush = new SolidBrush(fontColor);
			StringFormat format = CreateStringFormat(font.Size);
			// Empty text measures a single space, so the bounds and a one-glyph line exist for the
			// caret, and then returns without drawing.
			if (string.IsNullOrEmpty(resolvedText))
			{
				text = " ";
				MeasureTextBounds(text, layoutRect, font, format, graphics);
				return;
			}
			layoutRect = GetTextArea(layoutRect, dpi, scaleFactor);
			// While the box is being edited the raw text is shown, so tags appear as typed and
			// glyph indexes line up with Text2.
			if (IsSelected && Canvas != null && Canvas.IsTextEditing)
			{
				text = Text2;
			}
			else
			{
				text = resolvedText;
				// Date and time are substituted at each paint, so they reflect the moment of
				// drawing.
				DateTime now = DateTime.Now;
				string tag = "<date>";
				if (text.Contains(tag))
				{
					text = text.Replace(tag, now.ToShortDateString());
				}
				tag = "<time>";
				if (text.Contains(tag))
				{
					text = text.Replace(tag, now.ToShortTimeString());
				}
				// "<scale:" has 7 characters, so tagStart + 7 is where the map name begins.
				// Example: "<scale:Map 1>" looks for a PrintableMap on the top page named "Map 1",
				// ignoring case and surrounding spaces, and swaps in its MapScaleText. Only the
				// first scale tag is looked up, and an unmatched name leaves the tag in the text.
				tag = "<scale:";
				int tagStart = text.IndexOf(tag);
				if (tagStart >= 0)
				{
					int tagEnd = text.IndexOf('>', tagStart);
					if (tagEnd > tagStart)
					{
						tag = text.Substring(tagStart, tagEnd - tagStart + 1);
						tagStart += 7;
						string mapName = text.Substring(tagStart, tagEnd - tagStart);
						for (int i = 0; i < base.TopPage.Controls.Count; i++)
						{
							if (base.TopPage.Controls[i] is PrintableMap map && AppHelpers.EqualsIgnoreCaseTrimmed(map.Name, mapName))
							{
								text = text.Replace(tag, map.MapScaleText);
								break;
							}
						}
					}
				}
			}
			RenderedText = text;
			MeasureTextBounds(text, layoutRect, font, format, graphics);
			// In text-capture mode this branch measures the raw text per character and draws no
			// text.
			if (IsSelected && Canvas != null && Canvas.IsCapturingText)
			{
				text = Text2;
				if (string.IsNullOrEmpty(text))
				{
					text = " ";
				}
				MeasureCharacterBounds(text, layoutRect, font, format, graphics);
			}
			else if (AppHelpers.ContainsHtmlTag(text))
			{
				GisDrawingContext context = new GisDrawingContext(graphics, base.Font, FontColor);
				TGIS_LabelAlignment alignment = TGIS_LabelAlignment.LeftJustify;
				if (horizontalAlign == HorizontalAlignment.Center)
				{
					alignment = TGIS_LabelAlignment.Center;
				}
				else if (horizontalAlign == HorizontalAlignment.Right)
				{
					alignment = TGIS_LabelAlignment.RightJustify;
				}
				HtmlLabelLayout layout = new HtmlLabelLayout(context, text, alignment, (int)layoutRect.Width, (int)layoutRect.Height);
				layout.Layout(0f, 0f);
				graphics.SetClip(layoutRect);
				if (format.LineAlignment == StringAlignment.Center)
				{
					layoutRect.Y += (layoutRect.Height - layout.Bounds().Height) / 2f;
				}
				else if (format.LineAlignment == StringAlignment.Far)
				{
					layoutRect.Y = layoutRect.Bottom - layout.Bounds().Height;
				}
				layout.Draw(layoutRect, 0.0, Point.Empty, 0, TGIS_Color.Black);
				graphics.ResetClip();
			}
			else
			{
				graphics.DrawString(text, font, brush, layoutRect, format);
			}
			// A sequence marker's description is drawn only when the canvas is locked and
			// drawDescription is set.
			if (drawDescription && Canvas != null && this is SequenceMarker && Canvas.IsLocked)
			{
				SequenceMarker marker = (SequenceMarker)this;
				if (!string.IsNullOrEmpty(marker.Description))
				{
					DrawDescriptionText(graphics, marker.Description, font, marker.DescColor, DescRect);
				}
			}
		}
	}

	/// <summary>
	/// Places the measured size inside layoutRect the way DrawString aligns it. Y is clamped to the
	/// top so overflowing text hangs downward. Example: center alignment, layout width 100 and
	/// measured width 40 give x 30 and stored bounds X 28, Width 44. Text of one character or fewer
	/// resets GlyphBounds and Lines to a single entry spanning the measurement.
	/// </summary>
	private void MeasureTextBounds(string text, RectangleF layoutRect, Font font, StringFormat format, Graphics graphics)
	{
		try
		{
			// Nothing is measured while the object has no top-level control.
			if (TopLevelControl == null)
			{
				return;
			}
			SizeF size = new SizeF(layoutRect.Width, layoutRect.Height);
			size = graphics.MeasureString(text, font, size, format);
			float x = 0f;
			float y = 0f;
			x = ((format.Alignment != StringAlignment.Near) ? ((format.Alignment != StringAlignment.Far) ? (layoutRect.Left + (layoutRect.Width - size.Width) / 2f) : (layoutRect.Right - size.Width)) : layoutRect.Left);
			y = ((format.LineAlignment != StringAlignment.Near) ? ((format.LineAlignment != StringAlignment.Far) ? (layoutRect.Top + (layoutRect.Height - size.Height) / 2f) : (layoutRect.Bottom - size.Height)) : layoutRect.Top);
			if (y < layoutRect.Top)
			{
				y = layoutRect.Top;
			}
			SetBounds(new RectangleF(x - 2f, y, size.Width + 4f, size.Height));
			UpdateHandleBounds();
			if (string.IsNullOrEmpty(text) || text.Length == 1)
			{
				GlyphBounds.Clear();
				Lines.Clear();
				RectangleF glyph = new RectangleF(x, y, size.Width, size.Height);
				GlyphBounds.Add(glyph);
				LineInfo item = new LineInfo
				{
					FirstGlyph = 0,
					GlyphCount = 1,
					Bounds = glyph
				};
				Lines.Add(item);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// GDI+ accepts at most 32 measurable character ranges per StringFormat, so characters are
	/// measured in chunks of 32, one range per character. Example: 70 characters are measured as
	/// 0–31, 32–63, then a 6-range array for 64–69.
	/// </summary>
	private void MeasureCharacterBounds(string text, RectangleF layoutRect, Font font, StringFormat format, Graphics graphics)
	{
		try
		{
			GlyphBounds.Clear();
			Lines.Clear();
			int offset = 0;
			int chunkSize = 32;
			CharacterRange[] ranges = new CharacterRange[32];
			while (true)
			{
				if (text.Length - offset < chunkSize)
				{
					chunkSize = text.Length - offset;
					ranges = new CharacterRange[chunkSize];
				}
				for (int j = 0; j < chunkSize; j++)
				{
					ranges[j] = new CharacterRange(j + offset, 1);
				}
				format.SetMeasurableCharacterRanges(ranges);
				Region[] regions = graphics.MeasureCharacterRanges(text, font, layoutRect, format);
				for (int j = 0; j < regions.Length; j++)
				{
					RectangleF bounds = regions[j].GetBounds(graphics);
					GlyphBounds.Add(bounds);
				}
				// When 32 or fewer characters were left, this chunk was the last.
				if (text.Length - offset <= 32)
				{
					break;
				}
				offset += 32;
			}
			// Lines are split by position: the first non-empty glyph sets a vertical midline, and
			// any later glyph whose top lies below the current midline starts a new line.
			int lineStart = 0;
			RectangleF glyph = GlyphBounds[0];
			int index = 0;
			while (glyph.IsEmpty)
			{
				index++;
				if (index >= GlyphBounds.Count)
				{
					break;
				}
				glyph = GlyphBounds[index];
			}
			float lineMiddle = glyph.Height / 2f + glyph.Top;
			int i;
			for (i = index; i < GlyphBounds.Count; i++)
			{
				// '\r' glyphs never start a line; the '\n' that follows them is the one tested.
				if (text[i] == '\r')
				{
					continue;
				}
				glyph = GlyphBounds[i];
				bool isLineFeed = text[i] == '\n';
				if (!(glyph.Top > lineMiddle))
				{
					continue;
				}
				lineMiddle = glyph.Height / 2f + glyph.Top;
				LineInfo item = new LineInfo();
				item.FirstGlyph = lineStart;
				// At a line feed, stepping back two skips the "\r\n" pair, so the line's right
				// edge comes from the last visible character.
				if (isLineFeed)
				{
					index = i - 2;
				}
				else
				{
					index = i - 1;
				}
				// Walks back over empty glyphs to find a real right edge, stopping at the line's
				// first glyph.
				for (glyph = GlyphBounds[index]; glyph.IsEmpty; glyph = GlyphBounds[index])
				{
					index--;
					if (index <= lineStart)
					{
						break;
					}
				}
				float right = glyph.Right;
				// A line that begins with '\r' takes its left edge from the next glyph.
				glyph = ((text[lineStart] != '\r') ? GlyphBounds[lineStart] : GlyphBounds[lineStart + 1]);
				item.Bounds.Y = glyph.Top;
				item.Bounds.Height = glyph.Height;
				item.Bounds.X = glyph.Left;
				item.Bounds.Width = right - glyph.Left;
				// If no positive width was found, the line is assumed to run to the layout's right
				// edge.
				if (item.Bounds.Width <= 0f)
				{
					item.Bounds.Width = layoutRect.Right - glyph.Left;
				}
				Lines.Add(item);
				if (isLineFeed)
				{
					lineStart = i - 1;
				}
				else
				{
					lineStart = i;
				}
				item.GlyphCount = lineStart - item.FirstGlyph - 1;
				// A wrapped line whose last character is a space that measured empty gets a 4-unit
				// box at the previous glyph's right edge. The previous glyph is narrowed by 4.
				if (lineStart > 2 && text[lineStart - 1] == ' ' && GlyphBounds[lineStart - 1].IsEmpty)
				{
					RectangleF previous = GlyphBounds[lineStart - 2];
					RectangleF space = GlyphBounds[lineStart - 1];
					space.X = previous.Right;
					space.Y = previous.Y;
					space.Height = previous.Height;
					space.Width = 4f;
					GlyphBounds[lineStart - 1] = space;
					previous.Width -= 4f;
					GlyphBounds[lineStart - 2] = previous;
				}
			}
			// The remaining glyphs from lineStart to the end form the last line.
			LineInfo lastLine = new LineInfo();
			lastLine.FirstGlyph = lineStart;
			lastLine.GlyphCount = i - lineStart;
			index = i - 1;
			for (glyph = GlyphBounds[index]; glyph.IsEmpty; glyph = GlyphBounds[index])
			{
				index--;
				if (index == lineStart)
				{
					break;
				}
			}
			lastLine.Bounds.Y = glyph.Top;
			lastLine.Bounds.Height = glyph.Height;
			float lastRight = glyph.Right;
			glyph = ((text[lineStart] != '\r') ? GlyphBounds[lineStart] : GlyphBounds[lineStart + 1]);
			lastLine.Bounds.X = glyph.Left;
			lastLine.Bounds.Width = lastRight - glyph.Left;
			Lines.Add(lastLine);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Re-runs both measurements on the raw text (a single space when empty), using the same scale,
	/// format and text area as drawing, so glyph indexes match Text2. It needs both a canvas and a
	/// top page.
	/// </summary>
	private void RemeasureText()
	{
		if (Canvas == null || base.TopPage == null)
		{
			return;
		}
		try
		{
			string text = Text2;
			if (string.IsNullOrEmpty(text))
			{
				text = " ";
			}
			Graphics graphics = Canvas.GetDrawingGraphics();
			if (graphics != null)
			{
				DpiScale scale = new DpiScale(graphics.DpiX, graphics.DpiY);
				Font font = scale.ScaleFont(base.Font);
				StringFormat format = CreateStringFormat(font.Size);
				RectangleF layoutRect = GetBoundsFor(scale);
				layoutRect = GetTextArea(layoutRect, graphics.DpiX, 1f);
				MeasureTextBounds(text, layoutRect, font, format, graphics);
				MeasureCharacterBounds(text, layoutRect, font, format, graphics);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// offset is one unit at 96 dpi scaled by dpi; for example, 144 dpi gives 1.5. Round shapes
	/// shrink to an inscribed area. Example for a circle of side 100: h = 100/√2 ≈ 70.71, margin ≈
	/// 9.76, h ≈ 80.47, so the area is an 80.47-unit square inset by about 9.76 on each side.
	/// </summary>
	private RectangleF GetTextArea(RectangleF area, float dpi, float scaleFactor)
	{
		float offset = 1f * dpi * scaleFactor / 96f;
		if (ShapeType == TShape.Circle)
		{
			if (this is SequenceMarker marker)
			{
				// A sequence marker is only nudged down by one offset. It is also nudged right
				// when its number is below 10 and it has no selected style.
				area = ((marker.Sequence >= 10 || marker.SelectedStyle != null) ? new RectangleF(area.Left, area.Top + offset, area.Width, area.Height) : new RectangleF(area.Left + offset, area.Top + offset, area.Width, area.Height));
			}
			else
			{
				area = GetSquareBounds(area);
				float height = (float)Math.Sqrt(area.Height * area.Height / 2f);
				float margin = (area.Height - height) / 3f;
				height += margin;
				float width = height;
				margin = (area.Height - height) / 2f;
				area = new RectangleF(area.Left + margin, area.Top + margin, width, height);
			}
		}
		else if (ShapeType == TShape.Ellipse)
		{
			float height = (float)Math.Sqrt(area.Height * area.Height / 2f);
			float margin = (area.Height - height) / 3f;
			height += margin;
			// The ellipse uses the circle calculation on the height, and the width keeps the
			// ellipse's aspect ratio.
			float width = area.Width * height / area.Height;
			area = new RectangleF(area.Left + (area.Width - width) / 2f, area.Top + (area.Height - height) / 2f, width, height);
		}
		return area;
	}

	/// <summary>
	/// Converts textBounds into view coordinates using the canvas source and view rectangles and
	/// Zoom. Without a canvas, handleBounds keeps its previous value.
	/// </summary>
	public void UpdateHandleBounds()
	{
		if (Canvas != null)
		{
			float x = Canvas.ViewRect.X + (Canvas.ViewRect.X - (Canvas.SourceRect.X - GetBounds2().X) * Canvas.ViewRect.Width) / Canvas.SourceRect.Width;
			float y = Canvas.ViewRect.Y + (Canvas.ViewRect.Y - (Canvas.SourceRect.Y - GetBounds2().Y) * Canvas.ViewRect.Height) / Canvas.SourceRect.Height;
			handleBounds = new RectangleF(x, y, GetBounds2().Width * Canvas.Zoom, GetBounds2().Height * Canvas.Zoom);
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		CalloutShape callout = null;
		CalloutArrowShape arrowCallout = null;
		// CalloutArrowShape is tested first because it is also a CalloutShape. It gets both the
		// anchor point and the arrow type.
		if (this is CalloutArrowShape)
		{
			arrowCallout = (CalloutArrowShape)this;
			callout = (CalloutArrowShape)this;
			writer.WriteStartElement("CalloutA");
		}
		else if (this is CalloutShape)
		{
			callout = (CalloutShape)this;
			writer.WriteStartElement("Callout");
		}
		else
		{
			writer.WriteStartElement("Textbox");
		}
		base.WriteXml(writer);
		TPrintObject.WriteFontXml(writer, base.Font, FontStyle.GetFontSize());
		writer.WriteStartElement("HAlign");
		writer.WriteString(HorizontalAlign.ToString());
		writer.WriteEndElement();
		writer.WriteStartElement("VAlign");
		writer.WriteString(VerticalAlign.ToString());
		writer.WriteEndElement();
		writer.WriteStartElement("Text");
		WriteTextElement(writer, Text2);
		writer.WriteEndElement();
		writer.WriteStartElement("Color");
		// The font color is stored as its signed ARGB integer, which ReadXml turns back with
		// Color.FromArgb.
		writer.WriteString(FontColor.ToArgb().ToString());
		writer.WriteEndElement();
		if (callout != null)
		{
			writer.WriteStartElement("AnchorPoint");
			writer.WriteString(callout.GetAnchorPoint().ToPlainString());
			writer.WriteEndElement();
		}
		if (arrowCallout != null)
		{
			writer.WriteStartElement("arrowType");
			writer.WriteString(arrowCallout.ArrowType.ToString());
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Null is written as empty. Non-empty text is encrypted first; empty text stays empty, so
	/// ReadTextElement has nothing to decrypt.
	/// </summary>
	public static void WriteTextElement(XmlWriter writer, string value)
	{
		if (writer != null)
		{
			if (value == null)
			{
				value = string.Empty;
			}
			if (!string.IsNullOrEmpty(value))
			{
				value = StringEncryptor.EncryptString(value, "set to something better");
			}
			writer.WriteString(value);
		}
	}

	/// <summary>
	/// Inverse of WriteTextElement: empty content is returned as-is, and anything else is decrypted
	/// with the same key.
	/// </summary>
	public static string ReadTextElement(XmlReader reader)
	{
		string content = reader.ReadElementContentAsString();
		if (content == null)
		{
			content = string.Empty;
		}
		if (!string.IsNullOrEmpty(content))
		{
			content = StringEncryptor.DecryptString(content, "set to something better");
		}
		return content;
	}

	/// <summary>
	/// Proceeds only when positioned on a Textbox, Callout or CalloutA element. Read steps inside
	/// it, the base consumes its own elements, and then child elements are handled in any order
	/// until a non-element node is reached.
	/// </summary>
	public override void ReadXml(XmlReader reader, StringBuilder errors)
	{
		if (reader.NodeType != XmlNodeType.Element || (!(reader.Name == "Textbox") && !(reader.Name == "Callout") && !(reader.Name == "CalloutA")))
		{
			return;
		}
		reader.Read();
		base.ReadXml(reader, errors);
		while (reader.NodeType == XmlNodeType.Element)
		{
			switch (reader.Name)
			{
			case "Text":
				// Text goes through the setter, so tags are resolved on load. The alignments below
				// are written straight to their fields.
				Text2 = ReadTextElement(reader);
				break;
			case ele_font:
			{
				Font = TPrintObject.ReadFontXml(reader, errors, base.Name, out TFontSize fontSize);
				// The font size is applied only when the stored value differs from the default.
				if (fontSize != default(TFontSize))
				{
					FontStyle.SetFontSize(fontSize);
				}
				break;
			}
			case "Color":
			{
				string s = reader.ReadElementContentAsString();
				// Convert.ToInt32 here and Enum.Parse below throw on unexpected text; this method
				// does not catch those exceptions.
				FontColor = Color.FromArgb(Convert.ToInt32(s));
				break;
			}
			case "VAlign":
			{
				string s = reader.ReadElementContentAsString();
				verticalAlign = (VAlign)Enum.Parse(typeof(VAlign), s);
				break;
			}
			case "HAlign":
			{
				string s = reader.ReadElementContentAsString();
				horizontalAlign = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), s);
				break;
			}
			case "AnchorPoint":
			{
				string s = reader.ReadElementContentAsString();
				if (this is CalloutShape callout)
				{
					callout.SetAnchorPoint(new FloatPoint(s));
				}
				break;
			}
			case "arrowType":
			{
				string s = reader.ReadElementContentAsString();
				if (this is CalloutArrowShape arrowCallout)
				{
					arrowCallout.ArrowType = (ArrowType)Enum.Parse(typeof(ArrowType), s);
				}
				break;
			}
			default:
				// Unknown elements are reported in errors and their content is read past, so the
				// loop can continue.
				errors.AppendFormat(TPrintObject.err_badAttr, "Textbox", base.Name, reader.Name);
				reader.ReadElementContentAsString();
				break;
			}
		}
	}

	/// <summary>
	/// Acts only while this object is selected and the canvas is in text editing. Deletion and
	/// navigation keys, and Tab without Ctrl, are routed to HandleKeyDown and marked handled; Space
	/// is only marked handled.
	/// </summary>
	protected override void OnKeyDown(KeyEventArgs e)
	{
		if (!IsSelected || Canvas == null || !Canvas.IsTextEditing)
		{
			return;
		}
		switch (e.KeyCode)
		{
		case Keys.Back:
		case Keys.Delete:
			HandleKeyDown(e.KeyData);
			e.Handled = true;
			break;
		case Keys.Tab:
			if ((e.Modifiers & Keys.Control) == 0)
			{
				HandleKeyDown(e.KeyData);
				e.Handled = true;
			}
			break;
		case Keys.Space:
			e.Handled = true;
			break;
		case Keys.PageUp:
		case Keys.PageDown:
		case Keys.End:
		case Keys.Home:
			HandleKeyDown(e.KeyData);
			e.Handled = true;
			break;
		}
		base.OnKeyDown(e);
	}

	/// <summary>
	/// Printable characters and tab are inserted. Other control characters are ignored here,
	/// because keys such as Back and Enter are handled by key code in HandleKeyDown.
	/// </summary>
	protected override void HandleKeyPress(KeyPressEventArgs e)
	{
		if (IsSelected && Canvas != null && Canvas.IsTextEditing)
		{
			if (!e.Handled)
			{
				e.Handled = true;
				if (!char.IsControl(e.KeyChar) || e.KeyChar == '\t')
				{
					char keyChar = e.KeyChar;
					string value = keyChar.ToString() ?? "";
					InsertText(value);
				}
			}
			base.HandleKeyPress(e);
		}
	}

	/// <summary>
	/// Modifiers must match Control exactly. For example, Ctrl+Shift+Left yields Control|Shift,
	/// which is not Control, so it runs MoveLeft. Alt alone ignores the key. The gate also
	/// guarantees Canvas is non-null for the helpers below, which dereference it unchecked.
	/// </summary>
	protected override void HandleKeyDown(Keys keyData)
	{
		if (!IsSelected || Canvas == null || !Canvas.IsTextEditing)
		{
			return;
		}
		Keys keyCode = keyData & Keys.KeyCode;
		Keys modifiers = keyData & Keys.Modifiers;
		if (modifiers == Keys.Alt)
		{
			return;
		}
		switch (keyCode)
		{
		case Keys.End:
			if (modifiers == Keys.Control)
			{
				MoveToTextEnd();
			}
			else
			{
				MoveToLineEnd();
			}
			break;
		case Keys.Home:
			if (modifiers == Keys.Control)
			{
				MoveToTextStart();
			}
			else
			{
				MoveToLineStart();
			}
			break;
		case Keys.Left:
			if (modifiers == Keys.Control)
			{
				MoveWordLeft();
			}
			else
			{
				MoveLeft();
			}
			break;
		case Keys.Up:
			MoveUp();
			break;
		case Keys.Right:
			if (modifiers == Keys.Control)
			{
				MoveWordRight();
			}
			else
			{
				MoveRight();
			}
			break;
		case Keys.Down:
			MoveDown();
			break;
		case Keys.Delete:
			if (modifiers == Keys.Control)
			{
				DeleteWordForward();
			}
			else
			{
				DeleteForward();
			}
			break;
		case Keys.Return:
			InsertNewLine();
			break;
		case Keys.Back:
			if (modifiers == Keys.Control)
			{
				DeleteWordBackward();
			}
			else
			{
				DeleteBackward();
			}
			break;
		case Keys.A:
			if (modifiers == Keys.Control)
			{
				SelectAllText();
			}
			break;
		case Keys.C:
			if (modifiers == Keys.Control)
			{
				CopySelection();
			}
			break;
		case Keys.X:
			if (modifiers == Keys.Control)
			{
				CutSelection();
			}
			break;
		case Keys.V:
			if (modifiers == Keys.Control)
			{
				PasteText();
			}
			break;
		}
	}

	/// <summary>
	/// Sets the caret index without moving the canvas caret. Any selection is collapsed, and the
	/// canvas refreshes only if there was one.
	/// </summary>
	internal void SetCaretPosition(int position)
	{
		selectionStart = position;
		if (selectionLength != 0)
		{
			selectionLength = 0;
			if (Canvas != null)
			{
				Canvas.Refresh();
			}
		}
	}

	/// <summary>
	/// Empty text is simply replaced by the value, with the caret after it. Otherwise the insertion
	/// index is the caret, plus one when the caret sits on the trailing edge (after that
	/// character). At or past the end the value is appended; in the middle, any selection is
	/// deleted first.
	/// </summary>
	private void InsertText(string value)
	{
		bool appendedNewLine = false;
		if (Canvas == null || string.IsNullOrEmpty(value))
		{
			return;
		}
		if (!Canvas.IsTextEditing)
		{
			return;
		}
		if (string.IsNullOrEmpty(Text2))
		{
			SetTextAndRefresh(value);
			SetSelectionStart(value.Length);
			selectionLength = 0;
			Refresh();
			return;
		}
		int position = GetSelectionStart();
		if (Canvas.CaretAtTrailingEdge)
		{
			position++;
		}
		if (position >= Text2.Length)
		{
			SetTextAndRefresh(Text2 + value);
			appendedNewLine = value == "\r\n";
		}
		else
		{
			if (selectionLength > 0)
			{
				DeleteRange(selectionStart, selectionLength);
			}
			SetTextAndRefresh(Text2.Insert(position, value));
		}
		selectionLength = 0;
		position += value.Length;
		SetSelectionStart(position);
		// After appending "\r\n" at the end, if the character before the new pair is not '\n', a
		// second pair is appended and the caret is placed on its '\r'. Example: "ab" becomes
		// "ab\r\n"; index 1 holds 'b', so the text becomes "ab\r\n\r\n" and the caret moves to
		// index 4.
		if (appendedNewLine)
		{
			string text = Text2;
			int index = text.Length - 1 - "\r\n".Length;
			if (index > 0 && text[index] != '\n')
			{
				SetTextAndRefresh(Text2 + value);
				position = Text2.Length - 2;
				selectionStart = position;
				if (Canvas != null)
				{
					Canvas.CaretAtTrailingEdge = false;
					Canvas.SetCaretIndex(position, true);
				}
			}
		}
		Refresh();
	}

	/// <summary>
	/// Moves to the first glyph of the line holding the caret. When no line contains the caret, for
	/// example past the last glyph, nothing happens.
	/// </summary>
	private void MoveToLineStart()
	{
		int position = selectionStart;
		for (int i = 0; i < Lines.Count; i++)
		{
			if (position >= Lines[i].FirstGlyph && position < Lines[i].FirstGlyph + Lines[i].GlyphCount)
			{
				position = Lines[i].FirstGlyph;
				Canvas.CaretAtTrailingEdge = false;
				Canvas.SetCaretIndex(position, true);
				break;
			}
		}
	}

	private void MoveToTextStart()
	{
		Canvas.CaretAtTrailingEdge = false;
		Canvas.SetCaretIndex(0, true);
	}

	/// <summary>
	/// Moves to the line's last glyph with the trailing edge set, which puts the caret after that
	/// glyph.
	/// </summary>
	private void MoveToLineEnd()
	{
		int position = selectionStart;
		for (int i = 0; i < Lines.Count; i++)
		{
			if (position >= Lines[i].FirstGlyph && position < Lines[i].FirstGlyph + Lines[i].GlyphCount)
			{
				position = Lines[i].FirstGlyph + Lines[i].GlyphCount - 1;
				Canvas.CaretAtTrailingEdge = true;
				Canvas.SetCaretIndex(position, true);
				break;
			}
		}
	}

	/// <summary>
	/// Normally sets the index to Text2.Length with the trailing edge. Example: "ab" gives 2. Text
	/// ending in "\r\n" instead sets the caret on the '\r' with the trailing edge; for "ab\r\n"
	/// that is index 2.
	/// </summary>
	private void MoveToTextEnd()
	{
		int position;
		if (Text2 == null)
		{
			position = 0;
		}
		else
		{
			position = Text2.Length - 1;
			if (position < 0)
			{
				position = 0;
			}
			if (position > 0 && position < Text2.Length)
			{
				position = ((Text2[position] != '\n' || Text2[position - 1] != '\r') ? (position + 1) : (position - 1));
			}
		}
		Canvas.CaretAtTrailingEdge = true;
		Canvas.SetCaretIndex(position, true);
	}

	/// <summary>
	/// When the caret is on a trailing edge, moving left keeps the index and only clears the edge
	/// flag, so the caret moves to before the same character. A '\n' landed on is moved back to its
	/// '\r'.
	/// </summary>
	private void MoveLeft()
	{
		int position = selectionStart;
		if (!Canvas.CaretAtTrailingEdge)
		{
			position--;
		}
		if (!string.IsNullOrEmpty(Text2) && position >= 0)
		{
			if (position >= Text2.Length)
			{
				position = Text2.Length - 1;
			}
			if (Text2[position] == '\n' && position > 0 && Text2[position - 1] == '\r')
			{
				position--;
			}
			Canvas.CaretAtTrailingEdge = false;
			Canvas.SetCaretIndex(position, true);
		}
	}

	private void MoveWordLeft()
	{
		int position = FindPreviousWordStart();
		Canvas.CaretAtTrailingEdge = false;
		Canvas.SetCaretIndex(position, true);
	}

	/// <summary>
	/// Moves back over whitespace, then over a run of letters and digits, or a run of punctuation,
	/// or a single other character. Example: in "foo, bar" from 5, the space takes it to 4 and the
	/// comma to 3, so the result is 3.
	/// </summary>
	private int FindPreviousWordStart()
	{
		int position = selectionStart;
		if (selectionStart > 0 && Text2 != null)
		{
			if (position > Text2.Length)
			{
				position = Text2.Length;
			}
			if (char.IsWhiteSpace(Text2[position - 1]))
			{
				while (position > 0 && char.IsWhiteSpace(Text2[position - 1]))
				{
					position--;
				}
			}
			if (position > 0)
			{
				if (char.IsLetterOrDigit(Text2[position - 1]))
				{
					while (position > 0 && char.IsLetterOrDigit(Text2[position - 1]))
					{
						position--;
					}
				}
				else if (position > 0 && char.IsPunctuation(Text2[position - 1]))
				{
					while (position > 0 && char.IsPunctuation(Text2[position - 1]))
					{
						position--;
					}
				}
				else
				{
					position--;
				}
			}
			if (Text2[position] == '\n' && position > 0 && Text2[position - 1] == '\r')
			{
				position--;
			}
			return position;
		}
		return position;
	}

	/// <summary>
	/// Steps one index right. At the end it clamps to the last character and sets the trailing
	/// edge. Landing on the '\n' of a "\r\n" pair steps past it.
	/// </summary>
	private void MoveRight()
	{
		int position = selectionStart + 1;
		if (!string.IsNullOrEmpty(Text2))
		{
			if (position >= Text2.Length)
			{
				position = Text2.Length - 1;
				Canvas.CaretAtTrailingEdge = true;
			}
			if (Text2[position] == '\n' && position > 0 && Text2[position - 1] == '\r')
			{
				position++;
			}
			Canvas.SetCaretIndex(position, true);
		}
	}

	private void MoveWordRight()
	{
		int position = FindNextWordStart();
		Canvas.SetCaretIndex(position, true);
	}

	/// <summary>
	/// Moves forward over a run of the same class, then over whitespace, never past Length − 1.
	/// Example: in "foo, bar" from 0 the result is 3 (the comma); from 3 it is 5.
	/// </summary>
	private int FindNextWordStart()
	{
		int position = selectionStart;
		if (Text2 != null && selectionStart < Text2.Length)
		{
			if (position < 0)
			{
				position = 0;
			}
			if (position < Text2.Length - 1)
			{
				if (char.IsLetterOrDigit(Text2[position]))
				{
					for (position++; position < Text2.Length - 1 && char.IsLetterOrDigit(Text2[position]); position++)
					{
					}
				}
				else if (char.IsPunctuation(Text2[position]))
				{
					for (position++; position < Text2.Length - 1 && char.IsPunctuation(Text2[position]); position++)
					{
					}
				}
				else
				{
					position++;
				}
			}
			if (position < Text2.Length - 1 && char.IsWhiteSpace(Text2[position]))
			{
				position++;
				while (position < Text2.Length - 1 && char.IsWhiteSpace(Text2[position]))
				{
					position++;
				}
			}
			return position;
		}
		return position;
	}

	private void MoveUp()
	{
		MoveVertical(moveUp: true);
	}

	/// <summary>
	/// Finds the caret's line, with a caret past the measured glyphs counting as the last line,
	/// then steps one line. It picks the column from scrollX: left of the line gives the first
	/// glyph, right of it gives the last glyph with the trailing edge. Otherwise the containing
	/// glyph is chosen, snapping to its nearer side. If no glyph contains scrollX, the caret index
	/// is left unchanged.
	/// </summary>
	private void MoveVertical(bool moveUp)
	{
		int line = 0;
		int position = selectionStart;
		bool trailing = false;
		if (position >= GlyphBounds.Count)
		{
			line = Lines.Count - 1;
		}
		else
		{
			for (int i = 0; i < Lines.Count; i++)
			{
				if (Lines[i].FirstGlyph <= selectionStart && selectionStart < Lines[i].FirstGlyph + Lines[i].GlyphCount)
				{
					line = i;
					break;
				}
			}
		}
		if (moveUp)
		{
			if (line <= 0)
			{
				return;
			}
			line--;
		}
		else
		{
			if (line >= Lines.Count - 1)
			{
				return;
			}
			line++;
		}
		if (scrollX <= Lines[line].Bounds.Left)
		{
			position = Lines[line].FirstGlyph;
		}
		else if (scrollX >= Lines[line].Bounds.Right)
		{
			trailing = true;
			position = Lines[line].FirstGlyph + Lines[line].GlyphCount - 1;
		}
		else
		{
			for (int i = 0; i < Lines[line].GlyphCount; i++)
			{
				int glyphIndex = Lines[line].FirstGlyph + i;
				if (GlyphBounds[glyphIndex].Left <= scrollX && scrollX <= GlyphBounds[glyphIndex].Right)
				{
					if (scrollX - GlyphBounds[glyphIndex].Left < GlyphBounds[glyphIndex].Right - scrollX)
					{
						position = glyphIndex;
					}
					else if (i == Lines[line].GlyphCount - 1)
					{
						position = glyphIndex;
						trailing = true;
					}
					else
					{
						position = glyphIndex + 1;
					}
					break;
				}
			}
		}
		if (position > 0 && position < GlyphBounds.Count && Text2[position] == '\n' && Text2[position - 1] == '\r')
		{
			position--;
			trailing = false;
		}
		Canvas.CaretAtTrailingEdge = trailing;
		Canvas.SetCaretIndex(position, false);
	}

	private void MoveDown()
	{
		MoveVertical(moveUp: false);
	}

	/// <summary>
	/// Deletes the selection, or one character at the caret. Nothing is deleted when the caret sits
	/// after the final character.
	/// </summary>
	private void DeleteForward()
	{
		string text = Text2;
		if (text != null && selectionStart < text.Length && (selectionStart != text.Length - 1 || !Canvas.CaretAtTrailingEdge))
		{
			DeleteRange(selectionStart, (selectionLength <= 1) ? 1 : selectionLength);
		}
	}

	/// <summary>
	/// Clamps the range and widens it so a "\r\n" pair at either end is removed whole. A zero or
	/// negative length still deletes one character. Example: "a\r\nb" with DeleteRange(2, 1) starts
	/// on the '\n', widens to start 1 and length 2, and gives "ab". The caret ends at start with
	/// the selection collapsed.
	/// </summary>
	private void DeleteRange(int start, int length)
	{
		if (string.IsNullOrEmpty(Text2))
		{
			return;
		}
		string text = Text2;
		if (start < 0)
		{
			start = 0;
		}
		if (start >= Text2.Length)
		{
			return;
		}
		int end = start + length;
		if (end > text.Length)
		{
			end = text.Length;
		}
		length = end - start;
		if (end > start)
		{
			end--;
		}
		if (length < 1)
		{
			length = 1;
		}
		if (text[start] == '\n' && start - 1 >= 0 && text[start - 1] == '\r')
		{
			start--;
			length++;
		}
		if (text[end] == '\r' && end + 1 < text.Length && text[end + 1] == '\n')
		{
			length++;
		}
		text = text.Remove(start, length);
		SetTextAndRefresh(text);
		if (start >= text.Length)
		{
			Canvas.CaretAtTrailingEdge = true;
		}
		else
		{
			Canvas.CaretAtTrailingEdge = false;
		}
		SetSelectionStart(start);
		selectionLength = 0;
		Refresh();
	}

	/// <summary>
	/// Deletes from the caret up to where Ctrl+Right would land.
	/// </summary>
	private void DeleteWordForward()
	{
		int length = FindNextWordStart();
		length -= selectionStart;
		if (length > 0)
		{
			DeleteRange(selectionStart, length);
		}
	}

	private void InsertNewLine()
	{
		InsertText("\r\n");
	}

	/// <summary>
	/// A selection longer than one character is deleted as a whole. Otherwise one character goes:
	/// the one before the caret, the one at the caret index when the caret is on its trailing edge,
	/// or the last character when the caret is at or past the end.
	/// </summary>
	private void DeleteBackward()
	{
		if (Text2 == null)
		{
			return;
		}
		int start;
		int length;
		if (selectionLength > 1)
		{
			start = selectionStart;
			length = selectionLength;
		}
		else
		{
			if (selectionStart <= 0)
			{
				return;
			}
			if (selectionStart >= Text2.Length)
			{
				start = Text2.Length - 1;
			}
			else
			{
				start = ((!Canvas.CaretAtTrailingEdge) ? (selectionStart - 1) : selectionStart);
			}
			length = 1;
		}
		DeleteRange(start, length);
	}

	/// <summary>
	/// Deletes from where Ctrl+Left would land up to the caret.
	/// </summary>
	private void DeleteWordBackward()
	{
		int start = FindPreviousWordStart();
		if (start < selectionStart)
		{
			DeleteRange(start, selectionStart - start);
		}
	}

	private void SelectAllText()
	{
		if (!string.IsNullOrEmpty(Text2))
		{
			selectionStart = 0;
			selectionLength = Text2.Length;
			if (Canvas != null)
			{
				Canvas.Refresh();
			}
		}
	}

	/// <summary>
	/// Copies the selected part of the raw text, so tags are copied unresolved.
	/// </summary>
	private void CopySelection()
	{
		if (string.IsNullOrEmpty(Text2))
		{
			return;
		}
		if (selectionStart >= 0 && selectionStart < Text2.Length && selectionLength > 0)
		{
			Clipboard.SetText(Text2.Substring(selectionStart, selectionLength));
		}
	}

	private void CutSelection()
	{
		if (string.IsNullOrEmpty(Text2))
		{
			return;
		}
		if (selectionStart >= 0 && selectionStart < Text2.Length && selectionLength > 0)
		{
			Clipboard.SetText(Text2.Substring(selectionStart, selectionLength));
			DeleteRange(selectionStart, selectionLength);
		}
	}

	/// <summary>
	/// Pasted text goes through InsertText, so it follows the same insertion and selection rules,
	/// and its line breaks are kept as-is.
	/// </summary>
	private void PasteText()
	{
		if (AppHelpers.ClipboardHasText())
		{
			string clipboardText = Clipboard.GetText();
			InsertText(clipboardText);
		}
	}

	/// <summary>
	/// Orders the two ends first. For example, (9, 4) gives start 4 and length 5.
	/// </summary>
	internal void SetSelection(int start, int end)
	{
		if (start > end)
		{
			int swap = start;
			start = end;
			end = swap;
		}
		selectionStart = start;
		selectionLength = end - start;
		Canvas.Refresh();
	}
}
