/*
 * Exposes the transect manager's flood analysis settings to scripts as properties, with the
 * vulnerable asset settings in a second class. Each layer setter does nothing when the name is
 * unchanged; otherwise it hands the name to Py2DLayerSettings together with the matching transect
 * manager setter and, for most layers, the expected geometry, the fields and a style or parameter
 * callback. enable and disable switch the manager's Enabled flag and then refresh the views
 * through mainForm.Invoke.
 */
using System;
using System.Windows.Forms;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
    public class PyFloodAnalysis
    {
        FormMain mainForm;
        PyFloodVulnerableAssets vulnerableAssets;

        /// <summary>
        /// Getters read the transect manager at each call, so values set elsewhere in the
        /// application show up here.
        /// </summary>
        public string DEMLayer
        {
            get
            {
                return mainForm.GetTransectManager().DemLayerName;
            }
            set
            {
                if (mainForm.GetTransectManager().DemLayerName == value)
                {
                    return;
                }
                Py2DLayerSettings.SetDEMLayer(value, new Action<string>(mainForm.GetTransectManager().SetDemLayerName));
            }
        }

        public string FloodGridLayer
        {
            get
            {
                return mainForm.GetTransectManager().GridLayerName;
            }
            set
            {
                if (mainForm.GetTransectManager().GridLayerName == value)
                {
                    return;
                }
                // The flood grid layer goes through the same SetDEMLayer routine as the DEM and
                // differs only in the name setter passed in.
                Py2DLayerSettings.SetDEMLayer(value, new Action<string>(mainForm.GetTransectManager().SetGridLayerName));
            }
        }

        public string FloodTransectsLayer
        {
            get
            {
                return mainForm.GetTransectManager().TransectLayerName;
            }
            set
            {
                if (mainForm.GetTransectManager().TransectLayerName == value)
                {
                    return;
                }
                Py2DLayerSettings.SetOneLayer(StringTable.LookupText("226"),
                    value, TGIS_ShapeType.Arc,
                    new Action<string>(mainForm.GetTransectManager().SetTransectLayerName),
                    TransectManager2.TransectFields(),
                    new Action<TGIS_LayerVector>(mainForm.GetTransectManager().EnsureLayerParams));
            }
        }

        public string FloodPolygonLayer
        {
            get
            {
                return mainForm.GetTransectManager().FloodLayerName;
            }
            set
            {
                if (mainForm.GetTransectManager().FloodLayerName == value)
                {
                    return;
                }

                Py2DLayerSettings.SetOneLayer(StringTable.LookupText("230"),
                    value, TGIS_ShapeType.Polygon,
                    new Action<string>(mainForm.GetTransectManager().SetFloodLayerName),
                    null,
                    new Action<TGIS_LayerVector>(mainForm.GetTransectManager().SetDefaultAreaStyle));
            }
        }

        public bool UseCrossPoint
        {
            get
            {
                return mainForm.GetTransectManager().UseCrossPt;
            }
            set
            {
                mainForm.GetTransectManager().SetUseCrossPt(value);
            }
        }

        public PyFloodVulnerableAssets FloodVulnerableAssets
        {
            get
            {
                return vulnerableAssets;
            }
        }

        internal PyFloodAnalysis()
        {
            mainForm = AppContext.MainForm;
            vulnerableAssets = new PyFloodVulnerableAssets();
        }
        /// <summary>
        /// Does nothing if already enabled. Throws when the transect or DEM layer name is missing,
        /// and returns without enabling when an assets layer is set but EnsureDemFields rejects it.
        /// </summary>
        public void enable()
        {
            if (mainForm.GetTransectManager().Enabled)
            {
                return;
            }
            string layerType;
            if (string.IsNullOrEmpty(mainForm.GetTransectManager().TransectLayerName))
            {
                layerType = StringTable.LookupText("6648");
                // The looked-up layer type is lower-cased and its last character removed before it
                // is formatted into the message.
                throw new Exception(string.Format(StringTable.LookupText("1719"),
                    layerType.ToLower().Substring(0, layerType.Length - 1)));
            }
            if (string.IsNullOrEmpty(mainForm.GetTransectManager().DemLayerName))
            {
                layerType = StringTable.LookupText("6646");
                throw new Exception(string.Format(StringTable.LookupText("1719"),
                    layerType.ToLower().Substring(0, layerType.Length - 1)));
            }
            if (!string.IsNullOrEmpty(mainForm.GetTransectManager().FvaLayerName) && !mainForm.GetTransectManager().EnsureDemFields(mainForm.GetTransectManager().FvaLayerName, true))
            {
                return;
            }
            mainForm.GetTransectManager().Enabled = true;
            // The map and attribute refreshes run on the form's UI thread through Invoke, which
            // waits for them to finish.
            mainForm.Invoke((Action)(() =>
            {
                mainForm.GetTransectManager().RefreshTransectLayers(false);
                mainForm.gclass1_0.method_115();
                mainForm.RefreshAttributesAsync();
            }));
        }
        public void disable()
        {
            if (!mainForm.GetTransectManager().Enabled)
            {
                return;
            }
            // The flag is cleared before the refresh so the refresh sees the new state.
            mainForm.GetTransectManager().Enabled = false;
            mainForm.Invoke((Action)(() =>
            {
                mainForm.gclass1_0.method_115();
                mainForm.RefreshAttributesAsync();
            }));
        }
    }

    /// <summary>
    /// Script access to the flood vulnerable assets layer settings, read from the same transect
    /// manager as PyFloodAnalysis.
    /// </summary>
    public class PyFloodVulnerableAssets
    {
        FormMain mainForm;

        public string Layer
        {
            get
            {
                return mainForm.GetTransectManager().FvaLayerName;
            }
            set
            {
                if (mainForm.GetTransectManager().FvaLayerName != value)
                {
                    // The assets layer accepts Complex geometry and is given
                    // TransectManager2.DemFields as its fields.
                    Py2DLayerSettings.SetOneLayer(StringTable.LookupText("234"),
                    value, TGIS_ShapeType.Complex,
                    new Action<string>(mainForm.GetTransectManager().SetFvaLayerName),
                    TransectManager2.DemFields(),
                    new Action<TGIS_LayerVector>(mainForm.GetTransectManager().ApplyLayerParams));
                }
            }
        }

        public bool OverrideProperties
        {
            get
            {
                return mainForm.GetTransectManager().OverrideFva;
            }
            set
            {
                mainForm.GetTransectManager().SetOverrideFva(value);
            }
        }

        /// <summary>
        /// Write-only: assigning a distance tolerance runs SnapPointsToLayer with it on the UI
        /// thread, and nothing is stored.
        /// </summary>
        public double closest_conduit
        {
            set
            {
                double conduit_distance_tolerance = value;
                mainForm.Invoke((Action)(() =>
                {
                    mainForm.GetTransectManager().SnapPointsToLayer(conduit_distance_tolerance);
                }));
            }
        }

        internal PyFloodVulnerableAssets()
        {
            mainForm = AppContext.MainForm;
        }
    }
}
