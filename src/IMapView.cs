/*
 * Map view contract exposing bounds for a DpiScale, the TatukGIS extent, scale, DPI, scale text
 * and an error message.
 */
using System.Drawing;
using TatukGIS.NDK;

public interface IMapView
{
	RectangleF GetBoundsFor(DpiScale scale);

	TGIS_Extent GetExtent();

	double GetScale();

	void SetScale(double scale);

	string GetErrorMessage();

	void SetErrorMessage(string message);

	float DPI { get; }

	string MapScaleText { get; set; }
}
