/*
 * Keeps a shared set of table, graph and profile favorites in one file in the application data
 * folder, and merges that set into the main form's local favorite collections. The three
 * dictionaries cache the file: LoadShared clears and refills them, AddShared and RemoveShared edit
 * them, and SaveShared writes them back. Both toggle methods therefore load first, then edit, then
 * save only when something changed. SyncIfChanged compares the file's write time with the time
 * recorded at the last load or save. When the file is newer it reloads, replaces the local copies
 * of shared entries and refreshes the views.
 */
using PCSWMM;
using PCSWMM.User_Controls;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

internal class SharedFavoriteManager
{
    /// <summary>
    /// Created on the first call to Instance(), which checks and assigns it without locking.
    /// </summary>
    private static SharedFavoriteManager instance;
    /// <summary>
    /// Keys compare case-insensitively, so "Flow" and "flow" name the same shared entry, and
    /// AddShared replaces one with the other.
    /// </summary>
    private Dictionary<string, GraphFavorite> graphFavorites;
    private Dictionary<string, FavoriteTable> tableFavorites;
    private Dictionary<string, TProfileFavorite> profileFavorites;
    private FormMain formMain;
    /// <summary>
    /// Write time of the shared file at the last successful load or save. It starts at
    /// DateTime.MinValue, so an existing file counts as newer on the first SyncIfChanged check.
    /// </summary>
    private DateTime lastWriteTime;
    /// <summary>
    /// Set when LoadShared throws while the file exists, and both toggle methods then stop before
    /// editing. If the file does not exist when loading fails, this stays false and saving goes
    /// ahead.
    /// </summary>
    private bool loadFailed;

