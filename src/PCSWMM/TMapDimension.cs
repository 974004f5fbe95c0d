/*
 * Holds the map extent, per-degree scales, length and area conversion factors, display digits and
 * the unit kind. The unit kind is public to read but set only through SetUnits or its wrapper
 * SetMapUnits.
 */
using System;

namespace PCSWMM
{
	[Serializable]
	public class TMapDimension
	{
		public FieldCatalog.MapUnitKind Units
		{
			get
			{
				return this.units;
			}
		}

		public TMapDimension()
		{
			this.LowerLeft = new Vertex(0.0, 0.0);
			this.UpperRight = new Vertex(10000.0, 10000.0);
			// The same per-degree value is used for both axes by default.
			this.XperDeg = 111195.0;
			this.YperDeg = 111195.0;
			this.LengthUCF = 1.0;
			this.AreaUCF = 2.29568E-05;
			this.Digits = 3;
			this.units = FieldCatalog.MapUnitKind.const_3;
			// The extent has default values, yet HasDimension starts false.
			this.HasDimension = false;
		}

		internal void SetUnits(FieldCatalog.MapUnitKind value)
		{
			this.units = value;
		}

		/// <summary>Sets the map units, see SetUnits.</summary>
		internal void SetMapUnits(FieldCatalog.MapUnitKind value)
		{
			this.SetUnits(value);
		}

		private FieldCatalog.MapUnitKind units;

		public Vertex LowerLeft;

		public Vertex UpperRight;

		public double XperDeg;

		public double YperDeg;

		public double LengthUCF;

		public double AreaUCF;

		public int Digits;

		public bool HasDimension;
	}
}
