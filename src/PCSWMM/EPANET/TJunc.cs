/*
 * Extends a network node with a list of demand entries and keeps Data slots 6, 7 and 8 in step
 * with it: the first entry's demand, its pattern, and the entry count. Entries arrive from input
 * lines (ParseDemandLines), from a grid (ReadDemandsFromGrid) or from another junction
 * (CopyDemandsFrom), and each path sets slots 6 and 7 from the first entry. The grid and reset
 * paths also push the slots onto the map shape. EnsureDemandCount and ReadGridRows rebuild a
 * single entry rather than leave the list empty.
 */
using PCSWMM.LyrProp;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TatukGIS.NDK;

namespace PCSWMM.EPANET
{
    [Serializable]
    public class TJunc : TNode2
    {
        /// <summary>The Data slot of each junction property, as the input file writer uses them.</summary>
        public enum TConstants
        {
            Elev = 5,
            Demand = 6,
            Pattern = 7,
            Emitter = 9,
            Quality = 10,
            SourceQuality = 11,
            SourcePattern = 12,
            SourceType = 13
        }

        public List<TDemand> Demands;

        public TJunc()
            : base(0)
        {
            Demands = new List<TDemand>();
        }

        public TJunc(int objType = 0)
            : base(objType)
        {
            Demands = new List<TDemand>();
        }

