/*
 * Script command that sets the simulation date range from a named time series, passing the extra
 * hours and the start offset on to the project.
 */
namespace PCSWMM.Scripts
{
	internal class ScriptSetSimulationPeriod : ScriptFnBase
	{
		internal ScriptSetSimulationPeriod(string tsName, double extraHours = 0.0, double delayHrs = 0.0)
		{
			this.timeseriesName = tsName;
			this.extraHours = extraHours;
			this.startOffsetHours = delayHrs;
			this.arguments = "'" + tsName + "'";
			// The optional values appear in the Python text only when they are positive, and they
			// are formatted with the invariant culture.
			if (extraHours > 0.0)
			{
				this.arguments = this.arguments + ", " + extraHours.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			if (delayHrs > 0.0)
			{
				this.arguments = this.arguments + ", " + delayHrs.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
		}

		internal override string GetMethodBody()
		{
			return string.Format("SWMM.set_simulation_period({0})", this.arguments);
		}

		internal override void Run(TProject project)
		{
			if (!base.ValidateSWMM5Project(project))
			{
				return;
			}
			TObject tobject;
			// A missing name leaves tobject null, and an entry of another type fails the cast, so
			// both cases end in the localized not-found error below.
			project.Lists[22].TryGetValue(this.timeseriesName, out tobject);
			TTimeseries ttimeseries = tobject as TTimeseries;
			if (ttimeseries != null)
			{
				project.TrySetDateRangeFromSeries(ttimeseries, this.extraHours, this.startOffsetHours);
				return;
			}
			base.SetError(string.Format(Localizer2.GetLocalizedString("6072"), this.timeseriesName));
		}

		private string arguments;

		private string timeseriesName;

		private double extraHours;

		private double startOffsetHours;
	}
}
