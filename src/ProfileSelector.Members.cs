using System.Collections.Generic;
using PCSWMM;

/// <summary>
/// Other names under which callers reach the favourites drop-down.
/// </summary>
public partial class ProfileSelector
{
	internal int GetPreferredWidth() => this.PreferredWidth;

	internal FavoriteManager GetManager() => this.favoriteManager;

	internal void SetFavorites(List<BaseFavorite> favorites) => this.LoadFavorites(favorites);

	internal void SelectByName(string name) => this.SelectFavoriteByName(name);

	internal void SelectItem(string name) => this.SelectFavoriteByName(name);
}
