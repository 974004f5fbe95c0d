/// <summary>
/// Other names under which the animation time bar is reached.
/// </summary>
public partial class Configure
{
    internal int GetCurrentStep() => GetCurrentValue();

    internal int GetPosition() => GetCurrentValue();

    internal int GetFrameIndex() => GetCurrentValue();

    internal void SetPosition(int value) => SetCurrentValue(value);

    internal void SetFrameIndex(int value) => SetCurrentValue(value);

    /// <summary>The number of positions on the bar (its maximum index plus one).</summary>
    internal int FrameCount => GetMaximum() + 1;

    internal int StartIndex => RangeStart;

    internal int EndIndex => RangeEnd;

    internal bool CanStepBack() => CanDecrease();

    internal bool CanStepForward() => CanIncrease();

    internal void Reset() => ResetToRangeStart();
}
