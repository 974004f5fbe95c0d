using System.Collections.Generic;
using PCSWMM;

/// <summary>
/// Other names under which callers reach the favourites drop-down.
/// </summary>
public partial class ProfileSelector
{
	internal int method_26() => this.PreferredWidth;

	internal int GetPreferredWidth() => this.PreferredWidth;

	internal FavoriteManager GetManager() => this.favoriteManager;

	internal void method_27() => this.ResetState();

	internal void method_28(string name, string command, ButtonStyle style, IFavoriteStore store) => this.AddFavorite(name, command, style, store);

	internal void method_29(string name, string value) => this.UpdateFavorite(name, value);

	internal void method_30(List<BaseFavorite> favorites) => this.LoadFavorites(favorites);

	internal void SetFavorites(List<BaseFavorite> favorites) => this.LoadFavorites(favorites);

	internal void SelectByName(string name) => this.SelectFavoriteByName(name);

	internal void SelectItem(string name) => this.SelectFavoriteByName(name);
}
