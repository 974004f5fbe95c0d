/*
 * Collects per-subcatchment depth warnings, decides whether a time-step warning applies, and
 * writes both into a report through a ReportWriter. Reset must run before AddMessage, because
 * messages stays null until then and any additions are dropped. WriteWarnings recomputes the
 * time-step flag from the exporter on each call, so the flag cleared by Reset only holds until the
 * next write.
 */
using System.Collections.Generic;
using TatukGIS.NDK;


internal class ReportWarnings
{
	private const string DepthWarningFormat = "WARNING ARM01: Computed UH depth for ARM subcatchment {0} is not unity. Consider reducing wet weather time step.";

	private const string TimeStepWarning = "WARNING ARM02: The recommended wet weather runoff time step for Ventura county/LA county rational methods is 1 min.";

	private ArmInterfaceExporter exporter;

	private System.Collections.Generic.List<string> messages;

	private ReportWriter writer;

	private bool timeStepWarning;

	public ReportWarnings(ArmInterfaceExporter armExporter)
	{
		exporter = armExporter;
	}

	internal void Reset()
	{
		messages = new System.Collections.Generic.List<string>();
		timeStepWarning = false;
	}

	internal void AddMessage(string message)
	{
		messages?.Add(message);
	}

	internal void WriteWarnings(ReportWriter reportWriter)
	{
		writer = reportWriter;
		// HasWarnings also refreshes timeStepWarning through CheckTimeStep, so it must run before
		// WriteTimeStepWarning; the two blank separator lines are written only when there is
		// something to print.
		if (HasWarnings())
		{
			reportWriter.AppendLine(null);
			reportWriter.AppendLine(null);
		}
		WriteMessages();
		WriteTimeStepWarning();
	}

	private void WriteMessages()
	{
		if (messages != null && messages.Count != 0)
		{
			for (int i = 0; i < messages.Count; i++)
			{
				// Each stored message supplies the subcatchment name for one ARM01 line.
				writer.AppendLine(string.Format("WARNING ARM01: Computed UH depth for ARM subcatchment {0} is not unity. Consider reducing wet weather time step.", messages[i]));
			}
		}
	}

	private void WriteTimeStepWarning()
	{
		if (timeStepWarning)
		{
			writer.AppendLine("WARNING ARM02: The recommended wet weather runoff time step for Ventura county/LA county rational methods is 1 min.");
		}
	}

	private bool HasWarnings()
	{
		CheckTimeStep();
		if (messages != null && messages.Count > 0)
		{
			return true;
		}
		if (timeStepWarning)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sets the flag only when the compute step is not exactly 1.0 minute and at least one
	/// subcatchment of either rational-method type exists. Example: a 5-minute step with one
	/// RainfallRunoffModel sets it; a 1-minute step never does.
	/// </summary>
	private bool CheckTimeStep()
	{
		timeStepWarning = false;
		if (exporter.ComputeStepMinutes() != 1.0)
		{
			System.Collections.Generic.List<SubcatchmentModel> list = exporter.GetSubcatchmentsOfType<RainfallRunoffModel>();
			if (list != null && list.Count > 0)
			{
				timeStepWarning = true;
			}
			else
			{
				list = exporter.GetSubcatchmentsOfType<CurveOptions>();
				if (list != null && list.Count > 0)
				{
					timeStepWarning = true;
				}
			}
		}
		return timeStepWarning;
	}
}
