/*
 * Estimates the value reached at each of a fixed list of target levels from a sample of values.
 * Calculate wraps each input in a RankedValue, sorts the list largest first, gives tied values a
 * shared rank, turns each rank into a return period through
 * FormEventDurationAnalysis.ComputePlottingPosition, and then interpolates once per entry of
 * ReturnPeriods. The rankedValues list is rebuilt on every Calculate call and shared by the
 * private steps. Those steps must run in order: ranks need sorted values, and interpolation needs
 * the probabilities derived from the ranks.
 */
using System;
using System.Collections.Generic;

internal class ReturnPeriodCalculator
{
	internal const int PositionCodeThree = 3;

	internal const int PositionCodeFour = 4;

	internal const int PositionCodeFive = 5;

	private List<RankedValue> rankedValues;

	/// <summary>
	/// Fixed at construction and copied into a fresh PeriodAnalysis on every ComputeReturnPeriods
	/// call.
	/// </summary>
	private FormIDFOptions.TPlottingPositions plottingPosition;

	/// <summary>
	/// These are the interpolation targets; slot i of the array returned by Calculate belongs to
	/// entry i here.
	/// </summary>
	internal static readonly double[] ReturnPeriods = new double[] { 100.0, 50.0, 25.0, 10.0, 5.0, 2.0, 1.0, 0.5, 0.25, 0.083 };

	internal ReturnPeriodCalculator(FormIDFOptions.TPlottingPositions plottingPosition)
	{
		this.plottingPosition = plottingPosition;
	}

	internal object[] Calculate(PCSWMM.TimeSeriesType series, double[] values)
	{
		// The number of years from the series is passed on unchanged to the plotting-position
		// formula for every rank.
		double num = FormEventDurationAnalysis.ComputeReturnPeriodYears(series);
		this.rankedValues = new List<RankedValue>();
		for (int i = 0; i < values.Length; i++)
		{
			RankedValue item = new RankedValue
			{
				Value = values[i]
			};
			this.rankedValues.Add(item);
		}
		this.SortDescending();
		this.AssignRanks();
		this.ComputeReturnPeriods(num);
		object[] array = new object[ReturnPeriods.Length];
		for (int i = 0; i < ReturnPeriods.Length; i++)
		{
			array[i] = this.Interpolate(ReturnPeriods[i]);
		}
		return array;
	}

	/// <summary>
	/// This is an exchange sort with quadratic cost. Only Value is swapped, which is enough because
	/// Rank and the probabilities are not set yet. The strict comparison leaves equal values where
	/// they are.
	/// </summary>
	private void SortDescending()
	{
		for (int i = 0; i < this.rankedValues.Count - 1; i++)
		{
			for (int j = i + 1; j < this.rankedValues.Count; j++)
			{
				if (this.rankedValues[j].Value > this.rankedValues[i].Value)
				{
					double value = this.rankedValues[i].Value;
					this.rankedValues[i].Value = this.rankedValues[j].Value;
					this.rankedValues[j].Value = value;
				}
			}
		}
	}

	/// <summary>
	/// Ranks use competition style, where ties share a rank and the next rank skips ahead. For
	/// example, values {9, 7, 7, 5} get ranks 1, 2, 2 and 4. At i=2 the while loop copies rank 2
	/// and moves on, and 5 then gets i+1 = 4. The list must not be empty, because element 0 is read
	/// first.
	/// </summary>
	private void AssignRanks()
	{
		this.rankedValues[0].Rank = 1;
		for (int i = 1; i < this.rankedValues.Count; i++)
		{
			while (this.rankedValues[i].Value == this.rankedValues[i - 1].Value)
			{
				this.rankedValues[i].Rank = this.rankedValues[i - 1].Rank;
				i++;
				// When the tie run reaches the end of the list, every remaining element already
				// has its rank, so the method returns.
				if (i >= this.rankedValues.Count)
				{
					return;
				}
			}
			this.rankedValues[i].Rank = i + 1;
		}
	}

	private void ComputeReturnPeriods(double years)
	{
		PeriodAnalysis analysis = new PeriodAnalysis();
		analysis.plottingPosition = this.plottingPosition;
		for (int i = 0; i < this.rankedValues.Count; i++)
		{
			int rank = this.rankedValues[i].Rank;
			// Ranks never decrease down the sorted list, so the return periods follow them in the
			// list order.
			this.rankedValues[i].ReturnPeriod = FormEventDurationAnalysis.ComputePlottingPosition(analysis, rank, years);
			// The probability is the reciprocal of the return period, so a return period of 4
			// gives 0.25.
			this.rankedValues[i].ExceedanceProbability = 1.0 / this.rankedValues[i].ReturnPeriod;
		}
	}

	/// <summary>
	/// Linear interpolation between the two neighbours whose probabilities bracket the target. If
	/// nothing brackets it, or there are fewer than two values, FormMain.localizedLabel6 is returned
	/// instead of a number.
	/// </summary>
	private object Interpolate(double target)
	{
		if (this.rankedValues != null && this.rankedValues.Count > 1)
		{
			for (int i = 0; i < this.rankedValues.Count - 1; i++)
			{
				// The bracket includes the upper probability and excludes the lower one. As a
				// worked example, take probabilities 0.5 and 0.25 with values 10 and 6, and a
				// target of 0.4. The result is (0.4-0.25)/(0.5-0.25)*(10-6)+6 = 8.4.
				if (this.rankedValues[i].ExceedanceProbability >= target && target > this.rankedValues[i + 1].ExceedanceProbability)
				{
					return Math.Round((target - this.rankedValues[i + 1].ExceedanceProbability) / (this.rankedValues[i].ExceedanceProbability - this.rankedValues[i + 1].ExceedanceProbability) * (this.rankedValues[i].Value - this.rankedValues[i + 1].Value) + this.rankedValues[i + 1].Value, 3);
				}
			}
		}
		return FormMain.localizedLabel6;
	}
}
