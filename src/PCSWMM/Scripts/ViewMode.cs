/*
 * Two views with pinned values: Tags is 0 and Projects is 1.
 */
namespace PCSWMM.Scripts
{
    internal enum ViewMode
    {
        Tags = 0,
        Projects = 1,
    }
}
