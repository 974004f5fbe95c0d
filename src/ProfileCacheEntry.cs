/*
 * Holds one computed profile's links, nodes, draw order and shape name, so it can be shown again
 * without recomputing.
 */
using PCSWMM.Profile;
using System.Collections.Generic;

internal class ProfileCacheEntry
{
    private List<ConduitLink> links;

    private List<NodeElevationData> nodes;

    private List<int> drawOrder;

    private readonly string shapeName;

    internal ProfileCacheEntry(List<ConduitLink> links, List<NodeElevationData> nodes, List<int> drawOrder, string shapeName)
    {
        this.links = links;
        this.nodes = nodes;
        this.drawOrder = drawOrder;
        this.shapeName = shapeName;
    }

    /// <summary>
    /// Redisplays the stored lists with the caller's current profile properties.
    /// </summary>
    internal void ApplyProfile(ProfileProperties properties)
    {
        AppContext.MainForm.HydraulicPanel.ShowProfile(links, nodes, drawOrder, false, null, properties, shapeName);
    }
}
