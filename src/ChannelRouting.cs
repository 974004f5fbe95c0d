/*
 * Replaces the hydrograph's values with a channel-routed version before the base class resamples
 * them to the step grid. ApplyRouting runs three passes over the shared times and values lists.
 * First it derives outflows from inflows, then it accumulates them into volume by the trapezoid
 * rule over times, and last it turns that volume into averages over a trailing window of one
 * computation step. InitializeStorage also derives the discharge rate from storage.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using TatukGIS.NDK;
using PCSWMM;

class ChannelRouting : RoutedHydrograph
{
	const double StorageFactor = 0.133;

	internal ChannelRouting(TGIS_Shape shape, ArmInterfaceExporter exporter) : base(shape, exporter)
	{
	}

	internal override void InitializeStorage()
	{
		base.InitializeStorage();
		// Runs after the base call so that storage is already set. For example, a storage of 120
		// gives a rate of 15.96.
		SetDischargeRate(StorageFactor * GetStorage());
	}

	internal override bool UsesRouting()
	{
		return true;
	}

	internal override void BeforeRouting()
	{
		ApplyRouting();
	}

	private void ApplyRouting()
	{
		List<double> outflows = ComputeOutflows();
		List<double> cumulative = Accumulate(outflows);
		List<double> averages = ComputeStepAverages(cumulative);
		values = averages;
	}

	private List<double> ComputeOutflows()
	{
		double outflow;
		List<double> outflows = new List<double>();
		for (int i = 0; i < times.Count; i++)
		{
			// Each outflow is twice the inflow minus the previous outflow. For example, inflows 0,
			// 4, 2 give 0, 8 and then 4 − 8 = −4.
			outflow = 2d * values[i];
			if (i > 0)
			{
				outflow -= outflows[i - 1];
			}
			outflows.Add(outflow);
		}
		return outflows;
	}

	private List<double> Accumulate(List<double> outflows)
	{
		double total;
		List<double> list = new List<double>
		{
			0f
		};
		// Trapezoids over unequal time gaps. For example, outflows 0 and 8 at times 0 and 5 give
		// 20.
		for (int i = 1; i < outflows.Count; i++)
		{
			total = list[i - 1] + (outflows[i] + outflows[i - 1]) * (times[i] - times[i - 1]) / 2.0;
			list.Add(total);
		}
		return list;
	}

	private List<double> ComputeStepAverages(List<double> cumulative)
	{
		double average;
		List<double> list = new List<double>();
		for (int i = 0; i < values.Count; i++)
		{
			// Points still inside the first step have nothing earlier to subtract, so the full
			// accumulated volume is spread over one step.
			if (times[i] <= gclass181_0.ComputeStepMinutes())
			{
				average = cumulative[i] / gclass181_0.ComputeStepMinutes();
			}
			else
			{
				average = (cumulative[i] - InterpolateAt(cumulative, i)) / gclass181_0.ComputeStepMinutes();
			}
			list.Add(average);
		}
		return list;
	}

	/// <summary>
	/// Walks backwards from index to find the accumulated volume one step earlier, interpolating
	/// between bracketing times; returns 0 when no bracket is found.
	/// </summary>
	double InterpolateAt(List<double> cumulative, int index)
	{
		double target = times[index] - gclass181_0.ComputeStepMinutes();
		double result = 0d;
		int i = index;
		while (i > 0)
		{
			if (times[i] == target)
			{
				return cumulative[i];
			}
			if (times[i] > target)
			{
				if (target > times[i - 1])
				{
					return cumulative[i - 1] + (cumulative[i] - cumulative[i - 1]) * (target - times[i - 1]) / (times[i] - times[i - 1]);
				}
			}
			i--;
		}
		return result;
	}

}
