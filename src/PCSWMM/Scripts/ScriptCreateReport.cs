/*
 * Builds a report-creation script step that can emit its call text and, when run, finds the named
 * report on the main form and runs it, recording a script error instead of throwing.
 */
namespace PCSWMM.Scripts
{
    using System;
    internal class ScriptCreateReport : ScriptBase
    {
        private string reportName;
        internal ScriptCreateReport(string reportName)
        {
            this.reportName = reportName;
        }

        internal override string GetMethodBody()
        {
            // For example, the name Flows yields pcpy.create_report('Flows').
            return "pcpy" + string.Format(".create_report('{0}')", reportName);
        }

        internal override void Run()
        {
            try
            {
                // If mainForm is not a FormMain, the null-conditional gives null, so this case
                // also reports not found.
                ReportItem report = (mainForm as FormMain)?.FindItem(reportName);
                if (report == null)
                {
                    SetError(string.Format(StringTable.GetLocalizedString("4877"), reportName));
                }
                else
                {
                    report.Run();
                }
            }
            catch (Exception exception)
            {
                // Failures in the lookup or the report run are recorded as the script's error
                // rather than propagated.
                SetError(exception.Message);
            }
        }
    }
}
