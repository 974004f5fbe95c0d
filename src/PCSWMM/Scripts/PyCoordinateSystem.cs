/*
 * Wraps a TatukGIS coordinate system for scripts, built from an existing object, an EPSG code or
 * the WKT text read from a file. Setting EPSG or WKT replaces the wrapped system through
 * TGIS_CSFactory and throws when the factory yields an unknown system. The wrapped system is then
 * applied to layers, sent to the map on the main form's thread, or used to convert points against
 * FormMain's static coordinate system.
 */
using System;
using System.IO;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
    public class PyCoordinateSystem
    {
        public string Name { get { return cs?.Description; } }

        public string Type
        {
            get
            {
                if (cs is TGIS_CSProjectedCoordinateSystem)
                { return "Projected"; }
                if (cs is TGIS_CSGeographicCoordinateSystem)
                { return "Geographic"; }
                return "Unknown";
            }
        }

        public string Units => AppContext.MainForm?.GetUnitsForCs(cs);

        public int EPSG
        {
            get => cs.EPSG;
            set => setCSByEPSG(value);
        }

        public string WKT
        {
            get => cs?.PrettyWKT;
            set => setCSByWKT(value);
        }

        internal PyCoordinateSystem(TGIS_CSCoordinateSystem cs) => this.cs = cs;

        internal PyCoordinateSystem(int epsg) => setCSByEPSG(epsg);

        internal PyCoordinateSystem(string prj_file_name) => setCSByWKT(File.ReadAllText(prj_file_name));

        private void setCSByEPSG(int epsg)
        {
            // The assignment happens before the check, so an invalid code throws but leaves cs
            // holding the unknown system in place of the previous one.
            cs = TGIS_CSFactory.ByEPSG(epsg);
            if (cs is TGIS_CSUnknownCoordinateSystem)
            { throw new Exception("Invalid EPSG code: " + epsg.ToString()); }
        }

        private void setCSByWKT(string WKT)
        {
            cs = TGIS_CSFactory.ByWKT(WKT);
            if (cs is TGIS_CSUnknownCoordinateSystem)
            { throw new Exception("Invalid Well Known Text."); }
        }
        /// <summary>
        /// If the main form knows the layer's name, the system is applied to every layer the form
        /// lists, not only the one passed in. Otherwise only the given layer changes. The "as" cast
        /// yields null for a non-vector layer, and SetOneLayer skips null.
        /// </summary>
        internal void SetLayerCS(TGIS_LayerVector layer)
        {
            FormMain main = AppContext.MainForm;
            if (main.IsKnownLayerName(layer.Name))
            {
                foreach (string layerName in main.GetLayerNames())
                {
                    layer = main.tgis_ViewerWnd_0.Get(layerName) as TGIS_LayerVector;
                    SetOneLayer(layer);
                }
            }
            else
            { SetOneLayer(layer); }
        }

        internal void SetOneLayer(TGIS_Layer layer)
        {
            if (layer != null && cs != null)
            {
                // A layer already using an equal system is left alone. Otherwise its CS is
                // replaced and the layer goes through DisposeLayer.
                if (!cs.IsSame(layer.CS))
                {
                    layer.CS = cs;
                    LayerUtils.DisposeLayer(layer);
                }
            }
        }

        internal void SetMapCS()
        {
            Action<TGIS_CSCoordinateSystem> updateMapCS = AppContext.MainForm.ChangeCoordinateSystem;
            // ChangeCoordinateSystem is run through the form's Invoke, so it executes on the
            // form's thread.
            AppContext.MainForm.Invoke(updateMapCS, cs);
        }

        public TGIS_Point from_WGS(TGIS_Point point_in_WGS)
        {
            // For a geographic system the point is returned unchanged and no conversion runs;
            // to_WGS follows the same rule.
            if (cs is TGIS_CSGeographicCoordinateSystem)
            { return point_in_WGS; }
            return cs.FromCS(FormMain.tgis_CSCoordinateSystem_0, point_in_WGS);
        }

        public TGIS_Point to_WGS(TGIS_Point point_in_map_coordinate_system)
        {
            if (cs is TGIS_CSGeographicCoordinateSystem)
            { return point_in_map_coordinate_system; }
            return cs.ToCS(FormMain.tgis_CSCoordinateSystem_0, point_in_map_coordinate_system);
        }

        public override string ToString() => AppContext.MainForm.FormatCsStatus(cs);

        private TGIS_CSCoordinateSystem cs;
    }
}
