/*
 * Import sources numbered 0 to 8; GIS is the zero default.
 */
namespace PCSWMM.Enums
{
    internal enum ImportSourceType
    {
        GIS,
        Database,
        ExcelAccess,
        HECRAS,
        MapXY,
        LandXML,
        SWMM5,
        SWMM4,
        Timeseries
    }
}
