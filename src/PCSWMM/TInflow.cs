/*
 * Represents one inflow as seven strings, seeded from Def_DX for direct inflows or Def_DW
 * otherwise. Records linked through chainedInflow can be merged into this one. MergePatterns
 * collects the chain, and CanMerge checks that each member uses at most one pattern, all of the
 * same type. It then sums average × multiplier per period, normalises the sums into a new pattern
 * registered in the project's list 23, and writes the summed average back. project must be set on
 * every member before a merge.
 */
using System;
using System.Collections.Generic;

namespace PCSWMM
{
	[Serializable]
	public class TInflow
	{
		/// <summary>
		/// Built on first read and then shared by all instances.
		/// </summary>
		internal static Dictionary<int, int> DXLookup
		{
			get
			{
				if (TInflow.dxLookup == null)
				{
					TInflow.dxLookup = new Dictionary<int, int>
					{
						{
							0,
							5
						},
						{
							1,
							6
						},
						{
							2,
							1
						},
						{
							3,
							4
						}
					};
				}
				return TInflow.dxLookup;
			}
		}

		/// <summary>
		/// Built on first read and then shared by all instances.
		/// </summary>
		internal static Dictionary<int, int> DWLookup
		{
			get
			{
				if (TInflow.dwLookup == null)
				{
					TInflow.dwLookup = new Dictionary<int, int>
					{
						{
							0,
							1
						},
						{
							1,
							2
						},
						{
							2,
							3
						},
						{
							3,
							4
						},
						{
							4,
							5
						}
					};
				}
				return TInflow.dwLookup;
			}
		}

		/// <summary>
		/// Both default arrays hold exactly seven entries, which matches Data's fixed length.
		/// </summary>
		public TInflow(bool isDirect)
		{
			this.Data = new string[7];
			if (isDirect)
			{
				Array.Copy(TInflow.Def_DX, this.Data, this.Data.Length);
				return;
			}
			Array.Copy(TInflow.Def_DW, this.Data, this.Data.Length);
		}

		/// <summary>
		/// The copy starts from the dry-weather defaults, but every slot is then overwritten.
		/// project and chainedInflow are not carried over.
		/// </summary>
		public TInflow Duplicate()
		{
			TInflow tinflow = new TInflow(false);
			Array.Copy(this.Data, tinflow.Data, this.Data.Length);
			return tinflow;
		}

		/// <summary>
		/// Returns without change unless CanMerge accepts the chain. On success, slot 0 is kept,
		/// slot 1 gets the merged average rounded to six places, slot 2 gets the new pattern ID,
		/// the remaining slots are emptied, and the record is unlinked from the chain.
		/// </summary>
		internal void MergePatterns(string name)
		{
			List<TInflow> source = this.GetChain();
			TPattern tpattern;
			if (!this.CanMerge(source, out tpattern))
			{
				return;
			}
			double average;
			tpattern = this.BuildMergedPattern(source, tpattern, out average);
			// The project makes the name unique before it becomes the ID and the list key.
			string patternName = this.project.MakeUniquePatternName("Merged_" + name);
			tpattern.ID = patternName;
			this.project.Lists[23].Add(patternName, tpattern);
			this.ClearPatternFields();
			this.Data[1] = Math.Round(average, 6).ToString();
			this.Data[2] = tpattern.ID;
			this.chainedInflow = null;
		}

		/// <summary>
		/// Starts with this record, so the result always has at least one entry.
		/// </summary>
		private List<TInflow> GetChain()
		{
			List<TInflow> chain = new List<TInflow>();
			for (TInflow tinflow = this; tinflow != null; tinflow = tinflow.chainedInflow)
			{
				chain.Add(tinflow);
			}
			return chain;
		}

		/// <summary>
		/// CanMerge calls ResolvePattern on each member, which fills the AvgValue and
		/// resolvedPattern that SumPeriodValues later reads, so this check must run first. The
		/// first member with a pattern sets the base and must use a single pattern. Later members
		/// with a pattern must also use a single pattern with the same PatternType. Members without
		/// a pattern pass.
		/// </summary>
		private bool CanMerge(List<TInflow> chain, out TPattern basePattern)
		{
			basePattern = null;
			if (chain.Count <= 1)
			{
				return false;
			}
			for (int i = 0; i < chain.Count; i++)
			{
				if (basePattern == null)
				{
					basePattern = chain[i].ResolvePattern();
					if (!chain[i].isSinglePattern && basePattern != null)
					{
						return false;
					}
				}
				else
				{
					TPattern tpattern = chain[i].ResolvePattern();
					if (tpattern != null && (!chain[i].isSinglePattern || tpattern.PatternType != basePattern.PatternType))
					{
						return false;
					}
				}
			}
			// A chain in which no member resolves a pattern is rejected.
			return basePattern != null;
		}

