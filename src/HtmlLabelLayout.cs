/*
 * Lays out and draws a map label written in a small HTML-like markup. The constructor parses Text
 * into a flat list of runs by calling ParseNextSegment repeatedly; each call consumes one word,
 * entity, tag or whitespace stretch starting at Position. Tags change the canvas font, the case
 * modes or the space mode, and later runs are created under those settings. If the markup is
 * malformed, the whole text is reparsed as plain text by ParsePlainSegment. WrapLines then places
 * runs into lines under MaxWidth and MaxHeight, and UpdateContentSize records the content size;
 * callers then run Layout to position runs and compute padding, and Draw to paint with alignment,
 * halo and rotation. The canvas font is shared state, and Parse and DrawLines each save it and
 * restore it when they finish.
 */
using System;
using System.Drawing;
using System.Text;

using TatukGIS.RTL;
using TatukGIS.NDK;

public class HtmlLabelLayout
{
	/// <summary>
	/// Starts as the content size at the origin after construction; Layout replaces it with the
	/// rectangle grown by margins and descent, and Bounds returns whichever was set last.
	/// </summary>
	internal RectangleF LayoutBounds;

	internal GisDrawingContext Canvas;

	/// <summary>
	/// Lines built by WrapLines from Runs in text order; trailing lines that exceed MaxHeight are
	/// deleted from here.
	/// </summary>
	internal TObjectList<TextLine> Lines;

	internal TGIS_LabelAlignment Alignment;

	/// <summary>
	/// Name/value pairs of the tag being parsed, with names uppercased by FlushAttribute. It is
	/// cleared at the start of every segment, so ApplyFontTag and ApplyRgbTag see only the current
	/// tag's attributes.
	/// </summary>
	internal TStringList Attributes;

	/// <summary>
	/// Font in effect before the latest FONT or FNT tag. It holds one level only, so a closing tag
	/// restores whatever the most recent opening tag saved.
	/// </summary>
	internal TGIS_Font SavedFont;

	/// <summary>
	/// Color in effect before the latest CLR tag, restored by /CLR; one level, like SavedFont.
	/// </summary>
	internal TGIS_Color SavedColor;

	/// <summary>
	/// Flat sequence of runs from parsing, in text order: words, space runs, line breaks and tag
	/// output. WrapLines reads it by index.
	/// </summary>
	internal TObjectList<TextRun> Runs;

	/// <summary>
	/// Width limit that WrapLines uses to break lines and shorten runs.
	/// </summary>
	internal float MaxWidth;

	/// <summary>
	/// Height limit used by WrapLines to drop trailing lines.
	/// </summary>
	internal float MaxHeight;

	internal float ContentWidth;

	internal float ContentHeight;

	/// <summary>
	/// Index of the next character of Text to read. Both parsers share it; Parse resets it, and
	/// AdvanceParseChar and AdvanceWrapChar move it forward.
	/// </summary>
	internal int Position;

	/// <summary>
	/// Set by ParseNextSegment on malformed markup, which makes Parse reparse everything as plain
	/// text.
	/// </summary>
	internal bool HasError;

	internal string Text;

	/// <summary>
	/// Set by UCP and SCP tags. While on, word characters are upper- or lower-cased as they are
	/// buffered, and UpperCaseMode is checked first.
	/// </summary>
	internal bool UpperCaseMode;

	internal bool LowerCaseMode;

	internal bool NonBreakingSpaces;

	/// <summary>
	/// Inner padding computed by Layout and applied by Draw; zero until Layout runs.
	/// </summary>
	private float paddingX;

	private float paddingY;

	public RectangleF Bounds()
	{
		return this.LayoutBounds;
	}

	internal HtmlLabelLayout(GisDrawingContext canvas, string text, TGIS_LabelAlignment alignment, int maxWidth, int maxHeight)
	{
		this.Canvas = canvas;
		this.Text = text;
		this.Alignment = alignment;
		this.MaxWidth = (float) maxWidth;
		this.MaxHeight = (float) maxHeight;
		this.UpperCaseMode = false;
		this.LowerCaseMode = false;
		this.NonBreakingSpaces = false;
		this.Lines = new TObjectList<TextLine>(true);
		this.Attributes = new TStringList();
		this.SavedFont = new TGIS_Font();
		this.Runs = new TObjectList<TextRun>();
		// The order matters: WrapLines reads the Runs that Parse fills, and UpdateContentSize
		// reads the Lines that WrapLines builds.
		this.Parse();
		this.WrapLines();
		this.UpdateContentSize();
	}

