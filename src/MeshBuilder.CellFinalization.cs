/*
 * FinalizeCells runs MergeSmallCells with all its arguments unchanged, and createJunctions is true
 * when the caller leaves it out.
 */
using System.Collections.Generic;

internal partial class MeshBuilder
{
	private void FinalizeCells(List<CellInfo> cells, double areaLimit, Dictionary<string, int> junctionIndex, Dictionary<string, long> junctionIds, List<long> newCells, string namePrefix, bool merge, bool createJunctions = true) { MergeSmallCells(cells, areaLimit, junctionIndex, junctionIds, newCells, namePrefix, merge, createJunctions); }
}
