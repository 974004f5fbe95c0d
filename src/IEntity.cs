/*
 * Identified entity with name and key accessors that finds its TObject and applies a shape.
 */
using PCSWMM;

internal interface IEntity : IIdentified
{
	string GetName();

	void SetName(string name);

	string GetKey();

	void SetKey(string key);

	TObject FindObject(TProject project);

	void ApplyShape(TatukGIS.NDK.TGIS_Shape shape);
}