	/// <summary>
	/// Maps a UTF-16 code unit to an index for the code range it falls in, testing ranges in
	/// ascending order; codes in none of them give 0. ParseNextSegment compares these indexes to
	/// end a word where they change. Example: 'A' (65) gives 1 and 'é' (233) gives 2, so "Aé" is
	/// split into two runs.
	/// </summary>
	internal static int GetUnicodeBlockIndex(char character)
	{
		int code = character;
		if (code >= 0 && code <= 127)
		{
			return 1;
		}
		if (code >= 128 && code <= 255)
		{
			return 2;
		}
		if (code >= 256 && code <= 383)
		{
			return 3;
		}
		if (code >= 384 && code <= 591)
		{
			return 4;
		}
		if (code >= 592 && code <= 687)
		{
			return 5;
		}
		if (code >= 688 && code <= 767)
		{
			return 6;
		}
		if (code >= 768 && code <= 879)
		{
			return 7;
		}
		if (code >= 880 && code <= 1023)
		{
			return 8;
		}
		if (code >= 1024 && code <= 1279)
		{
			return 9;
		}
		if (code >= 1280 && code <= 1327)
		{
			return 10;
		}
		if (code >= 1328 && code <= 1423)
		{
			return 11;
		}
		if (code >= 1424 && code <= 1535)
		{
			return 12;
		}
		if (code >= 1536 && code <= 1791)
		{
			return 13;
		}
		if (code >= 1792 && code <= 1871)
		{
			return 14;
		}
		if (code >= 1920 && code <= 1983)
		{
			return 15;
		}
		if (code >= 2304 && code <= 2431)
		{
			return 16;
		}
		if (code >= 2432 && code <= 2559)
		{
			return 17;
		}
		if (code >= 2560 && code <= 2687)
		{
			return 18;
		}
		if (code >= 2688 && code <= 2815)
		{
			return 19;
		}
		if (code >= 2816 && code <= 2943)
		{
			return 20;
		}
		if (code >= 2944 && code <= 3071)
		{
			return 21;
		}
		if (code >= 3072 && code <= 3199)
		{
			return 22;
		}
		if (code >= 3200 && code <= 3327)
		{
			return 23;
		}
		if (code >= 3328 && code <= 3455)
		{
			return 24;
		}
		if (code >= 3456 && code <= 3583)
		{
			return 25;
		}
		if (code >= 3584 && code <= 3711)
		{
			return 26;
		}
		if (code >= 3712 && code <= 3839)
		{
			return 27;
		}
		if (code >= 3840 && code <= 4095)
		{
			return 28;
		}
		if (code >= 4096 && code <= 4255)
		{
			return 29;
		}
		if (code >= 4256 && code <= 4351)
		{
			return 30;
		}
		if (code >= 4352 && code <= 4607)
		{
			return 31;
		}
		if (code >= 4608 && code <= 4991)
		{
			return 32;
		}
		if (code >= 5024 && code <= 5119)
		{
			return 33;
		}
		if (code >= 5120 && code <= 5759)
		{
			return 34;
		}
		if (code >= 5760 && code <= 5791)
		{
			return 35;
		}
		if (code >= 5792 && code <= 5887)
		{
			return 36;
		}
		if (code >= 5888 && code <= 5919)
		{
			return 37;
		}
		if (code >= 5920 && code <= 5951)
		{
			return 38;
		}
		if (code >= 5952 && code <= 5983)
		{
			return 39;
		}
		if (code >= 5984 && code <= 6015)
		{
			return 40;
		}
		if (code >= 6016 && code <= 6143)
		{
			return 41;
		}
		if (code >= 6144 && code <= 6319)
		{
			return 42;
		}
		if (code >= 6400 && code <= 6479)
		{
			return 43;
		}
		if (code >= 6480 && code <= 6527)
		{
			return 44;
		}
		if (code >= 6624 && code <= 6655)
		{
			return 45;
		}
		if (code >= 7424 && code <= 7551)
		{
			return 46;
		}
		if (code >= 7680 && code <= 7935)
		{
			return 47;
		}
		if (code >= 7936 && code <= 8191)
		{
			return 48;
		}
		if (code >= 8192 && code <= 8303)
		{
			return 49;
		}
		if (code >= 8304 && code <= 8351)
		{
			return 50;
		}
		if (code >= 8352 && code <= 8399)
		{
			return 51;
		}
		if (code >= 8400 && code <= 8447)
		{
			return 52;
		}
		if (code >= 8448 && code <= 8527)
		{
			return 53;
		}
		if (code >= 8528 && code <= 8591)
		{
			return 54;
		}
		if (code >= 8592 && code <= 8703)
		{
			return 55;
		}
		if (code >= 8704 && code <= 8959)
		{
			return 56;
		}
		if (code >= 8960 && code <= 9215)
		{
			return 57;
		}
		if (code >= 9216 && code <= 9279)
		{
			return 58;
		}
		if (code >= 9280 && code <= 9311)
		{
			return 59;
		}
		if (code >= 9312 && code <= 9471)
		{
			return 60;
		}
		if (code >= 9472 && code <= 9599)
		{
			return 61;
		}
		if (code >= 9600 && code <= 9631)
		{
			return 62;
		}
		if (code >= 9632 && code <= 9727)
		{
			return 63;
		}
		if (code >= 9728 && code <= 9983)
		{
			return 64;
		}
		if (code >= 9984 && code <= 10175)
		{
			return 65;
		}
		if (code >= 10176 && code <= 10223)
		{
			return 66;
		}
		if (code >= 10224 && code <= 10239)
		{
			return 67;
		}
		if (code >= 10240 && code <= 10495)
		{
			return 68;
		}
		if (code >= 10496 && code <= 10623)
		{
			return 69;
		}
		if (code >= 10624 && code <= 10751)
		{
			return 70;
		}
		if (code >= 10752 && code <= 11007)
		{
			return 71;
		}
		if (code >= 11008 && code <= 11263)
		{
			return 72;
		}
		if (code >= 11904 && code <= 12031)
		{
			return 73;
		}
		if (code >= 12032 && code <= 12255)
		{
			return 74;
		}
		if (code >= 12272 && code <= 12287)
		{
			return 75;
		}
		if (code >= 12288 && code <= 12351)
		{
			return 78;
		}
		if (code >= 12352 && code <= 12447)
		{
			return 77;
		}
		if (code >= 12448 && code <= 12543)
		{
			return 78;
		}
		if (code >= 12544 && code <= 12591)
		{
			return 79;
		}
		if (code >= 12592 && code <= 12687)
		{
			return 80;
		}
		if (code >= 12688 && code <= 12703)
		{
			return 81;
		}
		if (code >= 12704 && code <= 12735)
		{
			return 82;
		}
		if (code >= 12784 && code <= 12799)
		{
			return 83;
		}
		if (code >= 12800 && code <= 13055)
		{
			return 84;
		}
		if (code >= 13056 && code <= 13311)
		{
			return 85;
		}
		if (code >= 13312 && code <= 19903)
		{
			return 86;
		}
		if (code >= 19904 && code <= 19967)
		{
			return 87;
		}
		if (code >= 19968 && code <= 40959)
		{
			return 88;
		}
		if (code >= 40960 && code <= 42127)
		{
			return 89;
		}
		if (code >= 42128 && code <= 42191)
		{
			return 90;
		}
		if (code >= 44032 && code <= 55215)
		{
			return 91;
		}
		if (code >= 55296 && code <= 56191)
		{
			return 92;
		}
		if (code >= 56192 && code <= 56319)
		{
			return 93;
		}
		if (code >= 56320 && code <= 57343)
		{
			return 94;
		}
		if (code >= 57344 && code <= 63743)
		{
			return 95;
		}
		if (code >= 63744 && code <= 64255)
		{
			return 96;
		}
		if (code >= 64256 && code <= 64335)
		{
			return 97;
		}
		if (code >= 64336 && code <= 65023)
		{
			return 98;
		}
		if (code >= 65024 && code <= 65039)
		{
			return 99;
		}
		if (code >= 65056 && code <= 65071)
		{
			return 100;
		}
		if (code >= 65072 && code <= 65103)
		{
			return 101;
		}
		if (code >= 65104 && code <= 65135)
		{
			return 102;
		}
		if (code >= 65136 && code <= 65279)
		{
			return 103;
		}
		if (code >= 65280 && code <= 65519)
		{
			return 104;
		}
		if (code >= 65520 && code <= 65535)
		{
			return 105;
		}
		return 0;
	}

