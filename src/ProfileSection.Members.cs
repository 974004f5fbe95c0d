/// <summary>
/// Other names under which the drawing positions of a profile point are read (the fields in
/// declaration order, and the node view's names).
/// </summary>
public partial class ProfileSection
{
	internal int int_0 => ItemIndex;

	internal int NodeIndex => ItemIndex;

	internal int int_1 => LinkIndex;

	internal float float_0 => OriginX;

	internal float X => OriginX;

	/// <summary>The top of the node as drawn.</summary>
	internal float float_1 => Width;

	internal float Top => Width;

	/// <summary>The bottom of the node as drawn.</summary>
	internal float float_2 => MaxValue;

	internal float Bottom => MaxValue;

	internal float float_8 => MinA;

	internal float float_9 => MinB;

	internal double double_2 => Slope;
}
