// Stand-in for the ScintillaNET editor control (the real one needs a Windows DLL): an editor over a
// multiline Windows Forms text box that holds, edits, selects and finds text and lines and raises
// the text events. Positions count characters; a line ends after its '\n'. Styling, indicators and
// line markers are kept per character or line and follow the edits; folding, margins, markers,
// lexer and keywords keep what is set, without drawing it. Only what the program calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ScintillaNET
{
	public partial class Scintilla : TextBox
	{
		/// <summary>Scintilla's default tab width, for columns.</summary>
		private const int TabWidth = 8;

		/// <summary>Scintilla's "never" dwell time.</summary>
		private const int DwellForever = 10000000;

		private readonly LineCollection lines;
		private readonly StyleCollection styles = new StyleCollection();
		private readonly MarginCollection margins = new MarginCollection();
		private readonly MarkerCollection markers = new MarkerCollection();
		private readonly IndicatorCollection indicators = new IndicatorCollection();

		// Per character: style and indicator bits; per line: marker bits.
		private readonly List<byte> charStyles = new List<byte>();
		private readonly List<uint> charIndicators = new List<uint>();
		private readonly List<uint> lineMarkers = new List<uint>();

		private readonly Dictionary<string, string> properties = new Dictionary<string, string>();
		private readonly string[] keywordSets = new string[9];
		private readonly Stack<Edit> undoStack = new Stack<Edit>();
		private readonly Stack<Edit> redoStack = new Stack<Edit>();

		private string lastText = string.Empty;
		private int[] lineStarts;
		private int anchor;
		private int caret;
		private int lastSelectionStart;
		private int lastSelectionLength;
		private int endStyled;
		private bool inUndoRedo;
		private bool callTipActive;
		private ToolTip callTip;
		private bool dwelling;
		private int braceHighlight1 = -1;
		private int braceHighlight2 = -1;
		private int braceBad = -1;
		private bool foldMarginColorUsed;
		private Color foldMarginColor;
		private Font textFont;

		public Scintilla()
		{
			lines = new LineCollection(this);
			Multiline = true;
			AcceptsReturn = true;
			AcceptsTab = true;
			WordWrap = false;
			ScrollBars = ScrollBars.Both;
			HideSelection = false;
			MaxLength = int.MaxValue;
			styles[0].FontChanged = ApplyTextFont;
		}

		public event EventHandler<CharAddedEventArgs> CharAdded;

		public event EventHandler<UpdateUIEventArgs> UpdateUI;

		/// <summary>Raised by a click in a sensitive margin; the margins are not drawn here, so never.</summary>
		public event EventHandler<MarginClickEventArgs> MarginClick;

		/// <summary>Raised after text was deleted, before TextChanged.</summary>
		public event EventHandler<ModificationEventArgs> Delete;

		public event EventHandler<DwellEventArgs> DwellStart;

		public event EventHandler<DwellEventArgs> DwellEnd;

		#region Kept settings

		public StyleCollection Styles => styles;

		public MarginCollection Margins => margins;

		public MarkerCollection Markers => markers;

		public IndicatorCollection Indicators => indicators;

		public Lexer Lexer { get; set; }

		public AutomaticFold AutomaticFold { get; set; }

		public IndentView IndentationGuides { get; set; }

		public WhitespaceMode ViewWhitespace { get; set; }

		public int HighlightGuide { get; set; }

		public int ExtraAscent { get; set; }

		public int ScrollWidth { get; set; } = 2000;

		public bool ScrollWidthTracking { get; set; }

		public int MouseDwellTime { get; set; } = DwellForever;

		public bool MultipleSelection { get; set; }

		public SearchFlags SearchFlags { get; set; }

		public char AutoCSeparator { get; set; } = ' ';

		public bool AutoCIgnoreCase { get; set; }

		public bool AutoCDropRestOfWord { get; set; }

		public int AutoCMaxHeight { get; set; } = 5;

		public bool CallTipActive => callTipActive;

		public bool HScrollBar
		{
			get { return ScrollBars == ScrollBars.Both || ScrollBars == ScrollBars.Horizontal; }
			set { ScrollBars = value ? ScrollBars.Both : ScrollBars.Vertical; }
		}

		public void SetProperty(string name, string value)
		{
			properties[name] = value;
		}

		public void SetKeywords(int set, string keywords)
		{
			keywordSets[set] = keywords;
		}

		public void SetFoldMarginColor(bool use, Color color)
		{
			foldMarginColorUsed = use;
			foldMarginColor = color;
		}

		/// <summary>Sets the default style to Scintilla's defaults.</summary>
		public void StyleResetDefault()
		{
			styles[Style.Default].Reset();
		}

		/// <summary>Gives every style the default style's settings.</summary>
		public void StyleClearAll()
		{
			Style defaultStyle = styles[Style.Default];
			for (int i = 0; i < styles.Count; i++)
			{
				if (i != Style.Default)
				{
					styles[i].CopyFrom(defaultStyle);
				}
			}
		}

		/// <summary>The text box shows all text in the font of style 0.</summary>
		private void ApplyTextFont()
		{
			Style textStyle = styles[0];
			if (string.IsNullOrEmpty(textStyle.Font) || textStyle.Size <= 0)
			{
				return;
			}
			Font previous = textFont;
			textFont = new Font(textStyle.Font, textStyle.Size);
			Font = textFont;
			previous?.Dispose();
		}

		/// <summary>Only folds found by a lexer could change; none are, so nothing folds.</summary>
		public void FoldAll(FoldAction action)
		{
		}

		public void BraceHighlight(int position1, int position2)
		{
			braceHighlight1 = position1;
			braceHighlight2 = position2;
			braceBad = -1;
		}

		public void BraceBadLight(int position)
		{
			braceBad = position;
			braceHighlight1 = braceHighlight2 = -1;
		}

		#endregion

		#region Lines and positions

		public new LineCollection Lines => lines;

		internal int LineCount => GetLineStarts().Length;

		public int CurrentLine => LineFromPosition(CurrentPosition);

		/// <summary>The caret; setting it keeps the anchor, so the text between is selected.</summary>
		public int CurrentPosition
		{
			get
			{
				ReadSelection(out _, out int current);
				return current;
			}
			set
			{
				ReadSelection(out int currentAnchor, out _);
				WriteSelection(currentAnchor, value);
			}
		}

		/// <summary>The other end of the selection; setting it keeps the caret.</summary>
		public int AnchorPosition
		{
			get
			{
				ReadSelection(out int currentAnchor, out _);
				return currentAnchor;
			}
			set
			{
				ReadSelection(out _, out int current);
				WriteSelection(value, current);
			}
		}

		/// <summary>Start of the selection; setting it moves the anchor there, and the caret if before.</summary>
		public new int SelectionStart
		{
			get { return base.SelectionStart; }
			set
			{
				ReadSelection(out _, out int current);
				WriteSelection(value, Math.Max(current, ClampPosition(value)));
			}
		}

		/// <summary>End of the selection; setting it moves the caret there, and the anchor if after.</summary>
		public int SelectionEnd
		{
			get
			{
				ReadSelection(out int currentAnchor, out int current);
				return Math.Max(currentAnchor, current);
			}
			set
			{
				ReadSelection(out int currentAnchor, out _);
				WriteSelection(Math.Min(currentAnchor, ClampPosition(value)), value);
			}
		}

		/// <summary>Length of the selection in characters (Mono's text box counts each line break in it as more).</summary>
		public new int SelectionLength => SelectionEnd - SelectionStart;

		public int LinesOnScreen => Math.Max(1, ClientSize.Height / Math.Max(1, Font.Height));

		public int FirstVisibleLine
		{
			get { return LineFromPosition(GetCharIndexFromPosition(new Point(1, 1))); }
			set
			{
				// Scrolls to the end and back, so that the line comes to the top; the selection stays.
				int line = Math.Max(0, Math.Min(value, LineCount - 1));
				ReadSelection(out int currentAnchor, out int current);
				base.Select(TextLength, 0);
				ScrollToCaret();
				base.Select(LineStart(line), 0);
				ScrollToCaret();
				WriteSelection(currentAnchor, current);
			}
		}

		public int LineFromPosition(int position)
		{
			int[] starts = GetLineStarts();
			int index = Array.BinarySearch(starts, ClampPosition(position));
			return index >= 0 ? index : ~index - 1;
		}

		internal int LineStart(int line)
		{
			int[] starts = GetLineStarts();
			return starts[Math.Max(0, Math.Min(line, starts.Length - 1))];
		}

		internal int LineEnd(int line)
		{
			int[] starts = GetLineStarts();
			return line + 1 < starts.Length ? starts[Math.Max(0, line + 1)] : lastText.Length;
		}

		/// <summary>The column of a position, with tabs to the next tab stop.</summary>
		public int GetColumn(int position)
		{
			position = ClampPosition(position);
			int column = 0;
			for (int i = LineStart(LineFromPosition(position)); i < position; i++)
			{
				column = lastText[i] == '\t' ? (column / TabWidth + 1) * TabWidth : column + 1;
			}
			return column;
		}

		/// <summary>The character code at a position, 0 outside the text.</summary>
		public int GetCharAt(int position)
		{
			return position >= 0 && position < lastText.Length ? lastText[position] : 0;
		}

		public string GetTextRange(int position, int length)
		{
			position = ClampPosition(position);
			length = Math.Max(0, Math.Min(length, lastText.Length - position));
			return lastText.Substring(position, length);
		}

		public int CharPositionFromPoint(int x, int y)
		{
			return GetCharIndexFromPosition(new Point(x, y));
		}

		/// <summary>Moves back over word characters, or with onlyWordCharacters false over the class of the character before.</summary>
		public int WordStartPosition(int position, bool onlyWordCharacters)
		{
			position = ClampPosition(position);
			int characterClass = onlyWordCharacters || position == 0 ? ClassWord : CharacterClass(lastText[position - 1]);
			while (position > 0 && CharacterClass(lastText[position - 1]) == characterClass)
			{
				position--;
			}
			return position;
		}

		private int WordEndPosition(int position, bool onlyWordCharacters)
		{
			position = ClampPosition(position);
			int characterClass = onlyWordCharacters || position == lastText.Length ? ClassWord : CharacterClass(lastText[position]);
			while (position < lastText.Length && CharacterClass(lastText[position]) == characterClass)
			{
				position++;
			}
			return position;
		}

		public string GetWordFromPosition(int position)
		{
			int start = WordStartPosition(position, true);
			int end = WordEndPosition(position, true);
			return GetTextRange(start, end - start);
		}

		/// <summary>The position of the brace matching the one at a position, or -1.</summary>
		public int BraceMatch(int position)
		{
			const string braces = "()[]{}<>";
			int index = braces.IndexOf((char)GetCharAt(position));
			if (position < 0 || position >= lastText.Length || index < 0)
			{
				return -1;
			}
			char brace = braces[index];
			char match = braces[index ^ 1];
			int step = index % 2 == 0 ? 1 : -1;
			int depth = 0;
			for (int i = position; i >= 0 && i < lastText.Length; i += step)
			{
				if (lastText[i] == brace)
				{
					depth++;
				}
				else if (lastText[i] == match && --depth == 0)
				{
					return i;
				}
			}
			return -1;
		}

		public int TextWidth(int style, string text)
		{
			Style textStyle = styles[style];
			using (Font font = new Font(textStyle.Font ?? Font.Name, textStyle.Size > 0 ? textStyle.Size : Font.Size))
			{
				return TextRenderer.MeasureText(text, font).Width;
			}
		}

		#endregion

		#region Selection

		/// <summary>Caret and anchor at a position, scrolled into view.</summary>
		public void GotoPosition(int position)
		{
			WriteSelection(position, position);
			ScrollToCaret();
		}

		public void SetSelection(int caretPosition, int anchorPosition)
		{
			WriteSelection(anchorPosition, caretPosition);
			ScrollToCaret();
		}

		/// <summary>One empty selection at the start remains.</summary>
		public void ClearSelections()
		{
			WriteSelection(0, 0);
		}

		/// <summary>The text box shows one selection: the one added last.</summary>
		public void AddSelection(int caretPosition, int anchorPosition)
		{
			WriteSelection(anchorPosition, caretPosition);
		}

		public void ScrollCaret()
		{
			ScrollToCaret();
		}

		#endregion

		#region Editing

		public void InsertText(int position, string text)
		{
			ReplaceRange(position < 0 ? CurrentPosition : position, 0, text, false);
		}

		/// <summary>Inserts at the caret and puts the caret after the text.</summary>
		public void AddText(string text)
		{
			int position = CurrentPosition;
			ReplaceRange(position, 0, text, false);
			WriteSelection(position + text.Length, position + text.Length);
		}

		public void DeleteRange(int position, int length)
		{
			ReplaceRange(position, length, string.Empty, false);
		}

		/// <summary>Replaces the selection between anchor and caret, in text positions as DeleteRange.</summary>
		public void ReplaceSelection(string text)
		{
			ReadSelection(out int currentAnchor, out int current);
			ReplaceRange(Math.Min(currentAnchor, current), Math.Abs(current - currentAnchor), text, true);
			ScrollToCaret();
		}

		public void ClearAll()
		{
			if (!ReadOnly)
			{
				Text = string.Empty;
			}
		}

		public bool CanPaste => !ReadOnly && Clipboard.ContainsText();

		public new bool CanUndo => undoStack.Count > 0;

		public bool CanRedo => redoStack.Count > 0;

		public new void Undo()
		{
			if (!ReadOnly && undoStack.Count > 0)
			{
				Edit edit = undoStack.Pop();
				ApplyEdit(edit.Position, edit.Inserted, edit.Removed);
				redoStack.Push(edit);
			}
		}

		public void Redo()
		{
			if (!ReadOnly && redoStack.Count > 0)
			{
				Edit edit = redoStack.Pop();
				ApplyEdit(edit.Position, edit.Removed, edit.Inserted);
				undoStack.Push(edit);
			}
		}

		private void ApplyEdit(int position, string current, string replacement)
		{
			inUndoRedo = true;
			try
			{
				ReplaceRange(position, current.Length, replacement, false);
				WriteSelection(position + replacement.Length, position + replacement.Length);
				ScrollToCaret();
			}
			finally
			{
				inUndoRedo = false;
			}
		}

		/// <summary>
		/// Replaces a range of the text. Caret and anchor move as in Scintilla: positions after the
		/// range move with the text, positions inside it go to its start; with caretAfter both go
		/// after the new text.
		/// </summary>
		private void ReplaceRange(int start, int length, string text, bool caretAfter)
		{
			if (ReadOnly)
			{
				return;
			}
			start = ClampPosition(start);
			length = Math.Max(0, Math.Min(length, lastText.Length - start));
			text = text ?? string.Empty;
			ReadSelection(out int currentAnchor, out int current);
			if (caretAfter)
			{
				currentAnchor = current = start + text.Length;
			}
			else
			{
				currentAnchor = MovePosition(currentAnchor, start, length, text.Length);
				current = MovePosition(current, start, length, text.Length);
			}
			base.Select(start, length);
			SelectedText = text;
			WriteSelection(currentAnchor, current);
		}

		private static int MovePosition(int position, int start, int removed, int inserted)
		{
			if (position <= start)
			{
				return position;
			}
			if (position >= start + removed)
			{
				return position - removed + inserted;
			}
			return start;
		}

		#endregion

		#region Target and search

		public int TargetStart { get; set; }

		public int TargetEnd { get; set; }

		public string TargetText => GetTextRange(Math.Min(TargetStart, TargetEnd), Math.Abs(TargetEnd - TargetStart));

		/// <summary>
		/// Finds the text between TargetStart and TargetEnd (backwards when the start is after the
		/// end) with SearchFlags; on a match the target becomes the match and its start is returned,
		/// else -1.
		/// </summary>
		public int SearchInTarget(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return -1;
			}
			bool backwards = TargetStart > TargetEnd;
			int start = ClampPosition(Math.Min(TargetStart, TargetEnd));
			int end = ClampPosition(Math.Max(TargetStart, TargetEnd));
			string pattern = (SearchFlags & SearchFlags.Regex) != 0 ? text : Regex.Escape(text);
			if ((SearchFlags & SearchFlags.WholeWord) != 0)
			{
				pattern = @"(?<![\w])" + pattern + @"(?![\w])";
			}
			else if ((SearchFlags & SearchFlags.WordStart) != 0)
			{
				pattern = @"(?<![\w])" + pattern;
			}
			RegexOptions options = RegexOptions.Multiline | ((SearchFlags & SearchFlags.MatchCase) != 0 ? RegexOptions.None : RegexOptions.IgnoreCase);
			if (backwards)
			{
				options |= RegexOptions.RightToLeft;
			}
			Match match = new Regex(pattern, options).Match(lastText, backwards ? end : start);
			if (!match.Success || match.Index < start || match.Index + match.Length > end)
			{
				return -1;
			}
			TargetStart = match.Index;
			TargetEnd = match.Index + match.Length;
			return match.Index;
		}

		/// <summary>Replaces the target; the target then spans the new text, whose length is returned.</summary>
		public int ReplaceTarget(string text)
		{
			text = text ?? string.Empty;
			int start = ClampPosition(Math.Min(TargetStart, TargetEnd));
			int end = ClampPosition(Math.Max(TargetStart, TargetEnd));
			ReplaceRange(start, end - start, text, false);
			TargetStart = start;
			TargetEnd = start + text.Length;
			return text.Length;
		}

		#endregion

		#region Styling, indicators and markers

		public void StartStyling(int position)
		{
			endStyled = ClampPosition(position);
		}

		/// <summary>Gives the next characters from the styling position a style.</summary>
		public void SetStyling(int length, int style)
		{
			int end = Math.Min(endStyled + Math.Max(0, length), charStyles.Count);
			for (int i = endStyled; i < end; i++)
			{
				charStyles[i] = (byte)style;
			}
			endStyled = end;
		}

		public int GetStyleAt(int position)
		{
			return position >= 0 && position < charStyles.Count ? charStyles[position] : 0;
		}

		public int GetEndStyled()
		{
			return endStyled;
		}

		public int IndicatorCurrent { get; set; }

		public void IndicatorFillRange(int position, int length)
		{
			SetIndicator(position, length, true);
		}

		public void IndicatorClearRange(int position, int length)
		{
			SetIndicator(position, length, false);
		}

		/// <summary>The indicators at a position, one bit each.</summary>
		public uint IndicatorAllOnFor(int position)
		{
			return position >= 0 && position < charIndicators.Count ? charIndicators[position] : 0u;
		}

		private void SetIndicator(int position, int length, bool on)
		{
			uint bit = 1u << IndicatorCurrent;
			int end = Math.Min(position + Math.Max(0, length), charIndicators.Count);
			for (int i = Math.Max(0, position); i < end; i++)
			{
				charIndicators[i] = on ? charIndicators[i] | bit : charIndicators[i] & ~bit;
			}
		}

		internal uint GetLineMarkers(int line)
		{
			return line >= 0 && line < lineMarkers.Count ? lineMarkers[line] : 0u;
		}

		internal void SetLineMarkers(int line, uint markerBits)
		{
			if (line >= 0 && line < LineCount)
			{
				while (lineMarkers.Count <= line)
				{
					lineMarkers.Add(0u);
				}
				lineMarkers[line] = markerBits;
			}
		}

		#endregion

		#region Call tips

		public void CallTipShow(int position, string definition)
		{
			if (callTip == null)
			{
				callTip = new ToolTip();
			}
			callTip.Show(definition, this, PointBelowPosition(position));
			callTipActive = true;
		}

		public void CallTipCancel()
		{
			callTip?.Hide(this);
			callTipActive = false;
		}

		#endregion

		#region Text box events

		protected override void OnTextChanged(EventArgs e)
		{
			string text = Text;
			string oldText = lastText;
			int oldLineOfChange = 0;
			bool changeAtLineStart = false;
			int prefix = 0;
			int limit = Math.Min(oldText.Length, text.Length);
			while (prefix < limit && oldText[prefix] == text[prefix])
			{
				prefix++;
			}
			int suffix = 0;
			while (suffix < limit - prefix && oldText[oldText.Length - 1 - suffix] == text[text.Length - 1 - suffix])
			{
				suffix++;
			}
			string removed = oldText.Substring(prefix, oldText.Length - prefix - suffix);
			string inserted = text.Substring(prefix, text.Length - prefix - suffix);
			if (removed.Length > 0 || inserted.Length > 0)
			{
				oldLineOfChange = LineFromPosition(prefix);
				changeAtLineStart = LineStart(oldLineOfChange) == prefix;
			}
			lastText = text;
			lineStarts = null;
			if (removed.Length > 0 || inserted.Length > 0)
			{
				FollowEdit(prefix, removed, inserted, oldLineOfChange, changeAtLineStart);
				if (!inUndoRedo)
				{
					undoStack.Push(new Edit(prefix, removed, inserted));
					redoStack.Clear();
				}
				if (removed.Length > 0)
				{
					Delete?.Invoke(this, new ModificationEventArgs(prefix, removed));
				}
			}
			base.OnTextChanged(e);
			NotifyUpdateUI(UpdateChange.Content);
		}

		/// <summary>
		/// Moves styles, indicators and line markers with an edit. Markers of removed lines join the
		/// line of the edit; text inserted with line breaks at a line start pushes its markers down.
		/// </summary>
		private void FollowEdit(int position, string removed, string inserted, int line, bool atLineStart)
		{
			int removeCount = Math.Min(removed.Length, Math.Max(0, charStyles.Count - position));
			if (position <= charStyles.Count)
			{
				charStyles.RemoveRange(position, removeCount);
				charStyles.InsertRange(position, new byte[inserted.Length]);
				charIndicators.RemoveRange(position, removeCount);
				charIndicators.InsertRange(position, new uint[inserted.Length]);
			}
			else
			{
				ResetCharState();
			}
			int newLineStart = lastText.LastIndexOf('\n', Math.Max(0, Math.Min(position, lastText.Length) - 1)) + 1;
			endStyled = Math.Min(endStyled, position == 0 ? 0 : newLineStart);

			int removedLines = CountLineBreaks(removed);
			int insertedLines = CountLineBreaks(inserted);
			if (line < lineMarkers.Count)
			{
				uint merged = 0;
				for (int i = 0; i < removedLines && line + 1 < lineMarkers.Count; i++)
				{
					merged |= lineMarkers[line + 1];
					lineMarkers.RemoveAt(line + 1);
				}
				lineMarkers[line] |= merged;
				if (insertedLines > 0)
				{
					lineMarkers.InsertRange(atLineStart && removedLines == 0 ? line : line + 1, new uint[insertedLines]);
				}
			}
			if (lineMarkers.Count > LineCount)
			{
				lineMarkers.RemoveRange(LineCount, lineMarkers.Count - LineCount);
			}
		}

		private void ResetCharState()
		{
			charStyles.Clear();
			charStyles.AddRange(new byte[lastText.Length]);
			charIndicators.Clear();
			charIndicators.AddRange(new uint[lastText.Length]);
		}

		private static int CountLineBreaks(string text)
		{
			int count = 0;
			foreach (char ch in text)
			{
				if (ch == '\n')
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Enter, Backspace and Tab, and the clipboard and undo keys, are done here as Scintilla
		/// does them on the key, not left to the text box's typed characters (which the program may
		/// mark handled). Enter raises CharAdded for its '\r' and '\n'.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled)
			{
				return;
			}
			if (AutoCActive && HandleAutoCKey(e.KeyData))
			{
				e.Handled = true;
				e.SuppressKeyPress = true;
				return;
			}
			bool done = true;
			switch (e.KeyData)
			{
			case Keys.Enter:
			case Keys.Shift | Keys.Enter:
				if (!ReadOnly)
				{
					ReplaceRange(SelectionStart, SelectionLength, "\r\n", true);
					ScrollToCaret();
					CharAdded?.Invoke(this, new CharAddedEventArgs('\r'));
					CharAdded?.Invoke(this, new CharAddedEventArgs('\n'));
				}
				break;
			case Keys.Back:
				if (SelectionLength > 0)
				{
					ReplaceRange(SelectionStart, SelectionLength, string.Empty, true);
				}
				else if (CurrentPosition > 0)
				{
					int position = CurrentPosition;
					int length = position > 1 && lastText[position - 1] == '\n' && lastText[position - 2] == '\r' ? 2 : 1;
					ReplaceRange(position - length, length, string.Empty, true);
				}
				AutoCAfterEdit();
				break;
			case Keys.Tab:
				ReplaceRange(SelectionStart, SelectionLength, "\t", true);
				break;
			case Keys.Control | Keys.Z:
				Undo();
				break;
			case Keys.Control | Keys.Y:
				Redo();
				break;
			case Keys.Control | Keys.X:
				if (!ReadOnly)
				{
					Cut();
				}
				break;
			case Keys.Control | Keys.C:
				Copy();
				break;
			case Keys.Control | Keys.V:
				if (!ReadOnly)
				{
					Paste();
				}
				break;
			case Keys.Control | Keys.A:
				SelectAll();
				break;
			default:
				done = false;
				break;
			}
			if (done)
			{
				e.Handled = true;
				e.SuppressKeyPress = true;
				NotifyUpdateUI(0);
			}
		}

		/// <summary>A typed character replaces the selection, then CharAdded is raised.</summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (e.Handled || e.KeyChar < ' ' || e.KeyChar == (char)127)
			{
				return;
			}
			e.Handled = true;
			if (!ReadOnly)
			{
				bool listShown = AutoCActive;
				ReplaceRange(SelectionStart, SelectionLength, e.KeyChar.ToString(), true);
				ScrollToCaret();
				CharAdded?.Invoke(this, new CharAddedEventArgs(e.KeyChar));
				if (listShown)
				{
					AutoCAfterEdit();
				}
			}
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			NotifyUpdateUI(0);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			AutoCCancel();
			base.OnMouseDown(e);
			NotifyUpdateUI(0);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			NotifyUpdateUI(0);
		}

		/// <summary>A resting mouse starts a dwell when a dwell time is set; moving ends it.</summary>
		protected override void OnMouseHover(EventArgs e)
		{
			base.OnMouseHover(e);
			if (MouseDwellTime < DwellForever && !dwelling)
			{
				dwelling = true;
				Point point = PointToClient(Cursor.Position);
				DwellStart?.Invoke(this, new DwellEventArgs(CharPositionFromPoint(point.X, point.Y)));
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (dwelling)
			{
				dwelling = false;
				DwellEnd?.Invoke(this, new DwellEventArgs(CharPositionFromPoint(e.X, e.Y)));
				ResetMouseEventArgs();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				callTip?.Dispose();
				callTip = null;
				autoCList?.Dispose();
				autoCList = null;
			}
			base.Dispose(disposing);
			if (disposing)
			{
				textFont?.Dispose();
				textFont = null;
			}
		}

		/// <summary>Raises UpdateUI for the given change, with Selection when the selection moved.</summary>
		private void NotifyUpdateUI(UpdateChange change)
		{
			AutoCCheckCaret();
			int start = base.SelectionStart;
			int length = base.SelectionLength;
			if (start != lastSelectionStart || length != lastSelectionLength)
			{
				lastSelectionStart = start;
				lastSelectionLength = length;
				change |= UpdateChange.Selection;
			}
			if (change != 0)
			{
				UpdateUI?.Invoke(this, new UpdateUIEventArgs(change));
			}
		}

		#endregion

		#region Helpers

		private const int ClassSpace = 0;
		private const int ClassNewLine = 1;
		private const int ClassWord = 2;
		private const int ClassPunctuation = 3;

		private static int CharacterClass(char ch)
		{
			if (ch == '\r' || ch == '\n')
			{
				return ClassNewLine;
			}
			if (ch == ' ' || ch == '\t')
			{
				return ClassSpace;
			}
			if (char.IsLetterOrDigit(ch) || ch == '_' || ch >= 0x80)
			{
				return ClassWord;
			}
			return ClassPunctuation;
		}

		/// <summary>The client point just below the character at a position, also at the end of the text.</summary>
		private Point PointBelowPosition(int position)
		{
			position = ClampPosition(position);
			Point point;
			if (position < lastText.Length || position == 0)
			{
				point = GetPositionFromCharIndex(position);
			}
			else if (lastText[position - 1] == '\n')
			{
				point = GetPositionFromCharIndex(LineStart(LineFromPosition(position - 1)));
				point = new Point(point.X, point.Y + Font.Height);
			}
			else
			{
				point = GetPositionFromCharIndex(position - 1);
				point.X += TextRenderer.MeasureText(lastText[position - 1].ToString(), Font, Size.Empty, TextFormatFlags.NoPadding).Width;
			}
			point.Y += Font.Height;
			return point;
		}

		private int ClampPosition(int position)
		{
			return Math.Max(0, Math.Min(position, lastText.Length));
		}

		private int[] GetLineStarts()
		{
			if (lineStarts == null)
			{
				List<int> starts = new List<int> { 0 };
				for (int i = 0; i < lastText.Length; i++)
				{
					if (lastText[i] == '\n')
					{
						starts.Add(i + 1);
					}
				}
				lineStarts = starts.ToArray();
			}
			return lineStarts;
		}

		/// <summary>
		/// Reads anchor and caret: those last set here while the text box still shows that
		/// selection, else the text box's selection with the caret at its end. The length is that
		/// of the selected text: Mono's text box counts each line break in a selection as more.
		/// </summary>
		private void ReadSelection(out int currentAnchor, out int current)
		{
			int start = base.SelectionStart;
			int length = base.SelectedText.Length;
			if (Math.Min(anchor, caret) == start && Math.Abs(caret - anchor) == length)
			{
				currentAnchor = anchor;
				current = caret;
			}
			else
			{
				currentAnchor = start;
				current = start + length;
			}
		}

		private void WriteSelection(int newAnchor, int newCaret)
		{
			anchor = ClampPosition(newAnchor);
			caret = ClampPosition(newCaret);
			base.Select(Math.Min(anchor, caret), Math.Abs(caret - anchor));
			NotifyUpdateUI(0);
		}

		private sealed class Edit
		{
			internal Edit(int position, string removed, string inserted)
			{
				Position = position;
				Removed = removed;
				Inserted = inserted;
			}

			internal int Position { get; }

			internal string Removed { get; }

			internal string Inserted { get; }
		}

		#endregion
	}
}
