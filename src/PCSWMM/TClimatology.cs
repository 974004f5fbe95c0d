/*
 * Holds climate settings for temperature, evaporation, wind, snowmelt, areal depletion and monthly
 * adjustments, mostly as text. The constructor allocates every array before ResetDefaults fills
 * it. CopyFrom copies another instance into these existing arrays element by element, so neither
 * object shares an array with the other. The Get/Set name methods convert between the integer
 * codes and keyword lists held by FormClimatology and FieldCatalog.
 */
using System;

namespace PCSWMM
{
	[Serializable]
	public class TClimatology
	{
		public TClimatology()
		{
			this.EvapData = new string[12];
			this.PanData = new string[12];
			this.WindSpeed = new string[12];
			this.SnowMelt = new string[6];
			this.ADCurve = new string[2, 10];
			this.TempAdjust = new string[12];
			this.EvapAdjust = new string[12];
			this.RainAdjust = new string[12];
			this.CondAdjust = new string[12];
			// ResetDefaults writes into the arrays by index, so they must be allocated before this
			// call.
			this.ResetDefaults();
		}

		/// <summary>
		/// A null source leaves this object unchanged. Loop bounds come from this object's array
		/// sizes, so the source must have arrays at least as long.
		/// </summary>
		public void CopyFrom(TClimatology source)
		{
			if (source == null)
			{
				return;
			}
			this.TempDataSource = source.TempDataSource;
			this.TempTseries = source.TempTseries;
			this.TempFile = source.TempFile;
			this.TempStartDate = source.TempStartDate;
			this.TempUnitsType = source.TempUnitsType;
			this.EvapType = source.EvapType;
			this.EvapTseries = source.EvapTseries;
			for (int i = 0; i < this.EvapData.Length; i++)
			{
				this.EvapData[i] = source.EvapData[i];
			}
			for (int i = 0; i < this.PanData.Length; i++)
			{
				this.PanData[i] = source.PanData[i];
			}
			this.RecoveryPat = source.RecoveryPat;
			this.EvapDryOnly = source.EvapDryOnly;
			this.WindType = source.WindType;
			for (int i = 0; i < this.WindSpeed.Length; i++)
			{
				this.WindSpeed[i] = source.WindSpeed[i];
			}
			for (int i = 0; i < this.SnowMelt.Length; i++)
			{
				this.SnowMelt[i] = source.SnowMelt[i];
			}
			// ADCurve has two rows of ten points, and the loop copies both rows per column.
			for (int i = 0; i < 10; i++)
			{
				this.ADCurve[0, i] = source.ADCurve[0, i];
				this.ADCurve[1, i] = source.ADCurve[1, i];
			}
			for (int i = 0; i < 12; i++)
			{
				this.TempAdjust[i] = source.TempAdjust[i];
				this.EvapAdjust[i] = source.EvapAdjust[i];
				this.RainAdjust[i] = source.RainAdjust[i];
				this.CondAdjust[i] = source.CondAdjust[i];
			}
		}

		public void ResetDefaults()
		{
			this.TempDataSource = 0;
			this.TempTseries = "";
			this.TempFile = "";
			this.TempStartDate = "";
			this.EvapType = 0;
			this.EvapTseries = "";
			this.TempUnitsType = 0;
			// This loop uses EvapData's length of 12 for all six monthly arrays, which works only
			// because they all have that size.
			for (int i = 0; i < this.EvapData.Length; i++)
			{
				this.EvapData[i] = "0.0";
				this.PanData[i] = "1.0";
				this.TempAdjust[i] = string.Empty;
				this.EvapAdjust[i] = string.Empty;
				this.RainAdjust[i] = string.Empty;
				this.CondAdjust[i] = string.Empty;
			}
			this.RecoveryPat = "";
			this.EvapDryOnly = false;
			this.WindType = 1;
			for (int i = 0; i < this.WindSpeed.Length; i++)
			{
				this.WindSpeed[i] = "0.0";
			}
			for (int i = 0; i < this.SnowMelt.Length; i++)
			{
				this.SnowMelt[i] = ModelConstants.SnowMeltDefaults[i];
			}
			// Both rows start from the same defaults.
			for (int i = 0; i < 10; i++)
			{
				this.ADCurve[0, i] = ModelConstants.ADCurveDefaults[i];
				this.ADCurve[1, i] = ModelConstants.ADCurveDefaults[i];
			}
		}

		/// <summary>
		/// Code 2 maps to the third name and code 1 to the second; 0 and any other code fall back
		/// to the first.
		/// </summary>
		internal string GetTempDataSourceName()
		{
			string text = FormClimatology.TemperatureSources[0];
			int tempDataSource = this.TempDataSource;
			if (tempDataSource != 2)
			{
				if (tempDataSource == 1)
				{
					text = FormClimatology.TemperatureSources[1];
				}
			}
			else
			{
				text = FormClimatology.TemperatureSources[2];
			}
			return text;
		}

		internal void SetTempDataSourceFromName(string name)
		{
			// Only a positive result is stored. Anything else resets the source to 0, so a name
			// matching the first entry also gives 0.
			int num = AppHelpers.FindPrefixIndex(name, FormClimatology.TemperatureSources, 4);
			if (num > 0)
			{
				this.TempDataSource = num;
				return;
			}
			this.TempDataSource = 0;
		}

		/// <summary>
		/// Follows the same rule as the source lookup: a non-positive result becomes units type 0.
		/// </summary>
		internal void SetTempUnitsFromName(string name)
		{
			int num = AppHelpers.FindPrefixIndex(name, FieldCatalog.TemperatureUnitKeywords, 4);
			if (num > 0)
			{
				this.TempUnitsType = num;
				return;
			}
			this.TempUnitsType = 0;
		}

		/// <summary>
		/// Codes 0–3 and 5 return the keyword at the same index. Code 4 and any other code return
		/// an empty string.
		/// </summary>
		internal string GetEvapTypeName()
		{
			string result = string.Empty;
			switch (this.EvapType)
			{
			case 0:
				result = FieldCatalog.EvaporationKeywords[0];
				break;
			case 1:
				result = FieldCatalog.EvaporationKeywords[1];
				break;
			case 2:
				result = FieldCatalog.EvaporationKeywords[2];
				break;
			case 3:
				result = FieldCatalog.EvaporationKeywords[3];
				break;
			case 5:
				result = FieldCatalog.EvaporationKeywords[5];
				break;
			}
			return result;
		}

		/// <summary>
		/// A result of 4 or 6 is ignored and EvapType keeps its old value. Any other value the
		/// lookup returns is stored unchanged.
		/// </summary>
		internal void SetEvapTypeFromName(string name)
		{
			int evapType = AppHelpers.FindPrefixIndex(name, FieldCatalog.EvaporationKeywords, 4);
			if (evapType != 4 && evapType != 6)
			{
				this.EvapType = evapType;
				return;
			}
		}

		public int TempDataSource;

		public string TempTseries;

		public string TempFile;

		public string TempStartDate;

		public int TempUnitsType;

		public int EvapType;

		public string EvapTseries;

		public string[] EvapData;

		public string[] PanData;

		public string RecoveryPat;

		public bool EvapDryOnly;

		public int WindType;

		public string[] WindSpeed;

		public string[] SnowMelt;

		public string[,] ADCurve;

		public string[] TempAdjust;

		public string[] EvapAdjust;

		public string[] RainAdjust;

		public string[] CondAdjust;
	}
}
