/*
 * Holds snowpack parameters: a 3×7 grid whose three rows start from the same US or SI defaults,
 * seven plowing values, a plowable fraction and 27 uncertainty flags.
 */
using System;

namespace PCSWMM
{
	[Serializable]
	public class TSnowpack : TObject
	{
		public TSnowpack()
		{
			// Uses US defaults only when a main form exists and imethod_0 returns a project whose
			// UnitSystem is usUS; otherwise SI.
			TProject tproject = AppContext.MainForm?.imethod_0();
			bool usUnits = tproject != null && tproject.UnitSystem == FieldCatalog.TUnitSystem.usUS;
			this.Initialize(usUnits);
		}

		public TSnowpack(bool usUnits)
		{
			this.Initialize(usUnits);
		}

		private void Initialize(bool usUnits)
		{
			this.ObjType = 31;
			string[] array;
			if (usUnits)
			{
				array = FieldCatalog.SnowSurfaceDefaultsUS;
			}
			else
			{
				array = FieldCatalog.SnowSurfaceDefaultsSI;
			}
			this.ID = "";
			this.Data = new string[3, 7];
			this.Plowing = new string[7];
			this.FracPlowable = "0.0";
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 7; j++)
				{
					this.Data[i, j] = array[j];
				}
			}
			Array.Copy(FieldCatalog.SnowRemovalDefaults, this.Plowing, this.Plowing.Length);
			// For SI units, only the first plowing value is replaced with 25.4.
			if (!usUnits)
			{
				this.Plowing[0] = "25.4";
			}
			this.UncertainData = new int[27];
		}

		public override TObject CreateCopy()
		{
			// Built with SI defaults, but every grid cell, plowing value and flag is then
			// overwritten, so the unit choice does not affect the copy.
			TSnowpack tsnowpack = new TSnowpack(false);
			tsnowpack.FracPlowable = this.FracPlowable;
			tsnowpack.ID = this.ID;
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 7; j++)
				{
					tsnowpack.Data[i, j] = this.Data[i, j];
				}
			}
			for (int i = 0; i < 7; i++)
			{
				tsnowpack.Plowing[i] = this.Plowing[i];
			}
			this.UncertainData.CopyTo(tsnowpack.UncertainData, 0);
			return tsnowpack;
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

		public string FracPlowable;

		/// <summary>
		/// The new keyword hides the inherited Data with this two-dimensional grid.
		/// </summary>
		public new string[,] Data;

		public string[] Plowing;

		public int[] UncertainData;
	}
}
