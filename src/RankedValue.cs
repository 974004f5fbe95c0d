/*
 * Holds one sample value with its rank, exceedance probability and return period.
 */
using System.Diagnostics;

[DebuggerDisplay("Value = {Value}, Rank = {Rank}, RP = {ReturnPeriod}")]
internal class RankedValue
{
	internal double Value;

	internal int Rank;

	internal double ExceedanceProbability;

	internal double ReturnPeriod;
}
