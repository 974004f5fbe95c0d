/*
 * Holds a hydrograph's parameter and initial-abstraction grids (13×3×3 strings), a per-slot data
 * flag, a rain gage name and 18 uncertainty flags. MarkChanged sets HasChanged. RefreshHasData
 * recomputes the flags from Params and clears HasChanged. CreateCopy copies every cell, so the
 * duplicate shares no arrays with the original.
 */
using System;

namespace PCSWMM
{
	[Serializable]
	public class THydrograph : TObject
	{
		public THydrograph()
		{
			this.ObjType = 25;
			this.ID = "";
			this.Params = new string[13, 3, 3];
			this.InitAbs = new string[13, 3, 3];
			this.HasData = new bool[13];
			this.Raingage = "";
			this.UncertainData = new int[18];
		}

		internal void MarkChanged()
		{
			this.HasChanged = true;
		}

		public override TObject CreateCopy()
		{
			THydrograph thydrograph = new THydrograph
			{
				ID = this.ID,
				Raingage = this.Raingage
			};
			// The outer index runs over all 13 slots and copies both grids and the flag for each
			// slot.
			for (int i = 0; i < 13; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					for (int k = 0; k < 3; k++)
					{
						thydrograph.Params[i, j, k] = this.Params[i, j, k];
					}
				}
				for (int j = 0; j < 3; j++)
				{
					for (int k = 0; k < 3; k++)
					{
						thydrograph.InitAbs[i, j, k] = this.InitAbs[i, j, k];
					}
				}
				thydrograph.HasData[i] = this.HasData[i];
			}
			this.UncertainData.CopyTo(thydrograph.UncertainData, 0);
			return thydrograph;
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
		/// A slot is flagged when any of its nine Params cells holds non-blank text; InitAbs is not
		/// checked. The break stops the scan once a row sets the flag.
		/// </summary>
		internal void RefreshHasData()
		{
			for (int i = 0; i < 13; i++)
			{
				this.HasData[i] = false;
				for (int j = 0; j < 3; j++)
				{
					for (int k = 0; k < 3; k++)
					{
						if (this.Params[i, j, k] != null && this.Params[i, j, k].Trim().Length > 0)
						{
							this.HasData[i] = true;
						}
					}
					if (this.HasData[i])
					{
						break;
					}
				}
			}
			// HasChanged is cleared only here and set only by MarkChanged.
			this.HasChanged = false;
		}

		public bool HasChanged { get; private set; }

		public string Raingage;

		public string[,,] Params;

		public string[,,] InitAbs;

		public bool[] HasData;

		public int[] UncertainData;
	}
}
