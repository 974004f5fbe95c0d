using System;
using System.Text.RegularExpressions;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// The script used to close open time series files.
    /// </summary>
    class ScriptCloseTimeSeries : ScriptBase
    {
        private string fileToClose;
        Regex regex;

        /// <summary>
        /// Gets the number of files closed by this script.
        /// </summary>
        internal int FileClosed { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptCloseTimeSeries"/> class.
        /// </summary>
        /// <param name="fileToClose">The file name to close.</param>
        internal ScriptCloseTimeSeries(string fileToClose)
        {
            this.fileToClose = fileToClose; 
            // A null regex means the name has no wildcard and is matched by exact name.
            regex = GetFileMatchRegex(fileToClose);  
        }

        internal static Regex GetFileMatchRegex(string fileName)
        {
            if(fileName != null && fileName.Contains("*"))
            {
                // Only * is translated; other regex characters such as the dot are left active,
                // and the pattern is not anchored, so it can match within a longer name.
                return new Regex(fileName.Replace("*", "(.*)"), RegexOptions.IgnoreCase);
            }

            return null;
        }

        /// <summary>
        /// Escapes a text for use inside a single-quoted python string.
        /// </summary>
        /// <param name="text">The text to escape.</param>
        /// <returns>The escaped text.</returns>
        internal static string EscapePythonString(string text)
        {
            if (text == null)
            {
                return null;
            }

            // Backslashes are doubled first; escaping quotes first would have their added
            // backslashes doubled again. For example, a'b becomes a\'b.
            return text.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Run this script.
        /// </summary>
        internal override void Run()
        {
            try
            {
                int oldCount = mainForm.GetContext().FileEntries.Count;

                // The count is re-read each pass because closing a file removes it from the list.
                for (int i=0; i < mainForm.GetContext().FileEntries.Count; i++)
                {
                    if (mainForm.GetContext().FileEntries[i].MatchesName(regex, fileToClose))
                    {
                        if (mainForm.GetContext().CloseFile(mainForm.GetContext().FileEntries[i], false))
                        {
                            // After a successful close the next entry shifts into index i, so i is
                            // stepped back to examine it.
                            i--;
                        }
                    }
                }

                // The number closed is the drop in the entry count from before the loop.
                FileClosed = oldCount - mainForm.GetContext().FileEntries.Count;
            }
            catch (Exception exc)
            {
                SetError(exc.Message);
            }
        }

        /// <summary>
        /// Get the python code string.
        /// </summary>
        /// <returns>The python code string.</returns>
        internal override string GetMethodBody()
        {
            return string.Format("pcpy.Graph.close('{0}')", EscapePythonString(fileToClose));
        }
    }
}
