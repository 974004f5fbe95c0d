/*
 * Runs PolygonTriangulator over one polygon layer with a positive tolerance and exposes the number
 * of results as PolygonsFixed. Like the other tools, the layer name reaches layerName through the
 * callback given to SetOneLayer.
 */
using System;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
    public class PyCleanPolygon : PyBaseTool
    {
        /// <summary>
        /// Must be greater than zero; ValidateInputs throws for 0 or a negative value.
        /// </summary>
        public double Tolerance;

        private string layerName
        {
            get; set;
        }
        public string PolygonLayer
        {
            get
            {
                return layerName;
            }
            set
            {
                // The value is routed through SetOneLayer, which stores the chosen name through
                // setPolygonLayer.
                Py2DLayerSettings.SetOneLayer(Localizer2.GetLocalizedString("1798"), value, TGIS_ShapeType.Polygon, setPolygonLayer, null, null);
            }
        }

        private PolygonTriangulator cleanPolygons;
        private TGIS_LayerVector lyrPolygon;

        public int PolygonsFixed
        {
            get;private set;
        }

        internal PyCleanPolygon()
        {
            Title = Localizer2.GetLocalizedString("6582");
        }
        private void setPolygonLayer(string name)
        {
            layerName = name;
        }
        protected override bool ValidateInputs()
        {
            if (Tolerance <= 0)
            {
                // An invalid tolerance throws instead of going through HandleError, so the caller
                // gets an exception.
                throw new Exception(string.Format(Localizer2.GetLocalizedString("6584"), Tolerance));
            }
            lyrPolygon = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(PolygonLayer);
            if (lyrPolygon == null)
            {
                HandleError($"Polygon layer not found: " + PolygonLayer);
                return false;
            }
            if (lyrPolygon.DefaultShapeType != TGIS_ShapeType.Polygon)
            {
                HandleError(Localizer2.GetLocalizedString("1798"));
                return false;
            }

            return true;
        }

        protected override void ExecuteCore()
        {
            cleanPolygons = new PolygonTriangulator(lyrPolygon);
            cleanPolygons.Tolerance = this.Tolerance;
            cleanPolygons.Execute();
            // Counts the triangulator's Results collection.
            this.PolygonsFixed = cleanPolygons.Results.Count;
        }
    }

}
