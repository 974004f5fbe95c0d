/*
 * Configures and runs point generation for the 2D mesh from script settings. The bounding,
 * obstruction, centerline and DEM names live in a Py2DLayerSettings instance and ignore null or
 * empty assignments. ValidateInputs resolves the layers, decides whether the target is the mesh's
 * own points layer or the custom sampling layer, activates the layers and sets entities from the
 * bounding layer. Unless SelectedOnly is set it also clears existing points. ExecuteCore then
 * passes the whole tool to the mesh builder.
 */
using System.Collections.Generic;
using System.Drawing;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
    public class Py2DGeneratePoints : PyBaseTool
    {
        private string lyrDEMName;
        private string _PointsLayer;
        internal TGIS_LayerVector lyrPoints;
        internal TGIS_LayerVector lyrBounding;
        internal TGIS_LayerVector lyrObstruction;
        internal TGIS_LayerVector lyrCenterLine;

        private bool is2Dnodes;
        private bool isSampling;
        private MeshBuilder Tool2D;

        public string PointsLayer {
            get 
            {
                // With no name set, this falls back to the mesh builder's own points layer.
                return string.IsNullOrEmpty(_PointsLayer) ? Tool2D.PointsLayerName : _PointsLayer; 
            }
            set 
            {
                if (_PointsLayer != value)
                {
                    // The mesh's own points layer is styled red and any other blue; the layer is
                    // registered with the mesh's read-only fields, and nothing happens if the name
                    // is unchanged.
                    Color color = Color.Blue;
                    if (value == Tool2D.PointsLayerName)
                        color = Color.Red;
                    Py2DLayerSettings.SetOneLayer(Localizer2.GetLocalizedString("1763"), value, TGIS_ShapeType.Point, setPointsLyr, MeshBuilder.ReadOnlyFields(), (lyr) => { MeshBuilder.ApplyMarkerStyle(lyr, color); });
                }
            }
        }


        public string BoundingLayer
        {
            get
            {
                return py2D.BoundingLayer;
            }
            set
            {
                if(!string.IsNullOrEmpty(value)) py2D.BoundingLayer = value;
            }
        }
        public string ObstructionLayer
        {
            get
            {
                return py2D.ObstructionLayer;
            }
            set
            {
                if (!string.IsNullOrEmpty(value)) py2D.ObstructionLayer = value;
            }
        }
        public string CenterlineLayer
        {
            get
            {
                return py2D.CenterlineLayer;
            }
            set
            {
                if (!string.IsNullOrEmpty(value)) py2D.CenterlineLayer = value;
            }
        }
        public string DEMLayer
        {
            get
            {
                // Once a DEM name has been set, the stored copy is returned instead of the
                // settings object's value.
                return lyrDEMName == null ? py2D.DEMLayer : lyrDEMName;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    py2D.DEMLayer = value;
                    // Stores what py2D holds after the assignment, and turns on DEM elevation only
                    // for a non-empty result.
                    lyrDEMName = py2D.DEMLayer;
                    UseDEMElevation = !string.IsNullOrEmpty(lyrDEMName);
                }
            }
        }

        /// <summary>
        /// Both accessors share EntitiesFromScript from the base tool.
        /// </summary>
        public List<PyEntity> BoundingPolygons
        {
            get { return EntitiesFromScript; }
            set
            {
                EntitiesFromScript = value;
            }
        }
        private bool UseDEMElevation { get; set; }

        internal bool Is2Dnodes { get { return is2Dnodes; } }
        internal bool IsSampling { get { return isSampling; } }

        private Py2DLayerSettings py2D = new Py2DLayerSettings();

        internal Py2DGeneratePoints()
        {
            Title = Localizer2.GetLocalizedString("1718");
            // The mesh builder is captured at construction and used by PointsLayer, so it must
            // exist before that property is read.
            Tool2D = mainForm.GetMeshBuilder();
        }
        private void setPointsLyr(string name)
        {
            // The name is stored and the null-conditional notification runs only when the name
            // actually changes.
            if (_PointsLayer != name)
            {
                _PointsLayer = name;
                mainForm.gclass1_0?.method_115();
            }
        }

        protected override void Finish()
        {
            lyrPoints = lyrBounding = lyrCenterLine = null;
            mainForm.RefreshViewer();
            base.Finish();
        }
        
        protected override bool ValidateInputs()
        {
            List<TGIS_Layer> layersToClip = new List<TGIS_Layer>();

            string fieldSelectedWarning = Localizer2.GetLocalizedString("1719");
            lyrPoints = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(this.PointsLayer);
            if (lyrPoints == null)
            {
                HandleError(string.Format(fieldSelectedWarning, "PointsLayer"));
                return false;
            }

            if (!MeshBuilder.EnsurePointFields(lyrPoints))
            {
                return false;
            }

            TGIS_LayerVector lyrLine;
            Tool2D.TryGetCustomLayer(out lyrLine);
            layersToClip.Add(lyrLine);
            if (string.IsNullOrEmpty(CenterlineLayer))
            {
                lyrCenterLine = null;
            }
            else
            {
                 lyrCenterLine = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(CenterlineLayer);
            }
            layersToClip.Add(lyrCenterLine);
            // Comparing to the mesh's points layer ignores case and surrounding spaces, whereas
            // the sampling check below needs an exact match with the custom layer's name.
            is2Dnodes = AppHelpers.EqualsIgnoreCaseTrimmed(PointsLayer, Tool2D.PointsLayerName);
            isSampling = lyrLine != null && PointsLayer == lyrLine.Name && !is2Dnodes;
            if (!Tool2D.TryGetBoundingLayer(out lyrBounding))
            {
                return false;
            }
            layersToClip.Add(lyrBounding);

            if (!string.IsNullOrEmpty(ObstructionLayer))
            {
                lyrObstruction = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(ObstructionLayer);
                layersToClip.Add(lyrObstruction);
            }

            if (UseDEMElevation)
            {
                TGIS_LayerPixel lyrElevation;
                // If the DEM cannot be resolved as a pixel layer, validation fails.
                if (!mainForm.GetTransectManager().method_46(DEMLayer, out lyrElevation))
                {
                    return false;
                }
                layersToClip.Add(lyrElevation);
            }

            if (!monitor.ActivateLayerList(lyrPoints, layersToClip))
            {
                return false;
            }
            
            if (!SetEntities(lyrBounding))
            {
                return false;
            }
            
            // Existing points are cleared only after all layer checks pass, so a failed validation
            // leaves them in place.
            if (!SelectedOnly)
            {
                VectorLayerExtensions.DeleteAllShapes(lyrPoints);
            }

            return base.ValidateInputs();
        }

        protected override void ExecuteCore()
        {
            Tool2D.RunPointGeneration(this, EntitiesFromGUI);
        }
    }
}
