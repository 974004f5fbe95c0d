/*
 * None is 2, so a default zero value means Implicit, not None.
 */
namespace PCSWMM.Enums
{
    public enum FTPEncrypt
    {
        Implicit,
        Explicit,
        None
    }
}
