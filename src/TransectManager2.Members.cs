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

    internal string string_26 => this.TransectLayerName;

    internal string string_27 => this.SwmmTransectLayerName;

    internal string string_30 => this.FvaLayerName;

    internal double double_3 => this.IntervalValue;

    internal List<HydraulicProfile> list_0 => this.conduitChains;

    internal Dictionary<string, double> dictionary_1 => this.elevationByName;

    internal static string smethod_4() => GetTransectLayerMessage();

    internal static string GetMissingLayerMessage() => GetTransectLayerMessage();

    internal static string smethod_6() => GetFvaLayerMessage();

    internal static string InvalidFvaLayerMessage() => GetFvaLayerMessage();

    internal bool method_16(TGIS_Layer layer) => layer is TGIS_LayerVector vectorLayer && this.IsTransectLayer(vectorLayer);

    internal bool method_17(TGIS_Layer layer) => layer is TGIS_LayerVector vectorLayer && this.IsSwmmTransectLayer(vectorLayer);

    internal TransectManager method_15(string layerName) => this.GetTransectStateForLayer(layerName);

    internal void method_22(Func<string, string, string> getValue) => this.LoadSettings(getValue);

    internal void method_37(List<long> conduitIds) => this.UpdateSelectedTransects(conduitIds);

    internal bool method_45(string layerName, out TGIS_LayerVector layer) => this.TryGetVectorLayer(layerName, out layer);

    internal bool method_46(string layerName, out TGIS_LayerPixel layer) => this.TryGetGridLayer(layerName, out layer);

    internal bool TryGetPixelLayer(string layerName, out TGIS_LayerPixel layer) => this.TryGetGridLayer(layerName, out layer);

    internal void method_50(TGIS_Shape shape, bool updateProfiles) => this.OnTransectShapeChanged(shape, updateProfiles);

    internal void method_51(TGIS_LayerVector layer, List<long> ids) => this.DeleteTransects(layer, ids);

    internal bool method_52(TGIS_ShapeArc arc, out string message) => this.TryAddTransect(arc, out message);

    internal void method_63(string name, string newName) => this.SetConduitName(name, newName);

    internal void method_66(bool fromResults) => this.RefreshTransectLayers(fromResults);

    internal void method_80(TGIS_Shape shape, CustomProperty properties, bool forDem) => this.DefineShapeProperties(shape, properties, forDem);

    internal void method_88(TGIS_Shape shape) => this.ReverseTransectShape(shape);

    internal void method_89(ChannelSection section, TGIS_Shape shape, string conduitName) => this.UpdateTransectGeometry(section, shape, conduitName);

    internal void method_102() => this.ApplyTransectResults();

    internal LineToolOptions class677_0 => this.parameterSet;
}
