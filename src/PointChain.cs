/*
 * Keeps an ordered list of grid vertices for a hydraulic profile and turns their locations into
 * shapes or point lists. Points only grow through AddPoints. CreateShape, WritePointsTo and
 * CopyPointsTo use them in insertion order, and GetGeoPoints also converts them to geographic
 * coordinates when the transect layer is projected.
 */
using System.Collections.Generic;
using System.Linq;
using TatukGIS.NDK;

/// <summary>
/// Ordered chain of grid vertices belonging to a hydraulic profile.
/// </summary>
internal class PointChain
{
    private List<GridVertex> points;
    private HydraulicProfile owner;

    internal HydraulicProfile GetOwner()
    {
        return owner;
    }
    private void SetOwner(HydraulicProfile value)
    {
        owner = value;
    }

    internal PointChain(HydraulicProfile profile)
    {
        SetOwner(profile);
        points = new List<GridVertex>();
    }

    internal void AddPoints(List<GridVertex> newPoints)
    {
        // Null or empty input is ignored.
        if (newPoints != null && newPoints.Count > 0)
        {
            points.AddRange(newPoints);
        }
    }

    internal TGIS_Shape CreateShape(TGIS_LayerVector layer)
    {
        List<TGIS_Point> list_ = points.Select(kk => kk.Location).ToList();
        return AppHelpers.CreateShapeFromList(layer, list_);
    }

    internal void CopyPointsTo(List<GridVertex> target)
    {
        if (points != null && points.Count > 0)
        {
            target.AddRange(points);
        }
    }

    /// <summary>
    /// Locations stay in layer coordinates when the transect layer is not found, has no coordinate
    /// system, or is not projected.
    /// </summary>
    internal List<TGIS_Point> GetGeoPoints()
    {
        List<TGIS_Point> list_ = points.Select(m => m.Location).ToList();
        TGIS_CSProjectedCoordinateSystem projectedCS;
        if (TryGetProjectedCS(out projectedCS))
        {
            for (int i = 0; i < list_.Count; i++)
            {
                list_[i] = projectedCS.ToGeocs(list_[i]);
            }
        }
        return list_;
    }

    private bool TryGetProjectedCS(out TGIS_CSProjectedCoordinateSystem projectedCS)
    {
        projectedCS = null;
        bool result = false;
        var formMain = AppContext.MainForm;
        var vcsLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(formMain.GetTransectManager().TransectLayerName);
        if (vcsLayer != null && vcsLayer.CS != null && vcsLayer.CS is TGIS_CSProjectedCoordinateSystem)
        {
            result = true;
            projectedCS = vcsLayer.CS as TGIS_CSProjectedCoordinateSystem;
        }
        return result;
    }

    internal void WritePointsTo(TGIS_Shape shape)
    {
        TGIS_Point[] locations = points.Select(lst => lst.Location).ToArray();
        AppHelpers.SetShapePoints(shape, locations);
    }
}
