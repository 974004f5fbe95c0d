/*
 * Holds one network share's host, name, local path, flags and comment. It decides whether the
 * share can be browsed as a folder. From the host or local path it builds a UNC string or a
 * DirectoryInfo. MatchesPrefix compares a path with the local path, ignoring case.
 */
using System;
using System.IO;

internal class NetworkShare
{
    // Fields
    private string host;
    private string shareName;
    private string localPath;
    private NativeMethods.ShareFlags flags;
    private string comment;

    // Methods
    internal NetworkShare(string host, string shareName, string localPath, NativeMethods.ShareFlags flags, string comment)
    {
        // Flags of exactly Special with the name IPC$ get Ipc added, so IsBrowsable rejects that
        // share.
        if (NativeMethods.ShareFlags.Special == flags && "IPC$" == shareName)
        {
            flags |= NativeMethods.ShareFlags.Ipc;
        }
        this.host = host;
        this.shareName = shareName;
        this.localPath = localPath;
        this.flags = flags;
        this.comment = comment;
    }

    internal string Host
    {
        get { return this.host; }
    }

    internal string ShareName
    {
        get { return this.shareName; }
    }

    internal string LocalPath
    {
        get { return this.localPath; }
    }

    internal NativeMethods.ShareFlags Flags
    {
        get { return this.flags; }
    }

    internal string Comment
    {
        get { return this.comment; }
    }

    /// <summary>
    /// Device, IPC and printer shares are rejected, and any non-special share is accepted. A
    /// special share is accepted only when its flags are exactly Special and it has a name.
    /// </summary>
    internal bool IsBrowsable()
    {
        if ((this.flags & NativeMethods.ShareFlags.Device) != 0)
        {
            return false;
        }
        if ((this.flags & NativeMethods.ShareFlags.Ipc) != 0)
        {
            return false;
        }
        if ((this.flags & NativeMethods.ShareFlags.Printer) != 0)
        {
            return false;
        }
        if ((this.flags & NativeMethods.ShareFlags.Special) == 0)
        {
            return true;
        }
        if (NativeMethods.ShareFlags.Special == this.flags && this.shareName != null && this.shareName.Length != 0)
        {
            return true;
        }
        return false;
    }

    internal System.IO.DirectoryInfo GetDirectory()
    {
        if (this.IsBrowsable())
        {
            if (this.host != null && this.host.Length != 0)
            {
                // When a host is set the UNC path wins; without one the local path is used, and
                // failing that a UNC path on this machine.
                return new System.IO.DirectoryInfo(this.ToString());
            }
            if (this.localPath != null && this.localPath.Length != 0)
            {
                return new System.IO.DirectoryInfo(this.localPath);
            }
            return new System.IO.DirectoryInfo(this.ToString());
        }
        return null;
    }

    public override string ToString()
    {
        if (this.host != null && this.host.Length != 0)
        {
            // Example: host srv and share docs give \\srv\docs.
            return string.Format("\\\\{0}\\{1}", this.host, this.shareName);
        }
        return string.Format("\\\\{0}\\{1}", System.Environment.MachineName, this.shareName);
    }

    internal bool MatchesPrefix(string path)
    {
        if (!this.IsBrowsable())
        {
            return false;
        }
        // A null or empty path matches every browsable share. Otherwise the path must start with
        // the local path, ignoring case; a share without a local path matches only the empty case.
        return path == null || path.Length == 0 || (this.localPath != null && path.ToLower().StartsWith(this.localPath.ToLower()));
    }
}
