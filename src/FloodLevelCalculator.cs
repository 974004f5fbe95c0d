/*
 * Builds a flood depth grid. It interpolates a water surface from each point chain's owner profile
 * into a grid layer, subtracts the DEM layer cell by cell, writes the result back to the grid
 * layer's file and sets its height range. The viewer stays locked during the run, and the view is
 * restored in a finally block. ValidateLayers checks that both layers exist and share geometry
 * before any grid work, and ExportGrid writes a grid loaded from the DEM layer to a file with the
 * DEM's coordinate system.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class FloodLevelCalculator
{
    private const float MissingValue = -99999f;
    private TransectManager2 manager;
    private List<PointChain> chains;

    public FloodLevelCalculator(TransectManager2 transectManager)
    {
        manager = transectManager;
    }

    /// <summary>
    /// Does nothing when no grid layer is named; the chains are stored for FillWaterSurface.
    /// Returns inside the try still run the finally block, so the view is restored and the lock
    /// released on every exit once the lock is taken.
    /// </summary>
    internal void Generate(List<PointChain> pointChains)
    {
        chains = pointChains;
        if (string.IsNullOrEmpty(manager.GridLayerName))
        {
            return;
        }
        ViewerLock viewerLock = new ViewerLock(AppContext.MainForm.tgis_ViewerWnd_0);
        ViewStateSnapshot lockReleaser = new ViewStateSnapshot();
        try
        {
            if (!ValidateLayers(manager.GridLayerName, manager.DemLayerName))
            {
                return;
            }
            manager.TryGetGridLayer(manager.GridLayerName, out TGIS_LayerPixel result);
            if (!lockReleaser.ActivateLayers(manager.GridLayerName, new string[1] { AppConstants.ObjectTypeNames[1] }))
            {
                return;
            }
            FloatGrid grid = new FloatGrid();
            grid.LoadFromLayer(result);
            grid.LoadFromLayer(null, MissingValue);
            FillWaterSurface(grid, result.CS);
            // Depths overwrite the interpolated surface in the same grid. The returned maximum
            // becomes MaxHeight, with MinHeight fixed at 0.
            float num = ComputeDepths(grid);
            grid.SaveAsFloatBinary(result.Path, result.Name);
            result.MaxHeight = num;
            result.MinHeight = 0f;
            // Only a maximum depth above 20 gets the flood renderer, which receives that maximum
            // rounded to the nearest whole number: 23.6 becomes 24.
            if (num > 20f)
            {
                FormFloodAnalysis.ApplyFloodRenderer(result, (int)(num + 0.5));
            }
            result.RevertAll();
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
        finally
        {
            lockReleaser.RestoreView();
            viewerLock.ReleaseLock();
        }
    }

    /// <summary>
    /// For each chain in list order, the interpolator's samples are reset to the owner's profile
    /// points, and the cells inside the owner's polygon are filled.
    /// </summary>
    private void FillWaterSurface(FloatGrid grid, TGIS_CSCoordinateSystem cs)
    {
        GridInterpolator interpolator = new GridInterpolator();
        foreach (PointChain item in chains)
        {
            interpolator.SetSamples(item.GetOwner().GetProfilePoints(false));
            interpolator.FillGridParallel(grid, cs, item.GetOwner().BuildPolygon());
        }
    }

    /// <summary>
    /// Turns water-surface elevations into depths. Cells with no DEM data, or with water below
    /// ground, become NoData; the others get surface minus ground, for example 105.3 - 103.1 = 2.2.
    /// Both grids are indexed column then row using the DEM's size, which matches the target grid
    /// because Generate validates their geometry first. Returns the largest depth, or 0 if no cell
    /// is wet.
    /// </summary>
    private float ComputeDepths(FloatGrid grid)
    {
        float result = 0f;
        manager.TryGetGridLayer(manager.DemLayerName, out TGIS_LayerPixel demLayer);
        FloatGrid demGrid = new FloatGrid(demLayer);
        int columns = demGrid.Columns();
        int num = demGrid.Rows();
        for (int i = 0; i < num; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                if (demGrid.IsNoData(j, i))
                {
                    grid.SetValue(j, i, grid.NoDataValue());
                    continue;
                }
                float num2 = grid.GetValue(j, i) - demGrid.GetValue(j, i);
                if (num2 < 0f)
                {
                    grid.SetValue(j, i, grid.NoDataValue());
                    continue;
                }
                grid.SetValue(j, i, num2);
                if (num2 > result)
                {
                    result = num2;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns false with a message if the DEM layer is missing. Otherwise success is judged by
    /// whether the file exists after the write.
    /// </summary>
    internal bool ExportGrid(string path)
    {
        try
        {
            if (!manager.TryGetGridLayer(manager.DemLayerName, out TGIS_LayerPixel result))
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1992"), manager.DemLayerName), MessageBoxIcon.Hand);
                return false;
            }
            FloatGrid grid = new FloatGrid();
            grid.LoadFromLayer(result);
            grid.LoadFromLayer(null, MissingValue);
            grid.SaveWithProjection(path, result.CS);
            return File.Exists(path);
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
            return false;
        }
    }

    /// <summary>
    /// An empty grid name passes with nothing checked. Otherwise both layers must exist and their
    /// grids must share geometry. A TIFF DEM with non-square cells gets a message naming its cell
    /// width and height, and any other mismatch gets a message naming the grid layer.
    /// </summary>
    internal bool ValidateLayers(string gridLayerName, string demLayerName)
    {
        try
        {
            if (string.IsNullOrEmpty(gridLayerName))
            {
                return true;
            }
            if (!manager.TryGetGridLayer(gridLayerName, out TGIS_LayerPixel result))
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1992"), gridLayerName), MessageBoxIcon.Hand);
                return false;
            }
            if (!manager.TryGetGridLayer(demLayerName, out TGIS_LayerPixel result2))
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1992"), demLayerName), MessageBoxIcon.Hand);
                return false;
            }
            FloatGrid demGrid = new FloatGrid();
            demGrid.LoadFromLayer(result2);
            FloatGrid targetGrid = new FloatGrid();
            targetGrid.LoadFromLayer(result);
            if (!demGrid.IsSameGeometry(targetGrid))
            {
                string text;
                if (result2 is TGIS_LayerTIFF && demGrid.CellWidth() != demGrid.CellHeight())
                {
                    text = string.Format(Localizer2.GetLocalizedString("8210"), result2.Name, demGrid.CellWidth(), demGrid.CellHeight());
                }
                else
                {
                    text = string.Format(Localizer2.GetLocalizedString("2298"), gridLayerName);
                }
                FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
                return false;
            }
            return true;
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
            return false;
        }
    }
}
