/*
 * Hosts a PushFavoriteManager for a FormPushChanges window and supplies that form to the favorite
 * machinery, both as the manager's current source and as the builder of the active favorite.
 */
using PCSWMM;

internal class PushFavoriteControl : FavoriteControl
{
	private FormPushChanges formPushChanges;

	internal FormPushChanges GetFormPushChanges()
	{
		return this.formPushChanges;
	}

	private void SetFormPushChanges(FormPushChanges form)
	{
		this.formPushChanges = form;
	}

	/// <summary>
	/// favoriteManager must already exist here, since SetCurrentSource is called on it without a
	/// null check.
	/// </summary>
	internal PushFavoriteControl(FormPushChanges form)
	{
		this.SetFormPushChanges(form);
		this.favoriteManager.SetCurrentSource(form);
	}

	internal override void InitializeManager()
	{
		this.favoriteManager = new PushFavoriteManager(this);
		this.HostedControl(this.favoriteManager);
		this.favoriteManager.SetRowHeight(36);
	}

	internal override void InitializeLayout()
	{
		base.SetTitle(Localizer2.GetLocalizedString("10837") + "...");
		base.SetSubtitle(Localizer2.GetLocalizedString("10838") + "...");
	}

	/// <summary>
	/// A missing form yields null; otherwise the favorite comes from form.CreateFavorite on every
	/// call.
	/// </summary>
	internal override BaseFavorite GetActiveFavorite()
	{
		FormPushChanges form = this.GetFormPushChanges();
		if (form == null)
		{
			return null;
		}
		return form.CreateFavorite();
	}

	/// <summary>
	/// Opening the popup closes the manager when one exists.
	/// </summary>
	internal override void OnPopupOpening()
	{
		BaseFavoriteManager manager = this.favoriteManager;
		if (manager == null)
		{
			return;
		}
		manager.Close();
	}
}
