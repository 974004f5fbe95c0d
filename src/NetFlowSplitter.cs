/*
 * Builds two derived series from a source function found in the same file. Each source location's
 * values are added into two running totals: positive values go to one total and negative values,
 * as magnitudes, to the other. Sources whose base id is in excludedIds are skipped. The source is
 * loaded first if it is not already loaded.
 */
using System.Collections.Generic;
using PCSWMM;
class NetFlowSplitter : FunctionType
{
	private const int NegativeFlowIndex = 0;

	private const int PositiveFlowIndex = 1;

	private Dictionary<string, int> excludedIds;

	internal NetFlowSplitter(Dictionary<string, int> excludedIds)
	{
		this.excludedIds = excludedIds;
	}

	/// <summary>
	/// Only acts when loaded. It clears the loaded flags and redraws the graph if its panel is
	/// showing.
	/// </summary>
	internal void Unload()
	{
		if (Loaded)
		{
			Loaded = false;
			for (int i = 0; i < Locations.Count; i++)
			{
				Locations[i].IsLoaded = false;
			}
			if (AppContext.MainForm.GraphPanel.Visible)
			{
				AppContext.MainForm.Graph.RefreshView(true);
			}
		}
	}

	internal override int Load(int index)
	{
		// Returns -1 if the source cannot be found or still is not loaded after a load attempt;
		// the index argument is not used.
		if (!TryGetSourceFunction(out var sourceFunction))
		{
			return -1;
		}
		TimeSeriesType negativeFlow = Locations[NegativeFlowIndex];
		TimeSeriesType positiveFlow = Locations[PositiveFlowIndex];
		negativeFlow.Value = new float[TSFile.NumPoints];
		positiveFlow.Value = new float[TSFile.NumPoints];
		MarkLocationsLoaded();
		Loaded = true;
		for (int i = 0; i < sourceFunction.Locations.Count; i++)
		{
			TimeSeriesType source = sourceFunction.Locations[i];
			string key = source.GetBaseId();
			if (excludedIds.ContainsKey(key))
			{
				continue;
			}
			// Zero values add to neither total. For example, if three sources have 3, -2 and 0 at
			// step j, the positive total is 3 and the negative total is 2.
			for (int j = 0; j < positiveFlow.Value.Length; j++)
			{
				if (source.Value[j] > 0f)
				{
					positiveFlow.Value[j] += source.Value[j];
				}
				else if (source.Value[j] < 0f)
				{
					negativeFlow.Value[j] -= source.Value[j];
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// The result is the source's Loaded flag after a load attempt, so a load that fails without
	/// throwing still gives false.
	/// </summary>
	private bool TryGetSourceFunction(out FunctionType sourceFunction)
	{
		bool notFound = (!TSFile.TryFindFunction(AppConstants.SaveMenuLabel, ModelConstants.LegacyProjectKey(), out sourceFunction));
		bool result;
		if (notFound)
		{
			result = false;
		}
		else
		{
			if (!sourceFunction.Loaded)
			{
				sourceFunction.Load(sourceFunction.Index);
			}
			result = sourceFunction.Loaded;
		}
		return result;
	}
}
