/*
 * Contract for a TatukGIS vector-layer painter with enabled, opacity and scale state, open, save
 * and refresh calls, and per-shape field updates; TryGetLayer returns its layer through an out
 * parameter.
 */
using TatukGIS.NDK;

public interface ILayerPainter
{
	bool IsEnabled();

	void SetEnabled(bool enabled);

	double GetOpacity();

	void SetOpacity(double opacity);

	double GetScale();

	void SetScale(double scale);

	void OpenSubcatchmentFile();

	void Refresh();

	void SaveSubcatchmentFile();

	TGIS_LayerVector GetSubcatchmentLayer();

	bool TryGetLayer(out TGIS_LayerVector layer);

	void ApplyShapeValue(TGIS_Shape shape, FieldCatalog.FieldDefinition field, object value);
}
