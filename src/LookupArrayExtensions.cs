/*
 * Linear searches over LookupItem arrays that compare with AppHelpers.EqualsIgnoreCaseTrimmed and
 * stop at the first hit, so among duplicates the earliest item wins. IndexOfLookup and
 * FindLookupText match on Name, FindLookup on Code.
 */
using System.IO.Compression;

internal static class LookupArrayExtensions
{
    /// <summary>
    /// A null array or name gives -1 instead of throwing.
    /// </summary>
    internal static int IndexOfLookup(this LookupItem[] items, string name)
    {
        int result = -1;
        if (items != null && name != null)
        {
            for (int i = 0; i < items.Length; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(name, items[i].Name))
                {
                    result = i;
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Unlike IndexOfLookup, expects a non-null array; no match gives null.
    /// </summary>
    internal static LookupItem FindLookup(this LookupItem[] items, string code)
    {
        for (int i = 0; i < items.Length; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(code, items[i].Code))
            {
                return items[i];
            }
        }
        return null;
    }

    internal static string FindLookupText(this LookupItem[] items, string name)
    {
        string result = null;
        for (int i = 0; i < items.Length; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(name, items[i].Name))
            {
                result = items[i].Description;
                break;
            }
        }
        return result;
    }
}
