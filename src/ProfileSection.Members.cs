/// <summary>
/// Other names under which the drawing positions of a profile point are read (the fields in
/// declaration order, and the node view's names).
/// </summary>
public partial class ProfileSection
{
	internal int NodeIndex => ItemIndex;

	internal float X => OriginX;

	internal float Top => Width;

	internal float Bottom => MaxValue;
}
