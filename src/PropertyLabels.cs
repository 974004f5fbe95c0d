/// <summary>
/// Holds a property's label, title and hint; the constructor takes hint before title, so
/// CloneSwapped exchanges them.
/// </summary>
public class PropertyLabels
{
    public string Label;

    public string Title;

    public string Hint;

    public PropertyLabels(string label, string hint, string title)
    {
        this.Label = label;
        this.Title = title;
        this.Hint = hint;
    }

    public PropertyLabels CloneSwapped()
    {
        return new PropertyLabels(this.Label, this.Title, this.Hint);
    }
}
