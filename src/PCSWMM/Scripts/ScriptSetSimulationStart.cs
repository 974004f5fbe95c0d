/*
 * Script command that sets the project's simulation start, either from a US-format date string or
 * from the start of a named time series shifted by an offset in hours. Unlike the report-start
 * command, this one parses the mode text only inside Run, through validateInputs. Any exception
 * thrown while resolving or writing the date is caught and recorded as the command's error.
 */
using System;

namespace PCSWMM.Scripts
{
	internal class ScriptSetSimulationStart : ScriptFnBase
	{
		internal ScriptSetSimulationStart(string mode, string nameOrTime, double delayHours = 0.0)
		{
			this.strMode = mode;
			this.nameOrTime = nameOrTime;
			this.startOffsetHours = delayHours;
			this.arguments = string.Format("'{0}', '{1}'", mode, nameOrTime);
			if (delayHours != 0.0)
			{
				this.arguments = this.arguments + ", " + delayHours.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
		}

		internal override string GetMethodBody()
		{
			return string.Format("SWMM.set_simulation_start({0})", this.arguments);
		}

		private bool validateInputs(TProject project)
		{
			this.setMode(this.strMode);
			// An unknown mode records an error and then matches neither branch below, so the
			// method returns false.
			if (this.mode == ScriptSetSimulationStart.StartMode.None)
			{
				base.SetError(Localizer2.GetLocalizedString("9770") + AppConstants.ColonSeparator() + this.strMode);
			}
			if (this.mode == ScriptSetSimulationStart.StartMode.DT)
			{
				// Surrounding quotes are stripped before the US-format parse, so a quoted date
				// string is accepted too.
				if (AppHelpers.TryParseUsDate(AppHelpers.StripQuotes(this.nameOrTime), ref this.startTime))
				{
					return true;
				}
				base.SetError(Localizer2.GetLocalizedString("9770") + AppConstants.ColonSeparator() + this.strMode);
			}
			else if (this.mode == ScriptSetSimulationStart.StartMode.TS)
			{
				string text;
				this.startTime = project.GetTimeseriesStartTime(this.nameOrTime, this.startOffsetHours, out text);
				if (text == null)
				{
					return true;
				}
				base.SetError(text);
			}
			return false;
		}

		private void setMode(string mode)
		{
			try
			{
				// The aliases datetime and timeseries are recognized, along with the enum names
				// DT, TS and None in any case; this command has no delay mode.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(mode, "datetime"))
				{
					this.mode = ScriptSetSimulationStart.StartMode.DT;
				}
				else if (AppHelpers.EqualsIgnoreCaseTrimmed(mode, "timeseries"))
				{
					this.mode = ScriptSetSimulationStart.StartMode.TS;
				}
				else
				{
					this.mode = (ScriptSetSimulationStart.StartMode)Enum.Parse(typeof(ScriptSetSimulationStart.StartMode), mode, true);
				}
			}
			catch
			{
				this.mode = ScriptSetSimulationStart.StartMode.None;
			}
		}

		internal override void Run(TProject project)
		{
			try
			{
				if (base.ValidateSWMM5Project(project) && this.validateInputs(project))
				{
					project.SetStartDate(this.startTime);
				}
			}
			catch (Exception ex)
			{
				base.SetError(ex.Message);
			}
		}

		private ScriptSetSimulationStart.StartMode mode;

		private double startOffsetHours;

		private DateTime startTime;

		private string strMode;

		private string nameOrTime;

		private string arguments;

		public enum StartMode
		{
			DT,
			TS,
			None
		}
	}
}
