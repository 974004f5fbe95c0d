/*
 * Builds layer shapes from objects, picking the creation call by whether the layer is
 * project-backed, and saves by writing the layer table through its storage.
 */
using PCSWMM;
using TatukGIS.NDK;

internal class ShapeStorageWriter : PcswmmVectorLayer
{
    internal ShapeStorageWriter(PcswmmVectorLayer source, TBaseProject project)
      : base(source, project)
    {
    }

    protected override TGIS_Shape CreateShapeFor(TObject obj)
    {
      return !this.GetIsProjectBacked() ? this.CreateShape(obj) : this.CreateShapeByType(obj);
    }

    internal override TGIS_Shape BuildShape(TObject obj)
    {
      TGIS_Shape shape = this.AddShape(this.CreateShapeFor(obj));
      // When AddShape returns null the object's data is not copied, and null is passed back to the
      // caller.
      if ((object) shape != null)
        this.FillShapeFromObject(shape, obj);
      return shape;
    }

    public override void SaveData()
    {
      this.GetStorage().SaveLayerTable((PcswmmVectorLayer) this);
    }
}
