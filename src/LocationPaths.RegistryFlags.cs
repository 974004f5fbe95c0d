public partial class LocationPaths
{
    /// <summary>
    /// The "Hide 2D Objects" option: new table views of the model layers start with a filter that
    /// hides the rows tagged 2D.
    /// </summary>
    internal bool Hide2DObjects => AppHelpers.ReadRegistryBool(null, "General", "Hide 2D Objects", false);
}
