/*
 * Holds a pollutant's eleven property strings seeded from defaults and seven uncertainty flags. It
 * derives display units and their base part from slot 1.
 */
using System;

namespace PCSWMM
{
	[Serializable]
	public class TPollutant : TObject
	{
		public TPollutant()
		{
			this.ObjType = 26;
			this.Data = new string[11];
			this.ID = string.Empty;
			AppHelpers.CopyStringArray(FieldCatalog.PollutantDefaults, this.Data);
			this.UncertainData = new int[7];
		}

		public override TObject CreateCopy()
		{
			TPollutant tp = new TPollutant
			{
				ID = this.ID
			};
			AppHelpers.CopyStringArray(this.Data, tp.Data);
			this.UncertainData.CopyTo(tp.UncertainData, 0);
			return tp;
		}

		public bool HasUncertainty()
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
		/// Only MG/L and UG/L are rewritten in mixed case; any other text is returned as stored.
		/// </summary>
		internal string GetDisplayUnits()
		{
			string text = this.Data[1];
			if (text == "MG/L")
			{
				text = "mg/L";
			}
			else if (text == "UG/L")
			{
				text = "ug/L";
			}
			return text;
		}

		/// <summary>
		/// Returns the text before the first slash, so mg/L gives mg. Text with no slash, or with
		/// one at the start, is returned whole.
		/// </summary>
		internal string GetUnitBase()
		{
			string text = this.GetDisplayUnits();
			int num = text.IndexOf('/');
			if (num > 0)
			{
				text = text.Substring(0, num);
			}
			return text;
		}

		public int[] UncertainData;
	}
}
