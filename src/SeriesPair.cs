/*
 * Holds two SeriesData built over the same events and turns them into value pairs for comparison.
 * The first side's values become Desired and the second side's values become Computed.
 * HasSameFunction tells whether both series share a function type and units.
 */
using System.Collections.Generic;
using System.Linq;
using PCSWMM;

class SeriesPair
{
    private SeriesData first;
    private SeriesData second;
    internal double Lower;
    internal double Upper;
    internal bool IsFlagged;

    [System.Runtime.CompilerServices.SpecialName]
    internal SeriesData GetFirst() { return this.first; }

    [System.Runtime.CompilerServices.SpecialName]
    internal SeriesData GetSecond() { return this.second; }

    internal SeriesPair(SeriesData first, SeriesData second)
	{
		this.first = first;
		this.second = second;
	}

    public override string ToString()
	{
		if (this.first != null && this.second != null)
		{
			return this.first.GetTimeSeries().ID + ", " + this.second.GetTimeSeries().ID;
		}
		return base.ToString();
	}

	internal bool HasSameFunction()
	{
        // Any exception, such as a missing series or function, is treated as no match.
        try {
            if (this.first.GetTimeSeries().Fn.MatchesTypeAndUnits(this.second.GetTimeSeries().Fn))
            {
                return true;
            }
        }
        catch { }
        return false;
	}

	/// <summary>
	/// The length follows the first side's Values, so the second side's Values must be at least as
	/// long.
	/// </summary>
	internal SeriesValuePair[] ToValueArray()
	{
		SeriesValuePair[] array = new SeriesValuePair[this.GetFirst().Values.Length];
		for (int i = 0; i < this.GetFirst().Values.Length; i++)
		{
			array[i].Desired = this.GetFirst().Values[i];
			array[i].Computed = this.GetSecond().Values[i];
		}
		return array;
	}

	/// <summary>
	/// Selection keys index Values directly, and a null selection returns every pair.
	/// </summary>
	internal SeriesValuePair[] ToValueArrayFiltered(Dictionary<int, int> selection)
	{
		if (selection == null)
		{
			return this.ToValueArray();
		}
		List<SeriesValuePair> list = new List<SeriesValuePair>();
		for (int i = 0; i < this.GetFirst().Values.Length; i++)
		{
			if (selection.ContainsKey(i))
			{
                SeriesValuePair pair = default(SeriesValuePair);
				pair.Desired = this.GetFirst().Values[i];
				pair.Computed = this.GetSecond().Values[i];
				list.Add(pair);
			}
		}
		return list.ToArray();
	}
}