	/// <summary>
	/// Returns 0 for codes up to 65, 2 for the listed ranges inside 1470..68479, and 1 for
	/// everything else. Example: 1488 gives 2 and 'a' (97) gives 1. The outer range test skips the
	/// detailed lists for most characters, and the split at 2142 and 64285 picks which list to
	/// scan; codes between the two lists stay 1 unless equal to 8207.
	/// </summary>
	internal static int GetCharDirection(char character)
	{
		int result = 1;
		int code = character;
		if (code <= 65)
		{
			result = 0;
		}
		else if (code >= 1470 && code <= 68479)
		{
			if (code == 8207)
			{
				result = 2;
			}
			else if (code <= 2142)
			{
				if (code == 1470)
				{
					result = 2;
				}
				else if (code == 1472)
				{
					result = 2;
				}
				else if (code == 1475)
				{
					result = 2;
				}
				else if (code == 1478)
				{
					result = 2;
				}
				else if (code >= 1488 && code <= 1514)
				{
					result = 2;
				}
				else if (code >= 1520 && code <= 1524)
				{
					result = 2;
				}
				else if (code == 1544)
				{
					result = 2;
				}
				else if (code == 1547)
				{
					result = 2;
				}
				else if (code == 1549)
				{
					result = 2;
				}
				else if (code == 1563)
				{
					result = 2;
				}
				else if (code >= 1566 && code <= 1610)
				{
					result = 2;
				}
				else if (code >= 1645 && code <= 1647)
				{
					result = 2;
				}
				else if (code >= 1649 && code <= 1749)
				{
					result = 2;
				}
				else if (code >= 1765 && code <= 1766)
				{
					result = 2;
				}
				else if (code >= 1774 && code <= 1775)
				{
					result = 2;
				}
				else if (code >= 1786 && code <= 1805)
				{
					result = 2;
				}
				else if (code == 1808)
				{
					result = 2;
				}
				else if (code >= 1810 && code <= 1839)
				{
					result = 2;
				}
				else if (code >= 1869 && code <= 1957)
				{
					result = 2;
				}
				else if (code == 1969)
				{
					result = 2;
				}
				else if (code >= 1984 && code <= 2026)
				{
					result = 2;
				}
				else if (code >= 2036 && code <= 2037)
				{
					result = 2;
				}
				else if (code == 2042)
				{
					result = 2;
				}
				else if (code >= 2048 && code <= 2069)
				{
					result = 2;
				}
				else if (code == 2074)
				{
					result = 2;
				}
				else if (code == 2084)
				{
					result = 2;
				}
				else if (code == 2088)
				{
					result = 2;
				}
				else if (code >= 2096 && code <= 2110)
				{
					result = 2;
				}
				else if (code >= 2112 && code <= 2136)
				{
					result = 2;
				}
				else if (code == 2142)
				{
					result = 2;
				}
			}
			else if (code >= 64285)
			{
				if (code == 64285)
				{
					result = 2;
				}
				else if (code >= 64287 && code <= 64296)
				{
					result = 2;
				}
				else if (code >= 64298 && code <= 64310)
				{
					result = 2;
				}
				else if (code >= 64312 && code <= 64316)
				{
					result = 2;
				}
				else if (code == 64318)
				{
					result = 2;
				}
				else if (code >= 64320 && code <= 64321)
				{
					result = 2;
				}
				else if (code >= 64323 && code <= 64324)
				{
					result = 2;
				}
				else if (code >= 64326 && code <= 64449)
				{
					result = 2;
				}
				else if (code >= 64467 && code <= 64829)
				{
					result = 2;
				}
				else if (code >= 64848 && code <= 64911)
				{
					result = 2;
				}
				else if (code >= 64914 && code <= 64967)
				{
					result = 2;
				}
				else if (code >= 65008 && code <= 65020)
				{
					result = 2;
				}
				else if (code >= 65136 && code <= 65140)
				{
					result = 2;
				}
				else if (code >= 65142 && code <= 65276)
				{
					result = 2;
				}
				else if (code >= 67584 && code <= 67589)
				{
					result = 2;
				}
				else if (code == 67592)
				{
					result = 2;
				}
				else if (code >= 67594 && code <= 67637)
				{
					result = 2;
				}
				else if (code >= 67639 && code <= 67640)
				{
					result = 2;
				}
				else if (code == 67644)
				{
					result = 2;
				}
				else if (code >= 67647 && code <= 67669)
				{
					result = 2;
				}
				else if (code >= 67671 && code <= 67679)
				{
					result = 2;
				}
				else if (code >= 67840 && code <= 67867)
				{
					result = 2;
				}
				else if (code >= 67872 && code <= 67897)
				{
					result = 2;
				}
				else if (code == 67903)
				{
					result = 2;
				}
				else if (code == 68096)
				{
					result = 2;
				}
				else if (code >= 68112 && code <= 68115)
				{
					result = 2;
				}
				else if (code >= 68117 && code <= 68119)
				{
					result = 2;
				}
				else if (code >= 68121 && code <= 68147)
				{
					result = 2;
				}
				else if (code >= 68160 && code <= 68167)
				{
					result = 2;
				}
				else if (code >= 68176 && code <= 68184)
				{
					result = 2;
				}
				else if (code >= 68192 && code <= 68223)
				{
					result = 2;
				}
				else if (code >= 68352 && code <= 68405)
				{
					result = 2;
				}
				else if (code >= 68416 && code <= 68437)
				{
					result = 2;
				}
				else if (code >= 68440 && code <= 68466)
				{
					result = 2;
				}
				else if (code >= 68472 && code <= 68479)
				{
					result = 2;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Consumes one segment of Text from Position and turns it into runs or tag effects. It is a
	/// state machine in which step selects the handler: steps that read characters loop, while
	/// steps 3, 6, 8 and 10 emit output and end the call, and step 15 flags an error. It returns
	/// true when a segment was handled and false at the end of text or on error, so Parse can
	/// simply loop on it.
	/// </summary>
	internal bool ParseNextSegment()
	{
		ParseState state = default(ParseState);
		state.Owner = this;
		int block = 0;
		this.HasError = false;
		bool result = false;
		int step = 1;
		// A null Text is treated as empty, so the call returns false at once.
		if (this.Text == null)
		{
			state.Length = 0;
		}
		else
		{
			state.Length = this.Text.Length;
		}
		// Attributes belong to a single tag, so they are cleared before each segment.
		this.Attributes.Clear();
		if (this.Position >= state.Length)
		{
			return result;
		}
		StringBuilder buffer = new StringBuilder();
		state.AttributeValue = new StringBuilder();
		state.AttributeName = new StringBuilder();
		state.Current = this.Text[this.Position];
		int charBlock;
		string text;
		bool finished = false;
		while (!finished && this.Position < state.Length)
		{
			switch (step)
			{
			// Start of a segment. Spaces, control characters and '\r' are emitted immediately and
			// the step stays 1, so one call can absorb a stretch of whitespace before reaching a
			// word, tag or entity. block is reset so the next word takes the index of its first
			// character.
			case 1:
				block = 0;
				if (state.Current == '<')
				{
					step = 9;
					HtmlLabelLayout.AdvanceParseChar(ref state);
				}
				else if (state.Current == '&')
				{
					step = 7;
					HtmlLabelLayout.AdvanceParseChar(ref state);
				}
				else if (state.Current == '\r')
				{
					this.AppendRun(new string('\r', 1));
					HtmlLabelLayout.AdvanceParseChar(ref state);
				}
				else if (state.Current == ' ')
				{
					if (this.NonBreakingSpaces)
					{
						this.AppendRun(new string('\u0002', 1));
					}
					else
					{
						this.AppendRun(new string(' ', 1));
					}
					HtmlLabelLayout.AdvanceParseChar(ref state);
				}
				else if (state.Current < ' ')
				{
					if (this.NonBreakingSpaces)
					{
						this.AppendRun(new string('\u0002', 1));
					}
					else
					{
						this.AppendRun(new string(' ', 1));
					}
					HtmlLabelLayout.AdvanceParseChar(ref state);
				}
				else
				{
					step = 4;
				}
				break;
			// Emits a space or newline run for each whitespace character and hands over to step 3
			// at the first visible character.
			case 2:
				if (state.Current == '\r')
				{
					this.AppendRun(new string('\r', 1));
					HtmlLabelLayout.AdvanceParseChar(ref state);
				}
				else if (state.Current > ' ')
				{
					step = 3;
				}
				else
				{
					this.AppendRun(new string(' ', 1));
					HtmlLabelLayout.AdvanceParseChar(ref state);
				}
				break;
			// Buffers a word. A delimiter moves to step 6 without being consumed, so the next call
			// starts on that character; a '>' inside a word is an error.
			case 4:
				if (state.Current == '<')
				{
					step = 6;
				}
				else if (state.Current == '>')
				{
					step = 15;
				}
				else if (state.Current == '&')
				{
					step = 6;
				}
				else if (state.Current == '\r')
				{
					step = 6;
				}
				else if (state.Current == ' ')
				{
					step = 6;
				}
				else if (state.Current < ' ')
				{
					step = 6;
				}
				else
				{
					// block holds the index of the word's first character. A character from
					// another range ends the word here, unconsumed; for example, "ab" followed by
					// a character with code 1046 flushes "ab", and the next call starts a new
					// word.
					if (state.Current != ' ')
					{
						charBlock = HtmlLabelLayout.GetUnicodeBlockIndex(state.Current);
						if (block == 0)
						{
							block = charBlock;
						}
						else if (charBlock != block)
						{
							step = 6;
							continue;
						}
					}
					// Case modes apply only to word characters, not to entity results or tag
					// output.
					if (this.UpperCaseMode)
					{
						buffer.Append(TatukGIS.RTL.__Global.UpCase(state.Current));
					}
					else if (this.LowerCaseMode)
					{
						buffer.Append(TatukGIS.RTL.__Global.LowCase(state.Current));
					}
					else
					{
						buffer.Append(state.Current);
					}
					HtmlLabelLayout.AdvanceParseChar(ref state);
				}
				break;
			// Collects an entity name after '&'. If '<' arrives before ';', the text is taken
			// literally: '&' is put back in front and step 6 flushes it as a word.
			case 7:
				if (state.Current == ';')
				{
					step = 8;
				}
				else if (state.Current == '<')
				{
					text = buffer.ToString();
					buffer.Length = 0;
					buffer.Append('&');
					buffer.Append(text);
					step = 6;
				}
				else
				{
					buffer.Append(state.Current);
					HtmlLabelLayout.AdvanceParseChar(ref state);
				}
				break;
			// Collects the tag name after '<' up to '>', or up to whitespace, which starts the
			// attribute list. A second '<' before '>' flags an error.
			case 9:
				if (state.Current == '>')
				{
					step = 10;
				}
				else if (state.Current == '<')
				{
					step = 15;
				}
				else if (state.Current <= ' ')
				{
					step = 11;
					HtmlLabelLayout.AdvanceParseChar(ref state);
				}
				else
				{
					buffer.Append(state.Current);
					HtmlLabelLayout.AdvanceParseChar(ref state);
				}
				break;
			// Between attributes, whitespace is skipped and other characters before '=' build the
			// attribute name. A name with no '=' before '>' is never stored.
			case 11:
				if (state.Current <= ' ')
				{
					HtmlLabelLayout.AdvanceParseChar(ref state);
				}
				else if (state.Current == '>')
				{
					step = 10;
				}
				else if (state.Current == '=')
				{
					step = 12;
					HtmlLabelLayout.AdvanceParseChar(ref state);
				}
				else
				{
					state.AttributeName.Append(state.Current);
					HtmlLabelLayout.AdvanceParseChar(ref state);
				}
				break;
			// A value is either quoted (step 13) or bare (step 14); the opening quote is consumed
			// here.
			case 12:
				if (state.Current == '"')
				{
					step = 13;
					HtmlLabelLayout.AdvanceParseChar(ref state);
				}
				else
				{
					step = 14;
				}
				break;
			// A quoted value runs to the closing quote, which is consumed. A '>' inside the quotes
			// ends the tag instead, so quoted values cannot contain '>'.
			case 13:
				if (state.Current == '"')
				{
					HtmlLabelLayout.FlushAttribute(ref state);
					HtmlLabelLayout.AdvanceParseChar(ref state);
					step = 11;
				}
				else if (state.Current == '>')
				{
					HtmlLabelLayout.FlushAttribute(ref state);
					step = 10;
				}
				else
				{
					state.AttributeValue.Append(state.Current);
					HtmlLabelLayout.AdvanceParseChar(ref state);
				}
				break;
			// A bare value ends at whitespace or '>', neither consumed here, so step 11 or step 10
			// sees that character next.
			case 14:
				if (state.Current <= ' ')
				{
					HtmlLabelLayout.FlushAttribute(ref state);
					step = 11;
				}
				else if (state.Current == '>')
				{
					HtmlLabelLayout.FlushAttribute(ref state);
					step = 10;
				}
				else
				{
					state.AttributeValue.Append(state.Current);
					HtmlLabelLayout.AdvanceParseChar(ref state);
				}
				break;
			case 3:
				if (this.NonBreakingSpaces)
				{
					this.AppendRun(new string('\u0002', 1));
				}
				else
				{
					this.AppendRun(new string(' ', 1));
				}
				buffer.Length = 0;
				finished = true;
				continue;
			// Flushes the buffered word as a run; the delimiter that stopped it stays at Position.
			case 6:
				this.AppendRun(buffer.ToString());
				buffer.Length = 0;
				finished = true;
				continue;
			// Consumes the ';' and appends the resolved entity. Unknown names resolve to an empty
			// string and produce no run, so "&foo;" vanishes.
			case 8:
				HtmlLabelLayout.AdvanceParseChar(ref state);
				text = this.ResolveEntity(buffer.ToString());
				if (!TatukGIS.RTL.__Global.IsStringEmpty(text))
				{
					this.AppendRun(text);
				}
				buffer.Length = 0;
				finished = true;
				continue;
			// Consumes '>' and applies the tag; only tags that return text (line breaks, rules)
			// add a run. Example: "<b>" sets Bold on the canvas font and adds nothing, so the next
			// word's run is created while bold is on.
			case 10:
				HtmlLabelLayout.AdvanceParseChar(ref state);
				text = buffer.ToString();
				text = this.ApplyTagStyle(text);
				if (!TatukGIS.RTL.__Global.IsStringEmpty(text))
				{
					this.AppendRun(text);
				}
				buffer.Length = 0;
				finished = true;
				continue;
			// Malformed markup: result is false, so Parse stops calling this method and switches
			// to plain parsing.
			case 15:
				this.HasError = true;
				result = false;
				finished = true;
				continue;
			default:
				this.HasError = true;
				result = false;
				finished = true;
				continue;
			}
			// Reached only by steps that consumed or routed a character. Emitting steps skip it
			// via continue and keep the result from earlier iterations.
			result = true;
		}
		// Text ended inside a word, entity or tag. For an entity, '&' is emitted as its own run
		// before the name, so "&amp" with no ';' shows as "&" and "amp". A tag cut off at the end
		// shows its name as a word, so "<b" becomes "b".
		if (buffer.Length > 0)
		{
			if (step == 7)
			{
				this.AppendRun(new string('&', 1));
			}
			this.AppendRun(buffer.ToString());
		}
		return result;
	}

	/// <summary>
	/// Fallback parser that treats every character literally, used after a markup error: '&lt;',
	/// '&gt;' and '&amp;' become ordinary word characters. Each call emits one word, or a
	/// whitespace stretch ending in a space run, and '\r' still produces line-break runs. Returns
	/// true while text remains and false at the end.
	/// </summary>
	internal bool ParsePlainSegment()
	{
		WrapState state = default(WrapState);
		state.Owner = this;
		StringBuilder buffer = null;
		this.HasError = false;
		bool result = false;
		int step = 1;
		if (this.Text == null)
		{
			state.Length = 0;
		}
		else
		{
			state.Length = this.Text.Length;
		}
		this.Attributes.Clear();
		if (this.Position >= state.Length)
		{
			return result;
		}
		HtmlLabelLayout.InitBuffer(ref state, ref buffer);
		state.Current = this.Text[this.Position];
		bool finished = false;
		while (!finished && this.Position < state.Length)
		{
			switch (step)
			{
			// A control character other than '\r' becomes a single ' ' run through step 6. A space
			// hands over to step 2, which absorbs the whole whitespace stretch.
			case 1:
				if (state.Current == '\r')
				{
					this.AppendRun(new string('\r', 1));
					HtmlLabelLayout.AdvanceWrapChar(ref state);
				}
				else if (state.Current == ' ')
				{
					step = 2;
				}
				else if (state.Current < ' ')
				{
					buffer.Append(' ');
					HtmlLabelLayout.AdvanceWrapChar(ref state);
					step = 6;
				}
				else
				{
					step = 4;
				}
				break;
			// Each whitespace character emits a space run, and AppendRun collapses these. The
			// first visible character leads to step 3, which adds the single space before the
			// word.
			case 2:
				if (state.Current == '\r')
				{
					this.AppendRun(new string('\r', 1));
					HtmlLabelLayout.AdvanceWrapChar(ref state);
				}
				else if (state.Current > ' ')
				{
					step = 3;
				}
				else
				{
					this.AppendRun(new string(' ', 1));
					HtmlLabelLayout.AdvanceWrapChar(ref state);
				}
				break;
			// A space or '\r' ends the word without being consumed. A control character is
			// appended as ' ' and ends the word, so "ab\t" becomes the run "ab ".
			case 4:
				if (state.Current == '\r')
				{
					step = 6;
				}
				else if (state.Current == ' ')
				{
					step = 6;
				}
				else if (state.Current < ' ')
				{
					buffer.Append(' ');
					HtmlLabelLayout.AdvanceWrapChar(ref state);
					step = 6;
				}
				else
				{
					buffer.Append(state.Current);
					HtmlLabelLayout.AdvanceWrapChar(ref state);
				}
				break;
			case 5:
				if (state.Current > ' ')
				{
					step = 6;
				}
				else
				{
					buffer.Append(' ');
					HtmlLabelLayout.AdvanceWrapChar(ref state);
				}
				break;
			// Emits the space separating the whitespace stretch from the next word and ends the
			// call.
			case 3:
				this.AppendRun(new string(' ', 1));
				HtmlLabelLayout.ClearBuffer(ref state, ref buffer);
				finished = true;
				continue;
			case 6:
				this.AppendRun(buffer.ToString());
				HtmlLabelLayout.ClearBuffer(ref state, ref buffer);
				finished = true;
				continue;
			default:
				this.HasError = true;
				result = false;
				finished = true;
				continue;
			}
			result = true;
		}
		// Text ended mid-word, so the remaining characters become the last run.
		if (buffer.Length > 0)
		{
			this.AppendRun(buffer.ToString());
		}
		return result;
	}

	internal string ResolveEntity(string entity)
	{
		string text = "";
		string name = TatukGIS.RTL.__Global.UpperCase(entity);
		if (!(name == "AMP"))
		{
			if (!(name == "NBSP"))
			{
				if (!(name == "GT"))
				{
					if (name == "LT")
					{
						text = new string('<', 1);
					}
				}
				else
				{
					text = new string('>', 1);
				}
			}
			else
			{
				text = new string('\u0002', 1);
			}
		}
		else
		{
			text = new string('&', 1);
		}
		return text;
	}

	internal string ApplyTagStyle(string tagText)
	{
		string text = "";
		string tag = TatukGIS.RTL.__Global.UpperCase(tagText);
		TGIS_FontStyle style;
		if (tag == "B")
		{
			style = this.Canvas.GetGisFont().Style;
			this.Canvas.GetGisFont().Style = style | TGIS_FontStyle.Bold;
		}
		else if (tag == "/B")
		{
			style = this.Canvas.GetGisFont().Style;
			this.Canvas.GetGisFont().Style = style & ~TGIS_FontStyle.Bold;
		}
		else if (tag == "I")
		{
			style = this.Canvas.GetGisFont().Style;
			this.Canvas.GetGisFont().Style = style | TGIS_FontStyle.Italic;
		}
		else if (tag == "/I")
		{
			style = this.Canvas.GetGisFont().Style;
			this.Canvas.GetGisFont().Style = style & ~TGIS_FontStyle.Italic;
		}
		else if (tag == "U")
		{
			style = this.Canvas.GetGisFont().Style;
			this.Canvas.GetGisFont().Style = style | TGIS_FontStyle.Underline;
		}
		else if (tag == "/U")
		{
			style = this.Canvas.GetGisFont().Style;
			this.Canvas.GetGisFont().Style = style & ~TGIS_FontStyle.Underline;
		}
		else if (tag == "HR")
		{
			text = new string('\u0001', 1);
		}
		else if (tag == "BR")
		{
			text = new string('\r', 1);
		}
		else if (tag == "/BR")
		{
			text = new string('\r', 1);
		}
		else if (tag == "P")
		{
			text = new string('\r', 1);
		}
		else if (tag != null)
		{
			switch (tag)
			{
			case "/P":
				text = new string('\r', 1);
				break;
			case "BOL":
			case "STRONG":
				style = this.Canvas.GetGisFont().Style;
				this.Canvas.GetGisFont().Style = style | TGIS_FontStyle.Bold;
				break;
			case "/BOL":
			case "/STRONG":
				style = this.Canvas.GetGisFont().Style;
				this.Canvas.GetGisFont().Style = style & ~TGIS_FontStyle.Bold;
				break;
			case "ITA":
				style = this.Canvas.GetGisFont().Style;
				this.Canvas.GetGisFont().Style = style | TGIS_FontStyle.Italic;
				break;
			case "/ITA":
				style = this.Canvas.GetGisFont().Style;
				this.Canvas.GetGisFont().Style = style & ~TGIS_FontStyle.Italic;
				break;
			case "UND":
				style = this.Canvas.GetGisFont().Style;
				this.Canvas.GetGisFont().Style = style | TGIS_FontStyle.Underline;
				break;
			case "/UND":
				style = this.Canvas.GetGisFont().Style;
				this.Canvas.GetGisFont().Style = style & ~TGIS_FontStyle.Underline;
				break;
			// CLR and FONT read the attributes that ParseNextSegment stored for this same tag
			// before calling here.
			case "CLR":
				this.ApplyRgbTag();
				break;
			case "/CLR":
				this.Canvas.GetGisFont().Color = this.SavedColor;
				break;
			case "FNT":
			case "FONT":
				this.ApplyFontTag();
				break;
			case "/FNT":
			case "/FONT":
				this.Canvas.GetGisFont().Assign(this.SavedFont);
				break;
			case "UCP":
				this.UpperCaseMode = true;
				break;
			case "/UCP":
				this.UpperCaseMode = false;
				break;
			case "SCP":
				this.LowerCaseMode = true;
				break;
			case "/SCP":
				this.LowerCaseMode = false;
				break;
			case "NBSP":
				this.NonBreakingSpaces = true;
				break;
			case "/NBSP":
				this.NonBreakingSpaces = false;
				break;
			}
		}
		return text;
	}

	/// <summary>
	/// Adds a run to Runs while normalizing whitespace. A ' ' first deletes trailing space runs and
	/// is then added only if a previous run exists and is not a line break, so leading spaces
	/// vanish and repeats collapse to one. A '\r' also deletes trailing space runs before adding
	/// the break. Example: "a", " ", " ", "\r" ends as "a", "\r".
	/// </summary>
	internal void AppendRun(string text)
	{
		int stop;
		int i;
		if (text == new string(' ', 1))
		{
			stop = 0;
			i = this.Runs.Count - 1;
			if (i >= 0)
			{
				// stop is -1, so the deletion loop ends once index 0 has been removed and no runs
				// remain.
				stop--;
				while (this.Runs[i].IsSpace)
				{
					this.Runs.Delete(i);
					i--;
					if (i == stop)
					{
						break;
					}
				}
			}
			i = this.Runs.Count - 1;
			if (i >= 0 && !this.Runs[i].IsNewLine)
			{
				// Runs are created from the canvas, which at this point carries the font set by
				// preceding tags.
				this.Runs.Add(new TextRun(this.Canvas, new string(' ', 1)));
				return;
			}
		}
		else
		{
			if (text == new string('\r', 1))
			{
				stop = 0;
				i = this.Runs.Count - 1;
				if (i >= 0)
				{
					stop--;
					while (this.Runs[i].IsSpace)
					{
						this.Runs.Delete(i);
						i--;
						if (i == stop)
						{
							break;
						}
					}
				}
				this.Runs.Add(new TextRun(this.Canvas, new string('\r', 1)));
				return;
			}
			this.Runs.Add(new TextRun(this.Canvas, text));
		}
	}

	/// <summary>
	/// Builds Runs from Text; with no canvas it does nothing. The canvas font is copied first and
	/// restored in finally, because tags change it while runs are created. On a markup error, all
	/// runs and attributes are discarded and the text is reparsed from position 0 as plain text.
	/// </summary>
	internal void Parse()
	{
		if (this.Canvas == null)
		{
			return;
		}
		TGIS_Font savedFont = new TGIS_Font();
		savedFont.Assign(this.Canvas.GetGisFont());
		try
		{
			this.Position = 0;
			// Each call handles one segment; false means the end of text or an error.
			while (this.ParseNextSegment())
			{
			}
			if (this.HasError)
			{
				this.Attributes.Clear();
				this.Runs.Clear();
				this.Position = 0;
				while (this.ParsePlainSegment())
				{
				}
			}
		}
		finally
		{
			this.Canvas.GetGisFont().Assign(savedFont);
		}
	}

	/// <summary>
	/// Places Runs into Lines in order, starting with one empty line. Line-break runs start a new
	/// line, and rule runs get a line of their own. Other runs are appended, and a new line is
	/// started first when a run overflows MaxWidth and the current line can break. A run that still
	/// overflows is shortened one character at a time and remeasured until it fits. Finally,
	/// trailing lines whose LineHeight plus TopOffset exceeds MaxHeight are removed.
	/// </summary>
	internal void WrapLines()
	{
		LineState state = default(LineState);
		state.Owner = this;
		state.Line = null;
		HtmlLabelLayout.StartNewLine(ref state);
		TextRun run = null;
		state.RunIndex = 0;
		for (;;)
		{
			run = HtmlLabelLayout.NextRunFromState(ref state);
			if (run == null)
			{
				break;
			}
			if (run.IsNewLine)
			{
				HtmlLabelLayout.StartNewLine(ref state);
			}
			else if (run.IsRule)
			{
				HtmlLabelLayout.StartNewLine(ref state);
				state.Line.AddRun(run);
				HtmlLabelLayout.StartNewLine(ref state);
			}
			else if (state.Line.Width + run.Bounds.X > this.MaxWidth && state.Line.LastRunBreaks())
			{
				if (!state.Line.CheckEmpty())
				{
					HtmlLabelLayout.StartNewLine(ref state);
				}
				if (state.Line.Width + run.Bounds.X > this.MaxWidth)
				{
					// Trimming remeasures with the run's own font, so that font is put on the
					// canvas first.
					this.Canvas.GetGisFont().Assign(run.Font);
				}
				// Each pass drops the last character and remeasures the text size and font metrics
				// from the canvas.
				while (state.Line.Width + run.Bounds.X > this.MaxWidth)
				{
					TatukGIS.RTL.__Global.SetLengthStr(ref run.Text, (run.Text?.Length ?? 0) - 1);
					run.SetSize(this.Canvas.MeasureText(run.Text));
					run.MeasureFont(this.Canvas.GetSystemFont());
				}
				state.Line.AddRun(run);
			}
			else
			{
				// No break applies here, so an overflowing run is cut character by character on
				// the current line. If it becomes empty, its bounds are reset and it is still
				// added.
				if (state.Line.Width + run.Bounds.X > this.MaxWidth)
				{
					this.Canvas.GetGisFont().Assign(run.Font);
				}
				while (state.Line.Width + run.Bounds.X > this.MaxWidth)
				{
					TatukGIS.RTL.__Global.SetLengthStr(ref run.Text, (run.Text?.Length ?? 0) - 1);
					if (TatukGIS.RTL.__Global.IsStringEmpty(run.Text))
					{
						run.ResetBounds();
						break;
					}
					this.Canvas.MeasureLabel(run);
				}
				state.Line.AddRun(run);
			}
		}
		int stop = 0;
		state.RunIndex = this.Lines.Count - 1;
		if (state.RunIndex < 0)
		{
			return;
		}
		stop--;
		for (;;)
		{
			state.Line = this.Lines[state.RunIndex];
			if (state.Line.LineHeight + state.Line.TopOffset <= this.MaxHeight)
			{
				break;
			}
			this.Lines.Delete(state.RunIndex);
			state.RunIndex--;
			if (state.RunIndex == stop)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Sets ContentWidth to the widest line and ContentHeight to the sum of line heights, and
	/// stores them as LayoutBounds at the origin. Example: lines of 60×12 and 80×14 give 80×26;
	/// with no lines the result is 0×0.
	/// </summary>
	private void UpdateContentSize()
	{
		this.ContentWidth = 0f;
		this.ContentHeight = 0f;
		for (int i = 0; i < this.Lines.Count; i++)
		{
			TextLine line = this.Lines[i];
			this.ContentWidth = Math.Max(this.ContentWidth, (float)line.Width);
			this.ContentHeight += line.LineHeight;
		}
		LayoutBounds = new RectangleF(0.0f, 0.0f, this.ContentWidth, this.ContentHeight);
	}

	/// <summary>
	/// Paints each line once inside rect, top to bottom, advancing Y by each line's LineHeight. The
	/// canvas font is saved and restored around painting, so the canvas is left with the font it
	/// had on entry.
	/// </summary>
	private void DrawLines(RectangleF rect, bool fillBackground, TGIS_Color color)
	{
		DrawState state = default(DrawState);
		state.FillBackground = fillBackground;
		state.Owner = this;
		state.Color = color;
		// The alignment width is the rect width plus 5 units at 96 DPI, scaled by the device's
		// DpiX; at 144 DPI it adds 7.5.
		state.Width = rect.Right - rect.Left + 5f * this.Canvas.GetGraphics().DpiX / 96f;
		state.X = rect.Left;
		state.Y = rect.Top;
		TGIS_Font savedFont = new TGIS_Font();
		savedFont.Assign(this.Canvas.GetGisFont());
		try
		{
			for (int i = 0; i < this.Lines.Count; i++)
			{
				TextLine line = this.Lines[i];
				switch (this.Alignment)
				{
					case TGIS_LabelAlignment.Center:
						// Example: a state width of 105 and a line width of 60 give a center
						// offset of 22 (22.5 truncated) and a right offset of 45; other alignments
						// use 0.
						state.Offset = (int)((state.Width - line.Width) / 2.0);
						this.PaintLine(state, line);
						break;
					case TGIS_LabelAlignment.RightJustify:
						state.Offset = state.Width - line.Width;
						this.PaintLine(state, line);
						break;
					default:
						state.Offset = 0f;
						this.PaintLine(state, line);
						break;
				}
				state.Y += line.LineHeight;
			}
		}
		finally
		{
			this.Canvas.GetGisFont().Assign(savedFont);
		}
	}

	/// <summary>
	/// Draws the laid-out label in rect, shrunk by the padding computed by Layout, so Layout must
	/// run first for the padding to apply. A nonzero angle rotates the canvas about origin, and the
	/// canvas is flushed in finally even if drawing throws. With a halo, the lines are first
	/// painted filled with haloColor at every integer shift from -haloSize to +haloSize on both
	/// axes, then once unshifted on top.
	/// </summary>
	public void Draw(RectangleF rect, double angle, Point origin, int haloSize, TGIS_Color haloColor)
	{
		RectangleF area = rect;
		// Example: rect (0,0,100,50) with paddingX 4 and paddingY 1 becomes (4,1,92,48).
		area.Offset(paddingX, paddingY);
		area.Width -= paddingX * 2f;
		area.Height -= paddingY * 2f;
		if (angle != 0.0)
		{
			this.Canvas.UpdateViewport(angle, Convert.ToInt32(origin.X), Convert.ToInt32(origin.Y));
		}
		try
		{
			if (haloSize > 0)
			{
				// haloSize 2 gives 5×5 = 25 halo passes, including the unshifted one.
				for (int i = -haloSize; i <= haloSize; i++)
				{
					for (int j = -haloSize; j <= haloSize; j++)
					{
						// RectF takes left, top, right and bottom, so the rectangle moves by (i,
						// j) without changing size.
						RectangleF shifted = TatukGIS.RTL.__Global.RectF(area.Left + (float)i, area.Top + (float)j, area.Right + (float)i, area.Bottom + (float)j);
						this.DrawLines(shifted, fillBackground: true, haloColor);
					}
				}
			}
			// PaintLine uses the color only when filling, so this main pass paints through
			// line.Paint.
			this.DrawLines(area, fillBackground: false, TGIS_Color.Black);
		}
		finally
		{
			if (angle != 0.0)
			{
				this.Canvas.Flush();
			}
		}
	}

	/// <summary>
	/// Stores the pending attribute under its uppercased name, so lookups such as "SIZE" match any
	/// case, then empties both builders for the next attribute.
	/// </summary>
	internal static void FlushAttribute(ref ParseState state)
	{
		state.Owner.Attributes.set_Values(TatukGIS.RTL.__Global.UpperCase(state.AttributeName.ToString()), state.AttributeValue.ToString());
		state.AttributeName.Length = 0;
		state.AttributeValue.Length = 0;
	}

	/// <summary>
	/// Moves Position forward and loads the next character. Past the end, Current becomes '\0',
	/// which the parse loop never reads because it tests Position first.
	/// </summary>
	internal static void AdvanceParseChar(ref ParseState state)
	{
		state.Owner.Position++;
		if (state.Owner.Position < state.Length)
		{
			state.Current = state.Owner.Text[state.Owner.Position];
			return;
		}
		state.Current = '\0';
	}

	/// <summary>
	/// Replaces the word buffer with an empty one, so the end-of-text check in ParsePlainSegment
	/// finds nothing pending.
	/// </summary>
	internal static void ClearBuffer(ref WrapState state, ref StringBuilder buffer)
	{
		buffer = new StringBuilder();
	}

	internal static void InitBuffer(ref WrapState state, ref StringBuilder buffer)
	{
		buffer = new StringBuilder();
	}

	/// <summary>
	/// Same stepping as AdvanceParseChar, applied to the plain parser's state.
	/// </summary>
	internal static void AdvanceWrapChar(ref WrapState state)
	{
		state.Owner.Position++;
		if (state.Owner.Position < state.Length)
		{
			state.Current = state.Owner.Text[state.Owner.Position];
			return;
		}
		state.Current = '\0';
	}

	/// <summary>
	/// Handles FONT and FNT: saves the current font for the closing tag, resets the style, then
	/// applies NAME, SIZE, SCALE and COLOR from the tag's attributes. SCALE is a percentage applied
	/// after SIZE, so SIZE=12 SCALE=50 gives 12*50/100 = 6. A value that fails to apply is ignored,
	/// and that property keeps its previous value.
	/// </summary>
	private void ApplyFontTag()
	{
		this.SavedFont.Assign(this.Canvas.GetGisFont());
		// Resetting to regular means bold or italic opened before FONT does not carry into it.
		this.Canvas.GetGisFont().Style = TGIS_FontStyle.Regular;
		string text = this.Attributes.get_Values("NAME");
		if (!TatukGIS.RTL.__Global.IsStringEmpty(text))
		{
			try
			{
				this.Canvas.GetGisFont().Name = text;
			}
			catch (Exception)
			{
			}
		}
		text = this.Attributes.get_Values("SIZE");
		if (!TatukGIS.RTL.__Global.IsStringEmpty(text))
		{
			try
			{
				this.Canvas.GetGisFont().Size = TatukGIS.RTL.__Global.StrToInt(text);
			}
			catch (Exception)
			{
			}
		}
		text = this.Attributes.get_Values("SCALE");
		if (!TatukGIS.RTL.__Global.IsStringEmpty(text))
		{
			try
			{
				this.Canvas.GetGisFont().Size = this.Canvas.GetGisFont().Size * TatukGIS.RTL.__Global.StrToInt(text) / 100;
			}
			catch (Exception)
			{
			}
		}
		// Colors are matched by uppercase name; anything else, such as "#FF8000" or "RGB(...)",
		// goes to ParseColor.
		text = TatukGIS.RTL.__Global.UpperCase(this.Attributes.get_Values("COLOR"));
		if (!TatukGIS.RTL.__Global.IsStringEmpty(text))
		{
			switch (text)
			{
			case "RED":
				this.Canvas.GetGisFont().Color = TGIS_Color.Red;
				return;
			case "BLUE":
				this.Canvas.GetGisFont().Color = TGIS_Color.Blue;
				return;
			case "GRAY":
				this.Canvas.GetGisFont().Color = TGIS_Color.Gray;
				return;
			case "LIME":
				this.Canvas.GetGisFont().Color = TGIS_Color.Lime;
				return;
			case "NAVY":
				this.Canvas.GetGisFont().Color = TGIS_Color.Navy;
				return;
			case "TEAL":
				this.Canvas.GetGisFont().Color = TGIS_Color.Teal;
				return;
			case "BLACK":
				this.Canvas.GetGisFont().Color = TGIS_Color.Black;
				return;
			case "GREEN":
				this.Canvas.GetGisFont().Color = TGIS_Color.Green;
				return;
			case "OLIVE":
				this.Canvas.GetGisFont().Color = TGIS_Color.Olive;
				return;
			case "WHITE":
				this.Canvas.GetGisFont().Color = TGIS_Color.White;
				return;
			case "MAROON":
				this.Canvas.GetGisFont().Color = TGIS_Color.Maroon;
				return;
			case "PURPLE":
				this.Canvas.GetGisFont().Color = TGIS_Color.Purple;
				return;
			case "SILVER":
				this.Canvas.GetGisFont().Color = TGIS_Color.Silver;
				return;
			case "YELLOW":
				this.Canvas.GetGisFont().Color = TGIS_Color.Yellow;
				return;
			case "FUCHSIA":
				this.Canvas.GetGisFont().Color = TGIS_Color.Fuchsia;
				return;
			}
			this.Canvas.GetGisFont().Color = this.ParseColor(text);
		}
	}

	/// <summary>
	/// Expects an uppercased value. "RGB(10,20,30)" gives 10,20,30. Otherwise a leading '#' is
	/// skipped and characters 1–2, 3–4 and 5–6 (1-based) of the rest are read as hex pairs, so
	/// "#FF8000" gives 255,128,0. Each unreadable pair
	/// becomes 0.
	/// </summary>
	private TGIS_Color ParseColor(string value)
	{
		if (value.StartsWith("RGB("))
		{
			value = value.Remove(0, 4);
			// The last character is removed unconditionally, and a second ')' is removed if one is
			// still present.
			value = value.Remove(value.Length - 1, 1);

			if (value.EndsWith(")"))
			{
				value = value.Remove(value.Length - 1, 1);
			}

			string[] split = value.Split(new char[]
			{
				','
			});
			// With any other number of parts, the stripped text falls through to the hex parsing
			// below.
			if (split.Length == 3)
			{
				byte red = (byte)TatukGIS.RTL.__Global.StrToInt(split[0]);
				byte green = (byte)TatukGIS.RTL.__Global.StrToInt(split[1]);
				byte blue = (byte)TatukGIS.RTL.__Global.StrToInt(split[2]);
				return TGIS_Color.FromRGB(red, green, blue);
			}
		}
		if (value.StartsWith("#"))
		{
			value = value.Remove(0, 1);
		}
		string newString = TatukGIS.RTL.__Global.Copy(value, 1, 2);

		byte red2;
		try
		{
			red2 = (byte)TatukGIS.RTL.__Global.StrToInt("$" + newString);
		}
		catch (Exception)
		{
			red2 = 0;
		}
		byte green2;
		try
		{
			green2 = (byte)TatukGIS.RTL.__Global.StrToInt("$" + TatukGIS.RTL.__Global.Copy(value, 3, 2));
		}
		catch (Exception)
		{
			green2 = 0;
		}
		byte blue2;
		try
		{
			blue2 = (byte)TatukGIS.RTL.__Global.StrToInt("$" + TatukGIS.RTL.__Global.Copy(value, 5, 2));
		}
		catch (Exception)
		{
			blue2 = 0;
		}
		return TGIS_Color.FromRGB(red2, green2, blue2);
	}

	/// <summary>
	/// Handles CLR: saves the font color for /CLR, then builds a color from the RED, GREEN and BLUE
	/// attributes. Missing or unparseable components stay 0, so &lt;clr red=255&gt; gives 255,0,0.
	/// </summary>
	internal void ApplyRgbTag()
	{
		this.SavedColor = this.Canvas.GetGisFont().Color;
		byte red = 0;
		byte green = 0;
		byte blue = 0;
		string text = this.Attributes.get_Values("RED");
		if (!TatukGIS.RTL.__Global.IsStringEmpty(text))
		{
			try
			{
				red = (byte)TatukGIS.RTL.__Global.StrToInt(text);
			}
			catch (Exception)
			{
			}
		}
		text = this.Attributes.get_Values("GREEN");
		if (!TatukGIS.RTL.__Global.IsStringEmpty(text))
		{
			try
			{
				green = (byte)TatukGIS.RTL.__Global.StrToInt(text);
			}
			catch (Exception)
			{
			}
		}
		text = this.Attributes.get_Values("BLUE");
		if (!TatukGIS.RTL.__Global.IsStringEmpty(text))
		{
			try
			{
				blue = (byte)TatukGIS.RTL.__Global.StrToInt(text);
			}
			catch (Exception)
			{
			}
		}
		this.Canvas.GetGisFont().Color = TGIS_Color.FromRGB(red, green, blue);
	}

	/// <summary>
	/// Returns the run at RunIndex and advances the index, or null once every run has been handed
	/// out.
	/// </summary>
	internal static TextRun NextRunFromState(ref LineState state)
	{
		TextRun result;
		if (state.RunIndex < state.Owner.Runs.Count)
		{
			result = state.Owner.Runs[state.RunIndex];
			state.RunIndex++;
		}
		else
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// The new line is added to Lines immediately, so every started line, even one left empty,
	/// stays in Lines unless height trimming removes it.
	/// </summary>
	internal static void StartNewLine(ref LineState state)
	{
		state.Line = new TextLine();
		state.Owner.Lines.Add(state.Line);
	}

	/// <summary>
	/// Filled painting passes the halo color; otherwise line.Paint is called without a color.
	/// </summary>
	private void PaintLine(DrawState state, TextLine line)
	{
		if (state.FillBackground)
		{
			line.PaintWithColor(state.X, state.Y, state.Offset, state.Width, state.Color);
			return;
		}
		line.Paint(state.X, state.Y, state.Offset, state.Width);
	}

	/// <summary>
	/// Positions runs left to right within each line starting from X 0, using each run's size, and
	/// sets every rule run's width to marginX. After each line's OffsetRuns, it grows the content
	/// bounds by the margins on every side, adds 1.5 times the deepest run descent to the height,
	/// and stores padding for Draw. Example: content 100×30, margins 4 and 3, and a deepest descent
	/// of 4 give (-4,-3,108,42) and paddingY max(0, 3 - 2) = 1.
	/// </summary>
	internal RectangleF Layout(float marginX, float marginY)
	{
		RectangleF rectangleF = new RectangleF(0.0f, 0.0f, 0.0f, 0.0f);
		float maxDescent = 0.0f;
		for (int i = 0; i < this.Lines.Count; ++i)
		{
			TextLine line = this.Lines[i];
			line.OffsetX = 0.0f;
			line.OffsetY = 0.0f;
			// X restarts for each line, while Y accumulates the heights of earlier lines.
			rectangleF.X = 0.0f;
			for (int j = 0; j < line.Runs.Count; ++j)
			{
				TextRun run = line.Runs[j];
				if (run.IsRule)
				{
					rectangleF.Size = run.Bounds.Size;
					rectangleF.Width = marginX;
				}
				else
					rectangleF.Size = run.Bounds.Size;
				run.SetBounds(rectangleF);
				if (run.IsSpace)
					rectangleF.X += rectangleF.Width;
				else
					rectangleF.X += rectangleF.Width;
				// maxDescent is taken over all runs of all lines, not per line.
				if (run.Descent > (double) maxDescent)
					maxDescent = run.Descent;
			}
			rectangleF.Y += line.LineHeight;
		}
		for (int index = 0; index < this.Lines.Count; ++index)
			this.Lines[index].OffsetRuns();
		RectangleF rectangleU = new RectangleF(0.0f, 0.0f, this.Bounds().Width, this.Bounds().Height);
		this.paddingX = marginX;
		this.paddingY = Math.Max(0.0f, marginY - maxDescent / 2f);
		rectangleU.Inflate(marginX, marginY);
		rectangleU.Height += maxDescent * 3f / 2f;
		this.LayoutBounds = rectangleU;
		return rectangleU;
	}

	/// <summary>
	/// Per-call state of ParseNextSegment, passed by ref to the helpers so they advance the shared
	/// Position of Owner.
	/// </summary>
	internal struct ParseState
	{
		public HtmlLabelLayout Owner;

		public StringBuilder AttributeName;

		public StringBuilder AttributeValue;

		/// <summary>
		/// Length of Text, or 0 when Text is null.
		/// </summary>
		public int Length;

		public char Current;
	}

	/// <summary>
	/// The same per-call state for ParsePlainSegment, without the attribute builders.
	/// </summary>
	internal struct WrapState
	{
		public HtmlLabelLayout Owner;

		public int Length;

		public char Current;
	}

	/// <summary>
	/// State for WrapLines: RunIndex is the next run to place, and it is reused as a line index
	/// during height trimming.
	/// </summary>
	internal struct LineState
	{
		public int RunIndex;

		public HtmlLabelLayout Owner;

		public TextLine Line;
	}

	/// <summary>
	/// Values for painting one pass of lines; Offset is recomputed for each line from Alignment and
	/// Width.
	/// </summary>
	internal struct DrawState
	{
		public bool FillBackground;

		public HtmlLabelLayout Owner;

		public float X;

		public float Y;

		public float Offset;

		public float Width;

		public TGIS_Color Color;
	}
}