		/// <summary>
		/// Reads slot 1 as the average and scans slots 2–5 for pattern names. The first name the
		/// project finds is kept. A further non-empty slot after that marks the record as not
		/// single, and names the project cannot find are skipped.
		/// </summary>
		private TPattern ResolvePattern()
		{
			TPattern tpattern = null;
			this.isSinglePattern = false;
			int patternFieldEnd = 6;
			this.AvgValue = AppHelpers.ParseDoubleOrZero(this.Data[1]);
			for (int i = 2; i < patternFieldEnd; i++)
			{
				if (!string.IsNullOrEmpty(this.Data[i]))
				{
					if (tpattern != null)
					{
						this.isSinglePattern = false;
						break;
					}
					tpattern = this.project.FindPattern(this.Data[i]);
					if (tpattern != null)
					{
						this.isSinglePattern = true;
						this.resolvedPattern = tpattern;
					}
				}
			}
			// Returns the field, not the local, so a pattern stored by an earlier call stays in
			// effect when none is found now.
			return this.resolvedPattern;
		}

		/// <summary>
		/// Rescales each period sum so the multipliers average 1: sum × period count ÷ total. For
		/// example, with 12 periods totalling 24, a period sum of 3 becomes 1.5 and the average is
		/// 2. If the total is not positive, the copied base multipliers are kept, but the average
		/// is still total ÷ count.
		/// </summary>
		private TPattern BuildMergedPattern(List<TInflow> chain, TPattern basePattern, out double average)
		{
			TPattern tpattern = (TPattern)basePattern.CreateCopy();
			double total = 0.0;
			double[] periodSums = this.SumPeriodValues(chain, basePattern);
			for (int i = 0; i < periodSums.Length; i++)
			{
				total += periodSums[i];
			}
			if (total > 0.0)
			{
				for (int j = 0; j < periodSums.Length; j++)
				{
					tpattern.Data[j] = Math.Round(periodSums[j] * (double)periodSums.Length / total, 6).ToString();
				}
			}
			average = total / (double)periodSums.Length;
			return tpattern;
		}

		/// <summary>
		/// For each period, adds every member's average, scaled by that member's multiplier for the
		/// period when it has a pattern. For example, averages 2 and 3 with multipliers 1.5 and 0.5
		/// give 2×1.5 + 3×0.5 = 4.5.
		/// </summary>
		private double[] SumPeriodValues(List<TInflow> chain, TPattern basePattern)
		{
			int periodCount = basePattern.GetPeriodCount();
			double[] sums = new double[periodCount];
			for (int i = 0; i < periodCount; i++)
			{
				sums[i] = 0.0;
				for (int j = 0; j < chain.Count; j++)
				{
					double contribution = chain[j].AvgValue;
					if (chain[j].resolvedPattern != null)
					{
						contribution *= AppHelpers.ParseDoubleOrZero(chain[j].resolvedPattern.Data[i]);
					}
					sums[i] += contribution;
				}
			}
			return sums;
		}

		/// <summary>
		/// Empties every slot from index 2 to the end, including slot 6.
		/// </summary>
		private void ClearPatternFields()
		{
			for (int i = 2; i < this.Data.Length; i++)
			{
				this.Data[i] = string.Empty;
			}
		}

		public string[] Data;

        /// <summary>
        /// Used to look up and register patterns during a merge.
        /// </summary>
        [NonSerialized]
        internal TProject project;

        /// <summary>
        /// Next record in a merge chain; null ends the chain.
        /// </summary>
        [NonSerialized]
        public TInflow chainedInflow;

        [NonSerialized]
        private TPattern resolvedPattern;

        /// <summary>
        /// Scratch state written by ResolvePattern and read during a merge.
        /// </summary>
        private bool isSinglePattern;

        private double AvgValue;

        internal static readonly string[] Def_DX = new string[]{"", "", "CONCEN", "1.0", "1.0", "0.0", ""};

        internal static readonly string[] Def_DW = new string[]{"", "0", "", "", "", "", ""};

        private static Dictionary<int, int> dxLookup;

        private static Dictionary<int, int> dwLookup;

        public const int Constituent_Index = 0;

        public const int DXSeries_Index = 1;

        public const int DXInflowType_Index = 2;

        public const int DXUnitFactor_Index = 3;

        public const int DXScaleFactor_Index = 4;

        public const int DXBaseline_Index = 5;

        public const int DXBaselinePat_Index = 6;

        public const int DWAvgValue_Index = 1;

        public const int DWPattern1_Index = 2;

        public const int DWPattern2_Index = 3;

        public const int DWPattern3_Index = 4;

        public const int DWPattern4_Index = 5;

        private const int AvgValue_Index = 1;

        public const int Pattern_Index = 2;
	}
}
