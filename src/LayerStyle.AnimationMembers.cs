/// <summary>
/// The EPANET and 2D animations reach a style under these names.
/// </summary>
public partial class LayerStyle
{
    internal bool IsActive => IsEnabled;

    /// <summary>
    /// Applies the style to the EPANET network layers.
    /// </summary>
    internal void ApplyToNetworkLayers()
    {
        for (int i = 0; i < ModelConstants.ObjectGroupNames.Length; i++)
        {
            ApplyToLayerNamed(ModelConstants.ObjectGroupNames[i]);
        }
    }

    /// <summary>
    /// Called at each animation step, after the step's values were written to the layers.
    /// </summary>
    internal void ApplyAnimationStep(int timeIndex) => ApplyToNetworkLayers();
}
