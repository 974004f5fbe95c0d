/*
 * Hosts a layer-import favorites list for an import form, and builds the favorite on request from
 * that form's current state.
 */
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Properties;
using PCSWMM.Utility;
using TatukGIS.NDK;

public class ImportLayersControl : FavoriteControl
{
	private ImportToLayers importToLayers;

	public ImportLayersControl(ImportToLayers importForm)
	{
		importToLayers = importForm;
		// favoriteManager is dereferenced without a null check, so it must already exist when this
		// constructor body runs.
		favoriteManager.SetCurrentSource(importForm);
	}

	internal override void InitializeManager()
	{
		favoriteManager = new LayerImportFavoriteManager(this);
		HostedControl(favoriteManager);
		favoriteManager.SetRowHeight(36);
	}

	internal override void InitializeLayout()
	{
	}

	internal override BaseFavorite GetActiveFavorite()
	{
		return importToLayers?.BuildCurrentFavorite(true);
	}

	internal override void OnPopupOpening()
	{
		favoriteManager?.Close();
	}
}
