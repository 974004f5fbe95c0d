/*
 * Offers several names for reading and setting a remembered folder by index; all getters forward
 * to GetPath and all setters to SetPath, with index and path unchanged.
 */
using System.Collections.Generic;

/// <summary>
/// Other names under which callers reach the remembered folders.
/// </summary>
public partial class LocationPaths
{
    public string GetFolder(int index) => GetPath(index);

    public string Get(int index) => GetPath(index);

    public string GetLastFolder(int index) => GetPath(index);

    public string GetFolderPath(int index) => GetPath(index);

    public void SetFolder(int index, string path) => SetPath(index, path);

    public void Set(int index, string path) => SetPath(index, path);

    public void SetLastFolder(int index, string path) => SetPath(index, path);
}
