/*
 * Manages saved grid views ("favorites") and the toolbar, gallery and column helpers around a
 * table grid. Reset imports favorites from another project into the dictionary returned by
 * mainForm.GetDefaultSettings(). CreateFavoriteFromView captures the grid's current view, and
 * ApplyFavorite pushes a favorite's filter, column visibility and column order back onto the grid.
 * ApplyFavorite sets currentFavorite before calling SyncFavoriteSelection, which reads it to pick
 * the matching entry in favoritesBox. isFavoritesVisible is raised while favoritesBox is changed
 * from code and lowered or restored afterwards. The static column helpers turn the fields of a GIS
 * vector layer into case-insensitive dictionaries of ColumnInfo2 that CollectLayerColumns merges
 * with runoff field definitions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;
using PCSWMM;
using PCSWMM.Properties;
using PCSWMM.Utility;
using TatukGIS.NDK;

public partial class GISTable : UserControl, ITabHost, IListHost, IFavoriteStore
{
    /// <summary>
    /// Asks for a project file, reads its saved favorites, and lets the user choose which to merge
    /// into mainForm.GetDefaultSettings(). New names are added. A name that already exists is
    /// overwritten only after Yes or Yes-to-all, and the settings are saved only when at least one
    /// entry changed.
    /// </summary>
    public void Reset()
    {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        try
        {
            openFileDialog.Filter = Localizer2.GetLocalizedString("2094");
            openFileDialog.Title = Localizer2.GetLocalizedString("7910");
            openFileDialog.InitialDirectory = mainForm.GetSettings().GetFolder(40);
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                string fileName = openFileDialog.FileName;
                string s;
                // Keys ignore case, so two saved names that differ only in case count as the same
                // favorite here.
                Dictionary<string, FavoriteTable> dictionary = new Dictionary<string, FavoriteTable>(StringComparer.InvariantCultureIgnoreCase);
                ProjectFile project = new ProjectFile(fileName, false);
                // The database file wins when both exist. The ini file is read only when there is
                // no database. When neither exists, the dictionary stays empty and the message
                // below is shown.
                if (File.Exists(project.DatabasePath))
                {
                    project.LoadItemSettings(dictionary);
                } else if (File.Exists(project.IniFilePath)) {
                    FavoriteTable.LoadAll(new IniFile(project.IniFilePath), dictionary, false);
                }
                // The folder is remembered even when nothing turns out to be importable, so the
                // next dialog opens in the same place.
                mainForm.GetSettings().SetFolder(40, project.BaseDirectory);
                if (dictionary.Count == 0)
                {
                    s = string.Format(Localizer2.GetLocalizedString("7911"), project.ProjectName);
                    FormMessage.ShowTextWithIcon(s, MessageBoxIcon.Hand);
                    // Returning here skips creation of formImportSaved, so the Dispose call
                    // further down is not needed on this path.
                    return;
                }
                Dictionary<string, FavoriteTable> dictionary2 = mainForm.GetDefaultSettings();
                // The names are copied into a list to fix an order, so each index the dialog
                // returns maps back to a name through list[index].
                List<string> list = new List<string>();
                foreach (string item in dictionary.Keys)
                {
                    list.Add(item);
                }
                FormImportSaved formImportSaved = new FormImportSaved(list, project.ProjectName, Localizer2.GetLocalizedString("6105"), mainForm);
                if (formImportSaved.ShowDialog() == DialogResult.OK)
                {
                    // flag means Yes-to-all: later conflicts are overwritten without asking. flag2
                    // means No-to-all: later conflicts are skipped. num counts overwrites and num2
                    // counts new additions.
                    bool flag = false;
                    bool flag2 = false;
                    int num = 0;
                    int num2 = 0;
                    for (int i = 0; i < formImportSaved.SelectedIndices.Count; i = checked(i + 1))
                    {
                        int num3 = formImportSaved.SelectedIndices[i];
                        // An index outside the list is ignored instead of throwing.
                        if (!(num3 >= 0 && num3 < list.Count))
                        {
                            continue;
                        }
                        string text = list[num3];
                        // The name already exists in the target settings, so this is a conflict
                        // that is either overwritten or skipped.
                        if (dictionary2.ContainsKey(text))
                        {
                            if (flag)
                            {
                                dictionary.TryGetValue(text, out var value);
                                if (value != null)
                                {
                                    // Remove followed by Add replaces the entry, because Add alone
                                    // would throw on an existing key.
                                    dictionary2.Remove(text);
                                    dictionary2.Add(text, value);
                                    num = checked(num + 1);
                                }
                            }
                            else {
                                // Once No-to-all was chosen, every remaining conflict is skipped
                                // without another prompt.
                                if (flag2)
                                    continue;
                                s = Localizer2.GetLocalizedString("7912");
                                DlgResult dlgResult = FormMessage.ShowTextWithKindCaption(string.Format(s, text), formImportSaved.Text, MessageButtons.YesNoToAll, MessageBoxIcon.Question);
                                // Yes-to-all sets flag and then falls through, so this name is
                                // overwritten too and later conflicts take the branch above
                                // without prompting.
                                if (dlgResult == DlgResult.Yes2All)
                                {
                                    flag = true;
                                }
                                else if (dlgResult == DlgResult.No2All)
                                {
                                    flag2 = true;
                                    continue;
                                }

                                // Plain No skips only this name. Yes and Yes-to-all both reach the
                                // overwrite below.
                                if (dlgResult == DlgResult.No)
                                    continue;

                                dictionary.TryGetValue(text, out var value2);
                                if (value2 != null)
                                {
                                    dictionary2.Remove(text);
                                    dictionary2.Add(text, value2);
                                    num = checked(num + 1);
                                }
                            }
                            continue;
                        }

                        // No conflict: the favorite is added as a new entry and counted in num2.
                        dictionary.TryGetValue(text, out var value3);
                        if (value3 != null)
                        {
                            dictionary2.Add(text, value3);
                            num2 = checked(num2 + 1);
                        }
                    }
                    // Example: one new name and two overwritten ones give num2 = 1 and num = 2.
                    // The message then holds the "added" line, a CRLF, and the "replaced" line.
                    if (num2 > 0 || num > 0)
                    {
                        // The current name is read before SelectFavorite rebuilds the box, so the
                        // same entry is selected again after the reload.
                        string favoriteName = favoritesBox.Text;
                        SelectFavorite(favoriteName);
                        s = "";
                        if (num2 > 0)
                        {
                            s = string.Format(Localizer2.GetLocalizedString("7913"), num2);
                        }
                        if (num > 0)
                        {
                            if (s.Length == 0)
                            {
                                s = string.Format(Localizer2.GetLocalizedString("7914"), num);
                            }
                            else {
                                s = s + "\r\n" + string.Format(Localizer2.GetLocalizedString("7914"), num);
                            }
                        }
                        FormMessage.ShowTextWithCaptionAndIcon(s, formImportSaved.Text, MessageBoxIcon.Asterisk);
                        mainForm.SaveAll();
                    }
                }
                formImportSaved.Dispose();
                formImportSaved = null;
            }
        } catch (Exception ex) {
            AppHelpers.ShowErrorDialog(ex, null);
        } finally {
            openFileDialog.Dispose();
        }
    }

    /// <summary>
    /// Returns null if there is no project and no radar shapefile, if the grid is hidden, or if an
    /// exception occurs. Otherwise it returns a clone of the view state after capturing the grid's
    /// columns into it. IsShared is cleared on the clone, not on viewState.
    /// </summary>
    private BaseFavorite CreateFavoriteFromView()
    {
        BaseFavorite result = null;
        try
        {
            if (mainForm.projectFile == null && !mainForm.radarManager.HasShapeFile())
            {
                // Shown in place of a localized message when there is nothing to take a view from.
                FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
                return result;
            }
            if (!grid.Visible)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7915"), MessageBoxIcon.Hand);
                return result;
            }
            FavoriteTable viewState = GetOrCreateViewState();
            viewState.CaptureColumns(grid);
            // The clone is what gets returned and marked unshared, so viewState itself keeps its
            // IsShared value.
            FavoriteTable favorite = viewState.Clone();
            favorite.IsShared = false;
            result = favorite;
        } catch (Exception ex) {
            AppHelpers.ShowErrorDialog(ex, null);
        }

        return result;
    }

    /// <summary>
    /// Rebuilds the favorites list and then selects the entry with the given name. The flag is
    /// forced back to false in finally instead of being restored, unlike in ReloadFavorites.
    /// </summary>
    internal void SelectFavorite(string favoriteName)
    {
        try
        {
            isFavoritesVisible = true;
            ReloadFavorites();
            favoritesBox.SelectByName(favoriteName);
        } catch (Exception ex) {
            AppHelpers.ShowErrorDialog(ex, null);
        } finally {
            isFavoritesVisible = false;
        }
    }

    internal string SelectedFavoriteName
    {
        get
        {
            // Yields null when favoritesBox has not been created.
            return favoritesBox?.Text;
        }
    }

    /// <summary>
    /// Selects in favoritesBox the first stored favorite that IsSameAs the applied one, or clears
    /// the selection with index -1 when none matches. It does nothing while exporting or before any
    /// favorite has been applied, and errors only go to the console.
    /// </summary>
    private void SyncFavoriteSelection()
    {
        try
        {
            if (isExporting)
            {
                return;
            }
            FavoriteTable favorite = currentFavorite;
            if (favorite == null)
            {
                return;
            }
            foreach (FavoriteTable value in mainForm.GetDefaultSettings().Values)
            {
                if (favorite.IsSameAs(value))
                {
                    // The flag is raised only around this programmatic selection. The -1 path
                    // below leaves it unchanged.
                    isFavoritesVisible = true;
                    favoritesBox.SelectByName(value.Name);
                    isFavoritesVisible = false;
                    return;
                }
            }
            favoritesBox.SetSelectedIndex(-1);
        } catch (Exception ex) {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Clears favoritesBox and refills it from the stored favorites. The previous flag value is
    /// saved and restored in finally, so a call nested inside SelectFavorite keeps the caller's
    /// value. The return inside try still runs finally.
    /// </summary>
    internal void ReloadFavorites()
    {
        bool previousState = isFavoritesVisible;
        try
        {
            isFavoritesVisible = true;
            favoritesBox.Items.Clear();
            // Reset to -1 each time the list is rebuilt.
            favoriteCount = -1;
            // If mainForm or its settings are missing, the box stays empty.
            if (mainForm != null && mainForm.GetDefaultSettings() != null)
            {
                List<BaseFavorite> list = new List<BaseFavorite>();
                {
                    foreach (FavoriteTable value in mainForm.GetDefaultSettings().Values)
                    {
                        list.Add(value);
                    }
                    favoritesBox.SetFavorites(list);
                    return;
                }
            }
        } catch (Exception ex) {
            Console.Write(ex.ToString());
        } finally {
            isFavoritesVisible = previousState;
        }
    }

    /// <summary>
    /// Handles clicks from both galleries, and sender tells them apart. A TextOnImage item carries
    /// a bool tag and toggles the gallery. Other items carry a string key that either loads a table
    /// (galleryPanel) or acts on the named layer (layerGallery).
    /// </summary>
    internal void galleryPanel_ItemClick(object sender, NGalleryItemEventArgs e)
    {
        try
        {
            if (e.Item == null || e.Item.Label == null)
                return;

            NGalleryItem item = e.Item;
            if (item.Label.ItemStyle == ItemStyle.TextOnImage)
            {
                object tag = item.Label.Tag;
                // The tag holds the gallery's current state, so the refresh passes the opposite
                // value and the sidebar is laid out again.
                if (tag is bool)
                {
                    bool flag = (bool)tag;
                    RefreshGallery(!flag);
                    LayoutSideBar();
                }
                return;
            }
            // A tag that is not a string throws here, and the catch below shows the error dialog.
            string itemKey = (string)e.Item.Label.Tag;
            if (sender == galleryPanel)
            {
                // Selecting a table clears any layer selection, and the branch below does the
                // reverse, so only one gallery holds a selection.
                layerGallery.ClearSelection();
                if (itemKey == ProjectControl.RadarFolderPath)
                {
                    // These two keys store one past the length of a label list in LastTabIndexes
                    // and then load fixed table codes, instead of resolving a code through
                    // ProjectCtrl.
                    LastTabIndexes[3] = LidSection.Labels.Length + 1;
                    LoadTable(checked(32));
                }
                else if (itemKey == ProjectControl.RadarGridLabel)
                {
                    LastTabIndexes[5] = FormInlet.GetInletTypeNames().Length + 1;
                    LoadTable(checked(36));
                }
                else {
                    mainForm.ProjectCtrl.SelectGalleryItem(itemKey);
                    int itemCode = mainForm.ProjectCtrl.GetItemCode(itemKey);
                    LoadTable(itemCode);
                }
            }
            else {
                galleryPanel.DeselectAll();
                // The layer is registered only when the pointer is over an image item of the layer
                // gallery. A click that lands elsewhere in the item skips this step.
                if (item != null && item.Label.ItemStyle == ItemStyle.Image && item.Label.Image != null && layerGallery.IsMouseOverItem(item.Index))
                {
                    mainForm.RegisterLayer(VectorLayerExtensions.FindLayerByName(mainForm.GisViewer, itemKey), mainForm.RegisterLayerOption);
                    mainForm.RefreshCurrentView();
                }
                if (commandFilter.Checked)
                {
                    TGIS_Layer tGIS_Layer = mainForm.GetCurrentLayer();
                    mainForm.SetCurrentLayer(VectorLayerExtensions.FindLayerByName(mainForm.GisViewer, itemKey));
                    // When the clicked layer was already current, the layer state is reloaded
                    // explicitly here.
                    if (tGIS_Layer == mainForm.GetCurrentLayer())
                    {
                        mainForm.ReloadLayerState();
                    }
                } else {
                    TGIS_Layer tGIS_Layer2 = VectorLayerExtensions.FindLayerByName(mainForm.GisViewer, itemKey);
                    RefreshLayerAsync(tGIS_Layer2);
                }
            }
        } catch (Exception ex) {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Only acts under the SWMM engine. The command's tag is offset by 14 to get the table type, so
    /// a tag of 2 loads table 16.
    /// </summary>
    private void OnCalibrationCommandClick(object sender, CommandEventArgs e)
    {
        if (mainForm.IsSwmmEngine())
        {
            int tableType = (int)((NCommand)sender).Properties.Tag;
            mainForm.ProjectCtrl.SelectGalleryItem(ProjectControl.KeyCalibration);
            tableType = checked(tableType + 14);
            LoadTable(tableType);
        }
    }

    /// <summary>
    /// Opens the filter control in a popup placed under the toolbar at this command's left edge. If
    /// the grid is hidden and commandPanelRight is unchecked, the command is disabled instead.
    /// </summary>
    private void cellAlignCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (!grid.Visible && !commandPanelRight.Checked)
            {
                cellAlignCommand.Enabled = false;
                return;
            }
            // CanActivate together with lastClickTime, stamped after Display, decides whether a
            // new popup may open.
            if (!MyPopup.CanActivate())
            {
                return;
            }
            FavoriteTable viewState = GetOrCreateViewState();
            Filter filter = new Filter(mainForm, dataTable, grid, viewState);
            NPopup npopup = mainForm.CreatePopup(this);
            npopup.PlacementTarget = mainToolbar;
            filter.popup = npopup;
            npopup.PlacementInfo.Offset = new NPoint(cellAlignCommand.VisualState.Bounds.Left, -2);
            npopup.HostedControl = filter;
            npopup.Size = new NSize(filter.Size);
            npopup.Display();
            MyPopup.lastClickTime = DateTime.Now;
            // The filter control and the popup are both disposed as soon as Display returns.
            filter.Dispose();
            filter = null;
            npopup.Dispose();
            npopup = null;
        } catch (Exception ex) {
            // Errors break into an attached debugger and are otherwise only written to the
            // console.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }

            Console.Write(ex.Message);
        }
    }

    /// <summary>
    /// Applies the filter to the table's default view and shows a one-line version in the panel
    /// header. Example: "A &gt; 1\r\nAND B &lt; 2" is shown as "A &gt; 1 ...". A CR at index 0
    /// fails the num &gt; 0 test, so the text is shown unchanged, and a null filter sets a null
    /// header text.
    /// </summary>
    private void ApplyRowFilter(string rowFilter)
    {
        try
        {
            dataTable.DefaultView.RowFilter = rowFilter;
            if (rowFilter != null)
            {
                int num = rowFilter.IndexOf('\r');
                if (num > 0)
                {
                    rowFilter = rowFilter.Substring(0, num) + " ...";
                }
            }
            pnlMain.GetHeader().ActionText = rowFilter;
        } catch (Exception ex) {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Pushes a favorite onto the grid: row filter, column visibility, column display order,
    /// filter-command state and the frozen name column. It also writes MinVisibleColumns back into
    /// the favorite when that value is 0.
    /// </summary>
    public void ApplyFavorite(FavoriteTable favorite)
    {
        try
        {
            // Re-reads the table from the grid's DataSource, so the filter below goes to the table
            // the grid is actually showing.
            if (dataTable != (System.Data.DataTable)grid.DataSource)
            {
                dataTable = (System.Data.DataTable)grid.DataSource;
            }
            ApplyRowFilter(favorite.FilterText);
            // A 0 count is filled in: all table columns when no layer is loaded, or one less when
            // a layer is loaded. Example: 12 columns with a layer gives 11.
            if (favorite.MinVisibleColumns == 0)
            {
                if (currentLayer == null)
                {
                    favorite.MinVisibleColumns = dataTable.Columns.Count;
                } else {
                    favorite.MinVisibleColumns = dataTable.Columns.Count - 1;
                }
            }
            for (int i = 0; i < grid.Columns.Count; i = checked(i + 1))
            {
                string name = grid.Columns[i].Name;
                // The default-name button column is kept visible even when the favorite does not
                // list it. Every other column is visible only if the favorite's ColumnOrder holds
                // its name.
                if (name == GetDefaultName() && grid.Columns[i] is DataGridViewButtonColumn)
                {
                    grid.Columns[i].Visible = true;
                } else if (favorite.ColumnOrder.ContainsKey(name)) {
                    grid.Columns[i].Visible = true;
                } else {
                    grid.Columns[i].Visible = false;
                }
            }
            // Every column is unfrozen before display indexes change. FreezeNameColumn freezes the
            // name column again at the end.
            for (int j = 0; j < grid.Columns.Count; j = checked(j + 1))
            {
                if (grid.Columns[j].Frozen)
                {
                    grid.Columns[j].Frozen = false;
                }
            }
            int num = 0;
            // Display indexes follow the order of ColumnOrder's keys. Names with no grid column
            // are skipped without using up an index. Example: keys Name, Length, Missing, Slope
            // give Name 0, Length 1 and Slope 2.
            foreach (string key in favorite.ColumnOrder.Keys)
            {
                DataGridViewColumn dataGridViewColumn = grid.Columns[key];
                if (dataGridViewColumn != null)
                {
                    dataGridViewColumn.DisplayIndex = num;
                    num = checked(num + 1);
                }
            }
            cellAlignCommand.Checked = favorite.NeedsColumnFilter(grid);
            // This must be set before SyncFavoriteSelection, which reads currentFavorite to find
            // the matching saved entry.
            currentFavorite = favorite;
            grid.AllowUserToOrderColumns = true;
            // The grid is revealed, and the no-data label hidden, only when the grid was hidden
            // and now has rows.
            if (!grid.Visible && grid.Rows.Count > 0)
            {
                grid.Visible = true;
                lblNoDataSet.Visible = false;
            }
            SyncFavoriteSelection();
            FreezeNameColumn();
            RefreshAvailability();
            HideLidColumns();
        } catch (Exception ex) {
            FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Moves the "Name" column, or the first visible column if there is none, to display index 0
    /// and freezes it. A hidden column is neither moved nor frozen, and the scroll bars are synced
    /// whenever the grid has any columns.
    /// </summary>
    private void FreezeNameColumn()
    {
        if (grid.Columns.Count > 0)
        {
            DataGridViewColumn dataGridViewColumn = grid.Columns["Name"];
            if (dataGridViewColumn == null)
            {
                dataGridViewColumn = grid.Columns.GetFirstColumn(DataGridViewElementStates.Visible);
            }
            if (dataGridViewColumn != null && dataGridViewColumn.Visible)
            {
                if (dataGridViewColumn.DisplayIndex != 0)
                {
                    dataGridViewColumn.DisplayIndex = 0;
                }
                dataGridViewColumn.Frozen = true;
            }
            grid.SyncScrollBars();
        }
    }

    private void commandPaste_Click(object sender, CommandEventArgs e)
    {
        mainForm.ShowSensitivityDialog();
    }

    /// <summary>
    /// Commits any pending cell edit first and does nothing if that fails or the command is
    /// disabled. One selected column toggles its sort, and several open the sort-order popup.
    /// </summary>
    private void commandSynchronize_Click(object sender, CommandEventArgs e)
    {
        if (mainForm.GIStable.TryCommitGridEdit() && commandSynchronize.Enabled)
        {
            List<int> list = GetSelectedColumnIndexes();
            if (list != null && list.Count != 0)
            {
                if (list.Count == 1)
                {
                    ToggleColumnSort(list[0]);
                } else {
                    ShowSortOrderPopup(list);
                }
            }
        }
        else { return; }
    }

    /// <summary>
    /// Lets the user pick a direction for the chosen columns and then sorts by them in the given
    /// order. A column is left out only when it is a button column whose header text equals the
    /// default name. SortDirection None after the popup closes means nothing is sorted.
    /// </summary>
    private void ShowSortOrderPopup(List<int> columnIndexes)
    {
        if (columnIndexes == null || columnIndexes.Count < 1)
        {
            return;
        }
        if (!MyPopup.CanActivate())
        {
            return;
        }
        FormSortOrder formSortOrder = new FormSortOrder();
        List<string> list = new List<string>();
        for (int i = 0; i < columnIndexes.Count; i = checked(i + 1))
        {
            if (!(grid.Columns[columnIndexes[i]] is DataGridViewButtonColumn) || !(grid.Columns[columnIndexes[i]].HeaderText == GetDefaultName()))
            {
                list.Add(grid.Columns[columnIndexes[i]].Name);
            }
        }
        formSortOrder.ColumnNames = list;
        NPopup npopup = mainForm.CreatePopup(this);
        npopup.PlacementTarget = mainToolbar;
        formSortOrder.popup = npopup;
        npopup.PlacementInfo.Offset = new NPoint(commandSynchronize.VisualState.Bounds.Left, -2);
        npopup.HostedControl = formSortOrder;
        npopup.Size = new NSize(formSortOrder.Size);
        npopup.Display();
        MyPopup.lastClickTime = DateTime.Now;
        // The direction is read before the form is disposed.
        SortOrder sortDirection = formSortOrder.SortDirection;
        formSortOrder.Dispose();
        npopup.Dispose();
        if (sortDirection == SortOrder.None)
        {
            return;
        }
        bool ascending = sortDirection == SortOrder.Ascending;
        SortGridByColumns(ascending, list);
    }

    /// <summary>
    /// Switches to the large layout: toolbarMode becomes Alternate and the commands are spread over
    /// the separate toolbars with large images and text. Every toolbar is cleared first, so calling
    /// this again does not add duplicate commands. Layout is suspended while this runs.
    /// </summary>
    private void ApplyLargeToolbarLayout()
    {
        headerPanel.SuspendLayout();
        toolbarMode = FormMain.ExportMode.Alternate;
        centerLabel.Visible = true;
        ControlExtensions.ApplyLargeImageSize(mainToolbar);
        mainToolbar.ImageTextRelation = ImageTextRelation.ImageIconAndText;
        mainToolbar.Commands.Clear();
        clipboardToolbar.Commands.Clear();
        selectToolbar.Commands.Clear();
        replaceToolbar.Commands.Clear();
        swmmToolbar.Commands.Clear();
        clipboardToolbar.Visible = true;
        leftSeparator.Visible = true;
        selectToolbar.Visible = true;
        replaceToolbar.Visible = true;
        bottomSeparator.Visible = true;
        ListBoxExtensions.AddCommands(mainToolbar.Commands, commandMenu, cellAlignCommand, commandSynchronize, commandSave);
        clipboardToolbar.Commands.AddRange(new NCommand[2] { commandOpen, commandClose });
        selectToolbar.Commands.Add(commandDeleteRow);
        replaceToolbar.Commands.AddRange(new NCommand[2] { beginGroupCommand, commandMoveDown });
        swmmToolbar.Commands.AddRange(new NCommand[2] { commandCopy, commandPaste });
        // In this layout the group break goes before commandSave, while the small layout puts it
        // before commandOpen and beginGroupCommand.
        commandSave.Properties.BeginGroup = true;
        for (int i = 0; i < checked(mainToolbar.Commands.Count); i = checked(i + 1))
        {
            mainToolbar.Commands[i].Properties.Style = CommandStyle.ImageAndText;
        }
        commandDeleteRow.Properties.Style = CommandStyle.ImageAndText;
        commandCopy.Properties.Style = CommandStyle.ImageAndText;
        commandPaste.Properties.Style = CommandStyle.ImageAndText;
        beginGroupCommand.Properties.ImageInfo.Image = Resources._16_flash;
        commandDeleteRow.Properties.ImageInfo.Image = Resources._32_tableSelect;
        commandMoveDown.Properties.ImageInfo.Image = Resources._16_tableReplace;
        cellAlignCommand.Properties.ImageInfo.Image = Resources._32_filter;
        commandSynchronize.Properties.ImageInfo.Image = Resources._32_sort;
        commandCopy.Properties.ImageInfo.Image = Resources._32_LayerProperties;
        commandOpen.Properties.ImageInfo.Image = Resources._16_copy;
        commandSave.Properties.ImageInfo.Image = Resources._32_paste;
        commandClose.Properties.ImageInfo.Image = Resources._16_deleteShape;
        commandMenu.Properties.ImageInfo.Image = Resources.menu32;
        commandPaste.Properties.ImageInfo.Image = Resources._32_SRTC;
        UpdateSwmmToolbar();
        headerPanel.ResumeLayout();
    }

    /// <summary>
    /// The SWMM toolbar is shown only when the engine is SWMM and the layout is Alternate. When the
    /// engine is not SWMM, the SWMM panels are also hidden.
    /// </summary>
    internal void UpdateSwmmToolbar()
    {
        bool flag = mainForm != null && mainForm.IsSwmmEngine();
        swmmToolbar.Visible = mainForm != null && mainForm.IsSwmmEngine() && toolbarMode == FormMain.ExportMode.Alternate;
        if (!flag)
        {
            HideSwmmPanels();
        }
        SetInfoText(null, -1);
    }

    /// <summary>
    /// Switches to the small layout: toolbarMode becomes Standard, the side toolbars are hidden,
    /// and every command sits on mainToolbar as text only. commandCopy and commandPaste are added
    /// only under the SWMM engine.
    /// </summary>
    private void ApplySmallToolbarLayout()
    {
        headerPanel.SuspendLayout();
        toolbarMode = FormMain.ExportMode.Standard;
        centerLabel.Visible = false;
        mainToolbar.ImageSize = new Size(16, 16);
        mainToolbar.ImageTextRelation = ImageTextRelation.TextOnly;
        mainToolbar.Commands.Clear();
        clipboardToolbar.Commands.Clear();
        selectToolbar.Commands.Clear();
        replaceToolbar.Commands.Clear();
        swmmToolbar.Commands.Clear();
        clipboardToolbar.Visible = false;
        leftSeparator.Visible = false;
        selectToolbar.Visible = false;
        replaceToolbar.Visible = false;
        bottomSeparator.Visible = false;
        if (mainForm != null && mainForm.IsSwmmEngine())
        {
            ListBoxExtensions.AddCommands(mainToolbar.Commands, commandMenu, cellAlignCommand, commandSynchronize, commandOpen, commandSave, commandClose, beginGroupCommand, commandDeleteRow, commandMoveDown, commandCopy, commandPaste);
        } else {
            ListBoxExtensions.AddCommands(mainToolbar.Commands, commandMenu, cellAlignCommand, commandSynchronize, commandOpen, commandSave, commandClose, beginGroupCommand, commandDeleteRow, commandMoveDown);
        }
        commandOpen.Properties.BeginGroup = true;
        beginGroupCommand.Properties.BeginGroup = true;
        commandSave.Properties.BeginGroup = false;
        for (int i = 0; i < checked(mainToolbar.Commands.Count); i = checked(i + 1))
        {
            mainToolbar.Commands[i].Properties.Style = CommandStyle.Text;
        }
        // commandPaste is set back to image and text after the loop that made every command
        // text-only.
        commandPaste.Properties.Style = CommandStyle.ImageAndText;
        mainToolbar.ImageTextRelation = ImageTextRelation.TextOnly;
        beginGroupCommand.Properties.ImageInfo.Image = Resources._16_flash;
        commandDeleteRow.Properties.ImageInfo.Image = Resources._16_tableSelect;
        commandMoveDown.Properties.ImageInfo.Image = Resources._16_tableReplace;
        cellAlignCommand.Properties.ImageInfo.Image = Resources._16_filter;
        commandSynchronize.Properties.ImageInfo.Image = Resources._16_sort;
        commandCopy.Properties.ImageInfo.Image = Resources._16_LayerProperties;
        commandOpen.Properties.ImageInfo.Image = Resources._16_copy;
        commandSave.Properties.ImageInfo.Image = Resources._16_paste;
        commandClose.Properties.ImageInfo.Image = Resources._16_deleteShape;
        commandMenu.Properties.ImageInfo.Image = Resources.menu16;
        commandPaste.Properties.ImageInfo.Image = Resources.Wizard16;
        // Hidden directly here as well. UpdateSwmmToolbar keeps it hidden because toolbarMode is
        // now Standard.
        swmmToolbar.Visible = false;
        UpdateSwmmToolbar();
        headerPanel.ResumeLayout();
    }

    private void copySelectionCommand_Click(object sender, CommandEventArgs e)
    {
        CopySelection();
    }

    private void pasteCommand_Click(object sender, CommandEventArgs e)
    {
        PasteFromClipboard();
    }

    /// <summary>
    /// A pending edit must commit before rows are deleted. If the commit fails, nothing is deleted.
    /// </summary>
    private void deleteRowsCommand_Click(object sender, CommandEventArgs e)
    {
        if (!TryCommitGridEdit())
        {
            return;
        }
        DeleteSelectedRows();
    }

    /// <summary>
    /// Rebuilds the per-project UI in this order: view mode, palette items from the ModelBridge
    /// entry keys, row layout and its selected page, editor, favorites list, and then the
    /// galleries.
    /// </summary>
    internal void RefreshForProject()
    {
        SetViewMode(GetDisplayMode(), false);
        List<int> list = new List<int>();
        foreach (int key in mainForm.ModelBridge.Entries.Keys)
        {
            list.Add(key);
        }
        cellColorPalette.SetItems(list);
        ResetRowLayout();
        rowLayout.SetSelectedPage(GetViewModel());
        ResetEditor();
        ReloadFavorites();
        // With pending changes the galleries are refreshed and the sidebar laid out again when a
        // SWMM or EPANET layer gallery sits above y = 8. Without them, galleryPanel is only
        // emptied.
        if (hasPendingChanges)
        {
            RefreshGallery(isPanelVisible);
            if ((mainForm.IsSwmmEngine() || mainForm.IsEpanetEngine()) && layerGallery.Location.Y < 8)
            {
                LayoutSideBar();
            }
        } else if (checked(galleryPanel.Items.Count) > 0) {
            galleryPanel.Items.Clear();
        }
    }

    internal void ResetRowLayout()
    {
        rowLayout.Reset();
    }

    internal void HideSwmmPanels()
    {
        cellColorPalette.Visible = false;
        headerLabel.Visible = false;
        rowLayout.Visible = false;
        secondaryInfoLabel.Visible = false;
        layerGallery?.HideHost();
    }

    /// <summary>
    /// Returns null unless exactly one column resolves through TryGetSingleColumn.
    /// </summary>
    internal string GetSingleSelectedColumnName()
    {
        string result = null;
        if (!TryGetSingleColumn(out var columnIndex))
        {
            return result;
        }
        result = grid.Columns[columnIndex].Name;
        return result;
    }

    /// <summary>
    /// Keeps only the names found in columnIndexByName, in input order. A null input gives an empty
    /// list.
    /// </summary>
    private List<string> GetKnownColumnNames(List<int> columnIndexes)
    {
        List<string> list = new List<string>();
        if (columnIndexes != null)
        {
            for (int i = 0; i < columnIndexes.Count; i = checked(i + 1))
            {
                string name = grid.Columns[columnIndexes[i]].Name;
                if (columnIndexByName.ContainsKey(name))
                {
                    list.Add(name);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Same filter as above, but it returns the selected column indexes instead of names.
    /// </summary>
    private List<int> GetSelectedKnownColumnIndexes()
    {
        List<int> list = new List<int>();
        List<int> list2 = GetSelectedColumnIndexes();
        for (int i = 0; i < list2.Count; i = checked(i + 1))
        {
            string name = grid.Columns[list2[i]].Name;
            if (columnIndexByName.ContainsKey(name))
            {
                list.Add(list2[i]);
            }
        }
        return list;
    }

    /// <summary>
    /// Builds a case-insensitive map from each field's NewName to a column description. Deleted
    /// fields are skipped, and a hidden field is skipped only when it is also read-only. Two names
    /// that differ only in case make Add throw.
    /// </summary>
    internal static Dictionary<string, ColumnInfo2> GetLayerColumns(TGIS_LayerVector layer)
    {
        Dictionary<string, ColumnInfo2> dictionary = new Dictionary<string, ColumnInfo2>(StringComparer.InvariantCultureIgnoreCase);
        if (layer != null && layer.Fields.Count > 0)
        {
            for (int i = 0; i < layer.Fields.Count; i = checked(i + 1))
            {
                TGIS_FieldInfo tGIS_FieldInfo = layer.FieldInfo(i);
                if (!tGIS_FieldInfo.Deleted && (!tGIS_FieldInfo.Hidden || !tGIS_FieldInfo.ReadOnly))
                {
                    string newName = tGIS_FieldInfo.NewName;
                    ColumnInfo2 column = new ColumnInfo2(newName, newName, tGIS_FieldInfo.FieldType, tGIS_FieldInfo.Decimal);
                    dictionary.Add(newName, column);
                }
            }
        }

        return dictionary;
    }

    /// <summary>
    /// Builds radar columns as numbers with 3 decimals, captioned from the field catalog. The three
    /// characters at offset 5 of the layer name choose the set: "DPR" gives velocity fields and
    /// anything else reflectivity. Only fields that exist on the layer are included, and a name
    /// shorter than eight characters makes Substring throw.
    /// </summary>
    internal static Dictionary<string, ColumnInfo2> GetRadarColumns(TGIS_LayerVector layer)
    {
        Dictionary<string, ColumnInfo2> dictionary = new Dictionary<string, ColumnInfo2>(StringComparer.InvariantCultureIgnoreCase);
        if (layer != null && layer.Fields.Count > 0)
        {
            string name = layer.Name;
            name = name.Substring(5, 3);

            FieldCatalog.FieldDefinition[] array = name == "DPR" ? RadarDataManager.GetVelocityFields() : RadarDataManager.GetReflectivityFields();
            Dictionary<string, int> dictionary2 = LayerUtils.GetFieldIndexMap(layer);
            for (int i = 0; i < array.Length; i = checked(i + 1))
            {
                name = array[i].FieldName;
                if (dictionary2.ContainsKey(name))
                {
                    ColumnInfo2 column = new ColumnInfo2(name, array[i].Caption, TGIS_FieldType.Number, 3);
                    dictionary.Add(name, column);
                }
            }
        }

        return dictionary;
    }

    /// <summary>
    /// Creates the list when the caller passes null, so the ref caller always gets a list back when
    /// layer is not null. Columns are added only when a project is open: selected runoff fields,
    /// then all field definitions, then totals, all against the project's unit system. The layer's
    /// remaining fields are then either removed (excludeFields) or appended, and field labels come
    /// last.
    /// </summary>
    private void CollectLayerColumns(TGIS_LayerVector layer, ref List<ColumnInfo2> columns, bool excludeFields)
    {
        if (layer == null)
        {
            return;
        }
        if (columns == null)
        {
            columns = new List<ColumnInfo2>();
        }
        Dictionary<string, ColumnInfo2> dictionary = GetLayerColumns(layer);
        if (mainForm.GetProject() != null)
        {
            int unitSystem = (int)mainForm.GetProject().UnitSystem;
            AppendColumns(RunoffOptions.GetSelectedFields().ToArray(), unitSystem, dictionary, columns, null, false);
            AppendColumns(RunoffOptions.FieldDefinitions(), unitSystem, dictionary, columns, null, false);
            AppendColumns(RunoffOptions.TotalDefinitions(), unitSystem, dictionary, columns, null, true);
            if (excludeFields)
            {
                RemoveExcludedFields(dictionary, layer);
            } else {
                AddUnmatchedFields(layer, dictionary, columns);
            }
            VectorLayerExtensions.AppendFieldLabels(layer, columns, dictionary);
        }
    }
}
