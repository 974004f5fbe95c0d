/*
 * Maps alternate names onto the conduit link's fields and methods, so code using either name sees
 * the same value. Several backing members carry two or three names, and writing through any of
 * them changes what the others return. A few members add small tests of their own: whether the
 * link has a map shape, whether it stands for a model link, and whether it has overbanks.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Profile;
using TatukGIS.NDK;

/// <summary>
/// Other names under which the conduit link's parts are reached.
/// </summary>
public partial class ConduitLink
{
	/// <summary>
	/// The numbered names forward one to one to the geometry and label fields, with no conversion
	/// of units.
	/// </summary>
	internal bool bool_0 { get { return Is2D; } set { Is2D = value; } }
	internal bool bool_3 { get { return IsRectangular; } set { IsRectangular = value; } }
	internal double double_0 { get { return Slope; } set { Slope = value; } }
	internal float float_0 { get { return Length; } set { Length = value; } }
	internal float float_1 { get { return Depth; } set { Depth = value; } }
	internal float float_2 { get { return InletOffset; } set { InletOffset = value; } }
	internal float float_3 { get { return OutletOffset; } set { OutletOffset = value; } }
	internal float float_4 { get { return InletElevation; } set { InletElevation = value; } }
	internal float float_5 { get { return OutletElevation; } set { OutletElevation = value; } }
	internal string string_0 { get { return Caption; } set { Caption = value; } }

	/// <summary>
	/// InletNode is reached as string_4 and FromNode, OutletNode as string_5 and ToNode, and
	/// Caption as string_0 and Name.
	/// </summary>
	internal string string_4 { get { return InletNode; } set { InletNode = value; } }
	internal string string_5 { get { return OutletNode; } set { OutletNode = value; } }
	internal string FromNode { get { return InletNode; } set { InletNode = value; } }
	internal string ToNode { get { return OutletNode; } set { OutletNode = value; } }
	internal string Name { get { return Caption; } set { Caption = value; } }
	internal long long_0 { get { return ShapeId; } set { ShapeId = value; } }
	/// <summary>
	/// InOffset, OutOffset and Height are further names for InletOffset, OutletOffset and Depth.
	/// </summary>
	internal float InOffset { get { return InletOffset; } set { InletOffset = value; } }
	internal float OutOffset { get { return OutletOffset; } set { OutletOffset = value; } }
	internal float Height { get { return Depth; } set { Depth = value; } }
	internal bool bool_6 { get { return IsCustomXsection; } set { IsCustomXsection = value; } }
	internal float float_10 { get { return Geom2; } set { Geom2 = value; } }

	/// <summary>
	/// Priority is shared by int_0 and ShapeType, and IsPlaceholder tests it as well. Likewise,
	/// IsCustomXsection is shared by bool_6 and IsFilled, and Geom2 by float_10 and FilledDepth.
	/// </summary>
	internal int int_0 { get { return Priority; } set { Priority = value; } }
	internal int int_1 { get { return Index; } set { Index = value; } }
	internal int ShapeType { get { return Priority; } set { Priority = value; } }
	internal bool IsFilled { get { return IsCustomXsection; } set { IsCustomXsection = value; } }
	internal float FilledDepth { get { return Geom2; } set { Geom2 = value; } }
	/// <summary>
	/// class156_0 and StartExtent return GroundProfile, and class156_1 and EndExtent return
	/// SampledProfile; the Extent names are read-only.
	/// </summary>
	internal LineSeries class156_0 { get { return GroundProfile; } set { GroundProfile = value; } }
	internal LineSeries class156_1 { get { return SampledProfile; } set { SampledProfile = value; } }
	internal bool vmethod_0() { return IsLabelHidden(); }
	internal bool method_7() { return IsIrregularOrStreet(); }
	internal float method_27() { return GetGeometryDepth(); }
	internal float method_28(string fieldName) { return ReadFieldValue(fieldName); }

	// The link's two result series: flow first, then velocity (read as the link's head series).
	internal float[] Flows { get { return FirstValues; } set { FirstValues = value; } }
	internal bool HasFlowResults { get { return HasFirstValues; } set { HasFirstValues = value; } }
	internal float[] Velocities { get { return SecondValues; } set { SecondValues = value; } }
	/// <summary>
	/// Velocities and Heads point to the same array, so assigning either one replaces both;
	/// HasHeadResults belongs to this same series.
	/// </summary>
	internal float[] Heads { get { return SecondValues; } set { SecondValues = value; } }
	internal bool HasHeadResults { get { return HasSecondValues; } set { HasSecondValues = value; } }
	internal void ClearResults() { ClearValues(); }
	internal float GetDiameter() { return GetDiameterInInputUnits(); }
	internal bool ContainsX(double x) { return IsNearLabel(x); }
	internal LineSeries StartExtent { get { return GroundProfile; } }
	internal LineSeries EndExtent { get { return SampledProfile; } }
	/// <summary>
	/// Forwards the shape, pixel layer and flag unchanged to LoadGroundProfile.
	/// </summary>
	internal void ApplyShape(TGIS_Shape shape, TGIS_LayerPixel pixelLayer, bool useDemProfile) { LoadGroundProfile(shape, pixelLayer, useDemProfile); }
	internal string string_1 { get { return FontName; } set { FontName = value; } }
	// A link with ShapeId -1 (as ShapeArcReader makes) is tied to no map shape and has no results.
	internal bool IsVirtual() { return ShapeId < 0; }
	// Priority -1 marks a link that stands for no model link.
	internal bool IsPlaceholder() { return Priority < 0; }
	/// <summary>
	/// Performs the same test as method_7.
	/// </summary>
	internal bool IsOpenChannel() { return IsIrregularOrStreet(); }
	/// <summary>
	/// True when either overbank height is positive; zero or negative heights on both sides count
	/// as no overbanks.
	/// </summary>
	internal bool HasOverbanks() { return LeftOverbankHeight > 0f || RightOverbankHeight > 0f; }
}
