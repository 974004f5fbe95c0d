/*
 * Handles the file tree of the chart control, where each node's Tag holds a model object. Level 0
 * holds a FileType, level 1 a category, level 2 a FunctionType and level 3 a location
 * TimeSeriesType. Commands act on the selected node: removing it, moving files, closing files,
 * setting a data period, loading function data and clearing marks. Each command keeps the tree,
 * the project's list_0 and the chart in step, and most end with RefreshView(true). Batch marking
 * of locations that match selected map shapes checks InvokeRequired and posts tree changes to the
 * UI thread. It shares isBusy, legendPosition and isMinorTicksVisible with the other methods, and
 * three key-press filters limit typed characters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Properties;
using PCSWMM.Utility;

public partial class GigaChart : UserControl, ITabHost, IListHost, IFavoriteStore
{
    private void fileTree_MouseDown(object sender, MouseEventArgs e)
    {
        // The pointer X position is recorded for every button before the right-button check.
        this.zoomLevel = e.X;
        if (e.Button != MouseButtons.Right)
            return;
        // A right click selects the node under the pointer, so the commands that read SelectedNode
        // act on the clicked node and not on the earlier selection. A click on empty space leaves
        // the selection unchanged.
        TreeNode nodeAt = this.fileTree.GetNodeAt(e.X, e.Y);
        if (nodeAt == null)
            return;
        this.fileTree.SelectedNode = nodeAt;
    }

    /// <summary>
    /// Removal depends on the node level. A location (level 3) removes itself, or its function when
    /// it is the function's only location, or the whole file when that function is also the file's
    /// only one. A function node removes itself, or the whole file when it is the last function.
    /// File and category nodes (levels 0 and 1) are ignored.
    /// </summary>
    private void OnRemoveSelectedNode(object sender, CommandEventArgs e)
    {
        TreeNode node = this.fileTree.SelectedNode;
        if (node == null)
            return;
        // Only the location branch sets this flag, so the refresh in finally runs only for level-3
        // removals. That includes the early returns made after the flag was set.
        bool treeHasChanged = false;
        try
        {
            if (node.Level <= 1)
                return;
            FileType tsFile;
            if (node.Level == 3)
            {
                PCSWMM.TimeSeriesType tag = (PCSWMM.TimeSeriesType)node.Tag;
                FunctionType fn = tag.Fn;
                tsFile = fn.TSFile;
                if (!tsFile.CheckWritable(true))
                    return;
                int count1 = tsFile.Fns.Count;
                treeHasChanged = true;
                // When this is the function's sole location, removing it would leave an empty
                // function, so the prompt offers to drop the function, or the file when count1 is
                // 1.
                if (fn.Locations.Count == 1)
                {
                    if (count1 == 1)
                    {
                        if (FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("5188"), (object)node.Text), DataLabel(), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
                            this.RemoveFileFromList(tsFile);
                        return;
                    }
                    if (FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("5189"), (object)node.Text) + Localizer2.GetLocalizedString("5190"), DataLabel(), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
                    {
                        tsFile.Fns.RemoveAt(fn.Index);
                        tsFile.HasChanged = true;
                    }
                    // The file node is rebuilt whatever the answer, so the tree matches
                    // tsFile.Fns.
                    this.AddFileNode(this.fileTree, tsFile, true);
                    return;
                }
                // Only an explicit No stops here; any other dialog result goes on to remove the
                // location.
                if (FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("5191"), (object)node.Text), DataLabel(), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.No)
                    return;
                // On the objective tab, the column whose name equals the node text is dropped
                // before the location is removed from its function.
                if (this.control4_0.SelectedTab == this.ntpObjective)
                    this.objFn.RemoveColumn(node.Text);
                tag.Fn.RemoveLocation(tag);
            }
            else
            {
                FunctionType function = (FunctionType)node.Tag;
                tsFile = function.TSFile;
                if (!tsFile.CheckWritable(true))
                    return;
                int count = tsFile.Fns.Count;
                // When the function is the file's only one, removing it would empty the file, so
                // the user is offered removal of the whole file instead.
                if (count == 1)
                {
                    if (FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("5192"), (object)node.Text) + Localizer2.GetLocalizedString("5193"), DataLabel(), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
                        this.RemoveFileFromList(tsFile);
                    return;
                }
                if (FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("5194"), (object)node.Text), DataLabel(), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
                {
                    tsFile.Fns.RemoveAt(function.Index);
                    tsFile.HasChanged = true;
                }
            }
            // Both branches that reach this point rebuild the file node from the updated Fns list.
            this.AddFileNode(this.fileTree, tsFile, true);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            if (treeHasChanged)
                this.RefreshView(true);
        }
    }

    /// <summary>
    /// Only top-level file nodes move, and nothing happens while the tree reports busy. The tree is
    /// rebuilt from a swapped copy of its node list, and then the same move is applied to the
    /// project file list. Example: files [A,B,C] with B moved up become [B,A,C], and
    /// ReorderFileList(B, A) puts B just before A.
    /// </summary>
    private void MoveSelectedFile(bool moveUp)
    {
        TreeNode treeNode = this.fileTree.SelectedNode;
        if (treeNode == null || treeNode.Level != 0 || this.fileTree.IsBusy())
            return;
        int oldIndex = treeNode.Index;
        int newIndex;
        if (moveUp)
        {
            newIndex = oldIndex - 1;
            // A move past either end is a no-op. Examples are moving up from index 0, or moving
            // down from the last index.
            if (newIndex < 0)
                return;
        }
        else
        {
            newIndex = oldIndex + 1;
            if (newIndex >= this.fileTree.Nodes.Count)
                return;
        }
        List<TreeNode> treeNodeList = new List<TreeNode>();
        foreach (TreeNode node in this.fileTree.Nodes)
            treeNodeList.Add(node);
        FileType movedFile = (FileType)treeNodeList[oldIndex].Tag;
        FileType followingFile;
        // followingFile is the file that must follow the moved file afterwards. Moving up, that is the old
        // upper neighbour. Moving down, it is the node after the new slot, or null when the file
        // becomes last.
        if (moveUp)
        {
            followingFile = (FileType)treeNodeList[newIndex].Tag;
        }
        else
        {
            int afterIndex = newIndex + 1;
            int count = treeNodeList.Count;
            // Example: with three files, moving index 1 down gives newIndex 2 and afterIndex 3,
            // which is not below count, so followingFile is null and the file goes to the end of
            // the project list.
            followingFile = afterIndex >= count ? (FileType)null : (FileType)treeNodeList[newIndex + 1].Tag;
        }
        // treeNode is the node at oldIndex, so these two assignments swap the two entries.
        treeNodeList[oldIndex] = treeNodeList[newIndex];
        treeNodeList[newIndex] = treeNode;
        // Clearing and re-adding every node reorders the TreeView, because its node collection
        // offers no swap.
        this.fileTree.Nodes.Clear();
        for (int nodeIndex = 0; nodeIndex < treeNodeList.Count; ++nodeIndex)
            this.fileTree.Nodes.Add(treeNodeList[nodeIndex]);
        this.fileTree.SelectedNode = treeNodeList[newIndex];
        this.ReorderFileList(movedFile, followingFile);
        this.fileTree.Focus();
    }

    /// <summary>
    /// Moves file within the project's list_0 so that it sits directly before nextFile, or at the
    /// end when nextFile is null. Both files are found by reference. When either is missing or they
    /// are the same entry, the list is left as it is, but the main form and chart are still
    /// updated.
    /// </summary>
    private void ReorderFileList(FileType file, FileType nextFile)
    {
        int num1 = -1;
        int nextIndex = -1;
        int fileIndex = num1;
        for (int index = 0; index < this.GetProjectModel().list_0.Count; ++index)
        {
            if (this.GetProjectModel().list_0[index] == file)
            {
                fileIndex = index;
                break;
            }
        }
        if (nextFile == null)
        {
            if (fileIndex >= 0)
            {
                this.GetProjectModel().list_0.RemoveAt(fileIndex);
                this.GetProjectModel().list_0.Add(file);
            }
        }
        else
        {
            for (int index = 0; index < this.GetProjectModel().list_0.Count; ++index)
            {
                if (this.GetProjectModel().list_0[index] == nextFile)
                {
                    nextIndex = index;
                    break;
                }
            }
            if (fileIndex >= 0 && nextIndex >= 0 && fileIndex != nextIndex)
            {
                // Moving toward the front shifts the entries between nextIndex and fileIndex back
                // by one, then writes file at nextIndex. Example: [A,B,C,D] with file D at 3 and
                // nextFile B at 1 becomes [A,D,B,C].
                if (nextIndex < fileIndex)
                {
                    for (int index = fileIndex; index > nextIndex; --index)
                        this.GetProjectModel().list_0[index] = this.GetProjectModel().list_0[index - 1];
                    this.GetProjectModel().list_0[nextIndex] = file;
                }
                else if (nextIndex > fileIndex)
                {
                    // Moving toward the back, nextFile itself slides down one, so the file lands
                    // at nextIndex-1. Example: file at 1 and nextFile at 4 gives [0,2,3,file,4].
                    int targetIndex = nextIndex - 1;
                    for (int index = fileIndex; index < targetIndex; ++index)
                        this.GetProjectModel().list_0[index] = this.GetProjectModel().list_0[index + 1];
                    this.GetProjectModel().list_0[targetIndex] = file;
                }
            }
        }
        // These calls run whether or not the list changed.
        this.mainForm.method_487(false);
        this.UpdateChart();
    }

    private void OnRemoveLayers(object sender, CommandEventArgs e)
    {
        try
        {
            // The dialog is modal and is disposed once it closes.
            RemoveLayersDialog dialog = new RemoveLayersDialog(this.mainForm);
            dialog.ShowDialog();
            dialog.Dispose();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Closing the selected file goes through SaveFile, which asks first when the file has unsaved
    /// changes.
    /// </summary>
    private void OnCloseSelectedFile(object sender, CommandEventArgs e)
    {
        this.SaveFile(this.GetSelectedFile());
    }

    /// <summary>
    /// Removes file from the project. When HasChanged is set, the user is first shown
    /// ShowSaveDialog with the file path, or the Name when the path is empty. Removal continues
    /// only when the dialog returns 1. A null file, or a busy tree, makes this do nothing.
    /// </summary>
    internal void SaveFile(FileType file)
    {
        try
        {
            if (this.fileTree.IsBusy() || file == null)
                return;
            if (file.HasChanged)
            {
                string displayName = file.FilePath;
                if (string.IsNullOrEmpty(displayName))
                    displayName = file.Name;
                if (this.ShowSaveDialog(displayName, 1, (TaskDialogButtons)2) != 1)
                    return;
            }
            this.RemoveFileFromList(file);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Builds a task dialog headed by fileName with two command buttons, ids 0 and 1, and returns
    /// the id that ShowDialog reports. count only affects the wording of the first button's note.
    /// </summary>
    internal int ShowSaveDialog(string fileName, int count, TaskDialogButtons buttons)
    {
        string heading = Localizer2.GetLocalizedString("2588");
        string content = fileName;
        TaskDialog dialog = new TaskDialog(null);
        dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("2589"), heading, content, buttons, 0);
        string removeText = this.CommandRemoveFunction.Properties.Text.ToLower();
        // The lowercased text of the remove-function command gets an "s" suffix only when the
        // language code is 0 and count is above 1.
        if (Localizer2.GetLanguage() == 0 && count > 1)
            removeText += "s";
        string saveNote = string.Format(Localizer2.GetLocalizedString("2592"), (object)removeText);
        dialog.AddButtonWithDetail(0, Resources.save48, Localizer2.GetLocalizedString("2589"), saveNote);
        string cancelNote = string.Format(Localizer2.GetLocalizedString("2595"), (object)string.Empty);
        dialog.AddButtonWithDetail(1, Resources.cancel48, Localizer2.GetLocalizedString("2596"), cancelNote);
        return dialog.ShowDialog();
    }

    /// <summary>
    /// SaveAll on the main form runs only when method_6 reports success for the file.
    /// </summary>
    private void RemoveFileFromList(FileType file)
    {
        if (!this.GetProjectModel().method_6(file, true))
            return;
        this.mainForm.SaveAll();
    }

    /// <summary>
    /// Finds the first top-level node whose Tag is this same FileType instance, by reference
    /// comparison. It removes that node and refreshes. When no node matches, it returns without
    /// refreshing.
    /// </summary>
    internal void RemoveFileNode(FileType file)
    {
        if (file == null)
            return;
        IEnumerator enumerator = this.fileTree.Nodes.GetEnumerator();
        try
        {
            TreeNode treeNode;
            do
            {
                if (!enumerator.MoveNext())
                    return;
                treeNode = (TreeNode)enumerator.Current;
            }
            while (treeNode.Tag != file);
            this.fileTree.Nodes.Remove(treeNode);
            this.RefreshView(true);
        }
        finally
        {
            if (enumerator is IDisposable disposable)
                disposable.Dispose();
        }
    }

    /// <summary>
    /// Resets the chart, the tree, the panels, the grids and the selection state. When keepProject
    /// is false it also clears the events, unchecks the properties command and empties the project
    /// file list. Any exception is only written to the console.
    /// </summary>
    public void ClearAll(bool keepProject)
    {
        try
        {
            if (!keepProject)
            {
                this.EventsManager.ClearAllEvents();
                this.PropertiesCommand.Checked = false;
                this.GetProjectModel().list_0.Clear();
            }
            this.graphScatter.PeFunction.Reset();
            this.Graph.PeFunction.Reset();
            this.timeSeriesTypes.Clear();
            this.functionTypes.Clear();
            this.gcontrol7_0.items.Clear();
            this.fileTree.Nodes.Clear();
            this.treatmentPanel.ClearEventData();
            this.derivePanel.ResetInputs();
            this.gclass69_0.Reset();
            this.functionTypes.Clear();
            this.timeSeriesTypes.Clear();
            this.Graph.Visible = false;
            this.graphScatter.Visible = false;
            this.patternCreator.ClearAll();
            this.data.ClearSeries();
            this.idfTab.ClearSeries();
            this.graphScatter.Refresh();
            this.cmbScatter.items.Clear();
            this.dgvEvents.DataSource = (object)null;
            this.dgvEvents.Columns.Clear();
            this.lblCalibration.Text = (string)null;
            this.gclass199_0.Items.Clear();
            this.gclass199_0.SelectedIndex = -1;
            this.gclass199_0.Refresh();
            this.MarkerX = 0.0;
            this.lastSelectedIndex = -1;
            this.RefreshView(true);
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Lets the user edit the start and end time for PI Server TSL data and applies it at the level
    /// of the selected node. A file node sets every location of every function, a function node
    /// sets all of its locations, and a location node sets only itself.
    /// </summary>
    private void OnSetDataPeriod(object sender, CommandEventArgs e)
    {
        FileType fileType = (FileType)null;
        FunctionType function = (FunctionType)null;
        PCSWMM.TimeSeriesType timeSeriesType = (PCSWMM.TimeSeriesType)null;
        try
        {
            // isRecentlyShown is consumed here, so the handler acts once for each time the flag is
            // set elsewhere.
            if (!this.gclass84_0.isRecentlyShown)
                return;
            this.gclass84_0.isRecentlyShown = false;
            TreeNode treeNode = this.fileTree.SelectedNode;
            if (treeNode == null)
                return;
            // The series whose period seeds the dialog is the first location of the first function
            // for a file node, the node's own series for level 3, and the function's first
            // location otherwise. A category node, whose Tag is not a FunctionType, leaves
            // fileType null and returns below.
            if (treeNode.Level == 0)
            {
                if (treeNode.Tag is FileType taggedFile)
                {
                    fileType = taggedFile;
                    if (fileType.Fns != null && fileType.Fns.Count > 0)
                    {
                        FunctionType fn = fileType.Fns[0];
                        if (fn.Locations != null && fn.Locations.Count > 0)
                            timeSeriesType = fn.Locations[0];
                    }
                }
            }
            else if (treeNode.Level == 3)
            {
                if (treeNode.Tag is PCSWMM.TimeSeriesType taggedSeries)
                {
                    timeSeriesType = taggedSeries;
                    if (timeSeriesType.Fn != null)
                        fileType = timeSeriesType.Fn.TSFile;
                }
            }
            else if (treeNode.Tag is FunctionType taggedFunction)
            {
                function = taggedFunction;
                fileType = function.TSFile;
                if (function.Locations != null && function.Locations.Count > 0)
                    timeSeriesType = function.Locations[0];
            }
            // Only files in FileTSL format whose TSL type is PIServer have a period to set. Every
            // other file returns here.
            if (fileType == null || fileType.Format != FileFormat.FileTSL || fileType.TSL.Type != PCSWMM.Enums.TSLType.PIServer)
                return;
            DateTime startTime;
            DateTime endTime;
            // With no series, or dates that Convert.ToDateTime cannot parse, the dialog opens on a
            // window of exactly one day ending at the current time.
            if (timeSeriesType == null)
            {
                endTime = DateTime.Now;
                startTime = endTime.AddDays(-1.0);
            }
            else
            {
                try
                {
                    startTime = Convert.ToDateTime(timeSeriesType.StartTime);
                    endTime = Convert.ToDateTime(timeSeriesType.EndTime);
                }
                catch
                {
                    endTime = DateTime.Now;
                    startTime = endTime.AddDays(-1.0);
                }
            }
            List<DisaggregationEngine.StormEvent> tsEvents = new List<DisaggregationEngine.StormEvent>();
            DisaggregationEngine.StormEvent stormEvent = new DisaggregationEngine.StormEvent()
            {
                StartTime = startTime,
                EndTime = endTime
            };
            tsEvents.Add(stormEvent);
            // The single StormEvent is handed to the dialog inside the list, and after OK its
            // StartTime and EndTime are read back from that same object.
            FormEditEvent formEditEvent = new FormEditEvent(this.mainForm, tsEvents)
            {
                readOnlyMode = true
            };
            DialogResult dialogResult = formEditEvent.ShowDialog();
            formEditEvent.Dispose();
            if (dialogResult != DialogResult.OK)
                return;
            startTime = stormEvent.StartTime;
            endTime = stormEvent.EndTime;
            if (treeNode.Level == 3)
            {
                timeSeriesType?.SetPeriod(startTime, endTime);
            }
            else if (treeNode.Level == 0)
            {
                int index1 = 0;
                for (int count = fileType.Fns.Count; index1 < count; ++index1)
                {
                    FunctionType fn = fileType.Fns[index1];
                    if (fn != null && fn.Locations != null)
                    {
                        int index2 = 0;
                        for (int count2 = fn.Locations.Count; index2 < count2; ++index2)
                        {
                            timeSeriesType = fn.Locations[index2];
                            timeSeriesType.SetPeriod(startTime, endTime);
                        }
                    }
                }
            }
            else if (function != null && function.Locations != null)
            {
                int index = 0;
                for (int count = function.Locations.Count; index < count; ++index)
                {
                    timeSeriesType = function.Locations[index];
                    timeSeriesType.SetPeriod(startTime, endTime);
                }
            }
            this.RefreshView(true);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Loads the data of the selected function node (level 2) and marks its locations as selected.
    /// For DAILY files whose first location is not yet loaded, it imports the first location of
    /// every function in the file that shares the selected function's category, type and units.
    /// Other node levels do nothing.
    /// </summary>
    private void OnLoadFunctionData(object sender, CommandEventArgs e)
    {
        DssImporter importer = new DssImporter(this.mainForm);
        try
        {
            // The same consume-once guard as in OnSetDataPeriod.
            if (!this.gclass84_0.isRecentlyShown)
                return;
            this.gclass84_0.isRecentlyShown = false;
            TreeNode selectedNode = this.fileTree.SelectedNode;
            if (selectedNode != null && selectedNode.Level == 2)
            {
                FunctionType selectedFunction = (FunctionType)selectedNode.Tag;
                FileType tsFile = selectedFunction.TSFile;
                // Nothing is loaded when auto refresh is on and this file's path matches
                // string_110 on gclass1_0, comparing case-insensitively after trimming.
                if (this.mainForm.gclass1_0 != null && this.IsAutoRefreshChecked() && AppHelpers.EqualsIgnoreCaseTrimmed(tsFile.FilePath, this.mainForm.gclass1_0.string_110))
                    return;
                // Output files load a function lazily, by its Index, the first time it is opened.
                if (tsFile.IsOutput && !selectedFunction.Loaded)
                    selectedFunction.Load(selectedFunction.Index);
                foreach (TreeNode node in selectedNode.Nodes)
                {
                    node.ImageKey = SelectedKey;
                    node.SelectedImageKey = SelectedKey;
                }
                if (tsFile.Format == FileFormat.DAILY)
                {
                    PCSWMM.TimeSeriesType firstLocation = selectedFunction.Locations[0];
                    string category = selectedFunction.Category;
                    string type = selectedFunction.Type;
                    string dataUnits = selectedFunction.DataUnits;
                    if (!firstLocation.IsLoaded)
                    {
                        int importCount = 0;
                        this.mainForm.SetProgressBar(Localizer2.GetLocalizedString("4525"), selectedFunction.Locations.Count);
                        int index = 0;
                        // The inner loop advances index to the next function that matches on
                        // category, type and units. The outer loop ends when none is left.
                        // Example: with Fns [rain, flow, rain] and rain selected, indexes 0 and 2
                        // are imported, giving an importCount of 2.
                        while (true)
                        {
                            while (index < tsFile.Fns.Count)
                            {
                                selectedFunction = tsFile.Fns[index];
                                if (selectedFunction.CategoryIs(category) && selectedFunction.TypeIs(type) && selectedFunction.UnitsAre(dataUnits))
                                    break;
                                ++index;
                            }
                            if (index >= tsFile.Fns.Count)
                                break;
                            firstLocation = selectedFunction.Locations[0];
                            importer.ImportSeriesFromDss(firstLocation, false);
                            ++importCount;
                            this.mainForm.imethod_16(importCount);
                            ++index;
                        }
                        // The file node is rebuilt after the import, then the progress bar is
                        // closed.
                        this.AddFileNode(this.fileTree, tsFile, true);
                        this.mainForm.CloseBar();
                    }
                }
                selectedNode.Expand();
                this.ApplyTreeSelection(selectedNode);
                // isMinorTicksVisible is true only while this RefreshView call runs.
                // ShowLoadingImages does nothing unless it is set.
                this.isMinorTicksVisible = true;
                this.RefreshView(true);
                this.isMinorTicksVisible = false;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            // The flag is cleared here as well, so a failure inside the refresh cannot leave it
            // set.
            this.isMinorTicksVisible = false;
        }
    }

    /// <summary>
    /// While isMinorTicksVisible is set and a function node is selected, each child location whose
    /// series is not loaded goes back to the unselected image, and the view is refreshed.
    /// </summary>
    private void ShowLoadingImages()
    {
        if (!this.isMinorTicksVisible)
            return;
        TreeNode selectedNode = this.fileTree.SelectedNode;
        if (selectedNode == null || selectedNode.Level != 2)
            return;
        foreach (TreeNode node in selectedNode.Nodes)
        {
            if (!((PCSWMM.TimeSeriesType)node.Tag).IsLoaded)
            {
                node.ImageKey = UnselectedKey;
                node.SelectedImageKey = UnselectedKey;
            }
        }
        this.RefreshView(true);
    }

    /// <summary>
    /// Marks the chart dirty, then drops the current selection in a way that suits the active tab.
    /// The duration and IDF tabs keep it. The scatter tab clears only the event grid's selection,
    /// and only when it has rows. The events tab also resets the selected event row before
    /// CancelSelection. The data tab skips CancelSelection while either of its grids is editing a
    /// cell.
    /// </summary>
    internal void HandleEventsTabAction()
    {
        this.IsDirty = true;
        if (this.IsDurationTabSelected() || this.IsIdfTabSelected())
            return;
        if (this.IsScatterTabSelected())
        {
            if (this.dgvEvents.Rows.Count == 0)
                return;
            this.dgvEvents.ClearSelection();
        }
        else
        {
            if (this.control4_0.SelectedTab == this.ntpEvents)
                this.EventsManager.SelectEventRow(null, string.Empty, false);
            else if (this.control4_0.SelectedTab == this.ntpData && (this.data.GetGrid().IsCurrentCellInEditMode || this.idfTab.GetCurveGrid().IsCurrentCellInEditMode))
                return;
            this.CancelSelection();
        }
    }

    /// <summary>
    /// isBusy is checked by ApplyFunctionsToNodes after each matched location, which then closes
    /// the progress bar and stops.
    /// </summary>
    internal void SetCancelRequested() => this.isBusy = true;

    /// <summary>
    /// state must be a List&lt;LayerLinks&gt;; a null state returns at once. The first pass stores
    /// each layer's selected shape ids and totals the progress steps. The second pass calls
    /// ApplyFunctionsToNodes for every link group that has both linked values and checked entries.
    /// The tab switch runs through Invoke, and the tree refresh is posted with BeginInvoke, so the
    /// batch can run off the UI thread.
    /// </summary>
    private void RunBatchProcessing(object state)
    {
        try
        {
            // legendPosition counts the locations marked during this batch, starting from 0.
            this.legendPosition = 0;
            if (state == null)
                return;
            List<LayerLinks> structList = (List<LayerLinks>)state;
            int totalSteps = 0;
            int index1 = 0;
            for (int count1 = structList.Count; index1 < count1; ++index1)
            {
                structList[index1].ShapeIds = AppHelpers.GetSelectedShapeIds(structList[index1].Layer);
                if (structList[index1].ShapeIds.Count != 0)
                {
                    int checkedCount = 0;
                    int index2 = 0;
                    for (int count2 = structList[index1].Links.Count; index2 < count2; ++index2)
                    {
                        LinkGroup linkGroup = structList[index1].Links[index2];
                        int index3 = 0;
                        for (int count3 = linkGroup.Entries.Count; index3 < count3; ++index3)
                        {
                            if (linkGroup.Entries[index3].IsChecked)
                                ++checkedCount;
                        }
                    }
                    // Each layer adds its selected shape count times its total checked entries.
                    // Example: 3 selected shapes and 2 checked entries across its groups give 6
                    // steps.
                    if (checkedCount > 0)
                        totalSteps += structList[index1].ShapeIds.Count * checkedCount;
                }
            }
            // With no selected shapes or no checked entries anywhere, the batch ends before the
            // progress bar is shown.
            if (totalSteps == 0)
                return;
            int progressTotal = totalSteps;
            this.mainForm.SetProgressBar(Localizer2.GetLocalizedString("5196"), totalSteps);
            this.mainForm.imethod_15(1, 1);
            int progressStart = 0;
            int matchedFunctions = 0;
            bool expandFirst = true;
            int index4 = 0;
            for (int count = structList.Count; index4 < count; ++index4)
            {
                if (structList[index4].ShapeIds.Count != 0)
                {
                    int index5 = 0;
                    for (int count4 = structList[index4].Links.Count; index5 < count4; ++index5)
                    {
                        LinkGroup linkGroup = structList[index4].Links[index5];
                        List<string> linkedValues = linkGroup.GetLinkedValues(structList[index4].ShapeIds);
                        List<LinkEntry> entries = linkGroup.GetCheckedEntries();
                        if (linkedValues.Count != 0 && entries.Count != 0)
                        {
                            // matchedFunctions is passed by ref, so the cap of 5 in
                            // ApplyFunctionsToNodes counts across all groups. expandFirst is true
                            // only for the first group that gets applied.
                            this.ApplyFunctionsToNodes(linkGroup.FileType, entries, linkedValues, progressStart, ref matchedFunctions, expandFirst, progressTotal);
                            expandFirst = false;
                        }
                    }
                }
            }
            // With auto refresh on, legendPosition gets one more, which changes the scatter check
            // in SwitchToObjectiveTab.
            if (this.IsAutoRefreshChecked())
                ++this.legendPosition;
            this.Invoke((Delegate)new Action(this.SwitchToObjectiveTab));
            if (this.IsAutoRefreshChecked())
                this.RefreshCharts();
            this.RefreshTreeState();
            this.mainForm.CloseBar();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// From the idfTab2 tab the view always moves to the objective tab. From the scatter tab it
    /// moves only when legendPosition is exactly 1. Example: one marked location with auto refresh
    /// off gives 1 and switches. The same match with auto refresh on gives 2 and stays.
    /// </summary>
    private void SwitchToObjectiveTab()
    {
        if (this.control4_0.SelectedTab == this.idfTab2)
            this.control4_0.SelectedTab = this.ntpObjective;
        else
        {
            if (this.control4_0.SelectedTab != this.ntpScatter || this.legendPosition != 1)
                return;
            this.control4_0.SelectedTab = this.ntpObjective;
        }
    }

    /// <summary>
    /// Off the UI thread, RebuildSeriesTree is posted with BeginInvoke and this returns at once. On
    /// the UI thread it runs directly.
    /// </summary>
    public void RefreshCharts()
    {
        if (this.InvokeRequired)
        {
            GigaChart.RefreshHandler method = new GigaChart.RefreshHandler(this.RebuildSeriesTree);
            this.BeginInvoke((Delegate)method);
        }
        else
            this.RebuildSeriesTree();
    }

    /// <summary>
    /// Marks the location nodes of file whose text matches any entry in names, within the functions
    /// chosen by entries. It advances the shared progress bar, and from the first match it fills
    /// gclass69_0 and picks the node to select. The tree path is expanded as matches are found.
    /// </summary>
    private void ApplyFunctionsToNodes(
      FileType file,
      List<LinkEntry> entries,
      List<string> names,
      int progress,
      ref int matchedFunctions,
      bool expandFirst,
      int total)
    {
        bool isFirstMatch = true;
        TreeNode nodeToSelect = (TreeNode)null;
        if (entries == null || entries.Count == 0 || names == null || names.Count == 0)
            return;
        // The file's top-level node comes from FindOrAddTreeNode with false as its last argument.
        // When none is returned, nothing is marked.
        TreeNode treeNode = this.FindOrAddTreeNode(this.fileTree, file, false);
        if (treeNode == null)
            return;
        // The category set ignores case, because it is compared with category node text. A
        // function with no category is given GeneralGroup, so it matches the category node of that
        // name.
        Dictionary<string, int> categories = new Dictionary<string, int>((IEqualityComparer<string>)StringComparer.InvariantCultureIgnoreCase);
        int index1 = 0;
        for (int count = entries.Count; index1 < count; ++index1)
        {
            FunctionType fn = file.Fns[entries[index1].FunctionIndex];
            if (string.IsNullOrEmpty(fn.Category))
                fn.Category = GeneralGroup;
            if (!categories.ContainsKey(fn.Category))
                categories.Add(fn.Category, index1);
        }
        foreach (TreeNode categoryNode in treeNode.Nodes)
        {
            if (!categories.ContainsKey(categoryNode.Text))
                continue;
            bool anyMarked = false;
            foreach (TreeNode functionNode in categoryNode.Nodes)
            {
                FunctionType function = (FunctionType)functionNode.Tag;
                int index2 = 0;
                // The function node is matched by reference against the Fns entries chosen by
                // entries.
                while (index2 < entries.Count && function != file.Fns[entries[index2].FunctionIndex])
                    ++index2;
                if (index2 < entries.Count)
                {
                    int matchCount = 0;
                    // A function node with no children is expanded once so its location nodes
                    // exist before matching.
                    if (functionNode.Nodes.Count == 0)
                        this.ExpandNodeSafe(functionNode, false);
                    foreach (TreeNode locationNode in functionNode.Nodes)
                    {
                        for (int index3 = 0; index3 < names.Count; ++index3)
                        {
                            if (!AppHelpers.EqualsIgnoreCaseTrimmed(names[index3], locationNode.Text))
                                continue;
                            PCSWMM.TimeSeriesType series = (PCSWMM.TimeSeriesType)locationNode.Tag;
                            // A location whose series is not loaded and cannot be loaded by
                            // EnsureLoaded is skipped, without marking or progress.
                            if (!series.IsLoaded && !series.EnsureLoaded())
                                continue;
                            this.SetNodeImageKey(SelectedKey, locationNode);
                            anyMarked = true;
                            ++this.legendPosition;
                            // When the progress maximum no longer equals total, the bar is reset
                            // to total before it advances.
                            if (total != this.mainForm.ProgressMaximum2())
                                this.mainForm.SetProgressBar(Localizer2.GetLocalizedString("5196"), total);
                            ++progress;
                            this.mainForm.imethod_15(progress, 1);
                            ++matchCount;
                            // matchedFunctions grows once per function node, on its first matching
                            // location.
                            if (matchCount == 1)
                                ++matchedFunctions;
                            if (this.isBusy)
                            {
                                this.mainForm.CloseBar();
                                return;
                            }
                            if (isFirstMatch)
                            {
                                this.gclass69_0.Properties.TypeName = function.Type;
                                this.gclass69_0.Properties.Units = function.DataUnits;
                                this.gclass69_0.Properties.Location = locationNode.Text;
                                isFirstMatch = false;
                                // With a single name the matching location is selected. With
                                // several names its function node is selected instead.
                                if (names.Count == 1)
                                    nodeToSelect = locationNode;
                                else
                                    nodeToSelect = functionNode;
                                if (expandFirst)
                                    this.ExpandNodePath(treeNode, categoryNode, functionNode, nodeToSelect);
                            }
                        }
                    }
                    // Function nodes with 100 or more locations are not expanded for later
                    // matches.
                    if (anyMarked && functionNode.Nodes.Count < 100)
                        this.ExpandNodePath(treeNode, categoryNode, functionNode, nodeToSelect);
                }
                // Once five functions have matched, the remaining function nodes of each category
                // are skipped.
                if (matchedFunctions >= 5)
                    break;
            }
        }
    }

    /// <summary>
    /// Expands the file, category and function nodes and selects selectNode. Off the UI thread this
    /// is posted with BeginInvoke and may run after the caller goes on.
    /// </summary>
    private void ExpandNodePath(
      TreeNode fileNode,
      TreeNode categoryNode,
      TreeNode functionNode,
      TreeNode selectNode)
    {
        if (this.Graph.InvokeRequired)
        {
            GigaChart.NodePathHandler method = new GigaChart.NodePathHandler(this.ExpandAndSelect);
            this.BeginInvoke((Delegate)method, (object)fileNode, (object)categoryNode, (object)functionNode, (object)selectNode);
        }
        else
            this.ExpandAndSelect(fileNode, categoryNode, functionNode, selectNode);
    }

    private void ExpandAndSelect(
      TreeNode fileNode,
      TreeNode categoryNode,
      TreeNode functionNode,
      TreeNode selectNode)
    {
        fileNode.Expand();
        categoryNode.Expand();
        functionNode.Expand();
        this.fileTree.SelectedNode = selectNode;
    }

    /// <summary>
    /// Runs RefreshView(true) on the UI thread, posting it with BeginInvoke when called from
    /// another thread.
    /// </summary>
    private void RefreshTreeState()
    {
        if (this.Graph.InvokeRequired)
        {
            GigaChart.FlagHandler method = new GigaChart.FlagHandler(this.RefreshView);
            this.BeginInvoke((Delegate)method, (object)true);
        }
        else
            this.RefreshView(true);
    }

    /// <summary>
    /// Off the UI thread the given key is posted to SetNodeImageKeyOnUi. On the UI thread the node
    /// is given SelectedKey. The only shown caller passes SelectedKey, so both paths set the same
    /// key.
    /// </summary>
    private void SetNodeImageKey(string imageKey, TreeNode node)
    {
        if (this.fileTree.InvokeRequired)
        {
            GigaChart.NamedNodeHandler method = new GigaChart.NamedNodeHandler(this.SetNodeImageKeyOnUi);
            this.BeginInvoke((Delegate)method, (object)imageKey, (object)node);
        }
        else
        {
            node.SelectedImageKey = SelectedKey;
            node.ImageKey = SelectedKey;
        }
    }

    private void SetNodeImageKeyOnUi(string imageKey, TreeNode node)
    {
        node.SelectedImageKey = imageKey;
        node.ImageKey = imageKey;
    }

    /// <summary>
    /// An index outside list_0 is ignored, and exceptions are only written to the console.
    /// </summary>
    internal void SelectFileAt(int index)
    {
        try
        {
            if (index < 0 || index >= this.GetProjectModel().list_0.Count)
                return;
            FileType file = this.GetProjectModel().list_0[index];
            this.ClearSelectionForFile(file);
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Resets the marks of the first top-level node whose Tag is this file. Location nodes get the
    /// unselected image. For function nodes that have no child nodes, IsSelected is cleared on the
    /// model locations directly, so the marks are also gone when those nodes are later filled.
    /// </summary>
    private void ClearSelectionForFile(FileType file)
    {
        try
        {
            if (file == null)
                return;
            foreach (TreeNode fileNode in this.fileTree.Nodes)
            {
                if (file != fileNode.Tag)
                    continue;
                foreach (TreeNode categoryNode in fileNode.Nodes)
                {
                    foreach (TreeNode functionNode in categoryNode.Nodes)
                    {
                        foreach (TreeNode locationNode in functionNode.Nodes)
                        {
                            locationNode.ImageKey = UnselectedKey;
                            locationNode.SelectedImageKey = UnselectedKey;
                        }
                        if (functionNode.Nodes.Count == 0)
                        {
                            FunctionType tag = (FunctionType)functionNode.Tag;
                            for (int index = 0; index < tag.Locations.Count; ++index)
                                tag.Locations[index].IsSelected = false;
                        }
                    }
                }
                break;
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Clears location marks under the selected node. A category clears its functions' locations,
    /// and a function clears its own locations. A file goes through its list index and
    /// SelectFileAt. A location node does nothing.
    /// </summary>
    private void OnClearMarks(object sender, CommandEventArgs e)
    {
        FileType fileType = (FileType)null;
        TreeNode treeNode = this.fileTree.SelectedNode;
        if (treeNode == null || treeNode.Level == 3)
            return;
        try
        {
            if (treeNode.Level == 1)
            {
                foreach (TreeNode node in treeNode.Nodes)
                {
                    foreach (TreeNode child in node.Nodes)
                    {
                        child.ImageKey = UnselectedKey;
                        child.SelectedImageKey = UnselectedKey;
                    }
                }
                fileType = (FileType)treeNode.Parent.Tag;
            }
            else if (treeNode.Level == 2)
            {
                foreach (TreeNode node in treeNode.Nodes)
                {
                    node.ImageKey = UnselectedKey;
                    node.SelectedImageKey = UnselectedKey;
                }
                fileType = (FileType)treeNode.Parent.Parent.Tag;
            }
            else if (treeNode.Level == 0)
            {
                fileType = (FileType)treeNode.Tag;
                // method_10 returns the file's index in an out value, which SelectFileAt
                // range-checks.
                this.mainForm.GetContext().method_10(fileType, out int fileIndex);
                this.SelectFileAt(fileIndex);
            }
            // When the file's path matches string_110 on gclass1_0 while auto refresh is on,
            // MarkScenarioFilesChanged is called before the refresh.
            if (this.IsAutoRefreshChecked() && this.mainForm.gclass1_0 != null && fileType != null && AppHelpers.EqualsIgnoreCaseTrimmed(fileType.FilePath, this.mainForm.gclass1_0.string_110))
                this.MarkScenarioFilesChanged();
            this.RefreshView(true);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Lets through only digits, '-', control characters below space and characters above DEL.
    /// Every other printable ASCII character, including '.', is replaced with '\0', and the BEL
    /// character is written to the console. Example: '7' passes, while 'a' and '.' are blocked.
    /// </summary>
    private void RestrictKeyPressDefault(object sender, KeyPressEventArgs e)
    {
        char ch = '\a';
        if (e.KeyChar >= ' ' && e.KeyChar <= ',' || e.KeyChar == '.' || e.KeyChar == '/' || e.KeyChar >= ':' && e.KeyChar <= '\u007F')
        {
            e.KeyChar = char.MinValue;
            Console.Write(ch);
        }
    }

    /// <summary>
    /// The same as RestrictKeyPressDefault except that '.' is allowed, so digits, '-' and '.' pass.
    /// </summary>
    private void RestrictKeyPressNoTab(object sender, KeyPressEventArgs e)
    {
        char ch = '\a';
        if (e.KeyChar >= ' ' && e.KeyChar <= ',' || e.KeyChar == '/' || e.KeyChar >= ':' && e.KeyChar <= '\u007F')
        {
            e.KeyChar = char.MinValue;
            Console.Write(ch);
        }
    }

    /// <summary>
    /// The ranges start after space and after ':', so space, '-', '.', '/', the digits and ':'
    /// pass. Example: '/' and ':' pass, while ';' and 'A' are blocked.
    /// </summary>
    private void RestrictKeyPressStrict(object sender, KeyPressEventArgs e)
    {
        char ch = '\a';
        if (e.KeyChar > ' ' && e.KeyChar <= ',' || e.KeyChar > ':' && e.KeyChar <= '\u007F')
        {
            e.KeyChar = char.MinValue;
            Console.Write(ch);
        }
    }
}
