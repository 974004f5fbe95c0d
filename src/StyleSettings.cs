/*
 * Holds a set of flags, a text and a style page. The constructor sets IsEnabled true, sets the
 * other flags false and takes the page from the main form's current view model, so the main form
 * must already exist when an instance is created.
 */
using System;

class StyleSettings
{

    // Fields
    internal bool IsLocked;
    internal bool IsHidden;
    internal bool IsSelected;
    internal bool IsDirty;
    internal bool IsEnabled;
    internal bool IsDefault;
    internal string Text;
    internal FavoritePage Style;

    internal StyleSettings()
    {
        this.IsLocked = false;
        this.IsHidden = false;
        this.IsSelected = false;
        this.IsDirty = false;
        this.IsEnabled = true;
        this.IsDefault = false;
        this.Text = string.Empty;
        this.Style = AppContext.MainForm.GIStable.GetViewModel();
    }

    internal void CopyFrom(StyleSettings source)
    {
        this.IsLocked = source.IsLocked;
        this.IsHidden = source.IsHidden;
        this.IsSelected = source.IsSelected;
        this.IsDirty = source.IsDirty;
        this.IsEnabled = source.IsEnabled;
        this.IsDefault = source.IsDefault;
        this.Text = source.Text;
        this.Style = source.Style;
    }

    internal void LoadStyle(string line)
    {
        // Style becomes the page that the favorite store returns for the parsed line, not
        // necessarily the freshly parsed object itself.
        FavoritePage page = FavoritePage.ParseLine(line);
        this.Style = AppContext.MainForm.ModelBridge.FavoriteStore.GetOrAddPage(page);
    } // End Sub
} // End Class
