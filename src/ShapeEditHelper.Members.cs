using System.Collections.Generic;
using TatukGIS.NDK;

partial class ShapeEditHelper
{
    /// <summary>True while the map editor holds a shape.</summary>
    internal bool IsOpen()
    {
        return formMain.tgis_ViewerWnd_0 != null && formMain.tgis_ViewerWnd_0.Editor != null && formMain.tgis_ViewerWnd_0.Editor.CurrentShape != null;
    }

    internal bool IsBusy()
    {
        return formMain.IsBusy;
    }

    /// <summary>Ends the shape edit in progress.</summary>
    internal void CloseEditor()
    {
        formMain.EndShapeEdit();
    }

    /// <summary>Moves every vertex of the shape by (dx, dy).</summary>
    internal void OffsetShape(TGIS_Shape shape, double dx, double dy)
    {
        List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
        for (int part = 0; part < parts.Length; part++)
        {
            for (int i = 0; i < parts[part].Count; i++)
            {
                TGIS_Point point = parts[part][i];
                parts[part][i] = new TGIS_Point(point.X + dx, point.Y + dy);
            }
        }
        AppHelpers.SetShapeParts(shape, parts);
    }
}
