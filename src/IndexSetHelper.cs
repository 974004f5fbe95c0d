using System.Collections.Generic;
using PCSWMM;

/// <summary>
/// The numeric property indexes of each object type, at the index of the object's Data (see the
/// FieldCatalog field lists). The order of each set is the order of the object's uncertainty slots
/// (UncertainData), so position i of a set is slot i.
/// </summary>
internal static class IndexSetHelper
{
	/// <summary>Subcatchment: area, width, slope, imperviousness, roughness, depression storage, zero-imperv., percent routed, curb length.</summary>
	internal static readonly int[] int_2 = new int[11] { 7, 8, 9, 10, 11, 12, 13, 14, 15, 17, 18 };

	/// <summary>All nine infiltration parameters, subcatchment fields 25 to 33 (InfilData 0 to 8).</summary>
	internal static readonly int[] int_6 = new int[9] { 25, 26, 27, 28, 29, 30, 31, 32, 33 };

	/// <summary>Junction: invert, max. depth, initial depth, surcharge depth, ponded area.</summary>
	internal static readonly int[] int_8 = new int[5] { 7, 8, 9, 10, 11 };

	/// <summary>Outfall: invert and fixed stage.</summary>
	internal static readonly int[] int_10 = new int[2] { 7, 11 };

	/// <summary>Divider: the junction values, cutoff flow, min. flow, weir depth and coefficient.</summary>
	internal static readonly int[] int_12 = new int[9] { 7, 8, 9, 10, 11, 14, 16, 17, 18 };

	/// <summary>Storage: the junction values, evaporation, seepage, functional curve and shape dimensions.</summary>
	internal static readonly int[] int_14 = new int[14] { 7, 8, 9, 10, 11, 12, 13, 15, 16, 17, 19, 20, 21, 22 };

	/// <summary>Node inflows (FieldCatalog.smethod_32): baseline flow, scale factor, average dry weather flow, sewershed area. Their slots follow a node's own ones.</summary>
	internal static readonly int[] int_16 = new int[4] { 0, 3, 4, 10 };

	/// <summary>Conduit: length to seepage, the four geometry values and barrels.</summary>
	internal static readonly int[] int_17 = new int[15] { 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 17, 18, 19, 20, 21 };

	/// <summary>Pump: startup and shutoff depth.</summary>
	internal static readonly int[] int_19 = new int[2] { 7, 8 };

	/// <summary>Orifice: height, width, inlet offset, discharge coefficient, open/close time.</summary>
	internal static readonly int[] int_21 = new int[5] { 7, 8, 9, 10, 12 };

	/// <summary>Weir: height, length, side slope, inlet offset, discharge coeff., end contractions, end coeff.</summary>
	internal static readonly int[] int_23 = new int[7] { 6, 7, 8, 9, 10, 12, 13 };

	/// <summary>Outlet: inlet offset, functional coefficient and exponent.</summary>
	internal static readonly int[] int_25 = new int[3] { 5, 8, 9 };

	/// <summary>
	/// The subcatchment fields of an infiltration model, by its index in
	/// FieldCatalog.INFILTRATION_METHODS (Horton, Green-Ampt, curve number, modified Horton,
	/// modified Green-Ampt); an unknown index gives all of them.
	/// </summary>
	internal static int[] smethod_0(int model)
	{
		switch (model)
		{
			case 0:
			case 3:
				return new int[5] { 25, 26, 27, 28, 29 };
			case 1:
			case 4:
				return new int[3] { 30, 31, 32 };
			case 2:
				return new int[3] { 33, 31, 28 };
			default:
				return int_6;
		}
	}

	/// <summary>
	/// The attribute names that objects of the list carry a user uncertainty for, each once, in
	/// the order first met.
	/// </summary>
	internal static List<string> smethod_1(TBaseProject project, int listIndex)
	{
		List<string> names = new List<string>();
		HashSet<string> seen = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
		foreach (TObject value in project.Lists[listIndex].Values)
		{
			TEntity entity = value as TEntity;
			if (entity == null || entity.UserUncertainty == null)
			{
				continue;
			}
			foreach (KeyValuePair<string, int> item in entity.UserUncertainty)
			{
				if (item.Value > 0 && seen.Add(item.Key))
				{
					names.Add(item.Key);
				}
			}
		}
		return names;
	}
}
