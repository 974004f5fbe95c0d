/*
 * Carries the favorite just written to disk to the popup's saved-event handlers.
 */
using PCSWMM.User_Controls;
using System;

internal class FavoriteSavedEventArgs : EventArgs
{
    internal TExpressionFavorite Favorite;

    internal FavoriteSavedEventArgs(TExpressionFavorite favorite)
    {
        this.Favorite = favorite;
    }
}
