/*
 * Builds a lightweight model of a Python script up to a cursor line so an editor can type a
 * variable and list the names in scope. Parse walks the lines in order, wraps each in a PythonLine
 * and attaches it to a PythonFunction chosen by indentation; a def header opens a nested
 * PythonFunction whose indentation is read from the line after it. The line at endLine becomes
 * lastLine, and its function is whichever one is still open there. GetVariableType,
 * IsIndexOrString and GetVarables all read lastLine, so they yield nothing useful until Parse has
 * run. GetKeywords is a separate tokenizer that splits one line into keys while keeping quoted,
 * bracketed and parenthesized spans whole.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

namespace PCSWMM.Scripts
{
    internal class PythonParser
    {
        /// <summary>
        /// Root scope for top-level lines; its Spaces is 0, so no line is ever indented less than
        /// it and updateLineFunction never leaves it.
        /// </summary>
        private PythonFunction global;
        /// <summary>
        /// Function receiving lines during Parse; it moves down on a def header and back to OuterFn
        /// when a line is indented less than its body.
        /// </summary>
        private PythonFunction currFn;
        private List<PythonLine> lines;
        /// <summary>
        /// The cursor line; its Fn decides whose Lines the lookups search.
        /// </summary>
        private PythonLine lastLine;
        /// <summary>
        /// Set to endLine by Parse; getVariableType compares it with a line's number to tell
        /// GetpcpyType whether that line is the cursor line.
        /// </summary>
        internal int CurrentLine { get; private set; }
        internal PythonParser()
        {
            lines = new List<PythonLine>();
        }
        /// <summary>
        /// For Python, dot, space, '=', ';' and line breaks end a key; otherwise only space and
        /// line breaks do. Example: a.b("x y")[0] gives "a" and b("x y")[0], because the quoted and
        /// bracketed parts are copied whole and glued onto the key being built.
        /// </summary>
        internal static string[] GetKeywords(string line,
                                             bool isPython = true)
        {
            char c;
            char[] charSeparators;
            if (isPython)
            {
                charSeparators = new char[] { '.', ' ', '=', '\r', '\n', ';' };
            }
            else
            {
                charSeparators = new char[] { ' ', '\r', '\n' };
            }
            var lstOne = new List<string>();
            // Any exception, such as a null line, is swallowed and the keys collected so far are
            // returned.
            try
            {
                line = line.Trim();
                // Only a '#' past position 0 cuts the line, so a line starting with '#' is
                // tokenized whole.
                int stp4 = line.IndexOf('#');
                if (stp4 > 0)
                {
                    line = line.Substring(0,
                                          stp4);
                }
                stp4 = 0;
                string oneKey = string.Empty;
                while (stp4 < line.Length)
                {
                    c = line[stp4];
                    if (charSeparators.Contains(c))
                    {
                        if (oneKey.Length > 0)
                        {
                            lstOne.Add(oneKey);
                            oneKey = string.Empty;
                        }
                        stp4++;
                    }
                    else if (c == '\'')
                    {
                        // Separators inside the quotes are copied, so "a b" stays one key.
                        advanceToEnd(line,
                                     c,
                                     c,
                                     ref oneKey,
                                     ref stp4);
                    }
                    else if (c == '"')
                    {
                        advanceToEnd(line,
                                     c,
                                     c,
                                     ref oneKey,
                                     ref stp4);
                    }
                    else if (c == '[')
                    {
                        advanceToEnd(line,
                                     c,
                                     ']',
                                     ref oneKey,
                                     ref stp4);
                    }
                    else if (c == '(')
                    {
                        advanceToEnd(line,
                                     c,
                                     ')',
                                     ref oneKey,
                                     ref stp4);
                    }
                    else
                    {
                        oneKey += c;
                        stp4++;
                    }
                }
                // Flushes the final key, since keys are otherwise added only when a separator is
                // met.
                if (!string.IsNullOrEmpty(oneKey))
                {
                    lstOne.Add(oneKey);
                }
            }
            catch
            {
            }
            return lstOne.ToArray();
        }
        /// <summary>
        /// Appends characters to oneKey until the opening delimiter is balanced. For quotes, start
        /// and end are the same character, so the opening quote gives +1 and the next quote
        /// brings brace back to 0.
        /// </summary>
        private static void advanceToEnd(string text,
                                         char startC,
                                         char endC,
                                         ref string oneKey,
                                         ref int i)
        {
            char iChar;
            int brace;
            brace = 0;
            // If the closing delimiter never appears, the rest of the text is appended and i ends
            // at text.Length.
            while (i < text.Length)
            {
                iChar = text[i];
                // The brace > 0 test keeps an opening quote from counting as a closing one; for
                // brackets, where start and end differ, every end char counts down.
                if (iChar == endC
                    && (brace > 0 || startC != endC))
                {
                    brace--;
                }
                else if (iChar == startC)
                {
                    brace++;
                }
                oneKey += iChar;
                i++;
                // Stops right after the delimiter that balances the first: "[a[1]]x" copies
                // "[a[1]]" (brace 1, 2, 1, 0) and leaves i on 'x'.
                if (brace == 0)
                {
                    break;
                }
            }
        }
        internal void Parse(string[] lines,
                            int endLine)
        {
            try
            {
                PythonLine pythonLine, pythonLine1;
                CurrentLine = endLine;
                global = new PythonFunction("global",
                                            0,
                                            0);
                currFn = global;
                for (int i = 0; i < endLine; i++)
                {
                    pythonLine = new PythonLine(lines[i],
                                                i);
                    this.lines.Add(pythonLine);
                    if (pythonLine.IsFunction())
                    {
                        // A header's body indentation comes from the next line; when the header is
                        // the last line parsed, its Fn keeps the Spaces PythonLine gave it.
                        if (i + 1 < endLine)
                        {
                            pythonLine1 = new PythonLine(lines[i + 1],
                                                         i + 1);
                            pythonLine.Fn.Spaces = pythonLine1.Spaces;
                        }
                        updateCurrentFunction(pythonLine);
                    }
                    else
                    {
                        updateLineFunction(pythonLine);
                    }
                }
                // The cursor line is given a function but not added to its Lines, so lookups
                // search only the lines before it.
                lastLine = new PythonLine(lines[endLine],
                                          endLine);
                lastLine.Fn = currFn;
            }
            catch
            {
            }
        }
        /// <summary>
        /// tokens is a dotted chain and last the index of the token to type. The token at last is
        /// first looked up directly; failing that, tokens[0] is typed and each following token up
        /// to last is resolved as a member of the previous type, stopping at the first null.
        /// </summary>
        internal Type GetVariableType(string[] tokens,
                                      int last)
        {
            PythonLine.InitDictionaryTypes();
            string variableName = tokens[last];
            int endL = -1;
            if (lastLine != null
                && lastLine.Fn != null
                && lastLine.Fn.Lines != null)
            {
                // Searching starts at the last line of the cursor's function; with -1 no line is
                // searched and the result is null.
                endL = lastLine.Fn.Lines.Count - 1;
            }
            Type classType = getVariableType(variableName,
                                             endL);
            if (classType == null
                && last > 0)
            {
                classType = getVariableType(tokens[0],
                                            endL);
                for (int i = 1; i <= last; i++)
                {
                    if (classType == null)
                    {
                        break;
                    }
                    classType = lastLine.GetMemberType(classType,
                                                       tokens[i],
                                                       null);
                }
            }
            return classType;
        }
        /// <summary>
        /// True when the name is a quoted literal or the character two before currPos in the cursor
        /// line is '['. Example: currPos 5 checks Text[3]; currPos of 1 or less gives false past
        /// the literal check.
        /// </summary>
        internal bool IsIndexOrString(string variableName,
                                      int currPos)
        {
            variableName = variableName?.Trim();
            if (string.IsNullOrEmpty(variableName))
            {
                return false;
            }
            if (variableName[0] == '\''
                || variableName[0] == '"')
            {
                return true;
            }
            int at = currPos - 1;
            if (lastLine != null
                && at > 0
                && lastLine.Text.Length > at - 1
                && lastLine.Text[at - 1] == '[')
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Adds the names of the cursor's function; does nothing before Parse sets lastLine.
        /// </summary>
        internal void GetVarables(Dictionary<string,
                                             int> oneDic)
        {
            lastLine?.Fn?.GetVarables(oneDic);
        }
        /// <summary>
        /// Scans the cursor function's lines backward from index last and types the variable from
        /// the nearest line that uses it. Types starting with "pcpy." go through GetpcpyType; the
        /// rest go to PythonLine.GetVariableType, which is handed this method and i - 1 so it can
        /// continue the search above that line. Any exception yields null.
        /// </summary>
        private Type getVariableType(string variableName,
                                     int last)
        {
            try
            {
                PythonLine pythonLine;
                string keyword = ScriptEditorHelper.GetKeywordWithoutBrace(variableName);
                int i;
                for (i = last; i >= 0; i--)
                {
                    pythonLine = lastLine.Fn.Lines[i];
                    if (!pythonLine.UseVariable(keyword))
                    {
                        continue;
                    }
                    if (pythonLine.VariableType
                        .StartsWith("pcpy."))
                    {
                        return pythonLine.GetpcpyType(CurrentLine == pythonLine.LineNumber);
                    }
                    return pythonLine.GetVariableType(variableName,
                                                      getVariableType,
                                                      i - 1);
                }
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// A line indented less than the current body closes the function at this line and returns
        /// to its outer function; only one level is popped per line.
        /// </summary>
        private void updateLineFunction(PythonLine pythonLine)
        {
            if (pythonLine.Spaces < currFn.Spaces)
            {
                currFn.EndLine = pythonLine.LineNumber;
                currFn = currFn.OuterFn;
            }
            pythonLine.Fn = currFn;
            currFn.Lines.Add(pythonLine);
        }
        /// <summary>
        /// When the open function's body is indented at least as far as the new one's, the new
        /// function is a sibling or shallower: the open one is closed and OuterFn is climbed until
        /// a function indented less is found, stopping at global. Example: open body at 4, new def
        /// at column 0 with body 4 climbs to global. Otherwise the new function nests in the open
        /// one; either way it becomes currFn.
        /// </summary>
        private void updateCurrentFunction(PythonLine pythonLine)
        {
            if (currFn != global
                && currFn.Spaces >= pythonLine.Fn.Spaces)
            {
                currFn.EndLine = pythonLine.LineNumber;
                PythonFunction outerFn = currFn.OuterFn;
                while (outerFn != null)
                {
                    if (outerFn.Spaces < pythonLine.Fn.Spaces)
                    {
                        break;
                    }
                    outerFn = outerFn.OuterFn;
                    if (outerFn == global
                        || outerFn == null)
                    {
                        break;
                    }
                }
                if (outerFn != null)
                {
                    outerFn.AddFunction(pythonLine.Fn);
                }
            }
            else
            {
                currFn.AddFunction(pythonLine.Fn);
            }
            currFn = pythonLine.Fn;
        }
    }
    /// <summary>
    /// One def scope or the global scope: parsed name and argument names, body indentation, the
    /// lines assigned to it and its place in the nesting tree.
    /// </summary>
    internal class PythonFunction
    {
        internal string Name;
        internal List<string> Args;
        internal int StartLine;
        /// <summary>
        /// Stays 0 until a later line closes the function, so functions still open at the cursor
        /// keep 0.
        /// </summary>
        internal int EndLine;
        /// <summary>
        /// Body indentation, set by PythonParser from the line after the header and compared with
        /// line indentation to find where the function ends.
        /// </summary>
        internal int Spaces;
        internal List<PythonFunction> InnerFns;
        internal PythonFunction OuterFn;
        internal List<PythonLine> Lines;
        internal PythonFunction(string fnName,
                                int startLine,
                                int spaces)
        {
            InnerFns = new List<PythonFunction>();
            parseFnName(fnName);

            StartLine = startLine;
            Spaces = spaces;

            EndLine = 0;
            Lines = new List<PythonLine>();
        }
        /// <summary>
        /// Text before a '(' past position 0 becomes Name and the rest goes to
        /// ScriptEditorHelper.GetArguments; without one the whole text is the name, as for
        /// "global".
        /// </summary>
        private void parseFnName(string fnName)
        {
            Args = new List<string>();
            int ps = fnName.IndexOf('(');
            if (ps > 0)
            {
                Name = fnName.Substring(0,
                                        ps);
                fnName = fnName.Substring(ps);
                var arguments = ScriptEditorHelper.GetArguments(fnName);
                for (int i = 0; i < arguments.Length; i++)
                {
                    Args.Add(getOneArgument(arguments[i]));
                }
            }
            else
            {
                Name = fnName;
            }
        }
        /// <summary>
        /// Keeps the trimmed argument up to its first separator character.
        /// </summary>
        private string getOneArgument(string argument)
        {
            var oneKey = string.Empty;
            int i;
            char c;
            argument = argument.Trim();
            for (i = 0; i < argument.Length; i++)
            {
                c = argument[i];
                if (ScriptEditorHelper.IsSeparator(c))
                {
                    break;
                }
                oneKey += c;
            }
            return oneKey;
        }
        public override string ToString()
        {
            return Name;
        }
        internal void AddFunction(PythonFunction function)
        {
            InnerFns.Add(function);
            function.OuterFn = this;
        }
        /// <summary>
        /// Adds names from the function's lines, its arguments and its inner functions, each inner
        /// function keyed as its name plus "()". Existing keys are kept, so earlier entries win,
        /// and new arguments and functions get the value 8; a failure part way leaves the entries
        /// added so far.
        /// </summary>
        internal void GetVarables(Dictionary<string,
                                             int> oneDic)
        {
            try
            {
                int i;
                for (i = 0; i < Lines.Count; i++)
                {
                    Lines[i].GetVariables(oneDic);
                }
                for (i = 0; i < Args.Count; i++)
                {
                    if (!oneDic.ContainsKey(Args[i]))
                    {
                        oneDic.Add(Args[i], 8);
                    }
                }

                for (i = 0; i < InnerFns.Count; i++)
                {
                    if (!oneDic.ContainsKey(InnerFns[i].Name + "()"))
                    {
                        oneDic.Add(InnerFns[i].Name + "()", 8);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
