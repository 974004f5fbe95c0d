/*
 * Wraps running another script by name as a ScriptBase step. GetMethodBody yields the equivalent
 * Python call text, while Run executes the script directly through ScriptExec with a new PCSWMMpy,
 * writing to the supplied console writer.
 */
using System;
using System.IO;
using IronPython.Hosting;
using System.Windows;

namespace PCSWMM.Scripts
{
    internal class ScriptCallScript : ScriptBase
    {
        private TextWriter consoleOutput = null;
        private string scriptName;

        internal ScriptCallScript(string scriptName, TextWriter consoleOutput)
        {
            this.consoleOutput = consoleOutput;
            this.scriptName = scriptName;
        }

        internal override string GetMethodBody()
        {
            return "pcpy" + String.Format(".run_script('{0}')", scriptName);
        }

        internal override void Run()
        {
            try
            {
                ScriptExec script = new ScriptExec((new PCSWMMpy()) as PCSWMMpy, null);

                script.Run(scriptName, consoleOutput, false);

                // Errors reported in ErrorMsg and exceptions thrown by the run both end up in
                // SetError.
                if (!String.IsNullOrEmpty(script.ErrorMsg))
                {
                    this.SetError(script.ErrorMsg);
                }

            }
            catch (Exception ex)
            {
                this.SetError(ex.Message);
            }
        }
    }
}
