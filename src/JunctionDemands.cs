/*
 * Holds a working list of one junction's demands, built from clones of its demand entries.
 * ApplyToJunction later assigns that list back to a junction.
 */
using System.Collections.Generic;
using PCSWMM.EPANET;

internal class JunctionDemands
{
	public List<TDemand> Demands;

	private string junctionId;

	public string GetJunctionId()
	{
		return junctionId;
	}

	internal void SetJunctionId(string id)
	{
		junctionId = id;
	}

	internal JunctionDemands(TJunc junction)
	{
		SetJunctionId(junction.ID);
		Demands = new List<TDemand>();
		for (int i = 0; i < junction.Demands.Count; i++)
		{
			Demands.Add(junction.Demands[i].Clone());
		}
		// The first entry always takes the junction's own Data[6] and Data[7] as demand and
		// pattern, and a junction with no demands gets one new entry.
		if (Demands.Count > 0)
		{
			Demands[0].Demand = junction.Data[6];
			Demands[0].Pattern = junction.Data[7];
		}
		else
		{
			TDemand tDemand = new TDemand(GetJunctionId());
			tDemand.Demand = junction.Data[6];
			tDemand.Pattern = junction.Data[7];
			Demands.Add(tDemand);
		}
	}

	internal void ExportDemands(ScrollableDataGridView grid)
	{
		TJunc.WriteDemandsToGrid(grid, Demands);
	}

	internal void ExportNamedDemands(ScrollableDataGridView grid)
	{
		TJunc.ReadGridRows(grid, Demands, GetJunctionId());
	}

	internal void ApplyToJunction(TJunc junction)
	{
		if (junction != null)
		{
			// The list object itself is assigned, not copied, and the junction's data and map
			// shape are then refreshed from it.
			junction.Demands = Demands;
			junction.SyncDataFromDemands();
			junction.UpdateMapShape();
		}
	}
}
