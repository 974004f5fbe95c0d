/*
 * Dialog outcomes; None is pinned at 0, so OK is 1 and Print is 13.
 */
namespace PCSWMM.Utility
{
    public enum DlgResult
    {
        None = 0,
        OK,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No,
        Yes2All,
        No2All,
        Run,
        Close,
        Copy,
        Print,
    }
}
