/*
 * Snapshots a shape's uid, its length and its coordinate-system length; HasLength holds only when
 * the latter is positive.
 */
using System.Diagnostics;
using TatukGIS.NDK;

[DebuggerDisplay("Uid = {Uid}, L={Length}, L(m)={LengthInM}")]
internal class ShapeInfo
{
   public ShapeInfo(TGIS_Shape shape)
   {
      Uid = shape.Uid;
      Length = shape.Length();
      LengthInMeters = shape.LengthCS();
      HasLength = LengthInMeters > 0;
   }
   internal long Uid;
   internal double Length;
   internal double LengthInMeters;
   internal bool HasLength;
}
