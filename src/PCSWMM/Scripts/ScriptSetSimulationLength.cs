/*
 * Script command that sets the simulation end to a given number of hours after the project's
 * current start. The command writes nothing unless the length is positive and the start text
 * parses.
 */
using System;
using System.Globalization;

namespace PCSWMM.Scripts
{
    internal class ScriptSetSimulationLength : ScriptFnBase
    {
        internal ScriptSetSimulationLength(double hours)
        {
            this.hours = hours;
        }

        internal override string GetMethodBody()
        {
            return string.Format(CultureInfo.InvariantCulture, "SWMM.set_simulation_length({0})", this.hours);
        }

        internal override void Run(TProject project)
        {
            if (!base.ValidateSWMM5Project(project))
            {
                return;
            }
            if (this.getEndTime(project, out DateTime endTime))
            {
                project.SetEndDate(endTime);
            }
        }

        private bool getEndTime(TProject project, out DateTime endTime)
        {
            endTime = DateTime.Now;
            // Zero or negative lengths are rejected with a localized message.
            if (this.hours <= 0.0)
            {
                base.SetError(Localizer2.GetLocalizedString("4792"));
                return false;
            }
            // The options entries at 3 and 4 are joined with a space and parsed as one US-format
            // date; if the parse fails, the end date is left as it was.
            if (!AppHelpers.TryParseUsDateOut(project.Options.Data[3] + " " + project.Options.Data[4], out endTime))
            {
                return false;
            }
            // Example: a parsed start at 08:00 with hours 36 gives an end at 20:00 on the next
            // day.
            endTime = endTime.AddHours(this.hours);
            return true;
        }

        private double hours;
    }
}
