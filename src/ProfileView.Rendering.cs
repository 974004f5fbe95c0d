using Nevron.GraphicsCore;
using Nevron.Presentation;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;
using PCSWMM.User_Controls;
using PCSWMM.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using TatukGIS.NDK;
using FunctionType = PCSWMM.FunctionType;

public partial class ProfileView : UserControl, IListHost, ITabHost, IFavoriteStore, INamedLayer
{
    private void TwoPanelCommand_Click(object sender, CommandEventArgs e)
    {
        if (FormMain.IsNetworkLoaded)
        {
            if (Tab.IconSize == FormMain.ExportMode.Alternate)
            {
                CommandAbout.Properties.ImageInfo.Image = Resources.two32;
            }
            else
            {
                CommandAbout.Properties.ImageInfo.Image = Resources.twoPanel16;
            }
            panelLayout = SortOrder2.Value1;
            barOptions.Refresh();
            RebuildPanels();
        }
        else
        {
            // Without a loaded network the layout falls back to one panel and the panels are not
            // rebuilt.
            panelLayout = SortOrder2.Value0;
            mainForm.ShowErrorNotice();
        }
    }

    private void HorizontalPanelCommand_Click(object sender, CommandEventArgs e)
    {
        if (FormMain.IsNetworkLoaded)
        {
            if (Tab.IconSize == FormMain.ExportMode.Alternate)
            {
                CommandAbout.Properties.ImageInfo.Image = Resources.horiz_32;
            }
            else
            {
                CommandAbout.Properties.ImageInfo.Image = Resources.horiz_16;
            }
            panelLayout = SortOrder2.Value2;
            barOptions.Refresh();
            RebuildPanels();
        }
        else
        {
            panelLayout = SortOrder2.Value0;
            mainForm.ShowErrorNotice();
        }
    }

    private void OnePanelCommand_Click(object sender, CommandEventArgs e)
    {
        if (Tab.IconSize == FormMain.ExportMode.Alternate)
        {
            CommandAbout.Properties.ImageInfo.Image = Resources.one32;
        }
        else
        {
            CommandAbout.Properties.ImageInfo.Image = Resources.onePanel16;
        }
        panelLayout = SortOrder2.Value0;
        barOptions.Refresh();
        RebuildPanels();
    }

    private int GetPanelCount()
    {
        // Value0 maps to one panel and Value3 to four. Every other value, including Value1 and
        // Value2, gives two.
        return panelLayout switch
        {
            SortOrder2.Value0 => 1,
            SortOrder2.Value3 => 4,
            _ => 2,
        };
    }

    private void RebuildPanels()
    {
        int count = GetPanelCount();
        // The playback timer is paused while panels are swapped and turned back on in finally.
        // This holds even on the early return, so a tick never lands on a half-built renderer
        // array.
        try
        {
            if (IsPlaying)
            {
                PlaybackTimer.Enabled = false;
            }
            if (renderers == null)
            {
                renderers = new ProfileRenderer[count];
                for (int i = 0; i < count; i++)
                {
                    renderers[i] = new ProfileRenderer(this, false);
                }
                SelectPanel(renderers[0]);
            }
            else
            {
                // With the same count the renderers are kept as they are, and only the layout and
                // drawing are refreshed.
                if (count == renderers.Length)
                {
                    ResetLayout();
                    RefreshProfilePanel();
                    return;
                }
                // Assigning the new array to renderers before filling it means GetCurrentProfile
                // below may already read the new, still partly empty array.
                ProfileRenderer[] oldRenderers = renderers;
                ProfileRenderer[] newRenderers = (renderers = new ProfileRenderer[count]);
                // When the panel count shrinks, renderers that hold conduits are kept first, in
                // their old order, and empty ones are dropped. For example, going from four panels
                // to two, where only panels 2 and 4 have data, keeps those two as the new panels 1
                // and 2.
                if (oldRenderers.Length > newRenderers.Length)
                {
                    Queue<ProfileRenderer> queue = new Queue<ProfileRenderer>();
                    for (int j = 0; j < oldRenderers.Length; j++)
                    {
                        if (oldRenderers[j].Conduits != null && oldRenderers[j].Conduits.Count > 0)
                        {
                            queue.Enqueue(oldRenderers[j]);
                        }
                    }
                    ProfileRenderer selected = null;
                    for (int k = 0; k < newRenderers.Length; k++)
                    {
                        if (queue.Count > 0)
                        {
                            newRenderers[k] = queue.Dequeue();
                        }
                        else
                        {
                            newRenderers[k] = new ProfileRenderer(this, false);
                        }
                        // The selection is kept only if the selected renderer survived into the
                        // new array. Otherwise the first panel becomes selected.
                        if (newRenderers[k] == GetCurrentProfile())
                        {
                            selected = GetCurrentProfile();
                        }
                    }
                    if (selected == null)
                    {
                        selected = newRenderers[0];
                    }
                    SelectPanel(selected);
                }
                else
                {
                    int index;
                    for (index = 0; index < oldRenderers.Length; index++)
                    {
                        newRenderers[index] = oldRenderers[index];
                    }
                    while (index < newRenderers.Length)
                    {
                        newRenderers[index] = new ProfileRenderer(this, false);
                        index++;
                    }
                }
            }
            ResetLayout();
            RefreshProfilePanel();
        }
        finally
        {
            UpdateCommandStates();
            if (IsPlaying)
            {
                PlaybackTimer.Enabled = true;
            }
        }
    }

