/*
 * Each property read builds a new raster-to-contour or design-storm tool, so settings made on one
 * instance are not kept.
 */
namespace PCSWMM.Scripts
{
    public class PyTools 
    {
        public PyRasterToContour RasterToContour
        {
            get
            {
                return new PyRasterToContour();
            }
        }

        public PyDesignStorm DesignStorm
        {
            get
            {
                return new PyDesignStorm();
            }
        }

        internal PyTools()
        {
        }
    }
}
