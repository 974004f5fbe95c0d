/*
 * Shows the user's saved label-setting favorites in a popup list and lets them store the current
 * layer's label settings under a name. The favorites live in a static, case-insensitive
 * dictionary. The first instance loads it from an XML file in the app-data directory, and
 * SaveFavorites writes it back only when it has been marked dirty. On opening, the popup captures
 * the layer's current settings into currentFavorite. RefreshFavoriteItems lists only favorites
 * whose tags all exist in the index built by BuildFavoriteIndex. EditSelectedFavorite names
 * currentFavorite and adds it, asking before it overwrites an existing name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;
using System.Xml;

using Nevron.UI.WinForm.Controls;
using PCSWMM;

public class LabelFavoritesControl : PopupListControl
{
    /// <summary>
    /// Shared by all instances and keyed by favorite name, ignoring case; favoritesDirty is the
    /// only gate that lets SaveFavorites write the file.
    /// </summary>
    internal static Dictionary<string, FavoriteEntry> Favorites;
    private static bool favoritesDirty;

    private LabelFavoriteManager favoriteManager;

    private BaseLayerProperties layerProperties;

    /// <summary>
    /// Filled in OnPopupOpening from the layer's current label settings; it is what
    /// EditSelectedFavorite names and stores.
    /// </summary>
    private FavoriteEntry currentFavorite;

    /// <summary>
    /// Maps each column name to its first position in the last non-empty list given to
    /// BuildFavoriteIndex; while it is still null, RefreshFavoriteItems filters nothing.
    /// </summary>
    private Dictionary<string, int> fieldIndex;


    public LabelFavoritesControl(BaseLayerProperties properties)
    {
        this.layerProperties = properties;
        this.favoriteManager = new LabelFavoriteManager(this);
        this.HostedControl(this.favoriteManager);
        this.favoriteManager.SetRowHeight(AppHelpers.ScaleVertical(36));
        // The file is read only while the static dictionary is still null, so later instances
        // reuse the loaded set.
        if (Favorites == null)
        {
            this.LoadFavorites();
        }
        SizeChanged += LabelFavoritesControl_SizeChanged;

    }

    private void LabelFavoritesControl_SizeChanged(object sender, EventArgs e)
    {
        favoriteManager.Width = this.Width;
    }
    internal override void OnPopupOpening()
    {
        // Adding a favorite is allowed only when the layer's current settings could be captured
        // into currentFavorite; the list is rebuilt on every opening.
        if (this.layerProperties.TryBuildLabelSettings(out this.currentFavorite))
        {
            this.favoriteManager.SetAddEnabled(true);
        }
        else
        {
            this.favoriteManager.SetAddEnabled(false);
        }
        this.favoriteManager.RebuildItems();
    }

    internal void SelectFavorite(FavoriteEntry favorite)
    {
        // A null favorite clears the selection; a favorite matching no item also ends up at index
        // -1.
        if (favorite == null)
        {
            this.SelectedIndex(-1);
            return;
        }
        int index = -1;
        for (int i = 0; i < this.items.GetCount(); i++)
        {
            if (((FavoriteEntry)this.items.GetItem(i).Value).IsSameAs(favorite))
            {
                index = i;
                break;
            }
        }
        this.SelectedIndex(index);
    }
    internal void BuildFavoriteIndex(List<ColumnInfo2> columnList)
    {
        // A null or empty list leaves any earlier index in place; duplicate column names keep the
        // index of their first occurrence.
        if (columnList != null && columnList.Count > 0)
        {
            if (this.fieldIndex == null)
            {
                this.fieldIndex = new Dictionary<string, int>();
            }
            else
            {
                this.fieldIndex.Clear();
            }
            for (int i = 0; i < columnList.Count; i++)
            {
                if (!this.fieldIndex.ContainsKey(columnList[i].name))
                {
                    this.fieldIndex.Add(columnList[i].name, i);
                }
            }
        }
    }
    internal void RefreshFavoriteItems()
    {
        this.items.Clear();
        if (Favorites != null && Favorites.Count > 0)
        {
            foreach (FavoriteEntry favorite in Favorites.Values)
            {
                if (this.fieldIndex != null)
                {
                    bool flag = true;
                    // A favorite is shown only if every tag names an indexed column, so favorites
                    // that need fields missing from this layer are hidden.
                    for (int i = 0; i < favorite.Tags.Count; i++)
                    {
                        if (!this.fieldIndex.ContainsKey(favorite.Tags[i]))
                        {
                            flag = false;
                            break;
                        }
                    }
                    if (!flag)
                    {
                        continue;
                    }
                }
                ListItem item = new ListItem(favorite);
                item.SetText(favorite.Name);
                this.items.Add(item);
            }
        }
        // The caption switches between two localized strings depending on whether any favorite
        // passed the filter.
        if (this.items.GetCount() == 0)
        {
            this.Caption(Localizer2.GetLocalizedString("8582"));
        }
        else
        {
            this.Caption(Localizer2.GetLocalizedString("8583"));
        }
        this.Invalidate();
    }
    internal void MarkFavoritesDirty()
    {
        favoritesDirty = true;
    }
    private void LoadFavorites()
    {
        // Case-insensitive keys make "Blue" and "blue" the same favorite, both here and in the
        // later ContainsKey and Remove calls.
        Favorites = new Dictionary<string, FavoriteEntry>(StringComparer.InvariantCultureIgnoreCase);
        string text = LabelFavoritesControl.GetFavoritesFilePath();
        if (File.Exists(text))
        {
            FileStream fileStream = null;
            XmlReader xmlReader = null;
            try
            {
                fileStream = new FileStream(text, FileMode.Open, FileAccess.Read);
                XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
                xmlReaderSettings.IgnoreComments = true;
                xmlReaderSettings.IgnoreWhitespace = true;
                xmlReaderSettings.CloseInput = true;
                xmlReader = XmlReader.Create(fileStream, xmlReaderSettings);
                char[] separator = new char[]
                {
                    ','
                };
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "favorite")
                    {
                        // Each "favorite" element becomes one entry; the attribute names match
                        // those written by SaveFavorites, and unknown attributes are ignored.
                        FavoriteEntry favorite = new FavoriteEntry(null);
                        if (xmlReader.HasAttributes)
                        {
                            while (xmlReader.MoveToNextAttribute())
                            {
                                if (xmlReader.Name == "id")
                                {
                                    favorite.Name = xmlReader.Value;
                                }
                                else if (xmlReader.Name == "expression")
                                {
                                    favorite.SetDescription(xmlReader.Value);
                                }
                                else if (xmlReader.Name == "bgcolor")
                                {
                                    // Accepts "rgb(10,20,30)": text after "(" gives "10,20,30)",
                                    // cutting at ")" gives "10,20,30", and the three parts become
                                    // the colour; any other part count leaves Color unchanged.
                                    string rgbText = xmlReader.Value;
                                    int num = rgbText.IndexOf('(');
                                    if (num > 0)
                                    {
                                        rgbText = rgbText.Substring(num + 1);
                                    }
                                    num = rgbText.IndexOf(')');
                                    if (num > 0)
                                    {
                                        rgbText = rgbText.Substring(0, num);
                                    }
                                    string[] array = rgbText.Split(separator);
                                    if (array.Length == 3)
                                    {
                                        int red = AppHelpers.ToIntOrZero(array[0]);
                                        int green = AppHelpers.ToIntOrZero(array[1]);
                                        int blue = AppHelpers.ToIntOrZero(array[2]);
                                        // A component outside 0–255 makes Color.FromArgb throw;
                                        // the catch below then ends the read, and the entries
                                        // already added are kept.
                                        favorite.Color = Color.FromArgb(red, green, blue);
                                    }
                                }
                                else if (xmlReader.Name == "fontsize")
                                {
                                    favorite.Padding = AppHelpers.ToIntOrZero(xmlReader.Value);
                                }
                                else if (xmlReader.Name == "rotate")
                                {
                                    favorite.Weight = AppHelpers.ToIntOrZero(xmlReader.Value);
                                }
                                else if (xmlReader.Name == "alignment")
                                {
                                    favorite.Rank = AppHelpers.ToIntOrZero(xmlReader.Value);
                                }
                                else if (xmlReader.Name == "outline")
                                {
                                    favorite.IsVisible = AppHelpers.ToBoolOrFalse(xmlReader.Value);
                                }
                                else if (xmlReader.Name == "overlap")
                                {
                                    favorite.IsEditable = AppHelpers.ToBoolOrFalse(xmlReader.Value);
                                }
                                else if (xmlReader.Name == "duplicate")
                                {
                                    favorite.IsLocked = AppHelpers.ToBoolOrFalse(xmlReader.Value);
                                }
                            }
                            // Entries without a name are dropped, and for a repeated name the
                            // first one read wins.
                            if (!string.IsNullOrEmpty(favorite.Name) && !Favorites.ContainsKey(favorite.Name))
                            {
                                Favorites.Add(favorite.Name, favorite);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AppHelpers.ShowErrorDialog(e, null);
            }
            finally
            {
                // The reader was created with CloseInput, so closing it also closes the stream;
                // the stream is closed directly only when the reader was never created.
                if (xmlReader != null)
                {
                    xmlReader.Close();
                    xmlReader = null;
                }
                else if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }
    }


    private static string GetFavoritesFilePath()
    {
        string text = AppHelpers.GetAppDataDirectory();
        // Appends a backslash only when the directory lacks one, so the file name is never joined
        // without a separator.
        if (!text.EndsWith("\\"))
        {
            text += "\\";
        }
        text += "Label favorites.xml";
        return text;
    }
    internal static void SaveFavorites()
    {
        // Nothing is written unless some change marked the set dirty, and an empty or unloaded set
        // never overwrites the file.
        if (favoritesDirty && Favorites != null && Favorites.Count != 0)
        {
            XmlWriter xmlWriter = null;
            try
            {
                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
                xmlWriterSettings.CloseOutput = true;
                xmlWriterSettings.Indent = true;
                xmlWriter = XmlWriter.Create(LabelFavoritesControl.GetFavoritesFilePath(), xmlWriterSettings);
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("favorites");
                using (Dictionary<string, FavoriteEntry>.ValueCollection.Enumerator enumerator = Favorites.Values.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        FavoriteEntry favorite = enumerator.Current;
                        xmlWriter.WriteStartElement("favorite");
                        xmlWriter.WriteAttributeString("id", favorite.Name);
                        xmlWriter.WriteAttributeString("expression", favorite.GetDescription());
                        // The colour is written in the same "rgb(r,g,b)" form that LoadFavorites
                        // parses; the booleans are written with bool.ToString as "True" or
                        // "False".
                        xmlWriter.WriteAttributeString("bgcolor", string.Format("rgb({0},{1},{2})", favorite.Color.R, favorite.Color.G, favorite.Color.B));
                        xmlWriter.WriteAttributeString("fontsize", favorite.Padding.ToString());
                        xmlWriter.WriteAttributeString("rotate", favorite.Weight.ToString());
                        xmlWriter.WriteAttributeString("alignment", favorite.Rank.ToString());
                        xmlWriter.WriteAttributeString("outline", favorite.IsVisible.ToString());
                        xmlWriter.WriteAttributeString("overlap", favorite.IsEditable.ToString());
                        xmlWriter.WriteAttributeString("duplicate", favorite.IsLocked.ToString());
                        xmlWriter.WriteEndElement();
                    }
                }
                // A metadata element with creator and creation details follows the favorites
                // inside the root element; LoadFavorites reads only "favorite" elements, so it
                // skips this block.
                xmlWriter.WriteStartElement("metadata");
                xmlWriter.WriteStartElement("creator");
                xmlWriter.WriteAttributeString("name", "PCSWMM");
                xmlWriter.WriteAttributeString("version", FormWelcome.GetFileVersion());
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("created");
                xmlWriter.WriteAttributeString("date", DateTime.Now.ToString());
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
            }
            catch (Exception e)
            {
                AppHelpers.ShowErrorDialog(e, null);
            }
            finally
            {
                AppHelpers.ResetCursor();
                if (xmlWriter != null)
                {
                    xmlWriter.Close();
                }
            }
        }
    }
    internal void EditSelectedFavorite()
    {
        try
        {
            // Without captured settings from OnPopupOpening there is nothing to store, and the
            // method does nothing.
            if (this.currentFavorite != null)
            {
                FormInput formInput = new FormInput(AppContext.MainForm, this.favoriteManager.Title, Localizer2.GetLocalizedString("22"));
                formInput.InputText = this.currentFavorite.Name;
                formInput.RequireInput = true;
                formInput.AllowMultiline = false;
                DialogResult dialogResult = formInput.ShowDialog();
                string text = formInput.InputText;
                formInput.Dispose();
                // Anything other than OK cancels without changing the dictionary.
                if (dialogResult != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                // An existing name, matched ignoring case, needs a Yes to overwrite; after the old
                // entry is removed, any list item that held it is pointed at currentFavorite so
                // the list does not keep the replaced object.
                if (Favorites.ContainsKey(text))
                {
                    if (FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("1302"), text), this.favoriteManager.Title, MessageButtons.YesNo, MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
                    {
                        return;
                    }
                    Favorites.Remove(text);
                    for (int i = 0; i < this.items.GetCount(); i++)
                    {
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(((FavoriteEntry)this.items.GetItem(i).Value).Name, text))
                        {
                            this.items.GetItem(i).Value = this.currentFavorite;
                            break;
                        }
                    }
                }
                // The entry is renamed before it is added, so the dictionary key and Name agree;
                // marking the set dirty lets the next SaveFavorites write it out.
                this.currentFavorite.Name = text;
                Favorites.Add(this.currentFavorite.Name, this.currentFavorite);
                this.favoriteManager.AddOrSelectFavorite(this.currentFavorite);
                this.MarkFavoritesDirty();
            }
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
    }
}
