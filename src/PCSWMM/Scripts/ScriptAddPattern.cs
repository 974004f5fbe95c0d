/*
 * Script command that imports patterns from functions in a registered file into an EPANET project.
 * Run validates the project, asks the Series registry for the file's functions matching the given
 * name, and builds patterns from them. It then merges the patterns into the project and refreshes
 * the main window when that project is the one open. Every failure goes through SetError and so
 * ends in an exception.
 */
namespace PCSWMM.Scripts
{
    using PCSWMM.EPANET;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;

    internal class ScriptAddPattern : ScriptFnBase
    {
        private string fileName;

        private string functionName;

        /// <summary>
        /// Must be assigned before Run is called; the constructor does not set it.
        /// </summary>
        internal FileRegistry Series;

        private Regex regex;

        internal ScriptAddPattern(string fileName, string functionName)
        {
            this.PatternAdded = 0;
            this.fileName = fileName;
            this.functionName = functionName;
            // Built once from the file name and handed to the registry lookup in Run.
            this.regex = ScriptCloseTimeSeries.GetFileMatchRegex(fileName);
        }

        internal override string GetMethodBody()
        {
            // This text also prefixes every error message raised through SetError.
            return string.Format("EPANET.add_pattern('{0}', '{1}')", this.fileName, this.functionName);
        }

        private List<TPattern> getPatterns(FileType file)
        {
            StringBuilder builder = new StringBuilder();
            List<TPattern> list = file?.BuildPatterns(builder);
            // Any message from BuildPatterns counts as an error, and SetError throws, so no
            // patterns from this file are added.
            if (builder.Length > 0)
            {
                base.SetError(builder.ToString());
            }
            return list;
        }

        internal override void Run(TProject2 project)
        {
            if (this.ValidateEPANETProject(project))
            {
                FileType type = this.Series.CollectMatchingFunctions(this.regex, this.fileName, this.functionName);
                if (type == null)
                {
                    base.SetError(string.Format(StringTable.LookupText("3396"), this.fileName));
                }
                else
                {
                    List<TPattern> patterns = this.getPatterns(type);
                    this.addToPatternEditor(project, patterns);
                }
            }
        }

        private void addToPatternEditor(TProject2 project, List<TPattern> patterns)
        {
            bool doPrompt = true;
            if ((patterns != null) && (patterns.Count > 0))
            {
                string str2;
                string str3;
                // PatternAdded takes the count returned by UpdatePatterns; when there are no
                // patterns it keeps its earlier value.
                this.PatternAdded = project.UpdatePatterns(patterns, doPrompt, null, out str2, out str3);
                FormMain formMain = global::AppContext.MainForm;
                // The UI is refreshed only when this project is the main form's open EPANET
                // project; a missing main form skips the refresh.
                if (project == formMain?.GetEpanetProject())
                {
                    formMain.RefreshStatusSafe(true);
                    formMain.ProjectCtrl.RefreshTree();
                }
            }
        }

        internal int PatternAdded { get; private set; }
    }
}
