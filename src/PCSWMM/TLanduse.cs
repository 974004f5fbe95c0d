/*
 * Holds a land use's four property strings, its nonpoint sources, and uncertainty flags for both.
 * CreateCopy duplicates each source through its own CreateCopy, so the copy's list holds new
 * objects rather than shared ones.
 */
using System;
using System.Collections.Generic;

namespace PCSWMM
{
	[Serializable]
	public class TLanduse : TObject
	{
		public TLanduse()
		{
			this.ObjType = 27;
			this.Data = new string[4];
			this.ID = "";
			AppHelpers.CopyStringArray(FieldCatalog.LandUseDefaults, this.Data);
			this.NonpointSources = new List<TNonpointSource>();
			this.UncertainData = new int[3];
			this.UncertainNonData = new int[7];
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
		/// Same test as HasUncertainData, applied to the seven nonpoint flags.
		/// </summary>
		public bool HasUncertainNonData()
		{
			if (this.UncertainNonData != null)
			{
				for (int i = 0; i < this.UncertainNonData.Length; i++)
				{
					if (this.UncertainNonData[i] > 0)
					{
						return true;
					}
				}
			}
			return false;
		}

		public override TObject CreateCopy()
		{
			TLanduse tl = new TLanduse
			{
				ID = this.ID
			};
			for (int i = 0; i < this.Data.Length; i++)
			{
				tl.Data[i] = this.Data[i];
			}
			for (int i = 0; i < this.NonpointSources.Count; i++)
			{
				tl.NonpointSources.Add((TNonpointSource)this.NonpointSources[i].CreateCopy());
			}
			this.UncertainData.CopyTo(tl.UncertainData, 0);
			this.UncertainNonData.CopyTo(tl.UncertainNonData, 0);
			return tl;
		}

		/// <summary>
		/// Compares IDs ignoring case and surrounding spaces and returns the first match. Otherwise
		/// it appends a new source whose ID is the argument unchanged, so repeated calls with the
		/// same name give one entry.
		/// </summary>
		public TNonpointSource GetOrAddNonpointSource(string id)
		{
			for (int i = 0; i < this.NonpointSources.Count; i++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(this.NonpointSources[i].ID, id))
				{
					return this.NonpointSources[i];
				}
			}
			TNonpointSource tnonpointSource = new TNonpointSource
			{
				ID = id
			};
			this.NonpointSources.Add(tnonpointSource);
			return tnonpointSource;
		}

		public void ClearNonpointSources()
		{
			this.NonpointSources.Clear();
		}

		public List<TNonpointSource> NonpointSources;

		public int[] UncertainData;

		public int[] UncertainNonData;
	}
}
