/*
 * Holds the values that scripts receive from raster and extent queries. PyPixel is a read-only
 * record of one pixel sample, built either from raw values or from a TGIS_PixelItem, with the row
 * and column supplied by the caller. PyExtent holds mutable bounds copied from a TGIS_Extent and
 * converts back to one for union and intersection through TatukGIS utilities. It can also produce
 * a rectangular polygon geometry.
 */
using System.Drawing;
using System.Windows.Forms;

using TatukGIS.NDK;
using TatukGIS.RTL;

namespace PCSWMM.Scripts
{
    public class PyPixel
    {
        public int Row { get; private set; }
        public int Column { get; private set; }
        public TGIS_Point Center { get; private set; }
        public double Distance { get; private set; }
        public float Value { get; private set; }
        public Color Color { get; private set; }

        internal PyPixel(TGIS_Point center, double dist, float value, Color color, int row, int column)
        {
            Center = center;
            Value = value;
            Distance = dist;
            Color = color;
            Row = row;
            Column = column;
        }
        /// <summary>
        /// The row and column are not taken from the pixel item, so the caller must supply them;
        /// the color is converted to System.Drawing.
        /// </summary>
        internal PyPixel(TGIS_PixelItem pixel, int row, int column)
        {
            Center = pixel.Center;
            Value = pixel.Value;
            Distance = pixel.Distance;
            Color = ConversionExtensions.ToDrawingColor(pixel.Color);
            Row = row;
            Column = column;
        }
    }

    public class PyExtent
    {
        public double MinX, MinY, MaxX, MaxY;

        internal PyExtent(TGIS_Extent extent)
        {
            setExtent(extent);
        }
        void setExtent(TGIS_Extent extent)
        {
            MinX = extent.XMin;
            MinY = extent.YMin;
            MaxX = extent.XMax;
            MaxY = extent.YMax;
        }
        internal TGIS_Extent ToTatukExtent()
        {
            TGIS_Extent e = new TGIS_Extent();
            e.XMin = MinX;
            e.XMax = MaxX;
            e.YMin = MinY;
            e.YMax = MaxY;
            return e;
        }
        public override string ToString()
        {
            return __Global.Format("MinX = %s MaxX = %s MinY = %s MaxY = %s", MinX.ToString(), MaxX.ToString(), MinY.ToString(), MaxY.ToString());
        }
        /// <summary>
        /// Moves each side outward by x or y, and negative values shrink the extent. Bounds that
        /// cross are swapped back into order: MinX 0 and MaxX 10 inflated by -6 give 6 and 4, which
        /// become 4..6.
        /// </summary>
        public void inflate(double x, double y)
        {
            MinX -= x;
            MaxX += x;
            MinY -= y;
            MaxY += y;
            if (MaxX < MinX)
            {
                double swap = MaxX;
                MaxX = MinX;
                MinX = swap;
            }
            if (MaxY < MinY)
            {
                double swap = MaxY;
                MaxY = MinY;
                MinY = swap;
            }
        }
        /// <summary>
        /// Replaces this extent in place with the smallest box covering both, computed by
        /// GisMaxExtent; the argument is left unchanged.
        /// </summary>
        public void union(PyExtent extent)
        {
            TGIS_Extent e1 = this.ToTatukExtent();
            TGIS_Extent e2 = extent.ToTatukExtent();
            TGIS_Extent result = TGIS_Utils.GisMaxExtent(e1, e2);
            this.setExtent(result);
        }
        /// <summary>
        /// Replaces this extent in place with the overlap computed by GisCommonExtent.
        /// </summary>
        public void intersect(PyExtent extent)
        {
            TGIS_Extent e1 = this.ToTatukExtent();
            TGIS_Extent e2 = extent.ToTatukExtent();
            TGIS_Extent result = TGIS_Utils.GisCommonExtent(e1, e2);
            setExtent(result);
        }
        /// <summary>
        /// Builds a new polygon on every read. Its single ring runs from (MinX, MinY) through the
        /// other three corners and closes back at the start point. The extent is locked while
        /// points are added and unlocked before the shape is wrapped.
        /// </summary>
        public PyGeometry geometry
        {
            get
            {
                TGIS_Shape shp = new TGIS_ShapePolygon();
                shp.Reset();
                shp.Lock(TGIS_Lock.Extent);
                shp.AddPart();
                TGIS_Point b = new TGIS_Point(MinX, MinY);
                shp.AddPoint(b);
                shp.AddPoint(new TGIS_Point(MinX, MaxY));
                shp.AddPoint(new TGIS_Point(MaxX, MaxY));
                shp.AddPoint(new TGIS_Point(MaxX, MinY));
                shp.AddPoint(b);
                shp.Unlock();
                return new PyGeometry(shp);
            }
        }
    }
}