    private SharedFavoriteManager()
    {
        // The main form is captured once, and the merge and sync steps read and change its
        // favorite collections.
        this.formMain = AppContext.MainForm;
        this.graphFavorites = new Dictionary<string, GraphFavorite>(StringComparer.InvariantCultureIgnoreCase);
        this.tableFavorites = new Dictionary<string, FavoriteTable>(StringComparer.InvariantCultureIgnoreCase);
        this.profileFavorites = new Dictionary<string, TProfileFavorite>(StringComparer.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// The confirmation text depends on the current shared state. After confirmation, IsShared is
    /// flipped and the favorite is added to or removed from the freshly loaded shared set. Returns
    /// true only when the set changed. A declined prompt, a failed load, a declined overwrite or an
    /// exception returns false.
    /// </summary>
    internal bool ToggleShared(BaseFavorite favorite)
    {
        if (favorite == null)
        {
            return false;
        }
        try
        {
            string x;
            if (favorite.IsShared)
            {
                x = Localizer2.GetLocalizedString("10824");
            }
            else
            {
                x = Localizer2.GetLocalizedString("10825");
            }
            // The localized text is a format string, and the favorite name fills its {0}.
            x = string.Format(x, favorite.Name);
            if (FormMessage.ShowTextWithKindAndIcon(x, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
            {
                return false;
            }
            // Reloading before the edit keeps entries written to the file since the last load when
            // the file is rewritten.
            this.LoadShared();
            if (this.loadFailed)
            {
                return false;
            }
            // The flag is flipped first, so the branch below acts on the new state.
            favorite.IsShared = !favorite.IsShared;
            bool e;
            if (favorite.IsShared)
            {
                e = this.AddShared(favorite, true);
            }
            else
            {
                e = this.RemoveShared(favorite);
            }
            if (e)
            {
                this.SaveShared();
            }
            return e;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return false;
        }
    }

    /// <summary>
    /// Each favorite's IsShared flag has already been set by the caller and is applied as it
    /// stands, without flipping. Additions skip the overwrite prompt, so a shared entry with the
    /// same name is replaced silently. The file is saved once, after the loop, if any item changed
    /// the set. A null or empty list returns false without loading.
    /// </summary>
    internal bool ToggleSharedList(List<BaseFavorite> favorites)
    {
        bool e = false;
        bool result;
        if (favorites != null && favorites.Count != 0)
        {
            try
            {
                this.LoadShared();
                if (this.loadFailed)
                {
                    return false;
                }
                foreach (BaseFavorite current in favorites)
                {
                    if (current.IsShared)
                    {
                        if (this.AddShared(current, false))
                        {
                            e = true;
                        }
                    }
                    else
                    {
                        if (this.RemoveShared(current))
                        {
                            e = true;
                        }
                    }
                }
                if (e)
                {
                    this.SaveShared();
                }
                result = e;
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
                result = false;
            }
            return result;
        }

        return false;
    }

    /// <summary>
    /// Removes by name from the dictionary that matches the favorite's runtime type, tested in the
    /// order table, profile, graph. Returns true only if an entry with that name existed. Any other
    /// type returns false.
    /// </summary>
    private bool RemoveShared(BaseFavorite favorite)
    {
        bool e = false;
        FavoriteTable table;
        TProfileFavorite profileFavorite;
        GraphFavorite graph;
        if ((table = (favorite as FavoriteTable)) != null)
        {
            if (this.tableFavorites.ContainsKey(table.Name))
            {
                this.tableFavorites.Remove(table.Name);
                e = true;
            }
        }
        else
        {
            if ((profileFavorite = (favorite as TProfileFavorite)) != null)
            {
                if (this.profileFavorites.ContainsKey(profileFavorite.Name))
                {
                    this.profileFavorites.Remove(profileFavorite.Name);
                    e = true;
                }
            }
            else
            {
                if ((graph = (favorite as GraphFavorite)) != null)
                {
                    if (this.graphFavorites.ContainsKey(graph.Name))
                    {
                        this.graphFavorites.Remove(graph.Name);
                        e = true;
                    }
                }
            }
        }
        return e;
    }

    /// <summary>
    /// Stores the favorite under its name and replaces any entry already there. When an entry
    /// exists and confirmOverwrite is true, the user is asked first with the message for that kind.
    /// A "No" returns false and leaves the set unchanged. An unrecognised type also returns false.
    /// </summary>
    private bool AddShared(BaseFavorite favorite, bool confirmOverwrite = true)
    {
        bool e = false;
        FavoriteTable table;
        TProfileFavorite profileFavorite;
        GraphFavorite graph;
        if ((table = (favorite as FavoriteTable)) != null)
        {
            if (this.tableFavorites.ContainsKey(table.Name))
            {
                if (confirmOverwrite && !ConfirmAction("7912", table.Name))
                {
                    return false;
                }
            }
            this.tableFavorites[table.Name] = table;
            e = true;
        }
        else
        {
            if ((profileFavorite = (favorite as TProfileFavorite)) != null)
            {
                if (this.profileFavorites.ContainsKey(profileFavorite.Name))
                {
                    if (confirmOverwrite && !ConfirmAction("5874", profileFavorite.Name))
                    {
                        return false;
                    }
                }
                this.profileFavorites[profileFavorite.Name] = profileFavorite;
                e = true;
            }
            else
            {
                if ((graph = (favorite as GraphFavorite)) != null)
                {
                    if (this.graphFavorites.ContainsKey(graph.Name))
                    {
                        if (confirmOverwrite && !ConfirmAction("5177", graph.Name))
                        {
                            return false;
                        }
                    }
                    this.graphFavorites[graph.Name] = graph;
                    e = true;
                }
            }
        }
        return e;
    }

    /// <summary>
    /// Does nothing when the file time cannot be read or is not newer than lastWriteTime.
    /// RemoveSharedFromLocal must run after LoadShared so it deletes the names in the new file. It
    /// must also run before MergeIntoLocal, because the merge skips names already present and would
    /// otherwise keep the old objects.
    /// </summary>
    internal void SyncIfChanged()
    {
        DateTime dateTime;
        if (this.TryGetFileTime(out dateTime) && dateTime > this.lastWriteTime)
        {
            this.LoadShared();
            this.RemoveSharedFromLocal();
            this.MergeIntoLocal();
            // After the local collections are replaced, each view is given again the name of the
            // favorite it currently shows.
            this.formMain.HydraulicPanel.SetProfileName(this.formMain.HydraulicPanel.method_115());
            this.formMain.GIStable.SelectFavorite(this.formMain.GIStable.SelectedFavoriteName);
            this.formMain.Graph.LoadFavoriteByName(this.formMain.Graph.GetControlText());
            this.formMain.Graph.gclass69_0.Reset();
        }
    }

    /// <summary>
    /// Deletes from each local collection every key that is in the freshly loaded shared set, then
    /// clears IsShared on the local entries that remain. For example, if the file now holds only
    /// "A" while the local graphs hold shared "A" and shared "B", then "A" is deleted so the merge
    /// can re-add it, and "B" stays as a plain local favorite. Profiles are skipped when no project
    /// is active.
    /// </summary>
    private void RemoveSharedFromLocal()
    {
        Dictionary<string, FavoriteTable> localTables = this.formMain.GetDefaultSettings();
        using (Dictionary<string, FavoriteTable>.Enumerator enumerator = this.tableFavorites.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, FavoriteTable> current = enumerator.Current;
                if (localTables.ContainsKey(current.Key))
                {
                    localTables.Remove(current.Key);
                }
            }
        }
        using (Dictionary<string, FavoriteTable>.ValueCollection.Enumerator enumerator2 = localTables.Values.GetEnumerator())
        {
            while (enumerator2.MoveNext())
            {
                FavoriteTable current2 = enumerator2.Current;
                if (current2.IsShared)
                {
                    current2.IsShared = false;
                }
            }
        }

        Dictionary<string, GraphFavorite> localGraphs = this.formMain.GetGraphFavorites();
        using (Dictionary<string, GraphFavorite>.Enumerator enumerator3 = this.graphFavorites.GetEnumerator())
        {
            while (enumerator3.MoveNext())
            {
                KeyValuePair<string, GraphFavorite> current3 = enumerator3.Current;
                if (localGraphs.ContainsKey(current3.Key))
                {
                    localGraphs.Remove(current3.Key);
                }
            }
        }
        using (Dictionary<string, GraphFavorite>.ValueCollection.Enumerator enumerator4 = localGraphs.Values.GetEnumerator())
        {
            while (enumerator4.MoveNext())
            {
                GraphFavorite graph = enumerator4.Current;
                if (graph.IsShared)
                {
                    graph.IsShared = false;
                }
            }
        }

        Dictionary<string, TProfileFavorite> profiles = this.formMain.GetActiveProject()?.Profiles;
        if (profiles != null)
        {
            using (Dictionary<string, TProfileFavorite>.Enumerator enumerator5 = this.profileFavorites.GetEnumerator())
            {
                while (enumerator5.MoveNext())
                {
                    KeyValuePair<string, TProfileFavorite> current5 = enumerator5.Current;
                    if (profiles.ContainsKey(current5.Key))
                    {
                        profiles.Remove(current5.Key);
                    }
                }
            }
            using (Dictionary<string, TProfileFavorite>.ValueCollection.Enumerator enumerator6 = profiles.Values.GetEnumerator())
            {
                while (enumerator6.MoveNext())
                {
                    TProfileFavorite profileFavorite = enumerator6.Current;
                    if (profileFavorite.IsShared)
                    {
                        profileFavorite.IsShared = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns false with DateTime.MinValue when the file is missing, and also when probing it
    /// throws, since the exception is swallowed.
    /// </summary>
    private bool TryGetFileTime(out DateTime fileTime)
    {
        try
        {
            string text = this.GetSharedFilePath();
            if (File.Exists(text))
            {
                FileInfo fileInfo = new FileInfo(text);
                fileTime = fileInfo.LastWriteTime;
                return true;
            }
        }
        catch
        {
        }
        fileTime = DateTime.MinValue;
        return false;
    }

    /// <summary>
    /// Unlike SyncIfChanged, local copies are not removed first, so a local entry whose name is
    /// also shared keeps the local object.
    /// </summary>
    internal void Reload()
    {
        this.LoadShared();
        this.MergeIntoLocal();
    }

    /// <summary>
    /// Marks each shared object as shared and adds it locally only where its name is free. A local
    /// entry with the same name stays in place, and the shared object is still flagged.
    /// </summary>
    private void MergeIntoLocal()
    {
        foreach (KeyValuePair<string, FavoriteTable> current in this.tableFavorites)
        {
            current.Value.IsShared = true;
            if (!this.formMain.GetDefaultSettings().ContainsKey(current.Key))
            {
                this.formMain.GetDefaultSettings().Add(current.Key, current.Value);
            }
        }
        foreach (KeyValuePair<string, GraphFavorite> current2 in this.graphFavorites)
        {
            current2.Value.IsShared = true;
            if (!this.formMain.GetGraphFavorites().ContainsKey(current2.Key))
            {
                this.formMain.GetGraphFavorites().Add(current2.Key, current2.Value);
            }
        }
        // Profile favorites belong to the active project, so they are not merged when no project
        // is open.
        TBaseProject tBaseProject = this.formMain.GetActiveProject();
        if (tBaseProject != null)
        {
            foreach (TProfileFavorite current3 in this.profileFavorites.Values)
            {
                current3.IsShared = true;
                if (!tBaseProject.Profiles.ContainsKey(current3.Name))
                {
                    tBaseProject.Profiles.Add(current3.Name, current3);
                }
            }
        }
    }

    /// <summary>
    /// All three dictionaries are cleared before reading, so a failure part way through leaves a
    /// partial or empty set. The profile project comes from the file's profile section for EPANET.
    /// Otherwise it comes from a companion .txt file with the same base name. Saved profiles are
    /// then read from the main file into that project. Tables and graphs are read from the same
    /// file through an IniFile.
    /// </summary>
    private void LoadShared()
    {
        try
        {
            this.loadFailed = false;
            this.graphFavorites.Clear();
            this.tableFavorites.Clear();
            this.profileFavorites.Clear();
            string text = this.GetSharedFilePath();
            TBaseProject profileProject;
            if (AppContext.MainForm.IsEpanetEngine())
            {
                profileProject = new TBaseProject();
                ProjectFile.LoadProfileSection(text, profileProject);
            }
            else
            {
                string profilesPath = Path.ChangeExtension(text, ".txt");
                ProjectInputReader reader = new ProjectInputReader(AppContext.MainForm);
                reader.method_11(profilesPath, 44, false);
                profileProject = reader.Project();
            }
            ProjectFile.LoadSavedProfiles(text, profileProject);
            foreach (TProfileFavorite current in profileProject.Profiles.Values)
            {
                current.IsShared = true;
                // Within one load, the first profile with a given name wins and later duplicates
                // are ignored.
                if (!this.profileFavorites.ContainsKey(current.Name))
                {
                    this.profileFavorites.Add(current.Name, current);
                }
            }
            IniFile iniFile = new IniFile(text);
            FavoriteTable.LoadAll(iniFile, this.tableFavorites, true);
            GigaChart.LoadGraphSettings(iniFile, this.graphFavorites, true);
            // The time is recorded only after a full read, so SyncIfChanged does not reload a file
            // that is already in memory.
            this.lastWriteTime = File.GetLastWriteTime(text);
        }
        catch (Exception ex)
        {
            // A failure blocks later saves only when the file exists. A missing file leaves an
            // empty shared set that a save may create.
            this.loadFailed = File.Exists(this.GetSharedFilePath());
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Rewrites the file from scratch. The two localized header lines truncate it first, then the
    /// profiles, the SWMM companion .txt export, the tables and the graphs are written in turn.
    /// Recording the new write time keeps this instance's own save from triggering SyncIfChanged.
    /// Errors are shown and swallowed, so the toggle methods still return true after a failed save.
    /// </summary>
    private void SaveShared()
    {
        try
        {
            string text = this.GetSharedFilePath();
            StreamWriter streamWriter = new StreamWriter(text, false, AppHelpers.DefaultEncoding());
            streamWriter.WriteLine(Localizer2.GetLocalizedString("2553"));
            streamWriter.WriteLine(Localizer2.GetLocalizedString("2554"));
            streamWriter.Close();
            List<TProfileFavorite> profiles = this.profileFavorites.Values.ToList<TProfileFavorite>();
            ProjectFile.SaveProfiles(text, profiles);
            if (AppContext.MainForm.IsSwmmEngine())
            {
                TProject tProject = new TProject();
                // The export project is given the shared profile dictionary itself, so the .txt
                // file lists exactly the current shared profiles.
                tProject.Profiles = this.profileFavorites;
                string filename = Path.ChangeExtension(text, ".txt");
                SwmmInputWriter writer = new SwmmInputWriter(tProject, SwmmVersions.SwmmVersion.SWMM5_0_018);
                writer.ExportFavorites(filename);
            }
            IniFile iniFile = new IniFile(text);
            FavoriteTable.SaveAll(iniFile, this.tableFavorites.Values.ToList<FavoriteTable>());
            GigaChart.WriteGraphs(iniFile, this.graphFavorites.Values.ToList<GraphFavorite>());
            this.lastWriteTime = File.GetLastWriteTime(text);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Separate file names keep EPANET and SWMM shared favorites apart in the same folder.
    /// </summary>
    private string GetSharedFilePath()
    {
        string path = AppHelpers.GetAppDataDirectory();

        if (AppContext.MainForm.IsEpanetEngine())
        {
            path = Path.Combine(path, "sharedEPANETfavorites.chi");
        }
        else
        {
            path = Path.Combine(path, "sharedfavorites.chi");
        }

        return path;
    }

    /// <summary>
    /// The first call creates the instance, and later calls return that same object.
    /// </summary>
    internal static SharedFavoriteManager Instance()
    {
        if (instance == null)
        {
            instance = new SharedFavoriteManager();
        }
        return instance;
    }

    /// <summary>
    /// Returns true only when the user answers Yes. The localized message is formatted with the
    /// name in place of {0}.
    /// </summary>
    internal static bool ConfirmAction(string textKey, string name)
    {
        if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString(textKey), name), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
        {
            return false;
        }
        return true;
    }
}
