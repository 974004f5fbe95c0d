/*
 * Stores a pattern as 24 multiplier strings preset to 1.0, plus a type, count, comment, a separate
 * Multipliers list and 24 uncertainty flags. Both constructors share Initialize; the parameterless
 * one uses object type 23. GetPeriodCount tells how many Data slots apply to the pattern's type.
 */
using System;
using System.Collections.Generic;

namespace PCSWMM
{
	[Serializable]
	public class TPattern : TObject
	{
		public TPattern(int objType)
		{
			this.ObjType = objType;
			this.Initialize();
		}

		public TPattern()
		{
			this.ObjType = 23;
			this.Initialize();
		}

		private void Initialize()
		{
			this.Data = new string[24];
			this.PatternType = 0;
			this.Count = 0;
			this.Comment = "";
			this.ID = "";
			for (int i = 0; i < 24; i++)
			{
				this.Data[i] = "1.0";
			}
			this.UncertainData = new int[24];
			this.Multipliers = new List<string>();
		}

		public override TObject CreateCopy()
		{
			TPattern tp = new TPattern(this.ObjType)
			{
				ID = this.ID,
				Comment = this.Comment,
				PatternType = this.PatternType,
				Count = this.Count
			};
			AppHelpers.CopyStringArray(this.Data, tp.Data);
			// The list gets the same string references, but it is a separate list object.
			tp.Multipliers.AddRange(this.Multipliers);
			this.UncertainData.CopyTo(tp.UncertainData, 0);
			return tp;
		}

		public bool HasUncertainData()
		{
			if (this.UncertainData != null)
			{
				for (int i = 0; i < this.UncertainData.Length; i++)
				{
					if (this.UncertainData[i] > 0)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Type 1 uses the count of day names, type 0 the count of month names, and any other type
		/// uses 24.
		/// </summary>
		internal int GetPeriodCount()
		{
			int result;
			if (this.PatternType == 1)
			{
				result = FormPattern.GetDayNames().Length;
			}
			else if (this.PatternType == 0)
			{
				result = FormPattern.GetMonthNames().Length;
			}
			else
			{
				result = 24;
			}
			return result;
		}

		/// <summary>
		/// Checks only the Multipliers list, not Data. The negated test is also true when a parsed
		/// value is NaN.
		/// </summary>
		internal bool HasNegativeMultiplier()
		{
			for (int i = 0; i < this.Multipliers.Count; i++)
			{
				if (!(AppHelpers.ParseDoubleOrZero(this.Multipliers[i]) >= 0.0))
				{
					return true;
				}
			}
			return false;
		}

		public int PatternType;

		public string Comment;

		public int Count;

		public List<string> Multipliers;

		public int[] UncertainData;
	}
}
