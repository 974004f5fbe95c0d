/*
 * Forwards its arguments unchanged to ResolveTargetLayer and returns that layer and shape type.
 */
using System;
using TatukGIS.NDK;

internal partial class LayerExporter
{
    internal TGIS_LayerVector CreateTargetLayer(TGIS_LayerVector source, string path, Func<string, bool> canWrite, out TGIS_ShapeType shapeType) => ResolveTargetLayer(source, path, canWrite, out shapeType);
}
