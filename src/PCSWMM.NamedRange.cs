/// <summary>
/// Stores a titled numeric range with a note, keeping Minimum and Maximum exactly as given; the
/// constructor trims the title and cleans the note through StripParentheses, which turns null into
/// an empty string.
/// </summary>
internal class NamedRange
{
    internal string Title;

    internal string Note;

    internal double Minimum;

    internal double Maximum;

    internal NamedRange(string title, string note, double minimum, double maximum)
    {
        // The title must not be null, because Trim is called on it directly.
        Title = title.Trim();
        Note = StripParentheses(note);
        Minimum = minimum;
        Maximum = maximum;
    }

    internal static string StripParentheses(string text)
    {
        if (text == null)
        {
            return string.Empty;
        }

        text = text.Trim();
        try
        {
            // At most one bracket is removed from each end, after trimming, so " ((a)) " becomes
            // "(a)".
            if (text.StartsWith("("))
            {
                text = text.Substring(1);
            }

            if (text.EndsWith(")"))
            {
                text = text.Substring(0, text.Length - 1);
            }
        }
        catch
        {
        }

        return text;
    }
}
