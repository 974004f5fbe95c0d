/*
 * Adds autocompletion, call-tip handling, operator spacing and styling to a commentable Scintilla
 * editor for scripts where ';' starts a comment. Key and character events set shared state
 * (LastTyped, CurrentTrigger, completionPending, m_ACTriggered, isDeleting) in a set order:
 * KeyDown clears it, CharAdded or AutoCCompleted fills it, KeyUp uses it to fix spacing and reopen
 * the list. Each text change resets the whole document to style 0, and subclasses then restyle
 * lines through virtual hooks. Subclasses supply the completion lists and key handling.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ScintillaNET;
using System.Drawing;
using PCSWMM.Scripts;

/// <summary>
/// Virtual members with empty or null bodies are extension points; with none overridden, no
/// completion list is ever shown.
/// </summary>
class ScriptEditor2 : CommentableScintilla
{
    #region Private Fields

    /// <summary>
    /// Brace-match state that ScriptEditorHelper.MatchBraces reads and updates on every UI update.
    /// </summary>
    private int iCalltip;
    protected string LastWord;
    protected string DottedWord;
    /// <summary>
    /// Last line-number margin width, kept by ScriptEditorHelper.SetLineNumberColumnWidth between
    /// text changes.
    /// </summary>
    private int dynamicsWidthL;
    /// <summary>
    /// True from a completion until the next typed character, so TextChanged keeps LastWord,
    /// DottedWord and LastTyped while the inserted text lands.
    /// </summary>
    private bool m_ACTriggered;
    /// <summary>
    /// Set by AutoCCompleted and cleared by KeyDown, so KeyUp only does post-completion spacing for
    /// the key that finished a completion.
    /// </summary>
    private bool completionPending;
    private bool spaceTyped;
    protected string CurrentTrigger;
    protected string LastTyped;
    private bool isDeleting;
    private int last2CallTipPosition;
    /// <summary>
    /// Its first character is used as both the autocompletion list separator and the comment
    /// separator, so completion text must separate items with ';'.
    /// </summary>
    protected string Separator = ";";

    #endregion

    #region Ctor

    internal ScriptEditor2(string fontName)
    {
        // Hands the base class the separator and two menu callbacks: one adds a separator and one
        // rebuilds the comment toggle item for the clicked line.
        this.Initialize(Separator[0], new Action<ContextMenuStrip>(this.AddSeparatorItem), new Action<ContextMenuStrip, ScintillaNET.Line>(this.UpdateCommentMenuItem), null);
        this.AutoCSeparator = Separator[0];
        this.HScrollBar = false;
        this.TextChanged += new EventHandler(this.TextBox_TextChanged);
        this.UpdateUI += this.StyledTextBox_UpdateUI;
        this.CharAdded += TextBox_CharAdded;
        this.AutoCCompleted += TextBox_AutoCCompleted;
        this.KeyPress += TextBox_KeyPress;
        this.KeyDown += TextBox_KeyDown;
        this.KeyUp += TextBox_KeyUp;

        // Runs after the handlers are attached; a null font name skips all style and lexer setup.
        this.SetFontAndLanguage(fontName, 10);
        this.AutoCDropRestOfWord = true;
    }
    #endregion

    #region Menu Items
    /// <summary>
    /// At most one of the two keyed items exists, so removing whichever is present and adding one
    /// back keeps a single toggle item. It reads "remove" on comment lines and "add" elsewhere, and
    /// both versions call the same toggle handler.
    /// </summary>
    private void UpdateCommentMenuItem(ContextMenuStrip menu, ScintillaNET.Line line)
    {
        if(menu.Items.ContainsKey("ADDCMT"))
        {
            menu.Items.RemoveByKey("ADDCMT");
        }
        else if(menu.Items.ContainsKey("RMCMT"))
        {
            menu.Items.RemoveByKey("RMCMT");
        }
        EventHandler eventHandler = this.ToggleCommentMenuItem_Click;
        if(this.IsCommentLine(line))
        {
            menu.Items.Add(Localizer2.GetLocalizedString("10107"), null, eventHandler).Name = "RMCMT";
        }
        else
        {
            menu.Items.Add(Localizer2.GetLocalizedString("10106"), null, eventHandler).Name = "ADDCMT";
        }
    }
    private void AddSeparatorItem(ContextMenuStrip menu)
    {
        menu.Items.Add(new ToolStripSeparator());
    }
    #endregion

    protected bool TryReadToken(string text, ref int position, out WordToken token)
    {
        return TryReadToken2(text, ref position, out token);
    }
    /// <summary>
    /// Skips spaces and tabs, then reads up to the next space, tab, CR or LF. For "  ab cd" from 0
    /// it returns token (2, 2, "ab") and sets position to 5, just past the delimiter. If the next
    /// non-blank character is a line break, the token would be empty, so it returns false without
    /// moving past that break.
    /// </summary>
    internal static bool TryReadToken2(string text, ref int position, out WordToken token)
    {
        if(null != text)
        {
            char[] chars = new char[] { ' ', '\t', '\r', '\n' };
            while(position < text.Length && (text[position] == ' ' || text[position] == '\t'))
            {
                position++;
            }
            if(position < text.Length)
            {
                int num = text.IndexOfAny(chars, position);
                if(-1 == num)
                {
                    num = text.Length;
                }
                if(num > position)
                {
                    token = new WordToken(position, num - position, text.Substring(position, num - position));
                    position = num + 1;
                    return true;
                }
            }
        }
        token = null;
        return false;
    }

    /// <summary>
    /// Accepts any number AppHelpers.TryParseDouble takes, or exactly two ':'-separated integers:
    /// "12:30" passes and "1:2:3" fails. The integer parts are not range-checked, so "99:75" passes
    /// too.
    /// </summary>
    internal static bool IsNumberOrClockTime(string text)
    {
        double num;

        if(AppHelpers.TryParseDouble(text, out num))
        {
            return true;
        }
        string[] array = text.Split(new char[]
       {
            ':'
       });

        if(2 == array.Length)
        {
            int i2;
  
            if(!AppHelpers.TryToInt(array[0], out i2))
           {
                return false;
            }
            if(!AppHelpers.TryToInt(array[1], out i2))
            {
                return false;
            }
            return true;
        }
        return false;
    }

    private void SetStyle(string fontName, int fontSize, params int[] stylesIds)
    {
        for(int i = 0; i < stylesIds.Length; i++)
        {
            this.Styles[stylesIds[i]].Font = fontName;
            this.Styles[stylesIds[i]].Size = fontSize;
        }
    }
    private void SetFontAndLanguage(string fontName, int fontSize)
    {
        if(fontName == null)
        {
            return;
        }
        // StyleClearAll copies the reset default style to every style, so it must run before the
        // per-style settings below or it would wipe them.
        this.StyleResetDefault();
        this.StyleClearAll();
        this.Lexer = Lexer.BlitzBasic;
        // new int[1] is a one-element array holding 0, so only style 0 gets the given font here;
        // SetStyleColors then copies style 0's font to the other lexer styles.
        this.SetStyle(fontName, fontSize, new int[1]);
        this.AutoCMaxHeight = 12;
        this.AutoCIgnoreCase = true;
        this.SetLineNumberOptions();
        this.SetStyle(DefaultFontName(), fontSize - 1, 33);
        this.Styles[33].ForeColor = Color.Gray;
        this.SetStyleColors();
        // Runs after SetStyleColors, so style 7's red underline replaces the black set there.
        // StyleRange uses style 7 for ranges away from the caret.
        this.Styles[7].Underline = true;
        this.Styles[7].ForeColor = Color.Red;
        this.Styles[32].ForeColor = Color.Black;
        ScintillaNET.Style callTipStyle = this.Styles[38];
        // Call tips use a font two points smaller than the editor text.
        this.SetStyle(fontName, fontSize - 2, 38);
        callTipStyle.ForeColor = Color.FromKnownColor(KnownColor.ActiveCaptionText);
    }
    private void SetStyleColors()
    {
        this.Styles[0].ForeColor = Color.FromArgb(0, 0, 0);
        this.Styles[1].ForeColor = Color.FromArgb(0, 128, 0);
        this.Styles[3].Bold = true;
        this.Styles[6].Bold = true;
        this.Styles[7].ForeColor = Color.Black;
        this.Styles[9].ForeColor = Color.FromArgb(0, 0, 0);
        this.Styles[9].BackColor = Color.FromArgb(232, 232, 255);
        this.Styles[9].FillLine = true;
        this.Styles[3].Case = StyleCase.Mixed;
        this.Styles[10].Case = StyleCase.Mixed;
        this.Styles[11].Case = StyleCase.Mixed;
        this.Styles[12].Case = StyleCase.Mixed;
        this.Styles[10].ForeColor = Color.DarkRed;
        this.Styles[11].ForeColor = this.Styles[12].ForeColor = Color.FromArgb(208, 102, 0);
        // Copies style 0's font and size to the listed lexer styles so all token kinds share the
        // editor font.
        this.SetStyle(this.Styles[0].Font, this.Styles[0].Size, 3, 10, 11, 12, 1, 2, 7, 6);
        this.Styles[2].ForeColor = Color.FromArgb(153, 51, 0);
        this.Styles[3].ForeColor = Color.FromArgb(51, 102, 204);
        this.Styles[4].ForeColor = Color.FromArgb(102, 102, 102);
        this.Styles[34].ForeColor = Color.FromArgb(51, 102, 204);
        this.Styles[6].ForeColor = Color.FromArgb(51, 102, 204);
        this.IndentationGuides = IndentView.LookBoth;
    }

    private void TextBox_TextChanged(object sender, EventArgs e)
    {
        try
        {
            // Resizes the line-number margin as the line count changes; SetLineNumberOptions
            // leaves its width at 0 at first.
            ScriptEditorHelper.SetLineNumberColumnWidth(this, ref this.dynamicsWidthL);

            if (!this.AutoCActive && !m_ACTriggered)
            {
                this.LastWord = null;
                this.DottedWord = null;
                this.LastTyped = null;
            }

            if (this.isDeleting)
            {
                this.isDeleting = false;

                CheckDeletedCommentBlock();
            }

            // Resets the whole text to style 0 before OnLineStyled runs for every line, so
            // subclass styling always starts from plain text. Any exception ends the handler
            // without further work.
            this.StartStyling(0);
            this.SetStyling(this.Text.Length, 0);

            this.OnStylingRefresh();

            for (int num = 0; num < (Lines).Count; num++)
            {
                OnLineStyled((Lines)[num], true);
            }

            this.OnAfterTextChanged();
        }
        catch { return; }
    }

    protected virtual void OnStylingRefresh() { }
    protected virtual void OnAfterTextChanged() { }

    #region OnText
    protected virtual void OnLineStyled(ScintillaNET.Line line, bool fullRefresh = true)
    {
    }
  
    /// <summary>
    /// The finally block reopens the completion list for CurrentTrigger even when post-completion
    /// handling throws; UpdateAutoCShow does nothing when the trigger is null or empty.
    /// </summary>
    private void TextBox_KeyUp(object sender, KeyEventArgs e)
    {
        try
        {
            if (this.completionPending)
            {
                HandleKeyAfterCompletion(e);
            }
        }
        catch { }
        finally
        {
            UpdateAutoCShow(CurrentTrigger, 0);
        }
    }

    protected virtual bool TryHandleKey(int charAt, ref int position)
    {
        return false;
    }

    /// <summary>
    /// Runs on key-up after a completion. Space resolves a follow-up trigger and, after a completed
    /// word ending in ')', removes one space before the caret and offers that character to
    /// TryHandleKey. Other keys make sure one space separates the completed word from what follows.
    /// </summary>
    private void HandleKeyAfterCompletion(KeyEventArgs e)
    {
        int num = this.CurrentPosition;
        int charAt = this.GetCharAt(num);

        if (Keys.Space == e.KeyData)
        {
            if (this.CurrentTrigger == null)
            {
                this.CurrentTrigger = ResolveCompletionPrefix(this.LastTyped);
            }
            else if (this.CurrentTrigger == this.LastTyped && this.LastTyped == "=")
            {
                this.CurrentTrigger = ResolveCompletionPrefix(this.LastTyped);
            }

            if (this.LastTyped != null && this.LastTyped.EndsWith(")"))
            {
                num--;
                charAt = this.GetCharAt(num);
                if (charAt == 32)
                {
                    this.DeleteRange(num, 1);
                }
                TryHandleKey(charAt, ref num);
            }
            return;
        }

        if (this.LastTyped != null && this.LastTyped.EndsWith(")") && this.TryHandleKey(charAt, ref num))
        {
            return;
        }

        switch (charAt)
        {
            case 32: /*' '*/
            case 41: /*')'*/
                {
                    // AutoCDropRestOfWord is set true in the constructor, so an existing space
                    // after the caret is stepped over rather than doubled.
                    if (this.AutoCDropRestOfWord && charAt == 32)
                    {
                        num++;
                        this.AnchorPosition = (this.CurrentPosition = num);
                        return;
                    }
                    if (this.GetCharAt(num - 1) != 32)
                    {
                        this.InsertText(num, " ");
                        num++;
                        this.AnchorPosition = (this.CurrentPosition = num);
                    }
                    return;
                }
        }

        this.InsertText(num, " ");
        num++;
        this.AnchorPosition = (this.CurrentPosition = num);
    }

    /// <summary>
    /// Does nothing while the same list is already showing, so reopening on every key-up does not
    /// reset the user's selection. lengthEntered tells Scintilla how many typed characters to
    /// match.
    /// </summary>
    private void UpdateAutoCShow(string list, int lengthEntered)
    {
        if(!string.IsNullOrEmpty(list))
        {
            if(this.AutoCActive && list.Equals(this.LastWord))
            {
                return;
            }
            if(lengthEntered > 0)
            {
                LastWord = list;
                this.AutoCShow(lengthEntered, list);
            }
            else
            {
                LastWord = list;
                this.AutoCShow(0, list);
            }
        }
    }

    /// <summary>
    /// Runs before CharAdded and AutoCCompleted for the same key, so the state cleared here can
    /// only be set again by the current keystroke.
    /// </summary>
    private void TextBox_KeyDown(object sender, KeyEventArgs e)
    {
        this.completionPending = false;
        this.CurrentTrigger = this.LastTyped = null;

        if(e.KeyData == Keys.Delete || e.KeyData == Keys.Back)
        {
            this.isDeleting = true;
        }
    }

    private void TextBox_AutoCCompleted(object sender, AutoCSelectionEventArgs e)
    {
        try
        {
            this.m_ACTriggered = true;
            int num = this.CurrentPosition;
            this.CheckDeletedCommentBlock();
            // Keeps the word just inserted and any follow-up trigger for HandleKeyAfterCompletion
            // on key-up.
            this.CurrentTrigger = ResolveCompletionPrefix(e.Text);
            this.LastTyped = e.Text;
            
            if(Enumerable.Contains<string>(PremiseRule.PremiseOperators, e.Text))
            {
                // For a premise operator, it reads the word two characters before the operator's
                // start, skipping one separating space. With "FLOW >" and the caret at 6 after the
                // one-character ">", it reads at 3, inside "FLOW".
                this.DottedWord = GetWordFromPosition((num - e.Text.Length) - 2);
            }
            else
            {
                this.DottedWord = e.Text;
            }

            this.completionPending = true;
        }
        catch
        {
        }
    }
    
    protected virtual string ResolveCompletionPrefix(string text)
    {
        return null;
    }

    /// <summary>
    /// A space or '(' with the list open accepts the selected entry. A space is then added again,
    /// while '(' is not. Other characters refresh the list, except CR, LF and '=', which return
    /// early.
    /// </summary>
    private void TextBox_CharAdded(object sender, CharAddedEventArgs e)
    {
        this.m_ACTriggered = false;
        spaceTyped = e.Char == 32;
        
        try
        {
            if(13 == e.Char)
            {
                return;
            }
            if(10 == e.Char) //'\n'
            {
                AutoCancelCallTip();
                return;
            }
            if(61 == e.Char) //=
            {
                int start = this.CurrentPosition;
                // Reads the character before '='. When '=' is the first character (start 1), it
                // reads position 1 instead, since start - 2 would be -1.
                int charAt = start == 1 ? GetCharAt(start) : GetCharAt(start - 2);
                // Keeps ">=" and "<=" together but spaces other operators: typing "a=" at the end
                // gives "a = " with the caret after the last space.
                switch(charAt)
                {
                    case 32:/*' '*/
                    case 62:/*'>'*/
                    case 60:/*'<'*/
                        break;                        
                    default: 
                        this.InsertText(start - 1, " "); 
                        start++; 
                        break;
                }
                if(this.GetCharAt(start) != 32/*' '*/)
                {
                    this.InsertText(start, " ");
                }
                start++;
                this.AnchorPosition = (this.CurrentPosition = start);
                return;
            }
            
            if(this.CallTipActive)
            {
                // '.' closes the tip and falls through so member completion can follow; any other
                // character keeps the tip except ')' and ends handling here.
                if(e.Char == '.')
                {
                    this.CallTipCancel();
                }
                else
                {
                    if(e.Char == 41/*')'*/ || e.Char == 10/*'\n'*/)
                    {
                        this.CallTipCancel();
                    }
                    ScriptEditorHelper.InsertMatchedChars(this, e);
                    return;
                }
            }

            bool bInsertEffect = true;
            if(e.Char != 40/*'('*/ && !this.spaceTyped)
            {
                PopulateAC(this.spaceTyped);
            }
            else if(this.AutoCActive)
            {
                m_ACTriggered = true;

                if(e.Char == 40)
                {
                    bInsertEffect = false;
                }

                AutoCComplete();

                if(bInsertEffect)
                {
                    this.AddText(new string((char)e.Char, 1));
                }
            }
            else if(bInsertEffect)
            {
                ScriptEditorHelper.InsertMatchedChars(this, e);
            }
        }
        catch { return; }
    }
    
    /// <summary>Get the keywords of the current line before the caret.</summary>
    protected string[] GetKeywordsBeforeCaret()
    {
        ScintillaNET.Line line = Lines[CurrentLine];
        // Clamps to the line length so a caret after the line end still gives a valid substring:
        // with a line at 100 of length 12 and the caret at 105, the first 5 characters are parsed.
        int num2 = Math.Min(line.Length, CurrentPosition - line.Position);

        return PCSWMM.Scripts.PythonParser.GetKeywords(line.Text.Substring(0, num2), false);
    }
    protected virtual string BuildCompletionText(ScintillaNET.Line caretLine, string[] words, bool propertyHintEnabled)
    {
        return null;
    }
    /// <summary>
    /// Clears Tag, then shows nothing while the caret is in a ';' comment; otherwise it shows the
    /// list BuildCompletionText builds from the keywords before the caret.
    /// </summary>
    private void PopulateAC(bool bPropHintEnabled)
    {
        this.Tag = null;
        if(this.IsInComment())
        {
            return;
        }
        
        ScintillaNET.Line line = Lines[CurrentLine];
        string[] words = GetKeywordsBeforeCaret();
        int length = ScriptEditorHelper.NumCharacterEntered(this);

        string list = BuildCompletionText(line, words, bPropHintEnabled);
        UpdateAutoCShow(list, length);
    }

    /// <summary>
    /// Leaves an open call tip alone while the completion list is showing.
    /// </summary>
    private void AutoCancelCallTip()
    {
        if(this.AutoCActive)
        {
            return;
        }
        if(this.CallTipActive)
        {
            this.CallTipCancel();
        }
    }
    #endregion

    private void StyledTextBox_UpdateUI(object sender, UpdateUIEventArgs e)
    {
        try
        {
            ScriptEditorHelper.MatchBraces(this, ref iCalltip);
            if(e.Change == UpdateChange.Selection && last2CallTipPosition >= 0)
            {
                int line = LineFromPosition(last2CallTipPosition);

                if(line >= 0 && line < (Lines).Count)
                {
                    OnLineStyled((Lines)[line], false);
                }

                last2CallTipPosition = -1;
            }
        }
        catch { return; }
    }

    /// <summary>
    /// If the caret is on style 0 or 32 and styling has not reached the end of the text, it
    /// reassigns Text to force a full restyle, then puts back caret, anchor and scroll position,
    /// which that reassignment would otherwise lose.
    /// </summary>
    private void CheckDeletedCommentBlock()
    {
        int currentPosition = this.CurrentPosition;
        int styleAtCursor = this.GetStyleAt(currentPosition);

        if(styleAtCursor == 0 || styleAtCursor == 32)
        {
            if(this.GetEndStyled() < this.TextLength)
            {
                int iStart = this.FirstVisibleLine;
                int index = this.AnchorPosition;
                this.Text = this.Text;
                CurrentPosition = currentPosition;
                AnchorPosition = index;
                FirstVisibleLine = iStart;
            }
        }
    }

    /// <summary>
    /// Must follow a StartStyling call, because SetStyling continues from the current styling
    /// position. A range holding the caret, ends included, stays plain; with start 10 and length 4,
    /// carets 10 to 14 count. Any other range gets style 7.
    /// </summary>
    protected void StyleRange(int start, int length)
    {
        int currentPosition = this.CurrentPosition;
        
        if(currentPosition >= start && currentPosition <= (start + length))
        {
            this.last2CallTipPosition = currentPosition;
            this.SetStyling(length, 0);
            return;
        }

        this.SetStyling(length, 7);
    }

    private void TextBox_KeyPress(object sender, KeyPressEventArgs e)
    {
        // Marks control characters below space as handled in the KeyPress event.
        if (e.KeyChar < ' ')
        {
            e.Handled = true;
        }
    }

    private void ToggleCommentMenuItem_Click(object sender, EventArgs e)
    {
        this.ToggleComment();
    }

    /// <summary> Gets the font of the main window </summary>
    internal static string DefaultFontName()
    {
        // This literal is returned only when reading the main form's font throws.
        string stringref = "Aril";           
       
        try
        {
            stringref = AppContext.MainForm.Font.Name;
        }
        catch{ }
        return stringref;
    }

    private void SetLineNumberOptions()
    {
        this.SetProperty("tab.timmy.whinge.level", "1");
        // Margin 1 is a number margin with width 0; TextChanged widens it through
        // ScriptEditorHelper as lines are added.
        this.Margins[1].Type = MarginType.Number;
        this.Margins[1].Mask = 0;
        this.Margins[1].Sensitive = false;
        this.Margins[1].Width = 0;
        this.Margins[2].Width = 6;
        this.Margins[3].Width = 3;
        this.AutomaticFold = AutomaticFold.None;
    }

    /// <summary>
    /// True when the trimmed line starts with ';', or when the caret column is past the first ';'
    /// in the trimmed text. Any exception gives false.
    /// </summary>
    private bool IsInComment()
    {
        try
        {
            string text = Lines[CurrentLine].Text.Trim();
            if(';'.Equals(Enumerable.FirstOrDefault<char>(text)))
            {
                return true;
            }
            int index = text.IndexOf(';');
            if(index > 0)
            {
                return this.GetColumn(this.SelectionStart) > index;
            }
        }
        catch
        {
        }
        return false;
    }
}

/// <summary>
/// Holds a word's start, length and text, plus an index that only the four-argument constructor
/// sets; otherwise it stays 0.
/// </summary>
class WordToken
{
    private int start;
    private int length;
    private string text;
    private int index;

    internal int Start()
    {
        return this.start;
    }

    private void SetStart(int value)
    {
        this.start = value;
    }

    internal int Length()
    {
        return this.length;
    }

    private void SetLength(int value)
    {
        this.length = value;
    }

    internal string Text()
    {
        return this.text;
    }

    private void SetText(string value)
    {
        this.text = value;
    }

    internal int Index()
    {
        return this.index;
    }

    private void SetIndex(int value)
    {
        this.index = value;
    }

    public WordToken(int start, int length, string text)
    {
        this.SetStart(start);
        this.SetLength(length);
        this.SetText(text);
    }

    public WordToken(int start, int length, string text, int index)
    {
        this.SetStart(start);
        this.SetLength(length);
        this.SetText(text);
        this.SetIndex(index);
    }

    public override string ToString()
    {
        // Shows the text followed by its start, e.g. "ab 2".
        return this.Text() + " " + this.Start().ToString();
    }
}
