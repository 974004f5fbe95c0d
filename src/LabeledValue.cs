/// <summary>
/// Pairs a display string with an integer, and ToString returns only the string.
/// </summary>
internal class LabeledValue
{
    internal string Text;

    internal int Value;

    internal LabeledValue(string text, int value)
    {
        this.Text = text;
        this.Value = value;
    }

    public override string ToString()
    {
        return this.Text;
    }
}
