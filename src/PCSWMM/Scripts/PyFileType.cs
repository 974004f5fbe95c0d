/*
 * File roles; Module is zero and so the default.
 */
namespace PCSWMM.Scripts
{
    public enum PyFileType
    {
        Module,
        Startup
    }
}