        /// <summary>
        /// Returns true as soon as a demand is negative, or is positive and names a pattern in
        /// patterns; zero demands are passed over. The base demand in slot 6 and its pattern in
        /// slot 7 are checked first. Example: base "0" with entries "0"/"P1" and "5"/"P2", P2 in
        /// patterns, gives true at the second entry.
        /// </summary>
        internal bool HasValidPattern(Dictionary<string, int> patterns)
        {
            var baseDemand = AppHelpers.ParseDoubleOrZero(Data[6]);
            if (baseDemand < 0.0)
            {
                return true;
            }
            if (baseDemand > 0.0 && patterns.ContainsKey(Data[7]))
            {
                return true;
            }
            for (var i = 0; i < Demands.Count; i++)
            {
                baseDemand = AppHelpers.ParseDoubleOrZero(Demands[i].Demand);
                if (!(baseDemand >= 0.0))
                {
                    return true;
                }
                if (baseDemand > 0.0 && patterns.ContainsKey(Demands[i].Pattern))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each non-empty line is split on carriage returns, with the junction ID put in front, so
        /// part 1 is the demand and part 2 the pattern; only a line with exactly three fields
        /// yields part 3, and the local named pattern carries it as the category. Example:
        /// "25\rP1\rHomes" gives [ID, "25", "P1", "Homes"].
        /// </summary>
        internal void ParseDemandLines(List<string> lines)
        {
            char[] separator = new char[] { '\r' };
            var delimiterChars = new List<string>();

            if (lines != null && lines.Count != 0)
            {
                for (var i = 0; i < lines.Count; i++)
                {
                    if (!string.IsNullOrEmpty(lines[i]))
                    {
                        delimiterChars.Clear();
                        delimiterChars.Add(ID);
                        delimiterChars.AddRange(lines[i].Split(separator));
                        string pattern;
                        if (delimiterChars.Count == 4)
                        {
                            pattern = delimiterChars[3];
                        }
                        else
                        {
                            pattern = string.Empty;
                        }
                        AddDemandFromLine(delimiterChars, pattern);
                    }
                }
            }
        }

        /// <summary>
        /// The first entry added to an empty list also becomes the base demand in slot 6,
        /// untrimmed, and its trimmed pattern goes to slot 7 when present.
        /// </summary>
        internal void AddDemandFromLine(List<string> parts, string category)
        {
            var cat = parts.Count > 2 ? parts[2]?.Trim() : string.Empty;
            var demand = CreateDemand(parts[1], cat, category?.Trim());
            Demands.Add(demand);
            if (Demands.Count == 1)
            {
                Data[6] = parts[1];
                if (parts.Count > 2)
                {
                    Data[7] = cat;
                }
            }
        }

        /// <summary>
        /// Afterwards the list holds at least one entry, so the count written to slot 8 is at least
        /// 1.
        /// </summary>
        internal void EnsureDemandCount()
        {
            if (Demands.Count == 0)
            {
                Demands.Add(CreateDemand(Data[6], Data[7]));
            }
            Data[8] = Demands.Count.ToString() ?? "";
        }

        /// <summary>
        /// The rebuilt entry has demand "0" and no pattern, and the map shape is updated to show
        /// it.
        /// </summary>
        internal void ResetDemands()
        {
            Demands.Clear();
            Data[6] = "0";
            Data[7] = string.Empty;
            EnsureDemandCount();
            UpdateMapShape();
        }

        private TDemand CreateDemand(string demand, string pattern, string category = "")
        {
            return new TDemand(ID)
            {
                Demand = demand,
                Pattern = pattern,
                Category = category
            };
        }

        /// <summary>
        /// Without the self check, Clear would empty the source's list before the loop read it. The
        /// source is first given at least one entry; the clones keep the source's junction name.
        /// </summary>
        internal void CopyDemandsFrom(TJunc source)
        {
            if (source == this)
            {
                return;
            }
            source.EnsureDemandCount();
            Demands.Clear();
            for (var i = 0; i < source.Demands.Count; i++)
            {
                Demands.Add(source.Demands[i].Clone());
            }
            SyncDataFromDemands();
        }

        /// <summary>
        /// An empty list is refilled from the current slots rather than clearing them.
        /// </summary>
        internal void SyncDataFromDemands()
        {
            if (Demands.Count > 0)
            {
                Data[6] = Demands[0].Demand;
                Data[7] = Demands[0].Pattern;
                Data[8] = Demands.Count.ToString() ?? "";
            }
            else
            {
                EnsureDemandCount();
            }
        }

        /// <summary>
        /// Column list entries 7, 6 and 8 name the layer fields for pattern, demand and count.
        /// Pattern and count are set on the shape directly, while the demand goes through the main
        /// form with the looked-up field list. Nothing happens when the junction has no shape.
        /// </summary>
        internal void UpdateMapShape()
        {
            FormMain mainForm = AppContext.MainForm;
            var shape = GetShape();
            if (shape != null)
            {
                string field = ModelConstants.JunctionColumnList()[7].GetLayerFieldName();
                string lField = ModelConstants.JunctionColumnList()[6].GetLayerFieldName();
                string numTanksFld = ModelConstants.JunctionColumnList()[8].GetLayerFieldName();
                List<TField> fieldList = LayerFieldConfig.GetFieldsByNames(shape.Layer, new[]
                {
                    field,
                    lField,
                    numTanksFld
                });
                Data[8] = Demands.Count.ToString() ?? "";
                shape.SetField(field, Data[7]);
                shape.SetField(numTanksFld, Data[8]);
                mainForm.SetShapeAttribute(shape, lField, Data[6], false, fieldList, false);
            }
        }

        /// <summary>
        /// Row 0 is then overwritten from slots 6 and 7, so the first row shows the base demand
        /// even where entry 0 differs.
        /// </summary>
        internal void LoadDemandsToGrid(ScrollableDataGridView grid)
        {
            WriteDemandsToGrid(grid, Demands);
            grid.Rows[0].Cells[1].Value = double.TryParse(Data[6], out double demand) ? (object)demand : Data[6];
            grid.Rows[0].Cells[2].Value = Data[7];
        }

        /// <summary>
        /// Rows are only added, never removed: with 3 demands and 5 rows nothing is added, rows 0
        /// to 2 are filled and rows 3 and 4 are blanked.
        /// </summary>
        internal static void WriteDemandsToGrid(ScrollableDataGridView grid, List<TDemand> demands)
        {
            int num = demands.Count - grid.Rows.Count;
            if (num > 0)
            {
                grid.Rows.Add(num);
            }
            FillGridRows(ref grid, demands);
            ClearRemainingRows(ref grid, demands.Count);
        }

        internal void ReadDemandsFromGrid(ScrollableDataGridView grid)
        {
            ReadGridRows(grid, Demands, ID);
            SyncDataFromDemands();
            UpdateMapShape();
        }

        /// <summary>
        /// When no row yields an entry, one default entry with demand "0" is added, so the list is
        /// never left empty.
        /// </summary>
        internal static void ReadGridRows(ScrollableDataGridView grid, List<TDemand> demands, string junctionId)
        {
            demands.Clear();
            for (var i = 0; i < grid.Rows.Count; i++)
            {
                ReadGridRow(grid.Rows[i], demands, junctionId);
            }
            if (demands.Count == 0)
            {
                var demand = new TDemand(junctionId);
                demands.Add(demand);
            }
        }

        /// <summary>
        /// Rows with a null or blank demand cell add nothing, which drops the rows blanked by
        /// ClearRemainingRows. A missing pattern becomes empty text; a missing category stays null.
        /// </summary>
        private static void ReadGridRow(DataGridViewRow row, List<TDemand> demands, string junctionId)
        {
            if (row.Cells[1].Value == null)
            {
                return;
            }
            string demandText = row.Cells[1].Value?.ToString()?.Trim();
            string patternText = row.Cells[2].Value?.ToString()?.Trim() ?? string.Empty;
            string categoryText = row.Cells[3].Value?.ToString()?.Trim();
            if (!string.IsNullOrEmpty(demandText))
            {
                AppendDemand(demands, junctionId, demandText, patternText, categoryText);
            }
        }

        internal void AddDemand(string demand, string pattern, string category)
        {
            AppendDemand(Demands, ID, demand, pattern, category);
        }

        private static void AppendDemand(List<TDemand> demands, string junctionId, string demand, string pattern, string category)
        {
            TDemand newDemand = new TDemand(junctionId);
            newDemand.Demand = demand;
            newDemand.Pattern = pattern;
            newDemand.Category = category;
            demands.Add(newDemand);
        }

        /// <summary>
        /// Walks backward so RemoveAt does not shift entries still to be checked, and stops before
        /// index 0, so the first entry stays even when zero. Only the exact text "0" matches, so
        /// "0.0" stays; ["0","0","3","0"] becomes ["0","3"].
        /// </summary>
        internal void RemoveZeroDemands()
        {
            if (Demands != null && Demands.Count >= 2)
            {
                for (var i = Demands.Count - 1; i > 0; i--)
                {
                    if (Demands[i].Demand == "0")
                    {
                        Demands.RemoveAt(i);
                    }
                }
            }
        }

        private static void FillGridRows(ref ScrollableDataGridView grid, List<TDemand> demands)
        {
            for (var i = 0; i < demands.Count; i++)
            {
                // A number goes in as one: Mono parses a typed entry with the converter of the
                // cell's value, and a text value took any text.
                grid.Rows[i].Cells[1].Value = double.TryParse(demands[i].Demand, out double demand) ? (object)demand : demands[i].Demand;
                grid.Rows[i].Cells[2].Value = demands[i].Pattern;
                grid.Rows[i].Cells[3].Value = demands[i].Category;
            }
        }

        private static void ClearRemainingRows(ref ScrollableDataGridView grid, int startRow)
        {
            for (var i = startRow; i < grid.Rows.Count; i++)
            {
                grid.Rows[i].Cells[1].Value = null;
                grid.Rows[i].Cells[2].Value = null;
                grid.Rows[i].Cells[3].Value = null;
            }
        }
    }
}
