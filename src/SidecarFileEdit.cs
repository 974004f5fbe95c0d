/*
 * Saves the text of a pixel layer's world file at construction. Apply puts the file back by
 * rewriting that text, or by deleting the file if none existed then.
 */
using TatukGIS.NDK;

internal class SidecarFileEdit : EditOperation
{
	private TGIS_LayerPixel layer;

	private string savedText;

	private string worldFilePath;

	internal SidecarFileEdit(TGIS_LayerPixel pixelLayer)
	{
		layer = pixelLayer;
		worldFilePath = WorldFileWriter.GetWorldFilePath(pixelLayer.Path);
		if (System.IO.File.Exists(worldFilePath))
		{
			savedText = System.IO.File.ReadAllText(worldFilePath);
		}
	}

	public override bool Apply()
	{
		if (savedText == null)
		{
			if (System.IO.File.Exists(worldFilePath))
			{
				System.IO.File.Delete(worldFilePath);
			}
		}
		else
		{
			System.IO.File.WriteAllText(worldFilePath, savedText);
		}
		// Reopening the layer makes it read the restored or deleted world file.
		layer.ReOpen();
		return true;
	}

	public override bool HasChanges()
	{
		return true;
	}
}