    private string FormatSingleLink(string linkText)
    {
        char[] separator = new char[1] { '\r' };
        string text = null;
        try
        {
            string[] linkIds = linkText.Split(separator);
            if (linkIds.Length != 0)
            {
                PCSWMM.TLink link = mainForm.GetActiveProject().FindLink(linkIds[0]);
                TBaseNode node = mainForm.GetActiveProject().FindNode(link.Node1);
                string fromText = node.GetLayerName() + " " + node.ID;
                link = mainForm.GetActiveProject().FindLink(linkIds[linkIds.Length - 1]);
                node = mainForm.GetActiveProject().FindNode(link.Node2);
                string toText = node.GetLayerName() + " " + node.ID;
                text = string.Format(Localizer2.GetLocalizedString("5872"), fromText, toText);
            }
            return text;
        }
        catch
        {
            return string.Empty;
        }
    }

    private string FormatLinkPair(string linkText)
    {
        char[] separator = new char[1] { '\r' };
        string result = null;
        try
        {
            string[] linkIds = linkText.Split(separator);
            if (linkIds.Length == 1)
            {
                return FormatSingleLink(linkText);
            }
            if (linkIds.Length != 0)
            {
                PCSWMM.TLink link = mainForm.GetActiveProject().FindLink(linkIds[0]);
                TBaseNode node = mainForm.GetActiveProject().FindNode(link.Node2);
                string text = node.GetLayerName() + " " + node.ID;
                link = mainForm.GetActiveProject().FindLink(linkIds[linkIds.Length - 1]);
                node = mainForm.GetActiveProject().FindNode(link.Node1);
                string text2 = node.GetLayerName() + " " + node.ID;
                result = string.Format(Localizer2.GetLocalizedString("5872"), text, text2);
            }
            return result;
        }
        catch
        {
            return string.Empty;
        }
    }

