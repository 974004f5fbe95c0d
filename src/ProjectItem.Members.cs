using System.Drawing;

/// <summary>
/// Other names under which callers reach a project item's name and colour.
/// </summary>
public partial class ProjectItem {
    internal string GetName() => DisplayName;

    internal void SetName(string value) => DisplayName = value;

    public Color GetColor() => TabColor;
}
