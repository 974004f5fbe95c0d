/*
 * Gives TransectManager2's settings and operations further names. Each member is a one-line
 * forward to an existing member, and it passes arguments, out values and results through
 * unchanged. The two layer tests first narrow a general layer to a vector layer and only then ask
 * the manager.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;
using PCSWMM;

/// <summary>
/// Other names under which the transect manager's settings and operations are reached.
/// </summary>
public partial class TransectManager2
{
    /// <summary>Positions of the 2D node result fields in MeshBuilder.NodeFields.</summary>
    internal enum Category
    {
        InvertElev = 2,
        WaterDepth = 6,
        HydHead = 7,
        Velocity = 9,
        MaxDepth = 12,
        MaxHydHead = 13,
        MaxVelocity = 15
    }

    internal bool bool_0
    {
        get { return this.Enabled; }
        set { this.Enabled = value; }
    }

    internal static string GetMissingLayerMessage() => GetTransectLayerMessage();

    internal static string InvalidFvaLayerMessage() => GetFvaLayerMessage();

    /// <summary>
    /// The type pattern fails for null and for every layer that is not a vector layer. Those layers
    /// give false without reaching IsTransectLayer.
    /// </summary>
    internal bool method_16(TGIS_Layer layer) => layer is TGIS_LayerVector vectorLayer && this.IsTransectLayer(vectorLayer);

    /// <summary>
    /// Same narrowing as method_16, so a null or non-vector layer is never passed to
    /// IsSwmmTransectLayer.
    /// </summary>
    internal bool method_17(TGIS_Layer layer) => layer is TGIS_LayerVector vectorLayer && this.IsSwmmTransectLayer(vectorLayer);

    internal void method_37(List<long> conduitIds) => this.UpdateSelectedTransects(conduitIds);

    internal bool method_45(string layerName, out TGIS_LayerVector layer) => this.TryGetVectorLayer(layerName, out layer);

    internal bool method_46(string layerName, out TGIS_LayerPixel layer) => this.TryGetGridLayer(layerName, out layer);

    /// <summary>
    /// Same lookup as method_46 under a second name. Both hand back whatever TryGetGridLayer
    /// returns and sets in layer.
    /// </summary>
    internal bool TryGetPixelLayer(string layerName, out TGIS_LayerPixel layer) => this.TryGetGridLayer(layerName, out layer);

    internal bool method_52(TGIS_ShapeArc arc, out string message) => this.TryAddTransect(arc, out message);

    internal void method_63(string name, string newName) => this.SetConduitName(name, newName);
}
