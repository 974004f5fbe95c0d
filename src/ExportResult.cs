/*
 * Parses a carriage-return separated listing into FileEntry items, one per non-empty line, each
 * tagged with its source directory. It also offers filtered copies of the list, a name lookup and
 * a parent-path helper for slash-separated paths.
 */
using System;
using System.Collections.Generic;

public class ExportResult : List<FileEntry>
{
    private const char PathSeparator = '/';

    public ExportResult()
    {
    }

    public ExportResult(string listing, string directory)
    {
        // Line feeds are dropped and the text is split on carriage returns, so "a\r\nb\r\n"
        // becomes "a", "b" and a trailing empty piece that the check below skips.
        string[] array = listing.Replace("\n", "").Split(Convert.ToChar('\r'));
        foreach (string text in array)
        {
            if (text != "")
            {
                Add(new FileEntry(text, directory));
            }
        }
    }

    public ExportResult SelectFiles(string name)
    {
        return FilterByKind(FileEntry.ItemKind.const_0, name);
    }

    public ExportResult SelectDirectories()
    {
        return FilterByKind(FileEntry.ItemKind.const_1, "");
    }

    /// <summary>
    /// Builds a new list of the entries whose method_3 equals kind. An empty name keeps every such
    /// entry; otherwise method_8 must equal name exactly.
    /// </summary>
    private ExportResult FilterByKind(FileEntry.ItemKind kind, string name)
    {
        ExportResult result = new ExportResult();
        foreach (FileEntry item in this)
        {
            if (item.method_3() == kind)
            {
                if (name == "")
                {
                    result.Add(item);
                }
                else if (name == item.method_8())
                {
                    result.Add(item);
                }
            }
        }
        return result;
    }

    public bool ContainsName(string name)
    {
        using (List<FileEntry>.Enumerator enumerator = GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                if (enumerator.Current.method_1() == name)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public static string GetParentPath(string path)
    {
        // Trailing slashes are trimmed first, so "/a/b/" gives "/a". For "/a", or a path with no
        // slash, there is no slash past index 0, so the method throws.
        string text = path.TrimEnd('/');
        int num = text.LastIndexOf('/');
        if (num <= 0)
        {
            throw new ApplicationException("No parent for root");
        }
        return text.Substring(0, num);
    }
}