    internal void ReloadProfiles(bool downstream, bool clearExisting)
    {
        try
        {
            PCSWMM.Profile.ProfileProperties properties = GetCurrentProfile().GetProfile();
            if (clearExisting)
            {
                mainForm.GetActiveProject().Profiles.Clear();
            }
            AppHelpers.ShowWaitCursor();
            FlowPathBuilder builder = new FlowPathBuilder();
            List<string> paths = builder.Build();
            // The flow paths are built in the downstream direction. For upstream profiles each
            // path's link order is reversed before naming.
            if (!downstream)
            {
                ReverseLinkLines(paths);
            }
            // The properties read above assume a current profile exists. A null one throws before
            // anything is cleared and is reported by the catch below.
            AddProfiles(paths, downstream, properties);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }

    private void ReverseLinkLines(List<string> paths)
    {
        char[] separator = new char[1] { '\r' };
        for (int i = 0; i < paths.Count; i++)
        {
            string[] linkIds = paths[i].Split(separator);
            Array.Reverse(linkIds);
            paths[i] = string.Join("\r", linkIds);
        }
    }

    private void AddProfiles(List<string> paths, bool downstream, PCSWMM.Profile.ProfileProperties properties)
    {
        bool replaceAll = false;
        // Sequence numbers are zero-padded to the digit count of the total so the names sort in
        // order. With 120 paths, path 7 becomes "007".
        string str = paths.Count.ToString();
        int length = str.Length;
        int replaced = 0;
        int added = 0;
        string format = Localizer2.GetLocalizedString("475") + " {0}. ";
        for (int i = 0; i < paths.Count; i++)
        {
            str = (i + 1).ToString();
            int padding = length - str.Length;
            if (padding > 0)
            {
                str = new string('0', padding) + str;
            }
            string text = string.Format(format, str);
            string name;
            if (downstream)
            {
                name = text + FormatSingleLink(paths[i]);
            }
            else
            {
                text = text + FormatLinkPair(paths[i]);
                name = text;
            }
            if (mainForm.GetActiveProject().Profiles.ContainsKey(name))
            {
                if (replaceAll)
                {
                    mainForm.GetActiveProject().Profiles.Remove(name);
                    replaced++;
                }
                else
                {
                    DlgResult dlgResult = FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("5874"), name), MessageButtons.YesToAllNoCancel, MessageBoxIcon.Question);
                    // Yes to all replaces this profile and every later clash without asking again.
                    // No skips only this one. Cancel stops the loop but still reports what has
                    // been done so far. Yes falls through to a single replacement.
                    if (dlgResult == DlgResult.Yes2All)
                    {
                        replaceAll = true;
                    }
                    else if (dlgResult == DlgResult.No)
                    {
                        continue;
                    }
                    if (dlgResult == DlgResult.Cancel)
                    {
                        break;
                    }
                    mainForm.GetActiveProject().Profiles.Remove(name);
                    replaced++;
                }
            }
            else
            {
                added++;
            }
            // The new favourite takes its display properties from the current panel's profile, so
            // every generated profile looks like the one on screen.
            PCSWMM.User_Controls.TProfileFavorite favorite = new PCSWMM.User_Controls.TProfileFavorite(name);
            favorite.Properties.CopyFrom(properties, true, true);
            favorite.ProfileLinks = paths[i];
            mainForm.GetActiveProject().Profiles.Add(name, favorite);
        }
        ReportProfileCounts(added, replaced);
    }

    private void ReportProfileCounts(int added, int replaced)
    {
        if (replaced <= 0 && added <= 0)
        {
            return;
        }
        string tooltipTemp = profileSelector.Text;
        SetProfileName(tooltipTemp);
        string text = string.Empty;
        if (added > 0)
        {
            text = string.Format(Localizer2.GetLocalizedString("5875"), added);
        }
        if (replaced > 0)
        {
            text = ((text.Length != 0) ? (text + "\r\n" + string.Format(Localizer2.GetLocalizedString("5876"), replaced)) : string.Format(Localizer2.GetLocalizedString("5876"), replaced));
        }
        FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Asterisk);
        mainForm.RefreshStatusSafe(false);
        if (mainForm.IsSwmmEngine())
        {
            mainForm.DetailsPanel.RefreshDetails(true);
        }
    }

    public void Reset()
    {
        string message = string.Empty;
        OpenFileDialog openFileDialog = new OpenFileDialog();
        try
        {
            openFileDialog.Filter = Localizer2.GetLocalizedString("2094");
            openFileDialog.Title = Localizer2.GetLocalizedString("5877");
            openFileDialog.InitialDirectory = mainForm.GetFolderSettings().GetFolder(40);
            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            string fileName = openFileDialog.FileName;
            // The chosen file is parsed first. Its saved profiles are then read from the project
            // database if one exists, and otherwise from the ini file.
            PCSWMM.TBaseProject project = LoadProjectFile(fileName);
            mainForm.GetFolderSettings().SetFolder(40, Path.GetDirectoryName(fileName));
            ProjectFile projectFile = new ProjectFile(fileName, false);
            if (File.Exists(projectFile.DatabasePath))
            {
                projectFile.LoadProfiles(project);
            }
            else if (File.Exists(projectFile.IniFilePath))
            {
                ProjectFile.LoadSavedProfiles(projectFile.IniFilePath, project);
            }
            if (project.Profiles == null || project.Profiles.Count == 0)
            {
                message = string.Format(Localizer2.GetLocalizedString("5878"), Path.GetFileName(fileName));
                FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                return;
            }
            List<string> list = new List<string>();
            foreach (string key in project.Profiles.Keys)
            {
                list.Add(key);
            }
            using FormImportSaved formImportSaved = new FormImportSaved(list, Path.GetFileName(fileName), Localizer2.GetLocalizedString("5879"), mainForm);
            if (formImportSaved.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            bool replaceAll = false;
            bool skipAll = false;
            int replaced = 0;
            int added = 0;
            for (int i = 0; i < formImportSaved.SelectedIndices.Count; i++)
            {
                string text = list[formImportSaved.SelectedIndices[i]];
                if (mainForm.GetActiveProject().Profiles.ContainsKey(text))
                {
                    if (replaceAll)
                    {
                        mainForm.GetActiveProject().Profiles.Remove(text);
                        replaced++;
                    }
                    else
                    {
                        // Once No to all is chosen, every later clash is skipped without a prompt.
                        if (skipAll)
                        {
                            continue;
                        }
                        DlgResult dlgResult = FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("5874"), text), AppConstants.WaitCaption, MessageButtons.YesToAllNoToAll, MessageBoxIcon.Question);
                        if (dlgResult == DlgResult.Yes2All)
                        {
                            replaceAll = true;
                        }
                        else if (dlgResult == DlgResult.No2All)
                        {
                            skipAll = true;
                            continue;
                        }
                        else if (dlgResult == DlgResult.No)
                        {
                            continue;
                        }
                        mainForm.GetActiveProject().Profiles.Remove(text);
                        replaced++;
                    }
                }
                else
                {
                    added++;
                }
                // Imported profiles are added by reference from the temporary project rather than
                // rebuilt.
                project.Profiles.TryGetValue(text, out var value);
                mainForm.GetActiveProject().Profiles.Add(text, value);
            }
            if (added <= 0 && replaced <= 0)
            {
                return;
            }
            string tooltipTemp = profileSelector.Text;
            SetProfileName(tooltipTemp);
            message = string.Empty;
            if (added > 0)
            {
                message = string.Format(Localizer2.GetLocalizedString("5880"), added);
            }
            if (replaced > 0)
            {
                message = ((message.Length != 0) ? (message + "\r\n" + string.Format(Localizer2.GetLocalizedString("5876"), replaced)) : string.Format(Localizer2.GetLocalizedString("5876"), replaced));
            }
            FormMessage.ShowTextWithCaptionAndIcon(message, formImportSaved.Text, MessageBoxIcon.Asterisk);
            mainForm.RefreshStatusSafe(false);
            if (mainForm.IsSwmmEngine())
            {
                mainForm.DetailsPanel.RefreshDetails(true);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            openFileDialog.Dispose();
        }
    }

    private PCSWMM.TBaseProject LoadProjectFile(string path)
    {
        // For EPANET projects only the profile section of the matching ".chi" file is read. Other
        // projects go through the full input reader.
        FormMain formMain = AppContext.MainForm;
        if (formMain.IsEpanetEngine())
        {
            PCSWMM.TBaseProject project = new PCSWMM.TBaseProject();
            path = Path.ChangeExtension(path, ".chi");
            ProjectFile.LoadProfileSection(path, project);
            return project;
        }
        ProjectInputReader reader = new ProjectInputReader(formMain);
        reader.ReadFile(path, 44, false);
        return reader.Project();
    }

    private void CommandRefresh_Click(object sender, CommandEventArgs e)
    {
        if (!CommandRefresh.Checked)
        {
            CommandPreview.Checked = false;
            CommandRefresh.Checked = true;
            CommandDescribe.Checked = false;
            pnlProfile.Cursor = DragCursor;
            RefreshProfilePanel();
        }
    }

    private void CommandDescribe_Click(object sender, CommandEventArgs e)
    {
        SetPanMode(false);
    }

    internal void SetPanMode(bool clearSelection)
    {
        // When already in this mode, a repeat click with clearSelection first clears the last
        // picked node or element. Only when neither is set does it drop the current profile
        // altogether.
        if (CommandDescribe.Checked)
        {
            if (clearSelection)
            {
                if (string.IsNullOrEmpty(LastNodeId) && string.IsNullOrEmpty(LastElementId))
                {
                    if (GetCurrentProfile() != null)
                    {
                        GetCurrentProfile().IsCollecting = false;
                        SetCurrentProfile(null);
                        RefreshProfilePanel();
                    }
                }
                else
                {
                    LastNodeId = null;
                    LastElementId = null;
                    RefreshProfilePanel();
                }
            }
        }
        else
        {
            CommandPreview.Checked = false;
            CommandRefresh.Checked = false;
            CommandDescribe.Checked = true;
            pnlProfile.Cursor = Cursors.Arrow;
            RefreshProfilePanel();
        }
    }

    private void CommandPreview_Click(object sender, CommandEventArgs e)
    {
        if (!CommandPreview.Checked)
        {
            CommandPreview.Checked = true;
            CommandRefresh.Checked = false;
            CommandDescribe.Checked = false;
            pnlProfile.Cursor = cursorZoom;
            CanDragOutElevation = false;
            CanDragInElevation = false;
            // In this mode dragging is enabled for at most one kind: a picked node takes
            // precedence over a picked element.
            if (!string.IsNullOrEmpty(LastNodeId))
            {
                CanDragInElevation = true;
            }
            else if (!string.IsNullOrEmpty(LastElementId))
            {
                CanDragOutElevation = true;
            }
            RefreshProfilePanel();
        }
    }

