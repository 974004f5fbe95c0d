/*
 * Holds a keyed record with value, rank, limit and visibility kind, and fills dictionaries with
 * them keyed by the lower-cased, trimmed key, keeping the first entry per key.
 */
using System;
using System.Collections.Generic;

internal class ConfigEntry
{
    internal string Key;
    internal string Value;
    internal int Rank;
    internal int Limit;
    internal VisibilityKind Kind;
    internal ConfigEntry(string key, VisibilityKind kind, string value, int rank, int limit)
    {
        Key = key;
        Kind = kind;
        Value = value;
        Rank = rank;
        Limit = limit;
    }

    internal static void AddEntry(Dictionary<string, ConfigEntry> entries, string key, VisibilityKind kind, string value, int rank, int limit)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }
        key = key.ToLower().Trim();
        // Duplicates are ignored rather than replaced, so " Foo" after "foo" leaves the original
        // entry.
        if (entries.ContainsKey(key))
        {
            return;
        }
        ConfigEntry entry = new ConfigEntry(key, kind, value, rank, limit);
        entries.Add(key, entry);
    }

    internal static void AddDefaultEntry(Dictionary<string, ConfigEntry> entries, string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }
        key = key.ToLower().Trim();
        if (entries.ContainsKey(key))
        {
            return;
        }
        // The default uses the normalized key as its value, with kind Option2, rank 1 and limit 7.
        ConfigEntry entry = new ConfigEntry(key, VisibilityKind.Option2, key, 1, 7);
        entries.Add(key, entry);
    }

    public override string ToString()
    {
        string result;
        // Option0 shows key, value and rank; Option1 shows key and value; any other kind shows
        // only the key.
        switch (Kind)
        {
            case VisibilityKind.Option0:
                result = Key + " - " + Value + " - " + Rank;
                break;
            case VisibilityKind.Option1:
                result = Key + " - " + Value;
                break;
            default:
                result = Key;
                break;
        }

        return result;
    }
}
