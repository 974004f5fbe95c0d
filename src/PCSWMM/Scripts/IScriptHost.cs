/*
 * Host that scripts and tools talk to: the current editor and execution context, the current word,
 * watch hiding, focus, line navigation, a progress bar with its close call, and the list of opened
 * files.
 */
using System.Collections.Generic;

using PCSWMM.Utility;

namespace PCSWMM.Scripts
{
    public interface IScriptHost
    {
        ScriptEditor CurrentEditor { get; }
        ScriptExec ExecContext { get; }
        string GetCurrentWord();
        void HideWatch();
        void SetForeground();
        void GotoLine(int line);
        void SetProgressBar(string text, int maxValue);
        void CloseBar();
        List<IFileItem> GetOpenedFiles();
    }
}
