/*
 * Script command that sets the project's report start date in one of three ways: from a US-format
 * date string, from the start of a named time series plus an optional delay, or from the
 * simulation start plus a delay in hours. The constructor parses the mode text and reports a mode
 * that does not fit the constructor used. Run then computes startTime in validateInputs and writes
 * it only if every check passed.
 */
using System;
using System.Globalization;

namespace PCSWMM.Scripts
{
	internal class ScriptSetReportingStart : ScriptFnBase
	{
		internal ScriptSetReportingStart(string mode, string nameOrTime, double delay = 0.0)
		{
			this.arguments = string.Format("'{0}', '{1}'", mode, nameOrTime);
			if (delay != 0.0)
			{
				// The delay is written with the invariant culture, so the Python text uses a
				// period, for example 1.5 rather than 1,5.
				this.arguments = this.arguments + ", " + delay.ToString(CultureInfo.InvariantCulture);
			}
			this.timeseriesName = nameOrTime;
			this.delayHours = delay;
			this.setMode(mode);
			// This constructor accepts only the datetime or timeseries modes, and the delay-only
			// form goes through the other constructor.
			if (this.mode != ScriptSetReportingStart.StartMode.DT && this.mode != ScriptSetReportingStart.StartMode.TS)
			{
				base.SetError(Localizer2.GetLocalizedString("9770") + AppConstants.ColonSeparator() + mode);
			}
		}

		internal ScriptSetReportingStart(string mode, double delay)
		{
			this.arguments = string.Format(CultureInfo.InvariantCulture, "'{0}', {1}", mode, delay);
			this.delayHours = delay;
			this.setMode(mode);
			if (this.mode != ScriptSetReportingStart.StartMode.Delay)
			{
				base.SetError(Localizer2.GetLocalizedString("9770") + AppConstants.ColonSeparator() + mode);
			}
		}

		internal override string GetMethodBody()
		{
			return string.Format("SWMM.set_report_start({0})", this.arguments);
		}

		private bool validateInputs(TProject project)
		{
			if (this.mode == ScriptSetReportingStart.StartMode.None)
			{
				base.SetError(Localizer2.GetLocalizedString("9770") + AppConstants.ColonSeparator() + this.mode.ToString());
				return false;
			}
			if (this.mode == ScriptSetReportingStart.StartMode.DT)
			{
				if (!AppHelpers.TryParseUsDate(this.timeseriesName, ref this.startTime))
				{
					base.SetError(Localizer2.GetLocalizedString("9769") + AppConstants.ColonSeparator() + this.timeseriesName);
					return false;
				}
			}
			else if (this.mode == ScriptSetReportingStart.StartMode.TS)
			{
				return this.setTimeseriesTime(project);
			}
			else if (this.mode == ScriptSetReportingStart.StartMode.Delay)
			{
				// A negative delay is rejected, while zero keeps the simulation start unchanged.
				if (this.delayHours < 0.0)
				{
					base.SetError(Localizer2.GetLocalizedString("4792"));
					return false;
				}
				return this.setDelayTime(project);
			}
			return true;
		}

		private void setMode(string mode)
		{
			try
			{
				// The words datetime and timeseries are aliases. Any other text is parsed against
				// the enum names without regard to case, so dt, ts or delay also work, and
				// unparsable text maps to None.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(mode, "datetime"))
				{
					this.mode = ScriptSetReportingStart.StartMode.DT;
				}
				else if (AppHelpers.EqualsIgnoreCaseTrimmed(mode, "timeseries"))
				{
					this.mode = ScriptSetReportingStart.StartMode.TS;
				}
				else
				{
					this.mode = (ScriptSetReportingStart.StartMode)Enum.Parse(typeof(ScriptSetReportingStart.StartMode), mode, true);
				}
			}
			catch
			{
				this.mode = ScriptSetReportingStart.StartMode.None;
			}
		}

		internal override void Run(TProject project)
		{
			if (base.ValidateSWMM5Project(project) && this.validateInputs(project))
			{
				project.SetReportStartDate(this.startTime);
			}
		}

		private bool setDelayTime(TProject project)
		{
			this.startTime = project.GetStartDateTime();
			// Example: a simulation start at 00:00 with delayHours 6.5 gives a report start at
			// 06:30 the same day.
			this.startTime = this.startTime.AddHours(this.delayHours);
			return true;
		}

		private bool setTimeseriesTime(TProject project)
		{
			string text;
			this.startTime = project.GetTimeseriesStartTime(this.timeseriesName, this.delayHours, out text);
			if (text != null)
			{
				base.SetError(text);
				return false;
			}
			return true;
		}

		private ScriptSetReportingStart.StartMode mode;

		private string timeseriesName;

		private double delayHours;

		private DateTime startTime;

		private string arguments;

		public enum StartMode
		{
			DT,
			TS,
			Delay,
			None
		}
	}
}
