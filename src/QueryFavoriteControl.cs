/*
 * Drop-down favorites control that links a query text box on the area-weighting form to a
 * QueryFavoriteManager. It remembers the typed text for each query key, so switching back to a key
 * restores that key's text.
 */
using PCSWMM;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

internal class QueryFavoriteControl : FavoriteControl
{
    private FormAreaWeighting areaWeightingForm;

    private CaptionTextBox captionTextBox;

    /// <summary>
    /// Maps a query key to the text that was in the text box when that key was left.
    /// </summary>
    private Dictionary<string, string> textByKey;

    [SpecialName]
    internal CaptionTextBox TextBox()
    {
        return captionTextBox;
    }

    [SpecialName]
    private void SetTextBox(CaptionTextBox textBox)
    {
        captionTextBox = textBox;
    }

    internal QueryFavoriteControl(FormAreaWeighting form, CaptionTextBox textBox)
    {
        areaWeightingForm = form;
        favoriteManager.SetCurrentSource(form);
        SetTextBox(textBox);
        textByKey = new Dictionary<string, string>();
    }

    /// <summary>
    /// Order matters: the current key's text is cached before LoadQueries changes the key, then the
    /// new key's cached text is restored, or the box is cleared if none is cached. Empty text is
    /// never cached, so an older entry for that key survives.
    /// </summary>
    internal void SelectFavorite(string key)
    {
        QueryFavoriteManager manager;
        if ((manager = (favoriteManager as QueryFavoriteManager)) != null)
        {
            if (!string.IsNullOrEmpty(manager.QueryText()) && !string.IsNullOrEmpty(TextBox().Text))
            {
                textByKey[manager.QueryText()] = TextBox().Text;
            }
            manager.LoadQueries(key);
            if (textByKey.ContainsKey(key))
            {
                TextBox().Text = textByKey[key];
                return;
            }
            TextBox().Text = null;
        }
    }

    internal override void InitializeManager()
    {
        favoriteManager = new QueryFavoriteManager(this);
        this.HostedControl(favoriteManager);
        favoriteManager.SetRowHeight(36);
    }

    internal override void InitializeLayout()
    {
    }

    internal override BaseFavorite GetActiveFavorite()
    {
        // Null when no form was supplied.
        return areaWeightingForm?.GetQueryFavorite();
    }

    internal override void OnPopupOpening()
    {
        base.OnPopupOpening();
        if (favoriteManager != null)
        {
            // Close rebuilds the rows and resets the size, so it runs before the widening.
            favoriteManager.Close();
            // Widens the popup to at least the control's width; it is never narrowed here.
            if (favoriteManager.Width < Width)
            {
                favoriteManager.Width = Width;
            }
        }
    }
}
