using System;

/// <summary>
/// Catalog of the model's object kinds and their fields.
/// </summary>
public static partial class FieldCatalog
{
	/// <summary>
	/// How the property grid edits a field. Headings are the default (0); 3 and 4 are the combo
	/// editors. esEAResult marks the result columns of an event analysis.
	/// </summary>
	public enum TEditStyle
	{
		esHeading,
		esReadOnly,
		esEdit,
		esComboList,
		esComboEdit,
		esButton,
		esEAResult
	}

	/// <summary>
	/// Unit system of a project; its value indexes the unit suffixes of a field (US first).
	/// </summary>
	public enum TUnitSystem
	{
		usUS,
		SI,
		US = usUS,
		usSI = SI
	}

	/// <summary>
	/// Units of the map coordinates, in the order of the MAP section's UNITS keyword (FEET, METERS,
	/// DEGREES, NONE). Callers use several names for each value.
	/// </summary>
	public enum MapUnitKind
	{
		const_0,
		const_1,
		const_2,
		const_3,
		Feet = const_0,
		Foot = const_0,
		Meters = const_1,
		Meter = const_1,
		Degrees = const_2,
		DegreeDecimal = const_2,
		Centimeters = const_2,
		None = const_3,
		Undefined = const_3,
		Unknown = const_3,
		Millimeters = const_3
	}
}
