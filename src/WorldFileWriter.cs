/*
 * Writes a six-line world file beside a pixel layer's image so the image is placed by a given
 * transform, then reopens the layer. The constructor copies the bitmap size. ApplyTransform maps
 * three pixel-centre points through the transform. WriteFromPoints turns their offsets into affine
 * terms, which WriteWorldFile saves under a name chosen from the image extension.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using TatukGIS.NDK;
using TatukGIS.RTL;

internal class WorldFileWriter : TGIS_FilePixel
{
	private TGIS_LayerPixel pixelLayer;

	internal WorldFileWriter(TGIS_LayerPixel layer)
	{
		pixelLayer = layer;
		FWidth = layer.BitWidth;
		FHeight = layer.BitHeight;
	}

	/// <summary>
	/// Only BMP, JPG, PNG and TIFF pixel layers qualify, and a TIFF flagged as a grid image is
	/// refused.
	/// </summary>
	internal static bool IsWorldFileCapable(TGIS_Layer layer)
	{
		if (layer != null && layer is TGIS_LayerPixel)
		{
			if (layer is TGIS_LayerBMP)
			{
				return true;
			}
			if (layer is TGIS_LayerJPG)
			{
				return true;
			}
			if (layer is TGIS_LayerPNG)
			{
				return true;
			}
			if (layer is TGIS_LayerTIFF && !((TGIS_LayerPixel)layer).IsGridImage)
			{
				return true;
			}
		}
		return false;
	}

	internal void ApplyTransform(TGIS_Transform transform)
	{
		// Without a file path there is nowhere to put the world file, so nothing is done.
		if (pixelLayer != null && !string.IsNullOrEmpty(((TGIS_Layer)pixelLayer).Path))
		{
			TGIS_Extent extent = ((TGIS_Layer)pixelLayer).Extent;
			// With an extent from 0 to 100 and a width of 50 pixels, pixelWidth is 2 and origin X
			// is 1.
			double pixelWidth = (extent.XMax - extent.XMin) / (double)base.Width;
			double pixelHeight = (extent.YMax - extent.YMin) / (double)base.Height;
			// The origin is the centre of the top-left pixel, and right and below are its
			// neighbours one pixel away.
			TGIS_Point origin = new TGIS_Point(extent.XMin + pixelWidth / 2.0, extent.YMax - pixelHeight / 2.0);
			TGIS_Point right = new TGIS_Point(origin.X + pixelWidth, origin.Y);
			TGIS_Point below = new TGIS_Point(origin.X, origin.Y - pixelHeight);
			origin = transform.Transform(origin);
			right = transform.Transform(right);
			below = transform.Transform(below);
			WriteFromPoints(origin, right, below);
			((TGIS_Layer)pixelLayer).ReOpen();
		}
	}

	private void WriteFromPoints(TGIS_Point origin, TGIS_Point right, TGIS_Point below)
	{
		// Without rotation both rotation terms come out 0, and yScale is negative because below
		// lies lower.
		double xScale = right.X - origin.X;
		double yRotation = right.Y - origin.Y;
		double xRotation = below.X - origin.X;
		double yScale = below.Y - origin.Y;
		double originX = origin.X;
		double originY = origin.Y;
		WriteWorldFile(xScale, yRotation, xRotation, yScale, originX, originY);
	}

	private void WriteWorldFile(double xScale, double yRotation, double xRotation, double yScale, double originX, double originY)
	{
		TStrings lines = new TStringList();
		StringBuilder stringBuilder = new StringBuilder();
		// Values use the invariant culture's number format.
		stringBuilder.AppendLine(xScale.ToString(CultureInfo.InvariantCulture));
		stringBuilder.AppendLine(yRotation.ToString(CultureInfo.InvariantCulture));
		stringBuilder.AppendLine(xRotation.ToString(CultureInfo.InvariantCulture));
		stringBuilder.AppendLine(yScale.ToString(CultureInfo.InvariantCulture));
		stringBuilder.AppendLine(originX.ToString(CultureInfo.InvariantCulture));
		stringBuilder.AppendLine(originY.ToString(CultureInfo.InvariantCulture));
		lines.Text = stringBuilder.ToString();
		stringBuilder.Length = 0;
		lines.SaveToFile(GetWorldFilePath(((TGIS_Layer)pixelLayer).Path));
	}

	internal static string GetWorldFilePath(string imagePath)
	{
		string text = Path.GetDirectoryName(imagePath);
		if (!text.EndsWith("\\"))
		{
			text += "\\";
		}
		text += Path.GetFileNameWithoutExtension(imagePath);
		string extension = Path.GetExtension(imagePath);
		// For example, c:\maps\a.png becomes c:\maps\a.pgw, .jpeg becomes .jgw, and unlisted
		// extensions get .tab.
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".jpg") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".jpeg"))
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".bmp"))
			{
				text += ".bpw";
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".png"))
			{
				text += ".pgw";
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".tif") || AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".tiff"))
			{
				text += ".tfw";
			}
			else
			{
				text += ".tab";
			}
		}
		else
		{
			text += ".jgw";
		}
		return text;
	}
}
