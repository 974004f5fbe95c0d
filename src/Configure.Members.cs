/// <summary>
/// Other names under which the animation time bar is reached.
/// </summary>
public partial class Configure
{
    internal int method_0() => GetCurrentValue();

    internal int GetCurrentStep() => GetCurrentValue();

    internal int GetPosition() => GetCurrentValue();

    internal int GetFrameIndex() => GetCurrentValue();

    internal void SetPosition(int value) => SetCurrentValue(value);

    internal void SetFrameIndex(int value) => SetCurrentValue(value);

    /// <summary>The number of positions on the bar (its maximum index plus one).</summary>
    internal int FrameCount => GetMaximum() + 1;

    internal int StartIndex => RangeStart;

    internal int EndIndex => RangeEnd;

    internal int int_4 => RangeEnd;

    internal void method_4(MapControl control) => AttachMapControl(control);

    internal bool method_12() => CanDecrease();

    internal bool CanStepBack() => CanDecrease();

    internal bool method_13() => CanIncrease();

    internal bool CanStepForward() => CanIncrease();

    internal void Reset() => ResetToRangeStart();
}
