using System.Collections.Generic;

/// <summary>
/// Other names under which callers reach the remembered folders.
/// </summary>
public partial class LocationPaths
{
    public void method_0() => ResetPaths();

    public void method_1(ProjectFile project) => LoadPaths(project);

    internal void method_2(ProjectFile project, Dictionary<string, string> overrides) => ApplyOverrides(project, overrides);

    public void method_3(ProjectFile project, int section) => SaveToProject(project, section);

    public void method_4(string fileName) => SaveToFile(fileName);

    public string method_5(int index) => GetPath(index);

    public string GetFolder(int index) => GetPath(index);

    public string Get(int index) => GetPath(index);

    public string GetLastFolder(int index) => GetPath(index);

    public string GetFolderPath(int index) => GetPath(index);

    public void method_6(int index, string path) => SetPath(index, path);

    public void SetFolder(int index, string path) => SetPath(index, path);

    public void Set(int index, string path) => SetPath(index, path);

    public void SetLastFolder(int index, string path) => SetPath(index, path);
}
