/*
 * Manages query favorites kept in one INI-style file under the application data folder, with one
 * section per key named "Query_" plus the key. LoadQueries switches the key and rebuilds the
 * favorites from that section. SaveQueries rewrites the section from the current favorites, and
 * adding a favorite saves at once. Selecting a favorite copies its expression into the owning
 * control's text box.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

internal class QueryFavoriteManager : BaseFavoriteManager
{
    internal const string QueryPrefix = "Query";

    private QueryFavoriteControl control;

    private string currentKey;

    [SpecialName]
    private string SectionName()
    {
        // With key "Dam" the section is "Query_Dam".
        return "Query_" + currentKey;
    }

    [SpecialName]
    internal string QueryText()
    {
        // Returns the current key, not a query expression.
        return currentKey;
    }

    public QueryFavoriteManager(QueryFavoriteControl favoriteControl) : base(favoriteControl)
    {
        HelpIndex = 241;
        control = favoriteControl;
        buttonStyle = ButtonStyle.const_7;
    }

    internal override void OnFavoriteSelected(BaseFavorite favorite)
    {
        CaptionTextBox textBox;
        if ((textBox = control?.TextBox()) != null)
        {
            QueryFavorite query;
            if ((query = (favorite as QueryFavorite)) != null)
            {
                textBox.Text = query.Expression();
            }
        }
    }

    protected override void ApplyButtonLabels()
    {
        base.ApplyButtonLabels();
        Title = Localizer2.GetLocalizedString("10978");
        AddCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", AddCommand.Properties.Text) + Localizer2.GetLocalizedString("10979");
        // Favorites are named QueryN by PromptForName and LoadQueries; the rename command is
        // removed from its parent's command list.
        RenameCommand.Parent.Commands.Remove(RenameCommand);
        DeleteCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", DeleteCommand.Properties.Text) + Localizer2.GetLocalizedString("10980");
    }

    /// <summary>
    /// Ignores its arguments and picks the first unused QueryN above the current count: with
    /// Query1, Query2 and Query4 present it tries Query4, then returns Query5.
    /// </summary>
    protected override string PromptForName(BaseFavorite favorite, bool isNew)
    {
        string text;
        int index = favoriteControl.favorites.Count;
        do
        {
            index++;
            text = QueryPrefix + index.ToString();
        }
        while (favoriteControl.favorites.ContainsKey(text));
        return text;
    }

    protected override void AddFavorite()
    {
        int count = favoriteControl.favorites.Count;
        base.AddFavorite();
        // Saves only when the base call actually added a favorite, so a cancelled add writes
        // nothing.
        if (favoriteControl.favorites.Count > count)
        {
            SaveQueries();
        }
    }

    internal void SaveQueries()
    {
        // Nothing is saved before a key is loaded. The section is deleted and rewritten, so
        // entries are renumbered Query1..QueryN in the dictionary's value order.
        if (!string.IsNullOrEmpty(currentKey))
        {
            IniFile iniFile = new IniFile(GetQueryFilePath());
            int index = 0;
            iniFile.DeleteSection(SectionName());
            foreach (QueryFavorite current in favoriteControl.favorites.Values)
            {
                index++;
                iniFile.WriteSetting(SectionName(), "Query" + index.ToString(), current.Expression());
            }
        }
    }

    internal static string GetQueryFilePath()
    {
        string path = System.IO.Path.Combine(AppHelpers.GetAppDataDirectory(), "Query");
        // Ensures the folder exists before the path is returned.
        ProjectFile.EnsureDirectory(path, true);
        return System.IO.Path.Combine(path, "QueryFavorites.txt");
    }

    internal void LoadQueries(string key)
    {
        // The same key returns without reloading; before any key is loaded, a null key also
        // returns here.
        if (key == currentKey)
        {
            return;
        }
        // The key switches and the list is cleared before the file is read, so a failed read
        // leaves the new key with whatever was loaded so far; finally still refreshes the list,
        // and the exception propagates.
        currentKey = key;
        favoriteControl.favorites.Clear();
        try
        {
            string text = GetQueryFilePath();
            if (!string.IsNullOrEmpty(text))
            {
                if (System.IO.File.Exists(text))
                {
                    IniFile iniFile = new IniFile(text);
                    List<string> list = iniFile.ReadSectionLines(SectionName(), 327670L);
                    int count = 0;
                    Dictionary<string, int> dictionary = new Dictionary<string, int>();
                    foreach (string current in list)
                    {
                        if (current.StartsWith("Query"))
                        {
                            // The text after the first '=' is the expression; a line with nothing
                            // before '=' is skipped.
                            int separator = current.IndexOf('=');
                            if (separator > 0)
                            {
                                string expression = current.Substring(separator + 1);
                                // A repeated expression loads once, and only expressions that
                                // ParseQuery turns into at least one condition are kept.
                                if (!dictionary.ContainsKey(expression))
                                {
                                    dictionary.Add(expression, 1);
                                    List<QueryCondition> conditions = FormBuildQuery.ParseQuery(expression);
                                    if (conditions != null && conditions.Count > 0)
                                    {
                                        QueryFavorite favorite = new QueryFavorite(expression);
                                        count++;
                                        // Names are renumbered from Query1 over the kept entries,
                                        // so skipped lines leave no gaps.
                                        favorite.Name = "Query" + count.ToString();
                                        favoriteControl.favorites.Add(favorite.Name, favorite);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        finally
        {
            favoriteControl.RefreshFavorites();
        }
    }
}
