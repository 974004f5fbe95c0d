/*
 * Groups the series pairs plotted for one function and builds the axis or legend text for that
 * function from its name, type and units. AddPair links each accepted pair's two SeriesData back
 * to this object through their Owner field. SeriesData later uses that link to reach the chart
 * series in Graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PCSWMM;

class FunctionLink
{
    private FunctionType function;
    internal ScatterChartSeries Graph;
    internal List<SeriesPair> Pairs;
    internal string Units;
    internal string DataUnits;

    internal string Caption;

    internal FunctionType GetFunction() { return this.function; }

    internal FunctionLink(FunctionType function)
	{
		this.function = function;
		this.Pairs = new List<SeriesPair>();
	}

    /// <summary>
    /// A pair is dropped without notice if it or either side is null, so every stored pair has both
    /// sides and both sides point back here.
    /// </summary>
    internal void AddPair(SeriesPair pair)
	{
		if (pair != null && pair.GetFirst() != null && pair.GetSecond() != null)
		{
			pair.GetFirst().Owner = this;
			pair.GetSecond().Owner = this;
			this.Pairs.Add(pair);
		}
	}

    public override string ToString()
	{
		return string.Format("{0}: {1}", this.function.Name, this.Pairs.Count);
	}

	/// <summary>
	/// With showUnits the label is the type plus the trimmed units in parentheses, so type Flow
	/// with units " cms " gives "Flow (cms)"; without showUnits it is the plain name. otherFunction
	/// only changes whose type or name is used, and the units still come from this link.
	/// </summary>
	internal string BuildLabel(bool showUnits, bool useUnits, string prefix, FunctionType otherFunction = null)
	{
		string str;
		if (showUnits)
		{
			string units;
			if (useUnits)
			{
				units = this.Units;
			}
			else
			{
				units = this.DataUnits;
			}
			if (units != null)
			{
				units = units.Trim();
			}
			string text;
			if (otherFunction == null)
			{
				text = this.function.Type;
			}
			else
			{
				text = otherFunction.Type;
			}
			if (!string.IsNullOrEmpty(units))
			{
				str = text + " (" + units + ")";
			}
			else
			{
				str = text;
			}
		}
		else if (otherFunction == null)
		{
			str = this.function.Name;
		}
		else
		{
			str = otherFunction.Name;
		}
		return prefix + str;
	}

	/// <summary>
	/// Returns null when the chosen units are null, so callers that append the result must allow
	/// for null.
	/// </summary>
	internal string GetUnitsSuffix(bool useDataUnits)
	{
		string units;
		if (useDataUnits)
		{
			units = this.DataUnits;
		}
		else
		{
			units = this.function.DataUnits;
		}
		if (units != null)
		{
			units = " (" + units.Trim() + ")";
		}
		return units;
	}
}
