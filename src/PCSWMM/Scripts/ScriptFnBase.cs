/*
 * Base for script commands. Subclasses override GetMethodBody and the Run overload for their
 * engine, and they report problems through SetError, which records the message and throws.
 */
namespace PCSWMM.Scripts
{
    using PCSWMM.EPANET;
    using System;

    internal class ScriptFnBase
    {
        internal virtual string GetMethodBody()
        {
            return string.Empty;
        }

        internal virtual void Run(TProject project)
        {
        }

        internal virtual void Run(TProject2 project)
        {
        }

        protected void SetError(string message)
        {
            // The message is the command text, a colon, then the given message with trailing
            // whitespace removed; for example, command 'X' with message "bad\n" gives "X: bad".
            this.ErrorMsg = this.GetMethodBody() + ": " + message?.TrimEnd();
            throw new Exception(this.ErrorMsg);
        }

        /// <summary>
        /// Returns true for a project; for null, SetError throws, and the SWMM5 check below behaves
        /// the same way.
        /// </summary>
        protected bool ValidateEPANETProject(TProject2 project)
        {
            if (project == null)
            {
                this.SetError(ModelConstants.ToLegacyTitle(StringTable.LookupText("2514"), true));
                return false;
            }
            return true;
        }

        protected bool ValidateSWMM5Project(TProject project)
        {
            if (project == null)
            {
                this.SetError(StringTable.LookupText("8315"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps the last message for callers that catch the exception.
        /// </summary>
        internal string ErrorMsg { get; private set; }
    }
}
