/*
 * Holds an editable snapshot of one conduit shape. The constructor reads name, end nodes,
 * cross-section, roughness, diameter and both offsets from the shape's attribute fields, and
 * copies diameter and offsets into matching original fields. The internal setters for diameter and
 * offsets change only the working value and raise IsDirty only when the new value differs, so the
 * originals keep the loaded state for comparison, as PercentChangeText does for diameter. Slope,
 * length, description and the Modified flag are not read from the shape and get values only
 * through their setters.
 */
using System;
using TatukGIS.NDK;

internal class ConduitModel
{
	private string name;

	/// <summary>
	/// Diameter as loaded from Geom1; no method after the constructor changes it, so it stays the
	/// baseline for PercentChangeText.
	/// </summary>
	private double originalDiameter;

	private double diameter;

	private double length;

	private double slope;

	/// <summary>
	/// Raised by SetSlope and SetModified; kept apart from isDirty, which only the diameter and
	/// offset setters raise.
	/// </summary>
	private bool modified;

	private double originalInletOffset;

	private double inletOffset;

	private double originalOutletOffset;

	private double outletOffset;

	private string description;

	/// <summary>
	/// Only ever set to true in this class; nothing here clears it.
	/// </summary>
	private bool isDirty;

	private long uid;

	private string xSection;

	private string inletNode;

	private string outletNode;

	private double roughness;

	private TGIS_Shape shape;

	[System.Runtime.CompilerServices.SpecialName]
	public string Name()
	{
		return this.name;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreName(string value)
	{
		this.name = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public double OriginalDiameter2()
	{
		return this.originalDiameter;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreOriginalDiameter(double value)
	{
		this.originalDiameter = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public double Diameter2()
	{
		return this.diameter;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreDiameter(double value)
	{
		this.diameter = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public double Length2()
	{
		return this.length;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public void SetLength(double value)
	{
		this.length = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public double Slope2()
	{
		return this.slope;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreSlope(double value)
	{
		this.slope = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public bool Modified2()
	{
		return this.modified;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public void SetModified(bool value)
	{
		this.modified = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public double OriginalInletOffset2()
	{
		return this.originalInletOffset;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreOriginalInletOffset(double value)
	{
		this.originalInletOffset = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public double InletOffset2()
	{
		return this.inletOffset;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreInletOffset(double value)
	{
		this.inletOffset = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public double OriginalOutletOffset2()
	{
		return this.originalOutletOffset;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreOriginalOutletOffset(double value)
	{
		this.originalOutletOffset = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public double OutletOffset2()
	{
		return this.outletOffset;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreOutletOffset(double value)
	{
		this.outletOffset = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public string Description()
	{
		return this.description;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public void SetDescription(string value)
	{
		this.description = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsDirty2()
	{
		return this.isDirty;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreIsDirty(bool value)
	{
		this.isDirty = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal long Uid2()
	{
		return this.uid;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreUid(long value)
	{
		this.uid = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal string XSection()
	{
		return this.xSection;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreXSection(string value)
	{
		this.xSection = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal string InletNode()
	{
		return this.inletNode;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreInletNode(string value)
	{
		this.inletNode = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal string OutletNode()
	{
		return this.outletNode;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreOutletNode(string value)
	{
		this.outletNode = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal double Roughness2()
	{
		return this.roughness;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreRoughness(double value)
	{
		this.roughness = value;
	}

	public ConduitModel(TGIS_Shape shape)
	{
		this.shape = shape;
		// Uid comes from the shape object itself, not from an attribute field.
		this.StoreUid(shape.Uid);
		this.StoreName(ShapeExtensions.GetName(shape));
		this.StoreInletNode(AppHelpers.GetShapeFieldString(shape, "InletNode"));
		this.StoreOutletNode(AppHelpers.GetShapeFieldString(shape, "OutletNode"));
		this.StoreDiameter(AppHelpers.GetShapeFieldDouble(shape, "Geom1"));
		// Each original is captured right after its working value is read, so both start equal;
		// reversing the two calls would copy the default 0 instead.
		this.StoreOriginalDiameter(this.Diameter2());
		this.StoreInletOffset(AppHelpers.GetShapeFieldDouble(shape, "InOffset"));
		this.StoreOriginalInletOffset(this.InletOffset2());
		this.StoreOutletOffset(AppHelpers.GetShapeFieldDouble(shape, "OutOffset"));
		this.StoreOriginalOutletOffset(this.OutletOffset2());
		this.StoreXSection(AppHelpers.GetShapeFieldString(shape, "XSection"));
		// Roughness is read as text and converted with ParseDoubleOrZero, unlike the numeric
		// fields above, which use GetShapeFieldDouble.
		this.StoreRoughness(AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Roughness")));
	}

	/// <summary>
	/// Gives the diameter change as a percentage of the loaded diameter, rounded to 4 decimals and
	/// formatted with the current culture. Example: original 0.3 and current 0.31 give 0.01 * 100 /
	/// 0.3 = 3.3333.
	/// </summary>
	internal string PercentChangeText()
	{
		if (this.OriginalDiameter2() > 0.0)
		{
			return Math.Round((this.Diameter2() - this.OriginalDiameter2()) * 100.0 / this.OriginalDiameter2(), 4).ToString();
		}
		// An original diameter of zero or below yields "0" instead of being used as a divisor.
		return "0";
	}

	/// <summary>
	/// Uses exact comparison: writing the same value leaves IsDirty untouched, while a NaN argument
	/// never compares equal and so always marks the conduit dirty. The two offset setters below
	/// follow the same rule.
	/// </summary>
	internal void SetDiameter(double value)
	{
		if (value != this.Diameter2())
		{
			this.StoreDiameter(value);
			this.StoreIsDirty(true);
		}
	}

	internal void SetInletOffset(double value)
	{
		if (this.InletOffset2() != value)
		{
			this.StoreInletOffset(value);
			this.StoreIsDirty(true);
		}
	}

	internal void SetOutletOffset(double value)
	{
		if (this.OutletOffset2() != value)
		{
			this.StoreOutletOffset(value);
			this.StoreIsDirty(true);
		}
	}

	/// <summary>
	/// Unlike the setters above, this stores unconditionally and raises Modified rather than
	/// IsDirty, even when the slope is unchanged.
	/// </summary>
	internal void SetSlope(double value)
	{
		this.StoreSlope(value);
		this.SetModified(true);
	}
}
