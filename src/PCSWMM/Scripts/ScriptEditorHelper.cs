/*
 * Sets up a ScintillaNET control as a Python script editor and runs its editing aids: styles and
 * margins, debug markers, auto-indent, brace and quote pairing, brace highlighting, and
 * auto-complete lists and call tips built by reflecting over .NET types. CreateEditor attaches the
 * event handlers, and each typed character flows through txtScript_CharAdded to
 * InsertMatchedChars, ShowAutoComplete or ShowToolTip. Suggestions start with GetLastWord, which
 * walks backward from the caret to pull out a dotted expression; a type is resolved from it, and
 * that type's members are flattened by GetKeyword into one sorted, separator-joined string. Every
 * editor built here shares the static fields lastCaretPos, maxLineNumberCharLength,
 * lastSuggestions and the cached keyword string. The tree-node helpers at the end save and restore
 * expanded nodes, keyed by full path.
 */
using ScintillaNET;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace PCSWMM.Scripts
{
    public static class ScriptEditorHelper
    {
        #region constant

        /// <summary>
        /// Joined with PYTHON3 in SetEditorStyle to form lexer keyword set 0, which gets the bold
        /// blue Word style; only PYTHON3 seeds the general auto-complete list.
        /// </summary>
        private const string PYTHON2 = "and as assert break class continue def del elif else except exec finally for from global if import in is lambda not or pass print raise return try while with yield";
        /// <summary>
        /// Includes "pcpy", so the root scripting object is both highlighted as a keyword and
        /// offered by makeAutoCompleteList.
        /// </summary>
        private const string PYTHON3 = "False None True and as assert async await break class continue def del elif else except finally for from global if import in is lambda nonlocal not or pass pcpy raise return try while with yield";

        #endregion

        #region internal constant

        /// <summary>
        /// Read once when the static class is first initialized; if no main form exists then, the
        /// light green fallback stays for the life of the process.
        /// </summary>
        internal static readonly Color RunColour = AppContext.MainForm != null ? AppContext.MainForm.okColor : Color.FromArgb(144, 238, 144);
        /// <summary>
        /// Used as the background of STEP_LINE_MARK in ConfigForDebug.
        /// </summary>
        internal static readonly Color PauseColour = Color.FromArgb(255, 215, 60);

        /// <summary>
        /// These groups hold the marker ids declared below: BREAKMARKS is the margin breakpoint,
        /// STEPMARKS and ERRORMARKS pair a margin symbol with its line background, and
        /// STEP_AND_ERROR_MARKS holds all four of those.
        /// </summary>
        internal static readonly int[] BREAKMARKS = new[] { 1 };
        internal static readonly int[] STEPMARKS =  new[] { 2, 5 };
        internal static readonly int[] ERRORMARKS = new[] { 3, 6 };
        internal static readonly int[] STEP_AND_ERROR_MARKS = new[] { 2, 3, 5, 6 };
        /// <summary>
        /// Maps each line-background marker (4 to 7) to a text-colour indicator: white text on the
        /// breakpoint and error backgrounds, black text on the step and jump backgrounds. These are
        /// constants, so using them before their declaration is fine.
        /// </summary>
        internal static readonly IReadOnlyDictionary<int, int> MARK_INDS = new Dictionary<int, int>
        {
            { 4, TEXT_FORE_INDW },
            { 5, TEXT_FORE_INDB },
            { 6, TEXT_FORE_INDW },
            { 7, TEXT_FORE_INDB }
        };

        // margins
        internal const int MARK_MARGIN = 0;
        /// <summary>
        /// Margin indexes: 0 is the debug symbol margin set up in ConfigForDebug; 1 to 3 are set up
        /// in SetEditorStyle.
        /// </summary>
        internal const int LNUM_MARGIN = 1;
        internal const int FOLD_MARGIN = 2;
        internal const int XTRA_MARGIN = 3;

        // markers
        internal const int BREAK_MARG_MARK = 1;
        /// <summary>
        /// Ids 1 to 3 draw symbols in the marker margin; ids 4 to 7 paint whole-line backgrounds.
        /// </summary>
        internal const int STEP_MARG_MARK = 2;
        internal const int ERR_MARG_MARK = 3;
        internal const int BREAK_LINE_MARK = 4;
        internal const int STEP_LINE_MARK = 5;
        internal const int ERR_LINE_MARK = 6;
        internal const int JUMP_MARK = 7;
        /// <summary>
        /// Sets bits 1, 2 and 3 (value 14), so the marker margin shows only the three margin
        /// symbols and never the line-background markers.
        /// </summary>
        private const uint SYMBOL_MASK = ((1u << BREAK_MARG_MARK) | (1u << STEP_MARG_MARK) | (1u << ERR_MARG_MARK));

        // indicators
        internal const int FIND_ALL_IND = 8;
        /// <summary>
        /// Indicator ids continue from FIND_ALL_IND: 8 is find-all, 9 is the current find, 10 is
        /// white text and 11 is black text.
        /// </summary>
        internal const int FIND_CURR_IND = FIND_ALL_IND + 1;
        internal const int TEXT_FORE_INDW = FIND_ALL_IND + 2;
        internal const int TEXT_FORE_INDB = FIND_ALL_IND + 3;

        #endregion

        #region Variables

        /// <summary>
        /// Caret position last seen by MatchBraces; highlighting is only recomputed when the caret
        /// moves away from this value.
        /// </summary>
        private static int lastCaretPos = 0;
        /// <summary>
        /// Digit count last used to size the line-number margin. CreateEditor resets it to 0 so
        /// that the first text change in a new editor always resizes that editor's margin.
        /// </summary>
        private static int maxLineNumberCharLength;
        /// <summary>
        /// The last list passed to AutoCShow. ShowAutoComplete will not show an identical list
        /// again until text changes while no list is open, or until a list is accepted.
        /// </summary>
        private static string lastSuggestions = null;
        /// <summary>
        /// Built by reflection on the first SetEditorStyle call and reused afterwards. If building
        /// throws, it stays null, so the next call tries again.
        /// </summary>
        private static string PCSWMMKeyWords = null;

        #endregion

        #region Function

        /// <summary>
        /// True only when the caret line index is in range and ScriptFile.TryMatchTagHeader accepts
        /// that line's text; ShowAutoComplete consults it only on comment lines.
        /// </summary>
        private static bool isTagLine(Scintilla scintilla)
        {
            var num = scintilla.CurrentLine;
            return num >= 0 && num < scintilla.Lines.Count && ScriptFile.TryMatchTagHeader(scintilla.Lines[num].Text, out int _);
        }

        /// <summary>
        /// Adds the names of the type's public properties, fields and (for non-enums) methods as
        /// dictionary keys. The value 8 is never read; callers use only Keys. The first occurrence
        /// of a name wins.
        /// </summary>
        private static void addOneClass(Dictionary<string, int> netprops, Type type, bool addBrackets)
        {
            // A null type, or any IndexProperty`2 instantiation, adds nothing.
            if (type == null || type.FullName.StartsWith("PCSWMM.Scripts.IndexProperty`2"))
            {
                return;
            }

            // GetProperties with no binding flags returns public instance and static properties,
            // inherited ones included.
            foreach (var prop in type.GetProperties())
            {
                if (!netprops.ContainsKey(prop.Name))
                {
                    netprops.Add(prop.Name, 8);
                }
            }

            foreach (var field in type.GetFields())
            {
                // The value__ backing field of an enum is a special name; skipping it leaves only
                // the enum's named values.
                if (type.IsEnum && field.IsSpecialName)
                {
                    continue;
                }

                if (!netprops.ContainsKey(field.Name))
                {
                    netprops.Add(field.Name, 8);
                }
            }

            // Enums contribute only their values, not inherited methods such as HasFlag or
            // ToString.
            if (type.IsEnum)
            {
                return;
            }

            foreach (var method in type.GetMethods())
            {
                string methodInfo;
                // With brackets, a method becomes "Name()". The duplicate check uses that text, so
                // a property "Count" and a method "Count()" can both be listed, while overloads
                // collapse into one entry.
                if (addBrackets)
                {
                    methodInfo = method.Name + "()";
                }
                else
                {
                    methodInfo = method.Name;
                }

                // Skips accessor and operator methods (get_X, set_X, op_X), anything declared on
                // System.Object, dunder names, and overloads already added.
                if (method.IsSpecialName || method.DeclaringType.FullName == "System.Object"
                    || IsSystemVariable(method.Name)
                    || netprops.ContainsKey(methodInfo))
                {
                    continue;
                }

                netprops.Add(methodInfo, 8);
            }
        }

        /// <summary>
        /// Parses the lines up to the caret line, then returns null when the token after index, or
        /// the last token, is reported as an index or string at the caret column. Otherwise it asks
        /// the parser for the type that the tokens up to index resolve to.
        /// </summary>
        private static Type getVariableType(this Scintilla scintilla, string[] tokens, int index)
        {
            PythonParser parser = new PythonParser();
            parser.Parse(scintilla.GetLines(), scintilla.CurrentLine);
            int column = scintilla.GetColumn(scintilla.SelectionStart);
            // The bound check keeps tokens[index + 1] in range when index is the last token.
            if (index + 1 < tokens.Length && parser.IsIndexOrString(tokens[index + 1], column))
            {
                return null;
            }

            if (parser.IsIndexOrString(tokens[tokens.Length - 1], column))
            {
                return null;
            }

            return parser.GetVariableType(tokens, index);
        }

        internal static string[] GetLines(this Scintilla scintilla)
        {
            var lines = new List<string>();
            for (var i = 0; i < scintilla.Lines.Count; i++)
            {
                lines.Add(scintilla.Lines[i].Text);
                if (i == scintilla.CurrentLine)
                {
                    break;
                }
            }

            return lines.ToArray();
        }

        /// <summary>
        /// Takes the first public member with that name, so only one of several overloads is
        /// returned. Any exception, including the one thrown for a null type, yields null.
        /// </summary>
        private static MemberInfo getMember(Type type, string keyword)
        {
            MemberInfo mb;
            try
            {
                mb = type.GetMember(keyword).FirstOrDefault();
            }
            catch
            {
                mb = null;
            }

            return mb;
        }

        /// <summary>
        /// Properties, methods and fields get a formatted tip. Every other member kind, and any
        /// exception while formatting, yields an empty string, which callers treat as "no tip".
        /// </summary>
        private static string formatHelpTip(MemberInfo member)
        {
            if (member == null)
            {
                return string.Empty;
            }

            try
            {
                switch (member.MemberType)
                {
                    case MemberTypes.Property:
                        {
                            return BuildPropertyHelp(member);
                        }

                    case MemberTypes.Method:
                        {
                            return BuildMethodHelp(member);
                        }

                    case MemberTypes.Field:
                        {
                            return BuildFieldHelp(member);
                        }
                }
            }
            catch
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Resolves the declaring type again by full name and lists every public overload with the
        /// member's name, each followed by a blank line. Type.GetType with a bare full name only
        /// searches this assembly and mscorlib, so for types found nowhere else the result is
        /// empty.
        /// </summary>
        private static string BuildMethodHelp(MemberInfo member)
        {
            var type = GetType(member.DeclaringType.FullName);
            if (type == null)
            {
                return string.Empty;
            }

            var methods = type.GetMethods().Where(candidate => member.Name.Equals(candidate.Name));

            var methodInfo = new StringBuilder();
            foreach (var method in methods)
            {
                AppendMethodSignature(method, methodInfo);
                methodInfo.AppendLine();
                methodInfo.AppendLine();
            }

            return methodInfo.ToString();
        }

        /// <summary>
        /// Writes "ReturnType Name(Type name, [Type name = default])" using short type names.
        /// Optional parameters go in brackets and string defaults are quoted; for example,
        /// Find(string s, int n = 5) gives "String Find(String s, [Int32 n = 5])".
        /// </summary>
        internal static void AppendMethodSignature(MethodInfo method, StringBuilder builder)
        {
            builder.Append(method.ReturnType.Name + " " + method.Name + "(");
            var parameters = method.GetParameters();
            for (var i = 0; i < parameters.Length; i++)
            {
                if (i > 0)
                {
                    builder.Append(", ");
                }

                if (parameters[i].HasDefaultValue)
                {
                    // Compares the short type name, so any type whose Name is "String" gets quoted
                    // defaults.
                    if (parameters[i].ParameterType.Name == "String")
                    {
                        builder.Append(string.Format("[{0} {1} = \"{2}\"]", parameters[i].ParameterType.Name, parameters[i].Name, parameters[i].DefaultValue));
                    }
                    else
                    {
                        builder.Append(string.Format("[{0} {1} = {2}]", parameters[i].ParameterType.Name, parameters[i].Name, parameters[i].DefaultValue));
                    }
                }
                else
                {
                    builder.Append(parameters[i].ParameterType.Name + " " + parameters[i].Name);
                }
            }

            builder.Append(")");
        }

        /// <summary>
        /// Produces "PropertyType Declaring.Name", for example "Double Node.Depth", from the first
        /// public property with a matching name.
        /// </summary>
        private static string BuildPropertyHelp(MemberInfo member)
        {
            var type = GetType(member.DeclaringType.FullName);
            if (type == null)
            {
                return string.Empty;
            }

            foreach (var propertyInfo in type.GetProperties())
            {
                if (propertyInfo.Name == member.Name)
                {
                    return propertyInfo.PropertyType.Name + " " + propertyInfo.DeclaringType.Name + "." + propertyInfo.Name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Same format as BuildPropertyHelp, but for public fields.
        /// </summary>
        private static string BuildFieldHelp(MemberInfo member)
        {
            var type = GetType(member.DeclaringType.FullName);
            if (type == null)
            {
                return string.Empty;
            }

            foreach (var fieldInfo in type.GetFields())
            {
                if (fieldInfo.Name == member.Name)
                {
                    return fieldInfo.FieldType.Name + " " + fieldInfo.DeclaringType.Name + "." + fieldInfo.Name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Keeps the line-number margin sized to the line count. It also forgets the last
        /// suggestion list when no list is open, so the same list may reappear after an edit.
        /// </summary>
        private static void txtScript_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (sender is Scintilla scintilla)
                {
                    SetLineNumberColumnWidth(scintilla, ref maxLineNumberCharLength);
                    if (!scintilla.AutoCActive)
                    {
                        lastSuggestions = null;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses at least two digits, and resizes only when the digit count changes. For example,
        /// going from 99 to 100 lines moves from 2 to 3 digits, and the width becomes the pixel
        /// width of "999" in style 33 (the line-number style) plus ControlGap.
        /// </summary>
        internal static void SetLineNumberColumnWidth(this Scintilla scintilla, ref int maxLineNumberCharLength)
        {
            // Did the number of characters in the line number display change?
            // i.e. nnn VS nn, or nnnn VS nn, etc...
            var maxLineNumberCharLength1 = scintilla.Lines.Count.ToString().Length;
            // Calculate the width required to display the last line number
            // and include some padding for good measure.
            maxLineNumberCharLength1 = Math.Max(maxLineNumberCharLength1, 2);
            if (maxLineNumberCharLength != maxLineNumberCharLength1)
            {
                var padding = LayoutHelpers.ControlGap;
                var placeholder = new string('9', maxLineNumberCharLength1);
                scintilla.Margins[LNUM_MARGIN].Width = scintilla.TextWidth(33, placeholder) + padding;
                maxLineNumberCharLength = maxLineNumberCharLength1;
            }
        }

        /// <summary>
        /// Runs on every UI update; MatchBraces exits at once unless the caret has moved.
        /// </summary>
        private static void txtScript_UpdateUI(object sender, UpdateUIEventArgs e)
        {
            try
            {
                if (sender is Scintilla scintilla)
                {
                    MatchBraces(scintilla, ref lastCaretPos);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Does nothing while an auto-complete list is open. The call tip is cancelled only when
        /// indentation was actually inserted.
        /// </summary>
        private static void handleEnterKey(Scintilla scintilla)
        {
            if (scintilla == null || scintilla.AutoCActive)
                return;

            var spaces = getSpaces(scintilla);
            if (!string.IsNullOrEmpty(spaces))
            {
                addLeadingSpaces(scintilla, spaces);
                if (scintilla.CallTipActive)
                {
                    scintilla.CallTipCancel();
                }
            }
        }

        /// <summary>
        /// Inserting at the caret leaves the caret before the new text, so it is advanced by the
        /// inserted length, and setting the anchor to the same place collapses the selection.
        /// </summary>
        private static void addLeadingSpaces(Scintilla scintilla, string spaces)
        {
            scintilla.InsertText(scintilla.CurrentPosition, spaces);
            scintilla.CurrentPosition += spaces.Length;
            scintilla.AnchorPosition = scintilla.CurrentPosition;
        }

        /// <summary>
        /// The caret line is the new line, so the line above is the one where Enter was pressed.
        /// Only leading spaces are copied, not tabs; four more are added after a trailing colon.
        /// For example, "    if x:" gives eight spaces. The first line gives null.
        /// </summary>
        private static string getSpaces(Scintilla scintilla)
        {
            string spaces = null;
            var lineno = scintilla.CurrentLine - 1;
            if (lineno >= 0)
            {
                var line = scintilla.Lines[lineno].Text;
                spaces = string.Concat(line.TakeWhile(' '.Equals));
                if (line.TrimEnd().EndsWith(":"))
                {
                    spaces += "    ";
                }
            }

            return spaces;
        }

        /// <summary>
        /// The character has already been inserted when this runs. CR is ignored and LF drives
        /// auto-indent. While a call tip is open, '.' cancels it and falls through to the
        /// auto-complete path; any other character only pairs brackets and returns.
        /// </summary>
        private static void txtScript_CharAdded(object sender, CharAddedEventArgs e)
        {
            var scintilla = sender as Scintilla;
            if (scintilla == null)
            {
                return;
            }

            try
            {
                if (e.Char == 13)
                {
                    return;
                }

                if (e.Char == '\n')
                {
                    // There is no Scintilla event for auto-indent so we capture the
                    // '\n' to auto-indent the code.
                    handleEnterKey(scintilla);
                    return;
                }

                if (scintilla.CallTipActive)
                {
                    if (e.Char == 46)
                    {
                        scintilla.CallTipCancel();
                    }
                    else
                    {
                        // ')', '[', space and '=' end the current call tip; other characters, such
                        // as letters inside the argument list, leave it visible.
                        if (e.Char == 41  ||
                            e.Char == 10   ||
                            e.Char == 91 ||
                            e.Char == 32 ||
                            e.Char == 61)
                        {
                            scintilla.CallTipCancel();
                        }

                        InsertMatchedChars(scintilla, e);
                        return;
                    }
                }

                // While a list is open, '.', '(', '[' or space accepts the selected item. For
                // every key except '(', the typed character is added again after the accepted
                // text.
                var isBrace = true;
                if (scintilla.AutoCActive)
                {
                    if (e.Char == 46 || e.Char == 40 || e.Char == 91 || e.Char == 32)
                    {
                        // For '(', the character is not re-added and no ')' is paired. Member
                        // items built with brackets already end in "()", and
                        // txtScript_AutoCCompleted places the caret between them.
                        if (e.Char == 40)
                        {
                            isBrace = false;
                        }

                        scintilla.AutoCComplete();
                        if (isBrace)
                        {
                            scintilla.AddText(new string((char)e.Char, 1));
                        }

                        lastSuggestions = null;
                    }
                }

                if (isBrace)
                {
                    InsertMatchedChars(scintilla, e);
                }

                // '(' and '[' ask for a call tip for the member just before them; any other
                // character may open an auto-complete list.
                if (e.Char == 40 || e.Char == 91)
                {
                    scintilla.ShowToolTip();
                }
                else
                {
                    scintilla.ShowAutoComplete(e.Char);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Tag holds the Type set by GetSuggestions for member lists; ShowAutoComplete clears it
        /// for keyword lists. For an item ending in "()", the caret steps back one so that it sits
        /// inside the parentheses, and the member's signature is then shown as a call tip.
        /// </summary>
        private static void txtScript_AutoCCompleted(object sender, AutoCSelectionEventArgs e)
        {
            if (sender is Scintilla scintilla)
            {
                try
                {
                    if (scintilla.Tag is Type type)
                    {
                        var keyword = e.Text;
                        if (keyword.EndsWith("()"))
                        {
                            // TrimEnd removes every trailing parenthesis, so "Run()" becomes the
                            // member name "Run" for lookup.
                            keyword = keyword.TrimEnd('(', ')');
                            scintilla.GotoPosition(scintilla.CurrentPosition - 1);
                        }

                        // find out the member and show tooltips
                        var member = getMember(type, keyword);

                        if (member != null)
                        {
                            scintilla.CallTipShow(scintilla.CurrentPosition, formatHelpTip(member));
                        }
                    }
                    else
                    {
                        // get tooltips of the current text
                        scintilla.ShowToolTip();
                    }
                }
                catch
                {
                }
            }
        }
        #endregion

        #region Intellisense private method
        /// <summary>
        /// Resetting the shared digit count to 0 makes the first TextChanged size this editor's
        /// line-number margin, even if an earlier editor had the same digit count. The ';'
        /// separator must match what GetKeyword joins the lists with.
        /// </summary>
        internal static CommentableScintilla CreateEditor(string fontName)
        {
            maxLineNumberCharLength = 0;
            var tabIn = new CommentableScintilla
            {
                Lexer = Lexer.Python,
                AutoCSeparator = ';',
                HScrollBar = false
            };
            tabIn.TextChanged += txtScript_TextChanged;
            tabIn.UpdateUI += txtScript_UpdateUI;
            tabIn.CharAdded += txtScript_CharAdded;
            tabIn.AutoCCompleted += txtScript_AutoCCompleted;
            tabIn.KeyPress += txtScript_KeyPress;
            tabIn.ExtraAscent = LayoutHelpers.ControlGap / 2;
            // Applies the default size of 10 points with whitespace hidden, then sets up the
            // search indicators.
            tabIn.SetEditorStyle(fontName, 10, false);
            SetIndicatorStyles(tabIn);

            return tabIn;
        }

        /// <summary>
        /// Both search highlights are translucent boxes drawn under the text; the current match
        /// uses a darker green than the other matches.
        /// </summary>
        internal static void SetIndicatorStyles(Scintilla scintilla)
        {
            scintilla.Indicators[FIND_ALL_IND].Style = IndicatorStyle.StraightBox;
            scintilla.Indicators[FIND_ALL_IND].Under = true;
            scintilla.Indicators[FIND_ALL_IND].ForeColor = Color.FromArgb(115, 255, 50);
            scintilla.Indicators[FIND_ALL_IND].OutlineAlpha = 50;
            scintilla.Indicators[FIND_ALL_IND].Alpha = 128;

            scintilla.Indicators[FIND_CURR_IND].Style = IndicatorStyle.StraightBox;
            scintilla.Indicators[FIND_CURR_IND].Under = true;
            scintilla.Indicators[FIND_CURR_IND].ForeColor = Color.FromArgb(150, 209, 120);
            scintilla.Indicators[FIND_CURR_IND].OutlineAlpha = 50;
            scintilla.Indicators[FIND_CURR_IND].Alpha = 128;
        }

        /// <summary>
        /// Falls back to Arial when the main form or its font cannot be read.
        /// </summary>
        internal static string GetEditorFontName()
        {
            string fontName = "Arial";
            try
            {
                fontName = AppContext.MainForm.Font.Name;
            }
            catch
            {
            }

            return fontName;
        }

        /// <summary>
        /// Characters below space, such as those from Ctrl key combinations, are marked handled so
        /// they are not passed on as typed text.
        /// </summary>
        private static void txtScript_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar < ' ')
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The line is 1-based and the column comes from GetColumn. For example, a caret at the
        /// start of the third line gives "row 3, col 0"; Chinese uses localized labels and
        /// separators instead.
        /// </summary>
        internal static string GetPosition(this Scintilla txtScript)
        {
            var lineId = txtScript.LineFromPosition(txtScript.SelectionStart) + 1;
            var columnId = txtScript.GetColumn(txtScript.SelectionStart);
            if (StringTable.GetLanguage() == StringTable.Languages.Chinese)
            {
                return StringTable.GetLocalizedString("917") + AppConstants.ColonSeparator() + lineId.ToString() + AppConstants.CommaSeparator() + StringTable.GetLocalizedString("8636") + AppConstants.ColonSeparator() + columnId.ToString();
            }
            else
            {
                return string.Format("row {0}, col {1}", lineId, columnId);
            }
        }

        /// <summary>
        /// Must run after SetEditorStyle: SetEditorStyle's StyleClearAll and LineNumber settings
        /// would otherwise replace the line-number colours set here. The sensitive symbol margin
        /// sends clicks to the control's margin-click event.
        /// </summary>
        internal static void ConfigForDebug(this Scintilla scintilla)
        {
            scintilla.Margins[MARK_MARGIN].Type = MarginType.Symbol;
            scintilla.Margins[MARK_MARGIN].Width = LayoutHelpers.FormMargin * 2;
            // Uses SYMBOL_MASK so this margin shows only the breakpoint, step and error symbols;
            // the line-background markers paint the text area instead.
            scintilla.Margins[MARK_MARGIN].Mask = SYMBOL_MASK; // left side break points
            scintilla.Margins[MARK_MARGIN].Sensitive = true;

            // breakpoint symbol
            scintilla.Markers[BREAK_MARG_MARK].Symbol = MarkerSymbol.RgbaImage;
            scintilla.Markers[BREAK_MARG_MARK].DefineRgbaImage(Properties.Resources.debug_breakpoint_red_16_1);

            // current line symbol
            scintilla.Markers[STEP_MARG_MARK].Symbol = MarkerSymbol.RgbaImage;
            scintilla.Markers[STEP_MARG_MARK].DefineRgbaImage(Properties.Resources.media_play_symbol_yellow);

            // exception symbol
            scintilla.Markers[ERR_MARG_MARK].Symbol = MarkerSymbol.Minus;
            scintilla.Markers[ERR_MARG_MARK].SetBackColor(Color.Orange);

            // break point highlight
            scintilla.Markers[BREAK_LINE_MARK].Symbol = MarkerSymbol.Background;
            scintilla.Markers[BREAK_LINE_MARK].SetBackColor(Color.Crimson);

            // execution highlight
            scintilla.Markers[STEP_LINE_MARK].Symbol = MarkerSymbol.Background;
            scintilla.Markers[STEP_LINE_MARK].SetBackColor(PauseColour);

            // exception highlight
            scintilla.Markers[ERR_LINE_MARK].Symbol = MarkerSymbol.Background;
            scintilla.Markers[ERR_LINE_MARK].SetBackColor(System.Drawing.Color.LightSlateGray);

            // jump list marker highlight
            scintilla.Markers[JUMP_MARK].Symbol = MarkerSymbol.Background;
            scintilla.Markers[JUMP_MARK].SetBackColor(System.Drawing.Color.LightSkyBlue);

            // white text indicator
            scintilla.Indicators[TEXT_FORE_INDW].ForeColor = Color.White;

            // black text indicator
            scintilla.Indicators[TEXT_FORE_INDB].ForeColor = Color.Black;

            scintilla.Indicators[TEXT_FORE_INDW].Style = IndicatorStyle.TextFore;
            scintilla.Indicators[TEXT_FORE_INDB].Style = IndicatorStyle.TextFore;

            scintilla.Styles[Style.LineNumber].ForeColor = Color.FromArgb(170, 170, 170);
            scintilla.Styles[Style.LineNumber].BackColor = Color.White;

            scintilla.SetFoldMarginColor(true, Color.White);

            scintilla.HScrollBar = true;
            // Starting the scroll width at 1 with tracking on lets the horizontal range grow to
            // fit the widest line shown.
            scintilla.ScrollWidth = 1;
            scintilla.ScrollWidthTracking = true;

            // A pointer resting for 500 ms raises the dwell events.
            scintilla.MouseDwellTime = 500;
        }

        /// <summary>
        /// Builds keyword set 1 (the dark red Word2 style) from "Exception", the members of
        /// PCSWMMpy, and every class in this assembly whose namespace starts with "PCSWMM.Scripts"
        /// and whose name starts with "Py". Method names are added without brackets. The result
        /// starts with "pcpy " followed by the sorted names.
        /// </summary>
        private static string getPCSWMMKeyWords()
        {
            var netprops = new Dictionary<string, int>();
            netprops.Add("Exception", 8);

            addOneClass(netprops, GetType("PCSWMM.Scripts.PCSWMMpy"), false);
            // GetTypes can throw ReflectionTypeLoadException when a dependency fails to load;
            // SetEditorStyle catches it and reports the loader errors.
            var pcpyTypes = Assembly.GetExecutingAssembly().GetTypes().Where(candidate => candidate.IsClass
                && candidate.Namespace != null
                && candidate.Namespace.StartsWith("PCSWMM.Scripts")
                && candidate.Name.StartsWith("Py")).ToList();

            foreach (var type in pcpyTypes)
            {
                addOneClass(netprops, GetType(type.FullName), false);
            }

            return "pcpy " + GetKeyword(" ", netprops.Keys);
        }

        /// <summary>
        /// The order matters: StyleResetDefault and the default font come first, StyleClearAll then
        /// copies that default into every style, and only after that are individual styles
        /// overridden. Calling it again on a live editor resets all styles, including those set by
        /// ConfigForDebug.
        /// </summary>
        internal static void SetEditorStyle(this Scintilla scintilla, string fontname, int fontsize, bool viewspaces)
        {
            // Basic style

            scintilla.StyleResetDefault();
            scintilla.Styles[Style.Default].Font = fontname;
            scintilla.Styles[Style.Default].Size = fontsize;

            scintilla.StyleClearAll();

            scintilla.Lexer = Lexer.Python;

            #region Line number

            // Asks the Python lexer to flag inconsistent indentation, and enables folding with
            // compact fold regions.
            scintilla.SetProperty("tab.timmy.whinge.level", "1");
            scintilla.SetProperty("fold", "1");
            scintilla.SetProperty("fold.compact", "1");

            // line number
            scintilla.Margins[LNUM_MARGIN].Type = MarginType.Number;
            scintilla.Margins[LNUM_MARGIN].Mask = 0u;
            scintilla.Margins[LNUM_MARGIN].Sensitive = false;
            // This is the starting width; SetLineNumberColumnWidth sets the real width from the
            // digit count on the next text change.
            scintilla.Margins[LNUM_MARGIN].Width = AppHelpers.ScaleHorizontal(0);

            // code folding margin
            scintilla.Margins[FOLD_MARGIN].Type = MarginType.Symbol;
            // MaskFolders limits this margin to the seven folder markers, and Sensitive lets
            // clicks toggle folds.
            scintilla.Margins[FOLD_MARGIN].Mask = Marker.MaskFolders;
            scintilla.Margins[FOLD_MARGIN].Sensitive = true;
            scintilla.Margins[FOLD_MARGIN].Width = LayoutHelpers.FormMargin;

            // blank margin
            scintilla.Margins[XTRA_MARGIN].Type = MarginType.Back;
            scintilla.Margins[XTRA_MARGIN].Mask = 0u;
            scintilla.Margins[XTRA_MARGIN].Sensitive = false;
            scintilla.Margins[XTRA_MARGIN].Width = LayoutHelpers.ControlGap;

            // Miscellaneous margins
            for (var i = Marker.FolderEnd; i <= Marker.FolderOpen; i++)
            {
                // The loop covers every folder marker id from FolderEnd to FolderOpen, so all fold
                // symbols share these colours before the individual overrides below.
                scintilla.Markers[i].SetForeColor(SystemColors.ControlLightLight);
                scintilla.Markers[i].SetBackColor(SystemColors.ControlDark);
            }

            scintilla.Markers[Marker.Folder].Symbol = MarkerSymbol.BoxPlus;
            scintilla.Markers[Marker.FolderOpen].Symbol = MarkerSymbol.BoxMinus;
            scintilla.Markers[Marker.FolderEnd].Symbol = MarkerSymbol.BoxPlusConnected;
            scintilla.Markers[Marker.FolderEnd].SetBackColor(SystemColors.ControlText);
            scintilla.Markers[Marker.FolderMidTail].Symbol = MarkerSymbol.TCorner;
            scintilla.Markers[Marker.FolderOpenMid].Symbol = MarkerSymbol.BoxMinusConnected;
            scintilla.Markers[Marker.FolderSub].Symbol = MarkerSymbol.VLine;
            scintilla.Markers[Marker.FolderTail].Symbol = MarkerSymbol.LCorner;
            // Scintilla then shows the fold markers, handles margin clicks, and unfolds hidden
            // lines when they are edited.
            scintilla.AutomaticFold = AutomaticFold.Show | AutomaticFold.Click | AutomaticFold.Change;
            #endregion

            #region fonts

            scintilla.Styles[Style.LineNumber].Font = GetEditorFontName();
            // Line numbers use the main form's font at one point smaller than the editor text.
            scintilla.Styles[Style.LineNumber].Size = fontsize - 1;
            scintilla.Styles[Style.LineNumber].ForeColor = Color.Gray;

            #endregion

            #region Text foreground color

            scintilla.Styles[Style.Python.Default].ForeColor = Color.FromArgb(0x00, 0x00, 0x00);
            scintilla.Styles[Style.Python.CommentLine].ForeColor = Color.FromArgb(0x00, 0x80, 0x00);
            scintilla.Styles[Style.Python.Character].ForeColor = Color.FromArgb(0x80, 0x80, 0x80);
            // Bold is set here; the colour for Word (keyword set 0) is set in the override section
            // below.
            scintilla.Styles[Style.Python.Word].Bold = true;

            scintilla.Styles[Style.Python.Triple].ForeColor = Color.FromArgb(0xFF, 0x80, 0x00);
            scintilla.Styles[Style.Python.TripleDouble].ForeColor = Color.FromArgb(0xFF, 0x80, 0x00);
            scintilla.Styles[Style.Python.ClassName].ForeColor = Color.Black;
            scintilla.Styles[Style.Python.ClassName].Bold = true;

            scintilla.Styles[Style.Python.Operator].Bold = true;
            scintilla.Styles[Style.Python.Identifier].ForeColor = Color.Black;

            scintilla.Styles[Style.Python.CommentBlock].ForeColor = Color.FromArgb(0x00, 0x80, 0x00);

            scintilla.Styles[Style.Python.Decorator].ForeColor = Color.FromArgb(0xFF, 0x80, 0x00);
            scintilla.Styles[Style.Python.Decorator].Italic = true;

            scintilla.Styles[Style.Python.StringEol].ForeColor = Color.FromArgb(0x00, 0x00, 0x00);
            scintilla.Styles[Style.Python.StringEol].BackColor = Color.FromArgb(0xE8, 0xE8, 0xFF);
            scintilla.Styles[Style.Python.StringEol].FillLine = true;

            // Names from keyword set 1, the reflected members and "pcpy", are drawn in dark red.
            scintilla.Styles[Style.Python.Word2].ForeColor = Color.DarkRed;

            #endregion

            #region foreground colors override

            scintilla.Styles[Style.Python.Number].ForeColor = Color.FromArgb(0x99, 0x33, 0x00);

            scintilla.Styles[Style.Python.DefName].ForeColor = Color.FromArgb(0xCC, 0x66, 0x00);

            scintilla.Styles[Style.Python.Word].ForeColor = Color.FromArgb(0x33, 0x66, 0xCC);

            scintilla.Styles[Style.Python.String].ForeColor = Color.FromArgb(0x66, 0x66, 0x66);
            // Matching braces found by MatchBraces are drawn in the same blue as keywords and
            // operators.
            scintilla.Styles[Style.BraceLight].ForeColor = Color.FromArgb(0x33, 0x66, 0xcc);
            scintilla.Styles[Style.Python.Operator].ForeColor = Color.FromArgb(0x33, 0x66, 0xCC);
            scintilla.IndentationGuides = IndentView.LookBoth;
            #endregion

            #region call tip font

            Style calltip = scintilla.Styles[Style.CallTip];
            calltip.Font = fontname;
            // Call tips use the editor font at two points smaller.
            calltip.Size = fontsize - 2;
            calltip.ForeColor = Color.FromKnownColor(KnownColor.ActiveCaptionText);

            #endregion

            #region white space

            // Passing false leaves ViewWhitespace as it was; it does not switch visible whitespace
            // off.
            if (viewspaces)
            {
                scintilla.ViewWhitespace = WhitespaceMode.VisibleAfterIndent;
            }

            #endregion

            // Configure the lexer styles
            scintilla.SetKeywords(0, PYTHON2 + " " + PYTHON3);

            // configure auto complete
            scintilla.AutoCMaxHeight = 12;
            // Typed prefixes match list items regardless of case.
            scintilla.AutoCIgnoreCase = true;
            try
            {
                // The keyword string is built only once per process. If building throws, it stays
                // null and is tried again on the next call, and keyword set 1 is not assigned for
                // this editor.
                if (PCSWMMKeyWords == null)
                {
                    PCSWMMKeyWords = getPCSWMMKeyWords();
                }
                scintilla.SetKeywords(1, PCSWMMKeyWords);
            }
            catch (Exception ex1)
            {
                // Only type-load failures are reported, with each loader exception's message,
                // stack trace and, for missing files, the file name and fusion log. Any other
                // exception is swallowed.
                if (ex1 is ReflectionTypeLoadException typeLoadException)
                {
                    var sb = new StringBuilder();
                    foreach (Exception ex in typeLoadException.LoaderExceptions)
                    {
                        sb.AppendLine(ex.Message);
                        sb.AppendLine(ex.StackTrace);
                        if (ex is System.IO.FileNotFoundException fileNotFoundException)
                        {
                            sb.AppendLine(fileNotFoundException.FileName);
                            if (!string.IsNullOrEmpty(fileNotFoundException.FusionLog))
                            {
                                sb.AppendLine("Fusion Log:");
                                sb.AppendLine(fileNotFoundException.FusionLog);
                            }
                        }
                        sb.AppendLine();
                    }

                    FormMessage.ShowTextWithIcon(sb.ToString(), MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Drops names that contain a space, sorts the rest, and joins them. For example, "b", "a"
        /// and "x y" with ";" give "a;b". An empty result is string.Empty, which callers treat as
        /// "nothing to show". Each item is cast to string, so non-string items would throw.
        /// </summary>
        internal static string GetKeyword(string separator,
            IEnumerable netprops)
        {
            var keywords = new List<string>();
            foreach (string netprop in netprops)
            {
                if (netprop.IndexOf(' ') >= 0)
                {
                    continue;
                }

                keywords.Add(netprop);
            }

            if (keywords.Count == 0)
            {
                return string.Empty;
            }

            keywords.Sort();

            return string.Join(separator, keywords);
        }

        /// <summary>
        /// Checks the character before the caret first, then the one at the caret. For "f(x)" with
        /// the caret after ')', bracePos is 3, BraceMatch returns 1, both are highlighted, and the
        /// indent guide moves to column 1.
        /// </summary>
        internal static void MatchBraces(this Scintilla scintilla, ref int lastCaretPos)
        {
            // Has the caret changed position?
            var caretPos = scintilla.CurrentPosition;
            if (lastCaretPos == caretPos)
            {
                return; 
            }

            // Stored before any checks, so a caret that has not moved costs nothing on the next UI
            // update.
            lastCaretPos = caretPos;
            var bracePos = -1;

            // Is there a brace to the left or right?
            if (caretPos > 0 && IsBraceChar(scintilla.GetCharAt(caretPos - 1)))
            {
                bracePos = caretPos - 1;
            }
            else if (IsBraceChar(scintilla.GetCharAt(caretPos)))
            {
                bracePos = caretPos;
            }

            if (bracePos >= 0)
            {
                // match the brace
                var bracePos2 = scintilla.BraceMatch(bracePos);
                // BraceMatch returns -1 when there is no partner; that brace gets the bad-brace
                // style and the guide highlight is cleared.
                if (bracePos2 == -1)
                {
                    scintilla.BraceBadLight(bracePos);
                    scintilla.HighlightGuide = 0;
                }
                else
                {
                    // Highlight the matching braces
                    scintilla.BraceHighlight(bracePos, bracePos2);
                    // Highlight the corresponding indent guide
                    scintilla.HighlightGuide = scintilla.GetColumn(bracePos);
                }
            }
            else
            {
                // turn off brace matching
                scintilla.BraceHighlight(-1, -1);
                scintilla.HighlightGuide = 0;
            }
        }

        /// <summary>
        /// Covers parentheses, square brackets, curly braces and angle brackets.
        /// </summary>
        internal static bool IsBraceChar(int character)
        {
            switch (character)
            {
                case '(':
                case ')':
                case '<':
                case '>':
                case '[':
                case ']':
                case '{':
                case '}':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Runs after the typed character is in the document, so the caret sits just after it.
        /// prevChar is the character before the typed one, and thisChar is the one after the caret;
        /// at the document end, GetCharAt returns 0 and atEnd counts as whitespace.
        /// </summary>
        internal static void InsertMatchedChars(this Scintilla scintilla, CharAddedEventArgs args)
        {
            var currentPos = scintilla.CurrentPosition;
            // When the typed character is the first in the document, there is nothing before it,
            // so prevChar reads the character after the caret instead.
            var oldAtStart = currentPos == 1;
            var atEnd = currentPos == scintilla.Text.Length;
            int prevChar = oldAtStart ? scintilla.GetCharAt(currentPos): scintilla.GetCharAt(currentPos - 2);
            int thisChar = scintilla.GetCharAt(currentPos);
            bool oldBeforeWhiteSpace = prevChar == ' ' || prevChar == '\t' || prevChar == '\n' || prevChar == '\r';
            bool beforeWhiteSpace = thisChar == ' ' || thisChar == '\t' || thisChar == '\n' || thisChar == '\r' || atEnd;

            var braces = ((prevChar == '(' && thisChar == ')')
                     || (prevChar == '{' && thisChar == '}')
                     || (prevChar == '[' && thisChar == ']'));

            // A closing quote is added when whitespace lies on both sides, inside an empty bracket
            // pair, right after an opener with whitespace next, or before a closer with whitespace
            // before. For example, typing '"' at the end of "x = " makes prevChar ' ' and atEnd
            // true, giving x = "|".
            var beforeChar = (oldBeforeWhiteSpace && beforeWhiteSpace) || braces
                          || (prevChar == '(' && beforeWhiteSpace)
                          || (oldBeforeWhiteSpace && thisChar == ')')
                          || (prevChar == '{' && beforeWhiteSpace)
                          || (oldBeforeWhiteSpace && thisChar == '}')
                          || (prevChar == '[' && beforeWhiteSpace)
                          || (oldBeforeWhiteSpace && thisChar == ']');

            // A quote or a letter right after the caret stops bracket closers, so typing '(' in
            // front of "abc" adds no ')'.
            var isQutoe = thisChar == '\"' || thisChar == '\'';
            if (char.IsLetter((char)thisChar))
            {
                isQutoe = true;
            }

            switch (args.Char)
            {
                case '\'':
                    if (prevChar == 39 && thisChar == 39)
                    {
                        // Pressing quote with text ''| and position>
                        // we get '|''. This is not what we want so
                        // fix it by deleting the second '
                        scintilla.DeleteRange(currentPos, 1);
                        scintilla.GotoPosition(currentPos);
                    }
                    else if (beforeChar || prevChar == '=')
                    {
                        // We are adding a close ' so place it after the
                        // current position so we get ''| where | is the
                        // current position
                        scintilla.InsertText(currentPos, "'");
                    }

                    break;

                case '"':
                    if (prevChar == 34 && thisChar == 34) //when an empty quote string is typed
                    {
                        // Pressing quote with text ""| and position>
                        // we get "|"". This is not what we want so
                        // fix it by deleting the second "
                        scintilla.DeleteRange(currentPos, 1);
                        scintilla.GotoPosition(currentPos);
                    }
                    else if (beforeChar || prevChar == '=')
                    {
                        // same as single-quote
                        scintilla.InsertText(currentPos, "\"");
                    }

                    break;
                case '{':
                    if (isQutoe)
                    {
                        return;
                    }

                    // Brackets get a closer whenever the next character is not a quote or letter,
                    // whatever precedes them.
                    scintilla.InsertText(currentPos, "}");
                    break;
                case '[':
                    if (isQutoe)
                    {
                        return;
                    }

                    scintilla.InsertText(currentPos, "]");
                    break;
                case '(':
                    if (isQutoe)
                    {
                        return;
                    }

                    scintilla.InsertText(currentPos, ")");
                    break;
            }
        }

        /// <summary>
        /// Type.GetType with a bare name only searches this assembly and mscorlib, so the
        /// IronPython dictionary type is returned directly.
        /// </summary>
        internal static Type GetType(string className)
        {
            if (className != null && className.Equals("IronPython.Runtime.PythonDictionary"))
            {
                return typeof(IronPython.Runtime.PythonDictionary);
            }

            return Type.GetType(className);
        }

        /// <summary>
        /// Clears Tag first, so txtScript_AutoCCompleted does not treat a keyword list as a member
        /// list. In a comment, only tag lines get suggestions, and inside a quoted string nothing
        /// is shown.
        /// </summary>
        internal static void ShowAutoComplete(this Scintilla scintilla, int inputChar)
        {
            var isDot = inputChar == 46;

            scintilla.Tag = null;
            if (isAnnotation(scintilla) )
            {
                if (isTagLine(scintilla))
                {
                    autoSuggestSmartCommands(inputChar, scintilla);
                }

                return;
            }

            if (isContainQuotaCharacters(scintilla))
            {
                return;
            }
            var tokens = PythonParser.GetKeywords(GetLastWord(scintilla), true);
            var num = NumCharacterEntered(scintilla);
            // With no tokens, or one token and no dot, it offers Python keywords and parsed
            // variables; otherwise it offers members of the resolved type.
            var listAutoComplete = tokens.Any() == false || (tokens.Length == 1 && !isDot) 
                ? makeAutoCompleteList(scintilla) 
                : GetSuggestions(scintilla, tokens, isDot);

            if (string.IsNullOrEmpty(listAutoComplete))
                return;

            // Skips showing a list identical to the one already offered, which avoids reopening
            // the same list on every keystroke.
            if (listAutoComplete.Equals(lastSuggestions))
                return;

            // A typed prefix of num characters filters the list; after a dot the list opens with
            // no prefix. With no prefix and no dot, such as after a space, nothing is shown.
            if (num > 0 && !isDot)
            {
                lastSuggestions = listAutoComplete;
                scintilla.AutoCShow(num, listAutoComplete);
            }
            else if (isDot && tokens.Any())
            {
                lastSuggestions = listAutoComplete;
                scintilla.AutoCShow(0, listAutoComplete);
            }
        }

        /// <summary>
        /// Distance from the start of the word to the caret; for example, a caret right after "pri"
        /// at the word start gives 3.
        /// </summary>
        internal static int NumCharacterEntered(this Scintilla scintilla)
        {
            var currentPos = scintilla.CurrentPosition;
            var startPos = scintilla.WordStartPosition(currentPos, false);
            return currentPos - startPos;
        }

        /// <summary>
        /// After a dot, or with a single token, the last token is the owner; otherwise the last
        /// token is the partial name being typed, and the second-to-last is the owner. Exactly
        /// "pcpy" plus a partial name lists PCSWMMpy's own members.
        /// </summary>
        internal static string GetSuggestions(Scintilla scintilla, string[] tokens, bool isDot)
        {
            var index = isDot || tokens.Length < 2 ? tokens.Length - 1 : tokens.Length - 2;
            var lastToken = tokens[index].Trim();
            Type type = null;
            if (tokens[0].Equals("pcpy"))
            {
                var pythonLine = new PythonLine(lastToken, 0);
                if (tokens.Length == 2 && !isDot)
                {
                    type = Type.GetType("PCSWMM.Scripts.PCSWMMpy");
                }
                else
                {
                    type = pythonLine.GetpcpyType(tokens, true);
                }
            }
            else if (scintilla != null)
            {
                type = scintilla.getVariableType(tokens, index);
            }

            if (scintilla != null)
            {
                // The resolved type, or null, is kept on Tag so that accepting an item can show
                // that member's signature.
                scintilla.Tag = type;
            }

            return makeAutoCompleteList(type, scintilla);
        }

        /// <summary>
        /// Resolves the type of propertyName as a member of type through
        /// PythonLine.GetVariableType.
        /// </summary>
        private static Type getPropertyType(Type type, string propertyName)
        {
            return new PythonLine(propertyName, 0).GetVariableType(type, propertyName);
        }

        internal static void ShowToolTip(this Scintilla scintilla)
        {
            // At least two tokens, an owner and a member, are needed before a call tip is looked
            // up.
            var tokens = PythonParser.GetKeywords(GetLastWord(scintilla), true);
            string args = null;
            if (tokens.Length >= 2)
            {
                args = GetToolTips(scintilla, tokens);
            }

            if (!string.IsNullOrEmpty(args))
            {
                scintilla.CallTipShow(scintilla.CurrentPosition, args);
            }
        }

        /// <summary>
        /// Trims, removes one leading '(', one trailing ')' and then one trailing ';', and splits
        /// on commas without trimming the parts. For example, "(a, b)" gives "a" and " b", and "()"
        /// gives an empty array.
        /// </summary>
        internal static string[] GetArguments(this string args)
        {
            args = args.Trim();
            if (args.StartsWith("("))
            {
                args = args.Substring(1);
            }

            if (args.EndsWith(")"))
            {
                args = args.Substring(0, args.Length - 1);
            }

            if (args.EndsWith(";"))
            {
                args = args.Substring(0, args.Length - 1);
            }

            if (!string.IsNullOrEmpty(args))
            {
                return args.Split(',');
            }

            return new string[0];
        }

        /// <summary>
        /// A class name that Type.GetType cannot resolve gives a null type, which getMember turns
        /// into a null member.
        /// </summary>
        internal static MemberInfo FindMember(string className, string keyword)
        {
            var type = GetType(className);
            return getMember(type, keyword);
        }

        /// <summary>
        /// For a pcpy chain such as ["pcpy", "Nodes", "Add("], the keyword is "Add", the loop
        /// resolves the type of Nodes on PCSWMMpy, and Add is looked up there. For other owners,
        /// the type comes from the second-to-last token.
        /// </summary>
        internal static string GetToolTips(Scintilla scintilla, string[] tokens)
        {
            var keyword = GetKeywordWithoutBrace(tokens[tokens.Length - 1]);
            MemberInfo member = null;
            var index = tokens.Length - 1;
            if (tokens[0].Equals("pcpy"))
            {
                if (tokens.Length <= 2)
                {
                    member = FindMember("PCSWMM.Scripts.PCSWMMpy", keyword);
                }
                else
                {
                    var type = typeof(PCSWMMpy);
                    for (int i = 1; i < index; i++)
                    {
                        type = getPropertyType(type, tokens[i]);
                    }

                    if (type != null)
                    {
                        member = FindMember(type.FullName, keyword);
                    }
                }
            }
            else if (scintilla != null)
            {
                index = index - 1;
                var type = scintilla.getVariableType(tokens, index);
                if (type != null)
                {
                    member = FindMember(type.FullName, keyword);
                }
            }

            return formatHelpTip(member);
        }

        /// <summary>
        /// Cuts at the first '(' and then at the first '[', but only when it is not at index 0. For
        /// example, "Add(x" gives "Add" and "items[0" gives "items".
        /// </summary>
        internal static string GetKeywordWithoutBrace(string keyword)
        {
            if (!string.IsNullOrEmpty(keyword))
            {
                var index = keyword.IndexOf('(');
                if (index > 0)
                {
                    keyword = keyword.Substring(0, index);
                }

                index = keyword.IndexOf('[');
                if (index > 0)
                {
                    keyword = keyword.Substring(0, index);
                }
            }

            return keyword;
        }

        /// <summary>
        /// A non-empty selection wins, trimmed; otherwise the word at the caret is returned.
        /// </summary>
        internal static string GetCurrentWord(this Scintilla scintilla)
        {
            var str = scintilla.SelectedText;
            if (!string.IsNullOrEmpty(str))
            {
                return str.Trim();
            }

            return scintilla.GetWordFromPosition(scintilla.CurrentPosition);
        }

        /// <summary>
        /// Builds the expression before the caret backwards, one character at a time, then reverses
        /// it. For "x = pcpy.Nodes" with the caret at the end, it collects "sedoN.ypcp", stops at
        /// the space and returns "pcpy.Nodes". A caret at position 0 or 1 gives an empty string.
        /// </summary>
        internal static string GetLastWord(this Scintilla scintilla)
        {
            var tokens = string.Empty;
            var start = scintilla.SelectionStart;
            if (start > 1)
            {
                searchFirstChar(ref start, scintilla);
                while (start >= 0)
                {
                    var character = Convert.ToChar(scintilla.Text.Substring(start, 1)[0]);
                    if (character == '.')
                    {
                        // Skips spaces before a dot; character still holds '.', so the dot itself
                        // is collected next. "obj  .x" gives "obj.x".
                        start -= takeSpaces(start - 1, scintilla);
                    }

                    // && binds tighter than ||, so this stops at any separator, but at '(' only
                    // once something has been collected.
                    if (character.IsSeparator() || character == '(' && tokens.Length > 0)
                    {
                        break;
                    }

                    if (character == ']')
                    {
                        int p1 = start;
                        CollectBracketed(scintilla.Text, '[', ']', ref tokens, ref start);
                        // When the caret is inside the bracket pair just collected, the result is
                        // the text inside it. The checks on the first and last characters apply to
                        // the reversed string, so ']' is collected first and '[' last.
                        if (p1 > start && start < scintilla.SelectionStart && scintilla.SelectionStart <= p1
                            && tokens.Length > 2 && tokens[0] == ']' && tokens[tokens.Length - 1] == '[')
                        {
                            tokens = tokens.Substring(1, tokens.Length - 2);
                            break;
                        }
                    }
                    else if (character == ')')
                    {
                        int p1 = start;
                        CollectBracketed(scintilla.Text, '(', ')', ref tokens, ref start);
                        if (p1 > start && start < scintilla.SelectionStart && scintilla.SelectionStart <= p1
                            && tokens.Length > 2 && tokens[0] == ')' && tokens[tokens.Length - 1] == '(')
                        {
                            tokens = tokens.Substring(1, tokens.Length - 2);
                            // The text is still reversed, so cutting at its first comma keeps the
                            // last argument. "f(a, b.c|)" gives "c.b ", which becomes "b.c".
                            tokens = StripAfterComma(tokens);
                            break;
                        }
                    }
                    else if (character == ',' && tokens.Length > 0)
                    {
                        break;
                    }
                    else if (character == ':' && tokens.Length == 0)
                    {
                        // A colon before anything is collected is skipped, so "if obj.x:" with the
                        // caret at the end gives "obj.x".
                        start--;
                    }
                    else
                    {
                        tokens += character.ToString();
                        start--;
                    }
                }

                var chars = tokens.ToCharArray();
                Array.Reverse(chars);
                tokens = new string(chars);
            }

            return tokens.Trim();
        }

        internal static bool IsSystemVariable(this string varName)
        {
            // The length check requires more than three characters, so "__init__" matches but "__"
            // alone does not.
            return varName != null && varName.Length > 3 && varName.StartsWith("__") && varName.EndsWith("__");
        }

        internal static bool IsSeparator(this char character)
        {
            // Tabs, commas and brackets are not separators here; GetLastWord handles commas and
            // brackets itself.
            return character == '\r' || character == '\n' || character == ' ' || character == '=';
        }

        #endregion

        #region check check if we need to show the auto complete window
        private static bool isAnnotation(Scintilla scintilla)
        {
            try
            {
                // Trimming lets an indented comment line count too.
                var text = scintilla.Lines[scintilla.CurrentLine].Text.Trim();

                // line is starting with #
                if ('#'.Equals(text.FirstOrDefault()))
                {
                    return true;
                }

                // line is containg # and current position is after '#'
                var anotIndex = scintilla.Lines[scintilla.CurrentLine].Text.IndexOf('#');
                // A '#' at index 0 was handled above; this covers a comment after code. The index
                // comes from the untrimmed line, so it counts leading spaces just as the column
                // does.
                if (anotIndex > 0)
                {
                    var selectedIndex = scintilla.GetColumn(scintilla.SelectionStart);
                    return selectedIndex > anotIndex;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Typing a comma on a tag line opens FormScripts.defaultPath with no prefix. Otherwise it
        /// opens only when the last word has at most one comma-separated part, filtered by the
        /// typed prefix.
        /// </summary>
        private static void autoSuggestSmartCommands(int inputChar, Scintilla scintilla)
        {
            var separator = ',';
            char[] chars = new[] { separator };

            if (inputChar == chars[0])
            {
                if (!string.IsNullOrEmpty(FormScripts.defaultPath))
                {
                    scintilla.AutoCShow(0, FormScripts.defaultPath);
                }

                return;
            }

            var tokens = GetLastWord(scintilla).Split(chars, StringSplitOptions.RemoveEmptyEntries);
            var numelter = NumCharacterEntered(scintilla);
            if (tokens.Length <= 1 && !string.IsNullOrEmpty(FormScripts.defaultPath))
            {
                scintilla.AutoCShow(numelter, FormScripts.defaultPath);
            }
        }

        /// <summary>
        /// True when the caret lies after the first quote on the line and no later than its closing
        /// quote. For `x = "abc"` starting at line position P, carets from P+5 through P+8 count as
        /// inside.
        /// </summary>
        private static bool isContainQuotaCharacters(Scintilla scintilla)
        {
            try
            {
                int start;
                int end;
                if (!isContainQouta(out start, out end, scintilla))
                {
                    return false;
                }

                var indexInLine = scintilla.SelectionStart;
                return start < indexInLine && indexInLine <= end;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Only the first quote character on the line is considered, and its pair is the next quote
        /// of the same kind. Offsets are added to the line's document position so they can be
        /// compared with SelectionStart.
        /// </summary>
        private static bool isContainQouta(out int start, out int end, Scintilla scintilla)
        {
            var scintillaLine = scintilla.Lines[scintilla.CurrentLine];
            start = end = scintillaLine.Position;
            var line = scintillaLine.Text;
            for (var j = 0; j < line.Length; j++)
            {
                if (line[j] != 39 && line[j] != 34)
                {
                    continue;
                }

                start += j;
                // With no closing quote, IndexOf returns -1, end ends up below start, and the
                // method returns false.
                end += line.IndexOf(line[j], j + 1);
                return end > start;
            }

            return false;
        }

        /// <summary>
        /// Combines the PYTHON3 keywords with the variables PythonParser finds in the lines up to
        /// the caret, joined with the editor's auto-complete separator.
        /// </summary>
        private static string makeAutoCompleteList(Scintilla scintilla)
        {
            var pythonParser = new PythonParser();
            var num = new Dictionary<string, int>();
            var separators = new string[] { " " };

            foreach (var keyword in PYTHON3.Split(separators, StringSplitOptions.RemoveEmptyEntries))
            {
                num.Add(keyword, 8);
            }

            pythonParser.Parse(scintilla.GetLines(), scintilla.CurrentLine);
            pythonParser.GetVarables(num);
            return GetKeyword(scintilla.AutoCSeparator.ToString(), num.Keys);
        }

        /// <summary>
        /// Methods carry "()" so that accepting one places the caret inside the parentheses.
        /// Without an editor, ';' is used, matching the separator CreateEditor sets.
        /// </summary>
        private static string makeAutoCompleteList(Type type, Scintilla scintilla)
        {
            if (type == null)
            {
                return string.Empty;
            }

            var netprops = new Dictionary<string, int>();
            addOneClass(netprops, type, true);

            return GetKeyword(scintilla?.AutoCSeparator.ToString() ?? ";", netprops.Keys);
        }
        #endregion

        #region search first character
        private static void searchFirstChar(ref int index, Scintilla scintilla)
        {
            // A caret at the document end first steps back onto the last character.
            if (index >= scintilla.Text.Length)
            {
                index--;
            }

            while (index >= 0)
            {
                var character = Convert.ToChar(scintilla.Text.Substring(index, 1)[0]);
                // A character right after '(' moves the index onto the '(' itself, so the open
                // parenthesis is where collection starts.
                if (scintilla.GetCharAt(index - 1) == 40)
                {
                    index--;
                }
                else if (character.IsSeparator())
                {
                    index--;
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Counts consecutive spaces walking left from start and returns how many were passed;
        /// start itself is not changed for the caller.
        /// </summary>
        private static int takeSpaces(int start, Scintilla scintilla)
        {
            var r = 0;
            while (start >= 0)
            {
                if (Convert.ToChar(scintilla.Text.Substring(start, 1)[0]) != ' ')
                {
                    break;
                }

                start--;
                r++;
            }

            return r;
        }
        #endregion

        /// <summary>
        /// Returns the text before the first comma, or the text unchanged when there is none; for
        /// example, "a, b" gives "a".
        /// </summary>
        internal static string StripAfterComma(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                var index1 = text.IndexOf(',');
                if (index1 >= 0)
                {
                    var temp = string.Empty;
                    for (index1 = 0; index1 < text.Length; index1++)
                    {
                        if (text[index1] == ',')
                        {
                            break;
                        }

                        temp += text[index1].ToString();
                    }

                    text = temp;
                }
            }

            return text;
        }

        /// <summary>
        /// Expects position on the closing character and walks left, adding each character
        /// (brackets included) and tracking depth. It stops just past the matching opener. In
        /// "x[a[1]]" from position 6, it collects "]]1[a[" and leaves position at 0.
        /// </summary>
        internal static void CollectBracketed(string text, char startC, char endC, ref string collected, ref int position)
        {
            var braceCount = 0;
            while (position >= 0)
            {
                var character = text[position];
                if (character == endC)
                {
                    braceCount++;
                }
                else if (character == startC)
                {
                    braceCount--;
                }

                collected += character.ToString();
                position--;
                // If no opener balances the count, the walk runs to position -1.
                if (braceCount == 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Records the FullPath of every expanded descendant, matched case-insensitively. Recursion
        /// goes only into expanded nodes, so an expanded child under a collapsed parent is not
        /// recorded. Only the keys are used later.
        /// </summary>
        internal static Dictionary<string, int> GetExpandedNodes(this TreeNode node)
        {
            var expandedNodes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            if (node.Nodes != null)
            {
                foreach (TreeNode child in node.Nodes)
                {
                    addNodesToDictionary(child, ref expandedNodes);
                }
            }

            return expandedNodes;
        }

        private static void addNodesToDictionary(TreeNode node1, ref Dictionary<string, int> expandedNodes)
        {
            // TreeNode.FullPath needs the node to belong to a TreeView, so detached nodes are
            // skipped.
            if (node1 == null || node1.TreeView == null)
            {
                return;
            }

            if (node1.IsExpanded)
            {
                try
                {
                    // A path already recorded (with case ignored) stops the walk, so sibling nodes
                    // with the same text are recorded once.
                    if (expandedNodes.ContainsKey(node1.FullPath))
                    {
                        return;
                    }

                    expandedNodes.Add(node1.FullPath, 8);
                    if (node1.Nodes != null && node1.Nodes.Count > 0)
                    {
                        foreach (TreeNode child in node1.Nodes)
                        {
                            addNodesToDictionary(child, ref expandedNodes);
                        }
                    }

                    return;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Expands each child whose full path was saved by GetExpandedNodes and recurses below it;
        /// the dictionary's case-insensitive comparer carries over to the lookups.
        /// </summary>
        internal static void SetExpandedNodes(this TreeNode node, Dictionary<string, int> expandedNodes)
        {
            if (expandedNodes == null || expandedNodes.Count == 0)
            {
                return;
            }

            foreach (TreeNode child in node.Nodes)
            {
                setExpandedNodes(child, ref expandedNodes);
            }
        }

        private static void setExpandedNodes(TreeNode node2, ref Dictionary<string, int> expandedNodes)
        {
            if (node2 == null)
            {
                return;
            }

            try
            {
                // Children of nodes that are not in the dictionary are never visited, mirroring
                // how the paths were collected.
                if (expandedNodes.ContainsKey(node2.FullPath))
                {
                    node2.Expand();
                    if (node2.Nodes != null && node2.Nodes.Count > 0)
                    {
                        foreach (TreeNode child in node2.Nodes)
                        {
                            setExpandedNodes(child, ref expandedNodes);
                        }

                        return;
                    }

                    return;
                }
            }
            catch
            {
            }
        }
    }
}
