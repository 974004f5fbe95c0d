/*
 * Layer import sources; FromGIS is zero and so the default.
 */
namespace PCSWMM.Enums
{
    internal enum ImportToLayerType
    {
        FromGIS,
        FromDataFile,
        FromDatabase
    }
}
