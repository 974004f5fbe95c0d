using System.Drawing;

/// <summary>
/// Other names under which callers reach a project item's name and colour.
/// </summary>
public partial class ProjectItem {
    internal string method_4() => DisplayName;

    internal void method_5(string value) => DisplayName = value;

    internal string GetName() => DisplayName;

    public Color method_6() => TabColor;

    internal string method_0() => BaseName;

    internal void method_8(string path) => SetFilePathOnly(path);

    internal void SetName(string value) => DisplayName = value;

    public Color GetColor() => TabColor;
}
