/*
 * Holds one saved favorite (a name, a description and display settings) and keeps its Tags list
 * derived from the description. Setting the description through SetDescription re-parses the tags,
 * so Tags only stays in step when the description is changed that way. IsSameAs compares two
 * entries on their description and settings, but not on Name or Tags.
 */
using System.Collections.Generic;
using System.Drawing;

internal class FavoriteEntry
{

    public string Name;
    public System.Drawing.Color Color;
    public int Padding;
    public int Rank;
    public int Weight;
    public bool IsVisible;
    public bool IsEditable;
    public bool IsLocked;
    public List<string> Tags;


    /// <summary>
    /// Backing store for the description; GetDescription, SetDescription, ParseTags, ToString and
    /// IsSameAs all read it.
    /// </summary>
    private string Sample;
    public string GetDescription() { return Sample; }
    /// <summary>
    /// Stores the text and then rebuilds Tags from it, so a caller never needs a separate parse
    /// step.
    /// </summary>
    public void SetDescription(string value)
    {
        Sample = value;
        ParseTags();
    }


    /// <summary>
    /// Padding defaults to 8 and Tags starts empty; every other field keeps its type default until
    /// the caller sets it.
    /// </summary>
    internal FavoriteEntry(string name)
    {
        Name = name;

        Padding = 8;
        Tags = new List<string>();
    }

    /// <summary>
    /// Collects every piece of text between "&lt;:" and the next "&gt;" into Tags, clearing old
    /// tags first; an empty or null description leaves Tags empty.
    /// </summary>
    private void ParseTags()
    {
        // Tagged search

        Tags.Clear();

        string search = Sample;
        if (search != null && !string.IsNullOrEmpty(search))
        {
            string key = "<:";
            int index = search.IndexOf(key);
            while (index >= 0)
            {
                // Skips past the two characters of "<:" so the search continues after the marker.
                // For "a<:x>b<:y>" this yields "x", then "y".
                search = search.Substring(index + 2);

                index = search.IndexOf('>');
                // A ">" right after "<:" gives index 0, so an empty tag is not added.
                if (index > 0)
                {
                    string tag = search.Substring(0, index);

                    Tags.Add(tag);
                }

                index = search.IndexOf(key, index + 1);
            }
        }
    }

    public override string ToString()
    {
        // Name on the first line and the description on the second, joined by CRLF.
        return Name +
            "\r\n" +
            Sample;
    }

    internal bool IsSameAs(FavoriteEntry lf2)
    {
        if (lf2 == null)
        {
            return false;
        }

        if (Sample != lf2.Sample) return false;
        if (!AppHelpers.SameArgbColor(Color, lf2.Color)) return false;

        if (Padding != lf2.Padding) return false;
        if (Rank != lf2.Rank) return false;
        if (Weight != lf2.Weight) return false;

        if (IsVisible != lf2.IsVisible) return false;
        if (IsEditable != lf2.IsEditable) return false;
        if (IsLocked != lf2.IsLocked) return false;

        return true;
    }
}
