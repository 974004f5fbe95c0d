/*
 * Runs the favorites list for layer imports. It takes the favorite to save from the hosting
 * control, asks for its name in a popup editor, and also uses that editor for renaming. Labels and
 * tooltips come from localized string ids.
 */
using System;
using System.Collections.Generic;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Utility;

internal class LayerImportFavoriteManager : BaseFavoriteManager
{
	internal string selectedName;

	public LayerImportFavoriteManager(ImportLayersControl control)
		: base(control)
	{
		buttonStyle = ButtonStyle.const_4;
	}

	protected override void ApplyButtonLabels()
	{
		base.ApplyButtonLabels();
		Title = Localizer2.GetLocalizedString("9565");
		// Each tooltip is the command's own text in bold, followed by a localized description.
		AddCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", AddCommand.Properties.Text) + Localizer2.GetLocalizedString("9566");
		RenameCommand.Properties.Text = Localizer2.GetLocalizedString("599");
		RenameCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", RenameCommand.Properties.Text) + Localizer2.GetLocalizedString("9567");
		DeleteCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", DeleteCommand.Properties.Text) + Localizer2.GetLocalizedString("6376");
	}

	protected override void AddFavorite()
	{
		try
		{
			// The favorite comes from the hosting control. Any error while building or saving it
			// is shown in an error dialog instead of being thrown.
			BaseFavorite baseFavorite = favoriteControl.GetActiveFavorite();
			if (baseFavorite != null)
			{
				PromptForName(baseFavorite, true);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	protected override string PromptForName(BaseFavorite favorite, bool isNew)
	{
		string result = null;
		List<BaseFavorite> list = [];
		if (favorite != null)
		{
			// Cleared first so that a new favorite always returns null, because only the rename
			// path sets a name.
			selectedName = null;
			list.Add(favorite);
			FavoriteEditor favoriteEditor = new FavoriteEditor(this, list, isNew, isNew);
			NCommand ncommand = (isNew ? AddCommand : RenameCommand);
			NPopup nPopup = AppContext.MainForm.CreatePopupForCommand(base.TopLevelControl, favoriteEditor, ncommand);
			nPopup.Display();
			MyPopup.lastClickTime = DateTime.Now;
			if (isNew)
			{
				// A new favorite is saved only when the popup closes with OK.
				if (nPopup.CloseResult == PopupCloseResult.OK)
				{
					favoriteEditor.SaveFavorite();
				}
			}
			else
			{
				// When renaming, the entered name is returned however the popup was closed.
				selectedName = favoriteEditor.GetEnteredName();
			}
			favoriteEditor.ReleasePopup();
			result = selectedName;
		}
		return result;
	}
}
