/*
 * A script editor specialized for formulas. It switches to container lexing, stores each line
 * being styled, and passes that line's text, index and position to a completion lexer built for
 * the project. The two styling helpers paint the whole stored line with style 1 or style 0.
 * Completion prefixes and text are answered by the same lexer.
 */
using System;
using System.Linq;
using ScintillaNET;
using PCSWMM;

namespace PCSWMM
{
    internal class FormulaStyler : ScriptEditor2
    {
        internal FormulaStyler(string name, PCSWMM.EPANET.TProject2 project) : base(name)
        {

            lexer = new ScriptCompletionLexer(this, project);

            // Container lexing leaves styling to this class, which is driven line by line through
            // OnLineStyled.
            this.Lexer = ScintillaNET.Lexer.Container;
        }



        internal string GetSourceText()
        {
            return Separator;
        }

        /// <summary>
        /// Needs OnLineStyled to have stored currentLine first. The line is styled from its start
        /// for its full length.
        /// </summary>
        internal void StyleLineAsFormula()
        {
            base.StartStyling(currentLine.Position);
            base.SetStyling(currentLine.Length, 1);


        }
        internal void StyleLineAsPlain()
        {
            base.StartStyling(currentLine.Position);
            base.SetStyling(currentLine.Length, 0);



        }

        protected override void OnLineStyled(ScintillaNET.Line line, bool refresh = true)
        {
           
            this.currentLine = line;
            this.lexer.ParseLine(line.Text, line.Index, line.Position);

        }

        protected override string ResolveCompletionPrefix(string prefix)
        {
            return lexer.CheckForAutoComplete(prefix);
        }

        protected override string BuildCompletionText(Line line, string[] lines, bool self)
        {
         
            return lexer.CheckForAutoComplete(lines);
        }



        ScriptCompletionLexer lexer;

        private Line currentLine;

        internal string[] GetFunctionNames()
        {
            return GetKeywordsBeforeCaret();
        }

        internal void HighlightRange(int start, int length)
        {
           StyleRange(start, length);
        }
    }
}
