/// <summary>
/// Holds a raster's column and row counts, cell size, no-data value and map extent, and converts
/// between map coordinates and column/row indices. Column 0 lies along the extent's XMin and row 0
/// along its YMax, so rows count downward. A geometry is set up either from a pixel layer, whose
/// extent then fixes the cell size, or by Configure followed by SetExtent. The conversions read
/// only XMin and YMax from the extent.
/// </summary>
internal class RasterGeometry {
    protected int ColumnCount;
    protected int RowCount;
    protected double CellWidthValue;
    protected double CellHeightValue;
    protected float NoData;

    private TatukGIS.NDK.TGIS_LayerPixel layerPixel;
    private TatukGIS.NDK.TGIS_Extent extent;
    internal TatukGIS.NDK.TGIS_LayerPixel LayerPixel() {
        return layerPixel;
    }
    internal int Columns() {
        return ColumnCount;
    }
    internal int Rows() {
        return RowCount;
    }
    internal double CellWidth() {
        return CellWidthValue;
    }
    internal double CellHeight() {
        return CellHeightValue;
    }
    internal float NoDataValue() {
        return NoData;
    }
    internal TatukGIS.NDK.TGIS_Extent Extent() {
        return extent;
    }
    internal void SetExtent(TatukGIS.NDK.TGIS_Extent value) {
        extent = value;
    }
    public double CellArea() {
        return CellWidthValue * CellHeightValue;
    }
    internal RasterGeometry() { }
    /// <summary>
    /// Copies the dimensions, cell size and extent but not the layer reference, and takes its own
    /// no-data value, so a new grid can share another's layout with a different empty marker.
    /// </summary>
    internal RasterGeometry(RasterGeometry other, float noData) {
        Configure(other.Columns(), other.Rows(), other.CellWidth(), other.CellHeight(), noData);
        SetExtent(other.Extent());
    }
    public RasterGeometry(TatukGIS.NDK.TGIS_LayerPixel layer) {
        layerPixel = layer;
        LoadFromLayer(layer);
    }
    internal void LoadFromLayer(TatukGIS.NDK.TGIS_LayerPixel layer) {
        ColumnCount = layer.BitWidth;
        RowCount = layer.BitHeight;
        NoData = layer.NoDataValue;
        // Runs last because ApplyExtent divides by the counts set just above.
        ApplyExtent(layer.Extent);
    }
    internal void ApplyExtent(TatukGIS.NDK.TGIS_Extent value) {
        // Example: an extent 100 units wide over 50 columns gives a cell width of 2. With zero
        // columns, double division yields infinity or NaN rather than throwing.
        CellWidthValue = (value.XMax - value.XMin) / (double)ColumnCount;
        CellHeightValue = (value.YMax - value.YMin) / (double)RowCount;
        SetExtent(value);
    }
    internal virtual void Configure(int columns, int rows, double cellWidth, double cellHeight, float noData) {
        ColumnCount = columns;
        RowCount = rows;
        CellWidthValue = cellWidth;
        CellHeightValue = cellHeight;
        NoData = noData;
    }
    internal System.Drawing.Point ToPixel(TatukGIS.NDK.TGIS_Point point) {
        return CoordinateToPixel(point.X, point.Y);
    }
    internal System.Drawing.Point CoordinateToPixel(double x, double y) {
        double xMin = Extent().XMin;
        double yMax = Extent().YMax;
        // The casts truncate toward zero, so a point less than one cell outside the left or top
        // edge still maps to index 0, and points farther out give negative indices. Example: xMin
        // 0, cell width 2, x 5 gives column 2.
        int column = (int)((x - xMin) / CellWidthValue);
        int row = (int)((yMax - y) / CellHeightValue);
        return new System.Drawing.Point(column, row);
    }
    internal void CellCenter(int column, int row, ref double x, ref double y) {
        double xMin = Extent().XMin;
        double yMax = Extent().YMax;
        x = xMin + CellWidthValue / 2.0 + (double)column * CellWidthValue;
        y = yMax - CellHeightValue / 2.0 - (double)row * CellHeightValue;
    }
    internal TatukGIS.NDK.TGIS_Point CellToPoint(int column, int row) {
        double xMin = Extent().XMin;
        double yMax = Extent().YMax;
        double x = xMin + CellWidthValue / 2.0 + (double)column * CellWidthValue;
        double y = yMax - CellHeightValue / 2.0 - (double)row * CellHeightValue;
        return new TatukGIS.NDK.TGIS_Point(x, y);
    }
    /// <summary>
    /// Returns the full cell rectangle, whereas CellCenter and CellToPoint return its midpoint.
    /// </summary>
    internal TatukGIS.NDK.TGIS_Extent CellExtent(int column, int row) {
        double originX = Extent().XMin;
        double originY = Extent().YMax;
        double xMin = originX + (double)column * CellWidthValue;
        double yMax = originY - (double)row * CellHeightValue;
        double xMax = xMin + CellWidthValue;
        double yMin = yMax - CellHeightValue;
        return new TatukGIS.NDK.TGIS_Extent(xMin, yMin, xMax, yMax);
    }
}
