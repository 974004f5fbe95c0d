/*
 * Interface file kinds; RAINFALL is zero and OUTFLOWS is five.
 */
namespace PCSWMM.Scripts
{
    internal enum InterfaceFileType
    {
        RAINFALL,
        RUNOFF,
        RDII,
        HOTSTART,
        INFLOWS,
        OUTFLOWS
    }
}
