/*
 * A popup list of favorites that sizes itself to the longest name and group text, and moves the
 * selection with Home, End, Up and Down only onto items whose group passes the main form's current
 * filter. A FavoriteManager is hosted inside the popup, takes its title and commands through
 * AddFavorite, loads values through UpdateFavorite and is closed whenever the popup opens. The
 * preferred width is cached in cachedWidth: LoadFavorites fills it after loading, and
 * PreferredWidth computes it on first read if it is still zero.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM;

public partial class ProfileSelector : PopupListControl
{
	/// <summary>
	/// Zero means not yet computed. LoadFavorites returns early for a null or empty list, so an
	/// earlier width stays.
	/// </summary>
	private int cachedWidth;

	public int PreferredWidth
	{
		get
		{
			if (this.cachedWidth == 0)
			{
				this.ComputePreferredWidth();
			}
			return this.cachedWidth;
		}
	}

	private FormMain formMain;

	private FavoriteManager favoriteManager;

	internal const int ButtonSpacing = 30;

	private const int MinimumWidth = 288;

	public ProfileSelector()
	{
		this.formMain = AppContext.MainForm;
		this.favoriteManager = new FavoriteManager(this);
		this.HostedControl(this.favoriteManager);
	}

	public void ResetState()
	{
	}

	internal void AddFavorite(string name, string command, ButtonStyle style, IFavoriteStore store)
	{
		this.favoriteManager.Title = name;
		this.favoriteManager.SetupCommands(command, style, store);
	}

	internal void UpdateFavorite(string name, string value)
	{
		this.favoriteManager.LoadFavorites(name, value);
	}

	internal override void OnPopupOpening()
	{
		this.favoriteManager.Close();
	}

	internal void LoadFavorites(List<BaseFavorite> favorites)
	{
		this.items.Clear();
		if (favorites == null || favorites.Count == 0)
		{
			return;
		}
		for (int i = 0; i < favorites.Count; i++)
		{
			BaseFavorite favorite = favorites[i];
			this.items.AddItem(new ListItem(favorite));
		}
		this.ComputePreferredWidth();
	}

	private void ComputePreferredWidth()
	{
		// Starting from a fixed sample string means the width never drops below that text's
		// measured width. Exceptions during the scan are swallowed, and whatever was found up to
		// that point is used.
		string longestName = "This is the maximum length of a favorite";
		string longestGroup = string.Empty;
		try
		{
			for (int i = 0; i < this.items.method_2(); i++)
			{
				BaseFavorite favorite = (BaseFavorite)this.items.method_10(i).Value;
				if (favorite.Name.Length > longestName.Length)
				{
					longestName = favorite.Name;
				}
				string groupString = favorite.Group.GroupString;
				// Groups equal to the help caption are not counted toward the width.
				if (groupString != FormMain.HelpCaption() && groupString != null && groupString.Length > longestGroup.Length)
				{
					longestGroup = groupString;
				}
			}
		}
		catch
		{
		}
		float nameWidth = AppHelpers.MeasureTextWidth(longestName, this.Font) + 12.5f;
		float groupWidth;
		if (string.IsNullOrEmpty(longestGroup))
		{
			groupWidth = 1f;
		}
		else
		{
			groupWidth = AppHelpers.MeasureTextWidth(longestGroup, this.Font) + 6f;
		}
		// For example, a 200 px name and an 80 px group with a 17 px scroll bar give 212.5 + 86 +
		// 30 + 17 + 1 = 346.5, truncated to 346, plus 15 = 361. The result is then clamped up to
		// 288 and down to the screen's working width, with the screen limit winning.
		int width = (int)(nameWidth + groupWidth + 30f + (float)SystemInformation.VerticalScrollBarWidth + 1f);
		width += 6 + 9;
		if (width < MinimumWidth)
		{
			width = MinimumWidth;
		}
		Rectangle workingArea = Screen.GetWorkingArea(this);
		if (width > workingArea.Width)
		{
			width = workingArea.Width;
		}
		this.cachedWidth = width;
	}

	internal override void OnHome(PreviewKeyDownEventArgs e)
	{
		// Marking the key as an input key lets the control handle it.
		e.IsInputKey = true;
		if (this.items.method_2() > 0)
		{
			Dictionary<string, bool> filter = this.formMain.GetFilterDictionary(this.favoriteManager.GetMode());
			for (int i = 0; i < this.items.method_2(); i++)
			{
				BaseFavorite favorite = (BaseFavorite)this.items.method_10(i).Value;
				if (favorite.Group.IsCheckedIn(filter))
				{
					this.SelectedIndex(i);
					return;
				}
			}
		}
	}

	internal override void OnEnd(PreviewKeyDownEventArgs e)
	{
		e.IsInputKey = true;
		int index = this.items.method_2() - 1;
		if (index >= 0)
		{
			Dictionary<string, bool> filter = this.formMain.GetFilterDictionary(this.favoriteManager.GetMode());
			while (index >= 0)
			{
				BaseFavorite favorite = (BaseFavorite)this.items.method_10(index).Value;
				if (favorite.Group.IsCheckedIn(filter))
				{
					this.SelectedIndex(index);
					return;
				}
				index--;
			}
		}
	}

	internal override void OnUp(PreviewKeyDownEventArgs e)
	{
		e.IsInputKey = true;
		// The scan starts one above the selection and walks up to the first item that passes the
		// filter; at the top, nothing changes.
		int index = this.SelectedIndex() - 1;
		if (index >= 0 && index < this.items.method_2())
		{
			Dictionary<string, bool> filter = this.formMain.GetFilterDictionary(this.favoriteManager.GetMode());
			while (index >= 0)
			{
				BaseFavorite favorite = (BaseFavorite)this.items.method_10(index).Value;
				if (favorite.Group.IsCheckedIn(filter))
				{
					this.SelectedIndex(index);
					return;
				}
				index--;
			}
		}
	}

	internal override void OnDown(PreviewKeyDownEventArgs e)
	{
		e.IsInputKey = true;
		// With no selection (index -1) the scan starts at item 0 and walks down.
		int index = this.SelectedIndex() + 1;
		if (index >= 0 && index < this.items.method_2())
		{
			Dictionary<string, bool> filter = this.formMain.GetFilterDictionary(this.favoriteManager.GetMode());
			while (index < this.items.method_2())
			{
				BaseFavorite favorite = (BaseFavorite)this.items.method_10(index).Value;
				if (favorite.Group.IsCheckedIn(filter))
				{
					this.SelectedIndex(index);
					return;
				}
				index++;
			}
		}
	}

	/// <summary>
	/// Removes the first item whose text equals name and stops there; nothing happens if there is
	/// no match.
	/// </summary>
	internal void SelectFavoriteByName(string name)
	{
		for (int i = 0; i < this.items.method_2(); i++)
		{
			if (this.items.method_10(i).GetText() == name)
			{
				this.items.RemoveAt(i);
				return;
			}
		}
	}
}
