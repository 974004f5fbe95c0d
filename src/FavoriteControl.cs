/*
 * Popup list of favorites kept in a dictionary by name, ignoring case. RebuildFavorites refills
 * the list from a dictionary with only the favorites that pass a filter, then captions the list
 * with the title when nothing is listed or with the subtitle otherwise. Subclasses supply the
 * manager, the layout and the active favorite through virtual hooks, which the constructor calls
 * in order.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

public class FavoriteControl : PopupListControl
{
	internal string GetTitle()
	{
		return this.title;
	}

	internal void SetTitle(string value)
	{
		this.title = value;
	}

	internal string GetSubtitle()
	{
		return this.subtitle;
	}

	internal void SetSubtitle(string value)
	{
		this.subtitle = value;
	}

	internal bool GetIsRefreshed()
	{
		return this.isRefreshed;
	}

	private void SetIsRefreshed(bool value)
	{
		this.isRefreshed = value;
	}

	public FavoriteControl()
	{
		this.favorites = new Dictionary<string, BaseFavorite>(StringComparer.InvariantCultureIgnoreCase);
		base.SizeChanged += this.FavoriteControl_SizeChanged;
		// These virtual calls run before any subclass constructor body, so overrides must not rely
		// on fields that body sets.
		this.InitializeManager();
		this.InitializeLayout();
	}

	internal virtual void InitializeManager()
	{
	}

	private void FavoriteControl_SizeChanged(object sender, EventArgs e)
	{
		if (this.favoriteManager != null)
		{
			this.favoriteManager.Width = base.Width;
		}
	}

	internal virtual void InitializeControls()
	{
	}

	internal virtual void InitializeLayout()
	{
	}

	internal virtual void RefreshFavorites()
	{
		// A null filter is handed to each favorite's MatchesFilter.
		this.RebuildFavorites(this.favorites, null);
	}

	internal void RebuildFavorites(Dictionary<string, BaseFavorite> source, Dictionary<string, int> filter)
	{
		this.items.Clear();
		if (source != null && source.Count > 0)
		{
			foreach (BaseFavorite baseFavorite in source.Values)
			{
				if (baseFavorite.MatchesFilter(filter))
				{
					ListItem item = new ListItem(baseFavorite);
					item.SetText(baseFavorite.GetDisplayName());
					this.items.AddItem(item);
				}
			}
		}
		if (this.items.method_2() == 0)
		{
			this.Caption(this.GetTitle());
		}
		else
		{
			this.Caption(this.GetSubtitle());
		}
		base.Invalidate();
		this.SetIsRefreshed(true);
	}

	internal void SelectFavorite(BaseFavorite favorite)
	{
		if (favorite == null)
		{
			this.SelectedIndex(-1);
			return;
		}
		// Selects the first listed favorite that IsDuplicateOf reports as matching; -1 clears the
		// selection when none matches or favorite is null.
		int index = -1;
		for (int i = 0; i < this.items.method_2(); i++)
		{
			if (((BaseFavorite)this.items.method_10(i).Value).IsDuplicateOf(favorite))
			{
				index = i;
				break;
			}
		}
		this.SelectedIndex(index);
	}

	internal void ReplaceFavorite(BaseFavorite favorite)
	{
		if (favorite == null)
		{
			return;
		}
		// Replaces the first item whose favorite name matches, ignoring case and surrounding
		// whitespace; nothing is added when no name matches.
		for (int i = 0; i < this.items.method_2(); i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(((BaseFavorite)this.items.method_10(i).Value).Name, favorite.Name))
			{
				this.items.method_10(i).Value = favorite;
				break;
			}
		}
	}

	internal virtual BaseFavorite GetActiveFavorite()
	{
		return null;
	}

	internal Dictionary<string, BaseFavorite> favorites;

	internal BaseFavoriteManager favoriteManager;

	private string title;

	private string subtitle;

	private bool isRefreshed;
}
