/*
 * Favorite control for the area-weighting form; it hosts a toolbar manager and asks the form to
 * build the favorite that stands for the form's current state.
 */
using PCSWMM;
using System.Windows.Forms;

internal class AreaWeightingFavoriteControl : FavoriteControl
{
	public AreaWeightingFavoriteControl(FormAreaWeighting formAreaWeighting)
	{
		this.formAreaWeighting = formAreaWeighting;
		// The base constructor has already run InitializeManager, so favoriteManager exists by
		// this point.
		this.favoriteManager.SetCurrentSource(formAreaWeighting);
	}

	internal override void InitializeManager()
	{
		this.favoriteManager = new FavoriteToolbar(this);
		this.HostedControl(this.favoriteManager);
		this.favoriteManager.SetRowHeight(36);
	}

	internal override void InitializeLayout()
	{
	}

	internal override BaseFavorite GetActiveFavorite()
	{
		if (this.formAreaWeighting == null)
		{
			return null;
		}
		return this.formAreaWeighting.CreateCurrentFavorite();
	}

	internal override void OnPopupOpening()
	{
		if (this.favoriteManager != null)
		{
			this.favoriteManager.Close();
		}
	}

	private FormAreaWeighting formAreaWeighting;
}
