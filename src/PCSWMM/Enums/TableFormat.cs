/*
 * Table formats; MDB is zero and so the default.
 */
namespace PCSWMM.Enums
{
    internal enum TableFormat
    {
        MDB,
        SQL,
        TEXT
    }
}
