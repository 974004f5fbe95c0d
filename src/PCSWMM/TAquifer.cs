/*
 * Holds one aquifer's properties as fourteen strings seeded from the form defaults, plus twelve
 * uncertainty flags. CreateCopy makes an independent duplicate, and HasUncertainData reports
 * whether any flag is positive.
 */
using System;

namespace PCSWMM
{
	[Serializable]
	public class TAquifer : TObject
	{
		public TAquifer()
		{
			this.ObjType = 28;
			this.ID = "";
			this.Data = new string[14];
			AppHelpers.CopyStringArray(FormAquifer.DefaultPropertyValues, this.Data);
			this.UncertainData = new int[12];
		}

		public override TObject CreateCopy()
		{
			TAquifer ta = new TAquifer
			{
				ID = this.ID
			};
			for (int i = 0; i < this.Data.Length; i++)
			{
				ta.Data[i] = this.Data[i];
			}
			this.UncertainData.CopyTo(ta.UncertainData, 0);
			return ta;
		}

		/// <summary>
		/// Returns false when the flag array is null or holds no positive value.
		/// </summary>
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

		public int[] UncertainData;
	}
}
