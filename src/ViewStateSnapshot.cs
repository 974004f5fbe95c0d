/*
 * Saves the viewer's coordinate system and visible extent before a layer set is checked against
 * the viewer, and puts them back afterwards. ActivateLayers or ActivateLayerList must run first:
 * they save the state and record whether the check changed the projection. RestoreView then reads
 * that flag and the saved values.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;
using System.Windows.Forms;

internal class ViewStateSnapshot
{
    private FormMain formMain;
    private bool projectionChanged;

    internal bool IsProjectionChanged()
    {
        return projectionChanged;
    }

    private TGIS_CSCoordinateSystem savedCoordinateSystem;

    private TGIS_Extent savedExtent;

    internal ViewStateSnapshot()
    {
        formMain = AppContext.MainForm;
    }

    /// <summary>
    /// layerOrName may be a layer or a layer name; any other type leaves the target null. Each
    /// entry in layerNames is looked up by FindLayerByName.
    /// </summary>
    internal bool ActivateLayers(object layerOrName, params string[] layerNames)
    {
        TGIS_Layer targetLayer = null;
        TGIS_Layer givenLayer = layerOrName as TGIS_Layer;
        if (givenLayer != null)
        {
            targetLayer = givenLayer;
        }
        else
        {
            String text = layerOrName as string;
            if (text != null)
            {
                targetLayer =
                    (TGIS_Layer) (this.formMain.tgis_ViewerWnd_0.Get(text));
            }
        }      

        List<TGIS_Layer> list = new List<TatukGIS.NDK.TGIS_Layer>();
        for (int i = 0; i < layerNames.Length; i++)
        {
            list.Add(VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, layerNames[i]));
        }
        return ActivateLayerList(targetLayer, list);
    }

    internal bool ActivateLayerList(TGIS_Layer layer, List<TGIS_Layer> layers)
    {
        // Reset first so that a flag from an earlier call does not survive if the check throws
        // before it sets its out value.
        projectionChanged = false;
        savedCoordinateSystem = formMain.tgis_ViewerWnd_0.CS;
        savedExtent = formMain.tgis_ViewerWnd_0.VisibleExtent;
        return formMain.CheckLayerCoordinateSystems(layer, layers, out projectionChanged);
    }

    internal void RestoreView()
    {
        // The coordinate system is put back before the extent because the saved extent is
        // expressed in it.
        if (projectionChanged)
        {
            formMain.SetCoordinateSystem(savedCoordinateSystem);
        }
        formMain.tgis_ViewerWnd_0.VisibleExtent = savedExtent;
    }
}