#if REPEAT_HELD_OUT // repeat of ProfileView.ResetViewCommand_Click in ProfileView.Navigation.cs (built, fuller)
    private void ResetViewCommand_Click(object sender, CommandEventArgs e)
    {
        ResetAndRefresh();
    }
#endif

    private void CommandInfo_Popup(object sender, CommandEventArgs e)
    {
        mainForm.StopMapAndDhglTasks();
        CommandInfo.Commands.Clear();
        ChangeStepToggle.Properties.BeginGroup = true;
        ListBoxExtensions.AddCommands(CommandInfo.Commands, CommandCopy, CommandPaste, CommandRename, CommandClose, CommandOpen, CommandSave, CommandReset, CommandExport, ChangeStepToggle);
        UpdateCommandStates();
    }

    private void RefreshDataCommand_Click(object sender, CommandEventArgs e)
    {
        RefreshIfHasData();
    }

    private void TemplateCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            ShowTemplateDialog();
            ResetLayout();
            RefreshProfilePanel();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    public List<string> GetEnabledProfileNames()
    {
        List<string> list = new List<string>();
        if (GetCurrentProfile() != null)
        {
            for (int i = 0; i < GetCurrentProfile().Conduits.Count; i++)
            {
                if (!GetCurrentProfile().Conduits[i].IsLabelHidden())
                {
                    list.Add(GetCurrentProfile().Conduits[i].Caption);
                }
            }
        }
        return list;
    }

    public void CancelRender()
    {
        isDirty = true;
    }

    private void UpdateTimeRange()
    {
        try
        {
            if (animationData.Timestamps != null && animationData.Timestamps.Length > 1)
            {
                int last = animationData.Timestamps.Length - 1;
                // Clamps the stored times to the available series: the stop time is moved up to
                // the last step and the seek time up to the second step. A play or seek time at or
                // past the end wraps back to the second step, because index 0 is the placeholder
                // slot of FrameTimes.
                if (lastStopTime <= animationData.Timestamps[last])
                {
                    lastStopTime = animationData.Timestamps[last];
                }
                if (lastSeekTime <= animationData.Timestamps[1])
                {
                    lastSeekTime = animationData.Timestamps[1];
                }
                if (lastPlayTime >= animationData.Timestamps[last])
                {
                    lastPlayTime = animationData.Timestamps[1];
                }
                if (lastSeekTime >= animationData.Timestamps[last])
                {
                    lastSeekTime = animationData.Timestamps[1];
                }
            }
            SetTimelineRange(lastPlayTime, lastStopTime);
            SetTimelinePosition(lastSeekTime);
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    public void StartRender(bool synchronous, bool allPanels, List<ProfileObject> printObjects)
    {
        AnimatePlayCommand.Enabled = false;
        AnimateControl.Enabled = false;
        IsPlaybackEnabled = false;
        ResetUnitLabels();
        try
        {
            if (animationData != null && animationData.Timestamps != null && animationData.Timestamps.Length > 1)
            {
                int index = AnimateControl.StartIndex;
                lastPlayTime = animationData.Timestamps[index];
                index = AnimateControl.EndIndex;
                // The stop time is taken one step past the selected end index when such a step
                // exists, so the end frame itself is included in the range.
                if (index + 1 < animationData.Timestamps.Length)
                {
                    index++;
                }
                lastStopTime = animationData.Timestamps[index];
                lastSeekTime = animationData.Timestamps[AnimateControl.GetPosition()];
            }
        }
        catch
        {
        }
        // A render still in progress is flagged dirty so its loops exit, then aborted. The wait is
        // at most about six 10 ms sleeps, and the progress bar is closed even if the thread
        // lingers.
        if (workerThread != null && workerThread.IsAlive)
        {
            CancelRender();
            int attempts = 0;
            try
            {
                workerThread.Abort();
                while (workerThread.IsAlive)
                {
                    Thread.Sleep(10);
                    if (++attempts > 5)
                    {
                        break;
                    }
                }
            }
            catch
            {
            }
            mainForm.CloseBar();
        }
        // Cleared after any abort so the new render is not cancelled by the flag set just above.
        isDirty = false;
        if (allPanels)
        {
            // Stops without rendering if any panel fails to load its series data.
            for (int panel = 0; panel < renderers.Length; panel++)
            {
                if (!renderers[panel].LoadSeriesData())
                {
                    return;
                }
            }
        }
        else if (GetCurrentProfile() != null && !GetCurrentProfile().LoadSeriesData())
        {
            return;
        }
        List<ConduitLink> conduits = new List<ConduitLink>();
        List<NodeElevationData> nodes = new List<NodeElevationData>();
        for (int i = 0; i < renderers.Length; i++)
        {
            conduits.AddRange(renderers[i].Conduits);
            nodes.AddRange(renderers[i].Nodes);
        }
        // Shape ids are resolved per layer priority on the calling thread, before the worker
        // starts.
        for (int j = 0; j < conduits.Count; j++)
        {
            if (!conduits[j].IsLabelHidden())
            {
                conduits[j].ShapeId = mainForm.LayerIndexes[conduits[j].Priority].GetUid(conduits[j].Caption);
            }
        }
        for (int k = 0; k < nodes.Count; k++)
        {
            if (!nodes[k].IsLabelHidden())
            {
                nodes[k].ShapeId = mainForm.LayerIndexes[nodes[k].Priority].GetUid(nodes[k].Caption);
            }
        }
        if (synchronous)
        {
            RenderSeries(conduits, nodes, null);
        }
        else
        {
            StartRenderThread(conduits, nodes, printObjects);
        }
    }

    private void ResetUnitLabels()
    {
        if (mainForm.GetActiveProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
        {
            NameText = " " + AppConstants.ApplyLabel;
        }
        else
        {
            NameText = " " + AppConstants.CancelLabel;
        }
        // All six captions are reset to empty before each render, and only the name caption gets a
        // unit-system label.
        SourceText = (MessageText = (FileNameText = (FolderText = (DescriptionText = (TitleText = string.Empty)))));
    }

    internal void StartRenderThread(List<ConduitLink> conduits, List<NodeElevationData> nodes, List<ProfileObject> printObjects)
    {
        workerThread = new Thread(delegate()
        {
            RenderSeries(conduits, nodes, printObjects);
        });
        // A background thread, so an unfinished render does not keep the process alive at exit.
        workerThread.IsBackground = true;
        workerThread.Start();
    }

    public void Initialize(FormMain form)
    {
        mainForm = form;
        cursorZoom = form.MapViewer.CursorForEdit;
        DragCursor = form.MapViewer.CursorForZoom;
        HoverCursor = form.MapViewer.CursorForDrag;
        panelLayout = SortOrder2.Value0;
        RebuildPanels();
    }

    private void ProfileView_Resize(object sender, EventArgs e)
    {
        try
        {
            pnlMain.Visible = true;
            spltMain.Visible = true;
            if (mainForm == null || Tab == null)
            {
                return;
            }
            // Layout is skipped only when the splitter is small in both directions, for example
            // during minimise.
            if (spltMain.Height < 100 && spltMain.Width < 100)
            {
                return;
            }
            Tab.TabStrip?.ApplyIconSize();
            LayoutControls();
            GIS.Size = pnlProfile.Size;
            Refresh();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    private void LayoutControls()
    {
        try
        {
            if (barOptions == null || mainForm == null)
            {
                return;
            }
            int y = barOptions.Height;
            int width = ClientSize.Width + 2;
            int height = ClientSize.Height - y + 1;
            pnlMain.Location = new Point(-1, y);
            // The panels are rebuilt and a running playback is toggled through the play handler
            // only when the size really changed.
            if (pnlMain.Width != width || pnlMain.Height != height)
            {
                pnlMain.Size = new Size(width, height);
                ResetLayout();
                if (IsPlaying)
                {
                    AnimatePlayCommand_Click(null, null);
                }
            }
            if (toolbarDecorator.Height != y)
            {
                toolbarDecorator.LayoutToolbars();
            }
            int x = barOptions.Location.X + barOptions.Width + 6;
            // With large icons the selector sits higher so the busy label fits beneath it, with a
            // 6 px gap.
            y = ((Tab.IconSize != FormMain.ExportMode.Alternate) ? ((toolbarDecorator.Height - profileSelector.Height) / 2) : ((toolbarDecorator.Height - profileSelector.Height - 6 - BusyLabel.Height) / 2));
            profileSelector.Location = new Point(x, y);
            if (profileSelector.Bounds.Right > ClientSize.Width - 6 && mainForm.WindowState != FormWindowState.Minimized)
            {
                x = ClientSize.Width - 6 - profileSelector.Location.X;
                // When the selector would overflow, it is shrunk to fit but never below 89 px.
                if (x > 88)
                {
                    profileSelector.Width = x;
                }
            }
            else
            {
                x = ClientSize.Width - 6 - profileSelector.Location.X;
                if (profileSelector.GetPreferredWidth() > 0 && x > profileSelector.GetPreferredWidth())
                {
                    x = profileSelector.GetPreferredWidth();
                }
                profileSelector.Width = x;
            }
            profileSelector.Invalidate();
            if (Tab.IconSize == FormMain.ExportMode.Alternate)
            {
                x = profileSelector.Location.X + (profileSelector.Width - BusyLabel.Width) / 2;
                y = toolbarDecorator.Height - 8 - BusyLabel.Height;
                BusyLabel.Location = new Point(x, y);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    internal void ResizeTimeBar(int width)
    {
        // The width is clamped so the selector keeps a 6 px margin from the right edge.
        if (width > ClientSize.Width - profileSelector.Location.X - 6)
        {
            width = ClientSize.Width - profileSelector.Location.X - 6;
        }
        profileSelector.Width = width;
        if (Tab.IconSize == FormMain.ExportMode.Alternate)
        {
            int x = width;
            x = profileSelector.Location.X + (x - BusyLabel.Width) / 2;
            int y = toolbarDecorator.Height - 6 - BusyLabel.Height;
            BusyLabel.Location = new Point(x, y);
        }
    }

    internal int GetPanelImageSize()
    {
        if (Parent == null)
        {
            return 32;
        }
        if (Parent.Width == 0)
        {
            return 32;
        }
        int width = Parent.Width;
        // Large icons are used from a parent width of 638 px up, and also when the control has no
        // parent, is hidden, or has zero width.
        int minimumWidth = 638;
        if (!Visible)
        {
            return 32;
        }
        if (width >= minimumWidth)
        {
            return 32;
        }
        return 16;
    }

    internal void ApplyIconSize(FormMain.ExportMode iconSize)
    {
        // Skips the work when the size and icon size are unchanged since the last call. Note that
        // the width is cached in frameCounter and the height in totalFrames.
        if (Width == frameCounter && Height == totalFrames && toolbarHost.Toolbar.MatchesIconSize(barOptions, iconSize))
        {
            return;
        }
        totalFrames = Height;
        frameCounter = Width;
        if (iconSize == FormMain.ExportMode.Alternate)
        {
            if (barOptions.ImageSize.Width != 32)
            {
                UseLargeToolbarIcons();
            }
        }
        else if (barOptions.ImageSize.Width != 16)
        {
            UseSmallToolbarIcons();
        }
        LayoutControls();
    }

    private void RenderSeries(List<ConduitLink> conduits, List<NodeElevationData> nodes, List<ProfileObject> printObjects)
    {
        if (conduits == null || nodes == null)
        {
            return;
        }
        isFocused = true;
        try
        {
            if (mainForm.CurrentProjectFile == null || mainForm.GetActiveProject() == null)
            {
                return;
            }
            PCSWMM.FileType fileType = mainForm.GetContext().GetOutputFile();
            if (fileType == null || fileType.Fns.Count == 0)
            {
                return;
            }
            int progress = 0;
            string caption = Localizer2.GetLocalizedString("5881");
            // Progress total counts two steps per conduit and two per node for SWMM, and three per
            // node for EPANET. For example, 10 conduits and 8 nodes give 36 for SWMM and 44 for
            // EPANET.
            int total = ((!mainForm.IsEpanetEngine()) ? (2 * conduits.Count + 2 * nodes.Count) : (2 * conduits.Count + 3 * nodes.Count));
            mainForm.SetProgressBar(caption, total);
            foreach (FunctionType fn in fileType.Fns)
            {
                if (fn.TypeIs(AppConstants.AddLabel) && fn.CategoryIs(AppConstants.PrintMenuTitle))
                {
                    LoadSeriesHeadValues(fn, conduits, caption, total, ref progress);
                    // Each loader can set isDirty on cancel or on a failed load, and that ends the
                    // scan of functions early.
                    if (isDirty)
                    {
                        break;
                    }
                }
                else if (fn.TypeIs(AppConstants.RemoveLabel) && fn.CategoryIs(AppConstants.PrintMenuTitle))
                {
                    LoadSeriesFlowValues(fn, conduits, caption, total, ref progress);
                    if (isDirty)
                    {
                        break;
                    }
                }
                else if (fn.TypeIs(AppConstants.MessageTitleText) && fn.CategoryIs(AppConstants.SaveMenuLabel))
                {
                    LoadOutputSeriesTimes(fn, nodes, caption, total, ref progress);
                    if (isDirty)
                    {
                        break;
                    }
                }
                else if (fn.TypeIs(AppConstants.EditLabel) && fn.CategoryIs(AppConstants.SaveMenuLabel))
                {
                    LoadOutputSeries(fn, nodes, caption, total, ref progress);
                    if (isDirty)
                    {
                        break;
                    }
                }
                else if (fn.TypeIs(ModelConstants.LegacyProjectKey()) && fn.CategoryIs(AppConstants.SaveMenuLabel))
                {
                    ApplyOutflowSeries(fn, nodes, caption, total, ref progress);
                    if (isDirty)
                    {
                        break;
                    }
                }
                else if (fn.TypeIs(ModelConstants.ProjectKeyAlt()) && fn.CategoryIs(AppConstants.SaveMenuLabel))
                {
                    ApplyInflowSeries(fn, nodes, caption, total, ref progress);
                    if (isDirty)
                    {
                        break;
                    }
                }
            }
            ReadDataUnits(fileType);
            IsPlaybackEnabled = false;
            // FrameTimes is one longer than the output times and is filled from index 1, so frame
            // index 0 stays empty. Playback is enabled only when the time array matches the point
            // count.
            if (fileType.TimeArray != null && fileType.TimeArray.Length == fileType.NumPoints)
            {
                FrameTimes = new DateTime[fileType.NumPoints + 1];
                Array.Copy(fileType.TimeArray, 0, FrameTimes, 1, fileType.NumPoints);
                IsPlaybackEnabled = true;
            }
            ResetProfileElements(printObjects);
            if (isInitialized)
            {
                CheckSeriesReady(conduits, nodes);
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
        }
        finally
        {
            mainForm.CloseBar();
            isFocused = false;
        }
    }

    private void ApplyInflowSeries(FunctionType function, List<NodeElevationData> nodes, string caption, int total, ref int progress)
    {
        // These two series apply only to EPANET output and return immediately for SWMM.
        if (mainForm.IsSwmmEngine())
        {
            return;
        }
        for (int i = 0; i < nodes.Count; i++)
        {
            NodeElevationData node = nodes[i];
            // Nodes already marked, or without a series in this function, are skipped. This means
            // a repeated render does not apply the series twice.
            if (node.IsSelected || !function.TryGetLocation(node.Caption, out var series))
            {
                continue;
            }
            if (!series.IsLoaded)
            {
                series.EnsureLoaded();
                // A series that still fails to load cancels the whole render through isDirty.
                if (!series.IsLoaded)
                {
                    isDirty = true;
                }
            }
            if (isDirty)
            {
                return;
            }
            if (FindPeakValue(node.ViewFlows, series.Value, out var peakIndex))
            {
                node.IsSelected = true;
            }
            mainForm.UpdateProgressBar(caption, total);
            progress++;
            mainForm.Step(progress);
        }
    }

    private void ApplyOutflowSeries(FunctionType function, List<NodeElevationData> nodes, string caption, int total, ref int progress)
    {
        if (mainForm.IsSwmmEngine())
        {
            return;
        }
        for (int i = 0; i < nodes.Count; i++)
        {
            NodeElevationData node = nodes[i];
            if (node.IsLabelled || !function.TryGetLocation(node.Caption, out var series))
            {
                continue;
            }
            if (!series.IsLoaded)
            {
                series.EnsureLoaded();
                if (!series.IsLoaded)
                {
                    isDirty = true;
                }
            }
            if (isDirty)
            {
                return;
            }
            if (FindPeakValue(node.ViewHeads, series.Value, out var peakIndex))
            {
                node.IsLabelled = true;
            }
            mainForm.UpdateProgressBar(caption, total);
            progress++;
            mainForm.Step(progress);
        }
    }
}
