/// <summary>
/// Declares internal enumerations whose members are named only after their numeric values, so
/// callers can only tell members apart by number. Most run consecutively from zero. EdgeFlags and
/// PermissionFlags use powers of two, so their members can be combined bitwise. A variable of any
/// of these types defaults to Option0, because every enum here defines a zero member.
/// </summary>
internal enum ItemState2
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
    Option5 = 5,
    Option6 = 6,
    Option7 = 7,
}

internal enum DirectionKind
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
}

internal enum AnchorKind
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
}

internal enum StageKind
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
}

internal enum PipeLayoutKind
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
}

internal enum PhaseKind
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
}

/// <summary>
/// Members are listed out of numeric order, but each nonzero value is a single bit from 1 to 64.
/// There is no Flags attribute, so ToString on a combined value prints the number rather than
/// member names.
/// </summary>
internal enum EdgeFlags
{
    Option32 = 32,
    Option8 = 8,
    Option64 = 64,
    Option1 = 1,
    Option4 = 4,
    Option0 = 0,
    Option16 = 16,
    Option2 = 2,
}

internal enum LevelKind
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
}

internal enum ModeKind
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
}

internal enum VisibilityKind
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
}

internal enum KindOfItem
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
    Option5 = 5,
}

/// <summary>
/// Fifteen members with consecutive values from 0 to 14.
/// </summary>
internal enum CategoryKind
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
    Option5 = 5,
    Option6 = 6,
    Option7 = 7,
    Option8 = 8,
    Option9 = 9,
    Option10 = 10,
    Option11 = 11,
    Option12 = 12,
    Option13 = 13,
    Option14 = 14,
}

internal enum StepKind
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
    Option5 = 5,
    Option6 = 6,
}

internal enum QualityKind
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
}

internal enum ToggleKind
{
    Option0 = 0,
    Option1 = 1,
}

internal enum DensityKind
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
}

internal enum SwitchKind
{
    Option0 = 0,
    Option1 = 1,
}

internal enum PriorityKind
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
}

internal enum PolarityKind
{
    Option0 = 0,
    Option1 = 1,
}

internal enum ScopeKind
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
}

/// <summary>
/// Member names drift from their values after Option2: Option3 is 4 and Option4 is 8. Go by the
/// value, not the suffix.
/// </summary>
internal enum PermissionFlags
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 4,
    Option4 = 8,
}

internal enum RoleKind
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
}

internal enum StatusKind
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
    Option5 = 5,
    Option6 = 6,
}

internal enum ChoiceKind
{
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
}
