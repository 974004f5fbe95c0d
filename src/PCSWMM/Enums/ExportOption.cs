/*
 * Export modes; the zero default is Replace, not Append.
 */
namespace PCSWMM.Enums
{
    public enum ExportOption
    {
        Replace,
        ClearAll,
        Append
    }
}
