/*
 * Holds an int index and a short flags value. Both start at zero.
 */
using System.Drawing.Imaging;
using TatukGIS.NDK;

internal class RecordHeader
{
    internal int index;
    internal short flags;

    public RecordHeader()
    {
    }
}
